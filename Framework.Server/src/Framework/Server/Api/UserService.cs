/*
 * Looks up a user by Steam and Discord identifiers with one GET request. It returns the parsed
 * User, or null when the reply is blank or anything throws.
 */
using Solvario.Fivem.Framework.Common;
using Newtonsoft.Json;
using System;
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
    public static class UserService
    {
        public static async Task<User> GetUserByIdentifiers(string steam, string discord)
        {
            try
            {
                // Both identifiers are appended to the query string as given, with no escaping, so
                // they must already be fit for a URL.
                string text = await ApiClient.PerformAsync("users/getWhitelistStateByIdentifier?steam=" + steam + "&discord=" + discord, "GET");
                if (!string.IsNullOrWhiteSpace(text))
                {
                    return Json.Parse<User>(text);
                }
            }
            catch
            {
            }
            return null;
        }
    }
}
