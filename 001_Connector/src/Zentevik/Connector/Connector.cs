/*
 * Holds one MySqlConnector connection to a MariaDB/MySQL server and builds SQL text from field
 * lists and values. Connect or the static Open must run first; every query method reaches the
 * connection through the private Conn accessor, which throws while there is none. InsertSql,
 * UpdateSql and DeleteSql write each value into the SQL text as a literal via VarToSql. The
 * parameterised OpenQuery overload instead rewrites :name to @name with ToNamedParams and binds
 * the names SqlParams finds. GetNextNo reads the existing keys and passes them to NextNo, which
 * returns the next zero-padded number.
 */
using System.Data;
using MySqlConnector;

namespace Zentevik.Connector;

/// <summary>
/// Datenbankverbindung zu MariaDB/MySQL über MySqlConnector.
///
/// DoSql, OpenQuery, Lookup, VarToSql, InsertSql, UpdateSql,
/// DeleteSql, GetNextNo, … sind die SQL-Mittel der Verbindung.
///
/// Embedded-Modus ist in dotnet nicht dabei:
/// Embedded=true liefert NotSupportedException.
/// </summary>
public sealed class Connector : IDisposable
{
	/// <summary>
	/// VarToSql writes a bool as one of these two integers, so true becomes the literal 255 and
	/// false becomes 0.
	/// </summary>
	public const int SQL_TRUE = 255; // Delphi: Val = SQL_TRUE ist 255
	public const int SQL_FALSE = 0;  // Delphi-Connector.pas

	public const string MYSQL_POOLED = "MySql_Pooled";
	public const string MYSQL_DRIVER_ID = "MySql";

	/// <summary>
	/// Null before the first Connect and after Dispose. Disconnect only closes it, so Reconnect can
	/// reopen the same object.
	/// </summary>
	private MySqlConnection? _connection;

	public string Database { get; set; } = "";
	public string UserName { get; set; } = "";
	public string Password { get; set; } = "";
	public string Server { get; set; } = "";
	public string Port { get; set; } = "3306";
	/// <summary>
	/// Only Connect, Disconnect and Dispose set this flag; it is not read back from the
	/// connection's own state.
	/// </summary>
	public bool Active { get; private set; }

	/// <summary>Embedded-Modus: bei true wirft Connect() eine NotSupportedException.</summary>
	public bool Embedded { get; set; }
	public string PathToApp { get; set; } = "";

	public MySqlConnection? Connection => _connection;

	public void Connect()
	{
		if (Embedded)
		{
			throw new NotSupportedException("Embedded-Modus ist in dotnet noch nicht portiert.");
		}

		// Any earlier connection is disposed before a new one is built, so a second Connect leaves
		// no connection open behind it.
		_connection?.Dispose();
		// uint.Parse throws before anything is opened when Port is not a plain non-negative
		// number. ConvertZeroDateTime makes the provider return DateTime.MinValue for zero dates
		// instead of throwing.
		var builder = new MySqlConnectionStringBuilder
		{
			Server = Server,
			Port = uint.Parse(Port, System.Globalization.CultureInfo.InvariantCulture),
			UserID = UserName,
			Password = Password,
			CharacterSet = "utf8mb4",
			ConvertZeroDateTime = true,
		};

		// With an empty Database the connection has no default schema, so the SQL must qualify its
		// table names.
		if (Database != "")
			builder.Database = Database; // optional
		_connection = new MySqlConnection(builder.ConnectionString);
		_connection.Open();
		Active = true;
	}

	public void Disconnect()
	{
		Active = false;
		_connection?.Close();
	}

	/// <summary>
	/// Reconnect reopens the existing object with the settings it was built with, so changes to
	/// Server, Port or credentials after Connect take effect only through Connect.
	/// </summary>
	public void Reconnect()
	{
		if (_connection == null)
		{
			Connect();
			return;
		}
		if (_connection.State != ConnectionState.Open)
			_connection.Open();
	}

	/// <summary>
	/// After Disconnect the connection is not null but closed, so this accessor succeeds and the
	/// command fails in the provider instead.
	/// </summary>
	private MySqlConnection Conn => _connection
		?? throw new InvalidOperationException("Keine Verbindung.");

	/// <summary>Führt SQL aus.</summary>
	public int DoSql(string sql)
	{
		using var cmd = new MySqlCommand(sql, Conn);
		// The timeout is in seconds. OpenQuery uses the same value, while Lookup and
		// GetLastAutoIncValue keep the provider default.
		cmd.CommandTimeout = 16;
		return cmd.ExecuteNonQuery();
	}

