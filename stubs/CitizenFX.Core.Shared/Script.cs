// Stands in for the script runtime's scripting surface shared by client and server: BaseScript,
// the [EventHandler]/[Tick]/[Command]/[FromSource] attributes, EventHandlerDictionary,
// ExportDictionary, CallbackDelegate, StateBag and Debug.
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Threading.Tasks;
using CitizenFX.Core.StandIn;

namespace CitizenFX.Core
{
    public delegate object CallbackDelegate(params object[] args);

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class EventHandlerAttribute : Attribute
    {
        public EventHandlerAttribute(string name) { Name = name; }
        public string Name { get; }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class TickAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class CommandAttribute : Attribute
    {
        public CommandAttribute(string command, bool restricted = false) { Command = command; Restricted = restricted; }
        public string Command { get; }
        public bool Restricted { get; set; }
    }

    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class FromSourceAttribute : Attribute { }

    public abstract partial class BaseScript
    {
        internal readonly Resource Resource;
        internal readonly List<Func<Task>> Ticks = new List<Func<Task>>();
        internal readonly Dictionary<Func<Task>, Task> RunningTicks = new Dictionary<Func<Task>, Task>();

        protected BaseScript()
        {
            Resource = Runtime.Current;
            Exports = new ExportDictionary(this);
        }

        public EventHandlerDictionary EventHandlers { get; } = new EventHandlerDictionary();
        public ExportDictionary Exports { get; }
        public PlayerList Players => PlayerList.Instance;

        public event Func<Task> Tick
        {
            add { if (value != null) Ticks.Add(value); }
            remove { Ticks.Remove(value); }
        }

        /// <summary>
        /// This waits on the Host's virtual game time, which Settle and "wait" fast-forward. The
        /// script runtime's Delay waits on wall-clock time.
        /// </summary>
        public static Task Delay(int msecs) => Runtime.Instance.Bridge.Delay(msecs);

        /// <summary>A local event: reaches every resource of this side, at once.</summary>
        public static void TriggerEvent(string eventName, params object[] args) =>
            Runtime.Instance.Dispatch(eventName, Wire.Unpack(Wire.Pack(args)), Runtime.LocalSource);
    }

    public sealed class EventHandlerDictionary
    {
        readonly Dictionary<string, EventHandlerEntry> _entries = new Dictionary<string, EventHandlerEntry>();

        public EventHandlerEntry this[string name]
        {
            get
            {
                if (!_entries.TryGetValue(name, out var e)) _entries[name] = e = new EventHandlerEntry(name);
                return e;
            }
            set { _entries[name] = value; }
        }

        public void Add(string name, Delegate handler) => this[name].Add(handler);
        public bool Remove(string name) => _entries.Remove(name);
        public bool ContainsKey(string name) => _entries.ContainsKey(name);
        internal bool TryGet(string name, out EventHandlerEntry e) => _entries.TryGetValue(name, out e);
    }

    public sealed class EventHandlerEntry
    {
        internal readonly List<Delegate> Handlers = new List<Delegate>();
        internal EventHandlerEntry(string name) { Name = name; }
        public string Name { get; }
        public void Add(Delegate d) { if (d != null) Handlers.Add(d); }
        public void Remove(Delegate d) => Handlers.Remove(d);
        public static EventHandlerEntry operator +(EventHandlerEntry e, Delegate d) { e.Add(d); return e; }
        public static EventHandlerEntry operator -(EventHandlerEntry e, Delegate d) { e.Remove(d); return e; }
    }

    public sealed class ExportDictionary
    {
        readonly BaseScript _owner;
        internal ExportDictionary(BaseScript owner) { _owner = owner; }

        /// <summary>Another resource's exports, null when that resource isn't running.</summary>
        public dynamic this[string resourceName] => Runtime.Instance.Exports(resourceName);

        public void Add(string name, Delegate method)
        {
            var res = _owner.Resource ?? Runtime.Current;
            if (res != null) res.Exports[name] = method;
        }
    }

    /// <summary>The exports of one running resource; calls cross the wire like events do.</summary>
    internal sealed class ExportSet : DynamicObject
    {
        readonly Resource _res;
        internal ExportSet(Resource res) { _res = res; }

        object Call(string name, object[] args)
        {
            if (!_res.Exports.TryGetValue(name, out var d))
                throw new InvalidOperationException($"No such export {name} in resource {_res.Name}");
            var result = Runtime.Instance.Run(_res, () => Runtime.Instance.Invoke(d, Wire.Unpack(Wire.Pack(args)), 0), "export " + name);
            return result is Task ? result : Wire.Raw(result);
        }

        CallbackDelegate Fn(string name) => a => Call(name, a);
        public override bool TryGetIndex(GetIndexBinder b, object[] idx, out object result) { result = Fn((string)idx[0]); return true; }
        public override bool TryGetMember(GetMemberBinder b, out object result) { result = Fn(b.Name); return true; }
        public override bool TryInvokeMember(InvokeMemberBinder b, object[] args, out object result) { result = Call(b.Name, args); return true; }
    }

    /// <summary>A state bag: values are stored serialized; replicated ones are seen on every side.</summary>
    public sealed class StateBag
    {
        readonly string _name;
        internal StateBag(string name) { _name = name; }

        public dynamic Get(string key)
        {
            var local = Runtime.Instance.LocalBag(_name);
            if (local.TryGetValue(key, out var json)) return Wire.UnpackOne(json);
            return Runtime.Instance.Bridge.World.Bag(_name).TryGetValue(key, out json) ? Wire.UnpackOne(json) : null;
        }

        public void Set(string key, object value, bool replicated)
        {
            var world = Runtime.Instance.Bridge.World.Bag(_name);
            var local = Runtime.Instance.LocalBag(_name);
            var json = value == null ? null : Wire.PackOne(value);
            if (replicated || Runtime.IsServer)
            {
                local.Remove(key);
                if (json == null) world.Remove(key); else world[key] = json;
            }
            else if (json == null) local.Remove(key);
            else local[key] = json;
        }

        public dynamic this[string key]
        {
            get => Get(key);
            set => Set(key, (object)value, Runtime.IsServer);
        }
    }

    public static class Debug
    {
        public static void WriteLine() => Write("");
        public static void WriteLine(string message) => Write(message);
        public static void WriteLine(object message) => Write(message?.ToString() ?? "");
        public static void WriteLine(string format, params object[] args) =>
            Write(args == null || args.Length == 0 ? format : string.Format(format, args));
        public static void Write(string message)
        {
            if (Runtime.Instance == null) Console.WriteLine(message);
            else Runtime.Instance.Bridge.Print(null, message ?? "");
        }
        public static void Write(string format, params object[] args) => Write(string.Format(format, args));
    }
}
