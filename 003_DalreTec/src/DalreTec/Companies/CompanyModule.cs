/*
 * Shows companies in a tree grid and, for the focused company, an editor bound to its full
 * database row and a grid of its linked contacts. Load fills the tree with one summary node per
 * company, and each focus change runs DataGridChange, which drops the previous record, reads the
 * company row into _fSet and reloads contacts. The current company comes from the focused node's
 * CompanyData, so contact, status, save and address actions all act on whatever node has focus.
 * Contact links live in contact_companies, and actions that change them reload the contact grid
 * afterwards.
 */
using Zentevik.Connector;
using Zentevik.Controls;
using DalreTec.Base;
using static DalreTec.Base.Res;
using DalreTec.Module;
using DalreTec.Reports;
using System.Data;

namespace DalreTec.Companies;

public partial class CompanyModule : Module.GridView
{
	/// <summary>
	/// Dialogs are created lazily on first use and reused afterwards, keeping the Connector they
	/// were created with.
	/// </summary>
	private SelectContactDialog? _selectContactDialog;
	private ContactDialog? _contactDialog;
	private DataTable? _fSet;
	/// <summary>
	/// Contact rows for the focused company; SelectedContactId indexes into it by grid row
	/// position.
	/// </summary>
	private DataTable? _contactSet;
	private CompanyCreateDialog? _createDialog;
	/// <summary>
	/// Guards SetConnector so the filter list is built only once, even when a connector is set
	/// again.
	/// </summary>
	private bool _filtersAdded;
	private CompanyAddressDialog? _addressDialog;

	public CompanyModule()
	{
	    BuildControls();
	    WireGridView();

	    // The five columns added below must stay in the order DataGridGetValue maps by column
	    // index 0 to 4.
	    NiceGrid.Options = TreeGridOptions.toGridLines | TreeGridOptions.toHotTrack | TreeGridOptions.toHeader | TreeGridOptions.toSorting;
	    NiceGrid.AddColumn("Nr.", 140);
	    NiceGrid.AddColumn(Term.Name, 360);
	    NiceGrid.AddColumn(Term.Phone, 180);
	    NiceGrid.AddColumn(Term.CountryCode, 90);
	    NiceGrid.AddColumn(Term.ActiveItems, 90, DX_DisplayFormat.dfInteger);
	    NiceGrid.OnGetValue += DataGridGetValue;
	    // Only the first column gets an icon: relation 1 shows image 1, relation 2 shows image 2,
	    // any other relation shows image 0, and other columns or nodes without CompanyData get -1,
	    // meaning no image.
	    NiceGrid.OnGetImageIndex = (TreeGrid _, TreeGridNode node, int column, ref int imageIndex) =>
	    {
	        imageIndex = -1;
	        if (column == 0 && node.Data is CompanyData data)
		        imageIndex = (int)data.Relation switch { 1 => 1, 2 => 2, _ => 0 };
	    };
	    NiceGrid.OnChange += (_, _) => DataGridChange();

	    ContactsGrid.DataSource = _contactSource;
	    ContactsGrid.AddColumn(Term.Name2, "name", 240);
	    ContactsGrid.AddColumn(Term.Item2, "position", 160);
	    ContactsGrid.AddColumn(Term.Phone, "phone", 160);
	    ContactsGrid.AddColumn(Term.EMail, "mail", 360);
	    WireContacts();

	    var menu = new AcContextMenu();
	    menu.Items.Add(Base.Res.Command.Edit2, null, (_, _) => ModifyRecord());
	    menu.Items.Add(Term.Create, null, (_, _) => InsertRecord());
	    menu.Items.Add(new AcMenuSeparator());
	    menu.Items.Add(Term.Activate, null, (_, _) => SetStatus(DataStatus.dsOpened));
	    menu.Items.Add(Base.Res.Command.Deactivate, null, (_, _) => SetStatus(DataStatus.dsClosed));
	    NiceGrid.ContextMenuStrip = menu;

	    var addressesButton = new AcButton { Name = "AddressesButton", Text = Base.Res.Command.Addresses };
	    // Right-aligns the 110 by 24 button with the shipping address box, 26 pixels above it; for
	    // a box with Right 500 and Top 300 the button lands at x 390, y 274.
	    addressesButton.SetBounds(ShippingAddressBox.Right - 110, ShippingAddressBox.Top - 26, 110, 24);
	    addressesButton.Click += (_, _) => AddressesButtonClick();
	    ShippingAddressBox.Parent.Controls.Add(addressesButton);
	    addressesButton.BringToFront();
	}

