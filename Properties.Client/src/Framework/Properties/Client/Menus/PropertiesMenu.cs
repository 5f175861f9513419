/*
 * Builds the MenuAPI menus shown at a property address and runs the actions they trigger.
 * CreateMainMenu is the entry point: it sets global menu options, then builds and binds submenus
 * for entering owned units, managing and selling them, buying or previewing unowned units, and
 * knocking on residents' doors. Each menu is registered with MenuController, and most selections
 * hand off to the Main script or to server callbacks. Purchase and sale both go through
 * ShowConfirmMenu, which closes the other menus and polls until the player answers. The shared
 * _isAnyMenuOpen flag is set true only when that confirmation menu opens and is cleared after
 * nearly every CloseAllMenus call here.
 */
using CitizenFX.Core;
using CitizenFX.Core.UI;
using MenuAPI;
using Solvario.Fivem.Common;
using Solvario.Fivem.Common.Client;
using Solvario.Fivem.Framework.Common;
using Solvario.Fivem.Framework.Models;
using Solvario.Fivem.Framework.Properties.Client.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Solvario.Fivem.Framework.Properties.Client.Menus
{
    /// <summary>
    /// Holds no state apart from _isAnyMenuOpen. Each builder returns a new Menu that is already
    /// added to MenuController, or returns null when an input it checks is missing.
    /// </summary>
    public static class PropertiesMenu
    {
        // keeping track if any menu is open
        public static bool _isAnyMenuOpen = false;

        // create the menus
        public static Menu CreateMainMenu(List<CharacterProperty> allCharacterProperties, List<CharacterProperty> ownedAtAddress, List<Property> propertiesAtAddress, PropertyAddress currentAddress, Character currentCharacter, Main mainScript)
        {
            // Without an address or a character nothing is built and the caller gets null, so the
            // global MenuController settings below are left untouched in that case.
            if (currentAddress == null || currentCharacter == null) return null;

            // menu settings
            MenuController.MenuAlignment = MenuController.MenuAlignmentOption.Right;
            MenuController.MenuToggleKey = (Control)(-1); // disable default menu toggle (M key)
            // MenuAlignment, MenuToggleKey and this flag are static MenuController settings, so
            // they apply to every MenuAPI menu in the resource from this point on, not just to
            // this one.
            MenuController.EnableMenuToggleKeyOnController = false;

            // create the main mneu
            string menuTitle = currentAddress.AddressDescription ?? "Unkown";
            var mainMenu = new Menu(menuTitle, "Property Management");

            // add the owned properties submenu if character owns properties
            if (ownedAtAddress != null && ownedAtAddress.Count > 0)
            {
                // A single owned unit gets a direct item whose ItemData carries the
                // CharacterProperty, and the main menu's OnItemSelect below enters it. Two or more
                // get a bound submenu instead: for example, two units owned at one address show
                // "Your Properties", which leads to a list of both.
                if (ownedAtAddress.Count == 1)
                {
                    var ownedProperty = ownedAtAddress.First();
                    var ownedItem = new MenuItem("Enter Your Property", ownedProperty.Property.PropertyName ?? "Property")
                    {
                        ItemData = ownedProperty
                    };
                    mainMenu.AddMenuItem(ownedItem);
                }
                else
                {
                    var ownedMenusItem = new MenuItem("Your Properties", "Select which property to enter")
                    {
                        Label = "→→→"
                    };
                    mainMenu.AddMenuItem(ownedMenusItem);

                    var ownedPropertiesMenu = CreateOwnedPropertiesMenu(ownedAtAddress, currentAddress, mainScript);
                    if (ownedMenusItem != null)
                    {
                        MenuController.BindMenuItem(mainMenu, ownedPropertiesMenu, ownedMenusItem);
                    }
                }

                // manage option
                var manageMenuItem = new MenuItem("Owned Properties", "Manage your owned properties")
                {
                    Label = "→→→"
                };
                mainMenu.AddMenuItem(manageMenuItem);

                // The manage submenu is built for any owned count, including one, so selling stays
                // reachable even when a single unit is entered directly from the main menu.
                var manageMenu = CreateManagePropertiesMenu(ownedAtAddress, mainScript);
                if (manageMenu != null)
                {
                    MenuController.BindMenuItem(mainMenu, manageMenu, manageMenuItem);
                }
            }

            // add the available properties submenu (if any unowned properties exist)
            var unownedProperties = propertiesAtAddress.Where(p => !(ownedAtAddress?.Any(x => x.PropertyId == p.PropertyId) ?? false)).ToList();
            // unownedProperties keeps each property at the address whose PropertyId matches no
            // owned entry, and a null ownedAtAddress makes the ?? false fallback treat all of them
            // as unowned. For example, ids 1, 2 and 3 with 2 owned leave 1 and 3, so the submenu
            // appears. If every property is owned, the item is skipped entirely.
            if (unownedProperties.Any())
            {
                var availableMenuItem = new MenuItem("Available Properties", "View properties for sale")
                {
                    Label = "→→→"
                };
                mainMenu.AddMenuItem(availableMenuItem);

                var availableMenu = CreateBuyPropertiesMenu(unownedProperties, currentCharacter, mainScript);
                if (availableMenu != null)
                {
                    MenuController.BindMenuItem(mainMenu, availableMenu, availableMenuItem);
                }
            }

            // add visit residents submenu
            var visitMenuItem = new MenuItem("Visit Property", "Knock on a residents door")
            {
                Label = "→→→"
            };
            mainMenu.AddMenuItem(visitMenuItem);

            // Visit is always offered. Its submenu starts with a loading row and fills in
            // asynchronously after the server replies.
            var visitMenu = CreateVisitPropertiesMenu(currentAddress, mainScript);
            if (visitMenu != null)
            {
                MenuController.BindMenuItem(mainMenu, visitMenu, visitMenuItem);
            }

            // Add close option at the bottom
            var closeItem = new MenuItem("~r~Close Menu~s~", "Close the menu");
            mainMenu.AddMenuItem(closeItem);

            // handle close option
            mainMenu.OnItemSelect += (menu, item, idx) =>
            {
                // closeItem is matched by reference before ItemData is checked. At this level only
                // the single-owned item carries ItemData, while the other items open their
                // submenus through their bindings.
                if (item == closeItem)
                {
                    MenuController.CloseAllMenus();
                    _isAnyMenuOpen = false;
                    return;
                }
                if (item.ItemData is CharacterProperty characterProperty)
                {
                    MenuController.CloseAllMenus();
                    _isAnyMenuOpen = false;
                    // Every entry path in this class passes false as the second argument to
                    // EnterProperty.
                    mainScript.EnterProperty(characterProperty, false);
                }
            };

            // The returned menu is registered but not opened; opening it is left to the caller.
            MenuController.AddMenu(mainMenu);
            return mainMenu;
        }

        public static Menu CreateVisitPropertiesMenu(PropertyAddress address, Main mainScript)
        {
            if (address == null) return null;

            // visit properties menu
            var visitMenu = new Menu("Visit Property", "~y~Knock on a residents door~s~");

            // add loading message
            var loadingItem = new MenuItem("~o~Loading residents...~s~", "Please wait");
            // The loading row and this back button are temporary. UpdateVisitMenu clears them all
            // when the server callback fires.
            visitMenu.AddMenuItem(loadingItem);

            // add back button
            var backItem = new MenuItem("~o~Go Back~s~", "Return to the main menu");
            visitMenu.AddMenuItem(backItem);

            visitMenu.OnItemSelect += (menu, item, idx) =>
            {
                if (item == backItem)
                {
                    menu.GoBack();
                }
            };

            MenuController.AddMenu(visitMenu);

            // get the people living there from the server
            Action<string> ownersCallback = (ownersJson) =>
            {
                try
                {
                    List<CharacterProperty> owners = new List<CharacterProperty>();
                    // A null or empty reply counts as "no residents" rather than as a parse error.
                    // If parsing or updating throws, an error notification is shown and the menu
                    // is still rebuilt with an empty list, so the loading row is replaced either
                    // way.
                    if (!string.IsNullOrEmpty(ownersJson))
                    {
                        owners = Json.Parse<List<CharacterProperty>>(ownersJson);
                    }
                    UpdateVisitMenu(owners, visitMenu, mainScript);
                }
                catch
                {
                    Screen.ShowNotification("~r~Error loading residents~s~", true);
                    UpdateVisitMenu(new List<CharacterProperty>(), visitMenu, mainScript);
                }
            };
            // The callback runs later, so the menu is returned at once while it still shows the
            // loading row. The address id is the only argument sent with the request.
            mainScript.TriggerServerCallback("PD:Server:Framework:Properties:GetOwnerhipsAtAddress", ownersCallback, address.AddressId);

            return visitMenu;
        }

        /// <summary>
        /// Returns early when the menu is null or its title is no longer "Visit Property", the
        /// title that CreateVisitPropertiesMenu gives it. Otherwise it rebuilds the menu: one row
        /// per owner with the CharacterProperty as ItemData, or a single "No Residents Online" row,
        /// followed by a fresh back button.
        /// </summary>
        public static void UpdateVisitMenu(List<CharacterProperty> owners, Menu visitMenu, Main mainScript)
        {
            // check if menu is still valid
            if (visitMenu == null || visitMenu.MenuTitle != "Visit Property")
                return;

            // clear existing items (including loading msg)
            visitMenu.ClearMenuItems();

            if (owners == null || !owners.Any())
            {
                var noOwnersItem = new MenuItem("~o~No Residents Online~s~", "No one is home right now :(");
                visitMenu.AddMenuItem(noOwnersItem);
            }
            else
            {
                foreach (var owner in owners)
                {
                    string propertyName = owner.Property.PropertyName ?? "Unknown Property";
                    // If Character is null, both null-conditionals yield null, which string
                    // concatenation treats as empty, so the row label becomes a single space.
                    string ownerName = owner.Character?.FirstName + " " + owner.Character?.LastName;

                    var menuItem = new MenuItem(ownerName, $"Knock at {propertyName}")
                    {
                        ItemData = owner
                    };
                    visitMenu.AddMenuItem(menuItem);
                }
            }

            // This back item is a new instance, and the handler below compares against this one by
            // reference.
            var backItem = new MenuItem("~o~Go Back~s~", "Return to the main menu");
            visitMenu.AddMenuItem(backItem);

            // update event handlers
            visitMenu.OnItemSelect += async (menu, item, idx) =>
            {
                // Selecting a resident awaits KnockOnDoor. The "No Residents Online" row has no
                // ItemData and is not the back item, so selecting it does nothing.
                if (item == backItem)
                {
                    menu.GoBack();
                    return;
                }

                if (item.ItemData is CharacterProperty owner)
                {
                    await KnockOnDoor(owner, mainScript);
                }
            };
        }

        public static Menu CreateBuyPropertiesMenu(List<Property> availableProperties, Character character, Main mainScript)
        {
            if (availableProperties == null || character == null) return null;

            // available properties menu
            var availableMenu = new Menu("Available Properties", "~b~Properties for Sale~s~");

            // Null entries are skipped. Each remaining property gets its own options submenu bound
            // to its row, so selecting the row opens the preview and purchase choices.
            foreach (var property in availableProperties.Where(p => p != null))  // skip null properties
            {
                string name = property.PropertyName ?? "Unknown";
                string itemDescription = property.PropertyType.PropertyTypeName ?? "Unknown";
                // With a PropertyPrice of 250000, the N0 format gives a label such as "$250,000
                // →→→", with digit grouping that follows the current culture.
                var propertyItem = new MenuItem(name, itemDescription)
                {
                    ItemData = property,
                    Label = $"${property.PropertyPrice:N0}   →→→",
                };
                availableMenu.AddMenuItem(propertyItem);

                // create and bind options menu for this property
                var optionsMenu = CreatePropertyOptionsMenu(property, character, mainScript);
                if (optionsMenu != null)
                {
                    MenuController.BindMenuItem(availableMenu, optionsMenu, propertyItem);
                }
            }

            // add back button at the bottom
            var backItem = new MenuItem("~o~Go Back~s~", "Return to the main menu");
            availableMenu.AddMenuItem(backItem);

            // handle back button
            availableMenu.OnItemSelect += async (menu, item, idx) =>
            {
                if (item == backItem)
                {
                    menu.GoBack();
                }
            };

            MenuController.AddMenu(availableMenu);
            return availableMenu;
        }

        internal static Menu CreatePropertyOptionsMenu(Property property, Character character, Main mainScript)
        {
            if (property == null) return null;

            string name = property.PropertyName ?? "Unknown";
            var optionsMenu = new Menu(name, $"~b~${property.PropertyPrice:N0}~s~");

            var previewItem = new MenuItem("~y~Preview Property~s~", "Take a look inside before buying");
            optionsMenu.AddMenuItem(previewItem);

            var purchaseItem = new MenuItem("~g~Purchase Property~s~", $"Buy for ${property.PropertyPrice:N0}");
            optionsMenu.AddMenuItem(purchaseItem);

            var backItem = new MenuItem("~o~Go Back~s~", "Return to the previous menu");
            optionsMenu.AddMenuItem(backItem);

            // handle selection
            optionsMenu.OnItemSelect += async (menu, item, idx) =>
            {
                // preview item
                if (item == previewItem)
                {
                    // Preview closes all menus first and then hands the Property to the Main
                    // script. Purchase keeps this menu open until ShowConfirmMenu closes
                    // everything and opens its own menu.
                    MenuController.CloseAllMenus();
                    _isAnyMenuOpen = false;
                    mainScript.PreviewProperty(property);
                }
                // purchase item
                else if (item == purchaseItem)
                {
                    await PurchaseProperty(property, character, mainScript);
                }
                // back item
                else if (item == backItem)
                {
                    menu.GoBack();
                }
            };

            MenuController.AddMenu(optionsMenu);
            return optionsMenu;
        }

        public static Menu CreateOwnedPropertiesMenu(List<CharacterProperty> ownedProperties, PropertyAddress address, Main mainScript)
        {
            if (address == null || ownedProperties == null) return null;

            // menu for owned properties at this address
            string title = address.AddressDescription ?? "Unknown";
            var ownedMenu = new Menu(title, "~g~Your Properties~s~");

            // Entries without a Property are skipped. Each row carries its CharacterProperty as
            // ItemData, which the handler below uses to enter the unit. The label shows the stored
            // PropertyPrice, not the sale value.
            foreach (var charProp in ownedProperties.Where(c => c.Property != null))
            {
                var property = charProp.Property;
                string name = property.PropertyName ?? "Unknown";
                string description = property.PropertyType.PropertyTypeName ?? "Unknown";
                var ownedItem = new MenuItem(name, description)
                {
                    ItemData = charProp,
                    Label = $"${charProp.Property.PropertyPrice:N0}",
                };
                ownedMenu.AddMenuItem(ownedItem);
            }

            var backItem = new MenuItem("~o~Go Back~s~", "Go back to the previous menu");
            ownedMenu.AddMenuItem(backItem);

            ownedMenu.OnItemSelect += (menu, item, idx) =>
            {
                if (item == backItem)
                {
                    menu.GoBack();
                    return;
                }
                if (item.ItemData is CharacterProperty characterProperty)
                {
                    MenuController.CloseAllMenus();
                    _isAnyMenuOpen = false;
                    mainScript.EnterProperty(characterProperty, false);
                }
            };

            MenuController.AddMenu(ownedMenu);
            return ownedMenu;
        }

        public static Menu CreateManagePropertiesMenu(List<CharacterProperty> ownedProperties, Main mainScript)
        {
            if (ownedProperties == null) return null;

            // main manage menu
            var manageMenu = new Menu("Manage Properties", "~y~Manage Properties~s~");
            // The p?. check drops null elements as well as entries without a Property. Each
            // remaining entry gets a row bound to its own actions submenu.
            foreach (var charProp in ownedProperties.Where(p => p?.Property != null))
            {
                string name = charProp.Property.PropertyName ?? "Unknown";
                var propItem = new MenuItem(name, "Select to manage")
                {
                    ItemData = charProp,
                    Label = "→→→"
                };
                manageMenu.AddMenuItem(propItem);

                var actionsMenu = CreatePropertyActionsMenu(charProp, mainScript);
                if (actionsMenu != null)
                {
                    MenuController.BindMenuItem(manageMenu, actionsMenu, propItem);
                }
            }

            var backItem = new MenuItem("~o~Go Back~s~", "Go back to the previous menu");
            manageMenu.AddMenuItem(backItem);
            manageMenu.OnItemSelect += (menu, item, index) =>
            {
                if (item == backItem)
                {
                    menu.GoBack();
                }
            };

            MenuController.AddMenu(manageMenu);
            return manageMenu;
        }

        public static Menu CreatePropertyActionsMenu(CharacterProperty characterProperty, Main mainScript)
        {
            if (characterProperty.Property == null) return null;

            string name = characterProperty.Property.PropertyName ?? "Unknown";
            var propertyMenu = new Menu(name, "~y~Property Actions~s~");

            // enter action
            var enterItem = new MenuItem("Enter Property", "Enter this property");
            propertyMenu.AddMenuItem(enterItem);

            // sell action
            double sellPrice = characterProperty.Property.PropertyPrice * 0.75;
            // The sale price is 75% of PropertyPrice: a price of 200000 gives 150000.0, shown as
            // "$150,000". SellProperty computes the same figure again rather than reading this
            // one.
            var sellItem = new MenuItem("~r~Sell Property~s~", $"Sell for ${sellPrice:N0} (75% return)");
            propertyMenu.AddMenuItem(sellItem);

            // back button
            var backItem = new MenuItem("~o~Go Back~s~", "Go back to the previous menu");
            propertyMenu.AddMenuItem(backItem);

            propertyMenu.OnItemSelect += async (menu, item, idx) =>
            {
                // enter item
                if (item == enterItem)
                {
                    MenuController.CloseAllMenus();
                    _isAnyMenuOpen = false;
                    mainScript.EnterProperty(characterProperty, false);
                }
                // sell item
                else if (item == sellItem)
                {
                    // Selling is awaited inside the handler. If the player declines the
                    // confirmation, nothing else happens.
                    await SellProperty(characterProperty, mainScript);
                }
                // back item
                else if (item == backItem)
                {
                    menu.GoBack();
                }
            };

            MenuController.AddMenu(propertyMenu);
            return propertyMenu;
        }

        /// <summary>
        /// Allows one knock at a time, guarded by the Main script's _hasActiveKnockRequest flag.
        /// The flag is set before the server event is sent, and this method clears it only when an
        /// exception is caught.
        /// </summary>
        internal static async Task KnockOnDoor(CharacterProperty owner, Main mainScript)
        {
            try
            {
                if (mainScript._hasActiveKnockRequest)
                {
                    Screen.ShowNotification("~r~You already have a pending knock request~s~", false);
                    return;
                }

                // close all menus
                MenuController.CloseAllMenus();
                _isAnyMenuOpen = false;

                // set active khok
                mainScript._hasActiveKnockRequest = true;

                // show knock notification
                string personName = owner.Character?.FirstName + " " + owner.Character?.LastName;
                Screen.ShowNotification($"~y~Knocking at {personName}'s door...~s~", false);

                // play a knock sound effect
                Audio.PlaySoundFrontend("DOOR_KNOCK", "MP_PLAYER_APARTMENT");

                // send knock request to owner
                BaseScript.TriggerServerEvent("PD:Server:Properties:RequestEntry", owner.CharacterId);

                // The task completes about 500 ms after the request is sent, so callers that await
                // it resume after that pause.
                await BaseScript.Delay(500);
            }
            catch
            {
                Screen.ShowNotification("~r~Failed to knock on door~s~", false);
                mainScript._hasActiveKnockRequest = false;
            }
        }

        // toggle for confirmation
        internal static async Task<bool> ShowConfirmMenu(string title, string message)
        {
            // res has three states: null while waiting, true for Confirm, and false for Cancel or
            // for closing the menu without a choice.
            bool? res = null;
            var confirmMenu = new Menu(title, message);
            var yesItem = new MenuItem("~g~Confirm~s~", "Proceed with the transaction");
            var noItem = new MenuItem("~r~Cancel~s~", "Cancel the purchase");
            confirmMenu.AddMenuItem(yesItem);
            confirmMenu.AddMenuItem(noItem);

            // handle selection
            confirmMenu.OnItemSelect += (menu, item, idx) =>
            {
                // Any selection ends the wait. OnMenuClose fills in false only while res is still
                // null, so it never overwrites a choice made here.
                res = (item == yesItem);
                menu.CloseMenu();
                _isAnyMenuOpen = false;
            };
            confirmMenu.OnMenuClose += (menu) =>
            {
                if (res == null) res = false;
                _isAnyMenuOpen = false;
            };

            // show the menu
            MenuController.AddMenu(confirmMenu);
            // All other menus are closed first, and the confirmation menu opens after a 50 ms
            // pause.
            MenuController.CloseAllMenus();
            await BaseScript.Delay(50);

            confirmMenu.OpenMenu();
            _isAnyMenuOpen = true;

            // await response
            while (res == null)
            {
                // Polls every 100 ms until a handler sets res. There is no timeout, so the task
                // waits as long as the menu stays open and unanswered.
                await BaseScript.Delay(100);
            }
            return res.Value;
        }
        /// <summary>
        /// Asks for confirmation, then asks the server to delete the ownership by
        /// CharacterPropertyId. Declining returns before any server call.
        /// </summary>
        internal static async Task SellProperty(CharacterProperty characterProperty, Main mainScript)
        {
            try
            {
                var property = characterProperty.Property;
                double sellPrice = property.PropertyPrice * 0.75;

                // show confirmation
                bool confirmed = await ShowConfirmMenu(
                    $"Sell {property.PropertyName}?",
                    $"You will receive ${sellPrice:N0} (75% of the original price)"
                );

                if (!confirmed) return;

                // give player the cash once the server has deleted the ownership
                Action<bool> callback = (deleted) =>
                {
                    // The sale price is credited through the ModifyCash client event only when the
                    // server reports true. Otherwise an error notification is shown and no cash
                    // changes.
                    if (!deleted)
                    {
                        Screen.ShowNotification("~r~Could not sell property~s~", true);
                        return;
                    }
                    BaseScript.TriggerEvent("PD:Client:ModifyCash", sellPrice);
                    Screen.ShowNotification($"~g~Successfully sold {property.PropertyName} for ${sellPrice:N0}~s~", false);
                };
                // The character's properties are reloaded after a fixed 500 ms delay, independent
                // of when this reply arrives.
                mainScript.TriggerServerCallback("PD:Server:Framework:Properties:DeleteOwnership", callback, characterProperty.CharacterPropertyId);
                // reload character properties
                await BaseScript.Delay(500);
                mainScript.LoadCharacterProperties();

                // close menus
                MenuController.CloseAllMenus();
                _isAnyMenuOpen = false;
            }
            catch
            {
                Screen.ShowNotification("~r~Could not sell property~s~", true);
            }
        }

        /// <summary>
        /// Reads cash from the ped's "cash" state value, defaulting to 0 when it is unset. It then
        /// confirms and sends PropertyId and CharacterId as JSON to the CreateOwnership server
        /// callback.
        /// </summary>
        internal static async Task PurchaseProperty(Property property, Character character, Main mainScript)
        {
            try
            {
                // get currentCash
                double currentCash = ClientCommonScript.ClientPed.State.Get("cash") ?? 0;

                // check if player has enough cash
                if (currentCash < property.PropertyPrice)
                {
                    // With 150000 cash and a 200000 price, this branch stops before any
                    // confirmation. With 250000 cash, the dialog shows "Remaining: $50,000".
                    Screen.ShowNotification($"~r~Insufficient funds~s~", true);
                    return;
                }

                bool confirmed = await ShowConfirmMenu(
                    $"Purchase {property.PropertyName}?",
                    $"Price: ${property.PropertyPrice:N0} | Remaining: ${currentCash - property.PropertyPrice:N0}"
                );
                if (!confirmed) return;

                // create ownership record
                var data = new
                {
                    PropertyId = property.PropertyId,
                    CharacterId = character.CharacterId,
                };
                string dataJson = Json.Stringify(data);

                Action<string> callback = (json) =>
                {
                    try
                    {
                        // A reply that fails to parse lands in the catch below, so no cash is
                        // deducted and the menus stay open. On success, the price is removed by
                        // passing its negative to ModifyCash, and the properties are reloaded.
                        CharacterProperty characterProperty = Json.Parse<CharacterProperty>(json);
                        MenuController.CloseAllMenus();
                        _isAnyMenuOpen = false;

                        Screen.ShowNotification($"~g~Successfully purchased {property.PropertyName}~s~", false);
                        BaseScript.TriggerEvent("PD:Client:ModifyCash", -property.PropertyPrice);

                        mainScript.LoadCharacterProperties();
                    }
                    catch
                    {
                        Screen.ShowNotification("~r~Error purchasing property. ~s~Try again", true);
                    }
                };

                mainScript.TriggerServerCallback("PD:Server:Framework:Properties:CreateOwnership", callback, dataJson);
            }
            catch
            {
                // Catches failures before or during the request, such as reading cash or showing
                // the confirmation, but not failures inside the later callback.
                Screen.ShowNotification("~r~Could not purchase property~s~", false);
            }
        }

    }
}
