/*
 * Reads and writes user rights in the users table: an admin_level column, plus one column per
 * module named by that module's TableName in ModuleDataList. Every query selects the row through
 * user_name. UserHasRights combines both: a logged-in user whose admin level is above None passes
 * every check, and others pass when their level in the module reaches the requested ModuleRights.
 */
using Zentevik.Connector;

namespace DalreTec.Base;

// Stufen der Spalte users.admin_level (> 0 = Administrator)
public static class AdminLevel
{
    public const int None = 0;
    public const int Administrator = 1;
}

// SQL-Bausteine für DalreTec-Tabellen
public static class ConnectorSql
{
    // Auswahlliste (no, name) einer generischen Spalte aus der Tabelle generics
    public static string GenericSql(string table, string field)
    {
        // Returns the selectable entries of one field as (no, name) pairs from generics, sorted by
        // no.
        return "SELECT no, name FROM generics WHERE (table_name = " + Connector.VarToSql(table) + ") AND (field_name = " +
               Connector.VarToSql(field) + ") ORDER BY no;";
    }
}

// Benutzerrechte: users.admin_level und je Modul eine Spalte mit dem Tabellennamen des Moduls (ModuleDataList)
public static class ConnectorExtensions
{
    private static string UserCriteria(string user)
    {
        return "user_name = " + Connector.VarToSql(user);
    }

    private static ModuleData GetModuleData(ModuleId moduleId)
    {
        // Linear search by Id; a module without an entry in ModuleDataList throws, both when
        // reading and writing rights.
        foreach (var item in ModuleDataList.Items)
        {
            if (item.Id == moduleId)
                return item;
        }

        throw new ArgumentOutOfRangeException(nameof(moduleId), moduleId, "Modul ohne Rechte-Spalte.");
    }

    public static int GetAdminLevel(this Connector connector, string user = null)
    {
        // Without a user argument the logged-in user is read; a null result, such as a user
        // without a row, counts as None.
        var value = connector.GetValue("admin_level", "users", UserCriteria(user ?? connector.UserName));
        return value == null ? AdminLevel.None : Convert.ToInt32(value);
    }

    public static void SetAdminLevel(this Connector connector, string user, int level)
    {
        connector.DoUpdate("users", new[] { "admin_level" }, new object[] { level }, UserCriteria(user));
    }

    public static ModuleRights GetUserLevel(this Connector connector, string user, ModuleId moduleId)
    {
        var value = connector.GetValue(GetModuleData(moduleId).TableName, "users", UserCriteria(user));
        // The column's number is cast straight to ModuleRights, so UserHasRights' >= check relies
        // on the enum's numeric order.
        return value == null ? ModuleRights.mrNone : (ModuleRights)Convert.ToInt32(value);
    }

    public static void SetUserLevel(this Connector connector, string user, ModuleId moduleId, int level)
    {
        connector.DoUpdate("users", new[] { GetModuleData(moduleId).TableName }, new object[] { level }, UserCriteria(user));
    }

    // Administratoren dürfen alles, sonst entscheidet die Stufe des angemeldeten Benutzers im Modul
    public static bool UserHasRights(this Connector connector, ModuleId moduleId, ModuleRights rights, bool showError = false)
    {
        // An empty UserName means nobody is logged in, and every check fails.
        if (connector.UserName != "")
        {
            if (connector.GetAdminLevel() > AdminLevel.None)
                return true;

            if (connector.GetUserLevel(connector.UserName, moduleId) >= rights)
                return true;
        }

        // The error names the module and is shown only on request; the result is false either way.
        if (showError)
            Dialogs.DX_ShowError(Res.Term.AccessRights + ": " + GetModuleData(moduleId).Name);

        return false;
    }
}
