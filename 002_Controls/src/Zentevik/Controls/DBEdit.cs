using System;
using System.Drawing;
using System.Media;
using System.Windows.Forms;

namespace Zentevik.Controls;

// Data-aware AcEdit bound to one field through a field data link.
//
// Keyboard filtering happens in OnKeyPress, plus a second pass in WndProc for
// what OnKeyPress never sees: paste, cut and undo.

public class AcDBEdit : AcEdit
{
	[System.Runtime.InteropServices.DllImport("user32.dll")]
	private static extern System.IntPtr SendMessage(System.IntPtr hWnd, int msg,
		System.IntPtr wParam, System.IntPtr lParam);

	private const int EM_SETREADONLY = 0x00CF;

	/// <summary>
	/// Counter, not a flag. It is non-zero while DataChange copies the field into the box, so
	/// OnTextChanged does not treat that copy as a user edit.
	/// </summary>
	private int FDataChanging;
	private readonly AcFieldDataLink FDataLink;

	public AcDBEdit()
	{
		FDataLink = new AcFieldDataLink();
		FDataLink.Control = this;
		FDataLink.OnDataChange += DataChange;
		FDataLink.OnUpdateData += UpdateData;
		FDataLink.OnEditingChange += EditingChange;

		BackColor = AcStyle.StyleColor(SystemColors.Window);
	}

	protected override void Dispose(bool disposing)
	{
		// The data source is detached before the control itself is disposed.
		if (disposing)
			FDataLink.DataSource = null;
		base.Dispose(disposing);
	}

	public AcDataSource DataSource
	{
		get => FDataLink.DataSource;
		set => FDataLink.DataSource = value;
	}

	public string DataField
	{
		get => FDataLink.FieldName;
		set => FDataLink.FieldName = value;
	}

	public AcFieldDataLink DataLink => FDataLink;
	public AcField Field => FDataLink.Field;

	public new bool ReadOnly
	{
		get => FDataLink.ReadOnly;
		set => FDataLink.ReadOnly = value;
	}

	// The edit's own read-only mode. TextBox.ReadOnly is hidden by the data link's
	// ReadOnly, so the edit mode is set through base.ReadOnly.
	private void SetEditReadOnly(bool readOnly)
	{
		if (IsHandleCreated)
			base.ReadOnly = readOnly;
	}

	protected override void OnHandleCreated(System.EventArgs e)
	{
		base.OnHandleCreated(e);
		// The box stays read-only unless the link is editing or the box has the focus.
		SetEditReadOnly(!FDataLink.Editing && !Focused);
	}

	private void DataChange(object sender, System.EventArgs e)
	{
		FDataChanging++;
		try
		{
			Text = FDataLink.Field != null ? FDataLink.Field.Text : "";
		}
		finally
		{
			FDataChanging--;
		}
	}

	private void UpdateData(object sender, System.EventArgs e)
	{
		// Assumes a bound field. Field is not checked for null here.
		FDataLink.Field.Text = Text;
	}

	private void EditingChange(object sender, System.EventArgs e)
	{
		SetEditReadOnly(!FDataLink.Editing);
	}

	protected override void OnTextChanged(System.EventArgs e)
	{
		if (FDataChanging == 0 && FDataLink.Field != null)
		{
			// A text set in code is an edit like a typed one: it switches the field to edit mode too.
			FDataLink.Edit();
			FDataLink.Modified();
		}
		base.OnTextChanged(e);
	}

	protected override void OnKeyDown(KeyEventArgs e)
	{
		// Delete and shift+Insert alter the text but are not character keys;
		// they must switch the field to edit mode too.
		if (e.KeyCode == Keys.Delete || (e.KeyCode == Keys.Insert && e.Shift))
		{
			// When the field refuses to enter edit mode, the key is swallowed so the text stays
			// unchanged.
			if (FDataLink.Field != null && !FDataLink.Edit())
			{
				e.Handled = true;
				e.SuppressKeyPress = true;
			}
		}
		base.OnKeyDown(e);
	}

	protected override void OnKeyPress(KeyPressEventArgs e)
	{
		// Control characters below 32 skip the field's character check so that backspace, ^V, ^X
		// and Escape reach the handling below.
		if ((uint) e.KeyChar >= 32 && FDataLink.Field != null &&
			!FDataLink.Field.IsValidChar(e.KeyChar))
		{
			SystemSounds.Beep.Play();
			e.Handled = true;
			return;
		}

		if (e.KeyChar == 8 || e.KeyChar == 22 || e.KeyChar == 24 || (uint) e.KeyChar >= 32)
		{
			// Backspace, ^V, ^X and printable characters switch the field to edit mode.
			if (FDataLink.Field != null && !FDataLink.Edit())
			{
				e.Handled = true;
				return;
			}
		}
		else if (e.KeyChar == 27)
		{
			// Escape resets the edit to the stored value.
			FDataLink.Reset();
			SelectAll();
			e.Handled = true;
			return;
		}

		base.OnKeyPress(e);
	}

	protected override void OnEnter(System.EventArgs e)
	{
		base.OnEnter(e);
		if (FDataLink.CanModify)
			SetEditReadOnly(false);
	}

	protected override void OnLeave(System.EventArgs e)
	{
		// A failing UpdateRecord is rethrown after refocusing. The read-only switch and
		// base.OnLeave are then skipped.
		try
		{
			FDataLink.UpdateRecord();
		}
		catch
		{
			// Keep the focus on a field whose value is not valid yet.
			SelectAll();
			Focus();
			throw;
		}
		SetEditReadOnly(!FDataLink.Editing);
		base.OnLeave(e);
	}

	// Catch both the mouse and menu commands and the keyboard shortcuts (ctrl+x,
	// ctrl+v, ctrl+z, shift+del, shift+ins) that never reach OnKeyPress.
	private const int WM_CUT = 0x0300;
	private const int WM_PASTE = 0x0302;
	private const int WM_UNDO = 0x0304;

	protected override void WndProc(ref Message m)
	{
		// Returning without calling base.WndProc drops the cut, paste or undo when the field
		// refuses edit mode.
		if (m.Msg == WM_CUT || m.Msg == WM_PASTE || m.Msg == WM_UNDO)
		{
			if (FDataLink.Field == null || FDataLink.Edit())
				base.WndProc(ref m);
			return;
		}
		base.WndProc(ref m);
	}
}
