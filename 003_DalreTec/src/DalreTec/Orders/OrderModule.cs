/*
 * Lists orders in a tree grid and edits the focused order below it: header fields, billing and
 * shipping addresses, a comment, and its detail lines. Load fills the grid with OrderData rows
 * built from ListSql, which counts each order's lines in SQL. When the focus changes,
 * DataGridChange loads the header into _oSet and the lines into _odSet. Every line action then
 * finds its target through CurrentDetailRow and KeyWhere, writes straight through Connector, and
 * redraws with LoadDetails followed by RefreshCurrentNode. Commitment bookings move stock between
 * locations "ST" and "CO" through StockService and adjust the line's confirmed quantity to match.
 */
using System;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using Zentevik.Connector;
using Zentevik.Controls;
using DalreTec.Base;
using static DalreTec.Base.Res;
using DalreTec.Module;
using DalreTec.Reports;
using Message = DalreTec.Base.Res.Message;

namespace DalreTec.Orders;

// Orders module.
public class OrderModule : GridView
{
    /// <summary>
    /// Holds the loaded order header. SetConnector ties it to table "orders" with key "no" through
    /// UseWriter. Controls tagged "EditorSource" in AccessibleDescription are filled from it by
    /// ShowHeader.
    /// </summary>
    private readonly AcDataSource _editorSource = new AcDataSource();
    /// <summary>
    /// Feeds DetailGrid. Grid rows correspond by position to _odSet rows, and CurrentDetailRow and
    /// DetailGridCellFormatting both index _odSet with the grid's row index.
    /// </summary>
    private readonly AcDataSource _detailSource = new AcDataSource();
    /// <summary>
    /// Only row 0 is ever read. RecordId, CompanyNo, ModifyRecord, SaveRecord and SetStatus all
    /// treat an empty or null table as "no order loaded".
    /// </summary>
    private DataTable? _oSet;           // aktuelle Bestellung
    /// <summary>
    /// Also carries two computed columns, "state" and "state_text", that LoadDetails adds after the
    /// query.
    /// </summary>
    private DataTable? _odSet;          // deren Positionen
    /// <summary>
    /// Each dialog field is created on first use and then reused, so each keeps the Connector it
    /// was given at creation.
    /// </summary>
    private OrderCreateDialog? _createDialog;
    private OrderDetailDialog? _detailDialog;
    private BookingDialog? _bookingDialog;
    private readonly AcContextMenu _dataMenu = new AcContextMenu();
    private readonly AcContextMenu _detailMenu = new AcContextMenu();
    /// <summary>
    /// Set on the first SetConnector call with a connector, so repeated calls do not register the
    /// search filters twice.
    /// </summary>
    private bool _filtersAdded;
    /// <summary>
    /// Built once from DetailGrid's font the first time a state-4 cell is formatted, then reused
    /// for every later such cell.
    /// </summary>
    private Font? _strikeFont;

    /// <summary>
    /// These controls are created in BuildControls, which the constructor calls before any line
    /// that touches them.
    /// </summary>
    internal ImageList ModuleImages;
    internal DCategoryPanel InfoSheet;
    internal AcDBMemo CommentBox;
    internal DCategoryPanel DetailSheet;
    internal AcDBGrid DetailGrid;
    internal DCategoryPanel AddressPanel;
    internal AcLabel Label8;
    internal AcLabel Label10;
    internal AcDBMemo BillingAddressBox;
    internal AcDBMemo ShippingAddressBox;
    internal AcButton PickBillingButton;
    internal AcButton PickShippingButton;
    internal DCategoryPanel BaseSheet;
    internal AcLabel Label1;
    internal AcLabel Label2;
    internal AcLabel Label4;
    internal AcLabel Label6;
    internal AcLabel SummaryLabel;
    internal AcDBEdit OrderNoBox;
    internal AcDBDatePicker OrderDateBox;
    internal AcDBEdit CustomerBox;
    internal AcDBEdit ContactNameBox;
    internal AcDBCheckBox StandingBox;
    internal ImageList ImageList;
    internal ImageList ImageLst;

    public OrderModule()
    {
        // BuildControls must run first because every following line uses DataGrid, DetailGrid or
        // the pick buttons it creates.
        BuildControls();
        WireGridView();

        // The nine columns added here match cases 0 to 8 in DataGridGetValue. The narrow first
        // column shows OrderData.Light.
        DataGrid.Options = TreeGridOptions.toHeader | TreeGridOptions.toRowSelect;
        DataGrid.AddColumn("", 16, DX_DisplayFormat.dfText, AcControlOptions.coFixed);
        DataGrid.AddColumn(Term.OrderNo, 170);
        DataGrid.AddColumn(Term.Date, 100, DX_DisplayFormat.dfDate, AcControlOptions.coFixed);
        DataGrid.AddColumn(Term.Customer, 280, DX_DisplayFormat.dfText, AcControlOptions.coFixed);
        DataGrid.AddColumn(Term.Pos, 50, DX_DisplayFormat.dfInteger, AcControlOptions.coFixed);
        DataGrid.AddColumn(Term.Open2, 55, DX_DisplayFormat.dfInteger, AcControlOptions.coFixed);
        DataGrid.AddColumn(Term.Overdue, 75, DX_DisplayFormat.dfInteger, AcControlOptions.coFixed);
        DataGrid.AddColumn(Term.NextDate, 110, DX_DisplayFormat.dfDate, AcControlOptions.coFixed);
        DataGrid.AddColumn(Term.Kind, 90);
        // Index 1 is the order-number column, so the list sorts by order number.
        DataGrid.SortColumn = 1;
        DataGrid.OnGetValue += DataGridGetValue;
        DataGrid.OnChange += (_, _) => DataGridChange();

        // The field names given here must match the columns produced by LoadDetails: part_name
        // comes from the parts join and state_text is computed there.
        DetailGrid.DataSource = _detailSource;
        DetailGrid.ControlOptions = AcControlOptions.None;
        DetailGrid.AddColumn(Term.ItemNo, "part_no", 130);
        DetailGrid.AddColumn(Term.ItemName, "part_name", 260);
        // Format "0.##" shows up to two decimals with no trailing zeros: 12.5 appears as 12.5 and
        // 12 as 12.
        DetailGrid.AddColumn(Term.Quantity4, "quantity", 70, "", HorizontalAlignment.Right).DefaultCellStyle.Format = "0.##";
        DetailGrid.AddColumn(Term.Committed, "confirmed", 70, "", HorizontalAlignment.Right).DefaultCellStyle.Format = "0.##";
        DetailGrid.AddColumn(Term.Delivered, "delivered", 70, "", HorizontalAlignment.Right).DefaultCellStyle.Format = "0.##";
        DetailGrid.AddColumn(Term.TargetDate, "target_date", 90).DefaultCellStyle.Format = "dd.MM.yyyy";
        DetailGrid.AddColumn(Term.UnloadingPoint, "unloading_point", 160);
        DetailGrid.AddColumn(Term.Status, "state_text", 90);
        DetailGrid.AddColumn(Term.Comment, "comment", 200);
        DetailGrid.CellFormatting += DetailGridCellFormatting;
        // RowIndex is negative for the column header, so double-clicking the header does not open
        // the line editor.
        DetailGrid.CellDoubleClick += (_, e) => { if (e.RowIndex >= 0) EditDetailClick(); };

        // The status entries all go through SetStatus, which checks rights, the current status and
        // a confirmation prompt before writing anything.
        _dataMenu.Items.Add(Term.Create, null, (_, _) => InsertRecord());
        _dataMenu.Items.Add(Command.Edit2, null, (_, _) => ModifyRecord());
        _dataMenu.Items.Add(new AcMenuSeparator());
        _dataMenu.Items.Add(Term.Activate, null, (_, _) => SetStatus(DataStatus.dsOpened));
        _dataMenu.Items.Add(Command.Close, null, (_, _) => SetStatus(DataStatus.dsClosed));
        _dataMenu.Items.Add(Term.Cancel, null, (_, _) => SetStatus(DataStatus.dsCancelled));
        DataGrid.ContextMenuStrip = _dataMenu;

        // Adding, editing and cancelling lines require edit mode. Booking a commitment and closing
        // a line check only the user's rights.
        _detailMenu.Items.Add(Command.AddItem2, null, (_, _) => InsertDetailClick());
        _detailMenu.Items.Add(Command.EditItem, null, (_, _) => EditDetailClick());
        _detailMenu.Items.Add(Command.BookCommitment, null, (_, _) => BookConfirmClick());
        _detailMenu.Items.Add(Command.CloseItem, null, (_, _) => CloseDetailClick());
        _detailMenu.Items.Add(new AcMenuSeparator());
        _detailMenu.Items.Add(Term.CancelItem, null, (_, _) => CancelDetailClick(true));
        _detailMenu.Items.Add(Term.ReverseCancellation, null, (_, _) => CancelDetailClick(false));
        _detailMenu.Items.Add(new AcMenuSeparator());
        _detailMenu.Items.Add(Term.CopyItemNo, null, (_, _) => CopyPartClick());
        DetailGrid.ContextMenuStrip = _detailMenu;

        // Kind 0 selects billing addresses and kind 1 shipping addresses. The kind is used both in
        // the company_addresses query and to pick which memo receives the chosen text.
        PickBillingButton.Click += (_, _) => PickAddressClick(0, PickBillingButton);
        PickShippingButton.Click += (_, _) => PickAddressClick(1, PickShippingButton);
    }

