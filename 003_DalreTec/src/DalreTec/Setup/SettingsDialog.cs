/*
 * Hosts the setup pages as borderless child forms inside one resizable dialog. The list on the
 * left chooses which page fills the right side. The constructor creates the five pages, embeds
 * them, fills the list with their titles and selects the first. A connector or settings file given
 * to the dialog is passed on to every page. A page only becomes visible once the dialog itself is
 * shown, which OnShown completes. Save writes the settings file and then closes, while Cancel only
 * closes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Zentevik.Connector;
using Zentevik.Controls;
using DalreTec.Base;
using static DalreTec.Base.Res;

namespace DalreTec.Setup;

/// <summary>
///     Einstellungen: die Einstellungsseiten (SetupForm) sind eingebettet und werden über die Liste links gewählt
/// </summary>
public class SettingsDialog : BaseDialog
{
    /// <summary>
    /// Fixed order: index i in this array matches item i in PageList, which SelectPage and ShowPage
    /// both rely on.
    /// </summary>
    private readonly SetupForm[] _pages;

    internal AcListBox PageList = null!;
    internal DPanel ContentPanel = null!;
    internal AcLabel TitleLabel = null!;
    internal DPanel PagePanel = null!;

    public SettingsDialog()
    {
        _pages = new SetupForm[]
        {
            new SetupGeneralForm(),
            new SetupUsersForm(),
            new SetupErrorsForm(),
            new SetupProgramsForm(),
            new SetupUpdateForm()
        };

        BuildControls();

        foreach (var page in _pages)
        {
            EmbedPage(page);
            PageList.Items.Add(page.GetTitle());
        }

        // Any change of list selection, by the user or by SelectPage setting SelectedIndex, goes
        // through ShowPage. SelectPage then calls it a second time, which does no harm because
        // ShowPage only sets the title and visibility.
        PageList.SelectedIndexChanged += (_, _) => ShowPage(PageList.SelectedIndex);

        // Speichern vor dem Schließen; die Buttons schließen auch den nicht-modalen Dialog
        YesButton.Click += (_, _) =>
        {
            SaveSettings();
            CloseDialog(DialogResult.Yes);
        };
        CancelButton.Click += (_, _) => CloseDialog(DialogResult.Cancel);

        // Runs before the dialog is visible, so this only sets the list selection and the title.
        // The page itself is revealed in OnShown.
        SelectPage(0);
    }

    protected override void SetConnector(Connector connector)
    {
        base.SetConnector(connector);
        foreach (var page in _pages)
            page.Connector = connector;
    }

    protected override void SetSettingsFile(SettingsFile settingsFile)
    {
        base.SetSettingsFile(settingsFile);
        foreach (var page in _pages)
            page.SettingsFile = settingsFile;
    }

    /// <summary>
    ///     Modal öffnen; true, wenn die Einstellungen gespeichert wurden (Stil neu anwenden)
    /// </summary>
    public bool Execute()
    {
        return ShowDialog() == DialogResult.Yes;
    }

    protected override void OnShown(EventArgs e)
    {
        base.OnShown(e);
        // Runs ShowPage again now that Visible is true, so the page chosen while the dialog was
        // hidden actually appears.
        ShowPage(PageList.SelectedIndex);
    }

    public void SelectPage(int index)
    {
        // Out-of-range indexes, e.g. -1 or 5 with five pages, are ignored and leave the current
        // page as it is.
        if (index < 0 || index >= _pages.Length)
            return;

        PageList.SelectedIndex = index;
        ShowPage(index);
    }

    private void ShowPage(int index)
    {
        if (index < 0 || index >= _pages.Length)
            return;

        TitleLabel.Text = _pages[index].GetTitle();
        for (var i = 0; i < _pages.Length; i++)
        {
            if (i != index)
                _pages[i].Visible = false;
        }
        // Monos ShowDialog sperrt alle schon sichtbaren Formulare, auch eingebettete: die Seite erst im gezeigten Dialog zeigen
        if (!Visible)
            return;
        _pages[index].Visible = true;
        _pages[index].BringToFront();
    }

    // Skaliert wird mit dem Dialog (BaseDialog), die Seiten sind seine Kindelemente
    private void EmbedPage(SetupForm page)
    {
        // A form must stop being top-level before it can be added to a panel's Controls. Fill
        // docking makes the page follow the panel when the dialog is resized.
        page.TopLevel = false;
        page.FormBorderStyle = FormBorderStyle.None;
        page.Dock = DockStyle.Fill;
        page.Visible = false;
        PagePanel.Controls.Add(page);
    }

    private void SaveSettings()
    {
        // Without a settings file nothing is written, yet the Save button still closes with
        // DialogResult.Yes, so Execute reports true.
        SettingsFile?.Save(SettingsSaveMode.smGeneral | SettingsSaveMode.smUpdate);
    }

    // Modal: Ergebnis setzen; nicht-modal geöffnet (Show) wird der Dialog geschlossen
    private void CloseDialog(DialogResult result)
    {
        // On a modal form, setting DialogResult closes it and becomes the return value of
        // ShowDialog. A dialog opened with Show needs Close instead.
        if (Modal)
            DialogResult = result;
        else
            Close();
    }

    private void BuildControls()
    {
        BuildFooter();
        SetButtons(Command.Save, Command.Close, "");
        SuspendLayout();

        ClientSize = new Size(760, 560);
        MinimumSize = new Size(640, 480);
        FormBorderStyle = FormBorderStyle.Sizable;
        MinimizeBox = false;
        Text = Command.Settings;
        StartPosition = FormStartPosition.CenterParent;

        PageList = new AcListBox { Name = "PageList" };
        PageList.SetBounds(0, 0, 170, 512);
        PageList.Dock = DockStyle.Left;
        PageList.IntegralHeight = false;
        PageList.Font = new Font(Font.FontFamily, 10f, FontStyle.Regular, GraphicsUnit.Point);
        PageList.TabIndex = 0;

        ContentPanel = new DPanel { Name = "ContentPanel" };
        // The bounds add up to the client size (170 + 590 = 760), but Dock takes over sizing once
        // layout resumes.
        ContentPanel.SetBounds(170, 0, 590, 512);
        ContentPanel.Dock = DockStyle.Fill;
        ContentPanel.Bordered = false;
        ContentPanel.Text = "ContentPanel";
        ContentPanel.ShowCaption = false;
        ContentPanel.TabIndex = 1;

        TitleLabel = new AcLabel { Name = "TitleLabel" };
        TitleLabel.SetBounds(0, 0, 590, 32);
        TitleLabel.Dock = DockStyle.Top;
        TitleLabel.AutoSize = false;
        TitleLabel.Padding = new Padding(8, 0, 0, 0);
        TitleLabel.TextAlign = ContentAlignment.MiddleLeft;
        TitleLabel.Font = new Font(Font.FontFamily, 11.25f, FontStyle.Bold, GraphicsUnit.Point);

        PagePanel = new DPanel { Name = "PagePanel" };
        PagePanel.SetBounds(0, 32, 590, 480);
        PagePanel.Dock = DockStyle.Fill;
        PagePanel.Bordered = false;
        PagePanel.Text = "PagePanel";
        PagePanel.ShowCaption = false;
        PagePanel.TabIndex = 0;

        // WinForms docks controls in reverse collection order. The label is added last, so it
        // claims the top strip before PagePanel fills the rest. In the same way, PageList takes
        // the left edge before ContentPanel fills.
        ContentPanel.Controls.Add(PagePanel);
        ContentPanel.Controls.Add(TitleLabel);

        Controls.Add(ContentPanel);
        Controls.Add(PageList);
        // Moves the footer to the end of the collection so it is docked first, and the list and
        // content panel stop above it.
        FooterPanel.SendToBack();
        ResumeLayout(false);
    }
}
