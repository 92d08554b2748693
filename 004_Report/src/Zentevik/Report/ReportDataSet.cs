using System;
using System.Data;

namespace Zentevik.Report;

//-Ein Datensatz wie ein TDataSet, mit Zeiger und Feldern, aus denen der Bericht liest
public abstract class ReportDataSet : ReportElement
{
    protected DataTable? FTable;   //-nil: nicht geoeffnet (TDataSet.Active = false)
    protected int FPos;            //-aktueller Zeiger, 0-basiert

    //-Oeffnet den Datensatz
    public abstract void Open();

    public ReportDataSet(ReportElement AParent) : base(AParent)
    {
    }

    //-Datensaetze haben keine Ereignisse
    public override bool HasEvents()
    {
        return false;
    }

    //-Der Datensatz, auf den dieser hier schaut: nur die Abfragen haben einen
    public virtual ReportDataSet? MasterSource => null;

    public bool Active
    {
        get => FTable != null;
        set
        {
            // Setting the current state again does nothing, so Open is never run twice.
            if (value == Active) return;
            if (value)
                Open();
            else
                Close();
        }
    }

    public void Close()
    {
        if (FTable == null) return;
        FTable = null;
        FPos = 0;
        // A change is reported only when an open table was really closed.
        Change(ReportChange.rcLayout);
    }

    public virtual void First()
    {
        FPos = 0;
    }

    public void Next()
    {
        // Not bounded; Eof and Value handle a pointer past the last row.
        FPos++;
    }

    //-Auch wahr, wenn noch nicht geoeffnet
    public bool Eof()
    {
        // A closed data set reads as empty, so read loops end at once.
        return FTable == null || FPos >= FTable.Rows.Count;
    }

    public int RecordCount()
    {
        return FTable?.Rows.Count ?? 0;
    }

    public string[] FieldNames()
    {
        if (FTable == null) return [];
        string[] LNames = new string[FTable.Columns.Count];
        for (int I = 0; I < LNames.Length; I++)
            LNames[I] = FTable.Columns[I].ColumnName;
        return LNames;
    }

    //-Der Wert des Feldes im aktuellen Datensatz; ohne Tabelle, bei einem unbekannten
    //-Feld oder ausserhalb der Datensaetze DBNull
    public object Value(string AField)
    {
        if (FTable == null) return DBNull.Value;
        // An unknown field gives DBNull instead of throwing.
        if (!FTable.Columns.Contains(AField)) return DBNull.Value;
        if (FPos < 0 || FPos >= FTable.Rows.Count) return DBNull.Value;
        return FTable.Rows[FPos][AField];
    }

    public bool HasField(string AField)
    {
        return FTable != null && FTable.Columns.Contains(AField);
    }

    //-Anzeige eines Wertes, ein Datum mit dem gesamten Format
    public string Text(string AField)
    {
        object? LValue = Value(AField);
        // Both null and DBNull show as an empty string.
        if (LValue == null || LValue is DBNull) return "";
        // Date and time in the current culture's default format.
        if (LValue is System.DateTime LDate) return LDate.ToString();
        return System.Convert.ToString(LValue, System.Globalization.CultureInfo.CurrentCulture) ?? "";
    }

    internal DataTable? Table => FTable;

    internal DataRow? CurrentRow =>
        FTable == null || FPos < 0 || FPos >= FTable.Rows.Count ? null : FTable.Rows[FPos];

    //-Einen Datensatz zurueck, am Anfang bleibt der Zeiger stehen
    public void Prior()
    {
        if (FPos > 0) FPos--;
    }
}
