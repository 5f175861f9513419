// Stands in for the game client's natives (CitizenFX.Core.Native.API) the scripts call: NUI, HUD and
// pause menu, controls, fades, player switch and collision (ready at once), decorators, concealment,
// IPLs and interiors, headshots (ready at once), stats, entities and players of the Host's world.
using CitizenFX.Core.StandIn;
using StandIn.Contract;

namespace CitizenFX.Core.Native
{
    public static partial class API
    {
        static Runtime R => Runtime.Instance;
        static EntityData E(int handle) => Host.World.Get(handle);
        static string NuiChannel => "nui " + GetCurrentResourceName();

        // NUI
        public static bool SendNuiMessage(string jsonString) { Host.Print(NuiChannel, jsonString); return true; }
        public static void SetNuiFocus(bool hasFocus, bool hasCursor)
        {
            R.NuiFocus = hasFocus; R.NuiCursor = hasCursor;
            Host.Print(NuiChannel, $"focus {(hasFocus ? "on" : "off")}");
        }
        public static void RegisterNuiCallbackType(string callbackType) => Runtime.Current?.NuiCallbacks.Add(callbackType);
        public static void ShutdownLoadingScreenNui() { }
        public static void ForceSocialClubUpdate() => Host.Quit("quit the game");

        // HUD, pause menu, text
        public static bool IsPauseMenuActive() => R.PauseMenu;
        public static bool IsHudHidden() => R.HudHidden;
        public static void DisplayHud(bool toggle) => R.HudHidden = !toggle;
        public static void DisplayRadar(bool toggle) => R.RadarHidden = !toggle;

        // Controls: a Host "press KEY" makes every control bound to that key just pressed for one frame.
        public static bool IsControlJustPressed(int group, int control) => R.Pressed.Contains(control);
        public static bool IsControlPressed(int group, int control) => R.Pressed.Contains(control);
        public static bool IsDisabledControlJustPressed(int group, int control) => R.Pressed.Contains(control);
        /// <summary>
        /// These do nothing in this stub. The next three calls read only the pressed set, so a
        /// control counts as pressed whether or not it is disabled.
        /// </summary>
        public static void DisableControlAction(int group, int control, bool disable) { }
        public static void EnableControlAction(int group, int control, bool enable) { }

        // Screen fades, player switch, collision: done at once.
        public static void DoScreenFadeOut(int duration) { if (!R.FadedOut) Host.Print("screen", "faded out"); R.FadedOut = true; }
        public static void DoScreenFadeIn(int duration) { if (R.FadedOut) Host.Print("screen", "faded in"); R.FadedOut = false; }
        public static bool IsScreenFadedOut() => R.FadedOut;
        public static bool IsScreenFadedIn() => !R.FadedOut;
        public static void SwitchOutPlayer(int ped, int flags, int switchType) { if (!R.SwitchedOut) Host.Print("screen", "switched out"); R.SwitchedOut = true; }
        public static void SwitchInPlayer(int ped) { if (R.SwitchedOut) Host.Print("screen", "switched in"); R.SwitchedOut = false; }
        public static int GetPlayerSwitchState() => R.SwitchedOut ? 5 : 12;
        public static bool IsPlayerSwitchInProgress() => R.SwitchedOut;
        public static void RequestCollisionAtCoord(float x, float y, float z) { }
        public static void RequestAdditionalCollisionAtCoord(float x, float y, float z) { }
        /// <summary>
        /// Always true in this stub, so a wait for collision never loops.
        /// </summary>
        public static bool HasCollisionLoadedAroundEntity(int entity) => true;

        // Stats, sounds
        public static bool StatSetFloat(uint statName, float value, bool save) { R.Stats[unchecked((int)statName)] = value; return true; }
        public static void PlaySoundFrontend(int soundId, string audioName, string audioRef, bool p3) => Audio.PlaySoundFrontend(audioName, audioRef);

        // Headshots: ready at once.
        public static int RegisterPedheadshot(int ped) => R.NextHeadshot++;
        public static bool IsPedheadshotReady(int id) => true;
        public static bool IsPedheadshotValid(int id) => true;
        public static string GetPedheadshotTxdString(int id) => "pedmugshot_" + id.ToString("00");
        public static void UnregisterPedheadshot(int id) { }

