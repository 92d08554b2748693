/*
 * Tests ReportEngine.Prepare, which turns a report definition and its data sets into a list of
 * PreparedPage objects holding positioned, resolved texts. Stock builds a 100 x 80 mm stock list
 * from JSON: a group header and a group footer per [Firma], a data band, a report footer and a
 * page footer. It takes the data set definition as text, so the same layout runs on a memory table
 * or on an SQL query. Texts flattens the pages to their item texts for comparison. The other tests
 * cover query parameters, master-detail data, growing bands and text formats.
 */
using System.Globalization;
using Zentevik.Report;

namespace DalreTec.Tests;

public class ReportPrepareTests
{
	/// <summary>Lagerliste auf 100 x 80 mm: Gruppe je Firma mit Summe, Gesamtsumme, Seitenzahlen; ADataSet ist die Datenquelle "Lager".</summary>
	internal static Report Stock(string ADataSet)
	{
		var report = new Report();
		// In the $$ raw string, single braces stay JSON and {{ADataSet}} inserts the data set
		// definition.
		report.LoadFromText($$"""
			{"type": "Report", "version": 2, "data": [{{ADataSet}}], "pages": [{"type": "Page", "name": "Page1",
			  "paper": "Frei", "paperWidth": 100, "paperHeight": 80, "bands": [
			  {"type": "Band", "name": "Kopf", "kind": "header", "height": 8, "group": "[Firma]",
			    "items": [{"type": "Text", "name": "FirmaText", "text": "Firma [Firma]", "width": 60, "height": 6}]},
			  {"type": "Band", "name": "Zeile", "kind": "data", "height": 8, "dataSet": "Lager",
			    "items": [{"type": "Text", "name": "NrText", "text": "[Nr]", "width": 20, "height": 6},
			      {"type": "Text", "name": "MengeText", "text": "[Menge]", "left": 30, "width": 20, "height": 6}]},
			  {"type": "Band", "name": "Fuss", "kind": "footer", "height": 8, "group": "[Firma]",
			    "items": [{"type": "Text", "name": "SummeText", "text": "Summe [Sum(Menge)]", "width": 60, "height": 6}]},
			  {"type": "Band", "name": "Ende", "kind": "reportFooter", "height": 8,
			    "items": [{"type": "Text", "name": "GesamtText", "text": "Gesamt [Sum(Menge)]", "width": 60, "height": 6}]},
			  {"type": "Band", "name": "Seitenfuss", "kind": "pageFooter", "height": 8,
			    "items": [{"type": "Text", "name": "SeiteText", "text": "Seite <Page> von <Pages>", "width": 60, "height": 6}]}]}]}
			""");
		return report;
	}

	/// <summary>
	/// Four rows in Firma;Nr;Menge order: A totals 2 + 3 = 5, B totals 4 + 5 = 9, and the grand
	/// total is 14.
	/// </summary>
	internal const string STOCK_MEMORY = """
		{"type": "Memory", "name": "Lager", "fields": "Firma: Text, Nr: Text, Menge: Zahl", "rows": ["A;1;2", "A;2;3", "B;3;4", "B;4;5"]}
		""";

	internal static string[][] Texts(List<PreparedPage> APages) =>
		APages.Select(P => P.Items.Select(I => I.Text).ToArray()).ToArray();

	[Fact]
	public void Prepare_fills_groups_totals_and_page_numbers_from_a_memory_table()
	{
		Report report = Stock(STOCK_MEMORY);

		List<PreparedPage> pages = ReportEngine.Prepare(report);

		// Seite 2 wiederholt den Kopf der offenen Gruppe
		string[][] expected =
		{
			new[] { "Firma A", "1", "2", "2", "3", "Summe 5", "Firma B", "3", "4", "Seite 1 von 2" },
			new[] { "Firma B", "4", "5", "Summe 9", "Gesamt 14", "Seite 2 von 2" },
		};
		// The print area runs from 10 to 62 mm, which is 52 mm, so six 8 mm bands (48 mm) fit on
		// page 1. Row B 4;5 would end at 66 mm, so it moves to page 2.
		Assert.Equal(expected, Texts(pages));
		Assert.Equal((100.0, 80.0), (pages[0].Width, pages[0].Height));
		// Page 2 starts at 10 mm with the repeated header, and both texts of the next row sit 8 mm
		// lower, at 18 mm.
		Assert.Equal(new[] { 10.0, 18.0, 18.0 }, pages[1].Items.Take(3).Select(I => I.Top).ToArray());
		// Preparing twice must give the same pages; totals or page counts carried over from the
		// first run would break this.
		Assert.Equal(expected, Texts(ReportEngine.Prepare(report)));
	}

