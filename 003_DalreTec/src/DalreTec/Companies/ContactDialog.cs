/*
 * Edits one contact on behalf of one company number. Execute sets the company, the optional
 * contact id and the mode, then LoadContact clears the form and, for an existing contact, fills it
 * from the contacts, contact_companies and contact_programs tables. Closing with Yes runs
 * ValidateInput and then Save inside OnFormClosing, and if either fails the dialog stays open.
 * Save writes the contact row and the per-company flags in the link row, and replaces the program
 * list wholesale. The mail address is checked and written only for new contacts and is read-only
 * otherwise.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using Zentevik.Connector;
using Zentevik.Controls;
using DalreTec.Base;
using DalreTec.Module;
using static DalreTec.Base.Dialogs;

namespace DalreTec.Companies;

/// <summary>
/// Edit dialog for a contact: person data, function/position, mail address and the involved programs.
/// </summary>
public class ContactDialog : BaseDialog
{
    /// <summary>
    /// Null while adding a contact. Save fills it with the new auto-increment id, so later
    /// statements and ContactId refer to the inserted row.
    /// </summary>
    private object? _contactId;
    /// <summary>
    /// Company whose link row in contact_companies is read, created and updated; Execute sets it
    /// before anything is loaded.
    /// </summary>
    private string _companyNo = "";

    public ContactDialog()
    {
        BuildControls();
        InsertProgramButton.Click += (_, _) => InsertProgramClick();
        // SelectedIndex is -1 when nothing is selected, so a click without a selection does
        // nothing.
        RemoveProgramButton.Click += (_, _) =>
        {
            if (ProgramList.SelectedIndex >= 0)
                ProgramList.Items.RemoveAt(ProgramList.SelectedIndex);
        };
    }

    /// <summary>The id of the edited contact after a successful save.</summary>
    public object? ContactId => _contactId;
    /// <summary>
    /// True when Execute got no contact id. It decides between insert and update, and whether the
    /// mail is editable and validated.
    /// </summary>
    public bool IsNew { get; private set; }

    /// <summary>
    /// This is the entry point: it sets the company, id and mode that LoadContact, ValidateInput
    /// and Save all read, then shows the dialog with the save command.
    /// </summary>
    public bool Execute(string companyNo, object? contactId = null)
    {
        _companyNo = companyNo;
        _contactId = contactId;
        IsNew = contactId == null;
        Text = IsNew ? "Kontakt hinzufügen" : "Kontakt bearbeiten";
        LoadContact();
        return base.Execute(Res.Command.Save, "");
    }

    private void LoadContact()
    {
        // Every control is reset first, so a reused dialog instance shows nothing left over from
        // the previous contact.
        PrefixBox.ItemIndex = -1;
        foreach (var box in new[] { TitleBox, PositionBox, ForenameBox, SurnameBox,
                                    MailBox, PhoneBox, FaxBox, MobileBox })
            box.Text = "";
        CommentBox.Text = "";
        ProgramList.Items.Clear();
        DefaultBox.Checked = MessagingBox.Checked = ReportingBox.Checked = false;
        // Existing contacts keep their mail, because Save never writes the mail column on update.
        MailBox.ReadOnly = !IsNew;
        MailHintLabel.Text = IsNew ? "" : "Die Mail ist der Schlüssel des Kontakts und nicht änderbar.";
        // New contacts, or a dialog without a connector, stop here with the empty form.
        if (IsNew || Connector == null)
            return;

        var rows = Connector.OpenQuery("SELECT * FROM contacts WHERE (id = "
            + Connector.VarToSql(_contactId) + ");");
        if (rows.Rows.Count > 0)
        {
            var row = rows.Rows[0];
            // Maps DBNull and null conversions to an empty string, so every text box gets a
            // non-null value.
            string S(string field) => row[field] is DBNull ? "" : Convert.ToString(row[field]) ?? "";
            var prefix = S("prefix");
            // An empty stored prefix skips the lookup, and a value not found among the combo items
            // also leaves the selection at -1.
            var prefixIndex = prefix == "" ? -1
                : StringListHelper.IndexofValue(PrefixBox.Items, prefix);
            if (prefixIndex >= 0)
                PrefixBox.ItemIndex = prefixIndex;
            TitleBox.Text = S("title");
            PositionBox.Text = S("position");
            ForenameBox.Text = S("forename");
            SurnameBox.Text = S("surname");
            MailBox.Text = S("mail");
            PhoneBox.Text = S("phone");
            FaxBox.Text = S("fax");
            MobileBox.Text = S("mobile");
            CommentBox.Text = S("comment");
        }

        var link = Connector.OpenQuery("SELECT * FROM contact_companies WHERE (contact_id = "
            + Connector.VarToSql(_contactId) + ") AND (company_no = "
            + Connector.VarToSql(_companyNo) + ");");
        // Reads link.Rows[0], so it is only called after the row count check below has passed. A
        // missing column, DBNull or 0 yield false; any other number yields true.
        bool Flag(string field) => link.Columns.Contains(field) && link.Rows[0][field] is not DBNull
                                   && Convert.ToInt32(link.Rows[0][field]) != 0;
        if (link.Rows.Count > 0)
        {
            DefaultBox.Checked = Flag("is_default");
            MessagingBox.Checked = Flag("do_messaging");
            ReportingBox.Checked = Flag("do_reporting");
        }

        // Programs are listed sorted by number, and Save later writes this list back in full.
        var programs = Connector.OpenQuery("SELECT program_no FROM contact_programs WHERE (contact_id = "
            + Connector.VarToSql(_contactId) + ") ORDER BY program_no;");
        foreach (DataRow row in programs.Rows)
            ProgramList.Items.Add(Convert.ToString(row[0]) ?? "");
    }

    /// <summary>
    /// Adds the numbers picked in the program selector, skipping empty values and numbers already
    /// listed, so the list holds no duplicates.
    /// </summary>
    private void InsertProgramClick()
    {
        if (Connector == null)
            return;
        // Created on first use and then kept, so later clicks reuse the same selector with this
        // dialog's connector.
        _programDialog ??= new SelectProgramDialog { Connector = Connector };
        if (!_programDialog.Execute())
            return;
        for (var i = 0; i < _programDialog.SelectedCount; i++)
        {
            var no = _programDialog.SelectedValue(i);
            if (no != "" && !ProgramList.Items.Contains(no))
                ProgramList.Items.Add(no);
        }
    }

    private SelectProgramDialog? _programDialog;

    /// <summary>
    /// The base handling runs first. Only a close with Yes that nothing else cancelled triggers
    /// validation and saving; cancelling the close keeps the user's input in the dialog.
    /// </summary>
    protected override void OnFormClosing(FormClosingEventArgs e)
    {
        base.OnFormClosing(e);
        if (e.Cancel || DialogResult != DialogResult.Yes)
            return;
        if (!ValidateInput() || !Save())
            e.Cancel = true;
    }

    /// <summary>
    /// Either forename or surname is enough. Mail checks apply only to new contacts: the mail must
    /// contain an at sign, must not already exist for this company, and the user must confirm it if
    /// it belongs to contacts of other companies.
    /// </summary>
    private bool ValidateInput()
    {
        if (ForenameBox.Text.Trim() == "" && SurnameBox.Text.Trim() == "")
        {
            DX_ShowError(string.Format(Res.Message.Missing, Res.Term.Name2));
            ForenameBox.Focus();
            return false;
        }
        if (!IsNew || Connector == null)
            return true;

        var mail = MailBox.Text.Trim();
        if (mail == "" || !mail.Contains('@'))
        {
            DX_ShowError(string.Format(Res.Message.Missing, Res.Term.MailAddress2));
            MailBox.Focus();
            return false;
        }
        // Counts contacts of this company with the same mail, ignoring case on both sides; a null
        // count is treated as 0.
        var duplicates = Convert.ToInt64(Connector.GetCount("*",
            "contacts INNER JOIN contact_companies ON contact_companies.contact_id = contacts.id",
            "(LOWER(contacts.mail) = LOWER(" + Connector.VarToSql(mail) + ")) AND "
            + "(contact_companies.company_no = " + Connector.VarToSql(_companyNo) + ")") ?? 0);
        if (duplicates > 0)
        {
            DX_ShowError(string.Format(Res.Message.Exists, mail));
            MailBox.Focus();
            return false;
        }
        // Ask when the mail belongs to a contact of another company.
        var other = Connector.OpenQuery(
            "SELECT DISTINCT companies.no, companies.name FROM contacts " +
            "INNER JOIN contact_companies ON contact_companies.contact_id = contacts.id " +
            "INNER JOIN companies ON companies.no = contact_companies.company_no " +
            "WHERE (LOWER(contacts.mail) = LOWER(" + Connector.VarToSql(mail) + ")) AND " +
            "(contact_companies.company_no <> " + Connector.VarToSql(_companyNo) + ");");
        if (other.Rows.Count > 0)
        {
            // At most five company names are listed; seven matches, for example, show five names
            // followed by ", ...".
            var names = string.Join(", ", other.Rows.Cast<DataRow>().Take(5)
                .Select(r => Convert.ToString(r["name"])));
            if (other.Rows.Count > 5)
                names += ", ...";
            if (Dialogs.ShowDialog(string.Format(Res.Message.DieseMailAdresseStehtBereits, names),
                           MessageBoxButtons.YesNo) != DialogResult.Yes)
            {
                MailBox.Focus();
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// The only false return is a missing connector; otherwise it writes everything and returns
    /// true.
    /// </summary>
    private bool Save()
    {
        if (Connector == null)
            return false;
        // An empty combo text stores prefix 0; any other text is converted to an int.
        var prefix = PrefixBox.ComboText == "" ? 0 : Convert.ToInt32(PrefixBox.ComboText);
        var fields = new[] { "forename", "surname", "title", "position", "phone", "fax",
                             "mobile", "comment", "prefix" };
        var values = new object[] { ForenameBox.Text.Trim(), SurnameBox.Text.Trim(), TitleBox.Text,
                                    PositionBox.Text, PhoneBox.Text, FaxBox.Text, MobileBox.Text,
                                    CommentBox.Text, prefix };
        if (IsNew)
        {
            // New contacts also get status 1 and the trimmed mail. The auto-increment read that
            // follows must come right after this insert to pick up its id.
            Connector.DoInsert("contacts", fields.Concat(new[] { "status", "mail" }).ToArray(),
                values.Concat(new object[] { 1, MailBox.Text.Trim() }).ToArray());
            // The id is cast to uint before it is used in the link insert and in all later
            // statements.
            _contactId = (uint)Connector.GetLastAutoIncValue();
            Connector.DoInsert("contact_companies",
                new[] { "contact_id", "company_no" }, new object[] { _contactId, _companyNo });
        }
        else
        {
            // Updates never include mail or status, so both keep their stored values.
            Connector.DoUpdate("contacts", fields, values, "id = " + Connector.VarToSql(_contactId), false);
        }

        // Runs for new and existing contacts alike; for a new contact the link row was inserted
        // just above. Checked boxes are stored as 0xFF and unchecked ones as 0, and LoadContact
        // reads any non-zero value as checked.
        Connector.DoUpdate("contact_companies",
            new[] { "is_default", "do_messaging", "do_reporting" },
            new object[] { DefaultBox.Checked ? 0xFF : 0, MessagingBox.Checked ? 0xFF : 0,
                           ReportingBox.Checked ? 0xFF : 0 },
            "contact_id = " + Connector.VarToSql(_contactId)
            + " AND company_no = " + Connector.VarToSql(_companyNo), false);

        // Program links are replaced rather than merged: all rows for the contact are deleted and
        // each list entry is inserted again, so the stored set matches the list exactly.
        Connector.DoSql("DELETE FROM contact_programs WHERE (contact_id = "
            + Connector.VarToSql(_contactId) + ");");
        foreach (var item in ProgramList.Items)
            Connector.DoInsert("contact_programs",
                new[] { "contact_id", "program_no" }, new object[] { _contactId, Convert.ToString(item)! });
        return true;
    }

    // ------------------------------------------------------------------ layout

    internal AcComboBox PrefixBox = null!;
    /// <summary>
    /// These layout controls are created in BuildControls, which the constructor calls; the null!
    /// initializers only hold until then.
    /// </summary>
    internal AcEdit TitleBox = null!;
    internal AcEdit PositionBox = null!;
    internal AcEdit ForenameBox = null!;
    internal AcEdit SurnameBox = null!;
    internal AcEdit MailBox = null!;
    internal AcEdit PhoneBox = null!;
    internal AcEdit FaxBox = null!;
    internal AcEdit MobileBox = null!;
    internal AcMemo CommentBox = null!;
    internal AcListBox ProgramList = null!;
    internal AcButton InsertProgramButton = null!;
    internal AcButton RemoveProgramButton = null!;
    internal AcCheckBox DefaultBox = null!;
    internal AcCheckBox MessagingBox = null!;
    internal AcCheckBox ReportingBox = null!;
    internal AcLabel MailHintLabel = null!;

    /// <summary>
    /// The footer and save button are set up before the body controls, and layout stays suspended
    /// while the fixed-size form is filled.
    /// </summary>
    private void BuildControls()
    {
        BuildFooter();
        SetButtons(Res.Command.Save);
        SuspendLayout();
        ClientSize = new System.Drawing.Size(640, 400);
        Text = Res.Term.Contact;
        FormBorderStyle = FormBorderStyle.FixedDialog;
        StartPosition = FormStartPosition.CenterParent;
        MaximizeBox = false;
        MinimizeBox = false;

        Control body = this;
        // Names each label after the current control count, which grows with every add, so every
        // label gets a distinct name.
        AcLabel Lbl(string text, int x, int y)
        {
            var l = new AcLabel { Name = "ContactLabel" + body.Controls.Count, AutoSize = true, Text = text };
            l.SetBounds(x, y, 60, 15);
            body.Controls.Add(l);
            return l;
        }
        AcEdit Edit(string name, int x, int y, int w)
        {
            var e = new AcEdit { Name = name };
            e.SetBounds(x, y, w, 23);
            body.Controls.Add(e);
            return e;
        }

        Lbl("Anrede", 16, 12);
        PrefixBox = new AcComboBox { Name = "PrefixBox", ItemKind = ItemKind.ikNameValue };
        // Entries are name=value pairs for the name-value item kind; LoadContact finds the stored
        // prefix among them through IndexofValue.
        PrefixBox.Items.AddRange(new object[] { " =0", "Frau=1", "Herr=2" });
        PrefixBox.SetBounds(16, 32, 78, 23);
        body.Controls.Add(PrefixBox);
        Lbl("Titel", 106, 12); TitleBox = Edit("TitleBox", 106, 32, 60);
        Lbl("Position", 178, 12); PositionBox = Edit("PositionBox", 178, 32, 150);

        Lbl("Vorname", 16, 64); ForenameBox = Edit("ForenameBox", 16, 84, 150);
        Lbl("Nachname", 178, 64); SurnameBox = Edit("SurnameBox", 178, 84, 150);

        Lbl("Mail", 16, 116); MailBox = Edit("MailBox", 16, 136, 312);
        MailHintLabel = new AcLabel { Name = "MailHintLabel", AutoSize = true, Text = "" };
        MailHintLabel.SetBounds(16, 162, 312, 15);
        body.Controls.Add(MailHintLabel);
        Lbl("Telefon", 16, 186); PhoneBox = Edit("PhoneBox", 16, 206, 150);
        Lbl("Fax", 178, 186); FaxBox = Edit("FaxBox", 178, 206, 150);
        Lbl("Mobil", 16, 238); MobileBox = Edit("MobileBox", 16, 258, 150);

        Lbl("Kommentar", 344, 12);
        CommentBox = new AcMemo { Name = "CommentBox", Multiline = true };
        CommentBox.SetBounds(344, 32, 280, 90);
        body.Controls.Add(CommentBox);

        Lbl("Projekte", 344, 134);
        RemoveProgramButton = new AcButton { Name = "RemoveProgramButton", Text = "-" };
        RemoveProgramButton.SetBounds(528, 130, 44, 22);
        InsertProgramButton = new AcButton { Name = "InsertProgramButton", Text = "+" };
        InsertProgramButton.SetBounds(580, 130, 44, 22);
        body.Controls.Add(RemoveProgramButton);
        body.Controls.Add(InsertProgramButton);
        ProgramList = new AcListBox { Name = "ProgramList" };
        ProgramList.SetBounds(344, 156, 280, 90);
        body.Controls.Add(ProgramList);

        DefaultBox = new AcCheckBox { Name = "DefaultBox", Text = "Sachbearbeiter" };
        DefaultBox.SetBounds(344, 258, 280, 20);
        MessagingBox = new AcCheckBox { Name = "MessagingBox", Text = "In den Verteiler aufnehmen" };
        MessagingBox.SetBounds(344, 282, 280, 20);
        ReportingBox = new AcCheckBox { Name = "ReportingBox", Text = "Geschäftsberichte zusenden" };
        ReportingBox.SetBounds(344, 306, 280, 20);
        body.Controls.Add(DefaultBox);
        body.Controls.Add(MessagingBox);
        body.Controls.Add(ReportingBox);
        // Moves the footer panel to the back of the z-order after all body controls have been
        // added.
        FooterPanel.SendToBack();
        ResumeLayout(false);
    }
}
