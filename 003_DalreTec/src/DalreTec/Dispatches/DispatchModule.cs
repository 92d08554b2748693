/*
 * Shows delivery dispatches in a master grid and, for the focused row, loads its header,
 * containers and detail lines into editors and sub-grids. Load fills the master grid with
 * lightweight DispatchData rows. Each grid change runs DataGridChange, which clears the loaded
 * tables and then queries the full header row, the containers and the details again. Edits write
 * directly to the database through the Connector and then re-query the affected table. Status
 * changes and the booking and shipping confirmations pass leader-rights checks and confirmation
 * dialogs before they update the header row and reload it.
 */
using System;
using Zentevik;
using Zentevik.Connector;
using Zentevik.Controls;
using DalreTec.Base;
using DalreTec.Module;
using Windows = System.Windows;

namespace DalreTec.Dispatches
{
    public partial class DispatchModule : GridView
    {
        /// <summary>
        /// Full header row of the focused dispatch. Most header actions treat it as absent when it
        /// is null or has no rows. RecordId reads its first row.
        /// </summary>
        private System.Data.DataTable _dSet;
        /// <summary>
        /// Detail lines of the focused dispatch. Rows are looked up by the DetailGrid's current row
        /// index, so the row order must match what the grid shows.
        /// </summary>
        private System.Data.DataTable _ddSet;
        /// <summary>
        /// Containers of the focused dispatch, indexed the same way by ContainerGrid's current row.
        /// </summary>
        private System.Data.DataTable _dcSet;
        /// <summary>
        /// Dialogs are created lazily on first use and then reused, keeping the Connector they were
        /// given at creation.
        /// </summary>
        private DX_DispatchDetail _dispatchDetail;
        private DispatchContainerDialog _containerDialog;
        private DispatchBookingDialog _bookingDialog;
        private DispatchShippingDialog _shippingDialog;
        private SelectCompanyDialog _companyFilter;
        /// <summary>
        /// Guards SetConnector so the search filters are registered only once, even when a
        /// connector is set again.
        /// </summary>
        private bool _filtersAdded;
        /// <summary>
        /// Each source is registered with a writer in SetConnector, keyed on its table's key
        /// columns, and is rebound to a fresh DataTable on every reload.
        /// </summary>
        private AcDataSource _editorSource = new AcDataSource();
        private AcDataSource _containerSource = new AcDataSource();
        private AcDataSource _detailSource = new AcDataSource();
        private AcContextMenu _dataMenu = new AcContextMenu();
        private AcContextMenu _detailMenu = new AcContextMenu();

