using PELRARA;
using System.ComponentModel;
using Xunit;

namespace SHIELD.Tests
{
    // Utils.callWebService against the server stand-in: a lone <string> answer, an answer with child
    // elements, and no server at all.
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
