/*
 * Resets a password by mail address. Once the trimmed address is not empty, the reset button runs
 * SendTemporaryPassword. It looks up the user_name for that mail, creates a random ten-character
 * password, stores its bcrypt hash in temp_password, and mails the user name and the plain
 * password through Outlook. DialogResult becomes Yes only after the mail was sent; each error
 * shows a message and leaves the dialog open.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Security.Cryptography;
using System.Windows.Forms;
using Zentevik.Controls;
using DalreTec.Base;
using DalreTec.Reports;

namespace DalreTec.Main
{
    /// <summary>
    /// Password reset: for the entered mail address a temporary password is stored (users.temp_password)
    /// and sent to the user by mail; logging in with it leads to a new password.
    /// </summary>
    public class RestoreDialog : BaseDialog
    {
        internal AcLabel MailLabel;
        internal AcEdit MailBox;

        public RestoreDialog()
        {
            BuildControls();
            MailBox.TextChanged += (_, _) => YesButton.Enabled = MailBox.Text.Trim() != "";
            YesButton.Click += (_, _) => SendTemporaryPassword();
        }

        private void SendTemporaryPassword()
        {
            if (Connector == null)
                return;
            string mail = MailBox.Text.Trim();
            // One where clause serves both the lookup and the update, so both use the same trimmed
            // address.
            string where = "mail = " + Zentevik.Connector.Connector.VarToSql(mail);
            // Any result that is not a string, such as no matching row, counts as an unknown
            // address.
            if (Connector.GetValue("user_name", "users", where) is not string user)
            {
                Dialogs.DX_ShowError(Res.Message.ThisMailAddressIsUnknown);
                return;
            }
            string password = NewTemporaryPassword();
            // Only the hash is stored; the plain password goes into the mail text.
            Connector.DoUpdate("users", new[] { "temp_password" }, new object[] { PasswordCheck.Hash(password) }, where);
            if (!DalretecReport.SendMailOutlook(Res.Term.ResetPassword, new List<string> { mail }, new List<string>(),
                    Res.Term.User2 + ": " + user + Environment.NewLine + Res.Term.Password + ": " + password, Array.Empty<string>(), false))
            {
                Dialogs.DX_ShowError(Res.Message.ErrorNoMailCouldBe);
                return;
            }
            Dialogs.DX_ShowInfo(Res.Message.ATemporaryPasswordWasSent);
            DialogResult = DialogResult.Yes;
        }

        private static string NewTemporaryPassword()
        {
            // The alphabet has 56 characters: the letters without I, O, l and o, plus the digits 2
            // to 9.
            const string chars = "ABCDEFGHJKLMNPQRSTUVWXYZabcdefghijkmnpqrstuvwxyz23456789";
            byte[] bytes = new byte[10];
            using (var random = RandomNumberGenerator.Create())
                random.GetBytes(bytes);
            char[] result = new char[bytes.Length];
            // Each random byte picks one character by remainder. For example, byte 200 gives 200 %
            // 56 = 32, which is the ninth lowercase letter, i.
            for (int i = 0; i < bytes.Length; i++)
                result[i] = chars[bytes[i] % chars.Length];
            return new string(result);
        }

        private void BuildControls()
        {
            BuildFooter();
            SetButtons(Res.Term.ResetPassword, Res.Command.Cancel, "");
            // Listed in NoModalResult, since SendTemporaryPassword sets DialogResult itself after
            // a successful send.
            NoModalResult.Add(YesButton);

            SuspendLayout();
            ClientSize = new Size(309, 130);
            Text = Res.Term.ResetPassword;
            StartPosition = FormStartPosition.CenterScreen;
            YesButton.Enabled = false;

            MailLabel = new AcLabel { Name = "MailLabel", AutoSize = true, Text = Res.Term.MailAddress };
            MailLabel.SetBounds(15, 14, 90, 15);
            MailBox = new AcEdit { Name = "MailBox", TabIndex = 0 };
            MailBox.SetBounds(15, 35, 275, 23);

            Controls.Add(MailLabel);
            Controls.Add(MailBox);
            FooterPanel.SendToBack();
            ResumeLayout(false);
        }
    }
}
