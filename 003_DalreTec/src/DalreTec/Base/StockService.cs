/*
 * Keeps per-part, per-location quantities in the stock table and moves quantities between
 * locations. Balance reads one row, Set updates that row or inserts it when none exists, and
 * Transfer checks the source balance before changing both sides. The location "EX" has no row of
 * its own: it always reports 0 and is never written.
 */
using Zentevik.Connector;
using System;

namespace DalreTec.Base;

// Stockbewegungen auf der stock-Tabelle: part_no + location ist die Schlüsselgruppe; EX ist die externe Gegenstelle (Neuzugang/Verbrauch)
public sealed class StockService
{
    private readonly Connector _connector;

    public StockService(Connector connector)
    {
        _connector = connector;
    }

    private static string Where(string partNo, string location)
        => "(part_no = " + Connector.VarToSql(partNo) + ") AND (location = " + Connector.VarToSql(location) + ")";

    public decimal Balance(string partNo, string location)
        => location == "EX" ? 0 : Dbv.Num(_connector.GetValue("quantity", "stock", Where(partNo, location)));

    private void Set(string partNo, string location, decimal quantity)
    {
        var where = Where(partNo, location);
        // Counts the matching rows to choose between update and insert; a null count is treated as
        // 0.
        if (Convert.ToInt64(_connector.GetCount("*", "stock", where) ?? 0) > 0)
        {
            _connector.DoUpdate("stock", new[] { "quantity" }, new object[] { quantity }, where, false);
        }
        else
        {
            _connector.DoInsert("stock", new[] { "part_no", "location", "quantity" }, new object[] { partNo, location, quantity });
        }
    }

    // reicht der Bestand nicht, geht false an den Aufrufer zurück
    public bool Transfer(string partNo, string from, string to, decimal quantity)
    {
        // Example: moving 5 from a location holding 8 to one holding 2 leaves 3 and 7. Moving from
        // EX only adds to the target, and moving to EX only subtracts from the source.
        if (quantity <= 0 || from == to) return false;
        if (from != "EX" && Balance(partNo, from) < quantity) return false;
        if (from != "EX") Set(partNo, from, Balance(partNo, from) - quantity);
        if (to != "EX") Set(partNo, to, Balance(partNo, to) + quantity);
        return true;
    }
}
