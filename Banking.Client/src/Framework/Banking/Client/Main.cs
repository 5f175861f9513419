using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;

using CitizenFX.Core;
using CitizenFX.Core.Native;
using CitizenFX.Core.UI;

using Newtonsoft.Json.Linq;

using Solvario.Fivem.Common.Client;
using Solvario.Fivem.Framework.Common;
using Solvario.Fivem.Framework.Models;
using static Solvario.Fivem.Common.Client.ClientCommonScript;
using static Solvario.Fivem.Common.Client.Extensions;
using static Solvario.Fivem.Common.Client.Events;

namespace Framework.Banking.Client
{
    public class Main : Solvario.Fivem.Common.Client.ClientCommonScript
    {
        internal bool _isUIOpen;
        internal bool _isNearAtm;
        internal bool _isHudHidden;

        internal User _currentUser;
        internal Character _currentCharacter;
        internal BankLocation _closestBank;
        internal HashSet<BankAccount> _bankAccounts;
        internal int _bankAccountsLoadGeneration;

        internal readonly HashSet<Model> ATM_MODELS = new HashSet<Model>
        {
            new Model("prop_atm_01"),
            new Model("prop_atm_02"),
            new Model("prop_atm_03"),
            new Model("prop_fleeca_atm")
        };

        internal bool _blipsEnabled = true;
        internal bool _isCashDisplayed = true;
        internal readonly List<Blip> _bankBlips = new List<Blip>();

        public Main()
        {
            // NUI Callbacks
            RegisterNUICallback("closeUI", NUICallback_CloseNUI);
            RegisterNUICallback("CreateAccount", NUICallback_CreateAccount);
            RegisterNUICallback("EditAccount", NUICallback_RenameAccount);
            RegisterNUICallback("DeleteAccount", NUICallback_DeleteAccount);
            RegisterNUICallback("DepositCash", NUICallback_DepositCash);
            RegisterNUICallback("WithdrawCash", NUICallback_WithdrawCash);
        }

        [Tick]
        internal async Task CashHudTick()
        {
            if (_isCashDisplayed && (API.IsHudHidden() || API.IsPauseMenuActive() && !_isHudHidden))
            {
                _isHudHidden = true;
                ToggleHud(false);
            }
            if (!API.IsHudHidden() && _isHudHidden && !API.IsPauseMenuActive())
            {
                _isHudHidden = false;
                ToggleHud(true);
            }

            await Delay(0);
        }

        [Tick]
        internal async Task LocationTick()
        {
            // We don't want this tick to run when there is no character loaded or if the UI is open.
            if (_isUIOpen || _currentCharacter == null) return;

            // Get nearest atm and closest bank.
            Vector3 pos = LocalPlayer.Character.Position;

            var nearestAtm = World.GetAllProps()
                                  .Where(p => ATM_MODELS.Any(x => x == p.Model) && DistanceTo(pos, p.Position) <= 1.5f)
                                  .OrderBy(p => DistanceTo(pos, p.Position))
                                  .FirstOrDefault();
            _isNearAtm = nearestAtm != null;

            _closestBank = Config.BANK_LOCATIONS
                .Where(b => DistanceTo(b.BankPosition, pos) <= 1.0f)
                .OrderBy(b => DistanceTo(b.BankPosition, pos))
                .FirstOrDefault();
            
            await Delay(1700);
        }

        [Tick]
        internal async Task InteractionTick()
        {
            /*
             * Manage the blips, we have to utilise a tick instead of just checking when the setting changed
             */
            if (_blipsEnabled && _bankBlips.Count == 0)
            {
                CreateBlips();
                await Delay(0);
                return;
            }
            else if (!_blipsEnabled && _bankBlips.Count > 0)
            {
                foreach (var blip in _bankBlips)
                {
                    if (blip.Exists())
                    {
                        blip.Delete();
                    }
                }
                _bankBlips.Clear();
                await Delay(0);
                return;
            }

            if (_currentCharacter == null || _isUIOpen || ClientPed.CannotDoAction() || ClientPed.IsInVehicle()) return;
            if (!_isNearAtm && _closestBank == null)
            {
                await Delay(1000);
                return; // Player is not near an ATM, or a Bank Window
            }
            if (_closestBank != null)
            {
                /*
                 * Player is near a bank enable tick
                 */
                Screen.DisplayHelpTextThisFrame("Press ~INPUT_CONTEXT~ to speak to this Bank Teller.");

                if (Controls.IsKeyJustPressed(Controls.Keys.E))
                {
                    OpenNUI();
                }
                return;
            }

            if (_isNearAtm)
            {
                /*
                 * Player is near an ATM enable tick
                 */
                Screen.DisplayHelpTextThisFrame("Press ~INPUT_CONTEXT~ to access this ATM");
                if (Controls.IsKeyJustPressed(Controls.Keys.E))
                {
                    OpenNUI();
                }
                return;
            }

            await Delay(0);
        }

