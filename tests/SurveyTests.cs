/*
 * Runs the pulse survey app end to end against a test server, in some tests through a Relay that
 * refuses or holds requests. AtSurvey registers a pulse user and starts the player as if from the
 * hub, with --set overrides that pick the pulse course and open the survey panel directly.
 * SurveyServer edits the survey JSON by plain text replacement and starts a server on that copy.
 * ToEnding answers every page from the selectors to the scale. Tests then press Next to send, read
 * the survey id from the player log with PublicId, and fetch what the server stored under /session
 * and /progress.
 */
using System.Text.Json;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    /// <summary>Job 13: the pulse survey (GET /questions/{id}, its pages, PUT /session/{id}, POST /progress/{id}).</summary>
    public class SurveyTests
    {
        /// <summary>A player of the pulse app (its start in the README), launched from the hub: the survey opens on its first page (or shows what is given).</summary>
        static Player AtSurvey(Server server, string email, string url = null, string shown = "Survey/title: text \"Pulse Survey\"")
        {
            // Registered for "pulse", so the PIN belongs to the survey course.
            string pin = server.Register(email, "pulse");
            // url lets a test aim the player at a Relay, while registration above still goes
            // straight to the server.
            Player player = new Player("course", url ?? server.Url, null, "--set", "CourseDataLoader.courseData.CourseMnemonic = pulse",
                "--set", "GetProgressFromServer.nextPanel = GeneralData/Canvas/Survey", "--LaunchedFromHub", "--UserName", email, "--PinNumber", pin);
            // shown defaults to the survey title. The retry test passes the error screen's button
            // instead, because its first load is refused.
            Assert.Contains(shown, player.Do("wait 5"));
            return player;
        }

        /// <summary>A server whose pulse survey has these texts replaced (from, to, from, to...).</summary>
        static Server SurveyServer(params string[] fromTo)
        {
            string dir = Server.DataCopy(), file = Path.Combine(dir, "questions_pulse.json"), json = File.ReadAllText(file);
            // fromTo must hold an even count, since fromTo[i + 1] is read for each i. Pairs apply
            // in order, each to the result of the previous replacement.
            for (int i = 0; i < fromTo.Length; i += 2) json = json.Replace(fromTo[i], fromTo[i + 1]);
            File.WriteAllText(file, json);
            return new Server("--data-dir", dir);
        }

        /// <summary>
        /// The survey's GET puts the id in the path just before ?public_id=. The same id is used
        /// below to read the stored session and progress.
        /// </summary>
        static string PublicId(Player player) => Regex.Match(player.Log, @"/questions/(\w+)\?public_id=").Groups[1].Value;

        /// <summary>
        /// Star clones are numbered across both rating rows, so #4 and #7 become the ratings 4 and
        /// 2 in the sent answers. Radio toggle #2 is sent as 1 and Scores/4 as value 3, one below
        /// the numbers clicked.
        /// </summary>
        const string ToEnding = "type Selectors/Division Corporate\ntype Selectors/Team Payments\nclick Survey/Buttons/Next\n" +
            "click Star(Clone)#4\nclick Star(Clone)#7\nclick Survey/Buttons/Next\nclick RadioAnswer(Clone)/toggle#2\nclick Survey/Buttons/Next\n" +
            "click Scores/4/toggle\ntype Scale/comment Good videos\nclick Survey/Buttons/Next";

        [Fact]
        public void Survey_IsFetched_EveryPageAnswered_AnswersAndCompletionSent()
        {
            using Server server = new Server();
            using Player player = AtSurvey(server, "pulse.taker@example.com");
            string screen = player.Do("wait 0");
            Assert.Contains("Survey/Logos/Logo: image", screen);   // the logo from the "pulse" bundle
            // Carriage returns are removed so the "\n" after 0 matches whatever the line ending.
            // The "\n" also ensures the fill is exactly 0, not 0.something.
            Assert.Contains("Survey/Progress: fill 0\n", screen.Replace("\r", ""));
            Assert.Contains("[AssetBundles] Loading pulse_logo", player.Log);

            screen = player.Do(ToEnding);
            Assert.Contains("Ending/endingText: text \"That is the end of the survey.", screen);
            Assert.Contains("nextButtonText: text \"Finished\"", screen);
            Assert.Contains("Survey/Progress: fill 0.6", screen);   // select page 1 of 5, the comment's edit and end 2 more

            Assert.Contains("Thanks/thanksText: text \"Thank you for taking part.\"", player.Do("click Survey/Buttons/Next\nwait 2"));
            string id = PublicId(player);
            // The session body keeps the answers grouped by page type, in the order the pages were
            // answered.
            Assert.Equal("{\"selectors\":[\"Corporate\",\"Payments\"],\"stars\":[4,2],\"radio\":[1],\"scale\":[{\"value\":3,\"comment\":\"Good videos\"}]}",
                server.Get("/session/" + id));
            JsonElement progress = JsonDocument.Parse(server.Get("/progress/" + id)).RootElement;
            Assert.Equal("pulse", progress.GetProperty("mnemonic").GetString());
            Assert.Equal(3, progress.GetProperty("appType").GetInt32());   // PULSE_SURVEY
            Assert.Equal(5, progress.GetProperty("status").GetInt32());    // completeDone
        }

        [Fact]
        public void NextIsRefused_UntilTheShownDropdownsAndEveryStarRowAreAnswered_AndTheCascadeFollowsTheChoice()
        {
            using Server server = new Server();
            using Player player = AtSurvey(server, "pulse.checker@example.com");
            // Next on the unanswered first page is refused with the division's prompt.
            Assert.Contains("Division/unanswered: text \"Please select your division\"", player.Do("click Survey/Buttons/Next"));

            // Choosing Corporate reveals Team, which must then be answered. Branch belongs to
            // Retail and stays hidden.
            string screen = player.Do("type Selectors/Division Corporate\nclick Survey/Buttons/Next");
            Assert.Contains("Team/unanswered: text \"Please select your team\"", screen);
            Assert.DoesNotContain("Selectors/Branch", screen);
            // Switching to Retail swaps the child: Branch appears and Team is removed.
            screen = player.Do("type Selectors/Division Retail");
            Assert.Contains("Selectors/Branch: dropdown", screen);
            Assert.DoesNotContain("Selectors/Team", screen);

            // Only one star row is rated here, so Next is refused and only the unrated row shows
            // its prompt.
            screen = player.Do("type Selectors/Branch York\nclick Survey/Buttons/Next\nclick Star(Clone)#2\nclick Survey/Buttons/Next");
            Assert.Contains("Star/question: text \"How would you rate the course?\"", screen);
            Assert.Contains("unanswered: text \"Please select a rating\"", screen);
            Assert.Single(Regex.Matches(screen, "Please select a rating"));   // only the unrated row
            // #10 rates the second row, which lets Next through to the radio page.
            Assert.Contains("Radio/question:", player.Do("click Star(Clone)#10\nclick Survey/Buttons/Next"));
        }

        [Fact]
        public void EachOptionRevealsItsOwnChild_AndABranchOfAnyDepthIsSentWhole()
        {
            using Server server = SurveyServer("\"Corporate\" ] },", "\"Corporate\", \"Head office\" ] },", "\"Payments\" ] }",
                "\"Payments\" ] }, { \"selector\": \"Desk\", \"unanswered\": \"your desk\", \"options\": [ \"Payments\", \"Cards\", \"Transfers\" ] }");
            using Player player = AtSurvey(server, "pulse.brancher@example.com");
            // The first replacement adds a Head office division with no child selector, so Next
            // goes straight on after it. The second adds a Desk selector after the Team options.
            Assert.Contains("Star/question:", player.Do("type Selectors/Division Head office\nclick Survey/Buttons/Next"));   // one level

            // Desk appears only once Payments is chosen and disappears again for Lending.
            Assert.Contains("Selectors/Desk: dropdown", player.Do("click Survey/Buttons/Back\ntype Selectors/Division Corporate\ntype Selectors/Team Payments"));
            Assert.DoesNotContain("Selectors/Desk", player.Do("type Selectors/Team Lending"));
            // ToEnding retypes the same division and team; the Desk answer is kept, as the sent
            // selectors show.
            player.Do("type Selectors/Team Payments\ntype Selectors/Desk Transfers\n" + ToEnding + "\nclick Survey/Buttons/Next\nwait 2");   // three levels
            Assert.Contains("\"selectors\":[\"Corporate\",\"Payments\",\"Transfers\"]", server.Get("/session/" + PublicId(player)));
        }

        [Fact]
        public void EachScaleTakesItsOwnAnswer_AndWithoutAnEndingPageTheAnswersAreStillSent()
        {
            using Server server = SurveyServer("That is the end of the survey. Press Finished to send your answers.", "",
                "\"Please tell us why.\" }", "\"Please tell us why.\" }, { \"question\": \"How useful was the course?\", \"explanation\": \"Please tell us why.\" }");
            using Player player = AtSurvey(server, "pulse.scaler@example.com");
            // The first replacement blanks the ending text and the second appends another scale
            // question. ToEnding's last Next therefore lands on that scale, not on an ending page.
            string screen = player.Do(ToEnding + "\nclick Survey/Buttons/Next");   // the second scale waits for its own score
            Assert.Contains("Scale/question: text \"How useful was the course?\"", screen);
            // No toggle is on, so the first scale's score is not carried over to the second.
            Assert.DoesNotContain("toggle on", screen);

            Assert.Contains("Thanks/thanksText", player.Do("click Scores/2/toggle\nclick Survey/Buttons/Next\nwait 2"));
            // The second scale's Scores/2 is sent as value 1, after the first scale's answer.
            Assert.Contains("\"scale\":[{\"value\":3,\"comment\":\"Good videos\"},{\"value\":1,", server.Get("/session/" + PublicId(player)));
        }

        [Fact]
        public void ALoadOrSendThatFails_OffersRetry_AndTheRetryGoesThrough()
        {
            using Server server = new Server();
            using Relay relay = new Relay(server.Url) { Refuse = "?public_id=" };   // the survey's GET
            using Player player = AtSurvey(server, "pulse.retrier@example.com", relay.Url, "ErrorScreen/retryButton: button");

            // Refuse holds a fragment of the request to refuse. The survey's load failed at start;
            // switching to the session PUT lets the retried load through and makes the later send
            // fail.
            relay.Refuse = "PUT /session/";
            Assert.Contains("Survey/title: text \"Pulse Survey\"", player.Do("click ErrorScreen/retryButton\nwait 2"));
            string screen = player.Do(ToEnding + "\nclick Survey/Buttons/Next\nwait 2");
            // A failed send leaves the error screen with its retry button instead of the thanks
            // page.
            Assert.Contains("ErrorScreen/retryButton: button", screen);
            Assert.DoesNotContain("Thanks/thanksText", screen);

            // null refuses nothing, so the retry's send reaches the server.
            relay.Refuse = null;
            Assert.Contains("Thanks/thanksText", player.Do("click ErrorScreen/retryButton\nwait 2"));
            Assert.Contains("\"selectors\":[\"Corporate\",\"Payments\"]", server.Get("/session/" + PublicId(player)));
        }

        [Fact]
        public void ASendThatTimesOut_OffersRetry_AndTheRetrySendsTheAnswers()
        {
            using Server server = new Server();
            using Relay relay = new Relay(server.Url);
            using Player player = AtSurvey(server, "pulse.offline@example.com", relay.Url);
            player.Do(ToEnding);

            // Hold leaves requests unanswered until Pass. The player's own send time-out then
            // turns this into the time-out message.
            relay.Hold();
            string screen = player.Do("click Survey/Buttons/Next\nwait 2");   // the send's 60 s time-out passes (real time)
            Assert.Contains("ErrorScreen/messageText: text \"Oops... The server timed out.", screen);
            Assert.Contains("ErrorScreen/retryButton: button", screen);
            Assert.DoesNotContain("Thanks/thanksText", screen);

            // Released requests go through again, so the retry completes the send.
            relay.Pass();
            Assert.Contains("Thanks/thanksText", player.Do("click ErrorScreen/retryButton\nwait 2"));
            Assert.Contains("\"selectors\":[\"Corporate\",\"Payments\"]", server.Get("/session/" + PublicId(player)));
        }
    }
}
