using System;
using System.Buffers.Binary;
using System.Drawing;
using Font = System.Drawing.Font;

namespace Zentevik.Report
{
	/// <summary>
	/// Quality levels of the PDF export: name, resolution in dpi and JPEG
	/// quality.
	/// </summary>
	public static class PdfConst {
	            /// <summary>
	            /// The three arrays are parallel: one index selects name, dpi and JPEG quality
	            /// together.
	            /// </summary>
	            public static readonly string[] PDF_QUALITY_NAME =
			["Niedrig", "Mittel", "Hoch"];
	public static readonly int[] PDF_QUALITY_DPI = [150, 200, 300];
	public static readonly int[] PDF_QUALITY_JPEG = [60, 75, 90];
}

/// <summary>
/// A font embedded in a PDF, with its metrics and character widths.
/// </summary>
internal class PdfFont
{
	public string Key = "";
	public string Resource = "";
	public string BaseName = "";
	public int ObjectNumber;
	public byte[] Data = Array.Empty<byte>();
	public int[] Widths = new int[256];
	public int Ascent, Descent, LineHeight, CapHeight, ItalicAngle;
	public int UnderPos, UnderSize;
	public int BoxLeft, BoxTop, BoxRight, BoxBottom;
	public bool Bold, Italic, FixedPitch;

	/// <summary>
	/// Width of a raw text in the given font size; control characters take
	/// no room.
	/// </summary>
	public double Width(string ARaw, double ASize)
	{
		double IResult = 0;
		for (int I = 0; I < ARaw.Length; I++)
		{
			// Codes must stay below 256, the length of Widths.
			int ICode = ARaw[I];
			if (ICode >= 32)
			{
				IResult += Widths[ICode];
			}
		}
		// Widths are in thousandths of the font size, so a summed width of 500 at size 12 gives 6.
		return IResult * ASize / 1000;
	}
}
}
