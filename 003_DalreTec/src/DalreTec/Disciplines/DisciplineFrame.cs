/*
 * Shows and edits the 4D/8D record of one complaint. Load queries disciplines joined with issues
 * and companies, fills the read-only header boxes and the editable fields, and remembers the issue
 * number and the stored status. Edit enables the fields only after a successful Load. Save checks
 * how action, dates, rating and status fit together, asks before discarding 8D data or rejecting,
 * writes one UPDATE keyed by issue_no and reloads. Because Load starts with Clear, reloading also
 * ends editing. BuildControls must run before Clear, since Clear sets every control.
 */
using System.Data;
using Zentevik.Connector;
using Zentevik.Controls;
using DalreTec.Base;
using static DalreTec.Base.Res;
using Message = DalreTec.Base.Res.Message;

namespace DalreTec.Disciplines;

/// <summary>
/// Der 4D/8D-Bericht einer Reklamation (Tabelle disciplines): angeforderter Bericht (Aktion 4D oder 8D),
/// Status, erwartete und erhaltene Termine und die 8D-Bewertung (0–100).
/// Load zeigt an, Edit gibt die Felder frei, Save prüft und schreibt.
/// </summary>
public class DisciplineFrame : BaseFrame
{
    /// <summary>
    /// "" means nothing is loaded; Edit and Save do nothing then.
    /// </summary>
    private string _issueNo = "";
    /// <summary>
    /// The status as stored: SelectedStatus falls back to it, and Save compares against it to
    /// detect a change to rejected.
    /// </summary>
    private DisciplineStatus _status;
    /// <summary>
    /// Changed only through SetEditing; Save refuses unless it is true.
    /// </summary>
    private bool _editing;

    internal AcLabel IssueLabel;
    internal AcEdit IssueBox;
    internal AcLabel ReferenceLabel;
    internal AcEdit ReferenceBox;
    internal AcLabel CompanyLabel;
    internal AcEdit CompanyBox;
    internal AcLabel TitleLabel;
    internal AcEdit TitleBox;
    internal AcLabel ActionLabel;
    internal AcComboBox ActionBox;
    internal AcLabel StatusLabel;
    internal AcComboBox StatusBox;
    internal AcGroupBox D4Group;
    internal AcLabel D4ExpectedLabel;
    internal AcDatePicker D4ExpectedBox;
    internal AcLabel D4CompletedLabel;
    internal AcDatePicker D4CompletedBox;
    internal AcGroupBox D8Group;
    internal AcLabel D8ExpectedLabel;
    internal AcDatePicker D8ExpectedBox;
    internal AcLabel D8CompletedLabel;
    internal AcDatePicker D8CompletedBox;
    internal AcLabel PerformanceLabel;
    internal AcEdit PerformanceBox;
    internal AcLabel HintLabel;

    public DisciplineFrame()
    {
        BuildControls();
        // The hint follows the chosen status, so it shows as soon as "rejected" is picked, before
        // saving.
        StatusBox.SelectedIndexChanged += (_, _) => { HintLabel.Visible = SelectedStatus == DisciplineStatus.dsRejected; };
        Clear();
    }

    /// <summary>Status des geladenen Berichts (wie gespeichert).</summary>
    public DisciplineStatus Status => _status;

    /// <summary>
    /// The ComboText of the name/value list is parsed as a number; if nothing parses, as after
    /// Clear, the stored status is used.
    /// </summary>
    private DisciplineStatus SelectedStatus =>
        int.TryParse(StatusBox.ComboText, out var value) ? (DisciplineStatus)value : _status;

    /// <summary>
    /// Every index other than 1, including -1 after Clear, counts as 4D.
    /// </summary>
    private string SelectedAction => ActionBox.ItemIndex == 1 ? "8D" : "4D";

