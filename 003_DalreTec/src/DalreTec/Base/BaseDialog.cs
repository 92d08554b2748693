/*
 * Builds a modal dialog with a bottom footer of Yes, No and Cancel buttons, each filling its own
 * right-docked margin frame. Derived dialogs call BuildFooter and SetButtons from their
 * constructor, may add buttons to NoModalResult, and then open the dialog through Execute. On the
 * first load the buttons get default dialog results, frames of hidden buttons are hidden and the
 * form may be scaled for DPI. OnShown widens the form to fit the visible buttons, and FitFooter
 * re-shares the footer width on every resize.
 */
using Zentevik.Controls;
namespace DalreTec.Base;

public class BaseDialog : BaseForm
{
    private bool _locked;
    private DialogButtons _dialogButtons;
    private bool _footerReady;
    private bool _screenScaled;

    internal DPanel FooterPanel;
    internal AcButton YesButton;
    internal AcButton CancelButton;
    internal AcButton NoButton;

    public BaseDialog()
    {
    }

    public bool Locked
    {
        get => _locked;
        protected set => SetLocked(value);
    }

    /// <summary>
    /// Locking only disables YesButton, so No and Cancel stay usable. YesButton must already exist,
    /// which means BuildFooter has to have run.
    /// </summary>
    protected void SetLocked(bool locked)
    {
        _locked = locked;
        YesButton.Enabled = !locked;
    }

    protected override void OnLoad(EventArgs e)
    {
        // The first-load setup runs once per instance; later loads, such as a second ShowDialog,
        // go straight to the base handler.
        if (_footerReady)
        {
            base.OnLoad(e);
            return;
        }

        _footerReady = true;

        // Buttons schließen standardmäßig passend, sofern nicht bewusst (NoModalResult) unterdrückt
        SetModalResult(YesButton, DialogResult.Yes);
        SetModalResult(NoButton, DialogResult.No);
        SetModalResult(CancelButton, DialogResult.Cancel);

        // Ausgeblendete Buttons geben ihren Rahmen wieder frei
        foreach (var button in new[] { YesButton, NoButton, CancelButton })
        {
            // A button hidden through SetButtons leaves its frame docked. Hiding the frame too
            // lets the remaining right-docked frames close the gap, and the Name + "_Margin" match
            // ties this to the frames built in BuildControls.
            if (button is { Visible: false } && button.Parent is { } frame && frame.Name == button.Name + "_Margin")
                frame.Visible = false;
        }

        ScaleToScreen();
        FitFooter();
        base.OnLoad(e);
    }

    private void ScaleToScreen()
    {
        // Applies at most once, only to a top-level form, and only when ManualScaling is on.
        if (_screenScaled || !TopLevel || !ManualScaling)
            return;

        _screenScaled = true;
        // Example: 144 DPI gives 1.5, while at 96 DPI the factor is 1 and nothing is scaled. The
        // AutoScaleFactor check skips forms the framework has already scaled, so sizes are not
        // multiplied twice.
        var factor = DeviceDpi / 96f;

        if (factor > 1.001f && AutoScaleFactor.Width < 1.001f)
            Scale(new SizeF(factor, factor));
    }

    protected override void OnShown(EventArgs e)
    {
        base.OnShown(e);

        // Ausreichend breit für alle sichtbaren Buttons
        var visibleButtons = new[] { YesButton, NoButton, CancelButton }.Count(b => b?.Parent is { Visible: true });
        // Example: three visible buttons need 450 logical pixels and two need the 340 floor; at
        // 144 DPI, 450 becomes 675 device pixels.
        var minWidth = LogicalToDeviceUnits(Math.Max(340, visibleButtons * 150));

        if (ClientSize.Width < minWidth)
        {
            ClientSize = new Size(minWidth, ClientSize.Height);

            if (Owner != null && StartPosition == FormStartPosition.CenterParent)
                CenterToParent();
        }

        FitFooter();
    }

    protected override void OnResize(EventArgs e)
    {
        base.OnResize(e);
        FitFooter();
    }

    private void FitFooter()
    {
        if (FooterPanel == null || YesButton == null || NoButton == null || CancelButton == null)
            return;

        var buttons = new[] { YesButton, NoButton, CancelButton }.Where(b => b.Parent is { Visible: true } frame && frame.Name == b.Name + "_Margin").ToList();

        if (buttons.Count == 0)
            return;

        // Only visible, correctly named frames share the footer equally, each capped at 169
        // logical pixels. Example at 96 DPI with three frames: a 545-pixel footer gives min(169,
        // 181) = 169, and a 400-pixel footer gives 133.
        var width = Math.Min(LogicalToDeviceUnits(169), FooterPanel.ClientSize.Width / buttons.Count);

        foreach (var button in buttons)
            button.Parent.Width = width;
    }

    /// <summary>
    /// Buttons listed here keep DialogResult.None at load, so clicking them does not end a modal
    /// dialog. Fill the set before the first load.
    /// </summary>
    protected readonly HashSet<AcButton> NoModalResult = [];

    private void SetModalResult(AcButton button, DialogResult result)
    {
        if (button != null && button.DialogResult == DialogResult.None && !NoModalResult.Contains(button))
            button.DialogResult = result;
    }

    protected void BuildFooter()
    {
        BuildControls();
    }

