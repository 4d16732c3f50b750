using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    /// <summary>Job 12: the help materials (QuestionHelp): the documents and videos of each nudge course listed from
    /// GET /nudges/questions/version and the question sets (src/Data/questions_nudges.json), expand and collapse,
    /// bookmarks (topics with questions never asked), a PDF in the document viewer, a video in the video panel.</summary>
    public class HelpTests
    {
        const string Aml = "Content/Document List 0", KnowYourCustomer = "Content/Document List 1", Reporting = "Content/Document List 2";

        static int Count(string screen, string pattern) => Regex.Matches(screen, pattern).Count;

        [Fact]
        public void Help_ListsEachCoursesDocumentsAndVideos_ExpandsFilters_OpensThePdfAndTheVideo()
        {
            using Server server = new Server();
            string email = "help.reader@example.com", pin = server.Register(email, "nudges");
            using Player player = new Player("course", server.Url, null, "--LaunchedFromHub", "--UserName", email, "--PinNumber", pin, "--CourseMnemonic", "nudges");
            player.Do("wait 5");
            string screen = player.Do("click Continue_Welcome/Help\nwait 1");
            Assert.Contains("Document List 0/topText: text \"Anti Money Laundering\"", screen);
            Assert.Contains("Document List 3/topText: text \"Data Protection\"", screen);   // its asset with no address left out:
            Assert.Equal(2, Count(screen, "bottomText: text \"1 Documents 1 Videos\""));
            Assert.DoesNotContain("Know your customer", screen);                            // collapsed
            Assert.Equal(2, Count(screen, "bookmark: image"));                              // every topic still to be asked

            screen = player.Do($"click {Aml}");
            Assert.Contains("Document List 1/topText: text \"Know your customer\"", screen);
            Assert.Contains("Document List 1/bottomText: text \"Document\"", screen);
            Assert.Contains("Document List 2/topText: text \"Reporting a concern\"", screen);
            Assert.DoesNotContain("Personal data", screen);                                 // the other course stays collapsed
            Assert.Contains("Document List 1/bookmark: image", screen);                     // a topic of the nudge questions
            Assert.DoesNotContain("Document List 2/bookmark", screen);                      // no questions of that topic

            screen = player.Do("click QuestionHelp/Bookmarks");
            Assert.Contains("Know your customer", screen);
            Assert.DoesNotContain("Reporting a concern", screen);
            screen = player.Do("click QuestionHelp/Bookmarks\nclick QuestionHelp/CollapseAll");
            Assert.Contains("Reporting a concern", screen);
            Assert.Contains("Document List 4/topText: text \"Personal data\"", screen);

            screen = player.Do($"click {KnowYourCustomer}\nwait 1");
            Assert.Contains("DocumentPanel: image document", screen);
            Assert.DoesNotContain("[PDFViewer]", player.Log);                               // the PDF came from the server
            Assert.DoesNotContain("DocumentPanel", player.Do("click QuestionHelp/ExitDocument"));

            screen = player.Do($"click {Reporting}\nwait 1");
            Assert.Contains("VideoPanel/videoTitle: text \"Reporting a concern\"", screen);
            Assert.Contains("/media/help1.srt", player.Log);
            screen = player.Do("wait 12");
            Assert.DoesNotContain("VideoPanel", screen);                                    // played to its end: back to the list
            Assert.Contains("QuestionHelp/Close: button", screen);
            Assert.Contains("Sent videoclipPanelStats", player.Log);
        }

        [Fact]
        public void OnceEveryQuestionIsAsked_NoBookmarksAndTheBookmarkFilterHidesEveryCourse()
        {
            using Server server = new Server();
            string email = "help.staff@example.com", pin = server.Register(email, "nudges");
            using Player player = new Player("course", server.Url, null, "--set", "CourseDataLoader.courseData.CourseMnemonic = nudges");
            player.Do($"type SignIn/Email/email {email}\nclick SignIn/Email/SignIn\nwait 2\n" +
                $"type EnterPin/pin {GeneralData.dummyDebugPin}\nclick EnterPin/Next\nwait 2\nclick ServerError/TryAgain\nwait 0.5\n" +
                $"type EnterPin/pin {pin}\nclick EnterPin/Next\nwait 4");
            // The day simulator asks every question of the first day (its text holds empty lines: closed before reading)
            player.Do("click Header/NudgeDebug\nclick NudgeDebug/WeekMinus\nclick NudgeDebug/DayPlus\nclick NudgeDebug/Exit");
            string screen = player.Do("click Continue_Welcome/Help\nwait 1\nclick QuestionHelp/CollapseAll");
            Assert.Contains("Know your customer", screen);
            Assert.Equal(0, Count(screen, "bookmark: image"));
            screen = player.Do("click QuestionHelp/Bookmarks");
            Assert.DoesNotContain("Document List", screen);
        }
    }
}
