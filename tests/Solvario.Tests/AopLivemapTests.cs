/*
 * Each test starts a Stage, drives it with Host command lines through Run, and checks the host's
 * printed lines and the backend's log lines, waiting on either where the result comes later.
 * Config loads host.json, overrides one convar and can drop one resource, so a test can start
 * without the framework server or the livemap resource.
 */
using System.Linq;
using StandIn;
using Xunit;

namespace Solvario.Tests
{
    /// <summary>
    /// Area of patrol (Aop.Server) through the framework server and the API, and the livemap feed to the
    /// livemap stand-in.
    /// </summary>
    public class AopLivemapTests
    {
        /// <summary>
        /// Backend log line for an area fetch; tests count these lines to see how often the area
        /// was asked for.
        /// </summary>
        private const string AopGet = "GET /api/servers/aop/solvario 200";

        /// <summary>
        /// Resources whose Folder equals withoutResource are removed before the host starts, so
        /// that resource is never loaded.
        /// </summary>
        private static HostConfig Config(string convar, string value, string withoutResource = null)
        {
            var config = HostConfig.Load();
            config.Convars[convar] = value;
            config.Resources.RemoveAll(r => r.Folder == withoutResource);
            return config;
        }

        [Fact]
        public void AopTickAnnouncesAChangeOnlyOnce()
        {
            using var stage = new Stage();

            Assert.Equal("Los Santos", stage.Host.ServerInfo["AreaOfPatrol"]);
            foreach (var p in new[] { "p1", "p2" })
            {
                Assert.Single(stage.Seen($"[{p} chat] <FrameworkChatMsgGrey> Area of patrol has been set to: ^3Los Santos^7"));
                Assert.Single(stage.Seen($"[{p} nui framework] {{\"type\":\"AOP_UPDATE\",\"aop\":\"Los Santos\"}}"));
            }

            // mark lets Seen check only lines printed after this point, and asked is the fetch
            // count so far, so fetches made during startup do not count toward the two expected
            // ones.
            int mark = stage.Host.LineCount, asked = stage.BackendLines.Count(l => l.Contains(AopGet));
            // 25 seconds of game time run fast-forwarded; at least two more fetches show the tick
            // keeps polling, while no new chat or NUI line shows an unchanged area is not
            // announced again.
            stage.Run("wait 25000");

            Assert.True(stage.BackendLines.Count(l => l.Contains(AopGet)) >= asked + 2);
            Assert.Empty(stage.Seen("[p1 chat]", mark));
            Assert.Empty(stage.Seen("[p1 nui framework]", mark));
        }

        [Fact]
        public void AopCommandAnswersTheCurrentArea()
        {
            using var stage = new Stage();

            var lines = stage.Run("player 2", "/aop");

            Assert.Contains("[p2 chat] [^1AOP^7] Current area of patrol set to: ^3Los Santos^7.", lines);
            // The answer goes only to the player who typed the command.
            Assert.DoesNotContain(lines, l => l.StartsWith("[p1 chat]"));
        }

        [Fact]
        public void AopCommandSaysSoWhenNoAreaWasFetched()
        {
            // Without the framework server nobody answers the tick's callback.
            using var stage = new Stage(backend: false, config: Config("api_local", "true", "Framework.Server"));

            // Game time is moved on first so the tick gets its chance to run before the command is
            // asked.
            var lines = stage.Run("player 1", "wait 12000", "/aop");

            Assert.Contains("[p1 chat] [^1AOP^7] Unable to retrieve the current area of patrol.", lines);
        }

        [Fact]
        public void UpdateClientSendsTheAreaToTheAskingPlayer()
        {
            using var stage = new Stage();

            var lines = stage.Run("player 2", "event server PD:Server:Aop:UpdateClient");

            Assert.Contains("[p2 nui framework] {\"type\":\"AOP_UPDATE\",\"aop\":\"Los Santos\"}", lines);
            Assert.DoesNotContain(lines, l => l.StartsWith("[p1 nui framework]"));
        }

