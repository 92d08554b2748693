/*
 * Turns a report into printed pages or a PDF file, and renders prepared report items into pixel
 * rectangles. Print calls ReportEngine.Prepare, turns the Pages text into page indexes, and then
 * takes one of two paths. With the PDF pseudo-printer it hands the selected pages to a fresh
 * ReportExporterPdf. Otherwise it drives a PrintDocument whose QueryPageSettings and PrintPage
 * handlers share one page counter, and each page is rasterized into a bitmap at printer resolution
 * through DrawPreparedPage. Printer name, copies, duplex and the PDF options live in fields that
 * the properties and the ShowSettings dialogs change. Print and ExportPdf read them.
 */
using Zentevik.Controls;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;
using System.Linq;
using System.Windows.Forms;

namespace Zentevik.Report
{
  /// <summary>Druckt Berichte auf einem Drucker oder dem PDF-Pseudodrucker und zeichnet vorbereitete Elemente.</summary>
  public class ReportPrinter
  {
    /// <summary>Name des PDF-Pseudodruckers in der Druckerliste</summary>
    private const string PDF_PRINTER = "PDF-Datei";
    /// <summary>
    /// SaveFileDialog filter: display text and file pattern alternate, separated by '|'.
    /// </summary>
    private const string PDF_FILTER = "PDF (*.pdf)|*.pdf|Alle Dateien (*.*)|*.*";
    /// <summary>Höchstzahl der Pixel einer gerasterten Druckseite</summary>
    private const int MAX_PIXELS = 40000000;

    /// <summary>Zuordnung CodeKind -> ScancodeKind (gleiche Reihenfolge: Code 128, QR-Code, DataMatrix)</summary>
    private static readonly ScancodeKind[] CODE_KIND = { ScancodeKind.scBar, ScancodeKind.scQR, ScancodeKind.scMatrix };

    /// <summary>
    /// Compared with PDF_PRINTER by IsPdf. It can also be changed by the print dialog in
    /// ShowSettings.
    /// </summary>
    private string FPrinterName;
    private int FCopies = 1;
    /// <summary>
    /// Only parsed by PageIndexes when Print runs, so bad text throws there and not in the setter.
    /// </summary>
    private string FPages = "";
    private bool FDuplex = false;
    private bool FAskFileName = true;
    private bool FOpenAfterExport = true;
    /// <summary>
    /// Proposed as the name in the save dialog during Print, and replaced after each successful PDF
    /// write.
    /// </summary>
    private string FFileName = "";
    /// <summary>
    /// Changed only by ShowPdfSettings, and handed to every exporter that NewExporter creates.
    /// </summary>
    private PdfQuality FQuality = PdfQuality.pqMedium;
    private bool FEmbedFonts = false;
    /// <summary>
    /// Kept across calls so the print dialog and Print work on the same settings object. Print sets
    /// the printer name, copies and duplex on it again each time.
    /// </summary>
    private PrinterSettings FSettings = new PrinterSettings();

    public ReportPrinter()
    {
      // Querying the system default here means IsPdf is already true on a machine without
      // printers.
      FPrinterName = DefaultPrinter();
    }

    /// <summary>Gewählter Drucker (oder der PDF-Pseudodrucker)</summary>
    public string PrinterName
    {
      get => FPrinterName; set => FPrinterName = value;
    }

    /// <summary>Anzahl der Exemplare (1 bis 999)</summary>
    public int Copies
    {
      get => FCopies; set => FCopies = ReportUtils.EnsureRange(value, 1, 999);
    }

    /// <summary>Zu druckende Seiten, z. B. "1-3, 5"; leer für alle</summary>
    public string Pages
    {
      get => FPages; set => FPages = value;
    }

    /// <summary>Beidseitig drucken</summary>
    public bool Duplex
    {
      get => FDuplex; set => FDuplex = value;
    }

    /// <summary>Der PDF-Pseudodrucker ist gewählt</summary>
    public bool IsPdf => FPrinterName == PDF_PRINTER;

    /// <summary>Vor dem Schreiben einer PDF-Datei nach dem Namen fragen</summary>
    public bool AskFileName
    {
      get => FAskFileName; set => FAskFileName = value;
    }

    /// <summary>Die PDF-Datei nach dem Schreiben öffnen</summary>
    public bool OpenAfterExport
    {
      get => FOpenAfterExport; set => FOpenAfterExport = value;
    }

