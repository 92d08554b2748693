using DalreTec.Base;
using DalreTec.Module;
using Zentevik.Connector;

namespace DalreTec.Tests;

/// <summary>Ein Modul, wie MainFrm es anlegt und öffnet, bedient über die Kontextmenüs seiner Gitter.</summary>
public static class ModuleUse
{
	/// <summary>Einstellungen und Verbindung setzen, zeigen (Ansichten), die Standardansicht laden; angemeldet ist ein Administrator.</summary>
	public static T Open<T>(Connector c, string admin) where T : GridView, new()
	{
		// The user name is set before the module is created and shown, so it opens as the
		// administrator.
		c.UserName = admin;
		// An empty settings file name is passed, as in the other module tests.
		var module = new T { SettingsFile = new SettingsFile(""), Connector = c };
		module.Show();
		Application.DoEvents();
		module.Open();
		return module;
	}

	/// <summary>Der Eintrag text im Kontextmenü des Gitters, per Klick.</summary>
	public static void Menu(Control grid, string text) => grid.ContextMenuStrip!.Items.Cast<ToolStripItem>().Single(i => i.Text == text).PerformClick();
}
