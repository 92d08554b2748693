/*
 * Hosts the application's main window, which has a dashboard page of tool buttons and a data page
 * where a navigation menu opens module forms embedded as pages with hidden tabs. On load it reads
 * settings from the folder above the executable's folder, opens the database connector, can log in
 * automatically, and registers module factories with the menu. A module is created the first time
 * a logged-in user with visitor rights selects it, and it is then reused until logout or close.
 * Dialogs behind the dashboard buttons are kept in fields and reused between clicks, and the
 * active module supplies the context for the report dialog. Once the window is shown, environment
 * variables can open a module or dialog automatically and write diagnostic output to files for
 * scripted runs.
 */
using System.Runtime.InteropServices;
using Zentevik.Controls;
using DalreTec.Base;
using DalreTec.Companies;
using DalreTec.Disciplines;
using DalreTec.Dispatches;
using DalreTec.Inspections;
using DalreTec.Invoices;
using DalreTec.Issues;
using DalreTec.Module;
using DalreTec.Orders;
using DalreTec.Parts;
using DalreTec.Ratings;
using DalreTec.Releases;
using DalreTec.Reports;
using DalreTec.Setup;
using DalreTec.Snapcam;
using DalreTec.Works;

namespace DalreTec.Main;

/// <summary>
/// The Connector and SettingsFile members, which this form assigns in FormCreate and
/// OpenConnection, are handed to every dialog and module it creates, so those objects share one
/// connection and one settings object.
/// </summary>
public class MainFrm : BaseForm
{
    private bool _alive;
    /// <summary>
    /// Gates opening modules, the report dialog and supplier ratings. AutoLogin or a successful
    /// LoginDialog sets it, and OpenConnection or a confirmed logout clears it. SpeedButton1.Down
    /// is kept equal to it.
    /// </summary>
    private bool _loggedIn;

    /// <summary>
    /// The module whose page is selected in ModulePage. ShowModule and ModuleChange set it,
    /// CloseAllModules clears it, and ShowReportDialog and FilterChange read it.
    /// </summary>
    private BaseModule? _activeModule;
    /// <summary>
    /// Created on first use and then reused for every later click. Unlike the non-modal dialogs
    /// below, it is not checked for disposal before reuse.
    /// </summary>
    private SnapCamDialog? _snapCamDialog;
    /// <summary>
    /// Shown non-modally, and closing a form opened with Show disposes it, so
    /// CompressVideoButtonClick recreates it when IsDisposed is true instead of reusing a dead
    /// instance.
    /// </summary>
    private VideoCompressorDialog? _videoCompressorDialog;
    private InspectionDialog? _inspectionForm;
    private Logbook? _logbook;
    /// <summary>
    /// Created lazily by ShowReportDialog and reused. The report test entry replaces it with a
    /// fresh non-modal instance when it has no template to open.
    /// </summary>
    private ReportDialog? _reportDialog;
    private EvaluationsDialog? _evaluationsDialog;
    private AboutDialog? _infoForm;
    /// <summary>
    /// Recreated when null or disposed, both by SetupButtonClick and, unconditionally, by the
    /// "setup" test dialog.
    /// </summary>
    private SettingsDialog? _settingsDialog;
    private DisciplineEditor? _disciplineEditor;

    public bool LoggedIn => _loggedIn;
    public BaseModule? ActiveModule => _activeModule;

    internal ImageList? ImageList1;

    internal ImageList? ImageList2;

    /// <summary>
    /// Switches between DashboardPage and DataPage. FormShow hides its tabs, so the page changes
    /// only through HomeButton and Button1.
    /// </summary>
    internal AcPageControl? MainPage;

    internal AcTabPage? DashboardPage;

    internal AcCalendar? MonthCalendar1;

    internal DPanel? HeaderPanel;

    /// <summary>
    /// The back button in the dashboard header, which returns to DataPage.
    /// </summary>
    internal AcButton? Button1;

    internal AcButton? SetupButton;

    /// <summary>
    /// Opens the webcam snapshot dialog.
    /// </summary>
    internal AcButton? Button2;

    internal AcButton? ShowSupplierEvaluationButton;

    internal AcButton? ShowReportButton;

    internal AcButton? CompressVideoButton;

    internal AcButton? ShowInspectionsButton;

    internal AcButton? ShowDisciplinesButton;

    internal AcButton? ShowAboutButton;

    internal AcButton? OpenLogbookButton;

    internal AcButton? Button3;

    internal AcTabPage? DataPage;

    internal AcSplitter? MenuSplitter;

    internal DPanel? MenuPanel;

    internal DPanel? Panel1;

    internal AcButton? HomeButton;

    /// <summary>
    /// Login/logout toggle. Its Down state mirrors _loggedIn.
    /// </summary>
    internal AcButton? SpeedButton1;

    /// <summary>
    /// Shows the user name after AutoLogin, a formatted user text after manual login, and a default
    /// term after logout.
    /// </summary>
    internal AcLabel? CurrentUserLabel;

    internal ImageList? NavigationImages;

    /// <summary>
    /// The navigation tree whose nodes carry MenuGridData (module factory, created module, page
    /// index, view index). SetupMenuBar fills it.
    /// </summary>
    internal MenuFrame? MenuFrame_;

    /// <summary>
    /// Holds one page per created module. Each MenuGridData.PageIndex points into its TabPages.
    /// </summary>
    internal AcPageControl? ModulePage;

    public MainFrm()
    {
        // Must run before the handler wiring below, because the null-forgiving accesses assume
        // BuildControls has created every button.
        BuildControls();
        Load += FormCreate;
        Shown += FormShow;
        FormClosing += delegate { _alive = false; };
        FormClosed += FormDestroy;
        HomeButton!.Click += HomeButtonClick;
        Button1!.Click += Button1Click;
        SpeedButton1!.Click += SpeedButton1Click;
        Button2!.Click += Button2Click;
        SetupButton!.Click += SetupButtonClick;
        ShowSupplierEvaluationButton!.Click += ShowSupplierEvaluationButtonClick;
        // The report button and the Ctrl+P shortcut both go to ShowReportDialog, so both share its
        // login and connector checks.
        ShowReportButton!.Click += (_, _) => ShowReportDialog();
        CompressVideoButton!.Click += CompressVideoButtonClick;
        ShowInspectionsButton!.Click += ShowInspectionsButtonClick;
        ShowDisciplinesButton!.Click += ShowDisciplinesButtonClick;
        ShowAboutButton!.Click += ShowAboutButtonClick;
        OpenLogbookButton!.Click += OpenLogbookButtonClick;

        // With KeyPreview on, the form sees Ctrl+P before the focused child control. Setting
        // Handled stops the child from also processing the key.
        KeyPreview = true;
        KeyDown += (_, e) =>
        {
            if (e.Control && e.KeyCode == Keys.P)
            {
                e.Handled = true;
                ShowReportDialog();
            }
        };
    }

    /// <summary>
    /// Takes a snapshot through the reused SnapCam dialog and saves it in the format the user picks
    /// in the save dialog. It stops silently at any cancelled step or when no bitmap was captured.
    /// </summary>
    private void Button2Click(object? sender, EventArgs e)
    {
        if (_snapCamDialog == null)
        {
            _snapCamDialog = new SnapCamDialog();
        }

        DialogResult result = _snapCamDialog.ShowDialog(this);
        // Both OK and Yes count as acceptance, so the dialog may close with either result and the
        // snapshot is still saved.
        if (result != DialogResult.OK && result != DialogResult.Yes)
        {
            return;
        }
        // A confirmed dialog can still carry no image. In that case nothing is saved and no
        // success message appears.
        Bitmap? bitmap = _snapCamDialog.SnapShot;
        if (bitmap == null)
        {
            return;
        }

        using SaveFileDialog saveFileDialog = new SaveFileDialog
        {
            Filter = "JPEG-Bild (*.jpg)|*.jpg;*.jpeg|Bitmap (*.bmp)|*.bmp|PNG-Bild (*.png)|*.png",
            DefaultExt = "jpg",
            AddExtension = true
        };
        // Cancelling the file dialog discards the snapshot without any message.
        if (saveFileDialog.ShowDialog(this) != DialogResult.OK)
        {
            return;
        }
        // FilterIndex is 1-based and follows the filter string order: 1 is JPEG, 2 is BMP and 3 is
        // PNG. For example, choosing "PNG-Bild" gives index 3, so the file is written as PNG
        // whatever extension the name has. Any other index falls back to JPEG.
        bitmap.Save(saveFileDialog.FileName,
            saveFileDialog.FilterIndex == 2 ? System.Drawing.Imaging.ImageFormat.Bmp
            : saveFileDialog.FilterIndex == 3 ? System.Drawing.Imaging.ImageFormat.Png
            : System.Drawing.Imaging.ImageFormat.Jpeg);
        // Reached only after Save returned, so the message follows a completed write.
        Dialogs.DX_ShowInfo(Res.Term.ImageCreatedSuccessfully);
    }

