// The program's content readers and players: PELRARA.MainForm (PDF), PELRARA.VideoPlayerForm
// (video and audio) and PELRARA.FlashPlayer (SWF); epub_reader.MainForm (EPUB) shares ReaderForm.
// Their rendering is not rebuilt here: each is a plain Windows Forms window that shows the file's
// name, the whole file as one page. What the program asks of them is kept: when a reader closes it
// records the reading of its file.
using System;
using System.IO;
using System.Windows.Forms;

namespace PELRARA
{
    public class ReaderForm : Form
    {
        public string fullName;
        public string currentPkgPath;
        // The name the reading is recorded under when the opener gives one (a web document's id).
        protected string pdfName;

        protected ReaderForm(string title, string filePath)
        {
            Text = title;
            Controls.Add(new Label { Text = Path.GetFileName(filePath), Dock = DockStyle.Fill });
        }

        // The one page shown is the whole file, so a reading is 1 viewed of 1. A packaged file is
        // recorded under its path inside the package folder, as its media row stores it.
        protected override void OnClosed(EventArgs e)
        {
            string fileName = pdfName ?? (string.IsNullOrEmpty(currentPkgPath) ? fullName : fullName.Replace(currentPkgPath, ""));
            DB_Helper.getInstance().UpdateFileReadingData(fileName, 1, 1);
            base.OnClosed(e);
        }
    }

    public class MainForm : ReaderForm
    {
        public MainForm(string filePath, bool flag) : base("PDF Reader", filePath)
        {
        }

        public MainForm(string filePath, bool flag, string pdfName) : this(filePath, flag)
        {
            this.pdfName = pdfName;
        }
    }

    public class VideoPlayerForm : ReaderForm
    {
        private VideoPlayerForm(string filePath) : base("Video Player", filePath)
        {
        }

        public static VideoPlayerForm getInstance(string filePath)
        {
            return new VideoPlayerForm(filePath);
        }
    }

    public class FlashPlayer : ReaderForm
    {
        public FlashPlayer(string filePath) : base("Flash Player", filePath)
        {
        }
    }
}
