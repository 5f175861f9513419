using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using StandIn;
using Xunit;

namespace Solvario.Tests
{
    /// <summary>
    /// The framework resource (client and server): character screen, characters, settings, chat,
    /// AOP on the page, and the server API other scripts use.
    /// </summary>
    public class FrameworkTests
    {
        /// <summary>
        /// Start of the character screen message. LastScreen parses the most recent one.
        /// </summary>
        private const string Screen = "{\"type\":\"CORE_SEND_CHARACTERS_AND_DATA\"";
        private const string Nui = "[p1 nui framework] ";

        [Fact]
        public void StartShowsTheCharactersOfInGameDepartmentsAndTheCommandsToggleTheScreen()
        {
            using var stage = new Stage();

            // Alice: the primary department (Civilian, 4) first, the STAFF character (not in game) left out.
            JObject page = LastScreen(stage, 1);
            Assert.Equal(new[] { 1, 2 }, page["framework_user"].Select(c => (int)c["CharacterId"]));
            Assert.Equal(5, page["spawnlocations"].Count());
            Assert.True((bool)page["settings"]["IsCloudSpawningEnabled"]);

            stage.Run("player 1");
            foreach (string line in new[] { "/framework", "/changecharacter", "/selectcharacter", "/editcharacter", "event client PD:Client:Framework:ToggleUI" })
            {
                // Each command flips the screen, so the expected line depends on the last focus
                // line seen.
                bool wasOpen = stage.Host.Lines.Last(l => l.StartsWith(Nui + "focus")).EndsWith("on");
                var lines = stage.Run(line);
                Assert.Contains(wasOpen ? Nui + "{\"type\":\"CORE_HIDE_UI\"}" : Nui + "focus on", lines);
                Assert.Contains(lines, l => l.StartsWith(Nui + "focus " + (wasOpen ? "off" : "on")));
            }
        }

        [Fact]
        public void APlayerWithoutAWhitelistedUserGetsNoUser()
        {
            var config = HostConfig.Load();
            // Eve's identifiers match no whitelisted user, and she joins as p3.
            config.Players.Add(new PlayerConfig { Name = "Eve", Identifiers = new[] { "steam:110000100000099", "discord:200000000000000099" }, Position = new[] { 140f, -1030f, 29.37f } });
            using var stage = new Stage(config: config);

            Assert.Contains(stage.Seen("[p3 nui framework]"), l => l.Contains("\"type\":\"CORE_NO_USER\""));
            Assert.Contains("[p3 nui framework] focus on", stage.Seen("[p3 nui framework]")); // its Quit button can be used
            Assert.DoesNotContain(stage.Seen("[p3 nui framework]"), l => l.Contains(Screen));
        }

        [Fact]
        public void PlayingAsACharacterSetsTheStateAndSpawnsAtThePointOrInTheProperty()
        {
            using var stage = new Stage();

            var lines = stage.PlayAs(1, 1, x: "195.17", y: "-933.77", z: "30.69");

            Assert.Contains("[p1 chat] <FrameworkChatMsgGrey> You are now playing as Jane Doe (CIV)", lines);
            Assert.Contains("[p1 nui banking] {\"type\":\"UPDATE_CASH\",\"cash\":500.0}", lines); // CharacterChanged reached banking
            Assert.Contains("[p1 screen] switched out", lines);
            Assert.Contains("[p1 pos] (195.17, -933.77, 30.69) heading 0", lines);
            Assert.Contains(Nui + "{\"type\":\"CORE_HIDE_UI\"}", lines);
            var bag = stage.Host.Query(() => new Dictionary<string, string>(stage.Host.World.Bag("player:1")));
            // Bag values are stored as JSON: numbers bare, the name in quotes.
            Assert.Equal(("1", "4", "4", "\"Jane Doe\""), (bag["CharacterId"], bag["DepartmentId"], bag["DepartmentType"], bag["CharacterName"]));

            stage.Run("/framework");
            // /framework reopens the screen. With an ownership id the spawn goes to the property's
            // interior, not to a point.
            Assert.Contains("[p1 pos] (266.10, -1007.60, -101.00) heading 0", stage.PlayAs(1, 1, ownershipId: "1"));
            stage.WaitForBackend("GET /api/property/ownerships/1 200");
        }

