namespace Solvario.Fivem.Framework.Common
{
    /// <summary>
    /// This is a struct used only as a holder for constants. Event strings must match the
    /// registering side exactly, so renaming a value breaks the link silently.
    /// </summary>
    public struct FrameworkConstants
    {
        // Core Events
        public const string CORE_STARTED                        = "onResourceStart";    // Not a typo, we want to listen for the built-in onResourceStart event.
        public const string CORE_USER_RETURNED                  = "PD:Client:Framework:userReturnedFromSteamHex";
        public const string CORE_CHARACTERS_RETURNED            = "PD:Client:Framework:characterListReturnedForUser";
        public const string CORE_CHARACTER_SELECTED_FROM_UI     = "PD:Client:Framework:characterSelectedFromNUI";
        public const string CORE_SET_CHARACTER_AS_ACTIVE        = "PD:Client:Framework:setCharacterAsActiveAfterSelection";
        public const string CORE_DISPLAY_CHARACTER_UI           = "PD:Client:Framework:displayCharacterNUI";
        public const string CORE_UPDATE_UI_FOR_CHARACTER        = "PD:Client:Framework:updateUIForCharacterChange";
        public const string CORE_UPDATED_CHARACTER_NEEDS_NEW_DEPT = "PD:Client:Framework:updatedCharacterDepartmentIdNeedsUpdating";
        public const string CORE_SEND_CHARACTER_OWNERSHIPS_TO_UI  = "PD:Client:Framework:sendOwnershipsToUI";
        public const string CORE_DELETE_ALL_VEHICLES_FOR_CHARACTER  = "PD:Client:Framework:deleteAllVehiclesForCharacter";
        public const string CORE_REFRESH_DETAILS = "PD:Client:Framework:RefreshDetails";

        // NUI Callbacks
        public const string NUI_CALLBACL_CORE_CHARACTER_DELETED = "deleteCharacter";
        public const string NUI_CALLBACK_CORE_CHARACTER_CREATED = "createNewCharacter";
        public const string NUI_CALLBACK_CORE_CHARACTER_EDITED = "editExistingChar";
        public const string NUI_CALLBACK_SPAWN_AS_AT = "spawnAsAt";
        public const string NUI_CALLBACK_GET_CRIM_DETAILS = "getCrimDetailsFor";
        public const string NUI_CALLBACK_GET_OWNERSHIPS = "getOwnershipsFor";
        public const string NUI_CALLBACK_SAVE_SETTINGS = "saveSettings";
        public const string NUI_CALLBACK_EXIT_UI = "exitUI";
        public const string NUI_DELETE_CITATION = "deleteCitation";
        public const string NUI_DELETE_ARREST = "deleteArrest";
        public const string NUI_DELETE_WARNING = "deleteWarning";
        public const string NUI_PAY_CITATION = "payCitation";
        public const string NUI_FORCE_QUIT = "forceQuit";

        // Framework Events
        public const string FRAMEWORK_SEND_MESSAGE              = "PD:Client:Framework:sendFrameworkMessageTemplate";
        public const string FRAMEWORK_SEND_SETTINGS             = "PD:Client:Framework:sendSettings";
        public const string EXTERNAL_DISPLAY_UI                 = "PD:Client:Framework:DisplayUIFromExternalScript";

        // Server Events
        public const string SERVER_GET_USER_FROM_ID             = "PD:Server:Framework:GetUserFromId";

        // Events
        public const string ON_USER_CHANGED                     = "PD:Framework:UserChanged";
        public const string ON_CHARACTER_CHANGED                = "PD:Framework:CharacterChanged";

        // Database service

        // CRUD Characters
        public const string SERVER_CREATE_CHARACTER         = "PD:Client:Framework:CreateCharacter";
        public const string SERVER_EDIT_CHARACTER           = "PD:Client:Framework:UpdateCharacter";
        public const string SERVER_DELETE_CHARACTER         = "PD:Client:Framework:DeleteCharacter";
        public const string SERVER_GET_CHARACTER_BY_ID      = "PD:Server:Framework:GetCharacterById";

        // Callbacks
        public const string SERVER_CB_GET_CURRENT_AOP       = "PD:Server:CB:GetCurrentAop";

        public const string SERVER_ADD_PATROL_LOG_EVENT      = "PD:Server:Framework:AddPatrolLogEvent";
        public const string SERVER_START_PATROL_LOG          = "PD:Server:Framework:StartPatrolLog";
        public const string SERVER_END_PATROL_LOG            = "PD:Server:Framework:EndPatrolLog";

