/*
 * Tests the report dialog and report mailing against a connection opened with TestDb. The first
 * test walks from ReportDialog to CreateReportDialog and back through one Modal whose three
 * handlers take the dialogs in order, then checks the stored template and runs it. The second
 * inserts a report row with a password and mail fields, stores the template blob and sends it.
 * Both delete their report row in finally.
 */
using DalreTec.Base;
using DalreTec.Reports;
using UglyToad.PdfPig;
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
		// The module combo box is set by position in ModuleDataList.Items, so its item order must
		// match that list.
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
			// The stored name is the typed name with .json appended, and the issues module becomes
			// its owner.
			Assert.Equal((name + ".json", (int)ModuleId.miIssues, ReportFormat.FastReport), (created!.Name, created.OwnerType, created.Format));
			// The stored blob must equal the FRX source file byte for byte.
			Assert.Equal(File.ReadAllBytes(ReportTemplateTests.DataFile("Sample.fr3")), ReportBlob.Load(c, created.Id));
			var report = new DalretecReport(c, created.Id);
			Assert.True(report.Run(), report.LastError);
			Assert.Equal("Reklamationsliste", report.Document.Parameters(0).Value);
		}
		finally
		{
			c.DoSql("DELETE FROM reports WHERE name = " + Connector.VarToSql(name + ".json"));
		}
	}

	[Fact]
	public void Senden_mails_the_report_as_a_PDF_protected_by_its_send_password()
	{
		// Der Mail-Entwurf geht an xdg-open; "true" als Browser nimmt ihn an, ohne etwas zu öffnen
		Environment.SetEnvironmentVariable("BROWSER", "true");
		using var c = TestDb.Open();
		string name = "Versand " + Guid.NewGuid().ToString("N").Substring(0, 8);
		c.DoInsert("reports", new[] { "name", "module_id", "password", "mail_list", "mail_subject" },
			new object[] { name + ".fr3", (int)ModuleId.miIssues, "Geheim-4711", "qs@example.com", "Reklamation %no" });
		try
		{
			uint id = Convert.ToUInt32(c.GetValue("id", "reports", "name = " + Connector.VarToSql(name + ".fr3")));
			Assert.True(ReportBlob.Save(c, id, File.ReadAllBytes(ReportTemplateTests.DataFile("Sample.fr3"))));
			var report = new DalretecReport(c, id);
			// wie ReportDialog: mit Passwortschutz, die Mail wird vor dem Senden gezeigt
			Assert.True(report.Send("", true, true), report.LastError);
			// Send leaves the attachment in the temp folder, named after the report with .pdf.
			byte[] attachment = File.ReadAllBytes(Path.Combine(Path.GetTempPath(), name + ".pdf"));
			// Without the password the first page cannot be read.
			Assert.ThrowsAny<Exception>(() => PdfDocument.Open(attachment).GetPage(1));
			using var pdf = PdfDocument.Open(attachment, new ParsingOptions { Password = "Geheim-4711" });
			Assert.Contains("Reklamationsliste", pdf.GetPage(1).Text);
		}
		finally
		{
			c.DoSql("DELETE FROM reports WHERE name = " + Connector.VarToSql(name + ".fr3"));
			Environment.SetEnvironmentVariable("BROWSER", null);
		}
	}
}