        [Fact]
        public void EmptyCoordinatesPlayWhereThePlayerStands()
        {
            using var stage = new Stage();

            // Empty coordinates move nobody, yet the callback still replies ok.
            var lines = stage.PlayAs(1, 1, x: "", y: "", z: "");

            Assert.Contains("[p1 chat] <FrameworkChatMsgGrey> You are now playing as Jane Doe (CIV)", lines);
            Assert.Contains(Nui + "reply spawnAsAt: ok", lines);
            Assert.DoesNotContain(lines, l => l.StartsWith("[p1 pos]"));
        }

        [Fact]
        public void CreateAndDeleteRedrawTheListInItsOrder()
        {
            using var stage = new Stage();

            // The name must keep its non-ASCII letter. dob is month/day/year, so 03/15/1995
            // becomes 1995-03-15. The new character 5 is listed first.
            var created = stage.Run("player 1", "nui framework createNewCharacter {\"firstName\":\"Anaïs\",\"lastName\":\"Lee\",\"gender\":\"F\",\"money\":\"1000\",\"deptId\":\"4\",\"dob\":\"03/15/1995\"}");
            stage.WaitForBackend("POST /api/character/create 201 (character 5 Anaïs Lee)");
            Assert.Contains(Nui + "{\"type\":\"FRAMEWORK_SUCCESS_MESSAGE\",\"message\":\"Character successfully saved\"}", created);
            JObject page = LastScreen(stage, 1);
            Assert.Equal(new[] { 5, 1, 2 }, page["framework_user"].Select(c => (int)c["CharacterId"]));
            // Compared as text because LastScreen turns date parsing off.
            Assert.Equal("1995-03-15T00:00:00", (string)page["framework_user"][0]["DateOfBirth"]);

            var deleted = stage.Run("nui framework deleteCharacter {\"charid\":\"1\"}");
            stage.WaitForBackend("DELETE /api/character/delete/1 200");
            Assert.Contains(Nui + "{\"type\":\"FRAMEWORK_SUCCESS_MESSAGE\",\"message\":\"Character successfully deleted\"}", deleted);
            Assert.Equal(new[] { 5, 2 }, LastScreen(stage, 1)["framework_user"].Select(c => (int)c["CharacterId"]));
        }

        [Fact]
        public void EditStoresTheCharacterAndRedrawsTheList()
        {
            using var stage = new Stage();
            IReadOnlyList<string> lines;
            // TZ is process-wide, and ClearCachedData makes .NET read it again, both here and when
            // restoring. A zone ahead of UTC must not shift the date a day back.
            Environment.SetEnvironmentVariable("TZ", "Asia/Tokyo"); // the player's clock, ahead of UTC
            TimeZoneInfo.ClearCachedData();
            try
            {
                lines = stage.Run("player 1", "nui framework editExistingChar {\"firstName\":\"Janet\",\"lastName\":\"Doe\",\"gender\":\"F\",\"deptId\":\"4\",\"dob\":\"05/20/1991\",\"charid\":\"1\"}");
            }
            finally
            {
                Environment.SetEnvironmentVariable("TZ", null);
                TimeZoneInfo.ClearCachedData();
            }

            stage.WaitForBackend("PUT /api/character/update/1 200");
            Assert.Contains(Nui + "{\"type\":\"FRAMEWORK_SUCCESS_MESSAGE\",\"message\":\"Character successfully saved\"}", lines);
            JToken jane = LastScreen(stage, 1)["framework_user"].First(c => (int)c["CharacterId"] == 1);
            Assert.Equal(("Janet", "1991-05-20T00:00:00"), ((string)jane["FirstName"], (string)jane["DateOfBirth"]));
        }

