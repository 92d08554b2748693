/*
 * Shows stored programs and program groups as a checkable tree, and lets callers add, delete or
 * hide nodes. Setting a connector clears the tree and rebuilds it from the programs table,
 * starting at rows whose parent_id is 0 and recursing into each row's children. Each node carries
 * a DalretecProgramData record, which the grid's value and image callbacks read to draw the single
 * column.
 */
using System;
using System.Data;
using System.Windows.Forms;
using System.Drawing;
using Zentevik.Connector;
using Zentevik.Controls;
using DalreTec.Base;

namespace DalreTec.Setup;
using static DalreTec.Base.Res;

/// <summary>
/// One row of the programs tree as held by a grid node; DataStatus is dsLoaded for records read by
/// LoadChilds and dsCreated for ones added through AddGroup or AddProgram, whose Id stays 0.
/// </summary>
public sealed class DalretecProgramData
{

	public DataStatus DataStatus = 0;
	public uint Id = 0;
	public uint ParentId = 0;
	public bool Active = false;
	public DalretecProgramDataType Type = DalretecProgramDataType.dtGroup;
	public uint CorporationId = 0;
	public string ProgramNo = "";
	public string ProgramName = "";
}

public class DalretecProgramFrame : BaseFrame
{

	internal ImageList ProgramImages;
	internal TreeGrid ProgramGrid;
	public event EventHandler? OnLoaded;
	public DalretecProgramFrame() : base()
	{
		BuildControls();

		// Activate checkbox column
		ProgramGrid.Options |= TreeGridOptions.toCheckBox;
		ProgramGrid.AddColumn(Term.Program, 320, DX_DisplayFormat.dfText, AcControlOptions.coReadOnly);
		ProgramGrid.OnGetValue += ProgramGridGetValue;
		ProgramGrid.OnGetImageIndex += ProgramGridGetImageIndex;

	}

	public DalretecProgramData? Selected => ProgramGrid.FocusedNode == null
		? null
		: ProgramGrid.GetNodeData(ProgramGrid.FocusedNode) as DalretecProgramData;

	public TreeGridNode AddGroup(string nr, string name, uint corporationId)
	{
		DalretecProgramData progData = new DalretecProgramData { DataStatus = DataStatus.dsCreated, ParentId = 0, ProgramNo = nr, ProgramName = name, CorporationId = corporationId, Type = DalretecProgramDataType.dtGroup, Active = true };
		return ProgramGrid.AddChild(ProgramGrid.FocusedNode!, progData);
	}

	public TreeGridNode AddProgram(string nr, string name, int corporationId)
	{
		// With nothing selected the new program becomes a root node; with a program selected it
		// becomes that program's sibling; with a group selected it goes inside that group.
		TreeGridNode? parent = Selected == null ? null : (Selected.Type == DalretecProgramDataType.dtProgram ? ProgramGrid.FocusedNode!.Parent : ProgramGrid.FocusedNode)!;
		DalretecProgramData progData = new DalretecProgramData { DataStatus = DataStatus.dsCreated, ParentId = parent == null ? 0 : ((DalretecProgramData)ProgramGrid.GetNodeData(parent)).Id, ProgramNo = nr, ProgramName = name, CorporationId = (uint)corporationId, Type = DalretecProgramDataType.dtProgram, Active = true };
		return ProgramGrid.AddChild(parent, progData);
	}

	public void DeleteSelected()
	{
		if (ProgramGrid.FocusedNode == null)
			return;

		ProgramGrid.DeleteNode(ProgramGrid.FocusedNode);
	}

	public void HideSelected() => ProgramGrid.SetIsVisible(ProgramGrid.FocusedNode, false);

