namespace Solvario.Fivem.Framework.Common
{
    public static class EconomyConstants
    {
        public const string EVENT_ACCOUNT_CREATED = "PD:Client:Economy:BankAccountCreatedReturn";
        public const string EVENT_ACCOUNT_EDITED = "PD:Client:Economy:BankAccountEditedReturn";
        public const string EVENT_RELOADED_CHARACTER = "PD:Client:Economy:OnCharacterReloadReturn";
        public const string EVENT_ACCOUNT_DELETED = "PD:Client:Economy:BankAccountDeletedReturn";
        public const string EVENT_TOGGLED_FREEZE = "PD:Client:Economy:OnBankAccountsFrozenChange";
        public const string EVENT_TRANSFER_SUCCESS = "PD:Client:Economy:OnTransferSuccess";
        public const string EVENT_CHANGE_CASH = "PD:Client:Economy:OnChangeCash";
        public const string EVENT_ON_CASH_CHANGED = "PD:Client:Economy:OnCashChanged";
        public const string EVENT_TOGGLE_HUD = "PD:Client:Economy:ToggleHUD";
        public const string EVENT_PEEK_HUD = "PD:Client:Economy:PeekHUD";
        public const string EVENT_ON_GIVE_CASH_SERVER = "PD:Client:Economy:OnRecievedGiveCash";
        public const string CLIENT_GIVE_SALARY = "PD:Client:Economy:GiveSalary";
        public const string EVENT_PAY_SERVICE = "PD:Client:Economy:PayService";

        // these are the event names sent by the client
        public const string NUI_CLOSE_UI = "closeUI";

        public const string NUI_CREATE_ACCOUNT = "CreateAccount";
        public const string NUI_EDIT_ACCOUNT = "EditAccount";
        public const string NUI_DELETE_ACCOUNT = "DeleteAccount";
        public const string NUI_TOGGLE_FREEZE = "ToggleFreezeAccounts";
        public const string NUI_WITHDRAW = "WithdrawCash";
        public const string NUI_DEPOSIT = "DepositCash";
        public const string NUI_GIVE_CASH = "GiveCash";

        public const string FRAMEWORK_SEND_MESSAGE = "PD:Client:Framework:sendFrameworkMessageTemplate";
        public const string FRAMEWORK_SEND_SETTINGS = "PD:Client:Framework:sendSettings";

        // if the UI is to be launched from another script they use this event.
        public const string EXTERNAL_ENABLE_UI = "PD:Client:Economy:LoadUIFromExternalScript";

        public const string EXTERNAL_ENABLE_TRANSACTION_UI = "PD:Client:Economy:LoadTransactionUIFromExternalScript";

        public const string TOGGLE_BANK_BLIPS = "PD:Client:Economy:toggleBlips";

        public const string SALARY_KVP = "frameworksalary_"; // Used to store unpaid salary offline
    }

    public struct FrameworkConstants
    {
        public const string CORE_STARTED = "onResourceStart";
        public const string CORE_USER_RETURNED = "PD:Client:Framework:userReturnedFromSteamHex";
        public const string CORE_CHARACTERS_RETURNED = "PD:Client:Framework:characterListReturnedForUser";
        public const string CORE_CHARACTER_SELECTED_FROM_UI = "PD:Client:Framework:characterSelectedFromNUI";
        public const string CORE_SET_CHARACTER_AS_ACTIVE = "PD:Client:Framework:setCharacterAsActiveAfterSelection";
        public const string CORE_DISPLAY_CHARACTER_UI = "PD:Client:Framework:displayCharacterNUI";
        public const string CORE_UPDATE_UI_FOR_CHARACTER = "PD:Client:Framework:updateUIForCharacterChange";
        public const string CORE_UPDATED_CHARACTER_NEEDS_NEW_DEPT = "PD:Client:Framework:updatedCharacterDepartmentIdNeedsUpdating";
        public const string CORE_SEND_CHARACTER_OWNERSHIPS_TO_UI = "PD:Client:Framework:sendOwnershipsToUI";
        public const string CORE_DELETE_ALL_VEHICLES_FOR_CHARACTER = "PD:Client:Framework:deleteAllVehiclesForCharacter";
        public const string CORE_REFRESH_DETAILS = "PD:Client:Framework:RefreshDetails";