    /// <summary>Name der (zuletzt geschriebenen) PDF-Datei</summary>
    public string FileName
    {
      get => FFileName; set => FFileName = value;
    }

    /// <summary>Installierte Drucker (unter Mono die CUPS-Drucker) und zuletzt der PDF-Pseudodrucker.</summary>
    public static void GetPrinters(List<string> AList)
    {
      // The PDF pseudo-printer is appended after the installed printers, so it always comes last
      // in the list.
      foreach (string AName in PrinterSettings.InstalledPrinters)
        AList.Add(AName);

      AList.Add(PDF_PRINTER);
    }

    /// <summary>Standarddrucker des Systems; ohne Drucker der PDF-Pseudodrucker.</summary>
    public static string DefaultPrinter()
    {
      // A new PrinterSettings is bound to the system default printer. When there is none, IsValid
      // is false and the PDF pseudo-printer is used.
      PrinterSettings ASettings = new PrinterSettings();

      if (ASettings.IsValid && !string.IsNullOrEmpty(ASettings.PrinterName))
        return ASettings.PrinterName;

      return PDF_PRINTER;
    }

    /// <summary>Die Seitenangabe als Indizes (ab 0) der vorbereiteten Seiten; leer = alle Seiten.</summary>
    private int[] PageIndexes(int ACount)
    {
      // A blank or whitespace-only text selects every prepared page, 0 to ACount-1.
      if (FPages.Trim() == "")
        return Enumerable.Range(0, ACount).ToArray();

      List<int> AResult = new List<int>();

      // Example with ACount 4 and the text "1-3, 5": "1-3" adds 0, 1 and 2, while "5" is clamped
      // away, so the result is [0,1,2]. Order and duplicates are kept, so "2,2" prints page 2
      // twice. Text that is not a number throws ArgumentException.
      foreach (string APart_ in FPages.Split(',', ';'))
      {
        string APart = APart_.Trim();

        if (APart == "")
          continue;

        int AFirst, ALast;
        // Only the first dash splits. "1-2-3" leaves "2-3" as the upper bound, which fails to
        // parse and throws.
        int ADash = APart.IndexOf('-');

        if (ADash < 0)
        {
          if (!int.TryParse(APart, out AFirst))
            throw new ArgumentException($"Ungültige Seitenangabe \"{APart}\"");

          ALast = AFirst;
        }
        else
        {
          string AFrom = APart.Substring(0, ADash).Trim();
          string ATo = APart.Substring(ADash + 1).Trim();
          // An empty bound stays open: "-2" means pages 1 to 2, and "3-" means page 3 to the last
          // page.
          AFirst = 1;
          ALast = ACount;

          if (((AFrom != "") && !int.TryParse(AFrom, out AFirst)) || ((ATo != "") && !int.TryParse(ATo, out ALast)))
            throw new ArgumentException($"Ungültige Seitenangabe \"{APart}\"");
        }

        // Numbers outside 1..ACount are clipped without an error, so "7-9" on a four-page report
        // adds nothing.
        for (int I = Math.Max(1, AFirst); I <= Math.Min(ACount, ALast); I++)
          AResult.Add(I - 1);
      }

      return AResult.ToArray();
    }

    private ReportExporterPdf NewExporter()
    {
      // A new exporter per call picks up whatever quality and font embedding ShowPdfSettings last
      // stored.
      return new ReportExporterPdf { Quality = FQuality, EmbedFonts = FEmbedFonts };
    }

    /// <summary>Dateiname der PDF-Datei: erfragt (leer bei Abbruch) oder der vorgegebene.</summary>
    private string PdfFileName(string AFileName, string ATitle)
    {
      // The dialog is skipped only when asking is off and a name is given. Otherwise it opens
      // preset with that name, or with the report title plus ".pdf".
      if (!FAskFileName && (AFileName != ""))
        return AFileName;

      using (SaveFileDialog ADialog = new SaveFileDialog { Filter = PDF_FILTER, DefaultExt = "pdf", OverwritePrompt = true })
      {
        ADialog.FileName = (AFileName != "") ? AFileName : ATitle + ".pdf";

        // Cancelling returns "", which ExportPdf and Print treat as an abort.
        if (ADialog.ShowDialog() != DialogResult.OK)
          return "";

        return ADialog.FileName;
      }
    }

