/*
 * Wraps character and licence endpoints of the backend API. Each call goes through PerformAsync,
 * and JSON replies are turned into model objects with Parse. In the methods that return data, a
 * non-2xx status, a blank body or any thrown exception all give null. Create and update take a
 * JSON string that the caller has already built, while licence creation builds its own body.
 */
using CitizenFX.Core;
using Newtonsoft.Json;
using Solvario.Fivem.Framework.Models;
using System.Collections.Generic;
using System.Threading.Tasks;
using static CitizenFX.Core.Native.API;
using static Solvario.Fivem.Common.Server.ServerCommonScript;
using static Solvario.Fivem.Framework.Server.Api.ApiClient;
using static Solvario.Fivem.Common.Json;

namespace Solvario.Fivem.Framework.Server.Api
{
	public static class CharacterService
	{
		public static async Task<List<Character>> GetCharactersForUserAsync(int userId)
		{
			try
			{
				var response = await PerformAsync($"character/getUserCharacters/{userId}");

				if (!string.IsNullOrWhiteSpace(response))
				{
					// A body that parses to null gives an empty list, so null still means a failed
					// or blank reply.
					return Parse<List<Character>>(response) ?? new List<Character>();
				}
				return null;
			}
			catch
			{
				return null;
			}
		}

		public static async Task<Character> CreateCharacterAsync(string json)
		{
			try
			{
				var response = await PerformAsync("character/create", "POST", json);

				if (!string.IsNullOrWhiteSpace(response))
				{
					return Parse<Character>(response);
				}
				return null;
			}
			catch
			{
				return null;
			}
		}

		public static async Task<Character> UpdateCharacterAsync(int characterId, string json)
		{
			try
			{
				var response = await PerformAsync($"character/update/{characterId}", "PUT", json);

				if (!string.IsNullOrWhiteSpace(response))
				{
					return Parse<Character>(response);
				}
				return null;
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// This method discards the result and has no try/catch: an exception reaches the caller,
		/// but an error status passes silently.
		/// </summary>
		public static async Task DeleteCharacterAsync(int characterId)
		{
			await PerformAsync($"character/delete/{characterId}", "DELETE");
		}

		public static async Task<CharacterLicense> CreateCharacterLicenseAsync(int characterId, string type)
		{
			try
			{
				// The anonymous object's property names, id and type, form the request body.
				var postData = Stringify(new { id = characterId, type });
				var response = await PerformAsync("character/license", "POST", postData);

				if (!string.IsNullOrWhiteSpace(response))
				{
					return Parse<CharacterLicense>(response);
				}
				return null;
			}
			catch
			{
				return null;
			}
		}

		public static async Task<CharacterLicense> EditCharacterLicenseAsync(int licenseId, string json)
		{
			try
			{
				var response = await PerformAsync($"character/license/{licenseId}", "PUT", json);

				if (!string.IsNullOrWhiteSpace(response))
				{
					return Parse<CharacterLicense>(response);
				}
				return null;
			}
			catch
			{
				return null;
			}
		}
	}
}
