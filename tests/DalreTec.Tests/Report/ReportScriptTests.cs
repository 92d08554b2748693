/*
 * Covers the report's script code. ReportCodeCheck returns problems with line, column and text for
 * a given code. Prepare runs the OnBeforePrint function once for each printed data band.
 * PascalConverter rewrites Pascal-style event code into the script language. The last test covers
 * the error positions and the step limit of a running script. Event code changes only the prepared
 * output texts, not the report's own elements.
 */
using Zentevik.Report;

namespace DalreTec.Tests;

public class ReportScriptTests
{
	private static Report Stock() => ReportPrepareTests.Stock(ReportPrepareTests.STOCK_MEMORY);

	[Fact]
	public void ReportCodeCheck_lists_problems_by_line_and_Prepare_runs_the_OnBeforePrint_code()
	{
		Report report = Stock();
		// report[0][1] is the second band of the stock page, the data band Zeile.
		ReportBand row = report[0][1];
		// AddEventCode returns the function name built from band and event, and the code it leaves
		// passes the check.
		Assert.Equal("ZeileBeforePrint", report.AddEventCode(row, ReportEvent.evBeforePrint));
		Assert.Empty(ReportCodeCheck.Find(report, report.Code));

		(int, int, string)[] Problems(string ACode) =>
			ReportCodeCheck.Find(report, ACode).Select(P => (P.Line, P.Column, P.Text)).ToArray();
		// The duplicate is reported at its second def, in column 1. The unknown call is reported
		// at its name: four spaces plus "x = " puts it in column 9.
		Assert.Equal(new[] { (4, 1, "Die Funktion \"ZeileBeforePrint\" gibt es schon weiter oben"), (2, 9, "Die Funktion \"fehlt\" gibt es nicht") },
			Problems("def ZeileBeforePrint(sender):\n    x = fehlt(1)\n\ndef ZeileBeforePrint(sender):\n    pass\n"));
		// "    if Menge > 3" is 16 characters long, so the missing colon is reported at column 17.
		Assert.Equal(new[] { (2, 17, "\":\" erwartet") }, Problems("def ZeileBeforePrint(sender):\n    if Menge > 3\n        pass\n"));
		// Code that lacks the function named by the band's event gives one problem, which is tied
		// to that band.
		ReportCodeProblem missing = Assert.Single(ReportCodeCheck.Find(report, "x = 1"));
		Assert.Same(row, missing.Element);

		// The global counter numbers the rows 1 to 4 across both pages, and rows with Menge above
		// 3 get the "viel" text.
		report.Code = string.Join("\n", "anzahl = 0", "", "def ZeileBeforePrint(sender):", "    global anzahl", "    anzahl = anzahl + 1",
			"    NrText.Text = str(anzahl) + \". [Nr]\"", "    if Menge > 3:", "        MengeText.Text = \"viel: [Menge]\"");
		List<PreparedPage> pages = ReportEngine.Prepare(report);

		Assert.Equal(new[]
		{
			new[] { "Firma A", "1. 1", "2", "2. 2", "3", "Summe 5", "Firma B", "3. 3", "viel: 4", "Seite 1 von 2" },
			new[] { "Firma B", "4. 4", "viel: 5", "Summe 9", "Gesamt 14", "Seite 2 von 2" },
		}, ReportPrepareTests.Texts(pages));
		Assert.Equal("[Nr]", ((ReportText)row.Items(0)).Text);   // geändert wird nur die Ausgabe
	}

