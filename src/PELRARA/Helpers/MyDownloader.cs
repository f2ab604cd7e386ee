using System;
using System.IO;
using System.Net;

namespace PELRARA.Helpers
{
    /// <summary>
    /// Downloads one file into a folder, under the last part of its URL as file name.
    /// </summary>
    public class MyDownloader
    {
        private string url;
        private string downloadToDir;

        /// <summary>
        /// "NotStarted", "Downloading", "DownloadEnded" (done) or "DownloadFailed".
        /// </summary>
        public string downloadStatus = "NotStarted";

        /// <summary>
        /// connections is the number of parallel connections the caller asks for; the file is
        /// fetched over one.
        /// </summary>
        public MyDownloader(string url, string downloadToDir, int connections)
        {
            this.url = url;
            this.downloadToDir = downloadToDir;
        }

        /// <summary>
        /// Downloads the file and returns when done; downloadStatus tells how it went.
        /// </summary>
        public void startDownload()
        {
            try
            {
                downloadStatus = "Downloading";
                Uri uri = new Uri(url);
                string fileName = Path.GetFileName(Uri.UnescapeDataString(uri.AbsolutePath));
                Directory.CreateDirectory(downloadToDir);
                using (WebClient webClient = new WebClient())
                {
                    webClient.DownloadFile(uri, Path.Combine(downloadToDir, fileName));
                }
                downloadStatus = "DownloadEnded";
            }
            catch (Exception ex)
            {
                downloadStatus = "DownloadFailed";
                Utils.LogFile(ex.Message, "MyDownloader", url);
            }
        }
    }
}
