using Zentevik.Connector;
using Zentevik.Controls;
using DalreTec.Base;
using DalreTec.Module;
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

namespace DalreTec.Disciplines;

public class DisciplineEditor : BaseForm
{
    internal AcSplitter Splitter1;
    internal DPanel Panel1;
    internal AcButton SaveButton;
    internal AcButton EditButton;
    internal AcButton CloseButton;
    internal AcButton DeleteDisciplineButton;
    internal DPanel DataGridPanel;
    internal AcEdit DisciplineFilterBox;
    internal NiceViewFrame NiceViewFrame_;
    internal AcPageControl DisciplinePage;
    internal AcTabPage TabSheet1;
    internal DisciplineFrame DisciplineFrame_;
    internal AcTabPage DocumentsPage;

    internal ImageList ImageList;

    public DisciplineEditor()
    {
        BuildControls();
        NiceViewFrame_.OnGetText += GetText;
        NiceViewGrid.OnChange += (_, node) => NiceViewGridChange(node);
        EditButton.Click += EditButtonClick;
        SaveButton.Click += SaveButtonClick;
        CloseButton.Click += (_, _) => { Close(); };
        DeleteDisciplineButton.Click += DeleteDisciplineButtonClick;
        DisciplineFilterBox.TextChanged += (_, _) => { NiceViewFrame_.Filter = DisciplineFilterBox.Text; };
        Shown += (_, _) => FormShow();
    }

    public TreeGrid NiceViewGrid
    {
        get { return NiceViewFrame_.NiceViewGrid; }
    }

    protected override void OnFormClosing(FormClosingEventArgs e)
    {
        if (e.CloseReason == CloseReason.UserClosing)
        {
            e.Cancel = true;
            Hide();
        }
        base.OnFormClosing(e);
    }

    protected override void SetConnector(Connector connector)
    {
        base.SetConnector(connector);
        DisciplineFrame_.Connector = connector;
        ObjectFrame_.Connector = connector;
        Load();
    }

    protected override void SetSettingsFile(SettingsFile settingsFile)
    {
        base.SetSettingsFile(settingsFile);
        DisciplineFrame_.SettingsFile = settingsFile;
        NiceViewFrame_.SettingsFile = settingsFile;
        ObjectFrame_.SettingsFile = settingsFile;
    }

    private void FormShow()
    {
        if (Connector != null)
            DeleteDisciplineButton.Enabled = ConnectorExtensions.GetAdminLevel(Connector, Connector.UserName) > 0;
    }

    private void Load()
    {
        DateTime D(DataRow row, string field) =>
            row[field] is DBNull ? DateTime.MinValue : Convert.ToDateTime(row[field]);

        NiceViewGrid.Clear();
        if (Connector == null)
            return;
        DataTable table = Connector.OpenQuery("SELECT disciplines.*, issues.reference_no, issues.title, issues.media_id, companies.name AS company_name FROM disciplines INNER JOIN issues ON disciplines.issue_no = issues.no LEFT JOIN companies ON issues.company_no = companies.no WHERE (disciplines.status < 2) ORDER BY disciplines.D4_expected DESC;");
        NiceViewGrid.BeginUpdate();
        try
        {
            foreach (DataRow row in table.Rows)
            {
                NiceViewGrid.AddChild(null, new DisciplineData
                {
                    ImageId = row["media_id"] is DBNull ? 0u : Convert.ToUInt32(row["media_id"]),
                    Image = null,
                    Status = (DisciplineStatus)Convert.ToInt32(row["status"]),
                    IssueNo = Convert.ToString(row["issue_no"]) ?? "",
                    ReferenceNo = Convert.ToString(row["reference_no"]) ?? "",
                    Title = Convert.ToString(row["title"]) ?? "",
                    Company = Convert.ToString(row["company_name"]) ?? "",
                    D4Expected = D(row, "D4_expected"),
                    D4Completed = D(row, "D4_completed"),
                    D8Expected = D(row, "D8_expected"),
                    D8Completed = D(row, "D8_completed")
                });
            }
        }
        finally
        {
            NiceViewGrid.EndUpdate();
        }
    }

    private void NiceViewGridChange(TreeGridNode node)
    {
        if (Connector == null)
            return;
        if (node == null)
        {
            DisciplineFrame_.Load("");
            return;
        }
        DisciplineData data = NiceViewGrid.FocusedNode?.GetData() as DisciplineData;
        if (data == null)
            return;
        DisciplineFrame_.Load(data.IssueNo);
        ObjectFrame_.LoadData(3, data.IssueNo);
        EditButton.Enabled = data.Status == DisciplineStatus.dsOpen;
    }

