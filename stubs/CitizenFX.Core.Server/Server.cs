// Stands in for the game server's script runtime: Player (Handle is the server id as a string),
// PlayerList, identifiers, TriggerClientEvent, and the server-only natives (real HTTP requests answered
// with __cfx_internal:httpResponse in the calling resource, convars, server info).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using CitizenFX.Core.Native;
using CitizenFX.Core.StandIn;
using Newtonsoft.Json.Linq;
using StandIn.Contract;

namespace CitizenFX.Core
{
    public abstract partial class BaseScript
    {
        public static void TriggerClientEvent(string eventName, params object[] args) =>
            Runtime.Instance.Bridge.SendToClient(-1, eventName, Wire.Pack(args));
        public static void TriggerClientEvent(Player player, string eventName, params object[] args) => player.TriggerEvent(eventName, args);
    }

    public sealed class Player : IEquatable<Player>
    {
        readonly int _id;
        internal Player(int id) { _id = id; }
        internal PlayerData Data => Runtime.Instance.Bridge.World.Player(_id);

        public string Handle => _id.ToString();
        public string Name => Data?.Name;
        public IdentifierCollection Identifiers => new IdentifierCollection(Data?.Identifiers ?? new string[0]);
        public Ped Character => Data is PlayerData d && d.Ped != 0 ? new Ped(d.Ped) : null;
        public StateBag State => new StateBag("player:" + _id);
        /// <summary>
        /// EndPoint, Ping and LastMsg are fixed values here, a loopback address string and two
        /// zeros for every player, whereas the real server reports each client's actual endpoint,
        /// measured ping and time since its last message.
        /// </summary>
        public string EndPoint => "127.0.0.1";
        public int Ping => 0;
        public int LastMsg => 0;

        public void TriggerEvent(string eventName, params object[] args) =>
            Runtime.Instance.Bridge.SendToClient(_id, eventName, Wire.Pack(args));
        /// <summary>
        /// bytesPerSecond is ignored, and the event is sent at once as an ordinary client event,
        /// unlike the real latent event, which is sent in pieces at that rate.
        /// </summary>
        public void TriggerLatentEvent(string eventName, int bytesPerSecond, params object[] args) => TriggerEvent(eventName, args);

        public bool Equals(Player o) => !(o is null) && o._id == _id;
        public override bool Equals(object o) => o is Player p && Equals(p);
        public override int GetHashCode() => _id;
        public static bool operator ==(Player a, Player b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(Player a, Player b) => !(a == b);
    }

    public sealed class PlayerList : IEnumerable<Player>
    {
        internal static readonly PlayerList Instance = new PlayerList();
        /// <summary>The player with that server id, or null.</summary>
        public Player this[int netId] => Runtime.Instance.Bridge.World.Player(netId) != null ? new Player(netId) : null;
        public Player this[string netId] => int.TryParse(netId, out var id) ? this[id] : null;
        public IEnumerator<Player> GetEnumerator() =>
            Runtime.Instance.Bridge.World.Players.Select(p => new Player(p.ServerId)).ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>A player's identifiers ("steam:110000100000001"); the indexer gives the part after the type.</summary>
    public sealed class IdentifierCollection : IEnumerable<string>
    {
        readonly string[] _ids;
        internal IdentifierCollection(string[] ids) { _ids = ids; }
        public string this[string type] =>
            _ids.FirstOrDefault(i => i.StartsWith(type + ":", StringComparison.OrdinalIgnoreCase))?.Substring(type.Length + 1);
        public IEnumerator<string> GetEnumerator() => ((IEnumerable<string>)_ids).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace CitizenFX.Core.StandIn
{
    public sealed partial class Runtime
    {
        internal static bool IsServer => true;
        int _httpToken;

        void Init() { }
        void FrameSide() { }
        public void EndFrame() { }
        void Stopped(Resource res) { }
        public void Nui(string resource, string name, string bodyJson) { }
        public string Input(string op, string arg) => "the server has no input";

        object SourceArg(Type t, int source)
        {
            if (t == typeof(Player)) return source > 0 ? PlayerList.Instance[source] : null;
            if (t == typeof(string)) return source.ToString();
            return Wire.Convert(source, t);
        }

        internal int Http(string requestJson)
        {
            var req = (JObject)Wire.Parse(requestJson);
            var headers = new Dictionary<string, string>();
            if (req["headers"] is JObject h) foreach (var p in h.Properties()) headers[p.Name] = (string)p.Value;
            var token = ++_httpToken;
            var res = Current;
            Bridge.Http((string)req["url"], (string)req["method"] ?? "GET", (string)req["data"], headers, (status, body, hdrs, error) =>
            {
                var he = new ExpandoObject();
                foreach (var kv in hdrs ?? new Dictionary<string, string>()) ((IDictionary<string, object>)he)[kv.Key] = kv.Value;
                Dispatch("__cfx_internal:httpResponse", new List<object> { token, status, body, he, error }, LocalSource, res);
            });
            return token;
        }
    }
}

namespace CitizenFX.Core.Native
{
    public static partial class API
    {
        /// <summary>Performs the request for real, read as requestDataLength bytes of UTF-8 as the runtime reads it; the answer comes as __cfx_internal:httpResponse.</summary>
        public static int PerformHttpRequestInternal(string requestData, int requestDataLength) =>
            Runtime.Instance.Http(System.Text.Encoding.UTF8.GetString(System.Text.Encoding.UTF8.GetBytes(requestData), 0, Math.Min(requestDataLength, System.Text.Encoding.UTF8.GetByteCount(requestData))));
        public static void SetConvarServerInfo(string name, string value) => Host.SetServerInfo(name, value);
        public static string GetPlayerName(string playerSrc) => PlayerList.Instance[playerSrc]?.Name;
        public static int GetPlayerPed(string playerSrc) => PlayerList.Instance[playerSrc]?.Character?.Handle ?? 0;
        public static Vector3 GetEntityCoords(int entity) => Entity.FromHandle(entity)?.Position ?? Vector3.Zero;
        public static bool DoesEntityExist(int entity) => Host.World.Get(entity) != null;
    }
}