        #region -- Event Handler Methods --

        [EventHandler("PD:Framework:UserChanged")]
        internal void OnUserChanged(string json)
        {
            _currentUser = Solvario.Fivem.Common.Json.Parse<User>(json);
        }

        [EventHandler("PD:Client:CB:ReturnCurrentCash")]
        internal void OnCbGetReturnCash(string guid, List<object> args)
        {
            ReturnServerCallback(guid, _currentCharacter.CashOnHand);
        }

        [EventHandler("PD:Client:ModifyCash")]
        internal void OnModifyCash(double amount)
        {
            ModifyCharacterCash(amount);
        }

        [EventHandler("PD:Client:Economy:toggleBlips")]
        internal void ToggleBankBlips(bool blipsEnabled)
        {
            _blipsEnabled = blipsEnabled;
        }

        [EventHandler("PD:Framework:CharacterChanged")]
        internal void OnCharacterChanged(string json)
        {
            _currentCharacter = Solvario.Fivem.Common.Json.Parse<Character>(json);
            UpdateCashDisplays(_currentCharacter.CashOnHand.Value);
        }

        [EventHandler("PD:Client:Economy:ToggleHUD")]
        internal void ToggleHud(bool enable)
        {
            _isCashDisplayed = enable;
            API.SendNuiMessage(Solvario.Fivem.Common.Json.Stringify(new
            {
                type = "TOGGLE_HUD",
                enabled = enable
            }));
        }
        [EventHandler("PD:Client:Economy:PayService")]
        internal void PayForService(float amount)
        {
            TriggerEvent("PD:Client:Framework:sendFrameworkMessageTemplate", 
                FrameworkMessageType.Bank, $"You paid - ${amount}");

            ModifyCharacterCash(-amount);
        }

        [EventHandler("PD:Client:Economy:PeekHUD")]
        internal async void PeekHud()
        {
            /*
             * This peeks the hud when an ATM has been used for withdraw and deposit when the HUD is disabled.
             */
            if(!_isCashDisplayed)
            {
                ToggleHud(true);
                await Delay(3000);
                ToggleHud(false);
            }
        }

        [EventHandler("PD:Client:ForceCashDisplayUpdate")]
        internal void OnForcedCashUpdated(double amount)
        {
            _currentCharacter.CashOnHand = amount;
            UpdateCashDisplays(_currentCharacter.CashOnHand.Value);
        }

        [EventHandler("PD:Client:GiveSalary")]
        internal void OnGiveSalary()
        {
            string msgStart = "You received your hourly salary of";
            string rankName = _currentUser.GetRankForDepartment(_currentCharacter.DepartmentId).RankName;
            float salaryAmount = _currentUser.GetRankForDepartment(_currentCharacter.DepartmentId).Salary;

            ModifyCharacterCash(salaryAmount);

            string message = _currentCharacter.Department.Type == DepartmentType.Civilian
                ? $"{msgStart} ${salaryAmount} in unemployment checks"
                : $"{msgStart} ${salaryAmount} for your job as: {rankName}";

            TriggerEvent("PD:Client:Framework:sendFrameworkMessageTemplate", FrameworkMessageType.Salary, message);
        }

        #endregion

        #region -- Internal Methods --

        internal void OpenNUI()
        {
            /*
             * Open account UI, enable NUI focus.
             */
            _isUIOpen = true;

            int loadGeneration = ++_bankAccountsLoadGeneration;
            TriggerServerCallback("PD:Server:CB:GetCharactersBankAccounts", new Action<string>(accountsJson =>
            {
                if (loadGeneration != _bankAccountsLoadGeneration) return;

                _bankAccounts = Solvario.Fivem.Common.Json.Parse<HashSet<BankAccount>>(accountsJson);
                RefreshMainUI();
                API.SetNuiFocus(true, true);
            }), _currentCharacter.CharacterId);
        }

