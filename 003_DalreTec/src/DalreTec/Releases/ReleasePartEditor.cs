/*
 * Edits one part entry of a release, the release_parts row keyed by a release id and a part
 * number. Execute stores both keys, shows the part number in a disabled read-only box, loads the
 * row's revision, name, external number, external revision and replaced number, then shows the
 * dialog modally. Clicking the Yes button writes those five fields back to the same row through
 * Save. Validate keeps the dialog locked while the part number or revision is empty, and the
 * button beside the replaced number opens a SelectPartDialog on the same connector to fill that
 * box.
 */
using System.ComponentModel;

using Zentevik.Connector;
using Zentevik.Controls;

using DalreTec.Base;

using Res = DalreTec.Base.Res;

namespace DalreTec.Releases;

[DesignerCategory("Code")]
public class ReleasePartEditor : BaseDialog
{
	/// <summary>
	/// Release id and part number of the edited row; Load and Save both build their WHERE clause
	/// from these two values.
	/// </summary>
	private uint _trackingNo;
	private string _partNo = "";

	internal AcLabel PartNameLabel;
	internal AcLabel ExtPartNoLabel;
	internal AcLabel IntPartNoLabel;
	internal AcLabel ExtPartRevLabel;
	internal AcLabel IntPartRevLabel;
	internal AcLabel OldPartNoLabel;
	internal AcMemo PartNameBox;
	internal AcEdit ExtPartNoBox;
	internal AcEdit IntPartNoBox;
	internal AcEdit ExtPartRevBox;
	internal AcEdit IntPartRevBox;
	internal AcEdit OldPartNoBox;
	internal AcButton SelectOldPartButton;

	public ReleasePartEditor()
	{
		BuildControls();

		ExtPartNoBox.TextChanged += (_, _) => Validate();
		IntPartNoBox.TextChanged += (_, _) => Validate();
		IntPartRevBox.TextChanged += (_, _) => Validate();
		YesButton.Click += (_, _) => Save();
		// SelectPartDialog returns the text it was given when cancelled, so cancelling leaves the
		// box unchanged.
		SelectOldPartButton.Click += (_, _) => { using var dialog = new SelectPartDialog { Connector = Connector }; OldPartNoBox.Text = dialog.Execute(OldPartNoBox.Text); };
	}

	public bool Execute(uint trackingNo, string partNo)
	{
		_trackingNo = trackingNo;
		_partNo = partNo;

		// Set before Load so the key box is filled even when no row exists; its TextChanged
		// handler also runs Validate.
		IntPartNoBox.Text = partNo;

		Load();

		var r = ShowDialog();

		// Only OK or Yes count as confirmed; every other result returns false.
		if (r is DialogResult.OK or DialogResult.Yes)
		{
			return true;
		}

		return false;
	}

	private void Load()
	{
		// Each key passes through VarToSql before it is placed in the query text, and only the
		// first returned row is used.
		var q = Connector.OpenQuery($"SELECT * FROM release_parts WHERE (release_id = {Zentevik.Connector.Connector.VarToSql(_trackingNo)}) AND (part_no = {Zentevik.Connector.Connector.VarToSql(_partNo)});");

		// If no row matches, the boxes keep whatever text they held before, including values from
		// an earlier Execute on the same instance.
		if (q.Rows.Count > 0)
		{
			var r = q.Rows[0];

			IntPartRevBox.Text = $"{r["revision"]}";
			PartNameBox.Text = $"{r["name"]}";
			ExtPartNoBox.Text = $"{r["ext_part_no"]}";
			ExtPartRevBox.Text = $"{r["ext_part_rev"]}";
			OldPartNoBox.Text = $"{r["old_part_no"]}";
		}

		// Run explicitly so the lock state is right even when no row was found and no box text
		// changed.
		Validate();
	}

	/// <summary>
	/// Public and also wired to the Yes button click; writes the five edited fields into
	/// release_parts for the row matching the same two keys that Load used.
	/// </summary>
	public void Save()
	{
		Connector.DoUpdate("release_parts",
			["revision", "name", "ext_part_no", "ext_part_rev", "old_part_no"],
			[
				IntPartRevBox.Text,
				PartNameBox.Text,
				ExtPartNoBox.Text,
				ExtPartRevBox.Text,
				OldPartNoBox.Text
			],
			$"(part_no = {Zentevik.Connector.Connector.VarToSql(_partNo)}) AND (release_id = {Zentevik.Connector.Connector.VarToSql(_trackingNo)})",
			false);
	}