    #region Module interface

    /// <summary>
    /// Returns the loaded order's number as a string, or null once CloseRecord has run. KeyWhere
    /// uses it as the order_no of every line condition.
    /// </summary>
    public override object? RecordId
        => _oSet != null && _oSet.Rows.Count > 0 ? Convert.ToString(_oSet.Rows[0]["no"]) : null;

    /// <summary>
    /// Gives an empty string when no order is loaded.
    /// </summary>
    protected override string GetImageParentId() => RecordId?.ToString() ?? "";

    protected override uint GetImageId() => 0;

    /// <summary>
    /// The data object behind the focused grid node. It is null when nothing is focused or the node
    /// holds something other than OrderData.
    /// </summary>
    public OrderData? CurrentData => DataGrid.FocusedNode?.GetData() as OrderData;

    /// <summary>
    /// Customer number of the loaded order, or empty when none is loaded. It is passed to
    /// OrderDetailDialog and used in the address lookup.
    /// </summary>
    private string CompanyNo => _oSet != null && _oSet.Rows.Count > 0 ? Dbv.Str(_oSet.Rows[0]["company_no"]) : "";

    // Offene Positionen (nicht storniert, nicht geschlossen, noch nicht komplett geliefert).
    private static string OpenLinesSql(string extra = "")
        => "(SELECT COUNT(*) FROM order_details WHERE (order_details.order_no = orders.no) AND (order_details.cancelled = 0) AND (order_details.closed = 0) AND (order_details.delivered < order_details.quantity)" + extra + ")";

    // Positionen gesamt (auch geschlossene)
    private static string AllLinesSql()
        => "(SELECT COUNT(*) FROM order_details WHERE (order_details.order_no = orders.no) AND (order_details.cancelled = 0))";
    /// <summary>
    /// A fragment appended inside OpenLinesSql's WHERE, so it must begin with " AND". It keeps open
    /// lines whose target date lies before today.
    /// </summary>
    private static string LateSql()
        => " AND (order_details.target_date < CURDATE())";
    /// <summary>
    /// Inclusive window from today to seven days ahead, in MySQL-style CURDATE/DATE_ADD syntax. If
    /// today is the 10th, target dates from the 10th to the 17th count, while the 9th falls under
    /// LateSql instead.
    /// </summary>
    private static string DueSql()
        => " AND (order_details.target_date >= CURDATE()) AND (order_details.target_date <= DATE_ADD(CURDATE(), INTERVAL 7 DAY))";

    public override object? GetInfo(ModuleInfo info, int index)
    {
        // View SQL by index. View 1 shows active orders that have no non-cancelled line at all or
        // at least one open line. View 4 shows orders with lines where none is open, whatever the
        // status. For example, an order with three delivered lines has total 3 and open 0, so it
        // appears in view 4 and not in view 1. An unknown index gives an empty name and empty SQL;
        // any other info request gives null.
        return info switch
        {
                ModuleInfo.miModuleID => 18,
                ModuleInfo.miModuleName => "Orders",
                ModuleInfo.miModuleCaption => Term.Orders,
                ModuleInfo.miTableName => "orders",
                ModuleInfo.miSupportsFilter => true,
                ModuleInfo.miSupportsHistory => true,
                ModuleInfo.miSupportsObject => true,
                ModuleInfo.miSupportsImage => false,
                ModuleInfo.miSupportsMail => true,
                ModuleInfo.miViewCount => 6,
                ModuleInfo.miViewDefaultIndex => 1,
                ModuleInfo.miViewName => index switch
                    {
                        0 => Term.All,
                        1 => Term.Open2,
                        2 => Term.Overdue,
                        3 => Term.CriticalRedYellow,
                        4 => Term.Done,
                        5 => Term.OpenOrderNumbers,
                        _ => ""},
                ModuleInfo.miViewSql => index switch
                {
                    0 => "orders.status >= 0",
                    1 => "(orders.status <= 1) AND ((" + AllLinesSql() + " = 0) OR (" + OpenLinesSql() + " > 0))",
                    2 => "(orders.status <= 1) AND (" + OpenLinesSql(LateSql()) + " > 0)",
                    3 => "(orders.status <= 1) AND ((" + OpenLinesSql(LateSql()) + " > 0) OR (" + OpenLinesSql(DueSql()) + " > 0))",
                    4 => "(" + AllLinesSql() + " > 0) AND (" + OpenLinesSql() + " = 0)",
                    5 => "(orders.status <= 1) AND (orders.is_standing > 0)",
                    _ => ""},
                _ => null,
        };
    }

    protected override void SetConnector(Connector? connector)
    {
        // UseWriter runs even when the connector is null, before the early return, so the editor
        // source is always rebound.
        base.SetConnector(connector);
        UseWriter(_editorSource, "orders", "no");
        if (connector == null) return;

        if (!_filtersAdded)
        {
            _filtersAdded = true;
            // Each filter binds its user input to :p1. The search text matches the order number,
            // the contact name, or any line's part number.
            AddFilter(Term.SearchText, "(no LIKE :p1) OR (contact_name LIKE :p1) OR ((SELECT COUNT(*) FROM order_details WHERE (order_details.order_no = orders.no) AND (order_details.part_no LIKE :p1)) > 0)", "", null);
            AddFilter(Term.OrderNo, "orders.no LIKE :p1", "", null);
            // The third argument is a lookup query returning KeyField/ListField pairs, here
            // companies with status 1 sorted by name.
            AddFilter(Term.Company, "company_no = :p1", "SELECT no AS KeyField, name AS ListField FROM companies WHERE (status = 1) ORDER BY name", null);
            AddFilter(Term.Item, "(SELECT COUNT(*) FROM order_details WHERE (order_details.part_no LIKE :p1) AND (order_details.order_no = orders.no)) > 0", "", null);
            AddFilter(Term.UnloadingPoint, "(SELECT COUNT(*) FROM order_details WHERE (order_details.unloading_point LIKE :p1) AND (order_details.order_no = orders.no)) > 0", "", null);
        }
    }

    /// <summary>
    /// Supplies the cell value for a grid column from the node's OrderData. Other node data leaves
    /// value untouched. Missing dates become empty strings, and column 8 shows "offen" for standing
    /// orders and "einmalig" otherwise.
    /// </summary>
    static void DataGridGetValue(TreeGrid sender, int column, object? nodeData, ref object? value)
    {
        if (nodeData is not OrderData data) return;
        value = column switch
        {
            0 => data.Light,
            1 => data.Id,
            2 => (object?)data.Date ?? "",
            3 => data.Customer,
            4 => data.Lines,
            5 => data.OpenLines,
            6 => data.LateLines,
            7 => (object?)data.NextDate ?? "",
            8 => data.IsStanding ? "offen" : "einmalig",
            _ => "",
        };
    }

    /// <summary>
    /// Drops the header and line tables and unbinds both sources. Afterwards RecordId is null,
    /// CompanyNo is empty, and CurrentDetailRow returns null.
    /// </summary>
    public override void CloseRecord()
    {
        _odSet = null;
        _oSet = null;
        _editorSource.Table = null;
        _detailSource.Table = null;
    }

