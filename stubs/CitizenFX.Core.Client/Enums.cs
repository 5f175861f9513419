// Stands in for the game client's enums the scripts use (controls, vehicle classes and colours, blips,
// markers, animation flags). Only some members are named; any number still casts.
using System;

namespace CitizenFX.Core
{
    public enum Control
    {
        Sprint = 21, Jump = 22, Enter = 23, Attack = 24, Aim = 25, Pickup = 38, Talk = 46, Context = 51,
        VehicleExit = 75, VehicleHorn = 86, PhoneUp = 172, PhoneDown = 173, PhoneLeft = 174, PhoneRight = 175,
        PhoneSelect = 176, PhoneCancel = 177, PhoneOption = 178, FrontendPause = 199, FrontendPauseAlternate = 200,
        FrontendAccept = 201, FrontendCancel = 202, FrontendDelete = 214, InteractionMenu = 244,
        MpTextChatTeam = 246, PushToTalk = 249,
    }

    public enum VehicleClass
    {
        Compacts, Sedans, SUVs, Coupes, Muscle, SportsClassics, Sports, Super, Motorcycles, OffRoad, Industrial,
        Utility, Vans, Cycles, Boats, Helicopters, Planes, Service, Emergency, Military, Commercial, Trains,
    }

    public enum VehicleColor
    {
        MetallicBlack = 0, MetallicGraphiteBlack = 1, MetallicSilver = 4, MatteBlack = 12, MetallicRed = 27,
        MetallicTorinoRed = 28, MetallicOrange = 38, MetallicDarkGreen = 49, MetallicBlue = 64,
        MetallicTaxiYellow = 88, MetallicWhite = 111, PureWhite = 134,
    }

    public enum BlipSprite { Standard = 1, BigBlip = 2, PoliceOfficer = 3, Safehouse = 40, Store = 52, Garage = 357 }

    public enum BlipColor { White = 0, Red = 1, Green = 2, Blue = 3, Yellow = 5, LightRed = 6, Violet = 7, Pink = 8, LightOrange = 17, LightBlue = 18, Orange = 47 }

    public enum MarkerType
    {
        UpsideDownCone = 0, VerticalCylinder = 1, ThickChevronUp = 2, ThinChevronUp = 3, CheckeredFlagRect = 4,
        HorizontalCircleFat = 23, HorizontalCircleSkinny = 25, DebugSphere = 28,
    }

    [Flags]
    public enum AnimationFlags { None = 0, Loop = 1, StayInEndFrame = 2, UpperBodyOnly = 16, AllowRotation = 32, CancelableWithMovement = 128 }
}
