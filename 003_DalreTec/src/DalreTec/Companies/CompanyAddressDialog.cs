/*
 * Lets the user list, add, edit, delete and pick defaults among the company_addresses rows of one
 * company, each keyed by company number, kind and label. Execute stores the number and loads the
 * grid. Moving the grid selection fills the label, kind and address editors, and each button
 * writes back through the Connector, then reloads and reselects the touched row by label and kind.
 * _keyLabel and _keyKind remember the key of the row last shown, so a save can tell a new row from
 * an edited one and remove the old key when it changed. Choosing a default clears the flag on the
 * other rows of that kind and copies the address text into the companies row.
 */
using System.Data;
using Zentevik.Connector;
using Zentevik.Controls;
using DalreTec.Base;
using static DalreTec.Base.Res;
using Message = DalreTec.Base.Res.Message;

namespace DalreTec.Companies;

/// <summary>
/// Addresses behind a company number: a label (location or unit) with a kind and
/// address lines. The default of each kind is copied to the company record.
/// </summary>
public class CompanyAddressDialog : BaseDialog
{
    /// <summary>
    /// Set by MakeDefault whenever a default address is copied into the companies row. Execute
    /// clears it, so after the dialog closes a caller can read whether that row was written.
    /// </summary>
    public bool DefaultChanged { get; private set; }

    /// <summary>
    /// These are both the values of the kind column and the item indexes of KindBox. Every other
    /// kind value or index is treated as shipping.
    /// </summary>
    private const int KindBilling = 0;
    private const int KindShipping = 1;

    private string _companyNo = "";
    private readonly AcDataSource _source = new();
    private DataTable? _table;
    /// <summary>
    /// Key of the row loaded into the editors. A null label means the editors hold a new, unsaved
    /// address.
    /// </summary>
    private string? _keyLabel;
    private int _keyKind;

    public CompanyAddressDialog()
    {
        BuildControls();
        AddressGrid.DataSource = _source;
        AddressGrid.AddColumn(Term.Name, "label", 250);
        AddressGrid.AddColumn(Term.Kind, "kind_text", 120);
        AddressGrid.AddColumn(Term.Default, "default_text", 90, "", HorizontalAlignment.Center);
        AddressGrid.CurrentCellChanged += delegate { ShowCurrent(); };
        NewButton.Click += delegate { NewAddress(); };
        SaveButton.Click += delegate { SaveAddress(); };
        DeleteButton.Click += delegate { DeleteAddress(); };
        DefaultButton.Click += delegate { SetDefault(); };
    }

    /// <summary>
    /// Clears DefaultChanged and loads the rows before showing the modal dialog, so one instance
    /// can be reused for several companies.
    /// </summary>
    public void Execute(string companyNo)
    {
        _companyNo = companyNo;
        DefaultChanged = false;
        Reload(null, 0);
        Execute(DialogButtons.dbSimple);
    }

    /// <summary>
    /// Requeries the company's addresses ordered by kind then label, rebinds the grid and selects
    /// the row matching selectLabel and selectKind, else row 0. With no rows, ShowCurrent falls
    /// through to NewAddress and leaves the editors empty.
    /// </summary>
    private void Reload(string? selectLabel, int selectKind)
    {
        if (Connector == null)
        {
            return;
        }

        _table = Connector.OpenQuery("SELECT label, kind, address, is_default, " + "IF(kind = 0, 'Rechnung', 'Lieferung') AS kind_text, IF(is_default > 0, 'ja', '') AS default_text " + "FROM company_addresses WHERE (company_no = " + Connector.VarToSql(_companyNo) + ") ORDER BY kind, label;");
        _source.Table = _table;
        _source.Refresh();
        var row = 0;
        if (selectLabel != null)
        {
            // The scan does not stop at a match, so the last matching row wins. With no match, row
            // stays 0.
            for (var i = 0; i < _table.Rows.Count; i++)
            {
                if (Dbv.Str(_table.Rows[i]["label"]) == selectLabel && Dbv.Int(_table.Rows[i]["kind"]) == selectKind)
                {
                    row = i;
                }
            }
        }

        // Checks both counts, so an empty result or a grid with fewer rows never indexes past the
        // grid's rows.
        if (_table.Rows.Count > 0 && row < AddressGrid.Rows.Count)
        {
            AddressGrid.CurrentCell = AddressGrid.Rows[row].Cells[0];
        }

        ShowCurrent();
    }