    /// <summary>Geschriebene PDF-Datei mit dem zugeordneten Programm öffnen.</summary>
    private void OpenFile(string AFileName)
    {
      if (!FOpenAfterExport)
        return;

      try
      {
        // UseShellExecute lets the operating system pick the program associated with PDF files.
        // Win32Exception is raised when it finds none.
        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(AFileName) { UseShellExecute = true });
      }
      catch (System.ComponentModel.Win32Exception)
      {
        /* Kein Programm für PDF zugeordnet */
        MessageBox.Show("Die PDF-Datei wurde gespeichert:\n" + AFileName, "PDF", MessageBoxButtons.OK, MessageBoxIcon.Information);
      }
    }

    /// <summary>Ganzen Bericht als PDF-Datei schreiben; falsch, wenn die Dateiauswahl abgebrochen wurde.</summary>
    public bool ExportPdf(Report AReport, string AFileName)
    {
      // Unlike Print, this path uses no page selection and does not run ReportEngine.Prepare
      // itself.
      string AFile = PdfFileName(AFileName, AReport.Name);

      if (AFile == "")
        return false;

      NewExporter().ExportReport(AReport, null, AFile);
      // The file name is stored only after a successful write. A cancelled dialog leaves the
      // previous name in place.
      FFileName = AFile;
      OpenFile(AFile);
      return true;
    }

    /// <summary>Bericht vorbereiten und die gewählten Seiten drucken (beim PDF-Pseudodrucker als Datei).</summary>
    public void Print(Report AReport)
    {
      // Preparation runs before the page text is parsed. An invalid Pages text therefore throws
      // only after the report has been prepared, but before anything is printed.
      List<PreparedPage> APrepared = ReportEngine.Prepare(AReport);
      int[] AIndexes = PageIndexes(APrepared.Count);

      // An empty selection prints nothing. This also guarantees AIndexes[0] exists for the page
      // handlers below.
      if (AIndexes.Length == 0)
        return;

      if (IsPdf)
      {
        string AFile = PdfFileName(FFileName, AReport.Name);

        if (AFile == "")
          return;

        NewExporter().ExportPrepared(APrepared, AIndexes, AReport.Name, AFile);
        FFileName = AFile;
        OpenFile(AFile);
        return;
      }

      using (PrintDocument ADocument = new PrintDocument())
      {
        ADocument.DocumentName = AReport.Name;
        // The document uses FSettings, so choices from the print dialog carry over, but
        // FPrinterName overrides its printer name.
        ADocument.PrinterSettings = FSettings;
        ADocument.PrinterSettings.PrinterName = FPrinterName;

        // IsValid turns false when no installed printer has this name, so the error comes before
        // any page is sent.
        if (!ADocument.PrinterSettings.IsValid)
          throw new InvalidOperationException($"Drucker \"{FPrinterName}\" nicht gefunden");

        ADocument.PrinterSettings.Copies = (short) FCopies;
        // Duplex is requested only when the printer supports it. Vertical flips along the long
        // edge of a portrait page.
        ADocument.PrinterSettings.Duplex = (FDuplex && ADocument.PrinterSettings.CanDuplex) ? System.Drawing.Printing.Duplex.Vertical : System.Drawing.Printing.Duplex.Simplex;
        // Shared by both handlers: QueryPageSettings reads the page that is about to print, and
        // PrintPage renders it and then advances the counter. Both rely on QueryPageSettings
        // firing before PrintPage for each page.
        int ANext = 0;

        ADocument.QueryPageSettings += (ASender, AEvent) =>
        {
          PreparedPage APage = APrepared[AIndexes[ANext]];
          // Paper sizes are described upright, so a wide page swaps its sides. A 297 x 210 mm page
          // becomes landscape on 210 x 297 mm paper.
          bool ALandscape = APage.Width > APage.Height;
          AEvent.PageSettings.Landscape = ALandscape;
          AEvent.PageSettings.PaperSize = PaperFor(ADocument.PrinterSettings, ALandscape ? APage.Height : APage.Width, ALandscape ? APage.Width : APage.Height);
          // Zero margins, because item positions are measured from the paper corner and not from a
          // printable area.
          AEvent.PageSettings.Margins = new Margins(0, 0, 0, 0);
        };

        ADocument.PrintPage += (ASender, AEvent) =>
        {
          Graphics AGraphic = AEvent.Graphics;
          PreparedPage APage = APrepared[AIndexes[ANext]];
          // Pixel units make the printer's DpiX and DpiY the factor from inches to device units.
          AGraphic.PageUnit = GraphicsUnit.Pixel;

          /*
           * Die Seite in der Auflösung des Druckers (mit Speicherdeckel) rastern und als Bild ausgeben:
           * libgdiplus (Mono) setzt Text auf Druckerseiten in Punkt statt in Seiteneinheiten.
           */
          double ADpiX = AGraphic.DpiX, ADpiY = AGraphic.DpiY;

          // Example for A4 at 1200 dpi: 9921 x 14031 is about 139 million pixels. After three
          // reductions to 614.4 dpi it is 5080 x 7184, about 36.5 million, and the loop stops.
          while ((APage.Width / 25.4 * ADpiX) * (APage.Height / 25.4 * ADpiY) > MAX_PIXELS)
          {
            ADpiX *= 0.8;
            ADpiY *= 0.8;
          }

          // Math.Max(1, ...) keeps the bitmap at least one pixel wide and high even for a
          // zero-sized page.
          using (Bitmap ABitmap = new Bitmap(Math.Max(1, ReportUtils.Round(APage.Width / 25.4 * ADpiX)), Math.Max(1, ReportUtils.Round(APage.Height / 25.4 * ADpiY)), System.Drawing.Imaging.PixelFormat.Format24bppRgb))
          {
            using (Graphics ACanvas = Graphics.FromImage(ABitmap))
            {
              ACanvas.Clear(Color.White);
              // Pixels per millimetre are the reduced dots per inch divided by 25.4, with the page
              // corner at the bitmap origin.
              DrawPreparedPage(ACanvas, APage, Point.Empty, ADpiX / 25.4, ADpiY / 25.4);
            }

            /* Der Ursprung liegt am bedruckbaren Bereich: auf die Papierkante zurückschieben */
            AGraphic.TranslateTransform((float) (0 - AEvent.PageSettings.HardMarginX * AGraphic.DpiX / 100.0), (float) (0 - AEvent.PageSettings.HardMarginY * AGraphic.DpiY / 100.0));
            // The bitmap is stretched to the page size at the printer's real resolution, so a
            // reduced raster only lowers sharpness, not the printed size.
            AGraphic.DrawImage(ABitmap, new RectangleF(0, 0, (float) (APage.Width / 25.4 * AGraphic.DpiX), (float) (APage.Height / 25.4 * AGraphic.DpiY)));
          }

          ANext++;
          // Printing stops after the last selected index has been rendered.
          AEvent.HasMorePages = ANext < AIndexes.Length;
        };

        ADocument.Print();
      }
    }

