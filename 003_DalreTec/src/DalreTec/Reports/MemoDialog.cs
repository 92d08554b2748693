using System.Drawing;
using Zentevik.Controls;

namespace DalreTec.Reports;

/// Simple note dialog for editing the mail body text before sending.
/// OK or Cancel; returns the changed text, or null when canceled.
public static class MemoDialog
{
	public static string? Execute( string prompt, string text )
	{
		using DalreTec.Base.BaseForm dlg = new()
		{
			Text = "DalreTec", FormBorderStyle = FormBorderStyle.FixedDialog, StartPosition = FormStartPosition.CenterParent,
			MinimizeBox = false, MaximizeBox = false, ClientSize = new Size( 520, 320 )
		};
		AcLabel label = new() { Text = prompt, Left = 12, Top = 10, Width = 496, AutoSize = false, Height = 20 };
		AcMemo memo = new() { Left = 12, Top = 34, Width = 496, Height = 228, Text = text };
		AcButton okBtn = new() { Text = "OK", Left = 340, Top = 276, Width = 80, Height = 30, DialogResult = DialogResult.OK };
		AcButton caBtn = new() { Text = DalreTec.Base.Res.Command.Cancel, Left = 428, Top = 276, Width = 80, Height = 30, DialogResult = DialogResult.Cancel };
		dlg.Controls.AddRange( new Control[] { label, memo, okBtn, caBtn } );
		dlg.AcceptButton = null;	// Enter in the text field inserts a line break.
		// Escape triggers caBtn, so it returns null just like the Cancel button.
		dlg.CancelButton = caBtn;
		// Closing through the title bar also gives a result other than OK, so the result is null.
		return dlg.ShowDialog() == DialogResult.OK ? memo.Text : null;
	}
}
