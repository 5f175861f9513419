// The stand-in game server process and its game clients. It loads the server resources and, for each player
// of the config, a game client with the client resources (each runtime in its own AssemblyLoadContext, so a
// client's statics are its own), runs the frames on one script thread, carries events between the sides,
// performs HTTP for real, and prints what each player sees. Tests drive it in-process:
//   using var host = new Host(); host.Start(); var lines = host.Send("/framework"); host.WaitForLine("...");
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Runtime.Loader;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using StandIn.Contract;

namespace StandIn
{
    public sealed class Host : IDisposable
    {
        public static string AssemblyDir => Path.GetDirectoryName(typeof(Host).Assembly.Location);

        /// <summary>The folder holding SolvarioFivem.sln, above the Host assembly.</summary>
        public static string FindRepoRoot()
        {
            for (var d = new DirectoryInfo(AssemblyDir); d != null; d = d.Parent)
                if (File.Exists(Path.Combine(d.FullName, "SolvarioFivem.sln"))) return d.FullName;
            throw new DirectoryNotFoundException("no SolvarioFivem.sln above " + AssemblyDir);
        }

        internal readonly Loop Loop = new Loop();
        readonly List<string> _lines = new List<string>();
        readonly List<(int From, Func<string, bool> Match, TaskCompletionSource<string> Tcs)> _waiters = new List<(int, Func<string, bool>, TaskCompletionSource<string>)>();
        readonly TextWriter _echo;
        readonly ConcurrentQueue<Action> _net = new ConcurrentQueue<Action>();
        readonly Dictionary<string, (string Value, bool Replicated)> _convars = new Dictionary<string, (string, bool)>();
        readonly Dictionary<string, string> _serverInfo = new Dictionary<string, string>(), _kvp = new Dictionary<string, string>();
        readonly SemaphoreSlim _gate = new SemaphoreSlim(1, 1);
        readonly HttpClient _http = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        readonly SortedDictionary<int, Side> _clients = new SortedDictionary<int, Side>();
        internal Side Server;
        int _httpPending;
        bool _activity, _started, _disposed;

        public Host(HostConfig config = null, TextWriter echo = null)
        {
            Config = config ?? HostConfig.Load();
            RepoRoot = FindRepoRoot();
            _echo = echo;
            var cfg = Path.Combine(Config.BaseDir ?? AssemblyDir, Config.ServerCfg ?? "server.cfg");
            if (File.Exists(cfg))
                foreach (var raw in File.ReadAllLines(cfg))
                {
                    var p = raw.Trim().Split(new[] { ' ', '\t' }, 3, StringSplitOptions.RemoveEmptyEntries);
                    // A "sets" line is stored here like a plain server-only convar and never
                    // reaches ServerInfo, whereas in FiveM "sets" also publishes the value as
                    // server info. Only "setr" values are replicated, so clients can read them
                    // through Convar.
                    if (p.Length >= 2 && (p[0] == "set" || p[0] == "setr" || p[0] == "sets"))
                        _convars[p[1]] = ((p.Length > 2 ? p[2] : "").Trim().Trim('"'), p[0] == "setr");
                }
            foreach (var kv in Config.Convars ?? new Dictionary<string, string>()) _convars[kv.Key] = (kv.Value, false);
            Loop.FrameMs = Config.FrameMs > 0 ? Config.FrameMs : 15;
            Loop.RealTimeNeeded = () => _httpPending > 0;
            Loop.FrameStart = DeliverNetwork;
            Loop.FrameEnd = RunFrame;
            Loop.Error = (owner, e) => PrintFrom(owner ?? "host", null, "unhandled error: " + Ambient.Trace(e));
        }

