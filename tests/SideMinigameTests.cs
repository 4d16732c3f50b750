/*
 * Plays each side minigame panel end to end against a local Server and checks its judgements,
 * explanations, summary text and the topic-100 score the server stored. AtMinigame registers an
 * e-mail derived from the mnemonic, overrides the course and its minigame panel, signs in, jumps
 * to topic 100 and presses the intro's Start. Result later derives the same e-mail to find the
 * server record, so the two must derive it identically. Because answer slots are shuffled, the
 * tests click buttons whose names Slot pulls out of the screen text.
 */
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    /// <summary>Job 9b: the minigame panels outside the Minigame class (NHS, PCI, ABC, WBFCA, ClientAssets, Fraud,
    /// MarketAbuse), each its course's GeneralData.panelMinigame, playing a round from its own data set.</summary>
    public class SideMinigameTests
    {
        /// <summary>A player of that course signed in, every quiz topic behind them (the next topic is the minigame's,
        /// id 100 in the data), past the course's minigame intro: the first screen of the minigame.</summary>
        static Player AtMinigame(Server server, string mnemonic, out string screen, float wait = 1)
        {
            string email = mnemonic.Replace("_", "") + "@example.com";
            string pin = server.Register(email, mnemonic);
            // Sets the course mnemonic and makes its minigame panel "GeneralData/Canvas/Minigame_"
            // plus the mnemonic, for example Minigame_pci.
            Player player = new Player("course", server.Url, null, "--set", "CourseDataLoader.courseData.CourseMnemonic = " + mnemonic,
                "--set", "GeneralData.panelMinigame = GeneralData/Canvas/Minigame_" + mnemonic);
            screen = player.Do($"type SignIn/Email/email {email}\nclick SignIn/Email/SignIn\nwait 2\ntype EnterPin/pin {pin}\nclick EnterPin/Next\nwait 3");
            // The avatar chooser is clicked through only when sign-in shows it.
            if (screen.Contains("ChooseAvatar/Done")) player.Do("click ChooseAvatar/Done\nwait 3");
            // Setting topic 100 makes Play open that course's minigame intro.
            Assert.Contains($"MinigameIntro_{mnemonic}/Start", player.Do("call ComplianceGame SetTopicByID 100\nclick Continue_Welcome/Play\nwait 1"));
            // The wait is configurable; the ABC test passes 3 so that its first question is on
            // screen.
            screen = player.Do($"click MinigameIntro_{mnemonic}/Start\nwait {wait}");
            return player;
        }

        /// <summary>
        /// Returns the first capture of the first match; when nothing matches, this is the empty
        /// string.
        /// </summary>
        static string Slot(string screen, string pattern) => Regex.Match(screen, pattern).Groups[1].Value;

        /// <summary>The minigame's topic score the course sent (PUT /topic_scores, topic 100): passed and its stars.</summary>
        internal static (string, string) Result(string mnemonic)
        {
            // Single throws unless the server holds exactly one topic-100 record for this player.
            Dictionary<string, string> score = GameServer.ServerApp.Records(mnemonic.Replace("_", "") + "@example.com", "topic_stats").Single(r => r["topic_id"] == "100");
            return (score["passed"], score["star_count"]);
        }

        /// <summary>
        /// Each row gives the mnemonic, an alternation of the right picture's image names, the
        /// miss's explanation, and the number of questions asked.
        /// </summary>
        [Theory]
        [InlineData("pci", "card_checked|terminal_secure", "Only the sealed terminal is safe.", 5)]
        [InlineData("wbfca", "report_hotline|report_officer", "Report to the nominated officer.", 10)]
        public void PictureRound_JudgesPicture1Right_ExplainsAMiss_AndEndsInItsSummary(string mnemonic, string right, string explanation, int asked)
        {
            using Server server = new Server();
            using Player player = AtMinigame(server, mnemonic, out string screen);
            // The loop ends when the summary replaces the picture buttons after the last Next.
            for (int question = 1; screen.Contains("Pictures/Picture"); question++)
            {
                // Captures a name such as Picture2 from a line like "Pictures/Picture2: button,
                // image card_checked"; the \b stops a longer image name from matching.
                string good = Slot(screen, $@"Pictures/(Picture\d): button, image ({right})\b");
                Assert.NotEmpty(good);
                if (question == 2)   // the data set's second question (the first keeps its place), answered wrong
                {
                    // The negative lookahead takes the first picture not named good; if good is
                    // Picture2, it picks Picture1 or Picture3.
                    screen = player.Do("click Pictures/" + Slot(screen, $@"Pictures/((?!{good})Picture\d): "));
                    Assert.Contains("Explanation/title: text \"Wrong\"", screen);
                    Assert.Contains($"Explanation/text: text \"{explanation}\"", screen);
                    player.Do("click Explanation/GotIt");
                }
                else
                    Assert.DoesNotContain("Explanation/", player.Do("click Pictures/" + good));
                screen = player.Do($"click Minigame_{mnemonic}/Next");
            }
            // A single miss: with pci's 5 questions this reads "You got 4 right out of 5".
            Assert.Contains($"SummaryBox/text: text \"You got {asked - 1} right out of {asked}\"", screen);
            Assert.Contains("GameOver/Continue", player.Do("click SummaryBox/Continue\nwait 2"));
            // One miss still records a pass with two stars.
            Assert.Equal(("True", "2"), Result(mnemonic));
        }

        /// <summary>
        /// Each row gives the right mark's text, the wrong mark's text, and the explanation
        /// expected for the spam mistake.
        /// </summary>
        [Theory]
        [InlineData("client_assets", "Correct: client money is segregated.", "Reconciliations are daily.", "Daily reconciliation finds errors early.")]
        [InlineData("fraud", "Correct: check by phone first.", "This is CEO fraud.", "Urgent payment requests by e-mail must be checked.")]
        [InlineData("market_abuse", "Correct.", "This is market manipulation.", "False information that moves prices is market abuse.")]
        public void EmailRound_JudgesSpamOrReplyFromTheAnswer_AndGoesOnToTheSummary(string mnemonic, string right, string wrong, string explanation)
        {
            using Server server = new Server();
            using Player player = AtMinigame(server, mnemonic, out string screen);
            string panel = "Minigame_" + mnemonic;
            // No answer of this data set is "Spam": replying is right, reporting one as spam is the mistake.
            Assert.Contains($"{panel}/CorrectMark(Clone)/text: text \"{right}\"", player.Do($"click {panel}/Reply"));
            screen = player.Do($"click {panel}/Next\nclick {panel}/Spam\nclick {panel}/Spam");   // a second click does nothing
            // Single proves the repeated Spam click added no second wrong mark.
            Assert.Single(Regex.Matches(screen, $"{panel}/WrongMark\\(Clone\\)/text: text \"{Regex.Escape(wrong)}\""));
            Assert.Contains($"Explanation/text: text \"{explanation}\"", screen);
            Assert.Contains("Explanation/title: text \"Wrong\"", screen);
            screen = player.Do($"click Explanation/GotIt\nclick {panel}/Next");
            Assert.DoesNotContain("Mark(Clone)", screen);   // the marks have gone with the question
            // Questions 3 to 10 are all replied to correctly, so the single mistake leaves 9 of
            // 10.
            for (int question = 3; question <= 10; question++)
                screen = player.Do($"click {panel}/Reply\nclick {panel}/Next");
            Assert.Contains("SummaryBox/text: text \"You got 9 right out of 10\"", screen);
            Assert.Contains("GameOver/Continue", player.Do("click SummaryBox/Continue\nwait 2"));
            Assert.Equal(("True", "2"), Result(mnemonic));
        }

        [Fact]
        public void NhsRound_JudgesEachPatientAndDoseFromTheData_ThenTheNextPatient_AndTheSummary()
        {
            string dir = Server.DataCopy();   // Mary Jones (patients 1 and 3) has a second drug
            JsonNode questions = JsonNode.Parse(File.ReadAllText(Path.Combine(dir, "questions.json")));
            // Appends an oral Ibuprofen dose to the first NHS question's drug list and saves the
            // result as questions_nhs.json in the copied directory.
            questions["minigame_NHS"]["questions"][0]["drugs"].AsArray().Add(JsonNode.Parse("{\"route\": \"Oral\", \"name\": \"Ibuprofen\", \"dose\": \"400mg\", \"doseAmount\": 1, \"accept\": \"CORRECT\", \"reject\": \"Wrong.\"}"));
            File.WriteAllText(Path.Combine(dir, "questions_nhs.json"), questions.ToJsonString());
            using Server server = new Server("--data-dir", dir);
            using Player player = AtMinigame(server, "nhs", out string screen);
            Assert.Contains("Minigame_nhs/wristbandName: text \"Mary Jones\"", screen);
            // Both doses right, Administer pressed (twice) while drug 2 shows.
            screen = player.Do("click RejectAccept/Accept\nclick Routes/Oral\nclick Routes/Oral\nclick DrugMenu/Next\nclick Routes/Oral\nclick DrugMenu/Administer\nclick DrugMenu/Administer");
            // Patient one is judged correct only after both drugs received their doses.
            Assert.Contains("You administered all the medication correctly.", screen);

            // Patient two's wristband number, H2002, differs from the patient information's H2020,
            // so Reject is the right choice.
            screen = player.Do("click CorrectBox/Next");
            Assert.Contains("Minigame_nhs/wristbandHosiptalNumber: text \"H2002\"", screen);
            Assert.Contains("Minigame_nhs/patientInfoHosiptalNumber: text \"H2020\"", screen);
            Assert.Contains("CorrectBox/text: text \": the hospital numbers differ.", player.Do("click RejectAccept/Reject"));

            // Patient three gets only one oral dose before Administer, which yields two
            // explanations in turn before the summary.
            screen = player.Do("click CorrectBox/Next\nclick RejectAccept/Accept\nclick Routes/Oral\nclick DrugMenu/Administer");
            Assert.Contains("Explanation/text: text \"You gave an incorrect dosage.", screen);
            Assert.Contains("Explanation/text: text \"You did not administer any Ibuprofen", player.Do("click Explanation/OK"));
            // Two of the three patients were handled correctly.
            Assert.Contains("SummaryBox/text: text \"You got 2 right out of 3", player.Do("click Explanation/OK"));
            Assert.Contains("GameOver/Continue", player.Do("click SummaryBox/Continue\nwait 2"));
            Assert.Equal(("True", "2"), Result("nhs"));
        }

        [Fact]
        public void AbcConversation_GoesOnAfterEachRightReply_ExplainsAWrongOne_AndEndsAfterQuestionsToAsk()
        {
            using Server server = new Server();
            using Player player = AtMinigame(server, "abc", out string screen, 3);
            // Clicks the slot whose text starts with the given reply, then waits seven seconds. It
            // reads screen as last assigned, so screen must hold the current answers before each
            // call.
            string Reply(string text) => player.Do($"click Answers/{Slot(screen, $@"Answers/(Answer\d)/text: text ""{Regex.Escape(text)}")}\nwait 7");
            Assert.Contains("Question/text: text \"A customer asks why you need their passport.\"", screen);
            Assert.Matches(@"Answers/Answer\d/text: text ""You don't need to show it.""", screen);   // a part's second wrong reply
            screen = Reply("The law requires us to confirm who you are.");
            Assert.Contains("Question/text: text \"The customer says they left it at home.\"", screen);
            Assert.Contains("Right/text: text \"The account waits for the check.\"", Reply("You can bring it in later; we will wait."));

            // The Right panel and then an overlay are both dismissed before the next conversation
            // starts.
            screen = player.Do("click Right/Next\nclick Overlay/Next\nwait 3");
            Assert.Contains("Question/text: text \"A customer wants to complain about a late payment.\"", screen);
            Assert.Contains("Wrong/text: text \"You can take the complaint yourself.\"", Reply("Please write to head office instead."));
            // After the last conversation, a wrong reply's Next leads straight to GameOver.
            Assert.Contains("GameOver/Continue", player.Do("click Wrong/Next\nwait 2"));
            Assert.Equal(("True", "2"), Result("abc"));
        }
    }
}
