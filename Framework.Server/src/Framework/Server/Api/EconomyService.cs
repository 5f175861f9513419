/*
 * Wraps the economy endpoints of the backend API as static async calls. Each call sends one
 * request through ApiClient.PerformAsync and, where a reply is expected, parses its text with
 * Json.Parse. No state is kept between calls, so they can be made in any order. Every method
 * catches all exceptions: the readers and writers return null and the delete returns quietly, so a
 * caller sees a failure only as null, or not at all.
 */
using Solvario.Fivem.Framework.Common;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using CitizenFX.Core;
using Solvario.Fivem.Common;
using Solvario.Fivem.Framework.Server.Api;
using System.Threading.Tasks;
using static CitizenFX.Core.Native.API;
using CitizenFX.Core.Native;
using Solvario.Fivem.Framework.Models;
using Solvario.Fivem.Common.Server.Models;
using Solvario.Fivem.Common.Server;

namespace Solvario.Fivem.Framework.Server.Api
{
    public static class EconomyService
    {
        public static async Task<ICollection<BankAccount>> GetBankAccountsForCharacter(int characterId)
        {
            try
            {
                // The character id is appended to the path as a plain integer.
                string text = await ApiClient.PerformAsync("economy/getCharactersAccounts/" + characterId, "GET");
                return Json.Parse<ICollection<BankAccount>>(text);
            }
            catch
            {
                // A network error and a reply that fails to parse both end here as null.
                return null;
            }
        }

        public static async Task<BankAccount> CreateBankAccount(string json)
        {
            try
            {
                // The json text goes to the API as the request body, just as the caller passed it.
                string text = await ApiClient.PerformAsync("economy/account/create", "POST", json);
                return Json.Parse<BankAccount>(text);
            }
            catch
            {
                return null;
            }
        }

        public static async Task<BankAccount> UpdateBankAccount(int accountId, string json)
        {
            try
            {
                string text = await ApiClient.PerformAsync($"economy/account/update/{accountId}", "PUT", json);
                return Json.Parse<BankAccount>(text);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// The reply is ignored and any exception is swallowed, so the caller cannot learn whether
        /// the account was removed.
        /// </summary>
        public static async Task DeleteBankAccount(int accountId)
        {
            try
            {
                await ApiClient.PerformAsync($"economy/account/delete/{accountId}", "DELETE");
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns the number the API replies with, or null on failure; a negative modifier such as
        /// -25.5 goes into the path as "-25.5".
        /// </summary>
        public static async Task<double?> ModifyAccountBalance(int accountId, double modifier)
        {
            try
            {
                // The modifier and the reply are read and written with the invariant culture, so a
                // decimal point stays a point whatever the server's culture.
                return double.Parse(await ApiClient.PerformAsync($"economy/account/modifyBalance/{accountId}/{modifier.ToString(CultureInfo.InvariantCulture)}", "PUT"), CultureInfo.InvariantCulture);
            }
            catch
            {
                // A reply that is not a number, such as an empty string, throws in double.Parse
                // and comes back here as null.
                return null;
            }
        }

        /// <summary>
        /// The modifier goes into the path, and the reply is read, with the invariant culture.
        /// </summary>
        public static async Task<double?> UpdateCharacterCash(int characterId, double modifier)
        {
            try
            {
                string text = await ApiClient.PerformAsync($"economy/cash/update/{characterId}/{modifier.ToString(CultureInfo.InvariantCulture)}", "PUT");
                return double.Parse(text, CultureInfo.InvariantCulture);
            }
            catch
            {
                // As with the balance call, null covers both a failed request and a reply that is
                // not a number.
                return null;
            }
        }
    }
}