        public HostConfig Config { get; }
        public string RepoRoot { get; }
        /// <summary>Entities, players and state bags; read it between commands.</summary>
        public WorldState World { get; } = new WorldState();
        /// <summary>The player the command lines act as ("player N").</summary>
        public int CurrentPlayer { get; private set; } = 1;
        public IReadOnlyDictionary<string, string> ServerInfo => _serverInfo;
        /// <summary>Virtual game time in milliseconds.</summary>
        public long GameTime => Loop.Now;
        public event Action<string> LinePrinted;
        public int LineCount { get { lock (_lines) return _lines.Count; } }
        public IReadOnlyList<string> Lines { get { lock (_lines) return _lines.ToArray(); } }
        public IReadOnlyList<string> LinesFrom(int index) { lock (_lines) return _lines.Skip(index).ToArray(); }

        /// <summary>Starts the server resources and the players, and lets their start settle.</summary>
        public void Start() => StartAsync().GetAwaiter().GetResult();

        public Task StartAsync()
        {
            if (_started) return Task.CompletedTask;
            _started = true;
            Loop.Start();
            return OnLoop(async () =>
            {
                foreach (var p in Config.Props ?? new List<PropConfig>())
                    World.Add(EntityKind.Object, p.Model, p.Position[0], p.Position[1], p.Position[2], p.Heading);
                Server = CreateSide("server", 0);
                StartResources(Server, "server");
                for (int i = 0; i < Config.Players.Count; i++) Connect(i + 1, Config.Players[i]);
                await Settle();
                await Wait(2000); // ticks that poll every second or so show their start too
                await Settle();
            });
        }

        /// <summary>Runs one command line, lets the work it causes settle, and returns the lines printed meanwhile.</summary>
        public IReadOnlyList<string> Send(string line) => SendAsync(line).GetAwaiter().GetResult();

        public async Task<IReadOnlyList<string>> SendAsync(string line)
        {
            if (!_started) await StartAsync();
            var result = new TaskCompletionSource<IReadOnlyList<string>>(TaskCreationOptions.RunContinuationsAsynchronously);
            await OnLoop(async () =>
            {
                var mark = LineCount;
                try { await Do(line ?? ""); }
                catch (Exception e) { Print($"[host] error in \"{line}\": {e.GetType().Name}: {e.Message}"); }
                await Settle();
                result.TrySetResult(LinesFrom(mark));
            });
            return await result.Task;
        }

        /// <summary>Runs f on the script thread, between frames: e.g. to read World while the frames run.</summary>
        public T Query<T>(Func<T> f)
        {
            T result = default;
            if (_started && !_disposed) Loop.Send(_ => result = f(), null);
            else result = f();
            return result;
        }

        /// <summary>Waits until a line (from index on) matches; null on timeout.</summary>
        public Task<string> WaitForLineAsync(Func<string, bool> match, int fromIndex = 0, int timeoutMs = 15000)
        {
            var tcs = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
            lock (_lines)
            {
                for (int i = Math.Max(0, fromIndex); i < _lines.Count; i++) if (match(_lines[i])) return Task.FromResult(_lines[i]);
                _waiters.Add((fromIndex, match, tcs));
            }
            Task.Delay(timeoutMs).ContinueWith(_ => { lock (_lines) _waiters.RemoveAll(w => w.Tcs == tcs); tcs.TrySetResult(null); });
            return tcs.Task;
        }

        /// <summary>Waits for a line containing the text; throws TimeoutException with the last lines.</summary>
        public string WaitForLine(string contains, int fromIndex = 0, int timeoutMs = 15000) =>
            WaitForLineAsync(l => l.Contains(contains), fromIndex, timeoutMs).GetAwaiter().GetResult()
            ?? throw new TimeoutException($"no line with \"{contains}\"; last lines:\n" + string.Join("\n", Lines.TakeLast(25)));

