/*
 * Shows chargeback invoices in a master grid and edits the focused one across three linked tables:
 * the invoice header, its detail lines, and the programs it is attributed to. Load fills the grid
 * with one InvoiceData node per invoice. Each focus change runs DataGridChange, which drops the
 * previous record through CloseRecord and re-queries the header, programs and details into three
 * DataTables bound to their sources. Edits go straight to the database through the connector and
 * are followed by a reload, so the tables mirror stored rows rather than pending changes. Editing
 * mode is switched on by ModifyRecord or InsertRecord and off by SaveRecord; it locks the master
 * grid and gates every detail and program change.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using Zentevik.Controls;
using Zentevik.Connector;
using DalreTec.Base;
using static DalreTec.Base.Res;
using DalreTec.Module;

namespace DalreTec.Invoices
{
    /// <summary>
    /// Chargeback invoices. Three levels: header, invoice details, and
    /// the programs an invoice is attributed to.
    /// </summary>
    public class InvoiceModule : GridView
    {
        /// <summary>
        /// Bound to the single header row of the focused invoice. SetConnector makes it write back
        /// to the invoices table, keyed by no.
        /// </summary>
        private readonly AcDataSource _editorSource = new AcDataSource();
        /// <summary>
        /// Feeds ProgramGrid with the invoice_programs rows of the focused invoice, ordered by
        /// program_no.
        /// </summary>
        private readonly AcDataSource _programSource = new AcDataSource();
        /// <summary>
        /// Feeds DetailGrid. Its Written event recomputes the totals, so inline edits of quantity
        /// or unit price show up in the header sums.
        /// </summary>
        private readonly AcDataSource _detailSource = new AcDataSource();

        /// <summary>
        /// Context menu of the master grid with edit, new, status changes and the external
        /// reference page.
        /// </summary>
        private readonly AcContextMenu _dataMenu = new AcContextMenu();
        /// <summary>
        /// Context menu of DetailGrid for adding and deleting detail lines; both actions do nothing
        /// unless Editing is set.
        /// </summary>
        private readonly AcContextMenu _detailMenu = new AcContextMenu();

        /// <summary>
        /// Header query result for the focused invoice, with zero or one row, always read at index
        /// 0. It is null whenever no record is loaded, and every handler checks that first.
        /// </summary>
        private DataTable _bSet;
        /// <summary>
        /// Program rows of the focused invoice. Their row indexes must match the ProgramGrid rows,
        /// because RemoveProgramButtonClick uses one as an index into the other.
        /// </summary>
        private DataTable _bprgSet;
        /// <summary>
        /// Detail rows of the focused invoice, including the looked-up category_name.
        /// DeleteDetailItemClick maps the current DetailGrid row index into this table.
        /// </summary>
        private DataTable _bdSet;

        /// <summary>
        /// The three dialogs are created on first use and then reused, so each keeps the connector
        /// it was built with.
        /// </summary>
        private InvoiceCreateDialog _invoiceDialog;
        private InvoiceDetailDialog _detailDialog;
        private SelectProgramDialog _programDialog;
        /// <summary>
        /// Guards AddFilter in SetConnector so the filters are registered only once, however often
        /// a connector is set.
        /// </summary>
        private bool _filtersAdded;

        /// <summary>
        /// Builds the controls, then sets up grid columns, event handlers and context menus. No
        /// data is loaded until Load runs with a connector.
        /// </summary>
        public InvoiceModule()
        {
            // The controls must exist before the grids, boxes and buttons below are configured.
            BuildControls();

            // --- Grid ------------------------------------------------------
        
            WireGridView();
            DataGrid.Options = TreeGridOptions.toMultiSelect |
                               TreeGridOptions.toHeader;
            // Narrow unnamed column 0; DataGridGetValue fills it with the invoice status.
            DataGrid.AddColumn("", 16, DX_DisplayFormat.dfText, AcControlOptions.coVisible);
        
            // The order of these calls fixes the column indexes that DataGridGetValue switches on:
            // 1 ID, 2 reference, 3 date, 4 description, 5 supplier, 6 amount.
            DataGrid.AddColumn("ID", 120, DX_DisplayFormat.dfText, AcControlOptions.coVisible);
            DataGrid.AddColumn(Term.ReferenceNo, 140, DX_DisplayFormat.dfText,
                               AcControlOptions.coVisible | AcControlOptions.coColFilter);
            DataGrid.AddColumn(Term.Date, 90, DX_DisplayFormat.dfDate, AcControlOptions.coVisible);
            DataGrid.AddColumn(Term.Description2, 220, DX_DisplayFormat.dfText,
                               AcControlOptions.coVisible | AcControlOptions.coColFilter);
            DataGrid.AddColumn(Term.Supplier, 220, DX_DisplayFormat.dfText,
                               AcControlOptions.coVisible | AcControlOptions.coColFilter);
            DataGrid.AddColumn(Term.Amount, 90, DX_DisplayFormat.dfFloat2, AcControlOptions.coVisible);
        
            // Cell values are pulled from each node's InvoiceData on demand instead of being
            // stored in the grid.
            DataGrid.OnGetValue += DataGridGetValue;
            // Every focus change reloads the whole record through DataGridChange.
            DataGrid.OnChange += (_, _) => DataGridChange();

            // --- Sheets ----------------------------------------------------
            DetailGrid.DataSource = _detailSource;
            DetailGrid.ControlOptions = AcControlOptions.coReadOnly;
            // Columns bind by name to fields of the detail query. category_name comes from the
            // subquery in DetailSheetChange, not from the invoice_details table.
            DetailGrid.AddColumn(Term.ReferenceNo, "reference_no", 160, "", HorizontalAlignment.Left, AcControlOptions.coVisible);
            DetailGrid.AddColumn(Term.PartNo, "part_no", 160, "", HorizontalAlignment.Left, AcControlOptions.coVisible);
            DetailGrid.AddColumn(Term.Description2, "description", 240, "", HorizontalAlignment.Left, AcControlOptions.coVisible);
            // Only quantity and unit price carry coEdit. Their product, summed over all lines, is
            // the invoice total computed by TotalValueSql.
            DetailGrid.AddColumn(Term.Quantity4, "quantity", 90, "0.00", HorizontalAlignment.Right, AcControlOptions.coEdit);
            DetailGrid.AddColumn(Term.UnitPrice, "value", 90, "0.00", HorizontalAlignment.Right, AcControlOptions.coEdit);
            DetailGrid.AddColumn(Term.Category, "category_name", 160, "", HorizontalAlignment.Left, AcControlOptions.coVisible);
            // Each write of an edited detail row re-reads the totals from the database.
            _detailSource.Written += (_, _) => RefreshTotals();

            // The program list is a single fill-width column without headers, sized to the narrow
            // area beside the header fields.
            ProgramGrid.DataSource = _programSource;
            ProgramGrid.ColumnHeadersVisible = false;
            ProgramGrid.RowHeadersVisible = false;
            ProgramGrid.CellBorderStyle = DataGridViewCellBorderStyle.None;
            var programColumn = ProgramGrid.AddColumn(Term.Program, "program_no", 132, "",
                                                      HorizontalAlignment.Left, AcControlOptions.coVisible);
            programColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;

            // The invoice number and both totals are set by code and are display-only.
            InvoiceNoBox.ReadOnly = true;
            TotalValueBox.ReadOnly = true;
            TotalValueTaxedBox.ReadOnly = true;

            InsertProgramButton.Click += (_, _) => InsertProgramButtonClick();
            RemoveProgramButton.Click += (_, _) => RemoveProgramButtonClick();
            // Double-clicking opens the external page for the text currently in the reference box,
            // even if it is not yet saved.
            ReferenceNoBox.DoubleClick += (_, _) => ReferenceNoDblClick();

            _dataMenu.Items.Add(Command.Edit2, null, (_, _) => ModifyRecord());
            _dataMenu.Items.Add(Term.New, null, (_, _) => InsertRecord());
            _dataMenu.Items.Add(new AcMenuSeparator());
            // Refresh does not reload data directly. SetStatus with dsUpdated asks for a note and
            // records it as an update.
            _dataMenu.Items.Add(Command.Refresh, null, (_, _) => SetStatus(DataStatus.dsUpdated));
            _dataMenu.Items.Add(Command.Close, null, (_, _) => SetStatus(DataStatus.dsClosed));
            _dataMenu.Items.Add(Term.Cancel, null, (_, _) => SetStatus(DataStatus.dsCancelled));
            _dataMenu.Items.Add(new AcMenuSeparator());
            _dataMenu.Items.Add(Term.OpenIRIS, null, (_, _) => OpenIris());
            DataGrid.ContextMenuStrip = _dataMenu;

            _detailMenu.Items.Add(Command.AddEntry, null, (_, _) => AddDetailItemClick());
            _detailMenu.Items.Add(Term.DeleteEntry2, null, (_, _) => DeleteDetailItemClick());
            DetailGrid.ContextMenuStrip = _detailMenu;
        }

        // --- Helpers -------------------------------------------------------
        public InvoiceData CurrentData => DataGrid.FocusedNode?.GetData() as InvoiceData;

        /// <summary>
        /// Key of the loaded invoice, or null when none is loaded. GetImageParentId turns that null
        /// into an empty string.
        /// </summary>
        public override object RecordId =>
            _bSet is { Rows.Count: > 0 } ? Convert.ToString(_bSet.Rows[0]["no"]) : null;

        protected override string GetImageParentId()
        {
            return RecordId?.ToString() ?? "";
        }

        protected override uint GetImageId()
        {
            // Every invoice uses image id 0.
            return 0;
        }

        /// <summary>
        /// Company number of the loaded invoice. It falls back to an empty string when no record is
        /// loaded or the value converts to null.
        /// </summary>
        public override string CompanyId =>
            _bSet is { Rows.Count: > 0 } ? Convert.ToString(_bSet.Rows[0]["company_no"]) ?? "" : "";

        // --- Module settings -----------------------------------------------
        public override object GetInfo(ModuleInfo info, int index)
        {
            // View 1 is the default of three views and keeps invoices with status at most 1. View
            // 2 keeps those same invoices only when their newest updates entry for this module is
            // older than seven days before today. An invoice with no updates gets a NULL maximum,
            // the comparison is not true, and the invoice is left out. View 0 adds no condition.
            return info switch
            {
                ModuleInfo.miModuleID => 17,
                ModuleInfo.miModuleName => "Charge",
                ModuleInfo.miModuleCaption => Term.Invoices,
                ModuleInfo.miTableName => "invoices",
                ModuleInfo.miSupportsFilter => true,
                ModuleInfo.miSupportsObject => true,
                ModuleInfo.miSupportsHistory => true,
                ModuleInfo.miSupportsImage => false,
                ModuleInfo.miViewCount => 3,
                ModuleInfo.miViewDefaultIndex => 1,
                ModuleInfo.miViewName => index switch { 0 => Term.All, 1 => Term.Open2, 2 => Term.UpdateOlderThan1Week, _ => "" },
                ModuleInfo.miViewSql => index switch
                {
                    0 => "",
                    1 => "invoices.status <= " + Connector.VarToSql(1),
                    2 => "(SELECT MAX(updates.date) FROM updates WHERE (invoices.status <= " + Connector.VarToSql(1) +
                         ") AND (updates.parent_id = invoices.no) AND (updates.parent_type = " + Connector.VarToSql((int)ModuleId.miInvoices) + ")) < " +
                         Connector.VarToSql(DateTime.Today.AddDays(-7)),
                    _ => ""
                },
                _ => null
            };
        }

        // --- Connection and filtering --------------------------------------
        protected override void SetConnector(Zentevik.Connector.Connector connector)
        {
            // UseWriter runs on every call, even with a null connector, because it comes before
            // the early return.
            base.SetConnector(connector);
            UseWriter(_editorSource, "invoices", "no");
            // Detail rows are identified by four columns. DeleteDetailItemClick deletes by this
            // same key.
            UseWriter(_detailSource, "invoice_details", "invoice_no", "reference_no", "part_no", "category");

            if (connector == null) return;
            if (!_filtersAdded)
            {
                _filtersAdded = true;
                AddFilter("Nr", "no LIKE :p1");
                AddFilter(Term.ReferenceNo, "reference_no LIKE :p1");
                // Matches invoices with at least one detail line whose referenced issue has a
                // matching number or reference number. The LEFT JOIN keeps detail lines without an
                // issue, but their NULL issue columns never match, so they add nothing to the
                // count.
                AddFilter(Term.ComplaintNo,
                          "(SELECT COUNT(*) FROM invoice_details LEFT JOIN issues ON invoice_details.reference_no = issues.no" +
                          " WHERE (invoice_details.invoice_no = invoices.no) AND ((issues.no LIKE :p1) OR (issues.reference_no LIKE :p1))) > 0");
                // The company filter picks from a list of companies with status 1, shown by name
                // and keyed by number.
                AddFilter(Term.Company, "company_no = :p1",
                          "SELECT no AS KeyField, name AS ListField FROM companies WHERE (status = " +
                          Connector.VarToSql(1) + ") ORDER BY name");
                // Covers one calendar month from the chosen value. For a parameter on the first of
                // a month, dates from that day up to, but not including, the first of the next
                // month pass.
                AddFilter(Term.FiscalMonth, "(date >= :p1) AND (date < DATE_ADD(:p1, INTERVAL 1 MONTH))", "",
                          default, DX_DisplayFormat.dfMonth);
            }
        }

        /// <summary>
        /// Supplies a cell value for a node. Nodes without InvoiceData leave the value untouched,
        /// and columns past 6 show an empty string.
        /// </summary>
        private static void DataGridGetValue(TreeGrid sender, int column, object nodeData, ref object value)
        {
            if (nodeData is not InvoiceData d) return;
            value = column switch
            {
                0 => (object)d.State,
                1 => d.Id,
                2 => d.ReferenceNo,
                3 => d.InvoiceDate,
                4 => d.Description,
                5 => d.CompanyName,
                6 => d.TotalValue,
                _ => ""
            };
        }

        public override void CloseRecord()
        {
            // Drops all three tables and unbinds the sources. Load and DataGridChange call this
            // first, so the editor never shows rows of a previously focused invoice.
            _bdSet = null;
            _bprgSet = null;
            _bSet = null;
            _editorSource.Table = null;
            _programSource.Table = null;
            _detailSource.Table = null;
        }

        private string CompanyNameSql()
        {
            // Correlated subquery that joins the company name and number with ' - '. It refers to
            // invoices.company_no, so it only works inside a query over invoices.
            return "(SELECT CONCAT_WS(' - ', companies.name, companies.no) FROM companies" +
                   " WHERE (companies.no = invoices.company_no))";
        }

        private static string TotalValueSql()
        {
            // Sum of quantity times unit value over the invoice's details; for example, lines of 2
            // x 10.00 and 1 x 5.50 give 25.50. It is NULL when there are no details, which callers
            // turn into 0 or an empty box.
            return "(SELECT SUM(invoice_details.quantity * invoice_details.value) FROM invoice_details" +
                   " WHERE (invoice_details.invoice_no = invoices.no))";
        }

        // --- Grid handling -------------------------------------------------
        public override void Load(string filter)
        {
            // Rebuilds the master grid from one query that also computes the company name and
            // total of each invoice.
            CloseRecord();
            DataGrid.Clear();
            // Without a connector the grid stays empty.
            if (Connector == null) return;

            // The filter text is inserted as given; an empty filter selects all invoices.
            string where = filter != "" ? " WHERE (" + filter + ")" : "";
            DataTable b = Connector.OpenQuery("SELECT no, status, reference_no, date, description, " +
                                              CompanyNameSql() + " AS company_name, " + TotalValueSql() +
                                              " AS total_value FROM invoices" + where);
            // BeginUpdate and EndUpdate bracket the bulk add. The finally block keeps the grid
            // from staying suspended if a row conversion throws.
            DataGrid.BeginUpdate();
            try
            {
                foreach (DataRow r in b.Rows)
                {
                    // NULL columns become empty strings, DateTime.MinValue for the date and 0 for
                    // the total, so nodes never hold DBNull.
                    DataGrid.AddChild(null, new InvoiceData
                    {
                        Id = Convert.ToString(r["no"]) ?? "",
                        State = (DataStatus)Convert.ToInt32(r["status"]),
                        ReferenceNo = r["reference_no"] is not DBNull ? Convert.ToString(r["reference_no"]) ?? "" : "",
                        InvoiceDate = r["date"] is DBNull ? DateTime.MinValue : Convert.ToDateTime(r["date"]),
                        Description = r["description"] is not DBNull ? Convert.ToString(r["description"]) ?? "" : "",
                        CompanyName = r["company_name"] is not DBNull ? Convert.ToString(r["company_name"]) ?? "" : "",
                        TotalValue = r["total_value"] is DBNull ? 0 : Convert.ToDouble(r["total_value"])
                    });
                }
            }
            finally
            {
                DataGrid.EndUpdate();
            }

            // Focus the first row when nothing is focused yet.
            if (DataGrid.TotalCount >= 1 && DataGrid.FocusedNode == null)
            {
                DataGrid.FocusedNode = DataGrid.GetFirst();
                DataGrid.SetSelected(DataGrid.FocusedNode, true);
            }
        }

        private void DataGridChange()
        {
            // Reloads in a fixed order: close, header, programs, details. Details come last
            // because DetailSheetChange takes the invoice number from the header table and returns
            // early when that table is empty.
            CloseRecord();
            if (CurrentData == null || Connector == null) return;

            // total_with_tax multiplies the detail sum by 1 plus the stored tax rate; for example,
            // 100.00 at a tax of 0.19 gives 119.00.
            _bSet = Connector.OpenQuery("SELECT invoices.*, ((SELECT SUM(value * quantity) FROM invoice_details WHERE (invoice_no = no)) * (1 + tax)) AS total_with_tax, " +
                                        CompanyNameSql() + " AS company_name, " + TotalValueSql() +
                                        " AS total_value FROM invoices WHERE (no = " + Connector.VarToSql(CurrentData.Id) + ");");
            _editorSource.Table = _bSet;
            ShowHeader();

            _bprgSet = Connector.OpenQuery("SELECT invoice_programs.* FROM invoice_programs" +
                                           " WHERE (invoice_programs.invoice_no = " + Connector.VarToSql(CurrentData.Id) + ") ORDER BY invoice_programs.program_no;");
            _programSource.Table = _bprgSet;
            _programSource.Refresh();
            DetailSheetChange();
        }

        private void ShowHeader()
        {
            // Fills the bound boxes from the header row, then sets each box's text explicitly with
            // fixed formatting. The date uses the short date pattern, and tax and totals use two
            // decimals, so 1234.5 shows as 1234.50. A NULL column leaves its box empty. The
            // comment column goes into the rich text editor.
            if (_bSet == null || _bSet.Rows.Count == 0) return;
            DataRow r = _bSet.Rows[0];
            // The tag EditorSource matches the AccessibleDescription set on each header box in
            // BuildControls.
            DbBinding.Fill(this, r, "EditorSource");
            InvoiceNoBox.Text = Convert.ToString(r["no"]) ?? "";
            InvoiceDateBox.Text = r["date"] is DBNull ? "" : Convert.ToDateTime(r["date"]).ToString("d");
            ReferenceNoBox.Text = r["reference_no"] is not DBNull ? Convert.ToString(r["reference_no"]) ?? "" : "";
            DBEdit1.Text = r["tax"] is DBNull ? "" : Convert.ToDouble(r["tax"]).ToString("0.00");
            TotalValueBox.Text = r["total_value"] is DBNull ? "" : Convert.ToDouble(r["total_value"]).ToString("0.00");
            TotalValueTaxedBox.Text = r["total_with_tax"] is DBNull ? "" : Convert.ToDouble(r["total_with_tax"]).ToString("0.00");
            InvoiceDescrBox.Text = r["description"] is not DBNull ? Convert.ToString(r["description"]) ?? "" : "";
            RichFrame_.RichBox.Content = r["comment"] is not DBNull ? Convert.ToString(r["comment"]) ?? "" : "";
        }

        private void DetailSheetChange()
        {
            // Needs a loaded header, because the invoice number comes from it.
            if (_bSet == null || _bSet.Rows.Count == 0 || Connector == null) return;

            // category_name is looked up in generics by table name, field name and the detail's
            // category number. A category without a match shows as empty.
            _bdSet = Connector.OpenQuery("SELECT invoice_details.*, (SELECT generics.name FROM generics WHERE (generics.table_name = " +
                                         Connector.VarToSql("invoice_details") + ") AND (generics.field_name = " +
                                         Connector.VarToSql("category") + ") AND (generics.no = invoice_details.category)) AS category_name" +
                                         " FROM invoice_details WHERE (invoice_details.invoice_no = " + Connector.VarToSql(_bSet.Rows[0]["no"]) + ");");
            _detailSource.Table = _bdSet;
            _detailSource.Refresh();
        }

        private void RefreshTotals()
        {
            // Re-reads the totals of the focused invoice from the database instead of summing grid
            // rows, so only written detail rows count. It updates both boxes and the node's
            // TotalValue, then repaints the node so the amount column follows.
            if (CurrentData == null || Connector == null) return;
            DataTable t = Connector.OpenQuery("SELECT " + TotalValueSql() + " AS total_value, (" + TotalValueSql() +
                                              " * (1 + tax)) AS total_with_tax FROM invoices WHERE (no = " +
                                              Connector.VarToSql(CurrentData.Id) + ");");
            if (t.Rows.Count == 0) return;
            DataRow r = t.Rows[0];
            // A missing sum means there are no details. The total then shows 0.00, and the taxed
            // box is cleared because NULL times the tax factor stays NULL.
            double total = r["total_value"] is DBNull ? 0 : Convert.ToDouble(r["total_value"]);
            TotalValueBox.Text = total.ToString("0.00");
            TotalValueTaxedBox.Text = r["total_with_tax"] is DBNull ? "" : Convert.ToDouble(r["total_with_tax"]).ToString("0.00");
            CurrentData.TotalValue = total;
            DataGrid.InvalidateNode(DataGrid.FocusedNode);
        }

        // --- Editing -------------------------------------------------------
        protected override bool ModifyRecord()
        {
            // Only invoices with a stored status of 0 or 1 can be edited, and only by users who
            // pass the leader rights check. Success switches on Editing, which SetEditing turns
            // into a locked grid and auto-editing sources.
            if (_bSet == null || _bSet.Rows.Count == 0 || Connector == null) return false;
            if (Convert.ToInt32(_bSet.Rows[0]["status"]) > 1)
            {
                Dialogs.DX_ShowError(DalreTec.Base.Res.Message.OnlyActiveRecordsCanBe);
                return false;
            }
            if (!Connector.UserHasRights(ModuleId.miInvoices, ModuleRights.mrLeader, true)) return false;
            Editing = true;
            return true;
        }

        protected override bool SaveRecord()
        {
            // Writes the header boxes back in one update and then reloads the record. The date
            // falls back to today when the box text does not parse. The tax falls back to 0 when
            // it does not parse in the current culture. A stored status of 0 is saved as dsOpened.
            if (Connector == null || _bSet == null || _bSet.Rows.Count == 0) return false;
            string id = Connector.VarToSql(_bSet.Rows[0]["no"]);
            var state = (DataStatus)Convert.ToInt32(_bSet.Rows[0]["status"]);
            if ((int)state == 0) state = DataStatus.dsOpened;
            DateTime date = DateTime.TryParse(InvoiceDateBox.Text, out DateTime d) ? d : DateTime.Today;
            double tax = double.TryParse(DBEdit1.Text, System.Globalization.NumberStyles.Float,
                                         System.Globalization.CultureInfo.CurrentCulture, out double tv) ? tv : 0;

            Connector.DoUpdate("invoices",
                               new[] { "date", "reference_no", "tax", "description", "comment", "status" },
                               new object[] { date, ReferenceNoBox.Text, tax, InvoiceDescrBox.Text, RichFrame_.RichBox.Content, (int)state },
                               "no = " + id);
            Editing = false;
            // The node is kept before the reload so its cached fields can take the saved values
            // and be repainted without reloading the whole grid. Company and total are not touched
            // here.
            InvoiceData node = CurrentData;
            DataGridChange();
            if (node != null)
            {
                node.InvoiceDate = date;
                node.ReferenceNo = ReferenceNoBox.Text;
                node.Description = InvoiceDescrBox.Text;
                node.State = state;
                DataGrid.InvalidateNode(DataGrid.FocusedNode);
            }
            return true;
        }

        protected override void SetEditing(bool value)
        {
            // While editing, the master grid is disabled, so a focus change cannot run
            // DataGridChange and discard the record being edited. Both editing sources auto-edit
            // only in this mode.
            base.SetEditing(value);
            DataGrid.Enabled = !value;
            _editorSource.AutoEdit = value;
            _detailSource.AutoEdit = value;
        }

        protected override void InsertRecord()
        {
            // Creates an invoice from InvoiceCreateDialog, adds its node and starts editing. It
            // can then create detail lines and program links from the selected references before
            // reloading.
            if (Connector == null || !Connector.UserHasRights(ModuleId.miInvoices, ModuleRights.mrUser, true)) return;
            _invoiceDialog ??= new InvoiceCreateDialog { Connector = Connector };
            if (!_invoiceDialog.Execute()) return;

            // The number is derived from the current year.
            string kb = "SLS-DBT-" + DateTime.Now.ToString("yy") + "-";
            // The prefix is fixed text plus the two-digit year and a dash, 11 characters in all.
            // The pattern kb + '___' therefore matches numbers with exactly three more characters,
            // and the call passes position 12 with a length of 3.
            string invoiceNo = kb + Convert.ToString(Connector.GetNextNo("no", "invoices", kb + "___", kb.Length + 1, 3));
            string vendorNo = _invoiceDialog.GetVendorNo();
            // The new header gets today's date, the dialog's vendor, a tax rate of 0.19, status 0
            // and a fixed description.
            Connector.DoInsert("invoices",
                               ["no", "date", "company_no", "tax", "status", "description"],
                               [invoiceNo, DateTime.Today, vendorNo, 0.19, 0, "Chargeback for SMRR"]);

            // The two lookups build the same name - number text that CompanyNameSql produces, so
            // the new node looks like the rows loaded by Load.
            string predefVendorName = Convert.ToString(Connector.GetValue("name", "companies",
                                                       "no = " + Connector.VarToSql(vendorNo))) + " - " +
                                      Convert.ToString(Connector.GetValue("no", "companies",
                                                       "no = " + Connector.VarToSql(vendorNo)));
            TreeGridNode node = DataGrid.AddChild(null, new InvoiceData
            {
                Id = invoiceNo,
                State = DataStatus.dsCreated,
                InvoiceDate = DateTime.Today,
                Description = "Chargeback for SMRR",
                CompanyName = predefVendorName
            });
            DataGrid.FocusedNode = node;
            DataGrid.SetSelected(node, true);
            // The creation is logged before editing starts.
            AddUpdate(DataStatus.dsCreated);
            Editing = true;

            // Immediately fill in details
            int count = _invoiceDialog.GetReferenceCount();
            // With no references, the invoice stays without detail lines or programs.
            if (count == 0) return;

            // Detail columns in insert order. Each line gets part number '/', the referenced
            // issue's own reference number as description, and the selected reference as
            // reference_no.
            string[] names = ["invoice_no", "reference_no", "part_no", "description", "quantity", "value", "category"];
            // The administrative surcharge is a single line of its own.
            if (_invoiceDialog.GetAdminCost() > 0)
                Connector.DoInsert("invoice_details", names, [invoiceNo, _invoiceDialog.GetReference(0), "/",
                                                              IssueReferenceNo(0), 1, _invoiceDialog.GetAdminCost(), 98]);
            // One line per reference, each with the same quantity and price from the dialog. The
            // optional surcharge line above shares invoice, reference and part number with the
            // first of these lines, but its different category number keeps the four-column detail
            // key distinct.
            for (int i = 0; i < count; i++)
                Connector.DoInsert("invoice_details", names, [invoiceNo,
                                                              _invoiceDialog.GetReference(i), "/",
                                                              IssueReferenceNo(i),
                                                              _invoiceDialog.GetQuantity(),
                                                              _invoiceDialog.GetPrice(),
                                                              10]);

            // Derive the responsible program(s) from the complaints.
            Connector.DoSql("INSERT INTO invoice_programs (invoice_no, program_no) SELECT " + Connector.VarToSql(invoiceNo) +
                            " AS Expr1, issue_programs.program_no FROM issue_programs" +
                            " INNER JOIN invoice_details ON issue_programs.issue_no = invoice_details.reference_no" +
                            " WHERE (invoice_details.invoice_no = " + Connector.VarToSql(invoiceNo) + ") GROUP BY issue_programs.program_no;");

            // The reload shows the new details, the derived programs and the totals. GROUP BY in
            // the insert above adds each program once, even when several detail lines point to
            // issues of the same program.
            DataGridChange();
        }

        private object IssueReferenceNo(int index)
        {
            // Reference number stored on the issue whose number is the dialog's reference at that
            // index; it is used as the detail description.
            return Connector.GetValue("reference_no", "issues",
                                      "no = " + Connector.VarToSql(_invoiceDialog.GetReference(index)));
        }

        public override bool SetStatus(DataStatus status)
        {
            // Confirms and applies a status change. Opening, closing and cancelling need leader
            // rights and a Yes answer; they then write the new status with the record's date and
            // log it. dsUpdated only logs a note, and any other status returns false.
            if (Connector == null || _bSet == null || _bSet.Rows.Count == 0) return false;
            int oldState = Convert.ToInt32(_bSet.Rows[0]["status"]);
            string comment = "";
            switch (status)
            {
                case DataStatus.dsOpened:
                    if (!Connector.UserHasRights(ModuleId.miInvoices, ModuleRights.mrLeader, true)) return false;
                    // Reopening a record whose stored status is not 0 needs a second rights check,
                    // with the last flag set to false.
                    if (oldState != 0 &&
                      !Connector.UserHasRights(ModuleId.miInvoices, ModuleRights.mrLeader, false)) return false;
                    if (Dialogs.ShowDialog(Term.ActivateRecord, MessageBoxButtons.YesNo) != DialogResult.Yes) return false;
                    break;
                case DataStatus.dsClosed:
                    if (!Connector.UserHasRights(ModuleId.miInvoices, ModuleRights.mrLeader, true)) return false;
                    if (Dialogs.ShowDialog(Term.CloseRecord, MessageBoxButtons.YesNo) != DialogResult.Yes) return false;
                    break;
                case DataStatus.dsCancelled:
                    if (!Connector.UserHasRights(ModuleId.miInvoices, ModuleRights.mrLeader, true)) return false;
                    if (Dialogs.ShowDialog(Term.CancelRecord, MessageBoxButtons.YesNo) != DialogResult.Yes) return false;
                    break;
                case DataStatus.dsUpdated:
                    // Updates just have a note.
                    if (!Connector.UserHasRights(ModuleId.miInvoices, ModuleRights.mrUser, true)) return false;
                    // The prompt asks for a comment. InputBox returns an empty string when
                    // cancelled or left blank, and that aborts without logging.
                    comment = Microsoft.VisualBasic.Interaction.InputBox("Bitte geben Sie einen Kommentar ein.", "DalreTec");
                    if (comment == "") return false;
                    AddUpdate(status, comment);
                    DataGridChange();
                    return true;
                default:
                    return false;
            }

            // The stored date is written back unchanged; only a NULL date is replaced by today.
            object date = _bSet.Rows[0]["date"] is DBNull ? DateTime.Today : _bSet.Rows[0]["date"];
            Connector.DoUpdate("invoices", ["date", "status"], [date, (int)status],
                              "no = " + Connector.VarToSql(_bSet.Rows[0]["no"]));
            AddUpdate(status);
            DataGridChange();
            // The node's status is set after the reload so the grid's status column shows the new
            // value.
            if (CurrentData != null) CurrentData.State = status;
            DataGrid.InvalidateNode(DataGrid.FocusedNode);
            return true;
        }

        // --- Sheets ----------------------------------------------------
        private void AddDetailItemClick()
        {
            // Adding lines needs edit mode and a loaded header. The dialog is run with the
            // invoice's company number.
            if (!Editing || Connector == null || _bSet == null || _bSet.Rows.Count == 0) return;
            _detailDialog ??= new InvoiceDetailDialog { Connector = Connector };
            if (!_detailDialog.Execute(Convert.ToString(_bSet.Rows[0]["company_no"]) ?? "")) return;

            Connector.DoInsert("invoice_details",
                               ["invoice_no", "reference_no", "part_no", "description", "quantity", "value", "category"],
                               [_bSet.Rows[0]["no"], _detailDialog.GetReferenceNo(), _detailDialog.GetPartNo(),
                                _detailDialog.GetDescription(), _detailDialog.GetQuantity(), _detailDialog.GetPrice(),
                                _detailDialog.GetCategory()]);
            // Details are reloaded before the totals so that the grid and the sums both include
            // the inserted line.
            DetailSheetChange();
            RefreshTotals();
        }

        private void DeleteDetailItemClick()
        {
            if (!Editing || _bdSet == null || DetailGrid.CurrentRow == null || Connector == null) return;
            if (Dialogs.DX_ShowExclamation(Term.DeleteEntry) != DialogResult.Yes) return;
            // Relies on DetailGrid row order matching _bdSet row order. The delete uses the four
            // key columns of invoice_details.
            DataRow r = _bdSet.Rows[DetailGrid.CurrentRow.Index];
            Connector.DoDeleteSql("invoice_details",
                                  ["invoice_no", "reference_no", "part_no", "category"],
                                  [r["invoice_no"], r["reference_no"], r["part_no"], r["category"]]);
            DetailSheetChange();
            RefreshTotals();
        }

        private void InsertProgramButtonClick()
        {
            // Inserts one invoice_programs row per non-empty selected program.
            if (!Editing || Connector == null || _bSet == null || _bSet.Rows.Count == 0) return;
            _programDialog ??= new SelectProgramDialog { Connector = Connector };
            if (!_programDialog.Execute()) return;

            for (int i = 0; i < _programDialog.SelectedCount; i++)
            {
                string program = _programDialog.SelectedValue(i);
                if (program == "") continue;
                // A failing insert is taken as an existing link to that program. A message is
                // shown and the remaining selections are still tried.
                try
                {
                    Connector.DoInsert("invoice_programs",
                                       ["invoice_no", "program_no"],
                                       [_bSet.Rows[0]["no"], program]);
                }
                catch (Exception)
                {
                    // Already attributed to the program.
                    Dialogs.ShowDialog(Term.DuplicateEntry, MessageBoxButtons.OK);
                }
            }
            // The reload refreshes the program list whether or not any insert succeeded.
            DataGridChange();
        }

        private void RemoveProgramButtonClick()
        {
            if (!Editing || _bprgSet == null || ProgramGrid.CurrentRow == null || Connector == null) return;
            // The program grid's row index is used directly as an index into _bprgSet.
            DataRow r = _bprgSet.Rows[ProgramGrid.CurrentRow.Index];
            Connector.DoDeleteSql("invoice_programs", ["invoice_no", "program_no"],
                                  [r["invoice_no"], r["program_no"]]);
            DataGridChange();
        }

        private void OpenIris()
        {
            // Uses the saved reference_no of the loaded header, while ReferenceNoDblClick uses the
            // box text, which may hold an unsaved edit.
            if (_bSet == null || _bSet.Rows.Count == 0) return;
            OpenIrisPage(Convert.ToString(_bSet.Rows[0]["reference_no"]) ?? "");
        }

        private void ReferenceNoDblClick()
        {
            OpenIrisPage(ReferenceNoBox.Text);
        }

        private static void OpenIrisPage(string reference)
        {
            // An empty reference opens nothing. Otherwise the reference is appended as given to
            // the search page address.
            if (reference == "") return;
            Shell.Open("https://irissearch.example/IRISSearch/#!/chargeBackDetailsSummary/" + reference);
        }

        public override void DeleteRecord(object sender)
        {
            // Invoices are never deleted here; the user only gets an information message.
            Dialogs.DX_ShowInfo(DalreTec.Base.Res.Message.InvoicesAreNotDeletedPlease);
        }

        public override void UpdateItem()
        {
            // Re-reads the focused invoice with all three levels.
            DataGridChange();
        }

        public override string GetGroupData(int index)
        {
            // Returns an empty group for every index.
            return "";
        }

        /// <summary>
        /// Changing the view needs no work specific to this module.
        /// </summary>
        protected override void ViewBoxChanged() { }

// --- UI composition ------------------------------------------------
private AcLabel Label1;
private AcLabel Label2;
private AcLabel Label3;
private AcLabel Label4;
private AcLabel Label5;
private AcLabel Label6;
private AcLabel Label7;
private AcLabel Label13;
private ImageList ModuleImages;
private ImageList ImageList;
private ImageList ImageLst;
/// <summary>
/// Each header box carries a DataField and the EditorSource tag, so DbBinding.Fill in ShowHeader
/// can find it.
/// </summary>
private AcDBEdit InvoiceNoBox;
private AcDBEdit InvoiceDateBox;
private AcDBEdit ReferenceNoBox;
/// <summary>
/// Bound to the tax column.
/// </summary>
private AcDBEdit DBEdit1;
private AcDBEdit TotalValueBox;
private AcDBEdit TotalValueTaxedBox;
private AcDBMemo InvoiceDescrBox;
private AcButton RemoveProgramButton;
private AcButton InsertProgramButton;
private AcDBGrid ProgramGrid;
private DCategoryPanel CategoryPanel1;
private RichFrame RichFrame_;
private DCategoryPanel DetailSheet;
private AcDBGrid DetailGrid;
private DCategoryPanel HeaderSheet;
        /// <summary>
        /// Creates and lays out every control in code. A header bar sits on top and a client panel
        /// fills the rest. The client panel stacks the master grid and its side pages above a
        /// splitter and the three editor sheets.
        /// </summary>
        private void BuildControls()
        {
            AutoScaleDimensions = new SizeF(96F, 96F);
            AutoScaleMode = AutoScaleMode.Dpi;
            SuspendLayout();
            ClientSize = new Size(890, 534);
            Text = Term.Invoices;
            ModuleImages = ImageLists.Load("dalretec.invoices.main.ModuleImages");

        // The module client area: header, grid, and sheets.
            ClientPanel = new DPanel
            {
                Name = "ClientPanel"
            };
            // SetBounds gives an initial size; Dock then decides the actual placement.
            ClientPanel.SetBounds(0, 42, 890, 492);
            ClientPanel.Dock = DockStyle.Fill;
            ClientPanel.Text = "ClientPanel";
            ClientPanel.TabIndex = 0;

            DataSplitter = new AcSplitter
            {
                Name = "DataSplitter"
            };
            DataSplitter.SetBounds(1, 259, 888, 7);
            DataSplitter.Dock = DockStyle.Bottom;
            DataSplitter.Height = 7;

            EditorPage = new DCategoryGroup
            {
                Name = "EditorPage"
            };
            EditorPage.SetBounds(1, 266, 888, 225);
            EditorPage.Dock = DockStyle.Bottom;
            EditorPage.HeaderHeight = 36;
            EditorPage.TabIndex = 0;

            CategoryPanel1 = new DCategoryPanel
            {
                Name = "CategoryPanel1"
            };
            CategoryPanel1.Order = 439;
            CategoryPanel1.ExpandedHeight = 213;
            CategoryPanel1.Text = Term.Info;
            CategoryPanel1.TabIndex = 0;

            RichFrame_ = new RichFrame
            {
                Name = "RichFrame"
            };
            RichFrame_.SetBounds(0, 0, 867, 175);
            RichFrame_.Dock = DockStyle.Fill;
            RichFrame_.TabIndex = 0;
            CategoryPanel1.Body.Controls.Add(RichFrame_);

            DetailSheet = new DCategoryPanel
            {
                Name = "DetailSheet"
            };
            DetailSheet.Order = 209;
            DetailSheet.ExpandedHeight = 230;
            DetailSheet.Text = Term.Details;
            DetailSheet.TabIndex = 1;

            DetailGrid = new AcDBGrid
            {
                Name = "DetailGrid"
            };
            DetailGrid.SetBounds(9, 9, 849, 174);
            DetailGrid.Dock = DockStyle.Fill;
            DetailGrid.ColumnHeadersVisible = true;
            DetailGrid.TabIndex = 0;
            // A padded panel wraps the grid to give it a 9-pixel margin; the header bar controls
            // use the same wrapping pattern.
            var DetailGrid_Margin = new DPanel { Name = "DetailGrid_Margin", Dock = DockStyle.Fill, Padding = new Padding(9, 9, 9, 9), Bordered = false };
            DetailGrid_Margin.Width = 867;
            DetailGrid_Margin.Height = 192;
            DetailGrid.Dock = DockStyle.Fill;
            DetailGrid_Margin.Controls.Add(DetailGrid);
            DetailSheet.Body.Controls.Add(DetailGrid_Margin);
            HeaderSheet = new DCategoryPanel
            {
                Name = "HeaderSheet"
            };
            HeaderSheet.Order = 0;
            HeaderSheet.ExpandedHeight = 209;
            HeaderSheet.Text = Term.HeaderData;
            HeaderSheet.TabIndex = 2;

            Label1 = new AcLabel
            {
                Name = "Label1"
            };
            Label1.SetBounds(16, 9, 15, 15);
            Label1.AutoSize = true;
            Label1.Text = Term.No;
            Label2 = new AcLabel
            {
                Name = "Label2"
            };
            Label2.SetBounds(203, 8, 37, 15);
            Label2.AutoSize = true;
            Label2.Text = Term.Date;
            Label3 = new AcLabel
            {
                Name = "Label3"
            };
            Label3.SetBounds(16, 65, 68, 15);
            Label3.AutoSize = true;
            Label3.Text = Term.ReferenceNo;
            Label4 = new AcLabel
            {
                Name = "Label4"
            };
            Label4.SetBounds(205, 65, 43, 15);
            Label4.AutoSize = true;
            Label4.Text = Term.Tax;
            Label5 = new AcLabel
            {
                Name = "Label5"
            };
            Label5.SetBounds(16, 121, 91, 15);
            Label5.AutoSize = true;
            Label5.Text = Term.Total;
            Label6 = new AcLabel
            {
                Name = "Label6"
            };
            Label6.SetBounds(205, 122, 138, 15);
            Label6.AutoSize = true;
            Label6.Text = Term.TotalInclTax;
            Label7 = new AcLabel
            {
                Name = "Label7"
            };
            Label7.SetBounds(396, 8, 77, 15);
            Label7.AutoSize = true;
            Label7.Text = Term.Description2;
            Label13 = new AcLabel
            {
                Name = "Label13"
            };
            Label13.SetBounds(771, 8, 66, 15);
            Label13.AutoSize = true;
            Label13.Text = Term.Programs;

            InvoiceNoBox = new AcDBEdit
            {
                Name = "InvoiceNoBox"
            };
            InvoiceNoBox.SetBounds(16, 30, 176, 23);
            InvoiceNoBox.DataField = "no";
            InvoiceNoBox.AccessibleDescription = "EditorSource";
            InvoiceNoBox.TabIndex = 0;
            InvoiceDateBox = new AcDBEdit
            {
                Name = "InvoiceDateBox"
            };
            InvoiceDateBox.SetBounds(205, 29, 171, 23);
            InvoiceDateBox.DataField = "date";
            InvoiceDateBox.AccessibleDescription = "EditorSource";
            InvoiceDateBox.TabIndex = 1;
            ReferenceNoBox = new AcDBEdit
            {
                Name = "ReferenceNoBox"
            };
            ReferenceNoBox.SetBounds(15, 86, 176, 23);
            ReferenceNoBox.DataField = "reference_no";
            ReferenceNoBox.AccessibleDescription = "EditorSource";
            ReferenceNoBox.TabIndex = 2;
            DBEdit1 = new AcDBEdit
            {
                Name = "DBEdit1"
            };
            DBEdit1.SetBounds(204, 86, 172, 23);
            DBEdit1.DataField = "tax";
            DBEdit1.AccessibleDescription = "EditorSource";
            DBEdit1.TabIndex = 3;
            TotalValueBox = new AcDBEdit
            {
                Name = "TotalValueBox"
            };
            TotalValueBox.SetBounds(15, 142, 176, 23);
            TotalValueBox.DataField = "total_value";
            TotalValueBox.AccessibleDescription = "EditorSource";
            TotalValueBox.TabIndex = 4;
            TotalValueTaxedBox = new AcDBEdit
            {
                Name = "TotalValueTaxedBox"
            };
            TotalValueTaxedBox.SetBounds(204, 143, 172, 23);
            TotalValueTaxedBox.DataField = "total_with_tax";
            TotalValueTaxedBox.AccessibleDescription = "EditorSource";
            TotalValueTaxedBox.TabIndex = 5;
            InvoiceDescrBox = new AcDBMemo
            {
                Name = "InvoiceDescrBox"
            };
            InvoiceDescrBox.SetBounds(396, 29, 361, 135);
            InvoiceDescrBox.DataField = "description";
            InvoiceDescrBox.AccessibleDescription = "EditorSource";
            InvoiceDescrBox.TabIndex = 6;
            RemoveProgramButton = new AcButton
            {
                Name = "RemoveProgramButton"
            };
            RemoveProgramButton.SetBounds(866, 9, 30, 17);
            RemoveProgramButton.Text = "-";
            RemoveProgramButton.TabIndex = 7;
            InsertProgramButton = new AcButton
            {
                Name = "InsertProgramButton"
            };
            InsertProgramButton.SetBounds(894, 9, 31, 17);
            InsertProgramButton.Text = "+";
            InsertProgramButton.TabIndex = 8;
            ProgramGrid = new AcDBGrid
            {
                Name = "ProgramGrid"
            };
            ProgramGrid.SetBounds(771, 29, 164, 137);
            ProgramGrid.TabIndex = 9;
            HeaderSheet.Body.Controls.Add(Label1);
            HeaderSheet.Body.Controls.Add(Label2);
            HeaderSheet.Body.Controls.Add(Label3);
            HeaderSheet.Body.Controls.Add(Label4);
            HeaderSheet.Body.Controls.Add(Label5);
            HeaderSheet.Body.Controls.Add(Label6);
            HeaderSheet.Body.Controls.Add(Label7);
            HeaderSheet.Body.Controls.Add(Label13);
            HeaderSheet.Body.Controls.Add(InvoiceNoBox);
            HeaderSheet.Body.Controls.Add(InvoiceDateBox);
            HeaderSheet.Body.Controls.Add(ReferenceNoBox);
            HeaderSheet.Body.Controls.Add(DBEdit1);
            HeaderSheet.Body.Controls.Add(TotalValueBox);
            HeaderSheet.Body.Controls.Add(TotalValueTaxedBox);
            HeaderSheet.Body.Controls.Add(InvoiceDescrBox);
            HeaderSheet.Body.Controls.Add(RemoveProgramButton);
            HeaderSheet.Body.Controls.Add(InsertProgramButton);
            HeaderSheet.Body.Controls.Add(ProgramGrid);
            // EditorPage receives the info, detail and header sheets in this order.
            EditorPage.Controls.Add(CategoryPanel1);
            EditorPage.Controls.Add(DetailSheet);
            EditorPage.Controls.Add(HeaderSheet);

            UpperPanel = new DPanel
            {
                Name = "UpperPanel"
            };
            UpperPanel.SetBounds(1, 1, 888, 258);
            UpperPanel.Dock = DockStyle.Fill;
            UpperPanel.Text = "UpperPanel";
            UpperPanel.TabIndex = 1;

            DetailSplitter = new AcSplitter
            {
                Name = "DetailSplitter"
            };
            DetailSplitter.SetBounds(519, 1, 8, 256);
            DetailSplitter.Dock = DockStyle.Right;
            DetailSplitter.Width = 8;

            ExtraPage = new AcPageControl
            {
                Name = "ExtraPage"
            };
            ExtraPage.SetBounds(527, 1, 360, 256);
            ExtraPage.Dock = DockStyle.Right;
            ExtraPage.TabIndex = 0;

            FilterPage = new AcTabPage
            {
                Name = "FilterPage"
            };
            FilterPage.Text = Term.Filter2;

            FilterFrame_ = new FilterFrame
            {
                Name = "FilterFrame"
            };
            FilterFrame_.SetBounds(0, 0, 352, 214);
            FilterFrame_.Dock = DockStyle.Fill;
            FilterFrame_.TabIndex = 0;
            FilterPage.Controls.Add(FilterFrame_);

            ObjectPage = new AcTabPage
            {
                Name = "ObjectPage"
            };
            ObjectPage.Text = Term.Attachments;

            ObjectFrame_ = new ObjectFrame
            {
                Name = "ObjectFrame"
            };
            ObjectFrame_.SetBounds(0, 0, 352, 214);
            ObjectFrame_.Dock = DockStyle.Fill;
            ObjectFrame_.Font = new Font(Font.FontFamily, 8.25F, FontStyle.Regular, GraphicsUnit.Point);
            ObjectFrame_.TabIndex = 0;
            ImageList = ImageLists.Load("dalretec.invoices.main.ImageList");
            ObjectPage.Controls.Add(ObjectFrame_);

            HistoryPage = new AcTabPage
            {
                Name = "HistoryPage"
            };
            HistoryPage.Text = Term.History;

            HistoryFrame_ = new HistoryFrame
            {
                Name = "HistoryFrame"
            };
            HistoryFrame_.SetBounds(0, 0, 352, 214);
            HistoryFrame_.Dock = DockStyle.Fill;
            HistoryFrame_.Font = new Font(Font.FontFamily, 8.25F, FontStyle.Regular, GraphicsUnit.Point);
            HistoryFrame_.TabIndex = 0;
            HistoryPage.Controls.Add(HistoryFrame_);

            MediaPage = new AcTabPage
            {
                Name = "MediaPage"
            };
            MediaPage.Text = Term.Media;

            MediaFrame_ = new MediaFrame
            {
                Name = "MediaFrame"
            };
            MediaFrame_.SetBounds(0, 0, 352, 214);
            MediaFrame_.Dock = DockStyle.Fill;
            MediaFrame_.Font = new Font(Font.FontFamily, 8.25F, FontStyle.Regular, GraphicsUnit.Point);
            MediaFrame_.TabIndex = 0;
            MediaPage.Controls.Add(MediaFrame_);

            ReportPage = new AcTabPage
            {
                Name = "ReportPage"
            };
            ReportPage.Text = Command.Reports;

            ReportFrame_ = new DalreTec.Reports.ReportFrame
            {
                Name = "ReportFrame"
            };
            ReportFrame_.SetBounds(0, 0, 352, 214);
            ReportFrame_.Dock = DockStyle.Fill;
            ReportFrame_.TabIndex = 0;
            ImageLst = ImageLists.Load("dalretec.invoices.main.ImageLst");
            ReportPage.Controls.Add(ReportFrame_);

            ExtraPage.TabPages.Add(FilterPage);
            ExtraPage.TabPages.Add(ObjectPage);
            ExtraPage.TabPages.Add(HistoryPage);
            ExtraPage.TabPages.Add(MediaPage);
            ExtraPage.TabPages.Add(ReportPage);

            GridPages = new AcPageControl
            {
                Name = "GridPages"
            };
            GridPages.SetBounds(1, 1, 518, 256);
            GridPages.Dock = DockStyle.Fill;
            GridPages.TabIndex = 1;

            DataGridPage = new AcTabPage
            {
                Name = "DataGridPage"
            };
            DataGridPage.Text = "Datagrid";

            DataGrid = new TreeGrid
            {
                Name = "DataGrid"
            };
            DataGrid.SetBounds(0, 0, 510, 226);
            DataGrid.Dock = DockStyle.Fill;
            DataGrid.TabIndex = 0;
            DataGridPage.Controls.Add(DataGrid);
            GridPages.TabPages.Add(DataGridPage);

            // Inside UpperPanel, docking in reverse z-order puts ExtraPage at the right edge
            // first, the splitter to its left, and GridPages in the space that remains.
            UpperPanel.Controls.Add(GridPages);
            UpperPanel.Controls.Add(DetailSplitter);
            UpperPanel.Controls.Add(ExtraPage);
            // WinForms docks in reverse z-order. EditorPage, added last, docks to the bottom
            // first, the splitter docks above it, and UpperPanel fills what remains.
            ClientPanel.Controls.Add(UpperPanel);
            ClientPanel.Controls.Add(DataSplitter);
            ClientPanel.Controls.Add(EditorPage);

        // The header bar: icon, title, view box, and function buttons.
            HeaderPanel = new DPanel
            {
                Name = "HeaderPanel"
            };
            HeaderPanel.SetBounds(0, 0, 890, 42);
            HeaderPanel.Dock = DockStyle.Top;
            HeaderPanel.Text = "HeaderPanel";
            HeaderPanel.ShowCaption = false;
            HeaderPanel.TabIndex = 1;

            Icon = new AcPictureBox
            {
                Name = "Icon"
            };
            Icon.SetBounds(4, 4, 32, 34);
            Icon.Dock = DockStyle.Fill;
            Icon.SizeMode = PictureBoxSizeMode.Zoom;
            Icon.Image = ImageLists.LoadPicture("dalretec.invoices.main.Icon");
            Title = new AcLabel
            {
                Name = "Title"
            };
            Title.SetBounds(46, 9, 99, 25);
            Title.AutoSize = false;
            Title.Dock = DockStyle.Fill;
            Title.Font = new Font(Font.FontFamily, 12F, FontStyle.Bold, GraphicsUnit.Point);
            Title.Text = Term.Invoices;

            ViewBox = new AcComboBox
            {
                Name = "ViewBox"
            };
            ViewBox.SetBounds(159, 8, 181, 23);
            ViewBox.Dock = DockStyle.Fill;
            ViewBox.TabIndex = 0;

            LayoutButton = new AcButton
            {
                Name = "LayoutButton"
            };
            LayoutButton.SetBounds(529, 4, 176, 34);
            LayoutButton.Dock = DockStyle.Fill;
            LayoutButton.Text = Command.ChangeLayout;
            LayoutButton.TabIndex = 1;

            EditButton = new AcButton
            {
                Name = "EditButton"
            };
            EditButton.SetBounds(711, 4, 175, 34);
            EditButton.Dock = DockStyle.Fill;
            EditButton.Text = Command.Edit2;
            EditButton.ImageIndex = 0;
            EditButton.Images = ModuleImages;
            EditButton.TabIndex = 2;

            RefreshButton = new AcButton
            {
                Name = "RefreshButton"
            };
            RefreshButton.SetBounds(485, 4, 38, 34);
            RefreshButton.Dock = DockStyle.Fill;
            RefreshButton.Glyph = ImageLists.LoadGlyph("dalretec.invoices.main.RefreshButton", 2);
            RefreshButton.GlyphFrames = 2;
            RefreshButton.TabIndex = 3;
            var RefreshButton_Margin = new DPanel { Name = "RefreshButton_Margin", Dock = DockStyle.Right, Padding = new Padding(3, 3, 3, 3), Bordered = false };
            RefreshButton_Margin.Width = 44;
            RefreshButton_Margin.Height = 40;
            RefreshButton.Dock = DockStyle.Fill;
            RefreshButton_Margin.Controls.Add(RefreshButton);
            HeaderPanel.Controls.Add(RefreshButton_Margin);
            var LayoutButton_Margin = new DPanel { Name = "LayoutButton_Margin", Dock = DockStyle.Right, Padding = new Padding(3, 3, 3, 3), Bordered = false };
            LayoutButton_Margin.Width = 182;
            LayoutButton_Margin.Height = 40;
            LayoutButton.Dock = DockStyle.Fill;
            LayoutButton_Margin.Controls.Add(LayoutButton);
            HeaderPanel.Controls.Add(LayoutButton_Margin);
            var EditButton_Margin = new DPanel { Name = "EditButton_Margin", Dock = DockStyle.Right, Padding = new Padding(3, 3, 3, 3), Bordered = false };
            EditButton_Margin.Width = 181;
            EditButton_Margin.Height = 40;
            EditButton.Dock = DockStyle.Fill;
            EditButton_Margin.Controls.Add(EditButton);
            HeaderPanel.Controls.Add(EditButton_Margin);
            var ViewBox_Margin = new DPanel { Name = "ViewBox_Margin", Dock = DockStyle.Left, Padding = new Padding(7, 7, 7, 7), Bordered = false };
            ViewBox_Margin.Width = 195;
            ViewBox_Margin.Height = 37;
            ViewBox.Dock = DockStyle.Fill;
            ViewBox_Margin.Controls.Add(ViewBox);
            HeaderPanel.Controls.Add(ViewBox_Margin);
            var Title_Margin = new DPanel { Name = "Title_Margin", Dock = DockStyle.Left, Padding = new Padding(7, 8, 7, 7), Bordered = false };
            Title_Margin.Width = 113;
            Title_Margin.Height = 40;
            // The title's margin panel grows and shrinks with the title text, so the view box
            // docks right after the title whatever its length.
            Title_Margin.AutoSize = true;
            Title_Margin.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            Title.AutoSize = true;
            Title.Margin = Padding.Empty;
            Title.Dock = DockStyle.None;
            Title.Location = new Point(7, 8);
            Title_Margin.Controls.Add(Title);
            HeaderPanel.Controls.Add(Title_Margin);
            var Icon_Margin = new DPanel { Name = "Icon_Margin", Dock = DockStyle.Left, Padding = new Padding(3, 3, 3, 3), Bordered = false };
            Icon_Margin.Width = 38;
            Icon_Margin.Height = 40;
            Icon.Dock = DockStyle.Fill;
            Icon_Margin.Controls.Add(Icon);
            // Margins added last dock first. From the left edge the bar shows icon, title and view
            // box. From the right edge it shows the edit, layout and refresh buttons, matching
            // their initial bounds.
            HeaderPanel.Controls.Add(Icon_Margin);
            Controls.Add(ClientPanel);
            Controls.Add(HeaderPanel);
            // ResumeLayout(false) ends the suspension without forcing an immediate layout pass.
            ResumeLayout(false);
        }
    }
}