        public DispatchModule()
        {
            // Column indexes 0 to 3 added below must match the cases in DataGridGetValue, which
            // supplies cell values by index.
            BuildControls();
            WireGridView();
            DataGrid.Options = TreeGridOptions.toRowSelect
                | TreeGridOptions.toMultiSelect
                | TreeGridOptions.toHeader;

            DataGrid.AddColumn("", 16, DX_DisplayFormat.dfStatusWGS, AcControlOptions.coReadOnly);
            DataGrid.AddColumn("ID", 160, DX_DisplayFormat.dfText, AcControlOptions.coReadOnly);
            DataGrid.AddColumn(Base.Res.Term.Date, 160, DX_DisplayFormat.dfDate, AcControlOptions.coReadOnly);
            DataGrid.AddColumn(Base.Res.Term.Supplier, 320, DX_DisplayFormat.dfText, AcControlOptions.coSorting | AcControlOptions.coReadOnly);
            // Sorts by the ID column at index 1, not by the status column at index 0.
            DataGrid.SortColumn = 1;
            DataGrid.OnGetValue += DataGridGetValue;
            DataGrid.OnChange += (_, _) => DataGridChange();
            ContainerGrid.DataSource = _containerSource;
            DetailGrid.DataSource = _detailSource;
            ContainerGrid.ControlOptions = default;
            ContainerGrid.AddColumn("", "name", 128, "", Windows.Forms.HorizontalAlignment.Left, default);
            ContainerGrid.AddColumn("", "quantity", 64, "", Windows.Forms.HorizontalAlignment.Right, default);
            DetailGrid.ControlOptions = AcControlOptions.None;
            DetailGrid.AddColumn(Base.Res.Term.ItemNo, "part_no", 160, "", Windows.Forms.HorizontalAlignment.Left, AcControlOptions.coReadOnly);
            DetailGrid.AddColumn(Base.Res.Term.ItemName, "part_name", 320, "", Windows.Forms.HorizontalAlignment.Left, AcControlOptions.coReadOnly);
            DetailGrid.AddColumn(Base.Res.Term.Quantity4, "quantity", 90, "", Windows.Forms.HorizontalAlignment.Right, default);
            DetailGrid.AddColumn(Base.Res.Term.ComplaintNo, "reference_no", 160, "", Windows.Forms.HorizontalAlignment.Left, AcControlOptions.coReadOnly);
            DetailGrid.AddColumn(Base.Res.Term.Complained, "rejected", 90, "", Windows.Forms.HorizontalAlignment.Right, AcControlOptions.coReadOnly);
            InsertContainerButton.Click += (_, _) => InsertContainerButtonClick();
            RemoveContainerBox.Click += (_, _) => RemoveContainerBoxClick();
            EditContainerButton.Click += (_, _) => EditContainerButtonClick();
            _dataMenu.Items.Add(Base.Res.Term.Create, null, (_, _) => InsertRecord());
            _dataMenu.Items.Add(Base.Res.Command.Edit2, null, (_, _) => ModifyRecord());
            _dataMenu.Items.Add(new AcMenuSeparator());
            _dataMenu.Items.Add(Base.Res.Term.Activate, null, (_, _) => SetStatus(DataStatus.dsOpened));
            _dataMenu.Items.Add(Base.Res.Command.Close, null, (_, _) => SetStatus(DataStatus.dsClosed));
            _dataMenu.Items.Add(Base.Res.Term.Cancel, null, (_, _) => SetStatus(DataStatus.dsCancelled));
            _dataMenu.Items.Add(new AcMenuSeparator());
            _dataMenu.Items.Add(Base.Res.Command.ConfirmBooking, null, (_, _) => ConfirmBookingClick());
            _dataMenu.Items.Add(Base.Res.Term.ResetBooking, null, (_, _) => ClearBookingClick());
            _dataMenu.Items.Add(Base.Res.Command.ConfirmShipping, null, (_, _) => ConfirmShippingClick());
            _dataMenu.Items.Add(Base.Res.Term.ResetShipping, null, (_, _) => ClearShippingClick());
            DataGrid.ContextMenuStrip = _dataMenu;
            // Only the two confirm entries depend on state, and they are enabled only for an
            // opened dispatch. The items are matched by caption text, so the reset and status
            // entries stay enabled.
            _dataMenu.Opening += (_, _) =>
            {
                bool isOpen = CurrentData != null && CurrentData.State == DataStatus.dsOpened;
                foreach (Windows.Forms.ToolStripItem item in _dataMenu.Items)
                {
                    string txt = item.Text;
                    if (txt == Res.Command.ConfirmBooking || txt == Res.Command.ConfirmShipping)
                        item.Enabled = isOpen;
                }
            };
            _detailMenu.Items.Add(Base.Res.Command.AddEntry, null, (_, _) => InsertDetailClick());
            _detailMenu.Items.Add(Base.Res.Term.DeleteEntry2, null, (_, _) => RemoveDetailClick());
            _detailMenu.Items.Add(Base.Res.Term.CopyItemNo, null, (_, _) => CopyPartClick());
            DetailGrid.ContextMenuStrip = _detailMenu;
        }

        public override object RecordId
        {
            get
            {
                // Returns the key of the loaded header row, or null when no record is loaded, for
                // example right after CloseRecord.
                if (_dSet != null && _dSet.Rows.Count > 0)
                    return Convert.ToString(_dSet.Rows[0]["no"]);
                return null;
            }
        }

        /// <summary>
        /// Falls back to an empty string when no record is loaded.
        /// </summary>
        protected override string GetImageParentId() => RecordId?.ToString() ?? "";
        protected override uint GetImageId() => 0;

