/*
 * Defines the report element model: a base class with name, event scripts, visibility, change
 * forwarding and JSON load/save; a positioned subclass that fits its rectangle into the parent's
 * client area; text, scan code, image and chart elements; and a folder node for grouping. Property
 * setters compare with the stored value and, only on a real change, call Change(rcLayout), which
 * walks up the parent chain unless the element is silent. Saving writes the base keys first and
 * each subclass adds its own. Loading reads each key with a fallback and writes fields directly,
 * so no change notices fire during load until ReportItem calls Fit. The constant tables pair
 * display names with JSON keys by position, and code indexes them with the integer value of the
 * matching enum.
 */
using System;
using System.Drawing;
using System.Linq;
using Zentevik.Core;
using static Zentevik.Report.ReportJson;
using static Zentevik.Report.ReportUtils;

namespace Zentevik.Report
{

	/// <summary>Gruppe von Berichtselementen</summary>
	class ReportFolder : ReportElement
	{
		/// <summary>
		/// A folder starts with no parent, so its Change calls stop here unless Parent is assigned
		/// later through the public setter.
		/// </summary>
		public ReportFolder(string AName) : base(null)
		{
			Name = AName;
		}

		/// <summary>
		/// With HasEvents false, the inherited Events() returns an empty array for folders, but the
		/// script slots still exist and SaveToJson writes any that are non-empty.
		/// </summary>
		public override bool HasEvents() => false;

		public override string BaseName() => "Folder";

		public override string TypeName() => "Ordner";

	}

	/// <summary>Ausnahme bei Seiten und Berichten</summary>
	public class EReportFile : Exception
	{
		/// <summary>Einfache Ausnahme erzeugen</summary>
		public EReportFile(String Message) : base(Message) { }
	}

	/// <summary>Gemeinsame Tabellen und Konstanten</summary>
	public static class ReportElementsConst
	{
		/// <summary>Mindestgröße von Elementen in cm</summary>
		public const double ITEM_MIN_SIZE = 1;
		/// <summary>Rahmenabstand zum Inhalt</summary>
		public const double FRAME_PADDING = 0.5;
		/// <summary>Rand links und rechts innerhalb des Textelements</summary>
		public const double TEXT_PADDING_X = 1;
		/// <summary>Rand oben und unten innerhalb Textelement</summary>
		public const double TEXT_PADDING_Y = 0.5;

		/// <summary>Kinds of scan code</summary>
		public static readonly String[] CODE_KIND_NAME = { "Code 128", "QR-Code", "DataMatrix" };

		/// <summary>Bezeichnungen für Parameter-Arten</summary>
		public static readonly String[] PARAMETER_KIND_NAME = { "Text", "Zahl", "Datum", "Häkchen", "Auswahl", "Liste", "Knopf" };

		/// <summary>Bezeichnungen für Parameter-Verwendung</summary>
		public static readonly String[] PARAMETER_USE_NAME = { "Datenbank", "Bericht" };

		/// <summary>Namen von Diagrammarten</summary>
		public static readonly String[] CHART_KIND_NAME = { "Linie", "Balken", "Torte" };

		/// <summary>Namen von Ereignissen</summary>
		public static readonly string[] EVENT_NAME = { "OnBeforePrint", "OnAfterPrint", "OnChange" };

		/// <summary>Internal keys for scan code</summary>
		internal static readonly String[] CODE_KIND_KEY = { "barcode", "qrcode", "datamatrix" };

		/// <summary>Internal keys for parameter kinds</summary>
		internal static readonly String[] PARAMETER_KIND_KEY = { "text", "number", "date", "check", "choice", "list", "button" };

		/// <summary>Internal keys for parameter uses</summary>
		internal static readonly String[] PARAMETER_USE_KEY = { "query", "input" };

		/// <summary>Internal keys for chart kinds</summary>
		internal static readonly String[] CHART_KIND_KEY = { "line", "bar", "pie" };

		/// <summary>Horizontale Ausrichtungen</summary>
		public static readonly String[] ALIGN_NAME = { "Links", "Mitte", "Rechts" };

		/// <summary>Vertikale Ausrichtungen</summary>
		public static readonly String[] VALIGN_NAME = { "Oben", "Mitte", "Unten" };

		/// <summary>Formen von Formen</summary>
		public static readonly String[] SHAPE_KIND_NAME = { "Linie", "Linie steigend", "Rechteck", "Abgerundet", "Ellipse", "Dreieck", "Raute" };

		/// <summary>Formatarten von Texten</summary>
		public static readonly string[] FORMAT_NAME = { "Text", "Zahl", "Datum", "Ja/Nein" };

		/// <summary>Formatarten von Texten</summary>
		internal static readonly string[] FORMAT_KEY = { "text", "number", "date", "bool" };

		/// <summary>Voreinstellungen der Formate</summary>
		public static readonly string[] FORMAT_DEFAULT = { "", "#,##0.00", "d", "Nein,Ja" };

