/*
 * Asks for a reference made of a type code and a number, and enables the OK button only when both
 * are filled. Execute clears both fields, runs Validate and returns true only if the dialog closes
 * with Yes; callers then read ReferenceType and ReferenceNo.
 */
using System.ComponentModel;

using Zentevik.Controls;

using DalreTec.Base;

using Res = DalreTec.Base.Res;

namespace DalreTec.Releases;

[DesignerCategory("Code")]
public class ReleaseReferenceDialog : BaseDialog
{
	internal AcLabel TypeLabel;
	internal AcLabel ReferenceLabel;
	internal AcComboBox TypeBox;
	internal AcEdit ReferenceBox;

	public ReleaseReferenceDialog()
	{
		BuildControls();

		TypeBox.TextChanged += (_, _) => Validate();
		ReferenceBox.TextChanged += (_, _) => Validate();
	}

	public string ReferenceType => TypeBox.Text;

	public string ReferenceNo => ReferenceBox.Text;

	public bool Execute()
	{
		// Clearing both the index and the text keeps a type from an earlier use from showing as
		// preselected.
		TypeBox.ItemIndex = -1;

		TypeBox.Text = "";
		ReferenceBox.Text = "";

		Validate();

		return ShowDialog() == DialogResult.Yes;
	}

	private void Validate()
	{
		// Checks the combo box text, not the selected index, so any non-empty text counts as a
		// type.
		btOk.Enabled = ReferenceType != "" && ReferenceNo != "";
	}

	/// <summary>
	/// btOk and btCancel are other names for the base dialog's Yes and Cancel buttons.
	/// </summary>
	internal AcButton btOk => YesButton;

	internal AcButton btCancel => CancelButton;

	private void BuildControls()
	{
		BuildFooter();

		SetButtons(Res.Command.OK, null, "");

		SuspendLayout();
		{
			ClientSize = new Size(375, 160);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			Text = Res.Term.EnterReference;
			StartPosition = FormStartPosition.CenterParent;

			TypeLabel = new AcLabel { Name = "TypeLabel" };
			TypeLabel.SetBounds(14, 26, 56, 18);
			TypeLabel.AutoSize = true;
			TypeLabel.Text = Res.Term.Reference;

			ReferenceLabel = new AcLabel { Name = "ReferenceLabel" };
			ReferenceLabel.SetBounds(14, 72, 55, 18);
			ReferenceLabel.AutoSize = true;
			ReferenceLabel.Text = Res.Term.Number;

			// Disabled from the start so OK cannot be pressed before Validate first runs.
			YesButton.Enabled = false;

			TypeBox = new AcComboBox { Name = "TypeBox" };
			TypeBox.SetBounds(138, 23, 223, 26);
			TypeBox.Items.AddRange(["ALRT", "CONC", "DA", "ECO", "ECR", "EM", "IR", "PE", "PM", "SDT", "SKIL", "SREA"]);
			TypeBox.TabIndex = 1;

			ReferenceBox = new AcEdit { Name = "ReferenceBox" };
			ReferenceBox.SetBounds(138, 69, 192, 26);
			ReferenceBox.TabIndex = 2;

			Controls.Add(TypeLabel);
			Controls.Add(ReferenceLabel);
			Controls.Add(TypeBox);
			Controls.Add(ReferenceBox);

			FooterPanel.SendToBack();
		}
		ResumeLayout(false);
	}
}
