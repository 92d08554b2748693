using DalreTec.Base;
using Zentevik.Connector;
using Zentevik.Controls;

namespace DalreTec.Tests;

/// <summary>
/// Ein Modul gebaut wie die acht des Programms (Firmen, Modul-ID miCompanies): Quelle _editorSource, beim Setzen der
/// Verbindung UseWriter, ein Namensfeld, das über seine AccessibleDescription zur Quelle gehört.
/// </summary>
public sealed class TestModule : BaseModule
{
	private readonly AcDataSource _editorSource = new();
	/// <summary>
	/// AccessibleDescription names the source property that DbBinding.FindSources binds this field
	/// to.
	/// </summary>
	public readonly AcDBEdit NameBox = new() { DataField = "name", AccessibleDescription = "EditorSource" };
	public string No = "";

	public TestModule()
	{
		var panel = new Panel { Dock = DockStyle.Fill };
		panel.Controls.Add(NameBox);
		Controls.Add(panel);
	}

	public AcDataSource EditorSource => _editorSource;

	/// <summary>
	/// Only the module id is answered. Any other info is null.
	/// </summary>
	public override object GetInfo(ModuleInfo info, int index) => info == ModuleInfo.miModuleID ? (int)ModuleId.miCompanies : null!;

	public override object RecordId => No;

	public override void CloseRecord() => _editorSource.Table = null;

	/// <summary>
	/// The filter always selects the current No, whatever the mode.
	/// </summary>
	public override string GetFilter(ModuleFilterMode mode) => "no = " + Connector.VarToSql(No);

	public override void Load(string filter) => _editorSource.Table = Connector.OpenQuery("SELECT * FROM companies WHERE " + filter);

	protected override void SetConnector(Connector connector)
	{
		base.SetConnector(connector);
		// Called after the base call, so the writer is attached with the new connector already in
		// place.
		UseWriter(_editorSource, "companies", "no");
	}

	/// <summary>
	/// Exposes the protected AddUpdate to the tests.
	/// </summary>
	public void History(DataStatus status, string comment) => AddUpdate(status, comment);
}
