/*
 * A panel that builds one input control for each visible report parameter, writes edits back into
 * the parameters and runs the report script's change functions. Set Report, then call Rebuild: it
 * prepares the script, recreates the controls top to bottom with DPI-scaled positions, and calls
 * Sync to copy parameter values into them. Control events call Commit, which stores the value and
 * runs the change function inside Silent, then resyncs and signals a layout change. Silent turns
 * script and data errors into the red message line. FLock stops the events raised while Sync sets
 * controls from being committed back.
 */
using System.Data;
using System.Data.Common;
using Zentevik.Controls;
namespace Zentevik.Report;

public class ReportInputs : AcPanel
{
    private Report? FReport;
    private ReportScript? FScript;
    private ReportScriptHost? FHost;
    private AcLabel? FError;
    /// <summary>
    /// Counter that is above zero while Sync writes into controls; Commit and the edit TextChanged
    /// handler ignore events while it is raised.
    /// </summary>
    private int FLock;
    private readonly AcPanel FBody;
    private readonly AcPanel FFooter;
    private readonly AcButton FUpdate;
    private readonly AcButton FClose;
    /// <summary>
    /// Pairs each parameter with its control; lookups compare parameters by reference.
    /// </summary>
    private readonly List<(ReportParameter Parameter, Control Control)> FControls = new();
    /// <summary>
    /// Prefix that marks messages written by UpdateState, so it can replace or clear its own
    /// message without overwriting a script error.
    /// </summary>
    private const string MISSING = "Bitte zuerst ausfüllen: ";

    public ReportInputs()
    {
        FBody = new AcPanel { Parent = this, Dock = DockStyle.Fill, AutoScroll = true };
        // Sizes go through S, so at 144 DPI the footer is S(40) = 60 pixels high.
        FFooter = new AcPanel { Parent = this, Dock = DockStyle.Bottom, Height = S(40), Padding = new Padding(S(6), S(7), S(6), S(7)) };
        FUpdate = new AcButton { Parent = FFooter, Dock = DockStyle.Fill, Text = "Aktualisieren", Enabled = false };
        FUpdate.Click += (s, e) =>
        {
            // Text still being typed is stored before listeners are asked to refresh.
            CommitEdits();
            RefreshRequested?.Invoke(this, EventArgs.Empty);
        };
        new AcPanel { Parent = FFooter, Dock = DockStyle.Right, Width = S(6) };
        FClose = new AcButton { Parent = FFooter, Dock = DockStyle.Right, Width = S(140), Text = "Schließen" };
    }

    public AcButton CloseButton => FClose;
    public event EventHandler? RefreshRequested;

    public void UpdateState()
    {
        // Aktualisieren braucht nur ausgefüllte Pflichtfelder
        if (FReport == null) return;
        List<string> Missing = LiveMissing();
        FUpdate.Enabled = Missing.Count == 0;
        if (FError == null) return;
        // The message is the prefix followed by the missing titles joined with ", ", for example
        // two empty fields give two titles. It is written only over an empty label or an earlier
        // missing message.
        if (Missing.Count > 0 && (FError.Text == "" || FError.Text.StartsWith(MISSING))) ShowError(MISSING + string.Join(", ", Missing));
        else if (Missing.Count == 0 && FError.Text.StartsWith(MISSING)) ShowError("");
    }

    private List<string> LiveMissing()
    {
        List<string> Result = new();
        if (FReport == null) return Result;
        for (int I = 0; I < FReport.ParameterCount; I++)
        {
            ReportParameter P = FReport.Parameters(I);
            if (!P.Required || P.Kind == ParameterKind.pkButton) continue;
            // A hidden parameter has no control, so FirstOrDefault yields the default tuple and C
            // is null.
            Control? C = FControls.FirstOrDefault(X => ReferenceEquals(X.Parameter, P)).Control;
            // Edit fields are judged by their current text, because typing is not committed yet;
            // every other kind uses the parameter's stored state.
            if (C is AcEdit ? C.Text.Trim() == "" : P.IsMissing) Result.Add(P.Title);
        }
        return Result;
    }

