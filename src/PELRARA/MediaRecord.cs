namespace PELRARA
{
    /// <summary>
    /// One row of DB_Helper.MEDIA_TABLE_NAME: a package file or a web video/document, with its
    /// key and token (stored encrypted) and the reading progress.
    /// </summary>
    public class MediaRecord
    {
        // Column names. COMPLETED_DURATION must stay "CompletedDuration": GetCourseDuration reads
        // the column "SUM(CompletedDuration)", and the reading-score SQL names it and
        // TotalDuration and ReviewCount directly.
        public static readonly string FILENAME = "FileName";
        public static readonly string NAME = "Name";
        public static readonly string THUMBNAME = "ThumbName";
        public static readonly string KEY = "Key";
        public static readonly string TOKEN = "Token";
        public static readonly string ENABLED = "Enabled";
        public static readonly string CourseName = "CourseName";
        public static readonly string TopicId = "TopicId";
        public static readonly string TYPE = "Type";
        public static readonly string COMPLETED_DURATION = "CompletedDuration";
        public static readonly string TOTAL_DURATION = "TotalDuration";
        public static readonly string Package_ID = "Package_ID";
        public static readonly string REVIEW_COUNT = "ReviewCount";

        public string filePath;
        public string title;
        public string thumbname;
        public string key;
        public string token;
        public bool enabled;
        public string courseName;
        public string topicId;
        public string type;
        public int completedDuration;
        public int totalDuration;
        public int PackageID;
    }
}
