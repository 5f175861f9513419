using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Solvario.Tests
{
    // The DMV portal: the government client's commands and page posts, through the framework server and
    // the backend, to the page.
    public class GovernmentTests
    {
        /// <summary>
        /// Matched with StartsWith, so this needs to be only the start of the chat line.
        /// </summary>
        private const string Refused = "[p1 chat] <FrameworkChatMsgRed> You must be playing as a Civilian character";
        private const string BadPlate = "invalid character ('O' or 'I')";
        private const string VehicleError = "An error occurred updating your vehicle details.", LicenseError = "An error occurred updating your license.";
        /// <summary>
        /// A constant may use one declared further down; the compiler orders them, so BlueAdder
        /// being below is fine.
        /// </summary>
        private const string Adder = "{\"plate\":\"AB12CDE\"," + BlueAdder + "\"stolen\":\"false\"}";
        private const string Current = "nui government registerCurrentVehicle {}";
        private const string BlueAdder = "\"colour\":\"Blue\",\"model\":\"ADDER\",";
        private const string Taken = "This license plate has already been registered";

        /// <summary>
        /// Cutting at the first '{' drops the "[pN nui government] " prefix. DateParseHandling.None
        /// keeps dates as the raw strings the page got, so StartsWith("2031-02-01") checks the sent
        /// text rather than a DateTime. A line without '{' makes IndexOf return -1 and Substring
        /// throw; the prefixes matched here all end in '{'.
        /// </summary>
        private static JObject Json(string line) => JsonConvert.DeserializeObject<JObject>(line.Substring(line.IndexOf('{')),
            new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });

        // The character of the last DMV_OPEN_UI the player's page got from the mark on.
        private static JObject Shown(Stage stage, int mark, int player = 1)
        {
            // Each later post reopens the page with the updated character, so only the last one is
            // current. Last() throws when nothing opened since the mark, which fails the test.
            string line = stage.Seen($"[p{player} nui government] {{\"action\":\"DMV_OPEN_UI\"", mark).Last();
            return (JObject)Json(line)["character"];
        }

        /// <summary>
        /// Keeps the order of the character's Vehicles array, which the edit test relies on.
        /// </summary>
        private static List<string> Plates(JObject character) =>
            character["Vehicles"].Select(v => (string)v["LicensePlate"]).ToList();

        /// <summary>
        /// Null when no error reached the page since the mark, so Equal and Contains fail rather
        /// than pass on nothing.
        /// </summary>
        private static string Error(Stage stage, int mark) =>
            stage.Seen("[p1 nui government] {\"action\":\"DMV_ERROR_MESSAGE\"", mark).Select(l => (string)Json(l)["message"]).LastOrDefault();

        [Fact]
        public void EachCommandOpensThePortalWithTheCivilian()
        {
            using var stage = new Stage();
            stage.PlayAs(1, 1);

            foreach (string command in new[] { "/dmv", "/gov", "/government", "/licenses" })
            {
                // Taken for each command, so every alias must open the portal itself rather than
                // passing on the previous one's page.
                int mark = stage.Host.LineCount;
                stage.Run(command);
                var jane = Shown(stage, mark);
                Assert.Equal("Jane", (string)jane["FirstName"]);
                Assert.Equal(new[] { "JD12ABC" }, Plates(jane));
                Assert.Equal("DL-000001", (string)jane["Licenses"][0]["DisplayId"]);
            }
        }

        [Fact]
        public void RefusedBeforeAnyCharacterAndForAFirstResponder()
        {
            using var stage = new Stage();
            // No character has been chosen yet when /dmv runs.
            var lines = stage.Run("player 1", "/dmv");
            Assert.Contains(lines, l => l.StartsWith(Refused));

            stage.PlayAs(1, 2);
            int mark = stage.Host.LineCount;
            lines = stage.Run("/gov");
            Assert.Contains(lines, l => l.StartsWith(Refused));
            // A refusal goes only to chat; the page gets no post at all.
            Assert.Empty(stage.Seen("[p1 nui government]", mark));
        }

        [Fact]
        public void RegistersTheCurrentVehicleAndRefusesATakenPlate()
        {
            using var stage = new Stage();
            stage.PlayAs(1, 1);
            int mark = stage.Host.LineCount;
            // The model comes in as "sultan" and is checked as "SULTAN" below.
            stage.Run("/dmv", "vehicle sultan SUL123 Sedans MetallicRed", Current);

            var sultan = Shown(stage, mark)["Vehicles"].Single(v => (string)v["LicensePlate"] == "SUL123");
            Assert.Equal("SULTAN", (string)sultan["ModelName"]);
            Assert.Equal("MetallicRed", (string)sultan["Color"]);
            // Seed vehicle 1 is JD12ABC, so the new one gets id 2. The page is checked before the
            // backend write lands, hence the wait.
            stage.WaitForBackend("vehicle 2 SUL123 for character 1");

            mark = stage.Host.LineCount;
            // JD12ABC is Jane's seed plate. The refusal shows an error and does not reopen the
            // page.
            stage.Run("vehicle blista JD12ABC Sedans", Current);
            Assert.Equal(Taken, Error(stage, mark));
            Assert.Empty(stage.Seen("[p1 nui government] {\"action\":\"DMV_OPEN_UI\"", mark));
        }

        [Fact]
        public void RefusesNoVehicleABlacklistedClassAndOorIInThePlate()
        {
            using var stage = new Stage();
            stage.PlayAs(1, 1);
            stage.Run("/dmv");
            // A bicycle and a helicopter get the same message as no vehicle. The lower-case 'i' is
            // refused as well as the capital 'O'.
            var cases = new[]
            {
                ("vehicle none", "You are not in a valid vehicle"),
                ("vehicle bmx BMX123 Cycles", "You are not in a valid vehicle"),
                ("vehicle frogger HEL123 Helicopters", "You are not in a valid vehicle"),
                ("vehicle blista AB1O2 Sedans", BadPlate),
                ("vehicle blista ab1i2 Sedans", BadPlate),
            };
            foreach (var (vehicle, message) in cases)
            {
                int mark = stage.Host.LineCount;
                var lines = stage.Run(vehicle, Current);
                Assert.Contains(message, Error(stage, mark));
                Assert.Contains("[p1 nui government] reply registerCurrentVehicle: error", lines);
            }
            // No refused case may reach the register endpoint.
            Assert.DoesNotContain(stage.BackendLines, l => l.Contains("vehicle/register"));
        }

        [Fact]
        public void RegistersAVehicleByHandAsStolen()
        {
            using var stage = new Stage();
            stage.PlayAs(1, 1);
            int mark = stage.Host.LineCount;
            stage.Run("/dmv", "nui government registerVehicleManually {\"plate\":\"AB12CDE\"," + BlueAdder + "\"stolen\":\"true\"}");

            var adder = Shown(stage, mark)["Vehicles"].Single(v => (string)v["LicensePlate"] == "AB12CDE");
            Assert.Equal("ADDER", (string)adder["ModelName"]);
            Assert.Equal("Blue", (string)adder["Color"]);
            // A "true" stolen flag sets a StolenAt time on the vehicle.
            Assert.NotEqual(JTokenType.Null, adder["StolenAt"].Type);
            stage.WaitForBackend("vehicle 2 AB12CDE for character 1");
        }

        [Theory]
        [InlineData("registerVehicleManually", "{\"plate\":\"\"," + BlueAdder + "\"stolen\":\"false\"}", VehicleError)]
        [InlineData("registerVehicleManually", "{\"plate\":\"AB12CDE\"," + BlueAdder + "\"stolen\":\"yes\"}", VehicleError)]
        [InlineData("registerVehicleManually", "{\"plate\":\"AB12COE\"," + BlueAdder + "\"stolen\":\"false\"}", BadPlate)]
        [InlineData("editVehicle", "{\"vehicleId\":\"abc\",\"plate\":\"AB12CDE\"," + BlueAdder + "\"stolen\":\"false\"}", VehicleError)]
        [InlineData("editVehicle", "{\"vehicleId\":\"1\",\"plate\":\"JD12ABI\"," + BlueAdder + "\"stolen\":\"false\"}", BadPlate)]
        [InlineData("deleteVehicle", "{\"vehicleId\":\"\"}", "An error occurred deleting your vehicle.")]
        [InlineData("editLicenseState", "{\"state\":\"valid\",\"iss\":\"\",\"exp\":\"2031-02-01\",\"licenseId\":\"1\"}", LicenseError)]
        [InlineData("editLicenseState", "{\"state\":\"valid\",\"iss\":\"2024-02-01\",\"exp\":\"2031-02-01\",\"licenseId\":\"x\"}", LicenseError)]
        public void BadFieldsAreRefusedBeforeTheApi(string name, string body, string message)
        {
            using var stage = new Stage();
            stage.PlayAs(1, 1);
            int mark = stage.Host.LineCount;
            var lines = stage.Run("/dmv", $"nui government {name} {body}");

            Assert.Contains(message, Error(stage, mark));
            Assert.Contains($"[p1 nui government] reply {name}: error", lines);
            Assert.DoesNotContain(stage.BackendLines, l => l.Contains("/api/vehicle/") || l.Contains("/api/character/license"));
        }

        [Fact]
        public void EditsAVehicleAndRefusesATakenPlate()
        {
            using var stage = new Stage();
            stage.PlayAs(1, 1);
            // Registers AB12CDE as vehicle 2, so the second edit below has a plate to collide
            // with.
            stage.Run("/dmv", "nui government registerVehicleManually " + Adder);
            int mark = stage.Host.LineCount;
            stage.Run("nui government editVehicle {\"vehicleId\":\"1\",\"plate\":\"XY34ZZZ\",\"colour\":\"Green\",\"model\":\"BLISTA\",\"stolen\":\"true\"}");

            var shown = Shown(stage, mark);
            // The edited vehicle keeps its first place; only its fields change.
            Assert.Equal(new[] { "XY34ZZZ", "AB12CDE" }, Plates(shown));
            Assert.Equal("Green", (string)shown["Vehicles"][0]["Color"]);
            Assert.NotEqual(JTokenType.Null, shown["Vehicles"][0]["StolenAt"].Type);
            stage.WaitForBackend("PUT /api/vehicle/update/1 200");

            mark = stage.Host.LineCount;
            // Moving vehicle 1 onto vehicle 2's plate is refused like a new registration.
            stage.Run("nui government editVehicle {\"vehicleId\":\"1\",\"plate\":\"AB12CDE\",\"colour\":\"Green\",\"model\":\"BLISTA\",\"stolen\":\"false\"}");
            Assert.Equal(Taken, Error(stage, mark));
        }

        [Fact]
        public void DeletesAVehicle()
        {
            using var stage = new Stage();
            stage.PlayAs(1, 1);
            int mark = stage.Host.LineCount;
            var lines = stage.Run("/dmv", "nui government deleteVehicle {\"vehicleId\":\"1\"}");

            // JD12ABC was the only vehicle, so the list ends empty.
            Assert.Empty(Plates(Shown(stage, mark)));
            Assert.Contains("[p1 nui government] reply deleteVehicle: ok", lines);
            stage.WaitForBackend("DELETE /api/vehicle/delete/1 200");
        }

        [Fact]
        public void CreatesADriversLicenseAndRaisesCharacterChanged()
        {
            using var stage = new Stage();
            // Character 4 starts without a license, so Single below sees only the new one.
            stage.PlayAs(2, 4);
            int mark = stage.Host.LineCount;
            stage.Run("/dmv", "nui government createLicense {}");

            var license = (JObject)Shown(stage, mark, 2)["Licenses"].Single();
            Assert.Equal("DRIVERS", (string)license["LicenseType"]);
            // The seed's license is DL-000001, so the next one is DL-000002.
            Assert.Equal("DL-000002", (string)license["DisplayId"]);
            stage.WaitForBackend("license 2 DRIVERS for character 4");
            // The banking client hears the character change and redraws the cash.
            Assert.Contains(stage.Host.LinesFrom(mark), l => l.StartsWith("[p2 nui banking] {\"type\":\"UPDATE_CASH\""));
        }

        [Fact]
        public void AFailedCreationShowsTheErrorAndAddsNothing()
        {
            using var stage = new Stage();
            stage.PlayAs(1, 1);
            // The character is deleted while being played, so the API refuses the license.
            stage.Run("nui framework deleteCharacter {\"charid\":\"1\"}");
            // Waits for the delete to land, so the license request meets a character the API no
            // longer has.
            stage.WaitForBackend("DELETE /api/character/delete/1");
            int mark = stage.Host.LineCount;
            // The second /dmv reopens the page after the failure, so Shown reads the list as it
            // stands.
            stage.Run("/dmv", "nui government createLicense {}", "/dmv");

            Assert.Equal("An error occurred creating your license.", Error(stage, mark));
            Assert.Equal("DL-000001", (string)Shown(stage, mark)["Licenses"].Single()["DisplayId"]);
        }

        [Fact]
        public void ChangesTheStateAndDatesOfTheEditedLicense()
        {
            using var stage = new Stage();
            stage.PlayAs(1, 1);
            // A second license, so that the edit must find the license by its id.
            stage.Run("/dmv", "nui government createLicense {}");
            int mark = stage.Host.LineCount;
            stage.Run("nui government editLicenseState {\"state\":\"suspended\",\"iss\":\"2024-02-01\",\"exp\":\"2031-02-01\",\"licenseId\":\"2\"}");

            var licenses = Shown(stage, mark)["Licenses"];
            Assert.Equal(new[] { "DL-000001", "DL-000002" }, licenses.Select(l => (string)l["DisplayId"]));
            // Only the license with the sent id may change.
            Assert.Equal(JTokenType.Null, licenses[0]["SuspendedAt"].Type);
            Assert.NotEqual(JTokenType.Null, licenses[1]["SuspendedAt"].Type);
            // StartsWith, since the stored value may carry a time after the date.
            Assert.StartsWith("2031-02-01", (string)licenses[1]["ExpiresAt"]);
            stage.WaitForBackend("PUT /api/character/license/2 200");
            // Editing a license raises the character change too, so banking redraws here as well.
            Assert.Contains(stage.Host.LinesFrom(mark), l => l.StartsWith("[p1 nui banking] {\"type\":\"UPDATE_CASH\""));
        }

        [Fact]
        public void ClosesThePortal()
        {
            using var stage = new Stage();
            stage.PlayAs(1, 1);
            stage.Run("/dmv");
            var lines = stage.Run("nui government closeUI {}");

            // Sequence equality, so the order counts: the close post, then the focus release, then
            // the reply.
            Assert.Equal(new[] { "[p1 nui government] {\"action\":\"DMV_CLOSE_UI\"}", "[p1 nui government] focus off",
                "[p1 nui government] reply closeUI: ok" }, lines.Where(l => l.StartsWith("[p1 nui government]")));
        }
    }
}
