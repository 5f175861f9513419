// Stand-in plumbing of the script runtime (not a game API): one instance per load context (the server,
// or one game client). It starts resources (creates every BaseScript of a resource's assembly and binds
// its [EventHandler], [Tick] and [Command] methods), dispatches events, runs ticks and commands, and keeps
// exports and function references. All of it runs on the Host's one script thread.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using StandIn.Contract;

namespace CitizenFX.Core.StandIn
{
    internal sealed class Resource
    {
        public string Name, Folder;
        public Assembly Assembly;
        public bool Running = true;
        public readonly List<BaseScript> Scripts = new List<BaseScript>();
        public readonly Dictionary<string, Delegate> Exports = new Dictionary<string, Delegate>();
        public readonly HashSet<string> NuiCallbacks = new HashSet<string>();
    }

    public sealed partial class Runtime : IRuntime
    {
        internal static Runtime Instance;
        internal readonly IHostBridge Bridge;
        internal readonly List<Resource> Resources = new List<Resource>();
        readonly Dictionary<string, (Resource Res, Delegate Fn)> _commands = new Dictionary<string, (Resource, Delegate)>(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<int, (Resource Res, Delegate Fn)> _refs = new Dictionary<int, (Resource, Delegate)>();
        readonly Dictionary<string, Dictionary<string, string>> _localBags = new Dictionary<string, Dictionary<string, string>>();
        readonly HashSet<string> _errorsSeen = new HashSet<string>();
        static readonly AsyncLocal<Resource> _current = new AsyncLocal<Resource>();
        int _nextRef;

        public Runtime(IHostBridge bridge)
        {
            Bridge = bridge;
            Instance = this;
            Init();
        }

        internal static Resource Current => _current.Value;
        internal static int LocalSource => -1;
        internal Dictionary<string, string> LocalBag(string name)
        {
            if (!_localBags.TryGetValue(name, out var b)) _localBags[name] = b = new Dictionary<string, string>();
            return b;
        }
        internal Resource Find(string name) => Resources.Find(r => r.Running && r.Name == name);
        public bool HasResource(string name) => Find(name) != null;
        internal object Exports(string name) => Find(name) is Resource r ? new ExportSet(r) : null;

        /// <summary>Runs script code as the given resource; errors are printed, not thrown.</summary>
        internal object Run(Resource res, Func<object> f, string what)
        {
            var prev = _current.Value;
            var prevOwner = Ambient.Owner.Value;
            _current.Value = res;
            Ambient.Owner.Value = Bridge.Owner;
            try
            {
                var result = f();
                if (result is Task t) Observe(t, what);
                return result;
            }
            catch (Exception e) { Error(what, e); return null; }
            finally { _current.Value = prev; Ambient.Owner.Value = prevOwner; }
        }

        void Observe(Task t, string what)
        {
            if (t.IsCompleted) { if (t.IsFaulted) Error(what, t.Exception); }
            else t.ContinueWith(x => Error(what, x.Exception), TaskContinuationOptions.OnlyOnFaulted | TaskContinuationOptions.ExecuteSynchronously);
        }

        internal void Error(string what, Exception e)
        {
            while ((e is TargetInvocationException || e is AggregateException) && e.InnerException != null) e = e.InnerException;
            var text = Ambient.Trace(e);
            // Only the first occurrence of an error is printed, keyed on the failing place plus
            // the first two lines of its trace; later identical ones are dropped silently, whereas
            // the real runtime prints every error it catches.
            if (_errorsSeen.Add(what + "|" + string.Join("|", text.Split('\n').Take(2))))
                Bridge.Print(null, $"error in {what}: " + text);
        }

        public void StartResource(string name, string folder, Assembly asm)
        {
            var res = new Resource { Name = name, Folder = folder, Assembly = asm };
            Resources.Add(res);
            Type[] types;
            try { types = asm.GetTypes(); }
            catch (ReflectionTypeLoadException e)
            {
                types = e.Types.Where(t => t != null).ToArray();
                foreach (var le in e.LoaderExceptions.Take(3)) Error("loading " + name, le);
            }
            foreach (var t in types.Where(t => typeof(BaseScript).IsAssignableFrom(t) && !t.IsAbstract && !t.ContainsGenericParameters
                && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null))
            {
                if (Run(res, () => Activator.CreateInstance(t, true), $"creating {t.FullName}") is BaseScript s) Attach(res, s);
            }
            Bridge.Print("", $"started resource {name}");
            Dispatch(IsServer ? "onResourceStart" : "onClientResourceStart", new List<object> { name }, LocalSource);
        }

        /// <summary>Binds a script's attributed methods.</summary>
        internal void Attach(Resource res, BaseScript s)
        {
            res.Scripts.Add(s);
            var seen = new HashSet<MethodInfo>();
            for (var ty = s.GetType(); ty != null && ty != typeof(BaseScript); ty = ty.BaseType)
                foreach (var m in ty.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!seen.Add(m.GetBaseDefinition())) continue;
                    try
                    {
                        foreach (var a in m.GetCustomAttributes<EventHandlerAttribute>()) s.EventHandlers[a.Name].Add(MakeDelegate(s, m));
                        foreach (var a in m.GetCustomAttributes<CommandAttribute>()) _commands[a.Command] = (res, MakeDelegate(s, m));
                        if (m.IsDefined(typeof(TickAttribute))) s.Ticks.Add((Func<Task>)MakeDelegate(s, m, typeof(Func<Task>)));
                    }
                    catch (Exception e) { Error($"binding {ty.Name}.{m.Name}", e); }
                }
        }