    // Temporärer Testeinstieg: DALRETEC_REPORTID=Vorlagen-ID öffnet den Report dieser Vorlage.
    // DALRETEC_REPORTFILE=Pfad einer Vorlagendatei legt sie als neue Vorlage an und öffnet sie.
    // DALRETEC_REPORTMODE=pdf schreibt das Ergebnis des Exports in reporttest.log und beendet.
    private void ShowReportButtonClickTest()
    {
        // A parseable report id takes precedence over a template file. The id must fit an unsigned
        // integer, and a connector must exist. The text parameter at index 0 is filled with a
        // fixed value before the report is shown or exported.
        if (uint.TryParse(Environment.GetEnvironmentVariable("DALRETEC_REPORTID"), out uint testReportId)
            && Connector != null)
        {
            DalretecReport testRep = new DalretecReport(Connector, testReportId) { UserName = Connector.UserName };
            testRep.SetTextParam(0, "SMR-26-003");
            if (Environment.GetEnvironmentVariable("DALRETEC_REPORTMODE") == "pdf")
            {
                // Export runs without showing the report, and the outcome is appended to the log
                // rather than shown, so scripted runs can read it.
                bool ok = testRep.Export();
                string logPath = Environment.GetEnvironmentVariable("DALRETEC_REPORTLOG") ?? "reporttest.log";
                // Each run appends one line with the export flag, path, last error and file size.
                // The size is 0 when no file exists at the export path.
                File.AppendAllText(logPath, $"Export={ok} Pfad={testRep.ExportPath} Fehler={testRep.LastError} Größe={(File.Exists(testRep.ExportPath) ? new FileInfo(testRep.ExportPath).Length : 0)}\n");
                // Ends the whole application once the export result is logged. Nothing after this
                // point runs in this mode.
                Application.Exit();
                return;
            }
            testRep.Show();
            return;
        }

        string? testFile = Environment.GetEnvironmentVariable("DALRETEC_REPORTFILE");
        // With no template file, no connector or a path that does not exist, it falls back to an
        // ordinary non-modal report dialog, which replaces the cached _reportDialog.
        if (testFile == null || Connector == null || !File.Exists(testFile))
        {
            _reportDialog = new ReportDialog { SettingsFile = SettingsFile, Connector = Connector! };
            _reportDialog.Show(this);
            return;
        }
        // Registers the file as a new template row under module id 1, named "Test " plus the file
        // name.
        Connector.DoInsert("reports",
            new[] { "module_id", "name" },
            new object[] { 1, "Test " + Path.GetFileName(testFile) });
        // Read directly after the insert so it returns the id of the row just created. Any other
        // insert in between would change the value.
        uint newId = (uint)Connector.GetLastAutoIncValue();
        // Stores the file's raw bytes as the template content under the new id.
        ReportBlob.Save(Connector, newId, File.ReadAllBytes(testFile));
        DalretecReport rep = new DalretecReport(Connector, newId) { UserName = Connector.UserName };
        rep.SetTextParam(0, "SMR-26-003");
        if (Environment.GetEnvironmentVariable("DALRETEC_REPORTMODE") == "pdf")
        {
            bool ok = rep.Export();
            string logPath = Environment.GetEnvironmentVariable("DALRETEC_REPORTLOG") ?? "reporttest.log";
            File.AppendAllText(logPath, $"Export={ok} Pfad={rep.ExportPath} Fehler={rep.LastError} Größe={(File.Exists(rep.ExportPath) ? new FileInfo(rep.ExportPath).Length : 0)}\n");
            // In export mode the reports row created above is deleted again, so repeated runs do
            // not pile up test templates.
            Connector.DoSql("DELETE FROM reports WHERE id = " + newId);
            Application.Exit();
            return;
        }
        rep.Show();
    }

    /// <summary>
    /// Reuses the settings dialog unless it was disposed. When Execute reports acceptance and
    /// settings exist, the visual style is reapplied from the possibly changed style name.
    /// </summary>
    private void SetupButtonClick(object? sender, EventArgs e)
    {
        if (_settingsDialog == null || _settingsDialog.IsDisposed)
        {
            _settingsDialog = new SettingsDialog { SettingsFile = SettingsFile, Connector = Connector! };
        }
        if (_settingsDialog.Execute() && SettingsFile != null)
        {
            AcStyleManager.Setup(SettingsFile.StyleName);
        }
    }

    /// <summary>
    /// Does nothing while logged out. Otherwise it shows the ratings dialog modally, creating it on
    /// first use.
    /// </summary>
    private void ShowSupplierEvaluationButtonClick(object? sender, EventArgs e)
    {
        if (!_loggedIn)
        {
            return;
        }
        if (_evaluationsDialog == null)
        {
            _evaluationsDialog = new EvaluationsDialog { SettingsFile = SettingsFile, Connector = Connector! };
        }
        _evaluationsDialog.ShowDialog(this);
    }

    /// <summary>
    /// Non-modal, so the main window stays usable while videos are compressed.
    /// </summary>
    private void CompressVideoButtonClick(object? sender, EventArgs e)
    {
        if (_videoCompressorDialog == null || _videoCompressorDialog.IsDisposed)
        {
            _videoCompressorDialog = new VideoCompressorDialog();
        }
        _videoCompressorDialog.Show(this);
    }

    /// <summary>
    /// Opens only for users holding at least the user right on the issues module. Without a
    /// connector, or without that right, the click is ignored.
    /// </summary>
    private void ShowInspectionsButtonClick(object? sender, EventArgs e)
    {
        if (Connector == null || !Connector.UserHasRights(ModuleId.miIssues, ModuleRights.mrUser, true))
        {
            return;
        }
        if (_inspectionForm == null || _inspectionForm.IsDisposed)
        {
            _inspectionForm = new InspectionDialog();
            _inspectionForm.SettingsFile = SettingsFile;
            _inspectionForm.Connector = Connector;
        }
        _inspectionForm.Show(this);
    }

    private void ShowDisciplinesButtonClick(object? sender, EventArgs e)
    {
        if (_disciplineEditor == null || _disciplineEditor.IsDisposed)
        {
            _disciplineEditor = new DisciplineEditor { SettingsFile = SettingsFile, Connector = Connector! };
        }
        _disciplineEditor.Show(this);
    }

    /// <summary>
    /// The dialog instance is reused, but its program path and user name are refreshed on every
    /// open, so a login change shows up. Without a connector both become empty strings.
    /// </summary>
    private void ShowAboutButtonClick(object? sender, EventArgs e)
    {
        if (_infoForm == null)
        {
            _infoForm = new AboutDialog();
        }
        _infoForm.ExePath = Connector?.PathToApp ?? "";
        _infoForm.UserName = Connector?.UserName ?? "";
        _infoForm.ShowDialog(this);
    }

    /// <summary>
    /// Non-modal and recreated after being closed, because closing disposes it.
    /// </summary>
    private void OpenLogbookButtonClick(object? sender, EventArgs e)
    {
        if (_logbook == null || _logbook.IsDisposed)
        {
            _logbook = new Logbook { Connector = Connector! };
        }
        _logbook.Show(this);
    }

    /// <summary>Druckvorlagen zum aktiven Modul öffnen.</summary>
    private void ShowReportDialog()
    {
        // Reports need a logged-in user and a connection. Otherwise the call returns before any
        // dialog is created.
        if (!_loggedIn || Connector == null)
        {
            return;
        }
        if (_reportDialog == null)
        {
            _reportDialog = new ReportDialog { SettingsFile = SettingsFile, Connector = Connector };
        }
        // Without an active module the dialog receives module 0, record "0" and an empty company
        // id.
        int moduleId = 0;
        string recordId = "0";
        string companyId = "";
        if (ActiveModule != null)
        {
            // A null module id from GetInfo becomes 0, and a null record id string becomes an
            // empty string rather than "0".
            moduleId = Convert.ToInt32(ActiveModule.GetInfo(ModuleInfo.miModuleID) ?? 0);
            recordId = Convert.ToString(ActiveModule.RecordId) ?? "";
            companyId = ActiveModule.CompanyId;
        }
        // A missing user name on the connector is passed as an empty string.
        _reportDialog.Execute(moduleId, recordId, companyId, Connector.UserName ?? "");
    }


