/*
 * Keeps a tree of error codes and the folders holding them in the errors table, shown in the grid
 * of ErrorFrame_. Each context menu handler reads the ErrorData of the focused node, writes the
 * change through Connector and then updates the grid to match. AddData inserts a row and appends
 * the node. UpdateData writes a node's fields together with a parent id taken from its current
 * place in the grid, so edits and drag-and-drop moves are both saved through it. The handlers use
 * Connector, so SetConnector must have run first; the ErrorEditor is created on first use.
 */
using Zentevik.Connector;
using Zentevik.Controls;
using DalreTec.Base;
using DalreTec.Module;
using DalreTec.Setup;

namespace DalreTec.Setup;

public class SetupErrorsForm : SetupForm
{
  private readonly AcMenuItem _createErrorItem;
  private readonly AcMenuItem _createFolderItem;
  /// <summary>
  /// Parent "New" entry that opens the folder and error submenu; it has no click handler of its
  /// own.
  /// </summary>
  private readonly AcMenuItem _creatItem;
  private readonly AcMenuItem _deleteItem;
  private readonly AcMenuItem _disableItem;
  private readonly AcMenuItem _editItem;
  private readonly AcMenuItem _enableItem;
  private readonly AcContextMenu _errorMenu;
  /// <summary>
  /// Stays null until the Editor property first builds it.
  /// </summary>
  private ErrorEditor _errorEditor;
  public const string Title = "Fehler";

  public SetupErrorsForm()
  {
    _errorMenu = new AcContextMenu();
    _creatItem = new AcMenuItem() { Text = Res.Term.New };
    _createFolderItem = new AcMenuItem() { Text = Res.Term.Folder };
    _createErrorItem = new AcMenuItem() { Text = Res.Term.Error };
    _deleteItem = new AcMenuItem() { Text = Res.Command.Delete };
    _editItem = new AcMenuItem() { Text = Res.Command.Edit2 };
    _disableItem = new AcMenuItem() { Text = Res.Command.Deactivate };
    _enableItem = new AcMenuItem() { Text = Res.Term.Activate };

    // Must run before the wiring below, because ErrorFrame_ and FilterBox only exist once
    // BuildControls has created them.
    BuildControls();

    _creatItem.DropDownItems.AddRange(new ToolStripItem[] { _createFolderItem, _createErrorItem });
    _errorMenu.Items.AddRange(new ToolStripItem[] { _creatItem, _deleteItem, new AcMenuSeparator(), _editItem, new AcMenuSeparator(), _disableItem, _enableItem });

    _createFolderItem.Click += CreateFolderItemClick;
    _createErrorItem.Click += CreateErrorItemClick;
    // Deletes whichever node has focus at click time, not the node under the mouse when the menu
    // opened.
    _deleteItem.Click += (_, _) => DeleteData(ErrorFrame_.ErrorGrid.FocusedNode);
    _editItem.Click += EditItemClick;
    _disableItem.Click += DisableItemClick;
    _enableItem.Click += EnableItemClick;
    // Runs each time the menu opens, so the enabled states always match the current focus.
    _errorMenu.Opening += ErrorMenuPopup;

    // ErrorFrame_
    var grid = ErrorFrame_.ErrorGrid;
    grid.ContextMenuStrip = _errorMenu;
    grid.Options |= TreeGridOptions.toShowRoot;
    grid.AllowDrop = true;
    grid.DragDrop += ErrorFrameErrorGridDragDrop;
    // A click on empty space clears focus, which lets the create items add entries at top level.
    grid.MouseUp += ErrorFrameErrorGridMouseUp;

    // FilterBox
    FilterBox.TextChanged += (_, _) => ErrorFrame_.Filter = FilterBox.Text;

    // Checked again each time the form becomes visible: the form is enabled only for an admin
    // level above zero and stays unchanged while no Connector is set.
    VisibleChanged += (_, _) =>
    {
      if (Visible && Connector != null)
        Enabled = Connector.GetAdminLevel(Connector.UserName) > 0;
    };
  }

  public override string GetTitle() => Res.Term.Error;