    /// <summary>Papierformat des Druckers zu den Maßen (mm, hochkant), sonst ein eigenes Format.</summary>
    private static System.Drawing.Printing.PaperSize PaperFor(PrinterSettings ASettings, double AWidth, double AHeight)
    {
      // PaperSize works in hundredths of an inch. A4 gives 210/25.4*100 = 827 and 297/25.4*100 =
      // 1169.
      int AWide = ReportUtils.Round(AWidth / 25.4 * 100);
      int AHigh = ReportUtils.Round(AHeight / 25.4 * 100);

      foreach (System.Drawing.Printing.PaperSize APaper in ASettings.PaperSizes)
      {
        // A tolerance of 4 hundredths (about 1 mm) absorbs rounding in the printer's sizes. The
        // first match in the printer's list wins.
        if ((Math.Abs(APaper.Width - AWide) <= 4) && (Math.Abs(APaper.Height - AHigh) <= 4))
          return APaper;
      }

      // With no match, a custom size with these exact dimensions is used instead.
      return new System.Drawing.Printing.PaperSize("Bericht", AWide, AHigh);
    }

    /// <summary>PDF-Qualität und Einbettung für den PDF-Pseudodrucker, sonst der Druckdialog des Druckers.</summary>
    public void ShowSettings()
    {
      if (IsPdf)
      {
        ShowPdfSettings();
        return;
      }

      // The dialog opens on the current printer and copies. Page choice is disabled because Pages
      // handles it.
      FSettings.PrinterName = FPrinterName;
      FSettings.Copies = (short) FCopies;

      using (PrintDialog ADialog = new PrintDialog { PrinterSettings = FSettings, AllowSomePages = false, AllowSelection = false, UseEXDialog = true })
      {
        if (ADialog.ShowDialog() != DialogResult.OK)
          return;

        // The fields are read back only after OK. The Default duplex mode counts as single-sided.
        FPrinterName = FSettings.PrinterName;
        FCopies = ReportUtils.EnsureRange((int) FSettings.Copies, 1, 999);
        FDuplex = FSettings.Duplex != System.Drawing.Printing.Duplex.Simplex && FSettings.Duplex != System.Drawing.Printing.Duplex.Default;
      }
    }

