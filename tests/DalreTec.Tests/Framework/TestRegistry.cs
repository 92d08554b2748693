using System.Reflection;
using Microsoft.Win32;

namespace System.Runtime.CompilerServices
{
	/// <summary>
	/// The compiler recognises this attribute by its full name, so this declaration is enough for
	/// Isolate to run when the test assembly loads.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method)]
	internal sealed class ModuleInitializerAttribute : Attribute { }
}

namespace DalreTec.Tests
{
	/// <summary>
	/// Die Einstellungen (SettingsFile) stehen in HKCU, unter Mono Dateien in $HOME/.mono/registry. Den Ordner nimmt Mono aus
	/// HOME beim Prozessstart (Microsoft.Win32.KeyHandler.user_store; MONO_REGISTRY_PATH gilt nur für HKLM). Bevor ein Test
	/// läuft, zeigt er auf einen eigenen, leeren Ordner der Testausgabe: die Tests lesen und überschreiben nicht die
	/// Einstellungen des Entwicklers.
	/// </summary>
	public static class TestRegistry
	{
		public static readonly string Folder = Path.Combine(AppContext.BaseDirectory, "registry");

		[System.Runtime.CompilerServices.ModuleInitializer]
		internal static void Isolate()
		{
			// Each test run starts from an empty store, so settings from an earlier run cannot
			// leak in.
			if (Directory.Exists(Folder))
				Directory.Delete(Folder, true);
			Type handler = typeof(Registry).Assembly.GetType("Microsoft.Win32.KeyHandler", throwOnError: true)!;
			// This must happen before any code opens HKCU. A module initializer runs before the
			// first test.
			handler.GetField("user_store", BindingFlags.Static | BindingFlags.NonPublic)!.SetValue(null, Folder);
			// Eine schon geöffnete HKCU-Wurzel vergessen, damit sie im neuen Ordner neu angelegt wird
			handler.GetMethod("Drop", new[] { typeof(RegistryKey) })!.Invoke(null, new object[] { Registry.CurrentUser });
		}
	}
}
