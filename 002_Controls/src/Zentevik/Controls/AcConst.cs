namespace Zentevik.Controls;

/// <summary>
/// Zentrale Konstanten für das Controls-Framework.
/// </summary>
public static class AcConst
{
    /// <summary>Anzahl der Kern-Farbtypen.</summary>
    public const int CORE_COLOR_COUNT = 6;

    /// <summary>Leerer/NULL-Datumswert als OLE-Automatisierungsdatum.</summary>
    public const double NULL_DATE = -53690.0;

    /// <summary>SQL-True.</summary>
    public const int SQL_TRUE = 255;

    /// <summary>SQL-False.</summary>
    public const int SQL_FALSE = 0;

    /// <summary>Win32 WM_APP — Basis für benutzerdefinierte Nachrichten.</summary>
    public const int WM_APP = 0x8000;

    /// <summary>Benutzerdefinierte Nachricht: COMBO_INPUT.</summary>
    public const int CORE_UM_COMBO_INPUT = WM_APP + 101;

    /// <summary>Benutzerdefinierte Nachricht: COMBO_ITEMS.</summary>
    public const int CORE_UM_COMBO_ITEMS = WM_APP + 102;

    /// <summary>.NET-Datumsobjekt für den NULL-Datumswert.</summary>
    public static readonly DateTime NullDate = DateTime.FromOADate(NULL_DATE);
}
