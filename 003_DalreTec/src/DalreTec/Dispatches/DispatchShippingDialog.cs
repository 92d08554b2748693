/*
 * A modal dialog that collects a shipping date, a shipping provider from a fixed list and a
 * tracking reference, and hands them back through an indexer keyed by ShippingInfoValue. Any
 * change of date, provider or reference reruns Validate. Validate writes every rule failure into
 * the read-only message box and enables the confirm button only when there are none. Execute
 * resets the fields before showing the form.
 */
using Zentevik.Controls;
using DalreTec.Base;
using static DalreTec.Base.Res;

namespace DalreTec.Dispatches;

public class DispatchShippingDialog : BaseDialog
{
    public DispatchShippingDialog()
    {
        BuildControls();
        DateBox.TextChanged += delegate
                               {
            Validate();
        };
        ShipperBox.TextChanged += delegate
                                  {
            Validate();
        };
        ReferenceNoBox.TextChanged += delegate
                                      {
            Validate();
        };
    }

    /// <summary>
    /// Returns the date as a DateTime, the provider as the displayed item text and the reference
    /// exactly as typed. Any other ShippingInfoValue yields null.
    /// </summary>
    public object this[ShippingInfoValue info]
    {
        get
        {
            return info switch
            {
                ShippingInfoValue.svDate => DateBox.Date,
                ShippingInfoValue.svShipperNo => ShipperBox.Text,
                ShippingInfoValue.svReferenceNo => ReferenceNoBox.Text,
                _ => null,
            };
        }
    }

    /// <summary>
    /// Each run starts with today's date, no provider selected and an empty reference. The first
    /// Validate therefore already shows the missing-provider message and disables confirm.
    /// </summary>
    public bool Execute()
    {
        DateBox.Date = DateTime.Today;
        ShipperBox.ItemIndex = -1;
        ReferenceNoBox.Text = "";
        Validate();
        var dialogResult = ShowDialog();
        bool returnValue;
        // Both OK and Yes count as confirmed, since the confirm button is the base dialog's Yes
        // button.
        if (dialogResult == DialogResult.OK || dialogResult == DialogResult.Yes)
        {
            returnValue = true;
        }
        else
        {
            returnValue = false;
        }

        return returnValue;
    }

    private void Validate()
    {
        List<string> messages = [];
        bool enabled = true;
        void Fail(string text)
        {
            enabled = false;
            messages.Add(text);
        }

        // Rules: no selection fails, and item 0 needs no reference. Any item from index 1 on needs
        // a non-empty reference of at least three characters. Example: UPS with reference "AB"
        // gives the too-short message and keeps confirm disabled.
        if (ShipperBox.ItemIndex >= 0)
        {
            if (ShipperBox.ItemIndex > 0)
            {
                if (ReferenceNoBox.Text == "")
                {
                    Fail("Sie haben einen Versand-Dienstleister ausgewählt aber keine Tracking Referenz eingegeben.");
                }
                else if (ReferenceNoBox.Text.Length < 3)
                {
                    Fail("Referenz-Nummer ist zu kurz.");
                }
            }
        }
        else
        {
            Fail("Kein Versand-Dienstleister ausgewählt.");
        }

        // Messages are joined one per line, and an empty list clears the box.
        MessageBox.Text = string.Join(Environment.NewLine, messages);
        OkButton.Enabled = enabled;
    }

    internal AcLabel Label1;

    internal AcLabel Label2;

    internal AcLabel Label3;

    internal AcComboBox ShipperBox;

    internal AcDatePicker DateBox;

    internal AcEdit ReferenceNoBox;

    internal AcRichEdit MessageBox;

    /// <summary>
    /// These aliases name the base dialog's footer buttons, whose captions SetButtons sets in
    /// BuildControls.
    /// </summary>
    internal AcButton OkButton => YesButton;

    internal AcButton Button2 => CancelButton;

    private void BuildControls()
    {
        BuildFooter();
        SetButtons(Term.Confirm, Command.Cancel);
        SuspendLayout();
        ClientSize = new Size(347, 389);
        FormBorderStyle = FormBorderStyle.FixedDialog;
        Text = Term.ShippingInformation;
        StartPosition = FormStartPosition.CenterParent;

        // Label1
        Label1 = new AcLabel { Name = "Label1" };
        Label1.SetBounds(21, 83, 70, 15);
        Label1.AutoSize = true;
        Label1.Text = Term.ServiceProvider;

        // Label2
        Label2 = new AcLabel { Name = "Label2" };
        Label2.SetBounds(21, 14, 37, 15);
        Label2.AutoSize = true;
        Label2.Text = Term.Date;

        // Label3
        Label3 = new AcLabel { Name = "Label3" };
        Label3.SetBounds(21, 147, 49, 15);
        Label3.AutoSize = true;
        Label3.Text = Term.Reference;

        // ShipperBox
        ShipperBox = new AcComboBox { Name = "ShipperBox" };
        ShipperBox.SetBounds(21, 104, 193, 23);
        // Validate depends on this item order, because index 0 is the only entry that needs no
        // reference.
        ShipperBox.Items.AddRange(new object[4] { "Keine", "DHL", "TNT", "UPS" });
        ShipperBox.TabIndex = 1;
        // DateBox
        DateBox = new AcDatePicker { Name = "DateBox" };
        DateBox.SetBounds(21, 35, 193, 23);
        DateBox.TabIndex = 0;
        // ReferenceNoBox
        ReferenceNoBox = new AcEdit { Name = "ReferenceNoBox" };
        ReferenceNoBox.SetBounds(21, 168, 257, 23);
        ReferenceNoBox.TabIndex = 2;
        // MessageBox
        MessageBox = new AcRichEdit { Name = "MessageBox" };
        MessageBox.SetBounds(21, 210, 305, 125);
        MessageBox.ReadOnly = true;
        MessageBox.TabIndex = 4;

        Controls.Add(Label1);
        Controls.Add(Label2);
        Controls.Add(Label3);
        Controls.Add(ShipperBox);
        Controls.Add(DateBox);
        Controls.Add(ReferenceNoBox);
        Controls.Add(MessageBox);
        // Sends the footer to the back of the z-order, behind the controls added above.
        FooterPanel.SendToBack();
        ResumeLayout(false);
    }
}
