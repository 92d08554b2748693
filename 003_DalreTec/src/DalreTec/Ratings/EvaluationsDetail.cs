/*
 * Loads complaints for one vendor, date range and customer into a flat grid, lets the user edit
 * only the reported quantity, and writes changed values back on OK. Execute must set the query
 * fields before Load reads them. Load keeps a baseline copy of each reported value, and Save
 * compares against it so that only changed rows are updated. TotalRated sums the grid's current
 * values, saved or not.
 */
using Zentevik.Connector;
using Zentevik.Controls;
using DalreTec.Base;
using static DalreTec.Base.Res;

namespace DalreTec.Ratings;

/// <summary>
/// Dialog zur Eingabe der für die Bewertung relevanten Mengen je Lieferant + Zeitraum.
/// </summary>
public partial class EvaluationsDetail : BaseDialog
{
    /// <summary>
    /// Set by Execute before Load runs. If Load ran earlier, it would query with default dates, an
    /// empty vendor and customer 0.
    /// </summary>
    private DateTime _dateFrom;
    private DateTime _dateTo;
    private uint _customerId;
    private string _vendorNo = "";
    private int _deliveredQty;
    private bool _readOnly;

    /// <summary>Kundenreklamation-Gesamtmenge über alle Treenodes (live).</summary>
    public int TotalRated
    {
        get
        {
            // Only top-level siblings are walked. That is enough because Load adds every row as a
            // root node. Unsaved edits count too: rows showing 3 and 5 give 8.
            var t = 0;
            for (var node = DataGrid.GetFirst(); node != null; node = node.NextSibling)
                if (node.GetData() is EvaluationsDetailData nd)
                    t += nd.QuantityReported;
            return t;
        }
    }

    /// <summary>Eingegebene Lieferungsanzahl (Feld).</summary>
    public int DeliveredQty => _deliveredQty;

    /// <summary>True schaltet den Dialog in den Lesemodus.</summary>
    public bool ReadOnly { get => _readOnly; set => SetReadOnly(value); }

    public EvaluationsDetail()
    {
        BuildControls();

        // The column order fixes the indices used by DataGridGetValue. Only the last column, index
        // 6, is editable, and it is the only one DataGridSetValue accepts.
        DataGrid.Options = TreeGridOptions.toHeader |
            TreeGridOptions.toGridLines | TreeGridOptions.toRowSelect;
        DataGrid.AddColumn(Term.ComplaintNo2, 140, DX_DisplayFormat.dfText, AcControlOptions.coReadOnly);
        DataGrid.AddColumn(Term.Date, 90, DX_DisplayFormat.dfDate, AcControlOptions.coReadOnly);
        DataGrid.AddColumn(Term.ReferenceNo, 160, DX_DisplayFormat.dfText, AcControlOptions.coReadOnly);
        DataGrid.AddColumn(Term.Description2, 240, DX_DisplayFormat.dfText, AcControlOptions.coReadOnly);
        DataGrid.AddColumn(Term.RTV, 90, DX_DisplayFormat.dfInteger, AcControlOptions.coReadOnly);
        DataGrid.AddColumn(Term.NOK2, 90, DX_DisplayFormat.dfInteger, AcControlOptions.coReadOnly);
        DataGrid.AddColumn(Term.REP, 90, DX_DisplayFormat.dfInteger, AcControlOptions.coEdit);

        DataGrid.OnGetValue += DataGridGetValue;
        DataGrid.OnSetValue += DataGridSetValue;

        // Save runs before DialogResult is set, so edits are written and _deliveredQty is
        // refreshed before the dialog closes.
        YesButton.Click += (_, _) => { Save(); DialogResult = DialogResult.OK; };

        var menu = new AcContextMenu();
        var miOpenRma = new AcMenuItem("RMA öffnen");
        miOpenRma.Click += (_, _) => OpenRma();
        menu.Items.Add(miOpenRma);
        DataGrid.ContextMenuStrip = menu;

        KeyPreview = true;
        // Escape closes without calling Save, so grid edits and the quantity field are discarded.
        KeyDown += (_, e) => { if (e.KeyCode == Keys.Escape) Close(); };
    }

    /// <summary>Öffnet den Dialog (modal) und gibt true bei OK zurück.</summary>
    public bool Execute(string vendorNo, DateTime dateFrom, DateTime dateTo, uint customerId, int deliveredQty)
    {
        _vendorNo = vendorNo;
        _dateFrom = dateFrom;
        _dateTo = dateTo;
        _customerId = customerId;
        _deliveredQty = deliveredQty;

        Load();

        // With no connector, the null-conditional gives null, its negation stays null, and ??
        // makes Locked true. Otherwise Locked is the inverse of the rights check.
        Locked = !Connector?.UserHasRights(ModuleId.miCompanies, ModuleRights.mrUser, true) ?? true;

        var res = ShowDialog();
        // Both OK and Yes count as confirmation.
        return res is DialogResult.OK or DialogResult.Yes;
    }

