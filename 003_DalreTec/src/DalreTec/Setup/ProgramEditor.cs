/*
 * Modal dialog that collects a program number, a name and a corporation. Assigning a connector
 * fills the corporation list from the database; Execute prepares the fields and shows the dialog,
 * and callers read No, Caption and CorpId afterwards. Save stays enabled only while both number
 * and name are non-empty.
 */
using System;
using System.Data;
using System.Windows.Forms;
using System.Drawing;
using Zentevik.Connector;
using Zentevik.Controls;
using DalreTec.Base;
using static DalreTec.Base.Res;

namespace DalreTec.Setup;

public class ProgramEditor : BaseDialog
{

	internal ImageList ButtonImages;
	internal AcLabel NameLabel;
	internal AcLabel CorporationLabel;
	internal AcLabel NumberLabel;
	internal AcEdit NameBox;
	internal AcComboBox CorporationBox;
	internal AcEdit NumberBox;
	public ProgramEditor() : base()
	{
		BuildControls();

		ModalButtons.Wire(this, YesButton, NoButton, CancelButton);

		CorporationBox.ItemKind = ItemKind.ikNameValue;

		NumberBox.Leave += (_, _) => Validate();
		NumberBox.TextChanged += (_, _) => Validate();
		NameBox.TextChanged += (_, _) => Validate();
	}

	public string No => NumberBox.Text;
	public string Caption => NameBox.Text;
	public uint CorpId
	{
		// No selection, or text that is not an unsigned number, yields 0.
		get => CorporationBox.ItemIndex < 0 ? 0 : (uint.TryParse(CorporationBox.ComboText, out uint id) ? id : 0);
		set => CorporationBox.ComboText = value.ToString();
	}

	protected override void SetConnector(Connector? connector)
	{
		base.SetConnector(connector);
		LoadCorporations();
	}

	private void LoadCorporations()
	{
		CorporationBox.Items.Clear();
		// Entries use the "name=id" form; "None=0" comes first and stays even without a connector,
		// so corporation 0 can always be chosen.
		CorporationBox.Items.Add("None=0");

		if (Connector == null)
			return;

		foreach (DataRow rec in Connector.OpenQuery("SELECT id, name FROM corporations ORDER BY id;").Rows)
		{
			CorporationBox.Items.Add(Convert.ToString(rec["name"]) + "=" + Convert.ToString(rec["id"]));
		}
	}

	public bool Execute(uint id, DalretecProgramDataType type)
	{
		// Id 0 means a new entry: only then can the number be typed, and the corporation is set to
		// 0. For an existing id the number is locked and the corporation keeps its current value.
		NumberBox.Enabled = id == 0;
		if (id == 0)
			CorpId = 0;

		return ModalButtons.Accepted(ShowDialog());
	}

	private void Validate()
	{
		// Wired to text changes in both boxes and to leaving NumberBox; for example, a number with
		// an empty name keeps Save disabled.
		YesButton.Enabled = No != "" && Caption != "";
	}

	private void BuildControls()
	{
		BuildFooter();
		SuspendLayout();

		ClientSize = new Size(332, 247);
		Text = Term.ProgramEditor;
		FormBorderStyle = FormBorderStyle.FixedDialog;
		StartPosition = FormStartPosition.CenterParent;
		ButtonImages = ImageLists.Load("dalretec.setup.programeditor.ButtonImages");
		// 
		// YesButton
		// 
		YesButton.Natural = true;
		YesButton.Text = Command.Save;
		YesButton.ImageIndex = 0;
		YesButton.Images = ButtonImages;
		// 
		// CancelButton
		// 
		CancelButton.Natural = true;
		CancelButton.Text = Command.Close;
		// 
		// NoButton
		// 
		NoButton.Visible = false;
		// 
		// NameLabel
		// 
		NameLabel = new AcLabel { Name = "NameLabel" };
		NameLabel.SetBounds(16, 75, 71, 15);
		NameLabel.AutoSize = true;
		NameLabel.Text = Term.Name;
		// 
		// CorporationLabel
		// 
		CorporationLabel = new AcLabel { Name = "CorporationLabel" };
		CorporationLabel.SetBounds(16, 134, 65, 15);
		CorporationLabel.AutoSize = true;
		CorporationLabel.Text = "Corporation";
		// 
		// NumberLabel
		// 
		NumberLabel = new AcLabel { Name = "NumberLabel" };
		NumberLabel.SetBounds(16, 16, 49, 15);
		NumberLabel.AutoSize = true;
		NumberLabel.Text = Term.Number;
		// 
		// NameBox
		// 
		NameBox = new AcEdit { Name = "NameBox" };
		NameBox.SetBounds(16, 96, 297, 23);
		// Tab order starts at NameBox and ends at NumberBox, even though the number field sits at
		// the top.
		NameBox.TabIndex = 0;
		// 
		// CorporationBox
		// 
		CorporationBox = new AcComboBox { Name = "CorporationBox" };
		CorporationBox.SetBounds(16, 155, 297, 23);
		CorporationBox.TabIndex = 1;
		// 
		// NumberBox
		// 
		NumberBox = new AcEdit { Name = "NumberBox" };
		NumberBox.SetBounds(16, 37, 169, 23);
		NumberBox.TabIndex = 2;

		Controls.Add(NameLabel);
		Controls.Add(CorporationLabel);
		Controls.Add(NumberLabel);
		Controls.Add(NameBox);
		Controls.Add(CorporationBox);
		Controls.Add(NumberBox);
		FooterPanel.SendToBack();
		ResumeLayout(false);
	}
}
