/*
 * End-to-end tests that drive a course player through scripted commands against a test server,
 * then check both the rendered screen text and what the server recorded. Helpers read right
 * answers from the shared question data, trim that data into one-topic "solo" courses, answer
 * questions by matching screen text, and play a whole topic round by round. Screens are plain text
 * dumps, so every check is a substring or regex match on widget paths and their text. Each test
 * creates its own server and player, and the server-side checks (stats, topic scores, course
 * results) run after the player has sent them.
 */
using System.Net.Http;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    /// <summary>Jobs 7 and 8: a topic's quiz rounds (QuizQuestionsGame, ScoreSystem, POST /stats), its results
    /// (Panel_TopicResults2, PUT /topic_scores), the course end (Panel_Failed, POST /player_registration_results, /scores)
    /// to Passed, Failed or Ninja, and replaying a topic (Panel_ReplayLevel, ProgressItem).</summary>
    public class QuizTests
    {
        /// <summary>
        /// Folder copied next to the test binaries; both the answer table below and SoloServer read
        /// questions.json from it.
        /// </summary>
        static readonly string Data = Path.Combine(AppContext.BaseDirectory, "Data");

        /// <summary>Question text -> its right answers (multi-answer: the correct one and the first numberCorrect-1 wrong ones).</summary>
        static readonly Dictionary<string, string[]> Right = JsonNode.Parse(File.ReadAllText(Path.Combine(Data, "questions.json")))["quiz"]["topic"]
            .AsArray().SelectMany(t => t["round"].AsArray()).SelectMany(r => r["questionGroup"].AsArray()).SelectMany(g => g["question"].AsArray())
            .ToDictionary(q => (string)q["question"], q => new[] { (string)q["correct"]["answer"] }
                .Concat(q["wrong"].AsArray().Take(Math.Max(1, (int?)q["numberCorrect"] ?? 1) - 1).Select(w => (string)w["answer"])).ToArray());

        /// <summary>A player launched from the hub (signed in without typing), on the main screen.</summary>
        static Player Start(Server server, string email, string mnemonic = "amll")
        {
            // Registering first yields the PIN the player is launched with, so no typed sign-in is
            // needed.
            string pin = server.Register(email, mnemonic);
            // The --set argument makes the loader use the same mnemonic as the hub arguments,
            // which lets a trimmed "solo" course be loaded instead of the default.
            Player player = new Player("course", server.Url, null, "--set", "CourseDataLoader.courseData.CourseMnemonic = " + mnemonic,
                "--LaunchedFromHub", "--UserName", email, "--PinNumber", pin, "--CourseMnemonic", mnemonic);
            // Fails fast if the player never reaches the main screen within the wait.
            Assert.Contains("Continue_Welcome/Play", player.Do("wait 4"));
            return player;
        }

        /// <summary>A server whose course "solo" has the first topic only (and, being no minigame course, no minigame),
        /// with its first round only if asked.</summary>
        static Server SoloServer(bool oneRound = false)
        {
            // Works on a copy, so the trimming below never touches the shared data folder.
            string dir = Server.DataCopy();
            JsonNode questions = JsonNode.Parse(File.ReadAllText(Path.Combine(Data, "questions.json")));
            // Topics are removed from index 1 onward until only the first is left; the JSON tree
            // is edited in place and then saved.
            JsonArray topics = questions["quiz"]["topic"].AsArray();
            while (topics.Count > 1) topics.RemoveAt(1);
            // Removes only the entry at index 1, the second round.
            if (oneRound) topics[0]["round"].AsArray().RemoveAt(1);
            // Saved under a name carrying the "solo" mnemonic, beside the untouched data in the
            // copied folder.
            File.WriteAllText(Path.Combine(dir, "questions_solo.json"), questions.ToJsonString());
            return new Server("--data-dir", dir);
        }

        /// <summary>
        /// Yields an empty string when no question is on screen, and Answer would then fail on the
        /// dictionary lookup.
        /// </summary>
        static string Question(string screen) => Regex.Match(screen, "Question/QuestionText: text \"(.*)\"").Groups[1].Value;

        /// <summary>
        /// Each pair holds the clickable path (such as Quiz/Four/Answer2) and the shown text, in
        /// screen order.
        /// </summary>
        static List<(string path, string text)> Answers(string screen) =>
            Regex.Matches(screen, @"Canvas/(Quiz/\w+/Answer\d)/text: text ""(.*)""").Select(m => (m.Groups[1].Value, m.Groups[2].Value)).ToList();

        /// <summary>Clicks the right answers (or one wrong one) of the question on screen; a multi-answer question is submitted.</summary>
        static string Answer(Player player, string screen, bool right, string then = "wait 1.2")
        {
            // Throws if the shown question text is not in the data exactly as written.
            string[] good = Right[Question(screen)];
            // Keeps the answers whose "is right" status equals the wanted one, so right=false
            // selects every wrong answer.
            IEnumerable<string> clicks = Answers(screen).Where(a => good.Contains(a.text) == right).Select(a => "click " + a.path);
            // One wrong click is enough to get a single-answer question wrong; clicking more could
            // land on a later screen.
            if (!right) clicks = clicks.Take(1);
            // A multi-answer question is only marked after Submit, while the other kinds react to
            // the click itself.
            if (screen.Contains("Quiz/Multi/Answer1")) clicks = clicks.Append("click Quiz/Multi/Controls/Submit");
            // All clicks and the trailing wait go to the player as one newline-separated script.
            return player.Do(string.Join("\n", clicks) + "\n" + then);
        }

        /// <summary>Plays the topic from the main screen (video skipped), each round all right or all wrong ('R'/'W'), to
        /// its results once revealed.</summary>
        internal static string PlayTopic(Player player, string rounds, string start = "click Continue_Welcome/Play")
        {
            // Skipping the video takes the player to the first round's intro.
            string screen = player.Do(start + "\nwait 1\nclick VideoPanel/Skip\nwait 1");
            // round is the 0-based index into the rounds string; steps caps the loop at 40 passes.
            int round = 0, steps = 0;
            while (!screen.Contains("TopicResults/Round1") && steps++ < 40)   // a topic that never ends fails, not hangs
            {
                // The digit names the round; for example "Round2Intro/Start" sets round to 1, so
                // rounds[1] decides how round 2 is answered.
                Match intro = Regex.Match(screen, @"Round(\d)Intro/Start");
                // The wrong-answer dialog is dismissed before anything else, because it covers the
                // next question.
                if (screen.Contains("WrongDialog/OK")) screen = player.Do("click WrongDialog/OK\nwait 1");
                else if (intro.Success) { round = int.Parse(intro.Groups[1].Value) - 1; screen = player.Do($"click Round{round + 1}Intro/Start\nwait 1"); }
                else screen = Answer(player, screen, rounds[round] == 'R');
            }
            // The results are revealed over time, so the returned screen is taken only after a
            // long wait.
            return player.Do("wait 7");
        }

        /// <summary>
        /// The optional '+' is dropped and a minus sign kept, so "+150" gives 150 and "-20" gives
        /// -20; values come back in disc order.
        /// </summary>
        static int[] Discs(string screen, int round) =>
            Regex.Matches(screen, $@"TopicResults/Round{round}/Discs/d\d: text ""\+?(-?\d+)""").Select(m => int.Parse(m.Groups[1].Value)).ToArray();

        /// <summary>
        /// Commas are stripped before parsing, so "1,234" gives 1234.
        /// </summary>
        static int Total(string screen, int round) => int.Parse(Regex.Match(screen, $@"Round{round}/totalScore: text ""([\d,]+)""").Groups[1].Value.Replace(",", ""));

        static string PublicId(Server server, string email, string mnemonic)
        {
            using HttpClient http = new HttpClient();
            // The same registration call returns the player's public id, and suppress_pin_confirm
            // is sent with it.
            var form = new FormUrlEncodedContent(new Dictionary<string, string> { { "email", email }, { "course_mnemonic", mnemonic }, { "suppress_pin_confirm", "true" } });
            // Blocks on .Result, since the tests themselves are synchronous.
            string reply = http.PostAsync(server.Url + "/player_registrations", form).Result.Content.ReadAsStringAsync().Result;
            // The id is what the results and leaderboard endpoints are keyed by.
            return (string)JsonNode.Parse(reply)["player_registration"]["public_id"];
        }

        /// <summary>The player's row of a leaderboard (GET /scores/{id} or /topic_scores/{topic}/{id}).</summary>
        static JsonNode Row(Server server, string board, string id) =>
            JsonNode.Parse(server.Get(board + id))["scores"].AsArray().Single(s => (string)s["public_id"] == id);

        /// <summary>
        /// One scripted pass covers round 1 (right, wrong, timed out), round 2 (right, partial,
        /// don't know) and round 3 (the retries), then checks discs, stars and the stats sent.
        /// </summary>
        [Fact]
        public void Topic_RightWrongTimedOutPartialAndDontKnow_AreScoredStarredAndSentAsStats()
        {
            const string email = "quiz@example.com";
            using Server server = new Server();
            using Player player = Start(server, email);
            // Goes from the main screen straight into round 1's first question.
            string screen = player.Do("click Continue_Welcome/Play\nwait 1\nclick VideoPanel/Skip\nwait 1\nclick Round1Intro/Start\nwait 1");
            Assert.Contains("Quiz/Number: text \"Question 1 of 3\"", screen);
            Assert.Equal("Checking who a new customer is before doing business with them is called customer due diligence.", Question(screen));
            string right = Answers(screen).Single(a => a.text == "True").path;
            // The first question is answered right by clicking whichever answer reads "True", with
            // no lookup in the table.
            screen = player.Do($"click {right}\nwait 1.2");

            // Read before answering, because the screen returned next already shows the dialog for
            // this question.
            string wrongQuestion = Question(screen);
            screen = Answer(player, screen, false);
            // Index 0 of the table entry is always the single correct answer, which the dialog
            // uses as its heading.
            Assert.Contains($"WrongDialog/headingText: text \"{Right[wrongQuestion][0]}\"", screen);   // the right answer, then why
            Assert.Matches("WrongDialog/explanationText: text \"\\w", screen);
            screen = player.Do("click WrongDialog/OK\nwait 1");
            Assert.Contains("Quiz/Number: text \"Question 3 of 3\"", screen);
            // No answer is given to the third question, and the 21-second wait lets its timer run
            // out.
            Assert.Contains("WrongDialog/headingText: text \"Out Of Time\"", player.Do("wait 21"));

            // Round 2 (its order shuffled): the single answer right, the multi-answer half right (partial), "don't know".
            screen = player.Do("click WrongDialog/OK\nwait 1\nclick Round2Intro/Start\nwait 1");
            // Round 2 is shuffled, so the element id of each question is recorded in the order it
            // appeared and used later to pick its disc and stats record.
            List<uint> round2 = new List<uint>();
            for (int i = 0; i < 3; i++)
            {
                // The question type is recognised by which answer widget is on screen, and each
                // type maps to a known element id.
                if (screen.Contains("Quiz/Four/Answer1")) { round2.Add(1111); screen = Answer(player, screen, true); continue; }
                if (screen.Contains("Quiz/Multi/Answer1"))
                {
                    round2.Add(1112);
                    Dictionary<string, string> at = Answers(screen).ToDictionary(a => a.text, a => "click " + a.path);
                    // a slip put right before submitting: the receipt ticked, then unticked
                    screen = player.Do($"{at["A shop receipt"]}\n{at["A passport"]}\n{at["A library card"]}\n{at["A shop receipt"]}\nclick Quiz/Multi/Controls/Submit\nwait 1.5");
                    Assert.Contains("WrongDialog/headingText: text \"WRONG\"", screen);
                    Assert.Contains("WrongDialog/correctAnswersText: text \"", screen);
                }
                else
                {
                    round2.Add(1113);
                    screen = player.Do("click TrueFalse/Controls/DontKnow\nwait 1");
                    Assert.Contains("WrongDialog/headingText: text \"False\"", screen);
                }
                screen = player.Do("click WrongDialog/OK\nwait 1");
            }

            // Round 3 asks again what round 2 missed (the multi-answer and the true/false question): both right.
            screen = player.Do("click Round3Intro/Start\nwait 1");
            Assert.Contains("Quiz/Number: text \"Question 1 of 2\"", screen);
            screen = Answer(player, Answer(player, screen, true), true, "wait 8");

            // Discs: round values plus the time bonus (ScoreSystem: round 1 100+50, round 2 200+100, round 3 100+50).
            int[] r1 = Discs(screen, 1), r2 = Discs(screen, 2), r3 = Discs(screen, 3);
            // A right answer scores 100 plus a time bonus of up to 50, so anything from 101 to 150
            // passes.
            Assert.InRange(r1[0], 101, 150);
            Assert.Equal(new[] { 0, 0 }, r1.Skip(1));
            Assert.InRange(r2[round2.IndexOf(1111)], 201, 300);
            // The partial answer earns exactly 50 on its disc even though it is marked wrong.
            Assert.Equal(50, r2[round2.IndexOf(1112)]);
            Assert.Equal(0, r2[round2.IndexOf(1113)]);
            Assert.All(r3, d => Assert.InRange(d, 101, 150));
            // Each round total must equal the sum of that round's discs.
            Assert.Equal(new[] { r1.Sum(), r2.Sum(), r3.Sum() }, new[] { Total(screen, 1), Total(screen, 2), Total(screen, 3) });
            // Round 1 has failures, round 2 is whole after round 3 and above its pass mark: 2 stars, passed (no retry).
            Assert.Contains("Stars/Star2: text \"+200\"", screen);
            Assert.DoesNotContain("Stars/Star3", screen);
            Assert.DoesNotContain("TopicResults/Retry", screen);
            Assert.Matches("Comment/commentText: text \"(Well done!|Great work!)\"", screen);
            // Two stars add 300 to the shown score, just as three stars add 600 in the tests
            // below.
            int shown = r1.Sum() + r2.Sum() + r3.Sum() + 300;
            // N0 adds thousands separators, matching how the score text is formatted on screen.
            Assert.Contains($"TopicResults/scoreText: text \"{shown:N0}\"", screen);

            // The per-answer stats, in the order answered (result 1 right, 0 wrong or partial, 2 timed out, 3 don't know).
            player.Do("wait 1");
            List<Dictionary<string, string>> stats = GameServer.ServerApp.Records(email, "/stats");
            // Three answers in round 1, three in round 2 and two in round 3 make eight records.
            Assert.Equal(8, stats.Count);
            Assert.Equal(("1101", "1", r1[0].ToString()), (stats[0]["course_element_id"], stats[0]["result"], stats[0]["points"]));
            Assert.Equal(("0", "0"), (stats[1]["result"], stats[1]["points"]));
            // The timed-out answer records no chosen position (-1) and no answer_index field.
            Assert.Equal(("2", "0", "-1"), (stats[2]["result"], stats[2]["points"], stats[2]["chosen_answer_position"]));
            Assert.False(stats[2].ContainsKey("answer_index"));
            Assert.Equal(round2.Select(id => id.ToString()), stats.Skip(3).Take(3).Select(s => s["course_element_id"]));
            Dictionary<string, string> partial = stats[3 + round2.IndexOf(1112)], dontKnow = stats[3 + round2.IndexOf(1113)];
            Assert.Equal(("0", "50"), (partial["result"], partial["points"]));
            // answer_index lists the ticked answers separated by commas, so two ticks give two
            // parts.
            Assert.Equal(2, partial["answer_index"].Split(',').Length);   // the two answers left ticked
            Assert.Equal(("3", "-1"), (dontKnow["result"], dontKnow["answer_index"]));
            Assert.All(stats.Skip(6), s => Assert.Equal(("1", "2", "-1"), (s["result"], s["question_round"], s["question_sequence"])));

            // The topic score sent is recomputed from the answer counts and times: the partial answer's 50 is not in it.
            JsonNode row = Row(server, "/topic_scores/11/", PublicId(server, email, "amll"));
            // The partial answer's 50 is on the screen but not in the server's topic score, so the
            // two differ by exactly 50.
            Assert.Equal((shown - 50, 2), ((int)row["score"], (int)row["stars"]));

            // Continuing from the results returns to the main screen, which now names the finished
            // topic.
            Assert.Contains("Continue_Welcome/welcomeText: text \"You have completed Know your customer\"", player.Do("click TopicResults/Continue\nwait 1"));
            Assert.Contains("VideoPanel/videoTitle: text \"Spotting suspicious activity\"", player.Do("click Continue_Welcome/Play\nwait 1"));
        }

        /// <summary>
        /// With every round right the single topic earns three stars, and as the course's only
        /// topic it ends the course.
        /// </summary>
        [Fact]
        public void CourseEnd_Passed_SendsTheResultAndTheCourseScore_ThenPassed()
        {
            using Server server = SoloServer();
            using Player player = Start(server, "pass@example.com", "solo");
            // All answers right, so no question is carried into round 3.
            string screen = PlayTopic(player, "RRR");
            Assert.Contains("Stars/Star3: text \"+300\"", screen);
            // Rounds 1 and 2 plus the 600 three-star bonus make the score the server should hold
            // for the course.
            int total = Total(screen, 1) + Total(screen, 2) + 600;
            screen = player.Do("click TopicResults/Continue\nwait 2");
            Assert.Contains("GameOver/gameOver", screen);   // the last topic (no minigame in this course) ends the course

            string id = PublicId(server, "pass@example.com", "solo");
            JsonNode result = JsonNode.Parse(server.Get("/player_registration_results/" + id));
            Assert.Equal((true, true), ((bool)result["course_complete"], (bool)result["course_passed"]));
            // The course leaderboard row must equal the total worked out from the screen.
            Assert.Equal(total, (int)Row(server, "/scores/", id)["score"]);

            Assert.Contains("Passed/Continue", player.Do("click GameOver/Continue\nwait 1"));
            Assert.Contains("welcomeText: text \"You have passed the course\"", player.Do("click Passed/Continue\nwait 1"));
        }

        /// <summary>
        /// A failed only topic resets the course, so the player is sent back to the start with
        /// nothing left to replay.
        /// </summary>
        [Fact]
        public void CourseEnd_TopicNotPassed_GoesToFailed_AndTheCourseStartsAgain()
        {
            using Server server = SoloServer();
            using Player player = Start(server, "fail@example.com", "solo");
            // Round 1 is answered right and later rounds wrong, which leaves no stars and offers a
            // retry.
            string screen = PlayTopic(player, "RWW");   // round 2 all wrong, and again in round 3: 0% < half the pass mark
            Assert.DoesNotContain("Stars/Star1", screen);
            Assert.Contains("TopicResults/Retry", screen);

            // The session count is taken before continuing, so exactly one new session send can be
            // checked.
            int sessions = Regex.Matches(player.Log, "Sent PlayerSession").Count;
            player.Do("click TopicResults/Continue\nwait 2");
            Assert.Equal(sessions + 1, Regex.Matches(player.Log, "Sent PlayerSession").Count);   // one session, the course reset
            JsonNode result = JsonNode.Parse(server.Get("/player_registration_results/" + PublicId(server, "fail@example.com", "solo")));
            Assert.Equal((true, false), ((bool)result["course_complete"], (bool)result["course_passed"]));

            Assert.Contains("Failed/Continue", player.Do("click GameOver/Continue\nwait 1"));
            Assert.Contains("welcomeText: text \"Welcome\"", player.Do("click Failed/Continue\nwait 1"));
            // The topic is still listed on the replay screen, but only as a label, not as a
            // button.
            screen = player.Do("click Continue_Welcome/Replay\nwait 1");   // every topic's progress is wiped: nothing to replay
            Assert.Contains("ReplayLevel/Topic1/UI_Text: text \"Know your customer\"", screen);
            Assert.DoesNotContain("ReplayLevel/Topic1: button", screen);
        }

        [Fact]
        public void ATopicOfOneRound_EndsInItsResults_WhoseDiscsAndCommentAreRevealed()
        {
            using Server server = SoloServer(true);
            using Player player = Start(server, "one@example.com", "solo");
            string screen = PlayTopic(player, "R");
            Assert.Equal(Discs(screen, 1).Sum(), Total(screen, 1));
            Assert.InRange(Total(screen, 1), 301, 450);   // three right answers, each 100 and its time bonus
            Assert.Matches("Comment/commentText: text \"\\w", screen);
        }

        /// <summary>
        /// A ninja-mode session stored on the server ends the course on a failed topic and shows
        /// the ninja game-over and ninja panel.
        /// </summary>
        [Fact]
        public void NinjaMode_ATopicNotPassedEndsTheCourse_ThenTheNinjaPanel()
        {
            const string email = "ninja@example.com";
            using Server server = SoloServer();
            // The public id is fetched right after registering, before the player starts.
            string pin = server.Register(email, "solo"), id = PublicId(server, email, "solo");
            using (HttpClient http = new HttpClient())   // a session saved in ninja mode (from another device)
            {
                // Confirms the registration with its PIN so that the session can be stored for
                // this id.
                http.PutAsync(server.Url + "/player_registrations/" + id, new FormUrlEncodedContent(new Dictionary<string, string> { { "confirmation_code_response", pin } })).Result.EnsureSuccessStatusCode();
                // gameMode 2 is the mode this test expects the player to pick up as ninja when it
                // starts.
                http.PutAsync(server.Url + "/session/" + id, new FormUrlEncodedContent(new Dictionary<string, string> { { "session", "{\"gameMode\":2,\"dateTimeSaved\":\"2030-01-01T00:00:00.0000000Z\"}" } })).Result.EnsureSuccessStatusCode();
            }
            using Player player = Start(server, email, "solo");
            PlayTopic(player, "RWW");
            // The ninja game-over replaces the normal one once the topic is failed.
            Assert.Contains("GameOver/gameOverNinja", player.Do("click TopicResults/Continue\nwait 2"));
            // The course leaderboard row is flagged ninja.
            Assert.True((bool)Row(server, "/scores/", id)["ninja"]);
            Assert.Contains("Ninja/Back", player.Do("click GameOver/Continue\nwait 1"));
            Assert.Contains("ReplayLevel/Continue", player.Do("click Ninja/Back\nwait 1"));
        }

        /// <summary>
        /// Replaying a finished topic badly must leave its best score on the replay screen, and the
        /// main screen comes back afterwards.
        /// </summary>
        [Fact]
        public void ReplayATopic_FromItsRow_KeepsTheBestScore_AndReturnsToTheMainScreen()
        {
            using Server server = new Server();
            using Player player = Start(server, "replay@example.com");
            // The first, all-right play sets the best score.
            string screen = PlayTopic(player, "RRR");
            // The best score is the sum of rounds 1 and 2 plus the 600 three-star bonus.
            int best = Total(screen, 1) + Total(screen, 2) + 600;
            player.Do("click TopicResults/Continue\nwait 1");

            screen = player.Do("click Continue_Welcome/Replay\nwait 1");
            // 00000 pads to five digits, so 1234 is shown as "01234".
            Assert.Contains($"ReplayLevel/Topic1/UI_Score: text \"{best:00000}\"", screen);
            // Topic 2 has not been started, so it shows no button.
            Assert.DoesNotContain("ReplayLevel/Topic2: button", screen);   // not started yet
            // The replay starts from the topic's row instead of the main screen's Play.
            screen = PlayTopic(player, "WWW", "click ReplayLevel/Topic1");
            // All wrong gives a round 1 total of 0, well below the best score.
            Assert.Contains("Round1/totalScore: text \"0\"", screen);

            Assert.Contains("welcomeText: text \"You have completed Know your customer\"", player.Do("click TopicResults/Continue\nwait 1"));
            // After the worse replay, the stored best score is unchanged.
            Assert.Contains($"ReplayLevel/Topic1/UI_Score: text \"{best:00000}\"", player.Do("click Continue_Welcome/Replay\nwait 1"));
            Assert.Contains("Continue_Welcome/Play", player.Do("click ReplayLevel/Back\nwait 1"));   // Back works on a later visit too
            // Continue from the replay screen goes on to the next topic's video.
            Assert.Contains("videoTitle: text \"Spotting suspicious activity\"", player.Do("click Continue_Welcome/Replay\nwait 1\nclick ReplayLevel/Continue\nwait 1"));   // the replay is over

            // Quits through the dialog so that the player's data folder holds the saved state.
            player.Do("key Escape\nclick QuitDialog/Quit");
            using Player again = new Player("course", server.Url, player.DataDir);
            Assert.Contains("welcomeText: text \"Welcome back\"", again.Do("wait 3"));   // the topic's name is not kept across a restart
        }
    }
}
