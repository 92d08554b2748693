using Zentevik.Controls;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

namespace Zentevik.Controls;

/// <summary>
/// Diagram type.
/// </summary>
public enum AcChartKind
{
	/// <summary>
	/// Line through all points.
	/// </summary>
	ckLine,
	/// <summary>
	/// Horizontal bars.
	/// </summary>
	ckBar,
	/// <summary>
	/// Vertical columns.
	/// </summary>
	ckColumn,
	/// <summary>
	/// Slice of a circle (values grouped by each point's text).
	/// </summary>
	ckPie,
}

/// <summary>
/// Diagram axis.
/// </summary>
public class AcChartAxis
{
	/// <summary>
	/// Every setter and Assign repaint through this chart, so an axis must not outlive or be shared
	/// across charts.
	/// </summary>
	private readonly AcCustomChart FChart;
	private string FText = "";
	private double FMin, FMax, FStep;

	public AcChartAxis(AcCustomChart AChart)
	{
		FChart = AChart;
	}

	/// <summary>
	/// Copies all four values directly and repaints once, rather than four times through the
	/// setters.
	/// </summary>
	public void Assign(AcChartAxis Source)
	{
		FText = Source.Text;
		FMin = Source.Min;
		FMax = Source.Max;
		FStep = Source.Step;
		FChart.Invalidate();
	}

	/// <summary>
	/// Axis title.
	/// </summary>
	public string Text { get => FText; set { FText = value; FChart.Invalidate(); } }

	/// <summary>
	/// Lower range limit.
	/// </summary>
	public double Min { get => FMin; set { FMin = value; FChart.Invalidate(); } }

	/// <summary>
	/// Upper range limit.
	/// </summary>
	public double Max { get => FMax; set { FMax = value; FChart.Invalidate(); } }

	/// <summary>
	/// Unit between two grid lines.
	/// </summary>
	public double Step { get => FStep; set { FStep = value; FChart.Invalidate(); } }
}

/// <summary>
/// Graph of a diagram with its own style (color, caption, visibility).
/// </summary>
public class AcChartSeries
{
	private string FCaption = "", FDataField = "";
	private readonly List<string> FValues = [];
	private Color FColor;
	private bool FVisible;

	/// <summary>
	/// Number of points; the array below holds only <i>Count</i> valid entries.
	/// </summary>
	internal int FCount;
	internal AcChartPoint[] FPoints = [];
	internal AcChartSeriesList Collection;
	internal int Index;

	/// <summary>
	/// Index is read before the series is added to the list, so it equals the series' position. The
	/// palette repeats every eight series, so Index 9 gets the same color as Index 1.
	/// </summary>
	public AcChartSeries(AcChartSeriesList ACollection)
	{
		Collection = ACollection;
		Index = ACollection.Count;
		FVisible = true;
		FColor = AcChartConst.CHART_COLORS[Index % AcChartConst.CHART_COLORS.Length];
	}

	public void Assign(AcChartSeries Source)
	{
		FCaption = Source.Caption;
		FColor = Source.Color;
		FVisible = Source.Visible;
		FDataField = Source.DataField;
		SetValues(Source.FValues);
		Changed();
	}

	private void Changed() => Collection?.Update(this);

	/// <summary>
	/// Fallback order: caption, then data field, then the type name, so the legend never gets an
	/// empty label.
	/// </summary>
	public string GetDisplayName() => FCaption != "" ? FCaption : FDataField != "" ? FDataField : GetType().Name;

	/// <summary>
	/// Specific point (<i>AIndex</i> number of the point).
	/// </summary>
	public AcChartPoint Points(int AIndex)
	{
		// Checked against FCount, not FPoints.Length, because the array keeps spare slots past the
		// last point.
		if (AIndex < 0 || AIndex >= FCount)
			throw new System.ArgumentOutOfRangeException(nameof(AIndex), $"Chart-Punkt {AIndex} außerhalb des Bereichs");
		return FPoints[AIndex];
	}

	/// <summary>
	/// Number of points of the series.
	/// </summary>
	public int Count => FCount;

	internal void AddPoint(double AX, double AY, string AText, Color AColor)
	{
		if (FCount == FPoints.Length)
		{
			// Capacity starts at 16 and then doubles: 0 -> 16 -> 32 -> 64, so adding points one by
			// one stays cheap.
			System.Array.Resize(ref FPoints, System.Math.Max(16, FCount * 2));
		}
		FPoints[FCount].X = AX;
		FPoints[FCount].Y = AY;
		FPoints[FCount].Text = AText;
		FPoints[FCount].Color = AColor;
		FCount++;
	}

	private void PointsChanged() => Collection?.FChart.Invalidate();

	/// <summary>
	/// Next index, value (X is the point count).
	/// </summary>
	public void Add(double AY) { AddPoint(FCount + 1, AY, "", Color.Empty); PointsChanged(); }

