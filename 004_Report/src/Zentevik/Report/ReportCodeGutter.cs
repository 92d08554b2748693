/*
 * Shows line numbers in a strip docked left of a ReportCodeEdit and marks error lines in red. The
 * constructor subscribes to the editor so that scrolling, selection and resizing only repaint,
 * while text and font changes also call Arrange to fix the width. OnPaint walks from the topmost
 * visible line downward. A mouse click selects that line in the editor. Setting Errors replaces
 * the whole set and repaints.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Zentevik.Report;

//-Der schmale Streifen links im Code-Editor, der wie in einer IDE mitzaehlt und die
//-Zeilen markiert, in denen der Code falsch ist
public class ReportCodeGutter : Control
{
    private readonly ReportCodeEdit FEdit;
    private HashSet<int> FErrors = new HashSet<int>();

    public ReportCodeGutter(ReportCodeEdit AEdit)
    {
        FEdit = AEdit;
        DoubleBuffered = true;
        TabStop = false;
        Dock = DockStyle.Left;
        FEdit.VScroll += (_, _) => Invalidate();
        FEdit.TextChanged += (_, _) => Arrange();
        FEdit.SelectionChanged += (_, _) => Invalidate();
        FEdit.FontChanged += (_, _) => Arrange();
        FEdit.Resize += (_, _) => Invalidate();
        Arrange();
    }

    //-Die Zeilen mit zu markierenden Fehlern (1-basierte Zeilen)
    public HashSet<int> Errors
    {
        get => FErrors;
        set
        {
            FErrors = value;
            Invalidate();
        }
    }

    private void Arrange()
    {
        // At least three digits, so the width stays steady for short code; 1500 lines give four,
        // so "8888" is measured and 16 scaled pixels are added.
        int LDigits = Math.Max(3, FEdit.Lines.Length.ToString().Length);
        Width = TextRenderer.MeasureText(new string('8', LDigits), FEdit.Font,
                    Size.Empty, TextFormatFlags.NoPadding).Width + ReportUi.S(this, 16);
        Invalidate();
    }

    protected override void OnPaint(PaintEventArgs AE)
    {
        Color LBack = FEdit.BackColor;
        bool LDark = LBack.GetBrightness() < 0.5f;
        AE.Graphics.Clear(LDark ? Color.FromArgb(40, 40, 40) : Color.FromArgb(244, 244, 244));
        int LTextLength = FEdit.TextLength;
        int LCurrent = FEdit.GetLineFromCharIndex(FEdit.SelectionStart);
        int LLast = Math.Max(1, FEdit.GetLineFromCharIndex(LTextLength) + 1);
        int LLineHeight = TextRenderer.MeasureText("Ag", FEdit.Font).Height;
        //-Die sichtbaren Zeilen ab der obersten nach ihrem Index abklappern
        int LStart = FEdit.GetLineFromCharIndex(FEdit.GetCharIndexFromPosition(new Point(1, 1)));
        for (int LIdx = LStart; LIdx < LLast; LIdx++)
        {
            int LTop = FEdit.PositionOf(FEdit.GetFirstCharIndexFromLine(LIdx)).Y;
            // Lines below the strip's bottom edge are not drawn.
            if (LTop > Height) break;
            Rectangle LRect = new Rectangle(0, LTop, Width - ReportUi.S(this, 8), LLineHeight);
            // FErrors holds 1-based lines while LIdx is 0-based.
            bool LError = FErrors.Contains(LIdx + 1);
            if (LError)
                using (SolidBrush LBrush = new SolidBrush(Color.FromArgb(200, 40, 40)))
                    AE.Graphics.FillRectangle(LBrush, 0, LTop, Width, LLineHeight);
            // An error line gets white text, the caret's line gets the editor's color, and all
            // other lines are gray.
            Color LColor = LError ? Color.White : LIdx == LCurrent ? FEdit.ForeColor : LDark ? Color.FromArgb(130, 130, 130) : Color.FromArgb(140, 140, 140);
            TextRenderer.DrawText(AE.Graphics, (LIdx + 1).ToString(), FEdit.Font, LRect, LColor,
                TextFormatFlags.Right | TextFormatFlags.NoPadding);
        }
    }

    //-Ein Klick in den Streifen waehlt die ganze Zeile aus
    protected override void OnMouseDown(MouseEventArgs AE)
    {
        base.OnMouseDown(AE);
        int LLine = FEdit.GetLineFromCharIndex(FEdit.GetCharIndexFromPosition(new Point(1, AE.Y)));
        int LIdx = FEdit.GetFirstCharIndexFromLine(LLine);
        // A negative index means the line does not exist.
        if (LIdx < 0) return;
        // A line outside Lines gets an empty selection.
        FEdit.Select(LIdx, LLine < FEdit.Lines.Length ? FEdit.Lines[LLine].Length : 0);
        FEdit.Focus();
    }
}
