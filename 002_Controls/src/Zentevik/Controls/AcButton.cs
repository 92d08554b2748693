/*
 * Draws a push button in one of three styles chosen in OnPaint: the system ButtonRenderer look
 * when Natural is set, a flat fill with a pen border when FaceColor has a value, or otherwise the
 * inherited DrawFrame. Mouse enter/leave and down/up handlers set and clear the hot and pushed
 * bits in FState, and the setters of FaceColor, FrameWidth, Images, ImageIndex, Glyph, Down and
 * Natural call Invalidate so the next paint reflects them. OnPaint then places an ImageList image,
 * or, only when there is none, one frame of the Glyph strip, and finally the text in whatever
 * rectangle the image left over. PerformClick and Space key releases route through OnClick, which
 * copies DialogResult to the owning form before raising Click.
 */
using System.ComponentModel;
using System.Drawing.Drawing2D;
using System.Windows.Forms.VisualStyles;

namespace Zentevik.Controls;

/// <summary>
/// Selbstgezeichneter Schaltknopf mit optionaler Füllfarbe, ImageList-Bildern,
/// Glyph-Bild und DialogResult-Logik.
/// </summary>
public class AcButton : AcControl, IButtonControl
{
    private Color? FFaceColor;
    private int FFrameWidth = 1;
    private DialogResult FDialogResult;
    private bool FIsDefault;
    private int FImageIndex = -1;
    /// <summary>
    /// Bit flags: csHot while the mouse is over the control, csPushed between mouse down and up;
    /// they are set with | and cleared with &amp; ~ so each changes independently of the other.
    /// </summary>
    private AcControlState FState;
    private ImageList? FImages;
    private Image? FGlyph;
    /// <summary>
    /// Kept apart from FState; OnPaint treats it like a press for the Natural renderer and picks
    /// glyph frame 3, but it never shifts the image or text by a pixel.
    /// </summary>
    private bool FDown;
    private bool FNatural;

    /// <summary>Füllfarbe; wenn gesetzt, wird statt des Standardrahmens flächig mit Rand gezeichnet.</summary>
    public Color? FaceColor
    {
        get => FFaceColor;
        set
        {
            FFaceColor = value;
            Invalidate();
        }
    }

    /// <summary>Buttonrahmen-Breite (Pixel).</summary>
    public int FrameWidth
    {
        get => FFrameWidth;
        set
        {
            FFrameWidth = value;
            Invalidate();
        }
    }

    /// <inheritdoc />
    [DefaultValue(DialogResult.None)]
    public DialogResult DialogResult
    {
        get => FDialogResult;
        // Only stored here; it takes effect in OnClick.
        set => FDialogResult = value;
    }

    /// <inheritdoc />
    public void NotifyDefault(bool value)
    {
        // Only the Natural style shows this, as PushButtonState.Default, and only when the button
        // is enabled, not pressed, not Down and not hot.
        FIsDefault = value;
        Invalidate();
    }

    /// <inheritdoc />
    public void PerformClick()
    {
        // Disabled or hidden buttons ignore programmatic clicks and Space releases alike.
        if (Enabled && Visible)
            OnClick(EventArgs.Empty);
    }

    /// <inheritdoc />
    protected override void OnClick(EventArgs e)
    {
        // The form's DialogResult is assigned before base.OnClick, so Click handlers already see
        // it; on a modal form a value other than None closes the dialog.
        if (FDialogResult != DialogResult.None)
        {
            var f = FindForm();
            if (f != null)
                f.DialogResult = FDialogResult;
        }
        base.OnClick(e);
    }

    /// <inheritdoc />
    protected override bool IsInputKey(Keys keyData)
    {
        // Marks Space as an input key so it is delivered to this control's key events.
        return keyData == Keys.Space || base.IsInputKey(keyData);
    }

    /// <inheritdoc />
    protected override void OnKeyUp(KeyEventArgs e)
    {
        base.OnKeyUp(e);
        // The click fires on release, not on press, so a held Space key clicks only once.
        if (e.KeyCode == Keys.Space)
            PerformClick();
    }