    /// <summary>
    /// The where argument is either empty or a complete " WHERE (...)" clause. The selected aliases
    /// must match what ToData reads. next_date is the earliest target date among open lines, and
    /// null when no line is open.
    /// </summary>
    private string ListSql(string where)
    {
        var tbl = "orders";
        return "SELECT " + tbl + ".no, " + tbl + ".status, " + tbl + ".date, " + tbl + ".is_standing, "
            + "(SELECT companies.name FROM companies WHERE (companies.no = " + tbl + ".company_no)) AS company_name, "
            + AllLinesSql() + " AS lines_total, "
            + OpenLinesSql() + " AS lines_open, "
            + OpenLinesSql(LateSql()) + " AS lines_late, "
            + OpenLinesSql(DueSql()) + " AS lines_due, "
            + "(SELECT MIN(order_details.target_date) FROM order_details WHERE (order_details.order_no = " + tbl + ".no) "
            + "AND (order_details.cancelled = 0) AND (order_details.closed = 0) AND (order_details.delivered < order_details.quantity)) AS next_date "
            + "FROM " + tbl + @where + ";";
    }

    /// <summary>
    /// Converts one ListSql row through the Dbv helpers. DueLines is filled here, but no grid
    /// column reads it.
    /// </summary>
    private static OrderData ToData(DataRow row)
        => new OrderData
        {
            Id = Dbv.Str(row["no"]),
            State = (DataStatus)Dbv.Int(row["status"]),
            Date = Dbv.Date(row["date"]),
            Customer = Dbv.Str(row["company_name"]),
            IsStanding = Dbv.Int(row["is_standing"]) > 0,
            Lines = Dbv.Int(row["lines_total"]),
            OpenLines = Dbv.Int(row["lines_open"]),
            LateLines = Dbv.Int(row["lines_late"]),
            DueLines = Dbv.Int(row["lines_due"]),
            NextDate = Dbv.Date(row["next_date"]),
        };

    public override void Load(string filter)
    {
        // Clears the loaded order and the grid before the query, so a failed or empty result
        // leaves nothing stale on screen.
        CloseRecord();
        DataGrid.Clear();
        if (Connector == null) return;

        // An empty filter string means all orders; otherwise the filter is wrapped in parentheses
        // after WHERE.
        var table = Connector.OpenQuery(ListSql(filter != "" ? " WHERE (" + filter + ")" : ""));
        // EndUpdate sits in finally, so the grid is unlocked again even if building a row throws.
        DataGrid.BeginUpdate();
        try
        {
            foreach (DataRow row in table.Rows) DataGrid.AddChild(null, ToData(row));
        }
        finally { DataGrid.EndUpdate(); }
        // Focuses and selects the first node only when there is at least one row and no node
        // already has focus.
        if (DataGrid.TotalCount >= 1 && DataGrid.FocusedNode == null)
        {
            DataGrid.FocusedNode = DataGrid.GetFirst();
            DataGrid.SetSelected(DataGrid.FocusedNode, true);
        }
    }

    /// <summary>
    /// Re-runs the list query for the focused order alone and copies the fresh values into the
    /// existing OrderData. The node keeps its place and selection, and Id is not touched. If the
    /// order no longer exists the node is left as it was.
    /// </summary>
    private void RefreshCurrentNode()
    {
        var data = CurrentData;
        if (data == null || Connector == null) return;
        var table = Connector.OpenQuery(ListSql(" WHERE (orders.no = " + Connector.VarToSql(data.Id) + ")"));
        if (table.Rows.Count == 0) return;
        var fresh = ToData(table.Rows[0]);
        data.State = fresh.State;
        data.Date = fresh.Date;
        data.Customer = fresh.Customer;
        data.IsStanding = fresh.IsStanding;
        data.Lines = fresh.Lines;
        data.OpenLines = fresh.OpenLines;
        data.LateLines = fresh.LateLines;
        data.DueLines = fresh.DueLines;
        data.NextDate = fresh.NextDate;
        // Repaints only the focused node so the updated counts and dates appear.
        DataGrid.InvalidateNode(DataGrid.FocusedNode);
    }

    /// <summary>
    /// Runs on each focus change and after saves and status changes. CloseRecord comes first, so
    /// LoadDetails finds no old _odSet, its saved key is empty, and the line cursor is not carried
    /// across orders.
    /// </summary>
    private void DataGridChange()
    {
        CloseRecord();
        if (CurrentData == null || Connector == null) return;
        // Reads the whole orders row plus the customer name, which CustomerBox shows under the
        // alias company_name.
        _oSet = Connector.OpenQuery(
            "SELECT orders.*, "
            + "(SELECT companies.name FROM companies WHERE (companies.no = orders.company_no)) AS company_name "
            + "FROM orders WHERE (orders.no = " + Connector.VarToSql(CurrentData.Id) + ");");
        _editorSource.Table = _oSet;
        ShowHeader();
        LoadDetails();
    }

    private void ShowHeader()
    {
        if (_oSet == null || _oSet.Rows.Count == 0) return;
        // Passes the form, header row 0 and the tag "EditorSource", the same string the bound
        // controls carry in AccessibleDescription.
        DbBinding.Fill(this, _oSet.Rows[0], "EditorSource");
    }

    private void LoadDetails()
    {
        if (CurrentData == null || Connector == null) return;
        // The key must be captured before _odSet is replaced, because CurrentKey reads the old
        // table through the grid's current row.
        var key = CurrentKey();
        _odSet = Connector.OpenQuery(
            "SELECT order_details.*, parts.name AS part_name "
            + "FROM order_details LEFT JOIN parts ON order_details.part_no = parts.no "
            + "WHERE (order_details.order_no = " + Connector.VarToSql(CurrentData.Id) + ") ORDER BY order_details.target_date, order_details.part_no, order_details.unloading_point;");
        // The state columns are not stored in the database. They are computed below for every row
        // and drive both the grid text and the cell colours.
        _odSet.Columns.Add("state", typeof(int));
        _odSet.Columns.Add("state_text", typeof(string));
        var open = 0; var late = 0; var complete = 0; var cancelled = 0;
        var today = DateTime.Today;
        foreach (DataRow row in _odSet.Rows)
        {
            // Derives a line state from quantity, delivered, target date, today and the cancelled
            // and closed flags.
            var stateFactors = OrderState.OfLine(Dbv.Num(row["quantity"]), Dbv.Num(row["delivered"]),
                Dbv.Date(row["target_date"]), today, Dbv.Int(row["cancelled"]) > 0, Dbv.Int(row["closed"]) > 0);
            row["state"] = stateFactors;
            // State 5 gets the missing quantity appended: with quantity 10 and delivered 7 the
            // text ends in " (-3)".
            row["state_text"] = OrderState.Text(stateFactors) + (stateFactors == 5 ? " (-" + Fmt(Dbv.Num(row["quantity"]) - Dbv.Num(row["delivered"])) + ")" : "");
            if (stateFactors == 0) open++;
            else if (stateFactors == 1) late++;
            else if (stateFactors == 3) complete++;
            else if (stateFactors == 4) cancelled++;
        }
        // Marks the filled computed columns as unchanged so the table holds no pending edits.
        _odSet.AcceptChanges();
        _detailSource.Table = _odSet;
        _detailSource.Refresh();
        // The first count leaves out rows counted as state 4, and that state adds its own count
        // only when it is above zero. For example, five rows with one in state 4 show "4
        // Positionen" and "1 storniert".
        SummaryLabel.Text = (_odSet.Rows.Count - cancelled) + " Positionen  ·  " + open + " überfällig  ·  " + late + " bald fällig  ·  " + complete + " erledigt" + (cancelled > 0 ? "  ·  " + cancelled + " storniert" : "");
        // Cursor auf der zuletzt gewählten Position halten
        if (key != "")
            for (var index = 0; index < _odSet.Rows.Count && index < DetailGrid.Rows.Count; index++)
                if (KeyOf(_odSet.Rows[index]) == key) { DetailGrid.CurrentCell = DetailGrid.Rows[index].Cells[0]; break; }
    }

    /// <summary>
    /// Maps the grid's current row index straight to the _odSet row at the same position. It
    /// returns null when there is no current row or the index is outside the table.
    /// </summary>
    private DataRow? CurrentDetailRow()
    {
        var index = DetailGrid.CurrentRow?.Index ?? -1;
        return _odSet != null && index >= 0 && index < _odSet.Rows.Count ? _odSet.Rows[index] : null;
    }