        public void Dispose()
        {
            if (_disposed) return;
            _disposed = true;
            if (_started)
            {
                OnLoop(() =>
                {
                    foreach (var side in _clients.Values.Reverse().Append(Server).Where(s => s != null))
                        foreach (var r in Enumerable.Reverse(Config.Resources).Where(r => string.Equals(r.Side, side.Id == 0 ? "server" : "client", StringComparison.OrdinalIgnoreCase)))
                            if (side.Runtime.HasResource(r.Name)) side.Runtime.StopResource(r.Name);
                    return Task.CompletedTask;
                }).Wait(5000);
                Loop.Stop();
            }
            _http.Dispose();
        }

        Task OnLoop(Func<Task> f)
        {
            var tcs = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            Loop.Post(async () =>
            {
                await _gate.WaitAsync();
                try { await f(); tcs.TrySetResult(); }
                catch (Exception e) { tcs.TrySetException(e); }
                finally { _gate.Release(); }
            });
            return tcs.Task;
        }

        // ---- sides and players ----

        internal sealed class Side
        {
            public string Owner;
            public int Id;
            public AssemblyLoadContext Alc;
            public Assembly Core;
            public IRuntime Runtime;
        }

        sealed class ScriptLoadContext : AssemblyLoadContext
        {
            public ScriptLoadContext(string name) : base(name) { }
            protected override Assembly Load(AssemblyName n)
            {
                if (n.Name == "Host.Contract" || n.Name == "Newtonsoft.Json") return null;
                var p = Path.Combine(AssemblyDir, n.Name + ".dll");
                return File.Exists(p) ? LoadFromAssemblyPath(p) : null;
            }
        }

        Side CreateSide(string owner, int id)
        {
            var side = new Side { Owner = owner, Id = id, Alc = new ScriptLoadContext($"{owner} {Guid.NewGuid():N}") };
            side.Core = side.Alc.LoadFromAssemblyPath(Path.Combine(AssemblyDir, id == 0 ? "CitizenFX.Core.Server.dll" : "CitizenFX.Core.Client.dll"));
            side.Runtime = (IRuntime)Activator.CreateInstance(side.Core.GetType("CitizenFX.Core.StandIn.Runtime", true), new Bridge(this, side));
            return side;
        }

        void StartResources(Side side, string sideName)
        {
            foreach (var r in Config.Resources.Where(r => string.Equals(r.Side, sideName, StringComparison.OrdinalIgnoreCase)))
            {
                try { side.Runtime.StartResource(r.Name, r.Folder, side.Alc.LoadFromAssemblyPath(Path.Combine(AssemblyDir, r.Assembly + ".dll"))); }
                catch (Exception e) { Print($"[host] can't start {sideName} resource {r.Name}: {e.Message}"); }
            }
        }

        void Connect(int id, PlayerConfig p)
        {
            var pos = p.Position ?? new float[3];
            var ped = World.Add(EntityKind.Ped, "mp_m_freemode_01", pos[0], pos[1], pos[2], p.Heading);
            World.Players.Add(new PlayerData { ServerId = id, Name = p.Name, Identifiers = p.Identifiers ?? new string[0], Ped = ped.Handle });
            Print($"[host] p{id} {p.Name} connected (server id {id})");
            var side = CreateSide("p" + id, id);
            _clients[id] = side;
            StartResources(side, "client");
        }

        internal void Disconnect(int id, string reason)
        {
            if (!_clients.Remove(id)) return;
            Server.Runtime.LocalEvent("playerDropped", JsonConvert.SerializeObject(new object[] { reason }), id);
            var pd = World.Player(id);
            World.Entities.Remove(pd.Ped);
            World.Players.Remove(pd);
            Print($"[host] p{id} {pd.Name} left ({reason})");
        }

        internal IEnumerable<Side> ClientsFor(int id) => id == -1 ? _clients.Values.ToList() : _clients.TryGetValue(id, out var s) ? new[] { s } : new Side[0];
        internal void Net(Action a) => _net.Enqueue(a);

        void DeliverNetwork()
        {
            for (int n = _net.Count; n > 0 && _net.TryDequeue(out var a); n--)
            {
                _activity = true;
                a();
            }
        }

