/*
 * Abstract base for data modules, whose subclasses describe themselves through GetInfo and supply
 * RecordId, filters, loading and record closing. Open chains these steps: it closes the current
 * record, leaves edit mode, then loads with the all-records filter. Data sources are discovered
 * once, attached to the controls on load, and follow the Editing flag through AutoEdit. Changing
 * ViewIndex clears ParamFilter, reopens the module and raises OnViewChange.
 */
using Zentevik.Connector;
using Zentevik.Controls;
namespace DalreTec.Base;
public abstract class BaseModule : BaseForm
{
    public event EventHandler OnFilterChange;
    public event EventHandler OnViewChange;

    private bool _editing;
    private string _paramFilter = "";
    private bool _singleMode;
    private int _viewIndex;
    private Dictionary<string, AcDataSource> _sources;
    private bool _sourcesBound;
    private ConnectorDataWriter _writer;

    protected BaseModule()
    {
        _paramFilter = "";
        _editing = false;
        // GetInfo is virtual, so the subclass override runs here before the subclass constructor
        // body and must not rely on state set there. A null default index yields view 0.
        _viewIndex = Convert.ToInt32(GetInfo(ModuleInfo.miViewDefaultIndex) ?? 0);
    }

    public abstract void CloseRecord();

    public virtual object GetInfo(ModuleInfo info, int index)
    {
        throw new InvalidOperationException("Schwerwiegender Fehler: Module " + GetType().Name + " hat folgende virtuelle Funktion nicht überschrieben: GetInfo");
    }

    public object GetInfo(ModuleInfo info)
    {
        return GetInfo(info, 0);
    }

    public virtual string CompanyId => "";

    public ModuleId ModuleId => (ModuleId)Convert.ToInt32(GetInfo(ModuleInfo.miModuleID));

    public string ParamFilter
    {
        get => _paramFilter;
        set => _paramFilter = value;
    }

    public bool Editing
    {
        get => _editing;
        set => SetEditing(value);
    }

    protected void AddUpdate(DataStatus status, string comment = "")
    {
        AddUpdate(RecordId, ModuleId, status, comment);
    }

    protected virtual void SetEditing(bool value)
    {
        _editing = value;
        BindSources();

        // Leaving edit mode posts every source that has pending edits. If a post throws, a cancel
        // is tried with its own failure ignored, and the original exception is rethrown. Later
        // sources then keep their previous AutoEdit and any unposted edits, although _editing is
        // already updated.
        foreach (var source in _sources.Values)
        {
            if (!value && source.Editing)
            {
                try
                {
                    source.Post();
                }
                catch
                {
                    try
                    {
                        source.Cancel();
                    }
                    catch
                    {
                    }

                    throw;
                }
            }

            source.AutoEdit = value;
        }
    }

    // Findet alle AcDataSource-Felder und verdrahtet sie mit den Bedienelementen
    private void BindSources()
    {
        // Sources are searched once and cached. Attaching waits until the form has controls and
        // then happens only once.
        _sources ??= DbBinding.FindSources(this);

        if (_sourcesBound || Controls.Count == 0)
            return;

        _sourcesBound = true;
        DbBinding.Attach(this, _sources);

        foreach (var source in _sources.Values)
            source.AutoEdit = _editing;

        // Rich-text frames are bound only when the module allows it and a source named
        // EditorSource exists.
        if (BindRichFrames && _sources.TryGetValue("EditorSource", out var editorSource))
            BindRichBoxes(this, editorSource);
    }

    // Schreibt Änderungen über den ConnectorDataWriter in die Datenbank
    protected void UseWriter(AcDataSource source, string table, params string[] keyFields)
    {
        // Without a connector the source is left without a writer. The writer is created once,
        // with whichever connector is set at that moment, and is shared by all sources.
        if (Connector == null)
            return;

        _writer ??= new ConnectorDataWriter(Connector);
        source.Writer = _writer;
        source.UpdateTable = table;
        source.UpdateKeys = keyFields;
    }

    // true (Standard): Rich-Text-Rahmen an die EditorSource des Moduls binden
    protected virtual bool BindRichFrames => true;

    private static void BindRichBoxes(Control parent, AcDataSource editor)
    {
        foreach (Control control in parent.Controls)
        {
            // A matched frame is not searched any deeper, and a frame that already has a data
            // source keeps it.
            if (control is Module.RichFrame frame && frame.RichBox.DataSource == null)
                frame.RichBox.DataSource = editor;
            else
                BindRichBoxes(control, editor);
        }
    }

    protected override void OnLoad(EventArgs e)
    {
        // Binding before base.OnLoad means Load handlers already see sources attached to their
        // controls.
        BindSources();
        base.OnLoad(e);
    }

    public bool SingleMode
    {
        get => _singleMode;
        set => _singleMode = value;
    }

    public int ViewIndex
    {
        get => _viewIndex;
        set => SetViewIndex(value);
    }

    public virtual object RecordId => throw new InvalidOperationException("Schwerwiegender Fehler: Module " + GetInfo(ModuleInfo.miModuleName) + " hat folgende virtuelle Funktion nicht überschrieben: GetID");

    protected void RaiseFilterChange()
    {
        OnFilterChange?.Invoke(this, EventArgs.Empty);
    }

    protected virtual void SetViewIndex(int index)
    {
        // ParamFilter is cleared and OnViewChange is raised even when the index is unchanged; only
        // a real change reopens the module.
        ParamFilter = "";

        if (_viewIndex != index)
        {
            _viewIndex = index;
            Open();
        }

        OnViewChange?.Invoke(this, EventArgs.Empty);
    }

    public virtual void Open()
    {
        CloseRecord();
        Editing = false;
        Load(GetFilter(ModuleFilterMode.fmAll));
    }

    public bool UserHasRights(ModuleRights rights, bool showErrorMsg = false)
    {
        // No connector or an empty user name denies everything, and any admin level above zero
        // grants every right. For non-admins, rights ordered below mrVisitor are refused before
        // the connector is asked.
        if (Connector == null || Connector.UserName == "")
            return false;

        if (Connector.GetAdminLevel(Connector.UserName) > 0)
            return true;

        if (rights < ModuleRights.mrVisitor)
            return false;

        return Connector.UserHasRights(ModuleId, rights, showErrorMsg);
    }

    public abstract string GetFilter(ModuleFilterMode mode);

    public abstract void Load(string filter);

    private void BuildControls()
    {
        AutoScaleDimensions = new SizeF(96F, 96F);
        AutoScaleMode = AutoScaleMode.Dpi;
        SuspendLayout();
        ClientSize = new Size(653, 327);
        Text = "BaseModule";
        ResumeLayout(false);
    }
}
