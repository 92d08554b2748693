using System;
using System.Drawing;
using System.Globalization;
using System.Collections.Generic;
using Zentevik.Core;

namespace Zentevik.Report;

// Ein Band einer Seite:
// Ein Band hat einen Typ und einen Satz Eigenschaften.
// Ein Band kann ein oder mehere Texte und/oder Bilder enthalten.
public class ReportBand: ReportElement
{
	// Die übergeordnete Seite
	internal ReportPage FPage;

	// Die Höhe des Bandes
	private double FHeight;

	// Die Items des Bandes
	internal List<ReportItem> FItems;

	// Das Data-Set des Bandes
	internal ReportDataSet FDataSet;

	// Der Typ des Bandes
	internal BandType FType;

	// Name des Data-Sets aus der Datei
	internal string FDataSetName = "";

	// Gruppe (bei Header und Footer)
	internal string FGroup = "";

	// Kopfzeile jeder Seite wiederholen
	internal bool FRepeat = true;

	// Alte Reports: Band-Typ und Art
	internal string FOldType = "";
	/// <summary>
	/// Filled only while loading a band whose FOldType is set; a missing kind then counts as
	/// "data".
	/// </summary>
	internal string FOldKind = "";

	// Parent-Konstruktor
	// Ein Band wird immer innerhalb einer Seite angelegt.
	public ReportBand(ReportPage APage): base(APage)
	{
		FPage = APage;
		FHeight = ReportConst.BAND_DEFAULT_HEIGHT;
		FItems = new List<ReportItem>();
	}

	// Der Name der Instanz
	public override string BaseName() => "Band";

	// Der Name des Typs;
	// Header- und Footer-Bänder erhalten die Gruppe
	public override string TypeName() => $"{ReportConst.BAND_TYPE_NAME[(int)FType]}{(HasGroup && FGroup.Trim() != "" ? $" {FGroup.Trim()}" : "")}";

	// Breite des untergeordneten Arbeitsbereichs
	public override double ClientWidth() => FPage.PrintWidth;

	// Höhe des untergeordneten Arbeitsbereichs
	public override double ClientHeight() => FHeight;

	// Das Item mit dem angegebenen Index holen
	public ReportItem Items(int AIndex) => FItems[AIndex];

	// Anzahl der direkt enthaltenen Items
	public int ItemCount => FItems.Count;

	// Index eines Items holen (-1, falls nicht vorhanden)
	public int IndexOfItem(ReportItem AItem) => FItems.IndexOf(AItem);

	// Ein neues Item anhängen (typspezifisch angelegt)
	public ReportItem AddItem(Type AClass)
	{
		// AClass needs a constructor taking this band, otherwise CreateInstance throws; a type not
		// derived from ReportItem fails at the cast.
		ReportItem Result = (ReportItem)Activator.CreateInstance(AClass, this);
		Result.Name = FPage.Report.UniqueName(Result);
		// Example: the last item at Left 50 with Width 40 gives NewRight 90. A 30 mm item fits in
		// a 190 mm band, but in a 100 mm band 120 > 100, so it starts at 0. Top is always 0.
		double NewRight = 0;

		// Gibt es schon Items am Band?
		if (FItems.Count > 0)
			// Neues Item hinter dem letzten Item einsetzen
			NewRight = FItems[FItems.Count - 1].Left + FItems[FItems.Count - 1].Width;

		// Gäbe es horizontal keinen Platz, dann links anhängen
		if (NewRight + Result.Width > ClientWidth())
			NewRight = 0;

		// Item und sein Parent verbinden und einsetzen
		FItems.Add(Result);
		Result.SetBounds(NewRight, 0, Result.Width, Result.Height);
		Change(ReportChange.rcStructure);
		return Result;
	}

	// Das Element AItem löschen
	public void DeleteItem(ReportItem AItem)
	{
		// Remove returns false for an item of another band; nothing is then disposed and no change
		// is reported.
		if (FItems.Remove(AItem))
		{
			(AItem as IDisposable)?.Dispose();
			Change(ReportChange.rcStructure);
		}
	}

