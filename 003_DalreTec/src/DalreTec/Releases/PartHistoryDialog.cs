/*
 * A dialog records when a part from a release goes into production. Execute stores the release id
 * and part number, and Load reads the release and its part row to fill the read-only boxes and the
 * cached fields. The user then enters a start date, a sequence number and a VIN. The Yes button
 * runs Save, which uses the cached fields to add or update the part, its programs and its supplier
 * and customer links, and then writes the start values back to the release part row. Validate runs
 * whenever the sequence text changes, so Locked tracks whether a sequence number has been entered.
 */
using Zentevik.Connector;
using Zentevik.Controls;
using DalreTec.Base;
using static DalreTec.Base.Res;
using Message = DalreTec.Base.Res.Message;
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

namespace DalreTec.Releases
{

  [System.ComponentModel.DesignerCategory("Code")]
  public class PartHistoryDialog : BaseDialog
  {
    /// <summary>
    /// Set by Execute before Load runs. Load and Save both use it to find the release_parts row.
    /// </summary>
    uint _releaseId;
    internal AcLabel IDLabel;
    internal AcLabel CommentLabel;
    internal AcLabel DateLabel;
    internal AcLabel SequenceLabel;
    internal AcLabel PartIDLabel;
    internal AcLabel PartNameLabel;
    internal AcLabel Label2;
    internal AcLabel Label1;
    internal AcLabel Label3;
    internal AcLabel Label4;
    internal AcEdit TrackingIDBox;
    internal AcMemo CommentBox;
    internal AcDatePicker DateFromBox;
    internal AcEdit SequenceBox;
    internal AcMemo PartNameBox;
    internal AcEdit PartIDBox;
    internal AcEdit VinBox;
    internal AcEdit RevisionBox;
    internal AcEdit SupplierBox;
    internal AcEdit CustomerBox;
    /// <summary>
    /// The cached part values below start empty. Load fills them only when the release query
    /// returns a row; otherwise they keep their earlier values, which Save then writes.
    /// </summary>
    string _partNo = "";
    string _partName = "";
    string _revision = "";
    string _extPartNo = "";
    string _oldPartNo = "";
    string _supplierNo = "";
    string _customerNo = "";


    // ========== Constructor ========== //


    public PartHistoryDialog()
    {
      // This must run first, because every control field stays null until BuildControls creates
      // it.
      BuildControls();

      DateFromBox.Date = DateTime.Today;

      // Each edit to the sequence number re-checks whether the dialog should be locked.
      SequenceBox.TextChanged += delegate { Validate(); };
      
      YesButton.Click += delegate { Save(); };
    }


    /// <summary>
    /// Returns true only when the dialog closes with OK or Yes; any other result, such as Cancel,
    /// gives false.
    /// </summary>
    public bool Execute(uint releaseId, string partNo)
    {
      _releaseId = releaseId;
      _partNo = partNo;

      // Load must run before the dialog is shown, so the boxes and cached fields are filled before
      // the Yes button can call Save.
      Load();

      DialogResult dialogResult = ShowDialog();

      if((dialogResult == DialogResult.OK) || (dialogResult == DialogResult.Yes))
        return true;
      else
        return false;
    }


    private void Load()
    {
      // The subqueries look up the supplier and customer company names by number. The join keeps
      // only the part row that matches both the release id and the part number.
      DataTable table = Connector.OpenQuery("SELECT releases.description, releases.supplier_no, " +
        "(SELECT companies.name FROM companies WHERE (companies.no = releases.supplier_no)) AS supplier_name, releases.customer_no, " +
        "(SELECT companies.name FROM companies WHERE (companies.no = releases.customer_no)) AS customer_name, release_parts.* FROM releases " +
        "INNER JOIN release_parts ON releases.id = release_parts.release_id WHERE (releases.id = " + Connector.VarToSql(_releaseId) + ") AND (release_parts.part_no = " + Connector.VarToSql(_partNo) + ");");
      // If nothing matches, the boxes are left as they were, but Validate still runs so Locked
      // reflects the sequence box.
      if(table.Rows.Count > 0)
      {
        DataRow row = table.Rows[0];

        _revision = Convert.ToString(row["revision"]) ?? "";
        _partName = Convert.ToString(row["name"]) ?? "";
        _extPartNo = Convert.ToString(row["ext_part_no"]) ?? "";
        _oldPartNo = Convert.ToString(row["old_part_no"]) ?? "";
        _supplierNo = Convert.ToString(row["supplier_no"]) ?? "";
        _customerNo = Convert.ToString(row["customer_no"]) ?? "";

        // Only the display boxes are set here. The supplier and customer numbers are kept in
        // fields for Save, while their names are only shown.
        TrackingIDBox.Text = _releaseId.ToString();
        PartIDBox.Text = _partNo;
        RevisionBox.Text = _revision;
        PartNameBox.Text = _partName;
        CommentBox.Text = Convert.ToString(row["description"]) ?? "";
        SupplierBox.Text = Convert.ToString(row["supplier_name"]) ?? "";
        CustomerBox.Text = Convert.ToString(row["customer_name"]) ?? "";
      }

      Validate();
    }


