// Stand-in for SHIELD's setup program, the maker's installer, which is not rebuilt here. The server
// stand-in serves it as downloads/SHIELD-Setup-1.0.exe when its data offers a newer version, and the
// dashboard's Check for Updates starts it with the installer's switches. It shows the switches it
// was started with and exits; it installs nothing.
using System.Windows.Forms;

namespace Setup
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            MessageBox.Show("Started with: " + string.Join(" ", args), "SHIELD setup (stand-in)");
        }
    }
}
