namespace Solvario.Fivem.Framework.Models
{
    /// <summary>
    /// A value type, so copies read from a collection are independent; setting a field on one does
    /// not change the stored charge.
    /// </summary>
    public struct ReportCharge
    {
        public int ReportId { get; set; }
        public int OffenceId { get; set; }
        public int Count { get; set; }
        public PenalCodeOffence Offence { get; set; }
        public CharacterReport Report { get; set; }
    }
}
