/*
 * Fills a package list from DB_Helper and lets the user open a package, add packages from the
 * drives, or log out. A static isPopUpActive flag is set while a package window or the
 * add-packages progress window is up, and cleared when that window closes or the add finishes.
 * Open, add and logout each return at once while the flag is set, so only one of them runs at a
 * time. Opening hides this window until FoldersNFilesAdapter closes, then reloads the list. Adding
 * scans the drives on a BackgroundWorker and reloads the list when done. Logout clears the stored
 * profile and hands over to a new Login.
 */
using SHIELD.Helpers;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.IO;
using System.Windows;
using System.Windows.Input;

namespace PELRARA
{
    /// <summary>
    /// Interaction logic for Adapter.xaml: the offline library. Lists the imported packages, opens
    /// one in FoldersNFilesAdapter when its dates and licence allow, adds the packages found on the
    /// drives (PackageImporter) and logs out.
    /// </summary>
    public partial class Adapter : Window
    {
        public static string VERIFIED_TOKEN;
        public static string VERIFIED_ACTIVATION_CODE;
        /// <summary>
        /// Set at logout to the stored login password just before the profile is deleted, or to ""
        /// when none is stored.
        /// </summary>
        public static string studentOldPassword_Adapater = "";
        /// <summary>
        /// While true, the open, add-packages and logout handlers do nothing. Being static, it
        /// stays set across Adapter instances.
        /// </summary>
        public static bool isPopUpActive = false;
        /// <summary>
        /// Progress window of the running package add. It is replaced on each add and closed by the
        /// worker's completion handler.
        /// </summary>
        ProgressBar pb;

        /// <summary>
        /// One row of lvPackages. The dates are the strings getStartNExpiryDate returns, or "" when
        /// it returns null. Licence reads "Disabled" only when isPackageEnabled reports the package
        /// off.
        /// </summary>
        public class PackageItem
        {
            public string Name { get; set; }
            public string Path { get; set; }
            public string StartDate { get; set; }
            public string ExpiryDate { get; set; }
            public string Licence { get; set; }
        }

        public Adapter()
        {
            InitializeComponent();
            LoadPackages();
        }

        private void LoadPackages()
        {
            try
            {
                // A fresh list is built on every call and assigned as ItemsSource, so a reload
                // replaces the rows instead of appending to them.
                List<PackageItem> items = new List<PackageItem>();
                foreach (var package in DB_Helper.getInstance().getPackages())
                {
                    // The result is read as [start, expiry]: element 0 fills StartDate and element
                    // 1 fills ExpiryDate.
                    List<string> dates = DB_Helper.getInstance().getStartNExpiryDate(package.Item1, package.Item2);
                    items.Add(new PackageItem
                    {
                        Name = package.Item1,
                        Path = package.Item2,
                        StartDate = dates != null ? dates[0] : "",
                        ExpiryDate = dates != null ? dates[1] : "",
                        Licence = DB_Helper.getInstance().isPackageEnabled(package.Item1, package.Item2) ? "" : "Disabled"
                    });
                }
                lvPackages.ItemsSource = items;
            }
            catch (Exception ex)
            {
                // On any failure the list keeps its previous rows; the error is only logged.
                Utils.LogFile(ex.Message, ex.ToString());
            }
        }

        private void btnOpen_Click(object sender, RoutedEventArgs e)
        {
            OpenPackage(lvPackages.SelectedItem as PackageItem);
        }

        private void lvPackages_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            OpenPackage(lvPackages.SelectedItem as PackageItem);
        }

