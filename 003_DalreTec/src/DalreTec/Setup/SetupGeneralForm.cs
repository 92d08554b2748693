/*
 * Edits the general settings held in SettingsFile: theme, interface language, label printer and
 * the PLM and PE address fields. Whenever the form becomes visible, Load rebuilds the choice lists
 * and copies the stored values into the controls; the Save button writes them back through Apply.
 * Export writes the current field values to a JSON file, and Import reads one into SettingsFile,
 * saves it and reloads the form. A changed language code, whether from Save or from Import, shows
 * a restart message.
 */
using System;
using System.Windows.Forms;
using System.Drawing.Printing;
using System.Drawing;

namespace DalreTec.Setup;

using Zentevik.Connector;
using Zentevik.Controls;

using DalreTec.Base;
using static DalreTec.Base.Res;

public class SetupGeneralForm : SetupForm
{

	public const string Title = "Allgemein";

	internal AcLabel ThemeLabel;
	internal AcLabel LanguageLabel;
	internal AcLabel Label1;
	internal AcLabel PLMAddressLabel;
	internal AcLabel Label2;
	internal AcLabel Label3;
	internal AcComboBox ThemeBox;
	internal AcComboBox LanguageBox;
	internal DPanel Panel1;
	internal AcButton ApplyButton;
	internal AcButton ExportButton;
	internal AcButton ImportButton;
	internal AcComboBox LabelPrinterBox;
	internal AcEdit PLMAddressBox;
	internal AcEdit PEAddressBox;
	private readonly OpenFileDialog _importConfigDialog = new OpenFileDialog();
	private readonly SaveFileDialog _exportConfigDialog = new SaveFileDialog();
	public SetupGeneralForm() : base()
	{
		BuildControls();

		// Reloading on every show replaces unsaved edits with the stored values; a mouse press on
		// the printer box refreshes its list.
		VisibleChanged += (_, _) => { if (Visible) Load(); };
		ApplyButton.Click += (_, _) => Apply();
		ExportButton.Click += ExportButtonClick;
		ImportButton.Click += ImportButtonClick;
		LabelPrinterBox.MouseDown += LabelPrinterBoxDropDown;
	}

	public override string GetTitle()
	{
		return Term.General;
	}

	/// <summary>
	/// Einstellungen speichern.
	/// </summary>
	private void Apply()
	{
		if (SettingsFile == null )
			return;

		SettingsFile.LabelPrinter = LabelPrinterBox.Text;

		SettingsFile.StyleName = ThemeBox.Text;

		SettingsFile.PLMAddress = PLMAddressBox.Text;
		SettingsFile.PEAddress = PEAddressBox.Text;

		// Sprache einstellen und beim nächsten Programmstart verwenden
		string langCode = LanguageBox.ItemIndex < 0 || LanguageBox.ComboText == "system" ? "" : LanguageBox.ComboText;
		// Compared before the assignment below, which would otherwise overwrite the old code and
		// hide the change.
		bool langChanged = langCode != SettingsFile.LanguageCode;
		SettingsFile.LanguageCode = langCode;

		// Only the general section is saved here, whereas Import also passes smDatabase and
		// smUpdate.
		SettingsFile.Save(SettingsSaveMode.smGeneral);

		if (langChanged)
			Dialogs.ShowDialog(Message.Restart, MessageBoxButtons.OK);

	}

	private void Load()
	{
		if (SettingsFile == null)
			return;

		// The list reflects the printers installed now; a saved printer that is no longer
		// installed gets index -1.
		FillPrinters();

		LabelPrinterBox.ItemIndex = LabelPrinterBox.Items.IndexOf(SettingsFile.LabelPrinter);

		PEAddressBox.Text = SettingsFile.PEAddress;
		PLMAddressBox.Text = SettingsFile.PLMAddress;

		// Cleared first because Load runs on every show and would otherwise pile up duplicate
		// entries.
		ThemeBox.Items.Clear();

		// Leerwert bedeutet Default-Theme
		ThemeBox.Items.Add("");
		foreach (var style in AcStyleManager.StyleNames)
			ThemeBox.Items.Add(style);

		ThemeBox.ItemIndex = ThemeBox.Items.IndexOf(SettingsFile.StyleName);

		LanguageBox.ItemKind = ItemKind.ikNameValue;
		LanguageBox.Items.Clear();

		// Name = "Value"
		LanguageBox.Items.Add(Term.SystemLanguage + "=system");
		// Entries take the "description=code" form so ComboText and IndexofValue work with the
		// code itself.
		foreach ((string code, string description) in Languages)
		{
			string item = description + "=" + code;
			LanguageBox.Items.Add(item);
		}
		LanguageBox.ItemImage = i => Flags.Get(LanguageBox.Items.ValueFromIndex(i));

		// An empty stored code selects the system entry at index 0, and an unknown code falls back
		// to the same entry.
		int langIdx = SettingsFile.LanguageCode == ""
			? 0
			: LanguageBox.Items.IndexofValue(SettingsFile.LanguageCode);

		LanguageBox.ItemIndex = langIdx < 0 ? 0 : langIdx;

	}

