/*
 * Data carried for a department badge card: the name comes from the character, and the unit
 * number, rank and website id come from the user's matching department entry.
 */
using Newtonsoft.Json;
using Solvario.Fivem.Framework.Models;
using System.Linq;

namespace Solvario.Fivem.ShowId.Client.Models
{
	public class Badge
	{
		public string FirstName { get; set; }
		public string LastName { get; set; }
		public int DepartmentId { get; set; }
		public string PhoneNumber { get; set; }
		public int? WebsiteId { get; set; }
		public string UnitNumber { get; set; }
		public string Rank { get; set; }
		/// <summary>
		/// The phoneNumber argument is stored as text. First throws InvalidOperationException if
		/// the user has no department entry with the character's DepartmentId.
		/// </summary>
		public Badge(Character character, User user, int phoneNumber)
		{
			FirstName = character.FirstName;
			LastName = character.LastName;
			DepartmentId = character.DepartmentId;
			PhoneNumber = $"{phoneNumber}";
			WebsiteId = user.WebsiteId;
			UnitNumber = user.UserDepartments.First(d => d.DepartmentId == character.DepartmentId).Identifier;
			Rank = user.UserDepartments.First(d => d.DepartmentId == character.DepartmentId).Rank.RankName;
		}

		/// <summary>
		/// Allows creation without arguments, as a deserializer requires.
		/// </summary>
		public Badge() { }
	}
}
