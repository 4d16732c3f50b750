/*
 * Tests the topic video: media fetched into the player's data directory after sign-in, the video
 * panel's controls and subtitles, and the video_stats record sent when the video ends.
 * AtMainScreen signs in by e-mail and PIN and dismisses the avatar chooser when it shows.
 * VideoStats reads the records the game server stored for a user. Data builds altered copies of
 * the server data, and Media loads the reference files. Tests alter mediaAssets, leave files out,
 * or start a second server as a late video host, then compare the downloaded bytes with the
 * reference files.
 */
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using System.Text.Json.Nodes;
using Xunit;

namespace Tests
{
    /// <summary>Job 6: the topic video (TopicVideoManagerMP4 fetches, videoclipPanel plays, POST /video_stats).</summary>
    public class VideoTests
    {
        const string Email = "viewer@example.com";

        /// <summary>A player signed in by e-mail and PIN, on the main screen (the questions and media fetched meanwhile).</summary>
        static Player AtMainScreen(Server server, string email = Email)
        {
            string pin = server.Register(email, "amll");
            Player player = new Player("course", server.Url);
            string screen = player.Do($"type SignIn/Email/email {email}\nclick SignIn/Email/SignIn\nwait 2\ntype EnterPin/pin {pin}\nclick EnterPin/Next\nwait 3");
            // A newly registered player may be asked to choose an avatar first; Done leads on to
            // the main screen.
            if (screen.Contains("ChooseAvatar/Done")) screen = player.Do("click ChooseAvatar/Done\nwait 3");
            Assert.Contains("Continue_Welcome/Play", screen);
            return player;
        }

        /// <summary>
        /// Each stored record holds its stats as a JSON string under "video_stats", parsed here
        /// into one element per report. Assert.Single on the result therefore checks that exactly
        /// one report was sent.
        /// </summary>
        static JsonElement[] VideoStats(string email = Email) =>
            GameServer.ServerApp.Records(email, "/video_stats").Select(r => JsonDocument.Parse(r["video_stats"]).RootElement).ToArray();

        /// <summary>A copy of the app's data (less the files named) whose quiz topics are changed first.</summary>
        static string Data(Action<JsonArray> change, params string[] leftOut)
        {
            // leftOut names files the copy omits, so a test can make a file missing on the server.
            string data = Server.DataCopy(leftOut), file = Path.Combine(data, "questions.json");
            JsonNode questions = JsonNode.Parse(File.ReadAllText(file));
            // change edits the topic array in place, and the whole document is written back before
            // any server starts on the copy.
            change(questions["quiz"]["topic"].AsArray());
            File.WriteAllText(file, questions.ToJsonString());
            return data;
        }

