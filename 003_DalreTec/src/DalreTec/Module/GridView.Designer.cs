using Zentevik;
using Zentevik.Controls;
using DalreTec.Base;
using System.Windows.Forms;

namespace DalreTec.Module;

public abstract partial class GridView
{
	internal System.Windows.Forms.ImageList ModuleImages;
	internal DPanel ClientPanel;
	internal AcSplitter DataSplitter;
	internal DCategoryGroup EditorPage;
	internal DPanel UpperPanel;
	internal AcSplitter DetailSplitter;
	internal AcPageControl ExtraPage;
	internal AcTabPage FilterPage;
	internal FilterFrame FilterFrame_;
	internal AcTabPage ObjectPage;
	internal System.Windows.Forms.ImageList ImageList;
	internal ObjectFrame ObjectFrame_;
	internal AcTabPage HistoryPage;
	internal HistoryFrame HistoryFrame_;
	internal AcTabPage MediaPage;
	internal MediaFrame MediaFrame_;
	internal AcTabPage ReportPage;
	internal System.Windows.Forms.ImageList ImageLst;
	internal global::DalreTec.Reports.ReportFrame ReportFrame_;
	internal AcPageControl GridPages;
	internal AcTabPage DataGridPage;
	internal TreeGrid DataGrid;
	internal DPanel HeaderPanel;
	internal AcPictureBox Icon;
	internal AcLabel Title;
	internal AcComboBox ViewBox;
	internal AcButton LayoutButton;
	internal AcButton EditButton;
	internal AcButton RefreshButton;