        /// <summary>
        /// Each post lacks one required field: dob, charid and charid.
        /// </summary>
        [Theory]
        [InlineData("createNewCharacter {\"firstName\":\"A\",\"lastName\":\"B\",\"gender\":\"M\",\"money\":\"0\",\"deptId\":\"4\"}")]
        [InlineData("editExistingChar {\"firstName\":\"A\",\"lastName\":\"B\",\"gender\":\"M\",\"deptId\":\"4\",\"dob\":\"05/20/1991\"}")]
        [InlineData("deleteCharacter {}")]
        public void AMissingFieldGivesTheErrorMessageAndNoRequest(string post)
        {
            using var stage = new Stage();
            // Only backend lines after this count goes are checked for character requests.
            int before = stage.BackendLines.Count;

            var lines = stage.Run("player 1", "nui framework " + post);

            Assert.Contains(lines, l => l.StartsWith(Nui + "{\"type\":\"FRAMEWORK_ERROR_MESSAGE\""));
            Assert.DoesNotContain(stage.BackendLines.Skip(before), l => l.Contains("/api/character/"));
        }

        [Fact]
        public void CloudSettingIsStoredAndReadOnTheNextLoad()
        {
            using var stage = new Stage();

            // The two toggles leave the screen open again, loaded with the stored setting.
            stage.Run("player 1", "nui framework saveSettings {\"cloud\":\"false\"}", "/framework", "/framework");

            Assert.False((bool)LastScreen(stage, 1)["settings"]["IsCloudSpawningEnabled"]);
            var lines = stage.PlayAs(1, 1, x: "195.17", y: "-933.77", z: "30.69");
            Assert.Contains("[p1 pos] (195.17, -933.77, 30.69) heading 0", lines);
            // With cloud spawning off, the screen does not switch out before the spawn.
            Assert.DoesNotContain("[p1 screen] switched out", lines);
        }

        [Fact]
        public void OwnershipsOfACharacterComeFromTheApi()
        {
            using var stage = new Stage();

            var lines = stage.Run("player 1", "nui framework getOwnershipsFor {\"charid\":\"1\"}");

            Assert.Contains(lines, l => l.StartsWith(Nui + "{\"type\":\"CORE_SENT_OWNERSHIPS\",\"ownerships\":[{\"CharacterPropertyId\":1,"));
        }

        [Fact]
        public void CloseHidesTheScreenAndForceQuitLeavesTheGame()
        {
            using var stage = new Stage();

            var closed = stage.Run("player 1", "nui framework exitUI {}");
            Assert.Contains(Nui + "{\"type\":\"CORE_HIDE_UI\"}", closed);
            Assert.Contains(Nui + "focus off", closed);

            var quit = stage.Run("nui framework forceQuit {}");
            Assert.Contains(quit, l => l.StartsWith("[host] p1 Alice left"));
        }

        [Fact]
        public void ChatTemplatesAndAopOnThePage()
        {
            using var stage = new Stage(backend: false);

            var lines = stage.Run("player 1",
                "event client PD:Client:Framework:sendFrameworkMessageTemplate [1,\"grey\"]",
                "event client PD:Client:Framework:sendFrameworkMessageTemplate [3,\"red\"]",
                "event client PD:Client:Framework:sendFrameworkMessageTemplate [9,\"other\"]",
                "event client PD:Client:Framework:SendAop [\"\\\"Sandy Shores\\\"\"]",
                "event client PD:Client:Framework:SendAop [\" \"]");

            Assert.Contains(stage.Host.Lines, l => l == "[p1 chat] template FrameworkChatMsgRed");
            Assert.Equal(new[] { "[p1 chat] <FrameworkChatMsgGrey> grey", "[p1 chat] <FrameworkChatMsgRed> red", "[p1 chat] <FrameworkChatMsgGrey> other" },
                lines.Where(l => l.StartsWith("[p1 chat]")));
            Assert.Equal(new[] { Nui + "{\"type\":\"AOP_UPDATE\",\"aop\":\"Sandy Shores\"}" }, lines.Where(l => l.Contains("AOP_UPDATE")));
        }

        [Fact]
        public void OtherResourcesGetTheCurrentCharacter()
        {
            using var stage = new Stage();
            stage.PlayAs(1, 2);

            var (exported, sent) = stage.Host.Query(() =>
            {
                dynamic banking = stage.Script(1, "banking");
                dynamic fromExport = banking.Exports["framework"].GetCurrentCharacter();
                dynamic fromEvent = null;
                // TriggerEvent is static on BaseScript, so it is invoked with a null target on the
                // type found by walking the base classes.
                BaseScriptOf(banking).GetMethod("TriggerEvent").Invoke(null, new object[] { "GetCurrentCharacter", new object[] { new Action<object>(c => fromEvent = c) } });
                return ((string)fromExport.FirstName, (string)fromEvent.FirstName);
            });

            Assert.Equal(("John", "John"), (exported, sent));
        }