        /// <summary>
        /// Null when no node is focused or when the node carries something other than DispatchData.
        /// Most handlers below stop early in that case.
        /// </summary>
        public DispatchData CurrentData => (DataGrid.FocusedNode?.GetData()) as DispatchData;
        public override object GetInfo(ModuleInfo info, int index)
        {
            switch (info)
            {
                case ModuleInfo.miModuleID: return 15;
                case ModuleInfo.miModuleName: return "Consign";
                case ModuleInfo.miModuleCaption: return Base.Res.Term.Shipping;
                case ModuleInfo.miTableName: return "dispatches";
                case ModuleInfo.miSupportsFilter: return true;
                case ModuleInfo.miSupportsHistory: return true;
                case ModuleInfo.miSupportsObject: return true;
                case ModuleInfo.miSupportsImage: return false;
                case ModuleInfo.miSupportsMail: return true;
                // Must match the number of index cases in miViewName and miViewSql. Index 1 (open)
                // is the default view.
                case ModuleInfo.miViewCount: return 4;
                case ModuleInfo.miViewDefaultIndex: return 1;
                case ModuleInfo.miViewName:
                    switch (index)
                    {
                        case 0: return Base.Res.Term.All;
                        case 1: return Base.Res.Term.Open2;
                        case 2: return Base.Res.Term.OpenBooking;
                        case 3: return Base.Res.Term.OpenShipping;
                        default: return "";
                    }
                case ModuleInfo.miViewSql:
                    switch (index)
                    {
                        case 0: return "dispatches.status >= 0";
                        case 1: return "dispatches.status <= " + Connector.VarToSql(1);
                        // IFNULL turns a missing booking_no into an empty string, so rows without
                        // one still pass the NOT LIKE test instead of yielding NULL and being
                        // dropped.
                        case 2: return "(dispatches.status <= " + Connector.VarToSql(1) + ") AND (IFNULL(dispatches.booking_no, '') NOT LIKE " + Connector.VarToSql("frei") + ") AND (dispatches.booking_date IS NULL)";
                        case 3: return "(dispatches.status <= " + Connector.VarToSql(1) + ") AND (dispatches.shipping_date IS NULL)";
                        default: return "";
                    }
                default: return null;
            }
        }
        protected override void SetConnector(Connector connector)
        {
            base.SetConnector(connector);
            // Writers are registered on every call, even with a null connector. Only the filter
            // block below is guarded.
            UseWriter(_editorSource, "dispatches", new[] { "no" });
            UseWriter(_detailSource, "dispatch_details", new[] { "dispatch_no", "part_no", "reference_no" });
            UseWriter(_containerSource, "dispatch_containers", new[] { "dispatch_no", "name" });
            if (connector is null || _filtersAdded) return;
            _filtersAdded = true;
            AddFilter(Base.Res.Term.SearchText, "(no LIKE :p1) OR (booking_no LIKE :p1)", "", null, DX_DisplayFormat.dfText);
            AddFilter(Base.Res.Term.Company, "company_no = :p1", "SELECT no AS KeyField, name AS ListField FROM companies WHERE (status = " + Connector.VarToSql(1) + ") ORDER BY name", null, DX_DisplayFormat.dfText);
            // The subquery counts detail lines of this dispatch that are linked to a matching
            // issue. A count above zero keeps the dispatch, so one match is enough.
            AddFilter(Base.Res.Term.ComplaintNo, "(SELECT COUNT(*) FROM dispatch_details INNER JOIN issues ON dispatch_details.reference_no = issues.no WHERE (dispatch_details.dispatch_no = dispatches.no) AND (issues.no LIKE :p1 OR issues.reference_no LIKE :p1)) > 0", "", null, DX_DisplayFormat.dfText);
            AddFilter(Base.Res.Term.Item, "(SELECT COUNT(*) FROM dispatch_details WHERE (dispatch_details.part_no LIKE :p1) AND (dispatch_details.dispatch_no = dispatches.no)) > 0", "", null, DX_DisplayFormat.dfText);
        }
        private static void DataGridGetValue(TreeGrid sender, int column, object nodeData, ref object value)
        {
            // Nodes that do not carry DispatchData leave the value untouched.
            if (!(nodeData is DispatchData data)) return;
            switch (column)
            {
                case 0: value = data.State; break;
                case 1: value = data.Id; break;
                case 2: value = data.CreatedAt; break;
                case 3: value = data.Vendor; break;
                default: value = ""; break;
            }
        }
        /// <summary>
        /// Drops all three tables and unbinds the sources, so the editors and sub-grids show
        /// nothing until DataGridChange loads again.
        /// </summary>
        public override void CloseRecord()
        {
            _ddSet = null;
            _dcSet = null;
            _dSet = null;
            _editorSource.Table = null;
            _containerSource.Table = null;
            _detailSource.Table = null;
        }
        public override void Load(string filter)
        {
            CloseRecord();
            DataGrid.Clear();
            if (Connector is null) return;
            // An empty filter means no WHERE clause, so every dispatch row is listed.
            string whereClause = filter != "" ? " WHERE (" + filter + ")" : "";
            // Fetches only the four columns the master grid shows. The company name comes from a
            // correlated subquery, so a dispatch without a matching company still appears, with an
            // empty vendor.
            var dSet = Connector.OpenQuery("SELECT dispatches.no, dispatches.status, dispatches.date, (SELECT companies.name FROM companies WHERE (companies.no = dispatches.company_no)) AS company_name FROM dispatches" + whereClause + ";");
            DataGrid.BeginUpdate();
            try
            {
                foreach (System.Data.DataRow row in dSet.Rows)
                {
                    DataGrid.AddChild(null, new DispatchData
                    {
                        Id = Convert.ToString(row["no"]) ?? "",
                        State = (DataStatus)Convert.ToInt32(row["status"]),
                        CreatedAt = row["date"] is DBNull ? DateTime.MinValue : Convert.ToDateTime(row["date"]),
                        Vendor = Convert.ToString(row["company_name"]) ?? ""
                    });
                }
            }
            finally
            {
                // Ends the update in finally so the grid is not left frozen if adding a row
                // throws.
                DataGrid.EndUpdate();
            }
            // Focuses and selects the first row only when the grid has rows and nothing is focused
            // yet.
            if (DataGrid.TotalCount >= 1 && DataGrid.FocusedNode is null)
            {
                DataGrid.FocusedNode = DataGrid.GetFirst();
                DataGrid.SetSelected(DataGrid.FocusedNode, true);
            }
        }
        private void DataGridChange()
        {
            // Clears first, so a failed or missing focus leaves everything empty rather than
            // showing stale data from the previous dispatch.
            CloseRecord();
            if (CurrentData is null || Connector is null) return;
            _dSet = Connector.OpenQuery("SELECT dispatches.*, (SELECT companies.name FROM companies WHERE (no = company_no)) AS company_name FROM dispatches WHERE (no = " + Connector.VarToSql(CurrentData.Id) + ");");
            _editorSource.Table = _dSet;
            // Order matters: the header table must be bound before ShowHeader reads it. Containers
            // and details then query by CurrentData.Id on their own.
            ShowHeader();
            ReloadContainers();
            DetailSheetChange();
        }
        private void ShowHeader()
        {
            if (_dSet is null || _dSet.Rows.Count == 0) return;
            var row = _dSet.Rows[0];
            // Binds the row to the controls, then sets each box explicitly. Convert.ToString of a
            // DBNull value yields an empty string, and the ?? covers null references.
            DbBinding.Fill(this, row, "EditorSource");
            DeliveryNoBox.Text = Convert.ToString(row["no"]) ?? "";
            // A missing date shows as today. SaveRecord then stores whatever date the box holds.
            DeliveryDateBox.Date = row["date"] is DBNull ? DateTime.Today : Convert.ToDateTime(row["date"]);
            ReferenceNoBox.Text = Convert.ToString(row["reference_no"]) ?? "";
            ContactNameBox.Text = Convert.ToString(row["contact_name"]) ?? "";
            BookingNoBox.Text = Convert.ToString(row["booking_no"]) ?? "";
            BookingOperatorBox.Text = Convert.ToString(row["booking_operator"]) ?? "";
            BookingDateBox.Text = Convert.ToString(row["booking_date"]) ?? "";
            ShippingDateBox.Text = Convert.ToString(row["shipping_date"]) ?? "";
            BillingAddressBox.Text = Convert.ToString(row["billing_address"]) ?? "";
            ShippingAddressBox.Text = Convert.ToString(row["shipping_address"]) ?? "";
            CommentBox.Text = Convert.ToString(row["comment"]) ?? "";
        }
        private void DetailSheetChange()
        {
            if (CurrentData is null || Connector is null) return;
            // The LEFT JOINs keep detail lines that have no part or issue match. In that case
            // part_name, part_suffix and rejected come back null. Grouping by part and reference
            // sums the rejected counts per line: two issue_parts rows with 2 and 3 rejected give
            // 5.
            _ddSet = Connector.OpenQuery("SELECT dispatch_details.*, parts.name AS part_name, parts.suffix AS part_suffix, SUM(issue_parts.rejected) AS rejected FROM dispatch_details LEFT JOIN parts ON dispatch_details.part_no = parts.no LEFT JOIN issue_parts ON dispatch_details.reference_no = issue_parts.issue_no AND dispatch_details.part_no = issue_parts.part_no WHERE (dispatch_details.dispatch_no = " + Connector.VarToSql(CurrentData.Id) + ") GROUP BY dispatch_details.part_no, dispatch_details.reference_no ORDER BY dispatch_details.part_no;");
            _detailSource.Table = _ddSet;
            _detailSource.Refresh();
        }
        protected override bool ModifyRecord()
        {
            if (_dSet is null || _dSet.Rows.Count == 0 || Connector is null) return false;
            // Raw status above 1 is excluded from editing. This matches the open views, which
            // filter on status <= 1.
            if (Convert.ToInt32(_dSet.Rows[0]["status"]) > 1)
            {
                Dialogs.DX_ShowError(Base.Res.Message.OnlyActiveRecordsCanBe);
                return false;
            }
            if (!Connector.UserHasRights(ModuleId.miDispatches, ModuleRights.mrUser, true)) return false;
            // Setting Editing leads to SetEditing below, which locks the master grid while
            // editing.
            Editing = true;
            return true;
        }
        protected override bool SaveRecord()
        {
            if (Connector is null || _dSet is null || _dSet.Rows.Count == 0) return false;
            // Only date, reference, contact, comment and status are written back. Booking,
            // shipping and address boxes are changed only through their own dialogs or the
            // database.
            string deliveryNo = Connector.VarToSql(_dSet.Rows[0]["no"]);
            DataStatus status = (DataStatus)Convert.ToInt32(_dSet.Rows[0]["status"]);
            // A raw status of 0, which InsertRecord writes, is promoted to opened on the first
            // save.
            if ((int)status == 0) status = DataStatus.dsOpened;
            // An unset date box, DateTime.MinValue, is saved as today.
            DateTime deliveryDate = DeliveryDateBox.Date == DateTime.MinValue ? DateTime.Today : DeliveryDateBox.Date;
            Connector.DoUpdate("dispatches",
                new[] { "date", "reference_no", "contact_name", "comment", "status" },
                new object[] { deliveryDate, ReferenceNoBox.Text, ContactNameBox.Text, CommentBox.Text, (int)status },
                "no = " + deliveryNo, false);
            // Updates the cached grid row in place and repaints it, instead of reloading the whole
            // list.
            if (CurrentData != null)
            {
                CurrentData.CreatedAt = deliveryDate;
                CurrentData.State = status;
                DataGrid.InvalidateNode(DataGrid.FocusedNode);
            }
            Editing = false;
            return true;
        }
        protected override void SetEditing(bool value)
        {
            base.SetEditing(value);
            // Disables the master grid while editing, so the focus, and with it CurrentData,
            // cannot move to another dispatch before saving.
            DataGrid.Enabled = !value;
        }
        protected override void InsertRecord()
        {
            if (Connector is null) return;
            if (Dialogs.ShowDialog(Base.Res.Message.CreateNewRecord, Windows.Forms.MessageBoxButtons.YesNoCancel) != Windows.Forms.DialogResult.Yes) return;
            _companyFilter ??= new SelectCompanyDialog { Connector = Connector };
            // Requires at least one selected company and uses only the first one.
            if (!_companyFilter.Execute() || _companyFilter.ItemCount == 0) return;
            string companyNo = _companyFilter.KeyValue(0);
            if (companyNo == "") return;

            // The number is the prefix, a two-digit year and a dash, followed by a five-character
            // sequence. The LIKE pattern uses five single-character wildcards, and the sequence
            // starts right after the prefix, at position prefix.Length + 1.
            string prefix = "SLS-DN-" + DateTime.Now.ToString("yy") + "-";
            string deliveryNo = prefix + Convert.ToString(Connector.GetNextNo("no", "dispatches", prefix + "_____", prefix.Length + 1, 5));
            // Billing and shipping addresses are copied from the company at creation. Later
            // changes to the company do not reach this dispatch.
            string address = Convert.ToString(Connector.GetValue("address", "companies", "no = " + Connector.VarToSql(companyNo))) ?? "";
            string shippingAddress = Convert.ToString(Connector.GetValue("shipping_address", "companies", "no = " + Connector.VarToSql(companyNo))) ?? "";
            Connector.DoInsert("dispatches",
                new[] { "no", "date", "company_no", "billing_address", "shipping_address", "status" },
                new object[] { deliveryNo, DateTime.Now, companyNo, address, shippingAddress, 0 });
            // The new row is added to the grid directly and focused. The list is not reloaded with
            // the current filter.
            var node = DataGrid.AddChild(null, new DispatchData
            {
                Id = deliveryNo,
                State = DataStatus.dsCreated,
                CreatedAt = DateTime.Now,
                Vendor = Convert.ToString(Connector.GetValue("name", "companies", "no = " + Connector.VarToSql(companyNo))) ?? ""
            });
            DataGrid.FocusedNode = node;
            AddUpdate(DataStatus.dsCreated, "");
            Editing = true;
        }
        private void InsertDetailClick()
        {
            if (!Editing || Connector is null || _dSet is null || _dSet.Rows.Count == 0) return;
            _dispatchDetail ??= new DX_DispatchDetail { Connector = Connector };
            // The dialog is given the dispatch's company number, and the line is stored only if
            // the dialog returns true.
            if (!_dispatchDetail.Execute(Convert.ToString(_dSet.Rows[0]["company_no"]) ?? "")) return;
            Connector.DoInsert("dispatch_details",
                new[] { "dispatch_no", "reference_no", "part_no", "quantity" },
                new object[] { _dSet.Rows[0]["no"], _dispatchDetail.GetReferenceNo(), _dispatchDetail.GetPartNo(), _dispatchDetail.GetQuantity() });
            DetailSheetChange();
        }
        private void RemoveDetailClick()
        {
            // Detail changes require edit mode, but no separate rights check is made here.
            if (!Editing || _ddSet is null || DetailGrid.CurrentRow is null || Connector is null) return;
            if (Dialogs.DX_ShowExclamation(Base.Res.Term.DeleteEntry) != Windows.Forms.DialogResult.Yes) return;
            // The grid row index is used as a table row index. This holds only while DetailGrid
            // shows rows in table order.
            var row = _ddSet.Rows[DetailGrid.CurrentRow.Index];
            // Deletes by the same three key columns that the detail writer is registered with in
            // SetConnector.
            Connector.DoDeleteSql("dispatch_details",
                new[] { "dispatch_no", "part_no", "reference_no" },
                new object[] { row["dispatch_no"], row["part_no"], row["reference_no"] });
            DetailSheetChange();
        }
        private void CopyPartClick()
        {
            if (_ddSet is null || DetailGrid.CurrentRow is null) return;
            var row = _ddSet.Rows[DetailGrid.CurrentRow.Index];
            // Joins the part number and its suffix. For part 1234 with suffix A this gives 1234A.
            // A null suffix from the LEFT JOIN becomes an empty string.
            string part = Convert.ToString(row["part_no"]) + Convert.ToString(row["part_suffix"]);
            Windows.Forms.Clipboard.SetText(part);
        }
        private void InsertContainerButtonClick()
        {
            if (CurrentData is null || !Editing || Connector is null) return;
            if (!Connector.UserHasRights(ModuleId.miDispatches, ModuleRights.mrUser, true)) return;
            _containerDialog ??= new DispatchContainerDialog { Connector = Connector };
            if (!_containerDialog.Execute()) return;
            // New containers always get quantity 1 and is_template 0, whatever the dialog holds.
            Connector.DoInsert("dispatch_containers",
                new[] { "dispatch_no", "name", "quantity", "length", "height", "width", "units", "is_template", "weight" },
                new object[] { CurrentData.Id, _containerDialog.ContainerName, 1, _containerDialog.ContainerLength, _containerDialog.ContainerHeight, _containerDialog.ContainerWidth, _containerDialog.Units, 0, _containerDialog.Weight });
            ReloadContainers();
        }
        private void ReloadContainers()
        {
            if (CurrentData is null || Connector is null) return;
            // Selects every container column, because EditContainerButtonClick reads the stored
            // dimensions and weight from these rows.
            _dcSet = Connector.OpenQuery("SELECT * FROM dispatch_containers WHERE (dispatch_containers.dispatch_no = " + Connector.VarToSql(CurrentData.Id) + ");");
            _containerSource.Table = _dcSet;
            _containerSource.Refresh();
        }
        private void RemoveContainerBoxClick()
        {
            if (CurrentData is null || !Editing || _dcSet is null || ContainerGrid.CurrentRow is null || Connector is null) return;
            if (!Connector.UserHasRights(ModuleId.miDispatches, ModuleRights.mrUser, true)) return;
            if (Dialogs.DX_ShowExclamation(Base.Res.Term.DeleteEntry) != Windows.Forms.DialogResult.Yes) return;
            var row = _dcSet.Rows[ContainerGrid.CurrentRow.Index];
            // Containers are keyed by dispatch and name, so the delete removes every row of this
            // dispatch with that name.
            Connector.DoDeleteSql("dispatch_containers",
                new[] { "dispatch_no", "name" },
                new object[] { CurrentData.Id, row["name"] });
            ReloadContainers();
        }
        private void EditContainerButtonClick()
        {
            if (CurrentData is null || !Editing || _dcSet is null || ContainerGrid.CurrentRow is null || Connector is null) return;
            // Editing a container needs supporter rights, while inserting and removing need only
            // user rights.
            if (!Connector.UserHasRights(ModuleId.miDispatches, ModuleRights.mrSupporter, true)) return;
            var row = _dcSet.Rows[ContainerGrid.CurrentRow.Index];
            _containerDialog ??= new DispatchContainerDialog { Connector = Connector };
            // The dialog is prefilled from the stored row. The update below matches the old name,
            // so the container can be renamed.
            if (!_containerDialog.Execute(row["name"], row["length"], row["height"], row["width"], row["weight"])) return;
            Connector.DoUpdate("dispatch_containers",
                new[] { "name", "quantity", "length", "height", "width", "units", "is_template", "weight" },
                new object[] { _containerDialog.ContainerName, 1, _containerDialog.ContainerLength, _containerDialog.ContainerHeight, _containerDialog.ContainerWidth, _containerDialog.Units, 0, _containerDialog.Weight },
                "(dispatch_no = " + Connector.VarToSql(CurrentData.Id) + ") AND (name = " + Connector.VarToSql(row["name"]) + ")", false);
            ReloadContainers();
        }
        private bool Validate(bool showErrorMsg)
        {
            // Checks the stored header row, not the editor boxes, so unsaved edits do not count.
            // One message is collected per missing item: date, shipping date, booking number.
            if (_dSet is null || _dSet.Rows.Count == 0) return false;
            var row = _dSet.Rows[0];
            string message = "";
            // Messages are appended with a trailing space, so several missing items read as one
            // sentence chain.
            if (row["date"] is DBNull) message += "Es ist kein Lieferscheindatum angegeben. ";
            if (row["shipping_date"] is DBNull) message += "Versand-Info fehlt. ";
            if (row["booking_no"] is DBNull || Convert.ToString(row["booking_no"]) == "") message += "Buchungs-Info fehlt. ";
            if (message == "") return true;
            if (showErrorMsg) Dialogs.DX_ShowError(message + "Datensatz kann nicht geschlossen werden. ");
            return false;
        }
        public override bool SetStatus(DataStatus status)
        {
            if (Connector is null || _dSet is null || _dSet.Rows.Count == 0) return false;
            int curStatus = Convert.ToInt32(_dSet.Rows[0]["status"]);
            switch (status)
            {
                // Activation needs leader rights and is allowed only from raw status 0.
                case DataStatus.dsOpened:
                    if (!Connector.UserHasRights(ModuleId.miDispatches, ModuleRights.mrLeader, true)) return false;
                    if (curStatus == 1) return false;
                    if (curStatus != 0) return false;
                    if (Dialogs.ShowDialog(Base.Res.Term.ActivateRecord, Windows.Forms.MessageBoxButtons.YesNoCancel) != Windows.Forms.DialogResult.Yes) return false;
                    break;
                case DataStatus.dsCancelled:
                    if (!Connector.UserHasRights(ModuleId.miDispatches, ModuleRights.mrLeader, true)) return false;
                    // Cancelling and closing are allowed only from raw status 0 or 1.
                    if (curStatus >= 2) return false;
                    if (Dialogs.ShowDialog(Base.Res.Term.CancelRecord, Windows.Forms.MessageBoxButtons.YesNoCancel) != Windows.Forms.DialogResult.Yes) return false;
                    break;
                case DataStatus.dsClosed:
                    if (!Connector.UserHasRights(ModuleId.miDispatches, ModuleRights.mrLeader, true)) return false;
                    if (curStatus >= 2) return false;
                    // Closing additionally requires the date, shipping and booking data that
                    // Validate checks. Validate shows the reason itself.
                    if (!Validate(true)) return false;
                    if (Dialogs.ShowDialog(Base.Res.Term.CloseRecord, Windows.Forms.MessageBoxButtons.YesNoCancel) != Windows.Forms.DialogResult.Yes) return false;
                    break;
                default:
                    return false;
            }
            string deliveryNo = Connector.VarToSql(_dSet.Rows[0]["no"]);
            // The date is written along with the status. A missing date is filled with today at
            // this point.
            object deliveryDate = _dSet.Rows[0]["date"] is DBNull ? DateTime.Today : _dSet.Rows[0]["date"];
            Connector.DoUpdate("dispatches", new[] { "date", "status" }, new object[] { deliveryDate, (int)status }, "no = " + deliveryNo, false);
            AddUpdate(status, "Status geändert.");
            // Reloads the header from the database, then updates the cached grid row, since the
            // reload does not touch DispatchData.
            DataGridChange();
            if (CurrentData != null) CurrentData.State = status;
            DataGrid.InvalidateNode(DataGrid.FocusedNode);
            return true;
        }
        private void ClearBookingClick()
        {
            // Resetting booking or shipping needs leader rights and a confirmation.
            if (CurrentData is null || Connector is null || !Connector.UserHasRights(ModuleId.miDispatches, ModuleRights.mrLeader, true)) return;
            if (Dialogs.ShowDialog(Base.Res.Message.ThisResetsTheBookingAre, Windows.Forms.MessageBoxButtons.YesNo) != Windows.Forms.DialogResult.Yes) return;
            Connector.DoUpdate("dispatches",
                new[] { "booking_no", "booking_date", "booking_operator" },
                new object[] { null, null, null },
                "no = " + Connector.VarToSql(CurrentData.Id), false);
            AddUpdate(DataStatus.dsUpdated, "Clear Booking");
            DataGridChange();
        }
        private void ClearShippingClick()
        {
            if (CurrentData is null || Connector is null || !Connector.UserHasRights(ModuleId.miDispatches, ModuleRights.mrLeader, true)) return;
            if (Dialogs.ShowDialog(Base.Res.Message.ThisResetsTheShippingInfo, Windows.Forms.MessageBoxButtons.YesNo) != Windows.Forms.DialogResult.Yes) return;
            Connector.DoUpdate("dispatches",
                new[] { "shipper_no", "reference_no", "shipping_date" },
                new object[] { null, null, null },
                "no = " + Connector.VarToSql(CurrentData.Id), false);
            AddUpdate(DataStatus.dsUpdated, "Clear Shipping");
            DataGridChange();
        }
        private void ConfirmBookingClick()
        {
            if (CurrentData is null || Connector is null || !Connector.UserHasRights(ModuleId.miDispatches, ModuleRights.mrLeader, true)) return;
            _bookingDialog ??= new DispatchBookingDialog { Connector = Connector };
            if (!_bookingDialog.Execute()) return;
            // The booking values come from the dialog's indexer and are written as returned.
            // DataGridChange then shows the new values.
            Connector.DoUpdate("dispatches",
                new[] { "booking_no", "booking_date", "booking_operator" },
                new object[] { _bookingDialog[BookingInfoValue.bvReferenceNo], _bookingDialog[BookingInfoValue.bvDate], _bookingDialog[BookingInfoValue.bvBookingOperator] },
                "no = " + Connector.VarToSql(CurrentData.Id), false);
            DataGridChange();
        }
        private void ConfirmShippingClick()
        {
            if (CurrentData is null || Connector is null || !Connector.UserHasRights(ModuleId.miDispatches, ModuleRights.mrLeader, true)) return;
            _shippingDialog ??= new DispatchShippingDialog { Connector = Connector };
            if (!_shippingDialog.Execute()) return;
            // Shipping confirmation overwrites the same reference_no column that SaveRecord writes
            // from the header box.
            Connector.DoUpdate("dispatches",
                new[] { "shipper_no", "shipping_date", "reference_no" },
                new object[] { _shippingDialog[ShippingInfoValue.svShipperNo], _shippingDialog[ShippingInfoValue.svDate], _shippingDialog[ShippingInfoValue.svReferenceNo] },
                "no = " + Connector.VarToSql(CurrentData.Id), false);
            DataGridChange();
        }
        /// <summary>
        /// No delete is performed. The user is only shown an information message.
        /// </summary>
        public override void DeleteRecord(object sender) => Dialogs.DX_ShowInfo(Base.Res.Message.DeliveryNotesAreNotDeleted);
        /// <summary>
        /// Refreshing an item reloads the header, containers and details of the focused dispatch.
        /// </summary>
        public override void UpdateItem() => DataGridChange();
        public override string GetGroupData(int index) => "";
        protected override void ViewBoxChanged() { }
    }
}
