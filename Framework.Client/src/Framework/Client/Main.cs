/*
 * Runs the client side of a character-selection screen in a browser UI: it fetches the user from
 * the server, shows that user's characters and settings in the UI, and handles the UI's create,
 * edit, delete, ownership and spawn requests. LoadFramework fetches the user, and its callback
 * calls ToggleNUI, so each command or toggle event opens the UI when it is closed and closes it
 * when it is open. Choosing a character stores it locally and in replicated state bags, notifies
 * other scripts and the server, and moves the player to a property or coordinate. Spawn locations
 * are read from a resource file and cloud spawning is read from resource key-value storage.
 */
using CitizenFX.Core;
using CitizenFX.Core.Native;
using Solvario.Fivem.Common;
using Solvario.Fivem.Common.Client;
using Solvario.Fivem.Framework.Models;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;

namespace Framework.Client
{
    public class Main : ClientCommonScript
    {
        /// <summary>
        /// Tracks whether the UI is shown. ToggleNUI flips it, and OpenNUI and CloseNUI set it
        /// directly.
        /// </summary>
        private bool _isUIOpen;
        /// <summary>
        /// Set after the first successful character choice and sent to the UI with every character
        /// list.
        /// </summary>
        private bool _hasLoadedBefore;
        /// <summary>
        /// Replaced on every LoadFramework reply. The create, edit and delete handlers change its
        /// Characters list locally so the UI can be redrawn without another fetch.
        /// </summary>
        private User _currentUser;
        /// <summary>
        /// Null until a character is chosen. GetCharacter, the export and the GetCurrentCharacter
        /// event all return this value as it stands at call time.
        /// </summary>
        private Character _currentCharacter;
        /// <summary>
        /// Reloaded from key-value storage only inside LoadFramework. MovePlayerInCloudsToPosition
        /// reads it.
        /// </summary>
        private Settings _currentSettings;
        /// <summary>
        /// Filled once in the constructor and sent unchanged with every character list.
        /// </summary>
        private List<SpawnLocation> _spawnLocations;

        public Main()
        {
            // Each UI message name is linked to a handler. Every handler replies "ok" at once and
            // reports real outcomes later through separate NUI messages.
            RegisterNUICallback(
                "spawnAsAt",
                NUICallback_PlayAsCharacter
                );
            RegisterNUICallback(
                "createNewCharacter",
                NUICallback_CreateCharacter
                );
            RegisterNUICallback(
                "editExistingChar",
                NUICallback_EditCharacter
                );
            RegisterNUICallback(
                "deleteCharacter",
                NUICallback_DeleteCharacter
                );
            RegisterNUICallback(
                "saveSettings",
                NUICallback_UpdateSettings
                );
            RegisterNUICallback(
                "exitUI",
                NUICallback_Close
                );
            RegisterNUICallback(
                "getOwnershipsFor",
                NUICallback_GetOwnerships
                );
            RegisterNUICallback(
                "forceQuit",
                NUICallback_ForceQuit
                );

            // Placeholder {1} is the second chat argument. FrameworkSendMessage always passes "PD"
            // first and the message second, so only the message text is shown.
            TriggerEvent(
                "chat:addTemplate",
                "FrameworkChatMsgGrey",
                "<div style='background-color: rgba(34,34,34,0.4); padding-top: 5px; padding-bottom: 5px; border-radius: 5px; text-align: center;'>{1}</div"
                );
            TriggerEvent(
                "chat:addTemplate",
                "FrameworkChatMsgGreen",
                "<div style='background-color: rgba(0,153,0,0.4); padding-top: 5px; padding-bottom: 5px; border-radius: 5px; text-align: center;'>{1}</div"
                );
            TriggerEvent(
                "chat:addTemplate",
                "FrameworkChatMsgRed",
                "<div style='background-color: rgba(255,0,0,0.4); padding-top: 5px; padding-bottom: 5px; border-radius: 5px; text-align: center;'>{1}</div"
                );
            TriggerEvent(
                "chat:addSuggestion",
                "/changecharacter",
                "Opens the Framework UI to change or edit your characters"
                );

            TriggerEvent(
                "chat:addSuggestion",
                "/selectcharacter",
                "Opens the Framework UI to change or edit your characters"
                );

            TriggerEvent(
                "chat:addSuggestion",
                "/editcharacter",
                "Opens the Framework UI to change or edit your characters"
                );

            TriggerEvent(
                "chat:addSuggestion",
                "/framework",
                "Opens the Framework UI to change or edit your characters"
                );

            // Spawn locations are loaded before LoadFramework so they are ready when OpenNUI sends
            // them. The framework call itself is asynchronous anyway.
            LoadSpawnLocations();
            TriggerServerEvent("PD:Server:Aop:UpdateClient");

            // With firstRun true, OpenNUI also shuts down the loading screen, whichever of its
            // branches runs.
            LoadFramework(true);

            // Other resources read the character through this export. They get null until a
            // character has been chosen.
            Exports.Add("GetCurrentCharacter", new Func<Character>(() =>
            {
                return GetCharacter();
            }));
        }