    /// <summary>Lädt den Bericht der Reklamation; false, wenn es keinen gibt ("" leert die Anzeige).</summary>
    public new bool Load(string issueNo)
    {
        // Clearing first means a failed load leaves an empty display with editing switched off.
        Clear();
        if (Connector == null || issueNo == "")
            return false;

        using DataTable table = Connector.OpenQuery(
            "SELECT disciplines.*, issues.reference_no, issues.title, companies.name AS company_name FROM disciplines " +
            "INNER JOIN issues ON disciplines.issue_no = issues.no LEFT JOIN companies ON issues.company_no = companies.no " +
            "WHERE (disciplines.issue_no = " + Connector.VarToSql(issueNo) + ");");
        if (table.Rows.Count == 0)
            return false;

        DataRow row = table.Rows[0];
        _issueNo = issueNo;
        _status = (DisciplineStatus)Convert.ToInt32(row["status"]);
        IssueBox.Text = issueNo;
        ReferenceBox.Text = Convert.ToString(row["reference_no"]) ?? "";
        CompanyBox.Text = Convert.ToString(row["company_name"]) ?? "";
        TitleBox.Text = Convert.ToString(row["title"]) ?? "";
        // Any stored action other than "8D", including NULL, is shown as 4D.
        ActionBox.ItemIndex = (Convert.ToString(row["action"]) ?? "") == "8D" ? 1 : 0;
        StatusBox.ComboText = ((int)_status).ToString();
        SetDate(D4ExpectedBox, row["D4_expected"]);
        SetDate(D4CompletedBox, row["D4_completed"]);
        SetDate(D8ExpectedBox, row["D8_expected"]);
        SetDate(D8CompletedBox, row["D8_completed"]);
        // A NULL rating shows as an empty box, which Save turns back into NULL.
        PerformanceBox.Text = row["performance"] is DBNull ? "" : Convert.ToString(row["performance"]);
        HintLabel.Visible = _status == DisciplineStatus.dsRejected;
        return true;
    }

    /// <summary>Gibt die Felder zur Bearbeitung frei.</summary>
    public void Edit()
    {
        if (_issueNo == "")
            return;
        SetEditing(true);
    }

    /// <summary>Prüft die Eingaben und speichert; false, wenn nichts gespeichert wurde.</summary>
    public bool Save()
    {
        if (!_editing || _issueNo == "" || Connector == null)
            return false;

        object performance = DBNull.Value;
        // An empty rating is saved as NULL; otherwise it must be an integer from 0 to 100, so
        // "101" or "abc" stop the save with an error.
        if (PerformanceBox.Text.Trim() != "")
        {
            if (!int.TryParse(PerformanceBox.Text.Trim(), out var value) || value < 0 || value > 100)
            {
                Dialogs.DX_ShowError(Message.Invalid + ": " + Term.N8DRating);
                return false;
            }
            performance = value;
        }

        string action = SelectedAction;
        DateTime? d4Expected = PickedDate(D4ExpectedBox);
        DateTime? d4Completed = PickedDate(D4CompletedBox);
        DateTime? d8Expected = PickedDate(D8ExpectedBox);
        DateTime? d8Completed = PickedDate(D8CompletedBox);
        // True as soon as any 8D value is entered, whatever action is chosen.
        bool has8D = d8Expected != null || d8Completed != null || performance != DBNull.Value;

        // Each requested report needs its expected date before anything else is checked.
        if (action == "4D" && d4Expected == null)
        {
            Dialogs.DX_ShowExclamation(Message.WarningYouRequestedA4D, MessageBoxButtons.OK);
            return false;
        }
        if (action == "8D" && d8Expected == null)
        {
            Dialogs.DX_ShowError(Message.N8DDateMissing);
            return false;
        }

        // Ohne erhaltenen 4D gibt es keinen 8D: beides zurücksetzen
        if (d4Completed == null && (action == "8D" || has8D))
        {
            // Example: action 8D with no 4D receipt date; after Yes the record falls back to 4D
            // without 8D data, but it still needs a 4D expected date.
            if (Dialogs.DX_ShowExclamation(Message.ThisResetsThe4DAnd, MessageBoxButtons.YesNo) != DialogResult.Yes)
                return false;
            action = "4D";
            d8Expected = null;
            d8Completed = null;
            performance = DBNull.Value;
            // Cleared so that the next block does not ask a second time about data already
            // dropped.
            has8D = false;
            if (d4Expected == null)
            {
                Dialogs.DX_ShowExclamation(Message.WarningYouRequestedA4D, MessageBoxButtons.OK);
                return false;
            }
        }

        // Zurück auf 4D: die 8D-Angaben entfallen
        if (action == "4D" && has8D)
        {
            // Example: action 4D with a rating of 80; only after Yes are the 8D dates and the
            // rating dropped.
            if (Dialogs.DX_ShowExclamation(Message.ThisResetsThe8DInformation, MessageBoxButtons.YesNo) != DialogResult.Yes)
                return false;
            d8Expected = null;
            d8Completed = null;
            performance = DBNull.Value;
        }

        DisciplineStatus status = SelectedStatus;
        // Closing requires the receipt date of the report that was requested.
        if (status == DisciplineStatus.dsClosed)
        {
            if (action == "4D" && d4Completed == null)
            {
                Dialogs.DX_ShowError(Message.N4DDateMissing);
                return false;
            }
            if (action == "8D" && d8Completed == null)
            {
                Dialogs.DX_ShowError(Message.N8DDateMissing);
                return false;
            }
        }
        // The question is asked only when the status changes to rejected; saving a record that is
        // already rejected asks nothing.
        if (status == DisciplineStatus.dsRejected && _status != DisciplineStatus.dsRejected &&
            Dialogs.DX_ShowExclamation(Message.TheDisciplineWillBeSet, MessageBoxButtons.YesNo) != DialogResult.Yes)
            return false;

        // Empty dates and an empty rating go to the database as DBNull; the row is found through
        // the remembered issue number, not the IssueBox text.
        Connector.DoUpdate("disciplines",
            ["status", "action", "D4_expected", "D4_completed", "D8_expected", "D8_completed", "performance"],
            [(int)status, action, Db(d4Expected), Db(d4Completed), Db(d8Expected), Db(d8Completed), performance],
            "issue_no = " + Connector.VarToSql(_issueNo));

        // Reloading shows the values as stored and, through Clear, leaves edit mode.
        Load(_issueNo);
        return true;
    }