    private void GetText(object sender, TreeGridNode node, NiceViewType niceType, ref string text)
    {
        DisciplineData data = node.GetData() as DisciplineData;
        if (data == null)
            return;
        switch (niceType)
        {
            case NiceViewType.nvTitle:
                text = data.IssueNo;
                break;
            case NiceViewType.nvValue:
                text = data.D4Expected == DateTime.MinValue ? "" : data.D4Expected.ToString("d");
                break;
            case NiceViewType.nvCaption:
                text = data.ReferenceNo;
                break;
            case NiceViewType.nvCategory:
                text = data.Company;
                break;
            case NiceViewType.nvComment:
                text = data.Title;
                break;
        }
    }

    private void EditButtonClick(object sender, EventArgs e)
    {
        if (NiceViewGrid.Enabled)
        {
            NiceViewGrid.Enabled = false;
            DisciplineFrame_.Edit();
            SaveButton.Enabled = true;
            EditButton.Text = Res.Command.Cancel;
            return;
        }
        SaveButton.Enabled = false;
        EditButton.Text = Res.Command.Edit2;
        NiceViewGrid.Enabled = true;
        NiceViewGridChange(NiceViewGrid.FocusedNode);
    }

    private void SaveButtonClick(object sender, EventArgs e)
    {
        DisciplineFrame_.Save();
        SaveButton.Enabled = false;
        NiceViewGrid.Enabled = true;
        EditButton.Text = Res.Command.Edit2;
    }

    private void DeleteDisciplineButtonClick(object sender, EventArgs e)
    {
        if (NiceViewGrid.FocusedNode == null || Connector == null)
            return;
        if (Dialogs.DX_ShowExclamation(Res.Message.ThisDeletesTheEntire4D) != DialogResult.Yes)
            return;
        DisciplineData data = (DisciplineData)NiceViewGrid.FocusedNode.GetData();
        Connector.DoDeleteSql("disciplines", new[] { "issue_no" }, new object[] { data.IssueNo });
        NiceViewGrid.DeleteNode(NiceViewGrid.FocusedNode);
    }