    /// <inheritdoc />
    [DefaultValue(false)]
    public override bool AutoSize
    {
        get => base.AutoSize;
        set => base.AutoSize = value;
    }

    /// <inheritdoc />
    public override Size GetPreferredSize(Size proposedSize)
    {
        var txt = TextRenderer.MeasureText(
            Text, Font,
            new Size(int.MaxValue, int.MaxValue),
            TextFormatFlags.SingleLine | TextFormatFlags.NoPadding);
        // Adds 20 pixels horizontally and 10 vertically around the single-line text; for example
        // text measuring 60×15 gives 80×25 before any image.
        var w = txt.Width + 20;
        var h = txt.Height + 10;
        // Only a valid index counts; the image width plus a 6-pixel gap is added even for Top,
        // Bottom or Center alignment.
        if (FImages != null && FImageIndex >= 0 && FImageIndex < FImages.Images.Count)
        {
            var img = FImages.Images[FImageIndex];
            w += img.Width + 6;
            h = Math.Max(h, img.Height + 8);
        }
        if (FGlyph != null)
        {
            // One glyph frame is the strip width divided by GlyphFrames, at least 1; a 64-pixel
            // strip with 4 frames needs 16 + 8 = 24, which only matters if that exceeds the text
            // width.
            w = Math.Max(w, FGlyph.Width / Math.Max(GlyphFrames, 1) + 8);
            h = Math.Max(h, FGlyph.Height + 8);
        }
        // Height never drops below the current Height, so the preferred size can only grow
        // vertically.
        return new Size(w, Math.Max(h, Height));
    }

    /// <summary>Aktueller Control-Zustand (Hot / Pushed).</summary>
    public AcControlState State => FState;

    /// <summary>Optionale ImageList-Grafiken im Button.</summary>
    [DefaultValue(null)]
    public ImageList? Images
    {
        get => FImages;
        set
        {
            FImages = value;
            Invalidate();
        }
    }

    /// <summary>ImageList-Index des Bildes im Button.</summary>
    [DefaultValue(-1)]
    public int ImageIndex
    {
        get => FImageIndex;
        set
        {
            FImageIndex = value;
            Invalidate();
        }
    }

    /// <summary>Bildanordnung im Button.</summary>
    [DefaultValue(AcImageAlign.Left)]
    public AcImageAlign ImageAlignment { get; set; } = AcImageAlign.Left;

    /// <summary>Obere Randabstand fürs Bild (in Pixel).</summary>
    [DefaultValue(0)]
    public int ImageMarginTop { get; set; } = 0;

    /// <summary>Anzahl der Frames im Glyph-Bild.</summary>
    [DefaultValue(1)]
    public int GlyphFrames { get; set; } = 1;

    /// <summary>Glyph-Bild. Frame 0=normal, 1=disabled, 2=pushed, 3=down.</summary>
    [DefaultValue(null)]
    public Image? Glyph
    {
        get => FGlyph;
        set
        {
            FGlyph = value;
            Invalidate();
        }
    }

    /// <summary>Dauerhaft gedrückter Zustand (Glyph-Frame 3).</summary>
    [DefaultValue(false)]
    public bool Down
    {
        get => FDown;
        set
        {
            FDown = value;
            Invalidate();
        }
    }

    /// <summary>Natürliches Aussehen: Rahmen und Text im Systemstil (ButtonRenderer) statt in den Stilfarben.</summary>
    [DefaultValue(false)]
    public bool Natural
    {
        get => FNatural;
        set
        {
            FNatural = value;
            Invalidate();
        }
    }

    /// <summary>Text horizontal/vertikal zentrieren. true=zentriert (Default).</summary>
    [DefaultValue(true)]
    public bool CenterText { get; set; } = true;

    /// <summary>
    /// Konstruktor: setzt BackColor aus SystemColors.Control und den Anfangszustand.
    /// </summary>
    public AcButton()
        : base()
    {
        BackColor = AcStyle.StyleColor(SystemColors.Control);
        FState = AcControlState.None;
    }

