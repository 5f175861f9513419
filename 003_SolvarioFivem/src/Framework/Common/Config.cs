using System.Collections.Generic;
using System.Runtime.CompilerServices;
using CitizenFX.Core;
namespace Solvario.Fivem.Framework.Common
{
    /// <summary>
    /// A bank teller or ATM position in the world; BankType matches one of the Strings.BANKS
    /// values.
    /// </summary>
    public class BankLocation
    {
        public string BankType { get; set; }
        /// <summary>
        /// Vector3 is a CitizenFX type in game world units.
        /// </summary>
        public Vector3 BankPosition { get; set; }
    }
    public static class Config
    {
        /// <summary>
        /// BankLocation does not override equality, so the set compares by reference and two equal
        /// entries would both be kept; a lookup by a new instance never matches.
        /// </summary>
        public static readonly HashSet<BankLocation> BANK_LOCATIONS = new HashSet<BankLocation>()
        {
            new BankLocation() { BankType = "FLEECA", BankPosition = new Vector3() { X = -109.58F, Y = 6468.92F, Z = 31.63F, } },
            new BankLocation() { BankType = "FLEECA", BankPosition = new Vector3() { X = 1174.93F, Y = 2706.58F, Z = 38.09F, } },
            new BankLocation() { BankType = "FLEECA", BankPosition = new Vector3() { X = -2963.24F, Y = 482.91F, Z = 15.7F, } },
            new BankLocation() { BankType = "FLEECA", BankPosition = new Vector3() { X = 150.04F, Y = -1040.38F, Z = 29.37F, } },
            new BankLocation() { BankType = "FLEECA", BankPosition = new Vector3() { X = -1212.73F, Y = -330.8F, Z = 37.79F, } }, 
            new BankLocation() { BankType = "FLEECA", BankPosition = new Vector3() { X = 314.24F, Y = -278.87F, Z = 54.17F, } }, 
            new BankLocation() { BankType = "FLEECA", BankPosition = new Vector3() { X = -352.17F, Y = -49.05F, Z = 49.05F, } }, 
            new BankLocation() { BankType = "FLEECA", BankPosition = new Vector3() { X = 1735.71F, Y = 3632.43F, Z = 35.45F, } }, 
            new BankLocation() { BankType = "MAZE", BankPosition = new Vector3() { X = 241.27F, Y = 225.11F, Z = 106.29F, } }, 
            new BankLocation() { BankType = "MAZE", BankPosition = new Vector3() { X = 243.02F, Y = 224.43F, Z = 106.29F, } }, 
            new BankLocation() { BankType = "MAZE", BankPosition = new Vector3() { X = 246.4F, Y = 223.13F, Z = 106.29F, } }, 
            new BankLocation() { BankType = "MAZE", BankPosition = new Vector3() { X = 248.23F, Y = 222.51F, Z = 106.29F, } }, 
            new BankLocation() { BankType = "MAZE", BankPosition = new Vector3() { X = 251.63F, Y = 221.25F, Z = 106.29F, } }, 
            new BankLocation() { BankType = "MAZE", BankPosition = new Vector3() { X = 253.44F, Y = 220.65F, Z = 106.29F, } }, 

        };
        /// <summary>
        /// Nested structs used only to group constants; they hold no data.
        /// </summary>
        public struct Strings
        {
            public struct BANKS
            {
                public const string MAZE = "MAZE";
                public const string FLEECA = "FLEECA";
            }

            public struct ERRORS
            {
                /// <summary>
                /// Ends in a colon because the error detail is added after it.
                /// </summary>
                public const string FAILED_CASH_UPDATE = "Error updating CashOnHand value:";
                public const string CREATING_ACCOUNT = "There was an error creating your bank account, please try again later";
                public const string NO_CASH_FOR_DEPOSIT = "You do not have enough cash right now to make this deposit.";
                public const string NO_CASH_FOR_WITHDRAW = "This account does not have enough cash right now to make this withdraw.";
                public const string INVALID_TRANSACTION_AMOUNT = "An error occurred during this transaction, please ensure you have entered a valid amount, or try again later.";
                public const string TRANSACTION_RATELIMIT = "An unidentified error occurred creating this transaction, you may have performed too many requests within a short period of time.";

                public const string RENAME_FAIL = "An error occurred renaming your account, please check you have entered a valid name or try again later.";
                /// <summary>
                /// The limit named here, 32 characters, has to agree with whatever check enforces
                /// it.
                /// </summary>
                public const string NAME_FAIL_LENGTH = "An error occurred naming this account, please ensure the account name is 32 characters or less";

                public const string TRANSFER_FAIL = "An error occurred transferring these funds, please try again later.";

                public const string CLOSE_ACCOUNT_FAIL = "An error occurred closing this account, please try again later.";
                public const string CLOSE_ACCOUNT_OVERDRAFT = "You cannot close your account whilest you are overdraft.";
                
            }

            public struct MESSAGES
            {

                /// <summary>
                /// Ends without a value, so the amount has to be added after it.
                /// </summary>
                public const string HOURLY_SALARY = "You received your hourly salary of";
                /// <summary>
                /// ~INPUT_CONTEXT~ is a game text token that is shown as the bound key.
                /// </summary>
                public const string USE_ATM = "~INPUT_CONTEXT~ use ATM";
                public const string USE_TELLER = "~INPUT_CONTEXT~ interact with bank teller";


            }

            public struct STATES
            {
                /// <summary>
                /// State key under which cash is stored; changing it breaks anything that reads the
                /// same key.
                /// </summary>
                public const string CASH = "cash";
            }
        }
    }
}
