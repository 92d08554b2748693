/*
 * UI tests for the stations module (WorkModule) through a logged-in application. They drive real
 * controls: focusing tree nodes, clicking buttons and context menu items, typing, and calling
 * protected key and mouse handlers. Afterwards they check the database rows that result. Each test
 * creates its own area and station rows with Add, often through Station. Dialogs opened by a click
 * are handled by a Modal created around that click, and each test removes its rows in a finally
 * block with Delete. Node maps database ids back to tree nodes by both id and node type.
 */
using System.Data;
using System.Reflection;
using DalreTec.Base;
using DalreTec.Works;
using Zentevik.Connector;
using Zentevik.Controls;
using static DalreTec.Tests.LoggedIn;

namespace DalreTec.Tests;

/// <summary>Arbeitsplatz, wie das Hauptfenster es öffnet, auf Bereichen und Stationen, die jeder Test anlegt und wieder löscht.</summary>
[Collection("WinForms")]
public class WorkModuleTests
{
	/// <summary>
	/// Inserts one row built from the column/value pairs and returns its auto-increment id, read
	/// right after the insert on the same connector.
	/// </summary>
	private static int Add(Connector c, string table, params (string column, object value)[] values)
	{
		c.DoInsert(table, values.Select(v => v.column).ToList(), values.Select(v => v.value).ToList());
		return Convert.ToInt32(c.GetLastAutoIncValue());
	}

	/// <summary>
	/// Removes everything the tests create for the given areas and stations. Step controls and step
	/// programs are found by joining process_steps, so they must be deleted before the steps. Then
	/// come the tables keyed by process_id, the history rows, the stations, and finally the areas.
	/// Stations found by node_id also go, which catches revisions and duplicates the test never
	/// learned the id of.
	/// </summary>
	private static void Delete(Connector c, int[] areas, params int[] stations)
	{
		// Appending 0 keeps the IN list from being empty when no station ids are passed, such as a
		// station that was never created.
		string ids = string.Join(", ", stations.Append(0));
		c.DoSql($"DELETE process_step_controls FROM process_step_controls INNER JOIN process_steps ON step_id = process_steps.id WHERE process_id IN ({ids})");
		c.DoSql($"DELETE process_step_programs FROM process_step_programs INNER JOIN process_steps ON step_id = process_steps.id WHERE process_id IN ({ids})");
		foreach (string table in new[] { "process_steps", "process_controls", "process_programs" })
			c.DoSql($"DELETE FROM {table} WHERE process_id IN ({ids})");
		c.DoSql($"DELETE FROM updates WHERE parent_type = 9 AND parent_id IN ({ids})");
		// The area list gets -1 appended so the node_id test has at least one value even when
		// areas is empty.
		c.DoSql($"DELETE FROM processes WHERE id IN ({ids}) OR node_id IN ({string.Join(", ", areas.Append(-1))})");
		c.DoSql($"DELETE FROM process_nodes WHERE id IN ({string.Join(", ", areas.Append(0))})");
	}

	/// <summary>
	/// Walks the whole tree in GetFirst/GetNext order and matches both id and node type, because an
	/// area and a station can share an id. It throws if no node matches.
	/// </summary>
	private static TreeGridNode Node(Control parent, int id, StationNodeType type, string grid = "DataGrid")
	{
		TreeGrid tree = Modal.Find<TreeGrid>(parent, grid);
		for (TreeGridNode? node = tree.GetFirst(); node != null; node = tree.GetNext(node))
			if (tree.GetNodeData(node) is WorkData data && data.Id == id && data.NodeType == type)
				return node;
		throw new InvalidOperationException("kein Knoten " + id);
	}

