using CitizenFX.Core.Native;

namespace Solvario.Fivem.Common.Client
{
    /// <summary>
    /// The game's HUD and radar together.
    /// </summary>
    public static class Hud
    {
        public static void Hide()
        {
            API.DisplayHud(false);
            API.DisplayRadar(false);
        }

        public static void Show()
        {
            API.DisplayHud(true);
            API.DisplayRadar(true);
        }
    }
}