  /// <summary>
  /// Disabled entries must stay listed here, or the Activate item could never reach them.
  /// </summary>
  protected override void SetConnector(Zentevik.Connector.Connector connector)
  {
    base.SetConnector(connector);
    ErrorFrame_.HideDisabled = false;
    ErrorFrame_.Connector = connector;
  }

  /// <summary>
  /// Builds the editor on first access with SettingsFile and Connector, so Connector must already
  /// be set.
  /// </summary>
  private ErrorEditor Editor
  {
    get
    {
      if (_errorEditor == null)
      {
        _errorEditor = new ErrorEditor();
        _errorEditor.Setup(SettingsFile, Connector);
      }
      return _errorEditor;
    }
  }

  /// <summary>
  /// Neuen Fehler erstellen
  /// </summary>
  private void CreateErrorItemClick(object sender, EventArgs e)
  {
    // The editor starts from an empty record; after it is confirmed, the values are read from its
    // text boxes and not from errorData.
    var errorData = new DalreTec.Module.ErrorData();
    if (!Editor.Execute(errorData))
      return;

    var grid = ErrorFrame_.ErrorGrid;
    TreeGridNode parentNode = null;
    TreeGridNode newNode = null;

    grid.BeginUpdate();
    try
    {
      // Ermittle Parent
      var data = ErrorFrame_.Data;
      // A focused error makes the new entry its sibling under the same parent; a focused folder
      // receives it as a child. With no focus, parentNode is null and AddData creates a top-level
      // row. Example: if error E12 inside folder Mechanik has focus, the new error goes into
      // Mechanik.
      if (data != null && data.NodeType == DalreTec.Module.ErrorNodeType.ntNode)
        parentNode = grid.FocusedNode.Parent;
      else
        parentNode = grid.FocusedNode;

      newNode = AddData(parentNode, DalreTec.Module.ErrorNodeType.ntNode, Editor.CodeBox.Text, Editor.DescBox.Text, Editor.DescEngBox.Text);
    }
    finally
    {
      // In finally, so the grid repaints even if AddData throws; focusing is skipped when AddData
      // returned null after a failed insert.
      grid.EndUpdate();

      // Fokus setzen
      if (newNode != null)
      {
        grid.FocusedNode = newNode;
        grid.SetSelected(newNode, true);
      }

      // Übergeordnete Knoten anzeigen
      if (parentNode != null && ((DalreTec.Module.ErrorData)grid.GetNodeData(parentNode)).NodeType == DalreTec.Module.ErrorNodeType.ntFolder)
        grid.SetExpanded(parentNode, true);
    }
  }

  /// <summary>
  /// Neuen Ordner erstellen
  /// </summary>
  private void CreateFolderItemClick(object sender, EventArgs e)
  {
    // Default name placed in the prompt box.
    var name = "Neuer Ordner";
    if (!InputQuery("Ordner erstellen", "Geben Sie einen Namen ein", ref name))
      return;

    // Names under two characters, such as "A", end the action without any message.
    if (name.Length < 2)
      return;

    var grid = ErrorFrame_.ErrorGrid;
    TreeGridNode parentNode = null;
    TreeGridNode newNode = null;

    grid.BeginUpdate();
    try
    {
      // Ermittle Parent
      var data = ErrorFrame_.Data;
      if (data != null && data.NodeType == DalreTec.Module.ErrorNodeType.ntNode)
        parentNode = grid.FocusedNode.Parent;
      else
        parentNode = grid.FocusedNode;

      // Folders are stored with an empty code and an empty international name.
      newNode = AddData(parentNode, DalreTec.Module.ErrorNodeType.ntFolder, "", name, "");
    }
    finally
    {
      grid.EndUpdate();

      // Fokus setzen
      if (newNode != null)
      {
        grid.FocusedNode = newNode;
        grid.SetSelected(newNode, true);
      }

      // Übergeordnete Knoten anzeigen
      if (parentNode != null && ((DalreTec.Module.ErrorData)grid.GetNodeData(parentNode)).NodeType == DalreTec.Module.ErrorNodeType.ntFolder)
        grid.SetExpanded(parentNode, true);
    }
  }

