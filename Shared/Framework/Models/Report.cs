using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Solvario.Fivem.Framework.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Solvario.Fivem.Framework.Models
{
    /// <summary>
    /// Reading goes through CharacterReportConverter so the Type value picks the subclass; writing
    /// uses the default serializer.
    /// </summary>
    [JsonConverter(typeof(CharacterReportConverter))]
    public class CharacterReport
    {
        // The Primary Key of CharacterReport
        public int ReportId { get; set; }

        // The location in which the incident took place.
        public string Location { get; set; }

        // An optional field that allows the issuer of the report to enter in an additional information.
        public string Notes { get; set; }

        // Redundancy property to indicate the type of report this is, providing context what type of report it is.
        public string Type { get; set; }

        // When the report was actually issued.
        public DateTime CreatedAt { get; set; }

        // When & if, the report is deleted, signifies that the report has been removed from the character file.
        public DateTime? DeletedAt { get; set; }

        // Navigational keys for CharacterReport
        public int RecipientId { get; set; }
        /// <summary>
        /// Refers to a User, not a Character, while RecipientId refers to a Character.
        /// </summary>
        public int IssuerId { get; set; }

        // Entity Framework Navigational parameters.
        public User Issuer { get; set; }
        public Character Recipient { get; set; }

        // There is a one to many relationship between CharacterReport and ReportCharge.
        public ICollection<Solvario.Fivem.Framework.Models.ReportCharge> Charges { get; set; }

    }

    public class CharacterArrest : CharacterReport
    {

    }

    /// <summary>
    /// A report with a fine; PaidAt stays null until payment.
    /// </summary>
    public class CharacterCitation : CharacterReport
    {
        // The monetary amount the character will have to pay for finish this Citation.
        public double Amount { get; set; }
        // When this citation gets paid, this timestamp is altered.
        public DateTime? PaidAt { get; set; }

    }

    public class CharacterWarning : CharacterReport
    {

    }
}