	private object? SelectedContactId
	{
	    // Maps the grid's current row to the same index in _contactSet, which only holds while the
	    // grid shows rows in table order; it returns null when there is no row or the index is out
	    // of range.
	    get
	    {
		    var row = ContactsGrid.CurrentRow;
		    return row == null || _contactSet == null || row.Index < 0 || row.Index >= _contactSet.Rows.Count
			    ? null
			    : _contactSet.Rows[row.Index]["contact_id"];
	    }
	}

	private void WireContacts()
	{
	    ContactsGrid.AddColumn(Term.Projects, "programs", 260);
	    ContactsGrid.CellDoubleClick += (_, e) => { if (e.RowIndex >= 0) EditContactClick(); };

	    var menu = new AcContextMenu();
	    menu.Items.Add(Base.Res.Command.Edit3, null, (_, _) => EditContactClick());
	    menu.Items.Add(Base.Res.Command.Add2, null, (_, _) => NewContactClick());
	    menu.Items.Add(new AcMenuSeparator());
	    menu.Items.Add(Base.Res.Command.AssignExistingContact, null, (_, _) => AssignContactClick());
	    menu.Items.Add(Term.RemoveFromThisCompany, null, (_, _) => RemoveContactClick());
	    // Item indices 0, 1, 3 and 4 are edit, add, assign and remove; index 2 is the separator.
	    // Every action needs a focused company and a connector, and edit and remove also need a
	    // selected contact.
	    menu.Opening += (_, _) =>
	    {
	        var enabled = CurrentData != null && Connector != null;
	        menu.Items[0].Enabled = enabled && SelectedContactId != null;
	        menu.Items[1].Enabled = enabled;
	        menu.Items[3].Enabled = enabled;
	        menu.Items[4].Enabled = enabled && SelectedContactId != null;
	    };
	    ContactsGrid.ContextMenuStrip = menu;
	}

	/// <summary>
	/// Reads the active contacts (status 1) linked to the focused company, sorted by surname then
	/// forename, with their program numbers joined by " | ". If keepId is given, it moves the
	/// current cell back to that contact afterwards.
	/// </summary>
	private void LoadContacts(object? keepId = null)
	{
	    if (CurrentData == null || Connector == null) return;
	    _contactSet = Connector.OpenQuery("SELECT CONCAT_WS(\" \", contacts.forename, contacts.surname) AS name, contacts.position, contacts.mail, contacts.phone, contact_companies.*, " +
		    "(SELECT GROUP_CONCAT(contact_programs.program_no ORDER BY contact_programs.program_no SEPARATOR ' | ') FROM contact_programs WHERE contact_programs.contact_id = contacts.id) AS programs " +
		    "FROM contact_companies INNER JOIN contacts ON contact_companies.contact_id = contacts.id " +
		    "WHERE (contact_companies.company_no = " + Connector.VarToSql(CurrentData.Id) + ") " +
		    "AND (contacts.status = " + Connector.VarToSql(1) + ") " +
		    "ORDER BY contacts.surname, contacts.forename;");
	    _contactSource.Table = _contactSet;
	    _contactSource.Refresh();
	    // IDs are compared as strings so a numeric database value still matches an ID passed as
	    // another type. The loop is bounded by both row counts so it never indexes past either
	    // one.
	    if (keepId != null)
		    for (var i = 0; i < _contactSet.Rows.Count && i < ContactsGrid.Rows.Count; i++)
			    if (Convert.ToString(_contactSet.Rows[i]["contact_id"]) == Convert.ToString(keepId))
			    {
				    ContactsGrid.CurrentCell = ContactsGrid.Rows[i].Cells[0];
				    break;
			    }
	}

	/// <summary>
	/// Needs user rights on contacts. After the dialog succeeds, the new contact is recorded as
	/// created and then selected in the reloaded grid.
	/// </summary>
	private void NewContactClick()
	{
		if (Connector == null || CurrentData == null) return;
	    if (!Connector.UserHasRights(ModuleId.miContacts, ModuleRights.mrUser)) return;
	    _contactDialog ??= new ContactDialog { Connector = Connector };
	    if (!_contactDialog.Execute(CurrentData.Id)) return;
	    AddUpdate(_contactDialog.ContactId, ModuleId.miContacts, DataStatus.dsCreated);
	    LoadContacts(_contactDialog.ContactId);
	}