	/// <summary>
	/// Value at a specific X position.
	/// </summary>
	public void Add(double AX, double AY) { AddPoint(AX, AY, "", Color.Empty); PointsChanged(); }

	/// <summary>
	/// With caption and optionally its own point color.
	/// </summary>
	public void Add(string AText, double AY, Color AColor = default) { AddPoint(FCount + 1, AY, AText, AColor); PointsChanged(); }

	/// <summary>
	/// Delete all points.
	/// </summary>
	public void Clear() { FPoints = []; FCount = 0; PointsChanged(); }
	/// <summary>
	/// Items with no number after "=" (or no number at all) are skipped silently. Automatic X is
	/// FCount + 1 at that moment, so skipped items leave no gap. After "10=1", a plain "2" gets X =
	/// 2, not 11.
	/// </summary>
	private void ParseValues()
	{
		FPoints = [];
		FCount = 0;
		foreach (var AValue in FValues)
		{
			var AItem = AValue.Trim();
			string APoint, ANumber;
			int ASep = AItem.IndexOf('=');
			if (ASep >= 0)
			{
				APoint = AItem[..ASep].Trim();
				ANumber = AItem[(ASep + 1)..].Trim();
			}
			else
			{
				APoint = "";
				ANumber = AItem;
			}
			// "3=3.5" gives X 3, Y 3.5. "Jan=4" gives text "Jan" with an automatic X. "7" gives an
			// automatic X with Y 7.
			if (TryParse(ANumber, out double AY))
			{
				if (APoint == "")
					AddPoint(FCount + 1, AY, "", Color.Empty);
				else if (TryParse(APoint, out double AX))
					AddPoint(AX, AY, "", Color.Empty);
				else
					AddPoint(FCount + 1, AY, APoint, Color.Empty);
			}
		}
		PointsChanged();
	}
	/// <summary>
	/// Text shown in the legend.
	/// </summary>
	public string Caption { get => FCaption; set { FCaption = value; Changed(); } }

	/// <summary>
	/// Line/point color.
	/// </summary>
	public Color Color { get => FColor; set { FColor = value; Changed(); } }

	/// <summary>
	/// Field name of a data object.
	/// </summary>
	public string DataField { get => FDataField; set { FDataField = value; Changed(); } }

	/// <summary>
	/// Points of the series, as one value per item: plain values <i>("3.5")</i> are counted
	/// automatically (X = 1, 2, 3 ...), point coordinates are <i>"3=3.5"</i> (point number =
	/// value); a non-numeric part before "=" becomes the point's text.
	/// </summary>
	public IReadOnlyList<string> Values => FValues;

	/// <summary>
	/// Replaces all values and parses them right away.
	/// </summary>
	public void SetValues(IEnumerable<string> AValue)
	{
		// Copies before clearing, because Assign passes another series' FValues. If that list is
		// this one, clearing first would parse nothing.
		var copy = AValue.ToList();
		FValues.Clear();
		FValues.AddRange(copy);
		ParseValues();
	}

	/// <summary>
	/// Whether the series is drawn.
	/// </summary>
	public bool Visible { get => FVisible; set { FVisible = value; Changed(); } }

	/// <summary>
	/// Comma and period are both read as the decimal point, independent of the user's locale: "3,5"
	/// and "3.5" both give 3.5.
	/// </summary>
	internal static bool TryParse(string AText, out double AValue) =>
		double.TryParse(AText.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out AValue);


}

/// <summary>
/// Graph collection of a diagram.
/// </summary>
public class AcChartSeriesList : List<AcChartSeries>
{
	internal readonly AcCustomChart FChart;

	public AcChartSeriesList(AcCustomChart AChart)
	{
		FChart = AChart;
	}

	/// <summary>
	/// New series at the next free position.
	/// </summary>
	public AcChartSeries Add()
	{
		var ASeries = new AcChartSeries(this);
		// The series is constructed before it is added, so its Index and palette color follow the
		// current Count.
		Add(ASeries);
		Update(ASeries);
		return ASeries;
	}

	public void Assign(AcChartSeriesList Source)
	{
		// The list is cleared first so that the new series get indices, and default colors, from 0
		// again. Assign then overwrites the colors with the source's.
		Clear();
		foreach (var ASeries in Source)
			Add().Assign(ASeries);
	}

	internal void Update(AcChartSeries Item) => FChart.SeriesChanged();
}


internal static class AcChartConst
{
	/// <summary>
	/// Maximum number of grid lines drawn on a dimension.
	/// </summary>
	public const int MAX_TICKS = 200;
	/// <summary>
	/// These are Win32 COLORREF integers (red in the low byte), hence FromWin32 rather than
	/// FromArgb.
	/// </summary>
	public static readonly Color[] CHART_COLORS = new[] {
		14055466, 3434731, 8040219, 41453,
		10779624, 33536, 14045282, 4737507
	}.Select(c => ColorTranslator.FromWin32(c)).ToArray();
}

