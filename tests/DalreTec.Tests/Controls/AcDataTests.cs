/*
 * Tests data-aware controls over an AcDataSource that wraps an in-memory DataTable, with a
 * recording Writer in place of the database writer. An edit moves the source from browse to edit
 * state. Post hands the changed columns and the key values to the writer and returns to browse,
 * while Cancel or a writer exception puts the row back. Test subclasses call the protected key
 * handlers to simulate typing.
 */
using System.Data;
using Zentevik.Controls;

namespace DalreTec.Tests;

[Collection("WinForms")]
public class AcDataTests
{
	/// <summary>Test-Schreiber an Stelle des ConnectorDataWriter: merkt sich die Aufrufe oder scheitert.</summary>
	private sealed class Writer : IAcDataWriter
	{
		/// <summary>
		/// Each write is kept as one line, e.g. "parts: name = Bolts where no = P1".
		/// </summary>
		public readonly List<string> Calls = new();
		/// <summary>
		/// When set, Update throws it before recording anything.
		/// </summary>
		public Exception? Fail;

		public void Update(string table, IReadOnlyList<string> columns, IReadOnlyList<object?> values, IReadOnlyList<string> keyFields,
			IReadOnlyList<object?> keyValues)
		{
			if (Fail != null) throw Fail;
			Calls.Add($"{table}: {string.Join(",", columns)} = {string.Join(",", values)} where {string.Join(",", keyFields)} = {string.Join(",", keyValues)}");
		}
	}

	private sealed class Edit : AcDBEdit
	{
		/// <summary>
		/// Reads ReadOnly through TextBoxBase, the state that Type checks before inserting.
		/// </summary>
		public bool EditReadOnly => ((TextBoxBase)this).ReadOnly;

		public void Type(char key)
		{
			var e = new KeyPressEventArgs(key);
			OnKeyPress(e);
			// Handled or read-only keys insert nothing; otherwise the character is appended at the
			// end of the text.
			if (e.Handled || EditReadOnly) return;
			SelectionStart = Text.Length;
			SelectedText = key.ToString();
		}
	}

	private sealed class DbGrid : AcDBGrid
	{
		public void Key(Keys key) => OnKeyDown(new KeyEventArgs(key));
	}

	/// <summary>Wie eine Abfrage des Connectors: geladene Zeilen ohne Änderungen.</summary>
	private static AcDataSource Parts(Writer? writer = null)
	{
		var table = new DataTable();
		table.Columns.Add("no", typeof(string));
		table.Columns.Add("name", typeof(string));
		table.Columns.Add("qty", typeof(int));
		table.Columns.Add("flag", typeof(int));
		table.Rows.Add("P1", "Bolt", 5, 0);
		table.Rows.Add("P2", "Nut", 7, 255);
		// Marks the rows Unchanged, so a later rollback can be checked against RowState.
		table.AcceptChanges();
		// UpdateTable and UpdateKeys give the table name and key column that the writer receives.
		return new AcDataSource { Table = table, Writer = writer, UpdateTable = "parts", UpdateKeys = new[] { "no" } };
	}

	[Fact]
	public void DBComboBox_shows_the_name_of_its_value_when_the_list_is_filled_after_the_record()
	{
		var box = new AcDBComboBox { ItemKind = ItemKind.ikNameValue, DataSource = Parts(), DataField = "qty" };
		using var form = Ui.Host(box, fill: false);
		// The list is refilled after the record is bound, so the name for value 5 must be looked
		// up again once items arrive.
		box.Items.Clear();
		box.Items.Add("fünf=5");
		box.Items.Add("sieben=7");
		Application.DoEvents();

		Assert.Equal("fünf", box.Text);
	}

	[Fact]
	public void DBEdit_is_read_only_until_typing_starts_an_edit_and_Post_writes_the_change()
	{
		var writer = new Writer();
		var source = Parts(writer);
		var edit = new Edit { DataSource = source, DataField = "name" };
		using var form = Ui.Host(edit, fill: false);
		var other = new TextBox { Top = 40 };
		form.Controls.Add(other);
		other.Focus();

		Assert.Equal(AcDataState.dsBrowse, source.State);
		Assert.Equal("Bolt", edit.Text);
		Assert.True(edit.EditReadOnly);
		// Typing into a browsing source starts an edit and makes the box writable.
		edit.Type('s');
		Assert.Equal(AcDataState.dsEdit, source.State);
		Assert.False(edit.EditReadOnly);
		Assert.Equal("Bolts", edit.Text);
		source.Post();
		Assert.Equal(AcDataState.dsBrowse, source.State);
		Assert.True(edit.EditReadOnly);
		Assert.Equal("Bolts", source.Table!.Rows[0]["name"]);
		// Only the changed column goes to the writer, keyed by the row's "no" value.
		Assert.Equal(new[] { "parts: name = Bolts where no = P1" }, writer.Calls);

		source.Next();
		Assert.Equal("Nut", edit.Text);
		// Without AutoEdit, a keystroke starts no edit and is dropped.
		source.AutoEdit = false;
		edit.Type('x');
		Assert.Equal((AcDataState.dsBrowse, "Nut"), (source.State, edit.Text));
	}

