/*
 * Shows the reports for a module in a searchable grid and lets the user open, send, create, edit,
 * delete, clone or set up a report. Execute stores the module, record, company and user context
 * that OpenReport, SendReport and CanBeSent read later, so those act on whatever context the last
 * Execute call gave. The grid's context menu is enabled only when the connector reports an admin
 * level above zero at the moment it opens. A new report is inserted as a row first, and its
 * template bytes are then written through ReportBlob.Save under the auto-increment id. Deleting
 * sets the row's status column to 6 through DoUpdate instead of issuing a DELETE.
 */
using Zentevik.Controls;
using Zentevik.Connector;
using DalreTec.Base;

namespace DalreTec.Reports;

/// <summary>
/// Shows a list of reports for a module and lets the user send them.
/// </summary>
public class ReportDialog : BaseDialog
{
    /// <summary>
    /// Context set by Execute; it stays 0 and the strings stay empty until then.
    /// </summary>
    private int _moduleId;
    private string _recordId = "";
    private string _userName = "";
    /// <summary>
    /// An empty company id makes CanBeSent reject every report that requires a company.
    /// </summary>
    private string _companyId = "";
    public int ModuleIdValue => _moduleId;
    public string UserNameValue => _userName;
    public string CompanyId => _companyId;
    public string RecordId => _recordId;

    // Context menu items
    private readonly AcContextMenu _reportMenu = new();
    private readonly AcMenuItem _createItem = new() { Text = Res.Command.New };
    private readonly AcMenuItem _editItem = new() { Text = Res.Command.Edit2 };
    private readonly AcMenuItem _deleteItem = new() { Text = Res.Command.Delete };
    private readonly AcMenuItem _cloneItem = new() { Text = Res.Term.Clone };
    private readonly AcMenuItem _setupItem = new() { Text = Res.Command.Settings2 };

    /// <summary>
    /// Created on the first create click and reused for every later one.
    /// </summary>
    private CreateReportDialog? _createDialog;

    /// <summary>
    /// These controls are assigned in BuildControls; until it runs they hold null despite the
    /// non-nullable types.
    /// </summary>
    internal AcCheckBox EditMailBeforeSendBox = null!;
    internal AcButton btSendReport = null!;
    internal DPanel HeaderPanel = null!;
    internal AcEdit SearchBox = null!;
    internal DPanel ClientPanel = null!;
    internal DPanel GridPanel = null!;
    internal AcSplitter DataSplitter = null!;
    internal System.Windows.Forms.ImageList ImageLst = null!;
    internal ReportFrame ReportFrame_ = null!;
    internal System.Windows.Forms.Control InspectorFrame_ = null!;

    public ReportDialog()
    {
        // Must run before any handler wiring below, because every control field is still null
        // until it returns.
        BuildControls();
        ReportFrame_.Grouped = true;

        SearchBox.TextChanged += (_, _) => ReportFrame_.Filter = SearchBox.Text;
        ReportFrame_.ReportGrid.DoubleClick += (_, _) => OpenReport();
        // Send stays disabled after build until the grid reports its first change.
        ReportFrame_.ReportGrid.OnChange += (_, _) => btSendReport.Enabled = true;
        btSendReport.Click += (_, _) => SendReport();
        // The Yes button opens the selected report, the same action as a double-click.
        YesButton.Click += (_, _) => OpenReport();
        NoModalResult.Add(YesButton);

        _createItem.Click += (_, _) => CreateItemClick();
        _editItem.Click += (_, _) =>
        {
            if (ReportFrame_.Data != null)
                DalretecReports.EditReport(Connector, ReportFrame_.Data.Id);
        };
        _deleteItem.Click += (_, _) => DeleteItemClick();
        _cloneItem.Click += (_, _) =>
        {
            if (ReportFrame_.Data != null)
                CloneReport(ReportFrame_.Data.Id, (uint)ReportFrame_.Data.OwnerType, "CLONE of " + ReportFrame_.Data.Name);
        };
        _setupItem.Click += (_, _) => SetupItemClick();

        _reportMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[]
        {
            _createItem, _editItem, _deleteItem, _cloneItem,
            new AcMenuSeparator(),
            _setupItem
        });

