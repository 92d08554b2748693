/*
 * Builds a modal dialog that asks for a report name, a module and an optional JSON template path,
 * then reports those choices through read-only properties. The constructor builds the controls,
 * fills the module combo box and a parallel list of module ids at the same indexes, and wires
 * every input to Validate. Callers use Execute, which clears the fields and shows the dialog, then
 * read ReportName, ReportModuleId and ReportPath.
 */
using System.IO;
using System.Collections.Generic;
using System.Windows.Forms;
using Zentevik.Controls;
using DalreTec.Base;

namespace DalreTec.Reports;

public class CreateReportDialog : BaseDialog
{
	/// <summary>
	/// Holds module ids at the same index as their names in ModuleBox, so ReportModuleId can look
	/// up the selection by index.
	/// </summary>
	private readonly List<ModuleId> _modules;
	private readonly OpenFileDialog _openDialog;
#pragma warning disable IDE1006 // Legacy Designer-Feldnamen (nach oeffentlich verwendet)
    internal ImageList ImageLst;
	internal AcLabel Label2;
	internal AcLabel Label3;
	internal AcLabel Label4;
	internal AcEdit PathBox;
	internal AcButton Button1;
	internal AcEdit ReportNameBox;
	internal AcComboBox ModuleBox;
#pragma warning restore IDE1006

	public CreateReportDialog()
    {
        _modules = new List<ModuleId>();
		_openDialog = new()
        {
            Filter = "Zentevik.Report (*.json)|*.json|Alle Dateien (*.*)|*.*",
		};
        BuildControls();
		var modlist = new List<KeyValuePair<string, ModuleId>>();
		ModuleDataList.GetModuleList(modlist);
        foreach (var pair in modlist)
        {
			ModuleBox.Items.Add(pair.Key);
			_modules.Add(pair.Value);

		}
		// PathBox is read-only, so this browse button is the only way the user sets the template
		// path.
		Button1.Click += (_, _) =>
		{
			if (_openDialog.ShowDialog(this) == DialogResult.OK)
				PathBox.Text = _openDialog.FileName;
			Validate();
        };
		ModuleBox.SelectedIndexChanged += (_, _) =>
			Validate();
		ReportNameBox.TextChanged += (_, _) =>
			Validate();
		// Confirming closes with DialogResult.Yes, not OK, so callers of Execute must compare
		// against Yes.
		OKButton.Click += (_, _) => DialogResult = DialogResult.Yes;
		CancelButton.Click += (_, _) => DialogResult = DialogResult.Cancel;
	}

	public string ReportName => ReportNameBox.Text;
	/// <summary>
	/// Gives 0 when no module is selected; otherwise the id added at the same index as the selected
	/// name.
	/// </summary>
	public ModuleId ReportModuleId => ModuleBox.ItemIndex < 0 ? 0 : _modules[ModuleBox.ItemIndex];
	public string ReportPath => PathBox.Text;

	private void Validate()
    {
		// The template path is optional, so only a non-empty name and a chosen module enable the
		// create button.
		OKButton.Enabled = ReportNameBox.Text != "" && ModuleBox.ItemIndex >= 0;
	}

	/// <summary>
	/// Clears all inputs and disables the create button before each showing, so one instance can be
	/// reused without keeping old values.
	/// </summary>
	public DialogResult Execute()
    {
		ReportNameBox.Text = "";
		PathBox.Text = "";
		ModuleBox.ItemIndex = -1;
		Validate();
		return ShowDialog();
	}

	internal AcButton OKButton => YesButton;

	private void BuildControls()
	{
		BuildFooter();
		SetButtons(Res.Term.Create, Res.Command.Cancel, "");
        SuspendLayout();
        ClientSize = new System.Drawing.Size(580, 182);
		FormBorderStyle = FormBorderStyle.FixedDialog;
		Text = Res.Term.CreateReport;
		StartPosition = FormStartPosition.CenterParent;
		ImageLst = ImageLists.Load("dalretec.reports.createdialog.ImageLst");
		Label2 = new AcLabel
		{
			Name = "Label2",
		};
		Label2.SetBounds(8, 72, 106, 16);
		Label2.AutoSize = true;
		Label2.Text = Res.Term.TemplateOptionalJson;
		Label3 = new AcLabel
		{
			Name = "Label3",
		};
		Label3.SetBounds(8, 8, 34, 16);
		Label3.AutoSize = true;
		Label3.Text = Res.Term.Name2;
		Label4 = new AcLabel
		{
			Name = "Label4",
		};
		Label4.SetBounds(328, 8, 35, 16);
		Label4.AutoSize = true;
		Label4.Text = Res.Term.Module;
		YesButton.Enabled = false;
		PathBox = new AcEdit
		{
			Name = "PathBox",
		};
		PathBox.SetBounds(8, 94, 528, 23);
		PathBox.ReadOnly = true;
		PathBox.TabIndex = 1;
		Button1 = new AcButton
		{
			Name = "Button1",
		};
		Button1.SetBounds(542, 94, 30, 26);
		Button1.Text = "...";
		Button1.ImageIndex = 0;
		Button1.TabIndex = 2;
		ReportNameBox = new AcEdit
		{
			Name = "ReportNameBox",
		};
		ReportNameBox.SetBounds(8, 30, 305, 23);
		ReportNameBox.TabIndex = 3;
		ModuleBox = new AcComboBox
		{
			Name = "ModuleBox",
		};
		ModuleBox.SetBounds(328, 30, 244, 23);
		ModuleBox.TabIndex = 4;
		Controls.Add(Label2);
		Controls.Add(Label3);
		Controls.Add(Label4);
		Controls.Add(PathBox);
		Controls.Add(Button1);
		Controls.Add(ReportNameBox);
		Controls.Add(ModuleBox);
		FooterPanel.SendToBack();
		ResumeLayout(false);
	}
}
