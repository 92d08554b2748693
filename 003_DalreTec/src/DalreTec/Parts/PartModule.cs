/*
 * Drives the parts screen. Load fills the main grid with one PartData per parts row, built from a
 * single SELECT whose subqueries add the external number, supplier, quarantine and stock figures.
 * Each focus change runs DataGridChange, which loads the focused part's row, program links,
 * company links and release history into four data sources bound to the editor controls. The
 * per-record tables sit in _pSet, _pprgSet, _pfSet and _phSet; CloseRecord clears them before
 * every reload, so most actions first check that _pSet holds a row. Changes go straight to the
 * database through the connector, and afterwards the focused grid node is patched in place instead
 * of reloading the list.
 */
namespace DalreTec.Parts
{
    using System;
    using System.Data;
    using System.Windows.Forms;
    using Zentevik.Connector;
    using Zentevik.Controls;
    using DalreTec.Base;
    using static DalreTec.Base.Res;
    using DalreTec.Module;
    using Microsoft.VisualBasic;
    using Message = DalreTec.Base.Res.Message;

    public partial class PartModule : GridView
    {
        /// <summary>
        /// The focused part's single parts row plus its group name; RecordId, the header editors
        /// and most actions read Rows[0] and treat null or zero rows as "no record open".
        /// </summary>
        private DataTable _pSet;

        /// <summary>
        /// The part_programs rows of the focused part; RemoveProgramButtonClick indexes it by the
        /// program grid's current row.
        /// </summary>
        private DataTable _pprgSet;

        /// <summary>
        /// The company links of the focused part, limited to active ones while _showActives is set;
        /// ReplaceCompanyClick and DeleteCompanyClick index it by the company grid's current row.
        /// </summary>
        private DataTable _pfSet;

        /// <summary>
        /// Release history rows of the focused part, shown in HistoryGrid through HistorySource.
        /// </summary>
        private DataTable _phSet;

        /// <summary>
        /// When true, LoadCompanies adds an "active &gt; 0" condition; it starts true and is then
        /// copied from the checkbox on each click.
        /// </summary>
        private bool _showActives;

        /// <summary>
        /// Set on the first SetConnector call with a connector, so that later calls do not register
        /// the filter list a second time.
        /// </summary>
        private bool _filtersAdded;

        private readonly AcContextMenu _dataMenu;
        private readonly AcMenuItem _insertDataItem;
        private readonly AcMenuItem _modifyDataItem;
        private readonly AcMenuItem _renameRecordItem;
        private readonly AcMenuItem _copyRecordItem;
        private readonly AcMenuItem _duplicateItem;
        private readonly AcMenuItem _activateItem;
        private readonly AcMenuItem _deactivateItem;
        private readonly AcMenuItem _addToPrintListItem;
        private readonly AcMenuItem _resetPrintListItem;
        private readonly AcMenuItem _selectAllItem;
        private readonly AcMenuItem _unselectAllItem;
        private readonly AcMenuItem _openPlmItem;
        private readonly AcMenuItem _copyPartNoItem;
        private readonly AcMenuItem _quarantineItem;
        private readonly AcMenuItem _bookStockItem;
        private readonly AcMenuItem _importItem;
        private readonly AcContextMenu _companyPopup;
        private readonly AcMenuItem _insertCompanyItem;
        private readonly AcMenuItem _deleteCompanyItem;
        private readonly AcMenuItem _replaceCompanyItem;

        /// <summary>
        /// Each source wraps one of the per-record tables; the designer ties an editor to a source
        /// by putting the source's field name in the editor's AccessibleDescription ("EditorSource"
        /// or "CompanySource").
        /// </summary>
        private readonly AcDataSource EditorSource;
        private readonly AcDataSource CompanySource;
        private readonly AcDataSource ProgramSource;
        private readonly AcDataSource HistorySource;

        /// <summary>
        /// Created on first use through CompanyFilterDialog and shared by insert and replace.
        /// </summary>
        private SelectCompanyDialog _companyFilter;

        /// <summary>
        /// Kept between uses so the same dialog instance is shown again until it is disposed.
        /// </summary>
        private PartQuarantineDialog _quarantineDialog;

        /// <summary>
        /// Created on the first stock booking and reused for later bookings.
        /// </summary>
        private BookingDialog _bookingDialog;