    private void ShowPdfSettings()
    {
      using (Form AForm = new Form())
      {
        AForm.Text = "PDF-Einstellungen";
        AForm.FormBorderStyle = FormBorderStyle.FixedDialog;
        AForm.StartPosition = FormStartPosition.CenterParent;
        AForm.MinimizeBox = false;
        AForm.MaximizeBox = false;
        AForm.ShowInTaskbar = false;
        AForm.AutoScaleMode = AutoScaleMode.Font;
        AForm.ClientSize = new Size(300, 118);

        Label ALabel = new Label { Parent = AForm, Text = "Bildqualität:", AutoSize = true, Location = new Point(12, 17) };
        ComboBox AQuality = new ComboBox { Parent = AForm, DropDownStyle = ComboBoxStyle.DropDownList, Bounds = new Rectangle(110, 12, 178, 23) };

        // Items are added in the order of PDF_QUALITY_NAME, so the selected index casts straight
        // to PdfQuality and back.
        for (int I = 0; I < PdfConst.PDF_QUALITY_NAME.Length; I++)
          AQuality.Items.Add(PdfConst.PDF_QUALITY_NAME[I] + " (" + PdfConst.PDF_QUALITY_DPI[I] + " dpi)");

        AQuality.SelectedIndex = (int) FQuality;
        CheckBox AEmbed = new CheckBox { Parent = AForm, Text = "Schriften einbetten", Checked = FEmbedFonts, AutoSize = true, Location = new Point(110, 44) };
        Button AOk = new Button { Parent = AForm, Text = "OK", DialogResult = DialogResult.OK, Bounds = new Rectangle(132, 80, 75, 25) };
        Button ACancel = new Button { Parent = AForm, Text = "Abbrechen", DialogResult = DialogResult.Cancel, Bounds = new Rectangle(213, 80, 75, 25) };
        AForm.AcceptButton = AOk;
        AForm.CancelButton = ACancel;

        if (AForm.ShowDialog() != DialogResult.OK)
          return;

        // Only OK stores the choice. Cancel or closing the window keeps the previous quality and
        // embedding.
        FQuality = (PdfQuality) AQuality.SelectedIndex;
        FEmbedFonts = AEmbed.Checked;
      }
    }

    /// <summary>Alle Elemente einer vorbereiteten Seite zeichnen; AOrigin ist die Papierecke in Pixeln.</summary>
    internal static void DrawPreparedPage(Graphics AGraphic, PreparedPage APage, Point AOrigin, double APxX, double APxY)
    {
      for (int I = 0; I < APage.Items.Count; I++)
      {
        PreparedItem AItem = APage.Items[I];
        // A positive prepared height overrides the template height, while the width always comes
        // from the template item.
        double AHeight = (AItem.Height > 0) ? AItem.Height : AItem.Item.Height;
        int ALeft = AOrigin.X + ReportUtils.Round(AItem.Left * APxX);
        int ATop = AOrigin.Y + ReportUtils.Round(AItem.Top * APxY);
        // Each edge is rounded separately instead of the width, so items that touch in millimetres
        // also touch in pixels. For example, Left 10 mm and width 20 mm at 11.811 px/mm give 118
        // to 354.
        Rectangle ABox = Rectangle.FromLTRB(ALeft, ATop, AOrigin.X + ReportUtils.Round((AItem.Left + AItem.Item.Width) * APxX), AOrigin.Y + ReportUtils.Round((AItem.Top + AHeight) * APxY));
        DrawPreparedItem(AGraphic, AItem, ABox, APxX, APxY);
      }
    }

