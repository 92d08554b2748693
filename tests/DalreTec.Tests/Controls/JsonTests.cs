/*
 * Tests the Json value type: parsing objects, arrays, numbers, booleans and null, member lookup,
 * writing back with GetText, members created through indexer writes, and conversions between value
 * kinds. Malformed or empty input parses to null.
 */
using Zentevik.Core;

namespace DalreTec.Tests;

public class JsonTests
{
	[Fact]
	public void Parse_and_GetText_round_trip_a_report_document()
	{
		const string text = "{\"type\":\"Report\",\"version\":2,\"pages\":[{\"width\":210.5},true,null],\"öl\":\"ä \\\"x\\\"\"}";
		var json = Json.Parse(text);

		Assert.Equal(JsonType.jtObject, json.JsonType);
		// Member lookup ignores case: "TYPE" finds "type".
		Assert.Equal("Report", json["TYPE"].AsString);
		Assert.Equal(2, json["version"].AsNumber);
		var pages = json["pages"].AsArray;
		Assert.Equal(3, pages.Count);
		Assert.Equal(210.5, pages[0]["width"].AsNumber);
		// A JSON null reads as jtUnknown.
		Assert.Equal((JsonType.jtBool, JsonType.jtUnknown), (pages[1].JsonType, pages[2].JsonType));
		Assert.Equal("ä \"x\"", json["öl"].AsString);
		Assert.Equal(text, json.GetText(false));
		// The other GetText form parses back to the same compact text.
		Assert.Equal(text, Json.Parse(json.GetText(true)).GetText(false));
	}

	[Fact]
	public void The_indexer_creates_members_on_write_as_the_report_savers_do()
	{
		var doc = new Json(null);
		// The chained indexer creates the font object and its size member on write.
		doc["font"]["size"].AsNumber = 10;
		var lines = new JsonArray();
		doc["code"].AsArray = lines;
		// The Add after the assignment still appears in the output.
		lines.Add(new Json("a"));
		doc["flags"].AsArray = new JsonArray(1, 2.5m, true, "x");
		// Reading a missing member adds it, so it is written as null.
		Assert.Equal(JsonType.jtUnknown, doc["missing"].JsonType);

		Assert.Equal("{\"font\":{\"size\":10},\"code\":[\"a\"],\"flags\":[1,2.5,true,\"x\"],\"missing\":null}", doc.GetText(false));
		Assert.Equal(JsonType.jtArray, doc["code"].JsonType);
	}

	[Fact]
	public void Values_convert_between_kinds_and_bad_text_parses_to_null()
	{
		Assert.Null(Json.Parse("{\"a\":"));
		Assert.Null(Json.Parse(""));
		Assert.Null(Json.Parse("nope"));

		// Non-zero numbers read as true, text that is not a number reads as 0, true reads as 1,
		// "TRUE" is true regardless of case, and DBNull becomes jtUnknown.
		Assert.Equal(("12.5", true, JsonType.jtNumber), (new Json(12.5m).AsString, new Json(12.5m).AsBoolean, new Json(12.5m).JsonType));
		Assert.Equal((3.25, 0.0, 1.0), (new Json("3.25").AsNumber, new Json("x").AsNumber, new Json(true).AsNumber));
		Assert.Equal((true, false, "false"), (new Json("TRUE").AsBoolean, new Json(0).AsBoolean, new Json(false).AsString));
		Assert.Equal((JsonType.jtUnknown, ""), (new Json(DBNull.Value).JsonType, new Json(null).AsString));
		Assert.Equal(JsonType.jtString, new Json(new DateTime(2026, 1, 2)).JsonType);
		Assert.Empty(new Json(null).AsArray);
	}
}
