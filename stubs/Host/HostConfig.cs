// The Host's configuration (host.json beside it): server.cfg, resources, players, props.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace StandIn
{
    public sealed class HostConfig
    {
        /// <summary>server.cfg path, relative to BaseDir.</summary>
        public string ServerCfg { get; set; } = "server.cfg";
        /// <summary>Convars that override server.cfg ("set" ones).</summary>
        public Dictionary<string, string> Convars { get; set; } = new Dictionary<string, string>();
        /// <summary>Wall-clock milliseconds between frames.</summary>
        public int FrameMs { get; set; } = 15;
        public List<ResourceConfig> Resources { get; set; } = new List<ResourceConfig>();
        public List<PlayerConfig> Players { get; set; } = new List<PlayerConfig>();
        public List<PropConfig> Props { get; set; } = new List<PropConfig>();
        /// <summary>Folder of the config file; server.cfg is found from here.</summary>
        [JsonIgnore] public string BaseDir { get; set; }

        /// <summary>Reads host.json (the given path, else beside the Host assembly, else the repo's stubs/Host).</summary>
        public static HostConfig Load(string path = null)
        {
            path ??= Array.Find(new[] { Path.Combine(Host.AssemblyDir, "host.json"), Path.Combine(Host.FindRepoRoot(), "stubs", "Host", "host.json") },
                File.Exists) ?? throw new FileNotFoundException("host.json not found");
            var cfg = JsonConvert.DeserializeObject<HostConfig>(File.ReadAllText(path));
            cfg.BaseDir = Path.GetDirectoryName(Path.GetFullPath(path));
            return cfg;
        }
    }

    public sealed class ResourceConfig
    {
        public string Name { get; set; }
        /// <summary>The resource's folder, relative to the repo root (LoadResourceFile reads there).</summary>
        public string Folder { get; set; }
        /// <summary>Assembly name, found beside the Host.</summary>
        public string Assembly { get; set; }
        /// <summary>"server" or "client".</summary>
        public string Side { get; set; }
    }

    public sealed class PlayerConfig
    {
        public string Name { get; set; }
        public string[] Identifiers { get; set; } = new string[0];
        public float[] Position { get; set; } = new float[3];
        public float Heading { get; set; }
    }

    public sealed class PropConfig
    {
        public string Model { get; set; }
        public float[] Position { get; set; } = new float[3];
        public float Heading { get; set; }
    }
}
