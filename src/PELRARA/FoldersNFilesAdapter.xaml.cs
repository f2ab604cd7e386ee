/*
 * Implements a WPF explorer window over one content package. It lists the folders and supported
 * media files of the current folder, keeps a breadcrumb trail of visited folders, and opens a
 * chosen item after a series of checks. A plain file is checked, decrypted into a random temporary
 * location on a BackgroundWorker, and handed to the matching player or reader. A folder whose name
 * ends in the mp4 extension is treated as an HLS stream, either played online or served by two
 * local EmbedIO web servers. Zero-length files and playlists are placeholders that trigger a
 * download, and a failed decryption can lead to re-importing the file. The static flags
 * isPlayerOrReaderOpened and isPopUpActive are shared by every instance, and they block new clicks
 * while a viewer or progress popup is active.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Documents;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Documents.Serialization;
using System.ComponentModel;
using System.Security.Cryptography;
using System.Text;
using System.Runtime.InteropServices;
using System.Configuration;
using eaft.decrypter;
using System.Diagnostics;
using Microsoft.Win32;
using SHIELD;
using epub_reader;
using SHIELD.TestPaper;
using System.Xml.Serialization;
using System.Xml;
using System.Xml.XPath;
using SHIELD.Helpers;
using System.Web;
using System.IO.Compression;
using System.Text.RegularExpressions;
using SHIELD.hls;
using Unosquare.Labs.EmbedIO.Modules;
using Unosquare.Labs.EmbedIO;
using Unosquare.Labs.EmbedIO.Constants;
using System.Threading;
using System.Threading.Tasks;

namespace PELRARA
{
    public partial class FoldersNFilesAdapter : Window
    {
        /// <summary>
        /// Folder the window opened on. The Tests breadcrumb returns here, and the Tests button
        /// only appears while this folder is shown.
        /// </summary>
        string rootPath;
        /// <summary>
        /// Base path of the package on disk. It is stripped from full paths to get the
        /// package-relative keys used in every database lookup.
        /// </summary>
        string currentPkgPath;
        PopUp popup;
        string currentPkgName;
        /// <summary>
        /// Every decrypted output file handed to a viewer. Window_Closing deletes each one that
        /// still exists, but only when the close is allowed to proceed.
        /// </summary>
        List<string> decrptedFilePathsList = new List<string>();
        /// <summary>
        /// Full path of the last clicked item. It is shared by the click handler,
        /// fnValidateFileOpen, the decryption completion handler and ImportFile, so it must be set
        /// before any of them runs.
        /// </summary>
        string filePath = "";
        /// <summary>
        /// Set from the file extension on click and read by doneDecryptingFile to choose the
        /// viewer. It is reset to -1 after a viewer has been opened.
        /// </summary>
        int currentFileType = -1;
        /// <summary>
        /// Either "normal" or "testhistory". The latter opens an XML test in review mode instead of
        /// showing the instructions dialog.
        /// </summary>
        string currentFilePlayerMode = "normal";
        /// <summary>
        /// Cleared while a decryption or import worker runs, so Window_Closing cancels any close
        /// attempt until the worker completes.
        /// </summary>
        bool enableCloseWindow = true;
        /// <summary>
        /// Static, so it is shared across all instances. While true, item clicks are ignored and
        /// the window refuses to close.
        /// </summary>
        public static bool isPlayerOrReaderOpened = false;
        /// <summary>
        /// Static record of the folder most recently listed. GetReadingStatus derives the
        /// reading-progress key from it.
        /// </summary>
        static string parentPath = "";
        double fWidth;
        double fHeight;
        /// <summary>
        /// Static guard against starting a second decrypt, import or stream preparation while a
        /// progress popup is already showing.
        /// </summary>
        public static bool isPopUpActive = false;
        /// <summary>
        /// Kept as a field so the popup's Cancel button can call cancelDecryption on the instance
        /// the worker created.
        /// </summary>
        DecryptAndPlay decryptAndPlay = null;
        ConvertAndAdd convertAndAdd = null;
        List<LiveStreamDetailsViewModel> listLiveStreamDetailsViewModel = null;
        /// <summary>
        /// Read once from App2.config in the constructor. It controls whether the reading progress
        /// bar is shown outside the tests folder.
        /// </summary>
        private bool IsReadingProgressRequiredAtExplorer { get; set; }

        dynamic path;

        /// <summary>
        /// Local address of the server that exposes an offline HLS folder. It becomes the fileUrl
        /// passed to the player.
        /// </summary>
        string fileServeSiteUrl = "http://localhost:9696";
        /// <summary>
        /// Local address of the server that hosts the bundled HLS player pages and web API
        /// controller.
        /// </summary>
        string hlsPlayerSiteUrl = "http://localhost:6969";
        /// <summary>
        /// Each local server has three handles: the RunAsync task, the token that stops it, and the
        /// BackgroundWorker that keeps the server's using block alive.
        /// fnCloseServiceWorkersForOfflineStream tears all three down.
        /// </summary>
        Task task_fileServeSite = null;
        CancellationTokenSource tokenSource_fileServeSite = null;
        BackgroundWorker serverWorkerForFileServe = null;
        Task task_hlsPlayerSite = null;
        CancellationTokenSource tokenSource_hlsPlayerSite = null;
        BackgroundWorker serverWorkerForHlsPlayer = null;

        /// <summary>
        /// The observable list must be created before GetFolderOrFileInfoNDisplay runs, because
        /// that method clears it and fills it. The config flag must also be read first, since the
        /// listing decides whether to show progress from it.
        /// </summary>
        public FoldersNFilesAdapter(string path, string currentPkgPath, string currentPkgName)
        {
            InitializeComponent();
            this.DataContext = this;
            this.lsFilesOrFolders = new ObservableCollection<FileOrFolderInfo>();
            this.IsReadingProgressRequiredAtExplorer = Convert.ToBoolean(AppSettings.GetValueForKey("App2.config", "IsReadingProgressRequiredAtExplorer"));
            this.rootPath = path;
            this.currentPkgPath = currentPkgPath;
            this.currentPkgName = currentPkgName;
            // Fills the file grid for the root folder and sets up the Tests button.
            // GetLiveStreamDetails then sizes the side panel from the package's scheduled events.
            this.GetFolderOrFileInfoNDisplay(rootPath);
            this.GetLiveStreamDetails();

            this.Loaded += (a, b) =>
            {
            };
            this.SizeChanged += (a, b) =>
            {
            };
            // The home breadcrumb shows the package name and carries the root path in its Tag.
            // btnFolderPathClick and the Back key walk back toward this first crumb.
            this.bntPackageHome.Content = this.currentPkgName;
            this.bntPackageHome.Tag = path;
        }

        public ObservableCollection<FileOrFolderInfo> lsFilesOrFolders { get; set; }

        /// <summary>
        /// Row model bound to the live events list. By default an event shows the not-today
        /// template; the two visibility properties are swapped for events whose shifted date is the
        /// current day.
        /// </summary>
        public class LiveStreamDetailsViewModel
        {
            public int liveId { get; set; }
            public string subject { get; set; }
            public string description { get; set; }
            public string date { get; set; }
            public string time { get; set; }
            public string liveUrl { get; set; }
            public string playerUrl { get; set; }
            public Visibility isNotTodayEvent { get; set; } = Visibility.Visible;
            public Visibility isTodayEvent { get; set; } = Visibility.Collapsed;
        }

        /// <summary>
        /// Context menu handler for a file tile. The menu item's CommandParameter picks the action,
        /// and every exception is swallowed.
        /// </summary>
        private void btnFileOrFolder_RightClick(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            try
            {
                FileOrFolderInfo fileInfo = null;
                var btn = (System.Windows.Controls.MenuItem)sender;
                if (btn.DataContext is FileOrFolderInfo)
                {
                    fileInfo = (FileOrFolderInfo)btn.DataContext;
                }
                // btnDownloadFile_Click casts its sender to Button and later passes it to
                // btnFileOrFolder_Click, which reads the path from Tag. A throwaway Button
                // carrying the same DataContext and the full path stands in for the menu item.
                if (btn.CommandParameter.ToString() == "ReDownload")
                {
                    Button btntemp = new Button();
                    btntemp.DataContext = btn.DataContext;
                    btntemp.Tag = fileInfo?.fullName;
                    this.btnDownloadFile_Click(btntemp, e);
                    return;
                }
                // Opens Windows Explorer on the folder that contains the item. If that folder no
                // longer exists, the user gets a warning instead.
                if (btn.CommandParameter.ToString() == "ShowFolder")
                {
                    if (Directory.Exists(Path.GetDirectoryName(fileInfo.fullName)))
                    {
                        System.Diagnostics.ProcessStartInfo Info = new System.Diagnostics.ProcessStartInfo();
                        Info.Arguments = Path.GetDirectoryName(fileInfo.fullName);
                        Info.FileName = "explorer.exe";
                        System.Diagnostics.Process.Start(Info);
                    }
                    else
                    {
                        MessageBox.Show("Directory not found!", "Warning", MessageBoxButton.OK);
                    }
                }
            }
            catch (Exception ee)
            {
            }
        }

        /// <summary>
        /// Downloads fresh copies of a file, or of every playlist and segment in an HLS folder,
        /// into a ".temp" staging folder. The originals are swapped only if every download
        /// succeeded, and the item is then opened through btnFileOrFolder_Click.
        /// </summary>
        private void btnDownloadFile_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            try
            {

                FileOrFolderInfo fileInfo = null;
                var btn = (System.Windows.Controls.Button)sender;
                if (btn.DataContext is FileOrFolderInfo)
                {
                    fileInfo = (FileOrFolderInfo)btn.DataContext;
                }
                try
                {
                    // The popup offers only a Close button. Closing it just hides progress; the
                    // worker keeps downloading and its completion handler checks for null before
                    // closing the popup again.
                    popup = new PopUp();
                    popup.Owner = this;
                    popup.ProgressLable.Text = "Downloading file(s)..";
                    popup.BtnClose.Visibility = Visibility.Visible;
                    popup.BtnClose.Click += (a, b) =>
                    {
                        popup.Close();
                        popup = null;
                    };
                    popup.Show();
                    bool allDownloaded = false;
                    BackgroundWorker worker = new BackgroundWorker();
                    worker.WorkerReportsProgress = true;

                    worker.DoWork += (a, b) =>
                    {
                        if (Utils.CheckNetworkConnectivity(false))
                        {

                        }
                        string source = "";
                        string destin = "";
                        // An HLS item is a directory, so the whole directory is the download
                        // source. For a single file the source is its containing folder, which
                        // makes the relative subfolder below empty.
                        if (fileInfo.extension == FileTypesExtension.mp4 && File.GetAttributes(fileInfo.fullName).HasFlag(FileAttributes.Directory))
                            source = fileInfo.fullName;
                        else
                            source = fileInfo.directoryName;

                        // Any staging folder left over from an earlier attempt is removed first,
                        // so stale files cannot be swapped in.
                        destin = source + "\\.temp";
                        try
                        {
                            if (Directory.Exists(destin))
                                Directory.Delete(destin, true);
                        }
                        catch (Exception ex)
                        {
                        }
                        Directory.CreateDirectory(destin);
                        List<string> filesList = new List<string>();
                        if (fileInfo.extension == FileTypesExtension.mp4 && File.GetAttributes(fileInfo.fullName).HasFlag(FileAttributes.Directory))
                        {
                            string supportedExtensions = "*.m3u8,*.ts";
                            // Files are picked by checking whether their lower-cased extension
                            // occurs as a substring of the comma-separated pattern list. This
                            // collects the .m3u8 playlists and .ts segments from all subfolders.
                            filesList.AddRange(Directory.GetFiles(fileInfo.fullName, "*.*", SearchOption.AllDirectories).Where(s => supportedExtensions.Contains(Path.GetExtension(s).ToLower())));
                        }
                        else
                        {
                            filesList.Add(fileInfo.fullName);
                        }
                        var pkg = DB_Helper.getInstance().getOnlinePackageByName(currentPkgName);
                        int downloadedFilesCount = 0;

                        // Each file is fetched on its own. A failing file is skipped, so
                        // downloadedFilesCount ends below filesList.Count, and the later
                        // all-or-nothing check rejects the whole batch.
                        foreach (var filePath in filesList)
                        {
                            string reDownloadPath = "";
                            string downloadTo = "";
                            try
                            {
                                string tempDir = "";
                                string tempPath = "";
                                // The remote URL is the package base URL plus a normalised suffix;
                                // backslashes and doubled slashes are cleaned only in the suffix,
                                // leaving the base URL's scheme intact. For example, with package
                                // path C:\P, the file C:\P\.tests\T1\q.xml gives tempPath
                                // \T1\q.xml, and the suffix becomes
                                // /Shield_Content(DND)/.tests/T1/q.xml.
                                if (filePath.Contains(".tests"))
                                {
                                    tempDir = Path.GetDirectoryName(filePath).Replace(source, "");
                                    tempPath = filePath.Replace(currentPkgPath + "\\.tests", "");
                                    reDownloadPath = pkg.package_base_url + string.Concat("/Shield_Content(DND)/.tests/", tempPath).Replace("\\", "/").Replace("//", "/");
                                }
                                else
                                {
                                    tempDir = Path.GetDirectoryName(filePath).Replace(source, "");
                                    // For regular content the local package-name folder is
                                    // stripped and the online package_name is inserted instead.
                                    // This lets the local folder name differ from the online one.
                                    tempPath = filePath.Replace(currentPkgPath + "\\" + currentPkgName, "");
                                    reDownloadPath = pkg.package_base_url + string.Concat("/Shield_Content(DND)/" + pkg.package_name + "/", tempPath).Replace("\\", "/").Replace("//", "/");
                                }
                                // Keeps the file's subfolder relative to the source inside the
                                // staging folder. Removing "\.temp" from a staged path then gives
                                // back the original location exactly.
                                downloadTo = destin + "\\" + tempDir;
                                var dnl = new PELRARA.Helpers.MyDownloader(reDownloadPath, downloadTo, 8);
                                dnl.startDownload();
                                if (dnl.downloadStatus.ToLower() == "DownloadEnded".ToLower())
                                {
                                    downloadedFilesCount++;
                                }
                            }
                            catch (Exception exx)
                            {
                                continue;
                            }
                        }
                        // Originals are replaced only when every file downloaded. File.Replace
                        // needs the destination to exist; each failed swap lowers the count, so
                        // allDownloaded ends false.
                        if (downloadedFilesCount == filesList.Count)
                        {
                            foreach (var tmpFilePath in Directory.GetFiles(destin, "*.*", SearchOption.AllDirectories))
                            {
                                try
                                {
                                    File.Replace(tmpFilePath, tmpFilePath.Replace("\\.temp", ""), null);
                                }
                                catch (Exception ex)
                                {
                                    downloadedFilesCount--;
                                }
                            }
                            try
                            {
                                if (Directory.Exists(destin))
                                    Directory.Delete(destin, true);
                            }
                            catch (Exception ex)
                            {
                            }
                            // Set by the worker thread and read in RunWorkerCompleted. If DoWork
                            // throws, this stays false and the user sees "Download failed".
                            allDownloaded = downloadedFilesCount == filesList.Count;
                        }
                    };
                    worker.RunWorkerCompleted += (a, b) =>
                    {
                        if (popup != null)
                            popup.Close();
                        popup = null;
                        if (allDownloaded)
                        {
                            // After a successful download, the tile switches from "download
                            // required" to "re-download". The same button is then clicked
                            // programmatically, so its Tag path is opened with the new content.
                            fileInfo.IsFileDownloadRequired = System.Windows.Visibility.Collapsed;
                            fileInfo.reDownloadRequired = System.Windows.Visibility.Visible;
                            btnFileOrFolder_Click(btn, e);
                        }
                        else
                        {
                            MessageBox.Show("Download failed", "File Downloader", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        }
                    };
                    worker.RunWorkerAsync();

                }
                catch (Exception ee)
                {
                    Utils.LogFile(ee.Message, ee.ToString(), "");
                }
            }
            catch (Exception exx)
            {
            }
        }
        /// <summary>
        /// Handler for the test history button on a test tile. It reuses the normal open path; that
        /// path reads the sender's "Test History" tooltip and picks review mode.
        /// </summary>
        private void btntTestHistory_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                btnFileOrFolder_Click(sender, e);
                // Marks the event handled only after the open call, so the click does not route on
                // to the enclosing tile.
                e.Handled = true;
            }
            catch (Exception ee)
            {
                Utils.LogFile(ee.Message, ee.ToString(), "");
            }
        }
        /// <summary>
        /// Central click handler. The Button's Tag holds the full path. Directories other than HLS
        /// folders are opened for browsing; files and HLS folders pass environment, device and
        /// open-limit checks before being streamed, downloaded or decrypted.
        /// </summary>
        private void btnFileOrFolder_Click(object sender, RoutedEventArgs e)
        {
            FileOrFolderInfo fileInfo = null;
            var btn = (System.Windows.Controls.Button)sender;
            if (btn.DataContext is FileOrFolderInfo)
            {
                fileInfo = (FileOrFolderInfo)btn.DataContext;
            }
            // Ignored while a viewer is open or a progress popup is active. This stops two
            // decryptions or viewers from overlapping.
            if (isPlayerOrReaderOpened) return;
            if (isPopUpActive) return;

            filePath = ((System.Windows.Controls.Button)sender).Tag.ToString();
            Utils.LogFile("", "File click", filePath);
            // A directory whose extension is the mp4 extension is an HLS video, not a browsable
            // folder, so it falls through to the file branch.
            if (File.GetAttributes(filePath).HasFlag(FileAttributes.Directory) && System.IO.Path.GetExtension(filePath) != FileTypesExtension.mp4)
            {
                lsFilesOrFolders.Clear();
                GetFolderOrFileInfoNDisplay(filePath);
                DirectoryInfo currentDir = new DirectoryInfo(filePath);

                TextBlock dirSeparator = new TextBlock();
                Button button = new Button();
                button.Foreground = new SolidColorBrush(Colors.SteelBlue);
                button.FontWeight = FontWeights.Heavy;
                button.Height = 30;
                button.BorderBrush = new SolidColorBrush(Colors.Transparent);
                button.Background = new SolidColorBrush(Colors.SeaShell);
                // Each breadcrumb is a Button whose Tag holds a DirectoryInfo; btnFolderPathClick
                // reads the path back from it. The .tests folder is shown as "Tests".
                button.Name = "btn" + spDirectoriesPath.Children.Count.ToString();
                button.ToolTip = currentDir.Name;
                button.Tag = currentDir;
                button.Content = currentDir.Name.Replace(".tests", "Tests");
                button.Style = this.FindResource("InformButton") as Style;
                spDirectoriesPath.Children.Add(button);
                // Only the crumb before the new one gets a Click handler, since the last crumb is
                // the current folder. This needs at least one crumb already in the panel, or the
                // index would be -1.
                Button previousPathButton = (spDirectoriesPath.Children[spDirectoriesPath.Children.Count - 2]) as Button;

                previousPathButton.Click += btnFolderPathClick;
            }
            else
            {
                // Returns true when the screen environment must block playback. The user has
                // already been told why, so the click simply ends.
                if (this.fnCheckRecodersAndMonitors())
                {
                    return;
                }
                if (filePath.EndsWith(FileTypesExtension.pdf))
                    currentFileType = FileTypes.pdf;
                else if (filePath.EndsWith(FileTypesExtension.mp4))
                    currentFileType = FileTypes.mp4;
                else if (filePath.EndsWith(FileTypesExtension.swf))
                    currentFileType = FileTypes.swf;
                else if (filePath.EndsWith(FileTypesExtension.epub))
                    currentFileType = FileTypes.epub;
                else if (filePath.EndsWith(FileTypesExtension.xml))
                    currentFileType = FileTypes.xml;
                else if (filePath.EndsWith(FileTypesExtension.mp3))
                    currentFileType = FileTypes.mp3;

                if (filePath.EndsWith(FileTypesExtension.pdf) || filePath.EndsWith(FileTypesExtension.mp4)
                    || filePath.EndsWith(FileTypesExtension.swf) || filePath.EndsWith(FileTypesExtension.epub)
                    || filePath.EndsWith(FileTypesExtension.xml) || filePath.EndsWith(FileTypesExtension.mp3))
                {
                    // Supported types require the device to be enabled; otherwise the application
                    // exits. XML tests skip the open-limit check, which counts reads only for
                    // media files.
                    if (!Utils.IsDeviceEnabled_gbl)
                        Utils.ExitApp(true);
                    if (filePath.EndsWith(FileTypesExtension.pdf) || filePath.EndsWith(FileTypesExtension.mp4)
                    || filePath.EndsWith(FileTypesExtension.swf) || filePath.EndsWith(FileTypesExtension.epub) || filePath.EndsWith(FileTypesExtension.mp3))
                    {
                        if (!fnValidateFileOpen())
                            return;
                    }
                    currentFilePlayerMode = "normal";
                    if (((System.Windows.Controls.Button)sender).ToolTip != null)
                    {
                        if (((System.Windows.Controls.Button)sender).ToolTip.ToString() == "Test History" && filePath.EndsWith(FileTypesExtension.xml))
                            currentFilePlayerMode = "testhistory";
                    }

                    // For HLS folders, the master.m3u8 size picks the source. A non-empty playlist
                    // is served locally ("offline"). A zero-length playlist is a placeholder for
                    // content not yet downloaded, so the stream comes from the server ("online").
                    if (filePath.EndsWith(FileTypesExtension.mp4) && File.GetAttributes(filePath).HasFlag(FileAttributes.Directory))
                    {
                        if (File.Exists(filePath + "\\master.m3u8"))
                        {
                            if (new FileInfo(filePath + "\\master.m3u8").Length > 0)
                            {
                                fnPrepareForVideoStream(filePath, "offline");
                            }
                            else
                            {
                                fnPrepareForVideoStream(filePath, "online");
                            }
                        }
                        else
                        {
                            MessageBox.Show("Requested file doesn't have required supporting file(s).\nPlease try again or contact support team.", "Invalid request");
                        }
                        return;
                    }

                    // A zero-length file is a placeholder. The user may download it, and
                    // btnDownloadFile_Click reopens the file once every part has arrived.
                    if (new FileInfo(filePath).Length <= 0)
                    {
                        MessageBoxResult reslt = MessageBox.Show("File not available offline.\nDo you want to continue download & play?", "Download file(s)", MessageBoxButton.YesNo);
                        if (reslt == MessageBoxResult.Yes)
                            this.btnDownloadFile_Click(btn, e);
                        return;
                    }
                    popup = new PopUp();
                    popup.Owner = this;
                    popup.ProgressLable.Text = "Preparing the file..";
                    popup.BtnCancel.Visibility = Visibility.Visible;
                    if (!popup.IsActive)
                    {
                        // Blocks closing the window and any further clicks until
                        // doneDecryptingFile resets both flags.
                        enableCloseWindow = false;
                        isPopUpActive = true;
                        popup.Show();
                    }

                    BackgroundWorker worker = new BackgroundWorker();
                    worker.WorkerReportsProgress = true;
                    worker.WorkerSupportsCancellation = true;
                    worker.DoWork += new DoWorkEventHandler(startDecryptingFile);
                    worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(doneDecryptingFile);
                    // The worker gets the full path as its argument. startDecryptingFile strips
                    // the package path itself to look up the media record.
                    worker.RunWorkerAsync(filePath);

                    // Cancel first tries to stop a decryption already in progress. decryptAndPlay
                    // may be null or belong to an earlier file, and any failure is ignored.
                    // CancelAsync then lets the worker stop at its next cancellation check.
                    popup.BtnCancel.Click += (a, b) =>
                    {
                        try
                        {
                            decryptAndPlay.cancelDecryption();
                        }
                        catch { }
                        popup.ProgressLable.Text = "Cancelling..";
                        worker.CancelAsync();
                    };
                }
                else
                {
                    MessageBox.Show("This file format is not supported on this application. \nFor more information, \nplease contact concerened representative.", "Not supported");
                }
            }
        }

        /// <summary>
        /// Breadcrumb click: goes back to the folder of the clicked crumb and removes every crumb
        /// after it. The crumb after the sender carries the path of the folder below the target, so
        /// that path's parent is the target. The .tests folder maps back to rootPath, because its
        /// parent is the package folder, not the listed root.
        /// </summary>
        private void btnFolderPathClick(object sender, RoutedEventArgs e)
        {
            int index = spDirectoriesPath.Children.IndexOf(sender as Button);
            Button button = spDirectoriesPath.Children[index + 1] as Button;
            string fPath = button.Tag.ToString();
            if (fPath == Path.Combine(currentPkgPath, ".tests"))
            {
                fPath = this.rootPath;
                GetFolderOrFileInfoNDisplay(fPath);
            }
            else
            {
                int lastIndex = fPath.LastIndexOf("\\");
                GetFolderOrFileInfoNDisplay(fPath.Substring(0, lastIndex));
            }
            // count is how many crumbs run from the one after the sender to the end, and the loop
            // removes them from last to first. For example, with 4 crumbs and the sender at index
            // 1, count is 2, and crumbs 3 and 2 are removed.
            int count = spDirectoriesPath.Children.Count - spDirectoriesPath.Children.IndexOf(button);
            if (count > 1)
            {
                for (int i = index + count; i > index; --i)
                {
                    spDirectoriesPath.Children.RemoveAt(i);
                }
            }
            else
            {
                spDirectoriesPath.Children.Remove(button);
            }
            (sender as Button).Click -= btnFolderPathClick;
        }

        private void bntHome_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Backspace goes up one level by acting as if the second-to-last crumb was clicked. With
        /// only the home crumb left, it closes the window.
        /// </summary>
        private void Window_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            try
            {
                if (e.Key == System.Windows.Input.Key.Back)
                {
                    if (spDirectoriesPath.Children.Count > 1)
                    {
                        Button button = spDirectoriesPath.Children[spDirectoriesPath.Children.Count - 2] as Button;
                        btnFolderPathClick(button, null);
                    }
                    else
                        bntHome_Click(null, null);
                }
            }
            catch (Exception ee)
            {
                Utils.LogFile(ee.Message, ee.ToString(), "");
            }
        }

        /// <summary>
        /// Closing is refused while a viewer is open or a worker is decrypting or importing.
        /// Otherwise every decrypted temporary file recorded in this session is deleted.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                if (isPlayerOrReaderOpened) { e.Cancel = true; }
                else if (!enableCloseWindow)
                {
                    e.Cancel = true;
                }
                else
                {
                    foreach (var decrptedFilePath in decrptedFilePathsList)
                    {
                        if (File.Exists(decrptedFilePath))
                        {
                            File.Delete(decrptedFilePath);
                        }
                    }
                }
                // Runs whether or not the close was cancelled, and clears the popup flag held by
                // Adapter.
                Adapter.isPopUpActive = false;
            }
            catch (Exception ee)
            {
                Utils.LogFile(ee.Message, ee.ToString(), "");
            }

        }

        /// <summary>
        /// Opens the live player for the event whose liveId matches the hyperlink's Tag. This
        /// window is hidden until that player closes, and the same environment checks as file
        /// playback come first.
        /// </summary>
        private void hlLiveEvent_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.fnCheckRecodersAndMonitors())
                {
                    return;
                }
                var liveStreamDetailsViewModel = listLiveStreamDetailsViewModel.Where(x => x.liveId.ToString() == ((Hyperlink)sender).Tag.ToString()).FirstOrDefault();

                if (liveStreamDetailsViewModel != null)
                {
                    var livePlayer = new LivePlayer(liveStreamDetailsViewModel.liveUrl, liveStreamDetailsViewModel.playerUrl);
                    livePlayer.Closed += (a, b) =>
                    {
                        this.Show();
                    };
                    this.Hide();
                    livePlayer.Show();
                }
            }
            catch (Exception ee) { }
        }

        /// <summary>
        /// Stops both local streaming servers. Each token is cancelled first and its RunAsync task
        /// awaited, with the cancellation's AggregateException ignored. Then the hosting worker is
        /// told to stop, which ends its wait loop and disposes the WebServer through the using
        /// block. It is safe to call when nothing is running, since each handle is checked for
        /// null.
        /// </summary>
        private void fnCloseServiceWorkersForOfflineStream()
        {
            try
            {
                if (tokenSource_fileServeSite != null)
                    tokenSource_fileServeSite.Cancel();
                if (task_fileServeSite != null)
                    try { task_fileServeSite.Wait(); } catch (AggregateException) { }
                if (serverWorkerForFileServe != null)
                {
                    serverWorkerForFileServe.CancelAsync();
                    serverWorkerForFileServe.Dispose();
                    serverWorkerForFileServe = null;
                }

                if (tokenSource_hlsPlayerSite != null)
                    tokenSource_hlsPlayerSite.Cancel();
                if (task_hlsPlayerSite != null)
                    try { task_hlsPlayerSite.Wait(); } catch (AggregateException) { }
                if (serverWorkerForHlsPlayer != null)
                {
                    serverWorkerForHlsPlayer.CancelAsync();
                    serverWorkerForHlsPlayer.Dispose();
                    serverWorkerForHlsPlayer = null;
                }
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Finds a player page URL and a file base URL on a background worker, then opens the HLS
        /// player window with query parameters for licence, user and device. Online streams use
        /// URLs from the remote service. Offline streams start two local servers, and the method
        /// waits for both to report readiness.
        /// </summary>
        private void fnPrepareForVideoStream(string filePath, string streamType)
        {
            try
            {
                string playerUrl = "";
                string fileUrl = "";
                bool IsFileServerRunning = false;
                bool IsPlayerSiteRunning = false;
                bool stopPreparingStream = false;

                popup = new PopUp();
                popup.Owner = this;
                popup.ProgressLable.Text = "Preparing..";
                popup.BtnCancel.Visibility = Visibility.Visible;
                popup.BtnCancel.Click += (a, b) =>
                {
                    // Sets a flag for the wait loop below. For online streams it has no effect,
                    // because the web service calls do not check it.
                    stopPreparingStream = true;
                };
                if (!popup.IsActive)
                {
                    isPopUpActive = true;
                    popup.Show();
                }

                BackgroundWorker worker = new BackgroundWorker();
                worker.WorkerReportsProgress = true;
                worker.WorkerSupportsCancellation = true;
                worker.DoWork += (sender, e) =>
                {
                    if (streamType == "online")
                    {
                        ServerSettings serverSettings = DB_Helper.getInstance().getServerSettings();
                        // Asks the configured server's GetMethod service for the player page URL.
                        // The package's base URL supplies the remote location of the HLS folder.
                        var urlGetMethod = $"http://{serverSettings.getIP()}:{serverSettings.getPort()}/Service.asmx/GetMethod";
                        playerUrl = Utils.callWebService(urlGetMethod + $"?key=HLSPlayerUrl")["string"];

                        var onlinePkg = DB_Helper.getInstance().getOnlinePackageByName(this.currentPkgName);
                        if (onlinePkg != null)
                        {
                            string reDownloadPath = onlinePkg.package_base_url + string.Concat("/Shield_Content(DND)/", (filePath.Replace(this.currentPkgPath, ""))).Replace("\\", "/").Replace("//", "/");
                            fileUrl = reDownloadPath;
                        }
                    }
                    else if (streamType == "offline")
                    {
                        // Any servers from an earlier stream are shut down first, because the
                        // fixed ports 9696 and 6969 can only be bound once.
                        this.fnCloseServiceWorkersForOfflineStream();
                        serverWorkerForFileServe = new BackgroundWorker();
                        serverWorkerForFileServe.WorkerReportsProgress = true;
                        serverWorkerForFileServe.WorkerSupportsCancellation = true;
                        serverWorkerForFileServe.ProgressChanged += (se, ev) =>
                        {
                            if (ev.ProgressPercentage == 100)
                                IsFileServerRunning = true;
                        };
                        serverWorkerForFileServe.DoWork += (se, ev) =>
                        {
                            try
                            {
                                // Headers are sent with every static response, so stale playlists
                                // or segments are not cached.
                                var headers = new Dictionary<string, string>
                                {
                                    {"Cache-Control", "no-cache, no-store, must-revalidate, pre-check=0, post-check=0, max-age=0, s-maxage=0"},
                                    {"Pragma", "no-cache"},
                                    {"Expires", "0"}
                                };
                                using (var server = new WebServer(fileServeSiteUrl, Unosquare.Labs.EmbedIO.Constants.RoutingStrategy.Regex))
                                {
                                    server.EnableCors("*", "*", "*");
                                    // Serves the HLS folder itself as the site root. The player
                                    // can then fetch master.m3u8 from fileServeSiteUrl.
                                    server.RegisterModule(new StaticFilesModule(filePath, headers, null, false));
                                    tokenSource_fileServeSite = new CancellationTokenSource();
                                    task_fileServeSite = server.RunAsync(tokenSource_fileServeSite.Token);
                                    if (serverWorkerForFileServe != null)
                                    {
                                        // Reports progress 100 once RunAsync has started. The
                                        // worker then just sleeps in a loop, keeping the server in
                                        // scope until fnCloseServiceWorkersForOfflineStream
                                        // cancels it.
                                        serverWorkerForFileServe.ReportProgress(100);
                                        while (!serverWorkerForFileServe.CancellationPending)
                                        {
                                            System.Threading.Thread.Sleep(100);
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                            }
                        };
                        serverWorkerForFileServe.RunWorkerAsync();
                        fileUrl = fileServeSiteUrl;

                        serverWorkerForHlsPlayer = new BackgroundWorker();
                        serverWorkerForHlsPlayer.WorkerReportsProgress = true;
                        serverWorkerForHlsPlayer.WorkerSupportsCancellation = true;
                        serverWorkerForHlsPlayer.ProgressChanged += (se, ev) =>
                        {
                            if (ev.ProgressPercentage == 100)
                            {
                                if (ev.ProgressPercentage == 100)
                                    IsPlayerSiteRunning = true;
                            }
                        };
                        serverWorkerForHlsPlayer.DoWork += (se, ev) =>
                        {
                            try
                            {
                                var headers = new Dictionary<string, string>
                                {
                                    {"Cache-Control", "no-cache, no-store, must-revalidate, pre-check=0, post-check=0, max-age=0, s-maxage=0"},
                                    {"Pragma", "no-cache"},
                                    {"Expires", "0"}
                                };
                                using (var server = new WebServer(hlsPlayerSiteUrl, Unosquare.Labs.EmbedIO.Constants.RoutingStrategy.Regex))
                                {
                                    server.EnableCors("*", "*", "*");
                                    // Serves the player pages from the hls folder next to the
                                    // executable, and exposes WebServicesController on the same
                                    // site.
                                    server.RegisterModule(new StaticFilesModule(System.Windows.Forms.Application.StartupPath + "\\hls\\", headers, null, false));
                                    server.WithWebApiController<WebServicesController>();
                                    tokenSource_hlsPlayerSite = new CancellationTokenSource();
                                    task_hlsPlayerSite = server.RunAsync(tokenSource_hlsPlayerSite.Token);
                                    serverWorkerForHlsPlayer.ReportProgress(100);
                                    if (serverWorkerForHlsPlayer != null)
                                    {
                                        while (!serverWorkerForHlsPlayer.CancellationPending)
                                        {
                                            System.Threading.Thread.Sleep(100);
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                            }
                        };
                        serverWorkerForHlsPlayer.RunWorkerAsync();
                        playerUrl = $"{hlsPlayerSiteUrl}/index.html";
                        // Polls every 100 ms until both servers have reported readiness. If a
                        // server throws before reporting, only the Cancel button ends this loop.
                        while (true)
                        {
                            if ((IsPlayerSiteRunning && IsFileServerRunning) || stopPreparingStream)
                                break;
                            System.Threading.Thread.Sleep(100);
                        }
                    }
                };

                worker.RunWorkerCompleted += (sender, e) =>
                {
                    popup.Close();
                    isPopUpActive = false;

                    // An empty URL means a web service call or package lookup gave nothing, or the
                    // wait was cancelled. Any servers are stopped before the error is shown.
                    if (string.IsNullOrWhiteSpace(playerUrl) || string.IsNullOrWhiteSpace(fileUrl))
                    {
                        this.fnCloseServiceWorkersForOfflineStream();
                        MessageBox.Show("Can't play file.\nSome error occurred.\nPlease try again or contact support team", "Internal error");
                        return;
                    }
                    string loginId = "";
                    string name = "";
                    string password = "";
                    string isLite = "false";

                    var studentProfile = DB_Helper.getInstance().getStudentProfile();
                    // A login ID matching "STU_lite" in any letter case sets the sl parameter to
                    // true.
                    if (studentProfile != null) { loginId = studentProfile.getLoginID(); name = studentProfile.getName(); password = studentProfile.getPassword(); if (studentProfile.getLoginID().ToLower() == "STU_lite".ToLower()) isLite = "true"; }
                    string package_license = DB_Helper.getInstance().GetPackageLicenseByPackageID(this.currentPkgName, this.currentPkgPath);
                    string publicIpProviderUrl = ConfigurationManager.AppSettings.Get("PublicIpProviderUrl");

                    string clientCode;
                    // The client code comes from the server when the network is reachable, and
                    // from the local App2.config otherwise.
                    if (Utils.CheckNetworkConnectivity(false))
                    {
                        ServerSettings serverSettings = DB_Helper.getInstance().getServerSettings();
                        var urlGetMethod = $"http://{serverSettings.getIP()}:{serverSettings.getPort()}/Service.asmx/GetMethod";
                        clientCode = Utils.callWebService(urlGetMethod + $"?key=ClientCode")["string"];
                    }
                    else
                    {
                        clientCode = AppSettings.GetValueForKey("App2.config", "ClientCode");
                    }

                    // The player loads master.m3u8 from fileUrl. In offline mode that is the root
                    // of the local file server.
                    string playerParams = $"fileUrl={fileUrl}/master.m3u8&ac={package_license}&si={loginId}&sn={name}&ppip={publicIpProviderUrl}&sp={password}&sl={isLite}&cc={clientCode}&did={ Utils.GetMACAddress(null) }";
                    var player = new SHIELD.hlsPlayer(playerUrl, playerParams);
                    // When the player closes, the local servers are stopped, so the ports are
                    // released for the next stream.
                    player.Closed += (a, b) =>
                    {
                        this.fnCloseServiceWorkersForOfflineStream();
                        this.Show();
                    };
                    this.Hide();
                    player.Show();

                };
                worker.RunWorkerAsync();
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Returns true, after showing a message, when playback must be blocked. The checks run in
        /// order: Aero theme, monitor count, physical monitor size, then running capture
        /// applications. Any exception returns false, which lets playback go ahead.
        /// </summary>
        private bool fnCheckRecodersAndMonitors()
        {
            try
            {
                if (!Utils.checkAeroEnabled())
                {
                    // Utils.DisableAero(false) is tried once. The message appears only if Aero is
                    // still reported as disabled afterwards.
                    Utils.DisableAero(false);
                    if (!Utils.checkAeroEnabled())
                    {
                        MessageBox.Show("Windows Aero theme has to be enabled for content playback.\nTo enable it, follow steps as below.\n1. Right click on 'desktop'\n2. Select 'Personalize'\n3. select 'Theme settings'\n4. Select any of theme under 'Windows Default Themes' / 'Aero Themes'", "Windows Aero theme disabled!", MessageBoxButton.OK, MessageBoxImage.Hand);
                        return true;
                    }
                }
                // For example, with MaxAllowedScreens set to 1, two connected monitors block
                // playback.
                var maxAllowedScreens = Convert.ToInt32(AppSettings.GetValueForKey("App2.config", "MaxAllowedScreens"));
                if (ScreenDetector.GetDesktopMonitorsCount() > maxAllowedScreens)
                {
                    MessageBox.Show($"You are running app in multiple monitor(s)\nMaximum {maxAllowedScreens.ToString()} monitor(s) are allolwed\nPlease disconnect others and try again.", "multiple monitor(s) detected", MessageBoxButton.OK, MessageBoxImage.Hand);
                    return true;
                }
                bool allowedMaxSizeExceeded = false;
                var maxSizeAlowed = DB_Helper.getInstance().getMetaData().Max_Screen_Size;

                // Each monitor's physical size is converted from millimetres to inches and
                // compared with Max_Screen_Size from the metadata. One oversized monitor is enough
                // to block playback.
                foreach (var monitorValues in SHIELD.Helpers.ScreenDetector.GetDesktopMonitorsPhysicalSize())
                {
                    if (ScreenDetector.GetMonitorSizeInMMToInches(monitorValues) > maxSizeAlowed)
                    {
                        allowedMaxSizeExceeded = true;
                        break;
                    }
                }
                if (allowedMaxSizeExceeded)
                {
                    MessageBox.Show($"You are running app in large monitor(s)\nMaximum {maxSizeAlowed.ToString()} inches monitor(s) are allolwed\nPlease connect to monitor(s) with allowed size and try again.", "Large monitor(s) detected", MessageBoxButton.OK, MessageBoxImage.Hand);
                    return true;
                }
                // The detector's previous results are cleared before scanning, so only
                // applications found now are reported.
                SHIELD.Helpers.CheckvideoForCapturingApps.clearApps();
                var detectedRecordersList = SHIELD.Helpers.CheckvideoForCapturingApps.checkVideoRecorders();
                if (detectedRecordersList.Count > 0)
                {
                    var appNames = string.Join(",\n", detectedRecordersList.Select(x => x.Key));
                    MessageBox.Show("SHIELD detected a screen recording / video capturing application by name\n" + appNames + "\nThis needs to be closed while running SHIELD.", "Active Video Recorder", MessageBoxButton.OK, MessageBoxImage.Hand);
                    return true;
                }
            }
            catch (Exception ex)
            {

            }
            return false;
        }
        /// <summary>
        /// Checks the per-file open limit. A package limit of -1 falls back to OpenLimit in
        /// App2.config, and a limit of 0 means unlimited. Otherwise opening is refused once
        /// reviewCount + 1 reaches the limit. For example, with a limit of 3, the file opens while
        /// reviewCount is 0 or 1 and is refused at 2. Any exception allows the open.
        /// </summary>
        private bool fnValidateFileOpen()
        {
            try
            {
                int pkgMaxOpenLmt = DB_Helper.getInstance().getPackageOpenLimit(currentPkgName, currentPkgPath);
                if (pkgMaxOpenLmt == -1)
                {
                    pkgMaxOpenLmt = Convert.ToInt32(AppSettings.GetValueForKey("App2.config", "OpenLimit"));
                }
                int reviewCount = DB_Helper.getInstance().getFileReviewCount(filePath.Replace(currentPkgPath, ""));
                if ((pkgMaxOpenLmt == 0))
                {
                    return true;
                }
                else if (((reviewCount + 1) >= pkgMaxOpenLmt))
                {
                    System.Windows.MessageBox.Show("Your reading limit for this file has been reached.", "File reading limit", MessageBoxButton.OK, MessageBoxImage.Hand);
                    return false;
                }
            }
            catch (Exception) { }
            return true;
        }
        #region Custom Methods

        /// <summary>
        /// Builds a name from the current date and time parts, with no zero padding, then the
        /// process ID and the stem of a random file name. The length therefore varies.
        /// </summary>
        private string TempDirectoryName()
        {
            string dFormat = (DateTime.Now.Year.ToString() + DateTime.Now.Month.ToString() + DateTime.Now.Day.ToString() + DateTime.Now.Hour.ToString() + DateTime.Now.Minute.ToString() + DateTime.Now.Second.ToString() + DateTime.Now.Millisecond.ToString());
            string ProcessId = System.Diagnostics.Process.GetCurrentProcess().Id.ToString();
            string RandomString = Path.GetFileNameWithoutExtension(Path.GetRandomFileName());
            string TempName = dFormat + ProcessId + RandomString;
            return TempName;
        }

        /// <summary>
        /// Produces size upper-case letters A to Z: floor(26 * r + 65) lies between 65 and 90. For
        /// example, r = 0.5 gives 78, which is 'N'. The generator is seeded from the current tick
        /// count.
        /// </summary>
        private string RandomString(int size)
        {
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
        /// Shows the Tests button only while the root folder is listed and the package has a .tests
        /// folder, and hides it for any other folder. The handler is removed before being added, so
        /// repeat visits do not attach it twice. The button's Tag lets btnFileOrFolder_Click
        /// navigate into .tests.
        /// </summary>
        private void CheckTestsFolderInMedia(string path)
        {
            try
            {
                if (Path.GetFullPath(path) == Path.GetFullPath(rootPath))
                {
                    if (Directory.Exists(Path.Combine(currentPkgPath, ".tests")))
                    {
                        bntTestPaper.Tag = Path.Combine(currentPkgPath, ".tests");
                        bntTestPaper.Click -= btnFileOrFolder_Click;
                        bntTestPaper.Click += btnFileOrFolder_Click;
                        bntTestPaper.Visibility = Visibility.Visible;
                    }
                }
                else
                {
                    bntTestPaper.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception e) { }
        }

        #endregion

        #region File Checking
        /// <summary>
        /// Runs on the decryption worker. It creates a fresh GUID folder under a "Window" folder in
        /// a randomly chosen location (LocalApplicationData, ApplicationData or the temp folder).
        /// It then registers a random three-letter extension, checks the media record and device
        /// key, and decrypts into a randomly named file. Cancellation is checked between steps, and
        /// each exit undoes the steps done so far.
        /// </summary>
        private void startDecryptingFile(object sender, DoWorkEventArgs e)
        {
            if (((BackgroundWorker)sender).CancellationPending) { e.Cancel = true; return; }

            string[] locations = new[] { Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                Path.GetTempPath()};
            string basePath = "Window";
            // Picks one of the three base locations at random. The result is the remainder of a
            // non-negative random integer divided by three.
            string mTempPath = locations[new Random().Next() % locations.Length];
            mTempPath = Path.Combine(mTempPath, basePath);
            if (((BackgroundWorker)sender).CancellationPending) { e.Cancel = true; return; }
            if (!Directory.Exists(mTempPath))
                Directory.CreateDirectory(mTempPath);
            string backupFolder = mTempPath;
            if (((BackgroundWorker)sender).CancellationPending) { e.Cancel = true; return; }
            mTempPath = Path.Combine(mTempPath, Guid.NewGuid().ToString());
            System.IO.Directory.CreateDirectory(mTempPath);
            string backupFolder1 = mTempPath;
            if (((BackgroundWorker)sender).CancellationPending)
            {
                try { Directory.Delete(backupFolder1); } catch { }
                e.Cancel = true; return;
            }

            string extension = "." + RandomString(3);
            string tempPath = mTempPath;

            if (((BackgroundWorker)sender).CancellationPending)
            {
                try { Directory.Delete(tempPath); } catch { }
                try { Directory.Delete(backupFolder1); } catch { }
                e.Cancel = true; return;
            }

            try
            {
                // The random extension is registered through Utils before the output file is named
                // with it. Later cancellation paths call DeleteExtension to undo this.
                Utils.ReadAndCreateExtension(extension);
            }
            catch (Exception ex) { }

            // The file name is 1 to 49 random letters, since the upper bound of Next is exclusive,
            // plus the random extension.
            string tempFileName = RandomString(new Random().Next(1, 50)) + extension;
            string encFilePath = Path.Combine(mTempPath, tempFileName);
            string ppath = e.Argument.ToString();
            string filePath = ppath.Replace(currentPkgPath, "");

            if (((BackgroundWorker)sender).CancellationPending)
            {
                try { Utils.DeleteExtension(extension); } catch { }
                try { Directory.Delete(tempPath); } catch { }
                try { Directory.Delete(backupFolder1); } catch { }
                e.Cancel = true; return;
            }

            // The media record is keyed by the package-relative path. A missing record yields -2,
            // and the completion handler then offers clearing data or re-importing.
            MediaRecord mediaRecord = DB_Helper.getInstance().getMediaRecord(filePath);
            if (mediaRecord == null)
            {
                try { Utils.DeleteExtension(extension); } catch { }
                try { Directory.Delete(tempPath); } catch { }
                try { Directory.Delete(backupFolder1); } catch { }
                e.Result = -2;
                return;
            }
            string key = mediaRecord.key;

            if (((BackgroundWorker)sender).CancellationPending)
            {
                try { Utils.DeleteExtension(extension); } catch { }
                try { Directory.Delete(tempPath); } catch { }
                try { Directory.Delete(backupFolder1); } catch { }
                e.Cancel = true; return;
            }

            string int_MAC_ADDRESS = Utils.GetMACAddress(null);

            // The record's key must equal this machine's MAC address. A mismatch yields -1, which
            // means the file is bound to another device.
            if (int_MAC_ADDRESS != key)
            {
                try { Utils.DeleteExtension(extension); } catch { }
                try { Directory.Delete(tempPath); } catch { }
                try { Directory.Delete(backupFolder1); } catch { }
                e.Result = -1;
                return;
            }

            if (((BackgroundWorker)sender).CancellationPending)
            {
                try { Utils.DeleteExtension(extension); } catch { }
                try { Directory.Delete(tempPath); } catch { }
                try { Directory.Delete(backupFolder1); } catch { }
                e.Cancel = true; return;
            }

            string securityToken = DB_Helper.getInstance().getSecurityKey(mediaRecord.token);

            string decryptedFilesPath = SHIELD.Properties.Settings.Default.DecFilePaths;
            // The output path is appended to a comma-separated list in the persisted settings, and
            // saved before decryption starts. The path is therefore recorded even if the process
            // ends while the file exists.
            SHIELD.Properties.Settings.Default.DecFilePaths = string.IsNullOrWhiteSpace(decryptedFilesPath) ? encFilePath : decryptedFilesPath + "," + encFilePath;

            if (((BackgroundWorker)sender).CancellationPending)
            {
                try { Utils.DeleteExtension(extension); } catch { }
                try { Directory.Delete(tempPath); } catch { }
                try { Directory.Delete(backupFolder1); } catch { }
                e.Cancel = true; return;
            }

            SHIELD.Properties.Settings.Default.Save();

            if (((BackgroundWorker)sender).CancellationPending)
            {
                try { Utils.DeleteExtension(extension); } catch { }
                try { Directory.Delete(tempPath); } catch { }
                try { Directory.Delete(backupFolder1); } catch { }
                e.Cancel = true; return;
            }

            java.io.File tempAnswerFile = null;
            try
            {
                decryptAndPlay = new DecryptAndPlay(ppath);
                // On success, decryptFile returns the decrypted file. On failure, the
                // DecryptAndPlay instance itself is the result, so the completion handler can read
                // its error code.
                tempAnswerFile = decryptAndPlay.decryptFile(encFilePath, securityToken, key, key);
            }
            catch
            {

            }
            if (tempAnswerFile != null)
                e.Result = tempAnswerFile;
            else
                e.Result = decryptAndPlay;
            // A non-empty activation code for the record's token is stored in the application's
            // resources.
            string temp = DB_Helper.getInstance().getActivationCode(mediaRecord.token);
            if (temp != null)
                if (temp != "")
                    System.Windows.Application.Current.Resources["ActivationCode"] = temp;
            if (((BackgroundWorker)sender).CancellationPending)
            {
                try { File.Delete(encFilePath); } catch { }
                try { Utils.DeleteExtension(extension); } catch { }
                try { Directory.Delete(tempPath); } catch { }
                try { Directory.Delete(backupFolder1); } catch { }
                e.Cancel = true; return;
            }
        }

        /// <summary>
        /// Runs on the UI thread once decryption ends. It always closes the popup and re-enables
        /// closing, and returns quietly if the work was cancelled. Otherwise it shows an error for
        /// each failure code, or opens the decrypted file in the viewer chosen by currentFileType.
        /// </summary>
        private void doneDecryptingFile(object sender, RunWorkerCompletedEventArgs e)
        {
            enableCloseWindow = true;
            popup.Close();
            isPopUpActive = false;

            if (e.Cancelled) return;

            if (e.Result is DecryptAndPlay)
            {
                DecryptAndPlay DNP = (DecryptAndPlay)e.Result;
                int error = DNP.getError();
                switch (error)
                {
                    case -12:
                        MessageBox.Show("This file is not supported. For more information, \nplease contact concerned representative.", "Incomapatible File");
                        break;
                    case -11:
                        MessageBox.Show("System could not play this file. \nPlease try again after some time.", "Error");
                        break;
                    case -2:
                        // Both -2 paths depend on whether the media is still in the database. If
                        // it is, the user may delete the whole package's data, and the window
                        // closes. If not, re-importing through ImportFile is offered.
                        string currentFilePath = filePath.Replace(currentPkgPath, "");
                        if (DB_Helper.getInstance().isMediaExists(currentFilePath))
                        {
                            MessageBoxResult result = MessageBox.Show("System could not play this file. \nPlease try clearing this related data from libary. \nDo you want to clear now?", "Error", MessageBoxButton.YesNo);
                            switch (result)
                            {
                                case MessageBoxResult.Yes:
                                    if (DB_Helper.getInstance().deletePackageAndMedia(currentPkgName, currentPkgPath))
                                    {
                                        MessageBox.Show("Data has been cleared and window will exit now.", "Success");
                                        Close();
                                    }
                                    break;
                                case MessageBoxResult.No:
                                    break;
                            }
                        }
                        else
                        {
                            MessageBoxResult result = MessageBox.Show("System could not play this file.\nIt might work if you import it again.\nDo you want to import it?", "Error", MessageBoxButton.YesNo);
                            switch (result)
                            {
                                case MessageBoxResult.Yes:
                                    ImportFile();
                                    break;
                                case MessageBoxResult.No:
                                    break;
                            }
                        }
                        break;
                    default:
                        MessageBox.Show("Unable to load file. \nPlease try again after some time.", "Error");
                        break;
                }
                return;
            }

            if (e.Result is java.io.File)
            {
                java.io.File tempAnswerFile = (java.io.File)e.Result;
                string finalFilePath = tempAnswerFile.getAbsolutePath();
                // The decrypted path is recorded so Window_Closing can delete it later.
                decrptedFilePathsList.Add(finalFilePath);
                if (currentFileType == FileTypes.mp4 || currentFileType == FileTypes.mp3)
                {
                    // Audio and video share the video player form, with only the title changed for
                    // mp3. It is shown modally, and the reading progress bar is refreshed once it
                    // closes.
                    var videoPlayer = VideoPlayerForm.getInstance(finalFilePath);
                    if (currentFileType == FileTypes.mp3)
                        videoPlayer.Text = "Shield - Audio Player";
                    videoPlayer.fullName = filePath;
                    videoPlayer.currentPkgPath = this.currentPkgPath;
                    videoPlayer.Closed += (a, b) =>
                    {
                        pbReadingStatus.Value = this.GetReadingStatus();
                        try
                        {
                            this.Show();
                        }
                        catch (Exception ex) { }
                    };
                    this.Hide();
                    videoPlayer.ShowDialog();
                }
                else if (currentFileType == FileTypes.pdf)
                {
                    var obj = new MainForm(finalFilePath, false);
                    obj.fullName = filePath;
                    obj.currentPkgPath = this.currentPkgPath;
                    isPlayerOrReaderOpened = true;
                    obj.Closed += (a, b) =>
                    {
                        isPlayerOrReaderOpened = false;
                        pbReadingStatus.Value = this.GetReadingStatus();
                        try
                        {
                            this.Show();
                        }
                        catch (Exception ex) { }
                    };
                    this.Hide();
                    // Application.Run starts a Windows Forms message loop for the reader and
                    // blocks here until the form closes. isPlayerOrReaderOpened keeps this window
                    // from being clicked or closed during that time.
                    System.Windows.Forms.Application.Run(obj);
                }
                else if (currentFileType == FileTypes.swf)
                {
                    var obj = new FlashPlayer(finalFilePath);
                    obj.fullName = filePath;
                    obj.currentPkgPath = this.currentPkgPath;
                    isPlayerOrReaderOpened = true;
                    obj.Closed += (a, b) =>
                    {
                        isPlayerOrReaderOpened = false;
                        pbReadingStatus.Value = this.GetReadingStatus();
                        try
                        {
                            this.Show();
                        }
                        catch (Exception ex) { }
                    };
                    this.Hide();
                    System.Windows.Forms.Application.Run(obj);
                }
                else if (currentFileType == FileTypes.epub)
                {
                    var obj = new epub_reader.MainForm(finalFilePath);
                    obj.fullName = filePath;
                    obj.currentPkgPath = this.currentPkgPath;
                    isPlayerOrReaderOpened = true;
                    obj.Closed += (a, b) =>
                    {
                        isPlayerOrReaderOpened = false;
                        pbReadingStatus.Value = this.GetReadingStatus();
                        try
                        {
                            this.Show();
                        }
                        catch (Exception ex) { }
                    };
                    this.Hide();
                    System.Windows.Forms.Application.Run(obj);
                }
                else if (currentFileType == FileTypes.xml)
                {
                    // In test history mode, the test player opens in review mode, without the
                    // instructions dialog or the expiry checks.
                    if (currentFilePlayerMode == "testhistory")
                    {
                        TestPlayer testPlayer = new TestPlayer(finalFilePath, filePath);
                        testPlayer.IsReviewOn = true;
                        testPlayer.Closed += (a, b) =>
                        {
                            FoldersNFilesAdapter.isPlayerOrReaderOpened = false;
                            this.Show();
                        };
                        testPlayer.Show();
                        this.Hide();
                        FoldersNFilesAdapter.isPlayerOrReaderOpened = true;
                    }
                    else
                    {
                        try
                        {
                            XmlSerializer deserializer = new XmlSerializer(typeof(SHIELD.TestPaper.Test), new XmlRootAttribute("Test"));
                            SHIELD.TestPaper.Test test;
                            using (XmlTextReader reader = new XmlTextReader(finalFilePath))
                                test = (SHIELD.TestPaper.Test)deserializer.Deserialize(reader);
                            if (test != null)
                            {
                                // ExpiryDate is parsed as M/d/yyyy with the invariant culture. Any
                                // parse or deserialisation failure is swallowed, and the
                                // instructions dialog still opens.
                                DateTime dt = DateTime.ParseExact(test.Tests.TestPaper.ExpiryDate, "M/d/yyyy", System.Globalization.CultureInfo.InvariantCulture);

                                var isTestExpired = 0;
                                var _test = DB_Helper.getInstance().getTEST(test.Tests.TestPaper.Id);
                                if (_test != null)
                                {
                                    // Remaining attempts are ExpiryCount minus the stored
                                    // AttemptedCount, or ExpiryCount for a test never attempted.
                                    // For example, ExpiryCount 3 with AttemptedCount 3 gives 0,
                                    // and the test is refused.
                                    isTestExpired = Convert.ToInt32(test.Tests.TestPaper.ExpiryCount) - Convert.ToInt32(_test.AttemptedCount);
                                }
                                else
                                {
                                    isTestExpired = Convert.ToInt32(test.Tests.TestPaper.ExpiryCount);
                                }
                                if (dt < DateTime.Now)
                                {
                                    MessageBox.Show("Test expired date is elapsed.\nTest cannot be attempted.", "Test expired", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    return;
                                }
                                else if (isTestExpired <= 0)
                                {
                                    MessageBox.Show("Number of attempts for taking test is elapsed.\nTest cannot be attempted.", "Test expired", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    return;
                                }
                            }

                        }
                        catch (Exception ex) { }

                        SHIELD.TestPlayerInstructions objTestPlayerInstructions = new SHIELD.TestPlayerInstructions(finalFilePath);
                        objTestPlayerInstructions.btnCancel.Click += (a, b) =>
                        {
                            objTestPlayerInstructions.Close();
                        };
                        // Start and Resume open the same test player. Device status is rechecked
                        // at click time. When the player closes, the folder is relisted, so the
                        // paused or finished icons are updated.
                        objTestPlayerInstructions.btnStartTest.Click += (a, b) =>
                        {
                            if (!Utils.IsDeviceEnabled_gbl)
                            {
                                Utils.ExitApp(true);
                            }
                            else
                            {
                                TestPlayer testPlayer = new TestPlayer(finalFilePath, filePath);
                                testPlayer.Closed += (d, c) =>
                                {
                                    FoldersNFilesAdapter.isPlayerOrReaderOpened = false;
                                    this.GetFolderOrFileInfoNDisplay(System.IO.Path.GetDirectoryName(filePath));
                                    this.Show();
                                };
                                testPlayer.Show();
                                this.Hide();
                                FoldersNFilesAdapter.isPlayerOrReaderOpened = true;
                                objTestPlayerInstructions.Close();
                            }
                        };
                        objTestPlayerInstructions.btnResumeTest.Click += (a, b) =>
                        {
                            if (!Utils.IsDeviceEnabled_gbl)
                            {
                                Utils.ExitApp(true);
                            }
                            else
                            {
                                TestPlayer testPlayer = new TestPlayer(finalFilePath, filePath);
                                testPlayer.Closed += (d, c) =>
                                {
                                    FoldersNFilesAdapter.isPlayerOrReaderOpened = false;
                                    this.GetFolderOrFileInfoNDisplay(System.IO.Path.GetDirectoryName(filePath));
                                    this.Show();
                                };
                                testPlayer.Show();
                                this.Hide();
                                FoldersNFilesAdapter.isPlayerOrReaderOpened = true;
                                objTestPlayerInstructions.Close();
                            }
                        };
                        // The instructions dialog exposes its own parse outcome. It is shown only
                        // if the test paper XML could be read.
                        if (objTestPlayerInstructions.TestPaperParseXml != "ParseFailed")
                        {
                            objTestPlayerInstructions.Owner = this;
                            objTestPlayerInstructions.ShowDialog();
                        }
                        else
                        {
                            MessageBox.Show("Can't open test paper, ", "Invalid test paper", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        }
                    }
                }
                // Reset after a viewer has been chosen, so a later completion cannot reuse a stale
                // type.
                currentFileType = -1;
                return;
            }

            // Integer results come from the early checks in startDecryptingFile. Other integer
            // values are ignored without a message.
            if (e.Result is int)
            {
                var resultInt = (int)e.Result;
                switch (resultInt)
                {
                    case -1:
                        MessageBox.Show("This file cannot be used, \nsince it is already used in another device");
                        break;
                    case -2:
                        string currentFilePath = filePath.Replace(currentPkgPath, "");
                        if (DB_Helper.getInstance().isMediaExists(currentFilePath))
                        {
                            MessageBoxResult result = MessageBox.Show("System could not play this file. \nPlease try clearing this related data from libary. \nDo you want to clear now?", "Error", MessageBoxButton.YesNo);
                            switch (result)
                            {
                                case MessageBoxResult.Yes:
                                    if (DB_Helper.getInstance().deletePackageAndMedia(currentPkgName, currentPkgPath))
                                    {
                                        MessageBox.Show("Data has been cleared and window will exit now.", "Success");
                                        Close();
                                    }
                                    break;
                                case MessageBoxResult.No:
                                    break;
                            }
                        }
                        else
                        {
                            MessageBoxResult result = MessageBox.Show("System could not play this file.\nIt might work if you import it again.\nDo you want to import it?", "Error", MessageBoxButton.YesNo);
                            switch (result)
                            {
                                case MessageBoxResult.Yes:
                                    ImportFile();
                                    break;
                                case MessageBoxResult.No:
                                    break;
                            }
                        }
                        break;
                    default:

                        break;
                }

                return;
            }

        }
        #endregion
        /// <summary>
        /// Gets the stored reading percentage for the folder held in parentPath. The key is the
        /// path relative to the package with a trailing backslash, and doubled backslashes are
        /// collapsed. For example, package path C:\P and folder C:\P\Pkg\Ch1 give \Pkg\Ch1\. Any
        /// failure gives 0.
        /// </summary>
        private int GetReadingStatus()
        {
            string packagePath = "";
            int statusPer = 0;
            try
            {
                packagePath = parentPath.Replace(currentPkgPath, "") + "\\";
                packagePath = packagePath.Replace(@"\\", @"\");
                statusPer = DB_Helper.getInstance().getReadingProgressForFolderPath(packagePath);
            }
            catch (Exception) { }
            return statusPer;
        }

        /// <summary>
        /// Rebuilds the tile list for a folder. Ordinary subfolders come first, then HLS folders,
        /// then files with a supported extension, each group in natural sort order. Along the way
        /// it sets thumbnails, test status icons and download flags, and updates the reading
        /// progress bar.
        /// </summary>
        private void GetFolderOrFileInfoNDisplay(string path)
        {
            CheckTestsFolderInMedia(path);
            // Stored before listing, so GetReadingStatus and the progress bar below use this
            // folder.
            parentPath = path;
            string sourcePath = path;
            DirectoryInfo source = new DirectoryInfo(sourcePath);
            DirectoryInfo[] directoryList = source.GetDirectories();
            FileInfo[] fileList = null;
            fileList = source.GetFiles().Where
                 (f => f.Extension == FileTypesExtension.pdf ||
                 f.Extension == FileTypesExtension.mp4 ||
                 f.Extension == FileTypesExtension.swf ||
                 f.Extension == FileTypesExtension.epub ||
                 f.Extension == FileTypesExtension.xml ||
                 f.Extension == FileTypesExtension.mp3).ToArray();
            string directoryName, extension, fullName, name, imageSource;
            bool isDirectory;
            bool IsTestNotCompleted = false;
            lsFilesOrFolders.Clear();
            List<FileOrFolderInfo> list_Tests = new List<FileOrFolderInfo>();
            directoryList = directoryList.OrderBy(item => item.Name, new SHIELD.Helpers.NaturalSortComparer<string>(true)).ToArray();
            for (int i = 0; i < directoryList.Length; i++)
            {
                // Folders starting with a dot are hidden; this covers .tests, reached through its
                // own button, and the .temp staging folder. HLS folders, whose names are longer
                // than four characters and end in the mp4 extension, are held back and added after
                // the ordinary folders.
                if (directoryList[i].Name.Substring(0, 1) == ".")
                    continue;
                if (directoryList[i].Name.Length > 4 && directoryList[i].Extension == FileTypesExtension.mp4 && File.GetAttributes(directoryList[i].FullName).HasFlag(FileAttributes.Directory))
                {
                    directoryName = directoryList[i].Parent.ToString();
                    extension = directoryList[i].Extension;
                    fullName = directoryList[i].FullName;
                    name = directoryList[i].Name;
                    isDirectory = false;
                    imageSource = @"/Images/video.png";
                    IsTestNotCompleted = false;
                    // The display name drops the last four characters, so a folder named
                    // "Intro.mp4" shows as "Intro". A zero-length master.m3u8 marks the item for
                    // download; a non-empty one offers re-download.
                    var tempFileObj = new FileOrFolderInfo(directoryName, extension, fullName, name.Substring(0, name.Length - 4), isDirectory, imageSource, IsTestNotCompleted);
                    if (File.Exists(tempFileObj.fullName + "\\master.m3u8"))
                    {
                        if (new FileInfo(tempFileObj.fullName + "\\master.m3u8").Length <= 0)
                            tempFileObj.IsFileDownloadRequired = System.Windows.Visibility.Visible;
                        else
                            tempFileObj.reDownloadRequired = System.Windows.Visibility.Visible;
                    }
                    list_Tests.Add(tempFileObj);
                }
                else
                {
                    directoryName = directoryList[i].Parent.ToString();
                    extension = "";
                    fullName = directoryList[i].FullName;
                    name = directoryList[i].Name;
                    isDirectory = true;
                    imageSource = @"/Images/folder.png";
                    IsTestNotCompleted = false;
                    var tempFileObj = new FileOrFolderInfo(directoryName, extension, fullName, name, isDirectory, imageSource, IsTestNotCompleted);
                    lsFilesOrFolders.Add(tempFileObj);
                }
            }
            foreach (var item in list_Tests)
            {
                lsFilesOrFolders.Add(item);
            }
            fileList = fileList.OrderBy(item => item.Name, new SHIELD.Helpers.NaturalSortComparer<string>(true)).ToArray();
            for (int i = 0; i < fileList.Length; i++)
            {
                directoryName = fileList[i].DirectoryName;
                extension = fileList[i].Extension;
                fullName = fileList[i].FullName;
                name = fileList[i].Name;
                isDirectory = false;
                string thumbNailPath = "";
                string filePath = fullName.Replace(currentPkgPath, "");
                string thumbsPath = DB_Helper.getInstance().getThumbnailsPathForPackagedFile(filePath);

                // A thumbnail is only looked for when the database has a thumbnail entry for the
                // file. The path is then derived from the file path, not from that entry.
                if (thumbsPath.Trim() != "")
                {
                    string thumbFolder = ConfigurationManager.AppSettings.Get("thumbsFolder");
                    string fileFolder = ConfigurationManager.AppSettings.Get("TestsFolder");
                    Regex rgx = new Regex("");
                    string tempPath = "";
                    string folderSearchPath = "";
                    // The first occurrence of the TestsFolder setting is replaced by the
                    // thumbsFolder setting. Otherwise the first occurrence of the package name
                    // gets the thumbs folder inserted after it. For example, with thumbsFolder set
                    // to thumbs, \Pkg\Ch1\a.pdf becomes \Pkg\thumbs\Ch1\a.pdf.
                    if (filePath.Contains(fileFolder))
                    {
                        rgx = new Regex(Regex.Escape(fileFolder));
                        tempPath = rgx.Replace(filePath, thumbFolder, 1);
                    }
                    else
                    {
                        rgx = new Regex(Regex.Escape(currentPkgName));
                        tempPath = rgx.Replace(filePath, currentPkgName + "\\" + thumbFolder, 1);
                    }
                    // The last dot becomes an underscore and ".png" is appended, which gives
                    // a_pdf.png. If that file is missing, the fallback drops the extension
                    // instead, giving a.png.
                    int dotIndex = tempPath.LastIndexOf('.');
                    if (dotIndex >= 0)
                        tempPath = tempPath.Substring(0, dotIndex) + "_" + tempPath.Substring(dotIndex + 1);
                    thumbNailPath = Path.GetFullPath(currentPkgPath + "\\" + tempPath + ".png");
                    if (!File.Exists(thumbNailPath))
                    {
                        if (dotIndex >= 0)
                            folderSearchPath = tempPath.Substring(0, dotIndex) + ".png";
                        thumbNailPath = Path.GetFullPath(currentPkgPath + "\\" + folderSearchPath);
                    }
                }
                if (extension == FileTypesExtension.pdf)
                    imageSource = @"/Images/pdf.png";
                else if (extension == FileTypesExtension.mp4)
                    imageSource = @"/Images/video.png";
                else if (extension == FileTypesExtension.swf)
                    imageSource = @"/Images/swf.png";
                else if (extension == FileTypesExtension.epub)
                    imageSource = @"/Images/epub.png";
                else if (extension == FileTypesExtension.xml)
                    imageSource = @"/Images/ic_test_default.png";
                else if (extension == FileTypesExtension.mp3)
                    imageSource = @"/Images/audio.png";
                else
                    imageSource = @"/Images/unknown_file.png";

                // A thumbnail on disk replaces the icon chosen by extension.
                if (File.Exists(thumbNailPath))
                    imageSource = thumbNailPath;
                IsTestNotCompleted = false;
                if (extension == FileTypesExtension.xml)
                {
                    Utils.LogFile("imageSourcePath", thumbNailPath, "");
                    Utils.LogFile("fullName", thumbNailPath, "");
                    // For tests inside .tests, a thumbnail path with the package name removed is
                    // used when that file exists.
                    if (File.Exists(thumbNailPath.Replace(currentPkgName, "")) && fullName.Contains(".tests"))
                        imageSource = thumbNailPath.Replace(currentPkgName, "");
                    Utils.LogFile("imageSource", imageSource, "");
                    var currentTestStatus = DB_Helper.getInstance().CheckForTestHistory(name.Substring(0, name.Length - 4), fullName);
                    // A status of 0 or paused leaves IsTestNotCompleted false, and any other
                    // status sets it true. The paused and finished statuses also replace the tile
                    // image.
                    if (currentTestStatus == 0 || currentTestStatus == TestPlayerModel.STATUS_PAUSED)
                        IsTestNotCompleted = false;
                    else
                        IsTestNotCompleted = true;
                    if (currentTestStatus == TestPlayerModel.STATUS_PAUSED)
                        imageSource = "/Images/ic_test_paused.png";
                    else if (currentTestStatus == TestPlayerModel.STATUS_FINISHED)
                        imageSource = "/Images/ic_test_finished.png";
                }

                var obj = new FileOrFolderInfo(directoryName, extension, fullName, name.Substring(0, name.Length - 4), isDirectory, imageSource, IsTestNotCompleted);
                // Zero-length files are placeholders, marked as needing download. Files with
                // content offer re-download instead.
                if (File.Exists(obj.fullName))
                {
                    if (new FileInfo(obj.fullName).Length <= 0)
                        obj.IsFileDownloadRequired = System.Windows.Visibility.Visible;
                    else
                        obj.reDownloadRequired = System.Windows.Visibility.Visible;
                }
                lsFilesOrFolders.Add(obj);
            }

            icFileInfoList.ItemsSource = lsFilesOrFolders;
            pbReadingStatus.Visibility = System.Windows.Visibility.Collapsed;
            // The progress bar is shown only outside the tests folder, and only when App2.config
            // enables it.
            if (!path.Contains(".tests") && this.IsReadingProgressRequiredAtExplorer)
            {
                pbReadingStatus.Value = this.GetReadingStatus();
                pbReadingStatus.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Starts re-importing the last clicked file on a worker, guarded by the same flags as
        /// decryption. Closing is blocked until doneImportingFile re-enables it.
        /// </summary>
        private void ImportFile()
        {
            try
            {
                if (isPlayerOrReaderOpened) return;
                if (isPopUpActive) return;

                popup = new PopUp();
                popup.Owner = this;
                popup.ProgressLable.Text = "Importing the file..";
                if (!popup.IsActive)
                {
                    enableCloseWindow = false;
                    isPopUpActive = true;
                    popup.Show();
                }

                BackgroundWorker worker = new BackgroundWorker();
                worker.WorkerReportsProgress = true;
                worker.WorkerSupportsCancellation = true;
                worker.DoWork += new DoWorkEventHandler(startImportingFile);
                worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(doneImportingFile);
                worker.RunWorkerAsync(filePath);
            }
            catch (Exception e) { }
        }
        /// <summary>
        /// Runs on the import worker. It re-encrypts the file for this machine's MAC address
        /// through ConvertAndAdd, using the package token, then stores a new media record. Results:
        /// 1 on success, -2 if re-encryption fails, -8 without server settings, and -4 for any
        /// exception.
        /// </summary>
        private void startImportingFile(object sender, DoWorkEventArgs e)
        {
            try
            {
                string loginID = DB_Helper.getInstance().getStudentLoginID();
                string password = DB_Helper.getInstance().getStudentLoginPassword();
                ServerSettings ss = DB_Helper.getInstance().getServerSettings();
                string int_MAC_ADDRESS = Utils.GetMACAddress(null);
                if (ss == null)
                {
                    e.Result = -8;
                    return;
                }
                Dictionary<string, string> dns = DB_Helper.getInstance().GetPackageSKAndToken(currentPkgName, currentPkgPath);
                Package pkg = DB_Helper.getInstance().getPackageFromDB(currentPkgName, currentPkgPath);
                convertAndAdd = new ConvertAndAdd(currentPkgPath, loginID, password, ss.getIP(), ss.getPort(), "Windows", "Windows-Build");
                int result = convertAndAdd.startReEncryption(int_MAC_ADDRESS, filePath, dns["TOKEN"]);
                if (result == 1)
                {
                    eaft.decrypter.MediaRecord mr = convertAndAdd.getMediaRecord();
                    string tempFilePath = mr.getFilePath().Replace(currentPkgPath, "");
                    string thumbs = "";
                    try
                    {
                        string thumbFolder = System.Configuration.ConfigurationManager.AppSettings.Get("thumbsFolder");
                        string fileFolder = System.Configuration.ConfigurationManager.AppSettings.Get("TestsFolder");
                        if (mr.getThumbname() != null)
                        {
                            // The thumbnail name comes from the first occurrence of the tests
                            // folder, or else of the package name, replaced by the thumbs folder.
                            // The last dot becomes an underscore and ".png" is appended. It is
                            // computed only when the converted record has a thumbnail name.
                            Regex rgx = new Regex(Regex.Escape(tempFilePath.Contains(fileFolder) ? fileFolder : currentPkgName));
                            thumbs = rgx.Replace(tempFilePath, thumbFolder, 1);
                            int commaIndex = thumbs.LastIndexOf('.');
                            if (commaIndex >= 0)
                                thumbs = thumbs.Substring(0, commaIndex) + "_" + thumbs.Substring(commaIndex + 1);
                            thumbs = thumbs + ".png";
                        }
                    }
                    catch (Exception exx) { }
                    MediaRecord record = new MediaRecord();
                    record.filePath = tempFilePath;
                    // The title is the last backslash-separated segment of the converted record's
                    // title.
                    string[] tempFilePath_Split = mr.getTitle().Split('\\');
                    record.title = tempFilePath_Split.Last();
                    record.thumbname = thumbs.Replace("/", "\\");
                    record.key = mr.getKey();
                    record.token = mr.getToken();
                    record.enabled = true;
                    record.PackageID = pkg.getId();
                    DB_Helper.getInstance().addMediaItemToDB(record);
                    e.Result = 1;
                    return;
                }
                else
                {
                    e.Result = -2;
                    return;
                }
            }
            catch (Exception exx)
            {
            }
            e.Result = -4;
        }
        /// <summary>
        /// Shows the outcome of an import on the UI thread, keyed by the integer result codes set
        /// in startImportingFile.
        /// </summary>
        private void doneImportingFile(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                enableCloseWindow = true;
                popup.Close();
                isPopUpActive = false;
                if (e.Result is int)
                {
                    int result = (int)e.Result;
                    switch (result)
                    {
                        case -8:
                            MessageBox.Show(this, "Please verify server settings and try again. \nFor more information, \nplease contact support team.", "Invalid Server Settings");
                            break;
                        case -2:
                            MessageBox.Show(this, "Can't import the file", "Invalid file", MessageBoxButton.YesNo);
                            break;
                        case 1:
                            MessageBox.Show(this, "The file import successful,\nyou can play file now.", "Success");
                            break;
                        default:
                            MessageBox.Show(this, "Some error occurred. \nFor more information, \nplease contact support team.", "Error");
                            break;
                    }
                    return;
                }
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Loads the package's live events in date order and builds the bound view models. An event
        /// that fails to convert is skipped. The events column gets 0.4 star width when there are
        /// events and zero width otherwise.
        /// </summary>
        private void GetLiveStreamDetails()
        {
            try
            {
                var list1 = DB_Helper.getInstance().getLiveStreamDetailsForPackage(DB_Helper.getInstance().getPackageID(currentPkgName, currentPkgPath).ToString());
                list1 = list1.OrderBy(x => x.date).ToList();
                this.listLiveStreamDetailsViewModel = new List<LiveStreamDetailsViewModel>();
                LiveStreamDetailsViewModel liveStreamDetailsViewModel = null;

                foreach (var item in list1)
                {
                    try
                    {
                        liveStreamDetailsViewModel = new LiveStreamDetailsViewModel();
                        liveStreamDetailsViewModel.liveId = item.liveId;
                        liveStreamDetailsViewModel.subject = item.subject;
                        liveStreamDetailsViewModel.description = item.description;
                        liveStreamDetailsViewModel.time = item.timeFrom + " - " + item.timeTo;
                        liveStreamDetailsViewModel.liveUrl = item.liveUrl;
                        liveStreamDetailsViewModel.playerUrl = item.playerUrl;
                        // The stored date is in milliseconds and is moved forward one day before
                        // it is formatted and compared with today.
                        DateTime eventDate = Utils.getDateTimeFromMills(item.date.ToString());
                        eventDate = eventDate.AddDays(1);
                        liveStreamDetailsViewModel.date = eventDate.ToString("MMM dd, yyyy");
                        if (DateTime.Now.Date == eventDate.Date)
                        {
                            liveStreamDetailsViewModel.isNotTodayEvent = Visibility.Collapsed;
                            liveStreamDetailsViewModel.isTodayEvent = Visibility.Visible;
                        }
                        listLiveStreamDetailsViewModel.Add(liveStreamDetailsViewModel);
                    }
                    catch (Exception ex)
                    {
                    }
                }

                icLiveEvents.ItemsSource = listLiveStreamDetailsViewModel;
                if (listLiveStreamDetailsViewModel.Count > 0)
                {
                    icLiveEvents.Visibility = Visibility.Visible;
                    colLiveStreamGrdContents.Width = new GridLength(0.4, GridUnitType.Star);
                }
                else
                {
                    icLiveEvents.Visibility = Visibility.Collapsed;
                    colLiveStreamGrdContents.Width = new GridLength(0, GridUnitType.Star);
                }
            }
            catch (Exception ex)
            {

            }
        }
    }
}