        #region Commands
        /// <summary>
        /// The four commands do the same thing. Each refetches the user and toggles the UI, so
        /// using one while the UI is open closes it after the server replies.
        /// </summary>
        [Command("changecharacter")]
        internal void OnChangeCharacterCommand()
        {
            LoadFramework();
        }

        [Command("selectcharacter")]
        internal void OnSelectCharacterCommand()
        {
            LoadFramework();
        }

        [Command("editcharacter")]
        internal void OnEditCharacterCommand()
        {
            LoadFramework();
        }

        [Command("framework")]
        internal void OnFrameworkCommand()
        {
            LoadFramework();
        }
        #endregion
        #region Events
        /// <summary>
        /// Toggles like the commands, including the server round trip for the user.
        /// </summary>
        [EventHandler("PD:Client:Framework:ToggleUI")]
        internal void OnToggleUI()
        {
            LoadFramework();
        }

        /// <summary>
        /// Hands the current character, which may be null, to the caller's callback.
        /// </summary>
        [EventHandler("GetCurrentCharacter")]
        internal void GetCurrentCharacter(CallbackDelegate cb)
        {
            cb(_currentCharacter);
        }

        [EventHandler("PD:Client:Framework:sendFrameworkMessageTemplate")]
        internal void FrameworkSendMessage(int color, string message)
        {
            string templateId;
            switch (color)
            {
                case 1:
                    templateId = "FrameworkChatMsgGrey";
                    break;
                case 2:
                    templateId = "FrameworkChatMsgGreen";
                    break;
                case 3:
                    templateId = "FrameworkChatMsgRed";
                    break;
                default:
                    templateId = "FrameworkChatMsgGrey";
                    break;
            }
            TriggerEvent("chat:addMessage", new
            {
                templateId,
                color = new[] { 255, 255, 255 },
                multiline = true,
                args = new[] { "PD", message ?? "" }
            });
        }

        [EventHandler("PD:Client:Framework:SendAop")]
        internal void OnAOPUpdate(string updatedAop)
        {
            if (string.IsNullOrWhiteSpace(updatedAop))
            {
                return;
            }
            API.SendNuiMessage(Json.Stringify(new
            {
                type = "AOP_UPDATE",
                aop = updatedAop.Replace("\"", "").Trim()
            }));
        }
        #endregion
        #region Methods
        /// <summary>
        /// Flips the open flag first and then acts on the new value. OpenNUI sets it to true again
        /// only when it reaches its success path.
        /// </summary>
        private void ToggleNUI(bool firstRun)
        {
            _isUIOpen = !_isUIOpen;
            if (_isUIOpen)
            {
                OpenNUI(firstRun);
            }
            else
            {
                CloseNUI();
            }
        }