    private void CommitEdits()
    {
        // tippt der Nutzer noch in einem Feld, steht der Wert erst im
        // Steuerelement: vor dem Aktualisieren übernehmen
        foreach ((ReportParameter Parameter, Control Control) in FControls.ToList())
        {
            if (Control is AcEdit) Commit(Parameter, Control.Text);
        }
    }

    public Report? Report
    {
        get => FReport;
        set => FReport = value;
    }

    /// <summary>
    /// 96 DPI is the unscaled size; at 120 DPI S(6) = 7.5, which rounds to 8.
    /// </summary>
    private int S(int AValue) => (int)Math.Round(AValue * DeviceDpi / 96d);

    /// <summary>
    /// Returns false for a null report or one without parameters.
    /// </summary>
    public static bool HasVisible(Report? AReport)
    {
        if (AReport != null)
        {
            for (int I = 0; I < AReport.ParameterCount; I++)
            {
                if (AReport.Parameters(I).Visible) return true;
            }
        }
        return false;
    }

    public void Rebuild(bool AStart)
    {
        // AStart setzt den Code frisch auf die Ausgangswerte, sonst bestehen
        // geänderte Parameter den Neubau
        if (FReport == null) return;
        string Error = "";
        // With AStart false and a script already present, the old script and the current parameter
        // values are kept.
        if (AStart || FScript == null)
        {
            // Loading runs inside Silent, so a script error becomes the message shown after the
            // rebuild.
            Error = Silent(() =>
            {
                // zur Laufzeit gelieferte Auswahllisten verwerfen
                for (int I = 0; I < FReport.ParameterCount; I++) FReport.Parameters(I).RuntimeItems = null;
                FHost = new ReportScriptHost(FReport);
                FScript = new ReportScript(FHost);
                // Code recognised as Pascal is not loaded, and OnInput is not called.
                if (PascalConverter.IsPascal(FReport.Code)) return;
                FScript.Load(FReport.Code);
                if (FReport.OnInput != "" && FScript.HasFunction(FReport.OnInput)) FScript.Call(FReport.OnInput);
            });
        }
        SuspendLayout();
        try
        {
            // Iterates over a copy, because disposing a control removes it from FBody.Controls.
            foreach (Control C in FBody.Controls.Cast<Control>().ToList()) C.Dispose();
            FControls.Clear();
            FError = null;
            int Y = S(4);
            bool First = true;
            // Query parameters come first, then input parameters; a group with no visible
            // parameters gets no bar.
            foreach (ParameterUse Use in new[] { ParameterUse.puQuery, ParameterUse.puInput })
            {
                List<ReportParameter> Parameters = Enumerable.Range(0, FReport.ParameterCount).Select(FReport.Parameters).Where(P => P.Use == Use && P.Visible).ToList();
                if (Parameters.Count == 0) continue;
                Y = AddBar(Use == ParameterUse.puQuery ? "Datenbank" : "Bericht", Y, First);
                First = false;
                foreach (ReportParameter Parameter in Parameters) Y = AddInput(Parameter, Y);
            }
            // The error label goes below the last control, so the Y cursor has to be final first.
            FError = new AcLabel { Parent = FBody, AutoSize = false, ForeColor = Color.Firebrick, Visible = false };
            FError.SetBounds(S(6), Y + S(4), FBody.ClientSize.Width - S(30), S(60));
            FError.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right;
        }
        finally
        {
            ResumeLayout(true);
        }
        // This comes after the label is recreated, because FError is null during the rebuild.
        ShowError(Error);
        Sync();
    }

