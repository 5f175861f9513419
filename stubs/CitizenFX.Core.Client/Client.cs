// Stands in for the game client's script classes: Player (Handle is the local player index, ServerId the
// server id), PlayerList, Ped/Vehicle/Prop details, Blip, Game, World, UI.Screen and Audio. Entity state is
// the Host's world data; nothing is drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CitizenFX.Core.StandIn;
using StandIn.Contract;

namespace CitizenFX.Core
{
    public abstract partial class BaseScript
    {
        public Player LocalPlayer => Game.Player;
        public static void TriggerServerEvent(string eventName, params object[] args) =>
            Runtime.Instance.Bridge.SendToServer(eventName, Wire.Pack(args));
        /// <summary>
        /// The bytesPerSecond argument is ignored in this stub: the event goes out at once through
        /// TriggerServerEvent, while the platform's latent events are sent in pieces at that rate.
        /// </summary>
        public static void TriggerLatentServerEvent(string eventName, int bytesPerSecond, params object[] args) => TriggerServerEvent(eventName, args);
    }

    public sealed class Player : IEquatable<Player>
    {
        internal Player(int serverId) { ServerId = serverId; }
        internal PlayerData Data => Runtime.Instance.Bridge.World.Player(ServerId);

        public int ServerId { get; }
        public int Handle => ServerId - 1;
        public string Name => Data?.Name;
        public Ped Character => Data is PlayerData d && d.Ped != 0 ? new Ped(d.Ped) : null;
        public StateBag State => new StateBag("player:" + ServerId);
        public bool IsDead => Character?.IsDead ?? false;

        public bool Equals(Player o) => !(o is null) && o.ServerId == ServerId;
        public override bool Equals(object o) => o is Player p && Equals(p);
        public override int GetHashCode() => ServerId;
        public static bool operator ==(Player a, Player b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(Player a, Player b) => !(a == b);
    }

    public sealed class PlayerList : IEnumerable<Player>
    {
        internal static readonly PlayerList Instance = new PlayerList();
        /// <summary>The player with that server id, or null.</summary>
        public Player this[int netId] => Runtime.Instance.Bridge.World.Player(netId) != null ? new Player(netId) : null;
        public IEnumerator<Player> GetEnumerator() =>
            Runtime.Instance.Bridge.World.Players.Select(p => new Player(p.ServerId)).ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public sealed partial class Ped
    {
        public Vehicle CurrentVehicle => Data is EntityData d && World.Get(d.Vehicle) != null ? new Vehicle(d.Vehicle) : null;
        public bool IsInVehicle() => CurrentVehicle != null;
        public bool IsInVehicle(Vehicle vehicle) => CurrentVehicle == vehicle;
        public bool IsOnFoot => !IsInVehicle();
        public Tasks Task => new Tasks(this);
        /// <summary>
        /// IsDead, IsRagdoll and IsCuffed are always false in this stub, while the game reports the
        /// ped's real state. So a check such as CannotDoAction never stops an action here.
        /// </summary>
        public bool IsDead => false;
        public bool IsRagdoll => false;
        public bool IsCuffed => false;
    }

    public sealed class Tasks
    {
        readonly Ped _ped;
        internal Tasks(Ped ped) { _ped = ped; }
        /// <summary>
        /// None of these overloads plays anything in this stub. Each returns a task that has
        /// already completed, so code awaiting an animation goes on at once instead of after the
        /// game has loaded the dictionary.
        /// </summary>
        public Task PlayAnimation(string animDict, string animName) => Task.CompletedTask;
        public Task PlayAnimation(string animDict, string animName, float blendInSpeed, int duration, AnimationFlags flags) => Task.CompletedTask;
        public Task PlayAnimation(string animDict, string animName, float blendInSpeed, float blendOutSpeed, int duration, AnimationFlags flags, float playbackRate) => Task.CompletedTask;
        public void ClearAll() { }
        public void ClearAllImmediately() { }
        public void ClearAnimation(string animDict, string animName) { }
        public void ClearSecondary() { }
        public void StandStill(int duration) { }
        public void LeaveVehicle() { if (_ped.Data is EntityData d) d.Vehicle = 0; }
    }

