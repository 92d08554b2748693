using System;
using System.Drawing;
using System.Linq;
using System.Collections.Generic;
using Zentevik.Core;



//-- Elemente der Ebene Report.cs ---------------------------------------

namespace Zentevik.Report;

// Konstanten des Reports
public static class ReportConst
{
	// Minimale Bandhöhe in mm
	public const double BAND_MIN_HEIGHT = 1;

	// Neue Bänder haben 20 mm Höhe
	public const double BAND_DEFAULT_HEIGHT = 20;

	// Standard-Margin in allen vier Richtungen
	public const double PAGE_DEFAULT_MARGIN = 10;

	// Version des Report-Dateiformats
	public const int REPORT_FILE_VERSION = 2;

	// Minimale Breite und Höhe des eigenen Papierformats in mm
	public const double PAPER_MIN_SIZE = 10;

	// Papierformate in mm (ISO 216 / DIN 476); „Frei“ ist das eigene Format
	public static readonly PaperInfo[] PAPER_INFO =
	[
		new("A0", 841, 1189), // A0 841 x 1189
		new("A1", 594,  841), // A1 594 x 841
		new("A2", 420,  594), // A2 420 x 594
		new("A3", 297,  420), // A3 297 x  420
		new("A4", 210,  297), // A4 210 x  297
		new("A5", 148,  210), // A5 148 x  210
		new("A6", 105,  148), // A6 105 x  148
		new("B4", 250,  353), // B4  250 x 353
		new("B5", 176,  250), // B5  176 x 250
		new("C4", 229,  324), // C4  229 x 324
		new("C5", 162,  229), // C5  162 x 229
		new("C6", 114,  162), // C6  114 x 162
		new("Frei", 100, 100) // FREI: mm
	];

	// Anzeigenamen der Band-Typen.
	// Die Reihenfolge muss mit den Enums übereinstimmen
	public static readonly string[] BAND_TYPE_NAME =
	{
		"Data",				// btData
		"Child",			// btChild
		"Header",			// btHeader
		"Footer",			// btFooter
		"Report-Header",	// btReportHeader
		"Report-Footer",	// btReportFooter
		"Page-Header",		// btPageHeader
		"Page-Footer"		// btPageFooter
	};

	// Namen der festen Enum-Listen
	public static readonly string[] ORIENTATION_NAME =
	{
		"Hochformat",     // orPortrait
		"Querformat"      // orLandscape
	};

	// The design values of the JSON file: Key -Value/Index.
	// The order must match the enums
	internal static readonly string[] BAND_TYPE_KEY =
	{
		"data",			// btData
		"child",		// btChild
		"header",		// btHeader
		"footer",		// btFooter
		"reportHeader",	// btReportHeader
		"reportFooter",	// btReportFooter
		"pageHeader",	// btPageHeader
		"pageFooter"	// btPageFooter
	};

	// Werte des JSON-Files: Schlüssel = Wert/Index.
	// Die Reihenfolge muss mit den Enums übereinstimmen
	internal static readonly string[] ORIENTATION_KEY =
	{
		"portrait",       // orPortrait
		"landscape"       // orLandscape
	};
}

// Eine Seite eines Berichts hat Bänder, Orientation, Size, ...
public class ReportPage : ReportElement
{
	// Parent-Konstruktor
	public ReportPage(Report AReport)
		: base(AReport)
	{
		// übergeordneter Report
		FReport = AReport;

		// Liste der Bänder
		FBands = new List<ReportBand>();

		// Standard-Margins
		FPaperSize = PaperSize.psA4;
		// Defaults are A4 portrait with 10 mm on every side, giving a print area of 190 x 277 mm.
		FOrientation = PaperOrientation.orPortrait;
		FMarginLeft = ReportConst.PAGE_DEFAULT_MARGIN;
		FMarginTop = ReportConst.PAGE_DEFAULT_MARGIN;
		FMarginRight = ReportConst.PAGE_DEFAULT_MARGIN;
		FMarginBottom = ReportConst.PAGE_DEFAULT_MARGIN;
	}