	private void FillPrinters()
	{
		LabelPrinterBox.Items.Clear();
		foreach (string prn in PrinterSettings.InstalledPrinters)
			LabelPrinterBox.Items.Add(prn);
	}

	private void LabelPrinterBoxDropDown(object? sender, EventArgs e)
	{
		// Include current Text in list, even if not an installed printer
		string current = LabelPrinterBox.Text;
		FillPrinters();
		if (current != "" && LabelPrinterBox.Items.IndexOf(current) < 0)
			LabelPrinterBox.Items.Add(current);
		LabelPrinterBox.ItemIndex = LabelPrinterBox.Items.IndexOf(current);
	}

	private void ExportButtonClick(object? sender, EventArgs e)
	{
		if (SettingsFile == null)
			return;

		_exportConfigDialog.Filter = "DalreTec-Konfiguration (*.json)|*.json";
		_exportConfigDialog.DefaultExt = "json";
		// A cancelled dialog or an empty file name exports nothing.
		if (_exportConfigDialog.ShowDialog(this) != DialogResult.OK || _exportConfigDialog.FileName == "")
			return;

		// Copies the visible values into SettingsFile without saving, so the export includes
		// unsaved edits; the language box is not copied, so the stored language code is exported.
		SettingsFile.LabelPrinter = LabelPrinterBox.Text;
		SettingsFile.StyleName = ThemeBox.Text;
		SettingsFile.PLMAddress = PLMAddressBox.Text;
		SettingsFile.PEAddress = PEAddressBox.Text;

		SettingsJson.Export(SettingsFile, _exportConfigDialog.FileName);
	}

	private void ImportButtonClick(object? sender, EventArgs e)
	{
		if (SettingsFile == null)
			return;

		_importConfigDialog.Filter = "DalreTec-Konfiguration (*.json)|*.json|Alle Dateien (*.*)|*.*";
		if (_importConfigDialog.ShowDialog(this) != DialogResult.OK || _importConfigDialog.FileName == "")
			return;

		// Kept because Import overwrites LanguageCode, and the restart message below compares
		// against the old value.
		string langCode = SettingsFile.LanguageCode;
		if (!SettingsJson.Import(SettingsFile, _importConfigDialog.FileName))
		{
			// On a failed import only this message appears; nothing is saved or reloaded.
			MessageBox.Show(Res.Message.ThisIsNotAValid, "DalreTec");
			return;
		}

		// Saves all three sections, then Load shows the imported values in the controls.
		SettingsFile.Save(SettingsSaveMode.smGeneral | SettingsSaveMode.smDatabase | SettingsSaveMode.smUpdate);

		Load();

		if (langCode != SettingsFile.LanguageCode)
		{
			Dialogs.ShowDialog(Res.Message.Restart, MessageBoxButtons.OK);
		}
	}

