/*
 * Calls SyncData's jobs directly and checks both sides. Local results are read through DB_Helper
 * or raw SQLite, and the server's side through its JSON data file. The database is shared across
 * tests, so any student profile left by another test is reused. SignedInStudent creates one only
 * when none exists.
 */
using Newtonsoft.Json.Linq;
using PELRARA;
using SHIELD.Helpers;
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace SHIELD.Tests
{
    // The background sync jobs of SyncData, entered below their dispatcher calls, against the server
    // stand-in.
    public class SyncTests
    {
        public SyncTests()
        {
            TestEnvironment.Init();
        }

        // What the server stand-in holds: it rewrites its data file on every change.
        private static JObject ServerData()
        {
            return JObject.Parse(File.ReadAllText(Path.Combine(TestEnvironment.Folder, "server-data.json")));
        }

        // The signed-in student: the stored profile, else stu1001 of the stand-in's data.
        private static string SignedInStudent()
        {
            // Creates the profile only when none is stored, so a profile made by an earlier test
            // is kept.
            if (DB_Helper.getInstance().getStudentProfile() == null)
                DB_Helper.getInstance().createStudentProfile(new StudentProfile("stu1001", "Asha Rao", "asha.rao@mail.example", "5550100001", "", "Asha@123"));
            return DB_Helper.getInstance().getStudentLoginID();
        }

        [Fact]
        public void SubmitTestResultsSendsUnsentScoresAndMarksThoseTheServerTookAsSent()
        {
            long takenOn = Utils.getCurrentDateTimeInmSec();
            DB_Helper.getInstance().addTESTSCORE(new TESTS_SCORES_TABLE { TestID = "SYNC-T1", StudentLoginID = "stu1001", Score = "42", TEST_MODE = "Practice", TestTakenDateTime = takenOn, IsSubmittedToServer = 0 });
            // A score for a student the server does not know, to show it stays unsent.
            DB_Helper.getInstance().addTESTSCORE(new TESTS_SCORES_TABLE { TestID = "SYNC-T2", StudentLoginID = "nobody", Score = "5", TEST_MODE = "Practice", TestTakenDateTime = takenOn, IsSubmittedToServer = 0 });

            // The job reports success even though one score was not taken.
            Assert.True(new SyncData().SubmitTestResults());

            // After the job, SYNC-T1 is marked sent and leaves the unsynced list, while SYNC-T2
            // stays in it.
            var unsent = DB_Helper.getInstance().getUnSyncedTestsScores().Select(s => s.TestID).ToList();
            Assert.DoesNotContain("SYNC-T1", unsent);
            Assert.Contains("SYNC-T2", unsent);
            // The server keeps the taken time as the millisecond value in text.
            Assert.Contains(ServerData()["scores"], s => (string)s["TestPaperId"] == "SYNC-T1" && (string)s["Score"] == "42" && (string)s["dateTime"] == takenOn.ToString());
        }

        [Fact]
        public void UploadTimeSpentOnCourseLeavesTheTimeWithTheServer()
        {
            // Time spent is sent as text, under the activation code.
            new SyncData().UploadTimeSpentOnCourse("SYNC-AC-1", "STANDIN-TOKEN-0001", "1260");

            // The server files the time under the activation code, along with the MAC address of
            // the sender.
            JToken held = ServerData()["timeSpent"]["SYNC-AC-1"];
            Assert.Equal("1260", (string)held["timeSpent"]);
            Assert.Equal(Utils.GetMACAddress(null), (string)held["MacAddress"]);
        }

        [Fact]
        public void GetStudentDashboardTestDetailsStoresTheStudentsRank()
        {
            string student = SignedInStudent();

            // The job fetches this student's competition rank and writes it to the local ranks
            // table.
            Assert.True(new SyncData().GetStudentDashboardTestDetails());

            JToken competition = ServerData()["competition"];
            using (var connection = new Finisar.SQLite.SQLiteConnection("Data Source = " + DB_Helper.DB_NAME + ";New=false;Version=1;UTF16Encoding=True;"))
            {
                connection.Open();
                var command = connection.CreateCommand();
                // Looks the stored rank up by the server's competitionId and compares it with the
                // server's rank for this student.
                command.CommandText = "SELECT " + COMPETITION_RANKS_TABLE.COLUMN_NAMES.Rank + " FROM " + DB_Helper.COMPETITION_RANKS_TABLE_NAME + " WHERE " + COMPETITION_RANKS_TABLE.COLUMN_NAMES.ID + " = @id";
                command.Parameters.AddWithValue("@id", (int)competition["competitionId"]);
                Assert.Equal((int)competition["ranks"][student], Convert.ToInt32(command.ExecuteScalar()));
            }
        }

        [Fact]
        public void CheckStudentLicenseEnabledStoresEveryLicenceBlocked()
        {
            DB_Helper db = DB_Helper.getInstance();
            // The licence is bound to course "101" and student stu1001.
            db.insertTokenDetails("SYNC-TOKEN", "SYNC-SECURITY-KEY", "SYNC-AC-2", "101", "stu1001");
            // The media path's first folder, SyncPackage, is what isPackageEnabled matches, and
            // the key is the activation code.
            db.addMediaItemToDB(new MediaRecord { filePath = "\\SyncPackage\\lecture.mp4", title = "lecture", key = "SYNC-AC-2", token = "SYNC-TOKEN", type = "video", courseName = "101", topicId = "11" });
            Assert.True(db.isPackageEnabled("SyncPackage", ""));

            SyncData.CheckStudentLicenseEnabled();

            // Once the server reports the licence blocked, the package reads as disabled.
            Assert.False(db.isPackageEnabled("SyncPackage", ""));
        }

        [Fact]
        public void GetServerMacAddressUpdateStatusStoresTheServersAnswer()
        {
            string student = SignedInStudent();
            // Resetting the status to 0 shows that the value asserted below was written by the
            // job.
            DB_Helper.getInstance().setServerMacAddressUpdateStatus(0);

            SyncData.GetServerMacAddressUpdateStatus();

            Assert.Equal((int)ServerMacAddressUpdateStatusCode.MacAddressUpdated, DB_Helper.getInstance().getServerMacAddressUpdateStatus());
            // The server now holds this machine's address, as GetMACAddress("false") gives it, for
            // the student.
            Assert.Equal(Utils.GetMACAddress("false"), (string)ServerData()["students"].First(s => (string)s["login_id"] == student)["mac"]);
        }
    }
}
