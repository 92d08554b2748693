/*
 * Selecting a customer runs LoadRatings, which fills the rating list and calls LoadRating.
 * LoadRating puts one EvaluationsData object per rating_details row into _data and adds the same
 * objects to all three grids. Each grid reads its cells through RatingColumn delegates, so a
 * change to an object shows on every page after Invalidate. _loading keeps the combo handlers
 * quiet while the lists are refilled. New, Refresh, Complete, Remove and the detail dialog all
 * require an open rating, and all but the detail view also require MayEdit. Calculate writes the
 * figures back to rating_details.
 */
using System.Data;
using Zentevik.Connector;
using Zentevik.Controls;
using DalreTec.Base;
using static DalreTec.Base.Res;
using Message = DalreTec.Base.Res.Message;

namespace DalreTec.Ratings;

/// <summary>
/// Lieferantenbewertung je Kunde (corporations) und Zeitraum: listet die Bewertungen (ratings), legt eine neue an,
/// berechnet die Kennzahlen ihrer Lieferanten (rating_details) aus den Reklamationen und zeigt sie auf drei Seiten
/// (Übersicht, Reklamationen, Abzüge). Doppelklick öffnet die Details eines Lieferanten (Liefermenge, gemeldete Mengen).
/// Eine abgeschlossene Bewertung ist gesperrt; eine neue kann erst nach dem Abschluss der vorigen angelegt werden.
/// </summary>
public partial class EvaluationsDialog : BaseDialog
{
    // ratings.status
    private const int RatingOpen = (int)DataStatus.dsOpened;
    /// <summary>
    /// Compared with ratings.status to decide whether a rating is locked.
    /// </summary>
    private const int RatingClosed = (int)DataStatus.dsClosed;

    /// <summary>
    /// One grid column: its caption, width and format, and a delegate that reads the cell value
    /// from a row object.
    /// </summary>
    private sealed class RatingColumn
    {
        public string Caption = "";
        public int Width;
        public DX_DisplayFormat Format;
        public Func<EvaluationsData, object> Value = _ => null;
    }

    /// <summary>
    /// The rows of the loaded rating. Calculate with "" works on this very list, and RemoveSupplier
    /// removes from it.
    /// </summary>
    private readonly List<EvaluationsData> _data = new();
    private readonly AcContextMenu _dataMenu = new();
    /// <summary>
    /// BuildGrid indexes this array by the page constants, and ActiveGrid indexes it by the
    /// selected tab. Both therefore follow the tab order MainGrid, RejectsGrid, PenaltiesGrid.
    /// </summary>
    private TreeGrid[] _grids = [];
    /// <summary>
    /// Created on the first ShowDetail and reused afterwards.
    /// </summary>
    private EvaluationsDetail? _detail;
    /// <summary>
    /// The row last focused in the active grid; RatingPageChange uses it to focus the same supplier
    /// on another page.
    /// </summary>
    private EvaluationsData? _focused;
    /// <summary>
    /// 0 means no customer is selected or no rating is loaded.
    /// </summary>
    private uint _customerId;
    private uint _ratingId;
    /// <summary>
    /// The period of the loaded rating, used by Calculate and ShowDetail.
    /// </summary>
    private DateTime _dateFrom;
    private DateTime _dateTo;
    /// <summary>
    /// True when the loaded rating is closed; it disables Refresh, Complete and Remove and makes
    /// the detail dialog read-only.
    /// </summary>
    private bool _closed;
    /// <summary>
    /// While true, the SelectedIndexChanged handlers skip reloading; the code that refills a list
    /// calls the loader itself afterwards.
    /// </summary>
    private bool _loading;

