using System;
using System.Drawing;
using System.Windows.Forms;

namespace Zentevik.Controls;

// An editable text box with a drop-down button that sits inside the right edge and
// opens a popup window.

public class AcDropEdit : TextBox
{
	[System.Runtime.InteropServices.DllImport("user32.dll")]
	private static extern System.IntPtr SendMessage(System.IntPtr hWnd, int msg,
		System.IntPtr wParam, System.IntPtr lParam);

	[System.Runtime.InteropServices.DllImport("user32.dll")]
	private static extern int GetWindowLong(System.IntPtr hWnd, int index);

	private const int EM_SETMARGINS = 0x00D3;
	private const int EC_LEFTMARGIN = 0x0001;
	private const int EC_RIGHTMARGIN = 0x0002;
	private const int WM_SETFONT = 0x0030;
	private const int EM_SETREADONLY = 0xCF;
	private const int GWL_STYLE = -16;
	private const int ES_READONLY = 0x0800;

	public event System.EventHandler CloseUpEvent;

	protected readonly AcDropButton FButton;
	/// <summary>
	/// While non-zero, TextChanged is not raised, so derived types can set the text without marking
	/// the data source.
	/// </summary>
	protected int FChangeLock;
	private bool FDropped;
	protected readonly AcPopupForm FPopup;

	public AcDropEdit()
	{
		BackColor = AcStyle.StyleColor(SystemColors.Window);
		AutoSize = false;
		TabStop = true;
		Width = 186;

		FPopup = new AcPopupForm();
		FPopup.Deactivate += PopupDeactivate;
		FPopup.KeyDown += PopupKeyDown;

		FButton = new AcDropButton();
		FButton.Dock = DockStyle.Right;
		FButton.Width = 20;
		FButton.Popup = FPopup;
		FButton.Click += ButtonClick;
		Controls.Add(FButton);
	}

	public bool DroppedDown => FDropped;

	protected override System.Drawing.Size DefaultSize => new System.Drawing.Size(160, 23);

	protected override void Dispose(bool disposing)
	{
		if (disposing)
		{
			// Unhooked before disposal, so the popup going away does not run CloseUp on this edit.
			FPopup.Deactivate -= PopupDeactivate;
			FPopup.Dispose();
		}
		base.Dispose(disposing);
	}

	// Contract hooks for the concrete drop-downs.
	protected virtual void AfterPick() {}
	protected virtual void ApplyPopup() {}
	protected virtual void CancelPopup() {}
	protected virtual bool CanChangeValue() { return true; }

	private void ButtonClick(object sender, System.EventArgs e)
	{
		DropDown();
	}

	protected override void OnTextChanged(System.EventArgs e)
	{
		// A value resolved from the list refreshes the edit without counting as an
		// edit that marks its data source (a grid cell, for example).
		if (FChangeLock == 0)
			base.OnTextChanged(e);
	}

	public void CloseUp(bool accept)
	{
		if (!FDropped) return;
		// Cleared before hiding. A Deactivate raised by hiding then reaches CloseUp and returns at
		// once instead of closing twice.
		FDropped = false;
		FPopup.HidePopup();
		try
		{
			if (accept)
			{
				ApplyPopup();
				AfterPick();
			}
			else
				CancelPopup();
		}
		finally
		{
			// Raised even when ApplyPopup, AfterPick or CancelPopup throws.
			CloseUpEvent?.Invoke(this, System.EventArgs.Empty);
		}
	}

	protected override void OnEnabledChanged(System.EventArgs e)
	{
		base.OnEnabledChanged(e);
		FButton.Enabled = Enabled;
	}

	protected override void OnHandleCreated(System.EventArgs e)
	{
		base.OnHandleCreated(e);
		UpdateButton();
	}

	public void DropDown()
	{
		if (FDropped || !Enabled || DesignMode) return;
		if (CanFocus)
		{
			// When the focus cannot be taken, nothing is dropped down.
			Focus();
			if (!Focused) return;
		}

		if (!CanChangeValue()) return;

		// Resolve unconfirmed typed text before the list shows its indicator.
		ResolveText();

		int width, height;
		PreparePopup(out width, out height);

		System.Windows.Forms.Form anchor = FindForm();
		// The owner changes only when the edit now sits on another form.
		if (!ReferenceEquals(FPopup.PopupParent, anchor))
			FPopup.PopupParent = anchor;

		// Set before ShowAt, so a Deactivate raised while showing closes the popup through the
		// normal path.
		FDropped = true;
		FPopup.ShowAt(this, width, height);
	}

	protected override void OnKeyDown(KeyEventArgs e)
	{
		base.OnKeyDown(e);
		if (e.KeyCode == Keys.F4 || (e.KeyCode == Keys.Down && e.Alt))
		{
			e.Handled = true;
			e.SuppressKeyPress = true;
			DropDown();
		}
	}

