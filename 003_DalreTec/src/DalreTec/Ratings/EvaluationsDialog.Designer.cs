using Zentevik.Controls;
using static DalreTec.Base.Res;

namespace DalreTec.Ratings;

public partial class EvaluationsDialog
{
    internal DPanel HeaderPanel;
    internal AcLabel CustomerLabel;
    internal AcComboBox CustomerBox;
    internal AcComboBox RatingBox;
    internal AcLabel InfoLabel;
    internal AcButton RefreshButton;
    internal AcButton CompleteButton;
    internal AcLabel DateFromLabel;
    internal AcDatePicker DateFromBox;
    internal AcLabel DateToLabel;
    internal AcDatePicker DateToBox;
    internal AcButton NewButton;
    internal AcPageControl RatingPage;
    internal AcTabPage MainPage;
    internal AcTabPage RejectsPage;
    internal AcTabPage PenaltiesPage;
    internal TreeGrid MainGrid;
    internal TreeGrid RejectsGrid;
    internal TreeGrid PenaltiesGrid;

    private void BuildControls()
    {
        BuildFooter();
        SetButtons(Command.Close, "");

        SuspendLayout();
        ClientSize = new(1000, 600);
        Text = Command.SupplierRating;
        FormBorderStyle = FormBorderStyle.Sizable;
        StartPosition = FormStartPosition.CenterParent;
        MinimizeBox = false;

        HeaderPanel = new() { Name = "HeaderPanel" };
        HeaderPanel.SetBounds(0, 0, 1000, 78);
        HeaderPanel.Dock = DockStyle.Top;
        HeaderPanel.Bordered = false;
        HeaderPanel.ShowCaption = false;
        HeaderPanel.TabIndex = 0;

        CustomerLabel = new() { Name = "CustomerLabel" };
        CustomerLabel.SetBounds(12, 12, 100, 15);
        CustomerLabel.Text = Term.Customer;
        CustomerBox = new() { Name = "CustomerBox" };
        CustomerBox.SetBounds(120, 9, 220, 23);
        CustomerBox.ItemKind = ItemKind.ikNameValue;
        CustomerBox.TabIndex = 0;
        RatingBox = new() { Name = "RatingBox" };
        RatingBox.SetBounds(352, 9, 260, 23);
        RatingBox.ItemKind = ItemKind.ikNameValue;
        RatingBox.TabIndex = 1;
        InfoLabel = new() { Name = "InfoLabel" };
        InfoLabel.SetBounds(624, 12, 200, 15);
        InfoLabel.AutoSize = false;
        InfoLabel.Text = Term.NoRatingAvailable;

        RefreshButton = new() { Name = "RefreshButton" };
        RefreshButton.SetBounds(760, 40, 112, 30);
        RefreshButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
        RefreshButton.Text = Command.Refresh;
        RefreshButton.TabIndex = 5;
        CompleteButton = new() { Name = "CompleteButton" };
        CompleteButton.SetBounds(878, 40, 112, 30);
        CompleteButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
        CompleteButton.Text = Term.Complete;
        CompleteButton.TabIndex = 6;

        DateFromLabel = new() { Name = "DateFromLabel" };
        DateFromLabel.SetBounds(12, 47, 100, 15);
        DateFromLabel.Text = Term.DateFrom;
        DateFromBox = new() { Name = "DateFromBox" };
        DateFromBox.SetBounds(120, 44, 120, 23);
        DateFromBox.TabIndex = 2;
        DateToLabel = new() { Name = "DateToLabel" };
        DateToLabel.SetBounds(252, 47, 90, 15);
        DateToLabel.Text = Term.DateTo;
        DateToBox = new() { Name = "DateToBox" };
        DateToBox.SetBounds(352, 44, 120, 23);
        DateToBox.TabIndex = 3;
        NewButton = new() { Name = "NewButton" };
        NewButton.SetBounds(484, 40, 128, 30);
        NewButton.Text = Command.New;
        NewButton.TabIndex = 4;

        HeaderPanel.Controls.AddRange([CustomerLabel, CustomerBox, RatingBox, InfoLabel, RefreshButton, CompleteButton,
            DateFromLabel, DateFromBox, DateToLabel, DateToBox, NewButton]);

        RatingPage = new() { Name = "RatingPage" };
        RatingPage.SetBounds(0, 78, 1000, 474);
        RatingPage.Dock = DockStyle.Fill;
        RatingPage.TabIndex = 1;
        MainPage = new(Term.General) { Name = "MainPage" };
        RejectsPage = new(Term.Complaints) { Name = "RejectsPage" };
        PenaltiesPage = new(Command.Disciplines) { Name = "PenaltiesPage" };
        MainGrid = new() { Name = "MainGrid", Dock = DockStyle.Fill };
        RejectsGrid = new() { Name = "RejectsGrid", Dock = DockStyle.Fill };
        PenaltiesGrid = new() { Name = "PenaltiesGrid", Dock = DockStyle.Fill };
        MainPage.Controls.Add(MainGrid);
        RejectsPage.Controls.Add(RejectsGrid);
        PenaltiesPage.Controls.Add(PenaltiesGrid);
        RatingPage.TabPages.AddRange([MainPage, RejectsPage, PenaltiesPage]);

        Controls.Add(RatingPage);
        FooterPanel.SendToBack();
        Controls.Add(HeaderPanel);
        ResumeLayout(false);
    }
}