        /// <summary>
        /// The constructor builds the menus and data sources, then the designer controls, then
        /// hooks handlers and defines the grid columns; the handlers attach to controls that only
        /// exist after BuildControls.
        /// </summary>
        public PartModule()
        {
            // Matches the initial state of company loading: only active links until the checkbox
            // is clicked.
            this._showActives = true;

            this._dataMenu = new AcContextMenu();
            this._insertDataItem = new AcMenuItem { Text = Term.Create };
            this._modifyDataItem = new AcMenuItem { Text = Command.Edit2 };
            this._renameRecordItem = new AcMenuItem { Text = Command.ChangeNumber };
            this._copyRecordItem = new AcMenuItem { Text = Term.Copy };
            this._duplicateItem = new AcMenuItem { Text = Command.Duplicate };
            this._activateItem = new AcMenuItem { Text = Term.Activate };
            this._deactivateItem = new AcMenuItem { Text = Command.Deactivate };
            this._addToPrintListItem = new AcMenuItem { Text = Term.AddToPrintSelection };
            this._resetPrintListItem = new AcMenuItem { Text = Term.ResetPrintSelection };
            this._selectAllItem = new AcMenuItem { Text = Term.SelectAll };
            this._unselectAllItem = new AcMenuItem { Text = Term.ClearSelection };
            this._openPlmItem = new AcMenuItem { Text = Term.OpenPLM };
            this._copyPartNoItem = new AcMenuItem { Text = Term.CopyItemNumber };
            this._quarantineItem = new AcMenuItem
            {
                Text = Term.ManageQuarantine,
                ShortcutKeys = Keys.Control | Keys.Q
            };
            this._bookStockItem = new AcMenuItem { Text = Command.BookStock };
            this._importItem = new AcMenuItem { Text = Command.ImportItems };
            this._companyPopup = new AcContextMenu();
            this._insertCompanyItem = new AcMenuItem { Text = Command.Add2 };
            this._deleteCompanyItem = new AcMenuItem { Text = Command.Delete };
            this._replaceCompanyItem = new AcMenuItem { Text = Command.Replace };
            this.EditorSource = new AcDataSource();
            this.CompanySource = new AcDataSource();
            this.ProgramSource = new AcDataSource();
            this.HistorySource = new AcDataSource();

            // BuildControls creates every designer control; CompanyGrid, ProgramGrid and the
            // buttons used below are null until it has run.
            this.BuildControls();

            this.WireGridView();

            // Separators split the menu into record editing, status, print list and selection,
            // external actions, and stock tools.
            this._dataMenu.Items.AddRange(new ToolStripItem[]
            {
                this._insertDataItem,
                this._modifyDataItem,
                this._renameRecordItem,
                this._copyRecordItem,
                new AcMenuSeparator(),
                this._duplicateItem,
                this._activateItem,
                this._deactivateItem,
                new AcMenuSeparator(),
                this._addToPrintListItem,
                this._resetPrintListItem,
                this._selectAllItem,
                this._unselectAllItem,
                new AcMenuSeparator(),
                this._openPlmItem,
                this._copyPartNoItem,
                new AcMenuSeparator(),
                this._quarantineItem,
                this._bookStockItem,
                this._importItem
            });
            this.NiceGrid.ContextMenuStrip = this._dataMenu;
            this._insertDataItem.Click += (_, _) => this.InsertRecord();
            this._modifyDataItem.Click += (_, _) => this.ModifyRecord();
            this._renameRecordItem.Click += (_, _) => this.RenameRecordClick();
            // Copies the grid content to the clipboard; the false argument is passed through
            // unchanged to the grid.
            this._copyRecordItem.Click += (_, _) => this.NiceGrid.CopyToClipboard(false);
            this._duplicateItem.Click += (_, _) => this.DuplicateClick();
            // Both status items go through SetStatus, which holds the rights check, the
            // current-state rules and the confirmation prompt.
            this._activateItem.Click += (_, _) => this.SetStatus(DataStatus.dsOpened);
            this._deactivateItem.Click += (_, _) => this.SetStatus(DataStatus.dsClosed);
            this._addToPrintListItem.Click += (_, _) => this.AddPartsToPrintListClick();
            this._resetPrintListItem.Click += (_, _) => this.ResetPrintListItemClick();
            // Select all and clear selection set or remove the checked flag on every top-level
            // row, which is what AddPartsToPrintListClick reads.
            this._selectAllItem.Click += (_, _) => this.SetAllChecked(true);
            this._unselectAllItem.Click += (_, _) => this.SetAllChecked(false);
            this._openPlmItem.Click += (_, _) => this.OpenPartsItemClick();
            // The menu item and the small button next to the suffix box run the same copy of
            // number plus suffix.
            this._copyPartNoItem.Click += (_, _) => this.CopyPartNoButtonClick();
            this._quarantineItem.Click += (_, _) => this.EditQuarantineClick();
            this._bookStockItem.Click += (_, _) => this.BookStockClick();
            this._importItem.Click += (_, _) => this.ImportPartsClick();

            this._insertCompanyItem.Click += (_, _) => this.InsertCompanyClick();
            this._deleteCompanyItem.Click += (_, _) => this.DeleteCompanyClick();
            this._replaceCompanyItem.Click += (_, _) => this.ReplaceCompanyClick();
            this._companyPopup.Items.AddRange(new ToolStripItem[]
            {
                this._insertCompanyItem,
                this._deleteCompanyItem,
                this._replaceCompanyItem
            });
            this.CompanyGrid.ContextMenuStrip = this._companyPopup;
            this.RemoveProgramButton.Click += (_, _) => this.RemoveProgramButtonClick();
            this.InsertProgramButton.Click += (_, _) => this.InsertProgramButtonClick();
            this.CopyPartNoButton.Click += (_, _) => this.CopyPartNoButtonClick();
            this.ShowOnlyActiveCompaniesBox.Click += (_, _) => this.ShowOnlyActiveCompaniesBoxClick();
            // Every focus change in the main grid reloads the editor panes for the newly focused
            // part.
            this.NiceGrid.OnChange += (_, _) => this.DataGridChange();
            // Cell values are supplied on demand, so each row holds only its PartData and the text
            // comes from DataGridGetValue.
            this.NiceGrid.OnGetValue += DataGridGetValue;

            // Begin definition der Datengitterspalten
            this.NiceGrid.Options = TreeGridOptions.toHeader | TreeGridOptions.toGridLines | TreeGridOptions.toRowSelect;
            // The order of these nine columns is the index DataGridGetValue switches on: 0 is the
            // part number, 6 to 8 are the ST, QC and OTH quantities; moving or adding a column
            // needs the same change there.
            this.NiceGrid.AddColumn("Nr.", 160); // Spalte 1
            this.NiceGrid.AddColumn(Term.Revision, 64); // 2
            this.NiceGrid.AddColumn(Term.CustomerNo, 160); // 3
            this.NiceGrid.AddColumn(Term.Description2, 320, DX_DisplayFormat.dfText, AcControlOptions.coReadOnly); // 4
            this.NiceGrid.AddColumn(Term.Category, 120); // 5
            this.NiceGrid.AddColumn(Term.Supplier, 240, DX_DisplayFormat.dfText, AcControlOptions.coReadOnly); // 6
            this.NiceGrid.AddColumn("ST", 70, DX_DisplayFormat.dfInteger); // 7
            this.NiceGrid.AddColumn("QC", 70, DX_DisplayFormat.dfInteger); // 8
            this.NiceGrid.AddColumn(Term.OTH, 70, DX_DisplayFormat.dfInteger); // 9

            // The list starts sorted by the part-number column.
            this.NiceGrid.SortColumn = 0;

            // Each small grid reads from its own source; the sources only receive tables once a
            // part is focused.
            this.CompanyGrid.DataSource = this.CompanySource;
            this.ProgramGrid.DataSource = this.ProgramSource;
            this.HistoryGrid.DataSource = this.HistorySource;
            this.CompanyGrid.AddColumn(Term.Company, "company_name", 320).AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            // The program grid shows just the program_no field of the part_programs rows.
            DbBinding.SingleColumn(this.ProgramGrid, "program_no", 132);
            this.HistoryGrid.ControlOptions = AcControlOptions.None;
            // The field names here must match the column aliases selected in LoadHistory, such as
            // status_name from the generics subquery and date, description and reference_no from
            // the joined releases row.
            this.HistoryGrid.AddColumn("Nr.", "release_id", 90, "", HorizontalAlignment.Right);
            this.HistoryGrid.AddColumn(Term.Date, "date");
            this.HistoryGrid.AddColumn(Term.Reason, "description", 320);
            this.HistoryGrid.AddColumn(Term.PartRevision, "revision");
            this.HistoryGrid.AddColumn(Term.ReceiptStatus, "status_name", 120);
            this.HistoryGrid.AddColumn(Term.ReceivedOn, "start_date", 120);
            this.HistoryGrid.AddColumn(Term.Sequence, "start_ref", 120);
            this.HistoryGrid.AddColumn(Term.Reference, "reference_no", 160);
        }

        /// <summary>
        /// Null when no node is focused or its data is not a PartData; most handlers return early
        /// on that null.
        /// </summary>
        public PartData CurrentData => this.DataGrid.FocusedNode?.GetData() as PartData;

        /// <summary>
        /// The key of the open record is the part number from _pSet's first row, or null when no
        /// part is loaded.
        /// </summary>
        public override object RecordId
        {
            get
            {
                if (this._pSet == null || this._pSet.Rows.Count <= 0)
                {
                    return null;
                }

                return Convert.ToString(this._pSet.Rows[0]["no"]);
            }
        }

        /// <summary>
        /// Answers the host's questions about this module by info kind; kinds not listed return
        /// null.
        /// </summary>
        public override object GetInfo(ModuleInfo info, int index)
        {
            switch (info)
            {
                case ModuleInfo.miModuleID: return 2;
                case ModuleInfo.miModuleName: return "Component";
                case ModuleInfo.miModuleCaption: return Term.Item;
                case ModuleInfo.miSupportsFilter: return true;
                case ModuleInfo.miTableName: return "parts";
                case ModuleInfo.miSupportsObject: return true;
                case ModuleInfo.miSupportsHistory: return true;
                case ModuleInfo.miSupportsImage: return true;
                case ModuleInfo.miSupportsGroup: return false;
                // The view count of 6 must equal the names below and the cases in ViewSql; index
                // 1, Active, is the default view.
                case ModuleInfo.miViewCount: return 6;
                case ModuleInfo.miViewDefaultIndex: return 1;
                case ModuleInfo.miViewName:
                    return index switch
                    {
                        0 => Term.All,
                        1 => Term.Active,
                        2 => Term.Blocked,
                        3 => Term.RequalificationDue,
                        4 => Term.RequalificationDueSoon,
                        5 => Term.Favorites,
                        _ => ""
                    };
                // The view's SQL comes from ViewSql with the same index as the view name.
                case ModuleInfo.miViewSql: return ViewSql(index);
                default:
                    break;
            }

            return null;
        }

