/*
 * Builds and exchanges driver's license and badge cards between players on the client. A show
 * handler picks a recipient, plays a wallet hand-off animation and sends the card as JSON to a
 * server event, together with the recipient's server id. The display handlers take a card payload
 * and the sender's handle, take a headshot of the sender's ped and post both to the NUI page.
 * DisplayIdTick then runs each frame until the card is hidden. The show handlers read the
 * character, user, license and badge data cached by the framework change events, so nothing can be
 * shown until those events have arrived.
 */
using CitizenFX.Core;
using CitizenFX.Core.Native;
using CitizenFX.Core.UI;
using Newtonsoft.Json;
using Solvario.Fivem.Common;
using Solvario.Fivem.Common.Client;
using Solvario.Fivem.Framework.Models;
using Solvario.Fivem.ShowId.Client.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Solvario.Fivem.ShowId.Client
{
	public class Main : ClientCommonScript
	{
		internal const string ID_ANIM_DICT = "random@atm_robbery@return_wallet_male";
		internal const string ID_ANIM_NAME = "return_wallet_positive_b_player";

		/// <summary>
		/// Filled by OnUserLoaded and OnCharacterChanged. The show handlers refuse to run while the
		/// fields they need are null.
		/// </summary>
		internal User _user;
		internal Badge _badge;
		internal Character _character;
		internal Character _previousFakeCharacter;
		internal CharacterLicense _previousFakeCharacterLicense;
		/// <summary>
		/// The sender handle, fake flag and raw JSON of the last license that passed OnDisplayId's
		/// checks. /viewlastid replays them; badges are not recorded.
		/// </summary>
		internal int _lastPlayer;
		internal bool _lastIdFake;
		internal string _lastLicense;
		/// <summary>
		/// The headshot handle registered for the card on screen, or null when none is held. It is
		/// shared by GetHeadshot and DisplayIdTick.
		/// </summary>
		internal int? _headshot;

		internal readonly Model WALLET_MODEL = new Model("prop_ld_wallet_01");

		private readonly Random _random = new Random();

		/// <summary>
		/// Keyed by every LicenseType value, but empty whenever the current character has no
		/// DRIVERS license record.
		/// </summary>
		internal readonly Dictionary<LicenseType, License> _licenses = new Dictionary<LicenseType, License>();

		public Main()
		{
			TriggerEvent("chat:addSuggestion", "/id", "Shows your character's Name and Date of Birth.");
			TriggerEvent("chat:addSuggestion", "/showbadge", "Shows your badge to a nearby player.");
			TriggerEvent("chat:addSuggestion", "/showid", "Shows your license to a nearby player.");
			TriggerEvent("chat:addSuggestion", "/showfakeid", "Shows your license to a nearby player.");
			TriggerEvent("chat:addSuggestion", "/viewlastid", "Review the last license you were shown.");
		}

		[Command("viewlastid")]
		internal void OnShowLastId()
		{
			// This goes through the same checks as a fresh card, so nothing shows if the stored
			// sender has since left or no card was received yet.
			OnDisplayId(_lastLicense, _lastIdFake, _lastPlayer);
		}

		[Command("id")]
		internal void OnId()
		{
			if(_character == null) return;

			// Only a local notification; no other player is sent anything.
			Screen.ShowNotification($"~o~Name: {_character.FirstName} {_character.LastName}\nDOB: {_character.DateOfBirth.ToShortDateString()}", true);
		}

		/// <summary>
		/// Runs once per frame while a card is open, showing the hide prompt and blocking the
		/// game's own use of FrontendDelete for that frame.
		/// </summary>
		internal async Task DisplayIdTick()
		{
			Screen.DisplayHelpTextThisFrame("~INPUT_FRONTEND_DELETE~ Hide ID");
			Game.DisableControlThisFrame(0, Control.FrontendDelete);

			// The card also closes when the pause menu opens or the HUD is hidden, not only on a
			// Delete press.
			if(Controls.IsKeyJustPressedRegardless(Controls.Keys.DELETE)
				|| API.IsPauseMenuActive() || API.IsHudHidden())
			{
				API.SendNuiMessage(Json.Stringify(new
				{
					action = "HIDE_LICENSE"
				}));
				if(_headshot.HasValue) API.UnregisterPedheadshot(_headshot.Value);
				_headshot = null;
				// Unsubscribing here is the only way this tick stops. Each received card adds it
				// once, taking off a subscription still held from an earlier card.
				Tick -= DisplayIdTick;
			}

			// Delay(0) hands control back until the next frame, which gives the per-frame
			// behaviour.
			await Delay(0);
		}

		[EventHandler("PD:Client:ShowId:Display")]
		internal void OnShowId(int recipientHandle)
		{
			var licenseType = LicenseType.DRIVERS;

			Player recipient;
			// A handle of 0 means the nearest other player. The limit of 30 is a squared 2D
			// distance, so the radius is about 5.5 units. Anyone sharing the local player's
			// vehicle is excluded. Candidates are then ordered by full 3D distance.
			if(recipientHandle == 0)
			{
				recipient = Players
					.Where(p => p != null && Entity.Exists(p.Character) && p != ClientPlayer
						&& p.Character.Position.DistanceToSquared2D(ClientPed.Position) <= 30
						&& (!Entity.Exists(ClientCurrentVehicle) || p.Character.CurrentVehicle != ClientCurrentVehicle))
					.OrderBy(p => p.Character.Position.DistanceTo(ClientPed.Position))
					.FirstOrDefault();
			} else
			{
				recipient = Players[recipientHandle];
			}

			if(recipient == null)
			{
				Screen.ShowNotification("~r~No one found to show your license to.", true);
				return;
			}

			if(_character == null)
			{
				Screen.ShowNotification("~r~Unable to find your character. Please ensure it is a civilian character setup through the framework and DMV with a license.", true);
				return;
			}

			// The record must belong to this CharacterId and be of type DRIVERS. Other license
			// types in the list are ignored here.
			var license = _character.Licenses?.FirstOrDefault(
				x => x.CharacterId == _character.CharacterId && x.LicenseType == "DRIVERS");

			if(license != null)
			{
				Screen.ShowNotification($"~o~Drivers License\nName: {_character.FirstName} {_character.LastName}\nDOB: {_character.DateOfBirth.ToShortDateString()}");

				PassWallet();

				// Sends the prebuilt DRIVERS entry from _licenses rather than the record just
				// found. The false flag marks the card as genuine for the receiver.
				TriggerServerEvent("PD:Server:ShowId:Display", recipient.ServerId, Json.Stringify(_licenses[licenseType]), false);
			} else
			{
				Screen.ShowNotification("~r~You do not have a Drivers License. Create one with \"/dmv\", then resleect the character.", true);
			}
		}

		[EventHandler("PD:Client:ShowId:DisplayFake")]
		internal void OnShowFakeId(int recipientHandle)
		{
			Player recipient;
			if(recipientHandle == 0)
			{
				recipient = Players
					.Where(p => p != null && Entity.Exists(p.Character) && p != ClientPlayer
						&& p.Character.Position.DistanceToSquared2D(ClientPed.Position) <= 30
						&& (!Entity.Exists(ClientCurrentVehicle) || p.Character.CurrentVehicle != ClientCurrentVehicle))
					.OrderBy(p => p.Character.Position.DistanceTo(ClientPed.Position))
					.FirstOrDefault();
			} else
			{
				recipient = Players[recipientHandle];
			}

			if(recipient == null)
			{
				Screen.ShowNotification("~r~No one found to show your license to.", true);
				return;
			}

			if(_character == null)
			{
				Screen.ShowNotification("~r~Unable to find your character. Please ensure it is a civilian character setup through the framework and DMV with a license.", true);
				return;
			}

			var license = _character.Licenses?.FirstOrDefault(
				x => x.CharacterId == _character.CharacterId && x.LicenseType == "DRIVERS");

			if(license == null)
			{
				Screen.ShowNotification("~r~You do not have a Drivers License. Create one with \"/dmv\", then resleect the character.", true);
				return;
			}

			// Only the birth year and gender are kept from the real character. Next(1, 12) gives
			// months 1 to 11 and Next(1, 28) gives days 1 to 27, so every generated date exists.
			// The random CharacterId falls between 1 and 9998.
			_previousFakeCharacter = new Character
			{
				DateOfBirth = new DateTime(_character.DateOfBirth.Year, _random.Next(1, 12), _random.Next(1, 28)),
				Gender = _character.Gender,
				FirstName = Persona.GetFirstName(_character.Gender == "M"),
				LastName = Persona.GetLastName(),
				CharacterId = _random.Next(1, 9999)
			};

			// Builds a 9-digit number times ten plus one random digit, giving 10 digits. For
			// example, 123456789 becomes 1234567890 plus 4, or 1234567894. The 10L keeps the
			// product in long, because values near 999999998 times 10 would overflow int.
			var dlId = (_random.Next(100000000, 999999999) * 10L) + _random.Next(0, 10);
			_previousFakeCharacterLicense = new CharacterLicense
			{
				CharacterId = _previousFakeCharacter.CharacterId,
				DisplayId = $"{dlId}",
				IssuedAt = new DateTime(DateTime.Now.Year - _random.Next(1, 8), _random.Next(1, 12), _random.Next(1, 28)),
				ExpiresAt = new DateTime(DateTime.Now.Year + _random.Next(1, 8), _random.Next(1, 12), _random.Next(1, 28)),
			};

			Screen.ShowNotification($"~o~Fake ID\nName: {_previousFakeCharacter.FirstName} {_previousFakeCharacter.LastName}\nDOB: {_previousFakeCharacter.DateOfBirth.ToShortDateString()}");

			PassWallet();

			// The fake flag is true, so the receiver's OnDisplayId passes faked = true to the
			// page.
			TriggerServerEvent("PD:Server:ShowId:Display", recipient.ServerId, Json.Stringify(new License(LicenseType.DRIVERS, _previousFakeCharacter, _previousFakeCharacterLicense, GetLicenseExtras(LicenseType.DRIVERS))), true);
		}

		[EventHandler("PD:Client:ShowId:DisplayBadge")]
		internal void OnShowBadge(int recipientHandle)
		{
			Player recipient;
			if(recipientHandle == 0)
			{
				recipient = Players
					.Where(p => p != null && Entity.Exists(p.Character) && p != ClientPlayer
						&& p.Character.Position.DistanceToSquared2D(ClientPed.Position) <= 30
						&& (!Entity.Exists(ClientCurrentVehicle) || p.Character.CurrentVehicle != ClientCurrentVehicle))
					.OrderBy(p => p.Character.Position.DistanceTo(ClientPed.Position))
					.FirstOrDefault();
			} else
			{
				recipient = Players[recipientHandle];
			}

			if(recipient == null)
			{
				Screen.ShowNotification("~r~No one found to show your badge to.", true);
				return;
			}

			if(_character == null)
			{
				Screen.ShowNotification("~r~Unable to find your character. Please ensure it is a first responder character setup through the framework.", true);
				return;
			}
			// Civilians are turned away before the user check, so they see the badge message even
			// with no portal account loaded.
			if(_character.Department.Type == Events.DepartmentType.Civilian)
			{
				Screen.ShowNotification("~r~You do not have a Badge.", true);
				return;
			}
			if(_user == null)
			{
				Screen.ShowNotification("~r~Unable to find your portal account. This can only be fixed by reconnecting.", true);
				return;
			}

			// The notification reads the _badge cached at character change, while the card sent
			// below is built fresh from the current character and user.
			Screen.ShowNotification($"~o~Badge: {_badge.Rank} {_badge.FirstName} {_badge.LastName}");

			PassWallet();

			// The third constructor argument is filled with this player's ServerId.
			TriggerServerEvent("PD:Server:ShowId:DisplayBadge", recipient.ServerId, Json.Stringify(new Badge(_character, _user, ClientPlayer.ServerId)), false);
		}

		[EventHandler("PD:Client:ShowId:DisplayId")]
		internal async void OnDisplayId(string licenseObj, bool isFake, int srcHandle)
		{
			var player = Players[srcHandle];
			var license = Json.Parse<License>(licenseObj);

			// Returns silently if the sender is not known locally, has no ped, or the JSON does
			// not parse.
			if(player == null || license == null || !Entity.Exists(player.Character))
				return;

			if(!Entity.Exists(ClientPed))
				return;

			// Removing before adding keeps at most one subscription, whatever number of cards
			// arrive.
			Tick -= DisplayIdTick;
			Tick += DisplayIdTick;

			// The headshot is of the sender's ped, not the local player's.
			var headshotDict = await GetHeadshot(player.Character);

			API.SendNuiMessage(Json.Stringify(new
			{
				action = "SHOW_LICENSE",
				license = license,
				faked = isFake,
				headshot = headshotDict
			}));
			// Saved only after the card is posted, so a payload that failed the checks never
			// replaces the last viewable one.
			_lastIdFake = isFake;
			_lastLicense = licenseObj;
			_lastPlayer = srcHandle;
		}

		[EventHandler("PD:Client:ShowId:ShowBadge")]
		internal async void OnDisplayBadge(int sourceId, string badgeObj)
		{
			var player = Players[sourceId];
			var badge = Json.Parse<Badge>(badgeObj);

			if(player == null || badge == null || !Entity.Exists(player.Character))
				return;

			if(!Entity.Exists(ClientPed))
				return;

			Tick -= DisplayIdTick;
			Tick += DisplayIdTick;

			var headshotDict = await GetHeadshot(player.Character);

			API.SendNuiMessage(Json.Stringify(new
			{
				action = "SHOW_BADGE",
				badge = badge,
				headshot = headshotDict
			}));
		}

		[EventHandler("PD:Client:Vehicles:onCharacterReload")]
		internal void OnCharacterLicenseChange(string character)
		{
			// A reload carries a full character payload and is treated exactly like a character
			// change.
			OnCharacterChanged(character);
		}

		[EventHandler("PD:Framework:UserChanged")]
		internal void OnUserLoaded(string user)
		{
			// OnCharacterChanged builds the badge from the _user held at that moment, so a user
			// change that arrives later does not update a badge already built.
			_user = Json.Parse<User>(user);
		}

		[EventHandler("PD:Framework:CharacterChanged")]
		internal void OnCharacterChanged(string character)
		{
			_character = Json.Parse<Character>(character);

			_licenses.Clear();
			// Without a DRIVERS record the map stays empty after the Clear, and no license cards
			// can be built.
			if(_character.Licenses != null && _character.Licenses.Any(x => x.LicenseType == "DRIVERS"))
			{
				foreach(LicenseType v in Enum.GetValues(typeof(LicenseType)))
				{
					// Every license type takes the character's drivers license record. Only the
					// extras differ between types.
					_licenses.Add(v, new License(v, _character, _character.Licenses.First(x => x.LicenseType == "DRIVERS"), GetLicenseExtras(v)));
				}
			}

			// Non-civilians get a badge built from the current character and user. The Badge
			// constructor needs a matching department entry on that user.
			_badge = _character.Department.Type == Events.DepartmentType.Civilian ? null : new Badge(_character, _user, ClientPlayer.ServerId);
		}

		/// <summary>
		/// Declared async void, so callers continue at once and send the card while the animation
		/// and prop are still running.
		/// </summary>
		internal async void PassWallet()
		{
			var ped = ClientPed;
			// Nothing is animated in a vehicle, but the caller still sends the card.
			if(!ped.IsOnFoot) return;

			await ped.Task.PlayAnimation(ID_ANIM_DICT, ID_ANIM_NAME, 2, 2, 2700, (AnimationFlags)51, 0f);

			// Collision is turned off before attaching, so the prop moves with the hand without
			// pushing anything.
			var wallet = await World.CreateProp(WALLET_MODEL, ped.Position, false, false);
			wallet.IsCollisionEnabled = false;

			API.AttachEntityToEntity(wallet.Handle, ped.Handle, API.GetPedBoneIndex(ped.Handle, 28422), 0f, 0f, 0f, 0f, 0f, 0f, false, true, true, true, 0, true);

			// The prop is removed after 2000 ms, inside the 2700 ms animation length.
			await Delay(2000);

			wallet.Delete();
		}

		internal async Task<string> GetHeadshot(Ped ped)
		{
			// Polls at most 10 times, 200 ms apart, which waits up to about 2 seconds for a ready
			// and valid headshot.
			var timeout = 10;
			var headshot = API.RegisterPedheadshot(ped.Handle);
			while(timeout > 0 && (!API.IsPedheadshotReady(headshot) || !API.IsPedheadshotValid(headshot)))
			{
				timeout--;
				await Delay(200);
			}
			// The texture name is returned even if polling ran out before the headshot was ready.
			var headshotDict = API.GetPedheadshotTxdString(headshot);
			// The page loads the texture by this name, so the headshot stays registered while
			// its card shows: it is released when the card hides or a newer card replaces it.
			if(_headshot.HasValue) API.UnregisterPedheadshot(_headshot.Value);
			_headshot = headshot;
			return headshotDict;
		}

		internal LicenseExtras GetLicenseExtras(LicenseType licenseType)
		{
			// Only CDL gets a class value. Every other type gets default extras, which then
			// overwrite License's own Class and Endorsements.
			if(licenseType == LicenseType.CDL) return new LicenseExtras
			{
				Class = "A M1"
			};

			return new LicenseExtras();
		}
	}
}
