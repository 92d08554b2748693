using DalreTec.Module;

namespace DalreTec.Disciplines;

/// <summary>
/// Ein 4D/8D-Bericht (Tabelle disciplines) mit den Angaben seiner Reklamation, als Karte der NiceView-Liste.
/// Leere Daten sind DateTime.MinValue.
/// </summary>
public class DisciplineData : NiceViewData
{
    public DisciplineStatus Status;
    public string IssueNo = "";
    public string ReferenceNo = "";
    public string Title = "";
    public string Company = "";
    /// <summary>
    /// Only D4Expected appears in the list, as value text. MinValue there is shown as empty.
    /// </summary>
    public DateTime D4Expected;
    public DateTime D4Completed;
    public DateTime D8Expected;
    public DateTime D8Completed;
}
