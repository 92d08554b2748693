/*
 * A group box that builds one RadioButton per string given to Items and lays the buttons out in a
 * grid of Columns columns. It recomputes their positions whenever Items, Columns or its size
 * changes. Each button's Tag holds its position, which the CheckedChanged handler copies into
 * _selectedIndex before raising SelectedIndexChanged. Setting SelectedIndex checks the buttons
 * itself and, through the _updating flag, does not raise that event.
 */
using Zentevik.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace DalreTec.Base;

// Gruppenfeld mit Radiobuttons; die Optionen kommen über 'Items'
public class RadioGroupBox : AcGroupBox
{
    private readonly List<RadioButton> _buttons = new List<RadioButton>();
    private int _columns = 1;
    private bool _updating;
    /// <summary>
    /// -1 means nothing is selected; the value changes only when a button is clicked or
    /// SelectedIndex is set.
    /// </summary>
    private int _selectedIndex = -1;

    public event EventHandler? SelectedIndexChanged;

    public int Columns
    {
        get { return _columns; }
        set { _columns = Math.Max(1, value); Arrange(); }
    }

    public IReadOnlyList<string> Items
    {
        // Builds a new list of the button texts on each read, so changing the result does not
        // change the buttons.
        get { return _buttons.Select(b => b.Text).ToList(); }
        set
        {
            foreach (var b in _buttons) Controls.Remove(b);
            _buttons.Clear();
            int index = 0;
            foreach (string text in value)
            {
                var rb = new RadioButton { Text = text, Tag = index++, AutoSize = false };
                rb.CheckedChanged += (s, _) =>
                {
                    // Only the button that became checked reports; the sibling that is unchecked
                    // at the same moment returns here.
                    if (_updating || !((RadioButton)s!).Checked) return;
                    _selectedIndex = (int)((RadioButton)s!).Tag!;
                    SelectedIndexChanged?.Invoke(this, EventArgs.Empty);
                };
                _buttons.Add(rb);
                Controls.Add(rb);
            }
            Arrange();
        }
    }

    public int SelectedIndex
    {
        get { return _selectedIndex; }
        set
        {
            _updating = true;
            try
            {
                _selectedIndex = value;
                // A value outside 0..Count-1, such as -1, leaves every button unchecked, but the
                // value is still stored.
                for (int i = 0; i < _buttons.Count; i++) _buttons[i].Checked = i == value;
            }
            finally { _updating = false; }
        }
    }

    protected override void OnResize(EventArgs e)
    {
        base.OnResize(e);
        Arrange();
    }

    private void Arrange()
    {
        if (_buttons.Count == 0) return;
        // Rows are rounded up: 5 buttons in 2 columns give (5 + 1) / 2 = 3 rows.
        int rows = (_buttons.Count + _columns - 1) / _columns;
        int titleHeight = Font.Height + 4;
        // Cells share the width minus an 8-pixel margin, and the height left below the title; for
        // example, a width of 208 with 2 columns gives 100-pixel cells. The minimums of 20 and 18
        // keep cells usable when the box is small.
        int cellWidth = Math.Max(20, (Width - 8) / _columns);
        int cellHeight = Math.Max(18, (Height - titleHeight - 4) / rows);
        for (int i = 0; i < _buttons.Count; i++)
        {
            // Buttons fill the grid row by row: with 2 columns, index 3 lands in column 1 of row
            // 1, at x = 4 + cellWidth.
            _buttons[i].SetBounds(4 + (i % _columns) * cellWidth, titleHeight + (i / _columns) * cellHeight, cellWidth - 2, cellHeight);
        }
    }
}
