using System.Collections.Generic;
using System.Linq;

namespace Solvario.Fivem.Framework.Models
{
    public class User
    {
        public int UserId { get; set; }
        public int WebsiteId { get; set; }
        public string Name { get; set; }
        public List<Role> Roles { get; set; }

        public List<Character> Characters { get; set; }
        public ICollection<UserDepartment> UserDepartments { get; set; }

        public DepartmentRank GetRankForDepartment(int departmentId)
        {
            // SingleOrDefault throws if the user has two entries for one department and also
            // throws if UserDepartments is null; no entry gives a null rank.
            var departmentRank = UserDepartments.SingleOrDefault(ud => ud.DepartmentId == departmentId)?.Rank;

            return departmentRank;
        }
    }
}
