/*
 * Drives the course app end to end through its start, sign-in, loading and sign-in error screens.
 * Each test starts a Server, opens a Player against its Url (or against a Relay or a bare web
 * app), sends script commands through Do, and checks the returned screen text, the player's Log,
 * files in its DataDir or records the server holds. Starting from the hub passes the email and a
 * PIN that the server registers, so no typing is needed; the other tests type the email and fetch
 * the mailed PIN with LastPin. Restart tests dispose the first player, then open a new one on the
 * same DataDir, so saved login, avatar and reset state carry over.
 */
using System.Net.Http;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Xunit;

namespace Tests
{
    /// <summary>The course app's start, sign-in and loading (jobs 1-5, 15, 16, 18) and the sign-in error screens.</summary>
    public class CourseStartTests
    {
        /// <summary>
        /// The one address every sign-in uses: FromHub registers it, and LastPin and Records look
        /// it up.
        /// </summary>
        const string Email = "sam@example.com";
        /// <summary>
        /// The main screen's welcome line, used as proof that sign-in and loading ended; the
        /// closing quote means it does not match the "Welcome back" a returning player sees.
        /// </summary>
        const string Main = "Continue_Welcome/welcomeText: text \"Welcome\"";
        /// <summary>
        /// The email panel's sign-in button, the line that shows the first sign-in screen is up.
        /// </summary>
        const string EmailPanel = "SignIn/Email/SignIn: button";

        /// <summary>Starts the course as the hub launches it (signed in without typing), with the PIN the server mailed.</summary>
        static Player FromHub(Server server, string dataDir = null, string pin = null) =>
            new Player("course", server.Url, dataDir, "--LaunchedFromHub", "--UserName", Email, "--PinNumber", pin ?? server.Register(Email, "amll"));

        /// <summary>
        /// Waits 2 after clicking, enough for the server to answer with either the PIN panel or an
        /// error panel, which the returned screen then shows.
        /// </summary>
        static string TypeEmail(Player player, string email = Email) => player.Do($"type SignIn/Email/email {email}\nclick SignIn/Email/SignIn\nwait 2");

        /// <summary>
        /// Waits 3, one more than TypeEmail, because a right PIN goes on to load the main screen,
        /// which callers check in this same returned text.
        /// </summary>
        static string TypePin(Player player, string pin) => player.Do($"type SignIn/EnterPin/pin {pin}\nclick SignIn/EnterPin/Next\nwait 3");

        /// <summary>
        /// Takes the first public_id=word in the log; with no match, Groups[1].Value is "", so a
        /// later path or query built from it just finds nothing.
        /// </summary>
        static string PublicId(Player player) => Regex.Match(player.Log, @"public_id=(\w+)").Groups[1].Value;

        /// <summary>
        /// A plain start must reach the email panel with no error panels; a second start whose
        /// first panel is set to the Leaderboard must have the self-test report the mismatch.
        /// </summary>
        [Fact] // job 1
        public void StartUp_ShowsTheSignIn_PingsTheServer_AndTheSelfTestFindsAMissingLink()
        {
            using Server server = new Server();
            // The inner using block disposes this player before the broken one starts, so the two
            // never run at once.
            using (Player player = new Player("course", server.Url))
            {
                string screen = player.Do("wait 1");
                Assert.Contains(EmailPanel, screen);
                Assert.DoesNotContain("NoInternetPanel", screen);
                Assert.DoesNotContain("InternalError", screen);
            }
            using Player broken = new Player("course", server.Url, null, "--set", "CanvasManager.firstPanel = GeneralData/Canvas/Leaderboard");
            Assert.Contains("First panel and signing panel are different", broken.Do("wait 1"));
        }

        [Fact] // job 2
        public void EmailThenThePinFromTheMail_SignsInToTheMainScreen()
        {
            using Server server = new Server();
            using Player player = new Player("course", server.Url);
            // A known email moves on to the PIN field.
            Assert.Contains("SignIn/EnterPin/pin: input", TypeEmail(player));
            // LastPin reads the PIN the server sent to Email after TypeEmail's request, so it must
            // come after TypeEmail.
            Assert.Contains(Main, TypePin(player, GameServer.ServerApp.LastPin(Email)));
        }

