/*
 * Draws a fixed set of report tree icons as bitmaps with GDI+ and gathers them into an image list.
 * Create walks every ReportIcon member and calls Draw for each, so an image's index in the list is
 * its member's position in Enum.GetValues. Draw describes each icon on a 24-unit design grid and
 * scales every coordinate by the requested size, so one description serves any size. A member with
 * no case in the switch yields a blank transparent bitmap.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Zentevik.Report;

/// <summary>
/// Builds the report tree icon strip. The icons are drawn procedurally with GDI+, so every icon
/// scales to any size.
/// </summary>
public static class ReportIcons
{
	/// <summary>Creates an <see cref="ImageList"/> holding one icon per <see cref="ReportIcon"/> member, in value order.</summary>
	public static ImageList Create(int ASize)
	{
		// The 32-bit depth keeps the alpha channel, so each icon's transparent background survives
		// in the list.
		var result = new ImageList { ColorDepth = ColorDepth.Depth32Bit, ImageSize = new Size(ASize, ASize) };
		foreach (ReportIcon icon in Enum.GetValues<ReportIcon>())
			result.Images.Add(Draw(icon, ASize));
		return result;
	}

	/// <summary>
	/// Returns a new ASize by ASize bitmap; the Bitmap constructor throws if ASize is zero or
	/// negative.
	/// </summary>
	public static Bitmap Draw(ReportIcon AIcon, int ASize)
	{
		var result = new Bitmap(ASize, ASize);
		using Graphics g = Graphics.FromImage(result);
		g.SmoothingMode = SmoothingMode.AntiAlias;
		g.Clear(Color.Transparent);

		// Float division matters: ASize / 24 in integers would give 0 for any size below 24. At
		// ASize 16, u is about 0.667, so P(12, 12) maps to (8, 8).
		float u = ASize / 24f; // design units: drawn on a 24x24 grid, scaled to the actual size
		RectangleF R(float x, float y, float w, float h) => new RectangleF(x * u, y * u, w * u, h * u);
		PointF P(float x, float y) => new PointF(x * u, y * u);
		SolidBrush Fill(Color c) => new SolidBrush(c);
		// The Math.Max floor keeps outlines visible when small. At ASize 16, 1.5 * u is exactly 1;
		// at ASize 12 it would be 0.75 and is raised to 1. This pen is shared by every case below.
		using var outline = new Pen(Color.FromArgb(70, 80, 95), Math.Max(1f, 1.5f * u)) { LineJoin = LineJoin.Round, StartCap = LineCap.Round, EndCap = LineCap.Round };

		switch (AIcon)
		{
			case ReportIcon.riPage:
			{
				using var paper = Fill(Color.White);
				// The polygon skips the top-right corner between (14.5, 2.5) and (19, 7), and the
				// next line draws the folded flap there.
				var pts = new[] { P(5, 2.5f), P(14.5f, 2.5f), P(19, 7), P(19, 21.5f), P(5, 21.5f) };
				g.FillPolygon(paper, pts);
				g.DrawPolygon(outline, pts);
				g.DrawLines(outline, new[] { P(14.5f, 2.5f), P(14.5f, 7), P(19, 7) });
				break;
			}
			case ReportIcon.riBand:
			{
				using var paper = Fill(Color.White);
				using var shade = Fill(Color.FromArgb(120, 170, 225));
				g.FillRectangle(paper, R(4, 3, 16, 18));
				g.FillRectangle(shade, R(4, 9, 16, 6));
				// This DrawRectangle overload takes raw floats, so each value is multiplied by u
				// by hand to match R.
				g.DrawRectangle(outline, 4 * u, 3 * u, 16 * u, 18 * u);
				g.DrawLine(outline, P(4, 9), P(20, 9));
				g.DrawLine(outline, P(4, 15), P(20, 15));
				break;
			}
			case ReportIcon.riText:
			{
				// Flat caps keep the letter's stroke ends square; its width never drops below 1.5
				// pixels.
				using var glyph = new Pen(Color.FromArgb(40, 60, 90), Math.Max(1.5f, 2.6f * u)) { StartCap = LineCap.Flat, EndCap = LineCap.Flat };
				g.DrawLine(glyph, P(5, 5.5f), P(19, 5.5f));
				g.DrawLine(glyph, P(12, 5.5f), P(12, 17));
				g.DrawLine(outline, P(6, 20.5f), P(18, 20.5f));
				break;
			}
			case ReportIcon.riBarcode:
			{
				using var bars = Fill(Color.FromArgb(40, 40, 40));
				// xs and widths pair up by index, and the loop runs to xs.Length, so both arrays
				// must stay the same length. The last bar spans 18.5 to 20.5.
				float[] xs = { 3, 5.5f, 8, 11, 13, 16, 18.5f };
				float[] widths = { 1.5f, 1, 2, 1, 2, 1, 2 };
				for (int i = 0; i < xs.Length; i++)
					g.FillRectangle(bars, R(xs[i], 4, widths[i], 16));
				break;
			}
			case ReportIcon.riImage:
			{
				using var sky = Fill(Color.FromArgb(205, 230, 250));
				using var hill = Fill(Color.FromArgb(90, 160, 100));
				using var sun = Fill(Color.FromArgb(250, 190, 60));
				g.FillRectangle(sky, R(3, 4, 18, 16));
				g.FillRectangle(sun, R(14, 6.5f, 4, 4));
				g.FillPolygon(hill, new[] { P(3, 20), P(9, 11), P(13, 17), P(16, 13.5f), P(21, 20) });
				g.DrawRectangle(outline, 3 * u, 4 * u, 18 * u, 16 * u);
				break;
			}
			case ReportIcon.riChart:
			{
				using var bar1 = Fill(Color.FromArgb(230, 130, 70));
				using var bar2 = Fill(Color.FromArgb(90, 150, 220));
				using var bar3 = Fill(Color.FromArgb(110, 180, 110));
				// All three bars end at y 20 (13+7, 7+13, 10+10), just above the axis drawn at
				// 20.5.
				g.FillRectangle(bar1, R(5, 13, 3.5f, 7));
				g.FillRectangle(bar2, R(10.25f, 7, 3.5f, 13));
				g.FillRectangle(bar3, R(15.5f, 10, 3.5f, 10));
				g.DrawLines(outline, new[] { P(3.5f, 3.5f), P(3.5f, 20.5f), P(21, 20.5f) });
				break;
			}
			case ReportIcon.riShape:
			{
				using var circle = Fill(Color.FromArgb(240, 200, 90));
				using var square = Fill(Color.FromArgb(150, 200, 235));
				// The square is drawn first, so the circle painted after it overlaps the square.
				g.FillRectangle(square, R(10, 9, 11, 11));
				g.DrawRectangle(outline, 10 * u, 9 * u, 11 * u, 11 * u);
				g.FillEllipse(circle, R(3, 3.5f, 11, 11));
				g.DrawEllipse(outline, R(3, 3.5f, 11, 11));
				break;
			}
			case ReportIcon.riParameter:
			{
				using var knob = Fill(Color.FromArgb(230, 130, 70));
				g.DrawLine(outline, P(4, 8), P(20, 8));
				g.DrawLine(outline, P(4, 16), P(20, 16));
				g.FillEllipse(knob, R(7.5f, 5, 6, 6));
				g.DrawEllipse(outline, R(7.5f, 5, 6, 6));
				g.FillEllipse(knob, R(13, 13, 6, 6));
				g.DrawEllipse(outline, R(13, 13, 6, 6));
				break;
			}
			case ReportIcon.riQuery:
			{
				using var body = Fill(Color.FromArgb(150, 190, 230));
				using var top = Fill(Color.FromArgb(190, 215, 240));
				g.FillRectangle(body, R(4.5f, 6, 15, 12));
				// The top ellipse is centred at y 6.25 and the bottom one at 17.75, which is where
				// the side lines start and end. The top ellipse is painted last so it covers the
				// body rectangle.
				g.FillEllipse(body, R(4.5f, 15, 15, 5.5f));
				g.FillEllipse(top, R(4.5f, 3.5f, 15, 5.5f));
				g.DrawEllipse(outline, R(4.5f, 3.5f, 15, 5.5f));
				g.DrawLine(outline, P(4.5f, 6.25f), P(4.5f, 17.75f));
				g.DrawLine(outline, P(19.5f, 6.25f), P(19.5f, 17.75f));
				// With the y axis pointing down, a sweep from 0 to 180 degrees traces the lower
				// half of each ellipse. This gives the cylinder's middle seam and its bottom rim.
				g.DrawArc(outline, R(4.5f, 9.5f, 15, 5.5f), 0, 180);
				g.DrawArc(outline, R(4.5f, 15, 15, 5.5f), 0, 180);
				break;
			}
			case ReportIcon.riMemory:
			{
				using var shade = Fill(Color.FromArgb(150, 190, 230));
				using var paper = Fill(Color.White);
				g.FillRectangle(paper, R(3.5f, 5, 17, 14));
				g.FillRectangle(shade, R(3.5f, 5, 17, 4));
				g.DrawRectangle(outline, 3.5f * u, 5 * u, 17 * u, 14 * u);
				g.DrawLine(outline, P(3.5f, 9), P(20.5f, 9));
				g.DrawLine(outline, P(3.5f, 14), P(20.5f, 14));
				g.DrawLine(outline, P(9.5f, 9), P(9.5f, 19));
				break;
			}
			case ReportIcon.riPreview:
			{
				using var accent = Fill(Color.FromArgb(70, 130, 200));
				// The two Beziers meet at (2, 12) and (22, 12) to form a closed eye outline. The
				// using block disposes the path once it has been filled and stroked.
				var eye = new GraphicsPath();
				eye.AddBezier(P(2, 12), P(7, 4.5f), P(17, 4.5f), P(22, 12));
				eye.AddBezier(P(22, 12), P(17, 19.5f), P(7, 19.5f), P(2, 12));
				using (eye)
				{
					g.FillPath(Brushes.White, eye);
					g.DrawPath(outline, eye);
				}
				// The iris and pupil are painted after the eye outline so they sit on top of it.
				g.FillEllipse(accent, R(8.5f, 8.5f, 7, 7));
				g.FillEllipse(Brushes.Black, R(10.5f, 10.5f, 3, 3));
				break;
			}
			case ReportIcon.riCode:
			{
				using var angle = new Pen(Color.FromArgb(70, 130, 200), Math.Max(1f, 2f * u)) { LineJoin = LineJoin.Round, StartCap = LineCap.Round, EndCap = LineCap.Round };
				g.DrawLines(angle, new[] { P(8.5f, 6), P(3, 12), P(8.5f, 18) });
				g.DrawLines(angle, new[] { P(15.5f, 6), P(21, 12), P(15.5f, 18) });
				g.DrawLine(outline, P(13.5f, 4.5f), P(10.5f, 19.5f));
				break;
			}
			case ReportIcon.riCheck:
			{
				using var tick = new Pen(Color.FromArgb(60, 160, 80), Math.Max(1f, 2.6f * u)) { LineJoin = LineJoin.Round, StartCap = LineCap.Round, EndCap = LineCap.Round };
				g.DrawLines(tick, new[] { P(4.5f, 12.5f), P(9.5f, 17.5f), P(19.5f, 6.5f) });
				break;
			}
		}
		// The Graphics object is disposed when the method exits, but the bitmap is not, so the
		// caller owns it.
		return result;
	}
}
