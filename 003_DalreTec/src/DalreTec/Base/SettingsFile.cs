/*
 * Keeps the application's settings in fields that are loaded from, and saved to, the current
 * user's registry under the DALRETEC Automotive key. The constructor calls Load, which fills the
 * fields from Settings\Database, Settings\General and Settings\Update and reads the auto-login
 * user from Login. Save writes the values back group by group, as the SettingsSaveMode flags
 * allow. Per-user login data lives in one subkey per user under Login\Users, which Save,
 * ClearUsers and GetUserInfo create, delete and read. The icon, media and object paths are derived
 * from the application folder and NetworkPath, and OpenConnector uses the database fields.
 */
using Zentevik.Core;
using Zentevik.Connector;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace DalreTec.Base;

/// <summary>
/// Filled by GetUserInfo for one user name; the class itself has no logic.
/// </summary>
public sealed class UserInfo
{
	public bool AutoLogin;

	public bool RememberUser;

	public bool StorePassword;

	public bool MultipleUsers;

	public List<string> StoredUsers = new List<string>();
}
public sealed class SettingsFile : IDisposable
{
	public const string MAIN_KEY = "Software\\DALRETEC Automotive\\";

	private string _applicationPath = "";

	private bool _autoLogin;

	private string _databaseName = "";

	private string _iconPath = "";

	private string _languageCode = "";

	private string _languagePath = "";

	private string _labelPrinter = "";

	private string _networkPath = "";

	private string _dbPassword = "";

	private string _peAddress = "";

	private string _plmAddress = "";

	private int _port;

	private string _root = "";

	private string _server = "";

	private string _styleName = "";

	private UpdateSource _updateSource;

	private string _updateUrl = "";

	private string _userName = "";

	/// <summary>
	/// Holds the flags given to the last Save call; ShouldSave tests each write against them.
	/// </summary>
	private SettingsSaveMode _saveModes;

	private bool _savePassword;

	private bool _storeUser;

	public string ApplicationPath => _applicationPath;

	public bool AutoLogin
	{
		get
		{
			return _autoLogin;
		}
		set
		{
			_autoLogin = value;
		}
	}

	public string DatabaseName
	{
		get
		{
			return _databaseName;
		}
		set
		{
			_databaseName = value;
		}
	}

	public string IconPath => _iconPath;

	public string LabelPrinter
	{
		get
		{
			return _labelPrinter;
		}
		set
		{
			_labelPrinter = value;
		}
	}

	public string LanguageCode
	{
		get
		{
			return _languageCode;
		}
		set
		{
			_languageCode = value;
		}
	}

	public string LanguagePath => _languagePath;

	// Ordner mit abschließendem Trennzeichen (Aufrufer hängen Dateinamen direkt an); ohne Netzwerkpfad ""
	public string MediaPath => SubFolder("media");

	public string ObjectPath => SubFolder("objects");

	public string NetworkPath
	{
		get
		{
			return _networkPath;
		}
		// Goes through SetNetworkPath, which may store "" instead of the given value.
		set
		{
			SetNetworkPath(value);
		}
	}

	public string DBPassword
	{
		get
		{
			return _dbPassword;
		}
		set
		{
			_dbPassword = value;
		}
	}

	public int Port
	{
		get
		{
			return _port;
		}
		set
		{
			_port = value;
		}
	}

	public string PEAddress
	{
		get
		{
			return _peAddress;
		}
		set
		{
			_peAddress = value;
		}
	}

	public string PLMAddress
	{
		get
		{
			return _plmAddress;
		}
		set
		{
			_plmAddress = value;
		}
	}

	/// <summary>
	/// Holds the database user name, which is stored as the registry value "Username" and passed as
	/// the user to Connector.Open.
	/// </summary>
	public string Root
	{
		get
		{
			return _root;
		}
		set
		{
			_root = value;
		}
	}

	public string Server
	{
		get
		{
			return _server;
		}
		set
		{
			_server = value;
		}
	}

