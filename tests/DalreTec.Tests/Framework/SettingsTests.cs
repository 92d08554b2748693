/*
 * Exercises SettingsFile round trips through the per-user registry, the bcrypt-alphabet Base64
 * used for the stored password, resource lookup, and the first opening of the settings dialog.
 * Each test sets properties, saves chosen sections with SettingsSaveMode flags and reads them back
 * through a fresh SettingsFile, so only what was really written survives. Shared settings also
 * hold remembered users, which the tests clear again at the end.
 */
using System.Data;
using System.Text;
using DalreTec.Base;
using Microsoft.Win32;

namespace DalreTec.Tests;

/// <summary>Die Einstellungen liegen in der (für die Tests eigenen, siehe TestRegistry) Registry: nacheinander mit den WinForms-Tests.</summary>
[Collection("WinForms")]
public class SettingsTests
{
	/// <summary>
	/// Path under HKCU where the database section lands; the test opens it directly to check the
	/// stored form of the values.
	/// </summary>
	private const string DatabaseKey = @"Software\DALRETEC Automotive\Settings\Database";

	/// <summary>Ein Netzwerkordner mit media/ und objects/, wie ihn SettingsFile verlangt.</summary>
	public static string NetworkFolder()
	{
		// CreateDirectory also creates missing parents and does nothing for existing folders, so
		// every test can call this again.
		string folder = Path.Combine(AppContext.BaseDirectory, "network");
		Directory.CreateDirectory(Path.Combine(folder, "media"));
		Directory.CreateDirectory(Path.Combine(folder, "objects"));
		return folder;
	}

	[Fact]
	public void Saved_settings_load_again_and_open_the_database_they_name()
	{
		string network = NetworkFolder();
		var settings = new SettingsFile("/opt/dalretec")
		{
			Server = TestDb.Server, Port = TestDb.Port, DatabaseName = TestDb.Name, Root = TestDb.User, DBPassword = TestDb.Password + "ä",
			NetworkPath = Path.Combine(network, "fehlt"), LanguageCode = "fr", UpdateSource = UpdateSource.ulInternet,
		};
		// The folder "fehlt" does not exist, so the path is not accepted: NetworkPath and the
		// MediaPath derived from it read back empty.
		Assert.Equal(("", ""), (settings.NetworkPath, settings.MediaPath));
		settings.NetworkPath = network;
		// ObjectPath is derived from the network folder as its objects subfolder with a trailing
		// separator.
		Assert.Equal(Path.Combine(network, "objects") + Path.DirectorySeparatorChar, settings.ObjectPath);
		settings.Save(SettingsSaveMode.smDatabase | SettingsSaveMode.smGeneral | SettingsSaveMode.smUpdate);
		// The isolated registry stores keys as lowercase folders under TestRegistry.Folder.
		Assert.True(Directory.Exists(Path.Combine(TestRegistry.Folder, "CurrentUser", "software", "dalretec automotive", "settings", "database")));

		using (RegistryKey key = Registry.CurrentUser.OpenSubKey(DatabaseKey)!)
		{
			Assert.Equal(TestDb.Port, key.GetValue("Port"));
			// The password is stored as BsdBase64 of its UTF-8 bytes; the byte count is passed,
			// not the character count, because "ä" takes two bytes in UTF-8.
			Assert.Equal(BsdBase64.Encode(Encoding.UTF8.GetBytes(TestDb.Password + "ä"), Encoding.UTF8.GetByteCount(TestDb.Password + "ä")), key.GetValue("Password"));
		}
		var loaded = new SettingsFile("/opt/dalretec");
		Assert.Equal((TestDb.Server, TestDb.Port, TestDb.Name, TestDb.User, TestDb.Password + "ä", network, "fr", UpdateSource.ulInternet),
			(loaded.Server, loaded.Port, loaded.DatabaseName, loaded.Root, loaded.DBPassword, loaded.NetworkPath, loaded.LanguageCode, loaded.UpdateSource));
		// The password ending in "ä" is not the database's, and OpenConnector throws
		// InvalidOperationException instead of returning a connector.
		Assert.Throws<InvalidOperationException>(() => loaded.OpenConnector());

		loaded.DBPassword = TestDb.Password;
		loaded.Server = "anderswo";
		loaded.LanguageCode = "de";
		// Only the database section is written, so the server "anderswo" is stored but not the
		// language.
		loaded.Save(SettingsSaveMode.smDatabase);
		loaded.Server = TestDb.Server;
		// Only the general section is written, so the language "de" is stored but the server set
		// back on the line above is not; the fresh copy therefore reads "anderswo" and "de".
		loaded.Save(SettingsSaveMode.smGeneral);
		var again = new SettingsFile("/opt/dalretec");
		Assert.Equal(("anderswo", "de"), (again.Server, again.LanguageCode));

		// Writes the database section again with the real server and password, so a fresh
		// SettingsFile can open a working connector.
		loaded.Save(SettingsSaveMode.smDatabase);
		using var c = new SettingsFile("/opt/dalretec").OpenConnector();
		Assert.Equal((ConnectionState.Open, "/opt/dalretec"), (c.Connection!.State, c.PathToApp));
		// The test database contains exactly one user named admin.
		Assert.Equal(1, Convert.ToInt32(c.GetCount("*", "users", "user_name = 'admin'")));
		Assert.Throws<InvalidOperationException>(() => new SettingsFile("") { Server = "" }.OpenConnector());
	}

