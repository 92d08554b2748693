using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Zentevik.Controls;

/// <summary>Symbol der Aufklapp-Schaltflaeche</summary>
public enum AcDropGlyph { dgArrow, dgCalendar }

/// <summary>Auswahlformat: nur Datum oder Datum mit Uhrzeit</summary>
public enum AcPickFormat { pfDate, pfDateTime }

/// <summary>Grundform aller Formulare und Dialoge</summary>
public class AcForm : Form
{
    /// <summary>DPI des Bildschirms, auf dem das Formular steht.</summary>
    public int DeviceDpi => ((Control)this).DeviceDpi;

    /// <summary>Logische Pixel (96 DPI) in Gerätepixel.</summary>
    public int LogicalToDeviceUnits(int value) => (int)Math.Round(value * DeviceDpi / 96.0);
}

/// <summary>Beschriftung</summary>
public class AcLabel : Label { }

/// <summary>Container mit Rahmen und Bildlauf</summary>
public class AcPanel : Panel
{
    /// <summary>
    /// The cast reaches Control.DeviceDpi. That property is not virtual, so this does not call
    /// itself.
    /// </summary>
    public int DeviceDpi => ((Control)this).DeviceDpi;

    /// <summary>Nach einer DPI-Änderung des Elternfensters (Mono kennt keine; Ableitungen skalieren hier nach).</summary>
    protected virtual void OnDpiChangedAfterParent(EventArgs e) { }
}

/// <summary>Seite eines <see cref="AcPageControl"/></summary>
public class AcTabPage : TabPage
{
    public AcTabPage() { }
    public AcTabPage(string text) : base(text) { }
}

/// <summary>Karteikarten; bei TabsVisible = false ohne Reiter (Seiten werden per Code gewählt)</summary>
public class AcPageControl : TabControl
{
    private bool FTabsVisible = true;

    public bool TabsVisible
    {
        get => FTabsVisible;
        set
        {
            FTabsVisible = value;
            Appearance = value ? TabAppearance.Normal : TabAppearance.FlatButtons;
            SizeMode = value ? TabSizeMode.Normal : TabSizeMode.Fixed;
            // Fixed size with an item height of 1 squeezes the tab strip away. 18 restores a
            // visible strip.
            ItemSize = value ? new Size(0, 18) : new Size(0, 1);
        }
    }
}

public class AcPictureBox : PictureBox { }
public class AcSplitter : Splitter { }
public class AcTablePanel : TableLayoutPanel { }
public class AcListBox : ListBox { }
public class AcGroupBox : GroupBox { }
public class AcTreeView : TreeView { }
public class AcSplitContainer : SplitContainer { }
public class AcProgressBar : ProgressBar { }
public class AcTrackBar : TrackBar { }
public class AcGridView : DataGridView { }

/// <summary>Monatskalender; Change meldet ein vom Benutzer gewähltes Datum</summary>
public class AcCalendar : MonthCalendar
{
    public event EventHandler Change;

    public DateTime Date
    {
        get => SelectionStart.Date;
        // SetDate selects exactly that one day.
        set => SetDate(value);
    }

    /// <summary>
    /// Only DateSelected raises Change. Setting Date from code does not raise it.
    /// </summary>
    protected override void OnDateSelected(DateRangeEventArgs e)
    {
        base.OnDateSelected(e);
        Change?.Invoke(this, EventArgs.Empty);
    }
}