        internal void RefreshMainUI()
        {
             /*
             * refresh account box html
             */
            if (_currentCharacter == null) return;
            API.SendNuiMessage(Solvario.Fivem.Common.Json.Stringify(new
            {
                type = "BANKING_ENABLE_MAIN_UI",
                currentCharData = _currentCharacter,
                bankAccounts = _bankAccounts,
                bankLoc = _closestBank,
                isNearAtm = _isNearAtm
            }));
        }

        internal void CloseNUI()
        {
            /*
             * Close NUI, disable NUI focus
             */
            API.SendNuiMessage(Solvario.Fivem.Common.Json.Stringify(new
            {
                type = "BANKING_DISABLE_UI"
            }));
            API.SetNuiFocus(false, false);
            _isUIOpen = false;
        }
        #endregion

        #region -- UI Callbacks --

        private CallbackDelegate NUICallback_CreateAccount(IDictionary<string, object> data, CallbackDelegate result)
        {
            /*
             * Account request NUI Callback
             */
            string name = Solvario.Fivem.Common.Utils.GetValue<string>(data, "name", "");
            string initDeposit = Solvario.Fivem.Common.Utils.GetValue<string>(data, "initDeposit", "");
            string closestLocString = Solvario.Fivem.Common.Utils.GetValue<string>(data, "closestLoc", "");

            float.TryParse(initDeposit, out float initialDeposit);
            BankLocation closestLocation = Solvario.Fivem.Common.Json.Parse<BankLocation>(closestLocString);

            // Check the incoming data
            if (string.IsNullOrWhiteSpace(name) 
                || string.IsNullOrWhiteSpace(initDeposit) 
                || string.IsNullOrWhiteSpace(closestLocString)
                || initialDeposit <= 0
                || closestLocation == null)
            {
                API.SendNuiMessage(Solvario.Fivem.Common.Json.Stringify(new
                {
                    type = "BANKING_ERROR_MESSAGE",
                    message = "There was an error creating your bank account, please try again later"
                }));
                result("error");
                return result;
            }

            // The locally stored character data may be out of sync from the database
            // so it is checked again on the server.
            // Check the character has cash to fund the account
            if (initialDeposit > _currentCharacter.CashOnHand)
            {
                API.SendNuiMessage(Solvario.Fivem.Common.Json.Stringify(new
                {
                    type = "BANKING_ERROR_MESSAGE",
                    message = "You do not have enough cash right now to make this deposit."
                }));
                result("error");
                return result;
            }

            // 32 Characters is an unfounded limitation, however it seemed sensible for the sake of user interface and styling of pages going forwards.
            if (name.Length > 32)
            {
                API.SendNuiMessage(Solvario.Fivem.Common.Json.Stringify(new
                {
                    type = "BANKING_ERROR_MESSAGE",
                    message = "An error occurred naming this account, please ensure the account name is 32 characters or less"
                }));
                result("error");
                return result;
            }

            // Send request to create account to server, give cash amount.
            Action<string> response = new Action<string>(accountJson =>
            {
                try
                {
                    BankAccount account = Solvario.Fivem.Common.Json.Parse<BankAccount>(accountJson);
                    if (accountJson == null || account == null) throw new NullReferenceException();

                    //Add the account to the local cache.
                    _bankAccounts.Add(account);

                    // Remove the cash from the users characters cash on hand
                    ModifyCharacterCash(-initialDeposit);
                    OpenNUI();
                }
                catch
                {
                    API.SendNuiMessage(Solvario.Fivem.Common.Json.Stringify(new
                    {
                        type = "BANKING_ERROR_MESSAGE",
                        message = "There was an error creating your bank account, please try again later"
                    }));
                }
            });

            // Accounts are intentionally created at the current bank
            // the honesty system is working on the following site requirements:
            // - Logging in to your bank account is only possible at a Bank branch or ATM
            // - Creating a new account or closing an account are only possible at the Bank Branch
            // - Depositing and withdrawing from an account are only possible at a bank branch or ATM
            var resultBankLocation = Config.BANK_LOCATIONS.FirstOrDefault(
                b => b.BankType == closestLocation.BankType &&
                    b.BankPosition.X == closestLocation.BankPosition.X &&
                    b.BankPosition.Y == closestLocation.BankPosition.Y &&
                    b.BankPosition.Z == closestLocation.BankPosition.Z);

            var accountData = new
            {
                characterId = _currentCharacter.CharacterId,
                bankAccountName = name,
                bankLocation = closestLocation.BankType, 
                initialDeposit = initialDeposit
            };

            TriggerServerCallback("PD:Server:CB:CreateBankAccount", response, 
                Solvario.Fivem.Common.Json.Stringify(accountData));
            result("ok");
            return result;
        }