    /// <summary>
    /// The order matters: the part row is written first, then the programs, then the supplier and
    /// customer links, and last the start date, sequence and VIN for this part in this release.
    /// </summary>
    public void Save()
    {
      CreatePart(_partNo, _revision, _partName);
      CreatePrograms(_releaseId, _partNo);
      // The supplier link carries the revision and is marked as needing a release; the customer
      // link carries the external part number with no revision.
      CreateCompany(_partNo, _revision, _supplierNo, "", CompanyRelation2.ctSupplier, true);
      CreateCompany(_partNo, "", _customerNo, _extPartNo, CompanyRelation2.ctCustomer, false);

      Connector.DoUpdate("release_parts", ["start_date", "start_ref", "start_vin"], 
        [DateFromBox.Date, SequenceBox.Text, VinBox.Text], 
        "(part_no = " + Connector.VarToSql(_partNo) + ") AND (release_id = " + Connector.VarToSql(_releaseId) + ")", false);
    }


    public bool CreatePart(string partNo, string partRev, string partName)
    {
      // This works as an upsert keyed on part number, and status is set to 1 in both cases. A null
      // count is treated as zero, so the part is inserted.
      if (Convert.ToInt64(Connector.GetCount("*", "parts", "no = " + Connector.VarToSql(partNo)) ?? 0) == 0)
        Connector.DoInsert("parts", ["no", "revision", "name", "status"],
          [partNo, partRev, partName, 1]);
      else
        Connector.DoUpdate("parts", ["revision", "name", "status"], [partRev, partName, 1],
          "no = " + Connector.VarToSql(partNo), false);

      return true;
    }


    /// <summary>
    /// This adds or refreshes the link between a part and a company, keyed on the two numbers, and
    /// always returns true.
    /// </summary>
    public bool CreateCompany(string partNo, string partRev, string companyNo, string extPartNo, CompanyRelation2 relation, bool releaseRequired)
    {
      string filter = "(part_no = " + Connector.VarToSql(partNo) + ") AND (company_no = " + Connector.VarToSql(companyNo) + ")";
      // The CompanyRelation2 value given by the caller is mapped to the CompanyRelation value that
      // is stored. Any value other than ctSupplier counts as a customer.
      var partRelation = relation == CompanyRelation2.ctSupplier ? CompanyRelation.crSupplier : CompanyRelation.crCustomer;

      // A new row gets the revision, status 0 and active 255. An existing row keeps its revision
      // and status, has part_name set to null, and has active set to 255. A release_required of
      // true is stored as 255 and false as 0.
      if(Convert.ToInt64(Connector.GetCount("*", "part_companies", filter) ?? 0) == 0)
        Connector.DoInsert("part_companies",
          ["part_no", "revision", "company_no", "ext_part_no", "relation", "status", "release_required", "active"],
          [partNo, partRev, companyNo, extPartNo, (int)partRelation, 0, releaseRequired ? 255 : 0, 255]);
      else
        Connector.DoUpdate("part_companies",
          ["ext_part_no", "part_name", "relation", "release_required", "active"],
          [extPartNo, null, (int)partRelation, releaseRequired ? 255 : 0, 255], filter, false);

      return true;
    }


