/*
 * Renders an AcCustomChart onto a Graphics in one call to Run. Run derives text height, padding
 * and line thickness from the chart font, and blends muted, grid and baseline colors from the fore
 * and back colors. The drawing area then shrinks as it is used: the title takes a strip at the
 * top, the legend a column at the right, and the remainder holds either a pie of the first visible
 * non-empty series or an XY plot with axes and lines or bars. Per-call state such as Area, Plot,
 * the two scales, Slot and Shown lives in fields, so the helpers rely on Run and DrawXY having set
 * it in order.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Linq;

namespace Zentevik.Controls
{
    internal class ChartPainter
    {
        private AcCustomChart Chart;
        private Graphics C;
        private Font CFont;

        /// <summary>
        /// Space still free for drawing. DrawTitle and DrawLegend shrink it before the plot is laid
        /// out.
        /// </summary>
        private Rectangle Area;
        /// <summary>
        /// Inner data rectangle, excluding axis labels and titles. Px and Py map values into it.
        /// </summary>
        private Rectangle Plot;
        /// <summary>
        /// Height of "Ag" in the chart font, used as the unit for most spacing.
        /// </summary>
        private int TH;
        private int Pad;
        private int Thin;

        private Color BackColor;
        private Color TextColor;
        private Color MutedColor;
        private Color GridColor;
        private Color BaseColor;

        private ChartScale XS;
        private ChartScale YS;
        /// <summary>
        /// Smallest positive gap between distinct X values, or 1 when there is no gap. It drives
        /// bar widths, label steps and label matching.
        /// </summary>
        private double Slot;

        /// <summary>
        /// Visible series of the current XY drawing, set in DrawXY.
        /// </summary>
        private AcChartSeries[] Shown = Array.Empty<AcChartSeries>();

        /// <summary>
        /// Typographic format without wrapping or clipping, so measured widths match what
        /// DrawString draws and labels can extend past their anchor.
        /// </summary>
        private static readonly StringFormat TextFormat = new StringFormat(StringFormat.GenericTypographic)
        {
            FormatFlags = StringFormat.GenericTypographic.FormatFlags |
                          StringFormatFlags.NoWrap |
                          StringFormatFlags.NoClip
        };

        /// <summary>
        /// Linear mix per RGB channel; for example, black to white at 0.35 gives 89 in each
        /// channel. The result is opaque because alpha is not carried over.
        /// </summary>
        private static Color Blend(Color AFrom, Color ATo, double AAmount)
        {
            return Color.FromArgb(
                (int)Math.Round(AFrom.R + (ATo.R - AFrom.R) * AAmount),
                (int)Math.Round(AFrom.G + (ATo.G - AFrom.G) * AAmount),
                (int)Math.Round(AFrom.B + (ATo.B - AFrom.B) * AAmount));
        }

        /// <summary>
        /// Rounds a raw step up to 1, 2, 5 or 10 times a power of ten: 37 gives 50, 0.12 gives 0.2,
        /// and 100 stays 100. Zero or negative input gives 1.
        /// </summary>
        private static double NiceStep(double ARaw)
        {
            if (ARaw <= 0) return 1;
            double m = Math.Pow(10, Math.Floor(Math.Log10(ARaw)));
            double f = ARaw / m;
            if (f <= 1) return m;
            if (f <= 2) return 2 * m;
            if (f <= 5) return 5 * m;
            return 10 * m;
        }

        /// <summary>
        /// Counts the decimals a step needs, up to 6, by multiplying by 10 until the value is
        /// nearly an integer: 0.25 needs 2, 0.2 needs 1 and 50 needs 0.
        /// </summary>
        private static int StepDigits(double AStep)
        {
            int d = 0;
            for (double v = AStep; d < 6 && Math.Abs(v - Math.Round(v)) > 1e-7 * Math.Max(1, Math.Abs(v)); v *= 10, d++);
            return d;
        }

        /// <summary>
        /// Values that round to zero at ADigits are set to exactly 0 first; for example, -0.04 with
        /// one digit prints as 0.0.
        /// </summary>
        private static string FormatNumber(double AValue, int ADigits)
        {
            if (Math.Abs(AValue) < Math.Pow(10, -ADigits) / 2) AValue = 0;
            return AValue.ToString("F" + ADigits.ToString(), CultureInfo.CurrentCulture);
        }

        private int TextWidth(string s)
        {
            return (int)Math.Ceiling(C.MeasureString(s, CFont, PointF.Empty, TextFormat).Width);
        }

        private int TextHeight(string s, Font f)
        {
            return (int)Math.Ceiling(C.MeasureString(s, f, PointF.Empty, TextFormat).Height);
        }

        private void TextOut(int x, int y, string s, Color c, Font f = null)
        {
            using (SolidBrush b = new SolidBrush(c))
                C.DrawString(s, f ?? CFont, b, x, y, TextFormat);
        }

        /// <summary>
        /// Linear map from the X scale onto Plot. The scale builders keep Hi above Lo, so the
        /// divisor is not zero.
        /// </summary>
        private float Px(double AX)
        {
            return (float)(Plot.Left + (AX - XS.Lo) / (XS.Hi - XS.Lo) * (Plot.Right - Plot.Left));
        }

        /// <summary>
        /// Same mapping for Y, but inverted because screen y grows downward, so YS.Lo lands on
        /// Plot.Bottom.
        /// </summary>
        private float Py(double AY)
        {
            return (float)(Plot.Bottom - (AY - YS.Lo) / (YS.Hi - YS.Lo) * (Plot.Bottom - Plot.Top));
        }

        /// <summary>
        /// The pie and its legend use the first series that is visible and has points. Other series
        /// are ignored.
        /// </summary>
        private AcChartSeries PieSeries()
        {
            for (int i = 0; i < Chart.Series.Count; i++)
                if (Chart.Series[i].Visible && Chart.Series[i].Count > 0) return Chart.Series[i];
            return null;
        }

        /// <summary>
        /// Only positive values count, so zero and negative points get neither a slice nor a legend
        /// entry.
        /// </summary>
        private static double PieTotal(AcChartSeries ASeries)
        {
            double total = 0;
            if (ASeries == null) return 0;
            for (int i = 0; i < ASeries.Count; i++)
                if (ASeries.FPoints[i].Y > 0) total += ASeries.FPoints[i].Y;
            return total;
        }

        /// <summary>
        /// The point's own color wins. Otherwise the palette is cycled by point index, so slice 0
        /// and slice n share a color when n is the palette length.
        /// </summary>
        private static Color SliceColor(AcChartSeries ASeries, int AIndex)
        {
            Color c = ASeries.FPoints[AIndex].Color;
            return c.IsEmpty ? AcChartConst.CHART_COLORS[AIndex % AcChartConst.CHART_COLORS.Length] : c;
        }

        /// <summary>
        /// Returns the text of any shown point whose X equals AValue within a millionth of a slot.
        /// Otherwise it formats the value with the X scale's digits.
        /// </summary>
        private string XLabel(double AValue)
        {
            for (int s = 0; s < Shown.Length; s++)
                for (int i = 0; i < Shown[s].Count; i++)
                    if (!string.IsNullOrEmpty(Shown[s].FPoints[i].Text) && Math.Abs(Shown[s].FPoints[i].X - AValue) < Slot * 1e-6)
                        return Shown[s].FPoints[i].Text;
            return FormatNumber(AValue, XS.Digits);
        }

        /// <summary>
        /// Finds the minimum and maximum Y over the shown series and forces zero into the range for
        /// bars so they start at the baseline. The left axis Min and Max replace the range when
        /// they form a valid one.
        /// </summary>
        private void BuildYScale(int AHeight)
        {
            AcChartAxis la = Chart.LeftAxis;
            bool fixedRange = la.Max > la.Min;
            bool any = false;
            double lo = 0, hi = 0;
            for (int s = 0; s < Shown.Length; s++)
                for (int i = 0; i < Shown[s].Count; i++)
                {
                    if (!any || Shown[s].FPoints[i].Y < lo) lo = Shown[s].FPoints[i].Y;
                    if (!any || Shown[s].FPoints[i].Y > hi) hi = Shown[s].FPoints[i].Y;
                    any = true;
                }
            if (Chart.Kind == AcChartKind.ckBar)
            {
                lo = Math.Min(lo, 0);
                hi = Math.Max(hi, 0);
            }
            if (fixedRange)
            {
                lo = la.Min;
                hi = la.Max;
            }
            // Widens an empty range: all zeros becomes 0 to 1, and a constant 5 becomes 4.5 to
            // 5.5.
            if (hi <= lo)
            {
                if (lo == 0) hi = 1;
                else
                {
                    lo -= Math.Abs(lo) * 0.1;
                    hi += Math.Abs(hi) * 0.1;
                }
            }
            // The axis Step is used only if it gives at most 200 intervals. Otherwise a nice step
            // aims at one gridline per three text heights; for example, a 300-pixel height with TH
            // 15 gives 6 intervals, and data from 0 to 37 then gets step 10.
            if (la.Step > 0 && (hi - lo) / la.Step <= 200) YS.Step = la.Step;
            else YS.Step = NiceStep((hi - lo) / Math.Max(1, AHeight / (TH * 3)));
            if (!fixedRange)
            {
                // Automatic ranges are widened outward to whole steps, so 0 to 37 becomes 0 to 40.
                // The 1e-9 keeps a bound already on a multiple from gaining an extra step through
                // rounding error.
                lo = Math.Floor(lo / YS.Step + 1e-9) * YS.Step;
                hi = Math.Ceiling(hi / YS.Step - 1e-9) * YS.Step;
                YS.First = lo;
            }
            else YS.First = lo;
            YS.Lo = lo;
            YS.Hi = hi;
            YS.Digits = StepDigits(YS.Step);
        }

        /// <summary>
        /// Collects every X of the shown series, notes whether all are whole numbers and whether
        /// any point carries label text, and measures the widest label.
        /// </summary>
        private void BuildXScale(int AWidth)
        {
            AcChartAxis ba = Chart.BottomAxis;
            bool fixedRange = ba.Max > ba.Min;
            bool labels = false;
            bool integer = true;
            int maxLabel = 0;
            int n = 0;
            for (int s = 0; s < Shown.Length; s++) n += Shown[s].Count;
            double[] xs = new double[n];
            n = 0;
            for (int s = 0; s < Shown.Length; s++)
                for (int i = 0; i < Shown[s].Count; i++)
                {
                    xs[n++] = Shown[s].FPoints[i].X;
                    if (Shown[s].FPoints[i].X - Math.Truncate(Shown[s].FPoints[i].X) != 0) integer = false;
                    if (!string.IsNullOrEmpty(Shown[s].FPoints[i].Text))
                    {
                        labels = true;
                        maxLabel = Math.Max(maxLabel, TextWidth(Shown[s].FPoints[i].Text));
                    }
                }
            Slot = 1;
            double lo, hi;
            if (n > 0)
            {
                Array.Sort(xs);
                lo = xs[0];
                hi = xs[n - 1];
                // Slot starts as the full range and drops to the smallest gap between distinct
                // sorted values; for example, X values 1, 2 and 4 give 1. A single X leaves 0,
                // which is replaced by 1.
                Slot = hi - lo;
                for (int i = 1; i < n; i++)
                    if (xs[i] - xs[i - 1] > 1e-9 && xs[i] - xs[i - 1] < Slot) Slot = xs[i] - xs[i - 1];
                if (Slot <= 0) Slot = 1;
            }
            else
            {
                lo = 0;
                hi = 1;
            }
            if (fixedRange)
            {
                lo = ba.Min;
                hi = ba.Max;
            }
            // Bars and labelled points are sparse: ticks sit at multiples of Slot counted from the
            // first data X, so each tick falls on a point rather than a round number.
            bool sparse = Chart.Kind == AcChartKind.ckBar || labels;
            XS.First = lo;
            // Bars get half a slot of room at both ends so the outer bars are not cut. Other kinds
            // get it only when the range is empty.
            if (Chart.Kind == AcChartKind.ckBar)
            {
                lo -= Slot / 2;
                hi += Slot / 2;
            }
            else if (hi <= lo)
            {
                lo -= Slot / 2;
                hi += Slot / 2;
            }
            XS.Lo = lo;
            XS.Hi = hi;
            if (ba.Step > 0 && (hi - lo) / ba.Step <= 200) XS.Step = ba.Step;
            else if (sparse)
            {
                // Without label text, the widths of the formatted range ends stand in for the
                // label width.
                if (maxLabel == 0) maxLabel = Math.Max(TextWidth(FormatNumber(lo, 0)), TextWidth(FormatNumber(hi, 0)));
                double need = maxLabel + TH;
                // Skips whole slots until a label fits. Labels 40 pixels wide with TH 15 need 55
                // pixels, so at 50 pixels per slot every second point is labelled.
                XS.Step = Slot * Math.Max(1, Math.Ceiling(need / (Slot * AWidth / (hi - lo))));
            }
            else
            {
                double need = Math.Max(TextWidth(FormatNumber(lo, 2)), TextWidth(FormatNumber(hi, 2))) + TH * 2;
                XS.Step = NiceStep((hi - lo) / Math.Max(1, Math.Floor(AWidth / need)));
                // Whole-number X never gets a fractional step.
                if (integer) XS.Step = Math.Max(XS.Step, 1);
            }
            // Continuous scales start their ticks at the first step multiple at or above Lo.
            if (!sparse && !fixedRange) XS.First = Math.Ceiling(lo / XS.Step - 1e-9) * XS.Step;
            XS.Digits = StepDigits(XS.Step);
        }

        /// <summary>
        /// Rotated by -90 degrees, the text reads upward. Starting it w/2 below the plot's vertical
        /// middle centers it.
        /// </summary>
        private void DrawVerticalText(string AText, int AX)
        {
            int w = TextWidth(AText);
            GraphicsState gs = C.Save();
            C.TranslateTransform(AX, (Plot.Top + Plot.Bottom + w) / 2);
            C.RotateTransform(-90);
            using (SolidBrush b = new SolidBrush(MutedColor))
                C.DrawString(AText, CFont, b, 0, 0, System.Drawing.StringFormat.GenericTypographic);
            C.Restore(gs);
        }

        /// <summary>
        /// Draws horizontal gridlines with right-aligned Y labels, a baseline, X labels and the
        /// optional axis titles. Both tick loops stop after 200 steps.
        /// </summary>
        private void DrawAxes(int ALeftText, int ABottomY)
        {
            using (Pen gp = new Pen(GridColor))
            using (Pen bp = new Pen(BaseColor))
            {
                int st = 0;
                while (true)
                {
                    double v = YS.First + st * YS.Step;
                    if (v > YS.Hi + YS.Step * 1e-6) break;
                    int y = (int)Math.Round(Py(v));
                    C.DrawLine(gp, Plot.Left, y, Plot.Right, y);
                    string lab = FormatNumber(v, YS.Digits);
                    TextOut(Plot.Left - Pad / 2 - TextWidth(lab), y - TH / 2, lab, MutedColor);
                    if (++st > 200) break;
                }
                // Clamps zero into the Y range; for example, data from 10 to 40 draws the baseline
                // at 10.
                double b0 = Math.Max(YS.Lo, Math.Min(YS.Hi, 0));
                int by = (int)Math.Round(Py(b0));
                C.DrawLine(bp, Plot.Left, by, Plot.Right, by);
                int lastLabelRight = int.MinValue;
                st = 0;
                while (true)
                {
                    double v = XS.First + st * XS.Step;
                    if (v > XS.Hi + XS.Step * 1e-6) break;
                    if (v >= XS.Lo - XS.Step * 1e-6)
                    {
                        string lab = XLabel(v);
                        int w = TextWidth(lab);
                        int x = (int)Math.Round(Px(v)) - w / 2;
                        // A label that would run past the right edge is moved left to end at
                        // Area.Right.
                        if (x + w > Area.Right) x = Area.Right - w;
                        // A label that would overlap the previous one, allowing half a text height
                        // of gap, is skipped instead of drawn on top.
                        if (x > lastLabelRight)
                        {
                            TextOut(x, Plot.Bottom + Pad / 2, lab, MutedColor);
                            lastLabelRight = x + w + TH / 2;
                        }
                    }
                    if (++st > 200) break;
                }
                if (Chart.LeftAxis.Text != "") DrawVerticalText(Chart.LeftAxis.Text, ALeftText);
                if (Chart.BottomAxis.Text != "") TextOut((Plot.Left + Plot.Right - TextWidth(Chart.BottomAxis.Text)) / 2, ABottomY, Chart.BottomAxis.Text, MutedColor);
            }
        }

        private void DrawLines()
        {
            GraphicsState gs = C.Save();
            try
            {
                C.SmoothingMode = SmoothingMode.AntiAlias;
                float dot = Thin * 2;
                float halo = dot + Thin;
                using (SolidBrush backBrush = new SolidBrush(BackColor))
                    for (int s = 0; s < Shown.Length; s++)
                    {
                        int n = Shown[s].Count;
                        if (n == 0) continue;
                        PointF[] pts = new PointF[n];
                        for (int i = 0; i < n; i++) pts[i] = new PointF(Px(Shown[s].FPoints[i].X), Py(Shown[s].FPoints[i].Y));
                        // Lines are clipped to the plot, so a fixed axis range cuts them off at
                        // the edges.
                        C.SetClip(new RectangleF(Plot.Left, Plot.Top, Plot.Right - Plot.Left, Plot.Bottom - Plot.Top));
                        if (n > 1)
                            using (Pen p = new Pen(Shown[s].Color, Thin) { LineJoin = LineJoin.Round, StartCap = LineCap.Round, EndCap = LineCap.Round })
                                C.DrawLines(p, pts);
                        // Markers are drawn only when each point has at least three halo widths of
                        // horizontal room, so dense series stay plain lines.
                        if ((Plot.Right - Plot.Left) / (double)n >= halo * 3)
                        {
                            // Clipping is lifted so markers on the plot edge are drawn whole.
                            // Points more than half a pixel outside the plot are skipped instead.
                            C.ResetClip();
                            using (SolidBrush pb = new SolidBrush(Shown[s].Color))
                                for (int i = 0; i < n; i++)
                                {
                                    if (pts[i].X < Plot.Left - 0.5 || pts[i].X > Plot.Right + 0.5 || pts[i].Y < Plot.Top - 0.5 || pts[i].Y > Plot.Bottom + 0.5) continue;
                                    // A background-colored disc under each marker leaves a ring
                                    // that separates the marker from the line.
                                    C.FillEllipse(backBrush, pts[i].X - halo, pts[i].Y - halo, halo * 2, halo * 2);
                                    C.FillEllipse(pb, pts[i].X - dot, pts[i].Y - dot, dot * 2, dot * 2);
                                }
                        }
                    }
            }
            finally
            {
                C.Restore(gs);
            }
        }

        private void DrawBars()
        {
            int n = Shown.Length;
            if (n == 0) return;
            float gap = Thin;
            // Bars of all series at one X share 80% of a slot's pixel width minus the gaps. For
            // example, a 50-pixel slot with two series and Thin 2 gives (40 - 2) / 2 = 19, which
            // is then clamped between 1 and 12 times Thin.
            float size = (float)((Slot * (Plot.Right - Plot.Left) / (XS.Hi - XS.Lo) * 0.8 - gap * (n - 1)) / n);
            size = Math.Max(1, Math.Min(size, Thin * 12));
            float group = size * n + gap * (n - 1);
            float yz = (float)Math.Round(Py(Math.Max(YS.Lo, Math.Min(YS.Hi, 0))));
            GraphicsState gs = C.Save();
            try
            {
                C.SmoothingMode = SmoothingMode.AntiAlias;
                C.SetClip(new RectangleF(Plot.Left, Plot.Top, Plot.Right - Plot.Left, Plot.Bottom - Plot.Top));
                for (int s = 0; s < n; s++)
                    for (int i = 0; i < Shown[s].Count; i++)
                    {
                        AcChartPoint p = Shown[s].FPoints[i];
                        // The group is centered on the X position, and series s takes the s-th
                        // place in it.
                        float left = Px(p.X) - group / 2 + s * (size + gap);
                        float top = (float)Math.Round(Py(p.Y));
                        // A bar that rounds to zero height is not drawn.
                        if (top == yz) continue;
                        float l = (float)Math.Round(left), r = Math.Max(l + 1, (float)Math.Round(left + size));
                        Color col = p.Color;
                        if (col.IsEmpty) col = Shown[s].Color;
                        float a = Math.Min(top, yz), b = Math.Max(top, yz);
                        // Corner radius is twice Thin, reduced to fit within half the bar width
                        // and within its height.
                        float e = Math.Min(Thin * 2, Math.Min((r - l) / 2f, (b - a)));
                        float d = e * 2;
                        using (GraphicsPath path = new GraphicsPath())
                        using (SolidBrush brush = new SolidBrush(col))
                        {
                            // Only the end away from the baseline is rounded: the top for bars
                            // above it and the bottom for bars below it.
                            if (e <= 0) path.AddRectangle(new RectangleF(l, a, r - l, b - a));
                            else if (top < yz)
                            {
                                path.AddArc(l, a, d, d, 180, 90);
                                path.AddArc(r - d, a, d, d, 270, 90);
                                path.AddLine(r, b, l, b);
                                path.CloseFigure();
                            }
                            else
                            {
                                path.AddLine(l, a, r, a);
                                path.AddArc(r - d, b - d, d, d, 0, 90);
                                path.AddArc(l, b - d, d, d, 90, 90);
                                path.CloseFigure();
                            }
                            C.FillPath(brush, path);
                        }
                    }
            }
            finally
            {
                C.Restore(gs);
            }
        }

        private void DrawXY()
        {
            Shown = Chart.Series.Where(s => s.Visible).ToArray();
            // Plot height leaves room for one row of X labels and, when set, the bottom axis
            // title.
            int bottom = Area.Bottom - Area.Top - TH - Pad / 2;
            if (Chart.BottomAxis.Text != "") bottom -= TH + Pad / 2;
            if (bottom < TH) return;
            // The Y scale comes first because the left margin depends on the width of its labels.
            // The X scale then needs the plot width that this margin leaves.
            BuildYScale(bottom);
            int lw = 0;
            int lst = 0;
            while (true)
            {
                double v = YS.First + lst * YS.Step;
                if (v > YS.Hi + YS.Step * 1e-6) break;
                lw = Math.Max(lw, TextWidth(FormatNumber(v, YS.Digits)));
                if (++lst > 200) break;
            }
            lw += Pad / 2;
            int leftText = Area.Left;
            if (Chart.LeftAxis.Text != "") lw += TH + Pad / 2;
            int plotW = Area.Right - Area.Left - lw - Pad;
            if (plotW < TH) return;
            // The top is inset by half a text height so the topmost Y label is not cut.
            Plot = Rectangle.FromLTRB(Area.Left + lw, Area.Top + TH / 2, Area.Left + lw + plotW, Area.Top + bottom);
            int bottomY = Plot.Bottom + TH + Pad;
            BuildXScale(plotW);
            DrawAxes(leftText, bottomY);
            switch (Chart.Kind)
            {
                case AcChartKind.ckLine: DrawLines(); break;
                case AcChartKind.ckBar: DrawBars(); break;
            }
        }

        private void DrawPie()
        {
            AcChartSeries s = PieSeries();
            double total = PieTotal(s);
            if (s == null || total <= 0) return;
            // Uses the largest square that fits Area, centered in it.
            int diameter = Math.Min(Area.Right - Area.Left, Area.Bottom - Area.Top);
            if (diameter < TH) return;
            float x = Area.Left + (Area.Right - Area.Left - diameter) / 2f;
            float y = Area.Top + (Area.Bottom - Area.Top - diameter) / 2f;
            float d = diameter;
            GraphicsState gs = C.Save();
            using (Pen seam = new Pen(BackColor, Thin))
            {
                try
                {
                    C.SmoothingMode = SmoothingMode.AntiAlias;
                    double sum = 0;
                    for (int i = 0; i < s.Count; i++)
                    {
                        if (s.FPoints[i].Y <= 0) continue;
                        // GDI+ angles run clockwise in degrees. Starting at -90 puts the first
                        // slice at the top, and each sweep is the point's share of the positive
                        // total.
                        double a0 = -90 + sum / total * 360;
                        double sweep = s.FPoints[i].Y / total * 360;
                        sum += s.FPoints[i].Y;
                        float a = (float)a0;
                        float b = (float)sweep;
                        using (SolidBrush br = new SolidBrush(SliceColor(s, i))) C.FillPie(br, x, y, d, d, a, b);
                        // Outlining in the background color draws a seam between neighbouring
                        // slices.
                        C.DrawPie(seam, x, y, d, d, a, b);
                    }
                }
                finally
                {
                    C.Restore(gs);
                }
            }
        }

        /// <summary>
        /// Draws the title in bold at 1.25 times the chart font at the top left, then removes its
        /// height plus Pad from Area.
        /// </summary>
        private void DrawTitle()
        {
            if (Chart.Title == "") return;
            using (Font f = new Font(Chart.Font.FontFamily, Chart.Font.Size * 1.25f, FontStyle.Bold, Chart.Font.Unit))
            {
                TextOut(Area.Left, Area.Top, Chart.Title, TextColor, f);
                Area = Rectangle.FromLTRB(Area.Left, Area.Top + TextHeight(Chart.Title, f) + Pad, Area.Right, Area.Bottom);
            }
        }

        private void DrawLegend()
        {
            if (!Chart.Legend) return;
            LegendEntry[] entries;
            int count = 0;
            // For pies, each positive slice gets an entry with its share; for example, 25 out of
            // 200 shows 12.5 %. Unlabelled slices use their X value.
            if (Chart.Kind == AcChartKind.ckPie)
            {
                AcChartSeries s = PieSeries();
                double total = PieTotal(s);
                if (s == null || total <= 0) return;
                entries = new LegendEntry[s.Count];
                for (int i = 0; i < s.Count; i++)
                    if (s.FPoints[i].Y > 0)
                    {
                        entries[count].Color = SliceColor(s, i);
                        String label = s.FPoints[i].Text ?? "";
                        if (label == "") label = FormatNumber(s.FPoints[i].X, StepDigits(s.FPoints[i].X));
                        entries[count].Text = label + "  " + FormatNumber(s.FPoints[i].Y / total * 100, 1) + " %";
                        count++;
                    }
            }
            else
            {
                entries = new LegendEntry[Chart.Series.Count];
                for (int i = 0; i < Chart.Series.Count; i++)
                    if (Chart.Series[i].Visible)
                    {
                        entries[count].Color = Chart.Series[i].Color;
                        entries[count].Text = Chart.Series[i].GetDisplayName();
                        count++;
                    }
                // Other chart kinds show a legend only when two or more series are visible.
                if (count < 2) return;
            }
            int swatch = TH * 2 / 3;
            int width = 0;
            for (int i = 0; i < count; i++) width = Math.Max(width, TextWidth(entries[i].Text));
            width += swatch + Pad / 2;
            // Legend width is capped at two fifths of the area, and the legend is dropped entirely
            // when narrower than three swatches.
            int cap = (Area.Right - Area.Left) * 2 / 5;
            width = Math.Min(width, cap);
            if (width < swatch * 3) return;
            int pitch = TH + Pad / 2;
            int x = Area.Right - width;
            int y = Area.Top;
            // Rows stop once the next one would pass the bottom of Area, and long texts are
            // trimmed with an ellipsis.
            for (int i = 0; i < count && y + TH <= Area.Bottom; i++, y += pitch)
            {
                using (SolidBrush b = new SolidBrush(entries[i].Color))
                    C.FillRectangle(b, Rectangle.FromLTRB(x, y + (TH - swatch) / 2, x + swatch, y + (TH - swatch) / 2 + swatch));
                Rectangle tr = Rectangle.FromLTRB(x + swatch + Pad / 2, y, Area.Right, y + TH);
                using (SolidBrush tb = new SolidBrush(TextColor))
                using (StringFormat sf = new StringFormat(TextFormat) { Trimming = StringTrimming.EllipsisCharacter })
                    C.DrawString(entries[i].Text, CFont, tb, RectangleF.FromLTRB(tr.Left, tr.Top, tr.Right + 1, tr.Bottom + 1), sf);
            }
            // Removes the legend column plus Pad from the right of Area so the plot does not
            // overlap it.
            Area = Rectangle.FromLTRB(Area.Left, Area.Top, Area.Right - (width + Pad), Area.Bottom);
        }

        public void Run(AcCustomChart AChart, Graphics ACanvas, Rectangle ARect)
        {
            Chart = AChart;
            C = ACanvas;
            CFont = Chart.Font;
            // The text height sets the scale for spacing; with TH 16, Pad is 10 and Thin is 2.
            TH = TextHeight("Ag", CFont);
            Pad = Math.Max(4, TH * 2 / 3);
            Thin = Math.Max(2, (int)Math.Round(TH / 8.0));
            BackColor = Chart.BackColor;
            TextColor = Chart.ForeColor;
            // Muted text sits 35% of the way toward the background. Gridlines sit 10% and the
            // baseline 40% of the way toward the text color.
            MutedColor = Blend(TextColor, BackColor, 0.35);
            GridColor = Blend(BackColor, TextColor, 0.1);
            BaseColor = Blend(BackColor, TextColor, 0.4);
            using (SolidBrush b = new SolidBrush(BackColor)) C.FillRectangle(b, ARect);
            Area = ARect;
            Area.Inflate(-Pad, -Pad);
            // Title and legend run before the plot because each one shrinks Area.
            DrawTitle();
            DrawLegend();
            if (Chart.Kind == AcChartKind.ckPie) DrawPie();
            else DrawXY();
        }
    }
}
