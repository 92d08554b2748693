using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace Zentevik.Connector;

/// <summary>
/// Fehler einer <see cref="MemTable"/> — z. B. Doppel-Schlüssel beim Anfügen.
/// </summary>
public class EMemTable : Exception
{
	public EMemTable(string message) : base(message)
	{
	}
}

/// <summary>
/// MemTable: Speichertabelle — eine
/// überschaubare Menge Zeilen einer festgelegten Anzahl Felder, auf denen
/// man hin- und herspringen kann, die sich als Text oder JSON speichern und
/// wieder laden lässt. Die Daten liegen in <see cref="TableBase"/>.Table.
/// </summary>
public class MemTable : TableBase
{
	/// <summary>Namen der Feldarten, Reihenfolge wie <see cref="MemFieldKind"/>.</summary>
	public static readonly string[] FieldKindNames = { "Text", "Zahl", "Datum", "Ja/Nein" };

	/// <summary>Spaltentyp je <see cref="FieldKindNames"/>-Eintrag.</summary>
	private static readonly Type[] FieldTypes =
	{
		typeof(string), typeof(decimal), typeof(DateTime), typeof(bool),
	};

	// Neues Feld im Speicher anlegen.
	public void AddField(string name, MemFieldKind kind = MemFieldKind.fkText)
	{
		name = name.Trim();
		if (name == "")
			throw new EMemTable("Ein Feld braucht einen Namen");
		if (Table.Columns.Contains(name))
			throw new EMemTable($"Das Feld \"{name}\" gibt es schon");
		// FieldTypes is indexed by the kind number and searched back by FieldKind, so its order
		// must match FieldKindNames.
		Table.Columns.Add(name, FieldTypes[(int)kind]);
	}

	/// <summary>Darstellungsart eines Feldes — Text, wo die Spaltenart keiner der vier passt.</summary>
	public MemFieldKind FieldKind(int index)
		=> (MemFieldKind)Math.Max(0, Array.IndexOf(FieldTypes, Table.Columns[index].DataType));
	/// <summary>Felder als Text: "Name: Darstellung" mit "," dazwischen.</summary>

	public string Fields
	{
		get => string.Join(", ", Enumerable.Range(0, FieldCount)
			.Select(i => Table.Columns[i].ColumnName + ": " + FieldKindNames[(int)FieldKind(i)]));
		set
		{
			// Fields are parsed into a new Table, and on any exception the old one is put back.
			// "Name, Preis: Zahl" gives a text field Name and a decimal field Preis, and empty
			// parts such as a trailing comma are skipped.
			var before = Table;
			Table = new DataTable(); // alles wird neu angelegt
			try  // bei fehlerhafter Eingabe bleibt die vorher gefüllte Tabelle unverändert erhalten.
			{
				foreach (var part in value.Split(','))
				{
					if (part.Trim() == "")
						continue;
					int colon = part.IndexOf(':');
					string kind = colon >= 0 ? part[(colon + 1)..].Trim() : FieldKindNames[0];
					int which = Array.FindIndex(FieldKindNames,
						n => string.Equals(n, kind, StringComparison.CurrentCultureIgnoreCase));
					string name = colon < 0 ? part : part[..colon];
					if (which < 0)
						throw new EMemTable("Unbekannter Feldtyp \"" + kind + "\" bei " + name.Trim());
					AddField(name, (MemFieldKind)which);
				}
			}
			catch
			{
				Table = before;
				throw;
			}
		}
	}

	/// <summary>Zeile mit Werten in Feld-Reihenfolge anfügen, fehlende Werte bleiben NULL.</summary>
	public DataRow Append(params object?[] values)
	{
		// Fewer values than fields are allowed; the rest of the row keeps its defaults.
		if (values.Length > FieldCount)
			throw new EMemTable($"{values.Length} Werte, aber nur {FieldCount} Felder");
		var row = Table.NewRow();
		for (int i = 0; i < values.Length; i++)
			row[i] = values[i] ?? DBNull.Value;
		Table.Rows.Add(row);
		return row;
	}

