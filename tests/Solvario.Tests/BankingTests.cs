using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using Xunit;

namespace Solvario.Tests
{
    /// <summary>
    /// Banking: the banking client, its server and the framework's economy
    /// handlers on the Host and the backend stand-in. Alice plays Jane Doe (cash 500, account 1 with
    /// 2500), Bob Sam Roe (cash 300).
    /// </summary>
    public class BankingTests
    {
        /// <summary>
        /// Teller is the Fleeca teller position that also appears in Loc, and Atm is a point next
        /// to an ATM.
        /// </summary>
        private const string Teller = "pos 150.04 -1040.38 29.37", Atm = "pos 150 -1032 29.37", Nui = "[p1 nui banking] ";
        /// <summary>
        /// After Q, each \' becomes \", so closestLoc is a JSON string holding the bank location
        /// object.
        /// </summary>
        private const string Loc = "{\\'BankType\\':\\'FLEECA\\',\\'BankPosition\\':{\\'X\\':150.04,\\'Y\\':-1040.38,\\'Z\\':29.37}}";

        /// <summary>
        /// Null passes through unchanged, which lets a theory row leave its setup line out.
        /// </summary>
        private static string Q(string s) => s?.Replace('\'', '"'); // rows write ' for "

        /// <summary>
        /// Cash is printed with one decimal, e.g. Cash(525) ends in "cash":525.0}.
        /// </summary>
        private static string Cash(int cash, int player = 1) => $"[p{player} nui banking] {{\"type\":\"UPDATE_CASH\",\"cash\":{cash}.0}}";

        /// <summary>
        /// Player 1 plays character 1 before the lines run. The caller disposes the stage.
        /// </summary>
        private static Stage AsJane(params string[] lines)
        {
            var stage = new Stage();
            stage.PlayAs(1, 1);
            stage.Run(lines);
            return stage;
        }

        [Fact]
        public void BlipsAtStartAreRemovedAndRestored()
        {
            using var stage = new Stage(backend: false);
            // The nine teller blips appear at start even with no backend.
            Assert.Equal(9, stage.Seen("[p1 blip]").Count(l => l.Contains("Bank Teller sprite 434")));

            var off = stage.Run("player 1", "event client PD:Client:Economy:toggleBlips [false]", "wait 500");
            Assert.Equal(9, off.Count(l => l.StartsWith("[p1 blip]") && l.EndsWith("removed")));

            var on = stage.Run("event client PD:Client:Economy:toggleBlips [true]", "wait 500");
            Assert.Equal(9, on.Count(l => l.StartsWith("[p1 blip]") && l.Contains("Bank Teller sprite 434")));
            Assert.Contains(on, l => l.EndsWith("Fleeca Bank Teller sprite 434 colour Green at (150.04, -1040.38, 29.37)"));
        }

        [Theory]
        [InlineData(Atm, "to access this ATM", "\"bankLoc\":null,\"isNearAtm\":true")]
        [InlineData(Teller, "to speak to this Bank Teller.", "\"bankLoc\":{\"BankType\":\"FLEECA\"")]
        public void HelpTextAndEOpenThePageWithTheApiAccounts(string place, string help, string where)
        {
            using var stage = new Stage();
            // There is no help text before a character is chosen. The mark is taken after this
            // check so only later help lines count.
            Assert.DoesNotContain(stage.Run("player 1", place, "wait 2000"), l => l.StartsWith("[p1 help]")); // no character yet
            int mark = stage.Host.LineCount;
            stage.PlayAs(1, 1);
            stage.Run("wait 2000");
            Assert.Contains("[p1 help] Press ~INPUT_CONTEXT~ " + help, stage.Seen("[p1 help]", mark));

            var lines = stage.Run("press E");
            Assert.Contains(lines, l => l.StartsWith(Nui + "{\"type\":\"BANKING_ENABLE_MAIN_UI\"") && l.Contains(where)
                && l.Contains("\"BankAccountName\":\"Personal Account\",\"BankAccountType\":\"FLEECA\",\"Balance\":2500.0"));
            Assert.Contains(Nui + "focus on", lines);
            stage.WaitForBackend("GET /api/economy/getCharactersAccounts/1 200");
        }

