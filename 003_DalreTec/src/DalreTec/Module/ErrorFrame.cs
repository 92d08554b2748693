/*
 * Shows a tree of error records from the errors table, loaded one level at a time and recursing
 * only into rows whose child count is above zero. The constructor hooks the grid's image, value
 * and draw events to this frame, so the grid shows ErrorData that this frame reads. Setting Filter
 * lowercases the text and stores a match count on every ErrorData, where folders add up their
 * children's counts. It then hides nodes whose count is zero and expands folders only while a
 * filter is set, and drawing marks the match in yellow. HideDisabled takes effect on the next
 * Load.
 */
using System.Data;
using System.Drawing;
using Zentevik.Connector;
using Zentevik.Controls;
using DalreTec.Base;
using static DalreTec.Base.Res;

namespace DalreTec.Module;

/// <summary>
/// One row of the errors table, kept as the data of one tree node.
/// </summary>
public sealed class ErrorData
{
	public uint Id;

	public uint ParentId;

	/// <summary>
	/// Load fills this from the same no column as No.
	/// </summary>
	public string OldNo = "";

	public string No = "";

	public string Name = "";

	public string NameInt = "";

	public ErrorNodeType NodeType;

	public bool Active;

	/// <summary>
	/// Match count set by SetFilter: 1 or 0 for a leaf, and for a folder the sum over all leaves
	/// below it.
	/// </summary>
	public int Counter;

	public ErrorData()
	{
	}

	/// <summary>
	/// Copies identity, type and text but not Active, and starts Counter at 0.
	/// </summary>
	public ErrorData(ErrorData data)
	{
		Id = data.Id;
		ParentId = data.ParentId;
		NodeType = data.NodeType;
		OldNo = data.OldNo;
		No = data.No;
		Name = data.Name;
		NameInt = data.NameInt;
		Counter = 0;
	}
}

public class ErrorFrame: BaseFrame
{
    internal ImageList ErrorImages;
    internal TreeGrid ErrorGrid;
    private bool _hideDisabled  = true;
    private string _filter = "";

    public ErrorFrame()
    {
        BuildControls();
		ErrorGrid.OnGetImageIndex += ErrorGridGetImageIndex;
		ErrorGrid.OnGetValue += ErrorGridGetValue;
		ErrorGrid.OnDrawText += ErrorGridDrawText;
    }

    public bool HideDisabled
    {
		get => _hideDisabled;
		set => _hideDisabled = value;
    }

    public ErrorData? Data
    {
	    get
	    {
		    // Null when no node has focus or the focused node holds no ErrorData.
		    if (ErrorGrid.FocusedNode != null)
		    {
			    return ErrorGrid.GetNodeData(ErrorGrid.FocusedNode) as ErrorData;
			}
			else
		    {
				return null;
			}
	    }
    }

    public string Filter
    {
		get => _filter;
		set => SetFilter(value);
    }

	/// <summary>
	/// Columns are cleared and added again each time a connector is set, so they never pile up, and
	/// the data is then reloaded from the new connector.
	/// </summary>
	protected override void SetConnector(Connector? connector)
	{
		ErrorGrid.Columns.Clear();
		ErrorGrid.AddColumn(Term.Error, 360);
        ErrorGrid.AddColumn(Term.Code, 120);
		base.SetConnector(connector);
        Load();
	}

	public void Load()
	{
        // Clearing first means a repeated Load does not add the same rows twice.
        ErrorGrid.Clear();
        LoadNodes(null);
	}

