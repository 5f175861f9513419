/*
 * Calls the patrol and area-of-patrol endpoints through ApiClient.PerformAsync. The area lookup
 * always yields a name: it falls back to "Statewide" on a blank reply, a null parse, a null Name
 * or any exception. The three log calls send GET requests and swallow every failure, so a failed
 * start, event or end is never reported to the caller.
 */
using Newtonsoft.Json;
using Solvario.Fivem.Common;
using Solvario.Fivem.Common.Server.Models;
using Solvario.Fivem.Framework.Models;
using System;
using System.Threading.Tasks;

namespace Solvario.Fivem.Framework.Server.Api
{
    public static class PatrolService
    {
        public static async Task<string> GetAopForServer(string serviceName)
        {
            try
            {
                string text = await ApiClient.PerformAsync("servers/aop/" + serviceName, "GET");
                if (!string.IsNullOrWhiteSpace(text))
                {
                    AreaOfPatrol areaOfPatrol = Json.Parse<AreaOfPatrol>(text);
                    if (areaOfPatrol != null)
                    {
                        // Example: a reply that parses but has a null Name still returns
                        // "Statewide", never null.
                        return areaOfPatrol.Name ?? "Statewide";
                    }
                    return "Statewide";
                }
                return "Statewide";
            }
            catch
            {
                return "Statewide";
            }
        }

        /// <summary>
        /// The server state changes through a GET request, and the reply text is never read.
        /// </summary>
        public static async Task AddPatrolLogEvent(int userId, int characterId, string serviceName)
        {
            try
            {
                await ApiClient.PerformAsync($"cad/patrol/logs/addEvent/{userId}/{characterId}/{serviceName}", "GET");
            }
            catch
            {
            }
        }

        /// <summary>
        /// Unlike the event call, the start and end paths carry only the user id and the service
        /// name, with no character id.
        /// </summary>
        public static async Task StartPatrolLog(int userId, string serviceName)
        {
            try
            {
                await ApiClient.PerformAsync($"cad/patrol/logs/start/{userId}/{serviceName}", "GET");
            }
            catch
            {
            }
        }

        public static async Task EndPatrolLog(int userId, string serviceName)
        {
            try
            {
                // The service name goes into the path as given, without escaping.
                await ApiClient.PerformAsync($"cad/patrol/logs/end/{userId}/{serviceName}", "GET");
            }
            catch
            {
            }
        }
    }
}
