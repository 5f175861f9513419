/*
 * Drives a client-side government portal for civilian characters: chat commands open an NUI page,
 * and messages from that page route through registered callbacks that validate input, ask the
 * server to create or change vehicles and licenses, and patch the locally held character.
 * _currentCharacter is the shared state: OnCharacterChanged replaces it, CommandOpen refuses to
 * open without a civilian one, and the callbacks read and edit its Vehicles and Licenses lists.
 * Each UI callback answers the page at once with "ok" or "error". Server results arrive later in
 * Action<string> callbacks, which either post a DMV_ERROR_MESSAGE or update the character and call
 * OpenNUI to resend it so the page redraws.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using CitizenFX.Core;
using CitizenFX.Core.Native;
using Newtonsoft.Json;
using Solvario.Fivem.Common;
using Solvario.Fivem.Common.Client;
using Solvario.Fivem.Framework.Models;

namespace Solvario.Fivem.Framework.Government.Client
{
    /// <summary>
    /// Wires the portal's four chat commands, its character-change event and seven NUI message
    /// names to the methods below; all mutable state lives in the fields of this single instance.
    /// </summary>
    public class Main : ClientCommonScript
    {
        /// <summary>
        /// Set by OpenNUI and cleared by CloseNUI to mirror whether NUI focus was granted.
        /// </summary>
        internal bool _isUiOpen = false;
        /// <summary>
        /// Stays null until a parseable character arrives through OnCharacterChanged, and becomes
        /// null again if a later payload fails to parse; CommandOpen checks it before any UI can be
        /// opened.
        /// </summary>
        internal Character _currentCharacter = null;

        /// <summary>
        /// Vehicle classes that automatic registration rejects; it is only consulted for the
        /// vehicle the player is sitting in, not for manual registration or edits.
        /// </summary>
        internal readonly IReadOnlyList<VehicleClass> _blacklistedClasses = new List<VehicleClass>()
        {
            VehicleClass.Cycles,
            VehicleClass.Boats,
            VehicleClass.Helicopters,
            VehicleClass.Planes,
            VehicleClass.Trains
        };

        /// <summary>
        /// Registration happens here, so every NUI message name is bound as soon as the script
        /// instance is constructed.
        /// </summary>
        public Main()
        {
            // Each name must match the message the page posts; RegisterNUICallback binds it to the
            // paired handler.
            RegisterNUICallback("registerCurrentVehicle", NUICallback_AutomaticallyRegisterVehicle);
            RegisterNUICallback("registerVehicleManually", NUICallback_ManuallyRegisterVehicle);
            RegisterNUICallback("editVehicle", NUICallback_EditVehicle);
            RegisterNUICallback("deleteVehicle", NUICallback_DeleteVehicle);
            RegisterNUICallback("createLicense", NUICallback_CreateLicense);
            RegisterNUICallback("editLicenseState", NUICallback_SaveLicense);
            RegisterNUICallback("closeUI", NUICallback_Close);

            // The same hint text is offered for all four aliases, which map to the same
            // CommandOpen call below.
            var suggestion = "Opens the Government UI to manage your licenses, registrations, and weapons";
            TriggerEvent("chat:addSuggestion", "/dmv", suggestion);
            TriggerEvent("chat:addSuggestion", "/gov", suggestion);
            TriggerEvent("chat:addSuggestion", "/government", suggestion);
            TriggerEvent("chat:addSuggestion", "/licenses", suggestion);
        }

        /// <summary>
        /// All four command attributes lead to CommandOpen, so access rules are enforced in one
        /// place.
        /// </summary>
        [Command("dmv")]
        internal void OnDmvCommand() => CommandOpen();

        [Command("gov")]
        internal void OnGovCommand() => CommandOpen();

        [Command("government")]
        internal void OnGovernmentCommand() => CommandOpen();

        [Command("licenses")]
        internal void OnLicensesCommand() => CommandOpen();

        /// <summary>
        /// Also raised by this class itself after license changes, with the current character
        /// serialized, so handling it re-parses the local copy.
        /// </summary>
        [EventHandler("PD:Framework:CharacterChanged")]
        internal void OnCharacterChanged(string json)
        {
            // Replaces the whole object rather than merging, so any local list edits made earlier
            // are superseded by the payload.
            _currentCharacter = Json.Parse<Character>(json);

            // On a failed parse the field is left null, which makes CommandOpen refuse until a
            // valid character arrives.
            if (_currentCharacter == null)
            {
                Debug.WriteLine($"Provided JSON could not be cast to type Character");
                Debug.WriteLine(json ?? "");
                return;
            }
        }

        /// <summary>
        /// Gatekeeper for all commands: opens the portal only for a loaded character whose
        /// department type is Civilian.
        /// </summary>
        internal void CommandOpen()
        {
            // Department type 4 is Civilian
            if (_currentCharacter == null || _currentCharacter.Department.Type != Events.DepartmentType.Civilian)
            {
                // Sent as a local event with template argument 3 and the refusal text.
                TriggerEvent("PD:Client:Framework:sendFrameworkMessageTemplate", 3, $"You must be playing as a Civilian character through the Framework to access the Government Portal");
                return;
            }

            OpenNUI();
        }

        /// <summary>
        /// Sends the full current character with every open, so calling it again after a list
        /// change refreshes the page with the new data.
        /// </summary>
        internal void OpenNUI()
        {
            API.SendNuiMessage(Json.Stringify(new
            {
                action = "DMV_OPEN_UI",
                character = _currentCharacter
            }));

            // Gives the page both keyboard and mouse focus.
            API.SetNuiFocus(true, true);
            _isUiOpen = true;
        }

        /// <summary>
        /// Mirrors OpenNUI: tells the page to hide, then releases keyboard and mouse focus.
        /// </summary>
        internal void CloseNUI()
        {
            API.SendNuiMessage(Json.Stringify(new
            {
                action = "DMV_CLOSE_UI"
            }));

            API.SetNuiFocus(false, false);
            _isUiOpen = false;
        }

        /// <summary>
        /// Adapts a handler that takes a dictionary to the NUI event signature; the
        /// CallbackDelegate the handler returns is discarded, because the reply to the page is made
        /// by calling resultCallback inside the handler.
        /// </summary>
        internal void RegisterNUICallback(string msg, Func<IDictionary<string, object>, CallbackDelegate, CallbackDelegate> callback)
        {
            // Registers the message type with the NUI layer; without it the matching "__cfx_nui:"
            // event is never raised.
            API.RegisterNuiCallbackType(msg);
            // ExpandoObject implements IDictionary<string, object>, so the body can be passed
            // straight to the handler.
            EventHandlers[$"__cfx_nui:{msg}"] += new Action<ExpandoObject, CallbackDelegate>((body, resultCallback) =>
            {
                callback.Invoke(body, resultCallback);
            });
        }

        // NUI Callbcks
        private CallbackDelegate NUICallback_AutomaticallyRegisterVehicle(IDictionary<string, object> data, CallbackDelegate result)
        {
            // Registers the vehicle the player is sitting in: it checks the class and the plate
            // locally, then sends plate, display name, primary color and character id to the
            // server and answers the page with "ok" before the server replies.
            if (ClientPed.IsInVehicle())
            {
                var currentVehicle = LocalPlayer.Character.CurrentVehicle;

                // Do not allow bikes etc
                if (_blacklistedClasses.Any(c => c == ClientCurrentVehicle.ClassType))
                {
                    // Posts the error to the page and also answers the callback with "error", so
                    // both the message display and the pending request are resolved.
                    API.SendNuiMessage(Json.Stringify(new
                    {
                        action = "DMV_ERROR_MESSAGE",
                        message = "You are not in a valid vehicle"
                    }));

                    result("error");
                    return result;
                }

                // Do not allow 'O' or 'I' characters in license plates
                if (currentVehicle.Mods.LicensePlate.ToUpper().Contains("O") || currentVehicle.Mods.LicensePlate.ToUpper().Contains("I"))
                {
                    API.SendNuiMessage(Json.Stringify(new
                    {
                        action = "DMV_ERROR_MESSAGE",
                        message = "Your license plate contains an invalid character ('O' or 'I'), consider replacing them with 0 or 1."
                    }));

                    result("error");
                    return result;
                }

                // Plate text is sent as read from the vehicle; the color is the enum name of the
                // primary color, e.g. its ToString() form, not a number.
                var vehicleData = new
                {
                    licensePlate = currentVehicle.Mods.LicensePlate,
                    modelName = currentVehicle.DisplayName,
                    color = currentVehicle.Mods.PrimaryColor.ToString(),
                    characterId = _currentCharacter.CharacterId
                };

                // Runs when the server answers, after result("ok") has already been sent.
                Action<string> callback = (string json) =>
                {
                    var responseVehicle = Json.Parse<Models.Vehicle>(json);

                    // A null parse is reported to the page as a duplicate plate, whatever the
                    // server's reason was.
                    if (responseVehicle == null)
                    {
                        API.SendNuiMessage(Json.Stringify(new
                        {
                            action = "DMV_ERROR_MESSAGE",
                            message = "This license plate has already been registered"
                        }));
                        return;
                    }

                    // Adds the server's copy, which carries the server-assigned fields, and
                    // reopens the UI so the new vehicle is listed.
                    _currentCharacter.Vehicles.Add(responseVehicle);
                    OpenNUI();
                };

                // The payload is a JSON string; the callback receives the server reply as JSON.
                TriggerServerCallback("PD:Server:Framework:RegisterVehicle", callback, Json.Stringify(vehicleData));
            }
            else
            {
                API.SendNuiMessage(Json.Stringify(new
                {
                    action = "DMV_ERROR_MESSAGE",
                    message = "You are not in a valid vehicle"
                }));

                result("error");
                return result;
            }

            // Reached only on the in-vehicle path, after the server request is sent.
            result("ok");
            return result;
        }

        private CallbackDelegate NUICallback_ManuallyRegisterVehicle(IDictionary<string, object> data, CallbackDelegate result)
        {
            // Every field is read as a string with "" as the default, so a missing key fails the
            // blank checks below.
            var licensePlate = Utils.GetValue<string>(data, "plate", "");
            var colour = Utils.GetValue<string>(data, "colour", "");
            var model = Utils.GetValue<string>(data, "model", "");
            var stolen = Utils.GetValue<string>(data, "stolen", "");

            // "stolen" must be text that bool.TryParse accepts, such as "true" or "False"; "yes"
            // or "1" fail and produce the generic error.
            if (string.IsNullOrWhiteSpace(licensePlate) || 
                string.IsNullOrWhiteSpace(colour) || 
                string.IsNullOrWhiteSpace(model) || 
                string.IsNullOrWhiteSpace(stolen) ||
                !bool.TryParse(stolen, out bool isStolen))
            {
                API.SendNuiMessage(Json.Stringify(new
                {
                    action = "DMV_ERROR_MESSAGE",
                    message = "An error occurred updating your vehicle details."
                }));

                result("error");
                return result;
            }

            // Do not allow 'O' or 'I' characters in license plates
            if (licensePlate.ToUpper().Contains("O") || licensePlate.ToUpper().Contains("I"))
            {
                // ToUpper makes the check case-insensitive: a plate typed as "ab1o" becomes "AB1O"
                // and is rejected.
                API.SendNuiMessage(Json.Stringify(new
                {
                    action = "DMV_ERROR_MESSAGE",
                    message = "Your license plate contains an invalid character ('O' or 'I'), consider replacing them with 0 or 1."
                }));

                result("error");
                return result;
            }

            // Unlike automatic registration, color and model come as typed by the user; a stolen
            // flag is stored as the current UTC time, otherwise as null.
            var vehicleData = new
            {
                licensePlate = licensePlate,
                modelName = model,
                color = colour,
                stolenAt = (isStolen ? DateTime.UtcNow : (DateTime?)null),
                characterId = _currentCharacter.CharacterId
            };

            Action<string> callback = (string json) =>
            {
                var responseVehicle = Json.Parse<Models.Vehicle>(json);

                if (responseVehicle == null)
                {
                    API.SendNuiMessage(Json.Stringify(new
                    {
                        action = "DMV_ERROR_MESSAGE",
                        message = "This license plate has already been registered"
                    }));
                    return;
                }

                _currentCharacter.Vehicles.Add(responseVehicle);
                OpenNUI();
            };

            // Uses the same server callback as automatic registration, with an extra stolenAt
            // field.
            TriggerServerCallback("PD:Server:Framework:RegisterVehicle", callback, Json.Stringify(vehicleData));

            result("ok");
            return result;
        }

        private CallbackDelegate NUICallback_EditVehicle(IDictionary<string, object> data, CallbackDelegate result)
        {
            // Same fields as manual registration plus vehicleId, which selects the record to
            // replace.
            var licensePlate = Utils.GetValue<string>(data, "plate", "");
            var colour = Utils.GetValue<string>(data, "colour", "");
            var model = Utils.GetValue<string>(data, "model", "");
            var vehicleId = Utils.GetValue<string>(data, "vehicleId", "");
            var stolen = Utils.GetValue<string>(data, "stolen", "");

            // The parse result is ignored; a non-numeric id such as "abc" leaves id at 0, which
            // the id == 0 test below turns into an error.
            int.TryParse(vehicleId, out int id);

            if (string.IsNullOrWhiteSpace(licensePlate) || 
                string.IsNullOrWhiteSpace(colour) || 
                string.IsNullOrWhiteSpace(model) || 
                string.IsNullOrWhiteSpace(vehicleId) || 
                string.IsNullOrWhiteSpace(stolen) ||
                id == 0 ||
                !bool.TryParse(stolen, out bool isStolen))
            {
                API.SendNuiMessage(Json.Stringify(new
                {
                    action = "DMV_ERROR_MESSAGE",
                    message = "An error occurred updating your vehicle details."
                }));

                result("error");
                return result;
            }

            // Do not allow 'O' or 'I' characters in license plates
            if (licensePlate.ToUpper().Contains("O") || licensePlate.ToUpper().Contains("I"))
            {
                API.SendNuiMessage(Json.Stringify(new
                {
                    action = "DMV_ERROR_MESSAGE",
                    message = "Your license plate contains an invalid character ('O' or 'I'), consider replacing them with 0 or 1."
                }));

                result("error");
                return result;
            }

            // No characterId here: ownership is not resent, only the editable details and the
            // stolen time.
            var vehicleData = new
            {
                licensePlate = licensePlate,
                modelName = model,
                color = colour,
                stolenAt = (isStolen ? DateTime.UtcNow : (DateTime?)null)
            };

            Action<string> callback = (string json) =>
            {
                var responseVehicle = Json.Parse<Models.Vehicle>(json);

                if (responseVehicle == null)
                {
                    API.SendNuiMessage(Json.Stringify(new
                    {
                        action = "DMV_ERROR_MESSAGE",
                        message = "This license plate has already been registered"
                    }));
                    return;
                }

                // Locates the local entry by the id sent from the page and swaps in the server's
                // version in place, keeping the list order.
                var currentVehicle = _currentCharacter.Vehicles.FirstOrDefault(v => v.VehicleId == id);
                var vehicleIndex = _currentCharacter.Vehicles.IndexOf(currentVehicle);
                _currentCharacter.Vehicles[vehicleIndex] = responseVehicle;

                OpenNUI();
            };

            // The id travels as a separate argument ahead of the JSON payload.
            TriggerServerCallback("PD:Server:Framework:EditVehicle", callback, id, Json.Stringify(vehicleData));

            result("ok");
            return result;
        }

        private CallbackDelegate NUICallback_DeleteVehicle(IDictionary<string, object> data, CallbackDelegate result)
        {
            // Only the id is needed; the same zero check rejects blank and non-numeric values.
            var vehicleId = Utils.GetValue<string>(data, "vehicleId", "");

            int.TryParse(vehicleId, out int id);

            if (string.IsNullOrWhiteSpace(vehicleId) || id == 0)
            {
                API.SendNuiMessage(Json.Stringify(new
                {
                    action = "DMV_ERROR_MESSAGE",
                    message = "An error occurred deleting your vehicle."
                }));

                result("error");
                return result;
            }

            // Fire-and-forget: no reply is awaited, so the local list is changed right away
            // whether or not the server delete succeeds.
            TriggerServerEvent("PD:Server:Framework:DeleteVehicle", id);
            // RemoveAll drops every entry with that id, so duplicates are cleared too.
            _currentCharacter.Vehicles.RemoveAll(v => v.VehicleId == id);
            OpenNUI();

            result("ok");
            return result;
        }

        private CallbackDelegate NUICallback_SaveLicense(IDictionary<string, object> data, CallbackDelegate result)
        {
            // "state" decides which timestamp is set, while "iss" and "exp" carry issue and expiry
            // dates as text.
            var state = Utils.GetValue<string>(data, "state", "");
            var iss = Utils.GetValue<string>(data, "iss", "");
            var exp = Utils.GetValue<string>(data, "exp", "");
            var licenseId = Utils.GetValue<string>(data, "licenseId", "");

            // As with vehicles, an unparseable licenseId becomes 0 and is caught by the check
            // below.
            int.TryParse(licenseId, out int id);

            if (string.IsNullOrWhiteSpace(state) ||
                string.IsNullOrWhiteSpace(iss) ||
                string.IsNullOrWhiteSpace(exp) ||
                id == 0)
            {
                API.SendNuiMessage(Json.Stringify(new
                {
                    action = "DMV_ERROR_MESSAGE",
                    message = "An error occurred updating your license."
                }));

                result("error");
                return result;
            }

            // DateTime.Parse throws on text it cannot read; a value without zone information is
            // treated as local time before conversion to UTC.
            var issuedAt = DateTime.Parse(iss).ToUniversalTime();
            var expiresAt = DateTime.Parse(exp).ToUniversalTime();
            // Only the exact lowercase strings "revoked" and "suspended" set a timestamp; any
            // other state, e.g. "valid", leaves both null.
            var revokedAt = (state == "revoked" ? DateTime.UtcNow : (DateTime?)null);
            var suspendedAt = (state == "suspended" ? DateTime.UtcNow : (DateTime?)null);

            // Both dates are always sent, so every save rewrites issue and expiry as well as the
            // state timestamps.
            var licenseData = new
            {
                issuedAt = issuedAt,
                expiresAt = expiresAt,
                revokedAt = revokedAt,
                suspendedAt = suspendedAt,
            };

            // Runs on the server reply: it replaces the local license, then broadcasts the
            // character so OnCharacterChanged re-parses it.
            Action<string> callback = (string json) =>
            {
                // With no license of that id in the local list the index is -1 and the assignment
                // throws.
                var currentLicense = _currentCharacter.Licenses.FirstOrDefault(c => c.LicenseId == id);
                var licenseIndex = _currentCharacter.Licenses.IndexOf(currentLicense);
                _currentCharacter.Licenses[licenseIndex] = Json.Parse<CharacterLicense>(json);

                // Re-serializing and raising the event lets other listeners see the change; this
                // class's own handler then replaces _currentCharacter with a fresh parsed copy.
                TriggerEvent("PD:Framework:CharacterChanged", Json.Stringify(_currentCharacter));
                OpenNUI();
            };

            TriggerServerCallback("PD:Server:Framework:EditDriversLicense", callback, id, Json.Stringify(licenseData));

            result("ok");
            return result;
        }

        private CallbackDelegate NUICallback_CreateLicense(IDictionary<string, object> data, CallbackDelegate result)
        {
            // Any failure inside the reply handler, including a null parse or an error while
            // updating the list, is caught and shown as one generic error.
            var rspCallback = new Action<string>(licenseJson =>
            {
                try
                {
                    // A null result is turned into an exception so it takes the same catch path as
                    // other failures; the Licenses list is created on first use when it is null.
                    var license = Json.Parse<CharacterLicense>(licenseJson) ?? throw new Exception("The license was not created");
                    (_currentCharacter.Licenses ?? (_currentCharacter.Licenses = new List<CharacterLicense>())).Add(license);

                    TriggerEvent("PD:Framework:CharacterChanged", Json.Stringify(_currentCharacter));
                    OpenNUI();
                }
                catch (Exception e)
                {
                    Debug.WriteLine(e.ToString());
                    API.SendNuiMessage(Json.Stringify(new
                    {
                        action = "DMV_ERROR_MESSAGE",
                        message = "An error occurred creating your license."
                    }));
                }
            });

            // Only the character id is sent; the server decides the new license's contents and
            // returns it as JSON.
            TriggerServerCallback("PD:Server:Framework:RegisterDriversLicense", rspCallback, _currentCharacter.CharacterId);

            result("ok");
            return result;
        }

        private CallbackDelegate NUICallback_Close(IDictionary<string, object> data, CallbackDelegate result)
        {
            // Hides the page and drops focus before answering, so the page gets its reply after it
            // has been told to close.
            CloseNUI();

            result("ok");
            return result;
        }
    }
}
