/*
 * Drives a scripted Stage through the properties resource and checks the lines the host prints.
 * Players move onto the seeded addresses, press E and pick menu entries by index. The tests then
 * look for blips, markers, menus, notifications, screen fades, teleports and concealment changes,
 * and for the backend's log where a request reaches it. Some tests change ownerships over HTTP
 * before or during play, so the menu and sale paths meet data that differs from what the
 * character's list still holds. Two helpers write player 2's instance decorators and read back the
 * last concealment change, which is how the instancing tests tell whether player 1 sees him.
 */
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Solvario.Tests
{
    /// <summary>
    /// Properties on the Host. Seed: address 1 holds Apartment 1A (Jane Doe's, ownership 1)
    /// and Penthouse 1B (IPL); address 2 holds Garage 2A (200).
    /// </summary>
    public class PropertiesTests
    {
        /// <summary>
        /// Host commands that move the current player onto each address's marker; they are used as
        /// steps inside Run calls.
        /// </summary>
        private const string Address1 = "pos 160 -1030 29.37";
        private const string Address2 = "pos 165 -1025 29.37";
        /// <summary>
        /// The knock refusal when the resident is not counted as home; it is compared as a whole
        /// line, so the colour codes must match too.
        /// </summary>
        private const string NotHome = "[p2 notify] ~r~The owner is not home at the moment, come back later.~s~";

        // Whether player 1 has Bob concealed, from the last change printed.
        private static bool BobHidden(Stage stage) => stage.Seen("[p1 conceal] Bob").LastOrDefault()?.EndsWith("hidden") ?? false;

        // Sets Bob's instance decorators as his client would, lets the tick run and tells whether Alice hides him.
        private static bool HidesBobAt(Stage stage, int instance, bool preview)
        {
            // Host.Query takes a function with a result, so the lambda returns a dummy 0 after
            // writing the decorators.
            stage.Host.Query(() =>
            {
                // Writes straight into player 2's ped entry in the host world, under the decorator
                // names the instancing code compares.
                var decors = stage.Host.World.Get(stage.Host.World.Player(2).Ped).Decors;
                decors["currentinstance"] = instance;
                decors["previewmode"] = preview;
                return 0;
            });
            // The wait lets the instancing tick act on the new values; BobHidden reads only the
            // last concealment line, so a tick that changes nothing leaves the earlier answer
            // standing.
            stage.Run("wait 2000");
            return BobHidden(stage);
        }

        // Bob knocks at Jane Doe's door, the first resident at address 1.
        private static readonly string[] Knock = { "player 2", Address1, "wait 2000", "press E", "menu 1", "menu 0" };

        /// <summary>
        /// Blip and marker state follows whichever character the player picks, and it is redrawn on
        /// each pick.
        /// </summary>
        [Fact]
        public void BlipsAndMarkersFollowTheCharactersProperties()
        {
            // Unlike the host test, this Stage is built with its defaults, so the backend's seed
            // data is loaded.
            using var stage = new Stage();
            // Before any character is picked, address 1 shows as a plain white property blip.
            Assert.Contains("[p1 blip] #10 Property sprite 350 colour White at (160.00, -1030.00, 29.37)", stage.Host.Lines);

            // Character 1 owns Apartment 1A at address 1, so the same blip #10 is redrawn as an
            // owned, blue one.
            stage.PlayAs(1, 1);
            Assert.Contains("[p1 blip] #10 Owned Property sprite Safehouse colour Blue at (160.00, -1030.00, 29.37)", stage.Host.Lines);
            // A single marker line lists every nearby address: green for one the character owns,
            // blue for one they do not.
            Assert.Contains("[p1 marker] VerticalCylinder (160.00, -1030.00, 29.37) rgba(0,255,0,150); VerticalCylinder (165.00, -1025.00, 29.37) rgba(0,100,255,150)", stage.Host.Lines);
            // Moving 140 units east of address 1 and waiting leaves no marker near enough, so the
            // list prints empty.
            Assert.Contains("[p1 marker] (none)", stage.Run("pos 300 -1030 29.37", "wait 2000"));

            // The mark limits Seen to later lines, so the owned blip printed above cannot satisfy
            // the check.
            int mark = stage.Host.LineCount;
            // Character 2 owns nothing at address 1, so the blip goes back to plain white.
            stage.PlayAs(1, 2);
            Assert.Contains("[p1 blip] #10 Property sprite 350 colour White at (160.00, -1030.00, 29.37)", stage.Seen("[p1 blip]", mark));
        }

        /// <summary>
        /// The entries on each submenu depend on who owns what at the address.
        /// </summary>
        [Fact]
        public void TheMenuAtAnAddressListsOwnedAvailableAndResidents()
        {
            using var stage = new Stage();
            stage.PlayAs(1, 1);
            // A spot 1.8 units from the marker is close enough for the interaction prompt.
            Assert.Contains("[p1 help] Press ~INPUT_CONTEXT~ to interact with this property", stage.Run("pos 161.8 -1030 29.37", "wait 2000"));

            // Top menu entries are chosen by index: 0 enters, 1 owned, 2 available, 3 visit, 4
            // closes.
            Assert.Contains("[p1 menu] 1 Pillbox Hill Apartments: 0) Enter Your Property 1) Owned Properties [→→→] 2) Available Properties [→→→] 3) Visit Property [→→→] 4) ~r~Close Menu~s~", stage.Run("press E"));
            // Only the character's own ownership is listed here.
            Assert.Contains("[p1 menu] Manage Properties: 0) Apartment 1A [→→→] 1) ~o~Go Back~s~", stage.Run("menu 1"));
            // Each "menu back" returns to the top menu before the next pick; only the property
            // nobody holds is offered, with its price.
            Assert.Contains("[p1 menu] Available Properties: 0) Penthouse 1B [$150,000   →→→] 1) ~o~Go Back~s~", stage.Run("menu back", "menu 2"));
            // Lists residents of the address; each one is a possible knock target.
            Assert.Contains("[p1 menu] Visit Property: 0) Jane Doe 1) ~o~Go Back~s~", stage.Run("menu back", "menu 3"));
            // Picking Close ends the menu session.
            Assert.Contains("[p1 menu] closed", stage.Run("menu back", "menu 4"));
        }

        /// <summary>
        /// Garage 2A costs 200; character 4 starts with 300 cash.
        /// </summary>
        [Fact]
        public void BuyingTakesThePriceAndSellingGivesThreeQuartersBack()
        {
            using var stage = new Stage();
            // The path 0, 0, 1 ends at the purchase confirmation, where entry 0 accepts and entry
            // 1 cancels.
            stage.PlayAs(2, 4);
            stage.Run(Address2, "wait 2000", "press E", "menu 0", "menu 0", "menu 1");
            var bought = stage.Run("menu 0");
            Assert.Contains("[p2 notify] ~g~Successfully purchased Garage 2A~s~", bought);
            // 300 minus the 200 price leaves 100.
            Assert.Contains("[p2 nui banking] {\"type\":\"UPDATE_CASH\",\"cash\":100.0}", bought);
            // The new ownership gets its own blip #11 at address 2, drawn as owned.
            Assert.Contains("[p2 blip] #11 Owned Property sprite Safehouse colour Blue at (165.00, -1025.00, 29.37)", bought);
            // Waits until the backend has recorded the new ownership, so the sale that follows has
            // something to delete.
            stage.WaitForBackend("ownership 2: character 4 owns property 3");

            // Owned Properties, then the garage, then the sale confirmation.
            stage.Run("press E", "menu 1", "menu 0", "menu 1");
            var sold = stage.Run("menu 0");
            // Three quarters of 200 is 150, and 100 plus 150 gives the 250 shown in the cash
            // update.
            Assert.Contains("[p2 notify] ~g~Successfully sold Garage 2A for $150~s~", sold);
            Assert.Contains("[p2 nui banking] {\"type\":\"UPDATE_CASH\",\"cash\":250.0}", sold);
            Assert.Contains("[p2 blip] #11 Property sprite 350 colour White at (165.00, -1025.00, 29.37)", sold);
            // The sale also removes ownership 2 on the backend.
            stage.WaitForBackend("DELETE /api/property/ownership/2 200");
        }

        /// <summary>
        /// A sale the backend rejects must leave the cash alone.
        /// </summary>
        [Fact]
        public async Task ASaleTheApiRefusesGivesNoCash()
        {
            using var stage = new Stage();
            stage.PlayAs(1, 1);
            using (var http = new HttpClient())   // the ownership ends elsewhere while Jane's list still holds it
            {
                // The backend rejects requests that lack this key header.
                http.DefaultRequestHeaders.Add("X-SELTARIA-FIVEMKEY", "dev-api-key");
                // Deletes ownership 1 on the backend, so the sale request below is refused.
                Assert.True((await http.DeleteAsync("http://127.0.0.1:5000/api/property/ownership/1")).IsSuccessStatusCode);
            }
            stage.Run(Address1, "wait 2000", "press E", "menu 1", "menu 0", "menu 1");
            var lines = stage.Run("menu 0", "wait 1000");
            // The refusal turns into an error notice, with no cash update and no success message.
            Assert.Contains("[p1 notify] ~r~Could not sell property~s~", lines);
            Assert.DoesNotContain(lines, l => l.Contains("UPDATE_CASH") || l.Contains("Successfully sold"));
        }

        /// <summary>
        /// Refusals before any request: no cash, or a declined confirmation.
        /// </summary>
        [Theory]
        [InlineData("Apartment 1A", "~r~Insufficient funds~s~")]  // 25000 against Sam's 300
        [InlineData("Garage 2A", "[p2 menu] closed")]              // confirmation cancelled
        public void NoPurchaseWithoutTheCashOrTheConfirmation(string property, string seen)
        {
            using var stage = new Stage();
            stage.PlayAs(2, 4);
            // Character 4 goes to the address that holds the property under test.
            stage.Run(property == "Garage 2A" ? Address2 : Address1, "wait 2000", "press E", "menu 0", "menu 0", "menu 1");
            // Entry 1 at the confirmation: for the garage this cancels, and for Apartment 1A the
            // 25000 price exceeds 300 cash, so it is refused first.
            var lines = stage.Run("menu 1", "wait 1000");
            Assert.Contains(lines, l => l.EndsWith(seen));
            Assert.DoesNotContain(lines, l => l.Contains("purchased") || l.Contains("UPDATE_CASH"));
            // In both cases the backend never sees an ownership request.
            Assert.DoesNotContain(stage.BackendLines, l => l.Contains("POST /api/property/ownership"));
        }

        /// <summary>
        /// Both ways into an owned property must end in the same instanced interior.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void EnteringAnOwnedPropertyInstancesThePlayer(bool fromCharacterScreen)
        {
            using var stage = new Stage();
            if (fromCharacterScreen)
            {
                // The extra "1" at character selection puts the character straight into property
                // 1.
                stage.PlayAs(1, 1, "1");
            }
            else
            {
                stage.PlayAs(1, 1);
                // Entry 0 on the top menu is Enter Your Property.
                stage.Run(Address1, "wait 2000", "press E", "menu 0");
            }
            stage.Run("wait 2000");
            // Both paths end at the same interior spot with the screen faded back in.
            Assert.Contains("[p1 pos] (266.10, -1007.60, -101.00) heading 0", stage.Host.Lines);
            Assert.Contains("[p1 screen] faded in", stage.Host.Lines);
            // Player 2 is outside the instance, so player 1's client conceals him.
            Assert.True(BobHidden(stage));

            // the server knows the owner is home: a knock reaches her
            stage.PlayAs(2, 4);
            // Knock walks character 4 to address 1, opens Visit Property and knocks at the first
            // resident.
            stage.Run(Knock);
            // Reaching the owner proves the server recorded her as home on entry.
            Assert.Contains("[p1 notify] ~y~Bob~s~ is at your door!", stage.Seen("[p1 notify]"));
        }

        /// <summary>
        /// The screen must fade back in even when the ownership has no usable coordinate.
        /// </summary>
        [Fact]
        public void AnOwnershipWithoutACoordinateFadesTheScreenBackIn()
        {
            using var stage = new Stage();
            // An ownership with only ids and a name, and no coordinates or interior data.
            string ownership = JsonConvert.SerializeObject(new { CharacterPropertyId = 1, Property = new { PropertyId = 1, PropertyName = "Apartment 1A" } });

            // Sent to player 1's client directly, skipping the menu.
            var lines = stage.Run("player 1", "event client PD:Client:Properties:EnterProperty " + JsonConvert.SerializeObject(new[] { ownership }), "wait 1000");

            // Exactly one fade out and one fade in, so the player is not left on a black screen.
            Assert.Equal(new[] { "[p1 screen] faded out", "[p1 screen] faded in" }, lines.Where(l => l.StartsWith("[p1 screen]")));
        }

        /// <summary>
        /// A second ownership at the same address turns the enter entry into a chooser.
        /// </summary>
        [Fact]
        public async Task SeveralOwnedPropertiesAtAnAddressAreChosenFrom()
        {
            using var stage = new Stage();
            using (var http = new HttpClient())
            {
                http.DefaultRequestHeaders.Add("X-SELTARIA-FIVEMKEY", "dev-api-key");
                // Gives character 1 the penthouse too before playing, so address 1 now holds two
                // of her ownerships.
                var body = new StringContent("{\"PropertyId\":2,\"CharacterId\":1}", Encoding.UTF8, "application/json");
                Assert.True((await http.PostAsync("http://127.0.0.1:5000/api/property/ownership", body)).IsSuccessStatusCode);
            }
            stage.PlayAs(1, 1);
            stage.Run(Address1, "wait 2000");
            // With two ownerships, entry 0 becomes a submenu instead of entering directly.
            Assert.Contains(stage.Run("press E"), l => l.StartsWith("[p1 menu] 1 Pillbox Hill Apartments: 0) Your Properties [→→→] 1) Owned Properties"));
            // Both are listed with their prices, and the last entry goes back.
            Assert.Contains("[p1 menu] 1 Pillbox Hill Apartments: 0) Apartment 1A [$25,000] 1) Penthouse 1B [$150,000] 2) ~o~Go Back~s~", stage.Run("menu 0"));

            // Choosing the penthouse loads its IPL and moves the player to its interior spot.
            var lines = stage.Run("menu 1", "wait 2000");
            Assert.Contains("[p1 ipl] loaded apa_v_mp_h_01_a", lines);
            Assert.Contains("[p1 pos] (-786.87, 315.76, 217.64) heading 270", lines);
        }

        /// <summary>
        /// Character 4 previews an unowned property from the menu.
        /// </summary>
        [Fact]
        public void PreviewingShowsTheInteriorAndReturnsToWhereItStarted()
        {
            using var stage = new Stage();
            stage.PlayAs(2, 4);
            // Entries 0 then 1 lead to the penthouse listing, and entry 0 starts the preview.
            stage.Run(Address1, "wait 2000", "press E", "menu 0", "menu 1");
            var lines = stage.Run("menu 0", "wait 2000");
            Assert.Contains("[p2 ipl] loaded apa_v_mp_h_01_a", lines);
            Assert.Contains("[p2 notify] ~y~Previewing Penthouse 1B~s~", lines);
            Assert.Contains("[p2 pos] (-786.87, 315.76, 217.64) heading 270", lines);

            // Pressing E during the preview ends it: the IPL is removed and the player returns to
            // the door at address 1.
            lines = stage.Run("press E", "wait 2000");
            Assert.Contains("[p2 ipl] removed apa_v_mp_h_01_a", lines);
            Assert.Contains("[p2 pos] (160.00, -1030.00, 29.37) heading 0", lines);
        }

        /// <summary>
        /// Leaving by the exit or by being moved away must both end the instance.
        /// </summary>
        [Theory]
        [InlineData("press E")]                 // the exit marker
        [InlineData(Address2)]                  // the interior scene is lost
        public void LeavingShowsOthersAgainAndTellsTheServer(string leave)
        {
            using var stage = new Stage();
            stage.PlayAs(1, 1, "1");
            stage.Run("wait 2000");
            Assert.True(BobHidden(stage));

            // Player 1 is made current again, because Run actions belong to the current player.
            var lines = stage.Run("player 1", leave, "wait 2000");
            if (leave == "press E")
            {
                // Only the exit marker places the player at the door with heading 90; moving to
                // address 2 prints no such position.
                Assert.Contains("[p1 pos] (160.00, -1030.00, 29.37) heading 90", lines);
            }
            // After leaving, player 2 is shown again.
            Assert.False(BobHidden(stage));
            stage.PlayAs(2, 4);
            // The server no longer counts the owner as home, so a knock is refused.
            Assert.Contains(NotHome, stage.Run(Knock));
        }

        /// <summary>
        /// An instancing tick that runs after the exit must not conceal anyone again.
        /// </summary>
        [Fact]
        public void ATickRunDueAfterLeavingHidesNoOne()
        {
            using var stage = new Stage();
            stage.PlayAs(1, 1, "1");
            // Instance 1002 differs from player 1's, so player 2 is hidden before the exit.
            Assert.True(HidesBobAt(stage, 1002, false));   // Bob inside another instance
            stage.Run("player 1", "press E", "wait 2000");
            Assert.False(BobHidden(stage));

            // the run of the instancing tick that was already due in the frame of the exit
            stage.Host.Query(() =>
            {
                // Player 1's properties script object, as loaded by the host.
                object main = stage.Script(1, "properties");
                // Calls the private InstancingTick by reflection, as a run already queued in the
                // frame of the exit would.
                return main.GetType().GetMethod("InstancingTick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(main, null);
            });
            stage.Run("wait 2000");
            // Even after that run and two more seconds, player 2 stays visible.
            Assert.False(BobHidden(stage));
        }

        /// <summary>
        /// The test cases treat 1001 as player 1's own instance.
        /// </summary>
        [Theory]
        [InlineData(0, false, true)]       // owner inside, Bob outside
        [InlineData(1001, false, false)]   // same instance
        [InlineData(0, true, true)]        // Bob previewing
        public void InsideAnInstanceOnlyItsPlayersAreSeen(int bobInstance, bool bobPreview, bool hidden)
        {
            using var stage = new Stage();
            stage.PlayAs(1, 1, "1");
            // Player 2 is hidden first, so the next check starts from a known state.
            Assert.True(HidesBobAt(stage, 1002, false));   // another instance
            // Being outside hides him, as does previewing; sharing instance 1001 shows him.
            Assert.Equal(hidden, HidesBobAt(stage, bobInstance, bobPreview));
        }

        /// <summary>
        /// A previewer sees outsiders and other previewers, but not players in an instance.
        /// </summary>
        [Theory]
        [InlineData(0, false, false)]      // Bob outside
        [InlineData(0, true, false)]       // Bob previewing too
        public void APreviewerSeesOutsidersAndPreviewersOnly(int bobInstance, bool bobPreview, bool hidden)
        {
            using var stage = new Stage();
            stage.PlayAs(1, 1);
            // Entries 2, 0, 0 start a preview of the penthouse as character 1.
            stage.Run(Address1, "wait 2000", "press E", "menu 2", "menu 0", "menu 0");
            // Another player in instance 1003 is hidden from the previewer.
            Assert.True(HidesBobAt(stage, 1003, false));   // inside an instance
            Assert.Equal(hidden, HidesBobAt(stage, bobInstance, bobPreview));
        }

        /// <summary>
        /// The owner answers with Y or N; no answer within the wait counts as a denial.
        /// </summary>
        [Theory]
        [InlineData("press Y", "granted you access")]
        [InlineData("press N", "denied you access")]
        [InlineData("wait 16000", "denied you access")]
        public void TheOwnerAtHomeAnswersAKnock(string answer, string seen)
        {
            using var stage = new Stage();
            stage.PlayAs(1, 1, "1");
            stage.PlayAs(2, 4);
            Assert.Contains("[p2 notify] ~g~You knocked at the door! Waiting for a response from the owner...~s~", stage.Run(Knock));
            Assert.Contains("[p1 notify] ~y~Bob~s~ is at your door!", stage.Seen("[p1 notify]"));

            // only the owner knocked at may answer
            Assert.DoesNotContain(stage.Run("event server PD:Server:Properties:RespondToKnock [2,true]"), l => l.StartsWith("[p2 notify]"));

            // As player 1: Y grants, N denies, and 16 seconds without an answer also denies.
            var lines = stage.Run("player 1", answer, "wait 2000");
            Assert.Contains(lines, l => l.StartsWith("[p2 notify]") && l.Contains("Jane Doe " + seen));
            // Only a grant moves player 2 to the interior and tells the owner he entered.
            Assert.Equal(answer == "press Y", lines.Contains("[p2 pos] (266.10, -1007.60, -101.00) heading 0"));
            Assert.Equal(answer == "press Y", lines.Contains("[p1 notify] ~g~Bob has entered your property~s~"));
        }

        /// <summary>
        /// A visitor inside the interior does not make the owner count as home.
        /// </summary>
        [Fact]
        public void AVisitorLetInIsNotTakenForTheOwner()
        {
            using var stage = new Stage();
            stage.PlayAs(1, 1, "1");
            stage.PlayAs(2, 4);
            stage.Run(Knock);
            // Player 1 lets player 2 in and then leaves through the exit marker.
            stage.Run("player 1", "press Y", "wait 2000", "press E", "wait 2000");   // Bob is let in, Jane leaves

            // Sent while player 1 is current: an entry request for the residence at address 1, now
            // empty of its owner.
            var lines = stage.Run("event server PD:Server:Properties:RequestEntry [1]");
            // The requester is told the owner is not home, even though the visitor is still
            // inside.
            Assert.Contains("[p1 notify] ~r~The owner is not home at the moment, come back later.~s~", lines);
            // The visitor inside gets nothing, because he is not taken for the owner.
            Assert.DoesNotContain(lines, l => l.StartsWith("[p2 notify]"));
        }

        /// <summary>
        /// A dropped owner leaves no instance or pending knock behind.
        /// </summary>
        [Fact]
        public void ADroppedOwnersInstanceAndKnocksAreCleared()
        {
            using var stage = new Stage();
            stage.PlayAs(1, 1, "1");
            stage.PlayAs(2, 4);
            stage.Run(Knock);
            // The forceQuit message from the framework UI stands for player 1 leaving.
            stage.Run("player 1", "nui framework forceQuit {}", "wait 1000");

            // The knock from before is gone, and a new one finds no one home.
            Assert.Contains(NotHome, stage.Run(Knock));
        }
    }
}
