/*
 * Shows a modal form that collects a booking date, a reference number and the operator who booked,
 * and reports whether the user confirmed it. The operator list is filled from the users table
 * whenever a connector is assigned. Execute resets the three inputs and shows the form. Each edit
 * re-runs Validate, which lists the problems in the read-only message box and enables the confirm
 * button only when none remain. Callers read the entered values afterwards through the indexer.
 */
using Zentevik.Connector;
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;

namespace DalreTec.Dispatches;

public class DispatchBookingDialog : Base.BaseDialog
{
    public DispatchBookingDialog()
    {
        BuildControls();

        // Each edit re-validates, so the confirm button follows the inputs live. The handlers rely
        // on the controls that BuildControls has just created.
        DateBox.TextChanged += (_, _) => Validate();
        ReferenceNoBox.TextChanged += (_, _) => Validate();
        BookingOperatorBox.TextChanged += (_, _) => Validate();
    }

    protected override void SetConnector(Connector connector)
    {
        base.SetConnector(connector);

        // The list is cleared before the null check, so assigning no connector leaves no operators
        // to pick.
        BookingOperatorBox.Items.Clear();

        if (connector == null)
            return;

        // One account name is excluded from the choices, and the rows come back sorted by name.
        DataTable users = connector.OpenQuery("SELECT user_name FROM users WHERE (user_name != \"loginpin\") ORDER BY user_name;");
        foreach (DataRow user in users.Rows)
            BookingOperatorBox.Items.Add(Convert.ToString(user[0]) ?? "");
    }

    /// <summary>
    /// Returns a DateTime for the date key and strings for the other two keys. Any other key yields
    /// null, so callers must cast according to the key.
    /// </summary>
    public object this[BookingInfoValue info]
    {
        get
        {
            return info switch
            {
                BookingInfoValue.bvDate => DateBox.Date,
                BookingInfoValue.bvReferenceNo => ReferenceNoBox.Text,
                BookingInfoValue.bvBookingOperator => BookingOperatorBox.Text,
                _ => null
            };
        }
    }

    public bool Execute()
    {
        // Each run starts from today, an empty reference and no operator, whatever the previous
        // run left behind.
        DateBox.Date = DateTime.Today;
        ReferenceNoBox.Text = "";
        BookingOperatorBox.ItemIndex = -1;

        // Called directly so that the message box and button match the reset values even when a
        // reset raises no TextChanged.
        Validate();

        DialogResult result = ShowDialog();
        // Closing the form any other way, such as cancelling, gives false.
        return result is DialogResult.Yes or DialogResult.OK;
    }

    /// <summary>
    /// Collects every failing rule rather than stopping at the first. With an empty reference and
    /// no operator, for example, the box shows two lines and the button stays disabled.
    /// </summary>
    private void Validate()
    {
        List<string> messages = [];
        bool enabled = true;

        void Fail(string text)
        {
            enabled = false;
            messages.Add(text);
        }

        //// Datum
        if (DateBox.Date > DateTime.Now)
            Fail("Datum darf nicht in der Zukunft liegen");

        //// Referenz-Nr.
        if (ReferenceNoBox.Text == "")
            Fail("Referenz-Nummer fehlt.");
        else if (ReferenceNoBox.Text.Length < 3)
            Fail("Refrenz-Nummer ist zu kurz");

        //// Name
        if (BookingOperatorBox.ItemIndex < 0)
            Fail("Bitte angeben, wer gebucht hat");

        MessageBox.Text = string.Join(Environment.NewLine, messages);
        OkButton.Enabled = enabled;
    }

#pragma warning disable IDE1006 // Naming Styles
    internal Zentevik.Controls.AcLabel Label1;
    internal Zentevik.Controls.AcLabel Label2;
    internal Zentevik.Controls.AcLabel Label3;
    internal Zentevik.Controls.AcDatePicker DateBox;
    internal Zentevik.Controls.AcComboBox BookingOperatorBox;
    internal Zentevik.Controls.AcEdit ReferenceNoBox;
    internal Zentevik.Controls.AcRichEdit MessageBox;

    /// <summary>
    /// Aliases for the base dialog's buttons, so Validate can toggle the confirm button under this
    /// name.
    /// </summary>
    internal Zentevik.Controls.AcButton OkButton => YesButton;
    internal Zentevik.Controls.AcButton Button2 => CancelButton;

    private void BuildControls()
    {
        BuildFooter();
        // The confirm and cancel captions come from the resource terms, and the third caption is
        // left empty.
        SetButtons(Base.Res.Term.Confirm, Base.Res.Command.Cancel, "");

        SuspendLayout();

        ClientSize = new System.Drawing.Size(341, 397);
        FormBorderStyle = FormBorderStyle.FixedDialog;
        Text = Base.Res.Term.ConfirmBooking;
        StartPosition = FormStartPosition.CenterScreen;

        Label1 = new Zentevik.Controls.AcLabel
        {
            Name = "Label1",
        };
        Label1.SetBounds(24, 19, 37, 15);
        Label1.AutoSize = true;
        Label1.Text = Base.Res.Term.Date;

        Label2 = new Zentevik.Controls.AcLabel
        {
            Name = "Label2",
        };
        Label2.SetBounds(24, 147, 84, 15);
        Label2.AutoSize = true;
        Label2.Text = Base.Res.Term.Clerk;

        Label3 = new Zentevik.Controls.AcLabel
        {
            Name = "Label3",
        };
        Label3.SetBounds(24, 83, 49, 15);
        Label3.AutoSize = true;
        Label3.Text = Base.Res.Term.Reference;

        DateBox = new Zentevik.Controls.AcDatePicker
        {
            Name = "DateBox",
        };
        // Tab order runs date, reference, operator, matching the top-to-bottom positions of their
        // labels.
        DateBox.SetBounds(24, 40, 153, 23);
        DateBox.TabIndex = 0;

        BookingOperatorBox = new Zentevik.Controls.AcComboBox
        {
            Name = "BookingOperatorBox",
        };
        BookingOperatorBox.SetBounds(24, 168, 257, 23);
        BookingOperatorBox.TabIndex = 2;

        ReferenceNoBox = new Zentevik.Controls.AcEdit
        {
            Name = "ReferenceNoBox",
        };
        ReferenceNoBox.SetBounds(24, 104, 257, 23);
        ReferenceNoBox.TabIndex = 1;

        MessageBox = new Zentevik.Controls.AcRichEdit
        {
            Name = "MessageBox",
        };
        MessageBox.SetBounds(21, 210, 305, 125);
        MessageBox.ReadOnly = true;
        MessageBox.TabIndex = 4;

        Controls.Add(Label1);
        Controls.Add(Label2);
        Controls.Add(Label3);
        Controls.Add(DateBox);
        Controls.Add(BookingOperatorBox);
        Controls.Add(ReferenceNoBox);
        Controls.Add(MessageBox);
        FooterPanel.SendToBack();

        ResumeLayout(false);
    }

#pragma warning restore IDE1006 // Naming Styles
}