	[Fact]
	public void Prepare_runs_a_query_with_its_parameters_on_the_connection()
	{
		using var c = TestDb.Open();
		string t = TestDb.NewTable(c, "firma VARCHAR(10), nr VARCHAR(10), menge INT");
		c.DoSql($"INSERT INTO {t} VALUES ('A', '1', 2), ('A', '2', 3), ('B', '3', 4), ('B', '4', 5), ('C', '5', 6)");
		Report report = Stock($$"""
			{"type": "Query", "name": "Lager", "sql": "SELECT firma AS Firma, nr AS Nr, menge AS Menge FROM {{t}} WHERE menge >= :MinMenge AND firma IN (:Firmen) ORDER BY firma, nr"}
			""");
		report.Data.Connection = c.Connection;

		// die Parameter entstehen aus dem SQL; Firmen ist eine Liste
		Assert.Equal(new[] { "MinMenge", "Firmen" }, Enumerable.Range(0, report.ParameterCount).Select(I => report.Parameters(I).Name).ToArray());
		ReportParameter minimum = report.Parameters(0), firms = report.Parameters(1);
		Assert.Equal(ParameterUse.puQuery, minimum.Use);
		minimum.Value = "3";
		firms.Kind = ParameterKind.pkList;
		// The list parameter takes one value per line, so "A\nB" admits firms A and B and leaves C
		// out.
		firms.Value = "A\nB";
		// With menge >= 3, A keeps only 2;3 and B keeps both rows: 3 + 9 = 12. B's footer moves to
		// page 2 without a repeated header, because no B row follows it there.
		Assert.Equal(new[]
		{
			new[] { "Firma A", "2", "3", "Summe 3", "Firma B", "3", "4", "4", "5", "Seite 1 von 2" },
			new[] { "Summe 9", "Gesamt 12", "Seite 2 von 2" },
		}, Texts(ReportEngine.Prepare(report)));

		minimum.Value = "5";   // die nächste Ausgabe liest mit dem neuen Wert
		// At 5, only B 4;5 is left, which gives one page and a total of 5.
		Assert.Equal(new[] { new[] { "Firma B", "4", "5", "Summe 5", "Gesamt 5", "Seite 1 von 1" } }, Texts(ReportEngine.Prepare(report)));
		c.DoSql($"DROP TABLE {t}");
	}

	[Fact]
	public void Detail_queries_and_memory_tables_follow_the_row_of_their_master()
	{
		using var c = TestDb.Open();
		string firms = TestDb.NewTable(c, "firma VARCHAR(10)");
		string stock = TestDb.NewTable(c, "firma VARCHAR(10), nr VARCHAR(10), menge INT");
		c.DoSql($"INSERT INTO {firms} VALUES ('A'), ('B'), ('C')");
		c.DoSql($"INSERT INTO {stock} VALUES ('A', '1', 2), ('A', '2', 3), ('B', '3', 4), ('B', '4', 5)");
		var report = new Report();
		report.LoadFromText($$"""
			{"type": "Report", "version": 2, "data": [
			  {"type": "Query", "name": "Firmen", "sql": "SELECT firma FROM {{firms}} ORDER BY firma"},
			  {"type": "Query", "name": "Posten", "master": "Firmen", "sql": "SELECT nr, menge FROM {{stock}} WHERE firma = :firma ORDER BY nr"},
			  {"type": "Memory", "name": "Notiz", "master": "Firmen", "masterFields": "firma=firma", "fields": "firma: Text, text: Text",
			    "rows": ["A;eins", "C;drei", "A;zwei"]}],
			  "pages": [{"type": "Page", "name": "Page1", "bands": [
			  {"type": "Band", "name": "Kopf", "kind": "data", "height": 8, "dataSet": "Firmen", "items": [{"type": "Text", "text": "Firma [firma]"}]},
			  {"type": "Band", "name": "Zeile", "kind": "child", "height": 8, "dataSet": "Posten", "items": [{"type": "Text", "text": "[nr]:[menge]"}]},
			  {"type": "Band", "name": "Fuss", "kind": "footer", "height": 8, "dataSet": "Posten", "items": [{"type": "Text", "text": "Summe [Sum(menge)]"}]},
			  {"type": "Band", "name": "Notizen", "kind": "child", "height": 8, "dataSet": "Notiz", "items": [{"type": "Text", "text": "[text]"}]},
			  {"type": "Band", "name": "Ende", "kind": "reportFooter", "height": 8,
			    "items": [{"type": "Text", "text": "Gesamt [Sum(Posten.menge)] [Count(Firmen)]"}]}]}]}
			""");
		report.Data.Connection = c.Connection;

		Assert.Equal(0, report.ParameterCount);   // :firma kommt aus dem Master
		// Posten is queried again for each Firmen row, with :firma taken from that row. Notiz
		// keeps its memory rows whose firma matches, in row order (eins before zwei for A). C has
		// no items and so gets no Summe line. Sum(Posten.menge) is 14 and Count(Firmen) is 3.
		Assert.Equal(new[] { "Firma A", "1:2", "2:3", "Summe 5", "eins", "zwei", "Firma B", "3:4", "4:5", "Summe 9", "Firma C", "drei", "Gesamt 14 3" },
			Texts(ReportEngine.Prepare(report)).Single());
		c.DoSql($"DROP TABLE {firms}");
		c.DoSql($"DROP TABLE {stock}");
	}

