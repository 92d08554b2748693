/*
 * Builds the report dialog's controls in code: a bottom strip of three options and two buttons, a
 * tree view filling the middle, and a top strip with a search box and two glyph buttons.
 * BuildControls creates every control, nests them in their panels and adds the three main regions
 * to the form. Docking decides the final layout, so the order in which controls are added matters
 * as much as their Bounds.
 */
using System.Drawing;
using System.Windows.Forms;

using Zentevik.Controls;

#pragma warning disable CS8618

namespace DalreTec.Reports
{
	/// <summary>
	/// Its fields stay unset until BuildControls runs, which is why the nullable warning CS8618 is
	/// disabled above.
	/// </summary>
	public class DX_ReportDialog : Base.BaseForm
	{
		internal ImageList ImageLst;
		internal AcTablePanel LowerPanel;
		internal AcCheckBox SAVE_ON_SEND;
		internal AcCheckBox SEND_TO_ALL;
		internal AcCheckBox CURR_ROW_ONLY;
		internal AcButton SendBtn;
		internal AcButton PreviewBtn;
		internal AcTreeView TreeGrd;
		internal DPanel UpperPanel;
		internal AcButton FavouriteButton;
		internal AcButton SearchButton;
		internal AcEdit SearchBox;

		/// <summary>
		/// Layout is suspended while controls are added so docking is worked out once.
		/// ResumeLayout(false) turns it back on without forcing an immediate layout pass.
		/// </summary>
		private void BuildControls()
		{
			// Sizes below are written for 96 DPI and scaled by the ratio of the real DPI to 96.
			AutoScaleDimensions = new SizeF(96F, 96F);
			AutoScaleMode = AutoScaleMode.Dpi;

			SuspendLayout();

			ClientSize = new Size(554, 504);
			Text	   = Base.Res.Command.Reports;

			// Each step keeps one dimension of the current minimum. After both steps the minimum
			// is 480 by 360, so the order of the two steps does not change the result.
			MinimumSize = new Size(MinimumSize.Width, 360);
			MinimumSize = new Size(480, MinimumSize.Height);
			StartPosition = FormStartPosition.CenterParent;

			ImageLst = Base.ImageLists.Load("unReport.ImageLst");

			LowerPanel = new()
			{
				Name = "LowerPanel",
				Bounds = new Rectangle(0, 471, 554, 33),
				Dock = DockStyle.Bottom,
				TabIndex = 0
			};

			// The Bounds step by 109 pixels (3, 112, 221, 330, 439), laying the five bottom
			// controls out from left to right.
			SAVE_ON_SEND = new()
			{
				Name = "SAVE_ON_SEND",
				Bounds = new Rectangle(3, 3, 106, 27),
				Dock = DockStyle.Fill,
				Font = new(Font.FontFamily, 8.25F, FontStyle.Bold, GraphicsUnit.Point),
				Text = Base.Res.Term.SaveOnSend,
				Checked = true,
				TabIndex = 0
			};

			SEND_TO_ALL = new()
			{
				Name = "SEND_TO_ALL",
				Bounds = new Rectangle(112, 3, 106, 27),
				Dock = DockStyle.Fill,
				Font = new(Font.FontFamily, 8.25F, FontStyle.Bold, GraphicsUnit.Point),
				Text = Base.Res.Term.SendToAll,
				TabIndex = 1
			};

			CURR_ROW_ONLY = new()
			{
				Name = "CURR_ROW_ONLY",
				Bounds = new Rectangle(221, 3, 106, 27),
				Dock = DockStyle.Fill,
				Font = new Font(Font.FontFamily, 8.25F, FontStyle.Bold, GraphicsUnit.Point),
				Text = Base.Res.Term.OnlySelected,
				Checked = true,
				TabIndex = 2
			};

			SendBtn = new()
			{
				Name = "SendBtn",
				Bounds = new Rectangle(330, 3, 106, 27),
				Dock = DockStyle.Fill,
				Font = new Font(Font.FontFamily, 8.25F, FontStyle.Bold, GraphicsUnit.Point),
				Text = "TXT_SEND",
				TabIndex = 3
			};

			PreviewBtn = new()
			{
				Name = "PreviewBtn",
				Bounds = new Rectangle(439, 3, 110, 27),
				Dock = DockStyle.Fill,
				Font = new Font(Font.FontFamily, 8.25F, FontStyle.Bold, GraphicsUnit.Point),
				Text = "TXT_PREVIEW",
				TabIndex = 4
			};

			LowerPanel.Controls.Add(this.PreviewBtn);
			LowerPanel.Controls.Add(this.SendBtn);
			LowerPanel.Controls.Add(this.CURR_ROW_ONLY);
			LowerPanel.Controls.Add(this.SEND_TO_ALL);
			LowerPanel.Controls.Add(this.SAVE_ON_SEND);

			TreeGrd = new()
			{
				Name = "TreeGrd",
				Bounds = new Rectangle(0, 32, 554, 439),
				Dock = DockStyle.Fill,
				Font = new Font(Font.FontFamily, 9f, FontStyle.Regular, GraphicsUnit.Point),
				TabIndex = 1
			};

			UpperPanel = new()
			{
				Name = "UpperPanel",
				Bounds = new Rectangle(0, 0, 554, 32),
				Dock = DockStyle.Top,
				Text = nameof(UpperPanel),
				ShowCaption = false,
				TabIndex = 2
			};

			FavouriteButton = new()
			{
				Name = "FavouriteButton",
				Bounds = new Rectangle(519, 3, 32, 26),
				Dock = DockStyle.Fill,
				Font = new Font(Font.FontFamily, 8.25F, FontStyle.Regular, GraphicsUnit.Point),
				Glyph = Base.ImageLists.LoadGlyph("unReport.FavouriteButton", 2),
				GlyphFrames = 2
			};

			SearchButton = new()
			{
				Name = "SearchButton",
				Bounds = new Rectangle(483, 3, 32, 26),
				Dock = DockStyle.Fill,
				Font = new Font(Font.FontFamily, 8.25F, FontStyle.Regular, GraphicsUnit.Point),
				Glyph = Base.ImageLists.LoadGlyph("unReport.SearchButton", 1),
				GlyphFrames = 1
			};

			SearchBox = new()
			{
				Name = "SearchBox",
				Bounds = new Rectangle(4, 4, 474, 23),
				Dock = DockStyle.Fill,
				Font = new Font(Font.FontFamily, 9f, FontStyle.Regular, GraphicsUnit.Point),
				TabIndex = 0
			};

			// Each top control sits in a borderless padded panel, so the panel's padding gives the
			// control its margin.
			var m1 = new DPanel()
			{
				Name	   = "SearchBox_Margin",
				Dock	   = DockStyle.Fill,
				Padding    = new Padding(3, 3, 3, 3),
				Bordered   = false
			};
			m1.Width = 480;
			m1.Height = 30;
			SearchBox.Dock = DockStyle.Fill;
			m1.Controls.Add(SearchBox);
			this.UpperPanel.Controls.Add(m1);

			var m2 = new DPanel()
			{
				Name	   = "SearchButton_Margin",
				Dock	   = DockStyle.Right,
				Padding    = new Padding(2, 2, 2, 2),
				Bordered   = false
			};
			m2.Width = 36;
			m2.Height = 30;
			SearchButton.Dock = DockStyle.Fill;
			m2.Controls.Add(SearchButton);
			// WinForms docks the last-added control first, so m3 takes the right edge, m2 sits to
			// its left and m1 fills the rest. This matches the x positions of 519 and 483.
			this.UpperPanel.Controls.Add(m2);

			var m3 = new DPanel()
			{
				Name	   = "FavouriteButton_Margin",
				Dock	   = DockStyle.Right,
				Padding    = new Padding(2, 2, 2, 2),
				Bordered   = false
			};
			m3.Width = 36;
			m3.Height = 30;
			FavouriteButton.Dock = DockStyle.Fill;
			m3.Controls.Add(FavouriteButton);
			this.UpperPanel.Controls.Add(m3);

			// For the same reason, the upper and lower panels are added after the tree so they
			// claim their edges first. TreeGrd then fills only the space between them.
			Controls.Add(TreeGrd);
			Controls.Add(LowerPanel);
			Controls.Add(UpperPanel);

			ResumeLayout(false);
		}
	}
}
