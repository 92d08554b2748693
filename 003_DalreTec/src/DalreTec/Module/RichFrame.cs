/*
 * A rich-text comment editor with a formatting toolbar, where the editor is bound to the data
 * field "comment". Every font change goes through ApplyFont, whether it comes from the buttons,
 * the name and size boxes or the public size methods. ApplyFont rebuilds the selection's font from
 * the selection's current font or, when that is null, from the editor's own font. Colour changes
 * go straight to SelectionColor. When the selection moves, the name and size boxes are refilled
 * from its font, with updatingStyleBoxes set so that the refill is not applied back to the text.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Zentevik.Controls;
using DalreTec.Base;
using Zentevik.Connector;
using static DalreTec.Base.Res;

namespace DalreTec.Module
{
    public class RichFrame : BaseFrame
    {
		internal AcDBRichEdit RichBox;
		internal AcPanel ToolBar1;
		internal AcButton TextStyleBoldButton;
		internal AcButton TextStyleItalicButton;
		internal AcButton TextStyleUnderlineButton;
		internal AcComboBox TextStyleNameBox;
		internal AcComboBox TextStyleSizeBox;
		internal AcComboBox TextStyleColorBox;
		/// <summary>
		/// True only while RichBoxSelectionChange writes into the name and size boxes; their change
		/// handlers check it and skip applying a font during that time.
		/// </summary>
		private bool updatingStyleBoxes;

        public RichFrame()
        {
            BuildControls();

            TextStyleBoldButton.Click += (_, _) => ToggleStyle(FontStyle.Bold);
            TextStyleItalicButton.Click += (_, _) => ToggleStyle(FontStyle.Italic);
            TextStyleUnderlineButton.Click += (_, _) => ToggleStyle(FontStyle.Underline);
            RichBox.SelectionChanged += (_, _) => RichBoxSelectionChange();

            TextStyleNameBox.SelectedIndexChanged += (_, _) =>
            {
                // An empty font name is ignored, so clearing the box leaves the selection
                // unchanged.
                if (!updatingStyleBoxes && TextStyleNameBox.Text != "")
                    ApplyFont(f => new Font(TextStyleNameBox.Text, f.Size, f.Style));
            };
            TextStyleSizeBox.SelectedIndexChanged += (_, _) =>
            {
                // Text that does not parse as a number, or a size of zero or less, is ignored; for
                // example "abc" or "0" leave the font as it is.
                if (!updatingStyleBoxes && float.TryParse(TextStyleSizeBox.Text, out float size) && size > 0)
                    ApplyFont(f => new Font(f.FontFamily, size, f.Style));
            };
            TextStyleColorBox.SelectedIndexChanged += (_, _) =>
            {
                // The cases follow the order in which the colour names are added to the box in
                // BuildControls, so index 2 sets red; any other index, such as -1, does nothing.
                switch (TextStyleColorBox.SelectedIndex)
                {
                    case 0: SetColorBlack(); break;
                    case 1: SetColorBlue(); break;
                    case 2: SetColorRed(); break;
                    case 3: SetColorGreen(); break;
                    case 4: SetColorYellow(); break;
                    case 5: SetColorPurple(); break;
                }
            };
        }

        // === Toolbar operations (applied to selected text, with current font as fallback) ===

        /// <summary>Apply a change to a given font at the current selection.</summary>
        private void ApplyFont(Func<Font, Font> change)
        {
            // A RichTextBox reports a null SelectionFont when the selection spans more than one
            // font, so the editor's font is used as the base; the change then applies that one
            // font to the whole selection.
            Font current = RichBox.SelectionFont ?? RichBox.Font;
            RichBox.SelectionFont = change(current);
        }

        private void ToggleStyle(FontStyle style)
        {
            // XOR flips only the given flag: a Bold|Italic font toggled with Bold becomes Italic,
            // and toggled again becomes Bold|Italic.
            ApplyFont(f => new Font(f, f.Style ^ style));
        }

        private void SetColor(Color color)
        {
            RichBox.SelectionColor = color;
        }

        public void IncreaseTextSize()
        {
            ApplyFont(f => new Font(f.FontFamily, f.Size + 1, f.Style));
        }

        public void DecreaseTextSize()
        {
            // The size never drops below 1: 1.5 gives Max(1, 0.5) = 1, and 1 stays 1.
            ApplyFont(f => new Font(f.FontFamily, Math.Max(1, f.Size - 1), f.Style));
        }

        public void ResetText()
        {
            RichBox.SelectionFont = RichBox.Font;
            RichBox.SelectionColor = Color.Black;
        }

        private void RichBoxSelectionChange()
        {
            Font f = RichBox.SelectionFont ?? RichBox.Font;
            // Setting Text on the boxes can raise their SelectedIndexChanged; the flag, cleared in
            // finally even on an exception, keeps those handlers from writing the font back.
            updatingStyleBoxes = true;
            try
            {
                TextStyleNameBox.Text = f.FontFamily.Name;
                // The size is truncated to a whole number, so 10.5 shows as "10".
                TextStyleSizeBox.Text = ((int)f.Size).ToString();
            }
            finally
            {
                updatingStyleBoxes = false;
            }
        }

        public void SetColorBlack()  => SetColor(Color.Black);
        public void SetColorBlue()   => SetColor(Color.Blue);
        public void SetColorRed()    => SetColor(Color.Red);
        public void SetColorGreen()  => SetColor(Color.Green);
        public void SetColorYellow() => SetColor(Color.Yellow);
        public void SetColorPurple() => SetColor(Color.Purple);

        private void BuildControls()
        {
			AutoScaleDimensions = new SizeF(96.0F, 96.0F);
			AutoScaleMode = AutoScaleMode.Dpi;
			SuspendLayout();

			ClientSize = new Size(451, 305);

			RichBox = new AcDBRichEdit
			{
				Name = "RichBox",
				Dock = DockStyle.Fill,
				DataField = "comment",
				TabIndex = 0
			};

			ToolBar1 = new AcPanel
			{
				Name = "ToolBar1",
				Dock = DockStyle.Top,
				Height = 28,
				Padding = new Padding(2, 2, 2, 2),
				TabIndex = 1
			};

			TextStyleBoldButton = new AcButton
			{
				Name = "TextStyleBoldButton",
				Text = "F",
				Font = new Font(Font.FontFamily, 9f, FontStyle.Bold, GraphicsUnit.Point),
				Dock = DockStyle.Left,
				Width = 26
			};

			TextStyleItalicButton = new AcButton
			{
				Name = "TextStyleItalicButton",
				Text = "I",
				Font = new Font(Font.FontFamily, 9f, FontStyle.Italic, GraphicsUnit.Point),
				Dock = DockStyle.Left,
				Width = 26
			};

			TextStyleUnderlineButton = new AcButton
			{
				Name = "TextStyleUnderlineButton",
				Text = "U",
				Font = new Font(Font.FontFamily, 9f, FontStyle.Underline, GraphicsUnit.Point),
				Dock = DockStyle.Left,
				Width = 26
			};

			TextStyleNameBox = new AcComboBox
			{
				Name = "TextStyleNameBox",
				Dock = DockStyle.Left,
				Width = 148
			};
			TextStyleNameBox.Items.AddRange(new object[] { "Arial", "Calibri", "Tahoma", "Times New Roman", "Courier New" });

			TextStyleSizeBox = new AcComboBox
			{
				Name = "TextStyleSizeBox",
				Dock = DockStyle.Left,
				Width = 64
			};
			TextStyleSizeBox.Items.AddRange(new object[] { "7", "9", "11", "13", "15", "18", "24", "32", "48", "72" });

			TextStyleColorBox = new AcComboBox
			{
				Name = "TextStyleColorBox",
				Dock = DockStyle.Left,
				Width = 110
			};
			TextStyleColorBox.Items.AddRange(new object[] { "Schwarz", "Blau", "Rot", "Grün", "Gelb", "Violett" });

			// Reverse order so the controls are laid out left-to-right
			// (Dock = Left stacks each new control against the previous one).
			var spacer1 = new Panel { Dock = DockStyle.Left, Width = 8 };
			var spacer2 = new Panel { Dock = DockStyle.Left, Width = 8 };
			ToolBar1.Controls.Add(TextStyleColorBox);
			ToolBar1.Controls.Add(spacer1);
			ToolBar1.Controls.Add(TextStyleSizeBox);
			ToolBar1.Controls.Add(TextStyleNameBox);
			ToolBar1.Controls.Add(spacer2);
			ToolBar1.Controls.Add(TextStyleUnderlineButton);
			ToolBar1.Controls.Add(TextStyleItalicButton);
			ToolBar1.Controls.Add(TextStyleBoldButton);

			Controls.Add(RichBox);
			Controls.Add(ToolBar1);
			ResumeLayout(false);
		}
    }
}
