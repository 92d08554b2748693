/*
 * Base for owner-drawn controls: it turns on user painting with double buffering and supplies
 * frame, text and shape helpers. MoveTo and LineTo keep a pen position in FPenPos that all helpers
 * share, so each LineTo continues from the last MoveTo or LineTo. DrawFrame builds compound frames
 * from simpler ones: ftButton fills and then draws ftBevel, and ftEdit draws ftCell and then a
 * pushed ftBevel. Colours come from AcStyle.CoreColors, indexed by AcColorType.
 */
namespace Zentevik.Controls;

public class AcControl : Control {
  /// <summary>
  /// Pen width for the ftCell and ftBevel lines.
  /// </summary>
  protected int BevelWidth { get; set; } = 1;
  private readonly Pen FDottedPen;
  private Point FPenPos;

  /// <summary>
  /// Arrow corners in a unit square; DrawShape scales them to the target rectangle.
  /// </summary>
  private static readonly PointF[] ARROW_UP = [
    new PointF (0.0f, 1.0f),
    new PointF (1.0f, 1.0f),
    new PointF (0.5f, 0.0f)];
  private static readonly PointF[] ARROW_DOWN = [
    new PointF (0.0f, 0.0f),
    new PointF (1.0f, 0.0f),
    new PointF (0.5f, 1.0f)];

  public AcControl() {
    SetStyle(ControlStyles.Opaque |
      ControlStyles.OptimizedDoubleBuffer |
      ControlStyles.UserPaint |
      ControlStyles.AllPaintingInWmPaint, true);
    FDottedPen = new Pen(Color.Gray, 1) {DashStyle = System.Drawing.Drawing2D.DashStyle.Dot};
  }

  protected override CreateParams CreateParams {
    get {
      CreateParams cp = base.CreateParams;
      cp.ExStyle = cp.ExStyle | 0x20; // WS_EX_TRANSPARENT
      return cp;
    }
  }  

  protected override void Dispose(bool disposing) {
    if (disposing) {
      FDottedPen.Dispose();
    }
    base.Dispose(disposing);
  }

  /// <summary>
  /// The cast to int means CoreColors has to be in the same order as AcColorType.
  /// </summary>
  protected static Color CoreColor(AcColorType type) { return AcStyle.CoreColors[(int)type]; }

  protected void MoveTo(int x, int y) { FPenPos = new Point(x, y); }

  protected void LineTo(Graphics g, Pen pen, int x, int y) {
    g.DrawLine(pen, FPenPos.X, FPenPos.Y, x, y);
    FPenPos = new Point(x, y);
  }

  protected void DrawFrame(Graphics g, AcFrameType frameType, Rectangle rect, AcControlState options) {
    switch (frameType) {
      // Hot takes precedence over selected; only the right and bottom edges are drawn, as grid
      // lines.
      case AcFrameType.ftCell:
        Color color;
        if (options.HasFlag(AcControlState.csHot)) {
          color = CoreColor(AcColorType.ctHotWindow);
        } else if (options.HasFlag(AcControlState.csSelected)) {
          color = CoreColor(AcColorType.ctSelectedWindow);
        } else {
          color = CoreColor(AcColorType.ctWindow);
        }
        using (SolidBrush bg = new(color)) {
          g.FillRectangle(bg, rect);
        }
        using (Pen pen = new(CoreColor(AcColorType.ctButton), BevelWidth)) {
          MoveTo(rect.Right, rect.Top);
          LineTo(g, pen, rect.Right, rect.Bottom);
          LineTo(g, pen, rect.Left, rect.Bottom);
        }
        break;
      case AcFrameType.ftBevel:
        // Four strokes: inner bottom-right and inner top-left swap their light and dark colours
        // when pushed, then outer bottom-right in gray and outer top-left in ControlDark, with
        // each colour change continuing from the last point.
        using (Pen pen = new(Color.Black, BevelWidth)) {
          MoveTo(rect.Left + 1, rect.Bottom - 2);
          pen.Color = options.HasFlag(AcControlState.csPushed) ? AcStyle.StyleColor(SystemColors.ControlLightLight) : AcStyle.StyleColor(SystemColors.ControlDark);
          LineTo(g, pen, rect.Right - 2, rect.Bottom - 2);
          LineTo(g, pen, rect.Right - 2, rect.Top + 1);
          pen.Color = options.HasFlag(AcControlState.csPushed) ? AcStyle.StyleColor(SystemColors.ControlDark) : AcStyle.StyleColor(SystemColors.ControlLightLight);
          LineTo(g, pen, rect.Left + 1, rect.Top + 1);
          LineTo(g, pen, rect.Left + 1, rect.Bottom - 1);
          pen.Color = Color.Gray;
          LineTo(g, pen, rect.Right - 1, rect.Bottom - 1);
          LineTo(g, pen, rect.Right - 1, rect.Top);
          pen.Color = AcStyle.StyleColor(SystemColors.ControlDark);
          LineTo(g, pen, rect.Left, rect.Top);
          LineTo(g, pen, rect.Left, rect.Bottom - 1);
        }
        break;
      case AcFrameType.ftButton:
        using (SolidBrush brush = new(options.HasFlag(AcControlState.csHot) ? CoreColor(AcColorType.ctHotButton) : CoreColor(AcColorType.ctButton))) {
          g.FillRectangle(brush, rect);
        }
        DrawFrame(g, AcFrameType.ftBevel, rect, options);
        break;
      case AcFrameType.ftEdit:
        // A window-coloured cell with a pushed bevel gives a sunken field; options passed in are
        // ignored.
        DrawFrame(g, AcFrameType.ftCell, rect, AcControlState.None);
        DrawFrame(g, AcFrameType.ftBevel, rect, AcControlState.csPushed);
        break;
      default:
        break;
    }
  }

