/*
 * Field-only structs with no behavior: a record of four doubles plus a digit count, a chart point
 * with coordinates, text and color, and a legend entry pairing a color with a text.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Zentevik.Controls;

#region Konstanten/Typen
internal struct ChartScale
{
    public double Lo, Hi, Step, First;
    public int Digits;
}

public struct AcChartPoint
{
    public double X, Y;
    public string Text;
    public Color Color;
}

internal struct LegendEntry
{
    public Color Color;
    public string Text;
}
#endregion