    /// <summary>
    /// Ein vorbereitetes Element in das Pixel-Rechteck ABox zeichnen (Vorschau, Druck und PDF-Raster);
    /// APxX/APxY sind die Pixel je mm.
    /// </summary>
    public static void DrawPreparedItem(Graphics AGraphic, PreparedItem AItem, Rectangle ABox, double APxX, double APxY)
    {
      // Only boxes without both width and height are skipped. A zero-width box, such as a vertical
      // line, is still drawn.
      if ((ABox.Width <= 0) && (ABox.Height <= 0))
        return;

      // Item types not listed here draw nothing.
      switch (AItem.Item)
      {
        case ReportText AText:
          DrawText(AGraphic, AText, AItem.Text, ABox, APxX, APxY);
          break;

        case ReportShape AShape:
          DrawShape(AGraphic, AShape, ABox, APxX);
          break;

        case ReportImage AImage:
          DrawImage(AGraphic, AImage, ABox);
          break;

        case ReportScancode ACode:
          DrawCode(AGraphic, ACode, AItem.Text, ABox, APxY);
          break;

        case ReportChart AChart:
          DrawChart(AGraphic, AChart, AItem.Text, AItem.Title, ABox, APxY);
          break;
      }
    }

    private static void DrawText(Graphics AGraphic, ReportText AText, string AValue, Rectangle ABox, double APxX, double APxY)
    {
      if (AText.Fill != Color.Empty)
      {
        using (SolidBrush ABrush = new SolidBrush(AText.Fill))
          AGraphic.FillRectangle(ABrush, ABox);
      }

      if (AText.Frame != ReportSides.sdNone)
      {
        // The pen is at least one pixel wide. Square caps extend each line end so corners of
        // adjacent sides meet.
        using (Pen APen = new Pen(AText.FrameColor, (float) Math.Max(1, AText.FrameWidth * APxX)))
        {
          APen.StartCap = LineCap.Square;
          APen.EndCap = LineCap.Square;

          if ((AText.Frame & ReportSides.sdLeft) != 0)
            AGraphic.DrawLine(APen, ABox.Left, ABox.Top, ABox.Left, ABox.Bottom);

          if ((AText.Frame & ReportSides.sdTop) != 0)
            AGraphic.DrawLine(APen, ABox.Left, ABox.Top, ABox.Right, ABox.Top);

          if ((AText.Frame & ReportSides.sdRight) != 0)
            AGraphic.DrawLine(APen, ABox.Right, ABox.Top, ABox.Right, ABox.Bottom);

          if ((AText.Frame & ReportSides.sdBottom) != 0)
            AGraphic.DrawLine(APen, ABox.Left, ABox.Bottom, ABox.Right, ABox.Bottom);
        }
      }

      /* Innenrand wie im PDF: links/rechts TEXT_PADDING_X, oben/unten TEXT_PADDING_Y */
      int APadX = ReportUtils.Round(ReportElementsConst.TEXT_PADDING_X * APxX);
      int APadY = ReportUtils.Round(ReportElementsConst.TEXT_PADDING_Y * APxY);
      // The inner rectangle stays at least one pixel wide and high even when the padding exceeds
      // the box.
      Rectangle AInner = Rectangle.FromLTRB(ABox.Left + APadX, ABox.Top + APadY, Math.Max(ABox.Left + APadX + 1, ABox.Right - APadX), Math.Max(ABox.Top + APadY + 1, ABox.Bottom - APadY));
      // Points become pixels via millimetres: 10 pt is 10*25.4/72 = 3.53 mm, which is 41.7 px at
      // 300 dpi.
      ReportTextLayout.Draw(AGraphic, AValue, AText, ABox, AInner, AText.Font.Size * 25.4 / 72 * APxY);
    }