	void BuildControls()
	{
		ThemeLabel = new AcLabel { Name = "ThemeLabel" };
		LanguageLabel = new AcLabel { Name = "LanguageLabel" };
		Label1 = new AcLabel { Name = "Label1" };
		PLMAddressLabel = new AcLabel { Name = "PLMAddressLabel" };
		Label2 = new AcLabel { Name = "Label2" };
		Label3 = new AcLabel { Name = "Label3" };
		ThemeBox = new AcComboBox { Name = "ThemeBox" };
		LanguageBox = new AcComboBox { Name = "LanguageBox" };
		Panel1 = new DPanel { Name = "Panel1" };
		ApplyButton = new AcButton { Name = "ApplyButton" };
		ExportButton = new AcButton { Name = "ExportButton" };
		ImportButton = new AcButton { Name = "ImportButton" };
		LabelPrinterBox = new AcComboBox { Name = "LabelPrinterBox" };
		PLMAddressBox = new AcEdit { Name = "PLMAddressBox" };
		PEAddressBox = new AcEdit { Name = "PEAddressBox" };
		AutoScaleDimensions = new SizeF(96f, 96f);
		AutoScaleMode = AutoScaleMode.Dpi;
		SuspendLayout();
		ClientSize = new Size(506, 359);
		Text = Term.General;
		// 
		// ThemeLabel
		// 
		ThemeLabel.SetBounds(16, 16, 39, 15);
		ThemeLabel.AutoSize = true;
		ThemeLabel.Text = Term.Theme;
		ThemeLabel.TextAlign = ContentAlignment.MiddleLeft;
		// 
		// LanguageLabel
		// 
		LanguageLabel.SetBounds(16, 50, 46, 15);
		LanguageLabel.AutoSize = true;
		LanguageLabel.Text = Term.Language;
		LanguageLabel.TextAlign = ContentAlignment.MiddleLeft;
		// 
		// Label1
		// 
		Label1.SetBounds(16, 120, 77, 15);
		Label1.AutoSize = true;
		Label1.Text = Term.LabelPrinter;
		Label1.TextAlign = ContentAlignment.MiddleLeft;
		// 
		// PLMAddressLabel
		// 
		PLMAddressLabel.SetBounds(16, 168, 79, 15);
		PLMAddressLabel.AutoSize = true;
		PLMAddressLabel.Text = Term.PLMAddress;
		PLMAddressLabel.TextAlign = ContentAlignment.MiddleLeft;
		// 
		// Label2
		// 
		Label2.SetBounds(117, 194, 347, 14);
		Label2.AutoSize = true;
		// Smaller hint text placed under PLMAddressBox.
		Label2.Font = new Font(Font.FontFamily, 8.25f, FontStyle.Regular, GraphicsUnit.Point);
		Label2.Text = "z.B. http://1.2.3.4 oder pia (Produktion mit MO360)";
		// 
		// Label3
		// 
		Label3.SetBounds(16, 224, 64, 15);
		Label3.AutoSize = true;
		Label3.Text = Term.PEAddress;
		Label3.TextAlign = ContentAlignment.MiddleLeft;
		// 
		// ThemeBox
		// 
		ThemeBox.SetBounds(107, 13, 198, 23);
		ThemeBox.TabIndex = 0;
		// 
		// LanguageBox
		// 
		LanguageBox.SetBounds(107, 47, 198, 23);
		LanguageBox.TabIndex = 1;
		// 
		// Panel1
		// 
		Panel1.SetBounds(0, 318, 506, 41);
		Panel1.Dock = DockStyle.Bottom;
		Panel1.Bordered = false;
		Panel1.Text = "Panel1";
		Panel1.ShowCaption = false;
		Panel1.TabIndex = 2;
		// 
		// ApplyButton
		// 
		ApplyButton.SetBounds(3, 3, 158, 35);
		ApplyButton.Dock = DockStyle.Fill;
		ApplyButton.Text = Command.Save;
		ApplyButton.TabIndex = 0;
		// 
		// ExportButton
		// 
		ExportButton.Name = "ExportButton";
		ExportButton.Text = Command.Export;
		ExportButton.TabIndex = 2;
		// 
		// ImportButton
		// 
		ImportButton.Name = "ImportButton";
		ImportButton.Text = Command.Import;
		ImportButton.TabIndex = 1;
		// 
		// LabelPrinterBox
		// 
		LabelPrinterBox.SetBounds(107, 117, 374, 23);
		LabelPrinterBox.TabIndex = 3;
		// 
		// PLMAddressBox
		// 
		PLMAddressBox.SetBounds(107, 165, 377, 23);
		// Load replaces both address texts with the stored values whenever the form is shown with
		// a SettingsFile.
		PLMAddressBox.Text = "";
		PLMAddressBox.TabIndex = 4;
		// 
		// PEAddressBox
		// 
		PEAddressBox.SetBounds(107, 221, 377, 23);
		PEAddressBox.Text = "https://plant.example/pe/edit/%__nr__";
		PEAddressBox.TabIndex = 5;

		Controls.Add(ThemeLabel);
		Controls.Add(LanguageLabel);
		Controls.Add(Label1);
		Controls.Add(PLMAddressLabel);
		Controls.Add(Label2);
		Controls.Add(Label3);
		Controls.Add(ThemeBox);
		Controls.Add(LanguageBox);
		Controls.Add(LabelPrinterBox);
		Controls.Add(PLMAddressBox);
		Controls.Add(PEAddressBox);
		Controls.Add(Panel1);
		// 
		// ApplyButton
		// 
		var row1Margin = new DPanel { Name = "ApplyButton_Margin", Dock = DockStyle.Left, Padding = new Padding(3), Bordered = false };
		row1Margin.Width = 164;
		row1Margin.Height = 41;
		ApplyButton.Dock = DockStyle.Fill;
		row1Margin.Controls.Add(ApplyButton);

		var exportMargin = new DPanel { Name = "ExportButton_Margin", Dock = DockStyle.Left, Padding = new Padding(3), Bordered = false };
		exportMargin.Width = 110;
		exportMargin.Height = 41;
		ExportButton.Dock = DockStyle.Fill;
		exportMargin.Controls.Add(ExportButton);
		Panel1.Controls.Add(exportMargin);

		var importMargin = new DPanel { Name = "ImportButton_Margin", Dock = DockStyle.Left, Padding = new Padding(3), Bordered = false };
		importMargin.Width = 110;
		importMargin.Height = 41;
		ImportButton.Dock = DockStyle.Fill;
		importMargin.Controls.Add(ImportButton);
		Panel1.Controls.Add(importMargin);
		// Left-docked controls are laid out starting with the last one added, so row1Margin sits
		// leftmost and the buttons read Save, Import, Export from left to right.
		Panel1.Controls.Add(row1Margin);
		ResumeLayout(false);
	}
}
