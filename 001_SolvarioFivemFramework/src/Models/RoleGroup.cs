namespace Solvario.Fivem.Framework.Models
{
    public class RoleGroup
    {
        /// <summary>
        /// Identifies the group that Role and UserRole point at through RoleGroupId.
        /// </summary>
        public int RoleGroupId { get; set; }
        public string Name { get; set; }
        public int Immunity { get; set; }
        public int QueuePriority { get; set; }
        public bool IsTemp { get; set; }
    }
}
