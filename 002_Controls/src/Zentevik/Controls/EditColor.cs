using System;
using System.Windows.Forms;

namespace Zentevik.Controls;

// Edit colors that replace the standard settings; when Active = false the edits use
// the standard colors.

public static class AcStyleColors
{
	public static bool Active { get; set; }

	public static System.Drawing.Color Edit { get; set; } =
		AcStyle.StyleColor(System.Drawing.SystemColors.Window);

	public static System.Drawing.Color EditDisabled { get; set; } =
		AcStyle.StyleColor(System.Drawing.SystemColors.Control);

	public static System.Drawing.Color EditText { get; set; } =
		AcStyle.StyleColor(System.Drawing.SystemColors.WindowText);

	public static System.Drawing.Color EditTextDisabled { get; set; } =
		AcStyle.StyleColor(System.Drawing.SystemColors.GrayText);
}

// Background and text color of edit controls: intercept the reflected control color
// message and set the edit's own back and front color.

internal static class AcEditColor
{
	private const int WM_CTLCOLOREDIT = 0x0133;
	private const int WM_CTLCOLORSTATIC = 0x0138;
	private const int OCM_BASE = 0x2000; // reflected message is base + the original msg

	[System.Runtime.InteropServices.DllImport("gdi32.dll")]
	private static extern int SetTextColor(System.IntPtr hdc, int color);

	[System.Runtime.InteropServices.DllImport("gdi32.dll")]
	private static extern int SetBkColor(System.IntPtr hdc, int color);

	[System.Runtime.InteropServices.DllImport("gdi32.dll")]
	private static extern System.IntPtr CreateSolidBrush(int color);

	[System.Runtime.InteropServices.DllImport("gdi32.dll")]
	private static extern bool DeleteObject(System.IntPtr obj);

	public static bool IsCtlColor(int msg)
	{
		// Only the reflected forms are matched: OCM_BASE plus the original message, e.g. 0x2133. A
		// read-only or disabled edit asks through WM_CTLCOLORSTATIC.
		return msg == WM_CTLCOLOREDIT + OCM_BASE || msg == WM_CTLCOLORSTATIC + OCM_BASE;
	}

	// Handles the reflected control color message; true when the message was consumed.
	public static bool CoreEditCtlColor(Control AControl, ref System.IntPtr ABrush, ref Message Message)
	{
		if (!AcStyleColors.Active) return false;

		System.Drawing.Color back, fore;
		if (AControl.Enabled)
		{
			back = AcStyleColors.Edit;
			fore = AcStyleColors.EditText;
		}
		else
		{
			back = AcStyleColors.EditDisabled;
			fore = AcStyleColors.EditTextDisabled;
		}

		// Each control keeps a single brush. The old one is deleted before the new one is made, so
		// repeated paints do not pile up GDI objects.
		if (ABrush != System.IntPtr.Zero)
			DeleteObject(ABrush);

		// ToWin32 yields a COLORREF with red in the low byte.
		ABrush = CreateSolidBrush(System.Drawing.ColorTranslator.ToWin32(back));
		SetTextColor(Message.WParam, System.Drawing.ColorTranslator.ToWin32(fore));
		SetBkColor(Message.WParam, System.Drawing.ColorTranslator.ToWin32(back));

		// Windows paints the background with the returned brush. The control still owns it until
		// the next message or Free.
		Message.Result = ABrush;
		return true;
	}

	public static void Free(ref System.IntPtr ABrush)
	{
		if (ABrush != System.IntPtr.Zero)
			DeleteObject(ABrush);
		// Zeroed so a later Free or color message never deletes the same handle twice.
		ABrush = System.IntPtr.Zero;
	}
}
