/*
 * Round-trip and import tests for the report model. The first test builds a report in code, saves
 * it to a temporary file and loads it into a new Report. It then compares the two serialized texts
 * and checks single properties. The second test analyzes Sample.fr3 from the Data folder, checks
 * the import protocol, imports the plan, and then runs the imported report through
 * ReportEngine.Prepare on a memory table. The third test shows that broken FRX input throws
 * EFrxFile, and that each rejected LoadFromText throws EReportFile and leaves the report's
 * serialized form unchanged.
 */
using Zentevik.Report;

namespace DalreTec.Tests;

public class ReportTemplateTests
{
	/// <summary>
	/// Test files are read from the Data folder next to the test assembly, so they must be copied
	/// to the output directory.
	/// </summary>
	internal static string DataFile(string name) => Path.Combine(AppContext.BaseDirectory, "Data", name);

	[Fact]
	public void SaveToFile_and_LoadFromFile_keep_pages_bands_items_parameters_and_data()
	{
		// The code stub already holds the handler name that AddEventCode is expected to wire up
		// for the data band later on.
		var report = new Report { Code = "def Band2BeforePrint(sender):\n    pass" };
		var memory = report.AddMemory();
		memory.Fields = "Firma: Text, Menge: Zahl";
		// Rows hold one record per line with fields separated by semicolons; "2,5" is a decimal
		// with a comma.
		memory.Rows = "A;1\nB;2,5";
		var query = report.AddQuery();
		query.SQL = "SELECT * FROM lager WHERE firma = :Firma";   // legt den Parameter Firma an
		var input = report.AddInput();
		input.Kind = ParameterKind.pkDate;
		input.Value = "2026-03-04";
		// A new Report already has a page at index 0, so no page is added here.
		ReportPage page = report[0];
		page.PaperSize = PaperSize.psA5;
		page.Orientation = PaperOrientation.orLandscape;
		ReportBand header = page.AddBand(BandType.btHeader);
		header.Group = "[Firma]";
		// Passing the header as the second argument makes the data band follow it; the assertions
		// read the bands back at indices 0 and 1.
		ReportBand data = page.AddBand(BandType.btData, header);
		data.DataSet = memory;
		// The handler name comes from the band's name and the event, which gives Band2BeforePrint
		// for this second band.
		report.AddEventCode(data, ReportEvent.evBeforePrint);
		var text = (ReportText)data.AddItem(typeof(ReportText));
		text.Text = "[Menge]";
		text.FormatKind = ReportFormat.fmNumber;
		text.Format = "0.0";
		text.Frame = ReportSides.sdBottom;
		((ReportScancode)data.AddItem(typeof(ReportScancode))).Kind = CodeKind.ckQRCode;

		// The temp file is deleted right after loading, so all later checks run only against the
		// loaded copy.
		string file = Path.GetTempFileName();
		report.SaveToFile(file);
		var copy = new Report();
		copy.LoadFromFile(file);
		File.Delete(file);

		// Comparing the full serialized text catches any property the single assertions below do
		// not name.
		Assert.Equal(report.SaveToText(), copy.SaveToText());
		// The query parameter Firma comes before the explicitly added input, so parameter order
		// follows creation order.
		Assert.Equal(new[] { "Firma", "Input1" }, new[] { copy.Parameters(0).Name, copy.Parameters(1).Name });
		Assert.Equal(ParameterUse.puQuery, copy.Parameters(0).Use);
		var loadedInput = Assert.IsType<ReportInput>(copy.Parameters(1));
		Assert.Equal((ParameterKind.pkDate, "2026-03-04"), (loadedInput.Kind, loadedInput.Value));
		// A5 in landscape must report a paper width of 210 mm, the long side of the sheet.
		Assert.Equal((PaperSize.psA5, PaperOrientation.orLandscape, 210.0), (copy[0].PaperSize, copy[0].Orientation, copy[0].PaperWidth));
		Assert.Equal("[Firma]", copy[0][0].Group);
		ReportBand loadedData = copy[0][1];
		var loadedMemory = Assert.IsType<ReportMemory>(copy.Data.Find("Memory1"));
		Assert.Same(loadedMemory, loadedData.DataSet);
		// Line breaks in multi-line values may come back as CRLF after loading, so carriage
		// returns are stripped before comparing.
		Assert.Equal(("Firma: Text, Menge: Zahl", "A;1\nB;2,5"), (loadedMemory.Fields, loadedMemory.Rows.Replace("\r", "")));
		Assert.Equal(query.SQL, ((ReportQuery)copy.Data.Find("Query1")).SQL);
		Assert.Equal("Band2BeforePrint", loadedData.GetEvent(ReportEvent.evBeforePrint));
		Assert.Equal(report.Code, copy.Code.Replace("\r", ""));
		var loadedText = Assert.IsType<ReportText>(loadedData.Items(0));
		Assert.Equal(("[Menge]", ReportFormat.fmNumber, "0.0", ReportSides.sdBottom),
			(loadedText.Text, loadedText.FormatKind, loadedText.Format, loadedText.Frame));
		Assert.Equal(CodeKind.ckQRCode, Assert.IsType<ReportScancode>(loadedData.Items(1)).Kind);
	}

