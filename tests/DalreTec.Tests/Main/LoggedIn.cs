using System.Reflection;
using DalreTec.Base;
using DalreTec.Main;
using Zentevik.Connector;
using Zentevik.Controls;

namespace DalreTec.Tests;

/// <summary>Das Hauptfenster, angemeldet als ein Administrator der Testdatenbank; Open öffnet ein Modul wie Enter im Menü.</summary>
public sealed class LoggedIn : IDisposable
{
	public readonly Connector C = TestDb.Open();
	public readonly MainFrm Window;
	public readonly string User;

	public LoggedIn()
	{
		// An administrator, so no rights check blocks a module.
		User = RightsTests.AddUser(C, ("admin_level", AdminLevel.Administrator));
		// These are the settings MainFrm reads at start-up, so the window comes up logged in as
		// this user.
		StartTests.SaveSettings(User);
		Window = new MainFrm();
		Window.Show();
		Application.DoEvents();
	}

	/// <summary>Das Modul id, geöffnet mit Enter auf seinem Menüknoten (wie ein Klick).</summary>
	public T Open<T>(ModuleId id) where T : BaseModule
	{
		MenuFrame menu = Modal.Find<MenuFrame>(Window, "MenuFrame");
		TreeGridNode node = menu.MenuGrid.GetFirst()!;
		// Only top-level menu nodes are searched.
		while (menu.GetMenuDataByNode(node)!.ModuleId != id)
			node = node.NextSibling!;
		menu.MenuGrid.FocusedNode = node;
		// OnKeyDown is protected, so Enter is sent through reflection, as the menu opens a module
		// on Enter.
		Call(menu.MenuGrid, "OnKeyDown", new KeyEventArgs(Keys.Enter));
		Application.DoEvents();
		return Assert.IsType<T>(Window.ActiveModule);
	}

	/// <summary>Ruft eine geschützte Methode eines Steuerelements auf, wie Windows sie bei Maus und Tasten aufruft.</summary>
	public static object? Call(object target, string method, params object[] args) =>
		target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
			.First(m => m.Name == method && m.GetParameters().Length == args.Length).Invoke(target, args);

	/// <summary>Ein Klick in das Feld, Tippen (nur wenn es Eingaben annimmt) und das Verlassen des Feldes.</summary>
	public static void Type(TextBox box, string text)
	{
		Call(box, "OnEnter", EventArgs.Empty);
		// Read-only boxes keep their text, because a user could not type into them.
		if (!box.ReadOnly)
			box.Text = text;
		Call(box, "OnLeave", EventArgs.Empty);
	}

	public void Dispose()
	{
		Window.Close();
		Window.Dispose();
		RightsTests.DeleteUsers(C, User);
		// Forgets the remembered users, so later tests start without auto-login.
		new SettingsFile("").ClearUsers();
		C.Dispose();
	}
}
