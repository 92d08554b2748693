using Zentevik.Controls;
using System.ComponentModel;

namespace Zentevik.Controls;

/// <summary>Presentation mode of a <see cref="DCategoryGroup"/>: all categories stacked in a single scrollable form,
/// or only the selected category visible behind a header of tabs.</summary>
public enum CategoryViewMode
{
	Panels,
	Tabs,
}

/// <summary>A scrollable area of categories (<see cref="DCategoryPanel"/>): form-style layout with expanding panels or
/// a tab header. Parent the categories inside a <see cref="DCategoryGroup"/> and set <see cref="ViewMode"/> accordingly.
/// Hiding a category (Visible=false) removes it from the layout, so only the remaining visible panels take room.</summary>
[DesignerCategory("code")]
[ToolboxItem(true)]
public class DCategoryGroup : AcPanel
{
	/// <summary>
	/// SetBounds and AutoScrollMinSize inside a layout trigger further layouts. The flag turns
	/// those nested calls into no-ops.
	/// </summary>
	private bool _layouting;
	private CategoryViewMode _viewMode;
	private int _headerHeight = 36;
	private DCategoryPanel _selected, _hot, _pressed;
	/// <summary>
	/// Hit rectangles of the tabs in TabPanels order. They are rebuilt on every tabs layout and
	/// used for both painting and hit testing.
	/// </summary>
	private readonly List<(Rectangle Rect, DCategoryPanel Panel)> _tabs = [];

	public DCategoryGroup()
	{
		AutoScroll = true;
		DoubleBuffered = true;
	}

	/// <summary>Height of every category header in panels mode.</summary>
	[DefaultValue(36)]
	public int HeaderHeight
	{
		get => _headerHeight;
		set
		{
			// No equality check, so every set reapplies the mode to all panels and relays out the
			// group.
			_headerHeight = value;
			foreach (var p in Controls.OfType<DCategoryPanel>())
				p.ApplyGroupMode();
			PerformLayout();
		}
	}

	public event EventHandler SelectedChanged;

	/// <summary>Height of the tab strip in tabs mode (DPI aware).</summary>
	public int TabHeight => (int)Math.Round(26 * DeviceDpi / 96.0);

	[DefaultValue(CategoryViewMode.Panels)]
	public CategoryViewMode ViewMode
	{
		get => _viewMode;
		set
		{
			if (_viewMode == value) return;
			_viewMode = value;
			ApplyMode();
		}
	}

	public bool TabsMode => _viewMode == CategoryViewMode.Tabs;

	/// <summary>Selected category in tabs mode (all other categories are hidden in that mode).</summary>
	public DCategoryPanel SelectedPanel
	{
		get => _selected;
		set
		{
			if (_selected == value) return;
			// No membership check here. LayoutTabs replaces a panel that is hidden or not a child
			// with the first wanted panel.
			_selected = value;
			PerformLayout();
			Invalidate();
			SelectedChanged?.Invoke(this, EventArgs.Empty);
		}
	}

	/// <summary>Categories in the desired visible state, sorted by <see cref="DCategoryPanel.Order"/>.</summary>
	private List<DCategoryPanel> TabPanels() =>
		Controls.OfType<DCategoryPanel>().Where(p => p.WantedVisible).OrderBy(p => p.Order).ToList();

	private void ApplyMode()
	{
		SuspendLayout();
		if (TabsMode)
		{
			// No scrolling in tabs mode - the active panel gets the full client area.
			AutoScroll = false;
			// Without this reset the last panels-mode height would keep a scroll range in tabs
			// mode.
			AutoScrollMinSize = Size.Empty;
			// An earlier selection survives a switch back to tabs mode.
			_selected ??= TabPanels().FirstOrDefault();
		}
		else
		{
			// Form mode: honour each panel's own desired visibility (Expanded is independent of it).
			foreach (var p in Controls.OfType<DCategoryPanel>())
				p.SetShown(p.WantedVisible);
			AutoScroll = true;
		}
		foreach (var p in Controls.OfType<DCategoryPanel>())
			p.ApplyGroupMode();
		ResumeLayout(true);
		Invalidate();
	}

