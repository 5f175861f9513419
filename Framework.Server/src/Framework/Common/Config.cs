/*
 * Holds fixed data for the banking features: a table of world positions where a bank can be used,
 * each tagged with a bank type, and grouped string constants for player-facing errors, prompts and
 * a state key. The bank table is built once, when the static class is first used, and the strings
 * are compile-time constants.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using static CitizenFX.Core.Native.API;
using static Solvario.Fivem.Common.Server.ServerCommonScript;
using CitizenFX.Core;

namespace Solvario.Fivem.Framework.Common
{
	public static class Config
	{
		/// <summary>
		/// Fourteen entries: eight FLEECA positions at separate sites and six MAZE positions a few
		/// units apart at one height. BankLocation does not override Equals or GetHashCode, so the
		/// set compares entries by reference and would keep two entries with identical values. The
		/// field is readonly, but the set itself can still be changed.
		/// </summary>
		public static readonly HashSet<BankLocation> BANK_LOCATIONS = new HashSet<BankLocation>
		{
			new BankLocation
			{
				BankType = Strings.BANKS.FLEECA,
				BankPosition = new Vector3(-109.58f, 6468.92f, 31.63f)
			},
			new BankLocation
			{
				BankType = Strings.BANKS.FLEECA,
				BankPosition = new Vector3(1174.93f, 2706.58f, 38.09f)
			},
			new BankLocation
			{
				BankType = Strings.BANKS.FLEECA,
				BankPosition = new Vector3(-2963.24f, 482.91f, 15.7f)
			},
			new BankLocation
			{
				BankType = Strings.BANKS.FLEECA,
				BankPosition = new Vector3(150.04f, -1040.38f, 29.37f)
			},
			new BankLocation
			{
				BankType = Strings.BANKS.FLEECA,
				BankPosition = new Vector3(-1212.73f, -330.8f, 37.79f)
			},
			new BankLocation
			{
				BankType = Strings.BANKS.FLEECA,
				BankPosition = new Vector3(314.24f, -278.87f, 54.17f)
			},
			new BankLocation
			{
				BankType = Strings.BANKS.FLEECA,
				BankPosition = new Vector3(-352.17f, -49.05f, 49.05f)
			},
			new BankLocation
			{
				BankType = Strings.BANKS.FLEECA,
				BankPosition = new Vector3(1735.71f, 3632.43f, 35.45f)
			},
			new BankLocation
			{
				BankType = Strings.BANKS.MAZE,
				BankPosition = new Vector3(241.27f, 225.11f, 106.29f)
			},
			new BankLocation
			{
				BankType = Strings.BANKS.MAZE,
				BankPosition = new Vector3(243.02f, 224.43f, 106.29f)
			},
			new BankLocation
			{
				BankType = Strings.BANKS.MAZE,
				BankPosition = new Vector3(246.40f, 223.13f, 106.29f)
			},
			new BankLocation
			{
				BankType = Strings.BANKS.MAZE,
				BankPosition = new Vector3(248.23f, 222.51f, 106.29f)
			},
			new BankLocation
			{
				BankType = Strings.BANKS.MAZE,
				BankPosition = new Vector3(251.63f, 221.25f, 106.29f)
			},
			new BankLocation
			{
				BankType = Strings.BANKS.MAZE,
				BankPosition = new Vector3(253.44f, 220.65f, 106.29f)
			}
		};

		/// <summary>
		/// The nested structs only group constants, so values are read as paths such as
		/// Config.Strings.BANKS.MAZE.
		/// </summary>
		public struct Strings
		{
			public struct BANKS
			{
				/// <summary>
				/// BankType in the table above holds these values, so compare against the constants
				/// rather than retyping the text.
				/// </summary>
				public const string MAZE = "MAZE";
				public const string FLEECA = "FLEECA";
			}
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
				/// The 32-character limit in this message is only text; nothing in this class
				/// checks it.
				/// </summary>
				public const string NAME_FAIL_LENGTH = "An error occurred naming this account, please ensure the account name is 32 characters or less";
				public const string TRANSFER_FAIL = "An error occurred transferring these funds, please try again later.";
				public const string CLOSE_ACCOUNT_FAIL = "An error occurred closing this account, please try again later.";
				public const string CLOSE_ACCOUNT_OVERDRAFT = "You cannot close your account whilest you are overdraft.";
			}
			public struct MESSAGES
			{
				public const string HOURLY_SALARY = "You received your hourly salary of";
				/// <summary>
				/// ~INPUT_CONTEXT~ is a game help-text token that the game replaces with the key
				/// bound to the context action.
				/// </summary>
				public const string USE_ATM = "~INPUT_CONTEXT~ use ATM";
				public const string USE_TELLER = "~INPUT_CONTEXT~ interact with bank teller";
			}
			public struct STATES
			{
				public const string CASH = "cash";
			}
		}
	}

	public class BankLocation
	{
		/// <summary>
		/// Every table entry sets this to one of the Strings.BANKS constants, but the property
		/// accepts any string.
		/// </summary>
		public string BankType { get; set; }
		public Vector3 BankPosition { get; set; }
	}
}
