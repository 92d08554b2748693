namespace DalreTec.Reports;

using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using DalreTec.Base;
using Zentevik.Controls;

public class DX_ReportSetup : BaseDialog
{
	internal DPanel ScrollBox1;
	internal DPanel Panel1;
	internal AcLabel FilenameTxt;
	internal AcLabel GroupTxt;
	internal AcLabel CommentTxt;
	internal AcLabel Label3;
	internal AcEdit FilenameBox;
	internal AcComboBox GroupBox;
	internal AcEdit CommentBox;
	internal AcCheckBox SendObjectsBox;
	internal AcCheckBox RequiresModuleBox;
	internal AcComboBox ModuleBox;
	internal DPanel Panel2;
	internal AcLabel SubjectTxt;
	internal AcLabel PasswordSendTxt;
	internal AcLabel PasswordOpenTxt;
	internal AcLabel SecretLevelTxt;
	internal AcLabel SecretLevelInfoTxt;
	internal AcLabel Label1;
	internal AcEdit SubjectBox;
	internal AcEdit PasswordSendBox;
	internal AcEdit PasswordOpenBox;
	internal AcCheckBox SendInternalBox;
	internal AcComboBox SendInternalAsBox;
	internal AcCheckBox SendToCompaniesBox;
	internal AcComboBox SendToCompaniesAsBox;
	internal AcCheckBox SendToOthersBox;
	internal AcComboBox SendToOthersAsBox;
	internal AcComboBox SecretLevelBox;
	internal DPanel Panel3;
	internal AcLabel BodyTxt;
	internal AcLabel Label2;
	internal AcMemo MailBox;
	internal AcMemo BodyBox;
	internal DPanel Panel5;
	internal AcLabel Label4;
	internal new AcButton Button2 { get => YesButton; }
	internal new AcButton Button1 { get => CancelButton; }

