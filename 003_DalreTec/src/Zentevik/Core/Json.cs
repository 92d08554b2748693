/*
 * Holds a JSON tree in memory and converts it to and from text with System.Text.Json. A Json wraps
 * one value, stored as a double, string, bool, JsonArray, JsonObject or null. JsonArray is a list
 * of Json values. JsonObject keeps keys and values in insertion order, plus a case-insensitive map
 * from key to position. Parse builds the tree recursively through FromElement, and GetText walks
 * it back out through Write. Reading a member through the indexer, or reading AsObject or AsArray
 * on a null value, turns that value into an empty container in place, which is how nested paths
 * get created.
 */
namespace Zentevik.Core;

public class JsonArray : List<Json>
{
    public JsonArray()
    {

    }

    /// <summary>
    /// Each argument goes through the Json constructor, so numbers become doubles and a Json
    /// argument adds its inner value; new JsonArray(1, "a", true) holds 1.0, "a" and true.
    /// </summary>
    public JsonArray(params object[] Value)
    {
        for (int Index = 0; Index < Value.Length; Index++)
            Add(new Json(Value[Index]));
    }
}

/// <summary>
/// The order of FKeys and FValues decides the order members are written in; FIndex only speeds up
/// lookup.
/// </summary>
public class JsonObject
{
    public int Count => FKeys.Count;

    public string this[int Index] => FKeys[Index];

    public Json Objects(int Index) => FValues[Index];

    /// <summary>
    /// Keys and values are appended side by side, so one position refers to the same member in both
    /// lists. With a duplicate key, including one that differs only in case, both entries are
    /// stored and written, but TryAdd leaves FIndex at the first one, so lookups return the first.
    /// </summary>
    public void AddObject(string Key, Json Value)
    {
        FKeys.Add(Key);
        FValues.Add(Value);
        FIndex.TryAdd(Key, FKeys.Count - 1);
    }

    // Index för snabb uppslagning av nycklar (skiftlägesokänslig).
    private readonly List<string> FKeys = new();
    private readonly List<Json> FValues = new();
    /// <summary>
    /// Case-insensitive, so "Size" and "size" resolve to the same position.
    /// </summary>
    private readonly Dictionary<string, int> FIndex = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Returns -1 for a key that was never added.
    /// </summary>
    public int IndexOf(string Key)
    {
        return FIndex.TryGetValue(Key, out var Index) ? Index : -1;
    }

    public bool TryGetValue(string Key, out Json Json)
    {
        int Index = IndexOf(Key);
        var Found = Index >= 0;
        Json = Found ? FValues[Index] : null;
        return Found;
    }
}

/// <summary>
/// Ein JSON-Wert: Zahl, Text, Ja/Nein, Liste oder Objekt (jtUnknown = null).
/// Der Indexer legt fehlende Mitglieder beim Zugriff an, so dass
/// <c>J["font"]["size"].AsNumber = 10</c> die Struktur aufbaut.
/// Lesen und Schreiben des Textes übernimmt System.Text.Json.
/// </summary>
public class Json
{
    /// <summary>
    /// Only null, double, string, bool, JsonArray or JsonObject are stored here, and the JsonType,
    /// As* and Write switches rely on that.
    /// </summary>
    private object FValue;

    /// <summary>
    /// Every numeric primitive from SByte to Decimal becomes a double, so new Json(5) stores 5.0. A
    /// Json argument shares its inner value reference, so containers are not copied. Anything else,
    /// such as a char or a DateTime, is stored as its invariant-culture string.
    /// </summary>
    public Json(object Value)
    {
        FValue = Value switch
        {
            null or DBNull => null,
            Json J => J.FValue,
            string or bool or JsonArray or JsonObject => Value,
            IConvertible C when C.GetTypeCode() is >= TypeCode.SByte and <= TypeCode.Decimal
                => Convert.ToDouble(C, System.Globalization.CultureInfo.InvariantCulture),
            _ => Convert.ToString(Value, System.Globalization.CultureInfo.InvariantCulture),
        };
    }

    public JsonType JsonType => FValue switch
    {
        double => JsonType.jtNumber,
        string => JsonType.jtString,
        bool => JsonType.jtBool,
        JsonArray => JsonType.jtArray,
        JsonObject => JsonType.jtObject,
        _ => JsonType.jtUnknown,
    };

    /// <summary>Mitglied eines Objekts; fehlt es, wird es (als null) angelegt.</summary>
    public Json this[string Key]
    {
        get
        {
            // AsObject turns a null value into an object first. If this value is already a string,
            // number or array, AsObject returns a detached empty object, and the member created
            // below is not kept in this value.
            var Obj = AsObject;
            if (!Obj.TryGetValue(Key, out var Result))
            {
                // A missing member is added as null, so J["a"]["b"] can keep descending and a
                // later assignment fills the member in.
                Result = new Json(null);
                Obj.AddObject(Key, Result);
            }
            return Result;
        }
    }