    /// <summary>
    /// Runs on Load, and the order matters: the connection needs the settings, AutoLogin overrides
    /// the logged-out state OpenConnection sets, and SetupMenuBar hands the just-opened connector
    /// to the menu.
    /// </summary>
    private void FormCreate(object? sender, EventArgs e)
    {
        // Goes two levels up from the executable path. For example, C:\App\bin\app.exe gives
        // C:\App\bin and then C:\App, which becomes the settings folder. A path without that depth
        // yields an empty string.
        string configDir = Path.GetDirectoryName(Path.GetDirectoryName(Application.ExecutablePath)) ?? "";
        SettingsFile = new SettingsFile(configDir);
        // An empty network path only triggers a warning. Startup continues and still opens the
        // connection.
        if (SettingsFile.NetworkPath == "")
        {
            Dialogs.ShowDialog(Res.Message.TheCurrentlyConfiguredNetworkPath, MessageBoxButtons.OK);
        }
        OpenConnection();
        AutoLogin();
        SetupMenuBar();
        // The dashboard calendar starts on the current date.
        MonthCalendar1!.Date = DateTime.Now;
    }

    /// <summary>
    /// Public so a connection can be reopened. It always resets the login state to logged out, so a
    /// caller has to log in again, either through AutoLogin or SpeedButton1.
    /// </summary>
    public void OpenConnection()
    {
        _alive = true;
        if (SettingsFile == null)
        {
            // Throws instead of connecting when FormCreate has not assigned settings yet.
            throw new InvalidOperationException("Keine Einstellungen geladen.");
        }
        // The server value "embedded" is rejected with an exception. No connector is opened in
        // that case.
        if (SettingsFile.Server == "embedded")
        {
            throw new NotSupportedException("Der Embedded-Modus wird in der .NET-Version nicht unterstützt.");
        }
        // The user name from the settings is placed on the connector, so the login dialog can
        // offer it as the default.
        Connector = SettingsFile.OpenConnector();
        Connector.UserName = SettingsFile.UserName;

        _loggedIn = false;
        SpeedButton1!.Down = false;
    }

    /// <summary>
    /// Marks the session as logged in from settings alone, without showing the login dialog. The
    /// label shows the raw user name, whereas manual login formats it through Res.Message.User.
    /// </summary>
    private void AutoLogin()
    {
        if (SettingsFile == null || !SettingsFile.AutoLogin)
        {
            return;
        }
        _loggedIn = true;
        SpeedButton1!.Down = true;
        CurrentUserLabel!.Text = SettingsFile.UserName;
    }

    /// <summary>
    /// Registers factories, not instances, so no module form is built until ModuleChange first
    /// needs it. The registration order gives the order of the menu entries.
    /// </summary>
    private void SetupMenuBar()
    {
        MenuFrame_!.Connector = Connector;
        MenuFrame_.AddModule(() => new PartModule());
        MenuFrame_.AddModule(() => new CompanyModule());
        MenuFrame_.AddModule(() => new IssueModule());
        MenuFrame_.AddModule(() => new ReleaseModule());
        MenuFrame_.AddModule(() => new WorkModule());
        MenuFrame_.AddModule(() => new DispatchModule());
        MenuFrame_.AddModule(() => new InvoiceModule());
        MenuFrame_.AddModule(() => new OrderModule());
        // Every node selection in the menu is routed to ModuleChange.
        MenuFrame_.OnModuleChange += ModuleChange;
    }

    /// <summary>
    /// Handles a menu selection. A module node opens or focuses that module, and a view node
    /// switches the owning module to the chosen view and reloads it. A new module, or a view
    /// change, ends in ShowModule, Open and making the module active, while reselecting an already
    /// created module only brings its page forward.
    /// </summary>
    private void ModuleChange(TreeGridNode node)
    {
        // Writes a trace line to the file named by the dump variable, and only when that variable
        // is set.
        void Log(string m) { string? f = Environment.GetEnvironmentVariable("DALRETEC_DUMP"); if (f != null) { File.AppendAllText(f, m + "\n"); } }
        Log("ModuleChange loggedIn=" + _loggedIn);
        // While logged out, menu clicks have no effect, so no module is created before login.
        if (!_loggedIn)
        {
            return;
        }
        MenuGridData? data;
        // Top-level nodes are modules. Any other node is treated as a view below a module.
        if (MenuFrame_!.GetNodeType(node) == MenuNodeType.ntModule)
        {
            data = MenuFrame_.GetMenuDataByNode(node);
            if (data == null || Connector == null)
            {
                return;
            }
            // Even a visitor right is enough to open a module. Without it the click is ignored.
            if (!Connector.UserHasRights(data.ModuleId, ModuleRights.mrVisitor, true))
            {
                return;
            }
            // First selection builds the module, gives it the settings and connector, and embeds
            // it as a new page, whose index is remembered for later switches.
            if (data.Module == null)
            {
                BaseModule module = data.ModuleFactory();
                module.SettingsFile = SettingsFile;
                module.Connector = Connector;
                data.Module = module;
                data.PageIndex = EmbedFormToPageControl(module, ModulePage!);
                // The menu's record counts and selected view follow filter and view changes made
                // inside the module itself.
                module.OnFilterChange += FilterChange;
                module.OnViewChange += ViewChange;
                // A null default view index becomes view 0.
                MenuFrame_.SetViewIndex(module, Convert.ToInt32(module.GetInfo(ModuleInfo.miViewDefaultIndex) ?? 0));
                MenuFrame_.UpdateRecordCounts(module);
            }
            else
            {
                // An existing module is only brought forward. Open is not called again, so its
                // data is not reloaded.
                ShowModule(data);
                return;
            }
        }
        else
        {
            // Reload records for a view
            MenuGridData? mainModuleData = MenuFrame_.GetMenuDataByNode(MenuFrame_.GetRootNode(node));
            // The view node's own data provides the view index, while the module is taken from the
            // root node of the same branch.
            MenuGridData? data2 = MenuFrame_.GetMenuDataByNode(node);
            // Ignored when the owning module has not been created yet, for example when a view is
            // clicked before its module.
            if (mainModuleData?.Module == null || data2 == null)
            {
                return;
            }
            // The menu and the module get the same view index, so they stay in step before Open
            // reloads the records.
            MenuFrame_.SetViewIndex(mainModuleData.Module, data2.ViewIndex);
            mainModuleData.Module.ViewIndex = data2.ViewIndex;
            data = mainModuleData;
        }

        // Covers a factory whose module ended up null in the menu data.
        if (data.Module == null)
        {
            return;
        }
        ShowModule(data);
        // Open runs after the page is selected, so the module loads while visible. For views this
        // reloads records on every click.
        data.Module.Open();
        _activeModule = data.Module;
    }

    /// <summary>
    /// Turns a form into a child control filling a new tab page and returns that page's index. The
    /// index is Count - 1, which is correct because pages are only appended and are cleared all at
    /// once by CloseAllModules.
    /// </summary>
    private static int EmbedFormToPageControl(AcForm form, AcPageControl pages)
    {
        AcTabPage page = new AcTabPage(form.Text);
        (form as BaseForm)?.ScaleForEmbedding();
        // A top-level form cannot be added to another control's Controls, so TopLevel has to be
        // switched off before Add.
        form.TopLevel = false;
        form.FormBorderStyle = FormBorderStyle.None;
        form.Dock = DockStyle.Fill;
        page.Controls.Add(form);
        pages.TabPages.Add(page);
        form.Show();
        return pages.TabPages.Count - 1;
    }

    /// <summary>
    /// Switches ModulePage to the module's page and marks it active. An out-of-range index, such as
    /// the -1 left by CloseAllModules, changes nothing.
    /// </summary>
    private void ShowModule(MenuGridData data)
    {
        if (data.PageIndex < 0 || data.PageIndex >= ModulePage!.TabPages.Count)
        {
            return;
        }
        ModulePage.SelectedIndex = data.PageIndex;
        _activeModule = data.Module;
    }