	private void EditContactClick()
	{
		if (Connector == null || CurrentData == null || SelectedContactId == null) return;
	    if (!Connector.UserHasRights(ModuleId.miContacts, ModuleRights.mrUser)) return;
	    _contactDialog ??= new ContactDialog { Connector = Connector };
	    var contactId = SelectedContactId;
	    if (_contactDialog.Execute(CurrentData.Id, contactId)) LoadContacts(contactId);
	}

	/// <summary>
	/// Needs leader rights. Each selected contact is linked on its own, so a failed insert only
	/// shows the already-assigned message for that contact and the loop goes on with the rest.
	/// </summary>
	private void AssignContactClick()
	{
		if (Connector == null || CurrentData == null) return;
	    if (!Connector.UserHasRights(ModuleId.miContacts, ModuleRights.mrLeader)) return;
	    _selectContactDialog ??= new SelectContactDialog { Connector = Connector };
	    if (!_selectContactDialog.Execute() || _selectContactDialog.ItemCount == 0) return;
	    for (var i = 0; i < _selectContactDialog.ItemCount; i++)
		    try
		    {
			    Connector.DoInsert("contact_companies",
				    new[] { "contact_id", "company_no" },
				    new object?[] { _selectContactDialog.KeyValue(i), CurrentData.Id });
		    }
		    catch (Exception)
		    {
				Dialogs.ShowDialog(Base.Res.Message.TheContactIsAlreadyAssigned);
		    }
	    LoadContacts();
	}

	/// <summary>
	/// Needs manager rights and a Yes answer. The link to this company is removed first, and the
	/// remaining links for the contact are then counted.
	/// </summary>
	private void RemoveContactClick()
	{
		if (Connector == null || CurrentData == null || SelectedContactId == null) return;
	    if (!Connector.UserHasRights(ModuleId.miContacts, ModuleRights.mrManager)) return;
	    if (Dialogs.ShowDialog(Base.Res.Message.RemoveContactFromThisCompany, MessageBoxButtons.YesNoCancel) != System.Windows.Forms.DialogResult.Yes) return;
	    var contactId = SelectedContactId;
	    Connector.DoDeleteSql("contact_companies",new[] { "contact_id", "company_no" }, new object?[] { contactId, CurrentData.Id });
	    var remaining = System.Convert.ToInt64(Connector.GetCount("*", "contact_companies", "contact_id = " + Connector.VarToSql(contactId)) ?? 0);
	    // Only when no company links remain, the user has leader rights and confirms again, is the
	    // contact itself deleted. Its update entries and program rows are deleted before the
	    // contacts row.
	    if (remaining == 0 && Connector.UserHasRights(ModuleId.miContacts, ModuleRights.mrLeader, false) &&
	        Dialogs.ShowDialog(Base.Res.Message.TheContactNoLongerBelongs, MessageBoxButtons.YesNoCancel) == System.Windows.Forms.DialogResult.Yes)
	    {
		    // parent_id is matched against the contact ID as a string.
		    Connector.DoSql("DELETE FROM updates WHERE (parent_type = " + Connector.VarToSql((int)ModuleId.miContacts) + ") AND (parent_id = " + Connector.VarToSql(Convert.ToString(contactId)) + ");");
		    Connector.DoSql("DELETE FROM contact_programs WHERE (contact_id = " + Connector.VarToSql(contactId) + ");");
		    Connector.DoSql("DELETE FROM contacts WHERE (contacts.id = " + Connector.VarToSql(contactId) + ");");
	    }
	    LoadContacts();
	}

	private readonly AcDataSource _editorSource = new AcDataSource();
	private readonly AcDataSource _contactSource = new AcDataSource();

	/// <summary>
	/// Number of the loaded company row as a string, or null when no record is loaded; it also
	/// gives the image parent ID below.
	/// </summary>
	public override object? RecordId
	    => _fSet == null || _fSet.Rows.Count <= 0 ? null : System.Convert.ToString(_fSet.Rows[0]["no"]);


	protected override string GetImageParentId() => RecordId?.ToString() ?? "";
	protected override uint GetImageId() => 0U;

	public CompanyData? CurrentData => NiceGrid.FocusedNode?.GetData() as CompanyData;