    private void Clear()
    {
        _issueNo = "";
        _status = DisciplineStatus.dsOpen;
        IssueBox.Text = "";
        ReferenceBox.Text = "";
        CompanyBox.Text = "";
        TitleBox.Text = "";
        // Index -1 means no selection, so SelectedAction reads 4D and SelectedStatus falls back to
        // _status.
        ActionBox.ItemIndex = -1;
        StatusBox.ItemIndex = -1;
        D4ExpectedBox.Date = AcConst.NullDate;
        D4CompletedBox.Date = AcConst.NullDate;
        D8ExpectedBox.Date = AcConst.NullDate;
        D8CompletedBox.Date = AcConst.NullDate;
        PerformanceBox.Text = "";
        HintLabel.Visible = false;
        SetEditing(false);
    }

    private void SetEditing(bool editing)
    {
        _editing = editing;
        ActionBox.Enabled = editing;
        StatusBox.Enabled = editing;
        D4ExpectedBox.Enabled = editing;
        D4CompletedBox.Enabled = editing;
        D8ExpectedBox.Enabled = editing;
        D8CompletedBox.Enabled = editing;
        // The rating box is made read-only rather than disabled; the header boxes stay read-only
        // from NewEdit on.
        PerformanceBox.ReadOnly = !editing;
    }

    private static void SetDate(AcDatePicker box, object value)
    {
        // Only the date part is kept, and NULL shows as AcConst.NullDate.
        box.Date = value is DBNull ? AcConst.NullDate : Convert.ToDateTime(value).Date;
    }

    private static DateTime? PickedDate(AcDatePicker box)
    {
        DateTime date = box.Date;
        // AcConst.NullDate stands for an empty picker; any time part is dropped.
        return date == AcConst.NullDate ? null : date.Date;
    }

    private static object Db(DateTime? date) => date == null ? DBNull.Value : date.Value;