    public EvaluationsDialog()
    {
        BuildControls();

        // This must be set before BuildGrid, which looks up its grid in this array.
        _grids = [MainGrid, RejectsGrid, PenaltiesGrid];
        BuildGrid(EvaluationConst.E_PAGE_MAIN, [
            Col(Term.DeliveryQuantity, 100, DX_DisplayFormat.dfInteger, d => d.Received),
            Col(Term.IPPM, 80, DX_DisplayFormat.dfInteger, d => d.PPM),
            Col(Term.RPPM, 80, DX_DisplayFormat.dfInteger, d => d.RPPM),
            Col(Term.Perf, 80, DX_DisplayFormat.dfInteger, d => d.Performance),
            Col(Term.Perf3M, 80, DX_DisplayFormat.dfInteger, d => d.Performance3M)]);
        BuildGrid(EvaluationConst.E_PAGE_REJECTS, [
            Col(Term.DeliveryQuantity, 100, DX_DisplayFormat.dfInteger, d => d.Received),
            Col(Term.NOK2, 80, DX_DisplayFormat.dfInteger, d => d.Detected),
            Col(Term.RTV, 80, DX_DisplayFormat.dfInteger, d => d.Rejected),
            Col(Term.REP, 80, DX_DisplayFormat.dfInteger, d => d.Reported),
            Col(Term.IPPM, 80, DX_DisplayFormat.dfInteger, d => d.PPM),
            Col(Term.RPPM, 80, DX_DisplayFormat.dfInteger, d => d.RPPM)]);
        BuildGrid(EvaluationConst.E_PAGE_PENALTIES, [
            Col(Term.SMRRs, 70, DX_DisplayFormat.dfInteger, d => d.CountSMMR),
            Col(Term.DMRs, 70, DX_DisplayFormat.dfInteger, d => d.CountDMR),
            Col(Term.N8DMissing, 80, DX_DisplayFormat.dfInteger, d => d.MissingDocs),
            Col(Term.N8DLate, 80, DX_DisplayFormat.dfInteger, d => d.DelayedDocs),
            Col(Term.N8DRating, 90, DX_DisplayFormat.dfInteger, d => d.DocsContent),
            Col(Term.Hours, 70, DX_DisplayFormat.dfInteger, d => d.HoursSorted),
            Col(Term.Perf, 70, DX_DisplayFormat.dfInteger, d => d.Performance)]);

        var detailItem = new AcMenuItem { Text = Term.Details };
        var removeItem = new AcMenuItem { Text = Term.Remove };
        detailItem.Click += (_, _) => ShowDetail();
        removeItem.Click += (_, _) => RemoveSupplier();
        _dataMenu.Items.AddRange(new ToolStripItem[] { detailItem, removeItem });
        // Menu entries are enabled when the menu opens, from the current focus and lock state.
        _dataMenu.Opening += (_, _) =>
        {
            detailItem.Enabled = FocusedData != null;
            removeItem.Enabled = FocusedData != null && !_closed;
        };

        // A new customer loads its ratings and selects the newest (selectId 0).
        CustomerBox.SelectedIndexChanged += (_, _) => { if (!_loading) LoadRatings(0); };
        RatingBox.SelectedIndexChanged += (_, _) => { if (!_loading) LoadRating(); };
        RatingPage.SelectedIndexChanged += (_, _) => RatingPageChange();
        NewButton.Click += (_, _) => NewRating();
        RefreshButton.Click += (_, _) => RefreshRating();
        CompleteButton.Click += (_, _) => CompleteRating();
        // The customer list is reloaded each time the dialog becomes visible; LoadCustomers keeps
        // the current customer and rating when they still exist.
        VisibleChanged += (_, _) => { if (Visible) LoadCustomers(); };
    }

    /// <summary>
    /// Math.Max maps a SelectedIndex of -1 to the first grid.
    /// </summary>
    private TreeGrid ActiveGrid => _grids[Math.Max(0, RatingPage.SelectedIndex)];

    private EvaluationsData? FocusedData => ActiveGrid.FocusedNode?.GetData() as EvaluationsData;

    private static RatingColumn Col(string caption, int width, DX_DisplayFormat format, Func<EvaluationsData, object> value) =>
        new() { Caption = caption, Width = width, Format = format, Value = value };

