using System;
using System.Data;
using System.Globalization;
using System.Windows.Forms;
using Zentevik.Controls;
using Zentevik.Connector;
using DalreTec.Base;

namespace DalreTec.Invoices;

public class InvoiceDetailDialog : BaseDialog
{
    // --- Form-Designer-Style Field References ---
    internal AcLabel Label2;
    internal AcLabel Label1;
    internal AcLabel Label3;
    internal AcLabel Label4;
    internal AcLabel Label5;
    internal AcLabel Label6;
    internal AcComboBox bxType;
    internal AcButton btPartNo;
    internal AcEdit bxQuantity;
    internal AcEdit bxPrice;
    internal AcComboBox bxReferenceNo;
    internal AcMemo bxDescription;
    internal AcComboBox bxPartNo;
    internal AcMemo bxPartName;
    internal AcMemo bxReferenceTitle;

    // --- Instance Data ---
    private string _vendorNo = "";
    private readonly System.Collections.Generic.List<int> _categories = [];

    public InvoiceDetailDialog()
    {
        BuildControls();

        ((Control)bxPartNo).TextChanged += (_, _) => { PartNoChange(); };
        ((Control)bxReferenceNo).TextChanged += (_, _) => { ReferenceNoChange(); };
        ((Control)bxType).TextChanged += (_, _) => { Validate(); };
        ((Control)bxQuantity).TextChanged += (_, _) => { Validate(); };
        ((Control)bxPrice).TextChanged += (_, _) => { Validate(); };
        ((Control)this.btOk).Click += (_, _) => { this.DialogResult = DialogResult.Yes; };
        ((Control)this.btCancel).Click += (_, _) => { this.DialogResult = DialogResult.Cancel; };
        this.Shown += (_, _) => { Clear(); ((Control)bxType).Focus(); };
    }

    public bool Execute(string vendorNo)
    {
        _vendorNo = vendorNo;
        if (_vendorNo == "") return false;
        SetupItems();
        return ShowDialog() == DialogResult.Yes;
    }

    public void Clear()
    {
        bxType.ItemIndex = -1;
        bxPartNo.ItemIndex = -1;
        ((Control)bxPartName).Text = "";
        ((Control)bxDescription).Text = "";
        ((Control)bxQuantity).Text = (1).ToString("F2", CultureInfo.CurrentCulture);
        ((Control)bxPrice).Text = "0";
        bxReferenceNo.ItemIndex = -1;
        ((Control)bxReferenceNo).Text = "";
        ((Control)bxReferenceTitle).Text = "";
    }