        static Delegate MakeDelegate(object target, MethodInfo m, Type type = null)
        {
            type ??= Expression.GetDelegateType(m.GetParameters().Select(p => p.ParameterType).Append(m.ReturnType).ToArray());
            return m.IsStatic ? m.CreateDelegate(type) : m.CreateDelegate(type, target);
        }

        public void StopResource(string name)
        {
            var res = Find(name);
            if (res == null) return;
            Dispatch("onResourceStop", new List<object> { name }, LocalSource);
            if (!IsServer) Dispatch("onClientResourceStop", new List<object> { name }, LocalSource);
            res.Running = false;
            foreach (var k in _commands.Where(c => c.Value.Res == res).Select(c => c.Key).ToList()) _commands.Remove(k);
            Resources.Remove(res);
            Stopped(res);
            Bridge.Print("", $"stopped resource {name}");
        }

        /// <summary>Raises an event in every running resource (or one), each handler on its own.</summary>
        internal void Dispatch(string name, List<object> args, int source, Resource only = null)
        {
            foreach (var res in Resources.ToArray())
            {
                if (!res.Running || (only != null && res != only)) continue;
                foreach (var s in res.Scripts.ToArray())
                    if (s.EventHandlers.TryGet(name, out var entry))
                        foreach (var d in entry.Handlers.ToArray())
                            Run(res, () => Invoke(d, args, source), "event " + name);
            }
        }

        /// <summary>Calls a handler with each raw argument converted to the parameter's declared type.</summary>
        internal object Invoke(Delegate d, IList<object> args, int source)
        {
            var ip = d.GetType().GetMethod("Invoke").GetParameters();
            var mp = d.Method.GetParameters();
            int off = mp.Length - ip.Length, ai = 0;
            var call = new object[ip.Length];
            for (int i = 0; i < ip.Length; i++)
            {
                var p = ip[i];
                if (off >= 0 && mp[i + off].IsDefined(typeof(FromSourceAttribute))) call[i] = SourceArg(p.ParameterType, source);
                else if (ai < args.Count) call[i] = Wire.Convert(args[ai++], p.ParameterType);
                else call[i] = off >= 0 && mp[i + off].HasDefaultValue ? mp[i + off].DefaultValue : Wire.Convert(null, p.ParameterType);
            }
            return d.DynamicInvoke(call);
        }

        public void NetworkEvent(string name, string argsJson, int source) => Dispatch(name, Wire.Unpack(argsJson), source);
        public void LocalEvent(string name, string argsJson, int source) => Dispatch(name, Wire.Unpack(argsJson), source);

        public bool Command(int source, string raw)
        {
            var parts = (raw ?? "").Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0 || !_commands.TryGetValue(parts[0].TrimStart('/'), out var c) || !c.Res.Running) return false;
            var args = parts.Skip(1).ToArray();
            Run(c.Res, () => InvokeCommand(c.Fn, source, args, raw.Trim().TrimStart('/')), "command " + parts[0]);
            return true;
        }

        /// <summary>
        /// A command registered while no resource is current is dropped without any message. The
        /// restricted flag of RegisterCommand never reaches this point, so any source may run any
        /// command, unlike the real server, which checks permissions for restricted commands.
        /// </summary>
        internal void AddCommand(string name, Delegate handler) { if (Current != null) _commands[name] = (Current, handler); }

        object InvokeCommand(Delegate d, int source, string[] args, string raw)
        {
            var ip = d.GetType().GetMethod("Invoke").GetParameters();
            var mp = d.Method.GetParameters();
            int off = mp.Length - ip.Length;
            var call = new object[ip.Length];
            for (int i = 0; i < ip.Length; i++)
            {
                var t = ip[i].ParameterType;
                if (off >= 0 && mp[i + off].IsDefined(typeof(FromSourceAttribute))) call[i] = SourceArg(t, source);
                else if (t == typeof(string[])) call[i] = args;
                else if (t.IsAssignableFrom(typeof(List<object>))) call[i] = args.Cast<object>().ToList();
                else if (t == typeof(string)) call[i] = raw;
                else call[i] = Wire.Convert(source, t);
            }
            return d.DynamicInvoke(call);
        }

        public void Frame()
        {
            foreach (var res in Resources.ToArray())
                foreach (var s in res.Scripts.ToArray())
                    foreach (var tick in s.Ticks.ToArray())
                    {
                        if (!res.Running) break;
                        if (s.RunningTicks.TryGetValue(tick, out var t) && !t.IsCompleted) continue;
                        s.RunningTicks[tick] = Run(res, () => tick(), $"tick {tick.Method.DeclaringType?.Name}.{tick.Method.Name}") as Task ?? Task.CompletedTask;
                    }
            FrameSide();
        }

        internal int AddRef(Delegate d)
        {
            _refs[++_nextRef] = (Current, d);
            return _nextRef;
        }

        internal CallbackDelegate RefDelegate(int id, string owner) => args =>
        {
            if (owner != Bridge.Owner) { Bridge.Print(null, "a function reference can't be called from another side here"); return null; }
            if (!_refs.TryGetValue(id, out var r)) return null;
            return Run(r.Res, () => Invoke(r.Fn, Wire.Unpack(Wire.Pack(args)), LocalSource), "callback");
        };

        internal string ResourceFolder(string name) => Resources.Find(r => r.Name == name)?.Folder;
    }
}
