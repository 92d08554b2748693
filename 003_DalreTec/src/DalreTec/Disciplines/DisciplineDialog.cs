/*
 * Shows the discipline record of one issue in a frame that opens read-only, and lets the user
 * switch it to editing and save it. Execute loads the frame and enables the Edit button
 * (NoButton). Clicking Edit puts the frame into edit mode and enables Save (YesButton). Save
 * stores the frame and closes the dialog with Yes.
 */
using System.Windows.Forms;
using Zentevik.Connector;
using Zentevik.Controls;
using DalreTec.Base;

namespace DalreTec.Disciplines;

public class DisciplineDialog : BaseDialog
{
    /// <summary>
    /// Created in BuildControls; the connector and settings setters and Execute all forward their
    /// values to it.
    /// </summary>
    internal DisciplineFrame DisciplineFrame_;

    public DisciplineDialog()
    {
        BuildControls();
        CancelButton.Click += (_, _) => { DialogResult = DialogResult.Cancel; };
        YesButton.Click += YesButtonClick;
        NoButton.Click += NoButtonClick;
    }

    protected override void SetConnector(Connector connector)
    {
        base.SetConnector(connector);
        DisciplineFrame_.Connector = connector;
    }

    protected override void SetSettingsFile(SettingsFile settingsFile)
    {
        base.SetSettingsFile(settingsFile);
        DisciplineFrame_.SettingsFile = settingsFile;
    }

    /// <summary>
    /// Returns false without showing anything when no connector is set or the frame cannot load the
    /// issue; otherwise the result depends on how the modal dialog was closed.
    /// </summary>
    public bool Execute(string issueNo)
    {
        if (Connector == null)
        {
            return false;
        }

        DisciplineFrame_.SettingsFile = SettingsFile;
        DisciplineFrame_.Connector = Connector;
        if (!DisciplineFrame_.Load(issueNo))
        {
            return false;
        }

        // Edit is offered only when the loaded record has status 0 and the user holds mrUser
        // rights on the issues module. Save stays off until Edit is clicked.
        NoButton.Enabled = DisciplineFrame_.Status == 0 && Connector.UserHasRights(ModuleId.miIssues, ModuleRights.mrUser, false);
        YesButton.Enabled = false;
        return ModalButtons.Accepted(ShowDialog());
    }

    private void NoButtonClick(object sender, System.EventArgs e)
    {
        // Rights are checked again at click time, this time with the third argument set to true.
        if (Connector == null || !Connector.UserHasRights(ModuleId.miIssues, ModuleRights.mrUser, true))
        {
            return;
        }

        DisciplineFrame_.Edit();
        // Swapping the buttons stops a second Edit and makes Save the only way to store the
        // changes.
        NoButton.Enabled = false;
        YesButton.Enabled = true;
    }

    private void YesButtonClick(object sender, System.EventArgs e)
    {
        DisciplineFrame_.Save();
        // Setting DialogResult on a form shown with ShowDialog closes it, so Save runs before the
        // dialog goes away.
        DialogResult = DialogResult.Yes;
    }

    private void BuildControls()
    {
        BuildFooter();
        SuspendLayout();
        ClientSize = new System.Drawing.Size(525, 511);
        Text = Res.Term.Discipline;
        FormBorderStyle = FormBorderStyle.FixedSingle;
        StartPosition = FormStartPosition.CenterScreen;
        YesButton.Text = Res.Command.Save;
        YesButton.Enabled = false;
        NoButton.Text = Res.Command.Edit2;
        NoModalResult.Add(NoButton);
        DisciplineFrame_ = new DisciplineFrame { Name = "DisciplineFrame" };
        DisciplineFrame_.SetBounds(0, 0, 525, 467);
        DisciplineFrame_.Dock = DockStyle.Fill;
        DisciplineFrame_.TabIndex = 1;
        Controls.Add(DisciplineFrame_);
        // WinForms lays out docked controls from the back of the z-order forward. Sending the
        // footer back lets it claim its edge before the Fill-docked frame takes the remaining
        // space.
        FooterPanel.SendToBack();
        ResumeLayout(false);
    }
}