	[Fact]
	public void Cancel_restores_the_record_and_a_failing_writer_rolls_the_row_back()
	{
		var writer = new Writer();
		var source = Parts(writer);
		var edit = new Edit { DataSource = source, DataField = "name" };
		using var form = Ui.Host(edit, fill: false);
		Exception? failed = null;
		source.WriteFailed += (_, ex) => failed = ex;
		DataRow row = source.Table!.Rows[0];

		source.Edit();
		source.FieldByName("name")!.AsString = "Washer";
		source.FieldByName("qty")!.AsInteger = 9;
		Assert.Equal("Washer", edit.Text);
		// Cancel restores both fields set during the edit, and the bound box follows.
		source.Cancel();
		Assert.Equal((AcDataState.dsBrowse, "Bolt", 5, "Bolt"), (source.State, row["name"], row["qty"], edit.Text));

		writer.Fail = new InvalidOperationException("gesperrt");
		source.Edit();
		source.FieldByName("qty")!.AsInteger = 9;
		// The writer throws, so WriteFailed receives that exception, and the row keeps qty 5 and
		// the Unchanged state.
		source.Post();
		Assert.Same(writer.Fail, failed);
		Assert.Equal((AcDataState.dsBrowse, 5, DataRowState.Unchanged), (source.State, row["qty"], row.RowState));
		Assert.Empty(writer.Calls);
	}

	[Fact]
	public void DBGrid_shows_the_source_rows_and_edits_only_when_the_source_may_edit()
	{
		var source = Parts();
		var grid = new DbGrid();
		grid.AddColumn("Nr.", "no", 90);
		// The arguments are header, field, width, a format string and alignment; Right alignment
		// becomes MiddleRight in the cell style.
		var qty = grid.AddColumn("Menge", "qty", 60, "", HorizontalAlignment.Right);
		var name = grid.AddColumn("Name", "name", 120, "", HorizontalAlignment.Left, AcControlOptions.coReadOnly);
		var flag = grid.AddColumn("OK", "flag", 40, "", HorizontalAlignment.Center, AcControlOptions.coCheckBox);
		grid.DataSource = source;
		using var form = Ui.Host(grid);

		Assert.Equal(2, grid.Rows.Count);
		Assert.Equal(4, grid.Columns.Count);
		Assert.Equal("Nut", grid.Rows[1].Cells[name.Index].Value);
		Assert.Equal(DataGridViewContentAlignment.MiddleRight, qty.DefaultCellStyle.Alignment);
		Assert.True(name.ReadOnly);
		grid.Refresh();

		// Moving the current cell to row 1 moves the source to the P2 record.
		grid.CurrentCell = grid.Rows[1].Cells[qty.Index];
		Assert.Equal("P2", source.FieldByName("no")!.AsString);
		source.AutoEdit = false;
		// The grid refuses to edit while the source may not start an edit on its own.
		Assert.False(grid.BeginEdit(true));
		Assert.False(source.Editing);
		source.AutoEdit = true;
		Assert.True(grid.BeginEdit(true));
		Assert.Equal(AcDataState.dsEdit, source.State);
		grid.EditingControl.Text = "8";
		// EndEdit stores the typed text in the field, and Post writes it as the int 8.
		grid.EndEdit();
		source.Post();
		Assert.Equal(8, source.Table!.Rows[1]["qty"]);

		grid.CurrentCell = grid.Rows[0].Cells[flag.Index];
		// Space in the check box column starts an edit and toggles the stored value between 0 and
		// 255.
		grid.Key(Keys.Space);
		Assert.Equal((AcDataState.dsEdit, 255), (source.State, source.FieldByName("flag")!.AsInteger));
		grid.Key(Keys.Space);
		Assert.Equal(0, source.FieldByName("flag")!.AsInteger);
	}
}
