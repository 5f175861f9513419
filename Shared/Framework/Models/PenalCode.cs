/*
 * Penal code data as structs, so assigning or passing one copies all of its fields. An offence
 * carries a copy of its Title, and that Title holds only a reference to its Offences collection.
 * The struct layout is therefore not recursive.
 */
using System.Collections.Generic;

namespace Solvario.Fivem.Framework.Models
{
    public struct PenalCodeOffence
    {
        public int OffenceId { get; set; }    
        
        public string OffenceType { get; set; }

        public string Section { get; set; }  

        public string Description { get; set; }

        public string Details { get; set; }

        public string Notes { get; set; }

        public int JailTime { get; set; }

        public int FineAmount { get; set; } 

        // EF Navigational 
        public PenalCodeTitle Title { get; set; }   
    }

    public struct PenalCodeTitle
    {
        public int TitleNumber { get; set; }

        public string TitleName { get; set; }

        // Child EF Nav property
        public ICollection<PenalCodeOffence> Offences { get; set; }
    }

    /// <summary>
    /// Connects a report to an offence by ReportId and OffenceId. Count records how many times that
    /// offence is charged on the report.
    /// </summary>
    public struct ReportCharge
    {

        public int ReportId { get; set; }
        public int OffenceId { get; set; }

        public int Count {  get; set; }

        // EF Nav property
        public CharacterReport Report { get; set; }
        public PenalCodeOffence Offence { get; set; }
    }
}