    // Identität einer Position (Artikel, Zieldatum, Abladestelle)
    private static string KeyOf(DataRow row)
        => Dbv.Str(row["part_no"]) + "|" + Dbv.Date(row["target_date"])?.ToString("yyyy-MM-dd") + "|" + Dbv.Str(row["unloading_point"]);

    /// <summary>
    /// Returns an empty string when no line is selected, which makes LoadDetails skip restoring the
    /// cursor.
    /// </summary>
    private string CurrentKey() => CurrentDetailRow() is { } row ? KeyOf(row) : "";

    /// <summary>
    /// Identifies one line of the loaded order by part, target date with the time stripped, and
    /// unloading point. Every line update and duplicate check uses this four-part condition, with
    /// values quoted through VarToSql.
    /// </summary>
    private string KeyWhere(string partNo, DateTime targetDate, string unloadingPoint)
        => "(order_no = " + Connector.VarToSql(RecordId) + ") AND (part_no = " + Connector.VarToSql(partNo) + ") AND (target_date = " + Connector.VarToSql(targetDate.Date) + ") AND (unloading_point = " + Connector.VarToSql(unloadingPoint) + ")";

    /// <summary>
    /// A null target date falls back to today when building the condition.
    /// </summary>
    private string KeyWhere(DataRow row)
        => KeyWhere(Dbv.Str(row["part_no"]), Dbv.Date(row["target_date"]) ?? DateTime.Today, Dbv.Str(row["unloading_point"]));

    /// <summary>
    /// Builds text such as "A1 am dd.MM.yyyy (point)" for prompts and history entries. The
    /// bracketed part is left out when the unloading point is empty.
    /// </summary>
    private static string Describe(DataRow row)
        => Dbv.Str(row["part_no"]) + " am " + Dbv.Date(row["target_date"])?.ToString("dd.MM.yyyy") + (Dbv.Str(row["unloading_point"]) != "" ? " (" + Dbv.Str(row["unloading_point"]) + ")" : "");

    private void DetailGridCellFormatting(object? sender, DataGridViewCellFormattingEventArgs e)
    {
        // Skips header cells and any row index past the end of _odSet, which can occur while the
        // table is being replaced.
        if (_odSet == null || e.RowIndex < 0 || e.RowIndex >= _odSet.Rows.Count || e.CellStyle == null) return;
        var stateFactors = Dbv.Int(_odSet.Rows[e.RowIndex]["state"]);
        // Background by computed state: 0 red, 1 yellow, 3 green, 4 and 5 grey, and white for any
        // other state.
        e.CellStyle.BackColor = stateFactors switch
        {
            0 => Color.FromArgb(255, 192, 192),    // rot
            1 => Color.FromArgb(255, 255, 64),    // gelb
            3 => Color.FromArgb(128, 255, 128),    // grün
            4 or 5 => Color.FromArgb(224, 224, 224),   // grau
            _ => Color.White,
        };
        // Storniert/geschlossen gedimmt, storniert zusätzlich durchgestrichen
        e.CellStyle.ForeColor = stateFactors is 4 or 5 ? Color.Gray : Color.Black;
        // Only state 4 gets the strikeout font; state 5 is greyed but not struck through.
        if (stateFactors == 4)
            e.CellStyle.Font = _strikeFont ??= new Font(DetailGrid.Font, FontStyle.Strikeout);
    }

    // Nur offene Bestellungen (status <= 1) und mit Schreibrecht.
    protected override bool ModifyRecord()
    {
        // Nothing can be edited without a loaded order. Status above 1 is refused with an error
        // before the rights check.
        if (_oSet == null || _oSet.Rows.Count == 0 || Connector == null) return false;
        if (Dbv.Int(_oSet.Rows[0]["status"]) > 1)
        {
            Dialogs.DX_ShowError(Message.OnlyActiveRecordsCanBe);
            return false;
        }
        if (!Connector.UserHasRights(ModuleId.miOrders, ModuleRights.mrUser, true)) return false;
        // Entering edit mode disables the order grid through SetEditing.
        Editing = true;
        return true;
    }

    protected override bool SaveRecord()
    {
        // The WHERE uses the number read before Post, keyed on row 0 of the header.
        if (Connector == null || _oSet == null || _oSet.Rows.Count == 0) return false;
        var where = "no = " + Connector.VarToSql(_oSet.Rows[0]["no"]);
        // Commits the values typed into the bound controls through the editor source.
        _editorSource.Post();
        var state = (DataStatus)Dbv.Int(_oSet.Rows[0]["status"]);
        // The first save of a newly created order moves it to opened; any other status is kept as
        // it is.
        if (state == DataStatus.dsCreated) state = DataStatus.dsOpened;
        // An empty date picker reports DateTime.MinValue, and that is saved as today.
        var date = OrderDateBox.Date == DateTime.MinValue ? DateTime.Today : OrderDateBox.Date;
        Connector.DoUpdate("orders", new[] { "date", "status" }, new object[] { date, (int)state }, where);
        Editing = false;
        // Reloads the header and lines from the database, then refreshes the list node's counts.
        DataGridChange();
        RefreshCurrentNode();
        return true;
    }

    protected override void SetEditing(bool value)
    {
        base.SetEditing(value);
        // While editing, the order grid is disabled. A focus change would run DataGridChange,
        // which drops the loaded header and lines.
        DataGrid.Enabled = !value;
    }

    protected override void InsertRecord()
    {
        // Requires a connector and user rights before the dialog opens.
        if (Connector == null || !Connector.UserHasRights(ModuleId.miOrders, ModuleRights.mrUser, true)) return;
        _createDialog ??= new OrderCreateDialog { Connector = Connector };
        if (!_createDialog.Execute()) return;
        var no = _createDialog.OrderNo;
        // GetCount may return null, which is treated as 0. An existing order number stops the
        // insert with an error.
        if (Convert.ToInt64(Connector.GetCount("*", "orders", "no = " + Connector.VarToSql(no)) ?? 0) > 0)
        {
            Dialogs.DX_ShowError(Message.ThisOrderNumberAlreadyExists);
            return;
        }
        var customer = _createDialog.CustomerNo;
        var cond = "no = " + Connector.VarToSql(customer);
        // The customer's stored addresses are copied into the new order as its starting billing
        // and shipping addresses.
        var billingAddress = Dbv.Str(Connector.GetValue("address", "companies", cond));
        var shippingAddress = Dbv.Str(Connector.GetValue("shipping_address", "companies", cond));
        // A new order is stored with status 0 and today's date.
        Connector.DoInsert("orders",
            new[] { "no", "date", "company_no", "contact_name", "is_standing", "billing_address", "shipping_address", "status" },
            new object[] { no, DateTime.Today, customer, _createDialog.ContactName,
                           _createDialog.IsStanding ? 1 : 0, billingAddress, shippingAddress, 0 });
        // The node is added with the dialog's customer name and zero counts. Its counts stay at
        // zero until RefreshCurrentNode or a reload.
        var node = DataGrid.AddChild(null,
            new OrderData { Id = no, State = DataStatus.dsCreated, Date = DateTime.Today, Customer = _createDialog.CustomerName, IsStanding = _createDialog.IsStanding });
        DataGrid.FocusedNode = node;
        AddUpdate(DataStatus.dsCreated, "");
        // The new order opens directly in edit mode, so its lines can be added.
        Editing = true;
    }

    private void InsertDetailClick()
    {
        if (!Editing || Connector == null || _oSet == null || _oSet.Rows.Count == 0) return;
        _detailDialog ??= new OrderDetailDialog { Connector = Connector };
        // A null row asks the dialog for a new line, offered for the order's customer.
        if (!_detailDialog.Execute(CompanyNo, null)) return;
        var cond = KeyWhere(_detailDialog.PartNo, _detailDialog.TargetDate, _detailDialog.UnloadingPoint);
        // A line with the same part, target date and unloading point in this order is refused,
        // because the key must stay unique for KeyWhere updates.
        if (Convert.ToInt64(Connector.GetCount("*", "order_details", cond) ?? 0) > 0)
        {
            Dialogs.DX_ShowError(Message.ThisItemPartTargetDate);
            return;
        }
        // New lines start with delivered 0 and a date without time, matching what KeyWhere
        // compares against.
        Connector.DoInsert("order_details",
            new[] { "order_no", "part_no", "target_date", "unloading_point", "quantity", "delivered", "comment" },
            new object[] { RecordId, _detailDialog.PartNo, _detailDialog.TargetDate.Date, _detailDialog.UnloadingPoint, _detailDialog.Quantity, 0, _detailDialog.Comment });
        AddUpdate(DataStatus.dsUpdated, "Position " + _detailDialog.PartNo + " am " + _detailDialog.TargetDate.ToString("dd.MM.yyyy"));
        LoadDetails();
        RefreshCurrentNode();
    }

