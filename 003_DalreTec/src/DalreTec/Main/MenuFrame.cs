using Zentevik.Controls;
using DalreTec.Base;

namespace DalreTec.Main;

/// <summary>Daten eines Menüknotens: ein Modul (Wurzel) oder eine seiner Ansichten.</summary>
public class MenuGridData
{
    public ModuleId ModuleId { get; set; }
    public Func<BaseModule> ModuleFactory { get; set; }
    /// <summary>Das Modul, sobald es geöffnet wurde (nur am Modulknoten).</summary>
    public BaseModule? Module { get; set; }
    /// <summary>Seite im Modul-Seitenregister, -1 = nicht eingebettet.</summary>
    public int PageIndex { get; set; } = -1;
    /// <summary>Ansicht des Knotens (am Modulknoten: die gewählte Ansicht).</summary>
    public int ViewIndex { get; set; }
    public string Caption { get; set; } = "";
    public string TableName { get; set; } = "";
    public string ViewSql { get; set; } = "";
    /// <summary>Anzahl der Datensätze, -1 = noch nicht gezählt.</summary>
    public int RecordCount { get; set; } = -1;
}

/// <summary>
/// Modulmenü des Hauptfensters: je Modul ein Knoten, darunter je Ansicht ein Knoten,
/// mit der Anzahl der Datensätze. Ein Klick meldet den Knoten über OnModuleChange.
/// </summary>
public class MenuFrame : BaseFrame
{
    public event Action<TreeGridNode>? OnModuleChange;

    public TreeGrid MenuGrid { get; }

    private readonly List<TreeGridNode> _moduleNodes = new();

    public MenuFrame()
    {
        MenuGrid = new TreeGrid
        {
            Name = "MenuGrid",
            Dock = DockStyle.Fill,
            Options = TreeGridOptions.toButtons | TreeGridOptions.toShowRoot | TreeGridOptions.toRowSelect | TreeGridOptions.toHotTrack,
        };
        MenuGrid.AddColumn(Res.Term.Module, 150);
        MenuGrid.AddColumn("", 50, DX_DisplayFormat.dfInteger);
        MenuGrid.AutoSizeColumn = 0;
        MenuGrid.OnGetValue = GetValue;
        // Ein Klick (oder Enter) auf einen Knoten öffnet; Fokus und Auswahl allein nicht, weil SetViewIndex die Auswahl setzt.
        MenuGrid.MouseUp += (_, e) => ModuleChange(e.Button == MouseButtons.Left ? MenuGrid.GetNodeAt(e.X, e.Y) : null);
        MenuGrid.KeyDown += (_, e) => ModuleChange(e.KeyCode == Keys.Enter ? MenuGrid.FocusedNode : null);
        Controls.Add(MenuGrid);
    }

    public int ModuleCount => _moduleNodes.Count;

    private void ModuleChange(TreeGridNode? node)
    {
        if (node != null)
            OnModuleChange?.Invoke(node);
    }

    /// <summary>Nimmt ein Modul ins Menü: Kennung, Titel und Ansichten liest ein Probe-Exemplar, das gleich wieder verworfen wird.</summary>
    public void AddModule(Func<BaseModule> factory)
    {
        using BaseModule probe = factory();
        var data = new MenuGridData
        {
            ModuleId = probe.ModuleId,
            ModuleFactory = factory,
            Caption = probe.GetInfo(ModuleInfo.miModuleCaption)?.ToString() ?? "",
            TableName = probe.GetInfo(ModuleInfo.miTableName)?.ToString() ?? "",
            ViewIndex = Convert.ToInt32(probe.GetInfo(ModuleInfo.miViewDefaultIndex) ?? 0),
        };
        MenuGrid.BeginUpdate();
        try
        {
            TreeGridNode root = MenuGrid.AddChild(null, data);
            _moduleNodes.Add(root);
            int viewCount = Convert.ToInt32(probe.GetInfo(ModuleInfo.miViewCount) ?? 0);
            for (int i = 0; i < viewCount; i++)
            {
                MenuGrid.AddChild(root, new MenuGridData
                {
                    ModuleId = data.ModuleId,
                    ModuleFactory = factory,
                    ViewIndex = i,
                    Caption = probe.GetInfo(ModuleInfo.miViewName, i)?.ToString() ?? "",
                    TableName = data.TableName,
                    ViewSql = probe.GetInfo(ModuleInfo.miViewSql, i)?.ToString() ?? "",
                });
            }
        }
        finally
        {
            MenuGrid.EndUpdate();
        }
    }

    public MenuNodeType GetNodeType(TreeGridNode node)
        => _moduleNodes.Contains(node) ? MenuNodeType.ntModule : MenuNodeType.ntView;

    public MenuGridData? GetMenuDataByNode(TreeGridNode? node)
        => node == null ? null : MenuGrid.GetNodeData(node) as MenuGridData;

    public MenuGridData? GetMenuData(int index)
        => index >= 0 && index < _moduleNodes.Count ? GetMenuDataByNode(_moduleNodes[index]) : null;

    public TreeGridNode GetRootNode(TreeGridNode node)
    {
        while (!_moduleNodes.Contains(node) && node.Parent != null)
            node = node.Parent;
        return node;
    }

    /// <summary>Markiert die gewählte Ansicht des Moduls im Menü.</summary>
    public void SetViewIndex(BaseModule module, int viewIndex)
    {
        TreeGridNode? root = FindModuleNode(module);
        if (root == null)
            return;
        GetMenuDataByNode(root)!.ViewIndex = viewIndex;
        MenuGrid.SetExpanded(root, true);
        MenuGrid.ClearSelection();
        for (TreeGridNode? view = root.FirstChild; view != null; view = view.NextSibling)
            if (GetMenuDataByNode(view)!.ViewIndex == viewIndex)
                MenuGrid.SetSelected(view, true);
        MenuGrid.Invalidate();
    }

    /// <summary>Zählt die Datensätze: am Modulknoten die der aktuellen Liste (Ansicht und Filter), je Ansicht die der Ansicht.</summary>
    public void UpdateRecordCounts(BaseModule module)
    {
        TreeGridNode? root = FindModuleNode(module);
        if (root == null || Connector == null)
            return;
        MenuGridData data = GetMenuDataByNode(root)!;
        data.RecordCount = Count(data.TableName, module.GetFilter(ModuleFilterMode.fmAll));
        for (TreeGridNode? view = root.FirstChild; view != null; view = view.NextSibling)
        {
            MenuGridData viewData = GetMenuDataByNode(view)!;
            viewData.RecordCount = Count(viewData.TableName,
                viewData.ViewSql.Replace(":username", Zentevik.Connector.Connector.VarToSql(Connector.UserName), StringComparison.OrdinalIgnoreCase));
        }
        MenuGrid.Invalidate();
    }

    private int Count(string table, string where)
        => table == "" ? -1 : Convert.ToInt32(Connector.GetCount("*", table, where) ?? 0);

    private TreeGridNode? FindModuleNode(BaseModule module)
        => _moduleNodes.FirstOrDefault(n => GetMenuDataByNode(n)?.Module == module);

    private void GetValue(TreeGrid sender, int column, object? nodeData, ref object? value)
    {
        if (nodeData is not MenuGridData data)
            return;
        value = column == 0 ? data.Caption : data.RecordCount >= 0 ? data.RecordCount : null;
    }
}
