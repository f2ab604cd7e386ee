/*
 * Runs the sign-in window. The constructor builds the two service URLs from stored server
 * settings, or from App2.config when those are incomplete, and may create a guest profile. It sets
 * the server-settings and register links and skips straight to the next window when a stored
 * profile already has a login ID. btnLogin_Click validates the fields, fetches the base API and
 * login method name from the service, then runs the request on a BackgroundWorker whose completion
 * handler depends on IsWebDashboard. Both handlers save the profile locally, may send a password
 * change, and end in launchDashboardMethod. The static isPopUpActive flag blocks the register,
 * forgot-password and server-settings links and the login button while the progress popup is open.
 */
using SHIELD;
using SHIELD.Helpers;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Windows;

namespace PELRARA
{
    /// <summary>
    /// Interaction logic for Login.xaml
    /// </summary>
    public partial class Login : Window
    {
        /// <summary>
        /// Progress popup shown while credentials are checked; closed by either completion handler,
        /// or in btnLogin_Click when the network check fails.
        /// </summary>
        ProgressBar pb;
        /// <summary>
        /// Static, so it is shared by every Login instance. It is set to true when the progress
        /// popup opens and back to false when login completes or the network check fails.
        /// </summary>
        public static bool isPopUpActive;
        /// <summary>
        /// Login ID taken from the web-login response; launchDashboardMethod passes it to
        /// DashboardWeb.
        /// </summary>
        string loginID;
        /// <summary>
        /// Read once, before the constructor body runs, and never reassigned here. The
        /// password-change URLs built from it therefore use the values as they were when the window
        /// was created.
        /// </summary>
        ServerSettings settings = DB_Helper.getInstance().getServerSettings();
        /// <summary>
        /// Holds the login request URL; worker_LoginCompleted overwrites it with the
        /// password-change URL when an old password is present.
        /// </summary>
        string url;
        StudentProfile profile;
        string baseUrl;
        string isDashboardWeb;
        string isServerSettingsChangeAllowed;
        /// <summary>
        /// Key under which a response carries the user's login ID, taken from the LoginIdNode
        /// setting.
        /// </summary>
        string loginidNode;
        string ServiceUrl;
        string getMethodUrl;
        bool isInternetAvailable = false;
        /// <summary>
        /// One-shot guard so launchDashboardMethod opens a following window at most once per Login
        /// instance.
        /// </summary>
        bool launchDashboard = true;
        public Login()
        {
            try
            {
                InitializeComponent();
                // Falls back to App2.config when no settings are stored, the IP is empty or null,
                // or the port is 0; the null test comes first so getIP is not called on null.
                if (settings == null || settings.getIP() == "" || settings.getIP() == null || settings.getPort() == 0)
                {
                    ServiceUrl = "http://" + AppSettings.GetValueForKey("App2.config", "IPAddress") + ":" + AppSettings.GetValueForKey("App2.config", "Port") + "/Service.asmx/GetBaseAPI";
                    getMethodUrl = "http://" + AppSettings.GetValueForKey("App2.config", "IPAddress") + ":" + AppSettings.GetValueForKey("App2.config", "Port") + "/Service.asmx/GetMethod";
                }
                else
                {
                    ServiceUrl = "http://" + settings.getIP() + ":" + settings.getPort() + "/Service.asmx/GetBaseAPI";
                    getMethodUrl = "http://" + settings.getIP() + ":" + settings.getPort() + "/Service.asmx/GetMethod";
                }
                Note.Text = $"*Kindly use your {AppSettings.GetValueForKey("App2.config", "AppDisplayName")} account credentials";

                // Auto login as STU Lite - if not forced
                StudentProfile cur_profile = DB_Helper.getInstance().getStudentProfile();
                // Guest profile is created only when no profile is stored, GuestMode is "1" after
                // trimming and lowercasing, and the App_Flag_FORCED_LOGIN resource is absent.
                if (cur_profile == null && AppSettings.GetValueForKey("App2.config", "GuestMode").Trim().ToLower() == "1" && Application.Current.Resources["App_Flag_FORCED_LOGIN"] == null)
                {
                   cur_profile = new StudentProfile("STU_lite", "STU Lite", "support@mail.example", "5550100000", "", "asd");
                    // The stored profile is re-read only when creation succeeds; otherwise
                    // cur_profile keeps the new object, whose non-empty login ID still triggers
                    // the auto-login branch below.
                    if (DB_Helper.getInstance().createStudentProfile(cur_profile))
                        cur_profile = DB_Helper.getInstance().getStudentProfile();
                }

                // Connectivity is sampled once here and reused for link visibility and for the
                // web-dashboard auto-login check.
                isInternetAvailable =Utils.CheckNetworkConnectivity(false);
                
                isDashboardWeb = AppSettings.GetValueForKey("App2.config", "IsWebDashboard");
                var IsStudentRegEnable = AppSettings.GetValueForKey("App2.config", "StudentRegButtonToBeVisible");
                loginidNode = AppSettings.GetValueForKey("App2.config", "LoginIdNode");

                //check If CD is connected to learning kiosk
                if (isDashboardWeb == "false")
                {
                    // Only runs when IsWebDashboard is exactly "false". It keeps ready fixed
                    // drives plus removable drives, whether or not they are ready.
                    var drives = DriveInfo.GetDrives().Where(drive => (drive.IsReady == true && drive.DriveType == DriveType.Fixed) || drive.DriveType == DriveType.Removable);
                    foreach (var item in drives)
                    {
                        // DriveInfo.ToString gives the root, such as "D:\", so MediaPath is
                        // appended straight after it.
                        if (Directory.Exists(item.ToString() + ConfigurationManager.AppSettings.Get("MediaPath")))
                        {
                            if (File.Exists(item?.ToString() + ConfigurationManager.AppSettings.Get("MediaPath") + "\\" + ConfigurationManager.AppSettings.Get("PkgInfo")))
                            {
                                // On the first drive holding the package file, the window is
                                // shown. Without connectivity the user is offered offline mode:
                                // Yes opens the next window and stops scanning, No moves on to the
                                // next drive. With connectivity scanning stops at once.
                                if (!Utils.CheckNetworkConnectivity(true))
                                {
                                    this.Show();
                                    MessageBoxResult re = MessageBox.Show("To use the application in Offline Mode Select Yes", "Offline/Online", MessageBoxButton.YesNo);
                                    if (re == MessageBoxResult.Yes)
                                    {
                                        // Opens the next window and closes this one, yet the
                                        // constructor keeps running after the break.
                                        launchDashboardMethod();
                                        break;
                                    }
                                }
                                else
                                {
                                    this.Show();
                                    break;
                                }
                            }
                        }
                    }
                }


                // Link visibility is only changed when connectivity was found; otherwise the XAML
                // defaults stay.
                if (isInternetAvailable)
                {
                    // The service returns its value under the "string" key; it is lowercased, so
                    // "True" also shows the link.
                    isServerSettingsChangeAllowed = Utils.callWebService(getMethodUrl + "?key=IsServerSettingsChangeAllowedInApp")["string"].ToLower();
                    if (isServerSettingsChangeAllowed == "true")
                        ServerSetting.Visibility = Visibility.Visible;
                    else
                        ServerSetting.Visibility = Visibility.Collapsed;
                    // Unlike the server setting above, this config value must be exactly "true" in
                    // lower case.
                    if (IsStudentRegEnable == "true")
                        RegisterBtn.Visibility = Visibility.Visible;
                    else
                        RegisterBtn.Visibility = Visibility.Collapsed;
                }


                // Auto-login: a stored profile with a non-blank login ID skips the form entirely.
                if (cur_profile != null && cur_profile.getLoginID() != null && cur_profile.getLoginID().Trim().Length > 0)
                {
                    // Same choice of next window as launchDashboardMethod, made directly here
                    // without the launchDashboard guard.
                    if (AppSettings.GetValueForKey("App2.config", "OnlinePlayerAfterLogin").ToLower() == "true")
                    {
                        var OnlinePlayerURL = AppSettings.GetValueForKey("App2.config", "OnlinePlayerUrl");
                        var onlineplayer = new OnlinePlayer(OnlinePlayerURL);
                        onlineplayer.Show();
                    }
                    else
                    {
                        if (isDashboardWeb == "true")
                        {
                            // The web dashboard needs the connectivity sampled above; without it
                            // the whole application shuts down.
                            if (isInternetAvailable == true)
                            {
                                var dashboardWeb = new DashboardWeb(cur_profile.getLoginID());
                                dashboardWeb.Show();
                            }
                            else
                            {
                                MessageBox.Show("No Internet Detected. Closing the Application", "No Internet");
                                Application.Current.Shutdown();
                            }

                        }
                        else
                        {
                            var adapter = new Adapter();
                            adapter.Show();
                        }
                    }
                    // Closes the form once the next window has been opened.
                    this.Close();
                }
                else
                {
                    // No usable profile, so the form is shown for manual sign-in.
                    this.Show();
                }

                // Warns only when no settings record exists at all; a stored record with an empty
                // IP does not trigger this message.
                ServerSettings server_settings = DB_Helper.getInstance().getServerSettings();
                if (server_settings == null)
                {
                    MessageBox.Show(this, "Please enter server details, before log-in.", "Server Configuration");
                }
            }
            catch (Exception ex)
            {
                // Any failure during setup is logged and swallowed, so the constructor never
                // throws.
                Utils.LogFile(ex.Message, ex.ToString());
            }
        }

