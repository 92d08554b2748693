// ============================================================================
// Zentevik.Controls - AcDatePicker.cs
// ----------------------------------------------------------------------------
// Date & date/time picker:
//   * The edit portion holds the date as text in the current culture's short
//     date format (plus ' HH:mm:ss' for the date/time format).
//   * The dropdown hosts the month calendar control.
//   * For the date/time format an owner-drawn time panel is shown below the
//     calendar: h:m:s segments, up/down spinners, clear and OK.
//     Calendar and time panel values are combined when the popup is
//     accepted.
// ============================================================================

using System;
using System.Drawing;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Zentevik.Controls
{
    /// <summary>
    /// The value lives in FDate and is mirrored into Text. Typed text is parsed back by Date and
    /// ResolveText, and an accepted popup writes through ApplyPopup. Value changes made by code go
    /// through SetDate, which asks CanChangeValue first. Text rewrites done only for formatting are
    /// wrapped in FChangeLock.
    /// </summary>
    public class AcDatePicker : AcDropEdit
    {
        /// <summary>
        /// Month calendar queries for its minimum size and the width of its today string;
        /// LayoutPopup uses the larger width.
        /// </summary>
        private const int MCM_GETMINREQRECT = 0x1009;
        private const int MCM_GETMAXTODAYWIDTH = 0x1015;

        /// <summary>
        /// The Win32 RECT layout that MCM_GETMINREQRECT fills in.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct RECT { public int Left, Top, Right, Bottom; }

        /// <summary>
        /// One overload passes a RECT by reference for the size query; the other passes plain
        /// pointer-sized values.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SendMessage")]
        private static extern IntPtr SendMessage(IntPtr hWnd, int msg,
            IntPtr wParam, ref RECT lParam);
        [DllImport("user32.dll", EntryPoint = "SendMessage")]
        private static extern IntPtr SendMessage(IntPtr hWnd, int msg,
            IntPtr wParam, IntPtr lParam);

        private readonly AcCalendar FCalendar;
        private readonly AcTimePanel FTime;
        /// <summary>
        /// The current value; AcConst.NullDate means empty.
        /// </summary>
        private DateTime FDate;
        private AcPickFormat FFormat;
        /// <summary>
        /// Set once the time panel has been seeded for the current opening, so the second layout on
        /// Shown keeps the time already placed there.
        /// </summary>
        private bool FTimeSet;

        public AcDatePicker()
        {
            FButton.Glyph = AcDropGlyph.dgCalendar;
            // A new picker starts at today rather than NullDate, so it shows today's date instead
            // of empty text.
            FDate = DateTime.Today;
            FCalendar = new AcCalendar { ShowWeekNumbers = true,
                MaxSelectionCount = 1 };
            // In date format, a day picked in the calendar accepts the popup at once. In date/time
            // format only the time panel's OK accepts it.
            FCalendar.Change += (_, _) =>
            {
                if (FFormat == AcPickFormat.pfDate)
                    CloseUp(true);
            };
            FPopup.Controls.Add(FCalendar);
            FTime = new AcTimePanel { Visible = false };
            FTime.Accept += (_, _) => CloseUp(true);
            FPopup.Controls.Add(FTime);
            // The popup is measured again once shown; see RelayoutPopup.
            FPopup.Shown += (_, _) => RelayoutPopup();
            FChangeLock++;
            UpdateDateText();
            FChangeLock--;
        }

        protected override void ApplyPopup()
        {
            // The calendar's day with the time stripped. In date/time format the panel's time is
            // added, for example day D plus 14:30:00 gives day D at 14:30:00.
            var date = FCalendar.Date.Date;
            if (FFormat == AcPickFormat.pfDateTime)
                SetDate(date + FTime.Time);
            else if (FDate == AcConst.NullDate || FDate.Date != date)
                // Reselecting the current date keeps its time component.
                SetDate(date);
        }

        protected override void OnLeave(EventArgs e)
        {
            // Typed text is parsed into FDate before the base leave handling runs.
            ResolveText();
            base.OnLeave(e);
        }

        /// <summary>
        /// Parses with the current culture and default styles, so separators and field order follow
        /// the regional settings.
        /// </summary>
        private static bool TryStrToDate(string text, out DateTime date)
            => DateTime.TryParse(text, CultureInfo.CurrentCulture,
                DateTimeStyles.None, out date);

        public DateTime Date
        {
            get
            {
                // The getter never changes FDate. It returns the parsed text only when that
                // differs from FDate at the format's precision, and returns FDate otherwise,
                // including for unparsable text. Example in date format: FDate is day D at 14:30
                // and the text shows D, which parses to midnight; Differs ignores the time, so
                // FDate with its 14:30 is returned.
                var t = FDate;
                if (Text == "")
                    t = AcConst.NullDate;
                else if (TryStrToDate(Text, out var dt) &&
                         (FDate == AcConst.NullDate || Differs(FDate, dt)))
                    t = dt;
                return t;
            }
            set => SetDate(value);
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            // Printable characters are filtered to digits and common separators, plus colon and
            // space in date/time format, and also the culture's own date separator. Control
            // characters always pass.
            var sep = CultureInfo.CurrentCulture.DateTimeFormat.DateSeparator;
            var allowed = FFormat == AcPickFormat.pfDateTime
                ? "0123456789./-: " : "0123456789./-";
            if (e.KeyChar >= (char)32 && !allowed.Contains(e.KeyChar) &&
                e.KeyChar.ToString() != sep)
                e.Handled = true;
            base.OnKeyPress(e);
        }

        protected override void PreparePopup(out int width, out int height)
        {
            // Cleared on each opening so that LayoutPopup seeds the time panel from FDate exactly
            // once.
            FTimeSet = false;
            LayoutPopup(out width, out height);
            (FPopup as ContainerControl).ActiveControl = FCalendar;
        }

        private void LayoutPopup(out int width, out int height)
        {
            // The calendar opens on FDate's day, or on today when the value is empty.
            FCalendar.Date = FDate == AcConst.NullDate ? DateTime.Today : FDate.Date;
            // Reading Handle creates the native calendar, so the messages below have a window to
            // answer them.
            var handle = FCalendar.Handle;
            var r = new RECT();
            SendMessage(handle, MCM_GETMINREQRECT, IntPtr.Zero, ref r);
            width = Math.Max(r.Right - r.Left,
                (int)SendMessage(handle, MCM_GETMAXTODAYWIDTH,
                    IntPtr.Zero, IntPtr.Zero));
            height = r.Bottom - r.Top;
            // Mono's calendar answers neither message: then its own size holds.
            if (height == 0)
                (width, height) = (FCalendar.PreferredSize.Width, FCalendar.PreferredSize.Height);
            // The 1 px offset leaves a one-pixel border, matched by the +2 at the end.
            FCalendar.SetBounds(1, 1, width, height);

            var hasTime = FFormat == AcPickFormat.pfDateTime;
            FTime.Visible = hasTime;
            if (hasTime)
            {
                FTime.Font = FCalendar.Font;
                if (!FTimeSet)
                {
                    // Seeded from FDate's time, or from the current time when the value is empty.
                    FTime.Time = FDate == AcConst.NullDate
                        ? DateTime.Now.TimeOfDay : FDate.TimeOfDay;
                    FTimeSet = true;
                }
                // The panel sits below the calendar. The popup widens to whichever is wider, and
                // the panel is stretched to that width.
                var th = FTime.PreferredHeight;
                width = Math.Max(width, FTime.PreferredWidth);
                FTime.SetBounds(1, 1 + height, width, th);
                height += th;
            }
            // Adds the one-pixel border on both sides, so for example a 220x160 calendar gives a
            // 222x162 popup.
            width += 2;
            height += 2;
        }

        // Shown fires when the window handle exists — re-measure then.
        private void RelayoutPopup()
        {
            // Does nothing if the popup is already disposed or hidden.
            if (FPopup.IsDisposed || !FPopup.Visible) return;
            LayoutPopup(out var width, out var height);
            if (FPopup.Width == width && FPopup.Height == height) return;
            // A popup whose bottom lies at or above the control's top (with 4 px slack) was opened
            // upward. It keeps its bottom edge so it still meets the control; otherwise it keeps
            // its top.
            var up = FPopup.Bottom <= RectangleToScreen(ClientRectangle).Top + 4;
            FPopup.SetBounds(FPopup.Left,
                up ? FPopup.Bottom - height : FPopup.Top, width, height);
        }

        protected override void ResolveText()
        {
            // Unlike SetDate, this writes FDate directly without asking CanChangeValue. Empty text
            // clears the value, and unparsable text leaves FDate as it was.
            if (Text == "")
                FDate = AcConst.NullDate;
            else if (TryStrToDate(Text, out var dt) &&
                     (FDate == AcConst.NullDate || Differs(FDate, dt)))
                FDate = dt;
            // Rewrites the text in the format's canonical form, which also restores FDate's text
            // after an unparsable entry.
            FChangeLock++;
            try { UpdateDateText(); }
            finally { FChangeLock--; }
        }

        protected void SetDate(DateTime date)
        {
            // When CanChangeValue refuses, both FDate and the text stay unchanged.
            if (!CanChangeValue()) return;
            FDate = date;
            UpdateDateText();
        }

        private void UpdateDateText()
        {
            if (FDate == AcConst.NullDate)
            {
                Text = "";
                return;
            }
            // Date/time format appends 24-hour time with seconds to the culture's short date
            // pattern; date format uses the short date string.
            Text = FFormat == AcPickFormat.pfDateTime
                ? FDate.ToString(DateTimeFormatInfo.CurrentInfo.ShortDatePattern +
                      " HH:mm:ss", CultureInfo.CurrentCulture)
                : FDate.ToShortDateString();
        }

        private bool Differs(DateTime a, DateTime b)
        {
            // The precision follows the format. Date format ignores the time, so retyping the same
            // day keeps FDate's time.
            return FFormat == AcPickFormat.pfDateTime
                ? a != b : a.Date != b.Date;
        }

        public AcPickFormat Format
        {
            get => FFormat;
            set
            {
                // A format change only re-renders the text. FDate is kept, so switching to date
                // format hides its time without dropping it.
                if (value == FFormat) return;
                FFormat = value;
                FChangeLock++;
                try { UpdateDateText(); }
                finally { FChangeLock--; }
            }
        }

        // Compact time panel: h:m:s segments, up/down spinners, clear and OK.
        // Left/Right select the segment; Up/Down and the mouse wheel step it.
        private sealed class AcTimePanel : System.Windows.Forms.Control
        {
            /// <summary>
            /// Hit and paint rectangles for hour, minute and second, rebuilt by Layout_ on every
            /// paint and mouse-down.
            /// </summary>
            private readonly System.Drawing.Rectangle[] FParts =
                new System.Drawing.Rectangle[3];
            /// <summary>
            /// The selected segment: 0 is hour, 1 is minute, 2 is second. Step changes this one.
            /// </summary>
            private int FSegment;
            private int FHour;
            private int FMinute;
            private int FSecond;
            private System.Drawing.Rectangle FUp;
            private System.Drawing.Rectangle FDown;
            private System.Drawing.Rectangle FClear;
            private System.Drawing.Rectangle FOk;

            /// <summary>
            /// Hold-to-repeat timing: the first tick comes after REPEAT_DELAY ms, then the tick
            /// handler switches to REPEAT_INTERVAL ms.
            /// </summary>
            private const int REPEAT_DELAY = 1000;
            private const int REPEAT_INTERVAL = 100;
            private readonly System.Windows.Forms.Timer FRepeat =
                new System.Windows.Forms.Timer();
            private int FRepeatDirection;

            public event System.EventHandler Accept;

            public AcTimePanel()
            {
                SetStyle(System.Windows.Forms.ControlStyles.UserPaint |
                    System.Windows.Forms.ControlStyles.AllPaintingInWmPaint |
                    System.Windows.Forms.ControlStyles.OptimizedDoubleBuffer |
                    System.Windows.Forms.ControlStyles.Selectable, true);
                TabStop = true;
                FRepeat.Tick += (_, _) =>
                {
                    FRepeat.Interval = REPEAT_INTERVAL;
                    Step(FRepeatDirection);
                };
            }

            protected override void Dispose(bool disposing)
            {
                if (disposing)
                    FRepeat.Dispose();
                base.Dispose(disposing);
            }

            private void StartRepeat(int direction)
            {
                FRepeatDirection = direction;
                FRepeat.Interval = REPEAT_DELAY;
                FRepeat.Start();
            }

            private void StopRepeat() => FRepeat.Stop();

            protected override void OnMouseUp(System.Windows.Forms.MouseEventArgs e)
            {
                // A mouse release, loss of focus or hiding each stop the repeat, so a held spinner
                // cannot keep stepping.
                StopRepeat();
                base.OnMouseUp(e);
            }

            protected override void OnLostFocus(System.EventArgs e)
            {
                StopRepeat();
                base.OnLostFocus(e);
            }

            protected override void OnVisibleChanged(System.EventArgs e)
            {
                StopRepeat();
                base.OnVisibleChanged(e);
            }

            public System.TimeSpan Time
            {
                // Kept to whole seconds; setting drops days and milliseconds and reselects the
                // hour segment.
                get => new(FHour, FMinute, FSecond);
                set
                {
                    FHour = value.Hours;
                    FMinute = value.Minutes;
                    FSecond = value.Seconds;
                    FSegment = 0;
                    Invalidate();
                }
            }

            /// <summary>
            /// The height of two digits plus padding; Layout_ takes 3 px off above and below for
            /// the buttons.
            /// </summary>
            public int PreferredHeight =>
                System.Windows.Forms.TextRenderer.MeasureText("00", Font).Height + 14;

            public int PreferredWidth
            {
                get
                {
                    var btn = PreferredHeight - 6;
                    var seg = System.Windows.Forms.TextRenderer.MeasureText("00", Font).Width + 10;
                    var sep = System.Windows.Forms.TextRenderer.MeasureText(":", Font).Width + 2;
                    var ok = System.Windows.Forms.TextRenderer.MeasureText("OK", Font).Width + 18;
                    // The sum of the left inset, three segments, two separators, the 8 px gap,
                    // three square buttons with two 2 px gaps, the gap before OK, the OK button
                    // and the right inset.
                    return 4 + 3 * seg + 2 * sep + 8 + 3 * btn + 4 + 8 + ok + 4;
                }
            }

            private void Step(int direction)
            {
                switch (FSegment)
                {
                    // Wraps both ways, because adding the modulus before % keeps the result
                    // non-negative: hour 0 stepped by -1 gives (0-1+24)%24 = 23.
                    case 0: FHour = (FHour + direction + 24) % 24; break;
                    case 1: FMinute = (FMinute + direction + 60) % 60; break;
                    default: FSecond = (FSecond + direction + 60) % 60; break;
                }
                Invalidate();
            }

            private void Layout_()
            {
                // Buttons are squares as tall as the panel minus 3 px above and below.
                var btn = Height - 6;
                var seg = System.Windows.Forms.TextRenderer.MeasureText("00", Font).Width + 10;
                var sep = System.Windows.Forms.TextRenderer.MeasureText(":", Font).Width + 2;
                int x = 4;
                for (int i = 0; i < 3; i++)
                {
                    FParts[i] = new System.Drawing.Rectangle(x, 3, seg, btn);
                    x += seg + (i < 2 ? sep : 0);
                }
                x += 8;
                FUp = new System.Drawing.Rectangle(x, 3, btn, btn);
                FDown = new System.Drawing.Rectangle(x + btn + 2, 3, btn, btn);
                FClear = new System.Drawing.Rectangle(x + 2 * (btn + 2), 3, btn, btn);
                var ok = System.Windows.Forms.TextRenderer.MeasureText("OK", Font).Width + 18;
                // OK is right-aligned. Its left edge is Width minus the text width minus 24, and
                // its width is the text width plus 18, which leaves 6 px on the right.
                FOk = new System.Drawing.Rectangle(Width -
                    System.Windows.Forms.TextRenderer.MeasureText("OK", Font).Width - 24, 3, ok, btn);
            }

            protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
            {
                // The layout is recomputed from the current size and font on every paint.
                Layout_();
                var g = e.Graphics;
                var face = AcStyle.StyleColor(System.Drawing.SystemColors.Window);
                var ink = AcStyle.StyleColor(System.Drawing.SystemColors.WindowText);
                g.Clear(AcStyle.StyleColor(System.Drawing.SystemColors.Control));
                using (var pen = new System.Drawing.Pen(AcStyle.StyleColor(System.Drawing.SystemColors.ControlDark)))
                {
                    g.DrawLine(pen, 0, 0, Width, 0);
                    var values = new[] { FHour, FMinute, FSecond };
                    for (int i = 0; i < 3; i++)
                    {
                        var on = i == FSegment;
                        using (var b = new System.Drawing.SolidBrush(on
                                   ? System.Drawing.SystemColors.Highlight : face))
                            g.FillRectangle(b, FParts[i]);
                        g.DrawRectangle(pen, FParts[i]);
                        System.Windows.Forms.TextRenderer.DrawText(g, values[i].ToString("00"), Font, FParts[i],
                            on ? System.Drawing.SystemColors.HighlightText : ink,
                            System.Windows.Forms.TextFormatFlags.HorizontalCenter |
                            System.Windows.Forms.TextFormatFlags.VerticalCenter |
                            System.Windows.Forms.TextFormatFlags.NoPadding);
                        if (i < 2)
                            System.Windows.Forms.TextRenderer.DrawText(g, ":", Font,
                                new System.Drawing.Rectangle(FParts[i].Right, FParts[i].Top,
                                    FParts[i + 1].Left - FParts[i].Right, FParts[i].Height), ink,
                                System.Windows.Forms.TextFormatFlags.HorizontalCenter |
                                System.Windows.Forms.TextFormatFlags.VerticalCenter |
                                System.Windows.Forms.TextFormatFlags.NoPadding);
                    }
                    DrawButton(g, FUp, true);
                    DrawButton(g, FDown, false);
                    g.DrawRectangle(pen, FClear);
                    System.Windows.Forms.TextRenderer.DrawText(g, "C", Font, FClear, ink,
                        System.Windows.Forms.TextFormatFlags.HorizontalCenter |
                        System.Windows.Forms.TextFormatFlags.VerticalCenter |
                        System.Windows.Forms.TextFormatFlags.NoPadding);
                    g.DrawRectangle(pen, FOk);
                    System.Windows.Forms.TextRenderer.DrawText(g, "OK", Font, FOk, ink,
                        System.Windows.Forms.TextFormatFlags.HorizontalCenter |
                        System.Windows.Forms.TextFormatFlags.VerticalCenter |
                        System.Windows.Forms.TextFormatFlags.NoPadding);
                }
            }

            private void DrawButton(Graphics g, System.Drawing.Rectangle r, bool up)
            {
                using (var pen = new System.Drawing.Pen(AcStyle.StyleColor(System.Drawing.SystemColors.ControlDark)))
                {
                    g.DrawRectangle(pen, r);
                    using (var b = new System.Drawing.SolidBrush(AcStyle.StyleColor(System.Drawing.SystemColors.ControlText)))
                    {
                        // The triangle's half-width is a quarter of the button height, but at
                        // least 3 px; a 20 px button gives 5.
                        int cx = r.Left + r.Width / 2, cy = r.Top + r.Height / 2;
                        int a = System.Math.Max(3, r.Height / 4);
                        g.FillPolygon(b, up
                            ? new System.Drawing.Point[] { new(cx - a, cy + a / 2),
                                  new(cx + a, cy + a / 2), new(cx, cy - a / 2) }
                            : new System.Drawing.Point[] { new(cx - a, cy - a / 2),
                                  new(cx + a, cy - a / 2), new(cx, cy + a / 2) });
                    }
                }
            }

            protected override void OnMouseDown(System.Windows.Forms.MouseEventArgs e)
            {
                base.OnMouseDown(e);
                // Any click takes focus, so keys and the wheel go to the panel.
                Focus();
                if (e.Button != System.Windows.Forms.MouseButtons.Left) return;
                Layout_();
                // Checks run in this order: spinners, clear, OK, then segments. A spinner steps
                // once and then starts repeating.
                if (FUp.Contains(e.Location)) { Step(1); StartRepeat(1); return; }
                if (FDown.Contains(e.Location)) { Step(-1); StartRepeat(-1); return; }
                if (FClear.Contains(e.Location))
                { FHour = FMinute = FSecond = 0; Invalidate(); return; }
                if (FOk.Contains(e.Location)) { Accept?.Invoke(this, System.EventArgs.Empty); return; }
                for (int i = 0; i < 3; i++)
                    if (FParts[i].Contains(e.Location)) { FSegment = i; Invalidate(); }
            }

            protected override void OnMouseWheel(System.Windows.Forms.MouseEventArgs e)
            {
                base.OnMouseWheel(e);
                // One step per wheel event, whatever the size of the delta.
                Step(e.Delta > 0 ? 1 : -1);
            }

            protected override bool IsInputKey(System.Windows.Forms.Keys keyData)
            {
                // The arrow keys are claimed as input keys so they reach OnKeyDown instead of
                // moving focus.
                if (keyData is System.Windows.Forms.Keys.Left or System.Windows.Forms.Keys.Right
                    or System.Windows.Forms.Keys.Up or System.Windows.Forms.Keys.Down)
                    return true;
                return base.IsInputKey(keyData);
            }

            protected override void OnKeyDown(System.Windows.Forms.KeyEventArgs e)
            {
                base.OnKeyDown(e);
                switch (e.KeyCode)
                {
                    case System.Windows.Forms.Keys.Up: Step(1); e.Handled = true; break;
                    case System.Windows.Forms.Keys.Down: Step(-1); e.Handled = true; break;
                    case System.Windows.Forms.Keys.Left:
                        // Left and Right clamp at the hour and second segments rather than
                        // wrapping.
                        FSegment = System.Math.Max(0, FSegment - 1); Invalidate(); e.Handled = true; break;
                    case System.Windows.Forms.Keys.Right:
                        FSegment = System.Math.Min(2, FSegment + 1); Invalidate(); e.Handled = true; break;
                }
            }
        }
    }
}
