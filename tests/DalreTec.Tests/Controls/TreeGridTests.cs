/*
 * Tests TreeGrid, whose cells take their values from each node's data through the OnGetValue
 * callback. The Grid subclass adds two columns, the callback and helpers that reach protected
 * handlers. Rows() reads the displayed rows by probing pixels below the header, while Names()
 * walks every node. The tests cover building, sorting, filtering, check boxes, focus and
 * selection, moving and deleting nodes, and the ReportInspector's value editors.
 */
using Zentevik.Controls;
using Zentevik.Report;

namespace DalreTec.Tests;

[Collection("WinForms")]
public class TreeGridTests
{
	private sealed class Item { public string Name = ""; public int Qty; }

	/// <summary>Ein Gitter wie in den Modulen: Spalten, Werte aus den Knotendaten über OnGetValue.</summary>
	private sealed class Grid : TreeGrid
	{
		public Grid()
		{
			AddColumn("Name", 120);
			AddColumn("Menge", 60, DX_DisplayFormat.dfInteger);
			// Column 0 shows the item's name and every other column its quantity.
			OnGetValue = (TreeGrid s, int col, object? data, ref object? v) => v = col == 0 ? ((Item)data!).Name : ((Item)data!).Qty;
		}

		public TreeGridNode Add(TreeGridNode? parent, string name, int qty = 0) => AddChild(parent, new Item { Name = name, Qty = qty });
		public void Key(Keys key) => OnKeyDown(new KeyEventArgs(key));
		public void ClickAt(int x, int y)
		{
			var e = new MouseEventArgs(MouseButtons.Left, 1, x, y, 0);
			OnMouseDown(e);
			OnMouseUp(e);
		}

		/// <summary>Alle Knoten in Baumreihenfolge.</summary>
		public string[] Names()
		{
			var names = new List<string>();
			// GetFirst/GetNext reach collapsed children too, so Names lists the whole tree.
			for (var node = GetFirst(); node != null; node = GetNext(node)) names.Add(((Item)node.Data).Name);
			return names.ToArray();
		}

		/// <summary>Die angezeigten Zeilen, von oben nach unten abgetastet.</summary>
		public string[] Rows()
		{
			var rows = new List<string>();
			TreeGridNode? last = null;
			// Probes every pixel row at x = 5 from the bottom of the header; consecutive pixels of
			// one node count as one row.
			for (int y = HeaderVisibleHeight(); y < ClientSize.Height; y++)
			{
				var node = GetNodeAt(5, y);
				// Stops at the first pixel row with no node.
				if (node == null) break;
				if (node != last) rows.Add(((Item)node.Data).Name);
				last = node;
			}
			return rows.ToArray();
		}

		public int YOf(TreeGridNode node)
		{
			for (int y = HeaderVisibleHeight(); y < ClientSize.Height; y++)
				if (GetNodeAt(5, y) == node) return y + 2;
			return -1;
		}
	}

	[Fact]
	public void Tree_shows_node_data_through_OnGetValue_and_copies_it_to_the_clipboard()
	{
		var grid = new Grid();
		using var form = Ui.Host(grid);
		var a = grid.Add(null, "Alpha", 3);
		var a1 = grid.Add(a, "Alpha-1", 12);
		grid.Add(null, "Beta", 1500);

		Assert.Equal(3, grid.TotalCount);
		Assert.Null(a.Parent);
		Assert.Same(a, a1.Parent);
		Assert.Equal(1, grid.GetNodeLevel(a1));
		// New nodes start collapsed, so Alpha-1 shows only after FullExpand.
		Assert.Equal(new[] { "Alpha", "Beta" }, grid.Rows());
		grid.FullExpand();
		Assert.Equal(new[] { "Alpha", "Alpha-1", "Beta" }, grid.Rows());
		grid.Refresh();

		grid.CopyToClipboard(false);
		// The clipboard text is normalised to CRLF line ends. CopyToClipboard(false) copies the
		// header and every row, tab-separated.
		Assert.Equal("Name\tMenge\r\nAlpha\t3\r\nAlpha-1\t12\r\nBeta\t1500\r\n", Clipboard.GetText().Replace("\r\n", "\n").Replace("\n", "\r\n"));
		grid.FocusedNode = a1;
		// With no argument, only Alpha-1, the focused node, is copied.
		grid.CopyToClipboard();
		Assert.Equal("Name\tMenge\r\nAlpha-1\t12\r\n", Clipboard.GetText().Replace("\r\n", "\n").Replace("\n", "\r\n"));
	}

