/*
 * Shows the stored reports as a flat or grouped tree and keeps a list of report items that is the
 * source for every rebuild. Open loads rows from the reports table when a connector is set, and
 * AddItem and RemoveItem change the list. Every change to the items or to OwnerType, Grouped or
 * Filter calls Rebuild, which clears and refills the grid, keeps the user's collapsed folders and
 * restores the focused report. DetectFormat picks each item's format from its name and first
 * bytes, and EnsureIcons adds drawn icons after the three loaded ones so the index constants point
 * at them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Zentevik.Connector;
using Zentevik.Controls;
using DalreTec.Base;

namespace DalreTec.Reports;

public sealed class ReportItem
{
    public string Name = "";
    public ReportFormat Format;
    public bool Favourite;
    public uint Id;
    public int OwnerType;
    public int ImageIndex;
    public int GroupNo;
}

public sealed class ReportFolder
{
    public string Name = "";
    public int OwnerType;
    public int Count;
}


public class ReportFrame : BaseFrame
{
#pragma warning disable IDE1006 // Legacy Designer-Feldnamen (nach oeffentlich verwendet)
    internal ImageList ImageLst;
	internal TreeGrid ReportGrid;
#pragma warning restore IDE1006 // Legacy Designer-Feldnamen (nach oeffentlich verwendet)

	/// <summary>
	/// These indexes are valid only after EnsureIcons has appended its five icons after the three
	/// images loaded with the list.
	/// </summary>
	private const int JsonIconIndex = 3;
	private const int Fr3IconIndex = 4;
	private const int FolderClosedIndex = 5;
	private const int FolderOpenIndex = 6;
	private const int FolderGeneralIndex = 7;
	private string _filter = "";
	private int _ownerType;
	private bool _grouped;
	private readonly List<ReportItem> _items = new List<ReportItem>();
	/// <summary>
	/// Owner types of folders the user collapsed, captured before each grouped rebuild so the fresh
	/// tree can keep them closed.
	/// </summary>
	private readonly HashSet<int> _collapsed = new HashSet<int>();
	private List<KeyValuePair<string, ModuleId>> _modules;

	public ReportFrame()
	{
		BuildControls();
		EnsureIcons();
		ReportGrid.AddColumn("", 360, DX_DisplayFormat.dfText, AcControlOptions.None);
		ReportGrid.AutoSizeColumn = 0;
        ReportGrid.OnGetValue += (TreeGrid grid, int column, object nodeData, ref object value) =>
			{
				ReportItem item = nodeData as ReportItem;
				if (item != null)
                {
					value = item.Name;
					return;
				}
				ReportFolder folder = nodeData as ReportFolder;
				if (folder != null)
                {
					// A folder shows its name and visible report count, for example "General
					// (4)".
					value = folder.Name + "  (" + folder.Count + ")";
				}
			};
        ReportGrid.OnGetImageIndex += (TreeGrid grid, TreeGridNode node, int column, ref int imageIndex) =>
			{
				object data = node.GetData();
				// Reports use their own image; a folder with owner type 0 always gets the general
				// icon, other folders switch between open and closed as they expand; anything else
				// gets -1.
				imageIndex = ((data is ReportItem item) ? item.ImageIndex : ((data is ReportFolder folder) ? ((folder.OwnerType != 0) ? (ReportGrid.GetExpanded(node) ? FolderOpenIndex : FolderClosedIndex) : FolderGeneralIndex) : (-1)));
			};
	}

	public ReportItem Data => ReportGrid.FocusedNode?.GetData() as ReportItem;

	public int OwnerType
	{
		get => _ownerType;
		set
		{
			_ownerType = value;
			Rebuild();
		}
	}

	public bool Grouped
	{
		get => _grouped;
		set
		{
			if (_grouped != value)
			{
				_grouped = value;
				// Expand buttons are shown only in grouped mode, where folders have child nodes.
				ReportGrid.Options = (_grouped ? TreeGridOptions.toButtons : TreeGridOptions.None);
				Rebuild();
			}
		}
	}

	public string Filter
	{
		get => _filter;
		set
		{
			// Stored trimmed and lower-case because Matches compares it with lower-cased names.
			_filter = value.Trim().ToLowerInvariant();
			Rebuild();
		}
	}

	protected override void SetConnector(Connector connector)
	{
		base.SetConnector(connector);
		Open();
	}

	public TreeGridNode AddItem(uint reportId, int ownerType, string reportName, byte[] head = null)
	{
		ReportFormat format = DetectFormat(reportName, head);
		ReportItem item = new ReportItem
		{
			Id = reportId,
			OwnerType = ownerType,
			Name = reportName,
			Format = format,
			ImageIndex = ((format == ReportFormat.Json) ? 3 : ((format == ReportFormat.Excel) ? 2 : 4))
		};
		_items.Add(item);
		Rebuild();
		// If the new report is hidden by the owner type or filter, the first node is returned
		// instead, or null on an empty grid.
		return FindNode(item) ?? ReportGrid.GetFirst();
	}

	public void RemoveItem(ReportItem item)
	{
		_items.Remove(item);
		Rebuild();
	}

	/// <summary>
	/// Checks in order: an Excel extension, then a binary signature in the first bytes, then
	/// whether the text after any BOM or whitespace begins with a brace or an angle bracket, and
	/// lastly the extension again. For example, a head of "  {" gives Json whatever the name, while
	/// a name "Q1.json" with no head also gives Json.
	/// </summary>
	public static ReportFormat DetectFormat(string reportName, byte[] head)
	{
		string extension = Path.GetExtension(reportName).ToLowerInvariant();
		if (extension == ".xls" || extension == ".xlsx" || extension == ".xlsm")
			return ReportFormat.Excel;
		// The signature test needs at least four bytes and matches either of two fixed leading
		// byte patterns.
		if (head != null && head.Length > 3 && ((head[0] == 208 && head[1] == 207 && head[2] == 17 && head[3] == 224) || (head[0] == 80 && head[1] == 75)))
			return ReportFormat.Excel;
		if (head != null && head.Length > 0)
		{
			string text = System.Text.Encoding.UTF8.GetString(head).TrimStart(['\uFEFF', ' ', '\t', '\r', '\n']);
			if (text.StartsWith("{"))
				return ReportFormat.Json;
			if (text.StartsWith("<"))
				return ReportFormat.FastReport;
		}
		return (extension == ".json") ? ReportFormat.Json : ReportFormat.FastReport;
	}

	private void Open()
	{
		_items.Clear();
		if (Connector != null)
		{
			// Only the first 16 bytes of each report's data are read, which is enough for
			// DetectFormat; a null module id becomes owner 0.
			foreach (System.Data.DataRow row in Connector.OpenQuery("SELECT reports.id, reports.name, SUBSTRING(reports.data, 1, 16) AS Head, reports.module_id, reports.group_no FROM reports WHERE (reports.flag = 0) AND (reports.status = 1) ORDER BY name;").Rows)
			{
				string name = Convert.ToString(row["name"]) ?? "";
				ReportFormat format = DetectFormat(name, row["Head"] as byte[]);
				_items.Add(new ReportItem
				{
					Id = Convert.ToUInt32(row["id"]),
					OwnerType = ((row["module_id"] is System.DBNull) ? 0 : Convert.ToInt32(row["module_id"])),
					Name = name,
					Format = format,
					ImageIndex = ((format == ReportFormat.Json) ? 3 : ((format == ReportFormat.Excel) ? 2 : 4))
				});
			}
		}
		Rebuild();
	}

	/// <summary>
	/// Loads the module list lazily on first use and returns an empty string when no module has
	/// this id.
	/// </summary>
	private string ModuleName(int ownerType)
	{
		if (_modules == null)
			_modules = ModuleList();
		foreach (var keyValuePair in _modules)
        {
			if ((int)keyValuePair.Value == ownerType)
				return keyValuePair.Key;
		}
		return "";
	}

	private static List<KeyValuePair<string, ModuleId>> ModuleList()
    {
		var result = new List<KeyValuePair<string, ModuleId>>();
		ModuleDataList.GetModuleList(result);
		return result;
	}

	/// <summary>
	/// Keeps the previously focused report so it can be focused again after the grid has been
	/// cleared and refilled.
	/// </summary>
	private void Rebuild()
	{
		ReportItem reportItem = Data;
		// Collapse state is read only in unfiltered grouped mode, because a filtered view expands
		// every folder and would otherwise erase it.
		if (_grouped && _filter == "")
		{
			_collapsed.Clear();
			TreeGridNode first = ReportGrid.GetFirst();
			while (first != null)
			{
				if (first.GetData() is ReportFolder folder && !ReportGrid.GetExpanded(first))
					_collapsed.Add(folder.OwnerType);
				first = ReportGrid.GetNext(first);
			}
		}
		ReportGrid.BeginUpdate();
		try
		{
			ReportGrid.Clear();
			// The flat list honours OwnerType; the grouped view ignores it and shows every owner.
			if (!_grouped)
			{
				foreach (ReportItem reportItem2 in _items.OrderBy(i => i.Name, StringComparer.CurrentCultureIgnoreCase))
                {
					if (_ownerType == 0 || reportItem2.OwnerType == _ownerType)
					{
						if (Matches(reportItem2.Name))
							ReportGrid.AddChild(null, reportItem2);
					}
				}
			}
			else
			{
				if (_modules == null)
					_modules = ModuleList();
				// Folder order is General first, then modules in list order, then any other owner
				// types found on items in ascending order. For example, modules 5 and 2 with an
				// item owned by 9 give 0, 5, 2, 9.
				List<int> owners = new List<int> { 0 };
				owners.AddRange(_modules.Select(m => (int)m.Value).Where(v => v != 0));
				owners.AddRange(from o in (from i in _items
											select i.OwnerType).Distinct()
								where !owners.Contains(o)
								orderby o
								select o);
				foreach (int owner in owners)
				{
					string text = ((owner == 0) ? Res.Term.General : ModuleName(owner));
					// An owner with no known module name is labelled with the module term and its
					// number.
					if (text == "")
						text = Res.Term.Module + " " + owner;
					// When the filter matches the folder's name, all of its reports are shown, not
					// only those whose names match.
					bool folderMatches = _filter != "" && text.ToLowerInvariant().Contains(_filter);
					List<ReportItem> list = _items.Where(i => i.OwnerType == owner && (folderMatches || Matches(i.Name))).OrderBy(i => i.Name, StringComparer.CurrentCultureIgnoreCase).ToList();
					// Folders without any visible report are not added.
					if (list.Count != 0)
					{
						TreeGridNode treeGridNode = ReportGrid.AddChild(null, new ReportFolder
						{
							OwnerType = owner,
							Name = text,
							Count = list.Count
						});
						foreach (ReportItem data in list)
							ReportGrid.AddChild(treeGridNode, data);
						// While filtering, every folder is opened so matches are visible;
						// otherwise only folders not collapsed before the rebuild are opened.
						if (_filter != "" || !_collapsed.Contains(owner))
							ReportGrid.SetExpanded(treeGridNode, value: true);
					}
				}
			}
		}
		finally
		{
			ReportGrid.EndUpdate();
		}
		TreeGridNode treeGridNode2 = ((reportItem == null) ? null : FindNode(reportItem));
		if (treeGridNode2 != null)
		{
			ReportGrid.FocusedNode = treeGridNode2;
			ReportGrid.SetSelected(treeGridNode2, value: true);
		}
	}

	private bool Matches(string name)
	{
		return _filter == "" || name.ToLowerInvariant().Contains(_filter);
	}

	private TreeGridNode FindNode(ReportItem item)
	{
		for (TreeGridNode first = ReportGrid.GetFirst(); first != null; first = ReportGrid.GetNext(first))
        {
			if (first.GetData() == item)
				return first;
		}
		return null;
	}

	private void EnsureIcons()
	{
		// Runs only when the list holds exactly the three loaded images, which puts the five drawn
		// icons at indexes 3 to 7.
		if (ImageLst.Images.Count != 3)
        {
            return;
		}
		Size imageSize = ImageLst.ImageSize;
		ImageLst.Images.Add(CreatePageIcon(imageSize, Color.FromArgb(0, 102, 179), "{}"));
		ImageLst.Images.Add(CreatePageIcon(imageSize, Color.FromArgb(214, 90, 20), "fr"));
		ImageLst.Images.Add(CreateFolderIcon(imageSize, Color.FromArgb(232, 176, 40), open: false));
		ImageLst.Images.Add(CreateFolderIcon(imageSize, Color.FromArgb(232, 176, 40), open: true));
		ImageLst.Images.Add(CreateFolderIcon(imageSize, Color.FromArgb(120, 144, 166), open: false));
	}

    /// <summary>
    /// Draws a page whose top-right corner is cut and filled in a lighter shade, with a short white
    /// mark in the lower part. The corner is 32 percent of the width; on a 16-pixel icon it is
    /// about 5 pixels and the page spans x from about 2.2 to 13.8.
    /// </summary>
    private static Bitmap CreatePageIcon(Size size, Color color, string mark)
    {
        Bitmap bitmap = new Bitmap(size.Width, size.Height);
        using Graphics graphics = Graphics.FromImage(bitmap);
        graphics.SmoothingMode = SmoothingMode.AntiAlias;
        graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
        float num = size.Width;
        float num2 = size.Height;
        float num3 = num * 0.32f;
        PointF[] array = new PointF[5]
        {
            new PointF(num * 0.14f, 1f),
            new PointF(num * 0.86f - num3, 1f),
            new PointF(num * 0.86f, 1f + num3),
            new PointF(num * 0.86f, num2 - 2f),
            new PointF(num * 0.14f, num2 - 2f)
        };
        using (SolidBrush brush = new SolidBrush(color))
        {
            graphics.FillPolygon(brush, array);
        }
        using (Pen pen = new Pen(ControlPaint.Dark(color, 0.25f)))
        {
            graphics.DrawPolygon(pen, array);
        }
        using (SolidBrush brush2 = new SolidBrush(ControlPaint.Light(color, 0.6f)))
        {
            graphics.FillPolygon(brush2,
            [
                new PointF(num * 0.86f - num3, 1f),
                new PointF(num * 0.86f, 1f + num3),
                new PointF(num * 0.86f - num3, 1f + num3)
            ]);
        }
        using Font font = new Font("Consolas", Math.Max(6f, num2 * 0.42f), FontStyle.Bold, GraphicsUnit.Pixel);
        Rectangle bounds = new Rectangle((int)(num * 0.14f), (int)(num2 * 0.38f), (int)(num * 0.72f), (int)(num2 * 0.5f));
        TextRenderer.DrawText(graphics, mark, font, bounds, Color.White, TextFormatFlags.NoPadding | TextFormatFlags.HorizontalCenter | TextFormatFlags.SingleLine);
        return bitmap;
    }

    /// <summary>
    /// Draws a darker back panel with a tab and a front face on top; an open folder's face is a
    /// skewed shape starting lower, a closed one a rectangle from 42 percent of the height.
    /// </summary>
    private static Bitmap CreateFolderIcon(Size size, Color color, bool open)
    {
        Bitmap bitmap = new Bitmap(size.Width, size.Height);
        using Graphics graphics = Graphics.FromImage(bitmap);
        graphics.SmoothingMode = SmoothingMode.AntiAlias;
        float num = size.Width;
        float num2 = size.Height;
        Color color2 = ControlPaint.Dark(color, 0.2f);
        PointF[] array = new PointF[6]
        {
            new PointF(1f, num2 * 0.22f),
            new PointF(num * 0.38f, num2 * 0.22f),
            new PointF(num * 0.46f, num2 * 0.34f),
            new PointF(num - 2f, num2 * 0.34f),
            new PointF(num - 2f, num2 - 2f),
            new PointF(1f, num2 - 2f)
        };
        using (SolidBrush brush = new SolidBrush(color2))
        {
            graphics.FillPolygon(brush, array);
        }
        PointF[] array2 = open
        ? new PointF[4]
            {
                new PointF(num * 0.18f, num2 * 0.48f),
                new PointF(num - 1f, num2 * 0.48f),
                new PointF(num * 0.82f, num2 - 2f),
                new PointF(1f, num2 - 2f)
            }
        : new PointF[4]
            {
                new PointF(1f, num2 * 0.42f),
                new PointF(num - 2f, num2 * 0.42f),
                new PointF(num - 2f, num2 - 2f),
                new PointF(1f, num2 - 2f)
            };
        using (SolidBrush brush2 = new SolidBrush(color))
        {
            graphics.FillPolygon(brush2, array2);
        }
        using (Pen pen = new Pen(color2))
        {
            graphics.DrawPolygon(pen, array2);
        }
        return bitmap;
    }

    private void BuildControls()
    {
        AutoScaleDimensions = new SizeF(96f, 96f);
        AutoScaleMode = AutoScaleMode.Dpi;
        SuspendLayout();
        ClientSize = new Size(356, 476);
        ImageLst = ImageLists.Load("dalretec.reports.listframe.ImageLst");
        ReportGrid = new TreeGrid
        {
            Name = "ReportGrid",
        };
        ReportGrid.SetBounds(0, 0, 356, 476);
        ReportGrid.Dock = DockStyle.Fill;
        ReportGrid.Images = ImageLst;
        ReportGrid.GridType = AcGridType.gtTreeGrid;
        ReportGrid.TabIndex = 0;
        Controls.Add(ReportGrid);
        ResumeLayout(false);
    }
}
