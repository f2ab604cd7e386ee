// Stand-in for the remote content / sign-in / licence server that SHIELD talks to: the Service.asmx
// web methods (XML), Service.asmx/GetBaseAPI and GetMethod?key=, and the JSON API under /api/.
// The real server cannot be had, so this one answers every call the program makes, in the shapes
// the program reads, from its own small data file (data.json), and keeps what the program writes
// (registration, password change, scores, time spent, video progress, MAC update) in memory and in
// that file. It also serves the player page (HLSPlayerUrl), empty HLS playlists for its videos and
// live streams, one-page PDFs for its documents, and the files of the folders "Shield_Content(DND)"
// (online packages' content) and "downloads" (the app update's installer) beside its data file.
// It issues no licences: the licence calls always refuse, whatever is asked.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ShieldServer
{
    public class StandInServer : IDisposable
    {
        // The key of the login id in LOGIN, GET_PROFILE and CheckLogin answers (App2.config LoginIdNode).
        const string LoginIdNode = "student_login_id";
        // Values of the program's PELRARA.ServerMacAddressUpdateStatusCode.
        const int MacAddressNotFound = 1, MacAddressUpdated = 2;
        const string Refusal = "This server issues no course licences.";

        readonly string dataFile, baseUrl;
        readonly object gate = new object();
        readonly JObject data;
        HttpListener listener;
        Action<string> log = s => { };

        public StandInServer(int port, string dataFile)
        {
            this.dataFile = dataFile;
            baseUrl = "http://127.0.0.1:" + port + "/";
            data = JObject.Parse(File.ReadAllText(dataFile));
        }

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8089;
            string file = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data.json");
            using (var server = new StandInServer(port, file))
            {
                server.log = Console.WriteLine;
                server.Start();
                Console.WriteLine("SHIELD server stand-in at " + server.baseUrl + " (data: " + file + "). Enter or Ctrl-C stops it.");
                var stop = new ManualResetEvent(false);
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
                new Thread(() => { if (Console.In.ReadLine() != null) stop.Set(); }) { IsBackground = true }.Start();
                stop.WaitOne();
            }
        }

        public void Start()
        {
            var l = new HttpListener();
            l.Prefixes.Add(baseUrl);
            l.Start();
            listener = l;
            new Thread(() =>
            {
                while (true)
                {
                    HttpListenerContext ctx;
                    try { ctx = l.GetContext(); } catch { return; }
                    ThreadPool.QueueUserWorkItem(_ => Handle(ctx));
                }
            }) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            if (listener != null)
                listener.Close();
            listener = null;
        }

        void Handle(HttpListenerContext ctx)
        {
            string type = "text/xml; charset=utf-8", text = null;
            byte[] bytes = null;
            int status = 200;
            try
            {
                string raw = ctx.Request.RawUrl;
                int q = raw.IndexOf('?');
                string path = Uri.UnescapeDataString(q < 0 ? raw : raw.Substring(0, q));
                var p = Query(q < 0 ? "" : raw.Substring(q + 1));
                if (ctx.Request.HasEntityBody && (ctx.Request.ContentType ?? "").StartsWith("application/x-www-form-urlencoded"))
                    using (var reader = new StreamReader(ctx.Request.InputStream))
                        foreach (var kv in Query(reader.ReadToEnd()))
                            p[kv.Key] = kv.Value;
                log(ctx.Request.HttpMethod + " " + raw);
                string[] part = path.Split('/');
                lock (gate)
                {
                    if (part.Length == 3 && part[1] == "Service.asmx")
                        text = Asmx(part[2], p);
                    else if (part.Length == 3 && part[1] == "api")
                    {
                        type = "application/json; charset=utf-8";
                        text = Api(part[2], p);
                    }
                    else if (part[1] == "player")
                    {
                        type = "text/html; charset=utf-8";
                        text = Player(p);
                    }
                    else if (part.Length == 4 && part[3] == "master.m3u8" && (part[1] == "media" ? Video(part[2]) != null : part[1] == "live" && IsLive(part[2])))
                    {
                        type = "application/vnd.apple.mpegurl";
                        // No segments: the stand-in has no video content. A live playlist stays open.
                        text = "#EXTM3U\n#EXT-X-VERSION:3\n#EXT-X-TARGETDURATION:10\n#EXT-X-MEDIA-SEQUENCE:0\n" + (part[1] == "media" ? "#EXT-X-ENDLIST\n" : "");
                    }
                    else if (part.Length == 3 && part[1] == "docs" && Document(Path.GetFileNameWithoutExtension(part[2])) != null)
                    {
                        type = "application/pdf";
                        bytes = Pdf((string)Document(Path.GetFileNameWithoutExtension(part[2]))["file_name"]);
                    }
                    else if (part.Length > 2 && (part[1] == "Shield_Content(DND)" || part[1] == "downloads"))
                    {
                        type = "application/octet-stream";
                        bytes = FileBeside(part[1], path.Substring(part[1].Length + 2));
                    }
                }
                if (text == null && bytes == null)
                {
                    status = 404;
                    type = "text/plain; charset=utf-8";
                    text = "Not found: " + path;
                }
            }
            catch (Exception ex)
            {
                status = 500;
                type = "text/plain; charset=utf-8";
                text = ex.Message;
            }
            try
            {
                bytes = bytes ?? Encoding.UTF8.GetBytes(text);
                ctx.Response.StatusCode = status;
                ctx.Response.ContentType = type;
                ctx.Response.ContentLength64 = bytes.Length;
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                ctx.Response.Close();
            }
            catch (Exception)
            {
            }
        }

        // Service.asmx/<method>: XML. A lone <string> root for GetBaseAPI/GetMethod, else a root whose
        // child elements carry the values (lists as repeated elements).
        string Asmx(string method, Dictionary<string, string> p)
        {
            JObject s = Student(Get(p, "studentLoginId"));
            long now = Now();
            switch (method)
            {
                case "GetBaseAPI":
                    return Str(baseUrl + "api/");
                case "GetMethod":
                    return Str(Setting(Get(p, "key")));
                case "LOGIN":
                    if (s == null || (string)s["password"] != Get(p, "pwd"))
                        return Dict(method, "Valid", "false", "Message", "Invalid login id or password.");
                    return Dict(method, "Valid", "true", LoginIdNode, s["login_id"], "StudentName", s["name"], "StudentEmail", s["email"], "Message", "SUCCESS");
                case "ForgotPassword":
                    if (s == null)
                        return Dict(method, "Status", "false", "Message", "No student is registered with this login id.");
                    return Dict(method, "Status", "true", "Message", "A password reset would be mailed to " + s["email"] + " (this server stand-in sends no mail).");
                case "changeStudentPassword":
                    if (s == null || (string)s["password"] != Get(p, "oldpassword") || Get(p, "newpassword") == "")
                        return Dict(method, "Status", "false", "Message", "Login id or old password is wrong.");
                    s["password"] = Get(p, "newpassword");
                    Save();
                    return Dict(method, "Status", "true", "Message", "Password changed.");
                case "GET_PROFILE":
                    if (s == null)
                        return Dict(method, "Status", "failure", "Message", "Student is not registered.");
                    return Dict(method, "Status", "success", LoginIdNode, s["login_id"], "StudentName", s["name"], "StudentEmail", s["email"], "StudentMobileNo", s["mobile"]);
                case "RegisterStudentWeb":
                    if (Get(p, "StudentId") == "" || Student(Get(p, "StudentId")) != null)
                        return Dict(method, "Status", "failure", "Message", "Student id is missing or already registered.");
                    Arr("students").Add(new JObject { ["login_id"] = Get(p, "StudentId"), ["name"] = Get(p, "StudentName"), ["email"] = Get(p, "StudentEmail"), ["mobile"] = Get(p, "StudentMobileNo"), ["password"] = Get(p, "Password"), ["mac"] = "" });
                    Save();
                    return Dict(method, "Status", "success", "Message", "Student registered.");
                case "CHECK_WINDOWS_APP_VERSION":
                    JToken app = data["appVersion"];
                    bool newer = Version.TryParse(Get(p, "ApplicationVersion"), out Version have) && Version.TryParse((string)app["latest"], out Version latest) && have < latest;
                    if (!newer)
                        return Dict(method, "status", "false", "URL", "", "message", "You have the latest version.");
                    return Dict(method, "status", "true", "URL", baseUrl + app["installer"], "message", "Version " + app["latest"] + " is available.");
                case "SubmitTestResults":
                    if (Student(Get(p, "StudentLoginId")) == null)
                        return Dict(method, "Status", "failure", "Message", "Unknown student.");
                    Arr("scores").Add(new JObject { ["TestPaperId"] = Get(p, "TestPaperId"), ["StudentLoginId"] = Get(p, "StudentLoginId"), ["Score"] = Get(p, "Score"), ["TestMode"] = Get(p, "TestMode"), ["dateTime"] = Get(p, "dateTime") });
                    Save();
                    return Dict(method, "Status", "success");
                case "UpdateTotalCourseDuration":
                    data["timeSpent"][Get(p, "ActivationCode")] = new JObject { ["MacAddress"] = Get(p, "MacAddress"), ["Token"] = Get(p, "Token"), ["timeSpent"] = Get(p, "timeSpent") };
                    Save();
                    return Dict(method, "Status", "success");
                case "GetStudentDashboardTestDetails":
                    s = Student(Get(p, "StudentLoginId"));
                    JToken competition = data["competition"], rank = s == null ? null : competition["ranks"][(string)s["login_id"]];
                    if (rank == null)
                        return Dict(method, "Status", "failure", "Message", "No competition rank for this student.");
                    return Dict(method, "Status", "success", "competitionId", competition["competitionId"], "competitionName", competition["competitionName"], "noOfParticipants", ((JObject)competition["ranks"]).Count, "Rank", rank);
                case "CheckStudentDeviceEnabled":
                    bool disabled = Arr("disabledDevices").Any(d => Same((string)d, Get(p, "MacAddress")));
                    return Dict(method, "Status", disabled ? 2 : 3, "DeviceConnectedToServerOn", now);
                case "CheckStudentBulkLicenseEnabled":
                    // Every code comes back blocked (Status 2).
                    return Doc("ArrayOfStudentLicenseEnabledResponse", string.Concat(List(Get(p, "ActivationCodes")).Select(code =>
                        Node("StudentLicenseEnabledResponse", Nodes("Status", 2, "Message", "Licence blocked. " + Refusal, "PkgDeviceConnectedToServerOn", now, "ActivationCode", code), false))));
                case "ValidateStudentAccessForCourseAndDevice":
                case "ValidateTokenAndActivationCodeforCourse":
                case "GenerateLicenseWeb":
                case "CheckTokenAndActivationCodeforCourses":
                    // Licence calls: always refused, in both spellings the program reads.
                    return Dict(method, "Status", "false", "status", "false", "Message", Refusal, "message", Refusal, "ActivationCode", "", "securityKey", "");
                case "updateMacAddress":
                    if (s == null || (string)s["password"] != Get(p, "pwd"))
                        return Dict(method, "Status", 0, "Message", "Login id or password is wrong.");
                    string mac = (string)s["mac"] ?? "";
                    if (mac != "" && !Same(mac, Get(p, "OldMacAddress")) && !Same(mac, Get(p, "NewMacAddress")))
                        return Dict(method, "Status", MacAddressNotFound, "Message", "The student is registered on another device.");
                    s["mac"] = Get(p, "NewMacAddress");
                    Save();
                    return Dict(method, "Status", MacAddressUpdated, "Message", "MAC address updated.");
                case "GetPlayerParameters":
                    JToken player = data["playerParameters"];
                    return Dict(method, "Status", 1, "Max_Screen_Size", player["Max_Screen_Size"], "HDMI_VGA_Enabled", ((bool)player["HDMI_VGA_Enabled"]) ? "true" : "false");
                case "GetLiveStreamDetailsForPlayer":
                    if (s == null || (string)s["password"] != Get(p, "pwd"))
                        return Doc(method + "Result", Nodes("statusCode", 0, "Message", "Login id or password is wrong."));
                    var streams = List(Get(p, "activationCodes")).SelectMany(code => Arr("liveStreams").Select(l => Node("LSDP", Nodes(
                        "activationCode", code, "liveId", l["liveId"], "subject", l["subject"], "description", l["description"], "date", Millis((string)l["date"]),
                        "timeFrom", l["timeFrom"], "timeTo", l["timeTo"], "sourceProvider", l["sourceProvider"], "liveUrl", baseUrl + "live/" + l["liveId"] + "/master.m3u8",
                        "status", l["status"], "playerUrl", baseUrl + "player"), false))).ToList();
                    // 2: no live streams for these codes (the program clears its list).
                    return Doc(method + "Result", Node("statusCode", streams.Count > 0 ? 1 : 2) + string.Concat(streams));
                case "GetScreenCaptureApps":
                    int.TryParse(Get(p, "Max_Id"), out int maxId);
                    var apps = Arr("screenCaptureApps").Where(a => (int)a["Id"] > maxId).Select(a => Node("SCA", Nodes("Id", a["Id"], "AppName", a["AppName"]), false)).ToList();
                    return Doc(method + "Result", Node("statusCode", apps.Count > 0 ? 1 : 2) + string.Concat(apps));
                default:
                    return null;
            }
        }

        // GetMethod?key=: the API method paths (under GetBaseAPI) and the settings the program asks for.
        string Setting(string key)
        {
            switch (key)
            {
                case "CheckLogin":
                case "GetCoursesWithLiveDetails":
                case "GetTopicsWithLiveDetails":
                case "GetLecturesWithLiveDetails":
                case "GetVideo":
                case "UpdateVideoProgress":
                case "GetCredentials":
                    return key;
                case "Token": return (string)data["token"];
                case "ClientCode": return (string)data["clientCode"];
                case "PackageName": return (string)data["packageName"];
                case "MaxFilesAllowedInTrialPackage": return (string)data["maxFilesAllowedInTrialPackage"];
                case "IsServerSettingsChangeAllowedInApp": return (bool)data["isServerSettingsChangeAllowedInApp"] ? "true" : "false";
                case "HLSPlayerUrl": return baseUrl + "player";
                default: return "";
            }
        }

        // /api/<method>: JSON in the shapes of SHIELD.Model (status + data), CheckLogin as a flat object.
        string Api(string method, Dictionary<string, string> p)
        {
            JObject s = Student(Get(p, "user_id"));
            JToken course = Arr("courses").FirstOrDefault(c => (string)c["course_id"] == Get(p, "course_id"));
            JToken topic = course?["topics"].FirstOrDefault(t => (string)t["topic_id"] == Get(p, "topic_id"));
            switch (method)
            {
                case "CheckLogin":
                    s = Student(Get(p, "username"));
                    if (s == null || (string)s["password"] != Get(p, "password"))
                        return new JObject { ["errorMessage"] = "Invalid login id or password." }.ToString(Formatting.None);
                    return new JObject { [LoginIdNode] = s["login_id"], ["user_name"] = s["name"], ["user_email"] = s["email"] }.ToString(Formatting.None);
                case "GetCredentials":
                    return Answer(true, data["admin"]);
                case "GetCoursesWithLiveDetails":
                    if (s == null)
                        return Answer(false, new JArray());
                    return Answer(true, new JArray(Arr("courses").Select(c =>
                    {
                        var videos = c["topics"].SelectMany(t => t["videos"]).ToList();
                        var o = (JObject)c.DeepClone();
                        o.Remove("topics");
                        o["teacher_image"] = "";
                        o["total_lecture"] = videos.Count.ToString();
                        o["total_pdf_count"] = c["topics"].Sum(t => t["documents"].Count());
                        o["video_done"] = videos.Count(v => Played(s, v) > 0);
                        o["live_class"] = videos.Count(v => (bool)v["live"]);
                        return o;
                    })));
                case "GetTopicsWithLiveDetails":
                    if (s == null || course == null)
                        return Answer(false, null);
                    return Answer(true, new JObject
                    {
                        ["topic_data"] = new JArray(course["topics"].Select(t =>
                        {
                            var o = (JObject)t.DeepClone();
                            o.Remove("videos");
                            o.Remove("documents");
                            o["course_id"] = course["course_id"];
                            o["lecture_count"] = t["videos"].Count();
                            o["pdf_count"] = t["documents"].Count();
                            o["seen_topic_video"] = t["videos"].Count(v => Played(s, v) > 0);
                            o["live_class"] = t["videos"].Count(v => (bool)v["live"]);
                            return o;
                        }))
                    });
                case "GetLecturesWithLiveDetails":
                    if (s == null || topic == null)
                        return Answer(false, new JObject { ["videos_list"] = new JArray(), ["doc_list"] = new JArray() });
                    return Answer(true, new JObject
                    {
                        ["videos_list"] = new JArray(topic["videos"].Select(v =>
                        {
                            var o = (JObject)v.DeepClone();
                            int duration = int.Parse((string)v["duration"]) * 60, played = Played(s, v);
                            foreach (string n in new[] { "video_id", "activation_dt", "live" })
                                o.Remove(n);
                            o["live_url"] = (bool)v["live"] ? baseUrl + "live/" + v["video_id"] + "/master.m3u8" : "";
                            o["video_details"] = new JArray(new JObject
                            {
                                ["video_id"] = v["video_id"], ["bitrate_name"] = "720p", ["bitrate_id"] = "4", ["activation_dt"] = v["activation_dt"] ?? "",
                                ["user_play_time"] = played, ["user_play_percentage"] = Math.Min(100, played * 100 / duration)
                            });
                            return o;
                        })),
                        ["doc_list"] = new JArray(topic["documents"].Select(d =>
                        {
                            var o = (JObject)d.DeepClone();
                            o["cdn_path"] = baseUrl + "docs/" + d["file_id"] + ".pdf";
                            return o;
                        }))
                    });
                case "GetVideo":
                    JToken video = Video(Get(p, "video_id"));
                    if (s == null || video == null)
                        return Answer(false, null);
                    string url = baseUrl + "media/" + video["video_id"] + "/master.m3u8";
                    return Answer(true, new JObject
                    {
                        ["video_url"] = url,
                        ["video_info"] = new JObject { ["duration"] = int.Parse((string)video["duration"]), ["video_name"] = video["video_name"], ["cdn_url"] = url, ["lecture_id"] = video["lecture_id"] }
                    });
                case "UpdateVideoProgress":
                    if (s == null || Video(Get(p, "video_id")) == null)
                        return Answer(false, null);
                    long.TryParse(Get(p, "current_position"), out long position);
                    long.TryParse(Get(p, "content_duration"), out long contentDuration);
                    data["videoProgress"][s["login_id"] + "/" + Get(p, "video_id")] = new JObject { ["course_id"] = Get(p, "course_id"), ["current_position"] = position, ["content_duration"] = contentDuration };
                    Save();
                    return Answer(true, null);
                default:
                    return null;
            }
        }

        // The page HLSPlayerUrl names: shows the stream and the parameters the player was opened with.
        static string Player(Dictionary<string, string> p)
        {
            string file = Html(Get(p, "fileUrl"));
            return "<!DOCTYPE html><html><head><meta charset=\"utf-8\"><meta http-equiv=\"X-UA-Compatible\" content=\"IE=edge\"><title>SHIELD player (stand-in)</title></head><body>"
                + "<h3>SHIELD player (server stand-in)</h3><video controls autoplay width=\"640\" src=\"" + file + "\"></video>"
                + "<p>Stream: <a href=\"" + file + "\">" + file + "</a></p><table border=\"1\">"
                + string.Concat(p.Select(kv => "<tr><td>" + Html(kv.Key) + "</td><td>" + (kv.Key == "sp" ? "****" : Html(kv.Value)) + "</td></tr>"))
                + "</table></body></html>";
        }

        // A one-page PDF showing the document's name.
        static byte[] Pdf(string title)
        {
            string content = "BT /F1 18 Tf 72 720 Td (" + title.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)") + ") Tj ET";
            string[] objects =
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 612 792] /Contents 4 0 R /Resources << /Font << /F1 5 0 R >> >> >>",
                "<< /Length " + content.Length + " >>\nstream\n" + content + "\nendstream",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>"
            };
            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            for (int i = 0; i < objects.Length; i++)
            {
                offsets.Add(pdf.Length);
                pdf.Append(i + 1).Append(" 0 obj\n").Append(objects[i]).Append("\nendobj\n");
            }
            int xref = pdf.Length;
            pdf.Append("xref\n0 ").Append(objects.Length + 1).Append("\n0000000000 65535 f \n");
            foreach (int offset in offsets)
                pdf.Append(offset.ToString("D10")).Append(" 00000 n \n");
            pdf.Append("trailer\n<< /Size ").Append(objects.Length + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
            return Encoding.ASCII.GetBytes(pdf.ToString());
        }

        // A file of the folder of this name beside the data file, or null: nothing outside that folder.
        byte[] FileBeside(string folder, string relativePath)
        {
            string root = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(dataFile)), folder) + Path.DirectorySeparatorChar;
            string file = Path.GetFullPath(Path.Combine(root, relativePath.Replace('/', Path.DirectorySeparatorChar)));
            return file.StartsWith(root, StringComparison.OrdinalIgnoreCase) && File.Exists(file) ? File.ReadAllBytes(file) : null;
        }

        JArray Arr(string name) => (JArray)data[name];

        JObject Student(string loginId) => (JObject)Arr("students").FirstOrDefault(s => Same((string)s["login_id"], loginId));

        JToken Video(string id) => Arr("courses").SelectMany(c => c["topics"]).SelectMany(t => t["videos"]).FirstOrDefault(v => (string)v["video_id"] == id);

        JToken Document(string id) => Arr("courses").SelectMany(c => c["topics"]).SelectMany(t => t["documents"]).FirstOrDefault(d => (string)d["file_id"] == id);

        bool IsLive(string id) => Arr("liveStreams").Any(l => (string)l["liveId"] == id) || (Video(id) != null && (bool)Video(id)["live"]);

        // Seconds of the video the student has played (from UpdateVideoProgress).
        int Played(JObject student, JToken video) => (int?)data["videoProgress"][student["login_id"] + "/" + video["video_id"]]?["current_position"] ?? 0;

        void Save()
        {
            try
            {
                File.WriteAllText(dataFile, data.ToString(Formatting.Indented));
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                log("Could not write " + dataFile + ": " + ex.Message);
            }
        }

        static string Answer(bool status, JToken value) => new JObject { ["status"] = status, ["data"] = value }.ToString(Formatting.None);

        static string Doc(string root, string inner) => "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n" + Node(root, inner, false);

        static string Str(string value) => Doc("string", SecurityElement.Escape(value));

        static string Dict(string method, params object[] pairs) => Doc(method + "Result", Nodes(pairs));

        static string Nodes(params object[] pairs)
        {
            var xml = new StringBuilder();
            for (int i = 0; i < pairs.Length; i += 2)
                xml.Append(Node((string)pairs[i], pairs[i + 1]));
            return xml.ToString();
        }

        static string Node(string name, object value, bool escape = true)
        {
            string text = Convert.ToString(value, CultureInfo.InvariantCulture);
            return "<" + name + ">" + (escape ? SecurityElement.Escape(text) : text) + "</" + name + ">";
        }

        static string Html(string text) => WebUtility.HtmlEncode(text);

        static string Get(Dictionary<string, string> p, string key) => p.TryGetValue(key, out string value) ? value : "";

        static IEnumerable<string> List(string commaSeparated) => commaSeparated.Split(',').Select(c => c.Trim()).Where(c => c != "");

        static bool Same(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

        static long Now() => (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;

        static long Millis(string date) => (long)(DateTime.ParseExact(date, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal) - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;

        static Dictionary<string, string> Query(string query)
        {
            var p = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string pair in query.Split('&').Where(x => x != ""))
            {
                int i = pair.IndexOf('=');
                p[WebUtility.UrlDecode(i < 0 ? pair : pair.Substring(0, i))] = i < 0 ? "" : WebUtility.UrlDecode(pair.Substring(i + 1));
            }
            return p;
        }
    }
}