	private void BuildControls()
	{
		BuildFooter();
		SetButtons(Res.Command.OK);
		NoModalResult.Add(YesButton);
		SuspendLayout();
		// 
		// DX_ReportSetup
		// 
		ClientSize = new Size(436, 489);
		Text = "TORRIVEL Automotive";
		MinimumSize = new Size(MinimumSize.Width, 320);
		MinimumSize = new Size(452, MinimumSize.Height);
		StartPosition = FormStartPosition.CenterScreen;
		// 
		// ScrollBox1
		// 
		ScrollBox1 = new DPanel { Name = "ScrollBox1" };
		ScrollBox1.SetBounds(0, 49, 436, 392);
		ScrollBox1.Dock = DockStyle.Fill;
		ScrollBox1.Bordered = false;
		ScrollBox1.Bordered = false;
		ScrollBox1.TabIndex = 0;
		// 
		// Panel1
		// 
		Panel1 = new DPanel { Name = "Panel1" };
		Panel1.SetBounds(0, -380, 419, 257);
		Panel1.Dock = DockStyle.Top;
		Panel1.Text = "Panel1";
		Panel1.ShowCaption = false;
		Panel1.TabIndex = 0;
		// 
		// FilenameTxt
		// 
		FilenameTxt = new AcLabel { Name = "FilenameTxt" };
		FilenameTxt.SetBounds(12, 32, 23, 15);
		FilenameTxt.AutoSize = true;
		FilenameTxt.Text = Res.Term.Title;
		// 
		// GroupTxt
		// 
		GroupTxt = new AcLabel { Name = "GroupTxt" };
		GroupTxt.SetBounds(12, 80, 41, 15);
		GroupTxt.AutoSize = true;
		GroupTxt.Text = Res.Term.Group;
		// 
		// CommentTxt
		// 
		CommentTxt = new AcLabel { Name = "CommentTxt" };
		CommentTxt.SetBounds(12, 126, 65, 15);
		CommentTxt.AutoSize = true;
		CommentTxt.Text = Res.Term.Comment;
		// 
		// Label3
		// 
		Label3 = new AcLabel { Name = "Label3" };
		Label3.SetBounds(8, 8, 142, 15);
		Label3.AutoSize = true;
		Label3.Text = Res.Term.GeneralSettings;
		// 
		// FilenameBox
		// 
		FilenameBox = new AcEdit { Name = "FilenameBox" };
		FilenameBox.SetBounds(12, 48, 401, 23);
		FilenameBox.TabIndex = 0;
		// 
		// GroupBox
		// 
		GroupBox = new AcComboBox { Name = "GroupBox" };
		GroupBox.SetBounds(12, 96, 401, 23);
		GroupBox.TabIndex = 1;
		// 
		// CommentBox
		// 
		CommentBox = new AcEdit { Name = "CommentBox" };
		CommentBox.SetBounds(12, 142, 401, 23);
		CommentBox.TabIndex = 2;
		// 
		// SendObjectsBox
		// 
		SendObjectsBox = new AcCheckBox { Name = "SendObjectsBox" };
		SendObjectsBox.SetBounds(12, 174, 201, 17);
		SendObjectsBox.Text = Res.Term.SendAttachments;
		SendObjectsBox.TabIndex = 3;
		// 
		// RequiresModuleBox
		// 
		RequiresModuleBox = new AcCheckBox { Name = "RequiresModuleBox" };
		RequiresModuleBox.SetBounds(12, 197, 173, 17);
		RequiresModuleBox.Text = Res.Term.BelongsToTheFollowingModule;
		RequiresModuleBox.TabIndex = 4;
		// 
		// ModuleBox
		// 
		ModuleBox = new AcComboBox { Name = "ModuleBox" };
		ModuleBox.SetBounds(12, 220, 401, 23);
		ModuleBox.TabIndex = 5;
		Panel1.Controls.Add(FilenameTxt);
		Panel1.Controls.Add(GroupTxt);
		Panel1.Controls.Add(CommentTxt);
		Panel1.Controls.Add(Label3);
		Panel1.Controls.Add(FilenameBox);
		Panel1.Controls.Add(GroupBox);
		Panel1.Controls.Add(CommentBox);
		Panel1.Controls.Add(SendObjectsBox);
		Panel1.Controls.Add(RequiresModuleBox);
		Panel1.Controls.Add(ModuleBox);
		// 
		// Panel2
		// 
		Panel2 = new DPanel { Name = "Panel2" };
		Panel2.SetBounds(0, -123, 419, 265);
		Panel2.Dock = DockStyle.Top;
		Panel2.Text = "Panel1";
		Panel2.ShowCaption = false;
		Panel2.TabIndex = 1;
		// 
		// SubjectTxt
		// 
		SubjectTxt = new AcLabel { Name = "SubjectTxt" };
		SubjectTxt.SetBounds(12, 32, 100, 15);
		SubjectTxt.AutoSize = true;
		SubjectTxt.Text = Res.Term.SubjectText;
		// 
		// PasswordSendTxt
		// 
		PasswordSendTxt = new AcLabel { Name = "PasswordSendTxt" };
		PasswordSendTxt.SetBounds(12, 80, 124, 15);
		PasswordSendTxt.AutoSize = true;
		PasswordSendTxt.Text = Res.Term.PasswordForSending;
		// 
		// PasswordOpenTxt
		// 
		PasswordOpenTxt = new AcLabel { Name = "PasswordOpenTxt" };
		PasswordOpenTxt.SetBounds(12, 127, 117, 15);
		PasswordOpenTxt.AutoSize = true;
		PasswordOpenTxt.Text = Res.Term.PasswordToOpen;
		// 
		// SecretLevelTxt
		// 
		SecretLevelTxt = new AcLabel { Name = "SecretLevelTxt" };
		SecretLevelTxt.SetBounds(235, 80, 86, 15);
		SecretLevelTxt.AutoSize = true;
		SecretLevelTxt.Text = Res.Term.TrustLevel;
		// 
		// SecretLevelInfoTxt
		// 
		SecretLevelInfoTxt = new AcLabel { Name = "SecretLevelInfoTxt" };
		SecretLevelInfoTxt.SetBounds(235, 143, 178, 112);
		SecretLevelInfoTxt.AutoSize = false;
		SecretLevelInfoTxt.AutoSize = false;
		SecretLevelInfoTxt.Text = Res.Term.NoRestrictions;
		// 
		// Label1
		// 
		Label1 = new AcLabel { Name = "Label1" };
		Label1.SetBounds(8, 6, 152, 15);
		Label1.AutoSize = true;
		Label1.Text = Res.Term.SendAndReceive;
		// 
		// SubjectBox
		// 
		SubjectBox = new AcEdit { Name = "SubjectBox" };
		SubjectBox.SetBounds(12, 48, 401, 23);
		SubjectBox.TabIndex = 0;
		// 
		// PasswordSendBox
		// 
		PasswordSendBox = new AcEdit { Name = "PasswordSendBox" };
		PasswordSendBox.SetBounds(12, 96, 209, 23);
		PasswordSendBox.TabIndex = 1;
		// 
		// PasswordOpenBox
		// 
		PasswordOpenBox = new AcEdit { Name = "PasswordOpenBox" };
		PasswordOpenBox.SetBounds(12, 143, 209, 23);
		PasswordOpenBox.TabIndex = 2;
		// 
		// SendInternalBox
		// 
		SendInternalBox = new AcCheckBox { Name = "SendInternalBox" };
		SendInternalBox.SetBounds(12, 184, 97, 17);
		SendInternalBox.Text = Res.Term.SendInternal;
		SendInternalBox.TabIndex = 3;
		// 
		// SendInternalAsBox
		// 
		SendInternalAsBox = new AcComboBox { Name = "SendInternalAsBox" };
		SendInternalAsBox.SetBounds(162, 179, 59, 23);
		SendInternalAsBox.Items.AddRange(
			new object[]
				{
					"To",
					"Cc",
					"BCc"
				});
		SendInternalAsBox.TabIndex = 4;
		// 
		// SendToCompaniesBox
		// 
		SendToCompaniesBox = new AcCheckBox { Name = "SendToCompaniesBox" };
		SendToCompaniesBox.SetBounds(12, 207, 153, 17);
		SendToCompaniesBox.Text = Res.Term.SendToCompanies;
		SendToCompaniesBox.TabIndex = 5;
		// 
		// SendToCompaniesAsBox
		// 
		SendToCompaniesAsBox = new AcComboBox { Name = "SendToCompaniesAsBox" };
		SendToCompaniesAsBox.SetBounds(162, 205, 59, 23);
		SendToCompaniesAsBox.Items.AddRange(
			new object[]
				{
					"To",
					"Cc",
					"BCc"
				});
		SendToCompaniesAsBox.TabIndex = 6;
		// 
		// SendToOthersBox
		// 
		SendToOthersBox = new AcCheckBox { Name = "SendToOthersBox" };
		SendToOthersBox.SetBounds(12, 230, 140, 17);
		SendToOthersBox.Text = Res.Term.SendToOthers;
		SendToOthersBox.TabIndex = 7;
		// 
		// SendToOthersAsBox
		// 
		SendToOthersAsBox = new AcComboBox { Name = "SendToOthersAsBox" };
		SendToOthersAsBox.SetBounds(162, 233, 59, 23);
		SendToOthersAsBox.Items.AddRange(
			new object[]
				{
					"To",
					"Cc",
					"BCc"
				});
		SendToOthersAsBox.TabIndex = 8;
		// 
		// SecretLevelBox
		// 
		SecretLevelBox = new AcComboBox { Name = "SecretLevelBox" };
		SecretLevelBox.SetBounds(235, 96, 178, 23);
		SecretLevelBox.Items.AddRange(
			new object[]
				{
					"0",
					"1",
					"2",
					"3"
				});
		SecretLevelBox.TabIndex = 9;
		Panel2.Controls.Add(SubjectTxt);
		Panel2.Controls.Add(PasswordSendTxt);
		Panel2.Controls.Add(PasswordOpenTxt);
		Panel2.Controls.Add(SecretLevelTxt);
		Panel2.Controls.Add(SecretLevelInfoTxt);
		Panel2.Controls.Add(Label1);
		Panel2.Controls.Add(SubjectBox);
		Panel2.Controls.Add(PasswordSendBox);
		Panel2.Controls.Add(PasswordOpenBox);
		Panel2.Controls.Add(SendInternalBox);
		Panel2.Controls.Add(SendInternalAsBox);
		Panel2.Controls.Add(SendToCompaniesBox);
		Panel2.Controls.Add(SendToCompaniesAsBox);
		Panel2.Controls.Add(SendToOthersBox);
		Panel2.Controls.Add(SendToOthersAsBox);
		Panel2.Controls.Add(SecretLevelBox);
		// 
		// Panel3
		// 
		Panel3 = new DPanel { Name = "Panel3" };
		Panel3.SetBounds(0, 142, 419, 350);
		Panel3.Dock = DockStyle.Top;
		Panel3.Text = "Panel3";
		Panel3.ShowCaption = false;
		Panel3.TabIndex = 2;
		// 
		// BodyTxt
		// 
		BodyTxt = new AcLabel { Name = "BodyTxt" };
		BodyTxt.SetBounds(12, 134, 69, 15);
		BodyTxt.AutoSize = true;
		BodyTxt.Text = Res.Term.CoverLetter;
		// 
		// Label2
		// 
		Label2 = new AcLabel { Name = "Label2" };
		Label2.SetBounds(12, 8, 77, 15);
		Label2.AutoSize = true;
		Label2.Text = Res.Term.RecipientList;
		// 
		// MailBox
		// 
		MailBox = new AcMemo { Name = "MailBox" };
		MailBox.SetBounds(12, 25, 401, 103);
		MailBox.TabIndex = 0;
		// 
		// BodyBox
		// 
		BodyBox = new AcMemo { Name = "BodyBox" };
		BodyBox.SetBounds(12, 151, 401, 191);
		BodyBox.TabIndex = 1;
		Panel3.Controls.Add(BodyTxt);
		Panel3.Controls.Add(Label2);
		Panel3.Controls.Add(MailBox);
		Panel3.Controls.Add(BodyBox);
		ScrollBox1.Controls.Add(Panel3);
		ScrollBox1.Controls.Add(Panel2);
		ScrollBox1.Controls.Add(Panel1);
		// 
		// Panel5
		// 
		Panel5 = new DPanel { Name = "Panel5" };
		Panel5.SetBounds(0, 0, 436, 49);
		Panel5.Dock = DockStyle.Top;
		Panel5.Text = "Panel4";
		Panel5.ShowCaption = false;
		Panel5.TabIndex = 2;
		// 
		// Label4
		// 
		Label4 = new AcLabel { Name = "Label4" };
		Label4.SetBounds(9, 9, 418, 31);
		Label4.AutoSize = false;
		Label4.Dock = DockStyle.Fill;
		Label4.Text = "";
		var Label4_Margin = new DPanel
		{
			Name = "Label4_Margin",
			Dock = DockStyle.Fill,
			Padding = new Padding(8, 8, 8, 8),
			Bordered = false
		};
		Label4_Margin.Width = 434;
		Label4_Margin.Height = 47;
		Label4.Dock = DockStyle.Fill;
		Label4_Margin.Controls.Add(Label4);
		Panel5.Controls.Add(Label4_Margin);
		// 
		// DX_ReportSetup
		// 
		Controls.Add(ScrollBox1);
		Controls.Add(Panel5);
		FooterPanel.SendToBack();
		ResumeLayout(false);
	}
}
