using Zentevik.Connector;
using Zentevik.Controls;
using DalreTec.Base;
using System.Drawing;
using System.Windows.Forms;

namespace DalreTec.Works;

public class SelectStationDialog : BaseDialog
{
    private int _id;
    internal ImageList ProcessImages;
    internal WorkFrame ProcessFrame_;
    internal AcEdit SearchBox;

    public bool ShowStations
    {
        get { return ProcessFrame_.ShowStations; }
        set { ProcessFrame_.ShowStations = value; }
    }

    public int StationId
    {
        get
        {
            WorkData data = ProcessFrame_.ProcessGrid.FocusedNode == null ? null : ProcessFrame_.ProcessGrid.GetNodeData(ProcessFrame_.ProcessGrid.FocusedNode) as WorkData;
            return data == null || !IsSelectable(data) ? 0 : data.Id;
        }
    }

    public string StationName
    {
        get
        {
            WorkData data = ProcessFrame_.ProcessGrid.FocusedNode == null ? null : ProcessFrame_.ProcessGrid.GetNodeData(ProcessFrame_.ProcessGrid.FocusedNode) as WorkData;
            return data == null || !IsSelectable(data) ? "" : data.Description;
        }
    }

    private static bool IsSelectable(WorkData data) =>
        data.NodeType == StationNodeType.ntArea ||
        data.NodeType == StationNodeType.ntStation ||
        data.NodeType == StationNodeType.ntRevision;

    public SelectStationDialog()
    {
        BuildControls();
        SearchBox.TextChanged += (_, _) => { ProcessFrame_.Filter = SearchBox.Text; };
        ProcessFrame_.ProcessGrid.OnChange += (_, node) => ProcessGridChange(node);
    }

    protected override void SetConnector(Connector value)
    {
        base.SetConnector(value);
        ProcessFrame_.Connector = value;
    }

    public bool Execute(int id)
    {
        _id = id;
        ProcessFrame_.Load();
        ProcessFrame_.FocusNodeById(_id);
        DialogResult result = ShowDialog();
        return result == DialogResult.Yes || result == DialogResult.OK;
    }

    private void ProcessGridChange(Zentevik.Controls.TreeGridNode node)
    {
        if (node == null)
            return;
        WorkData data = ProcessFrame_.ProcessGrid.GetNodeData(node) as WorkData;
        if (data == null)
            return;
        YesButton.Enabled = data.NodeType == StationNodeType.ntStation ||
                            (!ShowStations && data.NodeType == StationNodeType.ntArea);
    }

    private void BuildControls()
    {
        BuildFooter();
        SuspendLayout();
        ClientSize = new Size(491, 512);
        Text = Res.Term.SelectStation;
        FormBorderStyle = FormBorderStyle.FixedDialog;
        StartPosition = FormStartPosition.CenterScreen;
        YesButton.Text = Res.Command.Accept;
        YesButton.Enabled = false;
        NoButton.Visible = false;
        ProcessFrame_ = new WorkFrame() { Name = "ProcessFrame" };
        ProcessFrame_.SetBounds(0, 31, 491, 433);
        ProcessFrame_.Dock = DockStyle.Fill;
        ProcessFrame_.TabIndex = 1;
        ProcessImages = ImageLists.Load("dalretec.processes.selectstationdialog.ProcessImages");
        SearchBox = new AcEdit() { Name = "SearchBox" };
        SearchBox.SetBounds(2, 4, 487, 23);
        SearchBox.Dock = DockStyle.Fill;
        SearchBox.TabIndex = 2;
        Controls.Add(ProcessFrame_);
        FooterPanel.SendToBack();
        DPanel SearchBoxMargin = new DPanel() { Name = "SearchBox_Margin", Dock = DockStyle.Top, Padding = new Padding(2, 4, 2, 4), Bordered = false };
        SearchBoxMargin.Width = 491;
        SearchBoxMargin.Height = 31;
        SearchBox.Dock = DockStyle.Fill;
        SearchBoxMargin.Controls.Add(SearchBox);
        Controls.Add(SearchBoxMargin);
        ResumeLayout(false);
    }
}