		/// <summary>Interne ALIGN-Werte</summary>
		internal static readonly String[] ALIGN_KEY = { "left", "center", "right" };

		/// <summary>Interne VALIGN-Werte</summary>
		internal static readonly String[] VALIGN_KEY = { "top", "middle", "bottom" };

		/// <summary>Internal keys for shape kinds</summary>
		internal static readonly String[] SHAPE_KIND_KEY = { "line", "rise", "rect", "round", "ellipse", "triangle", "diamond" };

		/// <summary>JSON-Schlüssel der Rahmenseiten</summary>
		internal static readonly string[] SIDE_KEY = { "left", "top", "right", "bottom" };
	}

	/// <summary>Basisklasse für Berichtselemente</summary>
	public abstract class ReportElement
	{

		/// <summary>Übergeordnetes Objekt</summary>
		private ReportElement FParent;
		/// <summary>Wird gerade geladen?</summary>
		protected bool FSilent;
		/// <summary>Interner Name für Liste</summary>
		private string FName = "";

		/// <summary>Übergeordnetes Objekt</summary>
		public ReportElement(ReportElement AParent)
		{
			// The parent receives forwarded Change calls and supplies the ClientWidth/ClientHeight
			// that ReportItem.SetBounds fits against.
			FParent = AParent;
		}

		/// <summary>Name des Elementtyps</summary>
		public abstract string BaseName();

		/// <summary>Name des Elementtyps</summary>
		public abstract string TypeName();

		/// <summary>Das Element hat Ereignisse</summary>
		public virtual bool HasEvents() => true;

		/// <summary>Liste der Ereignisse</summary>
		public virtual ReportEvent[] Events() => HasEvents() ? new[] { ReportEvent.evBeforePrint, ReportEvent.evAfterPrint } : Array.Empty<ReportEvent>();

		/// <summary>Interner Name für Liste</summary>
		public string Name { get => FName; set => FName = value; }

		/// <summary>Übergeordnetes Objekt</summary>
		public ReportElement Parent { get => FParent; set => FParent = value; }

		/// <summary>Ereignis-Skripte</summary>
		private readonly string[] FEvents = { "", "", "" };

		/// <summary>Ereignis-Skript lesen</summary>
		public string GetEvent(ReportEvent AEvent) => FEvents[(int)AEvent];

		/// <summary>Ereignis-Skript schreiben</summary>
		public void SetEvent(ReportEvent AEvent, string AValue)
		{
			// The event's integer value indexes the three-slot script array, so a value outside
			// 0..2 throws IndexOutOfRangeException. An identical script raises no change.
			if (AValue != FEvents[(int)AEvent])
			{
				FEvents[(int)AEvent] = AValue;
				// Editing a script is reported as a layout change, like every other setter in this
				// file.
				Change(ReportChange.rcLayout);
			}
		}

		/// <summary>Ereignis-Skript lesen</summary>
		public string this[ReportEvent AEvent]
		{
			// Indexer access is the same as GetEvent/SetEvent, including the change check.
			get => GetEvent(AEvent);
			set => SetEvent(AEvent, value);
		}

		/// <summary>Sichtbarkeit des Objekts</summary>
		private bool FVisible = true;
		/// <summary>Sichtbarkeit des Objekts</summary>
		private string FVisibleIf = "";

		/// <summary>Sichtbarkeit des Objekts</summary>
		public bool Visible
		{
			get { return FVisible; }
			// Setting the same visibility again does nothing, so it does not trigger a redundant
			// layout change.
			set { if (value != FVisible) { FVisible = value; Change(ReportChange.rcLayout); } }
		}

		/// <summary>Sichtbarkeit des Objekts</summary>
		public string VisibleIf
		{
			get { return FVisibleIf; }
			set { if (value != FVisibleIf) { FVisibleIf = value; Change(ReportChange.rcLayout); } }
		}

		/// <summary>Änderung verbreiten</summary>
		public virtual void Change(ReportChange AChange)
		{
			// Silent elements, such as the output copies made by CloneForOutput, swallow changes.
			// Elements without a parent end the chain.
			if (FParent != null && !FSilent)
				FParent.Change(AChange);
		}

		/// <summary>In JSON-Datenstruktur sichern</summary>
		public virtual void SaveToJson(Json AJson)
		{
			// The "type" key holds BaseName, for example "Text" or "Image", and "name" is always
			// written, even when empty.
			AJson["type"].AsString = BaseName();
			AJson["name"].AsString = FName;
			// Only non-empty scripts are written, each under the EVENT_NAME entry at the same
			// index. An element without scripts therefore writes no event keys.
			for (int i = 0; i < FEvents.Length; i++)
				if (FEvents[i] != "")
					AJson[ReportElementsConst.EVENT_NAME[i]].AsString = FEvents[i];
			// Visibility keys are written only when they differ from the defaults that
			// LoadFromJson falls back to, so omitting them round-trips correctly.
			if (!FVisible)
				AJson["visible"].AsBoolean = false;
			if (FVisibleIf != "")
				AJson["visibleIf"].AsString = FVisibleIf;
		}

