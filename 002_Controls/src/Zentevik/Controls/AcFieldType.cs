using System.Windows.Forms;

namespace Zentevik.Controls;

#region Core

/// <summary>Datentyp eines Feldes</summary>
public enum AcFieldType { ftUnknown, ftString, ftInteger, ftFloat, ftBoolean, ftDate, ftDateTime }
#endregion
