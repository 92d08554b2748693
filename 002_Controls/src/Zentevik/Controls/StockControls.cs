using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Zentevik.Controls;

/// <summary>Symbol der Aufklapp-Schaltflaeche</summary>
public enum AcDropGlyph { dgArrow, dgCalendar }

/// <summary>Auswahlformat: nur Datum oder Datum mit Uhrzeit</summary>
public enum AcPickFormat { pfDate, pfDateTime }
