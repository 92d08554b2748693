using MySqlConnector;
using Zentevik.Connector;
using DalreTec.Base;

namespace DalreTec.Reports;

/// <summary>
/// Report blob access shared by <see cref="ReportDialog"/> and <see cref="DalretecReports"/>.
/// </summary>
public static class ReportBlob
{
    /// <summary>Maximum size of a report blob in bytes (16 MB).</summary>
    public const int MaxSize = 16_000_000;

    /// <summary>Loads the report blob data for the given report id, or null if absent.</summary>
    public static byte[]? Load(Zentevik.Connector.Connector connector, uint reportId)
    {
        var table = connector.OpenQuery(
            "SELECT data FROM reports WHERE (id = " + Zentevik.Connector.Connector.VarToSql(reportId) + ")");
        if (table.Rows.Count != 1) return null;
        // A NULL data column comes back as DBNull, which this cast turns into null, the same
        // result as a missing report.
        return table.Rows[0]["data"] as byte[];
    }

    /// <summary>Saves a report blob (at most MaxSize bytes). Returns true on success.</summary>
    public static bool Save(Zentevik.Connector.Connector connector, uint reportId, byte[] data)
    {
        // Oversized data or no connection fails quietly, with no message shown.
        if (data.Length > MaxSize || connector.Connection == null) return false;
        try
        {
            using var cmd = new MySqlCommand(
                "UPDATE reports SET data = @data WHERE id = @id", connector.Connection);
            cmd.Parameters.AddWithValue("@data", data);
            cmd.Parameters.AddWithValue("@id", reportId);
            // Zero affected rows returns false, so an id with no matching row is not treated as
            // saved.
            return cmd.ExecuteNonQuery() > 0;
        }
        catch (System.Exception)
        {
            // The user sees the error here, so the caller gets only false.
            System.Windows.Forms.MessageBox.Show(Res.Message.DatabaseErrorTheFileCould, "DalreTec");
            return false;
        }
    }
}
