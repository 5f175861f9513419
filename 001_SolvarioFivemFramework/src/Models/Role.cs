namespace Solvario.Fivem.Framework.Models
{
    /// <summary>
    /// A link between one user and one role group, holding both ids and the loaded group.
    /// </summary>
    public class Role
    {
        public int RoleId { get; set; }
        public int RoleGroupId { get; set; }
        public int UserId { get; set; }
        public RoleGroup RoleGroup { get; set; }
    }
}
