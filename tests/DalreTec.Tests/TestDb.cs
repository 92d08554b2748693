/*
 * Reads the test database settings from environment variables, with fixed fallbacks, opens a
 * Connector with them, and creates per-test tables under random names.
 */
using Zentevik.Connector;

namespace DalreTec.Tests;

/// <summary>Die Testdatenbank: Server, Datenbank und Zugang aus Umgebungsvariablen (Vorgaben wie im README).</summary>
public static class TestDb
{
	public static string Server => Env("DALRETEC_TEST_SERVER", "127.0.0.1");
	/// <summary>
	/// int.Parse throws if the port variable holds something that is not a number.
	/// </summary>
	public static int Port => int.Parse(Env("DALRETEC_TEST_PORT", "3306"));
	public static string Name => Env("DALRETEC_TEST_DB", "dalretec_test");
	public static string User => Env("DALRETEC_TEST_USER", "dalretec");
	public static string Password => Env("DALRETEC_TEST_PASSWORD", "dalretec");

	/// <summary>
	/// A variable that is set but empty counts as unset.
	/// </summary>
	private static string Env(string name, string fallback) => Environment.GetEnvironmentVariable(name) is { Length: > 0 } v ? v : fallback;

	public static Connector Open() => Connector.Open(Server, Port, Name, User, Password);

	/// <summary>Eine eigene, frische Tabelle für einen Test.</summary>
	public static string NewTable(Connector c, string columns)
	{
		// "t_" plus 12 hex digits of a new GUID keeps tables from different tests apart; the
		// columns text goes into the SQL unchanged.
		string name = "t_" + Guid.NewGuid().ToString("N").Substring(0, 12);
		c.DoSql($"CREATE TABLE {name} ({columns})");
		return name;
	}
}
