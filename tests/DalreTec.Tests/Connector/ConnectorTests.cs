/*
 * Runs the connection class against a live MySQL test database: each database test opens a
 * connection through TestDb, creates a fresh table with the given columns, exercises one group of
 * helpers and drops the table at the end. The static literal and statement builders are checked
 * without a connection.
 */
using MySqlConnector;
using Zentevik.Connector;

namespace DalreTec.Tests;

public class ConnectorTests
{
	[Fact]
	public void OpenQuery_and_DoSql_bind_named_parameters()
	{
		using var c = TestDb.Open();
		string t = TestDb.NewTable(c, "no VARCHAR(20), qty INT");
		Assert.Equal(1, c.DoSql($"INSERT INTO {t} VALUES ('A-1', 5)"));
		c.DoSql($"INSERT INTO {t} VALUES ('B-2', 7)");

		// The ':no' inside quotes is a literal and must come back unchanged, while :no and :min
		// outside quotes are bound from the dictionary, so only the row 'B-2' with qty 7 matches.
		var rows = c.OpenQuery($"SELECT qty, ':no' AS quoted FROM {t} WHERE no = :no AND qty > :min",
			new Dictionary<string, object?> { ["no"] = "B-2", ["min"] = 1 });

		Assert.Single(rows.Rows);
		Assert.Equal(7, Convert.ToInt32(rows.Rows[0]["qty"]));
		Assert.Equal(":no", rows.Rows[0]["quoted"]);
		// SqlParams lists each name once regardless of case (:NO repeats :no) and skips the ::
		// cast and the quoted ':x'.
		Assert.Equal(new[] { "no", "min" }, Connector.SqlParams("a = :no and b = :min or c = :NO and d::int and ':x'"));
		// An unbound parameter throws, and the message names it.
		var missing = Assert.Throws<InvalidOperationException>(() => c.OpenQuery($"SELECT * FROM {t} WHERE no = :no",
			new Dictionary<string, object?>()));
		Assert.Contains(":no", missing.Message);
		c.DoSql($"DROP TABLE {t}");
	}

	[Fact]
	public void DoInsert_DoUpdate_DoDeleteSql_write_the_rows_from_field_lists()
	{
		using var c = TestDb.Open();
		string t = TestDb.NewTable(c, "no VARCHAR(20), name VARCHAR(40), flag INT, at DATETIME, price DECIMAL(10,2)");
		var at = new DateTime(2026, 3, 4, 5, 6, 7);

		// The value with a quote and a backslash must be stored unaltered; true is written as 255,
		// as the later check on flag shows.
		Assert.True(c.DoInsert(t, new[] { "no", "name", "flag", "at", "price" }, new object?[] { "P1", "O'Neil \\ x", true, at, 12.5m }));
		// Empty field lists write nothing and report false.
		Assert.False(c.DoInsert(t, Array.Empty<string>(), Array.Empty<object?>()));
		// With ignoreNulls the null for name is left out, so only price changes to 3.25.
		Assert.True(c.DoUpdate(t, new[] { "name", "price" }, new object?[] { null, 3.25m }, "no = 'P1'", ignoreNulls: true));

		var row = c.OpenQuery($"SELECT * FROM {t}").Rows[0];
		Assert.Equal("O'Neil \\ x", row["name"]);
		Assert.Equal(255, Convert.ToInt32(row["flag"]));
		Assert.Equal(at, row["at"]);
		Assert.Equal(3.25m, row["price"]);

		// Without ignoreNulls the null is written as NULL.
		c.DoUpdate(t, new[] { "name" }, new object?[] { null }, "no = 'P1'");
		Assert.Null(c.GetValue("name", t, "no = 'P1'"));
		// The delete matches all given field/value pairs; the empty condition in GetCount then
		// counts every row.
		Assert.True(c.DoDeleteSql(t, new[] { "no", "flag" }, new object?[] { "P1", 255 }));
		Assert.Equal(0L, Convert.ToInt64(c.GetCount("*", t, "")));
		c.DoSql($"DROP TABLE {t}");
	}

	[Fact]
	public void VarToSql_and_DeleteSql_format_literals()
	{
		Assert.Equal("NULL", Connector.VarToSql(DBNull.Value));
		Assert.Equal("0", Connector.VarToSql(false));
		Assert.Equal("'it''s'", Connector.VarToSql("it's"));
		// Values with no literal form, such as NaN or an arbitrary object, become NULL; dates are
		// written in double quotes.
		Assert.Equal("1.5", Connector.VarToSql(1.5f));
		Assert.Equal("NULL", Connector.VarToSql(double.NaN));
		Assert.Equal("NULL", Connector.VarToSql(new object()));
		Assert.Equal("\"2026-01-02 03:04:05\"", Connector.VarToSql(new DateTime(2026, 1, 2, 3, 4, 5)));
		Assert.Equal("DELETE FROM t WHERE (a = 1) AND (b = 'x')", Connector.DeleteSql("t", new[] { "a", "b" }, new object?[] { 1, "x" }));
		// Fewer values than fields yields an empty statement instead of a partial one.
		Assert.Equal("", Connector.DeleteSql("t", new[] { "a", "b" }, new object?[] { 1 }));
	}