	[Fact]
	public void Sort_orders_every_level_new_nodes_included_and_a_header_click_toggles_the_direction()
	{
		var grid = new Grid { Options = TreeGridOptions.toHeader | TreeGridOptions.toSorting };
		using var form = Ui.Host(grid);
		var b = grid.Add(null, "B", 20);
		grid.Add(b, "b2", 9);
		grid.Add(b, "b1", 1);
		grid.Add(null, "A", 30);
		grid.Add(null, "C", 10);

		// Sorting by quantity orders roots C 10, B 20, A 30 and children b1 1, b2 9.
		grid.SortColumn = 1;
		Assert.Equal(new[] { "C", "B", "b1", "b2", "A" }, grid.Names());
		// D (15) lands between C and B straight away.
		grid.Add(null, "D", 15);
		Assert.Equal(new[] { "C", "D", "B", "b1", "b2", "A" }, grid.Names());

		// A point 20 pixels into the quantity header; y = 2 lies within the header.
		int qtyHeader = grid.ColumnLeft(1) + 20;
		// Clicking the sorted column flips the direction.
		grid.ClickAt(qtyHeader, 2);
		Assert.Equal(TreeSortDirection.sdDescending, grid.SortDirection);
		Assert.Equal(new[] { "A", "B", "b2", "b1", "D", "C" }, grid.Names());
		grid.ClickAt(qtyHeader, 2);
		Assert.Equal(TreeSortDirection.sdAscending, grid.SortDirection);
		Assert.Equal(new[] { "C", "D", "B", "b1", "b2", "A" }, grid.Names());

		// Clicking another column sorts by it ascending, here by name.
		grid.ClickAt(grid.ColumnLeft(0) + 20, 2);
		Assert.Equal(0, grid.SortColumn);
		Assert.Equal(new[] { "A", "B", "b1", "b2", "C", "D" }, grid.Names());

		// In BeginUpdate/EndUpdate wird angehängt und erst am Ende sortiert
		grid.BeginUpdate();
		// During an update, the node is appended unsorted; EndUpdate sorts, putting AA after A.
		grid.Add(null, "AA");
		Assert.Equal("AA", grid.Names()[^1]);
		grid.EndUpdate();
		Assert.Equal(new[] { "A", "AA", "B", "b1", "b2", "C", "D" }, grid.Names());
	}

	[Fact]
	public void Filter_hides_rows_that_do_not_match_and_keeps_the_parents_of_matches()
	{
		var grid = new Grid();
		using var form = Ui.Host(grid);
		var tools = grid.Add(null, "Tools");
		grid.Add(tools, "Hammer", 5);
		grid.Add(tools, "Saw", 7);
		grid.Add(null, "Paint", 70);
		grid.FullExpand();

		// Matching ignores case, and Tools stays as Saw's parent.
		grid.Filter = "SAW";
		Assert.Equal(new[] { "Tools", "Saw" }, grid.Rows());
		Assert.Same(tools, grid.GetFirstVisible());
		// "7" matches Saw's 7 and Paint's 70, so the filter searches the text of every column.
		grid.Filter = "7";
		Assert.Equal(new[] { "Tools", "Saw", "Paint" }, grid.Rows());
		// A matching parent does not bring in its non-matching children.
		grid.Filter = "tool";
		Assert.Equal(new[] { "Tools" }, grid.Rows());
		// Nodes added later are filtered at once: Toolbox shows and Brush does not.
		grid.Add(null, "Toolbox");
		grid.Add(null, "Brush");
		Assert.Equal(new[] { "Tools", "Toolbox" }, grid.Rows());

		grid.Filter = "";
		Assert.Equal(new[] { "Tools", "Hammer", "Saw", "Paint", "Toolbox", "Brush" }, grid.Rows());
	}

