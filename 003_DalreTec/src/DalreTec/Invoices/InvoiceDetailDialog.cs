/*
 * A modal dialog collects one invoice line for a vendor: a cost category, a part number, a
 * description, a quantity, a price and an issue reference. Execute stores the vendor number and
 * fills the category list. It also fills the part and issue dropdowns from queries limited to that
 * vendor, and then shows the form. Editing the part or reference number looks up and displays the
 * matching part name or issue title. Each edit to the category, part, quantity, price or reference
 * reruns Validate, which enables OK only when all required values are present and nonzero. The
 * caller reads the entered values through the Get methods once Execute returns true.
 */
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
    /// <summary>
    /// Category ids kept in step with bxType.Items by index: SetupItems adds to both together, so
    /// GetType_ can turn the selected row into its id.
    /// </summary>
    private readonly System.Collections.Generic.List<int> _categories = [];

    public InvoiceDetailDialog()
    {
        BuildControls();

        // Both lookup handlers end by calling Validate, so the OK button also follows part and
        // reference edits.
        bxPartNo.TextChanged += (_, _) => { PartNoChange(); };
        bxReferenceNo.TextChanged += (_, _) => { ReferenceNoChange(); };
        bxType.TextChanged += (_, _) => { Validate(); };
        bxQuantity.TextChanged += (_, _) => { Validate(); };
        bxPrice.TextChanged += (_, _) => { Validate(); };
        // Execute counts only DialogResult.Yes as confirmation; any other result, including
        // Cancel, makes it return false.
        this.btOk.Click += (_, _) => { this.DialogResult = DialogResult.Yes; };
        this.btCancel.Click += (_, _) => { this.DialogResult = DialogResult.Cancel; };
        // Clear runs each time the form is shown, so values from an earlier Execute on the same
        // instance are reset before input starts.
        this.Shown += (_, _) => { Clear(); bxType.Focus(); };
    }

    /// <summary>
    /// An empty vendor number returns false at once, without querying or showing the form.
    /// </summary>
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
        bxPartName.Text = "";
        bxDescription.Text = "";
        // Quantity defaults to 1 with two decimals in the current culture, for example "1.00" or
        // "1,00", which ToFloat parses back to 1 with the same culture.
        bxQuantity.Text = (1).ToString("F2", CultureInfo.CurrentCulture);
        // Price starts at "0", which keeps OK disabled until a nonzero price is entered.
        bxPrice.Text = "0";
        bxReferenceNo.ItemIndex = -1;
        bxReferenceNo.Text = "";
        bxReferenceTitle.Text = "";
    }

    /// <summary>
    /// Empty or unparsable text gives 0. For example, "abc" becomes 0, which Validate then treats
    /// like a missing value.
    /// </summary>
    private static double ToFloat(string text)
        => double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out var d) ? d : 0;

    public double GetPrice()
        => ToFloat(bxPrice.Text);

    public double GetQuantity()
        => ToFloat(bxQuantity.Text);

    public string GetDescription()
        => bxDescription.Text;

    public string GetPartNo()
        => bxPartNo.Text;

    public string GetReferenceNo()
        => bxReferenceNo.Text;

    /// <summary>
    /// No selection (-1) or an index past the id list gives 0, which Validate treats as no
    /// category. For example, selecting index 2 gives id 10.
    /// </summary>
    public int GetType_()
        => bxType.ItemIndex >= 0 && bxType.ItemIndex < _categories.Count ? _categories[bxType.ItemIndex] : 0;

    public int GetCategory() => GetType_();

    /// <summary>
    /// The name is cleared first, so a number with no matching part leaves it empty. With no
    /// Connector, the null-conditional call yields null and the same path is taken.
    /// </summary>
    private void PartNoChange()
    {
        bxPartName.Text = "";
        var p = Connector?.GetValue("name", "parts", "no = " + Connector.VarToSql(bxPartNo.Text));
        if (p == null || p is DBNull) { Validate(); return; }
        bxPartName.Text = Convert.ToString(p) ?? "";
        Validate();
    }

    private void ReferenceNoChange()
    {
        bxReferenceTitle.Text = "";
        // Same lookup pattern as PartNoChange, but it reads the title from issues for the typed
        // reference number.
        var t = Connector?.GetValue("title", "issues", "no = " + Connector.VarToSql(bxReferenceNo.Text));
        if (t == null || t is DBNull) { Validate(); return; }
        bxReferenceTitle.Text = Convert.ToString(t) ?? "";
        Validate();
    }

    /// <summary>
    /// With no connector nothing is filled, and the lists keep whatever they already held.
    /// </summary>
    private void SetupItems()
    {
        if (Connector == null) return;

        void Category(string name, int id)
        {
            bxType.Items.Add(name);
            _categories.Add(id);
        }

        // Both lists are cleared before refilling, so repeated Execute calls keep each category
        // name and its id at the same index.
        bxType.Items.Clear();
        _categories.Clear();
        Category("Materialkosten", 1);
        Category("Hilfsmaterialkosten", 2);
        Category("Nacharbeitskosten", 10);
        Category("Interne Kosten", 90);
        Category("Bearbeitungsgebühren", 98);
        Category("Andere", 99);

        bxPartNo.Items.Clear();
        // "/" is the first part entry, ahead of the vendor's parts. Because it is non-empty text,
        // choosing it passes Validate's part check.
        bxPartNo.Items.Add("/");
        // Part numbers linked to this vendor whose part status is 1, sorted by part number.
        var ds = Connector.OpenQuery(
            "SELECT part_no FROM part_companies INNER JOIN parts ON part_companies.part_no = parts.no " +
            "WHERE (part_companies.company_no = " + Connector.VarToSql(_vendorNo) + ") " +
            "AND (parts.status = " + Connector.VarToSql(1) + ") " +
            "ORDER BY part_companies.part_no;");
        foreach (DataRow row in ds.Rows)
            bxPartNo.Items.Add(Convert.ToString(row["part_no"]) ?? "");

        bxReferenceNo.Items.Clear();
        // Issues for this vendor dated within the last 90 days, newest first. Only the number is
        // listed, and ReferenceNoChange fetches the title when it is chosen.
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
        // Description is not checked. Quantity and price only have to differ from 0, so "0,00"
        // disables OK while a negative value does not.
        btOk.Enabled = GetType_() != 0 && GetPartNo() != "" && GetQuantity() != 0 && GetPrice() != 0 && GetReferenceNo() != "";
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
        // The footer is built first because btOk and btCancel map to its YesButton and
        // CancelButton, which the constructor wires up.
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
        Label6.SetBounds(5, 275, 78, 18);
        Label6.AutoSize = true;
        Label6.Text = Res.Term.ReferenceNo;

        //
        // Label5
        //
        Label5 = new() { Name = "Label5" };
        Label5.SetBounds(6, 239, 31, 18);
        Label5.AutoSize = true;
        Label5.Text = Res.Term.Price;

        //
        // Label4
        //
        Label4 = new() { Name = "Label4" };
        Label4.SetBounds(6, 191, 42, 18);
        Label4.AutoSize = true;
        Label4.Text = Res.Term.Quantity2;

        //
        // Label3
        //
        Label3 = new() { Name = "Label3" };
        Label3.SetBounds(6, 133, 84, 18);
        Label3.AutoSize = true;
        Label3.Text = Res.Term.Description2;

        //
        // Label1
        //
        Label1 = new() { Name = "Label1" };
        Label1.SetBounds(8, 48, 63, 18);
        Label1.AutoSize = true;
        Label1.Text = Res.Term.ItemNo;

        //
        // Label2
        //
        Label2 = new() { Name = "Label2" };
        Label2.SetBounds(8, 11, 84, 18);
        Label2.AutoSize = true;
        Label2.Text = Res.Term.InvoiceType;

        //
        // YesButton
        //
        YesButton.Enabled = false;

        //
        // bxType
        //
        bxType = new() { Name = "bxType" };
        bxType.SetBounds(150, 8, 209, 26);
        bxType.TabIndex = 0;

        //
        // btPartNo
        //
        btPartNo = new() { Name = "btPartNo" };
        btPartNo.SetBounds(334, 45, 25, 22);
        btPartNo.Text = "...";
        btPartNo.TabStop = false;
        btPartNo.TabIndex = 7;

        //
        // bxQuantity
        //
        bxQuantity = new() { Name = "bxQuantity" };
        bxQuantity.SetBounds(150, 191, 175, 23);
        // This designer text is replaced by Clear's culture-formatted quantity when the form is
        // shown.
        bxQuantity.Text = "1";
        bxQuantity.TabIndex = 3;

        //
        // bxPrice
        //
        bxPrice = new() { Name = "bxPrice" };
        bxPrice.SetBounds(150, 232, 171, 23);
        // This designer "1" is overwritten with "0" by Clear on Shown.
        bxPrice.Text = "1";
        bxPrice.TabIndex = 4;

        //
        // bxReferenceNo
        //
        bxReferenceNo = new() { Name = "bxReferenceNo" };
        bxReferenceNo.SetBounds(150, 272, 209, 26);
        bxReferenceNo.TabIndex = 5;

        //
        // bxDescription
        //
        bxDescription = new() { Name = "bxDescription" };
        bxDescription.SetBounds(150, 133, 208, 44);
        bxDescription.TabIndex = 2;

        //
        // bxPartNo
        //
        bxPartNo = new() { Name = "bxPartNo" };
        bxPartNo.SetBounds(150, 45, 182, 23);
        bxPartNo.TabIndex = 1;

        //
        // bxPartName
        //
        bxPartName = new() { Name = "bxPartName" };
        bxPartName.SetBounds(150, 73, 208, 44);
        bxPartName.TabStop = false;
        // Display only: PartNoChange fills it from the parts lookup, and it is left out of the tab
        // order.
        bxPartName.ReadOnly = true;
        bxPartName.TabIndex = 9;

        //
        // bxReferenceTitle
        //
        bxReferenceTitle = new() { Name = "bxReferenceTitle" };
        bxReferenceTitle.SetBounds(150, 301, 209, 44);
        bxReferenceTitle.TabStop = false;
        // Display only: ReferenceNoChange fills it with the issue title.
        bxReferenceTitle.ReadOnly = true;
        bxReferenceTitle.TabIndex = 10;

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
        FooterPanel.SendToBack();
        // Layout was suspended while bounds were set, and it resumes here after every control has
        // been added.
        ResumeLayout(false);
    }
}
