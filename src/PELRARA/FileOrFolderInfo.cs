/*
 * Holds one browser entry's path parts, icon and flags, set once through the constructor. Two
 * Visibility markers raise PropertyChanged when set, so a bound view updates them after the item
 * is shown.
 */
using System.ComponentModel;
using System.Windows;

namespace PELRARA
{
    /// <summary>
    /// One file or folder shown in the library browser. The two download markers change after
    /// the item is shown, so they notify the view.
    /// </summary>
    public class FileOrFolderInfo : INotifyPropertyChanged
    {
        /// <summary>
        /// Both markers start Collapsed, so a new item shows neither until a caller sets it.
        /// </summary>
        private Visibility isFileDownloadRequired = Visibility.Collapsed;
        private Visibility reDownloadRequiredValue = Visibility.Collapsed;

        public FileOrFolderInfo(string directoryName, string extension, string fullName, string name, bool isDirectory, string imageSource, bool IsTestNotCompleted)
        {
            this.directoryName = directoryName;
            this.extension = extension;
            this.fullName = fullName;
            this.name = name;
            this.isDirectory = isDirectory;
            this.imageSource = imageSource;
            this.IsTestNotCompleted = IsTestNotCompleted;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string directoryName { get; set; }
        public string extension { get; set; }
        public string fullName { get; set; }
        public string name { get; set; }
        public bool isDirectory { get; set; }
        public string imageSource { get; set; }
        public bool IsTestNotCompleted { get; set; }

        public Visibility IsFileDownloadRequired
        {
            get { return isFileDownloadRequired; }
            // Raises PropertyChanged on every set, even when the value is unchanged. The ?. skips
            // the call when no one has subscribed.
            set
            {
                isFileDownloadRequired = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsFileDownloadRequired)));
            }
        }

        public Visibility reDownloadRequired
        {
            get { return reDownloadRequiredValue; }
            set
            {
                reDownloadRequiredValue = value;
                // The event name comes from nameof, so it always matches the property the view
                // binds to.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(reDownloadRequired)));
            }
        }
    }
}
