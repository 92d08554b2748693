/*
 * Checks the in-memory table: typed fields parsed from a name:kind list, rows read and written as
 * semicolon-separated lines with quoting, a JSON round trip, and that rejected input throws
 * EMemTable without changing the table.
 */
using Zentevik.Connector;

namespace DalreTec.Tests;

public class MemTableTests
{
	[Fact]
	public void Text_and_Json_round_trip_keep_kinds_and_values()
	{
		var m = new MemTable { Fields = "Nr: Text, Menge: Zahl, Datum: Datum, Ok: Ja/Nein" };
		// The decimal comma in 1,5 and the "ja" are parsed by field kind, a blank date becomes
		// null and the empty line adds no row; writing back gives 1.5 and 1.
		m.Lines = new[] { "A;1,5;2026-02-03;ja", "\"x;\"\"y\"\"\"; -2; ;0", "" };

		Assert.Equal("Nr: Text, Menge: Zahl, Datum: Datum, Ok: Ja/Nein", m.Fields);
		Assert.Equal(2, m.RecordCount);
		Assert.Equal(1.5m, m["Menge"]);
		Assert.Equal(new DateTime(2026, 2, 3), m["Datum"]);
		m.Next();
		Assert.Equal("x;\"y\"", m["Nr"]);
		Assert.Null(m["Datum"]);
		Assert.Equal(new[] { "A;1.5;2026-02-03;1", "\"x;\"\"y\"\"\";-2;;0" }, m.Lines);

		var copy = new MemTable();
		copy.LoadFromJson(m.SaveToJson());
		Assert.Equal(m.Fields, copy.Fields);
		Assert.Equal(m.Lines, copy.Lines);
		Assert.Single(copy.Select(new[] { "Ok" }, new object?[] { true }).Rows);
	}

	[Fact]
	public void Wrong_input_throws_EMemTable_and_keeps_the_table()
	{
		// A field without a kind becomes Text, as the final Fields check shows.
		var m = new MemTable { Fields = "Nr, Menge: Zahl" };
		m.Append("A", 1m);

		Assert.Throws<EMemTable>(() => m.Fields = "Nr: Farbe");
		Assert.Throws<EMemTable>(() => m.AddField("Nr"));
		Assert.Throws<EMemTable>(() => m.Lines = new[] { "B;viel" });
		Assert.Throws<EMemTable>(() => m.Lines = new[] { "\"offen;1" });
		Assert.Throws<EMemTable>(() => m.Append("a", 1m, 2));
		Assert.Throws<EMemTable>(() => m.LoadFromJson("{\"rows\": []}"));
		Assert.Throws<EMemTable>(() => m.Select(new[] { "Preis" }, new object?[] { 1 }));
		Assert.Equal("Nr: Text, Menge: Zahl", m.Fields);
		Assert.Equal(new[] { "A;1" }, m.Lines);
	}
}
