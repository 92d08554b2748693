/*
 * Holds a report data source whose rows live in memory. The rows can be filled in three ways: from
 * a text field spec plus text row lines through Open, one row at a time through Append, or by
 * copying another data set through CopyFrom. Build turns the field spec and row lines into a
 * MemTable and reports its errors as EReportData carrying the source name. The setters of Fields,
 * Rows, Master and MasterFields clear FTable, so the next Append starts a fresh table. With a
 * master and link fields set, First narrows FTable to the rows that match the master's current
 * record.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using Zentevik.Connector;
using Zentevik.Core;

namespace Zentevik.Report
{
  /***** EIN DATENSATZ IM SPEICHER *****/

  public class ReportMemory : ReportDataSet
  {
    private ReportDataSet FMaster;
    private String FFields = "", FRows = "", FMasterFields = "";
    /// <summary>
    /// The full built table; FTable points at this table or, after First, at a selection taken from
    /// it.
    /// </summary>
    private MemTable FMemory = new();

    /// <summary>
    /// Master name read from JSON; ReportSql.ResolveMasters turns it into FMaster and then sets it
    /// back to empty.
    /// </summary>
    internal String FMasterName = "";

    public ReportMemory(ReportElement AParent) : base(AParent)
    {}

    public override String BaseName()
      => "Memory";

    public override String TypeName()
      => "Memory";

    // #DEIXDWNXZC.1 Die Spaltenvorgabe der Tabelle zuweisen
    public String Fields
    {
      get
        => FFields;
      set
      {
        if (value == FFields)
          return;
        // Clearing FTable makes a later Append rebuild the table from the new spec instead of
        // adding rows with the old columns.
        FTable = null;
        FFields = value;
        Change(ReportChange.rcLayout);
      }
    }

    // #DEIXDWNXZC.1 Die Inhaltsangabe der Tabelle zuweisen
    public String Rows
    {
      get
        => FRows;
      set
      {
        if (value == FRows)
          return;
        FTable = null;
        FRows = value;
        Change(ReportChange.rcLayout);
      }
    }

    // #DEIXDWNXZC.1 Wahr, wenn die Tabelle nicht mit einer Inhaltsangabe gefüllt ist
    internal Boolean External
    {
      get;
      private set;
    }

    // #DEIXDWNXZC.1 Den internen Zustand lesen oder ändern
    internal (String Fields, String Rows, DataTable Table, int Pos, MemTable Memory, Boolean External) State
    {
      get
        => (FFields, FRows, FTable, FPos, FMemory, External);
      set
      {
        // All six parts are written back together, so a state read earlier restores table,
        // position and memory as one unit.
        var x = value;
        FFields = x.Fields;
        FRows = x.Rows;
        FTable = x.Table;
        FPos = x.Pos;
        FMemory = x.Memory;
        External = x.External;
      }
    }

    // #DEIXDWNXZC.1 Nach den Angaben eine Tabelle erstellen
    private void Build(String ARows)
    {
      MemTable M = new MemTable();
      try
      {
        M.Fields = FFields;
        // A spec without fields is rejected, so every MemTable that is kept has at least one
        // column.
        if (M.FieldCount == 0)
          throw new EMemTable("Es sind keine Felder angegeben");
        M.Lines = ReportUtils.Lines(ARows).ToArray();
      }
      catch (EMemTable E)
      {
        // MemTable errors are rethrown as EReportData with the data source name in front of the
        // message.
        throw new EReportData($@"{Name}: {E.Message}");
      }
      // FMemory is only replaced after a successful build, so a failing spec leaves the previous
      // MemTable in place.
      FMemory = M;
    }

    // #DEIXDWNXZC.1 Den Datensatz bereitstellen
    public override void Open()
    {
      // If Build throws, FTable stays null and no outdated table remains readable.
      FTable = null;
      Build(FRows);
      External = false;
      FTable = FMemory.Table;
      FPos = 0;
      Change(ReportChange.rcLayout);
    }

    // #DEIXDWNXZC.1 Eine Datenzeile anhängen
    public void Append(params object[] AValues)
    {
      // Without a current table, Append starts an empty table from Fields and ignores Rows.
      if (FTable == null)
        Build("");
      External = true;
      DataRow Row = FMemory.Table.NewRow();
      // Extra values are dropped and missing ones keep the new row's defaults; for example, 3
      // values into 2 fields copy indexes 0 and 1. Null becomes DBNull.
      for (int I = 0; I <= Math.Min(AValues.Length - 1, FMemory.FieldCount - 1); I++)
        Row[I] = AValues[I] ?? DBNull.Value;
      FMemory.Table.Rows.Add(Row);
      FTable = FMemory.Table;
      Change(ReportChange.rcLayout);
    }

    // #DEIXDWNXZC.1 Die erste Zeile bereitstellen
    public override void First()
    {
      // Filtering needs a table, a master and non-blank link fields; otherwise First only rewinds
      // to position 0.
      if (FTable != null && FMaster != null && FMasterFields.Trim() != "")
      {
        /* Die Tabelle wird nach den Verknüpfungen zum aktuellen Datensatz des
        Master gefiltert. */
        if (!FMaster.Active)
          FMaster.Open();
        List<String> L = new();
        List<Object?> R = new();
        // Each link is "ownField=masterField" or a single name used on both sides, so "Kunde=Nr"
        // filters Kunde by the master's current Nr. Blank entries are skipped.
        foreach (String Item in FMasterFields.Split(','))
        {
          if (Item.Trim() == "")
            continue;
          String[] X = Item.Split('=');
          String T = X[X.Length - 1].Trim();
          // More than one '=' or a master field that does not exist stops the run with an error
          // naming the link.
          if (X.Length > 2 || FMaster.HasField(T) == false)
            throw new EReportData($@"{Name}: Verknüpfung ""{Item.Trim()}"" passt nicht zu {FMaster.Name}");
          L.Add(X[0].Trim());
          R.Add(FMaster.Value(T));
        }
        try
        {
          FTable = FMemory.Select(L, R);
        }
        catch (EMemTable E)
        {
          throw new EReportData($@"{Name}: {E.Message}");
        }
      }
      FPos = 0;
    }

    public override ReportDataSet? MasterSource
      => FMaster;

    // #DEIXDWNXZC.1 Die übergeordnete Datenquelle zuweisen
    public ReportDataSet? Master
    {
      get
        => FMaster;
      set
      {
        if (value == FMaster)
          return;
        // Walks up from the candidate master; meeting this data set would form a cycle. For
        // example, if A already has B as master, setting A as B's master reaches B through
        // A.MasterSource.
        for (ReportDataSet? C = value; C != null; C = C.MasterSource)
          if (C == this)
            throw new EReportData(
              $@"{Name}: {value!.Name} kann nicht Master sein, das ergäbe eine Schleife");
        FTable = null;
        FMaster = value;
        Change(ReportChange.rcStructure);
      }
    }

    // Den Master ohne Prüfung und ohne Änderungsmeldung setzen
    internal void SetMasterDirect(ReportDataSet? AValue)
    {
      // Used while loading, where ResolveMasters does its own cycle check and no change notice is
      // raised.
      FMaster = AValue;
    }

    // #DEIXDWNXZC.1 Die Verknüpfungen zu den Feldern des Master-Datensatzes
    public String MasterFields
    {
      get
        => FMasterFields;
      set
      {
        if (value == FMasterFields)
          return;
        FTable = null;
        FMasterFields = value;
        Change(ReportChange.rcLayout);
      }
    }

    // #DEIXDWNXZC.1 #STEGFWHNXP Den Inhalt eines vorhandenen Datensatzes übernehmen
    public void CopyFrom(ReportDataSet ASource)
    {
      if (!ASource.Active)
        ASource.Open();
      FTable = ASource.Table.Copy();
      FPos = 0;

      // Die Spaltenliste daraus bilden:
      DataTable T = FTable;
      String F = "";
      for (int I = 0; I < FTable.Columns.Count; I++)
      {
        ReportFieldKind K;
        Type Y = FTable.Columns[I].DataType;
        // Integer and floating types map to number; DateTime, TimeSpan and DateTimeOffset map to
        // date; all other types map to text. The spec gets one "name: kind" entry per column.
        if (Y == typeof(Int16) || Y == typeof(Int32) || Y == typeof(UInt16) ||
          Y == typeof(Double) || Y == typeof(Decimal) || Y == typeof(Int64) ||
          Y == typeof(SByte) || Y == typeof(Byte) || Y == typeof(UInt32) ||
          Y == typeof(Single) || Y == typeof(UInt64))
          K = ReportFieldKind.fkNumber;
        else if (Y == typeof(DateTime) || Y == typeof(TimeSpan) ||
          Y == typeof(DateTimeOffset))
          K = ReportFieldKind.fkDate;
        else
          K = ReportFieldKind.fkText;
        if (F != "")
          F += ", ";
        F += FTable.Columns[I].ColumnName + ": " +
          ReportDataConst.FIELD_KIND_NAME[(int) K];
      }
      FFields = F;

      // Den neuen Datensatz aufbauen:
      Build("");
      External = true;
      // TimeSpan values become today's date plus the span, and DateTimeOffset values their
      // DateTime without the offset, to fit the date kind chosen above.
      foreach (DataRow R in T.Rows)
      {
        DataRow S = FMemory.Table.NewRow();
        for (int I = 0; I < T.Columns.Count; I++)
          S[I] = (R[I] is TimeSpan V ? DateTime.Today + V :
            R[I] is DateTimeOffset X ? X.DateTime : R[I]);
        FMemory.Table.Rows.Add(S);
      }
      FTable = FMemory.Table;
      Change(ReportChange.rcLayout);
    }

    // #DEIXDWNXZC.1 Die besondere Dateneigenschaft speichern
    public override void SaveToJson(Json AJson)
    {
      base.SaveToJson(AJson);
      AJson["fields"].AsString = FFields;
      if (FMaster != null)
        AJson["master"].AsString = FMaster.Name;
      if (FMasterFields != "")
        AJson["masterFields"].AsString = FMasterFields;
      // Only FRows is written, one JSON string per line; rows added through Append or CopyFrom are
      // not part of FRows.
      if (FRows == "")
        return;
      JsonArray N = new();
      AJson["rows"].AsArray = N;
      foreach (String R in ReportUtils.Lines(FRows))
        N.Add(new Json(R));
    }

    // #DEIXDWNXZC.1 Besondere Dateneigenschaft lesen
    public override void LoadFromJson(Json AJson)
    {
      base.LoadFromJson(AJson);
      FFields = ReportJson.JsonText(AJson, "fields", "");
      // Only the name is kept here; ReportSql.ResolveMasters links the master object once all data
      // sets are loaded.
      FMasterName = ReportJson.JsonText(AJson, "master", "");
      FMasterFields = ReportJson.JsonText(AJson, "masterFields", "");
      Json? N = ReportJson.JsonFind(AJson, "rows");
      if (N == null)
        return;
      List<string> L = new();
      for (int I = 0; I < N.AsArray.Count; I++)
        L.Add(N.AsArray[I].AsString);
      FRows = String.Join(Environment.NewLine, L);
    }
  }
}