	private void Validate()
	{
		// The name, the external fields and the replaced number may stay empty; only the part
		// number and the revision are required.
		Locked = IntPartNoBox.Text == "" || IntPartRevBox.Text == "";
	}

	private void BuildControls()
	{
		BuildFooter();
		SuspendLayout();

		{
			ClientSize = new Size(590, 260);
			Text = Res.Term.EditItem;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;

			// Yes becomes the Save button and No is hidden.
			YesButton.Text = Res.Command.Save;
			NoButton.Visible = false;

			PartNameLabel = new AcLabel { Name = "PartNameLabel" };
			PartNameLabel.SetBounds(8, 50, 71, 15);
			PartNameLabel.AutoSize = true;
			PartNameLabel.Text = Res.Term.Name;

			ExtPartNoLabel = new AcLabel { Name = "ExtPartNoLabel" };
			ExtPartNoLabel.SetBounds(9, 138, 89, 15);
			ExtPartNoLabel.AutoSize = true;
			ExtPartNoLabel.Text = Res.Term.ExternalPartNo;

			IntPartNoLabel = new AcLabel { Name = "IntPartNoLabel" };
			IntPartNoLabel.SetBounds(8, 11, 52, 15);
			IntPartNoLabel.AutoSize = true;
			IntPartNoLabel.Text = Res.Term.ItemNo;

			ExtPartRevLabel = new AcLabel { Name = "ExtPartRevLabel" };
			ExtPartRevLabel.SetBounds(376, 134, 48, 15);
			ExtPartRevLabel.AutoSize = true;
			ExtPartRevLabel.Text = Res.Term.Revision;

			IntPartRevLabel = new AcLabel { Name = "IntPartRevLabel" };
			IntPartRevLabel.SetBounds(376, 11, 48, 15);
			IntPartRevLabel.AutoSize = true;
			IntPartRevLabel.Text = Res.Term.Revision;

			OldPartNoLabel = new AcLabel { Name = "OldPartNoLabel" };
			OldPartNoLabel.SetBounds(8, 178, 106, 15);
			OldPartNoLabel.AutoSize = true;
			OldPartNoLabel.Text = Res.Message.ReplacesNo;

			PartNameBox = new AcMemo { Name = "PartNameBox" };
			PartNameBox.SetBounds(130, 47, 449, 68);
			PartNameBox.TabStop = false;
			PartNameBox.TabIndex = 2;

			ExtPartNoBox = new AcEdit { Name = "ExtPartNoBox" };
			ExtPartNoBox.SetBounds(130, 131, 192, 23);
			ExtPartNoBox.TabIndex = 3;

			IntPartNoBox = new AcEdit { Name = "IntPartNoBox" };
			IntPartNoBox.SetBounds(130, 8, 192, 23);
			// The part number is a key and cannot be edited here; only Execute sets it.
			IntPartNoBox.Enabled = false;
			IntPartNoBox.ReadOnly = true;
			IntPartNoBox.TabIndex = 0;

			ExtPartRevBox = new AcEdit { Name = "ExtPartRevBox" };
			ExtPartRevBox.SetBounds(430, 131, 149, 23);
			ExtPartRevBox.TabIndex = 4;

			IntPartRevBox = new AcEdit { Name = "IntPartRevBox" };
			IntPartRevBox.SetBounds(430, 8, 149, 23);
			IntPartRevBox.TabIndex = 1;

			OldPartNoBox = new AcEdit { Name = "OldPartNoBox" };
			OldPartNoBox.SetBounds(130, 175, 192, 23);
			OldPartNoBox.TabIndex = 6;

			SelectOldPartButton = new AcButton { Name = "SelectOldPartButton" };
			SelectOldPartButton.SetBounds(328, 174, 25, 25);
			SelectOldPartButton.Text = "...";
			SelectOldPartButton.TabIndex = 7;

			Controls.Add(PartNameLabel);
			Controls.Add(ExtPartNoLabel);
			Controls.Add(IntPartNoLabel);
			Controls.Add(ExtPartRevLabel);
			Controls.Add(IntPartRevLabel);
			Controls.Add(OldPartNoLabel);
			Controls.Add(PartNameBox);
			Controls.Add(ExtPartNoBox);
			Controls.Add(IntPartNoBox);
			Controls.Add(ExtPartRevBox);
			Controls.Add(IntPartRevBox);
			Controls.Add(OldPartNoBox);
			Controls.Add(SelectOldPartButton);

			FooterPanel.SendToBack();
		}

		ResumeLayout(false);
	}
}
