/*
 * Tests Utils' web calls against a local loopback port in two cases. The first uses a port where
 * nothing in the test listens. The second starts a local server whose data file has its latest app
 * version raised to "2.0". That test runs the version check the way a BackgroundWorker would, and
 * then downloads the announced installer. It waits for the download's completion callback before
 * checking the saved file.
 */
using Newtonsoft.Json.Linq;
using PELRARA;
using SHIELD.Helpers;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Threading;
using Xunit;

namespace SHIELD.Tests
{
    // Utils' web calls against the server stand-in: no server at all, and the dashboard's Check for
    // Updates with a server that offers a newer version.
    public class WebCallTests
    {
        public WebCallTests()
        {
            // xUnit builds a new instance for each test, so Init runs before every test.
            TestEnvironment.Init();
        }

        private static string Service(int port)
        {
            return "http://127.0.0.1:" + port + "/Service.asmx/";
        }

        [Fact]
        public void WithNoServerTheCallGivesAnEmptyAnswerAndTheWorkerCallNone()
        {
            int nothingListening = TestEnvironment.FreePort();

            Assert.Empty(Utils.callWebService(Service(nothingListening) + "GetBaseAPI"));

            // The worker form takes the whole URL, query included, as its Argument, and this call
            // passes a null sender.
            var args = new DoWorkEventArgs(Service(nothingListening) + Utils.WebServiceMethods.ForgotPassword + "?studentLoginId=stu1002");
            new Utils().callWebService(null, args);
            Assert.Null(args.Result);
        }

        [Fact]
        public void ANewerVersionOnTheServerIsAnnouncedAndItsInstallerDownloads()
        {
            string folder = Path.Combine(TestEnvironment.Folder, "update-server");
            Directory.CreateDirectory(Path.Combine(folder, "downloads"));
            // The data file is copied from the test output folder and edited, so the original
            // stays unchanged.
            JObject data = JObject.Parse(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data.json")));
            data["appVersion"]["latest"] = "2.0";
            File.WriteAllText(Path.Combine(folder, "data.json"), data.ToString());
            // The installer is stored under downloads with the file name from the installer path,
            // so the server can serve it.
            File.WriteAllText(Path.Combine(folder, "downloads", Path.GetFileName((string)data["appVersion"]["installer"])), "installer");
            int port = TestEnvironment.FreePort();
            using (var server = new ShieldServer.StandInServer(port, Path.Combine(folder, "data.json")))
            {
                server.Start();

                // What DashboardWeb's Check for Updates asks, and then does with a "true" answer.
                var args = new DoWorkEventArgs(Service(port) + Utils.WebServiceMethods.CHECK_WINDOWS_APP_VERSION + "?BuildNumber=Windows-Build&ModelNumber=Windows&MacAddress=" + Utils.GetMACAddress(null)
                    + "&ApplicationVersion=" + AppSettings.GetValueForKey("App2.config", "AppVersion") + "&ClientCode=SHIELD&QSParams=" + java.net.URLEncoder.encode("os=windows&guestmode=0&cd=0"));
                new Utils().callWebService(null, args);
                var result = (Dictionary<string, string>)args.Result;
                Assert.Equal("true", result["status"]);

                var download = new Utils.Download { url = result["URL"], destination = Path.Combine(folder, Path.GetFileName(result["URL"])) };
                var done = new ManualResetEventSlim();
                AsyncCompletedEventArgs completed = null;
                string installer = null;
                // The handler keeps the event args and reads the WebClient's fileName query value,
                // which the test expects to be the destination path.
                download.DownloadCompleted = (sender, e) => { completed = e; installer = ((WebClient)sender).QueryString["fileName"]; done.Set(); };
                Utils.downloadFileAsync(download);

                // Waiting at most ten seconds makes a lost callback fail the test instead of
                // hanging it.
                Assert.True(done.Wait(10000));
                Assert.Null(completed.Error);
                Assert.Equal(download.destination, installer);
                Assert.Equal("installer", File.ReadAllText(installer));
            }
        }
    }
}