	// Item im Band in den Vordergrund verschieben
	public void MoveItemToFront(ReportItem AItem)
	{
		int Gap = FItems.IndexOf(AItem);
		// The end of the list is the front and index 0 the back. A missing item (-1), or one
		// already last, leaves the list and change state untouched.
		if (Gap < 0 || Gap == FItems.Count - 1) return;
		FItems.RemoveAt(Gap);
		FItems.Add(AItem);
		Change(ReportChange.rcStructure);
	}

	// Item im Band in den Hintergrund verschieben
	public void MoveItemToBack(ReportItem AItem)
	{
		int Gap = FItems.IndexOf(AItem);
		if (Gap <= 0) return;
		FItems.RemoveAt(Gap);
		FItems.Insert(0, AItem);
		Change(ReportChange.rcStructure);
	}

	// Item AItem von seinem Band lösen und an diesem Band an der Stelle AGap ablegen.
	// AGap ist die Trennstelle zwischen Items
	// AGap links der Items = 0 .. AGap rechts der Items = ItemCount
	public void AdoptItem(ReportItem AItem, int AGap = -1)
	{
		// AItem.Parent must be a ReportBand, otherwise the cast throws.
		ReportBand Source = (ReportBand)AItem.Parent;
		int i = Source.IndexOfItem(AItem);
		if (Source == this)
		{
			// Nicht verschieben?
			if (AGap < 0 || AGap == i || AGap == i + 1) return;
			// Band intern verschieben: Quellindex entfällt
			if (AGap > i) AGap--;
		}
		

		// Aus Quellband lösen
		Source.FItems.Remove(AItem);

		// Neues Parent einsetzen
		AItem.Parent = this;

		// Direkt im Band einsetzen
		if (AGap < 0)
			FItems.Add(AItem);
		else
			FItems.Insert(Math.Min(AGap, FItems.Count), AItem);

		// Koordinaten anpassen
		AItem.Fit();
		// Fit runs after the parent change so the item is fitted to this band's size. A gap beyond
		// ItemCount has been appended at the end.
		Change(ReportChange.rcStructure);
	}

	// Höhe als Text in mm
	public string SizeText() => string.Format(CultureInfo.CurrentCulture, "{0:0.######} mm", FHeight);

	// Band in Json-Objekt speichern
	public override void SaveToJson(Json AJson)
	{
		base.SaveToJson(AJson);
		SaveOwnValues(AJson);

		// Items einbauen
		JsonArray Items = new JsonArray();
		// The array is attached before filling and keeps the list order, so the front-to-back
		// order survives saving.
		AJson["items"].AsArray = Items;
		for (int i = 0; i < FItems.Count; i++)
		{
			Json ItemJson = new Json(null);
			Items.Add(ItemJson);
			FItems[i].SaveToJson(ItemJson);
		}
	}

	// Eigenschaften sichern (von Seiten-Band zu erben)
	protected virtual void SaveOwnValues(Json AJson)
	{
		// Band-Typ
		AJson["kind"].AsString = ReportConst.BAND_TYPE_KEY[(int)FType];

		// Bandhöhe
		AJson["height"].AsNumber = FHeight;

		// DatenSet
		if (FDataSet != null) AJson["dataSet"].AsString = FDataSet.Name;

		// Gruppe
		if (HasGroup && FGroup != "") AJson["group"].AsString = FGroup;

		// Repeat
		if (FType == BandType.btHeader) AJson["repeat"].AsBoolean = FRepeat;

		// Frame Sides
		if (FFrame == ReportSides.sdNone) return;
		// The frame object is written only when at least one side is set.
		Json Frame = AJson["frame"];
		// Bit i of FFrame belongs to SIDE_KEY[i]; for example, i = 2 tests mask 4.
		for (int i = 0; i < 4; i++)
			Frame[ReportElementsConst.SIDE_KEY[i]].AsBoolean = (FFrame & (ReportSides)(1 << i)) != ReportSides.sdNone;
		Frame["width"].AsNumber = FFrameWidth;
		Frame["color"].AsString = ReportJson.ColorToJson(FFrameColor);
	}

