using System;
using System.Linq;
using CitizenFX.Core;
using Solvario.Fivem.Common.Models;
using Solvario.Fivem.Common.Server.Models;

namespace Solvario.Fivem.Common.Server
{
    /// <summary>
    /// Base of every server script: the callbacks to and from clients and other server scripts,
    /// the players' identifiers, and the resource's HTTP helper.
    /// </summary>
    public abstract class ServerCommonScript : BaseScript
    {
        internal const string CLIENT_CALLBACK_RETURN = "Solvario:Callback:ReturnToClient";
        internal const string SERVER_CALLBACK_RETURN = "Solvario:Callback:ReturnToServer";

        /// <summary>
        /// Callbacks waiting for an answer, by the id sent with the request.
        /// </summary>
        private static readonly CallbackHandlerDictionary _callbacks = new CallbackHandlerDictionary();

        /// <summary>
        /// The HttpHelper script of this resource.
        /// </summary>
        public static HttpHelper _httpHelper;

        protected ServerCommonScript()
        {
            if (this is HttpHelper httpHelper)
            {
                _httpHelper = httpHelper;
            }

            EventHandlers[SERVER_CALLBACK_RETURN] += new Action<string, object>((id, value) => _ = _callbacks.Complete(id, value));
        }

        /// <summary>
        /// Raises name on the server with a new callback id and the args; the answer given with
        /// ReturnServerCallback is passed once to callback.
        /// </summary>
        public static void TriggerServerCallback(string name, Delegate callback, params object[] args)
        {
            TriggerEvent(name, AddCallback(callback), args.ToList());
        }

        /// <summary>
        /// Sends name to the player's client with a new callback id and the args; the client's
        /// answer is passed once to callback.
        /// </summary>
        public static void TriggerClientCallback(Player player, string name, Delegate callback, params object[] args)
        {
            player.TriggerEvent(name, AddCallback(callback), args.ToList());
        }

        /// <summary>
        /// Answers a callback that the player's client sent.
        /// </summary>
        public static void ReturnClientCallback(Player player, string id, object value)
        {
            player.TriggerEvent(CLIENT_CALLBACK_RETURN, id, value);
        }

        /// <summary>
        /// Answers a callback that a server script sent.
        /// </summary>
        public static void ReturnServerCallback(string id, object value)
        {
            TriggerEvent(SERVER_CALLBACK_RETURN, id, value);
        }

        public static string GetSteamId(Player player)
        {
            return player.GetSteamId(false);
        }

        public static string GetDiscordId(Player player)
        {
            return player.GetDiscordId(false);
        }

        private static string AddCallback(Delegate callback)
        {
            string id = Guid.NewGuid().ToString();
            _callbacks[id] += callback;
            return id;
        }
    }

    public static class PlayerExtensions
    {
        /// <summary>
        /// The player's steam identifier, as "steam:hex" with the prefix, else the hex alone.
        /// </summary>
        public static string GetSteamId(this Player player, bool withPrefix)
        {
            return GetIdentifier(player, "steam", withPrefix);
        }

        /// <summary>
        /// The player's discord identifier, as "discord:id" with the prefix, else the id alone.
        /// </summary>
        public static string GetDiscordId(this Player player, bool withPrefix)
        {
            return GetIdentifier(player, "discord", withPrefix);
        }

        private static string GetIdentifier(Player player, string type, bool withPrefix)
        {
            string identifier = player.Identifiers[type];
            return identifier == null || !withPrefix ? identifier : $"{type}:{identifier}";
        }
    }
}