	/// <summary>Alle Zeilen entfernen, Schreib-/Leseposition 0.</summary>

	public void Clear()
	{
		Table.Rows.Clear();
		First();
	}

	/// <summary>
	/// <c>SELECT * FROM Tabelle WHERE Feld1 = … AND Feld2 = …</c> ohne SQL —
	/// Zeile für Zeile passende Zeilen in eine neue Tabelle deckungsgleicher
	/// Felder übernommen.
	/// </summary>
	public DataTable Select(IReadOnlyList<string> fields, IReadOnlyList<object?> values)
	{
		var result = Table.Clone();
		foreach (var field in fields)
		{
			if (!Table.Columns.Contains(field))
				throw new EMemTable($"Das Feld \"{field}\" gibt es nicht");
		}
		foreach (DataRow row in Table.Rows)
		{
			bool matches = true;
			// values needs at least fields.Count entries; with no fields every row matches.
			for (int i = 0; matches && i < fields.Count; i++)
				matches = Same(row[fields[i]], values[i]);
			if (matches)
				result.ImportRow(row);
		}
		return result;
	}

	// ---- Zeilen als Text ----

	/// <summary>Zeilen als Text, Werte durch ";" getrennt (nach Ja/Nein, Zahl, Datum oder Text).</summary>
	public string[] Lines
	{
		set
		{
			// All lines are parsed before Clear, so a bad line leaves the current rows in place.
			// Line numbers in messages also count skipped blank lines.
			var rows = new List<object?[]>();
			for (int n = 0; n < value.Length; n++)
			{
				if (value[n].Trim() == "")
					continue;
				var cells = Split(value[n], n + 1);
				if (cells.Count > FieldCount)
					throw new EMemTable($"Zeile {n + 1}: {cells.Count} Werte, aber nur {FieldCount} Felder");
				rows.Add(cells.Select((p, i) => FromText(p.Text, p.Quoted, i, n + 1)).ToArray());
			}
			Clear();
			foreach (var row in rows)
				Append(row);
		}
		get => Table.Rows.Cast<DataRow>()
			.Select(r => string.Join(";", r.ItemArray.Select(ToText))).ToArray();
	}

	/// <summary>
	/// Dates without a time are written without a time part and bools as 1 or 0; FromText reads
	/// both back.
	/// </summary>
	private static string ToText(object? value) => value switch
	{
		null or DBNull => "",
		decimal d => d.ToString(CultureInfo.InvariantCulture),
		DateTime dt => dt.ToString(dt.TimeOfDay == TimeSpan.Zero ? "yyyy-MM-dd" : "yyyy-MM-dd HH:mm:ss",
			CultureInfo.InvariantCulture),
		bool b => b ? "1" : "0",
		_ => Quote(Convert.ToString(value, CultureInfo.InvariantCulture) ?? ""),
	};

	/// <summary>In Anführungszeichen, wo Trennung im Zeilenformat droht: "; auch bei Zeilenumbruch.</summary>
	private static string Quote(string text)
	{
		// Quoting is needed for empty text, to tell it from NULL, and for leading or trailing
		// spaces, which unquoted cells lose to Trim.
		if (text != "" && text.IndexOfAny([';', '"', '\r', '\n']) < 0 && text == text.Trim())
			return text;
		// Line breaks become a literal \n so a row stays on one line; Split turns it back into
		// Environment.NewLine.
		return "\"" + text.Replace("\"", "\"\"").Replace("\r\n", "\\n").Replace("\n", "\\n") + "\"";
	}