    /// <summary>
    /// Uses ActiveModule, not the sender, so a filter change raised by a module that is not active
    /// refreshes the active module's counts.
    /// </summary>
    private void FilterChange(object? sender, EventArgs e)
    {
        if (ActiveModule != null)
        {
            MenuFrame_!.UpdateRecordCounts(ActiveModule);
        }
    }

    /// <summary>
    /// Only a BaseModule sender is handled. Its current view index is copied into the menu
    /// selection.
    /// </summary>
    private void ViewChange(object? sender, EventArgs e)
    {
        if (sender is BaseModule module)
        {
            MenuFrame_!.SetViewIndex(module, module.ViewIndex);
        }
    }

    /// <summary>
    /// Disposes every created module and resets each menu entry to the not-created state with page
    /// index -1, then clears all pages. As a result the next selection rebuilds modules from their
    /// factories and rechecks rights.
    /// </summary>
    private void CloseAllModules()
    {
        for (int i = 0; i < MenuFrame_!.ModuleCount; i++)
        {
            MenuGridData? data = MenuFrame_.GetMenuData(i);
            if (data?.Module != null)
            {
                data.Module.Dispose();
                data.Module = null;
                data.PageIndex = -1;
            }
        }
        // Clearing the pages together with the reset indices keeps EmbedFormToPageControl's Count
        // - 1 numbering consistent for modules created afterwards.
        ModulePage!.TabPages.Clear();
        _activeModule = null;
    }