        /// <summary>
        /// Returns a WHERE-condition fragment for the selected view; an empty string, for All or
        /// any index outside 0 to 5, means no restriction.
        /// </summary>
        private static string ViewSql(int index)
        {
            switch (index)
            {
                case 0: return "";
                // Active keeps parts whose status equals the dsOpened value.
                case 1: return $"parts.status = {Connector.VarToSql((int)DataStatus.dsOpened)}";
                // Blocked keeps parts whose quarantine quantities sum to more than zero; a part
                // without quarantine rows sums to NULL and fails the comparison.
                case 2: return "((SELECT SUM(quarantines.quantity) FROM quarantines WHERE (quarantines.part_no = parts.no)) > 0)";
                // Due keeps active parts with at least one active company link whose
                // release_required equals 255 and whose validation date is missing or more than
                // 365 days old; for example a link validated 400 days ago makes the part due, one
                // validated 300 days ago does not.
                case 3: return $"(parts.status = {Connector.VarToSql((int)DataStatus.dsOpened)}) AND ((SELECT COUNT(*) FROM part_companies WHERE (part_companies.part_no = parts.no) AND (part_companies.active <> 0) AND (part_companies.release_required = {Connector.VarToSql(255)}) AND ((part_companies.validation_date IS NULL) OR (DATE_ADD(part_companies.validation_date, INTERVAL 365 DAY) < NOW()))) > 0)";
                // Due soon covers links validated but expiring within the next 42 days: validated
                // 340 days ago the 365-day mark is 25 days ahead, inside the window; validated 300
                // days ago it is 65 days ahead and outside.
                case 4: return $"(parts.status = {Connector.VarToSql((int)DataStatus.dsOpened)}) AND ((SELECT COUNT(*) FROM part_companies WHERE (part_companies.part_no = parts.no) AND (part_companies.active <> 0) AND (part_companies.release_required = {Connector.VarToSql(255)}) AND (part_companies.validation_date IS NOT NULL) AND (DATE_ADD(part_companies.validation_date, INTERVAL 365 DAY) BETWEEN NOW() AND DATE_ADD(NOW(), INTERVAL 42 DAY))) > 0)";
                // Favorites are the part_favorites rows for the user bound to :username, the same
                // table the print-list menu items fill and clear.
                case 5: return "(SELECT COUNT(*) FROM part_favorites WHERE (part_favorites.user_name = :username) AND (part_favorites.part_no = parts.no)) > 0";
            }

            return "";
        }

        /// <summary>
        /// Attaches a connector, registers the writers for the two editable sources, and on a real
        /// connector drops cached tables, adds the filters once and reloads the combo lists.
        /// </summary>
        protected override void SetConnector(Connector connector)
        {
            base.SetConnector(connector);

            // The writer registrations run before the null check, so they are made even for a null
            // connector; parts are keyed by no and company links by the pair part_no and
            // company_no.
            this.UseWriter(this.EditorSource, "parts", "no");
            this.UseWriter(this.CompanySource, "part_companies", "part_no", "company_no");

            if (connector == null)
            {
                return;
            }
            // Dropping the cached tables keeps rows read through an earlier connector from being
            // shown or written back.
            this._pSet = null;
            this._pprgSet = null;
            this._pfSet = null;
            this._phSet = null;

            if (!this._filtersAdded)
            {
                this._filtersAdded = true;
                this.AddFilters();
            }

            // The four combo lists are read again on every connector change from the generic-value
            // rows for each table and field.
            this.LoadGenerics(this.CategoryBox, "parts", "category");
            this.LoadGenerics(this.GroupBox, "parts", "group_no");
            this.LoadGenerics(this.CompanyStatusBox, "part_companies", "status");
            this.LoadGenerics(this.CompanyTypeBox, "part_companies", "relation");
        }

        /// <summary>
        /// Clears the box first so repeated calls replace the list instead of appending; each item
        /// is written as "second column=first column", so a row (3, "Steel") becomes "Steel=3".
        /// </summary>
        private void LoadGenerics(AcComboBox box, string table, string field)
        {
            box.Items.Clear();
            foreach (DataRow row in this.Connector.OpenQuery(ConnectorSql.GenericSql(table, field)).Rows)
            {
                box.Items.Add($"{Convert.ToString(row[1])}={Convert.ToString(row[0])}");
            }
        }

        /// <summary>
        /// Each filter is an SQL condition with :p1 for the value the user enters; an optional
        /// third argument is a query returning KeyField and ListField pairs for a pick list.
        /// </summary>
        private void AddFilters()
        {
            // Search text matches the part number, the name, or the external part number of any
            // company link of the part, all through the same :p1 value.
            this.AddFilter(Term.SearchText, "(no LIKE :p1) OR (name LIKE :p1) OR (SELECT COUNT(*) FROM part_companies WHERE (part_companies.part_no = parts.no) AND (part_companies.ext_part_no LIKE :p1)) > 0");
            this.AddFilter(Term.Group, "group_no = :p1", "", null, DX_DisplayFormat.dfInteger);
            // The program pick list offers programs.no from programs with group_no 1 and status 1,
            // sorted by number.
            this.AddFilter(Term.Program, "(SELECT COUNT(*) FROM part_programs WHERE (part_programs.part_no = parts.no) AND (part_programs.program_no LIKE :p1)) > 0", "SELECT programs.no AS KeyField, programs.no AS ListField FROM programs WHERE (programs.group_no = 1) AND (programs.status = 1) ORDER BY programs.no;");
            // The supplier filter counts only active links whose relation is not 1, the same rule
            // Load uses to pick supplier_name.
            this.AddFilter(Term.Supplier, "(SELECT COUNT(*) FROM part_companies WHERE (part_companies.part_no = parts.no) AND (part_companies.company_no = :p1) AND (part_companies.relation <> " + Connector.VarToSql(1) + ") AND (part_companies.active > 0)) > 0", "SELECT no AS KeyField, name AS ListField FROM companies WHERE (status = " + Connector.VarToSql(1) + ") ORDER BY name");
            this.AddFilter(Term.TrackingNo, "(SELECT COUNT(*) FROM release_parts WHERE (release_parts.part_no = parts.no) AND (release_parts.release_id = :p1)) > 0", "", null, DX_DisplayFormat.dfInteger);
            this.AddFilter(Term.Belt, "(location LIKE :p1)");
        }

        /// <summary>
        /// Reloads the whole list for a filter built from the current view and filters, one
        /// PartData per parts row.
        /// </summary>
        public override void Load(string filter)
        {
            // The open record is closed and the grid emptied before the connector check, so with
            // no connector the screen is left blank.
            this.CloseRecord();
            this.NiceGrid.Clear();

            if (this.Connector == null)
            {
                return;
            }

            // An empty filter gives no WHERE clause; any other text is wrapped as it is, so
            // "status = 1" becomes " WHERE (status = 1)".
            var condition = filter != "" ? " WHERE (" + filter + ")" : "";
            // The external number is the first active link with a non-empty ext_part_no and
            // relation other than 0; supplier_name is the first active link with relation other
            // than 1; LIMIT 1 picks one row when several match. Stock is summed twice through
            // StockSql: at location ST and at every location other than ST and QC.
            var query = this.Connector.OpenQuery($"SELECT no, media_id, revision, (SELECT ext_part_no FROM part_companies WHERE (part_companies.part_no = parts.no) AND (part_companies.ext_part_no <> \"\") AND (part_companies.relation <> {Connector.VarToSql(0)}) AND (part_companies.active <> 0) LIMIT 1) AS ext_part_no, status, name, (SELECT CAST(SUM(quarantines.quantity) AS SIGNED) FROM quarantines WHERE (quarantines.part_no = parts.no)) AS quarantined, (SELECT name FROM generics WHERE (table_name = {Connector.VarToSql("parts")}) AND (field_name = {Connector.VarToSql("group_no")}) AND (no = parts.group_no)) AS group_name, (SELECT companies.name FROM companies LEFT JOIN part_companies ON companies.no = part_companies.company_no WHERE (part_companies.part_no = parts.no) AND (part_companies.relation <> {Connector.VarToSql(1)}) AND (part_companies.active > 0) LIMIT 1) AS supplier_name, {StockSql("stock_st", $"(stock.location = {Connector.VarToSql("ST")})")}, {StockSql("stock_oth", $"(stock.location NOT IN ({Connector.VarToSql("ST")}, {Connector.VarToSql("QC")}))")}, location FROM parts{condition}");
            this.NiceGrid.BeginUpdate();
            try
            {
                foreach (DataRow row in query.Rows)
                {
                    // Aggregates are NULL for a part without stock or quarantine rows, so DBNull
                    // becomes 0; Category is filled from group_name, not the category column.
                    this.NiceGrid.AddChild(null, new PartData
                    {
                        Id = Convert.ToString(row["no"]) ?? "",
                        ImageId = row["media_id"] is DBNull ? 0 : Convert.ToInt32(row["media_id"]),
                        Revision = Convert.ToString(row["revision"]) ?? "",
                        CustomerNr = Convert.ToString(row["ext_part_no"]) ?? "",
                        State = (DataStatus)Convert.ToInt32(row["status"]),
                        Name = Convert.ToString(row["name"]) ?? "",
                        Quantity = row["quarantined"] is DBNull ? 0 : Convert.ToDouble(row["quarantined"]),
                        Stock = row["stock_st"] is DBNull ? 0 : Convert.ToDouble(row["stock_st"]),
                        Other = row["stock_oth"] is DBNull ? 0 : Convert.ToDouble(row["stock_oth"]),
                        Category = Convert.ToString(row["group_name"]) ?? "",
                        Vendor = Convert.ToString(row["supplier_name"]) ?? ""
                    });
                }
            }
            finally
            {
                // EndUpdate sits in finally so the grid resumes drawing even if a row fails to
                // convert.
                this.NiceGrid.EndUpdate();
            }
            // After a reload with at least one row and no focus, the first node is focused and
            // selected so the editor panes have a part to show.
            if (this.NiceGrid.TotalCount >= 1 && this.NiceGrid.FocusedNode == null)
            {
                this.NiceGrid.FocusedNode = this.NiceGrid.GetFirst();
                this.NiceGrid.SetSelected(this.NiceGrid.FocusedNode, true);
            }
        }

