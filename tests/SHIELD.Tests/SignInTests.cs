/*
 * Signs in both ways against the server whose address is stored in the database's server settings.
 * Each helper fills a DoWorkEventArgs as a BackgroundWorker would: the URL goes in as Argument.
 * The worker method is called directly and leaves its answer as a dictionary in Result. The web
 * route first asks the service for the base API and the CheckLogin method name.
 */
using PELRARA;
using SHIELD.Helpers;
using System.Collections.Generic;
using System.ComponentModel;
using Xunit;

namespace SHIELD.Tests
{
    // Sign-in as Login.xaml.cs makes it, against the server stand-in: the offline LOGIN call read by
    // Utils.callWebService, and the web dashboard's CheckLogin answer read by Utils.Post.
    public class SignInTests
    {
        public SignInTests()
        {
            TestEnvironment.Init();
        }

        /// <summary>
        /// The key under which the login id comes back is read from App2.config rather than fixed
        /// in code.
        /// </summary>
        private static string LoginIdNode => AppSettings.GetValueForKey("App2.config", "LoginIdNode");

        private static string ServiceUrl()
        {
            ServerSettings settings = DB_Helper.getInstance().getServerSettings();
            // Both routes start from this Service.asmx address built from the stored IP and port.
            return "http://" + settings.getIP() + ":" + settings.getPort() + "/Service.asmx/";
        }

        private static Dictionary<string, string> OfflineLogin(string loginId, string pwd)
        {
            // Only the password is URL-encoded, with UTF-8, so characters such as '@' survive in
            // the query string.
            var args = new DoWorkEventArgs(ServiceUrl() + Utils.WebServiceMethods.LOGIN + "?studentLoginId=" + loginId + "&pwd=" + java.net.URLEncoder.encode(pwd, "UTF-8"));
            new Utils().callWebService(null, args);
            return (Dictionary<string, string>)args.Result;
        }

        private static Dictionary<string, string> WebLogin(string loginId, string pwd)
        {
            string baseUrl = Utils.callWebService(ServiceUrl() + "GetBaseAPI")["string"];
            string checkLoginMethod = Utils.callWebService(ServiceUrl() + "GetMethod?key=CheckLogin")["string"];
            // {2} is the base API placed first, then the method, then username and password
            // unencoded in the query.
            var args = new DoWorkEventArgs(string.Format("{2}" + checkLoginMethod + "?username={0}&password={1}", loginId, pwd, baseUrl));
            new Utils().Post(null, args);
            return (Dictionary<string, string>)args.Result;
        }

        [Fact]
        public void OfflineLoginGivesTheLoginIdForTheRightPasswordAndAMessageForAWrongOne()
        {
            var right = OfflineLogin("stu1001", "Asha@123");
            Assert.Equal("true", right["Valid"]);
            Assert.Equal("stu1001", right[LoginIdNode]);

            var wrong = OfflineLogin("stu1001", "wrong-password");
            Assert.Equal("false", wrong["Valid"]);
            // A refused offline login gives Valid "false" and a non-empty Message.
            Assert.NotEmpty(wrong["Message"]);
        }

        [Fact]
        public void WebLoginGivesTheStudentForTheRightPasswordAndAnErrorMessageForAWrongOne()
        {
            var right = WebLogin("stu1001", "Asha@123");
            Assert.Equal("stu1001", right[LoginIdNode]);
            Assert.Equal("Asha Rao", right["user_name"]);
            Assert.Equal("asha.rao@mail.example", right["user_email"]);

            // Login takes a one-entry answer as a refusal and shows its errorMessage.
            var wrong = WebLogin("stu1001", "wrong-password");
            // A wrong password answers with errorMessage as the only key.
            Assert.Equal(new[] { "errorMessage" }, wrong.Keys);
            Assert.NotEmpty(wrong["errorMessage"]);
        }
    }
}