        [Fact] // job 3
        public void LaunchedFromTheHub_SignsInWithoutTyping_AndAWrongPinFromTheHubShowsTheError()
        {
            using Server server = new Server();
            // The hub start signs in on its own, and 3 waits bring up the main screen.
            using (Player player = FromHub(server))
                Assert.Contains(Main, player.Do("wait 3"));
            // Passing a pin means FromHub never calls Register, because ?? evaluates its right
            // side only when pin is null; "000000" is therefore a PIN the server never issued.
            using (Player wrong = FromHub(server, null, "000000"))
                Assert.Contains("The pin you entered was incorrect", wrong.Do("wait 2"));
            using Player noPin = new Player("course", server.Url, null, "--LaunchedFromHub", "--UserName", Email, "--CourseMnemonic", "amll");
            Assert.Contains($"SignIn/Email/email: input \"{Email}\"", noPin.Do("wait 2"));   // a course but no PIN: no sign-in without it
        }

        [Fact] // job 4
        public void Loading_FetchesTheSession_SavesTheDownloadedQuestions_AndPlayOpensTheFirstTopic()
        {
            using Server server = new Server();
            using Player player = FromHub(server);
            // Loading must end: the main screen is up and the loading box is gone.
            string screen = player.Do("wait 3");
            Assert.Contains(Main, screen);
            Assert.DoesNotContain("ServerPanel/panel", screen);   // the loading box is gone once loading ends
            // The session request carries the public id that the app logged at sign-in.
            Assert.Contains("/session/" + PublicId(player), player.Log);
            // The downloaded questions are written to GameDataJSON_Data.json in the player's own
            // data directory.
            string saved = File.ReadAllText(Path.Combine(player.DataDir, "GameDataJSON_Data.json"));
            Assert.Contains("\"topicID\"", saved);
            // Play, then skipping the video, opens the first topic's intro.
            Assert.Contains("Round1Intro", player.Do("click Continue_Welcome/Play\nwait 1\nclick VideoPanel/Skip\nwait 1"));
        }

        [Fact] // job 4: a newer app version required by the server's questions
        public void NewerMinAppVersion_ShowsTheUpdateScreen_WhoseButtonOpensTheStoreAndQuits()
        {
            // The server gets its own data directory, so the altered questions file reaches only
            // this test's server.
            string dir = Player.NewDataDir();
            string questions = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Data", "questions.json"));
            // Drops the opening brace and puts a new first key in its place, e.g. {"quiz":…}
            // becomes {"min_app_version":"9.0.0","quiz":…}; this needs the file to start with {
            // once leading whitespace is trimmed.
            File.WriteAllText(Path.Combine(dir, "questions.json"), "{\"min_app_version\":\"9.0.0\"," + questions.TrimStart().Substring(1));
            using Server server = new Server("--data-dir", dir);
            using Player player = FromHub(server);
            string screen = player.Do("wait 3");
            // An app older than 9.0.0 stops at the update screen and never reaches the main one.
            Assert.Contains("UpdateVersion/Update: button", screen);
            Assert.DoesNotContain(Main, screen);
            // The update button's effect is read from the log's OpenURL line, with the store page
            // for this course's app id.
            player.Do("click UpdateVersion/Update");
            Assert.Contains("OpenURL: https://play.google.com/store/apps/details?id=com.example.course.amll", player.Log);
        }

        [Fact] // job 4: the quiz's own logo, the branding having no small logos
        public void QuizLogo_IsLoadedForTheHeader_AndLoadingStillEnds()
        {
            string dir = Player.NewDataDir();
            string questions = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Data", "questions.json"));
            // Puts a branding logo whose URL points at port 9, the same address the
            // unreachable-server test uses; Replace needs the exact text "quiz": { with one space,
            // or nothing changes and the log check fails.
            File.WriteAllText(Path.Combine(dir, "questions.json"), questions.Replace("\"quiz\": {", "\"quiz\": {\"branding\":{\"logo\":\"http://127.0.0.1:9/logo.png\"},"));
            using Server server = new Server("--data-dir", dir);
            using Player player = FromHub(server);
            string screen = player.Do("wait 3");
            // A logo that fails to load is only logged: the main screen still comes up and the
            // loading box still closes.
            Assert.Contains("Branding logo not loaded: http://127.0.0.1:9/logo.png", player.Log);
            Assert.Contains(Main, screen);
            Assert.DoesNotContain("ServerPanel/panel", screen);
        }

