/*
 * Lists open inspection orders in a tree grid on the left and shows the sorting results
 * (inspection_details rows) of the focused order in a data grid on the right. Setting the
 * connector loads the list. Each focus change reloads the order row into _dataset and its details
 * into _detailSet. Context menus create, edit, close and delete orders, and create or delete
 * detail rows. Each action writes through Connector and then either updates the tree directly or
 * reloads the details. Both tables are disposed before every reload and when the form closes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using Zentevik.Connector;
using Zentevik.Controls;
using DalreTec.Base;
using DalreTec.Module;

namespace DalreTec.Inspections;

public class InspectionDialog : BaseForm
{
    private AcContextMenu _sortingPopup;
    private AcMenuItem _createSortingItem;
    private AcMenuItem _deleteSortingItem;
    private AcContextMenu _dataMenu;
    private AcMenuItem _createInspectionItem;
    private AcMenuItem _editInspectionItem;
    private AcMenuSeparator _n1;
    private AcMenuItem _deleteInspectionItem;
    private AcMenuItem _closeInspectionButton;
    private AcDataSource _detailSource;
    private AcDataSource _dataSource;
    /// <summary>
    /// Result of the focused order's query; CreateSortingClick reads company_no, size and issue_no
    /// from its first row.
    /// </summary>
    private DataTable _dataset;
    /// <summary>
    /// Detail rows bound to DetailGrid through _detailSource; DeleteSelectedDetail does nothing
    /// while this is null.
    /// </summary>
    private DataTable _detailSet;
    /// <summary>
    /// Created on first use in CreateSortingClick and reused afterwards.
    /// </summary>
    private InspectionDetailDialog _inspectionDetail;
    private CreateInspectionDialog _createInspectionDialog;
#pragma warning disable CA2213 // Disposable fields should be disposed
    internal AcDBGrid DetailGrid;
    internal DPanel HeaderPanel;
    internal AcPictureBox Image1;
    internal AcLabel Label3;
    internal DPanel ListPanel;
    internal NiceViewFrame NiceViewFrame_;
#pragma warning restore CA2213 // Disposable fields should be disposed

    public InspectionDialog()
    {
        _sortingPopup = new AcContextMenu();
        _createSortingItem = new AcMenuItem { Text = Res.Term.Create };
        _deleteSortingItem = new AcMenuItem { Text = Res.Command.Delete };
        _dataMenu = new AcContextMenu();
        _createInspectionItem = new AcMenuItem { Text = Res.Term.Create };
        _editInspectionItem = new AcMenuItem { Text = Res.Command.Edit2 };
        _n1 = new AcMenuSeparator();
        _deleteInspectionItem = new AcMenuItem { Text = Res.Command.Delete };
        _closeInspectionButton = new AcMenuItem { Text = Res.Command.Close };
        _detailSource = new AcDataSource();
        _dataSource = new AcDataSource();
        BuildControls();
        _createSortingItem.Click += CreateSortingClick;
        _deleteSortingItem.Click += DeleteSortingItemClick;
        _createInspectionItem.Click += CreateInspectionClick;
        _editInspectionItem.Click += EditInspectionItemClick;
        _deleteInspectionItem.Click += DeleteInspectionItemClick;
        _closeInspectionButton.Click += CloseInspectionButtonClick;
        _sortingPopup.Items.AddRange(new ToolStripItem[]
            { _createSortingItem, _deleteSortingItem });
        _dataMenu.Items.AddRange(new ToolStripItem[]
            { _createInspectionItem, _editInspectionItem, _n1, _deleteInspectionItem, _closeInspectionButton });
        _dataMenu.Opening += DataMenuPopup;
        // Focus changes in the tree drive every reload of the order and detail tables.
        NiceViewGrid.OnChange += (_, node) => { NiceViewFrameNiceViewGridChange(node); };
        Load += FormCreate;
        FormClosed += (_, _) => { FormDestroy(); };
    }

    public TreeGrid NiceViewGrid => NiceViewFrame_.NiceViewGrid;

    /// <summary>
    /// Null when no node is focused or the focused node carries something other than
    /// InspectionData.
    /// </summary>
    private InspectionData FocusedData => NiceViewGrid.FocusedNode?.GetData() as InspectionData;

    private CreateInspectionDialog CreateInspectionDialogInstance
    {
        get
        {
            // Built once and then reused, so it keeps the settings and connector that were current
            // at its first use.
            return _createInspectionDialog ??= new CreateInspectionDialog
            {
                SettingsFile = SettingsFile,
                Connector = Connector
            };
        }
    }

    protected override void SetConnector(Zentevik.Connector.Connector connector)
    {
        base.SetConnector(connector);
        NiceViewFrame_.Connector = connector;
        // Setting the connector reloads the list at once; LoadData only clears the tree when the
        // connector is null.
        LoadData();
    }

    protected override void SetSettingsFile(SettingsFile settingsFile)
    {
        base.SetSettingsFile(settingsFile);
        NiceViewFrame_.SettingsFile = settingsFile;
    }

    private void FormCreate(object sender, EventArgs e)
    {
        DetailGrid.DataSource = _detailSource;
        DetailGrid.AddColumn(Res.Term.Date, "date", 90);
        DetailGrid.AddColumn(Res.Term.Shift, "shift", 80);
        DetailGrid.AddColumn(Res.Term.ItemNo, "part_no", 144);
        // Quantity columns are right-aligned; "Found" shows the rejected count.
        DetailGrid.AddColumn(Res.Term.Checked, "checked", 80, "", HorizontalAlignment.Right);
        DetailGrid.AddColumn(Res.Term.Found, "rejected", 80, "", HorizontalAlignment.Right);
        DetailGrid.AddColumn(Res.Term.Batch, "reference_no", 128);
        DetailGrid.AddColumn(Res.Term.Comment, "comment", 192);
        DetailGrid.ContextMenuStrip = _sortingPopup;
        NiceViewGrid.ContextMenuStrip = _dataMenu;
        // Node captions come from GetText rather than from the data object itself.
        NiceViewFrame_.OnGetText += GetText;
    }

    private void FormDestroy()
    {
        _dataset?.Dispose();
        _detailSet?.Dispose();
    }

    private void GetText(object sender, TreeGridNode node, NiceViewType niceType, ref string text)
    {
        if (node.GetData() is not InspectionData data)
        {
            return;
        }

        // Title shows the issue number, category shows the company and comment shows the issue
        // title; any other view type gets an empty string. Nodes without InspectionData keep their
        // text unchanged.
        text = niceType switch
        {
            NiceViewType.nvTitle => data.IssueNo,
            NiceViewType.nvCategory => data.Company,
            NiceViewType.nvComment => data.Title,
            _ => ""
        };
    }

    /// <summary>
    /// Adds a top-level node (parent null). Only the media id is stored; Image stays null here.
    /// </summary>
    private void AddData(uint id, uint mediaId, DataStatus status, string issueNo, string title, string company)
    {
        var data = new InspectionData
        {
            Id = id,
            ImageId = mediaId,
            Image = null,
            IssueNo = issueNo,
            Status = status,
            Title = title,
            Company = company
        };
        NiceViewGrid.AddChild(null, data);
    }

    private void DataMenuPopup(object sender, EventArgs e)
    {
        // Edit, delete and close need a focused node; Create stays enabled at all times.
        bool enabled = NiceViewGrid.FocusedNode != null;
        _editInspectionItem.Enabled = enabled;
        _deleteInspectionItem.Enabled = enabled;
        _closeInspectionButton.Enabled = enabled;
    }

    private void DeleteInspectionItemClick(object sender, EventArgs e)
    {
        var data = FocusedData;
        if (data == null)
        {
            return;
        }

        if (!Connector.UserHasRights(ModuleId.miIssues, ModuleRights.mrManager, true))
        {
            return;
        }

        // A null count is treated as 0. With, for example, three detail rows for the issue, the
        // error is shown and nothing is deleted.
        long checkCount = Convert.ToInt64(Connector.GetCount("*", "inspection_details",
            "issue_no = " + Connector.VarToSql(data.IssueNo)) ?? 0);
        if (checkCount > 0)
        {
            Dialogs.DX_ShowError(Res.Message.DeletionNotPossibleSortingResults);
            return;
        }

        if (Dialogs.DX_ShowExclamation(Res.Message.ThisDeletesTheInspectionOrder) != DialogResult.Yes)
        {
            return;
        }

        // The row is matched by issue_no rather than by id.
        Connector.DoDeleteSql("inspections", ["issue_no"], [data.IssueNo]);
        // BeginUpdate/EndUpdate sit in try/finally so the grid resumes painting even if DeleteNode
        // throws.
        NiceViewGrid.BeginUpdate();
        try
        {
            NiceViewGrid.DeleteNode(NiceViewGrid.FocusedNode);
        }
        finally
        {
            NiceViewGrid.EndUpdate();
        }
    }

    private void DeleteSortingItemClick(object sender, EventArgs e)
    {
        // Deleting a detail row needs manager rights on the issues module and a confirmation.
        if (!Connector.UserHasRights(ModuleId.miIssues, ModuleRights.mrManager, true))
        {
            return;
        }

        if (Dialogs.DX_ShowExclamation(Res.Term.DeleteEntry) == DialogResult.Yes)
        {
            DeleteSelectedDetail();
        }
    }

    private void DeleteSelectedDetail()
    {
        // Works on the detail grid's current row, read through its bound DataRowView.
        if (DetailGrid.CurrentRow?.DataBoundItem is not DataRowView row || _detailSet == null)
        {
            return;
        }

        var id = Convert.ToUInt32(row.Row["id"]);
        Connector.DoDeleteSql("inspection_details", ["id"], [id]);
        // No argument is passed, so the reload uses the focused order's issue number.
        RefreshDetail();
    }

    private void EditInspectionItemClick(object sender, EventArgs e)
    {
        var data = FocusedData;
        if (data == null)
        {
            return;
        }

        if (CreateInspectionDialogInstance.Execute(data.Id))
        {
            // Only size, frequency, description and comment are written. None of them appears in
            // the tree node, so the node is left as it is.
            Connector.DoUpdate("inspections", ["size", "frequency", "description", "comment"],
                [
                    CreateInspectionDialogInstance.SampleSize, CreateInspectionDialogInstance.SampleFrequency,
                    CreateInspectionDialogInstance.Description, CreateInspectionDialogInstance.Comment
                ], "(id = " + Connector.VarToSql(data.Id) + ")");
        }
    }

    private void CreateInspectionClick(object sender, EventArgs e)
    {
        // Passing 0 asks the dialog for a new order rather than an existing id.
        if (!CreateInspectionDialogInstance.Execute(0u))
        {
            return;
        }

        Connector.DoInsert("inspections", ["issue_no", "status", "size", "frequency", "description", "comment"], [
            CreateInspectionDialogInstance.IssueNo, 1, CreateInspectionDialogInstance.SampleSize,
            CreateInspectionDialogInstance.SampleFrequency, CreateInspectionDialogInstance.Description,
            CreateInspectionDialogInstance.Comment
        ]);
        NiceViewGrid.BeginUpdate();
        try
        {
            // The new id is read from GetLastAutoIncValue straight after the insert, so no other
            // insert may run on the connection between the two calls.
            AddData((uint)Connector.GetLastAutoIncValue(), CreateInspectionDialogInstance.MediaId,
                DataStatus.dsOpened, CreateInspectionDialogInstance.IssueNo, CreateInspectionDialogInstance.IssueTitle,
                CreateInspectionDialogInstance.Company);
        }
        finally
        {
            NiceViewGrid.EndUpdate();
        }
    }

    private void CreateSortingClick(object sender, EventArgs e)
    {
        // Needs a focused order whose query returned rows; before the first focus change _dataset
        // is null.
        if (_dataset == null || _dataset.Rows.Count == 0)
        {
            return;
        }

        _inspectionDetail ??= new InspectionDetailDialog
        {
            Connector = Connector
        };
        try
        {
            // Company and sample size come from the first row of the focused order and are handed
            // to the detail dialog.
            var companyNo = Convert.ToString(_dataset?.Rows[0]["company_no"]) ?? "";
            var size = Convert.ToInt32(_dataset?.Rows[0]["size"] ?? 0);
            if (_inspectionDetail.Execute(companyNo, size))
            {
                Connector.DoInsert("inspection_details",
                    ["issue_no", "date", "part_no", "shift", "reference_no", "checked", "rejected", "comment"],
                    [
                        _dataset?.Rows[0]["issue_no"], _inspectionDetail.GetDate(), _inspectionDetail.GetPartNo(),
                        _inspectionDetail.GetShiftNo(), _inspectionDetail.GetReferenceNo(),
                        _inspectionDetail.GetQuantityChecked(), _inspectionDetail.GetQuantityNOK(),
                        _inspectionDetail.GetComment()
                    ]);
            }
        }
        finally
        {
            // The details are reloaded in finally, so the grid is refreshed whether the dialog was
            // cancelled, the insert succeeded or the insert threw.
            RefreshDetail();
        }
    }

    private void LoadData()
    {
        NiceViewGrid.Clear();
        if (Connector == null)
        {
            return;
        }

        // Only orders whose status equals dsOpened are listed, joined to their issue for the media
        // id and title and to the company for its name.
        var ds =
            Connector.OpenQuery(
                "SELECT inspections.*, issues.media_id, issues.title, issues.company_no, companies.name AS company_name FROM inspections LEFT JOIN issues ON inspections.issue_no = issues.no LEFT JOIN companies ON issues.company_no = companies.no WHERE (inspections.status = " +
                Connector.VarToSql((int)DataStatus.dsOpened) + ");");

        NiceViewGrid.BeginUpdate();
        try
        {
            foreach (DataRow row in ds.Rows)
            {
                // A missing media id becomes 0 and null text fields become empty strings, so every
                // node gets usable values.
                AddData(Convert.ToUInt32(row["id"]), row["media_id"] is DBNull ? 0u : Convert.ToUInt32(row["media_id"]),
                    (DataStatus)Convert.ToInt32(row["status"]), Convert.ToString(row["issue_no"]) ?? "",
                    Convert.ToString(row["title"]) ?? "", Convert.ToString(row["company_name"]) ?? "");
            }
        }
        finally
        {
            NiceViewGrid.EndUpdate();
        }
        // Focuses the first node after the load; when the query returned no rows, the value passed
        // is whatever GetFirst returns for an empty grid.
        NiceViewGrid.FocusedNode = NiceViewGrid.GetFirst();
    }

    private void NiceViewFrameNiceViewGridChange(TreeGridNode node)
    {
        if (node?.GetData() is not InspectionData data)
        {
            return;
        }

        // The previous table is disposed before being replaced, so only one order table is held at
        // a time.
        _dataset?.Dispose();
        _dataset = Connector.OpenQuery("SELECT inspections.*, issues.title, issues.company_no FROM inspections " +
                                       "LEFT JOIN issues ON inspections.issue_no = issues.no " +
                                       "WHERE (issue_no = " + Connector.VarToSql(data.IssueNo) + ")");
        _dataSource.Table = _dataset;
        _dataSource.Refresh();
        // The issue number is passed explicitly so the reload does not rely on the focused node.
        RefreshDetail(data.IssueNo);
    }

    private void RefreshDetail(string issueNo = null)
    {
        // Without an argument the focused order supplies the issue number; with no focused order
        // the current details stay as they are.
        if (issueNo == null)
        {
            var data = FocusedData;
            if (data == null)
            {
                return;
            }

            issueNo = data.IssueNo;
        }

        _detailSet?.Dispose();
        // Details are sorted newest date first.
        _detailSet = Connector.OpenQuery(
            "SELECT * FROM inspection_details WHERE (issue_no = " + Connector.VarToSql(issueNo) +
            ") ORDER BY inspection_details.date DESC");
        _detailSource.Table = _detailSet;
        _detailSource.Refresh();
    }

    private void CloseInspectionButtonClick(object sender, EventArgs e)
    {
        // Only orders with a status below dsClosed can be closed.
        if (FocusedData is not { } data || data.Status >= DataStatus.dsClosed)
        {
            return;
        }

        if (!Connector.UserHasRights(ModuleId.miIssues, ModuleRights.mrManager, true))
        {
            return;
        }

        if (Dialogs.DX_ShowExclamation(Res.Message.ThisEndsTheInspectionAre) != DialogResult.Yes)
        {
            return;
        }

        Connector.DoUpdate("inspections", ["status"], [(int)DataStatus.dsClosed], "id = " + Connector.VarToSql(data.Id));
        // The node is removed because LoadData lists only orders with status dsOpened.
        NiceViewGrid.DeleteNode(NiceViewGrid.FocusedNode);
    }

    private void BuildControls()
    {
        AutoScaleDimensions = new SizeF(96F, 96F);
        AutoScaleMode = AutoScaleMode.Dpi;
        SuspendLayout();
        ClientSize = new Size(820, 502);
        Text = Res.Term.Inspections;
        DetailGrid = new AcDBGrid { Name = "DetailGrid" };
        DetailGrid.SetBounds(313, 81, 507, 421);
        DetailGrid.Dock = DockStyle.Fill;
        DetailGrid.Font = new Font(Font.FontFamily, 9F, FontStyle.Regular, GraphicsUnit.Point);
        DetailGrid.ColumnHeadersVisible = true;
        DetailGrid.TabIndex = 0;
        HeaderPanel = new DPanel { Name = "HeaderPanel" };
        HeaderPanel.SetBounds(0, 0, 820, 81);
        HeaderPanel.Dock = DockStyle.Top;
        HeaderPanel.Text = "HeaderPanel";
        HeaderPanel.ShowCaption = false;
        HeaderPanel.TabIndex = 1;
        Image1 = new AcPictureBox { Name = "Image1" };
        Image1.SetBounds(8, 8, 41, 57);
        Image1.Image = ImageLists.LoadPicture("dalretec.inspections.main.Image1");
        Image1.SizeMode = PictureBoxSizeMode.Zoom;
        Label3 = new AcLabel { Name = "Label3" };
        Label3.SetBounds(55, 8, 121, 29);
        Label3.AutoSize = true;
        Label3.Font = new Font(Font.FontFamily, 18F, FontStyle.Bold, GraphicsUnit.Point);
        Label3.Text = Res.Term.Inspections;
        HeaderPanel.Controls.Add(Image1);
        HeaderPanel.Controls.Add(Label3);
        ListPanel = new DPanel { Name = "ListPanel" };
        ListPanel.SetBounds(0, 81, 305, 421);
        ListPanel.Dock = DockStyle.Left;
        ListPanel.Text = "ListPanel";
        ListPanel.ShowCaption = false;
        ListPanel.TabIndex = 2;
        NiceViewFrame_ = new NiceViewFrame { Name = "NiceViewFrame" };
        NiceViewFrame_.SetBounds(0, 0, 404, 518);
        NiceViewFrame_.TabIndex = 0;
        ListPanel.Controls.Add(NiceViewFrame_);
        // Wraps the detail grid so the 8-pixel left padding separates it from the list panel.
        var DetailGrid_Margin = new DPanel
        {
            Name = "DetailGrid_Margin",
            Dock = DockStyle.Fill,
            Padding = new Padding(8, 0, 0, 0),
            Bordered = false,
            Width = 515,
            Height = 421
        };
        DetailGrid.Dock = DockStyle.Fill;
        DetailGrid_Margin.Controls.Add(DetailGrid);
        // WinForms docks from the last added control backwards. The header therefore takes the top
        // first, the list panel the left side next, and the wrapped grid fills what is left.
        Controls.Add(DetailGrid_Margin);
        Controls.Add(ListPanel);
        Controls.Add(HeaderPanel);
        ResumeLayout(false);
    }
}
