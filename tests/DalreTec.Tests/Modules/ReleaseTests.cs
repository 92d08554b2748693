/*
 * UI tests of the release module on the test database. Each test creates its own rows, marked with
 * a random key or id, and deletes them in finally. Row and Click simulate mouse clicks on the
 * TreeGrid: they find the pixel rows of a node and invoke the protected OnMouseDown through
 * reflection, so the x position decides whether a click hits the expand button, the check box or
 * the text. The tests cover adding releases to a branch and detaching them, picking a replaced
 * part through nested dialogs, choosing a media picture, and saving a release whose date is empty.
 */
using System.Reflection;
using DalreTec.Base;
using DalreTec.Releases;
using Zentevik.Connector;
using Zentevik.Controls;

namespace DalreTec.Tests;

[Collection("WinForms")]
public class ReleaseTests
{
	/// <summary>
	/// Reflection handle to the grid's protected OnMouseDown, so a click runs the grid's own hit
	/// testing without a real mouse message.
	/// </summary>
	private static readonly MethodInfo MouseDown = typeof(TreeGrid).GetMethod("OnMouseDown", BindingFlags.NonPublic | BindingFlags.Instance)!;

	/// <summary>Die Zeilen (oben, unten) des Knotens im Gitter.</summary>
	private static (int, int) Row(TreeGrid grid, TreeGridNode node)
	{
		// Scans down from just below the header, one pixel at a time at x = 1, until the node is
		// hit. If the node is not visible, top stops at the client height.
		int top = grid.HeaderVisibleHeight();
		while (grid.GetNodeAt(1, top) != node && top < grid.ClientSize.Height) top++;
		// Extends down while the next pixel row still belongs to the node, which gives the
		// inclusive last row. For example, a node drawn from y = 20 to y = 37 returns (20, 37).
		int bottom = top;
		while (grid.GetNodeAt(1, bottom + 1) == node) bottom++;
		return (top, bottom);
	}

	/// <summary>Linksklick bei x in die Zeile des Knotens.</summary>
	private static void Click(TreeGrid grid, TreeGridNode node, int x)
	{
		// Clicks 5 pixels below the node's top row. DoEvents then lets any message posted by the
		// click run before the test continues.
		MouseDown.Invoke(grid, new object[] { new MouseEventArgs(MouseButtons.Left, 1, x, Row(grid, node).Item1 + 5, 0) });
		Application.DoEvents();
	}

	[Fact]
	public void Ticked_releases_are_added_to_the_focused_branch_and_detached_from_it_in_the_tree_opened_by_its_button()
	{
		using var c = TestDb.Open();
		string admin = RightsTests.AddUser(c, ("admin_level", AdminLevel.Administrator));
		string key = Guid.NewGuid().ToString("N").Substring(0, 8);
		var ids = new List<uint>();
		foreach (string name in new[] { "A", "B", "C" })
		{
			// Each release is inserted on its own so that its auto-increment id can be read right
			// after the insert.
			c.DoInsert("releases", new[] { "description" }, new object[] { name + key });
			ids.Add((uint)c.GetLastAutoIncValue());
		}
		// The single-character wildcard matches the one-letter prefix, so the cleanup deletes A, B
		// and C of this run and nothing else.
		string where = "description LIKE " + Connector.VarToSql("_" + key);
		// Reads the stored parent_id of release i, so the asserts check the database rather than
		// the grid.
		uint Parent(int i) => Convert.ToUInt32(c.GetValue("parent_id", "releases", "id = " + ids[i]));
		try
		{
			using var module = ModuleUse.Open<ReleaseModule>(c, admin);
			Modal.Find<AcCheckBox>(module, "TreeModeBox").Checked = true;
			TreeGrid grid = module.NiceGrid;
			TreeGridNode Node(int i)
			{
				for (TreeGridNode? node = grid.GetFirst(); node != null; node = grid.GetNext(node))
					if (((ReleaseData)node.Data!).Id == ids[i]) return node;
				// Node throws if the release is not among the grid's nodes.
				throw new InvalidOperationException();
			}

			// A im Fokus, B und C über ihr Häkchen (vor dem Text) angehakt
			Click(grid, Node(0), 300);
			Click(grid, Node(1), 8);
			Click(grid, Node(2), 8);
			ModuleUse.Menu(grid, Res.Term.AddToBranch);
			// Both ticked releases now have A as parent. A itself was only focused, not ticked.
			Assert.Equal((ids[0], ids[0]), (Parent(1), Parent(2)));

			// der Zweig ist zu; sein Knopf (+) ist zu sehen und öffnet ihn
			var (top, bottom) = Row(grid, Node(0));
			using (var picture = new Bitmap(grid.Width, grid.Height))
			{
				grid.DrawToBitmap(picture, new Rectangle(Point.Empty, picture.Size));
				// Samples x = 8, two pixels above the middle of the row; a dark pixel there counts
				// as the drawn (+) button. For a row from 20 to 37 this is y = 20 + 18 / 2 - 2 =
				// 27.
				Assert.True(picture.GetPixel(8, top + (bottom - top + 1) / 2 - 2).GetBrightness() < 0.5);
			}
			Assert.False(grid.GetExpanded(Node(0)));
			// The same x = 8 that ticked B and C now hits the expand button on A's row.
			Click(grid, Node(0), 8);
			Assert.True(grid.GetExpanded(Node(0)));

			// B (eine Ebene tiefer) angehakt und vom Zweig gelöst
			Click(grid, Node(1), 40);
			ModuleUse.Menu(grid, Res.Term.DetachFromBranch);
			// Detaching writes parent_id 0 for B, while C keeps A as parent.
			Assert.Equal((0u, ids[0]), (Parent(1), Parent(2)));
		}
		finally
		{
			c.DoSql("DELETE FROM releases WHERE " + where);
			RightsTests.DeleteUsers(c, admin);
		}
	}

