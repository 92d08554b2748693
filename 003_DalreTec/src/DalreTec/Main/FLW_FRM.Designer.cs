using System.Drawing;
using DalreTec.Base;
using static DalreTec.Base.Res;

namespace DalreTec.Main;

public class FLW_FRM : BaseForm
{
    internal Zentevik.Controls.DPanel FLW_PANEL_MENU;
    internal Zentevik.Controls.AcButton FLW_DELETE_BTN;
    internal Zentevik.Controls.AcButton FLW_FILTER_BTN;
    internal Zentevik.Controls.AcButton FLW_REPORTS_BTN;
    internal Zentevik.Controls.AcButton FLW_INSERT_BTN;
    internal Zentevik.Controls.AcButton FLW_UPDATE_BTN;
    internal Zentevik.Controls.AcDBNavigator FLW_NAVIGATE_BTN;
    internal Zentevik.Controls.AcButton FLW_EDIT_BTN;
    
    internal Zentevik.Controls.AcPageControl FLW_PAGES;
    internal Zentevik.Controls.AcTabPage FLW_PAGES_DETAIL;
    internal Zentevik.Controls.AcLabel FLW_NO_LBL;
    internal Zentevik.Controls.AcLabel FLW_NAME_LBL;
    internal Zentevik.Controls.AcLabel FLW_CREATED_AT_LBL;
    internal Zentevik.Controls.AcLabel FLW_CREATED_BY_LBL;
    internal Zentevik.Controls.AcDBEdit FLW_NO;
    internal Zentevik.Controls.AcDBEdit FLW_NAME;
    internal Zentevik.Controls.AcDBEdit FLW_CREATED_AT;
    internal Zentevik.Controls.AcDBEdit FLW_CREATED_BY;

    internal Zentevik.Controls.AcTabPage FLW_PAGES_SHAPES;
    internal Zentevik.Controls.DPanel FLWS_PANEL_MENU;
    internal Zentevik.Controls.AcLabel FLWS_MOUSE_X;
    internal Zentevik.Controls.AcLabel FLWS_MOUSE_Y;
    internal Zentevik.Controls.DPanel Bevel1;
    internal Zentevik.Controls.AcPictureBox FLWS_IDX;
    internal Zentevik.Controls.AcButton Button2;
    internal System.Windows.Forms.Control ColorBox1_;
    internal Zentevik.Controls.DPanel FLWS_PANEL;
    internal Zentevik.Controls.DPanel FLWS_BOX;
    internal Zentevik.Controls.AcPictureBox Image1;

    internal Zentevik.Controls.AcDBGrid FLW_IDX;
    internal Zentevik.Controls.AcDBEdit DBEdit1;