	// Bereich, Station mit Arbeitsschritten, das Modul mit der fokussierten Station (auf Wunsch im Bearbeiten-Modus)
	private static (int area, int station, WorkModule module) Station(LoggedIn app, bool edit, params string[] steps)
	{
		// The area name gets 8 random hex digits so areas from different tests do not look alike.
		int area = Add(app.C, "process_nodes", ("parent_id", 0), ("name", "Halle " + Guid.NewGuid().ToString("N").Substring(0, 8)), ("type", 0));
		int station = Add(app.C, "processes", ("node_id", area), ("no", "XX"), ("revision", "1"), ("name", "Neue Station"), ("status", 0));
		foreach (string step in steps)
			Add(app.C, "process_steps", ("process_id", station), ("no", step.Split(' ')[0]), ("name", step.Split(' ')[1]));
		// The module is opened after the inserts, so it loads the new area, station and steps.
		var module = app.Open<WorkModule>(ModuleId.miProcesses);
		Modal.Find<TreeGrid>(module, "DataGrid").FocusedNode = Node(module, station, StationNodeType.ntStation);
		if (edit)
			Modal.Find<AcButton>(module, "EditButton").PerformClick();
		return (area, station, module);
	}

	private static ToolStripItem StepItem(WorkModule module, int index) => Modal.Find<AcDBGrid>(module, "StepGrid").ContextMenuStrip!.Items[index];

	private static ToolStripItem DataItem(WorkModule module, string text) =>
		Modal.Find<TreeGrid>(module, "DataGrid").ContextMenuStrip!.Items.Cast<ToolStripItem>().Single(i => i.Text == text);

	/// <summary>
	/// Sends a key-up of Space to the box, which toggles it the way the keyboard would.
	/// </summary>
	private static void Space(Control box) => Call(box, "OnKeyUp", new KeyEventArgs(Keys.Space));

	[Fact]
	public void The_station_header_saves_the_typed_and_ticked_fields_and_an_untouched_empty_date_stays_null()
	{
		using var app = new LoggedIn();
		// The station is opened in edit mode, and the second EditButton click below saves the
		// header.
		var (area, station, module) = Station(app, true);
		try
		{
			Type(Modal.Find<AcDBEdit>(module, "StationNoBox"), "ST-010");
			Type(Modal.Find<AcDBEdit>(module, "StationNameBox"), "Pressen links");
			Type(Modal.Find<AcDBEdit>(module, "DeviationReferenceBox"), "AG-77");
			Space(Modal.Find<AcDBCheckBox>(module, "UseGlassesBox"));
			Modal.Find<AcButton>(module, "EditButton").PerformClick();

			DataRow row = app.C.OpenQuery("SELECT * FROM processes WHERE id = " + station).Rows[0];
			// A ticked box is expected to be stored as 255. The date field was never touched, so
			// it must stay NULL and not be written as some default date.
			Assert.Equal(("ST-010", "Pressen links", "AG-77", 255, true),
				(row["no"], row["name"], row["permission_no"], Convert.ToInt32(row["use_glasses"]), row["permission_date"] is DBNull));
		}
		finally
		{
			Delete(app.C, new[] { area }, station);
		}
	}

	[Fact]
	public void The_step_editor_saves_frequency_method_characteristic_picture_text_and_show_picture()
	{
		using var app = new LoggedIn();
		var (area, station, module) = Station(app, true, "010 Schrauben");
		try
		{
			// The Modal handler runs on the step editor that the menu click opens; the four edits
			// fill frequency, method, checks and photo comment in that order.
			using (new Modal(form =>
			       {
				       string[] texts = { "jedes Teil", "Drehmoment", "Anzugsmoment", "Schraubbild" };
				       for (int i = 0; i < 4; i++)
					       Type(Modal.Find<AcDBEdit>(form, "CoreDBEdit" + (i + 1)), texts[i]);
				       Space(Modal.Find<AcDBCheckBox>(form, "CoreDBCheckBox1"));
				       Modal.Click(form, "btOk");
			       }))
				StepItem(module, 0).PerformClick();

			DataRow row = app.C.OpenQuery("SELECT * FROM process_steps WHERE process_id = " + station).Rows[0];
			Assert.Equal(("jedes Teil", "Drehmoment", "Anzugsmoment", "Schraubbild", 255),
				(row["frequency"], row["method"], row["checks"], row["photo_comment"], Convert.ToInt32(row["show_photo"])));
		}
		finally
		{
			Delete(app.C, new[] { area }, station);
		}
	}

