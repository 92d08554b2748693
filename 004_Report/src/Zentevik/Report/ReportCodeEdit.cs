/*
 * A syntax-colouring code editor built on a rich edit control, with a pop-up hint list, Ctrl+click
 * links and a small record for code problems. On every text change the caret's line is coloured at
 * once, and a 400 ms timer restarts; when it fires, the whole text is recoloured from the runs
 * that Hints.Classify returns. A typed character sets a flag, and the next text change then asks
 * Hints.Find for candidates and the word start, fills the list and places it under that word in
 * the editor's parent. Accepting a hint replaces the text from the word start to the caret with
 * the hint's insert text. Without Hints, colouring, hints and links all stay inactive.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Zentevik.Controls;

namespace Zentevik.Report;

/// <summary>Klappliste der Hinweise unter dem Editor. Zeigt dieselben Farben wie der Code.</summary>
public class ReportCodeList : AcListBox
{
  /// <summary>
  /// Bold copy of the editor font, used for the already typed part of each name. It also serves as
  /// a marker: OnDrawItem draws nothing until Arrange has created it.
  /// </summary>
  private Font FBold;
  /// <summary>
  /// Fixed italic font for the detail column and for the sign drawn inside the kind square.
  /// </summary>
  private Font FDetail;
  /// <summary>
  /// Pixel width of the name column, set by Arrange; the detail column of every row starts right
  /// after it, so the columns line up.
  /// </summary>
  private int FNameWidth;
  /// <summary>Anzahl bereits eingegebener Zeichen - fetter Anteil vor dem Farbenteil.</summary>
  public int MatchLength;

  /// <summary>
  /// Owner drawing at a fixed ItemHeight routes every row through OnDrawItem. Turning
  /// IntegralHeight off lets ShowHints set an exact pixel height.
  /// </summary>
  public ReportCodeList()
  {
    DrawMode = DrawMode.OwnerDrawFixed;
    BorderStyle = BorderStyle.FixedSingle;
    IntegralHeight = false;
    TabStop = false;
  }

  protected override void Dispose(bool disposing)
  {
    if (disposing)
    {
      FBold?.Dispose();
      FDetail?.Dispose();
    }
    base.Dispose(disposing);
  }

  /// <summary>
  /// Scales a pixel value for this control; every layout offset below passes through it.
  /// </summary>
  private int S(int AValue) => ReportUi.S(this, AValue);

  /// <summary>Passt Schriften an und liefert die gewünschte Breite.</summary>
  public int Arrange(Font AFont, System.Collections.Generic.List<ReportCodeHint> AHints)
  {
    // The fonts are rebuilt only when the family or size changes, and the old ones are disposed
    // first.
    if (FBold is null || !FBold.FontFamily.Equals(AFont.FontFamily) || FBold.Size != AFont.Size)
    {
      FBold?.Dispose();
      FDetail?.Dispose();
      FBold = new Font(AFont, FontStyle.Bold);
      FDetail = new Font("Segoe UI", 8.25f, FontStyle.Italic);
      Font = AFont;
    }
    // Row height is S(20), or the height of "Ag" in the font plus S(4) if that is larger.
    ItemHeight = Math.Max(S(20), TextRenderer.MeasureText("Ag", AFont).Height + S(4));
    FNameWidth = 0;
    var XDetail = 0;
    // Character count stands in for pixel width: only the eight longest names, and below only the
    // eight longest details, are measured, so the cost stays fixed for long lists.
    foreach (var H in AHints.OrderByDescending(H => H.Name.Length).Take(8))
      FNameWidth = Math.Max(FNameWidth, TextRenderer.MeasureText(H.Name, FBold, Size.Empty, FLAGS).Width);
    foreach (var H in AHints.OrderByDescending(H => H.Detail.Length).Take(8))
      XDetail = Math.Max(XDetail, TextRenderer.MeasureText(H.Detail, FDetail, Size.Empty, FLAGS).Width);
    // Desired width is margin for the square, name column, gap, detail column, right margin and
    // scroll bar. Example with S returning its input, names 80 px, details 120 px and a 17 px
    // scroll bar: 26+80+18+120+10+17 = 271.
    return S(26) + FNameWidth + S(18) + XDetail + S(10) + SystemInformation.VerticalScrollBarWidth;
  }

  protected override void OnDrawItem(DrawItemEventArgs e)
  {
    // Nothing is drawn for an index out of range, an item that is not a hint, or before Arrange
    // has run.
    if (e.Index < 0 || e.Index >= Items.Count || FBold is null || Items[e.Index] is not ReportCodeHint H)
      return;
    var XGraphics = e.Graphics;
    var XRectangle = e.Bounds;
    // A background with brightness below 0.5 counts as dark and selects the darker selection and
    // detail colours.
    var XDark = BackColor.GetBrightness() < 0.5f;
    var XSelected = (e.State & DrawItemState.Selected) != 0;
    using (var XBack = new SolidBrush(XSelected ? XDark ? Color.FromArgb(4, 57, 94) : Color.FromArgb(204, 228, 247) : BackColor))
      XGraphics.FillRectangle(XBack, XRectangle);
    if (XSelected)
      using (var XPen = new Pen(XDark ? Color.FromArgb(0, 122, 204) : Color.FromArgb(120, 174, 229)))
        XGraphics.DrawRectangle(XPen, XRectangle.X, XRectangle.Y, XRectangle.Width - 1, XRectangle.Height - 1);
    var XColor = ReportCodeColors.Of(H.Kind, BackColor);
    var XSquare = new Rectangle(XRectangle.X + S(5), XRectangle.Y + (XRectangle.Height - S(14)) / 2, S(15), S(14));
    // For value hints the name is tried as a colour name; a known one such as "Red" is shown as a
    // swatch in that colour. Otherwise a kind with a sign gets a square in the kind colour with
    // the sign on it, and a kind without a sign gets no square.
    var XKnown = H.Kind == ReportCodeKind.ctValue ? Color.FromName(H.Name) : Color.Empty;
    if (XKnown.IsKnownColor)
    {
      using (var XBrush = new SolidBrush(XKnown)) XGraphics.FillRectangle(XBrush, XSquare);
      using (var XPen = new Pen(Color.Gray)) XGraphics.DrawRectangle(XPen, XSquare);
    }
    else if (ReportCodeColors.SignOf(H.Kind) != "")
    {
      using (var XBrush = new SolidBrush(XColor)) XGraphics.FillRectangle(XBrush, XSquare);
      TextRenderer.DrawText(XGraphics, ReportCodeColors.SignOf(H.Kind), FDetail, XSquare, XDark ? Color.Black : Color.White, TextFormatFlags.HorizontalCenter | FLAGS);
    }
    var X = XRectangle.X + S(26);
    // The first MatchLength characters, clipped to the name length, are drawn bold, and the rest
    // follows at the measured width. Example: MatchLength 3 and name "Farbe" give bold "Far" then
    // regular "be".
    var XMatch = H.Name[..Math.Min(MatchLength, H.Name.Length)];
    if (XMatch != "")
    {
      TextRenderer.DrawText(XGraphics, XMatch, FBold, new Rectangle(X, XRectangle.Y, FNameWidth, XRectangle.Height), XColor, FLAGS);
      X += TextRenderer.MeasureText(XGraphics, XMatch, FBold, Size.Empty, FLAGS).Width;
    }
    TextRenderer.DrawText(XGraphics, H.Name[XMatch.Length..], Font, new Rectangle(X, XRectangle.Y, XRectangle.Right - X, XRectangle.Height), XColor, FLAGS);
    // The detail column starts at the same offset in every row, whatever the name width; its width
    // is kept at least 1, and an ellipsis cuts overflow.
    X = XRectangle.X + S(26) + FNameWidth + S(18);
    TextRenderer.DrawText(XGraphics, H.Detail, FDetail, new Rectangle(X, XRectangle.Y, Math.Max(1, XRectangle.Right - X - S(4)), XRectangle.Height), XDark ? Color.FromArgb(150, 150, 150) : Color.FromArgb(110, 110, 110), TextFormatFlags.EndEllipsis | FLAGS);
  }

  // Text ohne die Ersetzung von "&" durch Unterstreichung, ohne Umbruch, senkrecht mittig und ohne Rand
  const TextFormatFlags FLAGS = TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding;
}

/// <summary>Code-Editor mit Hervorhebung und Eigenschaftsliste.</summary>
public class ReportCodeEdit : AcRichEdit
{
  /// <summary>
  /// Most rows the hint list shows at once; it is also the PageDown step.
  /// </summary>
  private const int MAX_ROWS = 10;

  /// <summary>
  /// Set while ColorRange works; OnTextChanged ignores changes made during colouring, and
  /// ColorRange will not start again inside itself.
  /// </summary>
  private bool FColoring;
  /// <summary>
  /// Created hidden, moved into the editor's parent by ShowHints and disposed together with the
  /// editor.
  /// </summary>
  private readonly ReportCodeList FList = new() { Visible = false };
  /// <summary>
  /// Delays the full recolour: each text change restarts it, so it fires 400 ms after the last
  /// change.
  /// </summary>
  private readonly System.Windows.Forms.Timer FTimer = new() { Interval = 400 };
  private ReportCodeHints FHints;
  /// <summary>
  /// Set in OnKeyPress and consumed by the next OnTextChanged, which then shows hints instead of
  /// closing them.
  /// </summary>
  private bool FTyped;
  /// <summary>
  /// Start index of the word being completed, from Hints.Find. Accept replaces from here to the
  /// caret, and MatchLength is caret minus this value.
  /// </summary>
  private int FStart;

  public ReportCodeEdit()
  {
    DetectUrls = false;
    HideSelection = false;
    WordWrap = false;
    AcceptsTab = true;
    ScrollBars = RichTextBoxScrollBars.Both;
    LanguageOption = RichTextBoxLanguageOptions.UIFonts;
    BackColor = AcStyle.StyleColor(SystemColors.Window);
    ForeColor = AcStyle.StyleColor(SystemColors.WindowText);
    // Recolor stops the timer, so each tick recolours once.
    FTimer.Tick += (s, e) => Recolor();
    // Only a click on an actual row accepts; clicks on empty list space are ignored.
    FList.MouseClick += (s, e) => { if (FList.IndexFromPoint(e.Location) >= 0) Accept(); };
  }

  /// <summary>Hinweise und Quellen - ohne Liste keine Hilfe.</summary>
  public ReportCodeHints Hints
  {
    get => FHints;
    set => FHints = value;
  }

  /// <summary>Hinweise unter dem Editor.</summary>
  public ReportCodeList List => FList;

  /// <summary>Code mit Zeilenwechsel, wie er gespeichert wird.</summary>
  public string Code
  {
    // The control holds "\n" line breaks; Code returns Environment.NewLine breaks for storage, and
    // the setter recolours at once.
    get => Text.Replace("\n", Environment.NewLine);
    set
    {
      Text = value;
      Recolor();
    }
  }

  /// <summary>Ob der Feldinhalt dem gesuchten Code entspricht - Zeilenwechsel verschiedener Quellen zählen nicht.</summary>
  public bool HasCode(string ACode) => Text == ACode.Replace("\r\n", "\n").Replace('\r', '\n');

  /// <summary>Färbt den gesamten Code neu.</summary>
  public void Recolor()
  {
    FTimer.Stop();
    // Covers the whole text.
    ColorRange(0, TextLength);
  }

  private void ColorRange(int AFirst, int AEnd)
  {
    // Skipped without hints, before the window handle exists (OnHandleCreated queues a recolour
    // then), or while a colouring pass is running.
    if (FHints is null || !IsHandleCreated || FColoring)
      return;
    var XText = Text;
    // The end is clipped to the text length, and an empty or reversed range does nothing.
    AEnd = Math.Min(AEnd, XText.Length);
    if (AFirst >= AEnd)
      return;
    // Runs are computed before any selection is changed.
    var XRuns = FHints.Classify(XText, AFirst, AEnd);
    FColoring = true;
    // Redraw is switched off and the event mask cleared, so the many selections below neither
    // repaint nor raise events; the old mask is kept for the finally block.
    SendMessage(Handle, WM_SETREDRAW, IntPtr.Zero, IntPtr.Zero);
    var XMask = SendMessage(Handle, EM_SETEVENTMASK, IntPtr.Zero, IntPtr.Zero);
    Undoing(false);
    try
    {
      // Colouring works by selecting ranges, so the user's selection and scroll position are saved
      // here and restored afterwards, leaving no visible movement.
      var XSelectionStart = SelectionStart;
      var XSelectionLength = SelectionLength;
      POINT XSavedPosition = new();
      SendMessage(Handle, EM_GETSCROLLPOS, IntPtr.Zero, ref XSavedPosition);
      Select(AFirst, AEnd - AFirst);
      // The whole range is first reset to the plain text colour, so text that lost its run since
      // the last pass loses its old colour; then each run is painted.
      SelectionColor = ReportCodeColors.Of(ReportCodeKind.ctText, BackColor);
      foreach (var XRun in XRuns)
      {
        Select(XRun.Start, XRun.Length);
        SelectionColor = ReportCodeColors.Of(XRun.Kind, BackColor);
      }
      Select(XSelectionStart, XSelectionLength);
      SendMessage(Handle, EM_SETSCROLLPOS, IntPtr.Zero, ref XSavedPosition);
    }
    finally
    {
      // Restores undo, event mask and redraw in reverse order, then clears the flag and
      // invalidates, since nothing was drawn while redraw was off.
      Undoing(true);
      SendMessage(Handle, EM_SETEVENTMASK, IntPtr.Zero, XMask);
      SendMessage(Handle, WM_SETREDRAW, (IntPtr)1, IntPtr.Zero);
      FColoring = false;
      Invalidate();
    }
  }

  /// <summary>Schaltet das Rückgängigmachen vorübergehend aus - die Farben sind keine Bearbeitung.</summary>
  private void Undoing(bool AOn)
  {
    // Gets the control's OLE interface, queries it for ITextDocument and calls Undo with a special
    // count to suspend or resume undo recording. Every reference obtained is released in a finally
    // block, and COM, cast or native-library failures are swallowed, so the editor keeps working
    // without this.
    var XPointer = IntPtr.Zero;
    object XDocument = null;
    try
    {
      SendMessage(Handle, EM_GETOLEINTERFACE, IntPtr.Zero, out XPointer);
      if (XPointer == IntPtr.Zero)
        return;
      var XID = new Guid("8CC497C0-A1DF-11CE-8098-00AA0047BE5D"); // ITextDocument
      if (Marshal.QueryInterface(XPointer, ref XID, out var XDocumentPointer) != 0)
        return;
      try
      {
        XDocument = Marshal.GetObjectForIUnknown(XDocumentPointer);
        ((ITextDocument)XDocument).Undo(AOn ? -9999994 : -9999995, out _);
      }
      finally
      {
        // Releases the reference from QueryInterface; the runtime wrapper is released in the outer
        // finally.
        Marshal.Release(XDocumentPointer);
      }
    }
    catch (COMException) { }
    catch (InvalidCastException) { }
    catch (DllNotFoundException) { }        // kein user32/OLE (Linux)
    catch (EntryPointNotFoundException) { }
    finally
    {
      if (XDocument is not null)
        Marshal.ReleaseComObject(XDocument);
      if (XPointer != IntPtr.Zero)
        Marshal.Release(XPointer);
    }
  }

  // Vorderer Teil von ITextDocument bis einschließlich Undo
  [ComImport, Guid("8CC497C0-A1DF-11CE-8098-00AA0047BE5D"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
  private interface ITextDocument
  {
    /// <summary>
    /// Members are declared in vtable order up to Undo; calls go by slot position, so removing or
    /// reordering an entry would call a different method.
    /// </summary>
    void GetName(out IntPtr AName);
    void GetSelection(out IntPtr ASelection);
    void GetStoryCount(out int ACount);
    void GetStoryRanges(out IntPtr ARanges);
    void GetSaved(out int AValue);
    void SetSaved(int AValue);
    void GetDefaultTabStop(out float AValue);
    void SetDefaultTabStop(float AValue);
    void New();
    void Open(IntPtr AVar, int AFlags, int ACodePage);
    void Save(IntPtr AVar, int AFlags, int ACodePage);
    void Freeze(out int ACount);
    void Unfreeze(out int ACount);
    void BeginEditCollection();
    void EndEditCollection();
    void Undo(int ACount, out int AProp);
  }

  protected override void OnHandleCreated(EventArgs e)
  {
    base.OnHandleCreated(e);
    // Deferred until handle creation has finished, since ColorRange skipped everything while no
    // handle existed.
    BeginInvoke(new Action(Recolor));
  }

  protected override void Dispose(bool disposing)
  {
    if (disposing)
    {
      FList.Dispose();
      FTimer.Dispose();
    }
    base.Dispose(disposing);
  }

  /// <summary>Zeigt die passenden Hinweise.</summary>
  /// <param name="AForce">Auch ohne neue Eingabe zeigen.</param>
  public void ShowHints(bool AForce)
  {
    // The list closes when there is no hint source, no parent to host it, or text is selected.
    if (FHints is null || Parent is null || SelectionLength > 0)
    {
      CloseHints();
      return;
    }
    // Returns the candidates at the caret and sets FStart; AForce is true for Ctrl+Space.
    var XHints = FHints.Find(Text, SelectionStart, AForce, out FStart);
    if (XHints.Count == 0)
    {
      CloseHints();
      return;
    }
    // The list lives in the editor's parent so it can extend past the editor; positions below are
    // in the parent's client coordinates.
    if (!ReferenceEquals(FList.Parent, Parent))
      FList.Parent = Parent;
    var XWidth = FList.Arrange(Font, XHints);
    FList.MatchLength = SelectionStart - FStart;
    FList.BeginUpdate();
    FList.Items.Clear();
    FList.Items.AddRange(XHints.ToArray());
    FList.SelectedIndex = 0;
    FList.EndUpdate();
    // Width is the desired width, but at least S(200) and at most the parent width capped at
    // S(640), never below S(200). Example with S returning its input, desired 271 and parent 500:
    // min(271, 500) = 271. Height is ItemHeight times at most 10 rows, plus 2 for the border.
    FList.Size = new Size(Math.Min(Math.Max(XWidth, ReportUi.S(this, 200)), Math.Max(ReportUi.S(this, 200), Math.Min(ReportUi.S(this, 640), Parent.ClientSize.Width))), FList.ItemHeight * Math.Min(MAX_ROWS, XHints.Count) + 2);
    var XPosition = PositionOf(FStart);
    var XHeight = TextRenderer.MeasureText("Ag", Font).Height;
    // Aligned with the start of the word, clamped so the list stays inside the parent's left and
    // right edges.
    var X = Math.Max(0, Math.Min(Left + XPosition.X, Parent.ClientSize.Width - FList.Width));
    // Just below the line that holds the word.
    var Y = Top + XPosition.Y + XHeight;
    // Unten kein Platz - dann über dem Text, falls dort genug Platz ist
    if (Y + FList.Height > Parent.ClientSize.Height && Top + XPosition.Y - FList.Height >= 0)
      Y = Top + XPosition.Y - FList.Height;
    FList.Location = new Point(X, Y);
    FList.Visible = true;
    FList.BringToFront();
  }

  /// <summary>Position eines Zeichens in Koordinaten des Editors - erweitert um das Ende des Textes.</summary>
  internal Point PositionOf(int AIndex)
  {
    // Inside the text the control answers directly. At the end, the position comes from the last
    // character: after a newline it is the start of the next line, otherwise the last character's
    // position plus its measured width. Empty text gives (0, 0).
    if (AIndex < TextLength)
      return GetPositionFromCharIndex(AIndex);
    if (AIndex == 0)
      return new Point(0, 0);
    var XPosition = GetPositionFromCharIndex(AIndex - 1);
    if (Text[AIndex - 1] == '\n')
      return new Point(0, XPosition.Y + TextRenderer.MeasureText("Ag", Font).Height);
    XPosition.X += TextRenderer.MeasureText(Text[AIndex - 1].ToString(), Font, Size.Empty, TextFormatFlags.NoPadding).Width;
    return XPosition;
  }

  private void ColorLine()
  {
    if (!IsHandleCreated)
      return;
    var XText = Text;
    // Recolours only the caret's line, from just after the previous '\n' to the next '\n' or the
    // end. Example: "ab\ncd" with caret 4 gives start 3 and end 5, so "cd" is coloured.
    var XPosition = Math.Min(SelectionStart, XText.Length);
    var XStart = XPosition > 0 ? XText.LastIndexOf('\n', XPosition - 1) + 1 : 0;
    var XEnd = XText.IndexOf('\n', XPosition);
    ColorRange(XStart, XEnd < 0 ? XText.Length : XEnd);
  }

  public void CloseHints() => FList.Visible = false;

  /// <summary>Nimmt den gewählten Hinweis über.</summary>
  public void Accept()
  {
    if (!FList.Visible || FList.SelectedItem is not ReportCodeHint XHint)
      return;
    // The caret is read before the list closes. Math.Max keeps the length at zero if the caret
    // lies before FStart.
    var XEnd = SelectionStart;
    CloseHints();
    Focus();
    Select(FStart, Math.Max(0, XEnd - FStart));
    SelectedText = XHint.Insert;
    ColorLine();
  }

  protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
  {
    // Ctrl+V and Shift+Insert paste plain Unicode text only, so no rich formatting enters the
    // code.
    switch ((int)keyData)
    {
      case (int)(Keys.Control | Keys.V):
      case (int)(Keys.Shift | Keys.Insert):
        CloseHints();
        Paste(DataFormats.GetFormat(DataFormats.UnicodeText));
        return true;
      // Formatierungen der RichEdit unterbinden
      case (int)(Keys.Control | Keys.D1):
      case (int)(Keys.Control | Keys.D2):
      case (int)(Keys.Control | Keys.D5):
      case (int)(Keys.Control | Keys.B):
      case (int)(Keys.Control | Keys.E):
      case (int)(Keys.Control | Keys.I):
      case (int)(Keys.Control | Keys.J):
      case (int)(Keys.Control | Keys.L):
      case (int)(Keys.Control | Keys.R):
      case (int)(Keys.Control | Keys.U):
        return true;
      // Ctrl+Space shows the list even without new input.
      case (int)(Keys.Control | Keys.Space):
        ShowHints(true);
        return true;
    }
    if (FList.Visible)
    {
      // While the list is open, arrow and page keys move its selection, clamped to the first and
      // last row, and are consumed so the caret stays. Enter and Tab accept, Escape closes, and
      // cursor keys close the list but still move the caret.
      var XDelta = keyData switch { Keys.Up => -1, Keys.Down => 1, Keys.PageUp => -10, Keys.PageDown => MAX_ROWS, _ => 0 };
      if (XDelta != 0)
      {
        FList.SelectedIndex = ReportUtils.EnsureRange(FList.SelectedIndex + XDelta, 0, FList.Items.Count - 1);
        return true;
      }
      switch (keyData)
      {
        case Keys.Enter:
        case Keys.Tab:
          Accept();
          return true;
        case Keys.Escape:
          CloseHints();
          return true;
        case Keys.Left:
        case Keys.Right:
        case Keys.Home:
        case Keys.End:
          CloseHints();
          break;
      }
    }
    // Tab rückt mit Leerzeichen bis zum nächsten Vielfachen von vier ein
    if (keyData == Keys.Tab && !ReadOnly)
    {
      // Example: column 6 gives 4 - 6 % 4 = 2 spaces, reaching column 8; column 8 gives 4 spaces.
      // A selection is replaced by the spaces.
      var XColumn = SelectionStart - GetFirstCharIndexOfCurrentLine();
      SelectedText = new string(' ', 4 - XColumn % 4);
      return true;
    }
    return base.ProcessCmdKey(ref msg, keyData);
  }

  protected override void OnKeyPress(KeyPressEventArgs e)
  {
    base.OnKeyPress(e);
    // Keys already handled do not count, and backspace (8) counts only while the list is open, so
    // it refreshes the list.
    FTyped = !e.Handled && (e.KeyChar >= ' ' || (e.KeyChar == 8 && FList.Visible)); // Zur Hilfe auch Korrekturen zählen
  }

  protected override void OnTextChanged(EventArgs e)
  {
    if (FColoring)
      return;
    base.OnTextChanged(e);
    // The current line is coloured at once; the full recolour waits for the timer.
    ColorLine();
    FTimer.Stop();
    FTimer.Start(); // Vollständige Färbung nach einer Pause
    if (FTyped)
    {
      FTyped = false;
      ShowHints(false);
      return;
    }
    CloseHints();
  }

  protected override void OnMouseDown(MouseEventArgs e)
  {
    CloseHints();
    base.OnMouseDown(e);
  }

  protected override void OnMouseWheel(MouseEventArgs e)
  {
    CloseHints();
    base.OnMouseWheel(e);
  }

  protected override void OnLostFocus(EventArgs e)
  {
    base.OnLostFocus(e);
    // BeginInvoke needs a handle, so the deferred close is queued only while the editor still has
    // one.
    if (IsHandleCreated && !IsDisposed)
      // Erst nach dem Fokus-Wechsel - ist die Klappliste angeklickt worden, behält sie ihn
      BeginInvoke(new Action(() =>
      {
        if (!FList.IsDisposed && !FList.Focused)
          CloseHints();
      }));
    ClearLink();
  }

  /// <summary>Folgt einer Verknüpfung - Strg. halten und anklicken.</summary>
  public event Action<ReportCodeLink> OnLink;

  /// <summary>Springt zum Zeichen und hebt es hervor - das Ziel hält den Fokus, sonst fehlt die Markierung.</summary>
  public void Goto(int AIndex, int ALength = 0)
  {
    Select(Math.Min(AIndex, TextLength), ALength);
    ScrollToCaret();
    if (CanFocus)
      Focus();
  }

  /// <summary>Springt zu einer Stelle im Code - für Fehler, die Zeile und Spalte mitliefern.</summary>
  public void GotoLine(int ALine, int AColumn)
  {
    var XLines = Lines;
    var XIndex = 0;
    for (var XLoop = 0; XLoop < Math.Min(ALine - 1, XLines.Length); XLoop++)
      XIndex += XLines[XLoop].Length + 1;
    Goto(XIndex + Math.Max(0, AColumn - 1));
  }

  /// <summary>Verknüpfung an dieser Stelle.</summary>
  public ReportCodeLink LinkAt(Point APoint)
  {
    if (FHints is null || TextLength == 0)
      return null;
    // The character index is the one nearest the point, even past a line's end, so the bounds
    // check below keeps a link only if the point lies over its text and within one line height.
    var XLink = ReportCodeLinks.Find(FHints.Report, Text, GetCharIndexFromPosition(APoint));
    if (XLink is null)
      return null;
    var XFrom = PositionOf(XLink.Start);
    var XTo = PositionOf(XLink.Start + XLink.Length);
    return APoint.X >= XFrom.X && APoint.X <= XTo.X && APoint.Y >= XFrom.Y && APoint.Y < XFrom.Y + Font.Height + ReportUi.S(this, 4) ? XLink : null;
  }

  /// <summary>Springt zur Stelle im Code oder meldet die Verknüpfung weiter.</summary>
  public void Follow(ReportCodeLink ALink)
  {
    CloseHints();
    ClearLink();
    if (ALink.Target >= 0)
      Goto(ALink.Target, ALink.Length);
    else
      OnLink?.Invoke(ALink);
  }

  private void ClearLink() => SetLink(null);

  private void SetLink(ReportCodeLink ALink)
  {
    // Links are compared by start only: a link with the same start, or null after null, counts as
    // unchanged and causes no repaint.
    if (FLink?.Start == ALink?.Start)
      return;
    FLink = ALink;
    Invalidate();
  }

  private void UpdateLink(bool AControl)
  {
    // Used when Ctrl is pressed without mouse movement, so the current mouse position is read.
    var XPoint = PointToClient(Control.MousePosition);
    SetLink(AControl && ClientRectangle.Contains(XPoint) ? LinkAt(XPoint) : null);
  }

  protected override void OnMouseMove(MouseEventArgs e)
  {
    base.OnMouseMove(e);
    // Links show only while Ctrl alone is held; Ctrl+Shift does not count.
    SetLink(ModifierKeys == Keys.Control ? LinkAt(e.Location) : null);
  }

  protected override void OnKeyDown(KeyEventArgs e)
  {
    base.OnKeyDown(e);
    if (e.KeyCode == Keys.ControlKey)
      UpdateLink(true);
  }

  protected override void OnKeyUp(KeyEventArgs e)
  {
    base.OnKeyUp(e);
    if (e.KeyCode == Keys.ControlKey)
      ClearLink();
  }

  private ReportCodeLink FLink;

  protected override void WndProc(ref Message m)
  {
    // A Ctrl+click on a link is not passed to the control, so the caret does not move; following
    // is queued instead.
    const int WM_PAINT = 0x000F, WM_SETCURSOR = 0x0020, WM_LBUTTONDOWN = 0x0201, WM_LBUTTONDBLCLK = 0x0203, WM_RBUTTONDOWN = 0x0204;
    // Strg+Klick auf die Verknüpfung folgt ihr
    if ((m.Msg == WM_LBUTTONDOWN || m.Msg == WM_LBUTTONDBLCLK || m.Msg == WM_RBUTTONDOWN) && ModifierKeys == Keys.Control)
    {
      // LParam holds client coordinates, x in the low word and y in the high word; the short casts
      // keep negative values negative.
      var XPoint = (int)m.LParam.ToInt64();
      if (LinkAt(new Point((short)(XPoint & 0xFFFF), (short)(XPoint >> 16))) is ReportCodeLink XLink)
      {
        // Erst nach der Verarbeitung des Klicks folgen
        BeginInvoke(new Action(() => Follow(XLink)));
        return;
      }
    }
    // While a link is active the hand cursor is set, and result 1 tells Windows the cursor has
    // been handled.
    if (m.Msg == WM_SETCURSOR && FLink is not null)
    {
      Cursor.Current = Cursors.Hand;
      m.Result = (IntPtr)1;
      return;
    }
    base.WndProc(ref m);
    // The underline is drawn after the control's own painting so it lies on top, from the link's
    // start to its end position at the start line's height, one scaled pixel above the font
    // bottom.
    if (m.Msg == WM_PAINT && FLink is not null)
      using (var XGraphics = CreateGraphics())
      using (var XPen = new Pen(ForeColor, ReportUi.S(this, 1)))
      {
        var XFrom = PositionOf(FLink.Start);
        var XTo = PositionOf(FLink.Start + FLink.Length);
        var XLine = XFrom.Y + Font.Height - ReportUi.S(this, 1);
        XGraphics.DrawLine(XPen, XFrom.X, XLine, XTo.X, XLine);
      }
  }

  /// <summary>
  /// Matches the Win32 layout of two 32-bit integers for EM_GETSCROLLPOS and EM_SETSCROLLPOS.
  /// </summary>
  [StructLayout(LayoutKind.Sequential)]
  private struct POINT
  {
    public int X, Y;
  }

  /// <summary>
  /// Three overloads cover lParam passed as a plain value, as a POINT by reference and as an out
  /// pointer.
  /// </summary>
  [DllImport("user32.dll")]
  private static extern IntPtr SendMessage(IntPtr h, int msg, IntPtr w, IntPtr l);

  [DllImport("user32.dll")]
  private static extern IntPtr SendMessage(IntPtr h, int msg, IntPtr w, ref POINT l);

  [DllImport("user32.dll")]
  private static extern IntPtr SendMessage(IntPtr h, int msg, IntPtr w, out IntPtr l);

  private const int WM_SETREDRAW = 0x000B, WM_USER = 0x0400, EM_SETEVENTMASK = WM_USER + 69, EM_GETSCROLLPOS = WM_USER + 221, EM_SETSCROLLPOS = WM_USER + 222, EM_GETOLEINTERFACE = WM_USER + 60;
}

/// <summary>Ein Problem im Code - mit Zeile für den Sprung dorthin.</summary>
public class ReportCodeProblem
{
  public string Text = "";
  /// <summary>Zeile (1-basiert), 0 falls nicht lokalisierbar.</summary>
  public int Line;
  public int Column;
  public ReportElement Element;

  /// <summary>
  /// The "Zeile n:" prefix appears only when a line is known (above 0).
  /// </summary>
  public override string ToString() => Line > 0 ? $"Zeile {Line}: {Text}" : Text;
}