        /// <summary>
        /// Sends the user's character list and data to the UI and gives the UI mouse and keyboard
        /// focus. It is called by toggling and again after each create, edit or delete to redraw
        /// the list. Any exception, including one from a null user, ends in the same no-user
        /// message.
        /// </summary>
        private void OpenNUI(bool firstRun = false)
        {
            try
            {
                // The user must have at least one department, at least one in-game department and
                // one primary department. The last check guarantees that the FirstOrDefault call
                // below finds a match.
                if (_currentUser.UserDepartments.Count == 0 ||
                    _currentUser.UserDepartments.Where(ud => ud.Department.IsInGame).Count() == 0 ||
                    _currentUser.UserDepartments.Where(ud => ud.IsPrimary).Count() == 0)
                {
                    API.SendNuiMessage(Json.Stringify(new
                    {
                        type = "CORE_NO_USER",
                        message = "The Framework could not detect your user account, please try again or contact your " +
                        "CoC if you believe this is an error"
                    }));
                    // Focus is still given, so the player can read the message and close the UI.
                    API.SetNuiFocus(true, true);
                    if (firstRun)
                    {
                        API.ShutdownLoadingScreenNui();
                    }
                    return;
                }

                // The primary department's id is used only to sort characters of that department
                // first.
                int userPrimaryDepartmentId = _currentUser.UserDepartments.
                        FirstOrDefault(d => d.IsPrimary).DepartmentId;

                API.SendNuiMessage(Json.Stringify(new
                {
                    type = "CORE_SEND_CHARACTERS_AND_DATA",
                    framework_user = _currentUser.Characters.
                        Where(c => _currentUser.UserDepartments.ToList().
                        Exists(d => d.DepartmentId == c.DepartmentId && d.Department.IsInGame)).
                        OrderByDescending(c => c.DepartmentId == userPrimaryDepartmentId).
                        ThenBy(c => c.DepartmentId).
                        ThenBy(c => c.FirstName).
                        ThenBy(c => c.LastName),
                    user = _currentUser,
                    settings = _currentSettings,
                    hasLoadedBefore = _hasLoadedBefore,
                    spawnlocations = _spawnLocations
                }));

                API.SetNuiFocus(true, true);
                _isUIOpen = true;

                if (firstRun)
                {
                    API.ShutdownLoadingScreenNui();
                }
            }
            catch (Exception err)
            {
                // Reached on any exception above. It shows the same message as the no-department
                // case and logs the details.
                API.SendNuiMessage(Json.Stringify(new
                {
                    type = "CORE_NO_USER",
                    message = "The Framework could not detect your user account, please try again or contact your " +
                        "CoC if you believe this is an error"
                }));
                API.SetNuiFocus(true, true);
                if (firstRun)
                {
                    API.ShutdownLoadingScreenNui();
                }
                Debug.WriteLine(err.ToString());
            }
        }

        /// <summary>
        /// Hides the UI, releases focus and clears the flag. It does not touch any character state.
        /// </summary>
        private void CloseNUI()
        {
            API.SendNuiMessage(Json.Stringify(new
            {
                type = "CORE_HIDE_UI",
            }));
            API.SetNuiFocus(false, false);
            _isUIOpen = false;
        }

