/*
 * Switches the application to a dark palette and pushes it onto window frames and control trees.
 * Setup decides from a style name whether the palette is dark and, if so, writes the colours into
 * the shared AcStyle table. The other public methods return at once unless Setup turned dark mode
 * on, so Setup has to run first. Apply colours a control and every descendant and hooks
 * ControlAdded so later children are coloured too. StyleWindow sets the native title bar colours.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Drawing;
using System.Windows.Forms.Layout;

namespace Zentevik.Controls
{
    public static class AcStyleManager
    {
        [DllImport("uxtheme.dll", CharSet = CharSet.Unicode)]
        static extern int SetWindowTheme(IntPtr hwnd, string subAppName, string subIdList);

        [DllImport("dwmapi.dll")]
        static extern int DwmSetWindowAttribute(IntPtr hwnd, int attr, ref int value, int size);

        public static readonly Color Back = Color.FromArgb(051, 051, 051);
        public static readonly Color Cell = Color.FromArgb(048, 048, 048);
        public static readonly Color Edit = Color.FromArgb(025, 025, 025);
        public static readonly Color Button = Color.FromArgb(059, 059, 059);
        public static readonly Color Hot = Color.FromArgb(076, 076, 076);
        public static readonly Color Border = Color.FromArgb(0x4C, 0x4C, 0x4C);
        public static readonly Color Text = Color.FromArgb(0xEA, 0xEA, 0xEA);

        public static readonly Color Selected = Color.FromArgb(46, 67, 76);
        public static readonly Color SelectedText = Color.FromArgb(0xEA, 0xEA, 0xEA);

        private static bool _dark = false;
        public static bool Dark { get { return _dark; } }

        public static readonly string[] StyleNames = ["Windows", "Carbon", "Carbon Oled", "Charcoal Dark Slate", "Obsidian", "Onyx Blue"];

        public static void Setup(string styleName)
        {
            // Every name in StyleNames except "Windows" turns dark mode on; an unknown name leaves
            // it off. A later light call clears _dark but leaves Themed and the table as they are.
            _dark = 
                styleName == "Carbon" ||
                styleName == "Charcoal Dark Slate" ||
                styleName == "Obsidian" ||
                styleName == "Onyx Blue" ||
                styleName == "Carbon Oled";

            if (!_dark) return;

            AcStyle.Themed = true;
            AcStyle.BorderColor = Border;
            AcStyle.EditBack = Edit;
            AcStyle.SetColor(AcColorType.ctButton, Button);
            AcStyle.SetColor(AcColorType.ctText, Text);
            // The window entry takes the Cell grey rather than Edit; edit backgrounds come from
            // EditBack instead.
            AcStyle.SetColor(AcColorType.ctWindow, Cell);
            AcStyle.SetColor(AcColorType.ctHotButton, Hot);
            AcStyle.SetColor(AcColorType.ctHotText, Text);
            AcStyle.SetColor(AcColorType.ctHotWindow, Color.FromArgb(0x3A, 0x3A, 0x3A));
            AcStyle.SetColor(AcColorType.ctSelectedWindow, Selected);
            AcStyle.SetColor(AcColorType.ctSelectedText, SelectedText);
        }

        public static void StyleWindow(IntPtr handle)
        {
            if (!_dark) return;
            int v;
            v = 1; DwmSetWindowAttribute(handle, 20, ref v, 4); // DWMWA_USE_IMMERSIVE_DARK_MODE
            // DWM colour attributes take a COLORREF laid out as 0x00BBGGRR; these greys read the
            // same in either byte order.
            v = 0x2D2D2D; DwmSetWindowAttribute(handle, 35, ref v, 4); // DWMWA_CAPTION_COLOR
            v = 0xEAEAEA; DwmSetWindowAttribute(handle, 36, ref v, 4); // DWMWA_TEXT_COLOR
            v = 0x2D2D2D; DwmSetWindowAttribute(handle, 34, ref v, 4); // DWMWA_BORDER_COLOR
        }

        public static void Apply(Control control)
        {
            if (!_dark) return;

            Colorize(control);

            Hook(control);

            foreach (Control c in control.Controls)
                Apply(c);
        }

        public static void Hook(Control control)
        {
            if (!_dark) return;
            // Removing before adding keeps a single subscription when Apply reaches the same
            // control again, for example through a later ControlAdded.
            control.ControlAdded -= OnControlAdded; control.ControlAdded += OnControlAdded;
        }

        static void OnControlAdded(object sender, ControlEventArgs e)
        {
            if (e.Control != null)
                Apply(e.Control);
        }

        static void DarkScroll(Control c)
        {
            void ApplyDarkScroll()
            {
                try { SetWindowTheme(c.Handle, "DarkMode_Explorer", null); } catch { }
            }
            if (c.IsHandleCreated) ApplyDarkScroll();
            // The theme is applied now if the handle exists and again whenever a new handle is
            // created, because a recreated window starts without it.
            c.HandleCreated += (_, _) => ApplyDarkScroll();
        }

        static void Colorize(Control c)
        {
            if (c is not Form)
                DarkScroll(c);

            if (c is AcControl ac)
            {
                ac.ForeColor = AcStyleManager.Text;
                return;
            }


            // The first matching case wins; DataGridView is left as it is, and anything unlisted,
            // such as labels and panels, gets the page background.
            switch (c)
            {
                case TabPage tab: tab.UseVisualStyleBackColor = false; 
                    tab.BackColor = AcStyleManager.Back; tab.ForeColor = AcStyleManager.Text; break;

                case TextBoxBase tb: tb.BackColor = AcStyleManager.Edit; tb.ForeColor = AcStyleManager.Text; tb.BorderStyle = BorderStyle.None; break;
                case ComboBox or ListBox or TreeView or ListView: c.BackColor = AcStyleManager.Edit; c.ForeColor = AcStyleManager.Text; break;
                case Splitter: c.BackColor = AcStyleManager.Back; break;

                // Buttons need UseVisualStyleBackColor off and flat style for BackColor and the
                // border colour to show.
                case ButtonBase b: 
                    b.UseVisualStyleBackColor = false;
                    b.BackColor = AcStyleManager.Button; b.ForeColor = AcStyleManager.Text;
                    b.FlatStyle = FlatStyle.Flat; b.FlatAppearance.BorderColor = AcStyleManager.Border;
                    break;
                case DateTimePicker or MonthCalendar: c.BackColor = AcStyleManager.Edit; c.ForeColor = AcStyleManager.Text; break;

                case DataGridView:
                    break;

                default: c.BackColor = AcStyleManager.Back; c.ForeColor = AcStyleManager.Text; break;
            }
        }
    }

}
