/*
 * Holds static data for bank features: a fixed set of bank positions tagged with a bank type, and
 * grouped string constants for bank types, error texts, prompts and a state key. BANK_LOCATIONS
 * builds BankLocation objects whose BankType comes from Strings.BANKS, so the type string stored
 * in each location and the constants share one source. The Strings groups are nested structs used
 * only to hold const fields, so values are reached by path such as
 * Config.Strings.ERRORS.RENAME_FAIL and are fixed at compile time. No method here changes any
 * value after type initialization.
 */
using CitizenFX.Core;
using System.Collections.Generic;

namespace Solvario.Fivem.Framework.Common
{
    /// <summary>
    /// Static holder; the set below is created once, when the type is first used.
    /// </summary>
    public static class Config
    {
        /// <summary>
        /// Fourteen entries: eight of type FLEECA, then six MAZE points spread along one line at
        /// the same height (Z 106.29), each roughly 1.8 to 3.5 units from the next. BankLocation
        /// does not override Equals or GetHashCode, so the HashSet compares by reference and would
        /// keep two entries with equal values; readonly stops the field being reassigned, but
        /// entries can still be added or removed.
        /// </summary>
        public static readonly HashSet<BankLocation> BANK_LOCATIONS = new HashSet<BankLocation>()
        {
            // Fleeca Bank Buildings
            new BankLocation()
            {
                // The bank type is a const string, so using it inside this static initializer does
                // not depend on initialization order.
                BankType = Config.Strings.BANKS.FLEECA,
                BankPosition = new Vector3()
                {
                    X = -109.58f,
                    Y = 6468.92f,
                    Z = 31.63f
                }
            },
            new BankLocation()
            {
                BankType = Config.Strings.BANKS.FLEECA,
                BankPosition = new Vector3()
                {
                    X = 1174.93f,
                    Y = 2706.58f,
                    Z = 38.09f
                }
            },
            new BankLocation()
            {
                BankType = Config.Strings.BANKS.FLEECA,
                BankPosition = new Vector3()
                {
                    X = -2963.24f,
                    Y = 482.91f,
                    Z = 15.7f
                }
            },
            new BankLocation()
            {
                BankType = Config.Strings.BANKS.FLEECA,
                BankPosition = new Vector3()
                {
                    X = 150.04f,
                    Y = -1040.38f,
                    Z = 29.37f
                }
            },
            new BankLocation()
            {
                BankType = Config.Strings.BANKS.FLEECA,
                BankPosition = new Vector3()
                {
                    X = -1212.73f,
                    Y = -330.8f,
                    Z = 37.79f
                }
            },
            new BankLocation()
            {
                BankType = Config.Strings.BANKS.FLEECA,
                BankPosition = new Vector3()
                {
                    X = 314.24f,
                    Y = -278.87f,
                    Z = 54.17f
                }
            },
            new BankLocation()
            {
                BankType = Config.Strings.BANKS.FLEECA,
                BankPosition = new Vector3()
                {
                    X = -352.17f,
                    Y = -49.05f,
                    Z = 49.05f
                }
            },
            new BankLocation()
            {
                BankType = Config.Strings.BANKS.FLEECA,
                BankPosition = new Vector3()
                {
                    X = 1735.71f,
                    Y = 3632.43f,
                    Z = 35.45f
                }
            },

            // Maze Bank Teller
            new BankLocation()
            {
                BankType = Config.Strings.BANKS.MAZE,
                BankPosition = new Vector3()
                {
                    X = 241.27f,
                    Y = 225.11f,
                    Z = 106.29f
                }
            },
            new BankLocation()
            {
                BankType = Config.Strings.BANKS.MAZE,
                BankPosition = new Vector3()
                {
                    X = 243.02f,
                    Y = 224.43f,
                    Z = 106.29f
                }
            },
            new BankLocation()
            {
                BankType = Config.Strings.BANKS.MAZE,
                BankPosition = new Vector3()
                {
                    X = 246.40f,
                    Y = 223.13f,
                    Z = 106.29f
                }
            },
            new BankLocation()
            {
                BankType = Config.Strings.BANKS.MAZE,
                BankPosition = new Vector3()
                {
                    X = 248.23f,
                    Y = 222.51f,
                    Z = 106.29f
                }
            },
            new BankLocation()
            {
                BankType = Config.Strings.BANKS.MAZE,
                BankPosition = new Vector3()
                {
                    X = 251.63f,
                    Y = 221.25f,
                    Z = 106.29f
                }
            },
            new BankLocation()
            {
                BankType = Config.Strings.BANKS.MAZE,
                BankPosition = new Vector3()
                {
                    X = 253.44f,
                    Y = 220.65f,
                    Z = 106.29f
                }
            }
        };