    private void BuildControls()
    {
        AutoScaleDimensions = new SizeF(96F, 96F);
        AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
        SuspendLayout();
        ClientSize = new System.Drawing.Size(841, 552);
        Text = "TXT_LAYOUTS";
        StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
        Visible = true;

        // 
        // FLW_PANEL_MENU
        // 
        FLW_PANEL_MENU = new Zentevik.Controls.DPanel() { Name = "FLW_PANEL_MENU" };
        FLW_PANEL_MENU.SetBounds(0, 57, 841, 26);
        FLW_PANEL_MENU.Dock = System.Windows.Forms.DockStyle.Bottom;
        FLW_PANEL_MENU.TabIndex = 0;
        // 
        // FLW_DELETE_BTN
        // 
        FLW_DELETE_BTN = new Zentevik.Controls.AcButton() { Name = "FLW_DELETE_BTN" };
        FLW_DELETE_BTN.SetBounds(121, 0, 120, 26);
        FLW_DELETE_BTN.Font = new System.Drawing.Font(Font.FontFamily, 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
        FLW_DELETE_BTN.Text = Term.Remove;
        FLW_DELETE_BTN.Glyph = ImageLists.LoadGlyph("unLayouts.FLW_DELETE_BTN", 1);
        FLW_DELETE_BTN.GlyphFrames = 1;
        FLW_DELETE_BTN.TabStop = false;
        FLW_DELETE_BTN.TabIndex = 0;
        // 
        // FLW_FILTER_BTN
        // 
        FLW_FILTER_BTN = new Zentevik.Controls.AcButton() { Name = "FLW_FILTER_BTN" };
        FLW_FILTER_BTN.SetBounds(241, 0, 120, 26);
        FLW_FILTER_BTN.Font = new System.Drawing.Font(Font.FontFamily, 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
        FLW_FILTER_BTN.Text = Term.Filter;
        FLW_FILTER_BTN.Glyph = ImageLists.LoadGlyph("unLayouts.FLW_FILTER_BTN", 1);
        FLW_FILTER_BTN.GlyphFrames = 1;
        FLW_FILTER_BTN.TabStop = false;
        FLW_FILTER_BTN.TabIndex = 1;
        // 
        // FLW_REPORTS_BTN
        // 
        FLW_REPORTS_BTN = new Zentevik.Controls.AcButton() { Name = "FLW_REPORTS_BTN" };
        FLW_REPORTS_BTN.SetBounds(361, 0, 121, 26);
        FLW_REPORTS_BTN.Font = new System.Drawing.Font(Font.FontFamily, 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
        FLW_REPORTS_BTN.Text = Term.Reports;
        FLW_REPORTS_BTN.Glyph = ImageLists.LoadGlyph("unLayouts.FLW_REPORTS_BTN", 1);
        FLW_REPORTS_BTN.GlyphFrames = 1;
        FLW_REPORTS_BTN.TabStop = false;
        FLW_REPORTS_BTN.TabIndex = 2;
        // 
        // FLW_INSERT_BTN
        // 
        FLW_INSERT_BTN = new Zentevik.Controls.AcButton() { Name = "FLW_INSERT_BTN" };
        FLW_INSERT_BTN.SetBounds(0, 0, 121, 26);
        FLW_INSERT_BTN.Font = new System.Drawing.Font(Font.FontFamily, 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
        FLW_INSERT_BTN.Text = Term.NewProcess;
        FLW_INSERT_BTN.Glyph = ImageLists.LoadGlyph("unLayouts.FLW_INSERT_BTN", 1);
        FLW_INSERT_BTN.GlyphFrames = 1;
        FLW_INSERT_BTN.TabStop = false;
        FLW_INSERT_BTN.TabIndex = 3;
        // 
        // FLW_UPDATE_BTN
        // 
        FLW_UPDATE_BTN = new Zentevik.Controls.AcButton() { Name = "FLW_UPDATE_BTN" };
        FLW_UPDATE_BTN.SetBounds(482, 0, 103, 26);
        FLW_UPDATE_BTN.Font = new System.Drawing.Font(Font.FontFamily, 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
        FLW_UPDATE_BTN.Text = Term.Update;
        FLW_UPDATE_BTN.Glyph = ImageLists.LoadGlyph("unLayouts.FLW_UPDATE_BTN", 1);
        FLW_UPDATE_BTN.GlyphFrames = 1;
        FLW_UPDATE_BTN.TabStop = false;
        FLW_UPDATE_BTN.TabIndex = 4;
        // 
        // FLW_NAVIGATE_BTN
        // 
        FLW_NAVIGATE_BTN = new Zentevik.Controls.AcDBNavigator() { Name = "FLW_NAVIGATE_BTN" };
        FLW_NAVIGATE_BTN.SetBounds(651, 1, 189, 24);
        FLW_NAVIGATE_BTN.Dock = System.Windows.Forms.DockStyle.Right;
        FLW_NAVIGATE_BTN.TabIndex = 5;
        // 
        // FLW_EDIT_BTN
        // 
        FLW_EDIT_BTN = new Zentevik.Controls.AcButton() { Name = "FLW_EDIT_BTN" };
        FLW_EDIT_BTN.SetBounds(585, 0, 24, 26);
        FLW_EDIT_BTN.Text = "...";
        FLW_EDIT_BTN.TabIndex = 6;

        FLW_PANEL_MENU.Controls.Add(FLW_DELETE_BTN);
        FLW_PANEL_MENU.Controls.Add(FLW_FILTER_BTN);
        FLW_PANEL_MENU.Controls.Add(FLW_REPORTS_BTN);
        FLW_PANEL_MENU.Controls.Add(FLW_INSERT_BTN);
        FLW_PANEL_MENU.Controls.Add(FLW_UPDATE_BTN);
        FLW_PANEL_MENU.Controls.Add(FLW_EDIT_BTN);
        FLW_PANEL_MENU.Controls.Add(FLW_NAVIGATE_BTN);

        // 
        // FLW_PAGES
        // 
        FLW_PAGES = new Zentevik.Controls.AcPageControl() { Name = "FLW_PAGES" };
        FLW_PAGES.SetBounds(0, 83, 841, 469);
        FLW_PAGES.Dock = System.Windows.Forms.DockStyle.Bottom;
        FLW_PAGES.Alignment = System.Windows.Forms.TabAlignment.Bottom;
        FLW_PAGES.Font = new System.Drawing.Font(Font.FontFamily, 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
        FLW_PAGES.TabIndex = 1;
        // 
        // FLW_PAGES_DETAIL
        // 
        FLW_PAGES_DETAIL = new Zentevik.Controls.AcTabPage() { Name = "FLW_PAGES_DETAIL" };
        FLW_PAGES_DETAIL.Text = Term.Data;
        // 
        // FLW_NO_LBL
        // 
        FLW_NO_LBL = new Zentevik.Controls.AcLabel() { Name = "FLW_NO_LBL" };
        FLW_NO_LBL.SetBounds(10, 6, 14, 14);
        FLW_NO_LBL.AutoSize = true;
        FLW_NO_LBL.Font = new System.Drawing.Font(Font.FontFamily, 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
        FLW_NO_LBL.Text = Term.No;
        // 
        // FLW_NAME_LBL
        // 
        FLW_NAME_LBL = new Zentevik.Controls.AcLabel() { Name = "FLW_NAME_LBL" };
        FLW_NAME_LBL.SetBounds(154, 6, 71, 14);
        FLW_NAME_LBL.AutoSize = true;
        FLW_NAME_LBL.Font = new System.Drawing.Font(Font.FontFamily, 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
        FLW_NAME_LBL.Text = Term.Name;
        // 
        // FLW_CREATED_AT_LBL
        // 
        FLW_CREATED_AT_LBL = new Zentevik.Controls.AcLabel() { Name = "FLW_CREATED_AT_LBL" };
        FLW_CREATED_AT_LBL.SetBounds(10, 57, 59, 14);
        FLW_CREATED_AT_LBL.AutoSize = true;
        FLW_CREATED_AT_LBL.Font = new System.Drawing.Font(Font.FontFamily, 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
        FLW_CREATED_AT_LBL.Text = Term.CreatedOn;
        // 
        // FLW_CREATED_BY_LBL
        // 
        FLW_CREATED_BY_LBL = new Zentevik.Controls.AcLabel() { Name = "FLW_CREATED_BY_LBL" };
        FLW_CREATED_BY_LBL.SetBounds(10, 101, 62, 14);
        FLW_CREATED_BY_LBL.AutoSize = true;
        FLW_CREATED_BY_LBL.Font = new System.Drawing.Font(Font.FontFamily, 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
        FLW_CREATED_BY_LBL.Text = Term.CreatedBy2;
        // 
        // FLW_NO
        // 
        FLW_NO = new Zentevik.Controls.AcDBEdit() { Name = "FLW_NO" };
        FLW_NO.SetBounds(9, 21, 128, 23);
        FLW_NO.Font = new System.Drawing.Font(Font.FontFamily, 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
        FLW_NO.DataField = "lNo";
        FLW_NO.AccessibleDescription = "FLW_SRC";
        FLW_NO.TabIndex = 0;
        // 
        // FLW_NAME
        // 
        FLW_NAME = new Zentevik.Controls.AcDBEdit() { Name = "FLW_NAME" };
        FLW_NAME.SetBounds(153, 21, 452, 23);
        FLW_NAME.Font = new System.Drawing.Font(Font.FontFamily, 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
        FLW_NAME.DataField = "lName";
        FLW_NAME.AccessibleDescription = "FLW_SRC";
        FLW_NAME.TabIndex = 1;
        // 
        // FLW_CREATED_AT
        // 
        FLW_CREATED_AT = new Zentevik.Controls.AcDBEdit() { Name = "FLW_CREATED_AT" };
        FLW_CREATED_AT.SetBounds(10, 72, 128, 23);
        FLW_CREATED_AT.Font = new System.Drawing.Font(Font.FontFamily, 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
        FLW_CREATED_AT.DataField = "lCreatedAt";
        FLW_CREATED_AT.AccessibleDescription = "FLW_SRC";
        FLW_CREATED_AT.ReadOnly = true;
        FLW_CREATED_AT.TabIndex = 2;
        // 
        // FLW_CREATED_BY
        // 
        FLW_CREATED_BY = new Zentevik.Controls.AcDBEdit() { Name = "FLW_CREATED_BY" };
        FLW_CREATED_BY.SetBounds(10, 116, 128, 23);
        FLW_CREATED_BY.Font = new System.Drawing.Font(Font.FontFamily, 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
        FLW_CREATED_BY.DataField = "lCreatedBy";
        FLW_CREATED_BY.AccessibleDescription = "FLW_SRC";
        FLW_CREATED_BY.ReadOnly = true;
        FLW_CREATED_BY.TabIndex = 3;

        FLW_PAGES_DETAIL.Controls.Add(FLW_NO_LBL);
        FLW_PAGES_DETAIL.Controls.Add(FLW_NAME_LBL);
        FLW_PAGES_DETAIL.Controls.Add(FLW_CREATED_AT_LBL);
        FLW_PAGES_DETAIL.Controls.Add(FLW_CREATED_BY_LBL);
        FLW_PAGES_DETAIL.Controls.Add(FLW_NO);
        FLW_PAGES_DETAIL.Controls.Add(FLW_NAME);
        FLW_PAGES_DETAIL.Controls.Add(FLW_CREATED_AT);
        FLW_PAGES_DETAIL.Controls.Add(FLW_CREATED_BY);

        // 
        // FLW_PAGES_SHAPES
        // 
        FLW_PAGES_SHAPES = new Zentevik.Controls.AcTabPage() { Name = "FLW_PAGES_SHAPES" };
        FLW_PAGES_SHAPES.Text = Term.Editor;
        // 
        // FLWS_PANEL_MENU
        // 
        FLWS_PANEL_MENU = new Zentevik.Controls.DPanel() { Name = "FLWS_PANEL_MENU" };
        FLWS_PANEL_MENU.SetBounds(648, 0, 185, 443);
        FLWS_PANEL_MENU.Dock = System.Windows.Forms.DockStyle.Right;
        FLWS_PANEL_MENU.TabIndex = 0;
        // 
        // FLWS_MOUSE_X
        // 
        FLWS_MOUSE_X = new Zentevik.Controls.AcLabel() { Name = "FLWS_MOUSE_X" };
        FLWS_MOUSE_X.SetBounds(14, 273, 67, 15);
        FLWS_MOUSE_X.AutoSize = false;
        FLWS_MOUSE_X.Font = new System.Drawing.Font("Courier New", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
        FLWS_MOUSE_X.AutoSize = false;
        FLWS_MOUSE_X.Text = "X: 0";
        // 
        // FLWS_MOUSE_Y
        // 
        FLWS_MOUSE_Y = new Zentevik.Controls.AcLabel() { Name = "FLWS_MOUSE_Y" };
        FLWS_MOUSE_Y.SetBounds(110, 273, 67, 15);
        FLWS_MOUSE_Y.AutoSize = false;
        FLWS_MOUSE_Y.Font = new System.Drawing.Font("Courier New", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
        FLWS_MOUSE_Y.AutoSize = false;
        FLWS_MOUSE_Y.Text = "Y: 0";
        // 
        // Bevel1
        // 
        Bevel1 = new Zentevik.Controls.DPanel() { Name = "Bevel1" };
        Bevel1.SetBounds(11, 9, 166, 258);
        // 
        // FLWS_IDX
        // 
        FLWS_IDX = new Zentevik.Controls.AcPictureBox() { Name = "FLWS_IDX" };
        FLWS_IDX.SetBounds(12, 10, 164, 256);
        // 
        // Button2
        // 
        Button2 = new Zentevik.Controls.AcButton() { Name = "Button2" };
        Button2.SetBounds(6, 383, 171, 25);
        Button2.Text = Command.Save;
        Button2.TabIndex = 0;
        // 
        // ColorBox1_
        // 
        ColorBox1_ = new System.Windows.Forms.Control() { Name = "ColorBox1" };
        ColorBox1_.SetBounds(6, 414, 171, 22);
        ColorBox1_.TabIndex = 1;

        FLWS_PANEL_MENU.Controls.Add(FLWS_MOUSE_X);
        FLWS_PANEL_MENU.Controls.Add(FLWS_MOUSE_Y);
        FLWS_PANEL_MENU.Controls.Add(Bevel1);
        FLWS_PANEL_MENU.Controls.Add(FLWS_IDX);
        FLWS_PANEL_MENU.Controls.Add(Button2);
        FLWS_PANEL_MENU.Controls.Add(ColorBox1_);

        // 
        // FLWS_PANEL
        // 
        FLWS_PANEL = new Zentevik.Controls.DPanel() { Name = "FLWS_PANEL" };
        FLWS_PANEL.SetBounds(0, 0, 648, 443);
        FLWS_PANEL.Dock = System.Windows.Forms.DockStyle.Fill;
        FLWS_PANEL.TabIndex = 1;
        // 
        // FLWS_BOX
        // 
        FLWS_BOX = new Zentevik.Controls.DPanel() { Name = "FLWS_BOX" };
        FLWS_BOX.SetBounds(25, 25, 622, 417);
        FLWS_BOX.Dock = System.Windows.Forms.DockStyle.Fill;
        FLWS_BOX.Font = new System.Drawing.Font(Font.FontFamily, 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
        FLWS_BOX.TabIndex = 2;
        // 
        // Image1
        // 
        Image1 = new Zentevik.Controls.AcPictureBox() { Name = "Image1" };
        Image1.SetBounds(0, 0, 177, 169);

        FLWS_BOX.Controls.Add(Image1);

        FLWS_PANEL.Controls.Add(FLWS_BOX);

        FLW_PAGES_SHAPES.Controls.Add(FLWS_PANEL);
        FLW_PAGES_SHAPES.Controls.Add(FLWS_PANEL_MENU);

        FLW_PAGES.TabPages.Add(FLW_PAGES_DETAIL);
        FLW_PAGES.TabPages.Add(FLW_PAGES_SHAPES);

        // 
        // FLW_IDX
        // 
        FLW_IDX = new Zentevik.Controls.AcDBGrid() { Name = "FLW_IDX" };
        FLW_IDX.SetBounds(0, 0, 841, 57);
        FLW_IDX.Dock = System.Windows.Forms.DockStyle.Fill;
        FLW_IDX.Font = new System.Drawing.Font(Font.FontFamily, 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
        FLW_IDX.ColumnHeadersVisible = true;
        FLW_IDX.TabIndex = 2;
        // 
        // DBEdit1
        // 
        DBEdit1 = new Zentevik.Controls.AcDBEdit() { Name = "DBEdit1" };
        DBEdit1.SetBounds(25, 68, 128, 23);
        DBEdit1.Font = new System.Drawing.Font(Font.FontFamily, 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
        DBEdit1.DataField = "lID";
        DBEdit1.AccessibleDescription = "FLW_SRC";
        DBEdit1.Visible = false;
        DBEdit1.TabIndex = 3;

        Controls.Add(DBEdit1);
        Controls.Add(FLW_IDX);
        Controls.Add(FLW_PANEL_MENU);
        Controls.Add(FLW_PAGES);

        ResumeLayout(false);
    }

    public FLW_FRM()
    {
        BuildControls();
    }
}
