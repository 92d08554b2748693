/*
 * Shows a login form that checks a user name and password against the users table reached through
 * Connector, and records the remember-user, remember-password and auto-login choices in
 * SettingsFile. Execute fills the name list from the stored users and shows the dialog modally.
 * Picking or typing a name runs UserChange, which can switch to a remembered password by placing
 * the Term.Hashcode text in a disabled password box and setting _useHashCode. The Log in button
 * runs CheckPassword, which saves the settings and closes with Yes on success, or shows an error
 * or opens the password dialog.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Zentevik.Controls;
using DalreTec.Base;
using static DalreTec.Base.Res;
using static DalreTec.Base.Res.Term;
using static DalreTec.Base.Res.Message;
using static DalreTec.Base.Res.Command;

namespace DalreTec.Main
{
    /// <summary>
    /// Dialog for verification of user and password
    /// </summary>
    public class LoginDialog : BaseDialog
    {
        /// <summary>
        /// True while the password box holds the remembered-password text rather than a typed
        /// password. UserChange sets it; Execute, RememberPasswordBoxClick and unlisted names clear
        /// it. CheckPassword reads it to skip the database comparison.
        /// </summary>
        private bool _useHashCode;

        internal AcLabel PasswordLabel;
        internal AcLabel UserLabel;
        internal AcLabel Label1;
        internal AcLabel ClearUsers;
        internal AcEdit PasswordBox;
        internal AcCheckBox RememberPasswordBox;
        internal AcComboBox UserNameBox;
        internal AcCheckBox RememberUserBox;
        internal AcCheckBox AutoLoginBox;

        /// <summary>
        /// Defines the dialog
        /// </summary>
        public LoginDialog()
        {
            BuildControls();

            // UserChange also calls Validate, so either box changing keeps Log in enabled only
            // while both texts are non-empty.
            UserNameBox.TextChanged += (_, _) => UserChange();
            PasswordBox.TextChanged += (_, _) => Validate();
            YesButton.Click += (_, _) => CheckPassword();
            CancelButton.Click += (_, _) => DialogResult = DialogResult.Cancel;
            NoButton.Click += (_, _) => DialogResult = DialogResult.No;
            RememberPasswordBox.Click += (_, _) => RememberPasswordBoxClick();
            RememberUserBox.Click += (_, _) => RememberUserBoxClick();
            AutoLoginBox.Click += (_, _) => AutoLoginBoxClick();
            ClearUsers.Click += (_, _) => ClearUsersClick();

            Label1.Cursor = Cursors.Hand;
            Label1.Click += (_, _) => ResetPasswordClick();
            // Each hover builds a new Font from the current one, adding or masking out the
            // underline bit so the label looks like a link.
            Label1.MouseEnter += (o, e) => Label1.Font = new Font(Label1.Font, Label1.Font.Style | FontStyle.Underline);
            Label1.MouseLeave += (o, e) => Label1.Font = new Font(Label1.Font, Label1.Font.Style & ~FontStyle.Underline);
        }

        /// <summary>
        /// Gets the user name
        /// </summary>
        public string UserName => UserNameBox.Text;

        /// <summary>
        /// Clears the user and password
        /// </summary>
        public void ClearLogin()
        {
            UserNameBox.Text = "";
            PasswordBox.Text = "";
            // Restores the defaults: remember user on, remember password and auto login off.
            RememberUserBox.Checked = true;
            RememberPasswordBox.Checked = false;
            AutoLoginBox.Checked = false;
        }

        /// <summary>
        /// Fills the list of stored users and shows the dialog.
        /// </summary>
        public DialogResult Execute(string userName)
        {
            // The list is cleared first because UserChange treats a name as remembered only when
            // it appears in these items.
            UserNameBox.Items.Clear();
            _useHashCode = false;
            UserInfo user = new();
            // GetUserInfo fills the passed object and reports whether the name was found; if
            // SettingsFile is null or nothing is found, the list stays empty and no remembered
            // password can apply.
            if (SettingsFile != null && SettingsFile.GetUserInfo(userName, user))
            {
                foreach (string userItem in user.StoredUsers)
                    UserNameBox.Items.Add(userItem);
            }
            // Set after the list is filled so the lookup in UserChange can find this name among
            // the items.
            UserNameBox.Text = userName;
            return ShowDialog();
        }

        private void CheckPassword()
        {
            // Without a connector the click does nothing and the dialog stays open.
            var connector = Connector;
            if (connector is null)
                return;

            bool ok;
            if (_useHashCode)
            {
                ok = true;
            }
            else
            {
                // The name is turned into an SQL literal once and inserted into each where clause
                // below.
                string sqlUser = Zentevik.Connector.Connector.VarToSql(UserNameBox.Text);
                // A null count is treated as 0, so a missing result reports that the user name
                // does not exist.
                if (Convert.ToInt32(connector.GetCount("*", "users", $"user_name = {sqlUser}") ?? 0) == 0)
                {
                    Dialogs.DX_ShowError(ThisUserNameDoesNot);
                    return;
                }
                // A null or non-string password means the user has none yet; answering Yes opens
                // the password dialog, but this click never logs in.
                if (connector.GetValue("password", "users", $"user_name = {sqlUser}") is not string userPassword)
                {
                    if (Dialogs.DX_ShowExclamation(YouHaveNotDefinedA) == DialogResult.Yes)
                        ExecutePasswordDialog();
                    return;
                }
                // When the remembered password is in use, this comparison is not reached and the
                // login is accepted directly.
                ok = PasswordCheck.Verify(PasswordBox.Text, userPassword);
            }
            if (ok)
            {
                // Settings are written only after a successful check. The two optional flags count
                // only when their box is both enabled and checked; for example, auto login left
                // checked but disabled by clearing remember user is saved as false.
                SettingsFile.UserName = UserNameBox.Text;
                SettingsFile.StoreUser = RememberUserBox.Checked;
                SettingsFile.SavePassword = RememberPasswordBox.Enabled && RememberPasswordBox.Checked;
                SettingsFile.AutoLogin = AutoLoginBox.Enabled && AutoLoginBox.Checked;
                SettingsFile.Save(SettingsSaveMode.smLogin);
                // YesButton is in NoModalResult, so the result is set here and the form closed
                // explicitly.
                DialogResult = DialogResult.Yes;
                Close();
            }
            else
            {
                // On failure the temporary password is tried; if it matches, the user is offered a
                // password change, and the dialog stays open in every case.
                string tempPassword = connector.GetValue("temp_password", "users", $"user_name = {Zentevik.Connector.Connector.VarToSql(UserNameBox.Text)}") as string;
                if (!string.IsNullOrEmpty(tempPassword) && PasswordCheck.Verify(PasswordBox.Text, tempPassword))
                {
                    if (Dialogs.DX_ShowExclamation(YouEnteredATemporaryPassword) == DialogResult.Yes)
                        ExecutePasswordDialog();
                }
                else
                    Dialogs.DX_ShowError(UserNameAndOrPassword);
            }
        }

        private void ExecutePasswordDialog()
        {
            using PasswordDialog dialog = new() { Connector = Connector };
            // The login form is hidden while the child dialog is shown and made visible again in
            // finally, even if the child throws.
            Visible = false;
            try
            {
                // After a successful change the new password is put in the box, so pressing Log in
                // checks it against the database.
                if (dialog.Execute(UserNameBox.Text) == DialogResult.Yes)
                    PasswordBox.Text = dialog.Password;
            }
            finally
            {
                Visible = true;
            }
        }

        private void ResetPasswordClick()
        {
            using RestoreDialog dialog = new() { Connector = Connector };
            // Same hide-and-restore pattern as ExecutePasswordDialog; the restore dialog's result
            // is ignored.
            Visible = false;
            try
            {
                dialog.ShowDialog();
            }
            finally
            {
                Visible = true;
            }
        }

        private void UserChange()
        {
            Validate();
            // Only a name in the stored list can use a remembered password; any other text returns
            // the box to manual entry.
            if (SettingsFile is null || UserNameBox.Items.IndexOf(UserNameBox.Text) < 0)
            {
                _useHashCode = false;
                PasswordBox.Enabled = true;
                return;
            }
            var user = new UserInfo();
            // If no stored info is found, the check boxes keep their current states and the
            // existing RememberPasswordBox state decides below.
            if (SettingsFile.GetUserInfo(UserName, user))
            {
                RememberUserBox.Checked = true;
                RememberPasswordBox.Checked = user.StorePassword;
                AutoLoginBox.Checked = user.AutoLogin;
            }
            if (RememberPasswordBox.Checked)
            {
                // The non-empty placeholder also lets Validate enable Log in through
                // PasswordBox.TextChanged, although the box is disabled.
                PasswordBox.Text = Term.Hashcode;
                PasswordBox.Enabled = false;
                _useHashCode = true;
            }
            else
            {
                // Only the placeholder is erased; a password the user typed is kept.
                if (_useHashCode)
                    PasswordBox.Text = "";
                _useHashCode = false;
                PasswordBox.Enabled = true;
            }
        }

        private void RememberPasswordBoxClick()
        {
            // Checked already holds the new state here; checking the box drops any placeholder, so
            // the next login verifies a typed password.
            if (RememberPasswordBox.Checked)
            {
                if (_useHashCode)
                    PasswordBox.Text = "";
                _useHashCode = false;
            }
            else if (!PasswordBox.Enabled)
                PasswordBox.Enabled = true;
            // Auto login is only selectable while both the user and the password are remembered.
            AutoLoginBox.Enabled = RememberUserBox.Checked && RememberPasswordBox.Checked;
        }

        private void RememberUserBoxClick()
        {
            // Unchecking remember user disables both dependent boxes, and CheckPassword then saves
            // both as false.
            RememberPasswordBox.Enabled = RememberUserBox.Checked;
            AutoLoginBox.Enabled = RememberUserBox.Checked && RememberPasswordBox.Checked;
        }

        private void AutoLoginBoxClick()
        {
            // Acts only when auto login was just checked; if the stored info reports multiple
            // users, an OK-only warning is shown.
            if (!AutoLoginBox.Checked || SettingsFile == null)
                return;
            UserInfo user = new();
            SettingsFile.GetUserInfo(UserName, user);
            if (user.MultipleUsers)
                Dialogs.ShowDialog(WarningThisComputerIsMost, MessageBoxButtons.OK);
        }

        private void ClearUsersClick()
        {
            // Only Yes clears the stored credentials; No and Cancel do nothing, and so does a null
            // SettingsFile.
            if (MessageBox.Show(ThisRemovesTheStoredCredentials, "DalreTec", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning) == DialogResult.Yes)
                SettingsFile?.ClearUsers();
        }

        private void Validate()
        {
            YesButton.Enabled = UserNameBox.Text != "" && PasswordBox.Text != "";
        }

        private void BuildControls()
        {
            // The footer is built first because SetButtons and the No button's margin panel are
            // placed in FooterPanel.
            BuildFooter();
            SetButtons(LogIn, Command.Cancel, "");
            // YesButton is kept out of automatic closing; CheckPassword sets the result and closes
            // only after a successful check.
            NoModalResult.Add(YesButton);

            SuspendLayout();

            ClientSize = new Size(309, 301);
            Text = UserDialog;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;

            YesButton.Enabled = false;

            // The No button is docked left inside a right-docked margin panel, whose padding
            // spaces it from the footer edges.
            NoButton = new AcButton
            {
                Name = "NoButton"
            };
            NoButton.SetBounds(11, 4, 172, 32);
            NoButton.Dock = DockStyle.Left;
            NoButton.Text = Command.No;
            NoButton.TabIndex = 2;
            var NoButtonMargin = new DPanel()
            {
                Name = "NoButton_Margin",
                Dock = DockStyle.Right,
                Padding = new Padding(8, 4, 4, 4),
                Bordered = false
            };
            NoButtonMargin.Width = 184;
            NoButtonMargin.Height = 40;
            NoButton.Dock = DockStyle.Left;
            NoButtonMargin.Controls.Add(NoButton);
            FooterPanel.Controls.Add(NoButtonMargin);

            PasswordLabel = new AcLabel
            {
                Name = "PasswordLabel"
            };
            PasswordLabel.SetBounds(15, 70, 52, 15);
            PasswordLabel.AutoSize = true;
            PasswordLabel.Text = Password;
            UserLabel = new AcLabel
            {
                Name = "UserLabel"
            };
            UserLabel.SetBounds(15, 14, 48, 15);
            UserLabel.AutoSize = true;
            UserLabel.Text = User2;
            Label1 = new AcLabel
            {
                Name = "Label1"
            };
            Label1.SetBounds(15, 216, 126, 15);
            Label1.AutoSize = true;
            Label1.Text = ResetPassword;
            ClearUsers = new AcLabel
            {
                Name = "ClearUsers"
            };
            ClearUsers.SetBounds(204, 216, 86, 15);
            ClearUsers.AutoSize = true;
            ClearUsers.Text = ClearUser;
            PasswordBox = new AcEdit
            {
                Name = "PasswordBox"
            };
            PasswordBox.SetBounds(15, 91, 275, 23);
            PasswordBox.TabIndex = 1;
            RememberPasswordBox = new AcCheckBox
            {
                Name = "RememberPasswordBox"
            };
            RememberPasswordBox.SetBounds(15, 152, 163, 17);
            RememberPasswordBox.Text = RememberPassword;
            RememberPasswordBox.TabIndex = 3;
            UserNameBox = new AcComboBox
            {
                Name = "UserNameBox",
                InputEnabled = true
            };
            UserNameBox.SetBounds(15, 35, 275, 23);
            UserNameBox.TabIndex = 0;
            RememberUserBox = new AcCheckBox
            {
                Name = "RememberUserBox"
            };
            RememberUserBox.SetBounds(15, 129, 163, 17);
            RememberUserBox.Text = RememberUser;
            RememberUserBox.TabIndex = 2;
            AutoLoginBox = new AcCheckBox
            {
                Name = "AutoLoginBox"
            };
            AutoLoginBox.SetBounds(15, 175, 163, 17);
            AutoLoginBox.Text = LogInAutomatically;
            AutoLoginBox.TabIndex = 4;

            Controls.Add(PasswordLabel);
            Controls.Add(UserLabel);
            Controls.Add(Label1);
            Controls.Add(ClearUsers);
            Controls.Add(PasswordBox);
            Controls.Add(RememberPasswordBox);
            Controls.Add(UserNameBox);
            Controls.Add(RememberUserBox);
            Controls.Add(AutoLoginBox);

            FooterPanel.SendToBack();

            // Ends the suspended layout without forcing an immediate layout pass.
            ResumeLayout(false);
        }
    }
}