	/// <summary>INSERT — <c>fields</c> und <c>values</c> gehören zusammen.</summary>
	public bool DoInsert(string table, IReadOnlyList<string> fields, IReadOnlyList<object?> values)
	{
		// Returns false without contacting the server when a list is empty. Otherwise it returns
		// true whatever the row count, and errors from DoSql propagate.
		if (fields.Count == 0 || values.Count == 0)
			return false;
		DoSql(InsertSql(table, fields, values));
		return true;
	}

	/// <summary>UPDATE — <c>fields</c> und <c>values</c> gehören zusammen; NULL-Werte werden bei
	/// <c>ignoreNulls</c> ignoriert.</summary>
	public bool DoUpdate(string table, IReadOnlyList<string> fields, IReadOnlyList<object?> values,
		string conditionSql, bool ignoreNulls = false)
	{
		// UpdateSql reads values[i] for every field, so a values list shorter than fields throws
		// while the SQL is being built.
		if (fields.Count == 0 || values.Count == 0)
			return false;
		DoSql(UpdateSql(table, fields, values, conditionSql, ignoreNulls));
		return true;
	}

	public bool DoDeleteSql(string table, IReadOnlyList<string> criteriaFields,
		IReadOnlyList<object?> criteriaValues)
	{
		// DeleteSql returns an empty string for an empty table name, no criteria, or lists of
		// different lengths, so false here means nothing was sent.
		var sql = DeleteSql(table, criteriaFields, criteriaValues);
		if (sql == "")
			return false;
		DoSql(sql);
		return true;
	}

	public DataTable OpenQuery(string sql)
	{
		var table = new DataTable();
		using var cmd = new MySqlCommand(sql, Conn);
		cmd.CommandTimeout = 16;
		using var adapter = new MySqlDataAdapter(cmd);
		adapter.Fill(table);
		return table;
	}

	/// <summary>Benannte Parameter :name werden als @name gebunden.</summary>
	public DataTable OpenQuery(string sql, IReadOnlyDictionary<string, object?> values)
	{
		var table = new DataTable();
		using var cmd = new MySqlCommand(ToNamedParams(sql), Conn);
		cmd.CommandTimeout = 16;
		// SqlParams scans the original text while the command holds the rewritten one. For "a =
		// :Id OR b = :id" it yields only "Id", so one @Id is bound and the values dictionary needs
		// a key matching "Id" under its own comparer.
		foreach (var name in SqlParams(sql))
		{
			if (!values.TryGetValue(name, out var value))
				throw new InvalidOperationException($"Der Parameter :{name} hat keinen Wert.");
			// A null value is bound as DBNull.Value so that it reaches the server as SQL NULL.
			cmd.Parameters.AddWithValue("@" + name, value ?? DBNull.Value);
		}
		using var adapter = new MySqlDataAdapter(cmd);
		adapter.Fill(table);
		return table;
	}

	public DataTable OpenTable(string tableName)
		=> OpenQuery("SELECT * FROM " + tableName);

	/// <summary>Lookup( Feld, Tabelle, Kriterium, Modus ).</summary>
	public object? Lookup(string field, string table, string criteria, LookupMode mode = LookupMode.lmValue)
	{
		// An empty field or table returns a boxed int 0 without querying.
		if (field == "" || table == "")
			return 0;
		var sql = mode switch
		{
			LookupMode.lmValue => "SELECT (" + field + ") AS X FROM " + table,
			LookupMode.lmCount => "SELECT COUNT(" + field + ") AS X FROM " + table,
			LookupMode.lmMin   => "SELECT MIN(" + field + ") AS X FROM " + table,
			LookupMode.lmMax   => "SELECT MAX(" + field + ") AS X FROM " + table,
			_                  => ""
		};
		// The criteria text is inserted as written. Lookup("Name", "Kunde", "Nr = 5") runs "SELECT
		// (Name) AS X FROM Kunde WHERE (Nr = 5);".
		if (criteria != "")
			sql += " WHERE (" + criteria + ");";
		using var cmd = new MySqlCommand(sql, Conn);
		// ExecuteScalar returns only the first column of the first row, so lmValue with several
		// matching rows yields whichever row the server returns first.
		var value = cmd.ExecuteScalar();
		// A DBNull result, such as MAX over no rows, is returned as null.
		return value is DBNull ? null : value;
	}

	public object? GetCount(string field, string table, string criteria)
		=> Lookup(field, table, criteria, LookupMode.lmCount);

