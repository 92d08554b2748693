using System;
using System.Data;
using Zentevik.Core;

namespace Zentevik.Report;

//-Delphi: TQuery. Eine SQL-Abfrage der Verbindung des Berichts, mit Datensatz-Zeiger,
//-und einem Master, auf den sie schaut - die Detailbloecke der Berichte.
public class ReportQuery : ReportDataSet
{
    private ReportQuery? FMaster;
    private string FSQL = "";
    internal string FMasterName = ""; //-Name des Masters, bis er benannt ist

    public ReportQuery(ReportElement AParent) : base(AParent)
    {
    }

    public override string BaseName()
    {
        return "Query";
    }

    public override string TypeName()
    {
        return "Query";
    }

    public string SQL
    {
        get => FSQL;
        set
        {
            if (value == FSQL) return;
            // A new SQL drops the fetched rows so that stale data is never read; the query must be
            // opened again.
            FTable = null;
            FSQL = value;
            Change(ReportChange.rcLayout);
        }
    }

    //-Ohne Verbindung, ohne SQL oder bei einem SQL, das nicht nur liest, gibt es einen Fehler
    public override void Open()
    {
        // Checked before any fetch: connection, non-empty SQL and read-only SQL, each message
        // prefixed with the name.
        if (((ReportData)Parent).Connection == null)
            throw new EReportData(string.Format("{0}: Der Bericht hat keine Datenbankverbindung", Name));
        if (FSQL.Trim() == "")
            throw new EReportData(string.Format("{0}: Es fehlt die SQL-Abfrage", Name));
        string LError = ReportSql.SqlReadOnlyError(FSQL);
        if (LError != "")
            throw new EReportData(string.Format("{0}: {1}", Name, LError));
        // Cleared first, so the query stays closed when the fetch throws.
        FTable = null;
        OpenWithParams();
        Change(ReportChange.rcLayout);
    }

    public override void First()
    {
        // Only an open detail fetches again, using the master's current row as parameters;
        // otherwise only the pointer is reset.
        if (FMaster != null && FTable != null)
            OpenWithParams(); //-Detail: hinter jeden Master-Datensatz ein volles Resultat
        FPos = 0;
    }

    public override void SaveToJson(Json AJson)
    {
        base.SaveToJson(AJson);
        AJson["sql"].AsString = FSQL;
        // The master is stored by name, and loading keeps it in FMasterName until it is resolved.
        if (FMaster != null) AJson["master"].AsString = FMaster.Name;
    }

    public override void LoadFromJson(Json AJson)
    {
        base.LoadFromJson(AJson);
        FSQL = ReportJson.JsonText(AJson, "sql");
        FMasterName = ReportJson.JsonText(AJson, "master");
    }

    //-Zustand des Datensatzes wegsichern, fuer den Entwurf: ausprobieren ohne den
    //-Bericht zu beruehren.
    internal (string SQL, DataTable? Table, int Pos) State
    {
        // Restores the raw fields without a change notification.
        get => (FSQL, FTable, FPos);
        set {
            (string LSQL, DataTable? LTable, int LPos) = value;
            FSQL = LSQL;
            FTable = LTable;
            FPos = LPos;
        }
    }

    //-Die Namen der :Parameter, in der Reihenfolge ihres ersten Auftretens
    public string[] Params()
    {
        return ReportSql.SqlParams(FSQL);
    }

    //-Ein Master, der eine Schleife ergaebe, loest EReportData aus, und der alte bleibt
    public ReportQuery? Master
    {
        get => FMaster;
        set => SetMaster(value);
    }

    //-Fuer den Lader: ohne Pruefung und ohne Aenderungsmeldung
    internal void SetMasterDirect(ReportQuery? AValue)
    {
        FMaster = AValue;
    }

    public override ReportDataSet? MasterSource => FMaster;

    //-Setzt den Master, wenn dadurch keine Schleife entsteht
    private void SetMaster(ReportQuery? AValue)
    {
        if (AValue == FMaster) return;
        //-Ein Detail ohne Schleife: vom Master aus darf man nicht zurueckkommen
        for (ReportQuery? LQuery = AValue; LQuery != null; LQuery = LQuery.FMaster)
        {
            // Walks the chain starting at the new master. If B already has master A, setting B as
            // A's master reaches A again and throws before anything is changed.
            if (LQuery == this)
                throw new EReportData(string.Format("{0}: {1} kann nicht Master sein, das ergäbe eine Schleife", Name, AValue!.Name));
        }
        // The rows depended on the old master's fields, so they are dropped.
        FTable = null;
        FMaster = AValue;
        Change(ReportChange.rcStructure);
    }

    //-Der Wert eines :Parameters: das gleichnamige Feld des Masters, sonst der Wert vom
    //-Programm; null wird zu NULL. Hat der Parameter keinen Wert, gibt es einen Fehler.
    private object ParamValue(string AName)
    {
        // A field of the master takes precedence over the value from OnParam.
        if (FMaster != null && FMaster.HasField(AName)) return FMaster.Value(AName)!;
        object? LValue = ReportDataConst.Unassigned;
        Func<string, object>? LOnParam = ((ReportData)Parent).OnParam;
        if (LOnParam != null)
            LValue = LOnParam(AName);
        // Reference comparison with the placeholder tells "no value" apart from a null value.
        if (LValue == ReportDataConst.Unassigned)
            throw new EReportData(string.Format("{0}: Parameter :{1} hat keinen Wert (Feld im Master oder Bericht-Parameter gleichen Namens)", Name, AName));
        // A null value is sent to the database as NULL.
        return LValue ?? DBNull.Value;
    }

    private void OpenWithParams()
    {
        // The master is opened first, because its current row supplies the parameters.
        if (FMaster != null && !FMaster.Active)
            FMaster.Open();
        FTable = ReportSql.Fetch(((ReportData)Parent).Connection, FSQL, 0, ParamValue);
        FPos = 0;
    }

    ///<summary>
    ///Probiert ein SQL aus, auf AMaxRows Datensaetze gekuerzt, mit den Parametern wie beim
    ///Oeffnen, ohne die Abfrage selbst zu aendern.
    ///</summary>
    public DataTable Preview(string ASQL, int AMaxRows)
    {
        // The read-only check comes first, and its message has no name prefix. The query's own
        // table and pointer stay unchanged.
        string LError = ReportSql.SqlReadOnlyError(ASQL);
        if (LError != "") throw new EReportData(LError);
        if (((ReportData)Parent).Connection == null)
            throw new EReportData(string.Format("{0}: Der Bericht hat keine Datenbankverbindung", Name));
        if (FMaster != null && !FMaster.Active)
            FMaster.Open();
        return ReportSql.Fetch(((ReportData)Parent).Connection, ASQL, AMaxRows, ParamValue);
    }
}