    /// <summary>Maus betritt das Control: Hot-Bit setzen.</summary>
    protected override void OnMouseEnter(EventArgs e)
    {
        base.OnMouseEnter(e);
        FState |= AcControlState.csHot;
        Invalidate();
    }

    /// <summary>Maus verlässt das Control: Hot-Bit löschen.</summary>
    protected override void OnMouseLeave(EventArgs e)
    {
        base.OnMouseLeave(e);
        FState &= ~AcControlState.csHot;
        Invalidate();
    }

    /// <summary>Maustaste gedrückt: Pushed-Bit setzen.</summary>
    protected override void OnMouseDown(MouseEventArgs e)
    {
        base.OnMouseDown(e);
        FState |= AcControlState.csPushed;
        Invalidate();
    }

    /// <summary>Maustaste losgelassen: Pushed-Bit löschen.</summary>
    protected override void OnMouseUp(MouseEventArgs e)
    {
        base.OnMouseUp(e);
        FState &= ~AcControlState.csPushed;
        Invalidate();
    }

    /// <summary>
    /// Zeichnen: bei gesetzter FaceColor Füllung und Rand, sonst Standardrahmen;
    /// danach Bild oder (ohne Bild) Glyph, zuletzt Text.
    /// </summary>
    protected override void OnPaint(PaintEventArgs e)
    {
        base.OnPaint(e);
        var g = e.Graphics;
        if (FNatural)
        {
            // Priority order: disabled, then pushed or Down, then hot, then default, else normal.
            var pbs = !Enabled ? PushButtonState.Disabled
                : State.HasFlag(AcControlState.csPushed) || FDown ? PushButtonState.Pressed
                : State.HasFlag(AcControlState.csHot) ? PushButtonState.Hot
                : FIsDefault ? PushButtonState.Default : PushButtonState.Normal;
            ButtonRenderer.DrawButton(g, ClientRectangle, pbs);
        }
        else if (FFaceColor.HasValue)
        {
            using (var b = new SolidBrush(FFaceColor.Value))
                g.FillRectangle(b, ClientRectangle);
            // The pen takes the text color and is at least 1 pixel wide; Inset alignment keeps
            // wider borders inside the rectangle drawn at Width-1 by Height-1.
            using var p = new Pen(CoreColor(AcColorType.ctText), Math.Max(FFrameWidth, 1))
            { Alignment = PenAlignment.Inset };
            g.DrawRectangle(p, 0, 0, Width - 1, Height - 1);
        }
        else
        {
            DrawFrame(g, AcFrameType.ftButton, ClientRectangle, State);
        }

        // Same validity check as GetPreferredSize; an out-of-range index draws no image and leaves
        // room for the glyph.
        Image? img = (FImages != null && FImageIndex >= 0 && FImageIndex < FImages.Images.Count)
            ? FImages.Images[FImageIndex]
            : null;
        // Starts as the whole client area; each alignment case below carves out the image's part.
        var textRect = ClientRectangle;
        if (img != null)
        {
            int x, y;
            switch (ImageAlignment)
            {
                // With Height 60, a 16-pixel image and ImageMarginTop 4, the text rectangle starts
                // at y 20 with height 40.
                case AcImageAlign.Top:
                    x = (Width - img.Width) / 2;
                    y = ImageMarginTop;
                    textRect = new Rectangle(0, y + img.Height, Width, Height - y - img.Height);
                    break;
                // Inset 6 pixels from the right edge; the text rectangle loses the image width
                // plus 6 on its right side.
                case AcImageAlign.Right:
                    x = Width - img.Width - 6;
                    y = (Height - img.Height) / 2;
                    textRect.Width -= img.Width + 6;
                    break;
                // ImageMarginTop serves here as the bottom margin, yet the text rectangle loses
                // only the image height, not the margin.
                case AcImageAlign.Bottom:
                    x = (Width - img.Width) / 2;
                    y = Height - img.Height - ImageMarginTop;
                    textRect.Height -= img.Height;
                    break;
                // textRect stays whole, so the text is drawn over the image.
                case AcImageAlign.Center:
                    x = (Width - img.Width) / 2;
                    y = (Height - img.Height) / 2;
                    break;
                // Any other value, Left included, puts the image 6 pixels from the left; with
                // Width 100 and a 16-pixel image the text gets x 22 and width 78.
                default:
                    x = 6;
                    y = (Height - img.Height) / 2;
                    textRect = new Rectangle(x + img.Width, 0, Width - x - img.Width, Height);
                    break;
            }
            // Shifts the image one pixel down and right while pushed, matching the text offset
            // further down.
            if (State.HasFlag(AcControlState.csPushed))
            {
                x++;
                y++;
            }
            if (Enabled)
            {
                g.DrawImage(img, x, y, img.Width, img.Height);
            }
            else
            {
                // The first three rows weight red, green and blue by 0.3, 0.59 and 0.11 into every
                // output channel, turning the image gray; the fourth row halves alpha.
                var m = new System.Drawing.Imaging.ColorMatrix([
                    [.3f, .3f, .3f, 0, 0],
                    [.59f, .59f, .59f, 0, 0],
                    [.11f, .11f, .11f, 0, 0],
                    [0, 0, 0, .5f, 0],
                    [0, 0, 0, 0, 1]]);
                using var ia = new System.Drawing.Imaging.ImageAttributes();
                ia.SetColorMatrix(m);
                g.DrawImage(img,
                    new Rectangle(x, y, img.Width, img.Height),
                    0, 0, img.Width, img.Height,
                    GraphicsUnit.Pixel,
                    ia);
            }
        }

        // A glyph appears only when no ImageList image was drawn.
        if (FGlyph != null && img == null)
        {
            var gf = Math.Max(GlyphFrames, 1);
            var gw = FGlyph.Width / gf;
            int gx = (Width - gw) / 2;
            int gy = (Height - FGlyph.Height) / 2;
            // Tested in order disabled, pushed, Down; each falls back to frame 0 if the strip is
            // too short (disabled needs 2 frames, pushed 3, Down 4), so with GlyphFrames 3 and
            // Down set the normal frame shows.
            int gidx = !Enabled && gf > 1 ? 1 : (State.HasFlag(AcControlState.csPushed) && gf > 2 ? 2 : (FDown && gf > 3 ? 3 : 0));
            // The source rectangle starts at gidx*gw in the strip; frame 2 of 16-pixel frames
            // begins at x 32.
            g.DrawImage(FGlyph, new Rectangle(gx, gy, gw, FGlyph.Height),
                        new Rectangle(gidx * gw, 0, gw, FGlyph.Height), GraphicsUnit.Pixel);
        }

        if (Text != "")
        {
            if (CenterText)
            {
                // Natural uses plain system colors; the other styles take CoreColor(ctText) or the
                // style's gray.
                var clr = FNatural ? (Enabled ? SystemColors.ControlText : SystemColors.GrayText)
                    : Enabled ? CoreColor(AcColorType.ctText) : AcStyle.StyleColor(SystemColors.GrayText);
                // One-pixel offset matching the image shift while pushed.
                if (State.HasFlag(AcControlState.csPushed))
                    textRect.Offset(1, 1);
                TextRenderer.DrawText(g, Text, Font, textRect, clr,
                                      TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine |
                                      TextFormatFlags.EndEllipsis | TextFormatFlags.NoPadding);
            }
            else
            {
                // Non-centered text goes to the inherited DrawFrameText with the current state,
                // ignoring the pushed offset applied above.
                DrawFrameText(g, Text, textRect, State);
            }
        }
    }

    /// <summary>
    /// Text setzen auf OnTextChanged → Invalidate.
    /// </summary>
    protected override void OnTextChanged(EventArgs e)
    {
        base.OnTextChanged(e);
        // Repaints so the new text shows at once; the size is not recomputed here.
        Invalidate();
    }
}