		/// <summary>Aus JSON-Datenstruktur lesen</summary>
		public virtual void LoadFromJson(Json AJson)
		{
			// A missing name falls back to BaseName, so an unnamed text element loads as "Text".
			// Fields are assigned directly, bypassing the setters and their Change calls.
			FName = JsonText(AJson, "name", BaseName());
			// Every slot is overwritten, so a key missing from the JSON clears that script to ""
			// instead of keeping the old one.
			for (int i = 0; i < FEvents.Length; i++)
				FEvents[i] = JsonText(AJson, ReportElementsConst.EVENT_NAME[i], "");
			FVisible = JsonBool(AJson, "visible", true);
			FVisibleIf = JsonText(AJson, "visibleIf", "");
		}

		/// <summary>Breite des Feldes</summary>
		public virtual double ClientWidth() => 0;

		/// <summary>Höhe des Feldes</summary>
		public virtual double ClientHeight() => 0;
	}

	/// <summary>Berichtselement mit Fläche</summary>
	public abstract class ReportItem : ReportElement
	{
		/// <summary>Linke Koordinate</summary>
		protected double FLeft;

		/// <summary>Obere Koordinate</summary>
		protected double FTop;

		/// <summary>Seitenbreite</summary>
		protected double FWidth;

		/// <summary>Seitenhöhe</summary>
		protected double FHeight;


		/// <summary>Bericht zuordnen</summary>
		public ReportItem(ReportElement AParent) : base(AParent)
		{
			// The default rectangle is 40 by 15 at position 0,0. Subclass constructors may
			// override it: text uses height 6, and charts use 80 by 40.
			FWidth = 40.0;
			FHeight = 15.0;
		}

		/// <summary>In JSON-Datenstruktur sichern</summary>
		public override void SaveToJson(Json AJson)
		{
			// Base keys come first, then the geometry, so a saved item always contains all four
			// coordinates.
			base.SaveToJson(AJson);
			AJson["left"].AsNumber = FLeft;
			AJson["top"].AsNumber = FTop;
			AJson["width"].AsNumber = FWidth;
			AJson["height"].AsNumber = FHeight;
		}

		/// <summary>Aus JSON-Datenstruktur lesen</summary>
		public override void LoadFromJson(Json AJson)
		{
			base.LoadFromJson(AJson);
			// Missing coordinates keep the current values, so a partial JSON object keeps the
			// constructor defaults.
			FLeft = JsonNumber(AJson, "left", FLeft);
			FTop = JsonNumber(AJson, "top", FTop);
			FWidth = JsonNumber(AJson, "width", FWidth);
			FHeight = JsonNumber(AJson, "height", FHeight);
			// Fit runs only after all four values are read, so the loaded rectangle is fitted into
			// the parent as a whole. It needs Parent to be set and may raise rcLayout if it
			// changes any value.
			Fit();
		}

		/// <summary>Koordinaten innerhalb des Feldes erzwingen</summary>
		public void SetBounds(double ALeft, double ATop, double AWidth, double AHeight)
		{
			// Example with minimum 1 and parent client width 100: width 120 becomes 100 and width
			// 0.5 becomes 1. If the parent reports 0, as the base ClientWidth does, Math.Max keeps
			// the range at 1..1.
			var min = MinSize();
			AWidth = EnsureRange(AWidth, min, Math.Max(min, Parent.ClientWidth()));
			AHeight = EnsureRange(AHeight, min, Math.Max(min, Parent.ClientHeight()));
			// Position is limited after size, using the already limited width, so the right edge
			// stays inside the parent. Width 100 with left 70 in a 100-wide parent gives left 0.
			ALeft = EnsureRange(ALeft, 0, Math.Max(0, Parent.ClientWidth() - AWidth));
			ATop = EnsureRange(ATop, 0, Math.Max(0, Parent.ClientHeight() - AHeight));
			// Change fires only when a value really moved, so calling Fit on an already valid
			// rectangle is silent.
			if (ALeft != FLeft || ATop != FTop || AWidth != FWidth || AHeight != FHeight)
			{
				FLeft = ALeft;
				FTop = ATop;
				FWidth = AWidth;
				FHeight = AHeight;
				Change(ReportChange.rcLayout);
			}
		}

		/// <summary>Maße innerhalb des übergeordneten Feldes festlegen</summary>
		public void Fit() => SetBounds(FLeft, FTop, FWidth, FHeight);
		/// <summary>Linke Koordinate</summary>
		public double Left { get => FLeft; set => SetBounds(value, FTop, FWidth, FHeight); }

		/// <summary>Obere Koordinate</summary>
		public double Top { get => FTop; set => SetBounds(FLeft, value, FWidth, FHeight); }