	[Fact]
	public void FrxImporter_imports_Sample_fr3_and_writes_its_protocol()
	{
		var importer = new FrxImporter();
		// Analyze only builds a plan; the report is not touched until Import is called with that
		// plan.
		FrxImportPlan plan = importer.Analyze(LoadFrx.FromFile(DataFile("Sample.fr3")));
		string protocol = plan.ToProtocol();
		// The protocol counts each source element once, sorted into fully taken over, partly taken
		// over, or without counterpart.
		Assert.Contains("20 Elemente: 17 übernommen, 3 teilweise, 0 ohne Gegenstück", protocol);
		Assert.Contains("[teilweise] GroupHeader1 (TfrxGroupHeader) -> Header mit Gruppe", protocol);
		Assert.Contains("verloren: KeepTogether", protocol);
		Assert.Contains("Ausdruck [TotalPages#]: Systemwert", protocol);

		var report = new Report();
		importer.Import(plan, report);
		ReportPage page = report[0];
		Assert.Equal(new[] { BandType.btReportHeader, BandType.btPageHeader, BandType.btHeader, BandType.btData, BandType.btPageFooter },
			Enumerable.Range(0, page.BandCount).Select(i => page[i].Type).ToArray());
		Assert.IsType<ReportShape>(page[0].Items(0));
		Assert.Equal("[Titel]", ((ReportText)page[0].Items(1)).Text);
		Assert.Equal(("Titel", "Reklamationsliste"), (report.Parameters(0).Name, report.Parameters(0).Value));
		Assert.Equal("[Issues.company_no]", page[2].Group);
		ReportBand data = page[3];
		var issues = Assert.IsType<ReportQuery>(data.DataSet);
		Assert.Equal("Issues", issues.Name);
		Assert.Equal("SELECT no, date, title, company_no, status FROM issues ORDER BY company_no, date",
			string.Join(" ", ReportUtils.Lines(issues.SQL)));
		var number = (ReportText)data.Items(0);
		var date = (ReportText)data.Items(1);
		Assert.Equal(("[Issues.no]", ReportAlign.alRight), (number.Text, number.Align));
		Assert.Equal(("[Issues.date]", ReportFormat.fmDate, "dd.MM.yyyy"), (date.Text, date.FormatKind, date.Format));
		var pageNumber = (ReportText)page[4].Items(0);
		Assert.Equal(("Seite <Page> von <Pages>", ReportSides.sdTop), (pageNumber.Text, pageNumber.Frame));
		Assert.Equal(ReportSides.sdBottom, ((ReportText)page[1].Items(0)).Frame);

		// Das PascalScript ist umgesetzt und am Ereignis des Datenbands angeschlossen
		Assert.Equal("MasterData1OnBeforePrint", data.GetEvent(ReportEvent.evBeforePrint));
		Assert.Equal(new[] { "def MasterData1OnBeforePrint(sender):", "    if Issues.status == 2:", "        MemoTitle.Color = \"red\"",
			"    else:", "        MemoTitle.Color = \"black\"" }, ReportUtils.Lines(report.Code));
		// An empty result from ReportCodeCheck.Find means the converted script raised no findings
		// against this report.
		Assert.Empty(ReportCodeCheck.Find(report, report.Code));

		// Der übernommene Bericht läuft, hier über eine Speichertabelle statt der Abfrage
		string json = report.SaveToText();
		// Everything from the data array onwards is cut off and replaced by one memory table named
		// Issues, so Prepare needs no database. This relies on "data" being the last key of the
		// saved JSON, because the appended text closes the object.
		report.LoadFromText(json.Substring(0, json.IndexOf("\"data\": [")) + """
			"data": [{"type": "Memory", "name": "Issues", "fields": "no: Text, date: Datum, title: Text, company_no: Text, status: Zahl",
			  "rows": ["R1;2026-01-02;Kratzer;K1;1", "R2;2026-01-05;Riss;K1;2", "R3;2026-02-01;Delle;K2;0"]}]}
			""");
		// The three rows fit on a single prepared page, so the page footer reads "Seite 1 von 1".
		PreparedPage prepared = Assert.Single(ReportEngine.Prepare(report));
		Assert.Equal(new[] { "", "Reklamationsliste", "Nr.", "Datum", "Titel", "Firma K1", "R1", "02.01.2026", "Kratzer", "R2", "05.01.2026", "Riss",
			"Firma K2", "R3", "01.02.2026", "Delle", "Seite 1 von 1" }, prepared.Items.Select(I => I.Text).ToArray());
		// Only R2 has status 2, so the converted script turns just its title red.
		Assert.Equal(new[] { "Riss" }, prepared.Items.Where(I => I.Item is ReportText { Font.Color: var color } && color.ToArgb() == Color.Red.ToArgb())
			.Select(I => I.Text).ToArray());
	}

