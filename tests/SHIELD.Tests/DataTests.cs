/*
 * Exercises the local SQLite database through the shared DB_Helper instance and checks the results
 * through its getters and by reading the file directly. Each test first runs TestEnvironment.Init
 * and then writes rows under random names from Unique, so its lookups and counts pick out its own
 * rows. StoredValue opens a separate connection to read raw column values. HandlesOnDatabase
 * counts open descriptors on the database file, so a test can compare the count before and after a
 * call. Media builds enabled records with a 600-second total duration.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using PELRARA;
using Xunit;

namespace SHIELD.Tests
{
    // The local database as DB_Helper keeps it: schema, student profile, media progress, tokens
    // and licences. Names are made unique so other test classes' rows do not interfere.
    public class DataTests
    {
        private readonly DB_Helper db;

        /// <summary>
        /// xUnit builds a new instance for each test, so Init runs before every test and before the
        /// singleton is fetched.
        /// </summary>
        public DataTests()
        {
            TestEnvironment.Init();
            db = DB_Helper.getInstance();
        }

        private static string Unique(string prefix)
        {
            // Appends eight hex digits of a new GUID to the prefix. An empty prefix gives a bare
            // eight-character name, which the tests use as a course name.
            return prefix + Guid.NewGuid().ToString("N").Substring(0, 8);
        }

        // Reads a stored value as it is in the file, bypassing DB_Helper.
        private static object StoredValue(string sql)
        {
            // Uses its own connection, so the check sees the value as it sits in the column rather
            // than what DB_Helper returns after its own processing.
            using (var conn = new Finisar.SQLite.SQLiteConnection("Data Source = " + DB_Helper.DB_NAME + ";"))
            {
                conn.Open();
                var command = conn.CreateCommand();
                command.CommandText = sql;
                // ExecuteScalar gives the first column of the first row, which suits both COUNT(*)
                // and single-value SELECTs.
                return command.ExecuteScalar();
            }
        }

        /// <summary>
        /// POSIX readlink writes the link target without a trailing null byte and returns the
        /// number of bytes written, or -1 on failure.
        /// </summary>
        [DllImport("libc")]
        private static extern int readlink(string path, byte[] buffer, int size);

        // The handles this process holds open on the database file (Linux's /proc/self/fd; 0 elsewhere).
        private static int HandlesOnDatabase()
        {
            int count = 0;
            // Without /proc the count stays 0, so before/after comparisons pass trivially on other
            // platforms.
            if (!Directory.Exists("/proc/self/fd"))
                return count;
            foreach (string fd in Directory.GetFiles("/proc/self/fd"))
            {
                var target = new byte[4096];
                // Descriptors that fail to resolve return -1 and are skipped. The resolved target
                // must equal DB_NAME exactly, so a file is counted only when DB_NAME matches the
                // path the kernel reports.
                int length = readlink(fd, target, target.Length);
                if (length > 0 && Encoding.UTF8.GetString(target, 0, length) == DB_Helper.DB_NAME)
                    count++;
            }
            return count;
        }

        private static MediaRecord Media(string filePath, string courseName = "", string topicId = "", string type = "", int completed = 0, string key = "key", string token = "token")
        {
            // Key and token default to fixed strings, so records made without them differ only by
            // path, course, topic and type.
            return new MediaRecord { filePath = filePath, title = Path.GetFileName(filePath), thumbname = "", key = key, token = token, enabled = true, courseName = courseName, topicId = topicId, type = type, completedDuration = completed, totalDuration = 600 };
        }

        [Fact]
        public void DatabaseIsCreatedOnFirstUseWithOneMetadataRowAndKeptWhenReopened()
        {
            Assert.True(File.Exists(DB_Helper.DB_NAME));
            TBL_METADATA metaData = db.getMetaData();
            Assert.True(metaData.AppVersion > 0);
            Assert.True(db.IsDeviceEnabled());
            string name = Unique("Pkg");
            int id = db.addPackage(new Package(name, "/media/cd", "0", true, "Imported", "", "", ""));

            // Calls the non-public constructor to get a second DB_Helper beside the singleton,
            // which shows that opening an existing file keeps its rows.
            var reopened = (DB_Helper)Activator.CreateInstance(typeof(DB_Helper), true);

            Assert.Equal(id, reopened.getPackageID(name, "/media/cd"));
            // Still exactly one metadata row after the second construction, so reopening did not
            // add another.
            Assert.Equal(1L, StoredValue("SELECT COUNT(*) FROM " + DB_Helper.sTBL_METADATA));
        }

        [Fact]
        public void StudentProfileIsStoredWithItsPasswordEncryptedAndDeletedOnSignOut()
        {
            // Clears any profile left behind by another test, so the null check starts from an
            // empty table.
            db.deleteStudentProfile();
            Assert.Null(db.getStudentProfile());

            Assert.True(db.createStudentProfile(new StudentProfile("stu9", "Stu Nine", "stu9@mail.example", "5550100009", "", "Pass@9")));

            StudentProfile profile = db.getStudentProfile("stu9");
            Assert.Equal("Stu Nine", profile.getName());
            Assert.Equal("stu9@mail.example", profile.getEmailID());
            Assert.Equal("Pass@9", profile.getPassword());
            // Passing a null login ID still returns the stored profile.
            Assert.Equal("stu9", db.getStudentProfile(null).getLoginID());
            Assert.Null(db.getStudentProfile("someone-else"));
            Assert.Equal("Pass@9", db.getStudentLoginPassword("stu9"));
            Assert.Null(db.getStudentLoginPassword("someone-else"));
            // The raw column differs from the plain password, so the password is stored in another
            // form.
            Assert.NotEqual("Pass@9", StoredValue("SELECT Password FROM " + DB_Helper.PROFILE_TABLE_NAME));

            Assert.True(db.deleteStudentProfile());
            Assert.False(db.isProfileExits());
            Assert.Null(db.getStudentLoginID());
        }

        [Fact]
        public void MediaRecordsAreFoundByPathCourseTopicAndType()
        {
            string pkg = Unique("Pkg");
            MediaRecord packaged = Media("\\" + pkg + "\\Unit 1\\notes.pdf", key: "mac-key", token: "pkg-token");
            packaged.thumbname = "\\" + pkg + "\\thumbs\\Unit 1\\notes_pdf.png";
            string course = Unique("");
            Assert.True(db.addMediaItemToDB(packaged));
            Assert.True(db.addMediaItemToDB(Media("Lecture 1", course, "7", "video")));

            MediaRecord found = db.getMediaRecord(packaged.filePath);
            Assert.Equal("mac-key", found.key);
            Assert.Equal("pkg-token", found.token);
            Assert.True(found.enabled);
            Assert.True(db.isMediaExists(packaged.filePath));
            Assert.Equal(packaged.thumbname, db.getThumbnailsPathForPackagedFile(packaged.filePath));
            // An unknown packaged path gives an empty string, not null.
            Assert.Equal("", db.getThumbnailsPathForPackagedFile("\\" + pkg + "\\missing.pdf"));

            Assert.NotNull(db.getMediaRecord("Lecture 1", course, "7", "video"));
            // Type is part of the match: the same title, course and topic with type pdf finds
            // nothing.
            Assert.Null(db.getMediaRecord("Lecture 1", course, "7", "pdf"));
            Assert.Equal(600, db.Get_media().Single(m => m.courseName == course && m.type == "video").totalDuration);
            Assert.Equal(1, db.CountMediaRecordsForACourse(course));
        }

        [Fact]
        public void ReadingDataCountsFullReadsAndGivesTheFolderProgress()
        {
            string folder = "\\" + Unique("Pkg") + "\\Unit 1\\";
            Assert.True(db.addMediaItemToDB(Media(folder + "a.pdf")));
            Assert.True(db.addMediaItemToDB(Media(folder + "b.pdf")));
            // Updating a path that has no row returns false.
            Assert.False(db.UpdateFileReadingData(folder + "missing.pdf", 300, 300));

            Assert.True(db.UpdateFileReadingData(folder + "a.pdf", 300, 120));
            Assert.True(db.UpdateFileReadingData(folder + "b.pdf", 300, 300));

            // 120 of 300 is not a full read, so a.pdf has no review, while 300 of 300 gives b.pdf
            // one.
            Assert.Equal(0, db.getFileReviewCount(folder + "a.pdf"));
            Assert.Equal(1, db.getFileReviewCount(folder + "b.pdf"));
            // With one full read stored, passing another full read of 300 of 300 gives 2.
            Assert.Equal(2, db.getReviewCount(folder + "b.pdf", 300, 300));
            Assert.Equal(120, db.getFileReadingStatus(folder + "a.pdf").completedDuration);
            Assert.Equal(0, db.getFileReadingStatus(folder + "missing.pdf").completedDuration);
            // 70 comes from both 120 + 300 = 420 of 600 and the mean of 40% and 100%.
            Assert.Equal(70, db.getReadingProgressForFolderPath(folder));
            // Partly read files give a reading score between 0 and 100.
            Assert.InRange(db.GetReadingScore(), 1, 99);
        }

        [Fact]
        public void DuplicatesWithoutProgressAreDeletedAndCourseDurationsSummed()
        {
            string course = Unique("");
            string key = Unique("key-");
            MediaRecord video = Media("Lecture 2", course, "8", "video", 0, key);
            db.addMediaItemToDB(video);
            db.addMediaItemToDB(video);
            db.addMediaItemToDB(Media("Lecture 2", course, "8", "video", 90, key));
            db.addMediaItemToDB(Media("Lecture 3", course, "8", "video", 30, key));

            // Taken before the calls, so any descriptor those calls leave open shows up as a
            // difference.
            int handles = HandlesOnDatabase();

            // Removes the zero-progress copies of Lecture 2, which were inserted twice, and leaves
            // the row with 90.
            Assert.True(db.DeleteDuplicateMediaIfCompleteDurationIsZero(video));
            video.completedDuration = 150;
            Assert.True(db.UpdateCompletedDuration(video));

            Assert.Equal(handles, HandlesOnDatabase());
            // Exactly one Lecture 2 row remains, and UpdateCompletedDuration set it to 150.
            Assert.Equal(new[] { 150 }, db.Get_media().Where(m => m.courseName == course && m.filePath == "Lecture 2").Select(m => m.completedDuration));
            // The course total for the key is 150 from Lecture 2 plus 30 from Lecture 3, which
            // gives 180.
            Assert.Equal(180, DB_Helper.GetCourseDuration().Single(m => m.key == key).completedDuration);
        }

        [Fact]
        public void TokensAreFoundByKeyAndActivationCodeAndByTheirPackage()
        {
            string token = Unique("TOK-"), activationCode = Unique("AC-"), pkg = Unique("Pkg");
            Assert.True(db.insertTokenDetails(token, "SK-1", activationCode, "77", "stu9"));

            // The numeric argument must match the stored "77", so 78 gives null.
            Assert.Equal("SK-1", db.getSecurityKey(token, "stu9", 77));
            Assert.Null(db.getSecurityKey(token, "stu9", 78));
            Assert.Equal("SK-1", db.getSecurityKeyByLicese(activationCode));
            Assert.Equal(activationCode, db.getActivationCode(token, "77", "stu9"));
            Assert.Contains(activationCode, db.getActivationCodes());

            int packageId = db.addPackage(new Package(pkg, "/media/cd", "0", true, "Imported", "", "", ""));
            MediaRecord media = Media("\\" + pkg + "\\a.pdf", token: token);
            // The package lookups below reach the token and activation code through this media
            // row's PackageID.
            media.PackageID = packageId;
            db.addMediaItemToDB(media);
            Assert.Equal(activationCode, db.GetPackageLicenseByPackageID(pkg, "/media/cd"));
            Assert.Equal(token, db.GetPackageSKAndToken(pkg, "/media/cd")["TOKEN"]);
        }
    }
}
