/*
 * Checks the outputs of a prepared report: the preview in the designer's view-only mode, PDF
 * export, and printing on a PDF printer. Every test uses the two-page stock report from
 * ReportPrepareTests.Stock on the memory table, so the page contents are known in advance.
 * PdfPages reads a PDF back with PdfPig and joins each page's words with single spaces, and the
 * tests compare those strings.
 */
using UglyToad.PdfPig;
using Zentevik.Report;

namespace DalreTec.Tests;

public class ReportOutputTests
{
	/// <summary>
	/// A random file name in the temp folder, so each test writes its own file.
	/// </summary>
	private static string TempPdf() => Path.Combine(Path.GetTempPath(), "report_" + Guid.NewGuid().ToString("N") + ".pdf");

	private static string[] PdfPages(string AFile)
	{
		using PdfDocument pdf = PdfDocument.Open(AFile);
		return pdf.GetPages().Select(P => string.Join(" ", P.GetWords().Select(W => W.Text))).ToArray();
	}

	[Fact]
	public void ReportDesigner_in_view_only_mode_shows_the_prepared_first_page()
	{
		// wie ReportViewerForm: Bericht über eine Datei an den Designer, Vorschau nach dem Anzeigen
		string file = Path.GetTempFileName();
		// The report reaches the designer only through this file, which is deleted once it has
		// been loaded.
		ReportPrepareTests.Stock(ReportPrepareTests.STOCK_MEMORY).SaveToFile(file);
		using var form = new Form { Width = 1000, Height = 700 };
		var designer = new ReportDesigner { Dock = DockStyle.Fill };
		form.Controls.Add(designer);
		designer.ViewOnly = true;
		designer.OnClose += (_, _) => form.Close();
		designer.LoadFromFile(file);
		File.Delete(file);
		form.Show();
		// The preview is switched on after Show, and DoEvents lets it render.
		designer.Previewing = true;
		Application.DoEvents();

		Assert.True(designer.PreviewSheet.Visible && !designer.EditorSheet.Visible);
		Assert.Equal((2, 0, "Seite 1 von 2"), (designer.PreviewPageCount, designer.PreviewPageIndex, designer.PageLabel.Text));
		PreparedPage shown = designer.PreviewWorkspace.Prepared;
		Assert.Equal(new[] { "Firma A", "1", "2", "2", "3", "Summe 5", "Firma B", "3", "4", "Seite 1 von 2" }, shown.Items.Select(I => I.Text).ToArray());
		using (var picture = new Bitmap(designer.PreviewWorkspace.Width, designer.PreviewWorkspace.Height))
		{
			designer.PreviewWorkspace.DrawToBitmap(picture, new Rectangle(Point.Empty, picture.Size));
			// weißes Papier mit schwarzer Schrift auf grauem Grund
			int paper = 0, ink = 0;
			for (int X = 0; X < picture.Width; X += 2)
				for (int Y = 0; Y < picture.Height; Y += 2)
				{
					Color pixel = picture.GetPixel(X, Y);
					// Samples every fourth pixel (step 2 in x and in y). Pure white counts as
					// paper; R + G + B below 120 counts as ink.
					paper += pixel.ToArgb() == Color.White.ToArgb() ? 1 : 0;
					ink += pixel.R + pixel.G + pixel.B < 120 ? 1 : 0;
				}
			// At 96 dpi the page is about 378 x 302 px, or roughly 114,000 pixels, and a quarter
			// of that is about 28,500.
			Assert.InRange(paper, 20000, 30000);   // 100 x 80 mm bei 96 dpi, jedes vierte Pixel
			Assert.InRange(ink, 50, 1000);
		}

		designer.NextPageButton.PerformClick();
		Assert.Equal((1, "Seite 2 von 2"), (designer.PreviewPageIndex, designer.PageLabel.Text));
		// In view-only mode the back button closes; through OnClose it closes the form.
		Assert.Equal("Schließen", designer.BackButton.Text);
		designer.BackButton.PerformClick();
		Assert.False(form.Visible);
	}

	[Fact]
	public void ExportPdf_writes_all_pages_with_their_texts()
	{
		Report document = ReportPrepareTests.Stock(ReportPrepareTests.STOCK_MEMORY);
		string file = TempPdf();
		var printer = new ReportPrinter { AskFileName = false, OpenAfterExport = false, FileName = file };

		Assert.True(printer.ExportPdf(document, file));

		string[] pages = PdfPages(file);
		Assert.Equal(2, pages.Length);
		Assert.Equal("Firma A 1 2 2 3 Summe 5 Firma B 3 4 Seite 1 von 2", pages[0]);
		Assert.Equal("Firma B 4 5 Summe 9 Gesamt 14 Seite 2 von 2", pages[1]);
		using (PdfDocument pdf = PdfDocument.Open(file))
			Assert.Equal((100 / 25.4 * 72, 80 / 25.4 * 72), (pdf.GetPage(1).Width, pdf.GetPage(1).Height), new Mm());
		File.Delete(file);
	}

	[Fact]
	public void Print_on_the_PDF_printer_writes_only_the_chosen_pages()
	{
		Report document = ReportPrepareTests.Stock(ReportPrepareTests.STOCK_MEMORY);
		var printers = new List<string>();
		ReportPrinter.GetPrinters(printers);
		string file = TempPdf();
		// The last printer in the list must be the PDF printer, and IsPdf confirms this before
		// anything is printed.
		var printer = new ReportPrinter { PrinterName = printers.Last(), FileName = file, AskFileName = false, OpenAfterExport = false };
		Assert.True(printer.IsPdf);

		// "2-" is an open range from page 2 to the end, so only the second page is printed.
		printer.Pages = "2-";
		printer.Print(document);
		Assert.Equal(new[] { "Firma B 4 5 Summe 9 Gesamt 14 Seite 2 von 2" }, PdfPages(file));
		printer.Pages = "2, 1";
		printer.Print(document);
		// "2, 1" prints in the given order. The last 13 characters of each page are its page
		// footer text.
		Assert.Equal(new[] { "Seite 2 von 2", "Seite 1 von 2" }, PdfPages(file).Select(P => P.Substring(P.Length - 13)).ToArray());
		File.Delete(file);

		// A range lying wholly beyond the two pages prints nothing, so no file is written (the
		// earlier file was deleted above).
		printer.Pages = "5-9";
		printer.Print(document);
		Assert.False(File.Exists(file));
		// A malformed range throws instead of printing.
		printer.Pages = "1-x";
		Assert.Throws<ArgumentException>(() => printer.Print(document));
	}

	/// <summary>Seitenmaße in Punkt auf 0,5 pt genau</summary>
	private class Mm : IEqualityComparer<(double, double)>
	{
		public bool Equals((double, double) A, (double, double) B) => Math.Abs(A.Item1 - B.Item1) < 0.5 && Math.Abs(A.Item2 - B.Item2) < 0.5;
		/// <summary>
		/// The constant hash puts every pair in one bucket, so Equals alone decides equality.
		/// </summary>
		public int GetHashCode((double, double) A) => 0;
	}
}
