namespace Solvario.Fivem.Framework.Common
{
    /// <summary>
    /// Client event and NUI callback names. A rename must be made on every side that registers or
    /// triggers the same string.
    /// </summary>
    public static class EconomyConstants
    {
        // NUI Events
        public const string EVENT_ACCOUNT_CREATED           = "PD:Client:Economy:BankAccountCreatedReturn";
        public const string EVENT_ACCOUNT_EDITED            = "PD:Client:Economy:BankAccountEditedReturn";
        public const string EVENT_RELOADED_CHARACTER        = "PD:Client:Economy:OnCharacterReloadReturn";
        public const string EVENT_ACCOUNT_DELETED           = "PD:Client:Economy:BankAccountDeletedReturn";
        public const string EVENT_TOGGLED_FREEZE            = "PD:Client:Economy:OnBankAccountsFrozenChange";
        public const string EVENT_TRANSFER_SUCCESS          = "PD:Client:Economy:OnTransferSuccess";
        public const string EVENT_CHANGE_CASH               = "PD:Client:Economy:OnChangeCash";
        public const string EVENT_ON_CASH_CHANGED           = "PD:Client:Economy:OnCashChanged";
        public const string EVENT_TOGGLE_HUD                = "PD:Client:Economy:ToggleHUD";
        public const string EVENT_PEEK_HUD                  = "PD:Client:Economy:PeekHUD";
        public const string EVENT_ON_GIVE_CASH_SERVER       = "PD:Client:Economy:OnRecievedGiveCash";
        /// <summary>
        /// This differs from FrameworkConstants.CLIENT_GIVE_SALARY, "PD:Client:GiveSalary". The two
        /// name different events.
        /// </summary>
        public const string CLIENT_GIVE_SALARY              = "PD:Client:Economy:GiveSalary";
        public const string EVENT_PAY_SERVICE               = "PD:Client:Economy:PayService";

        // NUI Callbacks
        public const string NUI_CLOSE_UI                    = "closeUI";
        public const string NUI_CREATE_ACCOUNT              = "CreateAccount";
        public const string NUI_EDIT_ACCOUNT                = "EditAccount";
        public const string NUI_DELETE_ACCOUNT              = "DeleteAccount";
        public const string NUI_TOGGLE_FREEZE               = "ToggleFreezeAccounts";
        public const string NUI_WITHDRAW                    = "WithdrawCash";
        public const string NUI_DEPOSIT                     = "DepositCash";
        public const string NUI_GIVE_CASH                   = "GiveCash";

        // General Gameplay Events
        public const string FRAMEWORK_SEND_MESSAGE          = "PD:Client:Framework:sendFrameworkMessageTemplate";
        public const string FRAMEWORK_SEND_SETTINGS         = "PD:Client:Framework:sendSettings";
        public const string EXTERNAL_ENABLE_UI              = "PD:Client:Economy:LoadUIFromExternalScript";
        public const string EXTERNAL_ENABLE_TRANSACTION_UI  = "PD:Client:Economy:LoadTransactionUIFromExternalScript";
        public const string TOGGLE_ATM_BLIPS                = "PD:Client:Economy:toggleBlips";
        /// <summary>
        /// This is a prefix, with a key appended after the underscore.
        /// </summary>
        public const string SALARY_KVP                      = "frameworksalary_";
    }
}
