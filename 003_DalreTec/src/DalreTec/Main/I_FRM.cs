/*
 * Builds in code a six-page tabbed form of labels, data-bound editors, grids, navigators and
 * buttons. The constructor only calls BuildControls. BuildControls creates every control and gives
 * it fixed 96-DPI bounds, a font, a caption from Res.Term and, for editors, a DataField. It then
 * nests each control under its panel or tab page and finally adds the page control to the form.
 * Each control is kept in an internal field that other code in the assembly can reach, and those
 * fields stay null until the constructor has run. Layout is suspended for the whole build, and no
 * event handlers or data sources are wired in this class.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Zentevik.Controls;
using DalreTec.Base;
using DataGrid = Zentevik.Controls.AcDBGrid;
using ComboBox = Zentevik.Controls.AcDBComboBox;
using Label = Zentevik.Controls.AcLabel;
using TablePanel = Zentevik.Controls.AcTablePanel;
using TextBox = Zentevik.Controls.AcDBEdit;

namespace DalreTec.Main
{
    /// <summary>
    /// Holds no state besides the control fields below, and nothing in this class reacts to clicks
    /// or edits; it only builds and arranges the controls.
    /// </summary>
    public class I_FRM : BaseForm
    {
        /// <summary>
        /// Root of the control tree: every other control ends up inside one of its six pages, and
        /// it is the only control added directly to the form.
        /// </summary>
        internal AcPageControl PageControl1;
        internal AcTabPage TabSheet3;
        internal AcDBNavigator DBNavigator1;
        /// <summary>
        /// Declared as a plain Control, as are DataTransferLogBox_, DBCtrlGrid1_ and TrackBar1_.
        /// Each gets a Name without the trailing underscore, so a lookup by Name, such as
        /// Controls.Find("M_GRD", true), must use the shorter string.
        /// </summary>
        internal Control M_GRD_;
        internal DPanel Panel7;
        internal AcPictureBox Image16;
        internal AcLabel Label16;
        internal AcLabel Label21;
        internal AcTabPage TabSheet1;
        internal AcLabel R_NO_LBL;
        internal AcLabel R_FIRM_LBL;
        internal AcLabel Label3;
        internal AcLabel Label19;
        internal AcLabel Label5;
        internal AcLabel Label20;
        /// <summary>
        /// The AcDBEdit, AcDBComboBox and AcDBMemo fields get a DataField and an
        /// AccessibleDescription in BuildControls. The DataField prefix and the
        /// AccessibleDescription string always go together: m with I_SRC, mp with IP_SRC, mm with
        /// IM_SRC, and ms with IS_SRC.
        /// </summary>
        internal AcDBEdit MachineNoBox;
        internal AcDBEdit MachineNameBox;
        internal AcButton Button1;
        internal AcButton Button3;
        internal Control DataTransferLogBox_;
        internal AcButton DataTransferLogButton;
        internal AcButton Button9;
        internal AcDBGrid EventsBox;
        internal AcPageControl ActionPages;
        internal AcTabPage TabSheet6;
        internal AcDBGrid DBGrid7;
        internal AcTabPage TabSheet7;
        internal DPanel Panel3;
        internal DPanel Panel5;
        internal DPanel Panel6;
        internal DPanel Panel8;
        internal DPanel Panel4;
        internal Control DBCtrlGrid1_;
        internal AcDBNavigator DBNavigator3;
        internal AcDBGrid StartCommandsBox;
        internal AcDBGrid StopCommandsBox;
        internal AcTabPage TabSheet2;
        internal DPanel ScrollBox1;
        internal AcPictureBox Image1;
        internal DPanel Panel2;
        internal AcLabel Label18;
        internal AcButton Button2;
        internal AcButton Button8;
        internal AcButton Button11;
        internal AcDBGrid DBGrid5;
        internal Control TrackBar1_;
        internal AcTabPage Tools;
        internal AcLabel Label1;
        internal AcDBNavigator StationsNavigator;
        internal AcDBGrid StationsGrid;
        internal AcButton Button5;
        internal AcButton Button10;
        internal AcButton Button12;
        internal AcButton Button13;
        internal AcButton Button14;
        internal AcButton Button15;
        internal AcListBox ListBox1;
        internal AcButton Button16;
        internal AcTabPage TabSheet4;
        internal DPanel Panel1;
        internal AcButton Button4;
        internal AcTablePanel TrackingGrid;
        internal AcTabPage TabSheet5;
        internal AcLabel Label4;
        internal AcLabel Label6;
        internal AcLabel Label7;
        internal AcLabel MessageLabel;
        internal AcLabel Label9;
        internal AcLabel Label10;
        internal AcLabel Label11;
        internal AcLabel Label12;
        internal AcLabel Label13;
        internal AcLabel ValueLabel;
        internal AcLabel FormatLabel;
        internal AcLabel Label17;
        /// <summary>
        /// The only grid declared as AcDataGrid; every other grid in the form is an AcDBGrid
        /// created through the DataGrid alias.
        /// </summary>
        internal AcDataGrid ExampleGrid;
        internal AcDBEdit ProtocolBox;
        internal AcButton Button7;
        internal AcDBGrid MessagesList;
        /// <summary>
        /// Inside this class the name MessageBox refers to this field, not to
        /// System.Windows.Forms.MessageBox, so showing a dialog from here needs the fully qualified
        /// type name.
        /// </summary>
        internal AcDBEdit MessageBox;
        internal AcDBGrid DBGrid4;
        internal AcDBNavigator DBNavigator4;
        internal AcDBNavigator DBNavigator5;
        internal AcDBEdit DBEdit6;
        internal AcDBEdit DBEdit7;
        internal AcDBComboBox DBComboBox1;
        internal AcDBEdit ValueBox;
        internal AcDBMemo DBMemo1;
        internal AcDBComboBox FormatBox;
        internal AcDBEdit DBEdit5;

        /// <summary>
        /// This is the only place the fields are assigned, so it must run before anything touches
        /// them. Calling it a second time would create a second set of controls and add a second
        /// page control to the form.
        /// </summary>
        private void BuildControls()
        {
            // Marks the hard-coded sizes below as 96-DPI units. With AutoScaleMode.Dpi the form
            // scales them by the screen DPI divided by 96, so at 144 DPI the 805 by 498 client
            // area becomes about 1208 by 747.
            this.AutoScaleDimensions = new SizeF(96f, 96f);
            this.AutoScaleMode = AutoScaleMode.Dpi;
            // Holds back layout while dozens of controls are created, docked and added, so docking
            // is worked out together when layout resumes rather than after every Add; it pairs
            // with the ResumeLayout call at the end.
            this.SuspendLayout();
            // PageControl1 fills this area. Its pages are laid out against 797 by 474, the size
            // the docked children's bounds below add up to.
            this.ClientSize = new Size(805, 498);
            this.Text = "TXT_INTERFACES";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Visible = true;

            // Docked to fill the form, so its SetBounds values only hold until the first layout
            // pass; after that it follows the form's client area as the form is resized.
            PageControl1 = new AcPageControl { Name = "PageControl1" };
            this.PageControl1.SetBounds(0, 0, 805, 498);
            this.PageControl1.Dock = DockStyle.Fill;
            this.PageControl1.Alignment = TabAlignment.Top;
            this.PageControl1.TabIndex = 0;

            // Added to PageControl1 first, so it is the first tab. Its children are a 40-pixel
            // header panel at the top, a 19-pixel navigator at the bottom, and M_GRD filling the
            // rest.
            TabSheet3 = new AcTabPage { Name = "TabSheet3" };
            this.TabSheet3.Text = Res.Term.Grid;

            DBNavigator1 = new AcDBNavigator { Name = "DBNavigator1" };
            // y 455 is Panel7's 40 plus M_GRD's 415. With the page 474 high, 455 + 19 reaches
            // exactly the bottom edge, which matches what DockStyle.Bottom computes.
            this.DBNavigator1.SetBounds(0, 455, 797, 19);
            this.DBNavigator1.Dock = DockStyle.Bottom;
            this.DBNavigator1.TabIndex = 0;

            // Docked to fill, so its final size is whatever Panel7 and DBNavigator1 leave: 474 −
            // 40 − 19 = 415 pixels high at design size.
            M_GRD_ = new Control { Name = "M_GRD" };
            this.M_GRD_.SetBounds(0, 40, 797, 415);
            this.M_GRD_.Dock = DockStyle.Fill;
            this.M_GRD_.TabIndex = 1;

            Panel7 = new DPanel { Name = "Panel7" };
            this.Panel7.SetBounds(0, 0, 797, 40);
            this.Panel7.Dock = DockStyle.Top;
            this.Panel7.Bordered = true;
            this.Panel7.TabIndex = 2;

            Image16 = new AcPictureBox { Name = "Image16" };
            this.Image16.SetBounds(4, 3, 34, 31);
            this.Image16.Image = ImageLists.LoadPicture("dalretec.application.units.Image16");

            Label16 = new AcLabel { Name = "Label16" };
            this.Label16.SetBounds(48, 4, 69, 15);
            this.Label16.AutoSize = true;
            // Fonts throughout are new Font objects built from this.Font.FontFamily at the moment
            // BuildControls runs. A different form font family changes every label and editor,
            // while the sizes and styles stay the fixed ones set here.
            this.Label16.Font = new Font(this.Font.FontFamily, 9f, FontStyle.Bold, GraphicsUnit.Point);
            // Label16 and Label21 are the only controls in the form given a Tag.
            this.Label16.Tag = 1;
            this.Label16.Text = Res.Term.MachineNo;

            Label21 = new AcLabel { Name = "Label21" };
            this.Label21.SetBounds(48, 20, 227, 15);
            // With AutoSize off the label keeps its 227-pixel width, so long text is cut off
            // rather than widening the label past the header panel.
            this.Label21.AutoSize = false;
            this.Label21.Font = new Font(this.Font.FontFamily, 8.25f, FontStyle.Regular, GraphicsUnit.Point);
            this.Label21.Tag = 2;
            this.Label21.AutoSize = false;
            this.Label21.Text = Res.Term.MachineName;

            this.Panel7.Controls.Add(this.Image16);
            this.Panel7.Controls.Add(this.Label16);
            this.Panel7.Controls.Add(this.Label21);

            // Order matters here. WinForms docks a container's children from the last one added
            // back to the first, so Panel7 claims the top and DBNavigator1 the bottom before M_GRD
            // fills what is left. If M_GRD were added last, it would take the whole page and the
            // other two would overlap it.
            this.TabSheet3.Controls.Add(this.M_GRD_);
            this.TabSheet3.Controls.Add(this.DBNavigator1);
            this.TabSheet3.Controls.Add(this.Panel7);

            TabSheet1 = new AcTabPage { Name = "TabSheet1" };
            // The only page whose caption is a fixed string; the other five take theirs from
            // Res.Term.
            this.TabSheet1.Text = "Data";

            // Each caption label on this page sits about 16 pixels above the editor it names, at
            // the same x. R_NO_LBL at (8,8) heads MachineNoBox at (8,24), R_FIRM_LBL heads
            // MachineNameBox at x 183, and Label3 heads DataTransferLogBox at x 446.
            R_NO_LBL = new AcLabel { Name = "R_NO_LBL" };
            this.R_NO_LBL.SetBounds(8, 8, 66, 14);
            this.R_NO_LBL.AutoSize = true;
            this.R_NO_LBL.Font = new Font(this.Font.FontFamily, 8.25f, FontStyle.Bold, GraphicsUnit.Point);
            this.R_NO_LBL.Text = Res.Term.MachineNo;

            R_FIRM_LBL = new AcLabel { Name = "R_FIRM_LBL" };
            this.R_FIRM_LBL.SetBounds(183, 9, 80, 14);
            this.R_FIRM_LBL.AutoSize = true;
            this.R_FIRM_LBL.Font = new Font(this.Font.FontFamily, 8.25f, FontStyle.Bold, GraphicsUnit.Point);
            this.R_FIRM_LBL.Text = Res.Term.MachineName;

            Label3 = new AcLabel { Name = "Label3" };
            this.Label3.SetBounds(446, 8, 122, 14);
            this.Label3.AutoSize = true;
            this.Label3.Font = new Font(this.Font.FontFamily, 8.25f, FontStyle.Bold, GraphicsUnit.Point);
            this.Label3.Text = Res.Term.DataTransferProtocol;

            Label19 = new AcLabel { Name = "Label19" };
            this.Label19.SetBounds(8, 56, 37, 14);
            this.Label19.AutoSize = true;
            this.Label19.Font = new Font(this.Font.FontFamily, 8.25f, FontStyle.Bold, GraphicsUnit.Point);
            this.Label19.Text = Res.Term.Events;

            Label5 = new AcLabel { Name = "Label5" };
            this.Label5.SetBounds(8, 208, 93, 14);
            this.Label5.AutoSize = true;
            this.Label5.Font = new Font(this.Font.FontFamily, 8.25f, FontStyle.Bold, GraphicsUnit.Point);
            this.Label5.Text = Res.Term.StartCommands;

            Label20 = new AcLabel { Name = "Label20" };
            this.Label20.SetBounds(386, 208, 92, 14);
            this.Label20.AutoSize = true;
            this.Label20.Font = new Font(this.Font.FontFamily, 8.25f, FontStyle.Bold, GraphicsUnit.Point);
            this.Label20.Text = Res.Term.StopCommands;

            MachineNoBox = new TextBox { Name = "MachineNoBox" };
            this.MachineNoBox.SetBounds(8, 24, 160, 23);
            this.MachineNoBox.Font = new Font(this.Font.FontFamily, 9f, FontStyle.Regular, GraphicsUnit.Point);
            // DataField names the column this editor is bound to; no data source is set anywhere
            // in this class.
            this.MachineNoBox.DataField = "mNo";
            // Only MachineNoBox and MachineNameBox carry this string.
            this.MachineNoBox.AccessibleDescription = "I_SRC";
            this.MachineNoBox.TabIndex = 0;

            MachineNameBox = new TextBox { Name = "MachineNameBox" };
            this.MachineNameBox.SetBounds(183, 24, 245, 23);
            this.MachineNameBox.Font = new Font(this.Font.FontFamily, 9f, FontStyle.Regular, GraphicsUnit.Point);
            this.MachineNameBox.DataField = "mName";
            this.MachineNameBox.AccessibleDescription = "I_SRC";
            this.MachineNameBox.TabIndex = 1;

            // Button1 is placed below Button3 (y 107 against 72) but has the lower TabIndex, so
            // Tab reaches it first.
            Button1 = new AcButton { Name = "Button1" };
            this.Button1.SetBounds(332, 107, 113, 25);
            this.Button1.Font = new Font(this.Font.FontFamily, 8.25f, FontStyle.Bold, GraphicsUnit.Point);
            this.Button1.Text = Res.Term.SetDisplay;
            this.Button1.TabIndex = 2;

            Button3 = new AcButton { Name = "Button3" };
            this.Button3.SetBounds(332, 72, 113, 25);
            this.Button3.Font = new Font(this.Font.FontFamily, 8.25f, FontStyle.Bold, GraphicsUnit.Point);
            this.Button3.Text = Res.Term.EditTools;
            this.Button3.TabIndex = 3;

            // A plain Control with a font but no DataField, unlike the editors beside it.
            // DataTransferLogButton at x 698 starts 7 pixels past its right edge (446 + 245 =
            // 691).
            DataTransferLogBox_ = new Control { Name = "DataTransferLogBox" };
            this.DataTransferLogBox_.SetBounds(446, 24, 245, 23);
            this.DataTransferLogBox_.Font = new Font(this.Font.FontFamily, 9f, FontStyle.Regular, GraphicsUnit.Point);
            this.DataTransferLogBox_.TabIndex = 4;

            DataTransferLogButton = new AcButton { Name = "DataTransferLogButton" };
            this.DataTransferLogButton.SetBounds(698, 23, 43, 25);
            this.DataTransferLogButton.Font = new Font(this.Font.FontFamily, 8.25f, FontStyle.Bold, GraphicsUnit.Point);
            this.DataTransferLogButton.Text = Res.Command.Edit;
            this.DataTransferLogButton.TabIndex = 5;

            Button9 = new AcButton { Name = "Button9" };
            this.Button9.SetBounds(586, 451, 168, 20);
            this.Button9.Font = new Font(this.Font.FontFamily, 8.25f, FontStyle.Bold, GraphicsUnit.Point);
            this.Button9.Text = Res.Term.Ok;
            this.Button9.TabIndex = 6;

            // Placed under Label19 at (8,56) with its top at 72. At 298 wide it ends at x 306,
            // leaving room for Button3 and Button1 at x 332.
            EventsBox = new DataGrid { Name = "EventsBox" };
            this.EventsBox.SetBounds(8, 72, 298, 121);
            this.EventsBox.Font = new Font(this.Font.FontFamily, 9f, FontStyle.Regular, GraphicsUnit.Point);
            this.EventsBox.ColumnHeadersVisible = true;
            this.EventsBox.TabIndex = 7;

            // A page control nested inside TabSheet1. Its 160-pixel height includes its own tab
            // strip, and the grid and panels inside its pages are laid out 131 pixels high.
            ActionPages = new AcPageControl { Name = "ActionPages" };
            this.ActionPages.SetBounds(8, 311, 750, 160);
            this.ActionPages.Font = new Font(this.Font.FontFamily, 8.25f, FontStyle.Bold, GraphicsUnit.Point);
            this.ActionPages.TabIndex = 8;

            TabSheet6 = new AcTabPage { Name = "TabSheet6" };
            this.TabSheet6.Text = Res.Term.DisplayActions;

            // The only child of TabSheet6 and docked to fill, so it takes the whole 742 by 131
            // page.
            DBGrid7 = new DataGrid { Name = "DBGrid7" };
            this.DBGrid7.SetBounds(0, 0, 742, 131);
            this.DBGrid7.Dock = DockStyle.Fill;
            this.DBGrid7.Font = new Font(this.Font.FontFamily, 9f, FontStyle.Regular, GraphicsUnit.Point);
            this.DBGrid7.ColumnHeadersVisible = true;
            this.DBGrid7.TabIndex = 0;

            this.TabSheet6.Controls.Add(this.DBGrid7);

            TabSheet7 = new AcTabPage { Name = "TabSheet7" };
            this.TabSheet7.Text = Res.Term.DatabaseActions;

            // Left-docked column 92 wide. Panel4, docked to fill, starts at x 92 and takes the
            // other 650 of the 742.
            Panel3 = new DPanel { Name = "Panel3" };
            this.Panel3.SetBounds(0, 0, 92, 131);
            this.Panel3.Dock = DockStyle.Left;
            this.Panel3.TabIndex = 0;

            Panel5 = new DPanel { Name = "Panel5" };
            // Panel5, Panel6 and Panel8 are not docked and are stacked 23 pixels apart from y 20
            // (20, 43, 66), each carrying a Res.Term caption in its Text.
            this.Panel5.SetBounds(0, 20, 92, 23);
            this.Panel5.Font = new Font(this.Font.FontFamily, 8.25f, FontStyle.Bold, GraphicsUnit.Point);
            this.Panel5.Text = Res.Term.Table;
            this.Panel5.TabIndex = 0;

            Panel6 = new DPanel { Name = "Panel6" };
            this.Panel6.SetBounds(0, 43, 92, 23);
            this.Panel6.Font = new Font(this.Font.FontFamily, 8.25f, FontStyle.Bold, GraphicsUnit.Point);
            this.Panel6.Text = Res.Term.Field;
            this.Panel6.TabIndex = 1;

            Panel8 = new DPanel { Name = "Panel8" };
            this.Panel8.SetBounds(0, 66, 92, 23);
            this.Panel8.Font = new Font(this.Font.FontFamily, 8.25f, FontStyle.Bold, GraphicsUnit.Point);
            this.Panel8.Text = Res.Term.Value;
            this.Panel8.TabIndex = 2;

            this.Panel3.Controls.Add(this.Panel5);
            this.Panel3.Controls.Add(this.Panel6);
            this.Panel3.Controls.Add(this.Panel8);

            Panel4 = new DPanel { Name = "Panel4" };
            this.Panel4.SetBounds(92, 0, 650, 131);
            this.Panel4.Dock = DockStyle.Fill;
            this.Panel4.Text = "Panel4";
            this.Panel4.TabIndex = 1;

            // Added to Panel4 before DBNavigator3, so the bottom dock is worked out first and this
            // control fills what remains.
            DBCtrlGrid1_ = new Control { Name = "DBCtrlGrid1" };
            this.DBCtrlGrid1_.SetBounds(1, 1, 644, 106);
            this.DBCtrlGrid1_.Dock = DockStyle.Fill;
            this.DBCtrlGrid1_.TabIndex = 0;

            DBNavigator3 = new AcDBNavigator { Name = "DBNavigator3" };
            this.DBNavigator3.SetBounds(1, 107, 644, 19);
            this.DBNavigator3.Dock = DockStyle.Bottom;
            this.DBNavigator3.TabIndex = 1;

            this.Panel4.Controls.Add(this.DBCtrlGrid1_);
            this.Panel4.Controls.Add(this.DBNavigator3);

            // Panel4 (fill) is added before Panel3 (left) for the same docking reason as on
            // TabSheet3.
            this.TabSheet7.Controls.Add(this.Panel4);
            this.TabSheet7.Controls.Add(this.Panel3);

            // The inner tab order follows these Add calls: TabSheet6 first, TabSheet7 second.
            this.ActionPages.TabPages.Add(this.TabSheet6);
            this.ActionPages.TabPages.Add(this.TabSheet7);

            // The start and stop grids sit side by side under their labels at y 208. This one ends
            // at x 375 (8 + 367), and StopCommandsBox starts 11 pixels later at 386.
            StartCommandsBox = new DataGrid { Name = "StartCommandsBox" };
            this.StartCommandsBox.SetBounds(8, 224, 367, 73);
            this.StartCommandsBox.Font = new Font(this.Font.FontFamily, 9f, FontStyle.Regular, GraphicsUnit.Point);
            this.StartCommandsBox.ColumnHeadersVisible = true;
            this.StartCommandsBox.TabIndex = 9;

            StopCommandsBox = new DataGrid { Name = "StopCommandsBox" };
            this.StopCommandsBox.SetBounds(386, 224, 368, 73);
            this.StopCommandsBox.Font = new Font(this.Font.FontFamily, 9f, FontStyle.Regular, GraphicsUnit.Point);
            this.StopCommandsBox.ColumnHeadersVisible = true;
            this.StopCommandsBox.TabIndex = 10;

            // None of this page's direct children are docked or anchored, so they keep fixed
            // positions when the form grows. Add order only sets z-order, with earlier-added
            // controls drawn in front where two overlap.
            this.TabSheet1.Controls.Add(this.R_NO_LBL);
            this.TabSheet1.Controls.Add(this.R_FIRM_LBL);
            this.TabSheet1.Controls.Add(this.Label3);
            this.TabSheet1.Controls.Add(this.Label19);
            this.TabSheet1.Controls.Add(this.Label5);
            this.TabSheet1.Controls.Add(this.Label20);
            this.TabSheet1.Controls.Add(this.MachineNoBox);
            this.TabSheet1.Controls.Add(this.MachineNameBox);
            this.TabSheet1.Controls.Add(this.Button1);
            this.TabSheet1.Controls.Add(this.Button3);
            this.TabSheet1.Controls.Add(this.DataTransferLogBox_);
            this.TabSheet1.Controls.Add(this.DataTransferLogButton);
            this.TabSheet1.Controls.Add(this.Button9);
            this.TabSheet1.Controls.Add(this.EventsBox);
            this.TabSheet1.Controls.Add(this.ActionPages);
            this.TabSheet1.Controls.Add(this.StartCommandsBox);
            this.TabSheet1.Controls.Add(this.StopCommandsBox);

            TabSheet2 = new AcTabPage { Name = "TabSheet2" };
            this.TabSheet2.Text = Res.Term.Display;

            // Fill-docked beside the 185-wide Panel2: 185 + 612 = 797, the page width.
            ScrollBox1 = new DPanel { Name = "ScrollBox1" };
            this.ScrollBox1.SetBounds(185, 0, 612, 474);
            this.ScrollBox1.Dock = DockStyle.Fill;
            this.ScrollBox1.TabIndex = 0;

            // Starts hidden. With AutoSize the picture box resizes itself to any image assigned to
            // it, so 129 by 232 is only its initial size.
            Image1 = new AcPictureBox { Name = "Image1" };
            this.Image1.SetBounds(0, 0, 129, 232);
            this.Image1.SizeMode = PictureBoxSizeMode.AutoSize;
            this.Image1.Visible = false;

            this.ScrollBox1.Controls.Add(this.Image1);

            Panel2 = new DPanel { Name = "Panel2" };
            this.Panel2.SetBounds(0, 0, 185, 474);
            this.Panel2.Dock = DockStyle.Left;
            this.Panel2.TabIndex = 1;

            Label18 = new AcLabel { Name = "Label18" };
            this.Label18.SetBounds(4, 69, 41, 14);
            this.Label18.AutoSize = true;
            this.Label18.Font = new Font(this.Font.FontFamily, 8.25f, FontStyle.Bold, GraphicsUnit.Point);
            this.Label18.Text = Res.Term.Shapes;

            Button2 = new AcButton { Name = "Button2" };
            this.Button2.SetBounds(4, 7, 173, 25);
            this.Button2.Font = new Font(this.Font.FontFamily, 8.25f, FontStyle.Bold, GraphicsUnit.Point);
            this.Button2.Text = Res.Term.SelectImage;
            // Anchored left and right but neither top nor bottom, so the button stretches with
            // Panel2's width and is not pinned to either vertical edge. Panel2 is docked left at
            // 185 wide, so the button keeps its 173-pixel width unless Panel2's width changes.
            this.Button2.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            this.Button2.TabIndex = 0;

            Button8 = new AcButton { Name = "Button8" };
            // 448 + 25 = 473 puts this button one pixel above the bottom of the 474-high Panel2 at
            // design size. It has the same anchoring as Button2, so it is not held to the bottom
            // edge.
            this.Button8.SetBounds(6, 448, 173, 25);
            this.Button8.Font = new Font(this.Font.FontFamily, 8.25f, FontStyle.Bold, GraphicsUnit.Point);
            this.Button8.Text = Res.Term.Ok;
            this.Button8.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            this.Button8.TabIndex = 1;

            Button11 = new AcButton { Name = "Button11" };
            this.Button11.SetBounds(4, 38, 173, 25);
            this.Button11.Font = new Font(this.Font.FontFamily, 8.25f, FontStyle.Bold, GraphicsUnit.Point);
            this.Button11.Text = Res.Term.AddShape;
            this.Button11.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            this.Button11.TabIndex = 2;

            DBGrid5 = new DataGrid { Name = "DBGrid5" };
            this.DBGrid5.SetBounds(4, 85, 173, 120);
            this.DBGrid5.Font = new Font(this.Font.FontFamily, 9f, FontStyle.Regular, GraphicsUnit.Point);
            this.DBGrid5.TabIndex = 3;

            // A plain Control sitting just above Button8: 418 + 24 = 442, six pixels before
            // Button8's top.
            TrackBar1_ = new Control { Name = "TrackBar1" };
            this.TrackBar1_.SetBounds(4, 418, 173, 24);
            this.TrackBar1_.TabIndex = 4;

            this.Panel2.Controls.Add(this.Label18);
            this.Panel2.Controls.Add(this.Button2);
            this.Panel2.Controls.Add(this.Button8);
            this.Panel2.Controls.Add(this.Button11);
            this.Panel2.Controls.Add(this.DBGrid5);
            this.Panel2.Controls.Add(this.TrackBar1_);

            // ScrollBox1 (fill) is added before Panel2 (left) so that docking gives Panel2 its 185
            // pixels first.
            this.TabSheet2.Controls.Add(this.ScrollBox1);
            this.TabSheet2.Controls.Add(this.Panel2);

            // Buttons on this page form a row at y 327 (x 8, 304, 456, 608) and a second row at y
            // 358 (x 8 and 608), with Button10 alone at y 447.
            Tools = new AcTabPage { Name = "Tools" };
            this.Tools.Text = Res.Term.Tools;

            Label1 = new AcLabel { Name = "Label1" };
            this.Label1.SetBounds(8, 8, 45, 14);
            this.Label1.AutoSize = true;
            this.Label1.Font = new Font(this.Font.FontFamily, 8.25f, FontStyle.Bold, GraphicsUnit.Point);
            this.Label1.Text = Res.Term.Stations;

            StationsNavigator = new AcDBNavigator { Name = "StationsNavigator" };
            // Sits directly under StationsGrid (24 + 276 = 300). At 747 wide it spans below both
            // the grid and ListBox1, which ends at x 754.
            this.StationsNavigator.SetBounds(8, 300, 747, 21);
            this.StationsNavigator.TabIndex = 0;

            StationsGrid = new DataGrid { Name = "StationsGrid" };
            this.StationsGrid.SetBounds(8, 24, 561, 276);
            this.StationsGrid.Font = new Font(this.Font.FontFamily, 9f, FontStyle.Regular, GraphicsUnit.Point);
            this.StationsGrid.TabIndex = 1;

            Button5 = new AcButton { Name = "Button5" };
            this.Button5.SetBounds(608, 327, 147, 25);
            this.Button5.Font = new Font(this.Font.FontFamily, 8.25f, FontStyle.Bold, GraphicsUnit.Point);
            this.Button5.Text = Res.Term.Start;
            this.Button5.TabIndex = 2;

            Button10 = new AcButton { Name = "Button10" };
            this.Button10.SetBounds(608, 447, 147, 25);
            this.Button10.Font = new Font(this.Font.FontFamily, 8.25f, FontStyle.Bold, GraphicsUnit.Point);
            this.Button10.Text = Res.Term.Back;
            this.Button10.TabIndex = 3;

            Button12 = new AcButton { Name = "Button12" };
            this.Button12.SetBounds(456, 327, 146, 25);
            this.Button12.Font = new Font(this.Font.FontFamily, 8.25f, FontStyle.Bold, GraphicsUnit.Point);
            this.Button12.Text = Res.Term.SafeStart;
            this.Button12.TabIndex = 4;

            Button13 = new AcButton { Name = "Button13" };
            this.Button13.SetBounds(608, 358, 146, 25);
            this.Button13.Font = new Font(this.Font.FontFamily, 8.25f, FontStyle.Bold, GraphicsUnit.Point);
            this.Button13.Text = Res.Term.Visualize;
            // Button13 and Button14 are the only controls in the form created disabled, and
            // nothing in this class enables them.
            this.Button13.Enabled = false;
            this.Button13.TabIndex = 5;

            Button14 = new AcButton { Name = "Button14" };
            this.Button14.SetBounds(304, 327, 146, 25);
            this.Button14.Font = new Font(this.Font.FontFamily, 8.25f, FontStyle.Bold, GraphicsUnit.Point);
            this.Button14.Text = Res.Term.Stop;
            this.Button14.Enabled = false;
            this.Button14.TabIndex = 6;

            Button15 = new AcButton { Name = "Button15" };
            this.Button15.SetBounds(8, 327, 146, 25);
            this.Button15.Font = new Font(this.Font.FontFamily, 8.25f, FontStyle.Bold, GraphicsUnit.Point);
            this.Button15.Text = Res.Term.SendTestString;
            this.Button15.TabIndex = 7;

            // Beside StationsGrid: the grid ends at x 569 (8 + 561) and the list starts at 576,
            // with its top 20 pixels below the grid's.
            ListBox1 = new AcListBox { Name = "ListBox1" };
            this.ListBox1.SetBounds(576, 44, 178, 256);
            this.ListBox1.Font = new Font(this.Font.FontFamily, 9f, FontStyle.Regular, GraphicsUnit.Point);
            this.ListBox1.TabIndex = 8;

            Button16 = new AcButton { Name = "Button16" };
            this.Button16.SetBounds(8, 358, 146, 25);
            this.Button16.Font = new Font(this.Font.FontFamily, 8.25f, FontStyle.Bold, GraphicsUnit.Point);
            this.Button16.Text = Res.Term.DisconnectTool;
            this.Button16.TabIndex = 9;

            this.Tools.Controls.Add(this.Label1);
            this.Tools.Controls.Add(this.StationsNavigator);
            this.Tools.Controls.Add(this.StationsGrid);
            this.Tools.Controls.Add(this.Button5);
            this.Tools.Controls.Add(this.Button10);
            this.Tools.Controls.Add(this.Button12);
            this.Tools.Controls.Add(this.Button13);
            this.Tools.Controls.Add(this.Button14);
            this.Tools.Controls.Add(this.Button15);
            this.Tools.Controls.Add(this.ListBox1);
            this.Tools.Controls.Add(this.Button16);

            TabSheet4 = new AcTabPage { Name = "TabSheet4" };
            this.TabSheet4.Text = Res.Term.Tracking;

            Panel1 = new DPanel { Name = "Panel1" };
            // 631 + 166 = 797. TrackingGrid fills the remaining 631 because it is added to
            // TabSheet4 before this panel.
            this.Panel1.SetBounds(631, 0, 166, 474);
            this.Panel1.Dock = DockStyle.Right;
            this.Panel1.Bordered = true;
            this.Panel1.TabIndex = 0;

            Button4 = new AcButton { Name = "Button4" };
            this.Button4.SetBounds(6, 448, 147, 25);
            this.Button4.Font = new Font(this.Font.FontFamily, 8.25f, FontStyle.Bold, GraphicsUnit.Point);
            this.Button4.Text = Res.Term.Ok;
            this.Button4.TabIndex = 0;

            this.Panel1.Controls.Add(this.Button4);

            // Created through the TablePanel alias, which names the same AcTablePanel type the
            // field is declared with.
            TrackingGrid = new TablePanel { Name = "TrackingGrid" };
            this.TrackingGrid.SetBounds(0, 0, 631, 474);
            this.TrackingGrid.Dock = DockStyle.Fill;
            this.TrackingGrid.TabIndex = 1;

            this.TabSheet4.Controls.Add(this.TrackingGrid);
            this.TabSheet4.Controls.Add(this.Panel1);

            // On this page labels pair with editors by x and a gap of about 16 pixels: Label12 at
            // (457,316) over DBEdit7 at (457,333), Label13 at 528 over DBComboBox1, FormatLabel at
            // 644 over FormatBox, and ValueLabel at (457,365) over ValueBox at 381.
            TabSheet5 = new AcTabPage { Name = "TabSheet5" };
            this.TabSheet5.Text = Res.Term.Protocols;

            Label4 = new AcLabel { Name = "Label4" };
            this.Label4.SetBounds(8, 8, 46, 14);
            this.Label4.AutoSize = true;
            this.Label4.Font = new Font(this.Font.FontFamily, 8.25f, FontStyle.Bold, GraphicsUnit.Point);
            this.Label4.Text = Res.Term.Protocol;

            Label6 = new AcLabel { Name = "Label6" };
            this.Label6.SetBounds(9, 406, 46, 14);
            this.Label6.AutoSize = true;
            this.Label6.Font = new Font(this.Font.FontFamily, 8.25f, FontStyle.Bold, GraphicsUnit.Point);
            this.Label6.Text = Res.Term.Example;

            Label7 = new AcLabel { Name = "Label7" };
            this.Label7.SetBounds(8, 56, 58, 14);
            this.Label7.AutoSize = true;
            this.Label7.Font = new Font(this.Font.FontFamily, 8.25f, FontStyle.Bold, GraphicsUnit.Point);
            this.Label7.Text = Res.Term.Messages;

            MessageLabel = new AcLabel { Name = "MessageLabel" };
            this.MessageLabel.SetBounds(9, 243, 51, 14);
            this.MessageLabel.AutoSize = true;
            this.MessageLabel.Font = new Font(this.Font.FontFamily, 8.25f, FontStyle.Bold, GraphicsUnit.Point);
            this.MessageLabel.Text = Res.Term.Message;

            Label9 = new AcLabel { Name = "Label9" };
            this.Label9.SetBounds(9, 290, 63, 14);
            this.Label9.AutoSize = true;
            this.Label9.Font = new Font(this.Font.FontFamily, 8.25f, FontStyle.Bold, GraphicsUnit.Point);
            this.Label9.Text = Res.Term.Description;

            Label10 = new AcLabel { Name = "Label10" };
            this.Label10.SetBounds(457, 8, 106, 14);
            this.Label10.AutoSize = true;
            this.Label10.Font = new Font(this.Font.FontFamily, 8.25f, FontStyle.Bold, GraphicsUnit.Point);
            this.Label10.Text = Res.Term.MessageStructure;

            Label11 = new AcLabel { Name = "Label11" };
            this.Label11.SetBounds(165, 243, 39, 14);
            this.Label11.AutoSize = true;
            this.Label11.Font = new Font(this.Font.FontFamily, 8.25f, FontStyle.Bold, GraphicsUnit.Point);
            this.Label11.Text = Res.Term.Length;

            Label12 = new AcLabel { Name = "Label12" };
            this.Label12.SetBounds(457, 316, 39, 14);
            this.Label12.AutoSize = true;
            this.Label12.Font = new Font(this.Font.FontFamily, 8.25f, FontStyle.Bold, GraphicsUnit.Point);
            this.Label12.Text = Res.Term.Length;

            Label13 = new AcLabel { Name = "Label13" };
            this.Label13.SetBounds(528, 316, 26, 14);
            this.Label13.AutoSize = true;
            this.Label13.Font = new Font(this.Font.FontFamily, 8.25f, FontStyle.Bold, GraphicsUnit.Point);
            this.Label13.Text = Res.Term.Type;

            ValueLabel = new AcLabel { Name = "ValueLabel" };
            this.ValueLabel.SetBounds(457, 365, 30, 14);
            this.ValueLabel.AutoSize = true;
            this.ValueLabel.Font = new Font(this.Font.FontFamily, 8.25f, FontStyle.Bold, GraphicsUnit.Point);
            this.ValueLabel.Text = Res.Term.Value;

            FormatLabel = new AcLabel { Name = "FormatLabel" };
            this.FormatLabel.SetBounds(644, 317, 39, 14);
            this.FormatLabel.AutoSize = true;
            this.FormatLabel.Font = new Font(this.Font.FontFamily, 8.25f, FontStyle.Bold, GraphicsUnit.Point);
            this.FormatLabel.Text = Res.Term.Format;

            Label17 = new AcLabel { Name = "Label17" };
            this.Label17.SetBounds(644, 365, 52, 14);
            this.Label17.AutoSize = true;
            this.Label17.Font = new Font(this.Font.FontFamily, 8.25f, FontStyle.Bold, GraphicsUnit.Point);
            this.Label17.Text = Res.Term.Multiplier;

            ExampleGrid = new AcDataGrid { Name = "ExampleGrid" };
            this.ExampleGrid.SetBounds(9, 424, 755, 58);
            // At 6.75 points, the smallest font in the form.
            this.ExampleGrid.Font = new Font(this.Font.FontFamily, 6.75f, FontStyle.Regular, GraphicsUnit.Point);
            this.ExampleGrid.TabIndex = 0;

            ProtocolBox = new TextBox { Name = "ProtocolBox" };
            this.ProtocolBox.SetBounds(8, 24, 206, 23);
            this.ProtocolBox.Font = new Font(this.Font.FontFamily, 9f, FontStyle.Regular, GraphicsUnit.Point);
            // The only editor bound to an mp field and the only one marked IP_SRC.
            this.ProtocolBox.DataField = "mpName";
            this.ProtocolBox.AccessibleDescription = "IP_SRC";
            this.ProtocolBox.TabIndex = 1;

            Button7 = new AcButton { Name = "Button7" };
            this.Button7.SetBounds(259, 381, 158, 25);
            this.Button7.Font = new Font(this.Font.FontFamily, 8.25f, FontStyle.Bold, GraphicsUnit.Point);
            this.Button7.Text = Res.Term.Ok;
            this.Button7.TabIndex = 2;

            MessagesList = new DataGrid { Name = "MessagesList" };
            this.MessagesList.SetBounds(8, 72, 225, 137);
            this.MessagesList.Font = new Font(this.Font.FontFamily, 9f, FontStyle.Regular, GraphicsUnit.Point);
            this.MessagesList.TabIndex = 3;

            MessageBox = new TextBox { Name = "MessageBox" };
            this.MessageBox.SetBounds(9, 259, 146, 23);
            this.MessageBox.Font = new Font(this.Font.FontFamily, 9f, FontStyle.Regular, GraphicsUnit.Point);
            this.MessageBox.DataField = "mmName";
            this.MessageBox.AccessibleDescription = "IM_SRC";
            this.MessageBox.TabIndex = 4;

            DBGrid4 = new DataGrid { Name = "DBGrid4" };
            this.DBGrid4.SetBounds(476, 24, 278, 255);
            this.DBGrid4.Font = new Font(this.Font.FontFamily, 9f, FontStyle.Regular, GraphicsUnit.Point);
            this.DBGrid4.ColumnHeadersVisible = true;
            this.DBGrid4.TabIndex = 5;

            // Sits just under MessagesList, which ends at y 209 (72 + 137).
            DBNavigator4 = new AcDBNavigator { Name = "DBNavigator4" };
            this.DBNavigator4.SetBounds(8, 210, 225, 21);
            this.DBNavigator4.TabIndex = 6;

            // Sits just under DBGrid4, which ends at y 279 (24 + 255).
            DBNavigator5 = new AcDBNavigator { Name = "DBNavigator5" };
            this.DBNavigator5.SetBounds(457, 280, 297, 21);
            this.DBNavigator5.TabIndex = 7;

            DBEdit6 = new TextBox { Name = "DBEdit6" };
            this.DBEdit6.SetBounds(165, 259, 68, 23);
            this.DBEdit6.Font = new Font(this.Font.FontFamily, 9f, FontStyle.Regular, GraphicsUnit.Point);
            this.DBEdit6.DataField = "mmStructureLength";
            this.DBEdit6.AccessibleDescription = "IM_SRC";
            // The only read-only editor in the form, so the value bound to mmStructureLength can
            // be seen but not typed.
            this.DBEdit6.ReadOnly = true;
            this.DBEdit6.TabIndex = 8;

            DBEdit7 = new TextBox { Name = "DBEdit7" };
            this.DBEdit7.SetBounds(457, 333, 59, 23);
            this.DBEdit7.Font = new Font(this.Font.FontFamily, 9f, FontStyle.Regular, GraphicsUnit.Point);
            this.DBEdit7.DataField = "msLength";
            this.DBEdit7.AccessibleDescription = "IS_SRC";
            this.DBEdit7.TabIndex = 9;

            DBComboBox1 = new ComboBox { Name = "DBComboBox1" };
            this.DBComboBox1.SetBounds(528, 333, 104, 23);
            this.DBComboBox1.Font = new Font(this.Font.FontFamily, 9f, FontStyle.Regular, GraphicsUnit.Point);
            this.DBComboBox1.DataField = "msType";
            this.DBComboBox1.AccessibleDescription = "IS_SRC";
            // The four choices are fixed in code, not read from data, so changing this list
            // changes what can be picked for msType.
            this.DBComboBox1.Items.AddRange(new object[] { "Header", "Space", "Variable", "Value" });
            this.DBComboBox1.TabIndex = 10;

            ValueBox = new TextBox { Name = "ValueBox" };
            this.ValueBox.SetBounds(457, 381, 175, 23);
            this.ValueBox.Font = new Font(this.Font.FontFamily, 9f, FontStyle.Regular, GraphicsUnit.Point);
            this.ValueBox.DataField = "msName";
            this.ValueBox.AccessibleDescription = "IS_SRC";
            this.ValueBox.TabIndex = 11;

            DBMemo1 = new AcDBMemo { Name = "DBMemo1" };
            this.DBMemo1.SetBounds(9, 306, 224, 90);
            this.DBMemo1.Font = new Font(this.Font.FontFamily, 9f, FontStyle.Regular, GraphicsUnit.Point);
            this.DBMemo1.DataField = "mmDescription";
            this.DBMemo1.AccessibleDescription = "IM_SRC";
            this.DBMemo1.TabIndex = 12;

            FormatBox = new ComboBox { Name = "FormatBox" };
            this.FormatBox.SetBounds(644, 333, 120, 23);
            this.FormatBox.Font = new Font(this.Font.FontFamily, 9f, FontStyle.Regular, GraphicsUnit.Point);
            this.FormatBox.DataField = "msFormat";
            this.FormatBox.AccessibleDescription = "IS_SRC";
            // Like DBComboBox1, a fixed list of four choices for msFormat set in code.
            this.FormatBox.Items.AddRange(new object[] { "Integer", "Decimal", "Text", "DateTime" });
            // FormatBox is added to the page before DBEdit5 but gets TabIndex 14 against DBEdit5's
            // 13. Tab therefore goes ValueBox (11), DBMemo1 (12), DBEdit5 (13), then FormatBox
            // (14), because TabIndex, not Add order, decides this.
            this.FormatBox.TabIndex = 14;

            DBEdit5 = new TextBox { Name = "DBEdit5" };
            this.DBEdit5.SetBounds(644, 381, 120, 23);
            this.DBEdit5.Font = new Font(this.Font.FontFamily, 9f, FontStyle.Regular, GraphicsUnit.Point);
            this.DBEdit5.DataField = "msMultiplier";
            this.DBEdit5.AccessibleDescription = "IS_SRC";
            this.DBEdit5.TabIndex = 13;

            // No child of this page is docked or anchored, so all of them keep the fixed positions
            // set above.
            this.TabSheet5.Controls.Add(this.Label4);
            this.TabSheet5.Controls.Add(this.Label6);
            this.TabSheet5.Controls.Add(this.Label7);
            this.TabSheet5.Controls.Add(this.MessageLabel);
            this.TabSheet5.Controls.Add(this.Label9);
            this.TabSheet5.Controls.Add(this.Label10);
            this.TabSheet5.Controls.Add(this.Label11);
            this.TabSheet5.Controls.Add(this.Label12);
            this.TabSheet5.Controls.Add(this.Label13);
            this.TabSheet5.Controls.Add(this.ValueLabel);
            this.TabSheet5.Controls.Add(this.FormatLabel);
            this.TabSheet5.Controls.Add(this.Label17);
            this.TabSheet5.Controls.Add(this.ExampleGrid);
            this.TabSheet5.Controls.Add(this.ProtocolBox);
            this.TabSheet5.Controls.Add(this.Button7);
            this.TabSheet5.Controls.Add(this.MessagesList);
            this.TabSheet5.Controls.Add(this.MessageBox);
            this.TabSheet5.Controls.Add(this.DBGrid4);
            this.TabSheet5.Controls.Add(this.DBNavigator4);
            this.TabSheet5.Controls.Add(this.DBNavigator5);
            this.TabSheet5.Controls.Add(this.DBEdit6);
            this.TabSheet5.Controls.Add(this.DBEdit7);
            this.TabSheet5.Controls.Add(this.DBComboBox1);
            this.TabSheet5.Controls.Add(this.ValueBox);
            this.TabSheet5.Controls.Add(this.DBMemo1);
            this.TabSheet5.Controls.Add(this.FormatBox);
            this.TabSheet5.Controls.Add(this.DBEdit5);

            // Add order sets the tab order on screen: TabSheet3, TabSheet1, TabSheet2, Tools,
            // TabSheet4, TabSheet5. The numbers in the field names do not follow that order.
            this.PageControl1.TabPages.Add(this.TabSheet3);
            this.PageControl1.TabPages.Add(this.TabSheet1);
            this.PageControl1.TabPages.Add(this.TabSheet2);
            this.PageControl1.TabPages.Add(this.Tools);
            this.PageControl1.TabPages.Add(this.TabSheet4);
            this.PageControl1.TabPages.Add(this.TabSheet5);

            // Added last, after every nested control is in place, so the whole tree joins the form
            // in one step.
            this.Controls.Add(this.PageControl1);

            // Passing false lifts the suspension without forcing an immediate layout; the pending
            // docking is applied on the next layout pass.
            this.ResumeLayout(false);
        }

        /// <summary>
        /// BaseForm's constructor runs before BuildControls, so any Font it sets on the form is
        /// already in effect when the controls copy this.Font.FontFamily. All fields are assigned
        /// once this constructor returns.
        /// </summary>
        public I_FRM()
        {
            BuildControls();
        }
    }
}