		/// <summary>Seitenbreite</summary>
		public double Width { get => FWidth; set => SetBounds(FLeft, FTop, value, FHeight); }

		/// <summary>Seitenhöhe</summary>
		public double Height { get => FHeight; set => SetBounds(FLeft, FTop, FWidth, value); }

		/// <summary>Mindestgröße des Berichtselementes in cm</summary>
		protected virtual double MinSize() => ReportElementsConst.ITEM_MIN_SIZE;

		/// <summary>Kopie als temporäre, schreibgeschützte Ausgabeinstanz</summary>
		internal ReportItem CloneForOutput()
		{
			// MemberwiseClone copies fields one level deep. The event array, Parent and other
			// referenced objects stay shared with the original, so changing their contents through
			// the clone also shows in the original.
			var Result = (ReportItem)MemberwiseClone();
			// The clone keeps the original's Parent. Marking it silent stops its setters from
			// reporting changes to that parent while it is used for output.
			Result.FSilent = true;
			return Result;
		}
	}

	/// <summary>Textanzeige</summary>
	public class ReportText : ReportItem
	{
		/// <summary>Anzuzeigender Text</summary>
		private string FText;

		/// <summary>Schriftart</summary>
		private ReportFont FFont;

		/// <summary>Textausrichtung</summary>
		private ReportAlign FAlign = ReportAlign.alLeft;

		/// <summary>Ausrichtung vertical</summary>
		private ReportVAlign FVAlign = ReportVAlign.alTop;

		/// <summary>Zeilenumbruch zulassen</summary>
		private bool FWordWrap = true;

		/// <summary>Textfeld kann vertikal wachsen</summary>
		private bool FCanGrow = false;

		/// <summary>Rahmenlinien</summary>
		private ReportSides FFrame = ReportSides.sdNone;

		/// <summary>Dicke der Rahmenlinien</summary>
		private double FFrameWidth = 0.25;

		/// <summary>Farbe der Rahmenlinien</summary>
		private Color FFrameColor = Color.Black;

		/// <summary>Hintergrund</summary>
		private Color FFill = Color.Empty;

		/// <summary>Datentyp dieses Textes</summary>
		private ReportFormat FFormatKind;

		/// <summary>Formatierung des Textes</summary>
		private String FFormat = "";

		/// <summary>Bericht zuordnen</summary>
		public ReportText(ReportElement AParent) : base(AParent)
		{
			// Only the height is overridden, so a new text element is 40 by 6 with the base
			// default width.
			FHeight = 6.0;
			FText = "Text";
			FFont.Name = "Arial";
			FFont.Size = 10;
			FFont.Style = FontStyle.Regular;
			FFont.Color = Color.Black;
		}

		/// <summary>Name des Elementtyps</summary>
		public override String BaseName() => "Text";

		/// <summary>Name des Elementtyps</summary>
		public override string TypeName() => "Text";

		/// <summary>In JSON-Datenstruktur sichern</summary>
		public override void SaveToJson(Json AJson)
		{
			// The font object is always written with all its fields, while alignment, fill, format
			// and frame go through SaveLook and appear only when they differ from the defaults.
			base.SaveToJson(AJson);
			AJson["text"].AsString = FText;
			Json vFont = AJson["font"];
			vFont["name"].AsString = FFont.Name;
			vFont["size"].AsNumber = FFont.Size;
			vFont["bold"].AsBoolean = FFont.Style.HasFlag(FontStyle.Bold);
			vFont["italic"].AsBoolean = FFont.Style.HasFlag(FontStyle.Italic);
			vFont["underline"].AsBoolean = FFont.Style.HasFlag(FontStyle.Underline);
			vFont["color"].AsString = ColorToJson(FFont.Color);
			SaveLook(AJson);
		}

		/// <summary>Aus JSON-Datenstruktur lesen</summary>
		public override void LoadFromJson(Json AJson)
		{
			base.LoadFromJson(AJson);
			FText = JsonText(AJson, "text", FText);
			// LoadLook runs before the font lookup, so a JSON object without "font" still loads
			// its look settings and keeps only the current font.
			LoadLook(AJson);
			Json vFont = JsonFind(AJson, "font");
			if (vFont == null)
				return;
			FFont.Name = JsonText(vFont, "name", FFont.Name);
			// The size is rounded and floored at 1, so a stored 0 or a negative size loads as 1.
			FFont.Size = Math.Max(1, Round(JsonNumber(vFont, "size", FFont.Size)));
			// The style is rebuilt from the three flags, so a missing flag turns that style off
			// instead of keeping the current one.
			FFont.Style = FontStyle.Regular;
			if (JsonBool(vFont, "bold", false))
				FFont.Style |= FontStyle.Bold;
			if (JsonBool(vFont, "italic", false))
				FFont.Style |= FontStyle.Italic;
			if (JsonBool(vFont, "underline", false))
				FFont.Style |= FontStyle.Underline;
			// The fallback is the current color written out as text, so a missing "color" key
			// keeps the color unchanged.
			FFont.Color = JsonToColor(JsonText(vFont, "color", ColorToJson(FFont.Color)));
		}

