/*
 * Paints and drives the drop-down button. Mouse enter, leave, down and up set hot and pressed
 * flags that OnPaint turns into a flat background, a left divider line and an arrow or calendar
 * mark. Mouse-down also checks how long ago the linked popup closed. A click that follows within
 * 200 ms is dropped, because that click is the one that just closed the popup.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Zentevik.Controls;

// The button at the right of DropEdit.  A plain control, not a ButtonBase:
// mouse-down never gives the button focus, and a click while the popup is open still
// reaches the button so the drop-down closes instead of reopening.

public class AcDropButton : Control
{
	/// <summary>
	/// Set on each mouse-down and consumed by the next click; true only when the popup closed less
	/// than 200 ms before the press.
	/// </summary>
	private bool FSwallowClick;
	private bool FHot;
	private bool FPressed;

	public AcDropButton()
	{
		// Opaque with all painting in OnPaint: the background is not erased separately, so OnPaint
		// fills the whole client area itself.
		SetStyle(ControlStyles.UserPaint | ControlStyles.Opaque | ControlStyles.AllPaintingInWmPaint |
			ControlStyles.OptimizedDoubleBuffer, true);
		SetStyle(ControlStyles.Selectable, false);
		Cursor = Cursors.Arrow;
		TabStop = false;
	}

	public AcDropGlyph Glyph { get; set; }
	public AcPopupForm Popup { get; set; }

	protected override void OnClick(System.EventArgs e)
	{
		if (FSwallowClick)
		{
			FSwallowClick = false;
			return;
		}
		base.OnClick(e);
	}

	protected override void OnEnabledChanged(System.EventArgs e)
	{
		base.OnEnabledChanged(e);
		Invalidate();
	}

	protected override void OnMouseEnter(System.EventArgs e)
	{
		base.OnMouseEnter(e);
		FHot = true;
		Invalidate();
	}

	protected override void OnMouseLeave(System.EventArgs e)
	{
		base.OnMouseLeave(e);
		FHot = false;
		Invalidate();
	}

	protected override void OnMouseDown(MouseEventArgs e)
	{
		// Example: the popup closed at tick 5000 and the mouse goes down at 5120; the difference
		// of 120 is under 200, so the click that follows is swallowed.
		FSwallowClick = Popup != null && System.Environment.TickCount - Popup.ClosedAt < 200;
		if (e.Button == MouseButtons.Left)
		{
			FPressed = true;
			Invalidate();
		}
		base.OnMouseDown(e);
	}

	protected override void OnMouseUp(MouseEventArgs e)
	{
		FPressed = false;
		Invalidate();
		base.OnMouseUp(e);
	}

	private static Color Mix(Color a, Color b)
	{
		// Channel average with full alpha; for example, (240,240,240) and (160,160,160) give
		// (200,200,200).
		return Color.FromArgb((a.R + b.R) >> 1, (a.G + b.G) >> 1, (a.B + b.B) >> 1);
	}

	protected override void OnPaint(PaintEventArgs e)
	{
		System.Drawing.Graphics g = e.Graphics;
		Rectangle r = ClientRectangle;
		Color back, mark;
		Color line = AcStyle.StyleColor(SystemColors.Control);
		if (!Enabled)
		{
			back = line;
			mark = AcStyle.StyleColor(SystemColors.GrayText);
		}
		else
		{
			mark = AcStyle.StyleColor(SystemColors.WindowText);
			back = Parent?.BackColor ?? AcStyle.StyleColor(SystemColors.Window);
			if (FPressed)
				back = Mix(line, AcStyle.StyleColor(SystemColors.ControlDark));
			else if (FHot)
				back = line;
			if (FHot || FPressed)
				line = AcStyle.StyleColor(SystemColors.ControlDark);
		}
		using (SolidBrush brush = new SolidBrush(back))
			g.FillRectangle(brush, r);
		using (Pen pen = new Pen(line, 1))
			g.DrawLine(pen, r.Left, r.Top, r.Left, r.Bottom);

		int cx = (r.Left + r.Right) / 2, cy = (r.Top + r.Bottom) / 2;
		// Pen width scales with height: 23 px gives 1, 48 px gives 3.
		using (Pen glyphPen = new Pen(mark, System.Math.Max(1, r.Height / 16)))
		using (SolidBrush markBrush = new SolidBrush(mark))
		{
			switch (Glyph)
			{
				case AcDropGlyph.dgArrow:
				{
					// V chevron.
					int s = System.Math.Max(3, r.Height / 5);
					// With a height of 23, s is 4, giving points (cx-4, cy-2), (cx, cy+2) and
					// (cx+5, cy-3).
					g.DrawLines(glyphPen, new Point[]
						{
							new Point(cx - s, cy - s / 2), new Point(cx, cy - s / 2 + s),
							new Point(cx + s + 1, cy - s / 2 - 1)
						});
					break;
				}
				case AcDropGlyph.dgCalendar:
				{
					// Calendar frame with a filled header band.
					int s = System.Math.Max(4, r.Height / 3);
					// With a height of 23, s is 7: a 14 px square whose filled top band is max(3,
					// 7/2+1) = 4 px tall.
					g.DrawRectangle(glyphPen, cx - s, cy - s, 2 * s, 2 * s);
					g.FillRectangle(markBrush,
						Rectangle.FromLTRB(cx - s, cy - s, cx + s + 1,
							cy - s + System.Math.Max(3, s / 2 + 1)));
					break;
				}
			}
		}
	}
}
