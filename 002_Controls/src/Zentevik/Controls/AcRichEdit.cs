using System;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace Zentevik.Controls
{
    /// <summary>
    /// Implements an edit control which supports the logical attributes of font and paragraph formatting, as well as embedded OLE objects.
    /// </summary>
    /// <remarks>Wrapper class for Microsoft RichTextBox</remarks>
    public class AcRichEdit : RichTextBox
    {
        AcRichStyler FStyler;

        /// <summary>
        /// Constructs a new <see cref="AcRichEdit"/> object.
        /// </summary>
        public AcRichEdit()
        {
            this.FStyler = new AcRichStyler(this);
        }

        /// <summary>
        /// Gets or sets the text (in RTF format) in the RichEdit control.
        /// </summary>
        /// <remarks><see cref="RichTextBox"/> includes the inner workings of <see cref="RichEdit"/>,
        /// while <see cref="Rtf"/> is the RTF version of the text.
        /// </remarks>
        public string Content
        {
            // An empty control returns an empty string rather than the RTF header that Rtf
            // produces even for no text.
            get => this.TextLength == 0 ? "" : (this.Rtf ?? "");
            set
            {
                if (value is null)
                    value = "";

                // The trimmed copy is used only to detect and load RTF. The plain-text fallback
                // below sets the untrimmed value.
                var contentToLoad = value.TrimStart('\uFEFF', ' ', '\t', '\r', '\n', '\0');
                if (contentToLoad.StartsWith(@"{\rtf"))
                {
                    try { this.Rtf = contentToLoad; return; } // Try to load as standard RTF first
                    catch (ArgumentException) // Fails for Wide, non-escaped chars
                    {
                        try
                        {
                            // Second attempt: the same text is written as code page 1252 bytes and
                            // streamed in through LoadFile.
                            using var stream = new MemoryStream(Encoding.GetEncoding(1252).GetBytes(contentToLoad));
                            this.LoadFile(stream, RichTextBoxStreamType.RichText);
                            return;
                        }
                        catch (ArgumentException)
                        {
                            // This typically happens when the content is not actually RTF but plain text starting with "{"
                            // We ignore this because the base Text property will be set after this block.
                        }
                    }
                }
                // Reached when the content does not start with {\rtf, or when both RTF loads
                // threw.
                this.Text = value;
            }
        }

        /// <inheritdoc />
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            // Cleared after the base dispose. Every later handler and WndProc checks for null and
            // then skips the styler.
            FStyler = null;
        }

        /// <inheritdoc />
        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            // Styling needs a window handle because Restore paints only once one exists. The
            // handle's creation is therefore the first point where it can run.
            FStyler?.Apply();
        }

        /// <inheritdoc />
        protected override void OnMouseDown(MouseEventArgs e)
        {
            // A click focuses the box, as the native RichEdit does (Mono's RichTextBox only takes the focus while its form holds it)
            if (!this.Focused)
                this.Focus();
            base.OnMouseDown(e);
        }

        /// <inheritdoc />
        protected override void OnEnabledChanged(EventArgs e)
        {
            base.OnEnabledChanged(e);
            FStyler?.Apply();
        }

        /// <inheritdoc />
        protected override void OnBackColorChanged(EventArgs e)
        {
            base.OnBackColorChanged(e);
            FStyler?.Apply();
        }

        /// <inheritdoc />
        protected override void OnFontChanged(EventArgs e)
        {
            base.OnFontChanged(e);
            FStyler?.Apply();
        }

        /// <inheritdoc />
        protected override void WndProc(ref Message m)
        {
            // This path runs before the constructor has assigned the styler and after Dispose has
            // cleared it.
            if (FStyler == null)
            {
                base.WndProc(ref m);
                return;
            }

            switch (m.Msg)
            {
                // Text that has just been loaded carries its own colours, so the style colour is
                // painted over it afterwards.
                case 0x000C:  // WM_SETTEXT
                case 0x0449:  // EM_STREAMIN
                    base.WndProc(ref m);
                    FStyler.Restore();
                    break;

                // The content goes back to the standard colour before the RTF is read out, so the
                // style colour never ends up in saved RTF. It is coloured again afterwards.
                case 0x044A:  // EM_STREAMOUT
                    FStyler.Release();
                    base.WndProc(ref m);
                    FStyler.Restore();
                    break;

                default:
                    base.WndProc(ref m);
                    break;
            }
        }
    }

    /// <summary>
    /// Colours of an <see cref="AcRichEdit"/> while the edit colours of the style are active
    /// (<see cref="AcStyleColors.Active"/>): back and text colour of the control, and the text
    /// colour of its content, which is set back to the standard colour while the RTF is read out.
    /// </summary>
    public class AcRichStyler
    {
        private readonly AcRichEdit FOwner;
        private bool FColored;

        public AcRichStyler(AcRichEdit owner)
        {
            FOwner = owner;
        }

        /// <summary>Control colours by the enabled state; the content follows.</summary>
        public void Apply()
        {
            if (!AcStyleColors.Active)
                return;
            var back = FOwner.Enabled ? AcStyleColors.Edit : AcStyleColors.EditDisabled;
            var text = FOwner.Enabled ? AcStyleColors.EditText : AcStyleColors.EditTextDisabled;
            // Setting BackColor calls Apply again through OnBackColorChanged. The nested call
            // finds the colour equal and only restores.
            if (FOwner.BackColor != back)
                FOwner.BackColor = back;
            if (FOwner.ForeColor != text)
                FOwner.ForeColor = text;
            Restore();
        }

        /// <summary>Content in the style's text colour (after new text or RTF came in).</summary>
        public void Restore()
        {
            if (AcStyleColors.Active && FOwner.IsHandleCreated)
            {
                Paint(FOwner.ForeColor);
                FColored = true;
            }
        }

        /// <summary>Content back in the standard text colour, so the RTF read out carries no style colour.</summary>
        public void Release()
        {
            // Only content that Restore actually painted is reset. Otherwise the loaded colours
            // would be overwritten with the standard colour.
            if (FColored && FOwner.IsHandleCreated)
            {
                Paint(SystemColors.WindowText);
                FColored = false;
            }
        }

        private void Paint(Color color)
        {
            // Painting goes through SelectAll, so the user's selection is saved here and put back
            // afterwards.
            int start = FOwner.SelectionStart, length = FOwner.SelectionLength;
            FOwner.SelectAll();
            FOwner.SelectionColor = color;
            FOwner.Select(start, length);
        }
    }
}
