namespace Solvario.Fivem.Framework.Common
{
    public partial struct FrameworkConstants
    {
        // On Events
        public const string SERVER_GET_USER_FROM_ID = "PD:Server:Framework:GetUserFromId";
        /// <summary>
        /// These names have no Client or Server segment.
        /// </summary>
        public const string ON_USER_CHANGED = "PD:Framework:UserChanged";
        public const string ON_CHARACTER_CHANGED = "PD:Framework:CharacterChanged";

        /// <summary>
        /// These names contain "Client" but are listed with the server events. The string is what
        /// matters, not the group.
        /// </summary>
        public const string SERVER_CREATE_CHARACTER = "PD:Client:Framework:CreateCharacter";
        public const string SERVER_EDIT_CHARACTER = "PD:Client:Framework:UpdateCharacter";
        public const string SERVER_DELETE_CHARACTER = "PD:Client:Framework:DeleteCharacter";
        public const string SERVER_GET_CHARACTER_BY_ID = "PD:Server:Framework:GetCharacterById";

        // Server Callbacks
        public const string SERVER_CB_GET_CURRENT_AOP = "PD:Server:CB:GetCurrentAop";
        public const string SERVER_ADD_PATROL_LOG_EVENT = "PD:Server:Framework:AddPatrolLogEvent";
        public const string SERVER_START_PATROL_LOG = "PD:Server:Framework:StartPatrolLog";
        public const string SERVER_END_PATROL_LOG = "PD:Server:Framework:EndPatrolLog";

        public const string SERVER_CB_GET_VEHICLE_BY_PLATE = "PD:Server:Framework:CB:GetVehicleByPlate";
        public const string SERVER_GET_VEHICLE_BY_PLATE = "PD:Server:Framework:GetVehicleByPlate";
        public const string SERVER_CREATE_DRIVING_LICENSE = "PD:Server:Framework:RegisterDriversLicense";
        public const string SERVER_EDIT_DRIVING_LICENSE = "PD:Server:Framework:EditDriversLicense";
        public const string SERVER_REGISTER_VEHICLE = "PD:Server:Framework:RegisterVehicle";
        public const string SERVER_EDIT_VEHICLE = "PD:Server:Framework:EditVehicle";
        public const string SERVER_DELETE_VEHICLE = "PD:Server:Framework:DeleteVehicle";

        #region Economy

        // Events
        public const string CLIENT_MODIFY_CASH = "PD:Client:ModifyCash";
        public const string CLIENT_CB_GET_RETURN_CASH = "PD:Client:CB:ReturnCurrentCash";
        public const string CLIENT_GIVE_SALARY = "PD:Client:GiveSalary";
        public const string CLIENT_FORCE_CASH_UPDATE = "PD:Client:ForceCashDisplayUpdate";
        public const string SERVER_CB_GET_CHARACTER_BANK_ACCOUNTS = "PD:Server:CB:GetCharactersBankAccounts";
        public const string SERVER_CB_CREATE_BANK_ACCOUNT = "PD:Server:CB:CreateBankAccount";
        public const string SERVER_CB_UPDATE_BANK_ACCOUNT = "PD:Server:CB:UpdateBankAccount";
        public const string SERVER_DELETE_BANK_ACCOUNT = "PD:Server:DeleteBankAccount";
        /// <summary>
        /// The word order differs from the other names here ("PD:CB:Server" rather than
        /// "PD:Server:CB"), so keep it exactly as written.
        /// </summary>
        public const string SERVER_CB_MODIFY_ACCOUNT_BALANCE = "PD:CB:Server:ModifyBankAccountBalance";
        public const string SERVER_UPDATE_CHARACTER_CASH = "PD:Server:UpdateCharacterCash";
        public const string SERVER_CB_UPDATE_CHARACTER_CASH = "PD:Server:CB:UpdateCharacterCash";

        #endregion

        #region Properties

        public const string EVENT_PD_C_GET_ADDRESSES = "PD:Client:Framework:GetAllAddresses";
        public const string EVENT_PD_C_GET_PROPERTIES = "PD:Client:Framework:GetAllProperties";
        public const string EVENT_PD_C_GET_OWNERSHIP_BY_ID = "PD:Client:Framework:GetOwnershipById";
        public const string EVENT_PD_C_GET_OWNERSHIPS_FOR_CHARACTER = "PD:Client:Framework:GetOwnershipsForCharacter";
        public const string EVENT_PD_C_CREATE_OWNERSHIP = "PD:Client:Framework:CreateNewOwnership";
        public const string EVENT_PD_C_UPDATE_OWNERSHIP = "PD:Client:Framework:UpdateOwnership";

        public const string SERVER_GET_ADDRESSES = "PD:Server:Framework:Properties:GetAddresses";
        public const string SERVER_GET_PROPERTIES = "PD:Server:Framework:Properties:GetProperties";
        /// <summary>
        /// The value keeps its misspelling. Receivers must register this exact string.
        /// </summary>
        public const string SERVER_GET_OWNERSHIPS_AT_ADDRESS = "PD:Server:Framework:Properties:GetOwnerhipsAtAddress";
        public const string SERVER_GET_CHARACTER_PROPERTIES = "PD:Server:Framework:Properties:GetCharacterProperties";
        public const string SERVER_GET_PROPERTY_OWNERSHIP_BY_ID = "PD:Server:Framework:Properties:GetOwnershipById";
        public const string SERVER_CREATE_PROPERTY_OWNERSHIP = "PD:Server:Framework:Properties:CreateOwnership";
        public const string SERVER_DELETE_PROPERTY_OWNERSHIP = "PD:Server:Framework:Properties:DeleteOwnership";

        #endregion Properties
    }
}