        // these are the event names sent by the client
        // CB = Client Back
        public const string NUI_CALLBACK_CORE_CHARACTER_DELETED = "deleteCharacter";

        public const string NUI_CALLBACK_CORE_CHARACTER_CREATED = "createNewCharacter";
        public const string NUI_CALLBACK_CORE_CHARACTER_EDITED = "editExistingChar";

        // these are the event names sent by the server
        public const string NUI_CALLBACK_SPAWN_AS_AT = "spawnAsAt";

        // server side call back for UI and other scripts
        public const string NUI_CALLBACK_GET_CRIM_DETAILS = "getCrimDetailsFor";
        public const string NUI_CALLBACK_GET_OWNERSHIPS = "getOwnershipsFor";
        public const string NUI_CALLBACK_SAVE_SETTINGS = "saveSettings";
        public const string NUI_CALLBACK_EXIT_UI = "exitUI";
        public const string NUI_DELETE_CITATION = "deleteCitation";
        public const string NUI_DELETE_ARREST = "deleteArrest";
        public const string NUI_DELETE_WARNING = "deleteWarning";
        public const string NUI_PAY_CITATION = "payCitation";
        public const string NUI_FORCE_QUIT = "forceQuit";

        public const string FRAMEWORK_SEND_MESSAGE = "PD:Client:Framework:sendFrameworkMessageTemplate";
        public const string FRAMEWORK_SEND_SETTINGS = "PD:Client:Framework:sendSettings";

        // if the UI is to be launched from another script they use this event.
        public const string EXTERNAL_DISPLAY_UI = "PD:Client:Framework:DisplayUIFromExternalScript";

        // Used to return a user object
        public const string SERVER_GET_USER_FROM_ID = "PD:Server:Framework:GetUserFromId";

        // When the user changes in the framework
        public const string ON_USER_CHANGED = "PD:Framework:UserChanged";

        // When the character changes in the framework
        public const string ON_CHARACTER_CHANGED = "PD:Framework:CharacterChanged";

        // Server base event to create a character
        public const string SERVER_CREATE_CHARACTER = "PD:Client:Framework:CreateCharacter";

        // Server base event to edit a character
        public const string SERVER_EDIT_CHARACTER = "PD:Client:Framework:UpdateCharacter";

        // Server base event to delete a character
        public const string SERVER_DELETE_CHARACTER = "PD:Client:Framework:DeleteCharacter";

        // Get a character by ID
        public const string SERVER_GET_CHARACTER_BY_ID = "PD:Server:Framework:GetCharacterById";

        // Gets the current AOP for the server web
        public const string SERVER_CB_GET_CURRENT_AOP = "PD:Server:CB:GetCurrentAop";

        // Adds an event to the current patrol log for the session
        public const string SERVER_ADD_PATROL_LOG_EVENT = "PD:Server:Framework:AddPatrolLogEvent"; // For client

        // Begin a patrol log for the given object
        public const string SERVER_START_PATROL_LOG = "PD:Server:Framework:StartPatrolLog";

        // Finish the given patrol log
        public const string SERVER_END_PATROL_LOG = "PD:Server:Framework:EndPatrolLog";

        // Gets the vehicle owner by a given plate
        public const string SERVER_CB_GET_VEHICLE_BY_PLATE = "PD:Server:Framework:CB:GetVehicleByPlate";

        // Gets the vehicle owner by a given plate
        public const string SERVER_GET_VEHICLE_BY_PLATE = "PD:Server:Framework:GetVehicleByPlate";

        // Create a drivers license
        public const string SERVER_CREATE_DRIVING_LICENSE = "PD:Server:Framework:RegisterDriversLicense";

        // Edit a drivers license
        public const string SERVER_EDIT_DRIVING_LICENSE = "PD:Server:Framework:EditDriversLicense";

        // Register a vehicle
        public const string SERVER_REGISTER_VEHICLE = "PD:Server:Framework:RegisterVehicle";

        // Edit a vehicle
        public const string SERVER_EDIT_VEHICLE = "PD:Server:Framework:EditVehicle";

