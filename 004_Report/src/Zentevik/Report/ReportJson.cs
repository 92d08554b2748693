/*
 * Reads typed values from report JSON objects, falling back to defaults. It also converts between
 * stored text and runtime values: image bytes as hex text, colours as "#rrggbb", and element type
 * names as item classes. The typed readers all go through JsonFind, so a key that is missing, null
 * or of unknown type yields the caller's default. Text that is present but malformed throws
 * EReportFile instead.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Text;
using Zentevik.Controls;
using Zentevik.Core;

namespace Zentevik.Report
{
	public static class ReportJson      // JSON-Hilfsfunktionen der Reports
	{
		// ein Wert aus Json - null, wenn der Name fehlt oder der Wert leer ist
		public static Json JsonFind(Json AJson, string AKey)
		{
			// A present key whose value has JsonType.jtUnknown counts as absent, just like a
			// missing key.
			return AJson.AsObject.TryGetValue(AKey, out Json Sub) && Sub != null && Sub.JsonType != JsonType.jtUnknown ? Sub : null;
		}
		public static string JsonText(Json AJson, string AKey, string ADefault = "")
		{
			Json Sub = JsonFind(AJson, AKey);
			return Sub == null ? ADefault : Sub.AsString;
		}
		public static double JsonNumber(Json AJson, string AKey, double ADefault)
		{
			Json Sub = JsonFind(AJson, AKey);
			return Sub == null ? ADefault : Sub.AsNumber;
		}
		public static bool JsonBool(Json AJson, string AKey, bool ADefault)
		{
			Json Sub = JsonFind(AJson, AKey);
			return Sub == null ? ADefault : Sub.AsBoolean;
		}
		// Wert aus den Enum-Namen
		public static int JsonIndex(Json AJson, string AKey, string[] ANames, int ADefault)
		{
			Json Sub = JsonFind(AJson, AKey);
			if (Sub == null) return ADefault;
			for (int I = 0; I < ANames.Length; I++)
				if (ReportUtils.SameText(ANames[I], Sub.AsString)) return I;
			// The default applies only when the key is absent. A present value is compared
			// case-insensitively in the current culture, and the index of the first matching name
			// is returned. A value that matches no name throws.
			throw new EReportFile($"Unbekannter Wert \"{Sub.AsString}\" bei \"{AKey}\"");
		}
		/// <summary>
		/// Bilder werden so gespeichert 
		/// </summary>
		public static string BytesToHex(byte[] ABytes)
        {
			StringBuilder Result = new StringBuilder(ABytes.Length * 2);
			for (int I = 0; I < ABytes.Length; I++)
			{
				// The high nibble comes first, in upper-case digits: 0x3C gives '3' (0x3C >> 4 =
				// 3) and then 'C' (0x3C & 0xF = 12).
				Result.Append("0123456789ABCDEF"[ABytes[I] >> 4]);
				Result.Append("0123456789ABCDEF"[ABytes[I] & 0xF]);
			}
			return Result.ToString();
		}
        public static byte[] HexToBytes(string AText)
        {
            int Digit(char C)
            {
                if (C >= '0' && C <= '9') return C - '0';
                else if (C >= 'A' && C <= 'F') return C - 'A' + 10;
                else if (C >= 'a' && C <= 'f') return C - 'a' + 10;
                throw new EReportFile("Ungültiges Zeichen in den Bilddaten");
            }
            // Each byte needs two digits. Digits of either case are accepted, so "3c" and "3C"
            // both give 3*16+12 = 60.
            if ((AText.Length & 1) == 1) throw new EReportFile("Ungerade Länge der Bilddaten");
			byte[] Result = new byte[AText.Length / 2];
			for (int I = 0; I < Result.Length; I++)
				Result[I] = (byte)(Digit(AText[I * 2]) * 16 + Digit(AText[I * 2 + 1]));
			return Result;
		}

		// der zugehörige Typ eines gespeicherten Elements (Bauteil-Name)
		public static Type ItemClassOf(string ABaseName)
		{
            // The comparison ignores case, so "shape" also maps to ReportShape. Any name not
            // listed throws.
            if (ReportUtils.SameText(ABaseName, "Text")) return typeof(ReportText);
            else if (ReportUtils.SameText(ABaseName, "Scancode") || ReportUtils.SameText(ABaseName, "Code")) return typeof(ReportScancode);   // "Code": alter Name
            else if (ReportUtils.SameText(ABaseName, "Image")) return typeof(ReportImage);
            else if (ReportUtils.SameText(ABaseName, "Chart")) return typeof(ReportChart);
            else if (ReportUtils.SameText(ABaseName, "Shape")) return typeof(ReportShape);
            else throw new EReportFile($"Unbekannter Elementtyp \"{ABaseName}\"");
        }
        // Farben als "#rrggbb" - ohne Alphakanal
        public static string ColorToJson(Color AColor)
        {
            // The alpha channel is dropped, so a semi-transparent colour comes back opaque from
            // JsonToColor.
            return "#" + AColor.R.ToString("X2") + AColor.G.ToString("X2") + AColor.B.ToString("X2");
        }
        public static Color JsonToColor(string AText)
        {
            if (AText.Length != 7 || AText[0] != '#' || !int.TryParse(AText.Substring(1, 6), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out int RGB)) throw new EReportFile($"Ungültige Farbe \"{AText}\"");
            // FromArgb with three parts gives alpha 255. "#FF8000" parses to 0xFF8000, giving R
            // 255, G 128, B 0.
            return Color.FromArgb((RGB >> 16) & 0xFF, (RGB >> 8) & 0xFF, RGB & 0xFF);
        }
    }

} // namespace