	private void PopupDeactivate(object sender, System.EventArgs e)
	{
		CloseUp(false);
	}

	private void PopupKeyDown(object sender, KeyEventArgs e)
	{
		switch (e.KeyCode)
		{
			case Keys.Escape:
				e.Handled = true;
				CloseUp(false);
				break;
			case Keys.Enter:
				e.Handled = true;
				CloseUp(true);
				break;
		}
	}

	protected virtual void PreparePopup(out int width, out int height)
	{
		width = Width;
		height = 100;
	}

	protected virtual void ResolveText() {}

	// Edit-part access for derived types, and the right margin kept free for the button.
	protected bool EditReadOnly => IsHandleCreated && base.ReadOnly;

	protected void SetEditReadOnly(bool readOnly)
	{
		if (IsHandleCreated)
			base.ReadOnly = readOnly;
	}

	protected void UpdateButton()
	{
		if (FButton == null) return;
		// The button is square to the client height, at least 16 px. At height 19 it is 19 px
		// wide.
		int size = System.Math.Max(16, ClientSize.Height);
		if (FButton.Width != size) FButton.Width = size;
		// The low word is the left margin (4 px), the high word the right margin. With a 19 px
		// button and no extra margin the right margin is 21 px, so the text stops before the
		// button.
		if (IsHandleCreated)
			SendMessage(Handle, EM_SETMARGINS, (System.IntPtr) (EC_LEFTMARGIN | EC_RIGHTMARGIN),
				(System.IntPtr) (((size + 2 + ExtraRightMargin) << 16) | 4));
	}

	protected virtual int ExtraRightMargin => 0;

	protected override void WndProc(ref Message m)
	{
		base.WndProc(ref m);
		// A new font changes the client height, so the button and margins are recomputed after the
		// base has applied the font.
		if (m.Msg == WM_SETFONT)
			UpdateButton();
	}

	protected override void OnSizeChanged(System.EventArgs e)
	{
		base.OnSizeChanged(e);
		// Height can change without any handle creation message.
		UpdateButton();
	}
}

// Borderless drop-down window of AcDropEdit, AcComboBox and AcDatePicker: shown below
// (or, without room, above) its anchor, closed by HidePopup or when it loses focus.

public class AcPopupForm : Form, IMessageFilter
{
	public AcPopupForm()
	{
		FormBorderStyle = FormBorderStyle.None;
		StartPosition = FormStartPosition.Manual;
		ShowInTaskbar = false;
		KeyPreview = true;
		BackColor = AcStyle.StyleColor(SystemColors.Window);
	}

	/// <summary>Form that owns the popup while it is open.</summary>
	public Form PopupParent { get; set; }

	/// <summary>Environment.TickCount when the popup was last closed.</summary>
	public int ClosedAt { get; private set; }

	public void ShowAt(Control anchor, int width, int height)
	{
		Rectangle below = anchor.RectangleToScreen(anchor.ClientRectangle);
		Rectangle area = Screen.FromControl(anchor).WorkingArea;
		// The popup is kept inside the working area. With the area's right edge at 1920, width 300
		// and the anchor at 1800, left becomes 1620.
		int left = Math.Max(area.Left, Math.Min(below.Left, area.Right - width));
		// The popup opens below the anchor when it fits, otherwise above it, but never above the
		// top of the area.
		int top = below.Bottom + height <= area.Bottom ? below.Bottom : Math.Max(area.Top, below.Top - height);
		Owner = PopupParent;
		// Monos ShowDialog sperrt die schon angelegte Liste eines wieder gezeigten Dialogs, und dessen neu angelegtes
		// Fenster liegt über ihr: freigeben und nach oben holen
		Enabled = true;
		SetBounds(left, top, width, height);
		if (!Visible)
		{
			// The filter is added only on the hidden-to-shown transition and removed in HidePopup,
			// so it is never registered twice.
			Application.AddMessageFilter(this);
			Show();
		}
		BringToFront();
		Activate();
	}

	public void HidePopup()
	{
		// Stamped on every call, even when the popup is already hidden.
		ClosedAt = Environment.TickCount;
		if (Visible)
		{
			Application.RemoveMessageFilter(this);
			Hide();
		}
	}

	// Mono raises no Deactivate when the user clicks outside the popup: a click into another form ends it the same way.
	bool IMessageFilter.PreFilterMessage(ref Message m)
	{
		if (m.Msg != 0x0201 && m.Msg != 0x0204 && m.Msg != 0x00A1 && m.Msg != 0x00A4) return false;
		Form target = Control.FromChildHandle(m.HWnd)?.FindForm();
		// Clicks inside the popup itself and on windows without a WinForms form are ignored. The
		// message always passes on, so the click still reaches its target.
		if (target != null && target != this)
			OnDeactivate(EventArgs.Empty);
		return false;
	}
}
