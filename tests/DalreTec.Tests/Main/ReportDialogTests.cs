/*
 * Drives ReportDialog through a queue of Modal handlers, one per dialog shown. The first clicks
 * the first context-menu entry of the report grid. The second fills the create dialog with a name,
 * the issues module and an .fr3 path, then confirms. The third reads the new ReportFrame's data
 * and cancels. The test then checks the stored name, owner, format and blob bytes, runs the
 * report, and deletes the row in finally.
 */
using DalreTec.Base;
using DalreTec.Reports;
using Zentevik.Connector;
using Zentevik.Controls;

namespace DalreTec.Tests;

[Collection("WinForms")]
public class ReportDialogTests
{
	[Fact]
	public void A_template_made_from_an_FRX_file_through_CreateReportDialog_is_kept_under_its_module_and_runs()
	{
		using var c = TestDb.Open();
		// The combo index is the position of the issues module in ModuleDataList.Items, so it
		// follows that list's order rather than the enum value.
		int issues = Array.FindIndex(ModuleDataList.Items, m => m.Id == ModuleId.miIssues);
		string name = "FRX " + Guid.NewGuid().ToString("N").Substring(0, 8);
		ReportItem? created = null;
		using var dialog = new ReportDialog { Connector = c };
		using var modal = new Modal(
			// Berichte: Kontextmenü Neu
			form => Modal.Find<TreeGrid>(form, "ReportGrid").ContextMenuStrip!.Items[0].PerformClick(),
			form =>
			{
				Modal.Find<AcEdit>(form, "ReportNameBox").Text = name;
				Modal.Find<AcComboBox>(form, "ModuleBox").ItemIndex = issues;
				Modal.Find<AcEdit>(form, "PathBox").Text = ReportTemplateTests.DataFile("Sample.fr3");
				Modal.Click(form, "YesButton");
			},
			form =>
			{
				created = Modal.Find<ReportFrame>(form, "ReportFrame").Data;
				Modal.Click(form, "CancelButton");
			});
		dialog.Execute((int)ModuleId.miIssues, "", "", "admin");
		try
		{
			Assert.Equal(new[] { nameof(ReportDialog), nameof(CreateReportDialog), nameof(ReportDialog) }, modal.Seen);
			Assert.Equal((name + ".json", (int)ModuleId.miIssues, ReportFormat.FastReport), (created!.Name, created.OwnerType, created.Format));
			Assert.Equal(File.ReadAllBytes(ReportTemplateTests.DataFile("Sample.fr3")), ReportBlob.Load(c, created.Id));
			var report = new DalretecReport(c, created.Id);
			Assert.True(report.Run(), report.LastError);
			Assert.Equal("Reklamationsliste", report.Document.Parameters(0).Value);
		}
		finally
		{
			// The row is deleted by name + ".json", the name the template is stored under, so it
			// goes even when an assertion fails.
			c.DoSql("DELETE FROM reports WHERE name = " + Connector.VarToSql(name + ".json"));
		}
	}
}