	/// <summary>
	/// View 1, the default, limits the list to companies whose status is 1 or lower. View 0 adds no
	/// condition.
	/// </summary>
	public override object? GetInfo(ModuleInfo info, int index)
	{
	    return info switch
	    {
		    ModuleInfo.miModuleID => 5,
		    ModuleInfo.miModuleName => "Company",
		    ModuleInfo.miTableName => "companies",
		    ModuleInfo.miModuleCaption => Term.Companies,
		    ModuleInfo.miSupportsFilter => true,
		    ModuleInfo.miSupportsObject => true,
		    ModuleInfo.miSupportsMail => true,
		    ModuleInfo.miSupportsHistory => false,
		    ModuleInfo.miSupportsGroup => true,
		    ModuleInfo.miViewCount => 2,
		    ModuleInfo.miViewDefaultIndex => 1,
		    ModuleInfo.miViewName => index == 0 ? Term.All : index == 1 ? Term.Active2 : "",
		    ModuleInfo.miViewSql => index == 1 ? "companies.status <= " + Connector.VarToSql(1) : "",
		    _ => null
	    };
	}

	/// <summary>
	/// Drops the loaded company and contact tables and unbinds both data sources. Load and
	/// DataGridChange call it first so stale data is never shown for a new selection.
	/// </summary>
	public override void CloseRecord()
	{
	    _fSet = null;
	    _contactSet = null;
	    _editorSource.Table = null;
	    _contactSource.Table = null;
	}

    protected override void SetConnector(Connector connector)
    {
        base.SetConnector(connector);
        // Runs before the null check, so the writer is set up even when the connector is cleared.
        UseWriter(_editorSource, "companies", "no");
        if (connector == null) return;
	    if (!_filtersAdded)
	    {
	        _filtersAdded = true;
		    AddFilter("Nr", "no LIKE :p1");
		    AddFilter(Term.Name, "name LIKE :p1");
		    AddFilter(Term.Selection, "no = :p1",
			    "SELECT no AS KeyField, name AS ListField FROM companies WHERE (status = " + Connector.VarToSql(1) + ") ORDER BY name");
		    AddFilter(Term.Country, "country_code = :p1");
		    AddFilter(Term.Connection, "intercompany = :p1");
		    AddFilter(Term.Relation, "relation = :p1");
	    }
	    // The quality status list comes from the database, so it is reloaded on every connector
	    // change.
	    LoadGenerics(QualityStatusBox, "companies", "quality_status");
	    _editorSource.Table = null;
    }

    /// <summary>
    /// Adds each generic row as "label=value", from column 1 and column 0; a row (3, "Approved")
    /// becomes "Approved=3". It relies on a connector having been set.
    /// </summary>
    private void LoadGenerics(AcComboBox box, string table, string field)
    {
	    box.Items.Clear();
	    foreach (DataRow row in Connector!.OpenQuery(ConnectorSql.GenericSql(table, field)).Rows)
		    box.Items.Add(Convert.ToString(row[1]) + "=" + Convert.ToString(row[0]));
    }

    /// <summary>
    /// An empty filter loads all companies. part_count counts active part links whose part has
    /// status 1, and a null count is stored as 0.
    /// </summary>
    public override void Load(string filter)
    {
	    CloseRecord();
	    NiceGrid.Clear();
	    if (Connector == null) return;
	    var where = filter != "" ? " WHERE (" + filter + ")" : "";
	    var set = Connector.OpenQuery("SELECT no, status, relation, name, phone, country_code, " +
	        "(SELECT COUNT(*) FROM part_companies LEFT JOIN parts ON part_companies.part_no = parts.no WHERE (part_companies.company_no = companies.no) AND (part_companies.active > 0) AND (parts.status = 1)) AS part_count " +
		    "FROM companies" + where + ";");
	    // Nodes are added between BeginUpdate and EndUpdate, and the finally block makes sure
	    // updating resumes even if building a node throws.
	    NiceGrid.BeginUpdate();
	    try
	    {
		    foreach (DataRow row in set.Rows)
			    NiceGrid.AddChild(null!, new CompanyData
			    {
				    Id = Convert.ToString(row["no"]) ?? "",
				    State = (DataStatus)Convert.ToInt32(row["status"]),
				    Relation = (CompanyRelation)Convert.ToInt32(row["relation"]),
				    Name = Convert.ToString(row["name"]) ?? "",
				    Phone = Convert.ToString(row["phone"]) ?? "",
				    CountryCode = Convert.ToString(row["country_code"]) ?? "",
				    ActiveParts = row["part_count"] is DBNull ? 0 : System.Convert.ToInt32(row["part_count"])
			    });
	    }
	    finally
	    {
		    NiceGrid.EndUpdate();
	    }
	    // If nothing is focused after loading, the first node is focused and selected, which shows
	    // its record.
	    if (NiceGrid.TotalCount >= 1 && NiceGrid.FocusedNode == null)
	    {
		    NiceGrid.FocusedNode = NiceGrid.GetFirst();
		    NiceGrid.SetSelected(NiceGrid.FocusedNode, true);
	    }
    }

