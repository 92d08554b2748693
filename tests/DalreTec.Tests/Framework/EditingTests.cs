/*
 * Integration tests against a test MySQL database opened by TestDb. They cover editing a module's
 * bound field into the companies table and the path of a rejected write, history rows listed by
 * HistoryFrame, and FilterFrame joining field values into a WHERE clause. Tests that write use
 * random keys and delete their rows in finally.
 */
using DalreTec.Base;
using DalreTec.Module;
using MySqlConnector;
using Zentevik.Connector;
using Zentevik.Controls;

namespace DalreTec.Tests;

[Collection("WinForms")]
public class EditingTests
{
	private static string NewCompany(Connector c)
	{
		// A random key lets runs share the table without colliding.
		string no = "T" + Guid.NewGuid().ToString("N").Substring(0, 10);
		c.DoInsert("companies", new[] { "no", "name" }, new object[] { no, "Alt GmbH" });
		return no;
	}

	[Fact]
	public void Editing_a_module_field_writes_the_change_into_the_table_and_a_rejected_write_keeps_the_row()
	{
		using var c = TestDb.Open();
		string no = NewCompany(c);
		string where = "no = " + Connector.VarToSql(no);
		try
		{
			using var module = new TestModule { No = no, Connector = c };
			module.Show();
			Application.DoEvents();
			module.Open();

			// FindSources finds the module's data sources by member name.
			var sources = DbBinding.FindSources(module);
			Assert.Equal(new[] { "EditorSource" }, sources.Keys);
			Assert.Same(module.EditorSource, sources["EditorSource"]);
			Assert.Same(module.EditorSource, module.NameBox.DataSource);
			Assert.Equal("Alt GmbH", module.NameBox.Text);
			// Outside the module's editing mode, the bound box cannot start an edit.
			Assert.False(module.NameBox.DataLink.Edit());

			module.Editing = true;
			Assert.True(module.NameBox.DataLink.Edit());
			module.NameBox.Text = "Neu GmbH";
			// Leaving editing mode writes the change to the table.
			module.Editing = false;
			Assert.Equal("Neu GmbH", c.GetValue("name", "companies", where));

			Exception? failed = null;
			module.EditorSource.WriteFailed += (_, e) => failed = e;
			module.Editing = true;
			module.NameBox.DataLink.Edit();
			// 300 characters make the database reject the write with a MySqlException.
			module.NameBox.Text = new string('x', 300);
			module.Editing = false;
			Assert.IsType<MySqlException>(failed);
			// After the failure, neither the in-memory row nor the table changes.
			Assert.Equal("Neu GmbH", module.EditorSource.Table!.Rows[0]["name"]);
			Assert.Equal("Neu GmbH", c.GetValue("name", "companies", where));

			var writer = new ConnectorDataWriter(c);
			// One key field with no key value throws an ArgumentException.
			Assert.Throws<ArgumentException>(() => writer.Update("companies", new[] { "name" }, new object?[] { "x" }, new[] { "no" }, Array.Empty<object?>()));
		}
		finally
		{
			c.DoSql("DELETE FROM companies WHERE " + where);
		}
	}

	[Fact]
	public void AddUpdate_writes_the_history_row_that_the_history_frame_lists()
	{
		using var c = TestDb.Open();
		// A second record key lets LoadData show that history is filtered by record.
		string no = "H" + Guid.NewGuid().ToString("N").Substring(0, 10), other = no + "x";
		try
		{
			// The settings' UserName is stored in each history row.
			using var module = new TestModule { No = no, Connector = c, SettingsFile = new SettingsFile("") { UserName = "hanna" } };
			module.History(DataStatus.dsCreated, "angelegt");
			module.No = other;
			module.History(DataStatus.dsUpdated, "anderer Datensatz");

			var frame = new HistoryFrame { Connector = c };
			using var form = Ui.Host(frame);
			frame.LoadData((int)ModuleId.miCompanies, no);
			Application.DoEvents();
			var grid = (AcDBGrid)frame.Controls.Find("HistoryGrid", true).Single();
			Assert.Equal(1, grid.Rows.Count);
			// Column 1 shows the action's name and column 2 the user, for the first record only.
			Assert.Equal(("Angelegt", "hanna"), (grid.Rows[0].Cells[1].Value, grid.Rows[0].Cells[2].Value));
			Assert.Equal("angelegt", frame.Controls.Find("HistoryCommentBox", true).Single().Text);

			// The same key under another module id lists nothing.
			frame.LoadData((int)ModuleId.miParts, no);
			Assert.Equal(0, grid.Rows.Count);
			// Without a Connector, History throws.
			Assert.Throws<InvalidOperationException>(() => new TestModule { No = no }.History(DataStatus.dsCreated, ""));
		}
		finally
		{
			c.DoSql($"DELETE FROM updates WHERE parent_id IN ({Connector.VarToSql(no)}, {Connector.VarToSql(other)})");
		}
	}