  /// <summary>
  /// Eingabe
  /// </summary>
  private static bool InputQuery(string caption, string prompt, ref string value)
  {
    // Modal dialog that writes value only when OK is pressed; Cancel or closing the window returns
    // false and leaves value as it was.
    using (var form = new Form())
    {
      form.Text = caption;
      form.FormBorderStyle = FormBorderStyle.FixedDialog;
      form.StartPosition = FormStartPosition.CenterScreen;
      form.MinimizeBox = false;
      form.MaximizeBox = false;
      form.ClientSize = new Size(360, 110);

      var label = new Label { Text = prompt, Left = 12, Top = 12, Width = 336, AutoSize = false };
      var textBox = new AcEdit { Left = 12, Top = 36, Width = 336, Text = value };
      var okButton = new AcButton { Text = "OK", Left = 192, Top = 70, Width = 75, DialogResult = DialogResult.OK };
      var cancelButton = new AcButton { Text = Res.Command.Cancel, Left = 273, Top = 70, Width = 75, DialogResult = DialogResult.Cancel };
      form.Controls.AddRange(new Control[] { label, textBox, okButton, cancelButton });
      form.AcceptButton = okButton;
      form.CancelButton = cancelButton;

      // Styles the dialog before it is shown.
      AcStyleManager.Apply(form);

      if (form.ShowDialog() != DialogResult.OK)
        return false;
      value = textBox.Text;
      return true;
    }
  }

  /// <summary>
  /// Löscht einen Fehler
  /// </summary>
  private void DeleteData(TreeGridNode node)
  {
    // Refuses folders that still have children, and errors whose code appears in issue_parts,
    // quarantines or quarantine_details.
    if (node == null)
      return;

    // Prüfung, ob es sich um einen Ordner mit Inhalt handelt
    if (node.ChildCount > 0)
    {
      Dialogs.DX_ShowError(Res.Message.AFolderThatStillHas);
      return;
    }

    // Prüfung, ob der Fehler bereits verwendet wird
    var data = (DalreTec.Module.ErrorData)ErrorFrame_.ErrorGrid.GetNodeData(node);
    if (CodeExists(data.No))
    {
      Dialogs.DX_ShowError(Res.Message.AnErrorThatIsUsed);
      return;
    }

    // The grid node is removed only when the DELETE reports at least one affected row.
    if (Connector.DoSql($"DELETE FROM errors WHERE (errors.id = {Connector.VarToSql(data.Id)})") > 0)
      ErrorFrame_.ErrorGrid.DeleteNode(node);
  }

  /// <summary>
  /// Deaktiviert einen Knoten
  /// </summary>
  private void DisableNode(TreeGridNode node)
  {
    // Writes active = 0 to the node's row and then recurses depth-first through a folder's
    // children, running one UPDATE per node.
    if (node == null)
      return;

    var data = (DalreTec.Module.ErrorData)ErrorFrame_.ErrorGrid.GetNodeData(node);
    data.Active = false;
    Connector.DoUpdate("errors", new[] { "active" }, new object[] { 0 }, $"id = {Connector.VarToSql(data.Id)}");

    if (data.NodeType == DalreTec.Module.ErrorNodeType.ntFolder && node.ChildCount > 0)
    {
      var childNode = node.FirstChild;
      while (childNode != null)
      {
        DisableNode(childNode);
        childNode = childNode.NextSibling;
      }
    }
  }