        /// <summary>
        /// Handles choosing a character to play. The UI sends the character as JSON, plus an
        /// optional property ownership id and coordinates. Parse failures leave the id and
        /// coordinates at 0. If the JSON is blank, it only replies "ok" and the UI stays open.
        /// </summary>
        private CallbackDelegate NUICallback_PlayAsCharacter(IDictionary<string, object> data, CallbackDelegate result)
        {
            string jsonData = Utils.GetValue<string>(data, "json", "");
            var ownershipIdData = Utils.GetValue<string>(data, "ownershipId", "");
            int.TryParse(ownershipIdData, out int ownershipId);
            var xPos = Utils.GetValue<string>(data, "xPos", "0.0");
            var yPos = Utils.GetValue<string>(data, "yPos", "0.0");
            var zPos = Utils.GetValue<string>(data, "zPos", "0.0");
            float.TryParse(xPos, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float xPosFloat);
            float.TryParse(yPos, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float yPosFloat);
            float.TryParse(zPos, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float zPosFloat);

            if (!string.IsNullOrWhiteSpace(jsonData))
            {
                // On the first selection a placeholder with DepartmentId -1 stands in for the
                // previous character, so the server update below reports "None" as the previous
                // identity.
                Character previousCharacter =
                    _currentCharacter ?? new Character
                    {
                        Department = new Department
                        {
                            ShortName = "None"
                        },
                        DepartmentId = -1
                    };
                // The field is overwritten before the null check. After a failed parse it stays
                // null and the UI stays open.
                _currentCharacter = Json.Parse<Character>(jsonData);

                if (_currentCharacter == null)
                {
                    Debug.WriteLine("Provided JSON could not be cast to type Character");
                    Debug.WriteLine(jsonData);
                    result("ok");
                    return result;
                }

                TriggerEvent(
                    "PD:Framework:CharacterChanged",
                    jsonData
                );

                // The third argument is true, so each state-bag value is replicated. Other scripts
                // can read the character id, department and full character from the player state.
                this.LocalPlayer.State.Set("CharacterId", _currentCharacter.CharacterId, true);
                this.LocalPlayer.State.Set("DepartmentId", _currentCharacter.Department.DepartmentId, true);
                this.LocalPlayer.State.Set("DepartmentType", _currentCharacter.Department.Type, true);
                this.LocalPlayer.State.Set("CharacterName", _currentCharacter.FirstName + " " + _currentCharacter.LastName, true);
                this.LocalPlayer.State.Set("PDCharacter", _currentCharacter, true);
                this.LocalPlayer.State.Set("PDCharacterSet", true, true);

                TriggerServerEvent(
                    "PD:Server:Chat:StoreCharacter",
                    _currentCharacter.FirstName,
                    _currentCharacter.LastName,
                    _currentCharacter.Department.Type);

                TriggerEvent("PD:Client:Framework:sendSettings",
                    Json.Stringify(_currentSettings));

                // Each identity is the user's name plus the identifier of the department matching
                // the character's department. If no department matches, the ?. gives null and the
                // identity is the name followed by a space.
                TriggerServerEvent(
                    "PD:Server:Maintenance:UpdatePlayer",
                    _currentCharacter.CharacterId,
                    _currentUser.Name + " " + _currentUser.UserDepartments.FirstOrDefault(u => u.Department.DepartmentId == _currentCharacter.DepartmentId)?.Identifier,
                    _currentCharacter.Department.ShortName ?? "",
                    previousCharacter.DepartmentId != -1 ? _currentUser.Name + " " + _currentUser.UserDepartments.FirstOrDefault(u => u.Department.DepartmentId == previousCharacter.DepartmentId)?.Identifier : "None",
                    previousCharacter.Department.ShortName ?? "");

                FrameworkSendMessage(1, "You are now playing as " +
                    _currentCharacter.FirstName + " " +
                    _currentCharacter.LastName + " (" +
                    _currentCharacter.Department.ShortName + ")");

                // A non-zero ownership id takes priority: the server looks up the property and the
                // property script handles entry. Otherwise the coordinates are used, unless all
                // three parsed to zero, in which case the player is not moved.
                if (!string.IsNullOrWhiteSpace(ownershipIdData) && ownershipId != 0)
                {
                    Action<string> callBack = (propertyJson) =>
                    {
                        TriggerEvent("PD:Client:Properties:EnterProperty", propertyJson);
                    };
                    TriggerServerCallback("PD:Client:Framework:GetOwnershipById", callBack, ownershipId);
                } else if (!string.IsNullOrWhiteSpace(xPos) && !string.IsNullOrWhiteSpace(yPos) && !string.IsNullOrWhiteSpace(zPos))
                {
                    Vector3 pos = new Vector3(xPosFloat, yPosFloat, zPosFloat);
                    if(!pos.IsZero)
                    {
                        // This call is async void and is not awaited. The UI closes below while
                        // the move is still running.
                        MovePlayerInCloudsToPosition(pos);
                    }
                }
                // Marks the first load done so later list messages tell the UI a character has
                // been chosen before.
                _hasLoadedBefore = true;
                CloseNUI();
            }
            result("ok");
            return result;
        }

