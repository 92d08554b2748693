/*
 * Edits one line of an order for a given customer. Execute first fills the part and unloading
 * point lists from that customer's data, then sets the fields either to defaults for a new line or
 * from an existing DataRow, and in the second case freezes part, date and unloading point. A
 * change of part number looks up the part name, and Validate uses that name to tell known from
 * unknown parts before it sets Locked. The public properties return trimmed or parsed values for
 * the caller after a confirmed dialog.
 */
using Zentevik.Connector;
using Zentevik.Controls;
using DalreTec.Base;
using System.Data;
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace DalreTec.Orders 
{
  /// <summary>
  /// Eine Position der Bestellung anlegen oder ändern. Zur Auswahl stehen
  /// die aktiven Teile des Kunden und seine Abladestellen.
  /// </summary>
  public class OrderDetailDialog : BaseDialog 
  {
    public OrderDetailDialog() 
    {
      BuildControls();
      this.PartNoBox.TextChanged += (_, _) => PartNoChange();
      // Quantity changes only need validation; part changes also reload the part name first.
      this.QuantityBox.TextChanged += (_, _) => Validate();
    }

    public string   PartNo       => this.PartNoBox.Text.Trim();
    /// <summary>
    /// Parsed with the current culture and NumberStyles.Number, so under a German culture "1.500,5"
    /// gives 1500.5; text that doesn't parse yields 0, which Validate rejects.
    /// </summary>
    public decimal  Quantity     => Decimal.TryParse(this.QuantityBox.Text, NumberStyles.Number, CultureInfo.CurrentCulture, out decimal q) ? q : 0m;
    /// <summary>
    /// Drops any time part, so the caller gets a bare date.
    /// </summary>
    public DateTime TargetDate   => this.TargetDateBox.Date.Date;
    public string   UnloadingPoint => this.UnloadingBox.Text.Trim();
    public string   Comment      => this.CommentBox.Text.Trim();


    public bool Execute(string customerNo, DataRow row) 
    {
      // The lists are loaded before any text is set, so the boxes already hold this customer's
      // choices.
      LoadItems(customerNo);

      if (row == null) {
        this.PartNoBox.Text = "";
        this.PartNameBox.Text = "";
        // A new line starts with quantity 1, today's date and the customer's default unloading
        // point.
        this.QuantityBox.Text = "1";
        this.TargetDateBox.Date = DateTime.Today;
        this.CommentBox.Text = "";
        this.UnloadingBox.Text = DefaultUnloading(customerNo);
      }
      else {
        this.PartNoBox.Text = Dbv.Str(row["part_no"]);
        // The format "0.##" shows at most two decimals, for example 12.500 as "12,5" and 3 as "3"
        // under a German culture.
        this.QuantityBox.Text = Dbv.Num(row["quantity"]).ToString("0.##", CultureInfo.CurrentCulture);
        this.TargetDateBox.Date = Dbv.Date(row["target_date"]) ?? DateTime.Today;
        this.UnloadingBox.Text = Dbv.Str(row["unloading_point"]);
        this.CommentBox.Text = Dbv.Str(row["comment"]);
      }
      // Called directly because assigning the same text, for example "" to an already empty box,
      // may not raise TextChanged; it also refreshes the part name and validation for the loaded
      // row.
      PartNoChange();

      // Bestehende Position: Teilenummer, Zieldatum und Abladestelle bleiben stehen.
      this.PartNoBox.Enabled = (row == null);
      // These flags are set on every call, so a reused instance unlocks the fields again for a new
      // line.
      this.TargetDateBox.Enabled = (row == null);
      this.UnloadingBox.Enabled = (row == null);

      DialogResult dr = ShowDialog();
      return dr == DialogResult.Yes || dr == DialogResult.OK;
    }


    /// <summary>
    /// Nur aktive Teile, die diesem Kunden zugeordnet sind, und seine Abladestellen.
    /// </summary>
    private void LoadItems(string customerNo) 
    {
      // Both lists are cleared even without a Connector, so entries of an earlier customer never
      // remain.
      this.PartNoBox.Items.Clear();
      this.UnloadingBox.Items.Clear();
      if (this.Connector == null) return;

      // Only parts linked to the customer whose status is 1 are listed, sorted by part number.
      foreach (DataRow r in this.Connector.OpenQuery(
        "SELECT part_companies.part_no FROM part_companies " +
        "INNER JOIN parts ON part_companies.part_no = parts.no " +
        "WHERE (part_companies.company_no = " + Connector.VarToSql(customerNo) + ") AND (parts.status = 1) " +
        "ORDER BY part_companies.part_no;").Rows) {
        this.PartNoBox.Items.Add(Dbv.Str(r[0]));
      }
      // Only addresses of kind 1 are offered, with the default address first and then the rest by
      // label.
      foreach (DataRow r in this.Connector.OpenQuery(
        "SELECT label FROM company_addresses WHERE (company_no = " + Connector.VarToSql(customerNo) + ") AND (kind = 1) " +
        "ORDER BY is_default DESC, label;").Rows) {
        this.UnloadingBox.Items.Add(Dbv.Str(r[0]));
      }
    }


    /// <summary>
    /// Die im Kundenstamm als Standard markierte Abladestelle. Fehlt eine, bleibt die
    /// Auswahl leer.
    /// </summary>
    private string DefaultUnloading(string customerNo) 
    {
      if (this.Connector == null) return "";

      // Returns the label of the customer's kind 1 address flagged with is_default greater than 0.
      return Dbv.Str(this.Connector.GetValue("label", "company_addresses",
        "(company_no = " + Connector.VarToSql(customerNo) + ") AND (kind = 1) AND (is_default > 0)"));
    }


    private void PartNoChange() 
    {
      // The name is cleared first, so an unknown or empty part number leaves it empty.
      this.PartNameBox.Text = "";

      if (this.Connector != null && this.PartNo != "") {
        this.PartNameBox.Text = Dbv.Str(this.Connector.GetValue("name", "parts",
          "no = " + Connector.VarToSql(this.PartNo)));
      }
      Validate();
    }

    private void Validate() 
    {
      // The checks run in order: part number given, part name found, quantity above zero. For
      // example, a quantity of "abc" parses to 0 and gives the third message.
      string reason = this.PartNo == "" ? "Bitte eine Teilenummer wählen oder eingeben."
        : (this.PartNameBox.Text == "" ? "Diese Teilenummer gibt es nicht."
        : (this.Quantity <= decimal.Zero ? "Bitte eine Menge größer 0 eingeben." : ""));

      this.StatusLabel.Text = reason;
      this.Locked = reason != "";
    }


    internal AcLabel PartCaption;
    internal AcLabel QuantityCaption;
    internal AcLabel DateCaption;
    internal AcLabel UnloadingCaption;
    internal AcLabel CommentCaption;
    internal AcComboBox PartNoBox;
    internal AcEdit PartNameBox;
    internal AcEdit QuantityBox;
    internal AcDatePicker TargetDateBox;
    internal AcComboBox UnloadingBox;
    internal AcEdit CommentBox;
    internal AcLabel StatusLabel;

    private void BuildControls() 
    {
      BuildFooter();

      this.Text = "Position";
      this.FormBorderStyle = FormBorderStyle.FixedSingle;
      this.StartPosition = FormStartPosition.CenterParent;
      this.ClientSize = new Size(448, 380);

      this.YesButton.Text = Res.Command.Accept;
      this.NoButton.Visible = false;
      this.NoButton.Parent.Visible = false;

      this.PartCaption = new AcLabel() { Text = "Teile-Nr.", Left = 14, Top = 8, AutoSize = true };
      // DropDown style lets the user type a part number that isn't in the list; PartNoChange still
      // checks it.
      this.PartNoBox = new AcComboBox() { Left = 14, Top = 28, Width = 270, Height = 23, DropDownStyle = ComboBoxStyle.DropDown };
      this.PartNameBox = new AcEdit() { Left = 14, Top = 60, Width = 420, Height = 23, ReadOnly = true };

      this.QuantityCaption = new AcLabel() { Text = "Menge", Left = 14, Top = 98, AutoSize = true };
      this.QuantityBox = new AcEdit() { Left = 14, Top = 118, Width = 160, Height = 23 };
      this.DateCaption = new AcLabel() { Text = "Zieldatum", Left = 200, Top = 98, AutoSize = true };
      this.TargetDateBox = new AcDatePicker() { Left = 200, Top = 118, Width = 160, Height = 23 };

      this.UnloadingCaption = new AcLabel() { Text = "Abladestelle (Bezeichnung)", Left = 14, Top = 158, AutoSize = true };
      this.UnloadingBox = new AcComboBox() { Left = 14, Top = 178, Width = 420, Height = 23, DropDownStyle = ComboBoxStyle.DropDown };

      this.CommentCaption = new AcLabel() { Text = "Kommentar", Left = 14, Top = 218, AutoSize = true };
      this.CommentBox = new AcEdit() { Left = 14, Top = 238, Width = 420, Height = 23 };

      this.Controls.Add(this.PartCaption);
      this.Controls.Add(this.PartNoBox);
      this.Controls.Add(this.PartNameBox);
      this.Controls.Add(this.QuantityCaption);
      this.Controls.Add(this.QuantityBox);
      this.Controls.Add(this.DateCaption);
      this.Controls.Add(this.TargetDateBox);
      this.Controls.Add(this.UnloadingCaption);
      this.Controls.Add(this.UnloadingBox);
      this.Controls.Add(this.CommentCaption);
      // It has a fixed size without AutoSize, so a reason wraps within the 40 pixel height.
      this.StatusLabel = new AcLabel() { Text = "", Left = 14, Top = 282, Width = 420, Height = 40, AutoSize = false, ForeColor = System.Drawing.Color.Firebrick };
      this.Controls.Add(this.CommentBox);
      this.Controls.Add(this.StatusLabel);

      // Raised after all fields are added so that none of them covers the footer.
      this.FooterPanel.BringToFront();
    }
  }
}
