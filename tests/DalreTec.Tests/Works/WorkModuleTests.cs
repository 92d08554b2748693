using System.Data;
using DalreTec.Base;
using DalreTec.Works;
using Zentevik.Connector;
using Zentevik.Controls;
using static DalreTec.Tests.LoggedIn;

namespace DalreTec.Tests;

/// <summary>Arbeitsplatz, wie das Hauptfenster es öffnet, auf Bereichen und Stationen, die jeder Test anlegt und wieder löscht.</summary>
[Collection("WinForms")]
public class WorkModuleTests
{
	private static int Add(Connector c, string table, params (string column, object value)[] values)
	{
		c.DoInsert(table, values.Select(v => v.column).ToList(), values.Select(v => v.value).ToList());
		return Convert.ToInt32(c.GetLastAutoIncValue());
	}

	private static void Delete(Connector c, int[] areas, params int[] stations)
	{
		string ids = string.Join(", ", stations.Append(0));
		c.DoSql($"DELETE process_step_controls FROM process_step_controls INNER JOIN process_steps ON step_id = process_steps.id WHERE process_id IN ({ids})");
		c.DoSql($"DELETE process_step_programs FROM process_step_programs INNER JOIN process_steps ON step_id = process_steps.id WHERE process_id IN ({ids})");
		foreach (string table in new[] { "process_steps", "process_controls", "process_programs" })
			c.DoSql($"DELETE FROM {table} WHERE process_id IN ({ids})");
		c.DoSql($"DELETE FROM updates WHERE parent_type = 9 AND parent_id IN ({ids})");
		c.DoSql($"DELETE FROM processes WHERE id IN ({ids}) OR node_id IN ({string.Join(", ", areas.Append(-1))})");
		c.DoSql($"DELETE FROM process_nodes WHERE id IN ({string.Join(", ", areas.Append(0))})");
	}

	private static TreeGridNode Node(WorkModule module, int id, StationNodeType type)
	{
		TreeGrid tree = Modal.Find<TreeGrid>(module, "DataGrid");
		for (TreeGridNode? node = tree.GetFirst(); node != null; node = tree.GetNext(node))
			if (tree.GetNodeData(node) is WorkData data && data.Id == id && data.NodeType == type)
				return node;
		throw new InvalidOperationException("kein Knoten " + id);
	}

	// Bereich, Station mit Arbeitsschritten, das Modul mit der fokussierten Station (auf Wunsch im Bearbeiten-Modus)
	private static (int area, int station, WorkModule module) Station(LoggedIn app, bool edit, params string[] steps)
	{
		int area = Add(app.C, "process_nodes", ("parent_id", 0), ("name", "Halle " + Guid.NewGuid().ToString("N").Substring(0, 8)), ("type", 0));
		int station = Add(app.C, "processes", ("node_id", area), ("no", "XX"), ("revision", "1"), ("name", "Neue Station"), ("status", 0));
		foreach (string step in steps)
			Add(app.C, "process_steps", ("process_id", station), ("no", step.Split(' ')[0]), ("name", step.Split(' ')[1]));
		var module = app.Open<WorkModule>(4);
		Modal.Find<TreeGrid>(module, "DataGrid").FocusedNode = Node(module, station, StationNodeType.ntStation);
		if (edit)
			Modal.Find<AcButton>(module, "EditButton").PerformClick();
		return (area, station, module);
	}

	private static ToolStripItem StepItem(WorkModule module, int index) => Modal.Find<AcDBGrid>(module, "StepGrid").ContextMenuStrip!.Items[index];

	private static void Space(Control box) => Call(box, "OnKeyUp", new KeyEventArgs(Keys.Space));

	[Fact]
	public void The_station_header_saves_the_typed_and_ticked_fields_and_an_untouched_empty_date_stays_null()
	{
		using var app = new LoggedIn();
		var (area, station, module) = Station(app, true);
		try
		{
			Type(Modal.Find<AcDBEdit>(module, "StationNoBox"), "ST-010");
			Type(Modal.Find<AcDBEdit>(module, "StationNameBox"), "Pressen links");
			Type(Modal.Find<AcDBEdit>(module, "DeviationReferenceBox"), "AG-77");
			Space(Modal.Find<AcDBCheckBox>(module, "UseGlassesBox"));
			Modal.Find<AcButton>(module, "EditButton").PerformClick();

			DataRow row = app.C.OpenQuery("SELECT * FROM processes WHERE id = " + station).Rows[0];
			Assert.Equal(("ST-010", "Pressen links", "AG-77", 255, true),
				(row["no"], row["name"], row["permission_no"], Convert.ToInt32(row["use_glasses"]), row["permission_date"] is DBNull));
		}
		finally
		{
			Delete(app.C, new[] { area }, station);
		}
	}
}