        /// <summary>
        /// Checks the package's dates first and its licence second. Either failure shows a message
        /// and leaves this window as it is.
        /// </summary>
        private void OpenPackage(PackageItem item)
        {
            try
            {
                // No selection, or another popup already up: the request is ignored without a
                // message.
                if (item == null || isPopUpActive)
                    return;

                // resultCode 0 means the package has no dates, so no window to hold it to.
                Result result = DB_Helper.getInstance().isPackageValidToOpenNew(item.Name, item.Path);
                if (result.resultCode == (int)Result.RESULT_CODE.ERROR)
                {
                    MessageBox.Show(result.Message, result.Caption, MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }
                if (!DB_Helper.getInstance().isPackageEnabled(item.Name, item.Path))
                {
                    MessageBox.Show("The licence of this package has been disabled.\nPlease contact support team.", "Package not accessible!", MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }

                // Package content lies in <Path>\<Name>, so the combined path is the folder the
                // browser starts in; the package path and name are passed separately too.
                var foldersNFilesAdapter = new FoldersNFilesAdapter(Path.Combine(item.Path, item.Name), item.Path, item.Name);
                // Set before Show, so a second click or double-click is ignored until the browser
                // closes.
                isPopUpActive = true;
                // When the browser closes, the flag clears, the list is read again so the date and
                // Disabled columns are current, and this window is shown again.
                foldersNFilesAdapter.Closed += (a, b) =>
                {
                    isPopUpActive = false;
                    LoadPackages();
                    this.Show();
                };
                this.Hide();
                foldersNFilesAdapter.Show();
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString());
            }
        }

        private void miAddPackages_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (isPopUpActive)
                    return;

                // Owned by this window, so it stays above it while the add runs.
                pb = new ProgressBar();
                pb.Owner = this;
                pb.pbText.Content = "Adding packages.. please wait..";
                pb.Show();
                isPopUpActive = true;

                // count is summed on the worker thread and read only in RunWorkerCompleted, which
                // runs after DoWork has finished. It counts PkgInfo entries, not files: two drives
                // whose PkgInfo files name 3 and 2 packages give 5.
                int count = 0;
                BackgroundWorker worker = new BackgroundWorker();
                worker.DoWork += (a, b) =>
                {
                    foreach (string folder in PackageImporter.FindPackageFolders())
                        count += PackageImporter.AddPackages(folder, ConfigurationManager.AppSettings.Get("PkgInfo"));
                };
                // An exception thrown in DoWork arrives here as b.Error, not in the catch below.
                // So it is logged and reported here, and the list is reloaded in every case.
                worker.RunWorkerCompleted += (a, b) =>
                {
                    pb.Close();
                    isPopUpActive = false;
                    if (b.Error != null)
                    {
                        Utils.LogFile(b.Error.Message, b.Error.ToString());
                        MessageBox.Show(this, "Some error occurred while adding packages. \nFor more information, \nplease contact support team.", "Error");
                    }
                    else if (count == 0)
                        MessageBox.Show(this, "No packages found on this computer's drives.", "Add packages");
                    else
                        MessageBox.Show(this, count + " package(s) found and added to the library.", "Add packages");
                    LoadPackages();
                };
                // Returns at once; the surrounding catch only covers setting up the worker.
                worker.RunWorkerAsync();
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString());
            }
        }

        private void Logout_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (isPopUpActive)
                    return;

                // GuestMode equal to "1" after Trim and ToLower adds the auto-login note to the
                // prompt and sets the forced-login flag after logout.
                string GuestMode = AppSettings.GetValueForKey("App2.config", "GuestMode").Trim().ToLower();

                MessageBoxResult mssg = MessageBox.Show("You are about to logout from the App. \nIf you have imported packages already, \nstill you are going to access them once you login again. "
                    + ((GuestMode == "1" ? "\n\nNote : As Auto login is enabled, please try to login to the app without app restart." : ""))
                    + "\n\nClick 'Yes' to continue..", "Are you sure to logout from the App ?"
                    , MessageBoxButton.YesNo, MessageBoxImage.Warning);
                if (MessageBoxResult.Yes != mssg)
                    return;

                // Read before deleteStudentProfile and kept in a static field, so the password is
                // still at hand after the profile is gone.
                studentOldPassword_Adapater = DB_Helper.getInstance().getStudentLoginPassword() ?? "";

                // Competition ranks are cleared only when the profile delete reports success. On
                // failure nothing else is removed and this window stays open.
                if (DB_Helper.getInstance().deleteStudentProfile())
                {
                    DB_Helper.getInstance().delete_CurrentUser_COMPETITION_RANKS();
                    if (GuestMode == "1")
                        Application.Current.Resources["App_Flag_FORCED_LOGIN"] = true;

                    // A new Login is created before this window closes, so the app still has a
                    // window when this one goes.
                    new Login();
                    this.Close();
                }
                else
                {
                    MessageBox.Show("Can't logout from the App, some internal app error occurred while processing your request.", "Logout failed!", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString());
            }
        }
    }
}