	[Fact]
	public void A_criterion_edited_in_the_step_editor_is_saved_when_it_closes()
	{
		using var app = new LoggedIn();
		var (area, station, module) = Station(app, true, "010 Schrauben");
		try
		{
			using (new Modal(form =>
			       {
				       Modal.Find<AcPageControl>(form, "PageControl1").SelectedIndex = 1; // Merkmale
				       Modal.Click(form, "AddCriteriaButton");
				       var grid = Modal.Find<AcDBGrid>(form, "CriteriaGrid");
				       grid.CurrentCell = grid.Rows[0].Cells[1];
				       grid.BeginEdit(true);
				       grid.EditingControl!.Text = "DM-1";
				       // EndEdit only leaves the cell; the new criterion row is still pending, so
				       // it must be written when OK closes the editor.
				       grid.EndEdit(); // die Zelle verlassen, die Zeile bleibt
				       Modal.Click(form, "btOk");
			       }))
				StepItem(module, 0).PerformClick();

			Assert.Equal("DM-1", app.C.GetValue("device", "process_controls", "process_id = " + station));
		}
		finally
		{
			Delete(app.C, new[] { area }, station);
		}
	}

	[Fact]
	public void Kopieren_copies_the_selected_steps_and_Einfuegen_adds_them_to_another_station()
	{
		using var app = new LoggedIn();
		var (area, station, module) = Station(app, false, "010 Einlegen", "020 Schrauben");
		int other = Add(app.C, "processes", ("node_id", area), ("no", "YY"), ("revision", "1"), ("name", "Zweite"), ("status", 0));
		try
		{
			var grid = Modal.Find<AcDBGrid>(module, "StepGrid");
			// Setting the current cell to the second row also makes it the only selected row for
			// the copy.
			grid.CurrentCell = grid.Rows[1].Cells[1]; // Klick auf den zweiten Schritt
			Clipboard.Clear();
			// Menu item 4 copies the selected steps; the clipboard then holds number and name
			// separated by tabs, with a trailing tab and CR.
			StepItem(module, 4).PerformClick();
			Assert.Equal("020\tSchrauben\t\r", Clipboard.GetText());

			// Selecting the first row adds it to the selection instead of moving it, the way a
			// shift-click does.
			grid.Rows[0].Selected = true; // Umschalt-Klick auf den ersten
			// Rechtsklick auf den zweiten öffnet das Menü und lässt die Auswahl stehen
			Rectangle cell = grid.GetCellDisplayRectangle(1, 1, false);
			// OnMouseDown is protected, so it is reached through reflection to simulate the
			// right-click.
			typeof(Control).GetMethod("OnMouseDown", BindingFlags.NonPublic | BindingFlags.Instance)!
				.Invoke(grid, new object[] { new MouseEventArgs(MouseButtons.Right, 1, cell.X + 5, cell.Y + 5, 0) });
			StepItem(module, 4).PerformClick();
			// The second station was inserted after the module opened, so Open reloads the tree
			// before it can be focused.
			module.Open();
			Modal.Find<TreeGrid>(module, "DataGrid").FocusedNode = Node(module, other, StationNodeType.ntStation);
			Modal.Find<AcButton>(module, "EditButton").PerformClick();
			// Menu item 5 pastes the copied steps into the station now in edit mode; both steps
			// must appear with their numbers and names.
			StepItem(module, 5).PerformClick();
			Assert.Equal("010 Einlegen|020 Schrauben", string.Join("|",
				app.C.OpenQuery("SELECT no, name FROM process_steps WHERE process_id = " + other + " ORDER BY no").Rows.Cast<DataRow>().Select(r => r["no"] + " " + r["name"])));
		}
		finally
		{
			Delete(app.C, new[] { area }, station, other);
		}
	}

