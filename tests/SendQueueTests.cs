/*
 * Checks that the course player's outgoing-message queue sends queued messages in the order they
 * were added, keeps them on disk while the server cannot be reached, sends them once after a
 * restart, and drops a message refused with 401 while signing the player out. Each test signs a
 * player in, runs the Queue script, and compares the player's "Sent" log lines against Kinds.
 * Queue and Kinds must stay in the same order, because the comparisons depend on it. The tests
 * also read the server's stored records to check that nothing was sent twice.
 */
using Xunit;

namespace Tests
{
    /// <summary>Job 14: ServerDataSender keeps its queue across restarts and sends it in order, retrying, dropping what is accepted or refused with 401.</summary>
    public class SendQueueTests
    {
        const string Email = "ann@example.com";

        /// <summary>
        /// One command per message kind, in the same order as Kinds; the leaderboard score for
        /// topic 11 is what produces the topic_stats record with topic_id "11".
        /// </summary>
        const string Queue = "call ServerDataSender AddTimeZoneInfo\ncall ServerDataSender AddMinigameStats {\"q\":1}\n" +
                             "call Leaderboards AddMyGlobalScore 11 300 3 60 false\ncall ServerDataSender AddPlayerSession";

        /// <summary>
        /// Also acts as the filter in Sent, so sends that are not queued here (for example during
        /// sign-in) are left out of the comparison.
        /// </summary>
        static readonly string[] Kinds = { "SendTimeZoneData", "MinigameStatsInfo", "SendLeaderboardData", "PlayerSession" };

        /// <summary>The kinds queued here, in the order the Player's log says they were sent.</summary>
        static string[] Sent(Player player) =>
            player.Log.Split('\n').Where(l => l.StartsWith("[Log] Sent ")).Select(l => l.Trim().Substring(11)).Where(Kinds.Contains).ToArray();

        [Fact]
        public void QueuedMessages_AreSentOneAfterAnotherInOrder_AndTheServerKeepsEach()
        {
            using Server server = new Server();
            using Player player = LeaderboardTests.SignedIn(server, Email);
            // The two seconds give the sender time to get through all four messages one after
            // another.
            player.Do(Queue + "\nwait 2");
            // Comparing whole arrays checks both the order and that no kind was sent twice.
            Assert.Equal(Kinds, Sent(player));
            // The stats payload reaches the server exactly as it was passed to AddMinigameStats.
            Assert.Equal("{\"q\":1}", Assert.Single(GameServer.ServerApp.Records(Email, "/minigame_stats"))["minigame_stats"]);
            Assert.Equal("11", Assert.Single(GameServer.ServerApp.Records(Email, "topic_stats"))["topic_id"]);
        }

        [Fact]
        public void QueueQueuedWhileTheServerIsDown_IsKeptAcrossARestart_AndSentOnceWhenItIsBack()
        {
            // A writable copy of the server data, so the questions file can be rewritten below.
            string data = Server.DataCopy();
            using Server server = new Server("--data-dir", data);
            string dataDir;
            // The data directory outlives the disposed player, so the later players reuse its
            // saved sign-in and queue.
            using (Player player = LeaderboardTests.SignedIn(server, Email)) dataDir = player.DataDir;
            // The test treats this local port as unreachable, so every send fails and the queued
            // messages stay in the queue.
            using (Player offline = new Player("course", "http://127.0.0.1:9", dataDir))
                offline.Do("wait 3\n" + Queue + "\nwait 2");
            Assert.Empty(GameServer.ServerApp.Records(Email, "/minigame_stats"));

            // Back with newer questions: their download runs the loading a second time
            File.WriteAllText(Path.Combine(data, "questions.json"), File.ReadAllText(Path.Combine(data, "questions.json")).Replace("\"version\": 1,", "\"version\": 2,"));
            using Player back = new Player("course", server.Url, dataDir);
            // Covers start-up, the newer questions' download with its second loading pass, and the
            // queue being flushed.
            back.Do("wait 4");
            // Only this player's log is read, so this shows each kind sent exactly once after the
            // restart, even though loading ran twice.
            Assert.Equal(Kinds, Sent(back));
            Assert.Single(GameServer.ServerApp.Records(Email, "/minigame_stats"));
            Assert.Single(GameServer.ServerApp.Records(Email, "topic_stats"));
        }

        [Fact]
        public void MessageRefusedWith401_IsDroppedNotRetried_AndSignsThePlayerOut()
        {
            string dataDir;
            // Disposing the first server leaves the player with saved credentials that the new
            // server has never seen.
            using (Server first = new Server())
            using (Player player = LeaderboardTests.SignedIn(first, Email)) dataDir = player.DataDir;

            using Server fresh = new Server();   // a server that does not know the player
            using Player again = new Player("course", fresh.Url, dataDir);
            // Start-up gets two seconds before the stats message is queued.
            again.Do("wait 2\ncall ServerDataSender AddMinigameStats {\"q\":1}\nwait 3");
            // Exactly one send attempt for this kind: the refused message was not retried.
            Assert.Single(Sent(again), "MinigameStatsInfo");
            Assert.Contains("Not signed in (got a 401 so setting loggedin to False", again.Log);
            // After the 401 the sign-in panel is shown again.
            Assert.Contains("Canvas/SignIn/", again.Do("wait 1"));
        }
    }
}
