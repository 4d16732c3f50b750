/*
 * Drives the game player through the staff-only tools and checks the screens it reports, the files
 * it writes and the requests it logs. SignedInAsStaff enters the debug PIN, lets the server refuse
 * it, and then enters the real PIN. This leaves the Debug header button visible. Each test opens
 * the debug panel from there and then edits, exports, uploads, fetches or checks versions. Tests
 * that change server data work on a private copy from Server.DataCopy and delete it at the end.
 * The export test deletes the export file before reading it, so a file from an earlier run cannot
 * satisfy its assertions.
 */
using System.Text.Json.Nodes;
using Xunit;

namespace Tests
{
    /// <summary>Job 17: the staff tools behind the debug PIN: debug options (Panel2), the question-data tool (infobox:
    /// fetch, upload, export, version) and the quiz data editor (Round1Test).</summary>
    public class StaffToolsTests
    {
        /// <summary>Signs in by typing, the debug PIN first (the server refuses it), then the player's PIN; the main screen.</summary>
        static Player SignedInAsStaff(Server server, string email)
        {
            // Register returns the player's real PIN, which is typed after the refused debug PIN.
            string pin = server.Register(email, "amll");
            Player player = new Player("course", server.Url);
            // The refused debug PIN leaves a ServerError screen, and its TryAgain returns to PIN
            // entry so the real PIN can be typed. The main screen is only reached after this
            // second entry.
            string screen = player.Do($"type SignIn/Email/email {email}\nclick SignIn/Email/SignIn\nwait 2\n" +
                $"type EnterPin/pin {GeneralData.dummyDebugPin}\nclick EnterPin/Next\nwait 2\nclick ServerError/TryAgain\nwait 0.5\n" +
                $"type EnterPin/pin {pin}\nclick EnterPin/Next\nwait 4");
            Assert.Contains("Header/Debug: button", screen);
            return player;
        }

        /// <summary>
        /// The same path appears in the export popup text asserted below, relative to the working
        /// directory.
        /// </summary>
        static string ExportFile => Path.Combine(Directory.GetCurrentDirectory(), "Output", "amll", "questions.json.txt");

        [Fact]
        public void DebugPin_OpensTheQuestionTool_WhoseEditorEditsAndWhoseDataIsExportedAndUploaded()
        {
            // Removes any export left by an earlier run, so the file read later can only come from
            // this test's Export click.
            if (File.Exists(ExportFile)) File.Delete(ExportFile);
            using Server server = new Server();
            using Player player = SignedInAsStaff(server, "staff.editor@example.com");
            // The tool shows the local and server versions side by side; with untouched data both
            // report version 1.
            string screen = player.Do("click Header/Debug\nclick Panel2/QuestionData\nwait 1");
            Assert.Contains("versionInfo: text \"Local is V:1(2024-01-15) Server is V: 1 (2024-01-15)\"", screen);

            // Next moves on from group 1 to the next group. The counters give the position within
            // the group and among the round's groups.
            screen = player.Do("click Infobox/Round1\ntype Round1Test/Question Edited first question?\nclick Round1Test/Next");
            Assert.Contains("Round1Test/questionID: text \"1102 (1 of 2)\"", screen);
            Assert.Contains("Round1Test/groupID: text \"2 (2 of 3)\"", screen);
            // The wrong answer and the Problem flag go on the second group's question. Switching
            // to Round2 then shows that round's own first question rather than keeping the
            // editor's place.
            screen = player.Do("type Answers/Wrong1 Maybe\nclick Round1Test/Problem\nclick Round1Test/Previous\nclick Infobox/Round2");
            Assert.Contains("Round1Test/questionID: text \"1111 (1 of 1)\"", screen);   // round two's first question at once
            Assert.Contains("Answers/Wrong3: input \"Skip the checks for small sums\"", screen);

            Assert.Contains("popupText: text \"JSON Data Exported to Output/amll/questions.json.txt\"", player.Do("click Infobox/Export"));
            // The export nests topic, round and questionGroup. Group 0 should hold the new
            // question text, and group 1 the wrong answer and the problem flag.
            JsonNode kyc = JsonNode.Parse(File.ReadAllText(ExportFile))["topic"][0]["round"][0]["questionGroup"];
            File.Delete(ExportFile);
            Assert.Equal("Edited first question?", (string)kyc[0]["question"][0]["question"]);
            Assert.Equal("Maybe", (string)kyc[1]["question"][0]["wrong"][0]["answer"]);
            Assert.True((bool)kyc[1]["question"][0]["problemQuestion"]);

            // The first OK closes the export popup. Upload then asks for confirmation, which the
            // second OK gives.
            Assert.Contains("popupText: text \"Completed OK\"", player.Do("click Popup/OK\nclick Infobox/Upload\nclick Popup/OK\nwait 1"));
            Assert.Contains("versionInfo: text \"Local is V:2", player.Do("click Popup/OK\nclick Infobox/Version"));   // the version the server gave
            // The upload shows up in the player's log as a request on this path.
            Assert.Contains("/questions/1/", player.Log);
        }

