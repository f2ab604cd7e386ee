// Stand-in for DeleteFile.exe, the helper that the dashboard's Troubleshoot menu starts beside the
// program (DashboardWeb.DeleteDatabase) with the app's display name (App2.config AppDisplayName) as
// its argument. It waits until the SHIELD program has exited, then deletes that app's database file,
// <LocalApplicationData>\<display name>\shield.db (where DB_Helper.DB_NAME puts it), so the next start
// begins with a fresh database.
using System;
using System.Diagnostics;
using System.IO;

namespace DeleteFile
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            if (args.Length == 0)
                return;
            foreach (Process process in Process.GetProcessesByName("SHIELD"))
                process.WaitForExit();

            // The caller passes the display name unquoted, so a name with spaces arrives in parts.
            string dbFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), string.Join(" ", args), "shield.db");
            if (File.Exists(dbFile))
                File.Delete(dbFile);
        }
    }
}
