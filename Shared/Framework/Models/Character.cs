using Solvario.Fivem.Framework.Models;
using System;
using System.Collections.Generic;

namespace Solvario.Fivem.Framework.Models
{
    /// <summary>
    /// A player character owned by a user, with its own cash, department, reports, vehicles,
    /// licenses, accounts and properties.
    /// </summary>
    public class Character
    {
        public int CharacterId { get; set; }

        public DateTime DateOfBirth { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string Gender { get; set; }

        public DateTime CreatedAt { get; set; }

        public DateTime? LastUsedAt { get; set; }

        /// <summary>
        /// Null until the character is deleted; IsDeleted is kept as a separate flag.
        /// </summary>
        public DateTime? DeletedAt { get; set; }

        /// <summary>
        /// Null while the character is alive.
        /// </summary>
        public DateTime? DeceasedAt { get; set; }

        public bool IsDeleted { get; set; }

        // ID of the Twotter (Social Media Service) account for this character (if it exists)
        public string TwotterUsername { get; set; }

        // Amount of cash held by the character's person
        public double? CashOnHand { get; set; }

        // Foreign Keys
        public int UserId { get; set; }
        /// <summary>
        /// Each character belongs to exactly one department at a time.
        /// </summary>
        public int DepartmentId { get; set; } // This is the department of which the character works for.

        // Entity Framework Navigational Properties
        public User User { get; set; }
        public Department Department { get; set; }
        /// <summary>
        /// Holds arrests, citations and warnings alike, as CharacterReport subclasses.
        /// </summary>
        public List<CharacterReport> Reports { get; set; }

        public List<Vehicle> Vehicles { get; set; }

        public List<CharacterLicense> Licenses { get; set; }

        public List<BankAccount> BankAccounts { get; set; }

        public List<CharacterProperty> Properties { get; set; }
    }
}
