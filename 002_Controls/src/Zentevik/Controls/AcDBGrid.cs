/*
 * Binds a DataGridView to an AcDataSource's Binding and adds checkbox, combo and rich-text columns
 * on top of the standard grid. AddColumn stores each column's options in a parallel list that is
 * read by grid column index. OnCellPainting reads those options to draw the special cells itself.
 * One hidden ComboBox is shared by all combo columns and is laid over the current cell, and one
 * RichTextBox that is never shown converts RTF to plain text. Entering a checkbox or combo cell
 * makes the grid read-only until the cell is left, so values change only through Space, a left
 * click or the overlaid combo.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using System.Drawing;

namespace Zentevik.Controls;

/// <summary>
/// Grid bound to an AcDataSource. Supports checkbox, combo-box and rich-text
/// columns (defined via AddColumn with AcControlOptions).
/// </summary>
public class AcDBGrid : DataGridView
{
    /// <summary>
    /// One entry per column created by AddColumn, in the same order, so entries match grid column
    /// indexes only while every column comes from AddColumn; readers check FColumns.Count before
    /// indexing.
    /// </summary>
    private readonly List<AcDBColumn> FColumns = new();

    private AcControlOptions FControlOptions;
    /// <summary>
    /// Whether the grid was editable before MyColEnter forced ReadOnly; MyColExit restores ReadOnly
    /// from it on every cell leave.
    /// </summary>
    private bool FBackupEditing;
    private AcDataSource? FDataSource;
    /// <summary>
    /// When set, Space and left clicks on checkbox columns write the field through this record set
    /// directly; otherwise they go through SwitchCheckBox on FDataSource.
    /// </summary>
    private AcDataSource? FRecordSet;

    /// <summary>
    /// Shared by every combo column: its Tag holds the index of the last column added with a
    /// non-empty list SQL, and painting moves it over the current cell.
    /// </summary>
    private readonly ComboBox FComboBox;
    /// <summary>
    /// Never added to Controls, so it is never shown; it only turns RTF into plain text for
    /// painting and copying, and Dispose has to free it here.
    /// </summary>
    private readonly RichTextBox FRichEdit;

    public AcDBGrid()
    {
        AutoGenerateColumns = false;
        ColumnHeadersVisible = false;
        RowHeadersVisible = false;
        AllowUserToResizeRows = false;
        AllowUserToAddRows = false;
        BackgroundColor = AcStyle.StyleColor(SystemColors.Window);
        BorderStyle = BorderStyle.None;
        if (AcStyle.Themed)
        {
            EnableHeadersVisualStyles = false;
            GridColor = AcStyle.StyleColor(SystemColors.ControlDark);
            DefaultCellStyle.BackColor = AcStyle.StyleColor(SystemColors.Window);
            DefaultCellStyle.ForeColor = AcStyle.StyleColor(SystemColors.WindowText);
            DefaultCellStyle.SelectionBackColor = AcStyle.StyleColor(SystemColors.Highlight);
            DefaultCellStyle.SelectionForeColor = AcStyle.StyleColor(SystemColors.HighlightText);
            ColumnHeadersDefaultCellStyle.BackColor = AcStyle.StyleColor(SystemColors.Control);
            ColumnHeadersDefaultCellStyle.ForeColor = AcStyle.StyleColor(SystemColors.ControlText);
            RowHeadersDefaultCellStyle.BackColor = AcStyle.StyleColor(SystemColors.Control);
            RowHeadersDefaultCellStyle.ForeColor = AcStyle.StyleColor(SystemColors.ControlText);
        }
        CellBorderStyle = DataGridViewCellBorderStyle.Single;
        // Captured now, and again in ControlOptions, because ReadOnly changes afterwards.
        FBackupEditing = !ReadOnly;
        CellEnter += MyColEnter;
        CellLeave += MyColExit;
        Margin = new Padding(8);

        FRichEdit = new RichTextBox { Visible = false };
        FComboBox = new ComboBox { Visible = false, DropDownStyle = ComboBoxStyle.DropDownList };
        // As a child of the grid, the combo can be placed with cell bounds, which are in grid
        // coordinates.
        if (!DesignMode)
            Controls.Add(FComboBox);
        // Enter in the combo writes the value and gives focus back to the grid; leaving the combo
        // writes it only when the source has AutoEdit.
        FComboBox.KeyDown += MyBoxKeyDown;
        FComboBox.Leave += ComboExit;
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            // Detaches every handler this grid attached to its own events and to the current
            // source, so a disposed grid gets no more notifications.
            CellEnter -= MyColEnter;
            CellLeave -= MyColExit;
            if (FDataSource != null)
            {
                FDataSource.Binding.DataSourceChanged -= BindingDataSourceChanged;
                FDataSource.TableChanging -= SourceTableChanging;
            }
            // Controls are disposed by the base container
            FRichEdit.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Replaces the base DataSource with an AcDataSource; the base grid is bound to its Binding,
    /// and assigning null unbinds it.
    /// </summary>
    public AcDataSource? DataSource
    {
        get => FDataSource;
        set
        {
            // Detaches from the old source first, so that a source that is replaced no longer
            // rebinds or ends edits in this grid.
            if (FDataSource != null)
            {
                FDataSource.Binding.DataSourceChanged -= BindingDataSourceChanged;
                FDataSource.TableChanging -= SourceTableChanging;
            }
            FDataSource = value;
            base.DataSource = FDataSource?.Binding;
            if (FDataSource != null)
            {
                FDataSource.Binding.DataSourceChanged += BindingDataSourceChanged;
                FDataSource.TableChanging += SourceTableChanging;
            }
        }
    }

    // Monos DataGridView bringt eine offene Zellbearbeitung nicht in die neue Tabelle und meldet danach das Verlassen
    // einer Zelle ohne Zeile (ArgumentOutOfRangeException): die Bearbeitung vorher beenden, wie beim Neubinden
    private void SourceTableChanging(object? sender, EventArgs e)
    {
        // EndEdit tries to commit the open cell edit; if that fails, the edit is discarded so no
        // editor is left across the table switch.
        if (IsCurrentCellInEditMode && !EndEdit())
            CancelEdit();
    }

    // Monos DataGridView ordnet die Spalten ihren Feldern nur beim Binden zu: eine neue Tabelle der Quelle neu binden
    private void BindingDataSourceChanged(object? sender, EventArgs e)
    {
        // Clearing first means the second assignment counts as a new value for the base grid even
        // though the Binding instance is the same, which forces the column mapping to run again.
        base.DataSource = null;
        base.DataSource = FDataSource?.Binding;
    }

    /// <summary>
    /// Adds a non-sortable, bound column and its options entry. The column is read-only when
    /// coReadOnly is set. Any alignment other than Right or Center becomes left alignment.
    /// </summary>
    public AcDBGridColumn AddColumn(string ACaption, string AFieldName, int AWidth = 100, string AListSql = "",
        HorizontalAlignment AAlign = HorizontalAlignment.Left, AcControlOptions options = AcControlOptions.None)
    {
        var AColumn = new AcDBGridColumn
        {
            FieldName = AFieldName,
            HeaderText = ACaption,
            ReadOnly = options.HasFlag(AcControlOptions.coReadOnly),
            Width = AWidth,
            SortMode = DataGridViewColumnSortMode.NotSortable,
        };
        AColumn.DefaultCellStyle.Alignment = AAlign switch
        {
            HorizontalAlignment.Right => DataGridViewContentAlignment.MiddleRight,
            HorizontalAlignment.Center => DataGridViewContentAlignment.MiddleCenter,
            _ => DataGridViewContentAlignment.MiddleLeft,
        };
        AColumn.HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
        Columns.Add(AColumn);

        FColumns.Add(new AcDBColumn { FOptions = options });
        // A non-empty list SQL makes this column the combo's target: its index goes into the Tag
        // that GetComboBoxValue reads, and earlier items are removed. The SQL text is only tested
        // for emptiness here.
        if (AListSql != "" && FComboBox != null)
        {
            FComboBox.Tag = AColumn.Index;
            FComboBox.Items.Clear();
        }
        return AColumn;
    }

    private void GetComboBoxValue()
    {
        // An unset Tag falls back to column 0.
        int AIdx = (int)(FComboBox.Tag ?? 0);
        var AColumn = (AcDBGridColumn)Columns[AIdx];
        // Without a record set or a selected item nothing is written.
        if (FRecordSet == null || FComboBox.SelectedIndex < 0) return;
        FRecordSet.Edit();
        // The selected position indexes the column's PickList, so the stored value is the
        // pick-list entry. For example, selected index 2 stores PickList[2].
        FRecordSet.FieldByName(AColumn.FieldName).AsString = AColumn.PickList[FComboBox.SelectedIndex];
    }

    /// <summary>
    /// 1 when column headers are visible, else 0.
    /// </summary>
    public int TitleOffset => ColumnHeadersVisible ? 1 : 0;

    public AcDataSource? RecordSet
    {
        get => FRecordSet;
        set
        {
            // Also routes through DataSource, so the grid binds to the same source that checkbox
            // writes target.
            FRecordSet = value;
            DataSource = FRecordSet;
        }
    }

    public AcControlOptions ControlOptions
    {
        get => FControlOptions;
        // Most flags act in one direction only: a set flag turns on its feature, and a cleared
        // flag does not turn it back off. coRowResize is the exception and is applied both ways.
        // For example, setting coHeader shows the headers, and a later value without coHeader
        // leaves them visible.
        set
        {
            FControlOptions = value;
            if (!FControlOptions.HasFlag(AcControlOptions.coReadOnly))
                ReadOnly = false;                                    // editing is allowed
            if (FControlOptions.HasFlag(AcControlOptions.coResize))
                AllowUserToResizeColumns = true;                     // let user resize columns
            AllowUserToResizeRows = FControlOptions.HasFlag(AcControlOptions.coRowResize);
            if (FControlOptions.HasFlag(AcControlOptions.coHeader))
                ColumnHeadersVisible = true;                         // show column headers
            if (FControlOptions.HasFlag(AcControlOptions.coRowSelect))
                SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            if (FControlOptions.HasFlag(AcControlOptions.coMultiSelect))
            {
                MultiSelect = true;                                  // allow multiple rows selected
                RowHeadersVisible = true;
            }
            // Recorded after the flags are applied, so cell exits restore the editability chosen
            // here.
            FBackupEditing = !ReadOnly;
        }
    }

    // Toggles a boolean field (check box behaviour) on the assigned recordset
    private void SwitchCheckBox(AcDBGridColumn AColumn)
    {
        // Needs a source that either has AutoEdit or is already in edit mode, plus a writable
        // column and a modifiable field. Boolean fields are negated, and any other field toggles
        // between 0 and 255. For example, 7 becomes 0 and 0 becomes 255.
        if (FDataSource == null) return;
        if (!FDataSource.AutoEdit && FDataSource.State != AcDataState.dsEdit) return;
        var AField = FDataSource.FieldByName(AColumn.FieldName);
        if (FColumns[AColumn.Index].FOptions.HasFlag(AcControlOptions.coReadOnly) || AField == null || !AField.CanModify) return;
        if (FDataSource.State != AcDataState.dsEdit) FDataSource.Edit();
        if (AField.DataType == AcFieldType.ftBoolean)
            AField.AsBoolean = !AField.AsBoolean;
        else
            AField.AsInteger = AField.AsInteger != 0 ? 0 : 255;
        // Repaints so the custom-drawn check box shows the new value.
        Invalidate();
    }

    protected override void OnCellBeginEdit(DataGridViewCellCancelEventArgs e)
    {
        // A cell edit opens only while the source is editing: with AutoEdit the source is put into
        // edit mode, otherwise the cell edit is cancelled.
        if (FDataSource != null && !FDataSource.Editing)
        {
            if (FDataSource.AutoEdit) FDataSource.Edit();
            else e.Cancel = true;
        }
        base.OnCellBeginEdit(e);
    }

    /// <summary>
    /// Custom-paints only cells of checkbox, combo or rich columns that have a field name; every
    /// other cell keeps the base painting.
    /// </summary>
    protected override void OnCellPainting(DataGridViewCellPaintingEventArgs e)
    {
        base.OnCellPainting(e);
        if (e.Handled || e.RowIndex < 0 || e.ColumnIndex < 0)
            return;
        if (e.ColumnIndex > FColumns.Count - 1)
            return;
        if (Columns[e.ColumnIndex] is not AcDBGridColumn AColumn)
            return;
        if (AColumn.FieldName == "") // disabled column
            return;

        AcControlOptions AOptions = FColumns[e.ColumnIndex].FOptions;

        // Only styled columns (check box / combo / rich text) need custom painting
        if (!AOptions.HasFlag(AcControlOptions.coCheckBox) && !AOptions.HasFlag(AcControlOptions.coCombo) &&
            !AOptions.HasFlag(AcControlOptions.coRich))
            return;

        Graphics ACanvas = e.Graphics;
        Rectangle ABounds = e.CellBounds;
        // DBNull is treated like null, so such a cell paints unchecked or empty.
        object? AValue = e.Value == DBNull.Value ? null : e.Value;

        // Paints the background and the selection colour before the custom content is drawn over
        // it.
        e.PaintBackground(e.ClipBounds, (e.State & DataGridViewElementStates.Selected) != 0);

        bool ASelected = (e.State & DataGridViewElementStates.Selected) != 0;
        Color ATextColor = ASelected ? e.CellStyle.SelectionForeColor : e.CellStyle.ForeColor;
        Color ABackColor = ASelected ? e.CellStyle.SelectionBackColor : e.CellStyle.BackColor;
        if (!Enabled)
            ATextColor = AcStyle.StyleColor(SystemColors.GrayText);

        if (AOptions.HasFlag(AcControlOptions.coCheckBox))
        {
            // The box is at most 13 pixels and shrinks with short rows, centred in the cell. For
            // example, in a 100×20 cell the box is 13 at offset (43, 3), and in a 12-pixel-high
            // row it is 8.
            int ABoxSize = Math.Min(13, ABounds.Height - 4);
            var ABoxBounds = new Rectangle(ABounds.Left + (ABounds.Width - ABoxSize) / 2,
                ABounds.Top + (ABounds.Height - ABoxSize) / 2, ABoxSize, ABoxSize);
            // Any non-zero value shows as checked, including 255 and true.
            var AState = AValue != null && Convert.ToInt32(AValue) != 0
                ? (Enabled ? CheckBoxState.CheckedNormal : CheckBoxState.CheckedDisabled)
                : (Enabled ? CheckBoxState.UncheckedNormal : CheckBoxState.UncheckedDisabled);
            CheckBoxRenderer.DrawCheckBox(ACanvas, ABoxBounds.Location, AState);
        }
        else if (AOptions.HasFlag(AcControlOptions.coCombo))
        {
            string AText = AValue?.ToString() ?? "";
            // The stored value is looked up in PickList, and the combo item at that position is
            // shown. A value that is not found is drawn as it is. For example, with PickList
            // ["A","B"], value "B" shows Items[1].
            int AItemIdx = AColumn.PickList.IndexOf(AText);
            if (AItemIdx >= 0 && AItemIdx < FComboBox.Items.Count)
                AText = FComboBox.Items[AItemIdx]?.ToString() ?? "";
            TextRenderer.DrawText(ACanvas, AText, e.CellStyle.Font,
                new Point(ABounds.Left + 6, ABounds.Top + 4), ATextColor,
                TextFormatFlags.NoPadding);
        }
        else if (AOptions.HasFlag(AcControlOptions.coRich))
        {
            string ARich = AValue?.ToString() ?? "";
            FRichEdit.ForeColor = ATextColor;
            FRichEdit.BackColor = ABackColor;
            // Loads the value as RTF into the hidden box; text that is not valid RTF is loaded as
            // plain text instead.
            try
            {
                FRichEdit.Rtf = ARich;
            }
            catch (ArgumentException)
            {
                FRichEdit.Text = ARich; // not valid RTF -> plain text
            }
            // Newlines become spaces so the text draws on one line, and it ends with an ellipsis
            // if it is too long.
            TextRenderer.DrawText(ACanvas, FRichEdit.Text.Replace("\n", " "), e.CellStyle.Font,
                Rectangle.FromLTRB(ABounds.Left + 8, ABounds.Top + 4, ABounds.Right, ABounds.Bottom), ATextColor,
                TextFormatFlags.EndEllipsis | TextFormatFlags.NoPadding);
        }

        // Position the in-place combo box over the current cell
        if (ASelected && FComboBox != null && FComboBox.Visible &&
            e.RowIndex == CurrentCell?.RowIndex && e.ColumnIndex == CurrentCell?.ColumnIndex)
        {
            // Painting is the only place the combo follows its cell, so scrolling or resizing
            // moves it at the next repaint. Its selection is synchronised with the cell value
            // here.
            FComboBox.SetBounds(ABounds.Left + 1, ABounds.Top, ABounds.Width + 1, ABounds.Height);
            string AText = AValue?.ToString() ?? "";
            int AItemIdx = AColumn.PickList.IndexOf(AText);
            if (AItemIdx >= 0 && AItemIdx < FComboBox.Items.Count)
                FComboBox.SelectedIndex = AItemIdx;
        }

        // Stops the base grid from drawing its own content over the custom painting.
        e.Handled = true;
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
        // Without a source or a current cell the base grid handles the key alone.
        if (FDataSource == null || CurrentCell == null)
        {
            base.OnKeyDown(e);
            return;
        }
        var AColumn = Columns[CurrentCell.ColumnIndex] as AcDBGridColumn;
        string AFieldName = AColumn?.FieldName ?? "";
        int AColIdx = CurrentCell.ColumnIndex;

        switch (e.KeyCode)
        {
            case Keys.Enter:
                // Enter moves focus into the visible combo, where a second Enter writes the
                // selection back.
                if (FComboBox != null && FComboBox.Visible)
                    FComboBox.Focus();
                break;
            case Keys.Space:
                // Through the record set a checkbox always toggles as an integer between 0 and
                // 255, and is put into edit mode without an AutoEdit check. Without a record set,
                // SwitchCheckBox applies the source's rules instead.
                if (FRecordSet != null)
                {
                    if (AColIdx < FColumns.Count && FColumns[AColIdx].FOptions.HasFlag(AcControlOptions.coCheckBox))
                    {
                        var AField = FRecordSet.FieldByName(AFieldName);
                        if (!FColumns[AColIdx].FOptions.HasFlag(AcControlOptions.coReadOnly) && AField != null && AField.CanModify)
                        {
                            FRecordSet.Edit();
                            if (AField.AsInteger != 0)
                                AField.AsInteger = 0;
                            else
                                AField.AsInteger = 255;
                        }
                    }
                }
                else if (AColumn != null)
                {
                    SwitchCheckBox(AColumn);
                }
                break;
        }

        // Every key except Ctrl+Delete, including Enter and Space, still reaches the base grid
        // after the handling above.
        if (!(e.Control && e.KeyCode == Keys.Delete))
            base.OnKeyDown(e);
    }

    // Monos DataGridView verwirft beim Abbrechen (Esc) den Zelleditor samt Fokus: das Grid nimmt ihn zurück,
    // sonst erreicht keine Taste und kein Tastenkürzel des Formulars es mehr
    protected override bool ProcessDialogKey(Keys keyData)
    {
        // Computed before the base call, because the base call leaves edit mode on Escape.
        bool cancel = keyData == Keys.Escape && IsCurrentCellInEditMode;
        bool result = base.ProcessDialogKey(keyData);
        if (cancel && !ContainsFocus)
            Focus();
        return result;
    }

    protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
    {
        // Ctrl+C and Ctrl+Insert copy the current cell's displayed text, as long as no editor or
        // combo has focus and at most one row is selected. In any other case the base grid handles
        // the keys.
        if (keyData == (Keys.Control | Keys.C) || keyData == (Keys.Control | Keys.Insert))
        {
            if (!IsCurrentCellInEditMode && (FComboBox == null || !FComboBox.ContainsFocus))
            {
                if (CurrentCell is { RowIndex: >= 0, ColumnIndex: >= 0 } && SelectedRows.Count <= 1)
                {
                    string AText = CellDisplayText(CurrentCell.RowIndex, CurrentCell.ColumnIndex);
                    try
                    {
                        // Empty text clears the clipboard rather than leaving older content there.
                        // Clipboard errors are ignored, and the key still counts as handled.
                        if (AText == "") Clipboard.Clear();
                        else Clipboard.SetText(AText);
                    }
                    catch (ExternalException) { }
                    return true;
                }
            }
        }
        return base.ProcessCmdKey(ref msg, keyData);
    }

    // Returns the text a cell *displays* (resolves combo codes/keys to their
    // readable value and rich text to its plain text).
    private string CellDisplayText(int ARow, int ACol)
    {
        object? AValue = Rows[ARow].Cells[ACol].Value;
        // Null and DBNull copy as empty text.
        if (AValue == null || AValue == DBNull.Value)
            return "";
        if (ACol < FColumns.Count && Columns[ACol] is AcDBGridColumn ACellColumn)
        {
            AcControlOptions AOpt = FColumns[ACol].FOptions;
            if (AOpt.HasFlag(AcControlOptions.coCombo))
            {
                // A combo value that is not found in PickList falls through to the formatted value
                // below.
                int AIdx = ACellColumn.PickList.IndexOf(AValue.ToString() ?? "");
                if (AIdx >= 0 && AIdx < FComboBox.Items.Count)
                    return FComboBox.Items[AIdx]?.ToString() ?? "";
            }
            else if (AOpt.HasFlag(AcControlOptions.coRich))
            {
                // Invalid RTF is taken as plain text, the same way painting handles it.
                try { FRichEdit.Rtf = AValue.ToString(); }
                catch (ArgumentException) { FRichEdit.Text = AValue.ToString() ?? ""; }
                return FRichEdit.Text;
            }
        }
        return Rows[ARow].Cells[ACol].FormattedValue?.ToString() ?? AValue.ToString() ?? "";
    }

    private void MyBoxKeyDown(object? ASender, KeyEventArgs e)
    {
        // Only Enter commits the combo selection; Handled keeps the key from going any further.
        if (e.KeyCode == Keys.Enter)
        {
            GetComboBoxValue();
            Focus();
            e.Handled = true;
        }
    }

    private void ComboExit(object? ASender, EventArgs e)
    {
        // Leaving the combo writes the selection only for a source with AutoEdit; without it, only
        // Enter writes.
        if (FDataSource == null || !FDataSource.AutoEdit)
            return;
        GetComboBoxValue();
    }

    // Monos DataGridView nimmt beim Klick den Fokus nicht (etwa nach einem geschlossenen Dialog): ohne ihn erreichen
    // Tasten und Tastenkürzel des Formulars das Grid nicht
    protected override void OnMouseDown(MouseEventArgs e)
    {
        if (!ContainsFocus)
            Focus();
        // Wie unter .NET ändert ein Rechtsklick die Auswahl nicht (Monos Grid wählt die Zeile unter der Maus):
        // das Kontextmenü arbeitet auf den gewählten Zeilen
        if (e.Button == MouseButtons.Right)
            return;
        // A right click returns before this, so the base grid never gets the mouse-down and the
        // selection stays as it was.
        base.OnMouseDown(e);
    }

    protected override void OnCellMouseUp(DataGridViewCellMouseEventArgs e)
    {
        base.OnCellMouseUp(e);
        if (FDataSource == null) return;
        // Only a left click inside a checkbox column's cell toggles, and it runs after the base
        // grid's own mouse-up handling.
        if (e.Button == MouseButtons.Left && e.ColumnIndex >= 0 && e.RowIndex >= 0 && e.ColumnIndex < FColumns.Count &&
            FColumns[e.ColumnIndex].FOptions.HasFlag(AcControlOptions.coCheckBox))
        {
            var AColumn = Columns[e.ColumnIndex] as AcDBGridColumn;
            if (AColumn != null)
            {
                if (FRecordSet != null)
                {
                    string AFieldName = AColumn.FieldName;
                    var AField = FRecordSet.FieldByName(AFieldName);
                    if (FColumns[e.ColumnIndex].FOptions.HasFlag(AcControlOptions.coReadOnly) || AField == null || !AField.CanModify) return;
                    FRecordSet.Edit();
                    // Same integer toggle as Space through the record set: 0 becomes 255, and
                    // anything else becomes 0.
                    if (AField.AsInteger == 0)
                        AField.AsInteger = 255;
                    else
                        AField.AsInteger = 0;
                }
                else
                {
                    SwitchCheckBox(AColumn);
                }
            }
        }
    }

    private void MyColEnter(object? ASender, DataGridViewCellEventArgs e)
    {
        // Columns without an options entry are left alone.
        if (e.ColumnIndex < 0 || e.ColumnIndex >= FColumns.Count)
            return;
        AcControlOptions AOptions = FColumns[e.ColumnIndex].FOptions;
        if (AOptions.HasFlag(AcControlOptions.coCheckBox) || AOptions.HasFlag(AcControlOptions.coCombo))
        {
            // Checkbox and combo cells make the whole grid read-only, so no text editor opens in
            // them; the previous editability is saved first.
            FBackupEditing = !ReadOnly;
            ReadOnly = true;
        }
        if (AOptions.HasFlag(AcControlOptions.coCombo) && FComboBox != null)
            FComboBox.Visible = true;
    }

    private void MyColExit(object? ASender, DataGridViewCellEventArgs e)
    {
        // Runs on every cell leave and restores editability from the saved value. For example, an
        // editable grid entering a combo cell saves true and becomes read-only, and leaving it
        // sets ReadOnly back to false.
        ReadOnly = !FBackupEditing;
        if (FComboBox != null)
            FComboBox.Visible = false;
    }
}