	// Der Name der Instanz
	public override string BaseName() => "Page";

	// Der Name des Seiten-Typs - Alle Seiten gleichberechtigt
	public override string TypeName() => "Page";

	// Rang eines Bandes in der Band-Folge:
	// 0 = Report-/Page-Header, 1 = Detail-Bänder, 2 = Report-Footer, 3 = Page-Footer
	internal static int BandRank(ReportBand ABand)
	{
		// Bands must stay sorted by this rank; data, child, header and footer bands all share rank
		// 1.
		switch (ABand.Type)
		{
			case BandType.btReportHeader:
			case BandType.btPageHeader:
				return 0;
			case BandType.btReportFooter:
				return 2;
			case BandType.btPageFooter:
				return 3;
			default:
				return 1;
		}
	}

	// Die Namen der Papierformate
	private static string[] PaperNames()
	{
		// The order follows PAPER_INFO, so JsonIndex returns the PaperSize value directly.
		string[] Result = new string[ReportConst.PAPER_INFO.Length];
		for (int i = 0; i < Result.Length; i++) Result[i] = ReportConst.PAPER_INFO[i].Name;
		return Result;
	}

	// Konfiguration der Seite in Json-Objekt speichern
	public override void SaveToJson(Json AJson)
	{
		// Name
		base.SaveToJson(AJson);

		// Papiertyp (Text)
		AJson["paper"].AsString = ReportConst.PAPER_INFO[(int)FPaperSize].Name;
		// Custom width and height are written only for the custom paper, but loading reads them in
		// any case.
		if (FPaperSize == PaperSize.psCustom)
		{
			// Breite und Höhe des Papiers
			AJson["paperWidth"].AsNumber = FCustomWidth;
			AJson["paperHeight"].AsNumber = FCustomHeight;
		}

		// Orientation
		AJson["orientation"].AsString = ReportConst.ORIENTATION_KEY[(int)FOrientation];

		// EndlessHeight
		AJson["endless"].AsBoolean = FEndlessHeight;

		// Seitenränder
		AJson["marginLeft"].AsNumber = FMarginLeft;
		AJson["marginTop"].AsNumber = FMarginTop;
		AJson["marginRight"].AsNumber = FMarginRight;
		AJson["marginBottom"].AsNumber = FMarginBottom;

		// Bänder
		JsonArray Bands = new JsonArray();
		AJson["bands"].AsArray = Bands;
		for (int i = 0; i < FBands.Count; i++)
		{
			Json BandJson = new Json(null);
			Bands.Add(BandJson);
			FBands[i].SaveToJson(BandJson);
		}
	}