	[Fact]
	public void The_filter_frame_joins_the_set_values_into_a_where_clause()
	{
		using var c = TestDb.Open();
		var frame = new FilterFrame { Connector = c };
		using var form = Ui.Host(frame);
		int changes = 0;
		frame.OnFilterChange += (_, _) => changes++;

		FilterField name = frame.AddField("Name", DX_DisplayFormat.dfText, null);
		// The :p1 placeholder is replaced by the quoted field value; the :P1 below shows that case
		// does not matter.
		name.Sql = "name LIKE :p1";
		FilterField action = frame.AddField("Aktion", DX_DisplayFormat.dfText, null);
		action.Sql = "action = :P1";
		// ListSql may be a query, or name=value lines as for Status, and UpdateList fills the
		// field's list from it.
		action.ListSql = "SELECT no, name FROM generics WHERE table_name = 'updates' AND field_name = 'action' ORDER BY no";
		frame.UpdateList(action);
		FilterField status = frame.AddField("Status", DX_DisplayFormat.dfText, "1");
		status.Sql = "status = :p1";
		status.ListSql = "Aktiv=1\nGesperrt=2";
		frame.UpdateList(status);
		FilterField since = frame.AddField("Seit", DX_DisplayFormat.dfDate, DateTime.MinValue);
		since.Sql = "date >= :p1";
		// A field with an empty caption is not added.
		Assert.Null(frame.AddField("", DX_DisplayFormat.dfText, null));

		frame.Apply();
		// Only Status has a default ("1"); the null name and the DateTime.MinValue date add no
		// condition.
		Assert.Equal("(status = '1')", frame.Filter);

		Assert.Equal(("Aktualisiert", "4"), (action.List[4].Name, action.List[4].Id));
		Assert.Equal(("Gesperrt", "2"), (status.List[1].Name, status.List[1].Id));
		name.Value = "O'Neil%";
		action.Value = action.List[4].Id;
		status.Value = status.List[1].Id;
		since.Value = new DateTime(2026, 2, 3);
		frame.Apply();
		// Each condition is wrapped in brackets and joined by AND in field order; the quote in
		// O'Neil is doubled, and the date is written through VarToSql.
		Assert.Equal("(name LIKE 'O''Neil%') AND (action = '4') AND (status = '2') AND (date >= " + Connector.VarToSql(new DateTime(2026, 2, 3)) + ")",
			frame.Filter);
		Assert.Equal("2", frame.GetValue("STATUS"));

		frame.Reset();
		// Reset restores the defaults, and of all these calls it alone raised OnFilterChange.
		Assert.Equal(("(status = '1')", 1), (frame.Filter, changes));
	}

	[Fact]
	public void A_filter_value_typed_and_then_cleared_in_the_filter_grid_filters_no_more()
	{
		var frame = new FilterFrame();
		using var form = Ui.Host(frame);
		FilterField name = frame.AddField("Name", DX_DisplayFormat.dfText, null);
		name.Sql = "name LIKE :p1";
		TreeGrid grid = Ui.Child<TreeGrid>(frame);
		void Type(string text)
		{
			Assert.True(grid.EditNode(grid.GetFirst()!, 1));
			Ui.Child<TextBox>(grid).Text = text;
			grid.EndEditNode();
		}

		Type("Zweite%");
		Assert.Equal("(name LIKE 'Zweite%')", frame.Filter);
		// Clearing the typed value removes its condition, leaving an empty filter.
		Type("");
		Assert.Equal("", frame.Filter);
	}
}
