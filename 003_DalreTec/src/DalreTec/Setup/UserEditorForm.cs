/*
 * Dialog for entering a new user or for editing the names and mail address of an existing one.
 * After Execute returns true, the caller reads the result from Username, Forename, Surname and
 * Mail. Each Execute overload resets or fills the boxes, locks the user name box when editing and
 * shows the dialog modally. Save stays disabled while the user name is blank.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Zentevik.Controls;
using DalreTec.Base;
using static DalreTec.Base.Res;

namespace DalreTec.Setup;

/// <summary>
///     Benutzer anlegen bzw. Namen und Mailadresse eines Benutzers bearbeiten (Tabelle users)
/// </summary>
public class UserEditorForm : BaseDialog
{
    internal AcLabel UserNameLabel = null!;
    internal AcLabel ForenameLabel = null!;
    internal AcLabel SurnameLabel = null!;
    internal AcLabel MailLabel = null!;
    internal AcEdit UserNameBox = null!;
    internal AcEdit ForenameBox = null!;
    internal AcEdit SurnameBox = null!;
    internal AcEdit MailBox = null!;

    public UserEditorForm()
    {
        BuildControls();

        // Only the user name gates the Save button; the other fields may stay empty.
        UserNameBox.TextChanged += (_, _) => UpdateButtons();
    }

    /// <summary>
    /// Only the user name is trimmed; the other values are returned exactly as typed, surrounding
    /// spaces included.
    /// </summary>
    public string Username => UserNameBox.Text.Trim();
    public string Forename => ForenameBox.Text;
    public string Surname => SurnameBox.Text;
    public string Mail => MailBox.Text;

    /// <summary>
    ///     Neuen Benutzer erfassen
    /// </summary>
    public bool Execute()
    {
        // The boxes are cleared on each call, so one instance can be reused for several new users
        // without carrying old input over.
        UserNameBox.Enabled = true;
        UserNameBox.Text = "";
        ForenameBox.Text = "";
        SurnameBox.Text = "";
        MailBox.Text = "";
        UpdateButtons();
        ActiveControl = UserNameBox;

        return Accepted(ShowDialog());
    }

    /// <summary>
    ///     Vorhandenen Benutzer bearbeiten; der Benutzername ist der Schlüssel und bleibt fest
    /// </summary>
    public bool Execute(string user, object forename, object surname, object mail)
    {
        UserNameBox.Enabled = false;
        UserNameBox.Text = user;
        // The values arrive as object, for example straight from a data row; Convert.ToString
        // together with ?? "" gives an empty box whenever no text results.
        ForenameBox.Text = Convert.ToString(forename) ?? "";
        SurnameBox.Text = Convert.ToString(surname) ?? "";
        MailBox.Text = Convert.ToString(mail) ?? "";
        UpdateButtons();
        // Focus starts on the first editable box, since the user name is locked here.
        ActiveControl = ForenameBox;

        return Accepted(ShowDialog());
    }

    private static bool Accepted(DialogResult result)
    {
        // Both Yes and OK count as acceptance; any other result, such as Cancel or closing the
        // window, counts as refusal.
        return result == DialogResult.Yes || result == DialogResult.OK;
    }

    private void UpdateButtons()
    {
        YesButton.Enabled = Username != "";
    }

    private void BuildControls()
    {
        BuildFooter();
        SetButtons(Command.Save, Command.Cancel, "");
        SuspendLayout();

        // Rows are 45 px apart, with boxes at y 16, 61, 106 and 151; each label sits 3 px lower so
        // its text lines up with the text in the box.
        ClientSize = new Size(360, 238);
        FormBorderStyle = FormBorderStyle.FixedDialog;
        Text = Term.EditUser;
        StartPosition = FormStartPosition.CenterParent;

        UserNameLabel = new AcLabel { Name = "UserNameLabel" };
        UserNameLabel.SetBounds(16, 19, 100, 15);
        UserNameLabel.AutoSize = true;
        UserNameLabel.Text = Term.UserName;

        ForenameLabel = new AcLabel { Name = "ForenameLabel" };
        ForenameLabel.SetBounds(16, 64, 100, 15);
        ForenameLabel.AutoSize = true;
        ForenameLabel.Text = Term.Forename;

        SurnameLabel = new AcLabel { Name = "SurnameLabel" };
        SurnameLabel.SetBounds(16, 109, 100, 15);
        SurnameLabel.AutoSize = true;
        SurnameLabel.Text = Term.Surname;

        MailLabel = new AcLabel { Name = "MailLabel" };
        MailLabel.SetBounds(16, 154, 100, 15);
        MailLabel.AutoSize = true;
        MailLabel.Text = Term.EMail;

        UserNameBox = new AcEdit { Name = "UserNameBox" };
        UserNameBox.SetBounds(128, 16, 216, 23);
        UserNameBox.TabIndex = 0;

        ForenameBox = new AcEdit { Name = "ForenameBox" };
        ForenameBox.SetBounds(128, 61, 216, 23);
        ForenameBox.TabIndex = 1;

        SurnameBox = new AcEdit { Name = "SurnameBox" };
        SurnameBox.SetBounds(128, 106, 216, 23);
        SurnameBox.TabIndex = 2;

        MailBox = new AcEdit { Name = "MailBox" };
        MailBox.SetBounds(128, 151, 216, 23);
        MailBox.TabIndex = 3;

        Controls.Add(UserNameLabel);
        Controls.Add(ForenameLabel);
        Controls.Add(SurnameLabel);
        Controls.Add(MailLabel);
        Controls.Add(UserNameBox);
        Controls.Add(ForenameBox);
        Controls.Add(SurnameBox);
        Controls.Add(MailBox);
        // Moves the footer to the back of the z-order after all fields were added, which puts it
        // first when WinForms lays out docked controls.
        FooterPanel.SendToBack();
        ResumeLayout(false);
    }
}