    private int AddBar(string ACaption, int AY, bool AFirst)
    {
        // Every bar except the first has an 8-unit gap above it. Bars are 22 units tall, and the
        // next row starts 28 below.
        if (!AFirst) AY += S(8);
        AcPanel Panel = new() { Parent = FBody, BackColor = AcStyle.StyleColor(SystemColors.ControlDark) };
        Panel.SetBounds(0, AY, FBody.ClientSize.Width, S(22));
        Panel.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right;
        Control Label = new AcLabel { Parent = Panel, Text = ACaption, AutoSize = true, ForeColor = AcStyle.StyleColor(SystemColors.HighlightText), Font = new Font(Font, FontStyle.Bold), Location = new Point(S(6), S(3)) };
        return AY + S(28);
    }

    private int AddInput(ReportParameter AParameter, int AY)
    {
        int Left = S(6);
        int Width = FBody.ClientSize.Width - S(6) - S(22);
        // Check boxes and buttons show the title on themselves, so they get no separate label;
        // required fields get " *".
        if (AParameter.Kind != ParameterKind.pkCheck && AParameter.Kind != ParameterKind.pkButton)
        {
            Control Label = new AcLabel { Parent = FBody, Text = AParameter.Title + (AParameter.Required ? " *" : ""), AutoSize = true, Location = new Point(Left, AY) };
            AY += S(18);
        }
        Control Control;
        int Height = S(23);
        switch (AParameter.Kind)
        {
            case ParameterKind.pkCheck:
                AcCheckBox Box = new() { Text = AParameter.Title };
                // A checked box is stored as "1" and an unchecked one as "".
                Box.Change += (s, e) => Commit(AParameter, Box.Checked ? "1" : "");
                Control = Box;
                Height = S(20);
                break;
            case ParameterKind.pkButton:
                Control = new AcButton { Text = AParameter.Title };
                ((AcButton)Control).Click += (s, e) => Commit(AParameter, null);
                Height = S(25);
                break;
            case ParameterKind.pkChoice:
                AcComboBox Combo = new() { InputEnabled = false };
                Combo.SelectionChangeCommitted += (s, e) =>
                {
                    List<(string Value, string Text)> Choices = AParameter.Choices();
                    // The combo position indexes into Choices; no selection, or a position past
                    // the end, stores "".
                    Commit(AParameter, Combo.ItemIndex >= 0 && Combo.ItemIndex < Choices.Count ? Choices[Combo.ItemIndex].Value : "");
                };
                Control = Combo;
                break;
            case ParameterKind.pkList:
                AcCheckList List = new() { RowHeight = S(20) };
                List.Change += (s, e) =>
                {
                    List<(string Value, string Text)> Choices = AParameter.Choices();
                    // Checked values are joined with newlines; Math.Min keeps indexes inside both
                    // the list and Choices.
                    Commit(AParameter, string.Join("\n", Enumerable.Range(0, Math.Min(List.Count, Choices.Count)).Where(List.Checked).Select(i => Choices[i].Value)));
                };
                Control = List;
                // Height fits between 3 and 10 rows, so 15 choices give 10 rows and 1 choice gives
                // 3.
                Height = List.HeightFor(Math.Clamp(AParameter.Choices().Count, 3, 10));
                break;
            case ParameterKind.pkDate:
                AcDatePicker Date = new();
                void Save()
                {
                    DateTime Value = Date.Date;
                    // An empty date is stored as "".
                    Commit(AParameter, Value == AcConst.NullDate ? "" : ReportParameter.DateText(Value));
                }
                // übernommen wird beim Zuklappen, beim Verlassen und mit der
                // Eingabetaste
                Date.CloseUpEvent += (s, e) => Save();
                Date.Leave += (s, e) => Save();
                Date.KeyDown += (s, e) => { if (e.KeyCode == Keys.Return) Save(); };
                Control = Date;
                break;
            default:
                AcEdit Edit = new();
                // Typing only re-checks required fields; the value is committed on Leave or
                // Return.
                Edit.TextChanged += (s, e) => { if (FLock == 0) UpdateState(); };
                Edit.Leave += (s, e) => Commit(AParameter, Edit.Text);
                Edit.KeyDown += (s, e) =>
                {
                    if (e.KeyCode != Keys.Return) return;
                    // Stops the Return key press from being handled further by the edit.
                    e.SuppressKeyPress = true;
                    Commit(AParameter, Edit.Text);
                };
                Control = Edit;
                break;
        }
        Control.Parent = FBody;
        Control.SetBounds(Left, AY, Width, Height);
        Control.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right;
        FControls.Add((AParameter, Control));
        // The next row starts 8 units below this control.
        return AY + Height + S(8);
    }