        void RunFrame()
        {
            var sides = _clients.Values.Prepend(Server).Where(s => s != null).ToList();
            foreach (var s in sides) s.Runtime.Frame();
            foreach (var s in sides) s.Runtime.EndFrame();
        }

        /// <summary>Runs frames (fast-forwarded) until no HTTP is in flight and nothing crossed the wire for 300 ms of game time.</summary>
        async Task Settle()
        {
            var sw = Stopwatch.StartNew();
            long quiet = Loop.Now;
            Loop.FastForwardUntil = long.MaxValue;
            try
            {
                for (int frames = 1; ; frames++)
                {
                    await Loop.NextFrame();
                    if (_httpPending > 0 || _activity || !_net.IsEmpty) { _activity = false; quiet = Loop.Now; }
                    if (frames >= 3 && Loop.Now - quiet >= 300) return;
                    if (sw.ElapsedMilliseconds > 30000) { Print("[host] still busy after 30 s; going on"); return; }
                }
            }
            finally { Loop.FastForwardUntil = 0; }
        }

        // ---- command lines ----

        Side Client()
        {
            if (_clients.TryGetValue(CurrentPlayer, out var s)) return s;
            Print($"[host] no player {CurrentPlayer}");
            return null;
        }

        EntityData MyPed() => World.Get(World.Player(CurrentPlayer)?.Ped ?? 0);

        async Task Do(string line)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#")) return;
            var me = $"p{CurrentPlayer}";
            if (line.StartsWith("/"))
            {
                var raw = line.Substring(1);
                _activity = true;
                if (Client() is Side c && !c.Runtime.Command(0, raw) && !Server.Runtime.Command(CurrentPlayer, raw))
                    Print($"[{me} chat] unknown command: /{raw.Split(' ')[0]}");
                return;
            }
            var sp = line.IndexOf(' ');
            var word = (sp < 0 ? line : line.Substring(0, sp)).ToLowerInvariant();
            var rest = sp < 0 ? "" : line.Substring(sp + 1).Trim();
            var a = rest.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            var three = rest.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            _activity = true;
            switch (word)
            {
                case "player":
                    if (int.TryParse(rest, out var n) && _clients.ContainsKey(n)) CurrentPlayer = n;
                    else Print($"[host] no player {rest}");
                    break;
                case "nui":
                    if (three.Length < 2) throw new ArgumentException("nui RESOURCE NAME {json}");
                    Client()?.Runtime.Nui(three[0], three[1], three.Length > 2 ? three[2] : "{}");
                    break;
                case "event":
                    if (three.Length < 2) throw new ArgumentException("event client|server|local NAME [json]");
                    var args = three.Length > 2 ? three[2] : "[]";
                    if (three[0] == "client") Client()?.Runtime.LocalEvent(three[1], args, -1);
                    else if (three[0] == "server") { if (Client() != null) Server.Runtime.NetworkEvent(three[1], args, CurrentPlayer); }
                    else if (three[0] == "local") Server.Runtime.LocalEvent(three[1], args, -1);
                    else throw new ArgumentException("event client|server|local NAME [json]");
                    break;
                case "console":
                    if (!Server.Runtime.Command(0, rest)) Print($"[server] unknown command: {a.FirstOrDefault()}");
                    break;
                case "pos":
                    if (MyPed() is EntityData ped && a.Length >= 3)
                    {
                        ped.X = F(a[0]); ped.Y = F(a[1]); ped.Z = F(a[2]);
                        if (a.Length > 3) ped.Heading = F(a[3]);
                        ped.Indoors = false;
                        if (World.Get(ped.Vehicle) is EntityData v) { v.X = ped.X; v.Y = ped.Y; v.Z = ped.Z; v.Heading = ped.Heading; }
                    }
                    else throw new ArgumentException("pos X Y Z [H]");
                    break;
                case "vehicle":
                    Vehicle(a);
                    break;
                case "press": case "menu": case "hud": case "pause":
                    if (Client()?.Runtime.Input(word, rest) is string err) Print(word == "menu" ? $"[{me} menu] {err}" : $"[host] {err}");
                    break;
                case "stop":
                    var sides = _clients.Values.Prepend(Server).Where(s => s.Runtime.HasResource(rest)).ToList();
                    if (sides.Count == 0) Print($"[host] no resource {rest}");
                    foreach (var s in sides) s.Runtime.StopResource(rest);
                    break;
                case "wait":
                    await Wait(int.Parse(rest, CultureInfo.InvariantCulture));
                    break;
                default:
                    Print($"[host] unknown command: {line}");
                    break;
            }
        }

