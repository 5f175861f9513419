/*
 * Describes departments and how a user belongs to them. UserDepartment links one user to one
 * department with a rank and an identifier, and DepartmentRank gives each department's ranks an
 * order and a salary.
 */
using Solvario.Fivem.Framework.Models;
using System;

namespace Solvario.Fivem.Framework.Models
{
    public class Department
    {
        public int DepartmentId { get; set; }

        public string Name { get; set; }

        public string ShortName { get; set; }

        public int Type { get; set; }

        public bool IsCadEnabled { get; set; }

        public bool IsInGame { get; set; }

        public bool IsReserve { get; set; }

        public bool IsIdentifierInherited { get; set; } 

    }

    /// <summary>
    /// One row per user and department pair. User.GetRankForDepartment looks for exactly one row
    /// whose DepartmentId matches and returns its Rank.
    /// </summary>
    public class UserDepartment
    {
        public int UserDepartmentId { get; set; }

        public string Identifier { get; set; }

        /// <summary>
        /// IsPrimary is a stored flag, and nothing here checks that only one of a user's rows has
        /// it set.
        /// </summary>
        public bool IsPrimary { get; set; }

        public int DepartmentId { get; set; }
        public int RankId { get; set; }
        public int UserId { get; set; }

        public Department Department { get; set; }
        public DepartmentRank Rank { get; set; }
    }

    public class DepartmentRank
    {
        public int RankId { get; set; }

        public string RankName { get; set; }

        public string RankNameShort { get; set; }

        public bool IsReserveRank { get; set; } 

        public int DepartmentId { get; set; }

        /// <summary>
        /// SortId gives the order of ranks within one department.
        /// </summary>
        public int SortId { get; set; }

        public float Salary { get; set; }

        public Department Department { get; set; }

        public DepartmentRank Rank { get; set; }
    }
}
