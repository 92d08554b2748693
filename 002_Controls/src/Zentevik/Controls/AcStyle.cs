/*
 * Holds a process-wide colour table and maps system colours onto it when theming is on. CoreColors
 * is a static array indexed by AcColorType, read and written through GetColor and SetColor. Every
 * instance property goes through those two methods, so setting a colour on one component changes
 * it for all. StyleColor returns its argument unchanged unless Themed is set; it then swaps known
 * system colours for table entries or fixed greys.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Zentevik.Controls
{
	public class AcStyle : Component
	{
		/// <summary>
		/// The initial entries are system colours; their order must match the AcColorType values
		/// used as indexes, and an index past the last entry throws.
		/// </summary>
		internal static readonly Color[] CoreColors = [
			SystemColors.Control,
			SystemColors.WindowText,
			SystemColors.Window,
			SystemColors.HotTrack,
			SystemColors.WindowText,
			SystemColors.HotTrack,
			SystemColors.Highlight,
			SystemColors.HighlightText ];

		public static Color BorderColor { get; set; } = SystemColors.ControlDark;
		public static Color EditBack { get; set; } = Color.Empty;
		/// <summary>
		/// EditBack wins when set; its default, Color.Empty, falls back to the table's window
		/// entry.
		/// </summary>
		public static Color EditColor
		{
			get { return !EditBack.IsEmpty ? EditBack : CoreColors[(int)AcColorType.ctWindow]; }
		}

		public static bool Themed { get; set; } = false;

		public static Color StyleColor(Color c)
		{
			if (!Themed) return c;

			// Named system colours are matched by name first; for example, SystemColors.WindowText
			// maps to the ctText entry and GrayText to the fixed grey 140,140,140.
			if (c.IsSystemColor)
				switch (c.Name)
				{
					case "Window": return CoreColors[(int)AcColorType.ctWindow];
					case "WindowText": return CoreColors[(int)AcColorType.ctText];
					case "ControlText": return CoreColors[(int)AcColorType.ctText];
					case "Control": return CoreColors[(int)AcColorType.ctButton];
					case "Highlight": return CoreColors[(int)AcColorType.ctSelectedWindow];
					case "HighlightText": return CoreColors[(int)AcColorType.ctSelectedText];
					case "HotTrack": return CoreColors[(int)AcColorType.ctHotButton];
					case "GrayText": return Color.FromArgb(140, 140, 140);
					case "ControlDark": return Color.FromArgb(76, 76, 76);
					case "ControlLight": return Color.FromArgb(70, 70, 70);
					case "ControlLightLight": return Color.FromArgb(76, 76, 76);
				}

			// Other colours are compared by ARGB value, so a plain colour equal to the current
			// Window colour is still mapped. Because Is signals no match with Color.Empty, a table
			// entry that is Color.Empty cannot be returned here and the search moves on.
			int argb = c.ToArgb();
			Color Is(Color sys, Color result) => argb == sys.ToArgb() ? result : Color.Empty;

			Color r;
			if ((r = Is(SystemColors.Window, CoreColors[(int)AcColorType.ctWindow])) != Color.Empty) return r;
			if ((r = Is(SystemColors.WindowText, CoreColors[(int)AcColorType.ctText])) != Color.Empty) return r;
			if ((r = Is(SystemColors.ControlText, CoreColors[(int)AcColorType.ctText])) != Color.Empty) return r;
			if ((r = Is(SystemColors.Control, CoreColors[(int)AcColorType.ctButton])) != Color.Empty) return r;
			if ((r = Is(SystemColors.Highlight, CoreColors[(int)AcColorType.ctSelectedWindow])) != Color.Empty) return r;
			if ((r = Is(SystemColors.HighlightText, CoreColors[(int)AcColorType.ctSelectedText])) != Color.Empty) return r;
			if ((r = Is(SystemColors.HotTrack, CoreColors[(int)AcColorType.ctHotButton])) != Color.Empty) return r;
			if ((r = Is(SystemColors.GrayText, Color.FromArgb(140, 140, 140))) != Color.Empty) return r;
			if ((r = Is(SystemColors.ControlDark, Color.FromArgb(76, 76, 76))) != Color.Empty) return r;
			if ((r = Is(SystemColors.ControlLight, Color.FromArgb(70, 70, 70))) != Color.Empty) return r;
			if ((r = Is(SystemColors.ControlLightLight, Color.FromArgb(76, 76, 76))) != Color.Empty) return r;

			// No match: the colour passes through unchanged.
			return c;
		}

		public static Color GetColor(AcColorType colorType)
		{
			return CoreColors[(int)colorType];
		}

		public static void SetColor(AcColorType colorType, Color color)
		{
			CoreColors[(int)colorType] = color;
		}

		public Color Button
		{
			get { return GetColor(AcColorType.ctButton); }
			set { SetColor(AcColorType.ctButton, value); }
		}

		public Color Text
		{
			get { return GetColor(AcColorType.ctText); }
			set { SetColor(AcColorType.ctText, value); }
		}

		public Color Window
		{
			get { return GetColor(AcColorType.ctWindow); }
			set { SetColor(AcColorType.ctWindow, value); }
		}

		public Color HotButton
		{
			get { return GetColor(AcColorType.ctHotButton); }
			set { SetColor(AcColorType.ctHotButton, value); }
		}

		public Color HotText
		{
			get { return GetColor(AcColorType.ctHotText); }
			set { SetColor(AcColorType.ctHotText, value); }
		}

		public Color HotWindow
		{
			get { return GetColor(AcColorType.ctHotWindow); }
			set { SetColor(AcColorType.ctHotWindow, value); }
		}

		public Color SelectedWindow
		{
			get { return GetColor(AcColorType.ctSelectedWindow); }
			set { SetColor(AcColorType.ctSelectedWindow, value); }
		}

		public Color SelectedText
		{
			get { return GetColor(AcColorType.ctSelectedText); }
			set { SetColor(AcColorType.ctSelectedText, value); }
		}


	}
}