        // Decorators live on the shared entity data, so every client and the server see them.
        public static bool DecorRegister(string name, int type) { Host.World.DecorTypes[name] = type; return true; }
        public static bool DecorSetInt(int entity, string name, int value) => Decor(entity, name, value);
        public static bool DecorSetBool(int entity, string name, bool value) => Decor(entity, name, value);
        public static int DecorGetInt(int entity, string name) => E(entity)?.Decors.TryGetValue(name, out var v) == true && v is int i ? i : 0;
        public static bool DecorGetBool(int entity, string name) => E(entity)?.Decors.TryGetValue(name, out var v) == true && v is bool b && b;
        static bool Decor(int entity, string name, object value)
        {
            if (E(entity) is EntityData e) { e.Decors[name] = value; return true; }
            return false;
        }

        // Concealment of other players (by player index), for this client only.
        public static void NetworkConcealPlayer(int player, bool toggle, bool allowDamagingWhileConcealed)
        {
            if (toggle ? R.Concealed.Add(player) : R.Concealed.Remove(player))
                Host.Print("conceal", $"{GetPlayerName(player)} {(toggle ? "hidden" : "shown")}");
        }
        public static bool NetworkIsPlayerConcealed(int player) => R.Concealed.Contains(player);

        // IPLs and interiors. The ped is in an interior while it stands where a script put it.
        public static void RequestIpl(string iplName) { if (R.Ipls.Add(iplName)) Host.Print("ipl", "loaded " + iplName); }
        public static void RemoveIpl(string iplName) { if (R.Ipls.Remove(iplName)) Host.Print("ipl", "removed " + iplName); }
        /// <summary>
        /// This stub returns a nonzero id for every coordinate, because of the "| 1". In the game
        /// the native returns 0 where no interior exists, so any check of the form "id != 0" is
        /// always true here.
        /// </summary>
        public static int GetInteriorAtCoords(float x, float y, float z) => (WorldState.Hash($"{(int)x},{(int)y},{(int)z}") & 0x7ffffff) | 1;
        public static void LoadInterior(int interiorId) { }
        public static void DisableInterior(int interiorId, bool toggle) { }
        public static bool IsInteriorScene() => R.MyPed?.Indoors ?? false;

        // Players and entities of the world.
        public static int PlayerId() => Host.PlayerId - 1;
        public static int PlayerPedId() => R.Me?.Ped ?? 0;
        public static int GetPlayerPed(int player) => Host.World.Player(player == -1 ? Host.PlayerId : player + 1)?.Ped ?? 0;
        public static string GetPlayerName(int player) => Host.World.Player(player + 1)?.Name ?? "**Invalid**";
        public static bool DoesEntityExist(int entity) => E(entity) != null;
        public static Vector3 GetEntityCoords(int entity, bool alive) => E(entity) is EntityData e ? new Vector3(e.X, e.Y, e.Z) : Vector3.Zero;
        public static void SetEntityCoords(int entity, float x, float y, float z, bool xAxis, bool yAxis, bool zAxis, bool clearArea)
        {
            var ent = Entity.FromHandle(entity);
            if (ent != null) ent.Position = new Vector3(x, y, z);
        }
        public static void AttachEntityToEntity(int entity1, int entity2, int boneIndex, float xPos, float yPos, float zPos, float xRot, float yRot, float zRot,
            bool p9, bool useSoftPinning, bool collision, bool isPed, int vertexIndex, bool fixedRot)
        { if (E(entity1) is EntityData e) e.AttachedTo = entity2; }
        /// <summary>
        /// This stub returns the bone id unchanged, while the game maps a bone id to the ped's own
        /// bone index.
        /// </summary>
        public static int GetPedBoneIndex(int ped, int boneId) => boneId;
        public static bool IsPedInAnyVehicle(int ped, bool atGetIn) => E(E(ped)?.Vehicle ?? 0) != null;
    }
}