        /// <summary>
        /// Jane starts with 500 cash and 2500 in account 1. Opening Savings with 100 leaves 400.
        /// Closing account 1 pays out 500+2500=3000. Depositing 50 gives 450 cash and 2550 banked,
        /// and withdrawing 20 gives 520 and 2480. Renaming moves no cash.
        /// </summary>
        [Theory]
        [InlineData("CreateAccount {'name':'Savings','initDeposit':'100','closestLoc':'" + Loc + "'}",
            "account 2 for character 1, balance 100", 400, "{'BankAccountId':2,'BankAccountName':'Savings','BankAccountType':'FLEECA','Balance':100.0")]
        [InlineData("EditAccount {'id':'1','name':'Main'}", "PUT /api/economy/account/update/1 200", null, "'BankAccountName':'Main'")]
        [InlineData("DeleteAccount {'id':'1'}", "DELETE /api/economy/account/delete/1 200", 3000, "'bankAccounts':[]")]
        [InlineData("DepositCash {'id':'1','amount':'50'}", "account 1 balance 2550", 450, "'Balance':2550.0")]
        [InlineData("WithdrawCash {'id':'1','amount':'20'}", "account 1 balance 2480", 520, "'Balance':2480.0")]
        public void AccountJobsChangeTheApiAndCash(string post, string stored, int? cash, string shown)
        {
            (post, shown) = (Q(post), Q(shown));
            using var stage = AsJane(Teller, "wait 2000", "press E");
            int mark = stage.Host.LineCount;
            // The first word of post is the NUI callback name, e.g. DepositCash.
            Assert.Contains(Nui + "reply " + post.Split(' ')[0] + ": ok", stage.Run("nui banking " + post));

            stage.WaitForBackend(stored);
            Assert.Contains(stage.Seen(Nui + "{\"type\":\"BANKING_ENABLE_MAIN_UI\"", mark), l => l.Contains(shown));
            // Only jobs that move cash send UPDATE_CASH, and they send it exactly once.
            Assert.Equal(cash == null ? new string[0] : new[] { Cash(cash.Value) }, stage.Seen(Nui + "{\"type\":\"UPDATE_CASH\"", mark));
            if (cash != null) stage.WaitForBackend($"character 1 cash {cash}");
        }

        [Theory]
        [InlineData(null, "CreateAccount {'name':'123456789012345678901234567890123','initDeposit':'100','closestLoc':'" + Loc + "'}", "32 characters or less")]
        [InlineData(null, "EditAccount {'id':'1','name':'123456789012345678901234567890123'}", "32 characters or less")]
        [InlineData(null, "CreateAccount {'name':'Big','initDeposit':'600','closestLoc':'" + Loc + "'}", "You do not have enough cash right now")]
        [InlineData(null, "DepositCash {'id':'1','amount':'600'}", "You do not have enough cash right now")]
        [InlineData(null, "WithdrawCash {'id':'1','amount':'3000'}", "This account does not have enough cash right now")]
        [InlineData("event server PD:CB:Server:ModifyBankAccountBalance ['x',[1,-3000]]", "DeleteAccount {'id':'1'}", "You cannot close your account whilest you are overdraft.")]
        [InlineData(null, "CreateAccount {'name':'A','initDeposit':'100','closestLoc':''}", "There was an error creating your bank account")]
        [InlineData(null, "EditAccount {'id':'','name':'x'}", "An error occurred renaming your account")]
        [InlineData(null, "DeleteAccount {'id':'9'}", "An error occurred closing this account")]
        [InlineData(null, "DepositCash {'id':'1','amount':''}", "please ensure you have entered a valid amount")]
        [InlineData(null, "WithdrawCash {'id':'x','amount':'5'}", "please ensure you have entered a valid amount")]
        [InlineData(null, "DepositCash {'id':'1','amount':'-50'}", "please ensure you have entered a valid amount")]
        [InlineData(null, "WithdrawCash {'id':'1','amount':'-20'}", "please ensure you have entered a valid amount")]
        public void RefusalsShowTheirMessageAndChangeNothing(string before, string post, string message)
        {
            // A null setup becomes a zero wait, so Run always gets a first line. The overdraft row
            // takes account 1 from 2500 to -500 before the close.
            using var stage = AsJane(Q(before) ?? "wait 0", Teller, "wait 2000", "press E");

            var lines = stage.Run("nui banking " + Q(post));
            Assert.Contains(lines, l => l.StartsWith(Nui + "{\"type\":\"BANKING_ERROR_MESSAGE\"") && l.Contains(message));
            Assert.Contains(Nui + "reply " + post.Split(' ')[0] + ": error", lines);
            // A refusal neither redraws the page nor touches cash.
            Assert.DoesNotContain(lines, l => l.Contains("UPDATE_CASH") || l.Contains("BANKING_ENABLE_MAIN_UI"));
        }