	[Fact]
	public void PascalConverter_turns_PascalScript_into_runnable_script()
	{
		Report report = Stock();
		ReportBand row = report[0][1];
		string pascal = "procedure ZeileOnBeforePrint(Sender: TfrxComponent);\nvar s: String;\nbegin\n"
			+ "  s := 'Nr ' + IntToStr(<Lager.\"Menge\"> * 2);\n  if <Lager.\"Menge\"> > 2 then\n    Memo1.Text := s\n"
			+ "  else\n    Memo1.Visible := False;\nend;\n\nbegin\nend.";
		// The first argument passes names through unchanged. The dictionary maps the Pascal name
		// Memo1 to row.Items(1), which then appears in the code under its own name, MengeText.
		var converter = new PascalConverter(N => N, new Dictionary<string, ReportElement>(StringComparer.OrdinalIgnoreCase) { ["Memo1"] = row.Items(1) });

		Assert.True(PascalConverter.IsPascal(pascal));
		string code = converter.Convert(pascal);

		// The typed var becomes an empty-string assignment, <Lager."Menge"> becomes Lager.Menge,
		// and the empty main block produces no line.
		Assert.Equal(new[] { "def ZeileOnBeforePrint(sender):", "    s = \"\"", "    s = \"Nr \" + str(Lager.Menge * 2)", "    if Lager.Menge > 2:",
			"        MengeText.Text = s", "    else:", "        MengeText.Visible = False" }, ReportUtils.Lines(code));
		Assert.Empty(converter.Messages);
		report.Code = code;
		row.SetEvent(ReportEvent.evBeforePrint, "ZeileOnBeforePrint");
		// Row A1 (Menge 2) hides its MengeText. Row A2 (Menge 3) shows "Nr 6" because 3 * 2 = 6.
		Assert.Equal(new[] { "Firma A", "1", "2", "Nr 6", "Summe 5", "Firma B", "3", "Nr 8", "Seite 1 von 2" },
			ReportPrepareTests.Texts(ReportEngine.Prepare(report))[0]);
	}

	[Fact]
	public void Script_errors_carry_their_position_and_the_step_limit_ends_endless_loops()
	{
		Report report = Stock();
		ReportBand row = report[0][1];
		row.SetEvent(ReportEvent.evBeforePrint, "Drucken");
		EReportScript Fails(string ACode)
		{
			report.Code = ACode;
			return Assert.ThrowsAny<EReportScript>(() => ReportEngine.Prepare(report));
		}

		EReportScript syntax = Fails("def Drucken(sender):\n    if Menge > 3\n        pass\n");
		// A syntax error carries the same position that ReportCodeCheck reports for this code.
		Assert.Equal((2, 17), (syntax.Line, syntax.Column));
		EReportScript runtime = Fails("def Drucken(sender):\n    x = 1\n    NrText.Text = \"Nr \" + Menge\n");
		Assert.Equal((3, 25), (runtime.Line, runtime.Column));   // am "+"
		// The message starts with the position in German ("Zeile …, Spalte …" means line …, column
		// …).
		Assert.StartsWith("Zeile 3, Spalte 25: ", runtime.Message);
		EReportScript steps = Fails("def Drucken(sender):\n    while True:\n        pass\n");
		Assert.Equal((typeof(EScriptSteps), 2), (steps.GetType(), steps.Line));
		// try/except fängt Laufzeitfehler, aber nicht die Schrittgrenze
		Assert.IsType<EScriptSteps>(Fails("def Drucken(sender):\n    try:\n        while True:\n            pass\n    except:\n        pass\n"));
		report.Code = "def Drucken(sender):\n    try:\n        x = 1 / 0\n    except:\n        NrText.Text = \"gefangen\"\n";
		// Items[1] is NrText of the first data row, which the except branch set.
		Assert.Equal("gefangen", ReportEngine.Prepare(report)[0].Items[1].Text);
		// The event stays set, so empty code fails because the function is missing.
		Assert.Equal("Zeile: Die Funktion \"Drucken\" für OnBeforePrint fehlt im Code", Fails("").Message);

		// nach dem Fehler meldet der Bericht seine Änderungen wieder
		bool changed = false;
		report.OnChange = (_, _) => changed = true;
		// Changing any element must raise OnChange again after the failed runs.
		row.Height = 9;
		Assert.True(changed);
	}
}
