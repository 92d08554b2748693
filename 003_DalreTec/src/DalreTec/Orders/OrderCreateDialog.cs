/*
 * Collects the header of a new order: a customer picked through a company search dialog, the
 * customer's order number, an optional contact name and a standing-order flag. Execute clears
 * every field, validates and shows the dialog modally, and callers read the public properties once
 * it returns true. Each change to the customer or the order number reruns Validate, which puts the
 * reason in the status label and sets Locked until both are filled.
 */
using Zentevik.Connector;
using Zentevik.Controls;
using DalreTec.Base;
using DalreTec.Module;
using System.Drawing;
using System.Windows.Forms;

namespace DalreTec.Orders 
{
  /// <summary>
  /// Legt einen neuen Bestellkopf an. Kunde und Bestellnummer des Kunden
  /// sind Pflicht.
  /// </summary>
  public class OrderCreateDialog : BaseDialog 
  {
    private SelectCompanyDialog _companyFilter;

    public OrderCreateDialog() 
    {
      BuildControls();
      // Only the order number box validates on typing, because the customer boxes change solely
      // through CustomerSelectButtonClick, which calls Validate itself.
      this.CustomerSelectButton.Click += (_, _) => CustomerSelectButtonClick();
      this.OrderNoBox.TextChanged += (_, _) => Validate();
    }

    /// <summary>
    /// Returns the key of the chosen customer from the hidden CustomerNoBox, not the displayed
    /// name; it stays empty until a customer is selected.
    /// </summary>
    public string CustomerNo   => this.CustomerNoBox.Text;
    public string CustomerName => this.CustomerNameBox.Text;
    public string OrderNo      => this.OrderNoBox.Text.Trim();
    public string ContactName  => this.ContactBox.Text.Trim();
    public bool   IsStanding   => this.StandingBox.Checked;

    public bool Execute() 
    {
      // Resetting every field keeps a reused instance from showing the previous order; Validate
      // then opens it locked with the customer prompt.
      this.CustomerNoBox.Text = "";
      this.CustomerNameBox.Text = "";
      this.OrderNoBox.Text = "";
      this.ContactBox.Text = "";
      this.StandingBox.Checked = false;
      Validate();

      DialogResult dr = ShowDialog();
      // Either Yes or OK counts as confirmed; any other result, such as closing the window,
      // returns false.
      return dr == DialogResult.Yes || dr == DialogResult.OK;
    }


    private void CustomerSelectButtonClick() 
    {
      if (this.Connector == null) return;

      // The search dialog is created once and reused, and its Connector is taken at creation, so a
      // later change to this dialog's Connector does not reach it.
      if (this._companyFilter == null) {
        this._companyFilter = new SelectCompanyDialog() {
          Connector = this.Connector,
        };
      }

      // A cancelled search or one with no entries keeps the current customer; otherwise the first
      // entry (index 0) is taken.
      if (this._companyFilter.Execute() == false || this._companyFilter.ItemCount == 0) return;

      this.CustomerNoBox.Text = this._companyFilter.KeyValue(0);
      this.CustomerNameBox.Text = this._companyFilter.ListValue(0);
      // Needed because filling the customer boxes triggers no validation handler.
      Validate();
    }

    /// <summary>
    /// Kunde und Bestellnummer des Kunden sind Pflicht. Das Anlegen ist sonst
    /// gesperrt und sagt warum.
    /// </summary>
    private void Validate() 
    {
      // The customer is checked before the order number, so only the first missing item is
      // reported; an order number of only spaces counts as empty after Trim.
      string reason = this.CustomerNoBox.Text == "" ? "Bitte zuerst den Kunden auswählen."
        : (this.OrderNoBox.Text.Trim() == "" ? "Bitte die Bestellnummer des Kunden eingeben." : "");

      this.StatusLabel.Text = reason;
      this.Locked = reason != "";
    }


    internal AcLabel CustomerCaption;
    internal AcLabel OrderNoCaption;
    internal AcLabel ContactCaption;
    internal AcEdit CustomerNameBox;
    internal AcEdit CustomerNoBox;
    internal AcButton CustomerSelectButton;
    internal AcEdit OrderNoBox;
    internal AcEdit ContactBox;
    internal AcCheckBox StandingBox;
    internal AcLabel StatusLabel;

    private void BuildControls() 
    {
      // BuildFooter has to run first, because YesButton, NoButton and FooterPanel used below come
      // from it.
      BuildFooter();

      this.Text = "Neue Bestellung anlegen";
      this.FormBorderStyle = FormBorderStyle.FixedSingle;
      this.StartPosition = FormStartPosition.CenterParent;
      this.ClientSize = new Size(448, 300);

      this.YesButton.Text = Res.Command.Create;
      // Hiding the No button and its container leaves Yes as the only footer command.
      this.NoButton.Visible = false;
      this.NoButton.Parent.Visible = false;

      this.CustomerCaption = new AcLabel() { Text = "Kunde",  Left = 14, Top = 10, AutoSize = true };
      this.CustomerNameBox = new AcEdit() { Left = 14, Top = 30, Width = 270, Height = 23, ReadOnly = true };
      // This hidden box holds the customer key at the same spot as the name box, and CustomerNo
      // reads it.
      this.CustomerNoBox = new AcEdit() { Left = 14, Top = 30, Width = 10, Height = 23, Visible = false };
      this.CustomerSelectButton = new AcButton() { Text = "Auswählen", Left = 296, Top = 28, Width = 138, Height = 26 };

      this.OrderNoCaption = new AcLabel() { Text = "Bestell-Nr. des Kunden", Left = 14, Top = 70, AutoSize = true };
      this.OrderNoBox = new AcEdit() { Left = 14, Top = 90, Width = 420, Height = 23 };

      this.ContactCaption = new AcLabel() { Text = "Besteller", Left = 14, Top = 130, AutoSize = true };
      this.ContactBox = new AcEdit() { Left = 14, Top = 150, Width = 420, Height = 23 };

      this.StandingBox = new AcCheckBox() {
        Text = "Offene Bestellnummer (laufende Nachbestellung, Lieferung in Chargen)",
        Left = 14, Top = 195, Width = 420, Height = 20,
      };

      this.Controls.Add(this.CustomerCaption);
      this.Controls.Add(this.CustomerNameBox);
      this.Controls.Add(this.CustomerNoBox);
      this.Controls.Add(this.CustomerSelectButton);
      this.Controls.Add(this.OrderNoCaption);
      this.Controls.Add(this.OrderNoBox);
      this.Controls.Add(this.ContactCaption);
      this.Controls.Add(this.ContactBox);
      // It has a fixed size without AutoSize, so a longer reason wraps within the 40 pixel height
      // instead of resizing the label.
      this.StatusLabel = new AcLabel() { Text = "", Left = 14, Top = 228, Width = 420, Height = 40, AutoSize = false, ForeColor = System.Drawing.Color.Firebrick };
      this.Controls.Add(this.StandingBox);
      this.Controls.Add(this.StatusLabel);

      // Raised after all fields are added so that none of them covers the footer.
      this.FooterPanel.BringToFront();
    }
  }
}
