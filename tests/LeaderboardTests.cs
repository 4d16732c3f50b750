/*
 * Checks the course app's leaderboard against scores held by an in-process server: the podium and
 * own row, keeping the tables across a restart with the server gone, replacing one's own score
 * only with a better one, switching tables, and the nudge table. SignedIn signs a course Player in
 * through the e-mail and PIN screens and returns it on the main screen; OtherPlayer registers and
 * confirms another player over HTTP and stores a score for them. The player's own scores are added
 * with the call command, and what reached the server is read back with Server.Get.
 */
using System.Net.Http;
using System.Text.Json;
using Xunit;

namespace Tests
{
    /// <summary>Job 10: Leaderboards (saved in PlayerPrefs, my score, tables from the server) and the leaderboard screen.</summary>
    public class LeaderboardTests
    {
        /// <summary>A player signed in by e-mail and PIN (the PIN the e-mail step mailed), on the main screen.</summary>
        public static Player SignedIn(Server server, string email, string dataDir = null)
        {
            // dataDir lets a later Player reopen the same saved data; null gives a fresh temporary
            // folder.
            Player player = new Player("course", server.Url, dataDir);
            player.Do($"type SignIn/Email/email {email}\nclick SignIn/Email/SignIn\nwait 2");
            // The PIN is the one the server recorded during the e-mail step above.
            string screen = player.Do($"type EnterPin/pin {GameServer.ServerApp.LastPin(email)}\nclick EnterPin/Next\nwait 3");
            // If the avatar choice appears, Done is pressed so the main screen is reached either
            // way.
            if (screen.Contains("ChooseAvatar/Done")) screen = player.Do("click ChooseAvatar/Done\nwait 2");
            Assert.Contains("Continue_Welcome/Leaderboard", screen);
            return player;
        }

        /// <summary>Another player of the course, signed in on the server, with a score (PUT /scores, or the path and fields given); gives the public id.</summary>
        public static string OtherPlayer(Server server, string email, int score, int seconds, string mnemonic = "amll", string path = "/scores", params (string, string)[] more)
        {
            using HttpClient http = new HttpClient();
            // Local helper that sends a form, throws on a non-success status and returns the reply
            // body.
            string Send(HttpMethod method, string to, params (string, string)[] fields) =>
                http.Send(new HttpRequestMessage(method, server.Url + to) { Content = new FormUrlEncodedContent(fields.Select(f => new KeyValuePair<string, string>(f.Item1, f.Item2))) })
                    .EnsureSuccessStatusCode().Content.ReadAsStringAsync().GetAwaiter().GetResult();
            // The registration reply nests the id under player_registration.public_id.
            string id = JsonDocument.Parse(Send(HttpMethod.Post, "/player_registrations", ("email", email), ("course_mnemonic", mnemonic)))
                .RootElement.GetProperty("player_registration").GetProperty("public_id").GetString();
            // The registration is confirmed with the mailed PIN before any score is sent.
            Send(HttpMethod.Put, "/player_registrations/" + id, ("confirmation_code_response", GameServer.ServerApp.LastPin(email)));
            // The duration goes in milliseconds, so 300 seconds become "300000"; extra fields are
            // appended, such as the table of a nudge score.
            Send(HttpMethod.Put, path, new[] { ("public_id", id), ("score", score.ToString()), ("app_duration", (seconds * 1000).ToString()), ("star_count", "3") }.Concat(more).ToArray());
            return id;
        }

        [Fact]
        public void Leaderboard_ShowsPodiumAndMyRow_AndKeepsItsTablesAcrossARestartWithTheServerDown()
        {
            // Declared outside the server's scope so the restarted player can reopen the same
            // saved data.
            string dataDir;
            using (Server server = new Server())
            {
                // Three rivals scoring 900, 700 and 500.
                OtherPlayer(server, "bob@example.com", 900, 300);
                OtherPlayer(server, "cat@example.com", 700, 200);
                OtherPlayer(server, "dan@example.com", 500, 250);
                using Player player = SignedIn(server, "ann@example.com");
                dataDir = player.DataDir;
                // Adding 450 puts this player below all three, so the podium holds 900, 700 and
                // 500 and the own row shows position 4; scores are drawn with five digits, 700 as
                // "00700".
                string screen = player.Do("call Leaderboards AddMyGlobalScore 0 450 4 100 false\nwait 1\nclick Continue_Welcome/Leaderboard\nwait 1");
                Assert.Contains("Leaderboard/Podium1/UI_Name: text \"Bob\"", screen);
                Assert.Contains("Leaderboard/Places23/Podium2/UI_Score: text \"00700\"", screen);
                Assert.Contains("Leaderboard/Places23/Podium3/UI_Name: text \"Dan\"", screen);
                Assert.Contains("LB List 3/UI_Name: text \"Ann\"", screen);
                Assert.Contains("LB List 3/UI_Position: text \"4\"", screen);
            }
            // The server has been stopped by now, so requests fail; the tables must come from the
            // saved data, shown beside the communication error.
            using (Player restarted = new Player("course", "http://127.0.0.1:9", dataDir))
            {
                string screen = restarted.Do("wait 3\nclick Continue_Welcome/Leaderboard\nwait 1");
                Assert.Contains("Leaderboard/Podium1/UI_Name: text \"Bob\"", screen);
                Assert.Contains("LB List 3/UI_Name: text \"Ann\"", screen);
                Assert.Contains("Leaderboard/messageText: text \"There was a problem communicating with the server.\"", screen);
            }
        }