    /// <summary>
    /// Runs when the window first appears. It hides both tab strips and starts on the data page,
    /// then applies the optional environment-driven test actions.
    /// </summary>
    private void FormShow(object? sender, EventArgs e)
    {
        MainPage!.TabsVisible = false;
        ModulePage!.TabsVisible = false;
        MainPage.SelectedTab = DataPage;
        // Temporärer Testeinstieg: DALRETEC_OPEN=Index öffnet das Modul erst nachdem
        // das Fenster angezeigt wird – so stellen sich Maße wie bei einem echten Start ein.
        if (int.TryParse(Environment.GetEnvironmentVariable("DALRETEC_OPEN"), out int openIndex))
        {
            // Deferred with BeginInvoke so the module opens after the Shown handler has finished
            // and the window has its final size.
            BeginInvoke(() =>
            {
                TreeGridNode? node = MenuFrame_!.MenuGrid.GetFirst();
                // The index counts top-level menu nodes from the first. For example, 2 steps twice
                // and selects the third module. An index past the end leaves the node null and
                // nothing opens.
                for (int i = 0; i < openIndex && node != null; i++)
                {
                    node = node.NextSibling;
                }
                if (node == null) { return; }
                MenuFrame_.MenuGrid.FocusedNode = node;
                // Goes through the normal selection path, so it still needs a logged-in session,
                // which means auto-login for this to have an effect.
                ModuleChange(node);

                // Temporärer Testeinstieg: DALRETEC_EXTRA=Index wählt 3 Sekunden
                // nach dem Öffnen die passende Zusatzseite.
                if (int.TryParse(Environment.GetEnvironmentVariable("DALRETEC_EXTRA"), out int extraIndex))
                {
                    BaseModule? am = ActiveModule;
                    // Only GridView modules have the extra page control. Other module types skip
                    // this step.
                    if (am is GridView em)
                    {
                        BeginInvoke(async () =>
                        {
                            await Task.Delay(3000);
                            em.ExtraPage!.SelectedIndex = extraIndex;
                        });
                    }
                }
                // Temporärer Testeinstieg: stellt einen Datensatz (DALRETEC_FOCUS=Id),
                // öffnet die Bearbeitung, setzt Felder (DALRETEC_EDITSET=Name=Wert;...)
                // und speichert. Ergebnis in der DALRETEC_EDITTEST-Datei.
                string? editLog = Environment.GetEnvironmentVariable("DALRETEC_EDITTEST");
                if (editLog != null)
                {
                    BaseModule? am = ActiveModule;
                    // Captured right after the module opened. The delayed lambda works on this
                    // instance even if the active module changes later.
                    if (am is GridView gm)
                    {
                        BeginInvoke(async () =>
                        {
                            await Task.Delay(2500);
                            var sb = new System.Text.StringBuilder();
                            try
                            {
                                string? focus = Environment.GetEnvironmentVariable("DALRETEC_FOCUS");
                                if (focus != null)
                                {
                                    // Datensatz fokussieren
                                    for (TreeGridNode? n = gm.NiceGrid.GetFirst(); n != null; n = n.NextSibling)
                                    {
                                        // A record matches when its data object has a public field
                                        // named Id whose string form equals the variable. Only
                                        // top-level siblings of the grid are searched, and the
                                        // first match is focused and selected.
                                        if (n.GetData()?.GetType().GetField("Id")?.GetValue(n.GetData())?.ToString() == focus)
                                        {
                                            gm.NiceGrid.FocusedNode = n;
                                            gm.NiceGrid.SetSelected(n, true);
                                            break;
                                        }
                                    }
                                    // Gives the grid time to apply the focus before the record id
                                    // is read.
                                    await Task.Delay(1500);
                                }
                                sb.AppendLine("Record=" + gm.RecordId);
                                // Bearbeitung starten
                                gm.GetType().GetMethod("EditButtonClick",
                                    System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic)?.Invoke(gm, null);
                                // The same method is invoked before and after the fields are set.
                                // The first call starts editing and the second saves, as the
                                // Editing values logged after each call show.
                                sb.AppendLine("Editing=" + gm.Editing);
                                // vorhandene Datenfelder im Editierbereich nennen
                                ListDataEdits(gm, ref sb);
                                string? set = Environment.GetEnvironmentVariable("DALRETEC_EDITSET");
                                if (set != null)
                                {
                                    // Pairs are separated by ';' and empty entries are dropped, so
                                    // "A=1;;B=2" sets two fields.
                                    foreach (string pair in set.Split(';', StringSplitOptions.RemoveEmptyEntries))
                                    {
                                        // Splits at the first '=' only, so "Note=a=b" sets Note to
                                        // "a=b". A pair without '=' has no second element, and the
                                        // resulting exception ends the loop and is written to the
                                        // log.
                                        string[] kv = pair.Split('=', 2);
                                        Control? ctl = FindControlByName(gm, kv[0]);
                                        if (ctl != null)
                                        {
                                            // Setting Text goes through the control as if typed,
                                            // and the value read back is logged to show what the
                                            // control accepted.
                                            ctl.Text = kv[1];
                                            sb.AppendLine("gesetzt " + kv[0] + "=" + ctl.Text);
                                        }
                                    }
                                }
                                // Speichern
                                gm.GetType().GetMethod("EditButtonClick",
                                    System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic)?.Invoke(gm, null);
                                sb.AppendLine("nach Speichern: Editing=" + gm.Editing);
                            }
                            catch (Exception ex) { sb.AppendLine(ex.ToString()); }
                            // The log file is overwritten, not appended, and it is written even
                            // when an exception was caught.
                            File.WriteAllText(editLog, sb.ToString());
                        });
                    }
                }
                // Temporärer Testeinstieg: DALRETEC_DUMPLAYOUT=Datei schreibt die Steuerelemente
                // der Modul-Maske mit Position und Dockstil in die Datei.
                string? dump = Environment.GetEnvironmentVariable("DALRETEC_DUMPLAYOUT");
                // Only runs when a module actually became active above.
                if (dump != null && ActiveModule != null)
                {
                    BeginInvoke(() =>
                    {
                        var sb = new System.Text.StringBuilder();
                        // The header line records client size, DPI, module size and the screen
                        // work area, so control bounds can be compared across displays.
                        sb.AppendLine($"Form {ClientSize} DPI {DeviceDpi} Modul {ActiveModule.Size} Screen {Screen.FromControl(this).WorkingArea}");
                        ListControls(ActiveModule, 0, ref sb);
                        File.WriteAllText(dump, sb.ToString());
                    });
                }
            });
        }
        // Temporärer Testeinstieg: DALRETEC_DIALOG öffnet einen Dialog direkt nach dem Start.
        // DALRETEC_DIALOG=setup öffnet die Einstellungen (auf Seite DALRETEC_PAGE; mit der
        // Umgebungsvariable DALRETEC_MODAL wird der Dialog modal geöffnet, sonst nicht-modal).
        // DALRETEC_DROPTEST=Datei schreibt danach den Zustand der Benutzerliste in die Datei.
        string? dlg = Environment.GetEnvironmentVariable("DALRETEC_DIALOG");
        if (dlg != null)
        {
        // Deferred so the requested dialog opens after the main window is visible and this handler
        // has returned.
        BeginInvoke(() =>
        {
            switch (dlg)
            {
                case "setup":
                    _settingsDialog = new SettingsDialog { SettingsFile = SettingsFile, Connector = Connector! };
                    // Only the presence of the variable matters. Any value, even an empty one,
                    // makes the dialog modal.
                    bool modal = Environment.GetEnvironmentVariable("DALRETEC_MODAL") != null;
                    if (!modal)
                    {
                        // A non-modal dialog is shown before the page is selected. A modal one is
                        // shown only at the end of this case, because ShowDialog blocks until the
                        // dialog closes.
                        _settingsDialog.Show(this);
                    }
                    // A page number that cannot be parsed leaves the dialog on its default page.
                    if (int.TryParse(Environment.GetEnvironmentVariable("DALRETEC_PAGE"), out int setupPage))
                    {
                        _settingsDialog.SelectPage(setupPage);
                    }
                    // Temporärer Testlauf: klappt nach kurzer Wartezeit die Benutzerliste auf,
                    // wählt den ersten Eintrag und protokolliert den Zustand in DALRETEC_DROPTEST.
                    string? dropLog = Environment.GetEnvironmentVariable("DALRETEC_DROPTEST");
                    if (dropLog != null)
                    {
                        // Scheduled before ShowDialog, so in the modal case the delayed test runs
                        // inside the dialog's own message loop.
                        BeginInvoke(async () =>
                        {
                            await Task.Delay(1500);
                            var sbd = new System.Text.StringBuilder();
                            try
                            {
                                // Reads private fields by reflection. If a field name is not
                                // found, the null-forgiving access throws, and the exception text
                                // goes to the log.
                                var pages = (SetupForm[])typeof(SettingsDialog).GetField("_pages",
                                    System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)!.GetValue(_settingsDialog)!;
                                var uf = pages.OfType<SetupUsersForm>().First();
                                sbd.AppendLine($"Form TopLevel={uf.TopLevel} Visible={uf.Visible} Parent={uf.Parent?.Name}");
                                string? clickLog = Environment.GetEnvironmentVariable("DALRETEC_CLICKTEST");
                                // In this mode the handle is written at once and the result file
                                // after four seconds. The return skips the write of the drop log
                                // at the end.
                                if (clickLog != null)
                                {
                                    // Testmodus: nur abwarten, ohne die Liste aufzuklappen
                                    File.WriteAllText(clickLog, uf.UserList.Handle.ToString());
                                    await Task.Delay(4000);
                                    File.WriteAllText(clickLog + ".result", $"DroppedDown={uf.UserList.DroppedDown} Index={uf.UserList.ItemIndex}");
                                    return;
                                }
                                // Opens the user list, then selects its first item and closes it
                                // with acceptance, logging popup and enabled states before and
                                // after.
                                uf.UserList.DropDown();
                                sbd.AppendLine($"nach DropDown: DroppedDown={uf.UserList.DroppedDown} Focused={uf.UserList.Focused} CanFocus={uf.UserList.CanFocus}");
                                var list = (System.Windows.Forms.ListBox)typeof(AcComboBox).GetField("FList",
                                    System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)!.GetValue(uf.UserList)!;
                                sbd.AppendLine($"Liste: Items={list.Items.Count} Handle={list.IsHandleCreated}");
                                var popup = (Form)typeof(AcDropEdit).GetField("FPopup",
                                    System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)!.GetValue(uf.UserList)!;
                                sbd.AppendLine($"Popup: Visible={popup.Visible} Enabled={popup.Enabled} Owner={popup.Owner?.Name} Modal={_settingsDialog?.Modal}");
                                sbd.AppendLine($"Popup Enabled(win)={WindowEnabled(popup)} Dialog Enabled(win)={WindowEnabled(_settingsDialog!)}");
                                // Selecting through the inner list box and then CloseUp(true)
                                // mimics a mouse pick from the open list. The log afterwards shows
                                // whether the selection reached the combo box and its dependent
                                // controls.
                                list.SelectedIndex = 0;
                                uf.UserList.CloseUp(true);
                                sbd.AppendLine($"nach CloseUp: Index={uf.UserList.ItemIndex} Text='{uf.UserList.Text}' Admin.Enabled={uf.AdminBox.Enabled} Delete.Enabled={uf.DeleteButton.Enabled}");
                            }
                            catch (Exception ex) { sbd.AppendLine(ex.ToString()); }
                            File.WriteAllText(dropLog, sbd.ToString());
                        });
                    }
                    // Placed after page selection and test scheduling because ShowDialog does not
                    // return until the dialog closes.
                    if (modal)
                    {
                        _settingsDialog.ShowDialog(this);
                    }
                    break;
                case "logbook": OpenLogbookButtonClick(null, EventArgs.Empty); break;
                case "video": CompressVideoButtonClick(null, EventArgs.Empty); break;
                case "about":
                    // Creates a fresh instance shown non-modally, which replaces the cached one
                    // used by the about button.
                    _infoForm = new AboutDialog { ExePath = Connector?.PathToApp ?? "", UserName = Connector?.UserName ?? "" };
                    _infoForm.Show(this);
                    break;
                case "inspections": ShowInspectionsButtonClick(null, EventArgs.Empty); break;
                case "companyfilter":
                    new SelectCompanyDialog { Connector = Connector! }.Show(this);
                    break;
                case "ratings": ShowSupplierEvaluationButtonClick(null, EventArgs.Empty); break;
                case "ratingdetail":
                    // Detail einer Bewertung testen: nach 2,5 Sekunden eine Zelle bearbeiten und schließen
                    string rlog = Environment.GetEnvironmentVariable("DALRETEC_RATINGLOG") ?? "ratingdetail.log";
                    try
                    {
                        // The timer below is started before Execute, so its Tick fires inside the
                        // modal loop of the detail dialog.
                        var ed = new DalreTec.Ratings.EvaluationsDetail { Connector = Connector!, ReadOnly = false };
                        // Fires once, since the handler stops the timer first. It edits a fixed
                        // column of the first row, logs whether the edit started ("False" when
                        // there are no rows), and closes the dialog by setting DialogResult.
                        var rt = new System.Windows.Forms.Timer { Interval = 2500 };
                        rt.Tick += (_, _) =>
                        {
                            rt.Stop();
                            try
                            {
                                TreeGridNode? rn = ed.DataGrid.GetFirst();
                                File.AppendAllText(rlog, "Edit: " + (rn != null && ed.DataGrid.EditNode(rn, 6)) + "\n");
                            }
                            catch (Exception ex) { File.AppendAllText(rlog, ex + "\n"); }
                            // Setting DialogResult on a modal form closes it, which lets Execute
                            // return and "Execute ok" be logged.
                            ed.DialogResult = DialogResult.Cancel;
                        };
                        rt.Start();
                        // The detail dialog runs modally with a wide fixed date range and fixed
                        // parameters.
                        ed.Execute("L1001", new DateTime(2020, 1, 1), new DateTime(2030, 1, 1), 1U, 100);
                        File.AppendAllText(rlog, "Execute ok\n");
                    }
                    catch (Exception exx) { File.AppendAllText(rlog, exx + "\n"); }
                    break;
                case "disciplines": ShowDisciplinesButtonClick(null, EventArgs.Empty); break;
                case "programdialog":
                    new SelectProgramDialog { Connector = Connector! }.Show(this);
                    break;
                case "reports": ShowReportButtonClickTest(); break;
                case "companycreate":
                    new DalreTec.Companies.CompanyCreateDialog().Show(this); break;
                case "reopen":
                    // Öffnet die Bestellung zweimal hintereinander; der erste Dialog
                    // wird nach 1,5 Sekunden abgebrochen.
                    {
                        var rd = new DalreTec.Orders.OrderDetailDialog { Connector = Connector! };
                        var timer = new System.Windows.Forms.Timer { Interval = 1500 };
                        // The timer stops itself on its first tick, so only the first Execute is
                        // cancelled after 1.5 seconds. The second one stays open until closed by
                        // hand.
                        timer.Tick += (_, _) => { timer.Stop(); rd.DialogResult = DialogResult.Cancel; };
                        timer.Start();
                        rd.Execute("K2002", null);
                        // Opening the same order twice on one instance shows whether the dialog
                        // can be executed again after a cancel.
                        rd.Execute("K2002", null);
                    }
                    break;
                case "companyselect":
                    new SelectCompanyDialog { Connector = Connector! }.Execute();
                    break;
                case "invoiceflow":
                    {
                        var ivd = new DalreTec.Invoices.InvoiceCreateDialog { Connector = Connector! };
                        // The click is posted with BeginInvoke from Shown, so the vendor selection
                        // starts once the dialog is visible and inside its modal loop.
                        ivd.Shown += (_, _) => ivd.BeginInvoke(new Action(() => ivd.btVendorSelect.PerformClick()));
                        ivd.Execute();
                    }
                    break;
                case "invoicecreate":
                    new DalreTec.Invoices.InvoiceCreateDialog { Connector = Connector! }.Execute();
                    break;
                case "partcreate":
                    new DalreTec.Parts.PartCreateDialog(Connector!).Execute();
                    break;
                case "container":
                    new DalreTec.Dispatches.DispatchContainerDialog { Connector = Connector! }.Execute();
                    break;
                case "quarantine":
                    new DalreTec.Parts.PartQuarantineDialog { Connector = Connector!, SettingsFile = SettingsFile! }.Execute("GS-10002");
                    break;
                case "orderdetail":
                    new DalreTec.Orders.OrderDetailDialog { Connector = Connector! }.Execute("K2002", null);
                    break;
                case "ordercreate":
                    new DalreTec.Orders.OrderCreateDialog { Connector = Connector! }.Execute();
                    break;
                case "booking":
                    var bd = new BookingDialog();
                    bd.Connector = Connector!;
                    // Fixed sample options. Balance gives 60 for "ST" and 40 for every other
                    // location, and Limit gives 25 when the target is "CO" and 40 otherwise, so
                    // the default route ST to CO is limited to 25.
                    bd.Execute(new BookingOptions
                    {
                        Title = "Zusage buchen",
                        Subject = "GS-10001  -  04.12.2026 (Werk Nord / Tor 3)",
                        Locations = new[] { "ST", "CO" },
                        FixedLocation = "CO",
                        DefaultFrom = "ST",
                        DefaultTo = "CO",
                        Balance = l => l == "ST" ? 60m : 40m,
                        Limit = (from, to) => to == "CO" ? 25m : 40m,
                        Hint = (from, to) => to == "CO" ? "bestellt 65 minus zugesagt 40, und der Bestand in " + from
                                                        : "zugesagt 40 minus geliefert 0",
                    });
                    break;
                case "setupusers":
                    {
                        // Shown non-modally so the delayed check below can read and change its
                        // state while it is open.
                        var uf = new DalreTec.Setup.SetupUsersForm { Connector = Connector! };
                        uf.Show(this);
                        BeginInvoke(async () =>
                        {
                            await Task.Delay(1500);
                            var sb2 = new System.Text.StringBuilder();
                            sb2.AppendLine($"Form.Enabled={uf.Enabled} AdminLevel={Connector.GetAdminLevel()} User='{Connector.UserName}'");
                            sb2.AppendLine($"UserList: Enabled={uf.UserList.Enabled} Items={uf.UserList.Items.Count} Index={uf.UserList.ItemIndex} ReadOnly={uf.UserList.ReadOnly} Input={uf.UserList.InputEnabled}");
                            // Selecting index 0 by code should enable or disable the dependent
                            // controls, and the next log line records their states after the
                            // change.
                            uf.UserList.ItemIndex = 0;
                            sb2.AppendLine($"nach Auswahl: Index={uf.UserList.ItemIndex} Text='{uf.UserList.Text}' AdminBox.Enabled={uf.AdminBox.Enabled} Admin={uf.AdminBox.ItemIndex} ModuleList.Enabled={uf.ModuleList.Enabled} Delete={uf.DeleteButton.Enabled}");
                            string? lp = Environment.GetEnvironmentVariable("DALRETEC_EDITTEST");
                            if (lp != null)
                            {
                                // The log is written only when the edit-test variable names a
                                // file. Otherwise the checks run without output.
                                File.WriteAllText(lp, sb2.ToString());
                            }
                        });
                    }
                    break;
                case "passwordedit":
                    new PasswordDialog { Connector = Connector! }.Show(this);
                    break;
                case "passwordreset":
                    new RestoreDialog { Connector = Connector! }.Show(this);
                    break;
                case "releasecreate":
                    {
                        var rd = new DalreTec.Releases.ReleaseCreateDialog { Connector = Connector! };
                        rd.Show(this);
                        string? editLog = System.Environment.GetEnvironmentVariable("DALRETEC_EDITTEST");
                        if (editLog != null)
                        {
                            // Kategorien und Stammdaten-Gruppen protokollieren
                            var tb = Connector!.OpenQuery("SELECT table_name, field_name, COUNT(*) AS c FROM generics WHERE table_name IN ('releases','parts','issues') GROUP BY table_name, field_name");
                            // Counts rows per table and field in the generics table for three
                            // tables, and logs the category count of the release dialog.
                            var sbg = new System.Text.StringBuilder("Kategorien: " + rd.CategoryBox.Items.Count + "\n");
                            foreach (System.Data.DataRow r in tb.Rows) { sbg.AppendLine(r[0] + " / " + r[1] + " = " + r[2]); }
                            // Fetches a single row only to list the column names of the generics
                            // table.
                            var probe = Connector.OpenQuery("SELECT * FROM generics LIMIT 1");
                            sbg.AppendLine("Spalten: " + string.Join(", ", Enumerable.Select(Enumerable.Cast<System.Data.DataColumn>(probe.Columns), c => c.ColumnName)));
                            // Erstanlage der Freigabe-Kategorien
                            if (Environment.GetEnvironmentVariable("DALRETEC_SEEDCAT") != null && !Enumerable.Any(Enumerable.Cast<System.Data.DataRow>(tb.Rows), r => r[0]?.ToString() == "releases"))
                            {
                                // Seeding only happens when the seed variable is set and the
                                // grouped result has no row for the releases table. The three
                                // names become numbers 1 to 3 under category_id.
                                string[] kats = { "Erstfreigabe", "Änderung", "Requalifizierung" };
                                for (int i = 0; i < kats.Length; i++)
                                {
                                    Connector.DoInsert("generics", new[] { "table_name", "field_name", "no", "name" },
                                        new object[] { "releases", "category_id", i + 1, kats[i] });
                                }
                                sbg.AppendLine("Kategorien angelegt");
                            }
                            // The log file is overwritten on each run.
                            System.IO.File.WriteAllText(editLog, sbg.ToString());
                        }
                    }
                    break;
            }
        });
        }
        // Returns keyboard focus to the main window after the optional test setup. Deferred
        // actions still run later.
        Focus();
    }

