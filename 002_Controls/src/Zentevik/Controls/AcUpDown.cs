using System.ComponentModel;

namespace Zentevik.Controls;

/// <summary>
/// Ereignisargumente für AcUpDown.Changing — beim Eintreten des Changing-Ereignisses.
/// </summary>
public class AcUpDownChangingEventArgs(int newValue, int delta) : CancelEventArgs(false)
{
    /// <summary>Neuer vorgeschlagener Wert.</summary>
    public int NewValue { get; } = newValue;

    /// <summary>Angeforderte Änderung (±Increment).</summary>
    public int Delta { get; } = delta;
}

/// <summary>
/// Up/Down-Steuerung: zwei anklickbare Teile für manuelle
/// Wertänderung plus Auto-Repeat per Timer.
/// </summary>
public class AcUpDown : Control
{
    #region Variablen
    private int FPosition;
    /// <summary>
    /// -1 means no part is held. OnPaint compares it against the part index, so -1 darkens neither
    /// part.
    /// </summary>
    private int FPressed = -1;  // gedrückter Teil: 0 = Dekrement, 1 = Inkrement
    private readonly System.Windows.Forms.Timer FRepeat = new()
    {
        Interval = 400
    };
    #endregion

    #region Konstruktor
    /// <summary>
    /// Initialisiert eine neue Instanz mit den Standardwerten.
    /// </summary>
    public AcUpDown()
    {
        SetStyle(
            ControlStyles.OptimizedDoubleBuffer |
            ControlStyles.AllPaintingInWmPaint |
            ControlStyles.UserPaint |
            ControlStyles.ResizeRedraw |
            ControlStyles.StandardClick |
            ControlStyles.Selectable,
            true);
        Size = new Size(34, 24);
        // Min and Max are set without re-clamping Position, so FPosition stays at its default 0
        // until the next assignment.
        Min = 0;
        Max = 100;
        Increment = 1;
        FRepeat.Tick += (_, _) =>
        {
            // The first tick fires after the 400 ms set in OnMouseDown, and every later tick 60 ms
            // apart. OnMouseDown restores 400 for the next press.
            FRepeat.Interval = 60;
            Step(FPressed == 1 ? Increment : -Increment);
        };
    }
    #endregion

    #region Eigenschaften
    /// <summary>
    /// Untere Grenze der Position.
    /// </summary>
    public int Min { get; set; }

    /// <summary>
    /// Obere Grenze der Position.
    /// </summary>
    public int Max { get; set; }

    /// <summary>
    /// Schrittweite je Inkrement/Dekrement.
    /// </summary>
    public int Increment { get; set; }

    /// <summary>
    /// Ausrichtung der beiden Teile (horizontal oder vertikal).
    /// </summary>
    public AcUpDownOrientation Orientation { get; set; }

    /// <summary>
    /// Aktuelle Position, auf [Min, Max] gekappt.
    /// </summary>
    public int Position
    {
        get => FPosition;
        set
        {
            // The lower bound wins if Min > Max: with Min 10 and Max 5, any value becomes 10. A
            // direct assignment raises Changed but never Changing.
            value = Math.Max(Min, Math.Min(Max, value));
            if (value == FPosition)
                return;
            FPosition = value;
            Invalidate();
            Changed?.Invoke(this, EventArgs.Empty);
        }
    }
    #endregion

    #region Ereignisse
    /// <summary>
    /// Wird vor jeder Wertänderung durch Klick oder Auto-Repeat ausgelöst und kann abgebrochen werden.
    /// </summary>
    public event EventHandler<AcUpDownChangingEventArgs>? Changing;

    /// <summary>
    /// Wird nach einer Änderung der Position ausgelöst.
    /// </summary>
    public event EventHandler? Changed;
    #endregion

    #region Hilfsmethoden
    private void Step(int delta)
    {
        // The clamp comes before Changing, so pressing at a bound raises no event at all. NewValue
        // is the clamped target, while Delta stays the full requested step.
        int v = Math.Max(Min, Math.Min(Max, FPosition + delta));
        if (v == FPosition) return;
        var e = new AcUpDownChangingEventArgs(v, delta);
        Changing?.Invoke(this, e);
        if (e.Cancel) return;
        Position = v;
    }