	[Fact]
	public void The_item_editor_takes_the_replaced_part_from_the_part_list()
	{
		using var c = TestDb.Open();
		string admin = RightsTests.AddUser(c, ("admin_level", AdminLevel.Administrator));
		// part is the release's own part; old is a separate part, and the editor must pick old as
		// the replaced part. Both names carry the random key.
		string key = Guid.NewGuid().ToString("N").Substring(0, 8), part = "N" + key, old = "O" + key;
		c.DoInsert("releases", new[] { "description" }, new object[] { "R" + key });
		uint id = (uint)c.GetLastAutoIncValue();
		c.DoInsert("release_parts", new[] { "release_id", "part_no", "revision" }, new object[] { id, part, "A" });
		c.DoInsert("parts", new[] { "no", "name" }, new object[] { old, "Vorgänger" });
		try
		{
			using var module = ModuleUse.Open<ReleaseModule>(c, admin);
			// Walks the top-level nodes only (NextSibling) and focuses the row of the new release.
			for (TreeGridNode? node = module.NiceGrid.GetFirst(); node != null; node = node.NextSibling)
				if (((ReleaseData)node.Data!).Id == id)
					module.NiceGrid.FocusedNode = node;
			var seen = new List<string>();
			// The three callbacks answer the dialogs in the order they open. First the part editor
			// opens the part list via SelectOldPartButton. Then the list focuses the row whose no
			// equals old and confirms. Finally the editor, now shown again, records its
			// OldPartNoBox and saves.
			using var modal = new Modal(
				editor => Modal.Click(editor, "SelectOldPartButton"),
				list =>
				{
					var parts = Modal.Find<TreeGrid>(list, "DataGrid");
					for (TreeGridNode? node = parts.GetFirst(); node != null; node = node.NextSibling)
						if ((string)((System.Data.DataRow)node.Data!)["no"] == old)
							parts.FocusedNode = node;
					Modal.Click(list, "YesButton");
				},
				editor =>
				{
					seen.Add(Modal.Find<AcEdit>(editor, "OldPartNoBox").Text);
					Modal.Click(editor, "YesButton");
				});
			ModuleUse.Menu(Modal.Find<AcDBGrid>(module, "ArticleGrid"), Res.Command.Edit3);
			Assert.Equal(new[] { nameof(ReleasePartEditor), nameof(SelectPartDialog), nameof(ReleasePartEditor) }, modal.Seen);
			Assert.Equal(new[] { old }, seen);
			// Checks the stored old_part_no as well as the box, so the save path is covered too.
			Assert.Equal(old, c.GetValue("old_part_no", "release_parts", "release_id = " + id));
		}
		finally
		{
			c.DoSql("DELETE FROM release_parts WHERE release_id = " + id);
			c.DoSql("DELETE FROM releases WHERE id = " + id);
			c.DoSql("DELETE FROM parts WHERE no = " + Connector.VarToSql(old));
			RightsTests.DeleteUsers(c, admin);
		}
	}