        [Fact]
        public void LivemapConnectsWithItsKeyAndServiceName()
        {
            using var stage = new Stage();

            stage.WaitForBackend("livemap: solvario connected");
            stage.Host.WaitForLine("[server] LIVEMAP: Connected!");
        }

        [Fact]
        public void LivemapWithoutAKeyDoesNotConnect()
        {
            using var stage = new Stage(config: Config("melnorocad_api_key", ""));

            // Checked right after the Stage starts, with no wait, so the message must be printed
            // during startup.
            Assert.Contains("[server] Cannot initiate connection, missing API key", stage.Host.Lines);
            stage.Run("wait 3000");
            // Not even a refused attempt reaches the backend.
            Assert.DoesNotContain(stage.BackendLines, l => l.StartsWith("livemap:"));
        }

        [Theory]
        [InlineData("melnorocad_api_key", "wrong-key", "Invalid API key")]
        [InlineData("melnorocad_service_name", "nosuch", "Unknown service nosuch")]
        public void LivemapStopsTryingWhenUnauthorized(string convar, string value, string reason)
        {
            using var stage = new Stage(config: Config(convar, value));

            stage.WaitForBackend("livemap: refused");
            stage.Host.WaitForLine($"[server] LIVEMAP: Unauthorized: [\"{reason}\"]");
            System.Threading.Thread.Sleep(5000); // reconnection delay is 2 s of wall time
            // Exactly one livemap line means the refusal ended the retries instead of leading to
            // reconnection.
            Assert.Single(stage.BackendLines, l => l.StartsWith("livemap:"));
        }

        [Fact]
        public void LivemapSendsPlayerUpdatesAndDroppedPlayers()
        {
            using var stage = new Stage();

            // Each payload is escaped twice, for C# and because the event argument is a JSON array
            // holding a JSON string; the last command is sent while player 2 is selected.
            stage.Run("player 1",
                "event server PD:Server:Livemap:PlayerUpdate [\"{\\\"x\\\":150.0,\\\"y\\\":-1030.0,\\\"serverId\\\":1,\\\"userId\\\":1,\\\"currentName\\\":\\\"Jane Doe\\\"}\"]",
                "player 2",
                "event server PD:Server:Livemap:PlayerUpdate [\"{\\\"serverId\\\":2,\\\"userId\\\":2,\\\"currentName\\\":\\\"Sam Roe\\\"}\"]",
                "nui framework forceQuit {}");

            // The first update waits for second 10 of the next wall-clock minute.
            stage.WaitForBackend("livemap: solvario update: weather CLEAR, time 00:00, 1 player(s): 1 Jane Doe", 80000);
            // Player 2 left through forceQuit, so it is reported as dropped rather than listed in
            // the update.
            stage.WaitForBackend("livemap: solvario drop players: user 2 (steam 110000100000002, discord 200000000000000002)");
        }

        [Fact]
        public void LivemapDisconnectsWhenTheResourceStops()
        {
            using var stage = new Stage();
            stage.WaitForBackend("livemap: solvario connected");

            // Stops the resource by name while its connection is open.
            stage.Run("stop livemap");

            stage.WaitForBackend("livemap: solvario disconnected (client namespace disconnect)");
        }

        [Fact]
        public void LivemapStoppedWhileReconnectingStopsTrying()
        {
            // This stage has no backend, so livemap is still retrying when it is stopped and the
            // stage is disposed.
            using (var down = new Stage(backend: false))
            {
                down.Run("stop livemap");
            }

            // The second stage has a backend but no livemap resource, so any livemap line could
            // only come from the first stage's retry loop still running.
            using var stage = new Stage(config: Config("api_local", "true", "Livemap.Server"));
            System.Threading.Thread.Sleep(5000); // reconnection delay is 2 s of wall time
            Assert.DoesNotContain(stage.BackendLines, l => l.StartsWith("livemap:"));
        }
    }
}