        // Rechecked on every opening, so a changed admin level applies the next time the menu
        // opens; without a connector the level is 0 and every item, separator included, is
        // disabled.
        _reportMenu.Opening += (_, _) =>
        {
            // Modifications are only allowed for users with admin level >= 1
            int adminLevel = Connector != null ? Connector.GetAdminLevel(Connector!.UserName) : 0;
            bool canModify = adminLevel > 0;
            foreach (System.Windows.Forms.ToolStripItem item in _reportMenu.Items)
                item.Enabled = canModify;
        };

        ReportFrame_.ReportGrid.ContextMenuStrip = _reportMenu;

        InspectorFrame_.Visible = false;
    }

    /// <summary>
    /// Opens the setup of the selected report.
    /// </summary>
    private void SetupItemClick()
    {
        var item = ReportFrame_.Data;
        if (item == null || Connector == null) return;
        // The setup dialog shares this dialog's connector and settings file and is disposed when
        // the method returns.
        using var setup = new ReportSetupDialog { Connector = Connector, SettingsFile = SettingsFile };
        setup.Execute(item.Id);
        // The name is copied back whatever the setup result was, and Invalidate repaints the grid
        // so the new name shows.
        item.Name = setup.ReportName;
        ReportFrame_.ReportGrid.Invalidate();
    }

    protected override void SetConnector(Zentevik.Connector.Connector connector)
    {
        base.SetConnector(connector);
        // The report frame uses the same connector as the dialog for its own queries.
        ReportFrame_.Connector = connector;
    }

    /// <summary>
    /// Executes the dialog.
    /// </summary>
    public new bool Execute(int moduleId, string recordId, string companyId, string userName)
    {
        _moduleId = moduleId;
        _recordId = recordId;
        _companyId = companyId;
        _userName = userName;
        // If the dialog is already visible it returns true without running again, but the context
        // fields above are still replaced, so the open dialog uses the new record from then on.
        return Visible || Execute(DialogButtons.dbExecute);
    }

    /// <summary>
    /// Opens the selected report.
    /// </summary>
    public void OpenReport()
    {
        var item = ReportFrame_.Data;
        if (item == null || Connector == null) return;
        // When TryOpenExcel handles the report, no DalretecReport is built.
        if (DalretecReports.TryOpenExcel(Connector, item.Id)) return;

        var report = new DalretecReport(Connector, item.Id) { UserName = _userName };
        // The record id goes in as text parameter 0, the same way SendReport passes it.
        report.SetTextParam(0, _recordId);
        report.Show();
    }

    /// <summary>
    /// Sends the selected report.
    /// </summary>
    private void SendReport()
    {
        var item = ReportFrame_.Data;
        if (item == null || Connector == null) return;

        var report = new DalretecReport(Connector, item.Id) { UserName = _userName };
        report.SetTextParam(0, _recordId);

        if (CanBeSent(report))
        {
            // The success message appears only when the mail was not edited first; with the box
            // checked a successful send shows nothing.
            if (report.Send(_companyId, true, EditMailBeforeSendBox.Checked) && !EditMailBeforeSendBox.Checked)
                Dialogs.DX_ShowInfo(Res.Term.ReportSentSuccessfully);
        }
        else
            Dialogs.DX_ShowError(Res.Message.TheReportCannotBeSent);
    }

    /// <summary>
    /// Checks run in order and the first failure shows its own message and returns false;
    /// SendReport then adds its general error as well.
    /// </summary>
    private bool CanBeSent(DalretecReport report)
    {
        // E.g. a report bound to module 3 is rejected when the dialog was executed for module 5.
        if (report.RequireModuleId && report.ModuleId != _moduleId)
        {
            Dialogs.DX_ShowError(Res.Message.ThisReportMayOnlyBe);
            return false;
        }
        if (report.RequireCompanyId && _companyId == "")
        {
            Dialogs.DX_ShowError(Res.Message.ThisReportCanOnlyBe);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Shows a report without user interaction (used for external calls).
    /// </summary>
    public static void ShowReport(Zentevik.Connector.Connector connector, uint reportId, string recordId)
    {
        // Only delegates; kept here so external callers can reach it through this class.
        DalretecReports.ShowReport(connector, reportId, recordId);
    }

    /// <summary>
    /// Opens a report in edit mode without user interaction (used for external calls).
    /// </summary>
    public static void EditReport(Zentevik.Connector.Connector connector, uint reportId)
    {
        DalretecReports.EditReport(connector, reportId);
    }

    private void DeleteItemClick()
    {
        var item = ReportFrame_.Data;
        if (item == null || Connector == null) return;
        if (Dialogs.DX_ShowExclamation(Res.Message.ThisPermanentlyDeletesTheSelected) != System.Windows.Forms.DialogResult.Yes)
            return;
        try
        {
            // The id is formatted through VarToSql before being placed in the condition text.
            Connector.DoUpdate("reports", new[] { "status" }, new object[] { 6 },
                "id = " + Zentevik.Connector.Connector.VarToSql(item.Id), false);
            // Reached only when the update did not throw, so a failed update leaves the grid as it
            // was.
            ReportFrame_.RemoveItem(item);
        }
        catch (System.Exception)
        {
            Dialogs.DX_ShowError(Res.Message.TheEntryCouldNotBe);
        }
    }

    private void CreateItemClick()
    {
        if (Connector == null) return;
        // Created lazily and kept, so the same dialog instance serves each later create.
        _createDialog ??= new CreateReportDialog();

        if (_createDialog.Execute() != System.Windows.Forms.DialogResult.Yes)
            return;

        byte[] data;
        string reportPath = _createDialog.ReportPath;
        // An empty path means no template file was chosen, and a blank report is created instead.
        if (reportPath != "")
        {
            try
            {
                string text = System.IO.File.ReadAllText(reportPath);
                var report = new Zentevik.Report.Report();
                bool json = text.TrimStart('\uFEFF', ' ', '\t', '\r', '\n').StartsWith("{");
                // A FastReport template (FRX) is kept as it is: DalretecReport.LoadDocument imports it on load
                if (json) report.LoadFromText(text);
                else new Zentevik.Report.FrxImporter().Import(new Zentevik.Report.FrxImporter().Analyze(reportPath), report);
                // JSON text is re-encoded as UTF-8 without a byte-order mark, while an FRX file is
                // stored as its raw bytes.
                data = json ? new System.Text.UTF8Encoding(false).GetBytes(text) : System.IO.File.ReadAllBytes(reportPath);
            }
            catch (System.Exception ex)
            {
                // Returning here happens before any insert, so an unreadable template leaves the
                // database untouched.
                Dialogs.DX_ShowError(string.Format(Res.Message.TheTemplateCannotBeRead, ex.Message));
                return;
            }
        }
        else
        {
            var report = new Zentevik.Report.Report();
            // A blank report is serialized to text and stored as UTF-8 without a byte-order mark.
            data = new System.Text.UTF8Encoding(false).GetBytes(report.SaveToText());
        }

        // ".json" is appended even for an imported FRX template, e.g. "Invoice" becomes
        // "Invoice.json".
        string name = _createDialog.ReportName + ".json";

        Connector.DoInsert("reports", new[] { "module_id", "name" },
            new object[] { (int)_createDialog.ReportModuleId, name });
        // Read right after the insert on the same connector so it yields the id of the row just
        // added.
        uint reportId = (uint)Connector.GetLastAutoIncValue();

        // On failure the inserted row is kept and the grid item is still added below.
        if (!ReportBlob.Save(Connector, reportId, data))
            Dialogs.DX_ShowError(Res.Message.TheTemplateCouldNotBe);

        // Focusing and selecting the new node makes it the current item for the menu and the
        // buttons.
        var node = ReportFrame_.AddItem(reportId, (int)_createDialog.ReportModuleId, name, data);
        ReportFrame_.ReportGrid.FocusedNode = node;
        ReportFrame_.ReportGrid.SetSelected(node, true);
    }

    /// <summary>
    /// Clones a report under a new name after confirmation.
    /// </summary>
    public void CloneReport(uint reportId, uint ownerType, string reportName)
    {
        if (Connector == null) return;
        // Only Yes proceeds; No and Cancel both leave without copying.
        if (Dialogs.ShowDialog(Res.Message.CopyTheCurrentAreaAnd, System.Windows.Forms.MessageBoxButtons.YesNoCancel)
                != System.Windows.Forms.DialogResult.Yes)
            return;

        // Columns copied to the clone; id is absent so the database assigns a new one, and name is
        // supplied separately.
        string[] fields =
        {
            "password", "module_required", "module_id", "send_to_company", "send_to_company_as",
            "send_to_others", "send_to_others_as", "mail_list", "mail_body", "mail_subject", "script",
            "group_no", "security_level", "path", "data", "comment"
        };
        // Qualified for the SELECT part, e.g. "reports.password, reports.module_required, ...".
        string fieldList = string.Join(", ", System.Linq.Enumerable.Select(fields, f => "reports." + f));

        // INSERT ... SELECT copies the source row, data blob included, in one statement, with only
        // the name replaced.
        Connector.DoSql(
            "INSERT INTO reports (name, " + string.Join(", ", fields) + ") " +
            "SELECT " + Zentevik.Connector.Connector.VarToSql(reportName) + " AS name, " + fieldList +
            " FROM reports WHERE (reports.id = " + Zentevik.Connector.Connector.VarToSql(reportId) + ");");
        uint newId = (uint)Connector.GetLastAutoIncValue();

        // Added with null data, so the grid item carries no template bytes even though the row
        // holds a copy.
        ReportFrame_.AddItem(newId, (int)ownerType, reportName, null);
    }

    #region UI

    private void BuildControls()
    {
        // Header (SearchBox) on top, ClientPanel below containing GridPanel with ReportFrame.

        BuildFooter();
        // Layout is suspended while the controls are built and resumed once at the end.
        SuspendLayout();
        ClientSize = new System.Drawing.Size(810, 515);
        Text = Res.Command.Reports;
        FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
        StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
        // Height and width minimums are set in two steps, each keeping the other dimension as it
        // was.
        MinimumSize = new System.Drawing.Size(MinimumSize.Width, 360);
        MinimumSize = new System.Drawing.Size(360, MinimumSize.Height);

        // Hide the "No" button (Yes-only dialog)
        NoButton.Visible = false;

        // Footer controls, each inside its own margin panel
        EditMailBeforeSendBox = new AcCheckBox { Name = "EditMailBeforeSendBox" };
        // The bounds here are overridden once Dock is Fill, which sizes the control to its margin
        // panel.
        EditMailBeforeSendBox.SetBounds(68, 4, 184, 40);
        EditMailBeforeSendBox.Dock = System.Windows.Forms.DockStyle.Fill;
        EditMailBeforeSendBox.Text = Res.Term.EditBeforeSending;
        EditMailBeforeSendBox.Checked = true;
        EditMailBeforeSendBox.TabIndex = 3;

        btSendReport = new AcButton { Name = "btSendReport" };
        btSendReport.SetBounds(264, 4, 159, 40);
        btSendReport.Dock = System.Windows.Forms.DockStyle.Fill;
        btSendReport.Text = Res.Term.Send;
        btSendReport.Enabled = false;
        btSendReport.TabIndex = 4;

        var emEdit = new DPanel { Name = "EditMailBeforeSendBox_Margin", Dock = System.Windows.Forms.DockStyle.Right,
            Padding = new System.Windows.Forms.Padding(4, 4, 8, 4), Bordered = false };
        emEdit.Width = 196; emEdit.Height = 48;
        EditMailBeforeSendBox.Dock = System.Windows.Forms.DockStyle.Fill;
        emEdit.Controls.Add(EditMailBeforeSendBox);
        FooterPanel.Controls.Add(emEdit);

        var emBtn = new DPanel { Name = "btSendReport_Margin", Dock = System.Windows.Forms.DockStyle.Right,
            Padding = new System.Windows.Forms.Padding(4, 4, 4, 4), Bordered = false };
        emBtn.Width = 167; emBtn.Height = 48;
        btSendReport.Dock = System.Windows.Forms.DockStyle.Fill;
        emBtn.Controls.Add(btSendReport);
        FooterPanel.Controls.Add(emBtn);
        // Moving both to the front makes them dock after the footer's existing controls, so from
        // the right edge come those controls, then the send button, then the check box.
        FooterPanel.Controls.SetChildIndex(emBtn, 0);
        FooterPanel.Controls.SetChildIndex(emEdit, 0);

        HeaderPanel = new DPanel { Name = "HeaderPanel" };
        HeaderPanel.SetBounds(0, 0, 810, 34);
        HeaderPanel.Dock = System.Windows.Forms.DockStyle.Top;
        HeaderPanel.Bordered = false;
        HeaderPanel.Text = "HeaderPanel";
        HeaderPanel.ShowCaption = false;
        HeaderPanel.TabIndex = 0;

        SearchBox = new AcEdit { Name = "SearchBox" };
        SearchBox.SetBounds(8, 8, 262, 26);
        SearchBox.Dock = System.Windows.Forms.DockStyle.Fill;
        SearchBox.TabIndex = 0;
        var searchMargin = new DPanel { Name = "SearchBox_Margin", Dock = System.Windows.Forms.DockStyle.Left,
            Padding = new System.Windows.Forms.Padding(8, 8, 8, 0), Bordered = false };
        searchMargin.Width = 278; searchMargin.Height = 34;
        SearchBox.Dock = System.Windows.Forms.DockStyle.Fill;
        searchMargin.Controls.Add(SearchBox);
        HeaderPanel.Controls.Add(searchMargin);

        ClientPanel = new DPanel { Name = "ClientPanel" };
        ClientPanel.SetBounds(0, 34, 810, 433);
        ClientPanel.Dock = System.Windows.Forms.DockStyle.Fill;
        ClientPanel.Bordered = false;
        ClientPanel.Text = "ClientPanel";
        ClientPanel.ShowCaption = false;
        ClientPanel.TabIndex = 1;

        GridPanel = new DPanel { Name = "GridPanel" };
        GridPanel.SetBounds(201, 8, 601, 417);
        GridPanel.Dock = System.Windows.Forms.DockStyle.Fill;
        GridPanel.Text = "GridPanel";
        GridPanel.ShowCaption = false;
        GridPanel.TabIndex = 1;

        DataSplitter = new AcSplitter { Name = "DataSplitter" };
        DataSplitter.SetBounds(1, 408, 599, 8);
        DataSplitter.Dock = System.Windows.Forms.DockStyle.Bottom;
        DataSplitter.Height = 8;

        ReportFrame_ = new ReportFrame { Name = "ReportFrame" };
        ReportFrame_.SetBounds(1, 1, 599, 247);
        ReportFrame_.Dock = System.Windows.Forms.DockStyle.Fill;
        ReportFrame_.TabIndex = 1;

        // The image list is loaded by resource name rather than built here.
        ImageLst = ImageLists.Load("dalretec.reports.main.ImageLst");

        InspectorFrame_ = new System.Windows.Forms.Control { Name = "InspectorFrame" };
        InspectorFrame_.SetBounds(1, 248, 599, 160);
        InspectorFrame_.Dock = System.Windows.Forms.DockStyle.Bottom;
        InspectorFrame_.TabIndex = 0;

        // Docking goes in reverse order of adding, so the splitter and inspector claim the bottom
        // first and the report frame fills what is left.
        GridPanel.Controls.Add(ReportFrame_);
        GridPanel.Controls.Add(InspectorFrame_);
        GridPanel.Controls.Add(DataSplitter);

        var gridMargin = new DPanel { Name = "GridPanel_Margin", Dock = System.Windows.Forms.DockStyle.Fill,
            Padding = new System.Windows.Forms.Padding(8, 8, 8, 8), Bordered = false };
        gridMargin.Width = 609; gridMargin.Height = 433;
        GridPanel.Dock = System.Windows.Forms.DockStyle.Fill;
        // The margin panel's 8-pixel padding keeps a gap around the grid.
        gridMargin.Controls.Add(GridPanel);
        ClientPanel.Controls.Add(gridMargin);

        Controls.Add(ClientPanel);
        // Sending the footer to the back makes it dock before the client panel, so the fill panel
        // takes only the space between header and footer.
        FooterPanel.SendToBack();
        Controls.Add(HeaderPanel);

        // False defers the layout pass until the form performs one itself.
        ResumeLayout(false);
    }

    #endregion
}
