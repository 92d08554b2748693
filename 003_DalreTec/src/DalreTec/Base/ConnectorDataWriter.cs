/*
 * Implements IAcDataWriter by turning the changed columns of a record into one UPDATE through the
 * Connector, limited to the record by a WHERE clause built from its key fields and values.
 */
using Zentevik.Connector;
using Zentevik.Controls;

namespace DalreTec.Base;

// Schreibt die geänderten Spalten eines AcDataSource-Datensatzes per UPDATE zurück
public sealed class ConnectorDataWriter : IAcDataWriter
{
    private readonly Connector _connector;

    public ConnectorDataWriter(Connector connector)
    {
        _connector = connector;
    }

    public void Update(string table, IReadOnlyList<string> columns, IReadOnlyList<object?> values, IReadOnlyList<string> keyFields, IReadOnlyList<object?> keyValues)
    {
        if (columns.Count == 0)
            return;

        if (keyFields.Count == 0 || keyFields.Count != keyValues.Count)
            throw new ArgumentException("Schlüsselfelder und -werte passen nicht zusammen.", nameof(keyValues));

        var where = "";

        // Each key value is a separate condition joined with AND. A null key becomes IS NULL
        // because "= NULL" matches no row. Keys (no, rev) with values (5, null) give "(no = …) AND
        // (rev IS NULL)".
        for (int i = 0; i < keyFields.Count; i++)
        {
            if (i > 0)
                where += " AND ";

            where += Connector.IsNull(keyValues[i])
                ? "(" + keyFields[i] + " IS NULL)"
                : "(" + keyFields[i] + " = " + Connector.VarToSql(keyValues[i]) + ")";
        }

        _connector.DoUpdate(table, columns, values, where);
    }
}