    private Rectangle ButtonRect(int index)
    {
        // On odd sizes the second half gets the extra pixel, so Width 35 splits into 17 and 18.
        if (Orientation == AcUpDownOrientation.udHorizontal)
        {
            // Teil 0 = Dekrement (links), Teil 1 = Inkrement (rechts)
            return index == 0
                ? new Rectangle(0, 0, Width / 2, Height)
                : new Rectangle(Width / 2, 0, Width - Width / 2, Height);
        }
        // vertikal: Teil 0 = Dekrement (unten), Teil 1 = Inkrement (oben)
        return index == 1
            ? new Rectangle(0, 0, Width, Height / 2)
            : new Rectangle(0, Height / 2, Width, Height - Height / 2);
    }
    #endregion

    #region Overrides
    /// <summary>
    /// Zeichnet beide Teile mit Rahmen und Pfeil; der gedrückte Teil wird abgedunkelt.
    /// </summary>
    protected override void OnPaint(PaintEventArgs e)
    {
        var g = e.Graphics;
        var back = AcStyle.StyleColor(SystemColors.Control);
        var ct = AcStyle.StyleColor(SystemColors.ControlText);
        var dark = AcStyle.StyleColor(SystemColors.ControlDark);
        for (int i = 0; i < 2; i++)
        {
            var r = ButtonRect(i);
            using (var b = new SolidBrush(FPressed == i ? ControlPaint.Dark(back, 0.1f) : back))
                g.FillRectangle(b, r);
            using (var p = new Pen(dark))
                g.DrawRectangle(p, r.X, r.Y, r.Width - 1, r.Height - 1);
            // a is the half-size of the arrow in pixels. The points point left/right or down/up,
            // matching part 0/1.
            int cx = r.X + r.Width / 2, cy = r.Y + r.Height / 2, a = 3;
            Point[] tri = Orientation == AcUpDownOrientation.udHorizontal
                ? (i == 0
                    ? [new Point(cx + a - 1, cy - a - 1), new Point(cx + a - 1, cy + a + 1), new Point(cx - a, cy)]
                    : [new Point(cx - a + 1, cy - a - 1), new Point(cx - a + 1, cy + a + 1), new Point(cx + a, cy)])
                : (i == 1
                    ? [new Point(cx - a - 1, cy + a - 1), new Point(cx + a + 1, cy + a - 1), new Point(cx, cy - a)]
                    : [new Point(cx - a - 1, cy - a + 1), new Point(cx + a + 1, cy - a + 1), new Point(cx, cy + a)]);
            using var fb = new SolidBrush(Enabled ? ct : SystemColors.GrayText);
            g.FillPolygon(fb, tri);
        }
    }

    /// <summary>
    /// Linke Maustaste: Schritt auslösen und Auto-Repeat starten.
    /// </summary>
    protected override void OnMouseDown(MouseEventArgs e)
    {
        base.OnMouseDown(e);
        if (e.Button != MouseButtons.Left) return;
        // Any point outside part 1 counts as decrement, so the hit test only needs one rectangle
        // in either orientation.
        FPressed = ButtonRect(1).Contains(e.Location) ? 1 : 0;
        Step(FPressed == 1 ? Increment : -Increment);
        // The tick handler shortens the interval, so each press must reset the initial delay.
        FRepeat.Interval = 400;
        FRepeat.Start();
        Invalidate();
    }

    /// <summary>
    /// Auto-Repeat stoppen und neu zeichnen.
    /// </summary>
    protected override void OnMouseUp(MouseEventArgs e)
    {
        base.OnMouseUp(e);
        FRepeat.Stop();
        FPressed = -1;
        Invalidate();
    }
    #endregion

    #region IDisposable
    /// <summary>
    /// Ressourcen freigeben (Timer).
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing)
            FRepeat.Dispose();
        base.Dispose(disposing);
    }
    #endregion
}
