namespace Solvario.Fivem.ShowId.Client.Models
{
	/// <summary>
	/// The class and endorsements printed on a license card of one type.
	/// </summary>
	public class LicenseExtras
	{
		public string Class { get; set; } = "C";
		public string Endorsements { get; set; } = "M1";
	}
}