	[Fact]
	public void A_moved_station_is_written_with_its_new_area_and_hangs_under_it_not_under_a_station_with_the_same_id()
	{
		using var app = new LoggedIn();
		int target = Add(app.C, "process_nodes", ("parent_id", 0), ("name", "zz Ziel"), ("type", 0));
		int area = Add(app.C, "process_nodes", ("parent_id", 0), ("name", "Halle"), ("type", 0));
		// The twin station is inserted with the same id as the target area, so a parent lookup by
		// id alone would find the station instead of the area.
		int twin = Add(app.C, "processes", ("id", target), ("node_id", area), ("no", "XY"), ("revision", "1"), ("name", "Gleiche Id"), ("status", 0));
		int station = Add(app.C, "processes", ("node_id", area), ("no", "XX"), ("revision", "1"), ("name", "Neue Station"), ("status", 0));
		try
		{
			var module = app.Open<WorkModule>(ModuleId.miProcesses);
			var tree = Modal.Find<TreeGrid>(module, "DataGrid");
			tree.FocusedNode = Node(module, station, StationNodeType.ntStation);
			using (new Modal(form =>
			       {
				       var grid = Modal.Find<TreeGrid>(form, "ProcessGrid");
				       for (TreeGridNode? node = grid.GetFirst(); node != null; node = grid.GetNext(node))
					       if (grid.GetNodeData(node) is WorkData { NodeType: StationNodeType.ntArea } data && data.Id == target)
						       grid.FocusedNode = node;
				       // YesButton confirms the chosen target area in the move dialog; the extra
				       // Modal.Yes answers the confirmation that follows.
				       Modal.Click(form, "YesButton");
			       }, Modal.Yes))
				tree.ContextMenuStrip!.Items.Cast<ToolStripItem>().Single(i => i.Text == Res.Term.Move).PerformClick();

			Assert.Equal(target, Convert.ToInt32(app.C.GetValue("node_id", "processes", "id = " + station)));
			// The moved station's node must now hang under the target area's node, not under the
			// twin station.
			Assert.Same(Node(module, target, StationNodeType.ntArea), tree.FocusedNode!.Parent);
		}
		finally
		{
			Delete(app.C, new[] { area, target }, station, twin);
		}
	}

	[Fact]
	public void Ctrl_D_duplicates_the_step_after_the_step_editor_was_closed_and_after_Escape_cancelled_a_cell_edit()
	{
		using var app = new LoggedIn();
		var (area, station, module) = Station(app, true, "010 Schrauben");
		try
		{
			// The window is activated so that focus, and with it keyboard shortcuts, work inside
			// the test.
			app.Window.Activate();
			Modal.Find<DCategoryGroup>(module, "EditorPage").SelectedPanel = Modal.Find<DCategoryPanel>(module, "StepSheet");
			Application.DoEvents();
			var grid = Modal.Find<AcDBGrid>(module, "StepGrid");
			// Ein Tastenkürzel geht an das Steuerelement mit dem Fokus und von dort die Eltern hinauf
			void CtrlD()
			{
				// Starts at the window and follows whichever child contains the focus until it
				// reaches the control that holds it.
				Control? focused = app.Window;
				while (focused is { Focused: false })
					focused = focused.Controls.Cast<Control>().FirstOrDefault(c => c.ContainsFocus);
				Assert.NotNull(focused);
				// ProcessCmdKey on the focused control passes the shortcut up through its parents
				// until the module handles Ctrl+D.
				Call(focused!, "ProcessCmdKey", new Message(), Keys.Control | Keys.D);
			}

			// The step editor opens and closes with OK first, because the shortcut must still work
			// after that dialog had the focus.
			using (new Modal(form => Modal.Click(form, "btOk")))
				StepItem(module, 0).PerformClick();
			Rectangle cell = grid.GetCellDisplayRectangle(1, 0, false);
			var click = new MouseEventArgs(MouseButtons.Left, 1, cell.X + 5, cell.Y + 5, 0);
			// A full mouse down and up on the first step's cell puts focus back on the grid before
			// the shortcut.
			Call(grid, "OnMouseDown", click);
			Call(grid, "OnMouseUp", click);
			CtrlD();
			// One step plus its duplicate gives 2 rows.
			Assert.Equal(2L, Convert.ToInt64(app.C.GetCount("*", "process_steps", "process_id = " + station)));

			grid.BeginEdit(true);
			// Escape cancels the cell edit; after that Ctrl+D must still duplicate, giving 3 rows.
			Call(grid, "ProcessDialogKey", Keys.Escape);
			CtrlD();
			Assert.Equal(3L, Convert.ToInt64(app.C.GetCount("*", "process_steps", "process_id = " + station)));
		}
		finally
		{
			Delete(app.C, new[] { area }, station);
		}
	}