        /// <summary>
        /// Maps a grid column to the matching PartData field; column numbers follow the AddColumn
        /// order in the constructor, and any column beyond 8 shows an empty string.
        /// </summary>
        private static void DataGridGetValue(TreeGrid sender, int column, object nodeData, ref object value)
        {
            // A node whose data is not a PartData shows empty cells.
            if (nodeData is not PartData part)
            {
                value = "";
                return;
            }

            value = column switch
            {
                0 => part.Id,
                1 => part.Revision,
                2 => part.CustomerNr,
                3 => part.Name,
                4 => part.Category,
                5 => part.Vendor,
                6 => part.Stock,
                7 => part.Quantity,
                8 => part.Other,
                _ => ""
            };
        }

        /// <summary>
        /// Runs on each focus change: closes the old record, then loads the focused part's row and
        /// all three side tables.
        /// </summary>
        private void DataGridChange()
        {
            // CloseRecord runs even when nothing is focused, so leaving every row clears the
            // editors instead of leaving the old part on screen.
            this.CloseRecord();
            if (this.CurrentData == null)
            {
                return;
            }
            // Re-reads the full parts row for the focused id, adding group_name from the generics
            // table for the group combo and UpdateItem.
            this._pSet = this.Connector.OpenQuery($"SELECT parts.*, (SELECT name FROM generics WHERE (table_name = {Connector.VarToSql("parts")}) AND (field_name = {Connector.VarToSql("group_no")}) AND (no = parts.group_no)) AS group_name FROM parts WHERE (no = {Connector.VarToSql(this.CurrentData.Id)});");
            this.EditorSource.Table = this._pSet;
            this.EditorSource.Refresh();
            // EditorSource must hold the table before ShowHeader fills the editors from row 0; the
            // three loaders that follow each query by CurrentData.Id on their own.
            this.ShowHeader();
            this.LoadPrograms();
            this.LoadCompanies();
            this.LoadHistory();
        }

        /// <summary>
        /// Copies row 0 of _pSet into the header editors; with no row it leaves them as they are.
        /// </summary>
        private void ShowHeader()
        {
            if (this._pSet == null || this._pSet.Rows.Count == 0)
            {
                return;
            }

            var row = this._pSet.Rows[0];
            // Fills the controls tagged with "EditorSource", the tag the designer sets in the
            // header editors' AccessibleDescription; the lines below set the main editors
            // explicitly.
            DbBinding.Fill(this, row, "EditorSource");
            this.NoBox.Text = Convert.ToString(row["no"]) ?? "";
            this.NameBox.Text = Convert.ToString(row["name"]) ?? "";
            this.RevisionBox.Text = Convert.ToString(row["revision"]) ?? "";
            this.LocationBox.Text = Convert.ToString(row["location"]) ?? "";
            this.CategoryBox.ComboText = Convert.ToString(row["category"]) ?? "";
            // A NULL group shows as an empty combo text instead of the string form of DBNull.
            this.GroupBox.ComboText = row["group_no"] is DBNull ? "" : Convert.ToString(row["group_no"]) ?? "";
        }

        /// <summary>
        /// Loads the program links of the focused part into ProgramSource; nothing happens without
        /// a focused part.
        /// </summary>
        private void LoadPrograms()
        {
            if (this.CurrentData == null)
            {
                return;
            }
            this._pprgSet = this.Connector.OpenQuery($"SELECT part_programs.* FROM part_programs WHERE (part_programs.part_no = {Connector.VarToSql(this.CurrentData.Id)});");
            this.ProgramSource.Table = this._pprgSet;
            this.ProgramSource.Refresh();
        }

        /// <summary>
        /// Loads the company links of the focused part, each with its company name from the
        /// companies table.
        /// </summary>
        private void LoadCompanies()
        {
            if (this.CurrentData == null)
            {
                return;
            }
            // With _showActives set only links whose active value is above zero are read.
            var cm = this._showActives ? $" AND (part_companies.active > 0)" : string.Empty;
            this._pfSet = this.Connector.OpenQuery($"SELECT part_companies.*, (SELECT companies.name FROM companies WHERE (companies.no = part_companies.company_no)) AS company_name FROM part_companies WHERE (part_companies.part_no = {Connector.VarToSql(this.CurrentData.Id)})" + cm + ";");
            this.CompanySource.Table = this._pfSet;
            this.CompanySource.Refresh();
            // The company detail panel is enabled only when at least one link was read; for
            // example with "active only" on and two inactive links the query returns no rows and
            // the panel stays disabled.
            this.CompanyPanel.Enabled = (this._pfSet.Rows.Count > 0);
        }

        /// <summary>
        /// Loads the release history of the focused part into HistorySource.
        /// </summary>
        private void LoadHistory()
        {
            if (this.CurrentData == null)
            {
                return;
            }
            // The LEFT JOIN keeps release_parts rows that have no matching release, with NULL
            // date, description and reference; rows are sorted newest release date first.
            this._phSet = this.Connector.OpenQuery($"SELECT release_parts.release_id, release_parts.part_no, release_parts.revision, release_parts.status, (SELECT generics.name FROM generics WHERE (generics.table_name = {Connector.VarToSql("release_parts")}) AND (generics.field_name = {Connector.VarToSql("status")}) AND (generics.no = release_parts.status)) AS status_name, release_parts.start_date, release_parts.start_ref, releases.date, releases.description, releases.reference_no FROM release_parts LEFT JOIN releases ON release_parts.release_id = releases.id WHERE (release_parts.part_no = {Connector.VarToSql(this.CurrentData.Id)}) ORDER BY releases.date DESC;");
            this.HistorySource.Table = this._phSet;
            this.HistorySource.Refresh();
        }

        /// <summary>
        /// Drops all four per-record tables and detaches them from their sources.
        /// </summary>
        public override void CloseRecord()
        {
            this._pSet = null;
            this._pprgSet = null;
            this._pfSet = null;
            this._phSet = null;
            // Detaching the sources as well as dropping the references keeps bound controls from
            // showing the previous part's values.
            this.EditorSource.Table = null;
            this.ProgramSource.Table = null;
            this.CompanySource.Table = null;
            this.HistorySource.Table = null;
        }