	[Fact]
	public void Saving_other_settings_keeps_the_remembered_users()
	{
		new SettingsFile("") { UserName = "rita", StoreUser = true, SavePassword = true, AutoLogin = true }.Save(SettingsSaveMode.smLogin);
		var info = new UserInfo();
		var loaded = new SettingsFile("");
		Assert.True(loaded.AutoLogin && loaded.UserName == "rita");
		Assert.True(loaded.GetUserInfo("rita", info) && info.RememberUser && info.StorePassword && info.AutoLogin);

		// Das Einstellungsfenster speichert Allgemeines, ohne dass jemand angemeldet ist
		new SettingsFile("") { UserName = "" }.Save(SettingsSaveMode.smGeneral | SettingsSaveMode.smUpdate);
		// An instance loaded earlier still holds the remembered user, and saving its general
		// section must not drop him either.
		loaded.Save(SettingsSaveMode.smGeneral);
		new SettingsFile("").GetUserInfo("rita", info);
		Assert.True(info.RememberUser && info.StorePassword && info.AutoLogin);
		Assert.Contains("rita", info.StoredUsers);
		// Die Anmeldedaten ohne Namen und ohne „Benutzer merken“ gespeichert: die übrigen Benutzer bleiben
		new SettingsFile("") { UserName = "", StoreUser = false }.Save(SettingsSaveMode.smLogin);
		new SettingsFile("").GetUserInfo("rita", info);
		Assert.True(info.RememberUser && info.StorePassword);

		// ClearUsers forgets the remembered users and also resets AutoLogin in the stored
		// settings.
		loaded.ClearUsers();
		new SettingsFile("").GetUserInfo("rita", info);
		Assert.False(info.RememberUser || info.AutoLogin);
		Assert.False(new SettingsFile("").AutoLogin);
	}

	[Fact]
	public void BsdBase64_uses_the_bcrypt_alphabet()
	{
		// Salz aus dem bcrypt-Testvektor von OpenBSD: 16 Bytes, im Standard-Base64 "EEEE…A==", bei bcrypt "CCCC….".
		byte[] salt = Enumerable.Repeat(new byte[] { 0x10, 0x41, 0x04 }, 5).SelectMany(b => b).Append((byte)0x10).ToArray();
		// 16 bytes encode to 22 characters with no padding characters.
		Assert.Equal("CCCCCCCCCCCCCCCCCCCCC.", BsdBase64.Encode(salt, salt.Length));
		Assert.Equal(salt, BsdBase64.Decode("CCCCCCCCCCCCCCCCCCCCC."));
		Assert.Equal("$2a$05$CCCCCCCCCCCCCCCCCCCCC.E5YPO9kmyuRGyh0XouQYb4YMJKvyOeW", BCrypt.Net.BCrypt.HashPassword("U*U", "$2a$05$CCCCCCCCCCCCCCCCCCCCC."));
		byte[] hash = BsdBase64.Decode("E5YPO9kmyuRGyh0XouQYb4YMJKvyOeW");
		// The 31 hash characters decode to 23 bytes and encode back to the same text.
		Assert.Equal((23, "E5YPO9kmyuRGyh0XouQYb4YMJKvyOeW"), (hash.Length, BsdBase64.Encode(hash, hash.Length)));

		// Three bytes with all bits set give four '9', and the first zero byte alone gives "..",
		// so '.' stands for the value zero; the length argument limits the input to the bytes
		// counted.
		Assert.Equal(("9999", ".."), (BsdBase64.Encode(new byte[] { 0xff, 0xff, 0xff }, 3), BsdBase64.Encode(new byte[] { 0, 0xff }, 1)));
		// Decoding stops at '$', a character outside the alphabet, so only the three bytes of the
		// first four characters come back.
		Assert.Equal(new byte[] { 0x10, 0x41, 0x04 }, BsdBase64.Decode("CCCC$CCCC"));
	}

	[Fact]
	public void Res_reads_the_resource_and_falls_back_to_the_key()
	{
		Assert.Equal("Übersicht", Res.Term.Dashboard);
		Assert.Equal("Benutzer: anna", string.Format(Res.Message.User, "anna"));
		// For an unknown key, Get returns the key itself, while Find returns null.
		Assert.Equal("Term.GibtEsNicht", Res.Get("Term.GibtEsNicht"));
		Assert.Null(Res.Find("Term.GibtEsNicht"));
	}

	[Fact]
	public void The_settings_dialog_shows_its_first_page_enabled_on_the_first_open()
	{
		using var c = TestDb.Open();
		// Wie MainFrm (Dashboard, Einstellungen): ein Dialog, mit Execute modal geöffnet
		using var dialog = new DalreTec.Setup.SettingsDialog { SettingsFile = new SettingsFile(""), Connector = c };
		bool enabled = false;
		// The step runs while the dialog is open, so Enabled is read there, before CancelButton
		// closes the dialog; Execute then returns false.
		using (new Modal(form =>
		{
			enabled = Modal.Find<Zentevik.Controls.AcEdit>(form, "PLMAddressBox").Enabled;
			Modal.Click(form, "CancelButton");
		}))
			Assert.False(dialog.Execute());
		Assert.True(enabled);
	}
}
