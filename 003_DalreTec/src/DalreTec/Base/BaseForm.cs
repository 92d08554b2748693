/*
 * Base window for the application's forms. It sets a default font, window title and shared icon,
 * and applies the control library's styling to the form and, once a handle exists, to its native
 * window. It holds the Connector and SettingsFile behind virtual setters that subclasses override
 * to react to a new value, and it writes history rows through AddUpdate.
 */
using Zentevik.Connector;
using Zentevik.Controls;
using System.ComponentModel;
namespace DalreTec.Base;

[DesignerCategory("Code")]
public class BaseForm : AcForm
{
    private Connector _connector;
    private SettingsFile _settingsFile;
    private static Icon _appIcon;

    /// <summary>
    /// Loaded on first access and shared by every form. A failed load returns null, which is not
    /// cached, so the next access tries again.
    /// </summary>
    public static Icon AppIcon => _appIcon ??= LoadIcon();

    private static Icon LoadIcon()
    {
        try
        {
            return new Icon(Path.Combine(AppContext.BaseDirectory, "DalreTec_Icon.ico"));
        }
        catch
        {
            return null;
        }
    }

    protected override void OnHandleCreated(EventArgs e)
    {
        base.OnHandleCreated(e);
        AcStyleManager.StyleWindow(Handle);
    }

    public BaseForm()
    {
        var initialFont = new Font("Arial", 9F, FontStyle.Regular, GraphicsUnit.Point);

        Font = initialFont;
        AcStyleManager.Apply(this);
        Text = "DalreTec Automotive";
        Icon = AppIcon;
    }

    public Connector Connector
    {
        get => _connector;
        set => SetConnector(value);
    }

    public SettingsFile SettingsFile
    {
        get => _settingsFile;
        set => SetSettingsFile(value);
    }

    protected virtual void SetConnector(Connector connector)
    {
        _connector = connector;
    }

    protected virtual void SetSettingsFile(SettingsFile settingsFile)
    {
        _settingsFile = settingsFile;
    }

    // Historie-Eintrag für beliebige Tabelle schreiben
    protected void AddUpdate(object recordId, ModuleId moduleId, DataStatus status, string comment = "")
    {
        if (Connector == null)
            throw new InvalidOperationException("Keine Verbindung gesetzt.");

        // Each value goes through Connector.VarToSql before being joined into the statement. The
        // timestamp is local time, and a missing SettingsFile records an empty user name.
        Connector.DoSql("INSERT INTO updates (parent_id, parent_type, date, action, user_name, comment) VALUES " + "(" + Connector.VarToSql(recordId) + ", " + Connector.VarToSql((int)moduleId) + ", " + Connector.VarToSql(DateTime.Now) + ", " + Connector.VarToSql((int)status) + ", " + Connector.VarToSql(SettingsFile?.UserName ?? "") + ", " + Connector.VarToSql(comment) + ");");
    }

    protected virtual string Translate(string text)
    {
        return text;
    }

    private bool _embedScaled;

    public void ScaleForEmbedding()
    {
        // Unlike BaseDialog's screen scaling, this also applies to non-top-level forms and ignores
        // AutoScaleFactor. It still runs at most once per instance.
        if (_embedScaled || !ManualScaling)
            return;

        _embedScaled = true;
        var factor = DeviceDpi / 96f;

        if (factor > 1.001f)
            Scale(new SizeF(factor, factor));
    }

    private void BuildControls()
    {
        AutoScaleDimensions = new SizeF(96F, 96F);
        AutoScaleMode = AutoScaleMode.Dpi;
        SuspendLayout();
        ClientSize = new Size(654, 465);
        Text = "DalreTec Automotive";
        ResumeLayout(false);
    }

    /// <summary>
    /// Read once when the type is initialised. It is on unless DALRETEC_MANUAL_SCALING is exactly
    /// "0", so an unset variable leaves it on.
    /// </summary>
    public static bool ManualScaling { get; set; } = Environment.GetEnvironmentVariable("DALRETEC_MANUAL_SCALING") != "0";
}
