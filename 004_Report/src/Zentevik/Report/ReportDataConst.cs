//-Namenstabellen und Konstanten zu den Datenfeldern

namespace Zentevik.Report;

public static class ReportDataConst
{
    /// <summary>
    /// Looked up by position, so the order Text, Zahl, Datum is the mapping.
    /// </summary>
    public static readonly string[] FIELD_KIND_NAME = new string[3] { "Text", "Zahl", "Datum" };

    //-Platzhalter: ein Parameter liefert keinen Wert. null bedeutet dagegen
    //-"hat einen, der ist leer".
    public static readonly object Unassigned = new object();
}
