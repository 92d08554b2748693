using System.Drawing;
using System.Windows.Forms;
using DalreTec.Base;

namespace DalreTec.Reports
{
    partial class ReportSetupDialog
    {
        internal Zentevik.Controls.DPanel ScrollBox1;
        internal Zentevik.Controls.DPanel Panel1;
        internal Zentevik.Controls.AcLabel FilenameTxt;
        internal Zentevik.Controls.AcLabel CommentTxt;
        internal Zentevik.Controls.AcLabel Label3;
        internal Zentevik.Controls.AcEdit FilenameBox;
        internal Zentevik.Controls.AcEdit CommentBox;
        internal Zentevik.Controls.AcCheckBox RequiresModuleBox;
        internal Zentevik.Controls.AcComboBox ModuleBox;
        internal Zentevik.Controls.DPanel Panel2;
        internal Zentevik.Controls.AcLabel SubjectTxt;
        internal Zentevik.Controls.AcLabel PasswordLabel;
        internal Zentevik.Controls.AcLabel SecretLevelTxt;
        internal Zentevik.Controls.AcLabel SecretLevelInfoTxt;
        internal Zentevik.Controls.AcLabel Label1;
        internal Zentevik.Controls.AcEdit SubjectBox;
        internal Zentevik.Controls.AcEdit PasswordBox;
        internal Zentevik.Controls.AcCheckBox SendToCompaniesBox;
        internal Zentevik.Controls.AcComboBox SendToCompaniesAsBox;
        internal Zentevik.Controls.AcCheckBox SendToOthersBox;
        internal Zentevik.Controls.AcComboBox SendToOthersAsBox;
        internal Zentevik.Controls.AcComboBox SecretLevelBox;
        internal Zentevik.Controls.DPanel Panel3;
        internal Zentevik.Controls.AcLabel BodyTxt;
        internal Zentevik.Controls.AcLabel Label2;
        internal Zentevik.Controls.AcMemo MailBox;
        internal Zentevik.Controls.AcMemo BodyBox;

        internal Zentevik.Controls.AcButton Button2 => this.YesButton;
        internal Zentevik.Controls.AcButton Button1 => this.CancelButton;