	public object? GetValue(string field, string table, string criteria)
		=> Lookup(field, table, criteria, LookupMode.lmValue);

	public object? GetMin(string field, string table, string criteria)
		=> Lookup(field, table, criteria, LookupMode.lmMin);

	public object? GetMax(string field, string table, string criteria)
		=> Lookup(field, table, criteria, LookupMode.lmMax);

	public void TableToStrings(string tableName, string fieldName, string criteria, List<string> items)
	{
		var sql = "SELECT " + fieldName + " FROM " + tableName;
		if (criteria != "")
			sql += " WHERE " + criteria;
		// Rows are appended to items without clearing it first. Each first column is converted
		// with invariant culture, and a DBNull becomes an empty string.
		foreach (System.Data.DataRow row in OpenQuery(sql).Rows)
			items.Add(Convert.ToString(row[0], System.Globalization.CultureInfo.InvariantCulture) ?? "");
	}

	/// <summary>Öffnet eine Verbindung zu Server, Port und Datenbank.
	/// Wirft, wenn die Verbindung nicht aufgeht.</summary>
	public static Connector Open(string server, int port, string database, string userName, string password)
	{
		// A port of zero or less falls back to 3306.
		if (server == "")
			throw new InvalidOperationException("Datenbankverbindung nicht möglich: kein Server angegeben.");
		var connection = new Connector
		{
			Server = server,
			Port = (port > 0 ? port : 3306).ToString(System.Globalization.CultureInfo.InvariantCulture),
			Database = database,
			UserName = userName,
			Password = password,
		};
		try
		{
			connection.Connect();
		}
		catch (Exception e)
		{
			// On failure the half-built instance is disposed. The thrown message names server,
			// port and database and adds the inner message, and the original exception is kept as
			// InnerException.
			connection.Dispose();
			// Provider- und Socket-Fehler (z. B. Verbindung abgelehnt) als InvalidOperationException weiterreichen.
			throw new InvalidOperationException(
				$"Verbindung zum Datenbankserver '{server}:{connection.Port}' (Datenbank '{database}') fehlgeschlagen: {e.Message}"
				+ (e.InnerException != null ? $" ({e.InnerException.Message})" : ""),
				e);
		}
		return connection;
	}

