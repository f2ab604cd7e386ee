/*
 * Tests the offline library against the run's one shared database and in-process server. A package
 * folder is imported from its PkgInfo.xml. Its rows are counted straight in SQLite, and one
 * registered file is decrypted. Other tests cover the open check for each date window, how dates
 * are listed, online packages downloading over HTTP, the getkey web API, and the live-class sync.
 * Every test shares one database, so each uses its own package names and folders. Those rows then
 * cannot collide with rows left by earlier tests.
 */
using PELRARA;
using SHIELD.Helpers;
using SHIELD.hls;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Unosquare.Labs.EmbedIO;
using Unosquare.Labs.EmbedIO.Constants;
using Xunit;

namespace SHIELD.Tests
{
    // The offline library: adding packages from a PkgInfo folder, the date window, the keys of the
    // offline player and live classes.
    public class LibraryTests
    {
        /// <summary>
        /// Separator string used to build paths inside a package, such as "\Unit 1\name" on Windows
        /// and "/Unit 1/name" elsewhere, so they match the media paths the library stores.
        /// </summary>
        private static readonly string Sep = Path.DirectorySeparatorChar.ToString();

        /// <summary>
        /// xUnit makes a new instance for each test, so Init runs before every test, but it only
        /// sets up the database and server the first time.
        /// </summary>
        public LibraryTests()
        {
            TestEnvironment.Init();
        }

        /// <summary>
        /// Folders live under the run's temporary folder; CreateDirectory does nothing if the
        /// folder exists already.
        /// </summary>
        private static string NewFolder(string name)
        {
            string folder = Path.Combine(TestEnvironment.Folder, name);
            Directory.CreateDirectory(folder);
            return folder;
        }

        private static int Count(string table, string column, object value)
        {
            using (var connection = new Finisar.SQLite.SQLiteConnection("Data Source = " + DB_Helper.DB_NAME + ";New=false;Version=1;UTF16Encoding=True;"))
            {
                connection.Open();
                var command = connection.CreateCommand();
                command.CommandText = "SELECT COUNT(*) FROM " + table + " WHERE " + column + " = @value";
                command.Parameters.AddWithValue("@value", value);
                return Convert.ToInt32(command.ExecuteScalar());
            }
        }

        /// <summary>
        /// Epoch milliseconds as text, offset by whole days from now: Ms(30) is thirty days ahead,
        /// Ms(-2) two days back.
        /// </summary>
        private static string Ms(int days)
        {
            return DateTimeOffset.UtcNow.AddDays(days).ToUnixTimeMilliseconds().ToString();
        }

        [Fact]
        public void AddingAPackageFolderRegistersThePackageItsTokenAndFilesOnceSoTheyOpen()
        {
            string folder = NewFolder("drive-media");
            Directory.CreateDirectory(Path.Combine(folder, "Optics", "Unit 1"));
            Directory.CreateDirectory(Path.Combine(folder, ".tests"));
            string plain = Path.Combine(folder, "plain.txt");
            File.WriteAllText(plain, "lens formula");
            eaft.decrypter.DecryptAndPlay.encryptFile(plain, Path.Combine(folder, "Optics", "Unit 1", "lenses.pdf"), "OPTICS-TOKEN", "OPTICS-KEY");
            eaft.decrypter.DecryptAndPlay.encryptFile(plain, Path.Combine(folder, ".tests", "quiz.xml"), "OPTICS-TOKEN", "OPTICS-KEY");
            // The package has an empty start and an expiry 30 days ahead, so now lies inside its
            // window.
            File.WriteAllText(Path.Combine(folder, "PkgInfo.xml"),
                "<Packages><Package Name=\"Optics\" Token=\"OPTICS-TOKEN\" SecurityKey=\"OPTICS-KEY\" StartDate=\"\" ExpiryDate=\"" + Ms(30) + "\" /></Packages>");

            // Importing the same folder a second time still reports 1, and the counts below stay
            // at 1, so a repeat import adds no duplicate rows.
            Assert.Equal(1, PackageImporter.AddPackages(folder, "PkgInfo.xml"));
            Assert.Equal(1, PackageImporter.AddPackages(folder, "PkgInfo.xml"));

            DB_Helper db = DB_Helper.getInstance();
            int id = db.getPackageID("Optics", folder);
            // The token table holds the token encrypted with the MAC address and Base64-encoded,
            // so the test computes the same value to find the row.
            string token = Convert.ToBase64String(eaft.decrypter.utils.Utils.commonEncryptionWithMac("OPTICS-TOKEN", Utils.GetMACAddress()));
            Assert.Equal(1, Count(DB_Helper.IMPORTED_PACKAGES_TABLE_NAME, Package.COLUMN_NAMES.NAME, "Optics"));
            Assert.Equal(1, Count(DB_Helper.TOKENS_TABLE_NAME, Token.COLUMN_NAMES.TOKEN, token));
            // Both files get media rows, including the quiz in the .tests folder.
            Assert.Equal(2, Count(DB_Helper.MEDIA_TABLE_NAME, MediaRecord.Package_ID, id));
            Assert.Equal((int)Result.RESULT_CODE.OK, db.isPackageValidToOpenNew("Optics", folder).resultCode);

            // What FoldersNFilesAdapter.startDecryptingFile does with a clicked file.
            string file = Path.Combine(folder, "Optics", "Unit 1", "lenses.pdf");
            // Media rows are keyed by the path relative to the package folder: removing the folder
            // prefix leaves e.g. "/Optics/Unit 1/lenses.pdf".
            MediaRecord media = db.getMediaRecord(file.Replace(folder, ""));
            // The key column of an imported file holds this machine's MAC address.
            Assert.Equal(Utils.GetMACAddress(null), media.key);
            string output = Path.Combine(folder, "decrypted.pdf");
            // The security key is looked up through the media row's token, and the MAC-based key
            // is passed as both key arguments.
            Assert.NotNull(new eaft.decrypter.DecryptAndPlay(file).decryptFile(output, db.getSecurityKey(media.token), media.key, media.key));
            Assert.Equal("lens formula", File.ReadAllText(output));
        }

