/*
 * A self-painted tree and list grid. Nodes form a doubly linked tree under a hidden root, and cell
 * values, texts and images come from the host through delegate fields. Structural changes only set
 * a dirty flag and repaint; EnsureRows lazily rebuilds the flat list of displayed rows and their y
 * offsets before painting, hit tests or scrolling, and UpdateScrollBars sizes the two child scroll
 * bars from that content. BeginUpdate and EndUpdate defer sorting, scroll-bar layout and scroll
 * requests until the outermost EndUpdate. Mouse and keyboard go through SelectByUser, in-place
 * editors write back through OnSetValue, and drops either report the grid's own drag or read files
 * via ShellDataObject.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Text;
using System.Windows.Forms;

namespace Zentevik.Controls;

/// <summary>Einfuegeposition relativ zu einem Knoten</summary>
public enum TreeGridAttachMode { amBefore, amAfter, amFirstChild, amLastChild }

/// <summary>
/// Baum- und Listengitter nach dem Vorbild von Delphis VirtualTreeView: Knoten mit Daten, Spalten,
/// Werte ueber OnGetValue, Auswahl, Haekchen, Sortierung, Filter, Bearbeitung in der Zelle,
/// Ziehen und Ablegen sowie die Inspektor-Darstellung (Name- und Wertspalte).
/// Gezeichnet wird selbst mit GDI+, gescrollt mit eigenen Bildlaufleisten.
/// </summary>
public class TreeGrid : Control
{
	#region Konstanten
	/// <summary>
	/// Pixels added per tree level; the tree column's indent is RootIndent + level * 16.
	/// </summary>
	private const int IndentWidth = 16;
	private const int CheckSize = 13;
	/// <summary>
	/// Side length of the expand/collapse box drawn in the indent slot.
	/// </summary>
	private const int ButtonSize = 9;
	/// <summary>
	/// Pixels on either side of a column's right edge that count as the resize grip, giving a
	/// 7-pixel zone.
	/// </summary>
	private const int SplitZone = 3;
	/// <summary>
	/// The grid puts itself into the data object under this format, which is how IsOwnDrag
	/// recognizes its own drags.
	/// </summary>
	private const string DragFormat = "Zentevik.Controls.TreeGrid";
	#endregion

	#region Felder
	/// <summary>
	/// Hidden root whose children are the top-level nodes; those children keep Parent = null, so
	/// every owner lookup uses Parent ?? FRoot.
	/// </summary>
	private readonly TreeGridNode FRoot;
	private readonly TreeGridColumns FColumns;
	/// <summary>
	/// Options passed to AddColumn, kept per column; ColumnOptions reads coCombo and coEdit from
	/// here.
	/// </summary>
	private readonly Dictionary<TreeGridColumn, AcControlOptions> FColumnOptions = new();
	private readonly VScrollBar FVScroll;
	private readonly HScrollBar FHScroll;
	/// <summary>
	/// Displayed nodes in display order; a displayed node's Row is its index in this list.
	/// </summary>
	private readonly List<TreeGridNode> FRows = new();
	/// <summary>
	/// Content-space top of each row, parallel to FRows; FContentHeight is the bottom of the last
	/// row.
	/// </summary>
	private readonly List<int> FRowTops = new();
	/// <summary>
	/// Nodes removed by the current filter, consulted by IsShown.
	/// </summary>
	private readonly HashSet<TreeGridNode> FFilteredOut = new();
	/// <summary>
	/// Starts true so the first EnsureRows builds the row list.
	/// </summary>
	private bool FRowsDirty = true;
	/// <summary>
	/// Set when the filtered-out set must be recomputed on the next EnsureRows.
	/// </summary>
	private bool FFilterDirty;
	/// <summary>
	/// True while a posted scroll-bar update is queued, so at most one is pending at a time.
	/// </summary>
	private bool FLayoutPending;
	/// <summary>
	/// Guards UpdateScrollBars against reentry and tells ScrollChanged that value changes come from
	/// layout, not the user.
	/// </summary>
	private bool FScrollUpdating;
	/// <summary>
	/// Set when a displayed top-level node has shown children; RootIndent then reserves a slot for
	/// top-level buttons.
	/// </summary>
	private bool FHasRootChildren;
	private int FContentHeight;
	/// <summary>
	/// Nodes added minus nodes freed.
	/// </summary>
	private int FTotalCount;
	/// <summary>
	/// Nesting depth of BeginUpdate; only the call that brings it back to 0 does the deferred work.
	/// </summary>
	private int FUpdateCount;
	/// <summary>
	/// Last node ScrollIntoView was asked for during an update; EndUpdate scrolls to it.
	/// </summary>
	private TreeGridNode? FScrollPending;
	private TreeGridOptions FOptions;
	private AcGridType FGridType;
	private ImageList? FImages;
	private ImageList? FStateImages;
	/// <summary>
	/// -1 means no sorting.
	/// </summary>
	private int FSortColumn = -1;
	private TreeSortDirection FSortDirection = TreeSortDirection.sdAscending;
	/// <summary>
	/// An empty string means no filter.
	/// </summary>
	private string FFilter = "";
	private int FAutoSizeColumn = -1;
	/// <summary>
	/// Only stored and returned; nothing else reads it.
	/// </summary>
	private int FNodeDataSize;
	private bool FLocked;
	private TreeGridNode? FFocusedNode;
	/// <summary>
	/// Column reported with focus changes and used by F2.
	/// </summary>
	private int FFocusedColumn;
	private TreeGridNode? FHotNode;
	/// <summary>
	/// Fixed end of a Shift range selection.
	/// </summary>
	private TreeGridNode? FAnchorNode;
	private TreeGridNode? FDropTargetNode;
	private TreeGridAttachMode FDropMode = TreeGridAttachMode.amLastChild;
	private bool FDropAccept;
	// Bearbeitung in der Zelle
	private Control? FEditor;
	private TreeGridNode? FEditNode;
	private int FEditColumn;
	/// <summary>
	/// Format the editor text is parsed with, possibly changed by OnInspectNode.
	/// </summary>
	private DX_DisplayFormat FEditFormat;
	/// <summary>
	/// Text the editor started with; OnSetValue is only raised when the final text differs.
	/// </summary>
	private string FEditStart = "";
	/// <summary>
	/// Reentry guard: removing the editor can trigger Leave and another EndEdit.
	/// </summary>
	private bool FEditEnding;
	// Maus
	private int FResizeColumn = -1;
	private int FResizeStartX;
	private int FResizeStartWidth;
	/// <summary>
	/// Header column pressed; sorting only happens if the button is released over the same column.
	/// </summary>
	private int FHeaderDownColumn = -1;
	/// <summary>
	/// Set on a left press over the focused node; the drag starts once the mouse moves far enough.
	/// </summary>
	private bool FDragPending;
	private Point FDragStart;
	#endregion

	#region Ereignisse
	/// <summary>
	/// Host callbacks are plain delegate fields rather than events.
	/// </summary>
	public TreeGridNodeEvent? OnChange;
	public TreeGridNodeEvent? OnChecked;
	public TreeGridNodeEvent? OnFreeNode;
	public TreeGridNotifyEvent? OnUpdated;
	public TreeGridFocusEvent? OnFocusChanged;
	public TreeGridFocusEvent? OnEdited;
	/// <summary>
	/// The only source of cell values; without it cells are empty and sorting is off (SortActive
	/// requires it).
	/// </summary>
	public TreeGridGetValueEvent? OnGetValue;
	public TreeGridSetValueEvent? OnSetValue;
	public TreeGridGetTextEvent? OnGetText;
	public TreeGridGetImageEvent? OnGetImageIndex;
	public TreeGridGetImageEvent? OnGetStateIndex;
	public TreeGridInspectNodeEvent? OnInspectNode;
	public TreeGridGetComboItemsEvent? OnGetComboItems;
	public TreeGridDrawTextEvent? OnDrawText;
	public TreeGridDrawRowEvent? OnDrawRow;
	public TreeGridCellPaintEvent? OnAfterCellPaint;
	public TreeGridAcceptFilesEvent? OnAcceptFiles;
	public TreeGridDropFilesEvent? OnDropFiles;
	public TreeGridCreateDataObjectEvent? OnCreateDataObject;

	/// <summary>Beim Ziehen ueber dem Gitter, nachdem DropTargetNode und DropMode gesetzt sind.</summary>
	public event DragEventHandler? GridDragOver;
	#endregion

	#region Konstruktor
	public TreeGrid()
	{
		// UserPaint with AllPaintingInWmPaint and OptimizedDoubleBuffer means everything is drawn
		// in OnPaint without flicker; Selectable lets the grid take focus.
		SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint |
			ControlStyles.ResizeRedraw | ControlStyles.Selectable | ControlStyles.StandardClick |
			ControlStyles.StandardDoubleClick, true);
		DoubleBuffered = true;
		TabStop = true;
		BackColor = AcStyle.StyleColor(SystemColors.Window);
		ForeColor = AcStyle.StyleColor(SystemColors.WindowText);

		// The root is marked expanded and gets Row -1; it is never collected as a row.
		FRoot = new TreeGridNode { States = TreeGridNodeStates.nsExpanded, Row = -1 };
		FOptions = TreeGridOptions.toHeader | TreeGridOptions.toButtons | TreeGridOptions.toTreeLines | TreeGridOptions.toRowSelect;
		FGridType = AcGridType.gtTreeGrid;

		// Both bars are child controls, hidden until UpdateScrollBars finds the content too big,
		// and both repaint through ScrollChanged.
		FVScroll = new VScrollBar { Visible = false, TabStop = false, Cursor = Cursors.Default };
		FHScroll = new HScrollBar { Visible = false, TabStop = false, Cursor = Cursors.Default };
		FVScroll.ValueChanged += ScrollChanged;
		FHScroll.ValueChanged += ScrollChanged;
		Controls.Add(FVScroll);
		Controls.Add(FHScroll);

		FColumns = new TreeGridColumns(this);
	}

	protected override void Dispose(bool disposing)
	{
		// The tree is walked to report OnFreeNode only when a handler is assigned.
		if (disposing && OnFreeNode != null)
			for (var node = FRoot.FirstChild; node != null; node = node.NextSibling)
				FreeNodes(node);
		base.Dispose(disposing);
	}
	#endregion

	#region Eigenschaften
	public TreeGridColumns Columns => FColumns;

	/// <summary>Der unsichtbare Wurzelknoten; Knoten der obersten Ebene haben Parent = null.</summary>
	public TreeGridNode RootNode => FRoot;

	public TreeGridOptions Options
	{
		get => FOptions;
		set
		{
			if (FOptions == value) return;
			FOptions = value;
			// Turning on toDragDrop also turns on AllowDrop; clearing the flag leaves AllowDrop
			// unchanged.
			if ((FOptions & TreeGridOptions.toDragDrop) != 0) AllowDrop = true;
			// When multi-select is turned off and the focused node is selected, every other node
			// is deselected.
			if ((FOptions & TreeGridOptions.toMultiSelect) == 0) KeepSingleSelection();
			InvalidateStructure();
		}
	}

	public AcGridType GridType
	{
		get => FGridType;
		set
		{
			if (FGridType == value) return;
			// An open editor is committed before the switch, since inspector mode changes which
			// columns are editable and where cells lie.
			EndEditNode();
			FGridType = value;
			InvalidateStructure();
		}
	}

	public ImageList? Images
	{
		get => FImages;
		// Image heights feed DefaultRowHeight, so row layout has to be rebuilt.
		set { FImages = value; InvalidateStructure(); }
	}

	public ImageList? StateImages
	{
		get => FStateImages;
		set { FStateImages = value; InvalidateStructure(); }
	}

	/// <summary>Spalte, nach der sortiert wird (-1 = keine).</summary>
	public int SortColumn
	{
		get => FSortColumn;
		set
		{
			if (FSortColumn == value) return;
			FSortColumn = value;
			// Re-sorts every level at once; it does nothing during an update or while SortActive
			// is false.
			SortTree();
		}
	}

	public TreeSortDirection SortDirection
	{
		get => FSortDirection;
		set
		{
			if (FSortDirection == value) return;
			FSortDirection = value;
			SortTree();
		}
	}

	/// <summary>Zeigt nur Zeilen, deren Zelltexte den Text enthalten (mit ihren Elternknoten).</summary>
	public string Filter
	{
		set
		{
			// Null is treated as no filter.
			value ??= "";
			if (FFilter == value) return;
			FFilter = value;
			FFilterDirty = true;
			InvalidateStructure();
			// Outside an update, scroll bars are laid out and OnUpdated raised right away; during
			// one, EndUpdate does both.
			if (FUpdateCount == 0)
			{
				UpdateScrollBars();
				OnUpdated?.Invoke(this);
			}
		}
	}

	/// <summary>Spalte, die den restlichen Platz einnimmt (-1 = keine).</summary>
	public int AutoSizeColumn
	{
		get => FAutoSizeColumn;
		set { FAutoSizeColumn = value; ColumnsChanged(); }
	}

	/// <summary>Groesse der Knotendaten aus dem Delphi-Vorbild; die Daten sind hier Objekte.</summary>
	public int NodeDataSize
	{
		get => FNodeDataSize;
		set => FNodeDataSize = value;
	}

	/// <summary>Gesperrt: keine Fokuswechsel, Bearbeitungen oder Verschiebungen durch den Benutzer.</summary>
	public bool Locked
	{
		set
		{
			FLocked = value;
			// Locking commits any open edit.
			if (value) EndEditNode();
		}
	}

	public TreeGridNode? FocusedNode
	{
		get => FFocusedNode;
		set
		{
			// The root can't be focused; assigning it clears the focus.
			if (value == FRoot) value = null;
			if (value == FFocusedNode) return;
			bool expanded = false;
			if (value != null)
			{
				// Every collapsed ancestor is expanded so the node can actually be displayed.
				for (var parent = value.Parent; parent != null; parent = parent.Parent)
					if (!parent.Has(TreeGridNodeStates.nsExpanded))
					{
						parent.Include(TreeGridNodeStates.nsExpanded);
						expanded = true;
					}
				// With single selection, focusing a node also makes it the only selected one.
				if ((FOptions & TreeGridOptions.toMultiSelect) == 0)
					SelectOnly(value);
			}
			// An editor on another node is committed before focus moves.
			if (FEditNode != null && FEditNode != value) EndEditNode();
			FFocusedNode = value;
			FAnchorNode = value;
			// Expanding ancestors changes the row list; otherwise a repaint is enough.
			if (expanded) InvalidateStructure();
			else Invalidate();
			if (value != null) ScrollIntoView(value);
			// Raised even when focus is cleared to null.
			DoFocusChange(value);
		}
	}

	/// <summary>Der Knoten unter der Maus.</summary>
	public TreeGridNode? HotNode => FHotNode;

	/// <summary>Der Knoten unter der Maus beim Ziehen.</summary>
	public TreeGridNode? DropTargetNode => FDropTargetNode;

	/// <summary>Ablegen vor (amBefore), hinter (amAfter) oder auf (amLastChild) dem DropTargetNode.</summary>
	public TreeGridAttachMode DropMode => FDropMode;

	public int TotalCount => FTotalCount;

	/// <summary>Anzahl der Knoten, die weder verborgen noch weggefiltert sind.</summary>
	public int VisibleCount
	{
		get
		{
			// EnsureRows applies a pending filter first. The count includes nodes under collapsed
			// parents; a hidden or filtered-out node excludes its whole subtree.
			EnsureRows();
			return CountShown(FRoot.FirstChild);
		}
	}

	public int CheckedCount
	{
		get
		{
			int count = 0;
			// Walks every node, including those under collapsed or hidden parents.
			for (var node = GetFirst(); node != null; node = GetNext(node))
				if (node.Has(TreeGridNodeStates.nsChecked)) count++;
			return count;
		}
	}

	private bool IsInspector => FGridType == AcGridType.gtInspector || (FOptions & TreeGridOptions.toInspect) != 0;
	private bool MultiSelect => (FOptions & TreeGridOptions.toMultiSelect) != 0;
	/// <summary>
	/// Offsets read 0 while their bar is hidden, even if the bar's Value was left nonzero.
	/// </summary>
	private int TopOffset => FVScroll.Visible ? FVScroll.Value : 0;
	private int LeftOffset => FHScroll.Visible ? FHScroll.Value : 0;
	private int AvailableWidth => Math.Max(0, ClientSize.Width - (FVScroll.Visible ? FVScroll.Width : 0));
	/// <summary>
	/// The larger of font height + 6, a minimum of 18, and the taller image list + 4. Example: font
	/// 15 gives 21, 16-pixel images give 20, so rows are 21 pixels.
	/// </summary>
	private int DefaultRowHeight => Math.Max(Math.Max(Font.Height + 6, 18),
		Math.Max(FImages?.ImageSize.Height ?? 0, FStateImages?.ImageSize.Height ?? 0) + 4);
	/// <summary>
	/// The extra top-level indent appears with toShowRoot or when some top-level node has shown
	/// children.
	/// </summary>
	private int RootIndent => (FOptions & TreeGridOptions.toShowRoot) != 0 || FHasRootChildren ? IndentWidth : 0;

	/// <summary>Der Datenbereich unter dem Kopf und ohne Bildlaufleisten.</summary>
	private Rectangle DataRect
	{
		get
		{
			int header = HeaderVisibleHeight();
			return new Rectangle(0, header, AvailableWidth,
				Math.Max(0, ClientSize.Height - header - (FHScroll.Visible ? FHScroll.Height : 0)));
		}
	}
	#endregion

	#region Spalten
	/// <summary>Fuegt eine Spalte an.</summary>
	public TreeGridColumn AddColumn(string caption, int width, DX_DisplayFormat format = DX_DisplayFormat.dfText,
		AcControlOptions options = AcControlOptions.None)
	{
		// Alignment follows the format: numbers right, checkbox, rating and status formats
		// centered, everything else left.
		TreeGridColumn column = FColumns.Add();
		column.FText = caption ?? "";
		column.FFormat = format;
		if (width > 0) column.FWidth = width;
		column.FAlignment = format switch
		{
			DX_DisplayFormat.dfInteger or DX_DisplayFormat.dfFloat or DX_DisplayFormat.dfFloat2 or
				DX_DisplayFormat.dfFloat4 => HorizontalAlignment.Right,
			DX_DisplayFormat.dfBool or DX_DisplayFormat.dfCheck or DX_DisplayFormat.dfRating or
				DX_DisplayFormat.dfStatusWGS or DX_DisplayFormat.dfStatusRYGS or DX_DisplayFormat.dfStatusWYGS or
				DX_DisplayFormat.dfStatusRYWG => HorizontalAlignment.Center,
			_ => HorizontalAlignment.Left,
		};
		// coReadOnly makes the column non-editable, coFixed non-resizable, and coHidden invisible.
		column.FEditable = (options & AcControlOptions.coReadOnly) == 0;
		column.FResizable = (options & AcControlOptions.coFixed) == 0;
		if ((options & AcControlOptions.coHidden) != 0) column.Visible = false;
		FColumnOptions[column] = options;
		ColumnsChanged();
		return column;
	}

	/// <summary>Von den Spalten gemeldete Aenderung: neu anordnen und zeichnen.</summary>
	public void ColumnsChanged()
	{
		// Scroll bars are only laid out outside an update; the repaint always happens.
		if (FUpdateCount == 0) UpdateScrollBars();
		Invalidate();
	}

	/// <summary>Linke Kante einer Spalte in Client-Koordinaten.</summary>
	public int ColumnLeft(int column)
	{
		// Starting at -LeftOffset shifts every column by the horizontal scroll. Example: widths
		// 100 and 80 scrolled by 30 put column 2 at -30 + 180 = 150.
		int left = -LeftOffset;
		int available = AvailableWidth;
		for (int i = 0; i < column && i < ColumnCount; i++)
			left += EffectiveWidth(i, available);
		return left;
	}

	/// <summary>Tatsaechliche Breite einer Spalte (mit AutoSizeColumn, 0 wenn verborgen).</summary>
	public int ColumnWidth(int column) => EffectiveWidth(column, AvailableWidth);

	/// <summary>Hoehe des Spaltenkopfs, 0 wenn er nicht gezeigt wird.</summary>
	public int HeaderVisibleHeight() =>
		(FOptions & TreeGridOptions.toHeader) != 0 && FColumns.Count > 0 ? Font.Height + 8 : 0;

	/// <summary>Spalte an der x-Position (Client-Koordinaten), -1 wenn keine.</summary>
	public int GetColumnAt(int x)
	{
		int left = -LeftOffset;
		int available = AvailableWidth;
		for (int i = 0; i < ColumnCount; i++)
		{
			int width = EffectiveWidth(i, available);
			// Hidden columns have width 0 and can never be hit.
			if (width > 0 && x >= left && x < left + width) return i;
			left += width;
		}
		return -1;
	}

	/// <summary>
	/// At least 1, so a grid without columns still has one implicit column spanning the available
	/// width.
	/// </summary>
	private int ColumnCount => Math.Max(FColumns.Count, 1);

	private int EffectiveWidth(int column, int available)
	{
		// Without columns, the implicit column 0 takes the whole width.
		if (FColumns.Count == 0) return column == 0 ? available : 0;
		if (column < 0 || column >= FColumns.Count || !FColumns[column].Visible) return 0;
		TreeGridColumn col = FColumns[column];
		// Every column other than the auto-size one uses its own width.
		if (column != FAutoSizeColumn) return col.Width;
		// The auto-size column gets what the other visible columns leave, but never less than
		// MinWidth. Example: available 500, others 120 + 180, gives 200.
		int others = 0;
		for (int i = 0; i < FColumns.Count; i++)
			if (i != column && FColumns[i].Visible) others += FColumns[i].Width;
		return Math.Max(col.MinWidth, available - others);
	}

	private int TotalColumnsWidth(int available)
	{
		int total = 0;
		for (int i = 0; i < ColumnCount; i++) total += EffectiveWidth(i, available);
		return total;
	}

	/// <summary>Die Spalte mit Einrueckung, Knoepfen und Haekchen: die erste sichtbare.</summary>
	private int TreeColumn
	{
		get
		{
			// Falls back to 0 when no column is visible.
			for (int i = 0; i < FColumns.Count; i++)
				if (FColumns[i].Visible) return i;
			return 0;
		}
	}

	private DX_DisplayFormat ColumnFormat(int column) =>
		column >= 0 && column < FColumns.Count ? FColumns[column].Format : DX_DisplayFormat.dfText;

	private AcControlOptions ColumnOptions(int column) =>
		column >= 0 && column < FColumns.Count && FColumnOptions.TryGetValue(FColumns[column], out var options) ? options : AcControlOptions.None;

	private HorizontalAlignment ColumnAlignment(int column) =>
		column >= 0 && column < FColumns.Count ? FColumns[column].Alignment : HorizontalAlignment.Left;

	/// <summary>Die Spalte, deren rechte Kante unter x liegt (zum Ziehen der Breite), sonst -1.</summary>
	private int ColumnSplitAt(int x)
	{
		// Scanning right to left means the rightmost of two nearby edges wins; hidden, fixed and
		// auto-size columns are never resize targets.
		for (int i = FColumns.Count - 1; i >= 0; i--)
		{
			if (!FColumns[i].Visible || !FColumns[i].Resizable || i == FAutoSizeColumn) continue;
			int right = ColumnLeft(i) + ColumnWidth(i);
			if (Math.Abs(x - right) <= SplitZone) return i;
		}
		return -1;
	}
	#endregion

	#region Knoten
	/// <summary>Haengt einen Knoten an (parent = null: oberste Ebene).</summary>
	public TreeGridNode AddChild(TreeGridNode? parent, object data)
	{
		// A null parent means the top level.
		TreeGridNode owner = parent ?? FRoot;
		var node = new TreeGridNode { Data = data, Row = -1 };
		TreeGridNode? before = null;
		// Sorted insertion only happens outside an update; during one, nodes are appended and
		// EndUpdate sorts the whole tree.
		if (FUpdateCount == 0 && SortActive)
		{
			object? value = GetCellValue(node, FSortColumn);
			// Inserts before the first sibling that compares greater, so equal values land after
			// existing ones. Example, ascending siblings 1, 3, 5 and a new 3: it goes before 5.
			for (var sibling = owner.FirstChild; sibling != null; sibling = sibling.NextSibling)
				if (CompareSorted(value, GetCellValue(sibling, FSortColumn)) < 0)
				{
					before = sibling;
					break;
				}
		}
		if (before != null) LinkBefore(before, node);
		else LinkLast(owner, node);
		FTotalCount++;
		// A new node may match or break the filter, so the filter is re-evaluated on the next row
		// rebuild.
		if (FFilter != "") FFilterDirty = true;
		InvalidateStructure();
		return node;
	}

	public object? GetNodeData(TreeGridNode? node) => node?.Data;

	public TreeGridNode? GetFirst() => FRoot.FirstChild;

	/// <summary>Der naechste Knoten in Baumreihenfolge (alle Knoten, auch zugeklappte).</summary>
	public TreeGridNode? GetNext(TreeGridNode? node)
	{
		if (node == null) return null;
		if (node.FirstChild != null) return node.FirstChild;
		while (node != null)
		{
			if (node.NextSibling != null) return node.NextSibling;
			node = node.Parent;
		}
		return null;
	}

	public TreeGridNode? GetFirstChild(TreeGridNode? node) => (node ?? FRoot).FirstChild;

	/// <summary>Die erste angezeigte Zeile.</summary>
	public TreeGridNode? GetFirstVisible()
	{
		EnsureRows();
		return FRows.Count > 0 ? FRows[0] : null;
	}

	public TreeGridNode? GetFirstChecked() => NextChecked(GetFirst());

	/// <summary>Der naechste angehakte Knoten nach node (null: der erste).</summary>
	public TreeGridNode? GetNextChecked(TreeGridNode? node) => node == null ? GetFirstChecked() : NextChecked(GetNext(node));

	private TreeGridNode? NextChecked(TreeGridNode? node)
	{
		while (node != null && !node.Has(TreeGridNodeStates.nsChecked)) node = GetNext(node);
		return node;
	}

	/// <summary>Der Knoten in der Zeile unter (x, y) in Client-Koordinaten.</summary>
	public TreeGridNode? GetNodeAt(int x, int y)
	{
		EnsureRows();
		Rectangle data = DataRect;
		// Points over the header, the horizontal bar, or left or right of the client area return
		// null.
		if (y < data.Top || y >= data.Bottom || x < 0 || x >= ClientSize.Width) return null;
		// Adds the scroll offset to convert the client y into content space.
		int row = RowAtContentY(y - data.Top + TopOffset);
		return row >= 0 ? FRows[row] : null;
	}

	/// <summary>Ebene eines Knotens: 0 fuer die oberste Ebene.</summary>
	public int GetNodeLevel(TreeGridNode? node)
	{
		int level = 0;
		if (node == null || node == FRoot) return 0;
		// Top-level nodes have Parent = null, so they are level 0 and their children are level 1.
		for (var parent = node.Parent; parent != null; parent = parent.Parent) level++;
		return level;
	}

	/// <summary>Ob parent ein Vorfahr von node ist.</summary>
	public bool HasAsParent(TreeGridNode? node, TreeGridNode? parent)
	{
		if (node == null || parent == null || node == FRoot) return false;
		// The root counts as an ancestor of every node.
		if (parent == FRoot) return true;
		for (var p = node.Parent; p != null; p = p.Parent)
			if (p == parent) return true;
		return false;
	}

	/// <summary>Verschiebt node relativ zu target.</summary>
	public void MoveTo(TreeGridNode node, TreeGridNode? target, TreeGridAttachMode mode)
	{
		// Moving the root, a node onto itself, or a node into its own subtree is ignored; the last
		// would make the tree cyclic.
		if (node == null || node == FRoot || node == target || HasAsParent(target, node)) return;
		if (target == FRoot) target = null;
		Unlink(node);
		switch (mode)
		{
			// With a null target, amBefore and amAfter place the node first or last on the top
			// level, and the child modes append to the top level.
			case TreeGridAttachMode.amBefore:
				if (target == null) LinkFirst(FRoot, node);
				else LinkBefore(target, node);
				break;
			case TreeGridAttachMode.amAfter:
				if (target == null) LinkLast(FRoot, node);
				else if (target.NextSibling != null) LinkBefore(target.NextSibling, node);
				else LinkLast(target.Parent ?? FRoot, node);
				break;
			case TreeGridAttachMode.amFirstChild:
				LinkFirst(target ?? FRoot, node);
				break;
			default:
				LinkLast(target ?? FRoot, node);
				break;
		}
		// The node is not re-sorted after the move, even while sorting is active.
		if (FFilter != "") FFilterDirty = true;
		InvalidateStructure();
	}

	/// <summary>Loescht einen Knoten samt Unterknoten.</summary>
	public void DeleteNode(TreeGridNode? node)
	{
		if (node == null || node == FRoot) return;
		// An editor inside the deleted subtree is discarded without committing.
		if (FEditNode != null && (FEditNode == node || HasAsParent(FEditNode, node))) RemoveEditor(true);
		bool focusLost = FFocusedNode != null && (FFocusedNode == node || HasAsParent(FFocusedNode, node));
		// Hot, anchor and drop-target references into the subtree are cleared so no stale node is
		// drawn or used later.
		if (FHotNode != null && (FHotNode == node || HasAsParent(FHotNode, node))) FHotNode = null;
		if (FAnchorNode != null && (FAnchorNode == node || HasAsParent(FAnchorNode, node))) FAnchorNode = null;
		if (FDropTargetNode != null && (FDropTargetNode == node || HasAsParent(FDropTargetNode, node))) FDropTargetNode = null;
		// The subtree's top node is detached before FreeNodes, so OnFreeNode handlers get it
		// already out of the tree.
		Unlink(node);
		FreeNodes(node);
		if (focusLost) FFocusedNode = null;
		InvalidateStructure();
		// The focus change is raised after the structure is marked dirty.
		if (focusLost) DoFocusChange(null);
	}

	/// <summary>Loescht alle Knoten.</summary>
	public void Clear()
	{
		// The editor is dropped without committing and without moving focus.
		RemoveEditor(false);
		bool focusLost = FFocusedNode != null;
		var node = FRoot.FirstChild;
		// All top-level nodes are detached from the root at once, then each subtree is freed.
		FRoot.FirstChild = null;
		FRoot.LastChild = null;
		FRoot.ChildCount = 0;
		while (node != null)
		{
			var next = node.NextSibling;
			node.Parent = null;
			node.PrevSibling = null;
			node.NextSibling = null;
			FreeNodes(node);
			node = next;
		}
		// Reset outright, although FreeNodes already decremented the count per node.
		FTotalCount = 0;
		FFocusedNode = null;
		FHotNode = null;
		FAnchorNode = null;
		FDropTargetNode = null;
		FScrollPending = null;
		FFilteredOut.Clear();
		// The filter only needs re-evaluation if a filter text is set.
		FFilterDirty = FFilter != "";
		if (FVScroll.Visible) FVScroll.Value = 0;
		InvalidateStructure();
		if (focusLost) DoFocusChange(null);
	}

	/// <summary>Meldet einen Knoten und seine Unterknoten per OnFreeNode ab.</summary>
	private void FreeNodes(TreeGridNode node)
	{
		// Children are freed first, so OnFreeNode sees every child before its parent.
		for (var child = node.FirstChild; child != null; child = child.NextSibling)
			FreeNodes(child);
		// Kept from going below 0.
		FTotalCount = Math.Max(0, FTotalCount - 1);
		FFilteredOut.Remove(node);
		OnFreeNode?.Invoke(this, node);
	}

	private void LinkLast(TreeGridNode owner, TreeGridNode node)
	{
		// Keeps the invariant that children of the root have Parent = null.
		node.Parent = owner == FRoot ? null : owner;
		node.PrevSibling = owner.LastChild;
		node.NextSibling = null;
		if (owner.LastChild != null) owner.LastChild.NextSibling = node;
		else owner.FirstChild = node;
		owner.LastChild = node;
		// Index is the position among siblings; LinkBefore doesn't set it, and CollectRows
		// renumbers all siblings on the next rebuild.
		node.Index = owner.ChildCount;
		owner.ChildCount++;
	}

	private void LinkFirst(TreeGridNode owner, TreeGridNode node)
	{
		if (owner.FirstChild == null) LinkLast(owner, node);
		else LinkBefore(owner.FirstChild, node);
	}

	private void LinkBefore(TreeGridNode sibling, TreeGridNode node)
	{
		// The owner comes from the sibling, so the node joins the sibling's parent.
		TreeGridNode owner = sibling.Parent ?? FRoot;
		node.Parent = sibling.Parent;
		node.NextSibling = sibling;
		node.PrevSibling = sibling.PrevSibling;
		if (sibling.PrevSibling != null) sibling.PrevSibling.NextSibling = node;
		else owner.FirstChild = node;
		sibling.PrevSibling = node;
		owner.ChildCount++;
	}

	private void Unlink(TreeGridNode node)
	{
		TreeGridNode owner = node.Parent ?? FRoot;
		// If there is no neighbor, the owner's FirstChild or LastChild is moved past the node
		// instead.
		if (node.PrevSibling != null) node.PrevSibling.NextSibling = node.NextSibling;
		else if (owner.FirstChild == node) owner.FirstChild = node.NextSibling;
		if (node.NextSibling != null) node.NextSibling.PrevSibling = node.PrevSibling;
		else if (owner.LastChild == node) owner.LastChild = node.PrevSibling;
		// Floored at 0.
		owner.ChildCount = Math.Max(0, owner.ChildCount - 1);
		node.Parent = null;
		node.PrevSibling = null;
		node.NextSibling = null;
	}
	#endregion

	#region Zustaende
	public bool GetExpanded(TreeGridNode? node) => node != null && node.Has(TreeGridNodeStates.nsExpanded);

	public void SetExpanded(TreeGridNode? node, bool value)
	{
		if (node == null || node.Has(TreeGridNodeStates.nsExpanded) == value) return;
		if (value) node.Include(TreeGridNodeStates.nsExpanded);
		else node.Exclude(TreeGridNodeStates.nsExpanded);
		InvalidateStructure();
	}

	/// <summary>Klappt node und alle Unterknoten auf (null: den ganzen Baum).</summary>
	public void FullExpand(TreeGridNode? node = null)
	{
		SetExpandedDeep(node ?? FRoot, true);
		InvalidateStructure();
	}

	/// <summary>Klappt node und alle Unterknoten zu (null: den ganzen Baum).</summary>
	public void FullCollapse(TreeGridNode? node = null)
	{
		SetExpandedDeep(node ?? FRoot, false);
		InvalidateStructure();
	}

	private void SetExpandedDeep(TreeGridNode node, bool value)
	{
		// Only nodes that have children change state; the root's flag is never changed.
		if (node != FRoot && node.ChildCount > 0)
		{
			if (value) node.Include(TreeGridNodeStates.nsExpanded);
			else node.Exclude(TreeGridNodeStates.nsExpanded);
		}
		for (var child = node.FirstChild; child != null; child = child.NextSibling)
			SetExpandedDeep(child, value);
	}

	/// <summary>Zeigt oder verbirgt einen Knoten mit seinen Unterknoten.</summary>
	public void SetIsVisible(TreeGridNode? node, bool value)
	{
		// Returns early when the node is already in the requested state.
		if (node == null || node.Has(TreeGridNodeStates.nsHidden) == !value) return;
		if (value) node.Exclude(TreeGridNodeStates.nsHidden);
		else node.Include(TreeGridNodeStates.nsHidden);
		InvalidateStructure();
	}

	public void SetVisible(bool value) => Visible = value;

	/// <summary>Ob der Knoten ein Haekchenfeld hat (bei toCheckBox).</summary>
	public void SetCheckBox(TreeGridNode? node, bool value)
	{
		if (node == null) return;
		// The flag is inverted: with toCheckBox every node has a box unless nsNoCheckBox is set.
		if (value) node.Exclude(TreeGridNodeStates.nsNoCheckBox);
		else node.Include(TreeGridNodeStates.nsNoCheckBox);
		InvalidateNode(node);
	}

	public void ClearChecked()
	{
		// Clears every node without raising OnChecked.
		for (var node = GetFirst(); node != null; node = GetNext(node))
			node.Exclude(TreeGridNodeStates.nsChecked);
		Invalidate();
	}

	public void SetSelected(TreeGridNode? node, bool value)
	{
		if (node == null || node == FRoot) return;
		// With single selection, SelectOnly also deselects all other nodes, and that counts as a
		// change too.
		bool changed = node.Has(TreeGridNodeStates.nsSelected) != value;
		if (value && !MultiSelect) changed |= SelectOnly(node);
		else if (value) node.Include(TreeGridNodeStates.nsSelected);
		else node.Exclude(TreeGridNodeStates.nsSelected);
		// OnChange is only raised when something actually changed.
		if (!changed) return;
		Invalidate();
		OnChange?.Invoke(this, node);
	}

	public void ClearSelection()
	{
		bool changed = false;
		for (var node = GetFirst(); node != null; node = GetNext(node))
			if (node.Has(TreeGridNodeStates.nsSelected))
			{
				node.Exclude(TreeGridNodeStates.nsSelected);
				changed = true;
			}
		if (!changed) return;
		Invalidate();
		// Reported with the focused node, which may be null.
		OnChange?.Invoke(this, FFocusedNode);
	}

	/// <summary>Waehlt nur node aus; liefert, ob sich etwas geaendert hat.</summary>
	private bool SelectOnly(TreeGridNode node)
	{
		bool changed = false;
		// Walks the whole tree, including nodes under collapsed parents.
		for (var other = GetFirst(); other != null; other = GetNext(other))
			if (other != node && other.Has(TreeGridNodeStates.nsSelected))
			{
				other.Exclude(TreeGridNodeStates.nsSelected);
				changed = true;
			}
		if (!node.Has(TreeGridNodeStates.nsSelected))
		{
			node.Include(TreeGridNodeStates.nsSelected);
			changed = true;
		}
		return changed;
	}

	private void KeepSingleSelection()
	{
		if (FFocusedNode != null && FFocusedNode.Has(TreeGridNodeStates.nsSelected)) SelectOnly(FFocusedNode);
	}

	private void DoFocusChange(TreeGridNode? node)
	{
		// Passes null when focus is cleared; the null-forgiving operator only silences the
		// compiler.
		OnFocusChanged?.Invoke(this, node!, FFocusedColumn);
		OnChange?.Invoke(this, node!);
	}

	private void ToggleCheck(TreeGridNode node)
	{
		if (node.Has(TreeGridNodeStates.nsChecked)) node.Exclude(TreeGridNodeStates.nsChecked);
		else node.Include(TreeGridNodeStates.nsChecked);
		// Only the node's own row is repainted before OnChecked is raised.
		InvalidateNode(node);
		OnChecked?.Invoke(this, node);
	}

	private bool ShowsCheckBox(TreeGridNode node) =>
		(FOptions & TreeGridOptions.toCheckBox) != 0 && !node.Has(TreeGridNodeStates.nsNoCheckBox);
	#endregion

	#region Aktualisierung
	public void BeginUpdate() => FUpdateCount++;

	public void EndUpdate()
	{
		// An EndUpdate at depth 0 is ignored; only the outermost call continues.
		if (FUpdateCount == 0 || --FUpdateCount > 0) return;
		// Nodes added during the update were appended unsorted, so all levels are sorted here.
		if (SortActive) SortChildren(FRoot);
		if (FFilter != "") FFilterDirty = true;
		FRowsDirty = true;
		UpdateScrollBars();
		// A scroll request made during the update is carried out now that rows and scroll bars are
		// current.
		if (FScrollPending != null)
		{
			var node = FScrollPending;
			FScrollPending = null;
			ScrollIntoView(node);
		}
		Invalidate();
		OnUpdated?.Invoke(this);
	}

	/// <summary>Zeichnet die Zeile eines Knotens neu.</summary>
	public void InvalidateNode(TreeGridNode? node)
	{
		if (node == null) return;
		// While rows are dirty, row positions are unknown, so the whole control is repainted
		// instead of rebuilding rows to find one rectangle.
		if (FRowsDirty)
		{
			Invalidate();
			return;
		}
		Rectangle rect = RowRect(node);
		if (!rect.IsEmpty) Invalidate(rect);
	}

	/// <summary>Die Zeilenliste ist neu aufzubauen; Bildlaufleisten folgen gesammelt.</summary>
	private void InvalidateStructure()
	{
		FRowsDirty = true;
		Invalidate();
		// Scroll-bar layout is skipped during an update (EndUpdate does it), before the handle
		// exists (OnHandleCreated does it) and after disposal.
		if (FUpdateCount > 0 || FLayoutPending || !IsHandleCreated || IsDisposed) return;
		FLayoutPending = true;
		// Posting the layout coalesces many structural changes in one message-loop turn into a
		// single UpdateScrollBars.
		BeginInvoke(new Action(() =>
		{
			FLayoutPending = false;
			if (!IsDisposed) UpdateScrollBars();
		}));
	}

	/// <summary>Baut die Liste der angezeigten Zeilen auf.</summary>
	private void EnsureRows()
	{
		if (!FRowsDirty) return;
		// The flag is cleared first.
		FRowsDirty = false;
		// The filter is applied first because CollectRows decides visibility through FFilteredOut.
		if (FFilterDirty) ApplyFilter();
		FRows.Clear();
		FRowTops.Clear();
		FContentHeight = 0;
		FHasRootChildren = false;
		// Top-level nodes are always considered shown by their parent, whatever the root's own
		// flags.
		CollectRows(FRoot.FirstChild, true, DefaultRowHeight);
	}

	private void CollectRows(TreeGridNode? first, bool shown, int defaultHeight)
	{
		int index = 0;
		for (var node = first; node != null; node = node.NextSibling)
		{
			// Every sibling is renumbered, displayed or not.
			node.Index = index++;
			// A node is displayed only if all ancestors are displayed and expanded and the node
			// itself is neither hidden nor filtered out.
			bool visible = shown && IsShown(node);
			if (visible)
			{
				node.Row = FRows.Count;
				FRows.Add(node);
				FRowTops.Add(FContentHeight);
				// NodeHeight > 0 overrides the default. Example: default 21 and heights 21, 40, 21
				// give tops 0, 21, 61 and a content height of 82.
				FContentHeight += node.NodeHeight > 0 ? node.NodeHeight : defaultHeight;
				if (node.Parent == null && HasShownChildren(node)) FHasRootChildren = true;
			}
			else node.Row = -1;
			// Children of collapsed or hidden nodes are still visited so their Row becomes -1 and
			// their Index is renumbered.
			if (node.FirstChild != null)
				CollectRows(node.FirstChild, visible && node.Has(TreeGridNodeStates.nsExpanded), defaultHeight);
		}
	}

	private bool IsShown(TreeGridNode node) => !node.Has(TreeGridNodeStates.nsHidden) && !FFilteredOut.Contains(node);

	private bool HasShownChildren(TreeGridNode node)
	{
		for (var child = node.FirstChild; child != null; child = child.NextSibling)
			if (IsShown(child)) return true;
		return false;
	}

	private int CountShown(TreeGridNode? first)
	{
		int count = 0;
		for (var node = first; node != null; node = node.NextSibling)
			if (IsShown(node)) count += 1 + CountShown(node.FirstChild);
		return count;
	}

	/// <summary>
	/// Also checks that the row still holds this node, so a stale Row from an older list never
	/// matches.
	/// </summary>
	private bool IsDisplayed(TreeGridNode node) => node.Row >= 0 && node.Row < FRows.Count && FRows[node.Row] == node;

	/// <summary>
	/// Row height is the gap to the next top; the last row uses the content height.
	/// </summary>
	private int RowHeight(int row) => (row + 1 < FRowTops.Count ? FRowTops[row + 1] : FContentHeight) - FRowTops[row];

	/// <summary>
	/// Binary search for the last row whose top is ≤ y, then a check that y is inside that row.
	/// Example with tops 0, 21, 61 and height 82: y = 50 gives row 1, y = 82 gives -1, and a
	/// negative y gives -1.
	/// </summary>
	private int RowAtContentY(int y)
	{
		int low = 0, high = FRows.Count - 1, found = -1;
		while (low <= high)
		{
			int mid = (low + high) / 2;
			if (FRowTops[mid] <= y)
			{
				found = mid;
				low = mid + 1;
			}
			else high = mid - 1;
		}
		return found >= 0 && y < FRowTops[found] + RowHeight(found) ? found : -1;
	}

	/// <summary>Die Zeile eines Knotens in Client-Koordinaten (leer, wenn er nicht angezeigt wird).</summary>
	private Rectangle RowRect(TreeGridNode node)
	{
		EnsureRows();
		if (!IsDisplayed(node)) return Rectangle.Empty;
		Rectangle data = DataRect;
		// The row spans the full client width; its top is converted from content to client
		// coordinates.
		return new Rectangle(0, data.Top + FRowTops[node.Row] - TopOffset, ClientSize.Width, RowHeight(node.Row));
	}

	private void UpdateScrollBars()
	{
		// Skipped during an update, during its own run and after disposal.
		if (FUpdateCount > 0 || FScrollUpdating || IsDisposed) return;
		FScrollUpdating = true;
		try
		{
			EnsureRows();
			int header = HeaderVisibleHeight();
			int width = ClientSize.Width, height = ClientSize.Height - header;
			int vsw = SystemInformation.VerticalScrollBarWidth, hsh = SystemInformation.HorizontalScrollBarHeight;
			// Each bar takes space from the other. Example: height 300 with content 290 needs no
			// vertical bar until a horizontal bar is needed; then 300 - 17 < 290 brings in the
			// vertical bar, and the horizontal check is repeated with the narrower width.
			bool vertical = FContentHeight > height;
			bool horizontal = TotalColumnsWidth(width - (vertical ? vsw : 0)) > width - (vertical ? vsw : 0);
			if (horizontal && !vertical)
			{
				vertical = FContentHeight > height - hsh;
				if (vertical) horizontal = TotalColumnsWidth(width - vsw) > width - vsw;
			}
			int pageWidth = Math.Max(1, width - (vertical ? vsw : 0));
			int pageHeight = Math.Max(1, height - (horizontal ? hsh : 0));
			SetScrollBar(FVScroll, vertical, FContentHeight, pageHeight, DefaultRowHeight);
			SetScrollBar(FHScroll, horizontal, TotalColumnsWidth(pageWidth), pageWidth, 20);
			// The vertical bar runs from the top of the client area, beside the header, down to
			// the horizontal bar.
			if (vertical) FVScroll.SetBounds(width - vsw, 0, vsw, Math.Max(0, ClientSize.Height - (horizontal ? hsh : 0)));
			if (horizontal) FHScroll.SetBounds(0, ClientSize.Height - hsh, pageWidth, hsh);
			// An open editor is moved to its cell's new position.
			if (FEditor != null && FEditNode != null) FEditor.Bounds = EditorRect(FEditNode, FEditColumn);
		}
		finally
		{
			FScrollUpdating = false;
		}
		Invalidate();
	}

	/// <summary>
	/// A hidden bar is reset to 0. For a visible bar, Maximum = content - 1 with LargeChange = page
	/// means the largest value reachable by the user is content - page, which the direct assignment
	/// also respects. Example: content 1000 and page 300 allow values up to 700.
	/// </summary>
	private static void SetScrollBar(ScrollBar bar, bool visible, int content, int page, int small)
	{
		if (!visible)
		{
			bar.Value = 0;
			bar.Visible = false;
			return;
		}
		bar.Minimum = 0;
		bar.Maximum = Math.Max(0, content - 1);
		bar.LargeChange = Math.Max(1, page);
		bar.SmallChange = Math.Max(1, small);
		bar.Value = Math.Max(0, Math.Min(bar.Value, content - page));
		bar.Visible = true;
	}

	private void ScrollChanged(object? sender, EventArgs e)
	{
		// User scrolling commits an open edit; value changes made inside UpdateScrollBars don't.
		if (FEditor != null && !FScrollUpdating) EndEditNode();
		Invalidate();
	}

	private void ScrollBy(int delta)
	{
		if (!FVScroll.Visible) return;
		// Clamped to the same upper limit as SetScrollBar: content height minus the page.
		int max = Math.Max(0, FContentHeight - FVScroll.LargeChange);
		FVScroll.Value = Math.Max(0, Math.Min(max, FVScroll.Value + delta));
	}

	/// <summary>Rollt so, dass die Zeile des Knotens ganz zu sehen ist.</summary>
	private void ScrollIntoView(TreeGridNode node)
	{
		// During an update, only the latest requested node is remembered, for EndUpdate.
		if (FUpdateCount > 0)
		{
			FScrollPending = node;
			return;
		}
		// Layout comes first so row tops and the page height are current.
		UpdateScrollBars();
		if (!IsDisplayed(node) || !FVScroll.Visible) return;
		int top = FRowTops[node.Row], height = RowHeight(node.Row), page = DataRect.Height;
		int value = FVScroll.Value;
		// A row above the view is aligned to the top and one below it to the bottom. Example: top
		// 400, height 21, page 300 and value 0 give 121.
		if (top < value) value = top;
		else if (top + height > value + page) value = top + height - page;
		FVScroll.Value = Math.Max(0, Math.Min(value, Math.Max(0, FContentHeight - FVScroll.LargeChange)));
	}
	#endregion

	#region Werte und Texte
	private object? GetCellValue(TreeGridNode node, int column)
	{
		object? value = null;
		// Starts from null, so without a handler every value is null.
		OnGetValue?.Invoke(this, column, node.Data, ref value);
		return value;
	}

	/// <summary>Der angezeigte Text einer Zelle: der formatierte Wert, danach OnGetText
	/// (im Inspektor nur fuer die Wertspalten).</summary>
	private string GetCellText(TreeGridNode node, int column)
	{
		string text = FormatValue(GetCellValue(node, column), ColumnFormat(column));
		// In the inspector the name column (0) shows the formatted value without OnGetText.
		if (OnGetText != null && (!IsInspector || column > 0))
			OnGetText(this, node, column, ref text);
		return text ?? "";
	}

	private static string FormatValue(object? value, DX_DisplayFormat format)
	{
		// Null and DBNull show as empty text.
		if (value == null || value is DBNull) return "";
		CultureInfo culture = CultureInfo.CurrentCulture;
		switch (format)
		{
			case DX_DisplayFormat.dfBool:
			case DX_DisplayFormat.dfCheck:
				// Boolean cells become "1" or "0"; painted cells draw checkboxes instead, so this
				// text is only seen in filtering and copying.
				return ToBool(value) ? "1" : "0";
			case DX_DisplayFormat.dfInteger:
				// Non-integral numbers are rounded by Convert.ToInt64; non-numbers fall back to
				// plain conversion.
				return IsNumber(value) ? Convert.ToInt64(value, culture).ToString("0", culture) : Convert.ToString(value, culture) ?? "";
			case DX_DisplayFormat.dfFloat:
				// Up to three decimals with group separators; for example 1234.5 gives "1,234.5"
				// in English cultures.
				return IsNumber(value) ? Convert.ToDouble(value, culture).ToString("#,##0.###", culture) : Convert.ToString(value, culture) ?? "";
			case DX_DisplayFormat.dfFloat2:
				return IsNumber(value) ? Convert.ToDouble(value, culture).ToString("N2", culture) : Convert.ToString(value, culture) ?? "";
			case DX_DisplayFormat.dfFloat4:
				return IsNumber(value) ? Convert.ToDouble(value, culture).ToString("N4", culture) : Convert.ToString(value, culture) ?? "";
			case DX_DisplayFormat.dfDate:
				if (value is DateTime date)
					return date == DateTime.MinValue ? "" : date.TimeOfDay == TimeSpan.Zero ? date.ToString("d", culture) : date.ToString("g", culture);
				break;
			case DX_DisplayFormat.dfMonth:
				if (value is DateTime month)
					return month == DateTime.MinValue ? "" : month.ToString("MMMM yyyy", culture);
				break;
		}
		// Other formats, and values of the wrong type, use the culture's plain string form.
		return Convert.ToString(value, culture) ?? "";
	}

	/// <summary>Der Text, mit dem der Editor einer Zelle beginnt.</summary>
	private static string EditText(object? value, DX_DisplayFormat format)
	{
		// Null and DBNull open an empty editor.
		if (value == null || value is DBNull) return "";
		CultureInfo culture = CultureInfo.CurrentCulture;
		switch (format)
		{
			case DX_DisplayFormat.dfDate:
				if (value is DateTime date)
					return date == DateTime.MinValue ? "" : date.TimeOfDay == TimeSpan.Zero ? date.ToString("d", culture) : date.ToString("g", culture);
				break;
			case DX_DisplayFormat.dfMonth:
				if (value is DateTime month)
					return month == DateTime.MinValue ? "" : month.ToString("MM/yyyy", culture);
				break;
			case DX_DisplayFormat.dfFloat:
			case DX_DisplayFormat.dfFloat2:
			case DX_DisplayFormat.dfFloat4:
				// "G15" omits group separators and keeps up to 15 significant digits, so 1234.5
				// edits as "1234.5".
				if (IsNumber(value)) return Convert.ToDouble(value, culture).ToString("G15", culture);
				break;
		}
		return Convert.ToString(value, culture) ?? "";
	}

	/// <summary>Wandelt den Editortext in den Wert fuer OnSetValue; false, wenn er nicht passt.</summary>
	private static bool ParseValue(string text, DX_DisplayFormat format, out object? value)
	{
		CultureInfo culture = CultureInfo.CurrentCulture;
		string raw = text;
		// Parsing works on the trimmed text; raw is kept untrimmed for text formats.
		text = text.Trim();
		value = null;
		switch (format)
		{
			case DX_DisplayFormat.dfInteger:
			case DX_DisplayFormat.dfRating:
			case DX_DisplayFormat.dfStatusWGS:
			case DX_DisplayFormat.dfStatusRYGS:
			case DX_DisplayFormat.dfStatusWYGS:
			case DX_DisplayFormat.dfStatusRYWG:
				// An empty entry is valid and yields null, which clears the value.
				if (text == "") return true;
				if (!long.TryParse(text, NumberStyles.Integer | NumberStyles.AllowThousands, culture, out long number)) return false;
				// Fits in an int: boxed as int; otherwise as long. Example: "3,000,000,000"
				// becomes a long.
				value = number >= int.MinValue && number <= int.MaxValue ? (object)(int)number : number;
				return true;
			case DX_DisplayFormat.dfFloat:
			case DX_DisplayFormat.dfFloat2:
			case DX_DisplayFormat.dfFloat4:
				if (text == "") return true;
				// The invariant culture is tried only when the current culture rejects the text.
				if (!double.TryParse(text, NumberStyles.Float | NumberStyles.AllowThousands, culture, out double real) &&
					!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out real)) return false;
				value = real;
				return true;
			case DX_DisplayFormat.dfDate:
				if (text == "") return true;
				if (!DateTime.TryParse(text, culture, DateTimeStyles.AllowWhiteSpaces, out DateTime date)) return false;
				value = date;
				return true;
			case DX_DisplayFormat.dfMonth:
				if (text == "") return true;
				if (!DateTime.TryParseExact(text, new[] { "MM/yyyy", "M/yyyy", "MM.yyyy", "M.yyyy", "MM/yy", "M/yy" }, culture,
						DateTimeStyles.AllowWhiteSpaces, out DateTime month) &&
					!DateTime.TryParse(text, culture, DateTimeStyles.AllowWhiteSpaces, out month)) return false;
				// Normalized to the first day of the month.
				value = new DateTime(month.Year, month.Month, 1);
				return true;
			case DX_DisplayFormat.dfBool:
			case DX_DisplayFormat.dfCheck:
				// Anything except empty, "0" or "false" (any case) is true; this never fails.
				value = text != "" && text != "0" && !text.Equals(bool.FalseString, StringComparison.OrdinalIgnoreCase);
				return true;
		}
		// Text and any other formats return the untrimmed text.
		value = raw;
		return true;
	}

	/// <summary>
	/// Only numeric primitives and decimal; bool and char don't count.
	/// </summary>
	private static bool IsNumber(object value) => value is byte or sbyte or short or ushort or int or uint or long or ulong or
		float or double or decimal;

	private static bool ToBool(object? value)
	{
		switch (value)
		{
			case null:
			case DBNull:
				return false;
			case bool b:
				return b;
			case string s:
				return s != "" && s != "0" && !s.Equals(bool.FalseString, StringComparison.OrdinalIgnoreCase);
		}
		// Non-zero numbers are true; other types such as DateTime are false.
		return IsNumber(value) && Convert.ToDouble(value, CultureInfo.InvariantCulture) != 0;
	}
	#endregion

	#region Sortierung und Filter
	/// <summary>
	/// Sorting needs a column inside the column range and a value source.
	/// </summary>
	private bool SortActive => FSortColumn >= 0 && FSortColumn < ColumnCount && OnGetValue != null;

	/// <summary>Sortiert alle Ebenen nach SortColumn.</summary>
	private void SortTree()
	{
		if (FUpdateCount > 0 || !SortActive) return;
		SortChildren(FRoot);
		InvalidateStructure();
	}

	private void SortChildren(TreeGridNode owner)
	{
		// Values are fetched once per node before sorting, so comparisons never call OnGetValue.
		if (owner.ChildCount > 1)
		{
			var nodes = new List<TreeGridNode>(owner.ChildCount);
			for (var child = owner.FirstChild; child != null; child = child.NextSibling) nodes.Add(child);
			var values = new object?[nodes.Count];
			var order = new int[nodes.Count];
			for (int i = 0; i < nodes.Count; i++)
			{
				values[i] = GetCellValue(nodes[i], FSortColumn);
				order[i] = i;
			}
			Array.Sort(order, (a, b) =>
			{
				int result = CompareSorted(values[a], values[b]);
				// The original position breaks ties, which makes the sort stable.
				return result != 0 ? result : a.CompareTo(b);
			});
			owner.FirstChild = null;
			owner.LastChild = null;
			owner.ChildCount = 0;
			// Relinking in sorted order through LinkLast also renumbers Index.
			foreach (int i in order) LinkLast(owner, nodes[i]);
		}
		// Every level is sorted, including under collapsed nodes.
		for (var child = owner.FirstChild; child != null; child = child.NextSibling)
			if (child.FirstChild != null) SortChildren(child);
	}

	private int CompareSorted(object? a, object? b)
	{
		int result = CompareValues(a, b);
		// Descending simply negates the comparison.
		return FSortDirection == TreeSortDirection.sdDescending ? -result : result;
	}

	private static int CompareValues(object? a, object? b)
	{
		bool noA = a == null || a is DBNull, noB = b == null || b is DBNull;
		// Null and DBNull sort before any value when ascending and compare equal to each other.
		if (noA || noB) return noA == noB ? 0 : noA ? -1 : 1;
		// Numbers of different types are compared as doubles.
		if (IsNumber(a!) && IsNumber(b!))
			return Convert.ToDouble(a, CultureInfo.InvariantCulture).CompareTo(Convert.ToDouble(b, CultureInfo.InvariantCulture));
		// Strings compare by the current culture, ignoring case.
		if (a is string sa && b is string sb)
			return string.Compare(sa, sb, CultureInfo.CurrentCulture, CompareOptions.IgnoreCase);
		// Values of the same comparable type, such as DateTime or bool, use their own ordering;
		// anything else is compared as text.
		if (a!.GetType() == b!.GetType() && a is IComparable comparable)
			return comparable.CompareTo(b);
		return string.Compare(Convert.ToString(a, CultureInfo.CurrentCulture), Convert.ToString(b, CultureInfo.CurrentCulture),
			CultureInfo.CurrentCulture, CompareOptions.IgnoreCase);
	}

	/// <summary>Merkt die Knoten, die weder selbst noch mit einem Unterknoten zum Filter passen.</summary>
	private void ApplyFilter()
	{
		FFilterDirty = false;
		FFilteredOut.Clear();
		// With no filter text the set stays empty and every node counts as matching.
		if (FFilter != "") FilterNodes(FRoot.FirstChild);
	}

	private bool FilterNodes(TreeGridNode? first)
	{
		bool any = false;
		for (var node = first; node != null; node = node.NextSibling)
		{
			// Children are checked first, so a parent stays visible whenever any descendant
			// matches and each match keeps its ancestor path.
			bool childMatch = FilterNodes(node.FirstChild);
			bool match = childMatch || NodeMatches(node);
			if (!match) FFilteredOut.Add(node);
			any |= match;
		}
		// Reports whether any node in this sibling chain matched.
		return any;
	}

	private bool NodeMatches(TreeGridNode node)
	{
		for (int column = 0; column < ColumnCount; column++)
		{
			// Hidden columns are skipped.
			if (FColumns.Count > 0 && !FColumns[column].Visible) continue;
			// Checkbox, rating and status columns are skipped; their text doesn't take part in
			// matching.
			if (ColumnFormat(column) is DX_DisplayFormat.dfBool or DX_DisplayFormat.dfCheck or DX_DisplayFormat.dfRating or
				DX_DisplayFormat.dfStatusWGS or DX_DisplayFormat.dfStatusRYGS or DX_DisplayFormat.dfStatusWYGS or
				DX_DisplayFormat.dfStatusRYWG) continue;
			// Case-insensitive substring match on the displayed text, including OnGetText changes.
			if (GetCellText(node, column).IndexOf(FFilter, StringComparison.CurrentCultureIgnoreCase) >= 0) return true;
		}
		return false;
	}
	#endregion

	#region Zwischenablage
	/// <summary>Kopiert die Zeilen (nur die ausgewaehlten oder alle angezeigten) mit Kopfzeile als Tab-Text.</summary>
	public void CopyToClipboard(bool selectedOnly = true)
	{
		EnsureRows();
		var columns = new List<int>();
		// Only visible columns are copied, or the implicit column when none are defined.
		for (int i = 0; i < ColumnCount; i++)
			if (FColumns.Count == 0 || FColumns[i].Visible) columns.Add(i);
		var text = new StringBuilder();
		// The header line is written only when real columns exist.
		if (FColumns.Count > 0)
		{
			for (int i = 0; i < columns.Count; i++)
			{
				if (i > 0) text.Append('\t');
				text.Append(CleanText(FColumns[columns[i]].Text));
			}
			text.AppendLine();
		}
		// When nothing is selected, only the focused node is copied.
		bool anySelected = false;
		if (selectedOnly)
			for (var node = GetFirst(); node != null && !anySelected; node = GetNext(node))
				anySelected = node.Has(TreeGridNodeStates.nsSelected);
		int lines = 0;
		for (var node = GetFirst(); node != null; node = GetNext(node))
		{
			// Rows under collapsed parents are copied too, as long as neither they nor their
			// ancestors are hidden or filtered out.
			if (!IsShownWithParents(node)) continue;
			if (selectedOnly && (anySelected ? !node.Has(TreeGridNodeStates.nsSelected) : node != FFocusedNode)) continue;
			for (int i = 0; i < columns.Count; i++)
			{
				if (i > 0) text.Append('\t');
				text.Append(CleanText(GetCellText(node, columns[i])));
			}
			text.AppendLine();
			lines++;
		}
		// The clipboard is left unchanged when no row qualifies.
		if (lines > 0) Clipboard.SetText(text.ToString());
	}

	/// <summary>
	/// Tabs and line breaks inside cells would break the column and row structure, so they become
	/// spaces.
	/// </summary>
	private static string CleanText(string text) => text.Replace('\t', ' ').Replace('\r', ' ').Replace('\n', ' ');

	private bool IsShownWithParents(TreeGridNode node)
	{
		for (TreeGridNode? n = node; n != null; n = n.Parent)
			if (!IsShown(n)) return false;
		return true;
	}
	#endregion

	#region Bearbeitung
	/// <summary>Oeffnet den Editor fuer eine Zelle (Textfeld oder Auswahlliste).</summary>
	public bool EditNode(TreeGridNode node, int column)
	{
		// Fails for the root, a locked grid or a disabled node.
		if (node == null || node == FRoot || FLocked || node.Has(TreeGridNodeStates.nsDisabled)) return false;
		if (column < 0 || column >= ColumnCount) return false;
		if (FColumns.Count > 0 && !FColumns[column].Editable) return false;
		// In the inspector column 0 holds the names and is never edited.
		if (IsInspector && column < 1) return false;
		// An edit already open is committed first.
		EndEditNode();
		FFocusedColumn = column;
		if (FFocusedNode != node) FocusedNode = node;
		// A focus-change handler can move focus elsewhere; then no editor opens.
		if (FFocusedNode != node) return false;

		DX_DisplayFormat format = ColumnFormat(column);
		bool useList = (ColumnOptions(column) & AcControlOptions.coCombo) != 0;
		// The host may switch the format or choose a list for this particular cell.
		OnInspectNode?.Invoke(this, column, ref format, ref useList);
		object? value = GetCellValue(node, column);

		// Outside the inspector a boolean cell is toggled in place, without an editor: the negated
		// value goes to OnSetValue and OnEdited follows.
		if (!useList && !IsInspector && (format == DX_DisplayFormat.dfBool || format == DX_DisplayFormat.dfCheck))
		{
			OnSetValue?.Invoke(this, column, node.Data, !ToBool(value));
			InvalidateNode(node);
			OnEdited?.Invoke(this, node, column);
			return true;
		}

		ScrollIntoView(node);
		Rectangle rect = EditorRect(node, column);
		// A hidden column or a row that isn't displayed gives no editor.
		if (rect.IsEmpty) return false;

		Control editor;
		if (useList)
		{
			// The list starts in name=value mode; one item without '=' switches it back to the
			// default kind.
			var combo = new TreeGridCombo { Font = Font, ItemKind = ItemKind.ikNameValue };
			OnGetComboItems?.Invoke(this, node.Data!, combo);
			foreach (object item in combo.Items)
				if ((Convert.ToString(item, CultureInfo.CurrentCulture) ?? "").IndexOf('=') < 0)
				{
					combo.ItemKind = ItemKind.ikDefault;
					break;
				}
			// When the current value matches no item, it is shown as free text.
			if (combo.ItemIndex < 0) combo.ComboText = Convert.ToString(value, CultureInfo.CurrentCulture) ?? "";
			FEditStart = ComboValue(combo);
			// Picking an item commits the edit right away.
			combo.SelectionChangeCommitted += (_, _) => { if (FEditor == combo) EndEdit(true); };
			combo.KeyDown += EditorKeyDown;
			editor = combo;
		}
		else
		{
			var edit = new TreeGridEdit { Font = Font, BorderStyle = BorderStyle.FixedSingle, AutoSize = false,
				Text = EditText(value, format) };
			edit.TextAlign = ColumnAlignment(column);
			FEditStart = edit.Text;
			edit.KeyDown += EditorKeyDown;
			editor = edit;
		}
		// The editor fields are set before the control is added and focused, so Leave and key
		// handlers already see the current editor.
		FEditor = editor;
		FEditNode = node;
		FEditColumn = column;
		FEditFormat = format;
		editor.Bounds = rect;
		editor.Leave += EditorLeave;
		Controls.Add(editor);
		editor.BringToFront();
		editor.Focus();
		// Text editors select their content; a list is dropped down after a post, and only if it
		// is still the current editor.
		if (editor is TreeGridEdit textEdit) textEdit.SelectAll();
		else if (IsHandleCreated)
			BeginInvoke(new Action(() =>
			{
				if (FEditor == editor && editor is AcComboBox list && !list.IsDisposed) list.DropDown();
			}));
		return true;
	}

	/// <summary>Beendet die Bearbeitung und uebernimmt den Wert (OnSetValue, dann OnEdited).</summary>
	public void EndEditNode() => EndEdit(true);

	/// <summary>Beendet die Bearbeitung ohne Uebernahme.</summary>
	public void CancelEditNode() => RemoveEditor(true);

	public bool IsEditing() => FEditor != null;

	private void EndEdit(bool focusGrid)
	{
		// Ignored with no editor open or while an EndEdit is already running.
		if (FEditor == null || FEditNode == null || FEditEnding) return;
		FEditEnding = true;
		try
		{
			TreeGridNode node = FEditNode;
			int column = FEditColumn;
			string text;
			object? value;
			bool valid;
			// List values are passed on as strings without parsing.
			if (FEditor is AcComboBox combo)
			{
				text = ComboValue(combo);
				value = text;
				valid = true;
			}
			else
			{
				text = FEditor.Text;
				valid = ParseValue(text, FEditFormat, out value);
			}
			// The editor is removed before any callback, so handlers see IsEditing() as false.
			RemoveEditor(focusGrid);
			// Text that doesn't parse is discarded; the editor is already gone by then.
			if (!valid) return;
			// OnSetValue only fires if the text changed, while OnEdited always fires for valid
			// text.
			if (text != FEditStart) OnSetValue?.Invoke(this, column, node.Data, value);
			InvalidateNode(node);
			OnEdited?.Invoke(this, node, column);
		}
		finally
		{
			FEditEnding = false;
		}
	}

	private static string ComboValue(AcComboBox combo) => combo.ItemIndex >= 0 ? combo.ComboText : combo.Text;

	private void RemoveEditor(bool focusGrid)
	{
		// The fields are cleared first so a reentrant Leave or EndEdit finds no editor.
		Control? editor = FEditor;
		FEditor = null;
		FEditNode = null;
		if (editor == null) return;
		// Focus returns to the grid if the editor had it, and always for a list editor.
		if (focusGrid && (editor.ContainsFocus || editor is AcComboBox) && CanFocus) Focus();
		if (editor is AcComboBox combo && combo.DroppedDown) combo.CloseUp(false);
		editor.Leave -= EditorLeave;
		Controls.Remove(editor);
		// This can run inside the editor's own KeyDown or SelectionChangeCommitted handler, so
		// disposal is posted to run after that handler returns.
		if (IsHandleCreated && !IsDisposed) BeginInvoke(new Action(editor.Dispose));
		else editor.Dispose();
		Invalidate();
	}

	private void EditorLeave(object? sender, EventArgs e)
	{
		var editor = sender as Control;
		if (editor == null || !IsHandleCreated) return;
		// Checked after a post, once focus has settled: if focus went back into the editor or the
		// list is open, editing continues; otherwise it is committed without pulling focus back.
		BeginInvoke(new Action(() =>
		{
			if (FEditor != editor || editor.ContainsFocus) return;
			if (editor is AcComboBox combo && combo.DroppedDown) return;
			EndEdit(false);
		}));
	}

	private void EditorKeyDown(object? sender, KeyEventArgs e)
	{
		// While a list is dropped down, keys belong to the list.
		if (sender is AcComboBox combo && combo.DroppedDown) return;
		switch (e.KeyCode)
		{
			case Keys.Enter:
				e.Handled = true;
				e.SuppressKeyPress = true;
				EndEdit(true);
				break;
			case Keys.Escape:
				e.Handled = true;
				e.SuppressKeyPress = true;
				CancelEditNode();
				break;
			// In a text editor Up and Down commit the edit and move focus one row; a list keeps
			// these keys for itself.
			case Keys.Up:
			case Keys.Down:
				if (sender is AcComboBox) break;
				e.Handled = true;
				e.SuppressKeyPress = true;
				EndEdit(true);
				MoveFocusByKey(e.KeyCode, false, false);
				break;
		}
	}

	/// <summary>Der Platz des Editors: die Zelle ohne Einrueckung und Bilder.</summary>
	private Rectangle EditorRect(TreeGridNode node, int column)
	{
		Rectangle row = RowRect(node);
		int width = ColumnWidth(column);
		if (row.IsEmpty || width <= 0) return Rectangle.Empty;
		var cell = new Rectangle(ColumnLeft(column), row.Top, width, row.Height);
		int left = CellContentLeft(node, column, cell);
		// The editor starts 2 pixels left of the content, but never left of the cell.
		return Rectangle.FromLTRB(Math.Max(left - 2, cell.Left), cell.Top, cell.Right, cell.Bottom);
	}

	/// <summary>Textfeld als Zelleditor: Enter und Escape gehoeren dem Gitter, nicht dem Dialog.</summary>
	private sealed class TreeGridEdit : TextBox
	{
		/// <summary>
		/// Without this, Enter and Escape would go to the form's accept and cancel buttons instead
		/// of reaching KeyDown.
		/// </summary>
		protected override bool IsInputKey(Keys keyData) =>
			(keyData & Keys.KeyCode) is Keys.Enter or Keys.Escape || base.IsInputKey(keyData);
	}

	/// <summary>Auswahlliste als Zelleditor.</summary>
	private sealed class TreeGridCombo : AcComboBox
	{
		protected override bool IsInputKey(Keys keyData) =>
			(keyData & Keys.KeyCode) is Keys.Enter or Keys.Escape || base.IsInputKey(keyData);
	}
	#endregion

	#region Zeichnen
	protected override void OnPaint(PaintEventArgs e)
	{
		EnsureRows();
		Graphics g = e.Graphics;
		using (var back = new SolidBrush(BackColor)) g.FillRectangle(back, ClientRectangle);

		Rectangle data = DataRect;
		int available = AvailableWidth;
		// Rows are at least as wide as the data area so backgrounds and selection reach its right
		// edge.
		int rowWidth = Math.Max(TotalColumnsWidth(available), data.Width);
		GraphicsState state = g.Save();
		// Rows are clipped to the data area so they never draw over the header or scroll bars.
		g.IntersectClip(data);
		int top = TopOffset;
		// The first row is found by binary search; -1 (no row at that y) becomes 0.
		int first = Math.Max(0, RowAtContentY(top));
		for (int row = first; row < FRows.Count; row++)
		{
			int y = data.Top + FRowTops[row] - top;
			// Painting stops at the first row below the data area.
			if (y >= data.Bottom) break;
			PaintRow(g, FRows[row], new Rectangle(-LeftOffset, y, rowWidth, RowHeight(row)));
		}
		g.Restore(state);

		// The header is drawn after the rows, outside the rows' clip.
		if (HeaderVisibleHeight() > 0) PaintHeader(g);
		// The square where both bars meet is filled so it doesn't show stale pixels.
		if (FVScroll.Visible && FHScroll.Visible)
			using (var corner = new SolidBrush(AcStyle.StyleColor(SystemColors.Control)))
				g.FillRectangle(corner, FVScroll.Left, FHScroll.Top, FVScroll.Width, FHScroll.Height);
		base.OnPaint(e);
	}

	private void PaintRow(Graphics g, TreeGridNode node, Rectangle rowRect)
	{
		bool defaultDraw = true;
		// The host can take over a row's painting; the drop marker below is drawn either way.
		OnDrawRow?.Invoke(this, g, node, rowRect, ref defaultDraw);
		if (defaultDraw)
		{
			bool inspector = IsInspector;
			// With single selection the focused node is painted as selected even without the flag.
			bool selected = node.Has(TreeGridNodeStates.nsSelected) || (!MultiSelect && node == FFocusedNode);
			bool active = ContainsFocus;
			Color highlight = AcStyle.StyleColor(SystemColors.Highlight);
			// Without focus the selection is one third highlight, two thirds background. Example:
			// highlight (0, 120, 215) on white gives (170, 210, 241).
			Color selectBack = active ? highlight : Color.FromArgb((highlight.R + 2 * BackColor.R) / 3,
				(highlight.G + 2 * BackColor.G) / 3, (highlight.B + 2 * BackColor.B) / 3);
			// Odd rows get a light tint of the text color (alpha 12).
			if ((FOptions & TreeGridOptions.toOddRows) != 0 && node.Row % 2 == 1)
				using (var odd = new SolidBrush(Color.FromArgb(12, ForeColor))) g.FillRectangle(odd, rowRect);
			if ((FOptions & TreeGridOptions.toHotTrack) != 0 && node == FHotNode && !selected)
				using (var hot = new SolidBrush(Color.FromArgb(40, highlight))) g.FillRectangle(hot, rowRect);

			int tree = TreeColumn;
			int available = AvailableWidth;
			int left = rowRect.Left;
			for (int column = 0; column < ColumnCount; column++)
			{
				int width = EffectiveWidth(column, available);
				if (width <= 0) continue;
				var cell = new Rectangle(left, rowRect.Top, width, rowRect.Height);
				left += width;
				// Cells entirely outside the client area are skipped.
				if (cell.Right < 0 || cell.Left > ClientSize.Width) continue;
				if (inspector && column == 0 && !selected)
					using (var name = new SolidBrush(AcStyle.StyleColor(SystemColors.Control))) g.FillRectangle(name, cell);
				// The inspector highlights only the name column; otherwise all columns are
				// highlighted with toRowSelect, and only the tree column without it.
				bool cellSelected = selected && (!inspector || column == 0)
					&& (inspector || (FOptions & TreeGridOptions.toRowSelect) != 0 || column == tree);
				if (cellSelected)
				{
					// In the tree column without row select, the highlight starts at the content,
					// leaving indent and tree lines uncovered.
					int from = column == tree && (FOptions & TreeGridOptions.toRowSelect) == 0 && !inspector
						? CellContentLeft(node, column, cell) - 2 : cell.Left;
					using var brush = new SolidBrush(selectBack);
					g.FillRectangle(brush, Rectangle.FromLTRB(from, cell.Top, cell.Right, cell.Bottom));
				}
				GraphicsState state = g.Save();
				g.IntersectClip(cell);
				// Highlighted text colors are only used while the grid has focus.
				PaintCell(g, node, column, cell, cellSelected && active);
				g.Restore(state);
				OnAfterCellPaint?.Invoke(this, g, node, column, cell);
			}

			// Grid lines are always drawn in the inspector and the data-grid type.
			if ((FOptions & TreeGridOptions.toGridLines) != 0 || inspector || FGridType == AcGridType.gtDataGrid)
			{
				using var pen = new Pen(AcStyle.StyleColor(SystemColors.ControlLight));
				g.DrawLine(pen, rowRect.Left, rowRect.Bottom - 1, rowRect.Right, rowRect.Bottom - 1);
				int x = rowRect.Left;
				for (int column = 0; column < ColumnCount; column++)
				{
					int width = EffectiveWidth(column, available);
					if (width <= 0) continue;
					x += width;
					g.DrawLine(pen, x - 1, rowRect.Top, x - 1, rowRect.Bottom - 1);
				}
			}
			// A focus rectangle is shown with multi-select, or for a focused node that isn't
			// painted as selected.
			if (node == FFocusedNode && Focused && (MultiSelect || !selected))
				ControlPaint.DrawFocusRectangle(g, Rectangle.FromLTRB(0, rowRect.Top, DataRect.Width, rowRect.Bottom));
		}

		// The marker follows DropMode: a line above, a line below, or a box for dropping onto the
		// node.
		if (node == FDropTargetNode)
		{
			using var pen = new Pen(AcStyle.StyleColor(SystemColors.Highlight), 2);
			int right = DataRect.Width - 1;
			switch (FDropMode)
			{
				case TreeGridAttachMode.amBefore:
					g.DrawLine(pen, 0, rowRect.Top + 1, right, rowRect.Top + 1);
					break;
				case TreeGridAttachMode.amAfter:
					g.DrawLine(pen, 0, rowRect.Bottom - 1, right, rowRect.Bottom - 1);
					break;
				default:
					g.DrawRectangle(pen, 1, rowRect.Top + 1, right - 1, rowRect.Height - 2);
					break;
			}
		}
	}

	/// <summary>Linke Kante des Zellinhalts hinter Einrueckung, Haekchen und Bildern.</summary>
	private int CellContentLeft(TreeGridNode node, int column, Rectangle cell)
	{
		// Mirrors the x advances in PaintCell and has to stay in step with it. Example: RootIndent
		// 16 at level 2 with a checkbox and 16-pixel images gives 16 + 32 + 2 + 17 + 19 = 86 from
		// the cell's left edge.
		int x = cell.Left + 2;
		if (column == TreeColumn)
		{
			x = cell.Left + RootIndent + GetNodeLevel(node) * IndentWidth + 2;
			if (ShowsCheckBox(node)) x += CheckSize + 4;
			if (FStateImages != null && StateIndex(node, column) >= 0) x += FStateImages.ImageSize.Width + 2;
		}
		if (FImages != null && ImageIndex(node, column) >= 0) x += FImages.ImageSize.Width + 3;
		return x;
	}

	private int ImageIndex(TreeGridNode node, int column)
	{
		int index = -1;
		OnGetImageIndex?.Invoke(this, node, column, ref index);
		// An index past the list counts as none; negative indexes stay negative and are never
		// drawn.
		return FImages != null && index < FImages.Images.Count ? index : -1;
	}

	private int StateIndex(TreeGridNode node, int column)
	{
		int index = -1;
		OnGetStateIndex?.Invoke(this, node, column, ref index);
		return FStateImages != null && index < FStateImages.Images.Count ? index : -1;
	}

	private void PaintCell(Graphics g, TreeGridNode node, int column, Rectangle cell, bool highlighted)
	{
		// A disabled node or a disabled grid draws in gray.
		bool disabled = node.Has(TreeGridNodeStates.nsDisabled) || !Enabled;
		Color textColor = disabled ? AcStyle.StyleColor(SystemColors.GrayText)
			: highlighted ? AcStyle.StyleColor(SystemColors.HighlightText) : ForeColor;
		int x = cell.Left + 2;
		int midY = cell.Top + cell.Height / 2;
		// Only the tree column gets lines, buttons, checkboxes and state images.
		if (column == TreeColumn)
		{
			int level = GetNodeLevel(node);
			PaintTreeParts(g, node, level, cell);
			x = cell.Left + RootIndent + level * IndentWidth + 2;
			if (ShowsCheckBox(node))
			{
				var box = new Rectangle(x, midY - CheckSize / 2, CheckSize, CheckSize);
				ControlPaint.DrawCheckBox(g, box, (node.Has(TreeGridNodeStates.nsChecked) ? ButtonState.Checked : ButtonState.Normal) |
					ButtonState.Flat | (disabled ? ButtonState.Inactive : 0));
				x += CheckSize + 4;
			}
			if (FStateImages != null)
			{
				int state = StateIndex(node, column);
				if (state >= 0)
				{
					FStateImages.Draw(g, x, midY - FStateImages.ImageSize.Height / 2, state);
					x += FStateImages.ImageSize.Width + 2;
				}
			}
		}
		if (FImages != null)
		{
			int image = ImageIndex(node, column);
			if (image >= 0)
			{
				FImages.Draw(g, x, midY - FImages.ImageSize.Height / 2, image);
				x += FImages.ImageSize.Width + 3;
			}
		}
		// Leaves a 3-pixel margin on the right; nothing is drawn when no room remains.
		var textRect = Rectangle.FromLTRB(x, cell.Top, cell.Right - 3, cell.Bottom);
		if (textRect.Width <= 0) return;

		DX_DisplayFormat format = ColumnFormat(column);
		switch (format)
		{
			case DX_DisplayFormat.dfBool:
			case DX_DisplayFormat.dfCheck:
				{
					object? value = GetCellValue(node, column);
					// A null value draws no checkbox at all, rather than an unchecked one.
					if (value == null || value is DBNull) return;
					var box = new Rectangle(AlignedLeft(textRect, CheckSize, column), midY - CheckSize / 2, CheckSize, CheckSize);
					ControlPaint.DrawCheckBox(g, box, (ToBool(value) ? ButtonState.Checked : ButtonState.Normal) | ButtonState.Flat |
						(disabled ? ButtonState.Inactive : 0));
					return;
				}
			case DX_DisplayFormat.dfStatusWGS:
			case DX_DisplayFormat.dfStatusRYGS:
			case DX_DisplayFormat.dfStatusWYGS:
			case DX_DisplayFormat.dfStatusRYWG:
				PaintStatus(g, GetCellValue(node, column), format, textRect, column);
				return;
			case DX_DisplayFormat.dfRating:
				PaintRating(g, GetCellValue(node, column), textRect, column);
				return;
		}

		// The host may draw the text itself; empty text is never drawn.
		string text = GetCellText(node, column);
		bool defaultDraw = true;
		OnDrawText?.Invoke(this, g, node, column, text, textRect, ref defaultDraw);
		if (!defaultDraw || text == "") return;
		TextFormatFlags flags = TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine | TextFormatFlags.EndEllipsis |
			TextFormatFlags.NoPrefix;
		switch (ColumnAlignment(column))
		{
			case HorizontalAlignment.Right:
				flags |= TextFormatFlags.Right;
				break;
			case HorizontalAlignment.Center:
				flags |= TextFormatFlags.HorizontalCenter;
				break;
		}
		TextRenderer.DrawText(g, text, Font, textRect, textColor, flags);
	}

	private int AlignedLeft(Rectangle rect, int width, int column) => ColumnAlignment(column) switch
	{
		HorizontalAlignment.Right => rect.Right - width,
		HorizontalAlignment.Center => rect.Left + (rect.Width - width) / 2,
		_ => rect.Left,
	};

	/// <summary>Statuspunkt: der Wert waehlt die Farbe aus der Buchstabenfolge des Formats
	/// (W = weiss, G = gruen, S = silber, R = rot, Y = gelb).</summary>
	private void PaintStatus(Graphics g, object? value, DX_DisplayFormat format, Rectangle rect, int column)
	{
		// Only numbers and enums select a color. Example: dfStatusRYGS with value 2 picks 'G' and
		// draws a green dot; values outside the sequence draw nothing.
		if (value == null || value is DBNull || !(IsNumber(value) || value is Enum)) return;
		string colors = format switch
		{
			DX_DisplayFormat.dfStatusWGS => "WGS",
			DX_DisplayFormat.dfStatusRYGS => "RYGS",
			DX_DisplayFormat.dfStatusWYGS => "WYGS",
			_ => "RYWG",
		};
		int index = Convert.ToInt32(value, CultureInfo.InvariantCulture);
		if (index < 0 || index >= colors.Length) return;
		Color color = colors[index] switch
		{
			'W' => Color.White,
			'G' => Color.FromArgb(40, 170, 60),
			'S' => Color.Silver,
			'R' => Color.FromArgb(220, 40, 40),
			_ => Color.FromArgb(250, 200, 20),
		};
		// The dot is at most 10 pixels and shrinks with low rows.
		int size = Math.Min(10, rect.Height - 4);
		var dot = new Rectangle(AlignedLeft(rect, size, column), rect.Top + (rect.Height - size) / 2, size, size);
		SmoothingMode mode = g.SmoothingMode;
		g.SmoothingMode = SmoothingMode.AntiAlias;
		using (var brush = new SolidBrush(color)) g.FillEllipse(brush, dot);
		using (var pen = new Pen(Color.FromArgb(110, 110, 110))) g.DrawEllipse(pen, dot);
		g.SmoothingMode = mode;
	}

	/// <summary>Bewertung: fuenf Sterne, so viele gefuellt wie der Wert.</summary>
	private void PaintRating(Graphics g, object? value, Rectangle rect, int column)
	{
		if (value == null || value is DBNull) return;
		// Non-numeric values fill no star, and values above 5 fill all five.
		int rating = IsNumber(value) ? Convert.ToInt32(value, CultureInfo.InvariantCulture) : 0;
		int size = Math.Min(12, rect.Height - 4);
		int width = 5 * (size + 2);
		int x = AlignedLeft(rect, width, column);
		int y = rect.Top + (rect.Height - size) / 2;
		SmoothingMode mode = g.SmoothingMode;
		g.SmoothingMode = SmoothingMode.AntiAlias;
		using var fill = new SolidBrush(Color.FromArgb(240, 170, 0));
		using var pen = new Pen(Color.FromArgb(150, 150, 150));
		for (int i = 0; i < 5; i++)
		{
			PointF[] star = StarPoints(x + i * (size + 2) + size / 2f, y + size / 2f, size / 2f);
			if (i < rating) g.FillPolygon(fill, star);
			g.DrawPolygon(pen, star);
		}
		g.SmoothingMode = mode;
	}

	private static PointF[] StarPoints(float cx, float cy, float radius)
	{
		var points = new PointF[10];
		for (int i = 0; i < 10; i++)
		{
			// Ten points alternate between the outer radius and 45% of it, starting at the top
			// (-π/2) and 36° apart.
			double angle = -Math.PI / 2 + i * Math.PI / 5;
			float r = i % 2 == 0 ? radius : radius * 0.45f;
			points[i] = new PointF(cx + (float)(Math.Cos(angle) * r), cy + (float)(Math.Sin(angle) * r));
		}
		return points;
	}

	/// <summary>Baumlinien und Auf-/Zuklappknopf in der Einrueckung.</summary>
	private void PaintTreeParts(Graphics g, TreeGridNode node, int level, Rectangle cell)
	{
		int midY = cell.Top + cell.Height / 2;
		// The slot is this node's own indent column; for a top-level node without RootIndent it
		// lies 16 pixels left of the cell, so no lines or button are drawn for it.
		int slot = cell.Left + RootIndent + (level - 1) * IndentWidth;
		int center = slot + IndentWidth / 2;
		if ((FOptions & TreeGridOptions.toTreeLines) != 0)
		{
			using var pen = new Pen(AcStyle.StyleColor(SystemColors.ControlDark)) { DashStyle = DashStyle.Dot };
			int ancestorLevel = level - 1;
			// For each ancestor with a later shown sibling, a vertical line passes through this
			// row at that ancestor's slot.
			for (var ancestor = node.Parent; ancestor != null; ancestor = ancestor.Parent, ancestorLevel--)
			{
				int ancestorSlot = cell.Left + RootIndent + (ancestorLevel - 1) * IndentWidth;
				if (ancestorSlot >= cell.Left && NextShownSibling(ancestor) != null)
					g.DrawLine(pen, ancestorSlot + IndentWidth / 2, cell.Top, ancestorSlot + IndentWidth / 2, cell.Bottom);
			}
			if (slot >= cell.Left)
			{
				g.DrawLine(pen, center, midY, slot + IndentWidth - 1, midY);
				// The upper half is left out only for the first shown top-level node.
				if (node.Parent != null || PrevShownSibling(node) != null) g.DrawLine(pen, center, cell.Top, center, midY);
				if (NextShownSibling(node) != null) g.DrawLine(pen, center, midY, center, cell.Bottom);
			}
		}
		// The button only appears for nodes with shown children; the vertical stroke of the plus
		// is drawn only while collapsed.
		if ((FOptions & TreeGridOptions.toButtons) != 0 && slot >= cell.Left && HasShownChildren(node))
		{
			var box = new Rectangle(center - ButtonSize / 2, midY - ButtonSize / 2, ButtonSize - 1, ButtonSize - 1);
			using (var back = new SolidBrush(BackColor)) g.FillRectangle(back, box);
			using var pen = new Pen(AcStyle.StyleColor(SystemColors.ControlDark));
			g.DrawRectangle(pen, box);
			using var sign = new Pen(ForeColor);
			g.DrawLine(sign, box.Left + 2, midY, box.Right - 2, midY);
			if (!node.Has(TreeGridNodeStates.nsExpanded)) g.DrawLine(sign, center, box.Top + 2, center, box.Bottom - 2);
		}
	}

	private TreeGridNode? NextShownSibling(TreeGridNode node)
	{
		var next = node.NextSibling;
		while (next != null && !IsShown(next)) next = next.NextSibling;
		return next;
	}

	private TreeGridNode? PrevShownSibling(TreeGridNode node)
	{
		var prev = node.PrevSibling;
		while (prev != null && !IsShown(prev)) prev = prev.PrevSibling;
		return prev;
	}

	private void PaintHeader(Graphics g)
	{
		int height = HeaderVisibleHeight();
		int available = AvailableWidth;
		Color back = AcStyle.StyleColor(SystemColors.Control);
		using (var brush = new SolidBrush(back)) g.FillRectangle(brush, 0, 0, ClientSize.Width, height);
		using var pen = new Pen(AcStyle.StyleColor(SystemColors.ControlDark));
		Color textColor = AcStyle.StyleColor(SystemColors.ControlText);
		int left = -LeftOffset;
		// Only real columns get headers; HeaderVisibleHeight is 0 without them anyway.
		for (int column = 0; column < FColumns.Count; column++)
		{
			int width = EffectiveWidth(column, available);
			if (width <= 0) continue;
			var rect = new Rectangle(left, 0, width, height);
			left += width;
			g.DrawLine(pen, rect.Right - 1, rect.Top + 3, rect.Right - 1, rect.Bottom - 4);
			var textRect = Rectangle.FromLTRB(rect.Left + 4, rect.Top, rect.Right - 4, rect.Bottom);
			// The sort arrow points up when ascending, and its 12 pixels are taken from the
			// caption.
			if (column == FSortColumn && SortActive)
			{
				int ax = rect.Right - 12, ay = rect.Top + height / 2;
				PointF[] arrow = FSortDirection == TreeSortDirection.sdAscending
					? new[] { new PointF(ax - 4, ay + 2), new PointF(ax + 4, ay + 2), new PointF(ax, ay - 2) }
					: new[] { new PointF(ax - 4, ay - 2), new PointF(ax + 4, ay - 2), new PointF(ax, ay + 2) };
				using (var arrowBrush = new SolidBrush(AcStyle.StyleColor(SystemColors.ControlDark))) g.FillPolygon(arrowBrush, arrow);
				textRect.Width = Math.Max(0, textRect.Width - 12);
			}
			TextFormatFlags flags = TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine | TextFormatFlags.EndEllipsis |
				TextFormatFlags.NoPrefix;
			if (FColumns[column].Alignment == HorizontalAlignment.Right) flags |= TextFormatFlags.Right;
			else if (FColumns[column].Alignment == HorizontalAlignment.Center) flags |= TextFormatFlags.HorizontalCenter;
			TextRenderer.DrawText(g, FColumns[column].Text, Font, textRect, textColor, flags);
		}
		g.DrawLine(pen, 0, height - 1, ClientSize.Width, height - 1);
	}
	#endregion

	#region Maus
	private enum HitPart { None, Button, CheckBox, Cell }

	private HitPart HitPartAt(TreeGridNode node, int column, int x)
	{
		// Only the tree column has a button or checkbox.
		if (column != TreeColumn) return HitPart.Cell;
		int left = ColumnLeft(column);
		int level = GetNodeLevel(node);
		int slot = left + RootIndent + (level - 1) * IndentWidth;
		// The button zone is the whole indent slot, and it only exists for nodes with shown
		// children.
		if (slot >= left && x >= slot && x < slot + IndentWidth && HasShownChildren(node)) return HitPart.Button;
		int content = left + RootIndent + level * IndentWidth + 2;
		// The checkbox zone is 1 pixel wider on the left and 2 on the right than the box.
		if (ShowsCheckBox(node) && x >= content - 1 && x < content + CheckSize + 2) return HitPart.CheckBox;
		return HitPart.Cell;
	}

	/// <summary>Fokus und Auswahl nach einem Klick oder einer Taste des Benutzers.</summary>
	private void SelectByUser(TreeGridNode node, bool shift, bool ctrl)
	{
		// A locked grid only allows re-selecting the already focused node.
		if (FLocked && node != FFocusedNode) return;
		EnsureRows();
		bool selectionChanged = false;
		// Shift selects by row index between anchor and node, provided both are displayed; every
		// other node is deselected, and the anchor stays put.
		if (MultiSelect && shift && FAnchorNode != null && IsDisplayed(FAnchorNode) && IsDisplayed(node))
		{
			int from = Math.Min(FAnchorNode.Row, node.Row), to = Math.Max(FAnchorNode.Row, node.Row);
			for (var other = GetFirst(); other != null; other = GetNext(other))
			{
				bool inRange = IsDisplayed(other) && other.Row >= from && other.Row <= to;
				if (other.Has(TreeGridNodeStates.nsSelected) == inRange) continue;
				if (inRange) other.Include(TreeGridNodeStates.nsSelected);
				else other.Exclude(TreeGridNodeStates.nsSelected);
				selectionChanged = true;
			}
		}
		else if (MultiSelect && ctrl)
		{
			// Ctrl toggles just this node and moves the anchor to it.
			if (node.Has(TreeGridNodeStates.nsSelected)) node.Exclude(TreeGridNodeStates.nsSelected);
			else node.Include(TreeGridNodeStates.nsSelected);
			selectionChanged = true;
			FAnchorNode = node;
		}
		else
		{
			selectionChanged = SelectOnly(node);
			FAnchorNode = node;
		}
		bool focusChanged = node != FFocusedNode;
		if (focusChanged)
		{
			// Moving focus commits an open edit.
			if (FEditNode != null) EndEditNode();
			FFocusedNode = node;
		}
		ScrollIntoView(node);
		Invalidate();
		if (focusChanged) OnFocusChanged?.Invoke(this, node, FFocusedColumn);
		// OnChange fires for a focus change or a selection change; OnFocusChanged only for focus.
		if (focusChanged || selectionChanged) OnChange?.Invoke(this, node);
	}

	protected override void OnMouseDown(MouseEventArgs e)
	{
		// A click commits an open edit without pulling focus back to the editor.
		if (FEditor != null) EndEdit(false);
		if (CanFocus && !Focused) Focus();
		FDragPending = false;
		if (e.Y < HeaderVisibleHeight())
		{
			if (e.Button == MouseButtons.Left)
			{
				// A press on a column edge starts a resize with mouse capture; anywhere else in
				// the header it only remembers the column for sorting on release.
				int split = ColumnSplitAt(e.X);
				if (split >= 0)
				{
					FResizeColumn = split;
					FResizeStartX = e.X;
					FResizeStartWidth = ColumnWidth(split);
					Capture = true;
				}
				else FHeaderDownColumn = GetColumnAt(e.X);
			}
			base.OnMouseDown(e);
			return;
		}
		TreeGridNode? node = GetNodeAt(e.X, e.Y);
		if (node != null)
		{
			// Clicks right of the last column count as column 0.
			int column = Math.Max(0, GetColumnAt(e.X));
			HitPart part = HitPartAt(node, column, e.X);
			if (e.Button == MouseButtons.Left && part == HitPart.Button)
				SetExpanded(node, !node.Has(TreeGridNodeStates.nsExpanded));
			else if (e.Button == MouseButtons.Left && part == HitPart.CheckBox && !FLocked)
				ToggleCheck(node);
			else if (e.Button == MouseButtons.Left)
			{
				FFocusedColumn = column;
				Keys modifiers = ModifierKeys;
				SelectByUser(node, (modifiers & Keys.Shift) != 0, (modifiers & Keys.Control) != 0);
				// Checkbox-format cells toggle on the first click once the node is focused.
				if (!FLocked && !IsInspector && FFocusedNode == node && CellEditable(node, column) &&
					ColumnFormat(column) is DX_DisplayFormat.dfBool or DX_DisplayFormat.dfCheck)
					EditNode(node, column);
				// Dragging can only start from the focused node and never in a locked grid.
				FDragPending = !FLocked && node == FFocusedNode;
				FDragStart = e.Location;
			}
			else if (e.Button == MouseButtons.Right && !node.Has(TreeGridNodeStates.nsSelected))
			{
				FFocusedColumn = column;
				SelectByUser(node, false, false);
			}
		}
		base.OnMouseDown(e);
	}

	protected override void OnMouseMove(MouseEventArgs e)
	{
		if (FResizeColumn >= 0 && FResizeColumn < FColumns.Count)
		{
			TreeGridColumn column = FColumns[FResizeColumn];
			// Width = start width plus mouse offset, never below MinWidth. Example: 120 dragged 30
			// pixels left gives 90.
			column.Width = Math.Max(column.MinWidth, FResizeStartWidth + e.X - FResizeStartX);
			base.OnMouseMove(e);
			return;
		}
		int header = HeaderVisibleHeight();
		Cursor = e.Y < header && ColumnSplitAt(e.X) >= 0 ? Cursors.VSplit : Cursors.Default;
		TreeGridNode? hot = e.Y >= header ? GetNodeAt(e.X, e.Y) : null;
		if (hot != FHotNode)
		{
			TreeGridNode? old = FHotNode;
			FHotNode = hot;
			if ((FOptions & TreeGridOptions.toHotTrack) != 0)
			{
				InvalidateNode(old);
				InvalidateNode(hot);
			}
		}
		if (FDragPending && e.Button == MouseButtons.Left)
		{
			Size drag = SystemInformation.DragSize;
			// Dragging starts once the pointer moves past half the system drag size.
			if (Math.Abs(e.X - FDragStart.X) > drag.Width / 2 || Math.Abs(e.Y - FDragStart.Y) > drag.Height / 2)
			{
				FDragPending = false;
				StartDrag();
			}
		}
		base.OnMouseMove(e);
	}

	protected override void OnMouseUp(MouseEventArgs e)
	{
		FDragPending = false;
		if (FResizeColumn >= 0)
		{
			FResizeColumn = -1;
			Capture = false;
		}
		else if (FHeaderDownColumn >= 0)
		{
			// Sorting only happens if the button is released over the same header column.
			int column = e.Y < HeaderVisibleHeight() ? GetColumnAt(e.X) : -1;
			if (column == FHeaderDownColumn && e.Button == MouseButtons.Left && (FOptions & TreeGridOptions.toSorting) != 0)
			{
				// The same column flips the direction; a new column starts ascending, set through
				// the field so only one sort runs.
				if (FSortColumn == column)
					SortDirection = FSortDirection == TreeSortDirection.sdAscending ? TreeSortDirection.sdDescending : TreeSortDirection.sdAscending;
				else
				{
					FSortDirection = TreeSortDirection.sdAscending;
					SortColumn = column;
				}
			}
			FHeaderDownColumn = -1;
		}
		else if (e.Button == MouseButtons.Left && IsInspector && !IsEditing() && ModifierKeys == Keys.None &&
			FFocusedNode != null && GetNodeAt(e.X, e.Y) == FFocusedNode && GetColumnAt(e.X) >= 1)
			EditNode(FFocusedNode, GetColumnAt(e.X));
		base.OnMouseUp(e);
	}

	protected override void OnDoubleClick(EventArgs e)
	{
		Point point = PointToClient(MousePosition);
		TreeGridNode? node = point.Y >= HeaderVisibleHeight() ? GetNodeAt(point.X, point.Y) : null;
		if (node != null && !FLocked)
		{
			int column = Math.Max(0, GetColumnAt(point.X));
			HitPart part = HitPartAt(node, column, point.X);
			// Only double clicks on a cell's content count, not on the button or checkbox.
			if (part == HitPart.Cell)
			{
				bool toggles = ColumnFormat(column) is DX_DisplayFormat.dfBool or DX_DisplayFormat.dfCheck;
				// Inspector value cells and editable non-checkbox cells open an editor; otherwise
				// a node with shown children is expanded or collapsed.
				if (IsInspector && column >= 1 && !IsEditing()) EditNode(node, column);
				else if (!IsInspector && !toggles && CellEditable(node, column)) EditNode(node, column);
				else if (HasShownChildren(node)) SetExpanded(node, !node.Has(TreeGridNodeStates.nsExpanded));
			}
		}
		base.OnDoubleClick(e);
	}

	protected override void OnMouseWheel(MouseEventArgs e)
	{
		if (FEditor != null) EndEditNode();
		// Three rows per 120-unit notch; turning the wheel down scrolls down. Example: delta -120
		// with 21-pixel rows scrolls by 63.
		ScrollBy(-e.Delta * 3 * DefaultRowHeight / 120);
		base.OnMouseWheel(e);
	}

	protected override void OnMouseLeave(EventArgs e)
	{
		if (FHotNode != null)
		{
			TreeGridNode old = FHotNode;
			FHotNode = null;
			if ((FOptions & TreeGridOptions.toHotTrack) != 0) InvalidateNode(old);
		}
		// The resize cursor is kept while a resize is still in progress.
		if (FResizeColumn < 0) Cursor = Cursors.Default;
		base.OnMouseLeave(e);
	}

	/// <summary>Ob der Benutzer eine Zelle bearbeiten darf (toEdit oder coEdit, nicht coReadOnly).</summary>
	private bool CellEditable(TreeGridNode node, int column)
	{
		// Needs real columns; the implicit column is never editable.
		if (FLocked || node.Has(TreeGridNodeStates.nsDisabled) || FColumns.Count == 0) return false;
		if (column < 0 || column >= FColumns.Count || !FColumns[column].Editable) return false;
		// Editable when the grid has toEdit or the column has coEdit.
		return (FOptions & TreeGridOptions.toEdit) != 0 || (ColumnOptions(column) & AcControlOptions.coEdit) != 0;
	}
	#endregion

	#region Tastatur
	protected override bool IsInputKey(Keys keyData)
	{
		// Claiming these keys keeps the form from using them to move focus to other controls.
		switch (keyData & Keys.KeyCode)
		{
			case Keys.Up:
			case Keys.Down:
			case Keys.Left:
			case Keys.Right:
			case Keys.Home:
			case Keys.End:
			case Keys.PageUp:
			case Keys.PageDown:
				return true;
		}
		return base.IsInputKey(keyData);
	}

	protected override void OnKeyDown(KeyEventArgs e)
	{
		// Base runs first, so a KeyDown handler that sets Handled overrides the built-in keys.
		base.OnKeyDown(e);
		if (e.Handled) return;
		TreeGridNode? node = FFocusedNode;
		switch (e.KeyCode)
		{
			case Keys.Up:
			case Keys.Down:
			case Keys.Home:
			case Keys.End:
			case Keys.PageUp:
			case Keys.PageDown:
				MoveFocusByKey(e.KeyCode, e.Shift, e.Control);
				e.Handled = true;
				break;
			case Keys.Left:
				if (node == null) break;
				// Left collapses an expanded node, otherwise moves to its parent.
				if (node.Has(TreeGridNodeStates.nsExpanded) && HasShownChildren(node)) SetExpanded(node, false);
				else if (node.Parent != null) SelectByUser(node.Parent, false, false);
				e.Handled = true;
				break;
			case Keys.Right:
				if (node == null || !HasShownChildren(node)) break;
				// Right expands a collapsed node, otherwise moves to its first shown child.
				if (!node.Has(TreeGridNodeStates.nsExpanded)) SetExpanded(node, true);
				else
				{
					var child = node.FirstChild;
					while (child != null && !IsShown(child)) child = child.NextSibling;
					if (child != null) SelectByUser(child, false, false);
				}
				e.Handled = true;
				break;
			case Keys.Add:
				if (node != null) SetExpanded(node, true);
				e.Handled = node != null;
				break;
			case Keys.Subtract:
				if (node != null) SetExpanded(node, false);
				e.Handled = node != null;
				break;
			case Keys.Multiply:
				if (node != null) FullExpand(node);
				e.Handled = node != null;
				break;
			case Keys.Space:
				if (node != null && ShowsCheckBox(node) && !FLocked)
				{
					ToggleCheck(node);
					e.Handled = true;
				}
				else if (node != null && MultiSelect && e.Control)
				{
					SelectByUser(node, false, true);
					e.Handled = true;
				}
				break;
			case Keys.F2:
				if (node != null)
				{
					// The inspector edits at least column 1; otherwise, when the focused column
					// isn't editable, the first editable one is used, and none means no edit.
					int column = IsInspector ? Math.Max(1, FFocusedColumn) : FFocusedColumn;
					if (!IsInspector && !CellEditable(node, column))
						for (column = 0; column < FColumns.Count && !CellEditable(node, column); column++) { }
					if (column < ColumnCount) EditNode(node, column);
					e.Handled = true;
				}
				break;
			case Keys.C:
				if (e.Control && !e.Alt)
				{
					CopyToClipboard(true);
					e.Handled = true;
				}
				break;
			case Keys.A:
				if (e.Control && !e.Alt && MultiSelect)
				{
					EnsureRows();
					// Ctrl+A selects only displayed rows, not nodes under collapsed parents.
					foreach (TreeGridNode row in FRows) row.Include(TreeGridNodeStates.nsSelected);
					Invalidate();
					OnChange?.Invoke(this, FFocusedNode!);
					e.Handled = true;
				}
				break;
		}
	}

	private void MoveFocusByKey(Keys key, bool shift, bool ctrl)
	{
		EnsureRows();
		if (FRows.Count == 0) return;
		int row = FFocusedNode != null && IsDisplayed(FFocusedNode) ? FFocusedNode.Row : -1;
		// A page is the number of rows that fit, minus one. Example: 300 / 21 = 14 rows gives a
		// page of 13.
		int page = Math.Max(1, DataRect.Height / Math.Max(1, DefaultRowHeight) - 1);
		// With no focused displayed row, Up, Down and Home go to row 0 and PageDown to row page.
		int target = key switch
		{
			Keys.Up => row < 0 ? 0 : row - 1,
			Keys.Down => row + 1,
			Keys.Home => 0,
			Keys.End => FRows.Count - 1,
			Keys.PageUp => row - page,
			Keys.PageDown => row < 0 ? page : row + page,
			_ => row,
		};
		// The target is clamped to the existing rows.
		target = Math.Max(0, Math.Min(FRows.Count - 1, target));
		// With Shift, landing on the same row still re-applies the range.
		if (target == row && !shift) return;
		SelectByUser(FRows[target], shift, false);
	}

	protected override void OnGotFocus(EventArgs e)
	{
		base.OnGotFocus(e);
		Invalidate();
	}

	protected override void OnLostFocus(EventArgs e)
	{
		base.OnLostFocus(e);
		Invalidate();
	}
	#endregion

	#region Ziehen und Ablegen
	private void StartDrag()
	{
		IDataObject? data = null;
		// The host can supply its own data object; otherwise the grid carries itself under
		// DragFormat, and only when dropping is enabled.
		if (OnCreateDataObject != null) OnCreateDataObject(this, out data);
		else if ((FOptions & TreeGridOptions.toDragDrop) != 0 || AllowDrop) data = new DataObject(DragFormat, this);
		if (data == null) return;
		try
		{
			DoDragDrop(data, DragDropEffects.Copy | DragDropEffects.Move | DragDropEffects.Link);
		}
		finally
		{
			// DoDragDrop returns only when the drag ends, so the marker is cleared whatever the
			// outcome.
			SetDropTarget(null, TreeGridAttachMode.amLastChild);
		}
	}

	/// <summary>
	/// Compares object identity, so a drag from another grid counts as foreign.
	/// </summary>
	private bool IsOwnDrag(IDataObject? data) => data != null && data.GetDataPresent(DragFormat) && data.GetData(DragFormat) == this;

	/// <summary>
	/// Only names are read here, to decide acceptance; virtual file contents aren't fetched until
	/// the drop.
	/// </summary>
	private static List<string> DroppedNames(IDataObject? data)
	{
		if (ShellDataObject.HasFileDrop(data))
			return data!.GetData(DataFormats.FileDrop) is string[] files ? new List<string>(files) : new List<string>();
		return ShellDataObject.HasVirtualFiles(data) ? ShellDataObject.VirtualNames(data) : new List<string>();
	}

	protected override void OnDragEnter(DragEventArgs e)
	{
		// Acceptance of foreign data is decided once on enter, and only if OnDropFiles is set;
		// OnAcceptFiles can still refuse.
		FDropAccept = false;
		if (!IsOwnDrag(e.Data) && OnDropFiles != null)
		{
			List<string> files = DroppedNames(e.Data);
			bool accept = files.Count > 0;
			if (accept) OnAcceptFiles?.Invoke(this, files, ref accept);
			FDropAccept = accept;
		}
		UpdateDrop(e);
		base.OnDragEnter(e);
	}

	protected override void OnDragOver(DragEventArgs e)
	{
		UpdateDrop(e);
		base.OnDragOver(e);
	}

	/// <summary>Setzt Ziel und Position, die Vorgabewirkung, und fragt GridDragOver.</summary>
	private void UpdateDrop(DragEventArgs e)
	{
		Point point = PointToClient(new Point(e.X, e.Y));
		Rectangle data = DataRect;
		TreeGridNode? node = null;
		TreeGridAttachMode mode = TreeGridAttachMode.amLastChild;
		if (point.Y >= data.Top)
		{
			node = GetNodeAt(point.X, point.Y);
			if (node != null)
			{
				Rectangle row = RowRect(node);
				// The row is split in quarters: top quarter drops before, bottom quarter after,
				// the middle half onto the node. Example, row height 20: offsets 0–4 before, 5–14
				// onto, 15–19 after.
				int quarter = (point.Y - row.Top) * 4 / Math.Max(1, row.Height);
				mode = quarter <= 0 ? TreeGridAttachMode.amBefore : quarter >= 3 ? TreeGridAttachMode.amAfter : TreeGridAttachMode.amLastChild;
			}
			// Within 12 pixels of the data area's top or bottom edge the view scrolls one row.
			if (point.Y < data.Top + 12) ScrollBy(-DefaultRowHeight);
			else if (point.Y > data.Bottom - 12) ScrollBy(DefaultRowHeight);
		}
		SetDropTarget(node, mode);

		// Its own drag allows only Move, and only when the focused node goes onto another node
		// outside its own subtree. No node is moved here; base.OnDragDrop leaves that to the host.
		if (IsOwnDrag(e.Data))
			e.Effect = !FLocked && node != null && FFocusedNode != null && node != FFocusedNode && !HasAsParent(node, FFocusedNode)
				? DragDropEffects.Move & e.AllowedEffect : DragDropEffects.None;
		else
			e.Effect = FDropAccept ? DragDropEffects.Copy & e.AllowedEffect : DragDropEffects.None;
		// Called last, so the host sees the target and mode and can change Effect.
		GridDragOver?.Invoke(this, e);
	}

	private void SetDropTarget(TreeGridNode? node, TreeGridAttachMode mode)
	{
		// Only a change repaints, both the old and the new target rows.
		if (node == FDropTargetNode && mode == FDropMode) return;
		InvalidateNode(FDropTargetNode);
		FDropTargetNode = node;
		FDropMode = mode;
		InvalidateNode(node);
	}

	protected override void OnDragLeave(EventArgs e)
	{
		SetDropTarget(null, TreeGridAttachMode.amLastChild);
		base.OnDragLeave(e);
	}

	protected override void OnDragDrop(DragEventArgs e)
	{
		try
		{
			if (!IsOwnDrag(e.Data) && FDropAccept && OnDropFiles != null)
			{
				// Virtual files are copied to temp and deleted right after OnDropFiles returns, so
				// the handler must copy what it needs before returning.
				List<string> files = ShellDataObject.ReadFiles(e.Data);
				try
				{
					if (files.Count > 0) OnDropFiles(this, files);
				}
				finally
				{
					ShellDataObject.CleanUp(files);
				}
			}
			base.OnDragDrop(e);
		}
		finally
		{
			// Acceptance and marker are reset whether or not the drop was handled.
			FDropAccept = false;
			SetDropTarget(null, TreeGridAttachMode.amLastChild);
		}
	}
	#endregion

	#region Steuerelement
	protected override void OnHandleCreated(EventArgs e)
	{
		base.OnHandleCreated(e);
		// Assigning file handlers before the handle exists is enough to enable dropping.
		if (OnDropFiles != null || OnAcceptFiles != null || (FOptions & TreeGridOptions.toDragDrop) != 0) AllowDrop = true;
		FRowsDirty = true;
		UpdateScrollBars();
	}

	protected override void OnResize(EventArgs e)
	{
		base.OnResize(e);
		UpdateScrollBars();
	}

	protected override void OnFontChanged(EventArgs e)
	{
		base.OnFontChanged(e);
		// Row height depends on the font, so rows are rebuilt.
		FRowsDirty = true;
		UpdateScrollBars();
	}

	protected override void OnEnabledChanged(EventArgs e)
	{
		base.OnEnabledChanged(e);
		Invalidate();
	}
	#endregion
}