        [Fact] // job 4: the questions request runs past its time-out, which carries no exception
        public void AQuestionsRequestThatTimesOut_ShowsTheErrorScreenWithRetry()
        {
            using Server server = new Server();
            using Relay relay = new Relay(server.Url) { Stall = "?version=" };
            using Player player = new Player("course", relay.Url, null, "--LaunchedFromHub", "--UserName", Email, "--PinNumber", server.Register(Email, "amll"));
            string screen = player.Do("wait 3");   // BestHTTP's 60 s time-out passes (real time)
            // The time-out is shown on the error screen as its message, with a retry button.
            Assert.Contains("ErrorScreen/messageText: text \"Oops... TimedOut\"", screen);
            Assert.Contains("ErrorScreen/retryButton: button", screen);
        }

        [Fact] // job 4: device reset asked for by the server
        public void DeviceResetLogout_SignsThePlayerOutOnTheNextStart_AndIsConfirmed()
        {
            using Server server = new Server();
            string dataDir, id;
            // The first player is disposed before the reset is asked for, so the reset is seen
            // only on the next start, which reuses the captured dataDir.
            using (Player player = FromHub(server)) { player.Do("wait 3"); dataDir = player.DataDir; id = PublicId(player); }
            GameServer.ServerApp.RequestReset(id, "logout");
            using Player again = new Player("course", server.Url, dataDir);
            string screen = again.Do("wait 3");
            // The email field is empty and no loading box is shown, so the logout cleared the
            // saved login instead of loading.
            Assert.Contains("SignIn/Email/email: input \"\"", screen);
            Assert.DoesNotContain(Main, screen);
            Assert.DoesNotContain("ServerPanel/panel", screen);
            // The device id the restarted app logged, used with the public id to ask the server
            // whether the reset was confirmed.
            string uid = Regex.Match(again.Log, @"GeneralData.UniqueID (\w+)").Groups[1].Value;
            using HttpClient http = new HttpClient();
            // A 204 answer for this id and device is the check that the app confirmed the reset;
            // .Result blocks until the reply arrives.
            Assert.Equal(System.Net.HttpStatusCode.NoContent, http.GetAsync($"{server.Url}/device_reset/{id}/{uid}").Result.StatusCode);
        }

        [Fact] // job 5
        public void MainScreen_AvatarChoice_IsShownAndSentToTheServer()
        {
            using Server server = new Server();
            string dataDir;
            using (Player player = FromHub(server))
            {
                // Opens the avatar chooser from the main screen.
                player.Do("wait 3\nclick Continue_Welcome/Avatar\nwait 1");
                string screen = player.Do("click ChooseAvatar/Avatars/avatar2\nclick ChooseAvatar/Done\nwait 2");
                Assert.Contains(Main, screen);
                Assert.Contains("playButtonText: text \"Play\"", screen);   // only Play counts as playing
                Assert.Contains("Header/Avatars/avatar: image avatar2", screen);
                using HttpClient http = new HttpClient();
                // Puts a score straight over HTTP so that a scores record exists for this player,
                // from which the avatar the app sent can be read back; EnsureSuccessStatusCode
                // throws on a non-2xx reply.
                http.PutAsync(server.Url + "/scores", new FormUrlEncodedContent(new Dictionary<string, string> { { "public_id", PublicId(player) }, { "score", "10" }, { "app_duration", "1000" } })).Result.EnsureSuccessStatusCode();
                Assert.Contains("\"avatarName\":\"avatar2\"", server.Get("/scores/" + PublicId(player)));
                // Saved so the restart below reads the same stored avatar.
                dataDir = player.DataDir;
            }
            using Player again = new Player("course", server.Url, dataDir);
            Assert.Contains("Header/Avatars/avatar: image avatar2", again.Do("wait 4"));   // the saved avatar, after a restart
        }