	protected override void OnLayout(LayoutEventArgs e)
	{
		base.OnLayout(e);
		if (_layouting) return;
		_layouting = true;
		try
		{
			if (TabsMode) LayoutTabs();
			else LayoutPanels();
		}
		finally
		{
			_layouting = false;
		}
	}

	/// <summary>Form mode: stack the visible categories top to bottom.</summary>
	private void LayoutPanels()
	{
		// AutoScrollPosition.Y is zero or negative. When scrolled down by 120, the first panel
		// starts at -120.
		int y = AutoScrollPosition.Y;   // keeps the scroll position
		int total = 0;
		int width = ClientSize.Width;
		foreach (var p in Controls.OfType<DCategoryPanel>().OrderBy(p => p.Order))
		{
			if (!p.WantedVisible) continue;
			int h = p.CurrentHeight;
			p.SetBounds(0, y, width, h);
			y += h;
			total += h;
		}
		// Width 0 means no horizontal scrolling. The summed panel heights set the vertical range.
		AutoScrollMinSize = new Size(0, total);
	}

	private void LayoutTabs()
	{
		var panels = TabPanels();
		if (_selected == null || !panels.Contains(_selected))
			_selected = panels.FirstOrDefault();

		int th = TabHeight;
		foreach (var p in panels)
		{
			if (p == _selected)
			{
				p.SetShown(true);
				// Clamped at 0 for a client area lower than the strip.
				p.SetBounds(0, th, ClientSize.Width, Math.Max(ClientSize.Height - th, 0));
			}
			else p.SetShown(false);
		}
		BuildTabRects(panels);
		Invalidate(new Rectangle(0, 0, Width, th));
	}

	private void BuildTabRects(List<DCategoryPanel> panels)
	{
		_tabs.Clear();
		int x = 0, th = TabHeight, pad = (int)Math.Round(14 * DeviceDpi / 96.0);
		foreach (var p in panels)
		{
			// Text width plus 8 px plus padding on both sides. A 60 px text at 96 DPI gives 60 + 8
			// + 28 = 96.
			int w = TextRenderer.MeasureText(p.Text, Font).Width + (int)Math.Round(8 * DeviceDpi / 96.0) + pad * 2;
			_tabs.Add((new Rectangle(x, 0, w, th), p));
			x += w;
		}
	}

	private DCategoryPanel TabAt(Point p)
	{
		foreach (var (rect, panel) in _tabs)
			if (rect.Contains(p)) return panel;
		return null;
	}

	protected override void OnMouseDown(MouseEventArgs e)
	{
		base.OnMouseDown(e);
		if (!TabsMode) return;
		var t = TabAt(e.Location);
		if (t == null) return;
		_pressed = t;
		// The selection changes on press, not on release.
		SelectedPanel = t;
		Invalidate(new Rectangle(0, 0, Width, TabHeight));
	}

	protected override void OnMouseUp(MouseEventArgs e)
	{
		base.OnMouseUp(e);
		if (_pressed != null)
		{
			_pressed = null;
			Invalidate(new Rectangle(0, 0, Width, TabHeight));
		}
	}

	protected override void OnMouseMove(MouseEventArgs e)
	{
		base.OnMouseMove(e);
		if (!TabsMode) return;
		var t = TabAt(e.Location);
		if (t != _hot)
		{
			_hot = t;
			Invalidate(new Rectangle(0, 0, Width, TabHeight));
		}
	}

	protected override void OnMouseLeave(EventArgs e)
	{
		base.OnMouseLeave(e);
		if (_hot != null)
		{
			_hot = null;
			Invalidate(new Rectangle(0, 0, Width, TabHeight));
		}
	}