	[Fact]
	public void Space_toggles_checks_and_GetNextChecked_walks_them_in_tree_order()
	{
		var grid = new Grid { Options = TreeGridOptions.toHeader | TreeGridOptions.toCheckBox };
		using var form = Ui.Host(grid);
		var toggled = new List<TreeGridNode>();
		grid.OnChecked = (_, node) => toggled.Add(node);
		var a = grid.Add(null, "A");
		var a1 = grid.Add(a, "a1");
		var b = grid.Add(null, "B");
		var c = grid.Add(null, "C");

		// Each Space toggles the focused node's check and calls OnChecked once, in toggle order.
		foreach (var node in new[] { b, a1 })
		{
			grid.FocusedNode = node;
			grid.Key(Keys.Space);
		}
		Assert.Equal(new[] { b, a1 }, toggled);
		Assert.Equal(2, grid.CheckedCount);
		Assert.Same(a1, grid.GetFirstChecked());
		// Checked nodes come in tree order: a1 before B, although B was checked first.
		Assert.Same(a1, grid.GetNextChecked(null));
		Assert.Same(b, grid.GetNextChecked(a1));
		Assert.Null(grid.GetNextChecked(b));

		// With its check box removed, C does not toggle on Space; the second Space on B unchecks
		// it, leaving only a1.
		grid.SetCheckBox(c, false);
		grid.FocusedNode = c;
		grid.Key(Keys.Space);
		grid.FocusedNode = b;
		grid.Key(Keys.Space);
		Assert.Same(a1, grid.GetFirstChecked());
		Assert.Null(grid.GetNextChecked(a1));
		grid.ClearChecked();
		Assert.Equal(0, grid.CheckedCount);
	}

	[Fact]
	public void Focus_opens_the_parents_and_follows_keys_clicks_and_deletion_with_a_single_selection()
	{
		var grid = new Grid();
		using var form = Ui.Host(grid);
		var focus = new List<string?>();
		grid.OnFocusChanged = (_, node, _) => focus.Add((node?.Data as Item)?.Name);
		var a = grid.Add(null, "A");
		var a1 = grid.Add(a, "a1");
		var b = grid.Add(null, "B");

		// Focusing a1 expands its parent A.
		grid.FocusedNode = a1;
		Assert.True(grid.GetExpanded(a));
		Assert.Equal(new[] { "A", "a1", "B" }, grid.Rows());
		// Down moves focus to B, and the single selection follows it.
		grid.Key(Keys.Down);
		Assert.Same(b, grid.FocusedNode);
		Assert.True(b.States.HasFlag(TreeGridNodeStates.nsSelected));
		Assert.False(a1.States.HasFlag(TreeGridNodeStates.nsSelected));
		grid.Key(Keys.Up);
		// Up returns to a1; Left on a1, which has no children, moves to its parent A.
		grid.Key(Keys.Left);
		Assert.Same(a, grid.FocusedNode);
		// Left on the expanded A collapses it.
		grid.Key(Keys.Left);
		Assert.Equal(new[] { "A", "B" }, grid.Rows());
		grid.ClickAt(grid.ColumnLeft(1) + 5, grid.YOf(b));
		Assert.Same(b, grid.FocusedNode);

		// Without toMultiSelect, selecting A clears B's selection.
		grid.SetSelected(a, true);
		Assert.False(b.States.HasFlag(TreeGridNodeStates.nsSelected));
		grid.Options |= TreeGridOptions.toMultiSelect;
		grid.SetSelected(b, true);
		Assert.True(a.States.HasFlag(TreeGridNodeStates.nsSelected) && b.States.HasFlag(TreeGridNodeStates.nsSelected));
		grid.ClearSelection();
		Assert.False(a.States.HasFlag(TreeGridNodeStates.nsSelected) || b.States.HasFlag(TreeGridNodeStates.nsSelected));

		grid.DeleteNode(b);
		Assert.Null(grid.FocusedNode);
		// The focus log: a1 set, Down to B, Up to a1, Left to A, click on B, then null on
		// deletion; selection calls add nothing.
		Assert.Equal(new[] { "a1", "B", "a1", "A", "B", null }, focus);
	}