        [Fact]
        public void MyScore_OnlyABetterScoreReplacesMineAndIsSent()
        {
            using Server server = new Server();
            string bob = OtherPlayer(server, "bob@example.com", 900, 300);
            using Player player = SignedIn(server, "ann@example.com");
            // 600 is added first; 550 is lower, so it must neither replace the shown score nor
            // cause a second send.
            string screen = player.Do("call Leaderboards AddMyGlobalScore 0 600 4 100 false\ncall Leaderboards AddMyGlobalScore 0 550 4 90 false\nwait 1\nclick Continue_Welcome/Leaderboard\nwait 1");
            Assert.Contains("Places23/Podium2/UI_Score: text \"00600\"", screen);
            // Reading scores with the rival's id returns the whole table, in which this player's
            // row must hold 600.
            JsonElement mine = JsonDocument.Parse(server.Get("/scores/" + bob)).RootElement.GetProperty("scores").EnumerateArray().Single(e => e.GetProperty("name").GetString() == "Ann");
            Assert.Equal(600, mine.GetProperty("score").GetInt32());
            // Exactly one send in the log shows the lower score was never sent.
            Assert.Single(player.Log.Split('\n'), l => l.Contains("Sent SendLeaderboardData"));
        }

        [Fact]
        public void TableButtons_SwitchTables_AndAnEmptyTableHidesThePodiumAndSaysSo()
        {
            using Server server = new Server();
            OtherPlayer(server, "bob@example.com", 900, 300);
            using Player player = SignedIn(server, "ann@example.com");
            // Only the Total table has a score, so the Streak table is empty and no podium is
            // drawn.
            string screen = player.Do("click Continue_Welcome/Leaderboard\nwait 1\nclick Leaderboard/Tables/Streak\nwait 1");
            Assert.Contains("Leaderboard/messageText: text \"The high score table is empty.\"", screen);
            Assert.DoesNotContain("Podium", screen);
            Assert.Contains("Leaderboard/Podium1/UI_Name: text \"Bob\"", player.Do("click Leaderboard/Tables/Total\nwait 1"));
        }

        [Fact]
        public void NudgeTable_ShowsTheServersRowsOnFirstOpen_AndMyNudgeScoreGoesToThatTable()
        {
            using Server server = new Server();
            // Two nudge players on table 3 with 40 and 25; zero seconds sends a duration of 0.
            string ned = OtherPlayer(server, "ned@example.com", 40, 0, "nudges", "/nudges/scores", ("table", "3"));
            OtherPlayer(server, "ola@example.com", 25, 0, "nudges", "/nudges/scores", ("table", "3"));
            string pin = server.Register("nia@example.com", "nudges");
            using Player player = new Player("course", server.Url, null, "--LaunchedFromHub", "--UserName", "nia@example.com", "--PinNumber", pin, "--CourseMnemonic", "nudges");
            // After the hub-style launch signs in, this player adds 35 with the table argument 3;
            // ranked 40, 35, 25 the three fill podium places one, two and three.
            string screen = player.Do("wait 4\ncall Leaderboards AddMyGlobalScore 3 35 1 0 false\nwait 1\nclick Continue_Welcome/Leaderboard\nwait 1\nclick Leaderboard/Tables/Streak\nwait 1");
            Assert.Contains("Leaderboard/Podium1/UI_Name: text \"Ned\"", screen);
            Assert.Contains("Places23/Podium2/UI_Name: text \"Nia\"", screen);
            Assert.Contains("Places23/Podium3/UI_Name: text \"Ola\"", screen);
            // The server's table 3 must now hold this player's row.
            Assert.Contains("\"name\":\"Nia\"", server.Get("/nudges/scores/3/" + ned));
            OtherPlayer(server, "pat@example.com", 90, 0, "nudges", "/nudges/scores", ("table", "3"));   // a new top score, the table chosen again
            // Opening Streak again must fetch the table anew, so the 90 takes first place.
            Assert.Contains("Leaderboard/Podium1/UI_Name: text \"Pat\"", player.Do("click Leaderboard/Tables/Streak\nwait 1"));
        }
    }
}
