/*
 * Collects a quantity, one of four actions, a comment and a reference number, and keeps the dialog
 * locked until the quantity fits both the chosen action and the stock count passed to Execute.
 * Execute stores that count in _total, resets the fields and shows the dialog; afterwards callers
 * read Quantity, Action, Comment and ReferenceNo. Edits in the quantity, comment or action box all
 * lead back to CheckEnabled, and so do moves of the track bar, because it writes into the quantity
 * box.
 */
using Zentevik.Controls;

using DalreTec.Base;

using Res = DalreTec.Base.Res;

namespace DalreTec.Parts;

public class PartClearDialog : BaseDialog
{
	/// <summary>
	/// Stock count given to Execute; CheckEnabled measures every entered quantity against it.
	/// </summary>
	private int _total;

	internal AcLabel QuantityLabel;
	internal AcLabel ActionLabel;
	internal AcLabel CommentLabel;
	internal AcLabel StatusLabel;
	internal AcLabel Label1;
	internal AcComboBox ActionBox;
	internal AcEdit CommentBox;
	internal AcEdit QuantityBox;
	internal AcTrackBar QuantitySpin_;
	internal AcEdit ReferenceNoBox;

	/// <summary>
	/// The position in this list sets the rules: index 0 is the correction action, and it is the
	/// only one that accepts negative quantities.
	/// </summary>
	public static readonly string[] QuarantineActions =
	[
		"Korrektur",
		"Containment",
		"Verschrottet",
		"Retourniert"
	];

	public PartClearDialog()
	{
		BuildControls();

		ActionBox.Items.Clear();

		foreach (var act in QuarantineActions)
		{
			ActionBox.Items.Add(act);
		}

		ActionBox.TextChanged += (_, _) => ActionBoxChange();
		QuantityBox.TextChanged += (_, _) => CheckEnabled();
		CommentBox.TextChanged += (_, _) => CheckEnabled();
		// The track bar only writes into QuantityBox, so the typed text is what Quantity parses
		// and what CheckEnabled judges.
		QuantitySpin_.ValueChanged += (_, _) => QuantityBox.Text = QuantitySpin_.Value.ToString();
	}

	public int Quantity
	{
		get
		{
			// Empty or non-numeric text counts as 0, and CheckEnabled then refuses it under every
			// action.
			if (!int.TryParse(QuantityBox.Text, out var x))
			{
				return 0;
			}

			return x;
		}
	}

	/// <summary>
	/// No selection (index -1) is clamped to 0, the same way CheckEnabled treats it.
	/// </summary>
	public PartReturnAction Action => (PartReturnAction) Math.Max(0, ActionBox.ItemIndex);

	public string Comment => CommentBox.Text;

	public string ReferenceNo => ReferenceNoBox.Text;

	public bool Execute(int total)
	{
		_total = total;

		QuantityBox.Text = "1";
		// Starts on index 1, so the dialog opens under the non-correction rule, where the quantity
		// must lie between 1 and _total.
		ActionBox.ItemIndex = 1;
		CommentBox.Text = "";
		ReferenceNoBox.Text = "";

		return Execute(Res.Command.Book, "");
	}

	private void ActionBoxChange()
	{
		if (ActionBox.ItemIndex == 0)
		{
			// Correction lets the track bar run from -25 to 25 and the other actions from 0 to 50;
			// typed values are not bounded by these ranges.
			QuantitySpin_.Minimum = -25;
			QuantitySpin_.Maximum = 25;
		}
		else
		{
			QuantitySpin_.Minimum = 0;
			QuantitySpin_.Maximum = 50;
		}
		QuantitySpin_.Value = 0;
		CheckEnabled();
	}

	private void CheckEnabled()
	{
		// Locked is set first and cleared only at the end, so every early return leaves the dialog
		// locked with its message shown.
		Locked = true;

		if (Math.Max(0, ActionBox.ItemIndex) == 0)
		{
			// A correction may be negative but must not push stock below zero: with _total 10, -12
			// gives -2 and is refused, while -10 gives 0 and passes.
			if (_total + Quantity < 0)
			{
				StatusLabel.Text = Res.Message.ThisValueCannotBeBooked;
				return;
			}
			else if (Quantity == 0)
			{
				StatusLabel.Text = Res.Message.PleaseEnterACorrectionValue;
				return;
			}
		}
		else
		{
			// The other actions take from stock: with _total 10, quantities from 1 to 10 pass, 0
			// or less is refused, and 11 is refused as more than is there.
			if (Quantity <= 0)
			{
				StatusLabel.Text = Res.Message.PleaseEnterAValueGreater;
				return;
			}
			else if (Quantity > _total)
			{
				StatusLabel.Text = Res.Message.YouCannotTakeOutMore;
				return;
			}
		}

		StatusLabel.Text = "";
		Locked = false;
	}

	private void BuildControls()
	{
		BuildFooter();
		SuspendLayout();
		{
			ClientSize = new Size(346, 378);
			Text = "DalreTec Automotive";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;

			QuantityLabel = new AcLabel { Name = "QuantityLabel" };
			QuantityLabel.SetBounds(18, 8, 44, 15);
			QuantityLabel.AutoSize = true;
			QuantityLabel.Text = Res.Term.Quantity3;

			ActionLabel = new AcLabel { Name = "ActionLabel" };
			ActionLabel.SetBounds(14, 64, 33, 15);
			ActionLabel.AutoSize = true;
			ActionLabel.Text = Res.Term.Action;

			CommentLabel = new AcLabel { Name = "CommentLabel" };
			CommentLabel.SetBounds(17, 120, 65, 15);
			CommentLabel.AutoSize = true;
			CommentLabel.Text = Res.Term.Comment;

			StatusLabel = new AcLabel { Name = "StatusLabel" };
			StatusLabel.SetBounds(17, 256, 311, 57);
			StatusLabel.AutoSize = false;
			StatusLabel.AutoSize = false;

			Label1 = new AcLabel { Name = "Label1" };
			Label1.SetBounds(18, 184, 49, 15);
			Label1.AutoSize = true;
			Label1.Text = Res.Term.Reference;

			ActionBox = new AcComboBox { Name = "ActionBox" };
			ActionBox.SetBounds(16, 85, 312, 23);
			ActionBox.TabIndex = 0;

			CommentBox = new AcEdit { Name = "CommentBox" };
			CommentBox.SetBounds(17, 141, 311, 23);
			CommentBox.TabIndex = 1;

			QuantityBox = new AcEdit { Name = "QuantityBox" };
			QuantityBox.SetBounds(17, 29, 113, 23);
			QuantityBox.Text = "1";
			QuantityBox.TabIndex = 2;

			QuantitySpin_ = new AcTrackBar { Name = "QuantitySpin" };
			QuantitySpin_.SetBounds(136, 34, 192, 45);
			QuantitySpin_.TabIndex = 3;

			ReferenceNoBox = new AcEdit { Name = "ReferenceNoBox" };
			ReferenceNoBox.SetBounds(18, 205, 311, 23);
			ReferenceNoBox.TabIndex = 5;

			Controls.Add(QuantityLabel);
			Controls.Add(ActionLabel);
			Controls.Add(CommentLabel);
			Controls.Add(StatusLabel);
			Controls.Add(Label1);
			Controls.Add(ActionBox);
			Controls.Add(CommentBox);
			Controls.Add(QuantityBox);
			Controls.Add(QuantitySpin_);
			Controls.Add(ReferenceNoBox);

			FooterPanel.SendToBack();
		}

		ResumeLayout(false);
	}
}
