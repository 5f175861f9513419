/*
 * Server-side handlers that answer framework events by calling the backend API services and
 * sending the results back as JSON. Most handlers receive the calling player, a callback guid and
 * an args list, parse ids out of args, and reply with ReturnClientCallback. OnGetAOP and
 * OnGetPlayerCharacters answer other server scripts through ReturnServerCallback instead. The
 * update and delete paths for characters, licenses, vehicles, bank accounts and property
 * ownerships first check ownership through GetOwnCharacters. That lookup fetches the user by Steam
 * and Discord identifiers and then loads the user's characters, so each check makes up to two API
 * calls and caches nothing. The patrol handlers read the service-name convar and forward it
 * without replying.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CitizenFX.Core;
using CitizenFX.Core.Native;
using static CitizenFX.Core.Native.API;
using static Solvario.Fivem.Common.Server.ServerCommonScript;
using static Solvario.Fivem.Framework.Server.Api.ApiClient;
using Solvario.Fivem.Framework.Common;
using static Solvario.Fivem.Framework.Server.Api.CharacterService;
using static Solvario.Fivem.Framework.Server.Api.UserService;
using Newtonsoft.Json;
using Solvario.Fivem.Common.Server.Models;
using Solvario.Fivem.Framework.Models;
using static Solvario.Fivem.Framework.Server.Api.VehicleService;
using static Solvario.Fivem.Framework.Server.Api.EconomyService;
using static Solvario.Fivem.Framework.Common.Config;
using static Solvario.Fivem.Common.Json;
using static Solvario.Fivem.Framework.Server.Api.PropertyService;
using Solvario.Fivem.Common.Server;
using static Solvario.Fivem.Framework.Server.Api.PatrolService;
using Solvario.Fivem.Framework.Server.Api;

namespace Solvario.Fivem.Framework.Server
{
	public class Main : ServerCommonScript
	{
		public Main() : base()
		{ }

		[EventHandler("PD:Server:Framework:GetUserFromId")]
		internal async void OnGetUserById([FromSource] Player player, string guid, List<object> args)
		{
			// The user is found from the identifiers of the player who raised the event; args is
			// not read for this lookup.
			var steamId = GetSteamId(player);
			var discordId = GetDiscordId(player);
			var user = await GetUserByIdentifiers(steamId, discordId);

			if (user != null)
			{
				// A null character list is replaced with an empty one, so the reply carries an
				// empty Characters array rather than null.
				user.Characters = await GetCharactersForUserAsync(user.UserId) ?? new List<Character>();

				ReturnClientCallback(player, guid, Stringify(user));
			}
			else
			{
				// An empty string, not the text "null", tells the client that no user matched
				// these identifiers.
				ReturnClientCallback(player, guid, "");
			}
		}

		[EventHandler("PD:Client:Framework:CreateCharacter")]
		internal async void OnCreateCharacter([FromSource] Player player, string guid, List<object> args)
		{
			var character = await CreateCharacterAsync((string)args[0]);

			ReturnClientCallback(player, guid, Stringify(character));
		}

		[EventHandler("PD:Client:Framework:UpdateCharacter")]
		internal async void OnEditCharacter([FromSource] Player player, string guid, List<object> args)
		{
			var characterId = int.Parse(args[0].ToString());
			// OwnsCharacter is awaited first, and UpdateCharacterAsync runs only when it is true;
			// otherwise null is stringified and sent back.
			var character = await OwnsCharacter(player, characterId) ? await UpdateCharacterAsync(characterId, (string)args[1]) : null;
			ReturnClientCallback(player, guid, Stringify(character));
		}

		[EventHandler("PD:Client:Framework:DeleteCharacter")]
		internal async void OnDeleteCharacter([FromSource] Player player, int characterId)
		{
			// A character the player does not own is dropped silently, because this event has no
			// callback to report it.
			if (!await OwnsCharacter(player, characterId)) return;
			await DeleteCharacterAsync(characterId);
		}

		[EventHandler("PD:Server:Framework:GetVehicleByPlate")]
		internal async void GetVehicleByPlate(int requestId, string licensePlate)
		{
			var vehicle = await GetVehicleByPlateAsync(licensePlate);
			// GetVehicleByPlateAsync returns an empty Vehicle when the reply parses to null, so
			// the empty string here means only a blank reply or an exception.
			var data = vehicle == null ? "" : Stringify(vehicle);

			// The answer goes out as a server event tagged with requestId, not as a client
			// callback, so the caller must match replies by that id.
			TriggerEvent("PD:Server:Framework:CB:GetVehicleByPlate", requestId, data);
		}

		[EventHandler("PD:Server:Framework:RegisterDriversLicense")]
		internal async void CreateDrivingLicense([FromSource] Player player, string guid, List<object> args)
		{
			var characterId = int.Parse(args[0].ToString());
			// The license type is fixed to "DRIVERS" whatever else is in args.
			var license = await OwnsCharacter(player, characterId) ? await CreateCharacterLicenseAsync(characterId, "DRIVERS") : null;

			ReturnClientCallback(player, guid, Stringify(license));
		}

		[EventHandler("PD:Server:Framework:EditDriversLicense")]
		internal async void EditDrivingLicense([FromSource] Player player, string guid, List<object> args)
		{
			var licenseId = int.Parse(args[0].ToString());
			var newData = (string)args[1];
			// Ownership is found by searching the licenses of every owned character; a character
			// whose Licenses is null gives null from ?., and the == true test turns that into no
			// match.
			var license = (await GetOwnCharacters(player)).Any(c => c.Licenses?.Any(l => l.LicenseId == licenseId) == true) ? await EditCharacterLicenseAsync(licenseId, newData) : null;

			ReturnClientCallback(player, guid, Stringify(license));
		}

		[EventHandler("PD:Server:Framework:RegisterVehicle")]
		internal async void RegisterVehicle([FromSource] Player player, string guid, List<object> args)
		{
			string jsonData = (string)args[0];
			var vehicle = await RegisterVehicleAsync(jsonData);

			ReturnClientCallback(player, guid, Stringify(vehicle));
		}

		[EventHandler("PD:Server:Framework:EditVehicle")]
		internal async void UpdateVehicle([FromSource] Player player, string guid, List<object> args)
		{
			var vehicleId = int.Parse(args[0].ToString());
			var newData = (string)args[1];
			// Same check as for licenses, over each character's Vehicles; only a vehicle already
			// listed under one of the player's characters can be updated.
			var vehicle = (await GetOwnCharacters(player)).Any(c => c.Vehicles?.Any(v => v.VehicleId == vehicleId) == true) ? await UpdateVehicleAsync(vehicleId, newData) : null;

			ReturnClientCallback(player, guid, Stringify(vehicle));
		}

		[EventHandler("PD:Server:Framework:DeleteVehicle")]
		internal async void DeleteVehicle([FromSource] Player player, int vehicleId)
		{
			// An unowned vehicle id returns with no reply, because this event has no callback.
			if (!(await GetOwnCharacters(player)).Any(c => c.Vehicles?.Any(v => v.VehicleId == vehicleId) == true)) return;
			await DeleteVehicleAsync(vehicleId);
		}

		[EventHandler("PD:Server:CB:GetCharactersBankAccounts")]
		internal async void GetCharactersBankAccounts([FromSource] Player player, string guid, List<object> args)
		{
			var characterId = int.Parse(args[0].ToString());
			var bankAccounts = await GetBankAccountsForCharacter(characterId);

			ReturnClientCallback(player, guid, Stringify(bankAccounts));
		}

		[EventHandler("PD:Server:CB:CreateBankAccount")]
		internal async void CreateBankAccount([FromSource] Player player, string guid, List<object> args)
		{
			string accountName = (string)args[0];
			var account = await EconomyService.CreateBankAccount(accountName);

			ReturnClientCallback(player, guid, Stringify(account));
		}

		[EventHandler("PD:Server:CB:UpdateBankAccount")]
		internal async void UpdateBankAccount([FromSource] Player player, string guid, List<object> args)
		{
			var accountId = int.Parse(args[0].ToString());
			string newData = (string)args[1];
			// Gets null when the account is not among the accounts of any owned character, and
			// null is stringified for the reply.
			var account = await OwnsBankAccount(player, accountId) ? await EconomyService.UpdateBankAccount(accountId, newData) : null;

			ReturnClientCallback(player, guid, Stringify(account));
		}

		[EventHandler("PD:Server:DeleteBankAccount")]
		internal async void DeleteBankAccount([FromSource] Player player, int accountId)
		{
			if (!await OwnsBankAccount(player, accountId)) return;
			await EconomyService.DeleteBankAccount(accountId);
		}

		[EventHandler("PD:CB:Server:ModifyBankAccountBalance")]
		internal async void ModifyBankBalance([FromSource] Player player, string guid, List<object> args)
		{
			var accountId = int.Parse(args[0].ToString());
			var modifier = double.Parse(args[1].ToString());
			// The result is passed to the client as it is, without Stringify, so it is null when
			// the account is not owned.
			var result = await OwnsBankAccount(player, accountId) ? await ModifyAccountBalance(accountId, modifier) : null;

			ReturnClientCallback(player, guid, result);
		}

		[EventHandler("PD:Server:CB:UpdateCharacterCash")]
		internal async void UpdateCharacterCash([FromSource] Player player, string guid, List<object> args)
		{
			var characterId = int.Parse(args[0].ToString());
			var modifier = double.Parse(args[1].ToString());
			// The ternary with null makes newCash nullable, and that value is sent without
			// Stringify.
			var newCash = await OwnsCharacter(player, characterId) ? await EconomyService.UpdateCharacterCash(characterId, modifier) : null;

			ReturnClientCallback(player, guid, newCash);
		}

		[EventHandler("PD:Server:UpdateCharacterCash")]
		internal async void UpdateCharacterCashOnline([FromSource] Player source, int characterId, double modifier)
		{
			// Only server scripts change cash this way: a player's client goes through the callback above.
			if (source != null) return;
			// Only reached when source is null, so it runs for server-side triggers alone.
			var newCash = await EconomyService.UpdateCharacterCash(characterId, modifier);

			foreach (var player in Players)
			{
				try
				{
					// The state value is dynamic, and ?? 0 maps a missing CharacterId to 0, which
					// the next line skips.
					int otherCharId = player.State.Get("CharacterId") ?? 0;
					if (otherCharId == 0 || otherCharId != characterId) continue;
				}
				catch (System.Exception e)
				{
					Debug.WriteLine(@"FRAMEWORK: Error getting ""CharacterId"" state. An exception was thrown and caught.");
					Debug.WriteLine(e.Message);
					Debug.WriteLine(e.StackTrace);
					continue;
				}
				// Each player whose CharacterId equals characterId gets the new total, and
				// GetValueOrDefault sends 0 when the update returned null.
				player.TriggerEvent("PD:Client:ForceCashDisplayUpdate", newCash.GetValueOrDefault());
			}
		}

		[EventHandler("PD:Server:Framework:Properties:GetAddresses")]
		internal async void GetAddresses([FromSource] Player player, string guid, List<object> args)
		{
			var addresses = await GetPropertyAddresses();

			ReturnClientCallback(player, guid, Stringify(addresses));
		}

		[EventHandler("PD:Server:Framework:Properties:GetProperties")]
		internal async void GetProperties([FromSource] Player player, string guid, List<object> args)
		{
			var properties = await PropertyService.GetProperties();

			ReturnClientCallback(player, guid, Stringify(properties));
		}

		[EventHandler("PD:Server:Framework:Properties:GetCharacterProperties")]
		internal async void GetCharacterProperties([FromSource] Player player, string guid, List<object> args)
		{
			var characterId = int.Parse(args[0].ToString());
			var ownerships = await PropertyService.GetCharacterProperties(characterId);

			ReturnClientCallback(player, guid, Stringify(ownerships));
		}

		[EventHandler("PD:Server:Framework:Properties:GetOwnershipById")]
		internal async void GetPropertyOwnershipById([FromSource] Player player, string guid, List<object> args)
		{
			var ownershipId = int.Parse(args[0].ToString());
			var ownership = await PropertyService.GetPropertyOwnershipById(ownershipId);

			ReturnClientCallback(player, guid, Stringify(ownership));
		}

		[EventHandler("PD:Server:Framework:Properties:CreateOwnership")]
		internal async void CreatePropertyOwnership([FromSource] Player player, string guid, List<object> args)
		{
			string jsonData = (string)args[0];
			var ownership = await PropertyService.CreatePropertyOwnership(jsonData);

			ReturnClientCallback(player, guid, Stringify(ownership));
		}

		[EventHandler("PD:Server:Framework:Properties:DeleteOwnership")]
		internal async void DeletePropertyOwnership([FromSource] Player player, string guid, List<object> args)
		{
			var ownershipId = int.Parse(args[0].ToString());
			// The && short-circuits, so the API delete runs only when one of the player's
			// characters lists this ownership; otherwise the reply is false.
			var deleted = (await GetOwnCharacters(player)).Any(c => c.Properties?.Any(p => p.CharacterPropertyId == ownershipId) == true) && await PropertyService.DeletePropertyOwnership(ownershipId);

			ReturnClientCallback(player, guid, deleted);
		}

		[EventHandler("PD:Server:Framework:Properties:GetOwnerhipsAtAddress")]
		internal async void OnGetOwnershipsAtAddress([FromSource] Player player, string guid, List<object> args)
		{
			var propertyId = int.Parse(args[0].ToString());
			// args[0] is sent as the address id to GetOwnershipsByAddress, and a null result is
			// stringified for the reply.
			var ownerships = await GetOwnershipsByAddress(propertyId);

			ReturnClientCallback(player, guid, Stringify(ownerships));
		}

		[EventHandler("PD:Client:Framework:GetOwnershipsForCharacter")]
		internal async void GetOwnershipsForChar([FromSource] Player player, string guid, List<object> args)
		{
			var characterId = int.Parse(args[0].ToString());
			var ownerships = await PropertyService.GetCharacterProperties(characterId);

			ReturnClientCallback(player, guid, Stringify(ownerships));
		}

		[EventHandler("PD:Client:Framework:GetOwnershipById")]
		internal async void OnGetOwnershipById([FromSource] Player player, string guid, List<object> args)
		{
			var ownershipId = int.Parse(args[0].ToString());
			var ownership = await PropertyService.GetPropertyOwnershipById(ownershipId);

			ReturnClientCallback(player, guid, Stringify(ownership));
		}

		[EventHandler("PD:Server:CB:GetCurrentAop")]
		internal async void OnGetAOP(string guid, List<object> args)
		{
			// With the convar unset, the empty name is still sent, and GetAopForServer falls back
			// to "Statewide" on any failure.
			var serverName = GetConvar("seltaria_service_name", "");
			var result = await GetAopForServer(serverName);

			ReturnServerCallback(guid, result);
		}

		/// <summary>
		/// The characters of the user that the player's identifiers belong to, with their vehicles,
		/// licenses, bank accounts and properties; none for a player without a user.
		/// </summary>
		internal static async Task<List<Character>> GetOwnCharacters(Player player)
		{
			var user = await GetUserByIdentifiers(GetSteamId(player), GetDiscordId(player));
			// The null checks collapse to one result. With no user, the inner expression is null
			// and ?? gives an empty list. With a user whose character fetch returns null, the
			// result is also an empty list. Callers can therefore run Any without a null check.
			return (user == null ? null : await GetCharactersForUserAsync(user.UserId)) ?? new List<Character>();
		}

		internal static async Task<bool> OwnsCharacter(Player player, int characterId)
		{
			// True only if one of the user's characters has this id, so an id of 0 or a foreign id
			// gives false.
			return (await GetOwnCharacters(player)).Any(c => c.CharacterId == characterId);
		}

		internal static async Task<bool> OwnsBankAccount(Player player, int accountId)
		{
			// A character whose BankAccounts is null counts as no match, through the ?. and ==
			// true pair.
			return (await GetOwnCharacters(player)).Any(c => c.BankAccounts?.Any(a => a.BankAccountId == accountId) == true);
		}

		[EventHandler("PD:Server:CB:GetPlayerCharacters")]
		internal async void OnGetPlayerCharacters(string guid, List<object> args)
		{
			// args[0] is read as a server id into Players; when that lookup gives null, the reply
			// is an empty list stringified.
			var player = Players[int.Parse(args[0].ToString())];
			ReturnServerCallback(guid, Stringify(player == null ? new List<Character>() : await GetOwnCharacters(player)));
		}

		[EventHandler("PD:Server:Framework:AddPatrolLogEvent")]
		internal async void OnAddPatrolLogEvent(int userId, int characterId)
		{
			var serverName = GetConvar("seltaria_service_name", "");
			// The user and character ids come straight from the event, and PatrolService swallows
			// every exception, so no failure reaches this handler.
			await AddPatrolLogEvent(userId, characterId, serverName);
		}

		[EventHandler("PD:Server:Framework:StartPatrolLog")]
		internal async void OnStartPatrolLog(int userId)
		{
			var serverName = GetConvar("seltaria_service_name", "");
			// Start and end are separate events, and nothing here pairs them; each call only
			// forwards the user id with the current service name.
			await StartPatrolLog(userId, serverName);
		}

		[EventHandler("PD:Server:Framework:EndPatrolLog")]
		internal async void OnEndPatrolLog([FromSource] Player player, int userId)
		{
			var serverName = GetConvar("seltaria_service_name", "");
			// Same forwarding as the start handler, using the same convar, so both calls name the
			// same service.
			await EndPatrolLog(userId, serverName);
		}
	}
}
