/*
 * Multiline data-bound edit that, when style colors are active, answers the color message itself
 * with a brush kept in FBrush and freed on dispose; otherwise base handling paints it.
 */
using System;
using System.Windows.Forms;

namespace Zentevik.Controls;

// Multiline data-aware edit; inherits the field binding and input handling.

public class AcDBMemo : AcDBEdit
{
	private System.IntPtr FBrush;

	public AcDBMemo()
	{
		Multiline = true;
		ScrollBars = ScrollBars.Vertical;
		AcceptsReturn = true;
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
