using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    /// <summary>Job 9: the Minigame subclasses (AML with its tutorial, Complaints, CyberSecurity, DAPR, Equality, TCF,
    /// FCAC), each chosen by GeneralData.MinigameSetup for the course whose mnemonic ends its panel's name.</summary>
    public class MinigameTests
    {
        /// <summary>A player of that course signed in (the course's question data fetched as it signs in), every quiz
        /// topic behind them (a call: the next topic is the minigame's, id 100), past the
        /// minigame's intro: the minigame's first screen.</summary>
        static Player AtMinigame(Server server, string mnemonic, string email, out string screen, float wait = 1, params string[] sets)
        {
            string pin = server.Register(email, mnemonic);
            string data = Player.NewDataDir();
            Player player = new Player("course", server.Url, data, new[] { "--set", "CourseDataLoader.courseData.CourseMnemonic = " + mnemonic }.Concat(sets).ToArray());
            screen = player.Do($"type SignIn/Email/email {email}\nclick SignIn/Email/SignIn\nwait 2\ntype EnterPin/pin {pin}\nclick EnterPin/Next\nwait 3");
            if (screen.Contains("ChooseAvatar/Done")) player.Do("click ChooseAvatar/Done\nwait 3");
            screen = player.Do("call ComplianceGame SetTopicByID 100\nclick Continue_Welcome/Play\nwait 1");
            Assert.Contains($"MinigameIntro_{mnemonic}/text: text \"Answer each question before the time runs out.", screen);
            screen = player.Do($"click MinigameIntro_{mnemonic}/Start\nwait {wait}");
            return player;
        }

        /// <summary>The button whose text shows that answer (answer slots are shuffled).</summary>
        static string Button(string screen, string answer) =>
            Regex.Match(screen, $@"(\S+)/text: text ""{Regex.Escape(answer)}""").Groups[1].Value;

        /// <summary>The summary: one smiley an answer (in the order answered), stars, a comment, Continue.</summary>
        static void AssertSummary(string screen, string panel, params string[] smileys)
        {
            Assert.Equal(smileys, Regex.Matches(screen, $@"{panel}/Summary/Smileys/s\d+: image (\w+)").Select(m => m.Groups[1].Value));
            Assert.Contains($"{panel}/Summary/Stars/Star1: text \"+100\"", screen);
            Assert.Matches($@"{panel}/Summary/Comment/commentText: text ""\w", screen);
            Assert.Contains($"{panel}/Summary/Continue: button", screen);
        }

        /// <summary>The summary's score (its thousands separator aside) is the minigame topic's score the server got.</summary>
        static void AssertSummaryScoreSent(string screen, string email) =>
            Assert.Equal(Regex.Match(screen, "localScore: text \"([\\d,]+)\"").Groups[1].Value.Replace(",", ""),
                GameServer.ServerApp.Records(email, "topic_stats").Single(r => r["topic_id"] == "100")["score"]);

        [Fact]
        public void Aml_TutorialWalksTheFirstCustomer_ThenEachCustomerIsJudged_SummaryStatsAndGameOver()
        {
            using Server server = new Server();
            using Player player = AtMinigame(server, "amll", "aml@example.com", out string screen);
            Assert.Contains("Minigame_amll/personsName: text \"Sam Carter\"", screen);   // the tutorial's customer (kept first)
            Assert.Contains("Step1/t1: text \"Check each document of the customer.\"", screen);
            screen = player.Do("wait 5");
            Assert.DoesNotContain("Sam Carter", screen);
            bool firstIsAlex = screen.Contains("\"Alex Moore\"");   // the other customers come in a shuffled order
            for (int customer = 0; customer < 2; customer++)
            {
                if (screen.Contains("\"Alex Moore\""))   // Refer is right: the passport checks out, address and funds do not
                {
                    screen = player.Do("click Tab1/Good\nclick Tab2/No\nclick Tab3/No\nclick Minigame_amll/Refer\nwait 3");
                    Assert.Contains("WrongPopup/explanationText: text \"<color=#FFF568>Explanation:</color>\\nYou got passport, address and funds correct and correctly answered <b><i><nobr>REFER", screen);
                }
                else   // Jo Bloggs: accepting an expired passport is wrong
                {
                    Assert.Contains("\"Jo Bloggs\"", screen);
                    screen = player.Do("click Minigame_amll/Accept\nwait 3");
                    Assert.Contains("You should <b><i><nobr>REJECT</i></b>.</nobr>\"", screen);
                    Assert.Contains("Minigame_amll/scoreText: text \"-25\"", screen);   // the score shown goes down to this one's
                }
                screen = player.Do("click WrongPopup/OK\nwait 1");
            }
            screen = player.Do("wait 6");
            AssertSummary(screen, "Minigame_amll", firstIsAlex ? new[] { "happy", "sad" } : new[] { "sad", "happy" });
            // One stats record a customer, queued for POST /minigame_stats.
            List<string> stats = GameServer.ServerApp.Records("aml@example.com", "/minigame_stats").Select(r => r["minigame_stats"]).ToList();
            Assert.Equal(2, stats.Count);
            Assert.Contains(stats, s => s.Contains("\"id\": \"aml2\"") && s.Contains("\"answerButtonPressed\": 2"));
            Assert.Contains(stats, s => s.Contains("\"id\": \"aml3\"") && s.Contains("\"answerButtonPressed\": 0"));
            Assert.Contains("GameOver/Continue", player.Do("click Summary/Continue\nwait 1"));
        }

        [Fact]
        public void Aml_ARetriedRound_ShowsTheButtonsHandsAgain()
        {
            using Server server = new Server();
            using Player player = AtMinigame(server, "amll", "amlretry@example.com", out string screen, 6);
            for (int customer = 0; customer < 2; customer++)   // accepting is wrong for both customers
                player.Do("click Minigame_amll/Accept\nwait 3\nclick WrongPopup/OK\nwait 1");
            Assert.DoesNotContain("/hand: image hand", player.Do("wait 6"));   // the summary, which offers a retry
            screen = player.Do("click Summary/Retry\nwait 1\nclick MinigameIntro_amll/Start\nwait 1");
            Assert.Contains("Minigame_amll/Accept/hand: image hand", screen);
        }

        [Fact]
        public void Aml_ATutorialStepWithoutAnAnswer_HidesItsQuestionOverlayBeforeTheDecision()
        {
            string step = "GeneralData/Canvas/Minigame_amll/Tutorial/Step1";
            using Server server = new Server();
            using Player player = AtMinigame(server, "amll", "amltutorial@example.com", out string screen, 1,
                "--set", $"!{step}/QuestionOverlay: TextMeshProUGUI", "--set", $"{step}/QuestionOverlay.TextMeshProUGUI.text = Look here",
                "--set", $"{step}.Tutorial.overlays.1 = {step}/QuestionOverlay", "--set", $"{step}.Tutorial.answer = null");
            Assert.Contains("Step1/QuestionOverlay: text \"Look here\"", player.Do("wait 1"));
            screen = player.Do("wait 1");
            Assert.Contains("Step1/t4: text \"It checks out: tick it.\"", screen);
            Assert.DoesNotContain("QuestionOverlay", screen);
        }

        [Fact]
        public void Equality_AReportEndsItsPost_TheFeedEndsInTheSummary_WhoseScoreReachesTheServer()
        {
            using Server server = new Server();
            using Player player = AtMinigame(server, "equality", "equality@example.com", out string screen);
            // Ten posts, Pat's (report it) and Chris's (harmless) in turn; the first is ignored wrongly, the second reported.
            Assert.Equal(10, Regex.Matches(screen, @"Feed/\w+/Report: button").Count);
            screen = player.Do("click Tutorial/OK\nclick Ignore\nwait 1");
            Assert.Contains("Explanation/text: text \"This post discriminates and must be reported.\"", screen);
            player.Do("click Explanation/OK\nwait 1\nclick Report\nwait 1");
            for (int post = 3; post <= 10; post += 2)
                screen = player.Do("click Accept\nwait 1\nclick Ignore\nwait 1");
            screen = player.Do("wait 6");
            AssertSummary(screen, "Minigame_equality", new[] { "sad" }.Concat(Enumerable.Repeat("happy", 8)).ToArray());
            Assert.Contains("GameOver/Continue", player.Do("click Summary/Continue\nwait 1"));
            // The report is no answer: each answer's time bonus counts in the score sent as in the summary's
            AssertSummaryScoreSent(screen, "equality@example.com");
        }

        [Fact]
        public void CyberSecurity_EveryPageIsAsked_ALatePageIsOutOfTime_AWrongOneIsJudgedOnce()
        {
            using Server server = new Server();
            using Player player = AtMinigame(server, "cyber_security", "cyber@example.com", out string screen);
            Assert.Contains("Tutorial/text: text \"Spot the phishing e-mails.\"", screen);
            screen = player.Do("click Tutorial/Next\nclick Tutorial/Next\nwait 11");   // the first page's 10 s run out
            Assert.Contains("Explanation/title: text \"Out Of Time!\"", screen);
            Assert.Contains("Explanation/text: text \"Check the sender and the link before clicking.\"", screen);
            screen = player.Do("click Explanation/GotIt\nwait 1");
            Assert.Contains("Page2/Email Subject: text \"Team lunch on Friday\"", screen);
            screen = player.Do("click Page2/Spam\nwait 10");   // its explanation left open past the page's time
            Assert.Contains("Explanation/title: text \"Wrong\"", screen);
            screen = player.Do("click Explanation/GotIt\nwait 6");   // two wrong answers: no star
            Assert.Equal(new[] { "sad", "sad" }, Regex.Matches(screen, @"Smileys/s\d+: image (\w+)").Select(m => m.Groups[1].Value));
            // Retried, both pages answered at once: the round's time sent is the retry's alone, without the first 10 s page.
            player.Do("click Summary/Retry\nwait 1\nclick MinigameIntro_cyber_security/Start\nwait 1\nclick Tutorial/Next\nclick Tutorial/Next\nwait 1");
            Assert.Contains("Summary/Continue", player.Do("click Page1/Spam\nwait 1\nclick Page2/Reply\nwait 6"));
            player.Do("click Summary/Continue\nwait 2");
            Assert.InRange(int.Parse(GameServer.ServerApp.Records("cyber@example.com", "topic_stats").Last(r => r["topic_id"] == "100")["app_duration"]), 1, 9999);
        }

        [Fact]
        public void Tcf_EachPostAcceptedOrIgnored_AWrongOneExplains()
        {
            using Server server = new Server();
            using Player player = AtMinigame(server, "tcf", "tcf@example.com", out string screen);
            Assert.Contains("Tutorial/text: text \"Accept what treats the customer fairly.\"", screen);
            screen = player.Do("click Tutorial/Next\nclick Tutorial/Next\nwait 1");
            Assert.Contains("Post/bodyText: text \"Sell a customer an investment they do not understand to reach a target.\"", screen);
            screen = player.Do("click Post/Ignore\nwait 1");   // right: no explanation, the next post
            Assert.Contains("Post/bodyText: text \"Explain the product's risks in plain words before the sale.\"", screen);
            Assert.Contains("Explanation/text: text \"Clear information is fair treatment.\"", player.Do("click Post/Ignore\nwait 1"));
            AssertSummary(player.Do("click Explanation/OK\nwait 6"), "Minigame_tcf", "happy", "sad");
            Assert.Contains("GameOver/Continue", player.Do("click Summary/Continue\nwait 1"));
        }

        [Fact]
        public void Complaints_AWrongFirstReplyIsExplained_TheRightOneMovesOn_TheSummaryScoreReachesTheServer()
        {
            using Server server = new Server();
            using Player player = AtMinigame(server, "complaints", "complaints@example.com", out string screen);
            screen = player.Do("click Tutorial/Next\nclick Tutorial/Next\nwait 3");
            Assert.Contains("Bubble/text: text \"A customer asks why you need their passport.\"", screen);
            screen = player.Do("click " + Button(screen, "No reason, we just like paperwork.") + "\nwait 1");
            Assert.Contains("Customer: image customerResponseNeutral", screen);
            Assert.Contains("Neutral/text: text \"Give the customer the real reason.\"", screen);
            screen = player.Do("click Neutral/OK\nwait 3");
            Assert.Contains("Bubble/text: text \"A customer wants to complain about a late payment.\"", screen);
            screen = player.Do("click " + Button(screen, "I will log your complaint and explain what happens next.") + "\nwait 8");
            AssertSummary(screen, "Minigame_complaints", "neutral", "happy");
            // The answer's time bonus counts in the score sent as it does in the summary's.
            player.Do("click Summary/Continue\nwait 2");
            AssertSummaryScoreSent(screen, "complaints@example.com");
        }

        [Fact]
        public void Dapr_EveryPartOfAConversationNeedsTheRightReply()
        {
            using Server server = new Server();
            using Player player = AtMinigame(server, "dapr", "dapr@example.com", out string screen);
            // The first question asked is the data set's second (NextQuestion moves on before asking): one part.
            screen = player.Do("click Tutorial/Next\nclick Tutorial/Next\nwait 3");
            Assert.Contains("Bubble/text: text \"A customer wants to complain about a late payment.\"", screen);
            screen = player.Do("click " + Button(screen, "I will log your complaint and explain what happens next.") + "\nwait 5");
            Assert.Contains("Bubble/text: text \"A customer asks why you need their passport.\"", screen);
            Assert.Contains("/text: text \"You don't need to show it.\"", screen);   // a part's second wrong reply
            screen = player.Do("click " + Button(screen, "The law requires us to confirm who you are.") + "\nwait 5");
            Assert.Contains("Bubble/text: text \"The customer says they left it at home.\"", screen);
            screen = player.Do("click " + Button(screen, "Open the account anyway.") + "\nwait 1");
            Assert.Contains("Wrong/text: text \"The check must come first.\"", screen);
            // A wrong reply after a right part is neutral.
            AssertSummary(player.Do("click Wrong/OK\nwait 6"), "Minigame_dapr", "happy", "neutral");
        }

        [Fact]
        public void Fcac_RightAndWrongPanelsExplain_ThenGameOverWithoutASummary()
        {
            using Server server = new Server();
            using Player player = AtMinigame(server, "fcac", "fcac@example.com", out string screen, 3);
            Assert.Contains("Bubble1/text: text \"A customer asks why you need their passport.\"", screen);
            Assert.Contains("/text: text \"You don't need to show it.\"", screen);   // a part's second wrong reply
            screen = player.Do("click " + Button(screen, "The law requires us to confirm who you are.") + "\nwait 7");
            Assert.Contains("Bubble1/text: text \"The customer says they left it at home.\"", screen);
            screen = player.Do("click " + Button(screen, "You can bring it in later; we will wait.") + "\nwait 1");
            Assert.Contains("Right/text: text \"The account waits for the check.\"", screen);
            screen = player.Do("click Right/OK\nwait 3");
            Assert.Contains("Bubble1/text: text \"A customer wants to complain about a late payment.\"", screen);
            screen = player.Do("click " + Button(screen, "Please write to head office instead.") + "\nwait 1");
            Assert.Contains("Wrong/text: text \"You can take the complaint yourself.\"", screen);
            screen = player.Do("click Wrong/OK\nwait 1");
            Assert.Contains("GameOver/Continue", screen);
            Assert.DoesNotContain("Summary", screen);
            Assert.Equal(("True", "2"), SideMinigameTests.Result("fcac"));
        }
    }
}
