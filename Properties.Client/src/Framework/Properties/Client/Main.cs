/*
 * Runs the client side of player properties. It fetches addresses and property listings from the
 * server, draws map blips and ground markers near each address, and opens a menu when the context
 * control is pressed within 2 m. Entering a property, owned or as a preview, fades the screen,
 * loads any IPL interior, teleports the ped and tags it with two decorators: an instance number
 * and a preview flag. While inside, an added tick compares those decorators across all players and
 * conceals anyone who should not be seen. Exiting, or losing the interior scene, clears the
 * decorators, removes that tick and reveals everyone again. Visitor knocks are answered through a
 * timed Y/N prompt whose outcome goes back to the server.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CitizenFX.Core;
using CitizenFX.Core.UI;

using Newtonsoft.Json;
using Solvario.Fivem.Common.Client;
using static CitizenFX.Core.Native.API;
using static Solvario.Fivem.Common.Client.Controls;


namespace Solvario.Fivem.Framework.Properties.Client
{
    public class Main : ClientCommonScript
    {
        ////////////////////////////////////////////////////////////////
        // STATE
        ////////////////////////////////////////////////////////////////
        internal int _instancedModelHash = 0;
        internal bool _isNearProperty = false;
        internal bool _isNearExit = false;
        /// <summary>
        /// True from EnterProperty until ExitProperty or ResetInstance. It switches DrawItemsTick
        /// between address markers and the exit marker, and InstancingTick returns at once while it
        /// is false.
        /// </summary>
        internal bool _isLoadedIntoProperty = false;
        internal bool _blipsCreated = false;
        internal bool _hasActiveKnockRequest = false;
        /// <summary>
        /// Set by PreviewProperty. A preview tags the ped with instance 0 and the preview flag
        /// instead of an instance number, and ExitProperty returns the ped to the saved position
        /// rather than to the address.
        /// </summary>
        internal bool _isPreviewingProperty = false;

        /// <summary>
        /// Where the ped stood and faced when a preview began. ExitProperty puts it back here only
        /// for previews; an owned exit leaves these values unchanged.
        /// </summary>
        internal float _previewReturnHeading = 0f;
        internal Vector3 _previewReturnPosition = Vector3.Zero;
 

        /// <summary>
        /// Decorator names read off other players' peds by InstancingTick. The instance decorator
        /// holds an int, with 0 meaning the public world, and the preview decorator holds a bool.
        /// </summary>
        internal readonly string PREVIEW_MODE_DECOR = "previewmode";
        internal readonly string CURRENT_INSTANCE_DECOR = "currentinstance";
        /// <summary>
        /// Server IDs of accepted guests. InstancingTick shows them to a player inside an instance
        /// even when the guest's own instance differs. The list is cleared on entering a real
        /// property and on leaving.
        /// </summary>
        internal List<int> _invitedPlayers = new List<int>();

        internal Framework.Models.User _currentUser = null;
        internal Framework.Models.Character _currentCharacter = null;
        /// <summary>
        /// The ownership record the ped is currently inside, or null when outside. For a preview it
        /// is a synthetic record with id -1.
        /// </summary>
        internal Framework.Models.CharacterProperty _currentCharacterProperty = null;
        /// <summary>
        /// Starts as an empty list rather than null, so DrawItemsTick may build blips before the
        /// character's ownerships arrive. LoadCharacterProperties later replaces the list and
        /// restyles the blips.
        /// </summary>
        internal List<Framework.Models.CharacterProperty> _characterProperties = new List<Framework.Models.CharacterProperty>();

        internal MenuAPI.Menu _currentMenu = null;
        /// <summary>
        /// Written by CheckLocationTick and recomputed by OpenPropertyMenu. It is null unless some
        /// address lay within 2 m.
        /// </summary>
        internal Framework.Models.PropertyAddress _nearestAddress = null;
        internal ICollection<Framework.Models.Property> _properties = new List<Framework.Models.Property>();
        internal ICollection<Framework.Models.PropertyAddress> _addresses = new List<Framework.Models.PropertyAddress>();
        /// <summary>
        /// One blip per address, keyed by AddressId, so UpdateBlips can restyle blips in place
        /// without recreating them.
        /// </summary>
        internal Dictionary<int, Blip> _propertyBlips = new Dictionary<int, Blip>();

        ////////////////////////////////////////////////////////////////
        // INITIALIZATION
        ////////////////////////////////////////////////////////////////
        public Main()
        {
            // Both server requests complete asynchronously. The ticks treat an empty address list
            // as not loaded yet and wait.
            LoadPropertyData();

            // Register decorators
            DecorRegister(CURRENT_INSTANCE_DECOR, 3);
            // Decorators must be registered before any DecorSet or DecorGet call on these names,
            // which the ticks and the enter and exit methods make later.
            DecorRegister(PREVIEW_MODE_DECOR, 2);
        }

        /// <summary>
        /// Runs every frame and sleeps one second per pass until addresses arrive. Distances are
        /// compared squared: 2500 is 50 m for address markers, 10000 is 100 m for the exit marker,
        /// and 4 is the 2 m radius where the prompt shows and the context control acts.
        /// </summary>
        [Tick]
        internal async Task DrawItemsTick()
        {
            if (_addresses  == null || _addresses.Any() == false)
            {
                // wait for addresses to be fetched
                await Delay(1000);
                return;
            }
            // Runs once, because _blipsCreated is never reset here. Later ownership changes reach
            // the blips through UpdateBlips instead.
            if (_blipsCreated == false && _addresses.Any() && this._characterProperties != null)
            {
                CreateBlips();
                _blipsCreated = true;
            }

            // Read once per frame and shared by both the outside and inside branches.
            var pedPos = ClientPed.Position;
            if (!_isLoadedIntoProperty)
            {
                foreach (var address in _addresses.Where(a => a.Coordinate != null))
                {
                    var addressPos = new Vector3(address.Coordinate.X, address.Coordinate.Y, address.Coordinate.Z);
                    float distanceSquared = pedPos.DistanceToSquared(addressPos);
                    if (distanceSquared < 2500)
                    {
                        // Ownership is matched by address, so owning any unit at an address turns
                        // its marker green (0,255,0). Otherwise the marker is (0,100,255), both at
                        // alpha 150.
                        bool characterOwnsProperty = _characterProperties?.Any(p => p.Property.AddressId == address.AddressId) ?? false;

                        int r = characterOwnsProperty ? 0 : 0;
                        int g = characterOwnsProperty ? 255 : 100;
                        int b = characterOwnsProperty ? 0 : 255;

                        World.DrawMarker(MarkerType.VerticalCylinder, addressPos, Vector3.Zero, Vector3.Zero, new Vector3(1, 1, 1), System.Drawing.Color.FromArgb(150, r, g, b));

                        // OpenPropertyMenu also needs _nearestAddress from the slower
                        // CheckLocationTick. A press here opens the menu only once that tick has
                        // also seen the ped within 2 m.
                        if (distanceSquared <= 4)
                        {
                            Screen.DisplayHelpTextThisFrame("Press ~INPUT_CONTEXT~ to interact with this property");
                            if (IsControlJustPressed(Control.Context))
                            {
                                OpenPropertyMenu();
                            }
                        }
                    }
                }
            }

            if (_isLoadedIntoProperty)
            {
                // The exit is the property's own coordinate, the same point EnterProperty
                // teleports the ped to. The ped therefore arrives standing on the exit marker with
                // the exit prompt showing.
                if (_currentCharacterProperty?.Property?.Coordinate != null)
                {
                    var exitPos = new Vector3(_currentCharacterProperty.Property.Coordinate.X, _currentCharacterProperty.Property.Coordinate.Y, _currentCharacterProperty.Property.Coordinate.Z);

                    var distanceSquared = pedPos.DistanceToSquared(exitPos);
                    if (distanceSquared < 10000)
                    {
                        World.DrawMarker(MarkerType.VerticalCylinder, exitPos, Vector3.Zero, Vector3.Zero, new Vector3(1, 1, 1), System.Drawing.Color.FromArgb(150, 255, 0, 0));

                        if (distanceSquared <= 4)
                        {
                            Screen.DisplayHelpTextThisFrame("Press ~INPUT_CONTEXT~ to exit the property");
                            if (IsControlJustPressed(Control.Context))
                            {
                                ExitProperty();
                            }
                        }
                    }
                    // show indicator if previewing property
                        if (_isPreviewingProperty)
                    {
                        Screen.DisplayHelpTextThisFrame("~y~PROPERTY PREVIEW~s~ - Viewing property");
                    }
                }
            }
        }

        /// <summary>
        /// Polls about every 500 ms, or every second while the ped or addresses are missing. An
        /// exception is logged, and the next pass still runs after the delay.
        /// </summary>
        [Tick]
        internal async Task CheckLocationTick()
        {
            try
            {
                var ped = ClientPed;

                if (ped == null || !ped.Exists() || _addresses == null || _addresses.Any() == false)
                {
                    await Delay(1000);
                    return;
                }

                var pedPos = ped.Position;

                // Only addresses within 2 m (where the interact prompt shows) count. The order is
                // descending by distance, so when several qualify the farthest of them is kept;
                // OpenPropertyMenu recomputes the nearest one before use.
                _nearestAddress = _addresses
                .Where(a => a.Coordinate != null && Vector3.Distance(pedPos, new Vector3(a.Coordinate.X, a.Coordinate.Y, a.Coordinate.Z)) <= 2.0f)
                .OrderByDescending(a => Vector3.Distance(pedPos, new Vector3(a.Coordinate.X, a.Coordinate.Y, a.Coordinate.Z)))
                .FirstOrDefault();


                _isNearProperty = _nearestAddress != null;


                // The exit check uses a tighter 1.5 m radius than the 2 m prompt radius used in
                // DrawItemsTick.
                _isNearExit = _currentCharacterProperty?.Property?.Coordinate != null && Vector3.Distance(pedPos, new Vector3(_currentCharacterProperty.Property.Coordinate.X, _currentCharacterProperty.Property.Coordinate.Y, _currentCharacterProperty.Property.Coordinate.Z)) <= 1.5f;


                // While loaded, being outside any interior scene calls ResetInstance, except when
                // the exported noclip check returns true. A missing export counts as noclip off
                // through the null-conditional and the false default.
                if (!IsInteriorScene() && _isLoadedIntoProperty && !(Exports["vMenu"]?.IsNoclipActive() ?? false))
                {
                    // interior went missing... structres got destroyed!? lets fux it
                    ResetInstance();
                }
            }
            catch (Exception e)
            {
                Debug.WriteLine(e.Message);
                Debug.WriteLine(e.StackTrace);
            }
            await Delay(500);
        }

        /// <summary>
        /// Added only by EnterProperty and removed on exit or reset. Each pass rewrites the ped's
        /// own decorators if needed. It then decides, for every other player, whether that player
        /// is visible from both peds' instance and preview decorators, and conceals or reveals them
        /// over the network once per second.
        /// </summary>
        internal async Task InstancingTick()
        {
            // A run already due in the frame of the exit or reset still comes after its Tick -=.
            if (!_isLoadedIntoProperty) return;

            var userPed = ClientPed;
            int clientPedHandle = userPed.Handle;

            if (userPed == null || !userPed.Exists())
            {
                await Delay(1000);
                return;
            }

            if (_currentCharacterProperty != null)
            {
                // A changed model or a zeroed instance decorator triggers a rewrite. For ownership
                // id 7 the instance becomes 1007. In preview, the instance set on entry (0) is
                // left alone and only the flag is rewritten.
                if (userPed.Model.Hash != _instancedModelHash || DecorGetInt(clientPedHandle, CURRENT_INSTANCE_DECOR) == 0)
                {
                    if(!_isPreviewingProperty){
                        DecorSetInt(clientPedHandle, CURRENT_INSTANCE_DECOR,GetPropertyInstanceNumber(_currentCharacterProperty.CharacterPropertyId)); 
                    }
                    DecorSetBool(userPed.Handle, PREVIEW_MODE_DECOR, _isPreviewingProperty);
                    _instancedModelHash = userPed.Model.Hash; // resync
                }
            }

            // Read back after any rewrite, so the comparisons below use the values actually on the
            // ped.
            int currentInstance = DecorGetInt(clientPedHandle, CURRENT_INSTANCE_DECOR);
            bool currentPreviewMode = DecorGetBool(clientPedHandle, PREVIEW_MODE_DECOR);

            Player[] players = Players.ToArray();
            foreach (var plyr in players)
            {
                // Each player has its own try block, so an exception for one player skips only
                // that player.
                try
                {
                    var otherPed = plyr.Character; //rather than plyr.Character.Handle each time, doing it once per play
                    int otherPedHandle = otherPed.Handle;
                    var serverId = plyr.ServerId;

                    if (plyr == null || serverId == ClientPlayer.ServerId || otherPed == null)
                    {
                        continue;
                    }

                    var plyCurrentInstance = DecorGetInt(otherPedHandle, CURRENT_INSTANCE_DECOR); // if 0, is in public area
                    var plyPreviewMode = DecorGetBool(otherPedHandle, PREVIEW_MODE_DECOR);

                    // Worked cases, with L the local instance and O the other player's. L=0, O=0
                    // shows. L=0 with preview on shows other previewers and O=0, but hides O=1007.
                    // L=1007 hides previewers and shows O=1007 or an invited guest. L=0 without
                    // preview and O=1007 matches no branch, so the player stays hidden.
                    bool shouldShow = false;

                    if (currentInstance == 0 && plyCurrentInstance == 0)
                    {
                        shouldShow = true; // both outside
                    }
                    else if (currentPreviewMode)
                    {
                        if (plyPreviewMode)
                        {
                            shouldShow = true; 
                        }
                        else if (plyCurrentInstance != 0)
                        {
                            shouldShow = false; 
                        }
                        else if (plyCurrentInstance == 0)
                        {
                            shouldShow = true;
                        }
                    }
                    else if (currentInstance != 0)
                    {
                        if (plyPreviewMode)
                        {
                            shouldShow = false; 
                        }
                        else if (currentInstance == plyCurrentInstance || _invitedPlayers.Contains(serverId))
                        {
                            shouldShow = true; // matching inside instances
                        }
                    }


                    int otherPlayerHandle = plyr.Handle;
                    bool isPlyConcealed = NetworkIsPlayerConcealed(otherPlayerHandle);

                    // The native is called only when a player's visibility has to flip, not on
                    // every pass.
                    if (!shouldShow && !isPlyConcealed)
                    {
                        NetworkConcealPlayer(otherPlayerHandle, true, true);
                    }
                    else if (shouldShow && isPlyConcealed)
                    {
                        NetworkConcealPlayer(otherPlayerHandle, false, false);
                    }
                }
                catch { }
            }
            await Delay(1000);
        }


        ////////////////////////////////////////////////////////////////
        // EVENTS
        ////////////////////////////////////////////////////////////////

        [EventHandler("PD:Framework:UserChanged")]
        internal void OnUserChanged(string json)
        {
            _currentUser = Fivem.Common.Json.Parse<Framework.Models.User>(json);
        }

        [EventHandler("PD:Framework:CharacterChanged")]
        internal void OnCharacterChanged(string json)
        {
            _currentCharacter = Fivem.Common.Json.Parse<Framework.Models.Character>(json);
            // A character switch refetches that character's ownerships, which then restyles the
            // blips.
            LoadCharacterProperties();
        }

        [EventHandler("PD:Client:Properties:EnterProperty")]
        internal void OnEnterProperty(string ownershipJson)
        {
            var charProp = Fivem.Common.Json.Parse<Framework.Models.CharacterProperty>(ownershipJson);


            // A null parse result is ignored without any fade. EnterProperty runs asynchronously,
            // so this handler returns before the ped has moved.
            if (charProp == null)
                return;

            EnterProperty(charProp);
        }

        [EventHandler("PD:Client:Properties:InviteAccepted")]
        internal void OnInviteAccepted(int plyrServerId)
        {
            // Kept unique, so a repeated acceptance adds nothing.
            if (!_invitedPlayers.Contains(plyrServerId))
                _invitedPlayers.Add(plyrServerId);
        }

        [EventHandler("PD:Client:Properties:EntryRequestResult")]
        internal void OnEntryRequestResult(bool success, string message)
        {
            // Cleared whether the request succeeded or failed, before either notification is
            // shown.
            _hasActiveKnockRequest = false;

            if (success)
            {
                Screen.ShowNotification($"~g~{message}~s~", false);
            }
            else
            {
                Screen.ShowNotification($"~r~{message}~s~", false);
            }
        }

        [EventHandler("PD:Client:Properties:KnockResponseError")]
        internal void OnKnockResponseError(string message)
        {
            Screen.ShowNotification($"~y~{message} ~r~(Error visiting)", false);
        }

        [EventHandler("PD:Client:Properties:KnockResponse")]
        internal void OnKnockResponse(bool accepted, string ownerName)
        {
            if (accepted)
                Screen.ShowNotification($"~g~{ownerName} granted you access to their home!~s~", false);
            else
                Screen.ShowNotification($"~r~{ownerName} denied you access to their home~s~", false);
        }

        [EventHandler("PD:Client:Properties:VisitorEntered")]
        internal void OnVisitorEntered(string visitorName)
        {
            Screen.ShowNotification($"~g~{visitorName} has entered your property~s~", false);
        }

        // Handle knock received from another player 
        [EventHandler("PD:Client:Properties:KnockReceived")]
        internal async void OnKnockReceived(int visitorServerId, string visitorName)
        {
            Audio.PlaySoundFrontend("DOOR_BUZZ", "MP_PLAYER_APARTMENT");

            Screen.ShowNotification($"~y~{visitorName}~s~ is at your door!", false);

            var result = await ShowKnockPrompt(visitorName, 15000);

            if (result ?? false)
            {
                TriggerServerEvent("PD:Server:Properties:RespondToKnock", visitorServerId, true);
                Screen.ShowNotification(result ?? false ? $"~g~You granted {visitorName} access to your property~s~" : $"~r~You denied access for {visitorName}~s~", false);
            }
            else
            {
                TriggerServerEvent("PD:Server:Properties:RespondToKnock", visitorServerId, false);
                Screen.ShowNotification($"~o~knock from {visitorName} denied~s~", false);
            }
        }


        ////////////////////////////////////////////////////////////////
        // HELPERS
        ////////////////////////////////////////////////////////////////

        internal void OpenPropertyMenu()
        {
            // The cached _nearestAddress only acts as a yes/no gate. The real choice is the
            // closest address within 2 m: with addresses at 0.5 m and 1.8 m, the 0.5 m one is
            // picked.
            if (_currentCharacter == null || _nearestAddress == null || _addresses.Any() == false)
                return;

            var pedPos = ClientPed.Position;
            _nearestAddress = _addresses
                .Where(a => a.Coordinate != null)
                .Select(a => new { Address = a, Distance = Vector3.Distance(pedPos, new Vector3(a.Coordinate.X, a.Coordinate.Y, a.Coordinate.Z)) })
                .Where(a => a.Distance <= 2.0f)
                .OrderBy(a => a.Distance)
                .FirstOrDefault()?.Address;

            if (_nearestAddress == null)
                return;

            var propertiesAtLocation = _properties
                .Where(p => p.AddressId == _nearestAddress.AddressId)
                .ToList();

            // _properties holds every listing, while ownership records are matched through their
            // nested Property's AddressId. The menu therefore gets every unit at this address plus
            // all of this character's units there.
            var ownedPropertiesAtLocation = _characterProperties
                .Where(p => p.Property.AddressId == _nearestAddress.AddressId)
                .ToList();

            _currentMenu = Menus.PropertiesMenu.CreateMainMenu(_characterProperties, ownedPropertiesAtLocation, propertiesAtLocation, _nearestAddress, _currentCharacter, this);
            // A null menu from the builder opens nothing and leaves the open flag untouched.
            if (_currentMenu != null)
            {
                _currentMenu.OpenMenu();
                Menus.PropertiesMenu._isAnyMenuOpen = true;
            }
        }
       
        /// <summary>
        /// Deletes every existing blip first, so calling it again does not leave duplicates. It
        /// then makes a short-range blip at 0.8 scale for each address that has a coordinate.
        /// </summary>
        internal void CreateBlips()
        {
            foreach (var blip in _propertyBlips.Values)
            {
                if (blip != null && blip.Exists())
                    blip.Delete();
            }
            _propertyBlips.Clear();

            if (_addresses == null || !_addresses.Any())
                return;

            foreach (var address in _addresses.Where(a => a.Coordinate != null))
            {
                var isOwned = _characterProperties?.Any(p => p.Property.AddressId == address.AddressId) ?? false;

                var pos = new Vector3(address.Coordinate.X, address.Coordinate.Y, address.Coordinate.Z);

                var blip = World.CreateBlip(pos);
                // Owned addresses get the safehouse sprite in blue, labelled Owned Property.
                // Others get a fixed numeric sprite in white.
                blip.Sprite = isOwned ? BlipSprite.Safehouse : (BlipSprite)350;
                blip.Color = isOwned ? BlipColor.Blue : BlipColor.White;
                blip.Name = isOwned ? "Owned Property" : "Property";
                blip.IsShortRange = true;
                blip.Scale = 0.8f;

                _propertyBlips[address.AddressId] = blip;
            }
        }

        /// <summary>
        /// With no blips yet it falls back to CreateBlips. Otherwise it restyles existing blips in
        /// place, skips any that no longer exist, and adds no blips for addresses fetched later.
        /// </summary>
        internal void UpdateBlips()
        {
            if (_propertyBlips == null || !_propertyBlips.Any())
            {
                CreateBlips();
                return;
            }

            foreach (var kvp in _propertyBlips)
            {
                var addressId = kvp.Key;
                var blip = kvp.Value;

                if (blip == null || !blip.Exists())
                    continue;

                var isOwned = _characterProperties?.Any(p => p.Property.AddressId == addressId) ?? false;

                blip.Sprite = isOwned ? BlipSprite.Safehouse : (BlipSprite)350;
                blip.Color = isOwned ? BlipColor.Blue : BlipColor.White;
                blip.Name = isOwned ? "Owned Property" : "Property";
            }
        }

        /// <summary>
        /// Offsets the ownership id by 1000, so any non-negative id gives a non-zero instance,
        /// distinct from the public value 0. Id 7 gives 1007.
        /// </summary>
        internal int GetPropertyInstanceNumber(int characterPropertyId)
        {
            return 1000 + characterPropertyId;
        }

        /// <summary>
        /// Does nothing without a character. The reply replaces the list wholesale. An empty reply
        /// keeps the old list, and a parse error is swallowed, which also leaves it in place.
        /// </summary>
        internal void LoadCharacterProperties()
        {
            if (_currentCharacter == null)
                return;
            TriggerServerCallback("PD:Server:Framework:Properties:GetCharacterProperties", new Action<string>((propertiesJson) =>
            {
                try
                {
                    if (!String.IsNullOrEmpty(propertiesJson))
                    {
                        _characterProperties = Fivem.Common.Json.Parse<List<Framework.Models.CharacterProperty>>(propertiesJson);
                        UpdateBlips();
                    }
                }
                catch { }
            }), _currentCharacter.CharacterId);
        }

        /// <summary>
        /// The two requests are independent and may complete in either order. A null, empty or
        /// unparsable reply keeps the empty starting collection.
        /// </summary>
        internal void LoadPropertyData()
        {
            TriggerServerCallback("PD:Server:Framework:Properties:GetAddresses", new Action<string>((addressesJson) =>
            {
                try
                {
                    if (!String.IsNullOrEmpty(addressesJson))
                    {
                        _addresses = Fivem.Common.Json.Parse<ICollection<Framework.Models.PropertyAddress>>(addressesJson);
                    }
                }
                catch { }
            }));

            TriggerServerCallback("PD:Server:Framework:Properties:GetProperties", new Action<string>((propertiesJson) =>
            {
                try
                {
                    if (!string.IsNullOrEmpty(propertiesJson))
                    {
                        _properties = Fivem.Common.Json.Parse<ICollection<Framework.Models.Property>>(propertiesJson);
                    }
                }
                catch { }
            }));
        }

        /// <summary>
        /// Called by CheckLocationTick when the interior scene is lost. Unlike ExitProperty, it
        /// neither fades nor moves the ped, and it tells the server about the exit whether or not a
        /// preview was active.
        /// </summary>
        internal void ResetInstance()
        {
            try
            {
                DecorSetInt(ClientPed.Handle, CURRENT_INSTANCE_DECOR, 0);
                DecorSetBool(ClientPed.Handle, PREVIEW_MODE_DECOR, false);

                var property = _currentCharacterProperty?.Property;
                bool hasIpl = property?.PropertyHasIPL ?? false;

                if (hasIpl)
                {
                    var coords = new Vector3(property.Coordinate.X, property.Coordinate.Y, property.Coordinate.Z);
                    RemoveIpl(property.PropertyIPL);
                    DisableInterior(GetInteriorAtCoords(coords.X, coords.Y, coords.Z), true);
                }

                TriggerServerEvent("PD:Server:Properties:ExitProperty");

                // Remove invited players data
                _invitedPlayers.Clear();

                // reset state
                _currentCharacterProperty = null;
                _isLoadedIntoProperty = false;
                _isPreviewingProperty = false;

                Tick -= InstancingTick;
                // Without the tick nothing would show again the players it concealed.
                foreach (var plyr in Players) NetworkConcealPlayer(plyr.Handle, false, false);
            }
            catch (Exception e)
            {
                Debug.WriteLine(e.Message);
                Debug.WriteLine(e.StackTrace);
            }
        }

        /// <summary>
        /// Saves the ped's position and heading before EnterProperty moves it. It wraps the listing
        /// in an ownership record with id -1 so the normal entry path works without a real
        /// ownership.
        /// </summary>
        internal void PreviewProperty(Framework.Models.Property property)
        {
            if (property.Coordinate == null)
            {
                Screen.ShowNotification($"~r~No one came to your assistance to show you the property. (error)~s~", false);
                return;
            }

            _previewReturnPosition = ClientPed.Position;
            _previewReturnHeading = ClientPed.Heading;
            _isPreviewingProperty = true;

            // Create a fake CharacterProperty for preview
            var previewCharProperty = new Framework.Models.CharacterProperty
            {
                Property = property,
                CharacterPropertyId = -1
            };

            EnterProperty(previewCharProperty, true);
        }

        /// <summary>
        /// async void, so callers get control back at the first await while the fade completes. The
        /// steps run in order: fade out and wait, load the IPL and interior, write the decorators,
        /// teleport, set state and add InstancingTick, then fade in.
        /// </summary>
        internal async void EnterProperty(Framework.Models.CharacterProperty charProperty, bool isPreview = false)
        {
            try
            {
                // fade
                DoScreenFadeOut(500);
                while (!IsScreenFadedOut())
                {
                    await Delay(0);
                }

                // property stuff
                var property = charProperty.Property;
                // PreviewProperty checks the coordinate first; an ownership without one fades the
                // screen back in here.
                if (property.Coordinate == null)
                {
                    Screen.Fading.FadeIn(500);
                    return;
                }

                // The property coordinate is both the interior spawn point and, in DrawItemsTick,
                // the exit marker. The address coordinate is where ExitProperty puts the ped back
                // outside.
                var coords = new Vector3(property.Coordinate.X, property.Coordinate.Y, property.Coordinate.Z);
                var iplName = property.PropertyIPL;

                // load ipl
                if (property.PropertyHasIPL && !String.IsNullOrEmpty(iplName))
                {
                    RequestIpl(iplName);
                    var interiorId = GetInteriorAtCoords(coords.X, coords.Y, coords.Z);
                    // GetInteriorAtCoords gives 0 when no interior is found at the point, in which
                    // case loading is skipped.
                    if (interiorId != 0)
                    {
                        LoadInterior(interiorId);
                    }
                }

                // setup instancing

                if (!isPreview)
                {
                    // Owned entry tags the ped with 1000 plus the ownership id. A preview tags it
                    // with 0 and the flag on, so InstancingTick keeps the previewer visible to
                    // players outside and to other previewers, but hidden from owners inside.
                    var instanceNum = GetPropertyInstanceNumber(charProperty.CharacterPropertyId);
                    DecorSetInt(ClientPed.Handle, CURRENT_INSTANCE_DECOR, instanceNum);
                    DecorSetBool(ClientPed.Handle, PREVIEW_MODE_DECOR, false);
                }
                else
                {
                    DecorSetInt(ClientPed.Handle, CURRENT_INSTANCE_DECOR, 0);
                    DecorSetBool(ClientPed.Handle, PREVIEW_MODE_DECOR, true);
                }

                // tp into the property
                ClientPed.Position = coords;
                ClientPed.Heading = property.Coordinate.Heading;

                // set local state
                _currentCharacterProperty = charProperty;
                _isLoadedIntoProperty = true;
                // Added only after _isLoadedIntoProperty is true, so its first pass gets past the
                // early return. ExitProperty and ResetInstance remove it.
                Tick += InstancingTick;
                // only notify server if actually entering property
                if (!isPreview)
                {
                    // Guests from an earlier visit are dropped before the server is told about
                    // this one.
                    _invitedPlayers.Clear();
                    TriggerServerEvent("PD:Server:Properties:EnterProperty", Fivem.Common.Json.Stringify(charProperty));
                }
                else
                {
                    Screen.ShowNotification($"~y~Previewing {property.PropertyName}~s~", false);
                }

                // fade in
                Screen.Fading.FadeIn(500);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Mirrors EnterProperty: fade out, clear decorators, unload the IPL, move the ped, clear
        /// state, drop the tick, reveal all players and fade in. A preview returns to the saved
        /// spot without telling the server. An owned exit lands on the coordinate of the address
        /// matching the property's AddressId.
        /// </summary>
        internal async void ExitProperty()
        {
            try
            {
                // fade out
                DoScreenFadeOut(500);
                while (!IsScreenFadedOut())
                {
                    await Delay(0);
                }

                // reset instance decorator
                DecorSetInt(ClientPed.Handle, CURRENT_INSTANCE_DECOR, 0);
                DecorSetBool(ClientPed.Handle, PREVIEW_MODE_DECOR, false);

                // remove the ipl
                var property = _currentCharacterProperty?.Property;
                bool hasIpl = property?.PropertyHasIPL ?? false;

                if (hasIpl)
                {
                    var iplName = property.PropertyIPL;
                    var coords = new Vector3(property.Coordinate.X, property.Coordinate.Y, property.Coordinate.Z);

                    if (!string.IsNullOrEmpty(iplName))
                    {
                        RemoveIpl(iplName);
                    }
                    var interiorId = GetInteriorAtCoords(coords.X, coords.Y, coords.Z);
                    if (interiorId != 0)
                    {
                        DisableInterior(interiorId, true);
                    }
                }
                var ped = ClientPed;
                if (_isPreviewingProperty)
                {
                    ped.Position = _previewReturnPosition;
                    ped.Heading = _previewReturnHeading;

                    Tick -= InstancingTick;
                }
                else
                {
                    // Uses the first address with this id that has a coordinate. If there is none,
                    // the ped stays where it is and a notice is shown, but state is still cleared.
                    var exitAddress = _addresses?.FirstOrDefault(a => a.AddressId == property.AddressId && a.Coordinate != null);
                    if (exitAddress?.Coordinate != null)
                    {
                        var exitPos = new Vector3(exitAddress.Coordinate.X, exitAddress.Coordinate.Y, exitAddress.Coordinate.Z);
                        ped.Position = exitPos;
                        ped.Heading = exitAddress.Coordinate.Heading;
                    }
                    else
                    {
                        Screen.ShowNotification($"~r~Could not find exit position, contact a dev~s~", false);
                    }

                    TriggerServerEvent("PD:Server:Properties:ExitProperty");

                    // Remove invited players data
                    _invitedPlayers.Clear();
                }
                    // Reset state
                    _currentCharacterProperty = null;
                    _isLoadedIntoProperty = false;
                    _isPreviewingProperty = false;

                Tick -= InstancingTick;
                // Without the tick nothing would show again the players it concealed.
                foreach (var plyr in Players) NetworkConcealPlayer(plyr.Handle, false, false);

                // Fade in
                Screen.Fading.FadeIn(500);
            }
            catch
            {
                Screen.ShowNotification($"~r~Couldnt exit property.. Contact a dev~s~", false);
            }
        }

        /// <summary>
        /// Polls once per frame and redraws the help text each time. It returns true for Y, false
        /// for N, or null once timeoutMs of Game.GameTime has passed. With 15000, the window is 15
        /// s.
        /// </summary>
        internal async Task<bool?> ShowKnockPrompt(string visitorName, int timeoutMs)
        {
            bool? res = null;

            long startTime = Game.GameTime;

            // Measured on the game clock. The first key seen wins and ends the loop in that frame.
            while (Game.GameTime - startTime < timeoutMs)
            {
                Screen.DisplayHelpTextThisFrame($"~y~{visitorName}~s~ is at the door! Press ~g~Y~s~ to accept, or ~r~N~s~ to deny.");

                if (IsKeyJustPressed(Controls.Keys.Y))
                {
                    res = true;
                    break;
                }
                else if (IsKeyJustPressed(Controls.Keys.N))
                {
                    res = false;
                    break;
                }
                await Delay(0);
            }

            return res;
        }

    }
}