    private void EditDetailClick()
    {
        if (!Editing || Connector == null || _oSet == null || _oSet.Rows.Count == 0) return;
        var row = CurrentDetailRow();
        if (row == null) return;
        // Cancelled or closed lines cannot be edited; the user only gets an info message.
        if (Dbv.Int(row["cancelled"]) > 0 || Dbv.Int(row["closed"]) > 0)
        {
            Dialogs.DX_ShowInfo(Message.ACancelledOrClosedItem);
            return;
        }
        _detailDialog ??= new OrderDetailDialog { Connector = Connector };
        if (!_detailDialog.Execute(CompanyNo, row)) return;
        // Confirmed is read fresh from the database rather than from the loaded row.
        var confirmed = Dbv.Num(Connector.GetValue("confirmed", "order_details", KeyWhere(row)));
        // The quantity may not drop below what is already confirmed: with confirmed 8, entering 6
        // is refused and the message shows 8.
        if (_detailDialog.Quantity < confirmed)
        {
            Dialogs.DX_ShowError(string.Format(Message.TheQuantityMustNotBe, Fmt(confirmed)));
            return;
        }
        // Only quantity and comment change. The key fields stay as they are, so the same KeyWhere
        // still finds the row.
        Connector.DoUpdate("order_details", new[] { "quantity", "comment" }, new object[] { _detailDialog.Quantity, _detailDialog.Comment }, KeyWhere(row));
        LoadDetails();
        RefreshCurrentNode();
    }

    private void CancelDetailClick(bool cancel)
    {
        if (!Editing || Connector == null) return;
        var row = CurrentDetailRow();
        if (row == null) return;
        var description = Describe(row);
        // Does nothing when the line is already in the requested state, for example cancelling a
        // line that is already cancelled.
        if (Dbv.Int(row["cancelled"]) > 0 == cancel) return;
        // Only cancelling asks for confirmation; reversing a cancellation proceeds without a
        // prompt.
        if (cancel && Dialogs.DX_ShowExclamation(string.Format(Message.CancelItem, description)) != DialogResult.Yes) return;
        // Confirmed but undelivered stock goes back to ST before the flag is set. Reversing does
        // not book it back.
        if (cancel) ReturnConfirmed(row);
        Connector.DoUpdate("order_details", new[] { "cancelled" }, new object[] { cancel ? 1 : 0 }, KeyWhere(row));
        AddUpdate(DataStatus.dsUpdated, "Position " + description + (cancel ? " storniert" : ": Storno zurückgenommen"));
        LoadDetails();
        RefreshCurrentNode();
    }

    private void CopyPartClick()
    {
        var row = CurrentDetailRow();
        if (row != null) Clipboard.SetText(Dbv.Str(row["part_no"]));
    }

    /// <summary>
    /// Up to two decimals in the current culture: 2.5 shows as 2.5 or 2,5 depending on culture, and
    /// 3 shows as 3.
    /// </summary>
    private static string Fmt(decimal value) => value.ToString("0.##", CultureInfo.CurrentCulture);

    // Zugesagte, nicht gelieferte Menge zurück ins Lager
    private void ReturnConfirmed(DataRow row)
    {
        // Confirmed and delivered are read fresh from the database so the returned amount reflects
        // current data.
        var where = KeyWhere(row);
        var confirmed = Dbv.Num(Connector.GetValue("confirmed", "order_details", where));
        var delivered = Dbv.Num(Connector.GetValue("delivered", "order_details", where));
        var open = confirmed - delivered;
        // Nothing is moved when delivery has reached or passed the confirmed quantity.
        if (open <= 0) return;
        var stock = new StockService(Connector);
        var partNo = Dbv.Str(row["part_no"]);
        // The move is capped at the balance actually held in CO: with 5 open and a CO balance of
        // 3, only 3 are transferred.
        stock.Transfer(partNo, "CO", "ST", Math.Min(open, stock.Balance(partNo, "CO")));
        // Confirmed is set down to delivered whatever amount moved, so the line keeps no open
        // commitment.
        Connector.DoUpdate("order_details", new[] { "confirmed" }, new object[] { delivered }, where);
    }

    private void BookConfirmClick()
    {
        // Needs only user rights, not edit mode, so commitments can be booked while just browsing.
        if (Connector == null || !Connector.UserHasRights(ModuleId.miOrders, ModuleRights.mrUser, true)) return;
        var row = CurrentDetailRow();
        if (row == null) return;
        // Cancelled or closed lines accept no bookings.
        if (Dbv.Int(row["cancelled"]) > 0 || Dbv.Int(row["closed"]) > 0)
        {
            Dialogs.DX_ShowInfo(Message.NoCommitmentCanBeBooked);
            return;
        }
        var partNo = Dbv.Str(row["part_no"]);
        var where = KeyWhere(row);
        var stock = new StockService(Connector);
        var ordered = Dbv.Num(row["quantity"]);
        var confirmed = Dbv.Num(row["confirmed"]);
        var delivered = Dbv.Num(row["delivered"]);
        // The dialog offers ST and CO with CO fixed on one side, defaulting to ST to CO. Limit
        // caps the quantity by direction: with ordered 10, confirmed 4 and delivered 1, up to 6
        // can go to CO and up to 3 can come back.
        var options = new BookingOptions
        {
            Title = "Zusage buchen",
            Subject = partNo + "  -  " + Describe(row),
            Locations = new[] { "ST", "CO" },
            FixedLocation = "CO",
            DefaultFrom = "ST",
            DefaultTo = "CO",
            Balance = location => stock.Balance(partNo, location),
            Limit = (from, to) => to == "CO" ? Math.Max(0m, ordered - confirmed) : Math.Max(0m, confirmed - delivered),
            Hint = (from, to) => to == "CO"
                ? "bestellt " + Fmt(ordered) + " minus zugesagt " + Fmt(confirmed) + ", und der Bestand in " + from
                : "zugesagt " + Fmt(confirmed) + " minus geliefert " + Fmt(delivered),
        };
        _bookingDialog ??= new BookingDialog { Connector = Connector };
        if (!_bookingDialog.Execute(options)) return;
        var quantity = _bookingDialog.Quantity;
        var toCommitment = _bookingDialog.To == "CO";
        // Quantities are read again after the dialog closes, because the values shown in it came
        // from the loaded row.
        var currentConfirmed = Dbv.Num(Connector.GetValue("confirmed", "order_details", where));
        var currentOrdered = Dbv.Num(Connector.GetValue("quantity", "order_details", where));
        var currentDelivered = Dbv.Num(Connector.GetValue("delivered", "order_details", where));
        // Mengen neu prüfen, sie könnten sich inzwischen geändert haben
        if (!(toCommitment ? quantity <= currentOrdered - currentConfirmed : quantity <= currentConfirmed - currentDelivered)
            || !stock.Transfer(partNo, _bookingDialog.From, _bookingDialog.To, quantity))
        {
            Dialogs.DX_ShowError(Message.TheNumbersHaveChangedIn);
            return;
        }
        // Booking into CO raises confirmed by the quantity, and booking back out of CO lowers it
        // by the same amount.
        Connector.DoUpdate("order_details", new[] { "confirmed" }, new object[] { toCommitment ? currentConfirmed + quantity : currentConfirmed - quantity }, where);
        AddUpdate(DataStatus.dsUpdated, _bookingDialog.From + " → " + _bookingDialog.To + " " + Fmt(quantity) + " " + Describe(row));
        LoadDetails();
        RefreshCurrentNode();
    }

