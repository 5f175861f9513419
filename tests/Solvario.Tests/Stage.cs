using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using StandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Solvario.Tests
{
    /// <summary>
    /// What a test plays on: a fresh backend stand-in (the seed data) and a started Host with its
    /// two players, both stopped when the test ends.
    /// </summary>
    public sealed class Stage : IDisposable
    {
        private readonly Process _backend;
        private readonly List<string> _backendLines = new List<string>();

        public Host Host { get; }

        public Stage(bool backend = true, HostConfig config = null)
        {
            if (backend)
            {
                _backend = StartBackend();
            }

            Host = new Host(config);
            Host.Start();
        }

        /// <summary>
        /// What the backend stand-in printed so far.
        /// </summary>
        public IReadOnlyList<string> BackendLines
        {
            get { lock (_backendLines) return _backendLines.ToList(); }
        }

        /// <summary>
        /// Runs the command lines in turn and returns all they printed.
        /// </summary>
        public IReadOnlyList<string> Run(params string[] lines)
        {
            return lines.SelectMany(Host.Send).ToList();
        }

        /// <summary>
        /// The lines printed from the mark on that start with prefix, such as "[p1 chat]".
        /// </summary>
        public IReadOnlyList<string> Seen(string prefix, int mark = 0)
        {
            return Host.LinesFrom(mark).Where(l => l.StartsWith(prefix)).ToList();
        }

        /// <summary>
        /// The framework page's Play button: player N plays the character with that id, as the
        /// page last listed it, spawning at the position or entering the ownership given.
        /// </summary>
        public IReadOnlyList<string> PlayAs(int player, int characterId, string ownershipId = "", string x = "0.0", string y = "0.0", string z = "0.0")
        {
            string list = Host.Lines.Last(l => l.StartsWith($"[p{player} nui framework] {{\"type\":\"CORE_SEND_CHARACTERS_AND_DATA\""));
            var screen = JsonConvert.DeserializeObject<JObject>(list.Substring(list.IndexOf('{')), new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });
            JToken character = screen["framework_user"].First(c => (int)c["CharacterId"] == characterId);
            var body = new JObject { ["json"] = character.ToString(Formatting.None), ["ownershipId"] = ownershipId, ["xPos"] = x, ["yPos"] = y, ["zPos"] = z };
            return Run($"player {player}", "nui framework spawnAsAt " + body.ToString(Formatting.None));
        }

        /// <summary>
        /// A script of a running resource on the server (0) or on player N's client (the first, or
        /// the one of that type), as another resource would reach it. Call it inside Host.Query.
        /// </summary>
        public dynamic Script(int side, string resource, string typeName = null)
        {
            const BindingFlags any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            static object Field(object o, string name) => o.GetType().GetField(name, any).GetValue(o);
            object owner = side == 0 ? Field(Host, "Server") : ((IDictionary)Field(Host, "_clients"))[side];
            object res = ((IEnumerable)Field(Field(owner, "Runtime"), "Resources")).Cast<object>().First(r => (string)Field(r, "Name") == resource);
            return ((IEnumerable)Field(res, "Scripts")).Cast<object>().First(s => typeName == null || s.GetType().FullName == typeName);
        }

        /// <summary>
        /// Waits until the backend stand-in prints a line holding text.
        /// </summary>
        public string WaitForBackend(string text, int timeoutMs = 15000)
        {
            var watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < timeoutMs)
            {
                string line = BackendLines.FirstOrDefault(l => l.Contains(text));
                if (line != null)
                {
                    return line;
                }
                Thread.Sleep(50);
            }
            throw new TimeoutException($"The backend printed no line with \"{text}\":\n" + string.Join("\n", BackendLines.TakeLast(20)));
        }

        private Process StartBackend()
        {
            var info = new ProcessStartInfo("node", Path.Combine("stubs", "backend", "server.js"))
            {
                WorkingDirectory = Host.FindRepoRoot(),
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            var process = Process.Start(info);
            process.OutputDataReceived += (_, e) => { if (e.Data != null) lock (_backendLines) _backendLines.Add(e.Data); };
            process.ErrorDataReceived += (_, e) => { if (e.Data != null) lock (_backendLines) _backendLines.Add(e.Data); };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            WaitForBackend("listening");
            return process;
        }

        public void Dispose()
        {
            Host.Dispose();
            if (_backend != null)
            {
                _backend.Kill(true);
                _backend.WaitForExit();
            }
        }
    }
}
