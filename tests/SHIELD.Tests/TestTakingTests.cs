/*
 * Drives TestPlayerModel over a sample paper copied beside the test assembly. The tests cover
 * reading the XML, the countdown, scoring counts and the stored lifecycle of an attempt. A pause
 * saves answers and time to history without counting an attempt. A later model can load that
 * paused state. Finishing records the attempt and an unsent score.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using PELRARA;
using Xunit;

namespace SHIELD.Tests
{
    public class TestTakingTests
    {
        /// <summary>
        /// The paper is read from the build output folder, not from the source tree.
        /// </summary>
        private static readonly string SamplePaper = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "sample-test.xml");

        public TestTakingTests()
        {
            TestEnvironment.Init();
        }

        [Fact]
        public void PaperIsReadFromXml()
        {
            var model = new TestPlayerModel(SamplePaper, "sample-test.xml");
            var paper = model.Paper;

            Assert.Equal("TT-SAMPLE-1", paper.Id);
            // The expiry date is held as text in M/d/yyyy form.
            Assert.Equal(new DateTime(2099, 12, 31), DateTime.ParseExact(paper.ExpiryDate, "M/d/yyyy", CultureInfo.InvariantCulture));
            Assert.Equal(3, Convert.ToInt32(paper.ExpiryCount));
            Assert.True(Convert.ToBoolean(paper.CanBePaused));
            Assert.False(Convert.ToBoolean(paper.Calculator));
            Assert.Equal(4, paper.Questions.Question.Count);
            Assert.Equal(new[] { "3", "4", "5" }, model.Question(0).Options);
            Assert.Equal(2, model.Question(0).Answer);
            Assert.Equal(0.5f, model.Question(2).Marks);
            // Ten minutes of duration become 600 seconds.
            Assert.Equal(600, model.RemainingSeconds); // Duration is in minutes
        }

        [Fact]
        public void TimeCountsDownForThePaperOrEachQuestion()
        {
            var model = new TestPlayerModel(SamplePaper, "sample-test.xml");
            model.RemainingSeconds = 2;
            // Starting from 2, the first tick does not end the time and the second does.
            Assert.False(model.Tick());
            Assert.True(model.Tick());

            // With question-level timing switched on, moving to a question resets the clock to
            // that question's time, 20 seconds for the third.
            model.Paper.QuestionLevelTiming = "true";
            model.GoTo(2);
            Assert.Equal(20, model.RemainingSeconds);
        }

        [Fact]
        public void ScoringAndSummaryCounts()
        {
            var model = new TestPlayerModel(SamplePaper, "sample-test.xml");
            // Selecting option value 2 matches the first question's Answer, so it scores its 2
            // marks.
            model.SelectedOptions[0] = 2; // right, 2 marks
            model.GoTo(1);
            model.SelectedOptions[1] = 2; // wrong
            model.GoTo(2);                // seen, left unanswered, marked
            model.MarkedForReview[2] = true;
                                          // question 4 never seen

            Assert.Equal(1, model.CorrectCount);
            // Only the correct answer scores: 2 out of a total of 4 marks.
            Assert.Equal(2f, model.Score);
            Assert.Equal(4f, model.TotalMarks);
            // The wrong answer still counts as answered. The third question was seen but left
            // empty, so it is unanswered and also marked; the fourth was never visited.
            Assert.Equal(new[] { 4, 2, 1, 1, 1 }, new[] { model.TotalQuestionCount, model.AnsweredCount, model.UnAnsweredCount, model.MarkedForReviewCount, model.NotVisitedCount });
        }

        [Fact]
        public void AttemptIsPausedResumedFinishedAndItsScoreAwaitsUpload()
        {
            var db = DB_Helper.getInstance();
            string filePath = Path.Combine(TestEnvironment.Folder, "pkg", ".tests", "sample-test.xml");
            // No history exists before the first attempt at this path.
            Assert.Equal(0, db.CheckForTestHistory("sample-test", filePath));

            var model = new TestPlayerModel(SamplePaper, filePath);
            model.SelectedOptions[0] = 2;
            model.RemainingSeconds = 321;
            model.Pause();
            // The pause writes one history row but does not count as an attempt.
            Assert.Equal(1, db.CheckForTestHistory("sample-test", filePath));
            Assert.Equal(0, db.getTEST("TT-SAMPLE-1").AttemptedCount);

            var resumed = new TestPlayerModel(SamplePaper, filePath);
            // Loading the paused attempt restores the chosen option and the remaining 321 seconds.
            Assert.True(resumed.LoadAttempt(TestPlayerModel.STATUS_PAUSED));
            Assert.Equal(2, resumed.SelectedOptions[0]);
            Assert.Equal(321, resumed.RemainingSeconds);
            resumed.Finish();

            // After resuming and finishing, history holds 3 rows and the attempt count is 1.
            Assert.Equal(3, db.CheckForTestHistory("sample-test", filePath));
            Assert.Equal(1, db.getTEST("TT-SAMPLE-1").AttemptedCount);
            // The finished attempt leaves a score of "2" that is not yet submitted to the server.
            var score = db.getUnSyncedTestsScores().Single(s => s.TestID == "TT-SAMPLE-1");
            Assert.Equal("2", score.Score);
            Assert.Equal(0, score.IsSubmittedToServer);

            var review = new TestPlayerModel(SamplePaper, filePath);
            // Once finished, no paused attempt is left to load, but the finished one loads for
            // review.
            Assert.False(review.LoadAttempt(TestPlayerModel.STATUS_PAUSED));
            Assert.True(review.LoadAttempt(TestPlayerModel.STATUS_FINISHED));
            Assert.Equal(2, review.SelectedOptions[0]);

            new TestPlayerModel(SamplePaper, filePath).Finish();
            // Each further Finish adds one to the attempt count.
            Assert.Equal(2, db.getTEST("TT-SAMPLE-1").AttemptedCount);
        }
    }
}
