using Zentevik.Controls;
using DalreTec.Base;

namespace DalreTec.Main;

partial class Logbook
{
    internal DPanel HeaderPanel;
    internal AcButton bxAddLog;
    internal AcTablePanel GridPanel1;
    internal AcCalendar bxDate;
    internal DPanel pnBrowser;
    internal AcTreeView bxArea;

    /// <summary>
    /// Needed for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void BuildControls()
    {
        BuildFooter();

        SuspendLayout();

        //
        // Logbook
        //
        ClientSize = new Size(799, 500);
        Text = Res.Command.LogBook;
        FormBorderStyle = FormBorderStyle.FixedSingle;
        StartPosition = FormStartPosition.CenterParent;

        // override base footer labels (has Yes/No/Cancel)
        YesButton.Text = Res.Command.Close;
        CancelButton.Visible = false;
        NoButton.Visible = false;

        //
        // Header panel  (Windows-default look via DPanel)
        //
        HeaderPanel = new DPanel { Name = "HeaderPanel" };
        HeaderPanel.SetBounds(0, 0, 799, 39, BoundsSpecified.All);
        HeaderPanel.Dock = DockStyle.Top;
        HeaderPanel.Bordered = false;
        HeaderPanel.ShowCaption = false;
        HeaderPanel.TabIndex = 0;
        // [+] button at right end
        bxAddLog = new AcButton { Name = "bxAddLog" };
        bxAddLog.SetBounds(761, 4, 30, 31, BoundsSpecified.All);
        bxAddLog.Dock = DockStyle.Fill;
        bxAddLog.Text = "+";
        bxAddLog.TabIndex = 0;
        var btn_Margin = new DPanel { Name = "bxAddLog_Margin", Dock = DockStyle.Right, Padding = new Padding(4, 4, 8, 4), Bordered = false };
        btn_Margin.Width = 30 + btn_Margin.Padding.Horizontal;
        btn_Margin.Height = 39;
        bxAddLog.Dock = DockStyle.Fill;
        btn_Margin.Controls.Add(bxAddLog);
        HeaderPanel.Controls.Add(btn_Margin);

        //
        // max. gridpanel
        //
        GridPanel1 = new AcTablePanel { Name = "GridPanel1" };
        GridPanel1.SetBounds(0, 39, 799, 413, BoundsSpecified.All);
        GridPanel1.Dock = DockStyle.Fill;
        GridPanel1.Text = "GridPanel1";
        GridPanel1.TabIndex = 1;
        //
        // bxDate
        //
        bxDate = new AcCalendar { Name = "bxDate" };
        bxDate.SetBounds(9, 9, 248, 228, BoundsSpecified.All);
        bxDate.Dock = DockStyle.Fill;
        bxDate.TabIndex = 0;
        //
        // pnBrowser
        //
        pnBrowser = new DPanel { Name = "pnBrowser" };
        pnBrowser.SetBounds(265, 9, 525, 395, BoundsSpecified.All);
        pnBrowser.Dock = DockStyle.Fill;
        pnBrowser.Bordered = false;
        pnBrowser.Text = "pnBrowser";
        pnBrowser.ShowCaption = false;
        pnBrowser.TabIndex = 1;
        //
        // bxArea
        //
        bxArea = new AcTreeView { Name = "bxArea" };
        bxArea.SetBounds(9, 245, 248, 159, BoundsSpecified.All);
        bxArea.Dock = DockStyle.Fill;
        bxArea.TabIndex = 2;

        var bxArea_Margin = new DPanel { Name = "bxArea_Margin", Dock = DockStyle.Fill, Padding = new Padding(8, 4, 4, 8), Bordered = false };
        bxArea_Margin.Width = 248 + bxArea_Margin.Padding.Horizontal;
        bxArea_Margin.Height = 159 + bxArea_Margin.Padding.Vertical;
        bxArea.Dock = DockStyle.Fill;
        bxArea_Margin.Controls.Add(bxArea);
        GridPanel1.Controls.Add(bxArea_Margin);

        var bxBrowser_margin = new DPanel { Name = "pnBrowser_Margin", Dock = DockStyle.Fill, Padding = new Padding(4, 8, 8, 8), Bordered = false };
        bxBrowser_margin.Width = 525 + bxBrowser_margin.Padding.Horizontal;
        bxBrowser_margin.Height = 395 + bxBrowser_margin.Padding.Vertical;
        pnBrowser.Dock = DockStyle.Fill;
        bxBrowser_margin.Controls.Add(pnBrowser);
        GridPanel1.Controls.Add(bxBrowser_margin);

        var bxDate_Margin = new DPanel { Name = "bxDate_Margin", Dock = DockStyle.Fill, Padding = new Padding(8, 8, 4, 4), Bordered = false };
        bxDate_Margin.Width = 248 + bxDate_Margin.Padding.Horizontal;
        bxDate_Margin.Height = 228 + bxDate_Margin.Padding.Vertical;
        bxDate.Dock = DockStyle.Fill;
        bxDate_Margin.Controls.Add(bxDate);
        GridPanel1.Controls.Add(bxDate_Margin);

        //  add to form: GridPanel fills remaining area below header, footer at bottom
        Controls.Add(GridPanel1);
        FooterPanel.SendToBack();
        Controls.Add(HeaderPanel);

        ResumeLayout(false);
    }

    private void PlaceInGrid(string name, int col, int row, int rowSpan = 1)
    {
        var c = GridPanel1.Controls.Find(name, false).FirstOrDefault();
        if (c is null) return;
        GridPanel1.SetCellPosition(c, new(col, row));
        GridPanel1.SetRowSpan(c, rowSpan);
        c.Dock = DockStyle.Fill;
    }
}