        private CallbackDelegate NUICallback_RenameAccount(IDictionary<string, object> data, CallbackDelegate result)
        {
            /*
             * Rename bank account by id
             * Pass back a list of accounts
             */
            string name = Solvario.Fivem.Common.Utils.GetValue<string>(data, "name", "");
            string id = Solvario.Fivem.Common.Utils.GetValue<string>(data, "id", "");

            int.TryParse(id, out int accountId);

            // Perform type and data checks on the rename request
            if (string.IsNullOrWhiteSpace(name) || string.IsNullOrWhiteSpace(id) || accountId == 0)
            {
                API.SendNuiMessage(Solvario.Fivem.Common.Json.Stringify(new
                {
                    type = "BANKING_ERROR_MESSAGE",
                    message = "An error occurred renaming your account, please check you have entered a valid name or try again later."
                }));
                result("error");
                return result;
            }

            // 32 Characters is an unfounded limitation, however it seemed sensible for the sake of user interface and styling of pages going forwards.
            if (name.Length > 32)
            {
                API.SendNuiMessage(Solvario.Fivem.Common.Json.Stringify(new
                {
                    type = "BANKING_ERROR_MESSAGE",
                    message = "An error occurred naming this account, please ensure the account name is 32 characters or less"
                }));
                result("error");
                return result;
            }

            Action<string> response = new Action<string>(accountJson =>
            {
                try
                {
                    BankAccount updatedAccount = Solvario.Fivem.Common.Json.Parse<BankAccount>(accountJson);
                    BankAccount account = _bankAccounts.SingleOrDefault(b => b.BankAccountId == accountId);

                    // Replace the account in the local list.
                    _bankAccounts.Remove(account);
                    _bankAccounts.Add(updatedAccount);

                    OpenNUI();
                }
                catch
                {
                    API.SendNuiMessage(Solvario.Fivem.Common.Json.Stringify(new
                    {
                        type = "BANKING_ERROR_MESSAGE",
                        message = "An error occurred renaming your account, please check you have entered a valid name or try again later."
                    }));
                }
            });

            var updateData = new
            {
                amount = name
            };
            TriggerServerCallback("PD:Server:CB:UpdateBankAccount", response, accountId, 
                Solvario.Fivem.Common.Json.Stringify(updateData));
            result("ok");
            return result;
        }

        private CallbackDelegate NUICallback_DeleteAccount(IDictionary<string, object> data, CallbackDelegate result)
        {
            /*
             * Delete a bank account given id, 
             * Pass back a list of accounts
             */
            string id = Solvario.Fivem.Common.Utils.GetValue<string>(data, "id", "");
            int.TryParse(id, out int accountId);

            // Perform type and data checks on the request
            if (string.IsNullOrWhiteSpace(id) || accountId == 0)
            {
                API.SendNuiMessage(Solvario.Fivem.Common.Json.Stringify(new
                {
                    type = "BANKING_ERROR_MESSAGE",
                    message = "An error occurred closing this account, please try again later."
                }));
                result("error");
                return result;
            }

            var account = _bankAccounts.SingleOrDefault(b => b.BankAccountId == accountId);
            if (account == null)
            {
                API.SendNuiMessage(Solvario.Fivem.Common.Json.Stringify(new
                {
                    type = "BANKING_ERROR_MESSAGE",
                    message = "An error occurred closing this account, please try again later."
                }));
                result("error");
                return result;
            }

            if (account.Balance < 0)
            {
                API.SendNuiMessage(Solvario.Fivem.Common.Json.Stringify(new
                {
                    type = "BANKING_ERROR_MESSAGE",
                    message = "You cannot close your account whilest you are overdraft."
                }));
                result("error");
                return result;
            }

            BaseScript.TriggerServerEvent("PD:Server:DeleteBankAccount", accountId);
            ModifyCharacterCash(account.Balance);

            _bankAccounts.Remove(account);
            _bankAccountsLoadGeneration++;

            RefreshMainUI();
            result("ok");
            return result;
        }