		/// <summary>Anzuzeigender Text</summary>
		public String Text
		{
			get => FText;
			set
			{
				// This setter shape repeats through the file: the change check, then the
				// assignment, then a layout change notice.
				if (value != FText)
				{
					FText = value;
					Change(ReportChange.rcLayout);
				}
			}
		}

		/// <summary>Schriftart</summary>
		public ReportFont Font
		{
			get => FFont;
			set
			{
				// Unlike the other setters, Font reports a change on every assignment, even of an
				// equal value.
				FFont = value;
				Change(ReportChange.rcLayout);
			}
		}

		/// <summary>Optionales In JSON-Datenstruktur sichern: Aussehen</summary>
		private void SaveLook(Json AJson)
		{
			// Only non-default values are stored. LoadLook's fallbacks match these defaults on a
			// new element, so omitted keys load back the same.
			if (FAlign != ReportAlign.alLeft)
				AJson["align"].AsString = ReportElementsConst.ALIGN_KEY[(int)FAlign];
			if (FVAlign != ReportVAlign.alTop)
				AJson["valign"].AsString = ReportElementsConst.VALIGN_KEY[(int)FVAlign];
			if (!FWordWrap)
				AJson["wordWrap"].AsBoolean = false;
			if (FCanGrow)
				AJson["canGrow"].AsBoolean = true;
			if (FFill != Color.Empty)
				AJson["fill"].AsString = ColorToJson(FFill);
			// The format string is written only together with a non-text kind, so a format set
			// while the kind is text is lost on save.
			if (FFormatKind != ReportFormat.fmText)
			{
				AJson["formatKind"].AsString = ReportElementsConst.FORMAT_KEY[(int)FFormatKind];
				AJson["format"].AsString = FFormat;
			}
			// With no frame sides, the frame width and color are not saved, and a reload keeps
			// whatever the element already had.
			if (FFrame == ReportSides.sdNone)
				return;
			var vFrame = AJson["frame"];
			for (int i = 0; i < ReportElementsConst.SIDE_KEY.Length; i++)
				vFrame[ReportElementsConst.SIDE_KEY[i]].AsBoolean = ((int)FFrame & (1 << i)) != 0;
			vFrame["width"].AsNumber = FFrameWidth;
			vFrame["color"].AsString = ColorToJson(FFrameColor);
		}

		/// <summary>Optionales aus JSON-Datenstruktur lesen: Aussehen</summary>
		private void LoadLook(Json AJson)
		{
			// JsonIndex maps the stored key text to its table position. The current value is the
			// fallback when the key is missing.
			FAlign = (ReportAlign)JsonIndex(AJson, "align", ReportElementsConst.ALIGN_KEY, (int)FAlign);
			FVAlign = (ReportVAlign)JsonIndex(AJson, "valign", ReportElementsConst.VALIGN_KEY, (int)FVAlign);
			FWordWrap = JsonBool(AJson, "wordWrap", FWordWrap);
			// canGrow falls back to false, not to the current value, so a missing key resets it.
			FCanGrow = JsonBool(AJson, "canGrow", false);
			FFormatKind = (ReportFormat)JsonIndex(AJson, "formatKind", ReportElementsConst.FORMAT_KEY, (int)FFormatKind);
			FFormat = JsonText(AJson, "format", FFormat);
			String vFill = JsonText(AJson, "fill", "");
			// A missing or empty "fill" means Color.Empty, which SaveLook treats as no background
			// and does not write.
			FFill = vFill == "" ? Color.Empty : JsonToColor(vFill);
			Json vFrame = JsonFind(AJson, "frame");
			if (vFrame == null)
				return;
			// When a frame object exists, the sides are rebuilt from scratch from its four flags.
			// Without one, the current frame stays.
			FFrame = ReportSides.sdNone;
			for (int i = 0; i < ReportElementsConst.SIDE_KEY.Length; i++)
				if (JsonBool(vFrame, ReportElementsConst.SIDE_KEY[i], false))
					FFrame |= (ReportSides)(1 << i);
			// The loaded width is floored at 0.05, but it is not capped at 20 as the FrameWidth
			// setter caps it.
			FFrameWidth = Math.Max(0.05, JsonNumber(vFrame, "width", FFrameWidth));
			FFrameColor = JsonToColor(JsonText(vFrame, "color", ColorToJson(FFrameColor)));
		}

		/// <summary>Textausrichtung</summary>
		public ReportAlign Align
		{
			get => FAlign;
			set
			{
				if (value != FAlign)
				{
					FAlign = value;
					Change(ReportChange.rcLayout);
				}
			}
		}

		/// <summary>Ausrichtung vertical</summary>
		public ReportVAlign VAlign
		{
			get => FVAlign;
			set
			{
				if (value != FVAlign)
				{
					FVAlign = value;
					Change(ReportChange.rcLayout);
				}
			}
		}

