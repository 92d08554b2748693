/*
 * Tests an autocompleting combo box whose items are name=value pairs, where Text shows the name
 * and ComboText holds the value. A test subclass reaches the protected popup and drop button to
 * drive keystrokes, the list and the drop button the way a user would. Each test hosts the control
 * in a form first. The last two tests open the list inside a modal dialog: one checks that the
 * list stacks above it and takes clicks, the other that an outside click closes it.
 */
using Zentevik.Controls;

namespace DalreTec.Tests;

[Collection("WinForms")]
public class AcComboBoxTests
{
	/// <summary>
	/// Exposes the protected FPopup form and FButton so the tests can reach the list and press the
	/// drop button without a mouse.
	/// </summary>
	private sealed class Combo : AcComboBox
	{
		/// <summary>Tippt wie die Tastatur: KeyPress, dann fügt das Textfeld das Zeichen ein; die gepostete Auswertung läuft in DoEvents.</summary>
		public void Type(string keys)
		{
			foreach (char key in keys)
			{
				var e = new KeyPressEventArgs(key);
				OnKeyPress(e);
				// A key that OnKeyPress marks as handled, or any key while read-only, inserts
				// nothing, as in a real text box.
				if (!e.Handled && !ReadOnly)
				{
					// Writing SelectedText replaces the autocompleted tail that the combo left
					// selected, so typing continues the name rather than appending after it.
					SelectedText = key.ToString();
					SelectionStart = Text.Length;
				}
				Application.DoEvents();
			}
		}

		/// <summary>
		/// Ui.Child asserts that the popup holds exactly one ListBox.
		/// </summary>
		public ListBox List => Ui.Child<ListBox>(FPopup);

		public Form Popup => FPopup;

		public void ClickDropButton() => InvokeOnClick(FButton, EventArgs.Empty);
	}

	private static Combo NameValueCombo()
	{
		var combo = new Combo { ItemKind = ItemKind.ikNameValue, InputEnabled = true };
		combo.Items.Add("Alpha=A");
		combo.Items.Add("Beta=B");
		combo.Items.Add("Berta=C");
		return combo;
	}

	[Fact]
	public void Typing_completes_a_name_and_selects_its_value()
	{
		var combo = NameValueCombo();
		using var form = Ui.Host(combo, fill: false);
		combo.Focus();

		// "b" matches Beta before Berta, so Beta (index 1) is completed with "eta" selected. "e"
		// then replaces "eta", giving "Be" → Beta again, and "r" replaces "ta", giving "Ber" →
		// Berta. "x" leaves "Berx", which matches no name, so ItemIndex is -1 and the value is
		// empty.
		combo.Type("b");
		Assert.Equal(1, combo.ItemIndex);
		Assert.Equal("Beta", combo.Text);
		Assert.Equal("B", combo.ComboText);
		Assert.Equal("eta", combo.SelectedText);
		combo.Type("er");
		Assert.Equal("Berta", combo.Text);
		Assert.Equal("C", combo.ComboText);
		combo.Type("x");
		Assert.Equal(-1, combo.ItemIndex);
		Assert.Equal(("", "Berx"), (combo.ComboText, combo.Text));
	}

	[Fact]
	public void The_list_picks_an_item_and_a_value_selects_its_name()
	{
		var combo = NameValueCombo();
		using var form = Ui.Host(combo, fill: false);
		int committed = 0;
		combo.SelectionChangeCommitted += (_, _) => committed++;

		// Setting a value selects the item carrying it, so the name Berta is shown.
		combo.ComboText = "C";
		Assert.Equal("Berta", combo.Text);
		combo.DropDown();
		Assert.True(combo.DroppedDown);
		combo.List.SelectedIndex = 0;
		// CloseUp(false) discards the list's choice, so the value stays C.
		combo.CloseUp(false);
		Assert.Equal("C", combo.ComboText);
		combo.DropDown();
		combo.List.SelectedIndex = 0;
		// Only the committing CloseUp(true) raises SelectionChangeCommitted, so the count is 1
		// after both closings and the value assignment.
		combo.CloseUp(true);
		Assert.Equal(("Alpha", "A", 1), (combo.Text, combo.ComboText, committed));

		// A value no item carries clears the selection, and the raw value is shown as text.
		combo.ComboText = "Z";
		Assert.Equal((-1, "Z"), (combo.ItemIndex, combo.Text));
	}

	[Fact]
	public void A_dialog_shown_again_shows_the_list_above_it_and_lets_it_take_clicks()
	{
		var combo = NameValueCombo();
		using var dialog = new Form();
		dialog.Controls.Add(combo);
		bool above = false, enabled = false;
		// Beim ersten Zeigen entsteht die Liste, beim zweiten liegt sie unter dem neu angelegten Fenster des Dialogs
		for (int shown = 0; shown < 2; shown++)
			using (new Modal(form =>
			{
				combo.ClickDropButton();
				(above, enabled) = (Ui.IsAbove(combo.Popup, form), combo.List.Enabled);
				// Picks index 0 on the first pass and index 1 on the second, so the text ends as
				// Beta.
				combo.List.SelectedIndex = shown;
				combo.CloseUp(true);
				form.DialogResult = DialogResult.OK;
			}))
				dialog.ShowDialog();
		Assert.Equal((true, true, "Beta", false), (above, enabled, combo.Text, combo.Popup.Visible));
	}

	[Fact]
	public void A_click_outside_the_open_list_closes_it()
	{
		var combo = NameValueCombo();
		using var dialog = new Form();
		// Nicht Cancel: damit schließt Modal einen Dialog, dessen Schritt scheitert
		var close = new Button { DialogResult = DialogResult.Abort, Top = 40 };
		dialog.Controls.AddRange(new Control[] { combo, close });
		bool dropped = false;
		using (new Modal(form =>
		{
			combo.ClickDropButton();
			dropped = combo.Popup.Visible;
			// Ein Klick wie von der Maus auf die Schaltfläche, durch die Nachrichtenschleife
			Ui.Post(close, 0x0201, 0x00050005);
			Ui.Post(close, 0x0202, 0x00050005);
		}))
			Assert.Equal(DialogResult.Abort, dialog.ShowDialog());
		Assert.Equal((true, false, false), (dropped, combo.DroppedDown, combo.Popup.Visible));
	}
}