	[Fact]
	public void Broken_files_throw_EFrxFile_or_EReportFile_and_leave_the_report_as_it_was()
	{
		string file = Path.GetTempFileName();
		try
		{
			// The element is never closed, so the XML parser fails before any report content is
			// read.
			File.WriteAllText(file, "<TfrxReport><TfrxReportPage Name=\"Page1\"");
			Assert.Contains("kein gültiges XML", Assert.Throws<EFrxFile>(() => LoadFrx.FromFile(file)).Message);
			// This is well-formed XML, but its root is not TfrxReport, so the error comes from
			// Analyze and not from parsing.
			File.WriteAllText(file, "<?xml version=\"1.0\"?><Report/>");
			Assert.Contains("TfrxReport fehlt", Assert.Throws<EFrxFile>(() => new FrxImporter().Analyze(file)).Message);
			File.WriteAllBytes(file, new byte[] { 0x1F, 0x8B, 8, 0, 1, 2, 3, 4, 5 });
			Assert.Throws<EFrxFile>(() => LoadFrx.FromStream(File.OpenRead(file)));
		}
		finally { File.Delete(file); }

		// The report is filled and saved once, and every failing load below must leave exactly
		// this serialized text in place.
		var report = new Report();
		var text = (ReportText)report[0].AddBand(BandType.btData).AddItem(typeof(ReportText));
		text.Text = "bleibt";
		string json = report.SaveToText();
		// Each broken variant is made by a plain text replacement, which depends on the exact
		// spacing SaveToText writes, such as a colon followed by one space.
		var unknown = Assert.Throws<EReportFile>(() => report.LoadFromText(json.Replace("\"type\": \"Text\"", "\"type\": \"Memo\"")));
		Assert.Equal("Unbekannter Elementtyp \"Memo\"", unknown.Message);
		Assert.Throws<EReportFile>(() => report.LoadFromText(json.Replace("\"kind\": \"data\"", "\"kind\": \"master\"")));
		// A data band that names a dataset not present in the file is rejected as well.
		Assert.Throws<EReportFile>(() => report.LoadFromText(json.Replace("\"kind\": \"data\"", "\"kind\": \"data\", \"dataSet\": \"Fehlt\"")));
		Assert.Throws<EReportFile>(() => report.LoadFromText(json.Replace("\"version\": 2", "\"version\": 3")));
		// Cutting the JSON in half gives text that cannot be parsed.
		Assert.Throws<EReportFile>(() => report.LoadFromText(json.Substring(0, json.Length / 2)));
		// The report must still serialize exactly as before, so none of the failed loads changed
		// it partially.
		Assert.Equal(json, report.SaveToText());
	}
}