  protected void DrawFrameText(Graphics g, string text, Rectangle rect, AcControlState state) {
    // Text area: rect (0,0,100,20) becomes (5,1,94,18) after the 1-pixel inset and 4-pixel left
    // margin, and (6,2,94,18) when pushed.
    rect.Inflate(-1, -1);
    Color color;
    if (state.HasFlag(AcControlState.csHot)) {
      color = CoreColor(AcColorType.ctHotText);
    } else if (state.HasFlag(AcControlState.csSelected)) {
      color = CoreColor(AcColorType.ctSelectedText);
    } else {
      color = CoreColor(AcColorType.ctText);
    }
    rect.X += 4;
    rect.Width -= 4;
    if (state.HasFlag(AcControlState.csPushed)) { 
      rect.Offset(1, 1);
    }
    TextRenderer.DrawText(g, text, Font, rect, color, TextFormatFlags.NoPadding | TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter);
  }

  protected void DrawShape(Graphics g, AcShapeType shape, Rectangle rect) {
    switch (shape) {
      case AcShapeType.stArrowUp:
      case AcShapeType.stArrowDown:
        using (SolidBrush brush = new(CoreColor(AcColorType.ctText))) {
          PointF[] points = shape == AcShapeType.stArrowUp ? ARROW_UP : ARROW_DOWN;
          Point[] pts = new Point[points.Length];
          for (int i = 0; i < points.Length; i++) {
            // Scaling to the rectangle: an up arrow in (10,10,8,4) becomes (10,14), (18,14) and
            // (14,10).
            pts[i] = new Point(rect.Left + (int)Math.Round(points[i].X * rect.Width), rect.Top + (int)Math.Round(points[i].Y * rect.Height));
          }
          g.FillPolygon(brush, pts);
        }
        break;
      case AcShapeType.stRoot:
        // Fixed offsets whatever the size: a dotted vertical line at x+16 over the full height and
        // a branch to x+32 at y+12.
        MoveTo(rect.Left + 16, rect.Top);
        LineTo(g, FDottedPen, rect.Left + 16, rect.Bottom);
        MoveTo(rect.Left + 16, rect.Top + 12);
        LineTo(g, FDottedPen, rect.Left + 32, rect.Top + 12);
        break;
      case AcShapeType.stPlus:
        // A 9x9 box at offset (12,8) with a cross centred at (16,12); the outline is drawn one
        // pixel smaller so it stays inside the fill.
        Rectangle fillRect = Rectangle.FromLTRB(rect.Left + 12, rect.Top + 8, rect.Left + 21, rect.Top + 17);
        using (SolidBrush brush = new(CoreColor(AcColorType.ctWindow))) {
          g.FillRectangle(brush, fillRect);
        }
        using (Pen pen = new(Color.Gray)) {
          g.DrawRectangle(pen, fillRect.X, fillRect.Y, fillRect.Width - 1, fillRect.Height - 1);
          MoveTo(rect.Left + 14, rect.Top + 12);
          LineTo(g, pen, rect.Left + 19, rect.Top + 12);
          MoveTo(rect.Left + 16, rect.Top + 10);
          LineTo(g, pen, rect.Left + 16, rect.Top + 15);
        }
        break;
      default:
        break;
    }
  }

}