	// Konfiguration der Seite aus Json-Objekt laden
	public override void LoadFromJson(Json AJson)
	{
		// Name
		base.LoadFromJson(AJson);

		// Papiertyp: fehlt er im JSON, wird der vorherige genommen
		FPaperSize = (PaperSize)ReportJson.JsonIndex(AJson, "paper", PaperNames(), (int)FPaperSize);

		// eigene Papiergröße: Breite und Höhe des Formats, sonst der bisherige Wert
		FCustomWidth = Math.Max(ReportConst.PAPER_MIN_SIZE, ReportJson.JsonNumber(AJson, "paperWidth", FCustomWidth));
		// A missing value keeps the current size; anything below 10 mm is raised to
		// PAPER_MIN_SIZE.
		FCustomHeight = Math.Max(ReportConst.PAPER_MIN_SIZE, ReportJson.JsonNumber(AJson, "paperHeight", FCustomHeight));

		// Orientation
		FOrientation = (PaperOrientation)ReportJson.JsonIndex(AJson, "orientation", ReportConst.ORIENTATION_KEY, (int)FOrientation);

		// EndlessHeight
		FEndlessHeight = ReportJson.JsonBool(AJson, "endless", FEndlessHeight);

		// Seitenränder
		FMarginLeft = Math.Max(0, ReportJson.JsonNumber(AJson, "marginLeft", FMarginLeft));
		// Loaded margins are only kept at 0 or more.
		FMarginTop = Math.Max(0, ReportJson.JsonNumber(AJson, "marginTop", FMarginTop));
		FMarginRight = Math.Max(0, ReportJson.JsonNumber(AJson, "marginRight", FMarginRight));
		FMarginBottom = Math.Max(0, ReportJson.JsonNumber(AJson, "marginBottom", FMarginBottom));

		// Bänder des Reports einbauen
		Json Bands = ReportJson.JsonFind(AJson, "bands");
		// Without a bands array the page keeps its bands; loaded bands are appended.
		if (Bands == null) return;
		for (int i = 0; i < Bands.AsArray.Count; i++)
		{
			// ein leeres Band einlegen und initialisieren
			ReportBand NewBand = new ReportBand(this);

			// altes Typ-Merkmal: in FOldType merken; reguläre Namen sind voll typisiert
			string BandName = ReportJson.JsonText(Bands.AsArray[i], "type", "");
			// FOldType must be set before LoadFromJson, which branches on it. Any other name must
			// match "Band" via SameText, otherwise loading stops with EReportFile.
			if (Array.Exists(OLD_BANDS, N => ReportUtils.SameText(N, BandName)))
				NewBand.FOldType = BandName;
			else if (!ReportUtils.SameText(BandName, NewBand.BaseName()))
				throw new EReportFile($"Unbekannter Bandtyp \"{BandName}\"");
			FBands.Add(NewBand);

			// Detail-Eigenschaften vom File einbauen
			NewBand.LoadFromJson(Bands.AsArray[i]);

			// Dateiprüfung: das erste Band darf kein Child-Band sein
			if (i == 0 && (NewBand.FType == BandType.btChild || ReportUtils.SameText(BandName, "ChildBand")))
				throw new EReportFile("Eine Seite darf nicht mit einem Child-Band beginnen");
		}
	}

	// Das Band mit dem Index AIndex liefern
	public ReportBand this[int AIndex] => FBands[AIndex];

	// BandCount => Anzahl der enthaltenen Bänder
	public int BandCount => FBands.Count;

	// Summenhöhe aller Bänder
	public double BandsHeight
	{
		get
		{
			double Result = 0;
			for (int i = 0; i < FBands.Count; i++) Result += FBands[i].Height;
			return Result;
		}
	}

	// Index der Seite im Reports
	public int Index => FReport.FPages.IndexOf(this);

	// Seitenüberlauf: die Bänder sind höher als der Druckbereich
	public bool Overflow => !FEndlessHeight && BandsHeight > PrintHeight;

	// Liefert die mit der Ausrichtung abgestimmten PaperWidth bzw. PaperHeight
	public double PaperWidth => FOrientation == PaperOrientation.orPortrait ? PortraitWidth : PortraitHeight;

	/// <summary>
	/// Landscape swaps the portrait sides, so A4 becomes 297 x 210 mm.
	/// </summary>
	public double PaperHeight => FOrientation == PaperOrientation.orPortrait ? PortraitHeight : PortraitWidth;

	// Liefert die Seitenhöhe - bei Endlos-Papier je nach Höhe der Bänder.
	public double PageHeight
	{
		get
		{
			// Endless paper grows with the bands: A4 portrait with margins of 10 and 10 and 300 mm
			// of bands gives 320 instead of 297.
			double Result = PaperHeight;
			if (FEndlessHeight) Result = Math.Max(Result, FMarginTop + BandsHeight + FMarginBottom);
			return Result;
		}
	}

	// Liefert die PrintWidth => Arbeitsbereich
	public double PrintWidth => PaperWidth - FMarginLeft - FMarginRight;

	// Liefert die PrintHeight =>  Arbeitsbereich
	public double PrintHeight => PageHeight - FMarginTop - FMarginBottom;

	// EndlessHeight liefern
	public bool EndlessHeight
	{
		get => FEndlessHeight;
		set
		{
			if (value == FEndlessHeight) return;
			FEndlessHeight = value;
			Change(ReportChange.rcLayout);
		}
	}