  /// <summary>
  /// Deaktivieren Eintrag wurde angeklickt
  /// </summary>
  private void DisableItemClick(object sender, EventArgs e)
  {
    // Folders get a warning prompt and single errors an information prompt; any answer other than
    // Yes cancels.
    var data = ErrorFrame_.Data;
    if (data == null)
      return;

    if (data.NodeType == DalreTec.Module.ErrorNodeType.ntFolder)
    {
      if (MessageBox.Show(Res.Message.IfYouDeactivateAGroup, "DalreTec", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes)
        return;
    }
    else
    {
      if (MessageBox.Show(Res.Message.DeactivateSelectedError, "", MessageBoxButtons.YesNo, MessageBoxIcon.Information) != DialogResult.Yes)
        return;
    }

    // Daten ändern
    var grid = ErrorFrame_.ErrorGrid;
    grid.BeginUpdate();
    try
    {
      // Knoten und Unterknoten deaktivieren
      DisableNode(grid.FocusedNode);

      // Parent deaktivieren, wenn alle deaktiviert wurden
      if (data.NodeType == DalreTec.Module.ErrorNodeType.ntNode && grid.FocusedNode.Parent != null)
      {
        // After an error is disabled, its direct parent is counted for active children; when none
        // remain, the parent is disabled as well. Example: in a folder with two errors where one
        // is already inactive, disabling the other gives a count of 0, so the folder gets active =
        // 0. A null count is treated as 0. Only one level up is checked.
        var data2 = (DalreTec.Module.ErrorData)grid.GetNodeData(grid.FocusedNode.Parent);
        if (Convert.ToInt64(Connector.GetCount("*", "errors", $"(parent_id = {Connector.VarToSql(data2.Id)}) AND (errors.active > 0)") ?? 0) == 0)
        {
          data2.Active = false;
          Connector.DoUpdate("errors", new[] { "active" }, new object[] { 0 }, $"id = {Connector.VarToSql(data2.Id)}");
        }
      }
    }
    finally
    {
      grid.EndUpdate();
    }
  }

  /// <summary>
  /// Bearbeiten wurde angeklickt
  /// </summary>
  private void EditItemClick(object sender, EventArgs e)
  {
    // Folders have no error code, so they are only renamed through InputQuery; a name under two
    // characters or a cancel leaves them unchanged.
    var data = ErrorFrame_.Data;
    if (data == null)
      return;

    // Ordner haben keinen Fehlercode: nur umbenennen
    if (data.NodeType == DalreTec.Module.ErrorNodeType.ntFolder)
    {
      var name = data.Name;
      if (!InputQuery(Res.Command.Edit2, "Geben Sie einen Namen ein", ref name) || name.Length < 2)
        return;

      data.Name = name;
      UpdateData(ErrorFrame_.ErrorGrid.FocusedNode);
      // Repaints the node so the new name shows without reloading.
      ErrorFrame_.ErrorGrid.InvalidateNode(ErrorFrame_.ErrorGrid.FocusedNode);
      return;
    }

    // Errors open the full editor, and its properties are copied back only when it is confirmed.
    if (!Editor.Execute(data))
      return;

    data.No = Editor.ErrorNo;
    data.Name = Editor.ErrorName;
    data.NameInt = Editor.ErrorNameInt;

    // Saves to the database first, then repaints the row.
    UpdateData(ErrorFrame_.ErrorGrid.FocusedNode);
    ErrorFrame_.ErrorGrid.InvalidateNode(ErrorFrame_.ErrorGrid.FocusedNode);
  }

  /// <summary>
  /// Aktiviert einen Knoten
  /// </summary>
  private void EnableNode(TreeGridNode node)
  {
    if (node == null)
      return;

    var data = (DalreTec.Module.ErrorData)ErrorFrame_.ErrorGrid.GetNodeData(node);
    data.Active = true;
    // Enabling writes 255 where disabling writes 0.
    Connector.DoUpdate("errors", new[] { "active" }, new object[] { 255 }, $"id = {Connector.VarToSql(data.Id)}");

    if (data.NodeType == DalreTec.Module.ErrorNodeType.ntFolder && node.ChildCount > 0)
    {
      var childNode = node.FirstChild;
      while (childNode != null)
      {
        EnableNode(childNode);
        childNode = childNode.NextSibling;
      }
    }
  }

  /// <summary>
  /// Aktivieren Eintrag wurde angeklickt
  /// </summary>
  private void EnableItemClick(object sender, EventArgs e)
  {
    var data = ErrorFrame_.Data;
    if (data == null)
      return;

    if (data.NodeType == DalreTec.Module.ErrorNodeType.ntFolder)
    {
      if (MessageBox.Show(Res.Message.IfYouActivateAGroup, "DalreTec", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes)
        return;
    }
    else
    {
      if (MessageBox.Show(Res.Message.ActivateSelectedError, "", MessageBoxButtons.YesNo, MessageBoxIcon.Information) != DialogResult.Yes)
        return;
    }

    // Daten ändern
    var grid = ErrorFrame_.ErrorGrid;
    grid.BeginUpdate();
    try
    {
      // Knoten und Unterknoten aktivieren
      EnableNode(grid.FocusedNode);

      // Parent aktivieren
      if (data.NodeType == DalreTec.Module.ErrorNodeType.ntNode && grid.FocusedNode.Parent != null)
      {
        // Enabling an error always reactivates its direct parent without counting, so a disabled
        // folder does not hide an active child. Ancestors above that parent are not touched.
        var data2 = (DalreTec.Module.ErrorData)grid.GetNodeData(grid.FocusedNode.Parent);
        data2.Active = true;
        Connector.DoUpdate("errors", new[] { "active" }, new object[] { 255 }, $"id = {Connector.VarToSql(data2.Id)}");
      }
    }
    finally
    {
      grid.EndUpdate();
    }
  }

  /// <summary>
  /// Moves the focused node onto the drop target after a confirmation prompt.
  /// </summary>
  private void ErrorFrameErrorGridDragDrop(object sender, DragEventArgs e)
  {
    var grid = ErrorFrame_.ErrorGrid;
    var node = grid.FocusedNode;
    var targetNode = grid.DropTargetNode;
    if (node == null || targetNode == null)
      return;

    var data = (DalreTec.Module.ErrorData)grid.GetNodeData(node);
    if (data.NodeType == DalreTec.Module.ErrorNodeType.ntFolder)
    {
      // Zieltest: Bei Ordnern darf der Zielordner kein Unterknoten des ziehenden Ordners sein
      var testNode = targetNode;
      // Walks up from the target until it is no deeper than the dragged folder. If that ancestor
      // is the dragged folder itself, the target lies inside it. Example: when a level-1 folder is
      // dropped on a level-3 node below it, the walk stops at that folder, so the move is refused.
      while (testNode != null && grid.GetNodeLevel(testNode) > grid.GetNodeLevel(node))
        testNode = testNode.Parent;
      if (testNode != null && ((DalreTec.Module.ErrorData)grid.GetNodeData(testNode)).Id == data.Id)
      {
        Dialogs.DX_ShowError(Res.Message.YouCannotMoveAFolder);
        return;
      }
    }

    // Any drop mode other than amBefore becomes amLastChild, so dropping on a node nests the
    // dragged node inside it.
    var position = grid.DropMode == TreeGridAttachMode.amBefore ? TreeGridAttachMode.amBefore : TreeGridAttachMode.amLastChild;
    if (Dialogs.DX_ShowConfirmation(Res.Message.DoYouWantToMove) != DialogResult.Yes)
      return;

    grid.MoveTo(node, targetNode, position);
    // Must come after MoveTo, because UpdateData takes parent_id from the node's new parent in the
    // grid.
    UpdateData(node);
  }

  private void ErrorFrameErrorGridMouseUp(object sender, MouseEventArgs e)
  {
    var grid = ErrorFrame_.ErrorGrid;
    // Only clicks that hit no node clear focus and selection.
    if (grid.GetNodeAt(e.X, e.Y) == null)
    {
      grid.FocusedNode = null;
      grid.ClearSelection();
    }
  }

  private void ErrorMenuPopup(object sender, System.ComponentModel.CancelEventArgs e)
  {
    // Ohne gewählten Eintrag kann nur auf oberster Ebene angelegt werden
    var data = ErrorFrame_.Data;
    // The create items stay enabled, so without a selection entries can still be created at top
    // level.
    _deleteItem.Enabled = data != null;
    _editItem.Enabled = data != null;
    // Only one of Deactivate and Activate is enabled, depending on the entry's current state.
    _disableItem.Enabled = data != null && data.Active;
    _enableItem.Enabled = data != null && !data.Active;
  }

  private TreeGridNode AddData(TreeGridNode parentNode, DalreTec.Module.ErrorNodeType nodeType, string code, string desc, string descInt)
  {
    var grid = ErrorFrame_.ErrorGrid;
    // A null parent or the grid's root maps to parent_id 0.
    uint parentId = parentNode == null || parentNode == grid.RootNode ? 0 : ((DalreTec.Module.ErrorData)grid.GetNodeData(parentNode)).Id;

    // node_type is written as "0" for a folder and "1" for an error, and new rows start active; if
    // the insert fails, null is returned and no grid node is added.
    if (!Connector.DoInsert("errors", new[] { "parent_id", "node_type", "no", "name", "name_intl", "active" }, new object[] { parentId, nodeType == DalreTec.Module.ErrorNodeType.ntFolder ? "0" : "1", code, desc, descInt, true }))
      return null;

    var data = new DalreTec.Module.ErrorData()
    {
      NodeType = nodeType,
      Id = (uint)Connector.GetLastAutoIncValue(),
      ParentId = parentId,
      No = code,
      Name = desc,
      NameInt = descInt,
      Active = true
    };
    var newNode = grid.AddChild(parentNode, data);
    return newNode;
  }

  private void UpdateData(TreeGridNode node)
  {
    if (node == null)
      return;

    var grid = ErrorFrame_.ErrorGrid;
    var data = ((DalreTec.Module.ErrorData)grid.GetNodeData(node));
    var parentNode = node.Parent;
    // The parent id is worked out again from the node's current grid parent instead of
    // data.ParentId, which lets moves be saved too.
    uint parentId = parentNode == null || parentNode == grid.RootNode ? 0 : ((DalreTec.Module.ErrorData)grid.GetNodeData(parentNode)).Id;

    // Writes every editable column, including active, from the node's data.
    Connector.DoUpdate("errors", new[] {"parent_id", "no", "name", "name_intl", "active" }, new object[] { parentId, data.No, data.Name, data.NameInt, data.Active }, $"id = {Connector.VarToSql(data.Id)}");
  }

  private bool CodeExists(string code)
  {
    // Sums the references to the code in three tables, counting a null result as 0; any reference
    // blocks deletion.
    var count = Convert.ToInt64(Connector.GetCount("*", "issue_parts", "error_no = " + Connector.VarToSql(code)) ?? 0)
      + Convert.ToInt64(Connector.GetCount("*", "quarantines", "error_no = " + Connector.VarToSql(code)) ?? 0)
      + Convert.ToInt64(Connector.GetCount("*", "quarantine_details", "error_no = " + Connector.VarToSql(code)) ?? 0);
    return count > 0;
  }

  #region Designer

  internal DalreTec.Module.ErrorFrame ErrorFrame_;
  internal AcEdit FilterBox;
  internal ImageList ErrorImages;

  private void BuildControls()
  {
    AutoScaleDimensions = new SizeF(96f, 96f);
    AutoScaleMode = AutoScaleMode.Dpi;
    // Layout stays suspended while the controls are built and is resumed once at the end.
    SuspendLayout();
    ClientSize = new Size(560, 484);
    Text = Res.Term.Error;

    ErrorFrame_ = new DalreTec.Module.ErrorFrame { Name = "ErrorFrame" };
    ErrorFrame_.SetBounds(0, 29, 560, 455);
    ErrorFrame_.Dock = DockStyle.Fill;
    // Gives the grid frame a 9 pt font from the form's own font family.
    ErrorFrame_.Font = new Font(Font.FontFamily, 9f, FontStyle.Regular, GraphicsUnit.Point);
    ErrorFrame_.TabIndex = 0;

    // Loads the image list by its resource key.
    ErrorImages = ImageLists.Load("dalretec.setup.errors.ErrorImages");

    FilterBox = new AcEdit() { Name = "FilterBox" };
    FilterBox.SetBounds(3, 3, 554, 23);
    FilterBox.Dock = DockStyle.Fill;
    FilterBox.TabIndex = 1;

    Controls.Add(ErrorFrame_);

    // Holds FilterBox with a 3-pixel margin as a 29-pixel strip at the top.
    var panel1 = new DPanel() { Name = "FilterBox_Margin", Dock = DockStyle.Top, Padding = new Padding(3, 3, 3, 3), Bordered = false };
    panel1.Width = 560;
    panel1.Height = 29;
    FilterBox.Dock = DockStyle.Fill;
    panel1.Controls.Add(FilterBox);
    // Added after ErrorFrame_, so WinForms docks this panel first: it takes the top strip and the
    // filled frame gets the rest.
    Controls.Add(panel1);

    ResumeLayout(false);
  }
  #endregion
}