        /// <summary>
        /// Asks the server to create a character from the UI form. Missing text fields are null,
        /// and missing money or department default to the sentinel "-1". Either case only sends an
        /// error message to the UI.
        /// </summary>
        private CallbackDelegate NUICallback_CreateCharacter(IDictionary<string, object> data, CallbackDelegate result)
        {
            string first_name = Utils.GetValue<string>(data, "firstName", null);
            string last_name = Utils.GetValue<string>(data, "lastName", null);
            string gender = Utils.GetValue<string>(data, "gender", null);
            string money = Utils.GetValue<string>(data, "money", "-1");
            string deptid = Utils.GetValue<string>(data, "deptId", "-1");
            string dob = Utils.GetValue<string>(data, "dob", null);

            if (string.IsNullOrWhiteSpace(first_name) ||
                string.IsNullOrWhiteSpace(last_name) ||
                string.IsNullOrWhiteSpace(gender) ||
                money == "-1" ||
                deptid == "-1" ||
                string.IsNullOrWhiteSpace(dob))
            {
                API.SendNuiMessage(Json.Stringify(new
                {
                    type = "FRAMEWORK_ERROR_MESSAGE",
                    message = "There was an error saving your character, please try again."
                }));
            }
            else
            {
                int deptId = int.Parse(deptid);
                // Runs when the server replies. The new character is added to the local list and
                // OpenNUI resends the whole list before the success toast. A reply that fails to
                // parse produces the error toast instead.
                Action<string> callback = (string characterJson) =>
                {
                    try
                    {
                        Character newCharacter = Json.Parse<Character>(characterJson);
                        _currentUser.Characters.Add(newCharacter);
                        OpenNUI();
                        API.SendNuiMessage(Json.Stringify(new
                        {
                            type = "FRAMEWORK_SUCCESS_MESSAGE",
                            message = "Character successfully saved"
                        }));
                    }
                    catch
                    {
                        API.SendNuiMessage(Json.Stringify(new
                        {
                            type = "FRAMEWORK_ERROR_MESSAGE",
                            message = "There was an error saving your character, please try again."
                        }));
                    }
                };

                // Converts the form's month/day/year into ISO form before sending. For example,
                // "07/04/1990" becomes "1990-07-04". An input in any other layout throws here.
                DateTime dateOfBirth = DateTime.ParseExact(dob, "MM/dd/yyyy",
                System.Globalization.CultureInfo.InvariantCulture);

                TriggerServerCallback(
                    "PD:Client:Framework:CreateCharacter",
                    callback,
                    Json.Stringify(new
                    {
                        UserId = _currentUser.UserId,
                        DepartmentId = deptId,
                        DateOfBirth = dateOfBirth.ToString("yyyy-MM-dd"),
                        FirstName = first_name,
                        LastName = last_name,
                        Gender = gender,
                        BankAccount = int.Parse(money)
                    })
                );
            }
            // This reply goes out before the server answers. The UI learns the result only from
            // the later success or error message.
            result("ok");
            return result;
        }