        private void ShowOnlyActiveCompaniesBoxClick()
        {
            // Copies the checkbox state into the flag and reloads the links with or without the
            // active condition.
            this._showActives = this.ShowOnlyActiveCompaniesBox.Checked;
            this.LoadCompanies();
        }

        private void CompanySourceDataChange()
        {
            this.CompanyPanel.Enabled = this._pfSet != null && this._pfSet.Rows.Count > 0;
        }

        /// <summary>
        /// Puts the part number followed by the suffix on the clipboard, for example "A100" and
        /// "-B" give "A100-B"; a NULL suffix adds nothing because Convert.ToString of DBNull is an
        /// empty string.
        /// </summary>
        private void CopyPartNoButtonClick()
        {
            if (this._pSet == null || this._pSet.Rows.Count == 0)
            {
                return;
            }

            DataRow row = this._pSet.Rows[0];
            Clipboard.SetText(Convert.ToString(row["no"]) + Convert.ToString(row["suffix"]));
        }

        /// <summary>
        /// Opens the loaded part for editing; needs leader rights in the parts module and a loaded
        /// row.
        /// </summary>
        protected override bool ModifyRecord()
        {
            if (this.Connector == null || !this.Connector.UserHasRights(ModuleId.miParts, ModuleRights.mrLeader, true))
            {
                return false;
            }

            if (this._pSet == null || this._pSet.Rows.Count == 0)
            {
                return false;
            }

            // Only parts whose status value is not above dsOpened's can be edited; others get an
            // error and stay closed.
            if (Convert.ToInt32(this._pSet.Rows[0]["status"]) > (int)DataStatus.dsOpened)
            {
                Dialogs.DX_ShowError(Message.OnlyActiveRecordsCanBe);
                return false;
            }

            // The edit stays open until SaveRecord clears Editing again.
            this.Editing = true;
            return true;
        }

        /// <summary>
        /// Writes the header editors to the parts row, promotes a new part to active, then
        /// refreshes the editors and the grid node.
        /// </summary>
        protected override bool SaveRecord()
        {
            if (this.Connector == null || this._pSet == null || this._pSet.Rows.Count == 0)
            {
                return false;
            }

            string no = Convert.ToString(this._pSet.Rows[0]["no"]) ?? "";
            var status = (DataStatus)Convert.ToInt32(this._pSet.Rows[0]["status"]);
            // A part still in dsCreated, as InsertRecord stores it, becomes dsOpened on its first
            // save; any other status is written back unchanged.
            if (status == DataStatus.dsCreated)
            {
                status = DataStatus.dsOpened;
            }

            // Name, revision and location are written as their editor text, category and group
            // through DbBinding.IntOrNull, all for the row whose no equals the loaded part number.
            this.Connector.DoUpdate("parts", new[] { "name", "revision", "location", "category", "group_no", "status" },
                new object[]
                {
                    this.NameBox.Text,
                    this.RevisionBox.Text,
                    this.LocationBox.Text,
                    DbBinding.IntOrNull(this.CategoryBox),
                    DbBinding.IntOrNull(this.GroupBox),
                    (int)status
                }, "no = " + Connector.VarToSql(no));
            // While the source is editing, the group combo's text is copied into its group_no
            // field before Post so the posted row matches what was written.
            var groupField = this.EditorSource.FieldByName("group_no");
            if (groupField != null && this.EditorSource.Editing)
            {
                groupField.Text = this.GroupBox.ComboText;
            }
            this.EditorSource.Post();
            // The editors and grid node are refreshed from _pSet's in-memory row; the database is
            // not read again here.
            this.ShowHeader();
            this.UpdateItem();
            this.Editing = false;
            return true;
        }

        /// <summary>
        /// Copies number, revision, name, status and group name from row 0 into the focused node's
        /// PartData and repaints only that node; supplier, stock and quarantine figures keep their
        /// loaded values.
        /// </summary>
        public override void UpdateItem()
        {
            if (this.CurrentData == null || this._pSet == null || this._pSet.Rows.Count == 0)
            {
                return;
            }

            var row = this._pSet.Rows[0];
            var data = this.CurrentData;
            data.Id = Convert.ToString(row["no"]) ?? "";
            data.Revision = Convert.ToString(row["revision"]) ?? "";
            data.Name = Convert.ToString(row["name"]) ?? "";
            data.State = (DataStatus)Convert.ToInt32(row["status"]);
            data.Category = Convert.ToString(row["group_name"]) ?? "";
            this.NiceGrid.InvalidateNode(this.NiceGrid.FocusedNode);
        }

        /// <summary>
        /// Activates or blocks the loaded part after a rights check, state rules and a
        /// confirmation, then reloads it and updates its grid node; returns false whenever it stops
        /// early.
        /// </summary>
        public override bool SetStatus(DataStatus status)
        {
            if (this.Connector == null || this._pSet == null || this._pSet.Rows.Count == 0)
            {
                return false;
            }

            if (!this.Connector.UserHasRights(ModuleId.miParts, ModuleRights.mrLeader, true))
            {
                return false;
            }

            var currentState = (DataStatus)Convert.ToInt32(this._pSet.Rows[0]["status"]);
            // Activating a part that is already active does nothing and returns false.
            if (status == DataStatus.dsOpened && currentState == DataStatus.dsOpened)
            {
                return false;
            }

            // Blocking is refused when the current status value is 2 or higher.
            if (status == DataStatus.dsClosed && (int)currentState >= 2)
            {
                return false;
            }

            if (Dialogs.DX_ShowExclamation(status == DataStatus.dsOpened ? "Artikel aktivieren?" : "Artikel sperren?") != DialogResult.Yes)
            {
                return false;
            }

            string no = Convert.ToString(this._pSet.Rows[0]["no"]) ?? "";
            // Only the status column is written; AddUpdate then records the change and
            // DataGridChange reloads the part so _pSet and the editors match the database.
            this.Connector.DoUpdate("parts", new[] { "status" }, new object[] { (int)status }, "no = " + Connector.VarToSql(no), false);
            this.AddUpdate(status, "Status geändert.");
            this.DataGridChange();

            // DataGridChange does not touch the node, so its state is set here to show the new
            // status in the grid.
            if (this.CurrentData != null)
            {
                this.CurrentData.State = status;
            }

            this.NiceGrid.InvalidateNode(this.NiceGrid.FocusedNode);
            return true;
        }

        /// <summary>
        /// Stores a new media id for the loaded part; plain user rights are enough here, unlike
        /// status and header edits.
        /// </summary>
        public override bool SetImageId(uint imageId)
        {
            if (this.Connector == null || !this.Connector.UserHasRights(ModuleId.miParts, ModuleRights.mrUser, true))
            {
                return false;
            }

            if (this._pSet == null || this._pSet.Rows.Count == 0)
            {
                return false;
            }

            string no = Convert.ToString(this._pSet.Rows[0]["no"]) ?? "";
            this.Connector.DoUpdate("parts", new[] { "media_id" }, new object[] { (int)imageId }, "no = " + Connector.VarToSql(no), false);
            // The cached row is updated as well so GetImageId returns the new id without a reload.
            this._pSet.Rows[0]["media_id"] = imageId;
            return true;
        }

        protected override string GetImageParentId()
        {
            // The image owner id is the part number, or an empty string when no part is loaded.
            return this.RecordId?.ToString() ?? "";
        }

        protected override uint GetImageId()
        {
            // Reads media_id from the cached row; no record or a NULL media_id gives 0.
            return this._pSet != null && this._pSet.Rows.Count > 0 && this._pSet.Rows[0]["media_id"] is not DBNull ? Convert.ToUInt32(this._pSet.Rows[0]["media_id"]) : 0U;
        }

