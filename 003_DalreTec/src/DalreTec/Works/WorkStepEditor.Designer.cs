namespace DalreTec.Works;

public partial class WorkStepEditor
{
	internal Zentevik.Controls.DPanel Panel1;
	internal Zentevik.Controls.AcButton btOk;

	internal Zentevik.Controls.AcPageControl PageControl1;
	internal Zentevik.Controls.AcTabPage DialogStepPage;

	internal Zentevik.Controls.AcLabel Label5;
	internal Zentevik.Controls.AcLabel Label1;
	internal Zentevik.Controls.AcLabel Label6;
	internal Zentevik.Controls.AcLabel Label7;
	internal System.Windows.Forms.ImageList RichToolImages;
	internal DalreTec.Module.RichFrame RichFrame_;
	internal Zentevik.Controls.AcDBEdit CoreDBEdit4;
	internal Zentevik.Controls.AcDBEdit CoreDBEdit1;
	internal Zentevik.Controls.AcDBEdit CoreDBEdit2;
	internal Zentevik.Controls.AcDBEdit CoreDBEdit3;

	internal Zentevik.Controls.AcTabPage DialogControlPage;
	internal Zentevik.Controls.AcDBGrid CriteriaGrid;
	internal Zentevik.Controls.DPanel Panel3;
	internal Zentevik.Controls.AcButton AddCriteriaButton;
	internal Zentevik.Controls.AcButton DeleteCriteriaButton;

	internal Zentevik.Controls.AcDBCheckBox CoreDBCheckBox1;