    public sealed partial class Vehicle
    {
        public VehicleMods Mods => new VehicleMods(this);
        public string DisplayName => (Data?.ModelName ?? "CARNOTFOUND").ToUpperInvariant();
        public VehicleClass ClassType => (VehicleClass)(Data?.Class ?? 0);
        public Ped Driver => World.Entities.Values.Where(e => e.Kind == EntityKind.Ped && e.Vehicle == Handle).Select(e => new Ped(e.Handle)).FirstOrDefault();
    }

    public sealed class VehicleMods
    {
        readonly Vehicle _v;
        internal VehicleMods(Vehicle v) { _v = v; }
        public string LicensePlate
        {
            get => _v.Data?.Plate ?? "";
            set { if (_v.Data is EntityData d) d.Plate = value; }
        }
        public VehicleColor PrimaryColor
        {
            get => (VehicleColor)(_v.Data?.Colour ?? 0);
            set { if (_v.Data is EntityData d) d.Colour = (int)value; }
        }
    }

    public sealed class Blip : IEquatable<Blip>
    {
        public Blip(int handle) { Handle = handle; }
        public int Handle { get; }
        BlipData D => Runtime.Instance.Blips.TryGetValue(Handle, out var b) && !b.Removed ? b : null;
        void Set(Action<BlipData> f) { if (D is BlipData b) { f(b); b.Dirty = true; } }

        public bool Exists() => D != null;
        public void Delete() { if (D is BlipData b) { b.Removed = true; b.Dirty = true; } }
        public BlipSprite Sprite { get => (BlipSprite)(D?.Sprite ?? 0); set => Set(b => b.Sprite = (int)value); }
        public BlipColor Color { get => (BlipColor)(D?.Colour ?? 0); set => Set(b => b.Colour = (int)value); }
        public float Scale { set => Set(b => b.Scale = value); }
        public bool IsShortRange { get => D?.ShortRange ?? false; set => Set(b => b.ShortRange = value); }
        public string Name { set => Set(b => b.Name = value); }
        public Vector3 Position
        {
            get => D is BlipData b ? new Vector3(b.X, b.Y, b.Z) : Vector3.Zero;
            set => Set(b => { b.X = value.X; b.Y = value.Y; b.Z = value.Z; });
        }

        public bool Equals(Blip o) => !(o is null) && o.Handle == Handle;
        public override bool Equals(object o) => o is Blip b && Equals(b);
        public override int GetHashCode() => Handle;
    }

    public static class Game
    {
        static Runtime R => Runtime.Instance;
        public static Player Player => new Player(R.Bridge.PlayerId);
        public static Ped PlayerPed => Player.Character;
        public static int GameTime => R.Bridge.GameTime;
        public static bool IsPaused => R.PauseMenu;
        public static int GenerateHash(string input) => WorldState.Hash(input);
        /// <summary>
        /// Disabling or enabling a control has no effect in this stub. A disabled control that the
        /// Host pressed still reads as just pressed through IsControlJustPressed, while in the game
        /// that call returns false for a disabled control.
        /// </summary>
        public static void DisableControlThisFrame(int index, Control control) { }
        public static void EnableControlThisFrame(int index, Control control) { }
        public static void DisableAllControlsThisFrame(int index) { }
        public static bool IsControlJustPressed(int index, Control control) => R.Pressed.Contains((int)control);
        /// <summary>
        /// Always false in this stub, so code that waits for a key release never sees one.
        /// </summary>
        public static bool IsControlJustReleased(int index, Control control) => false;
        public static bool IsControlPressed(int index, Control control) => R.Pressed.Contains((int)control);
        public static bool IsDisabledControlJustPressed(int index, Control control) => R.Pressed.Contains((int)control);
        public static bool IsDisabledControlPressed(int index, Control control) => R.Pressed.Contains((int)control);
    }

    public static class World
    {
        static WorldState W => Runtime.Instance.Bridge.World;
        static IEnumerable<EntityData> All(int kind) => W.Entities.Values.Where(e => e.Kind == kind).ToList();

        public static Prop[] GetAllProps() => All(EntityKind.Object).Select(e => new Prop(e.Handle)).ToArray();
        public static Vehicle[] GetAllVehicles() => All(EntityKind.Vehicle).Select(e => new Vehicle(e.Handle)).ToArray();
        public static Ped[] GetAllPeds() => All(EntityKind.Ped).Select(e => new Ped(e.Handle)).ToArray();