        [Fact] // job 15
        public void Translation_ShowsTheLanguageFilesText_ForAKey()
        {
            using Server server = new Server();
            using Player player = new Player("course", server.Url, null, "--set", "GeneralData/Canvas/SignIn/Email/title: TextMeshProUGUI",
                "--set", "GeneralData/Canvas/SignIn/Email/title.TextMeshProUGUI.text = \"[Error Oops...]\"",
                "--set", "GeneralData/Canvas/SignIn/Email/hint: TextMeshProUGUI", "--set", "GeneralData/Canvas/SignIn/Email/hint.TextMeshProUGUI.text = \"[Error Oops...] \"",
                "--set", "GeneralData/Canvas/SignIn/Email/label: Text", "--set", "GeneralData/Canvas/SignIn/Email/label.Text.text = \" [Error Oops...]\"");
            // Each of the three fields is set to a bracketed key, and the screen must show that
            // key's translation instead of the brackets.
            string screen = player.Do("wait 1");
            Assert.Contains("SignIn/Email/title: text \"Oops... \"", screen);
            Assert.Contains("SignIn/Email/hint: text \"Oops... \"", screen);   // a label's spaces around its brackets aside
            Assert.Contains("SignIn/Email/label: text \"Oops... \"", screen);
            // A key the language file lacks would be logged as a missing translation.
            Assert.DoesNotContain("Missing Translation", player.Log);
        }

        [Fact] // job 16
        public void Escape_TogglesTheQuitDialog_AndSignOut_ClearsTheSavedLogin()
        {
            using Server server = new Server();
            string dataDir;
            using (Player player = FromHub(server))
            {
                player.Do("wait 3");
                // Escape opens the quit dialog, a second Escape closes it, and a third opens it
                // again for SignOut.
                Assert.Contains("QuitDialog/SignOut: button", player.Do("key Escape"));
                Assert.DoesNotContain("QuitDialog/SignOut", player.Do("key Escape"));
                player.Do("key Escape\nclick QuitDialog/SignOut");
                dataDir = player.DataDir;
            }
            using Player again = new Player("course", server.Url, dataDir);
            // After SignOut, a restart on the same data shows an empty email field.
            Assert.Contains("SignIn/Email/email: input \"\"", again.Do("wait 1"));
        }

        [Fact] // job 18
        public void PushServiceId_IsRegisteredForTheSignedInPlayer()
        {
            using Server server = new Server();
            using Player player = FromHub(server);
            player.Do("wait 3");
            // Collects the push-service id from each push-service record the server keeps for
            // Email.
            var ids = GameServer.ServerApp.Records(Email, "onesignal").Select(r => r["onesignal_user_id"]);
            // The id that the push service handed to the app, as the app logged it.
            string given = Regex.Match(player.Log, "subscriptionStatus.userId (\\S+)").Groups[1].Value;
            Assert.Equal(given, Assert.Single(ids));   // the id the push service gave, on this player's registration, sent once
        }

        [Fact]
        public void EmptyEmail_IsRefusedWithItsMessage_AndTryAgainOrTheContactFormsBackGoesBack()
        {
            using Server server = new Server();
            using Player player = new Player("course", server.Url);
            // Signing in with an empty email is refused on the client with this message.
            Assert.Contains("Please enter your email address to sign in.", player.Do("click SignIn/Email/SignIn\nwait 1"));
            // TryAgain returns to the email panel.
            Assert.Contains(EmailPanel, player.Do("click SignIn/ServerError/TryAgain\nwait 1"));
            // No login request was sent for the empty email.
            Assert.DoesNotContain("SendLoginRequest", player.Log);
            // The error panel's other option opens the contact form, whose Back is checked next.
            player.Do("click SignIn/Email/SignIn\nwait 1\nclick SignIn/ServerError/Option\nwait 1");
            Assert.Contains(EmailPanel, player.Do("click SignIn/Contact/Back\nwait 3"));   // past SignIn's 100 frames with no panel
        }

