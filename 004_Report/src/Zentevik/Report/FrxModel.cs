/*
 * Reads a FastReport report file into an object tree and supplies helpers for converting its
 * expressions and formats into this program's report notation, plus a text protocol of what an
 * import carries over. LoadFrx unpacks gzip data, picks the text encoding and parses the XML,
 * retrying once with bare ampersands escaped. It then walks the elements with Read and NewChild,
 * which choose each child's typed class from its parent: bands and free views under report pages,
 * data sets under data pages, controls under dialog pages. Every attribute is kept as text in
 * FProps, and typed properties parse it on each access through FrxValue, falling back to a
 * default. FrxText converts bracketed expressions, aggregate calls and Delphi number and date
 * formats, and FrxImportPlan prints a tree of FrxImportItem results.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;

namespace Zentevik.Report;

//=== FastReport-Modell =============================

//Abbild einer FastReport-VCL-Datei (.fr3/.frx, XML). Jedes Element der Datei wird ein FrxObject mit
//seinen Attributen in FProps; die typisierten Klassen lesen ihre Werte aus diesen Attributen.
//Lagen und Größen stehen in Pixeln bei 96 dpi, Papiermaße und Ränder in mm.

public class EFrxFile : Exception
{
	/// <summary>
	/// Thrown by LoadFrx when the data cannot be read as a report at all; lesser problems go to
	/// FrxReport.Messages instead.
	/// </summary>
	public EFrxFile(string AMessage) : base(AMessage)
	{
	}
}

//Umrechnung der FastReport-Einheiten
public static class FrxUnits
{
	public const double DPI = 96;

	/// <summary>
	/// 96 px × 25.4 / 96 = 25.4 mm, one inch; 37.8 px is about 10 mm.
	/// </summary>
	public static double PxToMm(double APixel)
	{ return APixel * 25.4 / DPI; }
}

public class FrxObject
{
	public string ClassName { get; set; } = "";
	//Attribute der Datei, Groß- und Kleinschreibung der Namen egal
	public readonly Dictionary<string, string> FProps = new(StringComparer.OrdinalIgnoreCase);
	public readonly List<FrxObject> Children = new();
	/// <summary>
	/// Set by LoadFrx.Add; FrxFont walks it upward to inherit a font, and FrxControl walks it to
	/// add up positions.
	/// </summary>
	internal FrxObject Parent;

	public IReadOnlyDictionary<string, string> Props => FProps;
	public string Name => Prop("Name");

	/// <summary>
	/// A missing key gives ADefault, but a key present with an empty value gives ""; the typed
	/// readers then still fall back to their own defaults because "" does not parse.
	/// </summary>
	protected internal string Prop(string AKey, string ADefault = "")
	{ return FProps.TryGetValue(AKey, out var value) ? value : ADefault; }

	//Delphi schreibt Zahlen mit dem Dezimaltrenner des Systems, also auch "12,5"
	protected internal double PropNumber(string AKey, double ADefault)
	{ return FrxValue.Number(Prop(AKey), ADefault); }

	/// <summary>
	/// Math.Round rounds halves to even by default, so 2.5 becomes 2 and 3.5 becomes 4.
	/// </summary>
	protected internal int PropInt(string AKey, int ADefault)
	{ return (int)Math.Round(PropNumber(AKey, ADefault)); }

	protected internal bool PropBool(string AKey, bool ADefault)
	{
		var value = Prop(AKey).Trim();
		// Accepts True or False in any case, or 1 or 0; anything else, including an absent key,
		// gives ADefault.
		if (value.Equals("True", StringComparison.OrdinalIgnoreCase) || value == "1")
			return true;
		if (value.Equals("False", StringComparison.OrdinalIgnoreCase) || value == "0")
			return false;
		return ADefault;
	}

	protected internal Color PropColor(string AKey, Color ADefault)
	{ return FrxValue.Color(Prop(AKey), ADefault); }

	protected internal T PropEnum<T>(string AKey, T ADefault) where T : struct
	{ return FrxValue.Enum(Prop(AKey), ADefault); }

	//Binärdaten, in der Datei als Hex-Folge
	protected internal byte[] PropBytes(string AKey)
	{ return FrxValue.Hex(Prop(AKey)) ?? new byte[0]; }
}

public class FrxReport : FrxObject
{
	/// <summary>
	/// Warnings collected while loading; problems that still leave a usable report end up here
	/// rather than as an EFrxFile.
	/// </summary>
	public readonly List<string> Messages = new();
	//Alle Seiten der Datei: Daten-, Berichts- und Dialogseiten
	public readonly List<FrxPage> Pages = new();
	public readonly List<FrxDataSet> DataSets = new();
	public readonly List<FrxVariable> Variables = new();
	//Namen der Datenquellen, die der Bericht nutzt (<Datasets>), auch die des Programms
	public readonly List<string> DataSetNames = new();

	/// <summary>
	/// Filters on Kind, which NewChild sets from the page element's class name.
	/// </summary>
	public IEnumerable<FrxPage> ReportPages => Pages.Where(P => P.Kind == FrxPageKind.pkReport);
	public string Script => Prop("ScriptText.Text");
	public string Description => Prop("ReportOptions.Description.Text");
	/// <summary>
	/// Filled by LoadFrx from the first child of a data page that is not a data set, or else from
	/// the first non-empty Database attribute of a data set.
	/// </summary>
	public string ConnectionName { get; internal set; } = "";
	public bool DoublePass => PropBool("EngineOptions.DoublePass", false);
}

public class FrxPage : FrxObject
{
	public FrxPageKind Kind { get; internal set; }
	public readonly List<FrxBand> Bands = new();
	//Elemente, die ohne Band auf der Seite liegen
	public readonly List<FrxView> FreeViews = new();

	/// <summary>
	/// Defaults are A4 portrait in mm with 10 mm margins whenever the attribute is missing or does
	/// not parse.
	/// </summary>
	public double PaperWidth => PropNumber("PaperWidth", 210);
	public double PaperHeight => PropNumber("PaperHeight", 297);
	public double LeftMargin => PropNumber("LeftMargin", 10);
	public double TopMargin => PropNumber("TopMargin", 10);
	public double RightMargin => PropNumber("RightMargin", 10);
	public double BottomMargin => PropNumber("BottomMargin", 10);
	public FrxOrientation Orientation => PropEnum("Orientation", FrxOrientation.poPortrait);
	public int Columns => PropInt("Columns", 0);
	public bool EndlessHeight => PropBool("EndlessHeight", false);
	public bool MirrorMargins => PropBool("MirrorMargins", false);
}

public class FrxBand : FrxObject
{
	public FrxBandKind Kind { get; internal set; }
	public readonly List<FrxView> Views = new();

	/// <summary>
	/// Six band kinds count as data bands; every other kind does not.
	/// </summary>
	public bool IsDataBand => Kind is FrxBandKind.bkMasterData or FrxBandKind.bkDetailData
		or FrxBandKind.bkSubdetailData or FrxBandKind.bkDataBand4 or FrxBandKind.bkDataBand5
		or FrxBandKind.bkDataBand6;
	public string DataSet => Prop("DataSet");
	public string DataSetName => Prop("DataSetName");
	public string Condition => Prop("Condition");
	public string ChildName => Prop("Child");
	public double Height => PropNumber("Height", 0);
	/// <summary>
	/// Band height is stored in pixels; 37.8 px gives about 10 mm.
	/// </summary>
	public double HeightMm => FrxUnits.PxToMm(Height);
	public int RowCount => PropInt("RowCount", 0);
	public int Columns => PropInt("Columns", 0);
	public bool StartNewPage => PropBool("StartNewPage", false);
	public bool KeepTogether => PropBool("KeepTogether", false);
	public bool Stretched => PropBool("Stretched", false);
	public bool ReprintOnNewPage => PropBool("ReprintOnNewPage", false);
	public bool Visible => PropBool("Visible", true);
}

public class FrxFont
{
	public string Name { get; }
	public double PointSize { get; }
	public bool Bold { get; }
	public bool Italic { get; }
	public bool Underline { get; }
	public bool StrikeOut { get; }
	//Color.Empty = Systemfarbe (clWindowText ...)
	public Color Color { get; }

	/// <summary>
	/// All font values come from the nearest object, itself or an ancestor, that has any Font.*
	/// key. A memo with only Font.Color set therefore does not inherit the band's name or size; it
	/// gets Arial at 9.75 pt from the default height.
	/// </summary>
	internal FrxFont(FrxObject AObject)
	{
		//Die Schrift kommt vom Element selbst, sonst von Band oder Seite darüber
		var source = AObject;
		while (source != null && !source.FProps.Keys.Any(K => K.StartsWith("Font.", StringComparison.OrdinalIgnoreCase)))
			source = source.Parent;
		// With no font anywhere up the chain, an empty object supplies all the defaults.
		source ??= new FrxObject();
		Name = source.Prop("Font.Name", "Arial");
		if (source.FProps.ContainsKey("Font.Size"))
			PointSize = source.PropNumber("Font.Size", 10);
		else
		{
			//Höhe in Pixeln, negativ ohne Zeilenabstand
			var height = source.PropNumber("Font.Height", -13);
			// A height of −13 px at 96 dpi gives 13 × 72 / 96 = 9.75 pt; the sign is ignored.
			PointSize = Math.Abs(height) * 72 / FrxUnits.DPI;
		}
		var style = source.Prop("Font.Style").Trim();
		// Font.Style may be a bit mask or a set; as a number, bit 1 is bold, 2 italic, 4 underline
		// and 8 strike-out, so 5 means bold and underlined.
		if (int.TryParse(style, NumberStyles.Integer, CultureInfo.InvariantCulture, out var bits))
		{
			Bold = (bits & 1) != 0;
			Italic = (bits & 2) != 0;
			Underline = (bits & 4) != 0;
			StrikeOut = (bits & 8) != 0;
		}
		else
		{
			var names = FrxValue.SetItems(style);
			Bold = names.Contains("fsBold", StringComparer.OrdinalIgnoreCase);
			Italic = names.Contains("fsItalic", StringComparer.OrdinalIgnoreCase);
			Underline = names.Contains("fsUnderline", StringComparer.OrdinalIgnoreCase);
			StrikeOut = names.Contains("fsStrikeOut", StringComparer.OrdinalIgnoreCase);
		}
		// A missing colour gives black, while clNone, clDefault, unknown cl names and system
		// colours give Color.Empty through FrxValue.Color.
		Color = source.PropColor("Font.Color", Color.Black);
	}
}

public class FrxFrame
{
	public FrxFrameSides Sides { get; }
	public bool Shadow { get; }
	public string Style { get; }
	//Color.Empty = Systemfarbe
	public Color Color { get; }
	//Linienstärke in Pixeln
	public double Width { get; }

	public bool Any => Sides != FrxFrameSides.ftNone;

	internal FrxFrame(FrxObject AObject)
	{
		//Frame.Typ als Zahl (15) oder als Menge ("[ftLeft,ftTop]")
		var typ = AObject.Prop("Frame.Typ").Trim();
		// Only the low four bits are kept, so 31 gives the same sides as 15.
		if (int.TryParse(typ, NumberStyles.Integer, CultureInfo.InvariantCulture, out var bits))
			Sides = (FrxFrameSides)(bits & 0x0F);
		else
			foreach (var name in FrxValue.SetItems(typ))
				if (System.Enum.TryParse<FrxFrameSides>(name, true, out var side))
					Sides |= side;
		Shadow = AObject.PropBool("Frame.DropShadow", false);
		Style = AObject.Prop("Frame.Style", "fsSolid");
		Color = AObject.PropColor("Frame.Color", Color.Black);
		Width = AObject.PropNumber("Frame.Width", 1);
	}
}

public class FrxView : FrxObject
{
	public double Left => PropNumber("Left", 0);
	public double Top => PropNumber("Top", 0);
	public double Width => PropNumber("Width", 0);
	public double Height => PropNumber("Height", 0);
	public double LeftMm => FrxUnits.PxToMm(Left);
	public double TopMm => FrxUnits.PxToMm(Top);
	public double WidthMm => FrxUnits.PxToMm(Width);
	public double HeightMm => FrxUnits.PxToMm(Height);
	/// <summary>
	/// A new FrxFrame is built from the current attributes on each access, as is the font of a
	/// memo.
	/// </summary>
	public FrxFrame Frame => new(this);
	public string StyleName => Prop("Style");
	public string DataField => Prop("DataField");
	public string DataSet => Prop("DataSet");
	public string DataSetName => Prop("DataSetName");
	public bool Visible => PropBool("Visible", true);

	//Füllfarbe; Color.Empty = keine (clNone, bsClear oder Systemfarbe)
	public Color FillColor
	{
		get
		{
			// bsClear overrides any colour. Otherwise Fill.BackColor is used whenever the key
			// exists, even if its value reads as empty, and only without that key does the older
			// Color attribute count.
			if (Prop("Fill.Style").Trim().Equals("bsClear", StringComparison.OrdinalIgnoreCase))
				return Color.Empty;
			return FProps.ContainsKey("Fill.BackColor") ? PropColor("Fill.BackColor", Color.Empty)
				: PropColor("Color", Color.Empty);
		}
	}
}

public class FrxMemo : FrxView
{
	//Text mit Zeilenumbrüchen "\r\n"; je nach Version in Text, Memo.UTF8W, Memo.UTF8 oder Memo.Text
	public string Text
	{
		get
		{
			// The first key present wins, in this order, even if its value is empty.
			foreach (var key in new[] {"Text", "Memo.UTF8W", "Memo.UTF8", "Memo.Text"})
				if (FProps.TryGetValue(key, out var value))
					return value;
			return "";
		}
	}
	public FrxFont Font => new(this);
	public FrxHAlign HAlign => PropEnum("HAlign", FrxHAlign.haLeft);
	public FrxVAlign VAlign => PropEnum("VAlign", FrxVAlign.vaTop);
	/// <summary>
	/// Defaults to true when absent, unlike most flags here.
	/// </summary>
	public bool WordWrap => PropBool("WordWrap", true);
	public int Rotation => PropInt("Rotation", 0);
	public bool HideZeros => PropBool("HideZeros", false);
	public FrxStretch StretchMode => PropEnum("StretchMode", FrxStretch.smDontStretch);
	public string DisplayKind => Prop("DisplayFormat.Kind", "fkText");
	public string DisplayFormat => Prop("DisplayFormat.FormatStr");
	public bool AllowExpressions => PropBool("AllowExpressions", true);
	public bool AutoWidth => PropBool("AutoWidth", false);
}

public class FrxPicture : FrxView
{
	public bool Stretched => PropBool("Stretched", true);
	public bool KeepAspectRatio => PropBool("KeepAspectRatio", true);
	public bool Transparent => PropBool("Transparent", false);

	//Bilddaten ohne den Delphi-Vorspann: Picture.PropData beginnt mit dem Klassennamen
	//der Grafik (Länge + Zeichen), bei manchen Klassen folgt eine Längenangabe
	public byte[] PictureBytes
	{
		get
		{
			var data = PropBytes("Picture.PropData");
			if (data.Length == 0)
				return data;
			// Strips a leading class name: if byte 0 is, say, 5 and bytes 1 to 5 are ASCII letters
			// or digits starting with T, the data starts at 6. The length must be below
			// data.Length so that the name fits inside the data.
			var start = 0;
			var length = data[0];
			if (length > 0 && length < data.Length && data[1] == 'T'
				&& data.Skip(1).Take(length).All(B => B < 128 && char.IsLetterOrDigit((char)B)))
				start = 1 + length;
			// If no image signature matches at the start, four more bytes are skipped when a
			// signature matches after them, or when they hold, as Int32, exactly the number of
			// bytes that follow them.
			if (!IsImage(data, start))
			{
				if (IsImage(data, start + 4)
					|| data.Length - start >= 4 && BitConverter.ToInt32(data, start) == data.Length - start - 4)
					start += 4;
			}
			return data.Skip(start).ToArray();
		}
	}

	/// <summary>
	/// Compared byte by byte at the candidate position; any single match is enough.
	/// </summary>
	private static readonly byte[][] SIGNATURES =
	{
		new byte[] {0x42, 0x4D}, new byte[] {0xFF, 0xD8, 0xFF}, new byte[] {0x89, 0x50, 0x4E, 0x47},
		new byte[] {0x47, 0x49, 0x46, 0x38}, new byte[] {0xD7, 0xCD, 0xC6, 0x9A}, new byte[] {0x49, 0x49, 0x2A, 0x00},
		new byte[] {0x4D, 0x4D, 0x00, 0x2A}, new byte[] {0x00, 0x00, 0x01, 0x00}
	};

	private static bool IsImage(byte[] AData, int AStart)
	{
		// The range checks keep every index inside AData, so data that is too short simply matches
		// nothing.
		return SIGNATURES.Any(S => AStart >= 0 && AStart + S.Length <= AData.Length
			&& S.Select((B, I) => AData[AStart + I] == B).All(E => E));
	}
}

public class FrxBarcode : FrxView
{
	public string BarType => Prop("BarType", "bcCode39");
	public string Text => Prop("Text");
	public int Rotation => PropInt("Rotation", 0);
	public bool ShowText => PropBool("ShowText", true);
}

public class FrxChart : FrxView
{
	//TeeChart-Strom der Ansicht
	public byte[] PropData => FProps.ContainsKey("Chart") ? PropBytes("Chart") : PropBytes("PropData");

	//Klassen der Serien im TeeChart-Strom, etwa TBarSeries
	public List<string> SeriesClasses
	{
		get
		{
			// Decoded one character per byte so the regex can find class names inside the binary
			// stream. Distinct reports a class once even if several series use it, and the
			// lookahead rejects longer names such as TBarSeriesX.
			var text = Encoding.GetEncoding(28591).GetString(PropData);
			return Regex.Matches(text, @"T[A-Z][A-Za-z0-9]*Series(?![A-Za-z0-9])").Cast<Match>()
				.Select(M => M.Value).Distinct().ToList();
		}
	}
}

public class FrxLine : FrxView
{
	public bool ArrowStart => PropBool("ArrowStart", false);
	public bool ArrowEnd => PropBool("ArrowEnd", false);
	public bool Diagonal => PropBool("Diagonal", false);
}

public class FrxShape : FrxView
{
	public FrxShapeKind Shape => PropEnum("Shape", FrxShapeKind.skRectangle);
}

public class FrxGradient : FrxView
{
	//Bei dieser Klasse heißt die Verlaufsart "Style"
	public string GradientStyle => Prop("Style", "gsHorizontal");
	public Color BeginColor => PropColor("BeginColor", Color.White);
}

public class FrxRich : FrxView
{
	//RTF-Text aus PropData
	public string Rtf
	{
		get
		{
			// The RTF begins at the first {\rtf, and anything before it is dropped; trailing NUL
			// characters are trimmed, and without any {\rtf the result is "".
			var text = Encoding.GetEncoding(28591).GetString(PropBytes("PropData"));
			var start = text.IndexOf(@"{\rtf", StringComparison.Ordinal);
			return start < 0 ? "" : text.Substring(start).TrimEnd('\0');
		}
	}
}

public class FrxSubreport : FrxView
{
	public string PageName => Prop("Page");
}

public class FrxCheckBox : FrxView
{
}

public class FrxDataSet : FrxObject
{
	/// <summary>
	/// Falls back to Name when UserName is absent.
	/// </summary>
	public string UserName => Prop("UserName", Name);
	public string Sql => Prop("SQL.Text");
	public string TableName => Prop("TableName");
	public string MasterSource => Prop("MasterSource");
	public string MasterFields => Prop("MasterFields");
	public byte[] PropData => PropBytes("PropData");
}

public class FrxVariable
{
	public string Name { get; }
	public string Value { get; }
	//Kategorien der Variablenliste beginnen mit einem Leerzeichen
	public bool IsCategory => Name.StartsWith(" ", StringComparison.Ordinal);

	internal FrxVariable(string AName, string AValue)
	{
		Name = AName;
		Value = AValue;
	}
}

//Steuerelement einer Dialogseite; Gruppen und Panels enthalten weitere
public class FrxControl : FrxObject
{
	/// <summary>
	/// Yields the control itself first, then each nested control depth-first, so a group holding
	/// two buttons gives three items.
	/// </summary>
	public IEnumerable<FrxControl> All()
	{
		yield return this;
		foreach (var child in Children.OfType<FrxControl>())
			foreach (var item in child.All())
				yield return item;
	}

	//Lage auf der Dialogseite, über alle Elternelemente gerechnet
	public double PageLeft => PropNumber("Left", 0) + ((Parent as FrxControl)?.PageLeft ?? 0);
	/// <summary>
	/// Positions are relative to the parent control and are added up along the chain: a button at
	/// Top 10 inside a group at Top 40 has PageTop 50. The chain stops at the dialog page, which is
	/// not an FrxControl.
	/// </summary>
	public double PageTop => PropNumber("Top", 0) + ((Parent as FrxControl)?.PageTop ?? 0);
	public double Width => PropNumber("Width", 0);
	public double Height => PropNumber("Height", 0);
	public string OnClick => Prop("OnClick");
	public string OnChange => Prop("OnChange");
	public string Caption => Prop("Caption");
	/// <summary>
	/// Falls back to Lines.Text when there is no Text attribute.
	/// </summary>
	public string Text => FProps.ContainsKey("Text") ? Prop("Text") : Prop("Lines.Text");
	//Delphi-TDateTime, wie OADate
	public double Date => PropNumber("Date", 0);
	public bool TimeOnly => Prop("Kind").Trim().Equals("dtkTime", StringComparison.OrdinalIgnoreCase);
	public bool Checked => PropBool("Checked", false);
	//Einträge, getrennt durch "\n"
	public string ItemsText => Prop("Items.Text").Replace("\r\n", "\n");
	/// <summary>
	/// −1 stands for no selection when ItemIndex is absent or does not parse.
	/// </summary>
	public int ItemIndex => PropInt("ItemIndex", -1);
	/// <summary>
	/// DataSetName is preferred whenever the key exists, even if its value is empty.
	/// </summary>
	public string DataSetName => FProps.ContainsKey("DataSetName") ? Prop("DataSetName") : Prop("DataSet");
	public string ListField => Prop("ListField");
	public string KeyField => Prop("KeyField");
	public bool Visible => PropBool("Visible", true);

	public int ModalResult
	{
		get
		{
			// A name such as mrCancel maps to its position in MODAL_RESULTS, here 2; other text is
			// read as a number, and an unknown name that does not parse gives 0.
			var value = Prop("ModalResult").Trim();
			var index = Array.FindIndex(MODAL_RESULTS, M => M.Equals(value, StringComparison.OrdinalIgnoreCase));
			return index >= 0 ? index : PropInt("ModalResult", 0);
		}
	}

	/// <summary>
	/// Order matters, because each name's index is the result value.
	/// </summary>
	private static readonly string[] MODAL_RESULTS =
		{"mrNone", "mrOk", "mrCancel", "mrAbort", "mrRetry", "mrIgnore", "mrYes", "mrNo"};
}

//=== Importprotokoll ===============================

public class FrxExpression
{
	public string Text { get; set; } = "";
	public FrxExpressionKind Kind { get; set; }
}

//Ein Element der Datei mit dem, was der Import daraus macht
public class FrxImportItem
{
	/// <summary>
	/// Only Source is fixed at construction; the other members are settable or start as empty
	/// collections.
	/// </summary>
	public FrxObject Source { get; }
	public FrxTarget Target { get; set; }
	public FrxImportState State { get; set; }
	public string Detail { get; set; } = "";
	public readonly List<string> Notes = new();
	//Eigenschaften, die beim Import verloren gehen
	public readonly List<string> Lost = new();
	/// <summary>
	/// ToProtocol prints each entry as a "Key: value" line, with the value formatted by ValueText.
	/// </summary>
	public readonly Dictionary<string, object> Values = new();
	public readonly List<FrxImportItem> Children = new();
	public readonly List<FrxExpression> Expressions = new();

	public FrxImportItem(FrxObject ASource)
	{
		Source = ASource;
	}
}

public class FrxImportPlan
{
	public FrxReport Report { get; }
	public readonly List<string> Messages = new();
	public readonly List<FrxImportItem> Items = new();

	/// <summary>
	/// Looked up by casting the state or the expression kind to int, so the order of these names
	/// follows the enum values.
	/// </summary>
	private static readonly string[] STATE_NAME = {"übernommen", "teilweise", "fehlt"};
	private static readonly string[] EXPRESSION_NAME = {"Feld", "Systemwert", "Summe", "Parameter", "nicht auswertbar"};
	/// <summary>
	/// Longest text a protocol line shows before it is cut and marked with an ellipsis.
	/// </summary>
	private const int MAX_VALUE = 120;

	public FrxImportPlan(FrxReport AReport)
	{
		Report = AReport;
	}

	//Alle Einträge samt ihrer Unterpunkte
	public IEnumerable<FrxImportItem> All()
	{
		// Lists each item before its children, depth-first.
		IEnumerable<FrxImportItem> Walk(FrxImportItem AItem)
		{ return new[] {AItem}.Concat(AItem.Children.SelectMany(Walk)); }

		return Items.SelectMany(Walk);
	}

	public string ToProtocol()
	{
		var items = All().ToList();
		var result = new StringBuilder();
		result.AppendLine("FastReport-Import");
		// The counts include nested children because items comes from All().
		result.AppendLine($"{items.Count} Elemente: {Count(items, FrxImportState.isMapped)} übernommen, "
			+ $"{Count(items, FrxImportState.isPartial)} teilweise, {Count(items, FrxImportState.isMissing)} ohne Gegenstück");
		if (Messages.Count > 0)
		{
			result.AppendLine();
			result.AppendLine("Meldungen:");
			foreach (var message in Messages)
				result.AppendLine("  - " + message);
		}
		result.AppendLine();
		foreach (var item in Items)
			Write(result, item, 0);
		return result.ToString();
	}

	private static int Count(List<FrxImportItem> AItems, FrxImportState AState)
	{ return AItems.Count(I => I.State == AState); }

	private static void Write(StringBuilder AResult, FrxImportItem AItem, int ALevel)
	{
		// Two spaces per level, and an item's details are indented six further.
		var indent = new string(' ', ALevel * 2);
		var source = AItem.Source.Name != "" ? $"{AItem.Source.Name} ({AItem.Source.ClassName})"
			: AItem.Source.ClassName;
		var state = (int)AItem.State < STATE_NAME.Length ? STATE_NAME[(int)AItem.State] : AItem.State.ToString();
		AResult.AppendLine($"{indent}[{state}] {source}" + (AItem.Detail != "" ? " -> " + AItem.Detail : ""));
		foreach (var value in AItem.Values)
			AResult.AppendLine($"{indent}      {value.Key}: {ValueText(value.Value)}");
		foreach (var expression in AItem.Expressions)
			AResult.AppendLine($"{indent}      Ausdruck [{OneLine(expression.Text)}]: {EXPRESSION_NAME[(int)expression.Kind]}");
		foreach (var lost in AItem.Lost)
			AResult.AppendLine($"{indent}      verloren: {lost}");
		foreach (var note in AItem.Notes)
			AResult.AppendLine($"{indent}      Hinweis: {note}");
		foreach (var child in AItem.Children)
			Write(AResult, child, ALevel + 1);
	}

	private static string ValueText(object AValue)
	{
		// Doubles show at most two decimals in the current culture, so 3.0 prints as 3 and 12.5 as
		// 12.5, or 12,5 with German settings.
		return AValue switch
		{
			null => "",
			double number => number.ToString("0.##", CultureInfo.CurrentCulture),
			IFormattable formattable => formattable.ToString(null, CultureInfo.CurrentCulture),
			_ => OneLine(AValue.ToString())
		};
	}

	private static string OneLine(string AText)
	{
		var text = AText.Replace("\r\n", "\n").Replace('\r', '\n').Replace("\n", " ¶ ");
		// Line breaks of any style become a pilcrow so a value stays on one protocol line; text
		// over 120 characters is cut to 120 plus an ellipsis.
		return text.Length > MAX_VALUE ? text.Substring(0, MAX_VALUE) + "…" : text;
	}
}

//=== Laden =========================================

public static class LoadFrx
{
	public static FrxReport FromFile(string AFileName)
	{ return FromBytes(File.ReadAllBytes(AFileName)); }

	/// <summary>
	/// The whole stream is copied into memory because the gzip check and the encoding detection
	/// work on the complete byte array.
	/// </summary>
	public static FrxReport FromStream(Stream AStream)
	{
		using var data = new MemoryStream();
		AStream.CopyTo(data);
		return FromBytes(data.ToArray());
	}

	private static FrxReport FromBytes(byte[] AData)
	{
		var report = new FrxReport();
		//FastReport speichert auf Wunsch gepackt (gzip)
		if (AData.Length > 2 && AData[0] == 0x1F && AData[1] == 0x8B)
		{
			// The leading bytes 0x1F 0x8B mark gzip data, which is unpacked before decoding;
			// damaged data becomes an EFrxFile.
			try
			{
				using var packed = new GZipStream(new MemoryStream(AData), CompressionMode.Decompress);
				using var unpacked = new MemoryStream();
				packed.CopyTo(unpacked);
				AData = unpacked.ToArray();
			}
			catch (InvalidDataException)
			{ throw new EFrxFile("Die gepackte FastReport-Datei ist beschädigt"); }
		}
		// Decoding can add a message to report.Messages, which is why the report is created first.
		var text = Decode(AData, report.Messages);
		XDocument document;
		try
		{ document = XDocument.Parse(text); }
		catch (XmlException Error)
		{
			//Ältere Umsetzer schrieben "&" unmaskiert
			var masked = Regex.Replace(text, @"&(?!#[0-9]+;|#x[0-9A-Fa-f]+;|amp;|lt;|gt;|quot;|apos;)", "&amp;");
			// The lookahead keeps character and entity references, so only other ampersands are
			// escaped: "A & B" becomes "A &amp; B" while "&lt;" stays. If the second parse also
			// fails, the first error's message is reported.
			try
			{ document = XDocument.Parse(masked); }
			catch (XmlException)
			{ throw new EFrxFile($"Die Datei ist keine FastReport-Datei (kein gültiges XML: {Error.Message})"); }
		}
		// The root element must be TfrxReport; its own attributes become the report's FProps.
		if (document.Root == null || document.Root.Name.LocalName != "TfrxReport")
			throw new EFrxFile("Die Datei enthält keinen FastReport-Bericht (TfrxReport fehlt)");
		// Read fills the whole tree before the list passes below, which rely on it being complete.
		Read(document.Root, report, report);
		// Datasets and Variables are plain children of the report; an entry's DataSetName wins
		// over its DataSet, and entries with neither are skipped.
		foreach (var list in report.Children.Where(C => C is not FrxPage))
			if (list.ClassName == "Datasets")
				foreach (var entry in list.Children)
				{
					var name = entry.Prop("DataSetName") != "" ? entry.Prop("DataSetName") : entry.Prop("DataSet");
					if (name != "")
						report.DataSetNames.Add(name);
				}
			else if (list.ClassName == "Variables")
				foreach (var entry in list.Children)
					report.Variables.Add(new FrxVariable(entry.Prop("Name"), entry.Prop("Value")));
		//Dateien von FastReport 3 halten Datenquellen und Variablen im PropData des Berichts
		if (report.FProps.ContainsKey("PropData")
			&& !report.Children.Any(C => C.ClassName is "Datasets" or "Variables"))
			ReadPropData(report);
		// On a data page, a child that is not a data set has a class containing Database or
		// Connection; the first such child's Name becomes ConnectionName.
		foreach (var page in report.Pages.Where(P => P.Kind == FrxPageKind.pkData))
			foreach (var item in page.Children)
				if (item is FrxDataSet dataset)
					report.DataSets.Add(dataset);
				else if (report.ConnectionName == "")
					report.ConnectionName = item.Name;
		// Used when no connection object exists: the Database attribute of the first data set that
		// has one.
		if (report.ConnectionName == "")
			report.ConnectionName = report.DataSets.Select(D => D.Prop("Database")).FirstOrDefault(D => D != "") ?? "";
		return report;
	}

	//Text der Datei: UTF-8, sonst (ältere Versionen schreiben die Zeichen des Systems) Windows-1252
	private static string Decode(byte[] AData, List<string> AMessages)
	{
		// A byte order mark decides first and is excluded from the text. Without one, strict UTF-8
		// decoding throws on invalid bytes, and the data is then reread as Windows-1252 with a
		// message added.
		if (AData.Length >= 3 && AData[0] == 0xEF && AData[1] == 0xBB && AData[2] == 0xBF)
			return new UTF8Encoding(false).GetString(AData, 3, AData.Length - 3);
		if (AData.Length >= 2 && AData[0] == 0xFF && AData[1] == 0xFE)
			return Encoding.Unicode.GetString(AData, 2, AData.Length - 2);
		if (AData.Length >= 2 && AData[0] == 0xFE && AData[1] == 0xFF)
			return Encoding.BigEndianUnicode.GetString(AData, 2, AData.Length - 2);
		try
		{ return new UTF8Encoding(false, true).GetString(AData); }
		catch (DecoderFallbackException)
		{
			AMessages.Add("Die Datei ist nicht in UTF-8 geschrieben, sie wurde als Windows-1252 gelesen");
			return Encoding.GetEncoding(1252).GetString(AData);
		}
	}

	/// <summary>
	/// Links the new object to its parent in both directions, then fills it recursively.
	/// </summary>
	private static void Add(XElement AElement, FrxObject AItem, FrxObject AParent, FrxReport AReport)
	{
		AItem.Parent = AParent;
		AParent.Children.Add(AItem);
		Read(AElement, AItem, AReport);
	}

	//Attribute und Kindelemente eines Elements lesen
	private static void Read(XElement AElement, FrxObject AItem, FrxReport AReport)
	{
		AItem.ClassName = AElement.Name.LocalName;
		foreach (var attribute in AElement.Attributes())
		{
			var key = attribute.Name.LocalName;
			var value = attribute.Value;
			// Values of keys ending in .UTF8 are repaired by FromUtf8 before they are stored;
			// because FProps ignores case, a later key differing only in case overwrites an
			// earlier one.
			if (key.EndsWith(".UTF8", StringComparison.OrdinalIgnoreCase))
				value = FrxValue.FromUtf8(value);
			AItem.FProps[key] = value;
			// A PropData or Chart value that is not valid hex is still stored but gets a message,
			// and PropBytes later yields an empty array for it.
			if ((key.EndsWith("PropData", StringComparison.OrdinalIgnoreCase) || AItem is FrxChart && key == "Chart")
				&& FrxValue.Hex(value) == null)
				AReport.Messages.Add($"{AItem.Name}: {key} ist keine gültige Hex-Folge und wird übergangen");
		}
		// Each child element gets its class from NewChild, chosen by this object's type.
		foreach (var element in AElement.Elements())
			Add(element, NewChild(AItem, element.Name.LocalName), AItem, AReport);
	}

	//Objekt für ein Kindelement, nach dem Elternobjekt eingeordnet
	private static FrxObject NewChild(FrxObject AParent, string AClassName)
	{
		// Page cases are chosen by Kind; any other element under the report, such as Datasets or
		// Variables, falls through to a plain FrxObject.
		switch (AParent)
		{
			case FrxReport report when AClassName is "TfrxReportPage" or "TfrxDataPage" or "TfrxDialogPage":
				var page = new FrxPage {Kind = AClassName == "TfrxReportPage" ? FrxPageKind.pkReport
					: AClassName == "TfrxDataPage" ? FrxPageKind.pkData : FrxPageKind.pkDialog};
				report.Pages.Add(page);
				return page;
			// Under a report page, an element becomes a band when BandKind knows its name, and a
			// free view otherwise.
			case FrxPage {Kind: FrxPageKind.pkReport} reportPage:
				var kind = BandKind(AClassName);
				if (kind != null)
				{
					var band = new FrxBand {Kind = kind.Value};
					reportPage.Bands.Add(band);
					return band;
				}
				var view = NewView(AClassName);
				reportPage.FreeViews.Add(view);
				return view;
			case FrxBand parentBand:
				var bandView = NewView(AClassName);
				parentBand.Views.Add(bandView);
				return bandView;
			case FrxPage {Kind: FrxPageKind.pkData}:
				// Data page children whose class contains Database or Connection stay plain
				// objects, and all others become data sets.
				return AClassName.Contains("Database") || AClassName.Contains("Connection")
					? new FrxObject() : new FrxDataSet();
			// Dialog pages and controls create controls at any depth, so groups and panels keep
			// their contents.
			case FrxPage {Kind: FrxPageKind.pkDialog}:
			case FrxControl:
				return new FrxControl();
			default:
				return new FrxObject();
		}
	}

	private static FrxBandKind? BandKind(string AClassName)
	{
		// Drops the two-letter prefix of each enum name and compares ignoring case, so
		// bkMasterData matches TfrxMasterData.
		foreach (FrxBandKind kind in Enum.GetValues(typeof(FrxBandKind)))
			if (AClassName.Equals("Tfrx" + kind.ToString().Substring(2), StringComparison.OrdinalIgnoreCase))
				return kind;
		return null;
	}

	private static FrxView NewView(string AClassName)
	{
		// Unknown view classes still become a plain FrxView, so their position, frame and fill
		// remain readable.
		return AClassName.ToLowerInvariant() switch
		{
			"tfrxmemoview" or "tfrxsysmemoview" or "tfrxdmpmemoview" => new FrxMemo(),
			"tfrxpictureview" => new FrxPicture(),
			"tfrxbarcodeview" or "tfrxbarcode2dview" => new FrxBarcode(),
			"tfrxchartview" => new FrxChart(),
			"tfrxlineview" or "tfrxdmplineview" => new FrxLine(),
			"tfrxshapeview" => new FrxShape(),
			"tfrxgradientview" => new FrxGradient(),
			"tfrxrichview" => new FrxRich(),
			"tfrxsubreport" => new FrxSubreport(),
			"tfrxcheckboxview" => new FrxCheckBox(),
			_ => new FrxView()
		};
	}

	//PropData des Berichts (Delphi-TWriter-Strom) mit den Sammlungen Datasets und Variables
	private static void ReadPropData(FrxReport AReport)
	{
		// Reads name and type pairs until the data ends or a zero byte follows. Only Datasets and
		// Variables collections are read entry by entry; every other value is passed to Value,
		// which consumes it so the position stays in step.
		var data = AReport.PropBytes("PropData");
		var reader = new DelphiReader(data);
		// Truncated data or an unknown type byte throws FormatException, which is turned into a
		// message; names read before the failure stay in the lists.
		try
		{
			while (!reader.End && reader.Peek() != 0)
			{
				var name = reader.ShortString();
				var type = reader.Byte();
				if ((type == DelphiReader.VA_COLLECTION || type == DelphiReader.VA_NIL)
					&& (name == "Datasets" || name == "Variables"))
				{
					foreach (var item in reader.Collection())
						if (name == "Datasets")
						{
							// DataSetName is used when present and non-empty, otherwise DataSet.
							var dataset = item.TryGetValue("DataSetName", out var text) && text != "" ? text
								: item.TryGetValue("DataSet", out text) ? text : "";
							if (dataset != "")
								AReport.DataSetNames.Add(dataset);
						}
						else
							AReport.Variables.Add(new FrxVariable(item.TryGetValue("Name", out var variable) ? variable : "",
								item.TryGetValue("Value", out var value) ? value : ""));
				}
				else
					reader.Value(type);
			}
		}
		catch (FormatException)
		{ AReport.Messages.Add("PropData des Berichts ist nicht lesbar, Datenquellen und Variablen fehlen vielleicht"); }
	}

	//Liest Werte eines Delphi-Property-Stroms (TWriter)
	private class DelphiReader
	{
		/// <summary>
		/// Type bytes that have names here; other type codes appear as plain numbers in Value.
		/// </summary>
		public const byte VA_NULL = 0, VA_LIST = 1, VA_NIL = 13, VA_COLLECTION = 14;
		private readonly byte[] FData;
		/// <summary>
		/// Current read position; each read checks it against the end before advancing.
		/// </summary>
		private int FPos;

		public DelphiReader(byte[] AData)
		{
			FData = AData;
		}

		public bool End => FPos >= FData.Length;

		public byte Peek()
		{
			// Reading past the end raises FormatException, which ReadPropData catches.
			if (End)
				throw new FormatException();
			return FData[FPos];
		}

		public byte Byte()
		{
			var result = Peek();
			FPos++;
			return result;
		}

		private byte[] Bytes(int ACount)
		{
			// Rejects negative counts and counts that run past the end, such as a length read from
			// damaged data.
			if (ACount < 0 || FPos + ACount > FData.Length)
				throw new FormatException();
			var result = new byte[ACount];
			Array.Copy(FData, FPos, result, 0, ACount);
			FPos += ACount;
			return result;
		}

		private int Int32()
		{ return BitConverter.ToInt32(Bytes(4), 0); }

		/// <summary>
		/// One length byte, then that many Windows-1252 bytes; a length byte of 0 gives "".
		/// </summary>
		public string ShortString()
		{ return Encoding.GetEncoding(1252).GetString(Bytes(Byte())); }

		//Einträge einer Sammlung als Name → Wert
		public List<Dictionary<string, string>> Collection()
		{
			var result = new List<Dictionary<string, string>>();
			while (!End && Peek() != VA_NULL)
			{
				// Each entry starts with a list marker, optionally preceded by one other value;
				// anything else is a format error.
				var type = Byte();
				//Vor einem Eintrag kann seine Ordnungszahl stehen
				if (type != VA_LIST)
				{
					Value(type);
					type = Byte();
					if (type != VA_LIST)
						throw new FormatException();
				}
				var item = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
				while (Peek() != VA_NULL)
				{
					var name = ShortString();
					item[name] = Value(Byte());
				}
				// Skips the zero byte that ends an entry.
				FPos++;
				result.Add(item);
			}
			// Skips the zero byte after the last entry; the end of the data is also accepted as
			// the end of the collection.
			if (!End)
				FPos++;
			return result;
		}

		//Wert nach seinem Typ-Byte lesen; Texte und Zahlen als Text, sonst ""
		public string Value(byte AType)
		{
			// Returns text for strings, integers, floats, booleans and sets, and "" for values
			// that are only skipped. Each type byte consumes a fixed or length-prefixed number of
			// bytes, for example two bytes read as Int16 for type 3, or an Int32 length plus that
			// many bytes for type 12.
			switch (AType)
			{
				case VA_NULL:
				case VA_NIL:
				case 8:
				case 9:
					// Types 8 and 9 carry no further bytes and yield False and True.
					return AType == 9 ? "True" : AType == 8 ? "False" : "";
				case VA_LIST:
					while (Peek() != VA_NULL)
						Value(Byte());
					FPos++;
					return "";
				case 2:
					return ((sbyte)Byte()).ToString(CultureInfo.InvariantCulture);
				case 3:
					return BitConverter.ToInt16(Bytes(2), 0).ToString(CultureInfo.InvariantCulture);
				case 4:
					return Int32().ToString(CultureInfo.InvariantCulture);
				case 6:
				case 7:
					return ShortString();
				case 10:
					Bytes(Int32());
					return "";
				case 11:
					// A set is read as names until an empty one and returned joined by commas,
					// such as "a,b".
					var names = new List<string>();
					for (var name = ShortString(); name != ""; name = ShortString())
						names.Add(name);
					return string.Join(",", names);
				case 12:
					return Encoding.GetEncoding(1252).GetString(Bytes(Int32()));
				case VA_COLLECTION:
					Collection();
					return "";
				case 18:
					// The length counts UTF-16 characters, so twice as many bytes are read.
					return Encoding.Unicode.GetString(Bytes(Int32() * 2));
				case 20:
					return Encoding.UTF8.GetString(Bytes(Int32()));
				case 5:
					Bytes(10);
					return "";
				case 15:
					return BitConverter.ToSingle(Bytes(4), 0).ToString(CultureInfo.InvariantCulture);
				case 16:
				case 17:
				case 19:
				case 21:
					Bytes(8);
					return "";
				// An unknown type byte has no known length, so reading stops with FormatException.
				default:
					throw new FormatException();
			}
		}
	}
}

//Werte der Datei: Zahlen, Farben, Aufzählungen, Hex-Daten
internal static class FrxValue
{
	/// <summary>
	/// The values that clNone and clDefault map to; Color turns both into Color.Empty.
	/// </summary>
	private const int CL_NONE = 0x1FFFFFFF;
	private const int CL_DEFAULT = 0x20000000;

	//Delphi-Farbnamen als TColor ($00BBGGRR)
	private static readonly Dictionary<string, int> COLORS = new(StringComparer.OrdinalIgnoreCase)
	{
		{"clBlack", 0x000000}, {"clMaroon", 0x000080}, {"clGreen", 0x008000}, {"clOlive", 0x008080},
		{"clNavy", 0x800000}, {"clPurple", 0x800080}, {"clTeal", 0x808000}, {"clGray", 0x808080},
		{"clSilver", 0xC0C0C0}, {"clRed", 0x0000FF}, {"clLime", 0x00FF00}, {"clYellow", 0x00FFFF},
		{"clBlue", 0xFF0000}, {"clFuchsia", 0xFF00FF}, {"clAqua", 0xFFFF00}, {"clWhite", 0xFFFFFF},
		{"clLtGray", 0xC0C0C0}, {"clDkGray", 0x808080}, {"clMoneyGreen", 0xC0DCC0},
		{"clSkyBlue", 0xF0CAA6}, {"clCream", 0xF0FBFF}, {"clMedGray", 0xA4A0A0},
		{"clNone", CL_NONE}, {"clDefault", CL_DEFAULT}
	};

	public static double Number(string AText, double ADefault)
	{
		// Commas become dots, so "12,5" and "12.5" both give 12.5; "1.234,5" becomes "1.234.5",
		// which does not parse and gives ADefault.
		return double.TryParse(AText.Trim().Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture,
			out var value) ? value : ADefault;
	}

	//TColor als Zahl, $Hex oder clName; clNone, clDefault und Systemfarben ergeben Color.Empty
	public static Color Color(string AText, Color ADefault)
	{
		// "255", "$0000FF" and "clRed" all give red, because the lowest byte holds red in the
		// BBGGRR order; empty text gives ADefault.
		var text = AText.Trim();
		if (text == "")
			return ADefault;
		long value;
		if (text.StartsWith("cl", StringComparison.OrdinalIgnoreCase))
		{
			// An unknown cl name gives Color.Empty, not ADefault.
			if (!COLORS.TryGetValue(text, out var named))
				return System.Drawing.Color.Empty;
			value = named;
		}
		else if (text.StartsWith("$", StringComparison.Ordinal))
		{
			if (!long.TryParse(text.Substring(1), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value))
				return ADefault;
		}
		else if (!long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
			return ADefault;
		var color = unchecked((int)value);
		// Negative values give Color.Empty, as do the two special values.
		if (color == CL_NONE || color == CL_DEFAULT || color < 0)
			return System.Drawing.Color.Empty;
		// Red, green and blue are taken from the low three bytes, and the colour is always fully
		// opaque.
		return System.Drawing.Color.FromArgb(color & 0xFF, (color >> 8) & 0xFF, (color >> 16) & 0xFF);
	}

	public static T Enum<T>(string AText, T ADefault) where T : struct
	{
		var text = AText.Trim();
		// Text starting with a digit is not parsed, so a number cannot select an enum member;
		// names that parse to values outside the enum also give ADefault.
		return text != "" && !char.IsDigit(text[0]) && System.Enum.TryParse<T>(text, true, out var value)
			&& System.Enum.IsDefined(typeof(T), value) ? value : ADefault;
	}

	//Elemente einer Delphi-Menge: "[fsBold, fsItalic]" oder "fsBold,fsItalic"
	public static string[] SetItems(string AText)
	{
		// "[fsBold, fsItalic]" gives fsBold and fsItalic, and "[]" gives no items.
		return AText.Trim().TrimStart('[').TrimEnd(']').Split(',').Select(S => S.Trim())
			.Where(S => S != "").ToArray();
	}

	//Hex-Folge in Bytes; null, wenn sie keine ist
	public static byte[] Hex(string AText)
	{
		// Whitespace, including line breaks, is removed first; an odd number of digits or any
		// non-hex pair gives null, and empty text gives an empty array.
		var text = Regex.Replace(AText, @"\s+", "");
		if ((text.Length & 1) == 1)
			return null;
		var result = new byte[text.Length / 2];
		for (var i = 0; i < result.Length; i++)
			if (!byte.TryParse(text.Substring(i * 2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture,
				out result[i]))
				return null;
		return result;
	}

	//Memo.UTF8 hält UTF-8-Bytes als Zeichen; sind sie als Windows-1252 gelesen, zurückwandeln
	public static string FromUtf8(string AText)
	{
		// Pure ASCII is identical in both encodings, so it is returned unchanged.
		if (AText.All(C => C < 128))
			return AText;
		try
		{
			// Strict fallbacks make any character outside Windows-1252, or bytes that are not
			// valid UTF-8, throw, and the text is then kept as read; "Ã¤" becomes "ä".
			var ansi = Encoding.GetEncoding(1252, EncoderFallback.ExceptionFallback, DecoderFallback.ExceptionFallback);
			return new UTF8Encoding(false, true).GetString(ansi.GetBytes(AText));
		}
		catch (ArgumentException)
		{ return AText; }
	}
}

//=== Ausdrücke und Formate =========================

public static class FrxText
{
	//Systemwerte von FastReport und ihre Schreibweise im Report
	private static readonly Dictionary<string, string> SYSTEM = new(StringComparer.OrdinalIgnoreCase)
	{
		{"Page", "<Page>"}, {"Page#", "<Page>"}, {"TotalPages", "<Pages>"}, {"TotalPages#", "<Pages>"},
		{"Date", "<Date>"}, {"Time", "<Time>"}
	};

	//Namen, die in FastReport etwas anderes als eine Variable sind
	private static readonly string[] NOT_VARIABLE = {"Line", "Now", "Value", "True", "False", "Nil"};

	/// <summary>
	/// Setzt einen FastReport-Ausdruck (ohne die Klammern des Textes) in die Schreibweise des Reports um:
	/// "[Quelle.Feld]", "[Sum(Quelle.Feld)]", "&lt;Page&gt;" oder "[Parameter]"; null, wenn das nicht geht.
	/// ADataSet setzt den Namen einer Datenquelle (oder eines Datenbands) der Datei in den des Reports um.
	/// </summary>
	public static string Convert(string AExpression, Func<string, string> ADataSet)
	{
		// Tries, in order, a data field, a system value, an aggregate and a plain name. With
		// ADataSet returning its input: <Orders."Total"> gives [Orders.Total], Page# gives <Page>,
		// SUM(<Orders."Total">) gives [Sum(Orders.Total)], and Total gives [Total].
		var text = AExpression.Trim();
		var inner = Unwrap(text);
		var field = Field(inner, ADataSet);
		if (field != null)
			return "[" + field + "]";
		// System names are looked up after unwrapping, so both <Page> and Page match.
		if (SYSTEM.TryGetValue(inner, out var system))
			return system;
		// Matched on the text before unwrapping, so the whole expression must be a single call.
		var aggregate = Regex.Match(text, @"^(SUM|AVG|MIN|MAX|COUNT)\s*\((.*)\)$",
			RegexOptions.IgnoreCase | RegexOptions.Singleline);
		if (aggregate.Success)
		{
			// SUM, sum and Sum all become Sum.
			var name = aggregate.Groups[1].Value.Substring(0, 1).ToUpperInvariant()
				+ aggregate.Groups[1].Value.Substring(1).ToLowerInvariant();
			var arguments = Arguments(aggregate.Groups[2].Value);
			//Dritter Wert: Optionen (unsichtbare Bänder, laufende Summe), die es im Report nicht gibt
			if (arguments == null || arguments.Count == 0 || arguments.Count > 3
				|| arguments.Count == 3 && arguments[2] != "0")
				return null;
			// Only a data field is accepted as the first argument; a second argument is allowed
			// but not carried over, and a third only when it is 0.
			var argument = Field(Unwrap(arguments[0]), ADataSet);
			//COUNT(Datenband) zählt die Datensätze des Bands
			if (argument == null && name == "Count" && arguments.Count == 1 && IsName(arguments[0]))
				argument = ADataSet != null ? ADataSet(arguments[0]) : arguments[0];
			return argument != null ? $"[{name}({argument})]" : null;
		}
		// Any other single identifier, apart from the NOT_VARIABLE names, becomes a bracketed
		// name, so Value and True give null.
		if (IsName(inner) && !NOT_VARIABLE.Contains(inner, StringComparer.OrdinalIgnoreCase))
			return "[" + inner + "]";
		return null;
	}

	/// <summary>
	/// Setzt alle Ausdrücke eines Textes um; ADelimiters wie ExpressionDelimiters ("[,]", leer = "[,]").
	/// Ausdrücke, die nicht umzusetzen sind, bleiben unverändert stehen.
	/// </summary>
	public static string ConvertText(string AText, string ADelimiters, Func<string, string> ADataSet)
	{
		// Delimiters default to [ and ]; a value with two non-empty parts such as "<%,%>" replaces
		// them.
		var open = "[";
		var close = "]";
		var delimiters = (ADelimiters ?? "").Split(',');
		if (delimiters.Length == 2 && delimiters[0] != "" && delimiters[1] != "")
		{
			open = delimiters[0];
			close = delimiters[1];
		}
		var result = new StringBuilder();
		var pos = 0;
		while (pos < AText.Length)
		{
			// Scans left to right and copies text between expressions unchanged; an opener without
			// a matching closer ends the scan, and the rest is copied as it is. "Total:
			// [SUM(<A."x">)]" becomes "Total: [Sum(A.x)]".
			var start = AText.IndexOf(open, pos, StringComparison.Ordinal);
			if (start < 0)
				break;
			var end = Closing(AText, start + open.Length, open, close);
			if (end < 0)
				break;
			result.Append(AText, pos, start - pos);
			var converted = Convert(AText.Substring(start + open.Length, end - start - open.Length), ADataSet);
			// An expression that cannot be converted keeps its delimiters and its text.
			result.Append(converted ?? AText.Substring(start, end + close.Length - start));
			pos = end + close.Length;
		}
		result.Append(AText, pos, AText.Length - pos);
		return result.ToString();
	}

	/// <summary>
	/// Setzt DisplayFormat.Kind und FormatStr in Formatart und .NET-Format des Reports um;
	/// false, wenn das Format keine Entsprechung hat (dann Text ohne Format).
	/// </summary>
	public static bool ConvertFormat(string AKind, string AFormat, out ReportFormat AResult, out string AResultFormat)
	{
		// Starts as text with no format, so each path that returns false leaves AResult at fmText.
		AResult = ReportFormat.fmText;
		AResultFormat = "";
		var format = AFormat ?? "";
		string converted;
		switch ((AKind ?? "").Trim().ToLowerInvariant())
		{
			case "":
			case "fktext":
				return true;
			case "fknumeric":
				AResult = ReportFormat.fmNumber;
				// A blank format string takes the report's default for that kind, looked up with
				// the enum value as the index.
				converted = format.Trim() == "" ? ReportElementsConst.FORMAT_DEFAULT[(int)AResult] : NumberFormat(format);
				break;
			case "fkdatetime":
				AResult = ReportFormat.fmDate;
				converted = format.Trim() == "" ? ReportElementsConst.FORMAT_DEFAULT[(int)AResult] : DateFormat(format);
				break;
			case "fkboolean":
				AResult = ReportFormat.fmBool;
				// A boolean format is accepted only if it contains a comma, and it is passed on
				// unchanged.
				converted = format.Trim() == "" ? ReportElementsConst.FORMAT_DEFAULT[(int)AResult]
					: format.Contains(",") ? format : null;
				break;
			default:
				return false;
		}
		if (converted == null)
		{
			AResult = ReportFormat.fmText;
			return false;
		}
		AResultFormat = converted;
		return true;
	}

	//<Ausdruck> ohne die spitzen Klammern
	private static string Unwrap(string AText)
	{
		// Strips one pair of angle brackets only when it encloses the whole text with no other
		// brackets inside: <A."x"> becomes A."x", while <a> + <b> stays as it is.
		var text = AText.Trim();
		if (text.Length >= 2 && text[0] == '<' && text[text.Length - 1] == '>'
			&& text.IndexOf('<', 1) < 0 && text.IndexOf('>') == text.Length - 1)
			return text.Substring(1, text.Length - 2).Trim();
		return text;
	}

	//Quelle."Feld" als Quelle.Feld
	private static string Field(string AText, Func<string, string> ADataSet)
	{
		// A source name without quotes, brackets, parentheses, dots, commas or apostrophes, then a
		// dot, then a field in double quotes: Orders . "Total" gives Orders.Total, with the source
		// passed through ADataSet when one is given.
		var match = Regex.Match(AText, @"^([^""<>\[\]().,']+?)\s*\.\s*""([^""]+)""$");
		if (!match.Success)
			return null;
		var source = match.Groups[1].Value.Trim();
		return (ADataSet != null ? ADataSet(source) : source) + "." + match.Groups[2].Value;
	}

	/// <summary>
	/// A letter or underscore followed by letters, digits or underscores; Unicode letters count, so
	/// Größe is a name.
	/// </summary>
	private static bool IsName(string AText)
	{ return Regex.IsMatch(AText, @"^[\p{L}_][\p{L}\p{Nd}_]*$"); }

	//Argumente einer Funktion, getrennt an den Kommas der obersten Ebene
	private static List<string> Arguments(string AText)
	{
		// Commas inside parentheses, angle or square brackets, or quotes do not split: "<A."x">,
		// MasterData1, 0" gives three arguments. An unclosed quote gives null.
		var result = new List<string>();
		var depth = 0;
		var start = 0;
		for (var i = 0; i < AText.Length; i++)
		{
			var c = AText[i];
			if (c == '\'' || c == '"')
			{
				i = AText.IndexOf(c, i + 1);
				if (i < 0)
					return null;
			}
			else if (c == '(' || c == '<' || c == '[')
				depth++;
			else if (c == ')' || c == '>' || c == ']')
				depth--;
			else if (c == ',' && depth == 0)
			{
				result.Add(AText.Substring(start, i - start).Trim());
				start = i + 1;
			}
		}
		result.Add(AText.Substring(start).Trim());
		return result;
	}

	//Position des schließenden Trenners; Texte in Anführungszeichen und geschachtelte Ausdrücke zählen mit
	private static int Closing(string AText, int AStart, string AOpen, string AClose)
	{
		// Starts at depth 1 for the opener already found; openers raise the depth, closers lower
		// it, and quoted text is skipped as a whole. In "[a[b]c]" the search from after the first
		// [ returns the position of the last ]; a missing closer or an unclosed quote gives −1.
		var depth = 1;
		for (var i = AStart; i < AText.Length; )
		{
			var c = AText[i];
			if (c == '\'' || c == '"')
			{
				i = AText.IndexOf(c, i + 1);
				if (i < 0)
					return -1;
				i++;
			}
			else if (string.CompareOrdinal(AText, i, AClose, 0, AClose.Length) == 0)
			{
				if (--depth == 0)
					return i;
				i += AClose.Length;
			}
			else if (string.CompareOrdinal(AText, i, AOpen, 0, AOpen.Length) == 0)
			{
				depth++;
				i += AOpen.Length;
			}
			else
				i++;
		}
		return -1;
	}

	//Delphi-Format "%2.2f" (Format) oder "#,##0.00" (FormatFloat) als .NET-Zahlenformat
	private static string NumberFormat(string AFormat)
	{
		// Without a % the text is treated as a FormatFloat pattern such as #,##0.00 and passed on
		// unchanged.
		if (AFormat.IndexOf('%') < 0)
			return AFormat;
		// Accepts one Format specifier with optional index, width and precision, plus literal text
		// around it in which %% is a percent sign; a second specifier or an unknown type gives
		// null.
		var match = Regex.Match(AFormat, @"^(?<pre>(?:[^%]|%%)*)%(?:\d+:)?-?(?:\d+|\*)?(?:\.(?<prec>\d+))?"
			+ @"(?<type>[dufnmegx])(?<post>(?:[^%]|%%)*)$", RegexOptions.IgnoreCase);
		if (!match.Success)
			return null;
		int? precision = match.Groups["prec"].Success
			? int.Parse(match.Groups["prec"].Value, CultureInfo.InvariantCulture) : null;
		string Decimals(int ACount)
		{ return ACount > 0 ? "." + new string('0', ACount) : ""; }

		string core = null;
		string standard = null;
		switch (char.ToLowerInvariant(match.Groups["type"].Value[0]))
		{
			case 'd':
			case 'u':
				// Precision pads with zeros: %.4d gives 0000, so 42 prints as 0042.
				core = precision > 0 ? new string('0', precision.Value) : "0";
				break;
			case 'f':
				// Defaults to 2 decimals: %2.2f gives 0.00, and %.0f gives 0.
				core = "0" + Decimals(precision ?? 2);
				break;
			case 'n':
				core = "#,##0" + Decimals(precision ?? 2);
				break;
			case 'e':
				// Precision counts significant digits: %.3e gives 0.00E+000, and without a
				// precision the result has 14 decimals.
				core = "0" + Decimals((precision ?? 15) - 1) + "E+000";
				break;
			case 'm':
				// Maps to standard .NET formats, so %.2m gives C2 and %x gives X; these are only
				// accepted without surrounding text.
				standard = "C" + precision;
				break;
			case 'g':
				standard = "G" + precision;
				break;
			case 'x':
				standard = "X" + precision;
				break;
		}
		var pre = match.Groups["pre"].Value.Replace("%%", "%");
		var post = match.Groups["post"].Value.Replace("%%", "%");
		if (standard != null)
			return pre == "" && post == "" ? standard : null;
		// Literal text is escaped character by character except for whitespace: "Total %2.2f EUR"
		// gives \T\o\t\a\l 0.00 \E\U\R.
		return Literal(pre) + core + Literal(post);
	}

	//Fester Text in einem .NET-Format
	private static string Literal(string AText)
	{ return string.Concat(AText.Select(C => char.IsWhiteSpace(C) ? C.ToString() : "\\" + C)); }

	//Delphi-FormatDateTime-Muster als .NET-Datumsformat
	private static string DateFormat(string AFormat)
	{
		// Whole-pattern shortcuts map straight to .NET standard formats before any token scanning.
		switch (AFormat.Trim().ToLowerInvariant())
		{
			case "c":
				return "G";
			case "ddddd":
				return "d";
			case "dddddd":
				return "D";
			case "t":
				return "t";
			case "tt":
				return "T";
		}
		// Tokens that expand to culture patterns use the current culture at conversion time, and
		// the result stores the expanded pattern.
		var culture = CultureInfo.CurrentCulture.DateTimeFormat;
		var lower = AFormat.ToLowerInvariant();
		// An AM/PM marker anywhere in the pattern switches every hour token to the 12-hour h.
		var twelveHours = lower.Contains("am/pm") || lower.Contains("a/p") || lower.Contains("ampm");
		var result = new StringBuilder();
		//m direkt nach h/hh (nur Trennzeichen dazwischen) sind Minuten
		var afterHour = false;
		for (var i = 0; i < AFormat.Length; )
		{
			var c = AFormat[i];
			var lc = char.ToLowerInvariant(c);
			if (c == '"' || c == '\'')
			{
				// Quoted text is copied as an escaped literal, and an unclosed quote runs to the
				// end of the pattern.
				var end = AFormat.IndexOf(c, i + 1);
				if (end < 0)
					end = AFormat.Length;
				result.Append(Literal(AFormat.Substring(i + 1, end - i - 1)));
				i = end + 1;
				continue;
			}
			// Markers are checked before letter runs, so the a, m and p inside am/pm are not read
			// as other tokens.
			var marker = new[] {"am/pm", "ampm", "a/p"}.FirstOrDefault(M =>
				string.Compare(AFormat, i, M, 0, M.Length, StringComparison.OrdinalIgnoreCase) == 0);
			if (marker != null)
			{
				result.Append(marker == "a/p" ? "t" : "tt");
				i += marker.Length;
				continue;
			}
			var count = 1;
			// Counts a run of the same letter regardless of case, so "DD" and "dd" both form one
			// token of length two.
			while (i + count < AFormat.Length && char.ToLowerInvariant(AFormat[i + count]) == lc)
				count++;
			switch (lc)
			{
				case 'c':
					result.Append(culture.ShortDatePattern + " " + culture.LongTimePattern);
					break;
				case 'd':
					// d to dddd are day tokens as in .NET; five d give the short date pattern, and
					// six or more the long one.
					result.Append(count <= 4 ? new string('d', count)
						: count == 5 ? culture.ShortDatePattern : culture.LongDatePattern);
					break;
				case 'm':
					// After an hour token m means minutes, otherwise month: "hh:mm" gives HH:mm,
					// and "dd.mm.yyyy" gives dd.MM.yyyy.
					if (afterHour && count <= 2)
						result.Append(new string('m', count));
					else
						result.Append(new string('M', Math.Min(count, 4)));
					break;
				case 'n':
					// n always means minutes.
					result.Append(count == 1 ? "m" : "mm");
					break;
				case 'h':
					result.Append(new string(twelveHours ? 'h' : 'H', Math.Min(count, 2)));
					break;
				case 's':
					result.Append(count == 1 ? "s" : "ss");
					break;
				case 'z':
					result.Append("fff");
					break;
				case 't':
					result.Append(count == 1 ? culture.ShortTimePattern : culture.LongTimePattern);
					break;
				case 'y':
					// y and yy give two-digit years; three or more give four digits.
					result.Append(count <= 2 ? "yy" : "yyyy");
					break;
				case 'e':
				case 'g':
					// e and g have no mapping, so the whole format is refused with null.
					return null;
				default:
					// Other characters are copied, with letters, backslashes and % escaped so that
					// .NET reads them as text.
					foreach (var letter in AFormat.Substring(i, count))
						result.Append(char.IsLetter(letter) || letter == '\\' || letter == '%' ? "\\" + letter
							: letter.ToString());
					break;
			}
			// Only letters update afterHour, so separators between h and m keep the minutes
			// meaning.
			if (char.IsLetter(c))
				afterHour = lc == 'h';
			i += count;
		}
		var text = result.ToString();
		// A one-character .NET format would be read as a standard format, so it gets a % prefix: d
		// becomes %d.
		return text.Length == 1 ? "%" + text : text;
	}
}