    public bool CreatePrograms(uint releaseId, string partNo)
    {
      // Every program assigned to the release is copied to the part. INSERT IGNORE skips pairs
      // that already exist, so calling this again adds no duplicates.
      Connector.DoSql("INSERT IGNORE INTO part_programs (part_no, program_no) " +
        "SELECT " + Connector.VarToSql(partNo) + " AS part_no, release_programs.program_no " +
        "FROM release_programs WHERE (release_programs.release_id = " + Connector.VarToSql(releaseId) + ");");

      return true;
    }


    /// <summary>
    /// This changes an existing part-company link only. If no row matches the part and company
    /// numbers, it shows an error and returns false without writing anything.
    /// </summary>
    public bool UpdatePartCompanyStatus(uint releaseId, string partNo, string revision, string companyNo, object status, object approvalDate, object validationDate)
    {
      if(Convert.ToInt64(Connector.GetCount("*", "part_companies",
        "(part_no = " + Connector.VarToSql(partNo) + ") AND (company_no = " + Connector.VarToSql(companyNo) + ")") ?? 0) == 0)
      {
        Dialogs.DX_ShowError(Message.TheReleaseCouldNotBe);
        return false;
      }

      // Active is forced to 255, and the status, revision and both dates are written exactly as
      // passed, including null.
      Connector.DoUpdate("part_companies", ["active", "status", "revision", "release_date", "validation_date"],
        [255, status, revision, approvalDate, validationDate],
        "(part_no = " + Connector.VarToSql(partNo) + ") AND (company_no = " + Connector.VarToSql(companyNo) + ")", true);

      return true;
    }


    private void Validate()
    {
      // Only an empty string or a single space locks the dialog. For example, "" locks it, "  "
      // (two spaces) unlocks it, and "A1" unlocks it.
      switch (SequenceBox.Text)
      {
        case "":
        case " ":
          Locked = true;
          break;
        default:
          Locked = false;
          break;
      }

    }