	/// <summary>Zeile am Semikolon trennen — in Anführungszeichen zählt ein Semikolon nicht als Trenner.</summary>
	private static List<(string Text, bool Quoted)> Split(string line, int number)
	{
		var cells = new List<(string Text, bool Quoted)>();
		int i = 0;
		while (true)
		{
			while (i < line.Length && line[i] == ' ') i++; // Leerzeichen vor dem Anführungszeichen.
			if (i < line.Length && line[i] == '"')
			{
				var text = new StringBuilder();
				i++;
				while (true)
				{
					if (i >= line.Length)
						throw new EMemTable($"Zeile {number}: Anführungszeichen nicht geschlossen");
					if (line[i] != '"')
						text.Append(line[i++]);
					else if (i + 1 < line.Length && line[i + 1] == '"')
					{ // doppeltes Anführungszeichen → einfaches zeichen
						text.Append('"');
						i += 2;
					}
					else
						break;
				}
				i++;
				while (i < line.Length && line[i] == ' ') i++;
				// After the closing quote only spaces may come before the next ;.
				if (i < line.Length && line[i] != ';')
					throw new EMemTable($"Zeile {number}: ; nach dem Anführungszeichen erwartet");
				cells.Add((text.ToString().Replace("\\n", Environment.NewLine), true));
			}
			else
			{
				int end = line.IndexOf(';', i);
				if (end < 0)
					end = line.Length;
				cells.Add((line[i..end].Trim(), false));
				i = end;
			}
			// A trailing ; yields one more empty cell: "a;" splits into "a" and "".
			if (i >= line.Length)
				return cells;
			i++;
		}
	}


	/// <summary>Text einer Zelle in Wert umsetzen — leerer Text ohne Anführungszeichen wird NULL.</summary>
	private object? FromText(string text, bool quoted, int index, int number)
	{
		if (text == "" && !quoted)
			return null;
		EMemTable Wrong(string what) => new($"Zeile {number}, {Table.Columns[index].ColumnName}: \"{text}\" ist {what}");
		switch (FieldKind(index))
		{
			case MemFieldKind.fkNumber:
				// A comma is read as the decimal point, so "3,5" gives 3.5; group separators and
				// exponents are rejected.
				if (!decimal.TryParse(text.Replace(',', '.'), NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint,
						CultureInfo.InvariantCulture, out decimal number2))
					throw Wrong("keine Zahl");
				return number2;
			case MemFieldKind.fkDate:
				// The year-first forms are tried first, and other text falls back to the current
				// culture.
				if (!DateTime.TryParseExact(text, new[] { "yyyy-M-d", "yyyy-M-d H:mm:ss", "yyyy-M-d H:mm" },
						CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime date)
					&& !DateTime.TryParse(text, CultureInfo.CurrentCulture, DateTimeStyles.None, out date))
					throw Wrong("kein Datum");
				return date;
			case MemFieldKind.fkBool:
				return text.ToLowerInvariant() switch
				{
					"1" or "ja" or "true" => true,
					"0" or "nein" or "false" => false,
					_ => throw Wrong("weder Ja noch Nein"),
				};
			default:
				return text;
		}
	}

	// ---- JSON ----

	public string SaveToJson()
		=> JsonSerializer.Serialize(new Dictionary<string, object?> { ["fields"] = Fields, ["rows"] = Lines },
			new JsonSerializerOptions { WriteIndented = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping });
	public void LoadFromJson(string text)
	{
		// Loading into a separate MemTable keeps the current Table if parsing fails. EMemTable
		// from Fields or Lines passes through unwrapped; a missing "fields" or a non-string value
		// becomes EMemTable.
		var fresh = new MemTable();
		try
		{
			using var doc = JsonDocument.Parse(text);
			fresh.Fields = doc.RootElement.GetProperty("fields").GetString() ?? "";
			if (doc.RootElement.TryGetProperty("rows", out var rows))  // rows darf fehlen
				fresh.Lines = rows.EnumerateArray().Select(r => r.GetString() ?? "").ToArray();
		}
		catch (Exception e) when (e is JsonException or KeyNotFoundException or InvalidOperationException)
		{
			throw new EMemTable("Keine gültige Tabelle: " + e.Message);
		}
		Table = fresh.Table; // bei einem Fehler bleibt die bisherige Tabelle erhalten.
	}
}
