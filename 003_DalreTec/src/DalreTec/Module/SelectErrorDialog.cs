/*
 * A dialog for choosing one error entry from an ErrorFrame tree, with a text box above it whose
 * text is passed to the frame's Filter on every change. The Yes button is enabled only while the
 * focused node is a leaf. Execute loads the frame and returns whether the dialog was accepted, and
 * ErrorNo then gives the number of the frame's current data, or an empty string.
 */
using System.Windows.Forms;
using Zentevik.Connector;
using Zentevik.Controls;
using DalreTec.Base;
using static DalreTec.Base.Res;

namespace DalreTec.Module
{
    public class SelectErrorDialog : BaseDialog
    {
        private int _adminLevel;
        internal ImageList ErrorImages;
        internal ErrorFrame ErrorFrame_;
        internal AcEdit FilterBox;

        public SelectErrorDialog()
        {
            BuildControls();
            ModalButtons.Wire(this, YesButton, NoButton, CancelButton);
            ErrorFrame_.ErrorGrid.OnChange += (_, _) => ErrorFrameErrorGridChange();
            FilterBox.TextChanged += (_, _) => ErrorFrame_.Filter = FilterBox.Text;
            Shown += (_, _) =>
            {
                // The admin level is read each time the dialog is shown, and only when a connector
                // is set.
                if (Connector != null)
                    _adminLevel = Connector.GetAdminLevel(Connector.UserName);
            };
        }

        public string ErrorNo => ErrorFrame_.Data == null ? "" : ErrorFrame_.Data.No;

        protected override void SetConnector(Connector? connector)
        {
            base.SetConnector(connector);
            // HideDisabled is set on every call, and the connector is passed on even when it is
            // null.
            ErrorFrame_.HideDisabled = true;
            ErrorFrame_.Connector = connector;
        }

        private void ErrorFrameErrorGridChange()
        {
            TreeGridNode node = ErrorFrame_.ErrorGrid.FocusedNode;
            // Only a focused node without children enables Yes; no focus or a child count above
            // zero disables it.
            YesButton.Enabled = node != null && !(node.ChildCount > 0);
        }

        public bool Execute()
        {
            ErrorFrame_.Load();

            YesButton.Text = Command.Select3;
            NoButton.Visible = false;
            // The No button's container is hidden too, not only the button.
            NoButton.Parent.Visible = false;
            return ModalButtons.Accepted(ShowDialog());
        }
        private void BuildControls()
        {
			BuildFooter();
			SuspendLayout();

			// Dialog
			ClientSize = new System.Drawing.Size(456, 506);
            Text = Term.SelectError;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;

			// ErrorFrame_ filled in remaining space.
			ErrorFrame_ = new ErrorFrame { Name = "ErrorFrame" };
			ErrorFrame_.SetBounds(0, 23, 456, 435);
			ErrorFrame_.Dock = DockStyle.Fill;
			ErrorFrame_.TabIndex = 0;

			ErrorImages = ImageLists.Load("dalretec.module.errordialog.ErrorImages");

			// FilterBox on top.
			FilterBox = new AcEdit { Name = "FilterBox" };
			FilterBox.SetBounds(0, 0, 456, 23);
			FilterBox.Dock = DockStyle.Top;
			FilterBox.TabIndex = 2;

			Controls.Add(ErrorFrame_);
			FooterPanel.SendToBack();
			Controls.Add(FilterBox);
			ResumeLayout(false);
		}
	}
}
