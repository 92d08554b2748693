using System;

namespace Zentevik.Report;

//-Fehler beim Oeffnen oder Abfragen der Daten des Berichts
public class EReportData : Exception
{
    /// <summary>
    /// Callers put the element name in front of the text themselves.
    /// </summary>
    public EReportData(string Message) : base(Message)
    {
    }
}
