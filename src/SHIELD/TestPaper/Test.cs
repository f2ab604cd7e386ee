using System.Collections.Generic;
using System.Xml.Serialization;

namespace SHIELD.TestPaper
{
    /// <summary>
    /// A test paper file, read with new XmlSerializer(typeof(Test), new XmlRootAttribute("Test")):
    /// &lt;Test&gt;&lt;Tests&gt;&lt;TestPaper&gt;...&lt;Questions&gt;&lt;Question&gt;...&lt;/Question&gt;&lt;/Questions&gt;&lt;/TestPaper&gt;&lt;/Tests&gt;&lt;/Test&gt;
    /// </summary>
    public class Test
    {
        public Tests Tests { get; set; }
    }

    public class Tests
    {
        public Paper TestPaper { get; set; }
    }

    public class Paper
    {
        public string Id { get; set; }
        /// <summary>Month/day/year, for example "3/7/2025".</summary>
        public string ExpiryDate { get; set; }
        /// <summary>Number of attempts allowed.</summary>
        public string ExpiryCount { get; set; }
        /// <summary>"true" when each question has its own time (Question.Seconds) instead of Duration.</summary>
        public string QuestionLevelTiming { get; set; }
        /// <summary>Minutes for the whole paper.</summary>
        public string Duration { get; set; }
        public string CanBePaused { get; set; }
        public string TotalMarks { get; set; }
        public string Calculator { get; set; }
        public Questions Questions { get; set; }
    }

    public class Questions
    {
        [XmlElement("Question")]
        public List<Question> Question { get; set; }
    }

    public class Question
    {
        public string Text { get; set; }
        [XmlArrayItem("Option")]
        public List<string> Options { get; set; }
        /// <summary>Number of the right option, counted from 1.</summary>
        public int Answer { get; set; }
        public float Marks { get; set; }
        /// <summary>Seconds for this question when QuestionLevelTiming is on.</summary>
        public int Seconds { get; set; }
    }
}
