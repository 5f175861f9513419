/*
 * Holds one player's handle, name, user id, license and staff flag as read-only values; the
 * constructor sets each property once, so an instance never changes afterwards.
 */
using CitizenFX.Core;
using CitizenFX.Core.Native;
using Solvario.Fivem.Common.Server;

namespace Solvario.Fivem.Common.Models
{
    public class FivemPlayer
    {
        public int Handle { get; }
        public string Name { get; }
        public int UserId { get; }
        public string License { get; }
        public bool IsStaff { get; }
        
        /// <summary>
        /// Copies arguments without checks, so null name or license stays null.
        /// </summary>
        public FivemPlayer(int handle, string name, int userId, string license, bool isStaff)
        {
            Handle = handle;
            Name = name;
            UserId = userId;
            License = license;
            IsStaff = isStaff;
        }
    }
}
