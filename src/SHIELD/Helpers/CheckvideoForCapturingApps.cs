using PELRARA;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace SHIELD.Helpers
{
    /// <summary>
    /// Finds running screen recording / video capturing programs, by the names in the screen
    /// capture apps table.
    /// </summary>
    public static class CheckvideoForCapturingApps
    {
        private static Dictionary<string, Process> apps = new Dictionary<string, Process>();

        public static void clearApps()
        {
            apps.Clear();
        }

        /// <summary>
        /// Adds each running process whose name is in the table (with or without ".exe", in any
        /// case) under the table's name, and returns all found since the last clearApps.
        /// </summary>
        public static Dictionary<string, Process> checkVideoRecorders()
        {
            List<string> appNames = DB_Helper.getInstance().getScreenCaptureAppNames();
            Process[] processes = Process.GetProcesses();
            foreach (string appName in appNames)
            {
                if (string.IsNullOrWhiteSpace(appName) || apps.ContainsKey(appName))
                    continue;
                string processName = appName.Trim();
                if (processName.EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
                    processName = Path.GetFileNameWithoutExtension(processName);
                foreach (Process process in processes)
                {
                    if (string.Equals(process.ProcessName, processName, StringComparison.OrdinalIgnoreCase))
                    {
                        apps.Add(appName, process);
                        break;
                    }
                }
            }
            return apps;
        }
    }
}
