/*
 * Lists complaint (issue) records in a tree grid and edits the focused one in header, program and
 * part panels below it. Load fills the grid with one IssueData per row, and each focus change runs
 * DataGridChange, which re-reads the full row into _rSet and then loads its programs, release
 * references and parts. _rSet holds at most that one row, and almost every action returns early
 * while it is null or empty. Edits are allowed only after ModifyRecord's rights checks. Status
 * changes, forwarding, discipline creation and dispatch notes write straight to the database, most
 * log a history entry through AddUpdate, and they then refresh by calling DataGridChange again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Windows.Forms;
using Zentevik.Connector;
using Zentevik.Controls;
using DalreTec.Base;
using static DalreTec.Base.Res;
using DalreTec.Disciplines;
using DalreTec.Module;
using DalreTec.Reports;
using Message = DalreTec.Base.Res.Message;

namespace DalreTec.Issues;

/// <summary>
/// A module view for the issues table. It owns the grid, the editor controls and the context menus,
/// and it answers the host's questions through the GetInfo, RecordId, CompanyId and image
/// overrides.
/// </summary>
public class IssueModule : GridView
{
    /// <summary>
    /// Single-row result for the focused issue, filled by DataGridChange and cleared by
    /// CloseRecord. Row 0 supplies no, company_no, status, champion_id, date and reference_no to
    /// nearly every action.
    /// </summary>
    private DataTable? _rSet;
    /// <summary>
    /// Program rows of the focused issue, ordered by program_no and bound to ProgramGrid through
    /// _programSource. RemoveProgramButtonClick indexes it by the grid's current row.
    /// </summary>
    private DataTable? _rprgSet;
    /// <summary>
    /// Part/error rows of the focused issue with joined part and error names and a quarantined sum,
    /// bound to ArticleGrid through _partsSource.
    /// </summary>
    private DataTable? _rpSet;
    /// <summary>
    /// Rows of release_references whose release_id equals the focused issue's number.
    /// </summary>
    private DataTable? _rrSet;

    /// <summary>
    /// Registered in SetConnector as the writer for issues keyed on no, and bound to _rSet in
    /// DataGridChange.
    /// </summary>
    private readonly AcDataSource _editorSource = new();
    private readonly AcDataSource _programSource = new();
    /// <summary>
    /// Registered as the writer for issue_parts with the three-part key issue_no, part_no,
    /// error_no. This is the same key DeleteArticleItemClick deletes by.
    /// </summary>
    private readonly AcDataSource _partsSource = new();
    private readonly AcDataSource _referenceSource = new();

    /// <summary>
    /// Created once, either in SetConnector or on first use in InsertProgramButtonClick, and reused
    /// afterwards with the connector it was built with.
    /// </summary>
    private SelectProgramDialog? _programDialog;
    private readonly AcContextMenu _dataMenu = new();
    private readonly AcContextMenu _articleMenu = new();
    /// <summary>
    /// Makes sure the six filters are added only once, even when SetConnector runs again with a new
    /// connector.
    /// </summary>
    private bool _filtersAdded;
    /// <summary>
    /// Kept as fields so DataMenuPopup can enable exactly one of them, depending on whether the
    /// focused issue already has a discipline.
    /// </summary>
    private readonly AcMenuItem _openDisciplineItem;
    private readonly AcMenuItem _createDisciplineItem;
    /// <summary>
    /// The dialogs below are each built lazily with ??= and then reused. Each keeps the Connector
    /// that was current when it was first created.
    /// </summary>
    private DisciplineDialog? _disciplineEditor;
    private IssueCreateDialog? _issueDialog;
    private IssuePartDialog? _issuePartDialog;
    private SelectChampionDialog? _championDialog;
    private IssueQuarantineDialog? _quarantineRemove;

    public IssueModule()
    {
        // Must run first: it creates DataGrid, ProgramGrid, ArticleGrid and the buttons that the
        // rest of the constructor configures.
        BuildControls();
        WireGridView();

        DataGrid.Options = TreeGridOptions.toHeader | TreeGridOptions.toRowSelect;
        // Seven columns, indexes 0 to 6, matching the cases in DataGridGetValue. Column 0 shows
        // the status and column 2 also carries the action icon from DataGridGetImageIndex.
        DataGrid.AddColumn("", 16, DX_DisplayFormat.dfStatusWGS);
        DataGrid.AddColumn("Nr.", 144);
        DataGrid.AddColumn(Term.ReferenceNo, 190);
        DataGrid.AddColumn(Term.Date, 90, DX_DisplayFormat.dfDate);
        DataGrid.AddColumn(Term.Title, 288, DX_DisplayFormat.dfText, AcControlOptions.None);
        DataGrid.AddColumn(Term.Champion, 88, DX_DisplayFormat.dfText, AcControlOptions.None);
        DataGrid.AddColumn(Term.Recipient, 280, DX_DisplayFormat.dfText, AcControlOptions.None);
        // Column 3 is the date column, so with descending order the newest issues are listed
        // first.
        DataGrid.SortColumn = 3;
        DataGrid.SortDirection = TreeSortDirection.sdDescending;
        DataGrid.OnGetValue += DataGridGetValue;
        DataGrid.OnGetImageIndex += DataGridGetImageIndex;
        // Every focus change reloads the detail panels for the newly focused issue.
        DataGrid.OnChange += (_, _) => DataGridChange();

        // ProgramGrid has a single program_no column that fills its width, with no headers or
        // borders.
        ProgramGrid.DataSource = _programSource;
        ProgramGrid.ColumnHeadersVisible = false;
        ProgramGrid.RowHeadersVisible = false;
        ProgramGrid.CellBorderStyle = DataGridViewCellBorderStyle.None;
        ProgramGrid.AddColumn(Term.Program, "program_no", 132, "", System.Windows.Forms.HorizontalAlignment.Left, AcControlOptions.coReadOnly).
            AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;

        // Columns bind by field name to _rpSet. part_name and error_name are aliases produced by
        // the subqueries in ArticleSheetChange.
        ArticleGrid.DataSource = _partsSource;
        ArticleGrid.AddColumn(Term.PartNo, "part_no", 150, "",    System.Windows.Forms.HorizontalAlignment.Left, AcControlOptions.coReadOnly);
        ArticleGrid.AddColumn(Term.Description2, "part_name", 320, "",    System.Windows.Forms.HorizontalAlignment.Left, AcControlOptions.coReadOnly);
        ArticleGrid.AddColumn(Term.ErrorNo, "error_no", 110, "",    System.Windows.Forms.HorizontalAlignment.Left, AcControlOptions.coReadOnly);
        ArticleGrid.AddColumn(Term.Error, "error_name", 320, "",    System.Windows.Forms.HorizontalAlignment.Left, AcControlOptions.coReadOnly);
        // Found, blocked and comment are the only ArticleGrid columns created without coReadOnly.
        ArticleGrid.AddColumn(Term.Found, "detected", 110, "",    System.Windows.Forms.HorizontalAlignment.Right, AcControlOptions.None);
        ArticleGrid.AddColumn(Term.Blocked, "rejected", 110, "",    System.Windows.Forms.HorizontalAlignment.Right, AcControlOptions.None);
        ArticleGrid.AddColumn(Term.Comment, "comment", 160, "",    System.Windows.Forms.HorizontalAlignment.Right, AcControlOptions.None);

        InsertProgramButton.Click += (_, _) => InsertProgramButtonClick();
        RemoveProgramButton.Click += (_, _) => RemoveProgramButtonClick();
        _dataMenu.Items.Add(Term.Create, null, (_, _) => InsertRecord());
        _dataMenu.Items.Add(Command.Edit2, null, (_, _) => ModifyRecord());
        _dataMenu.Items.Add(Term.Copy, null, (_, _) => DataGrid.CopyToClipboard(false));
        _dataMenu.Items.Add(new AcMenuSeparator());
        // Activate, Complete, Cancel and Comment all go through SetStatus. Comment uses dsUpdated,
        // which only logs a history entry and leaves the status column alone.
        _dataMenu.Items.Add(Term.Activate, null, (_, _) => SetStatus(DataStatus.dsOpened));
        _dataMenu.Items.Add(Term.Complete, null, (_, _) => SetStatus(DataStatus.dsClosed));
        _dataMenu.Items.Add(Term.Cancel, null, (_, _) => SetStatus(DataStatus.dsCancelled));
        _dataMenu.Items.Add(Command.Comment, null, (_, _) => SetStatus(DataStatus.dsUpdated));
        // Discipline submenu with Open and Create; which one is enabled is decided each time the
        // menu opens.
        var disciplineMenu = new AcMenuItem { Text = Term.Discipline };
        _openDisciplineItem = new AcMenuItem { Text = Term.Open };
        _createDisciplineItem = new AcMenuItem { Text = Term.Create };
        _openDisciplineItem.Click += (_, _) => OpenDisciplineItemClick();
        _createDisciplineItem.Click += (_, _) => CreateDisciplineItemClick();
        disciplineMenu.DropDownItems.AddRange(new ToolStripItem[] { _openDisciplineItem, _createDisciplineItem });
        _dataMenu.Items.Add(disciplineMenu);
        _dataMenu.Opening += (_, _) => DataMenuPopup();
        _dataMenu.Items.Add(Command.Forward, null, (_, _) => ForwardIssueClick());
        _dataMenu.Items.Add(Command.CreateDeliveryNote, null, (_, _) => CreateDispatchNoteClick());
        // The three IRIS entries differ only in the view path that OpenIris puts in front of the
        // reference number.
        _dataMenu.Items.Add(Term.IRISShowSMRR, null, (_, _) => OpenIris("summary/"));
        _dataMenu.Items.Add(Term.IRISShow4D, null, (_, _) => OpenIris("summary4d/"));
        _dataMenu.Items.Add(Term.IRISShow8D, null, (_, _) => OpenIris("summary8d/"));
        DataGrid.ContextMenuStrip = _dataMenu;

        // Part actions. All three do nothing unless the module is in editing mode.
        _articleMenu.Items.Add(Command.AddItem, null, (_, _) => InsertArticleClick());
        _articleMenu.Items.Add(Term.RemoveItem, null, (_, _) => DeleteArticleItemClick());
        _articleMenu.Items.Add(Command.RemoveFromQuarantine, null, (_, _) => ArticleFromQuarantineClick());
        ArticleGrid.ContextMenuStrip = _articleMenu;
    }

    /// <summary>
    /// The focused issue's number as a string, or null when no row is loaded.
    /// </summary>
    public override object RecordId => _rSet is { Rows.Count: > 0 } ? System.Convert.ToString(_rSet.Rows[0]["no"]) : null;

    /// <summary>
    /// Same number as RecordId, but returns an empty string instead of null when nothing is loaded.
    /// </summary>
    protected override string GetImageParentId()
    {
        var id = RecordId;
        return id != null ? id.ToString() : "";
    }

    /// <summary>
    /// media_id of the loaded row. Returns 0 when no row is loaded or the column is DBNull.
    /// </summary>
    protected override uint GetImageId()
    {
        return _rSet is { Rows.Count: > 0 } && _rSet.Rows[0]["media_id"] is not DBNull
            ? System.Convert.ToUInt32(_rSet.Rows[0]["media_id"]) : 0;
    }

    /// <summary>
    /// The IssueData attached to the focused tree node. Null when nothing is focused or the node
    /// carries some other object.
    /// </summary>
    public IssueData? CurrentData => DataGrid.FocusedNode?.GetData() as IssueData;

    /// <summary>
    /// Static module metadata for the host. There are four views, and index 1 is the default.
    /// </summary>
    public override object? GetInfo(ModuleInfo info, int index)
    {
        switch (info)
        {
            case ModuleInfo.miModuleID:             return 3;
            case ModuleInfo.miModuleName:           return "Issue";
            case ModuleInfo.miTableName:            return "issues";
            case ModuleInfo.miModuleCaption:        return Term.Complaints;
            case ModuleInfo.miSupportsFilter:       return true;
            case ModuleInfo.miSupportsHistory:      return true;
            case ModuleInfo.miSupportsImage:        return true;
            case ModuleInfo.miSupportsObject:       return true;
            case ModuleInfo.miSupportsRating:       return true;
            case ModuleInfo.miSupportsMail:         return true;
            case ModuleInfo.miViewCount:            return 4;
            case ModuleInfo.miViewDefaultIndex:     return 1;
            case ModuleInfo.miViewName:
                return index switch
                {
                    0 => Term.All,
                    1 => Term.ActiveSeries,
                    2 => Term.ActivePreSeries,
                    3 => Term.ActiveForMe,
                    _ => "",
                };
            // SQL conditions for the views. View 1: status up to 1 and source below 2. View 2:
            // status up to 1 and source exactly 2. View 3: status below 2 and champion equal to
            // the :username parameter. View 0, and any other index, adds no condition.
            case ModuleInfo.miViewSql:
                return index switch
                {
                    1 => "(issues.status <= " + Connector.VarToSql(1) + ") " + "AND (issues.source < " + Connector.VarToSql(2) + ")",
                    2 => "(issues.status <= " + Connector.VarToSql(1) + ") " + "AND (issues.source = " + Connector.VarToSql(2) + ")",
                    3 => "(issues.status < " + Connector.VarToSql(2) + ") " + "AND (issues.champion_id = :username)",
                    _ => "",
                };
            default:                                return null;
        }
    }

    protected override void SetConnector(Zentevik.Connector.Connector connector)
    {
        // The writers are registered before the null check, so they are set up again on every
        // connector change, including when the connector is cleared.
        base.SetConnector(connector);

        UseWriter(_editorSource, "issues", "no");
        UseWriter(_partsSource, "issue_parts", "issue_no", "part_no", "error_no");

        if (connector == null)
            return;

        if (!_filtersAdded)
        {
            _filtersAdded = true;
            // Each filter's :p1 takes the value entered in the filter frame. The search term is
            // matched with LIKE against four text columns.
            AddFilter(Term.SearchTerm, "(no LIKE :p1) OR (reference_no LIKE :p1) OR (description LIKE :p1) OR (title LIKE :p1)", "", null, DX_DisplayFormat.dfText);
            AddFilter(Term.Priority, "priority >= :p1", "", null, DX_DisplayFormat.dfInteger);
            // The lookup query lists only companies that have at least one issue. The inner join
            // with GROUP BY turns many issues into one entry per company.
            AddFilter(Term.Company, "company_no = :p1",
                      "SELECT companies.no AS KeyField, companies.name AS ListField FROM companies " +
                      "INNER JOIN issues ON companies.no = issues.company_no " +
                      "GROUP BY companies.no, companies.name ORDER BY companies.name;", null, DX_DisplayFormat.dfText);
            // Keeps an issue when at least one of its part rows matches the entered part number.
            // The match is a correlated COUNT subquery run for each issue.
            AddFilter(Term.Item, "(SELECT COUNT(*) FROM issue_parts WHERE (issue_parts.issue_no = issues.no) AND (issue_parts.part_no LIKE :p1)) > 0", "", null, DX_DisplayFormat.dfText);
            // Both date filters start at DateTime.MinValue.
            AddFilter(Term.DateFrom, "date >= :p1", "", DateTime.MinValue, DX_DisplayFormat.dfDate);
            AddFilter(Term.DateTo,   "date <= :p1", "", DateTime.MinValue, DX_DisplayFormat.dfDate);
        }

        // Only the first non-null connector is given to the program dialog. It is not replaced
        // when a later connector arrives.
        _programDialog ??= new SelectProgramDialog { Connector = connector };
    }

    /// <summary>
    /// Supplies cell values by column index, 0 to 6, in the order the columns were added. Nodes
    /// that do not carry IssueData keep the value they already had.
    /// </summary>
    private static void DataGridGetValue(TreeGrid sender, int column, object nodeData, ref object value)
    {
        if (nodeData is not IssueData d) return;
        switch (column)
        {
            case 0: value = d.State;          break;
            case 1: value = d.Id;             break;
            case 2: value = d.ReferenceNo;    break;
            case 3: value = d.IssueDate;      break;
            case 4: value = d.Title;          break;
            case 5: value = d.Champion;       break;
            case 6: value = d.CompanyName;    break;
            default: value = "";              break;
        }
    }

    /// <summary>
    /// Only column 2 gets an icon; every other column gets -1. Action "4D" maps to 1, "8D" to 3,
    /// and anything else to 0. A discipline with status 2 moves the 4D or 8D icon one step on, so
    /// 8D with status 2 gives 4. No discipline with status 2 stays 0.
    /// </summary>
    private static void DataGridGetImageIndex(TreeGrid sender, TreeGridNode node, int column, ref int imageIndex)
    {
        if (column != 2 || node.GetData() is not IssueData d) { imageIndex = -1; return; }
        imageIndex = d.Action == "4D" ? 1 : d.Action == "8D" ? 3 : 0;
        if (d.ActionStatus == 2 && (imageIndex == 1 || imageIndex == 3)) imageIndex += 1;
    }

    /// <summary>
    /// Drops all cached tables and unbinds every data source. Load and DataGridChange call it
    /// first, so rows from the previous issue never stay visible while the new one loads.
    /// </summary>
    public override void CloseRecord()
    {
        _rSet               = null;
        _rprgSet            = null;
        _rpSet              = null;
        _rrSet              = null;
        _editorSource.Table = null;
        _programSource.Table = null;
        _partsSource.Table   = null;
        _referenceSource.Table = null;
    }

    public override void Load(string filter)
    {
        CloseRecord();
        DataGrid.Clear();

        if (Connector == null)
            return;

        // An empty filter loads every issue. Otherwise the filter text is wrapped in WHERE ( ).
        var where = filter != "" ? " WHERE (" + filter + ")" : "";
        // supplier_name is built as "name - no" with CONCAT_WS. action and discipline_status are
        // scalar subqueries on disciplines, so each issue may have at most one disciplines row or
        // the query fails.
        var rst   = Connector.OpenQuery("SELECT no, reference_no, status, date, title, champion_id, " +
                                        "(SELECT CONCAT_WS(\" - \", companies.name, companies.no) FROM companies WHERE (companies.no = issues.company_no)) AS supplier_name, " +
                                        "(SELECT disciplines.action FROM disciplines WHERE (disciplines.issue_no = issues.no)) AS action, " +
                                        "(SELECT disciplines.status FROM disciplines WHERE (disciplines.issue_no = issues.no)) AS discipline_status " +
                                        "FROM issues" + where + ";");

        // Updates are batched, and EndUpdate sits in finally so the grid is released even if a row
        // conversion throws.
        DataGrid.BeginUpdate();
        try
        {
            foreach (DataRow r in rst.Rows)
            {
                // Issues are added as root nodes, so the tree stays a flat list.
                DataGrid.AddChild(null, new IssueData
                {
                    Id          = System.Convert.ToString(r["no"]) ?? "",
                    ReferenceNo = System.Convert.ToString(r["reference_no"]) ?? "",
                    State       = (DataStatus)System.Convert.ToInt32(r["status"]),
                    IssueDate   = r["date"] is DBNull ? DateTime.MinValue : System.Convert.ToDateTime(r["date"]),
                    Title       = System.Convert.ToString(r["title"]) ?? "",
                    Champion    = System.Convert.ToString(r["champion_id"]) ?? "",
                    CompanyName = System.Convert.ToString(r["supplier_name"]) ?? "",
                    Action       = System.Convert.ToString(r["action"]) ?? "",
                    ActionStatus = r["discipline_status"] is DBNull ? 0 : System.Convert.ToInt32(r["discipline_status"]),
                });
            }
        }
        finally { DataGrid.EndUpdate(); }

        // After a reload the first node is focused and selected when nothing is focused yet, so
        // the detail panels have a record to show.
        if (DataGrid.TotalCount >= 1 && DataGrid.FocusedNode == null)
        {
            DataGrid.FocusedNode = DataGrid.GetFirst();
            DataGrid.SetSelected(DataGrid.FocusedNode, true);
        }
    }

    private void DataGridChange()
    {
        // The detail state is rebuilt from scratch. Returning early after CloseRecord leaves the
        // panels empty when nothing is focused.
        CloseRecord();
        if (CurrentData is null || Connector is null) return;
        // The full row is re-queried instead of taken from the grid node, because the editors need
        // columns Load does not fetch, such as company_no, description, comment and media_id.
        _rSet = Connector.OpenQuery("SELECT issues.*, " +
                                    "(SELECT CONCAT_WS(\" - \", companies.name, companies.no) FROM companies WHERE (companies.no = issues.company_no)) AS supplier_name, " +
                                    "(SELECT disciplines.action FROM disciplines WHERE (disciplines.issue_no = issues.no)) AS action, " +
                                    "(SELECT disciplines.status FROM disciplines WHERE (disciplines.issue_no = issues.no)) AS discipline_status " +
                                    "FROM issues WHERE (no = " + Connector.VarToSql(CurrentData.Id) + ");");
        // _editorSource and _rSet must be set before ShowHeader and ArticleSheetChange, because
        // both read _rSet row 0.
        _editorSource.Table = _rSet;
        ShowHeader();

        var recordId = Connector.VarToSql(CurrentData.Id);
        _rprgSet = Connector.OpenQuery("SELECT issue_programs.* FROM issue_programs WHERE (issue_programs.issue_no = " + recordId + ") ORDER BY issue_programs.program_no;");
        _programSource.Table = _rprgSet;
        // release_references are matched through release_id, using the same issue number as the
        // program query.
        _rrSet   = Connector.OpenQuery("SELECT * FROM release_references WHERE (release_id = " + recordId + ");");
        ArticleSheetChange();
    }

    /// <summary>
    /// Copies row 0 into the header editors. DbBinding.Fill handles the controls tagged
    /// "EditorSource", and the lines after it set the text boxes, the date and the rich comment
    /// explicitly.
    /// </summary>
    private void ShowHeader()
    {
        if (_rSet == null || _rSet.Rows.Count == 0)
            return;
        var row = _rSet.Rows[0];
        DbBinding.Fill(this, row, "EditorSource");
        NoBox.Text          = System.Convert.ToString(row["no"]) ?? "";
        ReferenceNoBox.Text = System.Convert.ToString(row["reference_no"]) ?? "";
        TitleBox.Text       = System.Convert.ToString(row["title"]) ?? "";
        // A null date is shown as today. SaveRecord will then write that date back.
        IssueDateBox.Date   = row["date"] is DBNull ? DateTime.Today : System.Convert.ToDateTime(row["date"]);
        DBMemo1.Text        = System.Convert.ToString(row["description"]) ?? "";
        RichFrame_.RichBox.Content = System.Convert.ToString(row["comment"]) ?? "";
    }

    /// <summary>
    /// Reloads the part rows of the loaded issue. It needs _rSet because it takes both the issue
    /// number and company_no from it.
    /// </summary>
    private void ArticleSheetChange()
    {
        if (CurrentData is null || Connector is null || _rSet == null || _rSet.Rows.Count == 0)
            return;

        // quarantined sums quarantine quantities for the same part, error and supplier (the
        // issue's company). It is null when no quarantine row matches.
        _rpSet = Connector.OpenQuery("SELECT issue_parts.*, " +
                                     "(SELECT parts.name FROM parts WHERE (parts.no = issue_parts.part_no)) AS part_name, " +
                                     "(SELECT errors.name FROM errors WHERE (errors.no = issue_parts.error_no)) AS error_name, " +
                                     "(SELECT SUM(quarantines.quantity) FROM quarantines WHERE (quarantines.part_no = issue_parts.part_no) AND " +
                                     "(quarantines.error_no = issue_parts.error_no) AND (quarantines.supplier_no = " + Connector.VarToSql(_rSet.Rows[0]["company_no"]) + ")) AS quarantined " +
                                     "FROM issue_parts WHERE (issue_parts.issue_no = " + Connector.VarToSql(_rSet.Rows[0]["no"]) + ") ORDER BY part_no;");
        _partsSource.Table = _rpSet;
        // Refresh is called after rebinding so ArticleGrid shows the new table right away.
        _partsSource.Refresh();
    }

    protected override bool ModifyRecord()
    {
        // Checks run in this order: a closed record needs admin rights, then user rights are
        // required, then only the champion or an admin may edit. Example: status 1, a user who is
        // not champion and not admin gets false with no message. Status 2 without admin shows the
        // closed message.
        if (_rSet == null || _rSet.Rows.Count == 0 || Connector == null) return false;
        if (System.Convert.ToInt32(_rSet.Rows[0]["status"]) >= 2 && !Connector.UserHasRights(ModuleId.miIssues, ModuleRights.mrAdmin, false))
        {
            Dialogs.ShowDialog(Message.TheRecordIsAlreadyClosed);
            return false;
        }

        if (!Connector.UserHasRights(ModuleId.miIssues, ModuleRights.mrUser))
            return false;
            
        if (Connector.UserName != System.Convert.ToString(_rSet.Rows[0]["champion_id"]) && !Connector.UserHasRights(ModuleId.miIssues, ModuleRights.mrAdmin, false))
            return false;

        // Setting Editing runs SetEditing, which disables the grid until the record is saved.
        Editing = true;
        return true;
    }

    protected override bool SaveRecord()
    {
        if (Connector == null || _rSet == null || _rSet.Rows.Count == 0) return false;
        var q = Connector.VarToSql(_rSet.Rows[0]["no"]);
        // A record still at dsCreated is promoted to dsOpened on its first save. Any other status
        // is written back unchanged.
        var status = (DataStatus)System.Convert.ToInt32(_rSet.Rows[0]["status"]);
        if (status == DataStatus.dsCreated)
            status = DataStatus.dsOpened;
        
        // A date picker left at MinValue is saved as today.
        var issueDate = IssueDateBox.Date == DateTime.MinValue ? DateTime.Today : IssueDateBox.Date;

        // The column list and the value list must stay the same length and in the same order: ten
        // names and ten values.
        Connector.DoUpdate("issues",
            [
                "reference_no", "title", "date", "description", "comment", "status", "priority",
                "reported_at", "reported_by", "contact_name",
            ],
            [
                ReferenceNoBox.Text,
                TitleBox.Text,
                issueDate,
                DBMemo1.Text,
                RichFrame_.RichBox.Content,
                (int)status,
                PriortyBox.ComboText == "" ? 0 : System.Convert.ToInt32(PriortyBox.ComboText),
                DateTime.TryParse(DBEdit1.Text, out var ra) ? ra : (object)null,
                DBEdit2.Text,
                DBEdit4.Text,
            ],
            "no = " + q);

        // The cached IssueData is patched so the focused row shows the new values without a
        // reload. Champion and company are not changed here.
        if (CurrentData != null) 
        {
            CurrentData.ReferenceNo = ReferenceNoBox.Text;
            CurrentData.Title       = TitleBox.Text;
            CurrentData.IssueDate   = issueDate;
            CurrentData.State       = status;
            DataGrid.InvalidateNode(DataGrid.FocusedNode);
        }
        Editing = false;
        return true;
    }

    /// <summary>
    /// The grid is disabled while editing, so focus cannot move. Moving focus would run
    /// DataGridChange and replace the record being edited.
    /// </summary>
    protected override void SetEditing(bool value)
    {
        base.SetEditing(value);
        DataGrid.Enabled = !value;
    }

    /// <summary>
    /// Each case checks its rules and then falls through to the shared status update below.
    /// dsUpdated only logs a comment and returns. Any other status value skips all checks and is
    /// written with an empty comment.
    /// </summary>
    public override bool SetStatus(DataStatus status)
    {
        if (Connector == null || _rSet == null || _rSet.Rows.Count == 0) return false;
        
        var oldStatus = System.Convert.ToInt32(_rSet.Rows[0]["status"]);
        var comment = "";

        switch (status)
        {
            case DataStatus.dsClosed:
                // Closing is refused when the status is already 2 or higher.
                if (oldStatus >= 2) return false;
                if (!Connector.UserHasRights(ModuleId.miIssues, ModuleRights.mrManager))
                    return false;
                // When a discipline exists and its status is below 2, the user must confirm with
                // Yes before closing.
                if (CurrentData != null && CurrentData.Action != ""
                    && CurrentData.ActionStatus < 2
                    && Dialogs.DX_ShowExclamation(Message.AtLeastOne8DReport) != DialogResult.Yes)
                    return false;
                // InputBox returns an empty string both for an empty answer and for Cancel, so
                // either one aborts the close.
                comment = Microsoft.VisualBasic.Interaction.InputBox("Datensatz wird geschlossen. Kommentar eingeben:", "DalreTec");
                if (comment == "") return false;
                break;

            case DataStatus.dsOpened:
                // Activation is refused only when the status is already 1. Records at 2 or higher
                // can be reactivated.
                if (oldStatus == 1)
                    return false;
                if (!Connector.UserHasRights(ModuleId.miIssues, ModuleRights.mrLeader))
                    return false;
                if (Dialogs.ShowDialog(Term.ActivateRecord, MessageBoxButtons.YesNoCancel) != DialogResult.Yes)
                    return false;
                break;

            // Cancelling needs leader rights, is refused for records already at status 2 or
            // higher, and requires a comment.
            case DataStatus.dsCancelled:
                if (!Connector.UserHasRights(ModuleId.miIssues, ModuleRights.mrLeader))
                    return false;
                if (oldStatus >= 2)
                    return false;
                comment = Microsoft.VisualBasic.Interaction.InputBox("Datensatz wird storniert. Kommentar eingeben:", "DalreTec");
                if (comment == "") return false;
                break;

            case DataStatus.dsUpdated:
                if (!Connector.UserHasRights(ModuleId.miIssues, ModuleRights.mrUser))
                    return false;
                var updateComment = Microsoft.VisualBasic.Interaction.InputBox("Bitte geben Sie einen Kommentar ein.", "DalreTec");
                if (updateComment == "") return false;
                AddUpdate(status, updateComment);
                DataGridChange();
                return true;
        }

        // The existing date is written back unchanged; only a null date is replaced by today.
        var date = _rSet.Rows[0]["date"] is DBNull ? (object)DateTime.Today : _rSet.Rows[0]["date"];
        Connector.DoUpdate("issues", ["status", "date"], [(int)status, date], "no = " + Connector.VarToSql(_rSet.Rows[0]["no"]));
        AddUpdate(status, comment);
        // The reload refreshes _rSet so the next SetStatus call compares against the new status.
        // Views 1 to 3 filter on status, so the filter change is raised last.
        DataGridChange();
        if (CurrentData != null)
            CurrentData.State = status;
        DataGrid.InvalidateNode(DataGrid.FocusedNode);
        RaiseFilterChange();
        return true;
    }

    /// <summary>
    /// company_no of the loaded issue, or an empty string when no row is loaded or the column is
    /// null.
    /// </summary>
    public override string CompanyId =>
        _rSet != null && _rSet.Rows.Count > 0 && _rSet.Rows[0]["company_no"] is not DBNull
            ? System.Convert.ToString(_rSet.Rows[0]["company_no"]) ?? "" : "";

    /// <summary>
    /// Saves media_id to the database, then stores it in the cached row, converted to the column's
    /// own type, so GetImageId returns it without a requery.
    /// </summary>
    public override bool SetImageId(uint imageId)
    {
        if (Connector == null || !Connector.UserHasRights(ModuleId.miIssues, ModuleRights.mrUser))
            return false;

        if (_rSet == null || _rSet.Rows.Count == 0) return false;
        Connector.DoUpdate("issues", ["media_id"], [(int)imageId], "no = " + Connector.VarToSql(_rSet.Rows[0]["no"]));
        _rSet.Rows[0]["media_id"] = System.Convert.ChangeType(imageId, _rSet.Columns["media_id"].DataType);
        if (CurrentData != null)
            CurrentData.ImageId = imageId;
        return true;
    }
    
    protected override void InsertRecord()
    {
        if (Connector == null || !Connector.UserHasRights(ModuleId.miIssues, ModuleRights.mrUser))
            return;
            
        // The create dialog gathers category, vendor, contact and source. Cancelling it creates
        // nothing.
        _issueDialog ??= new IssueCreateDialog { Connector = Connector };
            
        if (!_issueDialog.Execute())
            return;

        // The new number is "SLS-", the category code, "-", the two-digit year, "-", then a
        // counter. GetNextNo gets the prefix plus three underscore LIKE wildcards as its pattern,
        // the 1-based position right after the prefix, and the width 3.
        var prefix = "SLS-" + _issueDialog.GetCategoryCode() + "-" + DateTime.Now.ToString("yy") + "-";
        var no  = prefix + System.Convert.ToString(Connector.GetNextNo("no", "issues", prefix + "___", prefix.Length + 1, 3));
        var vendorNo = _issueDialog.GetVendorNo();
        // Nine columns and nine values. Status starts at 0, the title is a fixed default, the
        // champion is the current user, and type is the category index.
        Connector.DoInsert("issues", ["no", "company_no", "contact_name", "date", "status", "source", "title", "champion_id", "type"], [no, vendorNo, _issueDialog.GetContact(), DateTime.Today, 0, _issueDialog.GetSource(), "Neue Reklamation", Connector.UserName, (int)_issueDialog.GetCategoryIndex()]);
        var vendorName = System.Convert.ToString(Connector.GetValue("name", "companies", "no = " + Connector.VarToSql(vendorNo))) ?? "";
        // The node is added locally instead of reloading the whole grid, using only the fields
        // known at this point.
        var node = DataGrid.AddChild(null, new IssueData
        {
            Id          = no,
            State       = DataStatus.dsCreated,
            IssueDate   = DateTime.Today,
            CompanyName = vendorName,
            Champion    = Connector.UserName,
            Title       = "Neue Reklamation",
        });
        // Focus moves to the new node, so CurrentData refers to it before the history entry and
        // the edit mode are set.
        DataGrid.FocusedNode = node;
        AddUpdate(DataStatus.dsCreated, "");
        // Edit mode starts directly, without ModifyRecord's checks. The creator is the champion in
        // any case.
        Editing = true;
    }

    /// <summary>
    /// With a focused issue exactly one item is enabled: Open when it has an action, Create when it
    /// has none. With no issue both are disabled.
    /// </summary>
    private void DataMenuPopup()
    {
        _openDisciplineItem.Enabled   = CurrentData != null && CurrentData.Action != "";
        _createDisciplineItem.Enabled = CurrentData != null && CurrentData.Action == "";
    }

    private void CreateDisciplineItemClick()
    {
        if (Connector == null || _rSet == null || _rSet.Rows.Count == 0 || CurrentData is null)
            return;
        if (!Connector.UserHasRights(ModuleId.miIssues, ModuleRights.mrUser))
            return;
        if (Dialogs.DX_ShowExclamation(Message.CreateANewDisciplineArea) != DialogResult.Yes)
            return;

        // A new discipline always starts as 4D with status 0. D4_expected is the day after the
        // issue date, or the day after today when the date is null; an issue dated day N expects
        // day N+1.
        Connector.DoInsert("disciplines", ["issue_no", "status", "action", "D4_expected"],
                           [_rSet.Rows[0]["no"], 0,
                            "4D",
                            (_rSet.Rows[0]["date"] is DBNull ? DateTime.Today : System.Convert.ToDateTime(_rSet.Rows[0]["date"]).Date).AddDays(1)]);
        // Only the cached IssueData changes here. With Action set to "4D", the icon switches to
        // index 1 and the menu will offer Open.
        DataGrid.BeginUpdate();
        try
        {
            CurrentData.Action       = "4D";
            CurrentData.ActionStatus = 0;
        }
        finally { DataGrid.EndUpdate(); }
    }

    private void OpenDisciplineItemClick()
    {
        if (Connector == null || _rSet == null || _rSet.Rows.Count == 0)
            return;
        _disciplineEditor ??= new DisciplineDialog { SettingsFile = SettingsFile, Connector = Connector };
        // Once the dialog reports a change, action and status are re-read from disciplines so the
        // icon and menu state follow it.
        if (_disciplineEditor.Execute(System.Convert.ToString(_rSet.Rows[0]["no"]) ?? ""))
        {
            var act = Connector.GetValue("action", "disciplines", "issue_no = " + Connector.VarToSql(_rSet.Rows[0]["no"]));
            var sts = Connector.GetValue("status", "disciplines", "issue_no = " + Connector.VarToSql(_rSet.Rows[0]["no"]));
            if (CurrentData != null)
            {
                // A discipline removed in the dialog reads back as null, which resets Action to ""
                // so Create becomes available again.
                CurrentData.Action       = act is null or DBNull ? "" : System.Convert.ToString(act) ?? "";
                CurrentData.ActionStatus = sts is null or DBNull ? 0  : System.Convert.ToInt32(sts);
            }
            DataGrid.Invalidate();
            DataGridChange();
        }
    }

    /// <summary>
    /// Issues are never deleted here; the user only sees an information message.
    /// </summary>
    public override void DeleteRecord(object sender)
    {
        Dialogs.DX_ShowInfo(Message.ComplaintsAreNotDeletedPlease);
    }

    /// <summary>
    /// Refreshing an item reloads the focused record's detail panels.
    /// </summary>
    public override void UpdateItem() => DataGridChange();

    public override string GetGroupData(int index)
    {
        return "";
    }

    protected override void ViewBoxChanged()
    {
    }

    // --- Program grid ---

    private void InsertProgramButtonClick()
    {
        // Programs can only be added in edit mode with a loaded record. The dialog allows several
        // selections.
        if (!Editing || Connector == null || _rSet == null || _rSet.Rows.Count == 0)
            return;
        _programDialog ??= new SelectProgramDialog { Connector = Connector };
        if (!_programDialog.Execute()) return;
        for (var i = 0; i < _programDialog.SelectedCount; i++)
        {
            var prgNo = _programDialog.SelectedValue(i);
            // Empty selections are skipped. Any exception from an insert is shown with the
            // duplicate-entry message, and the loop goes on with the remaining selections.
            if (prgNo != "")
                try 
                {
                    Connector.DoInsert("issue_programs", ["issue_no", "program_no"], [_rSet.Rows[0]["no"], prgNo]);
                }
                catch (Exception)
                {
                    Dialogs.ShowDialog(Term.DuplicateEntry);
                }
        }
        // The list is reloaded once after all inserts, not after each one.
        ReloadPrograms();
    }

    /// <summary>
    /// Re-reads only the program list, keyed by the focused node's Id, and leaves the other panels
    /// as they are.
    /// </summary>
    private void ReloadPrograms()
    {
        if (CurrentData == null || Connector is null) return;
        _rprgSet = Connector.OpenQuery("SELECT issue_programs.* FROM issue_programs WHERE (issue_programs.issue_no = " + Connector.VarToSql(CurrentData.Id) + ") ORDER BY issue_programs.program_no;");
        _programSource.Table = _rprgSet;
    }

    private void RemoveProgramButtonClick()
    {
        if (!Editing || _rprgSet == null || ProgramGrid.CurrentRow == null || Connector is null)
            return;

        // The grid's current row index is used directly as the DataTable row index, so the grid
        // rows must stay in table order.
        var row = _rprgSet.Rows[ProgramGrid.CurrentRow.Index];
        // Deletes by the composite key issue_no plus program_no.
        Connector.DoDeleteSql("issue_programs", ["issue_no", "program_no"], [row["issue_no"], row["program_no"]]);
        ReloadPrograms();
    }

    // --- Article grid ---

    private void DeleteArticleItemClick()
    {
        // Deletes the selected part line by its three-part key and then reloads the part list.
        // Works only in edit mode.
        if (!Editing || _rpSet == null || ArticleGrid.CurrentRow == null || Connector is null)
            return;

        var row = _rpSet.Rows[ArticleGrid.CurrentRow.Index];
        Connector.DoDeleteSql("issue_parts", ["issue_no", "part_no", "error_no"],
                              [row["issue_no"], row["part_no"], row["error_no"]]);
        ArticleSheetChange();
    }

    private void InsertArticleClick()
    {
        if (!Editing || Connector == null || _rSet == null || _rSet.Rows.Count == 0)
            return;

        _issuePartDialog ??= new IssuePartDialog { Connector = Connector };

        // The dialog receives the issue's company number. Cancelling adds nothing.
        if (!_issuePartDialog.Execute(System.Convert.ToString(_rSet.Rows[0]["company_no"]) ?? ""))
            return;

        // rejected takes the dialog's RTV value and detected its NOK value.
        Connector.DoInsert("issue_parts", ["issue_no", "part_no", "error_no", "rejected", "detected", "comment"],
                           [_rSet.Rows[0]["no"], _issuePartDialog.GetPartNo(), _issuePartDialog.GetErrorNo(), _issuePartDialog.GetRTV(), _issuePartDialog.GetNOK(), _issuePartDialog.GetComment()]);
        ArticleSheetChange();
    }

    private void ArticleFromQuarantineClick()
    {
        if (!Editing || Connector == null || _rSet == null || _rSet.Rows.Count == 0)
            return;

        _quarantineRemove ??= new IssueQuarantineDialog { Connector = Connector };

        // The quarantine dialog does the removal itself, given the issue number and company. This
        // method only refreshes and confirms.
        if (!_quarantineRemove.Execute(System.Convert.ToString(_rSet.Rows[0]["no"]) ?? "", System.Convert.ToString(_rSet.Rows[0]["company_no"]) ?? ""))
            return;

        // When no items were handled, nothing is refreshed and no message is shown.
        if (_quarantineRemove.ItemCount == 0)
            return;

        ArticleSheetChange();
        Dialogs.DX_ShowInfo(Message.ActionCompleted);
    }

    private void ForwardIssueClick()
    {
        // Forwarding is refused with an error while editing or when no record is loaded.
        if (Editing || _rSet == null || _rSet.Rows.Count == 0 || Connector == null)
        {
            Dialogs.DX_ShowError(Message.ThereIsNoRecordOr);
            return;
        }

        // Only the current champion or a user with leader rights may forward. Other users return
        // without a message.
        if (System.Convert.ToString(_rSet.Rows[0]["champion_id"]) != Connector.UserName && !Connector.UserHasRights(ModuleId.miIssues, ModuleRights.mrLeader))
            return;

        _championDialog ??= new SelectChampionDialog { Connector = Connector };
        if (!_championDialog.Execute())
            return;

        var champion = _championDialog.Champion;
        // Choosing the current champion again does nothing.
        if (System.Convert.ToString(_rSet.Rows[0]["champion_id"]) == champion)
            return;

        // The confirmation shows the list box's selected entry, while the value stored is the
        // dialog's Champion property.
        if (Dialogs.ShowDialog(string.Format(Message.ForwardTheCaseTo, _championDialog.ListBox.Items[_championDialog.ListBox.SelectedIndex]), MessageBoxButtons.YesNoCancel) != DialogResult.Yes)
            return;

        var strComment = Microsoft.VisualBasic.Interaction.InputBox("Bitte geben Sie einen Kommentar ein.", "DalreTec");
        if (strComment == "")
            return;

        // Only champion_id changes; the status stays as it is. The comment is logged as
        // dsForwarded and the record is reloaded.
        Connector.DoUpdate("issues", ["champion_id"], [champion], "no = " + Connector.VarToSql(_rSet.Rows[0]["no"]));
        AddUpdate(DataStatus.dsForwarded, strComment);
        DataGridChange();
    }

    private void CreateDispatchNoteClick()
    {
        if (Connector == null || _rSet == null || _rSet.Rows.Count == 0)
            return;

        // Cancel aborts. Yes creates the note and also takes the rejected quantities out of
        // quarantine. Any other answer creates the note only.
        var dialogResult = Dialogs.DX_ShowExclamation(Message.DieseFunktionErstelltNunEinen);
        if (dialogResult == DialogResult.Cancel)
            return;

        var companyNo = System.Convert.ToString(_rSet.Rows[0]["company_no"]) ?? "";
        var prefix    = "SLS-DN-" + DateTime.Now.ToString("yy") + "-";
        // Dispatch numbers use "SLS-DN-", the two-digit year and "-", with five wildcards and
        // width 5 passed to GetNextNo.
        var no        = prefix + System.Convert.ToString(Connector.GetNextNo("no", "dispatches", prefix + "_____", prefix.Length + 1, 5));
        var billing   = System.Convert.ToString(Connector.GetValue("address",          "companies", "no = " + Connector.VarToSql(companyNo))) ?? "";
        var shipping  = System.Convert.ToString(Connector.GetValue("shipping_address", "companies", "no = " + Connector.VarToSql(companyNo))) ?? "";

        // booking_no takes the issue's reference number, the addresses are copied from the
        // company, and status is 1.
        Connector.DoInsert("dispatches",
            ["no", "date", "contact_name", "booking_no", "company_no", "billing_address", "shipping_address", "status"],
            [
                no,
                DateTime.Today,
                System.Convert.ToString(_rSet.Rows[0]["contact_name"]),
                _rSet.Rows[0]["reference_no"],
                companyNo,
                billing,
                shipping,
                1
            ]);

        // Quantities are summed per part number across all error numbers. A part whose rejected
        // values are all 0 still gets a detail line with quantity 0.
        var rPart = Connector.OpenQuery("SELECT issue_parts.part_no, SUM(issue_parts.rejected) AS rejected " +
                                         "FROM issue_parts WHERE (issue_parts.issue_no = " + Connector.VarToSql(_rSet.Rows[0]["no"]) + ") GROUP BY issue_parts.part_no;");
        foreach (DataRow r in rPart.Rows)
        {
            // Each detail line's reference_no holds the issue number, whereas the header's
            // booking_no holds the issue's reference number.
            Connector.DoInsert("dispatch_details", ["dispatch_no", "reference_no", "part_no", "quantity"],
                               [no, _rSet.Rows[0]["no"], r["part_no"], r["rejected"]]);
        }

        if (dialogResult == DialogResult.Yes)
            RemoveFromQuarantine();

        // The history entry is recorded against the new dispatch in the dispatches module, not
        // against the issue.
        AddUpdate(no, ModuleId.miDispatches, DataStatus.dsCreated, "Automatisch erstellt über Reklamationsmodul");
        Dialogs.DX_ShowInfo(string.Format(Message.DeliveryNoteWasCreated, no));
    }

    /// <summary>
    /// Books the rejected quantities out of quarantine for the issue's supplier, one part/error
    /// pair at a time.
    /// </summary>
    private void RemoveFromQuarantine()
    {
        if (Connector == null || _rSet == null || _rSet.Rows.Count == 0)
            return;

        var companyNo = System.Convert.ToString(_rSet.Rows[0]["company_no"]) ?? "";
        var reference = System.Convert.ToString(_rSet.Rows[0]["reference_no"]) ?? "";

        // Only pairs with rejected above 0 are included, summed per part and error number.
        var rSet = Connector.OpenQuery("SELECT issue_parts.part_no, issue_parts.error_no, SUM(issue_parts.rejected) AS rejected " +
                                        "FROM issue_parts WHERE (issue_parts.issue_no = " + Connector.VarToSql(_rSet.Rows[0]["no"]) + ") AND (issue_parts.rejected > 0) " +
                                        "GROUP BY issue_parts.part_no, issue_parts.error_no;");
        foreach (DataRow r in rSet.Rows)
        {
            var rejected = System.Convert.ToInt32(r["rejected"]);
            // Each reduction first gets a quarantine_details log row with action 4, the quantity,
            // the user and the issue's reference number.
            Connector.DoInsert("quarantine_details",
                ["date", "action", "quantity", "part_no", "supplier_no", "error_no", "user_name", "comment", "reference_no"],
                [
                    DateTime.Now,
                    4,
                    rejected,
                    r["part_no"],
                    companyNo,
                    r["error_no"],
                    Connector.UserName,
                    "Reklamiert",
                    reference
                ]);
            // The stock row for the same part, error and supplier is reduced by the rejected
            // quantity.
            Connector.DoSql("UPDATE quarantines SET quantity = quantity - " + Connector.VarToSql(rejected) +
                            " WHERE part_no = " + Connector.VarToSql(r["part_no"]) + " AND error_no = " + Connector.VarToSql(r["error_no"]) + " AND supplier_no = " + Connector.VarToSql(companyNo) + ";");
            // Any quantity pushed below zero is reset to 0; for example 5 in stock minus 8
            // rejected becomes -3 and then 0. The condition covers every quarantines row below
            // zero, not only the one just reduced.
            Connector.DoUpdate("quarantines", ["quantity"], [0], "quantity < 0");
        }
    }

    private void OpenIris(string view)
    {
        // Opens the chosen IRIS view for the loaded issue's reference number in the system shell.
        // An empty reference number opens the view path alone.
        if (_rSet == null || _rSet.Rows.Count == 0) return;
        var reference_no = System.Convert.ToString(_rSet.Rows[0]["reference_no"]) ?? "";
        var url          = "https://irissearch.example/IRISSearch/#!/" + view + reference_no;
        Shell.Open(url);
    }

    private void BuildControls()
    {
        // Builds the whole layout in code, with layout suspended until ResumeLayout at the end.
        AutoScaleDimensions = new System.Drawing.SizeF(96f, 96f);
        AutoScaleMode = AutoScaleMode.Dpi;
        SuspendLayout();
        ClientSize = new System.Drawing.Size(1000, 519);
        Text = Term.Complaints;

        // Image lists come from named resources. ActionImages is the list that
        // DataGridGetImageIndex indexes into.
        ModuleImages = ImageLists.Load("dalretec.issues.main.ModuleImages");
        ActionImages = ImageLists.Load("dalretec.issues.main.ActionImages");

        // The client panel holds the upper grid area, a splitter and the editor group. The
        // later-added bottom controls dock first, so EditorPage ends up at the very bottom and the
        // splitter sits above it.
        ClientPanel = new DPanel { Name = "ClientPanel" };
        ClientPanel.SetBounds(0, 42, 1000, 477);
        ClientPanel.Dock = DockStyle.Fill;
        ClientPanel.Text = "ClientPanel";
        ClientPanel.TabIndex = 0;

        DataSplitter = new AcSplitter { Name = "DataSplitter" };
        DataSplitter.SetBounds(1, 138, 998, 7);
        DataSplitter.Dock = DockStyle.Bottom;
        DataSplitter.Height = 7;

        EditorPage = new DCategoryGroup { Name = "EditorPage" };
        EditorPage.SetBounds(1, 145, 998, 331);
        EditorPage.Dock = DockStyle.Bottom;
        EditorPage.HeaderHeight = 36;
        EditorPage.TabIndex = 0;

        // InfoSheet >
        InfoSheet = new DCategoryPanel { Name = "InfoSheet" };
        InfoSheet.Order = 315;
        InfoSheet.ExpandedHeight = 240;
        InfoSheet.Text = Term.Info;
        InfoSheet.TabIndex = 0;

        RichFrame_ = new RichFrame { Name = "RichFrame" };
        RichFrame_.SetBounds(0, 0, 977, 0);
        RichFrame_.Dock = DockStyle.Fill;
        RichFrame_.TabIndex = 0;

        InfoSheet.Body.Controls.Add(RichFrame_);
        // InfoSheet <

        // ArticleSheet  >
        ArticleSheet = new DCategoryPanel { Name = "ArticleSheet" };
        ArticleSheet.Order = 273;
        ArticleSheet.ExpandedHeight = 240;
        ArticleSheet.Text = Term.Item;
        ArticleSheet.TabIndex = 1;

        ArticleGrid = new AcDBGrid { Name = "ArticleGrid" };
        ArticleGrid.SetBounds(8, 8, 961, 0);
        ArticleGrid.Dock = DockStyle.Fill;
        ArticleGrid.ColumnHeadersVisible = true;
        ArticleGrid.TabIndex = 0;

        // The margin panel adds an 8-pixel border around ArticleGrid inside the sheet.
        var ArticleGrid_Margin = new DPanel { Name = "ArticleGrid_Margin", Dock = DockStyle.Fill, Padding = new Padding(8, 8, 8, 8), Bordered = false };
        ArticleGrid_Margin.Width  = 977;
        ArticleGrid_Margin.Height = 16;
        ArticleGrid.Dock = DockStyle.Fill;
        ArticleGrid_Margin.Controls.Add(ArticleGrid);

        ArticleSheet.Body.Controls.Add(ArticleGrid_Margin);
        // ArticleSheet  <

        // CategoryPanel1  >
        CategoryPanel1 = new DCategoryPanel { Name = "CategoryPanel1" };
        CategoryPanel1.Order = 0;
        CategoryPanel1.ExpandedHeight = 273;
        CategoryPanel1.Text = Term.HeaderData;
        CategoryPanel1.TabIndex = 2;

        Label1 = new AcLabel { Name = "Label1" };
        Label1.SetBounds(16, 9, 15, 15);
        Label1.AutoSize = true;
        Label1.Text = Term.No;

        Label2 = new AcLabel { Name = "Label2" };
        Label2.SetBounds(16, 67, 61, 15);
        Label2.AutoSize = true;
        Label2.Text = Term.ReferenceNo2;

        Label3 = new AcLabel { Name = "Label3" };
        Label3.SetBounds(190, 9, 37, 15);
        Label3.AutoSize = true;
        Label3.Text = Term.Date;

        Label4 = new AcLabel { Name = "Label4" };
        Label4.SetBounds(374, 9, 23, 15);
        Label4.AutoSize = true;
        Label4.Text = Term.Title;

        Label6 = new AcLabel { Name = "Label6" };
        Label6.SetBounds(14, 126, 75, 15);
        Label6.AutoSize = true;
        Label6.Text = Term.ReportedOn;

        Label7 = new AcLabel { Name = "Label7" };
        Label7.SetBounds(14, 186, 76, 15);
        Label7.AutoSize = true;
        Label7.Text = Term.ReportedBy;

        Label10 = new AcLabel { Name = "Label10" };
        Label10.SetBounds(374, 67, 77, 15);
        Label10.AutoSize = true;
        Label10.Text = Term.Description2;

        Label11 = new AcLabel { Name = "Label11" };
        Label11.SetBounds(190, 128, 84, 15);
        Label11.AutoSize = true;
        Label11.Text = Term.Clerk;

        Label12 = new AcLabel { Name = "Label12" };
        Label12.SetBounds(190, 67, 80, 15);
        Label12.AutoSize = true;
        Label12.Text = Term.ContactPerson;

        Label13 = new AcLabel { Name = "Label13" };
        Label13.SetBounds(760, 9, 66, 15);
        Label13.AutoSize = true;
        Label13.Text = Term.Programs;

        Label5 = new AcLabel { Name = "Label5" };
        Label5.SetBounds(192, 186, 120, 15);
        Label5.AutoSize = true;
        Label5.Text = Term.PriorityOILFromMedium;

        // An AccessibleDescription of "EditorSource" is the tag that DbBinding.Fill matches in
        // ShowHeader, and DataField names the column whose value it fills in.
        NoBox = new AcDBEdit { Name = "NoBox" };
        NoBox.SetBounds(14, 30, 163, 23);
        NoBox.DataField = "no";
        NoBox.AccessibleDescription = "EditorSource";
        NoBox.TabIndex = 0;

        ReferenceNoBox = new AcDBEdit { Name = "ReferenceNoBox" };
        ReferenceNoBox.SetBounds(14, 88, 163, 23);
        ReferenceNoBox.DataField = "reference_no";
        ReferenceNoBox.AccessibleDescription = "EditorSource";
        ReferenceNoBox.TabIndex = 1;

        TitleBox = new AcDBEdit { Name = "TitleBox" };
        TitleBox.SetBounds(374, 30, 370, 23);
        TitleBox.DataField = "title";
        TitleBox.AccessibleDescription = "EditorSource";
        TitleBox.TabIndex = 2;

        DBEdit1 = new AcDBDatePicker { Name = "DBEdit1", Format = AcPickFormat.pfDate };
        DBEdit1.SetBounds(14, 147, 163, 23);
        DBEdit1.DataField = "reported_at";
        DBEdit1.AccessibleDescription = "EditorSource";
        DBEdit1.TabIndex = 3;

        DBEdit2 = new AcDBEdit { Name = "DBEdit2" };
        DBEdit2.SetBounds(14, 207, 163, 23);
        DBEdit2.DataField = "reported_by";
        DBEdit2.AccessibleDescription = "EditorSource";
        DBEdit2.TabIndex = 4;

        DBMemo1 = new AcDBMemo { Name = "DBMemo1" };
        DBMemo1.SetBounds(374, 88, 370, 142);
        DBMemo1.DataField = "description";
        DBMemo1.AccessibleDescription = "EditorSource";
        DBMemo1.TabIndex = 5;

        DBEdit3 = new AcDBEdit { Name = "DBEdit3" };
        DBEdit3.SetBounds(190, 147, 163, 23);
        // Champion is read-only here; it changes only through ForwardIssueClick.
        DBEdit3.DataField = "champion_id";
        DBEdit3.AccessibleDescription = "EditorSource";
        DBEdit3.ReadOnly = true;
        DBEdit3.TabIndex = 6;

        DBEdit4 = new AcDBEdit { Name = "DBEdit4" };
        DBEdit4.SetBounds(190, 86, 163, 23);
        DBEdit4.DataField = "contact_name";
        DBEdit4.AccessibleDescription = "EditorSource";
        DBEdit4.TabIndex = 7;

        ProgramGrid = new AcDBGrid { Name = "ProgramGrid" };
        ProgramGrid.SetBounds(760, 30, 137, 200);
        ProgramGrid.TabIndex = 8;

        RemoveProgramButton = new AcButton { Name = "RemoveProgramButton" };
        RemoveProgramButton.SetBounds(837, 8, 30, 16);
        RemoveProgramButton.Text = "-";
        RemoveProgramButton.TabIndex = 9;

        InsertProgramButton = new AcButton { Name = "InsertProgramButton" };
        InsertProgramButton.SetBounds(865, 8, 32, 16);
        InsertProgramButton.Text = "+";
        InsertProgramButton.TabIndex = 10;

        IssueDateBox = new AcDBDatePicker { Name = "IssueDateBox" };
        IssueDateBox.SetBounds(190, 30, 163, 23);
        IssueDateBox.DataField = "date";
        IssueDateBox.AccessibleDescription = "EditorSource";
        IssueDateBox.TabIndex = 11;

        // Name=value items from 0 to 3. SaveRecord converts ComboText to an int, and the Priority
        // filter compares with priority >= :p1.
        PriortyBox = new AcDBComboBox { Name = "PriortyBox" };
        PriortyBox.SetBounds(192, 207, 161, 23);
        PriortyBox.ItemKind = ItemKind.ikNameValue;
        PriortyBox.Items.AddRange([
            "Keine=0",
            "Niedrig=1",
            "Mittel (OIL)=2",
            "Hoch (OIL)=3"
        ]);
        PriortyBox.DataField = "priority";
        PriortyBox.AccessibleDescription = "EditorSource";
        PriortyBox.TabIndex = 12;

        CategoryPanel1.Body.Controls.Add(Label1);
        CategoryPanel1.Body.Controls.Add(Label2);
        CategoryPanel1.Body.Controls.Add(Label3);
        CategoryPanel1.Body.Controls.Add(Label4);
        CategoryPanel1.Body.Controls.Add(Label6);
        CategoryPanel1.Body.Controls.Add(Label7);
        CategoryPanel1.Body.Controls.Add(Label10);
        CategoryPanel1.Body.Controls.Add(Label11);
        CategoryPanel1.Body.Controls.Add(Label12);
        CategoryPanel1.Body.Controls.Add(Label13);
        CategoryPanel1.Body.Controls.Add(Label5);
        CategoryPanel1.Body.Controls.Add(NoBox);
        CategoryPanel1.Body.Controls.Add(ReferenceNoBox);
        CategoryPanel1.Body.Controls.Add(TitleBox);
        CategoryPanel1.Body.Controls.Add(DBEdit1);
        CategoryPanel1.Body.Controls.Add(DBEdit2);
        CategoryPanel1.Body.Controls.Add(DBMemo1);
        CategoryPanel1.Body.Controls.Add(DBEdit3);
        CategoryPanel1.Body.Controls.Add(DBEdit4);
        CategoryPanel1.Body.Controls.Add(ProgramGrid);
        CategoryPanel1.Body.Controls.Add(RemoveProgramButton);
        CategoryPanel1.Body.Controls.Add(InsertProgramButton);
        CategoryPanel1.Body.Controls.Add(IssueDateBox);
        CategoryPanel1.Body.Controls.Add(PriortyBox);
        // CategoryPanel1  <

        EditorPage.Controls.Add(InfoSheet);
        // The header-data, article and info sheets all live in the one EditorPage group.
        EditorPage.Controls.Add(ArticleSheet);
        EditorPage.Controls.Add(CategoryPanel1);

        UpperPanel = new DPanel { Name = "UpperPanel" };
        UpperPanel.SetBounds(1, 1, 998, 137);
        UpperPanel.Dock = DockStyle.Fill;
        UpperPanel.Text = "UpperPanel";
        UpperPanel.TabIndex = 1;

        DetailSplitter = new AcSplitter { Name = "DetailSplitter" };
        DetailSplitter.SetBounds(629, 1, 8, 135);
        DetailSplitter.Dock = DockStyle.Right;
        DetailSplitter.Width = 8;

        // Right-hand tab control with filter, attachments, history, media and report pages, next
        // to the issue grid.
        ExtraPage = new AcPageControl { Name = "ExtraPage" };
        ExtraPage.SetBounds(637, 1, 360, 135);
        ExtraPage.Dock = DockStyle.Right;
        ExtraPage.TabIndex = 0;

        // Filter  >
        FilterPage = new AcTabPage { Name = "FilterPage" };
        FilterPage.Text = Term.Filter2;

        FilterFrame_ = new FilterFrame { Name = "FilterFrame" };
        FilterFrame_.SetBounds(0, 0, 352, 93);
        FilterFrame_.Dock = DockStyle.Fill;
        FilterFrame_.TabIndex = 0;

        FilterPage.Controls.Add(FilterFrame_);
        // Filter  <

        // Object  >
        ObjectPage = new AcTabPage { Name = "ObjectPage" };
        ObjectPage.Text = Term.Attachments;

        ObjectFrame_ = new ObjectFrame { Name = "ObjectFrame" };
        ObjectFrame_.SetBounds(0, 0, 352, 93);
        ObjectFrame_.Dock = DockStyle.Fill;
        ObjectFrame_.Font = new System.Drawing.Font(Font.FontFamily, 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
        ObjectFrame_.TabIndex = 0;

        ImageList = ImageLists.Load("dalretec.issues.main.ImageList");
        ObjectPage.Controls.Add(ObjectFrame_);
        // Object  <

        // History  >
        HistoryPage = new AcTabPage { Name = "HistoryPage" };
        HistoryPage.Text = Term.History;

        HistoryFrame_ = new HistoryFrame { Name = "HistoryFrame" };
        HistoryFrame_.SetBounds(0, 0, 352, 93);
        HistoryFrame_.Dock = DockStyle.Fill;
        HistoryFrame_.Font = new System.Drawing.Font(Font.FontFamily, 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
        HistoryFrame_.TabIndex = 0;

        HistoryPage.Controls.Add(HistoryFrame_);
        // History  <

        // Media  >
        MediaPage = new AcTabPage { Name = "MediaPage" };
        MediaPage.Text = Term.Media;

        MediaFrame_ = new MediaFrame { Name = "MediaFrame" };
        MediaFrame_.SetBounds(0, 0, 352, 93);
        MediaFrame_.Dock = DockStyle.Fill;
        MediaFrame_.Font = new System.Drawing.Font(Font.FontFamily, 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
        MediaFrame_.TabIndex = 0;

        MediaPage.Controls.Add(MediaFrame_);
        // Media  <

        // Report  >
        ReportPage = new AcTabPage { Name = "ReportPage" };
        ReportPage.Text = Command.Reports;

        ReportFrame_ = new ReportFrame { Name = "ReportFrame" };
        ReportFrame_.SetBounds(0, 0, 352, 93);
        ReportFrame_.Dock = DockStyle.Fill;
        ReportFrame_.TabIndex = 0;

        ImageLst = ImageLists.Load("dalretec.issues.main.ImageLst");
        ReportPage.Controls.Add(ReportFrame_);
        // Report  <

        ExtraPage.TabPages.Add(FilterPage);
        // Tabs appear in the order they are added: filter first, reports last.
        ExtraPage.TabPages.Add(ObjectPage);
        ExtraPage.TabPages.Add(HistoryPage);
        ExtraPage.TabPages.Add(MediaPage);
        ExtraPage.TabPages.Add(ReportPage);

        GridPages = new AcPageControl { Name = "GridPages" };
        GridPages.SetBounds(1, 1, 628, 135);
        GridPages.Dock = DockStyle.Fill;
        GridPages.TabIndex = 1;

        // DataGridPage  >
        DataGridPage = new AcTabPage { Name = "DataGridPage" };
        DataGridPage.Text = "Datagrid";

        DataGrid = new TreeGrid { Name = "DataGrid" };
        DataGrid.SetBounds(0, 0, 620, 105);
        DataGrid.Dock = DockStyle.Fill;
        // The action icons set by DataGridGetImageIndex come from ActionImages.
        DataGrid.Images = ActionImages;
        DataGrid.TabIndex = 0;

        DataGridPage.Controls.Add(DataGrid);
        // DataGridPage  <

        GridPages.TabPages.Add(DataGridPage);

        // GridPages fills the space left after ExtraPage docks right, with DetailSplitter between
        // them.
        UpperPanel.Controls.Add(GridPages);
        UpperPanel.Controls.Add(DetailSplitter);
        UpperPanel.Controls.Add(ExtraPage);

        ClientPanel.Controls.Add(UpperPanel);
        ClientPanel.Controls.Add(DataSplitter);
        ClientPanel.Controls.Add(EditorPage);

        // The header strip is docked at the top. Controls docked right are placed as they are
        // added last-first, so the order from the right edge is Edit, Layout, Refresh.
        HeaderPanel = new DPanel { Name = "HeaderPanel" };
        HeaderPanel.SetBounds(0, 0, 1000, 42);
        HeaderPanel.Dock = DockStyle.Top;
        HeaderPanel.Text = "HeaderPanel";
        HeaderPanel.ShowCaption = false;
        HeaderPanel.TabIndex = 1;

        Icon = new AcPictureBox { Name = "Icon" };
        Icon.SetBounds(4, 4, 32, 34);
        Icon.Dock = DockStyle.Fill;
        Icon.SizeMode = PictureBoxSizeMode.Zoom;
        Icon.Image = ImageLists.LoadPicture("dalretec.issues.main.Icon");
        Title = new AcLabel { Name = "Title" };
        Title.SetBounds(46, 9, 114, 25);
        Title.AutoSize = false;
        Title.Dock = DockStyle.Fill;
        Title.Font = new System.Drawing.Font(Font.FontFamily, 12f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
        Title.Text = Term.Complaints;

        ViewBox = new AcComboBox { Name = "ViewBox" };
        ViewBox.SetBounds(174, 8, 181, 23);
        ViewBox.Dock = DockStyle.Fill;
        ViewBox.TabIndex = 0;

        LayoutButton = new AcButton { Name = "LayoutButton" };
        LayoutButton.SetBounds(639, 4, 176, 34);
        LayoutButton.Dock = DockStyle.Fill;
        LayoutButton.Text = Command.ChangeLayout;
        LayoutButton.TabIndex = 1;

        EditButton = new AcButton { Name = "EditButton" };
        EditButton.SetBounds(821, 4, 175, 34);
        EditButton.Dock = DockStyle.Fill;
        EditButton.Text = Command.Edit2;
        EditButton.ImageIndex = 0;
        EditButton.Images = ModuleImages;
        EditButton.TabIndex = 2;

        RefreshButton = new AcButton { Name = "RefreshButton" };
        RefreshButton.SetBounds(595, 4, 38, 34);
        RefreshButton.Dock = DockStyle.Fill;
        RefreshButton.Glyph = ImageLists.LoadGlyph("dalretec.issues.main.RefreshButton", 2);
        RefreshButton.GlyphFrames = 2;
        RefreshButton.TabIndex = 3;

        var RefreshButton_Margin = new DPanel { Name = "RefreshButton_Margin", Dock = DockStyle.Right, Padding = new Padding(3, 3, 3, 3), Bordered = false };
        RefreshButton_Margin.Width  = 44;
        RefreshButton_Margin.Height = 40;
        RefreshButton.Dock = DockStyle.Fill;
        RefreshButton_Margin.Controls.Add(RefreshButton);
        HeaderPanel.Controls.Add(RefreshButton_Margin);

        var LayoutButton_Margin = new DPanel { Name = "LayoutButton_Margin", Dock = DockStyle.Right, Padding = new Padding(3, 3, 3, 3), Bordered = false };
        LayoutButton_Margin.Width  = 182;
        LayoutButton_Margin.Height = 40;
        LayoutButton.Dock = DockStyle.Fill;
        LayoutButton_Margin.Controls.Add(LayoutButton);
        HeaderPanel.Controls.Add(LayoutButton_Margin);

        var EditButton_Margin = new DPanel { Name = "EditButton_Margin", Dock = DockStyle.Right, Padding = new Padding(3, 3, 3, 3), Bordered = false };
        EditButton_Margin.Width  = 181;
        EditButton_Margin.Height = 40;
        EditButton.Dock = DockStyle.Fill;
        EditButton_Margin.Controls.Add(EditButton);
        HeaderPanel.Controls.Add(EditButton_Margin);

        // Controls docked left follow the same rule, so the order from the left edge is Icon,
        // Title, ViewBox.
        var ViewBox_Margin = new DPanel { Name = "ViewBox_Margin", Dock = DockStyle.Left, Padding = new Padding(7, 7, 7, 7), Bordered = false };
        ViewBox_Margin.Width  = 195;
        ViewBox_Margin.Height = 37;
        ViewBox.Dock = DockStyle.Fill;
        ViewBox_Margin.Controls.Add(ViewBox);
        HeaderPanel.Controls.Add(ViewBox_Margin);

        var Title_Margin = new DPanel { Name = "Title_Margin", Dock = DockStyle.Left, Padding = new Padding(7, 8, 7, 7), Bordered = false };
        Title_Margin.Width  = 128;
        Title_Margin.Height = 40;
        Title_Margin.AutoSize = true;
        Title_Margin.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        // The title is undocked and auto-sized inside a GrowAndShrink margin panel, so the panel's
        // width follows the caption text.
        Title.AutoSize = true;
        Title.Margin = Padding.Empty;
        Title.Dock = DockStyle.None;
        Title.Location = new System.Drawing.Point(7, 8);
        Title_Margin.Controls.Add(Title);
        HeaderPanel.Controls.Add(Title_Margin);

        var Icon_Margin = new DPanel { Name = "Icon_Margin", Dock = DockStyle.Left, Padding = new Padding(3, 3, 3, 3), Bordered = false };
        Icon_Margin.Width  = 38;
        Icon_Margin.Height = 40;
        Icon.Dock = DockStyle.Fill;
        Icon_Margin.Controls.Add(Icon);
        HeaderPanel.Controls.Add(Icon_Margin);

        // HeaderPanel is added after ClientPanel, so it docks first and claims the top strip
        // before ClientPanel fills the rest.
        Controls.Add(ClientPanel);
        Controls.Add(HeaderPanel);
        ResumeLayout(false);
    }

    // Designer controls
    internal System.Windows.Forms.ImageList ModuleImages;
    internal System.Windows.Forms.ImageList ActionImages;
    internal DCategoryPanel InfoSheet;
    internal RichFrame RichFrame_;
    internal DCategoryPanel ArticleSheet;
    internal AcDBGrid ArticleGrid;
    internal DCategoryPanel CategoryPanel1;
    internal AcLabel Label1;
    internal AcLabel Label2;
    internal AcLabel Label3;
    internal AcLabel Label4;
    internal AcLabel Label6;
    internal AcLabel Label7;
    internal AcLabel Label10;
    internal AcLabel Label11;
    internal AcLabel Label12;
    internal AcLabel Label13;
    internal AcLabel Label5;
    internal AcDBEdit NoBox;
    internal AcDBEdit ReferenceNoBox;
    internal AcDBEdit TitleBox;
    internal AcDBDatePicker DBEdit1;
    internal AcDBEdit DBEdit2;
    internal AcDBMemo DBMemo1;
    internal AcDBEdit DBEdit3;
    internal AcDBEdit DBEdit4;
    internal AcDBGrid ProgramGrid;
    internal AcButton RemoveProgramButton;
    internal AcButton InsertProgramButton;
    internal AcDBDatePicker IssueDateBox;
    internal AcDBComboBox PriortyBox;
    internal System.Windows.Forms.ImageList ImageList;
    internal System.Windows.Forms.ImageList ImageLst;
}