	[Fact]
	public void MoveTo_relinks_before_a_node_or_as_its_last_child_and_refuses_a_move_into_itself()
	{
		var grid = new Grid();
		using var form = Ui.Host(grid);
		var freed = new List<string>();
		grid.OnFreeNode = (_, node) => freed.Add(((Item)node.Data).Name);
		var a = grid.Add(null, "A");
		var a1 = grid.Add(a, "a1");
		var b = grid.Add(null, "B");
		var c = grid.Add(null, "C");

		// amBefore puts C before A at root level.
		grid.MoveTo(c, a, TreeGridAttachMode.amBefore);
		Assert.Equal(new[] { "C", "A", "a1", "B" }, grid.Names());
		grid.MoveTo(b, a, TreeGridAttachMode.amLastChild);
		Assert.Same(a, b.Parent);
		Assert.Same(b, a.LastChild);
		Assert.Equal(2, a.ChildCount);
		Assert.True(grid.HasAsParent(b, a));

		// Moving A into its own child B is refused, and A stays a root.
		grid.MoveTo(a, b, TreeGridAttachMode.amLastChild);
		Assert.Null(a.Parent);
		// Moving a1 before the root C makes it a root and leaves A with only B.
		grid.MoveTo(a1, c, TreeGridAttachMode.amBefore);
		Assert.Equal(new[] { "a1", "C", "A", "B" }, grid.Names());
		Assert.Null(a1.Parent);
		Assert.Equal(1, a.ChildCount);
		grid.FullExpand();
		Assert.Equal(new[] { "a1", "C", "A", "B" }, grid.Rows());

		grid.DeleteNode(a);
		// Deleting A frees its child B first, then A itself.
		Assert.Equal(new[] { "B", "A" }, freed);
		Assert.Equal(2, grid.TotalCount);
		Assert.Equal(new[] { "a1", "C" }, grid.Rows());
	}

	[Fact]
	public void Inspector_edits_values_through_OnSetValue_from_text_and_name_value_lists()
	{
		var grid = new ReportInspector();
		using var form = Ui.Host(grid);
		var values = new Dictionary<string, object?> { ["Breite"] = 120, ["Farbe"] = "1" };
		var set = new List<string>();
		// Column 0 shows the property name, and column 1 its value from the dictionary.
		grid.OnGetValue = (TreeGrid s, int col, object? data, ref object? v) => v = col == 0 ? data : values[(string)data!];
		// Breite is edited as an integer in a text box, and Farbe through a name=value list.
		grid.OnInspectNode = (TreeGrid s, int col, ref DX_DisplayFormat format, ref bool list) =>
		{
			format = (string)grid.FocusedNode!.Data == "Breite" ? DX_DisplayFormat.dfInteger : DX_DisplayFormat.dfText;
			list = (string)grid.FocusedNode.Data == "Farbe";
		};
		grid.OnGetComboItems = (_, _, combo) => { combo.Items.Add("Rot=1"); combo.Items.Add("Blau=2"); };
		grid.OnSetValue = (_, col, data, v) => { set.Add($"{data}={v} ({v?.GetType().Name})"); values[(string)data!] = v; };
		var width = grid.AddChild(null, "Breite");
		var color = grid.AddChild(null, "Farbe");

		// Column 0 cannot be edited.
		Assert.False(grid.EditNode(width, 0));
		Assert.True(grid.EditNode(width, 1));
		Assert.Equal("120", Ui.Child<TextBox>(grid).Text);
		Ui.Child<TextBox>(grid).Text = "abc";
		// "abc" is not an integer, so ending the edit calls no OnSetValue, yet the editor closes.
		grid.EndEditNode();
		Assert.False(grid.IsEditing());
		grid.EditNode(width, 1);
		Ui.Child<TextBox>(grid).Text = "99";
		// Cancel discards the typed 99.
		grid.CancelEditNode();
		Assert.Empty(set);
		grid.EditNode(width, 1);
		Ui.Child<TextBox>(grid).Text = "150";
		grid.EndEditNode();
		// The integer format hands the value on as Int32.
		Assert.Equal(new[] { "Breite=150 (Int32)" }, set);

		Assert.True(grid.EditNode(color, 1));
		var combo = Ui.Child<AcComboBox>(grid);
		// The list shows Rot, the name for the stored value "1".
		Assert.Equal("Rot", combo.Text);
		combo.ItemIndex = 1;
		grid.EndEditNode();
		// The list passes the chosen item's value "2" as a string.
		Assert.Equal("Farbe=2 (String)", set[^1]);
		Assert.False(grid.IsEditing());
	}
}