	[Fact]
	public void Neu_sortieren_numbers_the_steps_of_the_edited_station_in_tens()
	{
		using var app = new LoggedIn();
		var (area, station, module) = Station(app, true, "030 Bohren", "070 Schrauben");
		try
		{
			using (new Modal(Modal.Yes))
				Modal.Find<AcDBGrid>(module, "StepGrid").ContextMenuStrip!.Items.Cast<ToolStripItem>().Single(i => i.Text == Res.Term.ReSort).PerformClick();
			// Sorting by id keeps insertion order, so "030" and "070" are renumbered to "010" and
			// "020" in steps of ten.
			Assert.Equal(new[] { "010", "020" }, app.C.OpenQuery("SELECT no FROM process_steps WHERE process_id = " + station + " ORDER BY id").Rows.Cast<DataRow>().Select(r => (string)r[0]));
		}
		finally
		{
			Delete(app.C, new[] { area }, station);
		}
	}

	[Fact]
	public void A_new_station_gets_its_own_history_and_an_area_holding_a_station_is_not_deleted()
	{
		using var app = new LoggedIn();
		int area = Add(app.C, "process_nodes", ("parent_id", 0), ("name", "Halle"), ("type", 0));
		// This starts at 0 so the cleanup in finally also works when the station was never
		// created.
		int station = 0;
		try
		{
			var module = app.Open<WorkModule>(ModuleId.miProcesses);
			var tree = Modal.Find<TreeGrid>(module, "DataGrid");
			tree.FocusedNode = Node(module, area, StationNodeType.ntArea);
			((ToolStripMenuItem)tree.ContextMenuStrip!.Items[0]).DropDownItems[1].PerformClick(); // Neu > Station
			station = Convert.ToInt32(app.C.GetValue("id", "processes", "node_id = " + area));
			// Creating the station must write exactly one history row for it with action 0.
			Assert.Equal(1L, Convert.ToInt64(app.C.GetCount("*", "updates", $"parent_type = 9 AND parent_id = {station} AND action = 0")));

			Modal.Find<AcButton>(module, "EditButton").PerformClick();
			// Edit mode focused the new station, so the area is focused again before Delete.
			tree.FocusedNode = Node(module, area, StationNodeType.ntArea);
			using (var modal = new Modal(Modal.Yes))
			{
				tree.ContextMenuStrip.Items.Cast<ToolStripItem>().Single(i => i.Text == Res.Command.Delete).PerformClick();
				// The only message seen must be that the folder is not empty, and the area row
				// must remain.
				Assert.Equal(new[] { Res.Message.ThisFolderIsNotEmpty }, modal.Seen);
			}
			Assert.Equal(1L, Convert.ToInt64(app.C.GetCount("*", "process_nodes", "id = " + area)));
		}
		finally
		{
			Delete(app.C, new[] { area }, station);
		}
	}

