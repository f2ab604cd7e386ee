using PELRARA;
using System.ComponentModel;
using Xunit;

namespace SHIELD.Tests
{
    // Utils.callWebService against the server stand-in: a lone <string> answer, an answer with child
    // elements, the licence calls (always refused), and no server at all.
    public class WebCallTests
    {
        public WebCallTests()
        {
            TestEnvironment.Init();
        }

        private static string Service(int port)
        {
            return "http://127.0.0.1:" + port + "/Service.asmx/";
        }

        [Fact]
        public void AStringAnswerComesUnderString()
        {
            var answer = Utils.callWebService(Service(TestEnvironment.Port) + "GetMethod?key=Token");

            Assert.Equal(new[] { "string" }, answer.Keys);
            Assert.Equal("STANDIN-TOKEN-0001", answer["string"]);
        }

        [Fact]
        public void AnAnswerWithChildElementsComesByElementName()
        {
            var known = Utils.callWebService(Service(TestEnvironment.Port) + Utils.WebServiceMethods.ForgotPassword + "?studentLoginId=stu1002");
            var unknown = Utils.callWebService(Service(TestEnvironment.Port) + Utils.WebServiceMethods.ForgotPassword + "?studentLoginId=nobody");

            Assert.Equal("true", known["Status"]);
            Assert.Contains("ravi.kumar@mail.example", known["Message"]);
            Assert.Equal("false", unknown["Status"]);
            Assert.NotEmpty(unknown["Message"]);
        }

        [Fact]
        public void EveryLicenceCallIsRefused()
        {
            string asked = "?MacAddress=" + Utils.GetMACAddress(null) + "&StudentLoginId=stu1001&pwd=Asha%40123&Token=STANDIN-TOKEN-0001&ActivationCode=ABCD-1234&CourseName=101"
                + "&usrName=standin-admin&activationCode=ABCD-1234&validity=-1&GetActivationCode=true";
            foreach (string method in new[] { Utils.WebServiceMethods.ValidateStudentAccessForCourseAndDevice, Utils.WebServiceMethods.ValidateTokenAndActivationCodeforCourse,
                Utils.WebServiceMethods.GenerateLicenseWeb, Utils.WebServiceMethods.CheckTokenAndActivationCodeforCourses })
            {
                var answer = Utils.callWebService(Service(TestEnvironment.Port) + method + asked);
                Assert.Equal("false", answer["Status"]);
                Assert.Equal("false", answer["status"]);
                Assert.NotEmpty(answer["Message"]);
            }
        }

        [Fact]
        public void WithNoServerTheCallGivesAnEmptyAnswerAndTheWorkerCallNone()
        {
            int nothingListening = TestEnvironment.FreePort();

            Assert.Empty(Utils.callWebService(Service(nothingListening) + "GetBaseAPI"));

            var args = new DoWorkEventArgs(Service(nothingListening) + Utils.WebServiceMethods.ForgotPassword + "?studentLoginId=stu1002");
            new Utils().callWebService(null, args);
            Assert.Null(args.Result);
        }
    }
}
