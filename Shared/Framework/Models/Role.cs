/*
 * Role links a user to a RoleGroup by id. RoleGroup holds the group's name, its Immunity and
 * QueuePriority numbers and an IsTemp flag.
 */
using Solvario.Fivem.Framework.Models;

namespace Solvario.Fivem.Framework.Models
{
    public class Role
    {
        public int RoleId { get; set; }

        public int RoleGroupId { get; set; }    

        public int UserId { get; set; }

        public RoleGroup RoleGroup { get; set; }
    }

    public class RoleGroup
    {
        public int RoleGroupId { get; set; }    

        public string Name { get; set; }    

        public int Immunity { get; set; }

        public int QueuePriority { get; set; }

        public bool IsTemp { get; set; }    
    }
}