        [Fact]
        public void VehicleByPlateAnswersWithTheCallbackEvent()
        {
            using var stage = new Stage();
            var answers = new List<string>();
            stage.Host.Query(() =>
            {
                // This handler answers in place of the asker. The id is echoed back, and an
                // unknown plate gets an empty string after it.
                stage.Script(0, "aop").EventHandlers.Add("PD:Server:Framework:CB:GetVehicleByPlate", new Action<int, string>((id, vehicle) => answers.Add(id + " " + vehicle)));
                return 0;
            });

            stage.Run("event local PD:Server:Framework:GetVehicleByPlate [7,\"JD12ABC\"]", "event local PD:Server:Framework:GetVehicleByPlate [8,\"NOPE1\"]");

            Assert.Equal(2, answers.Count);
            Assert.StartsWith("7 {\"VehicleId\":1,", answers[0]);
            Assert.Contains("\"LicensePlate\":\"JD12ABC\"", answers[0]);
            Assert.Equal("8 ", answers[1]);
        }

        [Fact]
        public void PatrolLogEventsReachTheApi()
        {
            using var stage = new Stage();

            // Start and add-event are raised locally, while the end comes from player 1.
            stage.Run("event local PD:Server:Framework:StartPatrolLog [1]", "event local PD:Server:Framework:AddPatrolLogEvent [1,2]",
                "player 1", "event server PD:Server:Framework:EndPatrolLog [1]");

            stage.WaitForBackend("GET /api/cad/patrol/logs/start/1/solvario 200 (patrol log 1 started for user 1)");
            stage.WaitForBackend("GET /api/cad/patrol/logs/addEvent/1/2/solvario 200 (patrol log 1: event 1 character 2)");
            stage.WaitForBackend("GET /api/cad/patrol/logs/end/1/solvario 200 (patrol log 1 ended");
        }

        [Fact]
        public void CashUpdateReachesOnlyThePlayerPlayingTheCharacter()
        {
            using var stage = new Stage();
            stage.PlayAs(1, 1);
            stage.PlayAs(2, 4);

            var lines = stage.Run("event local PD:Server:UpdateCharacterCash [4,-10]");

            stage.WaitForBackend("PUT /api/economy/cash/update/4/-10 200 (character 4 cash 290)");
            Assert.Contains("[p2 nui banking] {\"type\":\"UPDATE_CASH\",\"cash\":290.0}", lines);
            Assert.DoesNotContain(lines, l => l.StartsWith("[p1 nui banking]"));

            // DefaultThreadCurrentCulture is process-wide, hence the reset in finally. The amount
            // must still travel as 2.5, and 290 + 2.5 = 292.5.
            CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("de-DE"); // a server with comma decimals
            try
            {
                lines = stage.Run("event local PD:Server:UpdateCharacterCash [4,2.5]");
            }
            finally
            {
                CultureInfo.DefaultThreadCurrentCulture = null;
            }
            stage.WaitForBackend("PUT /api/economy/cash/update/4/2.5 200 (character 4 cash 292.5)");
            Assert.Contains("[p2 nui banking] {\"type\":\"UPDATE_CASH\",\"cash\":292.5}", lines);
        }

        private static JObject LastScreen(Stage stage, int player)
        {
            string line = stage.Seen($"[p{player} nui framework] {Screen}").Last();
            // The substring drops the "[pN nui framework] " prefix. DateParseHandling.None keeps
            // dates as the text that was sent.
            return JsonConvert.DeserializeObject<JObject>(line.Substring(line.IndexOf('{')), new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });
        }

        private static Type BaseScriptOf(object script)
        {
            // The script's type must derive from a class named BaseScript, because the loop has no
            // other stop.
            Type t = script.GetType();
            while (t.Name != "BaseScript") t = t.BaseType;
            return t;
        }
    }
}