        [Fact]
        public void CashHudFollowsCharacterToggleGameHudAndPauseMenu()
        {
            using var stage = AsJane();
            Assert.Contains(Cash(500), stage.Seen(Nui));

            string Hud(bool on) => Nui + $"{{\"type\":\"TOGGLE_HUD\",\"enabled\":{(on ? "true" : "false")}}}";
            Assert.Equal(new[] { Hud(false) }, stage.Run("event client PD:Client:Economy:ToggleHUD [false]"));
            // A peek shows the hidden HUD and hides it again within the 3.5 s wait. While the HUD
            // is enabled, a peek sends nothing.
            Assert.Equal(new[] { Hud(true) }, stage.Run("event client PD:Client:Economy:PeekHUD []"));
            Assert.Equal(new[] { Hud(false) }, stage.Run("wait 3500"));
            Assert.Equal(new[] { Hud(true) }, stage.Run("event client PD:Client:Economy:ToggleHUD [true]"));
            Assert.Empty(stage.Run("event client PD:Client:Economy:PeekHUD []"));
            // Both the game HUD and the pause menu hide the cash HUD and bring it back.
            Assert.Equal(new[] { Hud(false), Hud(true) }, stage.Run("hud off", "hud on"));
            Assert.Equal(new[] { Hud(false), Hud(true) }, stage.Run("pause on", "pause off"));
        }

        [Fact]
        public void ModifyCashAndPayServiceChangeCashThroughTheApi()
        {
            using var stage = AsJane();

            // 500 + 25 = 525. The page updates before the API call completes.
            Assert.Contains(Cash(525), stage.Run("event client PD:Client:ModifyCash [25]"));
            stage.WaitForBackend("PUT /api/economy/cash/update/1/25 200 (character 1 cash 525)");

            var paid = stage.Run("event client PD:Client:Economy:PayService [25]");
            Assert.Contains("[p1 chat] <FrameworkChatMsgGrey> You paid - $25", paid);
            Assert.Contains(Cash(500), paid);
            stage.WaitForBackend("PUT /api/economy/cash/update/1/-25 200 (character 1 cash 500)");

            // A forced update only redraws: whoever sent it has changed the API.
            Assert.Equal(new[] { Cash(999) }, stage.Run("event client PD:Client:ForceCashDisplayUpdate [999]"));
        }

        /// <summary>
        /// Character 1 has no job and gets 50 (500 → 550). Character 2 gets 250 as Officer and ends
        /// at 500.
        /// </summary>
        [Theory]
        [InlineData(1, "$50 in unemployment checks", 550)]
        [InlineData(2, "$250 for your job as: Officer", 500)]
        public void ClientAddsTheRankSalaryAndSaysSo(int characterId, string message, int cash)
        {
            using var stage = new Stage();
            stage.PlayAs(1, characterId);

            var lines = stage.Run("event client PD:Client:GiveSalary []");
            Assert.Contains("[p1 chat] <FrameworkChatMsgGreen> You received your hourly salary of " + message, lines);
            Assert.Contains(Cash(cash), lines);
            stage.WaitForBackend($"character {characterId} cash {cash}");
        }