    private void Load()
    {
        DataGrid.Clear();
        // Without a connector the grid stays empty and QuantityBox keeps its previous text.
        if (Connector is null) return;

        var fromSql = Connector.VarToSql(_dateFrom);
        var toSql = Connector.VarToSql(_dateTo);
        var customerIdStr = _customerId.ToString();

        // The sub-selects sum the part quantities per issue. The COUNT condition keeps only issues
        // linked to at least one program of the given customer's corporation. Status is limited to
        // 1 through 2.
        var df = Connector.OpenQuery(
            "SELECT no, date, reference_no, title, " +
            "(SELECT SUM(issue_parts.rejected) FROM issue_parts WHERE (issue_parts.issue_no = issues.no)) AS rejected, " +
            "(SELECT SUM(issue_parts.detected) FROM issue_parts WHERE (issue_parts.issue_no = issues.no)) AS detected, " +
            "reported " +
            $"FROM issues WHERE (issues.company_no = {Connector.VarToSql(_vendorNo)}) AND (issues.date BETWEEN {fromSql} AND {toSql}) AND (issues.status BETWEEN 1 AND 2) " +
            $"AND ((SELECT COUNT(*) FROM issue_programs INNER JOIN programs ON issue_programs.program_no = programs.no WHERE (issue_programs.issue_no = issues.no) AND (programs.corporation_id = {customerIdStr})) > 0) " +
            "ORDER BY date;");

        foreach (System.Data.DataRow dr in df.Rows)
        {
            var d = new EvaluationsDetailData
            {
                ComplaintNo = Convert.ToString(dr["no"]) ?? "",
                ComplaintDate = dr["date"] is DBNull ? DateTime.MinValue : Convert.ToDateTime(dr["date"]),
                ComplaintReference = Convert.ToString(dr["reference_no"]) ?? "",
                ComplaintTitle = Convert.ToString(dr["title"]) ?? "",
                QuantityReturned = dr["rejected"] is DBNull ? 0 : Convert.ToInt32(dr["rejected"]),
                QuantityRejected = dr["detected"] is DBNull ? 0 : Convert.ToInt32(dr["detected"]),
                QuantityReported = dr["reported"] is DBNull ? 0 : Convert.ToInt32(dr["reported"]),
                QuantityReportedOld = dr["reported"] is DBNull ? 0 : Convert.ToInt32(dr["reported"])
            };
            // A null parent makes each row a root node, which the sibling walks in TotalRated and
            // Save rely on.
            DataGrid.AddChild(null, d);
        }

        QuantityBox.Text = _deliveredQty.ToString();
    }

    private void Save()
    {
        if (Connector is null) return;

        for (var node = DataGrid.GetFirst(); node != null; node = node.NextSibling)
        {
            if (node.GetData() is not EvaluationsDetailData d) continue;
            // Unchanged rows are skipped. A value loaded as 4 and edited back to 4 issues no
            // update.
            if (d.QuantityReported == d.QuantityReportedOld) continue;

            Connector.DoUpdate("issues", new[] { "reported" }, new object[] { d.QuantityReported }, $"issues.no = {Connector.VarToSql(d.ComplaintNo)}");
            // Resetting the baseline keeps a repeated Save from rewriting the same value.
            d.QuantityReportedOld = d.QuantityReported;
        }

        // Non-numeric text keeps the previous quantity. "12" sets 12, while "abc" leaves the value
        // unchanged.
        _deliveredQty = int.TryParse(QuantityBox.Text, out var q) ? q : _deliveredQty;
    }

    private void SetReadOnly(bool readOnly)
    {
        // Repeating the current mode does nothing.
        if (readOnly == _readOnly) return;
        QuantityBox.ReadOnly = readOnly;
        DataGrid.Enabled = !readOnly;
        _readOnly = readOnly;
    }

    private static void DataGridGetValue(TreeGrid sender, int column, object? nodeData, ref object? value)
    {
        if (nodeData is not EvaluationsDetailData d) return;

        // The indices follow the AddColumn order in the constructor. Unknown columns show null.
        value = column switch
        {
            0 => d.ComplaintNo,
            1 => d.ComplaintDate,
            2 => d.ComplaintReference,
            3 => d.ComplaintTitle,
            4 => d.QuantityReturned,
            5 => d.QuantityRejected,
            6 => d.QuantityReported,
            _ => null
        };
    }

    private static void DataGridSetValue(TreeGrid sender, int column, object? nodeData, object? value)
    {
        // Empty or unparseable input becomes 0. "x" stores 0, and "7" stores 7.
        if (column == 6 && nodeData is EvaluationsDetailData d)
            d.QuantityReported = int.TryParse(Convert.ToString(value), out var i) ? i : 0;
    }

    private void OpenRma()
    {
        var node = DataGrid.FocusedNode;
        // Returns silently when no row is focused.
        if (node?.GetData() is not EvaluationsDetailData d) return;

        // The complaint's reference number is appended directly. An empty reference opens the bare
        // base path.
        var url = "https://rma-search.example/#!/summaryRMA/" + d.ComplaintReference;
        Shell.Open(url);
    }
}