    private void CloseDetailClick()
    {
        // Needs only user rights, not edit mode.
        if (Connector == null || !Connector.UserHasRights(ModuleId.miOrders, ModuleRights.mrUser, true)) return;
        var row = CurrentDetailRow();
        if (row == null) return;
        if (Dbv.Int(row["cancelled"]) > 0 || Dbv.Int(row["closed"]) > 0)
        {
            Dialogs.DX_ShowInfo(Message.TheItemIsAlreadyClosed);
            return;
        }
        var where = KeyWhere(row);
        var ordered = Dbv.Num(row["quantity"]);
        // Delivered and confirmed come from the database, while ordered is taken from the loaded
        // row.
        var delivered = Dbv.Num(Connector.GetValue("delivered", "order_details", where));
        var confirmed = Dbv.Num(Connector.GetValue("confirmed", "order_details", where));
        // With ordered 10, delivered 7 and confirmed 9, the shortfall is 3 and 2 units go back to
        // ST.
        var shortfall = ordered - delivered;
        var returned = Math.Max(0m, confirmed - delivered);
        var text = "Position " + Describe(row) + " schließen?" + Environment.NewLine + Environment.NewLine
            + "Bestellt " + Fmt(ordered) + ", geliefert " + Fmt(delivered)
            + (shortfall > 0 ? " → Fehlmenge " + Fmt(shortfall) + "." : ": vollständig geliefert.");
        if (returned > 0)
            text += Environment.NewLine + Fmt(returned) + " zugesagte, nicht gelieferte Stück gehen zurück nach ST.";
        // Closing happens only after an explicit Yes; the prompt text includes the shortfall and
        // the returned quantity.
        if (Dialogs.ShowDialog(text, MessageBoxButtons.YesNo) != DialogResult.Yes) return;
        // The return to stock runs before the closed flag is written, using the same line key.
        ReturnConfirmed(row);
        Connector.DoUpdate("order_details", new[] { "closed" }, new object[] { 1 }, where);
        AddUpdate(DataStatus.dsUpdated, "Position " + Describe(row) + " geschlossen" + (shortfall > 0 ? ", Fehlmenge " + Fmt(shortfall) : ""));
        LoadDetails();
        RefreshCurrentNode();
    }

    private void PickAddressClick(int kind, AcButton button)
    {
        // Works only in edit mode, because the chosen text lands in a bound memo that SaveRecord
        // later posts.
        if (!Editing || Connector == null || _oSet == null || _oSet.Rows.Count == 0) return;
        // Lists the customer's addresses of the given kind, default entries first and then by
        // label.
        var table = Connector.OpenQuery("SELECT label, address FROM company_addresses WHERE (company_no = " + Connector.VarToSql(CompanyNo) + ") AND (kind = " + kind + ") ORDER BY is_default DESC, label;");
        if (table.Rows.Count == 0)
        {
            Dialogs.DX_ShowInfo(Message.NoAddressesAreStoredFor);
            return;
        }
        var menu = new AcContextMenu();
        foreach (DataRow row in table.Rows)
        {
            var text = Dbv.Str(row["address"]);
            // Each item captures its own text variable declared inside the loop. Choosing an item
            // replaces the memo's whole text.
            menu.Items.Add(Dbv.Str(row["label"]), null, (_, _) => (kind == 0 ? BillingAddressBox : ShippingAddressBox).Text = text);
        }
        // The popup opens just below the button that was clicked.
        menu.Show(button, new Point(0, button.Height));
    }

    /// <summary>
    /// Closing needs an order date and at least one line; cancelled lines count too, since _odSet
    /// holds all rows. Both messages are joined when both checks fail.
    /// </summary>
    private bool Validate(bool showErrorMsg)
    {
        if (_oSet == null || _oSet.Rows.Count == 0) return false;
        var errors = "";
        if (_oSet.Rows[0]["date"] is DBNull) errors += "Es ist kein Bestelldatum angegeben. ";
        if (_odSet == null || _odSet.Rows.Count == 0) errors += "Die Bestellung hat keine Positionen. ";
        if (errors == "") return true;
        if (showErrorMsg) Dialogs.DX_ShowError(errors + "Datensatz kann nicht geschlossen werden. ");
        return false;
    }

    public override bool SetStatus(DataStatus status)
    {
        if (Connector == null || _oSet == null || _oSet.Rows.Count == 0) return false;
        // Every transition requires leader rights, and the dialogs accept only Yes; No and Cancel
        // both abort.
        var current = Dbv.Int(_oSet.Rows[0]["status"]);
        switch (status)
        {
            case DataStatus.dsOpened:
                if (!Connector.UserHasRights(ModuleId.miOrders, ModuleRights.mrLeader, true)) return false;
                // Activation is allowed only from status 0.
                if (current != 0) return false;
                if (Dialogs.ShowDialog(Term.ActivateRecord, MessageBoxButtons.YesNoCancel) != DialogResult.Yes) return false;
                break;
            case DataStatus.dsCancelled:
                if (!Connector.UserHasRights(ModuleId.miOrders, ModuleRights.mrLeader, true)) return false;
                // Cancelling and closing are refused once the status is 2 or higher.
                if (current >= 2) return false;
                if (Dialogs.ShowDialog(Term.CancelRecord, MessageBoxButtons.YesNoCancel) != DialogResult.Yes) return false;
                break;
            case DataStatus.dsClosed:
                if (!Connector.UserHasRights(ModuleId.miOrders, ModuleRights.mrLeader, true)) return false;
                if (current >= 2) return false;
                if (!Validate(true)) return false;
                var data = CurrentData;
                // Open lines trigger an extra warning, based on the OpenLines count cached in the
                // focused node.
                if (data != null && data.OpenLines > 0 && Dialogs.ShowDialog(Message.ThereAreStillOpenItems, MessageBoxButtons.YesNoCancel) != DialogResult.Yes) return false;
                if (Dialogs.ShowDialog(Term.CloseRecord, MessageBoxButtons.YesNoCancel) != DialogResult.Yes) return false;
                break;
            default:
                // Any other requested status is rejected.
                return false;
        }
        var where = "no = " + Connector.VarToSql(_oSet.Rows[0]["no"]);
        // A missing order date is replaced by today when the status is written.
        var date = _oSet.Rows[0]["date"] is DBNull ? DateTime.Today : _oSet.Rows[0]["date"];
        Connector.DoUpdate("orders", new[] { "date", "status" }, new object[] { date, (int)status }, where);
        AddUpdate(status, "Status geändert.");
        // Reloads header, lines and the list node so the new status shows everywhere.
        DataGridChange();
        RefreshCurrentNode();
        return true;
    }

    public override void DeleteRecord(object sender)
    {
        // Orders are never deleted here; the user only sees a message.
        Dialogs.DX_ShowInfo(Message.OrdersAreNotDeletedPlease);
    }

    public override void UpdateItem()
    {
        // Reloads the focused order's header and lines from the database.
        DataGridChange();
    }

    protected override void ViewBoxChanged()
    {
    }

    public override string GetGroupData(int index) => "";

    #endregion

