namespace PELRARA
{
    /// <summary>
    /// The one row of DB_Helper.sTBL_METADATA. Dates are milliseconds since the epoch as text,
    /// "" when not set; the bool columns hold "True"/"False".
    /// </summary>
    public class TBL_METADATA
    {
        public float AppVersion { get; set; }
        public bool IsDeviceEnabled { get; set; }
        public string DeviceConnectedToServerOn { get; set; }
        public string LastDataUploadDate { get; set; }
        public string LastDataDownloadDate { get; set; }
        public bool IsLocalMacAddressUpdated { get; set; }
        public int ServerMacAddressUpdateStatus { get; set; }
        public bool HDMI_VGA_Enabled { get; set; }
        public int Max_Screen_Size { get; set; }
        public string LastPlayerParamsSyncedOn { get; set; }
        public string LastLiveStreamSyncedOn { get; set; }
        public string LastScreenCaptureAppsSyncedOn { get; set; }

        public static class COLUMN_NAMES
        {
            public static readonly string AppVersion = "AppVersion";
            public static readonly string IsDeviceEnabled = "IsDeviceEnabled";
            public static readonly string DeviceConnectedToServerOn = "DeviceConnectedToServerOn";
            public static readonly string LastDataUploadDate = "LastDataUploadDate";
            public static readonly string LastDataDownloadDate = "LastDataDownloadDate";
            public static readonly string IsLocalMacAddressUpdated = "IsLocalMacAddressUpdated";
            public static readonly string ServerMacAddressUpdateStatus = "ServerMacAddressUpdateStatus";
            public static readonly string HDMI_VGA_Enabled = "HDMI_VGA_Enabled";
            public static readonly string Max_Screen_Size = "Max_Screen_Size";
            public static readonly string LastPlayerParamsSyncedOn = "LastPlayerParamsSyncedOn";
            public static readonly string LastLiveStreamSyncedOn = "LastLiveStreamSyncedOn";
            public static readonly string LastScreenCaptureAppsSyncedOn = "LastScreenCaptureAppsSyncedOn";
        }
    }

    /// <summary>
    /// A test paper taken on this machine, keyed by the paper's id. Status: 0 not taken or in
    /// progress, 1 paused, 3 finished. Answers holds the attempt as the test player writes it.
    /// </summary>
    public class TESTS_TABLE
    {
        public string TestID { get; set; }
        public string TestName { get; set; }
        public string FilePath { get; set; }
        public int AttemptedCount { get; set; }
        public int Status { get; set; }
        public string Answers { get; set; }
        public int RemainingSeconds { get; set; }

        public static class COLUMN_NAMES
        {
            public static readonly string TestID = "TestID";
            public static readonly string TestName = "TestName";
            public static readonly string FilePath = "FilePath";
            public static readonly string AttemptedCount = "AttemptedCount";
            public static readonly string Status = "Status";
            public static readonly string Answers = "Answers";
            public static readonly string RemainingSeconds = "RemainingSeconds";
        }
    }

    /// <summary>
    /// A test score waiting for, or done with, its upload (IsSubmittedToServer 0 or 1).
    /// TestTakenDateTime is in milliseconds since the epoch.
    /// </summary>
    public class TESTS_SCORES_TABLE
    {
        public int ID { get; set; }
        public string TestID { get; set; }
        public string StudentLoginID { get; set; }
        public string Score { get; set; }
        public string TEST_MODE { get; set; }
        public long TestTakenDateTime { get; set; }
        public int IsSubmittedToServer { get; set; }

        public static class COLUMN_NAMES
        {
            public static readonly string ID = "ID";
            public static readonly string TestID = "TestID";
            public static readonly string StudentLoginID = "StudentLoginID";
            public static readonly string Score = "Score";
            public static readonly string TEST_MODE = "TEST_MODE";
            public static readonly string TestTakenDateTime = "TestTakenDateTime";
            public static readonly string IsSubmittedToServer = "IsSubmittedToServer";
        }
    }

    /// <summary>
    /// The student's rank in a competition, as last fetched from the server (UpdatedOn in
    /// milliseconds since the epoch).
    /// </summary>
    public class COMPETITION_RANKS_TABLE
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public int NumOfParticipants { get; set; }
        public int Rank { get; set; }
        public long UpdatedOn { get; set; }

        public static class COLUMN_NAMES
        {
            public static readonly string ID = "ID";
            public static readonly string Name = "Name";
            public static readonly string NumOfParticipants = "NumOfParticipants";
            public static readonly string Rank = "Rank";
            public static readonly string UpdatedOn = "UpdatedOn";
        }
    }
}