		/// <summary>Textfeld kann vertikal wachsen</summary>
		public bool CanGrow
		{
			get => FCanGrow;
			set
			{
				if (value != FCanGrow)
				{
					FCanGrow = value;
					Change(ReportChange.rcLayout);
				}
			}
		}

		/// <summary>Zeilenumbruch zulassen</summary>
		public bool WordWrap
		{
			get => FWordWrap;
			set
			{
				if (value != FWordWrap)
				{
					FWordWrap = value;
					Change(ReportChange.rcLayout);
				}
			}
		}

		/// <summary>Rahmenlinien</summary>
		public ReportSides Frame
		{
			get => FFrame;
			set
			{
				if (value != FFrame)
				{
					FFrame = value;
					Change(ReportChange.rcLayout);
				}
			}
		}

		/// <summary>Dicke der Rahmenlinien</summary>
		public double FrameWidth { get => FFrameWidth; set { value = EnsureRange(value, 0.05, 20); if (value != FFrameWidth) { FFrameWidth = value; Change(ReportChange.rcLayout); } } }

		/// <summary>Farbe der Rahmenlinien</summary>
		public Color FrameColor
		{
			get => FFrameColor;
			set
			{
				if (value != FFrameColor)
				{
					FFrameColor = value;
					Change(ReportChange.rcLayout);
				}
			}
		}

		/// <summary>Hintergrund</summary>
		public Color Fill
		{
			get => FFill;
			set
			{
				if (value != FFill)
				{
					FFill = value;
					Change(ReportChange.rcLayout);
				}
			}
		}

		/// <summary>Datentyp dieses Textes</summary>
		public ReportFormat FormatKind { get => FFormatKind; set { if (value != FFormatKind) { FFormatKind = value; Change(ReportChange.rcLayout); } } }

		/// <summary>Formatierung dieses Textes</summary>
		public string Format { get => FFormat; set { if (value != FFormat) { FFormat = value; Change(ReportChange.rcLayout); } } }

		/// <summary>
		/// Einen eingesetzten Wert nach Formatart und Format darstellen (leeres Format: FORMAT_DEFAULT).
		/// ARaw ist der Wert selbst, AText seine Textform; passt der Wert nicht zur Formatart, bleibt der Text.
		/// </summary>
		public string FormatValue(object ARaw, string AText)
		{
			// The text kind, null and DBNull all return the given text unchanged, without any
			// formatting.
			if (FFormatKind == ReportFormat.fmText || ARaw == null || ARaw is DBNull)
				return AText;
			// An empty format uses the kind's default by index: "#,##0.00" for numbers, "d" for
			// dates and "Nein,Ja" for flags.
			string vFormat = FFormat != "" ? FFormat : ReportElementsConst.FORMAT_DEFAULT[(int)FFormatKind];
			// The current culture drives both date parsing and output, so the same value can
			// render differently on other machines.
			var vCulture = System.Globalization.CultureInfo.CurrentCulture;
			try
			{
				switch (FFormatKind)
				{
					case ReportFormat.fmNumber:
						// Booleans are excluded so they never print as numbers, and a value
						// ToNumber rejects keeps its text. With "#,##0.00" under an English
						// culture, 1234.5 gives "1,234.50".
						return ARaw is not bool && ToNumber(ARaw, out decimal vNumber) ? vNumber.ToString(vFormat, vCulture) : AText;
					case ReportFormat.fmDate:
						DateTime vDate;
						// A DateTimeOffset uses its DateTime part. A string is first tried,
						// trimmed, with ReportParameter.ParseDate and then with the culture's
						// TryParse. Any other type returns the original text.
						if (ARaw is DateTime vMoment)
							vDate = vMoment;
						else if (ARaw is DateTimeOffset vOffset)
							vDate = vOffset.DateTime;
						else if (!(ARaw is string vDateText && (ReportParameter.ParseDate(vDateText.Trim(), out vDate)
							|| DateTime.TryParse(vDateText, vCulture, System.Globalization.DateTimeStyles.None, out vDate))))
							return AText;
						return vDate.ToString(vFormat, vCulture);
					case ReportFormat.fmBool:
						bool vFlag;
						// The flag comes from a bool directly, from a string through
						// ReportParameter.IsTrue, or from a number as non-zero. Anything else
						// keeps the text.
						if (ARaw is bool vBool)
							vFlag = vBool;
						else if (ARaw is string vFlagText)
							vFlag = ReportParameter.IsTrue(vFlagText);
						else if (ToNumber(ARaw, out decimal vFlagNumber))
							vFlag = vFlagNumber != 0;
						else
							return AText;
						// "Nein,Ja": Text für falsch, Text für wahr
						int vComma = vFormat.IndexOf(',');
						// With "Nein,Ja", true gives "Ja" and false gives "Nein". Without a comma,
						// as in "X", true gives "X" and false gives "". Only the first comma
						// splits, so "a,b,c" gives "b,c" for true.
						return vComma < 0 ? (vFlag ? vFormat : "") : vFlag ? vFormat.Substring(vComma + 1) : vFormat.Substring(0, vComma);
					default:
						return AText;
				}
			}
			catch (FormatException)
			{
				// Only FormatException is caught, for example from a bad custom pattern, and the
				// raw text is used instead. Other exceptions still propagate.
				return AText;   // ungültiges Format
			}
		}
	}