	[Fact]
	public void A_band_that_grows_with_its_text_moves_to_the_next_page_before_the_page_footer()
	{
		var report = new Report();
		report.LoadFromText("""
			{"type": "Report", "version": 2, "data": [{"type": "Memory", "name": "Notiz", "fields": "text: Text",
			  "rows": ["eins zwei drei vier fünf sechs sieben acht neun zehn elf zwölf dreizehn vierzehn fünfzehn sechzehn",
			    "eins zwei drei vier fünf sechs sieben acht neun zehn elf zwölf dreizehn vierzehn fünfzehn sechzehn"]}],
			  "pages": [{"type": "Page", "name": "Page1", "paper": "Frei", "paperWidth": 100, "paperHeight": 80, "bands": [
			  {"type": "Band", "name": "Zeile", "kind": "data", "height": 8, "dataSet": "Notiz",
			    "items": [{"type": "Text", "text": "[text] [text]", "width": 40, "canGrow": true}]},
			  {"type": "Band", "name": "Seitenfuss", "kind": "pageFooter", "height": 8, "items": [{"type": "Text", "text": "Seite <Page>"}]}]}]}
			""");

		List<PreparedPage> pages = ReportEngine.Prepare(report);

		// The two grown rows do not fit on one page together, so the second one moves to page 2,
		// and each page still ends with its footer.
		Assert.Equal(new[] { "Seite 1", "Seite 2" }, pages.Select(P => P.Items.Last().Text).ToArray());
		// The moved band starts at the top of page 2's print area, at 10 mm.
		Assert.Equal(10.0, pages[1].Items[0].Top);
		// Druckbereich 10 bis 70 mm, darunter der Seitenfuß ab 62 mm
		Assert.All(pages.SelectMany(P => P.Items).Where(I => I.Item is ReportText { CanGrow: true }),
			I => Assert.InRange(I.Top + Math.Max(I.Height, I.Item.Height), 10, 62.001));
	}

	[Fact]
	public void Texts_resolve_fields_expressions_and_system_values_and_apply_their_formats()
	{
		CultureInfo culture = Thread.CurrentThread.CurrentCulture;
		// de-DE gives the decimal comma, the thousands dot and the dd.MM.yyyy short date that the
		// expectations below rely on.
		Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
		try
		{
			var report = new Report();
			ReportMemory memory = report.AddMemory();
			memory.Fields = "Nr: Text, Menge: Zahl, Datum: Datum, Ok: Ja/Nein, Leer: Zahl";
			// One row; the trailing semicolon leaves Leer empty.
			memory.Rows = "A;1234,5;2026-03-04;ja;";
			ReportBand band = report[0].AddBand(BandType.btData);
			band.DataSet = memory;
			void Add(string AText, ReportFormat AKind = ReportFormat.fmText, string AFormat = "")
			{
				var text = (ReportText)band.AddItem(typeof(ReportText));
				text.Text = AText;
				text.FormatKind = AKind;
				text.Format = AFormat;
			}
			Add("[Menge]", ReportFormat.fmNumber);                // Vorgabe #,##0.00
			Add("[Menge]", ReportFormat.fmNumber, "#,##0.0");
			Add("[Nr]", ReportFormat.fmNumber);                   // keine Zahl: Text bleibt
			Add("[Leer]", ReportFormat.fmNumber);                 // ohne Wert: leer
			Add("[Datum]", ReportFormat.fmDate);                  // Vorgabe d
			Add("[Datum]", ReportFormat.fmDate, "dd.MM.yy");
			Add("[Ok]", ReportFormat.fmBool);                     // Vorgabe Nein,Ja
			Add("[Ok]", ReportFormat.fmBool, "-,erledigt");
			// 1234,5 * 2 = 2469, shown as 2469,0. An unknown field keeps its brackets,
			// [Memory1.Nr] resolves through the data set's name, and an unknown system value keeps
			// its angle brackets.
			Add("[Menge * 2] [Fehlt] [Memory1.Nr] <Page>/<Unbekannt>");
			Add("<Date>", ReportFormat.fmDate, "yyyy-MM-dd");

			List<PreparedPage> pages = ReportEngine.Prepare(report);

			Assert.Equal(new[] { "1.234,50", "1.234,5", "A", "", "04.03.2026", "04.03.26", "Ja", "erledigt",
				"2469,0 [Fehlt] A 1/<Unbekannt>", DateTime.Today.ToString("yyyy-MM-dd") }, Texts(pages).Single());
			// ResolveBand reads the current row, so the set is opened first. [nr] still finds Nr,
			// and <Date> uses the culture's short date.
			memory.Open();
			Assert.Equal(DateTime.Today.ToString("dd.MM.yyyy") + " A [Fehlt]", report.ResolveBand(band, "<Date> [nr] [Fehlt]"));
		}
		finally { Thread.CurrentThread.CurrentCulture = culture; }
	}
}