	// Aus Json-Objekt laden
	public override void LoadFromJson(Json AJson)
	{
		// Band-Name, ... laden
		base.LoadFromJson(AJson);

		// Bandhöhe
		FHeight = Math.Max(ReportConst.BAND_MIN_HEIGHT, ReportJson.JsonNumber(AJson, "height", FHeight));

		// DatenSet
		FDataSetName = ReportJson.JsonText(AJson, "dataSet", "");

		// alte Reports "type" und "condition"
		string Kind = ReportJson.JsonText(AJson, "kind", "");
		// For old band names the page sets FOldType before this call. The kind text is then the
		// old kind, and a missing kind means "data". The group comes from "condition" only for
		// kind "group", and FType is not changed here.
		if (FOldType != "")
		{
			FOldKind = Kind == "" ? "data" : Kind;
			FGroup = FOldKind == "group" ? ReportJson.JsonText(AJson, "condition", "").Trim() : "";
		}

		// neuer Report
		else
		{
			// Band-Typ
			FType = (BandType)ReportJson.JsonIndex(AJson, "kind", ReportConst.BAND_TYPE_KEY, (int)FType);

			// Gruppe
			FGroup = ReportJson.JsonText(AJson, "group", "");

			// Repeat "Kopfzeile jeder Seite wiederholen"
			FRepeat = ReportJson.JsonBool(AJson, "repeat", FRepeat);
		}

		// Frame: älteres File ohne Frame?
		Json Frame = ReportJson.JsonFind(AJson, "frame");
		// Without a frame object, FFrame, width and color keep their values. With one, all sides
		// are reset first and the width is held at 0.05 or more.
		if (Frame != null)
		{
			// Frame Sides
			FFrame = ReportSides.sdNone;
			for (int i = 0; i < 4; i++)
				if (ReportJson.JsonBool(Frame, ReportElementsConst.SIDE_KEY[i], false))
					FFrame |= (ReportSides)(1 << i);

			// Linienbreite und -farbe
			FFrameWidth = Math.Max(0.05, ReportJson.JsonNumber(Frame, "width", FFrameWidth));
			FFrameColor = ReportJson.JsonToColor(ReportJson.JsonText(Frame, "color", ReportJson.ColorToJson(FFrameColor)));
		}

		// Items des Bandes einbauen: im JSON steht nur der Klassen-Name.
		Json Items = ReportJson.JsonFind(AJson, "items");
		// Without an items array the band keeps its items; loaded items are appended to FItems
		// rather than replacing it.
		if (Items == null) return;
		for (int i = 0; i < Items.AsArray.Count; i++)
		{
			// Item im Band einsetzen
			Type ItemType = ReportJson.ItemClassOf(ReportJson.JsonText(Items.AsArray[i], "type", ""));
			// The "type" text picks the item class, which needs a constructor taking the band. The
			// item is listed before it loads its own values.
			ReportItem ItemInstance = (ReportItem)Activator.CreateInstance(ItemType, this);
			FItems.Add(ItemInstance);

			// Item mit den Werten des JSON-Objektes initialisieren
			ItemInstance.LoadFromJson(Items.AsArray[i]);
		}
	}

	// Der Index in der Parent-Liste
	public int Index => FPage.FBands.IndexOf(this);

	// Die Top-Koordinate des Bandes in der Bearbeitungsebene:
	// oberer Rand plus die Höhen der davor liegenden Bänder
	public double Top
	{
		get
		{
			// Example: MarginTop 10 with earlier bands of 20 and 30 mm gives Top 60. A band not on
			// the page (Index -1) gets MarginTop.
			double Result = FPage.MarginTop;
			for (int i = 0; i < Index; i++)
				Result += FPage[i].Height;
			return Result;
		}
	}

	// Die übergeordneter Page
	public ReportPage Page => FPage;

