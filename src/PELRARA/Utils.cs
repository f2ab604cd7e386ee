using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using SHIELD.Helpers;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;

namespace PELRARA
{
    /// <summary>
    /// Common helpers: device address, time, log file, server calls, Windows settings.
    /// Only ErrorDialog, ExitApp and justLogin name WPF types.
    /// </summary>
    public class Utils
    {
        private static readonly object logLock = new object();
        private static string currentMacAddress;
        private static string earlierMacAddress;
        private static bool? isDeviceEnabled;
        private static bool isJustLoggedIn;
        private static readonly HashSet<string> createdExtensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// The device's network address, the key the local data is encrypted with and the id the
        /// server knows the device by.
        /// "true" gives the address as the earlier scheme took it: the first adapter, in the order
        /// the system lists them, that has an address, as plain hex ("001A2B3C4D5E").
        /// "false" or null gives the current one: of the adapters that are not loopback or tunnel
        /// and have a 6-byte non-zero address, the one with the lowest id, as hex pairs joined
        /// with '-' ("00-1A-2B-3C-4D-5E"). Whether the adapter is up does not matter, so the
        /// address stays the same when the network goes down.
        /// With no such adapter, both are taken from a hash of the machine name.
        /// Worked out once per run.
        /// </summary>
        public static string GetMACAddress(string arg = null)
        {
            if (arg != null && arg.Trim().ToLower() == "true")
            {
                if (earlierMacAddress == null)
                {
                    string address = "";
                    try
                    {
                        NetworkInterface adapter = NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(n => n.GetPhysicalAddress().GetAddressBytes().Length > 0);
                        if (adapter != null)
                            address = adapter.GetPhysicalAddress().ToString();
                    }
                    catch (Exception) { }
                    earlierMacAddress = address != "" ? address : string.Concat(MachineNameAddress().Select(b => b.ToString("X2")));
                }
                return earlierMacAddress;
            }

            if (currentMacAddress == null)
            {
                byte[] bytes = null;
                try
                {
                    NetworkInterface adapter = NetworkInterface.GetAllNetworkInterfaces()
                        .Where(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback && n.NetworkInterfaceType != NetworkInterfaceType.Tunnel)
                        .Where(n => n.GetPhysicalAddress().GetAddressBytes().Length == 6 && n.GetPhysicalAddress().GetAddressBytes().Any(b => b != 0))
                        .OrderBy(n => n.Id, StringComparer.Ordinal)
                        .FirstOrDefault();
                    if (adapter != null)
                        bytes = adapter.GetPhysicalAddress().GetAddressBytes();
                }
                catch (Exception) { }
                currentMacAddress = string.Join("-", (bytes ?? MachineNameAddress()).Select(b => b.ToString("X2")));
            }
            return currentMacAddress;
        }