        private CallbackDelegate NUICallback_WithdrawCash(IDictionary<string, object> data, CallbackDelegate result)
        {
            /*
             * Handle NUI Callback to take cash out of back account, given id and amount
             */
            string id = Solvario.Fivem.Common.Utils.GetValue<string>(data, "id", "");
            string amount = Solvario.Fivem.Common.Utils.GetValue<string>(data, "amount", "");

            int.TryParse(id, out int accountId);
            double.TryParse(amount, out double parsedAmount);

            // Perform type and data checks on the request
            if (string.IsNullOrWhiteSpace(id) || string.IsNullOrWhiteSpace(amount) || accountId == 0 || parsedAmount <= 0)
            {
                API.SendNuiMessage(Solvario.Fivem.Common.Json.Stringify(new
                {
                    type = "BANKING_ERROR_MESSAGE",
                    message = "An error occurred during this transaction, please ensure you have entered a valid amount, or try again later."
                }));
                result("error");
                return result;
            }

            // Look up this account by the Id passed.
            BankAccount account = _bankAccounts.SingleOrDefault(b => b.BankAccountId == accountId);

            // Check the amount requested to withdraw is not more than what is available, this currently disallows overdraft.
            if (parsedAmount > account.Balance)
            {
                API.SendNuiMessage(Solvario.Fivem.Common.Json.Stringify(new
                {
                    type = "BANKING_ERROR_MESSAGE",
                    message = "This account does not have enough cash right now to make this withdraw."
                }));
                result("error");
                return result;
            }

            Action<double?> response = new Action<double?>(newBalance =>
            {
                // Remove the original account data from the client memory, adjust the model
                // then add this new object back to memory
                _bankAccounts.Remove(account);
                account.Balance = newBalance.Value;
                _bankAccounts.Add(account);

                try
                {
                    ModifyCharacterCash(parsedAmount);
                    OpenNUI();
                }
                catch
                {
                    API.SendNuiMessage(Solvario.Fivem.Common.Json.Stringify(new
                    {
                        type = "BANKING_ERROR_MESSAGE",
                        message = "An unidentified error occurred creating this transaction, you may have performed too many requests within a short period of time."
                    }));
                }
            });

            TriggerServerCallback("PD:CB:Server:ModifyBankAccountBalance", response, accountId, -parsedAmount);
            result("ok");
            return result;
        }

        private CallbackDelegate NUICallback_DepositCash(IDictionary<string, object> data, CallbackDelegate result)
        {
            /*
             * Handle NUI Callback to put cash into a bank account, given id and amount
             */
            string id = Solvario.Fivem.Common.Utils.GetValue<string>(data, "id", "");
            string amount = Solvario.Fivem.Common.Utils.GetValue<string>(data, "amount", "");

            int.TryParse(id, out int accountId);
            double.TryParse(amount, out double parsedAmount);

            // Perform type and data checks on the request
            if (string.IsNullOrWhiteSpace(id) || string.IsNullOrWhiteSpace(amount) || accountId == 0 || parsedAmount <= 0)
            {
                API.SendNuiMessage(Solvario.Fivem.Common.Json.Stringify(new
                {
                    type = "BANKING_ERROR_MESSAGE",
                    message = "An error occurred during this transaction, please ensure you have entered a valid amount, or try again later."
                }));
                result("error");
                return result;
            }

            // Look up this account by the Id passed.
            BankAccount account = _bankAccounts.SingleOrDefault(b => b.BankAccountId == accountId);

            // This current local cached character data may be out of sync to what is on the database, check the client has the funds locally.
            if (parsedAmount > _currentCharacter.CashOnHand)
            {
                API.SendNuiMessage(Solvario.Fivem.Common.Json.Stringify(new
                {
                    type = "BANKING_ERROR_MESSAGE",
                    message = "You do not have enough cash right now to make this deposit."
                }));
                result("error");
                return result;
            }

            Action<double?> response = new Action<double?>(newBalance =>
            {
                // Remove the original account data from the client memory, adjust the model
                // then add this new object back to memory
                _bankAccounts.Remove(account);
                account.Balance = newBalance.Value;
                _bankAccounts.Add(account);

                try
                {
                    ModifyCharacterCash(-parsedAmount);
                    OpenNUI();
                }
                catch
                {
                    API.SendNuiMessage(Solvario.Fivem.Common.Json.Stringify(new
                    {
                        type = "BANKING_ERROR_MESSAGE",
                        message = "An unidentified error occurred creating this transaction, you may have performed too many requests within a short period of time."
                    }));
                }
            });

            TriggerServerCallback("PD:CB:Server:ModifyBankAccountBalance", response, accountId, parsedAmount);
            result("ok");
            return result;
        }

