/*
 * Lets an administrator manage user accounts and their per-module access levels in a form whose
 * controls are built entirely in code. Setting a connector loads the user names and the module
 * list and then refreshes the controls. Choosing a user or module reloads the stored admin level
 * and module level, and picking a level radio button updates the description text and enables Save
 * when the choice differs from the stored level. A shared _updating flag is raised around
 * programmatic changes to the controls so their event handlers skip their work instead of
 * re-entering UpdateSettings. Creating, editing and deleting users write straight to the users
 * table through the connector.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using Zentevik.Connector;
using Zentevik.Controls;
using DalreTec.Base;
using static DalreTec.Base.Res;
using Message = DalreTec.Base.Res.Message;

namespace DalreTec.Setup;

public class SetupUsersForm : SetupForm
{
    public SetupUsersForm()
    {
        // BuildControls has to run first, because the loop below reads LevelBox.Width and adds the
        // radio buttons into LevelBox.
        BuildControls();

        for (var i = 0; i < LevelCaptions.Length; i++)
        {
            // Buttons sit in two columns: index i goes to column i % 2 and row i / 2, so index 3
            // lands in the right column at Top = 16 + 1 * 30 = 46. Tag keeps the index, which
            // LevelIndex compares and which is cast to ModuleRights.
            var levelButton = new RadioButton
            {
                Text = LevelCaptions[i],
                Tag = i,
                AutoSize = false,
                Width = LevelBox.Width / 2 - 12,
                Height = 24,
                Left = 8 + i % 2 * (LevelBox.Width / 2 - 8),
                Top = 16 + i / 2 * 30
            };
            // Unchecking the previous button also raises CheckedChanged, so only the button
            // becoming checked reacts.
            levelButton.CheckedChanged += (s, _) =>
            {
                if (((RadioButton) s!).Checked && !_updating) LevelBox_Click();
            };

            _levelButtons[i] = levelButton;
            LevelBox.Controls.Add(levelButton);
        }

        // This fires the handler, but LevelBox_Click returns at once because no user or module is
        // selected yet.
        _levelButtons[0].Checked = true;

        ModuleList.SelectedIndexChanged += (_, _) => { if (!_updating) UpdateSettings(); };
        CreateButton.Click += CreateButton_Click;
        DeleteButton.Click += DeleteButton_Click;
        EditUserButton.Click += EditUserButtonClick;
        SaveButton.Click += SaveButton_Click;

        AdminBox.SelectedIndexChanged += (_, _) => { if (!_updating) AdminBoxChange(); };
        UserList.SelectedIndexChanged += (_, _) => { if (!_updating) UpdateSettings(); };

        // The admin check in FormShow is repeated each time the form becomes visible.
        VisibleChanged += (_, _) =>
        {
            if (Visible) FormShow();
        };
    }
        
    /// <summary>
    ///     Title for menu
    /// </summary>
    public const string Title = "Benutzer";

    /// <summary>
    /// The array position of each caption is the ModuleRights value it stands for, since LevelIndex
    /// is cast to and from that enum.
    /// </summary>
    private static readonly string[] LevelCaptions =
        ["Kein Zugriff", "Besucher", "Supporter", "Anwender", "Vorgesetzter", "Manager"];

    private UserEditorForm? _userEditorForm;
    /// <summary>
    /// While true, the selection and radio-button handlers do nothing, so setting controls from
    /// code does not trigger reloads or enable Save.
    /// </summary>
    private bool _updating;

    internal AcLabel UserListLabel = null!;
    internal AcLabel ModuleListLabel = null!;
    internal AcLabel AdminBoxLabel = null!;
    internal AcLabel RightsBoxLabel = null!;
    internal AcLabel RightsBox = null!;
    internal AcLabel LevelBoxLabel = null!;
    internal AcListBox ModuleList = null!;
    internal AcGroupBox LevelBox = null!;
    internal AcButton CreateButton = null!;
    internal AcButton DeleteButton = null!;
    internal AcComboBox UserList = null!;
    internal AcComboBox AdminBox = null!;
    internal DPanel Panel1 = null!;
    internal AcButton SaveButton = null!;
    internal AcButton EditUserButton = null!;

    private readonly RadioButton[] _levelButtons = new RadioButton[LevelCaptions.Length];

    public override string GetTitle()
    {
        return Term.User2;
    }

    private int LevelIndex
    {
        // Returns -1 when no button is checked.
        get => Array.FindIndex(_levelButtons, b => b.Checked);
        set
        {
            // Each assignment can raise CheckedChanged, so callers set _updating first; a value
            // outside 0 to 5 leaves every button unchecked.
            foreach (var b in _levelButtons)
                b.Checked = (int) b.Tag! == value;
        }
    }
    
    /// <summary>
    /// Yields an empty string when no user is selected or the item converts to null.
    /// </summary>
    private string SelectedUser =>
        UserList.ItemIndex >= 0 ? Convert.ToString(UserList.Items[UserList.ItemIndex]) ?? "" : "";

    /// <summary>
    /// Only valid while ModuleList.SelectedIndex is at least 0; otherwise the indexer throws.
    /// </summary>
    private ModuleId SelectedModule => ((ModuleItem) ModuleList.Items[ModuleList.SelectedIndex]).Id;

    protected override void SetConnector(Zentevik.Connector.Connector? connector)
    {
        base.SetConnector(connector);
        // With no connector the controls keep their current state.
        if (connector == null) return;

        // The lists are filled before UpdateSettings reads their selections.
        LoadUserList();
        LoadModuleList();
        UpdateSettings();
    }

    private void FormShow()
    {
        // A connected user whose own admin level is 0 gets a disabled form.
        if (Connector != null) Enabled = Connector.GetAdminLevel() > 0;
    }

    private void LoadModuleList()
    {
        ModuleList.Items.Clear();
        var modules = new List<KeyValuePair<string, ModuleId>>();
        // GetModuleList fills the passed list; each pair becomes a ModuleItem that displays its
        // name.
        ModuleDataList.GetModuleList(modules);

        foreach (var kv in modules)
            ModuleList.Items.Add(new ModuleItem(kv.Key, kv.Value));
    }

    private void LoadUserList()
    {
        // Names come back sorted, and the row named loginpin is left out.
        var dt = Connector.OpenQuery(
            "SELECT user_name FROM users WHERE (user_name != \"loginpin\") ORDER BY user_name");

        // Clearing the items can change the selection and raise SelectedIndexChanged, which the
        // flag suppresses.
        _updating = true;
        try
        {
            UserList.Items.Clear();

            foreach (DataRow row in dt.Rows)
                UserList.Items.Add(Convert.ToString(row["user_name"]) ?? "");
        }
        finally
        {
            _updating = false;
        }
    }

    private void LevelBox_Click()
    {
        if (UserList.ItemIndex < 0 || ModuleList.SelectedIndex < 0) return;

        var currentLevel = Connector.GetUserLevel(SelectedUser, SelectedModule);
        // -1 when no button is checked, which reaches the default arm below.
        var desiredLevel = (ModuleRights) LevelIndex;

        // Values outside the six levels keep the previous description.
        RightsBox.Text = desiredLevel switch
        {
            ModuleRights.mrNone => "Benutzer besitzt keine Zugriffsrechte",
            ModuleRights.mrVisitor => "Benutzer ist Besucher. Nur lesen.",
            ModuleRights.mrSupporter => "Benutzer ist Supporter. Kann Dokumente und Medien anhängen.",
            ModuleRights.mrUser => "Benutzer kann Daten anpassen aber keine hinzufügen.",
            ModuleRights.mrLeader => "Benutzer kann Daten anlegen und bearbeiten.",
            ModuleRights.mrManager => "Benutzer kann Daten anlegen, bearbeiten und auch den Status ändern.",
            _ => RightsBox.Text
        };

        // Save is offered only when the chosen level differs from the stored one.
        SaveButton.Enabled = desiredLevel != currentLevel;
    }

    private void SaveButton_Click(object? sender, EventArgs e)
    {
        if (UserList.ItemIndex < 0) return;

        // AdminBox index 0 is "Standard User" and 1 is "Administrator", as filled in
        // BuildControls; the admin level is written even when no module is selected.
        Connector.SetAdminLevel(SelectedUser, AdminBox.ItemIndex);

        if (ModuleList.SelectedIndex >= 0)
            Connector.SetUserLevel(SelectedUser, SelectedModule, LevelIndex);

        SaveButton.Enabled = false;
        // Reloads from the connector so the controls show what was stored.
        UpdateSettings();
    }

    private void AdminBoxChange()
    {
        if (UserList.ItemIndex < 0) return;

        // Nothing happens when the box already matches the stored admin level.
        if (Connector.GetAdminLevel(SelectedUser) != AdminBox.ItemIndex)
        {
            if (SelectedUser == Connector.UserName)
            {
                // The administrator may not lock himself out of the rights administration:
                Dialogs.DX_ShowError(Message.LevelCannotBeChanged);
                // Resets to Administrator without re-entering this handler through
                // SelectedIndexChanged.
                _updating = true;
                AdminBox.ItemIndex = 1;
                _updating = false;
            }
            else
            {
                SaveButton.Enabled = true;
            }
        }

        if (AdminBox.ItemIndex >= 0)
            RightsBox.Text = Term.UserIsAdministrator;
    }

    private void CreateButton_Click(object? sender, EventArgs e)
    {
        // One editor form is created on first use and shared by create and edit.
        _userEditorForm ??= new UserEditorForm();
        if (!_userEditorForm.Execute()) return;

        // A null count is treated as 0; any existing row with the same name aborts the insert.
        if (Convert.ToInt64(Connector.GetCount(
                    "user_name", "users", "user_name = " + Connector.VarToSql(_userEditorForm.Username)) ?? 0) > 0)
        {
            Dialogs.DX_ShowError(Term.DuplicateEntry);
            return;
        }

        Connector.DoInsert(
            "users",
            ["user_name", "forename", "surname", "mail"],
            [_userEditorForm.Username, _userEditorForm.Forename, _userEditorForm.Surname, _userEditorForm.Mail]);

        _updating = true;
        // The new name is appended at the end and selected; the list is not re-sorted until
        // LoadUserList runs again.
        var index = UserList.Items.Add(_userEditorForm.Username);
        UserList.ItemIndex = index;
        _updating = false;

        UpdateSettings();
    }

    private void DeleteButton_Click(object? sender, EventArgs e)
    {
        if (UserList.ItemIndex < 0) return;
        // The user must confirm with Yes before anything is removed.
        if (Dialogs.DX_ShowExclamation(string.Format(Message.RemoveUser, UserList.Text)) != DialogResult.Yes) return;

        var userName = SelectedUser;
        if (userName == "") return;

        // The list entry and selection are cleared before the DELETE, under the flag so the
        // handlers stay quiet.
        _updating = true;
        UserList.Items.RemoveAt(UserList.ItemIndex);
        UserList.ItemIndex = -1;
        UserList.Text = "";
        _updating = false;

        Connector.DoSql($"DELETE FROM users WHERE (users.user_name = {Connector.VarToSql(userName)})");
        UpdateSettings();
    }

    private void EditUserButtonClick(object? sender, EventArgs e)
    {
        _userEditorForm ??= new UserEditorForm();

        // The row is looked up by the combo box text; if none matches, the edit silently ends.
        var users = Connector.OpenQuery("SELECT * FROM users WHERE user_name = " + Connector.VarToSql(UserList.Text) + ";");
        if (users.Rows.Count == 0) return;
        var userRow = users.Rows[0];

        // The editor is prefilled with the stored values and returns true only when the user
        // confirms.
        if (_userEditorForm.Execute(UserList.Text, userRow["forename"], userRow["surname"], userRow["mail"]))
        {
            // Rows are matched on the editor's Username, and only name parts and mail are changed;
            // the user list is not touched.
            Connector.DoUpdate(
                "users",
                ["forename", "surname", "mail"],
                [_userEditorForm.Forename, _userEditorForm.Surname, _userEditorForm.Mail],
                "user_name = " + Connector.VarToSql(_userEditorForm.Username), false);
        }
    }

    /// <summary>
    /// Recomputes the enabled state and values of all controls from the current selection and the
    /// connector.
    /// </summary>
    private void UpdateSettings()
    {
        if (Connector == null) return;

        _updating = true;
        try
        {
            AdminBox.Enabled = UserList.ItemIndex >= 0;
            // Selecting the stored admin level here does not call AdminBoxChange, because
            // _updating is set.
            if (AdminBox.Enabled) AdminBox.ItemIndex = Connector.GetAdminLevel(SelectedUser);

            // Administrators always have full module rights:
            if (AdminBox.ItemIndex == 1) ModuleList.SelectedIndex = -1;

            // Module rights can only be edited for a selected standard user (AdminBox index 0).
            ModuleList.Enabled = UserList.ItemIndex >= 0 && AdminBox.ItemIndex == 0;
            LevelBox.Enabled = UserList.ItemIndex >= 0 && ModuleList.Enabled && ModuleList.SelectedIndex >= 0;
            DeleteButton.Enabled = UserList.ItemIndex >= 0;
            EditUserButton.Enabled = UserList.ItemIndex >= 0;

            // Requires a selected module, which the LevelBox.Enabled condition guarantees.
            if (LevelBox.Enabled)
                LevelIndex = (int) Connector.GetUserLevel(SelectedUser, SelectedModule);

        }
        finally
        {
            _updating = false;
        }

        // Runs after the flag is cleared so the description text and Save state are refreshed for
        // the loaded level.
        if (LevelBox.Enabled)
            LevelBox_Click();

    }

    private void BuildControls()
    {
        // Sizes below are in pixels at 96 DPI and scale with the screen's DPI.
        AutoScaleDimensions = new SizeF(96f, 96f);
        AutoScaleMode = AutoScaleMode.Dpi;
        // Layout stays suspended until ResumeLayout at the end, after every control is added.
        SuspendLayout();
        ClientSize = new Size(495, 390);
        Text = Term.UsersAndAccessRights;

        UserListLabel = new AcLabel { Name = "UserListLabel" };
        UserListLabel.SetBounds(16, 15, 86, 15);
        UserListLabel.AutoSize = true;
        UserListLabel.Text = Term.UserName2;

        ModuleListLabel = new AcLabel { Name = "ModuleListLabel" };
        ModuleListLabel.SetBounds(16, 80, 40, 15);
        ModuleListLabel.AutoSize = true;
        ModuleListLabel.Text = Term.Module2;

        AdminBoxLabel = new AcLabel { Name = "AdminBoxLabel" };
        AdminBoxLabel.SetBounds(250, 14, 70, 15);
        AdminBoxLabel.AutoSize = true;
        AdminBoxLabel.Text = Term.UserType;

        RightsBoxLabel = new AcLabel { Name = "RightsBoxLabel" };
        RightsBoxLabel.SetBounds(16, 271, 77, 15);
        RightsBoxLabel.AutoSize = true;
        RightsBoxLabel.Text = Term.Description2;

        RightsBox = new AcLabel { Name = "RightsBox" };
        RightsBox.SetBounds(9, 294, 497, 48);
        RightsBox.AutoSize = false;
        RightsBox.Font = new Font(Font.FontFamily, 9.75f, FontStyle.Regular, GraphicsUnit.Point);

        LevelBoxLabel = new AcLabel { Name = "LevelBoxLabel" };
        LevelBoxLabel.SetBounds(250, 80, 75, 15);
        LevelBoxLabel.AutoSize = true;
        LevelBoxLabel.Text = Term.AccessRights;

        ModuleList = new AcListBox { Name = "ModuleList" };
        ModuleList.SetBounds(16, 103, 210, 152);
        ModuleList.Enabled = false;
        ModuleList.TabIndex = 0;

        LevelBox = new AcGroupBox { Name = "LevelBox" };
        LevelBox.SetBounds(250, 103, 223, 152);
        LevelBox.Enabled = false;
        LevelBox.TabIndex = 1;

        CreateButton = new AcButton { Name = "CreateButton" };
        CreateButton.SetBounds(149, 11, 23, 19);
        CreateButton.Text = "+";
        CreateButton.TabIndex = 2;

        DeleteButton = new AcButton { Name = "DeleteButton" };
        DeleteButton.SetBounds(170, 11, 24, 19);
        DeleteButton.Text = "-";
        DeleteButton.TabIndex = 3;

        UserList = new AcComboBox { Name = "UserList" };
        UserList.SetBounds(16, 37, 212, 23);
        UserList.TabIndex = 4;

        AdminBox = new AcComboBox { Name = "AdminBox" };
        AdminBox.SetBounds(250, 36, 223, 23);
        // The item order fixes the index to admin level mapping used by Save and UpdateSettings.
        AdminBox.Items.AddRange(new object[] { "Standard User", "Administrator" });
        AdminBox.TabIndex = 5;

        Panel1 = new DPanel { Name = "Panel1" };
        Panel1.SetBounds(0, 349, 495, 41);
        Panel1.Dock = DockStyle.Bottom;
        Panel1.Bordered = false;
        Panel1.Text = "Panel1";
        Panel1.ShowCaption = false;
        Panel1.TabIndex = 6;

        SaveButton = new AcButton { Name = "SaveButton" };
        SaveButton.SetBounds(4, 4, 187, 33);
        SaveButton.Dock = DockStyle.Fill;
        SaveButton.Text = Command.Save;
        SaveButton.Enabled = false;
        SaveButton.TabIndex = 0;

        // The Padding on this left-docked panel gives the filling SaveButton a 4-pixel border
        // inside Panel1.
        var saveButtonMargin = new DPanel
        {
            Name = "SaveButton_Margin",
            Dock = DockStyle.Left,
            Padding = new Padding(4, 4, 4, 4),
            Bordered = false
        };
        saveButtonMargin.Width = 195;
        saveButtonMargin.Height = 41;
        saveButtonMargin.Controls.Add(SaveButton);
        Panel1.Controls.Add(saveButtonMargin);

        EditUserButton = new AcButton { Name = "EditUserButton" };
        EditUserButton.SetBounds(202, 11, 24, 19);
        EditUserButton.Text = "-";
        EditUserButton.TabIndex = 7;

        Controls.Add(UserListLabel);
        Controls.Add(ModuleListLabel);
        Controls.Add(AdminBoxLabel);
        Controls.Add(RightsBoxLabel);
        Controls.Add(RightsBox);
        Controls.Add(LevelBoxLabel);
        Controls.Add(ModuleList);
        Controls.Add(LevelBox);
        Controls.Add(CreateButton);
        Controls.Add(DeleteButton);
        Controls.Add(UserList);
        Controls.Add(AdminBox);
        Controls.Add(EditUserButton);
        // Panel1 is docked to the bottom, so it stays under the other controls when the form
        // resizes.
        Controls.Add(Panel1);
        ResumeLayout(false);
    }

    /// <summary>
    /// List entry for ModuleList; ToString supplies the text shown, and Id is read through
    /// SelectedModule.
    /// </summary>
    private sealed record ModuleItem(string Name, ModuleId Id)
    {
        public override string ToString()
        {
            return Name;
        }
    }
}
