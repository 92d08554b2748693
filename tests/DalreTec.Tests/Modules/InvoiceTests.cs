/*
 * Seeds issues a and b for one company and two invoices. Invoice 1 has two lines on a; invoice 2
 * has two lines on a and one on b. Opens the create dialog from the module's New menu and picks
 * the company through the company filter dialog. Reads the per-issue counts from the list,
 * expecting a = 2 and b = 1, the invoice counts rather than the line counts 4 and 1.
 */
using DalreTec.Base;
using DalreTec.Invoices;
using DalreTec.Module;
using Zentevik.Connector;
using Zentevik.Controls;

namespace DalreTec.Tests;

[Collection("WinForms")]
public class InvoiceTests
{
	[Fact]
	public void The_create_dialog_counts_the_invoices_of_an_issue_not_its_lines()
	{
		using var c = TestDb.Open();
		string key = Guid.NewGuid().ToString("N").Substring(0, 8), company = "V" + key, a = "A" + key, b = "B" + key;
		string admin = RightsTests.AddUser(c, ("admin_level", AdminLevel.Administrator));
		c.DoInsert("companies", new[] { "no", "name" }, new object[] { company, "Rechnungsempfänger" });
		foreach (string issue in new[] { a, b })
			c.DoInsert("issues", new[] { "no", "company_no", "date", "status", "title" }, new object[] { issue, company, DateTime.Today, 1, issue });
		// Rechnung 1: Arbeit und Gebühr zu a; Rechnung 2: Arbeit und Gebühr zu a, Arbeit zu b
		foreach (var (invoice, issue, category) in new[] { ("1", a, 10), ("1", a, 98), ("2", a, 10), ("2", a, 98), ("2", b, 10) })
		{
			// INSERT IGNORE lets the loop write each invoice header once, although the header
			// repeats for several lines.
			c.DoSql("INSERT IGNORE INTO invoices (no, company_no) VALUES (" + Connector.VarToSql(invoice + key) + ", " + Connector.VarToSql(company) + ")");
			c.DoInsert("invoice_details", new[] { "invoice_no", "reference_no", "category" }, new object[] { invoice + key, issue, category });
		}
		try
		{
			using var module = ModuleUse.Open<InvoiceModule>(c, admin);
			var counts = new Dictionary<string, int>();
			using var modal = new Modal(
				dialog => Modal.Click(dialog, "btVendorSelect"),
				filter =>
				{
					var results = Modal.Find<TreeGrid>(filter, "ResultsGrid");
					TreeGridNode node = results.GetFirst()!;
					// Steps through the results until the first value equals the company number;
					// the loop assumes the company is listed.
					while ((string)((FilterResult)node.Data!).Values[0]! != company)
						node = node.NextSibling!;
					// The node is both focused and selected before Yes.
					results.FocusedNode = node;
					results.SetSelected(node, true);
					Modal.Click(filter, "YesButton");
				},
				dialog =>
				{
					var list = Modal.Find<TreeGrid>(dialog, "ListView");
					for (TreeGridNode? node = list.GetFirst(); node != null; node = node.NextSibling)
						counts[((InvoiceDialogData)node.Data!).IssueNo] = ((InvoiceDialogData)node.Data!).InvoiceCount;
					Modal.Click(dialog, "CancelButton");
				});
			ModuleUse.Menu(module.NiceGrid, Res.Term.New);
			Assert.Equal(new[] { "InvoiceCreateDialog", "SelectCompanyDialog", "InvoiceCreateDialog" }, modal.Seen);
			Assert.Equal(new Dictionary<string, int> { [a] = 2, [b] = 1 }, counts);
		}
		finally
		{
			// Invoice lines go first, then invoices, issues and the company, the reverse of
			// insertion.
			c.DoSql("DELETE FROM invoice_details WHERE invoice_no IN (" + Connector.VarToSql("1" + key) + ", " + Connector.VarToSql("2" + key) + ")");
			c.DoSql("DELETE FROM invoices WHERE company_no = " + Connector.VarToSql(company));
			c.DoSql("DELETE FROM issues WHERE company_no = " + Connector.VarToSql(company));
			c.DoSql("DELETE FROM companies WHERE no = " + Connector.VarToSql(company));
			RightsTests.DeleteUsers(c, admin);
		}
	}
}
