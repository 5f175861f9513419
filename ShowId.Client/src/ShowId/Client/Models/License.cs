/*
 * Data carried for one license card: holder details from a character, dates and a display id from
 * a license record, and class and endorsements from the extras for the license type. Both genuine
 * and fake cards use the same shape.
 */
using Newtonsoft.Json;
using Solvario.Fivem.Framework.Models;
using System;

namespace Solvario.Fivem.ShowId.Client.Models
{
	public class License
	{
		public string FirstName { get; set; }
		public string LastName { get; set; }
		public DateTime Dob { get; set; }
		public string Gender { get; set; }
		public DateTime Issued { get; set; }
		public DateTime? Expires { get; set; }
		/// <summary>
		/// These defaults last only when the parameterless constructor is used, because the main
		/// constructor always overwrites Class and Endorsements from the extras.
		/// </summary>
		public string Class { get; set; } = "C";
		public string Endorsements { get; set; } = "M1";
		public string LicenseId { get; set; }
		public string DisplayId { get; set; }
		public string Address { get; set; } = "999 Jode Lane Los Santos, SA 99999";
		public string Restrictions { get; set; } = "None";
		public LicenseType LicenseType { get; set; }

		public License(LicenseType type, Character ch, CharacterLicense license, LicenseExtras licenseExtras)
		{
			FirstName = ch.FirstName;
			LastName = ch.LastName;
			Dob = ch.DateOfBirth;
			Gender = ch.Gender;
			Issued = license.IssuedAt;
			Expires = license.ExpiresAt;
			// Pads the character id to eight digits after "A". For example, id 42 becomes
			// "A00000042".
			LicenseId = $"A{ch.CharacterId:D8}";
			DisplayId = license.DisplayId;
			LicenseType = type;

			// The extras of the license type give the Class and Endorsements.
			Class = licenseExtras.Class;
			Endorsements = licenseExtras.Endorsements;
		}

		/// <summary>
		/// Allows creation without arguments, as a deserializer requires, and keeps the property
		/// defaults above.
		/// </summary>
		public License() { }
	}
}