        async Task Wait(int ms)
        {
            var target = Loop.Now + ms;
            Loop.FastForwardUntil = target;
            while (Loop.Now < target) await Loop.NextFrame();
            Loop.FastForwardUntil = 0;
        }

        static float F(string s) => float.Parse(s, CultureInfo.InvariantCulture);

        void Vehicle(string[] a)
        {
            var side = Client();
            if (side == null || !(MyPed() is EntityData ped)) return;
            if (a.Length == 0) throw new ArgumentException("vehicle MODEL PLATE CLASS [COLOUR] | vehicle none");
            World.Entities.Remove(ped.Vehicle);
            ped.Vehicle = 0;
            if (a[0] == "none") { Print($"[p{CurrentPlayer} vehicle] none"); return; }
            var v = World.Add(EntityKind.Vehicle, a[0], ped.X, ped.Y, ped.Z, ped.Heading);
            v.Plate = a.Length > 1 ? a[1] : "STANDIN1";
            var cls = side.Core.GetType("CitizenFX.Core.VehicleClass");
            var col = side.Core.GetType("CitizenFX.Core.VehicleColor");
            v.Class = a.Length > 2 ? EnumValue(cls, a[2]) : 1;
            v.Colour = a.Length > 3 ? EnumValue(col, a[3]) : 0;
            ped.Vehicle = v.Handle;
            Print($"[p{CurrentPlayer} vehicle] in {a[0].ToUpperInvariant()} plate {v.Plate} class {Enum.GetName(cls, v.Class) ?? v.Class.ToString()} colour {Enum.GetName(col, v.Colour) ?? v.Colour.ToString()}");
        }

        static int EnumValue(Type t, string s) => int.TryParse(s, out var v) ? v : (int)Enum.Parse(t, s, true);

        // ---- services for the runtimes ----

        internal void Print(string line)
        {
            List<TaskCompletionSource<string>> hit = null;
            lock (_lines)
            {
                _lines.Add(line);
                for (int i = _waiters.Count - 1; i >= 0; i--)
                    if (_lines.Count - 1 >= _waiters[i].From && _waiters[i].Match(line)) { (hit ??= new List<TaskCompletionSource<string>>()).Add(_waiters[i].Tcs); _waiters.RemoveAt(i); }
                _echo?.WriteLine(line);
            }
            LinePrinted?.Invoke(line);
            hit?.ForEach(t => t.TrySetResult(line));
        }

        /// <summary>"[server] text", "[server channel] text", "[p1 debug] text", "[p1] text", "[p1 channel] text".</summary>
        internal void PrintFrom(string owner, string channel, string text)
        {
            var prefix = owner == "server" || owner == "host"
                ? (string.IsNullOrEmpty(channel) ? $"[{owner}]" : $"[{owner} {channel}]")
                : channel == null ? $"[{owner} debug]" : channel == "" ? $"[{owner}]" : $"[{owner} {channel}]";
            text = (text ?? "").Replace("\r", "");
            if (channel == null || channel == "") foreach (var l in text.Split('\n')) Print(prefix + " " + l);
            else Print(prefix + " " + text.Replace("\n", "\\n"));
        }

