/*
 * Draws a themed check box glyph with its text beside it, and toggles it when the mouse is
 * released inside the glyph or the Space key is released. OnPaint recomputes FBoxRect on every
 * paint, and OnMouseUp hit-tests against it, so before the first paint the rectangle is empty and
 * no mouse release toggles. OnChange flips Checked (raising CheckedChanged), then raises Change,
 * then calls the base OnClick, so Click handlers already see the new state.
 */
using System.Windows.Forms.VisualStyles;

namespace Zentevik.Controls;

public class AcCheckBox : AcControl {

  public event EventHandler? Change;
  public event EventHandler? CheckedChanged;

  private HorizontalAlignment FAlignment;
  /// <summary>
  /// Glyph area from the last paint; OnMouseUp uses it as the hit area for toggling.
  /// </summary>
  private Rectangle FBoxRect;
  private bool FChecked;

  protected override Size DefaultSize { get { return new Size(100, 23); } }

  public AcCheckBox() { 
    FChecked = false;
    SetStyle(ControlStyles.Selectable, true);
    TabStop = true;
    Invalidate();
  }

  public bool Checked {
    get { return FChecked; }
    set {
      // Assigning the current value neither repaints nor raises CheckedChanged.
      if (value != Checked) { 
        FChecked = value;
        Invalidate();
        CheckedChanged?.Invoke(this, EventArgs.Empty);
      }
    }
  }

  public HorizontalAlignment Alignment {
    get { return FAlignment; }
    set {
      if (value == FAlignment) return;
      FAlignment = value;
      Invalidate();
    }
  }

  // Click meldet wie Delphis OnClick den neuen Zustand: das Fenster meldet den Klick vor OnMouseUp, das erst umschaltet
  protected override void OnClick(EventArgs e) { }

  /// <summary>
  /// Shared by mouse and keyboard: each call toggles once, and events fire in the order
  /// CheckedChanged, Change, Click.
  /// </summary>
  protected virtual void OnChange() {
    Checked = !Checked;
    Change?.Invoke(this, EventArgs.Empty);
    base.OnClick(EventArgs.Empty);
  }

  protected override void OnPaint(PaintEventArgs e) {
    base.OnPaint(e);
    Graphics g = e.Graphics;
    using (SolidBrush brush = new SolidBrush(BackColor)) {
      g.FillRectangle(brush, ClientRectangle);
    }
    Color color = Enabled ? ForeColor : AcStyle.StyleColor(SystemColors.GrayText);
    Size size = TextRenderer.MeasureText(g, "Ag", Font);
    // The box is three pixels taller than a line of text: if "Ag" measures 16 high, boxSize is 19
    // and the Left box spans 0..18.
    int boxSize = size.Height + 3;
    switch (Alignment) {
      case HorizontalAlignment.Left:
        FBoxRect = Rectangle.FromLTRB(0, 0, boxSize - 1, boxSize - 1);
        break;
      case HorizontalAlignment.Center:
        // The centred box is twice boxSize wide around the middle: width 100 and boxSize 19 give
        // left 31 and right 69.
        FBoxRect = Rectangle.FromLTRB((ClientRectangle.Width / 2) - boxSize, 0, (ClientRectangle.Width / 2) + boxSize, boxSize - 1);
        break;
      case HorizontalAlignment.Right:
        FBoxRect = Rectangle.FromLTRB(ClientRectangle.Right - boxSize, 0, ClientRectangle.Right, boxSize - 1);
        break;
    }

    CheckBoxState state;
    if (Checked) {
      state = Enabled ? CheckBoxState.CheckedNormal : CheckBoxState.CheckedDisabled;
    } else {
      state = Enabled ? CheckBoxState.UncheckedNormal : CheckBoxState.UncheckedDisabled;
    }
    Size glyphSize = CheckBoxRenderer.GetGlyphSize(g, state);
    // The glyph keeps its themed size and is centred inside FBoxRect, which may be larger.
    CheckBoxRenderer.DrawCheckBox(g, new Point(FBoxRect.Left + ((FBoxRect.Width - glyphSize.Width) / 2), FBoxRect.Top + ((FBoxRect.Height - glyphSize.Height) / 2)), state);
    Rectangle textRect;
    switch (Alignment) {
      case HorizontalAlignment.Left:
        textRect = Rectangle.FromLTRB(FBoxRect.Right + 2, FBoxRect.Top, ClientRectangle.Width, FBoxRect.Bottom);
        break;
      case HorizontalAlignment.Right:
        textRect = Rectangle.FromLTRB(ClientRectangle.Left, FBoxRect.Top, FBoxRect.Left - 2, FBoxRect.Bottom);
        break;
      // Center alignment leaves no room beside the box, so no text is drawn.
      default:
        return;
    }
    if (Text != "") { 
      // Only the top-left corner of textRect is used; the text starts 6 pixels right of and 3
      // below it, unclipped.
      TextRenderer.DrawText(g, Text, Font, new Point(textRect.Left + 6, textRect.Top + 3), color, TextFormatFlags.NoPadding);
    }

  }

  protected override void OnMouseUp(MouseEventArgs e) {
    base.OnMouseUp(e);
    // Releases on the text only take focus; only the glyph area toggles.
    if (FBoxRect.Contains(e.Location)) {
      OnChange();
    }
    if (!DesignMode && CanFocus) { 
      Focus();
    }
  }
  
  protected override void OnKeyUp(KeyEventArgs e) {
    if (e.KeyCode == Keys.Space) { 
      OnChange();
      e.Handled = true;
    } else {
      base.OnKeyUp(e);
    }
  }

  protected override void OnMouseDown(MouseEventArgs e) {
    base.OnMouseDown(e);
    if (!DesignMode && CanFocus) { 
      Focus();
    }
  }

  /// <summary>
  /// Arrow keys are claimed as input keys so they reach the key events instead of being used for
  /// focus navigation.
  /// </summary>
  protected override bool IsInputKey(Keys keyData) {
    Keys key = (keyData & Keys.KeyCode);
    if ((key == Keys.Down) || (key == Keys.Up) || (key == Keys.Left) || (key == Keys.Right)) { 
      return true;
    } else { 
      return base.IsInputKey(keyData);
    }
  }
    
  protected override void OnGotFocus(EventArgs e) {
    base.OnGotFocus(e);
    Invalidate();
  }
  
  protected override void OnLostFocus(EventArgs e) {
    base.OnLostFocus(e);
    Invalidate();
  }

}