	// Die Höhe des Bandes:
	// Setter: es dürfen nur höhere Werte gesetzt werden als die Items im Band enthält
	public double Height
	{
		get => FHeight;
		set
		{
			// MinHeight = max(alle Band-Items)
			double MinHeight = Math.Max(value, ReportConst.BAND_MIN_HEIGHT);
			for (int i = 0; i < FItems.Count; i++)
				MinHeight = Math.Max(MinHeight, FItems[i].Height);

			// Setzen
			if (MinHeight == FHeight) return;
			FHeight = MinHeight;

			// anpassen
			for (int i = 0; i < FItems.Count; i++)
				FItems[i].Fit();
			Change(ReportChange.rcLayout);
		}
	}

	// Höhe direkt setzen, ohne Anpassung und Benachrichtigung
	internal void SetHeightDirect(double AValue) => FHeight = AValue;

	// Das Data-Set des Bandes
	public ReportDataSet DataSet
	{
		get => FDataSet;
		set
		{
			if (value == FDataSet) return;
			FDataSet = value;
			Change(ReportChange.rcStructure);
		}
	}

	// Image-Frame: Der Rahmen um das Band

	// Welche Bereiche einrahmen
	private ReportSides FFrame;

	// Die Linien...
	private double FFrameWidth = 0.25;

	// ... und ihre Farbe
	private Color FFrameColor = Color.Black;

	// Der Sides-Parameter
	public ReportSides Frame
	{
		get => FFrame;
		set
		{
			if (value == FFrame) return;
			FFrame = value;
			Change(ReportChange.rcLayout);
		}
	}

	// Der Parameter „Linienbreite“
	public double FrameWidth
	{
		get => FFrameWidth;
		set
		{
			// Clamped to 0.05 .. 20 before comparing, so 30 stores 20.
			value = ReportUtils.EnsureRange(value, 0.05, 20);
			if (value == FFrameWidth) return;
			FFrameWidth = value;
			Change(ReportChange.rcLayout);
		}
	}

	// Der Parameter „Linienfarbe“
	public Color FrameColor
	{
		get => FFrameColor;
		set
		{
			if (value == FFrameColor) return;
			FFrameColor = value;
			Change(ReportChange.rcLayout);
		}
	}

	// Eigenes Text-Item am Band zum Zeichnen des Frames anlegen (bzw. null wenn kein Frame)
	internal ReportText FrameItem()
	{
		// leere Area
		if (FFrame == ReportSides.sdNone) return null;

		// Item anlegen, das den Band-Umriss zeichnet
		ReportText FramePart = (ReportText)(new ReportText(this).CloneForOutput());
		// The outline covers the whole band: print width by band height.
		FramePart.SetBounds(0, 0, ClientWidth(), FHeight);
		FramePart.Frame = FFrame;
		FramePart.FrameWidth = FFrameWidth;
		FramePart.FrameColor = FFrameColor;

		// liefern
		return FramePart;
	}

	// Der Typ des Bandes:
	// passt er nicht zur Rangfolge, wird das Band verschoben oder der alte Typ bleibt
	public BandType Type
	{
		get => FType;
		set
		{
			// A child band can never become the first band, so setting it on index 0 is ignored.
			if (value == FType || (value == BandType.btChild && Index == 0)) return;
			BandType OldType = FType;
			FType = value;
			// If the new rank does not fit here, the band moves to the last gap its rank allows.
			// If that move is refused, the old type returns and the change is still reported.
			if (!Page.RankFits(this, Index)) Page.MoveBand(this, Page.RankGap(this));
			if (!Page.RankFits(this, Index)) FType = OldType;
			Change(ReportChange.rcStructure);
		}
	}

	// Header- und Footer-Bänder haben eine Gruppe
	public bool HasGroup => FType == BandType.btHeader || FType == BandType.btFooter;

	// Die Gruppe des Bandes
	public string Group
	{
		get => FGroup;
		set
		{
			if (value == FGroup) return;
			FGroup = value;
			Change(ReportChange.rcStructure);
		}
	}

	// Kopfzeile jeder Seite wiederholen
	public bool Repeat
	{
		get => FRepeat;
		set
		{
			if (value == FRepeat) return;
			FRepeat = value;
			Change(ReportChange.rcLayout);
		}
	}
}
