using Zentevik.Controls;
using static DalreTec.Base.Res;

namespace DalreTec.Ratings;

public partial class EvaluationsDetail
{
    internal DPanel ClientPanel;
    internal TreeGrid DataGrid;
    internal DPanel HeaderPanel;
    internal AcLabel HeaderLabel;
    internal AcLabel QuantityLabel;
    internal AcEdit QuantityBox;

    private void BuildControls()
    {
        BuildFooter();

        SuspendLayout();
        ClientSize = new(931, 473);
        Text = "DalreTec Automotive";
        FormBorderStyle = FormBorderStyle.FixedDialog;
        StartPosition = FormStartPosition.CenterParent;
        KeyPreview = true;

        YesButton.Text = Command.Save;
        NoButton.Visible = false;

        ClientPanel = new() { Name = "ClientPanel" };
        ClientPanel.SetBounds(0, 42, 931, 383);
        ClientPanel.Dock = DockStyle.Fill;
        ClientPanel.Bordered = false;
        ClientPanel.Text = "ClientPanel";
        ClientPanel.ShowCaption = false;
        ClientPanel.TabIndex = 0;
        DataGrid = new() { Name = "DataGrid" };
        DataGrid.SetBounds(4, 4, 923, 375);
        DataGrid.Dock = DockStyle.Fill;
        DataGrid.TabIndex = 0;
        var p0 = new DPanel { Name = "DataGrid_Margin", Dock = DockStyle.Fill, Padding = new(4, 4, 4, 4), Bordered = false };
        p0.Width = 931;
        p0.Height = 383;
        DataGrid.Dock = DockStyle.Fill;
        p0.Controls.Add(DataGrid);
        ClientPanel.Controls.Add(p0);

        HeaderPanel = new() { Name = "HeaderPanel" };
        HeaderPanel.SetBounds(0, 0, 931, 42);
        HeaderPanel.Dock = DockStyle.Top;
        HeaderPanel.Bordered = false;
        HeaderPanel.Text = "HeaderPanel";
        HeaderPanel.ShowCaption = false;
        HeaderPanel.TabIndex = 1;
        HeaderLabel = new() { Name = "HeaderLabel" };
        HeaderLabel.SetBounds(16, 7, 146, 28);
        HeaderLabel.AutoSize = false;
        HeaderLabel.Dock = DockStyle.Fill;
        HeaderLabel.Text = Term.RatingDetails;
        HeaderLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
        QuantityLabel = new() { Name = "QuantityLabel" };
        QuantityLabel.SetBounds(623, 7, 90, 28);
        QuantityLabel.AutoSize = false;
        QuantityLabel.Dock = DockStyle.Fill;
        QuantityLabel.Text = Term.DeliveryQuantity;
        QuantityLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
        QuantityBox = new() { Name = "QuantityBox" };
        QuantityBox.SetBounds(727, 7, 197, 28);
        QuantityBox.Dock = DockStyle.Fill;
        QuantityBox.Text = "0";
        QuantityBox.TabIndex = 0;
        var p1 = new DPanel { Name = "QuantityLabel_Margin", Dock = DockStyle.Right, Padding = new(7, 7, 7, 7), Bordered = false };
        p1.Width = 104;
        p1.Height = 42;
        p1.AutoSize = true;
        p1.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        QuantityLabel.AutoSize = true;
        QuantityLabel.Margin = Padding.Empty;
        QuantityLabel.Dock = DockStyle.None;
        QuantityLabel.Location = new(7, 7);
        p1.Controls.Add(QuantityLabel);
        HeaderPanel.Controls.Add(p1);
        var p2 = new DPanel { Name = "QuantityBox_Margin", Dock = DockStyle.Right, Padding = new(7, 7, 7, 7), Bordered = false };
        p2.Width = 211;
        p2.Height = 42;
        QuantityBox.Dock = DockStyle.Fill;
        p2.Controls.Add(QuantityBox);
        HeaderPanel.Controls.Add(p2);
        var p3 = new DPanel { Name = "HeaderLabel_Margin", Dock = DockStyle.Left, Padding = new(16, 7, 7, 7), Bordered = false };
        p3.Width = 169;
        p3.Height = 42;
        p3.AutoSize = true;
        p3.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        HeaderLabel.AutoSize = true;
        HeaderLabel.Margin = Padding.Empty;
        HeaderLabel.Dock = DockStyle.None;
        HeaderLabel.Location = new(16, 7);
        p3.Controls.Add(HeaderLabel);
        HeaderPanel.Controls.Add(p3);

        Controls.Add(ClientPanel);
        FooterPanel.SendToBack();
        Controls.Add(HeaderPanel);
        ResumeLayout(false);
    }
}
