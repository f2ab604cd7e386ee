// The program's EPUB reader; its rendering is not rebuilt here (see PELRARA/Readers.cs).
namespace epub_reader
{
    public class MainForm : PELRARA.ReaderForm
    {
        public MainForm(string filePath) : base("EPUB Reader", filePath)
        {
        }
    }
}
