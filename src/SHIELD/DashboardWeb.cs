/*
 * Runs the student dashboard window. It works out the service endpoints, loads the signed-in
 * profile, and lets the user drill down from courses to topics to video lectures and study
 * documents fetched from the web API. Opening a course first runs the licensing chain
 * CheckActivation, CheckActivationCode, GenerateActivationCode or GenerateLicense, then
 * CheckToken. That chain leaves the course key in existKey and the latest server replies in
 * tokenVerificationDic and checkActivationDic, which the caller uses for error text. Videos go to
 * fnPrepareForVideoStream, which opens an HLS player and posts progress on a three-minute timer.
 * Documents go through DownloadFile and then either open directly or are decrypted by a
 * BackgroundWorker, whose result doneDecryptingFile hands to a reader chosen by currentFileType.
 * Shared fields such as topicData, lectures, courseId, popup and pb mean the course and topic
 * handlers must run before a lecture or document is opened.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using PELRARA;
using SHIELD.Model;
using SHIELD.Helpers;
using SHIELD.Controls;
using Newtonsoft.Json;
using System.Windows.Threading;
using System.Configuration;
using System.Windows.Input;
using System.Security.Cryptography;
using System.ComponentModel;
using zenmelor.decrypter;
using SHIELD;
using java.net;
using SHIELD.Properties;
using epub_reader;

namespace SHIELD
{
    /// <summary>
    /// Interaction logic for DashboardWeb.xaml
    /// </summary>
    public partial class DashboardWeb : Window
    {
        /// <summary>
        /// courses list
        /// </summary>
        public ObservableCollection<CoursesDetailsData> coursesDetailsList;

        /// <summary>
        /// loader
        /// </summary>
        private PELRARA.ProgressBar pb;

        /// <summary>
        /// topic list
        /// </summary>
        public ObservableCollection<TopicData> topicDataList;

        /// <summary>
        /// topic master
        /// </summary>
        private TopicDataMaster topics;

        /// <summary>
        /// course name
        /// </summary>
        public string courseName;

        /// <summary>
        /// course id
        /// </summary>
        private int courseId;

        /// <summary>
        /// user id
        /// </summary>
        private string UserID;

        /// <summary>
        /// popup
        /// </summary>
        private PopUp popup;

        /// <summary>
        /// profile
        /// </summary>
        private StudentProfile profile;

        /// <summary>
        /// worker
        /// </summary>
        private BackgroundWorker worker;

        /// <summary>
        /// utils
        /// </summary>
        private Utils utils;

        /// <summary>
        /// url
        /// </summary>
        private string url;

        /// <summary>
        /// TOpic data
        /// </summary>
        private TopicData topicData;

        /// <summary>
        /// license key
        /// </summary>
        private string existKey;

        /// <summary>
        /// base url
        /// </summary>
        private string baseUrl;

        /// <summary>
        /// decrypter
        /// </summary>
        DecryptAndPlay decryptAndPlay;

        /// <summary>
        /// TOken
        /// </summary>
        private string token;

        /// <summary>
        /// Client Code
        /// </summary>
        private string ClientCode;

        /// <summary>
        /// Package Name
        /// </summary>
        private string packageName;

        /// <summary>
        /// Admin
        /// </summary>
        private AdminData adminData;

        /// <summary>
        /// HLS Player URL
        /// </summary>
        private string hlsplayerUrl;

        /// <summary>
        /// max files allowed in trial package
        /// </summary>
        private int maxFilesAllowedInTrialPackage;

        /// <summary>
        /// Student id
        /// </summary>
        private string studentId;

        /// <summary>
        /// current file
        /// </summary>
        private int currentFileType;

        /// <summary>
        /// video url
        /// </summary>
        VideoObject video;

        /// <summary>
        /// progress timer
        /// </summary>
        DispatcherTimer timer;

        /// <summary>
        /// Scratch query over DB_Helper's media list. Each handler overwrites it and reads it at
        /// once with Count() or FirstOrDefault(), so its value only matters inside the handler that
        /// set it.
        /// </summary>
        IEnumerable<MediaRecord> videoRecords;

        /// <summary>
        /// Scratch query for document records, reassigned by the topic handler and by the reader
        /// Closed callbacks each time the study material list is rebuilt from local reading
        /// progress.
        /// </summary>
        IEnumerable<MediaRecord> pdfRecords;

        /// <summary>
        /// Last lecture reply loaded by topicList_MouseDoubleClick. The reader Closed callbacks and
        /// the player Closed callback rebuild their lists from it, so they rely on a topic having
        /// been opened first.
        /// </summary>
        LectureList lectures;

        /// <summary>
        /// GetBaseAPI endpoint built in the constructor. The "string" entry of its reply becomes
        /// baseUrl, the prefix that every API path looked up through getMethodUrl is appended to.
        /// </summary>
        private string ServiceUrl;
        /// <summary>
        /// GetMethod endpoint. Callers append "?key=Name" and read the "string" entry of the
        /// returned dictionary. This is how API paths, the token, the player URL and the trial
        /// limit are fetched by name, and handlers repeat the lookup on each use instead of caching
        /// paths.
        /// </summary>
        private string getMethodUrl;
        /// <summary>
        /// file_id text of the most recently opened document. It is passed to the readers and used
        /// by getFileReadingStatus to decide whether a new progress record is needed.
        /// </summary>
        private string pdfName;
        /// <summary>
        /// Reading status returned for pdfName. A completedDuration of zero is taken to mean no
        /// progress is recorded yet, which triggers inserting a fresh media record.
        /// </summary>
        private MediaRecord mr;
        /// <summary>
        /// Field initializers run before the constructor body, so this is already loaded when the
        /// constructor picks the service host. CheckLogin reads it again from the database.
        /// </summary>
        ServerSettings settings = DB_Helper.getInstance().getServerSettings();
        /// <summary>
        /// Refreshed from the database when a data sync completes.
        /// </summary>
        private bool IsDeviceEnabled;
        /// <summary>
        /// Set while a progress popup from the update flow is showing. The download progress and
        /// completion handlers touch popup only while it is true.
        /// </summary>
        private bool isPopUpActive;
        /// <summary>
        /// Set once an update download finishes, whether it succeeded or failed.
        /// </summary>
        private bool enableCloseWindow;
        /// <summary>
        /// WinForms timer created by initialize. It ticks on the UI thread every minute and is
        /// disposed in Window_Closing unless the close is cancelled.
        /// </summary>
        private System.Windows.Forms.Timer RefreshTimer;

        /// <summary>
        /// Null until the first encrypted document is opened. While it is busy, further document
        /// double-clicks return without starting another decryption.
        /// </summary>
        private BackgroundWorker bgWorker_For_DocumentLoad = null;

        /// <summary>
        /// Absolute paths of decrypted files handed to readers, appended in doneDecryptingFile as
        /// each decryption succeeds.
        /// </summary>
        List<string> decrptedFilePathsList = new List<string>();

        /// <summary>
        /// Latest reply from CheckActivationCode, GenerateLicense or CheckToken, with the keys as
        /// the service sent them ("Status", "Message", "ActivationCode", "status", "securityKey").
        /// The course handler reads "Message" after a failed activation to choose which text to
        /// show. It starts empty, so reading a key before any reply throws KeyNotFoundException.
        /// </summary>
        Dictionary<string, string> tokenVerificationDic = new Dictionary<string, string>();
        /// <summary>
        /// Reply from ValidateTokenAndActivationCodeforCourse, keyed with lowercase "status" and
        /// "message". CheckActivation reads it to decide success, and the course handler shows its
        /// message when token verification itself reported SUCCESS.
        /// </summary>
        Dictionary<string, string> checkActivationDic = new Dictionary<string, string>();

        /// <summary>
        /// Static so the password captured during logout, read just before the profile row is
        /// deleted, stays readable after this window closes.
        /// </summary>
        public static string studentOldPassword = "";
        /// <summary>
        /// Set only when logout goes ahead, so Window_Closing skips its confirmation prompt and the
        /// time-spent upload.
        /// </summary>
        private bool logut = false;
        /// <summary>
        /// Set by Troubleshoot_Click so the shutdown it triggers passes through Window_Closing
        /// without the confirmation prompt.
        /// </summary>
        private bool restart = false;
        /// <summary>
        /// "0" means no bitrate is chosen, and the lecture handler refuses to play. The constructor
        /// sets it to "4" once the courses are loaded.
        /// </summary>
        private string bitRateId = "0";
        /// <summary>
        /// Holds the UI thread, captured by Troubleshoot_Click just before it requests shutdown.
        /// </summary>
        Thread currentThread;
        private Color color = (Color)System.Windows.Media.ColorConverter.ConvertFromString("#6297cb");
        /// <summary>
        /// When false, worker_CHeckWindowsAppversionComplete hides the "no update available"
        /// message for one check. Its finally block sets it back to true, so only the silent
        /// startup check started by initialize is affected.
        /// </summary>
        bool enableAppUpdateNotAviableDialog = true;
        /// <summary>
        /// Builds the dashboard for userId with blocking web calls on the UI thread, so the window
        /// appears only after every lookup returns, and an exception from any of them leaves the
        /// constructor. CheckLogin then starts an asynchronous profile check, GetCourseDetails
        /// fills the course list, and initialize starts the silent update check and the refresh
        /// timer.
        /// </summary>
        public DashboardWeb(string userId)
        {
            InitializeComponent();

            // Falls back to the IPAddress and Port entries in App2.config when the stored server
            // settings have an empty or null IP or a port of 0. Either way both endpoints point at
            // the same Service.asmx host.
            if (settings.getIP() == "" || settings.getIP() == null || settings.getPort() == 0)
            {
                ServiceUrl = "http://" + AppSettings.GetValueForKey("App2.config", "IPAddress") + ":" + AppSettings.GetValueForKey("App2.config", "Port") + "/Service.asmx/" + "GetBaseAPI";
                getMethodUrl = "http://" + AppSettings.GetValueForKey("App2.config", "IPAddress") + ":" + AppSettings.GetValueForKey("App2.config", "Port") + "/Service.asmx/" + "GetMethod";
            }
            else
            {
                ServiceUrl = "http://" + settings.getIP() + ":" + settings.getPort() + "/Service.asmx/" + "GetBaseAPI";
                getMethodUrl = "http://" + settings.getIP() + ":" + settings.getPort() + "/Service.asmx/" + "GetMethod";
            }


            UserID = userId;
            // These lookups must come after the endpoints are built. baseUrl is needed by every
            // later API call, including the GetCredentials post a few lines below.
            baseUrl = Utils.callWebService(ServiceUrl)["string"];
            token = Utils.callWebService(getMethodUrl + "?key=Token")["string"];
            hlsplayerUrl = Utils.callWebService(getMethodUrl + "?key=HLSPlayerUrl")["string"];
            // Convert.ToInt32 returns 0 for a null string and throws on non-numeric text. With a
            // limit of 0, CheckTrialCourseMediaPlaybackAllowed refuses every new trial video,
            // because any record count is at least 0.
            maxFilesAllowedInTrialPackage = Convert.ToInt32(Utils.callWebService(getMethodUrl + "?key=MaxFilesAllowedInTrialPackage")["string"]);
            packageName = Utils.callWebService(getMethodUrl + "?key=PackageName")["string"];
            // Even the credentials path is fetched by key, then posted with an empty body. The
            // returned username and password are kept in adminData for GenerateLicense.
            adminData = JsonConvert.DeserializeObject<Admin>(WebApiCall.Post(baseUrl + Utils.callWebService(getMethodUrl + "?key=GetCredentials")["string"], "", "", "POST")).data;
            ClientCode = Utils.callWebService(getMethodUrl + "?key=ClientCode")["string"];

            string apkVersion = AppSettings.GetValueForKey("App2.config", "AppVersion");
            string apkSubVersion = AppSettings.GetValueForKey("App2.config", "AppSubVersion");
            Utils.LogFile("AppVersion + Subversion", apkVersion, apkSubVersion);

            Utils.LogFile("Port & ClientID", settings.getPort().ToString(), ClientCode);
            // Cleared so that a normal close of this window asks for confirmation and uploads time
            // spent.
            logut = false;
            CheckLogin();
            GetCourseDetails();
            // Set after the course list loads. Until then the field holds "0", which the lecture
            // handler treats as no bitrate selected.
            bitRateId = "4";
            Show();
            // 60 * 1000 milliseconds is one minute, the tick interval of the lecture server-time
            // refresh.
            initialize(60 * 1000);
        }
        /// <summary>
        /// Get Courses
        /// </summary>
        public void GetCourseDetails()
        {
            try
            {
                // When offline, only a warning is shown and the previously bound course list stays
                // on screen.
                if (Utils.CheckNetworkConnectivity(false))
                {
                    coursesDetailsList = new ObservableCollection<CoursesDetailsData>();
                    // A fresh collection is created before the call. If the reply has status
                    // false, the new empty collection is never bound, so the list already on
                    // screen is kept.
                    CoursesDetailsList courses = JsonConvert.DeserializeObject<CoursesDetailsList>(WebApiCall.Post(baseUrl + Utils.callWebService(getMethodUrl + "?key=GetCoursesWithLiveDetails")["string"] + "?user_id=" + UserID, "", "", "POST"));
                    if (!courses.status)
                    {
                        MessageBox.Show("No Courses Available");
                    }
                    else
                    {
                        // Only courses whose course_type is "VOD" are listed. Any other type is
                        // dropped from the collection.
                        foreach (CoursesDetailsData course in courses.data.Where(n => n.course_type == "VOD"))
                        {
                            // Counts this course's local video records treated as finished.
                            // !(completedDuration / 60 < totalDuration) means completedDuration /
                            // 60 >= totalDuration, using integer division with seconds against
                            // minutes. Example: totalDuration 45 and completedDuration 2700 gives
                            // 45, which counts. 2699 gives 44, which does not.
                            videoRecords = DB_Helper.getInstance().Get_media().Where(n => (n.courseName == course.course_id.ToString()) && (n.type == "video") && !(n.completedDuration / 60 < n.totalDuration));
                            course.video_done = videoRecords.Count();
                            coursesDetailsList.Add(course);
                        }
                        // Rebinding on every call is what lets the reload menu refresh the counts
                        // shown for each course.
                        courseList.ItemsSource = coursesDetailsList;
                    }
                }
                else
                {
                    MessageBox.Show("No Internet Connectivity. Check your Network.", "No Network", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.ToString(), "GetCourseDetails", "");
            }
        }

        /// <summary>
        /// LIst (Courses) DOuble Click EVent
        /// </summary>
        /// <param name="sender">Param 0</param>
        /// <param name="e">Param 1</param>
        private void courseList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A device flagged as disabled exits the app before any network or licence work is
            // attempted.
            if (!Utils.IsDeviceEnabled_gbl)
            {
                Utils.ExitApp(true);
                return;
            }

            try
            {
                if (Utils.CheckNetworkConnectivity(false))
                {
                    CoursesDetailsData data = courseList.SelectedItem as CoursesDetailsData;

                    // CheckActivation also stores the course key in existKey. Later media records
                    // and the player's "ac" parameter depend on that side effect.
                    if (CheckActivation(data))
                    {
                        switch (data.purchase_status)
                        {
                            // Only the "freetrial" status shows a notice. Every other purchase
                            // status proceeds silently to load the topics.
                            case "freetrial":
                                string msg = string.Format("This is free trial course with validity of 2 weeks and you are allowed to watch maximum {0} lecture videos. ", maxFilesAllowedInTrialPackage);
                                MessageBox.Show(msg, "Info", MessageBoxButton.OK, MessageBoxImage.Information);
                                break;
                        }
                        courseName = data.course_name;
                        courseId = data.course_id;
                        // The progress bar is owned by the dashboard and is closed on both the
                        // no-topics and the success branches.
                        pb = new PELRARA.ProgressBar();
                        pb.Owner = this;
                        pb.pbText.Content = "Fetching Topic List from Server ...";
                        pb.Show();
                        topicDataList = new ObservableCollection<TopicData>();
                        topics = JsonConvert.DeserializeObject<TopicDataMaster>(WebApiCall.Post(baseUrl + Utils.callWebService(getMethodUrl + "?key=GetTopicsWithLiveDetails")["string"] + "?user_id=" + UserID + "&course_id=" + data.course_id.ToString(), "", "", "POST"));
                        // A null data block means no topics. The course view stays visible and
                        // only a message is shown.
                        if (topics.data == null)
                        {
                            pb.Close();
                            MessageBox.Show("No Topics Found", "Error", MessageBoxButton.OK);
                        }
                        else
                        {
                            foreach (TopicData topic in topics.data.topic_data)
                            {
                                // Counts documents read to the end: completedDuration equal to
                                // totalDuration. Example: 12 of 12 pages counts, and 11 of 12 does
                                // not.
                                pdfRecords = DB_Helper.getInstance().Get_media().Where(n => n.courseName == (data.course_id.ToString()) && n.topicId == (topic.topic_id.ToString()) && n.type == "pdf" && (n.completedDuration == n.totalDuration));
                                videoRecords = DB_Helper.getInstance().Get_media().Where(n => n.courseName == (data.course_id.ToString()) && n.topicId == (topic.topic_id.ToString()) && n.type == "video" && (n.completedDuration >= 1));
                                // The trial marker appears only on trial courses where the server
                                // reports at least one watched video in the topic.
                                if (data.purchase_status == "freetrial" && topic.seen_topic_video > 0)
                                {
                                    topic.IsTrialVisible = Visibility.Visible;
                                }
                                // The lecture count comes from the server's seen_topic_video
                                // value, not from local records. The document count comes from the
                                // local query above.
                                topic.done_lecture = topic.seen_topic_video;
                                topic.done_pdf = pdfRecords.Count();
                                topic.course_id = data.course_id;
                                topicDataList.Add(topic);
                            }

                            // Switches from the course view to the topic view. The course name
                            // goes on the breadcrumb button, padded with two spaces on each side.
                            topicList.ItemsSource = topicDataList;
                            courseList.Visibility = Visibility.Hidden;
                            courseLable.Visibility = Visibility.Hidden;
                            topicLable.Visibility = Visibility.Visible;
                            topicList.Visibility = Visibility.Visible;
                            markOne.Visibility = Visibility.Visible;
                            courseNavButton.Visibility = Visibility.Visible;
                            courseNavButton.Content = "  " + data.course_name + "  ";
                            pb.Close();
                        }

                    }
                    else
                    {
                        // If token verification did not report SUCCESS, its message explains the
                        // failure. Otherwise verification passed and the validation reply holds
                        // the reason. In both cases the other dictionary's message is logged.
                        if (tokenVerificationDic["Message"] != "SUCCESS")
                        {
                            MessageBox.Show(tokenVerificationDic["Message"], "Error", MessageBoxButton.OK);
                            Utils.LogFile(checkActivationDic["message"], "GetTopicList", "checkActivationDic Response in Course Activation");
                        }
                        else
                        {
                            MessageBox.Show(checkActivationDic["message"], "Error", MessageBoxButton.OK);
                            Utils.LogFile(tokenVerificationDic["Message"], "GetTopicList", "tokenVerificationDic Response in Course Activation");
                        }
                    }
                }
                else
                {
                    MessageBox.Show("No Internet Connectivity. Check your Network.", "No Network", MessageBoxButton.OK, MessageBoxImage.Warning);
                }

            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.ToString(), "GetTopicList", "Error");
            }
        }

        /// <summary>
        /// Handle Home Button
        /// </summary>
        /// <param name="sender">params 0</param>
        /// <param name="e">params 1</param>
        private void HomeButton_Click(object sender, RoutedEventArgs e)
        {
            // Returns to the course level by showing the course panels and hiding all topic and
            // lecture panels. It does not reload anything from the server.
            courseList.Visibility = Visibility.Visible;
            courseLable.Visibility = Visibility.Visible;
            topicList.Visibility = Visibility.Hidden;
            topicLable.Visibility = Visibility.Hidden;
            markOne.Visibility = Visibility.Hidden;
            courseNavButton.Visibility = Visibility.Hidden;
            lectureList.Visibility = Visibility.Hidden;
            docList.Visibility = Visibility.Hidden;
            videoLable.Visibility = Visibility.Hidden;
            docLable.Visibility = Visibility.Hidden;
            markTwo.Visibility = Visibility.Hidden;
            topicNavButton.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Double click on the Topic from  the Left List
        /// </summary>
        /// <param name="sender">params 0</param>
        /// <param name="e">params 1</param>
        private void topicList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (Utils.CheckNetworkConnectivity(false))
            {
                List<VideosList> vclist = new List<VideosList>();
                List<DocList> doclist = new List<DocList>();
                topicData = topicList.SelectedItem as TopicData;

                // A double-click that selects nothing returns before any progress bar or network
                // call is made.
                if (topicData == null) return;
                // The URL is built outside the try block, so a failed path lookup here is not
                // caught by this handler's catch.
                string url = baseUrl + Utils.callWebService(getMethodUrl + "?key=GetLecturesWithLiveDetails")["string"] + "?user_id=" + UserID + "&course_id=" + topicData.course_id.ToString() + "&topic_id=" + topicData.topic_id.ToString();
                try
                {
                    pb = new PELRARA.ProgressBar();
                    pb.Owner = this;
                    pb.pbText.Content = "Fetching Videos & Study Materials from Server ...";
                    pb.Show();
                    lectures = JsonConvert.DeserializeObject<LectureList>(WebApiCall.Post(url, "", "", "POST"));
                    // With status false, the progress bar is closed and the topic view stays as it
                    // is.
                    if (!lectures.status)
                    {
                        pb.Close();
                        MessageBox.Show("No Lectures Found", "Error", MessageBoxButton.OK);
                        return;
                    }
                    // Server time is fetched once and given to every lecture, so all items are
                    // judged against the same instant. RefreshTimer_Tick updates it later.
                    DateTime serverDatetime = WebApiCall.GetServerTime();
                    foreach (VideosList videoItem in lectures.data.videos_list)
                    {
                        videoItem.Initailize();
                        // FirstOrDefault returns null for an empty video_details list. The member
                        // access then throws, and the catch closes the progress bar and logs the
                        // URL.
                        videoItem.done_video = videoItem.video_details.FirstOrDefault().user_play_time.ToString();
                        videoItem.playpercent = videoItem.video_details.FirstOrDefault().user_play_percentage;
                        videoItem.DtServerTime = serverDatetime;
                        // Example: done_video "0" leaves the marker hidden. "125" shows it, but
                        // only if the topic itself carries the trial marker.
                        if (int.Parse(videoItem.done_video) > 0)
                        {
                            if (topicData.IsTrialVisible == Visibility.Visible)
                                videoItem.IsTrialVisible = Visibility.Visible;
                        }
                        vclist.Add(videoItem);
                    }

                    foreach (DocList pdf in lectures.data.doc_list)
                    {
                        // Local progress is matched by file_id, which is stored in
                        // MediaRecord.filePath for documents. The first match supplies done and
                        // total pages.
                        pdfRecords = DB_Helper.getInstance().Get_media().Where(n => n.courseName == topicData.course_id.ToString() && n.topicId == topicData.topic_id.ToString() && n.type == "pdf" && n.filePath == (pdf.file_id.ToString()));
                        if (pdfRecords.Count() > 0)
                        {
                            pdf.done_pages = pdfRecords.FirstOrDefault().completedDuration.ToString();
                            pdf.total_pages = pdfRecords.FirstOrDefault().totalDuration.ToString();
                        }
                        else
                            pdf.total_pages = "Open PDF to get";
                        doclist.Add(pdf);
                    }
                    // The headings use the topic's server-side counts, not the lengths of the
                    // lists just built.
                    videoLable.Content = string.Format("Video Lectures ({0})", topicData.lecture_count);
                    docLable.Content = string.Format("Study Material ({0})", topicData.pdf_count);
                    lectureList.ItemsSource = vclist;
                    docList.ItemsSource = doclist;
                    topicList.Visibility = Visibility.Hidden;
                    topicLable.Visibility = Visibility.Hidden;
                    lectureList.Visibility = Visibility.Visible;
                    docList.Visibility = Visibility.Visible;
                    videoLable.Visibility = Visibility.Visible;
                    docLable.Visibility = Visibility.Visible;
                    markTwo.Visibility = Visibility.Visible;
                    topicNavButton.Visibility = Visibility.Visible;
                    topicNavButton.Content = "  " + topicData.topic_name + "  ";
                    pb.Close();
                }
                catch (Exception ex)
                {
                    // Closes the progress bar, which was created at the top of the try, so a
                    // failed load does not leave it hanging over the window.
                    pb.Close();
                    Utils.LogFile(ex.ToString(), "GetVideo", url);
                }
            }
            else
            {
                MessageBox.Show("No Internet Connectivity. Check your Network.", "No Network", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Lecture List double click event
        /// </summary>
        /// <param name="sender">params 0</param>
        /// <param name="e">params 1</param>
        private void lectureList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {

            try
            {
                if (Utils.CheckNetworkConnectivity(false))
                {
                    MediaRecord mediaRecord = new MediaRecord();
                    VideosList lecture = new VideosList();
                    DocList doclt = new DocList();
                    // The course list is hidden at this level but keeps its selection. That
                    // selection supplies purchase_status for the video request and for the trial
                    // checks.
                    CoursesDetailsData cdd = courseList.SelectedItem as CoursesDetailsData;
                    lecture = lectureList.SelectedItem as VideosList;
                    // Both lists are read, and a selected lecture takes priority. This is why each
                    // branch clears its own selection before finishing.
                    doclt = docList.SelectedItem as DocList;

                    // Becomes true only for lectures carrying a live_url. It is passed on as the
                    // player's ChatWindowToBeActive flag.
                    bool IsLightAsVideoConference = false;
                    if (lecture != null)
                    {
                        // Refreshes DtServerTime on the lecture just before its live-state flags
                        // are read, so the checks below use the current server time.
                        lecture.DtServerTime = WebApiCall.GetServerTime();
                        // Checked in order: not activated, then scheduled to go live, then in the
                        // upload window after a live session, and only then playback.
                        if (!lecture.activation_flag)
                        {
                            MessageBox.Show("Lecture is not yet activated", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                        }
                        else if (lecture.bWillBeLive) //LIVE - 1 Ready for Live Stream
                        {
                            string strAlert = "This lecture will be live from " + lecture.lbl2 + " ";
                            MessageBox.Show(strAlert, "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                        }
                        else if (lecture.bIsUploadInProcess) // LIVE - 2 Not Ready but Live Video was already Live
                        {
                            string strAlert = "This lecture was live for " + lecture.dtStart.ToString("hh:mm:ss tt") + " to " + lecture.dtEnd.ToString("hh:mm:ss tt") + "\nIt'll be available again in 30 minutes";
                            MessageBox.Show(strAlert, "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                        }
                        else  // LIVE - 3 VOD Played Live - 4 VOD played After live 
                        {

                            // Refuses playback when no bitrate is set. The constructor sets "4",
                            // so this passes once start-up has finished.
                            if (bitRateId != "0")
                            {
                                // For a live lecture the video object is built locally, with no
                                // server call. The duration is whole minutes between dtStart and
                                // dtEnd, truncated. Example: 90 minutes 40 seconds apart gives 90.
                                if (!string.IsNullOrEmpty(lecture.live_url))
                                {
                                    video = new VideoObject()
                                    {
                                        status = true,
                                        data = new VideoData
                                        {
                                            video_url = !string.IsNullOrEmpty(lecture.live_url) ? lecture.live_url : ""
                                            ,
                                            video_info = new VideoInfo()
                                            {
                                                duration = (int)((lecture.dtEnd - lecture.dtStart).TotalMinutes)
                                                , video_name = lecture.video_name
                                                , lecture_id = lecture.lecture_id
                                                , cdn_url = !string.IsNullOrEmpty(lecture.live_url) ? lecture.live_url : ""
                                            }
                                        }
                                    };
                                    IsLightAsVideoConference = true;
                                }
                                else
                                    video = JsonConvert.DeserializeObject<VideoObject>(WebApiCall.Post(baseUrl + Utils.callWebService(getMethodUrl + "?key=GetVideo")["string"] + "?&video_id=" + lecture.video_details.FirstOrDefault().video_id.ToString() + "&user_id=" + UserID + "&topic_id=" + topicData.topic_id.ToString() + "&course_type=" + cdd.purchase_status, "", "", "POST"));
                            }
                            else
                            {
                                MessageBox.Show("Please Select Bitrate", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                                return;
                            }

                            // A null reply or status false ends here. Trial courses get the
                            // trial-limit text, and other courses a not-found text.
                            if (video != null && video.status)
                            {

                                // Both checks are plain substring tests anywhere in the URL. A URL
                                // containing "http" and "m3u8" passes regardless of position.
                                if (video.data.video_url.Contains("http") && video.data.video_url.Contains("m3u8"))
                                {
                                    // An existing local record is found by video name, course id,
                                    // topic id and type "video". Its presence decides whether the
                                    // trial limit applies.
                                    MediaRecord existingRecord = DB_Helper.getInstance().getMediaRecord(video.data.video_info.video_name, courseId.ToString(), topicData.topic_id.ToString(), "video");

                                    if (existingRecord == null)
                                    {

                                        // The trial limit is checked only when creating a new
                                        // record, so videos already recorded can be replayed.
                                        // Example: with a limit of 3 and three records, a fourth
                                        // new video is refused, but any of the three still plays.
                                        if (CheckTrialCourseMediaPlaybackAllowed())
                                        {
                                            //Insert Media Record to DB
                                            mediaRecord.courseName = courseId.ToString();
                                            mediaRecord.filePath = video.data.video_info.video_name;
                                            mediaRecord.key = existKey;
                                            mediaRecord.token = token;
                                            mediaRecord.type = "video";
                                            // totalDuration is in minutes, as the server and the
                                            // live branch supply it. completedDuration is in
                                            // seconds from user_play_time. The player timer relies
                                            // on this split.
                                            mediaRecord.totalDuration = video.data.video_info.duration;
                                            mediaRecord.completedDuration = lecture.video_details.FirstOrDefault().user_play_time;
                                            mediaRecord.topicId = topicData.topic_id.ToString();
                                            DB_Helper.getInstance().addMediaItemToDB(mediaRecord);

                                            fnPrepareForVideoStream(video.data.video_url, "online", mediaRecord, cdd, lecture, IsLightAsVideoConference);

                                        }
                                        else
                                        {
                                            string message = string.Format("Only {0} lectures are allowed in Trial license", maxFilesAllowedInTrialPackage);

                                            MessageBox.Show(message, "Error", MessageBoxButton.OK, MessageBoxImage.Stop);
                                        }
                                    }
                                    else
                                    {
                                        // The existing record gets the current course key. Its
                                        // progress is raised to the server's play time when the
                                        // server is ahead and is never lowered.
                                        existingRecord.key = existKey;
                                        if (existingRecord.completedDuration < lecture.video_details.FirstOrDefault().user_play_time)
                                            existingRecord.completedDuration = lecture.video_details.FirstOrDefault().user_play_time;

                                        fnPrepareForVideoStream(video.data.video_url, "online", existingRecord, cdd, lecture, IsLightAsVideoConference);
                                    }
                                }
                                else
                                {
                                    MessageBox.Show("Invalid video Url.", "Error", MessageBoxButton.OK, MessageBoxImage.Stop);
                                }
                            }
                            else
                            {
                                if (cdd.purchase_status == "freetrial")
                                    MessageBox.Show("You have exceed the allowed free trial limit", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                                else
                                    MessageBox.Show("Video Information not found", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                            }

                        }
                        // Clearing the selection matters because a still-selected lecture would
                        // take priority over a later document double-click. The return skips the
                        // document branch.
                        lectureList.SelectedItem = null;
                        return;
                    }
                    if (doclt != null)
                    {
                        // Only one decryption runs at a time. Clicks while it is busy are dropped
                        // without a message.
                        if (bgWorker_For_DocumentLoad != null && bgWorker_For_DocumentLoad.IsBusy)
                            return;

                        // ".epd" sets FileTypes.pdf, the decrypt path opened later by
                        // doneDecryptingFile. ".pdf" sets cpdf and opens directly. Any other
                        // ending is logged and currentFileType keeps its previous value. A path
                        // shorter than four characters makes Substring throw, which the outer
                        // catch logs.
                        if (doclt.cdn_path.Substring(doclt.cdn_path.Length - 4, 4) == ".epd")
                        {
                            currentFileType = FileTypes.pdf;
                        }
                        else if (doclt.cdn_path.Substring(doclt.cdn_path.Length - 4, 4) == ".pdf")
                        {
                            currentFileType = FileTypes.cpdf;
                        }
                        else
                        {
                            Utils.LogFile(doclt.cdn_path.Substring(doclt.cdn_path.Length - 4, 4), "PlayMedia", "");
                        }

                        pdfName = doclt.file_id.ToString();
                        // get PDF
                        string PDFFilePath = DownloadFile(doclt.cdn_path, doclt.file_name);

                        if (currentFileType == FileTypes.cpdf)
                        {
                            mediaRecord.type = "cpdf";
                            // The plain PDF opens modally while the dashboard is hidden.
                            // ShowDialog blocks, so the record code after this branch runs only
                            // after the reader closes.
                            PELRARA.MainForm mainForm = new PELRARA.MainForm(PDFFilePath, false, pdfName);

                            mainForm.fullName = PDFFilePath;
                            // On close, the document list is rebuilt from local progress so the
                            // page counts just recorded by the reader appear, and the dashboard is
                            // shown again.
                            mainForm.Closed += new EventHandler((object a, EventArgs b) =>
                            {
                                try
                                {
                                    List<DocList> doclist1 = new List<DocList>();
                                    foreach (DocList pdf in lectures.data.doc_list)
                                    {
                                        pdfRecords = DB_Helper.getInstance().Get_media().Where(n => n.courseName == topicData.course_id.ToString() && n.topicId == topicData.topic_id.ToString() && n.type == "pdf" && n.filePath == (pdf.file_id.ToString()));
                                        if (pdfRecords.Count() > 0)
                                        {
                                            pdf.done_pages = pdfRecords.FirstOrDefault().completedDuration.ToString();
                                            pdf.total_pages = pdfRecords.FirstOrDefault().totalDuration.ToString();
                                        }
                                        else
                                            pdf.total_pages = "Open PDF to get";
                                        doclist1.Add(pdf);
                                    }

                                    docList.ItemsSource = doclist1;
                                    this.Show();

                                }
                                catch (Exception)
                                {
                                }


                            });
                            this.Hide();
                            mainForm.ShowDialog();
                        }
                        else
                        {
                            // A new worker is created for each document. Its DoWork receives the
                            // downloaded path as e.Argument, and its completion handler opens the
                            // matching reader.
                            bgWorker_For_DocumentLoad = new BackgroundWorker();
                            bgWorker_For_DocumentLoad.WorkerReportsProgress = true;
                            bgWorker_For_DocumentLoad.WorkerSupportsCancellation = true;
                            decryptAndPlay = new DecryptAndPlay(PDFFilePath);
                            // decrypt and Play
                            bgWorker_For_DocumentLoad.DoWork += new DoWorkEventHandler(startDecryptingFile);
                            bgWorker_For_DocumentLoad.RunWorkerCompleted += new RunWorkerCompletedEventHandler(doneDecryptingFile);
                            //passing file path as argument
                            bgWorker_For_DocumentLoad.RunWorkerAsync(PDFFilePath);
                            mediaRecord.type = "pdf";
                        }


                        // Document records start with zero totals. The readers fill in pages,
                        // which the list refresh then shows as done and total pages.
                        mediaRecord.filePath = doclt.file_id.ToString();
                        mediaRecord.courseName = courseId.ToString();
                        mediaRecord.key = existKey;
                        mediaRecord.token = token;
                        mediaRecord.totalDuration = 0;
                        mediaRecord.completedDuration = 0;
                        mediaRecord.topicId = topicData.topic_id.ToString();
                        // A record is inserted only when getFileReadingStatus reports zero
                        // progress for this file. A null reply throws here and is logged by the
                        // outer catch.
                        mr = DB_Helper.getInstance().getFileReadingStatus(pdfName);
                        if (mr.completedDuration == 0)
                            DB_Helper.getInstance().addMediaItemToDB(mediaRecord);
                        // Cleared for the same reason as the lecture selection, so the next
                        // double-click is not read as this document.
                        docList.SelectedItem = null;
                    }
                }
                else
                {
                    MessageBox.Show("No Internet Connectivity. Check your Network.", "No Network", MessageBoxButton.OK, MessageBoxImage.Warning);
                }


            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.ToString(), "PlayMedia", "");
            }
        }

        /// <summary>
        /// Only "freetrial" courses are limited. They are allowed while this course's local media
        /// record count is below maxFilesAllowedInTrialPackage, and every other purchase status
        /// returns true. A missing course selection makes cd null and throws.
        /// </summary>
        private bool CheckTrialCourseMediaPlaybackAllowed()
        {
            CoursesDetailsData cd = courseList.SelectedItem as CoursesDetailsData;
            switch (cd.purchase_status)
            {
                case "freetrial":
                    int numMediaRecords = DB_Helper.getInstance().CountMediaRecordsForACourse(courseId.ToString());
                    if (numMediaRecords >= maxFilesAllowedInTrialPackage)
                    {
                        return false;
                    }
                    break;

            }
            return true;
        }
        /// <summary>
        /// Handle Course Nav Button
        /// </summary>
        /// <param name="sender">params 0</param>
        /// <param name="e">params 1</param>
        private void courseNavButton_Click(object sender, RoutedEventArgs e)
        {
            // Steps back from the lecture level to the topic level. The topic list is not fetched
            // again.
            lectureList.Visibility = Visibility.Hidden;
            docList.Visibility = Visibility.Hidden;
            videoLable.Visibility = Visibility.Hidden;
            docLable.Visibility = Visibility.Hidden;
            markTwo.Visibility = Visibility.Hidden;
            topicNavButton.Visibility = Visibility.Hidden;
            topicList.Visibility = Visibility.Visible;
            topicLable.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Handle Relaod menu
        /// </summary>
        /// <param name="sender">params 0</param>
        /// <param name="e">params 1</param>
        private void miRelaodCourse_Click(object sender, RoutedEventArgs e)
        {
            // Re-fetches all courses and their completed-video counts.
            GetCourseDetails();
        }

        /// <summary>
        /// Handle Logout Menu
        /// </summary>
        /// <param name="sender">params 0</param>
        /// <param name="e">params 1</param>
        private void Logout_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // GuestMode is trimmed and lower-cased. A value of "1" adds the auto-login note to
                // the prompt and sets the forced-login flag after logout.
                string GuestMode = AppSettings.GetValueForKey("App2.config", "GuestMode").Trim().ToLower();

                MessageBoxResult mssg = MessageBox.Show("You are about to logout from the App. \nIf you have imported packages already, \nstill you are going to access them once you login again. "
                    + ((GuestMode == "1" ? "\n\nNote : As Auto login is enabled, please try to login to the app without app restart." : ""))
                    + "\n\nClick 'Yes' to continue..", "Are you sure to logout from the App ?"
                    , MessageBoxButton.YesNo, MessageBoxImage.Warning);
                if (MessageBoxResult.Yes != mssg)
                    return;

                // Captured into the static field before the profile is deleted, because the lookup
                // needs the profile row to still exist.
                studentOldPassword = DB_Helper.getInstance().getStudentLoginPassword(UserID);


                // Competition ranks are cleared and the login window is created only when the
                // profile delete succeeds. Otherwise the user stays logged in with an error
                // message.
                if (DB_Helper.getInstance().deleteStudentProfile())
                {
                    DB_Helper.getInstance().delete_CurrentUser_COMPETITION_RANKS();
                    if (GuestMode == "1")
                        Application.Current.Resources["App_Flag_FORCED_LOGIN"] = true;

                    new Login();
                    // logut is set before Close, so Window_Closing sees it and skips the
                    // confirmation prompt and the time upload.
                    logut = true;
                    this.Close();
                }
                else
                {
                    MessageBox.Show("Can't logout from the App, some internal app error occurred while processing your request.", "Logout failed!", MessageBoxButton.OK, MessageBoxImage.Error);
                }

            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString(), "");
            }
        }

        /// <summary>
        /// Imports Data
        /// </summary>
        /// <param name="sender">params 0</param>
        /// <param name="e">params 1</param>
        private void SyncData_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A disabled device triggers ExitApp, and the code then continues to build the
                // sync popup.
                if (!Utils.IsDeviceEnabled_gbl)
                    Utils.ExitApp(true);
                popup = new PopUp();
                popup.ProgressLable.Text = "Syncing data..";
                popup.BtnClose.Visibility = Visibility.Visible;
                // The close button nulls popup so the completion handler does not try to close it
                // a second time.
                popup.BtnClose.Click += new RoutedEventHandler((object a, RoutedEventArgs b) =>
                {
                    popup.Close();
                    popup = null;
                });
                popup.Show();
                BackgroundWorker worker = new BackgroundWorker();
                worker.WorkerReportsProgress = true;
                // Dispatcher.Invoke runs the whole sync body on the UI thread while the worker
                // thread waits. fnSyncData and the two BeginInvoke batches are queued on the
                // dispatcher and run afterwards in the order they were queued.
                worker.DoWork += new DoWorkEventHandler((object a, DoWorkEventArgs b) =>
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        fnSyncData();

                        Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            SyncData.GetServerMacAddressUpdateStatus();
                            SyncData.GetPlayerParameters(true);
                            SyncData.GetLiveStreamDetailsForPlayer(true);
                            SyncData.GetScreenCaptureApps(true, true);
                        }), null);

                        Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            SyncData.CheckStudentDeviceEnabled();
                            SyncData.CheckStudentLicenseEnabled();
                        }), null);



                    });

                });

                worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler((object a, RunWorkerCompletedEventArgs b) =>
                {
                    // The popup may already have been closed by its button, hence the null check
                    // before closing.
                    if (popup != null)
                        popup.Close();
                    popup = null;
                    MessageBox.Show("Data synced successfully.", "Sync data", MessageBoxButton.OK, MessageBoxImage.Information);
                    // Device status is read again after the sync, which may have fetched a new
                    // value from the server.
                    IsDeviceEnabled = DB_Helper.getInstance().IsDeviceEnabled();
                });
                worker.RunWorkerAsync();

            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString(), "");
            }
        }

        /// <summary>
        /// Configure Server Menu
        /// </summary>
        /// <param name="sender">params 0</param>
        /// <param name="e">params 1</param>
        private void miServerSettings_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ServerSettingsWindow serverSettingWindow = new ServerSettingsWindow();
                serverSettingWindow.Owner = this;
                // The settings window is modeless. The dashboard is hidden and shown again from
                // the window's Closed event.
                Hide();
                serverSettingWindow.Show();
                serverSettingWindow.Closed += new EventHandler((object a, EventArgs b) => {
                    Show();
                });
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString(), "");
            }
        }

        /// <summary>
        /// About Page
        /// </summary>
        /// <param name="sender">params 0</param>
        /// <param name="e">params 1</param>
        private void miAboutApp_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string AppDisplayName = AppSettings.GetValueForKey("App2.config", "ClientName");
                string AppVersion = AppSettings.GetValueForKey("App2.config", "AppVersion");
                string SupportMail = AppSettings.GetValueForKey("App2.config", "SupportMail");
                string MobileNo = AppSettings.GetValueForKey("App2.config", "MobileNo");
                string Timings = AppSettings.GetValueForKey("App2.config", "Timings");
                string PoweredBy = AppSettings.GetValueForKey("App2.config", "PoweredBy");
                // The server settings read here are not used to fill any label in the About
                // window.
                ServerSettings settings = DB_Helper.getInstance().getServerSettings();
                string serverIP = settings.getIP();
                About aboutWindow = new About();
                aboutWindow.lblClientName.Text = AppDisplayName;

                aboutWindow.lblcurrentVersion.Text = "v " + AppVersion;
                aboutWindow.lblnContactus.Text = ("Contact us:");
                aboutWindow.lblEmail.Text = ("Email: " + SupportMail);
                aboutWindow.lblMobile.Text = ("Mobile: " + MobileNo);
                aboutWindow.lblTimings.Text = Timings;
                aboutWindow.lblPoweredBy.Text = PoweredBy;
                aboutWindow.lblCopyright.Text = "© Copyright Example Labs " + DateTime.Now.Year.ToString();
                aboutWindow.Owner = this;
                aboutWindow.ShowDialog();

            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString(), "");
            }
        }

        /// <summary>
        /// Update Menu
        /// </summary>
        /// <param name="sender">params 0</param>
        /// <param name="e">params 1</param>
        private void miUpdateApp_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A disabled device triggers ExitApp before the version check is built.
                if (!Utils.IsDeviceEnabled_gbl)
                    Utils.ExitApp(true);
                string Appversion = AppSettings.GetValueForKey("App2.config", "AppVersion");
                string clientCode = ClientCode;
                string AllowOnlyCDPackages = AppSettings.GetValueForKey("App2.config", "AllowOnlyCDPackages");
                string GuestMode = AppSettings.GetValueForKey("App2.config", "GuestMode");
                string MacAddress = Utils.GetMACAddress(null);
                string BuildNumber = "Windows-Build";
                string ModelNumber = "Windows";
                // Convert.ToBoolean accepts only "true" or "false" in any letter case, and other
                // text throws into the catch. Example: guestmode 1 and AllowOnlyCDPackages "true"
                // gives "os=windows&guestmode=1&cd=1". That whole string is URL-encoded so its &
                // and = stay inside the QSParams value.
                string QSParams = "os=windows&guestmode=" + GuestMode + "&cd=" + (Convert.ToBoolean(AllowOnlyCDPackages) == true ? "1" : "0");

                string urlParameters = "BuildNumber=" + BuildNumber +
                 "&ModelNumber=" + ModelNumber +
                 "&MacAddress=" + MacAddress +
                 "&ApplicationVersion=" + Appversion +
                 "&ClientCode=" + clientCode +
                 "&QSParams=" + java.net.URLEncoder.encode(QSParams);

                Utils utils = new Utils();

                ServerSettings setting = DB_Helper.getInstance().getServerSettings();
                string url;
                // Without stored server settings the check stops with a prompt. The constructor's
                // own fallback to App2.config does not apply here.
                if (setting == null)
                {
                    MessageBox.Show("Please enter server details, before log-in.", "Server Configuration");
                    return;
                }
                else
                    url = "http://" + setting.getIP() + ":" + setting.getPort().ToString() + "/Service.asmx/" + Utils.WebServiceMethods.CHECK_WINDOWS_APP_VERSION + "?" + urlParameters;
                if (Utils.CheckNetworkConnectivity(true))
                {
                    pb = new PELRARA.ProgressBar();
                    pb.pbText.Content = "Checking for available updates.. Please wait..";
                    pb.Show();
                    isPopUpActive = true;
                    BackgroundWorker worker = new BackgroundWorker();
                    worker.WorkerReportsProgress = true;
                    // The shared callWebService instance method runs as DoWork with the URL as
                    // argument. Its dictionary result arrives in e.Result for
                    // worker_CHeckWindowsAppversionComplete.
                    worker.DoWork += new DoWorkEventHandler(utils.callWebService);
                    worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_CHeckWindowsAppversionComplete);
                    worker.RunWorkerAsync(url);
                }
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString(), "");
            }
        }

        /// <summary>
        /// Handles the version-check reply. A status of "true" offers to download the installer
        /// with a progress popup, and any other status shows the server's message unless the silent
        /// flag is set. The finally block always re-enables that message for later manual checks.
        /// </summary>
        private void worker_CHeckWindowsAppversionComplete(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                try
                {
                    Dictionary<string, string> result = (Dictionary<string, string>)e.Result;
                    // The checking progress bar is closed before the reply is inspected, so it
                    // also closes when the reply is null.
                    pb.Close();
                    isPopUpActive = false;
                    if (result != null)
                    {
                        if (result["status"].Equals("true"))
                        {
                            MessageBoxResult messageBoxResult = MessageBox.Show("There is an update available for this version. Do you want to download it now?", "Update Available", System.Windows.MessageBoxButton.YesNo);
                            if (messageBoxResult == MessageBoxResult.Yes)
                            {

                                // Any previous setup directory named in the app config is removed
                                // before the new installer is downloaded.
                                string SetupFilesDir = System.Configuration.ConfigurationManager.AppSettings.Get("SetupFile");

                                if (Directory.Exists(SetupFilesDir))
                                {
                                    RemoveDirectories(SetupFilesDir);
                                }

                                // The installer is saved in the user's Documents folder under the
                                // URL's file name. Example: a URL ending "/setup.msi" saves as
                                // Documents\setup.msi.
                                string filesavelocation = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                                Utils.Download download = new Utils.Download();
                                download.url = result["URL"];
                                string file = System.IO.Path.GetFileName(result["URL"]);
                                download.destination = filesavelocation + "\\" + file;
                                popup = new PopUp();
                                // The bar runs from 0 to 100 so ProgressPercentage can be assigned
                                // directly.
                                popup.prgTest.IsIndeterminate = false;
                                popup.prgTest.Minimum = 0;
                                popup.prgTest.Maximum = 100;
                                popup.ProgressSubLablel.HorizontalContentAlignment = HorizontalAlignment.Center;
                                popup.ProgressSubLablel.Content = "0%";
                                BrushConverter bc = new BrushConverter();
                                Brush brush = (Brush)bc.ConvertFromString("#8bddfb");
                                popup.prgTest.BorderBrush = brush;
                                popup.ProgressLable.Text = "Update is being downloaded, this may take few minutes.";
                                // A freshly created popup is not active, so it is shown owned by
                                // the dashboard, and the dashboard stays disabled until the
                                // download completes.
                                if (!popup.IsActive)
                                {
                                    popup.Owner = this;
                                    isPopUpActive = true;
                                    this.IsEnabled = false;
                                    popup.Show();
                                }
                                download.DownloadCompleted += new Action<object, System.ComponentModel.AsyncCompletedEventArgs>(Update_DownloadCompleted);
                                download.DownloadProgressChanged += new Action<object, System.Net.DownloadProgressChangedEventArgs>(Update_DownloadProgressChanged);
                                Utils.downloadFileAsync(download);
                            }
                        }
                        else
                        {
                            if (enableAppUpdateNotAviableDialog)
                            {
                                MessageBox.Show(result["message"], "App update", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Utils.LogFile(ex.Message, ex.ToString(), "");
                }
            }
            finally { enableAppUpdateNotAviableDialog = true; }
        }

        /// <summary>
        /// Shows the download percentage and a tooltip with the received and total sizes, converted
        /// to megabytes. Updates are skipped once the popup has been closed.
        /// </summary>
        private void Update_DownloadProgressChanged(object sender, System.Net.DownloadProgressChangedEventArgs e)
        {
            try
            {
                if (popup != null && isPopUpActive)
                {
                    int a = e.ProgressPercentage;
                    popup.prgTest.Value = a;
                    popup.ProgressSubLablel.Content = string.Format("{0}%", a);
                    popup.ProgressSubLablel.ToolTip = "Received " + string.Format("{0} MB out of ", Utils.ConvertBytesToMegabytes(e.BytesReceived))
                         + string.Format("{0} MB.", Utils.ConvertBytesToMegabytes(e.TotalBytesToReceive));
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Re-enables the dashboard, then runs the installer and shuts the app down on success. On
        /// failure it shows a message asking for another directory.
        /// </summary>
        private void Update_DownloadCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            try
            {

                enableCloseWindow = true;
                if (popup != null && isPopUpActive)
                {
                    popup.Close();
                    popup.prgTest.IsIndeterminate = true;
                    popup = null;
                    isPopUpActive = false;
                    this.IsEnabled = true;
                }
                if (e.Error == null)
                {
                    MessageBoxResult messageBoxResult = MessageBox.Show("Download Completed, Please click OK to Update the Application..", "Update", System.Windows.MessageBoxButton.OK);
                    // The installer path is read from the WebClient's query string entry
                    // "fileName". Path.Combine with a single element returns that path unchanged.
                    string fileName = ((System.Net.WebClient)sender).QueryString["fileName"];

                    if (messageBoxResult == MessageBoxResult.OK)
                    {
                        var p = System.IO.Path.Combine(new[] { fileName });
                        Process.Start(p, "-s -v -qn");
                        Application.Current.Shutdown();
                    }
                }
                else
                {
                    MessageBox.Show("Please select another directory location and try again.", "Unable to Complete");
                }
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString(), "");
            }
        }

        /// <summary>
        /// Deletes files first, then subdirectories recursively, then the emptied directory, since
        /// Directory.Delete without the recursive flag needs an empty folder. A failure in a nested
        /// call is logged there, and the parent delete then fails on the non-empty folder and is
        /// logged as well.
        /// </summary>
        private void RemoveDirectories(string strpath)
        {
            try
            {
                foreach (string f in Directory.GetFiles(strpath))
                {
                    File.Delete(f);
                }
                foreach (string d in Directory.GetDirectories(strpath))
                {
                    RemoveDirectories(d);
                }
                Directory.Delete(strpath);
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString(), "");
            }

        }

        /// <summary>
        /// Load student profile and register student on server if needed
        /// </summary>
        private void CheckLogin()
        {
            // Reloads the server settings and the stored profile. A missing profile makes the
            // getName call throw, which leaves the constructor.
            settings = DB_Helper.getInstance().getServerSettings();
            utils = new Utils();
            profile = DB_Helper.getInstance().getStudentProfile(null);
            MenuHeader.Header = "Hi " + profile.getName();
            worker = new BackgroundWorker();
            worker.WorkerReportsProgress = true;
            string loginParameters = "studentLoginId=" + profile.getLoginID();
            // The profile lookup runs on a worker thread. Its reply reaches Worker_LoginCompleted
            // on the UI thread while the constructor carries on loading courses.
            url = "http://" + settings.getIP() + ":" + settings.getPort().ToString() + "/Service.asmx/" + Utils.WebServiceMethods.GET_PROFILE + "?" + loginParameters;
            Utils.LogFile("Getting Profile ID for Student ID", profile.getLoginID(), "");
            worker.DoWork += new DoWorkEventHandler(utils.callWebService);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(Worker_LoginCompleted);
            worker.RunWorkerAsync(url);
        }

        /// <summary>
        /// Registers the student on the server when the profile lookup reports "failure". The
        /// registration worker has no completion handler, so its reply is not examined.
        /// </summary>
        private void Worker_LoginCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                Dictionary<string, string> result = (Dictionary<string, string>)e.Result;
                if (result != null)
                {
                    if (result["Status"] == "failure")
                    {
                        Utils.LogFile("Registering Student with ID", profile.getLoginID(), "");
                        // Profile fields are concatenated into the query string as they are
                        // stored. The mobile number and profile picture are sent empty.
                        string registerParameters = "StudentName=" + profile.getName() + "&StudentEmail=" + profile.getEmailID() + "&Password=" + profile.getPassword() + "&StudentMobileNo=&ProfilePic=&StudentId=" + profile.getLoginID();
                        url = "http://" + settings.getIP() + ":" + settings.getPort().ToString() + "/Service.asmx/" + Utils.WebServiceMethods.RegisterStudentWeb + "?" + registerParameters;
                        worker = new BackgroundWorker();
                        worker.WorkerReportsProgress = true;
                        worker.DoWork += new DoWorkEventHandler(utils.callWebService);
                        worker.RunWorkerAsync(url);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK);
                Utils.LogFile(ex.ToString(), "Register Student", "");
            }
        }

        /// <summary>
        /// Returns true when playback must be blocked, after telling the user why. The checks run
        /// in order: Aero theme, monitor count, monitor size, screen recorders. Any exception
        /// returns false.
        /// </summary>
        private bool fnCheckRecodersAndMonitors()
        {
            int MaxAllowedScreens;
            bool flgMonitorCheck;
            int MaxScreenSizeInInches;
            Dictionary<string, Process> activeRecorders;
            try
            {
                // Tries to turn Aero on through DisableAero(false) and only blocks if it is still
                // off after that attempt.
                if (!Utils.checkAeroEnabled())
                {
                    Utils.DisableAero(false);
                    if (!Utils.checkAeroEnabled())
                    {
                        MessageBox.Show("Windows Aero theme has to be enabled for content playback.\nTo enable it, follow steps as below.\n" +
                          "1. Right click on 'desktop'\n2. Select 'Personalize'\n3. select 'Theme settings'\n4. Select any of theme under 'Windows Default Themes' / 'Aero Themes'", "Windows Aero theme disabled!", MessageBoxButton.OK, MessageBoxImage.Error);

                        return true;
                    }
                }
                // Example: MaxAllowedScreens of 1 with two monitors connected blocks playback with
                // the multiple-monitor message.
                MaxAllowedScreens = Convert.ToInt32(AppSettings.GetValueForKey("App2.config", "MaxAllowedScreens"));
                if (ScreenDetector.GetDesktopMonitorsCount() > MaxAllowedScreens)
                {
                    MessageBox.Show("You are running app in multiple monitor(s)\nMaximum " + MaxAllowedScreens + " monitor(s) are allolwed\nPlease disconnect others and try again.", "multiple monitor(s) detected", MessageBoxButton.OK, MessageBoxImage.Error);
                    return true;
                }

                flgMonitorCheck = false;
                // Each monitor's physical size is converted from millimetres to inches. Example: a
                // limit of 24 and one 27-inch monitor sets the flag and blocks playback.
                MaxScreenSizeInInches = DB_Helper.getInstance().getMetaData().Max_Screen_Size;
                foreach (System.Drawing.PointF p in ScreenDetector.GetDesktopMonitorsPhysicalSize())
                {
                    if (
                            ScreenDetector.GetMonitorSizeInMMToInches(p) > MaxScreenSizeInInches
                        )
                    {
                        flgMonitorCheck = true;
                        break;
                    }
                }

                if (flgMonitorCheck)
                {
                    MessageBox.Show("You are running app in large monitor(s)\nMaximum " + MaxScreenSizeInInches + " inches monitor(s) are allolwed\nPlease connect to monitor(s) with allowed size and try again.", "Large monitor(s) detected", MessageBoxButton.OK, MessageBoxImage.Error);
                    return true;
                }

                CheckvideoForCapturingApps.clearApps();
                activeRecorders = CheckvideoForCapturingApps.checkVideoRecorders();

                if (activeRecorders.Count > 0)
                {
                    // Detected process names are joined one per line with commas for the message.
                    string str1 = string.Join(",\n", activeRecorders.Select(x => x.Key));
                    MessageBox.Show("SHIELD detected a screen recording / video capturing application by name\n" + str1 + "\nThis needs to be closed while running SHIELD.", "Active Video Recorder", MessageBoxButton.OK, MessageBoxImage.Error);
                    return true;
                }
            }
            catch (Exception)
            {
            }

            return false;
        }

        /// <summary>
        /// check Activation Code
        /// </summary>
        /// <param name="courseName">course name</param>
        /// <param name="studentId">student id</param>
        /// <returns>bool</returns>
        private string CheckActivationCode(CoursesDetailsData course, string studentId)
        {
            string existKeyTemp = "";
            try
            {
                // first check if course license available.

                //mac, studentid, coursename, enddate, activationcode, token
                string macAdress = Utils.GetMACAddress(null);
                System.DateTime UnixTimeStart = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
                // Converts end_date to milliseconds since the Unix epoch. DateTime.Parse gives an
                // unspecified kind, and subtraction ignores kind, so the parsed clock time is
                // counted as if it were UTC.
                long endDateInMilliseconds = (long)(DateTime.Parse(course.end_date) - UnixTimeStart).TotalMilliseconds;

                string url = "http://" + settings.getIP() + ":" + settings.getPort() + "/Service.asmx/"
                      + Utils.WebServiceMethods.ValidateStudentAccessForCourseAndDevice +
                      "?MacAddress=" + java.net.URLEncoder.encode(macAdress, "UTF-8") +
                      "&StudentLoginId=" + java.net.URLEncoder.encode(studentId, "UTF-8") +
                      "&CourseName=" + java.net.URLEncoder.encode(course.course_id.ToString(), "UTF-8") +
                      "&EndDate=" + java.net.URLEncoder.encode(endDateInMilliseconds.ToString(), "UTF-8") +
                      "&GetActivationCode=" + java.net.URLEncoder.encode("true", "UTF-8");

                tokenVerificationDic = Utils.callWebService(url);
                if (tokenVerificationDic["Status"].Equals("true") && tokenVerificationDic["ActivationCode"] != "")
                {
                    existKeyTemp = tokenVerificationDic["ActivationCode"];
                    // The code is returned whether or not CheckToken succeeds. CheckToken stores
                    // the security key locally on first use.
                    CheckToken(course, tokenVerificationDic["ActivationCode"], studentId);
                    return existKeyTemp;
                }
                else if
                (tokenVerificationDic["Status"].Equals("false"))
                {
                    if (tokenVerificationDic["Message"] == "STUDENT_REGISTERED_ON_ANOTHER_DEVICE")
                    {
                        // The message is replaced with user-facing text, and the throw routes to
                        // the catch that returns null. The course handler then shows this text
                        // because it is not "SUCCESS".
                        tokenVerificationDic["Message"] = "You have registered on another device. Please contact customer service";
                        throw new Exception();
                    }
                    else if (tokenVerificationDic["Message"] == "COURSE_NOT_FOUND_IN_ACTIVATION_TABLE")
                    {
                        Utils.LogFile("Student accessing this course for first time", "Proceeding to create License", "CheckActivationCode");
                        existKeyTemp = "";
                    }
                    else if (tokenVerificationDic["Message"] == "STUDENT_NOT_REGISTERED_FOR_COURSE")
                    {
                        Utils.LogFile("Students first course", "Proceeding to create License", "CheckActivationCode");
                        existKeyTemp = "";
                    }
                    else
                    {
                        Utils.LogFile(tokenVerificationDic["Message"], "CheckActivationCode", "");
                        existKeyTemp = "";
                    }
                }
                // Also reached when Status is "true" with an empty code, or is neither "true" nor
                // "false". Both yield an empty string.
                return existKeyTemp;
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.ToString(), tokenVerificationDic["Message"], "CheckActivationCode");
                return null;
            }
        }

        /// <summary>
        /// Check activation for Course
        /// </summary>
        /// <param name="course">course name</param>
        /// <returns>result</returns>
        private bool CheckActivation(CoursesDetailsData course)
        {
            try
            {

                // Get the settings
                ServerSettings settings = DB_Helper.getInstance().getServerSettings();
                string studentId = DB_Helper.getInstance().getStudentLoginID();
                string password = DB_Helper.getInstance().getStudentLoginPassword();
                string MacAdress = Utils.GetMACAddress(null);
                // existKey is a field, so the key obtained here is what the media records and the
                // player later receive.
                existKey = CheckActivationCode(course, studentId);
                if (existKey != null)
                {
                    // Check if the activation code is null
                    if (existKey == "")
                        existKey = GenerateActivationCode(studentId, password, ClientCode, course.course_name);

                    //get the activation key
                    //-------------------------------------
                    bool bActivation = false;

                    //validate token, activationKey, studentId & password and get assigned bitrate
                    string url = "http://" + settings.getIP() + ":" + settings.getPort() + "/Service.asmx/"
                        + Utils.WebServiceMethods.ValidateTokenAndActivationCodeforCourse + "?MacAddress=" + java.net.URLEncoder.encode(MacAdress, "UTF-8") + "&Token="
                        + java.net.URLEncoder.encode(token, "UTF-8") + "&BuildNumber=" + java.net.URLEncoder.encode("Windows", "UTF-8")
                        + "&ModelNumber=" + java.net.URLEncoder.encode("Windows-Build", "UTF-8") + "&studentLoginId=" + java.net.URLEncoder.encode(studentId, "UTF-8")
                        + "&pwd=" + java.net.URLEncoder.encode(password, "UTF-8") + "&ActivationCode=" + java.net.URLEncoder.encode(existKey, "UTF-8")
                        + "&CourseName=" + java.net.URLEncoder.encode(course.course_id.ToString(), "UTF-8");

                    checkActivationDic = Utils.callWebService(url);
                    // Any status other than "false" counts as success. A reply without a "status"
                    // key throws and makes the method return false.
                    if (!checkActivationDic["status"].Equals("false"))
                        bActivation = true;

                    if (checkActivationDic["status"].Equals("false"))
                    {
                        // Failure messages are matched by substring. Only the four key-link
                        // messages lead to GenerateLicense. Missing student details, a disabled
                        // key and unknown messages are logged and leave activation false.
                        if (checkActivationDic["message"].Contains("Student details not found"))
                        {
                            Utils.LogFile("Some Problem with Student user ID/Password", studentId, "");

                        }
                        else if (checkActivationDic["message"].Contains("key has been disabled"))
                        {
                            Utils.LogFile(checkActivationDic["message"], "ValidateTokenAndActivationCodeforCourse", "Response");
                        }
                        else if (checkActivationDic["message"].Contains("activation key has been used on some other device") ||
                            checkActivationDic["message"].Contains("Invalid activation") ||
                            checkActivationDic["message"].Contains("Code has been linked to other Course") ||
                            checkActivationDic["message"].Contains("Code has been linked to some other token"))
                        {
                            bActivation = GenerateLicense(course);
                        }
                        else
                        {
                            Utils.LogFile(checkActivationDic["message"], studentId, "");
                        }
                    }

                    return bActivation;
                }
                else
                {
                    // A null key means CheckActivationCode failed. Its message, possibly rewritten
                    // for the another-device case, is logged here.
                    Utils.LogFile(tokenVerificationDic["Message"], "CheckActivation", "");
                    return false;
                }
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.ToString(), checkActivationDic["message"], "CheckActivation");
                return false;
            }
        }

        /// <summary>
        /// generate license
        /// </summary>
        /// <param name="course">course</param>
        /// <returns>return status</returns>
        private bool GenerateLicense(CoursesDetailsData course)
        {
            Utils.LogFile("Creating License in License table.", "GenerateLicense", "");
            try
            {
                //Search for the License
                ServerSettings settings = DB_Helper.getInstance().getServerSettings();
                // Assigns the studentId field, which startDecryptingFile later uses to look up the
                // activation code.
                studentId = DB_Helper.getInstance().getStudentLoginID();
                string studentPassword = DB_Helper.getInstance().getStudentLoginPassword();

                // generate key, insert into activation table and get the key back
                string MacAdress = Utils.GetMACAddress(null);

                System.DateTime UnixTimeStart = new System.DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                long startDateInMilliseconds = (long)(DateTime.Parse(course.start_date) - UnixTimeStart).TotalMilliseconds;
                long endDateInMilliseconds = (long)(DateTime.Parse(course.end_date) - UnixTimeStart).TotalMilliseconds;
                Utils.LogFile("Inserting New License into DB", "GenerateLicense", "");
                // The fixed values "512", "-1" and "1" are sent as they stand for pkgSize,
                // validity and activationCodesCount. The course is identified by its id in
                // courseName.
                string url = "http://" + settings.getIP() + ":" + settings.getPort() + "/Service.asmx/"
                       + Utils.WebServiceMethods.GenerateLicenseWeb + "?usrName=" + java.net.URLEncoder.encode(adminData.username, "UTF-8") +
                       "&pwd=" + java.net.URLEncoder.encode(adminData.password, "UTF-8") + "&activationCode=" + java.net.URLEncoder.encode(existKey, "UTF-8") +
                       "&pkgName=" + java.net.URLEncoder.encode(packageName, "UTF-8") + "&pkgSize=" + java.net.URLEncoder.encode("512", "UTF-8") + "&validity="
                       + java.net.URLEncoder.encode("-1", "UTF-8") + "&startDate=" + java.net.URLEncoder.encode(startDateInMilliseconds.ToString(), "UTF-8") + "&endDate="
                       + java.net.URLEncoder.encode(endDateInMilliseconds.ToString(), "UTF-8") + "&token=" + java.net.URLEncoder.encode(token, "UTF-8") + "&activationCodesCount=" +
                       java.net.URLEncoder.encode("1", "UTF-8") + "&courseName=" + java.net.URLEncoder.encode(course.course_id.ToString(), "UTF-8");

                tokenVerificationDic = Utils.callWebService(url);

                // Success needs a non-null, non-empty reply with Status "true". Only then is the
                // new key registered locally through CheckToken.
                if (tokenVerificationDic != null && tokenVerificationDic.Count != 0 && tokenVerificationDic["Status"] == "true")
                    return CheckToken(course, existKey, studentId);
                else
                    return false;
            }
            catch (Exception)
            {
                MessageBox.Show(tokenVerificationDic["Message"], "Error", MessageBoxButton.OK);
                Utils.LogFile(tokenVerificationDic["Message"], "GenerateLicense", "");
                return false;
            }
        }

        /// <summary>
        /// check token
        /// </summary>
        /// <returns></returns>
        public bool CheckToken(CoursesDetailsData course, string key, string studentId)
        {
            // Returns true at once when a security key for this token, student and course is
            // already stored locally. Otherwise it validates the key with the server and stores
            // the returned security key.
            try
            {
                string securityKey = DB_Helper.getInstance().getSecurityKey(token, studentId, course.course_id);
                if (securityKey == null)
                {
                    // Insert only of Courses does not exist in DB
                    Utils.LogFile("Checking Token and Activation Code and Inserting into DM", "CheckToken", "");
                    string MacAdress = Utils.GetMACAddress(null);
                    string password = DB_Helper.getInstance().getStudentLoginPassword();
                    System.DateTime UnixTimeStart = new System.DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                    long startDateInMilliseconds = (long)(DateTime.Parse(course.start_date) - UnixTimeStart).TotalMilliseconds;
                    long endDateInMilliseconds = (long)(DateTime.Parse(course.end_date) - UnixTimeStart).TotalMilliseconds;
                    string url = "http://" + settings.getIP() + ":" + settings.getPort() + "/Service.asmx/"
                        + Utils.WebServiceMethods.CheckTokenAndActivationCodeforCourses + "?MacAddress=" + java.net.URLEncoder.encode(MacAdress, "UTF-8") + "&Token="
                    + java.net.URLEncoder.encode(token, "UTF-8") + "&BuildNumber=" + java.net.URLEncoder.encode("Windows", "UTF-8") + "&ModelNumber=" + java.net.URLEncoder.encode("Windows-Build", "UTF-8")
                    + "&studentLoginId=" + java.net.URLEncoder.encode(studentId, "UTF-8") + "&pwd=" + java.net.URLEncoder.encode(password, "UTF-8") + "&ActivationCode=" + java.net.URLEncoder.encode(key, "UTF-8") + "&CourseName=" +
                    java.net.URLEncoder.encode(course.course_id.ToString(), "UTF-8");
                    tokenVerificationDic = Utils.callWebService(url);
                    // Uses a lowercase "status" key. On success the security key, activation key,
                    // course id and student are inserted, and startDecryptingFile and
                    // getActivationCode later read them back.
                    if (tokenVerificationDic["status"] == "true")
                    {

                        DB_Helper.getInstance().insertTokenDetails(token, tokenVerificationDic["securityKey"], key, course.course_id.ToString(), studentId);
                        Package newPkg = new Package(packageName, "", startDateInMilliseconds.ToString(), true, "YetToBeDecided", startDateInMilliseconds.ToString(), endDateInMilliseconds.ToString(), course.course_name);

                        return true;
                    }
                    return false;
                }
                else
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(tokenVerificationDic["Message"], "Error", MessageBoxButton.OK);
                Utils.LogFile(ex.ToString(), "CheckTocken", "");
                return false;
            }
        }

        /// <summary>
        /// generate activation code
        /// </summary>
        /// <param name="userName">Student Login</param>
        /// <param name="password">password</param>
        /// <param name="clientCode">Client Code</param>
        /// <param name="courseName">Course Name</param>
        /// <returns>returns encrpted code</returns>
        public string GenerateActivationCode(string userName, string password, string clientCode, string courseName)
        {
            // Builds a key in the form "xxxx-xxxx-xxxx-nnnx" from fixed positions in a combined
            // hash of the inputs. It returns an empty string and shows the error if anything
            // throws.
            try
            {
                // The salt is the current millisecond, 0 to 999, so two calls with identical
                // inputs usually produce different codes.
                string salt = DateTime.Now.Millisecond.ToString();
                string encryptionText = userName + password + salt + clientCode + courseName;
                // MD5, SHA1 and SHA256 hex strings are 32, 40 and 64 characters long, so the
                // combined string has 136 characters. Every index used below is at most 101 and
                // therefore in range.
                string SHIELD = Hasher.MD5(encryptionText) + Hasher.SHA1(encryptionText) + Hasher.SHA256(encryptionText);
                Utils.LogFile("Creating License key", "Generate Activation Code", "");
                // Three groups of four characters are separated by hyphens. In the last part,
                // adding chars produces an int, so four hex characters become a decimal sum
                // followed by one more character. Hex digits have codes 48–57 and 97–102, so the
                // sum is between 192 and 408, always three digits. Example: four '0' characters
                // give "192".
                string ActivationCode =
                        SHIELD.ElementAt(32).ToString() + SHIELD.ElementAt(76).ToString() +
                        SHIELD.ElementAt(100).ToString() + SHIELD.ElementAt(50).ToString()
                        + "-" +
                        SHIELD.ElementAt(2).ToString() + SHIELD.ElementAt(91).ToString() +
                        SHIELD.ElementAt(73).ToString() + SHIELD.ElementAt(72).ToString()
                        + "-" +
                        SHIELD.ElementAt(47).ToString() + SHIELD.ElementAt(65).ToString() +
                        SHIELD.ElementAt(18).ToString() + SHIELD.ElementAt(85).ToString()
                        + "-" +
                        (SHIELD.ElementAt(26) + SHIELD.ElementAt(52) + SHIELD.ElementAt(101) + SHIELD.ElementAt(14)).ToString()


                        + SHIELD.ElementAt(7).ToString()
                    ;

                return ActivationCode;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK);
                Utils.LogFile(ex.ToString(), "GenerateActivationCode", "");
                return "";
            }
        }

        /// <summary>
        /// Downloads a document and returns its local path, or an empty string after showing the
        /// error. The destination depends on the URL's last four characters.
        /// </summary>
        private string DownloadFile(string url, string fileName)
        {
            string destination = "";
            try
            {
                if (url.Substring(url.Length - 4, 4) == ".epd")
                {
                    // Encrypted documents always go to the same temp.epd file under local app
                    // data, overwriting the previous one.
                    destination = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\temp.epd";

                }
                else if (url.Substring(url.Length - 4, 4) == ".pdf")
                {
                    string PDFDownloadFolder = AppSettings.GetValueForKey("App2.config", "PDFDownloadFolder");
                    string AlternatePDFDownloadFolder = AppSettings.GetValueForKey("App2.config", "AlternatePDFDownloadFolder");


                    string chosenDownloadFolder = PDFDownloadFolder;
                    // A different folder is chosen only when the configured folder is missing. The
                    // code tries to create it, and if that fails it creates or reuses the
                    // alternate folder. Example: an uncreatable primary folder plus an existing
                    // alternate folder selects the alternate without a message.
                    if (!Directory.Exists(PDFDownloadFolder))
                    {
                        Directory.CreateDirectory(PDFDownloadFolder);
                        if (Directory.Exists(PDFDownloadFolder))//Check creation is successful, inform to user about the creation of new directory, if created.
                            MessageBox.Show("Classnotes will be downloaded and saved to folder " + PDFDownloadFolder, "Information", System.Windows.MessageBoxButton.OK);
                        if (!Directory.Exists(PDFDownloadFolder) && !Directory.Exists(AlternatePDFDownloadFolder))
                        {
                            Directory.CreateDirectory(AlternatePDFDownloadFolder);
                            chosenDownloadFolder = AlternatePDFDownloadFolder;
                            MessageBox.Show("Classnotes will be downloaded and saved to folder " + AlternatePDFDownloadFolder, "Information", System.Windows.MessageBoxButton.OK);
                        }
                        else if (!Directory.Exists(PDFDownloadFolder) && Directory.Exists(AlternatePDFDownloadFolder))
                            chosenDownloadFolder = AlternatePDFDownloadFolder;
                        else
                            chosenDownloadFolder = PDFDownloadFolder;
                    }
                    // Sets currentFileType to cpdf again for plain PDFs, matching what the lecture
                    // handler chose.
                    currentFileType = FileTypes.cpdf;

                    // Example: folder C:\Notes and fileName "Chapter1" give C:\Notes\Chapter1.pdf.
                    destination = string.Format(@"{0}\{1}.pdf", chosenDownloadFolder, fileName);
                }
                // Any other ending leaves destination empty. DownloadFile then throws, and the
                // catch shows the error and returns an empty string.
                using (WebClient wc = new WebClient())
                {
                    wc.Headers.Add("user-agent", "Chrome/51.0.2704.106");
                    wc.DownloadFile(url, destination);
                    return destination;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK);
                Utils.LogFile(ex.ToString(), "DownloadFile", "");
                return "";
            }
        }

        /// <summary>
        /// generate random string
        /// </summary>
        /// <param name="size"></param>
        /// <returns>generated string</returns>
        private string RandomString(int size)
        {
            // The seed is the current tick count truncated to int.
            Random random = new Random((int)DateTime.Now.Ticks);
            StringBuilder builder = new StringBuilder();
            char ch;
            for (int i = 0; i < size; i++)
            {
                ch = Convert.ToChar(Convert.ToInt32(Math.Floor(26 * random.NextDouble() + 65)));
                builder.Append(ch);
            }
            return builder.ToString();
        }

        /// <summary>
        /// decrypting file
        /// </summary>
        /// <param name="sender">params 0</param>
        /// <param name="e">params 1</param>
        private void startDecryptingFile(object sender, DoWorkEventArgs e)
        {
            try
            {
                if (((BackgroundWorker)sender).CancellationPending)
                {
                    e.Cancel = true;
                    return;
                }

                string[] tempPaths = {
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                System.IO.Path.GetTempPath()
                };

                string name = "Window";
                // Random.Next() is never negative, so the remainder is 0, 1 or 2, picking one of
                // the three base folders.
                string tempPath = tempPaths[new Random().Next() % tempPaths.Length];
                tempPath = System.IO.Path.Combine(tempPath, name);

                if (((BackgroundWorker)sender).CancellationPending)
                {
                    e.Cancel = true;
                    return;
                }

                if (!Directory.Exists(tempPath))
                    Directory.CreateDirectory(tempPath);
                string dir1 = tempPath;

                if (((BackgroundWorker)sender).CancellationPending)
                {
                    e.Cancel = true;
                    return;
                }

                // A fresh GUID folder under "Window" keeps each decryption's output apart from the
                // others.
                tempPath = System.IO.Path.Combine(tempPath, Guid.NewGuid().ToString());
                Directory.CreateDirectory(tempPath);
                string dir2 = tempPath;

                if (((BackgroundWorker)sender).CancellationPending)
                {
                    try
                    {
                        Directory.Delete(dir2);
                    }
                    catch (Exception ex)
                    {

                    }
                    e.Cancel = true;
                    return;
                }

                // A random three-letter extension is registered through
                // Utils.ReadAndCreateExtension. Registration errors are ignored.
                string extension = "." + RandomString(3);
                string fileDir = tempPath;

                if (((BackgroundWorker)sender).CancellationPending)
                {
                    try
                    {
                        Directory.Delete(fileDir);
                    }
                    catch (Exception ex)
                    {

                    }

                    try
                    {
                        Directory.Delete(dir2);
                    }
                    catch (Exception ex)
                    {

                    }

                    e.Cancel = true;
                    return;
                }

                try
                {
                    Utils.ReadAndCreateExtension(extension);
                }
                catch (Exception ex)
                {

                }
                // Next(1, 50) excludes 50, so the file name has 1 to 49 random letters before the
                // extension.
                string exportFile =
                    RandomString(new Random().Next(1, 50)) + extension;
                exportFile = System.IO.Path.Combine(tempPath, exportFile);

                string filePath = e.Argument.ToString();

                if (((BackgroundWorker)sender).CancellationPending)
                {
                    try
                    {
                        Utils.DeleteExtension(extension);
                    }
                    catch (Exception ex)
                    {

                    }


                    try
                    {
                        Directory.Delete(fileDir);
                    }
                    catch (Exception ex)
                    {

                    }

                    try
                    {
                        Directory.Delete(dir2);
                    }
                    catch (Exception ex)
                    {

                    }

                    e.Cancel = true;
                    return;
                }

                string macid = Utils.GetMACAddress(null);

                if (((BackgroundWorker)sender).CancellationPending)
                {
                    try
                    {
                        Utils.DeleteExtension(extension);
                    }
                    catch (Exception ex)
                    {

                    }


                    try
                    {
                        Directory.Delete(fileDir);
                    }
                    catch (Exception ex)
                    {

                    }

                    try
                    {
                        Directory.Delete(dir2);
                    }
                    catch (Exception ex)
                    {

                    }

                    e.Cancel = true;
                    return;
                }

                // The MAC address is read twice. If the two reads differ, the result is -1, which
                // is neither a File nor a DecryptAndPlay, so doneDecryptingFile shows nothing.
                if (Utils.GetMACAddress(null) != macid)
                {
                    e.Result = -1;
                    return;
                }

                if (((BackgroundWorker)sender).CancellationPending)
                {
                    try
                    {
                        Utils.DeleteExtension(extension);
                    }
                    catch (Exception ex)
                    {

                    }

                    try
                    {
                        Directory.Delete(fileDir);
                    }
                    catch (Exception ex)
                    {

                    }

                    try
                    {
                        Directory.Delete(dir2);
                    }
                    catch (Exception ex)
                    {

                    }

                    e.Cancel = true;
                    return;
                }

                // The security key is looked up by token alone, with a null student and course 0.
                string tokenkey = DB_Helper.getInstance().getSecurityKey(token, null, 0);

                string decFilePaths = SHIELD.Properties.Settings.Default.DecFilePaths;
                // Adds the output path to a comma-separated user setting. Example: "a.x,b.y"
                // becomes "a.x,b.y,c.z", and an empty or blank setting becomes just "c.z". Save
                // below persists the list across restarts.
                SHIELD.Properties.Settings.Default.DecFilePaths =
                    decFilePaths == null || decFilePaths.Trim().Length == 0 ? exportFile :
                    decFilePaths + "," + exportFile;


                if (((BackgroundWorker)sender).CancellationPending)
                {
                    try
                    {
                        Utils.DeleteExtension(extension);
                    }
                    catch (Exception ex)
                    {

                    }

                    try
                    {
                        Directory.Delete(fileDir);
                    }
                    catch (Exception ex)
                    {

                    }

                    try
                    {
                        Directory.Delete(dir2);
                    }
                    catch (Exception ex)
                    {

                    }

                    e.Cancel = true;
                    return;
                }

                SHIELD.Properties.Settings.Default.Save();

                if (((BackgroundWorker)sender).CancellationPending)
                {
                    try
                    {
                        Utils.DeleteExtension(extension);
                    }
                    catch (Exception ex)
                    {

                    }

                    try
                    {
                        Directory.Delete(fileDir);
                    }
                    catch (Exception ex)
                    {

                    }

                    try
                    {
                        Directory.Delete(dir2);
                    }
                    catch (Exception ex)
                    {

                    }

                    e.Cancel = true;
                    return;
                }


                java.io.File decryptedFile = null;
                try
                {
                    decryptAndPlay = new DecryptAndPlay(filePath);
                    // Plain PDFs are copied to the export path. Other files are decrypted with the
                    // security key and the MAC address. Any exception leaves decryptedFile null,
                    // so the result becomes the DecryptAndPlay instance.
                    if (filePath.Substring(filePath.Length - 4, 4) == ".pdf")
                    {
                        File.Copy(filePath, exportFile, true);
                        decryptedFile = new java.io.File(exportFile);
                    }
                    else
                        decryptedFile = decryptAndPlay.decryptFile(exportFile, tokenkey, macid, macid);
                }
                catch
                {
                }

                if (decryptedFile != null)
                    e.Result = decryptedFile;
                else
                    e.Result = decryptAndPlay;

                // The lookup uses the courseName field, which holds the course name text, and the
                // studentId field set by GenerateLicense. The code is stored in application
                // resources only when it is non-empty.
                string activationCode = DB_Helper.getInstance().getActivationCode(token, courseName, studentId);
                if (activationCode != null)
                    if (activationCode != "")
                        Application.Current.Resources["ActivationCode"] = activationCode;

                if (((BackgroundWorker)sender).CancellationPending)
                {
                    try
                    {
                        File.Delete(exportFile);
                    }
                    catch (Exception ex)
                    {

                    }

                    try
                    {
                        Utils.DeleteExtension(extension);
                    }
                    catch (Exception ex)
                    {

                    }

                    try
                    {
                        Directory.Delete(fileDir);
                    }
                    catch (Exception ex)
                    {

                    }

                    try
                    {
                        Directory.Delete(dir2);
                    }
                    catch (Exception ex)
                    {

                    }

                    e.Cancel = true;
                    return;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK);
                Utils.LogFile(ex.ToString(), "DecryptingFile", "");
            }
        }

        /// <summary>
        /// Runs on the UI thread. It reports a decryption error from DecryptAndPlay, or opens the
        /// decrypted file in the viewer for currentFileType with the dashboard hidden until the
        /// viewer closes. Errors are shown, logged and rethrown.
        /// </summary>
        private void doneDecryptingFile(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                if (e.Result is DecryptAndPlay)
                {
                    //not-supported or corrupted file or no read permit
                    DecryptAndPlay decrypt = (DecryptAndPlay)e.Result;
                    int flag = decrypt.getError();
                    // Each error code from getError has its own message. -2 shows nothing, and
                    // unlisted codes get the generic message.
                    switch (flag)
                    {
                        case -12:
                            MessageBox.Show("This file is not supported. For more information, \nplease contact concerned representative.", "Incomapatible File");
                            break;
                        case -11:
                            MessageBox.Show("System could not play this file. \nPlease try again after some time.", "Error");
                            break;
                        case -2:
                            //no permission
                            break;
                        default:
                            MessageBox.Show("Unable to load file. \nPlease try again after some time.", "Error");
                            break;
                    }
                }
                else if (e.Result is java.io.File)
                {
                    java.io.File decryptedFile = (java.io.File)e.Result;

                    string filePathForReadingInMainForm = decryptedFile.getAbsolutePath();
                    decrptedFilePathsList.Add(filePathForReadingInMainForm);

                    // The document path sets only FileTypes.pdf here. The other viewers are picked
                    // only if currentFileType holds one of their values when the worker completes.
                    if (currentFileType == FileTypes.mp4 || currentFileType == FileTypes.mp3)
                    {
                        VideoPlayerForm videoPlayer = VideoPlayerForm.getInstance(filePathForReadingInMainForm);

                        if (currentFileType == FileTypes.mp3)
                            videoPlayer.Text = "Shield - Audio Player";

                        videoPlayer.fullName = filePathForReadingInMainForm;
                        videoPlayer.Closed += new EventHandler((object a, EventArgs b) =>
                        {
                            try
                            {
                                this.Show();
                            }
                            catch (Exception)
                            {
                            }


                        });

                        this.Hide();
                        videoPlayer.ShowDialog();

                    }
                    else if (currentFileType == FileTypes.pdf)
                    {
                        PELRARA.MainForm mainForm = new PELRARA.MainForm(filePathForReadingInMainForm, true, pdfName);

                        mainForm.fullName = filePathForReadingInMainForm;
                        // Same refresh as the plain-PDF Closed handler: page counts are rebuilt
                        // from local records before the dashboard is shown again.
                        mainForm.Closed += new EventHandler((object a, EventArgs b) =>
                        {
                            try
                            {

                                List<DocList> doclist = new List<DocList>();
                                foreach (DocList pdf in lectures.data.doc_list)
                                {
                                    pdfRecords = DB_Helper.getInstance().Get_media().Where(n => n.courseName == topicData.course_id.ToString() && n.topicId == topicData.topic_id.ToString() && n.type == "pdf" && n.filePath == (pdf.file_id.ToString()));
                                    if (pdfRecords.Count() > 0)
                                    {
                                        pdf.done_pages = pdfRecords.FirstOrDefault().completedDuration.ToString();
                                        pdf.total_pages = pdfRecords.FirstOrDefault().totalDuration.ToString();
                                    }
                                    else
                                        pdf.total_pages = "Open PDF to get";
                                    doclist.Add(pdf);
                                }

                                docList.ItemsSource = doclist;
                                this.Show();

                            }
                            catch (Exception)
                            {
                            }


                        });
                        this.Hide();
                        mainForm.ShowDialog();
                    }
                    else if (currentFileType == FileTypes.swf)
                    {
                        FlashPlayer flashPlayer = new FlashPlayer(filePathForReadingInMainForm);

                        flashPlayer.fullName = filePathForReadingInMainForm;
                        flashPlayer.Closed += new EventHandler((object a, EventArgs b) =>
                        {
                            try
                            {
                                this.Show();
                            }
                            catch (Exception)
                            {
                            }


                        });
                        this.Hide();
                        flashPlayer.ShowDialog();
                    }
                    else if (currentFileType == FileTypes.epub)
                    {
                        epub_reader.MainForm mainForm = new epub_reader.MainForm(filePathForReadingInMainForm);

                        mainForm.fullName = filePathForReadingInMainForm;
                        mainForm.Closed += new EventHandler((object a, EventArgs b) =>
                        {
                            try
                            {
                                this.Show();
                            }
                            catch (Exception)
                            {
                            }


                        });
                        this.Hide();
                        mainForm.ShowDialog();
                    }
                    // Reset to -1 after the viewer returns, so a later result does not reopen the
                    // last viewer type.
                    currentFileType = -1;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK);
                Utils.LogFile(ex.ToString(), "Initializing Reader", "");
                throw;
            }
        }


        /// <summary>
        /// Sync Data
        /// </summary>
        private void fnSyncData()
        {
            try
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    SyncData sd = new SyncData();
                    sd.fnUploadData(true);
                    sd.fnDownloadData(true);
                    List<MediaRecord> list = DB_Helper.GetCourseDuration();
                    foreach (MediaRecord mr in list)
                    {
                        sd.UploadTimeSpentOnCourse(mr.key, mr.token, mr.completedDuration.ToString());
                    }
                }), null);
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Only ever sets the requested flags to true in application resources. It does not clear
        /// flags that are passed as false.
        /// </summary>
        private void fnSetFlagsForDashboardUpdate(bool bRank, bool bScore, bool bRecommendations, bool bReading)
        {
            try
            {
                if (bRank)
                    Application.Current.Resources["App_Flag_Rank"] = true;

                if (bScore)
                    Application.Current.Resources["App_Flag_Score"] = true;

                if (bRecommendations)
                    Application.Current.Resources["App_Flag_Recommendations"] = true;

                if (bReading)
                    Application.Current.Resources["App_Flag_Reading"] = true;

            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Skips the confirmation when logging out or restarting. Otherwise "No" cancels the close,
        /// and "Yes" uploads time spent per course before closing. The refresh timer is disposed
        /// only when the close actually proceeds.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (logut == false && restart == false)
            {
                MessageBoxResult r = MessageBox.Show("Really close?", "Warning", MessageBoxButton.YesNo);
                if (r == MessageBoxResult.No)
                    e.Cancel = true;
                else
                {
                    SyncData sd = new SyncData();
                    List<MediaRecord> list = DB_Helper.GetCourseDuration();
                    foreach (MediaRecord mr in list)
                    {
                        // Converts seconds to whole minutes with integer division before
                        // uploading. Example: 545 becomes 9.
                        mr.completedDuration = mr.completedDuration / 60;
                        sd.UploadTimeSpentOnCourse(mr.key, mr.token, mr.completedDuration.ToString());
                    }
                }

            }
            if (!e.Cancel && RefreshTimer != null)
                RefreshTimer.Dispose();
        }

        /// <summary>
        /// On "Yes", restart is set so Window_Closing does not prompt. The app is then asked to
        /// shut down, and DeleteDatabase launches the external helper.
        /// </summary>
        private void Troubleshoot_Click(object sender, RoutedEventArgs e)
        {
            MessageBoxResult r = MessageBox.Show("Choose yes to fix your video screen showing black screen. This will reset your video progress data. For other issues contact customer support.", "Warinig", MessageBoxButton.YesNo);
            if (r == MessageBoxResult.Yes)
            {
                try
                {
                    restart = true;
                    currentThread = Thread.CurrentThread;
                    Application.Current.Shutdown();
                    DeleteDatabase();
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// With UseShellExecute false, DeleteFile.exe is started as a plain file name, with the
        /// display name from App2.config as its argument.
        /// </summary>
        private void DeleteDatabase()
        {
            string AppDisplayName = AppSettings.GetValueForKey("App2.config", "AppDisplayName");
            System.Diagnostics.Process process = new System.Diagnostics.Process();

            process.StartInfo.UseShellExecute = false;
            process.StartInfo.FileName = "DeleteFile.exe";
            process.StartInfo.Arguments = AppDisplayName;
            process.Start();
        }
        /// <summary>
        /// Clears the update-message flag so the start-up version check runs silently, then starts
        /// the refresh timer at the given interval. The constructor passes 60000.
        /// </summary>
        private void initialize(int iRefreshINtervalMs)
        {
            try
            {
                enableAppUpdateNotAviableDialog = false;
                miUpdateApp_Click(null, null);
                RefreshTimer = new System.Windows.Forms.Timer() { Interval = iRefreshINtervalMs };
                RefreshTimer.Enabled = true;
                RefreshTimer.Tick += RefreshTimer_Tick;
            }
            finally
            {
            }
        }
        /// <summary>
        /// Gives every shown lecture a fresh server time. GetServerTime is called once per lecture,
        /// so twelve lectures mean twelve calls each minute.
        /// </summary>
        private void RefreshTimer_Tick(object sender, EventArgs e)
        {

            try
            {
                if (lectureList.ItemsSource != null && lectureList.ItemsSource is List<VideosList>)
                {
                    List<VideosList> lectureCastListVideos = lectureList.ItemsSource as List<VideosList>;
                    foreach (VideosList video in lectureCastListVideos)
                    {
                        video.DtServerTime = WebApiCall.GetServerTime();
                    }
                }

            }
            finally
            {
            }
        }
        /// <summary>
        /// Opens the HLS player for a lecture and tracks progress while it plays. A popup with a
        /// cancel button shows first. The worker only chooses the player URL, and its completion
        /// builds the player parameters, hides the dashboard and starts the three-minute progress
        /// timer.
        /// </summary>
        private void fnPrepareForVideoStream(string filePath, string streamType, MediaRecord media, CoursesDetailsData course, VideosList data, bool bChatWindowToBeActive)
        {
            try
            {
                //Check if Media needs to be added to the Media Record
                IEnumerable<MediaRecord> mrList = DB_Helper.getInstance().Get_media().Where(n => (n.courseName == media.courseName) && (n.topicId == media.topicId) && (n.type == "video") && (n.filePath == media.filePath));
                // Duplicate records for the same course, topic and video are handed to
                // DeleteDuplicateMediaIfCompleteDurationIsZero.
                if (mrList.Count() > 1)
                    DB_Helper.getInstance().DeleteDuplicateMediaIfCompleteDurationIsZero(media);

                bool stopPreparingStream = false;
                string playerUrl = "";
                string fileUrl = filePath;

                popup = new PopUp();
                popup.Owner = this;
                popup.ProgressLable.Text = "Preparing..";
                popup.BtnCancel.Visibility = Visibility.Visible;
                // Cancel only sets a flag. The worker itself is not stopped, but the completion
                // handler checks the flag and opens no player.
                popup.BtnCancel.Click += new RoutedEventHandler((object a, RoutedEventArgs b) =>
                {
                    stopPreparingStream = true;
                });
                if (!popup.IsActive)
                {
                    popup.Show();
                }

                BackgroundWorker worker = new BackgroundWorker();
                worker.WorkerReportsProgress = true;
                worker.WorkerSupportsCancellation = true;
                worker.DoWork += new DoWorkEventHandler((object sender, DoWorkEventArgs e) =>
                {
                    // Only "online" gets a player URL. Any other stream type leaves it empty, and
                    // the completion shows the internal-error message.
                    if (streamType == "online")
                    {
                        playerUrl = hlsplayerUrl;
                    }
                });

                worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler((object sender, RunWorkerCompletedEventArgs e) =>
                {
                    popup.Close();

                    if ((string.IsNullOrWhiteSpace(playerUrl) || string.IsNullOrWhiteSpace(fileUrl)) || stopPreparingStream)
                    {
                        if (!stopPreparingStream)
                            MessageBox.Show("Can't play file.\nSome error occurred.\nPlease try again or contact support team", "Internal error");
                    }
                    else
                    {
                        string ac = null;
                        string si = null;
                        string sn = null;
                        string fp = null;
                        string sl = "false";
                        StudentProfile profileInfo = DB_Helper.getInstance().getStudentProfile(null);
                        if (profileInfo != null)
                        {
                            si = profileInfo.getLoginID();
                            sn = profileInfo.getName();
                            fp = profileInfo.getPassword();
                            // sl is "true" only when the login id equals the literal "STU_lite",
                            // compared without regard to letter case.
                            if ((profileInfo.getLoginID()).ToLower() == "STU_lite".ToLower())
                                sl = "true";
                        }

                        ac = existKey;

                        string ppi = System.Configuration.ConfigurationManager.AppSettings.Get("PublicIpProviderUrl");

                        string cc = ClientCode;
                        // The player starts from the larger of the server play time and the local
                        // completedDuration. Example: server 300 and local 480 seek to 480.
                        int iUserPlayedDuration = data.video_details.FirstOrDefault().user_play_time;
                        if (iUserPlayedDuration < media.completedDuration)
                            iUserPlayedDuration = media.completedDuration;
                        string callingParameters =
                           "fileUrl=" + fileUrl + "&ac=" + ac + "&si=" + si + "&sn=" + sn + "&ppip=" + ppi + "&sp=" + fp + "&sl=" + sl +
                           "&cc=" + cc + "&did=" + Utils.GetMACAddress(null) + "&seektime=" + iUserPlayedDuration +
                           "&ChatWindowToBeActive=" + bChatWindowToBeActive.ToString() +
                           (data.bLiveCastNeeded ? "&url=" + data.live_url : "&url=");

                        Utils.LogFile("Entering Player", "Player", fileUrl + " " + sn);
                        Utils.LogFile("Entering Player", "Player", Utils.GetMACAddress(null));

                        hlsPlayer hls = new hlsPlayer(playerUrl, callingParameters);
                        // When the player closes, the timer stops and the progress is saved. The
                        // lecture list is then rebuilt, and the topic handler is re-run with null
                        // event arguments to fetch fresh lectures from the server.
                        hls.Closed += new System.EventHandler((object s, System.EventArgs ev) =>
                        {
                            timer.Stop();
                            DB_Helper.getInstance().UpdateCompletedDuration(media);

                            List<VideosList> videos = new List<VideosList>();
                            foreach (VideosList videoItem in lectures.data.videos_list)
                            {
                                videoItem.done_video = videoItem.video_details.FirstOrDefault().user_play_time.ToString();
                                videos.Add(videoItem);
                            }

                            lectureList.ItemsSource = videos;
                            lectureList.UpdateLayout();
                            Show();
                            topicList_MouseDoubleClick(sender, null);
                        });


                        // The timer is a field shared by every stream, and each playback replaces
                        // it. The Closed handler stops whichever timer is current.
                        timer = new DispatcherTimer();
                        timer.Interval = new System.TimeSpan(0, 0, 3, 0);
                        timer.Tick += new System.EventHandler((object a, System.EventArgs b) =>
                        {
                            // Every three minutes this adds 180 seconds and posts progress while
                            // completedDuration / 60 is at most totalDuration. Example: a
                            // 30-minute video keeps posting until the count reaches 1860, since
                            // 1860 / 60 = 31. content_duration is sent in seconds, 30 * 60 = 1800.
                            if (!(media.completedDuration / 60 > media.totalDuration))
                            {
                                media.completedDuration = media.completedDuration + 180;
                                WebApiCall.Post(baseUrl + Utils.callWebService(getMethodUrl + "?key=UpdateVideoProgress")["string"] + "?user_id=" + UserID + "&course_id=" + course.course_id.ToString() + "&video_id=" + data.video_details.FirstOrDefault().video_id.ToString() + "&vp_time_user=0&content_duration=" + (video.data.video_info.duration * 60) + "&current_position=" + media.completedDuration, "", "", "POST");
                            }
                        });

                        {

                            // The player window is modeless. The dashboard stays hidden until the
                            // player's Closed handler shows it again.
                            this.Hide();
                            hls.Show();
                            timer.Start();

                        }
                    }
                });

                worker.RunWorkerAsync();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error");
                Utils.LogFile(ex.ToString(), "PreparingVideoStream", "");
            }

        }

        /// <summary>
        /// Hash helpers for GenerateActivationCode. Each method hashes the UTF-8 bytes of the text
        /// and returns lowercase hex, disposing the algorithm instance afterwards.
        /// </summary>
        public static class Hasher
        {
            private static string GenerateHashString(HashAlgorithm algo, string text)
            {
                // ComputeHash fills algo.Hash, which is read on the next line instead of using the
                // returned array.
                algo.ComputeHash(Encoding.UTF8.GetBytes(text));

                var result = algo.Hash;

                // "x2" writes each byte as two lowercase hex digits. Example: the 16-byte MD5
                // result becomes 32 characters.
                return string.Join(
                    string.Empty,
                    result.Select(x => x.ToString("x2"))
                );
            }

            public static string MD5(string text)
            {
                string output = null;
                using (var algo = new MD5CryptoServiceProvider())
                {
                    output = GenerateHashString(algo, text);
                }
                return output;
            }

            public static string SHA1(string text)
            {
                string output = null;
                using (var algo = new SHA1Managed())
                {
                    output = GenerateHashString(algo, text);
                }
                return output;
            }

            public static string SHA256(string text)
            {
                string output = null;
                using (var algo = new SHA256Managed())
                {
                    output = GenerateHashString(algo, text);
                }
                return output;
            }
        }
    }
}