    // Lieferantennr. und Name vorn, dann die Kennzahlen der Seite
    private void BuildGrid(int page, RatingColumn[] figures)
    {
        // The two fixed columns come first, so the grid column index is the array index. On the
        // main page, for example, column 2 shows Received.
        RatingColumn[] columns = [
            Col(Term.SupplierNo, 110, DX_DisplayFormat.dfText, d => d.VendorNo),
            Col(Term.Supplier, 240, DX_DisplayFormat.dfText, d => d.VendorName),
            .. figures];
        TreeGrid grid = _grids[page];
        grid.Options = TreeGridOptions.toHeader | TreeGridOptions.toGridLines | TreeGridOptions.toRowSelect;
        foreach (RatingColumn column in columns)
            grid.AddColumn(column.Caption, column.Width, column.Format, AcControlOptions.coReadOnly);
        // An index outside the array leaves value unchanged.
        grid.OnGetValue += (TreeGrid sender, int column, object? nodeData, ref object? value) =>
        {
            if (nodeData is EvaluationsData d && column >= 0 && column < columns.Length)
                value = columns[column].Value(d);
        };
        // Only the grid on the visible page updates _focused; changes in the other grids leave it
        // alone.
        grid.OnChange += (sender, node) => { if (sender == ActiveGrid) _focused = node?.GetData() as EvaluationsData; };
        grid.DoubleClick += (_, _) => ShowDetail();
        grid.ContextMenuStrip = _dataMenu;
    }

    //------------------------------------------------------------------
    // Laden
    //------------------------------------------------------------------
    private void LoadCustomers()
    {
        if (Connector == null)
            return;
        // ComboText holds the value part, here the customer id, so setting it back after the
        // refill reselects the same customer.
        string current = CustomerBox.ComboText;
        _loading = true;
        try
        {
            CustomerBox.Items.Clear();
            using DataTable table = Connector.OpenQuery("SELECT id, name FROM corporations ORDER BY name;");
            foreach (DataRow row in table.Rows)
                CustomerBox.Items.Add((Convert.ToString(row["name"]) ?? "").Replace("=", "-") + "=" + Convert.ToString(row["id"]));
            CustomerBox.ComboText = current;
            if (CustomerBox.ItemIndex < 0 && CustomerBox.Items.Count > 0)
                CustomerBox.ItemIndex = 0;
        }
        finally
        {
            _loading = false;
        }
        // Passing _ratingId keeps the open rating selected if it belongs to the reselected
        // customer; otherwise LoadRatings falls back to the first entry.
        LoadRatings(_ratingId);
    }