	/// <summary>Zuletzt vergebener AUTO_INCREMENT-Wert.</summary>
	public ulong GetLastAutoIncValue()
	{
		// LAST_INSERT_ID is tracked per connection by the server, so this is the last
		// auto-increment value produced on this connection.
		using var cmd = new MySqlCommand("SELECT LAST_INSERT_ID();", Conn);
		return Convert.ToUInt64(cmd.ExecuteScalar(), System.Globalization.CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// Setzt <c>field</c> der genau einen durch <c>criteria</c> bestimmten Zeile.
	/// Kein Ergebnis oder mehrere Ergebnisse → false.
	/// </summary>
	public bool SetValue(string field, string table, string criteria, object? value)
	{
		if (field == "" || table == "" || criteria == "")
			return false;
		// Counts the matching rows first and updates only when exactly one matches. The check and
		// the UPDATE are two separate statements.
		var probe = OpenQuery("SELECT " + table + ".* FROM " + table
			+ " WHERE (" + criteria + ");");
		if (probe.Rows.Count > 1)
			return false;
		if (probe.Rows.Count == 0)
			return false;
		return DoUpdate(table, new[] { field }, new[] { value }, criteria);
	}

	/// <summary>
	/// Nächste Nummer: vorhandene Nummern (Mask enthält den
	/// %-Wildcard) ermitteln, hochzählen, auf <c>length</c> Stellen auffüllen.
	/// </summary>
	public string GetNextNo(string field, string table, string mask, int start, int length)
	{
		// The mask goes through VarToSql, so it reaches LIKE as a quoted literal.
		var rows = OpenQuery("SELECT " + field + " FROM " + table
			+ " WHERE (" + field + " LIKE " + VarToSql(mask) + ") ORDER BY " + field + ";");
		var existing = rows.AsEnumerable()
			.Select(r => Convert.ToString(r[0], System.Globalization.CultureInfo.InvariantCulture) ?? "");
		// With mask "A%", start 2 and length 4, the keys A0007 and A0012 give the slices 7 and 12,
		// so the result is "0013". It is the number part only, without the "A".
		return NextNo(existing, start, length);
	}

	public void Dispose()
	{
		_connection?.Dispose();
		// Setting the field to null makes Conn throw afterwards, and a later Connect builds a
		// fresh connection.
		_connection = null;
		Active = false;
	}

	// ---- statische Bausteine ----

	/// <summary>null oder DBNull.</summary>
	public static bool IsNull(object? value) => value is null or DBNull;

	/// <summary>Delphi-Mid: 1-basiert.</summary>
	public static string Mid(string s, int start, int count)
	{
		// A start below 1 is treated as 1. Mid("ABCDE", 2, 3) is "BCD", Mid("ABC", 2, 10) is "BC",
		// and a start past the end gives "".
		int i = Math.Max(0, start - 1);
		return i >= s.Length ? "" : s.Substring(i, Math.Min(count, s.Length - i));
	}

	/// <summary>Delphi VarToSQL.</summary>
	public static string VarToSql(object? value)
	{
		switch (value)
		{
			case null or DBNull:
				return "NULL";
			case bool b:
				return (b ? SQL_TRUE : SQL_FALSE).ToString(System.Globalization.CultureInfo.InvariantCulture);
			case string s:
				// Backslashes are doubled and single quotes are doubled, so O'Brien becomes
				// 'O''Brien' and a\b becomes 'a\\b'.
				return "'" + s.Replace("\\", "\\\\").Replace("'", "''") + "'";
			case byte or sbyte or short or ushort or int or uint or long or ulong:
				return Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture)!;
			case DateTime d:
				// The date is placed in double quotes, which MySQL reads as a string literal in
				// its default SQL mode.
				return "\"" + d.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture) + "\"";
			case decimal m:
				return m.ToString(System.Globalization.CultureInfo.InvariantCulture);
			case double or float:
				// A float goes through its round-trip string, so 0.1f is written as 0.1 rather
				// than 0.10000000149011612.
				double a = value is float f
					? double.Parse(f.ToString("R", System.Globalization.CultureInfo.InvariantCulture), System.Globalization.CultureInfo.InvariantCulture)
					: (double)value;
				// NaN and infinities have no SQL literal and are written as NULL.
				return double.IsFinite(a) ? a.ToString("R", System.Globalization.CultureInfo.InvariantCulture) : "NULL";
			default:
				// Any type not listed, such as char, Guid or byte[], is also written as NULL.
				return "NULL";
		}
	}

	/// <summary>DeleteSQL: alle Bedingungen sind durch AND verknüpft.</summary>
	public static string DeleteSql(string table, IReadOnlyList<string> criteriaFields, IReadOnlyList<object?> criteriaValues)
	{
		if (table == "" || criteriaFields.Count == 0 || criteriaFields.Count != criteriaValues.Count)
			return "";
		var sql = "DELETE FROM " + table + " WHERE";
		for (int i = 0; i < criteriaValues.Count; i++)
		{
			// Each condition is parenthesised and joined with AND, without a trailing semicolon:
			// ("T", [A, B], [1, "x"]) gives "DELETE FROM T WHERE (A = 1) AND (B = 'x')".
			sql += " (" + criteriaFields[i] + " = " + VarToSql(criteriaValues[i]) + ")";
			if (i < criteriaValues.Count - 1)
				sql += " AND";
		}
		return sql;
	}

	/// <summary>InsertSQL: <c>fields</c> und <c>values</c> gehören zusammen (V.
	/// <see cref="DoInsert"/>); VarToSQL der Einzelwerte, nicht der Liste.</summary>
	public static string InsertSql(string table, IReadOnlyList<string> fields, IReadOnlyList<object?> values)
	{
		if (fields.Count == 0 || values.Count == 0)
			return "";
		// ("T", [A, B], [1, null]) gives "INSERT INTO T (A, B) VALUES (1, NULL);". Field names are
		// written as given.
		return "INSERT INTO " + table + " (" + string.Join(", ", fields) + ") VALUES ("
			+ string.Join(", ", values.Select(VarToSql)) + ");";
	}

	/// <summary>UpdateSQL: <c>fields</c> und <c>values</c> gehören zusammen (V.
	/// <see cref="DoUpdate"/>), NULL-Werte werden bei ignoreNulls ignoriert.</summary>
	public static string UpdateSql(string table, IReadOnlyList<string> fields, IReadOnlyList<object?> values,
		string conditionSql, bool ignoreNulls = false)
	{
		var sets = new List<string>();
		for (int i = 0; i < fields.Count; i++)
		{
			// With ignoreNulls, fields [A, B] and values [null, 2] give "UPDATE T SET B = 2 WHERE
			// (cond);".
			if (!(ignoreNulls && IsNull(values[i])))
				sets.Add(fields[i] + " = " + VarToSql(values[i]));
		}
		return "UPDATE " + table + " SET " + string.Join(", ", sets) + " WHERE (" + conditionSql + ");";
	}