	// Die Items werden neu angepasst
	public PaperOrientation Orientation
	{
		get => FOrientation;
		set
		{
			if (value == FOrientation) return;
			FOrientation = value;
			// The field is set before FitItems so the items are fitted to the new paper
			// dimensions.
			FitItems();
			Change(ReportChange.rcLayout);
		}
	}

	public PaperSize PaperSize
	{
		get => FPaperSize;
		set
		{
			if (value == FPaperSize) return;
			FPaperSize = value;
			FitItems();
			Change(ReportChange.rcLayout);
		}
	}

	// Alle Items an das aktuelle Layout anpassen
	private void FitItems()
	{
		for (int i = 0; i < FBands.Count; i++)
			for (int j = 0; j < FBands[i].ItemCount; j++)
				FBands[i].Items(j).Fit();
	}

	// Einen Seitenrand setzen und die Items anpassen
	private void SetMargin(ref double AField, double AValue, double AOpposite, double ALength)
	{
		// Bereich: 0...(ALength ohne das Gegenstück) / 10 Minimum Schreibbereich
		AValue = ReportUtils.EnsureRange(AValue, 0, Math.Max(0, ALength - AOpposite - 10));

		// anpassen
		if (AValue == AField) return;
		// Assigned before FitItems so the items see the new print area.
		AField = AValue;
		FitItems();
		Change(ReportChange.rcLayout);
	}

	// Die Seitenränder
	public double MarginLeft
	{
		get => FMarginLeft;
		// Example: A4 width 210 with a right margin of 10 allows a left margin of 0 .. 190,
		// keeping at least 10 mm to print. If the opposite margin leaves less, the limit is 0.
		set => SetMargin(ref FMarginLeft, value, FMarginRight, PaperWidth);
	}

	public double MarginTop
	{
		get => FMarginTop;
		set => SetMargin(ref FMarginTop, value, FMarginBottom, PaperHeight);
	}

	public double MarginRight
	{
		get => FMarginRight;
		set => SetMargin(ref FMarginRight, value, FMarginLeft, PaperWidth);
	}

	public double MarginBottom
	{
		get => FMarginBottom;
		set => SetMargin(ref FMarginBottom, value, FMarginTop, PaperHeight);
	}

	// Der übergeordnete Report
	public Report Report => FReport;

	// Baum zur aktuellen Band-Folge
	internal ReportBandTree Tree => FTree ?? new ReportBandTree(this);

	// Index des letzten Bandes im Block eines Data-Bandes (sonst der Index selbst)
	internal int BlockEnd(int AIndex)
	{
		// Only a data band has a block. It runs over the following rank-1 bands that are not data
		// bands and stops at the next data band or at a band of another rank.
		int Result = AIndex;
		if (FBands[AIndex].Type != BandType.btData) return Result;

		// bei Data die zugehörigen Detail-Bänder suchen
		ReportBandTree Tree = this.Tree;
		for (int I = AIndex + 1; I < FBands.Count && FBands[I].Type != BandType.btData && BandRank(FBands[I]) == 1; I++)
		{
			ReportBand Current = FBands[I];
			while (Current != null && Current != FBands[AIndex]) Current = Tree.ParentOf(Current);
			// A band belongs to the block only if the tree leads from it up to the data band. The
			// last such index wins, so bands lying in between are covered too.
			if (Current != null) Result = I;
		}

		// liefern
		return Result;
	}

	// Prüft die Bandrangfolge
	internal bool RankFits(ReportBand ABand, int AGap)
	{
		// Block des Bandes und sein Rang
		int Index = ABand.Index;
		// The own block is skipped because it moves along. Every other band before AGap needs a
		// rank no higher, and every band from AGap on needs a rank no lower. Example: among others
		// ranked 0,1,1,3, a rank-2 band fits only at gap 3.
		int Finish = BlockEnd(Index);
		int Rank = BandRank(ABand);

		// Test vor oder hinter dem eigenen Block
		for (int I = 0; I < FBands.Count; I++)
			if ((I < Index || I > Finish) && ((I < AGap && BandRank(FBands[I]) > Rank) || (I >= AGap && BandRank(FBands[I]) < Rank)))
				return false;
		return true;
	}

