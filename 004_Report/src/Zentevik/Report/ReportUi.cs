/*
 * Static helpers that scale 96-DPI pixel values to the current screen DPI, using user32 calls to
 * find it.
 */
using System.Runtime.InteropServices;

namespace Zentevik.Report
{
    public static class ReportUi
    {
        [DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();
        [DllImport("user32.dll")]
        private static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint pid);
        [DllImport("user32.dll")]
        private static extern uint GetDpiForWindow(IntPtr hWnd);
        [DllImport("user32.dll")]
        private static extern uint GetDpiForSystem();

        // skaliert auf die DPI des aktiven Fensters dieses Prozesses
        public static int S(int AValue) => (int)Math.Round(AValue * CurrentDpi() / 96);

        // für die Skalierung zu einem bestimmten Steuerelement
        public static int S(System.Windows.Forms.Control AControl, int AValue) => (int)Math.Round(AValue * AControl.DeviceDpi / 96d);

        /// <summary>
        /// Uses the foreground window's DPI only when that window belongs to this process and the
        /// DPI is nonzero. Otherwise it uses the system DPI, and if a native call throws, the
        /// horizontal DPI of a screen Graphics.
        /// </summary>
        private static double CurrentDpi()
        {
            try
            {
                IntPtr Foreground = GetForegroundWindow();
                if (Foreground != IntPtr.Zero)
                {
                    GetWindowThreadProcessId(Foreground, out uint Pid);
                    if (Pid == Environment.ProcessId)
                    {
                        uint Dpi = GetDpiForWindow(Foreground);
                        if (Dpi > 0) return Dpi;
                    }
                }
                return GetDpiForSystem();
            }
            catch
            {
                using Graphics G = Graphics.FromHwnd(IntPtr.Zero);
                return G.DpiX;
            }
        }
    }
}
