using System;
using System.Collections.Generic;
using System.Drawing;

namespace Zentevik.Report
{
	/// <summary>
	/// Text layout engine for report text objects, based on System.Drawing.
	/// </summary>
	internal static class ReportTextLayout
	{
		/// <summary>Reference font size for measurement. Width/Height are linear in size.</summary>
		private const float REFERENCE = 100;

		/// <summary>Per-thread cache of reference-size fonts. Font is not thread-safe.</summary>
		[ThreadStatic]
		private static Dictionary<(string Name, FontStyle Style), System.Drawing.Font> FFonts;

		/// <summary>Per-thread measurement surface.</summary>
		[ThreadStatic]
		private static System.Drawing.Bitmap FBitmap;

		/// <summary>Per-thread measurement graphics.</summary>
		[ThreadStatic]
		private static System.Drawing.Graphics FMeasure;

		/// <summary>Generic typographic format without clipping or wrapping that measures trailing spaces.</summary>
		[ThreadStatic]
		private static System.Drawing.StringFormat FFormatThread;

		/// <summary>Per-thread instance of the format, since StringFormat is not thread-safe.</summary>
		private static System.Drawing.StringFormat FFormat => FFormatThread ?? (FFormatThread = new System.Drawing.StringFormat(System.Drawing.StringFormat.GenericTypographic)
		{
			FormatFlags = System.Drawing.StringFormat.GenericTypographic.FormatFlags | System.Drawing.StringFormatFlags.NoClip | System.Drawing.StringFormatFlags.MeasureTrailingSpaces | System.Drawing.StringFormatFlags.NoWrap,
		});

		/// <summary>
		/// Get the cached reference-size font for a family and style.
		/// </summary>
		/// <param name="AName">Font family.</param>
		/// <param name="AStyle">Bold/italic/underline.</param>
		private static System.Drawing.Font Reference(string AName, FontStyle AStyle)
		{
			// ThreadStatic fields start out null on every thread, so each thread creates its own
			// cache here instead of in a field initializer.
			if (FFonts == null)
			{
				FFonts = new Dictionary<(string, FontStyle), System.Drawing.Font>();
			}

			if (!FFonts.TryGetValue((AName, AStyle), out System.Drawing.Font lFont))
			{
				// Fonts are created at the reference size only, one per family and style, and
				// remain cached for the thread's lifetime.
				FFonts[(AName, AStyle)] = lFont = new System.Drawing.Font(AName, REFERENCE, AStyle, System.Drawing.GraphicsUnit.Pixel);
			}

			return lFont;
		}

		/// <summary>Width of a string at the given reference font, scaled to a unit font size.</summary>
		private static double Width(string AText, System.Drawing.Font AFont)
		{
			if (AText == "")
			{
				return 0;
			}

			if (FMeasure == null)
			{
				FBitmap = new System.Drawing.Bitmap(1, 1);
				FMeasure = System.Drawing.Graphics.FromImage(FBitmap);
				FMeasure.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
			}

			// Measuring at the 100 px reference size and dividing by it gives the width per unit
			// of font size. For example, 250 px measured becomes 2.5, which Draw multiplies by
			// ASize. Because trailing spaces are measured, a line ending in spaces is wider than
			// the same line without them.
			return FMeasure.MeasureString(AText, AFont, System.Drawing.PointF.Empty, FFormat).Width / REFERENCE;
		}

		/// <summary>Greedy word wrap of line-broken text.</summary>
		private static IReadOnlyList<string> Lines(string AText, System.Drawing.Font AFont, double AWidth, bool AWordWrap)
		{
			List<string> lResult = new List<string>();
			foreach (string lLine in ReportUtils.Lines(AText))
			{
				if (!AWordWrap || Width(lLine, AFont) <= AWidth)
				{
					lResult.Add(lLine);
				}
				else
				{
					string lCurrent = "";
					// Split(' ') keeps empty entries for consecutive spaces, so repeated spaces
					// survive inside a line.
					foreach (string lWord in lLine.Split(' '))
					{
						string lTrial = lCurrent == "" ? lWord : lCurrent + " " + lWord;
						// Words are never split. A single word wider than AWidth still gets its
						// own overflowing line, and no empty line is emitted before it.
						if (lCurrent != "" && Width(lTrial, AFont) > AWidth)
						{
							lResult.Add(lCurrent);
							lCurrent = lWord;
						}
						else
						{
							lCurrent = lTrial;
						}
					}

					lResult.Add(lCurrent);
				}
			}

			return lResult;
		}