    /// <summary>
    /// Uses the grid row index as a table row index, which relies on the grid showing _table rows
    /// in table order. Returns null when nothing is selected or the index lies outside the table.
    /// </summary>
    private DataRow? CurrentRow()
    {
        var i = AddressGrid.CurrentRow?.Index ?? -1;
        return _table == null || i < 0 || i >= _table.Rows.Count ? null : _table.Rows[i];
    }

    /// <summary>
    /// Runs on every grid cell change and after each reload, so the editors and the remembered key
    /// follow the selection.
    /// </summary>
    private void ShowCurrent()
    {
        var row = CurrentRow();
        if (row == null)
        {
            NewAddress();
            return;
        }

        _keyLabel = Dbv.Str(row["label"]);
        _keyKind = Dbv.Int(row["kind"]);
        LabelBox.Text = _keyLabel;
        // Example: kind 0 shows billing, while kind 1 or any other nonzero value shows shipping.
        KindBox.ItemIndex = _keyKind != KindBilling ? KindShipping : KindBilling;
        AddressBox.Text = Dbv.Str(row["address"]);
    }

    /// <summary>
    /// Clearing _keyLabel marks the next save as an insert. A new address starts out as shipping.
    /// </summary>
    private void NewAddress()
    {
        _keyLabel = null;
        LabelBox.Text = "";
        KindBox.ItemIndex = KindShipping;
        AddressBox.Text = "";
        LabelBox.Focus();
    }

    /// <summary>
    /// An index of -1, meaning nothing is picked, also maps to shipping.
    /// </summary>
    private int SelectedKind => KindBox.ItemIndex != KindBilling ? KindShipping : KindBilling;

    /// <summary>
    /// Upserts the address under the key taken from the editors: the trimmed label, which must not
    /// be empty, and the kind from KindBox.
    /// </summary>
    private void SaveAddress()
    {
        if (Connector == null)
        {
            return;
        }

        var label = LabelBox.Text.Trim();
        if (label == "")
        {
            Dialogs.DX_ShowError(Message.PleaseEnterAName);
            return;
        }

        var kind = SelectedKind;
        string where = "(company_no = " + Connector.VarToSql(_companyNo) + ") AND (kind = " + Connector.VarToSql(kind) + ") AND (label = " + Connector.VarToSql(label) + ")";
        var isNew = _keyLabel == null;
        // relabel is true only when both label and kind are unchanged, and in that case no old row
        // has to be removed.
        var relabel = !isNew && _keyLabel == label && _keyKind == kind;
        // Read from the grid selection before anything changes, so a default row that is renamed
        // or moved keeps its default flag through the insert below.
        var makeDefault = !isNew && CurrentRow() is { } cur && Dbv.Int(cur["is_default"]) > 0;
        if (!isNew && !relabel)
        {
            // the renamed or moved address is recreated under its new key
            Connector.DoDeleteSql("company_addresses", ["company_no", "kind", "label"], [_companyNo, _keyKind, _keyLabel]);
        }

        // If the target key already exists, only its address is overwritten and its default flag
        // stays as it was.
        if (Convert.ToInt64(Connector.GetCount("*", "company_addresses", where) ?? 0) > 0L)
        {
            Connector.DoUpdate("company_addresses", ["address"], [AddressBox.Text], where);
        }
        else
        {
            Connector.DoInsert("company_addresses", ["company_no", "kind", "label", "address", "is_default"], [_companyNo, kind, label, AddressBox.Text, makeDefault ? 1 : 0]);
        }

        // Checks whether the kind still has no default row. Example: the first billing address
        // saved for a company finds zero defaults, so it becomes the default and is copied to the
        // company's address field.
        var first = Convert.ToInt64(Connector.GetCount("*", "company_addresses", "(company_no = " + Connector.VarToSql(_companyNo) + ") AND (kind = " + Connector.VarToSql(kind) + ") AND (is_default > 0)") ?? 0L) == 0L;
        Reload(label, kind);
        // MakeDefault also runs when the saved row was already the default, so the company record
        // receives the edited address text.
        if (first || makeDefault)
        {
            MakeDefault(label, kind);
        }
    }

    private void DeleteAddress()
    {
        var row = CurrentRow();
        if (row == null || Connector == null)
        {
            return;
        }

        // Only an explicit Yes deletes. The row is removed by its key as shown in the grid, not by
        // the current contents of the editors.
        if (Dialogs.DX_ShowExclamation(Message.DeleteThisAddressExistingOrders) != DialogResult.Yes)
        {
            return;
        }

        Connector.DoDeleteSql("company_addresses", ["company_no", "kind", "label"], [_companyNo, Dbv.Int(row["kind"]), Dbv.Str(row["label"])]);
        Reload(null, 0);
    }