        /// <summary>
        /// Nested structs act only as namespaces for constants; no instances of them are needed.
        /// </summary>
        public struct Strings
        {
            /// <summary>
            /// The two values are what BankLocation.BankType holds in every entry of
            /// BANK_LOCATIONS.
            /// </summary>
            public struct BANKS
            {
                public const string MAZE = "MAZE";
                public const string FLEECA = "FLEECA";
            }

            /// <summary>
            /// User-facing error texts; FAILED_CASH_UPDATE ends with a colon, so it reads as a
            /// prefix for further detail.
            /// </summary>
            public struct ERRORS
            {
                public const string FAILED_CASH_UPDATE = "Error updating CashOnHand value:";
                public const string CREATING_ACCOUNT = "There was an error creating your bank account, please try again later";
                public const string NO_CASH_FOR_DEPOSIT = "You do not have enough cash right now to make this deposit.";
                public const string NO_CASH_FOR_WITHDRAW = "This account does not have enough cash right now to make this withdraw.";
                public const string INVALID_TRANSACTION_AMOUNT = "An error occurred during this transaction, please ensure you have entered a valid amount, or try again later.";
                public const string TRANSACTION_RATELIMIT = "An unidentified error occurred creating this transaction, you may have performed too many requests within a short period of time.";
                public const string RENAME_FAIL = "An error occurred renaming your account, please check you have entered a valid name or try again later.";
                /// <summary>
                /// The 32-character limit appears only in this text; nothing shown here checks a
                /// name length.
                /// </summary>
                public const string NAME_FAIL_LENGTH = "An error occurred naming this account, please ensure the account name is 32 characters or less";
                public const string TRANSFER_FAIL = "An error occurred transferring these funds, please try again later.";
                public const string CLOSE_ACCOUNT_FAIL = "An error occurred closing this account, please try again later.";
                public const string CLOSE_ACCOUNT_OVERDRAFT = "You cannot close your account whilest you are overdraft.";
            }

            /// <summary>
            /// HOURLY_SALARY is an opening phrase with no amount, so the text that uses it has to
            /// add the figure after it.
            /// </summary>
            public struct MESSAGES
            {
                public const string HOURLY_SALARY = "You received your hourly salary of";
                public const string USE_ATM = "~INPUT_CONTEXT~ use ATM";
                public const string USE_TELLER = "~INPUT_CONTEXT~ interact with bank teller";
            }

            /// <summary>
            /// Lowercase key for cash, unlike the uppercase bank type values.
            /// </summary>
            public struct STATES
            {
                public const string CASH = "cash";
            }
        }
    }

    /// <summary>
    /// Plain mutable data holder pairing a bank type with a world position.
    /// </summary>
    public class BankLocation
    {
        /// <summary>
        /// Expected to hold one of the Strings.BANKS constants, as every entry of BANK_LOCATIONS
        /// does.
        /// </summary>
        public string BankType { get; set; }
        /// <summary>
        /// Vector3 is a value type, so reading this property yields a copy, and changing X on that
        /// copy does not move the stored position.
        /// </summary>
        public Vector3 BankPosition { get; set; }
    }

}
