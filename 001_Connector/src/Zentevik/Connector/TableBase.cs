/*
 * Keeps a cursor over a DataTable: the move methods and Locate set a position, and Current, the
 * indexer and Text read fields from the row at that position. Assigning Table resets the cursor to
 * zero.
 */
using System;
using System.Data;
using System.Globalization;
using System.Linq;

namespace Zentevik.Connector;

public enum LookupMode { lmValue, lmCount, lmMin, lmMax }

public abstract class TableBase
{
    protected TableBase() { }

    public DataTable Table
    {
        get => _table;
        protected set { _table = value; _position = 0; }
    }

    public int RecordCount => Table.Rows.Count;
    public int FieldCount => Table.Columns.Count;
    public string[] FieldNames => Table.Columns.Cast<DataColumn>().Select(c => c.ColumnName).ToArray();
    public bool HasField(string field) => Table.Columns.Contains(field);

    private DataTable _table = new();
    private int _position;

    /// <summary>
    /// Clamped to 0..RecordCount, where RecordCount itself means Eof, so with 3 rows setting 7
    /// gives 3.
    /// </summary>
    public int Position { get => Math.Min(_position, RecordCount); set => _position = Math.Clamp(value, 0, RecordCount); }
    public bool Eof => _position >= RecordCount;
    public bool Bof => _position == 0;
    public void First() => _position = 0;
    /// <summary>
    /// On an empty table this gives 0, which is also Eof.
    /// </summary>
    public void Last() => _position = Math.Max(0, RecordCount - 1);
    public void Next()  { if (!Eof) _position++; }
    /// <summary>
    /// Goes through Position, so Prior at 0 stays at 0.
    /// </summary>
    public void Prior() => Position--;

    public DataRow Current => Eof ? null : Table.Rows[_position];

    public object this[string field]
    {
        get
        {
            var row = Current;
            // A missing field and a database null both read as null.
            return row == null || !HasField(field)
                ? null
                : row[field] is DBNull ? null : row[field];
        }
    }

    public string Text(string field) => Convert.ToString(this[field], CultureInfo.CurrentCulture) ?? "";

    public bool Locate(string field, object value)
    {
        if (!HasField(field)) return false;
        // Stops at the first match; if nothing matches, the cursor stays where it was.
        for (var i = 0; i < RecordCount; i++)
            if (Same(Table.Rows[i][field], value)) { _position = i; return true; }
        return false;
    }

    protected static bool Same(object a, object b)
    {
        // A null on either side never matches, so Locate cannot find null values.
        if (a == null || a == DBNull.Value || b == null || b == DBNull.Value) return false;
        // Numbers of differing types compare as decimals, so int 5 matches double 5.0.
        if (IsNumber(a) && IsNumber(b))
            return Convert.ToDecimal(a, CultureInfo.InvariantCulture) == Convert.ToDecimal(b, CultureInfo.InvariantCulture);
        return a.GetType() == b.GetType()
            ? a.Equals(b)
            : Convert.ToString(a, CultureInfo.InvariantCulture) == Convert.ToString(b, CultureInfo.InvariantCulture);
    }

    private static bool IsNumber(object value) =>
        value is sbyte or byte or short or ushort or int or uint or long or ulong or float or double or decimal;
}