        // Deletes a given vehicle
        public const string SERVER_DELETE_VEHICLE = "PD:Server:Framework:DeleteVehicle";

        // This is when the framework needs it's cash updated.
        public const string CLIENT_MODIFY_CASH = "PD:Client:ModifyCash";

        // Client back for returning cash
        public const string CLIENT_CB_GET_RETURN_CASH = "PD:Client:CB:ReturnCurrentCash";

        // Gives a players salary
        public const string CLIENT_GIVE_SALARY = "PD:Client:GiveSalary";

        // Used to update cash display when given cash from a service.
        public const string CLIENT_FORCE_CASH_UPDATE = "PD:Client:ForceCashDisplayUpdate";

        // Used to get the character bank accounts
        public const string SERVER_CB_GET_CHARACTER_BANK_ACCOUNTS = "PD:Server:CB:GetCharactersBankAccounts";

        public const string SERVER_CB_CREATE_BANK_ACCOUNT = "PD:Server:CB:CreateBankAccount";

        public const string SERVER_CB_UPDATE_BANK_ACCOUNT = "PD:Server:CB:UpdateBankAccount";

        public const string SERVER_DELETE_BANK_ACCOUNT = "PD:Server:DeleteBankAccount";

        public const string SERVER_CB_MODIFY_ACCOUNT_BALANCE = "PD:CB:Server:ModifyBankAccountBalance";

        // Used by the events inside of EconomyShared.cs but can be used elsewhere.
        public const string SERVER_UPDATE_CHARACTER_CASH = "PD:Server:UpdateCharacterCash";

        public const string SERVER_CB_UPDATE_CHARACTER_CASH = "PD:Server:CB:UpdateCharacterCash";

        // Server scripts get the characters of a player's own user, with their cash and properties.
        public const string SERVER_CB_GET_PLAYER_CHARACTERS = "PD:Server:CB:GetPlayerCharacters";

        // Used to get all the registered addresses - for properties - only uses the UI so no call back to an existing event required
        public const string EVENT_PD_C_GET_ADDRESSES = "PD:Client:Framework:GetAllAddresses";

        // Used to get all the registered properties - for properties - only uses the UI so no call back to an existing event required
        public const string EVENT_PD_C_GET_PROPERTIES = "PD:Client:Framework:GetAllProperties";

        // Get Ownershop By ID
        public const string EVENT_PD_C_GET_OWNERSHIP_BY_ID = "PD:Client:Framework:GetOwnershipById";

        // Get Ownerships for a given CharacterID
        public const string EVENT_PD_C_GET_OWNERSHIPS_FOR_CHARACTER = "PD:Client:Framework:GetOwnershipsForCharacter";

        // Create a new ownership
        public const string EVENT_PD_C_CREATE_OWNERSHIP = "PD:Client:Framework:CreateNewOwnership";

        // Update an Ownership
        public const string EVENT_PD_C_UPDATE_OWNERSHIP = "PD:Client:Framework:UpdateOwnership";

        // Get Addresses
        public const string SERVER_GET_ADDRESSES = "PD:Server:Framework:Properties:GetAddresses";

        // Get Properties
        public const string SERVER_GET_PROPERTIES = "PD:Server:Framework:Properties:GetProperties";

        // Get Onwerships at address
        public const string SERVER_GET_OWNERSHIPS_AT_ADDRESS = "PD:Server:Framework:Properties:GetOwnerhipsAtAddress";

        // Get Character Properties for Character id
        public const string SERVER_GET_CHARACTER_PROPERTIES = "PD:Server:Framework:Properties:GetCharacterProperties";

        // Get Ownership by Id
        public const string SERVER_GET_PROPERTY_OWNERSHIP_BY_ID = "PD:Server:Framework:Properties:GetOwnershipById";

        // Create Property Ownership
        public const string SERVER_CREATE_PROPERTY_OWNERSHIP = "PD:Server:Framework:Properties:CreateOwnership";

        // Delete Property Ownership
        public const string SERVER_DELETE_PROPERTY_OWNERSHIP = "PD:Server:Framework:Properties:DeleteOwnership";
    }
}