	[Fact]
	public void A_picture_chosen_on_the_media_page_stays_with_the_release()
	{
		using var c = TestDb.Open();
		string admin = RightsTests.AddUser(c, ("admin_level", AdminLevel.Administrator));
		c.DoInsert("releases", new[] { "description" }, new object[] { "Bild" });
		uint id = (uint)c.GetLastAutoIncValue();
		// The media row is tied to the release by parent_id and by the releases module id as
		// parent_type.
		c.DoInsert("media", new[] { "parent_id", "parent_type", "file_name", "date", "user_name" }, new object[] { id.ToString(), (int)ModuleId.miReleases, "teil.jpg", DateTime.Now, admin });
		uint media = (uint)c.GetLastAutoIncValue();
		try
		{
			using var module = ModuleUse.Open<ReleaseModule>(c, admin);
			for (TreeGridNode? node = module.NiceGrid.GetFirst(); node != null; node = node.NextSibling)
				if (((ReleaseData)node.Data!).Id == id)
					module.NiceGrid.FocusedNode = node;
			// Doppelklick aufs Bild der Medienseite öffnet den Medieneditor; sein Bild wird verwendet
			using var modal = new Modal(editor => Modal.Click(editor, "YesButton"));
			// Invokes the picture box's protected OnDoubleClick directly, because no real mouse
			// input is used.
			typeof(Control).GetMethod("OnDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance)!
				.Invoke(Modal.Find<AcPictureBox>(module, "PaintBox"), new object[] { EventArgs.Empty });
			Assert.Equal(new[] { "MediaEditor" }, modal.Seen);
			// After the editor is confirmed, the release's media_id points at the media row.
			Assert.Equal(media, Convert.ToUInt32(c.GetValue("media_id", "releases", "id = " + id)));
		}
		finally
		{
			c.DoSql("DELETE FROM media WHERE id = " + media);
			c.DoSql("DELETE FROM releases WHERE id = " + id);
			RightsTests.DeleteUsers(c, admin);
		}
	}

	[Fact]
	public void A_release_without_a_date_keeps_none_when_another_field_is_saved()
	{
		using var app = new LoggedIn();
		// Inserted without a date, so the date column starts as NULL.
		app.C.DoInsert("releases", new[] { "description" }, new object[] { "Ohne Datum" });
		uint id = (uint)app.C.GetLastAutoIncValue();
		try
		{
			var module = app.Open<ReleaseModule>(ModuleId.miReleases);
			ReleaseData? data = null;
			for (TreeGridNode? node = module.NiceGrid.GetFirst(); node != null; node = node.NextSibling)
				if (((ReleaseData)node.Data!).Id == id)
					(module.NiceGrid.FocusedNode, data) = (node, (ReleaseData)node.Data!);
			// The first click on EditButton starts editing and the second one saves; the
			// description is changed in between.
			Modal.Find<AcButton>(module, "EditButton").PerformClick();
			Modal.Find<AcDBMemo>(module, "DescriptionBox").Text = "Geändert";
			Modal.Find<AcButton>(module, "EditButton").PerformClick();

			Assert.Equal("Geändert", app.C.GetValue("description", "releases", "id = " + id));
			// Saving another field leaves the date NULL, and the loaded data keeps
			// DateTime.MinValue as its no-date value.
			Assert.Null(app.C.GetValue("date", "releases", "id = " + id));
			Assert.Equal(DateTime.MinValue, data!.TargetDate);
			// wie nach "Lieferant ändern ...": die Zeile liest das Datum neu
			module.UpdateItem();
			// Reloading the row must map NULL back to MinValue again.
			Assert.Equal(DateTime.MinValue, data.TargetDate);
		}
		finally
		{
			app.C.DoSql("DELETE FROM releases WHERE id = " + id);
		}
	}
}