        protected override void SetEditing(bool value)
        {
            base.SetEditing(value);
            // The main grid is disabled while editing so focus cannot move to another part; a
            // focus change would run DataGridChange and close the record being edited.
            this.NiceGrid.Enabled = !value;
        }

        /// <summary>
        /// Creates a part from PartCreateDialog, optionally with one company link, adds it to the
        /// grid and opens it for editing.
        /// </summary>
        protected override void InsertRecord()
        {
            if (this.Connector == null || !this.Connector.UserHasRights(ModuleId.miParts, ModuleRights.mrLeader, true))
            {
                return;
            }

            var dialog = new PartCreateDialog(this.Connector);
            if (!dialog.Execute())
            {
                return;
            }

            string no = Convert.ToString(dialog.GetValue("no")) ?? "";
            string name = Convert.ToString(dialog.GetValue("name")) ?? "";
            string companyNo = Convert.ToString(dialog.GetValue("company_no")) ?? "";

            // The new part is stored with status dsCreated and type 1; SaveRecord turns the status
            // into dsOpened on the first save.
            this.Connector.DoInsert("parts", new[] { "no", "revision", "status", "name", "group_no", "type" }, 
                new object[] { no, dialog.GetValue("revision"), (int)DataStatus.dsCreated, name, dialog.GetValue("group_no"), 1 });

            // An empty company number from the dialog skips the link row; otherwise it is created
            // with relation 0, active 255, release_required 255 and status 0.
            if (companyNo != "")
            {
                this.Connector.DoInsert("part_companies", new[] { "part_no", "company_no", "relation", "active", "release_required", "status" }, 
                    new object[] { no, companyNo, 0, 255, 255, 0 });
            }

            // The new node carries only id, state and name; its other columns stay empty until the
            // list is loaded again.
            var node = this.NiceGrid.AddChild(null, new PartData { Id = no, State = DataStatus.dsCreated, Name = name });
            this.NiceGrid.FocusedNode = node;
            node.States |= TreeGridNodeStates.nsSelected;

            // The creation is recorded with an empty text, and the record opens straight into
            // editing.
            this.AddUpdate(DataStatus.dsCreated, "");
            this.Editing = true;
        }

        private SelectCompanyDialog CompanyFilterDialog
        {
            get
            {
                // Created once with the connector current at that moment and reused afterwards,
                // keeping that connector.
                return this._companyFilter ?? (this._companyFilter = new SelectCompanyDialog { Connector = this.Connector});
            }
        }

        public override void DeleteRecord(object sender)
        {
            // Parts are never deleted from this screen; the user only sees an info message.
            Dialogs.DX_ShowInfo(Message.ItemsCannotBeDeletedPlease);
        }

        protected override void ViewBoxChanged()
        {
        }

        public override string GetGroupData(int index)
        {
            return "";
        }

        /// <summary>
        /// Copies the loaded part under a new number after leader rights, a confirmation and a
        /// number prompt.
        /// </summary>
        private void DuplicateClick()
        {
            if (this._pSet == null || this._pSet.Rows.Count == 0 || this.Connector == null)
            {
                return;
            }

            if (!this.Connector.UserHasRights(ModuleId.miParts, ModuleRights.mrLeader, true))
            {
                return;
            }

            if (Dialogs.DX_ShowExclamation(Term.DuplicateRecord) != DialogResult.Yes)
            {
                return;
            }
            // A cancelled input box returns an empty string, which the length check rejects like
            // any number shorter than four characters, for example "A12".
            var newId = Interaction.InputBox("Geben Sie eine neue Nummer ein", "DalreTec");
            if (newId.Length < 4)
            {
                Dialogs.DX_ShowError(Message.InvalidValuePleaseEnterA);
                return;
            }

            // buffer is the SQL literal of the source part number, shared by the three copy
            // statements.
            var buffer = Connector.VarToSql(Convert.ToString(this._pSet.Rows[0]["no"]));
            // Three INSERT ... SELECT statements copy the parts row, its program links and its
            // company links under newId; history, stock and quarantine rows are not copied.
            this.Connector.DoSql($"INSERT INTO parts (no, revision, media_id, status, name, category, group_no, type) SELECT {Connector.VarToSql(newId)} AS no, revision, media_id, status, name, category, group_no, type FROM parts WHERE (parts.no = {buffer})");
            this.Connector.DoSql($"INSERT INTO part_programs (part_no, program_no) SELECT {Connector.VarToSql(newId)} AS part_no, program_no FROM part_programs WHERE (part_programs.part_no = {buffer})");
            this.Connector.DoSql($"INSERT INTO part_companies (part_no, company_no, part_name, status, release_date, validation_date, price, release_required, relation, active, ext_part_no) SELECT {Connector.VarToSql(newId)} AS part_no, company_no, part_name, status, release_date, validation_date, price, release_required, relation, active, ext_part_no FROM part_companies WHERE (part_companies.part_no = {buffer})");
            this.AddUpdate(DataStatus.dsCreated, "");
            // The copy appears in the grid with id and name only; status and other columns stay
            // empty until the next Load.
            this.NiceGrid.AddChild(null, new PartData { Id = newId, Name = Convert.ToString(this._pSet.Rows[0]["name"]) ?? "" });
        }

        /// <summary>
        /// Changes the loaded part's number in parts and in every table that stores it, after
        /// checking that the new number is not used anywhere.
        /// </summary>
        private void RenameRecordClick()
        {
            static string Q(string value) => Connector.VarToSql(value);
            if (this._pSet == null || this._pSet.Rows.Count == 0 || this.Connector == null)
            {
                return;
            }

            if (!this.UserHasRights(ModuleRights.mrLeader))
            {
                return;
            }

            string oldNo = Convert.ToString(this._pSet.Rows[0]["no"]) ?? "";
            string newNo = Interaction.InputBox("Geben Sie eine neue Nummer ein: ", "DalreTec", oldNo);
            // Exists counts rows whose given column equals the new number; a null count from
            // GetCount is treated as 0.
            bool Exists (string table, string field) => Convert.ToInt64(this.Connector.GetCount("*", table, field + " = " + Q(newNo)) ?? 0) > 0;

            // An empty entry, which a cancelled box also gives, or an unchanged number ends the
            // rename.
            if (newNo == "" || newNo == oldNo)
            {
                return;
            }

            // The new number has to be unused in parts and in each dependent table checked below,
            // so that the updates that follow cannot merge this part's rows with rows already
            // filed under that number.
            if (Exists("parts", "no"))
            {
                Dialogs.DX_ShowError(Message.TheNewNumberAlreadyExists);
                return;
            }
            if (Exists("part_programs", "part_no") || Exists("part_companies", "part_no"))
            {
                Dialogs.DX_ShowError(Message.TheNewNumberAlreadyExists);
                return;
            }
            if (Exists("quarantines", "part_no") || Exists("quarantine_details", "part_no"))
            {
                Dialogs.DX_ShowError(Message.TheNewNumberAlreadyExists);
                return;
            }
            if (Exists("release_parts", "part_no") || Exists("release_parts", "old_part_no"))
            {
                Dialogs.DX_ShowError(Message.TheNewNumberAlreadyExists);
                return;
            }
            if (Exists("issue_parts", "part_no"))
            {
                Dialogs.DX_ShowError(Message.TheNewNumberAlreadyExists);
                return;
            }

            var oldSql = Q(oldNo);
            // parts is renamed first, then each table holding the part number; every update
            // matches on the old number as an SQL literal.
            this.Connector.DoUpdate("parts", new[] { "no" }, new object[] { newNo }, "no = " + oldSql, false);
            // updates and attachments hold rows for several modules, so only rows whose
            // parent_type is the parts module are changed.
            this.Connector.DoUpdate("updates", new[] { "parent_id" }, new object[] { newNo }, "parent_id = " + oldSql + " AND parent_type = " + Connector.VarToSql((int)ModuleId.miParts), false);
            this.Connector.DoUpdate("part_companies", new[] { "part_no" }, new object[] { newNo }, "part_no = " + oldSql, false);
            this.Connector.DoUpdate("part_programs", new[] { "part_no" }, new object[] { newNo }, "part_no = " + oldSql, false);
            this.Connector.DoUpdate("attachments", new[] { "parent_id" }, new object[] { newNo }, "parent_id = " + oldSql + " AND parent_type = " + Connector.VarToSql((int)ModuleId.miParts), false);
            this.Connector.DoUpdate("issue_parts", new[] { "part_no" }, new object[] { newNo }, "part_no = " + oldSql, false);
            this.Connector.DoUpdate("inspection_details", new[] { "part_no" }, new object[] { newNo }, "part_no = " + oldSql, false);
            this.Connector.DoUpdate("dispatch_details", new[] { "part_no" }, new object[] { newNo }, "part_no = " + oldSql, false);
            this.Connector.DoUpdate("invoice_details", new[] { "part_no" }, new object[] { newNo }, "part_no = " + oldSql, false);
            this.Connector.DoUpdate("quarantines", new[] { "part_no" }, new object[] { newNo }, "part_no = " + oldSql, false);
            this.Connector.DoUpdate("quarantine_details", new[] { "part_no" }, new object[] { newNo }, "part_no = " + oldSql, false);
            this.Connector.DoUpdate("stock", new[] { "part_no" }, new object[] { newNo }, "part_no = " + oldSql, false);
            this.Connector.DoUpdate("release_parts", new[] { "part_no" }, new object[] { newNo }, "part_no = " + oldSql, false);
            // release_parts keeps the number in both part_no and old_part_no, and both columns are
            // renamed.
            this.Connector.DoUpdate("release_parts", new[] { "old_part_no" }, new object[] { newNo }, "old_part_no = " + oldSql, false);
            this.AddUpdate(DataStatus.dsUpdated, "Rename");

            // The node id is changed before DataGridChange, which queries every pane by
            // CurrentData.Id and so finds the part under its new number.
            if (this.CurrentData != null)
            {
                this.CurrentData.Id = newNo;
            }
            this.DataGridChange();
        }