        /// <summary>
        /// Cases: window around now opens; window not yet started or already over is refused; equal
        /// start and expiry, even in the past, opens.
        /// </summary>
        [Theory]
        [InlineData(-2, 2, true)]
        [InlineData(2, 5, false)]
        [InlineData(-5, -2, false)]
        [InlineData(-5, -5, true)]
        public void APackageOpensOnlyInsideItsDateWindowUnlessBothDatesAreEqual(int startDays, int expiryDays, bool opens)
        {
            // The day offsets go into the name so each case adds its own package row to the shared
            // database.
            string name = "Window " + startDays + " " + expiryDays;
            string start = Ms(startDays);
            // For equal dates the same string is reused, since two Ms calls could differ by a
            // millisecond and the dates would no longer be equal.
            DB_Helper.getInstance().addPackage(new Package(name, TestEnvironment.Folder, "", true, "", start, startDays == expiryDays ? start : Ms(expiryDays), ""));

            Result result = DB_Helper.getInstance().isPackageValidToOpenNew(name, TestEnvironment.Folder);

            Assert.Equal(opens ? (int)Result.RESULT_CODE.OK : (int)Result.RESULT_CODE.ERROR, result.resultCode);
            // An allowed package carries no caption; a refused one carries this message.
            Assert.Equal(opens ? null : "Package not accessible!", result.Caption);
        }

        [Fact]
        public void PackagesOfOneFolderListEachItsOwnDatesInTheirPlaces()
        {
            string folder = NewFolder("dates");
            // Both packages share one folder, so the lookup must tell them apart by name as well
            // as folder.
            DB_Helper.getInstance().addPackage(new Package("Dates A", folder, "", true, "", "1736942400000", "1768478400000", ""));
            DB_Helper.getInstance().addPackage(new Package("Dates B", folder, "", true, "", "", "1768478400000", ""));

            // Each package gets back its own stored values, start first, as day-month-year text.
            // B's empty start comes back empty rather than taking A's.
            Assert.Equal(new[] { "15-01-2025", "15-01-2026" }, DB_Helper.getInstance().getStartNExpiryDate("Dates A", folder));
            Assert.Equal(new[] { "", "15-01-2026" }, DB_Helper.getInstance().getStartNExpiryDate("Dates B", folder));
        }

        [Fact]
        public void AnOnlinePackageIsRecordedOnceAndItsMissingFilesDownloadFromItsServer()
        {
            string folder = NewFolder("online-media");
            // BaseUrl points at the in-process server's port, which marks the package as online.
            File.WriteAllText(Path.Combine(folder, "PkgInfo.xml"),
                "<Packages><Package Name=\"Online\" Token=\"ONLINE-TOKEN\" SecurityKey=\"ONLINE-KEY\" StartDate=\"\" ExpiryDate=\"\" BaseUrl=\"http://127.0.0.1:" + TestEnvironment.Port + "\" /></Packages>");
            // waves.pdf is written where the download URL below points; missing.pdf is never
            // written, so its download must fail.
            string served = Path.Combine(TestEnvironment.Folder, "Shield_Content(DND)", "Online", "Unit 1");
            Directory.CreateDirectory(served);
            File.WriteAllText(Path.Combine(served, "waves.pdf"), "wave equation");

            PackageImporter.AddPackages(folder, "PkgInfo.xml");
            // A second import must not add a second online package row.
            PackageImporter.AddPackages(folder, "PkgInfo.xml");

            Assert.Equal(1, Count(DB_Helper.ONLINE_PACKAGE_TABLE_NAME, TBL_ONLINE_PACKAGE.COLUMN_NAMES.package_name, "Online"));
            TBL_ONLINE_PACKAGE pkg = DB_Helper.getInstance().getOnlinePackageByName("Online");
            // The online row remembers the folder the package was imported from.
            Assert.Equal(folder, pkg.PackageLocalPath);
            // What FoldersNFilesAdapter's Download button does with a file of the package.
            string downloadTo = Path.Combine(folder, ".temp");
            foreach (string name in new[] { "waves.pdf", "missing.pdf" })
            {
                string tempPath = Sep + "Unit 1" + Sep + name;
                var dnl = new PELRARA.Helpers.MyDownloader(pkg.package_base_url + string.Concat("/Shield_Content(DND)/" + pkg.package_name + "/", tempPath).Replace("\\", "/").Replace("//", "/"), downloadTo, 8);
                dnl.startDownload();
                // An existing file ends as "DownloadEnded"; a missing one ends as
                // "DownloadFailed".
                Assert.Equal(name == "waves.pdf" ? "DownloadEnded" : "DownloadFailed", dnl.downloadStatus);
            }
            // The downloaded copy lands in the .temp folder under its own file name.
            Assert.Equal("wave equation", File.ReadAllText(Path.Combine(downloadTo, "waves.pdf")));
        }