/// <summary>
/// Base diagram control; <see cref="Draw"/> can also paint the diagram onto any other graphics context.
/// </summary>
public class AcCustomChart : Control
{
	private AcChartKind FKind;
	private readonly AcChartAxis FLeftAxis;
	private readonly AcChartAxis FBottomAxis;
	/// <summary>
	/// Graph list used by the diagram.
	/// </summary>
	protected readonly AcChartSeriesList FSeries;
	private bool FLegend;
	private string FTitle = "";

	public AcCustomChart()
	{
		// With Opaque set, no background is erased. OnPaint must therefore cover the whole client
		// area, which the full-size bitmap does.
		SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.Opaque, true);
		Width = 400;
		Height = 260;
		BackColor = AcStyle.StyleColor(SystemColors.Window);
		FKind = AcChartKind.ckLine;
		FLegend = true;
		FLeftAxis = new AcChartAxis(this);
		FBottomAxis = new AcChartAxis(this);
		FSeries = new(this);
	}

	/// <summary>
	/// Delete all points in all series.
	/// </summary>
	public void Clear()
	{
		for (int ALoopIdx = 0; ALoopIdx < FSeries.Count; ALoopIdx++)
			FSeries[ALoopIdx].Clear();
	}

	/// <summary>
	/// Draws the whole diagram to the passed graphics context.
	/// </summary>
	public void Draw(Graphics ACanvas, Rectangle ARect)
	{
		var painter = new ChartPainter();
		// Draw can target a caller's Graphics, so its rendering settings are restored afterwards.
		var state = ACanvas.Save();
		try
		{
			ACanvas.TextRenderingHint = TextRenderingHint.AntiAlias;
			ACanvas.PixelOffsetMode = PixelOffsetMode.Default;

			painter.Run(this, ACanvas, ARect);
		}
		finally
		{
			ACanvas.Restore(state);
		}
	}

	protected override void OnPaint(PaintEventArgs e)
	{
		// A Bitmap cannot have a zero width or height; minimized or collapsed controls would throw
		// here.
		if (ClientSize.Width <= 0 || ClientSize.Height <= 0)
		{
			return;
		}
		// Drawing off-screen and copying once keeps the opaque control from flickering.
		var ABitmap = new Bitmap(ClientSize.Width, ClientSize.Height);
		try
		{
			using (var graphics = Graphics.FromImage(ABitmap))
				Draw(graphics, new Rectangle(0, 0, ClientSize.Width, ClientSize.Height));
			e.Graphics.DrawImageUnscaled(ABitmap, 0, 0);
		}
		finally
		{
			ABitmap?.Dispose();
		}
	}

	protected override void OnResize(System.EventArgs e)
	{
		base.OnResize(e);
		Invalidate();
	}
	/// <summary>
	/// Diagram data was changed (caught by the series) - redraw.
	/// </summary>
	protected internal virtual void SeriesChanged()
	{
		// Series edits can still arrive while the control is being torn down; no repaint is
		// requested then.
		if (!IsDisposed && !Disposing)
			Invalidate();
	}

	/// <summary>
	/// The bottom axis (X axis of the series).
	/// </summary>
	public AcChartAxis BottomAxis => FBottomAxis;

	/// <summary>
	/// The left axis (Y axis of the series).
	/// </summary>
	public AcChartAxis LeftAxis => FLeftAxis;
	/// <summary>
	/// Graphs drawn in the diagram.
	/// </summary>
	public AcChartSeriesList Series => FSeries;

	/// <summary>
	/// Diagram type.
	/// </summary>
	public AcChartKind Kind { get => FKind; set { FKind = value; Invalidate(); } }

	/// <summary>
	/// Show the caption legend.
	/// </summary>
	public bool Legend { get => FLegend; set { FLegend = value; Invalidate(); } }

	public string Title { get => FTitle; set { FTitle = value; Invalidate(); } }
}

/// <summary>
/// Diagram control drawing the series with the style of the configured theme.
/// </summary>
public class AcChart : AcCustomChart
{
	/// <summary>
	/// Convenience: add a series with caption and an optional color; without a color the
	/// series keeps its automatically assigned one.
	/// </summary>
	public AcChartSeries AddSeries(string ACaption, Color AColor = default)
	{
		var ASeries = FSeries.Add();
		ASeries.Caption = ACaption;
		// An omitted color is Color.Empty, so the palette color stays. Color.Transparent is not
		// empty and would be applied.
		if (!AColor.IsEmpty)
			ASeries.Color = AColor;
		return ASeries;
	}
}
