using System.Data;
using System.Globalization;
using System.Reflection;
using DalreTec.Base;
using DalreTec.Main;
using Zentevik.Controls;

namespace DalreTec.Tests;

[Collection("WinForms")]
public class StartTests
{
	/// <summary>Einstellungen wie nach start.sh: die Testdatenbank, ein Netzwerkordner, angemeldet bleibt autoLogin (oder niemand).</summary>
	public static void SaveSettings(string autoLogin)
	{
		new SettingsFile("")
		{
			Server = TestDb.Server, Port = TestDb.Port, DatabaseName = TestDb.Name, Root = TestDb.User, DBPassword = TestDb.Password,
			NetworkPath = SettingsTests.NetworkFolder(), LanguageCode = "de", UserName = autoLogin, AutoLogin = autoLogin != "",
		}.Save(SettingsSaveMode.smDatabase | SettingsSaveMode.smGeneral | SettingsSaveMode.smLogin);
	}

	[Fact]
	public void The_program_opens_the_main_window_on_the_database_of_the_settings_with_the_module_menu()
	{
		SaveSettings("");
		MethodInfo main = typeof(MainFrm).Assembly.GetType("DalreTec.Program")!.GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static)!;
		CultureInfo? culture = CultureInfo.DefaultThreadCurrentUICulture;
		MainFrm? window = null;
		(ConnectionState, string, bool) connection = default;
		var menu = new List<(ModuleId, string, int)>();
		string[] companyViews = Array.Empty<string>();
		Exception? error = null;

		// Program.Main läuft mit Application.Run in einem eigenen Thread; sobald das Hauptfenster steht, wird es geprüft und geschlossen.
		void Idle(object? sender, EventArgs e)
		{
			window = Application.OpenForms.OfType<MainFrm>().FirstOrDefault(f => !f.InvokeRequired && f.Visible);
			if (window == null)
				return;
			Application.Idle -= Idle;
			try
			{
				connection = (window.Connector!.Connection!.State, window.Connector.Database, window.LoggedIn);
				MenuFrame frame = Modal.Find<MenuFrame>(window, "MenuFrame");
				for (TreeGridNode? node = frame.MenuGrid.GetFirst(); node != null; node = node.NextSibling)
				{
					MenuGridData data = frame.GetMenuDataByNode(node)!;
					menu.Add((data.ModuleId, data.Caption, node.ChildCount));
				}
				var companies = frame.MenuGrid.GetFirst()!.NextSibling!;
				companyViews = new[] { companies.FirstChild!, companies.FirstChild!.NextSibling! }.Select(n => frame.GetMenuDataByNode(n)!.Caption).ToArray();
				Assert.Equal(8, frame.ModuleCount);
			}
			catch (Exception ex)
			{
				error = ex;
			}
			finally
			{
				window.Close();
			}
		}

		Application.Idle += Idle;
		var thread = new Thread(() =>
		{
			try { main.Invoke(null, null); }
			catch (Exception ex) { error ??= ex; }
		});
		thread.SetApartmentState(ApartmentState.STA);
		thread.Start();
		bool ended = thread.Join(TimeSpan.FromSeconds(60));
		Application.Idle -= Idle;
		CultureInfo.DefaultThreadCurrentUICulture = culture;

		Assert.True(ended);
		Assert.Null(error);
		Assert.Equal((ConnectionState.Open, TestDb.Name, false), connection);
		Assert.Equal(new[]
		{
			(ModuleId.miParts, Res.Term.Item, 6), (ModuleId.miCompanies, Res.Term.Companies, 2), (ModuleId.miIssues, Res.Term.Complaints, 4),
			(ModuleId.miReleases, Res.Term.Releases, 4), (ModuleId.miProcesses, Res.Term.Workplace, 2), (ModuleId.miDispatches, Res.Term.Shipping, 4),
			(ModuleId.miInvoices, Res.Term.Invoices, 3), (ModuleId.miOrders, Res.Term.Orders, 6),
		}, menu);
		Assert.Equal(new[] { Res.Term.All, Res.Term.Active2 }, companyViews);
		Assert.True(window!.IsDisposed);
		Assert.Null(window.Connector);
	}
}
