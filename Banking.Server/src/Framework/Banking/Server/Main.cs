/*
 * Runs the server side of the economy: the /givecash and /pay chat commands both parse their
 * arguments and call GiveCash. A one-minute tick drives SalaryUpdate, which uses _paycheckDict to
 * send each eligible player the client salary event roughly every 7.5 minutes, and playerDropped
 * clears that player's entry. GiveCash checks the request, then asks for the sender's characters
 * through a server callback and moves cash only inside that callback.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CitizenFX.Core;
using Solvario.Fivem.Common.Server;
using Solvario.Fivem.Framework.Common;
using Solvario.Fivem.Framework.Models;

namespace Framework.Banking.Server
{
    public class Main : ServerCommonScript
    {
        /// <summary>
        /// Keyed by player handle; the value is the UTC time of the player's last paycheck, or of
        /// the first tick that saw them.
        /// </summary>
        private readonly ConcurrentDictionary<string, DateTime> _paycheckDict = new ConcurrentDictionary<string, DateTime>();

        [Command("givecash")]
        internal void OnGiveCashCommand([FromSource] Player player, string[] args)
        {
            // A missing argument or a non-numeric value makes int.Parse or double.Parse throw, and
            // the catch turns that into the usage message. Any exception thrown synchronously
            // inside GiveCash also ends up here.
            try
            {
                var recipientId = int.Parse(args[0]);
                var amount = double.Parse(args[1]);
                GiveCash(player, recipientId, amount);
            }
            catch
            {
                SendMessage(player, "Usage: /givecash [player id] [amount]");
            }
        }
        
        [Command("pay")]
        internal void OnPayCommand([FromSource] Player player, string[] args)
        {
            try
            {
                var recipientId = int.Parse(args[0]);
                var amount = double.Parse(args[1]);
                GiveCash(player, recipientId, amount);
            }
            catch
            {
                SendMessage(player, "Usage: /pay [player id] [amount]");
            }
        }

        [Tick]
        internal async Task SalaryTick()
        {
            if (Players.Count() > 0) {
                SalaryUpdate();
            }
            // Salary eligibility is checked once a minute. With a stamp at t=0, the ticks at 1 to
            // 7 minutes fail the 7.5-minute test, so the first pay comes at the 8-minute tick.
            await Delay(60000);
        }

        [EventHandler("playerDropped")]
        internal void OnPlayerDropped([FromSource] Player player)
        {
            _paycheckDict.TryRemove(player.Handle, out DateTime _);
        }
        
        internal void SalaryUpdate()
        {
            foreach(Player p in Players.ToList())
            {
                // Players with no ped, or whose ped is still at the origin, are skipped and get no
                // timestamp.
                if(p == null || p.Character == null || p.Character.Position == Vector3.Zero) { continue; }
                if(p.State.Get("DepartmentId") == null) { continue; }
                // The first sighting only starts the clock, so nobody is paid on the tick they are
                // first seen.
                if (!_paycheckDict.ContainsKey(p.Handle))
                {
                    _paycheckDict.TryAdd(p.Handle, DateTime.UtcNow);
                }
                else
                {
                    DateTime paycheckDate = _paycheckDict[p.Handle];
                    if(DateTime.UtcNow > paycheckDate.AddMinutes(7.5))
                    {
                        _paycheckDict[p.Handle] = DateTime.UtcNow;
                        p.TriggerEvent(FrameworkConstants.CLIENT_GIVE_SALARY);
                    }
                }
            }
        }

        internal void GiveCash(Player player, int recipientId, double amount)
        {
            var recipient = Players[recipientId];
            string playerName = player.State.Get("CharacterName");
            string recipientName = recipient?.State.Get("CharacterName");
            
            // Comparing the sender's handle string with the parsed id rejects giving cash to
            // yourself.
            if(recipient is null || recipient.Name is null || playerName is null || recipientName is null || player.Handle == recipientId.ToString())
            {
                SendMessage(player, "Please enter a valid player id and ensure both you and the recipient have selected characters through the Framework");
                return;
            }

            // Sender and recipient must be within 5 units of each other.
            if (recipient.Character.Position.DistanceTo(player.Character.Position) > 5f)
            {
                SendMessage(player, "You must be close to the recipient to give them cash");
                return;
            }

            // The NaN check is needed because NaN <= 0 is false and would pass the first test.
            if (amount <= 0 || double.IsNaN(amount))
            {
                SendMessage(player, "You must enter a valid amount to send");
                return;
            }

            // A missing CharacterId becomes 0.
            int playerCharacterId = player.State.Get("CharacterId") ?? 0;
            int recipientCharacterId = recipient.State.Get("CharacterId") ?? 0;
            var action = new Action<string>(charactersJson =>
            {
                // The cash is the API's, of the character played, if it is one of the player's own.
                double characterCash = charactersJson.Parse<List<Character>>()?.FirstOrDefault(c => c.CharacterId == playerCharacterId)?.CashOnHand ?? 0;
                if (characterCash < amount)
                {
                    SendMessage(player, "You do not have enough cash to do this");
                    return;
                }
                
                // The sender is debited and the recipient credited through two separate events,
                // after the balance check against the freshly fetched character list.
                TriggerEvent(FrameworkConstants.SERVER_UPDATE_CHARACTER_CASH, playerCharacterId, -amount);
                TriggerEvent(FrameworkConstants.SERVER_UPDATE_CHARACTER_CASH, recipientCharacterId, amount);
                SendMessage(player, $"You have given ${amount} to {recipientName}");
                SendMessage(recipient, $"You have been given ${amount} by {playerName}");
                
            });
            TriggerServerCallback(FrameworkConstants.SERVER_CB_GET_PLAYER_CHARACTERS, action, player.Handle);
        }

        internal void SendMessage(Player player, string message)
        {
            player.TriggerEvent("chat:addMessage", new
            {
                multiline = true,
                args = new[] { "[^3Economy^7]: " + message }
            });
        }
    }
}
