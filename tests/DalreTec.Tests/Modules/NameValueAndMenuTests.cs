/*
 * OpenModule mirrors how MainFrm opens a module: set the connector, show it, let show-time setup
 * run, load the list with Open, then pump messages again. One test checks that without a focused
 * release the context menu enables only items that need no record. The other checks that
 * name-value combos display a name for a stored number and write the number back after an edit.
 */
using DalreTec.Base;
using DalreTec.Releases;
using DalreTec.Works;
using Zentevik.Connector;
using Zentevik.Controls;
using static DalreTec.Base.Res;

namespace DalreTec.Tests;

[Collection("WinForms")]
public class NameValueAndMenuTests
{
	/// <summary>Ein Modul, wie MainFrm es öffnet: Verbindung, sichtbar, Open lädt die Liste.</summary>
	public static T OpenModule<T>(Connector c) where T : BaseModule, new()
	{
		var module = new T { Connector = c };
		module.Show();
		Application.DoEvents();
		module.Open();
		Application.DoEvents();
		return module;
	}

	[Fact]
	public void Without_a_selected_release_the_data_menu_disables_every_item_that_works_on_one()
	{
		using var c = TestDb.Open();
		using var module = OpenModule<ReleaseModule>(c);
		// With no focused node, items that act on a release should be disabled; the menu is shown
		// first so its state is read as a user sees it.
		module.NiceGrid.FocusedNode = null;
		ContextMenuStrip menu = module.NiceGrid.ContextMenuStrip!;
		menu.Show(module, Point.Empty);
		string[] enabled = menu.Items.Cast<ToolStripItem>().Where(i => i is not ToolStripSeparator && i.Enabled).Select(i => i.Text).ToArray();
		menu.Close();

		Assert.Equal(new[] { Term.Create, Command.ImportItems, Term.ClearSelection, Term.CopyTable }, enabled);
	}

	[Fact]
	public void Name_value_boxes_list_names_and_show_a_saved_number_by_its_name()
	{
		using var c = TestDb.Open();
		using (var works = OpenModule<WorkModule>(c))
		{
			var type = Modal.Find<AcDBComboBox>(works, "TypeBox");
			type.ItemIndex = 1;
			// For item 1, Text holds the name and ComboText holds the stored number as text.
			Assert.Equal(("Sonderanweisung", "2"), (type.Text, type.ComboText));
		}

		c.DoInsert("releases", new[] { "status", "relation", "category_id", "date", "description" }, new object[] { 0, 1, 1, DateTime.Today, "Kategorie-Test" });
		// MAX(id) picks the newest row with this description if older test rows are left over.
		uint id = Convert.ToUInt32(c.GetValue("MAX(id)", "releases", "description = 'Kategorie-Test'"));
		try
		{
			using var releases = OpenModule<ReleaseModule>(c);
			TreeGridNode node = releases.NiceGrid.GetFirst()!;
			// GetNext walks the whole tree, not only top-level siblings.
			while (((ReleaseData)node.GetData()!).Id != id)
				node = releases.NiceGrid.GetNext(node)!;
			releases.NiceGrid.FocusedNode = node;
			var category = Modal.Find<AcDBComboBox>(releases, "CategoryBox");
			Assert.Equal("Requalifizierung", category.Text);

			// Bearbeiten, Bemusterung wählen, Speichern: die Bindung schreibt die Nummer und zeigt sie wieder an
			releases.Editing = true;
			category.ItemIndex = 0;
			releases.Editing = false;
			Assert.Equal(("Bemusterung", 0), (category.Text, Convert.ToInt32(c.GetValue("category_id", "releases", "id = " + id))));
		}
		finally
		{
			c.DoSql("DELETE FROM releases WHERE description = 'Kategorie-Test'");
		}
	}
}
