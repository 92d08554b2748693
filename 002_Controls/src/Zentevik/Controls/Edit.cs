/*
 * Sets 4 px left and right text margins on text boxes. For multiline boxes it also narrows the
 * formatting rectangle by 4 px at the sides and 2 px at top and bottom. AcEdit applies this on
 * handle creation, and again on each resize when multiline, because the rectangle comes from the
 * current client size.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Zentevik.Controls;

// Edit styling shared by the text boxes: extra text margins, and the client-area inset
// of the multiline Memo.
internal static class AcEditMargins
{
	[DllImport("user32.dll")]
	private static extern System.IntPtr SendMessage(System.IntPtr hWnd, int msg,
		System.IntPtr wParam, System.IntPtr wl);

	[DllImport("user32.dll")]
	private static extern System.IntPtr SendMessage(System.IntPtr hWnd, int msg,
		System.IntPtr wParam, ref System.Drawing.Rectangle lParam);

	private const int EM_SETMARGINS = 0x00D3;
	private const int EM_SETRECT = 0x00B3;
	private const int EC_LEFTMARGIN = 0x0001;
	private const int EC_RIGHTMARGIN = 0x0002;

	public static void Apply(TextBox box)
	{
		// Margins live in the native control, so nothing is sent before the handle exists;
		// OnHandleCreated applies them later.
		if (!box.IsHandleCreated) return;
		SendMessage(box.Handle, EM_SETMARGINS, (System.IntPtr) (EC_LEFTMARGIN | EC_RIGHTMARGIN),
			(System.IntPtr) ((4 << 16) | 4));

		if (box.Multiline)
		{
			// Client area inset: 4px left and right, 2px top and bottom.
			System.Drawing.Rectangle area = System.Drawing.Rectangle.Inflate(box.ClientRectangle, -4, -2);
			// For example, a 160 by 23 client area gives a rectangle at (4, 2) of 152 by 19.
			SendMessage(box.Handle, EM_SETRECT, System.IntPtr.Zero, ref area);
		}
	}
}

public class AcEdit : TextBox
{
	public AcEdit()
	{
		AutoSize = false;
	}

	protected override System.Drawing.Size DefaultSize => new System.Drawing.Size(160, 23);

	protected override void OnHandleCreated(System.EventArgs e)
	{
		base.OnHandleCreated(e);
		AcEditMargins.Apply(this);
	}

	protected override void OnSizeChanged(System.EventArgs e)
	{
		base.OnSizeChanged(e);
		if (Multiline) AcEditMargins.Apply(this);
	}
}