        /// <summary>
        /// The server half, up to the PD:Client:GiveSalary it sends: the minute tick notes when it first
        /// sees a player with a department and pays once 7.5 minutes of wall clock have passed since. The
        /// Host fast-forwards game time only, so the test moves the noted time back 7.5 minutes.
        /// </summary>
        [Fact]
        public void ServerPaysAPlayerWithADepartmentAfterSevenAndAHalfMinutes()
        {
            using var stage = AsJane("wait 60000");
            var noted = stage.Host.Query(() => Paychecks(stage));
            Assert.Equal(new[] { "1" }, noted.Keys.ToArray()); // Bob has no character, so no department

            // One more minute is far short of 7.5, so nothing is paid.
            Assert.DoesNotContain(stage.Run("wait 60000"), l => l.Contains("salary"));

            stage.Host.Query(() => noted["1"] = noted["1"].AddMinutes(-7.5));
            // On the next tick the noted time is 7.5 minutes or more in the past, so only player 1
            // is paid.
            var lines = stage.Run("wait 60000");
            Assert.Contains("[p1 chat] <FrameworkChatMsgGreen> You received your hourly salary of $50 in unemployment checks", lines);
            Assert.DoesNotContain(lines, l => l.StartsWith("[p2 chat]"));
            stage.WaitForBackend("character 1 cash 550");
        }

        /// <summary>
        /// Reads a private field by reflection, so renaming _paycheckDict breaks this test. Keys
        /// are player ids as strings.
        /// </summary>
        private static ConcurrentDictionary<string, DateTime> Paychecks(Stage stage)
        {
            object main = stage.Script(0, "banking", "Framework.Banking.Server.Main");
            return (ConcurrentDictionary<string, DateTime>)main.GetType().GetField("_paycheckDict", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(main);
        }

        [Theory]
        [InlineData(null, "/givecash 2 100", "You have given $100 to Sam Roe")]
        [InlineData(null, "/givecash 2 10000", "You do not have enough cash to do this")]
        [InlineData(null, "/givecash 2 0", "You must enter a valid amount to send")]
        [InlineData(null, "/givecash 2 NaN", "You must enter a valid amount to send")]
        [InlineData(null, "/givecash 2", "Usage: /givecash [player id] [amount]")]
        [InlineData(null, "/pay x 5", "Usage: /pay [player id] [amount]")]
        [InlineData(null, "/pay 7 5", "Please enter a valid player id and ensure both you and the recipient have selected characters through the Framework")]
        [InlineData("pos 200 -1030 29.37", "/pay 2 5", "You must be close to the recipient to give them cash")]
        public void GiveCashBetweenNearbyPlayersAndItsRefusals(string before, string command, string message)
        {
            using var stage = new Stage();
            // Bob plays character 4 with 300 cash, Jane character 1 with 500.
            stage.PlayAs(2, 4);
            stage.PlayAs(1, 1);
            stage.Run(before ?? "wait 0", "wait 2000");

            var lines = stage.Run(command);
            Assert.Contains("[p1 chat] [^3Economy^7]: " + message, lines);
            // Every refusal is exactly one line, sent only to the giver.
            if (!message.StartsWith("You have given"))
            {
                Assert.Single(lines);
                return;
            }
            Assert.Contains("[p2 chat] [^3Economy^7]: You have been given $100 by Jane Doe", lines);
            Assert.Contains(Cash(400, 1), lines);
            Assert.Contains(Cash(400, 2), lines);
            // Giving 100 leaves Jane 500-100=400 and Bob 300+100=400.
            stage.WaitForBackend("character 1 cash 400");
            stage.WaitForBackend("character 4 cash 400");
        }

        [Fact]
        public void CloseHidesThePageAndGivesFocusBack()
        {
            using var stage = AsJane(Atm, "wait 2000", "press E");

            var lines = stage.Run("nui banking closeUI {}");
            // The order is fixed: hide the page, release focus, then reply. Jane is still at the
            // ATM, so its help text returns.
            Assert.Equal(new[] { Nui + "{\"type\":\"BANKING_DISABLE_UI\"}", Nui + "focus off", Nui + "reply closeUI: ok" }, lines.Take(3));
            Assert.Contains("[p1 help] Press ~INPUT_CONTEXT~ to access this ATM", lines);
        }
    }
}