		/// <summary>Wrapped height for an endless text object.</summary>
		/// <param name="AText">Evaluated multi-line text.</param>
		/// <param name="AItem">Curated text properties.</param>
		public static double Height(string AText, ReportText AItem)
		{
			if (AText == "")
			{
				return 0;
			}

			System.Drawing.Font lPie = Reference(AItem.Font.Name, AItem.Font.Style);
			// Points times 25.4/72 gives millimetres, so this is the em size in millimetres.
			double lDpm = AItem.Font.Size * 25.4 / 72;
			// The box width is converted into font-size units so it compares directly with
			// Width(). For example, with Size 10, lDpm ≈ 3.528, and Width 50 gives 50 / 3.528 ×
			// 1.001 − 2 / 3.528 ≈ 13.62.
			double lWidth = AItem.Width / lDpm * 1.001 - 2 / lDpm;
			int lLines = Lines(AText, lPie, lWidth, AItem.WordWrap).Count;
			System.Drawing.FontFamily lFamily = lPie.FontFamily;
			// Only bold and italic are passed on for the family metrics; underline and other style
			// bits are masked out.
			System.Drawing.FontStyle lStyle = AItem.Font.Style & (System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Italic);
			// The line pitch is (ascent + descent) / em height, in ems, scaled to the font size.
			double lSpacing = (double)(lFamily.GetCellAscent(lStyle) + lFamily.GetCellDescent(lStyle)) / (double)lFamily.GetEmHeight(lStyle) * lDpm;
			return lLines * lSpacing + 1;
		}
		/// <summary>
		/// Render text into the clipped object storage box.
		/// </summary>
		/// <param name="ACanvas">Device graphics.</param>
		public static void Draw(System.Drawing.Graphics ACanvas, string AText, ReportText AItem, System.Drawing.Rectangle AClip, System.Drawing.Rectangle ABox, double ASize)
		{
			if (AText == "" || ASize < 0.5 || ABox.Width <= 0)
			{
				return;
			}

			System.Drawing.Font lPie = Reference(AItem.Font.Name, AItem.Font.Style);
			// This must compute exactly the same wrap width as Height, or Draw would break into a
			// different number of lines than Height reserved. Despite its name, lDpm holds the
			// wrap width here.
			double lDpm = AItem.Width / (AItem.Font.Size * 25.4 / 72) * 1.001;
			lDpm -= 2 / (AItem.Font.Size * 25.4 / 72);
			IReadOnlyList<string> lLines = Lines(AText, lPie, lDpm, AItem.WordWrap);

			System.Drawing.FontFamily lFamily = lPie.FontFamily;
			System.Drawing.FontStyle lStyle = AItem.Font.Style & (System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Italic);
			double lEm = lFamily.GetEmHeight(lStyle);
			double lSpacing = (lFamily.GetCellAscent(lStyle) + lFamily.GetCellDescent(lStyle)) / lEm * ASize;

			double lTop = ABox.Top;
			{
				double lSlack = ABox.Height - lLines.Count * lSpacing;
				if (AItem.VAlign == ReportVAlign.alMiddle)
				{
					lTop += lSlack / 2;
				}
				else if (AItem.VAlign == ReportVAlign.alBottom)
				{
					// Middle alignment can take a negative slack, shifting overflowing text up
					// evenly. Bottom alignment clamps at 0, so overflowing text starts at the box
					// top.
					lTop += Math.Max(0, lSlack);
				}
			}

			// Saving and restoring the state keeps the clip and rendering settings from leaking
			// into the caller's Graphics, even when drawing throws.
			System.Drawing.Drawing2D.GraphicsState lState = ACanvas.Save();
			try
			{
				ACanvas.SetClip(AClip, System.Drawing.Drawing2D.CombineMode.Intersect);
				ACanvas.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
				ACanvas.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.Default;
				using (System.Drawing.Font lFont = new System.Drawing.Font(lFamily, (float)ASize, AItem.Font.Style, System.Drawing.GraphicsUnit.Pixel))
				using (System.Drawing.SolidBrush lBrush = new System.Drawing.SolidBrush(AItem.Font.Color))
				{
					foreach (string lText in lLines)
					{
						double lLeft = ABox.Left;
						if (AItem.Align != ReportAlign.alLeft)
						{
							// The alignment width comes from the reference font scaled by ASize,
							// the same measure used for wrapping.
							double lRest = ABox.Width - Width(lText, lPie) * ASize;
							lLeft += AItem.Align == ReportAlign.alCenter ? lRest / 2 : lRest;
						}

						ACanvas.DrawString(lText, lFont, lBrush, new System.Drawing.PointF((float)lLeft, (float)lTop), FFormat);
						lTop += lSpacing;
					}
				}
			}
			finally
			{
				ACanvas.Restore(lState);
			}
		}
	}
}