    private void BuildControls()
    {
        // Wraps a control in a borderless panel with the given padding and docking; the control
        // fills the panel's inner area.
        DPanel Framed(string name, Control control, DockStyle dock, int padding, int width, int height)
        {
            var panel = new DPanel { Name = name, Dock = dock, Padding = new Padding(padding), Bordered = false };
            panel.Width = width;
            panel.Height = height;
            control.Dock = DockStyle.Fill;
            panel.Controls.Add(control);
            return panel;
        }

        // Scales from a 96 DPI layout. SuspendLayout and ResumeLayout(false) batch the layout work
        // while all controls are built.
        AutoScaleDimensions = new SizeF(96f, 96f);
        AutoScaleMode = AutoScaleMode.Dpi;
        SuspendLayout();
        ClientSize = new Size(1004, 536);
        Text = Term.Orders;
        ModuleImages = ImageLists.Load("dalretec.orders.main.ModuleImages");

        ClientPanel = new DPanel { Name = "ClientPanel" };
        ClientPanel.SetBounds(0, 42, 1004, 494);
        ClientPanel.Dock = DockStyle.Fill;
        ClientPanel.Text = "ClientPanel";
        ClientPanel.TabIndex = 0;

        DataSplitter = new AcSplitter { Name = "DataSplitter" };
        DataSplitter.SetBounds(1, 72, 1002, 7);
        DataSplitter.Dock = DockStyle.Bottom;
        DataSplitter.Height = 7;

        // The editor area docks to the bottom under DataSplitter, and the list area fills the
        // space above.
        EditorPage = new DCategoryGroup { Name = "EditorPage" };
        EditorPage.SetBounds(1, 79, 1002, 414);
        EditorPage.Dock = DockStyle.Bottom;
        EditorPage.HeaderHeight = 36;
        EditorPage.TabIndex = 0;

        // Info
        InfoSheet = new DCategoryPanel { Name = "InfoSheet" };
        InfoSheet.Order = 624;
        InfoSheet.ExpandedHeight = 100;
        InfoSheet.Text = Term.Info;
        InfoSheet.TabIndex = 0;
        CommentBox = new AcDBMemo { Name = "CommentBox" };
        CommentBox.SetBounds(8, 8, 965, 146);
        // Binds to the orders column "comment". The "EditorSource" tag marks it for filling by
        // ShowHeader.
        CommentBox.DataField = "comment";
        CommentBox.AccessibleDescription = "EditorSource";
        CommentBox.TabIndex = 0;
        InfoSheet.Body.Controls.Add(Framed("CommentBox_Margin", CommentBox, DockStyle.Fill, 8, 981, 162));

        // Positionen
        DetailSheet = new DCategoryPanel { Name = "DetailSheet" };
        DetailSheet.Order = 384;
        DetailSheet.ExpandedHeight = 260;
        DetailSheet.Text = Term.Items;
        DetailSheet.TabIndex = 1;
        DetailGrid = new AcDBGrid { Name = "DetailGrid" };
        DetailGrid.SetBounds(8, 8, 965, 186);
        // The line grid uses a 9-point version of the form's font, which the strikeout font is
        // later derived from.
        DetailGrid.Font = new Font(Font.FontFamily, 9f, FontStyle.Regular, GraphicsUnit.Point);
        DetailGrid.TabIndex = 0;
        DetailSheet.Body.Controls.Add(Framed("DetailGrid_Margin", DetailGrid, DockStyle.Fill, 8, 981, 202));

        // Adressen
        AddressPanel = new DCategoryPanel { Name = "AddressPanel" };
        AddressPanel.Order = 217;
        AddressPanel.ExpandedHeight = 167;
        AddressPanel.Text = Term.Addresses;
        AddressPanel.TabIndex = 2;
        Label8 = new AcLabel { Name = "Label8" };
        Label8.SetBounds(8, 11, 150, 15);
        Label8.AutoSize = true;
        Label8.Text = Term.BillingAddressDefault;
        Label10 = new AcLabel { Name = "Label10" };
        Label10.SetBounds(360, 11, 150, 15);
        Label10.AutoSize = true;
        Label10.Text = Term.DeliveryAddressDefault;
        PickBillingButton = new AcButton { Name = "PickBillingButton" };
        PickBillingButton.SetBounds(215, 6, 134, 22);
        PickBillingButton.Text = Command.Select2;
        PickBillingButton.TabIndex = 2;
        PickShippingButton = new AcButton { Name = "PickShippingButton" };
        PickShippingButton.SetBounds(591, 6, 134, 22);
        PickShippingButton.Text = Command.Select2;
        PickShippingButton.TabIndex = 3;
        BillingAddressBox = new AcDBMemo { Name = "BillingAddressBox" };
        BillingAddressBox.SetBounds(8, 32, 341, 89);
        BillingAddressBox.DataField = "billing_address";
        BillingAddressBox.AccessibleDescription = "EditorSource";
        BillingAddressBox.TabIndex = 0;
        ShippingAddressBox = new AcDBMemo { Name = "ShippingAddressBox" };
        ShippingAddressBox.SetBounds(360, 32, 365, 89);
        ShippingAddressBox.DataField = "shipping_address";
        ShippingAddressBox.AccessibleDescription = "EditorSource";
        ShippingAddressBox.TabIndex = 1;
        AddressPanel.Body.Controls.Add(Label8);
        AddressPanel.Body.Controls.Add(Label10);
        AddressPanel.Body.Controls.Add(PickBillingButton);
        AddressPanel.Body.Controls.Add(PickShippingButton);
        AddressPanel.Body.Controls.Add(BillingAddressBox);
        AddressPanel.Body.Controls.Add(ShippingAddressBox);

        // Kopfdaten
        BaseSheet = new DCategoryPanel { Name = "BaseSheet" };
        BaseSheet.Order = 0;
        BaseSheet.ExpandedHeight = 217;
        BaseSheet.Text = Term.HeaderData;
        BaseSheet.TabIndex = 3;
        Label1 = new AcLabel { Name = "Label1" };
        Label1.SetBounds(8, 11, 60, 15);
        Label1.AutoSize = true;
        Label1.Text = Term.OrderNo;
        Label4 = new AcLabel { Name = "Label4" };
        Label4.SetBounds(184, 11, 37, 15);
        Label4.AutoSize = true;
        Label4.Text = Term.Date;
        Label6 = new AcLabel { Name = "Label6" };
        Label6.SetBounds(360, 11, 36, 15);
        Label6.AutoSize = true;
        Label6.Text = Term.Customer;
        Label2 = new AcLabel { Name = "Label2" };
        Label2.SetBounds(8, 67, 50, 15);
        Label2.AutoSize = true;
        Label2.Text = Term.Orderer;
        OrderNoBox = new AcDBEdit { Name = "OrderNoBox" };
        OrderNoBox.SetBounds(8, 32, 160, 23);
        OrderNoBox.DataField = "no";
        OrderNoBox.AccessibleDescription = "EditorSource";
        // The order number is read-only; it is the key in every orders and order_details
        // condition.
        OrderNoBox.ReadOnly = true;
        OrderNoBox.TabIndex = 0;
        OrderDateBox = new AcDBDatePicker { Name = "OrderDateBox" };
        OrderDateBox.SetBounds(184, 32, 160, 23);
        OrderDateBox.DataField = "date";
        OrderDateBox.AccessibleDescription = "EditorSource";
        OrderDateBox.TabIndex = 1;
        CustomerBox = new AcDBEdit { Name = "CustomerBox" };
        CustomerBox.SetBounds(360, 32, 365, 23);
        // company_name is a subquery alias in the header query rather than an orders column, so
        // this box is read-only.
        CustomerBox.DataField = "company_name";
        CustomerBox.AccessibleDescription = "EditorSource";
        CustomerBox.ReadOnly = true;
        CustomerBox.TabIndex = 2;
        ContactNameBox = new AcDBEdit { Name = "ContactNameBox" };
        ContactNameBox.SetBounds(8, 88, 336, 23);
        ContactNameBox.DataField = "contact_name";
        ContactNameBox.AccessibleDescription = "EditorSource";
        ContactNameBox.TabIndex = 3;
        StandingBox = new AcDBCheckBox { Name = "StandingBox" };
        StandingBox.SetBounds(360, 90, 365, 17);
        StandingBox.Text = Term.OpenOrderNumberOngoingReorder;
        StandingBox.DataField = "is_standing";
        StandingBox.AccessibleDescription = "EditorSource";
        StandingBox.TabIndex = 4;
        SummaryLabel = new AcLabel { Name = "SummaryLabel" };
        SummaryLabel.SetBounds(8, 135, 717, 15);
        SummaryLabel.AutoSize = true;
        SummaryLabel.Text = "";
        BaseSheet.Body.Controls.Add(Label1);
        BaseSheet.Body.Controls.Add(Label2);
        BaseSheet.Body.Controls.Add(Label4);
        BaseSheet.Body.Controls.Add(Label6);
        BaseSheet.Body.Controls.Add(OrderNoBox);
        BaseSheet.Body.Controls.Add(OrderDateBox);
        BaseSheet.Body.Controls.Add(CustomerBox);
        BaseSheet.Body.Controls.Add(ContactNameBox);
        BaseSheet.Body.Controls.Add(StandingBox);
        BaseSheet.Body.Controls.Add(SummaryLabel);

        EditorPage.Controls.Add(InfoSheet);
        EditorPage.Controls.Add(DetailSheet);
        EditorPage.Controls.Add(AddressPanel);
        EditorPage.Controls.Add(BaseSheet);

        // Oberer Bereich: Liste und Zusatzseiten
        UpperPanel = new DPanel { Name = "UpperPanel" };
        UpperPanel.SetBounds(1, 1, 1002, 71);
        UpperPanel.Dock = DockStyle.Fill;
        UpperPanel.Text = "UpperPanel";
        UpperPanel.TabIndex = 1;

        DetailSplitter = new AcSplitter { Name = "DetailSplitter" };
        DetailSplitter.SetBounds(633, 1, 8, 69);
        DetailSplitter.Dock = DockStyle.Right;
        DetailSplitter.Width = 8;

        ExtraPage = new AcPageControl { Name = "ExtraPage" };
        ExtraPage.SetBounds(641, 1, 360, 69);
        ExtraPage.Dock = DockStyle.Right;
        ExtraPage.TabIndex = 0;

        FilterPage = new AcTabPage { Name = "FilterPage" };
        FilterPage.Text = Term.Filter2;
        FilterFrame_ = new FilterFrame { Name = "FilterFrame" };
        FilterFrame_.SetBounds(0, 0, 352, 27);
        FilterFrame_.Dock = DockStyle.Fill;
        FilterFrame_.TabIndex = 0;
        FilterPage.Controls.Add(FilterFrame_);

        ObjectPage = new AcTabPage { Name = "ObjectPage" };
        ObjectPage.Text = Term.Attachments;
        ObjectFrame_ = new ObjectFrame { Name = "ObjectFrame" };
        ObjectFrame_.SetBounds(0, 0, 352, 27);
        ObjectFrame_.Dock = DockStyle.Fill;
        ObjectFrame_.Font = new Font(Font.FontFamily, 8.25f, FontStyle.Regular, GraphicsUnit.Point);
        ObjectFrame_.TabIndex = 0;
        ImageList = ImageLists.Load("dalretec.orders.main.ImageList");
        ObjectPage.Controls.Add(ObjectFrame_);

        HistoryPage = new AcTabPage { Name = "HistoryPage" };
        HistoryPage.Text = Term.History;
        HistoryFrame_ = new HistoryFrame { Name = "HistoryFrame" };
        HistoryFrame_.SetBounds(0, 0, 352, 27);
        HistoryFrame_.Dock = DockStyle.Fill;
        HistoryFrame_.Font = new Font(Font.FontFamily, 8.25f, FontStyle.Regular, GraphicsUnit.Point);
        HistoryFrame_.TabIndex = 0;
        HistoryPage.Controls.Add(HistoryFrame_);

        MediaPage = new AcTabPage { Name = "MediaPage" };
        MediaPage.Text = Term.Media;
        MediaFrame_ = new MediaFrame { Name = "MediaFrame" };
        MediaFrame_.SetBounds(0, 0, 352, 27);
        MediaFrame_.Dock = DockStyle.Fill;
        MediaFrame_.Font = new Font(Font.FontFamily, 8.25f, FontStyle.Regular, GraphicsUnit.Point);
        MediaFrame_.TabIndex = 0;
        MediaPage.Controls.Add(MediaFrame_);

        ReportPage = new AcTabPage { Name = "ReportPage" };
        ReportPage.Text = Command.Reports;
        ReportFrame_ = new ReportFrame { Name = "ReportFrame" };
        ReportFrame_.SetBounds(0, 0, 352, 27);
        ReportFrame_.Dock = DockStyle.Fill;
        ReportFrame_.TabIndex = 0;
        ImageLst = ImageLists.Load("dalretec.orders.main.ImageLst");
        ReportPage.Controls.Add(ReportFrame_);

        ExtraPage.TabPages.Add(FilterPage);
        ExtraPage.TabPages.Add(ObjectPage);
        ExtraPage.TabPages.Add(HistoryPage);
        ExtraPage.TabPages.Add(MediaPage);
        ExtraPage.TabPages.Add(ReportPage);

        GridPages = new AcPageControl { Name = "GridPages" };
        GridPages.SetBounds(1, 1, 632, 69);
        GridPages.Dock = DockStyle.Fill;
        GridPages.TabIndex = 1;
        DataGridPage = new AcTabPage { Name = "DataGridPage" };
        DataGridPage.Text = "Datagrid";
        // Only created here. The constructor sets up its columns, sorting and events after
        // BuildControls returns.
        DataGrid = new TreeGrid { Name = "DataGrid" };
        DataGrid.SetBounds(0, 0, 624, 39);
        DataGrid.Dock = DockStyle.Fill;
        DataGrid.TabIndex = 0;
        DataGridPage.Controls.Add(DataGrid);
        GridPages.TabPages.Add(DataGridPage);

        UpperPanel.Controls.Add(GridPages);
        UpperPanel.Controls.Add(DetailSplitter);
        UpperPanel.Controls.Add(ExtraPage);
        ClientPanel.Controls.Add(UpperPanel);
        ClientPanel.Controls.Add(DataSplitter);
        ClientPanel.Controls.Add(EditorPage);

        // Kopfzeile
        HeaderPanel = new DPanel { Name = "HeaderPanel" };
        HeaderPanel.SetBounds(0, 0, 1004, 42);
        HeaderPanel.Dock = DockStyle.Top;
        HeaderPanel.Text = "HeaderPanel";
        HeaderPanel.ShowCaption = false;
        HeaderPanel.TabIndex = 1;

        Icon = new AcPictureBox { Name = "Icon" };
        Icon.SetBounds(4, 4, 32, 34);
        Icon.Dock = DockStyle.Fill;
        Icon.SizeMode = PictureBoxSizeMode.Zoom;
        Icon.Image = ImageLists.LoadPicture("dalretec.orders.main.Icon");

        Title = new AcLabel { Name = "Title" };
        Title.SetBounds(46, 9, 92, 25);
        Title.AutoSize = false;
        Title.Dock = DockStyle.Fill;
        Title.Font = new Font(Font.FontFamily, 12f, FontStyle.Bold, GraphicsUnit.Point);
        Title.Text = Term.Orders;

        ViewBox = new AcComboBox { Name = "ViewBox" };
        ViewBox.SetBounds(152, 8, 181, 23);
        ViewBox.Dock = DockStyle.Fill;
        ViewBox.TabIndex = 0;

        LayoutButton = new AcButton { Name = "LayoutButton" };
        LayoutButton.SetBounds(643, 4, 176, 34);
        LayoutButton.Dock = DockStyle.Fill;
        LayoutButton.Text = Command.ChangeLayout;
        LayoutButton.TabIndex = 1;

        EditButton = new AcButton { Name = "EditButton" };
        EditButton.SetBounds(825, 4, 175, 34);
        EditButton.Dock = DockStyle.Fill;
        EditButton.Text = Command.Edit2;
        EditButton.ImageIndex = 0;
        EditButton.Images = ModuleImages;
        EditButton.TabIndex = 2;

        RefreshButton = new AcButton { Name = "RefreshButton" };
        RefreshButton.SetBounds(599, 4, 38, 34);
        RefreshButton.Dock = DockStyle.Fill;
        RefreshButton.Glyph = ImageLists.LoadGlyph("dalretec.orders.main.RefreshButton", 2);
        RefreshButton.GlyphFrames = 2;
        RefreshButton.TabIndex = 3;

        // WinForms docks controls added later first. EditButton is therefore rightmost, then
        // LayoutButton, then RefreshButton, which matches their bounds.
        HeaderPanel.Controls.Add(Framed("RefreshButton_Margin", RefreshButton, DockStyle.Right, 3, 44, 40));
        HeaderPanel.Controls.Add(Framed("LayoutButton_Margin", LayoutButton, DockStyle.Right, 3, 182, 40));
        HeaderPanel.Controls.Add(Framed("EditButton_Margin", EditButton, DockStyle.Right, 3, 181, 40));
        HeaderPanel.Controls.Add(Framed("ViewBox_Margin", ViewBox, DockStyle.Left, 7, 195, 37));

        // The margin panel grows and shrinks with the title label inside it, instead of filling
        // like the other framed controls.
        var titleMargin = new DPanel { Name = "Title_Margin", Dock = DockStyle.Left, Padding = new Padding(7, 8, 7, 7), Bordered = false };
        titleMargin.Width = 106;
        titleMargin.Height = 40;
        titleMargin.AutoSize = true;
        titleMargin.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        // Replaces the fill docking set earlier, so the label sizes to its text at a fixed offset.
        Title.AutoSize = true;
        Title.Margin = Padding.Empty;
        Title.Dock = DockStyle.None;
        Title.Location = new Point(7, 8);
        titleMargin.Controls.Add(Title);
        HeaderPanel.Controls.Add(titleMargin);

        // Added last among the left-docked controls, the icon docks first and sits at the far
        // left, ahead of the title and the view box.
        HeaderPanel.Controls.Add(Framed("Icon_Margin", Icon, DockStyle.Left, 3, 38, 40));

        // HeaderPanel is added after ClientPanel, so it docks to the top first and ClientPanel
        // fills the rest.
        Controls.Add(ClientPanel);
        Controls.Add(HeaderPanel);
        ResumeLayout(false);
    }
}
