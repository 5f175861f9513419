/*
 * Plays the Show ID commands through a Stage and checks what reaches each player. The checks cover
 * chat notices for the sender and JSON messages to the receiver's showid NUI. Most tests start
 * from a two-player stage with player 1 current, take a line-count mark and read only the lines
 * printed after it. The cards sent are parsed from the text after the first brace of each NUI
 * line. The tests cover the nearest-player range, the refusals that send no card, replaying the
 * last card, and the three ways the card is hidden.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Solvario.Tests
{
    /// <summary>
    /// Show ID (client and server): /id, showing a license, a fake ID or a badge to another
    /// player, the refusals, /viewlastid and hiding the card.
    /// </summary>
    public class ShowIdTests
    {
        /// <summary>
        /// The notice when no receiver is found, by id or by nearness.
        /// </summary>
        private const string NoOne = "[p1 notify] ~r~No one found to show your license to.";

        /// <summary>
        /// Players 1 and 2 pick characters 1 and 4, and player 1 is made current; the caller
        /// disposes the Stage.
        /// </summary>
        private static Stage JaneAndSam()
        {
            var stage = new Stage();
            stage.PlayAs(1, 1);
            stage.PlayAs(2, 4);
            stage.Run("player 1");
            return stage;
        }

        /// <summary>
        /// Single requires exactly one showid line for player 2 after the mark, so a duplicate or
        /// missing card fails here.
        /// </summary>
        private static JObject Shown(Stage stage, int mark)
        {
            string line = stage.Seen("[p2 nui showid]", mark).Single();
            return JObject.Parse(line.Substring(line.IndexOf('{')));
        }

        [Fact]
        public void IdShowsNameAndDateOfBirth()
        {
            using var stage = JaneAndSam();

            // /id only notifies the sender and sends no card.
            Assert.Contains("[p1 notify] ~o~Name: Jane Doe\\nDOB: 04/12/1990", stage.Run("/id"));
        }

        [Fact]
        public void ShowIdSendsTheLicenseToThatPlayer()
        {
            using var stage = JaneAndSam();
            int mark = stage.Host.LineCount;

            var lines = stage.Run("/showid 2");

            Assert.Contains("[p1 notify] ~o~Drivers License\\nName: Jane Doe\\nDOB: 04/12/1990", lines);
            var shown = Shown(stage, mark);
            Assert.Equal("SHOW_LICENSE", (string)shown["action"]);
            Assert.False((bool)shown["faked"]);
            // The receiver gets a headshot handle along with the license data.
            Assert.StartsWith("pedmugshot", (string)shown["headshot"]);
            var license = shown["license"];
            Assert.Equal(("Jane", "Doe", "DL-000001", "A00000001"),
                ((string)license["FirstName"], (string)license["LastName"], (string)license["DisplayId"], (string)license["LicenseId"]));
            // The sender's own UI gets no card.
            Assert.Empty(stage.Seen("[p1 nui showid]", mark));
        }

        [Fact]
        public async Task ShowIdSendsTheDriversLicenseWhenAnotherIsListedFirst()
        {
            using var stage = new Stage();
            using (var http = new HttpClient())
            {
                http.DefaultRequestHeaders.Add("X-SELTARIA-FIVEMKEY", "dev-api-key");
                // Adds a weapon license and then a drivers license for character 4, so the drivers
                // license is not first in the list.
                foreach (string type in new[] { "WEAPON", "DRIVERS" })
                {
                    var body = new StringContent("{\"id\":4,\"type\":\"" + type + "\"}", Encoding.UTF8, "application/json");
                    Assert.True((await http.PostAsync("http://127.0.0.1:5000/api/character/license", body)).IsSuccessStatusCode);
                }
            }
            // Running /framework twice has player 2 load the character list again with the new
            // licenses, before character 4 is picked.
            stage.Run("player 2", "/framework", "/framework");   // the list again, with the new licenses
            stage.PlayAs(2, 4);
            int mark = stage.Host.LineCount;

            stage.Run("/showid 1");

            string line = stage.Seen("[p1 nui showid]", mark).Single();
            // The card carries the drivers license number, not the weapon license listed ahead of
            // it.
            Assert.Equal("DL-000003", (string)JObject.Parse(line.Substring(line.IndexOf('{')))["license"]["DisplayId"]);
        }

        [Fact]
        public void ShowFakeIdSendsAGeneratedCardToTheNearestPlayer()
        {
            using var stage = JaneAndSam();

            // Fake cards are random, so three runs check the bounds more than once.
            for (int i = 0; i < 3; i++)
            {
                int mark = stage.Host.LineCount;
                stage.Run("/showfakeid");

                var shown = Shown(stage, mark);
                Assert.True((bool)shown["faked"]);
                var l = shown["license"];
                Assert.Contains($"[p1 notify] ~o~Fake ID\\nName: {l["FirstName"]} {l["LastName"]}", stage.Seen("[p1 notify]", mark).Single());
                // Random numbers have the shapes shown: a ten-digit display id and a license id
                // with four random digits.
                Assert.Matches(new Regex(@"^\d{10}$"), (string)l["DisplayId"]);
                Assert.Matches(new Regex(@"^A0000\d{4}$"), (string)l["LicenseId"]);
                Assert.Equal("F", (string)l["Gender"]);
                DateTime dob = (DateTime)l["Dob"], issued = (DateTime)l["Issued"], expires = (DateTime)l["Expires"];
                // The birth year is fixed and month and day stay in bounds; issue dates fall 1 to
                // 7 years back and expiry dates 1 to 7 years ahead.
                Assert.True(dob.Year == 1990 && dob.Month <= 11 && dob.Day <= 27);
                Assert.InRange(issued.Year, DateTime.Now.Year - 7, DateTime.Now.Year - 1);
                Assert.InRange(expires.Year, DateTime.Now.Year + 1, DateTime.Now.Year + 7);
                Assert.True(issued.Month <= 11 && issued.Day <= 27 && expires.Month <= 11 && expires.Day <= 27);
            }
        }

        [Fact]
        public void ShowBadgeSendsTheOfficersBadge()
        {
            using var stage = new Stage();
            // Character 2 has a badge, so player 1 can show it.
            stage.PlayAs(1, 2);
            int mark = stage.Host.LineCount;

            var lines = stage.Run("/showbadge 2");

            Assert.Contains("[p1 notify] ~o~Badge: Officer John Smith", lines);
            var shown = Shown(stage, mark);
            Assert.Equal("SHOW_BADGE", (string)shown["action"]);
            // The badge is compared as compact JSON, so property order and number types must
            // match.
            Assert.Equal("{\"FirstName\":\"John\",\"LastName\":\"Smith\",\"DepartmentId\":1,\"PhoneNumber\":\"1\",\"WebsiteId\":1001,\"UnitNumber\":\"1A-01\",\"Rank\":\"Officer\"}",
                shown["badge"].ToString(Newtonsoft.Json.Formatting.None));
        }

        [Theory]
        [InlineData(5, 0, true)]
        [InlineData(5.6, 0, false)]
        [InlineData(2, 40, true)]
        public void TheNearestPlayerIsWithinAbout5Point5MetresIn2D(double dx, double dz, bool found)
        {
            using var stage = JaneAndSam();
            // Player 2 is placed dx east of player 1 and dz above them.
            stage.Run("player 2", FormattableString.Invariant($"pos {150 + dx} -1030 {29.37 + dz}"), "wait 1000", "player 1");
            int mark = stage.Host.LineCount;

            var lines = stage.Run("/showid");

            // 5 units is in range and 5.6 is not; 2 units across with 40 up is in range, so height
            // is ignored.
            Assert.Equal(found, stage.Seen("[p2 nui showid]", mark).Any());
            Assert.Equal(!found, lines.Contains(NoOne));
        }

        [Theory]
        [InlineData(1, 1, "/showid 7", NoOne)]
        [InlineData(2, 0, "/showid 1", "[p2 notify] ~r~Unable to find your character. Please ensure it is a civilian character setup through the framework and DMV with a license.")]
        [InlineData(2, 4, "/showid 1", "[p2 notify] ~r~You do not have a Drivers License. Create one with \"/dmv\", then resleect the character.")]
        [InlineData(2, 4, "/showfakeid 1", "[p2 notify] ~r~You do not have a Drivers License. Create one with \"/dmv\", then resleect the character.")]
        [InlineData(1, 1, "/showbadge 2", "[p1 notify] ~r~You do not have a Badge.")]
        [InlineData(1, 2, "event client PD:Framework:UserChanged [\"null\"]\n/showbadge 2", "[p1 notify] ~r~Unable to find your portal account. This can only be fixed by reconnecting.")]
        public void RefusalsSendNoCard(int p, int characterId, string commands, string refusal)
        {
            using var stage = new Stage();
            // Character id 0 means the player never picks a character.
            if (characterId != 0) stage.PlayAs(p, characterId);
            stage.Run($"player {p}");
            int mark = stage.Host.LineCount;

            // A newline splits a case into separate steps, such as an event followed by a command.
            var lines = stage.Run(commands.Split('\n'));

            Assert.Contains(refusal, lines);
            // No player's showid UI receives anything after the mark.
            Assert.Empty(stage.Seen("[p", mark).Where(l => l.Contains(" nui showid]")));
        }

        [Fact]
        public void ViewLastIdShowsTheLastCardAgain()
        {
            using var stage = JaneAndSam();
            // Player 2 receives a card, hides it with DELETE and then asks for it again.
            stage.Run("/showid 2", "player 2", "press DELETE");
            int mark = stage.Host.LineCount;

            stage.Run("/viewlastid");

            // The replayed card is the same license that was shown before.
            Assert.Equal("DL-000001", (string)Shown(stage, mark)["license"]["DisplayId"]);
        }

        [Theory]
        [InlineData("press DELETE")]
        [InlineData("pause on")]
        [InlineData("hud off")]
        public void TheCardHides(string hide)
        {
            using var stage = JaneAndSam();
            // Two cards arrive one after the other before player 2 hides them.
            stage.Run("/showid 2", "/showfakeid 2", "player 2");
            int mark = stage.Host.LineCount;

            stage.Run(hide, "wait 500");

            // One hide message clears the card, whichever card was last.
            Assert.Equal(new[] { "[p2 nui showid] {\"action\":\"HIDE_LICENSE\"}" }, stage.Seen("[p2 nui showid]", mark));
            // The help prompt is cleared once as well.
            Assert.Equal(new[] { "[p2 help] (none)" }, stage.Seen("[p2 help]", mark));
        }
    }
}
