/*
 * Multiline edit that reapplies the shared margins on handle creation and on every resize. It
 * paints with the style colors through a GDI brush it owns.
 */
using System;
using System.Windows.Forms;

namespace Zentevik.Controls;

// Multiline text edit with a vertical scrollbar.

public class AcMemo : TextBox
{
	/// <summary>
	/// Brush returned for the color message; it is replaced on each such message and freed in
	/// Dispose.
	/// </summary>
	private System.IntPtr FBrush;

	public AcMemo()
	{
		Multiline = true;
		ScrollBars = ScrollBars.Vertical;
		AcceptsReturn = true;
	}

	protected override void OnHandleCreated(System.EventArgs e)
	{
		base.OnHandleCreated(e);
		AcEditMargins.Apply(this);
	}

	protected override void OnSizeChanged(System.EventArgs e)
	{
		base.OnSizeChanged(e);
		AcEditMargins.Apply(this);
	}

	protected override void WndProc(ref Message m)
	{
		if (AcEditColor.IsCtlColor(m.Msg) && AcEditColor.CoreEditCtlColor(this, ref FBrush, ref m))
			return;
		base.WndProc(ref m);
	}

	protected override void Dispose(bool disposing)
	{
		AcEditColor.Free(ref FBrush);
		base.Dispose(disposing);
	}
}
