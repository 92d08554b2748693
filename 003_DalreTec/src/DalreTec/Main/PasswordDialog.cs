/*
 * Sets a new password for one user. Execute stores the user name, empties both boxes and shows the
 * dialog modally. Every edit in either box runs Validate, which enables Save only for two equal,
 * non-empty entries. Save does not close the dialog by itself: SavePassword sets DialogResult to
 * Yes only after the update succeeded. Otherwise it shows an error and the dialog stays open.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Zentevik.Controls;
using DalreTec.Base;

namespace DalreTec.Main
{
    /// <summary>
    /// Sets a new password for a user (no password yet, or logged in with a temporary one).
    /// </summary>
    public class PasswordDialog : BaseDialog
    {
        /// <summary>
        /// Empty means SavePassword falls back to the logged-in user name of Connector.
        /// </summary>
        private string _user = "";

        internal AcLabel NewPasswordLabel;
        internal AcLabel RepeatPasswordLabel;
        internal AcEdit NewPasswordBox;
        internal AcEdit RepeatPasswordBox;

        public PasswordDialog()
        {
            BuildControls();
            NewPasswordBox.TextChanged += (_, _) => Validate();
            RepeatPasswordBox.TextChanged += (_, _) => Validate();
            YesButton.Click += (_, _) => SavePassword();
        }

        /// <summary>The new password, after the dialog closed with Yes.</summary>
        public string Password => NewPasswordBox.Text;

        public DialogResult Execute(string userName)
        {
            _user = userName;
            // Clearing both boxes on each call keeps an entry from an earlier call from being
            // shown or saved.
            NewPasswordBox.Text = "";
            RepeatPasswordBox.Text = "";
            return ShowDialog();
        }

        private void Validate()
        {
            YesButton.Enabled = NewPasswordBox.Text != "" && NewPasswordBox.Text == RepeatPasswordBox.Text;
        }

        private void SavePassword()
        {
            // An explicit user name wins; with neither a name nor a connection the user stays
            // empty and the save fails below.
            string user = _user != "" ? _user : Connector?.UserName ?? "";
            // This repeats the Validate checks. In one update it then stores the new hash in
            // password and sets temp_password to null for the rows whose user_name matches. A
            // failed check and a false DoUpdate end in the same error message.
            if (Connector == null || user == "" || NewPasswordBox.Text == "" || NewPasswordBox.Text != RepeatPasswordBox.Text
                || !Connector.DoUpdate("users", new[] { "password", "temp_password" }, new object[] { PasswordCheck.Hash(NewPasswordBox.Text), null },
                    "user_name = " + Zentevik.Connector.Connector.VarToSql(user)))
            {
                Dialogs.DX_ShowError(Res.Message.ErrorThePasswordCouldNot);
                return;
            }
            Dialogs.DX_ShowInfo(Res.Term.PasswordChangedSuccessfully);
            DialogResult = DialogResult.Yes;
        }

        private void BuildControls()
        {
            BuildFooter();
            SetButtons(Res.Command.Save, Res.Command.Cancel, "");
            // Listed in NoModalResult, since SavePassword sets DialogResult itself and only on
            // success.
            NoModalResult.Add(YesButton);

            SuspendLayout();
            ClientSize = new Size(309, 190);
            Text = Res.Term.ChangePassword;
            StartPosition = FormStartPosition.CenterScreen;
            // Save stays disabled until Validate sees two equal, non-empty entries.
            YesButton.Enabled = false;

            NewPasswordLabel = new AcLabel { Name = "NewPasswordLabel", AutoSize = true, Text = Res.Term.NewPassword };
            NewPasswordLabel.SetBounds(15, 14, 90, 15);
            // Input is masked, but Password still returns the plain text.
            NewPasswordBox = new AcEdit { Name = "NewPasswordBox", UseSystemPasswordChar = true, TabIndex = 0 };
            NewPasswordBox.SetBounds(15, 35, 275, 23);
            RepeatPasswordLabel = new AcLabel { Name = "RepeatPasswordLabel", AutoSize = true, Text = Res.Term.RepeatNewPassword };
            RepeatPasswordLabel.SetBounds(15, 70, 90, 15);
            RepeatPasswordBox = new AcEdit { Name = "RepeatPasswordBox", UseSystemPasswordChar = true, TabIndex = 1 };
            RepeatPasswordBox.SetBounds(15, 91, 275, 23);

            Controls.Add(NewPasswordLabel);
            Controls.Add(NewPasswordBox);
            Controls.Add(RepeatPasswordLabel);
            Controls.Add(RepeatPasswordBox);
            FooterPanel.SendToBack();
            ResumeLayout(false);
        }
    }
}
