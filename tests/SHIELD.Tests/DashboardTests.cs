using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using PELRARA;
using SHIELD.Helpers;
using Xunit;

namespace SHIELD.Tests
{
    // What the web dashboard (DashboardWeb) fetches and mono can reach: the server stand-in's JSON
    // API through WebApiCall.Post, with URLs built as DashboardWeb builds them, and the server's
    // clock. The JSON model classes hold WPF types, so the answers are read as JObject.
    public class DashboardTests
    {
        private readonly string baseUrl;
        private readonly string getMethodUrl;

        public DashboardTests()
        {
            TestEnvironment.Init();
            ServerSettings settings = DB_Helper.getInstance().getServerSettings();
            baseUrl = Utils.callWebService("http://" + settings.getIP() + ":" + settings.getPort() + "/Service.asmx/" + "GetBaseAPI")["string"];
            getMethodUrl = "http://" + settings.getIP() + ":" + settings.getPort() + "/Service.asmx/" + "GetMethod";
        }

        private JObject Fetch(string key, string query)
        {
            return JObject.Parse(WebApiCall.Post(baseUrl + Utils.callWebService(getMethodUrl + "?key=" + key)["string"] + query, "", "", "POST"));
        }

        [Fact]
        public void TheCourseListOfAUserHoldsHisVodCoursesAndAnUnknownUserGetsNone()
        {
            JObject courses = Fetch("GetCoursesWithLiveDetails", "?user_id=stu1001");
            JObject none = Fetch("GetCoursesWithLiveDetails", "?user_id=nobody");

            Assert.True((bool)courses["status"]);
            Assert.Equal(new[] { 101, 102 }, courses["data"].Where(c => (string)c["course_type"] == "VOD").Select(c => (int)c["course_id"]));
            Assert.False((bool)none["status"]);
        }

        [Fact]
        public void TheLecturesOfATopicHoldItsVideosWithDetailsAndItsDocuments()
        {
            JObject lectures = Fetch("GetLecturesWithLiveDetails", "?user_id=stu1001&course_id=101&topic_id=11");

            Assert.True((bool)lectures["status"]);
            JToken[] videos = lectures["data"]["videos_list"].ToArray();
            Assert.Equal(3, videos.Length);
            Assert.Equal(1001, (int)videos[0]["video_details"][0]["video_id"]);
            Assert.Equal("", (string)videos[0]["live_url"]);
            Assert.EndsWith("master.m3u8", (string)videos[2]["live_url"]);
            JToken doc = lectures["data"]["doc_list"].Single();
            Assert.Equal(5001, (int)doc["file_id"]);
            Assert.EndsWith(".pdf", (string)doc["cdn_path"]);
        }

        [Fact]
        public void TheServerTimeComesFromTheServersClock()
        {
            DateTime before = DateTime.Now.AddSeconds(-2);
            DateTime serverTime = WebApiCall.GetServerTime();

            Assert.InRange(serverTime, before, DateTime.Now.AddSeconds(2));
            // Whole seconds, as the server's Date header gives them (the local fallback has ticks).
            Assert.Equal(0, serverTime.Ticks % TimeSpan.TicksPerSecond);
        }
    }
}
