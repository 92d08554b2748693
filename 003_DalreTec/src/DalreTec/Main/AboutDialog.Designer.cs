using Zentevik.Controls;
using DalreTec.Base;

namespace DalreTec.Main;

partial class AboutDialog
{
    internal DPanel    Panel1;
    internal AcPictureBox ProgramIcon;
    internal AcLabel   ProductName;
    internal AcLabel   Version;
    internal AcLabel   Copyright;
    internal AcLabel   Comments;
    internal AcLabel   Label1;
    internal AcLabel   Label2;
    internal AcLabel   Label3;
    internal AcLabel   Label4;
    internal AcLabel   Label5;
    internal AcLabel   Label6;
    internal DPanel    Shape1;
    internal AcLabel   Label8;
    internal AcLabel   Label9;
    internal AcLabel   DBPathBox;
    internal AcLabel   Label10;
    internal AcButton Inf_OK => YesButton;

    /// <summary>
    /// Needed for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void BuildControls()
    {

        BuildFooter();

        SetButtons(Res.Command.OK, "", "");
        SuspendLayout();

        // 
        // AboutDialog
        // 
        ClientSize = new Size(406, 344);
        FormBorderStyle = FormBorderStyle.FixedSingle;
        Text = Res.Term.Info;
        StartPosition = FormStartPosition.CenterParent;

        // 
        // Panel1
        // 
        Panel1 = new DPanel()
        {
            Name = "Panel1",
        };
        Panel1.SetBounds(8, 8, 390, 241, BoundsSpecified.All);
        Panel1.Bordered = true;
        Panel1.TabIndex = 0;

        // 
        // ProgramIcon
        // 
        ProgramIcon = new AcPictureBox() { Name = "ProgramIcon" };
        ProgramIcon.SetBounds(8, 8, 78, 57, BoundsSpecified.All);
        ProgramIcon.Image = ImageLists.LoadPicture("dalretec.application.about.ProgramIcon");
        ProgramIcon.SizeMode = PictureBoxSizeMode.Zoom;
        // 
        // ProductName
        // 
        ProductName = new AcLabel() { Name = "ProductName" };
        ProductName.SetBounds(103, 16, 48, 15, BoundsSpecified.All);
        ProductName.AutoSize = true;
        ProductName.Text = Res.Term.Product;
        // 
        // Version
        // 
        Version = new AcLabel() { Name = "Version" };
        Version.SetBounds(103, 40, 46, 15, BoundsSpecified.All);
        Version.AutoSize = true;
        Version.Text = Res.Term.Version;
        // 
        // Copyright
        // 
        Copyright = new AcLabel() { Name = "Copyright" };
        Copyright.SetBounds(8, 75, 66, 15, BoundsSpecified.All);
        Copyright.AutoSize = true;
        Copyright.Text = Res.Term.CreatedBy;
        // 
        // Comments
        // 
        Comments = new AcLabel() { Name = "Comments" };
        Comments.SetBounds(8, 131, 48, 30, BoundsSpecified.All);
        Comments.AutoSize = true;
        Comments.Text = Res.Term.CreatedFor;
        // 
        // Label1
        // 
        Label1 = new AcLabel() { Name = "Label1" };
        Label1.SetBounds(172, 16, 205, 15, BoundsSpecified.All);
        Label1.AutoSize = false;
        Label1.Text = "DalreTec Automotive";
        // 
        // Label2
        // 
        Label2 = new AcLabel() { Name = "Label2" };
        Label2.SetBounds(172, 40, 205, 15, BoundsSpecified.All);
        Label2.AutoSize = false;
        Label2.Text = "?";
        // 
        // Label3
        // 
        Label3 = new AcLabel() { Name = "Label3" };
        Label3.SetBounds(103, 74, 274, 15, BoundsSpecified.All);
        Label3.AutoSize = false;
        Label3.Text = "developer@example.com";
        // 
        // Label4
        // 
        Label4 = new AcLabel() { Name = "Label4" };
        Label4.SetBounds(103, 126, 169, 15, BoundsSpecified.All);
        Label4.AutoSize = true;
        Label4.Text = "Example Seating Ltd. &&  Co. KG";
        // 
        // Label5
        // 
        Label5 = new AcLabel() { Name = "Label5" };
        Label5.SetBounds(103, 147, 158, 15, BoundsSpecified.All);
        Label5.AutoSize = true;
        Label5.Text = "Sample Industrial Park";
        // 
        // Label6
        // 
        Label6 = new AcLabel() { Name = "Label6" };
        Label6.SetBounds(103, 162, 104, 15, BoundsSpecified.All);
        Label6.AutoSize = true;
        Label6.Text = "D-00000 Sampletown";
        // 
        // Shape1
        // 
        Shape1 = new DPanel() { Name = "Shape1" };
        Shape1.SetBounds(8, 118, 377, 2, BoundsSpecified.All);
        // 
        // Label8
        // 
        Label8 = new AcLabel() { Name = "Label8" };
        Label8.SetBounds(8, 95, 54, 15, BoundsSpecified.All);
        Label8.AutoSize = true;
        Label8.Text = Res.Term.User;
        // 
        // Label9
        // 
        Label9 = new AcLabel() { Name = "Label9" };
        Label9.SetBounds(103, 95, 3, 15, BoundsSpecified.All);
        Label9.AutoSize = true;

        // 
        // DBPathBox
        // 
        DBPathBox = new AcLabel() { Name = "DBPathBox" };
        DBPathBox.SetBounds(103, 192, 282, 41, BoundsSpecified.All);
        DBPathBox.AutoSize = false;
        DBPathBox.AutoSize = false;
        DBPathBox.Text = "DBPathBox";
        // 
        // Label10
        // 
        Label10 = new AcLabel() { Name = "Label10" };
        Label10.SetBounds(6, 192, 80, 41, BoundsSpecified.All);
        Label10.AutoSize = false;
        Label10.AutoSize = false;
        Label10.Text = Res.Term.DatabasePath;
        // 
        // AboutDialog
        // 
        Panel1.Controls.Add(ProgramIcon);
        Panel1.Controls.Add(ProductName);
        Panel1.Controls.Add(Version);
        Panel1.Controls.Add(Copyright);
        Panel1.Controls.Add(Comments);
        Panel1.Controls.Add(Label1);
        Panel1.Controls.Add(Label2);
        Panel1.Controls.Add(Label3);
        Panel1.Controls.Add(Label4);
        Panel1.Controls.Add(Label5);
        Panel1.Controls.Add(Label6);
        Panel1.Controls.Add(Shape1);
        Panel1.Controls.Add(Label8);
        Panel1.Controls.Add(Label9);
        Panel1.Controls.Add(DBPathBox);
        Panel1.Controls.Add(Label10);
        Controls.Add(Panel1);
        FooterPanel.SendToBack();
        ResumeLayout(false);
    }
}