        internal string Convar(string name, bool server) =>
            _convars.TryGetValue(name, out var c) && (server || c.Replicated) ? c.Value : null;

        internal void SetServerInfo(string name, string value)
        {
            _serverInfo[name] = value;
            Print($"[server] server info {name} = {value}");
        }

        internal string Kvp(int player, string resource, string key, string set = null, bool write = false)
        {
            // Key-value pairs live only in this in-memory dictionary, keyed by player, resource
            // and key, so they are lost when the Host is disposed. FiveM's resource KVP store
            // instead persists them across restarts. Writing null deletes the pair.
            var k = $"{player}/{resource}/{key}";
            if (write) { if (set == null) _kvp.Remove(k); else _kvp[k] = set; }
            return _kvp.TryGetValue(k, out var v) ? v : null;
        }

        internal void Http(string url, string method, string body, IDictionary<string, string> headers, Action<int, string, IDictionary<string, string>, string> done)
        {
            _httpPending++;
            _activity = true;
            Task.Run(async () =>
            {
                int status = 0;
                string text = null, error = null;
                var rh = new Dictionary<string, string>();
                try
                {
                    var req = new HttpRequestMessage(new HttpMethod((method ?? "GET").ToUpperInvariant()), url);
                    string type = "application/json";
                    foreach (var h in headers ?? new Dictionary<string, string>())
                        if (h.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase)) type = h.Value;
                        else req.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    if (!string.IsNullOrEmpty(body) || req.Method != HttpMethod.Get)
                    {
                        req.Content = new StringContent(body ?? "", Encoding.UTF8);
                        req.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(type);
                    }
                    using var resp = await _http.SendAsync(req);
                    status = (int)resp.StatusCode;
                    var content = await resp.Content.ReadAsStringAsync();
                    foreach (var h in resp.Headers.Concat(resp.Content.Headers)) rh[h.Key] = string.Join(", ", h.Value);
                    if (status >= 200 && status < 300) text = content;
                    else error = string.IsNullOrEmpty(content) ? $"HTTP {status}" : content;
                }
                catch (Exception e) { error = e.GetBaseException().Message; }
                Loop.Post(() => { _httpPending--; _activity = true; done(status, text, rh, error); });
            });
        }

        sealed class Bridge : IHostBridge
        {
            readonly Host _h;
            readonly Side _s;
            public Bridge(Host h, Side s) { _h = h; _s = s; }

            public string Owner => _s.Owner;
            public int PlayerId => _s.Id;
            public string RepoRoot => _h.RepoRoot;
            public WorldState World => _h.World;
            public int GameTime => (int)_h.Loop.Now;
            public Task Delay(int ms) => _h.Loop.Delay(ms);
            public void Post(Action action) => _h.Loop.Post(action);
            public void Print(string channel, string text) => _h.PrintFrom(_s.Owner, channel, text);
            public void SendToServer(string name, string argsJson) => _h.Net(() => _h.Server?.Runtime.NetworkEvent(name, argsJson, _s.Id));
            public void SendToClient(int playerId, string name, string argsJson) =>
                _h.Net(() => { foreach (var c in _h.ClientsFor(playerId)) c.Runtime.NetworkEvent(name, argsJson, 0); });
            public string GetConvar(string name) => _h.Convar(name, _s.Id == 0);
            public void SetServerInfo(string name, string value) => _h.SetServerInfo(name, value);
            public void Http(string url, string method, string body, IDictionary<string, string> headers, Action<int, string, IDictionary<string, string>, string> done) =>
                _h.Http(url, method, body, headers, done);
            public string GetKvp(string resource, string key) => _h.Kvp(_s.Id, resource, key);
            public void SetKvp(string resource, string key, string value) => _h.Kvp(_s.Id, resource, key, value, true);
            public void Quit(string reason) => _h.Loop.Post(() => _h.Disconnect(_s.Id, reason));
        }
    }
}