    private static void DataGridGetValue(TreeGrid sender, int column, object? nodeData, ref object value)
    {
	    if (nodeData is not CompanyData d) return;
	    value = column switch
	    {
		    0 => d.Id,
		    1 => d.Name,
		    2 => d.Phone,
		    3 => d.CountryCode,
		    4 => d.ActiveParts,
		    _ => ""
	    };
    }

    /// <summary>
    /// Also used as a refresh after status or default-address changes, since it rereads the whole
    /// row and the contacts.
    /// </summary>
    private void DataGridChange()
    {
	    CloseRecord();
	    if (CurrentData == null || Connector == null) return;
	    _fSet = Connector.OpenQuery("SELECT companies.* FROM companies WHERE (no = " + Connector.VarToSql(CurrentData.Id) + ");");
	    _editorSource.Table = _fSet;
	    ShowHeader();
		LoadContacts();
	}

	/// <summary>
	/// Binds the row to the controls tagged EditorSource and then sets the header text boxes
	/// directly, using empty text for null columns.
	/// </summary>
	private void ShowHeader()
	{
		if (_fSet == null || _fSet.Rows.Count == 0) return;
		var row = _fSet.Rows[0];
		DbBinding.Fill(this, row, "EditorSource");

		CompanyNoBox.Text = Convert.ToString(row["no"]) ?? "";
		CompanyNameBox.Text = Convert.ToString(row["name"]) ?? "";
		CompanyAddressBox.Text = Convert.ToString(row["address"]) ?? "";
		CompanyPhoneBox.Text = Convert.ToString(row["phone"]) ?? "";
		CompanyFaxBox.Text = Convert.ToString(row["fax"]) ?? "";
		CompanyMailBox.Text = Convert.ToString(row["mail"]) ?? "";
		CompanyWebBox.Text = Convert.ToString(row["web"]) ?? "";
		ShippingAddressBox.Text = Convert.ToString(row["shipping_address"]) ?? "";
		RichFrame_.RichBox.Content = Convert.ToString(row["comment"]) ?? "";
	}

	/// <summary>
	/// Needs leader rights on companies and a confirmation. Activating an already opened company
	/// does nothing, and deactivating is refused when the current status value is 2 or higher. On
	/// success the record is reread.
	/// </summary>
	public override bool SetStatus(DataStatus status)
	{
		if (Connector == null || _fSet == null || _fSet.Rows.Count == 0) return false;
		if (!Connector.UserHasRights(ModuleId.miCompanies, ModuleRights.mrLeader)) return false;
		var current = (DataStatus)Convert.ToInt32(_fSet.Rows[0]["status"]);
		if (status == DataStatus.dsOpened && current == DataStatus.dsOpened) return false;
		if (status == DataStatus.dsClosed && (int)current >= 2) return false;
		if (Dialogs.DX_ShowExclamation(status == DataStatus.dsOpened ? "Firma aktivieren?" : "Firma deaktivieren?") != System.Windows.Forms.DialogResult.Yes) return false;
		Connector.DoUpdate("companies", ["status"], [(int)status],
			"no = " + Connector.VarToSql(Convert.ToString(_fSet.Rows[0]["no"])), false);
		DataGridChange();
		return true;
	 }

