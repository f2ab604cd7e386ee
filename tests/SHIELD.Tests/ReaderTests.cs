using System;
using System.IO;
using PELRARA;
using Xunit;

namespace SHIELD.Tests
{
    // The readers record a reading when they close, as the package browser and the web dashboard
    // open them. They are Windows Forms windows: these tests need a display (xvfb-run).
    public class ReaderTests
    {
        private static readonly string Sep = Path.DirectorySeparatorChar.ToString();

        public ReaderTests()
        {
            TestEnvironment.Init();
        }

        private static void ShowAndClose(ReaderForm reader)
        {
            reader.Show();
            reader.Close();
        }

        [Fact]
        public void ClosingALibraryReaderRecordsAReadingOfItsFileByItsPathInThePackage()
        {
            DB_Helper db = DB_Helper.getInstance();
            string folder = Path.Combine(TestEnvironment.Folder, "reader-media");
            int id = db.addPackage(new Package("Reading", folder, "", true, "", "", "", ""));
            string file = Sep + "Reading" + Sep + "Unit 1" + Sep + "ray-optics.epub";
            db.addMediaItemToDB(new MediaRecord { filePath = file, title = "ray-optics.epub", key = Utils.GetMACAddress(null), token = "READ-TOKEN", enabled = true, PackageID = id });

            // What FoldersNFilesAdapter.doneDecryptingFile hands the reader of a decrypted file.
            ShowAndClose(new epub_reader.MainForm(Path.Combine(TestEnvironment.Folder, "decrypted.epub")) { fullName = folder + file, currentPkgPath = folder });
            ShowAndClose(new MainForm(Path.Combine(TestEnvironment.Folder, "decrypted.pdf"), false) { fullName = folder + file, currentPkgPath = folder });

            // Each reading counts towards the open limit; -1: the package sets none, so App2.config's OpenLimit applies.
            Assert.Equal(2, db.getFileReviewCount(file));
            Assert.Equal(-1, db.getPackageOpenLimit("Reading", folder));
        }

        [Fact]
        public void ClosingADashboardDocumentRecordsItsReadingByIdAndItCountsAsOneFileOfItsCourse()
        {
            DB_Helper db = DB_Helper.getInstance();
            string course = "reader-" + Guid.NewGuid().ToString("N").Substring(0, 8), document = "7" + new Random().Next(100000, 999999);
            // DashboardWeb adds a media row for the document at each open until its reading is recorded.
            for (int opened = 0; opened < 3; opened++)
                db.addMediaItemToDB(new MediaRecord { filePath = document, courseName = course, topicId = "11", type = "pdf", key = "AC", token = "TOKEN" });

            ShowAndClose(new MainForm(Path.Combine(TestEnvironment.Folder, "notes.pdf"), true, document) { fullName = Path.Combine(TestEnvironment.Folder, "notes.pdf") });

            Assert.Equal(1, db.getFileReviewCount(document));
            Assert.Equal(1, db.getFileReadingStatus(document).completedDuration);
            Assert.Equal(1, db.CountMediaRecordsForACourse(course));
        }
    }
}