        /// <summary>
        /// Same flow as character creation, but the character id is sent as its own argument next
        /// to the updated fields, and LastActive is stamped with the current UTC time.
        /// </summary>
        private CallbackDelegate NUICallback_EditCharacter(IDictionary<string, object> data, CallbackDelegate result)
        {
            string first_name = Utils.GetValue<string>(data, "firstName", null);
            string last_name = Utils.GetValue<string>(data, "lastName", null);
            string gender = Utils.GetValue<string>(data, "gender", null);
            string deptid = Utils.GetValue<string>(data, "deptId", "-1");
            string dob = Utils.GetValue<string>(data, "dob", null);
            string character = Utils.GetValue<string>(data, "charid", null);

            if (string.IsNullOrWhiteSpace(first_name) ||
                string.IsNullOrWhiteSpace(last_name) ||
                string.IsNullOrWhiteSpace(gender) ||
                deptid == "-1" ||
                string.IsNullOrWhiteSpace(dob) ||
                string.IsNullOrWhiteSpace(character))
            {
                API.SendNuiMessage(Json.Stringify(new
                {
                    type = "FRAMEWORK_ERROR_MESSAGE",
                    message = "There was an error saving your character, please try again."
                }));
            }
            else
            {
                int deptId = int.Parse(deptid);
                Action<string> callback = (string characterJson) =>
                {
                    try
                    {
                        Character newCharacter = Json.Parse<Character>(characterJson);
                        // Replaces the character in place so its position in the local list is
                        // kept. If no id matches, IndexOf gives -1, the assignment throws and the
                        // catch sends the error message.
                        Character oldCharacter = _currentUser.Characters.
                            FirstOrDefault(c => c.CharacterId == newCharacter.CharacterId);
                        int index = _currentUser.Characters.IndexOf(oldCharacter);
                        _currentUser.Characters[index] = newCharacter;
                        OpenNUI();
                        API.SendNuiMessage(Json.Stringify(new
                        {
                            type = "FRAMEWORK_SUCCESS_MESSAGE",
                            message = "Character successfully saved"
                        }));
                    }
                    catch
                    {
                        API.SendNuiMessage(Json.Stringify(new
                        {
                            type = "FRAMEWORK_ERROR_MESSAGE",
                            message = "There was an error saving your character, please try again."
                        }));
                    }
                };

                TriggerServerCallback(
                    "PD:Client:Framework:UpdateCharacter",
                    callback,
                    character, Json.Stringify(new
                    {
                        DepartmentId = deptId,
                        DateOfBirth = DateTime.ParseExact(dob, "MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture).ToString("yyyy-MM-dd"),
                        FirstName = first_name,
                        LastName = last_name,
                        Gender = gender,
                        LastActive = DateTime.UtcNow
                    }
                    ));
            }
            result("ok");
            return result;
        }

        /// <summary>
        /// Sends the delete to the server as a one-way event and removes the character from the
        /// local list at once, without waiting for confirmation. A missing or non-numeric id only
        /// produces the error toast.
        /// </summary>
        private CallbackDelegate NUICallback_DeleteCharacter(IDictionary<string, object> data, CallbackDelegate result)
        {
            string character = Utils.GetValue<string>(data, "charid", null);

            if (character != null && int.TryParse(character, out int characterId))
            {
                TriggerServerEvent("PD:Client:Framework:DeleteCharacter", characterId);
                var character_to_remove = _currentUser.Characters.FirstOrDefault(c => c.CharacterId == characterId);
                _currentUser.Characters.Remove(character_to_remove);
                OpenNUI();
                API.SendNuiMessage(Json.Stringify(new
                {
                    type = "FRAMEWORK_SUCCESS_MESSAGE",
                    message = "Character successfully deleted"
                }));
            }
            else
            {
                API.SendNuiMessage(Json.Stringify(new
                {
                    type = "FRAMEWORK_ERROR_MESSAGE",
                    message = "There was an error deleting your character, please try again."
                }));
            }
            result("ok");
            return result;
        }

        /// <summary>
        /// Asks the server for a character's property ownerships and forwards them to the UI. If
        /// the reply cannot be parsed, an empty list is sent so the UI still gets an answer. A
        /// non-numeric id gets no ownership message at all.
        /// </summary>
        private CallbackDelegate NUICallback_GetOwnerships(IDictionary<string, object> data, CallbackDelegate result)
        {
            string characterId = Utils.GetValue<string>(data, "charid", "");

            if (characterId != null && int.TryParse(characterId, out int characterIdInt))
            {
                Action<string> callback = (string ownershipsJson) =>
                {
                    try
                    {
                        List<CharacterProperty> characterProperties =
                            Json.Parse<List<CharacterProperty>>(ownershipsJson);
                        API.SendNuiMessage(Json.Stringify(new {
                            type = "CORE_SENT_OWNERSHIPS",
                            ownerships = characterProperties}));
                    }
                    catch
                    {
                        API.SendNuiMessage(Json.Stringify(new
                        {
                            type = "CORE_SENT_OWNERSHIPS",
                            ownerships = new List<CharacterProperty>()}));
                    }
                };
                TriggerServerCallback(
                    "PD:Client:Framework:GetOwnershipsForCharacter",
                    callback,
                    characterIdInt.ToString());
            }
            result("ok");
            return result;
        }

        /// <summary>
        /// Stores the cloud-spawning choice as the raw string from the UI. It does not change the
        /// current settings, so the new choice applies after the next LoadFramework reloads them.
        /// </summary>
        private CallbackDelegate NUICallback_UpdateSettings(IDictionary<string, object> data, CallbackDelegate result)
        {
            string isCloudSpawningEnabled = Utils.GetValue<string>(data, "cloud", null);

            if(!string.IsNullOrWhiteSpace(isCloudSpawningEnabled))
            {
                SaveSettings(isCloudSpawningEnabled);
            }
            result("ok");
            return result;
        }

        private CallbackDelegate NUICallback_Close(IDictionary<string, object> data, CallbackDelegate result)
        {
            CloseNUI();
            result("ok");
            return result;
        }

        /// <summary>
        /// Replies "ok" after making the native call. It does nothing else.
        /// </summary>
        private CallbackDelegate NUICallback_ForceQuit(IDictionary<string, object> data, CallbackDelegate result)
        {
            API.ForceSocialClubUpdate();
            result("ok");
            return result;
        }

        /// <summary>
        /// Cloud spawning defaults to true when the stored value is missing or is not a boolean
        /// string. bool.TryParse ignores case, so "False" reads as false while "no" reads as true.
        /// </summary>
        private Settings LoadSettings()
        {
            bool isCloudSpawningEnabled = true;
            if (!string.IsNullOrWhiteSpace(API.GetResourceKvpString("FrameworkCoreIsCloudSpawningEnabled")) &&
                bool.TryParse(API.GetResourceKvpString("FrameworkCoreIsCloudSpawningEnabled"), out bool res))
            {
                isCloudSpawningEnabled = res;
            }
            return new Settings
            {
                IsCloudSpawningEnabled = isCloudSpawningEnabled
            };
        }

        private void SaveSettings(string isCloudSpawningEnabled)
        {
            API.SetResourceKvp("FrameworkCoreIsCloudSpawningEnabled", isCloudSpawningEnabled);
        }
        
        internal Character GetCharacter()
        {
            return _currentCharacter;
        }

        /// <summary>
        /// If the resource file cannot be loaded, the null result is replaced with an empty JSON
        /// array, giving an empty spawn list.
        /// </summary>
        internal void LoadSpawnLocations()
        {
            string location = API.LoadResourceFile(API.GetCurrentResourceName(), "spawnLocations.json") ?? "[]";
            _spawnLocations = Json.Parse<List<SpawnLocation>>(location);
        }

        /// <summary>
        /// Fetches the user from the server, reloads settings, announces the user to other scripts
        /// and then toggles the UI. If parsing or any later step throws, the error is logged and
        /// the UI state is left as it was.
        /// </summary>
        internal void LoadFramework(bool firstRun = false)
        {
            Action<string> callback = (userJson) =>
            {
                try
                {
                    _currentUser = Json.Parse<User>(userJson);
                    _currentSettings = LoadSettings();
                    TriggerEvent(
                        "PD:Framework:UserChanged",
                        userJson);
                    ToggleNUI(firstRun);
                }
                catch (Exception err)
                {
                    Debug.WriteLine(err.Message);
                    Debug.WriteLine(err.StackTrace);
                    return;
                }
            };
            TriggerServerCallback("PD:Server:Framework:GetUserFromId", callback);
        }

        /// <summary>
        /// Moves the player to a chosen spawn point. Targets under 30 units away are set directly.
        /// Farther targets either use the camera switch-out transition or a plain move, depending
        /// on the cloud-spawning setting. Both paths hold the ped frozen until collision around it
        /// has loaded.
        /// </summary>
        internal async void MovePlayerInCloudsToPosition(Vector3 position)
        {
            Ped ped = ClientCommonScript.ClientPed;
            int pedHandle = ped.Handle;
            if (ped.Position.DistanceTo(position) < 30f)
            {
                ped.Position = position;
                return;
            }

            // Reads the settings loaded by LoadFramework, which always runs before a character can
            // be chosen.
            if (_currentSettings.IsCloudSpawningEnabled)
            {
                API.RequestCollisionAtCoord(position.X, position.Y, position.Z);
                API.RequestAdditionalCollisionAtCoord(position.X, position.Y, position.Z);
                Hud.Hide();
                API.SwitchOutPlayer(pedHandle, 0, 1);
                // Polls every frame until the switch reports state 5. Only then is the ped moved
                // under the switched-out camera.
                while (API.GetPlayerSwitchState() != 5)
                {
                    await BaseScript.Delay(0);
                }
                ped.Position = position;
                // Freezing keeps the ped in place while collision at the new spot streams in.
                // Collision is requested again on every frame until it has loaded.
                ped.IsPositionFrozen = true;
                while (!API.HasCollisionLoadedAroundEntity(pedHandle))
                {
                    API.RequestCollisionAtCoord(position.X, position.Y, position.Z);
                    API.RequestAdditionalCollisionAtCoord(position.X, position.Y, position.Z);
                    await BaseScript.Delay(0);
                }
                ped.IsPositionFrozen = false;
                // The HUD is shown only after the switch-in transition has finished.
                API.SwitchInPlayer(pedHandle);
                while(API.IsPlayerSwitchInProgress())
                {
                    await BaseScript.Delay(0);
                }
                Hud.Show();
            }
            else
            {
                API.RequestCollisionAtCoord(position.X, position.Y, position.Z);
                API.RequestAdditionalCollisionAtCoord(position.X, position.Y, position.Z);
                ped.Position = position;
                ped.IsPositionFrozen = true;
                while (!API.HasCollisionLoadedAroundEntity(ped.Handle))
                {
                    API.RequestCollisionAtCoord(position.X, position.Y, position.Z);
                    API.RequestAdditionalCollisionAtCoord(position.X, position.Y, position.Z);
                    await BaseScript.Delay(0);
                }
                ped.IsPositionFrozen = false;
            }
        }

        /// <summary>
        /// Registers the NUI message type and listens on the matching "__cfx_nui:" event. The body
        /// arrives as an ExpandoObject, which implements IDictionary&lt;string, object&gt; and so
        /// can be passed straight to the handler. The handler's return value is ignored.
        /// </summary>
        internal void RegisterNUICallback(string msg, Func<IDictionary<string, object>, CallbackDelegate, CallbackDelegate> callback)
        {
            API.RegisterNuiCallbackType(msg);
            EventHandlers["__cfx_nui:" + msg] +=
                new Action<ExpandoObject, CallbackDelegate>((body, resultCallback) =>
            {
                callback(body, resultCallback);
            });
        }
        #endregion
    }
}