        private static byte[] MachineNameAddress()
        {
            using (MD5 md5 = MD5.Create())
            {
                return md5.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName)).Take(6).ToArray();
            }
        }

        /// <summary>
        /// Now, in milliseconds since 1 Jan 1970 UTC.
        /// </summary>
        public static long Millis
        {
            get { return (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds; }
        }

        public static long getCurrentDateTimeInmSec()
        {
            return Millis;
        }

        /// <summary>
        /// Milliseconds since 1 Jan 1970 UTC (as text) to local time.
        /// </summary>
        public static DateTime getDateTimeFromMills(string millis)
        {
            return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(Convert.ToDouble(millis)).ToLocalTime();
        }

        /// <summary>
        /// Appends a line to log.txt in the folder of the database. Never throws.
        /// </summary>
        public static void LogFile(string message, string source, string details = "")
        {
            try
            {
                string logPath = Path.Combine(Path.GetDirectoryName(DB_Helper.DB_NAME), "log.txt");
                lock (logLock)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(logPath));
                    File.AppendAllText(logPath, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\t" + message + "\t" + source + "\t" + details + Environment.NewLine);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Whether the configured server accepts a connection within 3 seconds. When it does not
        /// and showMessage is true, the user is told.
        /// </summary>
        public static bool CheckNetworkConnectivity(bool showMessage)
        {
            bool connected = false;
            try
            {
                ServerSettings settings = DB_Helper.getInstance().getServerSettings();
                if (settings != null && !string.IsNullOrEmpty(settings.getIP()) && settings.getPort() != 0)
                {
                    using (TcpClient client = new TcpClient())
                    {
                        connected = client.ConnectAsync(settings.getIP(), settings.getPort()).Wait(3000) && client.Connected;
                    }
                }
            }
            catch (Exception)
            {
                connected = false;
            }

            try
            {
                if (!connected && showMessage)
                    ErrorDialog("No Network", "Unable to reach the server.\nPlease check your network connection and the server settings.");
            }
            catch (Exception ex)
            {
                LogFile(ex.Message, "CheckNetworkConnectivity");
            }
            return connected;
        }

        /// <summary>
        /// GET url and read the server's XML answer: a root element without child elements (the
        /// lone &lt;string&gt; of GetMethod and GetBaseAPI) under its own name, else each child
        /// element of the root by its name. On failure the dictionary is empty.
        /// </summary>
        public static Dictionary<string, string> callWebService(string url)
        {
            try
            {
                return getXmlAnswer(url);
            }
            catch (Exception ex)
            {
                LogFile(ex.Message, "callWebService", url);
                return new Dictionary<string, string>();
            }
        }

        /// <summary>
        /// BackgroundWorker handler: e.Argument is the URL; e.Result the answer as callWebService(url)
        /// reads it, or null on failure.
        /// </summary>
        public void callWebService(object sender, DoWorkEventArgs e)
        {
            try
            {
                e.Result = getXmlAnswer(e.Argument.ToString());
            }
            catch (Exception ex)
            {
                LogFile(ex.Message, "callWebService", Convert.ToString(e.Argument));
                e.Result = null;
            }
        }

        private static Dictionary<string, string> getXmlAnswer(string url)
        {
            string xml;
            using (WebClient webClient = new WebClient())
            {
                webClient.Encoding = Encoding.UTF8;
                xml = webClient.DownloadString(url);
            }
            XElement root = XElement.Parse(xml);
            if (!root.HasElements)
                return new Dictionary<string, string> { { root.Name.LocalName, root.Value } };
            return new GenericNode(root).getResult();
        }

        /// <summary>
        /// BackgroundWorker handler: POSTs to the URL in e.Argument; e.Result holds the top-level
        /// fields of the JSON answer as text, or null on failure.
        /// </summary>
        public void Post(object sender, DoWorkEventArgs e)
        {
            try
            {
                JObject answer = JObject.Parse(SHIELD.WebApiCall.Post(e.Argument.ToString(), "", "", "POST"));
                Dictionary<string, string> result = new Dictionary<string, string>();
                foreach (JProperty property in answer.Properties())
                {
                    if (property.Value.Type == JTokenType.Null)
                        result[property.Name] = "";
                    else if (property.Value.Type == JTokenType.String)
                        result[property.Name] = (string)property.Value;
                    else
                        result[property.Name] = property.Value.ToString(Newtonsoft.Json.Formatting.None);
                }
                e.Result = result;
            }
            catch (Exception ex)
            {
                LogFile(ex.Message, "Post", Convert.ToString(e.Argument));
                e.Result = null;
            }
        }

        /// <summary>
        /// An XML element's child elements, by name, with their text. Where a name repeats, the
        /// first one counts.
        /// </summary>
        public class GenericNode
        {
            private XElement element;

            public GenericNode(XElement element)
            {
                this.element = element;
            }

            public Dictionary<string, string> getResult()
            {
                Dictionary<string, string> result = new Dictionary<string, string>();
                foreach (XElement child in element.Elements())
                {
                    if (!result.ContainsKey(child.Name.LocalName))
                        result.Add(child.Name.LocalName, child.Value);
                }
                return result;
            }
        }

        /// <summary>
        /// The server's web methods (Service.asmx/&lt;name&gt;).
        /// </summary>
        public static class WebServiceMethods
        {
            public const string SubmitTestResults = "SubmitTestResults";
            public const string UpdateTotalCourseDuration = "UpdateTotalCourseDuration";
            public const string GetStudentDashboardTestDetails = "GetStudentDashboardTestDetails";
            public const string CheckStudentDeviceEnabled = "CheckStudentDeviceEnabled";
            public const string CheckStudentBulkLicenseEnabled = "CheckStudentBulkLicenseEnabled";
            public const string updateMacAddress = "updateMacAddress";
            public const string GetPlayerParameters = "GetPlayerParameters";
            public const string GetLiveStreamDetailsForPlayer = "GetLiveStreamDetailsForPlayer";
            public const string GetScreenCaptureApps = "GetScreenCaptureApps";
            public const string LOGIN = "LOGIN";
            public const string changeStudentPassword = "changeStudentPassword";
            public const string CHECK_WINDOWS_APP_VERSION = "CHECK_WINDOWS_APP_VERSION";
            public const string GET_PROFILE = "GET_PROFILE";
            public const string RegisterStudentWeb = "RegisterStudentWeb";
            public const string ValidateStudentAccessForCourseAndDevice = "ValidateStudentAccessForCourseAndDevice";
            public const string ValidateTokenAndActivationCodeforCourse = "ValidateTokenAndActivationCodeforCourse";
            public const string GenerateLicenseWeb = "GenerateLicenseWeb";
            public const string CheckTokenAndActivationCodeforCourses = "CheckTokenAndActivationCodeforCourses";
            public const string ForgotPassword = "ForgotPassword";
        }

        /// <summary>
        /// Whether the server last said this device is enabled. Until a check sets it, it is the
        /// answer stored in the database.
        /// </summary>
        public static bool IsDeviceEnabled_gbl
        {
            get
            {
                if (isDeviceEnabled == null)
                    isDeviceEnabled = DB_Helper.getInstance().IsDeviceEnabled();
                return isDeviceEnabled.Value;
            }
            set { isDeviceEnabled = value; }
        }

        public static int ServerMacAddressUpdateStatus { get; set; }

        public static void ErrorDialog(string caption, string message)
        {
            System.Windows.MessageBox.Show(message, caption, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
        }

        /// <summary>
        /// Ends the program because this device is not enabled; with showMessage the user is told
        /// why first. The process ends here, so no code after the call runs.
        /// </summary>
        public static void ExitApp(bool showMessage)
        {
            if (showMessage)
                ErrorDialog("Device disabled", "This device is not enabled to use the application.\nPlease contact the support team.");
            if (System.Windows.Application.Current != null)
                System.Windows.Application.Current.Shutdown();
            Environment.Exit(0);
        }

        /// <summary>
        /// Marks that the student has just signed in (kept for the run; nothing reads it yet).
        /// </summary>
        public static void justLogin(bool value)
        {
            isJustLoggedIn = value;
        }

        [DllImport("dwmapi.dll")]
        private static extern int DwmIsCompositionEnabled(out bool enabled);

        [DllImport("dwmapi.dll")]
        private static extern int DwmEnableComposition(uint uCompositionAction);

        /// <summary>
        /// Whether Windows desktop composition (Aero) is on; false where it is not available.
        /// </summary>
        public static bool checkAeroEnabled()
        {
            try
            {
                bool enabled;
                return DwmIsCompositionEnabled(out enabled) == 0 && enabled;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Turns desktop composition off (true) or on (false); nothing where it is not available.
        /// </summary>
        public static void DisableAero(bool disable)
        {
            try
            {
                DwmEnableComposition(disable ? 0u : 1u);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Registers the extension (".xyz") of decrypted files for the current user
        /// (HKCU\Software\Classes\.xyz), unless it is already registered. Nothing off Windows.
        /// </summary>
        public static void ReadAndCreateExtension(string extension)
        {
            try
            {
                if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                    return;
                using (RegistryKey existing = Registry.CurrentUser.OpenSubKey(@"Software\Classes\" + extension))
                {
                    if (existing != null)
                        return;
                }
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\Classes\" + extension))
                {
                    lock (createdExtensions)
                        createdExtensions.Add(extension);
                }
            }
            catch (Exception ex)
            {
                LogFile(ex.Message, "ReadAndCreateExtension", extension);
            }
        }

        /// <summary>
        /// Removes an extension that ReadAndCreateExtension registered; others stay untouched.
        /// </summary>
        public static void DeleteExtension(string extension)
        {
            try
            {
                lock (createdExtensions)
                {
                    if (!createdExtensions.Remove(extension))
                        return;
                }
                Registry.CurrentUser.DeleteSubKeyTree(@"Software\Classes\" + extension, false);
            }
            catch (Exception ex)
            {
                LogFile(ex.Message, "DeleteExtension", extension);
            }
        }

        public static double ConvertBytesToMegabytes(long bytes)
        {
            return Math.Round(bytes / 1024d / 1024d, 2);
        }

        /// <summary>
        /// A file to fetch in the background: from url to destination, with handlers for progress
        /// and completion (sender is the WebClient; its QueryString["fileName"] is the destination).
        /// </summary>
        public class Download
        {
            public string url;
            public string destination;
            public Action<object, AsyncCompletedEventArgs> DownloadCompleted;
            public Action<object, DownloadProgressChangedEventArgs> DownloadProgressChanged;
        }

        public static void downloadFileAsync(Download download)
        {
            WebClient webClient = new WebClient();
            webClient.QueryString.Add("fileName", download.destination);
            webClient.DownloadFileCompleted += (sender, e) =>
            {
                download.DownloadCompleted?.Invoke(sender, e);
                ((WebClient)sender).Dispose();
            };
            webClient.DownloadProgressChanged += (sender, e) => download.DownloadProgressChanged?.Invoke(sender, e);
            webClient.DownloadFileAsync(new Uri(download.url), download.destination);
        }
    }
}
