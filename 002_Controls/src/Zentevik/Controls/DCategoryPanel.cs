using Zentevik.Controls;
using System.ComponentModel;

namespace Zentevik.Controls;

/// <summary>A panel that acts as a collapsible category with a header. When placed in a
/// <see cref="DCategoryGroup"/>, the group controls the view mode (panels or tabs).
/// Stand-alone, a category acts as a collapsing section that can be expanded/collapsed by clicking the header.
/// Child controls that belong to the category are parented to <see cref="Body"/>.</summary>
[DesignerCategory("code")]
[ToolboxItem(true)]
public class DCategoryPanel : AcPanel
{
	/// <summary>
	/// Body fills the area below Padding.Top, which is kept equal to the header height.
	/// </summary>
	public AcPanel Body { get; } = new DPanel
	{
		Dock = DockStyle.Fill,
		Bordered = false,
		ShowCaption = false,
	};

	/// <summary>
	/// _groupSetting marks visibility changes made by the group, so they do not overwrite the
	/// visibility the user asked for.
	/// </summary>
	private bool _groupSetting, _expanded = true, _wantedVisible = true;
	private int _expandedHeight = 100;

	public DCategoryPanel()
	{
		SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer |
				 ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
		// Provisional value; OnParentChanged replaces it with the real HeaderHeight.
		Padding = new Padding(0, 36, 0, 0);
		Controls.Add(Body);
	}

	/// <summary>Position of the category in the group layout.</summary>
	public int Order { get; set; }

	/// <summary>Whether the category should be shown if the group (which may hide panels in tabs mode)
	/// allows it. The actual visibility is controlled by the group on tabs.</summary>
	public bool WantedVisible => _wantedVisible;

	protected override void SetVisibleCore(bool value)
	{
		if (!_groupSetting) _wantedVisible = value;
		base.SetVisibleCore(value);
	}

	internal void SetShown(bool shown)
	{
		_groupSetting = true;
		try { Visible = shown; }
		finally { _groupSetting = false; }
	}

	private bool InTabs => (Parent as DCategoryGroup)?.TabsMode == true;

	/// <summary>
	/// Header plus 4 px scaled by DPI: at 144 DPI, 36 + 6 = 42. In tabs mode it is 0, which hides
	/// the header and disables the click toggle.
	/// </summary>
	public int HeaderHeight => InTabs ? 0 :
		((Parent as DCategoryGroup)?.HeaderHeight ?? 36) +
		(int)Math.Round(4.0 * DeviceDpi / 96);

	[DefaultValue(true)]
	public bool Expanded
	{
		get => _expanded;
		set
		{
			_expanded = value;
			// In tabs mode the body is always shown, whatever Expanded says.
			Body.Visible = value || InTabs;
			Invalidate();
			// CurrentHeight changes with this, so the parent has to reflow.
			Parent?.PerformLayout();
		}
	}

	/// <summary>Height while expanded (including the header) - used by the LayoutPanels pass.</summary>
	public int ExpandedHeight
	{
		get => _expandedHeight;
		set
		{
			_expandedHeight = value;
			Parent?.PerformLayout();
		}
	}

	public int CurrentHeight => _expanded ? _expandedHeight : HeaderHeight;

	/// <summary>Called when the group switches between panels and tabs mode so the panel can adjust
	/// its header metrics and visibility state.</summary>
	internal void ApplyGroupMode()
	{
		Padding = new Padding(0, HeaderHeight, 0, 0);
		Body.Visible = _expanded || InTabs;
		Invalidate();
	}

	protected override void OnParentChanged(EventArgs e)
	{
		base.OnParentChanged(e);
		Padding = new Padding(0, HeaderHeight, 0, 0);
	}

	protected override void OnMouseDown(MouseEventArgs e)
	{
		base.OnMouseDown(e);
		if (HeaderHeight > 0 && e.Y < HeaderHeight)
			Expanded = !Expanded;
	}

	protected override void OnPaint(PaintEventArgs e)
	{
		var g = e.Graphics;
		int h = HeaderHeight;
		using (var bg = new SolidBrush(BackColor))
			g.FillRectangle(bg, ClientRectangle);
		if (h == 0) return;

		// Header shade is each channel minus 6, clamped at 0: white becomes (249, 249, 249). The
		// result is always opaque.
		using (var bg = new SolidBrush(Color.FromArgb(Math.Max(BackColor.R - 6, 0),
			Math.Max(BackColor.G - 6, 0), Math.Max(BackColor.B - 6, 0))))
			g.FillRectangle(bg, 0, 0, Width, h);
		using (var border = new Pen(AcStyle.BorderColor))
			g.DrawLine(border, 0, h - 1, Width, h - 1);

		// Expander chevron
		int chev = 16, cy = h / 2;
		// Double chevron at x = 16: pointing down when expanded, right when collapsed.
		using (var pen = new Pen(ForeColor, 1.5f))
		{
			if (_expanded)
			{
				g.DrawLines(pen, new[] { new Point(chev - 4, cy - 4), new Point(chev, cy), new Point(chev + 4, cy - 4) });
				g.DrawLines(pen, new[] { new Point(chev - 4, cy), new Point(chev, cy + 4), new Point(chev + 4, cy) });
			}
			else
			{
				g.DrawLines(pen, new[] { new Point(chev - 4, cy - 4), new Point(chev, cy), new Point(chev - 4, cy + 4) });
				g.DrawLines(pen, new[] { new Point(chev, cy - 4), new Point(chev + 4, cy), new Point(chev, cy + 4) });
			}
		}

		// The caption starts at x = 32 to clear the chevron.
		using (var font = new Font(Font.FontFamily, Font.SizeInPoints * 1.2f, FontStyle.Bold, GraphicsUnit.Point))
			TextRenderer.DrawText(g, Text, font,
				new Rectangle(32, 0, Width - 32, h), ForeColor,
				TextFormatFlags.NoPadding | TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter | TextFormatFlags.Left);
	}
}
