using System;
using System.Linq;
using CitizenFX.Core;
using Solvario.Fivem.Common.Models;

namespace Solvario.Fivem.Common.Client
{
    /// <summary>
    /// Base of every client script: the local player, and the callbacks to and from the server.
    /// </summary>
    public abstract class ClientCommonScript : BaseScript
    {
        internal const string CLIENT_CALLBACK_RETURN = "Solvario:Callback:ReturnToClient";
        internal const string SERVER_CALLBACK_RETURN = "Solvario:Callback:ReturnToServer";

        /// <summary>
        /// Callbacks waiting for the server's answer, by the id sent with the request.
        /// </summary>
        private static readonly CallbackHandlerDictionary _callbacks = new CallbackHandlerDictionary();

        public static Ped ClientPed => Game.PlayerPed;

        public static Player ClientPlayer => Game.Player;

        public static Vehicle ClientCurrentVehicle => Game.PlayerPed.CurrentVehicle;

        protected ClientCommonScript()
        {
            EventHandlers[CLIENT_CALLBACK_RETURN] += new Action<string, object>((id, value) => _ = _callbacks.Complete(id, value));
        }

        /// <summary>
        /// Sends name to the server with a new callback id and the args; the server's answer is
        /// given once to callback.
        /// </summary>
        public void TriggerServerCallback(string name, Delegate callback, params object[] args)
        {
            string id = Guid.NewGuid().ToString();
            _callbacks[id] += callback;
            TriggerServerEvent(name, id, args.ToList());
        }

        /// <summary>
        /// Answers a callback that the server sent to this client.
        /// </summary>
        public static void ReturnServerCallback(string id, object value)
        {
            TriggerServerEvent(SERVER_CALLBACK_RETURN, id, value);
        }
    }
}
