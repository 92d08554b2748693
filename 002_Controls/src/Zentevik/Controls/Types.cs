/*
 * Shared enums, bit flags and delegate signatures for the controls. The display formats drive how
 * TreeGrid formats, parses, paints and filters cells, the node-state and option flags hold a
 * node's state and the grid's behavior, and the callbacks are how the grid asks its host for
 * values, texts, images and custom drawing. In every [Flags] enum here the named members other
 * than None are distinct powers of two, so they combine freely with bitwise OR.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Zentevik.Controls;

#region Types
public enum AcGridType { gtDataGrid, gtTreeGrid, gtInspector }
/// <summary>
/// Stored as long; TreeGrid.AddColumn reads coReadOnly, coFixed and coHidden, and the grid reads
/// coCombo and coEdit per column afterwards.
/// </summary>
[Flags] public enum AcControlOptions : long
{
    None = 0,
    coReadOnly = 1, coCheckBox = 2, coEdit = 4, coFixed = 8, coResize = 16, coCombo = 32, coRich = 64,
    coShowRoot = 128, coRowSelect = 256, coColFilter = 512, coMultiSelect = 1024, coHeader = 2048,
    coHotTrack = 4096, coInspect = 8192, coOddHightlight = 16384, coHidden = 32768, coFlat = 65536,
    coSorting = 131072, coVisible = 262144, coRowResize = 524288,
}
public enum AcUpDownOrientation { udVertical, udHorizontal }
[Flags] public enum TextSpaces { None = 0, tsLeft = 1, tsRight = 2 }
/// <summary>
/// TreeGrid's list editor starts with ikNameValue and falls back to ikDefault when any item lacks
/// '='.
/// </summary>
public enum ItemKind { ikDefault, ikNameValue }
public enum AcColorType { ctButton, ctText, ctWindow, ctHotButton, ctHotText, ctHotWindow, ctSelectedWindow, ctSelectedText }
public enum AcNavigateBtn { nbFirst, nbPrior, nbNext, nbLast, nbInsert, nbDelete, nbEdit, nbPost, nbCancel, nbRefresh }
public enum AcDataState { dsInactive, dsBrowse, dsEdit, dsInsert }
public enum DataGridIcon { diArrowUp = 0, diArrowDown = 1 }
/// <summary>
/// Has an sdNone member; TreeGrid sorts with the two-valued TreeSortDirection instead.
/// </summary>
public enum SortDirection { sdNone, sdAscending, sdDescending }
public enum GridFilterMode { gfmAccurate, gfmAny }
/// <summary>
/// In TreeGrid, dfBool and dfCheck draw checkboxes, dfRating draws five stars, and each dfStatus
/// format draws a dot whose color sequence is spelled by the letters in its name.
/// </summary>
public enum DX_DisplayFormat
{
    dfText = 0, dfBool = 1, dfInteger = 2, dfFloat = 3, dfFloat2 = 4, dfFloat4 = 5, dfDate = 6,
    dfMonth = 7, dfRating = 8, dfCheck = 9, dfStatusWGS = 10, dfStatusRYGS = 11, dfStatusWYGS = 12,
    dfStatusRYWG = 13,
}
public enum AcFrameState { fsClear, fsInactive, fsHot, fsSelected }
public enum AcFrameType { ftCell, ftBevel, ftButton, ftEdit }
public enum AcImageAlign { Left, Top, Right, Bottom, Center }
public enum AcShapeType { stArrowUp, stArrowDown, stRoot, stPlus }
[Flags]
public enum AcControlState
{
    None = 0, csPushed = 1, csHot = 2, csSelected = 4,
}

public delegate void DrawCellEvent(object Sender, System.Drawing.Graphics Canvas, int Col, int Row, object Data, System.Drawing.Rectangle Rect);
public delegate void DrawDataEvent(object Sender, System.Drawing.Graphics Canvas, int Col, int Row, object Data, System.Drawing.Rectangle Rect);
public delegate void DrawHeaderEvent(object Sender, System.Drawing.Graphics Canvas, int Col, DataGridColumn DataGridColumn, System.Drawing.Rectangle Rect);
/// <summary>
/// The value is passed by ref, so the handler fills it in.
/// </summary>
public delegate void GetValueEvent(object Sender, int Col, object? Data, ref object? Value);
#endregion

#region Core
/// <summary>Schreibt geaenderte Werte eines Datensatzes zurueck.</summary>
public interface IAcDataWriter
{
    void Update(string table, IReadOnlyList<string> columns, IReadOnlyList<object?> values, IReadOnlyList<string> keyFields, IReadOnlyList<object?> keyValues);
}
#endregion

#region Grid
/// <summary>Zustand eines Grid-Knotens</summary>
[Flags]
public enum TreeGridNodeStates
{
    None = 0,
    /// <summary>
    /// nsNoCheckBox works inverted: setting it removes a node's checkbox.
    /// </summary>
    nsSelected = 1, nsExpanded = 2, nsHidden = 4, nsDisabled = 8, nsChecked = 16, nsNoCheckBox = 32,
}

[Flags]
public enum TreeGridOptions
{
    None = 0,
    toHeader = 1, toButtons = 2, toTreeLines = 4, toShowRoot = 8, toGridLines = 16, toRowSelect = 32,
    toMultiSelect = 64, toCheckBox = 128, toEdit = 256, toHotTrack = 512, toOddRows = 1024,
    /// <summary>
    /// toInspect has the same effect as the gtInspector grid type; toDragDrop also turns on
    /// AllowDrop.
    /// </summary>
    toColFilter = 2048, toSorting = 4096, toInspect = 8192, toDragDrop = 16384,
}

public enum TreeGridDrawMode { dmStandard, dmCard }
public enum TreeSortDirection { sdAscending, sdDescending }

public delegate void TreeGridNodeEvent(TreeGrid Sender, TreeGridNode Node);
public delegate void TreeGridNotifyEvent(TreeGrid Sender);
public delegate void TreeGridSetValueEvent(TreeGrid Sender, int Column, object? NodeData, object? Value);
/// <summary>
/// TreeGrid always passes Value in as null.
/// </summary>
public delegate void TreeGridGetValueEvent(TreeGrid Sender, int Column, object? NodeData, ref object? Value);
/// <summary>
/// TreeGrid passes Accept in as true when files are present; setting it false refuses the drop.
/// </summary>
public delegate void TreeGridAcceptFilesEvent(TreeGrid Sender, List<string> Files, ref bool Accept);
public delegate void TreeGridDropFilesEvent(TreeGrid Sender, List<string> Files);
public delegate void TreeGridCellPaintEvent(TreeGrid Sender, Graphics Canvas, TreeGridNode Node, int Column, Rectangle CellRect);
public delegate void TreeGridCompareEvent(TreeGrid Sender, TreeGridNode Node1, TreeGridNode Node2, int Column, ref int Result);
public delegate void TreeGridCreateDataObjectEvent(TreeGrid Sender, out IDataObject DataObject);
/// <summary>
/// Setting DefaultDraw false skips the built-in row painting, but TreeGrid still draws the drop
/// marker.
/// </summary>
public delegate void TreeGridDrawRowEvent(TreeGrid Sender, Graphics Canvas, TreeGridNode Node, Rectangle RowRect, ref bool DefaultDraw);
public delegate void TreeGridDrawTextEvent(TreeGrid Sender, Graphics Canvas, TreeGridNode Node, int Column, string Text, Rectangle CellRect, ref bool DefaultDraw);
public delegate void TreeGridFocusEvent(TreeGrid Sender, TreeGridNode Node, int Column);
public delegate void TreeGridGetCardFormatEvent(TreeGrid Sender, TreeGridNode Node, int Column, ref Point Point, ref int Size, ref FontStyle Style, ref Color Color);
public delegate void TreeGridGetComboItemsEvent(TreeGrid Sender, object Data, AcComboBox ComboBox);
public delegate void TreeGridGetImageEvent(TreeGrid Sender, TreeGridNode Node, int Column, ref int ImageIndex);
public delegate void TreeGridGetTextEvent(TreeGrid Sender, TreeGridNode Node, int Column, ref string Text);
public delegate void TreeGridHeaderClickEvent(TreeGrid Sender, int Column, MouseButtons Button, Keys Shift);
/// <summary>
/// Lets the host change the format and choose a list editor before a cell editor opens.
/// </summary>
public delegate void TreeGridInspectNodeEvent(TreeGrid Sender, int Column, ref DX_DisplayFormat Format, ref bool UseList);
public delegate void TreeGridIterateProc(TreeGrid Sender, TreeGridNode Node, object Data, ref bool Abort);
#endregion
