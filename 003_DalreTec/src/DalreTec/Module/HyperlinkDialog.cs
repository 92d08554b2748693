/*
 * Dialog for entering a hyperlink's display name and address, either typed or picked with file and
 * folder browsers that fill both fields. Execute clears or prefills the fields, refreshes the Save
 * button state and shows the dialog modally, returning true only when it closes with OK. Save
 * stays disabled until Validate finds a name and an address of at least five characters.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Zentevik.Controls;
using DalreTec.Base;
using static DalreTec.Base.Res;

namespace DalreTec.Module;

public class HyperlinkDialog : BaseDialog
{
    internal AcLabel NameLabel;
    internal AcLabel AddressLabel;
    internal AcEdit NameBox;
    internal AcEdit AddressBox;
    internal AcButton SelectFolderButton;
    internal AcButton SelectFileButton;

    public HyperlinkDialog()
    {
        BuildControls();

        NameBox.TextChanged += (_, _) => Validate();
        AddressBox.TextChanged += (_, _) => Validate();
        SelectFileButton.Click += (_, _) => SelectFileClick();
        SelectFolderButton.Click += (_, _) => SelectFolderClick();

        YesButton.DialogResult = DialogResult.OK;
        CancelButton.DialogResult = DialogResult.Cancel;
        NoButton.Visible = false;

        var parent = NoButton.Parent;
        if (parent != null && parent.Name == "NoButton_Margin") parent.Visible = false;

        // Enter triggers Save and Esc triggers Cancel; the cast reaches Form.CancelButton because
        // this class's own CancelButton member names the button.
        AcceptButton = YesButton;
        ((Form)this).CancelButton = CancelButton;
    }

    public bool Execute()
    {
        NameBox.Text = "";
        AddressBox.Text = "";
        // Validate is called directly because setting a text box to the value it already holds
        // raises no TextChanged, which would leave the button state from the last use.
        Validate();

        return ShowDialog() == DialogResult.OK;
    }

    public bool Execute(string name, string hyperlink)
    {
        NameBox.Text = name;
        AddressBox.Text = hyperlink;
        Validate();

        return ShowDialog() == DialogResult.OK;
    }

    private void SelectFileClick()
    {
        // CheckFileExists is off, so the name of a file that does not exist yet is accepted too.
        using (var dialog = new OpenFileDialog { CheckFileExists = false })
        {
            // A result without a file name part is ignored, so the fields keep their values.
            if (dialog.ShowDialog() != DialogResult.OK || Path.GetFileName(dialog.FileName) == "") return;

            NameBox.Text = Path.GetFileName(dialog.FileName);
            AddressBox.Text = dialog.FileName;
        }
    }

    private void SelectFolderClick()
    {
        using (var dialog = new FolderBrowserDialog())
        {
            if (dialog.ShowDialog() != DialogResult.OK) return;

            // Trailing separators are trimmed so GetFileName returns the last folder name, e.g.
            // C:\Docs\ gives Docs, instead of an empty string.
            NameBox.Text = Path.GetFileName(dialog.SelectedPath.TrimEnd('\\', '/'));
            AddressBox.Text = dialog.SelectedPath;
        }
    }

    private void Validate()
    {
        YesButton.Enabled = NameBox.Text != "" && AddressBox.Text.Length >= 5;
    }

    private void BuildControls()
    {
        BuildFooter();
        SuspendLayout();

        ClientSize = new Size(503, 237);
        Text = Term.EditHyperlink;
        FormBorderStyle = FormBorderStyle.FixedToolWindow;
        StartPosition = FormStartPosition.CenterParent;

        YesButton.Text = Command.Save;
        NoButton.Visible = false;

        NameLabel = new AcLabel
        {
            Name = "NameLabel"
        };
        NameLabel.SetBounds(13, 16, 71, 15);
        NameLabel.AutoSize = true;
        NameLabel.Text = Term.Name;

        AddressLabel = new AcLabel
        {
            Name = "AddressLabel"
        };
        AddressLabel.SetBounds(13, 80, 46, 15);
        AddressLabel.AutoSize = true;
        AddressLabel.Text = Term.Address;

        NameBox = new AcEdit
        {
            Name = "NameBox"
        };
        NameBox.SetBounds(13, 37, 478, 23);
        NameBox.TabIndex = 1;

        AddressBox = new AcEdit
        {
            Name = "AddressBox"
        };
        AddressBox.SetBounds(13, 101, 444, 81);
        // With TabStop off, keyboard focus moves from the name box past the address box to the
        // browse buttons.
        AddressBox.TabStop = false;
        AddressBox.TabIndex = 2;

        SelectFolderButton = new AcButton
        {
            Name = "SelectFolderButton"
        };
        SelectFolderButton.SetBounds(458, 98, 37, 41);
        SelectFolderButton.Glyph = ImageLists.LoadGlyph("dalretec.module.hyperlinkdialog.SelectFolderButton", 1);
        SelectFolderButton.GlyphFrames = 1;
        SelectFolderButton.TabIndex = 3;

        SelectFileButton = new AcButton
        {
            Name = "SelectFileButton"
        };
        SelectFileButton.SetBounds(458, 145, 37, 37);
        SelectFileButton.Glyph = ImageLists.LoadGlyph("dalretec.module.hyperlinkdialog.SelectFileButton", 1);
        SelectFileButton.GlyphFrames = 1;
        SelectFileButton.TabIndex = 4;

        Controls.Add(NameLabel);
        Controls.Add(AddressLabel);
        Controls.Add(NameBox);
        Controls.Add(AddressBox);
        Controls.Add(SelectFolderButton);
        Controls.Add(SelectFileButton);

        FooterPanel.SendToBack();

        ResumeLayout(false);
    }
}
