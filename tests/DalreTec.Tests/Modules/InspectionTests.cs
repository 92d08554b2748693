/*
 * The first test seeds a company, part, issue, inspection and one detail row under a random key,
 * then opens InspectionDialog as MainFrm does. Through the detail grid's Create menu it records
 * results twice in the reused detail dialog. It checks that both rows are saved for the focused
 * issue. The second test opens the inspections and logbook tiles from the dashboard twice each,
 * expecting a fresh visible owned window after every close.
 */
using DalreTec.Base;
using DalreTec.Inspections;
using Zentevik.Connector;
using Zentevik.Controls;

namespace DalreTec.Tests;

[Collection("WinForms")]
public class InspectionTests
{
	[Fact]
	public void Results_are_recorded_for_the_inspection_focused_when_the_list_opens_one_after_another()
	{
		using var c = TestDb.Open();
		// One random key ties all seeded rows together, so the finally block deletes exactly them,
		// children before parents.
		string key = Guid.NewGuid().ToString("N").Substring(0, 8), company = "S" + key, issue = "I" + key, part = "P" + key;
		string admin = RightsTests.AddUser(c, ("admin_level", AdminLevel.Administrator));
		c.DoInsert("companies", new[] { "no", "name" }, new object[] { company, "Lieferant" });
		c.DoInsert("parts", new[] { "no", "name", "status" }, new object[] { part, "Halter", 1 });
		c.DoInsert("part_companies", new[] { "part_no", "company_no" }, new object[] { part, company });
		c.DoInsert("issues", new[] { "no", "company_no", "status", "title" }, new object[] { issue, company, 1, "Risse" });
		c.DoInsert("inspections", new[] { "issue_no", "status", "size" }, new object[] { issue, 1, 10 });
		c.DoInsert("inspection_details", new[] { "issue_no", "part_no", "checked" }, new object[] { issue, part, 5 });
		string where = "issue_no = " + Connector.VarToSql(issue);
		try
		{
			// wie MainFrm das Fenster öffnet
			c.UserName = admin;
			using var window = new InspectionDialog { SettingsFile = new SettingsFile(""), Connector = c };
			window.Show();
			// DoEvents lets the show-time loading run, so an inspection is focused and its detail
			// grid is filled before the asserts.
			Application.DoEvents();
			var details = Modal.Find<AcDBGrid>(window, "DetailGrid");
			Assert.Equal((issue, 1), (((InspectionData)window.NiceViewGrid.FocusedNode!.Data!).IssueNo, details.Rows.Count));

			bool savableAtOpen = true;
			// record builds one handler per shift; savableAtOpen stays true only if Yes was
			// enabled at both opens, and the test expects false.
			Action<Form> record(string shift) => form =>
			{
				savableAtOpen &= Modal.Find<AcButton>(form, "YesButton").Enabled;
				var parts = Modal.Find<AcComboBox>(form, "PartNo");
				parts.ItemIndex = parts.Items.IndexOf(part);
				Modal.Find<AcComboBox>(form, "ShiftNo").Text = shift;
				Modal.Find<AcEdit>(form, "QuantityChecked").Text = "3";
				Modal.Click(form, "YesButton");
			};
			var seen = new List<string>();
			// zweimal nacheinander im selben Fenster (der Dialog wird wiederverwendet)
			foreach (string shift in new[] { "A", "B" })
				using (var modal = new Modal(record(shift)))
				{
					// Each Modal is disposed after one Create, so each pass answers exactly one
					// detail dialog.
					ModuleUse.Menu(details, Res.Term.Create);
					seen.AddRange(modal.Seen);
				}
			Assert.Equal(new[] { nameof(InspectionDetailDialog), nameof(InspectionDetailDialog) }, seen);
			Assert.False(savableAtOpen);
			// One seeded detail row plus the two recorded gives 3.
			Assert.Equal(3, details.Rows.Count);
			Assert.Equal(2, Convert.ToInt32(c.GetCount("*", "inspection_details", where + " AND checked = 3 AND shift IN ('A', 'B')")));
		}
		finally
		{
			c.DoSql("DELETE FROM inspection_details WHERE " + where);
			c.DoSql("DELETE FROM inspections WHERE " + where);
			c.DoSql("DELETE FROM issues WHERE no = " + Connector.VarToSql(issue));
			c.DoSql("DELETE FROM part_companies WHERE part_no = " + Connector.VarToSql(part));
			c.DoSql("DELETE FROM parts WHERE no = " + Connector.VarToSql(part));
			c.DoSql("DELETE FROM companies WHERE no = " + Connector.VarToSql(company));
			RightsTests.DeleteUsers(c, admin);
		}
	}

	[Fact]
	public void The_dashboard_opens_the_inspections_and_the_logbook_again_after_they_were_closed()
	{
		using var app = new LoggedIn();
		Modal.Click(app.Window, "HomeButton");
		foreach (string tile in new[] { "ShowInspectionsButton", "OpenLogbookButton" })
			for (int i = 0; i < 2; i++)
			{
				Modal.Click(app.Window, tile);
				Application.DoEvents();
				// Single needs exactly one visible form owned by the main window, so a form left
				// open from a previous click fails the test.
				Form shown = Application.OpenForms.Cast<Form>().Single(f => f.Visible && f.Owner == app.Window);
				shown.Close();
				Application.DoEvents();
			}
	}
}
