/*
 * Hosts an editor control for a single Report object. The constructor creates the report, the
 * printer and the first selection; the widgets are built only on the first handle creation, and
 * until then public calls change the model alone. The current page and element live in FPage,
 * FPageIndex and FSelected. Select moves them and pushes them into the workspace, property list,
 * project tree and data tree, while DoReportChange clamps them after every report change and then
 * rebuilds or repaints. FSyncing is raised while code writes into trees, combos or the script
 * editor, so that their change handlers do not feed back into Select or the report. Two panels
 * swap between design and preview, and inside the design panel two more swap between page and
 * script.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Zentevik.Controls;
using Zentevik.Report;

namespace Zentevik.Report;

/// <summary>
/// Der Designer im Fenster oder eingebettet: Symbolleiste, Projektbaum, Eigenschaften, Skript und Vorschau.
/// </summary>
public class ReportDesigner : AcPanel
{
	/// <summary>
	/// REPORT_FILTER is used by Open and SaveAs, FRX_FILTER only by Import.
	/// </summary>
	private const string REPORT_FILTER = "Report (*.json)|*.json|Alle Dateien (*.*)|*.*";
	private const string FRX_FILTER = "FastReport (*.fr3;*.frx)|*.fr3;*.frx|Alle Dateien (*.*)|*.*";

	private const int TOOL_SIZE = 46;

	/// <summary>
	/// Indexes into FImages; BuildImages must add its bitmaps in exactly this order (0 to 10), and
	/// TreeGetImage and DataGetImage pick from them.
	/// </summary>
	private const int IMAGE_PAGE = 0;
	private const int IMAGE_HEADER = 1;
	private const int IMAGE_MASTER = 2;
	private const int IMAGE_CHILD = 3;
	private const int IMAGE_TEXT = 4;
	private const int IMAGE_CODE = 5;
	private const int IMAGE_PICTURE = 6;
	private const int IMAGE_PARAMETER = 7;
	private const int IMAGE_CHART = 8;
	private const int IMAGE_QUERY = 9;
	private const int IMAGE_MEMORY = 10;


	/// <summary>
	/// Every pixel size in this file goes through S, which hands the value and this control to
	/// ReportUi.S.
	/// </summary>
	private int S(int AValue) => ReportUi.S(this, AValue);

	public string StyleName
	{
		get => FStyleName;
		// Null is stored as an empty name, and an empty name applies nothing, so the controls keep
		// whatever style they already had.
		set
		{
			FStyleName = value ?? "";
			if (FStyleName == "") return;
			AcStyleManager.Setup(FStyleName);
			AcStyleManager.Apply(this);
			Invalidate(true);
		}
	}
	private string FFileName = "";
	private readonly ToolTip FHints = new();
	private string FStyleName = "";
	/// <summary>
	/// DPI at which the tree column widths were last set; OnDpiChangedAfterParent scales relative
	/// to it. It stays 96 until the handle exists.
	/// </summary>
	private int FBuiltDpi = 96;

	/// <summary>
	/// Owned by the designer for its whole life; its OnChange points at DoReportChange until
	/// Dispose unhooks it.
	/// </summary>
	private readonly Report FReport;
	private ReportPage FPage;
	/// <summary>
	/// Kept beside FPage so that DoReportChange can pick the neighbouring page by position when the
	/// current page is deleted.
	/// </summary>
	private int FPageIndex;
	/// <summary>
	/// Set in the constructor and afterwards only replaced by elements the report contains: Select
	/// rejects null and foreign elements, and DoReportChange falls back to FPage.
	/// </summary>
	private ReportElement FSelected;
	/// <summary>
	/// Fixed folder objects whose identity is the key for the expand state across RebuildTree.
	/// FParametersFolder collects parameters that are not ReportInput, FInputsFolder the
	/// ReportInput ones.
	/// </summary>
	private readonly ReportFolder FPagesFolder = new ReportFolder("Seiten");
	private readonly ReportFolder FParametersFolder = new ReportFolder("Datenbank");
	private readonly ReportFolder FInputsFolder = new ReportFolder("Bericht");
	/// <summary>
	/// False until OnHandleCreated; every method that touches widgets checks it first.
	/// </summary>
	private bool FBuilt;
	/// <summary>
	/// Raised while the code itself sets focused nodes, combo indexes or editor text, so
	/// TreeFocusChanged, DataFocusChanged, ZoomChange and CodeChange ignore those events.
	/// </summary>
	private bool FSyncing;
	/// <summary>
	/// Running left edge for toolbar placement; each New* helper places at it and then advances it.
	/// </summary>
	private int FNextX;
	private int FNextY;

	//Die Oberfläche ist in drei getauschte Karten aufgeteilt: Entwurf, Vorschau und der Skript-Editor.
	private AcPanel FToolbar;
	private ImageList FIcons;
	private AcLabel FZoomLabel;
	private AcButton FAddBand;
	private AcButton FAddPage;
	private AcButton FAddText;
	private AcButton FAddCode;
	private AcButton FAddImage;
	private AcButton FAddChart;
	private AcButton FAddShape;
	private AcButton FAddParameter;
	private AcButton FPreviewButton;
	private AcButton FCodeButton;
	private AcButton FPrintButton;
	private AcButton FPrintSettingsButton;
	private AcPanel FEditorPages;
	private AcPanel FPageSheet;
	private AcPanel FCodeSheet;
	private ReportCodeEdit FCode;
	private ReportCodeGutter FGutter;
	private ReportCodeProblems FProblems;
	private AcButton FCheckButton;
	private AcComboBox FZoom;

	private AcPanel FPages;
	private AcPanel FEditorSheet;
	private AcPanel FPreviewSheet;
	private ReportWorkspace FWorkspace;
	private ReportWorkspace FPreview;
	private AcPanel FSide;
	private AcPanel FPreviewSide;
	private DCategoryGroup FSideTabs;
	private DCategoryGroup FPropertyTabs;
	private DCategoryPanel FEventsTab;
	private AcPanel FPropertyHeader;
	private readonly ReportPrinter FPrinter;
	private AcComboBox FPrinterList;
	private AcEdit FCopies;
	private AcEdit FPrintPages;
	private AcCheckBox FDuplex;
	private ReportParameters FParameters;
	private ReportInputs FInputs;
	private TreeGrid FTree;
	private ReportProperties FProperties;
	private ImageList FImages;
	private TreeGrid FDataTree;
	private AcButton FAddQuery;
	private AcButton FAddMemory;
	/// <summary>
	/// Null while no preview has been computed or while required fields are missing;
	/// PreviewPageCount is then 0.
	/// </summary>
	private List<PreparedPage>? FPrepared;
	private int FPreviewIndex;
	private AcButton FPrevPage;
	private AcButton FNextPage;
	private AcLabel FPageLabel;
	private AcButton FBackButton;
	private AcComboBox FPreviewZoom;
	private DCategoryGroup FParameterTabs;

	/// <summary>
	/// FReport[0] relies on a new Report already having a first page, which also becomes the first
	/// selection.
	/// </summary>
	public ReportDesigner()
	{
		BorderStyle = BorderStyle.None;
		FPrinter = new ReportPrinter();
		FReport = new Report();
		FReport.OnChange = DoReportChange;
		FPage = FReport[0];
		FSelected = FPage;
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing)
		{
			// Unhooking first stops later report changes from calling into controls that are being
			// disposed.
			FReport.OnChange = null;
			FHints.Dispose();
		}
		base.Dispose(disposing);
	}

	/// <summary>
	/// Only TreeGrid column widths are rescaled, walking all child controls recursively. Example:
	/// built at 96 and moved to 144 gives a factor of 1.5, so a 280 column becomes 420; Math.Max
	/// keeps every width at least 1.
	/// </summary>
	protected override void OnDpiChangedAfterParent(EventArgs e)
	{
		base.OnDpiChangedAfterParent(e);
		//Wenn der Designer in einem Fenster mit anderem Dpi-Satz hängt, kann es statt des Skalierens nach unten
		//auch nach oben gehen: dann reichen die Zellen nicht, und die Spalten würden sich überlappen.
		if (!FBuilt || DeviceDpi == FBuiltDpi || FBuiltDpi <= 0) return;
		var Factor = (double)DeviceDpi / FBuiltDpi;
		void Scale(Control AParent)
		{
			foreach (Control Child in AParent.Controls)
			{
				if (Child is TreeGrid Grid) foreach (var Column in Grid.Columns) Column.Width = (int)Math.Max(1, Math.Round(Column.Width * Factor));
				Scale(Child);
			}
		}
		// Stored before scaling so the next DPI change is measured from the new value, not the
		// original one.
		FBuiltDpi = DeviceDpi;
		Scale(this);
		Invalidate(true);
	}

	/// <summary>
	/// Runs only once, so a recreated handle does not build a second set of controls. The order
	/// matters: BuildUI creates FSideTabs and FParameters, BuildDataTab adds its tab to FSideTabs,
	/// both trees must exist before they are filled, and Select comes last to push the state into
	/// the finished widgets.
	/// </summary>
	protected override void OnHandleCreated(EventArgs e)
	{
		base.OnHandleCreated(e);
		if (FBuilt) return;
		FBuilt = true;
		FBuiltDpi = DeviceDpi;
		BuildUI();
		BuildDataTab();
		RebuildTree();
		RebuildData();
		FParameters.Rebuild();
		SyncCode();
		Select(FSelected);
	}

	/// <summary>
	/// Places a button at FNextX and advances by its width plus a gap of S(4).
	/// </summary>
	private AcButton NewButton(string ACaption, int AWidth, int ATop, EventHandler AOnClick)
	{
		var Result = new AcButton { Parent = FToolbar, Text = ACaption };
		Result.SetBounds(FNextX, ATop, S(AWidth), S(25));
		Result.Click += AOnClick;
		FNextX += S(AWidth) + S(4);
		return Result;
	}

	/// <summary>
	/// Places a caption label and then a read-only combo after it, advancing FNextX past both, with
	/// a larger gap of S(12) after the combo.
	/// </summary>
	private AcComboBox NewCombo(string ACaption, int AWidth, int ATop, EventHandler AOnChange)
	{
		var Label = new AcLabel { Parent = FToolbar, Text = ACaption, AutoSize = true };
		Label.Left = FNextX;
		Label.Top = ATop + S(4);
		FNextX += Label.PreferredWidth + S(4);
		var Result = new AcComboBox { Parent = FToolbar, InputEnabled = false};
		Result.SetBounds(FNextX, ATop, S(AWidth), S(23));
		Result.TextChanged += AOnChange;
		FNextX += S(AWidth) + S(12);
		return Result;
	}

	/// <summary>
	/// The width follows the caption: measured text plus icon width plus S(24). Example: a 40 px
	/// caption with a 20 px icon and S(24) of 24 gives 84, and the next tool starts 87 further
	/// right.
	/// </summary>
	private AcButton NewTool(string ACaption, string AHint, ReportIcon AIcon, EventHandler AOnClick)
	{
		var Result = new AcButton
		{
			Parent = FToolbar,
			Text = ACaption,
			Images = FIcons,
			ImageIndex = (int)AIcon
		};
		FHints.SetToolTip(Result, AHint);
		var Width = TextRenderer.MeasureText(ACaption, Result.Font).Width + FIcons.ImageSize.Width + S(24);
		Result.SetBounds(FNextX, S(4), Width, S(28));
		Result.Click += AOnClick;
		FNextX += Width + S(3);
		return Result;
	}

	private static AcPanel NewPanel(Control AParent, DockStyle ADock) =>
		new() { Parent = AParent, Dock = ADock };

	private static DCategoryGroup NewTabs(Control AParent, DockStyle ADock) =>
		new() { Parent = AParent, Dock = ADock, ViewMode = CategoryViewMode.Tabs };

	private static DCategoryPanel AddTab(DCategoryGroup AGroup, string ACaption)
	{
		// Order is the number of panels already in the group, so tabs keep the order in which they
		// were added: the first gets 0, the second 1.
		var Result = new DCategoryPanel { Text = ACaption, Order = AGroup.Controls.OfType<DCategoryPanel>().Count() };
		AGroup.Controls.Add(Result);
		return Result;
	}

	private static AcSplitter NewSplitter(Control AParent, DockStyle ADock) =>
		new() { Parent = AParent, Dock = ADock };

	private void BuildUI()
	{
		SuspendLayout();

		// FIcons must exist before any NewTool call, since each tool takes its image from it.
		FIcons = ReportIcons.Create(S(20));
		FPages = NewPanel(this, DockStyle.Fill);
		FEditorSheet = NewPanel(FPages, DockStyle.Fill);
		FPreviewSheet = NewPanel(FPages, DockStyle.Fill);
		//Entwurf und Vorschau sind die Karten einer Ansicht.
		BuildEditorSheet();
		BuildPreviewSheet();
		// FViewOnly may have been set before the handle existed; this is where that setting first
		// reaches the widgets.
		FEditorSheet.Visible = !FViewOnly;
		FPreviewSheet.Visible = FViewOnly;

		FToolbar = NewPanel(FEditorSheet, DockStyle.Top);
		FToolbar.Height = S(36);
		FNextX = S(6);
		FPreviewButton = NewTool("Vorschau", "Vorschau mit Daten und Parametern", ReportIcon.riPreview, PreviewClick);
		FCodeButton = NewTool("Code", "Wechselt zwischen Seite und Code", ReportIcon.riCode, CodeClick);
		FCheckButton = NewTool("Prüfen", "Code auf Fehler prüfen", ReportIcon.riCheck, CheckClick);
		// Extra space between groups of tools.
		FNextX += S(14);
		FAddPage = NewTool("Page", "Seite hinzufügen", ReportIcon.riPage, AddPageClick);
		FAddBand = NewTool("Band", "Band hinzufügen", ReportIcon.riBand, AddBandClick);
		FNextX += S(14);
		FAddText = NewTool("Text", "Text ins Band legen", ReportIcon.riText, AddItemClick);
		FAddCode = NewTool("Barcode", "Barcode, QR-Code oder DataMatrix ins Band legen", ReportIcon.riBarcode, AddItemClick);
		FAddImage = NewTool("Bild", "Bild ins Band legen", ReportIcon.riImage, AddItemClick);
		FAddChart = NewTool("Chart", "Chart ins Band legen", ReportIcon.riChart, AddItemClick);
		FAddShape = NewTool("Form", "Linie, Rechteck, Ellipse ... ins Band legen", ReportIcon.riShape, AddItemClick);
		FNextX += S(14);
		FAddParameter = NewTool("Parameter", "Bericht-Parameter anlegen (Text, Datum, Häkchen, Auswahl, Liste, Knopf), in Texten als [Name]; Datenbank-Parameter entstehen aus :Name im SQL", ReportIcon.riParameter, AddParameterClick);
		FAddQuery = NewTool("Query", "SQL-Abfrage über die Verbindung des Berichts anlegen", ReportIcon.riQuery, AddDataClick);
		FAddMemory = NewTool("Memory", "Tabelle im Speicher anlegen", ReportIcon.riMemory, AddDataClick);
		// The zoom label and combo are not placed by FNextX; LayoutToolbar pins them to the right
		// edge and runs again on every resize.
		FZoomLabel = new AcLabel { Parent = FToolbar, Text = "Zoom:", AutoSize = true };

		FZoom = new AcComboBox { Parent = FToolbar, InputEnabled = false};
		FZoom.TextChanged += ZoomChange;
		FillZoom(FZoom);

		FToolbar.Resize += (_, _) => LayoutToolbar();
		LayoutToolbar();
		ResumeLayout(true);
	}

	/// <summary>
	/// Adds one entry per ZOOM_STEPS value in the same order, so a combo index equals a step index;
	/// ZoomChange and UpdateControls depend on that. A step of 100 becomes "100 %", formatted
	/// invariantly so the text does not vary with culture.
	/// </summary>
	private static void FillZoom(AcComboBox ACombo)
	{
		for (int I = 0; I < ReportWorkspace.ZOOM_STEPS.Length; I++)
			ACombo.Items.Add(ReportWorkspace.ZOOM_STEPS[I].ToString(System.Globalization.CultureInfo.InvariantCulture) + " %");
	}

	/// <summary>
	/// Needs FInputs and FPreviewSide, so it is called at the end of BuildPreviewSheet. The back
	/// button belongs to FInputs; here it only gets its click handler, while UpdateControls sets
	/// its text.
	/// </summary>
	private void BuildPreviewBar()
	{
		var Bar = NewPanel(FPreviewSide, DockStyle.Top);
		var Rows = S(6);
		FBackButton = FInputs.CloseButton;
		FBackButton.Click += BackClick;
		FPrevPage = new AcButton { Parent = Bar, Text = "<" };
		FPrevPage.SetBounds(S(6), Rows, S(30), S(25));
		FPrevPage.Click += PrevPageClick;
		FNextPage = new AcButton { Parent = Bar, Text = ">" };
		FNextPage.SetBounds(S(40), Rows, S(30), S(25));
		FNextPage.Click += NextPageClick;
		FPageLabel = new AcLabel { Parent = Bar, AutoSize = true, Text = "" };
		FPageLabel.Location = new Point(S(78), Rows + S(5));
		FPreviewZoom = new AcComboBox { Parent = Bar, InputEnabled = false};
		FPreviewZoom.SetBounds(S(210), Rows + S(1), S(70), S(23));
		FillZoom(FPreviewZoom);
		FPreviewZoom.TextChanged += ZoomChange;
		// The bar height is the top margin S(6) plus one row of S(33), enough for the 25 px
		// buttons.
		Rows += S(33);
		Bar.Height = Rows;
	}

	/// <summary>
	/// Builds the design panel: the page and script cards, the workspace with its context menu, and
	/// the left side with the project tree above the property list.
	/// </summary>
	private void BuildEditorSheet()
	{
		//Die Karte mit dem Entwurf und die mit dem Skript sind getauscht.
		FEditorPages = NewPanel(FEditorSheet, DockStyle.Fill);
		FPageSheet = NewPanel(FEditorPages, DockStyle.Fill);
		FCodeSheet = NewPanel(FEditorPages, DockStyle.Fill);
		FCodeSheet.Visible = false;
		// The hint provider is given the report so completions can draw on its contents.
		FCode = new ReportCodeEdit { Hints = new ReportCodeHints(FReport), Parent = FCodeSheet, Dock = DockStyle.Fill, Font = new Font("Consolas", 10), BorderStyle = BorderStyle.None};
		// CodeChange writes the editor text back into the report unless SyncCode is the one
		// writing.
		FCode.TextChanged += CodeChange;
		//Direkt neben dem Skript die Zeilennummern mit den Fehlerflächen und der Liste der gefundenen Stellen.
		FCode.OnLink += FollowLink;
		FGutter = new ReportCodeGutter(FCode) { Parent = FCodeSheet };
		FProblems = new ReportCodeProblems { Parent = FCodeSheet };
		FProblems.OnGoto += GotoProblem;
		FCode.BringToFront();

		FWorkspace = new ReportWorkspace { Parent = FPageSheet, Dock = DockStyle.Fill};
		FWorkspace.OnSelect += WorkspaceSelect;
		FWorkspace.OnZoom += WorkspaceZoom;
		FWorkspace.OnDelete += DeleteClick;
		var Menu = new AcContextMenu();
		var FrontItem = new AcMenuItem("In den Vordergrund", null,
			(_, _) => MoveToFront());
		var BackItem = new AcMenuItem("In den Hintergrund", null,
			(_, _) => MoveToBack());
		var DeleteItem = new AcMenuItem("Löschen", null,
			(_, _) => DeleteSelected());
		Menu.Items.Add(FrontItem);
		Menu.Items.Add(BackItem);
		Menu.Items.Add(new AcMenuSeparator());
		Menu.Items.Add(DeleteItem);
		// Only report items can be moved in front of or behind others; Delete stays enabled for
		// every selection.
		Menu.Opening += (_, _) =>
		{
			var Movable = FSelected is ReportItem;
			FrontItem.Enabled = Movable;
			BackItem.Enabled = Movable;
		};
		FWorkspace.ContextMenuStrip = Menu;

		FEditorSheet.SuspendLayout();
		new AcSplitter { Parent = FEditorSheet, Dock = DockStyle.Left };
		FSide = NewPanel(FEditorSheet, DockStyle.Left);
		FSide.Width = S(300);

		BuildImages();
		//Die Reiter links oben im Projektfenster - wie in Visual Studio.
		FSideTabs = NewTabs(FSide, DockStyle.Fill);
		var ProjectPage = AddTab(FSideTabs, "Project");
		FTree = new TreeGrid { Parent = ProjectPage.Body, Dock = DockStyle.Fill };
		//Der Zeiger auf das Element steht direkt im Datenbereich des Knotens.
		FTree.NodeDataSize = IntPtr.Size;
		//Entf löscht das gewählte Element wie die Schaltfläche in der Symbolleiste.
		FTree.KeyDown += (_, E) =>
		{
			// Plain Delete only; with a modifier held the key is passed on.
			if (E.KeyCode == Keys.Delete && E.Modifiers == Keys.None)
			{
				DeleteSelected();
				E.Handled = true;
			}
		};
		FTree.Images = FImages;
		// toDragDrop is what lets TreeDragOver and TreeDragDrop move items; the data tree is built
		// without it.
		FTree.Options = TreeGridOptions.toShowRoot | TreeGridOptions.toMultiSelect | TreeGridOptions.toTreeLines | TreeGridOptions.toButtons | TreeGridOptions.toDragDrop;
		FTree.OnGetValue = TreeGetValue;
		FTree.OnGetImageIndex = TreeGetImage;
		FTree.OnFocusChanged += TreeFocusChanged;
		FTree.GridDragOver += TreeDragOver;
		FTree.DragDrop += TreeDragDrop;
		FTree.AddColumn("Name", S(280), DX_DisplayFormat.dfText, AcControlOptions.None);
		FTree.AutoSizeColumn = 0;
		//Alle Elemente lassen sich über das Kontextmenü komplett zusammen- oder aufklappen.
		var TreeMenu = new AcContextMenu();
		TreeMenu.Items.Add(new AcMenuItem("Alle zuklappen", null, (_, _) => CollapseTree()));
		TreeMenu.Items.Add(new AcMenuItem("Alle aufklappen", null, (_, _) => FTree.FullExpand(null)));
		FTree.ContextMenuStrip = TreeMenu;

		new AcSplitter { Parent = FSide, Dock = DockStyle.Bottom };
		var SidebarLower = NewPanel(FSide, DockStyle.Bottom);
		SidebarLower.Height = S(350);
		FProperties = new ReportProperties { Parent = SidebarLower, Dock = DockStyle.Fill };
		// Clicking an event in the property list creates its handler in the script through
		// EventCode.
		FProperties.OnEventCode = EventCode;
		FPropertyHeader = NewPanel(SidebarLower, DockStyle.Top);
		FPropertyHeader.Height = S(26);
		FPropertyHeader.Paint += PropertyHeaderPaint;

		FPropertyTabs = NewTabs(SidebarLower, DockStyle.Top);
		FPropertyTabs.Height = S(26);
		AddTab(FPropertyTabs, "Eigenschaften");
		FEventsTab = AddTab(FPropertyTabs, "Ereignisse");
		FPropertyTabs.SelectedChanged += PropertyTabChange;
		FEditorSheet.ResumeLayout(true);
	}

	/// <summary>
	/// Builds the preview panel. FParameters gets no parent here; it is only used for Rebuild,
	/// Invalidate and ending edits, while FInputs is the parameter form that is actually shown.
	/// </summary>
	private void BuildPreviewSheet()
	{
		FPreview = new ReportWorkspace { Parent = FPreviewSheet, Dock = DockStyle.Fill };
		FPreview.Preview = true;
		FPreview.OnZoom += WorkspaceZoom;

		new AcSplitter { Parent = FPreviewSheet, Dock = DockStyle.Left };
		FPreviewSide = NewPanel(FPreviewSheet, DockStyle.Left);
		FPreviewSide.Width = S(300);
		var FieldX = S(80);
		var FieldWidth = S(200);

		//Parameter oben, Druck unten - das Verhältnis beider Seiten zueinander lässt sich über den Trenner
		//zwischen den Reitern verschieben.
		FParameterTabs = NewTabs(FPreviewSide, DockStyle.Fill);
		var ParameterPage = AddTab(FParameterTabs, "Parameter").Body;
		FParameters = new ReportParameters { Report = FReport };
		FInputs = new ReportInputs { Parent = ParameterPage, Dock = DockStyle.Fill, Report = FReport};
		// Copies the entered values into the report, prepares again and redraws; Guarded turns
		// script and data errors into messages.
		FInputs.RefreshRequested += (_, _) => Guarded(() =>
		{
			FInputs.Sync();
			PreparePreview();
			FPreview.LayoutChanged();
		});

		new AcSplitter { Parent = FPreviewSide, Dock = DockStyle.Top};
		var LowerTabs = NewTabs(FPreviewSide, DockStyle.Top);
		LowerTabs.Height = S(200);
		var UpperPage = AddTab(LowerTabs, "Drucken").Body;
		// Running top of the next row; each row advances by S(30), the checkbox row by S(28).
		int Row = S(8);
		void Label(string ACaption)
		{
			var LabelL = new AcLabel { Parent = UpperPage, Text = ACaption, AutoSize = true};
			LabelL.Left = S(6);
			LabelL.Top = Row + S(4);
		}
		AcEdit Field(string AText, string AHint)
		{
			var Result = new AcEdit { Parent = UpperPage, Text = AText};
			Result.SetBounds(FieldX, Row, FieldWidth, S(23));
			FHints.SetToolTip(Result, AHint);
			Result.TextChanged += PrintSettingChange;
			return Result;
		}

		Label("Drucker:");
		FPrinterList = new AcComboBox { Parent = UpperPage, InputEnabled = false};
		FPrinterList.SetBounds(FieldX, Row, FieldWidth, S(23));
		var Printers = new List<string>();
		ReportPrinter.GetPrinters(Printers);
		foreach (var P in Printers) FPrinterList.Items.Add(P);
		// The index is -1 when the default printer is not in the list, which leaves the combo
		// empty.
		FPrinterList.ItemIndex = Printers.IndexOf(ReportPrinter.DefaultPrinter());
		FPrinterList.TextChanged += PrintSettingChange;
		Row += S(30);

		Label("Exemplare:");
		FCopies = Field(FPrinter.Copies.ToString(System.Globalization.CultureInfo.InvariantCulture), "1 bis 999");
		//Nur Ziffern; der Zustand wertet TryParse aus.
		FCopies.KeyPress += (_, E) => E.Handled = !char.IsControl(E.KeyChar) && !char.IsDigit(E.KeyChar);
		Row += S(30);

		Label("Seiten:");
		FPrintPages = Field("", "Leer für alle, sonst z. B. 1-3, 5");
		Row += S(30);

		FDuplex = new AcCheckBox { Parent = UpperPage, Text = "Beidseitig" };
		FDuplex.SetBounds(FieldX, Row, FieldWidth, S(20));
		FDuplex.Change += PrintSettingChange;
		Row += S(28);

		FPrintButton = new AcButton { Parent = UpperPage, Text = "Drucken" };
		FPrintButton.SetBounds(FieldX, Row, S(98), S(25));
		FPrintButton.Click += PrintClick;
		FPrintSettingsButton = new AcButton { Parent = UpperPage, Text = "Einstellungen" };
		FHints.SetToolTip(FPrintSettingsButton, "PDF-Einstellungen oder Einstellungen des Druckers");
		FPrintSettingsButton.SetBounds(FieldX + S(102), Row, S(98), S(25));
		FPrintSettingsButton.Click += PrintSettingsClick;
		BuildPreviewBar();
	}

	/// <summary>
	/// Each image is a 16 by 16 square whose fill covers 12 by 12 from (2,2), with an 11 by 11
	/// frame on the fill edge. Eleven images are added, one for each IMAGE_* value from 0 to 10.
	/// </summary>
	private void BuildImages()
	{
		FImages = new ImageList { ColorDepth = ColorDepth.Depth32Bit, ImageSize = new Size(16, 16) };
		void AddImage(Color AFrame, Color AFill)
		{
			var Pic = new Bitmap(16, 16);
			using (var Graph = Graphics.FromImage(Pic))
			{
				Graph.Clear(Color.Transparent);
				using (var Brush = new SolidBrush(AFill))
				using (var Pen = new Pen(AFrame))
				{
					Graph.FillRectangle(Brush, 2, 2, 12, 12);
					Graph.DrawRectangle(Pen, 2, 2, 11, 11);
				}
			}
			FImages.Images.Add(Pic);
		}
		//Die Reihenfolge muss zu den IMAGE_* passen.
		AddImage(Color.Gray, Color.White);
		AddImage(ReportWorkspace.COLOR_HEADER, ReportWorkspace.COLOR_HEADER);
		AddImage(ReportWorkspace.COLOR_MASTER, ReportWorkspace.COLOR_MASTER);
		AddImage(ReportWorkspace.COLOR_CHILD, ReportWorkspace.COLOR_CHILD);
		AddImage(ReportWorkspace.COLOR_TEXT, Color.White);
		AddImage(ReportWorkspace.COLOR_CODE, ReportWorkspace.COLOR_CODE);
		AddImage(ReportWorkspace.COLOR_IMAGE, ReportWorkspace.COLOR_IMAGE);
		AddImage(ReportWorkspace.COLOR_PARAMETER, ReportWorkspace.COLOR_PARAMETER);
		AddImage(ReportWorkspace.COLOR_CHART, ReportWorkspace.COLOR_CHART);
		// Query and memory share one frame colour; the query outline has a white fill, the memory
		// square is filled.
		AddImage(ReportWorkspace.Bgr(0x808000), Color.White);
		AddImage(ReportWorkspace.Bgr(0x808000), ReportWorkspace.Bgr(0x808000));
	}

	/// <summary>
	/// Both trees store element references, including the folder nodes, so the cast holds for every
	/// node they create.
	/// </summary>
	private static ReportElement NodeElement(TreeGrid AGrid, TreeGridNode ANode) =>
		(ReportElement)AGrid.GetNodeData(ANode);

	/// <summary>
	/// Walks every node in order and returns the first holding this element, or null. Data sets are
	/// never added to the project tree, so selecting one leaves it without a focused node.
	/// </summary>
	private TreeGridNode? FindNode(ReportElement AElement)
	{
		var Node = FTree.GetFirst();
		while (Node != null)
		{
			if (NodeElement(FTree, Node) == AElement) return Node;
			Node = FTree.GetNext(Node);
		}
		return null;
	}

	/// <summary>
	/// An item yields its parent band; pages, parameters and data sets yield null, which disables
	/// the item tools.
	/// </summary>
	private ReportBand? SelectedBand() => FSelected switch
	{
		ReportBand B => B,
		ReportItem I => (ReportBand)I.Parent!,
		_ => null
	};

	/// <summary>
	/// Rebuilds the project tree from scratch: the pages folder, each page, its bands nested by
	/// Page.Tree, their items, and then the two parameter folders. The expand state is remembered
	/// per element before clearing and restored afterwards, and FSyncing stops the clearing from
	/// selecting anything.
	/// </summary>
	private void RebuildTree()
	{
		FSyncing = true;
		FTree.BeginUpdate();
		try
		{
			var WasExpanded = new HashSet<ReportElement>();
			var Node = FTree.GetFirst();
			while (Node != null)
			{
				if (FTree.GetExpanded(Node)) WasExpanded.Add(NodeElement(FTree, Node));
				Node = FTree.GetNext(Node);
			}
			//Beim ersten Aufbau des Baums wird der Seitenordner aufgeklappt.
			bool WasEmpty = FTree.GetFirst() == null;
			FTree.Clear();
			var Root = FTree.AddChild(null, FPagesFolder);
			if (WasEmpty) WasExpanded.Add(FPagesFolder);
			for (int I = 0; I < FReport.PageCount; I++)
			{
				var Page = FReport[I];
				var PageNode = FTree.AddChild(Root, Page);
				//Das Elternband eines Bands liefert `ParentOf`.
				var Nodes = new Dictionary<ReportBand, TreeGridNode>();
				var Bands = Page.Tree;
				for (int J = 0; J < Page.BandCount; J++)
				{
					// A band hangs under its parent band's node only if that parent was already
					// added earlier in the band order; otherwise, or without a parent, it hangs
					// under the page.
					var Parent = Bands.ParentOf(Page[J]);
					var BandNode = FTree.AddChild(
						Parent is not null && Nodes.TryGetValue(Parent, out var Container)
							? Container
							: PageNode, Page[J]);
					Nodes[Page[J]] = BandNode;
					for (int K = 0; K < Page[J].ItemCount; K++)
						FTree.AddChild(BandNode, Page[J].Items(K));
				}
			}
			// Two passes over all parameters: non-input parameters go to FParametersFolder,
			// ReportInput ones to FInputsFolder. A folder with no parameters is left out entirely.
			foreach (var Folder in new[] { FParametersFolder, FInputsFolder })
			{
				var Created = Enumerable.Range(0, FReport.ParameterCount)
					.Select(FReport.Parameters).Where(P => (P is ReportInput) == (Folder == FInputsFolder)).ToList();
				if (Created.Count == 0) continue;
				var FolderNode = FTree.AddChild(null, Folder);
				foreach (var P in Created) FTree.AddChild(FolderNode, P);
			}

			//Aufgeklappt bleibt jeder Knoten, der in der alten Liste schon aufgeklappt war.
			Node = FTree.GetFirst();
			while (Node != null)
			{
				if (WasExpanded.Contains(NodeElement(FTree, Node))) FTree.SetExpanded(Node, true);
				Node = FTree.GetNext(Node);
			}
		}
		finally
		{
			FTree.EndUpdate();
			FSyncing = false;
		}
		// Called after FSyncing is reset, since SyncTree raises it again while refocusing.
		SyncTree();
	}

	/// <summary>
	/// Klappt den Listenbaum auf allen Ebenen zu. Die Auswahl liegt vorher auf einem noch sichtbaren Knoten,
	/// sonst würde der Baum zum verborgenen Knoten scrollen.
	/// </summary>
	public void CollapseTree()
	{
		if (FSelected is ReportBand or ReportItem) Select(FPage);
		FTree.FullCollapse(null);
	}

	/// <summary>
	/// The null check covers calls that come before BuildUI has created the tree.
	/// </summary>
	private void SyncTree()
	{
		if (FTree == null) return;
		FSyncing = true;
		try { FTree.FocusedNode = FindNode(FSelected); }
		finally { FSyncing = false; }
	}

	/// <summary>
	/// Auf allen Änderungen im Bericht hängt die Darstellung.
	/// </summary>
	private void DoReportChange(Report Sender, ReportChange AChange)
	{
		if (!FReport.Contains(FPage))
		{
			FPageIndex = Math.Min(FPageIndex, FReport.PageCount - 1);
			FPage = FReport[FPageIndex];
		}
		if (!FReport.Contains(FSelected))
		{
			// Drops a pending property edit that belongs to the removed element.
			if (FBuilt) FProperties.CancelEditNode();
			FSelected = FPage;
		}
		if (!FBuilt) return;

		FWorkspace.Page = FPage;
		FWorkspace.Selected = FSelected;
		//Nur bei Änderungen am Aufbau wird der Baum neu erzeugt; sonst genügt ein Neuzeichnen.
		if (AChange == ReportChange.rcStructure)
		{
			RebuildTree();
			FParameters.Rebuild();
			if (Previewing) FInputs.Rebuild(false);
			RebuildData();
		}
		else
		{
			FTree.Invalidate();
			FParameters.Invalidate();
			if (Previewing) FInputs.Sync();
			FDataTree.Invalidate();
		}
		FProperties.Element = FSelected;
		FProperties.Invalidate();
		FPropertyHeader.Invalidate();
		SyncCode();
		FPreview.Page = FPage;
		//Ohne Pflichtfelder wird die Vorschau bei jeder Änderung neu aufgebaut.
		if (Previewing && !FReport.HasRequired) Guarded(PreparePreview);
		FPreview.LayoutChanged();
		FWorkspace.LayoutChanged();
		UpdateControls();
	}

	/// <summary>
	/// Wählt ein Element des Berichts aus und zeigt seine Seite.
	/// </summary>
	public void Select(ReportElement? AElement)
	{
		// Ignores null and elements the report does not contain. The page follows an item, band or
		// page; for parameters and data sets FPage stays as it is.
		if (AElement == null || !FReport.Contains(AElement)) return;
		// Commits a pending property edit before the list switches to another element.
		if (FBuilt) FProperties.EndEditNode();
		FSelected = AElement;
		if (AElement is ReportItem Item) FPage = ((ReportBand)Item.Parent!).Page;
		else if (AElement is ReportBand Band) FPage = Band.Page;
		else if (AElement is ReportPage Page) FPage = Page;
		FPageIndex = FPage.Index;
		if (!FBuilt) return;

		FWorkspace.Page = FPage;
		FWorkspace.Selected = FSelected;
		FPreview.Page = FPage;
		if (Previewing) ShowPreviewPage(FPreviewIndex);
		FProperties.Element = FSelected;
		FPropertyHeader.Invalidate();
		SyncTree();
		SyncData();
		UpdateControls();
	}

	/// <summary>
	/// Enables tools and writes combo indexes and labels from the current state. FSyncing keeps
	/// those writes from reaching ZoomChange.
	/// </summary>
	private void UpdateControls()
	{
		//Wertändernde Ereignisse der Regler nicht wirken lassen, sonst laufen Zoom und Vorschau gegenseitig
		//in eine Schleife.
		if (!FBuilt) return;
		FSyncing = true;
		try
		{
		var HasSelection = SelectedBand() != null;
		FAddBand.Enabled = FPage.CanAddBand(BandType.btData);
		FAddText.Enabled = HasSelection;
		FAddCode.Enabled = HasSelection;
		FAddImage.Enabled = HasSelection;
		FAddChart.Enabled = HasSelection;
		FAddShape.Enabled = HasSelection;
		// Finds the entry by formatting the zoom exactly as FillZoom does; a zoom that is not one
		// of the steps gives -1 and an empty combo. The preview combo mirrors the same index.
		FZoom.ItemIndex = FZoom.Items.IndexOf(FWorkspace.Zoom.ToString(System.Globalization.CultureInfo.InvariantCulture) + " %");
		FPreviewZoom.ItemIndex = FZoom.ItemIndex;
		FCodeButton.Text = CodeEditing ? "Page" : "Code";
		FCodeButton.ImageIndex = CodeEditing ? 0 : 11;
		FCheckButton.Enabled = CodeEditing;
		FCheckButton.Visible = CodeEditing;

		FBackButton.Text = FViewOnly ? "Schließen" : "Zurück zum Editor";
		// In view-only mode the button works only when someone listens to OnClose.
		FBackButton.Enabled = !FViewOnly || OnClose != null;
		FPrevPage.Enabled = FPreviewIndex > 0;
		// With no prepared pages the count is 0 and 0 < -1 is false, so the button is disabled.
		FNextPage.Enabled = FPreviewIndex < PreviewPageCount - 1;
		//Die Anzeige bleibt leer, bevor die erste Vorschau läuft.
		if (PreviewPageCount > 0) FPageLabel.Text = $"Seite {FPreviewIndex + 1} von {PreviewPageCount}";
		}
		finally { FSyncing = false; }
	}

	/// <summary>
	/// Fügt ein neues Band ein und holt es in den sichtbaren Bereich.
	/// </summary>
	public ReportBand? AddBand(BandType AType)
	{
		// The page decides where the band goes relative to the selected band and returns null when
		// that type cannot be added; then nothing is selected.
		var Band = FPage.AddBand(AType, SelectedBand());
		if (Band == null) return null;
		Select(Band);
			if (FBuilt) FWorkspace.MakeVisible(Band);
		return Band;
	}

	public ReportItem? AddItem(Type AClass)
	{
		// Returns null when the selection lies in no band.
		var Band = SelectedBand();
		if (Band == null) return null;
		var Item = Band.AddItem(AClass);
		Select(Item);
		return Item;
	}

	public ReportParameter AddParameter()
	{
		// Always creates an input parameter, so it appears in the report folder.
		var Parameter = FReport.AddInput();
		Select(Parameter);
		return Parameter;
	}

	public ReportPage AddPage()
	{
		var Page = FReport.AddPage();
		Select(Page);
		return Page;
	}

	public void MoveToFront()
	{
		if (FSelected is ReportItem Item)
		{
			((ReportBand)Item.Parent!).MoveItemToFront(Item);
			Select(Item);
		}
	}

	public void MoveToBack()
	{
		if (FSelected is ReportItem Item)
		{
			((ReportBand)Item.Parent!).MoveItemToBack(Item);
			Select(Item);
		}
	}

	/// <summary>
	/// Deletes according to the kind of selection and then selects a neighbour. Example: deleting
	/// band 2 of 3 leaves 2 bands and selects index min(2,1) = 1. A page is only deleted while more
	/// than one exists.
	/// </summary>
	public void DeleteSelected()
	{
		if (FBuilt) FProperties.CancelEditNode();
		if (FSelected is ReportDataSet DataSet)
		{
			FReport.DeleteDataSet(DataSet);
			Select(FPage);
		}
		//Die SQL-Parameter der Abfragen werden in der Abfrage selbst bearbeitet; hier nicht löschbar.
		else if (FSelected is ReportParameter Parameter)
		{
			// Parameters of SQL queries stay; the method returns without changing the selection.
			if (FReport.IsSqlParameter(Parameter)) return;
			FReport.DeleteParameter(Parameter);
			Select(FPage);
		}
		else if (FSelected is ReportItem Item)
		{
			var Band = (ReportBand)Item.Parent!;
			Band.DeleteItem(Item);
			Select(Band);
		}
		else if (FSelected is ReportBand Band)
		{
			var Page = Band.Page;
			var Index = Band.Index;
			Page.DeleteBand(Band);
			if (Page.BandCount == 0) Select(Page); else Select(Page[Math.Min(Index, Page.BandCount - 1)]);
		}
		else if (FSelected is ReportPage Page && FReport.PageCount > 1)
		{
			var Index = Page.Index;
			FReport.DeletePage(Page);
			// Example: deleting the last of 3 pages at index 2 selects min(2,1) = 1.
			Select(FReport[Math.Min(Index, FReport.PageCount - 1)]);
		}
	}

	private void AddBandClick(object? Sender, EventArgs e) => AddBand(BandType.btData);

	/// <summary>
	/// Any sender that is not one of the four named tools ends up creating an image.
	/// </summary>
	private void AddItemClick(object? Sender, EventArgs e)
	{
		//Welches Werkzeug ins Band gelegt wird, ergibt sich aus dem Schalter.
		if (Sender == FAddText) AddItem(typeof(ReportText));
		else if (Sender == FAddCode) AddItem(typeof(ReportScancode));
		else if (Sender == FAddChart) AddItem(typeof(ReportChart));
		else if (Sender == FAddShape) AddItem(typeof(ReportShape));
		else AddItem(typeof(ReportImage));
	}

	/// <summary>
	/// Legt ein Steuerelement als Bericht-Parameter an.
	/// </summary>
	private void AddParameterClick(object? Sender, EventArgs e) => AddParameter();

	private void PrintClick(object? Sender, EventArgs e) => Print();

	/// <summary>
	/// Druckt den Bericht mit den eingestellten Druckoptionen.
	/// </summary>
	public void Print()
	{
		if (FBuilt) FParameters.EndEditNode();
		Guarded(() => FPrinter.Print(FReport));
	}

	/// <summary>
	/// Öffnet den Einrichtung-Dialog für den gewählten Drucker.
	/// </summary>
	private void PrintSettingsClick(object? Sender, EventArgs e) => FPrinter.ShowSettings();

	/// <summary>
	/// Copies all print controls into the printer on any change. Text that does not parse as an
	/// integer, such as an empty field, sets 1 copy.
	/// </summary>
	private void PrintSettingChange(object? Sender, EventArgs e)
	{
		if (FPrinterList.ItemIndex >= 0) FPrinter.PrinterName = (string)FPrinterList.Items[FPrinterList.ItemIndex]!;
		//Kopien und beidseitiger Druck gelten nicht für PDF.
		FCopies.Enabled = !FPrinter.IsPdf;
		FDuplex.Enabled = !FPrinter.IsPdf;
		FPrinter.Copies = int.TryParse(FCopies.Text, System.Globalization.NumberStyles.Integer,
			System.Globalization.CultureInfo.InvariantCulture, out var N) ? N : 1;
		FPrinter.Pages = FPrintPages.Text;
		FPrinter.Duplex = FDuplex.Checked;
	}

	private void AddPageClick(object? Sender, EventArgs e) => AddPage();

	private void DeleteClick(object? Sender, EventArgs e) => DeleteSelected();

	/// <summary>
	/// Zwischen gezeichnetem Entwurf und dem Skript umschalten. Die zwei Karten sind die Tauschseiten einer
	/// Ansicht; das Skript wird bearbeitet, sobald der Schalter gedrückt wird.
	/// </summary>
	public bool CodeEditing
	{
		// False before the build, because FCodeSheet does not exist yet.
		get => FBuilt && FCodeSheet.Visible;
		set
		{
			// Ignored before the build, in view-only mode and when nothing changes. A pending
			// property edit is committed and the hint popup closed before the cards swap.
			if (!FBuilt || FViewOnly || value == CodeEditing) return;
			FProperties.EndEditNode();
			FCode.CloseHints();
			//Die Karten werden direkt umgeschaltet.
			if (value)
			{
				FCodeSheet.Visible = true;
				FPageSheet.Visible = false;
			}
			else
			{
				FPageSheet.Visible = true;
				FCodeSheet.Visible = false;
			}
			UpdateControls();
			// Recolouring and focusing happen only when switching to the script.
			if (value) FCode.Recolor();
			if (value && FCode.CanFocus) FCode.Focus();
		}
	}

	/// <summary>
	/// Wechselt die Eigenschaftsliste zwischen Eigenschaften und Ereignissen.
	/// </summary>
	private void PropertyTabChange(object? Sender, EventArgs e)
	{
		FProperties.ShowEvents = FPropertyTabs.SelectedPanel == FEventsTab;
	}

	/// <summary>
	/// Legt das Ereignis direkt im Skript an und springt in die passende Stelle.
	/// </summary>
	private void EventCode(ReportEvent AEvent)
	{
		// AddEventCode returns the handler name. The search lowercases the editor text and the
		// pattern, so the case of the definition does not matter, and it then looks for the first
		// "pass" from the definition onward.
		var Name = FReport.AddEventCode(FSelected, AEvent);
		CodeEditing = true;
		var Text = FCode.Text.ToLower();
		//Der Cursor springt auf ein vorhandenes `pass` als Platzhalter.
		var Start = Text.IndexOf(("def " + Name + "(").ToLower(), StringComparison.Ordinal);
		if (Start >= 0)
		{
			var PassIndex = Text.IndexOf("pass", Start, StringComparison.Ordinal);
			Start = PassIndex >= 0 ? PassIndex : Start;
		}
		// If no definition is found the caret is left where it was.
		if (Start >= 0)
		{
			FCode.SelectionStart = Start;
			FCode.ScrollToCaret();
		}
	}

	private void CodeClick(object? Sender, EventArgs e) => CodeEditing = !CodeEditing;

	/// <summary>
	/// Any edit clears the error markers and hides the problem list, since their positions no
	/// longer match. While SyncCode fills the editor, the report is not written back, which avoids
	/// a change loop.
	/// </summary>
	private void CodeChange(object? Sender, EventArgs e)
	{
		FGutter.Errors = new HashSet<int>();
		FProblems.Visible = false;
		if (!FSyncing) FReport.Code = FCode.Code;
	}

	private void CheckClick(object? Sender, EventArgs e) => CheckCode();

	/// <summary>
	/// Prüft den Skript-Editor und zeigt die gefundenen Stellen; der Cursor springt auf die erste.
	/// </summary>
	public bool CheckCode()
	{
		CodeEditing = true;
		var Problems = ReportCodeCheck.Find(FReport, FCode.Code);
		FGutter.Errors = Problems.Where(P => P.Line > 0).Select(P => P.Line).ToHashSet();
		FProblems.Show(Problems);
		if (Problems.Count > 0 && Problems[0].Line > 0) FCode.GotoLine(Problems[0].Line, Problems[0].Column);
		return Problems.Count == 0;
	}

	private void GotoProblem(ReportCodeProblem AProblem)
	{
		// A problem tied to an element leaves the script and shows that element; otherwise the
		// caret goes to its line.
		if (AProblem.Element != null) ShowElement(AProblem.Element);
		else if (AProblem.Line > 0) FCode.GotoLine(AProblem.Line, AProblem.Column);
	}

	private void FollowLink(ReportCodeLink ALink)
	{
		// Cycles through the link's elements: if the selection is not among them, IndexOf gives -1
		// and the first is shown. Example: with 3 elements and the second selected, the third is
		// shown; from the third it wraps to the first.
		var Index = ALink.Elements.IndexOf(FSelected!);
		ShowElement(ALink.Elements[(Index + 1) % ALink.Elements.Count]);
	}

	/// <summary>
	/// Leaves the script, selects the element and scrolls its band into view when it has one.
	/// </summary>
	private void ShowElement(ReportElement AElement)
	{
		if (!FReport.Contains(AElement)) return;
		CodeEditing = false;
		Select(AElement);
		if (SelectedBand() != null) FWorkspace.MakeVisible(SelectedBand()!);
	}

	/// <summary>
	/// Überträgt den Code des Berichts in den Editor, sofern er sich unterscheidet.
	/// </summary>
	private void SyncCode()
	{
		// Skipping identical code keeps the editor's caret and undo state when nothing changed.
		if (FCode.HasCode(FReport.Code)) return;
		FSyncing = true;
		try { FCode.Code = FReport.Code; }
		finally { FSyncing = false; }
	}

	public bool Previewing
	{
		// False before the build, since the preview sheet does not exist yet.
		get => FBuilt && FPreviewSheet.Visible;
		set
		{
			// Ignored before the build, when leaving view-only mode, and when the state does not
			// change. The one exception is view-only without prepared pages, which lets ViewOnly
			// force the first preparation even though the preview sheet is already visible.
			if (!FBuilt || (FViewOnly && !value) || (value == Previewing && (!FViewOnly || FPrepared != null))) return;
			FProperties.EndEditNode();
			FParameters.EndEditNode();
			if (value)
			{
				// Entering starts at the first page and rebuilds the inputs before preparing, so
				// preparation sees the current parameter set.
				FPreviewIndex = 0;
				//Die Parameter stehen links im Reiter.
				FInputs.Rebuild(true);
				PreparePreview();
				FPreviewSheet.Visible = true;
				FEditorSheet.Visible = false;
			}
			else
			{
				FEditorSheet.Visible = true;
				FPreviewSheet.Visible = false;
				// Leaving drops the prepared pages, so the next preview prepares again.
				FPreview.Prepared = null;
				FPrepared = null;
				FPreview.Page = FPage;
			}
			UpdateControls();
		}
	}

	private void PreviewClick(object? Sender, EventArgs e) => Guarded(() => Previewing = true);

	/// <summary>
	/// In view-only mode the button raises OnClose instead of switching views.
	/// </summary>
	private void BackClick(object? Sender, EventArgs e)
	{
		//Im reinen Ansichtsmodus hat der Zurück-Knopf nichts zum Umschalten, es wird geschlossen.
		if (FViewOnly) { OnClose?.Invoke(this, EventArgs.Empty); return; }
		Previewing = false;
	}

	/// <summary>
	/// Zeigt nur die Vorschau; der Entwurf wird ausgeblendet und der Zurück-Knopf heißt "Schließen".
	/// </summary>
	public bool ViewOnly
	{
		get => FViewOnly;
		set
		{
			// Before the build only the flag is stored; BuildUI reads it when choosing the visible
			// sheet.
			if (value == FViewOnly) return;
			FViewOnly = value;
			if (!FBuilt) return;
			FEditorSheet.Visible = !value;
			FPreviewSheet.Visible = value;
			//Die Vorschau muss direkt aufgebaut werden, sonst bleibt sie leer.
			if (value) Previewing = true;
			UpdateControls();
		}
	}

	private bool FViewOnly;

	/// <summary>
	/// Meldet, wenn der Ansichtsmodus über den Zurück-Knopf geschlossen werden soll; ohne Empfänger bleibt
	/// der Knopf gesperrt.
	/// </summary>
	public event EventHandler? OnClose;

	/// <summary>
	/// Der Titelstreifen über der Eigenschaftsliste mit Name und Art des gewählten Elements.
	/// </summary>
	private void PropertyHeaderPaint(object? Sender, PaintEventArgs e)
	{
		// The text is centred vertically by measuring "Ag" in the bold font. The name is drawn
		// bold, and the type follows S(8) after the name's measured width; bands show "Band"
		// instead of their type name.
		var Graph = e.Graphics;
		using var NameFont = new Font(Font, FontStyle.Bold);
		var TextTop = (FPropertyHeader.Height - TextRenderer.MeasureText("Ag", NameFont,
			Size.Empty, TextFormatFlags.NoPadding).Height) / 2;
		var X = S(6);
		TextRenderer.DrawText(Graph, FSelected!.Name, NameFont, new Point(X, TextTop), ForeColor,
			TextFormatFlags.Left | TextFormatFlags.NoPrefix | TextFormatFlags.NoPadding);
		X += TextRenderer.MeasureText(FSelected.Name, NameFont,
			Size.Empty, TextFormatFlags.Left | TextFormatFlags.NoPrefix | TextFormatFlags.NoPadding).Width + S(8);
		TextRenderer.DrawText(Graph, FSelected is ReportBand ? "Band" : FSelected.TypeName(), Font, new Point(X, TextTop),
			ForeColor, TextFormatFlags.Left | TextFormatFlags.NoPrefix | TextFormatFlags.NoPadding);
	}

	public void SaveToFile(string AFileName)
	{
		// Pending cell edits are committed first so they are included in the saved file.
		if (FBuilt)
		{
			FProperties.EndEditNode();
			FParameters.EndEditNode();
		}
		FReport.SaveToFile(AFileName);
		FFileName = AFileName;
	}

	public void LoadFromFile(string AFileName)
	{
		FReport.LoadFromFile(AFileName);
		FFileName = AFileName;
		Select(FReport[0]);
	}

	public bool Open()
	{
		// The dialog starts on the current file name, which is empty for a new or imported report.
		using var Dialog = new OpenFileDialog { Filter = REPORT_FILTER, FileName = FFileName};
		var Result = Dialog.ShowDialog() == DialogResult.OK;
		if (Result) LoadFromFile(Dialog.FileName);
		return Result;
	}

	public bool Save()
	{
		// Without a file name Save goes through SaveAs and returns false when that dialog is
		// cancelled.
		var Result = FFileName != "";
		if (Result) SaveToFile(FFileName);
		else Result = SaveAs();
		return Result;
	}

	public bool SaveAs()
	{
		using var Dialog = new SaveFileDialog
		{
			Filter = REPORT_FILTER,
			DefaultExt = "json", OverwritePrompt = true, FileName = FFileName
		};
		var Result = Dialog.ShowDialog() == DialogResult.OK;
		if (Result) SaveToFile(Dialog.FileName);
		return Result;
	}

	/// <summary>
	/// Ablegen der Elemente. Nur ein Element darf auf ein Band oder ein anderes Element gezogen werden,
	/// nicht auf sich selbst.
	/// </summary>
	private void TreeDragOver(object? Sender, DragEventArgs e)
	{
		// Starts from no effect and allows a move only for drags from this tree, where the focused
		// node is the dragged item and the target is a band or a different item.
		e.Effect = DragDropEffects.None;
		if (e.Data?.GetData(typeof(TreeGrid)) != FTree) return;
		if (FTree.DropTargetNode == null || FTree.FocusedNode == null) return;
		var Source = NodeElement(FTree, FTree.FocusedNode);
		var Target = NodeElement(FTree, FTree.DropTargetNode);
		if (Source is ReportItem && !ReferenceEquals(Target, Source)
			&& Target is (ReportBand or ReportItem))
			e.Effect = DragDropEffects.Move;
	}

	/// <summary>
	/// Relies on TreeDragOver having allowed the drop, so the source is an item and the target a
	/// band or item. Example: dropping after the item at index 3 inserts at 4, dropping before it
	/// at 3. A band target receives -1 as the index.
	/// </summary>
	private void TreeDragDrop(object? Sender, DragEventArgs e)
	{
		if (FTree.DropTargetNode == null || FTree.FocusedNode == null) return;
		var Item = (ReportItem)NodeElement(FTree, FTree.FocusedNode);
		var Target = NodeElement(FTree, FTree.DropTargetNode);
		if (Target is ReportItem TargetItem)
		{
			//Auf ein Element gezogen: vor oder hinter diesem in dessen Band einfügen.
			var Band = (ReportBand)TargetItem.Parent!;
			var Index = Band.IndexOfItem(TargetItem);
			if (FTree.DropMode != TreeGridAttachMode.amBefore) Index++;
			Band.AdoptItem(Item, Index);
		}
		else ((ReportBand)Target).AdoptItem(Item, -1);
		Select(Item);
	}

	private void TreeFocusChanged(TreeGrid Sender, TreeGridNode? Node, int Column)
	{
		// Ignored while the designer sets the focus itself, which would otherwise call Select
		// again.
		if (FSyncing || Node == null) return;
		var Element = NodeElement(FTree, Node);
		Select(Element);
		if (SelectedBand() != null) FWorkspace.MakeVisible(SelectedBand()!);
		// Keeps keyboard focus in the tree after Select and the scrolling have updated other
		// controls.
		if (FTree.CanFocus && !FTree.Focused) FTree.Focus();
	}

	private void TreeGetImage(TreeGrid Sender, TreeGridNode Node, int Column, ref int ImageIndex)
	{
		if (Column != 0) return;
		var Element = NodeElement(FTree, Node);
		switch (Element)
		{
			case ReportPage:
			// The pages folder uses the page image; the other folders reuse the parameter image.
			case ReportFolder F when ReferenceEquals(F, FPagesFolder):
				ImageIndex = IMAGE_PAGE;
				break;
			case ReportFolder:
				ImageIndex = IMAGE_PARAMETER; //wiederverwenden
				break;
			case ReportBand Band:
				// Data bands get the master image, child bands the child image, every other band
				// type the header image.
				ImageIndex = Band.Type == BandType.btData ? IMAGE_MASTER
					: Band.Type == BandType.btChild ? IMAGE_CHILD : IMAGE_HEADER;
				break;
			case ReportText:
				ImageIndex = IMAGE_TEXT;
				break;
			case ReportScancode:
				ImageIndex = IMAGE_CODE;
				break;
			case ReportParameter:
				ImageIndex = IMAGE_PARAMETER;
				break;
			case ReportChart:
				ImageIndex = IMAGE_CHART;
				break;
			// Any element type not matched above gets the picture image.
			default:
				ImageIndex = IMAGE_PICTURE;
				break;
		}
	}

	/// <summary>
	/// Shared by both trees; only the first column shows a value, the element's name.
	/// </summary>
	private void TreeGetValue(TreeGrid Sender, int Column, object? NodeData, ref object? Value)
	{
		var Element = (ReportElement)NodeData!;
		if (Column == 0) Value = Element.Name;
	}

	private void WorkspaceSelect(object? Sender, EventArgs e) => Select(FWorkspace.Selected);

	/// <summary>
	/// Whichever workspace raised the zoom, both take its value, and UpdateControls then sets both
	/// combos under FSyncing.
	/// </summary>
	private void WorkspaceZoom(object? Sender, EventArgs e)
	{
		//Entwurf und Vorschau teilen sich denselben Zoom.
		FPreview.Zoom = ((ReportWorkspace)Sender!).Zoom;
		FWorkspace.Zoom = ((ReportWorkspace)Sender!).Zoom;
		UpdateControls();
	}

	private void ZoomChange(object? Sender, EventArgs e)
	{
		var Combo = (AcComboBox)Sender!;
		// Serves both combos. Their indexes match ZOOM_STEPS because of FillZoom; -1 means no
		// entry, which is ignored.
		if (FSyncing || Combo.ItemIndex < 0) return;
		FWorkspace.Zoom = ReportWorkspace.ZOOM_STEPS[Combo.ItemIndex];
	}

	private void BuildDataTab()
	{
		// Added as the second tab after Project, and without drag and drop.
		var DataPage = AddTab(FSideTabs, "Data");
		FDataTree = new TreeGrid { Parent = DataPage.Body, Dock = DockStyle.Fill };
		FDataTree.NodeDataSize = IntPtr.Size;
		FDataTree.Images = FImages;
		FDataTree.Options = TreeGridOptions.toShowRoot | TreeGridOptions.toMultiSelect | TreeGridOptions.toTreeLines
			| TreeGridOptions.toButtons;
		FDataTree.OnGetValue = TreeGetValue;
		FDataTree.OnGetImageIndex = DataGetImage;
		FDataTree.OnFocusChanged += DataFocusChanged;
		FDataTree.AddColumn("Name", S(280), DX_DisplayFormat.dfText,
			AcControlOptions.None);
		FDataTree.AutoSizeColumn = 0;
	}

	/// <summary>
	/// Baut den Datenbaum nach Master und Detail neu auf.
	/// </summary>
	private void RebuildData()
	{
		FSyncing = true;
		FDataTree.BeginUpdate();
		try
		{
			//Zugeklappte Abfragen bleiben zu, alle übrigen Knoten werden aufgeklappt.
			var WasExpanded = new HashSet<object>();
			var Node = FDataTree.GetFirst();
			while (Node != null)
			{
				if (Node.FirstChild != null && !FDataTree.GetExpanded(Node))
					WasExpanded.Add(FDataTree.GetNodeData(Node));
				Node = FDataTree.GetNext(Node);
			}
			FDataTree.Clear();
			FillTree(null, null);
			Node = FDataTree.GetFirst();
			while (Node != null)
			{
				if (!WasExpanded.Contains(FDataTree.GetNodeData(Node)))
					FDataTree.SetExpanded(Node, true);
				Node = FDataTree.GetNext(Node);
			}
		}
		finally
		{
			FDataTree.EndUpdate();
			FSyncing = false;
		}
		SyncData();
	}

	private void SyncData()
	{
		// A linear search; when the selection is not a data set, no node matches and the focused
		// node becomes null.
		if (FDataTree == null) return;
		var Node = FDataTree.GetFirst();
		while (Node != null && FDataTree.GetNodeData(Node) != FSelected)
			Node = FDataTree.GetNext(Node);
		FSyncing = true;
		try { FDataTree.FocusedNode = Node; }
		finally { FSyncing = false; }
	}

	private void DataFocusChanged(TreeGrid Sender, TreeGridNode Node, int Column)
	{
		// Ignores events caused by SyncData and selects the clicked data set.
		if (FSyncing || Node == null) return;
		Select((ReportElement)FDataTree.GetNodeData(Node)!);
		if (FDataTree.CanFocus && !FDataTree.Focused) FDataTree.Focus();
	}

	private void DataGetImage(TreeGrid Sender, TreeGridNode Node, int Column, ref int ImageIndex)
	{
		if (Column != 0) return;
		// Queries get the query image, every other data set the memory image.
		ImageIndex = FDataTree.GetNodeData(Node) is ReportQuery
			? IMAGE_QUERY : IMAGE_MEMORY;
	}

	public ReportQuery AddQuery()
	{
		var Query = FReport.AddQuery();
		Select(Query);
		return Query;
	}

	public ReportMemory AddMemory()
	{
		var Memory = FReport.AddMemory();
		Select(Memory);
		return Memory;
	}

	private void AddDataClick(object? Sender, EventArgs e)
	{
		// Any sender other than the query tool creates a memory table.
		if (Sender == FAddQuery) AddQuery(); else AddMemory();
	}

	/// <summary>
	/// Die für alle Abfragen benutzte Datenbankverbindung. Der Entwickler öffnet sie selbst.
	/// </summary>
	public DbConnection? Connection
	{
		get => FReport.Data.Connection;
		set => FReport.Data.Connection = value;
	}

	/// <summary>
	/// Vollständige Neudurchrechnung, unabhängig davon, in welcher Ansicht die Oberfläche läuft.
	/// Fehlen Pflichtfelder, bleibt die Vorschau leer.
	/// </summary>
	private void PreparePreview()
	{
		FPreview.Prepared = null;
		FPrepared = null;
		if (FReport.MissingRequired().Count > 0)
		{
			FInputs.UpdateState();
			UpdateControls();
			return;
		}
		FPrepared = ReportEngine.Prepare(FReport);
		ShowPreviewPage(FPreviewIndex);
	}

	private void ShowPreviewPage(int AIndex)
	{
		// Does nothing without prepared pages. Example: with 5 pages, an index of 7 becomes 4 and
		// -1 becomes 0.
		if (FPrepared == null || FPrepared.Count == 0) return;
		FPreviewIndex = ReportUtils.EnsureRange(AIndex, 0, FPrepared.Count - 1);
		FPreview.Prepared = FPrepared[FPreviewIndex];
		UpdateControls();
	}

	private void PrevPageClick(object? Sender, EventArgs e) => ShowPreviewPage(FPreviewIndex - 1);

	private void NextPageClick(object? Sender, EventArgs e) => ShowPreviewPage(FPreviewIndex + 1);

	/// <summary>
	/// Also 0 when preparation stopped at missing required fields.
	/// </summary>
	public int PreviewPageCount => FPrepared?.Count ?? 0;

	public int PreviewPageIndex
	{
		get => FPreviewIndex;
		set => ShowPreviewPage(value);
	}

	/// <summary>
	/// Übernimmt einen FastReport-Bericht in die Berichtschicht. Der Bericht verliert mit der Übernahme
	/// seinen Dateinamen - er entspricht dann nicht mehr der Datei auf dem Datenträger.
	/// </summary>
	public string ImportFromFile(string AFileName)
	{
		var Importer = new FrxImporter();
		// The file is analysed before the designer is touched, so a failed analysis leaves the
		// report and any open edits as they are.
		var Plan = Importer.Analyze(AFileName);
		if (FBuilt)
		{
			//Offene Bearbeitungen verwerfen, bevor importiert wird.
			FProperties.CancelEditNode();
			FParameters.CancelEditNode();
			Previewing = false;
		}
		Importer.Import(Plan, FReport);
		// The report no longer matches a file, so Save asks for a name again. The returned text is
		// the import protocol.
		FFileName = "";
		Select(FReport[0]);
		return Plan.ToProtocol();
	}

	public bool Import()
	{
		using var Dialog = new OpenFileDialog { Title = "FastReport importieren", Filter = FRX_FILTER };
		if (Dialog.ShowDialog() != DialogResult.OK) return false;
		string Protocol;
		// Only file and access errors become messages; any other exception still reaches the
		// caller.
		try { Protocol = ImportFromFile(Dialog.FileName); }
		catch (Exception Error) when (Error is EFrxFile or EReportFile or IOException or UnauthorizedAccessException)
		{
			MessageBox.Show(Error.Message, Dialog.Title, MessageBoxButtons.OK, MessageBoxIcon.Error);
			return false;
		}
		ReportDialogs.ShowText("Import - " + Path.GetFileName(Dialog.FileName), Protocol);
		return true;
	}

	/// <summary>
	/// Führt eine Aktion aus und meldet Skript- und Datenfehler im Fenster, statt sie weiterzureichen.
	/// </summary>
	private void Guarded(Action AAction)
	{
		try { AAction(); }
		catch (EReportScript Error)
		{
			//Die Fehlerzeile im Skript zeigen, statt nur den Text zu melden.
			if (Error.Line > 0 && !FViewOnly)
			{
				Previewing = false;
				CodeEditing = true;
				var Lines = FCode.Text.Split('\n');
				var Offset = 0;
				for (int I = 0; I < Math.Min(Error.Line - 1, Lines.Length); I++) Offset += Lines[I].Length + 1;
				FCode.SelectionStart = Math.Min(FCode.Text.Length, Offset + Math.Max(0, Error.Column - 1));
				FCode.ScrollToCaret();
			}
			MessageBox.Show(Error.Message, "Skript", MessageBoxButtons.OK, MessageBoxIcon.Warning);
		}
		catch (Exception Error) when (Error is EReportData or DbException)
		{
			MessageBox.Show(Error.Message, "Daten", MessageBoxButtons.OK, MessageBoxIcon.Warning);
		}
	}

	/// <summary>
	/// The properties below expose the inner controls and state for hosting code.
	/// </summary>
	public string FileName => FFileName;

	public ReportCodeEdit CodeEdit => FCode;

	public AcButton CodeButton => FCodeButton;

	public AcButton CheckButton => FCheckButton;

	public ReportCodeGutter CodeGutter => FGutter;

	public ReportCodeProblems CodeProblems => FProblems;

	public ReportWorkspace PreviewWorkspace => FPreview;

	public AcPanel PropertyHeader => FPropertyHeader;

	public DCategoryGroup PropertyTabs => FPropertyTabs;

	public ReportPrinter Printer => FPrinter;

	public ReportParameters Parameters => FParameters;

	public AcComboBox PrinterList => FPrinterList;

	public AcButton PrintSettingsButton => FPrintSettingsButton;

	public AcButton PrintButton => FPrintButton;

	public AcEdit CopiesEdit => FCopies;

	public AcEdit PrintPagesEdit => FPrintPages;

	public AcCheckBox DuplexCheck => FDuplex;

	public Report Report => FReport;

	public ReportPage ActivePage => FPage;

	public ReportElement? Selected => FSelected;

	public ReportWorkspace Workspace => FWorkspace;

	public TreeGrid Tree => FTree;

	public ReportProperties Properties => FProperties;

	public TreeGrid DataTree => FDataTree;

	public AcButton BackButton => FBackButton;

	public AcPanel Toolbar => FToolbar;

	public AcPanel EditorSheet => FEditorSheet;

	public AcPanel PreviewSheet => FPreviewSheet;

	public AcButton PrevPageButton => FPrevPage;

	public AcButton NextPageButton => FNextPage;

	public AcLabel PageLabel => FPageLabel;

	/// <summary>
	/// Der Zoom sitzt am rechten Rand der Leiste. Die Koordinaten gelten für 96 Dpi und werden mit der
	/// Metrik skaliert, sonst rutscht der Zoom hinter den Rand.
	/// </summary>
	private void LayoutToolbar()
	{
		FZoom.SetBounds(FToolbar.ClientSize.Width - S(78), S(6), S(70), S(23));
		FZoomLabel.Location = new Point(FZoom.Left - FZoomLabel.PreferredWidth - S(4), S(10));
	}

	/// <summary>
	/// Adds the data sets whose master is AMaster under AParent and recurses into each of them, so
	/// detail sets hang under their master. The top level starts with a null master.
	/// </summary>
	private void FillTree(TreeGridNode? AParent, ReportDataSet? AMaster)
	{
		var Data = FReport.Data;
		for (int I = 0; I < Data.Count; I++)
		{
			var Query = Data[I];
			if (Query.MasterSource != AMaster) continue;
			FillTree(FDataTree.AddChild(AParent, Query), Query);
		}
	}
}