        // Callbacks
        public const string SERVER_CB_GET_VEHICLE_BY_PLATE  = "PD:Server:Framework:CB:GetVehicleByPlate";

        // CRUD
        public const string SERVER_GET_VEHICLE_BY_PLATE     = "PD:Server:Framework:GetVehicleByPlate";
        public const string SERVER_CREATE_DRIVING_LICENSE   = "PD:Server:Framework:RegisterDriversLicense";
        public const string SERVER_EDIT_DRIVING_LICENSE     = "PD:Server:Framework:EditDriversLicense";
        public const string SERVER_REGISTER_VEHICLE         = "PD:Server:Framework:RegisterVehicle";
        public const string SERVER_EDIT_VEHICLE             = "PD:Server:Framework:EditVehicle";
        public const string SERVER_DELETE_VEHICLE           = "PD:Server:Framework:DeleteVehicle";


        // Cash
        public const string CLIENT_MODIFY_CASH              = "PD:Client:ModifyCash";
        public const string CLIENT_CB_GET_RETURN_CASH       = "PD:Client:CB:ReturnCurrentCash";
        public const string CLIENT_GIVE_SALARY              = "PD:Client:GiveSalary";
        public const string CLIENT_FORCE_CASH_UPDATE        = "PD:Client:ForceCashDisplayUpdate";

        // CRUD Bank Accounts
        public const string SERVER_CB_GET_CHARACTER_BANK_ACCOUNTS   = "PD:Server:CB:GetCharactersBankAccounts";
        public const string SERVER_CB_CREATE_BANK_ACCOUNT           = "PD:Server:CB:CreateBankAccount";
        public const string SERVER_CB_UPDATE_BANK_ACCOUNT           = "PD:Server:CB:UpdateBankAccount";
        public const string SERVER_DELETE_BANK_ACCOUNT              = "PD:Server:DeleteBankAccount";
        /// <summary>
        /// The prefix order here is "PD:CB:Server", unlike the "PD:Server:CB" of its neighbours, so
        /// copying a neighbour's pattern will not match.
        /// </summary>
        public const string SERVER_CB_MODIFY_ACCOUNT_BALANCE        = "PD:CB:Server:ModifyBankAccountBalance";
        public const string SERVER_UPDATE_CHARACTER_CASH            = "PD:Server:UpdateCharacterCash";
        public const string SERVER_CB_UPDATE_CHARACTER_CASH         = "PD:Server:CB:UpdateCharacterCash";

        // Client Client Callbacks
        public const string EVENT_PD_C_GET_ADDRESSES                    = "PD:Client:Framework:GetAllAddresses";
        public const string EVENT_PD_C_GET_PROPERTIES                   = "PD:Client:Framework:GetAllProperties";
        public const string EVENT_PD_C_GET_OWNERSHIP_BY_ID              = "PD:Client:Framework:GetOwnershipById";
        public const string EVENT_PD_C_GET_OWNERSHIPS_FOR_CHARACTER     = "PD:Client:Framework:GetOwnershipsForCharacter";
        public const string EVENT_PD_C_CREATE_OWNERSHIP                 = "PD:Client:Framework:CreateNewOwnership";
        public const string EVENT_PD_C_UPDATE_OWNERSHIP                 = "PD:Client:Framework:UpdateOwnership";

        // Client Server Callbacks
        public const string SERVER_GET_ADDRESSES                        = "PD:Server:Framework:Properties:GetAddresses";
        public const string SERVER_GET_PROPERTIES                       = "PD:Server:Framework:Properties:GetProperties";
        /// <summary>
        /// "Ownerhips" is part of the event string. Both sides must spell it the same way.
        /// </summary>
        public const string SERVER_GET_OWNERSHIPS_AT_ADDRESS            = "PD:Server:Framework:Properties:GetOwnerhipsAtAddress";
        public const string SERVER_GET_CHARACTER_PROPERTIES             = "PD:Server:Framework:Properties:GetCharacterProperties";
        public const string SERVER_GET_PROPERTY_OWNERSHIP_BY_ID         = "PD:Server:Framework:Properties:GetOwnershipById";
        public const string SERVER_CREATE_PROPERTY_OWNERSHIP            = "PD:Server:Framework:Properties:CreateOwnership";
        public const string SERVER_DELETE_PROPERTY_OWNERSHIP            = "PD:Server:Framework:Properties:DeleteOwnership";

    }
}