    private static void DrawShape(Graphics AGraphic, ReportShape AShape, Rectangle ABox, double APxX)
    {
      float X = ABox.Left, Y = ABox.Top, W = ABox.Width, H = ABox.Height;
      // Maps fractions of the box to points, so P(1, 1) is the bottom-right corner.
      PointF P(double AX, double AY) => new PointF((float) (X + W * AX), (float) (Y + H * AY));

      using (GraphicsPath APath = new GraphicsPath())
      {
        switch (AShape.Kind)
        {
          case ReportShapeKind.shLine:
          case ReportShapeKind.shRise:

            // When either side is 0.11 mm or less, the line runs along the top or left edge,
            // whichever is the longer side. Otherwise shRise goes from bottom-left to top-right
            // and shLine from top-left to bottom-right.
            if ((AShape.Width <= 0.11) || (AShape.Height <= 0.11))
              APath.AddLine(P(0, 0), (AShape.Width >= AShape.Height) ? P(1, 0) : P(0, 1));
            else if (AShape.Kind == ReportShapeKind.shRise)
              APath.AddLine(P(0, 1), P(1, 0));
            else
              APath.AddLine(P(0, 0), P(1, 1));

            break;

          case ReportShapeKind.shTriangle:
            APath.AddPolygon(new[] { P(0.5, 0), P(1, 1), P(0, 1) });
            break;

          case ReportShapeKind.shDiamond:
            APath.AddPolygon(new[] { P(0.5, 0), P(1, 0.5), P(0.5, 1), P(0, 0.5) });
            break;

          case ReportShapeKind.shRound:
            {
              // The corner arc diameter is a quarter of the shorter side, and at least one pixel.
              float D = Math.Max(1, Math.Min(W, H) / 4);
              APath.AddArc(X, Y, D, D, 180, 90);
              APath.AddArc(X + W - D, Y, D, D, 270, 90);
              APath.AddArc(X + W - D, Y + H - D, D, D, 0, 90);
              APath.AddArc(X, Y + H - D, D, D, 90, 90);
              APath.CloseFigure();
              break;
            }

          case ReportShapeKind.shEllipse:
            APath.AddEllipse(X, Y, Math.Max(1, W), Math.Max(1, H));
            break;

          default:
            APath.AddRectangle(new RectangleF(X, Y, W, H));
            break;
        }

        // Lines are never filled. Their outline is always drawn, while other shapes get an outline
        // only when LineWidth is above 0.
        bool AFilled = !AShape.IsLine && AShape.Fill != Color.Empty;
        bool ADashed = AShape.IsLine || (AShape.LineWidth > 0);
        // Save and Restore keep anti-aliasing from leaking into the caller's Graphics.
        GraphicsState AState = AGraphic.Save();

        try
        {
          AGraphic.SmoothingMode = SmoothingMode.AntiAlias;

          if (AFilled)
          {
            using (SolidBrush ABrush = new SolidBrush(AShape.Fill))
              AGraphic.FillPath(ABrush, APath);
          }

          if (ADashed)
          {
            using (Pen APen = new Pen(AShape.LineColor, (float) Math.Max(1, AShape.LineWidth * APxX)))
              AGraphic.DrawPath(APen, APath);
          }
        }
        finally
        {
          AGraphic.Restore(AState);
        }
      }
    }

    private static void DrawImage(Graphics AGraphic, ReportImage AImage, Rectangle ABox)
    {
      // The decoded picture is cached on the item, so later calls skip decoding.
      if (!(AImage.Cache is Image))
      {
        if (AImage.Empty)
          return;

        try
        {
          using (System.IO.MemoryStream AStream = new System.IO.MemoryStream(AImage.Data))
          using (Image ASource = Image.FromStream(AStream))
            AImage.Cache = new Bitmap(ASource);
        }
        catch (ArgumentException)
        {
          /* Keine lesbaren Bilddaten */
          return;
        }
      }

      Image APicture = (Image) AImage.Cache;
      RectangleF ATarget = ABox;

      if (AImage.Proportional && (APicture.Width > 0) && (APicture.Height > 0))
      {
        // Example: a 200 x 100 box and a 400 x 400 image give scale 0.25, so the image is drawn at
        // 100 x 100 starting 50 px in from the left.
        double AScale = Math.Min((double) ABox.Width / APicture.Width, (double) ABox.Height / APicture.Height);
        float AWidth = (float) (APicture.Width * AScale);
        float AHeight = (float) (APicture.Height * AScale);
        ATarget = new RectangleF(ABox.Left + (ABox.Width - AWidth) / 2, ABox.Top + (ABox.Height - AHeight) / 2, AWidth, AHeight);
      }

      GraphicsState AState = AGraphic.Save();

      try
      {
        AGraphic.InterpolationMode = InterpolationMode.HighQualityBicubic;
        AGraphic.PixelOffsetMode = PixelOffsetMode.Half;
        AGraphic.DrawImage(APicture, ATarget);
      }
      finally
      {
        AGraphic.Restore(AState);
      }
    }

