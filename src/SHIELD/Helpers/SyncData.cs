/*
 * Keeps the local store and a remote Service.asmx web service in step. Every exchange follows one
 * pattern: check connectivity, read host and port from the stored server settings, send an HTTP
 * GET with query-string parameters, read the whole XML reply, then parse it into a dictionary or
 * walk it by tag name. The fn* and Get* entry points first compare the current time in
 * milliseconds with a timestamp kept in the store against a limit read from App2.config. They run
 * the exchange only when that limit has passed or a forced sync is asked for, and most then hand
 * the work to a background task so the caller returns at once. After a successful exchange the
 * stored timestamp is moved forward, so the limit is measured from the last completed sync.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Windows;
using System.Xml;
using System.Xml.Linq;

namespace SHIELD.Helpers
{
    /// <summary>
    /// Holds no fields. Instance methods move test scores and dashboard ranks, and static methods
    /// handle device, license, address, player, live-stream and screen-capture state. All state
    /// shared between calls sits in the store reached through DB_Helper.getInstance() and in static
    /// members of PELRARA.Utils.
    /// </summary>
    public class SyncData
    {
        /// <summary>
        /// Starts an upload of unsynced test scores once AutoDataUploadMaxDays days have passed
        /// since the last recorded upload, or at once when IsForcedSync is true. For example, with
        /// a limit of 2 and a last upload 3 days ago, ts.TotalDays is 3, so 3 &gt;= 2 and the
        /// upload runs. The method returns before the upload finishes. The outer catch covers only
        /// the reading of times and settings and the scheduling of the task, not the work done
        /// inside it.
        /// </summary>
        public void fnUploadData(bool IsForcedSync = false)
        {
            try
            {
                // currentTime is captured before the task starts, so the stored upload time is the
                // moment of scheduling, not the moment the requests ended.
                long currentTime = PELRARA.Utils.getCurrentDateTimeInmSec();
                double LastDataUploadOn = PELRARA.DB_Helper.getInstance().getLastDataUploadDate_mSec();
                double serverTimeDiff = (Convert.ToDouble(currentTime) - LastDataUploadOn);
                TimeSpan ts = TimeSpan.FromMilliseconds(serverTimeDiff);
                // Convert.ToInt32 throws on a missing or non-numeric setting. The catch below then
                // logs the error and no upload is scheduled.
                var autoDataUploadMaxDays = (Convert.ToInt32(AppSettings.GetValueForKey("App2.config", "AutoDataUploadMaxDays")));
                if (ts.TotalDays >= autoDataUploadMaxDays || IsForcedSync == true)
                {
                    System.Threading.Tasks.Task.Run(() => {
                        // The last-upload time moves forward only when SubmitTestResults returns
                        // true. Otherwise the next call sees the old timestamp and tries again.
                        if (SubmitTestResults())
                        {
                            PELRARA.DB_Helper.getInstance().UpdateLastDataUpload(currentTime);
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                PELRARA.Utils.LogFile(ex.ToString(), "UploadData", "");
            }
        }
        /// <summary>
        /// Sends each unsynced score in its own GET request and marks a row submitted only when
        /// that request's Status reads "success". The method returns true if at least one reply was
        /// parsed into a dictionary, whatever its Status said. It returns false when there is no
        /// connectivity, when no scores are waiting, or when every request failed before parsing.
        /// </summary>
        public bool SubmitTestResults()
        {
            try
            {
                if (PELRARA.Utils.CheckNetworkConnectivity(true))
                {
                    List<PELRARA.TESTS_SCORES_TABLE> testScores;
                    // The list of unsynced rows comes from the store. A row left unmarked here is
                    // picked up again by the next upload.
                    testScores = PELRARA.DB_Helper.getInstance().getUnSyncedTestsScores();
                    
                    if (testScores.Count > 0)
                    {
                        
                        ServerSettings serverSettings = PELRARA.DB_Helper.getInstance().getServerSettings();
                        
                        // The base URL ends in "?", and each score's parameters are appended to it
                        // per request, so the same url value is reused across the loop.
                        String url = "http://" + serverSettings.getIP() + ":" + serverSettings.getPort().ToString() + "/Service.asmx/" + PELRARA.Utils.WebServiceMethods.SubmitTestResults + "?";
                        String Parameters = "";
                        PELRARA.TESTS_SCORES_TABLE testScore = null;
                        bool sent = false;
                        // Each iteration has its own try, so a failed request or a bad reply for
                        // one score is logged and the loop moves on to the next.
                        for (int i = 0; i < testScores.Count; i++)
                        {
                            try
                            {
                                testScore = testScores[i];
                                // Values are joined into the query string as they are, without the
                                // UTF-8 encoding the other methods apply. TestTakenDateTime is
                                // written with its default ToString form.
                                Parameters = "TestPaperId=" + testScore.TestID + "&StudentLoginId=" + testScore.StudentLoginID + "&Score=" + testScore.Score
                                + "&TestMode=" + testScore.TEST_MODE + "&dateTime=" + testScore.TestTakenDateTime.ToString();

                                WebClient webClient = new WebClient();

                                System.IO.Stream stream = webClient.OpenRead(url + Parameters);

                                System.IO.StreamReader streamReader = new System.IO.StreamReader(stream);

                                String Xml = streamReader.ReadToEnd();
                                stream.Close();

                                streamReader.Close();
                                // XElement.Parse throws on a reply that is not well-formed XML,
                                // and the inner catch then logs and skips this score.
                                XElement xe = XElement.Parse(Xml);

                                PELRARA.Utils.GenericNode genericNode = new PELRARA.Utils.GenericNode(xe);

                                // GenericNode turns the reply element into name/value pairs. The
                                // indexer on "Status" throws KeyNotFoundException when the reply
                                // has no such entry, and that skips the row.
                                Dictionary<string, string> responseDict = genericNode.getResult();
                                // sent is set before Status is checked, so a reply that parsed but
                                // reported failure still counts toward the true return value.
                                sent = true;

                                // Trim and ToLower make the comparison accept "Success" or "
                                // SUCCESS " as well as "success".
                                if (responseDict["Status"].Trim().ToLower().Equals("success"))
                                {
                                    testScores[i].IsSubmittedToServer = 1;
                                    // The updated row is written back at once, so scores already
                                    // confirmed stay marked even if a later iteration fails.
                                    PELRARA.DB_Helper.getInstance().UpdateTESTSCORES(testScores[i]);
                                }
                            }
                            catch (Exception ex)
                            {
                                PELRARA.Utils.LogFile(ex.ToString(), "Exception in ", "Submit Test Result & Continue");
                            }
                        }

                        // This return is reached only when scores existed. Every other path falls
                        // through to the false return at the end.
                        return sent;
                    }
                }
            }
            catch (Exception ex)
            {
                PELRARA.Utils.LogFile(ex.ToString(), "Exception in ", "Submit Test Result");
            }
            return false;
        }

        /// <summary>
        /// Reports the time spent on a course for one activation code and token, together with this
        /// machine's MAC address. The reply is read to the end but not examined, so success and
        /// failure look the same to the caller. Errors are logged, not thrown.
        /// </summary>
        public void UploadTimeSpentOnCourse(String activationCode, String token, String timeSpent)
        {
            try
            {
                if (PELRARA.Utils.CheckNetworkConnectivity(true))
                {
                    String MacAddress = PELRARA.Utils.GetMACAddress(null);
                    ServerSettings serverSettings = PELRARA.DB_Helper.getInstance().getServerSettings();
                    // URLEncoder.encode percent-encodes each value as UTF-8, so characters such as
                    // "&", "=" or spaces inside a value cannot split the query string.
                    String url = "http://" + serverSettings.getIP() + ":" + serverSettings.getPort().ToString() + "/Service.asmx/" + PELRARA.Utils.WebServiceMethods.UpdateTotalCourseDuration + "?MacAddress=" + java.net.URLEncoder.encode(MacAddress, "UTF-8")
                        + "&ActivationCode=" + java.net.URLEncoder.encode(activationCode, "UTF-8") + "&Token=" + java.net.URLEncoder.encode(token, "UTF-8") + "&timeSpent=" + java.net.URLEncoder.encode(timeSpent, "UTF-8");

                    WebClient webClient = new WebClient();

                    System.IO.Stream stream = webClient.OpenRead(url);

                    System.IO.StreamReader streamReader = new System.IO.StreamReader(stream);

                    String xmlData = streamReader.ReadToEnd();
                    stream.Close();

                    streamReader.Close();
                }
            }
            catch (Exception exc)
            {
                PELRARA.Utils.LogFile(exc.ToString(), "Exception", "Uploading Time on a Course");
            }
        }

        /// <summary>
        /// Mirrors fnUploadData for the download side. It uses AutoDataDownloadMaxDays and the
        /// last-download timestamp, and starts GetStudentDashboardTestDetails in a background task
        /// when the limit has passed or a sync is forced.
        /// </summary>
        public void fnDownloadData(bool IsForcedSync = false)
        {
            try
            {
                long currentTime = PELRARA.Utils.getCurrentDateTimeInmSec();
                double LastDataDownloadOn = PELRARA.DB_Helper.getInstance().getLastDataDownloadDate_mSec();
                double serverTimeDiff = (Convert.ToDouble(currentTime) - LastDataDownloadOn);
                TimeSpan ts = TimeSpan.FromMilliseconds(serverTimeDiff);
                var autoDataDownloadMaxDays = (Convert.ToInt32(AppSettings.GetValueForKey("App2.config", "AutoDataDownloadMaxDays")));
                if (ts.TotalDays >= autoDataDownloadMaxDays || IsForcedSync == true)
                {
                    System.Threading.Tasks.Task.Run(() => {
                        // The last-download time is recorded only when the dashboard call returns
                        // true. That also happens when the server answered with a non-success
                        // Status.
                        if (GetStudentDashboardTestDetails())
                        {
                            PELRARA.DB_Helper.getInstance().UpdateLastDataDownload(currentTime);
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                PELRARA.Utils.LogFile(ex.ToString(), "DownloadData", "");
            }
        }

        /// <summary>
        /// Fetches the student's competition rank and, when the reply's Status is "success", saves
        /// one rank record built from it. It returns true as soon as the reply was loaded and its
        /// Status read, whether or not that Status was "success". It returns false when offline,
        /// when the stored login ID is empty, or when any step throws.
        /// </summary>
        public bool GetStudentDashboardTestDetails()
        {
            try
            {
                if (PELRARA.Utils.CheckNetworkConnectivity(true))
                {
                    String studentLoginId = PELRARA.DB_Helper.getInstance().getStudentLoginID();
                    // Only the empty string is screened here. A null ID passes this check and is
                    // joined into the query as an empty value.
                    if (studentLoginId != "")
                    {
                        ServerSettings serverSettings = PELRARA.DB_Helper.getInstance().getServerSettings();

                        String url = "http://" + serverSettings.getIP() + ":" + serverSettings.getPort().ToString() + "/Service.asmx/" + PELRARA.Utils.WebServiceMethods.GetStudentDashboardTestDetails + "?";
                        // RankBy is always sent as 1 from this method.
                        String Parameters = "StudentLoginId=" + studentLoginId + "&RankBy=1";

                        try
                        {
                            WebClient webClient = new WebClient();

                            System.IO.Stream stream = webClient.OpenRead(url + Parameters);

                            System.IO.StreamReader streamReader = new System.IO.StreamReader(stream);

                            String xmlData = streamReader.ReadToEnd();
                            stream.Close();

                            streamReader.Close();

                            XmlDocument doc = new XmlDocument();
                            // LoadXml throws on malformed XML. The inner catch then logs and the
                            // method returns false.
                            doc.LoadXml(xmlData);
                            // GetElementsByTagName searches the whole document and [0] takes the
                            // first match. A reply without a Status element returns null from the
                            // indexer, and reading InnerText on it throws, which also leads to
                            // false.
                            Boolean isSuccess = doc.GetElementsByTagName("Status")[0].InnerText.Trim().ToLower().Equals("success");
                            if (isSuccess)
                            {
                                DateTime Jan1st1970 = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                                // UpdatedOn is computed separately from UtcNow against the Unix
                                // epoch, in milliseconds, not from the Utils clock used by
                                // fnDownloadData. For example, 90 seconds after the epoch gives
                                // 90000.
                                long milliSecondsSinceEpoch = (long)(DateTime.UtcNow - Jan1st1970).TotalMilliseconds;
                                // Each field reads the first element with that tag name. A missing
                                // tag or a non-numeric value for the Convert.ToInt32 fields throws
                                // before anything is saved.
                                PELRARA.COMPETITION_RANKS_TABLE competitionRanks = new PELRARA.COMPETITION_RANKS_TABLE()
                                {
                                    // competitionId, competitionName , noOfParticipants
                                    ID = Convert.ToInt32(doc.GetElementsByTagName("competitionId")[0].InnerText.Trim()),
                                    Name = doc.GetElementsByTagName("competitionName")[0].InnerText.Trim(),
                                    NumOfParticipants = Convert.ToInt32(doc.GetElementsByTagName("noOfParticipants")[0].InnerText.Trim()),
                                    Rank = Convert.ToInt32(doc.GetElementsByTagName("Rank")[0].InnerText.Trim()),
                                    UpdatedOn = milliSecondsSinceEpoch
                                };
                                PELRARA.DB_Helper.getInstance().SaveCompetitionRanks(competitionRanks);
                            }

                            return true;

                        }
                        catch (Exception ex)
                        {
                            PELRARA.Utils.LogFile(ex.ToString(), "Exception ", "Student Test Results");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                PELRARA.Utils.LogFile(ex.ToString(), "Exception ", "Student Test Results");
            }
            return false;
        }

        /// <summary>
        /// Asks the server whether this device is enabled, stores the answer, then enforces the
        /// stored flag. When the flag is false it shows a message box and shuts the application
        /// down. The final check runs even without connectivity, so a device that was stored as
        /// disabled stays blocked offline. Any exception is swallowed without logging.
        /// </summary>
        public static void CheckStudentDeviceEnabled()
        {
            try
            {
                if (PELRARA.Utils.CheckNetworkConnectivity(true))
                {
                    String MacAddress = PELRARA.Utils.GetMACAddress(null);
                    // "Windows-Build" is sent as the model number by this method, by
                    // GetServerMacAddressUpdateStatus and by GetPlayerParameters.
                    String ModelNumber = "Windows-Build";
                    ServerSettings serverSettings = PELRARA.DB_Helper.getInstance().getServerSettings();
                    String url = "http://" + serverSettings.getIP() + ":" + serverSettings.getPort().ToString() + "/Service.asmx/" + PELRARA.Utils.WebServiceMethods.CheckStudentDeviceEnabled + "?MacAddress=" + java.net.URLEncoder.encode(MacAddress, "UTF-8")
                        + "&ModelNumber=" + java.net.URLEncoder.encode(ModelNumber, "UTF-8");

                    WebClient webClient = new WebClient();

                    System.IO.Stream stream = webClient.OpenRead(url);

                    System.IO.StreamReader streamReader = new System.IO.StreamReader(stream);

                    String Xml = streamReader.ReadToEnd();
                    stream.Close();

                    streamReader.Close();
                    XElement xe = XElement.Parse(Xml);

                    PELRARA.Utils.GenericNode genericNode = new PELRARA.Utils.GenericNode(xe);

                    Dictionary<string, string> responseDict = genericNode.getResult();

                    // Convert.ToInt32 throws on a non-numeric Status. The catch then skips both
                    // the update and the enforcement check below.
                    int status = Convert.ToInt32(responseDict["Status"].Trim());
                    // Only statuses 2 and 3 change stored state: 2 stores the device as disabled
                    // and 3 as enabled. Any other value leaves the previous flag and connection
                    // time in place.
                    if (status == 2 || status == 3)
                    {
                        // DeviceConnectedToServerOn is stored as the server sent it, as trimmed
                        // text. fnCheckStudentDeviceLicenseStatus later reads it back in
                        // milliseconds to decide when to check again.
                        PELRARA.DB_Helper.getInstance().UpdateDeviceStatus(new PELRARA.TBL_METADATA() { IsDeviceEnabled = (status == 2) ? false : true, DeviceConnectedToServerOn = Convert.ToString(responseDict["DeviceConnectedToServerOn"].Trim()) });
                    }
                }
                if (!PELRARA.DB_Helper.getInstance().IsDeviceEnabled())
                {
                    // MessageBox.Show blocks until the user presses OK, and only then does
                    // Shutdown run. Both need the UI thread, which is why
                    // fnCheckStudentDeviceLicenseStatus calls this method through the dispatcher.
                    MessageBoxResult _result = MessageBox.Show("SHIELD is closing as your device is disabled\nPlease contact SHIELD support team.", "Device disabled", MessageBoxButton.OK);

                    System.Windows.Application.Current.Shutdown();
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Checks every stored activation code in one request and writes back the answers whose
        /// Status is 1 or 2. When no codes are stored, or no answer carries one of those statuses,
        /// the store is left untouched. Any exception is swallowed without logging.
        /// </summary>
        public static void CheckStudentLicenseEnabled()
        {
            try
            {
                if (PELRARA.Utils.CheckNetworkConnectivity(true))
                {
                    List<string> activationCodes;
                    activationCodes = PELRARA.DB_Helper.getInstance().getActivationCodes();
                    if (activationCodes.Count > 0)
                    {
                        // The codes are joined with commas and then encoded as a single
                        // ActivationCodes value. For example, codes A1 and B2 become "A1,B2",
                        // which is sent as "A1%2CB2".
                        string actcodes = string.Join(",", activationCodes);
                        ServerSettings serverSettings = PELRARA.DB_Helper.getInstance().getServerSettings();
                        String url = "http://" + serverSettings.getIP() + ":" + serverSettings.getPort().ToString() + "/Service.asmx/" + PELRARA.Utils.WebServiceMethods.CheckStudentBulkLicenseEnabled + "?ActivationCodes=" + java.net.URLEncoder.encode(actcodes, "UTF-8");

                        WebClient webClient = new WebClient();

                        System.IO.Stream stream = webClient.OpenRead(url);

                        System.IO.StreamReader streamReader = new System.IO.StreamReader(stream);

                        String Xml = streamReader.ReadToEnd();
                        stream.Close();

                        streamReader.Close();
                        XmlDocument doc = new XmlDocument();
                        doc.LoadXml(Xml);

                        // Each StudentLicenseEnabledResponse element is one code's answer. Its
                        // OuterXml is re-parsed on its own so GenericNode sees only that element's
                        // children.
                        XmlNodeList n = doc.GetElementsByTagName("StudentLicenseEnabledResponse");
                        List<StudentLicenseEnabledResponse> _result = new List<StudentLicenseEnabledResponse>();
                        foreach (XmlNode item in n)
                        {
                            XElement xe = XElement.Parse(item.OuterXml.ToString());

                            PELRARA.Utils.GenericNode genericNode = new PELRARA.Utils.GenericNode(xe);

                            Dictionary<string, string> responseDict = genericNode.getResult();

                            // A non-numeric Status or a missing key in any one element throws.
                            // That abandons the whole batch, including answers already collected.
                            int status = Convert.ToInt32(responseDict["Status"].Trim());
                            if (status == 1 || status == 2) //License enabled/blocked response from Server
                            {
                                _result.Add(new StudentLicenseEnabledResponse()
                                {
                                    Status = Convert.ToInt32(responseDict["Status"].Trim()),
                                    Message = Convert.ToString(responseDict["Message"].Trim()),
                                    PkgDeviceConnectedToServerOn = Convert.ToInt64(responseDict["PkgDeviceConnectedToServerOn"].Trim()),
                                    ActivationCode = Convert.ToString(responseDict["ActivationCode"].Trim())
                                });
                            }
                        }

                        if (_result.Count() > 0) //Update the Server response in DB so that the licenses will be enabled or filtered
                            PELRARA.DB_Helper.getInstance().UpdateLicenseStatus(_result);
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Runs two independent timed checks against the MaxSyncHours limit. The device check is
        /// measured from DeviceConnectedToServerOn and the license check from
        /// PkgDeviceConnectedToServerOn, so either one can fire without the other. For example,
        /// with MaxSyncHours 24, a device time 30 hours old and a license time 10 hours old, only
        /// the device check runs. IsForcedSync runs both.
        /// </summary>
        public static void fnCheckStudentDeviceLicenseStatus(bool IsForcedSync = false)
        {
            try
            {
                // Despite its name, stringValue holds the integer number of hours parsed from the
                // setting. A missing or non-numeric setting throws, and both checks are skipped.
                int stringValue = Convert.ToInt32(AppSettings.GetValueForKey("App2.config", "MaxSyncHours"));
                long currentTime = PELRARA.Utils.getCurrentDateTimeInmSec();
                // Check device/license status
                double DeviceConnectedOn = PELRARA.DB_Helper.getInstance().getDeviceConnectedToServerOn_mSec();
                double serverTimeDiff = (Convert.ToDouble(currentTime) - DeviceConnectedOn);
                TimeSpan ts = TimeSpan.FromMilliseconds(serverTimeDiff);
                if (ts.TotalHours >= stringValue || IsForcedSync == true)
                {
                    // Dispatcher.Invoke runs the device check on the UI thread and blocks the
                    // caller until it finishes. The network request therefore also runs on the UI
                    // thread, because the message box and Shutdown inside it must run there.
                    System.Windows.Application.Current.Dispatcher.Invoke(new Action(() => {
                        CheckStudentDeviceEnabled();
                    }));
                    // This second Invoke runs only after the first has returned, so the global
                    // flag picks up whatever the device check just stored.
                    System.Windows.Application.Current.Dispatcher.Invoke(new Action(() => {
                        PELRARA.Utils.IsDeviceEnabled_gbl = PELRARA.DB_Helper.getInstance().IsDeviceEnabled();
                    }));
                }

                double LicenceConnectedOn = PELRARA.DB_Helper.getInstance().getPkgDeviceConnectedToServerOn_mSec();
                double licenseTimeDiff = (Convert.ToDouble(currentTime) - LicenceConnectedOn);
                TimeSpan lts = TimeSpan.FromMilliseconds(licenseTimeDiff);
                if (lts.TotalHours >= stringValue || IsForcedSync == true)
                {
                    // The license check has no UI work, so it runs on a background task and this
                    // method does not wait for it.
                    System.Threading.Tasks.Task.Run(() => {
                        CheckStudentLicenseEnabled();
                    });
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Loads the stored address-update status into the global in Utils, then, when online,
        /// reports the old and new MAC addresses with the student's login to the server and folds
        /// the reply into a new status. The new status is saved to the store and mirrored to the
        /// global. Any exception is swallowed, which leaves the global at the value loaded first.
        /// </summary>
        public static void GetServerMacAddressUpdateStatus()
        {
            try
            {
                // This load happens before the connectivity check, so the global is refreshed from
                // the store even when the device is offline.
                PELRARA.Utils.ServerMacAddressUpdateStatus = Convert.ToInt32(PELRARA.DB_Helper.getInstance().getServerMacAddressUpdateStatus());
                if (PELRARA.Utils.CheckNetworkConnectivity(true))
                {
                    // The two GetMACAddress calls, with "true" and "false", supply the old and new
                    // address values sent to the server.
                    String OldMacAddress = PELRARA.Utils.GetMACAddress("true");
                    String NewMacAddress = PELRARA.Utils.GetMACAddress("false");
                    // Once the stored status is MacAddressUpdated or
                    // MacAddressUpdated_MacAddressNotFound, the method returns here without any
                    // request, so those states are final as far as this method is concerned.
                    if (PELRARA.Utils.ServerMacAddressUpdateStatus == Convert.ToInt32(PELRARA.ServerMacAddressUpdateStatusCode.MacAddressUpdated_MacAddressNotFound) || PELRARA.Utils.ServerMacAddressUpdateStatus == Convert.ToInt32(PELRARA.ServerMacAddressUpdateStatusCode.MacAddressUpdated))
                    {
                        OldMacAddress = NewMacAddress;
                        return;
                    }
                    String LoginId = PELRARA.DB_Helper.getInstance().getStudentLoginID();
                    string pwd = PELRARA.DB_Helper.getInstance().getStudentLoginPassword();
                    // A missing login ID or password stops the method before any request. The
                    // status stays as loaded.
                    if (LoginId == null || pwd == null)
                        return;
                    ServerSettings serverSettings = PELRARA.DB_Helper.getInstance().getServerSettings();
                    String url = "http://" + serverSettings.getIP() + ":" + serverSettings.getPort().ToString() + "/Service.asmx/" + PELRARA.Utils.WebServiceMethods.updateMacAddress + "?OldMacAddress=" + java.net.URLEncoder.encode(OldMacAddress, "UTF-8")
                        + "&NewMacAddress=" + java.net.URLEncoder.encode(NewMacAddress, "UTF-8") + "&BuildNumber=" + java.net.URLEncoder.encode("Windows", "UTF-8") + "&ModelNumber=" + java.net.URLEncoder.encode("Windows-Build", "UTF-8")
                        + "&studentLoginId=" + java.net.URLEncoder.encode(LoginId, "UTF-8") + "&pwd=" + java.net.URLEncoder.encode(pwd, "UTF-8");

                    WebClient webClient = new WebClient();

                    System.IO.Stream stream = webClient.OpenRead(url);

                    System.IO.StreamReader streamReader = new System.IO.StreamReader(stream);

                    String Xml = streamReader.ReadToEnd();
                    stream.Close();

                    streamReader.Close();
                    XElement xe = XElement.Parse(Xml);

                    PELRARA.Utils.GenericNode genericNode = new PELRARA.Utils.GenericNode(xe);

                    Dictionary<string, string> responseDict = genericNode.getResult();

                    int status = Convert.ToInt32(responseDict["Status"].Trim());
                    // The package count decides between the not-found and updated outcomes when
                    // the server answers MacAddressNotFound.
                    int cnt = PELRARA.DB_Helper.getInstance().getPackageCount();

                    // From the stored MacAddressNotFound state, a server NotFound stays NotFound
                    // while packages exist, or becomes Updated when there are none. A server
                    // Updated becomes Updated, and any other reply falls back to NotFound. For
                    // example, stored NotFound, server NotFound and a package count of 0 give
                    // Updated, so the next call returns early above.
                    if (PELRARA.Utils.ServerMacAddressUpdateStatus == Convert.ToInt32(PELRARA.ServerMacAddressUpdateStatusCode.MacAddressNotFound))
                    {
                        if (status == Convert.ToInt32(PELRARA.ServerMacAddressUpdateStatusCode.MacAddressNotFound))
                        {
                            if (cnt > 0)
                            {
                                status = Convert.ToInt32(PELRARA.ServerMacAddressUpdateStatusCode.MacAddressNotFound);
                            }
                            else
                            {
                                status = Convert.ToInt32(PELRARA.ServerMacAddressUpdateStatusCode.MacAddressUpdated);
                            }
                        }
                        else if (status == Convert.ToInt32(PELRARA.ServerMacAddressUpdateStatusCode.MacAddressUpdated))
                        {
                            status = Convert.ToInt32(PELRARA.ServerMacAddressUpdateStatusCode.MacAddressUpdated);
                        }
                        else
                        {
                            status = Convert.ToInt32(PELRARA.ServerMacAddressUpdateStatusCode.MacAddressNotFound);
                        }
                    }
                    else if (PELRARA.Utils.ServerMacAddressUpdateStatus == Convert.ToInt32(PELRARA.ServerMacAddressUpdateStatusCode.MacAddressUpdated))
                    {
                        if (status == Convert.ToInt32(PELRARA.ServerMacAddressUpdateStatusCode.MacAddressNotFound))
                        {
                            status = Convert.ToInt32(PELRARA.ServerMacAddressUpdateStatusCode.MacAddressUpdated_MacAddressNotFound);
                        }
                        else if (status == Convert.ToInt32(PELRARA.ServerMacAddressUpdateStatusCode.MacAddressUpdated))
                        {
                            status = Convert.ToInt32(PELRARA.ServerMacAddressUpdateStatusCode.MacAddressUpdated);
                        }
                        else
                        {
                            status = Convert.ToInt32(PELRARA.ServerMacAddressUpdateStatusCode.MacAddressUpdated);
                        }
                    }
                    else if (PELRARA.Utils.ServerMacAddressUpdateStatus == Convert.ToInt32(PELRARA.ServerMacAddressUpdateStatusCode.MacAddressUpdated_MacAddressNotFound))
                    {
                        if (status == Convert.ToInt32(PELRARA.ServerMacAddressUpdateStatusCode.MacAddressNotFound))
                        {
                            status = Convert.ToInt32(PELRARA.ServerMacAddressUpdateStatusCode.MacAddressUpdated_MacAddressNotFound);
                        }
                        else if (status == Convert.ToInt32(PELRARA.ServerMacAddressUpdateStatusCode.MacAddressUpdated))
                        {
                            status = Convert.ToInt32(PELRARA.ServerMacAddressUpdateStatusCode.MacAddressUpdated);
                        }
                        else
                        {
                            status = Convert.ToInt32(PELRARA.ServerMacAddressUpdateStatusCode.MacAddressUpdated_MacAddressNotFound);
                        }
                    }
                    else
                    {
                        if (status == Convert.ToInt32(PELRARA.ServerMacAddressUpdateStatusCode.MacAddressNotFound))
                        {
                            if (cnt > 0)
                            {
                                status = Convert.ToInt32(PELRARA.ServerMacAddressUpdateStatusCode.MacAddressNotFound);
                            }
                            else
                            {
                                status = Convert.ToInt32(PELRARA.ServerMacAddressUpdateStatusCode.MacAddressUpdated);
                            }
                        }
                        else if (status == Convert.ToInt32(PELRARA.ServerMacAddressUpdateStatusCode.MacAddressUpdated))
                        {
                            status = Convert.ToInt32(PELRARA.ServerMacAddressUpdateStatusCode.MacAddressUpdated);
                        }
                    }
                    // The store is written first and the global second. If the store write throws,
                    // the global keeps the value loaded at the start.
                    PELRARA.DB_Helper.getInstance().setServerMacAddressUpdateStatus(status);
                    PELRARA.Utils.ServerMacAddressUpdateStatus = status;
                }
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Fetches player parameters for this device in a background task once MaxSyncHours hours
        /// have passed since the last stored sync, or at once when forced. It saves them only when
        /// the reply's Status is 1. Exceptions inside and outside the task are swallowed without
        /// logging.
        /// </summary>
        public static void GetPlayerParameters(bool IsForcedSync = false)
        {
            try
            {

                long currentTime = PELRARA.Utils.getCurrentDateTimeInmSec();
                double LastDateOnInDB = PELRARA.DB_Helper.getInstance().getLastPlayerParamsSyncedOn_mSec();
                double serverTimeDiff = (Convert.ToDouble(currentTime) - LastDateOnInDB);
                TimeSpan ts = TimeSpan.FromMilliseconds(serverTimeDiff);
                var maxSyncHours = (Convert.ToInt32(AppSettings.GetValueForKey("App2.config", "MaxSyncHours")));
                if (ts.TotalHours >= maxSyncHours || IsForcedSync == true)
                {
                    System.Threading.Tasks.Task.Run(() => {
                        try
                        {
                            if (PELRARA.Utils.CheckNetworkConnectivity(true))
                            {
                                String MacAddress = PELRARA.Utils.GetMACAddress(null);
                                // BuildNumber "Windows" and ModelNumber "Windows-Build" are fixed
                                // values sent with the MAC address.
                                String BuildNumber = "Windows";
                                String ModelNumber = "Windows-Build";
                                ServerSettings serverSettings = PELRARA.DB_Helper.getInstance().getServerSettings();
                                String url = "http://" + serverSettings.getIP() + ":" + serverSettings.getPort().ToString() + "/Service.asmx/" + PELRARA.Utils.WebServiceMethods.GetPlayerParameters + "?MacAddress=" + java.net.URLEncoder.encode(MacAddress, "UTF-8")
                                       + "&BuildNumber=" + java.net.URLEncoder.encode(BuildNumber, "UTF-8") + "&ModelNumber=" + java.net.URLEncoder.encode(ModelNumber, "UTF-8");

                                WebClient webClient = new WebClient();

                                System.IO.Stream stream = webClient.OpenRead(url);

                                System.IO.StreamReader streamReader = new System.IO.StreamReader(stream);

                                String Xml = streamReader.ReadToEnd();
                                stream.Close();

                                streamReader.Close();
                                XElement xe = XElement.Parse(Xml);

                                PELRARA.Utils.GenericNode genericNode = new PELRARA.Utils.GenericNode(xe);

                                Dictionary<string, string> responseDict = genericNode.getResult();

                                int status = Convert.ToInt32(responseDict["Status"].Trim());
                                // The sync time is written only together with the parameters,
                                // inside this branch. Any other Status leaves the old time in
                                // place, so the next call tries again.
                                if (status == 1) //Player parameters available, update in DB
                                {
                                    PELRARA.DB_Helper.getInstance().SetPlayerParameters(new PELRARA.TBL_METADATA()
                                    {
                                        Max_Screen_Size = Convert.ToInt32(responseDict["Max_Screen_Size"].Trim()),
                                        HDMI_VGA_Enabled = Convert.ToBoolean(responseDict["HDMI_VGA_Enabled"].Trim()),
                                        LastPlayerParamsSyncedOn = Convert.ToString(Convert.ToDouble(currentTime))
                                    });
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                        }
                    });
                }
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Replaces the stored live-stream list from the server in a background task once
        /// MaxSyncHours hours have passed since the last stored sync, or at once when forced.
        /// statusCode 1 or 2 first deletes every stored stream, and only status 1 then parses and
        /// saves new ones. Exceptions are swallowed without logging.
        /// </summary>
        public static void GetLiveStreamDetailsForPlayer(bool IsForcedSync = false)
        {
            try
            {
                long currentTime = PELRARA.Utils.getCurrentDateTimeInmSec();
                double LastDateOnInDB = PELRARA.DB_Helper.getInstance().getLastLiveStreamSyncedOn_mSec();
                double serverTimeDiff = (Convert.ToDouble(currentTime) - LastDateOnInDB);
                TimeSpan ts = TimeSpan.FromMilliseconds(serverTimeDiff);
                var stringValue = (Convert.ToInt32(AppSettings.GetValueForKey("App2.config", "MaxSyncHours")));
                if (ts.TotalHours >= stringValue || IsForcedSync == true)
                {
                    System.Threading.Tasks.Task.Run(() => {
                        try
                        {
                            if (PELRARA.Utils.CheckNetworkConnectivity(true))
                            {
                                List<string> activationCodes;
                                activationCodes = PELRARA.DB_Helper.getInstance().getActivationCodes();
                                // With no stored activation codes, no request is sent and stored
                                // streams stay as they are.
                                if (activationCodes.Count > 0)
                                {
                                    string actcodes = string.Join(",", activationCodes);
                                    ServerSettings serverSettings = PELRARA.DB_Helper.getInstance().getServerSettings();
                                    String LoginId = PELRARA.DB_Helper.getInstance().getStudentLoginID();
                                    string pwd = PELRARA.DB_Helper.getInstance().getStudentLoginPassword();
                                    // The login ID, password and comma-joined codes are each
                                    // encoded as UTF-8. QSParams is sent present but empty.
                                    String stringPMParams = "studentLoginId=" + java.net.URLEncoder.encode(LoginId, "UTF-8") + "&pwd=" + java.net.URLEncoder.encode(pwd, "UTF-8") + "&activationCodes=" + java.net.URLEncoder.encode(actcodes, "UTF-8") + "&QSParams=";
                                    String url = "http://" + serverSettings.getIP() + ":" + serverSettings.getPort().ToString() + "/Service.asmx/" + PELRARA.Utils.WebServiceMethods.GetLiveStreamDetailsForPlayer + "?" + stringPMParams;

                                    WebClient webClient = new WebClient();

                                    System.IO.Stream stream = webClient.OpenRead(url);

                                    System.IO.StreamReader streamReader = new System.IO.StreamReader(stream);

                                    String Xml = streamReader.ReadToEnd();
                                    stream.Close();

                                    streamReader.Close();
                                    XmlDocument doc = new XmlDocument();
                                    doc.LoadXml(Xml);

                                    // Item(0) returns null when no statusCode element exists, and
                                    // reading InnerText then throws into the outer catch of the
                                    // task.
                                    int statusCode = Convert.ToInt32(doc.GetElementsByTagName("statusCode").Item(0).InnerText.Trim());
                                    if (statusCode == 1 || statusCode == 2) //Live stream details available for player, update in DB
                                    {
                                        // The deletion happens before any parsing. If parsing
                                        // under status 1 then fails, the stored list stays empty
                                        // until a later sync succeeds.
                                        PELRARA.DB_Helper.getInstance().deleteLiveStream();
                                        // Under status 2 the list stays emptied, and the sync time
                                        // is not moved, so the next call repeats the request.
                                        if (statusCode == 1)
                                        {
                                            try
                                            {
                                                List<LiveStreamDetails> _result = new List<LiveStreamDetails>();
                                                // Each LSDP element describes one stream and is
                                                // re-parsed on its own for GenericNode.
                                                XmlNodeList n = doc.GetElementsByTagName("LSDP");
                                                foreach (XmlNode item in n)
                                                {
                                                    XElement xe = XElement.Parse(item.OuterXml.ToString());

                                                    PELRARA.Utils.GenericNode genericNode = new PELRARA.Utils.GenericNode(xe);

                                                    Dictionary<string, string> responseDict = genericNode.getResult();
                                                    _result.Add(new LiveStreamDetails()
                                                    {
                                                        activationCode = Convert.ToString(responseDict["activationCode"].Trim()),
                                                        liveId = Convert.ToInt32(responseDict["liveId"].Trim()),
                                                        subject = Convert.ToString(responseDict["subject"].Trim()),
                                                        description = Convert.ToString(responseDict["description"].Trim()),
                                                        date = (long)Convert.ToDouble(responseDict["date"].Trim()),
                                                        timeFrom = Convert.ToString(responseDict["timeFrom"].Trim()),
                                                        timeTo = Convert.ToString(responseDict["timeTo"].Trim()),
                                                        sourceProvider = Convert.ToInt32(responseDict["sourceProvider"].Trim()),
                                                        liveUrl = Convert.ToString(responseDict["liveUrl"].Trim()),
                                                        status = Convert.ToInt32(responseDict["status"].Trim()),
                                                        playerUrl = Convert.ToString(responseDict["playerUrl"].Trim())
                                                    });
                                                }

                                                // The sync time is stamped only when at least one
                                                // stream was parsed. A status 1 reply with no LSDP
                                                // elements deletes the list without stamping.
                                                if (_result.Count() > 0)
                                                {
                                                    PELRARA.DB_Helper.getInstance().SaveLiveStreamDetails(_result);
                                                    PELRARA.DB_Helper.getInstance().setLastLiveStreamSyncedOn(new PELRARA.TBL_METADATA()
                                                    {
                                                        LastLiveStreamSyncedOn = Convert.ToString(Convert.ToDouble(currentTime))
                                                    });
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                        }
                    });
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Fetches the list of screen capture applications in a background task once MaxSyncHours
        /// hours have passed since the last stored sync, or at once when forced. By default it
        /// sends the highest stored Id and appends what comes back. With clearApps true it sends 0
        /// and replaces the stored list. Exceptions are swallowed without logging.
        /// </summary>
        public static void GetScreenCaptureApps(bool IsForcedSync = false, bool clearApps = false)
        {
            try
            {
                long currentTime = PELRARA.Utils.getCurrentDateTimeInmSec();
                double LastDateOnInDB = PELRARA.DB_Helper.getInstance().getLastScreenCaptureAppsSyncedOn_mSec();
                double serverTimeDiff = (Convert.ToDouble(currentTime) - LastDateOnInDB);
                TimeSpan ts = TimeSpan.FromMilliseconds(serverTimeDiff);
                var maxSyncHours = (Convert.ToInt32(AppSettings.GetValueForKey("App2.config", "MaxSyncHours")));
                if (ts.TotalHours >= maxSyncHours || IsForcedSync == true)
                {
                    System.Threading.Tasks.Task.Run(() => {
                        try
                        {
                            if (PELRARA.Utils.CheckNetworkConnectivity(true))
                            {
                                // maxScreenId stays 0 when clearApps is true. Otherwise it holds
                                // the largest stored app Id, sent as Max_Id.
                                int maxScreenId = 0;
                                if(!clearApps)
                                    maxScreenId = PELRARA.DB_Helper.getInstance().getMaxScreenCaptureAppId();

                                ServerSettings serverSettings = PELRARA.DB_Helper.getInstance().getServerSettings();
                                // OS is fixed to "Windows", and QSParams is sent present but
                                // empty.
                                String stringPMParams = "Max_Id=" + java.net.URLEncoder.encode(maxScreenId.ToString(), "UTF-8") + "&OS=" + java.net.URLEncoder.encode("Windows", "UTF-8") + "&QSParams=";
                                String url = "http://" + serverSettings.getIP() + ":" + serverSettings.getPort().ToString() + "/Service.asmx/" + PELRARA.Utils.WebServiceMethods.GetScreenCaptureApps + "?" + stringPMParams;

                                WebClient webClient = new WebClient();

                                System.IO.Stream stream = webClient.OpenRead(url);

                                System.IO.StreamReader streamReader = new System.IO.StreamReader(stream);

                                String Xml = streamReader.ReadToEnd();
                                stream.Close();

                                streamReader.Close();
                                XmlDocument doc = new XmlDocument();
                                doc.LoadXml(Xml);

                                int statusCode = Convert.ToInt32(doc.GetElementsByTagName("statusCode").Item(0).InnerText.Trim());
                                // Only statusCode 1 is acted on. Any other code leaves both the
                                // stored list and the sync time unchanged.
                                if (statusCode == 1)
                                {
                                    try
                                    {
                                        List<ScreenCaptureAppsResponse> _result = new List<ScreenCaptureAppsResponse>();
                                        XmlNodeList n = doc.GetElementsByTagName("SCA");
                                        foreach (XmlNode item in n)
                                        {
                                            XElement xe = XElement.Parse(item.OuterXml);

                                            PELRARA.Utils.GenericNode genericNode = new PELRARA.Utils.GenericNode(xe);

                                            Dictionary<string, string> responseDict = genericNode.getResult();

                                            // A missing Id or AppName key, or a non-numeric Id,
                                            // throws into the inner catch and discards the whole
                                            // batch before anything is stored.
                                            _result.Add(new ScreenCaptureAppsResponse()
                                            {
                                                Id = Convert.ToInt32(responseDict["Id"].Trim()),
                                                AppName = responseDict["AppName"].Trim()
                                            });
                                        }

                                        // The stored list is cleared only when the reply carried
                                        // at least one app. An empty reply therefore never wipes
                                        // the list, even when clearApps is true.
                                        if (_result.Count() > 0)
                                        {
                                            if(clearApps)
                                                PELRARA.DB_Helper.getInstance().deleteScreenCaptureApps();
                                            PELRARA.DB_Helper.getInstance().AddScreenCaptureApps(_result);
                                            // The sync time is moved forward only after apps were
                                            // stored. A status 1 reply with no SCA elements leaves
                                            // the old time, so the next call asks again.
                                            PELRARA.DB_Helper.getInstance().setLastScreenCaptureAppsSyncedOn(new PELRARA.TBL_METADATA()
                                            {
                                                LastScreenCaptureAppsSyncedOn = Convert.ToString(Convert.ToDouble(currentTime))
                                            });
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                        }
                    });
                }
            }
            catch (Exception ex)
            {
            }
        }
    }
}
