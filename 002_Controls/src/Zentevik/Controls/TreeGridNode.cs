/*
 * Data holders for a tree grid. TreeGridNode is a node linked to its parent, siblings and
 * children, with a row, a height, a flag set and a data object. TreeGridColumn keeps a column's
 * layout and display settings, and TreeGridColumns is the list that owns them. Changes that affect
 * layout call the grid's ColumnsChanged, and columns created by the list get their FGrid set to
 * its owner.
 */
namespace Zentevik.Controls;

using System;
using System.Windows.Forms;
using System.Drawing;
using System.Collections.Generic;

public class TreeGridNode
{
	public TreeGridNode Parent;
	public TreeGridNode PrevSibling;
	public TreeGridNode NextSibling;
	public TreeGridNode FirstChild;
	public TreeGridNode LastChild;
	public int Index;
	public int ChildCount;
	public int Row;
	public int NodeHeight;
	public TreeGridNodeStates States;
	public object Data;

	public TreeGridNode() { }

	public object GetData() => Data;
	/// <summary>
	/// States is a flag set: Has is true if any bit of the argument is set, Include ORs bits in and
	/// Exclude clears them.
	/// </summary>
	internal bool Has(TreeGridNodeStates s) => (States & s) != 0;
	internal void Include(TreeGridNodeStates s) => States |= s;
	internal void Exclude(TreeGridNodeStates s) => States &= ~s;
}

public class TreeGridColumn
{
	internal TreeGrid FGrid;
	internal int FWidth;
	private int FMinWidth;
	private int FMaxWidth;
	internal HorizontalAlignment FAlignment;
	internal DX_DisplayFormat FFormat;
	internal string FText = "";
	internal bool FEditable;
	internal bool FResizable;
	private bool FVisible;

	public TreeGridColumn()
	{
		FWidth = 100;
		FMinWidth = 10;
		FMaxWidth = 10000;
		FAlignment = HorizontalAlignment.Left;
		FFormat = DX_DisplayFormat.dfText;
		FEditable = true;
		FResizable = true;
		FVisible = true;
	}

	public void Assign(TreeGridColumn S)
	{
		FText = S.FText;
		FWidth = S.FWidth;
		FMinWidth = S.FMinWidth;
		FMaxWidth = S.FMaxWidth;
		FAlignment = S.FAlignment;
		FFormat = S.FFormat;
		FEditable = S.FEditable;
		FResizable = S.FResizable;
		FVisible = S.FVisible;
		Changed(true);
	}

	public string GetDisplayName() => FText != "" ? FText : GetType().Name;

	public TreeGrid Grid => FGrid;
	/// <summary>
	/// Position in the grid's Columns list, found by a linear search; -1 when the column has no
	/// grid.
	/// </summary>
	public int Index => FGrid?.Columns.IndexOf(this) ?? -1;

	private void Changed(bool AllItems) => FGrid?.ColumnsChanged();

	public Rectangle GetRect()
	{
		int l = Grid.ColumnLeft(Index);
		return Rectangle.FromLTRB(l, 0, l + Grid.ColumnWidth(Index), Grid.HeaderVisibleHeight());
	}

	public string Text
	{
		get => FText;
		set { if (FText != value) { FText = value; Changed(false); } }
	}

	public int Width
	{
		get => FWidth;
		set
		{
			// Clamped to MinWidth..MaxWidth; if MaxWidth is below MinWidth the upper bound becomes
			// MinWidth, so min 50, max 20 and value 80 give 50.
			value = Math.Clamp(value, FMinWidth, Math.Max(FMinWidth, FMaxWidth));
			if (FWidth != value) { FWidth = value; Changed(true); }
		}
	}

	public int MinWidth
	{
		get => FMinWidth;
		// Changing a limit does not reclamp the current width; it takes effect on the next Width
		// assignment.
		set => FMinWidth = value;
	}

	public int MaxWidth
	{
		get => FMaxWidth;
		set => FMaxWidth = value;
	}

	public HorizontalAlignment Alignment
	{
		get => FAlignment;
		set { if (FAlignment != value) { FAlignment = value; Changed(false); } }
	}

	public DX_DisplayFormat Format
	{
		get => FFormat;
		set { if (FFormat != value) { FFormat = value; Changed(false); } }
	}

	
	public bool Editable
	{
		get => FEditable;
		set => FEditable = value;
	}

	
	public bool Resizable
	{
		get => FResizable;
		set => FResizable = value;
	}

	public bool Visible
	{
		get => FVisible;
		set { if (FVisible != value) { FVisible = value; Changed(true); } }
	}
}

public class TreeGridColumns : List<TreeGridColumn>
{
	private readonly TreeGrid FOwner;

	public TreeGridColumns(TreeGrid AOwner) => FOwner = AOwner;

	public TreeGridColumn Add()
	{
		var column = new TreeGridColumn { FGrid = FOwner };
		base.Add(column);
		Update();
		return column;
	}

	public void Assign(TreeGridColumns Source)
	{
		Clear();
		foreach (var S in Source)
		{
			var column = new TreeGridColumn { FGrid = FOwner };
			base.Add(column);
			// Each copy is added before Assign runs, so its Changed call already reaches the grid;
			// Update then reports once more for the whole list.
			column.Assign(S);
		}
		Update();
	}

	private void Update() => FOwner.ColumnsChanged();
}