	private void LoadNodes(TreeGridNode? parentNode)
	{
        if (Connector == null) {
            return;
        }
		// The top level asks for parent_id 0, and deeper levels use the parent node's
		// ErrorData.Id.
		var parentId = parentNode == null ? 0 : ((ErrorData)ErrorGrid.GetNodeData(parentNode)!).Id;
        var filter1 = "";
        var filter2 = "";
        // Both the listed rows and the child count N drop inactive rows. A folder whose children
        // are all inactive therefore gets N = 0 and is not loaded deeper.
        if (HideDisabled) {
            filter1 = " AND (errors.active > 0) ";
            filter2 = " AND (errors2.active > 0)";
        }
		// N is the child count of each row, so a separate query per node is only made when
		// children exist. Folders and leaves are sorted by node_type, then by no.
		var table = Connector.OpenQuery(
			"SELECT errors.*, " +
			" ( SELECT COUNT(*) FROM errors AS errors2 WHERE (errors2.parent_id = errors.id)" + filter2 + ")" +
			" AS N FROM errors WHERE (errors.parent_id = " + Connector.VarToSql(parentId) + ") " + filter1 + 
			"ORDER BY errors.node_type, errors.no;"
		);
        ErrorGrid.BeginUpdate();
        try
        {
	        foreach (DataRow row in table.Rows)
	        {
		        // Every node_type other than ntNode becomes ntFolder.
		        var data = new ErrorData
		        {
			        Id = Convert.ToUInt32(row["id"]),
			        No = Convert.ToString(row["no"]) ?? "",
			        OldNo = Convert.ToString(row["no"]) ?? "",
			        Name = Convert.ToString(row["name"]) ?? "",
			        NameInt = Convert.ToString(row["name_intl"]) ?? "",
			        Active = Convert.ToInt32(row["active"]) > 0,
			        NodeType = Convert.ToInt32(row["node_type"]) == (int)ErrorNodeType.ntNode ?
				        ErrorNodeType.ntNode : ErrorNodeType.ntFolder
		        };
		        // Depth first: each child is added and its own children are loaded before the next
		        // sibling.
		        var node = ErrorGrid.AddChild(parentNode, data);
		        if (Convert.ToInt32(row["N"]) > 0) {
			        LoadNodes(node);
		        }
	        }
        }
        finally
        {
	        // The finally block ends the update even when the query or a conversion throws.
	        ErrorGrid.EndUpdate();
        }
	}


	// EVENTS

	private void ErrorGridGetImageIndex(TreeGrid sender, TreeGridNode node, int column, ref int imageIndex)
	{
		// In column 0, leaves get image 0 and folders image 1. Any other column, or a node without
		// ErrorData, gets -1.
		if ((ErrorGrid.Images != null) && (column == 0))
		{
			var data = sender.GetNodeData(node) as ErrorData;
			if (data != null)
			{
				imageIndex = data.NodeType == ErrorNodeType.ntNode ? 0 : 1;
				return;
			}
		}
		imageIndex = -1;
	}

	private void ErrorGridGetValue(TreeGrid sender, int column, object? nodeData, ref object? value)
	{
		if (nodeData is not ErrorData data)
		{
			return;
		}
		switch (column)
		{
			case 0:
				value = data.Name;
				break;
			case 1:
				// The code column shows No only for leaves and stays blank for folders.
				value = data.NodeType == ErrorNodeType.ntNode ? data.No : "";
				break;
		}
	}

	/// <summary>エラーグリッドのセル描画。フィルタ文字列一致箇所をハイライトする</summary>
	private void ErrorGridDrawText(TreeGrid sender, Graphics canvas, TreeGridNode? node, int column,
		string text, Rectangle cellRect, ref bool defaultDraw)
	{
		// Default text drawing always stays on, and this handler only adds the highlight
		// rectangle.
		defaultDraw = true;
		if (Filter == "") {
			return;
		}
        // Filter is always stored lowercased, so lowering the text gives a case-insensitive match,
        // and only the first match is marked. Example: text "Disk Error" with filter "err" gives
        // pos 5, offset the width of "Disk " and size the width of "Err".
        var pos = text.ToLowerInvariant().IndexOf(Filter, StringComparison.Ordinal);
        if (pos < 0) {
            return;
        }
        var filterText = text.Substring(pos, Filter.Length);
        int offset = TextRenderer.MeasureText(canvas, text.Substring(0, pos), ErrorGrid.Font, Size.Empty, TextFormatFlags.NoPadding).Width;
        int size = TextRenderer.MeasureText(canvas, filterText, ErrorGrid.Font, Size.Empty, TextFormatFlags.NoPadding).Width;
        using var backBrush = new SolidBrush(Color.Yellow);
        canvas.FillRectangle(backBrush, cellRect.Left + offset, cellRect.Top + 1, size, cellRect.Height - 1);
	}


