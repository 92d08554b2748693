/*
 * Lets users maintain programs and program groups stored in the programs table, through a tree
 * grid and its context menu. Menu actions and double-click open one shared, lazily created
 * ProgramEditor. Once it confirms, the form reads the editor's No, Caption and CorpId, writes the
 * change through the Connector, and then updates the matching grid node. Inactive entries are
 * drawn disabled after the grid loads and after each activate or deactivate. Each time the page
 * becomes visible, it is enabled only for users whose admin level is above zero.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Zentevik.Connector;
using Zentevik.Controls;
using DalreTec.Base;
using static DalreTec.Base.Res;
using Message = DalreTec.Base.Res.Message;

namespace DalreTec.Setup;

/// <summary>
///     Programme und Programmgruppen (Tabelle programs) pflegen
/// </summary>
public class SetupProgramsForm : SetupForm
{
    private readonly AcContextMenu _programMenu;
    private readonly AcMenuItem _newGroupItem;
    private readonly AcMenuItem _newProgramItem;
    private readonly AcMenuItem _editItem;
    private readonly AcMenuItem _deleteItem;
    private readonly AcMenuItem _disableItem;
    private readonly AcMenuItem _enableItem;
    /// <summary>
    /// Created on first use by Editor and reused for every later edit, so its fields keep values
    /// from the previous call.
    /// </summary>
    private ProgramEditor? _programEditor;

    internal DalretecProgramFrame ProgramFrame_ = null!;

    public SetupProgramsForm()
    {
        _programMenu = new AcContextMenu();
        _newGroupItem = new AcMenuItem { Text = Term.NewGroup };
        _newProgramItem = new AcMenuItem { Text = Term.NewProgram };
        _editItem = new AcMenuItem { Text = Command.Edit2 };
        _deleteItem = new AcMenuItem { Text = Command.Delete };
        _disableItem = new AcMenuItem { Text = Command.Deactivate };
        _enableItem = new AcMenuItem { Text = Term.Activate };

        BuildControls();

        _programMenu.Items.AddRange(new ToolStripItem[] { _newGroupItem, _newProgramItem, new AcMenuSeparator(), _editItem, _deleteItem, new AcMenuSeparator(), _disableItem, _enableItem });
        _programMenu.Opening += (_, _) => ProgramMenuPopup();

        _newGroupItem.Click += (_, _) => NewGroupClick();
        _newProgramItem.Click += (_, _) => NewProgramClick();
        _editItem.Click += (_, _) => EditClick();
        _deleteItem.Click += (_, _) => DeleteClick();
        _disableItem.Click += (_, _) => SetActive(false);
        _enableItem.Click += (_, _) => SetActive(true);

        var grid = ProgramFrame_.ProgramGrid;
        // Häkchen braucht nur der Auswahldialog
        grid.Options &= ~TreeGridOptions.toCheckBox;
        grid.ContextMenuStrip = _programMenu;
        grid.DoubleClick += (_, _) => EditClick();
        grid.MouseUp += ProgramGridMouseUp;
        // Once the frame has loaded its rows, every node gets its disabled state from its Active
        // flag.
        ProgramFrame_.OnLoaded += (_, _) => MarkInactive();

        VisibleChanged += (_, _) =>
        {
            // With no connector yet, Enabled is left as it was. With one, an admin level of 0
            // disables the whole page.
            if (Visible && Connector != null)
                Enabled = Connector.GetAdminLevel(Connector.UserName) > 0;
        };
    }

    public override string GetTitle() => Term.Programs;

    protected override void SetConnector(Connector? connector)
    {
        base.SetConnector(connector);
        // Only an editor that already exists needs the new connector. One created later picks the
        // connector up in the Editor getter.
        if (_programEditor != null)
            _programEditor.Connector = connector!;
        ProgramFrame_.Connector = connector;
    }

    private ProgramEditor Editor
    {
        get
        {
            if (_programEditor == null)
            {
                // SettingsFile is copied only here. SetConnector forwards later connector changes,
                // but a later settings file is not passed on.
                _programEditor = new ProgramEditor { SettingsFile = SettingsFile, Connector = Connector };
            }
            return _programEditor;
        }
    }

    private void ProgramMenuPopup()
    {
        var data = ProgramFrame_.Selected;
        // New group and new program stay enabled whatever is selected. The other items need a
        // selected entry, and only one of disable or enable applies, depending on Active.
        _editItem.Enabled = data != null;
        _deleteItem.Enabled = data != null;
        _disableItem.Enabled = data != null && data.Active;
        _enableItem.Enabled = data != null && !data.Active;
    }

    private void ProgramGridMouseUp(object? sender, MouseEventArgs e)
    {
        var grid = ProgramFrame_.ProgramGrid;
        // A click on empty space leaves no node focused or selected.
        if (grid.GetNodeAt(e.X, e.Y) == null)
        {
            grid.FocusedNode = null;
            grid.ClearSelection();
        }
    }

    /// <summary>
    ///     Neue Programmgruppe auf oberster Ebene
    /// </summary>
    private void NewGroupClick()
    {
        if (!ExecuteEditor(null, DalretecProgramDataType.dtGroup))
            return;

        var grid = ProgramFrame_.ProgramGrid;
        // Gruppen liegen auf oberster Ebene (ParentId = 0)
        grid.FocusedNode = null;
        // The editor's values are read only after ExecuteEditor has succeeded. AddGroup creates
        // the node and Insert then stores it as a row.
        Insert(ProgramFrame_.AddGroup(Editor.No, Editor.Caption, Editor.CorpId));
    }

    /// <summary>
    ///     Neues Programm in der gewählten Gruppe
    /// </summary>
    private void NewProgramClick()
    {
        if (!ExecuteEditor(null, DalretecProgramDataType.dtProgram))
            return;

        // Unlike NewGroupClick, the focused node is not cleared first.
        Insert(ProgramFrame_.AddProgram(Editor.No, Editor.Caption, (int)Editor.CorpId));
    }

    private void EditClick()
    {
        var data = ProgramFrame_.Selected;
        // Editing keeps the entry's type. The duplicate-number check in ExecuteEditor does not run
        // for existing data.
        if (data == null || !ExecuteEditor(data, data.Type))
            return;

        data.ProgramName = Editor.Caption;
        data.CorporationId = Editor.CorpId;
        // Only name and corporation are written, so the number shown in the editor is not stored
        // for existing entries.
        Connector.DoUpdate("programs", new[] { "name", "corporation_id" },
            new object?[] { data.ProgramName, CorporationValue(data.CorporationId) },
            "id = " + Connector.VarToSql(data.Id));
        ProgramFrame_.ProgramGrid.InvalidateNode(ProgramFrame_.ProgramGrid.FocusedNode);
    }

    private void DeleteClick()
    {
        var node = ProgramFrame_.ProgramGrid.FocusedNode;
        var data = ProgramFrame_.Selected;
        if (node == null || data == null)
            return;

        // Gruppen mit Inhalt bleiben stehen
        if (node.ChildCount > 0)
        {
            Dialogs.DX_ShowError(Message.AFolderThatStillHas);
            return;
        }

        if (Dialogs.DX_ShowExclamation(Term.DeleteEntry) != DialogResult.Yes)
            return;

        // The row is deleted from the database first and only then removed from the grid.
        // Declining the confirmation leaves both untouched.
        Connector.DoSql($"DELETE FROM programs WHERE (programs.id = {Connector.VarToSql(data.Id)})");
        ProgramFrame_.DeleteSelected();
    }

    private void SetActive(bool active)
    {
        var node = ProgramFrame_.ProgramGrid.FocusedNode;
        var data = ProgramFrame_.Selected;
        if (node == null || data == null)
            return;

        // The in-memory flag, the database row and the node display are updated in that order, so
        // the grey state matches the stored value.
        data.Active = active;
        Connector.DoUpdate("programs", new[] { "active" }, new object[] { active }, "id = " + Connector.VarToSql(data.Id));
        MarkInactive(node);
    }

    /// <summary>
    ///     Editor öffnen; data == null legt einen neuen Eintrag an
    /// </summary>
    private bool ExecuteEditor(DalretecProgramData? data, DalretecProgramDataType type)
    {
        var editor = Editor;
        // For a new entry both boxes start empty. CorpId is set only for existing data, so a new
        // entry starts with whatever corporation the shared editor last held.
        editor.NumberBox.Text = data?.ProgramNo ?? "";
        editor.NameBox.Text = data?.ProgramName ?? "";
        if (data != null)
            editor.CorpId = data.CorporationId;

        // Cancelling, or confirming with an empty number or name, counts as failure and nothing is
        // written.
        if (!editor.Execute(data?.Id ?? 0, type) || editor.No == "" || editor.Caption == "")
            return false;

        // Checks new entries only, counting programs rows with the same no; a null count becomes
        // 0. E.g. entering number 100 when a row with no 100 exists gives a count of 1 and shows
        // the duplicate error.
        if (data == null && Convert.ToInt64(Connector.GetCount("no", "programs", "no = " + Connector.VarToSql(editor.No)) ?? 0) > 0)
        {
            Dialogs.DX_ShowError(Term.DuplicateEntry);
            return false;
        }
        return true;
    }

    private void Insert(TreeGridNode node)
    {
        var grid = ProgramFrame_.ProgramGrid;
        var data = (DalretecProgramData)grid.GetNodeData(node)!;

        // Every new row is stored as active, and a corporation of 0 becomes NULL through
        // CorporationValue.
        Connector.DoInsert("programs",
            new[] { "parent_id", "type", "no", "name", "corporation_id", "active" },
            new object?[] { data.ParentId, (int)data.Type, data.ProgramNo, data.ProgramName, CorporationValue(data.CorporationId), true });
        // Takes the auto-increment id of the row just inserted, so later updates and deletes by id
        // reach this row. Setting the status to loaded records that the row now exists.
        data.Id = (uint)Connector.GetLastAutoIncValue();
        data.DataStatus = DataStatus.dsLoaded;

        grid.FocusedNode = node;
        grid.SetSelected(node, true);
    }

    // 0 = keine Corporation
    private static object? CorporationValue(uint corporationId)
    {
        // E.g. 0 gives null, so the column is written as NULL, while 7 is written as 7.
        return corporationId == 0 ? null : corporationId;
    }

    // Inaktive Einträge grau darstellen
    private void MarkInactive()
    {
        var grid = ProgramFrame_.ProgramGrid;
        // Walks every node in GetFirst/GetNext order, groups and programs alike.
        for (var node = grid.GetFirst(); node != null; node = grid.GetNext(node))
            MarkInactive(node);
    }

    private void MarkInactive(TreeGridNode node)
    {
        // Nodes without program data are left unchanged.
        if (ProgramFrame_.ProgramGrid.GetNodeData(node) is not DalretecProgramData data)
            return;

        if (data.Active)
            node.States &= ~TreeGridNodeStates.nsDisabled;
        else
            node.States |= TreeGridNodeStates.nsDisabled;
        // Repaints the node so the changed disabled state shows at once.
        ProgramFrame_.ProgramGrid.InvalidateNode(node);
    }

    private void BuildControls()
    {
        // The layout is designed at 96 DPI and scaled to the screen's DPI.
        AutoScaleDimensions = new SizeF(96f, 96f);
        AutoScaleMode = AutoScaleMode.Dpi;
        SuspendLayout();
        ClientSize = new Size(506, 390);
        Text = Term.Programs;

        ProgramFrame_ = new DalretecProgramFrame { Name = "ProgramFrame" };
        ProgramFrame_.SetBounds(0, 0, 506, 390);
        ProgramFrame_.Dock = DockStyle.Fill;
        ProgramFrame_.TabIndex = 0;

        Controls.Add(ProgramFrame_);
        ResumeLayout(false);
    }
}