	public bool SavePassword
	{
		get
		{
			return _savePassword;
		}
		set
		{
			_savePassword = value;
		}
	}

	public bool StoreUser
	{
		get
		{
			return _storeUser;
		}
		set
		{
			_storeUser = value;
		}
	}

	public string StyleName
	{
		get
		{
			return _styleName;
		}
		set
		{
			_styleName = value;
		}
	}

	public UpdateSource UpdateSource
	{
		get
		{
			return _updateSource;
		}
		set
		{
			_updateSource = value;
		}
	}

	public string UpdateUrl
	{
		get
		{
			return _updateUrl;
		}
		set
		{
			_updateUrl = value;
		}
	}

	public string UserName
	{
		get
		{
			return _userName;
		}
		set
		{
			_userName = value;
		}
	}

	public SettingsFile(string applicationDirectory)
	{
		_applicationPath = applicationDirectory;
		// The settings are read at once, so every property reflects the registry as soon as the
		// object exists.
		Load();
	}

	public void ClearUsers()
	{
		using RegistryKey regKey = Registry.CurrentUser.OpenSubKey("Software\\DALRETEC Automotive\\Login\\Users\\");
		if (regKey == null)
		{
			return;
		}
		// The names are read into an array before anything is deleted, and each tree is deleted
		// through Registry.CurrentUser rather than through this read-only key.
		string[] subKeyNames = regKey.GetSubKeyNames();
		foreach (string item in subKeyNames)
		{
			Registry.CurrentUser.DeleteSubKeyTree("Software\\DALRETEC Automotive\\Login\\Users\\" + item, false);
		}
		RegistryKey registryKey = Registry.CurrentUser.OpenSubKey("Software\\DALRETEC Automotive\\Login", writable: true);
		try
		{
			// AutoLogin is blanked rather than deleted, and only when the value exists, so a later
			// Load sees no auto-login user.
			if (registryKey != null && registryKey.GetValue("AutoLogin") != null)
			{
				registryKey.SetValue("AutoLogin", "");
			}
		}
		finally
		{
			registryKey?.Dispose();
		}
	}

	public void Dispose()
	{
	}

