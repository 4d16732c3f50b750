using System.Text.Json;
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
            if (screen.Contains("ChooseAvatar/Done")) screen = player.Do("click ChooseAvatar/Done\nwait 3");
            Assert.Contains("Continue_Welcome/Play", screen);
            return player;
        }

        static JsonElement[] VideoStats(string email = Email) =>
            GameServer.ServerApp.Records(email, "/video_stats").Select(r => JsonDocument.Parse(r["video_stats"]).RootElement).ToArray();

        [Fact]
        public void TopicVideo_IsFetchedAndPlayedWithSubtitles_ThenStatsSentAndRoundIntroShown()
        {
            using Server server = new Server();
            using Player player = AtMainScreen(server);
            Assert.Equal(File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "Data", "media", "topic1.mp4")), File.ReadAllBytes(Path.Combine(player.DataDir, "topic1.mp4")));
            Assert.True(File.Exists(Path.Combine(player.DataDir, "topic1.srt")));

            string screen = player.Do("click Continue_Welcome/Play\nwait 1\nclick VideoPanel/Subtitles\nwait 2");
            Assert.Contains("VideoPanel/videoTitle: text \"Know your customer\"", screen);
            Assert.Contains("VideoPanel/subtitleTextBoxPanel: text \"Always check who a new customer is.\"", screen);

            Assert.Contains("Round1Intro/Start", player.Do("click VideoPanel/Skip\nwait 1"));
            player.Do("wait 1");
            JsonElement stats = Assert.Single(VideoStats());
            Assert.Equal(11, stats.GetProperty("topicID").GetInt32());
            Assert.Equal(1, stats.GetProperty("skipPress").GetInt32());
            Assert.True(stats.GetProperty("subtitleMs").GetInt32() > 1500);
        }

        [Fact]
        public void PauseRewindForward_AreCounted_AndAVideoWatchedToItsEndIsReportedOnce()
        {
            using Server server = new Server();
            using Player player = AtMainScreen(server);
            player.Do("click Continue_Welcome/Play\nwait 2\nclick VideoPanel/PlayPause\nwait 2");
            string slider = player.Do("click VideoPanel/PlayPause\nclick VideoPanel/Rewind\nclick VideoPanel/Forward\nclick VideoPanel/Forward");
            Assert.Matches("VideoPanel/timeSlider: slider 3[01]", slider);   // paused near 2 s, back 1 s, on 2 s

            Assert.Contains("Round1Intro/Start", player.Do("wait 6"));
            player.Do("wait 1");
            JsonElement stats = Assert.Single(VideoStats());
            Assert.Equal(1, stats.GetProperty("pausePress").GetInt32());
            Assert.Equal(1, stats.GetProperty("rewPress").GetInt32());
            Assert.Equal(2, stats.GetProperty("fastFPress").GetInt32());
            Assert.Equal(0, stats.GetProperty("skipPress").GetInt32());
            Assert.True(stats.GetProperty("pauseMs").GetInt32() >= 1900);
        }

        [Theory]
        [InlineData("topic1.mp4")]
        [InlineData("topic2.srt")]
        public void AMissingMediaFile_IsNotSaved_AndTheTopicGoesOnWithoutIt(string missing)
        {
            string data = Server.DataCopy(missing);
            using Server server = new Server("--data-dir", data);
            using Player player = AtMainScreen(server);
            Assert.False(File.Exists(Path.Combine(player.DataDir, missing)));
            Assert.True(File.Exists(Path.Combine(player.DataDir, "topic3.mp4")));

            string screen = player.Do("click Continue_Welcome/Play\nwait 1\nclick VideoPanel/Subtitles\nwait 2");
            if (missing.EndsWith(".mp4"))
                Assert.Contains("Round1Intro/Start", screen);   // no video to play: straight on to the round
            else
            {
                QuizTests.PlayTopic(player, "RRR", "wait 0");   // topic 1 with its subtitles on
                screen = player.Do("click TopicResults/Continue\nwait 1\nclick Continue_Welcome/Play\nwait 2");
                Assert.Contains("videoTitle: text \"Spotting suspicious activity\"", screen);
                Assert.Contains("VideoPanel/subtitleTextBoxPanel: text \"\"", screen);   // plays without subtitles, not topic 1's
            }
        }
    }
}