    // Bewertungen des Kunden, neueste zuerst; schlägt den Zeitraum für die nächste vor
    private void LoadRatings(uint selectId)
    {
        // An unparsable or empty value gives 0, which loads no ratings.
        _customerId = uint.TryParse(CustomerBox.ComboText, out uint customerId) ? customerId : 0;
        _loading = true;
        try
        {
            RatingBox.Items.Clear();
            // The default proposal is the whole previous calendar month.
            DateTime nextFrom = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).AddMonths(-1);
            if (Connector != null && _customerId != 0)
            {
                using DataTable table = Connector.OpenQuery("SELECT id, date_from, date_to, status FROM ratings WHERE (corporation_id = " +
                    Connector.VarToSql(_customerId) + ") ORDER BY date_from DESC;");
                foreach (DataRow row in table.Rows)
                {
                    DateTime from = Convert.ToDateTime(row["date_from"]);
                    DateTime to = Convert.ToDateTime(row["date_to"]);
                    string caption = from.ToString("d") + " - " + to.ToString("d");
                    if (Convert.ToInt32(row["status"]) == RatingClosed)
                        caption += " (" + Command.Completed + ")";
                    RatingBox.Items.Add(caption + "=" + Convert.ToString(row["id"]));
                }
                // The rows are sorted by date_from descending, so row 0 is the latest rating, and
                // the proposal starts the day after its date_to.
                if (table.Rows.Count > 0)
                    nextFrom = Convert.ToDateTime(table.Rows[0]["date_to"]).Date.AddDays(1);
            }
            DateFromBox.Date = nextFrom;
            // The proposal spans one month less a day. From the 1st it runs to the month's last
            // day; from the 16th it runs to the 15th of the next month.
            DateToBox.Date = nextFrom.AddMonths(1).AddDays(-1);

            if (selectId != 0)
                RatingBox.ComboText = selectId.ToString();
            // With no match for selectId, the first entry, which is the newest rating, is
            // selected.
            if (RatingBox.ItemIndex < 0 && RatingBox.Items.Count > 0)
                RatingBox.ItemIndex = 0;
        }
        finally
        {
            _loading = false;
        }
        // Called here because _loading suppressed RatingBox's change event during the refill.
        LoadRating();
    }

    private void LoadRating()
    {
        // The state is reset first, so an unparsable selection or a missing row leaves empty grids
        // and no open rating.
        _data.Clear();
        _focused = null;
        _ratingId = 0;
        _closed = false;
        if (Connector != null && uint.TryParse(RatingBox.ComboText, out uint ratingId))
        {
            using DataTable rating = Connector.OpenQuery("SELECT * FROM ratings WHERE (id = " + Connector.VarToSql(ratingId) + ");");
            if (rating.Rows.Count > 0)
            {
                _ratingId = ratingId;
                _dateFrom = Convert.ToDateTime(rating.Rows[0]["date_from"]).Date;
                _dateTo = Convert.ToDateTime(rating.Rows[0]["date_to"]).Date;
                _closed = Convert.ToInt32(rating.Rows[0]["status"]) == RatingClosed;

                using DataTable details = Connector.OpenQuery(
                    "SELECT rating_details.*, companies.name AS company_name, companies.intercompany FROM rating_details " +
                    "LEFT JOIN companies ON rating_details.supplier_no = companies.no " +
                    "WHERE (rating_details.rating_id = " + Connector.VarToSql(ratingId) + ") ORDER BY rating_details.supplier_no;");
                foreach (DataRow row in details.Rows)
                {
                    _data.Add(new EvaluationsData
                    {
                        VendorNo = Convert.ToString(row["supplier_no"]) ?? "",
                        VendorName = Convert.ToString(row["company_name"]) ?? "",
                        VendorType = ToInt(row["intercompany"]) == 1 ? VendorType.vtInternal : VendorType.vtExternal,
                        Received = ToInt(row["received"]),
                        Rejected = ToInt(row["rejected"]),
                        Detected = ToInt(row["detected"]),
                        Reported = ToInt(row["reported"]),
                        CountSMMR = ToInt(row["smr_count"]),
                        CountDMR = ToInt(row["dmr_count"]),
                        MissingDocs = ToInt(row["missing_discipline"]),
                        DelayedDocs = ToInt(row["delayed_discipline"]),
                        DocsContent = ToInt(row["discipline_score"]),
                        HoursSorted = ToInt(row["hours_sorted"]),
                        Performance = ToInt(row["performance"]),
                        Performance3M = ToInt(row["avg_performance"])
                    });
                }
            }
        }

        // Every grid receives the same objects in supplier order.
        foreach (TreeGrid grid in _grids)
        {
            grid.BeginUpdate();
            try
            {
                grid.Clear();
                foreach (EvaluationsData d in _data)
                    grid.AddChild(null, d);
            }
            finally
            {
                grid.EndUpdate();
            }
        }

        InfoLabel.Text = _ratingId == 0 ? Term.NoRatingAvailable : _closed ? Command.Completed : "";
        // A new rating needs only a customer; Refresh and Complete need an open, unlocked rating.
        NewButton.Enabled = _customerId != 0;
        RefreshButton.Enabled = _ratingId != 0 && !_closed;
        CompleteButton.Enabled = _ratingId != 0 && !_closed;
    }

    /// <summary>
    /// DBNull and null give 0. Other values are rounded half away from zero, so 2.5 gives 3 and
    /// -2.5 gives -3.
    /// </summary>
    private static int ToInt(object value) =>
        value is DBNull || value == null ? 0 : (int)Math.Round(Convert.ToDouble(value), MidpointRounding.AwayFromZero);

    //------------------------------------------------------------------
    // Berechnen
    //------------------------------------------------------------------

    /// <summary>Berechnet die Kennzahlen aller ("") oder eines Lieferanten der geöffneten Bewertung und speichert sie.</summary>
    private void Calculate(string vendorNo)
    {
        // Figures are never recalculated for a closed rating.
        if (Connector == null || _ratingId == 0 || _closed)
            return;

        // With "" the targets are _data itself; otherwise they are the rows of that one supplier.
        List<EvaluationsData> targets = vendorNo == "" ? _data : _data.Where(d => d.VendorNo == vendorNo).ToList();
        // Supplier numbers must be unique ignoring case, because ToDictionary throws on a
        // duplicate key, and that happens before the try block.
        Dictionary<string, EvaluationsData> map = targets.ToDictionary(d => d.VendorNo, StringComparer.OrdinalIgnoreCase);
        // Each EvaluationField value gets its own query.
        EvaluationField[] fields = (EvaluationField[])Enum.GetValues(typeof(EvaluationField));

        using var progress = new EvaluationProgress();
        try
        {
            // The step count is one per field, one per supplier and one for the average. With F
            // fields and 3 suppliers that is F + 4 steps.
            progress.Start(fields.Length + targets.Count + 1, Command.SupplierRating);
            // The computed figures are reset first, so a supplier missing from a query result ends
            // at 0 instead of keeping an old value. Received is not reset.
            foreach (EvaluationsData d in targets)
                Assign(d, null, 0);
            foreach (EvaluationField field in fields)
            {
                using DataTable table = EvaluationQueries.GetEvaluationSet(Connector, field, vendorNo, _dateFrom, _dateTo, _customerId);
                foreach (DataRow row in table.Rows)
                    if (map.TryGetValue(Convert.ToString(row["supplier_no"]) ?? "", out EvaluationsData d))
                        Assign(d, field, ToInt(row["X"]));
                progress.Next();
            }

            foreach (EvaluationsData d in targets)
            {
                // Performance is computed only after all fields have been assigned, because it is
                // derived from them.
                d.Performance = EvaluationMath.Performance(d);
                // PPM and RPPM are written as the object holds them; Received is written along
                // with the rest.
                Connector.DoUpdate("rating_details",
                    ["received", "rejected", "detected", "reported", "smr_count", "dmr_count", "missing_discipline", "delayed_discipline",
                     "discipline_score", "hours_sorted", "ppm", "rppm", "performance"],
                    [d.Received, d.Rejected, d.Detected, d.Reported, d.CountSMMR, d.CountDMR, d.MissingDocs, d.DelayedDocs,
                     d.DocsContent, d.HoursSorted, d.PPM, d.RPPM, d.Performance],
                    "(rating_id = " + Connector.VarToSql(_ratingId) + ") AND (supplier_no = " + Connector.VarToSql(d.VendorNo) + ")");
                progress.Next();
            }

            // Leistung der letzten drei Monate: Mittel über die Bewertungen des Kunden, die in diesem Zeitraum beginnen
            using DataTable average = Connector.OpenQuery(
                "SELECT rating_details.supplier_no, AVG(rating_details.performance) AS X FROM rating_details " +
                "INNER JOIN ratings ON rating_details.rating_id = ratings.id " +
                "WHERE (ratings.corporation_id = " + Connector.VarToSql(_customerId) + ") AND (ratings.date_from > " + Connector.VarToSql(_dateTo.AddMonths(-3)) +
                ") AND (ratings.date_from <= " + Connector.VarToSql(_dateFrom) + ")" +
                (vendorNo == "" ? "" : " AND (rating_details.supplier_no = " + Connector.VarToSql(vendorNo) + ")") +
                " GROUP BY rating_details.supplier_no;");
            // For monthly ratings, _dateTo minus three months falls on the last day of the month
            // three back. The window then holds the ratings starting in the current month and the
            // two months before it; the current rating counts, since its date_from equals
            // _dateFrom.
            foreach (DataRow row in average.Rows)
            {
                if (!map.TryGetValue(Convert.ToString(row["supplier_no"]) ?? "", out EvaluationsData d))
                    continue;
                // AVG can be fractional, and ToInt rounds it.
                d.Performance3M = ToInt(row["X"]);
                Connector.DoUpdate("rating_details", ["avg_performance"], [d.Performance3M],
                    "(rating_id = " + Connector.VarToSql(_ratingId) + ") AND (supplier_no = " + Connector.VarToSql(d.VendorNo) + ")");
            }
            progress.Next();
        }
        catch (Exception ex)
        {
            // On an error the updates already written stay stored, and the objects keep the values
            // computed so far.
            progress.Hide();
            Dialogs.DX_ShowError(Message.ErrorTheRatingCouldNot + "\n" + ex.Message);
        }

        // All grids are redrawn because they show the same changed objects.
        foreach (TreeGrid grid in _grids)
            grid.Invalidate();
    }

    // field null: alle berechneten Werte zurücksetzen
    private static void Assign(EvaluationsData d, EvaluationField? field, int value)
    {
        // A null field resets every figure that a query fills. Received, Performance and
        // Performance3M are left as they are.
        switch (field)
        {
            case null:
                d.Detected = d.Rejected = d.Reported = d.CountSMMR = d.CountDMR = 0;
                d.DelayedDocs = d.MissingDocs = d.DocsContent = d.HoursSorted = 0;
                break;
            case EvaluationField.ecDetected: d.Detected = value; break;
            case EvaluationField.ecRejected: d.Rejected = value; break;
            case EvaluationField.ecReported: d.Reported = value; break;
            case EvaluationField.ecSMRs: d.CountSMMR = value; break;
            case EvaluationField.ecDMRs: d.CountDMR = value; break;
            case EvaluationField.ecDel8Ds: d.DelayedDocs = value; break;
            case EvaluationField.ecMiss8Ds: d.MissingDocs = value; break;
            case EvaluationField.ec8Dperf: d.DocsContent = value; break;
            case EvaluationField.ecHours: d.HoursSorted = value; break;
        }
    }

    //------------------------------------------------------------------
    // Aktionen
    //------------------------------------------------------------------
    private bool MayEdit() => Connector != null && Connector.UserHasRights(ModuleId.miCompanies, ModuleRights.mrUser, true);

    private void NewRating()
    {
        // MayEdit also requires a connection, so the Connector calls below have one.
        if (_customerId == 0 || !MayEdit())
            return;

        using DataTable last = Connector.OpenQuery("SELECT id, status FROM ratings WHERE (corporation_id = " + Connector.VarToSql(_customerId) +
            ") ORDER BY date_from DESC LIMIT 1;");
        // Only the latest rating by date_from is checked; if it is not closed, no new rating is
        // created.
        if (last.Rows.Count > 0 && Convert.ToInt32(last.Rows[0]["status"]) != RatingClosed)
        {
            Dialogs.DX_ShowExclamation(Message.ANewRatingCanOnly, MessageBoxButtons.OK);
            return;
        }

        DateTime from = DateFromBox.Date;
        DateTime to = DateToBox.Date;
        // A missing date or an end before the start is rejected; a start equal to the end is
        // allowed.
        if (from == AcConst.NullDate || to == AcConst.NullDate || to.Date < from.Date)
        {
            Dialogs.DX_ShowError(Message.Invalid + ": " + Term.DateFrom + " / " + Term.DateTo);
            return;
        }
        from = from.Date;
        to = to.Date;

        uint ratingId;
        try
        {
            // A second rating for the same customer with the same start date is refused before
            // anything is inserted.
            if (Convert.ToInt64(Connector.GetCount("*", "ratings", "(corporation_id = " + Connector.VarToSql(_customerId) +
                ") AND (date_from = " + Connector.VarToSql(from) + ")") ?? 0) > 0)
            {
                Dialogs.DX_ShowError(Message.ErrorTheRatingCouldNot);
                return;
            }

            Connector.DoInsert("ratings", ["corporation_id", "date_from", "date_to", "status"], [_customerId, from, to, RatingOpen]);
            // The id is read right after the insert, so it belongs to the new ratings row.
            ratingId = (uint)Connector.GetLastAutoIncValue();

            // Bewertet werden die Lieferanten mit Reklamationen im Zeitraum für diesen Kunden und die der vorigen Bewertung
            var suppliers = new SortedSet<string>(StringComparer.OrdinalIgnoreCase);
            using DataTable issues = Connector.OpenQuery(
                "SELECT DISTINCT issues.company_no FROM issues WHERE (issues.status BETWEEN 1 AND 2) AND (issues.type < 2) " +
                "AND (issues.date BETWEEN " + Connector.VarToSql(from) + " AND " + Connector.VarToSql(to) + ") " +
                "AND ((SELECT COUNT(*) FROM issue_programs INNER JOIN programs ON issue_programs.program_no = programs.no " +
                "WHERE (issue_programs.issue_no = issues.no) AND (programs.corporation_id = " + Connector.VarToSql(_customerId) + ")) > 0);");
            // The issue query selects suppliers with issues of status 1 or 2 and type below 2,
            // dated within the period and linked through issue_programs to a program of this
            // customer.
            foreach (DataRow row in issues.Rows)
                suppliers.Add(Convert.ToString(row["company_no"]) ?? "");
            // Suppliers of the latest earlier rating are carried over even without new issues.
            if (last.Rows.Count > 0)
            {
                using DataTable previous = Connector.OpenQuery("SELECT supplier_no FROM rating_details WHERE (rating_id = " +
                    Connector.VarToSql(Convert.ToUInt32(last.Rows[0]["id"])) + ");");
                foreach (DataRow row in previous.Rows)
                    suppliers.Add(Convert.ToString(row["supplier_no"]) ?? "");
            }
            // An empty company_no would otherwise become a detail row with no supplier.
            suppliers.Remove("");
            foreach (string supplier in suppliers)
                Connector.DoInsert("rating_details", ["rating_id", "supplier_no"], [ratingId, supplier]);
        }
        catch (Exception ex)
        {
            Dialogs.DX_ShowError(Message.ErrorTheRatingCouldNot + "\n" + ex.Message);
            return;
        }

        // Loading first selects the new rating and fills _data, which Calculate("") needs in order
        // to see the new rows.
        LoadRatings(ratingId);
        Calculate("");
    }

    private void RefreshRating()
    {
        if (_ratingId == 0 || _closed || !MayEdit())
            return;
        Calculate("");
    }

    private void CompleteRating()
    {
        if (_ratingId == 0 || _closed || !MayEdit())
            return;
        if (Dialogs.DX_ShowExclamation(Message.ThisBlocksTheRatingSo, MessageBoxButtons.YesNo) != DialogResult.Yes)
            return;
        // After closing, the ratings are reloaded to refresh the caption and lock the controls.
        Connector.DoUpdate("ratings", ["status"], [RatingClosed], "id = " + Connector.VarToSql(_ratingId));
        LoadRatings(_ratingId);
    }

    private void RemoveSupplier()
    {
        EvaluationsData? d = FocusedData;
        if (d == null || _ratingId == 0 || _closed || !MayEdit())
            return;
        if (Dialogs.DX_ShowExclamation(Message.RemoveSupplierFromTheRating, MessageBoxButtons.YesNo) != DialogResult.Yes)
            return;
        // The row is deleted from the database first, then from _data and from each grid.
        Connector.DoDeleteSql("rating_details", ["rating_id", "supplier_no"], [_ratingId, d.VendorNo]);
        _data.Remove(d);
        if (ReferenceEquals(_focused, d))
            _focused = null;
        // Only the top-level nodes are scanned, as LoadRating adds every row without a parent; the
        // search stops at the first match by reference.
        foreach (TreeGrid grid in _grids)
            for (TreeGridNode? node = grid.GetFirst(); node != null; node = node.NextSibling)
                if (ReferenceEquals(node.GetData(), d))
                {
                    grid.DeleteNode(node);
                    break;
                }
    }

    // Details des Lieferanten: gemeldete Mengen je Reklamation und die Liefermenge; danach neu berechnen
    private void ShowDetail()
    {
        EvaluationsData? d = FocusedData;
        if (d == null || Connector == null || _ratingId == 0)
            return;
        // The detail dialog takes its Connector once, when it is created.
        _detail ??= new EvaluationsDetail { Connector = Connector };
        // A closed rating can still be viewed in the detail dialog, but read-only.
        _detail.ReadOnly = _closed;
        // A cancelled detail dialog, or a closed rating, leaves the figures unchanged.
        if (!_detail.Execute(d.VendorNo, _dateFrom, _dateTo, _customerId, d.Received) || _closed)
            return;
        // The delivered quantity from the detail dialog replaces Received, then only this supplier
        // is recalculated and saved.
        d.Received = _detail.DeliveredQty;
        Calculate(d.VendorNo);
    }

    // Auf der neuen Seite denselben Lieferanten fokussieren
    private void RatingPageChange()
    {
        if (_focused == null)
            return;
        // Matching is by reference, since all grids hold the same objects.
        for (TreeGridNode? node = ActiveGrid.GetFirst(); node != null; node = node.NextSibling)
            if (ReferenceEquals(node.GetData(), _focused))
            {
                ActiveGrid.FocusedNode = node;
                break;
            }
    }
}
