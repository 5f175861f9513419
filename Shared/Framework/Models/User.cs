/*
 * Describes a user with roles, characters and department memberships, and looks up the user's rank
 * in one department.
 */
using Solvario.Fivem.Framework.Models;
using System.Collections.Generic;
using System.Linq;

namespace Solvario.Fivem.Framework.Models
{
    public class UserRole
    {
        public int UserRoleId { get; set; }
        public int RoleGroupId { get; set; }

        public int UserId { get; set; }

        public RoleGroup RoleGroup { get; set; }
    }

    public class User
    {
        public int UserId { get; set; }

        public int WebsiteId { get; set; }  

        public string Name { get; set; }
        public List<Role> Roles { get; set; }   

        public List<Character> Characters { get; set; } 

        public ICollection<UserDepartment> UserDepartments { get; set; }

        /// <summary>
        /// SingleOrDefault returns null when no membership matches, and ?.Rank passes that null on.
        /// It throws if UserDepartments is null or if two rows share the departmentId.
        /// </summary>
        public DepartmentRank GetRankForDepartment(int departmentId)
        {
            return UserDepartments.SingleOrDefault(ud => ud.DepartmentId == departmentId)?.Rank;
        }
    }
}