	private void Load()
	{
		_server = ReadString("Settings", "Database", "Server");
		// Port is 0 when the value is missing or is not a DWORD; the update source falls back to
		// the enum's value 0 in the same way.
		_port = ReadInteger("Settings", "Database", "Port");
		_databaseName = ReadString("Settings", "Database", "Name");
		// The path is loaded straight into the field, so the directory check in SetNetworkPath
		// does not run here.
		_networkPath = ReadString("Settings", "Database", "NetworkPath");
		_root = ReadString("Settings", "Database", "Username");
		// The registry keeps the password encoded; it is decoded once here and encoded again on
		// Save.
		_dbPassword = DecodePassword(ReadString("Settings", "Database", "Password"));
		_updateSource = (UpdateSource)ReadInteger("Settings", "Update", "Source");
		_updateUrl = ReadString("Settings", "Update", "Url");
		_styleName = ReadString("Settings", "General", "StyleName");
		_labelPrinter = ReadString("Settings", "General", "LabelPrinter");
		_languageCode = ReadString("Settings", "General", "LanguageCode");
		_peAddress = ReadString("Settings", "General", "PEAddress");
		_plmAddress = ReadString("Settings", "General", "PLMAddress");
		using (RegistryKey regKey = Registry.CurrentUser.OpenSubKey("Software\\DALRETEC Automotive\\Login"))
		{
			if (regKey != null)
			{
				// The AutoLogin value holds a user name. Any non-empty name turns auto-login on
				// and becomes UserName; otherwise UserName keeps its initial value.
				string userName = regKey.GetValue("AutoLogin") as string ?? "";
				_autoLogin = userName != "";
				if (_autoLogin)
				{
					_userName = userName;
				}
			}
		}
		// The icon folder is fixed under the application folder and ends with a separator, so
		// callers can append file names directly.
		_iconPath = Path.Combine(_applicationPath, "icons") + Path.DirectorySeparatorChar;
	}
	public void Save(SettingsSaveMode saveModes)
	{
		// Stored so that ShouldSave can filter each write below. A combined value selects every
		// group whose flag bits it shares.
		_saveModes = saveModes;
		WriteString("Settings\\Database", "Server", _server, SettingsSaveMode.smDatabase);
		WriteString("Settings\\Database", "NetworkPath", _networkPath, SettingsSaveMode.smDatabase);
		WriteInteger("Settings\\Database", "Port", _port, SettingsSaveMode.smDatabase);
		WriteString("Settings\\Database", "Name", _databaseName, SettingsSaveMode.smDatabase);
		WriteString("Settings\\Database", "Username", _root, SettingsSaveMode.smDatabase);
		WriteString("Settings\\Database", "Password", EncodePassword(_dbPassword), SettingsSaveMode.smDatabase);
		WriteString("Settings\\General", "StyleName", _styleName, SettingsSaveMode.smGeneral);
		WriteString("Settings\\General", "LabelPrinter", _labelPrinter, SettingsSaveMode.smGeneral);
		WriteString("Settings\\General", "LanguageCode", _languageCode, SettingsSaveMode.smGeneral);
		WriteString("Settings\\General", "PEAddress", _peAddress, SettingsSaveMode.smGeneral);
		WriteString("Settings\\General", "PLMAddress", _plmAddress, SettingsSaveMode.smGeneral);
		WriteInteger("Settings\\Update", "Source", (int)_updateSource, SettingsSaveMode.smUpdate);
		WriteString("Settings\\Update", "Url", _updateUrl, SettingsSaveMode.smUpdate);
		RegistryKey registryKey = Registry.CurrentUser;
		// The user's subkey is created whenever StoreUser is true, even without smLogin; only its
		// SavePassword DWORD (1 or 0) depends on that flag.
		if (_storeUser)
		{
			using RegistryKey regKey = registryKey.CreateSubKey("Software\\DALRETEC Automotive\\Login\\Users\\" + _userName);
			if (ShouldSave(SettingsSaveMode.smLogin))
			{
				regKey.SetValue("SavePassword", _savePassword ? 1 : 0, RegistryValueKind.DWord);
			}
		}
		else if (ShouldSave(SettingsSaveMode.smLogin) && _userName != "")
		{
			// Passing false makes deleting a missing key a no-op. An empty user name is skipped,
			// because the path would otherwise name the whole Users tree.
			registryKey.DeleteSubKeyTree("Software\\DALRETEC Automotive\\Login\\Users\\" + _userName, false);
		}
		// Auto-login is stored as the user's name or as "", which is the form Load expects.
		WriteString("Login", "AutoLogin", _autoLogin ? _userName : "", SettingsSaveMode.smLogin);
	}

	private string ReadString(string group, string category, string name)
	{
		using RegistryKey regKey = Registry.CurrentUser.OpenSubKey("Software\\DALRETEC Automotive\\" + group + "\\" + category);
		// A missing key, a missing value or a non-string value all give "".
		return regKey?.GetValue(name) as string ?? "";
	}

	private int ReadInteger(string group, string category, string name)
	{
		using RegistryKey regKey = Registry.CurrentUser.OpenSubKey("Software\\DALRETEC Automotive\\" + group + "\\" + category);
		return (regKey?.GetValue(name) is int value) ? value : 0;
	}

	private bool ShouldSave(SettingsSaveMode mode)
	{
		// Mode 0 always writes; any other mode writes only if it shares a bit with the flags given
		// to Save.
		if (mode != 0)
		{
			return (_saveModes & mode) != 0;
		}
		return true;
	}