	private void BuildControls()
	{
		AutoScaleDimensions = new System.Drawing.SizeF(96.0f, 96.0f);
		AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
		SuspendLayout();
		ClientSize = new System.Drawing.Size(952, 472);
		FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
		Text = Base.Res.Term.WorkStep;
		MinimumSize = new System.Drawing.Size(MinimumSize.Width, 356);
		MinimumSize = new System.Drawing.Size(695, MinimumSize.Height);
		KeyPreview = true;
		StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
		// 
		// Panel1
		// 
		Panel1 = new Zentevik.Controls.DPanel() { Name = "Panel1" };
		Panel1.SetBounds(0, 428, 952, 44);
		Panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
		Panel1.Bordered = false;
		Panel1.Text = "Panel1";
		Panel1.ShowCaption = false;
		Panel1.TabIndex = 0;
		// 
		// btOk
		// 
		btOk = new Zentevik.Controls.AcButton() { Name = "btOk" };
		btOk.SetBounds(748, 3, 201, 38);
		btOk.Dock = System.Windows.Forms.DockStyle.Fill;
		btOk.Text = Base.Res.Command.Close;
		btOk.TabStop = false;
		btOk.TabIndex = 0;

		// 
		// CancelButton
		// 
		CancelButton = new Zentevik.Controls.AcButton() { Name = "CancelButton" };
		CancelButton.SetBounds(582, 3, 160, 38);
		CancelButton.Dock = System.Windows.Forms.DockStyle.Fill;
		CancelButton.Text = Base.Res.Command.Aborted;
		CancelButton.TabStop = false;
		CancelButton.Visible = false;
		CancelButton.TabIndex = 1;

		{
			var withBlock = new Zentevik.Controls.DPanel() { Name = "CancelButton_Margin", Dock = System.Windows.Forms.DockStyle.Right, Padding = new System.Windows.Forms.Padding(3, 3, 3, 3), Bordered = false };
			withBlock.Width = 166;
			withBlock.Height = 44;
			CancelButton.Dock = System.Windows.Forms.DockStyle.Fill;
			withBlock.Controls.Add(CancelButton);
			Panel1.Controls.Add(withBlock);
		}

		{
			var withBlock = new Zentevik.Controls.DPanel() { Name = "btOk_Margin", Dock = System.Windows.Forms.DockStyle.Right, Padding = new System.Windows.Forms.Padding(3, 3, 3, 3), Bordered = false };
			withBlock.Width = 207;
			withBlock.Height = 44;
			btOk.Dock = System.Windows.Forms.DockStyle.Fill;
			withBlock.Controls.Add(btOk);
			Panel1.Controls.Add(withBlock);
		}
		// 
		// PageControl1
		// 
		PageControl1 = new Zentevik.Controls.AcPageControl() { Name = "PageControl1" };
		PageControl1.SetBounds(0, 0, 952, 428);
		PageControl1.Dock = System.Windows.Forms.DockStyle.Fill;
		PageControl1.TabIndex = 1;

		DialogStepPage = new Zentevik.Controls.AcTabPage() { Name = "DialogStepPage" };
		DialogStepPage.Text = Base.Res.Term.Description2;

		Label5 = new Zentevik.Controls.AcLabel() { Name = "Label5" };
		Label5.SetBounds(643, 7, 99, 16);
		Label5.AutoSize = true;
		Label5.Text = Base.Res.Term.ImageDescription;

		Label1 = new Zentevik.Controls.AcLabel() { Name = "Label1" };
		Label1.SetBounds(643, 137, 54, 16);
		Label1.AutoSize = true;
		Label1.Text = Base.Res.Term.Frequency;

		Label6 = new Zentevik.Controls.AcLabel() { Name = "Label6" };
		Label6.SetBounds(643, 200, 50, 16);
		Label6.AutoSize = true;
		Label6.Text = Base.Res.Term.Method;

		Label7 = new Zentevik.Controls.AcLabel() { Name = "Label7" };
		Label7.SetBounds(643, 257, 73, 16);
		Label7.AutoSize = true;
		Label7.Text = Base.Res.Term.InspectionCharacteristic;

		RichFrame_ = new DalreTec.Module.RichFrame() { Name = "RichFrame" };
		RichFrame_.SetBounds(8, 7, 609, 364);
		RichFrame_.TabIndex = 0;
		RichToolImages = Base.ImageLists.Load("dalretec.processes.stepdialog.RichToolImages");

		CoreDBEdit4 = new Zentevik.Controls.AcDBEdit() { Name = "CoreDBEdit4" };
		CoreDBEdit4.SetBounds(643, 29, 302, 23);
		CoreDBEdit4.DataField = "photo_comment";
		CoreDBEdit4.AccessibleDescription = "StepSource";
		CoreDBEdit4.TabIndex = 1;

		CoreDBEdit1 = new Zentevik.Controls.AcDBEdit() { Name = "CoreDBEdit1" };
		CoreDBEdit1.SetBounds(643, 159, 294, 23);
		CoreDBEdit1.DataField = "frequency";
		CoreDBEdit1.AccessibleDescription = "StepSource";
		CoreDBEdit1.TabIndex = 2;

		CoreDBEdit2 = new Zentevik.Controls.AcDBEdit() { Name = "CoreDBEdit2" };
		CoreDBEdit2.SetBounds(643, 222, 294, 23);
		CoreDBEdit2.DataField = "method";
		CoreDBEdit2.AccessibleDescription = "StepSource";
		CoreDBEdit2.TabIndex = 3;

		CoreDBEdit3 = new Zentevik.Controls.AcDBEdit() { Name = "CoreDBEdit3" };
		CoreDBEdit3.SetBounds(643, 279, 294, 23);
		CoreDBEdit3.DataField = "checks";
		CoreDBEdit3.AccessibleDescription = "StepSource";
		CoreDBEdit3.TabIndex = 4;

		{
			var withBlock = DialogStepPage;
			withBlock.Controls.Add(Label5);
			withBlock.Controls.Add(Label1);
			withBlock.Controls.Add(Label6);
			withBlock.Controls.Add(Label7);
			withBlock.Controls.Add(RichFrame_);
			withBlock.Controls.Add(CoreDBEdit4);
			withBlock.Controls.Add(CoreDBEdit1);
			withBlock.Controls.Add(CoreDBEdit2);
			withBlock.Controls.Add(CoreDBEdit3);
		}

		DialogControlPage = new Zentevik.Controls.AcTabPage() { Name = "DialogControlPage" };
		DialogControlPage.Text = Base.Res.Term.Characteristics;

		CriteriaGrid = new Zentevik.Controls.AcDBGrid() { Name = "CriteriaGrid" };
		CriteriaGrid.SetBounds(3, 30, 938, 361);
		CriteriaGrid.Dock = System.Windows.Forms.DockStyle.Fill;
		CriteriaGrid.TabIndex = 0;

		Panel3 = new Zentevik.Controls.DPanel() { Name = "Panel3" };
		Panel3.SetBounds(0, 0, 944, 27);
		Panel3.Dock = System.Windows.Forms.DockStyle.Top;
		Panel3.Text = "Panel3";
		Panel3.ShowCaption = false;
		Panel3.TabIndex = 1;

		AddCriteriaButton = new Zentevik.Controls.AcButton() { Name = "AddCriteriaButton" };
		AddCriteriaButton.SetBounds(4, 4, 40, 19);
		AddCriteriaButton.Dock = System.Windows.Forms.DockStyle.Fill;
		AddCriteriaButton.Text = "+";
		AddCriteriaButton.TabIndex = 0;

		DeleteCriteriaButton = new Zentevik.Controls.AcButton() { Name = "DeleteCriteriaButton" };
		DeleteCriteriaButton.SetBounds(46, 4, 40, 19);
		DeleteCriteriaButton.Dock = System.Windows.Forms.DockStyle.Fill;
		DeleteCriteriaButton.Text = "-";
		DeleteCriteriaButton.TabIndex = 1;

		{
			var withBlock = new Zentevik.Controls.DPanel() { Name = "DeleteCriteriaButton_Margin", Dock = System.Windows.Forms.DockStyle.Left, Padding = new System.Windows.Forms.Padding(1, 3, 3, 3), Bordered = false };
			withBlock.Width = 44;
			withBlock.Height = 25;
			DeleteCriteriaButton.Dock = System.Windows.Forms.DockStyle.Fill;
			withBlock.Controls.Add(DeleteCriteriaButton);
			Panel3.Controls.Add(withBlock);
		}

		{
			var withBlock = new Zentevik.Controls.DPanel() { Name = "AddCriteriaButton_Margin", Dock = System.Windows.Forms.DockStyle.Left, Padding = new System.Windows.Forms.Padding(3, 3, 1, 3), Bordered = false };
			withBlock.Width = 44;
			withBlock.Height = 25;
			AddCriteriaButton.Dock = System.Windows.Forms.DockStyle.Fill;
			withBlock.Controls.Add(AddCriteriaButton);
			Panel3.Controls.Add(withBlock);
		}

		{
			var withBlock = new Zentevik.Controls.DPanel() { Name = "CriteriaGrid_Margin", Dock = System.Windows.Forms.DockStyle.Fill, Padding = new System.Windows.Forms.Padding(3, 3, 3, 3), Bordered = false };
			withBlock.Width = 944;
			withBlock.Height = 367;
			CriteriaGrid.Dock = System.Windows.Forms.DockStyle.Fill;
			withBlock.Controls.Add(CriteriaGrid);
			DialogControlPage.Controls.Add(withBlock);
		}
		DialogControlPage.Controls.Add(Panel3);


		PageControl1.TabPages.Add(DialogStepPage);
		PageControl1.TabPages.Add(DialogControlPage);

		// 
		// CoreDBCheckBox1
		// 
		CoreDBCheckBox1 = new Zentevik.Controls.AcDBCheckBox() { Name = "CoreDBCheckBox1" };
		CoreDBCheckBox1.SetBounds(833, 35, 115, 18);
		CoreDBCheckBox1.Text = Base.Res.Term.ShowImage;
		CoreDBCheckBox1.DataField = "show_photo";
		CoreDBCheckBox1.AccessibleDescription = "StepSource";
		Controls.Add(CoreDBCheckBox1);
		Controls.Add(PageControl1);
		Controls.Add(Panel1);
		this.ResumeLayout(false);
	}
}
