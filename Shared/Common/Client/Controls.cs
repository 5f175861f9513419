using System.Collections.Generic;
using System.Linq;
using CitizenFX.Core;
using CitizenFX.Core.Native;

namespace Solvario.Fivem.Common.Client
{
    /// <summary>
    /// Keyboard keys, read through the game controls that are bound to them.
    /// </summary>
    public static class Controls
    {
        public enum Keys
        {
            E,
            Y,
            N,
            DELETE
        }

        private static readonly Dictionary<Keys, Control[]> _keyControls = new Dictionary<Keys, Control[]>
        {
            [Keys.E] = new[] { Control.Pickup, Control.Context },
            [Keys.Y] = new[] { Control.MpTextChatTeam },
            [Keys.N] = new[] { Control.PushToTalk },
            [Keys.DELETE] = new[] { Control.PhoneOption },
        };

        /// <summary>
        /// True in the frame the key is pressed, unless its controls are disabled.
        /// </summary>
        public static bool IsKeyJustPressed(Keys key)
        {
            return _keyControls[key].Any(IsControlJustPressed);
        }

        /// <summary>
        /// True in the frame the key is pressed, whether or not its controls are disabled.
        /// </summary>
        public static bool IsKeyJustPressedRegardless(Keys key)
        {
            return _keyControls[key].Any(c => IsControlJustPressed(c) || API.IsDisabledControlJustPressed(0, (int)c));
        }

        public static bool IsControlJustPressed(Control control)
        {
            return API.IsControlJustPressed(0, (int)control);
        }
    }
}
