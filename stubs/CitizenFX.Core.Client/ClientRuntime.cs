// Stand-in plumbing of one game client (not a game API): what the player sees is printed by the Host
// (NUI messages and replies, chat, notifications, help text when it changes, blips, markers, fades,
// position); key presses; the chat resource, which the game framework ships, is built in here.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using StandIn.Contract;

namespace CitizenFX.Core.StandIn
{
    /// <summary>Hooks for the menu library stand-in.</summary>
    public static class Hooks
    {
        /// <summary>Handles the Host's "menu ..." line; returns an error text or null.</summary>
        public static Func<string, string> MenuInput;
        public static void Print(string channel, string text) => Runtime.Instance.Bridge.Print(channel, text);
        public static void Post(Action action) => Runtime.Instance.Bridge.Post(action);
    }

    internal sealed class BlipData
    {
        public int Handle, Sprite = 1, Colour;
        public float X, Y, Z, Scale = 1;
        public bool ShortRange, Dirty = true, Removed;
        public string Name, Shown;
    }

    public sealed partial class Runtime
    {
        internal static bool IsServer => false;
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        internal bool NuiFocus, NuiCursor, HudHidden, RadarHidden, PauseMenu, FadedOut, SwitchedOut;
        internal readonly HashSet<int> Pressed = new HashSet<int>();
        internal readonly HashSet<int> Concealed = new HashSet<int>();
        internal readonly HashSet<string> Ipls = new HashSet<string>();
        internal readonly Dictionary<int, float> Stats = new Dictionary<int, float>();
        internal readonly Dictionary<int, BlipData> Blips = new Dictionary<int, BlipData>();
        internal readonly List<string> Markers = new List<string>();
        internal string HelpThisFrame;
        internal int NextBlip = 1, NextHeadshot = 1;
        string _helpShown, _markersShown = "", _posShown;

        static readonly Dictionary<string, int[]> Keys = new Dictionary<string, int[]>(StringComparer.OrdinalIgnoreCase)
        {
            ["E"] = new[] { 38, 46, 51, 54, 86, 103, 119, 153, 184, 206, 350, 351 },
            ["Y"] = new[] { 246 }, ["N"] = new[] { 249, 306 }, ["DELETE"] = new[] { 178, 214 },
            ["ENTER"] = new[] { 18, 176, 191, 201, 215 }, ["BACKSPACE"] = new[] { 177, 194, 202 },
            ["ESC"] = new[] { 177, 199, 200, 202, 322 }, ["UP"] = new[] { 27, 172, 188 }, ["DOWN"] = new[] { 173, 187 },
        };

        void Init()
        {
            var chat = new Resource { Name = "chat" };
            Resources.Add(chat);
            if (Run(chat, () => new ChatScript(), "chat") is BaseScript s) Attach(chat, s);
        }

        object SourceArg(Type t, int source) => t == typeof(Player) ? Game.Player : Wire.Convert(source < 0 ? 0 : source, t);
        void FrameSide() { }
        void Stopped(Resource res) { }

        internal PlayerData Me => Bridge.World.Player(Bridge.PlayerId);
        internal EntityData MyPed => Bridge.World.Get(Me?.Ped ?? 0);

        public void Nui(string resource, string name, string bodyJson)
        {
            var channel = "nui " + resource;
            var res = Find(resource);
            if (res == null || !res.NuiCallbacks.Contains(name)) { Bridge.Print(channel, $"no callback {name}"); return; }
            var body = Wire.UnpackOne(string.IsNullOrWhiteSpace(bodyJson) ? "{}" : bodyJson);
            var replied = false;
            CallbackDelegate reply = a =>
            {
                if (replied) return null;
                replied = true;
                var v = a != null && a.Length > 0 ? a[0] : null;
                Bridge.Print(channel, $"reply {name}: " + (v is string s ? s : Wire.PackOne(v)));
                return null;
            };
            Dispatch("__cfx_nui:" + name, new List<object> { body, reply }, LocalSource, res);
        }

        public string Input(string op, string arg)
        {
            switch (op)
            {
                case "press":
                    if (Keys.TryGetValue(arg, out var controls)) Pressed.UnionWith(controls);
                    else if (int.TryParse(arg, out var c)) Pressed.Add(c);
                    else return "unknown key " + arg;
                    return null;
                case "menu": return MenuInputOrNull(arg);
                case "hud": HudHidden = arg == "off"; return null;
                case "pause": PauseMenu = arg == "on"; return null;
                default: return "unknown input " + op;
            }
        }

