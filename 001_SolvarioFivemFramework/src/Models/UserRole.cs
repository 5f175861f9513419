namespace Solvario.Fivem.Framework.Models
{
    /// <summary>
    /// Has the same shape as Role, with only the key named differently.
    /// </summary>
    public class UserRole
    {
        public int UserRoleId { get; set; }
        public int RoleGroupId { get; set; }
        public int UserId { get; set; }
        public RoleGroup RoleGroup { get; set; }
    }
}