	 /// <summary>
	 /// An empty number or one already matched by LIKE in companies stops the insert. The company
	 /// is written with status 1, recorded as created, added to the tree, focused and put straight
	 /// into editing.
	 /// </summary>
	 protected override void InsertRecord()
	 {
		if (Connector == null) return;
	    if (!Connector.UserHasRights(ModuleId.miCompanies, ModuleRights.mrUser)) return;
	    _createDialog ??= new CompanyCreateDialog();
	    if (!_createDialog.Execute()) return;
	    var no = _createDialog.NoValue;
	    if (no == "") return;
	    if (Convert.ToInt64(Connector.GetCount("no", "companies", "no LIKE " + Connector.VarToSql(no)) ?? 0) > 0)
	    {
			Dialogs.DX_ShowError(Term.DuplicateEntry);
		    return;
	    }
	    Connector.DoInsert("companies", ["no", "name", "status", "relation"],
		    [no, _createDialog.NameValue, 1, _createDialog.RelationValue]);

	    AddUpdate(no, ModuleId, DataStatus.dsCreated);

	    // also add to the live tree and jump straight into edit mode
	    var node = NiceGrid.AddChild(null!, new CompanyData
	    {
		    Id = no, Name = _createDialog.NameValue, State = DataStatus.dsCreated,
		    Relation = (CompanyRelation)_createDialog.RelationValue - 1
	    });
	    NiceGrid.FocusedNode = node;
	    Editing = true;
    }

    protected override bool ModifyRecord()
    {
	    // Only switches to editing mode, which unlocks the bound controls. SaveRecord writes the
	    // values back.
	    if (_fSet == null || _fSet.Rows.Count == 0) return false;
	    if (Connector == null || !Connector.UserHasRights(ModuleId.miCompanies, ModuleRights.mrUser)) return false;
	    Editing = true;
	    return true;
    }

    /// <summary>
    /// Writes the ten editable columns from the controls. Combo boxes go through IntOrNull, so an
    /// empty choice is stored as null. The tree node's name and phone are then updated to match,
    /// without rereading _fSet.
    /// </summary>
    protected override bool SaveRecord()
    {
		if (Connector == null || _fSet == null || _fSet.Rows.Count == 0) return false;
	    Connector.DoUpdate("companies",
		    new[] { "name", "address", "phone", "fax", "mail", "web", "shipping_address", "comment", "quality_status", "intercompany" },
		    new object?[]
		    {
			    CompanyNameBox.Text, CompanyAddressBox.Text, CompanyPhoneBox.Text, CompanyFaxBox.Text,
			    CompanyMailBox.Text, CompanyWebBox.Text, ShippingAddressBox.Text, RichFrame_.RichBox.Content,
			    DbBinding.IntOrNull(QualityStatusBox), DbBinding.IntOrNull(InterCompanyBox)
		    },
		    "no = " + Connector.VarToSql(Convert.ToString(_fSet.Rows[0]["no"])), true);
	    if (CurrentData != null)
	    {
		    CurrentData.Name = CompanyNameBox.Text;
		    CurrentData.Phone = CompanyPhoneBox.Text;
		    NiceGrid.InvalidateNode(NiceGrid.FocusedNode);
	    }
	    Editing = false;
	    return true;
    }

    protected override void SetEditing(bool value)
    {
	    base.SetEditing(value);
	    // While editing, the tree is disabled so the focused node cannot change, since a focus
	    // change runs DataGridChange and replaces the record being edited.
	    NiceGrid.Enabled = !value;
    }

    public override void DeleteRecord(object? sender)
    {
	    Dialogs.DX_ShowInfo(Base.Res.Message.CompaniesCannotBeDeletedPlease);
    }

    /// <summary>
    /// Same node refresh as at the end of SaveRecord, but without writing to the database.
    /// </summary>
    public override void UpdateItem()
    {
	    if (CurrentData == null) return;
	    CurrentData.Name = CompanyNameBox.Text;
	    CurrentData.Phone = CompanyPhoneBox.Text;
	    NiceGrid.InvalidateNode(NiceGrid.FocusedNode);
    }

    public override string GetGroupData(int index) => "";

    protected override void ViewBoxChanged()
    {
    }

    /// <summary>
    /// Blocked while editing. After the dialog closes, the record is reread only when the default
    /// address changed, so the shipping address box shows the new value.
    /// </summary>
    private void AddressesButtonClick()
    {
	    if (Connector == null || CurrentData == null) return;
	    if (Editing)
	    {
		    Dialogs.DX_ShowError(Base.Res.Message.PleaseFinishEditingFirst);
		    return;
	    }
	    _addressDialog ??= new CompanyAddressDialog { Connector = Connector };
	    _addressDialog.Execute(CurrentData.Id);
	    if (_addressDialog.DefaultChanged) DataGridChange();
    }
}