	[Fact]
	public void A_click_in_a_program_column_assigns_the_step_and_a_second_click_removes_it_as_the_box_shows()
	{
		using var app = new LoggedIn();
		var (area, station, module) = Station(app, false, "010 Schrauben");
		try
		{
			// The program is inserted after the module opened, so Open reloads the module and the
			// program column appears.
			app.C.DoInsert("process_programs", new[] { "process_id", "program_no" }, new object[] { station, "P-T" });
			module.Open();
			Modal.Find<TreeGrid>(module, "DataGrid").FocusedNode = Node(module, station, StationNodeType.ntStation);
			Modal.Find<AcButton>(module, "EditButton").PerformClick();
			Modal.Find<DCategoryGroup>(module, "EditorPage").SelectedPanel = Modal.Find<DCategoryPanel>(module, "StepSheet");
			Application.DoEvents();
			var grid = Modal.Find<AcDBGrid>(module, "StepGrid");
			// The first click must assign the step to the program and the second must remove it
			// again. After each click, the row count and the box value in the last column must
			// match.
			foreach (int assigned in new[] { 1, 0 })
			{
				// The program column is the last grid column, and the click lands in the middle of
				// its first-row cell.
				Rectangle cell = grid.GetCellDisplayRectangle(grid.Columns.Count - 1, 0, false);
				var click = new MouseEventArgs(MouseButtons.Left, 1, cell.X + cell.Width / 2, cell.Y + cell.Height / 2, 0);
				Call(grid, "OnMouseDown", click);
				Call(grid, "OnMouseUp", click);
				Assert.Equal((assigned, assigned), (Convert.ToInt32(app.C.GetCount("*", "process_step_programs", "program_no = 'P-T'")),
					Convert.ToInt32(grid.Rows[0].Cells[grid.Columns.Count - 1].Value)));
			}
		}
		finally
		{
			Delete(app.C, new[] { area }, station);
		}
	}

	[Fact]
	public void The_media_page_shows_the_photo_of_the_current_step()
	{
		using var app = new LoggedIn();
		var (area, station, module) = Station(app, false, "010 Einlegen", "020 Schrauben");
		try
		{
			// Only step 010 gets a media id, so the second step shows how the frame behaves
			// without one.
			app.C.DoSql($"UPDATE process_steps SET media_id = 77 WHERE process_id = {station} AND no = '010'");
			module.Open();
			Modal.Find<TreeGrid>(module, "DataGrid").FocusedNode = Node(module, station, StationNodeType.ntStation);
			Modal.Find<AcPageControl>(module, "ExtraPage").SelectedTab = Modal.Find<AcTabPage>(module, "MediaPage");
			var grid = Modal.Find<AcDBGrid>(module, "StepGrid");
			var media = Modal.Find<Module.MediaFrame>(module, "MediaFrame");
			grid.CurrentCell = grid.Rows[0].Cells[1];
			Assert.Equal(77, media.MediaId);
			grid.CurrentCell = grid.Rows[1].Cells[1];
			// Moving to a step without media resets the frame's id to 0 instead of keeping the
			// last photo.
			Assert.Equal(0, media.MediaId);
		}
		finally
		{
			Delete(app.C, new[] { area }, station);
		}
	}