	private void SetFilter(string filter)
	{
        // Compares the lowered input with the stored filter, so "ABC" after "abc" does nothing.
        if (_filter == filter.ToLowerInvariant()) {
            return;
        }

        var searchText = filter.ToLowerInvariant();

        // The first pass counts matches. This loop walks only top-level siblings, and CountNodes
        // goes down into folders. A leaf counts 1 when its name contains the text or the text is
        // empty.
        TreeGridNode? node = ErrorGrid.GetFirst();
        while (node != null)
        {
			var data = (ErrorData)ErrorGrid.GetNodeData(node)!;
			if (data.NodeType == ErrorNodeType.ntFolder)
			{
                data.Counter = 0;
                CountNodes(node, searchText);
			}
			else
			{
                data.Counter = ((data.Name.ToLowerInvariant().Contains(searchText, StringComparison.Ordinal)) ||
                    (searchText == "")) ? 1 : 0;
			}
            node = node.NextSibling;
        }

        // The second pass has to come after counting, because a folder's visibility depends on the
        // totals of all its descendants.
        node = ErrorGrid.GetFirst();
        while (node != null)
        {
			var data = (ErrorData)ErrorGrid.GetNodeData(node)!;
            ErrorGrid.SetIsVisible(node, data.Counter > 0);
            if (data.NodeType == ErrorNodeType.ntFolder) {
                ToggleNodes(node);
            }
            node = node.NextSibling;
        }
        // Stored only after both passes, and Invalidate repaints the highlights for the new text.
        _filter = searchText;
        ErrorGrid.Invalidate();
	}

	/// <summary>
	/// Resets and recounts each child folder before adding its total to the parent. Example with
	/// filter "disk": a folder holding "Disk full", "Net down" and a subfolder with "Disk bad" gets
	/// 1 + 0 + 1 = 2. Folders are expanded for a non-empty filter and collapsed when it is cleared.
	/// </summary>
	private void CountNodes(TreeGridNode parentNode, string filter)
	{
		var parentData = (ErrorData)ErrorGrid.GetNodeData(parentNode)!;
        ErrorGrid.SetExpanded(parentNode, filter != "");
		var node = parentNode.FirstChild;
		while (node != null)
		{
			var data = (ErrorData)ErrorGrid.GetNodeData(node)!;
			if (data.NodeType == ErrorNodeType.ntFolder)
			{
				data.Counter = 0;
				CountNodes(node, filter);
				parentData.Counter += data.Counter;
			}
			else
			{
				data.Counter = ((data.Name.ToLowerInvariant().Contains(filter, StringComparison.Ordinal)) ||
                    (filter == "")) ? 1 : 0;
				parentData.Counter += data.Counter;
			}
            node = node.NextSibling;
		}
	}

	/// <summary>
	/// Sets visibility from Counter at every depth below parentNode.
	/// </summary>
	private void ToggleNodes(TreeGridNode parentNode)
	{
		var node = parentNode.FirstChild;
		while (node != null)
		{
			var data = (ErrorData)ErrorGrid.GetNodeData(node)!;
            ErrorGrid.SetIsVisible(node, data.Counter > 0);
			if (data.NodeType == ErrorNodeType.ntFolder) {
                ToggleNodes(node);
            }
            node = node.NextSibling;
		}
	}

	/// <summary>
	/// Must run before the constructor hooks events, because it creates ErrorGrid.
	/// </summary>
	private void BuildControls()
	{
		AutoScaleDimensions = new SizeF(96F, 96F);
		AutoScaleMode = AutoScaleMode.Dpi;
		SuspendLayout();
		ClientSize = new Size(371, 410);
		Font = new Font(Font.FontFamily, 9F, FontStyle.Regular, GraphicsUnit.Point);
		ErrorImages = ImageLists.Load("dalretec.module.errorframe.ErrorImages");
		ErrorGrid = new TreeGrid
		{ Name = "ErrorGrid" };
		ErrorGrid.SetBounds(0, 0, 371, 410);
		ErrorGrid.Dock = DockStyle.Fill;
		ErrorGrid.Font = new Font(Font.FontFamily, 9F, FontStyle.Regular, GraphicsUnit.Point);
		ErrorGrid.Images = ErrorImages;
		ErrorGrid.TabIndex = 0;
		Controls.Add(ErrorGrid);
		ResumeLayout(false);
	}
}
