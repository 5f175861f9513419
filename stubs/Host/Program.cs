// Starts the stand-in host: `dotnet run --project stubs/Host [-- path/to/host.json]`, then reads command
// lines (typed or piped; see README.md) until end of input.
using System;

namespace StandIn
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            using var host = new Host(HostConfig.Load(args.Length > 0 ? args[0] : null), Console.Out);
            host.Start();
            var piped = Console.IsInputRedirected;
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (piped && line.Trim().Length > 0) Console.WriteLine("> " + line);
                host.Send(line);
            }
        }
    }
}
