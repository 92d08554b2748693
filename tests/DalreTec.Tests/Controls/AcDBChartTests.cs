/*
 * Checks that a data-bound chart makes one point per row that has a value in the series field.
 * With a text X field, each point is numbered by its row position and labelled with the text. The
 * chart reloads only after a post or a change of XField.
 */
using System.Data;
using Zentevik.Controls;

namespace DalreTec.Tests;

[Collection("WinForms")]
public class AcDBChartTests
{
	[Fact]
	public void DBChart_makes_a_point_per_row_and_reloads_after_a_post()
	{
		var table = new DataTable();
		table.Columns.Add("month", typeof(string));
		table.Columns.Add("day", typeof(int));
		table.Columns.Add("qty", typeof(int));
		table.Rows.Add("Jan", 10, 5);
		// The null quantity makes the Feb row produce no point, so Count is 2, yet Mar keeps X 3.0
		// from its row position.
		table.Rows.Add("Feb", 20, DBNull.Value);
		table.Rows.Add("Mar", 30, 7);
		table.AcceptChanges();
		var source = new AcDataSource { Table = table };
		var chart = new AcDBChart { XField = "month", Kind = AcChartKind.ckBar };
		var qty = chart.AddSeries("qty", "Menge");
		chart.DataSource = source;
		using var form = Ui.Host(chart);
		Application.DoEvents();

		Assert.Equal(2, qty.Count);
		Assert.Equal(("Jan", 1.0, 5.0), (qty.Points(0).Text, qty.Points(0).X, qty.Points(0).Y));
		Assert.Equal(("Mar", 3.0, 7.0), (qty.Points(1).Text, qty.Points(1).X, qty.Points(1).Y));
		chart.Refresh();

		source.Edit();
		source.FieldByName("qty")!.AsInteger = 9;
		Application.DoEvents();
		// An edit that is not yet posted does not reach the chart.
		Assert.Equal(5.0, qty.Points(0).Y);
		source.Post();
		Application.DoEvents();
		Assert.Equal(9.0, qty.Points(0).Y);

		chart.XField = "day";
		Application.DoEvents();
		// With a numeric X field, X is the field value (30) and the label is empty.
		Assert.Equal(("", 30.0), (qty.Points(1).Text, qty.Points(1).X));
	}
}
