using System.Runtime.InteropServices;

namespace Zentevik.Controls;

/// <summary>
/// Querschnitts-Hilfsmethoden, die von mehreren Steuerelementen geteilt werden.
/// </summary>
public static class AcUtils
{
    #region Rahmen-Zeichnung
    /// <summary>
    /// Füllt ein Rechteck mit der zum Zustand passenden Farbe.
    /// </summary>
    /// <param name="ACanvas">Zeichenfläche.</param>
    /// <param name="ARect">Rechteck.</param>
    /// <param name="AState">Aktueller Zustand des Rahmens.</param>
    public static void DX_DrawRect(Graphics ACanvas, Rectangle ARect, AcFrameState AState)
    {
        // FromWin32 reads 0x00BBGGRR, so the low byte is red. States without a color paint nothing
        // and leave the area as it was.
        Color c = AState switch
        {
            AcFrameState.fsInactive => Color.White,
            AcFrameState.fsHot => ColorTranslator.FromWin32(0xFFE0E0),
            AcFrameState.fsSelected => ColorTranslator.FromWin32(0xE0D0D0),
            _ => Color.Empty
        };
        if (c.IsEmpty)
            return;
        using var brush = new SolidBrush(c);
        ACanvas.FillRectangle(brush, ARect);
    }
    #endregion

    #region Container-Toggle
    /// <summary>
    /// Schaltet rekursiv den Enabled-Zustand aller untergeordneten Controls um,
    /// deren Tag dem übergebenen Wert entspricht.
    /// </summary>
    public static void dxToggleEnabledByTag(Control Control, object Tag)
    {
        if (Control == null || Control.Controls.Count == 0)
            return;
        foreach (Control Child in Control.Controls)
        {
            // The static Equals also matches null against null and compares boxed values by value.
            // The state is flipped, not set, so two calls restore it.
            if (Equals(Child.Tag, Tag))
                Child.Enabled = !Child.Enabled;
            // Recursion also covers children of a control that matched and was just toggled.
            if (Child.Controls.Count > 0)
                dxToggleEnabledByTag(Child, Tag);
        }
    }
    #endregion

    #region Form-Einbettung
    /// <summary>
    /// Bettet ein Form rahmenlos und füllend in eine neue TabPage des PageControls ein.
    /// </summary>
    /// <param name="AForm">Einzubettendes Form.</param>
    /// <param name="APageControl">Ziel-PageControl.</param>
    /// <returns>Index des neuen TabPage.</returns>
    public static int EmbedFormToPageControl(Form AForm, TabControl APageControl)
    {
        AForm.FormBorderStyle = FormBorderStyle.None;
        var TabPage = new TabPage();
        APageControl.TabPages.Add(TabPage);
        // TopLevel must be false before Parent is set, because WinForms rejects a top-level form
        // as a child.
        AForm.TopLevel = false;
        AForm.Parent = TabPage;
        AForm.Dock = DockStyle.Fill;
        AForm.Visible = true;
        return APageControl.TabPages.IndexOf(TabPage);
    }
    #endregion

    #region Canvas clipping
    /// <summary>
    /// <para>Clipping eines <c>Graphics</c>-Objekts auf eine gegebene Region.</para>
    /// <para>Falls <paramref name="VisibleRegion"/> angegeben, wird nur die Schnittmenge mit <paramref name="ClipRect"/> gesetzt.</para>
    /// </summary>
    public static void ClipCanvas(Graphics Canvas, Rectangle ClipRect, Region? VisibleRegion = null)
    {
        using Region newRgn = new Region(ClipRect);
        if (VisibleRegion != null)
            newRgn.Intersect(VisibleRegion);
        // The clip is replaced, not intersected with any earlier clip. Without VisibleRegion it is
        // exactly ClipRect.
        Canvas.Clip = newRgn;
    }
    #endregion

    #region Helfer für ImageList
    /// <summary>
    /// Zerlegt eine Streifen-Grafik in quadratische Einzelbilder und füllt damit die ImageList.
    /// </summary>
    /// <remarks>
    /// Die Pixel-Konvertierung erfolgt über <c>Bitmap.GetPixel</c>/<c>SetPixel</c>;
    /// die Transparenzfarbe ist die Farbe des Pixels links oben.
    /// </remarks>
    /// <param name="lImages">Quell-Bitmap mit den Bildstreifen (Breite = Höhe × Anzahl).</param>
    /// <param name="IL">Ziel-ImageList — wird geleert und neu befüllt.</param>
    /// <param name="Grays">Original-Graustufen, die gegen Systemfarben ausgetauscht werden sollen.</param>
    /// <param name="SysGrays">Zielfarben im gleichen Index-Mapping wie <paramref name="Grays"/>.</param>
    /// <param name="ColorRemapping">
    /// Wenn <c>true</c>, wird für jedes Pixel mit einer Farbe in <paramref name="Grays"/>
    /// die entsprechende Wert in <paramref name="SysGrays"/> verwendet.
    /// </param>
    public static void ConvertImageList(Bitmap lImages,
                                        ImageList IL,
                                        Color[] Grays,
                                        Color[] SysGrays,
                                        bool ColorRemapping = true)
    {
        // The remap writes into the caller's bitmap. Array.IndexOf uses Color.Equals, which also
        // compares the named/known-color state, so Grays must hold ARGB-built colors to match
        // GetPixel results.
        if (ColorRemapping)
        {
            // Farben aus Grays gegen SysGrays tauschen
            for (int y = 0; y < lImages.Height; y++)
            {
                for (int x = 0; x < lImages.Width; x++)
                {
                    int ix = Array.IndexOf(Grays, lImages.GetPixel(x, y));
                    // Grays entries beyond the length of SysGrays are left unchanged.
                    if (ix >= 0 && ix < SysGrays.Length)
                    {
                        lImages.SetPixel(x, y, SysGrays[ix]);
                    }
                }
            }
        }

        // Height 0 would make the image size invalid and divide by zero in the loop. ImageSize
        // also rejects heights above 256.
        if (lImages.Height == 0)
            return;

        IL.Images.Clear();
        IL.ImageSize = new Size(lImages.Height, lImages.Height);
        // This is read after remapping, so a remapped corner pixel yields the remapped color.
        var trns = lImages.GetPixel(0, 0);
        IL.TransparentColor = trns;

        // Bilder streifenweise einfügen
        for (int i = 0; i < lImages.Width / lImages.Height; i++)
        {
            var rc = new Rectangle(i * lImages.Height, 0, lImages.Height, lImages.Height);
            Bitmap part = lImages.Clone(rc, lImages.PixelFormat);
            IL.Images.Add(part);
        }
    }
    #endregion
}
