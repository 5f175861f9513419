using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;
using CitizenFX.Core;
using Solvario.Fivem.Common.Server;
using Solvario.Fivem.Framework.Common;

namespace Framework.Banking.Server
{
    public class Main : ServerCommonScript
    {
        private readonly ConcurrentDictionary<string, DateTime> _paycheckDict = new ConcurrentDictionary<string, DateTime>();

        [Command("givecash")]
        internal void OnGiveCashCommand([FromSource] Player player, string[] args)
        {
            try
            {
                var reciepit = int.Parse(args[0]);
                var amount = double.Parse(args[1]);
                GiveCash(player, reciepit, amount);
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
                var reciepitent = int.Parse(args[0]);
                var amount = double.Parse(args[1]);
                GiveCash(player, reciepitent, amount);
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
                if(p == null || p.Character == null || p.Character.Position == Vector3.Zero) { continue; }
                if(p.State.Get("DepartmentId") == null) { continue; }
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
            
            if(recipient is null || recipient.Name is null || playerName is null || recipientName is null || player.Handle == recipientId.ToString())
            {
                SendMessage(player, "Please enter a valid player id and ensure both you and the recipient have selected characters through the Framework");
                return;
            }

            if (recipient.Character.Position.DistanceTo(player.Character.Position) > 5f)
            {
                SendMessage(player, "You must be close to the recipient to give them cash");
                return;
            }

            if (amount <= 0)
            {
                SendMessage(player, "You must enter a valid amount to send");
                return;
            }

            var action = new Action<double>(characterCash =>
            {
                if (characterCash < amount)
                {
                    SendMessage(player, "You do not have enough cash to do this");
                    return;
                }
                
                player.TriggerEvent(FrameworkConstants.CLIENT_MODIFY_CASH, -amount);
                recipient.TriggerEvent(FrameworkConstants.CLIENT_MODIFY_CASH, amount);
                SendMessage(player, $"You have given ${amount} to {recipientName}");
                SendMessage(recipient, $"You have been given ${amount} by {playerName}");
                
            });
            TriggerClientCallback(player, FrameworkConstants.CLIENT_CB_GET_RETURN_CASH, action);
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