        [Fact]
        public void QuestionTool_AFailedFetchOrUpload_ReplacesTheWaitingPopupWithItsFailure()
        {
            // A private data copy means deleting questions.json below affects only this test's
            // server.
            string data = Server.DataCopy();
            using Server server = new Server("--data-dir", data);
            using Player player = SignedInAsStaff(server, "staff.failed@example.com");
            player.Do("click Header/Debug\nclick Panel2/QuestionData\nwait 1");
            // Deleting the questions after the tool has opened makes the next fetch fail on the
            // server's side while the server keeps running.
            File.Delete(Path.Combine(data, "questions.json"));
            Assert.Contains("popupText: text \"Failed to get data from the server\"", player.Do("click Infobox/Fetch\nwait 1"));   // no questions there
            // With the server gone, the fetch and the upload fail at the connection instead. Each
            // still replaces the waiting popup with its own failure text.
            server.Dispose();
            Assert.Contains("popupText: text \"Failed to get data from the server\"", player.Do("click Popup/OK\nclick Infobox/Fetch\nwait 1"));   // no server
            Assert.Contains("popupText: text \"Failed to send data to the server\"", player.Do("click Popup/OK\nclick Infobox/Upload\nclick Popup/OK\nwait 1"));
            Directory.Delete(data, true);
        }

        [Fact]
        public void WithoutTheDebugPin_TheDebugButtonStaysHidden()
        {
            using Server server = new Server();
            string pin = server.Register("plain.player@example.com", "amll");
            using Player player = new Player("course", server.Url, null, "--LaunchedFromHub", "--UserName", "plain.player@example.com", "--PinNumber", pin);
            string screen = player.Do("wait 4");
            Assert.Contains("Continue_Welcome/Header/Quit: button", screen);
            Assert.DoesNotContain("Header/Debug", screen);
        }

        [Fact]
        public void DebugOptions_AreWrittenOnExit_ReadOnOpen_AndTheDummyHighScoreReachesTheLeaderboard()
        {
            using Server server = new Server();
            using Player player = SignedInAsStaff(server, "staff.options@example.com");
            // Exit writes the options and reopening reads them back. The second session types
            // "three", which does not parse, so the stored 3 should survive.
            string screen = player.Do("click Header/Debug\nclick Panel2/AddDummyHighscore\ntype Panel2/SoakTestTopics 3\ntype Panel2/HighScoreEntry 7\n" +
                "click Panel2/Exit\nclick Header/Debug\ntype Panel2/SoakTestTopics three\nclick Panel2/Exit\nclick Header/Debug");
            Assert.Contains("Panel2/AddDummyHighscore: toggle on", screen);
            Assert.Contains("Panel2/SoakTestTopics: input \"3\"", screen);   // text that does not parse keeps the count
            Assert.Contains("Panel2/HighScoreEntry: input \"100\"", screen);

            // With AddDummyHighscore on, the first podium shows the dummy entry's score and time.
            screen = player.Do("click Panel2/Exit\nclick Continue_Welcome/Leaderboard\nwait 1");
            Assert.Contains("Podium1/UI_Score: text \"00001\"", screen);
            Assert.Contains("Podium1/UI_Time: text \"16:40.00\"", screen);
        }

        [Fact]
        public void QuestionTool_CancelSendsNothing_FetchIsUpToDateUntilTheServerHasNewerData_EditorWrapsBackwards()
        {
            string data = Server.DataCopy();
            using Server server = new Server("--data-dir", data);
            using Player player = SignedInAsStaff(server, "staff.fetch@example.com");
            // Cancel on the upload confirmation must send nothing: no popup is left, the local
            // version stays 1, and the log has no upload path.
            string screen = player.Do("click Header/Debug\nclick Panel2/QuestionData\nwait 1\nclick Infobox/Upload\nclick Popup/Cancel\nwait 1\nclick Infobox/Version");
            Assert.DoesNotContain("Infobox/Popup", screen);
            Assert.Contains("versionInfo: text \"Local is V:1(", screen);
            Assert.DoesNotContain("/questions/1/", player.Log);

            // With equal versions, a fetch only reports that the data is up to date.
            Assert.Contains("popupText: text \"Data is up to date\"", player.Do("click Infobox/Fetch\nwait 1"));
            // Raising the version and date in the server's file makes it newer than the local
            // copy. The changed heading then shows the fetched content reached the editor.
            JsonNode newer = JsonNode.Parse(File.ReadAllText(Path.Combine(data, "questions.json")));
            newer["version"] = 2;
            newer["date"] = "2024-02-01";
            newer["quiz"]["topic"][0]["heading"] = "Know your customer v2";
            File.WriteAllText(Path.Combine(data, "questions.json"), newer.ToJsonString());
            screen = player.Do("click Popup/OK\nclick Infobox/Fetch\nwait 1");
            Assert.Contains("popupText: text \"Questions retrieved from Server correctly\"", screen);
            Assert.Contains("versionInfo: text \"Local is V:2(2024-02-01)", screen);

            // Next then Previous returns to the first question, whose topic heading is the fetched
            // one.
            screen = player.Do("click Popup/OK\nclick Infobox/Round1\nclick Round1Test/Next\nclick Round1Test/Previous");
            Assert.Contains("Round1Test/Heading: input \"Know your customer v2\"", screen);
            screen = player.Do("click Round1Test/Previous");
            Assert.Contains("Round1Test/questionID: text \"1303 (1 of 1)\"", screen);   // before the first: the last topic's last question
            Assert.Contains("Round1Test/topicID: text \"13 (3 of 3)\"", screen);
            // Removes this test's private data copy.
            Directory.Delete(data, true);
        }
    }
}
