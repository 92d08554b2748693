using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Zentevik.Controls;

#region TCategoryView
/// <summary>Ansichtsmodus: vertikale Aufplitterung oder horizontale Reiter</summary>
public enum CategoryViewMode { Panels, Tabs }
#endregion
