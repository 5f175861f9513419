namespace Solvario.Fivem.ShowId.Client.Models
{
	/// <summary>
	/// The kinds of license card a character can show.
	/// </summary>
	public enum LicenseType
	{
		DRIVERS,
		CDL
	}
}