        /// <summary>
        /// Links one more company to the loaded part; needs an open edit, leader rights and a
        /// company picked in the shared dialog.
        /// </summary>
        private void InsertCompanyClick()
        {
            if (!this.Editing || this.Connector == null || this._pSet == null || this._pSet.Rows.Count == 0)
            {
                return;
            }

            if (!this.Connector.UserHasRights(ModuleId.miParts, ModuleRights.mrLeader, true))
            {
                return;
            }

            // An ItemCount of zero means the dialog had nothing to pick, so no link is written.
            if (!this.CompanyFilterDialog.Execute() || this.CompanyFilterDialog.ItemCount == 0)
            {
                return;
            }
            var companyNo = this.CompanyFilterDialog.KeyValue();

            // New links start with relation 0, active 255, release_required 0 and status 0, then
            // the company list is reloaded.
            this.Connector.DoInsert("part_companies", 
                new[] { "part_no", "company_no", "relation", "active", "release_required", "status" }, 
                new object[] { Convert.ToString(this._pSet.Rows[0]["no"]), companyNo, 0, 255, 0, 0 });

            this.LoadCompanies();
        }

        /// <summary>
        /// Swaps the company of the selected link for one picked in the shared dialog; needs an
        /// open edit and leader rights.
        /// </summary>
        private void ReplaceCompanyClick()
        {
            if (!this.Editing || this.Connector == null || this._pfSet == null || this.CompanyGrid.CurrentRow == null)
            {
                return;
            }

            if (!this.Connector.UserHasRights(ModuleId.miParts, ModuleRights.mrLeader, true))
            {
                return;
            }

            if (!this.CompanyFilterDialog.Execute() || this.CompanyFilterDialog.ItemCount == 0)
            {
                return;
            }

            // The grid row index is used directly as an index into _pfSet, so the grid must list
            // the rows in table order.
            DataRow row = this._pfSet.Rows[this.CompanyGrid.CurrentRow.Index];
            // The link is found by its composite key part_no and company_no, and only company_no
            // is changed.
            this.Connector.DoUpdate("part_companies", new[] { "company_no" }, new object[] { this.CompanyFilterDialog.KeyValue()}, "(part_no = " + Connector.VarToSql(row["part_no"]) + ") AND (company_no = " + Connector.VarToSql(row["company_no"]) + ")", false);
            this.LoadCompanies();
        }

        /// <summary>
        /// Deletes the selected company link after a yes/no prompt, while an edit is open.
        /// </summary>
        private void DeleteCompanyClick()
        {
            if (!this.Editing || this._pfSet == null || this.CompanyGrid.CurrentRow == null || this.Connector == null)
            {
                return;
            }

            if (Dialogs.ShowDialog(Term.DeleteRecord, MessageBoxButtons.YesNo) != DialogResult.Yes)
            {
                return;
            }

            DataRow row = this._pfSet.Rows[this.CompanyGrid.CurrentRow.Index];
            // The delete matches both key columns of the selected row, taken from _pfSet by the
            // grid row index.
            this.Connector.DoDeleteSql("part_companies", new[] { "part_no", "company_no" }, new object[] { row["part_no"], row["company_no"] });
            this.LoadCompanies();
        }

        /// <summary>
        /// Links every program picked in SelectProgramDialog to the loaded part while an edit is
        /// open.
        /// </summary>
        private void InsertProgramButtonClick()
        {
            if (!this.Editing || this.Connector == null || this._pSet == null || this._pSet.Rows.Count == 0)
            {
                return;
            }

            var selector = new SelectProgramDialog {Connector = this.Connector};
            if (!selector.Execute())
            {
                return;
            }
            string partNo = Convert.ToString(this._pSet.Rows[0]["no"]);

            // Each selection is inserted on its own; a failing insert, such as a program already
            // linked, shows a message and the loop goes on with the next one.
            for (int i = 0; i < selector.SelectedCount; i++)
            {
                try
                {
                    this.Connector.DoInsert("part_programs", new[] { "part_no", "program_no" }, new object[] { partNo, selector.SelectedValue(i) });
                }
                catch (Exception)
                {
                    Dialogs.ShowDialog(Term.DuplicateEntry, MessageBoxButtons.OK);
                }
            }
            // The program list is reloaded once after all inserts.
            this.LoadPrograms();
        }

        /// <summary>
        /// Removes the program link under the program grid's current row while an edit is open.
        /// </summary>
        private void RemoveProgramButtonClick()
        {
            if (!this.Editing || this._pprgSet == null || this.ProgramGrid.CurrentRow == null || this.Connector == null)
            {
                return;
            }

            // As with companies, the grid row index must match the row order of _pprgSet.
            DataRow row = this._pprgSet.Rows[this.ProgramGrid.CurrentRow.Index];
            this.Connector.DoDeleteSql("part_programs", new[] { "part_no", "program_no" }, new object[] { row["part_no"], row["program_no"] });
            this.LoadPrograms();
        }

        /// <summary>
        /// Adds every checked part to the current user's favorites, the list the Favorites view
        /// shows.
        /// </summary>
        private void AddPartsToPrintListClick()
        {
            if (this.Connector == null)
            {
                return;
            }

            // Only top-level nodes are walked through NextSibling; that covers every row Load
            // adds, since all are added without a parent.
            for (var node = this.NiceGrid.GetFirst(); node != null; node = node.NextSibling)
            {
                if (!node.States.HasFlag(TreeGridNodeStates.nsChecked))
                {
                    continue;
                }

                if (node.GetData() is not PartData part)
                {
                    continue;
                }

                // One part_favorites row per checked part, keyed by part number and the
                // connector's user name.
                this.Connector.DoInsert("part_favorites", new[] { "part_no", "user_name" }, new object[] { part.Id, this.Connector.UserName });
            }

            // The filter change is raised once after the whole batch of inserts.
            this.RaiseFilterChange();
        }