	/// <summary>Auszugebender Code</summary>
	public class ReportScancode : ReportItem
	{
		/// <summary>Art des Barcode</summary>
		private CodeKind FKind;

		/// <summary>Anzuzeigender Code</summary>
		private string FValue;

		/// <summary>Bericht zuordnen</summary>
		public ReportScancode(ReportElement AParent) : base(AParent) => FValue = "1234567890";


		/// <summary>Name des Elementtyps</summary>
		public override string BaseName() => "Scancode";

		/// <summary>Name des Elementtyps</summary>
		public override string TypeName() => ReportElementsConst.CODE_KIND_NAME[(int)FKind];

		/// <summary>In JSON-Datenstruktur sichern</summary>
		public override void SaveToJson(Json AJson)
		{
			base.SaveToJson(AJson);
			// The kind is saved by key through its integer value, and TypeName uses the same index
			// into CODE_KIND_NAME for display.
			AJson["kind"].AsString = ReportElementsConst.CODE_KIND_KEY[(int)FKind];
			AJson["value"].AsString = FValue;
		}

		/// <summary>Aus JSON-Datenstruktur lesen</summary>
		public override void LoadFromJson(Json AJson)
		{
			base.LoadFromJson(AJson);
			FKind = (CodeKind)JsonIndex(AJson, "kind", ReportElementsConst.CODE_KIND_KEY, (int)FKind);
			FValue = JsonText(AJson, "value", FValue);
		}

		/// <summary>Art des Barcode</summary>
		public CodeKind Kind { get => FKind; set { if (value != FKind) { FKind = value; Change(ReportChange.rcLayout); } } }

		/// <summary>Anzuzeigender Code</summary>
		public String Value { get => FValue; set { if (value != FValue) { FValue = value; Change(ReportChange.rcLayout); } } }
	}

	/// <summary>Auszugebende Grafikdatei</summary>
	public class ReportImage : ReportItem, IDisposable
	{
		/// <summary>Cachebuffer für Zeichenoperationen</summary>
		private Object FCache;

		/// <summary>Darzustellendes Bild</summary>
		private Byte[] FData = Array.Empty<Byte>();

		/// <summary>Seitenverhältnis beibehalten</summary>
		private Boolean FProportional = true;

		/// <summary>Bericht zuordnen</summary>
		public ReportImage(ReportElement AParent) : base(AParent) { }

		/// <summary>Verwendete Ressourcen freigeben</summary>
		public void Dispose()
		{
			// Clearing the cache disposes the old cache object if it is IDisposable.
			SetCache(null);
			System.GC.SuppressFinalize(this);
		}

		/// <summary>Name des Elementtyps</summary>
		public override String BaseName() => "Image";

		/// <summary>Name des Elementtyps</summary>
		public override String TypeName() => "Image";

		/// <summary>In JSON-Datenstruktur sichern</summary>
		public override void SaveToJson(Json AJson)
		{
			base.SaveToJson(AJson);
			// The image bytes are embedded in the JSON as hex text, so a saved report does not
			// depend on the source file.
			AJson["data"].AsString = BytesToHex(FData);
			if (!FProportional)
				AJson["proportional"].AsBoolean = false;
		}

		/// <summary>Aus JSON-Datenstruktur lesen</summary>
		public override void LoadFromJson(Json AJson)
		{
			base.LoadFromJson(AJson);
			FData = HexToBytes(JsonText(AJson, "data", ""));
			FProportional = JsonBool(AJson, "proportional", true);
			// The "file" key is used only when no embedded data loaded and the path exists. The
			// bytes read from it are then embedded on the next save.
			String vFile = JsonText(AJson, "file", ""); // ältere Berichte
			if (FData.Length == 0 && vFile != "" && System.IO.File.Exists(vFile))
				FData = System.IO.File.ReadAllBytes(vFile);
			// The cache is dropped after every load, so drawing code must rebuild it from the new
			// data.
			Cache = null;
		}

		/// <summary>Bilddaten direkt setzen</summary>
		private void SetCache(Object AValue)
		{
			// Assigning the same reference is a no-op and disposes nothing. Otherwise the previous
			// cache is disposed before the new one is stored, so the image takes ownership of
			// whatever object is assigned.
			if (AValue != FCache)
			{
				(FCache as IDisposable)?.Dispose();
				FCache = AValue;
			}
		}

		/// <summary>Cachebuffer für Zeichenoperationen</summary>
		public Object Cache { get => FCache; set => SetCache(value); }

