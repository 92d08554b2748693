/*
 * Creates image lists and single images filled with blank 32-bit bitmaps, so callers find the
 * sizes and indexes they expect. Load takes the count and edge length from Lists, looked up by
 * name without regard to case. LoadGlyph builds a horizontal strip of frames. LoadPicture gives
 * one square picture. Both ignore their name argument. Every bitmap is a new object owned by the
 * list or the caller.
 */
using System.Drawing.Imaging;

namespace DalreTec.Base;

// Bilder der Formulare nach Namen (Delphi: <Unit>.<Komponente>). Die Bitmaps liegen nicht vor:
// es entstehen leere, transparente Platzhalter in der Größe und Anzahl, die die Aufrufer erwarten.
public static class ImageLists
{
    /// <summary>
    /// Edge length for lists without their own size and the height of glyph strips.
    /// </summary>
    private const int DefaultSize = 16;
    /// <summary>
    /// Edge length of every picture from LoadPicture.
    /// </summary>
    private const int PictureSize = 32;

    // Anzahl der Bilder (höchster verwendeter Index + 1) und Kantenlänge je Liste
    private static readonly Dictionary<string, (int Count, int Size)> Lists = new(StringComparer.OrdinalIgnoreCase)
    {
        // Kacheln des Dashboards (170x136, Bild oben): Index 0..9
        ["dalretec.application.ImageList1"] = (10, 48),
        // EditButton der Module: Index 0
        ["dalretec.module.gridview.ModuleImages"] = (1, 24),
        ["dalretec.companies.main.ModuleImages"] = (1, 24),
        ["dalretec.dispatches.main.ModuleImages"] = (1, 24),
        ["dalretec.invoices.main.ModuleImages"] = (1, 24),
        ["dalretec.issues.main.ModuleImages"] = (1, 24),
        ["dalretec.orders.main.ModuleImages"] = (1, 24),
        ["dalretec.parts.main.ModuleImages"] = (1, 24),
        ["dalretec.processes.main.ModuleImages"] = (1, 24),
        ["dalretec.releases.main.ModuleImages"] = (1, 24),
        // Grid-Bilder
        ["dalretec.companies.main.DataGridImages"] = (3, DefaultSize),
        ["dalretec.issues.main.ActionImages"] = (5, DefaultSize),
        ["dalretec.releases.main.RelationImages"] = (3, DefaultSize),
        ["dalretec.releases.main.StateImages"] = (5, DefaultSize),
        ["dalretec.processes.main.ProcessImages"] = (9, DefaultSize),
        ["dalretec.processes.dataframe.ProcessImages"] = (9, DefaultSize),
        ["dalretec.processes.selectstationdialog.ProcessImages"] = (9, DefaultSize),
        ["dalretec.parts.importer.ImageList1"] = (5, DefaultSize),
        ["dalretec.parts.quarantineinput.ImageList"] = (5, DefaultSize),
        ["dalretec.parts.quarantineinput.ButtonImages"] = (2, DefaultSize),
        ["dalretec.issues.quarantinedialog.StatusImages"] = (2, DefaultSize),
        ["dalretec.releases.importdialog.ImageList1"] = (4, DefaultSize),
        ["dalretec.module.objectframe.ImageList"] = (2, DefaultSize),
        ["dalretec.module.errorframe.ErrorImages"] = (2, DefaultSize),
        ["dalretec.module.errordialog.ErrorImages"] = (2, DefaultSize),
        ["dalretec.setup.errors.ErrorImages"] = (2, DefaultSize),
        ["dalretec.module.programdialog.ProgramImages"] = (2, DefaultSize),
        ["dalretec.setup.programframe.ProgramImages"] = (2, DefaultSize),
        ["dalretec.setup.programeditor.ButtonImages"] = (1, DefaultSize),
        // Berichtslisten: drei Bilder (ReportFrame.EnsureIcons ergänzt dahinter eigene)
        ["dalretec.reports.listframe.ImageLst"] = (3, DefaultSize),
        ["dalretec.reports.main.ImageLst"] = (3, DefaultSize),
        ["dalretec.reports.createdialog.ImageLst"] = (3, DefaultSize),
        ["unReport.ImageLst"] = (3, DefaultSize),
    };

    /// <summary>
    /// The ARGB format gives each blank bitmap an alpha channel.
    /// </summary>
    private static Bitmap Blank(int width, int height)
    {
        return new Bitmap(width, height, PixelFormat.Format32bppArgb);
    }

    public static ImageList Load(string name)
    {
        // An unknown name gives zero images at 16 px, so a caller's index into that list finds no
        // image.
        var (count, size) = Lists.TryGetValue(name, out var entry) ? entry : (0, DefaultSize);
        var list = new ImageList
        {
            ColorDepth = ColorDepth.Depth32Bit,
            ImageSize = new Size(size, size)
        };

        // Each slot gets its own bitmap of the list's size: "dalretec.application.ImageList1" gets
        // ten 48x48 images.
        for (int i = 0; i < count; i++)
            list.Images.Add(Blank(size, size));

        return list;
    }

    // Glyph für AcButton: frames gleich große Bilder nebeneinander
    public static Image LoadGlyph(string name, int frames)
    {
        // The strip is 16 px per frame, and a frame count below 1 counts as 1: 4 frames give
        // 64x16, and 0 give 16x16.
        return Blank(DefaultSize * Math.Max(frames, 1), DefaultSize);
    }

    public static Image LoadPicture(string name)
    {
        // Every picture is 32x32, whatever the name.
        return Blank(PictureSize, PictureSize);
    }
}
