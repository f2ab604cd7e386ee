using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace PELRARA
{
    /// <summary>
    /// One attempt at a test paper: the answers so far, the counts the summary (TestPlayerMessageBox)
    /// shows, the scoring, and the rows it leaves in TESTS_TABLE and TESTS_SCORES_TABLE. Free of WPF
    /// types; the TestPlayer window drives it.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class TestPlayerModel
    {
        public const int STATUS_PAUSED = 1;
        public const int STATUS_FINISHED = 3;

        public SHIELD.TestPaper.Paper Paper { get; set; }
        public string FilePath { get; set; }
        public string Title { get; set; }
        /// <summary>Left for the paper, or with question-level timing for the current question.</summary>
        public int RemainingSeconds { get; set; }

        // The attempt, kept in TESTS_TABLE.Answers as JSON. Options are counted from 1; 0 means not answered.
        [JsonProperty] public int CurrentQuestion { get; set; }
        [JsonProperty] public int[] SelectedOptions { get; set; }
        [JsonProperty] public bool[] MarkedForReview { get; set; }
        [JsonProperty] public bool[] Visited { get; set; }

        public TestPlayerModel(string decryptedXmlPath, string filePath)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(SHIELD.TestPaper.Test), new XmlRootAttribute("Test"));
            using (System.Xml.XmlTextReader reader = new System.Xml.XmlTextReader(decryptedXmlPath) { XmlResolver = null })
                Paper = ((SHIELD.TestPaper.Test)serializer.Deserialize(reader)).Tests.TestPaper;
            FilePath = filePath;
            SelectedOptions = new int[TotalQuestionCount];
            MarkedForReview = new bool[TotalQuestionCount];
            Visited = new bool[TotalQuestionCount];
            if (!QuestionLevelTiming) RemainingSeconds = Convert.ToInt32(Paper.Duration) * 60;
            GoTo(0);
        }

        public bool QuestionLevelTiming { get { return Convert.ToBoolean(Paper.QuestionLevelTiming); } }
        public SHIELD.TestPaper.Question Question(int index) { return Paper.Questions.Question[index]; }

        public int TotalQuestionCount { get { return Paper.Questions.Question.Count; } }
        public int AnsweredCount { get { return SelectedOptions.Count(o => o > 0); } }
        /// <summary>Seen but left without an answer.</summary>
        public int UnAnsweredCount { get { return Enumerable.Range(0, TotalQuestionCount).Count(i => Visited[i] && SelectedOptions[i] == 0); } }
        public int MarkedForReviewCount { get { return MarkedForReview.Count(m => m); } }
        public int NotVisitedCount { get { return Visited.Count(v => !v); } }

        // Scoring: a right option earns the question's marks; a wrong or missing one earns nothing.
        public bool IsCorrect(int index) { return SelectedOptions[index] > 0 && SelectedOptions[index] == Question(index).Answer; }
        public int CorrectCount { get { return Enumerable.Range(0, TotalQuestionCount).Count(IsCorrect); } }
        public float Score { get { return Enumerable.Range(0, TotalQuestionCount).Where(IsCorrect).Sum(i => Question(i).Marks); } }
        public float TotalMarks { get { return Convert.ToSingle(Paper.TotalMarks, CultureInfo.InvariantCulture); } }

        /// <summary>Shows question index; with question-level timing its own time starts.</summary>
        public void GoTo(int index)
        {
            if (index < 0 || index >= TotalQuestionCount) return;
            CurrentQuestion = index;
            Visited[index] = true;
            if (QuestionLevelTiming) RemainingSeconds = Question(index).Seconds;
        }

        /// <summary>One second has passed; true when the time has run out.</summary>
        public bool Tick()
        {
            if (RemainingSeconds > 0) RemainingSeconds--;
            return RemainingSeconds <= 0;
        }

        /// <summary>
        /// Takes up the stored attempt of this paper when its row has the given status (1 paused: resume,
        /// 3 finished: review). False when there is none.
        /// </summary>
        public bool LoadAttempt(int status)
        {
            TESTS_TABLE row = DB_Helper.getInstance().getTEST(Paper.Id);
            if (row == null || row.Status != status || String.IsNullOrEmpty(row.Answers)) return false;
            JsonConvert.PopulateObject(row.Answers, this, new JsonSerializerSettings { ObjectCreationHandling = ObjectCreationHandling.Replace });
            RemainingSeconds = row.RemainingSeconds;
            return true;
        }

        /// <summary>Stores the attempt so far with status paused; no attempt is counted.</summary>
        public void Pause()
        {
            SaveTest(STATUS_PAUSED, 0);
        }

        /// <summary>
        /// Stores the attempt as finished, counts it, and adds a score row not yet sent to the server
        /// (the upload sync sends it).
        /// </summary>
        public void Finish()
        {
            SaveTest(STATUS_FINISHED, 1);
            StudentProfile profile = DB_Helper.getInstance().getStudentProfile();
            TESTS_SCORES_TABLE score = new TESTS_SCORES_TABLE();
            score.TestID = Paper.Id;
            score.StudentLoginID = profile != null ? profile.getLoginID() : "";
            score.Score = Score.ToString(CultureInfo.InvariantCulture);
            score.TEST_MODE = "offline";
            score.TestTakenDateTime = Utils.getCurrentDateTimeInmSec();
            score.IsSubmittedToServer = 0;
            DB_Helper.getInstance().addTESTSCORE(score);
        }

        private void SaveTest(int status, int attempts)
        {
            TESTS_TABLE test = DB_Helper.getInstance().getTEST(Paper.Id);
            if (test == null)
            {
                test = new TESTS_TABLE();
                test.TestID = Paper.Id;
            }
            test.TestName = Path.GetFileNameWithoutExtension(FilePath);
            test.FilePath = FilePath;
            test.AttemptedCount += attempts;
            test.Status = status;
            test.Answers = JsonConvert.SerializeObject(this);
            test.RemainingSeconds = RemainingSeconds;
            DB_Helper.getInstance().saveTEST(test);
        }
    }
}
