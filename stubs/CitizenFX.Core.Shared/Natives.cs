// Stands in for the natives both sides have (CitizenFX.Core.Native.API): hashes, resource name and files,
// convars, resource key-value store, commands, game timer.
using System;
using System.IO;
using CitizenFX.Core.StandIn;
using StandIn.Contract;

namespace CitizenFX.Core.Native
{
    public static partial class API
    {
        static IHostBridge Host => Runtime.Instance.Bridge;

        public static int GetHashKey(string name) => WorldState.Hash(name);
        public static string GetCurrentResourceName() => Runtime.Current?.Name ?? "";
        public static int GetGameTimer() => Host.GameTime;

        /// <summary>A file of the named resource's folder, or null.</summary>
        public static string LoadResourceFile(string resourceName, string fileName)
        {
            var folder = Runtime.Instance.ResourceFolder(resourceName);
            if (folder == null || fileName == null) return null;
            var path = Path.Combine(Host.RepoRoot, folder, fileName.TrimStart('/', '\\'));
            return File.Exists(path) ? File.ReadAllText(path) : null;
        }

        public static string GetConvar(string name, string defaultValue) => Host.GetConvar(name) ?? defaultValue;

        public static string GetResourceKvpString(string key) => Host.GetKvp(GetCurrentResourceName(), key);
        public static void SetResourceKvp(string key, string value) => Host.SetKvp(GetCurrentResourceName(), key, value);

        /// <summary>Handler: (int source, List&lt;object&gt; args, string raw) or any shape [Command] accepts.</summary>
        public static void RegisterCommand(string commandName, Delegate handler, bool restricted) => Runtime.Instance.AddCommand(commandName, handler);
    }
}