	[Fact]
	public void Lookup_GetValue_GetCount_and_GetLastAutoIncValue()
	{
		using var c = TestDb.Open();
		string t = TestDb.NewTable(c, "id INT AUTO_INCREMENT PRIMARY KEY, grp INT, qty INT");
		c.DoSql($"INSERT INTO {t} (grp, qty) VALUES (1, 4), (1, 9), (2, 2)");
		c.DoSql($"INSERT INTO {t} (grp, qty) VALUES (3, 1)");

		// Four rows were inserted in total, so the last generated id is 4.
		Assert.Equal(4UL, c.GetLastAutoIncValue());
		Assert.Equal(2L, Convert.ToInt64(c.GetCount("id", t, "grp = 1")));
		Assert.Equal(9, Convert.ToInt32(c.Lookup("qty", t, "grp = 1", LookupMode.lmMax)));
		Assert.Equal(1, Convert.ToInt32(c.GetMin("qty", t, "")));
		Assert.Equal(2, Convert.ToInt32(c.GetValue("qty", t, "grp = 2")));
		Assert.Null(c.GetValue("qty", t, "grp = 99"));
		// An empty field name yields 0.
		Assert.Equal(0, c.Lookup("", t, ""));

		Assert.True(c.SetValue("qty", t, "grp = 2", 20));
		// SetValue writes only when exactly one row matches, so grp 1 keeps 4 + 9 = 13.
		Assert.False(c.SetValue("qty", t, "grp = 1", 0)); // zwei Zeilen: nichts geschrieben
		Assert.False(c.SetValue("qty", t, "grp = 99", 0));
		Assert.Equal(13L, Convert.ToInt64(c.OpenQuery($"SELECT SUM(qty) FROM {t} WHERE grp = 1").Rows[0][0]));
		c.DoSql($"DROP TABLE {t}");
	}

	[Fact]
	public void GetNextNo_counts_on_after_the_highest_number_of_the_series()
	{
		using var c = TestDb.Open();
		string t = TestDb.NewTable(c, "no VARCHAR(20)");
		// With no matching rows the series starts at 001.
		Assert.Equal("001", c.GetNextNo("no", t, "SLS-26-%", 8, 3));
		c.DoSql($"INSERT INTO {t} VALUES ('SLS-26-001'), ('SLS-26-007'), ('SLS-25-040'), ('SLS-26-00x')");

		// Only SLS-26-001 and SLS-26-007 count: SLS-25-040 lies outside the pattern and the
		// non-numeric 00x is ignored, so 7 + 1 gives 008.
		Assert.Equal("008", c.GetNextNo("no", t, "SLS-26-%", 8, 3));
		c.DoSql($"DROP TABLE {t}");
	}

	[Fact]
	public void Dataset_walks_a_parameterised_result()
	{
		using var c = TestDb.Open();
		string t = TestDb.NewTable(c, "no VARCHAR(20), qty INT");
		c.DoSql($"INSERT INTO {t} VALUES ('A', 1), ('B', 2), ('C', 3)");
		var ds = new Dataset(c, $"SELECT * FROM {t} WHERE qty >= :min ORDER BY no");
		// Parameter names match regardless of case, so MIN binds :min.
		ds.Params["MIN"] = 2;
		ds.Open();

		Assert.Equal(2, ds.RecordCount);
		Assert.Equal("B", ds.Text("no"));
		ds.Next();
		Assert.Equal(3, Convert.ToInt32(ds["qty"]));
		ds.Next();
		// Past the last row Eof is set and field reads return null.
		Assert.True(ds.Eof);
		Assert.Null(ds["qty"]);
		// A long 2 finds the INT value 2, so Locate compares across numeric types.
		Assert.True(ds.Locate("qty", 2L));
		Assert.Equal("B", ds.Text("no"));
		Assert.False(ds.Locate("missing", 1));

		// Assigning a table name closes the dataset and replaces the SQL with a backquoted SELECT
		// *; a blank name leaves nothing to open.
		ds.Source = t;
		Assert.False(ds.Active);
		Assert.Equal($"SELECT * FROM `{t}`", ds.Sql);
		ds.Open();
		Assert.Equal(3, ds.RecordCount);
		ds.Source = " ";
		Assert.Throws<InvalidOperationException>(() => ds.Open());
		c.DoSql($"DROP TABLE {t}");
	}

	[Fact]
	public void Errors_embedded_mode_failing_statement_and_unreachable_server()
	{
		var embedded = new Connector { Embedded = true };
		Assert.Throws<NotSupportedException>(() => embedded.Connect());

		using var c = TestDb.Open();
		Assert.Throws<MySqlException>(() => c.DoSql("SELECT * FROM no_such_table_here"));
		Assert.Throws<InvalidOperationException>(() => Connector.Open("", 3306, "x", "y", "z"));
		// Port 1 refuses the connection, and the wrapped message includes the port.
		var refused = Assert.Throws<InvalidOperationException>(() => Connector.Open(TestDb.Server, 1, TestDb.Name, TestDb.User, TestDb.Password));
		Assert.Contains(":1", refused.Message);
	}
}