        /// <summary>
        /// Deletes all favorites of the current user after a confirmation and reports when done.
        /// </summary>
        private void ResetPrintListItemClick()
        {
            if (this.Connector == null)
            {
                return;
            }

            if (Dialogs.DX_ShowExclamation(Message.ThisRemovesAllItemsFrom) != DialogResult.Yes)
            {
                return;
            }
            // Only the logged-in user's rows are removed; other users' favorites stay.
            this.Connector.DoSql($"DELETE FROM part_favorites WHERE (part_favorites.user_name = {Connector.VarToSql(this.Connector.UserName)});");
            this.RaiseFilterChange();
            Dialogs.DX_ShowInfo(Term.FavoritesWereReset);
        }

        /// <summary>
        /// Sets or clears the checked flag on every top-level node in one grid update.
        /// </summary>
        private void SetAllChecked(bool value)
        {
            // BeginUpdate and EndUpdate sit around the loop in try/finally so the grid resumes
            // drawing even if the loop throws.
            this.NiceGrid.BeginUpdate();
            try
            {
                for (var node = this.NiceGrid.GetFirst(); node != null; node = node.NextSibling)
                {
                    if (value)
                    {
                        node.States |= TreeGridNodeStates.nsChecked;
                    }
                    else
                    {
                        node.States &= ~TreeGridNodeStates.nsChecked;
                    }
                }
            }
            finally
            {
                this.NiceGrid.EndUpdate();
            }
        }

        /// <summary>
        /// Opens the loaded part in the external system whose address comes from the settings file.
        /// </summary>
        private void OpenPartsItemClick()
        {
            if (this._pSet == null || this._pSet.Rows.Count == 0 || this.SettingsFile == null)
            {
                return;
            }

            // Only the part of the number before the first '-' is used: "A100-02" becomes "A100",
            // and a number without '-' is used whole.
            string partNo = (Convert.ToString(this._pSet.Rows[0]["no"]) ?? "").Split('-')[0];
            // The placeholder "%__part_no__" in the configured address is replaced by that number;
            // an address without the placeholder is opened unchanged.
            string url = this.SettingsFile.PLMAddress.Replace("%__part_no__", partNo);
            // An empty configured address leaves an empty url, and nothing is opened.
            if (url == "")
            {
                return;
            }

            Shell.Open(url);
        }

        /// <summary>
        /// Opens the quarantine dialog for the loaded part; the rights checked are user rights in
        /// the issues module, not the parts module.
        /// </summary>
        public void EditQuarantineClick()
        {
            if (this.CurrentData == null || this._pSet == null || this._pSet.Rows.Count == 0 || this.Connector == null)
            {
                return;
            }

            if (!this.Connector.UserHasRights(ModuleId.miIssues, ModuleRights.mrUser, true))
            {
                return;
            }

            // The dialog is reused while it exists; a disposed instance is replaced with a new
            // one.
            if (this._quarantineDialog == null || this._quarantineDialog.IsDisposed)
            {
                this._quarantineDialog = new PartQuarantineDialog { Connector = this.Connector, SettingsFile = this.SettingsFile };
            }

            // Removing the handler before adding it keeps exactly one QuantityChanged subscription
            // however often the reused dialog is opened.
            this._quarantineDialog.OnQuantityChanged -= this.QuantityChanged;
            this._quarantineDialog.OnQuantityChanged += this.QuantityChanged;
            this._quarantineDialog.Execute(Convert.ToString(this._pSet.Rows[0]["no"]) ?? "");
        }

        protected override bool ProcessCmdKey(ref System.Windows.Forms.Message msg, Keys keyData)
        {
            // Ctrl+Q opens the quarantine dialog only while this module holds focus and no edit is
            // open; returning true consumes the key.
            if (keyData == (Keys.Control | Keys.Q) && this.ContainsFocus && !this.Editing)
            {
                this.EditQuarantineClick();
                return true;
            }

            return base.ProcessCmdKey(ref msg, keyData);
        }

        /// <summary>
        /// Updates the quarantine figure shown in the QC column for the node whose id matches; it
        /// stops at the first match, and an unknown number changes nothing.
        /// </summary>
        private void QuantityChanged(object sender, string partNo, int quantity)
        {
            for (var node = this.NiceGrid.GetFirst(); node != null; node = node.NextSibling)
            {
                if (node.GetData() is PartData data && data.Id == partNo)
                {
                    data.Quantity = quantity;
                    this.NiceGrid.InvalidateNode(node);
                    break;
                }
            }
        }

        /// <summary>
        /// Builds one rounded stock-sum column; for example alias "stock_st" with the ST condition
        /// selects the rounded sum of the part's ST stock AS stock_st, so 2.4 plus 1.3 shows as 4.
        /// </summary>
        private static string StockSql(string alias, string locationCondition)
        {
            return "(SELECT CAST(ROUND(SUM(stock.quantity)) AS SIGNED) FROM stock WHERE (stock.part_no = parts.no) AND " + locationCondition + ") AS " + alias;
        }

        /// <summary>
        /// Moves stock of the focused part between locations through BookingDialog and
        /// StockService, then refreshes the ST figure and records the booking.
        /// </summary>
        private void BookStockClick()
        {
            if (this.Connector == null || this.CurrentData == null || !this.Connector.UserHasRights(ModuleId.miParts, ModuleRights.mrUser, true))
            {
                return;
            }

            var data = this.CurrentData;
            var stock = new StockService(this.Connector);
            // The dialog offers ST and EX, with EX listed as unlimited and preselected as source;
            // Balance asks StockService for the live figure of a location, and the legend shows QC
            // and OTH from the grid row rounded, so 2.6 becomes 3.
            var options = new BookingOptions
            {
                Title = "Bestand buchen",
                Subject = data.Id + "  -  " + data.Name,
                Locations = new[] { "ST", "EX" },
                Unlimited = new[] { "EX" },
                DefaultFrom = "EX",
                DefaultTo = "ST",
                Balance = location => stock.Balance(data.Id, location),
                Hint = (from, _) => from == "EX" ? "Wareneingang" : "Warenausgang, höchstens der Bestand in " + from,
                Legend = $"ST = Lager, EX = extern (Wareneingang / Ausgang)   ·   QC {Math.Round(data.Quantity)} (Quarantäne)   ·   OTH {Math.Round(data.Other)} (z. B. CO, für Bestellungen)"
            };

            // The booking dialog is created once with the current connector and reused.
            this._bookingDialog ??= new BookingDialog { Connector = this.Connector };
            if (!this._bookingDialog.Execute(options))
            {
                return;
            }

            // A false result from Transfer is reported as insufficient stock and nothing else
            // changes.
            if (!stock.Transfer(data.Id, this._bookingDialog.From, this._bookingDialog.To, this._bookingDialog.Quantity))
            {
                Dialogs.DX_ShowError(Message.TheStockIsNotSufficient);
                return;
            }

            // Only the ST figure is read again; OTH keeps the value from the last Load.
            data.Stock = (double)stock.Balance(data.Id, "ST");
            this.NiceGrid.InvalidateNode(this.NiceGrid.FocusedNode);
            // The record text joins source, target and quantity; "0.##" drops trailing zeros, so
            // EX to ST with 12.0 reads "... EX → ST 12".
            this.AddUpdate(DataStatus.dsUpdated, "Bestand " + this._bookingDialog.From + " → " + this._bookingDialog.To + " " + this._bookingDialog.Quantity.ToString("0.##"));
        }

        /// <summary>
        /// Runs the import dialog modally, with leader rights, and raises the filter change
        /// afterwards whatever the dialog's result.
        /// </summary>
        public void ImportPartsClick()
        {
            if (this.Connector == null || !this.Connector.UserHasRights(ModuleId.miParts, ModuleRights.mrLeader, true))
            {
                return;
            }

            // The using declaration disposes the dialog when the method ends.
            using var dialog = new PartImportDialog { Connector = Connector };
            dialog.ShowDialog();
            this.RaiseFilterChange();
        }
    }
}