    private void BuildControls()
    {
      // BuildFooter runs before the other controls are made, so that YesButton, NoButton and
      // FooterPanel exist when they are set up below.
      BuildFooter();
      SuspendLayout();

      // BaseDialog
      this.ClientSize = new Size(511, 433);
      this.Text = Term.PartTracking;
      this.FormBorderStyle = FormBorderStyle.FixedDialog;
      this.StartPosition = FormStartPosition.CenterParent;

      // The Yes button is relabelled, but it still triggers Save through the handler set in the
      // constructor.
      YesButton.Text = Command.Refresh;

      // Only the Yes button stays visible for confirming, so the user can close without saving
      // only through whatever other way BaseDialog offers.
      NoButton.Visible = false;



      IDLabel = new() { Name = "IDLabel" };
      IDLabel.SetBounds(9, 18, 66, 15);
      IDLabel.AutoSize = true;
      IDLabel.Text = Term.TrackingNo;

      CommentLabel = new() { Name = "CommentLabel" };
      CommentLabel.SetBounds(8, 50, 77, 15);
      CommentLabel.AutoSize = true;
      CommentLabel.Text = Term.Description2;

      DateLabel = new() { Name = "DateLabel" };
      DateLabel.SetBounds(8, 319, 37, 15);
      DateLabel.AutoSize = true;
      DateLabel.Text = Term.Date;

      SequenceLabel = new() { Name = "SequenceLabel" };
      SequenceLabel.SetBounds(9, 354, 67, 15);
      SequenceLabel.AutoSize = true;
      SequenceLabel.Text = Term.SequenceNo;

      PartIDLabel = new() { Name = "PartIDLabel" };
      PartIDLabel.SetBounds(8, 133, 52, 15);
      PartIDLabel.AutoSize = true;
      PartIDLabel.Text = Term.ItemNo;

      PartNameLabel = new() { Name = "PartNameLabel" };
      PartNameLabel.SetBounds(8, 162, 71, 15);
      PartNameLabel.AutoSize = true;
      PartNameLabel.Text = Term.Name;

      Label2 = new() { Name = "Label2" };
      Label2.SetBounds(296, 350, 37, 15);
      Label2.AutoSize = true;
      Label2.Text = Term.VINNr;

      Label1 = new() { Name = "Label1" };
      Label1.SetBounds(348, 133, 48, 15);
      Label1.AutoSize = true;
      Label1.Text = Term.Revision;

      Label3 = new() { Name = "Label3" };
      Label3.SetBounds(8, 237, 48, 15);
      Label3.AutoSize = true;
      Label3.Text = Term.Supplier;

      Label4 = new() { Name = "Label4" };
      Label4.SetBounds(8, 277, 36, 15);
      Label4.AutoSize = true;
      Label4.Text = Term.Customer;



      // TrackingIDBox
      TrackingIDBox = new() { Name = "TrackingIDBox" };
      TrackingIDBox.SetBounds(130, 15, 192, 23);
      // The boxes for shown data are both disabled and read-only. This leaves the date, sequence
      // and VIN boxes as the only ones the user can edit.
      TrackingIDBox.Enabled = false;
      TrackingIDBox.ReadOnly = true;
      TrackingIDBox.TabIndex = 0;

      // CommentBox
      CommentBox = new() { Name = "CommentBox" };
      CommentBox.SetBounds(136, 44, 367, 68);
      CommentBox.TabStop = false;
      CommentBox.Enabled = false;
      CommentBox.ReadOnly = true;
      CommentBox.TabIndex = 1;

      // DateFromBox
      DateFromBox = new() { Name = "DateFromBox" };
      DateFromBox.SetBounds(130, 318, 135, 23);
      DateFromBox.TabIndex = 2;

      // SequenceBox
      SequenceBox = new() { Name = "SequenceBox" };
      SequenceBox.SetBounds(130, 347, 135, 23);
      SequenceBox.TabIndex = 3;

      // PartNameBox
      PartNameBox = new() { Name = "PartNameBox" };
      PartNameBox.SetBounds(130, 159, 367, 58);
      PartNameBox.TabStop = false;
      PartNameBox.Enabled = false;
      PartNameBox.ReadOnly = true;
      PartNameBox.TabIndex = 4;

      // PartIDBox
      PartIDBox = new() { Name = "PartIDBox" };
      PartIDBox.SetBounds(130, 130, 192, 23);
      PartIDBox.Enabled = false;
      PartIDBox.ReadOnly = true;
      PartIDBox.TabIndex = 5;

      // VinBox
      VinBox = new() { Name = "VinBox" };
      VinBox.SetBounds(363, 347, 134, 23);
      VinBox.TabIndex = 6;

      // RevisionBox
      RevisionBox = new() { Name = "RevisionBox" };
      RevisionBox.SetBounds(402, 130, 95, 23);
      RevisionBox.Enabled = false;
      RevisionBox.ReadOnly = true;
      RevisionBox.TabIndex = 7;

      // SupplierBox
      SupplierBox = new() { Name = "SupplierBox" };
      SupplierBox.SetBounds(130, 234, 367, 23);
      SupplierBox.Enabled = false;
      SupplierBox.ReadOnly = true;
      SupplierBox.TabIndex = 9;

      // CustomerBox
      CustomerBox = new() { Name = "CustomerBox" };
      CustomerBox.SetBounds(130, 274, 367, 23);
      CustomerBox.Enabled = false;
      CustomerBox.ReadOnly = true;
      CustomerBox.TabIndex = 10;

      Controls.Add(IDLabel);
      Controls.Add(CommentLabel);
      Controls.Add(DateLabel);
      Controls.Add(SequenceLabel);
      Controls.Add(PartIDLabel);
      Controls.Add(PartNameLabel);
      Controls.Add(Label2);
      Controls.Add(Label1);
      Controls.Add(Label3);
      Controls.Add(Label4);
      Controls.Add(TrackingIDBox);
      Controls.Add(CommentBox);
      Controls.Add(DateFromBox);
      Controls.Add(SequenceBox);
      Controls.Add(PartNameBox);
      Controls.Add(PartIDBox);
      Controls.Add(VinBox);
      Controls.Add(RevisionBox);
      Controls.Add(SupplierBox);
      Controls.Add(CustomerBox);

      // The footer panel is moved behind the controls just added, which changes its z-order
      // relative to them.
      FooterPanel.SendToBack();
      ResumeLayout(false);
    }

  }
}
