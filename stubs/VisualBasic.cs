// Stand-in für Microsoft.VisualBasic (Interaction.InputBox): Monos Laufzeitordner 4.5 hat keine
// Microsoft.VisualBasic.dll, und kein Debian-Paket liefert sie. Ein kleiner WinForms-Dialog tut dasselbe.
using System.Drawing;
using System.Windows.Forms;

namespace Microsoft.VisualBasic
{
	public static class Interaction
	{
		/// <summary>Fragt einen Text ab; "" bei Abbruch. xPos/yPos: Bildschirmposition, -1 = zentriert.</summary>
		public static string InputBox(string prompt, string title = "", string defaultResponse = "", int xPos = -1, int yPos = -1)
		{
			using var form = new Form
			{
				Text = title,
				FormBorderStyle = FormBorderStyle.FixedDialog,
				MinimizeBox = false,
				MaximizeBox = false,
				ShowInTaskbar = false,
				ClientSize = new Size(400, 130),
				StartPosition = xPos < 0 && yPos < 0 ? FormStartPosition.CenterParent : FormStartPosition.Manual,
			};
			// The box is centered only when both xPos and yPos are negative; a single negative
			// coordinate becomes 0, whereas Visual Basic centers along the omitted axis.
			if (form.StartPosition == FormStartPosition.Manual)
				form.Location = new Point(System.Math.Max(xPos, 0), System.Math.Max(yPos, 0));

			var label = new Label { Text = prompt, AutoSize = false };
			label.SetBounds(10, 10, 380, 40);
			var box = new TextBox { Text = defaultResponse };
			box.SetBounds(10, 55, 380, 23);
			var okButton = new Button { Text = "OK", DialogResult = DialogResult.OK };
			okButton.SetBounds(220, 92, 80, 28);
			var cancelButton = new Button { Text = "Abbrechen", DialogResult = DialogResult.Cancel };
			cancelButton.SetBounds(310, 92, 80, 28);

			form.Controls.AddRange(new Control[] { label, box, okButton, cancelButton });
			form.AcceptButton = okButton;
			form.CancelButton = cancelButton;
			form.Shown += (_, _) => { box.Focus(); box.SelectAll(); };

			var owner = Form.ActiveForm;
			var result = owner is { IsDisposed: false, Visible: true } ? form.ShowDialog(owner) : form.ShowDialog();
			return result == DialogResult.OK ? box.Text : "";
		}
	}
}
