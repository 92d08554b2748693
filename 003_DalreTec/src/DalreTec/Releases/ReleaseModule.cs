/*
 * Lists release records from the database in a tree grid, either flat or grouped one level under
 * parent releases, and shows the focused release in an editor panel with its header, programs,
 * references and parts. Load and AddRows turn query rows into ReleaseData nodes through
 * BuildReleaseData. A focus change runs DataGridChange, which refills the four DataTables and
 * binds them to the editor and child grids. Every action reads the current release from the single
 * row of _sSet, writes through the Connector and then refreshes with DataGridChange,
 * ReloadChildren or ArticleSheetChange. CloseRecord empties the shared tables before each reload,
 * and SetConnector must run before Load so filters and category items exist.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Zentevik.Connector;
using Zentevik.Controls;
using DalreTec.Base;
using static DalreTec.Base.Res;
using DalreTec.Module;
using Microsoft.VisualBasic;
using Message = DalreTec.Base.Res.Message;

namespace DalreTec.Releases
{
    /// <summary>
    /// Grid-based module for release records that fills the hooks of GridView: Load, InsertRecord,
    /// ModifyRecord, SaveRecord, SetStatus and the image-id accessors. The detail state is the four
    /// DataTables declared below. _sSet holds at most one row, the focused release, and most
    /// members treat "_sSet has a row" as the precondition for acting on a record.
    /// </summary>
    public class ReleaseModule : GridView
    {
        /// <summary> Releases and metadata. Single Release. Multiple Releases. </summary>
        private DataTable _sSet;
        /// <summary> Release Parts. Single Specification. Multiple Specifications. </summary>
        private DataTable _spSet;
        /// <summary> Release programs. </summary>
        private DataTable _sprgSet;
        /// <summary> Release references. Single Reference. Multiple References. </summary>
        private DataTable _srSet;
        
        /// <summary>Editor-Source for the non-details controls.</summary>
        private readonly AcDataSource _editorSource = new AcDataSource();
        /// <summary>Editor-Source for the programs.</summary>
        private readonly AcDataSource _programSource = new AcDataSource();
        /// <summary>Editor-Source for the references.</summary>
        private readonly AcDataSource _referenceSource = new AcDataSource();
        /// <summary>Editor-Source for the parts.</summary>
        private readonly AcDataSource _partSource = new AcDataSource();
        
        /// <summary>Context menu of the data grid.</summary>
        private readonly AcContextMenu _dataMenu = new AcContextMenu();
        /// <summary>Context menu of the reference grid.</summary>
        private readonly AcContextMenu _referenceMenu = new AcContextMenu();
        /// <summary>Context menu of the parts grid.</summary>
        private readonly AcContextMenu _articleMenu = new AcContextMenu();

        /// <summary>
        /// The dialogs are created on first use with ??= and then kept for later calls, so each one
        /// gets the Connector that was current at that moment. _partHistory is shared between
        /// recording a receipt and transferring parts to master data.
        /// </summary>
        private PartHistoryDialog? _partHistory;
        private ReleaseCreateDialog? _createDialog;
        private SelectCompanyDialog? _companyFilter;
        private SelectProgramDialog? _programDialog;
        private ReleaseImportDialog? _partImport;
        private ReleasePartEditor? _partEditor;
        /// <summary>
        /// Set on the first SetConnector call with a live connection so the filter definitions are
        /// registered once, even if the connector is assigned again later.
        /// </summary>
        private bool _filtersAdded;
        
        /// <summary>
        /// The image lists are loaded by resource name in BuildControls. RelationImages becomes
        /// DataGrid.Images and supplies the icons picked in OnGetImageIndex. StateImages becomes
        /// DataGrid.StateImages and supplies the icons picked in OnGetStateIndex. ModuleImages
        /// feeds the edit button.
        /// </summary>
        internal ImageList ModuleImages;
        internal ImageList RelationImages;
        internal ImageList StateImages;
        /// <summary>
        /// The controls declared from here on are all created and placed in BuildControls. The
        /// editors whose AccessibleDescription is "EditorSource" are the ones ShowHeader fills
        /// through DbBinding.Fill.
        /// </summary>
        internal DCategoryPanel InfoSheet;
        internal RichFrame RichFrame_;
        internal DCategoryPanel ArticleSheet;
        internal AcDBGrid ArticleGrid;
        internal DCategoryPanel BaseSheet;
        internal AcLabel Label13;
        internal AcLabel Label1;
        internal AcLabel Label2;
        internal AcLabel Label3;
        internal AcLabel Label4;
        internal AcLabel Label5;
        internal AcLabel Label8;
        internal AcLabel Label7;
        internal AcLabel Label9;
        internal AcLabel Label6;
        /// <summary>
        /// TrackingIDBox, CompanyBox, ReferenceBox, DescriptionBox and TargetBox name their release
        /// columns through DataField. SaveRecord reads DescriptionBox, ReferenceBox and TargetBox
        /// back directly when it writes the header.
        /// </summary>
        internal AcDBEdit TrackingIDBox;
        internal AcDBEdit CompanyBox;
        internal AcDBEdit ReferenceBox;
        internal AcDBMemo DescriptionBox;
        internal AcDBDatePicker TargetBox;
        internal AcDBGrid ProgramGrid;
        internal AcButton RemoveProgramButton;
        internal AcButton InsertProgramButton;
        internal AcDBComboBox CategoryBox;
        internal AcDBGrid ReferenceGrid;
        internal AcButton RemoveReferenceButton;
        internal AcButton AddReferenceButton;
        internal AcDBComboBox SupplierReleaseStatusBox;
        internal AcDBComboBox CustomerReleaseStatusBox;
        internal ImageList ImageList;
        internal ImageList ImageLst;
        /// <summary>
        /// Toggling this box reruns Open, and Load reads its Checked state to choose between one
        /// flat query and the two-pass tree build.
        /// </summary>
        internal AcCheckBox TreeModeBox;

        /// <summary>
        /// BuildControls has to run first, because every later statement attaches columns, handlers
        /// or data sources to controls that it creates. WireGridView comes from the base class and
        /// is called before the module adds its own grid settings.
        /// </summary>
        public ReleaseModule()
        {
            BuildControls();
            WireGridView();

            // The checkbox option gives every node a checked state. AttachChildsClick,
            // DetachChildsItemClick and the menu-enable logic read that state to act on several
            // releases at once.
            this.DataGrid.Options = TreeGridOptions.toTreeLines | TreeGridOptions.toButtons | TreeGridOptions.toCheckBox
                                       | TreeGridOptions.toHeader
                                       | TreeGridOptions.toRowSelect;
            // These four columns line up with indices 0 to 3 in DataGridGetValue. Column 0 also
            // carries the relation icon and the lifecycle state icon, and column 3 carries the
            // company status icon.
            this.DataGrid.AddColumn("ID", 160, DX_DisplayFormat.dfText, AcControlOptions.coReadOnly);
            this.DataGrid.AddColumn(Term.Date, 90, DX_DisplayFormat.dfDate, AcControlOptions.coReadOnly);
            this.DataGrid.AddColumn(Term.Description2, 240, DX_DisplayFormat.dfText, AcControlOptions.coReadOnly);
            this.DataGrid.AddColumn(Term.Company, 240, DX_DisplayFormat.dfText, AcControlOptions.coReadOnly);
            this.DataGrid.OnGetValue += DataGridGetValue;
            // The relation icon is drawn only in column 0. For example, a supplier release gets
            // index 1, a customer release index 2, and any other relation index 0. Every other
            // column, or a node without ReleaseData, keeps -1, which means no icon.
            this.DataGrid.OnGetImageIndex = (TreeGrid sender, TreeGridNode node, int column, ref int imageIndex) =>
            {
                imageIndex = -1;
                if (column == 0)
                {
                    if (node.Data is ReleaseData cData)
                    {
                        int img = cData.Relation switch
                        {
                            CompanyRelation2.ctSupplier => 1,
                            CompanyRelation2.ctCustomer => 2,
                            _ => 0
                        };
                        imageIndex = img;
                    }        
                }
            };
            // State icons use two columns: column 0 shows the lifecycle status and column 3 shows
            // the supplier or customer release status that BuildReleaseData copied into
            // CompanyStatus.
            this.DataGrid.OnGetStateIndex = (TreeGrid sender, TreeGridNode node, int column, ref int imageIndex) =>
            {
                imageIndex = -1;

                if (node.Data is not ReleaseData cData) return;
                switch (column)
                {
                    case 0:
                    {
                        // For example, dsClosed maps to index 2 and dsCancelled to 4. Any status
                        // not listed here, such as dsUpdated, gives -1 and no icon. No lifecycle
                        // status maps to index 3.
                        var img = cData.State switch
                        {
                            DataStatus.dsCreated => 0,
                            DataStatus.dsOpened => 1,
                            DataStatus.dsClosed => 2,
                            DataStatus.dsCancelled => 4,
                            _ => -1
                        };
                        imageIndex = img;
                        break;
                    }   
                    case 3:
                    {
                        // Unlike the lifecycle switch, an unknown company status falls back to
                        // index 0, the same icon as rsOpen, so column 3 always shows an icon for
                        // ReleaseData nodes.
                        var img = cData.CompanyStatus switch
                        {
                            ReleaseStatus.rsOpen => 0,
                            ReleaseStatus.rsInterim => 1,
                            ReleaseStatus.rsAccepted => 2,
                            ReleaseStatus.rsRejected => 3,
                            ReleaseStatus.rsNotRequired => 4,
                            _ => 0
                        };
                        imageIndex = img;
                        break;
                    }
                }
            };
            // Each focus or selection change on the tree runs DataGridChange, which drops the
            // previous detail tables and loads the newly focused release.
            this.DataGrid.OnChange += (_, _) =>
            {
                DataGridChange();
            };
            
            // The data sources are attached to the grids once here. DataGridChange, ReloadChildren
            // and ArticleSheetChange later only swap the Table behind each source.
            ArticleGrid.DataSource = _partSource;
            ProgramGrid.DataSource = _programSource;
            DbBinding.SingleColumn(ProgramGrid, "program_no", 132);
            ReferenceGrid.DataSource = _referenceSource;

            // The part columns map straight onto release_parts fields. The last three hold the
            // receipt data that PartHistoryDialog records. DeleteArticleClick and
            // ModifyArticleItemClick refuse any row whose start_date is already filled.
            ArticleGrid.AddColumn(Message.InternalPartNo, "part_no", 120, "");
            ArticleGrid.AddColumn(Term.Rev, "revision", 60, "");
            ArticleGrid.AddColumn(Term.Name, "name", 360, "");
            ArticleGrid.AddColumn(Message.ExternalPartNo, "ext_part_no", 120, "");
            ArticleGrid.AddColumn(Term.Rev, "ext_part_rev", 60, "");
            ArticleGrid.AddColumn(Term.Replaces, "old_part_no", 160, "");
            ArticleGrid.AddColumn(Term.ReceiptOn, "start_date", 90, "", HorizontalAlignment.Right);
            ArticleGrid.AddColumn(Term.Sequence, "start_ref", 60, "", HorizontalAlignment.Right);
            ArticleGrid.AddColumn(Term.VIN, "start_vin", 60, "", HorizontalAlignment.Right);
            
            ReferenceGrid.AddColumn(Term.Type2, "type", 120);
            ReferenceGrid.AddColumn(Term.Reference, "no", 160);
            
            // The program and reference buttons check Editing themselves, so clicks outside edit
            // mode do nothing.
            InsertProgramButton.Click += (_, _) => { InsertProgramButtonClick();  };
            RemoveProgramButton.Click += (_, _) => { RemoveProgramButtonClick(); };
            AddReferenceButton.Click += (_, _) => { AddReferenceClick(); };
            RemoveReferenceButton.Click += (_, _) => { RemoveReferenceButtonClick(); };
            TreeModeBox.CheckedChanged += (_, _) => { Open(); };
            
            // The Comment entry passes dsUpdated. SetStatus treats that value as a history comment
            // only and never writes it to the status column.
            _dataMenu.Items.Add(Term.Create, null, (_, _) => { InsertRecord(); });
            _dataMenu.Items.Add(Command.Edit2, null, (_, _) => { ModifyRecord(); });
            _dataMenu.Items.Add(Command.Duplicate, null, (_, _) => { DuplicateReleaseClick(); });
            _dataMenu.Items.Add(new AcMenuSeparator());
            _dataMenu.Items.Add(Term.Activate, null, (_, _) => {SetStatus(DataStatus.dsOpened); });
            _dataMenu.Items.Add(Command.Close, null, (_, _) => { SetStatus(DataStatus.dsClosed); });
            _dataMenu.Items.Add(Command.Cancel, null, (_, _) => { SetStatus(DataStatus.dsCancelled); });
            _dataMenu.Items.Add(Command.Comment, null, (_, _) => { SetStatus(DataStatus.dsUpdated); });
            _dataMenu.Items.Add(new AcMenuSeparator());
            _dataMenu.Items.Add(Command.ImportItems, null, (_, _) => { ImportPartsClick(); });
            _dataMenu.Items.Add(Term.CreateItemInMasterData, null, (_, _) => { CreatePartsClick(); });
            _dataMenu.Items.Add(Term.UpdateItemMasterData, null, (_, _) => { UpdatePartsItemClick(); });
            _dataMenu.Items.Add(Command.ChangeSupplier, null, (_, _) => { ChangeCompanyClick(); });
            _dataMenu.Items.Add(new AcMenuSeparator());
            // The branch entries change parent_id for checked nodes. Their enabled state is set in
            // DataMenuPopup from the focused node's level and from whether any node is checked.
            _dataMenu.Items.Add(Term.AddToBranch, null, (_, _) => { AttachChildsClick(); });
            _dataMenu.Items.Add(Term.DetachFromBranch, null, (_, _) => { DetachChildsItemClick(); });
            _dataMenu.Items.Add(Term.ClearSelection, null, (_, _) => { ClearChecked(); });
            _dataMenu.Items.Add(Term.CopyTable, null, (_, _) => { DataGrid.CopyToClipboard(false); });
            // The enabled state of the entries is worked out again each time the menu opens, from
            // the focused node and the loaded record.
            _dataMenu.Opening += (_, _) => { DataMenuPopup(); };
            
            DataGrid.ContextMenuStrip = _dataMenu;
            // Pressing Enter on the grid starts editing through the base EditButtonClick.
            // e.Handled stops the key from being processed further.
            DataGrid.KeyUp += (_, e) =>
            {
                if (e.KeyCode != Keys.Enter) return;
                EditButtonClick();
                e.Handled = true;
            };
                  
            // Every part action works on the ArticleGrid current row, which is used as an index
            // into _spSet.
            _articleMenu.Items.Add(Command.Edit3, null, (_, _) => { ModifyArticleItemClick(); });
            _articleMenu.Items.Add(Term.RemoveItem, null, (_, _) => { DeleteArticleClick(); });
            _articleMenu.Items.Add(Command.RecordReceipt, null, (_, _) => { IntroduceArticleClick(); });
            _articleMenu.Items.Add(Term.OpenPLM, null, (_, _) => { OpenPlmClick(); });
            
            ArticleGrid.ContextMenuStrip = _articleMenu;
            
            // Both reference actions open a browser address built from the "no" column of the
            // selected reference row.
            _referenceMenu.Items.Add(Term.OpenPE, null, (_, _) => { OpenPEItemClick(); });
            _referenceMenu.Items.Add(Term.OpenPM, null, (_, _) => { OpenPMItemClick(); });
            ReferenceGrid.ContextMenuStrip = _referenceMenu;
        }

        /// <summary>
        /// Returns the id of the loaded release as a uint, or null when no record is loaded. It
        /// reads _sSet, so it reflects the last DataGridChange and not necessarily the node that
        /// has just been focused.
        /// </summary>
        public override object? RecordId
        {
            get
            {
                return _sSet is { Rows.Count: > 0 } ?
                    Convert.ToUInt32(_sSet.Rows[0]["id"])
                    : null;
            }
        }

        /// <summary>
        /// Gives the loaded record's id as text to the base image handling, or an empty string when
        /// no record is loaded.
        /// </summary>
        protected override string GetImageParentId()
        {
            return RecordId?.ToString() ?? "";
        }

        /// <summary>
        /// A missing record and a NULL media_id both give 0.
        /// </summary>
        protected override uint GetImageId()
        {
            return _sSet is { Rows.Count: > 0 } && _sSet.Rows[0]["media_id"] is not DBNull
                ? Convert.ToUInt32(_sSet.Rows[0]["media_id"])
                : 0;
        }

        /// <summary>
        /// Writes the new media id to the database first, then copies it into the cached _sSet row
        /// and the focused node's ReleaseData, so the grid and a later GetImageId agree without a
        /// reload. Returns false when there is no connection or no loaded record.
        /// </summary>
        public override bool SetImageId(uint imageId)
        {
            if (Connector == null || _sSet is not { Rows.Count: > 0 }) return false;
            Connector.DoUpdate("releases", ["media_id"], [imageId], "id = " + Connector.VarToSql(_sSet.Rows[0]["id"]), false);
            _sSet.Rows[0]["media_id"] = imageId;
            if (CurrentData != null) CurrentData.ImageId = imageId;
            return true;
        }

        /// <summary>
        /// Null when nothing is focused or when the focused node carries something other than
        /// ReleaseData. Most handlers return early in that case.
        /// </summary>
        public ReleaseData? CurrentData => DataGrid.FocusedNode?.GetData() as ReleaseData;

        /// <summary>
        /// Entries are matched by their displayed text against fixed literals, so only entries
        /// whose Text equals one of these strings change state, and all others stay enabled. The
        /// supplier flag needs a focused node and a loaded record with category_id below 2. For
        /// example, category_id 1 enables the master-data entries, while 2 disables them.
        /// </summary>
        private void DataMenuPopup()
        {
            var focused = DataGrid.FocusedNode != null;
            var supplier = focused && _sSet is { Rows.Count: > 0 } && Convert.ToInt32(_sSet.Rows[0]["category_id"]) < 2;
            foreach (ToolStripItem entry in _dataMenu.Items)
            {
                switch (entry.Text)
                {
                    case "Bearbeiten" or "Aktivieren" or "Duplizieren..." or "Lieferant ändern..." or "Schließen" or "Abbrechen" or "Kommentar...":
                        entry.Enabled = focused;
                        break;

                    // Inside this switch, continue and break both move on to the next menu entry,
                    // so the two behave the same here.
                    case "Artikel im Stamm anlegen" or "Artikel-Stamm aktualisieren":
                        entry.Enabled = supplier;
                        continue;

                    // Attaching needs a focused top-level node, because that node becomes the
                    // parent of the checked releases.
                    case "Zum Zweig hinzufügen":
                        entry.Enabled = CurrentData != null && DataGrid.GetNodeLevel(DataGrid.FocusedNode) == 0;
                        continue;

                    // GetNextChecked(null) returns the first checked node, so detaching is enabled
                    // as soon as any node is checked.
                    case "Vom Zweig lösen":
                        entry.Enabled = DataGrid.GetNextChecked(null) != null;
                        break;
                }
            }
        }

        /// <summary>
        /// Tells the host framework about the module's id, name, table, features and views.
        /// Information kinds that are not listed return null.
        /// </summary>
        public override object GetInfo(ModuleInfo info, int index)
        {
            // The SQL for each view is a WHERE fragment. View 1 keeps statuses numerically at or
            // below dsOpened, and views 2 and 3 add a relation test for supplier or customer. View
            // 0, and any index outside 1 to 3, gives an empty string. For example, index 2 gives
            // "(releases.status <= x) AND (releases.relation = y)", where x and y are the VarToSql
            // forms of the two enum values.
            return info switch
            {
                ModuleInfo.miModuleID => 8,
                ModuleInfo.miModuleName => "Conformity",
                ModuleInfo.miModuleCaption => Term.Releases,
                ModuleInfo.miTableName => "releases",
                ModuleInfo.miSupportsFilter => true,
                ModuleInfo.miSupportsObject => true,
                ModuleInfo.miSupportsImage => true,
                ModuleInfo.miSupportsHistory => true,
                ModuleInfo.miViewCount => 4,
                ModuleInfo.miViewDefaultIndex => 1,
                ModuleInfo.miViewName => index switch
                {
                    0 => Term.All,
                    1 => Term.Open3,
                    2 => Term.OpenSupplier,
                    3 => Term.OpenCustomer,
                    _ => ""
                },
                ModuleInfo.miViewSql => index switch
                {
                    1 => $"releases.status <= {Connector.VarToSql((int)DataStatus.dsOpened)}",
                    2 => $"(releases.status <= {Connector.VarToSql((int)DataStatus.dsOpened)}) AND (releases.relation = {Connector.VarToSql((int)CompanyRelation2.ctSupplier)})",
                    3 => $"(releases.status <= {Connector.VarToSql((int)DataStatus.dsOpened)}) AND (releases.relation = {Connector.VarToSql((int)CompanyRelation2.ctCustomer)})",
                    _ => ""
                },
                _ => null
            };
        }

        /// <summary>
        /// The base connector is set and the editor source is registered as the writer for the
        /// releases table, keyed on id, before the null check, so this also runs when the
        /// connection is removed. With a live connection, the filters are added once and the
        /// category list is rebuilt each time.
        /// </summary>
        protected override void SetConnector(Zentevik.Connector.Connector? connector)
        {
            base.SetConnector(connector);
            UseWriter(_editorSource, "releases", ["id"]);
            
            if (connector == null) return;
            
            if (!_filtersAdded)
            {
                _filtersAdded = true;
                // Each filter is a WHERE condition with a :p1 parameter plus an optional lookup.
                // The lookup is either a query returning KeyField and ListField, or a fixed
                // name=value list as used by the category filter. The program and item filters use
                // correlated COUNT subqueries, so a release matches when at least one child row
                // matches.
                AddFilter(Term.TrackingNo, $"id = :p1", "");
                AddFilter(Term.SearchTerm, $"(description LIKE :p1) OR (reference_no LIKE :p1) OR (releases.comment LIKE :p1)", "");
                AddFilter(Term.Program, $"(SELECT COUNT(*) FROM release_programs WHERE (release_programs.release_id = releases.id) AND (release_programs.program_no LIKE :p1)) > 0", "SELECT programs.no AS KeyField, programs.no AS ListField FROM programs WHERE (programs.group_no = 1) AND (programs.status = 1) ORDER BY programs.no;");
                AddFilter(Term.Supplier, "supplier_no = :p1", "SELECT companies.no AS KeyField, companies.name AS ListField FROM companies INNER JOIN releases ON companies.no = releases.supplier_no GROUP BY no, name ORDER BY companies.name;");
                AddFilter(Term.ItemNo, "(SELECT COUNT(*) FROM release_parts WHERE (release_parts.release_id = releases.id) AND ((release_parts.part_no LIKE :p1) OR (release_parts.ext_part_no LIKE :p1))) > 0", "");
                AddFilter(Term.Category, "category_id = :p1", $"Bemusterung=0{Environment.NewLine}Requalifizierung=1", null, DX_DisplayFormat.dfText);
            }
            
            // Items are cleared first, so reconnecting does not add duplicates. Each item is
            // written as "name=no", the format the combo's ikNameValue mode expects. For example,
            // a generics row named "A" with no 0 becomes "A=0".
            CategoryBox.Items.Clear();
            
            var genSet = Connector.OpenQuery("SELECT name, no FROM generics WHERE (table_name = " + Connector.VarToSql("releases") + ") AND (field_name = " + Connector.VarToSql("category_id") + ") ORDER BY no;");
            foreach (DataRow entry in genSet.Rows)
            {
                CategoryBox.Items.Add(Convert.ToString(entry[0]) + "=" + Convert.ToString(entry[1]));
            }   
        }

        /// <summary>
        /// Supplies the cell text for the four grid columns from the node's ReleaseData. A node
        /// without ReleaseData leaves the value unchanged, and a column above 3 gets an empty
        /// string.
        /// </summary>
        private static void DataGridGetValue(TreeGrid sender, int column, object? nodeData, ref object? value)
        {
            if (nodeData is not ReleaseData data) return;
            value = column switch
            {
                0 => data.Id,
                1 => data.TargetDate,
                2 => data.Title,
                3 => data.CompanyName,
                _ => ""
            };
        }

        /// <summary>
        /// Drops every detail table and detaches them from their sources, so the header editors and
        /// the program, reference and part grids show nothing until the next DataGridChange. It is
        /// called at the start of Load and of DataGridChange.
        /// </summary>
        public override void CloseRecord()
        {
            _sSet = null;
            _spSet = null;
            _sprgSet = null;
            _srSet = null;

            _editorSource.Table = null;
            _partSource.Table = null;
            _programSource.Table = null;
            _referenceSource.Table = null;
        }

        /// <summary>
        /// Rebuilds the whole grid for the given WHERE fragment. An empty filter adds no WHERE
        /// clause. The query joins companies twice under two aliases, so each row carries both the
        /// supplier name and the customer name, and BuildReleaseData picks one of them by relation.
        /// </summary>
        public override void Load(string filter)
        {
            CloseRecord();
            DataGrid.Clear();

            if (Connector == null) return;
            var where = filter != "" ? " WHERE (" + filter + ")" : "";
            var query = "SELECT releases.id, releases.parent_id, releases.status, releases.relation, releases.media_id, releases.date, releases.description, releases.supplier_release_status, releases.customer_release_status, releases.supplier_no, releases.customer_no, C_SUP.name AS supplier_name, C_CUST.name AS customer_name " +
                        "FROM releases " +
                        "LEFT JOIN companies C_SUP ON C_SUP.no = releases.supplier_no " +
                        "LEFT JOIN companies C_CUST ON C_CUST.no = releases.customer_no";

            // In flat mode every matching release, parent or child, is added at the top level in
            // id order.
            if (!TreeModeBox.Checked)
            {
                AddRows(Connector.OpenQuery(query + where + " ORDER BY releases.id;"), null, null);
                return;
            }
            
            // Maps root release ids to their nodes, so the second pass can hang each child under
            // its parent.
            var roots = new Dictionary<uint, TreeGridNode>();
            
            // read all root nodes first
            var rootTable = Connector.OpenQuery(query + ((where == "") ? " WHERE " : where + " AND ") + "(releases.parent_id = 0) ORDER BY releases.id;");
            AddRows(rootTable, roots, null);
                
            // now, read all child nodes
            var childTable = Connector.OpenQuery(query + ((where == "") ? " WHERE " : where + " AND ") + "(releases.parent_id > 0) ORDER BY releases.id;");
            AddRows(childTable, null, roots);
        }

        /// <summary>
        /// Adds one node per row. When roots is given, each new node is recorded under its release
        /// id. When parents is given, each row's ParentId is looked up there, and a miss leaves
        /// parentNode null so the node goes to the top level.
        /// </summary>
        private void AddRows(DataTable table, Dictionary<uint, TreeGridNode>? roots, Dictionary<uint, TreeGridNode>? parents)
        {
            foreach (DataRow entry in table.Rows)
            {
                var cRelation = (CompanyRelation2)Convert.ToInt32(entry["relation"]);
                var data = BuildReleaseData(entry, cRelation);

                TreeGridNode? parentNode = null;
                if (parents != null)
                {
                    parents.TryGetValue(data.ParentId, out parentNode);
                }

                var node = DataGrid.AddChild(parentNode, data);
                roots?.Add(data.Id, node);
            }
        }

        /// <summary>
        /// Turns one list row into node data. A NULL parent_id or media_id becomes 0, and a NULL
        /// date becomes DateTime.MinValue.
        /// </summary>
        private static ReleaseData BuildReleaseData(DataRow entry, CompanyRelation2 cRelation)
        {
            ReleaseData data = new ReleaseData
            {
                Id = Convert.ToUInt32(entry["id"]),
                ParentId = entry["parent_id"] is not DBNull ? Convert.ToUInt32(entry["parent_id"]) : 0,
                State = (DataStatus)Convert.ToInt32(entry["status"]),
                Relation = cRelation,
                ImageId = entry["media_id"] is not DBNull ? Convert.ToUInt32(entry["media_id"]) : 0,
                TargetDate = entry["date"] is not DBNull ? Convert.ToDateTime(entry["date"]) : DateTime.MinValue,
                Title = Convert.ToString(entry["description"]) ?? ""
            };

            // Company number, name and release status come from the supplier columns or the
            // customer columns, depending on the relation. Any other relation leaves these three
            // fields as ReleaseData sets them by default. A NULL status becomes value 0.
            switch (cRelation)
            {
                case CompanyRelation2.ctSupplier:
                    data.CompanyNo = Convert.ToString(entry["supplier_no"]) ?? "";
                    data.CompanyName = Convert.ToString(entry["supplier_name"]) ?? "";
                    data.CompanyStatus = (ReleaseStatus)(entry["supplier_release_status"] is not DBNull ? Convert.ToInt32(entry["supplier_release_status"]) : 0);
                    break;
                case CompanyRelation2.ctCustomer:
                    data.CompanyNo = Convert.ToString(entry["customer_no"]) ?? "";
                    data.CompanyName = Convert.ToString(entry["customer_name"]) ?? "";
                    data.CompanyStatus = (ReleaseStatus)(entry["customer_release_status"] is not DBNull ? Convert.ToInt32(entry["customer_release_status"]) : 0);
                    break;
            }

            return data;
        }

        /// <summary>
        /// Loads the focused release in full. The record itself is fetched first, with subselects
        /// for both company names and the category name from generics, because ShowHeader needs
        /// these columns. Programs and references follow, and the parts come last through
        /// ArticleSheetChange. When nothing is focused or there is no connection, only the cleared
        /// state remains.
        /// </summary>
        private void DataGridChange()
        {
            CloseRecord();
            if (CurrentData == null || Connector == null) return;

            _sSet = Connector.OpenQuery("SELECT releases.*, " +
                                        // ReSharper disable once StringLiteralTypo
                                        "supplier_release_status, " +
                                        "(SELECT companies.name FROM companies WHERE (companies.no = releases.supplier_no)) AS supplier_name, " +
                                        // ReSharper disable once StringLiteralTypo
                                        "customer_release_status, " +
                                        "(SELECT companies.name FROM companies WHERE (companies.no = releases.customer_no)) AS customer_name, " +
                                        "(SELECT name " +
                                        "FROM generics " +
                                        "WHERE (generics.table_name = " + Connector.VarToSql("releases") + ") " +
                                        "AND (generics.field_name = " + Connector.VarToSql("category_id") + ") " +
                                        "AND (generics.no = releases.category_id)) AS category_name " +
                                        "FROM releases " +
                                        "WHERE (id = " + Connector.VarToSql(CurrentData.Id) + ");");
            
            // Binding the editor source before ShowHeader keeps the UseWriter registration from
            // SetConnector tied to the row now shown.
            _editorSource.Table = _sSet;
            ShowHeader();
            
            // The id is formatted once and reused in both child queries. ReloadChildren runs the
            // same two queries on their own.
            var varReleaseId = Connector.VarToSql(CurrentData.Id);
            
            _sprgSet = Connector.OpenQuery("SELECT release_programs.* " +
                                           "FROM release_programs " +
                                           "WHERE (release_programs.release_id = " + varReleaseId + ") " +
                                           "ORDER BY release_programs.program_no;");
            _programSource.Table = _sprgSet;
            
            _srSet = Connector.OpenQuery("SELECT release_references.* " +
                                         "FROM release_references " +
                                         "WHERE (release_references.release_id = " + varReleaseId + ") " +
                                         "ORDER BY release_references.type;");
            _referenceSource.Table = _srSet;
            
            ArticleSheetChange();
        }

        /// <summary>
        /// Fills the bound editors through DbBinding.Fill with the "EditorSource" tag, then sets
        /// the main boxes explicitly from the same row. CompanyBox always shows supplier_name, even
        /// for customer releases. A NULL date is shown as today's date, and SaveRecord would then
        /// store that date.
        /// </summary>
        private void ShowHeader()
        {
            if (_sSet == null || _sSet.Rows.Count == 0) return;
            var row = _sSet.Rows[0];

            DbBinding.Fill(this, row, "EditorSource");
            TrackingIDBox.Text = Convert.ToString(row["id"]) ?? "";
            CompanyBox.Text = Convert.ToString(row["supplier_name"]) ?? "";
            ReferenceBox.Text = Convert.ToString(row["reference_no"]) ?? "";
            DescriptionBox.Text = Convert.ToString(row["description"]) ?? "";
            TargetBox.Date = row["date"] is not DBNull ? Convert.ToDateTime(row["date"]) : DateTime.Today;
            CategoryBox.Text = Convert.ToString(row["category_name"]) ?? "";
            RichFrame_.RichBox.Content = Convert.ToString(row["comment"]) ?? "";
        }

        /// <summary>
        /// Reloads only the parts of the focused release. Part edits, deletions, imports and
        /// receipts call it so the header and the other child grids are not reloaded.
        /// </summary>
        private void ArticleSheetChange()
        {
            if (CurrentData == null || Connector == null) return;

            _spSet = Connector.OpenQuery("SELECT * " +
                                         "FROM release_parts " +
                                         "WHERE (release_id = " + Connector.VarToSql(CurrentData.Id) + ") " +
                                         "ORDER BY part_no;");
            _partSource.Table = _spSet;
            _partSource.Refresh();
        }

        /// <summary>
        /// Changes the lifecycle status of the loaded release after rights, current-state and
        /// confirmation checks, each of which can return false. prev is the numeric status stored
        /// in the row, so the checks below rely on the numeric order of DataStatus.
        /// </summary>
        public override bool SetStatus(DataStatus status)
        {
            if (Connector == null || _sSet == null || _sSet.Rows.Count == 0) return false;
            var prev = Convert.ToInt32(_sSet.Rows[0]["status"]);

            switch (status)
            {
                // Activating needs leader rights, a status that is not already dsOpened, and an
                // explicit Yes. Cancel or No in the three-button dialog both abort.
                case DataStatus.dsOpened:
                    if (!Connector.UserHasRights(ModuleId.miReleases, ModuleRights.mrLeader, true)) return false;
                    if (prev == (int)DataStatus.dsOpened) return false;
                    if (Dialogs.ShowDialog(Term.ActivateRecord, MessageBoxButtons.YesNoCancel) != DialogResult.Yes) return false;
                    break;

                // Closing is refused once the status is dsClosed or higher. It also needs every
                // part received, or a confirmed exception, and at least one program. Both checks
                // run before the confirmation prompt, so the user sees their messages first.
                case DataStatus.dsClosed:
                    if (!Connector.UserHasRights(ModuleId.miReleases, ModuleRights.mrLeader, true)) return false;
                    if (prev >= (int)DataStatus.dsClosed) return false;
                    if (!AllPartsStarted(true) || !ProgramSpecified(true)) return false;
                    if (Dialogs.DX_ShowExclamation(Term.CloseRecord) != DialogResult.Yes) return false;
                    break;

                // Cancelling has the same rights and state limits as closing, but does not check
                // parts or programs.
                case DataStatus.dsCancelled:
                    if (!Connector.UserHasRights(ModuleId.miReleases, ModuleRights.mrLeader, true)) return false;
                    if (prev >= (int)DataStatus.dsClosed) return false;
                    if (Dialogs.ShowDialog(Term.CancelRecord2, MessageBoxButtons.YesNoCancel) != DialogResult.Yes) return false;
                    break;

                // A comment needs only user rights. It adds a history entry with the typed text
                // and reloads the record, without touching the status column. An empty input,
                // which includes dismissing the box, does nothing.
                case DataStatus.dsUpdated:
                    if (!Connector.UserHasRights(ModuleId.miReleases, ModuleRights.mrUser, true)) return false;
                    string newComment = Interaction.InputBox("Bitte geben Sie einen Kommentar ein.", "DalreTec");
                    if (newComment == "") return false;
                    AddUpdate(status, newComment);
                    DataGridChange();
                    return true;
            }
            
            // Any status that is not handled above, such as dsCreated, reaches this write without
            // checks.
            var recordId = Convert.ToString(_sSet.Rows[0]["id"]);
            Connector.DoUpdate("releases", ["status"], [(int)status], "id = " + Connector.VarToSql(recordId), false);
            
            // The history entry is written before the reload, and the node's state is updated
            // afterwards, so both the grid icon and the header show the new status.
            AddUpdate(status, "");
            DataGridChange();
            
            if (CurrentData != null) CurrentData.State = status;
            DataGrid.InvalidateNode(DataGrid.FocusedNode);
            
            return true;
        }

        /// <summary>
        /// Only category 0 requires receipts, and every other category passes at once. For category
        /// 0, the count is of parts with no start_date. With 0 the check passes. With, say, 3 it
        /// passes only when showError is true and the user answers Yes to the warning. A missing
        /// record returns false.
        /// </summary>
        private bool AllPartsStarted(bool showError)
        {
            if (_sSet == null || _sSet.Rows.Count == 0) return false;
            
            if (Convert.ToInt32(_sSet.Rows[0]["category_id"]) != 0) return true;

            long count = Convert.ToInt64(Connector!.GetCount("*", "release_parts", "(release_id = " + Connector.VarToSql(_sSet.Rows[0]["id"]) + ") AND (start_date IS NULL)") ?? 0);
            return count == 0 || (showError && Dialogs.DX_ShowExclamation(Message.TheReceiptStatusOfAt) == DialogResult.Yes);
        }

        /// <summary>
        /// Passes when at least one program is linked to the release. Otherwise it shows an error
        /// when asked to and returns false.
        /// </summary>
        private bool ProgramSpecified(bool showError)
        {
            if (_sSet == null || _sSet.Rows.Count == 0) return false;

            var count = Convert.ToInt64(Connector!.GetCount("*", "release_programs", "(release_id = " + Connector.VarToSql(_sSet.Rows[0]["id"]) + ")") ?? 0);
            if (count > 0) return true;
            
            if (showError) Dialogs.DX_ShowError(Message.YouCannotCloseTheRecord);
            return false;
        }

        /// <summary>
        /// Creates a release from the create dialog with leader rights. The dialog is reused, so
        /// its previous values are what Execute starts with.
        /// </summary>
        protected override void InsertRecord()
        {
            if (Connector == null || !Connector.UserHasRights(ModuleId.miReleases, ModuleRights.mrLeader, true)) return;
            _createDialog ??= new ReleaseCreateDialog { Connector = Connector };
            
            if (!_createDialog.Execute()) return;

            Connector.DoInsert("releases",
                ["date", "category_id", "relation", "supplier_no", "customer_no", "description"],
                [_createDialog.DateValue, _createDialog.CategoryValue, _createDialog.RelationValue, _createDialog.SupplierNoValue, _createDialog.CustomerNoValue, _createDialog.DescriptionValue]);
            
            // The new id is read straight after the insert. The node is built from the dialog
            // values instead of a reload, starts as dsCreated and is added at the top level.
            var cId = (uint)Connector.GetLastAutoIncValue();
            var node = DataGrid.AddChild(null, new ReleaseData
            {
                Id = cId,
                Relation = (CompanyRelation2)_createDialog.RelationValue,
                TargetDate = _createDialog.DateValue,
                Title = _createDialog.DescriptionValue,
                CompanyNo = _createDialog.CompanyNoValue,
                CompanyName = _createDialog.NameValue,
                State = DataStatus.dsCreated
            });
            // Focusing the new node makes it CurrentData. The history entry follows, and edit mode
            // then lets the user complete the header, which SaveRecord promotes to dsOpened.
            DataGrid.FocusedNode = node;
            AddUpdate(DataStatus.dsCreated, "");
            Editing = true;
        }

        /// <summary>
        /// Only releases whose numeric status is at or below dsOpened can be edited. The status
        /// check shows its error before the rights check runs.
        /// </summary>
        protected override bool ModifyRecord()
        {
            if (_sSet is not { Rows.Count: > 0 }) return false;

            if (Convert.ToInt32(_sSet.Rows[0]["status"]) > (int)DataStatus.dsOpened)
            {
                Dialogs.DX_ShowError(Message.OnlyActiveRecordsCanBe);
                return false;
            }
            if (Connector == null || !Connector.UserHasRights(ModuleId.miReleases, ModuleRights.mrLeader, true)) return false;

            Editing = true;
            return true;
        }

        /// <summary>
        /// Writes description, date, reference number, comment and status from the editors. A
        /// freshly created release moves from dsCreated to dsOpened on its first save.
        /// </summary>
        protected override bool SaveRecord()
        {
            if (Connector == null || _sSet == null || _sSet.Rows.Count == 0) return false;
            var varId = Connector.VarToSql(_sSet.Rows[0]["id"]);

            var status = (DataStatus)Convert.ToInt32(_sSet.Rows[0]["status"]);
            if (status == DataStatus.dsCreated) status = DataStatus.dsOpened;
            // The picker's NullDate is stored as a database NULL. The node then gets
            // DateTime.MinValue, which is also what BuildReleaseData uses for a NULL date.
            DateTime? targetDate = TargetBox.Date == AcConst.NullDate ? null : TargetBox.Date;
            Connector.DoUpdate("releases",
                ["description", "date", "reference_no", "comment", "status"],
                [DescriptionBox.Text, targetDate, ReferenceBox.Text, RichFrame_.RichBox.Content, (int)status],
                "id = " + varId, false);

            // The focused node is updated in place and redrawn, so the list matches the saved
            // values without reloading.
            if (CurrentData != null)
            {
                CurrentData.Title = DescriptionBox.Text;
                CurrentData.TargetDate = targetDate ?? DateTime.MinValue;
                CurrentData.State = status;
                DataGrid.InvalidateNode(DataGrid.FocusedNode);
            }
            
            Editing = false;
            return true;
        }

        /// <summary>
        /// Copies title, date and supplier data from the cached record into the focused node and
        /// redraws it. The company fields always come from the supplier columns, whatever the
        /// relation. Nothing is read from the database here, so callers reload _sSet first, as
        /// ChangeCompanyClick does.
        /// </summary>
        public void SetValue()
        {
            if (CurrentData == null || _sSet is not { Rows.Count: > 0 }) return;
            var row = _sSet.Rows[0];

            CurrentData.Title = Convert.ToString(row["description"]) ?? "";
            CurrentData.TargetDate = row["date"] is not DBNull ? Convert.ToDateTime(row["date"]) : DateTime.MinValue;
            CurrentData.CompanyNo = Convert.ToString(row["supplier_no"]) ?? "";
            CurrentData.CompanyName = Convert.ToString(row["supplier_name"]) ?? "";
            
            DataGrid.InvalidateNode(DataGrid.FocusedNode);
        }

        /// <summary>
        /// The list is disabled while editing, so the focus cannot move and make DataGridChange
        /// replace the record being edited.
        /// </summary>
        protected override void SetEditing(bool value)
        {
            base.SetEditing(value);
            DataGrid.Enabled = !value;
        }

        /// <summary>
        /// Releases are never deleted here. The user only gets an information message.
        /// </summary>
        public override void DeleteRecord(object? sender)
        {
            Dialogs.DX_ShowInfo(Message.SamplingsAreNotDeletedPlease);
        }

        /// <summary>
        /// Refreshing an item only re-syncs the focused node from the cached record.
        /// </summary>
        public override void UpdateItem()
        {
            SetValue();
        }
        
        /// <summary>
        /// The module supplies no group data for any index.
        /// </summary>
        public override string GetGroupData(int index)
        {
            return "";
        }

        /// <summary>
        /// Changing the view needs no extra handling in this module.
        /// </summary>
        protected override void ViewBoxChanged() { }

        /// <summary>
        /// Adds every program chosen in the dialog to the loaded release, one insert each. A failed
        /// insert, for example a program already linked, shows the duplicate message for that entry
        /// and the loop goes on with the rest. The grids reload once at the end. This needs edit
        /// mode.
        /// </summary>
        private void InsertProgramButtonClick()
        {
            if (!Editing || Connector == null || _sSet is not { Rows.Count: > 0 }) return;
            _programDialog ??= new SelectProgramDialog { Connector = Connector };
            
            if (!_programDialog.Execute()) return;

            for (var i = 0; i < _programDialog.SelectedCount; i++)
            {
                try
                {
                    Connector.DoInsert("release_programs", ["release_id", "program_no"], [_sSet.Rows[0]["id"], _programDialog.SelectedValue(i)]);
                }
                catch (Exception)
                {
                    Dialogs.ShowDialog(Term.DuplicateEntry, MessageBoxButtons.OK);
                }
            }

            ReloadChildren();
        }

        /// <summary>
        /// Rebuilds the program and reference tables of the focused release. It leaves the header
        /// and the parts alone, so pending header edits in the editors stay in place.
        /// </summary>
        private void ReloadChildren()
        {
            if (CurrentData == null || Connector == null) return;
            var varReleaseId = Connector.VarToSql(CurrentData.Id);
            
            _sprgSet = Connector.OpenQuery("SELECT release_programs.* " +
                                           "FROM release_programs " +
                                           "WHERE (release_programs.release_id = " + varReleaseId + ") " +
                                           "ORDER BY release_programs.program_no;");
            _programSource.Table = _sprgSet;
            
            _srSet = Connector.OpenQuery("SELECT release_references.* " +
                                         "FROM release_references " +
                                         "WHERE (release_references.release_id = " + varReleaseId + ") " +
                                         "ORDER BY release_references.type;");
            _referenceSource.Table = _srSet;
        }

        /// <summary>
        /// Deletes the selected program link by release id and program number. The grid row index
        /// is used directly as the DataTable row index, so the grid must show rows in table order,
        /// which the query's ORDER BY supplies.
        /// </summary>
        private void RemoveProgramButtonClick()
        {
            if (!Editing || _sprgSet == null || ProgramGrid.CurrentRow == null || Connector == null) return;
            var rowIndex = ProgramGrid.CurrentRow.Index;

            var row = _sprgSet.Rows[rowIndex];
            Connector.DoDeleteSql("release_programs", ["release_id", "program_no"], [row["release_id"], row["program_no"]]);
            
            ReloadChildren();
        }

        /// <summary>
        /// The reference dialog is created for each call and disposed by the using declaration. It
        /// is not cached like the other dialogs.
        /// </summary>
        private void AddReferenceClick()
        {
            if (!Editing || Connector == null || _sSet == null || _sSet.Rows.Count == 0) return;
            using ReleaseReferenceDialog dialog = new ReleaseReferenceDialog();

            if (!dialog.Execute()) return;
            Connector.DoInsert("release_references", ["release_id", "type", "no"], [_sSet.Rows[0]["id"], dialog.ReferenceType, dialog.ReferenceNo]);
            
            ReloadChildren();
        }

        /// <summary>
        /// Asks for confirmation, then deletes the selected reference by its three-column key,
        /// using the grid row index as the table index.
        /// </summary>
        private void RemoveReferenceButtonClick()
        {
            if (!Editing || _srSet == null || ReferenceGrid.CurrentRow == null || Connector == null) return;
            if (Dialogs.DX_ShowExclamation(Message.ThisDeletesTheSelectedReference) != DialogResult.Yes) return;

            var row = _srSet.Rows[ReferenceGrid.CurrentRow.Index];
            Connector.DoDeleteSql("release_references", ["release_id", "type", "no"], [row["release_id"], row["type"], row["no"]]);
            ReloadChildren();
        }

        /// <summary>
        /// Imports parts for the loaded release, passing its id and both company numbers. NULL
        /// numbers become empty strings. Only the parts grid reloads, and only when the import
        /// reports success. This does not need edit mode.
        /// </summary>
        private void ImportPartsClick()
        {
            if (_sSet == null || _sSet.Rows.Count == 0 || Connector == null) return;
            _partImport ??= new ReleaseImportDialog { Connector = Connector, SettingsFile = SettingsFile };

            if (_partImport.Execute(Convert.ToUInt32(_sSet.Rows[0]["id"]), 
                                   Convert.ToString(_sSet.Rows[0]["supplier_no"]) ?? "", 
                                   Convert.ToString(_sSet.Rows[0]["customer_no"]) ?? ""))
            {
                ArticleSheetChange();
            } 
        }

        /// <summary>
        /// A part that already has a receipt (start_date filled) cannot be removed. Other parts are
        /// deleted by release id and part number after confirmation.
        /// </summary>
        private void DeleteArticleClick()
        {
            if (_spSet == null || ArticleGrid.CurrentRow == null || Connector == null) return;
            var row = _spSet.Rows[ArticleGrid.CurrentRow.Index];

            if (row["start_date"] is not DBNull)
            {
                Dialogs.DX_ShowError(Message.ThisItemHasAlreadyBeen);
                return;
            }

            if (Dialogs.DX_ShowExclamation(Message.ThisRemovesTheSelectedItem) != DialogResult.Yes) return;
            Connector.DoDeleteSql("release_parts", ["release_id", "part_no"], [row["release_id"], row["part_no"]]);
            ArticleSheetChange();
        }

        /// <summary>
        /// Opens the part editor for the selected part, unless it already has a receipt. The parts
        /// grid reloads only when the editor reports a change.
        /// </summary>
        private void ModifyArticleItemClick()
        {
            if (CurrentData == null || _spSet == null || ArticleGrid.CurrentRow == null || Connector == null) return;

            var row = _spSet.Rows[ArticleGrid.CurrentRow.Index];
            if (row["start_date"] is not DBNull)
            {
                Dialogs.DX_ShowError(Message.ThisItemHasAlreadyBeen2);
                return;
            }

            _partEditor ??= new ReleasePartEditor { Connector = Connector };

            if (_partEditor.Execute(CurrentData.Id, Convert.ToString(row["part_no"]) ?? ""))
            {
                ArticleSheetChange();
            }
        }

        /// <summary>
        /// Records a receipt for the selected part with user rights, using the part's own
        /// release_id and part_no. A successful dialog reloads the parts, so start_date shows and
        /// the part becomes locked against editing and removal.
        /// </summary>
        private void IntroduceArticleClick()
        {
            if (!Connector.UserHasRights(ModuleId.miReleases, ModuleRights.mrUser, true)) return;
            if (_spSet == null || ArticleGrid.CurrentRow == null) return;

            var row = _spSet.Rows[ArticleGrid.CurrentRow.Index];
            _partHistory ??= new PartHistoryDialog { Connector = Connector };
            if (_partHistory.Execute(Convert.ToUInt32(row["release_id"]), Convert.ToString(row["part_no"]) ?? ""))
            {
                ArticleSheetChange();
            }
        }
        
        /// <summary>
        /// Creating master-data items uses the same transfer as updating, but without the
        /// closed-status check, so it also works on closed releases.
        /// </summary>
        private void CreatePartsClick()
        {
            TransferParts(
                "Diese Funktion legt die Artikel aus diesem Release im Artikelmodul an, " +
                "wenn diese dort nicht vorhanden sind. Bereits bestehende Artikel werden " +
                "um Namen, Lieferanten und Kunden ergänzt.");
        }

        /// <summary>
        /// A release whose numeric status is 2 or higher is refused here before the transfer runs.
        /// </summary>
        private void UpdatePartsItemClick()
        {
            if (_sSet == null || _sSet.Rows.Count == 0) return;
            if (Convert.ToInt32(_sSet.Rows[0]["status"]) >= 2)
            {
                Dialogs.DX_ShowError(Message.TheRecordIsAlreadyClosed);
                return;
            }

            TransferParts("Dies aktualisiert die Artikel-Stammdaten, indem das aktuell " +
                          "angegebene Datum als Freigabe-Datum für die jeweiligen Artikel übernommen wird. Sind Sie sicher?");
        }

        /// <summary>
        /// For each part of the loaded release, creates or completes the master-data item, its
        /// programs and both company links, then updates the release status per company. Needs
        /// leader rights and a confirmed question. The release row supplies id, both company
        /// numbers and the date.
        /// </summary>
        private void TransferParts(string question)
        {
            if (Connector == null || _sSet is not { Rows.Count: > 0 }) return;
            if (!Connector.UserHasRights(ModuleId.miReleases, ModuleRights.mrLeader, true)) return;
            if (Dialogs.DX_ShowExclamation(question) != DialogResult.Yes) return;
            
            _partHistory ??= new PartHistoryDialog { Connector = Connector };

            var row = _sSet.Rows[0];
            var nRelease = Convert.ToUInt32(row["id"]);
            var supplierNo = Convert.ToString(row["supplier_no"]) ?? "";
            var customerNo = Convert.ToString(row["customer_no"]) ?? "";
            var date = Convert.ToDateTime(row["date"]);

            // Parts are read fresh from the database instead of from _spSet, so the transfer uses
            // stored data even when the parts grid is stale.
            var partSet = Connector.OpenQuery($"SELECT * FROM release_parts WHERE release_id = {Connector.VarToSql(nRelease)};");
            foreach (DataRow partRow in partSet.Rows)
            {
                var partNo = Convert.ToString(partRow["part_no"]) ?? "";
                var rev = Convert.ToString(partRow["revision"]) ?? "";
                _partHistory.CreatePart(partNo, rev, Convert.ToString(partRow["name"]) ?? "");
                _partHistory.CreatePrograms(nRelease, partNo);
                
                // The supplier link uses the part revision and no external number, and passes
                // true. The customer link uses no revision but the external part number, and
                // passes false.
                _partHistory.CreateCompany(partNo, rev, supplierNo, "", CompanyRelation2.ctSupplier, true);
                _partHistory.CreateCompany(partNo, "", customerNo, Convert.ToString(partRow["ext_part_no"]) ?? "", CompanyRelation2.ctCustomer, false);

                // Statuses below 4, the highest value in the status combo lists, are written to
                // the part. For the supplier, status and start date are passed only for category
                // 0, and otherwise null. The customer always gets its status, while the start date
                // still depends on category 0. For example, category 1 with supplier status 2
                // passes null, null and the date.
                if (Convert.ToInt32(row["supplier_release_status"]) < 4)
                {
                    var startDate = Convert.ToInt32(row["category_id"]) == 0;
                    _partHistory.UpdatePartCompanyStatus(nRelease, partNo, rev, supplierNo, startDate ? row["supplier_release_status"] : null, startDate ? (object)date : null, date);
                }
                if (Convert.ToInt32(row["customer_release_status"]) < 4)
                {
                    var startDate = Convert.ToInt32(row["category_id"]) == 0;
                    _partHistory.UpdatePartCompanyStatus(nRelease, partNo, rev, customerNo, row["customer_release_status"], startDate ? (object)date : null, date);
                }
            }

            // The completion message appears once after all parts, whether or not the release had
            // any.
            Dialogs.DX_ShowInfo(Message.ActionCompleted);
        }

        /// <summary>
        /// Copies the loaded release as a new dsCreated record dated now, together with its parts
        /// and programs, with leader rights and only outside edit mode. References are not copied.
        /// </summary>
        private void DuplicateReleaseClick()
        {
            if (Connector == null || _sSet is not { Rows.Count: > 0 }) return;
            if (!Connector.UserHasRights(ModuleId.miReleases, ModuleRights.mrLeader, true)) return;
            if (Editing)
            {
                Dialogs.DX_ShowError(Message.PleaseSaveTheRecordFirst);
                return;
            }
            if (Dialogs.DX_ShowConfirmation(Term.DuplicateRecord) != DialogResult.Yes) return;

            var varId = Connector.VarToSql(_sSet.Rows[0]["id"]);
            // INSERT ... SELECT copies the header columns on the server. The alias releases2 lets
            // the source row be read from the same table being inserted into.
            Connector.DoSql("INSERT INTO releases (parent_id, reference_no, description, date, supplier_no, customer_no, status, relation, category_id, comment) " +
                            "SELECT releases2.parent_id, releases2.reference_no, releases2.description, " + Connector.VarToSql(DateTime.Now) + " AS Expr1, releases2.supplier_no, releases2.customer_no, " + Connector.VarToSql((int)DataStatus.dsCreated) + " AS Expr2, releases2.relation, releases2.category_id, releases2.comment " +
                            "FROM releases AS releases2 " +
                            "WHERE (releases2.id = " + varId + ");");
            // The new release id is read right after the header insert, and the two child inserts
            // use it as release_id.
            ulong id = Connector.GetLastAutoIncValue();
            
            // Copied parts get status dsOpened and none of the start columns, so every part of the
            // copy starts without a receipt and can be edited and removed.
            Connector.DoSql("INSERT INTO release_parts (release_id, part_no, name, revision, status, comment, ext_part_rev, ext_part_no, old_part_no, action) " +
                            "SELECT " + id + " AS Expr1, release_parts2.part_no, release_parts2.name, release_parts2.revision, " + Connector.VarToSql((int)DataStatus.dsOpened) + " AS Expr2, release_parts2.comment, release_parts2.ext_part_rev, release_parts2.ext_part_no, release_parts2.old_part_no, release_parts2.action " +
                            "FROM release_parts AS release_parts2 " +
                            "WHERE (release_parts2.release_id = " + varId + ");");
            
            Connector.DoSql("INSERT INTO release_programs (release_id, program_no) " +
                            "SELECT " + id + " AS Expr1, release_programs2.program_no " +
                            "FROM release_programs AS release_programs2 " +
                            "WHERE (release_programs2.release_id = " + varId + ");");
            // The focused release is reloaded, then the whole list is rebuilt with an empty
            // filter, so the copy appears in the grid.
            DataGridChange();
            Load(Editing ? "" : "");
        }

        /// <summary>
        /// Makes every checked top-level release a child of the focused release. It walks only the
        /// first level via NextSibling, so checked nodes nested under another parent are not
        /// visited. The parent itself is skipped even when checked. Checks are cleared and the list
        /// reloads unfiltered.
        /// </summary>
        private void AttachChildsClick()
        {
            var parent = DataGrid.FocusedNode;
            if (parent?.GetData() is not ReleaseData parentData || Connector == null) return;
            
            for (TreeGridNode child = DataGrid.GetFirst(); child != null; child = child.NextSibling)
            {
                if ((child.States & TreeGridNodeStates.nsChecked) == 0 || child == parent)
                    continue;
                
                var childData = child.GetData() as ReleaseData;
                if (childData == null) continue;
                
                Connector.DoUpdate("releases", ["parent_id"], [parentData.Id], $"id = {Connector.VarToSql(childData.Id)}", false);
                childData.ParentId = parentData.Id;
            }   
            ClearChecked();
            Load(string.Empty);
        }

        /// <summary>
        /// Makes every checked release a top-level release again by setting parent_id to 0. GetNext
        /// walks the whole tree, so checked nodes at any depth are included. The list then reloads
        /// unfiltered.
        /// </summary>
        private void DetachChildsItemClick()
        {
            if (Connector == null) return;
            
            for (TreeGridNode node = DataGrid.GetFirst(); node != null; node = DataGrid.GetNext(node))
            {
                if ((node.States & TreeGridNodeStates.nsChecked) == 0)
                    continue;

                var data = node.GetData() as ReleaseData;
                if (data == null) continue;
                
                Connector.DoUpdate("releases", ["parent_id"], [0], $"id = {Connector.VarToSql(data.Id)}", false);
                data.ParentId = 0;
            }
            ClearChecked();
            Load(string.Empty);
        }

        /// <summary>
        /// Replaces the supplier of the loaded release with admin rights, only outside edit mode
        /// and after a warning. Only the first selected company is used, and an empty selection
        /// aborts. The record is reloaded first and SetValue then copies the new supplier name into
        /// the focused node.
        /// </summary>
        private void ChangeCompanyClick()
        {
            if (Connector == null || _sSet is not { Rows.Count: > 0 }) return;
            if (!Connector.UserHasRights(ModuleId.miReleases, ModuleRights.mrAdmin, true)) return;
            
            if (Editing)
            {
                Dialogs.DX_ShowError(Message.PleaseFinishEditingFirst);
                return;
            }

            if (Dialogs.DX_ShowExclamation(Message.ChangingTheSupplierCanHave) != DialogResult.Yes) return;
            
            _companyFilter ??= new SelectCompanyDialog { Connector = Connector };
            if (!_companyFilter.Execute() || _companyFilter.ItemCount == 0) return;
            
            Connector.DoUpdate("releases", ["supplier_no"],
                [_companyFilter.KeyValue(0)],
                "id = " + Connector.VarToSql(_sSet.Rows[0]["id"]), false);
            DataGridChange();
            SetValue();
        }

        /// <summary>
        /// Builds the address by replacing the placeholder in the configured PE address with the
        /// reference number. Nothing opens when no settings file is set.
        /// </summary>
        private void OpenPEItemClick()
        {
            if (_srSet == null || ReferenceGrid.CurrentRow == null || SettingsFile == null) return;
            var row = _srSet.Rows[ReferenceGrid.CurrentRow.Index];
            
            var referenceNo = Convert.ToString(row["no"]) ?? "";
            OpenUrl(SettingsFile.PEAddress.Replace("%__nr__", referenceNo));
        }

        /// <summary>
        /// The reference number is appended to a fixed address, and the result is never empty, so
        /// OpenUrl always opens it.
        /// </summary>
        private void OpenPMItemClick()
        {
            if (_srSet == null || ReferenceGrid.CurrentRow == null) return;
            var row = _srSet.Rows[ReferenceGrid.CurrentRow.Index];
            
            var referenceNo = Convert.ToString(row["no"]) ?? "";
            OpenUrl($"https://parts-approval.portal.example/pm/#!edit/{referenceNo}");
        }

        /// <summary>
        /// Only the text before the first '-' of the part number is put into the configured PLM
        /// address. For example, "12345-01" gives "12345", and a number without '-' is used whole.
        /// </summary>
        private void OpenPlmClick()
        {
            if (_spSet == null || ArticleGrid.CurrentRow == null || SettingsFile == null) return;
            var row = _spSet.Rows[ArticleGrid.CurrentRow.Index];
            
            var partNo = (Convert.ToString(row["part_no"]) ?? "").Split('-')[0];
            OpenUrl(SettingsFile.PLMAddress.Replace("%__part_no__", partNo));
        }

        /// <summary>
        /// An empty address, for example from an empty configured template, opens nothing. Any
        /// other address goes to the shell.
        /// </summary>
        private static void OpenUrl(string url)
        {
            if (url == "") return;
            Shell.Open(url);
        }

        #region WINDOWS

        /// <summary>
        /// Builds the whole control tree: a header strip, a client area with the list and side
        /// pages, and the editor sheets below. Every internal control field, and the base-class
        /// panels and frames, are assigned here, so the constructor can use them right after.
        /// </summary>
        private void BuildControls()
        {
            // Scaling follows screen DPI from a 96-dpi design base, and layout is suspended until
            // ResumeLayout at the end, so the many bounds and docking changes lay out once.
            AutoScaleDimensions = new System.Drawing.SizeF(96f, 96f);
            AutoScaleMode = AutoScaleMode.Dpi;
            SuspendLayout();
            ClientSize = new System.Drawing.Size(947, 497);
            Text = Term.Releases;
            
            ModuleImages = ImageLists.Load("dalretec.releases.main.ModuleImages");
            RelationImages = ImageLists.Load("dalretec.releases.main.RelationImages");
            StateImages = ImageLists.Load("dalretec.releases.main.StateImages");
            // SetBounds values serve only as initial sizes. Docking overrides them once layout
            // resumes.
            ClientPanel = new DPanel
            {
                Name = "ClientPanel"
            };
            ClientPanel.SetBounds(0, 42, 947, 455);
            ClientPanel.Dock = DockStyle.Fill;
            ClientPanel.TabIndex = 0;
            ClientPanel.Text = "ClientPanel";
            // The splitter and EditorPage both dock to the bottom under the upper panel, which
            // fills the rest, so the splitter resizes the editor against the list.
            DataSplitter = new AcSplitter
            {
                Name = "DataSplitter"
            };
            DataSplitter.SetBounds(1, 158, 945, 7);
            DataSplitter.Dock = DockStyle.Bottom;
            DataSplitter.Height = 7;
            EditorPage = new DCategoryGroup
            {
                Name = "EditorPage"
            };
            EditorPage.SetBounds(1, 165, 945, 289);
            EditorPage.Dock = DockStyle.Bottom;
            EditorPage.HeaderHeight = 36;
            EditorPage.TabIndex = 0;
            // The three editor sheets each have an expanded height and an Order value and are
            // added to EditorPage, which hosts them as category panels.
            InfoSheet = new DCategoryPanel
            {
                Name = "InfoSheet"
            };
            InfoSheet.Order = 523;
            InfoSheet.ExpandedHeight = 320;
            InfoSheet.TabIndex = 0;
            InfoSheet.Text = Term.Info;
            // The rich text frame fills the info sheet. Its content is the release comment that
            // ShowHeader loads and SaveRecord writes.
            this.RichFrame_ = new RichFrame
            {
                Name = "RichFrame"
            };
            this.RichFrame_.SetBounds(0, 0, 924, 0);
            this.RichFrame_.Dock = DockStyle.Fill;
            this.RichFrame_.TabIndex = 0;
            this.InfoSheet.Body.Controls.Add(this.RichFrame_);
            this.ArticleSheet = new DCategoryPanel
            {
                Name = "ArticleSheet"
            };
            this.ArticleSheet.Order = 283;
            this.ArticleSheet.ExpandedHeight = 240;
            this.ArticleSheet.TabIndex = 1;
            this.ArticleSheet.Text = Term.Item;
            this.ArticleGrid = new AcDBGrid
            {
                Name = "ArticleGrid"
            };
            this.ArticleGrid.SetBounds(8, 8, 908, 186);
            this.ArticleGrid.Dock = DockStyle.Fill;
            this.ArticleGrid.ColumnHeadersVisible = true;
            this.ArticleGrid.Font = new System.Drawing.Font(this.Font.FontFamily, 9f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.ArticleGrid.TabIndex = 0;
            // Margin panels like this wrap a control in a borderless DPanel with padding, so the
            // docked control keeps a gap from the panel edges. The same pattern is used for the
            // header buttons below.
            var ArticleGrid_Margin = new DPanel {Name = "ArticleGrid_Margin", Dock = DockStyle.Fill, Padding = new System.Windows.Forms.Padding(8, 8, 8, 8), Bordered = false};
            ArticleGrid_Margin.Width = 924;
            ArticleGrid_Margin.Height = 202;
            this.ArticleGrid.Dock = DockStyle.Fill;
            ArticleGrid_Margin.Controls.Add(this.ArticleGrid);
            this.ArticleSheet.Body.Controls.Add(ArticleGrid_Margin);
            this.BaseSheet = new DCategoryPanel
            {
                Name = "BaseSheet"
            };
            this.BaseSheet.Order = 0;
            this.BaseSheet.ExpandedHeight = 283;
            this.BaseSheet.TabIndex = 2;
            this.BaseSheet.Text = Term.HeaderData;
            this.Label13 = new AcLabel
            {
                Name = "Label13"
            };
            this.Label13.SetBounds(560, 8, 66, 15);
            this.Label13.AutoSize = true;
            this.Label13.Text = Term.Programs;
            this.Label1 = new AcLabel
            {
                Name = "Label1"
            };
            this.Label1.SetBounds(708, 8, 63, 15);
            this.Label1.AutoSize = true;
            this.Label1.Text = Term.References;
            this.Label2 = new AcLabel
            {
                Name = "Label2"
            };
            this.Label2.SetBounds(18, 11, 12, 15);
            this.Label2.AutoSize = true;
            this.Label2.Text = Term.ID;
            this.Label3 = new AcLabel
            {
                Name = "Label3"
            };
            this.Label3.SetBounds(194, 11, 48, 15);
            this.Label3.AutoSize = true;
            this.Label3.Text = Term.Supplier;
            this.Label4 = new AcLabel
            {
                Name = "Label4"
            };
            this.Label4.SetBounds(18, 67, 68, 15);
            this.Label4.AutoSize = true;
            this.Label4.Text = Term.ReferenceNo;
            this.Label5 = new AcLabel
            {
                Name = "Label5"
            };
            this.Label5.SetBounds(18, 131, 89, 15);
            this.Label5.AutoSize = true;
            this.Label5.Text = Term.ReleaseDate;
            this.Label8 = new AcLabel
            {
                Name = "Label8"
            };
            this.Label8.SetBounds(194, 67, 77, 15);
            this.Label8.AutoSize = true;
            this.Label8.Text = Term.Description2;
            this.Label7 = new AcLabel
            {
                Name = "Label7"
            };
            this.Label7.SetBounds(194, 186, 86, 15);
            this.Label7.AutoSize = true;
            this.Label7.Text = Term.SupplierStatus;
            this.Label9 = new AcLabel
            {
                Name = "Label9"
            };
            this.Label9.SetBounds(384, 186, 74, 15);
            this.Label9.AutoSize = true;
            this.Label9.Text = Term.CustomerStatus;
            this.Label6 = new AcLabel
            {
                Name = "Label6"
            };
            this.Label6.SetBounds(18, 187, 53, 15);
            this.Label6.AutoSize = true;
            this.Label6.Text = Term.Category;
            this.TrackingIDBox = new AcDBEdit
            {
                Name = "TrackingIDBox"
            };
            // AccessibleDescription "EditorSource" tags the control as bound to the record editor,
            // and DbBinding.Fill in ShowHeader selects controls by this tag.
            this.TrackingIDBox.SetBounds(18, 32, 160, 23);
            this.TrackingIDBox.DataField = "id";
            this.TrackingIDBox.AccessibleDescription = "EditorSource";
            this.TrackingIDBox.TabIndex = 0;
            this.CompanyBox = new AcDBEdit
            {
                Name = "CompanyBox"
            };
            this.CompanyBox.SetBounds(194, 32, 353, 23);
            this.CompanyBox.DataField = "supplier_name";
            this.CompanyBox.AccessibleDescription = "EditorSource";
            this.CompanyBox.TabIndex = 1;
            this.ReferenceBox = new AcDBEdit
            {
                Name = "ReferenceBox"
            };
            this.ReferenceBox.SetBounds(18, 88, 160, 23);
            this.ReferenceBox.DataField = "reference_no";
            this.ReferenceBox.AccessibleDescription = "EditorSource";
            this.ReferenceBox.TabIndex = 2;
            this.DescriptionBox = new AcDBMemo
            {
                Name = "DescriptionBox"
            };
            this.DescriptionBox.SetBounds(194, 88, 353, 89);
            this.DescriptionBox.DataField = "description";
            this.DescriptionBox.AccessibleDescription = "EditorSource";
            this.DescriptionBox.TabIndex = 3;
            this.TargetBox = new AcDBDatePicker
            {
                Name = "TargetBox"
            };
            this.TargetBox.SetBounds(18, 152, 160, 23);
            this.TargetBox.DataField = "date";
            this.TargetBox.AccessibleDescription = "EditorSource";
            this.TargetBox.TabIndex = 4;
            // The program and reference grids, each with its own pair of "-" and "+" buttons, sit
            // to the right of the header fields on the base sheet.
            this.ProgramGrid = new AcDBGrid
            {
                Name = "ProgramGrid"
            };
            this.ProgramGrid.SetBounds(560, 29, 137, 201);
            this.ProgramGrid.TabIndex = 5;
            this.RemoveProgramButton = new AcButton
            {
                Name = "RemoveProgramButton"
            };
            this.RemoveProgramButton.SetBounds(635, 7, 30, 16);
            this.RemoveProgramButton.Text = "-";
            this.RemoveProgramButton.TabIndex = 6;
            this.InsertProgramButton = new AcButton
            {
                Name = "InsertProgramButton"
            };
            this.InsertProgramButton.SetBounds(665, 7, 32, 16);
            this.InsertProgramButton.Text = "+";
            this.InsertProgramButton.TabIndex = 7;
            this.CategoryBox = new AcDBComboBox
            {
                Name = "CategoryBox"
            };
            this.CategoryBox.SetBounds(18, 208, 160, 23);
            // ikNameValue lets the combo hold "name=value" items. SetConnector fills it from
            // generics in that format.
            this.CategoryBox.ItemKind = ItemKind.ikNameValue;
            this.CategoryBox.DataField = "category_id";
            this.CategoryBox.AccessibleDescription = "EditorSource";
            this.CategoryBox.TabIndex = 8;
            this.ReferenceGrid = new AcDBGrid
            {
                Name = "ReferenceGrid"
            };
            this.ReferenceGrid.SetBounds(708, 34, 242, 201);
            this.ReferenceGrid.TabIndex = 9;
            this.RemoveReferenceButton = new AcButton
            {
                Name = "RemoveReferenceButton"
            };
            this.RemoveReferenceButton.SetBounds(890, 13, 30, 16);
            this.RemoveReferenceButton.Text = "-";
            this.RemoveReferenceButton.TabIndex = 10;
            this.AddReferenceButton = new AcButton
            {
                Name = "AddReferenceButton"
            };
            this.AddReferenceButton.SetBounds(918, 13, 32, 16);
            this.AddReferenceButton.Text = "+";
            this.AddReferenceButton.TabIndex = 11;
            this.SupplierReleaseStatusBox = new AcDBComboBox
            {
                Name = "SupplierReleaseStatusBox"
            };
            this.SupplierReleaseStatusBox.SetBounds(194, 207, 170, 23);
            this.SupplierReleaseStatusBox.ItemKind = ItemKind.ikNameValue;
            // Both release-status combos use fixed "name=value" items with values 0 to 4.
            // TransferParts compares the stored values with 4.
            this.SupplierReleaseStatusBox.Items.AddRange(new object[] {
            "Offen=0",
            "Temporär=1",
            "Erledigt=2",
            "Abgelehnt=3",
            "Nicht gefordert=4"});
            this.SupplierReleaseStatusBox.DataField = "supplier_release_status";
            this.SupplierReleaseStatusBox.AccessibleDescription = "EditorSource";
            this.SupplierReleaseStatusBox.TabIndex = 12;
            this.CustomerReleaseStatusBox = new AcDBComboBox
            {
                Name = "CustomerReleaseStatusBox"
            };
            this.CustomerReleaseStatusBox.SetBounds(384, 207, 163, 23);
            this.CustomerReleaseStatusBox.ItemKind = ItemKind.ikNameValue;
            this.CustomerReleaseStatusBox.Items.AddRange(new object[] {
            "Offen=0",
            "Temporär=1",
            "Erledigt=2",
            "Abgelehnt=3",
            "Nicht gefordert=4"});
            this.CustomerReleaseStatusBox.DataField = "customer_release_status";
            this.CustomerReleaseStatusBox.AccessibleDescription = "EditorSource";
            this.CustomerReleaseStatusBox.TabIndex = 13;
            this.BaseSheet.Body.Controls.Add(this.Label13);
            this.BaseSheet.Body.Controls.Add(this.Label1);
            this.BaseSheet.Body.Controls.Add(this.Label2);
            this.BaseSheet.Body.Controls.Add(this.Label3);
            this.BaseSheet.Body.Controls.Add(this.Label4);
            this.BaseSheet.Body.Controls.Add(this.Label5);
            this.BaseSheet.Body.Controls.Add(this.Label8);
            this.BaseSheet.Body.Controls.Add(this.Label7);
            this.BaseSheet.Body.Controls.Add(this.Label9);
            this.BaseSheet.Body.Controls.Add(this.Label6);
            this.BaseSheet.Body.Controls.Add(this.TrackingIDBox);
            this.BaseSheet.Body.Controls.Add(this.CompanyBox);
            this.BaseSheet.Body.Controls.Add(this.ReferenceBox);
            this.BaseSheet.Body.Controls.Add(this.DescriptionBox);
            this.BaseSheet.Body.Controls.Add(this.TargetBox);
            this.BaseSheet.Body.Controls.Add(this.ProgramGrid);
            this.BaseSheet.Body.Controls.Add(this.RemoveProgramButton);
            this.BaseSheet.Body.Controls.Add(this.InsertProgramButton);
            this.BaseSheet.Body.Controls.Add(this.CategoryBox);
            this.BaseSheet.Body.Controls.Add(this.ReferenceGrid);
            this.BaseSheet.Body.Controls.Add(this.RemoveReferenceButton);
            this.BaseSheet.Body.Controls.Add(this.AddReferenceButton);
            this.BaseSheet.Body.Controls.Add(this.SupplierReleaseStatusBox);
            this.BaseSheet.Body.Controls.Add(this.CustomerReleaseStatusBox);
            // The sheets are added to the editor page in this order: info, items, header data.
            this.EditorPage.Controls.Add(this.InfoSheet);
            this.EditorPage.Controls.Add(this.ArticleSheet);
            this.EditorPage.Controls.Add(this.BaseSheet);
            this.UpperPanel = new DPanel
            {
                Name = "UpperPanel"
            };
            this.UpperPanel.SetBounds(1, 1, 945, 157);
            this.UpperPanel.Dock = DockStyle.Fill;
            this.UpperPanel.TabIndex = 1;
            this.UpperPanel.Text = "UpperPanel";
            // The detail splitter and ExtraPage dock right and GridPages fills the rest, so
            // dragging the splitter shares the width between the list and the side pages.
            this.DetailSplitter = new AcSplitter
            {
                Name = "DetailSplitter"
            };
            this.DetailSplitter.SetBounds(576, 1, 8, 155);
            this.DetailSplitter.Dock = DockStyle.Right;
            this.DetailSplitter.Width = 8;
            this.ExtraPage = new AcPageControl
            {
                Name = "ExtraPage"
            };
            this.ExtraPage.SetBounds(584, 1, 360, 155);
            this.ExtraPage.Dock = DockStyle.Right;
            this.ExtraPage.TabIndex = 0;
            // The side pages hold the base-class frames for filters, attachments, history, media
            // and reports. The frames are assigned to base fields that the module's filter,
            // object, history and image support rely on.
            this.FilterPage = new AcTabPage
            {
                Name = "FilterPage"
            };
            this.FilterPage.Text = Term.Filter2;
            this.FilterFrame_ = new FilterFrame
            {
                Name = "FilterFrame"
            };
            this.FilterFrame_.SetBounds(0, 0, 352, 113);
            this.FilterFrame_.Dock = DockStyle.Fill;
            this.FilterFrame_.TabIndex = 0;
            this.FilterPage.Controls.Add(this.FilterFrame_);
            this.ObjectPage = new AcTabPage
            {
                Name = "ObjectPage"
            };
            this.ObjectPage.Text = Term.Attachments;
            this.ObjectFrame_ = new ObjectFrame
            {
                Name = "ObjectFrame"
            };
            this.ObjectFrame_.SetBounds(0, 0, 352, 113);
            this.ObjectFrame_.Dock = DockStyle.Fill;
            this.ObjectFrame_.Font = new System.Drawing.Font(this.Font.FontFamily, 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.ObjectFrame_.TabIndex = 0;
            this.ImageList = ImageLists.Load("dalretec.releases.main.ImageList");
            this.ObjectPage.Controls.Add(this.ObjectFrame_);
            this.HistoryPage = new AcTabPage
            {
                Name = "HistoryPage"
            };
            this.HistoryPage.Text = Term.History;
            this.HistoryFrame_ = new HistoryFrame
            {
                Name = "HistoryFrame"
            };
            this.HistoryFrame_.SetBounds(0, 0, 352, 113);
            this.HistoryFrame_.Dock = DockStyle.Fill;
            this.HistoryFrame_.Font = new System.Drawing.Font(this.Font.FontFamily, 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.HistoryFrame_.TabIndex = 0;
            this.HistoryPage.Controls.Add(this.HistoryFrame_);
            this.MediaPage = new AcTabPage
            {
                Name = "MediaPage"
            };
            this.MediaPage.Text = Term.Media;
            this.MediaFrame_ = new MediaFrame
            {
                Name = "MediaFrame"
            };
            this.MediaFrame_.SetBounds(0, 0, 352, 113);
            this.MediaFrame_.Dock = DockStyle.Fill;
            this.MediaFrame_.Font = new System.Drawing.Font(this.Font.FontFamily, 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.MediaFrame_.TabIndex = 0;
            this.MediaPage.Controls.Add(this.MediaFrame_);
            this.ReportPage = new AcTabPage
            {
                Name = "ReportPage"
            };
            this.ReportPage.Text = Command.Reports;
            this.ReportFrame_ = new Reports.ReportFrame
            {
                Name = "ReportFrame"
            };
            this.ReportFrame_.SetBounds(0, 0, 352, 113);
            this.ReportFrame_.Dock = DockStyle.Fill;
            this.ReportFrame_.TabIndex = 0;
            this.ImageLst = ImageLists.Load("dalretec.releases.main.ImageLst");
            this.ReportPage.Controls.Add(this.ReportFrame_);
            this.ExtraPage.TabPages.Add(this.FilterPage);
            this.ExtraPage.TabPages.Add(this.ObjectPage);
            this.ExtraPage.TabPages.Add(this.HistoryPage);
            this.ExtraPage.TabPages.Add(this.MediaPage);
            this.ExtraPage.TabPages.Add(this.ReportPage);
            this.GridPages = new AcPageControl
            {
                Name = "GridPages"
            };
            this.GridPages.SetBounds(1, 1, 575, 155);
            this.GridPages.Dock = DockStyle.Fill;
            this.GridPages.TabIndex = 1;
            this.DataGridPage = new AcTabPage
            {
                Name = "DataGridPage"
            };
            this.DataGridPage.Text = "Datagrid";
            // The tree grid is created here without columns. The constructor adds columns, options
            // and callbacks after BuildControls returns.
            this.DataGrid = new TreeGrid
            {
                Name = "DataGrid"
            };
            this.DataGrid.SetBounds(0, 0, 567, 125);
            this.DataGrid.Dock = DockStyle.Fill;
            // Relation icons and state icons come from separate lists, matching the separate image
            // and state-image callbacks set in the constructor.
            this.DataGrid.Images = this.RelationImages;
            this.DataGrid.StateImages = this.StateImages;
            this.DataGrid.TabIndex = 0;
            this.DataGridPage.Controls.Add(this.DataGrid);
            this.GridPages.TabPages.Add(this.DataGridPage);
            this.UpperPanel.Controls.Add(this.GridPages);
            this.UpperPanel.Controls.Add(this.DetailSplitter);
            this.UpperPanel.Controls.Add(this.ExtraPage);
            this.ClientPanel.Controls.Add(this.UpperPanel);
            this.ClientPanel.Controls.Add(this.DataSplitter);
            this.ClientPanel.Controls.Add(this.EditorPage);
            // The header strip holds icon, title, view selector and tree-mode box on the left, and
            // refresh, layout and edit buttons on the right.
            this.HeaderPanel = new DPanel
            {
                Name = "HeaderPanel"
            };
            this.HeaderPanel.SetBounds(0, 0, 947, 42);
            this.HeaderPanel.Dock = DockStyle.Top;
            this.HeaderPanel.Text = "HeaderPanel";
            this.HeaderPanel.ShowCaption = false;
            this.HeaderPanel.TabIndex = 1;
            this.Icon = new AcPictureBox
            {
                Name = "Icon"
            };
            this.Icon.SetBounds(4, 4, 32, 34);
            this.Icon.Dock = DockStyle.Fill;
            this.Icon.SizeMode = PictureBoxSizeMode.Zoom;
            this.Icon.Image = ImageLists.LoadPicture("dalretec.releases.main.Icon");
            this.Title = new AcLabel
            {
                Name = "Title"
            };
            this.Title.SetBounds(46, 9, 77, 25);
            this.Title.AutoSize = false;
            this.Title.Dock = DockStyle.Fill;
            this.Title.Font = new System.Drawing.Font(this.Font.FontFamily, 12f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.Title.Text = Term.Releases;
            this.ViewBox = new AcComboBox
            {
                Name = "ViewBox"
            };
            this.ViewBox.SetBounds(137, 8, 181, 23);
            this.ViewBox.Dock = DockStyle.Fill;
            this.ViewBox.TabIndex = 0;
            this.LayoutButton = new AcButton
            {
                Name = "LayoutButton"
            };
            this.LayoutButton.SetBounds(586, 4, 176, 34);
            this.LayoutButton.Dock = DockStyle.Fill;
            this.LayoutButton.Text = Command.ChangeLayout;
            this.LayoutButton.TabIndex = 1;
            this.EditButton = new AcButton
            {
                Name = "EditButton"
            };
            this.EditButton.SetBounds(768, 4, 175, 34);
            this.EditButton.Dock = DockStyle.Fill;
            this.EditButton.Text = Command.Edit2;
            this.EditButton.ImageIndex = 0;
            this.EditButton.Images = this.ModuleImages;
            this.EditButton.TabIndex = 2;
            this.RefreshButton = new AcButton
            {
                Name = "RefreshButton"
            };
            this.RefreshButton.SetBounds(542, 4, 38, 34);
            this.RefreshButton.Dock = DockStyle.Fill;
            this.RefreshButton.Glyph = ImageLists.LoadGlyph("dalretec.releases.main.RefreshButton", 2);
            this.RefreshButton.GlyphFrames = 2;
            this.RefreshButton.TabIndex = 3;
            this.TreeModeBox = new AcCheckBox
            {
                Name = "TreeModeBox"
            };
            this.TreeModeBox.SetBounds(328, 4, 133, 34);
            this.TreeModeBox.Dock = DockStyle.Fill;
            this.TreeModeBox.Text = Term.TreeView;
            this.TreeModeBox.TabIndex = 4;
            // Right-docked margin panels are added refresh first, then layout, then edit. WinForms
            // docks later-added controls first, so the edit button ends up at the far right.
            var RefreshButton_Margin = new DPanel {Name = "RefreshButton_Margin", Dock = DockStyle.Right, Padding = new System.Windows.Forms.Padding(3, 3, 3, 3), Bordered = false};
            RefreshButton_Margin.Width = 44;
            RefreshButton_Margin.Height = 40;
            this.RefreshButton.Dock = DockStyle.Fill;
            RefreshButton_Margin.Controls.Add(this.RefreshButton);
            this.HeaderPanel.Controls.Add(RefreshButton_Margin);
            var LayoutButton_Margin = new DPanel {Name = "LayoutButton_Margin", Dock = DockStyle.Right, Padding = new System.Windows.Forms.Padding(3, 3, 3, 3), Bordered = false};
            LayoutButton_Margin.Width = 182;
            LayoutButton_Margin.Height = 40;
            this.LayoutButton.Dock = DockStyle.Fill;
            LayoutButton_Margin.Controls.Add(this.LayoutButton);
            this.HeaderPanel.Controls.Add(LayoutButton_Margin);
            var EditButton_Margin = new DPanel {Name = "EditButton_Margin", Dock = DockStyle.Right, Padding = new System.Windows.Forms.Padding(3, 3, 3, 3), Bordered = false};
            EditButton_Margin.Width = 181;
            EditButton_Margin.Height = 40;
            this.EditButton.Dock = DockStyle.Fill;
            EditButton_Margin.Controls.Add(this.EditButton);
            this.HeaderPanel.Controls.Add(EditButton_Margin);
            var TreeModeBox_Margin = new DPanel {Name = "TreeModeBox_Margin", Dock = DockStyle.Left, Padding = new System.Windows.Forms.Padding(3, 3, 3, 3), Bordered = false};
            TreeModeBox_Margin.Width = 139;
            TreeModeBox_Margin.Height = 40;
            this.TreeModeBox.Dock = DockStyle.Fill;
            TreeModeBox_Margin.Controls.Add(this.TreeModeBox);
            this.HeaderPanel.Controls.Add(TreeModeBox_Margin);
            var ViewBox_Margin = new DPanel {Name = "ViewBox_Margin", Dock = DockStyle.Left, Padding = new System.Windows.Forms.Padding(7, 7, 7, 7), Bordered = false};
            ViewBox_Margin.Width = 195;
            ViewBox_Margin.Height = 37;
            this.ViewBox.Dock = DockStyle.Fill;
            ViewBox_Margin.Controls.Add(this.ViewBox);
            this.HeaderPanel.Controls.Add(ViewBox_Margin);
            // The title margin grows and shrinks with its auto-sized label. The label is undocked
            // and placed at the padding offset, so its width sets the panel width.
            var Title_Margin = new DPanel {Name = "Title_Margin", Dock = DockStyle.Left, Padding = new System.Windows.Forms.Padding(7, 8, 7, 7), Bordered = false};
            Title_Margin.Width = 91;
            Title_Margin.Height = 40;
            Title_Margin.AutoSize = true;
            Title_Margin.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.Title.AutoSize = true;
            this.Title.Margin = System.Windows.Forms.Padding.Empty;
            this.Title.Dock = DockStyle.None;
            this.Title.Location = new System.Drawing.Point(7, 8);
            Title_Margin.Controls.Add(this.Title);
            this.HeaderPanel.Controls.Add(Title_Margin);
            var Icon_Margin = new DPanel {Name = "Icon_Margin", Dock = DockStyle.Left, Padding = new System.Windows.Forms.Padding(3, 3, 3, 3), Bordered = false};
            Icon_Margin.Width = 38;
            Icon_Margin.Height = 40;
            this.Icon.Dock = DockStyle.Fill;
            Icon_Margin.Controls.Add(this.Icon);
            this.HeaderPanel.Controls.Add(Icon_Margin);
            // ClientPanel is added before HeaderPanel. Because later-added docked controls are
            // laid out first, the header takes the top strip and the client panel fills what
            // remains.
            Controls.Add(ClientPanel);
            Controls.Add(HeaderPanel);
            ResumeLayout(false);
        }

        #endregion
    }
}