	[Fact]
	public void A_revision_carried_over_from_another_station_keeps_its_stations_number_name_and_area_and_Freigeben_leaves_both_stations()
	{
		using var app = new LoggedIn();
		int area = Add(app.C, "process_nodes", ("parent_id", 0), ("name", "Halle"), ("type", 0));
		int source = Add(app.C, "processes", ("node_id", area), ("no", "ST-010"), ("revision", "1"), ("name", "Schrauben anziehen"), ("status", 1));
		int station = Add(app.C, "processes", ("node_id", area), ("no", "ST-020"), ("revision", "1"), ("name", "Lackieren"), ("status", 1));
		Add(app.C, "process_steps", ("process_id", source), ("no", "010"), ("name", "Schrauben"));
		int revision = 0;
		try
		{
			var module = app.Open<WorkModule>(ModuleId.miProcesses);
			Modal.Find<TreeGrid>(module, "DataGrid").FocusedNode = Node(module, station, StationNodeType.ntStation);
			using (new Modal(form =>
			       {
				       // In the dialog the source station is picked from its own tree, named
				       // ProcessGrid, which Node is told to search.
				       Modal.Find<TreeGrid>(form, "ProcessGrid").FocusedNode = Node(form, source, StationNodeType.ntStation, "ProcessGrid");
				       Modal.Click(form, "YesButton");
			       }, Modal.Yes))
				DataItem(module, Res.Command.CreateRevisionFrom).PerformClick();
			// The new revision is the only row with the edited station as its parent.
			revision = Convert.ToInt32(app.C.GetValue("id", "processes", "parent_id = " + station));
			DataRow row = app.C.OpenQuery("SELECT * FROM processes WHERE id = " + revision).Rows[0];
			// The revision keeps the number, name and area of the station it was created for, but
			// takes its steps from the source station.
			Assert.Equal(("ST-020", "Lackieren", area, "Schrauben"), (row["no"], row["name"], Convert.ToInt32(row["node_id"]),
				app.C.GetValue("name", "process_steps", "process_id = " + revision)));

			// Two confirmations are answered for the release.
			using (new Modal(Modal.Yes, Modal.Yes))
				DataItem(module, Res.Term.Release2).PerformClick();
			// After the release, the area must list exactly the source station and the new
			// revision as top-level released stations, ordered by number.
			Assert.Equal($"ST-010 {source}|ST-020 {revision}", string.Join("|", app.C.OpenQuery($"SELECT no, id FROM processes WHERE node_id = {area} AND parent_id = 0 AND status = 1 ORDER BY no")
				.Rows.Cast<DataRow>().Select(r => r["no"] + " " + r["id"])));
		}
		finally
		{
			Delete(app.C, new[] { area }, source, station, revision);
		}
	}

	[Fact]
	public void Duplizieren_and_Revision_erstellen_keep_Chemikalien()
	{
		using var app = new LoggedIn();
		int area = Add(app.C, "process_nodes", ("parent_id", 0), ("name", "Halle"), ("type", 0));
		int station = Add(app.C, "processes", ("node_id", area), ("no", "ST-030"), ("revision", "1"), ("name", "Reinigen"), ("status", 1), ("hazardous_chemicals", 255));
		try
		{
			var module = app.Open<WorkModule>(ModuleId.miProcesses);
			var tree = Modal.Find<TreeGrid>(module, "DataGrid");
			foreach (string item in new[] { Res.Term.Duplicate, Res.Term.CreateRevision })
			{
				// The station is focused again before each command, since the previous command may
				// have moved the focus to the new row.
				tree.FocusedNode = Node(module, station, StationNodeType.ntStation);
				using (new Modal(Modal.Yes))
					DataItem(module, item).PerformClick();
			}
			// Sorting by parent_id puts the duplicate (parent 0) before the revision (parent is
			// the station); both must keep hazardous_chemicals at 255.
			Assert.Equal("0 255|" + station + " 255", string.Join("|", app.C.OpenQuery($"SELECT parent_id, hazardous_chemicals FROM processes WHERE node_id = {area} AND id <> {station} ORDER BY parent_id")
				.Rows.Cast<DataRow>().Select(r => r["parent_id"] + " " + r["hazardous_chemicals"])));
		}
		finally
		{
			Delete(app.C, new[] { area }, station);
		}
	}
}
