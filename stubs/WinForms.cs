// Stand-in: WinForms-Mitglieder neuerer .NET-Versionen, die Monos System.Windows.Forms nicht hat.
namespace System.Windows.Forms
{
	public enum HighDpiMode { DpiUnaware, SystemAware, PerMonitor, PerMonitorV2, DpiUnawareGdiScaled }

	public static class WinFormsExtensions
	{
		private static int? FScreenDpi;

		/// <summary>DPI des Bildschirms (Mono kennt nur eine für alle Fenster).</summary>
		private static int ScreenDpi
		{
			get
			{
				if (FScreenDpi == null)
				{
					using var g = Drawing.Graphics.FromHwnd(IntPtr.Zero);
					FScreenDpi = (int)Math.Round(g.DpiX);
				}
				return FScreenDpi.Value;
			}
		}

		extension(Application)
		{
			/// <summary>Mono skaliert nach der System-DPI: nur SystemAware lässt sich setzen.</summary>
			public static bool SetHighDpiMode(HighDpiMode mode) => mode == HighDpiMode.SystemAware;
		}

		extension(Control control)
		{
			public int DeviceDpi => ScreenDpi;
		}
	}
}
