// Stand-in plumbing, not part of any game API: what the Host (the stand-in server process and game
// clients) and each stand-in script runtime (one per game client, one for the server, each in its own
// AssemblyLoadContext) say to each other. Loaded once, so every load context sees the same types.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace StandIn.Contract
{
    /// <summary>What the Host offers a runtime. All calls are made on the one script thread.</summary>
    public interface IHostBridge
    {
        string Owner { get; }                 // "server", "p1", "p2", ...
        int PlayerId { get; }                 // 0 for the server
        string RepoRoot { get; }
        WorldState World { get; }
        int GameTime { get; }                 // virtual milliseconds
        Task Delay(int ms);
        void Post(Action action);             // runs later on the script thread
        void Print(string channel, string text);
        void SendToServer(string name, string argsJson);             // client -> server event
        void SendToClient(int playerId, string name, string argsJson); // server -> client event (-1: all)
        string GetConvar(string name);        // null when unset
        void SetServerInfo(string name, string value);
        void Http(string url, string method, string body, IDictionary<string, string> headers,
            Action<int, string, IDictionary<string, string>, string> done);
        string GetKvp(string resource, string key);
        void SetKvp(string resource, string key, string value);       // null deletes
        void Quit(string reason);
    }

    /// <summary>What a runtime offers the Host.</summary>
    public interface IRuntime
    {
        void StartResource(string name, string folder, Assembly assembly);
        void StopResource(string name);
        bool HasResource(string name);
        void NetworkEvent(string name, string argsJson, int source);
        void LocalEvent(string name, string argsJson, int source);
        bool Command(int source, string raw);
        void Nui(string resource, string name, string bodyJson);
        string Input(string op, string arg); // client: "press", "menu", "hud", "pause"; null = done
        void Frame();
        void EndFrame();
    }

    /// <summary>Who runs the current script code; flows with async calls.</summary>
    public static class Ambient
    {
        public static readonly AsyncLocal<string> Owner = new AsyncLocal<string>();

        /// <summary>An exception's first line and its first few frames outside the framework.</summary>
        public static string Trace(Exception e)
        {
            var lines = e.ToString().Replace("\r", "").Split('\n');
            return string.Join("\n", lines.Take(1).Concat(lines.Skip(1).Where(l => !l.TrimStart().StartsWith("at System.") && !l.TrimStart().StartsWith("---")).Take(4)));
        }
    }

    /// <summary>The shared world: entities, players, state bags. Plain data.</summary>
    public sealed class WorldState
    {
        public readonly Dictionary<int, EntityData> Entities = new Dictionary<int, EntityData>();
        public readonly List<PlayerData> Players = new List<PlayerData>();
        /// <summary>bag name ("player:1", "entity:101") -> key -> value as JSON.</summary>
        public readonly Dictionary<string, Dictionary<string, string>> Bags = new Dictionary<string, Dictionary<string, string>>();
        public readonly Dictionary<string, int> DecorTypes = new Dictionary<string, int>();
        private int _next = 100;

        public EntityData Add(int kind, string model, float x, float y, float z, float heading = 0)
        {
            var e = new EntityData { Handle = _next++, Kind = kind, ModelName = model, Model = Hash(model), X = x, Y = y, Z = z, Heading = heading };
            Entities[e.Handle] = e;
            return e;
        }

        public EntityData Get(int handle) => Entities.TryGetValue(handle, out var e) ? e : null;
        public PlayerData Player(int serverId) => Players.Find(p => p.ServerId == serverId);

        public Dictionary<string, string> Bag(string name)
        {
            if (!Bags.TryGetValue(name, out var bag)) Bags[name] = bag = new Dictionary<string, string>();
            return bag;
        }

        /// <summary>The game's name hash (one-at-a-time, lower case).</summary>
        public static int Hash(string s)
        {
            if (s == null) return 0;
            uint h = 0;
            foreach (char c in s.ToLowerInvariant())
            {
                h += c; h += h << 10; h ^= h >> 6;
            }
            h += h << 3; h ^= h >> 11; h += h << 15;
            return unchecked((int)h);
        }
    }

    public static class EntityKind { public const int Ped = 1, Vehicle = 2, Object = 3; }

    public sealed class EntityData
    {
        public int Handle, Kind, Model;
        public string ModelName;
        public float X, Y, Z, Heading;
        public bool Frozen, Visible = true, Collision = true;
        public bool Indoors;                  // placed by a script (an interior), until the Host moves it
        public int Vehicle;                   // ped: the vehicle it sits in
        public string Plate;                  // vehicle
        public int Class, Colour;             // vehicle
        public int AttachedTo;
        public readonly Dictionary<string, object> Decors = new Dictionary<string, object>();
    }

    public sealed class PlayerData
    {
        public int ServerId;
        public string Name;
        public string[] Identifiers = new string[0];
        public int Ped;
    }
}