        private void hpRegister_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Ignored while a login check is in progress.
                if (isPopUpActive == true)
                    return;

                // Registration replaces this window rather than returning to it.
                Register reg = new Register();
                reg.Show();
                this.Close();
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString());
            }
        }

        private void hpForgotPassword_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (isPopUpActive)
                    return;

                // This window is hidden and shown again when the forgot-password window closes.
                ForgotPassword window = new ForgotPassword();
                this.Hide();
                window.Show();
                window.Closed += (a, b) => { this.Show(); };
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString());
            }
        }

        private void btnLogin_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (isPopUpActive)
                    return;

                // Rejects empty or whitespace-only login ID and password.
                if (txtLoginId.Text == string.Empty || txtPwd.Password == string.Empty || txtLoginId.Text.Trim() == "" || txtPwd.Password.Trim() == "")
                {
                    Utils.ErrorDialog("Invalid", "Please fill in the details.");
                    return;
                }

                // Limits are checked on the untrimmed text: 100 characters for the login ID, 20
                // for the password.
                if (txtLoginId.Text.Length>100)
                {
                    Utils.ErrorDialog("Invalid", "Login Id Maximum length is 100.");
                    return;
                }

                if (txtPwd.Password.Length > 20)
                {
                    Utils.ErrorDialog("Invalid", "Password Maximum length is 20.");
                    return;
                }

                var lg = txtLoginId.Text;
                var pwd = txtPwd.Password;

                // Values are URL-encoded as UTF-8; for example "a b&c" becomes "a+b%26c". This
                // query string is only used by the non-web branch below.
                string post_Data = "studentLoginId=" + java.net.URLEncoder.encode(lg, "UTF-8") + "&pwd=" + java.net.URLEncoder.encode(pwd, "UTF-8");
                Utils utils = new Utils();
                // Re-read here so settings saved after the window was created are used.
                ServerSettings server_settings = DB_Helper.getInstance().getServerSettings();

                // Returns before the popup opens, so isPopUpActive stays false.
                if (server_settings == null)
                {
                    MessageBox.Show("Please enter server details, before log-in.", "Server Configuration");
                    return;
                }

                pb = new ProgressBar();
                pb.Owner = this;                
                pb.pbText.Content = "Verifying credentials.. please wait..";
                pb.Show();
                // From here until a completion handler runs, the guarded actions on this window do
                // nothing.
                isPopUpActive = true;

                // URLs are refreshed only when the stored settings are complete; otherwise the
                // constructor's URLs, possibly from App2.config, are kept.
                if ((server_settings.getIP() != "" && server_settings.getIP() != null) && server_settings.getPort() != 0)
                {
                    ServiceUrl = "http://" + server_settings.getIP() + ":" + server_settings.getPort() + "/Service.asmx/GetBaseAPI";
                    getMethodUrl = "http://" + server_settings.getIP() + ":" + server_settings.getPort() + "/Service.asmx/GetMethod";
                }

                // Without connectivity the popup closes, both fields are cleared and the window is
                // unblocked.
                if (!Utils.CheckNetworkConnectivity(true))
                {
                    this.pb.Close();
                    txtLoginId.Text = string.Empty;
                    txtPwd.Password = string.Empty;
                    isPopUpActive = false;
                    return;
                }

                // Both calls run on the UI thread before the worker starts: one gives the base API
                // address, the other the name of the login method.
                baseUrl = Utils.callWebService(ServiceUrl)["string"];
                string CheckLoginMethod = Utils.callWebService(getMethodUrl + "?key=CheckLogin")["string"];

                BackgroundWorker worker = new BackgroundWorker();
                worker.WorkerReportsProgress = true;

                if (isDashboardWeb == "true")
                {
                    url = string.Format("{2}" + CheckLoginMethod + "?username={0}&password={1}", java.net.URLEncoder.encode(txtLoginId.Text, "UTF-8"), java.net.URLEncoder.encode(txtPwd.Password, "UTF-8"), baseUrl);
                    // utils.Post runs on the worker thread; whatever it leaves in the result
                    // reaches worker_LoginCompleted as e.Result.
                    worker.DoWork += new DoWorkEventHandler(utils.Post);
                    worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_LoginCompleted);
                    worker.RunWorkerAsync(argument: url);
                }
                else
                {
                    // Non-web mode calls the service's LOGIN method directly with the
                    // studentLoginId and pwd query built above.
                    url = "http://" + server_settings.getIP() + ":" + server_settings.getPort() + "/Service.asmx/" + Utils.WebServiceMethods.LOGIN + "?" + post_Data;
                    worker.DoWork += new DoWorkEventHandler(utils.callWebService);
                    worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_LoginCompletedForOffline);
                    worker.RunWorkerAsync(argument: url);
                }
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString());
            }
        }

        private void worker_LoginCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                // The worker result is expected to be a string dictionary or null.
                var result = (Dictionary<string, string>)e.Result;
                var loginidNode = this.loginidNode;
               
                // Unblocks the window and closes the popup before the response is examined.
                isPopUpActive = false;
                pb.Close();

                if (result != null)
                {
                    // A single-entry response is padded with an empty login ID, so the lookup
                    // below takes the error branch instead of throwing.
                    if (result.Count == 1)
                        result.Add(loginidNode, "");
                    // A non-empty login ID under the configured key means the login succeeded.
                    if (result[loginidNode] != "")
                    {
                        this.loginID = result[loginidNode];
                        var pwd = txtPwd.Password;
                        // Flags stored in application resources for the windows opened next.
                        Application.Current.Resources["App_Flag_DataUploadRequired"] = true;
                        Application.Current.Resources["App_Flag_DataDownloadRequired"] = true;
                        // If connectivity is gone at this point, nothing more happens and this
                        // window stays open.
                        if (Utils.CheckNetworkConnectivity(true))
                        {
                            Utils utils = new Utils();
                            BackgroundWorker worker = new BackgroundWorker();
                            worker.WorkerReportsProgress = true;

                            // A non-empty old password held by DashboardWeb causes a
                            // password-change request to be sent.
                            string old_pwd = DashboardWeb.studentOldPassword;

                            // On the first login on this machine, a local profile is created from
                            // the response's user_name and user_email and the typed password.
                            profile = DB_Helper.getInstance().getStudentProfile(loginID);
                            if (profile == null)
                            {
                                profile = new StudentProfile(loginID, result["user_name"], result["user_email"], "", "", pwd);
                                DB_Helper.getInstance().createStudentProfile(profile);
                            }
                           
                            // When old_pwd is empty, url still holds the login request from
                            // btnLogin_Click, and that is what the worker below sends.
                            if (old_pwd != "")
                            {
                                string post_Data2 = "oldpassword=" + java.net.URLEncoder.encode(old_pwd, "UTF-8") + "&newpassword=" + java.net.URLEncoder.encode(pwd, "UTF-8") + "&StudentLoginId=" + java.net.URLEncoder.encode(loginID, "UTF-8");
                                // Built from the settings field captured at construction, not from
                                // the settings re-read at login.
                                url = "http://" + settings.getIP() + ":" + settings.getPort() + "/Service.asmx/" + Utils.WebServiceMethods.changeStudentPassword + "?" + post_Data2;
                            }

                          
                            // No completion handler is attached, so the response is not read; the
                            // next window opens without waiting for it.
                            worker.DoWork += new DoWorkEventHandler(utils.callWebService);
                            worker.RunWorkerAsync(argument: url);
                            launchDashboardMethod();
                        }
                    }
                    else
                    {
                        // A failed login shows the server's errorMessage value.
                        MessageBox.Show(result["errorMessage"]);
                    }
                }
                else
                {
                    // A null result means the response could not be read as a dictionary.
                    MessageBox.Show("Error in server response. \nPlease check server settings and try again.", "Oops...");
                }
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString());
            }
        }

        private void worker_LoginCompletedForOffline(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                var result = (Dictionary<string, string>)e.Result;
                // The service marks acceptance under the "Valid" key with the value "true".
                var loginidNode2 = "Valid";
                isPopUpActive = false;
                pb.Close();

                if (result != null)
                {
                    // Same padding as the web handler: a one-entry response gets an empty "Valid",
                    // so it falls through to the Message branch.
                    if (result.Count == 1)
                        result.Add(loginidNode2, "");
                    if (result[loginidNode2] == "true")
                    {
                        // After validation, the login ID is read under the configured LoginIdNode
                        // key.
                        loginidNode2 = loginidNode;
                        if (result[loginidNode2] != "")
                        {
                            string loginid = result[loginidNode2];
                            var pwd = txtPwd.Password;

                            bool is_from_cd_lms = false;

                            Application.Current.Resources["App_Flag_DataUploadRequired"] = true;
                            Application.Current.Resources["App_Flag_DataDownloadRequired"] = true;
                            if (Utils.CheckNetworkConnectivity(true))
                            {
                                // With no local profile, UpdateProfile is constructed and this
                                // window closes, but execution still continues to the password
                                // change and launchDashboardMethod below.
                                profile = DB_Helper.getInstance().getStudentProfile(loginid);
                                if (profile == null)
                                {
                                    Utils.justLogin(true);
                                    new UpdateProfile(loginid, pwd, is_from_cd_lms);
                                    this.Close();
                                }

                                Utils utils = new Utils();
                                BackgroundWorker worker = new BackgroundWorker();
                                worker.WorkerReportsProgress = true;
                                // The old password comes from Adapter's static field; the change
                                // request is sent only when it is non-empty.
                                string old_pwd = Adapter.studentOldPassword_Adapater;
                                if (old_pwd != "")
                                {
                                    string post_Data2 = "oldpassword=" + java.net.URLEncoder.encode(old_pwd, "UTF-8") + "&newpassword=" + java.net.URLEncoder.encode(pwd, "UTF-8") + "&StudentLoginId=" + java.net.URLEncoder.encode(loginid, "UTF-8");
                                    // Uses a local URL, so the url field keeps the login request.
                                    var   url2 = "http://" + settings.getIP() + ":" + settings.getPort() + "/Service.asmx/" + Utils.WebServiceMethods.changeStudentPassword + "?" + post_Data2;
                                    worker.DoWork += new DoWorkEventHandler(utils.callWebService);
                                    worker.RunWorkerAsync(argument: url2);
                                }
                                launchDashboardMethod();
                            }
                        }
                        else
                        {
                            MessageBox.Show("Error in server response. \nPlease check server settings and try again.", "Oops...");
                            Utils.LogFile("LoginID value not present", "Completing LoginScreen");
                        }
                    }
                    else
                    {
                        // A rejection shows the server's Message value.
                        MessageBox.Show(result["Message"]);
                    }
                }
                else
                {
                    // A null result means the response could not be read as a dictionary.
                    MessageBox.Show("Error in server response. \nPlease check server settings and try again.", "Oops...");
                }
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString());
            }
        }

        private void launchDashboardMethod()
        {
            try
            {
                // Only the first call opens a window; later calls just close this one.
                if (launchDashboard == true)
                {
                    launchDashboard = false;
                    if (AppSettings.GetValueForKey("App2.config", "OnlinePlayerAfterLogin").ToLower() == "true")
                    {
                        var OnlinePlayerURL = AppSettings.GetValueForKey("App2.config", "OnlinePlayerUrl");
                        var onlineplayer = new OnlinePlayer(OnlinePlayerURL);
                        onlineplayer.Show();
                    }
                    else
                    {
                        if (isDashboardWeb == "true")
                        {
                            // Uses the login ID stored by worker_LoginCompleted.
                            new DashboardWeb(loginID);
                        }
                        else
                        {
                            var adapter = new Adapter();
                            adapter.Show();
                        }
                    }
                }

                // Runs whether or not a window was opened above.
                this.Close();
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString());
            }
        }

        private void hpServerSettings_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (isPopUpActive)
                    return;

                // The settings window is owned by this one, which is hidden until it closes.
                var window = new ServerSettingsWindow();
                window.Owner = this;
                Hide();
                window.Show();
                window.Closed += (a, b) =>
                {
                    this.Show();
                };
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString());
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
        }

        private void hpAboutApp_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The About details come from App2.config; this link is not blocked by
                // isPopUpActive.
                var ClientName = AppSettings.GetValueForKey("App2.config", "ClientName");
                var currentVersion = AppSettings.GetValueForKey("App2.config", "AppVersion");
                var SupportMail = AppSettings.GetValueForKey("App2.config", "SupportMail");
                var MobileNo = AppSettings.GetValueForKey("App2.config", "MobileNo");
                var Timings = AppSettings.GetValueForKey("App2.config", "Timings");
                var PoweredBy = AppSettings.GetValueForKey("App2.config", "PoweredBy");
                // If no server settings are stored, calling getIP on null throws; the exception is
                // logged and the dialog does not open.
                var setting_of_app = DB_Helper.getInstance().getServerSettings();
                var ip_address = setting_of_app.getIP();
                var port_addres = setting_of_app.getPort().ToString() ?? "";

                    var AboutDWeb = new SHIELD.About();
                    AboutDWeb.lblClientName.Text = ClientName;
                    AboutDWeb.lblcurrentVersion.Text = "v " + currentVersion;
                    AboutDWeb.lblnContactus.Text = "Contact us:";
                    AboutDWeb.lblEmail.Text = "Email: " + SupportMail;
                    AboutDWeb.lblMobile.Text = "Mobile: " + MobileNo;
                    AboutDWeb.lblTimings.Text = Timings;
                    AboutDWeb.lblPoweredBy.Text = PoweredBy;
                    AboutDWeb.lblCopyright.Text = "© Copyright Northwind Studio 2018";
                    AboutDWeb.Owner = this;
                    // Modal: this window stays blocked until the About dialog closes.
                    AboutDWeb.ShowDialog();
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString());
            }
        }

        /// <summary>
        /// Returns true when a check fails and a warning has been shown. Returns false when every
        /// check passes, or when an exception is swallowed by the empty catch.
        /// </summary>
        bool fnCheckRecodersAndMonitors()
        {
            try
            {
                // If Aero is off, Utils.DisableAero(false) is called and the state is checked
                // again; the warning appears only if Aero is still off.
                if (!Utils.checkAeroEnabled())
                {
                    Utils.DisableAero(false);
                    if (!Utils.checkAeroEnabled())
                    {
                        MessageBox.Show("Windows Aero theme has to be enabled for content playback.\nTo enable it, follow steps as below.\n1. Right click on 'desktop'\n2. Select 'Personalize'\n3. select 'Theme settings'\n4. Select any of theme under 'Windows Default Themes' / 'Aero Themes'"
                      , "Windows Aero theme disabled!", MessageBoxButton.OK, MessageBoxImage.Hand);
                        return true;
                    }
                }

                // A value that is not a number throws here, which ends in the catch and returns
                // false.
                var maxallowedscreens = Convert.ToInt32(AppSettings.GetValueForKey("App2.config", "MaxAllowedScreens"));

                //To avoide more than one monitor
                if (ScreenDetector.GetDesktopMonitorsCount() > maxallowedscreens)
                {
                    MessageBox.Show("You are running app in multiple monitor(s)" +
                        "\nMaximum " + maxallowedscreens + " monitor(s) are allolwed" +
                        "\nPlease disconnect others and try again."
                        , "multiple monitor(s) detected", MessageBoxButton.OK, MessageBoxImage.Hand);
                    return true;
                }
                bool isBigScreenDetected = false;
                // Each monitor's physical size is converted from millimetres to inches and
                // compared with the limit from the stored metadata.
                int Max_Screen_Size = DB_Helper.getInstance().getMetaData().Max_Screen_Size;
                foreach (var item in ScreenDetector.GetDesktopMonitorsPhysicalSize())
                {
                    if (ScreenDetector.GetMonitorSizeInMMToInches(item) > Max_Screen_Size)
                    {
                        isBigScreenDetected = true;
                        // One oversized monitor is enough to fail the check.
                        break;
                    }
                }

                if (isBigScreenDetected)
                {
                    MessageBox.Show("You are running app in large monitor(s)" +
                        "\nMaximum " + Max_Screen_Size + " inches monitor(s) are allolwed" +
                        "\nPlease connect to monitor(s) with allowed size and try again."
                        , "Large monitor(s) detected", MessageBoxButton.OK, MessageBoxImage.Hand);
                    return true;
                }



                // To avoid Screen Recording
                CheckvideoForCapturingApps.clearApps();
                // The list is cleared first so earlier results are not counted. Each detected
                // app's key is listed, one per line, in the warning.
                var activeVideoRecoders = CheckvideoForCapturingApps.checkVideoRecorders();
                if (activeVideoRecoders.Count > 0)
                {
                    string appNames = string.Join(",\n", activeVideoRecoders.Select(x => x.Key));
                    MessageBox.Show("SHIELD detected a screen recording / video capturing application by name\n" + appNames + "\nThis needs to be closed while running SHIELD.",
                        "Active Video Recorder", MessageBoxButton.OK, MessageBoxImage.Hand);
                    return true;
                }
            }
            catch (Exception)
            {
            }
            // Reached when every check passes or after an exception.
            return false;
        }
    }
}