        private CallbackDelegate NUICallback_CloseNUI(IDictionary<string, object> data, CallbackDelegate result)
        {
            /*
             * Close the UI, disable NUI focus
             */
            CloseNUI();
            result("ok");
            return result;
        }

        #endregion // -- UI Callbacks

        #region -- Helper Methods --

        internal void UpdateCashDisplays(double cashValue)
        {
            ClientPed.State.Set("cash", cashValue, true);
            API.StatSetFloat((uint)API.GetHashKey("MP0_WALLET_BALANCE"), (float)cashValue, true);


            API.SendNuiMessage(Solvario.Fivem.Common.Json.Stringify(new
            {
                type = "UPDATE_CASH",
                cash = cashValue
            }));
        }

        internal void ModifyCharacterCash(double modifierAmount)
        {
        /*
            * We currently have several methods running here:
            * 1) updating the server to the amount that we have,
            * -- We could just do 1) and update each time, but that would spam the server unnecessarily on withdraw / deposit etc.
            * -- This Callback will handle the update of physical hud for the client, get added / removed amount server side and re-send back to client
            * 2) Update local storage
            */
            var response = new Action<double?>(newCashValue =>
            {
                try
                {
                    _currentCharacter.CashOnHand = newCashValue.Value;
                    UpdateCashDisplays(_currentCharacter.CashOnHand.Value);
                }
                catch (Exception ex)
                {
                    Debug.WriteLine($"Error updating CashOnHand value: {ex.Message}");
                }
            });

            TriggerServerCallback("PD:Server:CB:UpdateCharacterCash", response, _currentCharacter.CharacterId, modifierAmount);
        }

        internal void CreateBlips()
        {
            /*
             * Create blips of all the banks available across 2 colours.
             */
            var banks = Config.BANK_LOCATIONS.GroupBy(b => b.BankType);
            foreach (var bank in banks)
            {
                // Set the colour of the blip and the name of it for the two bank types
                BlipColor colour = BlipColor.White;
                string name = "UNK";
                switch (bank.Key)
                {
                    case "FLEECA":
                        colour = BlipColor.Green;
                        name = "Fleeca Bank Teller";
                        break;
                    case "MAZE":
                        colour = BlipColor.Red;
                        name = "Maze Bank Teller";
                        break;
                }

                // Create each blip, set colours and add to var. to remove them later
                foreach (var location in bank)
                {
                    var blip = new Blip(World.CreateBlip(location.BankPosition).Handle)
                    {
                        Sprite = (BlipSprite)434,
                        Color = colour,
                        Scale = 1f,
                        IsShortRange = true,
                        Name = name
                    };
                    _bankBlips.Add(blip);

                    // because messy code - just break if it's maze, since we have none in the middle of the map atm that need mapping.
                    if (bank.Key == "MAZE") break;
                }
            }
        }

        #endregion

        internal void RegisterNUICallback(string msg, Func<IDictionary<string, object>, CallbackDelegate, CallbackDelegate> callback)
        {
            API.RegisterNuiCallbackType(msg);
            EventHandlers[$"__cfx_nui:{msg}"] += new Action<ExpandoObject, CallbackDelegate>((body, resultCallback) =>
            {
                callback.Invoke(body, resultCallback);
            });
        }
    }
}
