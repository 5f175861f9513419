/*
 * Polls for the current area of patrol through TriggerServerCallback on each tick. When the reply
 * is new, it caches it, announces it in chat to all clients, sends it to them, raises a local
 * AreaOfPatrol event and stores it as a server info convar. The aop command and the UpdateClient
 * event read only that cached value.
 */
using Solvario.Fivem.Common.Server;
using System.Collections.Generic;
using System.Threading.Tasks;
using CitizenFX.Core;
using static CitizenFX.Core.Native.API;

namespace Solvario.Fivem.Aop.Server
{
    public class Main : ServerCommonScript
    {
        private string _currentAOP;

        public Main()
        {
            // Starts the convar empty, so it shows nothing until the first change arrives.
            SetConvarServerInfo("AreaOfPatrol", string.Empty);
        }

        [Tick]
        internal async Task UpdateAOP()
        {
            System.Action<string> updateAOPAction = new System.Action<string>((aop) =>
            {
                // Blank or unchanged replies leave the cache as is and send nothing.
                if (string.IsNullOrWhiteSpace(aop) || aop == _currentAOP)
                {
                    // No diff
                    return;
                }

                _currentAOP = aop;
                TriggerClientEvent("PD:Client:Framework:sendFrameworkMessageTemplate", 1, $"Area of patrol has been set to: ^3{_currentAOP}^7");
                TriggerClientEvent("PD:Client:Framework:SendAop", _currentAOP);
                TriggerEvent("AreaOfPatrol", _currentAOP);
                SetConvarServerInfo("AreaOfPatrol", _currentAOP);
            });
            
            TriggerServerCallback("PD:Server:CB:GetCurrentAop", updateAOPAction);

            // The ten second wait ends the tick, so it sets the polling interval.
            await Delay(10000);
        }

        [Command("aop")]
        internal void OnAOPCommand(int src, List<dynamic> args, string raw)
        {
            var player = Players[src];
            if (_currentAOP != null)
            {
                player.TriggerEvent("chat:addMessage", new
                {
                    args = new[] { $"[^1AOP^7] Current area of patrol set to: ^3" + _currentAOP.Replace("\"", "") + "^7." }
                });
            }
            else
            {
                player.TriggerEvent("chat:addMessage", new
                {
                    args = new[] { $"[^1AOP^7] Unable to retrieve the current area of patrol." }
                });
            }
        }

        [EventHandler("PD:Server:Aop:UpdateClient")]
        internal void OnAopUpdateRequest([FromSource] Player p)
        {
            // Sends null if no area has been set yet.
            BaseScript.TriggerClientEvent(p, "PD:Client:Framework:SendAop", _currentAOP);
        }
    }
}