	private void ProgramGridGetImageIndex(TreeGrid sender, TreeGridNode node, int column, ref int imageIndex)
	{
		if (column == 0)
		{
			DalretecProgramData? data = sender.GetNodeData(node) as DalretecProgramData;
			if (data != null)
			{
				// In column 0, programs get image 1 and groups or any other type get image 0;
				// other columns and nodes without program data fall through to -1, no image.
				imageIndex = data.Type == DalretecProgramDataType.dtProgram ? 1 : 0;
				return;
			}
		}
		imageIndex = -1;
	}

	/// <summary>
	/// Counts nodes whose checkbox is ticked (checkboxes are enabled in the constructor), whatever
	/// node has focus.
	/// </summary>
	public int SelectedCount => ProgramGrid.CheckedCount;

	protected override void SetConnector(Connector? connector)
	{
		base.SetConnector(connector);
		// Root id 0 loads the top-level rows, so every connector change also discards nodes added
		// since the last load.
		Load(0);
	}

	public void Load(uint rootId)
	{
		ProgramGrid.Clear();

		if (Connector == null)
			return;

		LoadChilds(null, rootId);
	}

	private void LoadChilds(TreeGridNode? parent, uint parentId)
	{
		// Rows come back ordered by type and then number, which fixes the order of siblings in the
		// tree.
		DataTable table = Connector!.OpenQuery("SELECT * FROM programs WHERE (parent_id = " + Connector.VarToSql(parentId) + ") ORDER BY type, no");

		ProgramGrid.BeginUpdate();
		try
		{
			foreach (DataRow rec in table.Rows)
			{
				// NULL parent_id, type and corporation_id become 0, NULL active becomes false, and
				// any non-zero active value counts as true.
				DalretecProgramData datx = new DalretecProgramData
				{
					DataStatus = DataStatus.dsLoaded,
					ParentId = Convert.ToUInt32(rec["parent_id"] is DBNull ? 0 : rec["parent_id"]),
					Id = Convert.ToUInt32(rec["id"]),
					Active = !(rec["active"] is DBNull) && Convert.ToInt32(rec["active"]) != 0,
					ProgramNo = Convert.ToString(rec["no"]) ?? "",
					ProgramName = Convert.ToString(rec["name"]) ?? "",
					Type = rec["type"] is DBNull ? 0 : (DalretecProgramDataType)Convert.ToInt32(rec["type"]),
					CorporationId = rec["corporation_id"] is DBNull ? 0 : Convert.ToUInt32(rec["corporation_id"]),
				};
				TreeGridNode innerParent = ProgramGrid.AddChild(parent, datx);
				// Depth-first: each node's subtree is queried and added before its next sibling.
				LoadChilds(innerParent, datx.Id);
			}
		}
		finally
		{
			ProgramGrid.EndUpdate();
		}

		// Raised at the end of every LoadChilds call, so one Load raises it once per loaded node
		// plus once for the top level.
		OnLoaded?.Invoke(this, EventArgs.Empty);
	}

	private static void ProgramGridGetValue(TreeGrid sender, int column, object? nodeData, ref object value)
	{
		if (nodeData is DalretecProgramData data && column == 0)
		{
			// Example: ProgramNo "12" and ProgramName "Press" give "12 - Press"; other columns
			// keep the grid's value.
			value = data.ProgramNo + " - " + data.ProgramName;
		}
	}

	private void BuildControls()
	{
		ProgramImages = ImageLists.Load("dalretec.setup.programframe.ProgramImages");
		ProgramGrid = new TreeGrid { Name = "ProgramGrid" };
		AutoScaleDimensions = new SizeF(96f, 96f);
		AutoScaleMode = AutoScaleMode.Dpi;
		SuspendLayout();
		ClientSize = new Size(299, 390);
		// 
		// ProgramGrid
		// 
		ProgramGrid.SetBounds(0, 0, 299, 390);
		ProgramGrid.Dock = DockStyle.Fill;
		ProgramGrid.Images = ProgramImages;
		ProgramGrid.TabIndex = 0;

		Controls.Add(ProgramGrid);
		ResumeLayout(false);
	}
}
