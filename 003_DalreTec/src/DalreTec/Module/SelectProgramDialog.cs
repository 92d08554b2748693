/*
 * A dialog for checking one or more programmes in a DalretecProgramFrame tree. Locked is true
 * whenever no row is checked, and is refreshed when the form loads and after each check.
 * ShowOnlyActivesClick runs when the frame has loaded its data and whenever the active-only box is
 * clicked. It walks every node, gives checkboxes only to programme nodes, and hides inactive ones
 * while the box is ticked. SelectedCount and SelectedValue read the checked rows after Execute.
 */
using System;
using System.Windows.Forms;
using Zentevik.Connector;
using Zentevik.Controls;
using DalreTec.Base;
using static DalreTec.Base.Res;
using DalreTec.Setup;

namespace DalreTec.Module
{
    public class SelectProgramDialog : BaseDialog
    {
        public SelectProgramDialog()
        {
            BuildControls();
            ProgramFrame_.ProgramGrid.Options = (TreeGridOptions)4254;
            ProgramFrame_.ProgramGrid.OnChecked += (_, _) => Locked = ProgramFrame_.SelectedCount == 0;
            Load += (_, _) => Locked = ProgramFrame_.SelectedCount == 0;
            ProgramFrame_.OnLoaded += (_, _) => ShowOnlyActivesClick();
            ShowOnlyActivesBox.Click += (_, _) => ShowOnlyActivesClick();
        }

        /// <summary>Number of programme rows currently checked.</summary>
        public int SelectedCount => ProgramFrame_.SelectedCount;

        /// <summary>Program number of the checked row at the given index (0-based).</summary>
        public string SelectedValue(int index)
        {
            // Walks the checked nodes in grid order and returns the programme number of the one at
            // position index; index 1 gives the second checked node. Every checked node counts, so
            // if the node at that position carries no programme data, or index is past the last
            // one, the result is empty.
            int counter = 0;
            TreeGridNode? node = ProgramFrame_.ProgramGrid.GetFirstChecked();
            while (node != null)
            {
                if (counter == index && node.GetData() is DalretecProgramData d)
                    return d.ProgramNo;
                counter++;
                node = ProgramFrame_.ProgramGrid.GetNextChecked(node);
            }
            return "";
        }

        protected override void SetConnector(Connector? connector)
        {
            base.SetConnector(connector);
            ProgramFrame_.Connector = connector;
        }

        public bool Execute()
        {
            // Checks from an earlier use are cleared before the dialog opens, so the result holds
            // only what is checked this time; OK and Yes both count as accepted.
            ProgramFrame_.ProgramGrid.ClearChecked();

            DialogResult r = ShowDialog();
            return r == DialogResult.OK || r == DialogResult.Yes;
        }

        private void ShowOnlyActivesClick()
        {
            TreeGrid g = ProgramFrame_.ProgramGrid;
            g.FullExpand(null);
            // Turning the filter on clears all checks, so no row hidden as inactive can stay
            // checked out of sight.
            if (ShowOnlyActivesBox.Checked) g.ClearChecked();

            TreeGridNode? node = g.GetFirst();
            while (node != null)
            {
                if (node.GetData() is DalretecProgramData d)
                {
                    // Only nodes of type dtProgram get a checkbox; a node stays visible when it is
                    // active or when the box is unticked.
                    g.SetCheckBox(node, d.Type == DalretecProgramDataType.dtProgram);
                    g.SetIsVisible(node, d.Active || !ShowOnlyActivesBox.Checked);
                }
                node = g.GetNext(node);
            }
        }

        private void BuildControls()
        {
			BuildFooter();
			SuspendLayout();

			ClientSize = new System.Drawing.Size(418, 469);
			Text = Term.SelectProgram;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;

			YesButton.Text = Command.Select;
			NoButton.Visible = false;

			ProgramFrame_ = new DalreTec.Setup.DalretecProgramFrame { Name = "ProgramFrame" };
			ProgramFrame_.SetBounds(0, 0, 418, 392);
			ProgramFrame_.Dock = DockStyle.Fill;
			ProgramFrame_.TabIndex = 1;

			ProgramImages = DalreTec.Base.ImageLists.Load("dalretec.module.programdialog.ProgramImages");

			Panel1 = new DPanel { Name = "Panel1" };
			Panel1.SetBounds(0, 392, 418, 29);
			Panel1.Dock = DockStyle.Bottom;
			Panel1.Bordered = false;
			Panel1.Text = "Panel1";
			Panel1.ShowCaption = false;
			Panel1.TabIndex = 2;

			// The box starts ticked, so the first load shows only active programmes and clears any
			// checks.
			ShowOnlyActivesBox = new AcCheckBox
			{
				Name = "ShowOnlyActivesBox",
				Checked = true,
				Text = Term.ActiveProjectsOnly
			};
			ShowOnlyActivesBox.SetBounds(4, 3, 165, 23);
			ShowOnlyActivesBox.Dock = DockStyle.Fill;
			ShowOnlyActivesBox.TabIndex = 0;

			var showOnlyActivesBoxMargin = new DPanel
			{
				Name = "ShowOnlyActivesBox_Margin",
				Dock = DockStyle.Left,
				Padding = new Padding(4, 3, 3, 3),
				Bordered = false
			};
			showOnlyActivesBoxMargin.Width = 172; showOnlyActivesBoxMargin.Height = 29;
			ShowOnlyActivesBox.Dock = DockStyle.Fill;
			showOnlyActivesBoxMargin.Controls.Add(ShowOnlyActivesBox);
			Panel1.Controls.Add(showOnlyActivesBoxMargin);
			Controls.Add(ProgramFrame_);
			Controls.Add(Panel1);
			// FooterPanel goes to the back so it is docked first and takes the bottom edge, with
			// Panel1 above it.
			FooterPanel.SendToBack();
			ResumeLayout(false);
		}
		internal System.Windows.Forms.ImageList ProgramImages;
		internal DalreTec.Setup.DalretecProgramFrame ProgramFrame_;
		internal DPanel Panel1;
		internal AcCheckBox ShowOnlyActivesBox;
	}
}
