/*
 * Lists the change history of one parent record in a read-only grid and lets a recent entry's
 * comment be corrected in the memo below it. LoadData fills HistorySource from the updates table,
 * newest first. Each time the grid's current row changes or binding completes, ShowCurrent stores
 * that row in _shown, shows its comment and unlocks the memo only if CanCorrect allows it. Leaving
 * the memo saves a changed comment for _shown's id.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using Zentevik.Connector;
using Zentevik.Controls;
using DalreTec.Base;
using static DalreTec.Base.Res;

namespace DalreTec.Module;

public class HistoryFrame : BaseFrame
{
    private readonly AcDataSource HistorySource = new AcDataSource();
    /// <summary>
    /// The row whose comment the memo shows and that SaveCorrection writes to; null when no valid
    /// row is current.
    /// </summary>
    private DataRow _shown;

    internal AcSplitter Splitter1;
    internal AcDBGrid HistoryGrid;
    internal AcDBMemo HistoryCommentBox;

    public HistoryFrame()
    {
        BuildControls();

        HistoryGrid.DataSource = HistorySource;

        HistoryGrid.AddColumn(Term.Date, "date", 157, "", HorizontalAlignment.Left, AcControlOptions.coReadOnly);
        HistoryGrid.AddColumn(Term.Action, "action_text", 110, "", HorizontalAlignment.Left, AcControlOptions.coReadOnly);
        HistoryGrid.AddColumn(Term.User2, "user_name", 154, "", HorizontalAlignment.Left, AcControlOptions.coReadOnly);

        Resize += (_, _) => UpdateColumnWidths();

        HistoryGrid.AllowUserToResizeRows = false;
        HistoryGrid.AllowUserToResizeColumns = false;

        // Clearing the binding set in BuildControls leaves the memo unbound, so its text comes
        // only from ShowCurrent and is written only by SaveCorrection.
        HistoryCommentBox.DataField = "";
        HistoryCommentBox.AccessibleDescription = "";

        HistoryGrid.CurrentCellChanged += (_, _) => ShowCurrent();
        HistoryGrid.DataBindingComplete += (_, _) => ShowCurrent();
        HistoryCommentBox.Enter += (_, _) => ApplyReadOnly();
        HistoryCommentBox.Leave += (_, _) => SaveCorrection();
    }

    // Das ungebundene AcDBMemo schaltet sein Eingabefeld selbst auf schreibgeschützt; Korrekturen brauchen es offen
    private void ApplyReadOnly()
    {
        ((TextBoxBase)HistoryCommentBox).ReadOnly = HistoryCommentBox.ReadOnly;
    }

    /// <summary>
    /// The grid row index is used directly as the table position, so the grid and the table must
    /// share row order; null is returned when there is no table or no valid current row.
    /// </summary>
    private DataRow CurrentRow()
    {
        var table = HistorySource.Table;
        var index = HistoryGrid.CurrentRow?.Index ?? -1;

        if (table == null || index < 0 || index >= table.Rows.Count) return null;

        return table.Rows[index];
    }

    /// <summary>
    /// An entry is editable only while it has a date at most 24 hours old, and only by a user with
    /// admin level above zero or the entry's own user, compared without case; an entry dated 25
    /// hours ago stays locked even for admins.
    /// </summary>
    private bool CanCorrect(DataRow row)
    {
        if (Connector == null) return false;
        if (row["date"] is DBNull || DateTime.Now - Convert.ToDateTime(row["date"]) > TimeSpan.FromHours(24)) return false;

        return Connector.GetAdminLevel() > 0 ||
               string.Equals(Convert.ToString(row["user_name"]), Connector.UserName, StringComparison.OrdinalIgnoreCase);
    }

    private void ShowCurrent()
    {
        _shown = CurrentRow();

        HistoryCommentBox.Text = _shown != null && _shown["comment"] is not DBNull ? Convert.ToString(_shown["comment"]) ?? "" : "";
        HistoryCommentBox.ReadOnly = _shown == null || !CanCorrect(_shown);
        ApplyReadOnly();
    }

    private void SaveCorrection()
    {
        // The read-only flag set by ShowCurrent also serves as the permission check here.
        if (_shown == null || Connector == null || HistoryCommentBox.ReadOnly) return;
        if (!_shown.Table.Columns.Contains("id")) return;

        var oldComment = _shown["comment"] is not DBNull ? Convert.ToString(_shown["comment"]) ?? "" : "";
        // Unchanged text, such as after just tabbing through the memo, skips the database call.
        if (HistoryCommentBox.Text == oldComment) return;

        Connector.DoUpdate("updates", ["comment"], [HistoryCommentBox.Text], $"id = {Connector.VarToSql(_shown["id"])}", false);

        // Updating the cached row makes later comparisons and re-shows match the saved text
        // without reloading.
        _shown["comment"] = HistoryCommentBox.Text;
    }

    public void LoadData(int parentType, string parentId)
    {
        if (Connector == null) return;

        // The subquery turns each numeric action code into its name from generics, which gives the
        // grid its action_text column.
        var sql = "SELECT *, (SELECT name FROM generics WHERE (table_name = " + Connector.VarToSql("updates") + ") AND (field_name = " +
                  Connector.VarToSql("action") + ") AND (no = updates.action)) AS action_text FROM updates WHERE (parent_type = " +
                  parentType + ") AND (parent_id = " + Connector.VarToSql(parentId) + ") ORDER BY date DESC;";

        HistorySource.Table = Connector.OpenQuery(sql);
        HistorySource.Refresh();
    }

    private void UpdateColumnWidths()
    {
        if (HistoryGrid.Columns.Count < 3) return;

        // Columns 1 and 2 split the width left after column 0, less 2 each, but not below column
        // 1's minimum; a width of 451 with column 0 at 157 gives (451 - 157) / 2 - 2 = 145.
        var width = Math.Max((HistoryGrid.ClientSize.Width - HistoryGrid.Columns[0].Width) / 2 - 2, HistoryGrid.Columns[1].MinimumWidth);
        HistoryGrid.Columns[1].Width = width;
        HistoryGrid.Columns[2].Width = width;
    }

    private void BuildControls()
    {
        AutoScaleDimensions = new SizeF(96F, 96F);
        AutoScaleMode = AutoScaleMode.Dpi;

        SuspendLayout();

        ClientSize = new Size(451, 305);
        Font = new Font(Font.FontFamily, 9.0F, FontStyle.Regular, GraphicsUnit.Point);

        Splitter1 = new AcSplitter
        {
            Name = "Splitter1"
        };
        Splitter1.SetBounds(0, 170, 451, 6);
        Splitter1.Dock = DockStyle.Top;
        Splitter1.Height = 6;

        HistoryGrid = new AcDBGrid
        {
            Name = "HistoryGrid"
        };
        HistoryGrid.SetBounds(0, 0, 451, 170);
        HistoryGrid.Dock = DockStyle.Fill;
        HistoryGrid.Font = new Font(Font.FontFamily, 9.0F, FontStyle.Regular, GraphicsUnit.Point);
        HistoryGrid.ColumnHeadersVisible = true;
        HistoryGrid.TabIndex = 0;

        HistoryCommentBox = new AcDBMemo
        {
            Name = "HistoryCommentBox"
        };
        HistoryCommentBox.SetBounds(0, 176, 451, 129);
        HistoryCommentBox.Dock = DockStyle.Top;
        HistoryCommentBox.DataField = "comment";
        HistoryCommentBox.AccessibleDescription = "HistorySource";
        HistoryCommentBox.ReadOnly = true;
        HistoryCommentBox.TabIndex = 1;

        Controls.Add(HistoryGrid);
        Controls.Add(Splitter1);
        Controls.Add(HistoryCommentBox);

        ResumeLayout(false);
    }
}