    /// <summary>
    /// Runs after the window has closed. Modules are disposed before the connector and settings
    /// they hold references to, and both fields are nulled afterwards.
    /// </summary>
    private void FormDestroy(object? sender, EventArgs e)
    {
        CloseAllModules();
        Connector?.Dispose();
        Connector = null;
        SettingsFile?.Dispose();
        SettingsFile = null;
    }

    // Temporär: listet die Datenfelder (AcDBEdit) im Editierbereich eines Moduls
    private static void ListDataEdits(Control c, ref System.Text.StringBuilder sb)
    {
        // The interpolation calls DataLink.Edit() itself, so listing invokes it once for every
        // data field found, and its return value is what the log shows.
        if (c is AcDBEdit ct)
        {
            sb.AppendLine($"{ct.Name}: DataSource={ct.DataSource != null} Field={ct.Field != null} CanModify={ct.DataLink.CanModify} AutoEdit={ct.DataSource?.AutoEdit} Edit()={ct.DataLink.Edit()}");
        }
        // Recurses through every child depth-first, so fields inside nested panels are listed too.
        foreach (Control ch in c.Controls)
        {
            ListDataEdits(ch, ref sb);
        }
    }

    // Temporär: Steuerelement im Editierbereich nach Name suchen
    private static Control? FindControlByName(Control c, string name)
    {
        // Pre-order depth-first search. The control itself is tested first, and the first match
        // found in child order is returned. When nothing matches, the result is null.
        if (c.Name == name)
        {
            return c;
        }
        foreach (Control ch in c.Controls)
        {
            Control? f = FindControlByName(ch, name);
            if (f != null)
            {
                return f;
            }
        }
        return null;
    }

