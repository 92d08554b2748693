/*
 * Drives an ObjectFrame on a shown form from end to end. It adds a hyperlink attachment through
 * the frame's menu and dialog, then runs the Show command on that attachment and checks that the
 * address reaches the program named by the BROWSER variable. That program writes the addresses it
 * receives into opened/addresses.txt under the DALRETEC_NETWORK folder, and the test polls for
 * that file. A finally block removes the attachment rows, both variables and the folder, so
 * nothing carries over into other tests.
 */
using System.Diagnostics;
using DalreTec.Base;
using DalreTec.Module;
using Zentevik.Connector;
using Zentevik.Controls;

namespace DalreTec.Tests;

[Collection("WinForms")]
public class ObjectFrameTests
{
	[Fact]
	public void Anzeigen_of_a_hyperlink_hands_the_address_to_the_systems_program()
	{
		// Der Stand-in für den Browser, wie start.sh ihn setzt (README: Stand-ins): xdg-open gibt ihm die Adresse
		string network = Path.Combine(Path.GetTempPath(), "dalretec_" + Guid.NewGuid().ToString("N"));
		// Resolved against the build output folder and made absolute, so the value does not depend
		// on the current directory.
		Environment.SetEnvironmentVariable("BROWSER", Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../stubs/opened.sh")));
		Environment.SetEnvironmentVariable("DALRETEC_NETWORK", network);
		const string address = "https://plm.example/part/4711";
		// The random eight-character parent id is used twice: to load the frame and later to
		// delete only this test's attachments.
		string parent = Guid.NewGuid().ToString("N").Substring(0, 8);
		using var c = TestDb.Open();
		using var form = new Form();
		var frame = new ObjectFrame { Connector = c };
		form.Controls.Add(frame);
		form.Show();
		frame.LoadData((int)ModuleId.miIssues, parent);
		var grid = Modal.Find<TreeGrid>(frame, "ObjectGrid");
		// Modal answers the dialog that the next command opens: it fills in name and address and
		// confirms. Seen records the dialog's type name.
		using var modal = new Modal(dialog =>
		{
			Modal.Find<AcEdit>(dialog, "NameBox").Text = "PLM";
			Modal.Find<AcEdit>(dialog, "AddressBox").Text = address;
			Modal.Click(dialog, "YesButton");
		});
		try
		{
			ModuleUse.Menu(grid, Res.Command.AddHyperlink);
			grid.FocusedNode = grid.GetFirst();
			ModuleUse.Menu(grid, Res.Term.Show);
			string list = Path.Combine(network, "opened", "addresses.txt");
			// The address arrives outside this call, so the loop pumps messages and checks every
			// 50 ms for up to 10 s. If the file never appears, ReadAllLines below throws.
			for (var watch = Stopwatch.StartNew(); !File.Exists(list) && watch.Elapsed.TotalSeconds < 10; Thread.Sleep(50))
				Application.DoEvents();
			Assert.Equal(new[] { nameof(HyperlinkDialog) }, modal.Seen);
			Assert.Equal(new[] { address }, File.ReadAllLines(list));
		}
		finally
		{
			c.DoSql("DELETE FROM attachments WHERE parent_id = " + Connector.VarToSql(parent));
			Environment.SetEnvironmentVariable("BROWSER", null);
			Environment.SetEnvironmentVariable("DALRETEC_NETWORK", null);
			if (Directory.Exists(network)) Directory.Delete(network, true);
		}
	}
}
