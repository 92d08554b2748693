/*
 * Collects a new part's number, revision, name, group and optional supplier, then returns them
 * through GetValue by field name. The constructor builds the controls, hooks every required input
 * to Validate and loads the group list when the form loads. Group names fill the combo box while
 * their keys go into _groupIds at the same positions, so the selected index maps back to a key.
 * Supplier selection goes through a reused SelectCompanyDialog, fills the hidden number box and
 * the name box, and looks up the address.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using Zentevik.Connector;
using Zentevik.Controls;
using DalreTec.Base;
using DalreTec.Module;

namespace DalreTec.Parts;

public class PartCreateDialog : BaseDialog
{
    /// <summary>
    /// Created on the first supplier selection and kept, so later selections reuse the same dialog
    /// instance.
    /// </summary>
    private SelectCompanyDialog _companyFilter;

    internal AcLabel Label1;
    internal AcLabel Label2;
    internal AcLabel Label3;
    internal AcLabel Label4;
    internal AcLabel Label5;
    internal AcEdit PartNoBox;
    internal AcEdit PartNameBox;
    internal AcComboBox PartGroupBox;
    internal AcMemo VendorAddressBox;
    internal AcButton VendorSelectBtn;
    internal AcEdit VendorNameBox;
    internal AcEdit VendorNoBox;
    internal AcEdit PartRevisionBox;

    /// <summary>
    /// Kept parallel to PartGroupBox.Items: position i in both lists comes from the same generics
    /// row.
    /// </summary>
    private readonly List<string> _groupIds = new();

    public PartCreateDialog(Connector connector)
    {
        BuildControls();
        // Assigned after BuildControls, but LoadGroups only runs on Load, so the connector must be
        // set before the form is shown; a null connector leaves the group list empty.
        Connector = connector;

        PartNoBox.TextChanged += (_, _) => Validate();
        PartRevisionBox.TextChanged += (_, _) => Validate();
        PartNameBox.TextChanged += (_, _) => Validate();
        PartGroupBox.TextChanged += (_, _) => Validate();
        VendorSelectBtn.Click += (_, _) => VendorSelectBtnClick();

        Load += (_, _) => LoadGroups();
    }

    /// <summary>
    /// Clears every field so entries from an earlier run don't carry over, and the explicit
    /// Validate call sets Locked for the empty form even if clearing raises no change event.
    /// </summary>
    public new bool Execute()
    {
        PartNoBox.Text = "";
        PartRevisionBox.Text = "";
        PartNameBox.Text = "";
        PartGroupBox.ItemIndex = -1;
        VendorNoBox.Text = "";
        VendorNameBox.Text = "";
        VendorAddressBox.Text = "";
        Validate();
        return base.Execute(Res.Command.Create, "");
    }

    /// <summary>
    /// "group_no" yields the key from _groupIds, not the shown name; with no selection (ItemIndex
    /// -1) or an index past the key list it yields null, as does any unknown field name.
    /// </summary>
    public object GetValue(string fieldName) => fieldName switch
    {
        "no" => PartNoBox.Text,
        "revision" => PartRevisionBox.Text,
        "name" => PartNameBox.Text,
        "group_no" => PartGroupBox.ItemIndex >= 0 && PartGroupBox.ItemIndex < _groupIds.Count ? _groupIds[PartGroupBox.ItemIndex] : null,
        "company_no" => VendorNoBox.Text,
        _ => null
    };

    /// <summary>
    /// Both lists are cleared together so their positions stay aligned whenever groups are
    /// reloaded.
    /// </summary>
    private void LoadGroups()
    {
        PartGroupBox.Items.Clear();
        _groupIds.Clear();
        if (Connector is null) return;

        var dt = Connector.OpenQuery(
            "SELECT no, name FROM generics " +
            "WHERE (table_name = " + Connector.VarToSql("parts") + ") " +
            "AND (field_name = " + Connector.VarToSql("group_no") + ") ORDER BY no;");

        foreach (DataRow row in dt.Rows)
        {
            // The ?? fallback still adds an entry, so the two lists always grow to the same
            // length.
            _groupIds.Add(Convert.ToString(row[0]) ?? "");
            PartGroupBox.Items.Add(Convert.ToString(row[1]) ?? "");
        }
    }

    private void VendorSelectBtnClick()
    {
        if (Connector is null) return;
        _companyFilter ??= new SelectCompanyDialog { Connector = Connector };

        // A cancelled dialog or an empty result leaves any earlier supplier unchanged; otherwise
        // only the first item is used.
        if (!_companyFilter.Execute() || _companyFilter.ItemCount == 0) return;

        VendorNoBox.Text = _companyFilter.KeyValue(0);
        VendorNameBox.Text = _companyFilter.ListValue(0);

        // A failed address lookup shows the unknown-address text instead, while the supplier
        // number and name already set are kept.
        try
        {
            VendorAddressBox.Text = Convert.ToString(
                Connector.GetValue("address", "companies",
                    "no = " + Connector.VarToSql(_companyFilter.KeyValue(0)))) ?? "";
        }
        catch (Exception)
        {
            VendorAddressBox.Text = Res.Term.AddressUnknown;
        }

        Validate();
    }

    private void Validate()
    {
        // Number, revision, name and a group choice are required; the supplier is not checked. For
        // example, all text filled but no group selected (ItemIndex -1) still sets Locked to true.
        Locked = PartNoBox.Text == "" || PartRevisionBox.Text == "" ||
                 PartNameBox.Text == "" || PartGroupBox.ItemIndex < 0;
    }

    private void BuildControls()
    {
        BuildFooter();
        SuspendLayout();

        ClientSize = new(448, 496);
        Text = Res.Term.CreateNewItem;
        FormBorderStyle = FormBorderStyle.FixedDialog;
        StartPosition = FormStartPosition.CenterParent;

        Label1 = new() { Name = "Label1" };
        Label1.SetBounds(14, 7, 52, 16); Label1.AutoSize = true; Label1.Text = Res.Term.PartNo;

        Label2 = new() { Name = "Label2" };
        Label2.SetBounds(14, 63, 87, 16); Label2.AutoSize = true; Label2.Text = Res.Term.Description2;

        Label3 = new() { Name = "Label3" };
        Label3.SetBounds(14, 170, 47, 16); Label3.AutoSize = true; Label3.Text = Res.Term.Group;

        Label4 = new() { Name = "Label4" };
        Label4.SetBounds(14, 231, 57, 16); Label4.AutoSize = true; Label4.Text = Res.Term.Supplier;

        Label5 = new() { Name = "Label5" };
        Label5.SetBounds(301, 7, 54, 16); Label5.AutoSize = true; Label5.Text = Res.Term.Revision;

        PartNoBox = new() { Name = "PartNoBox" };
        PartNoBox.SetBounds(14, 27, 270, 23);
        PartNoBox.TabIndex = 0;

        PartNameBox = new() { Name = "PartNameBox" };
        PartNameBox.SetBounds(14, 83, 420, 72);
        PartNameBox.TabIndex = 1;

        PartGroupBox = new() { Name = "PartGroupBox" };
        PartGroupBox.SetBounds(14, 190, 270, 23);
        PartGroupBox.TabIndex = 2;

        VendorAddressBox = new() { Name = "VendorAddressBox" };
        VendorAddressBox.SetBounds(14, 289, 420, 152);
        // The supplier name and address are read-only, so they change only through the select
        // button.
        VendorAddressBox.ReadOnly = true;
        VendorAddressBox.TabIndex = 3;

        VendorSelectBtn = new() { Name = "VendorSelectBtn" };
        VendorSelectBtn.SetBounds(296, 250, 138, 26);
        VendorSelectBtn.Text = Res.Command.Select3;
        VendorSelectBtn.TabIndex = 4;

        VendorNameBox = new() { Name = "VendorNameBox" };
        VendorNameBox.SetBounds(14, 251, 270, 23);
        VendorNameBox.ReadOnly = true;
        VendorNameBox.TabIndex = 5;

        VendorNoBox = new() { Name = "VendorNoBox" };
        VendorNoBox.SetBounds(301, 190, 138, 23);
        // Hidden, yet it holds the supplier key that GetValue returns for "company_no".
        VendorNoBox.Visible = false;
        VendorNoBox.TabIndex = 6;

        PartRevisionBox = new() { Name = "PartRevisionBox" };
        PartRevisionBox.SetBounds(301, 27, 138, 23);
        PartRevisionBox.TabIndex = 7;

        Controls.Add(Label1);
        Controls.Add(Label2);
        Controls.Add(Label3);
        Controls.Add(Label4);
        Controls.Add(Label5);
        Controls.Add(PartNoBox);
        Controls.Add(PartNameBox);
        Controls.Add(PartGroupBox);
        Controls.Add(VendorAddressBox);
        Controls.Add(VendorSelectBtn);
        Controls.Add(VendorNameBox);
        Controls.Add(VendorNoBox);
        Controls.Add(PartRevisionBox);
        FooterPanel.SendToBack();
        ResumeLayout(false);
    }
}