    public void Sync()
    {
        if (FReport == null) return;
        // Setting Checked, ItemIndex or items raises change events; the raised lock makes Commit
        // ignore them.
        FLock++;
        try
        {
            foreach ((ReportParameter P, Control C) in FControls)
            {
                C.Enabled = P.Enabled;
                if (C is AcCheckBox Box) Box.Checked = P.Checked;
                else if (C is AcButton) continue;
                else if (C is AcComboBox Combo)
                {
                    // nur bei geänderten Einträgen neu einfüllen, sonst wankt
                    // die Anzeige
                    List<(string Value, string Text)> Choices = P.Choices();
                    List<string> Items = Choices.Select(X => X.Text).ToList();
                    if (!Items.SequenceEqual(Combo.Items.Cast<object>().Select(O => O.ToString() ?? ""))) Combo.SetItems(Items);
                    // FindIndex gives -1 when the stored value is not among the choices.
                    Combo.ItemIndex = Choices.FindIndex(X => X.Value == P.Value);
                }
                else if (C is AcCheckList List)
                {
                    string[] Values = P.Values;
                    List.SetItems(P.Choices().Select(X => (X.Text, Values.Contains(X.Value))));
                }
                else if (C is AcDatePicker Date)
                {
                    // ein nicht lesbarer Wert leert das Datum
                    Date.Date = ReportParameter.ParseDate(P.Value, out DateTime Value) ? Value : AcConst.NullDate;
                }
                else if (!C.Focused || C.Text == "") C.Text = P.Text;
            }
        }
        finally
        {
            FLock--;
        }
        // Runs after the lock is released.
        UpdateState();
    }

    private void Commit(ReportParameter AParameter, string? AValue)
    {
        if (FLock > 0 || FReport == null) return;
        // An unchanged value returns without running the change function.
        if (AValue != null && AValue == AParameter.Value) return;
        string Error = Silent(() =>
        {
            if (AValue != null) AParameter.Value = AValue;
            string OnChange = AParameter.GetEvent(ReportEvent.evChange);
            if (OnChange != "" && FScript != null)
            {
                // A named function that is absent from the code becomes a visible error rather
                // than being skipped.
                if (!FScript.HasFunction(OnChange)) throw new EReportScript($"Die Funktion \"{OnChange}\" fehlt im Code", 0, 0);
                FScript.Call(OnChange, AParameter);
            }
        });
        ShowError(Error);
        Sync();
        // Raised after every commit that gets this far, even when an error was shown.
        FReport.Change(ReportChange.rcLayout);
    }

    private string Silent(System.Action AWork)
    {
        // Preparing is raised for the work and then put back to its previous value, so nested
        // calls keep the outer state.
        bool Was = FReport!.Preparing;
        FReport.Preparing = true;
        try
        {
            AWork();
            return "";
        }
        catch (Exception E) when (E is EReportScript || E is EReportData || E is DbException || E is System.InvalidOperationException)
        {
            return E.Message;
        }
        finally
        {
            // Restore runs after both success and failure.
            FHost?.Restore();
            FReport.Preparing = Was;
        }
    }

    /// <summary>
    /// Hints share the error label. UpdateState leaves a hint without the prefix alone, and the
    /// next Commit or Rebuild clears it.
    /// </summary>
    public void ShowHint(string AText) => ShowError(AText);

    private void ShowError(string AText)
    {
        if (FError == null) return;
        FError.Text = AText;
        // Empty text hides the label.
        FError.Visible = AText != "";
    }
}
