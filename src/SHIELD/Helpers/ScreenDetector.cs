using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace SHIELD.Helpers
{
    /// <summary>
    /// The monitors of the desktop: how many, and their physical size.
    /// </summary>
    public static class ScreenDetector
    {
        private const int HORZSIZE = 4;
        private const int VERTSIZE = 6;

        [DllImport("gdi32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr CreateDC(string lpszDriver, string lpszDevice, string lpszOutput, IntPtr lpInitData);

        [DllImport("gdi32.dll")]
        private static extern int GetDeviceCaps(IntPtr hdc, int nIndex);

        [DllImport("gdi32.dll")]
        private static extern bool DeleteDC(IntPtr hdc);

        public static int GetDesktopMonitorsCount()
        {
            return Screen.AllScreens.Length;
        }

        /// <summary>
        /// Width (X) and height (Y) of each monitor in millimetres, as Windows reports them.
        /// Where that cannot be asked, the size is estimated from the pixels at 96 dpi.
        /// </summary>
        public static IEnumerable<PointF> GetDesktopMonitorsPhysicalSize()
        {
            List<PointF> sizes = new List<PointF>();
            foreach (Screen screen in Screen.AllScreens)
            {
                try
                {
                    IntPtr hdc = CreateDC("DISPLAY", screen.DeviceName, null, IntPtr.Zero);
                    try
                    {
                        sizes.Add(new PointF(GetDeviceCaps(hdc, HORZSIZE), GetDeviceCaps(hdc, VERTSIZE)));
                    }
                    finally
                    {
                        DeleteDC(hdc);
                    }
                }
                catch (Exception)
                {
                    sizes.Add(new PointF(screen.Bounds.Width * 25.4f / 96, screen.Bounds.Height * 25.4f / 96));
                }
            }
            return sizes;
        }

        /// <summary>
        /// The diagonal, in inches, of a monitor size in millimetres.
        /// </summary>
        public static double GetMonitorSizeInMMToInches(PointF sizeInMM)
        {
            return Math.Sqrt(sizeInMM.X * sizeInMM.X + sizeInMM.Y * sizeInMM.Y) / 25.4;
        }
    }
}