    private static double ToFloat(string text)
        => double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out var d) ? d : 0;

    public double GetPrice()
        => ToFloat(((Control)bxPrice).Text);

    public double GetQuantity()
        => ToFloat(((Control)bxQuantity).Text);

    public string GetDescription()
        => ((Control)bxDescription).Text;

    public string GetPartNo()
        => ((Control)bxPartNo).Text;

    public string GetReferenceNo()
        => ((Control)bxReferenceNo).Text;

    public int GetType_()
        => bxType.ItemIndex >= 0 && bxType.ItemIndex < _categories.Count ? _categories[bxType.ItemIndex] : 0;

    public int GetCategory() => GetType_();

    private void PartNoChange()
    {
        ((Control)bxPartName).Text = "";
        var p = Connector?.GetValue("name", "parts", "no = " + Connector.VarToSql(((Control)bxPartNo).Text));
        if (p == null || p is DBNull) { Validate(); return; }
        ((Control)bxPartName).Text = Convert.ToString(p) ?? "";
        Validate();
    }

    private void ReferenceNoChange()
    {
        ((Control)bxReferenceTitle).Text = "";
        var t = Connector?.GetValue("title", "issues", "no = " + Connector.VarToSql(((Control)bxReferenceNo).Text));
        if (t == null || t is DBNull) { Validate(); return; }
        ((Control)bxReferenceTitle).Text = Convert.ToString(t) ?? "";
        Validate();
    }

    private void SetupItems()
    {
        if (Connector == null) return;

        void Category(string name, int id)
        {
            bxType.Items.Add(name);
            _categories.Add(id);
        }

        bxType.Items.Clear();
        _categories.Clear();
        Category("Materialkosten", 1);
        Category("Hilfsmaterialkosten", 2);
        Category("Nacharbeitskosten", 10);
        Category("Interne Kosten", 90);
        Category("Bearbeitungsgebühren", 98);
        Category("Andere", 99);

        bxPartNo.Items.Clear();
        bxPartNo.Items.Add("/");
        var ds = Connector.OpenQuery(
            "SELECT part_no FROM part_companies INNER JOIN parts ON part_companies.part_no = parts.no " +
            "WHERE (part_companies.company_no = " + Connector.VarToSql(_vendorNo) + ") " +
            "AND (parts.status = " + Connector.VarToSql(1) + ") " +
            "ORDER BY part_companies.part_no;");
        foreach (DataRow row in ds.Rows)
            bxPartNo.Items.Add(Convert.ToString(row["part_no"]) ?? "");

        bxReferenceNo.Items.Clear();
        var ds2 = Connector.OpenQuery(
            "SELECT issues.no, issues.title FROM issues " +
            "WHERE (issues.company_no = " + Connector.VarToSql(_vendorNo) + ") " +
            "AND (issues.date >= " + Connector.VarToSql(DateTime.Today.AddDays(-90)) + ") " +
            "ORDER BY issues.date DESC;");
        foreach (DataRow row in ds2.Rows)
            bxReferenceNo.Items.Add(Convert.ToString(row["no"]) ?? "");
    }

    private void Validate()
    {
        ((Control)btOk).Enabled = GetType_() != 0 && GetPartNo() != "" && GetQuantity() != 0 && GetPrice() != 0 && GetReferenceNo() != "";
    }

    // ----------------------------------------------------------
    //  Buttons Properties
    // ----------------------------------------------------------
    internal AcButton btOk => YesButton;
    internal AcButton btCancel => CancelButton;

    // ----------------------------------------------------------
    //  Designer Code
    // ----------------------------------------------------------
    private void BuildControls()
    {
        // --- Footer/Buttons (BaseDialog helpers) ---
        BuildFooter();
        SetButtons(Res.Command.OK, null, "");
        NoModalResult.Add(YesButton);

        SuspendLayout();

        //
        // InvoiceDetailDialog
        //
        ClientSize = new(374, 402);
        FormBorderStyle = FormBorderStyle.FixedDialog;
        Text = Res.Term.InvoiceDetail;
        StartPosition = FormStartPosition.CenterParent;

        //
        // Label6
        //
        Label6 = new() { Name = "Label6" };
        ((Control)Label6).SetBounds(5, 275, 78, 18);
        ((Control)Label6).AutoSize = true;
        ((Control)Label6).Text = Res.Term.ReferenceNo;

        //
        // Label5
        //
        Label5 = new() { Name = "Label5" };
        ((Control)Label5).SetBounds(6, 239, 31, 18);
        ((Control)Label5).AutoSize = true;
        ((Control)Label5).Text = Res.Term.Price;

        //
        // Label4
        //
        Label4 = new() { Name = "Label4" };
        ((Control)Label4).SetBounds(6, 191, 42, 18);
        ((Control)Label4).AutoSize = true;
        ((Control)Label4).Text = Res.Term.Quantity2;

        //
        // Label3
        //
        Label3 = new() { Name = "Label3" };
        ((Control)Label3).SetBounds(6, 133, 84, 18);
        ((Control)Label3).AutoSize = true;
        ((Control)Label3).Text = Res.Term.Description2;

        //
        // Label1
        //
        Label1 = new() { Name = "Label1" };
        ((Control)Label1).SetBounds(8, 48, 63, 18);
        ((Control)Label1).AutoSize = true;
        ((Control)Label1).Text = Res.Term.ItemNo;

        //
        // Label2
        //
        Label2 = new() { Name = "Label2" };
        ((Control)Label2).SetBounds(8, 11, 84, 18);
        ((Control)Label2).AutoSize = true;
        ((Control)Label2).Text = Res.Term.InvoiceType;

        //
        // YesButton
        //
        ((Control)YesButton).Enabled = false;

        //
        // bxType
        //
        bxType = new() { Name = "bxType" };
        ((Control)bxType).SetBounds(150, 8, 209, 26);
        ((Control)bxType).TabIndex = 0;

        //
        // btPartNo
        //
        btPartNo = new() { Name = "btPartNo" };
        ((Control)btPartNo).SetBounds(334, 45, 25, 22);
        ((Control)btPartNo).Text = "...";
        ((Control)btPartNo).TabStop = false;
        ((Control)btPartNo).TabIndex = 7;

        //
        // bxQuantity
        //
        bxQuantity = new() { Name = "bxQuantity" };
        ((Control)bxQuantity).SetBounds(150, 191, 175, 23);
        ((Control)bxQuantity).Text = "1";
        ((Control)bxQuantity).TabIndex = 3;

        //
        // bxPrice
        //
        bxPrice = new() { Name = "bxPrice" };
        ((Control)bxPrice).SetBounds(150, 232, 171, 23);
        ((Control)bxPrice).Text = "1";
        ((Control)bxPrice).TabIndex = 4;

        //
        // bxReferenceNo
        //
        bxReferenceNo = new() { Name = "bxReferenceNo" };
        ((Control)bxReferenceNo).SetBounds(150, 272, 209, 26);
        ((Control)bxReferenceNo).TabIndex = 5;

        //
        // bxDescription
        //
        bxDescription = new() { Name = "bxDescription" };
        ((Control)bxDescription).SetBounds(150, 133, 208, 44);
        ((Control)bxDescription).TabIndex = 2;

        //
        // bxPartNo
        //
        bxPartNo = new() { Name = "bxPartNo" };
        ((Control)bxPartNo).SetBounds(150, 45, 182, 23);
        ((Control)bxPartNo).TabIndex = 1;

        //
        // bxPartName
        //
        bxPartName = new() { Name = "bxPartName" };
        ((Control)bxPartName).SetBounds(150, 73, 208, 44);
        ((Control)bxPartName).TabStop = false;
        bxPartName.ReadOnly = true;
        ((Control)bxPartName).TabIndex = 9;

        //
        // bxReferenceTitle
        //
        bxReferenceTitle = new() { Name = "bxReferenceTitle" };
        ((Control)bxReferenceTitle).SetBounds(150, 301, 209, 44);
        ((Control)bxReferenceTitle).TabStop = false;
        bxReferenceTitle.ReadOnly = true;
        ((Control)bxReferenceTitle).TabIndex = 10;

        // --- Regular Add ---
        Controls.Add(Label2);
        Controls.Add(Label1);
        Controls.Add(Label3);
        Controls.Add(Label4);
        Controls.Add(Label5);
        Controls.Add(Label6);
        Controls.Add(bxType);
        Controls.Add(btPartNo);
        Controls.Add(bxQuantity);
        Controls.Add(bxPrice);
        Controls.Add(bxReferenceNo);
        Controls.Add(bxDescription);
        Controls.Add(bxPartNo);
        Controls.Add(bxPartName);
        Controls.Add(bxReferenceTitle);

        // --- Finalize ---
        ((Control)FooterPanel).SendToBack();
        ResumeLayout(false);
    }
}
