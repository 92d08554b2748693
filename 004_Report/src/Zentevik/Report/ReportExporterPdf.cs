/*
 * Writes reports or caller-drawn pages to a PDF 1.4 file that is assembled in memory. Begin_
 * resets the state and reserves objects 1 to 4 (catalog, page tree, shared resources, document
 * info). Each page is then added as a deflated content stream plus a page object, while fonts and
 * images are collected on the way. Finish fills the four fixed objects and the font objects, then
 * writes all objects with their cross-reference table. ExportPrepared draws text, shapes and scan
 * codes as vectors and rasterizes every other item, while ExportPages turns each page into a
 * single bitmap. All text is encoded as Windows-1252, and every page shares one resource
 * dictionary.
 */
using Zentevik.Controls;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace Zentevik.Report
{
  /// <summary>Exportiert Berichte und gezeichnete Seiten als PDF.</summary>
  public class ReportExporterPdf
  {
    /// <summary>
    /// Its numeric value indexes both PdfConst.PDF_QUALITY_DPI and PdfConst.PDF_QUALITY_JPEG, so
    /// one setting controls both raster resolution and JPEG quality.
    /// </summary>
    private PdfQuality FQuality = PdfQuality.pqMedium;
    private bool FEmbedFonts = false;
    /// <summary>
    /// Slot i holds the complete body of PDF object i+1 as raw bytes. A slot stays null from
    /// Reserve until Put fills it, and Finish writes the slots in list order.
    /// </summary>
    private List<byte[]> FObjects = new List<byte[]>();
    /// <summary>
    /// One entry per distinct name/bold/italic key used in the current document; Finish turns each
    /// entry into its font, descriptor and optional font-file objects.
    /// </summary>
    private List<PdfFont> FFonts = new List<PdfFont>();
    /// <summary>
    /// Accumulates "/ImN n 0 R " entries for the XObject dictionary of resources object 3, so every
    /// image is visible from every page.
    /// </summary>
    private string FImages = "";
    private int FImageCount = 0;
    /// <summary>
    /// Accumulates "n 0 R " page references, which Finish trims into the /Kids array of object 2.
    /// </summary>
    private string FPageObjects = "";
    private int FPageCount = 0;
    /// <summary>
    /// Points per millimetre, about 2.835. For example, 210 mm times PT gives 595.276 pt.
    /// </summary>
    private const double PT = 72.0 / 25.4;
    /// <summary>
    /// Upper bound on width times height of a page raster in ExportPages. At 3 bytes per pixel, the
    /// RGB copy made by AddImage alone can reach 120 MB.
    /// </summary>
    private const int MAX_PIXELS = 40000000;
    /* Tabellen-Kennungen der TrueType-Datei (big-endian) */
    private const uint TAG_TTCF = 0x74746366;
    /// <summary>
    /// Each tag is a four-byte table name read big-endian by U32, so it can be compared directly
    /// with table-directory entries. OTTO marks CFF outlines and TTCF marks a font collection.
    /// </summary>
    private const uint TAG_OTTO = 0x4F54544F;
    private const uint TAG_OS2 = 0x4F532F32;
    private const uint TAG_HEAD = 0x68656164;
    private const uint TAG_HHEA = 0x68686561;
    private const uint TAG_HMTX = 0x686D7478;
    private const uint TAG_CMAP = 0x636D6170;
    private const uint TAG_POST = 0x706F7374;
    private static readonly System.Globalization.CultureInfo Neutral = System.Globalization.CultureInfo.InvariantCulture;
    private static readonly string AnsiChars;

    /// <summary>
    /// Builds AnsiChars so that AnsiChars[c] is the Unicode character that code page 1252 assigns
    /// to byte c. Widths can then be looked up in a font's Unicode cmap for the same codes that
    /// /WinAnsiEncoding uses.
    /// </summary>
    static ReportExporterPdf()
    {
      byte[] ABytes = new byte[256];
      for (int I = 0; I <= 255; I++) ABytes[I] = (byte) I;
      AnsiChars = Encoding.GetEncoding(1252).GetString(ABytes);
    }

    public ReportExporterPdf()
    {
    }

    public PdfQuality Quality
    {
      get => FQuality; set => FQuality = value;
    }

    public bool EmbedFonts
    {
      get => FEmbedFonts; set => FEmbedFonts = value;
    }

    /// <summary>
    /// Values smaller in magnitude than 0.0005 would round to zero anyway; they are snapped to an
    /// exact 0 so the output is a plain "0". Otherwise the value has at most three decimals and a
    /// dot separator, e.g. 2.83464 gives "2.835".
    /// </summary>
    private static string Num(double AValue)
    {
      if (Math.Abs(AValue) < 0.0005)
        AValue = 0;

      return AValue.ToString("0.###", Neutral);
    }

    /// <summary>
    /// Maps each byte to the char with the same code (0 to 255), so binary data can travel through
    /// string concatenation. Bytes reverses the mapping.
    /// </summary>
    private static string Raw(byte[] ABytes)
    {
      char[] AChars = new char[ABytes.Length];
      for (int I = 0; I < ABytes.Length; I++)
        AChars[I] = (char) ABytes[I];

      return new string(AChars);
    }

    /// <summary>
    /// Keeps only the low byte of each char, so any char above 255 loses its high byte. Text is
    /// therefore passed through Win1252 or Raw before it gets here.
    /// </summary>
    private static byte[] Bytes(string ARaw)
    {
      byte[] ABytes = new byte[ARaw.Length];
      for (int I = 0; I < ARaw.Length; I++)
        ABytes[I] = (byte) ARaw[I];

      return ABytes;
    }

    /// <summary>Unicode auf Windows-1252 (mit ? für Unübersetztbares).</summary>
    private static string Win1252(string AText)
    {
      return Raw(Encoding.GetEncoding(1252).GetBytes(AText));
    }

    /// <summary>
    /// Wraps raw bytes as a PDF literal string. Parentheses and backslash are escaped and CR/LF
    /// become \r and \n, so "a(b" becomes "(a\(b)". All other bytes are copied unchanged.
    /// </summary>
    private static string PdfString(string ARaw)
    {
      StringBuilder Temp = new StringBuilder("(");
      for (int I = 0; I < ARaw.Length; I++)
      {
        string C = "" + ARaw[I];

        switch (C)
        {
          case "(":
          case ")":
          case @"\":
            Temp.Append(@"\").Append(C);
            break;

          case "\r":
            Temp.Append(@"\r");
            break;

          case "\n":
            Temp.Append(@"\n");
            break;

          default:
            Temp.Append(C);
            break;
        }
      }

      Temp.Append(")");
      return "" + Temp;
    }

    /// <summary>
    /// ZLibStream adds the zlib header and checksum that /FlateDecode expects. The compressor is
    /// opened with leaveOpen, and it must be disposed (which flushes it) before ToArray reads the
    /// memory stream.
    /// </summary>
    private static byte[] Deflate(byte[] AData)
    {
      using (var Stream = new System.IO.MemoryStream())
      {
        using (var Zip = new System.IO.Compression.ZLibStream(Stream, System.IO.Compression.CompressionLevel.Optimal, true))
          Zip.Write(AData, 0, AData.Length);

        return Stream.ToArray();
      }
    }

    /// <summary>RGB-Farbe als PDF-Operator-Parameter (0..1).</summary>
    private static string ColorOp(Color AColor_, string AOperator)
    {
      // Scales each channel to 0..1, e.g. Color (255,128,0) with "rg" gives "1 0.502 0 rg\n". "rg"
      // sets the fill colour and "RG" the stroke colour.
      return Num(AColor_.R / 255.0) + " " + Num(AColor_.G / 255.0) + " " + Num(AColor_.B / 255.0) + " " + AOperator + "\n";
    }

    /// <summary>Ein Dokument-Objekt reservieren und seine Nummer melden.</summary>
    private int Reserve()
    {
      // Returns a 1-based object number equal to the new list count. The slot stays null until Put
      // fills it, so numbers can be referenced before their content exists.
      FObjects.Add(null);
      return FObjects.Count;
    }

    /// <summary>Ein Objekt füllen (mit optionalem Stream).</summary>
    private void Put(int ANumber, string ADictionary, byte[] AStream = null, bool AWithStream = false)
    {
      // Without a stream, ADictionary is stored exactly as given, so the caller must supply the
      // complete << >> dictionary.
      if (!AWithStream)
      {
        FObjects[ANumber - 1] = Bytes(ADictionary);
        return;
      }

      if (AStream == null)
        AStream = new byte[0];

      // With a stream, the << >> and the /Length entry are added here, so callers pass only
      // entries, each starting with a space. A null stream becomes an empty one with /Length 0.
      byte[] AHead = Bytes("<<" + ADictionary + " /Length " + AStream.Length + ">>\nstream\n");
      byte[] ATail = Bytes("\nendstream");
      byte[] ABytes = new byte[AHead.Length + AStream.Length + ATail.Length];
      Array.Copy(AHead, 0, ABytes, 0, AHead.Length);

      if (AStream.Length > 0)
        Array.Copy(AStream, 0, ABytes, AHead.Length, AStream.Length);

      Array.Copy(ATail, 0, ABytes, AHead.Length + AStream.Length, ATail.Length);
      FObjects[ANumber - 1] = ABytes;
    }

    /// <summary>
    /// Must run before any other Reserve call of an export. This is what gives the catalog, page
    /// tree, resources and info objects the fixed numbers 1 to 4 that AddPage and Finish write as
    /// literals.
    /// </summary>
    private void Begin_()
    {
      FObjects.Clear();
      FFonts.Clear();
      FImages = "";
      FImageCount = 0;
      FPageObjects = "";
      FPageCount = 0;

      for (int I = 1; I <= 4; I++)
        Reserve();
    }

    /// <summary>Fertige Seite anfuegen (Seitenmasse in mm).</summary>
    private void AddPage(double AWidth, double AHeight, string AContent)
    {
      // The content stream is reserved before its page object, and both are filled at once. Page
      // size arrives in mm and is converted to points for the /MediaBox; every page points to
      // parent 2 and to shared resources 3.
      int AStreamNumber = Reserve();
      Put(AStreamNumber, @" /Filter /FlateDecode", Deflate(Bytes(AContent)), true);
      int APageNumber = Reserve();
      Put(APageNumber, "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 " + Num(AWidth * PT) + " " + Num(AHeight * PT) + "] /Resources 3 0 R /Contents " + AStreamNumber + " 0 R >>");
      FPageObjects += APageNumber + " 0 R ";
      FPageCount++;
    }

    /// <summary>Schriftart ermitteln (und bei Bedarf aufnehmen).</summary>
    private PdfFont FontFor(string AName, FontStyle AStyle)
    {
      // The key is the lower-case name plus one digit each for bold and italic, e.g. "Arial" bold
      // gives "arial|10". Underline and strikeout do not create a separate font.
      string AKey = AName.ToLower() + "|" + (((AStyle & FontStyle.Bold) != 0) ? 1 : 0) + (((AStyle & FontStyle.Italic) != 0) ? 1 : 0);

      for (int I = 0; I < FFonts.Count; I++)
      {
        if (FFonts[I].Key == AKey)
          return FFonts[I];
      }

      PdfFont AFont = new PdfFont();
      FFonts.Add(AFont);
      AFont.Key = AKey;
      AFont.Bold = (AStyle & FontStyle.Bold) != 0;
      AFont.Italic = (AStyle & FontStyle.Italic) != 0;
      // Resource names follow the order in which fonts are first used: F1, F2, and so on.
      AFont.Resource = "F" + FFonts.Count;
      // The object number is fixed now so content can refer to the font at once; Finish fills the
      // object after all pages are written.
      AFont.ObjectNumber = Reserve();
      AFont.BaseName = "";

      // Only ASCII letters and digits are kept, e.g. "Times New Roman" bold becomes
      // "TimesNewRoman,Bold". A name with none of these falls back to "Font".
      for (int I = 0; I < AName.Length; I++)
      {
        if (((AName[I] >= 'A') && (AName[I] <= 'Z')) || ((AName[I] >= 'a') && (AName[I] <= 'z')) || ((AName[I] >= '0') && (AName[I] <= '9')))
          AFont.BaseName = AFont.BaseName + AName[I];
      }

      if (AFont.BaseName == "")
        AFont.BaseName = "Font";

      if (AFont.Bold && AFont.Italic)
        AFont.BaseName += ",BoldItalic";
      else if (AFont.Bold)
        AFont.BaseName += ",Bold";
      else if (AFont.Italic)
        AFont.BaseName += ",Italic";

      /* Metrik aus der TrueType-Datei (über fontconfig), sonst aus System.Drawing (Units je em = 1000) */
      byte[] AFile = FontFile(AName, AFont.Bold, AFont.Italic);

      // Falls back to System.Drawing metrics when no file is found or the file cannot be parsed as
      // TrueType with a usable format-4 cmap.
      if ((AFile == null) || !ReadTrueType(AFont, AFile))
        ReadMetrics(AFont, AName, AStyle);

      return AFont;
    }

    /// <summary>Inhalt der Schriftdatei, die fontconfig (fc-match) für Name und Stil wählt; null ohne fontconfig oder Datei.</summary>
    private static byte[] FontFile(string AName, bool ABold, bool AItalic)
    {
      // Backslash and double quote are removed, and '-' and ':' are escaped, because fontconfig
      // patterns use them as separators. The style is then added as ":bold"/":italic".
      string APattern = AName.Replace("\\", "").Replace("\"", "").Replace("-", "\\-").Replace(":", "\\:") + (ABold ? ":bold" : "") + (AItalic ? ":italic" : "");
      string AFileName;

      try
      {
        // fc-match prints only the path of its best match, which can belong to a different family
        // than the one requested.
        var AInfo = new System.Diagnostics.ProcessStartInfo("fc-match", "-f \"%{file}\" \"" + APattern + "\"")
        {
          UseShellExecute = false,
          RedirectStandardOutput = true,
          CreateNoWindow = true
        };

        using (var AProcess = System.Diagnostics.Process.Start(AInfo))
        {
          AFileName = AProcess.StandardOutput.ReadToEnd().Trim();
          AProcess.WaitForExit();
        }

        // An empty answer or a path that does not exist gives null. Any exception, including a
        // failed process start, also gives null.
        return ((AFileName != "") && System.IO.File.Exists(AFileName)) ? System.IO.File.ReadAllBytes(AFileName) : null;
      }
      catch (Exception)
      {
        /* Kein fontconfig (Windows) oder Datei nicht lesbar */
        return null;
      }
    }

    /// <summary>
    /// Big-endian readers for font tables. An offset past the array throws, which ReadTrueType
    /// catches and treats as an unreadable file.
    /// </summary>
    private static int U16(byte[] F, int P) => (F[P] << 8) | F[P + 1];

    private static int S16(byte[] F, int P) => (short) U16(F, P);

    private static uint U32(byte[] F, int P) => ((uint) F[P] << 24) | ((uint) F[P + 1] << 16) | ((uint) F[P + 2] << 8) | F[P + 3];

    /// <summary>Glyphe eines Zeichens aus einer cmap-Tabelle im Format 4 (0 = fehlt).</summary>
    private static int Glyph(byte[] F, int ATable, char AChar)
    {
      // In format 4, segCountX2 sits at offset 6 and the end codes start at 14. Two reserved bytes
      // follow, then the start codes, deltas and range offsets, each array ASegments bytes long.
      int ASegments = U16(F, ATable + 6);
      int AEnds = ATable + 14;
      int AStarts = AEnds + ASegments + 2;
      int ADeltas = AStarts + ASegments;
      int ARanges = ADeltas + ASegments;

      for (int I = 0; I < ASegments; I += 2)
      {
        if (AChar > U16(F, AEnds + I))
          continue;

        int AStart = U16(F, AStarts + I);

        if (AChar < AStart)
          return 0;

        int ADelta = U16(F, ADeltas + I);
        int ARange = U16(F, ARanges + I);

        // With no range offset the glyph is char plus delta modulo 65536. For example, 'A' (65)
        // with delta 65507 gives (65+65507) & 0xFFFF = 36.
        if (ARange == 0)
          return (AChar + ADelta) & 0xFFFF;

        int AGlyph = U16(F, ARanges + I + ARange + 2 * (AChar - AStart));
        return (AGlyph == 0) ? 0 : ((AGlyph + ADelta) & 0xFFFF);
      }

      return 0;
    }

    /// <summary>Metrik, Breiten und (falls gewünscht und erlaubt) Einbettung aus einer TrueType-Datei; falsch, wenn sie nicht lesbar ist.</summary>
    private bool ReadTrueType(PdfFont AFont, byte[] F)
    {
      try
      {
        /* Tabellenverzeichnis (bei einer Sammlung das der ersten Schrift) */
        uint AVersion = U32(F, 0);
        // A collection header stores the offset of its first font's table directory at byte 12,
        // and that font's own version tag replaces the collection tag.
        bool ACollection = AVersion == TAG_TTCF;
        int ADirectory = ACollection ? (int) U32(F, 12) : 0;

        if (ACollection)
          AVersion = U32(F, ADirectory);

        Dictionary<uint, int> ATables = new Dictionary<uint, int>();

        // The table count is at directory+4. Records of 16 bytes start at directory+12, and each
        // record's file offset is at +8.
        for (int I = 0; I < U16(F, ADirectory + 4); I++)
          ATables[U32(F, ADirectory + 12 + I * 16)] = (int) U32(F, ADirectory + 12 + I * 16 + 8);

        // A missing required table throws KeyNotFoundException, so the method returns false.
        int AHead = ATables[TAG_HEAD];
        int AHhea = ATables[TAG_HHEA];
        int AHmtx = ATables[TAG_HMTX];
        int ACmap = ATables[TAG_CMAP];
        // Converts font units to 1/1000 em. For example, with 2048 units per em, 1854 becomes 905.
        double AScale = 1000.0 / U16(F, AHead + 18);
        int Scaled(int AValue) => (int) Math.Round(AValue * AScale);

        AFont.BoxLeft = Scaled(S16(F, AHead + 36));
        AFont.BoxBottom = Scaled(S16(F, AHead + 38));
        AFont.BoxRight = Scaled(S16(F, AHead + 40));
        AFont.BoxTop = Scaled(S16(F, AHead + 42));

        /* Zeilenmaße wie GDI: usWinAscent/usWinDescent aus OS/2, sonst hhea */
        AFont.Ascent = Scaled(S16(F, AHhea + 4));
        // The hhea descender is negative in the file, so it is negated here. Descent is kept
        // positive throughout and only made negative again in Finish.
        AFont.Descent = 0 - Scaled(S16(F, AHhea + 6));
        AFont.CapHeight = AFont.Ascent;
        bool AEmbeddable = true;

        if (ATables.TryGetValue(TAG_OS2, out int AOs2))
        {
          // usWinAscent/usWinDescent are unsigned and both positive, so they replace the hhea
          // values without any sign change.
          AFont.Ascent = Scaled(U16(F, AOs2 + 74));
          AFont.Descent = Scaled(U16(F, AOs2 + 76));

          // sCapHeight exists only from OS/2 version 2 on; older tables keep the cap height equal
          // to the ascent.
          if (U16(F, AOs2) >= 2)
            AFont.CapHeight = Scaled(S16(F, AOs2 + 88));

          /* fsType: 2 = eingeschränkte Lizenz, keine Einbettung */
          AEmbeddable = (F[AOs2 + 9] & 0xF) != 2;
        }

        // LineHeight is the baseline-to-baseline distance that WriteText uses, in 1/1000 em.
        AFont.LineHeight = AFont.Ascent + AFont.Descent;
        AFont.ItalicAngle = 0;
        AFont.UnderPos = 0 - AFont.Descent / 2;
        AFont.UnderSize = 50;
        AFont.FixedPitch = false;

        if (ATables.TryGetValue(TAG_POST, out int APost))
        {
          // italicAngle is a signed 16.16 fixed-point value. For example, 0xFFF40000 read as int
          // is -786432, which divided by 65536 gives -12 degrees.
          AFont.ItalicAngle = (int) Math.Round((int) U32(F, APost + 4) / 65536.0);
          AFont.UnderPos = Scaled(S16(F, APost + 8));
          AFont.UnderSize = Math.Max(1, Scaled(S16(F, APost + 10)));
          AFont.FixedPitch = U32(F, APost + 12) != 0;
        }

        /* Breiten über die Unicode-Zuordnung (cmap Format 4) */
        int ASubtable = -1;

        // Cmap records are 8 bytes each (platform, encoding, offset from the cmap start). The
        // first format-4 subtable that is either Unicode platform 0 or Windows platform 3,
        // encoding 1, wins.
        for (int I = 0; (I < U16(F, ACmap + 2)) && (ASubtable < 0); I++)
        {
          int APlatform = U16(F, ACmap + 4 + I * 8);
          int AEncoding = U16(F, ACmap + 4 + I * 8 + 2);
          int AOffset = ACmap + (int) U32(F, ACmap + 4 + I * 8 + 4);

          if (((APlatform == 0) || ((APlatform == 3) && (AEncoding == 1))) && (U16(F, AOffset) == 4))
            ASubtable = AOffset;
        }

        // Without such a subtable the widths cannot be mapped, so the caller falls back to
        // System.Drawing.
        if (ASubtable < 0)
          return false;

        // Glyphs at or beyond numberOfHMetrics share the last advance, hence the clamp to
        // AMetrics-1. Each hmtx entry is 4 bytes with the advance first.
        int AMetrics = U16(F, AHhea + 34);

        // Codes 32 to 255 go through AnsiChars so that each width matches the WinAnsi code written
        // in the text. An unmapped char uses glyph 0's width.
        for (int AChar = 32; AChar <= 255; AChar++)
          AFont.Widths[AChar] = Scaled(U16(F, AHmtx + 4 * Math.Min(Glyph(F, ASubtable, AnsiChars[AChar]), AMetrics - 1)));

        /* TrueType-Schrift einbetten (keine Sammlung, keine CFF-Umrisse, Einbettung erlaubt) */
        if (FEmbedFonts && !ACollection && (AVersion != TAG_OTTO) && AEmbeddable)
          AFont.Data = F;

        // Embedding happens just above, only when EmbedFonts is set, the file is neither a
        // collection nor CFF-based, and fsType does not mark it restricted. It stores the whole
        // file unchanged.
        return true;
      }
      catch (Exception)
      {
        /* Keine TrueType-Datei (z. B. Type 1) oder beschädigt */
        return false;
      }
    }

    /// <summary>Metrik und Breiten über System.Drawing, wenn keine Schriftdatei zu lesen ist (ohne Einbettung).</summary>
    private static void ReadMetrics(PdfFont AFont, string AName, FontStyle AStyle)
    {
      // Underline and strikeout are dropped, because they do not affect glyph metrics.
      FontStyle AShape = AStyle & (FontStyle.Bold | FontStyle.Italic);

      // A 1000-pixel em makes each measured width directly a value in 1/1000 em, the unit used by
      // /Widths.
      using (System.Drawing.Font AMeasure = new System.Drawing.Font(AName, 1000, AShape, GraphicsUnit.Pixel))
      using (Bitmap ABitmap = new Bitmap(1, 1))
      using (Graphics AGraphic = Graphics.FromImage(ABitmap))
      using (StringFormat AFormat = new StringFormat(StringFormat.GenericTypographic))
      {
        FontFamily AFamily = AMeasure.FontFamily;
        // Family metrics are given in design units, so they are scaled to 1000 per em in the same
        // way as ReadTrueType does.
        double AScale = 1000.0 / AFamily.GetEmHeight(AShape);
        AFont.Ascent = (int) Math.Round(AFamily.GetCellAscent(AShape) * AScale);
        AFont.Descent = (int) Math.Round(AFamily.GetCellDescent(AShape) * AScale);
        AFont.LineHeight = AFont.Ascent + AFont.Descent;
        AFont.CapHeight = AFont.Ascent;
        AFont.ItalicAngle = 0;
        AFont.UnderPos = 0 - AFont.Descent / 2;
        AFont.UnderSize = 50;
        // An empty Data array makes Finish skip embedding for this font.
        AFont.Data = new byte[0];
        // GenericTypographic removes extra padding, and MeasureTrailingSpaces keeps a lone space
        // from measuring as zero width.
        AFormat.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces;
        int AMaximum = 0;

        for (int AChar = 32; AChar <= 255; AChar++)
        {
          AFont.Widths[AChar] = (int) Math.Round(AGraphic.MeasureString(AnsiChars[AChar].ToString(), AMeasure, PointF.Empty, AFormat).Width);
          AMaximum = Math.Max(AMaximum, AFont.Widths[AChar]);
        }

        // No pitch flag is available here, so equal widths for 'i' and 'W' are taken as fixed
        // pitch. The box below is estimated from the widest char and the ascent/descent.
        AFont.FixedPitch = AFont.Widths['i'] == AFont.Widths['W'];
        AFont.BoxLeft = 0;
        AFont.BoxBottom = 0 - AFont.Descent;
        AFont.BoxRight = AMaximum;
        AFont.BoxTop = AFont.Ascent;
      }
    }

    /// <summary>Text mit Umbruch und Ausrichtung/Textblock-Ausrichtung setzen.</summary>
    private void WriteText(StringBuilder B, string AText, string AFontName, FontStyle AStyle, double ASize, Color AColor, double X, double Y, double W, double H, bool ACentered)
    {
      // Centered means horizontally centered and vertically middle; otherwise the text is
      // left/top. Word wrap is always on.
      WriteText(B, AText, AFontName, AStyle, ASize, AColor, X, Y, W, H, ACentered ? ReportAlign.alCenter : ReportAlign.alLeft, ACentered ? ReportVAlign.alMiddle : ReportVAlign.alTop, true);
    }

    private void WriteText(StringBuilder B, string AText, string AFontName, FontStyle AStyle, double ASize, Color AColor, double X, double Y, double W, double H, ReportAlign AAlign, ReportVAlign AVAlign, bool AWordWrap)
    {
      // The text is reduced to Windows-1252 bytes first, so the width measurement and the string
      // written with Tj use the same codes.
      PdfFont AFont = FontFor(AFontName, AStyle);
      string AValue = Win1252(AText);
      List<string> ALines = new List<string>();

      // Every line from ReportUtils.Lines is wrapped on its own. The do-while runs at least once,
      // so an empty line still yields one empty output line.
      foreach (string ALine_ in ReportUtils.Lines(AValue))
      {
        string ARest = ALine_;
        string ACurrent = "";

        do
        {
          // Splits at single spaces. Consecutive spaces produce empty words, so the extra spaces
          // are kept in the candidate line.
          int AShift_ = ARest.IndexOf(' ') + 1;
          string AWord;

          if (AShift_ == 0)
          {
            AWord = ARest;
            ARest = "";
          }
          else
          {
            AWord = ARest.Substring(0, AShift_ - 1);
            ARest = ARest.Substring(AShift_);
          }

          string ACandidate;

          if (ACurrent == "")
            ACandidate = AWord;
          else
            ACandidate = ACurrent + " " + AWord;

          // A line is broken only when it already holds text. A single word wider than W therefore
          // stays alone on its line and is clipped. For example, if "aa bb" fits but "aa bb cc"
          // does not, the lines are "aa bb" and "cc".
          if (AWordWrap && (ACurrent != "") && (AFont.Width(ACandidate, ASize) > W))
          {
            ALines.Add(ACurrent);
            ACurrent = AWord;
          }
          else
          {
            ACurrent = ACandidate;
          }
        }
        while (ARest != "");

        ALines.Add(ACurrent);
      }

      // Y is the box's top edge in y-up page space, so the box spans Y-H to Y. "re W n" clips to
      // it without painting, and the outer q/Q pair restores the clip.
      B.Append("q " + Num(X) + " " + Num(Y - H) + " " + Num(W) + " " + Num(H) + " re W n\n");
      B.Append(ColorOp(AColor, "rg"));

      /* Ausrichtung: obere Zeilen-Linie (PDF: y-up, H prop. abwärts) */
      double AEnd_ = H - ALines.Count * AFont.LineHeight * ASize / 1000.0;
      double ATop;

      // AEnd_ is the free height. For example, size 10, LineHeight 1150 and 3 lines use 34.5 pt,
      // so a 50 pt box leaves 15.5 and middle alignment lowers the first line by 7.75. Bottom
      // alignment clamps negatives, so overflowing text starts at the top; middle alignment does
      // not clamp.
      if (AVAlign == ReportVAlign.alMiddle)
        ATop = Y - AEnd_ / 2.0 - AFont.Ascent * ASize / 1000.0;
      else if (AVAlign == ReportVAlign.alBottom)
        ATop = Y - Math.Max(0, AEnd_) - AFont.Ascent * ASize / 1000.0;
      else
        ATop = Y - AFont.Ascent * ASize / 1000.0;

      for (int ALine_ = 0; ALine_ < ALines.Count; ALine_++)
      {
        double AX_ = AFont.Width(ALines[ALine_], ASize);
        double AStart = X;

        // Right and center alignment use the same width measurement as the wrapping step.
        if (AAlign == ReportAlign.alCenter)
          AStart = X + (W - AX_) / 2.0;
        else if (AAlign == ReportAlign.alRight)
          AStart = X + W - AX_;

        // The text matrix only translates the origin to the line's baseline start; the font size
        // is set with Tf.
        B.Append("BT /" + AFont.Resource + " " + Num(ASize) + " Tf 1 0 0 1 " + Num(AStart) + " " + Num(ATop) + " Tm " + PdfString(ALines[ALine_]) + " Tj ET\n");

        // The underline is a filled rectangle whose bottom sits at UnderPos from the baseline,
        // usually negative. It is scaled from 1/1000 em to the font size and spans the measured
        // line width.
        if ((AStyle & FontStyle.Underline) != 0)
          B.Append(Num(AStart) + " " + Num(ATop + AFont.UnderPos * ASize / 1000.0) + " " + Num(AX_) + " " + Num(AFont.UnderSize * ASize / 1000.0) + " re f\n");

        // Moves down one line height per line, in points.
        ATop -= AFont.LineHeight * ASize / 1000.0;
      }

      B.Append("Q\n");
    }

    private void WriteCode(StringBuilder B, ReportScancode ACode, string AValue, double X, double Y, double W, double H)
    {
      // ACode.Kind's numeric value indexes this array, whose order is bar, QR, matrix.
      ScancodeKind[] AKind_ = { ScancodeKind.scBar, ScancodeKind.scQR, ScancodeKind.scMatrix };
      Scancode AObject = new Scancode(AKind_[(int) ACode.Kind], AValue);

      try
      {
        /* Weisse Fläche */
        B.Append("1 g " + Num(X) + " " + Num(Y - H) + " " + Num(W) + " " + Num(H) + " re f\n");

        // An invalid value leaves the white box with a small red notice instead of modules.
        if (!AObject.Valid)
        {
          WriteText(B, "Code ungültig", "Arial", FontStyle.Regular, 8, Color.Red, X, Y, W, H, true);
          return;
        }

        double ACell, ADrop, ATop;

        // For a bar code, modules span the full width including a quiet zone on both sides, and
        // each row is H tall. 2D codes use square cells fitted to the shorter side and are
        // centered vertically.
        if (AObject.Kind == ScancodeKind.scBar)
        {
          ACell = W / (AObject.ModuleCols + 2 * AObject.QuietZone);
          ADrop = H;
          ATop = Y;
        }
        else
        {
          ACell = Math.Min(W, H) / (AObject.ModuleCols + 2 * AObject.QuietZone);
          ADrop = ACell;
          ATop = Y - (H - AObject.ModuleRows * ACell) / 2.0;
        }

        // Example: 21 columns with a quiet zone of 4 give 29 cells, so a 58 pt square has 2 pt
        // cells and the modules start 8 pt in.
        double ALeft = X + (W - AObject.ModuleCols * ACell) / 2.0;
        B.Append("0 g\n");

        for (int ARow = 0; ARow <= AObject.ModuleRows - 1; ARow++)
        {
          int ACol = 0;
          while (ACol < AObject.ModuleCols)
          {
            if (!AObject[ACol, ARow])
            {
              ACol++;
              continue;
            }

            // Consecutive dark modules in a row are merged into one rectangle, which keeps the
            // path short.
            int ASpan = ACol;

            while ((ACol < AObject.ModuleCols) && AObject[ACol, ARow])
              ACol++;

            B.Append(Num(ALeft + ASpan * ACell) + " " + Num(ATop - (ARow + 1) * ADrop) + " " + Num((ACol - ASpan) * ACell) + " " + Num(ADrop) + " re\n");
          }
        }

        // All rectangles, painted with the black set by "0 g", are filled by one operator after
        // the loop.
        B.Append("f\n");
      }
      finally
      {
        AObject.Dispose();
      }
    }

    /// <summary>Bild aufnehmen (volle Qualität als Roh-Pixel, sonst JPEG).</summary>
    private string AddImage(Bitmap ABitmap, bool ALossless)
    {
      byte[] AData;
      string AFilter, AResource;

      // The lossless path writes packed 8-bit RGB rows compressed with Flate. The other path
      // embeds the JPEG bytes unchanged as /DCTDecode.
      if (ALossless)
      {
        byte[] AOut = new byte[ABitmap.Width * ABitmap.Height * 3];
        var AImage = ABitmap.LockBits(new Rectangle(0, 0, ABitmap.Width, ABitmap.Height), System.Drawing.Imaging.ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format24bppRgb);

        try
        {
          // Stride can include row padding and can be negative, so each row is copied separately
          // from Scan0 plus Y times Stride.
          byte[] ARow = new byte[Math.Abs(AImage.Stride)];

          for (int Y = 0; Y <= ABitmap.Height - 1; Y++)
          {
            Marshal.Copy(AImage.Scan0 + Y * AImage.Stride, ARow, 0, ARow.Length);

            for (int X = 0; X <= ABitmap.Width - 1; X++)
            {
              // The locked 24-bit data is in B,G,R order in memory, so the bytes are swapped to
              // the R,G,B order that /DeviceRGB expects.
              AOut[(Y * ABitmap.Width + X) * 3] = ARow[X * 3 + 2];
              AOut[(Y * ABitmap.Width + X) * 3 + 1] = ARow[X * 3 + 1];
              AOut[(Y * ABitmap.Width + X) * 3 + 2] = ARow[X * 3];
            }
          }
        }
        finally
        {
          ABitmap.UnlockBits(AImage);
        }

        AData = Deflate(AOut);
        AFilter = "/FlateDecode";
      }
      else
      {
        using (var AJpeg = new System.IO.MemoryStream())
        {
          var ACodec = System.Drawing.Imaging.ImageCodecInfo.GetImageEncoders().First(c => c.FormatID == System.Drawing.Imaging.ImageFormat.Jpeg.Guid);
          using (System.Drawing.Imaging.EncoderParameters AParameters = new System.Drawing.Imaging.EncoderParameters(1))
          {
            AParameters.Param[0] = new System.Drawing.Imaging.EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long) PdfConst.PDF_QUALITY_JPEG[(int) FQuality]);
            ABitmap.Save(AJpeg, ACodec, AParameters);
            AData = AJpeg.ToArray();
            AFilter = "/DCTDecode";
          }
        }
      }

      // Images become XObjects named Im1, Im2 and so on, registered in the shared resources, so
      // any page can draw them.
      int ANumber = Reserve();
      Put(ANumber, " /Type /XObject /Subtype /Image /Width " + ABitmap.Width + " /Height " + ABitmap.Height + " /ColorSpace /DeviceRGB /BitsPerComponent 8 /Filter " + AFilter, AData, true);
      FImageCount++;
      AResource = "Im" + FImageCount;
      FImages += "/" + AResource + " " + ANumber + " 0 R ";
      return AResource;
    }

    /// <summary>Vorbereitetes Element gerastert als Bild einbetten.</summary>
    private void WriteRaster(StringBuilder B, PreparedItem AItem, double X, double Y, double W, double H, double AWidthMM, double AHeightMM, bool ALossless)
    {
      // The bitmap is sized from the item's mm size at the quality DPI, at least 1 pixel per side.
      // For example, 50 mm at 300 dpi is about 591 pixels.
      double ADPI_ = PdfConst.PDF_QUALITY_DPI[(int) FQuality];
      double APerMM_ = ADPI_ / 25.4;

      using (var ABitmap = new Bitmap(Math.Max(1, ReportUtils.Round(AWidthMM * APerMM_)), Math.Max(1, ReportUtils.Round(AHeightMM * APerMM_)), System.Drawing.Imaging.PixelFormat.Format24bppRgb))
      {
        using (Graphics AGraphic = Graphics.FromImage(ABitmap))
        {
          AGraphic.Clear(Color.White);
          ReportPrinter.DrawPreparedItem(AGraphic, AItem, new Rectangle(0, 0, ABitmap.Width, ABitmap.Height), APerMM_, APerMM_);
        }

        // Images are drawn into the unit square, so the cm matrix scales it to W by H and moves it
        // to the box's lower-left corner at (X, Y-H).
        B.Append("q " + Num(W) + " 0 0 " + Num(H) + " " + Num(X) + " " + Num(Y - H) + " cm /" + AddImage(ABitmap, ALossless) + " Do Q\n");
      }
    }

    public void ExportReport(Report AReport, int[] APages, string AFileName)
    {
      // The report's name becomes the document title.
      List<PreparedPage> APrepared = ReportEngine.Prepare(AReport);
      ExportPrepared(APrepared, APages, AReport.Name, AFileName);
    }

    public void ExportPages(string ATitle, ReportPaper[] APapers, ReportDrawPage ADraw, string AFileName)
    {
      Begin_();

      for (int I = 0; I < APapers.Length; I++)
      {
        /* Seite rastern: an der Qualität bemessen, mit Speicherdeckel */
        double ADPI_ = PdfConst.PDF_QUALITY_DPI[(int) FQuality];

        // Lowers the DPI by 20% per step until the page fits MAX_PIXELS. For example, A4 at 1200
        // dpi is about 139 million pixels; 960, 768 and then 614.4 dpi bring it to about 36.5
        // million.
        while (((APapers[I].Width / 25.4 * ADPI_) * (APapers[I].Height / 25.4 * ADPI_)) > MAX_PIXELS)
          ADPI_ *= 0.8;

        double APerMM_ = ADPI_ / 25.4;

        using (var ABitmap = new Bitmap(Math.Max(1, ReportUtils.Round(APapers[I].Width * APerMM_)), Math.Max(1, ReportUtils.Round(APapers[I].Height * APerMM_)), System.Drawing.Imaging.PixelFormat.Format24bppRgb))
        {
          using (Graphics AGraphic = Graphics.FromImage(ABitmap))
          {
            AGraphic.Clear(Color.White);
            ADraw(I, AGraphic, new Point(0, 0), APerMM_, APerMM_);
          }

          // Each page is one lossless image stretched over the whole page in points. The drawing
          // callback works in pixels per mm.
          AddPage(APapers[I].Width, APapers[I].Height, "q " + Num(APapers[I].Width * PT) + " 0 0 " + Num(APapers[I].Height * PT) + " 0 0 cm /" + AddImage(ABitmap, true) + " Do Q\n");
        }
      }

      Finish(ATitle, AFileName);
    }

    private void Finish(string ATitle, string AFileName)
    {
      /* Schriftartdefinitionen als Objekte */
      string AFonts = "";

      // Runs after every page, so all fonts used are known. The objects reserved here get numbers
      // after the page objects.
      for (int I = 0; I < FFonts.Count; I++)
      {
        PdfFont AFont = FFonts[I];
        StringBuilder AWidths = new StringBuilder();

        for (int AChar = 32; AChar <= 255; AChar++)
          AWidths.Append(AFont.Widths[AChar] + " ");

        string AEmbed = "";

        // The font file is deflated, and /Length1 gives its uncompressed length as /FontFile2
        // requires.
        if (AFont.Data.Length > 0)
        {
          int APackage = Reserve();
          Put(APackage, @" /Length1 " + AFont.Data.Length + " /Filter /FlateDecode", Deflate(AFont.Data), true);
          AEmbed = " /FontFile2 " + APackage + " 0 R";
        }

        // These are PDF descriptor flags: 32 is nonsymbolic, 1 is fixed pitch, 64 is italic.
        int AFlags = 32;

        if (AFont.FixedPitch)
          AFlags += 1;

        if (AFont.Italic)
          AFlags += 64;

        int AFontDescriptor = Reserve();
        // Descent is stored positive, so it is negated for the descriptor. StemV is a fixed
        // estimate based on bold.
        string ADescriptor = "<< /Type /FontDescriptor /FontName /" + AFont.BaseName + " /Flags " + AFlags + " /FontBBox [" + AFont.BoxLeft + " " + AFont.BoxBottom + " " + AFont.BoxRight + " " + AFont.BoxTop + "] /ItalicAngle " + AFont.ItalicAngle + " /Ascent " + AFont.Ascent + " /Descent " + -AFont.Descent + " /CapHeight " + AFont.CapHeight + " /StemV " + (AFont.Bold ? 120 : 80) + AEmbed + " >>";
        Put(AFontDescriptor, ADescriptor);
        // /Widths lists codes 32 to 255 in order, matching /FirstChar and /LastChar and the
        // WinAnsi codes used for measuring.
        Put(AFont.ObjectNumber, "<< /Type /Font /Subtype /TrueType /BaseFont /" + AFont.BaseName + " /FirstChar 32 /LastChar 255 /Widths [" + AWidths.ToString().Trim() + "] /Encoding /WinAnsiEncoding /FontDescriptor " + AFontDescriptor + " 0 R >>");
        AFonts += "/" + AFont.Resource + " " + AFont.ObjectNumber + " 0 R ";
      }

      /* Dokument-Grundobjekte */
      Put(1, "<< /Type /Catalog /Pages 2 0 R >>");
      // Fills the four objects reserved by Begin_ with the page count, kids, fonts and images
      // collected during the export.
      Put(2, "<< /Type /Pages /Kids [" + FPageObjects.Trim() + "] /Count " + FPageCount + " >>");
      Put(3, "<< /Font << " + AFonts + ">> /XObject << " + FImages + ">> >>");
      // CreationDate uses local time in the PDF date form D:yyyyMMddHHmmss.
      Put(4, "<< /Producer (Zentevik.Report) /Title " + PdfString(Win1252(ATitle)) + " /CreationDate (D:" + DateTime.Now.ToString("yyyyMMddHHmmss", Neutral) + ") >>");

      /* PDF zusammenbauen */
      using (var Stream = new System.IO.MemoryStream())
      {
        // Converts through Bytes, so only chars up to 255 survive as single bytes.
        void Write_(string AText)
        {
          byte[] ABytes = Bytes(AText);

          if (ABytes.Length > 0)
            Stream.Write(ABytes, 0, ABytes.Length);
        }

        try
        {
          // The second header line holds chars above 127, which mark the file as binary for
          // readers and transfer tools.
          Write_("%PDF-1.4\n%âãÏÓ\n");

          int[] AOffsets = new int[FObjects.Count];

          for (int I = 0; I < FObjects.Count; I++)
          {
            // Each xref entry must point at the "n 0 obj" line, so the position is taken before it
            // is written.
            AOffsets[I] = (int) Stream.Position;
            Write_((I + 1) + " 0 obj\n");

            byte[] ABytes = FObjects[I];

            // A slot that was reserved but never filled is written as an empty object body.
            if ((ABytes != null) && (ABytes.Length > 0))
              Stream.Write(ABytes, 0, ABytes.Length);

            Write_("\nendobj\n");
          }

          int AStartXref = (int) Stream.Position;
          // Entry 0 is the head of the free list. Every entry is exactly 20 bytes (10-digit
          // offset, generation 00000, "n", space and newline), as the xref format requires.
          Write_("xref\n0 " + (FObjects.Count + 1) + "\n0000000000 65535 f \n");

          for (int ASlot = 0; ASlot < AOffsets.Length; ASlot++)
            Write_(AOffsets[ASlot].ToString("D10", Neutral) + " 00000 n \n");

          // /Size counts object 0 as well, and startxref gives the position of the "xref" keyword.
          Write_(string.Format(Neutral, "trailer\n<< /Size {0} /Root 1 0 R /Info 4 0 R >>\nstartxref\n{1}\n%%EOF\n", FObjects.Count + 1, AStartXref));
          System.IO.File.WriteAllBytes(AFileName, Stream.ToArray());
        }
        finally
        {
          Stream.Dispose();
        }
      }

      // Frees the object bytes and font data once the file is written. The remaining state is
      // reset by the next Begin_.
      FObjects.Clear();
      FFonts.Clear();
    }

    /// <summary>Vorbereitete Seiten (Indizes ab 0, null = alle) als PDF schreiben.</summary>
    public void ExportPrepared(List<PreparedPage> APrepared, int[] APages, string ATitle, string AFileName)
    {
      // Null selects every page in order. Otherwise the indexes give both selection and order, and
      // a repeated index exports a page again.
      if (APages == null)
        APages = Enumerable.Range(0, APrepared.Count).ToArray();

      Begin_();
      StringBuilder B = new StringBuilder();

      for (int I = 0; I < APages.Length; I++)
      {
        PreparedPage APage = APrepared[APages[I]];
        // One builder is reused, so it is cleared before each page's content is collected.
        B.Clear();

        for (int A = 0; A < APage.Items.Count; A++)
        {
          PreparedItem AItem = APage.Items[A];
          ReportItem AObject = AItem.Item;
          // Item positions are mm from the top-left. Y is turned into the item's top edge in y-up
          // points by subtracting Top from the page height.
          double X = AItem.Left * PT;
          double Y = (APage.Height - AItem.Top) * PT;
          double W = AObject.Width * PT;
          // A positive prepared height, such as one changed during preparation, takes precedence
          // over the design height; the width always comes from the design.
          double H = ((AItem.Height > 0) ? AItem.Height : AObject.Height) * PT;

          if (AObject is ReportText AText)
          {
            WriteTextItem(B, AText, AItem.Text, X, Y, W, H);
            continue;
          }

          if (AObject is ReportShape AShape)
          {
            WriteShape(B, AShape, X, Y, W, H);
            continue;
          }

          if (AObject is ReportScancode ACode)
          {
            WriteCode(B, ACode, AItem.Text, X, Y, W, H);
            continue;
          }

          // Any other item type is rasterized. Charts stay lossless, and everything else is stored
          // as JPEG.
          bool ALossless = AObject is ReportChart;
          WriteRaster(B, AItem, X, Y, W, H, AObject.Width, AObject.Height, ALossless);
        }

        AddPage(APage.Width, APage.Height, B.ToString());
      }

      Finish(ATitle, AFileName);
    }

    private void WriteTextItem(StringBuilder B, ReportText AText, string AValue, double X, double Y, double W, double H)
    {
      // The fill is wrapped in q/Q so its colour does not carry over to the frame or the text.
      if (AText.Fill != Color.Empty)
      {
        B.Append("q " + ColorOp(AText.Fill, "rg") + Num(X) + " " + Num(Y - H) + " " + Num(W) + " " + Num(H) + " re f Q\n");
      }

      /* Rahmen */
      double D = 1 * PT;
      // The text is inset by 1 mm on the left and right and by 0.5 mm at the top and bottom,
      // converted to points.
      double DY = 0.5 * 72 / 25.4;

      if (AText.Frame != 0 /* ReportSides.sdNone */)
      {
        // Line cap 2 extends each stroke by half its width, so sides drawn separately meet at the
        // corners.
        B.Append("q 2 J " + Num(AText.FrameWidth * PT) + " w " + ColorOp(AText.FrameColor, "RG"));

        void Side(ReportSides ASide, double X1, double Y1, double X2, double Y2)
        {
          if ((AText.Frame & ASide) != 0)
            B.Append(Num(X1) + " " + Num(Y1) + " m " + Num(X2) + " " + Num(Y2) + " l S\n");
        }

        Side(ReportSides.sdLeft, X, Y, X, Y - H);
        Side(ReportSides.sdTop, X, Y, X + W, Y);
        Side(ReportSides.sdRight, X + W, Y, X + W, Y - H);
        Side(ReportSides.sdBottom, X, Y - H, X + W, Y - H);
        B.Append("Q\n");
      }

      // The inset box is kept at least 1 pt wide and high, even for very small items.
      WriteText(B, AValue, AText.Font.Name, AText.Font.Style, AText.Font.Size, AText.Font.Color, X + D, Y - DY, Math.Max(1, W - 2 * D), Math.Max(1, H - 2 * DY), AText.Align, AText.VAlign, AText.WordWrap);
    }

    private void WriteShape(StringBuilder B, ReportShape AShape, double X, double Y, double W, double H)
    {
      /* Form in Normkoordinaten -> In Seite */
      string P(double AX, double AY) => Num(X + AX_(AX)) + " " + Num(Y - H * AY) + " ";

      // P maps normalized shape coordinates to the page: (0,0) is the top-left and (1,1) the
      // bottom-right of the box.
      double AX_(double AValue) => W * AValue;
      StringBuilder APath = new StringBuilder();

      switch (AShape.Kind)
      {
        case ReportShapeKind.shLine:
        case ReportShapeKind.shRise:

          // A shape at most 0.11 wide or high is drawn as a straight stroke along its top or left
          // edge, whichever axis is longer.
          if ((AShape.Width <= 0.11) || (AShape.Height <= 0.11))
          {
            /* Zu flach für eine Strichstärke -> Linie über die lange Achse */
            APath.Append(P(0, 0) + "m " + ((AShape.Width >= AShape.Height) ? P(1, 0) : P(0, 1)) + "l ");
          }
          else if (AShape.Kind == ReportShapeKind.shRise)
          {
            // Rise goes from the bottom-left to the top-right; a plain line goes from the top-left
            // to the bottom-right.
            APath.Append(P(0, 1) + "m " + P(1, 0) + "l ");
          }
          else
          {
            APath.Append(P(0, 0) + "m " + P(1, 1) + "l ");
          }

          break;

        case ReportShapeKind.shTriangle:
          APath.Append(P(0.5, 0) + "m " + P(1, 1) + "l " + P(0, 1) + "l h ");
          break;

        case ReportShapeKind.shDiamond:
          APath.Append(P(0.5, 0) + "m " + P(1, 0.5) + "l " + P(0.5, 1) + "l " + P(0, 0.5) + "l h ");
          break;

        case ReportShapeKind.shRound:
        case ReportShapeKind.shEllipse:
          {
            // A rounded rectangle uses a corner radius of one eighth of the shorter side, given
            // per axis as a fraction of the box. An ellipse uses radii of 0.5, which makes the
            // straight segments zero length.
            double ARound = Math.Min(W, H) / 8;
            double ARX = (AShape.Kind == ReportShapeKind.shEllipse) ? 0.5 : (ARound / W);
            double ARY = (AShape.Kind == ReportShapeKind.shEllipse) ? 0.5 : (ARound / H);
            // Control points sit 0.4477 times the radius in from the corner, which is 0.5523 times
            // the radius along the tangent: the usual Bézier approximation of a quarter circle.
            double AC = 0.4477;
            APath.Append(P(ARX, 0) + "m " + P(1 - ARX, 0) + "l ");
            APath.Append(P(1 - ARX * AC, 0) + P(1, ARY * AC) + P(1, ARY) + "c " + P(1, 1 - ARY) + "l ");
            APath.Append(P(1, 1 - ARY * AC) + P(1 - ARX * AC, 1) + P(1 - ARX, 1) + "c " + P(ARX, 1) + "l ");
            APath.Append(P(ARX * AC, 1) + P(0, 1 - ARY * AC) + P(0, 1 - ARY) + "c " + P(0, ARY) + "l ");
            APath.Append(P(0, ARY * AC) + P(ARX * AC, 0) + P(ARX, 0) + "c h ");
            break;
          }

        default:
          APath.Append(Num(X) + " " + Num(Y - H) + " " + Num(W) + " " + Num(H) + " re ");
          break;
      }

      // Lines are never filled. ADashed actually means that the path is stroked, and it is true
      // for lines even when their width is 0.
      bool AFilled = !AShape.IsLine && AShape.Fill != Color.Empty;
      bool ADashed = AShape.IsLine || (AShape.LineWidth > 0);

      if (!AFilled && !ADashed)
        return;

      // The stroke width is kept at least 0.1 pt, so a zero-width line still shows.
      B.Append("q " + Num(Math.Max(0.1, AShape.LineWidth * PT)) + " w " + ColorOp(AShape.LineColor, "RG"));

      if (AFilled)
        B.Append(ColorOp(AShape.Fill, "rg"));

      // B fills and strokes, f only fills, and S only strokes the path.
      B.Append(APath + (AFilled ? (ADashed ? "B" : "f") : "S") + " Q\n");
    }
  }
}
