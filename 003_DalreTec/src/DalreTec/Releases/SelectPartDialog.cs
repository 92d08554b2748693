/*
 * Lets the user pick a part number from the parts table shown in a grid. Execute loads each part's
 * number and name as a DataRow node and shows the dialog; on Yes with a focused row it returns
 * that row's number, otherwise the number it was given. The grid reads each cell straight from its
 * row by column position.
 */
using System.ComponentModel;

using Zentevik.Controls;

using DalreTec.Base;

using Res = DalreTec.Base.Res;

namespace DalreTec.Releases;

[DesignerCategory("Code")]
public class SelectPartDialog : BaseDialog
{
	internal TreeGrid DataGrid;

	public SelectPartDialog()
	{
		BuildControls();
		DataGrid.AddColumn(Res.Term.ItemNo, 160);
		DataGrid.AddColumn(Res.Term.Name, 480);
		// Column 0 reads no and column 1 reads name, which matches the order of the columns added
		// above and of the SELECT in Execute.
		DataGrid.OnGetValue = (TreeGrid sender, int column, object? data, ref object? value) => value = ((System.Data.DataRow)data!)[column];
	}

	/// <summary>Zeigt die Artikel; liefert die Nummer des gewählten, bei Abbruch partNo.</summary>
	public string Execute(string partNo)
	{
		// Each row is added as a top-level node with a null parent, ordered by part number.
		foreach (System.Data.DataRow row in Connector.OpenQuery("SELECT no, name FROM parts ORDER BY no;").Rows)
			DataGrid.AddChild(null, row);
		return ShowDialog() == DialogResult.Yes && DataGrid.FocusedNode?.Data is System.Data.DataRow part ? $"{part["no"]}" : partNo;
	}

	private void BuildControls()
	{
		BuildFooter();

		SetButtons(Res.Command.Select, Res.Command.Cancel, "");

		SuspendLayout();

		{
			ClientSize = new Size(746, 345);
			Text = Res.Term.InsertItem;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;

			// A hidden No button is placed in its own right-docked footer panel, 168 by 48, with 4
			// pixels of padding around the button.
			NoButton = new AcButton { Name = "NoButton" };
			NoButton.SetBounds(413, 4, 160, 40);
			NoButton.Dock = DockStyle.Fill;
			NoButton.Text = Res.Command.No;
			NoButton.Visible = false;
			NoButton.TabIndex = 2;

			{
				var margin = new DPanel { Name = "NoButton_Margin", Dock = DockStyle.Right, Padding = new Padding(4, 4, 4, 4), Bordered = false };
				margin.Width = 168;
				margin.Height = 48;

				NoButton.Dock = DockStyle.Fill;
				margin.Controls.Add(NoButton);

				FooterPanel.Controls.Add(margin);
			}

			DataGrid = new TreeGrid { Name = "DataGrid" };
			DataGrid.SetBounds(0, 0, 746, 297);
			DataGrid.Dock = DockStyle.Fill;
			DataGrid.TabIndex = 1;

			Controls.Add(DataGrid);

			FooterPanel.SendToBack();

		}
		ResumeLayout(false);
	}
}