    private void SetDefault()
    {
        var row = CurrentRow();
        if (row == null)
        {
            return;
        }

        MakeDefault(Dbv.Str(row["label"]), Dbv.Int(row["kind"]));
    }

    /// <summary>
    /// Writes in this order: clear is_default on every row of the kind, set it on the chosen label,
    /// then read that row's address back. The address goes into companies.address for billing or
    /// companies.shipping_address for shipping, and DBNull is stored as an empty string.
    /// </summary>
    private void MakeDefault(string label, int kind)
    {
        if (Connector == null)
        {
            return;
        }

        var kindWhere = "(company_no = " + Connector.VarToSql(_companyNo) + ") AND (kind = " + Connector.VarToSql(kind) + ")";
        Connector.DoUpdate("company_addresses", ["is_default"], [0], kindWhere);
        Connector.DoUpdate("company_addresses", ["is_default"], [1], kindWhere + " AND (label = " + Connector.VarToSql(label) + ")");
        var address = Connector.GetValue("address", "company_addresses", kindWhere + " AND (label = " + Connector.VarToSql(label) + ")");
        Connector.DoUpdate("companies", [kind == KindBilling ? "address" : "shipping_address"], [address is DBNull ? "" : Convert.ToString(address) ?? ""], "no = " + Connector.VarToSql(_companyNo));
        DefaultChanged = true;
        Reload(label, kind);
    }

    private void BuildControls()
    {
        BuildFooter();
        Text = "Adressen der Firma";
        FormBorderStyle = FormBorderStyle.FixedDialog;
        StartPosition = FormStartPosition.CenterParent;
        ClientSize = new Size(640, 470);
        YesButton.Text = Command.Close;
        // Hides the base footer's Cancel and No buttons together with their panels, leaving Yes,
        // captioned Close, as the only footer button.
        CancelButton.Visible = false;
        CancelButton.Parent.Visible = false;
        NoButton.Visible = false;
        NoButton.Parent.Visible = false;
        AddressGrid = new AcDBGrid { Name = "AddressGrid", Left = 12, Top = 12, Width = 616, Height = 150 };
        LabelCaption = new AcLabel { Text = "Bezeichnung (Ort / Abladestelle)", Left = 12, Top = 174, AutoSize = true };
        LabelBox = new AcEdit { Left = 12, Top = 194, Width = 380, Height = 23 };
        KindCaption = new AcLabel { Text = "Art", Left = 408, Top = 174, AutoSize = true };
        KindBox = new AcComboBox { Left = 408, Top = 194, Width = 220, Height = 23 };
        KindBox.Items.AddRange(["Rechnung", "Lieferung"]);
        AddressCaption = new AcLabel { Text = "Adresse", Left = 12, Top = 228, AutoSize = true };
        AddressBox = new AcMemo { Left = 12, Top = 248, Width = 616, Height = 110 };
        NewButton = new AcButton { Text = "Neu", Left = 12, Top = 372, Width = 140, Height = 32 };
        SaveButton = new AcButton { Text = Command.Save, Left = 160, Top = 372, Width = 140, Height = 32 };
        DeleteButton = new AcButton { Text = Command.Delete, Left = 308, Top = 372, Width = 140, Height = 32 };
        DefaultButton = new AcButton { Text = "Als Standard", Left = 488, Top = 372, Width = 140, Height = 32 };
        Controls.Add(AddressGrid);
        Controls.Add(LabelCaption);
        Controls.Add(LabelBox);
        Controls.Add(KindCaption);
        Controls.Add(KindBox);
        Controls.Add(AddressCaption);
        Controls.Add(AddressBox);
        Controls.Add(NewButton);
        Controls.Add(SaveButton);
        Controls.Add(DeleteButton);
        Controls.Add(DefaultButton);
        // Keeps the footer in front of the controls added above.
        FooterPanel.BringToFront();
    }

    internal AcDBGrid AddressGrid;

    internal AcLabel LabelCaption;

    internal AcLabel KindCaption;

    internal AcLabel AddressCaption;

    internal AcEdit LabelBox;

    internal AcComboBox KindBox;

    internal AcMemo AddressBox;

    internal AcButton NewButton;

    internal AcButton SaveButton;

    internal AcButton DeleteButton;

    internal AcButton DefaultButton;
}
