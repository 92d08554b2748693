using System.Data;
using System.Text.RegularExpressions;
using MySqlConnector;

namespace Zentevik.Connector;

/// <summary>
/// Dataset: navigierbare DataTable aus einer MySQL/MariaDB-Datenbank.
///
/// Besteht aus Connector (mit der <see cref="MySqlConnection"/>), Source (SQL-
/// Ausdruck oder Tabellenname) und Params (benannte Parameter). Das Ergebnis
/// liegt in <see cref="TableBase"/>.Table.
/// </summary>
public class Dataset : TableBase
{
	private string _source = "";

	/// <summary>Benannte SQL-Parameter (:name), Groß-/Kleinschreibung egal.</summary>
	public Dictionary<string, object?> Params { get; } = new Dictionary<string, object?>(StringComparer.OrdinalIgnoreCase);

	// ---- Konstruktor / Eigenschaften zusammen ----

	public Dataset()
	{
	}

	public Dataset(Connector connector, string source = "")
	{
		Connector = connector;
		_source = source;
	}

	/// <summary>Datenbank-Verbindung.</summary>
	public Connector Connector { get; set; } = null!;
	/// <summary>Query geöffnet?</summary>
	public bool Active { get; private set; }

	/// <summary>SQL-Ausdruck oder Tabellenname, dessen Ergebnisse im Dataset gesammelt werden.</summary>
	public string Source
	{
		get => _source;
		set
		{
			if (value == _source)
				return;
			// Closing on a new value keeps Table from holding rows of the old source; setting the
			// same value keeps an open result.
			Close();
			_source = value;
		}
	}

	/// <summary>Source ist ein einzelner (ggf. punktgetrennter) Tabellenname
	/// — ohne Leerzeichen, Klammern und Anführungszeichen.</summary>
	public bool IsTable => Regex.IsMatch(_source.Trim(), @"^(`[^`]+`|[\p{L}\p{Nd}_$]+)(\.(`[^`]+`|[\p{L}\p{Nd}_$]+))?$");

	/// <summary>SQL, das <c>Open</c> ausführt: <c>Source</c> selbst oder, wenn <c>Source</c> nur ein Tabellenname ist, dessen
	/// Tabelle in voller Länge.</summary>
	public string Sql
	{
		get
		{
			string source = _source.Trim();
			if (!IsTable)
				return source;
			// Each dot-separated part is put in backticks unless it already has them, so
			// "shop.kunden" becomes SELECT * FROM `shop`.`kunden`.
			return "SELECT * FROM " + string.Join(".", Regex.Matches(source, @"`[^`]+`|[^.`]+")
				.Select(m => m.Value.StartsWith('`') ? m.Value : "`" + m.Value + "`"));
		}
	}

	// ---- Öffnen und Aktualisieren ----

	/// <summary>Führt Sql mit den Params aus; Ergebnis in Table.</summary>
	public void Open()
	{
		// A Source of only whitespace counts as empty.
		if (_source.Trim() == "")
			throw new InvalidOperationException("Dataset: Source ist leer (SQL oder Tabellenname).");
		if (Connector is null)
			throw new InvalidOperationException("Dataset: es fehlt der Connector.");
		Table = Connector.OpenQuery(Sql, Params);
		// Active is set only after OpenQuery returns, so on an exception Active and Table keep
		// their previous values.
		Active = true;
	}

	/// <summary>Close: Ergebnis verwerfen; mit Open lässt sich das Dataset wieder öffnen.</summary>
	public void Close()
	{
		Active = false;
		Table = new DataTable();
	}

	/// <summary>Refresh: SQL erneut ausführen, Position bleibt.</summary>
	public void Refresh()
	{
		// Open replaces Table, so the position is read before and written back after.
		int position = Position;
		Open();
		Position = position;
	}
}