    /// <summary>
    /// Native check of whether a window accepts input, which can differ from the managed Enabled
    /// flag while a modal dialog has disabled its owner.
    /// </summary>
    [DllImport("user32.dll")]
    private static extern bool IsWindowEnabled(nint hWnd);

    // Temporär: Fensterzustand laut user32; Mono kennt IsWindowEnabled nicht, dort gilt Enabled
    private static bool WindowEnabled(Form form)
    {
        // Reading Handle creates the window handle if it does not exist yet.
        try
        {
            return IsWindowEnabled(form.Handle);
        }
        catch (EntryPointNotFoundException)
        {
            // When the native entry point is missing, the managed Enabled flag is reported
            // instead.
            return form.Enabled;
        }
    }
    // Temporär: listet die Steuerelemente mit Position und Dockstil bis 4 Ebenen tief
    private static void ListControls(Control c, int level, ref System.Text.StringBuilder sb)
    {
        // The root is level 0, so five levels are listed: the root and four below it. Each level
        // is indented by two spaces.
        if (level > 4)
        {
            return;
        }
        // Controls that are not visible get a "hidden" suffix. Their children are still listed.
        sb.AppendLine(new string(' ', level * 2) + c.GetType().Name + " " + c.Name + " " + c.Bounds + " dock=" + c.Dock + (c.Visible ? "" : " hidden"));
        foreach (Control ch in c.Controls)
        {
            ListControls(ch, level + 1, ref sb);
        }
    }

    /// <summary>
    /// Switches to the dashboard and makes the back button visible so the user can return to the
    /// data page.
    /// </summary>
    private void HomeButtonClick(object sender, EventArgs e)
    {
        MainPage!.SelectedTab = DashboardPage;
        UiExt.SetVisible(Button1!, true);
    }

    /// <summary>
    /// Only switches pages. Open modules and the active module stay as they were.
    /// </summary>
    private void Button1Click(object sender, EventArgs e)
    {
        MainPage!.SelectedTab = DataPage;
    }

    /// <summary>
    /// Toggles the session. While logged out it runs the login dialog, and while logged in it asks
    /// to confirm logout.
    /// </summary>
    private void SpeedButton1Click(object sender, EventArgs e)
    {
        if (!_loggedIn)
        {
            // Without a connector no login is possible, so the click is ignored.
            if (Connector == null)
            {
                return;
            }
            using LoginDialog dialog = new LoginDialog { SettingsFile = SettingsFile, Connector = Connector };
            dialog.ClearLogin();
            // Only Yes counts as a successful login. Any other result leaves the session logged
            // out and the label unchanged.
            if (dialog.Execute(Connector.UserName) == DialogResult.Yes)
            {
                // The name entered in the dialog replaces the connector's user name, so later
                // rights checks and reports use it.
                Connector.UserName = dialog.UserName;
                CurrentUserLabel!.Text = string.Format(Res.Message.User, Connector.UserName);
                _loggedIn = true;
                SpeedButton1!.Down = true;
            }
        }
        else if (Dialogs.DX_ShowExclamation(Res.Term.LogOut) == DialogResult.Yes)
        {
            _loggedIn = false;
            SpeedButton1!.Down = false;
            CurrentUserLabel!.Text = Res.Term.User3;
            // Logout disposes all module forms. After the next login each module is built again
            // and its rights are checked again.
            CloseAllModules();
        }
    }

    private void Exit1Click(object sender, EventArgs e)
    {
        Close();
    }

    // --------------------------------------------------
    // Designer equivalent
    // --------------------------------------------------