        /// <summary>
        /// The reference media come from the test output's Data/media folder, the same files the
        /// server's data copy holds.
        /// </summary>
        static byte[] Media(string name) => File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "Data", "media", name));

        [Fact]
        public void TopicVideo_IsFetchedAndPlayedWithSubtitles_ThenStatsSentAndRoundIntroShown()
        {
            using Server server = new Server();
            using Player player = AtMainScreen(server);
            // Byte-for-byte equality shows topic 1's video was fetched whole during sign-in,
            // before Play was pressed.
            Assert.Equal(File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "Data", "media", "topic1.mp4")), File.ReadAllBytes(Path.Combine(player.DataDir, "topic1.mp4")));
            Assert.True(File.Exists(Path.Combine(player.DataDir, "topic1.srt")));

            string screen = player.Do("click Continue_Welcome/Play\nwait 1\nclick VideoPanel/Subtitles\nwait 2");
            Assert.Contains("VideoPanel/videoTitle: text \"Know your customer\"", screen);
            Assert.Contains("VideoPanel/subtitleTextBoxPanel: text \"Always check who a new customer is.\"", screen);

            // The second Skip must not count again, so skipPress is 1 below.
            Assert.Contains("Round1Intro/Start", player.Do("click VideoPanel/Skip\nclick VideoPanel/Skip\nwait 1"));   // a double tap
            player.Do("wait 1");
            // The extra wait lets the stats POST reach the server before its records are read.
            JsonElement stats = Assert.Single(VideoStats());
            Assert.Equal(11, stats.GetProperty("topicID").GetInt32());
            Assert.Equal(1, stats.GetProperty("skipPress").GetInt32());
            // Subtitles were on for the 2 s wait, so more than 1500 ms is expected.
            Assert.True(stats.GetProperty("subtitleMs").GetInt32() > 1500);
        }

        [Fact]
        public void PauseRewindForward_AreCounted_AndAVideoWatchedToItsEndIsReportedOnce()
        {
            using Server server = new Server();
            using Player player = AtMainScreen(server);
            // The pause lasts the 2 s wait, which pauseMs reports below.
            player.Do("click Continue_Welcome/Play\nwait 2\nclick VideoPanel/PlayPause\nwait 2");
            string slider = player.Do("click VideoPanel/PlayPause\nclick VideoPanel/Rewind\nclick VideoPanel/Forward\nclick VideoPanel/Forward");
            Assert.Matches("VideoPanel/timeSlider: slider 3[01]", slider);   // paused near 2 s, back 1 s, on 2 s

            // The rest of the video plays out and the round intro opens; the stats are still sent
            // only once.
            Assert.Contains("Round1Intro/Start", player.Do("wait 6"));
            player.Do("wait 1");
            JsonElement stats = Assert.Single(VideoStats());
            Assert.Equal(1, stats.GetProperty("pausePress").GetInt32());
            Assert.Equal(1, stats.GetProperty("rewPress").GetInt32());
            Assert.Equal(2, stats.GetProperty("fastFPress").GetInt32());
            Assert.Equal(0, stats.GetProperty("skipPress").GetInt32());
            // 1900 ms rather than 2000 leaves room for timing slack around the 2 s pause.
            Assert.True(stats.GetProperty("pauseMs").GetInt32() >= 1900);
        }

        [Fact]
        public void AForwardJumpToTheEnd_LeavesTheVideo_AndIsReportedOnce()
        {
            using Server server = new Server();
            using Player player = AtMainScreen(server);
            player.Do("click Continue_Welcome/Play\nwait 2");
            // Eight Forward presses jump past the end and leave the video. Only a positive
            // fastFPress is checked, not the exact count.
            Assert.Contains("Round1Intro/Start", player.Do(string.Concat(Enumerable.Repeat("click VideoPanel/Forward\n", 8)) + "wait 1"));
            player.Do("wait 1");
            Assert.True(Assert.Single(VideoStats()).GetProperty("fastFPress").GetInt32() > 0);
        }

        [Fact]
        public void ATopicInParts_HasEveryPartFetched_ARepeatedPartOnce_AndTheTopicsAfterItToo()
        {
            // Topic 1 in three parts: its own video, topic 2's, and its own again (topic 2's video repeats one of them).
            string data = Data(topics => topics[0]["mediaAssets"] = new JsonArray(topics[0]["mediaAssets"][0].DeepClone(), topics[1]["mediaAssets"][0].DeepClone(), topics[0]["mediaAssets"][0].DeepClone()));
            using Server server = new Server("--data-dir", data);
            using Player player = AtMainScreen(server);
            // Topic 2's video, listed inside topic 1, must still be present. topic3.mp4 shows
            // fetching went on past the topic in parts.
            foreach (string video in new[] { "topic1.mp4", "topic2.mp4", "topic3.mp4" })
                Assert.Equal(Media(video), File.ReadAllBytes(Path.Combine(player.DataDir, video)));
            Assert.Contains("VideoPanel/videoTitle: text \"Know your customer\"", player.Do("click Continue_Welcome/Play\nwait 1"));
        }

        [Fact]
        public void AVideoFetchTriedAgainAfterItFailed_IsFetchedOnce()
        {
            // Binding port 0 lets the operating system pick a free port. Stopping at once leaves
            // the video address pointing at a port nothing listens on yet.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            string data = Data(topics => topics[0]["mediaAssets"][0]["video_url"] = $"http://127.0.0.1:{port}/media/topic1.mp4");
            using Server server = new Server("--data-dir", data);
            using Player player = AtMainScreen(server);   // topic 1's video host is not up yet: its fetch fails
            // The failed fetch must leave no file behind.
            Assert.False(File.Exists(Path.Combine(player.DataDir, "topic1.mp4")));

            using Server videoHost = new Server("--data-dir", data, "--urls", $"http://127.0.0.1:{port}");
            // "call" runs TryAgain on TopicVideoManagerMP4 directly. With a host now on that port,
            // equal bytes show one whole copy was written.
            player.Do("call TopicVideoManagerMP4 TryAgain\nwait 6");
            Assert.Equal(Media("topic1.mp4"), File.ReadAllBytes(Path.Combine(player.DataDir, "topic1.mp4")));
        }

        [Theory]
        [InlineData("no media")]
        [InlineData("subtitle hash")]
        public void AVideoTheServerHasLater_IsFetchedWhenTheMainScreenOpensAgain(string topic2)
        {
            // Topic 2 without media, or with a subtitle hash for the subtitles the server does not have.
            string data = topic2 == "no media" ? Data(topics => topics[1]["mediaAssets"] = new JsonArray(), "topic3.mp4")
                : Data(topics => topics[1]["mediaAssets"][0]["subtitles_url_md5"] = "0123456789abcdef0123456789abcdef", "topic3.mp4", "topic2.srt");
            using Server server = new Server("--data-dir", data);
            using Player player = AtMainScreen(server);
            // topic3.mp4 was left out of the server's data, so nothing is fetched for it yet.
            Assert.False(File.Exists(Path.Combine(player.DataDir, "topic3.mp4")));

            // The file is now on the server. Playing topic 1 and continuing reopens the main
            // screen, which fetches again.
            File.WriteAllBytes(Path.Combine(data, "media", "topic3.mp4"), Media("topic3.mp4"));
            QuizTests.PlayTopic(player, "RRR");
            player.Do("click TopicResults/Continue\nwait 2");
            Assert.Equal(Media("topic3.mp4"), File.ReadAllBytes(Path.Combine(player.DataDir, "topic3.mp4")));
        }

        [Theory]
        [InlineData("topic1.mp4", false)]
        [InlineData("topic2.srt", false)]
        [InlineData("topic1.mp4", true)]
        [InlineData("topic2.srt", true)]
        public void AMissingOrRefusedMediaFile_IsNotSaved_AndTheTopicGoesOnWithoutIt(string missing, bool refused)
        {
            // Refused: the server has the file, but the file's address is one it answers with an error status (401).
            string data = Server.DataCopy(refused ? new string[0] : new[] { missing }), questions = Path.Combine(data, "questions.json");
            // Rewriting the path in the questions text sends the fetch to the refusing address,
            // while the file itself stays in the data copy.
            if (refused) File.WriteAllText(questions, File.ReadAllText(questions).Replace("/media/" + missing, "/session/" + missing));
            using Server server = new Server("--data-dir", data);
            using Player player = AtMainScreen(server);
            // The missing or refused file is not saved.
            Assert.False(File.Exists(Path.Combine(player.DataDir, missing)));
            // topic3.mp4 is still fetched, so one failure does not stop the later topics.
            Assert.True(File.Exists(Path.Combine(player.DataDir, "topic3.mp4")));

            string screen = player.Do("click Continue_Welcome/Play\nwait 1\nclick VideoPanel/Subtitles\nwait 2");
            if (missing.EndsWith(".mp4"))
                Assert.Contains("Round1Intro/Start", screen);   // no video to play: straight on to the round
            else
            {
                QuizTests.PlayTopic(player, "RRR", "wait 0");   // topic 1 with its subtitles on
                // Topic 2 is played next; its subtitle file was missing or refused.
                screen = player.Do("click TopicResults/Continue\nwait 1\nclick Continue_Welcome/Play\nwait 2");
                Assert.Contains("videoTitle: text \"Spotting suspicious activity\"", screen);
                Assert.Contains("VideoPanel/subtitleTextBoxPanel: text \"\"", screen);   // plays without subtitles, not topic 1's
            }
        }
    }
}