    private void BuildControls()
    {
        // Layout is suspended while all controls are created and placed, and resumed once at the
        // end.
        SuspendLayout();
        Name = "DisciplineFrame";
        Size = new Size(521, 449);

        // Rows are 30 px apart, and each label sits 3 px below its box (15 against 12) so the
        // texts line up.
        IssueLabel = NewLabel("IssueLabel", Term.Complaint, 12, 15);
        IssueBox = NewEdit("IssueBox", 12, 0);
        ReferenceLabel = NewLabel("ReferenceLabel", Term.ReferenceNo, 12, 45);
        ReferenceBox = NewEdit("ReferenceBox", 42, 1);
        CompanyLabel = NewLabel("CompanyLabel", Term.Supplier, 12, 75);
        CompanyBox = NewEdit("CompanyBox", 72, 2);
        TitleLabel = NewLabel("TitleLabel", Term.Title, 12, 105);
        TitleBox = NewEdit("TitleBox", 102, 3);

        ActionLabel = NewLabel("ActionLabel", Term.Action, 12, 143);
        ActionBox = new AcComboBox { Name = "ActionBox" };
        ActionBox.SetBounds(170, 140, 120, 23);
        ActionBox.Items.AddRange(["4D", "8D"]);
        ActionBox.TabIndex = 4;

        StatusLabel = NewLabel("StatusLabel", Term.Status, 12, 173);
        StatusBox = new AcComboBox { Name = "StatusBox" };
        StatusBox.SetBounds(170, 170, 200, 23);
        // Each item is "text=value" with the status as an integer, which is what SelectedStatus
        // parses and Load writes into ComboText.
        StatusBox.ItemKind = ItemKind.ikNameValue;
        StatusBox.Items.AddRange([
            Term.Open2 + "=" + (int)DisciplineStatus.dsOpen,
            Command.Completed + "=" + (int)DisciplineStatus.dsClosed,
            Command.Rejected + "=" + (int)DisciplineStatus.dsRejected]);
        StatusBox.TabIndex = 5;

        D4Group = new AcGroupBox { Name = "D4Group", Text = "4D" };
        D4Group.SetBounds(12, 204, 497, 84);
        D4Group.TabIndex = 6;
        // Positions inside a group box are relative to the group, so both groups reuse the same
        // offsets.
        D4ExpectedLabel = NewLabel("D4ExpectedLabel", Term.N4DExpectedOn, 10, 25);
        D4ExpectedBox = new AcDatePicker { Name = "D4ExpectedBox" };
        D4ExpectedBox.SetBounds(158, 22, 140, 23);
        D4ExpectedBox.TabIndex = 0;
        D4CompletedLabel = NewLabel("D4CompletedLabel", Term.N4DReceivedOn, 10, 55);
        D4CompletedBox = new AcDatePicker { Name = "D4CompletedBox" };
        D4CompletedBox.SetBounds(158, 52, 140, 23);
        D4CompletedBox.TabIndex = 1;
        D4Group.Controls.AddRange([D4ExpectedLabel, D4ExpectedBox, D4CompletedLabel, D4CompletedBox]);

        D8Group = new AcGroupBox { Name = "D8Group", Text = "8D" };
        D8Group.SetBounds(12, 296, 497, 114);
        D8Group.TabIndex = 7;
        D8ExpectedLabel = NewLabel("D8ExpectedLabel", Term.N8DExpectedOn, 10, 25);
        D8ExpectedBox = new AcDatePicker { Name = "D8ExpectedBox" };
        D8ExpectedBox.SetBounds(158, 22, 140, 23);
        D8ExpectedBox.TabIndex = 0;
        D8CompletedLabel = NewLabel("D8CompletedLabel", Term.N8DReceivedOn, 10, 55);
        D8CompletedBox = new AcDatePicker { Name = "D8CompletedBox" };
        D8CompletedBox.SetBounds(158, 52, 140, 23);
        D8CompletedBox.TabIndex = 1;
        PerformanceLabel = NewLabel("PerformanceLabel", Term.N8DRating, 10, 85);
        PerformanceBox = new AcEdit { Name = "PerformanceBox" };
        PerformanceBox.SetBounds(158, 82, 80, 23);
        PerformanceBox.TabIndex = 2;
        D8Group.Controls.AddRange([D8ExpectedLabel, D8ExpectedBox, D8CompletedLabel, D8CompletedBox, PerformanceLabel, PerformanceBox]);

        HintLabel = new AcLabel { Name = "HintLabel" };
        HintLabel.SetBounds(12, 414, 497, 32);
        HintLabel.AutoSize = false;
        HintLabel.ForeColor = Color.Maroon;
        HintLabel.Text = Message.IfThisDisciplineWasRejected;

        // Only top-level controls are added here; the date pickers and the rating box belong to
        // their group boxes.
        Controls.AddRange([IssueLabel, IssueBox, ReferenceLabel, ReferenceBox, CompanyLabel, CompanyBox, TitleLabel, TitleBox,
            ActionLabel, ActionBox, StatusLabel, StatusBox, D4Group, D8Group, HintLabel]);
        ResumeLayout(false);
    }

    private static AcLabel NewLabel(string name, string text, int left, int top)
    {
        var label = new AcLabel { Name = name };
        label.SetBounds(left, top, 146, 15);
        label.AutoSize = false;
        label.Text = text;
        return label;
    }

    private static AcEdit NewEdit(string name, int top, int tabIndex)
    {
        var edit = new AcEdit { Name = name };
        // Boxes start at 170 and are 339 wide, ending at 509, 12 px inside the 521 px frame like
        // the group boxes.
        edit.SetBounds(170, top, 339, 23);
        edit.ReadOnly = true;
        edit.TabIndex = tabIndex;
        return edit;
    }
}