    private void BuildControls()
    {
        // Builds the whole control tree in code. The 96-DPI baseline with DPI scaling lets the
        // fixed pixel sizes below be scaled on high-DPI screens.
        AutoScaleDimensions = new SizeF(96f, 96f);
        AutoScaleMode = AutoScaleMode.Dpi;
        // Layout is suspended while controls are added and resumed once at the end, so docking is
        // computed a single time.
        SuspendLayout();
        ClientSize = new Size(868, 483);
        Text = "DalreTec Automotive";
        StartPosition = FormStartPosition.CenterScreen;
        WindowState = FormWindowState.Maximized;

        // Image lists are loaded by resource key. The dashboard buttons index into ImageList1.
        ImageList1 = ImageLists.Load("dalretec.application.ImageList1");
        ImageList2 = ImageLists.Load("dalretec.application.ImageList2");

        MainPage = new AcPageControl { Name = "MainPage" };
        MainPage.SetBounds(0, 0, 868, 483);
        MainPage.Dock = DockStyle.Fill;
        MainPage.TabIndex = 0;

        DashboardPage = new AcTabPage { Name = "DashboardPage" };
        DashboardPage.Text = Res.Term.Dashboard;

        MonthCalendar1 = new AcCalendar { Name = "MonthCalendar1" };
        MonthCalendar1.SetBounds(3, 48, 198, 160);
        MonthCalendar1.Font = new Font(Font.FontFamily, 11.25f, FontStyle.Regular, GraphicsUnit.Point);
        MonthCalendar1.TabIndex = 0;

        HeaderPanel = new DPanel { Name = "HeaderPanel" };
        HeaderPanel.SetBounds(0, 0, 860, 42);
        HeaderPanel.Dock = DockStyle.Top;
        HeaderPanel.Bordered = false;
        HeaderPanel.Text = "HeaderPanel";
        HeaderPanel.ShowCaption = false;
        HeaderPanel.TabIndex = 1;

        Button1 = new AcButton { Name = "Button1" };
        Button1.SetBounds(3, 3, 198, 36);
        Button1.Dock = DockStyle.Fill;
        Button1.Text = Res.Term.Back2;
        Button1.ImageIndex = 3;
        Button1.TabIndex = 0;

        // A padded panel docked left around the filled button provides the 3-pixel gap around it,
        // so the button is 198 wide inside a 204-wide panel.
        var button1Margin = new DPanel { Name = "Button1_Margin", Dock = DockStyle.Left, Padding = new Padding(3, 3, 3, 3), Bordered = false };
        button1Margin.Width = 204;
        button1Margin.Height = 42;
        Button1.Dock = DockStyle.Fill;
        button1Margin.Controls.Add(Button1);
        HeaderPanel.Controls.Add(button1Margin);

        SetupButton = new AcButton { Name = "SetupButton" };
        SetupButton.SetBounds(207, 3, 170, 136);
        SetupButton.Text = Res.Command.Settings;
        SetupButton.ImageAlignment = AcImageAlign.Top;
        SetupButton.ImageIndex = 1;
        SetupButton.ImageMarginTop = 32;
        SetupButton.Images = ImageList1!;
        SetupButton.TabIndex = 2;

        Button2 = new AcButton { Name = "Button2" };
        Button2.SetBounds(559, 145, 170, 136);
        Button2.Text = Res.Term.SnapCam;
        Button2.ImageAlignment = AcImageAlign.Top;
        Button2.ImageIndex = 6;
        Button2.ImageMarginTop = 32;
        Button2.Images = ImageList1!;
        Button2.TabIndex = 3;

        ShowSupplierEvaluationButton = new AcButton { Name = "ShowSupplierEvaluationButton" };
        ShowSupplierEvaluationButton.SetBounds(206, 145, 170, 136);
        ShowSupplierEvaluationButton.Text = Res.Command.SupplierRating;
        ShowSupplierEvaluationButton.ImageAlignment = AcImageAlign.Top;
        ShowSupplierEvaluationButton.ImageIndex = 2;
        ShowSupplierEvaluationButton.ImageMarginTop = 32;
        ShowSupplierEvaluationButton.Images = ImageList1!;
        ShowSupplierEvaluationButton.TabIndex = 4;

        ShowReportButton = new AcButton { Name = "ShowReportButton" };
        ShowReportButton.SetBounds(383, 3, 170, 136);
        ShowReportButton.Text = Res.Command.Reports;
        ShowReportButton.ImageAlignment = AcImageAlign.Top;
        ShowReportButton.ImageIndex = 0;
        ShowReportButton.ImageMarginTop = 32;
        ShowReportButton.Images = ImageList1!;
        ShowReportButton.TabIndex = 5;

        CompressVideoButton = new AcButton { Name = "CompressVideoButton" };
        CompressVideoButton.SetBounds(559, 3, 170, 136);
        CompressVideoButton.Text = Res.Command.VideoCompressor;
        CompressVideoButton.ImageAlignment = AcImageAlign.Top;
        CompressVideoButton.ImageIndex = 4;
        CompressVideoButton.ImageMarginTop = 32;
        CompressVideoButton.Images = ImageList1!;
        CompressVideoButton.TabIndex = 6;

        ShowInspectionsButton = new AcButton { Name = "ShowInspectionsButton" };
        ShowInspectionsButton.SetBounds(207, 287, 170, 136);
        ShowInspectionsButton.Text = Res.Command.Inspections;
        ShowInspectionsButton.ImageAlignment = AcImageAlign.Top;
        ShowInspectionsButton.ImageIndex = 8;
        ShowInspectionsButton.ImageMarginTop = 32;
        ShowInspectionsButton.Images = ImageList1!;
        ShowInspectionsButton.TabIndex = 8;

        ShowDisciplinesButton = new AcButton { Name = "ShowDisciplinesButton" };
        ShowDisciplinesButton.SetBounds(383, 287, 170, 136);
        ShowDisciplinesButton.Text = Res.Command.Disciplines;
        ShowDisciplinesButton.ImageAlignment = AcImageAlign.Top;
        ShowDisciplinesButton.ImageIndex = 7;
        ShowDisciplinesButton.ImageMarginTop = 32;
        ShowDisciplinesButton.Images = ImageList1!;
        ShowDisciplinesButton.TabIndex = 9;

        ShowAboutButton = new AcButton { Name = "ShowAboutButton" };
        ShowAboutButton.SetBounds(3, 214, 41, 24);
        ShowAboutButton.Text = "?";
        ShowAboutButton.TabIndex = 10;

        OpenLogbookButton = new AcButton { Name = "OpenLogbookButton" };
        OpenLogbookButton.SetBounds(559, 287, 170, 136);
        OpenLogbookButton.Text = Res.Command.LogBook;
        OpenLogbookButton.ImageAlignment = AcImageAlign.Top;
        OpenLogbookButton.ImageIndex = 9;
        OpenLogbookButton.ImageMarginTop = 32;
        OpenLogbookButton.Images = ImageList1!;
        OpenLogbookButton.TabIndex = 11;

        Button3 = new AcButton { Name = "Button3" };
        Button3.SetBounds(735, 398, 35, 25);
        Button3.Text = "...";
        Button3.TabIndex = 12;

        // These buttons keep absolute positions from SetBounds. Only HeaderPanel, added last, is
        // docked to the top.
        DashboardPage.Controls.Add(MonthCalendar1);
        DashboardPage.Controls.Add(SetupButton);
        DashboardPage.Controls.Add(Button2);
        DashboardPage.Controls.Add(ShowSupplierEvaluationButton);
        DashboardPage.Controls.Add(ShowReportButton);
        DashboardPage.Controls.Add(CompressVideoButton);
        DashboardPage.Controls.Add(ShowInspectionsButton);
        DashboardPage.Controls.Add(ShowDisciplinesButton);
        DashboardPage.Controls.Add(ShowAboutButton);
        DashboardPage.Controls.Add(OpenLogbookButton);
        DashboardPage.Controls.Add(Button3);
        DashboardPage.Controls.Add(HeaderPanel);

        DataPage = new AcTabPage { Name = "DataPage" };
        DataPage.Text = "DataPage";

        MenuSplitter = new AcSplitter { Name = "MenuSplitter" };
        MenuSplitter.SetBounds(209, 0, 6, 452);

        MenuPanel = new DPanel { Name = "MenuPanel" };
        MenuPanel.SetBounds(0, 0, 209, 452);
        MenuPanel.Dock = DockStyle.Left;
        MenuPanel.Text = "MenuPanel";
        MenuPanel.ShowCaption = false;
        MenuPanel.TabIndex = 1;

        Panel1 = new DPanel { Name = "Panel1" };
        Panel1.SetBounds(1, 1, 207, 50);
        Panel1.Dock = DockStyle.Top;
        Panel1.Text = "Panel1";
        Panel1.ShowCaption = false;
        Panel1.TabIndex = 1;

        HomeButton = new AcButton { Name = "HomeButton" };
        HomeButton.SetBounds(3, 4, 44, 42);
        HomeButton.Dock = DockStyle.Fill;
        HomeButton.Glyph = ImageLists.LoadGlyph("dalretec.application.HomeButton", 1);
        HomeButton.GlyphFrames = 1;

        SpeedButton1 = new AcButton { Name = "SpeedButton1" };
        SpeedButton1.SetBounds(51, 4, 44, 42);
        SpeedButton1.Dock = DockStyle.Fill;
        SpeedButton1.Glyph = ImageLists.LoadGlyph("dalretec.application.SpeedButton1", 4);
        SpeedButton1.GlyphFrames = 4;

        CurrentUserLabel = new AcLabel { Name = "CurrentUserLabel" };
        CurrentUserLabel.SetBounds(97, 1, 109, 48);
        CurrentUserLabel.AutoSize = false;
        CurrentUserLabel.Dock = DockStyle.Fill;
        CurrentUserLabel.TextAlign = ContentAlignment.BottomRight;
        CurrentUserLabel.Text = Res.Term.User3;

        // WinForms docks the last-added control first. HomeButton's panel therefore ends up
        // leftmost, SpeedButton1's panel next to it, and the label fills the remaining width.
        Panel1.Controls.Add(CurrentUserLabel);
        var speedButton1Margin = new DPanel { Name = "SpeedButton1_Margin", Dock = DockStyle.Left, Padding = new Padding(2, 3, 2, 3), Bordered = false };
        speedButton1Margin.Width = 48;
        speedButton1Margin.Height = 48;
        SpeedButton1.Dock = DockStyle.Fill;
        speedButton1Margin.Controls.Add(SpeedButton1);
        Panel1.Controls.Add(speedButton1Margin);
        var homeButtonMargin = new DPanel { Name = "HomeButton_Margin", Dock = DockStyle.Left, Padding = new Padding(2, 3, 2, 3), Bordered = false };
        homeButtonMargin.Width = 48;
        homeButtonMargin.Height = 48;
        HomeButton.Dock = DockStyle.Fill;
        homeButtonMargin.Controls.Add(HomeButton);
        Panel1.Controls.Add(homeButtonMargin);

        MenuFrame_ = new MenuFrame { Name = "MenuFrame" };
        MenuFrame_.SetBounds(1, 51, 207, 400);
        MenuFrame_.Dock = DockStyle.Fill;
        MenuFrame_.Font = new Font(Font.FontFamily, 8.25f, FontStyle.Regular, GraphicsUnit.Point);
        MenuFrame_.TabIndex = 0;

        NavigationImages = ImageLists.Load("dalretec.application.NavigationImages");

        // Because Panel1 is added last, it is docked to the top first, and MenuFrame_ fills the
        // space below it.
        MenuPanel.Controls.Add(MenuFrame_);
        MenuPanel.Controls.Add(Panel1);

        ModulePage = new AcPageControl { Name = "ModulePage" };
        ModulePage.SetBounds(215, 0, 645, 452);
        ModulePage.Dock = DockStyle.Fill;
        ModulePage.TabIndex = 0;

        // MenuPanel is added last, so it is docked left first and ModulePage fills the remaining
        // area.
        DataPage.Controls.Add(MenuSplitter);
        DataPage.Controls.Add(ModulePage);
        DataPage.Controls.Add(MenuPanel);

        // DashboardPage is added first and so is the first page. FormShow switches to DataPage
        // when the window appears.
        MainPage.TabPages.Add(DashboardPage);
        MainPage.TabPages.Add(DataPage);

        Controls.Add(MainPage);
        // Passing false skips an immediate layout pass. Layout happens when the form is first
        // shown.
        ResumeLayout(false);
    }
}
