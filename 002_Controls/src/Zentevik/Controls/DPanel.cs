/*
 * Paints the whole panel itself: it fills the background, draws the Text caption only while the
 * panel has no child controls, outlines visible text-box children when the style is themed, and
 * finally draws the outer border. Every property setter invalidates the panel, so a change shows
 * at the next paint.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Zentevik.Controls;

/// <summary>
/// AcPanel that appears in two visual flavors:
/// - <see cref="Bordered"/>     = draw a border around the panel
/// - <see cref="ShowCaption"/>  = render <see cref="Text"/> as a centered caption
/// </summary>
public class DPanel : AcPanel
{
    private bool _bordered = true;
    private bool _showCaption = true;
    private ContentAlignment _textAlign = ContentAlignment.MiddleCenter;

    public DPanel()
    {
        // With UserPaint and double buffering, OnPaint draws the whole surface into a buffer
        // without flicker. ResizeRedraw repaints on resize so the border follows the new size.
        SetStyle(ControlStyles.OptimizedDoubleBuffer |
                 ControlStyles.AllPaintingInWmPaint |
                 ControlStyles.ResizeRedraw |
                 ControlStyles.UserPaint, true);
        DoubleBuffered = true;
    }

    [DefaultValue(true)]
    public bool Bordered
    {
        get => _bordered;
        set { _bordered = value; Invalidate(); }
    }

    [DefaultValue(true)]
    public bool ShowCaption
    {
        get => _showCaption;
        set { _showCaption = value; Invalidate(); }
    }

    [DefaultValue(ContentAlignment.MiddleCenter)]
    public ContentAlignment TextAlign
    {
        get => _textAlign;
        set { _textAlign = value; Invalidate(); }
    }

    public override string Text
    {
        get => base.Text;
        // The caption is drawn by OnPaint, so a change of text needs a repaint.
        set { base.Text = value; Invalidate(); }
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        var g = e.Graphics;
        // The background is filled here because OnPaint does not call the base painting.
        using (var back = new SolidBrush(BackColor))
            g.FillRectangle(back, ClientRectangle);

        // caption
        if (_showCaption && Text != "" && Controls.Count == 0)
        {
            // Maps the alignment's column to a horizontal flag and its row to a vertical flag. For
            // example, BottomRight gives Right and Bottom, and MiddleCenter gives HorizontalCenter
            // and VerticalCenter.
            TextFormatFlags flags = TextFormatFlags.EndEllipsis | TextFormatFlags.SingleLine | TextFormatFlags.NoPadding
                                  | (_textAlign == ContentAlignment.TopLeft || _textAlign == ContentAlignment.MiddleLeft || _textAlign == ContentAlignment.BottomLeft
                                     ? TextFormatFlags.Left
                                     : (_textAlign == ContentAlignment.TopRight || _textAlign == ContentAlignment.MiddleRight || _textAlign == ContentAlignment.BottomRight
                                        ? TextFormatFlags.Right
                                        : TextFormatFlags.HorizontalCenter))
                                  | (_textAlign == ContentAlignment.TopLeft || _textAlign == ContentAlignment.TopCenter || _textAlign == ContentAlignment.TopRight
                                     ? TextFormatFlags.Top
                                     : (_textAlign == ContentAlignment.BottomLeft || _textAlign == ContentAlignment.BottomCenter || _textAlign == ContentAlignment.BottomRight
                                        ? TextFormatFlags.Bottom
                                        : TextFormatFlags.VerticalCenter));
            // The caption is inset 4 pixels left and right and 2 top and bottom, drawn on one line
            // and cut with an ellipsis.
            TextRenderer.DrawText(g, Text, Font, Rectangle.Inflate(ClientRectangle, -4, -2), ForeColor, flags);
        }

        if (AcStyle.Themed)
        {
            using var pen = new Pen(AcStyle.BorderColor);
            foreach (Control child in Controls)
            {
                if (!child.Visible || child is not TextBoxBase)
                    continue;
                // Draws one pixel outside the child on the panel's own surface, so the frame shows
                // in the gap around the text box.
                g.DrawRectangle(pen, child.Left - 1, child.Top - 1, child.Width + 1, child.Height + 1);
            }
        }

        // border (always drawn last so it never gets hidden)
        if (_bordered)
        {
            using var pen = new Pen(AcStyle.BorderColor);
            // Width - 1 and Height - 1 keep the border inside the client area, because
            // DrawRectangle covers one pixel more than its size.
            g.DrawRectangle(pen, 0, 0, Width - 1, Height - 1);
        }
    }
}