        public static Blip CreateBlip(Vector3 position)
        {
            var r = Runtime.Instance;
            var b = new BlipData { Handle = r.NextBlip++, X = position.X, Y = position.Y, Z = position.Z };
            r.Blips[b.Handle] = b;
            return new Blip(b.Handle);
        }
        /// <summary>
        /// The radius is ignored in this stub, which makes an ordinary point blip where the game
        /// would make an area blip.
        /// </summary>
        public static Blip CreateBlip(Vector3 position, float radius) => CreateBlip(position);

        static EntityData Spawn(int kind, Model model, Vector3 p, float heading)
        {
            var e = W.Add(kind, null, p.X, p.Y, p.Z, heading);
            e.Model = model.Hash;
            return e;
        }

        public static Task<Prop> CreateProp(Model model, Vector3 position, bool dynamic, bool placeOnGround) =>
            Task.FromResult(new Prop(Spawn(EntityKind.Object, model, position, 0).Handle));
        /// <summary>
        /// The rotation is ignored in this stub, and both the dynamic and placeOnGround flags are
        /// dropped, so the prop keeps the given position with heading 0.
        /// </summary>
        public static Task<Prop> CreateProp(Model model, Vector3 position, Vector3 rotation, bool dynamic, bool placeOnGround) =>
            CreateProp(model, position, dynamic, placeOnGround);
        public static Task<Vehicle> CreateVehicle(Model model, Vector3 position, float heading = 0f) =>
            Task.FromResult(new Vehicle(Spawn(EntityKind.Vehicle, model, position, heading).Handle));

        public static void DrawMarker(MarkerType type, Vector3 pos, Vector3 dir, Vector3 rot, Vector3 scale, System.Drawing.Color color,
            bool bobUpAndDown = false, bool faceCamera = false, bool rotateY = false, string textueDict = null, string textureName = null, bool drawOnEntity = false) =>
            Runtime.Instance.Markers.Add($"{Runtime.Name<MarkerType>((int)type)} {Runtime.Pos(pos.X, pos.Y, pos.Z)} rgba({color.R},{color.G},{color.B},{color.A})");

        public static float GetDistance(Vector3 a, Vector3 b) => a.DistanceTo(b);
    }

    public static class Audio
    {
        public static int PlaySoundFrontend(string soundFile, string soundSet = null)
        {
            Hooks.Print("sound", soundSet == null ? soundFile : $"{soundFile} ({soundSet})");
            return -1;
        }
        public static int PlaySoundAt(Vector3 position, string soundFile, string soundSet = null) => PlaySoundFrontend(soundFile, soundSet);
        public static void StopSound(int id) { }
        public static void ReleaseSound(int id) { }
    }
}

namespace CitizenFX.Core.UI
{
    public sealed class Notification
    {
        internal Notification(int handle) { Handle = handle; }
        public int Handle { get; }
        public void Hide() { }
    }

    public static class Screen
    {
        static int _notes;
        public static Notification ShowNotification(string message, bool blinking = false)
        {
            Hooks.Print("notify", message);
            return new Notification(++_notes);
        }
        public static void DisplayHelpTextThisFrame(string helpText) => Runtime.Instance.HelpThisFrame = helpText;
        public static void ShowSubtitle(string message, int duration = 2500) => Hooks.Print("subtitle", message);
        public static int Width => 1280;
        public static int Height => 720;

        public static class Fading
        {
            public static bool IsFadedIn => !Runtime.Instance.FadedOut;
            public static bool IsFadedOut => Runtime.Instance.FadedOut;
            /// <summary>
            /// Always false in this stub because DoScreenFadeIn and DoScreenFadeOut switch the fade
            /// at once. A loop that waits while the screen is fading ends on its first check.
            /// </summary>
            public static bool IsFadingIn => false;
            public static bool IsFadingOut => false;
            public static void FadeIn(int duration) => Native.API.DoScreenFadeIn(duration);
            public static void FadeOut(int duration) => Native.API.DoScreenFadeOut(duration);
        }

        public static class Hud
        {
            public static bool IsVisible { get => !Runtime.Instance.HudHidden; set => Runtime.Instance.HudHidden = !value; }
            public static bool IsRadarVisible { get => !Runtime.Instance.RadarHidden; set => Runtime.Instance.RadarHidden = !value; }
        }
    }
}