	protected override void OnPaint(PaintEventArgs e)
	{
		base.OnPaint(e);
		if (!TabsMode) return;
		var g = e.Graphics;
		var edge = AcStyle.GetColor(AcColorType.ctButton);
		var text = AcStyle.GetColor(AcColorType.ctText);      // windowText
		var paper = AcStyle.GetColor(AcColorType.ctWindow);   // window (panel background)
		var accent = AcStyle.StyleColor(SystemColors.Highlight);
		var headerBg = BackColor;
		int th = TabHeight;
		int accentH = Math.Max(2, (int)Math.Round(2 * DeviceDpi / 96.0));
		// Unselected tabs are 93% of the header colour per channel. For example, 240 becomes 223.
		var tabBg = Color.FromArgb(headerBg.A, (int)(headerBg.R * .93), (int)(headerBg.G * .93), (int)(headerBg.B * .93));

		using (var b = new SolidBrush(headerBg))
			g.FillRectangle(b, 0, 0, Width, th);

		using var bold = new Font(Font, FontStyle.Bold);
		foreach (var (rect, panel) in _tabs)
		{
			bool selected = panel == _selected;
			bool pressed = panel == _pressed && !selected;
			bool hot = panel == _hot && !selected && !pressed;
			var fill = selected ? headerBg :
				pressed ? Color.FromArgb(tabBg.A, (int)(tabBg.R * .93), (int)(tabBg.G * .93), (int)(tabBg.B * .93)) :
				hot ? headerBg : tabBg;
			bool raised = !selected && !hot;
			// Raised tabs start one pixel lower. Selected and hot tabs fill the strip's full
			// height.
			int drop = raised ? 1 : 0;
			var r = new Rectangle(rect.X, rect.Y + drop, rect.Width, rect.Height - drop);

			using (var b = new SolidBrush(fill))
				g.FillRectangle(b, r);

			var lightEdge = ControlPaint.Light(edge, 0.6f);
			var darkEdge = ControlPaint.Dark(edge, 0.5f);
			var top = raised ? darkEdge : lightEdge;
			var side = raised ? lightEdge : darkEdge;
			using (var pen = new Pen(top))
			{
				g.DrawLine(pen, r.Left, r.Top, r.Right - 1, r.Top);
				g.DrawLine(pen, r.Left, r.Top, r.Left, r.Bottom - 1);
			}
			using (var pen = new Pen(side))
				g.DrawLine(pen, r.Right - 1, r.Top, r.Right - 1, r.Bottom - 1);

			if (selected)
			{
				using (var b = new SolidBrush(accent))
					g.FillRectangle(b, rect.Left, rect.Top, rect.Width, accentH);
				// Blanks the tab's bottom row so it merges with the panel. The separator drawn
				// later leaves this span open.
				using (var b = new SolidBrush(fill))
					g.FillRectangle(b, rect.Left + 1, rect.Bottom - 1, rect.Width - 2, 1);
			}

			// The text of raised tabs shifts by about one DPI-scaled pixel along with the tab.
			int textDrop = raised ? Math.Max(1, (int)Math.Round(DeviceDpi / 96.0)) : 0;
			var textRect = new Rectangle(r.X + textDrop, r.Y + textDrop, r.Width, r.Height - textDrop);
			TextRenderer.DrawText(g, panel.Text, selected ? bold : Font, textRect, text,
				TextFormatFlags.NoPadding | TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter | TextFormatFlags.HorizontalCenter);
		}

		// Separator line below the strip, left open under the selected tab.
		using var linePen = new Pen(edge);
		int lineStart = 0;
		foreach (var (rect, panel) in _tabs)
		{
			if (panel == _selected)
			{
				if (rect.Left > lineStart) g.DrawLine(linePen, lineStart, th - 1, rect.Left, th - 1);
				lineStart = rect.Right;
			}
		}
		if (lineStart < Width) g.DrawLine(linePen, lineStart, th - 1, Width, th - 1);
	}
}
