/*
 * Converts a report definition read by LoadFrx into a Zentevik.Report Report in two steps. Analyze
 * turns an FrxReport into an FrxImportPlan: a tree of FrxImportItem entries that gives each object
 * a target, a state, readable values, lost features and notes, without building any report. Import
 * walks the same FrxReport again and builds a fresh Report in this order: data sets and memory
 * tables, parameters, dialog inputs, pages with their bands in rank and child-chain order,
 * elements, then the converted script. Remarks found while building go onto the matching plan item
 * or into the plan's messages. The result is copied into the caller's report through text. Import
 * keeps its working state in the instance fields and sets or clears them during each call, so its
 * build steps depend on running in that order.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace Zentevik.Report;

//=== FrxImporter ==================================

//Analyzes an FRX and creates an object-by-object import plan. Writing happens
//in Import.

public class FrxImporter
{
	/// <summary>
	/// Script text for the current Import; it stays empty when the file has no script or only an
	/// empty begin end. block, and BuildScript then skips conversion.
	/// </summary>
	private string FScript = "";
	private FrxImportPlan FPlan;
	private Report FTarget;
	/// <summary>
	/// Kind of each dialog input, keyed by the input's final name and ignoring case; BuildDialogs
	/// fills it and BuildScript hands it to PascalConverter.
	/// </summary>
	private readonly Dictionary<string, ParameterKind> FInputs = new(StringComparer.OrdinalIgnoreCase);
	/// <summary>
	/// Function names to call before each output: OnShow handlers of dialog pages after the first
	/// (inserted at the front) and OnClick handlers of OK buttons (appended); BuildDialogs fills it
	/// and PascalConverter receives it.
	/// </summary>
	private readonly List<string> FStartCalls = new();
	/// <summary>
	/// Plan item for each source object, so Note can attach a remark to the item that describes the
	/// object; if one object occurs twice in the plan, TryAdd keeps the first item.
	/// </summary>
	private Dictionary<FrxObject, FrxImportItem> FItems;
	/// <summary>
	/// Target data set for every name that a band, view or condition may use. Each data set is
	/// entered under both UserName and Name, and names that bands use without a definition get an
	/// empty memory table. Keys ignore case, and on a clash the first entry stays.
	/// </summary>
	private Dictionary<string, ReportDataSet> FSources;

	/// <summary>
	/// Dialog control classes that never become inputs; the label controls among them are still
	/// used as captions for nearby fields.
	/// </summary>
	private static readonly string[] SKIPPED = {"TfrxLabelControl", "TfrxBevelControl", "TfrxGroupBoxControl",
		"TfrxPanelControl", "TfrxImageControl", "TfrxPageControl"};

	/// <summary>
	/// Loads the file through LoadFrx and plans it; no Report is built.
	/// </summary>
	public FrxImportPlan Analyze(string AFileName)
	{ return Analyze(LoadFrx.FromFile(AFileName)); }

	/// <summary>
	/// Items are added in this order: the report item with its code child, one item per report page
	/// with bands and views, the data sets, then the non-category variables. The loader's messages
	/// come first in the plan.
	/// </summary>
	public FrxImportPlan Analyze(FrxReport AReport)
	{
		var plan = new FrxImportPlan(AReport);
		plan.Messages.AddRange(AReport.Messages);
		plan.Items.Add(PlanReport(AReport));
		foreach (var page in AReport.ReportPages)
			plan.Items.Add(PlanPage(page, AReport));
		foreach (var item in AReport.DataSets)
			plan.Items.Add(PlanDataSet(item));
		foreach (var item in AReport.Variables)
			if (!item.IsCategory)
				plan.Items.Add(PlanVariable(item, AReport));
		// Holds every name a data band may refer to: each data set's Name and UserName, ignoring
		// case. A band that names anything else gets a message here and an empty memory table
		// during Import.
		var sourceNames = new HashSet<string>(AReport.DataSets.SelectMany(D => new[] {D.Name, D.UserName}),
			StringComparer.OrdinalIgnoreCase);
		// plan.All() walks the whole item tree, so it also reaches the band items nested under
		// page items.
		foreach (var item in plan.All())
			if (item.Source is FrxBand { IsDataBand: true } band)
			{
				// DataSetName wins over DataSet when both are set; BandSource applies the same
				// rule during Import.
				var source = band.DataSetName != "" ? band.DataSetName : band.DataSet;
				if (source != "" && !sourceNames.Contains(source))
					plan.Messages.Add($"{band.Name}: Datenquelle \"{source}\" nicht in der Datei definiert, stattdessen leere Memory-Tabelle");
			}
		return plan;
	}

	/// <summary>
	/// The report item is always partial. A description and a connection name become notes, and
	/// DoublePass is recorded as lost.
	/// </summary>
	private static FrxImportItem PlanReport(FrxReport AReport)
	{
		var item = new FrxImportItem(AReport)
		{Target = FrxTarget.tgReport, State = FrxImportState.isPartial,
			Detail = "Report"};
		if (AReport.Description != "")
			item.Notes.Add($"Beschreibung: {AReport.Description}");
		if (AReport.ConnectionName != "")
			item.Notes.Add($"Verbindung \"{AReport.ConnectionName}\": Zentevik.Report nutzt die Verbindung des Programms");
		if (AReport.DoublePass)
			item.Lost.Add("EngineOptions.DoublePass");
		// Carriage returns are removed first, so a script that holds only begin end. on several
		// lines counts as empty and gets no code item.
		var script = AReport.Script.Replace("\r", "").Trim();
		if (script != "" && !Regex.IsMatch(script, @"^begin\s*end\.$", RegexOptions.IgnoreCase))
		{
			var code = new FrxImportItem(AReport)
			{Target = FrxTarget.tgCode, State = FrxImportState.isPartial,
				Detail = "Report.Code"};
			// Records the length of the script in characters.
			code.Values["Zeichen"] = script.Length;
			code.Notes.Add("PascalScript, wird umgesetzt; bitte prüfen. Änderungen gelten in Zentevik.Report nur für die nächste Ausgabe des Elements");
			item.Children.Add(code);
		}
		return item;
	}

	private FrxImportItem PlanPage(FrxPage APage, FrxReport AReport)
	{
		var item = new FrxImportItem(APage)
		{Target = FrxTarget.tgPage, State = FrxImportState.isMapped, Detail = "ReportPage"};
		// Sizes show at most two decimals; for example, a width of 210.004 displays as 210.
		item.Values["Papier mm"] = $"{APage.PaperWidth:0.##} x {APage.PaperHeight:0.##}";
		item.Values["Ränder mm"] = $"{APage.LeftMargin:0.##}/{APage.TopMargin:0.##}"
			+ $"/{APage.RightMargin:0.##}/{APage.BottomMargin:0.##}";
		item.Values["Ausrichtung"] = APage.Orientation == FrxOrientation.poLandscape
			? "Querformat" : "Hochformat";
		// The paper name comes from the table entry that PaperOf matches in either orientation, or
		// from psCustom when no entry is within 1 mm.
		item.Values["Papier"] = ReportConst.PAPER_INFO[(int)PaperOf(APage, out _)].Name;
		if (APage.Columns > 1)
		{
			item.State = FrxImportState.isPartial;
			item.Lost.Add($"Columns={APage.Columns}");
		}
		if (APage.EndlessHeight)
			item.Values["Endlos"] = "Höhe";
		if (APage.MirrorMargins)
			item.Lost.Add("MirrorMargins");
		// A Frame.Typ value other than "0" means the page has a frame, and that frame is listed as
		// lost.
		if (APage.Props.TryGetValue("Frame.Typ", out var frame) && frame != "0")
			item.Lost.Add("Seitenrahmen");
		foreach (var band in APage.Bands)
			item.Children.Add(PlanBand(band, AReport));
		// Free views are planned like band views. Supported ones also get a note, because
		// BuildFree moves them into a band of their own.
		foreach (var view in APage.FreeViews)
		{
			var control = PlanView(view);
			if (Supported(view))
				control.Notes.Add("liegt frei auf der Seite; kommt in ein eigenes Band");
			// A free view whose state is still the zero value of FrxImportState is raised to
			// partial; a missing or partial state is kept.
			if (control.State == 0)
				control.State = FrxImportState.isPartial;
			item.Children.Add(control);
		}
		return item;
	}

	private FrxImportItem PlanBand(FrxBand ABand, FrxReport AReport)
	{
		var item = new FrxImportItem(ABand) {State = FrxImportState.isMapped};
		item.Values["Höhe mm"] = ABand.HeightMm;
		// Maps each band kind to a target band type and a description. Column header and footer
		// kinds and overlay bands become partial, with the lost feature named.
		switch (ABand.Kind)
		{
			case FrxBandKind.bkReportTitle:
				item.Target = FrxTarget.tgHeader;
				item.Detail = "Report-Header";
				break;
			case FrxBandKind.bkPageHeader:
				item.Target = FrxTarget.tgHeader;
				item.Detail = "Page-Header";
				break;
			case FrxBandKind.bkHeader:
				item.Target = FrxTarget.tgHeader;
				item.Detail = "Header";
				break;
			case FrxBandKind.bkMasterData:
				item.Target = FrxTarget.tgData;
				item.Detail = "Data";
				break;
			case FrxBandKind.bkDetailData:
			case FrxBandKind.bkSubdetailData:
			case FrxBandKind.bkDataBand4:
			case FrxBandKind.bkDataBand5:
			case FrxBandKind.bkDataBand6:
				item.Target = FrxTarget.tgChild;
				item.Detail = "Child mit Datenquelle";
				break;
			case FrxBandKind.bkChild:
				item.Target = FrxTarget.tgChild;
				item.Detail = "Child";
				break;
			case FrxBandKind.bkGroupHeader:
				item.Target = FrxTarget.tgHeader;
				item.Detail = "Header mit Gruppe";
				item.Values["Bedingung"] = ABand.Condition;
				break;
			case FrxBandKind.bkColumnHeader:
				item.Target = FrxTarget.tgHeader;
				item.Detail = "Page-Header";
				item.State = FrxImportState.isPartial;
				item.Lost.Add("Spalten");
				break;
			case FrxBandKind.bkReportSummary:
			case FrxBandKind.bkPageFooter:
			case FrxBandKind.bkColumnFooter:
			case FrxBandKind.bkGroupFooter:
			case FrxBandKind.bkFooter:
				item.Target = FrxTarget.tgFooter;
				item.Detail = FooterKind(ABand.Kind);
				if (ABand.Kind == FrxBandKind.bkColumnFooter)
				{
					item.State = FrxImportState.isPartial;
					item.Lost.Add("Spalten");
				}
				break;
			case FrxBandKind.bkOverlay:
				item.Target = FrxTarget.tgData;
				item.Detail = "Data-Band mit den freien Elementen";
				item.State = FrxImportState.isPartial;
				item.Lost.Add("Überlagerung jeder Seite");
				break;
			default:
				item.Target = FrxTarget.tgNone;
				item.State = FrxImportState.isMissing;
				// Unknown kinds are missing; the description shows the enum name without its first
				// two characters.
				item.Detail = $"kein Gegenstück ({ABand.Kind.ToString().Substring(2)})";
				break;
		}
		// Data-band settings with no counterpart, such as a row count or several columns, are
		// listed as lost.
		if (ABand.IsDataBand)
		{
			var source = ABand.DataSetName != "" ? ABand.DataSetName : ABand.DataSet;
			item.Values["Datenquelle"] = source;
			if (ABand.RowCount > 0)
				item.Lost.Add($"RowCount={ABand.RowCount}");
			if (ABand.Columns > 1)
				item.Lost.Add($"Columns={ABand.Columns}");
		}
		if (ABand.StartNewPage)
			item.Lost.Add("StartNewPage");
		if (ABand.KeepTogether)
			item.Lost.Add("KeepTogether");
		if (ABand.Stretched)
			item.Lost.Add("Stretched");
		// Any lost feature raises a band that is still in the zero state to partial; a state
		// already set to another value is kept.
		if (item.Lost.Count > 0 && item.State == 0)
			item.State = FrxImportState.isPartial;
		if (ABand.ChildName != "")
			item.Notes.Add($"Child-Band \"{ABand.ChildName}\" folgt");
		foreach (var view in ABand.Views)
			item.Children.Add(PlanView(view));
		return item;
	}

	/// <summary>
	/// Gives the description for a footer kind. Column footers share the page-footer text because
	/// TypeOf maps them to page footers.
	/// </summary>
	private static string FooterKind(FrxBandKind AKind)
	{ return AKind switch
	{
		FrxBandKind.bkPageFooter or FrxBandKind.bkColumnFooter => "Page-Footer",
		FrxBandKind.bkReportSummary => "Report-Footer",
		FrxBandKind.bkGroupFooter => "Footer mit Gruppe",
		_ => "Footer"
	}; }

	/// <summary>
	/// Common checks run first. A frame carries over only for memos, lines and shapes, and a fill
	/// colour also for gradients. A shadow, a non-solid line style and a style name (except on
	/// gradients) are lost. The type switch then sets the target and the detail.
	/// </summary>
	private FrxImportItem PlanView(FrxView AView)
	{
		var item = new FrxImportItem(AView) {State = FrxImportState.isMapped};
		item.Values["Links mm"] = AView.LeftMm;
		item.Values["Oben mm"] = AView.TopMm;
		item.Values["Breite mm"] = AView.WidthMm;
		item.Values["Höhe mm"] = AView.HeightMm;
		if (AView.Frame.Any && AView is not FrxMemo and not FrxLine and not FrxShape)
			item.Lost.Add($"Rahmen (Frame.Typ={(int)AView.Frame.Sides})");
		if (AView.FillColor != Color.Empty && AView is not FrxMemo and not FrxLine
			and not FrxShape and not FrxGradient)
			item.Lost.Add("Füllfarbe");
		if (AView.Frame.Shadow)
			item.Lost.Add("Schatten");
		if (AView.Frame.Style != "fsSolid")
			item.Lost.Add($"Linienart {AView.Frame.Style}");
		if (AView.StyleName != "" && AView is not FrxGradient)
			item.Lost.Add($"Style={AView.StyleName}");
		switch (AView)
		{
			case FrxMemo memo:
				PlanMemo(item, memo);
				break;
			case FrxPicture picture:
				PlanPicture(item, picture);
				break;
			case FrxBarcode barcode:
				PlanBarcode(item, barcode);
				break;
			case FrxChart chart:
				PlanChart(item, chart);
				break;
			case FrxLine line:
				item.Target = FrxTarget.tgShape;
				item.Detail = "ReportShape, Linie";
				if (line.ArrowStart || line.ArrowEnd)
					item.Lost.Add("Pfeilspitzen");
				break;
			case FrxShape shape:
				item.Target = FrxTarget.tgShape;
				// Uses the shape kind name without its first two characters.
				item.Detail = $"ReportShape, {shape.Shape.ToString().Substring(2)}";
				break;
			case FrxCheckBox:
				item.Target = FrxTarget.tgShape;
				item.Detail = "ReportShape, Rechteck";
				item.Lost.Add("Häkchen und seine Bedingung");
				break;
			// A gradient keeps only one colour; BuildView fills the shape with BeginColor.
			case FrxGradient g:
				item.Target = FrxTarget.tgShape;
				item.Detail = "ReportShape, Rechteck";
				item.Lost.Add($"Farbverlauf {g.GradientStyle} (einfarbig)");
				break;
			// Rich text is imported as plain text, so only the RTF length is recorded.
			case FrxRich rich:
				item.Target = FrxTarget.tgText;
				item.Detail = "ReportText";
				item.Values["RTF Zeichen"] = rich.Rtf.Length;
				item.Lost.Add("RTF-Formate (nur Text)");
				break;
			case FrxSubreport sub:
				item.Target = FrxTarget.tgNone;
				item.State = FrxImportState.isMissing;
				item.Detail = $"kein Gegenstück: Unterbericht auf Seite {sub.PageName}";
				break;
			default:
				item.Target = FrxTarget.tgNone;
				item.State = FrxImportState.isMissing;
				item.Detail = $"unbekanntes Element {AView.ClassName}";
				break;
		}
		if (item.Lost.Count > 0 && item.State == 0)
			item.State = FrxImportState.isPartial;
		return item;
	}

	/// <summary>
	/// Records the text, font and colour for display and classifies the [..] expressions. Each
	/// feature Zentevik.Report cannot express is listed as lost and sets the flag that makes the
	/// item partial.
	/// </summary>
	private static void PlanMemo(FrxImportItem AItem, FrxMemo AMemo)
	{
		AItem.Target = FrxTarget.tgText;
		AItem.Detail = "ReportText";
		AItem.Values["Text"] = AMemo.Text;
		var font = AMemo.Font;
		AItem.Values["Schrift"] = font.Name;
		AItem.Values["Größe pt"] = Math.Round(font.PointSize, 1);
		// Example: bold plus underline gives "fett unterstrichen"; the trailing space left by the
		// last flag is trimmed before the value is stored.
		var style = (font.Bold ? "fett " : "") + (font.Italic ? "kursiv " : "")
			+ (font.Underline ? "unterstrichen" : "");
		if (style.Trim() != "")
			AItem.Values["Stil"] = style.Trim();
		// An empty font colour shows as "System"; any other colour shows as #RRGGBB.
		AItem.Values["Farbe"] = font.Color == Color.Empty ? "System" : ColorText(font.Color);
		FindExpressions(AMemo.Text, AItem.Expressions);
		var lost = false;
		if (AMemo.HAlign == FrxHAlign.haBlock)
		{
			AItem.Lost.Add($"HAlign={AMemo.HAlign}");
			lost = true;
		}
		if (AMemo.Rotation != 0)
		{
			AItem.Lost.Add($"Rotation={AMemo.Rotation}");
			lost = true;
		}
		if (AMemo.HideZeros)
		{
			AItem.Lost.Add("HideZeros");
			lost = true;
		}
		if (AMemo.StretchMode != 0)
		{
			AItem.Lost.Add($"StretchMode={AMemo.StretchMode}");
			lost = true;
		}
		// A display format that ConvertFormat cannot translate is lost; BuildMemo calls the same
		// method and uses whatever it returns.
		if (!FrxText.ConvertFormat(AMemo.DisplayKind, AMemo.DisplayFormat, out _, out _))
		{
			AItem.Lost.Add($"DisplayFormat {AMemo.DisplayKind} \"{AMemo.DisplayFormat}\"");
			lost = true;
		}
		if (font.StrikeOut)
		{
			AItem.Lost.Add("durchgestrichen");
			lost = true;
		}
		if (!AMemo.AllowExpressions)
			AItem.Notes.Add("AllowExpressions=False: [..] würde in Zentevik.Report trotzdem ersetzt");
		// A data field counts as lost only when no data set is named, because FieldOf needs both.
		if (AMemo.DataField != "" && AMemo.DataSet == "" && AMemo.DataSetName == "")
		{
			AItem.Lost.Add($"DataField={AMemo.DataField}");
			lost = true;
		}
		if (AMemo.AutoWidth)
		{
			AItem.Lost.Add("AutoWidth");
			lost = true;
		}
		// PlanView has already added a "Style=" entry for a memo with a style name; this line
		// makes that memo partial as well.
		if (AItem.Lost.Any(L => L.StartsWith("Style")))
			lost = true;
		if (AItem.Expressions.Any(E => E.Kind == FrxExpressionKind.ekOther))
		{
			AItem.Notes.Add("enthält Ausdrücke, die Zentevik.Report nicht auswertet (Funktionen, Rechnungen), sie bleiben als Text stehen");
			lost = true;
		}
		if (lost)
			AItem.State = FrxImportState.isPartial;
	}

	/// <summary>
	/// Embedded picture bytes are counted. A picture taken from a data field is partial because
	/// ReportImage holds only fixed data. An empty picture gets only a note.
	/// </summary>
	private static void PlanPicture(FrxImportItem AItem, FrxPicture APicture)
	{
		AItem.Target = FrxTarget.tgImage;
		AItem.Detail = "ReportImage";
		var bytes = APicture.PictureBytes;
		if (bytes.Length > 0)
			AItem.Values["Bytes"] = bytes.Length;
		else if (APicture.DataField != "")
		{
			AItem.State = FrxImportState.isPartial;
			AItem.Lost.Add($"DataField={APicture.DataField}");
			AItem.Notes.Add("Bild kommt aus der Datenquelle; ReportImage hält nur feste Bilddaten");
		}
		else
			AItem.Notes.Add("leer (kein Bild, kein Feld)");
		// Settings other than stretched, aspect ratio kept and opaque are listed as lost.
		if (!APicture.Stretched)
			AItem.Lost.Add("Stretched=False");
		if (!APicture.KeepAspectRatio)
			AItem.Lost.Add("KeepAspectRatio=False");
		if (APicture.Transparent)
			AItem.Lost.Add("Transparent");
		if (AItem.Lost.Count > 0 && AItem.State == 0)
			AItem.State = FrxImportState.isPartial;
	}

	/// <summary>
	/// The bar type text decides the code kind: text containing QR gives a QR code, DataMatrix
	/// gives DataMatrix, and anything else a barcode; BuildBarcode repeats the same test. Every
	/// barcode type that does not start with bcCode128 is partial and gets a note.
	/// </summary>
	private static void PlanBarcode(FrxImportItem AItem, FrxBarcode ABarcode)
	{
		AItem.Target = FrxTarget.tgScancode;
		var type = ABarcode.BarType;
		var kind = CodeKind.ckBarcode;
		if (type.Contains("QR", StringComparison.OrdinalIgnoreCase))
			kind = CodeKind.ckQRCode;
		else if (type.Contains("DataMatrix", StringComparison.OrdinalIgnoreCase))
			kind = CodeKind.ckDataMatrix;
		AItem.Detail = $"ReportScancode, {ReportElementsConst.CODE_KIND_NAME[(int)kind]}";
		AItem.Values["Art"] = ReportElementsConst.CODE_KIND_NAME[(int)kind];
		AItem.Values["Wert"] = ABarcode.Text;
		FindExpressions(ABarcode.Text, AItem.Expressions);
		if (kind == CodeKind.ckBarcode
			&& !type.StartsWith("bcCode128", StringComparison.OrdinalIgnoreCase))
		{
			AItem.State = FrxImportState.isPartial;
			AItem.Notes.Add($"FastReport-Art {type} wird als Code 128 abgebildet");
		}
		if (ABarcode.Rotation != 0)
		{
			AItem.State = FrxImportState.isPartial;
			AItem.Lost.Add($"Rotation={ABarcode.Rotation}");
		}
		if (!ABarcode.ShowText)
		{
			AItem.State = FrxImportState.isPartial;
			AItem.Lost.Add("ShowText=False");
		}
	}

	/// <summary>
	/// Charts are always partial. Only the first series class sets the kind: Bar or Pie give their
	/// own kind, and any other class becomes a line, with a note unless it contains Line. Values,
	/// colours and axes are lost.
	/// </summary>
	private static void PlanChart(FrxImportItem AItem, FrxChart AChart)
	{
		AItem.Target = FrxTarget.tgChart;
		AItem.State = FrxImportState.isPartial;
		var serieClasses = AChart.SeriesClasses;
		var kind = ReportChartKind.chLine;
		var cls = serieClasses.FirstOrDefault() ?? "";
		if (cls.Contains("Bar", StringComparison.OrdinalIgnoreCase))
			kind = ReportChartKind.chBar;
		else if (cls.Contains("Pie", StringComparison.OrdinalIgnoreCase))
			kind = ReportChartKind.chPie;
		else if (cls != "" && !cls.Contains("Line", StringComparison.OrdinalIgnoreCase))
			AItem.Notes.Add($"Serienart {cls} wird als Linie abgebildet");
		AItem.Detail = $"ReportChart, {ReportElementsConst.CHART_KIND_NAME[(int)kind]}";
		AItem.Values["Art"] = ReportElementsConst.CHART_KIND_NAME[(int)kind];
		AItem.Values["Serien"] = serieClasses.Count == 0
			? "keine" : string.Join(", ", serieClasses);
		AItem.Values["PropData Bytes"] = AChart.PropData.Length;
		AItem.Lost.Add("Werte, Farben, Achsen (TeeChart-Strom)");
		AItem.Notes.Add("Datenbindung der Serien (SeriesData) wird nicht gelesen");
	}

	/// <summary>
	/// SQL text wins over a table name. A table name alone, or neither, makes the item partial. A
	/// master source, a "Master" property (which overrides the displayed master) and parameter data
	/// in PropData each make it partial or add detail.
	/// </summary>
	private static FrxImportItem PlanDataSet(FrxDataSet ADataSet)
	{
		var item = new FrxImportItem(ADataSet)
		{Target = FrxTarget.tgQuery, State = FrxImportState.isMapped, Detail = "ReportQuery"};
		item.Values["Name"] = ADataSet.Name;
		if (ADataSet.Sql != "")
			item.Values["SQL"] = ADataSet.Sql.Replace("\r\n", " ").Replace("\n", " ");
		else if (ADataSet.TableName != "")
		{
			item.State = FrxImportState.isPartial;
			item.Values["Tabelle"] = ADataSet.TableName;
			item.Notes.Add("Tabelle statt SQL; als SELECT * umzusetzen");
		}
		else
		{
			item.State = FrxImportState.isPartial;
			item.Notes.Add("SQL ist leer, vor der Ausgabe eintragen");
		}
		if (ADataSet.MasterSource != "")
		{
			item.State = FrxImportState.isPartial;
			item.Values["Master"] = ADataSet.MasterSource;
			if (ADataSet.MasterFields != "")
				item.Lost.Add($"MasterFields={ADataSet.MasterFields}");
		}
		if (ADataSet.Props.TryGetValue("Master", out var master) && master != "")
			item.Values["Master"] = master;
		if (ADataSet.PropData.Length > 0)
		{
			item.State = FrxImportState.isPartial;
			item.Notes.Add("Parameter stehen in PropData (Delphi-Strom), noch nicht gelesen; :Name-Parameter von Zentevik.Report prüfen");
		}
		// An opening bracket followed by a letter or an underscore is taken as a FastReport
		// variable inside the SQL.
		if (Regex.IsMatch(ADataSet.Sql, @"\[[A-Za-z_]"))
			item.Notes.Add("SQL enthält [Variablen] von FastReport");
		return item;
	}

	/// <summary>
	/// Variables have no FrxObject of their own, so a new FrxObject of class Variable that carries
	/// the name becomes the item's source; in Import, FItems therefore never maps back to the
	/// FrxVariable.
	/// </summary>
	private static FrxImportItem PlanVariable(FrxVariable AVariable, FrxReport AReport)
	{
		var source = new FrxObject {ClassName = "Variable"};
		source.FProps["Name"] = AVariable.Name;
		var item = new FrxImportItem(source)
		{Target = FrxTarget.tgParameter, State = FrxImportState.isMapped,
			Detail = "ReportParameter"};
		item.Values["Name"] = AVariable.Name;
		// Value forms are handled in order. An empty value stays empty. A quoted string has its
		// doubled quotes undone, so 'it''s' gives it's. A number with a comma or a dot is parsed,
		// so 1,5 gives 1.5. Anything else is an expression, kept as text and marked partial.
		var value = AVariable.Value.Trim();
		if (value == "")
			item.Values["Wert"] = "";
		else if (value.Length >= 2 && value[0] == '\'' && value[^1] == '\'')
			item.Values["Wert"] = value.Substring(1, value.Length - 1 - 1).Replace("''", "'");
		else if (double.TryParse(value.Replace(',', '.'), NumberStyles.Float,
			CultureInfo.InvariantCulture, out var number))
		{
			item.Values["Wert"] = number;
			item.Values["Art"] = "Zahl";
		}
		else
		{
			item.State = FrxImportState.isPartial;
			item.Values["Ausdruck"] = value;
			item.Notes.Add("Ausdruck statt fester Wert; ReportParameter hält nur Werte");
		}
		return item;
	}

	#region Ausdrücke erkennen

	/// <summary>
	/// Writes #RRGGBB in upper-case hex and drops alpha; for example, R 255, G 0, B 128 gives
	/// #FF0080.
	/// </summary>
	private static string ColorText(Color AColor)
	{ return $"#{AColor.R:X2}{AColor.G:X2}{AColor.B:X2}"; }

	//Ausdrücke [..] eines Textes nach ihrer Art einordnen
	private static void FindExpressions(string AText, List<FrxExpression> AList)
	{
		// Each [..] without nested brackets is one expression. Its trimmed code is converted
		// without a data-set name mapper and classified by the result: null means ekOther, a
		// leading [Sum(, [Avg(, [Min(, [Max( or [Count( an aggregate, a leading < a system value,
		// a dot a field, and anything else a parameter.
		foreach (Match match in Regex.Matches(AText, @"\[([^\[\]]+)\]"))
		{
			var code = match.Groups[1].Value;
			var item = new FrxExpression {Text = code};
			var converted = FrxText.Convert(code.Trim(), null);
			if (converted == null)
				item.Kind = FrxExpressionKind.ekOther;
			else if (Regex.IsMatch(converted, @"^\[(Sum|Avg|Min|Max|Count)\(", RegexOptions.IgnoreCase))
				item.Kind = FrxExpressionKind.ekAggregate;
			else if (converted[0] == '<')
				item.Kind = FrxExpressionKind.ekSystem;
			else if (converted.Contains('.'))
				item.Kind = FrxExpressionKind.ekField;
			else
				item.Kind = FrxExpressionKind.ekParameter;
			AList.Add(item);
		}
	}

	#endregion

	#region Umsetzen

	/// <summary>
	/// Builds into a fresh Report and copies it into ATarget through SaveToText and LoadFromText
	/// only at the end, so ATarget changes only after every step has run. Data sets come first
	/// because pages, conditions and the script look names up in FSources. Parameters come before
	/// dialogs because BuildDialogs hides the parameters that the script sets from inputs. The
	/// script comes last because it needs all element names.
	/// </summary>
	public void Import(FrxImportPlan APlan, Report ATarget)
	{
		FPlan = APlan;
		FTarget = new Report();
		FItems = new Dictionary<FrxObject, FrxImportItem>();
		FSources = new Dictionary<string, ReportDataSet>(StringComparer.OrdinalIgnoreCase);
		// FItems maps each plan item by its source; Note uses it to attach remarks to that item.
		foreach (var item in APlan.All())
			FItems.TryAdd(item.Source, item);
		if (!APlan.Report.ReportPages.Any())
			APlan.Messages.Add("Die Datei enthält keine Berichtsseite, der Bericht beginnt mit einer leeren Seite");
		var script = APlan.Report.Script.Trim();
		FScript = "";
		// The pattern accepts an empty script or a bare begin end.; both leave FScript empty.
		if (!Regex.IsMatch(script, @"^(begin\s*end\.)?$", RegexOptions.IgnoreCase))
			FScript = script;
		BuildDataSets();
		BuildParameters();
		BuildDialogs();
		var first = true;
		foreach (var page in APlan.Report.ReportPages)
		{
			// The new Report already has a page at index 0, which takes the first FRX page;
			// further pages are appended.
			var target = first ? FTarget[0] : FTarget.AddPage();
			first = false;
			BuildPage(page, target);
		}
		BuildScript();
		ATarget.LoadFromText(FTarget.SaveToText());
	}

	//Code der Datei übersetzen; Ereignisse, deren Funktion das Skript nicht enthält, werden gelöst
	private void BuildScript()
	{
		bool Defined(string AName)
		{ return Regex.IsMatch(FTarget.Code, @"^def\s+" + Regex.Escape(AName) + @"\s*\(", RegexOptions.Multiline); }

		if (FScript != "")
		{
			var names = new Dictionary<string, ReportElement>(StringComparer.OrdinalIgnoreCase);
			for (var i = 0; i < FTarget.ParameterCount; i++)
				names[FTarget.Parameters(i).Name] = null;
			foreach (var element in Elements())
				names[element.Name] = element;
			for (var i = 0; i < FTarget.Data.Count; i++)
				names.TryAdd(FTarget.Data[i].Name, FTarget.Data[i]);
			foreach (var item in FSources)
				names.TryAdd(item.Key, item.Value);
			var converter = new PascalConverter(DataSetName, names) {Inputs = FInputs,
				StartCalls = FStartCalls};
			FTarget.Code = converter.Convert(FScript);
			FPlan.Messages.AddRange(converter.Messages);
		}
		for (var i = 0; i < FTarget.ParameterCount; i++)
		{
			var parameter = FTarget.Parameters(i);
			var change = parameter.GetEvent(ReportEvent.evChange);
			if (change != "" && !Defined(change))
			{
				FPlan.Messages.Add($"{parameter.Name}: OnChange \"{change}\" steht nicht im Skript, Zuordnung gelöst");
				parameter.SetEvent(ReportEvent.evChange, "");
			}
		}
		if (FTarget.OnInput != "" && !Defined(FTarget.OnInput))
		{
			FPlan.Messages.Add($"OnShow \"{FTarget.OnInput}\" steht nicht im Skript, Zuordnung gelöst");
			FTarget.OnInput = "";
		}
		foreach (var element in Elements())
			foreach (ReportEvent type in Enum.GetValues(typeof(ReportEvent)))
				if (element.GetEvent(type) != ""
					&& !Regex.IsMatch(FTarget.Code, @"^def\s+"
					+ Regex.Escape(element.GetEvent(type)) + @"\s*\(", RegexOptions.Multiline))
				{
					FPlan.Messages.Add($"{element.Name}: {ReportElementsConst.EVENT_NAME[(int)type]} \"{element.GetEvent(type)}\" steht nicht im Skript, Zuordnung gelöst");
					element.SetEvent(type, "");
				}
	}

	/// <summary>
	/// Yields each page, then each band of that page, then each item of that band, in page and band
	/// order.
	/// </summary>
	private IEnumerable<ReportElement> Elements()
	{
		for (var page = 0; page < FTarget.PageCount; page++)
		{
			yield return FTarget[page];
			for (var band = 0; band < FTarget[page].BandCount; band++)
			{
				yield return FTarget[page][band];
				for (var view = 0; view < FTarget[page][band].ItemCount; view++)
					yield return FTarget[page][band].Items(view);
			}
		}
	}

	/// <summary>
	/// Falls back to a plan message prefixed with the object's name when the object has no plan
	/// item.
	/// </summary>
	private void Note(FrxObject ASource, string AText)
	{
		if (FItems.TryGetValue(ASource, out var item))
			item.Notes.Add(AText);
		else
			FPlan.Messages.Add($"{ASource.Name}: {AText}");
	}

	private static double Mm(double APixel)
	{ return Math.Round(FrxUnits.PxToMm(APixel), 2); }

	/// <summary>
	/// Empty names are ignored. If Rename refuses a name that is already taken, the element keeps
	/// its current name and a message reports it.
	/// </summary>
	private void SetName(ReportElement AElement, string AName)
	{
		if (AName != "" && !FTarget.Rename(AElement, AName))
			FPlan.Messages.Add($"{AName}: Name ist schon vergeben, heißt jetzt {AElement.Name}");
	}

	/// <summary>
	/// A missing key gives an empty string.
	/// </summary>
	private string Property(FrxObject AObject, string AKey)
	{ return AObject.Props.TryGetValue(AKey, out var value) ? value : ""; }

	/// <summary>
	/// Copies the OnBeforePrint and OnAfterPrint handler names; BuildScript later clears any of
	/// them that has no matching def.
	/// </summary>
	private void SetEvents(ReportElement AElement, FrxObject ASource)
	{
		AElement.SetEvent(ReportEvent.evBeforePrint, Property(ASource, "OnBeforePrint"));
		AElement.SetEvent(ReportEvent.evAfterPrint, Property(ASource, "OnAfterPrint"));
	}

	private void BuildDataSets()
	{
		foreach (var item in FPlan.Report.DataSets)
		{
			ReportDataSet dataset;
			// A data set becomes a query when it has SQL or a table name, or when its class name
			// ends with Query even with empty SQL. A table name alone gives SELECT * FROM that
			// table.
			if (item.Sql != "" || item.TableName != ""
				|| item.ClassName.EndsWith("Query", StringComparison.Ordinal))
			{
				var query = FTarget.AddQuery();
				query.SQL = item.Sql != "" ? item.Sql
					: (item.TableName != "" ? $"SELECT * FROM {item.TableName}" : "");
				dataset = query;
			}
			else
			{
				// Other data sets become a memory table whose fields are gathered from
				// Name."Field" references in the pages; the plan item is retargeted to
				// ReportMemory.
				dataset = AddMemory(item.Name, item.UserName);
				Note(item, "ohne SQL (Daten kommen aus dem Programm): als Memory-Tabelle angelegt");
				if (FItems.TryGetValue(item, out var plan))
				{
					plan.Target = FrxTarget.tgMemory;
					plan.Detail = "ReportMemory";
				}
			}
			// The data set is entered under both UserName and Name; TryAdd keeps the first data
			// set when two share a name.
			SetName(dataset, item.UserName);
			FSources.TryAdd(item.UserName, dataset);
			FSources.TryAdd(item.Name, dataset);
		}
		// Master links need every data set to exist, so they run in a second pass. Only
		// query-to-query links are set, and an EReportData raised by the assignment becomes a
		// note.
		foreach (var item in FPlan.Report.DataSets)
		{
			var source = item.MasterSource != "" ? item.MasterSource : Property(item, "Master");
			if (source == "")
				continue;
			// The key exists after the first pass; on a name clash it refers to the first data set
			// with that name.
			if (FSources[item.Name] is ReportQuery query)
			{
				try
				{
					if (FSources.TryGetValue(source, out var master) && master is ReportQuery masterQuery)
						query.Master = masterQuery;
					else
						Note(item, $"Master \"{source}\" nicht gefunden");
				}
				catch (EReportData Error)
				{ Note(item, Error.Message); }
			}
		}
		//Datenquellen, die Bänder nennen, aber die Datei nicht definiert, als leere Memory-Tabelle
		foreach (var name in FPlan.Report.ReportPages.SelectMany(P => P.Bands).Where(B => B.IsDataBand)
			.Select(B => BandSource(B)).Concat(FPlan.Report.DataSetNames))
			if (name != "" && !FSources.ContainsKey(name))
			{
				// Names come from the data bands and from the report's DataSetNames. Each missing
				// name is created once, because it goes into FSources right away.
				var memory = AddMemory(name);
				SetName(memory, name);
				FSources[name] = memory;
			}
		//Parameter der Abfragen, die die Datei nirgends als Variable hat
		foreach (var item in FPlan.Report.DataSets)
		{
			// Only queries have parameters here, so memory tables are skipped.
			if (FSources[item.Name] is not ReportQuery query)
				continue;
			foreach (var name in query.Params())
			{
				// A query parameter is already covered when a variable or an existing parameter
				// has that name, ignoring case.
				if (FPlan.Report.Variables.Any(V => ReportUtils.SameText(V.Name.Trim(), name)))
					continue;
				if (HasParameter(name))
					continue;
				// If the master query's SQL contains the name as a whole word (no letter, digit or
				// underscore on either side), the value is expected from that master field and
				// only a note is added. Otherwise an empty report parameter is created. Example:
				// :CustNo with the master SQL SELECT CustNo FROM T gives just the note.
				if (query.Master != null && Regex.IsMatch(query.Master.SQL,
					@"(?<![\p{L}\p{Nd}_])" + Regex.Escape(name) + @"(?![\p{L}\p{Nd}_])",
					RegexOptions.IgnoreCase))
					Note(item, $"Parameter :{name} kommt aus dem gleichnamigen Feld von {query.Master.Name}");
				else
				{
					SetName(FTarget.AddParameter(), name);
					Note(item, $"Parameter :{name} als Bericht-Parameter angelegt, Wert eintragen");
				}
			}
		}
	}

	private bool HasParameter(string AName)
	{
		for (var i = 0; i < FTarget.ParameterCount; i++)
			if (ReportUtils.SameText(FTarget.Parameters(i).Name, AName))
				return true;
		return false;
	}

	//Quell-Name eines Datenbands
	private static string BandSource(FrxBand ABand)
	{ return ABand.DataSetName != "" ? ABand.DataSetName : ABand.DataSet; }

	//ANames: Name und UserName der Datenquelle; der Feldname wird unabhängig von Groß und Klein gesucht
	private ReportMemory AddMemory(params string[] ANames)
	{
		var Fields = new List<string>();

		void Collect(FrxObject AObject)
		{
			foreach (var value in AObject.Props.Values)
				foreach (var name in ANames)
					if (name != "")
						foreach (Match match in Regex.Matches(value, @"(?<![\p{L}\p{Nd}_])"
							+ Regex.Escape(name) + @"\.""([^"":,]+)""", RegexOptions.IgnoreCase))
							if (!Fields.Contains(match.Groups[1].Value, StringComparer.OrdinalIgnoreCase))
								Fields.Add(match.Groups[1].Value);
			foreach (var view in AObject.Children)
				Collect(view);
		}
		foreach (var page in FPlan.Report.ReportPages)
			Collect(page);
		var result = FTarget.AddMemory();
		result.Fields = string.Join(", ", Fields.Select(F => F + ": Text"));
		return result;
	}

	/// <summary>
	/// Creates one parameter for each non-category variable with a non-empty name. Quoted text is
	/// unquoted. A number with a comma or a dot becomes pkNumber and keeps its raw text, so 1,5 is
	/// stored as "1,5". Other expressions get a parameter with no value.
	/// </summary>
	private void BuildParameters()
	{
		foreach (var item in FPlan.Report.Variables)
		{
			var name = item.Name.Trim();
			if (item.IsCategory || name == "")
				continue;
			var parameter = FTarget.AddParameter();
			SetName(parameter, name);
			var value = item.Value.Trim();
			if (value.Length >= 2 && value[0] == '\'' && value[^1] == '\'')
				parameter.Value = value.Substring(1, value.Length - 1 - 1).Replace("''", "'");
			else if (double.TryParse(value.Replace(',', '.'), NumberStyles.Float,
				CultureInfo.InvariantCulture, out _))
			{
				parameter.Kind = ParameterKind.pkNumber;
				parameter.Value = value;
			}
		}
	}

	//Papiermaß der Vorlage; Hochformat und Querformat gelten als dasselbe Maß
	private static PaperSize PaperOf(FrxPage APage, out bool ALandscape)
	{
		bool Same(double A, double B)
		{ return Math.Abs(A - B) <= 1.0; }

		for (var index = 0; index < 12; index++)
		{
			var info = ReportConst.PAPER_INFO[index];
			ALandscape = Same(APage.PaperWidth, info.Height) && Same(APage.PaperHeight, info.Width);
			if (ALandscape || Same(APage.PaperWidth, info.Width) && Same(APage.PaperHeight, info.Height))
				return (PaperSize)index;
		}
		ALandscape = false;
		return PaperSize.psCustom;
	}

	private void BuildPage(FrxPage APage, ReportPage ATarget)
	{
		SetName(ATarget, APage.Name);
		SetEvents(ATarget, APage);
		ATarget.PaperSize = PaperOf(APage, out var landscape);
		if (ATarget.PaperSize == PaperSize.psCustom)
		{
			ATarget.CustomWidth = APage.PaperWidth;
			ATarget.CustomHeight = APage.PaperHeight;
		}
		ATarget.Orientation = landscape ? PaperOrientation.orLandscape
			: PaperOrientation.orPortrait;
		ATarget.EndlessHeight = APage.EndlessHeight;
		// All four margins are set to zero before the real values, so each real value is assigned
		// while the others are zero.
		ATarget.MarginLeft = 0;
		ATarget.MarginTop = 0;
		ATarget.MarginRight = 0;
		ATarget.MarginBottom = 0;
		ATarget.MarginLeft = APage.LeftMargin;
		ATarget.MarginTop = APage.TopMargin;
		ATarget.MarginRight = APage.RightMargin;
		ATarget.MarginBottom = APage.BottomMargin;
		// OrderBy is stable, so bands of equal rank keep their order from the file.
		var Bands = APage.Bands.OrderBy(B => RankOf(B.Kind)).ToList();
		var Order = new List<FrxBand>();
		// Holds the names that some band gives as its child, ignoring case.
		var targets = new HashSet<string>(Bands.Where(B => B.ChildName != "").Select(B => B.ChildName),
			StringComparer.OrdinalIgnoreCase);

		// Adds the band, then follows ChildName to the child band of that name, so each chain
		// stays in one piece. The Contains check stops the walk at bands already placed, which
		// also ends cycles.
		void AddChain(FrxBand ABand)
		{
			if (Order.Contains(ABand))
				return;
			Order.Add(ABand);
			var child = Bands.FirstOrDefault(B => B.Kind == FrxBandKind.bkChild
				&& ABand.ChildName != "" && ReportUtils.SameText(B.Name, ABand.ChildName));
			if (child != null)
				AddChain(child);
		}
		//Ein Child, das Ziel einer Kette ist, kommt erst mit seinem Band
		foreach (var band in Bands)
			if (band.Kind != FrxBandKind.bkChild || !targets.Contains(band.Name))
				AddChain(band);
		// The second pass places children that no chain reached, for example two children that
		// name each other, in rank order.
		foreach (var band in Bands)
			AddChain(band);
		// Gathers the page's free views plus the views of overlay bands for BuildFree; overlay
		// bands produce no band of their own.
		var views = new List<FrxView>(APage.FreeViews);
		for (var loop = 0; loop < Order.Count; loop++)
		{
			var band = Order[loop];
			if (band.Kind == FrxBandKind.bkOverlay)
			{
				views.AddRange(band.Views);
				continue;
			}
			// BuildBand needs the whole order and the index to find chain starts, data bands and
			// group partners.
			BuildBand(Order, loop, ATarget);
		}
		BuildFree(views, ATarget);
	}

	private static bool IsDetail(FrxBand ABand)
	{ return ABand.IsDataBand && ABand.Kind != FrxBandKind.bkMasterData; }

	//Ob ein Band zum Block eines Detail-Datenbands unter einem Master-Band gehört
	private static bool InDetail(List<FrxBand> AOrder, int AIndex)
	{
		// Bands before the first master band never belong to a detail block. Example order Master,
		// GroupHeader, Detail, GroupFooter: the group header has a detail band ahead, so it
		// belongs. The group footer has none ahead, but counting back finds a detail band and one
		// group header in the block against zero earlier group footers, so it belongs too.
		var item = AOrder[AIndex];
		var inMaster = false;
		for (var back = AIndex - 1; back >= 0; back--)
			if (AOrder[back].Kind == FrxBandKind.bkMasterData)
			{
				inMaster = true;
				break;
			}
		if (!inMaster)
			return false;
		//Folgt bis zum nächsten Master-Band ein Detail-Band, gehört das Band zu dessen Block
		for (var ahead = AIndex + 1; ahead < AOrder.Count
			&& AOrder[ahead].Kind != FrxBandKind.bkMasterData; ahead++)
			if (IsDetail(AOrder[ahead]))
				return true;
		if (item.Kind is FrxBandKind.bkGroupHeader or FrxBandKind.bkHeader)
			return false;
		//Ein Footer gehört zum Block, solange im Block noch ein Header seiner Art ohne Footer steht
		var hasDetail = false;
		var found = 0;
		var expected = 0;
		// No lower-bound check is needed, because the first loop proved that a master band lies
		// before AIndex and this walk stops there. For every kind except a plain footer, the
		// partner counted is the group header.
		for (var back = AIndex - 1; AOrder[back].Kind != FrxBandKind.bkMasterData; back--)
		{
			if (IsDetail(AOrder[back]))
				hasDetail = true;
			if (AOrder[back].Kind == item.Kind)
				found++;
			if (AOrder[back].Kind == (item.Kind == FrxBandKind.bkFooter
				? FrxBandKind.bkHeader : FrxBandKind.bkGroupHeader)
				&& InDetail(AOrder, back))
				expected++;
		}
		return hasDetail && found < expected;
	}

	//Datenband, zu dem ein Band gehört; ein Footer sucht nach oben, die anderen Bänder nach unten
	private static FrxBand DataBandOf(List<FrxBand> AOrder, int AIndex)
	{
		var detail = InDetail(AOrder, AIndex);
		//Ein Footer im Detail-Block gehört zum Datenband seines Headers
		if (detail && IsFooter(AOrder[AIndex].Kind))
		{
			// Footers and headers pair like brackets: walking back, each footer of the same kind
			// skips one header, and the first header not skipped supplies the data band. Example:
			// H1, H2, F2, F1 in one block; for F1 the walk meets F2 (found 1), then H2 (found
			// drops to 0), then H1 with found 0, so F1 uses H1's data band.
			var partKind = AOrder[AIndex].Kind == FrxBandKind.bkFooter
				? FrxBandKind.bkHeader : FrxBandKind.bkGroupHeader;
			var found = 0;
			for (var before = AIndex - 1; before >= 0
				&& AOrder[before].Kind != FrxBandKind.bkMasterData; before--)
				if (AOrder[before].Kind == AOrder[AIndex].Kind)
					found++;
				else if (AOrder[before].Kind == partKind)
				{
					if (found-- == 0)
						return DataBandOf(AOrder, before);
				}
		}
		// Outside a detail block, the nearest master band in the search direction is returned;
		// inside one, the nearest detail band without passing a master band. Null when none is
		// found.
		var step = IsFooter(AOrder[AIndex].Kind) ? -1 : 1;
		for (var loop = AIndex + step; loop >= 0 && loop < AOrder.Count; loop += step)
		{
			if (detail ? IsDetail(AOrder[loop]) : AOrder[loop].Kind == FrxBandKind.bkMasterData)
				return AOrder[loop];
			if (detail && AOrder[loop].Kind == FrxBandKind.bkMasterData)
				break;
		}
		return null;
	}

	//Erstes Band der Kette, wenn AIndex auf einem Child steht, sonst AIndex selbst
	private static int ChainStart(List<FrxBand> AOrder, int AIndex)
	{
		// Example: for the order Data, Child, Child, index 2 gives 0; index 0 is returned even
		// when it is itself a child.
		while (AIndex > 0 && AOrder[AIndex].Kind == FrxBandKind.bkChild)
			AIndex--;
		return AIndex;
	}

	//Gruppenbedingung eines Bands; ein Gruppen-Fuß nimmt die Bedingung seines Kopfs
	private string GroupOf(List<FrxBand> AOrder, int AIndex)
	{
		if (AOrder[AIndex].Kind == FrxBandKind.bkGroupHeader)
			return Condition(AOrder[AIndex]);
		// Group footers are matched to earlier group headers of the same data band. The earlier
		// group footers of that band have used up the innermost headers, and this footer takes the
		// innermost one that is left. Example: headers at indexes 2 and 3 and no earlier footer
		// give index 3; the next footer, with one footer before it, gets index 2.
		var data = DataBandOf(AOrder, AIndex);
		if (data == null)
			return "";
		//Die Füße davor belegen die innersten Köpfe, dieser Fuß nimmt den nächsten davon
		var foots = 0;
		for (var before = 0; before < AIndex; before++)
			if (AOrder[before].Kind == FrxBandKind.bkGroupFooter
				&& ReferenceEquals(DataBandOf(AOrder, before), data))
				foots++;
		var heads = new List<int>();
		for (var before = 0; before < AIndex; before++)
			if (AOrder[before].Kind == FrxBandKind.bkGroupHeader
				&& ReferenceEquals(DataBandOf(AOrder, before), data))
				heads.Add(before);
		// With as many earlier footers as headers, this footer is left without a group.
		if (foots >= heads.Count)
		{
			Note(AOrder[AIndex], "Gruppen-Fuß ohne passenden Kopf, druckt einmal am Ende der Liste");
			return "";
		}
		return Condition(AOrder[heads[^(foots + 1)]]);
	}

	/// <summary>
	/// Returns null for a null band and for a source name that FSources does not contain.
	/// </summary>
	private ReportDataSet DataOf(FrxBand ABand)
	{
		return ABand != null ? FSources.GetValueOrDefault(BandSource(ABand)) : null;
	}

	//Stufe eines Datenbands: Master-Band 0, die Detail-Bänder darunter höher
	private static int Level(FrxBandKind AKind)
	{ return (int)AKind - 6; }

	/// <summary>
	/// Links a detail band's data set to the data set of the nearest earlier data band with a lower
	/// Level. Nothing happens when there is no such band, when both sets are the same, or when the
	/// parent already sits in the MasterSource chain. A memory table without a master gets the
	/// parent as master. So does a query without a master and without parameters, when the parent
	/// is a query. Either link adds a note asking for the key fields; any other case gets only a
	/// note. An EReportData from the assignment becomes a note.
	/// </summary>
	private void LinkDetail(List<FrxBand> AOrder, int AIndex, ReportDataSet AData)
	{
		FrxBand outer = null;
		for (var back = AIndex - 1; back >= 0 && outer == null; back--)
			if (AOrder[back].IsDataBand && Level(AOrder[back].Kind) < Level(AOrder[AIndex].Kind))
				outer = AOrder[back];
		var parent = DataOf(outer);
		if (parent == null || ReferenceEquals(parent, AData))
			return;
		for (var source = AData.MasterSource; source != null; source = source.MasterSource)
			if (ReferenceEquals(source, parent))
				return;
		try
		{
			if (AData is ReportMemory memory && memory.Master == null)
				memory.Master = parent;
			else if (AData is ReportQuery query && query.Master == null
				&& parent is ReportQuery parentQuery && query.Params().Length == 0)
				query.Master = parentQuery;
			else
			{
				Note(AOrder[AIndex], $"{AData.Name} ist nicht mit {parent.Name} verknüpft, bitte prüfen");
				return;
			}
			Note(AOrder[AIndex], $"Verknüpfung fehlt in der Datei: {parent.Name} als Master von {AData.Name} eingetragen, die Felder dazu bitte ergänzen");
		}
		catch (EReportData Error)
		{ Note(AOrder[AIndex], Error.Message); }
	}

	/// <summary>
	/// Lists the footer kinds; they search upward for their data band in DataBandOf.
	/// </summary>
	private static bool IsFooter(FrxBandKind AKind)
	{ return AKind is FrxBandKind.bkReportSummary or FrxBandKind.bkPageFooter
		or FrxBandKind.bkColumnFooter or FrxBandKind.bkGroupFooter or FrxBandKind.bkFooter; }

	//Reihenfolge der Bandarten: Titel, Seitenkopf, übrige Bänder, Schlusssumme, Seitenfuß
	private static int RankOf(FrxBandKind AKind)
	{ return AKind switch
	{
		FrxBandKind.bkReportTitle => 0,
		FrxBandKind.bkPageHeader or FrxBandKind.bkColumnHeader => 1,
		FrxBandKind.bkReportSummary => 3,
		FrxBandKind.bkPageFooter or FrxBandKind.bkColumnFooter => 4,
		_ => 2
	}; }

	/// <summary>
	/// Non-master data kinds, children and unknown kinds become a data band when they are the first
	/// band of the page, and a child band otherwise. Column bands map to page bands.
	/// </summary>
	private static BandType TypeOf(FrxBandKind AKind, bool AFirst)
	{ return AKind switch
	{
		FrxBandKind.bkReportTitle => BandType.btReportHeader,
		FrxBandKind.bkReportSummary => BandType.btReportFooter,
		FrxBandKind.bkPageHeader or FrxBandKind.bkColumnHeader => BandType.btPageHeader,
		FrxBandKind.bkPageFooter or FrxBandKind.bkColumnFooter => BandType.btPageFooter,
		FrxBandKind.bkGroupHeader or FrxBandKind.bkHeader => BandType.btHeader,
		FrxBandKind.bkGroupFooter or FrxBandKind.bkFooter => BandType.btFooter,
		FrxBandKind.bkMasterData => BandType.btData,
		_ => AFirst ? BandType.btData : BandType.btChild
	}; }

	/// <summary>
	/// Creates the band directly in the page's list with a unique name and a height of at least 1
	/// mm; the caller then renames it with SetName.
	/// </summary>
	private static ReportBand NewBand(ReportPage APage, BandType AType, double AHeight)
	{
		var result = new ReportBand(APage);
		result.FType = AType;
		result.Name = APage.Report.UniqueName(result);
		result.SetHeightDirect(Math.Max(1, AHeight));
		APage.FBands.Add(result);
		return result;
	}

	private void BuildBand(List<FrxBand> AOrder, int AIndex, ReportPage APage)
	{
		var source = AOrder[AIndex];
		var height = Mm(source.Height);
		// The height grows to fit the supported views, and a line's 0.1 mm minimum height is not
		// counted. Example: a 20 mm band with a memo at top 15 and height 8 needs 23 mm and gets a
		// note; differences up to 0.02 mm stay silent.
		var needed = height;
		foreach (var view in source.Views)
			if (Supported(view))
			{
				Bounds(view, out _, out var top, out _, out var viewHeight);
				needed = Math.Max(needed, top + viewHeight - (view is FrxLine ? 0.1 : 0));
			}
		needed = Math.Round(needed, 2);
		if (needed > height + 0.02)
			Note(source, $"Höhe von {height:0.##} auf {needed:0.##} mm vergrößert, Elemente ragten über das Band hinaus");
		// NewBand raises any height below 1 mm to 1 mm; this line only reports it.
		if (height < 1)
			Note(source, $"Höhe {height:0.##} mm, mindestens {1:0.##} mm");
		// A child takes the band type of its chain's first band, so a child after a page header
		// becomes a page header, while a child after a data band stays a child.
		var chainStart = ChainStart(AOrder, AIndex);
		var type = TypeOf(AOrder[chainStart].Kind, APage.BandCount == 0);
		if (chainStart != AIndex && type == BandType.btData)
			type = BandType.btChild;
		var band = NewBand(APage, type, needed);
		SetName(band, source.Name);
		band.Visible = source.Visible;
		SetEvents(band, source);
		// For bands with HasGroup, the band takes the data set of the data band it belongs to, and
		// group bands also take their condition; only headers can repeat on a new page.
		if (band.HasGroup)
		{
			//Header und Footer bekommen die Datenquelle ihres Datenbands, Gruppenbänder dazu die Bedingung
			band.DataSet = DataOf(DataBandOf(AOrder, chainStart));
			if (AOrder[chainStart].Kind is FrxBandKind.bkGroupHeader or FrxBandKind.bkGroupFooter)
				band.FGroup = GroupOf(AOrder, chainStart);
			band.FRepeat = band.Type == BandType.btHeader
				&& AOrder[chainStart].ReprintOnNewPage;
		}
		else if (AOrder[chainStart].IsDataBand)
		{
			var dataset = DataOf(AOrder[chainStart]);
			if (dataset != null)
			{
				//Ein Detail-Block druckt je Datensatz seines Datenbands
				if (chainStart == AIndex && IsDetail(source))
					LinkDetail(AOrder, AIndex, dataset);
				band.DataSet = dataset;
				// A first-of-chain data band that got the child type, and that the page's Tree
				// does not report as a row, gets a note.
				if (chainStart == AIndex && band.Type == BandType.btChild && !APage.Tree.IsRow(band))
					Note(source, "hat dieselbe Datenquelle wie ein Band darüber und druckt deshalb einmal je Datensatz");
			}
		}
		foreach (var view in source.Views)
			BuildView(view, band, 0);
	}

	//Bedingung der Datei in einen Ausdruck des Reports
	private string Condition(FrxBand ASource)
	{
		// An empty condition, or one ending in ."" (an empty field name), gives no group and a
		// note.
		var text = ASource.Condition.Trim();
		//Leere Bedingung oder leeres Feld
		if (text == "" || text.EndsWith(@".""""", StringComparison.Ordinal))
		{
			Note(ASource, "Bedingung fehlt, vor der Ausgabe eintragen");
			return "";
		}
		// The outer brackets are trimmed before conversion. When the whole expression cannot be
		// converted, the convertible <field> parts are joined with | instead, and the group
		// changes with those fields.
		var converted = FrxText.Convert(text.Trim('[', ']'), DataSetName);
		if (converted == null)
		{
			//Sonst wechselt die Gruppe mit den <Feldern> der Bedingung
			converted = string.Join("|", Regex.Matches(text, @"<([^<>]+)>")
				.Select(M => FrxText.Convert(M.Groups[1].Value, DataSetName)).Where(T => T != null));
			Note(ASource, $"Bedingung \"{text}\" wird nicht ausgewertet"
				+ (converted != "" ? $", stattdessen wechselt die Gruppe mit {converted}" : ""));
		}
		return converted;
	}

	//Name der Datenquelle im Bericht zu dem Namen, den sie in der Datei hat
	private string DataSetName(string AName)
	{
		// Lookup order: data set names in FSources, then data band names mapped to the band's data
		// set, and otherwise AName unchanged.
		if (FSources.TryGetValue(AName, out var dataset))
			return dataset.Name;
		//Bandname, weil eine Bedingung [BandName."Feld"] am Band der Datenquelle hängt
		var band = FPlan.Report.ReportPages.SelectMany(P => P.Bands)
			.FirstOrDefault(B => B.IsDataBand && ReportUtils.SameText(B.Name, AName));
		if (band == null || !FSources.TryGetValue(BandSource(band), out dataset))
			return AName;
		return dataset.Name;
	}

	//Freie Elemente der Seite in ein eigenes Band nach den Kopf-Bändern
	private void BuildFree(List<FrxView> AViews, ReportPage APage)
	{
		// Only supported views count. The band spans from the highest top to the lowest bottom of
		// the views, and each view moves up by that top; on a page without bands the top stays 0.
		// Example: views spanning 40 to 55 mm give a 15 mm band, and the view at 40 sits at 0
		// inside it.
		AViews = AViews.Where(V => Supported(V)).ToList();
		if (AViews.Count == 0)
			return;
		var top = double.MaxValue;
		var bottom = 0.0;
		foreach (var view in AViews)
		{
			Bounds(view, out _, out var viewTop, out _, out var viewHeight);
			top = Math.Min(top, viewTop);
			bottom = Math.Max(bottom, viewTop + viewHeight);
		}
		//Ohne Bänder behalten die Elemente ihre Lage
		if (APage.BandCount == 0)
			top = 0;
		var band = NewBand(APage, BandType.btData, Math.Round(bottom - top, 2));
		APage.FBands.Remove(band);
		// NewBand appended the band; here it moves to just after the bands whose BandRank is at
		// most 1.
		APage.FBands.Insert(APage.FBands.Count(B => ReportPage.BandRank(B) <= 1), band);
		foreach (var view in AViews)
			BuildView(view, band, top);
	}

	/// <summary>
	/// Lists the view types that BuildView turns into elements; all others are skipped when
	/// building.
	/// </summary>
	private static bool Supported(FrxView AView)
	{ return AView is FrxMemo or FrxPicture or FrxBarcode or FrxChart or FrxLine
		or FrxShape or FrxCheckBox or FrxGradient or FrxRich; }

	//Lage und Größe in mm, mit positiver Breite und Höhe und einer Mindestgröße
	private static void Bounds(FrxView AView, out double ALeft, out double ATop,
		out double AWidth, out double AHeight)
	{
		ALeft = Mm(AView.Left);
		ATop = Mm(AView.Top);
		AWidth = Mm(AView.Width);
		AHeight = Mm(AView.Height);
		// A negative width or height moves the origin, so left 50 with width -20 gives left 30
		// with width 20.
		if (AWidth < 0)
		{
			ALeft += AWidth;
			AWidth = -AWidth;
		}
		if (AHeight < 0)
		{
			ATop += AHeight;
			AHeight = -AHeight;
		}
		// Lines may be as thin as 0.1 mm; other views are at least 1 mm each way.
		var minimum = AView is FrxLine ? 0.1 : 1;
		// A straight line keeps only its longer side, so a 40 x 0.3 mm line becomes 40 x 0.1 after
		// the minimum is applied.
		if (AView is FrxLine { Diagonal: false })
		{
			if (AWidth >= AHeight)
				AHeight = 0;
			else
				AWidth = 0;
		}
		AWidth = Math.Max(AWidth, minimum);
		AHeight = Math.Max(AHeight, minimum);
	}

	private void BuildView(FrxView AView, ReportBand ABand, double AOffset)
	{
		ReportItem element = AView switch
		{
			FrxMemo memo => BuildMemo(memo, ABand),
			FrxRich rich => BuildRich(rich, ABand),
			FrxPicture picture => new ReportImage(ABand) {Data = picture.PictureBytes},
			FrxBarcode barcode => BuildBarcode(barcode, ABand),
			FrxChart chart => BuildChart(chart, ABand),
			FrxLine line => BuildLine(line, ABand),
			FrxShape shape => BuildShape(shape, ABand),
			FrxCheckBox checkBox => new ReportShape(ABand) {Fill = checkBox.FillColor},
			FrxGradient gradient => new ReportShape(ABand) {LineWidth = 0,
				Fill = gradient.BeginColor},
			_ => null
		};
		// Unsupported view types add nothing to the band.
		if (element == null)
			return;
		// A unique name is set before the element joins the band; SetName then tries the name from
		// the file.
		element.Name = FTarget.UniqueName(element);
		ABand.FItems.Add(element);
		SetName(element, AView.Name);
		SetEvents(element, AView);
		Bounds(AView, out var left, out var top, out var width, out var height);
		// AOffset is the top of the free-view band in page coordinates, and 0 for views inside a
		// band.
		top = Math.Round(top - AOffset, 2);
		element.SetBounds(left, top, width, height);
		// SetBounds may move or shrink the element to fit the band; a change of more than 0.11 mm
		// in any value gets a note.
		if (Math.Abs(element.Left - left) > 0.11 || Math.Abs(element.Top - top) > 0.11
			|| Math.Abs(element.Width - width) > 0.11 || Math.Abs(element.Height - height) > 0.11)
			Note(AView, "ragte über das Band hinaus, in die Fläche verschoben oder gekürzt");
		// Flags aggregate text placed in any kind of header band.
		if (ABand.Type is BandType.btHeader or BandType.btReportHeader or BandType.btPageHeader
			&& element is ReportText label
			&& Regex.IsMatch(label.Text, @"\[(Sum|Avg|Min|Max|Count)\("))
			Note(AView, "Summe in einem Header, dort stehen die Datensätze noch nicht fest; bleibt als Text stehen");
		element.Visible = AView.Visible;
	}

	/// <summary>
	/// The point size is rounded by ReportUtils.Round and kept at least 1, an empty colour becomes
	/// black, and strike-out is not carried over.
	/// </summary>
	private static ReportFont FontOf(FrxFont AFont)
	{
		var style = FontStyle.Regular;
		if (AFont.Bold)
			style |= FontStyle.Bold;
		if (AFont.Italic)
			style |= FontStyle.Italic;
		if (AFont.Underline)
			style |= FontStyle.Underline;
		return new ReportFont {Name = AFont.Name, Size = Math.Max(1, ReportUtils.Round(AFont.PointSize)),
			Style = style, Color = AFont.Color == Color.Empty ? Color.Black : AFont.Color};
	}

	/// <summary>
	/// Converts the frame width to mm, rounded to two decimals and at least 0.05 mm.
	/// </summary>
	private static double LineMm(FrxFrame AFrame)
	{ return Math.Max(0.05, Math.Round(FrxUnits.PxToMm(AFrame.Width), 2)); }

	//Feld der Datei als [Quelle.Feld]
	private string FieldOf(FrxView AView)
	{
		var name = AView.DataSetName != "" ? AView.DataSetName : AView.DataSet;
		// Returns empty when either the field or the data set name is missing.
		if (AView.DataField == "" || name == "")
			return "";
		return $"[{DataSetName(name)}.{AView.DataField}]";
	}

	private ReportText BuildMemo(FrxMemo AMemo, ReportBand ABand)
	{
		// One trailing CRLF is removed, and the memo's own ExpressionDelimiters property is passed
		// to ConvertText.
		var text = AMemo.Text.EndsWith("\r\n", StringComparison.Ordinal)
			? AMemo.Text[..^2] : AMemo.Text;
		text = FrxText.ConvertText(text, Property(AMemo, "ExpressionDelimiters"), DataSetName);
		// An empty text falls back to the memo's data field, written as [Source.Field].
		if (text == "")
			text = FieldOf(AMemo);
		// The return value is ignored here, because PlanMemo already records a format that could
		// not be converted.
		FrxText.ConvertFormat(AMemo.DisplayKind, AMemo.DisplayFormat, out var format, out var formatText);
		var frame = AMemo.Frame;
		// Maps the frame sides bit by bit to ReportSides.
		var sides = ReportSides.sdNone;
		if ((frame.Sides & FrxFrameSides.ftLeft) != 0)
			sides |= ReportSides.sdLeft;
		if ((frame.Sides & FrxFrameSides.ftTop) != 0)
			sides |= ReportSides.sdTop;
		if ((frame.Sides & FrxFrameSides.ftRight) != 0)
			sides |= ReportSides.sdRight;
		if ((frame.Sides & FrxFrameSides.ftBottom) != 0)
			sides |= ReportSides.sdBottom;
		var result = new ReportText(ABand)
		{
			Text = text,
			FormatKind = format,
			Format = formatText,
			Font = FontOf(AMemo.Font),
			Align = AMemo.HAlign switch
			{
				FrxHAlign.haRight => ReportAlign.alRight,
				FrxHAlign.haCenter => ReportAlign.alCenter,
				_ => ReportAlign.alLeft
			},
			VAlign = AMemo.VAlign switch
			{
				FrxVAlign.vaCenter => ReportVAlign.alMiddle,
				FrxVAlign.vaBottom => ReportVAlign.alBottom,
				_ => ReportVAlign.alTop
			},
			WordWrap = AMemo.WordWrap,
			Frame = sides,
			FrameWidth = LineMm(frame),
			FrameColor = frame.Color == Color.Empty ? Color.Black : frame.Color,
			Fill = AMemo.FillColor
		};
		return result;
	}

	private ReportText BuildRich(FrxRich ARich, ReportBand ABand)
	{
		// A RichTextBox turns the RTF into plain text. CRLFs are normalised, trailing newlines are
		// dropped and line breaks use Environment.NewLine. Unreadable RTF (ArgumentException)
		// leaves an empty text and a note.
		var plain = "";
		try
		{
			using var viewer = new RichTextBox();
			viewer.Rtf = ARich.Rtf;
			plain = viewer.Text.Replace("\r\n", "\n").TrimEnd('\n').Replace("\n", Environment.NewLine);
		}
		catch (ArgumentException)
		{ Note(ARich, "RTF-Text nicht lesbar"); }
		return new ReportText(ABand) {Text = FrxText.ConvertText(plain, "", DataSetName),
			Fill = ARich.FillColor};
	}

	private ReportScancode BuildBarcode(FrxBarcode ABarcode, ReportBand ABand)
	{
		var kind = CodeKind.ckBarcode;
		if (ABarcode.BarType.Contains("QR", StringComparison.OrdinalIgnoreCase))
			kind = CodeKind.ckQRCode;
		else if (ABarcode.BarType.Contains("DataMatrix", StringComparison.OrdinalIgnoreCase))
			kind = CodeKind.ckDataMatrix;
		// The value comes from the data field first, then from the Expression property, then from
		// the Text, each converted with DataSetName. A failing expression gets a note and falls
		// through to the Text.
		var expression = Property(ABarcode, "Expression");
		var value = FieldOf(ABarcode);
		if (value == "" && expression != "")
		{
			value = FrxText.Convert(expression, DataSetName) ?? "";
			if (value == "")
				Note(ABarcode, $"Ausdruck \"{expression}\" wird nicht ausgewertet");
		}
		if (value == "")
			value = FrxText.ConvertText(ABarcode.Text, "", DataSetName);
		return new ReportScancode(ABand) {Kind = kind, Value = value};
	}

	private static ReportChart BuildChart(FrxChart AChart, ReportBand ABand)
	{
		// Only the kind from the first series class is set, with the same test as PlanChart; the
		// values stay empty.
		var cls = AChart.SeriesClasses.FirstOrDefault() ?? "";
		return new ReportChart(ABand)
		{
			Kind = cls.Contains("Bar", StringComparison.OrdinalIgnoreCase) ? ReportChartKind.chBar
				: cls.Contains("Pie", StringComparison.OrdinalIgnoreCase) ? ReportChartKind.chPie
				: ReportChartKind.chLine,
			Values = ""
		};
	}

	private static ReportShape BuildLine(FrxLine ALine, ReportBand ABand)
	{
		// A diagonal line whose width and height have opposite signs becomes shRise, and any other
		// line shLine; the raw signs are read here, before BuildView normalises them through
		// Bounds.
		var result = new ReportShape(ABand)
		{
			Kind = ALine.Diagonal && (ALine.Width < 0) != (ALine.Height < 0)
				? ReportShapeKind.shRise : ReportShapeKind.shLine,
			LineWidth = LineMm(ALine.Frame),
			LineColor = ALine.Frame.Color == Color.Empty ? Color.Black : ALine.Frame.Color
		};
		return result;
	}

	private static ReportShape BuildShape(FrxShape AShape, ReportBand ABand)
	{
		// Rectangles and unknown shapes become shRect.
		var result = new ReportShape(ABand)
		{
			Kind = AShape.Shape switch
			{
				FrxShapeKind.skRoundRectangle => ReportShapeKind.shRound,
				FrxShapeKind.skEllipse => ReportShapeKind.shEllipse,
				FrxShapeKind.skTriangle => ReportShapeKind.shTriangle,
				FrxShapeKind.skDiamond => ReportShapeKind.shDiamond,
				_ => ReportShapeKind.shRect
			},
			LineWidth = LineMm(AShape.Frame),
			LineColor = AShape.Frame.Color == Color.Empty ? Color.Black : AShape.Frame.Color,
			Fill = AShape.FillColor
		};
		return result;
	}

	//Dialogseiten der Datei als Eingaben des Berichts
	private void BuildDialogs()
	{
		// Both lists are cleared because the fields outlive a single Import call.
		FInputs.Clear();
		FStartCalls.Clear();
		foreach (var page in FPlan.Report.Pages.Where(P => P.Kind == FrxPageKind.pkDialog))
		{
			//OnShow der ersten Dialogseite wird OnInput, die weiteren laufen vorher als Aufruf
			var onShow = page.Props.TryGetValue("OnShow", out var show) ? show : "";
			if (onShow != "")
			{
				if (FTarget.OnInput == "")
					FTarget.OnInput = onShow;
				else
					FStartCalls.Insert(0, onShow);
			}
			//Felder zeilenweise von oben nach unten, in der Zeile von links nach rechts
			var Controls = page.Children.OfType<FrxControl>().SelectMany(C => C.All())
				.OrderBy(C => Math.Round(C.PageTop / 8.0))
				.ThenBy(C => C.PageLeft).ToList();
			// Controls are flattened and sorted into rows by PageTop divided by 8 and rounded,
			// then by left; tops of 96 and 99 both give row 12 and are then ordered by left. The
			// label controls found here serve as captions later.
			var Labels = Controls.Where(C => C.ClassName == "TfrxLabelControl").ToList();
			var Used = new HashSet<FrxControl>();
			foreach (var Control in Controls)
			{
				// Skipped classes get no input, though labels still take part in caption matching.
				if (SKIPPED.Contains(Control.ClassName))
					continue;
				var Class = Control.ClassName;
				if (Class.Contains("Button", StringComparison.Ordinal)
					|| Class.Contains("BitBtn", StringComparison.Ordinal))
				{
					//OK-Knopf entfällt, sein OnClick läuft vor jeder Ausgabe
					if (Control.ModalResult == 1)
					{
						if (Control.OnClick != "")
							FStartCalls.Add(Control.OnClick);
						FPlan.Messages.Add($"{Control.Name} ({Control.Caption}): OK-Knopf entfällt, "
							+ (Control.OnClick != "" ? Control.OnClick + " läuft vor jeder Ausgabe" : "ohne Funktion"));
						continue;
					}
					if (Control.OnClick == "")
					{
						FPlan.Messages.Add($"{Control.Name} ({Control.Caption}): Knopf ohne Funktion entfällt");
						continue;
					}
				}
				// Every remaining control becomes an input, including buttons with an OnClick;
				// OnClick takes precedence over OnChange as the change event.
				var input = FTarget.AddInput();
				SetName(input, Control.Name);
				input.Visible = Control.Visible;
				input.SetEvent(ReportEvent.evChange, Control.OnClick != "" ? Control.OnClick : Control.OnChange);
				var label = Control.Caption;
				switch (Class)
				{
					case "TfrxEditControl":
					case "TfrxMemoControl":
						input.Kind = ParameterKind.pkText;
						input.Value = Control.Text;
						break;
					case "TfrxDateEditControl":
						input.Kind = ParameterKind.pkDate;
						// A date of 0 or less leaves the value empty; otherwise the OLE automation
						// date is converted.
						if (Control.Date > 0)
							input.Value = ReportParameter.DateText(DateTime.FromOADate(Control.Date));
						if (Control.TimeOnly)
							FPlan.Messages.Add($"{Control.Name}: Feld nur für die Uhrzeit, jetzt Datum mit Uhrzeit");
						break;
					case "TfrxCheckBoxControl":
					case "TfrxRadioButtonControl":
						input.Kind = ParameterKind.pkCheck;
						input.Value = Control.Checked ? "1" : "";
						break;
					case "TfrxComboBoxControl":
					case "TfrxListBoxControl":
						input.Kind = ParameterKind.pkChoice;
						input.Items = Control.ItemsText.TrimEnd('\n');
						var items = input.Items.Split('\n');
						// An ItemIndex outside the items falls back to the control's text.
						input.Value = Control.ItemIndex >= 0 && Control.ItemIndex < items.Length
							? items[Control.ItemIndex] : Control.Text;
						break;
					case "TfrxCheckListBoxControl":
						input.Kind = ParameterKind.pkList;
						input.Items = Control.ItemsText.TrimEnd('\n');
						break;
					case "TfrxDBLookupComboBox":
					case "TfrxDBLookupComboBoxControl":
						input.Kind = ParameterKind.pkChoice;
						input.Source = Control.DataSetName;
						input.Field = Control.ListField;
						input.Key = Control.KeyField;
						break;
					default:
						if (Class.Contains("Button", StringComparison.Ordinal)
							|| Class.Contains("BitBtn", StringComparison.Ordinal))
							input.Kind = ParameterKind.pkButton;
						else
						{
							input.Kind = ParameterKind.pkText;
							FPlan.Messages.Add($"{Control.Name} ({Class}): unbekanntes Dialogfeld, als Text-Eingabe angelegt");
						}
						break;
				}
				//Beschriftung aus dem nächsten freien Etikett links oder über dem Feld
				if (label == "" || input.Kind != ParameterKind.pkCheck && input.Kind != ParameterKind.pkButton)
				{
					var labelControl = Labels.Where(L => !Used.Contains(L) && IsLabelOf(L, Control))
						.OrderBy(L => Math.Abs(L.PageTop - Control.PageTop)
							+ Math.Abs(L.PageLeft - Control.PageLeft)).FirstOrDefault();
					if (labelControl != null)
					{
						Used.Add(labelControl);
						label = labelControl.Caption;
					}
				}
				// Ampersands are removed from captions.
				input.Caption = label.Replace("&", "").Trim();
				// Keyed by the name after SetName, which is the name the script converter sees.
				FInputs[input.Name] = input.Kind;
			}
			foreach (var labelControl in Labels.Where(L => !Used.Contains(L) && L.Caption.Trim() != ""))
				FPlan.Messages.Add($"{labelControl.Name}: Beschriftung \"{labelControl.Caption}\" gehört zu keinem Feld und entfällt");
		}
		//Parameter, die der Code per ParamByName aus den Eingaben setzt, in der Vorschau ausblenden
		if (FInputs.Count > 0)
		{
			// Runs only when inputs exist: every visible parameter named in a ParamByName('...')
			// call of the raw script is hidden, matching names with SameText.
			foreach (Match match in Regex.Matches(FPlan.Report.Script,
				@"ParamByName\s*\(\s*'([^']+)'\s*\)", RegexOptions.IgnoreCase))
			{
				for (var i = 0; i < FTarget.ParameterCount; i++)
					if (ReportUtils.SameText(FTarget.Parameters(i).Name, match.Groups[1].Value)
						&& FTarget.Parameters(i).Visible)
					{
						FTarget.Parameters(i).Visible = false;
						FPlan.Messages.Add($"{FTarget.Parameters(i).Name}: setzt der Code aus den Eingaben, in der Vorschau ausgeblendet");
					}
			}
		}
	}

	//Etikett liegt links am Eingabefeld oder genau darüber
	private static bool IsLabelOf(FrxControl ALabel, FrxControl AControl)
	{
		// Above: the label top lies above the control by at most 30, and its left edge lies
		// between 8 left of the control and the control's right edge. Left: the vertical centres
		// are within 12, and the gap from the label's right edge to the control's left edge is at
		// most 40, with overlap allowed. Example: a label at left 10, top 100, width 60, height 16
		// next to a control at left 80, top 98, height 20 has both centres at 108 and a gap of 10,
		// so it counts.
		var above = ALabel.PageTop < AControl.PageTop && AControl.PageTop - ALabel.PageTop <= 30
			&& ALabel.PageLeft >= AControl.PageLeft - 8 && ALabel.PageLeft < AControl.PageLeft + AControl.Width;
		var left = Math.Abs(ALabel.PageTop + ALabel.Height / 2 - (AControl.PageTop + AControl.Height / 2)) <= 12
			&& ALabel.PageLeft < AControl.PageLeft && AControl.PageLeft - (ALabel.PageLeft + ALabel.Width) <= 40;
		return above || left;
	}

	#endregion
}