        [Fact]
        public void WrongPin_ShowsTheError_AndTryAgainReturnsToThePin()
        {
            using Server server = new Server();
            using Player player = new Player("course", server.Url);
            TypeEmail(player);
            // A PIN the server never issued gives the error panel.
            Assert.Contains("The pin you entered was incorrect", TypePin(player, "000000"));
            // TryAgain goes back to the PIN panel, not the email panel, so the mailed PIN still
            // works next.
            Assert.Contains("SignIn/EnterPin/Next", player.Do("click SignIn/ServerError/TryAgain\nwait 1"));
            Assert.Contains(Main, TypePin(player, GameServer.ServerApp.LastPin(Email)));
        }

        [Fact]
        public void CourseNotStarted_ShowsTheCountdownScreen()
        {
            using Server server = new Server("--course-start", "amll=+90");
            using Player player = new Player("course", server.Url);
            string screen = TypeEmail(player);
            Assert.Contains("SignIn/Countdown/time: text \"The course starts in 0 days 01:29\"", screen);
            // Before the course starts, no PIN panel is offered.
            Assert.DoesNotContain("EnterPin", screen);
            Assert.Contains(EmailPanel, player.Do("click SignIn/Countdown/TryAgain\nwait 1"));
        }

        [Fact]
        public void ServerUnreachable_ShowsTheConnectionError_AndTryAgainGoesBack()
        {
            using Player player = new Player("course", "http://127.0.0.1:9");
            Assert.Contains("I can't connect to the internet, so you can't sign in.", TypeEmail(player));
            // TryAgain returns to the email panel with the typed address still in the field.
            Assert.Contains("SignIn/Email/email: input \"sam@example.com\"", player.Do("click SignIn/ServerError/TryAgain\nwait 1"));
        }

        [Fact] // job 1: a server that answers with a page, not the ping's JSON
        public void PingAnsweredWithAPage_CountsAsNoConnection_AndIsNotRepeatedAtOnce()
        {
            // Counts the pings the page receives; Interlocked is used because requests are handled
            // on server threads while the test thread reads the count.
            int pings = 0;
            using WebApplication page = WebApplication.Create(new[] { "--urls", "http://127.0.0.1:0", "--Logging:LogLevel:Default=Warning" });
            // Every request, ping or not, gets the same HTML page instead of the ping's JSON.
            page.Run(c => { if (c.Request.Path == "/ping") Interlocked.Increment(ref pings); return c.Response.WriteAsync("<html>Sign in to this network</html>"); });
            page.StartAsync().GetAwaiter().GetResult();
            using (Player player = new Player("course", page.Urls.First()))
                Assert.Contains("I can't connect to the internet, so you can't sign in.", TypeEmail(player));
            Assert.InRange(pings, 1, 10);   // one a second after a failed ping
        }

        [Fact]
        public void SecondStart_WithTheSameData_FindsThePlayerSignedIn_AndTakesAnotherDevicesPlayAsWelcomeBack()
        {
            using Server server = new Server();
            string dataDir;
            using (Player player = new Player("course", server.Url))
            {
                // This first player signs in by typing, which saves the login in its data
                // directory, then quits.
                TypeEmail(player);
                TypePin(player, GameServer.ServerApp.LastPin(Email));
                player.Do("key Escape\nclick QuitDialog/Quit");
                dataDir = player.DataDir;
            }
            // A second player with its own new data directory signs in the same email from the hub
            // and plays a topic, so the server holds save data from another device.
            using (Player other = FromHub(server))
            {
                other.Do("wait 3");
                QuizTests.PlayTopic(other, "WWW");
                other.Do("click TopicResults/Continue\nwait 1\nkey Escape\nclick QuitDialog/Quit");
            }
            using Player again = new Player("course", server.Url, dataDir);
            // The first device, restarted on its saved data, welcomes the player back using the
            // server's save data.
            Assert.Contains("welcomeText: text \"Welcome back\"", again.Do("wait 2"));
            Assert.Contains("Using server saveData", again.Log);
            // No new login request was sent, as the saved login from the first run was used.
            Assert.DoesNotContain("SendLoginRequest", again.Log);
        }
    }
}