    public string AsString
    {
        // Doubles use the round-trip "R" format in the invariant culture, so 0.1 gives "0.1" and
        // 1e20 gives "1E+20". Null, arrays and objects read as "".
        get => FValue switch
        {
            string S => S,
            double D => D.ToString("R", System.Globalization.CultureInfo.InvariantCulture),
            bool B => B ? "true" : "false",
            _ => "",
        };
        // Assigning null stores "", so the value becomes a string rather than JSON null.
        set => FValue = value ?? "";
    }

    public double AsNumber
    {
        // Strings are parsed with the invariant culture and without thousands separators, so "1.5"
        // gives 1.5 while "1,5" or "abc" gives 0; true reads as 1.
        get => FValue switch
        {
            double D => D,
            bool B => B ? 1 : 0,
            string S when double.TryParse(S, System.Globalization.NumberStyles.Float,
                System.Globalization.CultureInfo.InvariantCulture, out double D) => D,
            _ => 0,
        };
        set => FValue = value;
    }

    public bool AsBoolean
    {
        // For strings, only "true" in any letter case counts as true, so "1" and "yes" give false;
        // any non-zero number gives true.
        get => FValue switch
        {
            bool B => B,
            double D => D != 0,
            string S => string.Equals(S, "true", StringComparison.OrdinalIgnoreCase),
            _ => false,
        };
        set => FValue = value;
    }

    /// <summary>Liste; ein null-Wert wird beim Lesen zur leeren Liste.</summary>
    public JsonArray AsArray
    {
        get
        {
            // A null value becomes an empty array that is stored in this value. A value of another
            // type returns a fresh array that is not stored.
            if (FValue == null)
                FValue = new JsonArray();
            return FValue as JsonArray ?? new JsonArray();
        }
        set => FValue = value;
    }

    /// <summary>Objekt; ein null-Wert wird beim Lesen zum leeren Objekt.</summary>
    public JsonObject AsObject
    {
        get
        {
            // A null value becomes a stored empty object. Any other non-object value returns a
            // fresh object that is not stored.
            if (FValue == null)
                FValue = new JsonObject();
            return FValue as JsonObject ?? new JsonObject();
        }
        set => FValue = value;
    }

    /// <summary>JSON-Text, eingerückt bei APretty.</summary>
    public string GetText(bool APretty)
    {
        using var Stream = new MemoryStream();
        // The writer is disposed at the end of this using statement, which flushes its buffered
        // output into Stream before ToArray reads it. UnsafeRelaxedJsonEscaping leaves non-ASCII
        // letters such as å unescaped.
        using (var Writer = new System.Text.Json.Utf8JsonWriter(Stream, new System.Text.Json.JsonWriterOptions
        {
            Indented = APretty,
            Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
        }))
            Write(Writer);
        return System.Text.Encoding.UTF8.GetString(Stream.ToArray());
    }

    private void Write(System.Text.Json.Utf8JsonWriter Writer)
    {
        // Null and any other value are written as JSON null. Utf8JsonWriter rejects NaN and
        // infinite doubles, so such a number makes GetText throw.
        switch (FValue)
        {
            case double D: Writer.WriteNumberValue(D); break;
            case string S: Writer.WriteStringValue(S); break;
            case bool B: Writer.WriteBooleanValue(B); break;
            case JsonArray A:
                Writer.WriteStartArray();
                foreach (var Item in A)
                    (Item ?? new Json(null)).Write(Writer);
                Writer.WriteEndArray();
                break;
            case JsonObject O:
                Writer.WriteStartObject();
                // Members are written by position, so duplicate keys appear as repeated property
                // names.
                for (int Index = 0; Index < O.Count; Index++)
                {
                    Writer.WritePropertyName(O[Index]);
                    (O.Objects(Index) ?? new Json(null)).Write(Writer);
                }
                Writer.WriteEndObject();
                break;
            default: Writer.WriteNullValue(); break;
        }
    }

    /// <summary>Liest JSON-Text; null, wenn der Text kein gültiges JSON ist.</summary>
    public static Json Parse(string AText)
    {
        try
        {
            // A null text is parsed as "", which is not valid JSON, so it also yields null.
            using var Doc = System.Text.Json.JsonDocument.Parse(AText ?? "");
            return FromElement(Doc.RootElement);
        }
        catch (System.Text.Json.JsonException)
        {
            return null;
        }
    }

    private static Json FromElement(System.Text.Json.JsonElement E)
    {
        switch (E.ValueKind)
        {
            // Every number is read as a double, so integers above 2^53 lose precision:
            // 9007199254740993 comes back as 9007199254740992.
            case System.Text.Json.JsonValueKind.Number: return new Json(E.GetDouble());
            case System.Text.Json.JsonValueKind.String: return new Json(E.GetString());
            case System.Text.Json.JsonValueKind.True: return new Json(true);
            case System.Text.Json.JsonValueKind.False: return new Json(false);
            case System.Text.Json.JsonValueKind.Array:
                var A = new JsonArray();
                foreach (var Item in E.EnumerateArray())
                    A.Add(FromElement(Item));
                return new Json(A);
            case System.Text.Json.JsonValueKind.Object:
                var O = new JsonObject();
                foreach (var Member in E.EnumerateObject())
                    O.AddObject(Member.Name, FromElement(Member.Value));
                return new Json(O);
            // JSON null lands here and becomes a Json holding null.
            default: return new Json(null);
        }
    }
}