	// Der letzte nach dem Rang mögliche Gap für Band ABand
	internal int RankGap(ReportBand ABand)
	{
		// Example: bands ranked 0,1,2 followed by ABand with rank 1 give 2.
		int Result = 0;
		for (int i = 0; i < FBands.Count; i++)
			if (FBands[i] != ABand && BandRank(FBands[i]) <= BandRank(ABand)) Result = i + 1;
		return Result;
	}

	// Ein Child-Band braucht ein vorhandenes Band bis zum Detail-Rang
	public bool CanAddBand(BandType AType)
	{
		// Rank-0 bands count too, so a child band can follow a report or page header.
		if (AType == BandType.btChild) return FBands.Exists(B => BandRank(B) <= 1);
		return true;
	}

	// Ein neues Band anlegen - Band hinter AAfter bzw. an der letzten Position
	public ReportBand AddBand(BandType AType, ReportBand AAfter = null)
	{
		// Child-Band ohne passendes Band nicht möglich
		if (!CanAddBand(AType)) return null;

		// Die Einfügestelle in der aktuellen Band-Folge
		int Gap = AAfter == null ? FBands.Count : AAfter.Index + 1;

		// Ein Data-Band nicht in einen bestehenden Block einsetzen
		if (AType == BandType.btData && AAfter != null)
			for (int I = 0; I < Gap; Gap = Math.Max(Gap, BlockEnd(I) + 1), I++) { }

		// Neues Band anlegen
		ReportBand Result = new(this);
		// FType is set directly because the Type setter checks rank and moves bands, and this band
		// is not yet in the list.
		Result.FType = AType;
		Result.Name = FReport.UniqueName(Result);

		// Höhe
		Result.SetHeightDirect(ReportConst.BAND_DEFAULT_HEIGHT);

		// Abstimmung mit der Bandrangfolge
		int First = FBands.Count(B => BandRank(B) < BandRank(Result));
		// A data band's gap has already been pushed past any block it fell into; it is then
		// clamped between the first and last index its rank allows. Example: with ranks 0,1,1,3, a
		// new rank-2 band at gap 1 gets First = Last = 3 and goes before the page footer.
		int Last = FBands.Count(B => BandRank(B) <= BandRank(Result));
		FBands.Insert(Math.Max(First, Math.Min(Gap, Last)), Result);
		Change(ReportChange.rcStructure);
		return Result;
	}

	// Ein Band mit seinem Block löschen
	public void DeleteBand(ReportBand ABand)
	{
		// Index des Bandes
		int Index = ABand.Index;
		// A band not on the page is ignored. The block is removed from the end backwards so
		// indices stay valid. A child band left at the front becomes a data band without any rank
		// check.
		if (Index < 0) return;

		// ...mit allen abhängigen Bändern des Blocks löschen...
		for (int I = BlockEnd(Index); I >= Index; I--) FBands.RemoveAt(I);

		// ein Child-Band an erster Stelle wird zum Data-Band
		if (FBands.Count > 0 && FBands[0].Type == BandType.btChild) FBands[0].FType = BandType.btData;

		// anzeigen
		Change(ReportChange.rcStructure);
	}

	// Für MoveBand : Der gültige GAP "Spalt" für das Band im Parameter ABand
	// Liefert Gap oder -1 bei ungültigen  Such-Spalt AGap
	public int SnapGap(ReportBand ABand, int AGap)
	{
		// Start-, Endposition des Blockes
		int OldGap = ABand.Index;
		// Returns -1 for gaps inside or at the edges of the own block, for a gap that breaks the
		// rank order, and when moving the first block would leave a child band at the front.
		// Example: for block 2 .. 4, gaps 2 to 5 are rejected.
		int LastIndex = BlockEnd(OldGap);

		// Such-Spalt auf die Band-Folge begrenzen
		int Gap = ReportUtils.EnsureRange(AGap, 0, FBands.Count);

		// Regel: ein Child-Band nie an erster Stelle
		if (ABand.Type == BandType.btChild)
			Gap = Math.Max(Gap, 1);

		// Regel: ein Data-Band nicht in einen fremden Block setzen
		else if (ABand.Type == BandType.btData)
			for (int I = 0; I < FBands.Count; I++)
				if (I != OldGap && I < Gap && BlockEnd(I) >= Gap) Gap = BlockEnd(I) + 1;

		// Position unverändert oder Rangfolge verletzt?
		if ((Gap >= OldGap && Gap <= LastIndex + 1) || !RankFits(ABand, Gap)) return -1;

		// das erste Band darf kein Child-Band an die erste Stelle rücken lassen
		if (OldGap == 0 && LastIndex + 1 < FBands.Count && FBands[LastIndex + 1].Type == BandType.btChild) return -1;
		return Gap;
	}

