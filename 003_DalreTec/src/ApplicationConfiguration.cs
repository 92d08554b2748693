/// <summary>
/// Sets process-wide WinForms defaults: visual styles, GDI text rendering instead of GDI+, and
/// per-monitor V2 DPI awareness, all before the first window is created.
/// </summary>
internal static class ApplicationConfiguration {
    public static void Initialize() {
        System.Windows.Forms.Application.EnableVisualStyles();
        System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);
        System.Windows.Forms.Application.SetHighDpiMode(System.Windows.Forms.HighDpiMode.PerMonitorV2);
    }
}