	private void BuildControls()
	{
		AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
		AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
		SuspendLayout();

		ClientSize = new System.Drawing.Size(890, 498);
		Text = DalreTec.Base.Res.Term.ModuleName;

		ModuleImages = ImageLists.Load("dalretec.module.gridview.ModuleImages");

		ClientPanel = new global::Zentevik.Controls.DPanel { Name = "ClientPanel" };
		ClientPanel.SetBounds(0, 42, 890, 456);
		ClientPanel.Dock = System.Windows.Forms.DockStyle.Fill;
		ClientPanel.Text = "ClientPanel";
		ClientPanel.TabIndex = 0;

		DataSplitter = new global::Zentevik.Controls.AcSplitter { Name = "DataSplitter" };
		DataSplitter.SetBounds(1, 223, 888, 7);
		DataSplitter.Dock = System.Windows.Forms.DockStyle.Bottom;
		DataSplitter.Height = 7;

		EditorPage = new global::Zentevik.Controls.DCategoryGroup { Name = "EditorPage" };
		EditorPage.SetBounds(1, 230, 888, 225);
		EditorPage.Dock = System.Windows.Forms.DockStyle.Bottom;
		EditorPage.HeaderHeight = 36;
		EditorPage.TabIndex = 0;

		UpperPanel = new global::Zentevik.Controls.DPanel { Name = "UpperPanel" };
		UpperPanel.SetBounds(1, 1, 888, 222);
		UpperPanel.Dock = System.Windows.Forms.DockStyle.Fill;
		UpperPanel.Text = "UpperPanel";
		UpperPanel.TabIndex = 1;

		DetailSplitter = new global::Zentevik.Controls.AcSplitter { Name = "DetailSplitter" };
		DetailSplitter.SetBounds(519, 1, 8, 220);
		DetailSplitter.Dock = System.Windows.Forms.DockStyle.Right;
		DetailSplitter.Width = 8;

		ExtraPage = new global::Zentevik.Controls.AcPageControl { Name = "ExtraPage" };
		ExtraPage.SetBounds(527, 1, 360, 220);
		ExtraPage.Dock = System.Windows.Forms.DockStyle.Right;
		ExtraPage.TabIndex = 0;

		FilterPage = new global::Zentevik.Controls.AcTabPage { Name = "FilterPage" };
		FilterPage.Text = DalreTec.Base.Res.Term.Filter2;

		FilterFrame_ = new FilterFrame { Name = "FilterFrame" };
		FilterFrame_.SetBounds(0, 0, 352, 178);
		FilterFrame_.Dock = System.Windows.Forms.DockStyle.Fill;
		FilterFrame_.TabIndex = 0;

		FilterPage.Controls.Add(FilterFrame_);

		ObjectPage = new global::Zentevik.Controls.AcTabPage { Name = "ObjectPage" };
		ObjectPage.Text = DalreTec.Base.Res.Term.Attachments;

		ObjectFrame_ = new global::DalreTec.Module.ObjectFrame { Name = "ObjectFrame" };
		ObjectFrame_.SetBounds(0, 0, 352, 178);
		ObjectFrame_.Dock = System.Windows.Forms.DockStyle.Fill;
		ObjectFrame_.Font = new System.Drawing.Font(Font.FontFamily, 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
		ObjectFrame_.TabIndex = 0;

		ImageList = ImageLists.Load("dalretec.module.gridview.ImageList");

		ObjectPage.Controls.Add(ObjectFrame_);

		HistoryPage = new global::Zentevik.Controls.AcTabPage { Name = "HistoryPage" };
		HistoryPage.Text = DalreTec.Base.Res.Term.History;

		HistoryFrame_ = new HistoryFrame { Name = "HistoryFrame" };
		HistoryFrame_.SetBounds(0, 0, 352, 178);
		HistoryFrame_.Dock = System.Windows.Forms.DockStyle.Fill;
		HistoryFrame_.Font = new System.Drawing.Font(Font.FontFamily, 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
		HistoryFrame_.TabIndex = 0;

		HistoryPage.Controls.Add(HistoryFrame_);

		MediaPage = new global::Zentevik.Controls.AcTabPage { Name = "MediaPage" };
		MediaPage.Text = DalreTec.Base.Res.Term.Media;

		MediaFrame_ = new MediaFrame { Name = "MediaFrame" };
		MediaFrame_.SetBounds(0, 0, 352, 178);
		MediaFrame_.Dock = System.Windows.Forms.DockStyle.Fill;
		MediaFrame_.Font = new System.Drawing.Font(Font.FontFamily, 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
		MediaFrame_.TabIndex = 0;

		MediaPage.Controls.Add(MediaFrame_);

		ReportPage = new global::Zentevik.Controls.AcTabPage { Name = "ReportPage" };
		ReportPage.Text = DalreTec.Base.Res.Command.Reports;

		ReportFrame_ = new global::DalreTec.Reports.ReportFrame { Name = "ReportFrame" };
		ReportFrame_.SetBounds(0, 0, 352, 178);
		ReportFrame_.Dock = System.Windows.Forms.DockStyle.Fill;
		ReportFrame_.TabIndex = 0;

		ImageLst = ImageLists.Load("dalretec.module.gridview.ImageLst");

		ReportPage.Controls.Add(ReportFrame_);

		ExtraPage.TabPages.AddRange(new global::System.Windows.Forms.TabPage[] { FilterPage, ObjectPage, HistoryPage, MediaPage, ReportPage });

		GridPages = new global::Zentevik.Controls.AcPageControl { Name = "GridPages" };
		GridPages.SetBounds(1, 1, 518, 220);
		GridPages.Dock = System.Windows.Forms.DockStyle.Fill;
		GridPages.TabIndex = 1;

		DataGridPage = new global::Zentevik.Controls.AcTabPage { Name = "DataGridPage" };
		DataGridPage.Text = "Datagrid";

		DataGrid = new global::Zentevik.Controls.TreeGrid { Name = "DataGrid" };
		DataGrid.SetBounds(0, 0, 510, 190);
		DataGrid.Dock = System.Windows.Forms.DockStyle.Fill;
		DataGrid.TabIndex = 0;

		DataGridPage.Controls.Add(DataGrid);

		GridPages.TabPages.Add(DataGridPage);

		UpperPanel.Controls.Add(GridPages);
		UpperPanel.Controls.Add(DetailSplitter);
		UpperPanel.Controls.Add(ExtraPage);

		ClientPanel.Controls.Add(UpperPanel);
		ClientPanel.Controls.Add(DataSplitter);
		ClientPanel.Controls.Add(EditorPage);

		HeaderPanel = new global::Zentevik.Controls.DPanel { Name = "HeaderPanel" };
		HeaderPanel.SetBounds(0, 0, 890, 42);
		HeaderPanel.Dock = System.Windows.Forms.DockStyle.Top;
		HeaderPanel.Text = "HeaderPanel";
		HeaderPanel.ShowCaption = false;
		HeaderPanel.TabIndex = 1;

		Icon = new global::Zentevik.Controls.AcPictureBox { Name = "Icon" };
		Icon.SetBounds(4, 4, 32, 34);
		Icon.Dock = System.Windows.Forms.DockStyle.Fill;
		Icon.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;

		Title = new global::Zentevik.Controls.AcLabel { Name = "Title" };
		Title.SetBounds(46, 10, 104, 24);
		Title.AutoSize = false;
		Title.Dock = System.Windows.Forms.DockStyle.Fill;
		Title.Font = new System.Drawing.Font(Font.FontFamily, 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
		Title.Text = DalreTec.Base.Res.Term.ModuleName;

		ViewBox = new global::Zentevik.Controls.AcComboBox { Name = "ViewBox" };
		ViewBox.SetBounds(164, 8, 181, 23);
		ViewBox.Dock = System.Windows.Forms.DockStyle.Fill;
		ViewBox.TabIndex = 0;

		LayoutButton = new global::Zentevik.Controls.AcButton { Name = "LayoutButton" };
		LayoutButton.SetBounds(529, 4, 176, 34);
		LayoutButton.Dock = System.Windows.Forms.DockStyle.Fill;
		LayoutButton.Text = DalreTec.Base.Res.Command.ChangeLayout;
		LayoutButton.TabIndex = 1;

		EditButton = new global::Zentevik.Controls.AcButton { Name = "EditButton" };
		EditButton.SetBounds(711, 4, 175, 34);
		EditButton.Dock = System.Windows.Forms.DockStyle.Fill;
		EditButton.Text = DalreTec.Base.Res.Command.Edit2;
		EditButton.ImageIndex = 0;
		EditButton.Images = ModuleImages;
		EditButton.TabIndex = 2;

		RefreshButton = new global::Zentevik.Controls.AcButton { Name = "RefreshButton" };
		RefreshButton.SetBounds(485, 4, 38, 34);
		RefreshButton.Dock = System.Windows.Forms.DockStyle.Fill;
		RefreshButton.Glyph = ImageLists.LoadGlyph("dalretec.module.gridview.RefreshButton", 2);
		RefreshButton.GlyphFrames = 2;
		RefreshButton.TabIndex = 3;

		var refreshButtonMargin = new DPanel { Name = "RefreshButton_Margin", Dock = DockStyle.Right, Padding = new Padding(3, 3, 3, 3), Bordered = false, Width = 44, Height = 40 };
		RefreshButton.Dock = DockStyle.Fill;
		refreshButtonMargin.Controls.Add(RefreshButton);
		HeaderPanel.Controls.Add(refreshButtonMargin);

		var layoutButtonMargin = new DPanel { Name = "LayoutButton_Margin", Dock = DockStyle.Right, Padding = new Padding(3, 3, 3, 3), Bordered = false, Width = 182, Height = 40 };
		LayoutButton.Dock = DockStyle.Fill;
		layoutButtonMargin.Controls.Add(LayoutButton);
		HeaderPanel.Controls.Add(layoutButtonMargin);

		var editButtonMargin = new DPanel { Name = "EditButton_Margin", Dock = DockStyle.Right, Padding = new Padding(3, 3, 3, 3), Bordered = false, Width = 181, Height = 40 };
		EditButton.Dock = DockStyle.Fill;
		editButtonMargin.Controls.Add(EditButton);
		HeaderPanel.Controls.Add(editButtonMargin);

		var viewBoxMargin = new DPanel { Name = "ViewBox_Margin", Dock = DockStyle.Left, Padding = new Padding(7, 7, 7, 7), Bordered = false, Width = 195, Height = 37 };
		ViewBox.Dock = DockStyle.Fill;
		viewBoxMargin.Controls.Add(ViewBox);
		HeaderPanel.Controls.Add(viewBoxMargin);

		// Title borderless with Margin/Autosize
		var titleMargin = new DPanel { Name = "Title_Margin", Dock = DockStyle.Left, Padding = new Padding(7, 9, 7, 7), Bordered = false, Width = 118, Height = 40, AutoSize = true, AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowOnly };
		Title.AutoSize = true;
		Title.Margin = Padding.Empty;
		Title.Dock = DockStyle.None;
		Title.Location = new System.Drawing.Point(7, 9);
		titleMargin.Controls.Add(Title);
		HeaderPanel.Controls.Add(titleMargin);

		var iconMargin = new DPanel { Name = "Icon_Margin", Dock = DockStyle.Left, Padding = new Padding(3, 3, 3, 3), Bordered = false, Width = 38, Height = 40 };
		Icon.Dock = DockStyle.Fill;
		iconMargin.Controls.Add(Icon);
		HeaderPanel.Controls.Add(iconMargin);

		Controls.Add(ClientPanel);
		Controls.Add(HeaderPanel);

		ResumeLayout(false);
	}
}