	// Band nach AGap (muss sich unterscheiden) verschieben
	// Ein Data-Band nimmt seinen Block mit
	public void MoveBand(ReportBand ABand, int AGap)
	{
		// gültigen Gap bestimmen
		int Gap = SnapGap(ABand, AGap);
		if (Gap < 0) return;

		// den Block aus der Band-Folge holen
		int OldGap = ABand.Index;
		int LastIndex = BlockEnd(OldGap);
		List<ReportBand> DecentPart = new();
		for (int I = OldGap; I <= LastIndex; I++) DecentPart.Add(FBands[I]);

		// und entfernen
		for (int I = LastIndex; I >= OldGap; I--) FBands.RemoveAt(I);
		// Gaps behind the block shrink by its size once it is removed. Example: block 1 .. 2 moved
		// to gap 5 gets gap 3, landing before the band that was at 5.
		if (Gap > LastIndex) Gap -= DecentPart.Count;

		// Block an der neuen Stelle einsetzen
		for (int I = 0; I < DecentPart.Count; I++) FBands.Insert(Gap + I, DecentPart[I]);
		Change(ReportChange.rcStructure);
	}

	// Papierbreite im Hochformat
	private double PortraitWidth => FPaperSize != PaperSize.psCustom ? ReportConst.PAPER_INFO[(int)FPaperSize].Width : FCustomWidth;

	// Papierhöhe im Hochformat
	private double PortraitHeight => FPaperSize != PaperSize.psCustom ? ReportConst.PAPER_INFO[(int)FPaperSize].Height : FCustomHeight;

	// Ein Maß des eigenen Papiers setzen und die Items anpassen
	private void SetCustom(ref double AField, double AValue)
	{
		// Only a lower bound of 10 mm applies. Items are refitted even while another paper is
		// selected.
		AValue = Math.Max(AValue, ReportConst.PAPER_MIN_SIZE);
		if (AValue == AField) return;
		AField = AValue;
		FitItems();
		Change(ReportChange.rcLayout);
	}

	// Breite des eigenen Papiers
	public double CustomWidth
	{
		get => FCustomWidth;
		set => SetCustom(ref FCustomWidth, value);
	}

	// Höhe des eigenen Papiers
	public double CustomHeight
	{
		get => FCustomHeight;
		set => SetCustom(ref FCustomHeight, value);
	}

	//-- Private members ---------------------------------------

	// übergeordneter Report
	internal Report FReport;

	// Liste der Bänder
	internal List<ReportBand> FBands;



	//-- Print Settings -----------------------------------------------

	// Papier-Größe
	private PaperSize FPaperSize;

	// Druck-Orientierung
	private PaperOrientation FOrientation;

	// Bericht unendlich lang?
	private bool FEndlessHeight;

	// Der linke, obere, rechte und untere Rand
	private double FMarginLeft;

	private double FMarginTop;

	private double FMarginRight;

	private double FMarginBottom;

	// Baum zur aktuellen Band-Folge
	internal ReportBandTree FTree;

	// Eigenes Papier: Papierbreite und -höhe
	private double FCustomWidth = 100;
	private double FCustomHeight = 100;

	// Band-Typnamen alter Reports
	private static readonly string[] OLD_BANDS =
	[
		"HeaderBand",
		"MasterBand",
		"ChildBand",
		"FooterBand"
	];
}
