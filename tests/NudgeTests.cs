using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    /// <summary>Job 11: nudge mode (course "nudges", src/Data/questions_nudges.json): the day's questions in rounds,
    /// the day's results (NudgeResults), the week's (NudgeWeeklyResults), PUT /nudges/scores, POST /nudges/session;
    /// the NudgeDebug day simulator and its text files.</summary>
    public class NudgeTests
    {
        /// <summary>The true/false answers of the nudge sets' seven questions.</summary>
        static readonly Dictionary<string, string> Right = new Dictionary<string, string>
        {
            ["due diligence"] = "True", ["passport"] = "True", ["proof of address"] = "False", ["tell a customer"] = "False",
            ["e-mail address"] = "True", ["as long as you like"] = "False", ["copy of the data"] = "True",
        };

        /// <summary>Clicks the right (or the other) answer of the question on the screen.</summary>
        static string Answer(Player player, string screen, bool right)
        {
            string question = Regex.Match(screen, "QuestionText: text \"(.*)\"").Groups[1].Value;
            string answer = Right.First(r => question.Contains(r.Key)).Value;
            if (!right) answer = answer == "True" ? "False" : "True";
            string button = Regex.Match(screen, "TrueFalse/(Answer\\d)/text: text \"" + answer + "\"").Groups[1].Value;
            return player.Do($"click Quiz/TrueFalse/{button}\nwait 2" + (right ? "" : "\nclick WrongDialog/OK\nwait 2"));
        }

        static Player Launched(Server server, string email, out string id)
        {
            string pin = server.Register(email, "nudges");
            Player player = new Player("course", server.Url, null, "--LaunchedFromHub", "--UserName", email, "--PinNumber", pin, "--CourseMnemonic", "nudges");
            player.Do("wait 5");
            id = Regex.Match(player.Log, @"/session/(\w+)").Groups[1].Value;
            return player;
        }

        [Fact]
        public void Day_RoundsOfQuestions_ResultsAndWeek_ScoresAndSessionSent()
        {
            using Server server = new Server();
            using Player player = Launched(server, "nudge.player@example.com", out string id);
            string screen = player.Do("click Continue_Welcome/Play\nwait 1\nclick Round1Intro/Start\nwait 2");
            Assert.Contains("Quiz/Number: text \"Question 1 of 5\"", screen);   // 7 questions due: rounds of 5 and 2
            for (int i = 0; i < 5; i++) screen = Answer(player, screen, i != 2);
            Assert.Contains("Round1Intro/Start: button", screen);
            screen = player.Do("click Round1Intro/Start\nwait 2");
            Assert.Contains("Quiz/Number: text \"Question 1 of 2\"", screen);
            Answer(player, Answer(player, screen, true), true);
            screen = player.Do("wait 3");   // the smileys counted in, the scores sent

            Assert.Contains("NudgeResults/incorrectTotal: text \"1\"", screen);
            Assert.Contains("NudgeResults/correctTotal: text \"6\"", screen);
            Assert.Single(Regex.Matches(player.Do("wait 0"), "gridIncorrect/Smiley\\(Clone\\): image smiley"));
            Assert.Equal(6, Regex.Matches(player.Do("wait 0"), "gridCorrect/Smiley\\(Clone\\): image smiley").Count);
            string total = Regex.Match(screen, "NudgeResults/totalScore: text \"(\\d+)\"").Groups[1].Value;
            Assert.True(int.Parse(total) > 600);   // six right at 100 and more each, a wrong one scores nothing
            Assert.Contains("\"score\":" + total, server.Get("/nudges/scores/0/" + id));
            Assert.Contains("\"score\":" + total, server.Get("/nudges/scores/4/" + id));   // the week's table
            Assert.Contains("\"score\":8571", server.Get("/nudges/scores/1/" + id));        // lifetime: 6 of 7 right
            Assert.Contains("\"score\":4", server.Get("/nudges/scores/3/" + id));           // streak since the wrong one
            long day = long.Parse(Regex.Match(server.Get("/progress/" + id), "\"day\":(\\d+)").Groups[1].Value);
            Assert.Equal(DateTime.Today.AddDays(1), new DateTime(day));   // the next nudge: tomorrow

            screen = player.Do("click NudgeResults/Week\nwait 2");
            Assert.Contains("NudgeWeeklyResults/totalScore: text \"" + total + "\"", screen);
            Assert.Contains("NudgeWeeklyResults/incorrectTotal: text \"1\"", screen);
            Assert.Contains("\"score\":0", server.Get("/nudges/scores/4/" + id));   // shown, the week starts again
            // The day's questions answered, nothing is still due today: Play does not replay them
            Assert.Contains("Continue_Welcome/Play: button (disabled)", player.Do("click NudgeWeeklyResults/Continue\nwait 1"));

            // Reopened the same day, nothing is due: Play starts no empty day
            player.Do("quit");
            using Player reopened = new Player("course", server.Url, player.DataDir, "--set", "CourseDataLoader.courseData.CourseMnemonic = nudges");
            Assert.Contains("Continue_Welcome/Play: button (disabled)", reopened.Do("wait 5"));
        }

        static string Output(string file) => Path.Combine(Directory.GetCurrentDirectory(), "Output", "nudges", file);

        [Fact]
        public void DaySimulator_StepsWeeksAndDays_NeverBeforeDayZero_ExportsTheDaysAndAYear()
        {
            foreach (string f in new[] { "nudge.txt", "10 5 50.txt" }) if (File.Exists(Output(f))) File.Delete(Output(f));
            using Server server = new Server();
            string email = "nudge.staff@example.com", pin = server.Register(email, "nudges");
            using Player player = new Player("course", server.Url, null, "--set", "CourseDataLoader.courseData.CourseMnemonic = nudges");
            // (the tool's own text holds empty lines, so each step closes it before the screen is read)
            string screen = player.Do($"type SignIn/Email/email {email}\nclick SignIn/Email/SignIn\nwait 2\n" +
                $"type EnterPin/pin {GeneralData.dummyDebugPin}\nclick EnterPin/Next\nwait 2\nclick ServerError/TryAgain\nwait 0.5\n" +
                $"type EnterPin/pin {pin}\nclick EnterPin/Next\nwait 4");
            Assert.Contains("Header/NudgeDebug: button", screen);

            // Back a week (never before day 0), a day on (day 0's questions answered), then the export: one row a day
            player.Do("click Header/NudgeDebug\nclick NudgeDebug/WeekMinus\nclick NudgeDebug/DayPlus\nclick NudgeDebug/Export\nclick NudgeDebug/Exit");
            Assert.Equal("0\t0\n", File.ReadAllText(Output("nudge.txt")));

            // Play in the same run: today's rounds are day 1's, the seven the simulator answered on day 0 (one answered right shows its progress picture)
            screen = player.Do("click Continue_Welcome/Play\nwait 1\nclick Round1Intro/Start\nwait 2");
            Assert.Contains("Quiz/Number: text \"Question 1 of 5\"", screen);
            for (int i = 0; i < 5; i++) screen = Answer(player, screen, true);
            Answer(player, Answer(player, player.Do("click Round1Intro/Start\nwait 2"), true), true);
            Assert.Contains("NudgeResults/correctTotal: text \"7\"", player.Do("wait 3"));
            Assert.Contains("Continue_Welcome/Play: button (disabled)", player.Do("click NudgeResults/Continue\nwait 2"));
            // The simulator a day back (the day's answers taken back, nothing due on day 0), then on again (the seven due again):
            // its Exit holds Play back, then gives it back
            player.Do("click Header/NudgeDebug\nclick NudgeDebug/DayMinus");
            Assert.Contains("Continue_Welcome/Play: button (disabled)", player.Do("click NudgeDebug/Exit"));
            player.Do("click Header/NudgeDebug\nclick NudgeDebug/DayPlus");
            Assert.Contains("Continue_Welcome/Play: button\n", player.Do("click NudgeDebug/Exit"));

            player.Do("click Header/NudgeDebug\nclick NudgeDebug/Year\nclick NudgeDebug/Exit");
            string[] rows = File.ReadAllLines(Output("10 5 50.txt"));
            int[] days = rows.Select(r => int.Parse(r.Split('\t')[0])).ToArray();
            Assert.Equal(Enumerable.Range(1, 729).Where(d => d % 7 <= 4), days);   // the questions of every weekday to day 729
        }
    }
}