        private void BuildControls()
        {
            BuildFooter();
            SetButtons(Res.Command.OK, null, "");
            this.NoModalResult.Add(this.YesButton);

            this.SuspendLayout();
            this.ClientSize = new Size(436, 489);
            this.Text = Res.Term.ConfigureReport;
            this.MinimumSize = new Size(this.MinimumSize.Width, 320);
            this.MinimumSize = new Size(452, this.MinimumSize.Height);
            this.StartPosition = FormStartPosition.CenterParent;

            // ScrollBox1
            this.ScrollBox1 = new Zentevik.Controls.DPanel { Name = "ScrollBox1" };
            this.ScrollBox1.SetBounds(0, 0, 436, 441);
            this.ScrollBox1.Dock = DockStyle.Fill;
            this.ScrollBox1.Bordered = false;
            this.ScrollBox1.Bordered = false;
            this.ScrollBox1.TabIndex = 0;

            // Panel1
            this.Panel1 = new Zentevik.Controls.DPanel { Name = "Panel1" };
            this.Panel1.SetBounds(0, 0, 419, 217);
            this.Panel1.Dock = DockStyle.Top;
            this.Panel1.Text = "Panel1";
            this.Panel1.ShowCaption = false;
            this.Panel1.TabIndex = 0;

            // FilenameTxt
            this.FilenameTxt = new Zentevik.Controls.AcLabel { Name = "FilenameTxt" };
            this.FilenameTxt.SetBounds(12, 40, 23, 15);
            this.FilenameTxt.AutoSize = true;
            this.FilenameTxt.Text = Res.Term.Title;

            // CommentTxt
            this.CommentTxt = new Zentevik.Controls.AcLabel { Name = "CommentTxt" };
            this.CommentTxt.SetBounds(12, 89, 65, 15);
            this.CommentTxt.AutoSize = true;
            this.CommentTxt.Text = Res.Term.Comment;

            // Label3
            this.Label3 = new Zentevik.Controls.AcLabel { Name = "Label3" };
            this.Label3.SetBounds(8, 11, 142, 15);
            this.Label3.AutoSize = true;
            this.Label3.Text = Res.Term.GeneralSettings;

            // FilenameBox
            this.FilenameBox = new Zentevik.Controls.AcEdit { Name = "FilenameBox" };
            this.FilenameBox.SetBounds(12, 56, 401, 23);
            this.FilenameBox.TabIndex = 0;

            // CommentBox
            this.CommentBox = new Zentevik.Controls.AcEdit { Name = "CommentBox" };
            this.CommentBox.SetBounds(12, 110, 401, 23);
            this.CommentBox.TabIndex = 1;

            // RequiresModuleBox
            this.RequiresModuleBox = new Zentevik.Controls.AcCheckBox { Name = "RequiresModuleBox" };
            this.RequiresModuleBox.SetBounds(12, 149, 173, 17);
            this.RequiresModuleBox.Text = Res.Term.BelongsToTheFollowingModule;
            this.RequiresModuleBox.TabIndex = 2;

            // ModuleBox
            this.ModuleBox = new Zentevik.Controls.AcComboBox { Name = "ModuleBox" };
            this.ModuleBox.SetBounds(11, 172, 401, 23);
            this.ModuleBox.TabIndex = 3;

            this.Panel1.Controls.Add(this.FilenameTxt);
            this.Panel1.Controls.Add(this.CommentTxt);
            this.Panel1.Controls.Add(this.Label3);
            this.Panel1.Controls.Add(this.FilenameBox);
            this.Panel1.Controls.Add(this.CommentBox);
            this.Panel1.Controls.Add(this.RequiresModuleBox);
            this.Panel1.Controls.Add(this.ModuleBox);

            // Panel2
            this.Panel2 = new Zentevik.Controls.DPanel { Name = "Panel2" };
            this.Panel2.SetBounds(0, 217, 419, 226);
            this.Panel2.Dock = DockStyle.Top;
            this.Panel2.Text = "Panel1";
            this.Panel2.ShowCaption = false;
            this.Panel2.TabIndex = 1;

            // SubjectTxt
            this.SubjectTxt = new Zentevik.Controls.AcLabel { Name = "SubjectTxt" };
            this.SubjectTxt.SetBounds(12, 38, 100, 15);
            this.SubjectTxt.AutoSize = true;
            this.SubjectTxt.Text = Res.Term.SubjectText;

            // PasswordLabel
            this.PasswordLabel = new Zentevik.Controls.AcLabel { Name = "PasswordLabel" };
            this.PasswordLabel.SetBounds(12, 96, 56, 15);
            this.PasswordLabel.AutoSize = true;
            this.PasswordLabel.Text = Res.Term.Password2;

            // SecretLevelTxt
            this.SecretLevelTxt = new Zentevik.Controls.AcLabel { Name = "SecretLevelTxt" };
            this.SecretLevelTxt.SetBounds(235, 96, 86, 15);
            this.SecretLevelTxt.AutoSize = true;
            this.SecretLevelTxt.Text = Res.Term.TrustLevel;

            // SecretLevelInfoTxt
            this.SecretLevelInfoTxt = new Zentevik.Controls.AcLabel { Name = "SecretLevelInfoTxt" };
            this.SecretLevelInfoTxt.SetBounds(235, 160, 178, 63);
            this.SecretLevelInfoTxt.AutoSize = false;
            this.SecretLevelInfoTxt.AutoSize = false;
            this.SecretLevelInfoTxt.Text = Res.Term.NoRestrictions;

            // Label1
            this.Label1 = new Zentevik.Controls.AcLabel { Name = "Label1" };
            this.Label1.SetBounds(8, 6, 152, 15);
            this.Label1.AutoSize = true;
            this.Label1.Text = Res.Term.SendAndReceive;

            // SubjectBox
            this.SubjectBox = new Zentevik.Controls.AcEdit { Name = "SubjectBox" };
            this.SubjectBox.SetBounds(12, 59, 401, 23);
            this.SubjectBox.TabIndex = 0;

            // PasswordBox
            this.PasswordBox = new Zentevik.Controls.AcEdit { Name = "PasswordBox" };
            this.PasswordBox.SetBounds(12, 117, 209, 23);
            this.PasswordBox.TabIndex = 1;

            // SendToCompaniesBox
            this.SendToCompaniesBox = new Zentevik.Controls.AcCheckBox { Name = "SendToCompaniesBox" };
            this.SendToCompaniesBox.SetBounds(12, 160, 153, 17);
            this.SendToCompaniesBox.Text = Res.Term.SendToCompanies;
            this.SendToCompaniesBox.TabIndex = 2;

            // SendToCompaniesAsBox
            this.SendToCompaniesAsBox = new Zentevik.Controls.AcComboBox { Name = "SendToCompaniesAsBox" };
            this.SendToCompaniesAsBox.SetBounds(162, 158, 59, 23);
            this.SendToCompaniesAsBox.Items.AddRange(["To", "Cc", "BCc"]);
            this.SendToCompaniesAsBox.TabIndex = 3;

            // SendToOthersBox
            this.SendToOthersBox = new Zentevik.Controls.AcCheckBox { Name = "SendToOthersBox" };
            this.SendToOthersBox.SetBounds(11, 183, 140, 17);
            this.SendToOthersBox.Text = Res.Term.SendToOthers;
            this.SendToOthersBox.TabIndex = 4;

            // SendToOthersAsBox
            this.SendToOthersAsBox = new Zentevik.Controls.AcComboBox { Name = "SendToOthersAsBox" };
            this.SendToOthersAsBox.SetBounds(162, 186, 59, 23);
            this.SendToOthersAsBox.Items.AddRange(["To", "Cc", "BCc"]);
            this.SendToOthersAsBox.TabIndex = 5;

            // SecretLevelBox
            this.SecretLevelBox = new Zentevik.Controls.AcComboBox { Name = "SecretLevelBox" };
            this.SecretLevelBox.SetBounds(235, 117, 178, 23);
            this.SecretLevelBox.Items.AddRange(["0", "1", "2", "3"]);
            this.SecretLevelBox.TabIndex = 6;

            this.Panel2.Controls.Add(this.SubjectTxt);
            this.Panel2.Controls.Add(this.PasswordLabel);
            this.Panel2.Controls.Add(this.SecretLevelTxt);
            this.Panel2.Controls.Add(this.SecretLevelInfoTxt);
            this.Panel2.Controls.Add(this.Label1);
            this.Panel2.Controls.Add(this.SubjectBox);
            this.Panel2.Controls.Add(this.PasswordBox);
            this.Panel2.Controls.Add(this.SendToCompaniesBox);
            this.Panel2.Controls.Add(this.SendToCompaniesAsBox);
            this.Panel2.Controls.Add(this.SendToOthersBox);
            this.Panel2.Controls.Add(this.SendToOthersAsBox);
            this.Panel2.Controls.Add(this.SecretLevelBox);

            // Panel3
            this.Panel3 = new Zentevik.Controls.DPanel { Name = "Panel3" };
            this.Panel3.SetBounds(0, 443, 419, 350);
            this.Panel3.Dock = DockStyle.Top;
            this.Panel3.Text = "Panel3";
            this.Panel3.ShowCaption = false;
            this.Panel3.TabIndex = 2;

            // BodyTxt
            this.BodyTxt = new Zentevik.Controls.AcLabel { Name = "BodyTxt" };
            this.BodyTxt.SetBounds(12, 134, 69, 15);
            this.BodyTxt.AutoSize = true;
            this.BodyTxt.Text = Res.Term.CoverLetter;

            // Label2
            this.Label2 = new Zentevik.Controls.AcLabel { Name = "Label2" };
            this.Label2.SetBounds(12, 8, 77, 15);
            this.Label2.AutoSize = true;
            this.Label2.Text = Res.Term.RecipientList;

            // MailBox
            this.MailBox = new Zentevik.Controls.AcMemo { Name = "MailBox" };
            this.MailBox.SetBounds(12, 25, 401, 103);
            this.MailBox.TabIndex = 0;

            // BodyBox
            this.BodyBox = new Zentevik.Controls.AcMemo { Name = "BodyBox" };
            this.BodyBox.SetBounds(12, 151, 401, 191);
            this.BodyBox.TabIndex = 1;

            this.Panel3.Controls.Add(this.BodyTxt);
            this.Panel3.Controls.Add(this.Label2);
            this.Panel3.Controls.Add(this.MailBox);
            this.Panel3.Controls.Add(this.BodyBox);

            this.ScrollBox1.Controls.Add(this.Panel3);
            this.ScrollBox1.Controls.Add(this.Panel2);
            this.ScrollBox1.Controls.Add(this.Panel1);
            this.Controls.Add(this.ScrollBox1);

            this.FooterPanel.SendToBack();
            this.ResumeLayout(false);
        }
    }
}