    private static void DrawCode(Graphics AGraphic, ReportScancode ACode, string AValue, Rectangle ABox, double APxY)
    {
      using (Scancode AObject = new Scancode(CODE_KIND[(int) ACode.Kind], AValue))
      {
        /* Weisse Fläche */
        AGraphic.FillRectangle(Brushes.White, ABox);

        if (!AObject.Valid)
        {
          // An invalid value leaves a white box with a red 8 pt notice instead of a code.
          using (Font AFont = new Font("Arial", (float) Math.Max(1, 8 * 25.4 / 72 * APxY), GraphicsUnit.Pixel))
          using (StringFormat AFormat = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
            AGraphic.DrawString("Code ungültig", AFont, Brushes.Red, ABox, AFormat);

          return;
        }

        double W = ABox.Width, H = ABox.Height;
        double ACell, ADrop, ATop;

        if (AObject.Kind == ScancodeKind.scBar)
        {
          // A bar code fills the box height, and its module width comes from the box width
          // including a quiet zone on each side.
          ACell = W / (AObject.ModuleCols + 2 * AObject.QuietZone);
          ADrop = H;
          ATop = ABox.Top;
        }
        else
        {
          // Two-dimensional codes use square cells sized from the shorter side, centred
          // vertically.
          ACell = Math.Min(W, H) / (AObject.ModuleCols + 2 * AObject.QuietZone);
          ADrop = ACell;
          ATop = ABox.Top + (H - AObject.ModuleRows * ACell) / 2.0;
        }

        // Example: 100 columns, a quiet zone of 10 and W = 600 give cell 5 and offset (600-500)/2
        // = 50, which is exactly the quiet zone.
        double ALeft = ABox.Left + (W - AObject.ModuleCols * ACell) / 2.0;
        GraphicsState AState = AGraphic.Save();

        try
        {
          AGraphic.SmoothingMode = SmoothingMode.None;
          AGraphic.PixelOffsetMode = PixelOffsetMode.Half;

          for (int ARow = 0; ARow < AObject.ModuleRows; ARow++)
          {
            int ACol = 0;

            while (ACol < AObject.ModuleCols)
            {
              if (!AObject[ACol, ARow])
              {
                ACol++;
                continue;
              }

              // A run of adjacent dark modules is filled as one rectangle, so no seams appear
              // between neighbouring cells.
              int ASpan = ACol;

              while ((ACol < AObject.ModuleCols) && AObject[ACol, ARow])
                ACol++;

              AGraphic.FillRectangle(Brushes.Black, (float) (ALeft + ASpan * ACell), (float) (ATop + ARow * ADrop), (float) ((ACol - ASpan) * ACell), (float) ADrop);
            }
          }
        }
        finally
        {
          AGraphic.Restore(AState);
        }
      }
    }

    private static void DrawChart(Graphics AGraphic, ReportChart AChart, string AValues, string ATitle, Rectangle ABox, double APxY)
    {
      using (AcChart AView = new AcChart())
      using (Font AFont = new Font("Arial", (float) Math.Max(1, 8 * 25.4 / 72 * APxY), GraphicsUnit.Pixel))
      {
        // Chart kinds other than pie and bar are drawn as line charts.
        AView.Kind = (AChart.Kind == ReportChartKind.chPie) ? AcChartKind.ckPie : (AChart.Kind == ReportChartKind.chBar) ? AcChartKind.ckBar : AcChartKind.ckLine;
        AView.Title = ATitle;
        AView.Legend = AChart.Legend;
        AView.BackColor = Color.White;
        AView.ForeColor = Color.Black;
        AView.Font = AFont;

        /* Zeilen "Reihe;Beschriftung;Wert" (Reihe und Beschriftung dürfen fehlen) */
        Dictionary<string, AcChartSeries> ASeries = new Dictionary<string, AcChartSeries>();

        foreach (string ALine in ReportUtils.Lines(AValues))
        {
          string[] AParts = ALine.Split(';');

          // Lines whose last part is not a number are skipped. The extra middle parts of lines
          // with four or more parts are ignored.
          if (!ReportUtils.ToNumber(AParts[AParts.Length - 1], out decimal AValue))
            continue;

          // With two parts, the first is the label and the series name is "". Lines "A;x;1",
          // "A;y;2" and "B;x;3" give series A with two points and series B with one.
          string AName = (AParts.Length >= 3) ? AParts[0].Trim() : "";
          string ALabel = (AParts.Length >= 2) ? AParts[AParts.Length - 2].Trim() : "";

          // Series are created in the order their names first appear.
          if (!ASeries.TryGetValue(AName, out AcChartSeries ATarget))
            ASeries[AName] = ATarget = AView.AddSeries(AName);

          if (ALabel == "")
            ATarget.Add((double) AValue);
          else
            ATarget.Add(ALabel, (double) AValue);
        }

        // The chart control is only used to draw into the given box at the given font size.
        AView.Draw(AGraphic, ABox);
      }
    }
  }
}