	/// <summary>
	/// Nummern in den <c>length</c> Stellen ab Position <c>start</c>
	/// (1-basiert) auswerten, hochzählen, wieder auf <c>length</c> Stellen auffüllen.
	/// </summary>
	public static string NextNo(IEnumerable<string> existingValues, int start, int length)
	{
		int highest = 0;
		foreach (var value in existingValues)
		{
			// Slices that do not parse are skipped, and int.TryParse accepts surrounding blanks
			// and a sign.
			if (int.TryParse(Mid(value, start, length), System.Globalization.NumberStyles.Integer,
					System.Globalization.CultureInfo.InvariantCulture, out int number) && number > highest)
				highest = number;
		}
		// Since highest starts at 0, no usable value gives 1, and with length 4 that becomes
		// "0001".
		highest++;
		string s = highest.ToString(System.Globalization.CultureInfo.InvariantCulture);
		// The number is padded but never cut, so 9999 with length 4 becomes "10000".
		return new string('0', Math.Max(0, length - s.Length)) + s;
	}

	/// <summary>
	/// ASCII letters, the underscore and every character from code 192 upward may start a name.
	/// Digits may only follow, so ":1" is not a parameter.
	/// </summary>
	private static bool IsIdentStart(char C) => C is (>= 'A' and <= 'Z') or (>= 'a' and <= 'z') or '_' or >= (char)192;
	private static bool IsIdent(char C) => IsIdentStart(C) || (C >= '0' && C <= '9');

	/// <summary>Delphi-SQLParams: benannte Parameter :name in Vorkommens-
	/// Reihenfolge. In Anführungszeichen und auf dem zweiten Doppelpunkt eines ::cast nicht
	/// mitgezählt; eine Doublette zählt einmal.</summary>
	public static string[] SqlParams(string ASQL)
	{
		var result = new List<string>();
		char quote = '\0';
		int I = 1, L = ASQL.Length;
		char At(int i) => ASQL[i - 1];
		while (I <= L)
		{
			if (quote != '\0')
			{
				// Inside quotes only the matching quote character ends the span. A doubled ''
				// closes and at once reopens it, so the scan stays inside the literal.
				if (At(I) == quote)
					quote = '\0';
			}
			else if (At(I) is '\'' or '"')
			{
				quote = At(I);
			}
			else if (At(I) == ':' && I < L && At(I + 1) == ':')
			{
				I++; // beide Doppelpunkte auslassen
			}
			else if (At(I) == ':' && I < L && IsIdentStart(At(I + 1)))
			{
				int start = I + 1;
				while (I < L && IsIdent(At(I + 1)))
					I++;
				string name = ASQL.Substring(start - 1, I - start + 1);
				bool dup = false;
				foreach (string existing in result)
					dup = dup || string.Equals(existing, name, StringComparison.OrdinalIgnoreCase);
				if (!dup)
					result.Add(name);
			}
			I++;
		}
		return result.ToArray();
	}

	/// <summary>Delphi-SQLPrepare: :name → @name (außerhalb der Anführungszeichen).</summary>
	public static string ToNamedParams(string ASQL)
	{
		// The quote and "::" rules must match SqlParams, so that each name it returns appears here
		// as @name: "a = :Id AND b = 'x:y'" becomes "a = @Id AND b = 'x:y'".
		var result = new System.Text.StringBuilder();
		char quote = '\0';
		int I = 0;
		while (I < ASQL.Length)
		{
			char c = ASQL[I];
			if (quote != '\0')
			{
				if (c == quote)
					quote = '\0';
			}
			else if (c is '\'' or '"')
			{
				quote = c;
			}
			else if (c == ':' && I < ASQL.Length - 1 && ASQL[I + 1] == ':')
			{
				// Both colons are copied and skipped together, so "x::int" keeps its cast and is
				// never read as a parameter.
				result.Append("::");
				I += 2;
				continue;
			}
			else if (c == ':' && I < ASQL.Length - 1 && IsIdentStart(ASQL[I + 1]))
			{
				// Only the colon is replaced. The name's characters are copied one by one in the
				// following passes.
				result.Append('@');
				I++;
				continue;
			}
			result.Append(c);
			I++;
		}
		return result.ToString();
	}
}
