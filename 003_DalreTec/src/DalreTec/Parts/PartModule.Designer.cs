namespace DalreTec.Parts
{
    using System.Drawing;
    using System.Windows.Forms;
    using Zentevik.Controls;
    using DalreTec.Base;
    using static DalreTec.Base.Res;
    using DalreTec.Module;

    partial class PartModule
    {
        internal ImageList ModuleImages;

        internal DCategoryPanel CategoryPanel1;

        internal AcDBMemo DBMemo1;

        internal DCategoryPanel HistorySheet;

        internal AcDBGrid HistoryGrid;

        internal DCategoryPanel CompanySheet;

        internal AcDBGrid CompanyGrid;

        internal AcCheckBox ShowOnlyActiveCompaniesBox;

        internal DPanel CompanyPanel;

        internal AcLabel Label8;

        internal AcLabel Label9;

        internal AcLabel Label11;

        internal AcLabel Label12;

        internal AcLabel Label15;

        internal AcLabel Label17;

        internal AcLabel Label14;

        internal AcLabel Label16;

        internal AcLabel Label2;

        internal AcDBEdit CompanyNoBox;

        internal AcDBEdit CompanyPriceBox;

        internal AcDBEdit CompanyDescBox;

        internal AcDBEdit SignedRevBox;

        internal AcDBDatePicker DateSignedBox;

        internal AcDBComboBox CompanyStatusBox;

        internal AcDBComboBox CompanyTypeBox;

        internal AcDBDatePicker DateRecertifiedBox;

        internal AcDBCheckBox RequalRequiredBox;

        internal AcDBCheckBox CompanyActiveBox;

        internal AcDBEdit PurchaseNoBox;

        internal DCategoryPanel MainEditor;

        internal AcLabel NoLabel;

        internal AcLabel NameLabel;

        internal AcLabel Label1;

        internal AcLabel Band;

        internal AcLabel Label13;

        internal AcLabel Label6;

        internal AcLabel Label7;

        internal AcLabel SuffixLabel;

        internal AcDBEdit NoBox;

        internal AcDBEdit NameBox;

        internal AcDBEdit RevisionBox;

        internal AcDBComboBox CategoryBox;

        internal AcDBComboBox GroupBox;

        internal AcDBEdit LocationBox;

        internal AcDBGrid ProgramGrid;

        internal AcButton RemoveProgramButton;

        internal AcButton InsertProgramButton;

        internal AcDBEdit SuffixBox;

        internal AcButton CopyPartNoButton;

        internal ImageList ImageList;

        internal ImageList ImageLst;

        private void BuildControls()
        {
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.SuspendLayout();
            this.ClientSize = new System.Drawing.Size(906, 505);
            this.Text = Term.Item;
            this.ModuleImages = ImageLists.Load("dalretec.parts.main.ModuleImages");
            this.ClientPanel = new DPanel { Name = "ClientPanel" };
            this.ClientPanel.SetBounds(0, 42, 906, 463);
            this.ClientPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ClientPanel.TabIndex = 0;
            this.ClientPanel.Text = "ClientPanel";
            this.DataSplitter = new AcSplitter { Name = "DataSplitter" };
            this.DataSplitter.SetBounds(1, 230, 904, 7);
            this.DataSplitter.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.DataSplitter.Height = 7;
            this.EditorPage = new DCategoryGroup { Name = "EditorPage" };
            this.EditorPage.SetBounds(1, 237, 904, 225);
            this.EditorPage.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.EditorPage.HeaderHeight = 36;
            this.EditorPage.TabIndex = 0;
            this.CategoryPanel1 = new DCategoryPanel { Name = "CategoryPanel1" };
            this.CategoryPanel1.Order = 23;
            this.CategoryPanel1.ExpandedHeight = 200;
            this.CategoryPanel1.Text = Term.Info;
            this.CategoryPanel1.TabIndex = 0;
            this.DBMemo1 = new AcDBMemo { Name = "DBMemo1" };
            this.DBMemo1.SetBounds(3, 3, 877, 156);
            this.DBMemo1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.DBMemo1.DataField = "comment";
            this.DBMemo1.AccessibleDescription = "EditorSource";
            this.DBMemo1.TabIndex = 0;
            var DBMemo1_Margin = new DPanel { Name="DBMemo1_Margin", Dock=DockStyle.Fill, Padding=new Padding(3, 3, 3, 3), Bordered=false }; DBMemo1_Margin.Width=883; DBMemo1_Margin.Height=162; this.DBMemo1.Dock=DockStyle.Fill; DBMemo1_Margin.Controls.Add(this.DBMemo1); this.CategoryPanel1.Body.Controls.Add(DBMemo1_Margin);
            this.HistorySheet = new DCategoryPanel { Name = "HistorySheet" };
            this.HistorySheet.Order = -177;
            this.HistorySheet.ExpandedHeight = 200;
            this.HistorySheet.Text = Term.Resume;
            this.HistorySheet.TabIndex = 1;
            this.HistoryGrid = new AcDBGrid { Name = "HistoryGrid" };
            this.HistoryGrid.SetBounds(8, 8, 867, 146);
            this.HistoryGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.HistoryGrid.Font = new Font(this.Font.FontFamily, 9F, FontStyle.Regular, GraphicsUnit.Point);
            this.HistoryGrid.TabIndex = 0;
            var HistoryGrid_Margin = new DPanel { Name="HistoryGrid_Margin", Dock=DockStyle.Fill, Padding=new Padding(8, 8, 8, 8), Bordered=false }; HistoryGrid_Margin.Width=883; HistoryGrid_Margin.Height=162; this.HistoryGrid.Dock=DockStyle.Fill; HistoryGrid_Margin.Controls.Add(this.HistoryGrid); this.HistorySheet.Body.Controls.Add(HistoryGrid_Margin);
            this.CompanySheet = new DCategoryPanel { Name = "CompanySheet" };
            this.CompanySheet.Order = -448;
            this.CompanySheet.ExpandedHeight = 271;
            this.CompanySheet.Text = Term.Companies;
            this.CompanySheet.TabIndex = 2;
            this.CompanyGrid = new AcDBGrid { Name = "CompanyGrid" };
            this.CompanyGrid.SetBounds(13, 11, 270, 183);
            this.CompanyGrid.TabIndex = 0;
            this.ShowOnlyActiveCompaniesBox = new AcCheckBox { Name = "ShowOnlyActiveCompaniesBox" };
            this.ShowOnlyActiveCompaniesBox.SetBounds(13, 205, 180, 17);
            this.ShowOnlyActiveCompaniesBox.Text = Term.ShowActiveOnly;
            this.ShowOnlyActiveCompaniesBox.TabIndex = 1;
            this.CompanyPanel = new DPanel { Name = "CompanyPanel" };
            this.CompanyPanel.SetBounds(283, 10, 704, 228);
            this.CompanyPanel.Bordered = false;
            this.CompanyPanel.Text = "CompanyPanel";
            this.CompanyPanel.ShowCaption = false;
            this.CompanyPanel.TabIndex = 2;
            this.Label8 = new AcLabel { Name = "Label8" };
            this.Label8.SetBounds(8, 3, 95, 15);
            this.Label8.AutoSize = true;
            this.Label8.Text = Term.ExternalItemNo;
            this.Label9 = new AcLabel { Name = "Label9" };
            this.Label9.SetBounds(193, 3, 29, 15);
            this.Label9.AutoSize = true;
            this.Label9.Text = Term.Price;
            this.Label11 = new AcLabel { Name = "Label11" };
            this.Label11.SetBounds(8, 59, 151, 15);
            this.Label11.AutoSize = true;
            this.Label11.Text = Term.ExternalItemName;
            this.Label12 = new AcLabel { Name = "Label12" };
            this.Label12.SetBounds(8, 115, 35, 15);
            this.Label12.AutoSize = true;
            this.Label12.Text = Term.Status;
            this.Label15 = new AcLabel { Name = "Label15" };
            this.Label15.SetBounds(194, 115, 91, 15);
            this.Label15.AutoSize = true;
            this.Label15.Text = Term.ReleasedOn;
            this.Label17 = new AcLabel { Name = "Label17" };
            this.Label17.SetBounds(387, 115, 85, 15);
            this.Label17.AutoSize = true;
            this.Label17.Text = Term.ReleaseStatus;
            this.Label14 = new AcLabel { Name = "Label14" };
            this.Label14.SetBounds(8, 171, 18, 15);
            this.Label14.AutoSize = true;
            this.Label14.Text = Term.Type2;
            this.Label16 = new AcLabel { Name = "Label16" };
            this.Label16.SetBounds(194, 171, 92, 15);
            this.Label16.AutoSize = true;
            this.Label16.Text = Term.RequalifiedOn;
            this.Label2 = new AcLabel { Name = "Label2" };
            this.Label2.SetBounds(387, 3, 71, 15);
            this.Label2.AutoSize = true;
            this.Label2.Text = Term.PurchaseNr;
            this.CompanyNoBox = new AcDBEdit { Name = "CompanyNoBox" };
            this.CompanyNoBox.SetBounds(8, 24, 168, 23);
            this.CompanyNoBox.DataField = "ext_part_no";
            this.CompanyNoBox.AccessibleDescription = "CompanySource";
            this.CompanyNoBox.TabIndex = 0;
            this.CompanyPriceBox = new AcDBEdit { Name = "CompanyPriceBox" };
            this.CompanyPriceBox.SetBounds(193, 24, 168, 23);
            this.CompanyPriceBox.DataField = "price";
            this.CompanyPriceBox.AccessibleDescription = "CompanySource";
            this.CompanyPriceBox.TabIndex = 1;
            this.CompanyDescBox = new AcDBEdit { Name = "CompanyDescBox" };
            this.CompanyDescBox.SetBounds(11, 80, 545, 23);
            this.CompanyDescBox.DataField = "part_name";
            this.CompanyDescBox.AccessibleDescription = "CompanySource";
            this.CompanyDescBox.TabIndex = 2;
            this.SignedRevBox = new AcDBEdit { Name = "SignedRevBox" };
            this.SignedRevBox.SetBounds(387, 136, 168, 23);
            this.SignedRevBox.DataField = "revision";
            this.SignedRevBox.AccessibleDescription = "CompanySource";
            this.SignedRevBox.TabIndex = 3;
            this.DateSignedBox = new AcDBDatePicker { Name = "DateSignedBox" };
            this.DateSignedBox.SetBounds(194, 136, 167, 23);
            this.DateSignedBox.DataField = "release_date";
            this.DateSignedBox.AccessibleDescription = "CompanySource";
            this.DateSignedBox.TabIndex = 4;
            this.CompanyStatusBox = new AcDBComboBox { Name = "CompanyStatusBox" };
            this.CompanyStatusBox.SetBounds(8, 136, 168, 23);
            this.CompanyStatusBox.ItemKind = ItemKind.ikNameValue;
            this.CompanyStatusBox.DataField = "status";
            this.CompanyStatusBox.AccessibleDescription = "CompanySource";
            this.CompanyStatusBox.TabIndex = 5;
            this.CompanyTypeBox = new AcDBComboBox { Name = "CompanyTypeBox" };
            this.CompanyTypeBox.SetBounds(8, 192, 168, 23);
            this.CompanyTypeBox.ItemKind = ItemKind.ikNameValue;
            this.CompanyTypeBox.DataField = "relation";
            this.CompanyTypeBox.AccessibleDescription = "CompanySource";
            this.CompanyTypeBox.TabIndex = 6;
            this.DateRecertifiedBox = new AcDBDatePicker { Name = "DateRecertifiedBox" };
            this.DateRecertifiedBox.SetBounds(194, 192, 167, 23);
            this.DateRecertifiedBox.DataField = "validation_date";
            this.DateRecertifiedBox.AccessibleDescription = "CompanySource";
            this.DateRecertifiedBox.TabIndex = 7;
            this.RequalRequiredBox = new AcDBCheckBox { Name = "RequalRequiredBox" };
            this.RequalRequiredBox.SetBounds(387, 169, 248, 17);
            this.RequalRequiredBox.Text = Term.QualificationRequired;
            this.RequalRequiredBox.DataField = "release_required";
            this.RequalRequiredBox.AccessibleDescription = "CompanySource";
            this.CompanyActiveBox = new AcDBCheckBox { Name = "CompanyActiveBox" };
            this.CompanyActiveBox.SetBounds(387, 192, 248, 17);
            this.CompanyActiveBox.Text = Term.Active;
            this.CompanyActiveBox.DataField = "active";
            this.CompanyActiveBox.AccessibleDescription = "CompanySource";
            this.PurchaseNoBox = new AcDBEdit { Name = "PurchaseNoBox" };
            this.PurchaseNoBox.SetBounds(387, 24, 168, 23);
            this.PurchaseNoBox.DataField = "purchase_no";
            this.PurchaseNoBox.AccessibleDescription = "CompanySource";
            this.PurchaseNoBox.TabIndex = 10;
            this.CompanyPanel.Controls.Add(this.Label8);
            this.CompanyPanel.Controls.Add(this.Label9);
            this.CompanyPanel.Controls.Add(this.Label11);
            this.CompanyPanel.Controls.Add(this.Label12);
            this.CompanyPanel.Controls.Add(this.Label15);
            this.CompanyPanel.Controls.Add(this.Label17);
            this.CompanyPanel.Controls.Add(this.Label14);
            this.CompanyPanel.Controls.Add(this.Label16);
            this.CompanyPanel.Controls.Add(this.Label2);
            this.CompanyPanel.Controls.Add(this.CompanyNoBox);
            this.CompanyPanel.Controls.Add(this.CompanyPriceBox);
            this.CompanyPanel.Controls.Add(this.CompanyDescBox);
            this.CompanyPanel.Controls.Add(this.SignedRevBox);
            this.CompanyPanel.Controls.Add(this.DateSignedBox);
            this.CompanyPanel.Controls.Add(this.CompanyStatusBox);
            this.CompanyPanel.Controls.Add(this.CompanyTypeBox);
            this.CompanyPanel.Controls.Add(this.DateRecertifiedBox);
            this.CompanyPanel.Controls.Add(this.RequalRequiredBox);
            this.CompanyPanel.Controls.Add(this.CompanyActiveBox);
            this.CompanyPanel.Controls.Add(this.PurchaseNoBox);
            this.CompanySheet.Body.Controls.Add(this.CompanyGrid);
            this.CompanySheet.Body.Controls.Add(this.ShowOnlyActiveCompaniesBox);
            this.CompanySheet.Body.Controls.Add(this.CompanyPanel);
            this.MainEditor = new DCategoryPanel { Name = "MainEditor" };
            this.MainEditor.Order = -609;
            this.MainEditor.ExpandedHeight = 161;
            this.MainEditor.Text = Term.HeaderData;
            this.MainEditor.TabIndex = 3;
            this.NoLabel = new AcLabel { Name = "NoLabel" };
            this.NoLabel.SetBounds(13, 9, 15, 15);
            this.NoLabel.AutoSize = true;
            this.NoLabel.Text = Term.No;
            this.NameLabel = new AcLabel { Name = "NameLabel" };
            this.NameLabel.SetBounds(194, 10, 71, 15);
            this.NameLabel.AutoSize = true;
            this.NameLabel.Text = Term.Name;
            this.Label1 = new AcLabel { Name = "Label1" };
            this.Label1.SetBounds(13, 69, 48, 15);
            this.Label1.AutoSize = true;
            this.Label1.Text = Term.Revision;
            this.Band = new AcLabel { Name = "Band" };
            this.Band.SetBounds(562, 67, 29, 15);
            this.Band.AutoSize = true;
            this.Band.Text = Term.Belt;
            this.Label13 = new AcLabel { Name = "Label13" };
            this.Label13.SetBounds(721, 9, 66, 15);
            this.Label13.AutoSize = true;
            this.Label13.Text = Term.Programs;
            this.Label6 = new AcLabel { Name = "Label6" };
            this.Label6.SetBounds(194, 69, 53, 15);
            this.Label6.AutoSize = true;
            this.Label6.Text = Term.Category;
            this.Label7 = new AcLabel { Name = "Label7" };
            this.Label7.SetBounds(378, 67, 41, 15);
            this.Label7.AutoSize = true;
            this.Label7.Text = Term.Group;
            this.SuffixLabel = new AcLabel { Name = "SuffixLabel" };
            this.SuffixLabel.SetBounds(98, 69, 29, 15);
            this.SuffixLabel.AutoSize = true;
            this.SuffixLabel.Text = Term.Suffix;
            this.NoBox = new AcDBEdit { Name = "NoBox" };
            this.NoBox.SetBounds(13, 30, 164, 23);
            this.NoBox.DataField = "no";
            this.NoBox.AccessibleDescription = "EditorSource";
            this.NoBox.ReadOnly = true;
            this.NoBox.TabIndex = 0;
            this.NameBox = new AcDBEdit { Name = "NameBox" };
            this.NameBox.SetBounds(194, 31, 511, 23);
            this.NameBox.DataField = "name";
            this.NameBox.AccessibleDescription = "EditorSource";
            this.NameBox.TabIndex = 1;
            this.RevisionBox = new AcDBEdit { Name = "RevisionBox" };
            this.RevisionBox.SetBounds(13, 90, 79, 23);
            this.RevisionBox.DataField = "revision";
            this.RevisionBox.AccessibleDescription = "EditorSource";
            this.RevisionBox.TabIndex = 2;
            this.CategoryBox = new AcDBComboBox { Name = "CategoryBox" };
            this.CategoryBox.SetBounds(194, 90, 168, 23);
            this.CategoryBox.ItemKind = ItemKind.ikNameValue;
            this.CategoryBox.DataField = "category";
            this.CategoryBox.AccessibleDescription = "EditorSource";
            this.CategoryBox.TabIndex = 3;
            this.GroupBox = new AcDBComboBox { Name = "GroupBox" };
            this.GroupBox.SetBounds(378, 90, 167, 23);
            this.GroupBox.ItemKind = ItemKind.ikNameValue;
            this.GroupBox.DataField = "group_no";
            this.GroupBox.AccessibleDescription = "EditorSource";
            this.GroupBox.TabIndex = 4;
            this.LocationBox = new AcDBEdit { Name = "LocationBox" };
            this.LocationBox.SetBounds(562, 90, 143, 23);
            this.LocationBox.DataField = "location";
            this.LocationBox.AccessibleDescription = "EditorSource";
            this.LocationBox.TabIndex = 5;
            this.ProgramGrid = new AcDBGrid { Name = "ProgramGrid" };
            this.ProgramGrid.SetBounds(721, 30, 150, 83);
            this.ProgramGrid.TabIndex = 6;
            this.RemoveProgramButton = new AcButton { Name = "RemoveProgramButton" };
            this.RemoveProgramButton.SetBounds(817, 15, 26, 14);
            this.RemoveProgramButton.Text = "-";
            this.RemoveProgramButton.TabIndex = 7;
            this.InsertProgramButton = new AcButton { Name = "InsertProgramButton" };
            this.InsertProgramButton.SetBounds(844, 15, 27, 14);
            this.InsertProgramButton.Text = "+";
            this.InsertProgramButton.TabIndex = 8;
            this.SuffixBox = new AcDBEdit { Name = "SuffixBox" };
            this.SuffixBox.SetBounds(98, 90, 71, 23);
            this.SuffixBox.DataField = "suffix";
            this.SuffixBox.AccessibleDescription = "EditorSource";
            this.SuffixBox.TabIndex = 9;
            this.CopyPartNoButton = new AcButton { Name = "CopyPartNoButton" };
            this.CopyPartNoButton.SetBounds(165, 90, 14, 23);
            this.CopyPartNoButton.Text = ".";
            this.CopyPartNoButton.TabIndex = 10;
            this.MainEditor.Body.Controls.Add(this.NoLabel);
            this.MainEditor.Body.Controls.Add(this.NameLabel);
            this.MainEditor.Body.Controls.Add(this.Label1);
            this.MainEditor.Body.Controls.Add(this.Band);
            this.MainEditor.Body.Controls.Add(this.Label13);
            this.MainEditor.Body.Controls.Add(this.Label6);
            this.MainEditor.Body.Controls.Add(this.Label7);
            this.MainEditor.Body.Controls.Add(this.SuffixLabel);
            this.MainEditor.Body.Controls.Add(this.NoBox);
            this.MainEditor.Body.Controls.Add(this.NameBox);
            this.MainEditor.Body.Controls.Add(this.RevisionBox);
            this.MainEditor.Body.Controls.Add(this.CategoryBox);
            this.MainEditor.Body.Controls.Add(this.GroupBox);
            this.MainEditor.Body.Controls.Add(this.LocationBox);
            this.MainEditor.Body.Controls.Add(this.ProgramGrid);
            this.MainEditor.Body.Controls.Add(this.RemoveProgramButton);
            this.MainEditor.Body.Controls.Add(this.InsertProgramButton);
            this.MainEditor.Body.Controls.Add(this.SuffixBox);
            this.MainEditor.Body.Controls.Add(this.CopyPartNoButton);
            this.EditorPage.Controls.Add(this.CategoryPanel1);
            this.EditorPage.Controls.Add(this.HistorySheet);
            this.EditorPage.Controls.Add(this.CompanySheet);
            this.EditorPage.Controls.Add(this.MainEditor);
            this.UpperPanel = new DPanel { Name = "UpperPanel" };
            this.UpperPanel.SetBounds(1, 1, 904, 229);
            this.UpperPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.UpperPanel.TabIndex = 1;
            this.UpperPanel.Text = "UpperPanel";
            this.DetailSplitter = new AcSplitter { Name = "DetailSplitter" };
            this.DetailSplitter.SetBounds(535, 1, 8, 227);
            this.DetailSplitter.Dock = System.Windows.Forms.DockStyle.Right;
            this.DetailSplitter.Width = 8;
            this.ExtraPage = new AcPageControl { Name = "ExtraPage" };
            this.ExtraPage.SetBounds(543, 1, 360, 227);
            this.ExtraPage.Dock = System.Windows.Forms.DockStyle.Right;
            this.ExtraPage.TabIndex = 0;
            this.FilterPage = new AcTabPage { Name = "FilterPage" };
            this.FilterPage.Text = Term.Filter2;
            this.FilterFrame_ = new FilterFrame { Name = "FilterFrame" };
            this.FilterFrame_.SetBounds(0, 0, 352, 185);
            this.FilterFrame_.Dock = System.Windows.Forms.DockStyle.Fill;
            this.FilterFrame_.TabIndex = 0;
            this.FilterPage.Controls.Add(this.FilterFrame_);
            this.ObjectPage = new AcTabPage { Name = "ObjectPage" };
            this.ObjectPage.Text = Term.Attachments;
            this.ObjectFrame_ = new ObjectFrame { Name = "ObjectFrame" };
            this.ObjectFrame_.SetBounds(0, 0, 352, 185);
            this.ObjectFrame_.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ObjectFrame_.Font = new Font(this.Font.FontFamily, 8.25F, FontStyle.Regular, GraphicsUnit.Point);
            this.ObjectFrame_.TabIndex = 0;
            this.ImageList = ImageLists.Load("dalretec.parts.main.ImageList");
            this.ObjectPage.Controls.Add(this.ObjectFrame_);
            this.HistoryPage = new AcTabPage { Name = "HistoryPage" };
            this.HistoryPage.Text = Term.History;
            this.HistoryFrame_ = new HistoryFrame { Name = "HistoryFrame" };
            this.HistoryFrame_.SetBounds(0, 0, 352, 185);
            this.HistoryFrame_.Dock = System.Windows.Forms.DockStyle.Fill;
            this.HistoryFrame_.Font = new Font(this.Font.FontFamily, 8.25F, FontStyle.Regular, GraphicsUnit.Point);
            this.HistoryFrame_.TabIndex = 0;
            this.HistoryPage.Controls.Add(this.HistoryFrame_);
            this.MediaPage = new AcTabPage { Name = "MediaPage" };
            this.MediaPage.Text = Term.Media;
            this.MediaFrame_ = new MediaFrame { Name = "MediaFrame" };
            this.MediaFrame_.SetBounds(0, 0, 352, 185);
            this.MediaFrame_.Dock = System.Windows.Forms.DockStyle.Fill;
            this.MediaFrame_.Font = new Font(this.Font.FontFamily, 8.25F, FontStyle.Regular, GraphicsUnit.Point);
            this.MediaFrame_.TabIndex = 0;
            this.MediaPage.Controls.Add(this.MediaFrame_);
            this.ReportPage = new AcTabPage { Name = "ReportPage" };
            this.ReportPage.Text = Command.Reports;
            this.ReportFrame_ = new DalreTec.Reports.ReportFrame { Name = "ReportFrame" };
            this.ReportFrame_.SetBounds(0, 0, 352, 185);
            this.ReportFrame_.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ReportFrame_.TabIndex = 0;
            this.ImageLst = ImageLists.Load("dalretec.parts.main.ImageLst");
            this.ReportPage.Controls.Add(this.ReportFrame_);
            this.ExtraPage.TabPages.Add(this.FilterPage);
            this.ExtraPage.TabPages.Add(this.ObjectPage);
            this.ExtraPage.TabPages.Add(this.HistoryPage);
            this.ExtraPage.TabPages.Add(this.MediaPage);
            this.ExtraPage.TabPages.Add(this.ReportPage);
            this.GridPages = new AcPageControl { Name = "GridPages" };
            this.GridPages.SetBounds(1, 1, 534, 227);
            this.GridPages.Dock = System.Windows.Forms.DockStyle.Fill;
            this.GridPages.TabIndex = 1;
            this.DataGridPage = new AcTabPage { Name = "DataGridPage" };
            this.DataGridPage.Text = "Datagrid";
            this.DataGrid = new TreeGrid { Name = "DataGrid" };
            this.DataGrid.SetBounds(0, 0, 526, 197);
            this.DataGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.DataGrid.TabIndex = 0;
            this.DataGridPage.Controls.Add(this.DataGrid);
            this.GridPages.TabPages.Add(this.DataGridPage);
            this.UpperPanel.Controls.Add(this.GridPages);
            this.UpperPanel.Controls.Add(this.DetailSplitter);
            this.UpperPanel.Controls.Add(this.ExtraPage);
            this.ClientPanel.Controls.Add(this.UpperPanel);
            this.ClientPanel.Controls.Add(this.DataSplitter);
            this.ClientPanel.Controls.Add(this.EditorPage);
            this.HeaderPanel = new DPanel { Name = "HeaderPanel" };
            this.HeaderPanel.SetBounds(0, 0, 906, 42);
            this.HeaderPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.HeaderPanel.Text = "HeaderPanel";
            this.HeaderPanel.ShowCaption = false;
            this.HeaderPanel.TabIndex = 1;
            this.Icon = new AcPictureBox { Name = "Icon" };
            this.Icon.SetBounds(4, 4, 32, 34);
            this.Icon.Dock = System.Windows.Forms.DockStyle.Fill;
            this.Icon.SizeMode = PictureBoxSizeMode.Zoom;
            this.Icon.Image = ImageLists.LoadPicture("dalretec.parts.main.Icon");
            this.Title = new AcLabel { Name = "Title" };
            this.Title.SetBounds(47, 11, 48, 22);
            this.Title.AutoSize = false;
            this.Title.Dock = System.Windows.Forms.DockStyle.Fill;
            this.Title.Font = new Font(this.Font.FontFamily, 12F, FontStyle.Bold, GraphicsUnit.Point);
            this.Title.Text = Term.Item;
            this.ViewBox = new AcComboBox { Name = "ViewBox" };
            this.ViewBox.SetBounds(111, 9, 181, 23);
            this.ViewBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ViewBox.TabIndex = 0;
            this.LayoutButton = new AcButton { Name = "LayoutButton" };
            this.LayoutButton.SetBounds(545, 4, 176, 34);
            this.LayoutButton.Dock = System.Windows.Forms.DockStyle.Fill;
            this.LayoutButton.Text = Command.ChangeLayout;
            this.LayoutButton.TabIndex = 1;
            this.EditButton = new AcButton { Name = "EditButton" };
            this.EditButton.SetBounds(727, 4, 175, 34);
            this.EditButton.Dock = System.Windows.Forms.DockStyle.Fill;
            this.EditButton.Text = Command.Edit2;
            this.EditButton.ImageIndex = 0;
            this.EditButton.Images = this.ModuleImages;
            this.EditButton.TabIndex = 2;
            this.RefreshButton = new AcButton { Name = "RefreshButton" };
            this.RefreshButton.SetBounds(501, 4, 38, 34);
            this.RefreshButton.Dock = System.Windows.Forms.DockStyle.Fill;
            this.RefreshButton.Glyph = ImageLists.LoadGlyph("dalretec.parts.main.RefreshButton", 2);
            this.RefreshButton.GlyphFrames = 2;
            this.RefreshButton.TabIndex = 3;
            var RefreshButton_Margin = new DPanel { Name="RefreshButton_Margin", Dock=DockStyle.Right, Padding=new Padding(3, 3, 3, 3), Bordered=false }; RefreshButton_Margin.Width=44; RefreshButton_Margin.Height=40; this.RefreshButton.Dock=DockStyle.Fill; RefreshButton_Margin.Controls.Add(this.RefreshButton); this.HeaderPanel.Controls.Add(RefreshButton_Margin);
            var LayoutButton_Margin = new DPanel { Name="LayoutButton_Margin", Dock=DockStyle.Right, Padding=new Padding(3, 3, 3, 3), Bordered=false }; LayoutButton_Margin.Width=182; LayoutButton_Margin.Height=40; this.LayoutButton.Dock=DockStyle.Fill; LayoutButton_Margin.Controls.Add(this.LayoutButton); this.HeaderPanel.Controls.Add(LayoutButton_Margin);
            var EditButton_Margin = new DPanel { Name="EditButton_Margin", Dock=DockStyle.Right, Padding=new Padding(3, 3, 3, 3), Bordered=false }; EditButton_Margin.Width=181; EditButton_Margin.Height=40; this.EditButton.Dock=DockStyle.Fill; EditButton_Margin.Controls.Add(this.EditButton); this.HeaderPanel.Controls.Add(EditButton_Margin);
            var ViewBox_Margin = new DPanel { Name="ViewBox_Margin", Dock=DockStyle.Left, Padding=new Padding(8, 8, 8, 8), Bordered=false }; ViewBox_Margin.Width=197; ViewBox_Margin.Height=39; this.ViewBox.Dock=DockStyle.Fill; ViewBox_Margin.Controls.Add(this.ViewBox); this.HeaderPanel.Controls.Add(ViewBox_Margin);
            var Title_Margin = new DPanel { Name="Title_Margin", Dock=DockStyle.Left, Padding=new Padding(8, 10, 8, 8), Bordered=false }; Title_Margin.Width=64; Title_Margin.Height=40; Title_Margin.AutoSize=true; Title_Margin.AutoSizeMode=AutoSizeMode.GrowAndShrink; this.Title.AutoSize=true; this.Title.Margin=new Padding(0); this.Title.Dock=DockStyle.None; this.Title.Location = new Point(8, 10); Title_Margin.Controls.Add(this.Title); this.HeaderPanel.Controls.Add(Title_Margin);
            var Icon_Margin = new DPanel { Name="Icon_Margin", Dock=DockStyle.Left, Padding=new Padding(3, 3, 3, 3), Bordered=false }; Icon_Margin.Width=38; Icon_Margin.Height=40; this.Icon.Dock=DockStyle.Fill; Icon_Margin.Controls.Add(this.Icon); this.HeaderPanel.Controls.Add(Icon_Margin);
            this.Controls.Add(this.ClientPanel);
            this.Controls.Add(this.HeaderPanel);
            this.ResumeLayout(false);
        }
    }
}
