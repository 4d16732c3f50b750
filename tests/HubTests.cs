/*
 * Drives the hub app in its own process against an in-process server and checks its screen dumps
 * and log for sign-in, the course grid, card progress, launching, errors, filters, polling and
 * course downloads. Each test starts a fresh Server with the courses it needs, then a hub Player
 * pointed at it (or at a Relay in front of it), and signs in through SignIn before reading the
 * grid. Server state such as registrations, scores and progress is set up over HTTP with Send,
 * using public ids that the hub writes to its log, so those ids can only be read after the hub has
 * signed in. Tests run one at a time, because the assembly turns off parallel test runs.
 */
using System.Net.Http;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    /// <summary>The hub app (jobs 19-22): sign-in, course grid, progress on the cards, launching a course.</summary>
    public class HubTests
    {
        /// <summary>
        /// The e-mail SignIn uses by default; the launch test also expects it among the course's
        /// arguments and as the key of the stored avatar.
        /// </summary>
        const string Email = "jo@x.com";

        /// <summary>Types the e-mail, then the PIN the server mailed for it (or the given one); gives back the screen.</summary>
        static string SignIn(Player hub, string email = Email, string pin = null)
        {
            // Both steps go through Do, which appends show, so each returns only after its
            // commands and waits have run; the screen of this first step is dropped.
            hub.Do($"type SignIn/panelSignin/email {email}\nclick SignIn/panelSignin/Next\nwait 1");
            // With no PIN given, LastPin returns the one the server recorded for this e-mail
            // during the step above, so that step must come first; a given PIN replaces it, as in
            // the wrong-PIN test.
            return hub.Do($"type panelEnterPin/pin {pin ?? GameServer.ServerApp.LastPin(email)}\nclick panelEnterPin/Next\nwait 1");
        }

        /// <summary>Sends the form as the game would; gives back the reply.</summary>
        static string Send(Server server, HttpMethod method, string path, params (string, string)[] fields)
        {
            using HttpClient http = new HttpClient();
            // The fields become a form body; ToDictionary throws if the same field name is given
            // twice.
            HttpRequestMessage request = new HttpRequestMessage(method, server.Url + path) { Content = new FormUrlEncodedContent(fields.ToDictionary(f => f.Item1, f => f.Item2)) };
            // Sends synchronously and throws on any non-success status, so a rejected setup call
            // fails the test here rather than at a later assertion.
            return http.Send(request).EnsureSuccessStatusCode().Content.ReadAsStringAsync().Result;
        }

        [Fact] // job 19
        public void EmailAndPinSignInOpensTheCourseGrid()
        {
            using Server server = new Server("--courses", "amll");
            using Player hub = new Player("hub", server.Url);
            string screen = SignIn(hub);
            // Reaching the grid card shows the PIN was accepted; the next check confirms no
            // sign-in element is left on screen.
            Assert.Contains("Hub/HUB_Main/Courses/Grid/amll/courseNameText: text \"Anti Money Laundering\"", screen);
            Assert.DoesNotContain("Hub/SignIn/", screen);
        }

        [Fact] // job 20
        public void OneCardPerKnownRegisteredCourseAndTheAvatar()
        {
            using Server server = new Server("--courses", "pulse,amll,nudges,no_such_app");
            using Player hub = new Player("hub", server.Url);
            string screen = SignIn(hub);
            // The server lists pulse first, yet the cards must come out as amll, nudges, pulse,
            // and the unknown mnemonic must get no card, so this checks both the filtering and the
            // order.
            Assert.Equal(new[] { "amll", "nudges", "pulse" }, Regex.Matches(screen, @"Grid/(\w+)/Launch:").Select(m => m.Groups[1].Value));
            hub.Do("click HUB_Main/Avatar");
            // Picking the second avatar and pressing Done must change the image on the header's
            // avatar button.
            Assert.Contains("Hub/HUB_Main/Avatar: button, image avatar2", hub.Do("click AvatarPanel/Avatars/avatar2\nclick AvatarPanel/Done"));
        }

        [Fact] // job 21
        public void CardShowsTheProgressFromTheServer()
        {
            using Server server = new Server("--courses", "amll,pulse");
            using Player hub = new Player("hub", server.Url);
            SignIn(hub);
            // The hub logs each progress request with that registration's public id, so the ids
            // are cut from the log; this needs the sign-in above to have fetched progress.
            string id = Regex.Match(hub.Log, @"GetProgress (\w+) Anti").Groups[1].Value, pulse = Regex.Match(hub.Log, @"GetProgress (\w+) Pulse").Groups[1].Value;
            // A second player registers with only an e-mail; its public_id is taken from the reply
            // with a regular expression and serves as a rival on amll.
            string other = Regex.Match(Send(server, HttpMethod.Post, "/player_registrations", ("email", "al@x.com")), "\"public_id\":\"(\\w+)\"").Groups[1].Value;   // amll's
            Send(server, HttpMethod.Put, "/player_registrations/" + other, ("confirmation_code_response", GameServer.ServerApp.LastPin("al@x.com")));
            Send(server, HttpMethod.Put, "/player_registrations/" + pulse, ("confirmation_code_response", GameServer.ServerApp.LastPin(Email)));   // as the survey signs in
            // The rival gets 1600 on topic 11; this player gets 600 on topic 11 and 900 on topic
            // 12, so the card should show 600 + 900 = 1500 and, behind 1600, rank 2nd.
            Send(server, HttpMethod.Put, "/topic_scores", ("public_id", other), ("score", "1600"), ("topic_id", "11"), ("app_duration", "60000"));
            Send(server, HttpMethod.Put, "/topic_scores", ("public_id", id), ("score", "600"), ("topic_id", "11"), ("app_duration", "60000"));
            Send(server, HttpMethod.Put, "/topic_scores", ("public_id", id), ("score", "900"), ("topic_id", "12"), ("app_duration", "60000"));
            Send(server, HttpMethod.Post, "/progress/" + pulse, ("progress", "{\"mnemonic\":\"pulse\",\"appType\":3,\"progress\":-1,\"score\":0,\"ranking\":0,\"status\":1,\"day\":0}"));   // as the survey sends it
            // Switching the filter rebuilds the grid, which fetches progress again now that the
            // scores above are stored.
            string screen = hub.Do("click Filters/Core\nwait 1");
            Assert.Contains("amll/status: text \"IN PROGRESS\"", screen);
            Assert.Contains("amll/progress: text \"66%\"", screen);
            Assert.Contains("amll/score: text \"1500\"", screen);    // the topic scores so far: the total comes at the course's end
            Assert.Contains("amll/ranking: text \"2nd\"", screen);
            Assert.Matches("amll/daysRemaining: text \"Days Remaining 2[89]\"", screen);
            Assert.Matches("pulse/daysRemaining: text \"Days Remaining 2[89]\"", hub.Do("click Filters/Pulse\nwait 1"));
        }

        [Fact] // job 21
        public void CardWithoutADaysRemainingTextStillShowsItsStatus()
        {
            using Server server = new Server("--courses", "amll");
            using Player hub = new Player("hub", server.Url, null, "--set", "HUB_CoreItemCard.feedbackDisplay.daysRemaining = null");
            Assert.Contains("amll/status: text \"Not Started\"", SignIn(hub));
        }

        [Fact] // job 22
        public void LaunchStartsTheCourseWithTheSignInShowsRunningAndReenablesTheCardOnExit()
        {
            using Server server = new Server("--courses", "amll");
            // A shell script placed at amll/amll.exe in the hub's data folder writes the arguments
            // it gets to amll.exe.args, then sleeps one second so the course stays running for a
            // while.
            string data = Path.Combine(Player.NewDataDir(), "hub"), exe = Path.Combine(data, "amll", "amll.exe");
            Directory.CreateDirectory(Path.GetDirectoryName(exe));
            File.WriteAllText(exe, "#!/bin/sh\necho \"$@\" > \"$0.args\"\nsleep 1\n");
            // The script needs the execute bit for the hub to start it; setting it through
            // UnixFileMode ties this test to a Unix host.
            File.SetUnixFileMode(exe, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
            using Player hub = new Player("hub", server.Url, data);
            SignIn(hub);
            // avatar3 is picked before launching; the last assertion expects it stored for this
            // e-mail in StudentPreferences.json, one folder above the data directory.
            hub.Do("click HUB_Main/Avatar\nclick AvatarPanel/Avatars/avatar3\nclick AvatarPanel/Done");
            string screen = hub.Do("click Grid/amll/Launch");
            // While the course runs, its card's button is disabled and labelled RUNNING.
            Assert.Contains("amll/Launch: button (disabled)", screen);
            Assert.Contains("amll/Launch/Text: text \"RUNNING\"", screen);
            // 2.5 s outlasts the script's 1 s sleep, so the course has exited; wait 1 then lets
            // the hub react before the screen is read.
            Thread.Sleep(2500);
            screen = hub.Do("wait 1");
            // Carriage returns are stripped so the newline right after "button" proves the card is
            // no longer marked disabled.
            Assert.Contains("amll/Launch: button\n", screen.Replace("\r", ""));
            Assert.Contains("amll/Launch/Text: text \"Start\"", screen); // progress fetched again (PostRun shows "Continue" until then)
            // The launch must pass the sign-in on the command line: the flag, the e-mail and the
            // PIN the server last mailed for it.
            Assert.Equal($"--LaunchedFromHub --UserName {Email} --PinNumber {GameServer.ServerApp.LastPin(Email)}", File.ReadAllText(exe + ".args").Trim());
            Assert.Contains($"\"{Email}\": \"avatar3\"", File.ReadAllText(Path.Combine(data, "..", "StudentPreferences.json"))); // the avatar, stored for the course
        }

        [Fact]
        public void WrongPinShowsItsErrorAndOkGoesBackToTheEmail()
        {
            using Server server = new Server("--courses", "amll");
            using Player hub = new Player("hub", server.Url);
            string screen = SignIn(hub, pin: "000000");
            Assert.Contains("errorText: text \"The pin you entered was incorrect.", screen);
            Assert.DoesNotContain("HUB_Main", screen);
            // OK on the error screen must return to the e-mail field.
            Assert.Contains("Hub/SignIn/panelSignin/email", hub.Do("click serverErrorScreen/OK\nwait 1"));
        }

        [Fact]
        public void APinCheckThatTimesOutShowsTheErrorScreen()
        {
            using Server server = new Server("--courses", "amll");
            using Relay relay = new Relay(server.Url) { Stall = "PUT /player_registrations" };
            using Player hub = new Player("hub", relay.Url);
            Assert.Contains("errorText: text \"Oops... TimedOut\"", SignIn(hub));   // BestHTTP's 60 s time-out passes (real time), with no exception
        }

        [Fact]
        public void UnknownEmailShowsTheNotRegisteredErrorAndTheContactForm()
        {
            using Server server = new Server("--courses", "amll", "--email-domains", "x.com");
            using Player hub = new Player("hub", server.Url);
            string screen = hub.Do("type SignIn/panelSignin/email jo@y.com\nclick SignIn/panelSignin/Next\nwait 1");
            Assert.Contains("errorText: text \"This email address is not registered for this course.", screen);
            // The optional button opens the contact form with the typed e-mail already filled in.
            Assert.Contains("Hub/SignIn/contactPanel/email: input \"jo@y.com\"", hub.Do("click serverErrorScreen/optionalButton"));
            screen = hub.Do("click contactPanel/Back\nwait 1");
            Assert.Contains("Hub/SignIn/panelSignin/email", screen);
            Assert.DoesNotContain("contactPanel", screen);
        }

        [Fact]
        public void FilterTogglesShowOnlyThatTypeOfCourse()
        {
            using Server server = new Server("--courses", "amll,nudges,pulse");
            using Player hub = new Player("hub", server.Url);
            SignIn(hub);
            // The Pulse filter must leave only the pulse card; All then brings back all three.
            string screen = hub.Do("click Filters/Pulse");
            Assert.Equal(new[] { "pulse" }, Regex.Matches(screen, @"Grid/(\w+)/Launch:").Select(m => m.Groups[1].Value));
            screen = hub.Do("click Filters/All");
            Assert.Equal(3, Regex.Matches(screen, @"Grid/(\w+)/Launch:").Count);
        }

        [Fact]
        public void PollRebuildsTheGridOnlyWhenTheCourseListChanges()
        {
            using Server server = new Server();
            // Only amll is registered when the hub signs in.
            server.Register(Email, "amll");
            using Player hub = new Player("hub", server.Url);
            SignIn(hub);
            hub.Do("wait 61\nwait 1");
            // Registering pulse between the two waits changes the course list for the second poll
            // only, so the log must show two polls but one change, and the rebuilt grid gains the
            // pulse card.
            server.Register(Email, "pulse");
            string screen = hub.Do("wait 61\nwait 1"), log = hub.Log;
            Assert.Equal(2, Regex.Matches(log, "OnPollCourseList").Count);
            Assert.Equal(1, Regex.Matches(log, "Courses changed").Count);
            Assert.Contains("Grid/pulse/Launch:", screen);
        }

        [Fact]
        public void MissingCourseFileOffersTheDownloadOnlyWhenTheServerHasIt()
        {
            string files = Server.DataCopy();   // with the courses' data, the progress replies take their time, as in a hub start
            // Only amll gets a file in the served files folder; a single character is enough, as
            // the hub only checks whether the file is there.
            Directory.CreateDirectory(Path.Combine(files, "files", "amll"));
            File.WriteAllText(Path.Combine(files, "files", "amll", "amll.exe.gz"), "x");
            using Server server = new Server("--data-dir", files, "--courses", "amll,pulse,nudges,abc");
            using Player hub = new Player("hub", server.Url);
            string screen = SignIn(hub);
            Assert.Contains("pulse/Launch: button (disabled)", screen);
            Assert.Contains("amll/Launch/Text: text \"Download\"", screen);   // kept, whichever reply comes first: the HEAD or the progress
            Assert.Equal(3, Regex.Matches(screen, "Launch/Text: text \"Unavailable\"").Count);
            Assert.Contains("Hub/HUB_Main/downloadCoursePanel", hub.Do("click Grid/amll/Launch"));
            // pulse has no file, so the hub's check gets 404 and logs the URL it tried.
            Assert.Contains("course file missing, code:404 url:" + server.Url + "/files/pulse/pulse.exe.gz", hub.Log);
            string nudges = Regex.Match(hub.Log, @"GetProgress (\w+) Nudges").Groups[1].Value;
            Send(server, HttpMethod.Put, "/player_registrations/" + nudges, ("confirmation_code_response", GameServer.ServerApp.LastPin(Email)));   // as the course signs in
            // Sets the nudges session's next nudge to today; after each rebuild below the card
            // must still read Unavailable, whatever order its replies come in.
            Send(server, HttpMethod.Post, "/nudges/session/" + nudges, ("notify", "true"), ("date_of_next_nudge", DateTime.Today.ToString("yyyy-MM-dd")));
            foreach (string filter in new[] { "Nudges", "All", "Nudges", "All", "Nudges", "All", "Nudges", "All" })   // each rebuild's progress, with its date, may come after its HEAD
                Assert.Contains("nudges/Launch/Text: text \"Unavailable\"", hub.Do($"click Filters/{filter}\nwait 1"));
        }
    }
}
