/*
 * A plain data holder that pairs a character's id and name with one owned property's name and
 * ownership id.
 */
namespace Solvario.Fivem.Framework.Properties.Client.Models
{
    public class OwnerInfo
    {
        public int CharacterId { get; set; }
        public string CharacterName { get; set; }
        public string PropertyName { get; set; }
        public int CharacterPropertyId { get; set; }
    }
}