    // Buttons des Standard-Dialogs ein-/ausblenden und beschriften
    protected void SetButtons(string yes, string cancel = null, string no = "")
    {
        // A null cancel caption falls back to the standard Cancel text, while an empty string
        // hides that button. The No button stays hidden unless a caption is given.
        cancel ??= Res.Command.Cancel;

        YesButton.Text = yes;
        YesButton.SetVisible(yes != "");
        CancelButton.Text = cancel;
        CancelButton.SetVisible(cancel != "");
        NoButton.Text = no;
        NoButton.SetVisible(no != "");
    }

    /// <summary>
    /// Sets captions for Yes and No only. Cancel keeps the caption SetButtons or BuildControls gave
    /// it, and the visibility of Yes is not touched.
    /// </summary>
    private void ConfigureButtons(string yesCaption, string noCaption)
    {
        YesButton.Text = yesCaption;
        NoButton.Text = noCaption;
        NoButton.SetVisible(noCaption != "");
    }

    // Öffnet den Dialog modal, gibt true wenn "Ja" gewählt
    public bool Execute(string yesCaption, string noCaption = "")
    {
        ConfigureButtons(yesCaption, noCaption);
        DialogResult result = ShowDialog();
        return result == DialogResult.Yes || result == DialogResult.OK;
    }

    // Öffnet den Dialog modal mit vordefinierter Button-Ausstattung
    public bool Execute(DialogButtons dialogButtons)
    {
        _dialogButtons = dialogButtons;

        // Values not listed leave the captions unchanged. Only dbDecision shows a No button.
        switch (dialogButtons)
        {
            case DialogButtons.dbSimple:
                ConfigureButtons(Res.Command.Close, "");
                break;
            case DialogButtons.dbDecision:
                ConfigureButtons(Res.Command.Yes, Res.Command.No);
                break;
            case DialogButtons.dbSelect:
                ConfigureButtons(Res.Command.Select3, "");
                break;
            case DialogButtons.dbSave:
                ConfigureButtons(Res.Command.Save, "");
                break;
            case DialogButtons.dbLoad:
                ConfigureButtons(Res.Command.Load2, "");
                break;
            case DialogButtons.dbExecute:
                ConfigureButtons(Res.Command.Execute, "");
                break;
        }

        DialogResult result = ShowDialog();
        return result == DialogResult.Yes || result == DialogResult.OK;
    }

    // Fußzeile mit den drei Dialog-Buttons
    private void BuildControls()
    {
        AutoScaleDimensions = new SizeF(96F, 96F);
        AutoScaleMode = AutoScaleMode.Dpi;
        SuspendLayout();
        ClientSize = new Size(545, 334);
        Text = "BaseDialog";
        FormBorderStyle = FormBorderStyle.FixedDialog;
        StartPosition = FormStartPosition.CenterParent;
        FooterPanel = new DPanel { Name = "FooterPanel" };
        FooterPanel.SetBounds(0, 286, 545, 48);
        FooterPanel.Dock = DockStyle.Bottom;
        FooterPanel.Bordered = false;
        FooterPanel.Text = "FooterPanel";
        FooterPanel.ShowCaption = false;
        FooterPanel.TabIndex = 0;
        YesButton = new AcButton { Name = "YesButton" };
        YesButton.SetBounds(380, 4, 161, 40);
        YesButton.Dock = DockStyle.Fill;
        YesButton.Text = Res.Command.Yes;
        YesButton.TabIndex = 0;
        CancelButton = new AcButton { Name = "CancelButton" };
        CancelButton.SetBounds(43, 4, 161, 40);
        CancelButton.Dock = DockStyle.Fill;
        CancelButton.Text = Res.Command.Cancel;
        CancelButton.TabIndex = 1;
        NoButton = new AcButton { Name = "NoButton" };
        NoButton.SetBounds(212, 4, 160, 40);
        NoButton.Dock = DockStyle.Fill;
        NoButton.Text = Res.Command.No;
        NoButton.TabIndex = 2;
        // Frame names must stay Name + "_Margin" because OnLoad and FitFooter find the frames by
        // that name. The 4-pixel padding forms the gap around each filled button.
        var cancelMargin = new DPanel { Name = "CancelButton_Margin", Dock = DockStyle.Right, Padding = new Padding(4, 4, 4, 4), Bordered = false };
        cancelMargin.Width = 169;
        cancelMargin.Height = 48;
        CancelButton.Dock = DockStyle.Fill;
        cancelMargin.Controls.Add(CancelButton);
        FooterPanel.Controls.Add(cancelMargin);
        var noMargin = new DPanel { Name = "NoButton_Margin", Dock = DockStyle.Right, Padding = new Padding(4, 4, 4, 4), Bordered = false };
        noMargin.Width = 168;
        noMargin.Height = 48;
        NoButton.Dock = DockStyle.Fill;
        noMargin.Controls.Add(NoButton);
        FooterPanel.Controls.Add(noMargin);
        var yesMargin = new DPanel { Name = "YesButton_Margin", Dock = DockStyle.Right, Padding = new Padding(4, 4, 4, 4), Bordered = false };
        yesMargin.Width = 169;
        yesMargin.Height = 48;
        YesButton.Dock = DockStyle.Fill;
        yesMargin.Controls.Add(YesButton);
        // Controls added later are docked first, so the Yes frame ends up rightmost and the Cancel
        // frame leftmost, matching the bounds set above.
        FooterPanel.Controls.Add(yesMargin);
        Controls.Add(FooterPanel);
        ResumeLayout(false);
    }
}