    private void BuildControls()
    {
        AutoScaleDimensions = new SizeF(96.0F, 96.0F);
        AutoScaleMode = AutoScaleMode.Dpi;
        SuspendLayout();
        ClientSize = new Size(884, 527);
        Text = Res.Term.Discipline;
        StartPosition = FormStartPosition.CenterScreen;
        Splitter1 = new AcSplitter() { Name = "Splitter1" };
        Splitter1.SetBounds(355, 0, 8, 479);
        Splitter1.Dock = DockStyle.Left;
        Splitter1.Width = 8;
        Panel1 = new DPanel() { Name = "Panel1" };
        Panel1.SetBounds(0, 479, 884, 48);
        Panel1.Dock = DockStyle.Bottom;
        Panel1.Text = "FooterPanel";
        Panel1.ShowCaption = false;
        Panel1.TabIndex = 2;
        SaveButton = new AcButton() { Name = "SaveButton" };
        SaveButton.SetBounds(505, 5, 181, 38);
        SaveButton.Dock = DockStyle.Fill;
        SaveButton.Text = Res.Command.Save;
        SaveButton.Enabled = false;
        SaveButton.TabIndex = 0;
        EditButton = new AcButton() { Name = "EditButton" };
        EditButton.SetBounds(316, 5, 181, 38);
        EditButton.Dock = DockStyle.Fill;
        EditButton.Text = Res.Command.Edit2;
        EditButton.Enabled = false;
        EditButton.TabIndex = 1;
        CloseButton = new AcButton() { Name = "CloseButton" };
        CloseButton.SetBounds(698, 5, 181, 38);
        CloseButton.Dock = DockStyle.Fill;
        CloseButton.Text = Res.Command.Close;
        CloseButton.TabIndex = 2;
        DeleteDisciplineButton = new AcButton() { Name = "DeleteDisciplineButton" };
        DeleteDisciplineButton.SetBounds(5, 5, 164, 38);
        DeleteDisciplineButton.Dock = DockStyle.Fill;
        DeleteDisciplineButton.Text = Res.Command.Delete;
        DeleteDisciplineButton.TabIndex = 3;
        DPanel EditButtonMargin = new DPanel() { Name = "EditButton_Margin", Dock = DockStyle.Left, Padding = new Padding(4, 4, 4, 4), Bordered = false };
        EditButtonMargin.Width = 189;
        EditButtonMargin.Height = 46;
        EditButton.Dock = DockStyle.Fill;
        EditButtonMargin.Controls.Add(EditButton);
        Panel1.Controls.Add(EditButtonMargin);
        DPanel SaveButtonMargin = new DPanel() { Name = "SaveButton_Margin", Dock = DockStyle.Left, Padding = new Padding(4, 4, 8, 4), Bordered = false };
        SaveButtonMargin.Width = 193;
        SaveButtonMargin.Height = 46;
        SaveButton.Dock = DockStyle.Fill;
        SaveButtonMargin.Controls.Add(SaveButton);
        Panel1.Controls.Add(SaveButtonMargin);
        DPanel CloseButtonMargin = new DPanel() { Name = "CloseButton_Margin", Dock = DockStyle.Left, Padding = new Padding(4, 4, 4, 4), Bordered = false };
        CloseButtonMargin.Width = 189;
        CloseButtonMargin.Height = 46;
        CloseButton.Dock = DockStyle.Fill;
        CloseButtonMargin.Controls.Add(CloseButton);
        Panel1.Controls.Add(CloseButtonMargin);
        DPanel DeleteDisciplineButtonMargin = new DPanel() { Name = "DeleteDisciplineButton_Margin", Dock = DockStyle.Right, Padding = new Padding(4, 4, 4, 4), Bordered = false };
        DeleteDisciplineButtonMargin.Width = 172;
        DeleteDisciplineButtonMargin.Height = 46;
        DeleteDisciplineButton.Dock = DockStyle.Fill;
        DeleteDisciplineButtonMargin.Controls.Add(DeleteDisciplineButton);
        Panel1.Controls.Add(DeleteDisciplineButtonMargin);
        DataGridPanel = new DPanel() { Name = "DataGridPanel" };
        DataGridPanel.SetBounds(0, 0, 355, 479);
        DataGridPanel.Dock = DockStyle.Fill;
        DataGridPanel.Bordered = false;
        DataGridPanel.Text = "DataGridPanel";
        DataGridPanel.ShowCaption = false;
        DataGridPanel.TabIndex = 0;
        DisciplineFilterBox = new AcEdit() { Name = "DisciplineFilterBox" };
        DisciplineFilterBox.SetBounds(3, 3, 349, 23);
        DisciplineFilterBox.Dock = DockStyle.Fill;
        DisciplineFilterBox.TabIndex = 1;
        NiceViewFrame_ = new NiceViewFrame() { Name = "NiceViewFrame" };
        NiceViewFrame_.SetBounds(0, 29, 355, 450);
        NiceViewFrame_.Dock = DockStyle.Fill;
        NiceViewFrame_.TabIndex = 0;
        DataGridPanel.Controls.Add(NiceViewFrame_);
        DPanel DisciplineFilterBoxMargin = new DPanel() { Name = "DisciplineFilterBox_Margin", Dock = DockStyle.Top, Padding = new Padding(3, 3, 3, 3), Bordered = false };
        DisciplineFilterBoxMargin.Width = 355;
        DisciplineFilterBoxMargin.Height = 29;
        DisciplineFilterBox.Dock = DockStyle.Fill;
        DisciplineFilterBoxMargin.Controls.Add(DisciplineFilterBox);
        DataGridPanel.Controls.Add(DisciplineFilterBoxMargin);
        DisciplinePage = new AcPageControl() { Name = "DisciplinePage" };
        DisciplinePage.SetBounds(363, 0, 521, 479);
        DisciplinePage.Dock = DockStyle.Left;
        DisciplinePage.TabIndex = 1;
        TabSheet1 = new AcTabPage() { Name = "TabSheet1" };
        TabSheet1.Text = Res.Command.Disciplines;
        DisciplineFrame_ = new DisciplineFrame() { Name = "DisciplineFrame" };
        DisciplineFrame_.SetBounds(-8, 0, 521, 449);
        DisciplineFrame_.Dock = DockStyle.Left;
        DisciplineFrame_.TabIndex = 0;
        TabSheet1.Controls.Add(DisciplineFrame_);
        DocumentsPage = new AcTabPage() { Name = "DocumentsPage" };
        DocumentsPage.Text = Res.Term.Documents;
        ObjectFrame_ = new ObjectFrame() { Name = "ObjectFrame" };
        ObjectFrame_.SetBounds(0, 0, 513, 449);
        ObjectFrame_.Dock = DockStyle.Fill;
        ObjectFrame_.TabIndex = 0;
        ImageList = ImageLists.Load("dalretec.disciplines.main.ImageList");
        DocumentsPage.Controls.Add(ObjectFrame_);
        DisciplinePage.TabPages.Add(TabSheet1);
        DisciplinePage.TabPages.Add(DocumentsPage);
        Controls.Add(DataGridPanel);
        Controls.Add(Splitter1);
        Controls.Add(DisciplinePage);
        Controls.Add(Panel1);
        ResumeLayout(false);
    }

    internal ObjectFrame ObjectFrame_;
}
