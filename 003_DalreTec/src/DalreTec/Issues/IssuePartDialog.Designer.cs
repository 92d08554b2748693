using System.Drawing;
using System.Windows.Forms;
using Zentevik.Controls;
using DalreTec.Base;

namespace DalreTec.Issues
{
	partial class IssuePartDialog
	{
		private void BuildControls()
		{
			BuildFooter();
			SuspendLayout();
            // 
            // IssuePartDialog
            // 
            ClientSize = new Size(486, 425);
			Text = Res.Term.InsertItem;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterScreen;
            // 
            // PartNoLabel
            // 
            PartNoLabel = new AcLabel
			{
				Name = "PartNoLabel"
			};
			PartNoLabel.SetBounds(12, 8, 63, 18);
			PartNoLabel.AutoSize = true;
			PartNoLabel.Text = Res.Term.ItemNo;
            // 
            // ErrorNoLabel
            // 
            ErrorNoLabel = new AcLabel
			{
				Name = "ErrorNoLabel"
			};
			ErrorNoLabel.SetBounds(13, 144, 62, 18);
			ErrorNoLabel.AutoSize = true;
			ErrorNoLabel.Text = Res.Term.ErrorNo;
            // 
            // QuantityLabel
            // 
            QuantityLabel = new AcLabel
			{
				Name = "QuantityLabel"
			};
			QuantityLabel.SetBounds(13, 245, 24, 18);
			QuantityLabel.AutoSize = true;
			QuantityLabel.Text = Res.Term.RTV;
            // 
            // CommentBoxLabel
            // 
            CommentBoxLabel = new AcLabel
			{
				Name = "CommentBoxLabel"
			};
			CommentBoxLabel.SetBounds(13, 311, 73, 18);
			CommentBoxLabel.AutoSize = true;
			CommentBoxLabel.Text = Res.Term.Comment;
            // 
            // Label1
            // 
            Label1 = new AcLabel
			{
				Name = "Label1"
			};
			Label1.SetBounds(12, 275, 28, 18);
			Label1.AutoSize = true;
			Label1.Text = Res.Term.NOK;
            // 
            // Label2
            // 
            Label2 = new AcLabel
			{
				Name = "Label2"
			};
			Label2.SetBounds(12, 72, 79, 18);
			Label2.AutoSize = true;
			Label2.Text = Res.Term.Name;
            // 
            // ErrorName
            // 
            bxErrorName = new AcEdit
			{
				Name = "bxErrorName"
			};
			bxErrorName.SetBounds(13, 200, 424, 26);
			bxErrorName.ReadOnly = true;
			bxErrorName.TabIndex = 10;
            // 
            // PartNo
            // 
            bxPartNo = new AcComboBox
			{
				Name = "bxPartNo"
			};
			bxPartNo.SetBounds(12, 32, 208, 26);
			bxPartNo.TabIndex = 0;
            // 
            // ErrorNo
            // 
            bxErrorNo = new AcComboBox
			{
				Name = "bxErrorNo"
			};
			bxErrorNo.SetBounds(13, 168, 208, 26);
			bxErrorNo.TabIndex = 1;
            // 
            // RTV
            // 
            bxRTV = new AcEdit
			{
				Name = "bxRTV"
			};
			bxRTV.SetBounds(154, 242, 137, 26);
			bxRTV.Text = "1";
			bxRTV.TabIndex = 2;
            // 
            // Comment
            // 
            bxComment = new AcEdit
			{
				Name = "bxComment"
			};
			bxComment.SetBounds(12, 336, 456, 26);
			bxComment.TabIndex = 4;
            // 
            // NOK
            // 
            bxNOK = new AcEdit
			{
				Name = "bxNOK"
			};
			bxNOK.SetBounds(154, 272, 137, 26);
			bxNOK.Text = "1";
			bxNOK.TabIndex = 3;
            // 
            // SelectErrorButton
            // 
            SelectErrorButton = new AcButton
			{
				Name = "SelectErrorButton"
			};
			SelectErrorButton.SetBounds(443, 200, 26, 30);
			SelectErrorButton.Text = "...";
			SelectErrorButton.TabIndex = 7;
            // 
            // PartName
            // 
            bxPartName = new AcEdit
			{
				Name = "bxPartName"
			};
			bxPartName.SetBounds(12, 96, 456, 26);
			bxPartName.ReadOnly = true;
			bxPartName.TabIndex = 9;
			Controls.Add(PartNoLabel);
			Controls.Add(ErrorNoLabel);
			Controls.Add(QuantityLabel);
			Controls.Add(CommentBoxLabel);
			Controls.Add(Label1);
			Controls.Add(Label2);
			Controls.Add(bxErrorName);
			Controls.Add(bxPartNo);
			Controls.Add(bxErrorNo);
			Controls.Add(bxRTV);
			Controls.Add(bxComment);
			Controls.Add(bxNOK);
			Controls.Add(SelectErrorButton);
			Controls.Add(bxPartName);
			FooterPanel.SendToBack();
			ResumeLayout(false);
		}

        internal AcLabel PartNoLabel;
		internal AcLabel ErrorNoLabel;
		internal AcLabel QuantityLabel;
		internal AcLabel CommentBoxLabel;
        internal AcLabel Label1;
        internal AcLabel Label2;
        internal AcEdit bxErrorName;
        internal AcComboBox bxPartNo;
        internal AcComboBox bxErrorNo;
        internal AcEdit bxRTV;
        internal AcEdit bxComment;
        internal AcEdit bxNOK;
        internal AcButton SelectErrorButton;
        internal AcEdit bxPartName;
	}
}