	private void WriteString(string key, string name, string value, SettingsSaveMode mode)
	{
		if (!ShouldSave(mode))
		{
			return;
		}
		using RegistryKey regKey = Registry.CurrentUser.CreateSubKey("Software\\DALRETEC Automotive\\" + key);
		regKey.SetValue(name, value);
	}

	private void WriteInteger(string key, string name, int value, SettingsSaveMode mode)
	{
		if (ShouldSave(mode))
		{
			using RegistryKey regKey = Registry.CurrentUser.CreateSubKey("Software\\DALRETEC Automotive\\" + key);
			regKey.SetValue(name, value, RegistryValueKind.DWord);
		}
	}

	private string SubFolder(string name)
	{
		// With no network path there is no media or object folder, so callers get "" instead of a
		// relative path.
		if (_networkPath == "")
		{
			return "";
		}
		return Path.Combine(_networkPath, name) + Path.DirectorySeparatorChar;
	}

	// Öffnet die Datenbankverbindung mit den gespeicherten Zugangsdaten
	public Connector OpenConnector()
	{
		// The stored credentials are passed to Connector.Open as they are, and PathToApp is set on
		// the connector afterwards.
		Connector connector = Connector.Open(_server, _port, _databaseName, _root, _dbPassword);
		connector.PathToApp = _applicationPath;
		return connector;
	}

	private void SetNetworkPath(string value)
	{
		_networkPath = value;
		// The value is stored first because MediaPath and ObjectPath are computed from the field.
		// A non-empty path is kept only if it exists and both its media and objects subfolders
		// exist; otherwise the field falls back to "".
		if (!(value == "") && (!Directory.Exists(NetworkPath) || !Directory.Exists(MediaPath) || !Directory.Exists(ObjectPath)))
		{
			_networkPath = "";
		}
	}

	public string DecodePassword(string value)
	{
		// An empty string stays empty in both directions; any other text goes through its UTF-8
		// bytes and BsdBase64.
		if (!(value == ""))
		{
			return Encoding.UTF8.GetString(BsdBase64.Decode(value));
		}
		return "";
	}

	public string EncodePassword(string value)
	{
		if (!(value == ""))
		{
			return BsdBase64.Encode(Encoding.UTF8.GetBytes(value), Encoding.UTF8.GetByteCount(value));
		}
		return "";
	}

	public bool GetUserInfo(string userName, UserInfo info)
	{
		// Reset first, because the code below only ever sets it to true.
		info.MultipleUsers = false;
		RegistryKey registryKey = Registry.CurrentUser;
		using (RegistryKey regKey = registryKey.OpenSubKey("Software\\DALRETEC Automotive\\Login\\Users\\" + userName))
		{
			if (regKey != null)
			{
				info.RememberUser = true;
				// The user counts as remembered when a subkey with that name exists; a stored
				// password also needs a non-zero SavePassword DWORD in that subkey.
				info.StorePassword = regKey.GetValue("SavePassword") is int value && value != 0;
			}
			else
			{
				info.RememberUser = false;
			}
		}
		using (RegistryKey regKey3 = registryKey.OpenSubKey("Software\\DALRETEC Automotive\\Login"))
		{
			// Auto-login applies only when the stored AutoLogin name equals userName exactly.
			info.AutoLogin = regKey3?.GetValue("AutoLogin") is string value2 && value2 == userName;
		}
		using (RegistryKey regKey4 = registryKey.OpenSubKey("Software\\DALRETEC Automotive\\Login\\Users"))
		{
			if (regKey4 != null)
			{
				// When the Users key is missing, StoredUsers keeps whatever the caller put in it.
				// MultipleUsers becomes true if any stored name differs from userName: stored u1
				// and u2 with userName u1 give true, while stored u1 alone gives false.
				info.StoredUsers = regKey4.GetSubKeyNames().ToList();
				foreach (string storedUser in info.StoredUsers)
				{
					if (storedUser != userName)
					{
						info.MultipleUsers = true;
					}
				}
			}
		}
		// The method returns true whenever it completes.
		return true;
	}
}
