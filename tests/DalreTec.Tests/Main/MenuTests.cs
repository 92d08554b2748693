/*
 * Opens the main window as a user with visitor rights in companies only and drives its menu by
 * sending Enter to the nodes of the tree grid. The test checks that a module without rights opens
 * no page, that the companies module opens on its second view, and how the record counts of the
 * views and the module node follow new rows. The inserted companies, the user and the remembered
 * logins are removed in finally.
 */
using System.Reflection;
using DalreTec.Base;
using DalreTec.Companies;
using DalreTec.Main;
using Zentevik.Connector;
using Zentevik.Controls;

namespace DalreTec.Tests;

[Collection("WinForms")]
public class MenuTests
{
	[Fact]
	public void A_module_opens_only_with_rights_and_the_menu_counts_its_records_per_view()
	{
		using var c = TestDb.Open();
		string user = RightsTests.AddUser(c, ("companies", (int)ModuleRights.mrVisitor));
		// The locked number is the active one plus "x", so both stay unique for this run and can
		// be deleted by number.
		string active = "M" + Guid.NewGuid().ToString("N").Substring(0, 10), locked = active + "x";
		// With these settings stored, MainFrm logs in as this user on its own, as the assertion
		// after Show confirms.
		StartTests.SaveSettings(user);
		try
		{
			using var window = new MainFrm();
			window.Show();
			Application.DoEvents();
			Assert.True(window.LoggedIn);
			MenuFrame menu = Modal.Find<MenuFrame>(window, "MenuFrame");
			AcPageControl pages = Modal.Find<AcPageControl>(window, "ModulePage");
			// Enter auf einem Menüknoten (wie ein Klick): MenuFrame meldet ihn über OnModuleChange an MainFrm.ModuleChange
			MethodInfo keyDown = typeof(TreeGrid).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance)!;
			void Open(TreeGridNode node)
			{
				menu.MenuGrid.FocusedNode = node;
				keyDown.Invoke(menu.MenuGrid, new object[] { new KeyEventArgs(Keys.Enter) });
			}
			// The first two top nodes of the menu are parts, then companies.
			TreeGridNode parts = menu.MenuGrid.GetFirst()!, companies = parts.NextSibling!;

			using (var modal = new Modal(Modal.Yes))
			{
				Open(parts);
				// Without rights in parts, only the access rights message appears, and no page or
				// module is opened.
				Assert.Equal(new[] { Res.Term.AccessRights + ": " + Res.Term.Item }, modal.Seen);
			}
			Assert.Equal((0, null), (pages.TabPages.Count, window.ActiveModule));

			Open(companies);
			CompanyModule module = Assert.IsType<CompanyModule>(window.ActiveModule);
			MenuGridData root = menu.GetMenuDataByNode(companies)!;
			// Companies opens as the only page; its root node records page 0 and the module, which
			// starts on its second view, index 1.
			Assert.Equal((1, 0, module, 1), (pages.TabPages.Count, root.PageIndex, root.Module, module.ViewIndex));

			MenuGridData all = menu.GetMenuDataByNode(companies.FirstChild)!, activeView = menu.GetMenuDataByNode(companies.FirstChild!.NextSibling)!;
			// The counts are kept as a baseline because the database may already hold other
			// companies.
			var before = (all.RecordCount, activeView.RecordCount, root.RecordCount);
			c.DoInsert("companies", new[] { "no", "status" }, new object[] { active, 1 });
			c.DoInsert("companies", new[] { "no", "status" }, new object[] { locked, 2 });
			menu.UpdateRecordCounts(module);
			// Both rows count in the first view (+2), only the status 1 row counts in the second
			// view (+1), and the root follows the module's current view, so it grows by 1 as well.
			Assert.Equal((before.Item1 + 2, before.Item2 + 1, before.Item3 + 1), (all.RecordCount, activeView.RecordCount, root.RecordCount));

			Open(companies.FirstChild!);
			menu.UpdateRecordCounts(module);
			// After opening the first child the module is on view 0, and the root count matches
			// that view's count.
			Assert.Equal((0, all.RecordCount), (module.ViewIndex, root.RecordCount));
			window.Close();
		}
		finally
		{
			c.DoSql($"DELETE FROM companies WHERE no IN ({Connector.VarToSql(active)}, {Connector.VarToSql(locked)})");
			RightsTests.DeleteUsers(c, user);
			new SettingsFile("").ClearUsers();
		}
	}
}