        [Fact]
        public async Task GetKeyAnswersTheStoredKeyOfALicenceAndNothingForAnUnknownOne()
        {
            // The key is stored as hex text under activation code HLS-AC-1.
            DB_Helper.getInstance().insertTokenDetails("HLS-TOKEN", "0a1b2c3d", "HLS-AC-1");
            // Each run of this test takes its own free port, apart from the shared server's.
            string site = "http://localhost:" + TestEnvironment.FreePort();
            var stop = new CancellationTokenSource();
            using (var server = new WebServer(site, RoutingStrategy.Regex))
            {
                server.WithWebApiController<WebServicesController>();
                // The server runs until the token is cancelled.
                Task running = server.RunAsync(stop.Token);

                var client = new WebClient();
                // The hex text comes back as raw bytes: "0a1b2c3d" becomes 0x0a, 0x1b, 0x2c, 0x3d.
                Assert.Equal(new byte[] { 0x0a, 0x1b, 0x2c, 0x3d }, client.DownloadData(site + "/getkey/HLS-AC-1"));
                // An unknown code gets an empty body; WebClient would throw on an error status, so
                // the call also shows that the request succeeds.
                Assert.Empty(client.DownloadData(site + "/getkey/NO-SUCH-CODE"));

                // Cancelling and awaiting the run lets the server stop before it is disposed.
                stop.Cancel();
                await running;
            }
        }

        [Fact]
        public void ALiveStreamSyncGivesAPackageTheLiveClassesOfItsLicence()
        {
            DB_Helper db = DB_Helper.getInstance();
            // Deleting first leaves exactly one student profile in the shared database.
            db.deleteStudentProfile();
            db.createStudentProfile(new StudentProfile("stu1001", "Asha Rao", "asha.rao@mail.example", "5550100001", "", "Asha@123"));
            int id = db.addPackage(new Package("Live", TestEnvironment.Folder, "", true, "", "", "", ""));
            db.insertTokenDetails("LIVE-TOKEN", "LIVE-KEY", "LIVE-AC-1");
            // This media row ties the licence token to the package id; it is the only link between
            // the package and LIVE-AC-1.
            db.addMediaItemToDB(new MediaRecord { filePath = Sep + "Live" + Sep + "a.pdf", title = "a.pdf", key = Utils.GetMACAddress(null), token = "LIVE-TOKEN", enabled = true, PackageID = id });

            // GetLiveStreamDetailsForPlayer does its work in a lambda handed to the WPF dispatcher: run that lambda.
            MethodInfo sync = typeof(SyncData).GetNestedTypes(BindingFlags.NonPublic).SelectMany(t => t.GetMethods(BindingFlags.Instance | BindingFlags.NonPublic))
                .Single(m => m.Name.StartsWith("<GetLiveStreamDetailsForPlayer>"));
            // Single throws unless exactly one such method exists. A fresh instance of its
            // declaring type is created to invoke the lambda on.
            object closure = Activator.CreateInstance(sync.DeclaringType);
            // The fresh instance's currentTime starts at its default, so it is set to now before
            // the lambda runs.
            sync.DeclaringType.GetField("currentTime").SetValue(closure, Utils.getCurrentDateTimeInmSec());
            sync.Invoke(closure, null);

            var live = db.getLiveStreamDetailsForPackage(id.ToString());
            Assert.Contains(live, l => l.activationCode == "LIVE-AC-1" && l.liveId == 1 && l.liveUrl.Contains("master.m3u8"));
            // A package with no media rows, and so no licence, gets no live classes.
            Assert.Empty(db.getLiveStreamDetailsForPackage(db.addPackage(new Package("No licence", TestEnvironment.Folder, "", true, "", "", "", "")).ToString()));
        }
    }
}
