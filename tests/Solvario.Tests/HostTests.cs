using Xunit;

namespace Solvario.Tests
{
    /// <summary>
    /// The program starts: every resource on its side, chat set up and the bank blips drawn.
    /// </summary>
    public class HostTests
    {
        [Fact]
        public void StartsEveryResourceAndRoutesCommands()
        {
            using var stage = new Stage(backend: false);

            Assert.Contains(stage.Host.Lines, l => l.StartsWith("[p1 chat] template FrameworkChatMsgGreen"));
            Assert.Contains(stage.Host.Lines, l => l.StartsWith("[p2 blip]") && l.Contains("Fleeca Bank Teller"));

            var lines = stage.Run("player 1", "event client PD:Client:Framework:sendFrameworkMessageTemplate [2,\"hi\"]");
            Assert.Contains("[p1 chat] <FrameworkChatMsgGreen> hi", lines);
            Assert.DoesNotContain(lines, l => l.StartsWith("[p2 chat]"));
        }
    }
}