		/// <summary>Darzustellendes Bild</summary>
		public Byte[] Data { get => FData; set { FData = value; Cache = null; Change(ReportChange.rcLayout); } }

		/// <summary>Bild aus Datei laden</summary>
		public void LoadFromFile(String AFileName) => Data = System.IO.File.ReadAllBytes(AFileName);

		/// <summary>Bild löschen</summary>
		public void Clear() => Data = Array.Empty<Byte>();

		/// <summary>Leer?</summary>
		public bool Empty => FData.Length == 0;

		/// <summary>Leerraum ergänzen, um das Seitenverhältnis zu bewahren</summary>
		public Boolean Proportional { get => FProportional; set { if (value != FProportional) { FProportional = value; Change(ReportChange.rcLayout); } } }

		/// <summary>Bildtyp und Abmessungen als klartext</summary>
		public string Info()
		{
			// Empty data is reported as "(leer)" without trying to decode it.
			if (FData.Length == 0)
				return "(leer)";
			try
			{
				// The bytes are decoded in memory. Any failure, including data that is not an
				// image, is reported as "(kein Bild)", and a valid image gives text such as "PNG
				// 640 × 480".
				using var vStream = new System.IO.MemoryStream(FData);
				using var vImage = Image.FromStream(vStream);
				string vKind = new System.Drawing.ImageFormatConverter().ConvertToString(vImage.RawFormat) ?? "";
				return $"{vKind.ToUpperInvariant()} {vImage.Width} × {vImage.Height}";
			}
			catch { return "(kein Bild)"; }
		}
	}

	/// <summary>Anzuzeigendes Diagramm</summary>
	public class ReportChart : ReportItem
	{
		/// <summary>Diagrammart</summary>
		private ReportChartKind FKind;

		/// <summary>Titel des Diagramms</summary>
		private String FTitle = "";

		/// <summary>Legende freistellen</summary>
		private Boolean FLegend;

		/// <summary>Anzuzeigede Werte der Datenreihen</summary>
		private String FValues;

		/// <summary>Bericht zuordnen</summary>
		public ReportChart(ReportElement AParent) : base(AParent)
		{
			// A new chart is 80 by 40 with a legend and three sample lines joined by
			// Environment.NewLine.
			FWidth = 80.0;
			FHeight = 40.0;
			FLegend = true;
			FValues = "Reihe;A;3" + Environment.NewLine + "Reihe;B;5" + Environment.NewLine + "Reihe;C;2";
		}

		/// <summary>Name des Elementtyps</summary>
		public override String BaseName() => "Chart";

		public override string TypeName() => "Chart";

		/// <summary>In JSON-Datenstruktur sichern</summary>
		public override void SaveToJson(Json AJson)
		{
			base.SaveToJson(AJson);
			AJson["kind"].AsString = ReportElementsConst.CHART_KIND_KEY[(int)FKind];
			AJson["title"].AsString = FTitle;
			AJson["legend"].AsBoolean = FLegend;
			// Values are saved as a JSON array with one string per text line, as returned by
			// ReportUtils.Lines.
			var vArray = new JsonArray();
			AJson["values"].AsArray = vArray;
			foreach (string vLine in ReportUtils.Lines(FValues))
				vArray.Add(new Json(vLine));
		}

		/// <summary>Aus JSON-Datenstruktur lesen</summary>
		public override void LoadFromJson(Json AJson)
		{
			base.LoadFromJson(AJson);
			FKind = (ReportChartKind)JsonIndex(AJson, "kind", ReportElementsConst.CHART_KIND_KEY, (int)FKind);
			FTitle = JsonText(AJson, "title", FTitle);
			FLegend = JsonBool(AJson, "legend", FLegend);
			Json vArray = ReportJson.JsonFind(AJson, "values");
			if (vArray == null)
				return;
			// When "values" is present, its entries replace the text, joined by
			// Environment.NewLine, and an empty array gives "". A missing key keeps the sample
			// lines.
			FValues = "";
			for (int i = 0; i < vArray.AsArray.Count; i++)
			{
				if (i > 0)
					FValues += Environment.NewLine;
				FValues += vArray.AsArray[i].AsString;
			}
		}

		/// <summary>Diagrammart</summary>
		public ReportChartKind Kind { get => FKind; set { if (value != FKind) { FKind = value; Change(ReportChange.rcLayout); } } }

		/// <summary>Titel des Diagramms</summary>
		public String Title { get => FTitle; set { if (value != FTitle) { FTitle = value; Change(ReportChange.rcLayout); } } }

		/// <summary>Legende freistellen</summary>
		public Boolean Legend { get => FLegend; set { if (value != FLegend) { FLegend = value; Change(ReportChange.rcLayout); } } }

		/// <summary>Anzuzeigede Werte der Datenreihen</summary>
		public String Values { get => FValues; set { if (value != FValues) { FValues = value; Change(ReportChange.rcLayout); } } }
	}
}