        string MenuInputOrNull(string arg) => Hooks.MenuInput == null ? "no menu open" : Hooks.MenuInput(arg);

        /// <summary>Prints what changed this frame, then forgets the one-frame state.</summary>
        public void EndFrame()
        {
            if (HelpThisFrame != _helpShown) Bridge.Print("help", HelpThisFrame ?? "(none)");
            _helpShown = HelpThisFrame;
            HelpThisFrame = null;

            var markers = string.Join("; ", Markers.Distinct().OrderBy(m => m, StringComparer.Ordinal));
            if (markers != _markersShown) Bridge.Print("marker", markers.Length == 0 ? "(none)" : markers);
            _markersShown = markers;
            Markers.Clear();

            foreach (var b in Blips.Values.Where(b => b.Dirty).OrderBy(b => b.Handle).ToList())
            {
                b.Dirty = false;
                var text = b.Removed ? "removed" : $"{b.Name ?? "(unnamed)"} sprite {Name<BlipSprite>(b.Sprite)} colour {Name<BlipColor>(b.Colour)} at {Pos(b.X, b.Y, b.Z)}";
                if (b.Removed) Blips.Remove(b.Handle);
                if (text != b.Shown) Bridge.Print("blip", $"#{b.Handle} {text}");
                b.Shown = text;
            }

            if (MyPed is EntityData p)
            {
                var pos = Pos(p.X, p.Y, p.Z) + " heading " + p.Heading.ToString("0.#", Inv);
                if (pos != _posShown && _posShown != null) Bridge.Print("pos", pos);
                _posShown = pos;
            }
            Pressed.Clear();
        }

        internal static string Pos(float x, float y, float z) => string.Format(Inv, "({0:0.00}, {1:0.00}, {2:0.00})", x, y, z);
        internal static string Name<T>(int v) where T : struct, Enum => Enum.IsDefined(typeof(T), v) ? ((T)(object)v).ToString() : v.ToString(Inv);
    }

    /// <summary>The chat resource: templates, suggestions and messages, printed as "[pN chat] ...".</summary>
    internal sealed class ChatScript : BaseScript
    {
        readonly Dictionary<string, string> _templates = new Dictionary<string, string>();
        static void Print(string text) => Hooks.Print("chat", text);

        [EventHandler("chat:addTemplate")]
        void AddTemplate(string id, string html) { _templates[id ?? ""] = html ?? ""; Print($"template {id}"); }

        [EventHandler("chat:addSuggestion")]
        void AddSuggestion(string name, string help, object parameters) => Print($"suggestion {name}: {help}");

        /// <summary>
        /// Does nothing in this stub, while the chat resource removes the named suggestion.
        /// </summary>
        [EventHandler("chat:removeSuggestion")]
        void RemoveSuggestion(string name) { }

        [EventHandler("chat:clear")]
        void Clear() => Print("(cleared)");

        /// <summary>
        /// The color argument is ignored in this stub. The text is printed as "author: text", or as
        /// the text alone when the author is null or empty.
        /// </summary>
        [EventHandler("chatMessage")]
        void ChatMessage(string author, object color, string text) => Print(string.IsNullOrEmpty(author) ? text : $"{author}: {text}");

        [EventHandler("chat:addMessage")]
        void AddMessage(object message)
        {
            if (message is string s) { Print(s); return; }
            var d = message as IDictionary<string, object> ?? new Dictionary<string, object>();
            var args = (d.TryGetValue("args", out var a) ? a as List<object> : null)?.Select(x => x?.ToString() ?? "").ToList() ?? new List<string>();
            string template = null, prefix = "";
            if (d.TryGetValue("templateId", out var id) && id is string tid && _templates.TryGetValue(tid, out template)) prefix = $"<{tid}> ";
            else if (d.TryGetValue("template", out var t) && t is string ts) template = ts;
            var text = template != null
                ? Regex.Replace(Regex.Replace(template, @"\{(\d+)\}", m => int.Parse(m.Groups[1].Value) < args.Count ? args[int.Parse(m.Groups[1].Value)] : ""), "<[^>]*(>|$)", "").Trim()
                : args.Count >= 2 ? $"{args[0]}: {string.Join(" ", args.Skip(1))}" : args.FirstOrDefault() ?? "";
            Print(prefix + text);
        }
    }
}
