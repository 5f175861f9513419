/*
 * Settable holder for one user id plus two string identifiers.
 */
namespace Solvario.Fivem.Livemap.Models
{
    public class DroppedPlayerInfo
    {
        public long userId { get; set; }
        public string steamId { get; set; }
        public string discordId { get; set; }
    }
}
