/*
 * Starts the real program and checks what a fresh start produces. SaveSettings writes the settings
 * first. RunProgram then invokes the program's private Main by reflection on its own STA thread
 * and hands the visible main window to a callback, which has to close it so Main returns. The
 * tests cover the connection and the module menu, a ThreadExceptionDialog that leaves the window
 * open, and a dialog named in DALRETEC_DIALOG that opens without a login.
 */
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
		// Saved with the database, general and login modes together, so connection, language and
		// login values are written at once.
		new SettingsFile("")
		{
			Server = TestDb.Server, Port = TestDb.Port, DatabaseName = TestDb.Name, Root = TestDb.User, DBPassword = TestDb.Password,
			NetworkPath = SettingsTests.NetworkFolder(), LanguageCode = "de", UserName = autoLogin, AutoLogin = autoLogin != "",
		}.Save(SettingsSaveMode.smDatabase | SettingsSaveMode.smGeneral | SettingsSaveMode.smLogin);
	}

	/// <summary>
	/// Program.Main läuft mit Application.Run in einem eigenen Thread; sobald das Hauptfenster steht, bekommt es shown (auf dem
	/// Thread des Programms), das es prüft und schließt. Gibt den Fehler aus shown oder Main zurück.
	/// </summary>
	private static Exception? RunProgram(Action<MainFrm> shown)
	{
		MethodInfo main = typeof(MainFrm).Assembly.GetType("DalreTec.Program")!.GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static)!;
		CultureInfo? culture = CultureInfo.DefaultThreadCurrentUICulture;
		Exception? error = null;

		void Idle(object? sender, EventArgs e)
		{
			// Only a visible MainFrm owned by the calling thread counts. Until one exists the
			// handler returns and waits for the next idle.
			MainFrm? window = Application.OpenForms.OfType<MainFrm>().FirstOrDefault(f => !f.InvokeRequired && f.Visible);
			if (window == null)
				return;
			// Unsubscribing before calling shown makes the callback run only once.
			Application.Idle -= Idle;
			try
			{
				shown(window);
			}
			catch (Exception ex)
			{
				// A failing callback closes the window so Main can return instead of waiting.
				error = ex;
				window.Close();
			}
		}

		Application.Idle += Idle;
		var thread = new Thread(() =>
		{
			// An exception from Main is kept only when the callback has not stored one already.
			try { main.Invoke(null, null); }
			catch (Exception ex) { error ??= ex; }
		});
		// WinForms needs a single-threaded apartment.
		thread.SetApartmentState(ApartmentState.STA);
		thread.Start();
		// Waits at most 60 seconds, and a Main still running after that fails the assertion below.
		bool ended = thread.Join(TimeSpan.FromSeconds(60));
		Application.Idle -= Idle;
		// Restores the default UI culture saved beforehand, so a culture set during the run does
		// not carry into later tests.
		CultureInfo.DefaultThreadCurrentUICulture = culture;
		Assert.True(ended);
		return error;
	}

	[Fact]
	public void The_program_opens_the_main_window_on_the_database_of_the_settings_with_the_module_menu()
	{
		SaveSettings("");
		MainFrm? window = null;
		(ConnectionState, string, bool) connection = default;
		var menu = new List<(ModuleId, string, int)>();
		string[] companyViews = Array.Empty<string>();

		Exception? error = RunProgram(shown =>
		{
			window = shown;
			try
			{
				connection = (window.Connector!.Connection!.State, window.Connector.Database, window.LoggedIn);
				MenuFrame frame = Modal.Find<MenuFrame>(window, "MenuFrame");
				// Collects each top-level menu node with its module, caption and child count.
				for (TreeGridNode? node = frame.MenuGrid.GetFirst(); node != null; node = node.NextSibling)
				{
					MenuGridData data = frame.GetMenuDataByNode(node)!;
					menu.Add((data.ModuleId, data.Caption, node.ChildCount));
				}
				// The second top-level node is companies, and its first two children are its
				// views.
				var companies = frame.MenuGrid.GetFirst()!.NextSibling!;
				companyViews = new[] { companies.FirstChild!, companies.FirstChild!.NextSibling! }.Select(n => frame.GetMenuDataByNode(n)!.Caption).ToArray();
				Assert.Equal(8, frame.ModuleCount);
			}
			finally
			{
				// Closing in finally lets Main return even when a check fails.
				window.Close();
			}
		});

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
		// After closing, the window is disposed and has released its connector.
		Assert.Null(window.Connector);
	}

	[Fact]
	public void An_exception_that_a_handler_lets_escape_is_shown_and_the_program_goes_on()
	{
		SaveSettings("");
		var seen = new List<string>();
		bool open = false;

		Exception? error = RunProgram(window =>
		{
			// Any dialog is answered with Ignore, the choice that lets the program continue.
			var modal = new Modal(dialog => dialog.DialogResult = DialogResult.Ignore);
			// So meldet WinForms eine Ausnahme, die ein Handler (ein Klick, ein Menüpunkt) aus der Nachrichtenschleife entlässt
			window.BeginInvoke(new Action(() => Application.OnThreadException(new InvalidOperationException("Fehler im Handler"))));
			var check = new System.Windows.Forms.Timer { Interval = 100 };
			int ticks = 0;
			check.Tick += (_, _) =>
			{
				// Polls every 100 ms until a dialog has been seen or 50 ticks, about five seconds,
				// have passed.
				if (modal.Seen.Count == 0 && ++ticks < 50)
					return;
				check.Dispose();
				modal.Dispose();
				seen.AddRange(modal.Seen);
				// Records whether the main window is still shown after the dialog.
				open = !window.IsDisposed && window.Visible;
				window.Close();
			};
			check.Start();
		});

		Assert.Null(error);
		Assert.Equal(new[] { nameof(ThreadExceptionDialog) }, seen);
		Assert.True(open);
	}

	[Fact]
	public void A_dialog_opened_at_the_start_by_DALRETEC_DIALOG_leaves_the_user_logged_out()
	{
		SaveSettings("");
		Environment.SetEnvironmentVariable("DALRETEC_DIALOG", "logbook");
		using var window = new MainFrm();
		try
		{
			window.Show();
			// Pumps messages for up to ten seconds, pausing 20 ms each round, until a Logbook form
			// is open.
			for (var watch = System.Diagnostics.Stopwatch.StartNew(); !Application.OpenForms.OfType<Logbook>().Any() && watch.Elapsed.TotalSeconds < 10; Thread.Sleep(20))
				Application.DoEvents();
			// der Dialog ist offen, angemeldet ist niemand
			Assert.Equal((false, 1), (window.LoggedIn, Application.OpenForms.OfType<Logbook>().Count()));
		}
		finally
		{
			// The variable is cleared so later starts do not open the dialog.
			Environment.SetEnvironmentVariable("DALRETEC_DIALOG", null);
			window.Close();
		}
	}
}
