/*
 * Holds a single public AcControlOptions value and has no methods.
 */
using System.Windows.Forms;

namespace Zentevik.Controls;

public struct AcDBColumn
{
    public AcControlOptions FOptions;
}
