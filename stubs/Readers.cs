// Stand-ins for the content readers and players, renderers that are not rebuilt here:
// PELRARA.MainForm (the PDF reader), PELRARA.VideoPlayerForm (the video/audio player),
// PELRARA.FlashPlayer (the SWF player) and epub_reader.MainForm (the EPUB reader).
// Each is a plain Windows Forms window that shows the name of the file it was given, with the
// members their callers use (the program sets fullName/currentPkgPath, then ShowDialog or
// Application.Run, and waits for Closed).
using System.IO;
using System.Windows.Forms;

namespace PELRARA
{
    public class MainForm : Form
    {
        public string fullName;
        public string currentPkgPath;

        public MainForm(string filePath, bool flag)
        {
            Text = "PDF Reader";
            Controls.Add(new Label { Text = Path.GetFileName(filePath), Dock = DockStyle.Fill });
        }

        public MainForm(string filePath, bool flag, string pdfName) : this(filePath, flag)
        {
        }
    }

    public class VideoPlayerForm : Form
    {
        public string fullName;
        public string currentPkgPath;

        private VideoPlayerForm(string filePath)
        {
            Text = "Video Player";
            Controls.Add(new Label { Text = Path.GetFileName(filePath), Dock = DockStyle.Fill });
        }

        public static VideoPlayerForm getInstance(string filePath)
        {
            return new VideoPlayerForm(filePath);
        }
    }

    public class FlashPlayer : Form
    {
        public string fullName;
        public string currentPkgPath;

        public FlashPlayer(string filePath)
        {
            Text = "Flash Player";
            Controls.Add(new Label { Text = Path.GetFileName(filePath), Dock = DockStyle.Fill });
        }
    }
}

namespace epub_reader
{
    public class MainForm : Form
    {
        public string fullName;
        public string currentPkgPath;

        public MainForm(string filePath)
        {
            Text = "EPUB Reader";
            Controls.Add(new Label { Text = Path.GetFileName(filePath), Dock = DockStyle.Fill });
        }
    }
}
