/*
 * Lets users browse and edit work stations. A tree grid shows areas from process_nodes, with
 * stations and their revisions from processes placed below them. Focusing a station or revision
 * loads its header row, its assigned programs and its work steps into the editor panels
 * underneath. Load builds the tree, then counts filter matches upward through the ancestor areas
 * and hides every node whose count is zero. Three DataTable fields hold the open record's rows;
 * CloseRecord drops them on each grid change, and the editor actions return early while they are
 * null. Menu actions write SQL through the connector and then patch the in-memory node data
 * instead of reloading the tree.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Zentevik.Connector;
using Zentevik.Controls;
using DalreTec.Base;

namespace DalreTec.Works; 

/// <summary>
/// Builds on the inherited grid-view module. The inherited DataGrid, splitters, tab pages and
/// frames are created in BuildControls and then given this module's tree columns, handlers and
/// menus.
/// </summary>
public class WorkModule : Module.GridView {
        /// <summary>
        /// These controls are assigned in BuildControls, which the constructor calls first. The
        /// null-forgiving initializers only cover the moment before that call, so none of these
        /// fields is null once construction has finished.
        /// </summary>
        internal System.Windows.Forms.ImageList ModuleImages = null!;
        internal System.Windows.Forms.ImageList ImageList = null!;
        /// <summary>
        /// SetEditorPanelsVisible shows these three panels for stations and revisions and hides
        /// them when an area is focused or nothing is.
        /// </summary>
        internal DCategoryPanel InfoPanel = null!;
        internal Module.RichFrame RichFrame_ = null!;
        internal DCategoryPanel StepSheet = null!;
        internal AcDBGrid StepGrid = null!;
        internal DPanel ExtendStepPanel = null!;
        internal DCategoryPanel BaseSheet = null!;
        internal AcLabel Label13 = null!;
        internal AcLabel StationNoLabel = null!;
        internal AcLabel Label2 = null!;
        internal AcLabel Label3 = null!;
        internal AcLabel Label4 = null!;
        internal AcLabel Label5 = null!;
        internal AcLabel Label6 = null!;
        internal AcLabel Label7 = null!;
        internal AcLabel DeviationReferenceLabel = null!;
        internal AcLabel PermissionDateLabel = null!;
        internal AcLabel TypeLabel = null!;
        /// <summary>
        /// These header boxes are bound to columns of the processes row through DataField.
        /// ShowHeader also copies the row into them by hand, and SaveHeader compares their values
        /// against that row to decide which columns to write.
        /// </summary>
        internal AcDBEdit StationNoBox = null!;
        internal AcDBEdit StationRevBox = null!;
        internal AcDBEdit StationNameBox = null!;
        internal AcDBDatePicker StationCreatedAtBox = null!;
        internal AcDBEdit StationCreatedByBox = null!;
        internal AcDBDatePicker StationUpdatedAt = null!;
        internal AcDBEdit StationUpdatedBy = null!;
        /// <summary>
        /// Flag checkboxes for five processes columns. SaveHeader writes a flag only when its
        /// checked state differs from the current value in the row.
        /// </summary>
        internal AcDBCheckBox UseGlovesBox = null!;
        internal AcDBCheckBox UseShoesBox = null!;
        internal AcDBCheckBox UseGlassesBox = null!;
        internal AcDBCheckBox ESDProtectionBox = null!;
        internal AcDBCheckBox ChemicalsBox = null!;
        internal AcButton RemoveProgramButton = null!;
        internal AcButton InsertProgramButton = null!;
        /// <summary>
        /// Shows the process_programs rows of the open station. DeleteProgram maps this grid's
        /// current row index straight onto _mprgSet, so the grid is expected to keep the table's
        /// row order.
        /// </summary>
        internal AcDBGrid ProgramGrid = null!;
        internal AcDBEdit DeviationReferenceBox = null!;
        internal AcDBDatePicker PermissionDateBox = null!;
        /// <summary>
        /// The item index of this combo is turned into a type key through _typeKeys. LoadTypeItems
        /// replaces the two items set in BuildControls once a connector is set.
        /// </summary>
        internal AcDBComboBox TypeBox = null!;
        internal System.Windows.Forms.ImageList ImageLst = null!;
        internal AcButton CollapseAllButton = null!;

        /// <summary>
        /// _msSet holds the single processes row of the open station, _mprgSet its process_programs
        /// rows, and _mpSet its work steps plus one 0/1 column per program. Null means no record is
        /// open. SetConnector and CloseRecord reset all three, and DataGridChange fills them again.
        /// </summary>
        private DataTable? _msSet;
        private DataTable? _mprgSet;
        private DataTable? _mpSet;
        /// <summary>
        /// Count of the fixed step columns added in the constructor. Every column at or past this
        /// index is a program column, which UpdateProgramColumns rebuilds and StepGridCellClick
        /// treats as an assignment toggle.
        /// </summary>
        private int _defaultStepCols;
        /// <summary>
        /// AddFilters stores the filter captions here so that Load can read their current values
        /// back from FilterFrame_ under the same names.
        /// </summary>
        private string _searchFilterName;
        private string _typeFilterName;
        /// <summary>
        /// The search text of the last Load. DataGridDrawText highlights it in the cells, and an
        /// empty value turns the highlighting off.
        /// </summary>
        private string _searchBoxText;
        /// <summary>
        /// Toggle state of the step panel. _stepHeight keeps the panel's height from the first
        /// click, so each toggle switches between that height and twice that height instead of
        /// compounding.
        /// </summary>
        private bool _stepExtended;
        private int _stepHeight;
        /// <summary>
        /// Keeps AddFilters to a single run, so reconnecting does not register the three filters a
        /// second time.
        /// </summary>
        private bool _filtersAdded;

        // workplace editor state
        private bool _permissionDateWasNull;
        /// <summary>
        /// The permission date as ShowHeader displayed it, truncated to the day. SaveHeader writes
        /// permission_date only when the picker's day differs, so a date the user never touched,
        /// including a NULL one, is not written back.
        /// </summary>
        private DateTime _permissionDateShown;
        /// <summary>
        /// The comment exactly as loaded, and whether it began as RTF. SaveHeader compares
        /// CommentValue against this text, and CommentValue reads the box back in the same format.
        /// </summary>
        private string _commentShown;
        private bool _commentIsRtf;
        /// <summary>
        /// Type keys kept parallel to TypeBox.Items: item i shows the name of the key at
        /// _typeKeys[i]. LoadTypeItems clears and fills both lists together so their indexes stay
        /// aligned.
        /// </summary>
        private readonly List<int> _typeKeys = new();

        /// <summary>
        /// EditorSource is bound to _msSet by LoadHeader, ProgramSource to _mprgSet by
        /// LoadPrograms, and StepSource to _mpSet by LoadSteps. CloseRecord unbinds all three, and
        /// SetEditing switches their AutoEdit.
        /// </summary>
        private readonly AcDataSource EditorSource = new();
        private readonly AcDataSource ProgramSource = new();
        private readonly AcDataSource StepSource = new();

        // context menus and their items
        private readonly AcContextMenu _dataMenu = new();
        /// <summary>
        /// _stepMenu is attached to StepGrid. ProcessCmdKey also scans its items, so their shortcut
        /// keys work while the step grid has focus even when the menu is closed.
        /// </summary>
        private readonly AcContextMenu _stepMenu = new();
        private readonly AcMenuItem _createAreaItem = new() { Text = Base.Res.Term.Area };
        private readonly AcMenuItem _createStationItem = new() { Text = Base.Res.Term.Station };
        private readonly AcMenuItem _duplicateStationItem = new() { Text = Base.Res.Term.Duplicate };
        private readonly AcMenuItem _approveStationItem = new() { Text = Base.Res.Term.Release2 };
        private readonly AcMenuItem _modifyStationItem = new() { Text = Base.Res.Command.Edit2 };
        private readonly AcMenuItem _deleteStationItem = new() { Text = Base.Res.Command.Delete };
        private readonly AcMenuItem _expandAllItem = new() { Text = Base.Res.Term.ExpandArea };
        private readonly AcMenuItem _toggleProcessItem = new() { Text = Base.Res.Term.Visible };
        private readonly AcMenuItem _moveProcessItem = new() { Text = Base.Res.Term.Move };
        private readonly AcMenuItem _reviseStationItem = new() { Text = Base.Res.Term.CreateRevision };
        private readonly AcMenuItem _carryOverItem = new() { Text = Base.Res.Command.CreateRevisionFrom };
        private readonly AcMenuItem _editStepItem = new() { Text = Base.Res.Command.Edit2 };
        private readonly AcMenuItem _createStepItem = new() { Text = Base.Res.Term.Create };
        private readonly AcMenuItem _deleteStepItem = new() { Text = Base.Res.Command.Delete };
        private readonly AcMenuItem _copyStepItem = new() { Text = Base.Res.Term.Copy };
        private readonly AcMenuItem _insertStepItem = new() { Text = Base.Res.Command.Paste };
        private readonly AcMenuItem _moveStepUpItem = new() { Text = Base.Res.Term.MoveUp };
        private readonly AcMenuItem _moveStepDownItem = new() { Text = Base.Res.Term.MoveDown };
        private readonly AcMenuItem _resortStepItem = new() { Text = Base.Res.Term.ReSort };
        private readonly AcMenuItem _refreshStepItem = new() { Text = Base.Res.Command.Refresh };
        private readonly AcMenuItem _duplicateStepItem = new() { Text = Base.Res.Term.Duplicate };

        /// <summary>
        /// Order matters here. BuildControls has to run first because every later statement,
        /// including the menu wiring, refers to controls it creates. The header starts read-only
        /// until SetEditing turns it on.
        /// </summary>
        public WorkModule() {
            _searchFilterName = "";
            _typeFilterName = "";
            _searchBoxText = "";
            _commentShown = "";

            // BuildMenus sets DataGrid.ContextMenuStrip, so it must follow BuildControls, which
            // creates DataGrid.
            BuildControls();
            WireGridView();
            BuildMenus();

            // control initialization
            DataGrid.Options =
                TreeGridOptions.toShowRoot | TreeGridOptions.toTreeLines | TreeGridOptions.toButtons |
                TreeGridOptions.toHotTrack;
            // DataGridGetValue fills the tree by column index: index 0 holds number and
            // description, index 1 the revision. DataGridResize keeps column 0 filling whatever
            // width column 1 leaves.
            DataGrid.AddColumn(Base.Res.Term.Description2, 480, default, AcControlOptions.None);
            DataGrid.AddColumn(Base.Res.Term.Revision, 80);

            // setup grids
            Base.DbBinding.SingleColumn(ProgramGrid, "program_no", 132);
            // ProgramGrid shows just the program_no column; LoadPrograms later puts the station's
            // rows into ProgramSource.
            ProgramGrid.DataSource = ProgramSource;

            StepGrid.ControlOptions |=  AcControlOptions.coResize | AcControlOptions.coRowSelect | AcControlOptions.coMultiSelect; // Kopieren takes the selected rows
            // The four fixed step columns. Program columns are appended after them by
            // UpdateProgramColumns and are named after the program number.
            StepGrid.AddColumn("Nr.", "no", 90);
            StepGrid.AddColumn(Base.Res.Term.Description2, "name", 480);
            // The photo column is an editable checkbox bound to show_photo, unlike the read-only
            // count and program columns.
            StepGrid.AddColumn(Base.Res.Term.Photo, "show_photo", 60, "", HorizontalAlignment.Center, AcControlOptions.coCheckBox);
            StepGrid.AddColumn("Cs", "class_count", 60, "", HorizontalAlignment.Right, AcControlOptions.coCheckBox | AcControlOptions.coReadOnly); // a count, not a field of process_steps
            // Captured right after the four fixed columns, so this is 4. A station with programs A
            // and B then gets its program columns at indexes 4 and 5.
            _defaultStepCols = StepGrid.Columns.Count;
            StepGrid.DataSource = StepSource;
            StepGrid.ContextMenuStrip = _stepMenu;

            // event handlers
            DataGrid.OnChange += (_, _) => DataGridChange();
            // The tree grid asks for cell text, text drawing and images through these callbacks,
            // so its WorkData nodes carry no display strings of their own.
            DataGrid.OnGetValue += DataGridGetValue;
            DataGrid.OnDrawText += DataGridDrawText;
            DataGrid.OnGetImageIndex += DataGridGetImageIndex;
            // A mouse-up over empty space clears the focus; a change of focus runs DataGridChange,
            // which opens or closes the editor.
            DataGrid.MouseUp += (_, e) => DataGridMouseUp(e);
            DataGrid.Resize += (_, _) => DataGridResize();
            // A cell click inside a program column toggles that program's assignment;
            // double-clicking a row opens the step dialog.
            StepGrid.CellClick += (_, e) => StepGridCellClick(e);
            StepGrid.CurrentCellChanged += (_, _) => RefreshExtraPage(); // the media page shows the current step's photo
            StepGrid.DoubleClick += (_, _) => StepGridDblClick();
            ExtendStepPanel.Click += (_, _) => ExtendStepPanelClick();

            // These buttons change the program list of the open station, and each handler returns
            // early unless editing is on.
            RemoveProgramButton.Click += (_, _) => DeleteProgram();
            InsertProgramButton.Click += (_, _) => InsertProgramButtonClick();
            CollapseAllButton.Click += (_, _) => CollapseAllButtonClick();

            // No record is open yet, so the header fields start read-only.
            SetHeaderEnabled(false);
        }

        /// <summary>
        /// Builds the tree's data menu and the step grid's menu and connects every item to its
        /// handler. DataMenuPopup enables the data-menu items each time that menu opens, and
        /// ProcessCmdKey fires the step-menu shortcuts.
        /// </summary>
        private void BuildMenus() {
            // This submenu groups the two create items, for a new area and a new station.
            var newItem = new AcMenuItem("Neu");
            newItem.DropDownItems.Add(_createAreaItem);
            newItem.DropDownItems.Add(_createStationItem);
            _dataMenu.Items.AddRange(new ToolStripItem[] {
                newItem,
                _duplicateStationItem, new AcMenuSeparator(),
                _approveStationItem, _modifyStationItem, _deleteStationItem, new AcMenuSeparator(),
                _expandAllItem, _toggleProcessItem, new AcMenuSeparator(),
                _moveProcessItem, _reviseStationItem, _carryOverItem
            });
            // The data menu belongs to the tree grid; its items act on the focused node through
            // CurrentData.
            DataGrid.ContextMenuStrip = _dataMenu;
            // Opening recomputes which items are enabled for the focused node, just before the
            // menu appears.
            _dataMenu.Opening += (_, _) => DataMenuPopup();
            _createAreaItem.Click += (_, _) => CreateAreaItemClick();
            _createStationItem.Click += (_, _) => CreateStationClick();
            _duplicateStationItem.Click += (_, _) => DuplicateStationItemClick();
            _approveStationItem.Click += (_, _) => ApproveStationClick();
            _modifyStationItem.Click += (_, _) => ModifyRecord();
            _deleteStationItem.Click += (_, _) => DeleteStationClick();
            _expandAllItem.Click += (_, _) => ExpandAllItemClick();
            _moveProcessItem.Click += (_, _) => MoveProcessItemClick();
            _reviseStationItem.Click += (_, _) => ReviseStationItemClick();
            _carryOverItem.Click += (_, _) => CarryOverFromItmClick();

            // These items sit at the top level of _stepMenu, where ProcessCmdKey looks for
            // shortcut keys; an item nested in a submenu would not be found there.
            _stepMenu.Items.AddRange(new ToolStripItem[] {
                _editStepItem, _createStepItem, _deleteStepItem, new AcMenuSeparator(),
                _copyStepItem, _insertStepItem, new AcMenuSeparator(),
                _moveStepUpItem, _moveStepDownItem, new AcMenuSeparator(),
                _resortStepItem, _refreshStepItem, _duplicateStepItem
            });
            _editStepItem.Click += (_, _) => EditStep();
            _createStepItem.Click += (_, _) => CreateStep();
            _deleteStepItem.Click += (_, _) => DeleteStepClick();
            _copyStepItem.Click += (_, _) => CopyStepClick();
            _insertStepItem.Click += (_, _) => InsertStepClick();
            _moveStepUpItem.Click += (_, _) => MoveStepUpClick();
            _moveStepDownItem.Click += (_, _) => MoveStepDownClick();
            _resortStepItem.Click += (_, _) => ResortStepClick();
            // Refresh simply reruns LoadSteps for the open station and does nothing when no record
            // is open.
            _refreshStepItem.Click += (_, _) => LoadSteps();
            _duplicateStepItem.Click += (_, _) => DuplicateStepClick();

            // These shortcuts are matched by ProcessCmdKey against the full key data. For example,
            // Ctrl+C in the step grid runs CopyStepClick.
            _editStepItem.ShortcutKeys = Keys.Control | Keys.Enter;
            _createStepItem.ShortcutKeys = Keys.Control | Keys.Insert;
            _deleteStepItem.ShortcutKeys = Keys.Control | Keys.Delete;
            _copyStepItem.ShortcutKeys = Keys.Control | Keys.C;
            _insertStepItem.ShortcutKeys = Keys.Control | Keys.V;
            _moveStepUpItem.ShortcutKeys = Keys.Control | Keys.O;
            _moveStepDownItem.ShortcutKeys = Keys.Control | Keys.L;
            _refreshStepItem.ShortcutKeys = Keys.F8;
            _duplicateStepItem.ShortcutKeys = Keys.Control | Keys.D;
        }

        /// <summary>
        /// The WorkData of the focused node, or null when nothing is focused.
        /// </summary>
        private WorkData? CurrentData => DataOf(DataGrid.FocusedNode);

        /// <summary>
        /// Gives null for a null node and for a node whose data is not WorkData, so callers only
        /// need a single null check.
        /// </summary>
        private WorkData? DataOf(TreeGridNode? node) => node == null ? null : DataGrid.GetNodeData(node) as WorkData;

        /// <summary>
        /// Gives 0 when nothing is focused or the focus is an area, and the processes id for
        /// stations and revisions. RefreshExtraPage passes this value on as a string, so an area
        /// loads the object and history frames with "0".
        /// </summary>
        public override object? RecordId {
            get {
                var data = CurrentData;
                return data == null || data.NodeType == StationNodeType.ntArea ? 0 : data.Id;
            }
        }

        /// <summary>
        /// Describes the module to its host. The table is processes, and there are two views: view
        /// 0 adds no condition, and view 1 adds a condition on processes.active. Any other query
        /// gives null.
        /// </summary>
        public override object? GetInfo(Base.ModuleInfo info, int index) {
            return info switch {
                Base.ModuleInfo.miModuleID => 9,
                Base.ModuleInfo.miModuleName => "Station",
                Base.ModuleInfo.miModuleCaption => Base.Res.Term.Workplace,
                Base.ModuleInfo.miTableName => "processes",
                Base.ModuleInfo.miSupportsFilter => true,
                Base.ModuleInfo.miSupportsObject => true,
                Base.ModuleInfo.miSupportsHistory => true,
                Base.ModuleInfo.miSupportsImage => true,
                Base.ModuleInfo.miSupportsGroup => false,
                Base.ModuleInfo.miViewCount => 2,
                Base.ModuleInfo.miViewDefaultIndex => -1,
                Base.ModuleInfo.miViewName => index switch {
                    0 => DalreTec.Base.Res.Term.All,
                    1 => DalreTec.Base.Res.Term.Active3,
                    _ => ""
                },
                Base.ModuleInfo.miViewSql => index switch {
                    1 => "processes.active <= " + Connector.VarToSql(1),
                    _ => ""
                },
                _ => null
            };
        }

        /// <summary>
        /// The base connector is set first, and the step writer is registered before the null
        /// check, so it runs for a disconnect as well. Only a real connector clears the editor
        /// tables, adds the filters once, and reloads the type list.
        /// </summary>
        protected override void SetConnector(Connector? connector) {
            base.SetConnector(connector);
            UseWriter(StepSource, "process_steps", "id");
            if (connector == null) {
                return;
            }
            // drop the editor sources, then add the filters once
            _msSet = null;
            _mprgSet = null;
            _mpSet = null;
            if (!_filtersAdded) {
                _filtersAdded = true;
                AddFilters();
            }
            // Needs a live connector to query generics, which is why it comes after the null
            // check.
            LoadTypeItems();
        }

        /// <summary>
        /// Registers three filters that take a :p1 parameter: number LIKE, name LIKE, and type
        /// equals. The type filter offers the TypeListSql rows as a list shown as integers. Load
        /// reads the second and third back by their stored captions.
        /// </summary>
        private void AddFilters() {
            AddFilter("Nr.", "no LIKE :p1");
            _searchFilterName = "Suchbegriff";
            AddFilter(_searchFilterName, "(name LIKE :p1)");
            _typeFilterName = "Dokument-Typ";
            AddFilter(_typeFilterName, "type = :p1", TypeListSql(), null, DX_DisplayFormat.dfInteger);
        }

        /// <summary>
        /// The same query feeds both the type filter and TypeBox, so both offer the same key/name
        /// pairs. They are ordered by the generics number, and KeyField and ListField are the
        /// column aliases both consumers read.
        /// </summary>
        private static string TypeListSql() {
            return "SELECT no AS KeyField, name AS ListField FROM generics" +
                   " WHERE (table_name = " + Connector.VarToSql("processes") + ")" +
                   " AND (field_name = " + Connector.VarToSql("type") + ") ORDER BY no;";
        }

        /// <summary>
        /// Fills TypeBox with "name=key" items, the name-value form TypeBox.ItemKind is set to, and
        /// records each key in _typeKeys at the same index. For example, a row with no 2 and name N
        /// gives the item "N=2", with _typeKeys[i] set to 2.
        /// </summary>
        private void LoadTypeItems() {
            TypeBox.Items.Clear();
            _typeKeys.Clear();
            DataTable table = Connector!.OpenQuery(TypeListSql());
            foreach (DataRow row in table.Rows) {
                _typeKeys.Add(Pv.Int(row["KeyField"]));
                TypeBox.Items.Add(Pv.Str(row["ListField"]) + "=" + Pv.Int(row["KeyField"]));
            }
        }

        /// <summary>
        /// Rebuilds the tree from the database, then applies the search text and document type
        /// currently set in the filter frame. The filter argument is not read; the filter frame
        /// values are used instead.
        /// </summary>
        public override void Load(string? filter) {
            ClearGrid();
            if (Connector == null) {
                return;
            }
            // BeginUpdate and EndUpdate bracket the three tree passes, and the finally block ends
            // the update even when LoadTree throws.
            DataGrid.BeginUpdate();
            try {
                LoadTree();
            } finally {
                DataGrid.EndUpdate();
            }
            // The filter values are read after the tree exists, because CountNodes walks its
            // nodes. The search text also stays in _searchBoxText for DataGridDrawText.
            _searchBoxText = Pv.Str(FilterFrame_.GetValue(_searchFilterName));
            int docType = Pv.Int(FilterFrame_.GetValue(_typeFilterName));
            // The search text is lowercased once here, and CountNodes lowercases each node's
            // number and description to match it, which makes the search case-insensitive.
            CountNodes(DataGrid.GetFirst(), _searchBoxText.ToLowerInvariant(), docType);
            // Areas are expanded only when a search text or a type above 0 is set; without a
            // filter, every area collapses.
            ToggleNodes(DataGrid.GetFirst(), _searchBoxText != "" || docType > 0);
        }

        // areas first, stations (and revisions) attached below their parent
        private void LoadTree() {
            // Areas and stations are kept in separate maps by id, because the two tables number
            // their ids independently and could share values.
            var areaNodes = new Dictionary<int, TreeGridNode>();
            var stationNodes = new Dictionary<int, TreeGridNode>();

            // Ordered by name, so areas, and later the areas nested under each parent area, appear
            // alphabetically. Every area is first added at the top level with a null parent.
            DataTable areaSet = Connector!.OpenQuery("SELECT process_nodes.id, process_nodes.parent_id, process_nodes.no, process_nodes.name FROM process_nodes ORDER BY name;");
            foreach (DataRow row in areaSet.Rows) {
                int id = Pv.Int(row["id"]);
                areaNodes[id] = InsertData(null, StationNodeType.ntArea, ProcessType.ptUndefined, id,
                    Pv.Int(row["parent_id"]), DataStatus.dsOpened,
                    Pv.Str(row["no"]), "", Pv.Str(row["name"]));
            }
            // nested areas
            foreach (TreeGridNode child in areaNodes.Values) {
                WorkData childData = DataOf(child)!;
                if (childData.ParentId != 0 && areaNodes.TryGetValue(childData.ParentId, out TreeGridNode? parentArea)) {
                    DataGrid.MoveTo(child, parentArea, TreeGridAttachMode.amLastChild);
                }
            }

            // A failing station query or row is reported in a message and stops adding more
            // stations, but the areas and any stations already added stay in the tree.
            try {
                // Rows arrive by number ascending and, within one number, by revision descending.
                // They are appended in that order, which is the order siblings later keep under
                // their area or base station.
                DataTable stationSet = Connector!.OpenQuery("SELECT id, node_id, parent_id, status, type, permission_date, no, revision, name FROM processes ORDER BY no ASC, revision DESC;");
                foreach (DataRow row in stationSet.Rows) {
                    int id = Pv.Int(row["id"]);
                    int parentId = Pv.Int(row["parent_id"]); // zero for stations, > 0 for revisions
                    TreeGridNode? area;
                    // A failed lookup leaves area null, so the node is added at the top level.
                    // That is the case for revisions, whose node_id is 0, until the third pass
                    // moves them.
                    _ = areaNodes.TryGetValue(Pv.Int(row["node_id"]), out area); // zero for revisions
                    // A parent_id of 0 marks a station; any other value marks a revision of the
                    // station with that id.
                    StationNodeType nodeType = parentId == 0 ? StationNodeType.ntStation : StationNodeType.ntRevision;
                    stationNodes[id] = InsertData(area, nodeType, (ProcessType)Pv.Int(row["type"]),
                        id, parentId == 0 ? Pv.Int(row["node_id"]) : parentId, (DataStatus)Pv.Int(row["status"]), // a station's parent is its area, as for a new one
                        Pv.Str(row["no"]), Pv.Str(row["revision"]), Pv.Str(row["name"]));
                }
            } catch (Exception ex) {
                Base.Dialogs.DX_ShowError(string.Format(Base.Res.Message.ErrorWhileAssigningParentsTo, ex.Message));
            }

            // Third pass: each revision whose base station was loaded is moved under it. A base
            // with a revision still in the created state gets HasEditableChild set, which
            // DataGridGetImageIndex and the duplicate checks read.
            foreach (TreeGridNode child in stationNodes.Values) {
                WorkData stationData = DataOf(child)!;
                if (stationData.NodeType == StationNodeType.ntRevision && stationNodes.TryGetValue(stationData.ParentId, out TreeGridNode? baseStation)) {
                    DataGrid.MoveTo(child, baseStation, TreeGridAttachMode.amLastChild);
                    WorkData baseData = DataOf(baseStation)!;
                    if (stationData.State == DataStatus.dsCreated) {
                        baseData.HasEditableChild = true;
                    }
                }
            }
        }

        // every node is counted as 1 when it matches the filter, its ancestor areas add the counts
        private void CountNodes(TreeGridNode? node, string filter, int docType = 0) {
            while (node != null) {
                WorkData? data = DataOf(node);
                if (data != null) {
                    bool nameMatch = filter == "" ||
                        data.Nr.ToLowerInvariant().Contains(filter, StringComparison.Ordinal) ||
                        data.Description.ToLowerInvariant().Contains(filter, StringComparison.Ordinal);
                    bool typeMatch = docType == 0 || (int)data.DocType == docType;
                    // An empty filter matches every name, so with no type filter all visited nodes
                    // count 1 and stay visible.
                    data.Counter = nameMatch && typeMatch ? 1 : 0;
                    TreeGridNode? parent = node.Parent;
                    // The walk stops at the grid root or at the first ancestor that is not an
                    // area. Areas are visited before their children, so their own count is already
                    // set when the children add to it.
                    while (parent != null && parent != DataGrid.RootNode &&
                           DataOf(parent)?.NodeType == StationNodeType.ntArea) {
                        DataOf(parent)!.Counter += data.Counter;
                        parent = parent.Parent;
                    }

                    if (data.NodeType == StationNodeType.ntArea) {
                        CountNodes(DataGrid.GetFirstChild(node), filter, docType);
                    }
                }

                node = node.NextSibling;
            }
        }

        /// <summary>
        /// Hides every visited node whose Counter is 0 and recurses into areas only, so the
        /// revisions below stations keep their visibility. The expand flag is passed down unchanged
        /// to nested areas.
        /// </summary>
        private void ToggleNodes(TreeGridNode? node, bool expand) {
            while (node != null) {
                WorkData? data = DataOf(node);
                if (data != null) {
                    DataGrid.SetIsVisible(node, data.Counter > 0);
                    if (data.NodeType == StationNodeType.ntArea) {
                        DataGrid.SetExpanded(node, expand && data.Counter > 0); // expand only when a Filter is set
                        ToggleNodes(DataGrid.GetFirstChild(node), expand);
                    }
                }

                node = node.NextSibling;
            }
        }

        /// <summary>
        /// Creates the WorkData for one node and adds it as the last child of parent; LoadTree
        /// passes null for nodes that start at the top level. With focused set, the new node also
        /// becomes the focused and selected node.
        /// </summary>
        private TreeGridNode InsertData(TreeGridNode? parent, StationNodeType nodeType, ProcessType docType, int id,
                                        int parentId, DataStatus status, string no, string rev, string name,
                                        bool hasEditableChild = false, bool focused = false) {
            var node = DataGrid.AddChild(parent, new WorkData {
                NodeType = nodeType,
                DocType = docType,
                Id = id,
                ParentId = parentId,
                State = status,
                Nr = no,
                Revision = rev,
                Description = name,
                HasEditableChild = hasEditableChild
            });
            if (focused) {
                DataGrid.FocusedNode = node;
                DataGrid.SetSelected(node, true);
            }
            return node;
        }

        // attach a single station or revision read from the database
        private TreeGridNode? InsertDataFromDb(TreeGridNode? parent, StationNodeType nodeType, int id) {
            DataTable set = Connector!.OpenQuery("SELECT processes.* FROM processes WHERE (processes.id = " + Connector.VarToSql(id) + ")");
            if (set.Rows.Count == 0) {
                return null;
            }
            DataRow row = set.Rows[0];
            return InsertData(parent, nodeType, (ProcessType)Pv.Int(row["type"]), id, Pv.Int(row["parent_id"]),
                (DataStatus)Pv.Int(row["status"]), Pv.Str(row["no"]), Pv.Str(row["revision"]), Pv.Str(row["name"]),
                focused: true);
        }

        /// <summary>
        /// Walks the tree in GetNext order and returns the first node whose id and node type both
        /// match. Ids of 0 or below return null without a walk.
        /// </summary>
        private TreeGridNode? FindNodeById(int id, StationNodeType nodeType) {
            if (id <= 0) {
                return null;
            }
            TreeGridNode? node = DataGrid.GetFirst();
            while (node != null) {
                if (DataOf(node) is { } data && data.Id == id && data.NodeType == nodeType) { // areas and stations count their ids apart
                    return node;
                }
                node = DataGrid.GetNext(node);
            }
            return null;
        }

        // a new focus opens the record's sub tables, areas only show the grid
        private void DataGridChange() {
            CloseRecord();
            WorkData? data = CurrentData;
            // An area or an empty focus leaves the tables closed and hides the three editor
            // panels.
            if (data == null || data.NodeType == StationNodeType.ntArea) {
                SetEditorPanelsVisible(false);
                return;
            }
            SetEditorPanelsVisible(true);
            LoadHeader(data.Id);
            UpdateProgramColumns();
            LoadPrograms(data.Id);
            LoadSteps();
        }

        private void SetEditorPanelsVisible(bool visible) {
            InfoPanel.Visible = visible;
            StepSheet.Visible = visible;
            BaseSheet.Visible = visible;
        }

        // column 0 = number and description (areas: the name only), column 1 = revision
        private void DataGridGetValue(TreeGrid sender, int column, object nodeData, ref object? value) {
            // Nodes without WorkData show empty text in every column.
            if (nodeData is not WorkData data) {
                value = "";
                return;
            }
            // For example, a station with number 010 and description Assembly shows "010 -
            // Assembly" in column 0 and its revision in column 1; columns past 1 stay empty.
            value = column switch {
                0 => data.NodeType == StationNodeType.ntArea ? data.Description : data.Nr + " - " + data.Description,
                1 => data.Revision,
                _ => ""
            };
        }

        // map the node to its image; special instructions use the images shifted by 4
        private void DataGridGetImageIndex(TreeGrid sender, TreeGridNode node, int column, ref int imageIndex) {
            // -1 means no image. That is what column 1 gets, as do nodes without WorkData, and
            // every node when the grid has no image list.
            imageIndex = -1;
            if (DataGrid.Images == null || column != 0 || node.GetData() is not WorkData data) {
                return;
            }
            // Examples: an area gets image 0; a station gets 1, or 3 when created or holding a
            // created revision; a revision gets 2, or 4 when created. For the special type every
            // station and revision index moves up by 4, so a special station with a created
            // revision gets 7.
            int specialOffset = data.DocType == ProcessType.ptSpecial ? 4 : 0;
            switch (data.NodeType) {
                case StationNodeType.ntArea:
                    imageIndex = 0;
                    break;
                case StationNodeType.ntStation:
                    imageIndex = data.State == DataStatus.dsCreated || data.HasEditableChild ? 3 + specialOffset : 1 + specialOffset;
                    break;
                case StationNodeType.ntRevision:
                    imageIndex = data.State == DataStatus.dsCreated ? 4 + specialOffset : 2 + specialOffset;
                    break;
            }
        }

        /// <summary>
        /// Paints a yellow box behind the first case-insensitive occurrence of the search text in
        /// the cell. defaultDraw stays true, so the grid still draws the text itself.
        /// </summary>
        private void DataGridDrawText(TreeGrid sender, Graphics canvas, TreeGridNode node, int column, string text,
                                      Rectangle cellRect, ref bool defaultDraw) {
            defaultDraw = true;
            if (_searchBoxText == "") {
                return;
            }
            int matchIndex = text.ToLowerInvariant().IndexOf(_searchBoxText.ToLowerInvariant(), StringComparison.Ordinal);
            if (matchIndex < 0) {
                return;
            }
            // The box starts after the measured width of the text before the match. For "010 -
            // Pump" and the search "pump", matchIndex is 6, so the box begins at the width of "010
            // - " and is as wide as "Pump".
            int textWidth = TextRenderer.MeasureText(text[..matchIndex], sender.Font).Width;
            int matchWidth = TextRenderer.MeasureText(text.Substring(matchIndex, _searchBoxText.Length), sender.Font).Width;
            canvas.FillRectangle(Brushes.Yellow, cellRect.Left + textWidth, cellRect.Top + 1, matchWidth, cellRect.Height - 1);
        }

        // deselects when the click missed every node
        private void DataGridMouseUp(MouseEventArgs e) {
            // A hit on a node leaves focus and selection to the grid's own click handling.
            if (DataGrid.GetNodeAt(e.X, e.Y) != null) {
                return;
            }
            DataGrid.FocusedNode = null;
            DataGrid.ClearSelection();
        }

        private void DataGridResize() {
            // The guard keeps the handler from indexing columns that are not there.
            if (DataGrid.Columns.Count < 2) {
                return;
            }
            // Column 0 takes whatever width column 1 leaves, so the revision column keeps its
            // width while the description grows and shrinks with the grid.
            DataGrid.Columns[0].Width = DataGrid.ClientSize.Width - DataGrid.Columns[1].Width;
        }

        // the data menu changes depending on the focused unit
        private void DataMenuPopup() {
            // Enabling rules: release only for a created station or revision; edit for areas,
            // stations and created revisions; revise and carry over only for released (open)
            // stations; create station, and move, for anything but a revision; duplicate for
            // anything but an area; delete for any focused node.
            WorkData? data = CurrentData;
            _approveStationItem.Enabled = data != null && data.NodeType != StationNodeType.ntArea && data.State == DataStatus.dsCreated;
            _modifyStationItem.Enabled = data != null && (data.NodeType != StationNodeType.ntRevision || data.State == DataStatus.dsCreated);
            _carryOverItem.Enabled = data != null && data.NodeType == StationNodeType.ntStation && data.State == DataStatus.dsOpened;
            _createStationItem.Enabled = data != null && data.NodeType != StationNodeType.ntRevision;
            _deleteStationItem.Enabled = data != null;
            _moveProcessItem.Enabled = data != null && data.NodeType != StationNodeType.ntRevision;
            _reviseStationItem.Enabled = data != null && data.NodeType == StationNodeType.ntStation && data.State == DataStatus.dsOpened;
            _duplicateStationItem.Enabled = data != null && data.NodeType != StationNodeType.ntArea;
            _toggleProcessItem.Enabled = data != null;
            // The checked state of the visibility item mirrors the focused node's Active flag and
            // is left unchanged when nothing is focused.
            if (data != null) {
                _toggleProcessItem.Checked = data.Active;
            }
        }

        // refreshes the selected tab only
        private void RefreshExtraPage() {
            // A null RecordId becomes an empty string, and areas pass "0", so the object and
            // history frames load for record "0".
            string recordId = RecordId?.ToString() ?? "";
            if (ExtraPage.SelectedTab == ObjectPage) {
                ObjectFrame_.LoadData((int)ModuleId, recordId);
            } else if (ExtraPage.SelectedTab == HistoryPage) {
                HistoryFrame_.LoadData((int)ModuleId, recordId);
            } else if (ExtraPage.SelectedTab == MediaPage && Convert.ToBoolean(GetInfo(Base.ModuleInfo.miSupportsImage) ?? false)) {
                MediaFrame_.Load((int)GetImageId());
            }
        }

        /// <summary>
        /// Afterwards every editor action finds null tables and returns early until DataGridChange
        /// loads the next record.
        /// </summary>
        public override void CloseRecord() {
            _msSet = null;
            _mprgSet = null;
            _mpSet = null;
            EditorSource.Table = null;
            ProgramSource.Table = null;
            StepSource.Table = null;
        }

        /// <summary>
        /// Returns false, so ShowHeader and CommentValue fill and read the rich text box by hand
        /// rather than through binding.
        /// </summary>
        protected override bool BindRichFrames { get { return false; } }

        /// <summary>
        /// The base class is told first. The header controls follow the editing state even without
        /// an open record, but AutoEdit and the tree lock are only switched when a header table is
        /// loaded.
        /// </summary>
        protected override void SetEditing(bool value) {
            base.SetEditing(value);
            SetHeaderEnabled(value);
            if (_msSet == null) {
                return;
            }
            EditorSource.AutoEdit = value;
            ProgramSource.AutoEdit = value;
            StepSource.AutoEdit = value;
            // nodes cannot be moved or edited while editing a record
            DataGrid.Locked = value;
        }

        /// <summary>
        /// Text boxes are switched through ReadOnly, and the combo, date picker and checkboxes
        /// through Enabled. The created and updated fields never become editable here.
        /// </summary>
        private void SetHeaderEnabled(bool value) {
            StationNoBox.ReadOnly = !value;
            StationRevBox.ReadOnly = !value;
            StationNameBox.ReadOnly = !value;
            DeviationReferenceBox.ReadOnly = !value;
            TypeBox.Enabled = value;
            PermissionDateBox.Enabled = value;
            UseGlovesBox.Enabled = value;
            UseShoesBox.Enabled = value;
            UseGlassesBox.Enabled = value;
            ESDProtectionBox.Enabled = value;
            ChemicalsBox.Enabled = value;
            RichFrame_.RichBox.ReadOnly = !value;
        }

        // ----------------
        // workplace editor
        // ----------------

        private void LoadHeader(int id) {
            // The header is queried again by id rather than taken from the tree node, so the
            // editor always shows the row as stored. The bound source is refreshed before
            // ShowHeader copies the same row into the controls.
            _msSet = Connector!.OpenQuery("SELECT processes.* FROM processes WHERE (id = " + Connector.VarToSql(id) + ");");
            EditorSource.Table = _msSet;
            EditorSource.Refresh();
            ShowHeader();
        }

        private void ShowHeader() {
            // When the row is missing, for example because it was deleted elsewhere, the controls
            // keep whatever they showed before.
            if (_msSet == null || _msSet.Rows.Count == 0) {
                return;
            }
            DataRow row = _msSet.Rows[0];
            StationNoBox.Text = Pv.Str(row["no"]);
            StationRevBox.Text = Pv.Str(row["revision"]);
            StationNameBox.Text = Pv.Str(row["name"]);
            StationCreatedAtBox.Date = Pv.Date(row["created_at"]);
            StationCreatedByBox.Text = Pv.Str(row["created_by"]);
            StationUpdatedAt.Date = Pv.Date(row["updated_at"]);
            StationUpdatedBy.Text = Pv.Str(row["updated_by"]);
            UseGlovesBox.Checked = Pv.Flag(row["use_gloves"]);
            UseShoesBox.Checked = Pv.Flag(row["use_shoes"]);
            UseGlassesBox.Checked = Pv.Flag(row["use_glasses"]);
            ESDProtectionBox.Checked = Pv.Flag(row["use_esd_protection"]);
            ChemicalsBox.Checked = Pv.Flag(row["hazardous_chemicals"]);
            DeviationReferenceBox.Text = Pv.Str(row["permission_no"]);
            // Set from the raw column, so it is true only for a database NULL.
            _permissionDateWasNull = row["permission_date"] is DBNull;
            PermissionDateBox.Date = Pv.Date(row["permission_date"]).Date; // the picker drops the time
            _permissionDateShown = PermissionDateBox.Date.Date; // outside editing the bound picker keeps its field's value, empty for NULL
            // IndexOf gives -1 when the stored type is not among the loaded keys, and that index
            // is set on the combo as it is.
            int typeIndex = _typeKeys.IndexOf(Pv.Int(row["type"]));
            TypeBox.ItemIndex = typeIndex;
            // the comment may be plain text or RTF
            _commentShown = Pv.Str(row["comment"]);
            // Only a comment that starts with the RTF header is loaded as RTF; anything else,
            // including an empty comment, goes in as plain text. The flag is kept so that
            // CommentValue reads the box back in the format it was loaded in.
            _commentIsRtf = _commentShown.StartsWith("{\\rtf", StringComparison.Ordinal);
            if (_commentIsRtf) {
                RichFrame_.RichBox.Rtf = _commentShown;
            } else {
                RichFrame_.RichBox.Text = _commentShown;
            }
        }

        private string CommentValue() {
            // Returns RTF markup or plain text depending on how ShowHeader loaded the comment, so
            // the comparison in SaveHeader compares like with like.
            return _commentIsRtf ? RichFrame_.RichBox.Rtf : RichFrame_.RichBox.Text;
        }

        // only the fields that differ are written
        private void SaveHeader() {
            // Collects the changed columns into the parallel fields and values lists and issues a
            // single UPDATE by id. For example, editing only the name gives fields ["name"]. With
            // nothing changed it returns without writing or reloading.
            if (_msSet == null || _msSet.Rows.Count == 0) {
                return;
            }
            DataRow row = _msSet.Rows[0];
            int id = Pv.Int(row["id"]);
            List<string> fields = [];
            List<object> values = [];
            // Local helpers capture row and the two lists; each one adds its column only when the
            // control's value differs from the row's current version.
            void AddText(string field, string value) {
                if (value == Pv.Str(row[field, DataRowVersion.Current])) { // the bound controls hold their edits in the proposed version
                    return;
                }
                fields.Add(field);
                values.Add(value);
            }
            void AddFlag(string field, bool value) {
                if (value == Pv.Flag(row[field, DataRowVersion.Current])) {
                    return;
                }
                fields.Add(field);
                values.Add(Pv.SqlBool(value));
            }
            AddText("no", StationNoBox.Text);
            AddText("revision", StationRevBox.Text);
            AddText("name", StationNameBox.Text);
            AddText("permission_no", DeviationReferenceBox.Text);
            AddFlag("use_gloves", UseGlovesBox.Checked);
            AddFlag("use_shoes", UseShoesBox.Checked);
            AddFlag("use_glasses", UseGlassesBox.Checked);
            AddFlag("use_esd_protection", ESDProtectionBox.Checked);
            AddFlag("hazardous_chemicals", ChemicalsBox.Checked);
            // The type is written only for a valid combo index. An index of -1, or one past the
            // key list, leaves the stored type unchanged.
            if (TypeBox.ItemIndex >= 0 && TypeBox.ItemIndex < _typeKeys.Count && _typeKeys[TypeBox.ItemIndex] != Pv.Int(row["type", DataRowVersion.Current])) {
                fields.Add("type");
                values.Add(_typeKeys[TypeBox.ItemIndex]);
            }
            // an untouched NULL date stays NULL
            if (PermissionDateBox.Date.Date != _permissionDateShown) {
                fields.Add("permission_date");
                values.Add(PermissionDateBox.Date.Date);
            }
            // CommentValue is compared against the text as loaded, so a comment the user did not
            // touch is not written, even when the box would return it in a different form.
            if (CommentValue() != _commentShown) {
                fields.Add("comment");
                values.Add(CommentValue());
            }
            if (fields.Count == 0) {
                return;
            }
            // The reload that follows brings the stored values back into _msSet, the controls and
            // the saved date and comment, so SetValue then copies fresh data into the tree node.
            Connector!.DoUpdate("processes", fields, values, "id = " + Connector.VarToSql(id));
            LoadHeader(id);
        }

        // the programs sub table
        private void LoadPrograms(int stationId) {
            // Loads every program row of the station into _mprgSet and binds it to ProgramSource,
            // which ProgramGrid displays.
            _mprgSet = Connector!.OpenQuery("SELECT process_programs.* FROM process_programs WHERE (process_programs.process_id = " + Connector.VarToSql(stationId) + ");");
            ProgramSource.Table = _mprgSet;
            ProgramSource.Refresh();
        }

        // the work step grid: one MAX() column per assigned program
        private void LoadSteps() {
            // The program list is queried again rather than taken from _mprgSet, so the pivot
            // columns match the database after a program has been added or removed.
            if (Connector == null || _msSet == null || _msSet.Rows.Count == 0) {
                return;
            }
            int stationId = Pv.Int(_msSet.Rows[0]["id"]);
            DataTable programSet = Connector.OpenQuery("SELECT * FROM process_programs WHERE process_id = " + Connector.VarToSql(stationId));
            System.Text.StringBuilder sql = new();
            sql.Append("SELECT ")
                .Append("process_steps.id, ")
                .Append("process_steps.process_id, ")
                .Append("process_steps.media_id, ")
                .Append("process_steps.no, ")
                .Append("process_steps.name, ")
                .Append("process_steps.frequency, ")
                .Append("process_steps.method, ")
                .Append("process_steps.checks, ")
                .Append("process_steps.photo_comment, ")
                .Append("process_steps.show_photo, ")
                .Append("process_steps.comment, ")
                .Append("(SELECT COUNT(*) FROM process_step_controls WHERE (process_step_controls.step_id = process_steps.id)) AS class_count ");
            // One pivot column per program. MAX(IF(...)) over the grouped join gives 1 when any
            // joined row of the step has that program and 0 otherwise. For example, a step linked
            // to A and B gets A=1, B=1 and C=0.
            foreach (DataRow program in programSet.Rows) {
                string programNo = Pv.Str(program["program_no"]);
                // The alias is the program number inside double quotes, with backslashes and
                // double quotes escaped. It matches the FieldName that UpdateProgramColumns gives
                // the grid column.
                string alias = programNo.Replace("\\", "\\\\").Replace("\"", "\\\"");
                sql.Append(", MAX(IF(process_step_programs.program_no = " + Connector.VarToSql(programNo) + ", 1, 0)) AS \"" + alias + "\" ");
            }
            // The LEFT JOIN keeps steps without any program, which then show 0 in every program
            // column, and GROUP BY on the step id folds the joined rows back to one per step.
            // Steps are sorted by their number string.
            sql.Append("FROM process_steps LEFT JOIN process_step_programs ON process_steps.id = process_step_programs.step_id ")
               .Append("WHERE (process_steps.process_id = " + Connector.VarToSql(stationId) + ") ")
               .Append("GROUP BY process_steps.id ORDER BY process_steps.no;");
            _mpSet = Connector.OpenQuery(sql.ToString());
            StepSource.Table = _mpSet;
            StepSource.Refresh();
        }

        private void UpdateProgramColumns() {
            // Removes program columns from the last one down to _defaultStepCols, so each removal
            // leaves the lower indexes valid. With 6 columns and 4 fixed ones, columns 5 and then
            // 4 go. This happens even without a record, leaving just the fixed columns.
            for (int column = StepGrid.Columns.Count - 1; column >= _defaultStepCols; column--) {
                StepGrid.Columns.RemoveAt(column);
            }
            if (Connector == null || _msSet == null || _msSet.Rows.Count == 0) {
                return;
            }
            DataTable programSet = Connector.OpenQuery("SELECT * FROM process_programs WHERE process_id = " + Connector.VarToSql(Pv.Int(_msSet.Rows[0]["id"])));
            // Adds one read-only checkbox column per assigned program, with the program number as
            // both caption and field name, in the same row order LoadSteps uses for its aliases.
            foreach (DataRow program in programSet.Rows) {
                string programNo = Pv.Str(program["program_no"]);
                StepGrid.AddColumn(programNo, programNo, 60, "", HorizontalAlignment.Center, AcControlOptions.coCheckBox | AcControlOptions.coReadOnly); // StepGridCellClick toggles the assignment
            }
        }

        /// <summary>
        /// Renames the focused area through an input box prefilled with its current name. An empty
        /// answer or an unchanged name ends without a write, and a name over 64 characters is
        /// rejected.
        /// </summary>
        private void EditArea() {
            WorkData? data = CurrentData;
            if (data == null || data.NodeType != StationNodeType.ntArea) {
                return;
            }
            string name = Microsoft.VisualBasic.Interaction.InputBox("Namen ändern", "DalreTec Automotive", data.Description, -1, -1);
            if (name == "" || name == data.Description) {
                return;
            }
            if (name.Length < 1 || name.Length > 64) {
                Base.Dialogs.DX_ShowError(Base.Res.Message.InvalidLengthOfTheName);
                return;
            }
            // The node data is changed before the database update, and the focused node is
            // repainted afterwards to show the new name.
            data.Description = name;
            Connector!.DoUpdate("process_nodes", new[] { "name" }, new object[] { name }, "id = " + Connector.VarToSql(data.Id));
            DataGrid.InvalidateNode(DataGrid.FocusedNode);
        }

        // areas are renamed; released stations open their created revision for editing
        protected override bool ModifyRecord() {
            // An area is renamed and leaves editing off, so false is returned. A station or
            // revision needs its header row loaded before editing can start.
            WorkData? data = CurrentData;
            if (data == null || Connector == null) {
                return false;
            }
            if (data.NodeType == StationNodeType.ntArea) {
                EditArea();
                return false;
            }
            if (_msSet == null || _msSet.Rows.Count == 0) {
                return false;
            }
            // A status other than 0 means the record is no longer in the created state. It can
            // only be edited through a created revision, counted here as a child row with status
            // 0.
            if (Pv.Int(_msSet.Rows[0]["status"]) != 0) {
                long count = Convert.ToInt64(Connector.GetCount("id", "processes", "(parent_id = " + Connector.VarToSql(data.Id) + ") AND (status = " + Connector.VarToSql(0) + ")") ?? 0);
                if (count == 0) {
                    Base.Dialogs.DX_ShowError(Base.Res.Message.ReleasedStationsCanNoLonger);
                    return false;
                }
                // otherwise select the first created revision
                DataGrid.SetExpanded(DataGrid.FocusedNode!, true);
                TreeGridNode? child = DataGrid.GetFirstChild(DataGrid.FocusedNode!);
                while (child != null && (DataOf(child) == null || DataOf(child)!.State != DataStatus.dsCreated)) {
                    child = child.NextSibling;
                }
                if (child == null) {
                    return false;
                }
                DataGrid.FocusedNode = child;
                DataGrid.SetSelected(child, true);
            }
            // Editing also needs user rights; setting Editing afterwards switches the header and
            // data sources through SetEditing.
            if (!UserHasRights(Base.ModuleRights.mrUser)) {
                return false;
            }
            Editing = true;
            return true;
        }

        protected override bool SaveRecord() {
            // Saves only the header through SaveHeader. The step and program actions of this class
            // write their changes to the database when they run.
            if (Connector == null || _msSet == null || _msSet.Rows.Count == 0) {
                return false;
            }
            SaveHeader();
            WorkData? data = CurrentData;
            if (data != null) {
                // Copies the reloaded row into the focused node, so the tree shows the new number,
                // revision and name without a reload.
                SetValue(data);
            }
            Editing = false;
            DataGrid.Invalidate();
            return true;
        }

        /// <summary>
        /// Copies id, status, type, number, revision and name from the open header row into the
        /// node data, then repaints the focused node.
        /// </summary>
        private void SetValue(WorkData data) {
            if (_msSet == null || _msSet.Rows.Count == 0) {
                return;
            }
            DataRow row = _msSet.Rows[0];
            data.Id = Pv.Int(row["id"]);
            data.State = (DataStatus)Pv.Int(row["status"]);
            data.DocType = (ProcessType)Pv.Int(row["type"]);
            data.Nr = Pv.Str(row["no"]);
            data.Revision = Pv.Str(row["revision"]);
            data.Description = Pv.Str(row["name"]);
            DataGrid.InvalidateNode(DataGrid.FocusedNode);
        }

        public override void UpdateItem() {
            WorkData? data = CurrentData;
            if (data != null) {
                SetValue(data);
            }
        }

        // the release is done from the context menu
        public override bool SetStatus(DataStatus status) {
            // Returns false for any status, so status changes through this call have no effect;
            // release runs through ApproveStationClick.
            return false;
        }

        // assigns the uploaded photo to the current work step
        public override bool SetImageId(uint imageId) {
            // Needs a connector and user rights, and a current step row to receive the image.
            if (Connector == null || !UserHasRights(Base.ModuleRights.mrUser)) {
                return false;
            }
            DataRow? step = CurrentStepRow();
            if (step == null) {
                return false;
            }
            // Writes the new media id to the database and to the cached step row, so GetImageId
            // returns it without reloading the steps.
            Connector.DoUpdate("process_steps", new[] { "media_id" }, new object[] { (int)imageId }, "id = " + Connector.VarToSql(Pv.Int(step["id"])));
            step["media_id"] = (int)imageId;
            return true;
        }

        /// <summary>
        /// Images belong to the current work step, not to the station; "0" is returned when no step
        /// row is current.
        /// </summary>
        protected override string GetImageParentId() {
            DataRow? step = CurrentStepRow();
            return step != null ? Pv.Str(step["id"]) : "0";
        }

        /// <summary>
        /// Gives 0 when no step row is current. RefreshExtraPage loads the media frame with this
        /// id.
        /// </summary>
        protected override uint GetImageId() {
            DataRow? step = CurrentStepRow();
            return step != null ? (uint)Pv.Int(step["media_id"]) : 0;
        }

        public override string GetGroupData(int index) {
            // Returns an empty string for any index; GetInfo also reports that grouping is not
            // supported.
            return "";
        }

        public override void DeleteRecord(object? sender) {
            // Deletion from the host goes through the same checks as the menu item, so areas,
            // stations and revisions follow the same rules.
            DeleteStationClick();
        }

        // new stations instead of new detail records
        protected override void InsertRecord() {
            CreateStationClick();
        }

        protected override void ViewBoxChanged() {
        }

        // ----------------
        // work step editor
        // ----------------

        private DataRow? CurrentStepRow() {
            // Treats grid row i as row i of _mpSet, so it depends on the grid showing the table
            // unsorted. An index out of range, or no current row, gives null.
            if (_mpSet == null) {
                return null;
            }
            int index = StepGrid.CurrentRow?.Index ?? -1;
            return index >= 0 && index < _mpSet.Rows.Count ? _mpSet.Rows[index] : null;
        }

        private int CurrentStepIndex() {
            // Returns the raw grid index, -1 with no current row, without checking it against
            // _mpSet; the move handlers do that check themselves.
            return StepGrid.CurrentRow?.Index ?? -1;
        }

        // selects a step by id right after the grid was rebuilt
        private void LocateStep(int id) {
            // Searches the reloaded table for the id and makes the first cell of that row current,
            // which also fires RefreshExtraPage. An id that is not found leaves the grid's own
            // current row.
            if (_mpSet == null) {
                return;
            }
            for (int row = 0; row < _mpSet.Rows.Count && row < StepGrid.Rows.Count; row++) {
                if (Pv.Int(_mpSet.Rows[row]["id"]) == id) {
                    StepGrid.CurrentCell = StepGrid.Rows[row].Cells[0];
                    return;
                }
            }
        }

        // the program columns toggle their assignment
        private void StepGridCellClick(DataGridViewCellEventArgs e) {
            // Header clicks (row -1) and the fixed columns are ignored, so only program columns
            // toggle anything.
            if (e.RowIndex < 0 || e.ColumnIndex < _defaultStepCols) {
                return;
            }
            // Toggling writes to the database at once, so it requires editing mode and a row that
            // exists in the loaded table.
            if (!Editing || Connector == null || _mpSet == null || e.RowIndex >= _mpSet.Rows.Count) {
                return;
            }
            DataRow row = _mpSet.Rows[e.RowIndex];
            int stepId = Pv.Int(row["id"]);
            string programNo = ((AcDBGridColumn)StepGrid.Columns[e.ColumnIndex]).FieldName;
            // The column's field name is the program number. A cell showing 0 inserts the link and
            // any other value deletes it. For example, a click on step 12 under program A showing
            // 0 inserts (12, 'A').
            string sql = Pv.Int(row[programNo]) == 0
                ? "INSERT INTO process_step_programs (step_id, program_no) VALUES (" + Connector.VarToSql(stepId) + ", " + Connector.VarToSql(programNo) + ")"
                : "DELETE FROM process_step_programs WHERE (process_step_programs.step_id = " + Connector.VarToSql(stepId) + ") AND (process_step_programs.program_no = " + Connector.VarToSql(programNo) + ")";
            try {
                // After the write the steps are reloaded so the pivot shows the new value, and the
                // same step is selected again. A failing statement shows the error text and leaves
                // the grid as it was.
                Connector.DoSql(sql);
                LoadSteps();
                LocateStep(stepId);
            } catch (Exception ex) {
                Base.Dialogs.DX_ShowError(string.Format(Base.Res.Message.TheProgramAssignmentCouldNot, ex.Message));
            }
        }

        /// <summary>
        /// Outside editing a double-click opens the step dialog read-only; while editing it opens
        /// the dialog for changes.
        /// </summary>
        private void StepGridDblClick() {
            if (!Editing) {
                ShowStep();
                return;
            }
            EditStep();
        }

        private void ExtendStepPanelClick() {
            // The first click stores the panel's height; each later click switches between that
            // height and twice that height. For a stored height H the panel becomes 2H, then H
            // again.
            if (_stepHeight == 0) {
                _stepHeight = StepSheet.Height;
            }
            _stepExtended = !_stepExtended;
            StepSheet.Height = _stepHeight + (_stepExtended ? _stepHeight : 0);
            ExtendStepPanel.Text = _stepExtended ? "▲" : "▼";
        }

        private void CollapseAllButtonClick() {
            DataGrid.BeginUpdate();
            try {
                // A null node collapses the whole tree, not just one branch.
                DataGrid.FullCollapse(null);
            } finally {
                DataGrid.EndUpdate();
            }
        }

        private void ExpandAllItemClick() {
            DataGrid.BeginUpdate();
            try {
                // Expands the branch below the focused node, inside BeginUpdate and EndUpdate.
                DataGrid.FullExpand(DataGrid.FocusedNode);
            } finally {
                DataGrid.EndUpdate();
            }
        }

        private void DeleteStationClick() {
            // Deletion needs leader rights.
            if (Connector == null || !UserHasRights(Base.ModuleRights.mrLeader)) {
                return;
            }
            TreeGridNode? node = DataGrid.FocusedNode;
            WorkData? data = CurrentData;
            if (node == null || data == null) {
                return;
            }
            if (data.NodeType == StationNodeType.ntArea) {
                // selected node is a folder
                long count = Convert.ToInt64(Connector.GetCount("*", "process_nodes", "parent_id = " + Connector.VarToSql(data.Id)) ?? 0)
                    + Convert.ToInt64(Connector.GetCount("*", "processes", "node_id = " + Connector.VarToSql(data.Id)) ?? 0); // its stations too
                if (count > 0) {
                    Base.Dialogs.DX_ShowError(Base.Res.Message.ThisFolderIsNotEmpty);
                    return;
                }
                if (Base.Dialogs.DX_ShowExclamation(Base.Res.Message.ThisFolderIsEmptyAnd) != DialogResult.Yes) {
                    return;
                }
                Connector.DoDeleteSql("process_nodes", new[] { "id" }, new object[] { data.Id });
                DataGrid.DeleteNode(node);
                return;
            }
            // Released stations are refused. Stations and revisions in the created state are
            // deleted after confirmation; in any other state nothing is deleted.
            if (data.NodeType == StationNodeType.ntStation && data.State == DataStatus.dsOpened) {
                Base.Dialogs.DX_ShowError(Base.Res.Message.ActiveStationsCannotSimplyBe);
                return;
            }
            if (data.NodeType == StationNodeType.ntStation || data.NodeType == StationNodeType.ntRevision) {
                // stations and revisions (documents) cannot be deleted when released
                if (data.State == DataStatus.dsCreated) {
                    if (Base.Dialogs.DX_ShowExclamation(Base.Res.Message.ThisStationIsNotReleased) != DialogResult.Yes) {
                        return;
                    }
                    // Removes the record's dependent rows first and then the processes row, before
                    // the node leaves the tree.
                    DeleteStationFromDB(data.Id, false);
                    // update parent data: could be the last open revision
                    if (node.Parent != null) {
                        WorkData? parent = DataOf(node.Parent);
                        if (parent != null && parent.NodeType == StationNodeType.ntStation) {
                            DataGrid.BeginUpdate();
                            try {
                                parent.HasEditableChild = false;
                            } finally {
                                DataGrid.EndUpdate();
                            }
                        }
                    }
                    DataGrid.DeleteNode(node);
                }
            }
        }

        /// <summary>
        /// Deletes dependent rows first: control links and program links of the station's steps
        /// through joins on process_steps, then the steps, the programs and the controls. With
        /// onlySubRecords false the processes row goes last. Callers have already checked
        /// Connector.
        /// </summary>
        private void DeleteStationFromDB(int stationId, bool onlySubRecords) {
            string id = Zentevik.Connector.Connector.VarToSql(stationId);
            Connector.DoSql("DELETE process_step_controls FROM process_step_controls INNER JOIN process_steps ON process_step_controls.step_id = process_steps.id WHERE (process_steps.process_id=" + id + ");");
            Connector.DoSql("DELETE process_step_programs FROM process_step_programs INNER JOIN process_steps ON process_step_programs.step_id = process_steps.id WHERE (process_steps.process_id = " + id + ");");
            Connector.DoSql("DELETE FROM process_steps WHERE (process_steps.process_id = " + id + ");");
            Connector.DoSql("DELETE FROM process_programs WHERE (process_programs.process_id = " + id + ");");
            Connector.DoSql("DELETE FROM process_controls WHERE (process_controls.process_id = " + id + ");");
            if (onlySubRecords) {
                return;
            }
            Connector.DoSql("DELETE FROM processes WHERE (processes.id = " + id + ")");
        }

        /// <summary>
        /// Asks for a name, prefilled with a default; a cancelled or empty answer ends without a
        /// change, and a name over 64 characters is rejected.
        /// </summary>
        private void CreateAreaItemClick() {
            if (Connector == null) {
                return;
            }
            string name = Microsoft.VisualBasic.Interaction.InputBox("Namen eingeben", "Neuen Bereich anlegen", "Neuer Bereich", -1, -1);
            if (name == "") {
                return;
            }
            if (name.Length < 1 || name.Length > 64) {
                Base.Dialogs.DX_ShowError(Base.Res.Message.InvalidLengthOfTheName);
                return;
            }
            // create an area either beside or below the focused node
            WorkData? data = CurrentData;
            TreeGridNode? parentNode;
            int parentId;
            // Under a focused area the new area becomes its child; beside a station it becomes the
            // station's sibling in the same area, since a station's ParentId is its area's id;
            // with a revision or nothing focused it goes to the top level with parent_id 0.
            if (data != null && data.NodeType == StationNodeType.ntArea) {
                parentNode = DataGrid.FocusedNode;
                parentId = data.Id;
            } else if (data != null && data.NodeType == StationNodeType.ntStation) {
                parentNode = DataGrid.FocusedNode?.Parent;
                parentId = data.ParentId;
            } else {
                parentNode = null;
                parentId = 0;
            }
            Connector.DoInsert("process_nodes",
                new[] { "parent_id", "name", "type" },
                new object[] { parentId, name, 0 });
            // The new id is read right after the insert, before any other statement, so it belongs
            // to this process_nodes row; the new node is then focused.
            int id = (int)Connector.GetLastAutoIncValue();
            InsertData(parentNode, StationNodeType.ntArea, ProcessType.ptDefault, id, parentId, DataStatus.dsOpened, "", "", name, focused: true);
        }

        private void CreateStationClick() {
            if (Connector == null || !UserHasRights(Base.ModuleRights.mrUser)) {
                return;
            }
            WorkData? data = CurrentData;
            TreeGridNode? area;
            // A station is created in the focused area, or in the area of the focused station. A
            // revision or an empty focus is refused with an error.
            if (data != null && data.NodeType == StationNodeType.ntArea) {
                area = DataGrid.FocusedNode;
            } else if (data != null && data.NodeType == StationNodeType.ntStation) {
                area = DataGrid.FocusedNode?.Parent;
            } else {
                Base.Dialogs.DX_ShowError(Base.Res.Message.StationsCanOnlyBeCreated);
                return;
            }
            // DataOf gives null when the focused station has no parent node with data, for example
            // a station at the top level, and that case is refused with the same error.
            WorkData? areaData = DataOf(area);
            if (areaData == null) {
                Base.Dialogs.DX_ShowError(Base.Res.Message.StationsCanOnlyBeCreated);
                return;
            }
            int nodeId = areaData.Id;
            // Inserts a created row (status 0) with placeholder number, revision "1" and a default
            // name, dated today and signed with the connector's user name.
            Connector.DoInsert("processes",
                new[] { "node_id", "no", "revision", "name", "status", "created_at", "created_by", "updated_at", "use_shoes", "use_gloves", "use_esd_protection" },
                new object[] { nodeId, "XX", "1", "Neue Station", 0, DateTime.Today, Connector.UserName, DateTime.Today, 255, 255, 255 });
            int id = (int)Connector.GetLastAutoIncValue();
            AddUpdate(id, ModuleId, DataStatus.dsCreated, ""); // the new station is not focused yet
            // The node is added focused and in the created state, and editing is switched on so
            // the placeholder header can be filled in at once.
            InsertData(area, StationNodeType.ntStation, ProcessType.ptDefault, id, nodeId, DataStatus.dsCreated,
                "XX", "1", "Neue Station", focused: true);
            Editing = true;
        }

        private void CreateStep() {
            // Requires editing mode and an open header row, whose id becomes the step's
            // process_id.
            if (!Editing || Connector == null || _msSet == null || _msSet.Rows.Count == 0) {
                return;
            }
            // Adds a step with placeholder number and name, then reloads the steps and selects the
            // new one using the id read right after the insert.
            Connector.DoInsert("process_steps",
                new[] { "process_id", "no", "name" },
                new object[] { Pv.Int(_msSet.Rows[0]["id"]), "XX", "Neuer Arbeitsschritt" });
            int id = (int)Connector.GetLastAutoIncValue();
            LoadSteps();
            LocateStep(id);
        }

        /// <summary>
        /// Opens the step dialog for the current step, with read-only off. Only when Execute
        /// returns true are the steps reloaded and the same step selected again.
        /// </summary>
        private void EditStep() {
            if (!Editing || _msSet == null || _msSet.Rows.Count == 0) {
                return;
            }
            DataRow? step = CurrentStepRow();
            if (step == null) {
                return;
            }
            int stationId = Pv.Int(_msSet.Rows[0]["id"]);
            int stepId = Pv.Int(step["id"]);
            using WorkStepEditor editor = new();
            editor.Connector = Connector;
            if (editor.Execute(stationId, stepId, false)) {
                LoadSteps();
                LocateStep(stepId);
            }
        }

        // the same dialog in show only mode
        private void ShowStep() {
            if (_msSet == null || _msSet.Rows.Count == 0) {
                return;
            }
            DataRow? step = CurrentStepRow();
            if (step == null) {
                return;
            }
            using WorkStepEditor editor = new();
            editor.Connector = Connector;
            editor.Execute(Pv.Int(_msSet.Rows[0]["id"]), Pv.Int(step["id"]), true);
        }

        private void DuplicateStepClick() {
            // Requires editing mode and at least one loaded step row.
            if (!Editing || _mpSet == null || _mpSet.Rows.Count <= 0) {
                return;
            }
            DuplicateStep();
        }

        /// <summary>
        /// Rereads the step from the database and inserts a copy numbered with "*" appended, so
        /// "020" becomes "020*". The copy starts with media_id 0, and its program links, controls
        /// and photo are copied next.
        /// </summary>
        private void DuplicateStep() {
            DataRow? step = CurrentStepRow();
            if (step == null || Connector == null) {
                return;
            }
            int stepId = Pv.Int(step["id"]);
            DataTable stepSet = Connector.OpenQuery("SELECT process_steps.* FROM process_steps WHERE (process_steps.id = " + Connector.VarToSql(stepId) + ")");
            if (stepSet.Rows.Count == 0) {
                Base.Dialogs.DX_ShowError(Base.Res.Message.WorkStepCouldNotBe);
                return;
            }
            DataRow row = stepSet.Rows[0];
            int stationId = Pv.Int(row["process_id"]);
            int mediaId = Pv.Int(row["media_id"]);
            // copy the work step
            Connector.DoInsert("process_steps",
                new[] { "process_id", "media_id", "no", "name", "checks", "frequency", "method", "show_photo", "photo_comment" },
                new object[] { Pv.Raw(row["process_id"]), 0, Pv.Str(row["no"]) + "*", Pv.Str(row["name"]), Pv.Raw(row["checks"]), Pv.Raw(row["frequency"]), Pv.Raw(row["method"]), Pv.Raw(row["show_photo"]), Pv.Raw(row["photo_comment"]) });
            int id = (int)Connector.GetLastAutoIncValue();
            // copy the program assignments, controls and the photo
            Connector.DoSql("INSERT INTO process_step_programs (step_id, program_no) SELECT " + Connector.VarToSql(id) + " AS step_id, process_step_programs.program_no FROM process_step_programs WHERE (process_step_programs.step_id = " + Connector.VarToSql(stepId) + ");");
            // Copies the station's controls linked to the old step into new rows, storing the old
            // control id in parent_id. The next statement uses that column to link the new step to
            // the copies.
            Connector.DoSql("INSERT INTO process_controls (process_id, parent_id, name, class, device, value, comment) SELECT " + Connector.VarToSql(stationId) + " AS process_id, id, name, class, device, value, comment FROM process_controls INNER JOIN process_step_controls ON process_controls.id = process_step_controls.control_id WHERE (process_step_controls.step_id = " + Connector.VarToSql(stepId) + ");");
            // Links the new step to the copied controls: each old link's control_id is matched to
            // a new control's parent_id within the same station. For example, an old link to
            // control 30 becomes a link to the copy whose parent_id is 30.
            Connector.DoSql("INSERT INTO process_step_controls (step_id, control_id) SELECT " + Connector.VarToSql(id) + " AS step_id, process_controls.id FROM process_step_controls INNER JOIN process_controls ON process_step_controls.control_id = process_controls.parent_id WHERE (process_step_controls.step_id = " + Connector.VarToSql(stepId) + ") AND (process_controls.process_id = " + Connector.VarToSql(stationId) + ");");
            // Only a step with a photo gets a new media row pointing at the new step. The new
            // step's media_id is then set to that row, and the image file is copied under the new
            // id.
            if (mediaId > 0) {
                Connector.DoSql("INSERT INTO media (parent_id, parent_type, file_name, keywords, date, user_name) SELECT " + Connector.VarToSql(id) + " AS parent_id, parent_type, file_name, keywords, date, user_name FROM media WHERE (media.id = " + Connector.VarToSql(mediaId) + ");");
                int newMediaId = (int)Connector.GetLastAutoIncValue();
                Connector.DoUpdate("process_steps", new[] { "media_id" }, new object[] { newMediaId }, "id = " + Connector.VarToSql(id));
                CopyMediaFile(mediaId, newMediaId);
            }
            LoadSteps();
            LocateStep(id);
        }

        // copies the photo to the new record's file name when none exists there yet
        private void CopyMediaFile(int fromId, int toId) {
            // Without a media path, nothing is copied.
            string? path = SettingsFile?.MediaPath;
            if (string.IsNullOrEmpty(path)) {
                return;
            }
            // The path is joined to the id without adding a separator, so MediaPath has to end
            // with one. For example, media id 17 becomes the file 17.jpg in that folder.
            string sourceFile = path + fromId + ".jpg";
            string targetFile = path + toId + ".jpg";
            try {
                // An existing target file is never overwritten, and any exception during the copy
                // is caught and ignored, leaving the database rows in place.
                if (System.IO.File.Exists(sourceFile) && !System.IO.File.Exists(targetFile)) {
                    System.IO.File.Copy(sourceFile, targetFile, false);
                }
            } catch (Exception) {
            }
        }

        private void DeleteStepClick() {
            // Requires editing mode and a current step; the step number appears in the
            // confirmation prompt.
            if (!Editing || Connector == null) {
                return;
            }
            DataRow? step = CurrentStepRow();
            if (step == null) {
                return;
            }
            string no = Pv.Str(step["no"]);
            if (Base.Dialogs.DX_ShowExclamation(string.Format(Base.Res.Message.DeleteWorkStepAreYou, no)) != DialogResult.Yes) {
                return;
            }
            int stepId = Pv.Int(step["id"]);
            int stationId = Pv.Int(step["process_id"]);
            // The step's control links are deleted first. Then every control of the station is
            // deleted, but only when no step of the station still links to any control; while one
            // link remains, all controls are kept.
            Connector.DoSql("DELETE FROM process_step_controls WHERE (step_id = " + Connector.VarToSql(stepId) + ");");
            Connector.DoSql("DELETE FROM process_controls WHERE (process_controls.process_id = " + Connector.VarToSql(stationId) + ") AND ((SELECT COUNT(*) FROM process_step_controls INNER JOIN process_steps ON process_step_controls.step_id = process_steps.id WHERE (process_steps.process_id = " + Connector.VarToSql(stationId) + ")) = 0);");
            // Program links go before the step row itself, then the grid is reloaded without
            // reselecting a step.
            Connector.DoSql("DELETE FROM process_step_programs WHERE (step_id = " + Connector.VarToSql(stepId) + ");");
            Connector.DoSql("DELETE FROM process_steps WHERE (process_steps.id = " + Connector.VarToSql(stepId) + ");");
            LoadSteps();
        }

        private void ResortStepClick() {
            // Renumbers the steps as "010", "020", "030" and so on, in the loaded order, which is
            // sorted by number. For example, "005", "007", "100" become "010", "020", "030". From
            // the 100th step on, the format gives four digits.
            if (!Editing || Connector == null || _mpSet == null || _mpSet.Rows.Count <= 0) {
                return;
            }
            if (Base.Dialogs.DX_ShowExclamation(Base.Res.Message.ReSortAreYouSure) != DialogResult.Yes) {
                return;
            }
            DataRow? current = CurrentStepRow();
            // The selected step is remembered by id, because its row position can change when the
            // steps are reloaded.
            int selectedId = current != null ? Pv.Int(current["id"]) : 0;
            int counter = 1;
            foreach (DataRow row in _mpSet.Rows) {
                Connector.DoUpdate("process_steps", new[] { "no" }, new object[] { (counter * 10).ToString("000", System.Globalization.CultureInfo.InvariantCulture) }, "id = " + Connector.VarToSql(Pv.Int(row["id"])));
                counter++;
            }
            LoadSteps();
            LocateStep(selectedId);
        }

        private void MoveStepDownClick() {
            // Moves the current step down by swapping its number with the next row's; the last row
            // cannot move down.
            if (!Editing || _mpSet == null) {
                return;
            }
            int index = CurrentStepIndex();
            if (index < 0 || index >= _mpSet.Rows.Count - 1) {
                return;
            }
            SwapStepNumbers(_mpSet.Rows[index], _mpSet.Rows[index + 1]);
        }

        private void MoveStepUpClick() {
            // Moves the current step up by swapping its number with the previous row's; the first
            // row cannot move up.
            if (!Editing || _mpSet == null) {
                return;
            }
            int index = CurrentStepIndex();
            if (index <= 0 || index >= _mpSet.Rows.Count) {
                return;
            }
            SwapStepNumbers(_mpSet.Rows[index - 1], _mpSet.Rows[index]);
        }

        /// <summary>
        /// Exchanges the number strings of two steps in the database; the reload then sorts them
        /// into their new places. For example, "010" and "020" trade values. Two steps with the
        /// same number show no change.
        /// </summary>
        private void SwapStepNumbers(DataRow first, DataRow second) {
            int firstId = Pv.Int(first["id"]);
            int secondId = Pv.Int(second["id"]);
            string firstNo = Pv.Str(first["no"]);
            string secondNo = Pv.Str(second["no"]);
            Connector!.DoUpdate("process_steps", new[] { "no" }, new object[] { secondNo }, "id = " + Connector.VarToSql(firstId));
            Connector.DoUpdate("process_steps", new[] { "no" }, new object[] { firstNo }, "id = " + Connector.VarToSql(secondId));
            // follow the selection through the reload
            int selectedId = firstId;
            DataRow? current = CurrentStepRow();
            if (current != null) {
                selectedId = Pv.Int(current["id"]);
            }
            LoadSteps();
            LocateStep(selectedId);
        }

        private void CopyStepClick() {
            // Works outside editing too, because it only reads the selected rows.
            if (_mpSet == null || StepGrid.SelectedRows.Count <= 0) {
                return;
            }
            System.Text.StringBuilder text = new();
            foreach (DataGridViewRow selected in StepGrid.SelectedRows.Cast<DataGridViewRow>().OrderBy(r => r.Index)) { // OrderBy: selection order is unsorted
                if (selected.Index >= _mpSet.Rows.Count) {
                    continue;
                }
                DataRow row = _mpSet.Rows[selected.Index];
                // Each row becomes its number, a tab, its name and a tab, and ends with a carriage
                // return. For example, two rows give "010\tCut\t\r020\tDrill\t\r", which
                // InsertStepClick can read back.
                text.Append(Pv.Str(row["no"])).Append('\t').Append(Pv.Str(row["name"])).Append("\t\r");
            }
            Clipboard.SetText(text.ToString());
        }

        private void InsertStepClick() {
            // Requires editing mode, an open header row and text on the clipboard.
            if (!Editing || Connector == null || _msSet == null || _msSet.Rows.Count == 0) {
                return;
            }
            if (!Clipboard.ContainsText()) {
                return;
            }
            // Both line endings become tabs, and the final tab is dropped, leaving alternating
            // number and name fields. For example, "010\tCut\t\r020\tDrill\t\r" becomes four
            // fields, and so do two spreadsheet lines ending in "\r\n".
            string text = Clipboard.GetText().Replace("\r\n", "\t").Replace("\t\r", "\t");
            if (text.EndsWith('\t')) {
                text = text[..^1];
            }
            string[] fields = text == "" ? Array.Empty<string>() : text.Split('\t');
            // An odd field count cannot be split into number and name pairs, so nothing is
            // inserted.
            if (fields.Length % 2 > 0) {
                Base.Dialogs.DX_ShowError(Base.Res.Message.TheNumberOfFieldsDoes);
                return;
            }
            int stationId = Pv.Int(_msSet.Rows[0]["id"]);
            // Each pair becomes one step of the open station, inserted in clipboard order; the
            // grid is reloaded once, only when at least one pair was inserted.
            for (int index = 0; index < fields.Length / 2; index++) {
                Connector.DoInsert("process_steps", new[] { "process_id", "no", "name" }, new object[] { stationId, fields[index * 2], fields[index * 2 + 1] });
            }
            if (fields.Length / 2 > 0) {
                LoadSteps();
            }
        }

        private void DeleteProgram() {
            // The program to remove is the current ProgramGrid row, taken by position from
            // _mprgSet.
            if (!Editing || Connector == null || _msSet == null || _mprgSet == null) {
                return;
            }
            int index = ProgramGrid.CurrentRow?.Index ?? -1;
            if (index < 0 || index >= _mprgSet.Rows.Count) {
                return;
            }
            string programNo = Pv.Str(_mprgSet.Rows[index]["program_no"]);
            if (Base.Dialogs.DX_ShowExclamation(string.Format(Base.Res.Message.DoYouWantToRemove, programNo)) != DialogResult.Yes) {
                return;
            }
            int stationId = Pv.Int(_msSet.Rows[0]["id"]);
            // Removes this program's links from the steps of this station only, through the join
            // on process_steps, before deleting the program row itself.
            Connector.DoSql("DELETE process_step_programs FROM process_step_programs LEFT JOIN process_steps ON process_step_programs.step_id = process_steps.id WHERE (process_step_programs.program_no = " + Connector.VarToSql(programNo) + ") AND (process_steps.process_id = " + Connector.VarToSql(stationId) + ")");
            Connector.DoDeleteSql("process_programs", new[] { "process_id", "program_no" }, new object[] { stationId, programNo });
            // The program list, then the columns, then the steps are reloaded, so the grid no
            // longer shows the removed program's column and the pivot query matches it.
            LoadPrograms(stationId);
            UpdateProgramColumns();
            LoadSteps();
        }

        /// <summary>
        /// Adds each program chosen in the dialog to the open station. Empty values are skipped,
        /// and an insert that throws shows the duplicate-entry message and moves on to the next
        /// program.
        /// </summary>
        private void InsertProgramButtonClick() {
            if (!Editing || Connector == null || _msSet == null || _msSet.Rows.Count == 0) {
                return;
            }
            using Module.SelectProgramDialog dialog = new();
            dialog.Connector = Connector;
            if (!dialog.Execute()) {
                return;
            }
            int stationId = Pv.Int(_msSet.Rows[0]["id"]);
            for (int index = 0; index < dialog.SelectedCount; index++) {
                string programNo = dialog.SelectedValue(index);
                if (programNo == "") {
                    continue;
                }
                try {
                    Connector.DoInsert("process_programs", new[] { "process_id", "program_no" }, new object[] { stationId, programNo });
                    // The program grid reloads after each successful insert; the columns and steps
                    // are rebuilt once after the loop.
                    LoadPrograms(stationId);
                } catch (Exception) {
                    Base.Dialogs.ShowDialog(Base.Res.Term.DuplicateEntry, MessageBoxButtons.OK);
                }
            }
            UpdateProgramColumns();
            LoadSteps();
        }

        /// <summary>
        /// Releases the focused station or revision after confirmation. The info message in the
        /// finally block is shown on every path past the confirmation, whether or not the state
        /// changed.
        /// </summary>
        private void ApproveStationClick() {
            WorkData? data = CurrentData;
            if (data == null || Connector == null) {
                return;
            }
            // Release is refused while editing, before the user is asked.
            if (Editing) {
                Base.Dialogs.DX_ShowError(Base.Res.Message.PleaseFinishEditingFirst);
                return;
            }
            if (Base.Dialogs.DX_ShowExclamation(Base.Res.Message.SollDieAktuellGewHlte) != DialogResult.Yes) {
                return;
            }
            DataGrid.BeginUpdate();
            try {
                // Only records in the created state change. A created revision under a station
                // swaps places with it; a created record without a station parent just moves to
                // status 1.
                if (data.NodeType == StationNodeType.ntStation || data.NodeType == StationNodeType.ntRevision) {
                    if (data.State == DataStatus.dsCreated) {
                        TreeGridNode? baseStation = DataGrid.FocusedNode?.Parent;
                        WorkData? parentData = DataOf(baseStation);
                        if (baseStation != null && parentData != null && parentData.NodeType == StationNodeType.ntStation) {
                            int areaId = 0;
                            TreeGridNode? area = baseStation.Parent;
                            WorkData? areaData = DataOf(area);
                            if (areaData != null && areaData.NodeType == StationNodeType.ntArea) {
                                areaId = areaData.Id;
                            }
                            // the revision becomes the released station
                            Connector.DoUpdate("processes",
                                new[] { "node_id", "parent_id", "status" },
                                new object[] { areaId, 0, 1 },
                                "id = " + Connector.VarToSql(data.Id));
                            // archive the old release
                            Connector.DoUpdate("processes",
                                new[] { "node_id", "parent_id", "status" },
                                new object[] { 0, data.Id, 9 },
                                "id = " + Connector.VarToSql(parentData.Id));
                            Connector.DoUpdate("processes",
                                new[] { "parent_id" },
                                new object[] { data.Id },
                                "parent_id = " + Connector.VarToSql(parentData.Id));
                            // update grid data
                            WorkData carryOver = parentData.Clone();
                            // the released revision takes the station's node
                            parentData.CopyFrom(data);
                            parentData.NodeType = StationNodeType.ntStation;
                            parentData.State = DataStatus.dsOpened;
                            // The released record keeps the area id that the old station had as
                            // its ParentId, because its new position in the tree is the station's.
                            parentData.ParentId = carryOver.ParentId;
                            // the old station becomes a revision
                            data.CopyFrom(carryOver);
                            data.NodeType = StationNodeType.ntRevision;
                            // After CopyFrom, parentData.Id is the released revision's id, so the
                            // archived node now points at the new station.
                            data.ParentId = parentData.Id;
                            data.State = DataStatus.dsArchived;
                            data.HasEditableChild = false;
                            // select the released station
                            DataGrid.FocusedNode = baseStation;
                            DataGrid.SetSelected(baseStation, true);
                            AddUpdate(DataStatus.dsOpened, "Freigabe");
                            RefreshExtraPage();
                            return;
                        }
                        // update status to open
                        Connector.DoUpdate("processes", new[] { "status" }, new object[] { 1 }, "id = " + Connector.VarToSql(data.Id));
                        data.State = DataStatus.dsOpened;
                        AddUpdate(DataStatus.dsOpened, "Freigabe");
                        RefreshExtraPage();
                    }
                }
            } finally {
                DataGrid.EndUpdate();
                Base.Dialogs.DX_ShowInfo(Base.Res.Message.TheSelectedStationIsNow);
            }
        }

        // works for stations and areas
        private void MoveProcessItemClick() {
            // The dialog runs with stations hidden, so StationId holds the chosen target area; a
            // cancelled dialog or an id of 0 ends without a change.
            WorkData? data = CurrentData;
            if (data == null || Connector == null) {
                return;
            }
            using SelectStationDialog dialog = new();
            dialog.Connector = Connector;
            dialog.ShowStations = false;
            if (!dialog.Execute(data.Id) || dialog.StationId == 0) {
                return;
            }
            if (data.NodeType == StationNodeType.ntStation) {
                // select a new area
                if (Base.Dialogs.DX_ShowExclamation(string.Format(Base.Res.Message.ThisOperationMovesTheStation, data.Description, dialog.StationName)) != DialogResult.Yes) {
                    return;
                }
                // Moves the station and any of its revisions that still carry its current area id
                // as node_id; rows with a different node_id are left alone.
                Connector.DoUpdate("processes",
                    new[] { "node_id" },
                    new object[] { dialog.StationId },
                    "(node_id = " + Connector.VarToSql(data.ParentId) + ") AND ((id = " + Connector.VarToSql(data.Id) + ") OR (parent_id = " + Connector.VarToSql(data.Id) + "))");
                // When the target area is in the tree, the node is moved to the end of its
                // children. Otherwise the node is removed from the grid.
                TreeGridNode? area = FindNodeById(dialog.StationId, StationNodeType.ntArea);
                if (area != null) {
                    DataGrid.BeginUpdate();
                    try {
                        data.ParentId = dialog.StationId;
                        DataGrid.MoveTo(DataGrid.FocusedNode!, area, TreeGridAttachMode.amLastChild);
                    } finally {
                        DataGrid.EndUpdate();
                    }
                } else {
                    // remove node in grid: it does not belong to the current area any more
                    DataGrid.DeleteNode(DataGrid.FocusedNode!);
                }
                return;
            }
            if (data.NodeType == StationNodeType.ntArea) {
                // select a new area
                TreeGridNode? parent = FindNodeById(dialog.StationId, StationNodeType.ntArea);
                if (parent == null) {
                    return;
                }
                // The move is refused when HasAsParent reports the focused area as an ancestor of
                // the target.
                if (DataGrid.HasAsParent(parent, DataGrid.FocusedNode!)) {
                    Base.Dialogs.DX_ShowError(Base.Res.Message.YouCannotMoveAParent);
                    return;
                }
                if (Base.Dialogs.DX_ShowExclamation(string.Format(Base.Res.Message.ThisOperationMovesTheWhole, data.Description, dialog.StationName)) != DialogResult.Yes) {
                    return;
                }
                // Only the area's own parent_id changes; its child areas and stations move with it
                // in the tree.
                Connector.DoUpdate("process_nodes",
                    new[] { "parent_id" },
                    new object[] { dialog.StationId },
                    "(id = " + Connector.VarToSql(data.Id) + ")");
                DataGrid.BeginUpdate();
                try {
                    data.ParentId = dialog.StationId;
                    DataGrid.MoveTo(DataGrid.FocusedNode!, parent, TreeGridAttachMode.amLastChild);
                } finally {
                    DataGrid.EndUpdate();
                }
            }
        }

        /// <summary>
        /// Creates a new created revision of the focused station, unless the station is created
        /// itself or already has a created revision, or editing is on.
        /// </summary>
        private void ReviseStationItemClick() {
            WorkData? data = CurrentData;
            if (data == null || Connector == null) {
                return;
            }
            long count = Convert.ToInt64(Connector.GetCount("id", "processes", "(parent_id = " + Connector.VarToSql(data.Id) + ") AND (status = " + Connector.VarToSql(0) + ")") ?? 0);
            if (data.State == DataStatus.dsCreated || count > 0) {
                Base.Dialogs.DX_ShowError(Base.Res.Message.AnOpenRevisionAlreadyExists);
                return;
            }
            if (Editing) {
                Base.Dialogs.DX_ShowError(Base.Res.Message.FinishYourChangesBeforeCreating);
                return;
            }
            if (Base.Dialogs.DX_ShowConfirmation(string.Format(Base.Res.Message.CreateNewRevisionOf, data.Nr, data.Description)) != DialogResult.Yes) {
                return;
            }
            // The copy gets parent_id set to the station and its revision with "*" appended, so
            // revision "3" gives "3*". A returned 0 means CopyStation failed and has already shown
            // the error.
            int stationId = CopyStation(data.Id, 0, data.Id, data.Revision + "*");
            if (stationId == 0) {
                return;
            }
            DataGrid.BeginUpdate();
            try {
                data.HasEditableChild = true;
                // The station is flagged as having a created revision; only a station or unknown
                // node gets the new revision node below it, read back from the database and
                // focused.
                if (data.NodeType == StationNodeType.ntUnknown || data.NodeType == StationNodeType.ntStation) {
                    // display the new revision below
                    InsertDataFromDb(DataGrid.FocusedNode, StationNodeType.ntRevision, stationId);
                }
                DataGrid.SetExpanded(DataGrid.FocusedNode!, true);
            } finally {
                DataGrid.EndUpdate();
            }
        }

        /// <summary>
        /// Creates a created revision of the focused station whose content is copied from another
        /// station chosen in the dialog; the same open-revision and created-state checks as for a
        /// plain revision apply.
        /// </summary>
        private void CarryOverFromItmClick() {
            WorkData? data = CurrentData;
            if (data == null || Connector == null || !UserHasRights(Base.ModuleRights.mrUser)) {
                return;
            }
            long count = Convert.ToInt64(Connector.GetCount("id", "processes", "(parent_id = " + Connector.VarToSql(data.Id) + ") AND (status = " + Connector.VarToSql(0) + ")") ?? 0);
            if (data.State == DataStatus.dsCreated || count > 0) {
                Base.Dialogs.DX_ShowError(Base.Res.Message.AnOpenRevisionAlreadyExists2);
                return;
            }
            // select a station
            using SelectStationDialog dialog = new();
            dialog.Connector = Connector;
            dialog.ShowStations = true;
            // The dialog lists stations, and StationId is the station the content comes from; 0 or
            // a cancelled dialog ends without a change.
            if (!dialog.Execute(data.Id) || dialog.StationId == 0) {
                return;
            }
            if (Base.Dialogs.DX_ShowConfirmation(Base.Res.Message.DoYouWantToCreate) != DialogResult.Yes) {
                return;
            }
            string revision = data.Revision + "*";
            // The source station is copied with parent_id set to the focused station, so the copy
            // becomes its revision with the revision text plus "*".
            int stationId = CopyStation(dialog.StationId, 0, data.Id, revision);
            if (stationId == 0) {
                return;
            }
            // the revision keeps the number, name and area of its station, only the content comes from the source
            Connector.DoSql("UPDATE processes INNER JOIN processes AS station ON station.id = " + Connector.VarToSql(data.Id) + " SET processes.no = station.no, processes.name = station.name, processes.node_id = station.node_id WHERE (processes.id = " + Connector.VarToSql(stationId) + ");");
            DataGrid.BeginUpdate();
            try {
                data.HasEditableChild = true;
                // The new node is built from the focused station's values and the new id rather
                // than read back from the database, and it is focused.
                InsertData(DataGrid.FocusedNode, StationNodeType.ntRevision, data.DocType, stationId, data.Id, DataStatus.dsCreated, data.Nr, revision, data.Description, focused: true);
            } finally {
                DataGrid.EndUpdate();
            }
        }

        // duplicate a complete station or a revision
        private void DuplicateStationItemClick() {
            // Needs leader rights. A revision is copied as another created revision of the same
            // station; a station is copied as an independent new station.
            WorkData? data = CurrentData;
            if (data == null || Connector == null || !UserHasRights(Base.ModuleRights.mrLeader)) {
                return;
            }
            int stationId = 0;
            string revision = "";
            StationNodeType nodeType = StationNodeType.ntUnknown;
            if (data.NodeType == StationNodeType.ntRevision) {
                // duplicate to create a new revision
                WorkData? parent = DataOf(DataGrid.FocusedNode?.Parent);
                // A created revision cannot be copied, nor can one whose station already has a
                // created revision.
                if (data.State == DataStatus.dsCreated || (parent != null && parent.HasEditableChild)) {
                    Base.Dialogs.DX_ShowError(Base.Res.Message.YouCannotDuplicateAStation);
                    return;
                }
                if (Base.Dialogs.DX_ShowConfirmation(Base.Res.Message.TheSelectedStationIsA) != DialogResult.Yes) {
                    return;
                }
                revision = "*";
                nodeType = StationNodeType.ntRevision;
                // parent_id is the base station's id and the revision is "*", so the copy shows up
                // as a second revision of the same station.
                stationId = CopyStation(data.Id, 0, data.ParentId, revision);
            } else if (data.NodeType == StationNodeType.ntStation) {
                // duplicate to create a new station
                if (data.State == DataStatus.dsCreated || data.HasEditableChild) {
                    Base.Dialogs.DX_ShowError(Base.Res.Message.YouCannotDuplicateAStation);
                    return;
                }
                if (Base.Dialogs.DX_ShowConfirmation(Base.Res.Message.DuplicateTheSelectedStationAs) != DialogResult.Yes) {
                    return;
                }
                revision = "1";
                nodeType = StationNodeType.ntStation;
                // parent_id 0 makes the copy a station of its own with revision "1"; its node_id
                // is copied from the source, so it lands in the same area.
                stationId = CopyStation(data.Id, data.ParentId, 0, revision);
            }
            if (stationId == 0) {
                return;
            }
            DataGrid.BeginUpdate();
            try {
                if (nodeType == StationNodeType.ntRevision) {
                    WorkData? parent = DataOf(DataGrid.FocusedNode?.Parent);
                    if (parent != null) {
                        parent.HasEditableChild = true;
                    }
                }
                // The new node is added beside the focused one, in the created state and focused.
                // For a revision, the base station is also flagged as having a created revision.
                InsertData(DataGrid.FocusedNode?.Parent, nodeType, data.DocType, stationId, data.ParentId, DataStatus.dsCreated, data.Nr, revision, data.Description, focused: true);
            } finally {
                DataGrid.EndUpdate();
            }
        }

        // copies a station with its steps, bindings and media files; returns the new id
        private int CopyStation(int sourceId, int areaId, int parentId, string revision) {
            if (Connector == null) {
                return 0;
            }
            int newId;
            try {
                // Every column except parent_id, revision and status is copied from the source,
                // including node_id, so the copy belongs to the same area as the source row.
                Connector.DoSql("INSERT INTO processes(node_id, parent_id, no, name, revision, status, type, permission_no, permission_date, created_at, created_by, updated_at, updated_by, checked_at, checked_by, archive_comment, comment, use_shoes, use_gloves, use_glasses, use_esd_protection, hazardous_chemicals) SELECT processes.node_id, " + Connector.VarToSql(parentId) + " AS parent_id, processes.no, processes.name, " + Connector.VarToSql(revision) + " AS revision, " + Connector.VarToSql(0) + " AS status, processes.type, processes.permission_no, processes.permission_date, processes.created_at, processes.created_by, processes.updated_at, processes.updated_by, processes.checked_at, processes.checked_by, processes.archive_comment, processes.comment, processes.use_shoes, processes.use_gloves, processes.use_glasses, processes.use_esd_protection, processes.hazardous_chemicals FROM processes WHERE (processes.id = " + Connector.VarToSql(sourceId) + ");");
                // The id is read right after the insert, before the next statement, so it is the
                // new processes row.
                newId = (int)Connector.GetLastAutoIncValue();
                // Each copied control keeps the id of its original in parent_id, as does each
                // copied step below. The link statements that follow map old ids to new ones
                // through those columns.
                Connector.DoSql("INSERT INTO process_controls (process_id, parent_id, name, class, device, value, comment) SELECT " + Connector.VarToSql(newId) + " AS process_id, id, name, class, device, value, comment FROM process_controls WHERE (process_controls.process_id = " + Connector.VarToSql(sourceId) + ");");
                Connector.DoSql("INSERT INTO process_programs (process_id, program_no) SELECT " + Connector.VarToSql(newId) + " AS process_id, process_programs.program_no FROM process_programs WHERE (process_programs.process_id = " + Connector.VarToSql(sourceId) + ");");
                Connector.DoSql("INSERT INTO process_steps (process_id, parent_id, media_id, no, name, checks, frequency, method, show_photo, photo_comment) SELECT " + Connector.VarToSql(newId) + " AS process_id, process_steps.id, process_steps.media_id, process_steps.no, process_steps.name, process_steps.checks, process_steps.frequency, process_steps.method, process_steps.show_photo, process_steps.photo_comment FROM process_steps WHERE (process_steps.process_id = " + Connector.VarToSql(sourceId) + ");");
                // Rebuilds the program links by matching each new step's parent_id, the old step
                // id, to the old links. The IS NOT NULL condition keeps only steps that had at
                // least one link.
                Connector.DoSql("INSERT INTO process_step_programs (step_id, program_no) SELECT process_steps.id, process_step_programs.program_no FROM process_step_programs RIGHT JOIN process_steps ON process_step_programs.step_id = process_steps.parent_id WHERE (process_step_programs.program_no IS NOT NULL) AND (process_steps.process_id = " + Connector.VarToSql(newId) + ");");
                // Rebuilds the control links: new step via its parent_id, old link, then the new
                // control whose parent_id is the old control id, limited to the new station. For
                // example, old step 5 linked to control 30 gives the new step a link to the copy
                // of 30.
                Connector.DoSql("INSERT INTO process_step_controls (step_id, control_id) SELECT process_steps.id, process_controls.id FROM process_steps INNER JOIN process_step_controls ON process_steps.parent_id = process_step_controls.step_id INNER JOIN process_controls ON process_step_controls.control_id = process_controls.parent_id WHERE (process_steps.process_id = " + Connector.VarToSql(newId) + ") AND (process_controls.process_id = " + Connector.VarToSql(newId) + ");");
                // copy the media files of all copied steps as well
                DataTable mediaSet = Connector.OpenQuery("SELECT process_steps.id AS STEP_ID, media.id AS MEDIA_ID, media.file_name AS FILE_NAME FROM process_steps INNER JOIN media ON media.id = process_steps.media_id WHERE (process_steps.process_id = " + Connector.VarToSql(newId) + ");");
                foreach (DataRow row in mediaSet.Rows) {
                    int oldMediaId = Pv.Int(row["MEDIA_ID"]);
                    Connector.DoInsert("media",
                        new[] { "parent_id", "parent_type", "file_name", "user_name", "date" },
                        new object[] { Pv.Int(row["STEP_ID"]), 9, Pv.Str(row["FILE_NAME"]), Connector.UserName, DateTime.Now });
                    int newMediaId = (int)Connector.GetLastAutoIncValue();
                    Connector.DoUpdate("process_steps", new[] { "media_id" }, new object[] { newMediaId }, "id = " + Connector.VarToSql(Pv.Int(row["STEP_ID"])));
                    CopyMediaFile(oldMediaId, newMediaId);
                }
            } catch (Exception ex) {
                Base.Dialogs.ShowDialog(string.Format(Base.Res.Message.ErrorCouldNotCreateA, ex.Message), MessageBoxButtons.OK);
                return 0;
            }
            return newId;
        }

        // keyboard shortcuts of the work step menu
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData) {
            // Only while focus is inside the step grid, the first enabled top-level step-menu item
            // whose shortcut equals the key data is clicked, and true stops further handling. Any
            // other key goes to the base class.
            if (StepGrid.ContainsFocus) {
                foreach (var item in _stepMenu.Items) {
                    if (item is ToolStripMenuItem menuItem && menuItem.ShortcutKeys != Keys.None &&
                        menuItem.ShortcutKeys == keyData && menuItem.Enabled) {
                        menuItem.PerformClick();
                        return true;
                    }
                }
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        /// <summary>
        /// Creates the whole control tree in code. Docked controls are laid out from the last added
        /// to the first, so within each container the edge-docked controls are added after the Fill
        /// control that takes the remaining space. AutoScaleMode is Dpi at 96, so the bounds are
        /// given at 96 dpi and scaled from there.
        /// </summary>
        private void BuildControls() {
            AutoScaleDimensions = new SizeF(96F, 96F);
            AutoScaleMode = AutoScaleMode.Dpi;
            SuspendLayout();
            
            ClientSize = new Size(905, 496);
            Text = Base.Res.Term.Processes;
            ModuleImages = Base.ImageLists.Load("dalretec.processes.main.ModuleImages");
            ImageList = Base.ImageLists.Load("dalretec.processes.main.ImageList");
            
            // ClientPanel fills the form below HeaderPanel; it holds the upper grid area, the
            // splitter and the editor page.
            ClientPanel = new DPanel { Name = "ClientPanel" };
            ClientPanel.SetBounds(0, 42, 905, 454);
            ClientPanel.Dock = DockStyle.Fill;
            ClientPanel.Text = "ClientPanel";
            ClientPanel.TabIndex = 0;
            
            DataSplitter = new AcSplitter { Name = "DataSplitter" };
            DataSplitter.SetBounds(1, 128, 903, 7);
            DataSplitter.Dock = DockStyle.Bottom;
            DataSplitter.Height = 7;
            
            // The editor page is docked to the bottom under the splitter; the three category
            // panels inside it are the ones shown or hidden per focused node.
            EditorPage = new DCategoryGroup { Name = "EditorPage" };
            EditorPage.SetBounds(1, 135, 903, 318);
            EditorPage.Dock = DockStyle.Bottom;
            EditorPage.HeaderHeight = 36;
            EditorPage.TabIndex = 0;
            
            InfoPanel = new DCategoryPanel { Name = "InfoPanel" };
            InfoPanel.Order = 506;
            InfoPanel.ExpandedHeight = 240;
            InfoPanel.Text = Base.Res.Term.Info;
            InfoPanel.TabIndex = 0;
            
            RichFrame_ = new Module.RichFrame { Name = "RichFrame" };
            RichFrame_.SetBounds(0, 0, 882, 162);
            RichFrame_.Dock = DockStyle.Fill;
            RichFrame_.TabIndex = 0;
            InfoPanel.Body.Controls.Add(RichFrame_);
            
            StepSheet = new DCategoryPanel { Name = "StepSheet" };
            StepSheet.Order = 249;
            StepSheet.ExpandedHeight = 257;
            StepSheet.Text = Base.Res.Term.WorkSteps;
            StepSheet.TabIndex = 1;
            
            StepGrid = new AcDBGrid { Name = "StepGrid" };
            StepGrid.SetBounds(8, 8, 866, 198);
            StepGrid.Dock = DockStyle.Fill;
            StepGrid.Font = new Font(Font.FontFamily, 9F, FontStyle.Regular, GraphicsUnit.Point);
            StepGrid.ColumnHeadersVisible = true;
            StepGrid.TabIndex = 0;
            
            // The thin strip under the step grid; clicking it runs ExtendStepPanelClick, which
            // also swaps its arrow text.
            ExtendStepPanel = new DPanel { Name = "ExtendStepPanel" };
            ExtendStepPanel.SetBounds(0, 206, 882, 13);
            ExtendStepPanel.Dock = DockStyle.Bottom;
            ExtendStepPanel.Bordered = false;
            ExtendStepPanel.Text = "▼";
            ExtendStepPanel.TabIndex = 1;
            
            // A padding panel puts 8 pixels around the grid on three sides. It is added before
            // ExtendStepPanel, so the strip docks at the bottom first and the grid fills the rest.
            var StepGrid_Margin = new DPanel { Name = "StepGrid_Margin", Dock = DockStyle.Fill, Padding = new Padding(8, 8, 8, 0), Bordered = false };
            StepGrid_Margin.Width = 882;
            StepGrid_Margin.Height = 206;
            StepGrid.Dock = DockStyle.Fill;
            StepGrid_Margin.Controls.Add(StepGrid);
            StepSheet.Body.Controls.Add(StepGrid_Margin);
            
            StepSheet.Body.Controls.Add(ExtendStepPanel);
            
            BaseSheet = new DCategoryPanel { Name = "BaseSheet" };
            BaseSheet.Order = 0;
            BaseSheet.ExpandedHeight = 249;
            BaseSheet.Text = Base.Res.Term.HeaderData;
            BaseSheet.TabIndex = 2;
            
            Label13 = new AcLabel { Name = "Label13" };
            Label13.SetBounds(699, 11, 66, 15);
            Label13.AutoSize = true;
            Label13.Text = Base.Res.Term.Programs;
            
            StationNoLabel = new AcLabel { Name = "StationNoLabel" };
            StationNoLabel.SetBounds(14, 11, 15, 15);
            StationNoLabel.AutoSize = true;
            StationNoLabel.Text = Base.Res.Term.No;
            
            Label2 = new AcLabel { Name = "Label2" };
            Label2.SetBounds(192, 11, 48, 15);
            Label2.AutoSize = true;
            Label2.Text = Base.Res.Term.Revision;
            
            Label3 = new AcLabel { Name = "Label3" };
            Label3.SetBounds(360, 11, 59, 15);
            Label3.AutoSize = true;
            Label3.Text = Base.Res.Term.CreatedOn;
            
            Label4 = new AcLabel { Name = "Label4" };
            Label4.SetBounds(530, 11, 72, 15);
            Label4.AutoSize = true;
            Label4.Text = Base.Res.Term.ChangedOn;
            
            Label5 = new AcLabel { Name = "Label5" };
            Label5.SetBounds(14, 67, 71, 15);
            Label5.AutoSize = true;
            Label5.Text = Base.Res.Term.Name;
            
            Label6 = new AcLabel { Name = "Label6" };
            Label6.SetBounds(360, 67, 60, 15);
            Label6.AutoSize = true;
            Label6.Text = Base.Res.Term.CreatedBy2;
            
            Label7 = new AcLabel { Name = "Label7" };
            Label7.SetBounds(530, 67, 73, 15);
            Label7.AutoSize = true;
            Label7.Text = Base.Res.Term.ChangedBy;
            
            DeviationReferenceLabel = new AcLabel { Name = "DeviationReferenceLabel" };
            DeviationReferenceLabel.SetBounds(360, 123, 94, 15);
            DeviationReferenceLabel.AutoSize = true;
            DeviationReferenceLabel.Text = Base.Res.Term.DeviationApprovalNo;
            
            PermissionDateLabel = new AcLabel { Name = "PermissionDateLabel" };
            PermissionDateLabel.SetBounds(530, 123, 99, 15);
            PermissionDateLabel.AutoSize = true;
            PermissionDateLabel.Text = Base.Res.Term.ApprovedUntil;
            
            TypeLabel = new AcLabel { Name = "TypeLabel" };
            TypeLabel.SetBounds(14, 123, 78, 15);
            TypeLabel.AutoSize = true;
            TypeLabel.Text = Base.Res.Term.DocumentType;
            
            StationNoBox = new AcDBEdit { Name = "StationNoBox" };
            StationNoBox.SetBounds(14, 32, 161, 23);
            StationNoBox.DataField = "no";
            StationNoBox.AccessibleDescription = "EditorSource";
            StationNoBox.TabIndex = 0;
            
            StationRevBox = new AcDBEdit { Name = "StationRevBox" };
            StationRevBox.SetBounds(192, 32, 160, 23);
            StationRevBox.DataField = "revision";
            StationRevBox.AccessibleDescription = "EditorSource";
            StationRevBox.TabIndex = 1;
            
            StationNameBox = new AcDBEdit { Name = "StationNameBox" };
            StationNameBox.SetBounds(14, 88, 331, 23);
            StationNameBox.DataField = "name";
            StationNameBox.AccessibleDescription = "EditorSource";
            StationNameBox.TabIndex = 2;
            
            StationCreatedAtBox = new AcDBDatePicker { Name = "StationCreatedAtBox" };
            StationCreatedAtBox.SetBounds(360, 32, 160, 23);
            StationCreatedAtBox.DataField = "created_at";
            StationCreatedAtBox.AccessibleDescription = "EditorSource";
            StationCreatedAtBox.TabIndex = 3;
            
            StationCreatedByBox = new AcDBEdit { Name = "StationCreatedByBox" };
            StationCreatedByBox.SetBounds(360, 88, 160, 23);
            StationCreatedByBox.DataField = "created_by";
            StationCreatedByBox.AccessibleDescription = "EditorSource";
            StationCreatedByBox.TabIndex = 4;
            
            StationUpdatedAt = new AcDBDatePicker { Name = "StationUpdatedAt" };
            StationUpdatedAt.SetBounds(530, 32, 160, 23);
            StationUpdatedAt.DataField = "updated_at";
            StationUpdatedAt.AccessibleDescription = "EditorSource";
            StationUpdatedAt.TabIndex = 5;
            
            StationUpdatedBy = new AcDBEdit { Name = "StationUpdatedBy" };
            StationUpdatedBy.SetBounds(530, 88, 160, 23);
            StationUpdatedBy.DataField = "updated_by";
            StationUpdatedBy.AccessibleDescription = "EditorSource";
            StationUpdatedBy.TabIndex = 6;
            
            UseGlovesBox = new AcDBCheckBox { Name = "UseGlovesBox" };
            UseGlovesBox.SetBounds(14, 184, 97, 17);
            UseGlovesBox.Text = Base.Res.Term.HandProtection;
            UseGlovesBox.DataField = "use_gloves";
            UseGlovesBox.AccessibleDescription = "EditorSource";
            
            UseShoesBox = new AcDBCheckBox { Name = "UseShoesBox" };
            UseShoesBox.SetBounds(158, 184, 97, 17);
            UseShoesBox.Text = Base.Res.Term.FootProtection;
            UseShoesBox.DataField = "use_shoes";
            UseShoesBox.AccessibleDescription = "EditorSource";
            
            UseGlassesBox = new AcDBCheckBox { Name = "UseGlassesBox" };
            UseGlassesBox.SetBounds(302, 184, 97, 17);
            UseGlassesBox.Text = Base.Res.Term.EyeProtection;
            UseGlassesBox.DataField = "use_glasses";
            UseGlassesBox.AccessibleDescription = "EditorSource";
            
            ESDProtectionBox = new AcDBCheckBox { Name = "ESDProtectionBox" };
            ESDProtectionBox.SetBounds(446, 184, 97, 17);
            ESDProtectionBox.Text = Base.Res.Term.ESDProtection;
            ESDProtectionBox.DataField = "use_esd_protection";
            ESDProtectionBox.AccessibleDescription = "EditorSource";
            
            ChemicalsBox = new AcDBCheckBox { Name = "ChemicalsBox" };
            ChemicalsBox.SetBounds(587, 184, 97, 17);
            ChemicalsBox.Text = Base.Res.Term.Chemicals;
            ChemicalsBox.DataField = "hazardous_chemicals";
            ChemicalsBox.AccessibleDescription = "EditorSource";
            
            RemoveProgramButton = new AcButton { Name = "RemoveProgramButton" };
            RemoveProgramButton.SetBounds(771, 10, 30, 16);
            RemoveProgramButton.Text = "-";
            RemoveProgramButton.TabIndex = 12;
            
            InsertProgramButton = new AcButton { Name = "InsertProgramButton" };
            InsertProgramButton.SetBounds(800, 10, 32, 16);
            InsertProgramButton.Text = "+";
            InsertProgramButton.TabIndex = 13;
            
            ProgramGrid = new AcDBGrid { Name = "ProgramGrid" };
            ProgramGrid.SetBounds(695, 37, 137, 164);
            ProgramGrid.Font = new Font(Font.FontFamily, 9F, FontStyle.Regular, GraphicsUnit.Point);
            ProgramGrid.TabIndex = 14;
            
            DeviationReferenceBox = new AcDBEdit { Name = "DeviationReferenceBox" };
            DeviationReferenceBox.SetBounds(360, 144, 160, 23);
            DeviationReferenceBox.DataField = "permission_no";
            DeviationReferenceBox.AccessibleDescription = "EditorSource";
            DeviationReferenceBox.TabIndex = 15;
            
            PermissionDateBox = new AcDBDatePicker { Name = "PermissionDateBox" };
            PermissionDateBox.SetBounds(531, 144, 160, 23);
            PermissionDateBox.DataField = "permission_date";
            PermissionDateBox.AccessibleDescription = "EditorSource";
            PermissionDateBox.TabIndex = 16;
            
            // The designer items below are only placeholders; LoadTypeItems replaces them with the
            // generics rows once a connector is set.
            TypeBox = new AcDBComboBox { Name = "TypeBox" };
            TypeBox.SetBounds(14, 144, 331, 23);
            TypeBox.ItemKind = ItemKind.ikNameValue;
            TypeBox.Items.AddRange(["Regelanweisung=1", "Sonderanweisung=2"]);
            TypeBox.DataField = "type";
            TypeBox.AccessibleDescription = "EditorSource";
            TypeBox.TabIndex = 17;
            
            BaseSheet.Body.Controls.Add(Label13);
            BaseSheet.Body.Controls.Add(StationNoLabel);
            BaseSheet.Body.Controls.Add(Label2);
            BaseSheet.Body.Controls.Add(Label3);
            BaseSheet.Body.Controls.Add(Label4);
            BaseSheet.Body.Controls.Add(Label5);
            BaseSheet.Body.Controls.Add(Label6);
            BaseSheet.Body.Controls.Add(Label7);
            BaseSheet.Body.Controls.Add(DeviationReferenceLabel);
            BaseSheet.Body.Controls.Add(PermissionDateLabel);
            BaseSheet.Body.Controls.Add(TypeLabel);
            BaseSheet.Body.Controls.Add(StationNoBox);
            BaseSheet.Body.Controls.Add(StationRevBox);
            BaseSheet.Body.Controls.Add(StationNameBox);
            BaseSheet.Body.Controls.Add(StationCreatedAtBox);
            BaseSheet.Body.Controls.Add(StationCreatedByBox);
            BaseSheet.Body.Controls.Add(StationUpdatedAt);
            BaseSheet.Body.Controls.Add(StationUpdatedBy);
            BaseSheet.Body.Controls.Add(UseGlovesBox);
            BaseSheet.Body.Controls.Add(UseShoesBox);
            BaseSheet.Body.Controls.Add(UseGlassesBox);
            BaseSheet.Body.Controls.Add(ESDProtectionBox);
            BaseSheet.Body.Controls.Add(ChemicalsBox);
            BaseSheet.Body.Controls.Add(RemoveProgramButton);
            BaseSheet.Body.Controls.Add(InsertProgramButton);
            BaseSheet.Body.Controls.Add(ProgramGrid);
            BaseSheet.Body.Controls.Add(DeviationReferenceBox);
            BaseSheet.Body.Controls.Add(PermissionDateBox);
            BaseSheet.Body.Controls.Add(TypeBox);
            
            // Each category panel carries an Order value.
            EditorPage.Controls.Add(InfoPanel);
            EditorPage.Controls.Add(StepSheet);
            EditorPage.Controls.Add(BaseSheet);
            
            // UpperPanel holds the tree on the left and the extra tab pages on the right, split by
            // DetailSplitter.
            UpperPanel = new DPanel { Name = "UpperPanel" };
            UpperPanel.SetBounds(1, 1, 903, 127);
            UpperPanel.Dock = DockStyle.Fill;
            UpperPanel.Text = "UpperPanel";
            UpperPanel.TabIndex = 1;
            
            DetailSplitter = new AcSplitter { Name = "DetailSplitter" };
            DetailSplitter.SetBounds(534, 1, 8, 125);
            DetailSplitter.Dock = DockStyle.Right;
            DetailSplitter.Width = 8;
            
            // Added after GridPages and the splitter, the right-docked ExtraPage is laid out first
            // at the right edge, the splitter next to it, and the tree pages fill the rest.
            ExtraPage = new AcPageControl { Name = "ExtraPage" };
            ExtraPage.SetBounds(542, 1, 360, 125);
            ExtraPage.Dock = DockStyle.Right;
            ExtraPage.TabIndex = 0;
            
            FilterPage = new AcTabPage { Name = "FilterPage" };
            FilterPage.Text = Base.Res.Term.Filter2;
            
            FilterFrame_ = new Module.FilterFrame { Name = "FilterFrame" };
            FilterFrame_.SetBounds(0, 0, 352, 83);
            FilterFrame_.Dock = DockStyle.Fill;
            FilterFrame_.TabIndex = 0;
            FilterPage.Controls.Add(FilterFrame_);
            
            ObjectPage = new AcTabPage { Name = "ObjectPage" };
            ObjectPage.Text = Base.Res.Term.Attachments;
            
            ObjectFrame_ = new Module.ObjectFrame { Name = "ObjectFrame" };
            ObjectFrame_.SetBounds(0, 0, 352, 83);
            ObjectFrame_.Dock = DockStyle.Fill;
            ObjectFrame_.Font = new Font(Font.FontFamily, 8.25F, FontStyle.Regular, GraphicsUnit.Point);
            ObjectFrame_.TabIndex = 0;
            ImageList = Base.ImageLists.Load("dalretec.processes.main.ImageList");
            ObjectPage.Controls.Add(ObjectFrame_);
            
            HistoryPage = new AcTabPage { Name = "HistoryPage" };
            HistoryPage.Text = Base.Res.Term.History;
            
            HistoryFrame_ = new Module.HistoryFrame { Name = "HistoryFrame" };
            HistoryFrame_.SetBounds(0, 0, 352, 83);
            HistoryFrame_.Dock = DockStyle.Fill;
            HistoryFrame_.Font = new Font(Font.FontFamily, 8.25F, FontStyle.Regular, GraphicsUnit.Point);
            HistoryFrame_.TabIndex = 0;
            HistoryPage.Controls.Add(HistoryFrame_);
            
            MediaPage = new AcTabPage { Name = "MediaPage" };
            MediaPage.Text = Base.Res.Term.Media;
            
            MediaFrame_ = new Module.MediaFrame { Name = "MediaFrame" };
            MediaFrame_.SetBounds(0, 0, 352, 83);
            MediaFrame_.Dock = DockStyle.Fill;
            MediaFrame_.Font = new Font(Font.FontFamily, 8.25F, FontStyle.Regular, GraphicsUnit.Point);
            MediaFrame_.TabIndex = 0;
            MediaPage.Controls.Add(MediaFrame_);
            
            ReportPage = new AcTabPage { Name = "ReportPage" };
            ReportPage.Text = Base.Res.Command.Reports;
            
            ReportFrame_ = new Reports.ReportFrame { Name = "ReportFrame" };
            ReportFrame_.SetBounds(0, 0, 352, 83);
            ReportFrame_.Dock = DockStyle.Fill;
            ReportFrame_.TabIndex = 0;
            ImageLst = Base.ImageLists.Load("dalretec.processes.main.ImageLst");
            ReportPage.Controls.Add(ReportFrame_);
            
            ExtraPage.TabPages.Add(FilterPage);
            ExtraPage.TabPages.Add(ObjectPage);
            ExtraPage.TabPages.Add(HistoryPage);
            ExtraPage.TabPages.Add(MediaPage);
            ExtraPage.TabPages.Add(ReportPage);
            
            GridPages = new AcPageControl { Name = "GridPages" };
            GridPages.SetBounds(1, 1, 533, 125);
            GridPages.Dock = DockStyle.Fill;
            GridPages.TabIndex = 1;
            
            DataGridPage = new AcTabPage { Name = "DataGridPage" };
            DataGridPage.Text = "Datagrid";
            
            // The tree grid's image list supplies the indexes chosen by DataGridGetImageIndex.
            DataGrid = new TreeGrid { Name = "DataGrid" };
            DataGrid.SetBounds(0, 0, 525, 95);
            DataGrid.Dock = DockStyle.Fill;
            DataGrid.Images = Base.ImageLists.Load("dalretec.processes.main.ProcessImages");
            DataGrid.TabIndex = 0;
            DataGridPage.Controls.Add(DataGrid);
            
            GridPages.TabPages.Add(DataGridPage);
            
            UpperPanel.Controls.Add(GridPages);
            UpperPanel.Controls.Add(DetailSplitter);
            UpperPanel.Controls.Add(ExtraPage);
            
            // UpperPanel (Fill) is added before the bottom-docked splitter and editor page, so the
            // editor takes the bottom, the splitter sits above it, and the tree gets the space
            // that remains.
            ClientPanel.Controls.Add(UpperPanel);
            ClientPanel.Controls.Add(DataSplitter);
            ClientPanel.Controls.Add(EditorPage);
            
            HeaderPanel = new DPanel { Name = "HeaderPanel" };
            HeaderPanel.SetBounds(0, 0, 905, 42);
            HeaderPanel.Dock = DockStyle.Top;
            HeaderPanel.Text = "HeaderPanel";
            HeaderPanel.ShowCaption = false;
            HeaderPanel.TabIndex = 1;
            
            Icon = new AcPictureBox { Name = "Icon" };
            Icon.SetBounds(4, 4, 32, 34);
            Icon.Dock = DockStyle.Fill;
            Icon.SizeMode = PictureBoxSizeMode.Zoom;
            Icon.Image = Base.ImageLists.LoadPicture("dalretec.processes.main.Icon");
            
            Title = new AcLabel { Name = "Title" };
            Title.SetBounds(46, 9, 72, 25);
            Title.AutoSize = false;
            Title.Dock = DockStyle.Fill;
            Title.Font = new Font(Font.FontFamily, 12F, FontStyle.Bold, GraphicsUnit.Point);
            Title.Text = Base.Res.Term.Processes;
            
            ViewBox = new AcComboBox { Name = "ViewBox" };
            ViewBox.SetBounds(132, 8, 141, 23);
            ViewBox.Dock = DockStyle.Fill;
            ViewBox.TabIndex = 0;
            
            LayoutButton = new AcButton { Name = "LayoutButton" };
            LayoutButton.SetBounds(633, 4, 120, 34);
            LayoutButton.Dock = DockStyle.Fill;
            LayoutButton.Text = Base.Res.Command.ChangeLayout;
            LayoutButton.TabIndex = 1;
            
            EditButton = new AcButton { Name = "EditButton" };
            EditButton.SetBounds(759, 4, 142, 34);
            EditButton.Dock = DockStyle.Fill;
            EditButton.Text = Base.Res.Command.Edit2;
            EditButton.ImageIndex = 0;
            EditButton.Images = ModuleImages;
            EditButton.TabIndex = 2;
            
            RefreshButton = new AcButton { Name = "RefreshButton" };
            RefreshButton.SetBounds(589, 4, 38, 34);
            RefreshButton.Dock = DockStyle.Fill;
            RefreshButton.Glyph = Base.ImageLists.LoadGlyph("dalretec.processes.main.RefreshButton", 2);
            RefreshButton.GlyphFrames = 2;
            RefreshButton.TabIndex = 3;
            
            CollapseAllButton = new AcButton { Name = "CollapseAllButton" };
            CollapseAllButton.SetBounds(284, 7, 138, 26);
            CollapseAllButton.Dock = DockStyle.Fill;
            CollapseAllButton.Text = Base.Res.Command.CollapseAll;
            CollapseAllButton.TabIndex = 4;
            
            // Each header control sits in a padding panel docked left or right. The right ones are
            // added Refresh, Layout, Edit, so Edit ends up at the far right and Refresh furthest
            // left of the three.
            var RefreshButton_Margin = new DPanel { Name = "RefreshButton_Margin", Dock = DockStyle.Right, Padding = new Padding(3, 3, 3, 3), Bordered = false };
            RefreshButton_Margin.Width = 44;
            RefreshButton_Margin.Height = 40;
            RefreshButton.Dock = DockStyle.Fill;
            RefreshButton_Margin.Controls.Add(RefreshButton);
            HeaderPanel.Controls.Add(RefreshButton_Margin);
            
            var LayoutButton_Margin = new DPanel { Name = "LayoutButton_Margin", Dock = DockStyle.Right, Padding = new Padding(3, 3, 3, 3), Bordered = false };
            LayoutButton_Margin.Width = 126;
            LayoutButton_Margin.Height = 40;
            LayoutButton.Dock = DockStyle.Fill;
            LayoutButton_Margin.Controls.Add(LayoutButton);
            HeaderPanel.Controls.Add(LayoutButton_Margin);
            
            var EditButton_Margin = new DPanel { Name = "EditButton_Margin", Dock = DockStyle.Right, Padding = new Padding(3, 3, 3, 3), Bordered = false };
            EditButton_Margin.Width = 148;
            EditButton_Margin.Height = 40;
            EditButton.Dock = DockStyle.Fill;
            EditButton_Margin.Controls.Add(EditButton);
            HeaderPanel.Controls.Add(EditButton_Margin);
            
            // The left-docked panels are added CollapseAll, ViewBox, Title, Icon, so they appear
            // from the left edge as Icon, Title, ViewBox, CollapseAll.
            var CollapseAllButton_Margin = new DPanel { Name = "CollapseAllButton_Margin", Dock = DockStyle.Left, Padding = new Padding(4, 6, 8, 8), Bordered = false };
            CollapseAllButton_Margin.Width = 150;
            CollapseAllButton_Margin.Height = 40;
            CollapseAllButton.Dock = DockStyle.Fill;
            CollapseAllButton_Margin.Controls.Add(CollapseAllButton);
            HeaderPanel.Controls.Add(CollapseAllButton_Margin);
            
            var ViewBox_Margin = new DPanel { Name = "ViewBox_Margin", Dock = DockStyle.Left, Padding = new Padding(7, 7, 7, 7), Bordered = false };
            ViewBox_Margin.Width = 155;
            ViewBox_Margin.Height = 37;
            ViewBox.Dock = DockStyle.Fill;
            ViewBox_Margin.Controls.Add(ViewBox);
            HeaderPanel.Controls.Add(ViewBox_Margin);
            
            // The title panel sizes itself to its content, and the label sits at a fixed spot
            // inside it without docking, so the panel's width follows the length of the caption.
            var Title_Margin = new DPanel { Name = "Title_Margin", Dock = DockStyle.Left, Padding = new Padding(7, 8, 7, 7), Bordered = false };
            Title_Margin.Width = 86;
            Title_Margin.Height = 40;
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
            HeaderPanel.Controls.Add(Icon_Margin);
            
            // ClientPanel is added before HeaderPanel, so the header is laid out first at the top
            // and the client panel fills the rest.
            Controls.Add(ClientPanel);
            Controls.Add(HeaderPanel);
            
            ResumeLayout(false);
        }

}
