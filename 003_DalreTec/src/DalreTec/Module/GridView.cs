/*
 * Base for list-and-editor modules: a header row (view box, layout, edit and refresh buttons), a
 * tree grid with side pages for filter, attachments, history, media and reports, and an editor
 * area. Subclasses build the controls and call WireGridView, which hooks the events; OnLoad then
 * fills the view box and hooks the filter and media frames. Selecting a grid node or a side page
 * reloads only the visible side page for the current RecordId. GetFilter joins the selected view's
 * SQL with the filter frame's SQL. The layout is kept in _layoutType, and the editor's
 * tabs-or-panels mode is kept per user in a small text file.
 */
using Zentevik;
using Zentevik.Controls;
using DalreTec.Base;
using DalreTec.Reports;
using Res = DalreTec.Base.Res;
using System;
using System.IO;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Zentevik.Connector;
namespace DalreTec.Module;

public abstract partial class GridView : BaseModule
{
	private GridViewLayout _layoutType;
	/// <summary>
	/// True for the custom and dialog layouts and false for the default one; SetLayout is its only
	/// writer.
	/// </summary>
	private bool _layoutChanged;
	/// <summary>
	/// Created on first use by MediaDialog; until then SetConnector and SetSettingsFile skip it,
	/// and the getter copies the current values in when it is created.
	/// </summary>
	private MediaEditor _mediaDialog;
	/// <summary>
	/// Null until SetupEditorView runs, which is why later uses check for null.
	/// </summary>
	private AcButton _editorViewButton;

	public abstract string GetGroupData(int index);
	public abstract bool SetStatus(DataStatus status);
	public abstract void UpdateItem();
	public abstract void DeleteRecord(object sender);
	protected abstract void InsertRecord();
	protected abstract void ViewBoxChanged();

	// Die Module bauen in ihrem eigenen BuildControls einen vollständigen Satz der Felder auf
	// und rufen danach WireGridView(); GridView baut daher hier keinen eigenen Satz.
	protected GridView()
	{
		FormClosed += OnModuleClosed;
	}

	// Verdrahtet die Kopfzeile, das Datengrid und die Zusatzseiten des Moduls
	protected void WireGridView()
	{
		// Falls back to the designer set only when the subclass built no controls; every line
		// below needs these fields to exist.
		if (ClientPanel == null)
			BuildControls();

		ViewBox.SelectedIndexChanged += ViewBoxChange;
		LayoutButton.Click += LayoutButtonClick;
		EditButton.Click += OnEditButtonClick;
		RefreshButton.Click += RefreshButtonClick;
		// Doppelklick auf einen Datensatz bearbeitet ihn; Knoten mit Kindern klappt das Grid selbst auf und zu
		DataGrid.DoubleClick += (sender, e) => { if (DataGrid.FocusedNode is { ChildCount: 0 }) OnEditCommand(sender, e); };
		DataGrid.OnChange += OnDataGridNodeChanged;
		ExtraPage.SelectedIndexChanged += OnExtraPageChanged;

		// Both need ReportFrame_ and HeaderPanel, so they run after the controls exist.
		WireReports();
		SetupEditorView();

		// A null caption from GetInfo keeps the designer's default title.
		Title.Text = GetInfo(ModuleInfo.miModuleCaption)?.ToString() ?? Title.Text;
		// ??= keeps an icon a subclass has already set.
		Icon.Image ??= ImageLists.LoadPicture("dalretec.module.gridview.Icon");
	}

	// BaseModule.Load(string) verdeckt das Load-Ereignis
	protected override void OnLoad(EventArgs e)
	{
		base.OnLoad(e);
		OnModuleLoad(this, e);
	}

	public GridViewLayout LayoutType
	{
		get => _layoutType;
		// Setting the property applies the docking at once; no case undoes the dialog layout.
		set => SetLayout(value);
	}

	public TreeGrid NiceGrid => DataGrid;
	public void ClearChecked()
	{
		// EndUpdate sits in finally so the grid resumes painting even if ClearChecked throws.
		DataGrid.BeginUpdate();

		try
		{
			DataGrid.ClearChecked();
		}
		finally
		{
			DataGrid.EndUpdate();
		}
	}

	private void WireReports()
	{
		var openItem = new AcMenuItem { Text = Res.Term.Open };
		var editItem = new AcMenuItem { Text = Res.Command.Edit2 };

		openItem.Click += (_, _) => OpenReportItemClick();
		editItem.Click += (_, _) => EditReportItemClick();

		ReportFrame_.ReportGrid.ContextMenuStrip = new AcContextMenu { Items = { openItem, editItem } };
		ReportFrame_.ReportGrid.DoubleClick += (_, _) => OpenReportItemClick();
	}

	private void OpenReportItemClick()
	{
		// A null Data means no report is selected in the report grid.
		if (ReportFrame_.Data == null)
			return;
		DalretecReports.ShowReport(Connector, ReportFrame_.Data.Id, RecordId?.ToString() ?? "");
	}

	private void EditReportItemClick()
	{
		if (Connector == null || ReportFrame_.Data == null)
			return;
		var moduleId = Convert.ToInt32(GetInfo(ModuleInfo.miModuleID) ?? 0);
		// A module ID not defined in ModuleId falls back to 2; the user needs leader rights on
		// that module to edit a report.
		if (!Connector.UserHasRights((ModuleId)(Enum.IsDefined(typeof(ModuleId), moduleId) ? moduleId : 2), ModuleRights.mrLeader, true))
			return;
		DalretecReports.EditReport(Connector, ReportFrame_.Data.Id);
	}

	private void ExtraPageChange()
	{
		UpdateExtraPage();
	}

	private void UpdateExtraPage()
	{
		// A null RecordId gives "", so the frames get a load request even when no record is
		// current.
		var recordId = RecordId?.ToString() ?? "";

		// Only the visible page is loaded: with the History tab open and record 42 current,
		// HistoryFrame_ gets (module ID, "42"). The Filter and Report pages load nothing here.
		if (ExtraPage.SelectedTab == ObjectPage)
			ObjectFrame_.LoadData((int)ModuleId, recordId);
		else if (ExtraPage.SelectedTab == HistoryPage)
			HistoryFrame_.LoadData((int)ModuleId, recordId);
		else if (ExtraPage.SelectedTab == MediaPage)
		{
			// Media loads only for modules that report image support; with the default GetImageId
			// the frame is asked for ID 0.
			if (Convert.ToBoolean(GetInfo(ModuleInfo.miSupportsImage) ?? false))
				MediaFrame_.Load((int)GetImageId());
		}
	}

	protected virtual uint GetImageId()
	{
		return 0;
	}

	private void ViewBoxChange(object sender, EventArgs e)
	{
		ViewIndex = ViewBox.ItemIndex;
	}

	private void LayoutButtonClick(object sender, EventArgs e)
	{
		// Toggles between default and custom; in the dialog layout no case matches, so the click
		// does nothing.
		switch (LayoutType)
		{
			case GridViewLayout.gmlDefault:
				SetLayout(GridViewLayout.gmlCustom);
				break;
			case GridViewLayout.gmlCustom:
				SetLayout(GridViewLayout.gmlDefault);
				break;
		}
	}

	private void SetLayout(GridViewLayout layoutType)
	{
		switch (layoutType)
		{
			// Default: editor 420 px high at the bottom, side pages on the right of the grid.
			// Custom: editor 900 px wide on the right, side pages under the grid.
			case GridViewLayout.gmlDefault:
				// Editor unten, Objektliste oben
				EditorPage.Dock = DockStyle.Bottom;
				EditorPage.Height = 420;
				DataSplitter.Dock = DockStyle.Bottom;
				ExtraPage.Dock = DockStyle.Right;
				DetailSplitter.Dock = DockStyle.Right;
				_layoutChanged = false;
				break;

			case GridViewLayout.gmlCustom:
				// Editor rechts, Objektliste links
				EditorPage.Dock = DockStyle.Right;
				EditorPage.Width = 900;
				DataSplitter.Dock = DockStyle.Right;
				ExtraPage.Dock = DockStyle.Bottom;
				DetailSplitter.Dock = DockStyle.Bottom;
				_layoutChanged = true;
				break;

			// Dialog: hides the grid and the header controls, moves the editor into UpperPanel to
			// fill it and removes the Filter tab.
			case GridViewLayout.gmlDialog:
				DataGrid.Dock = DockStyle.None;
				DataGrid.SetVisible(false);
				DataSplitter.Visible = false;

				// Editor ueber gesamte Flaeche
				EditorPage.Parent = UpperPanel;
				EditorPage.Dock = DockStyle.Fill;
				EditorPage.Width = 900;
				ExtraPage.Dock = DockStyle.Right;
				_layoutChanged = true;

				ViewBox.SetVisible(false);
				RefreshButton.SetVisible(false);
				LayoutButton.SetVisible(false);
				_editorViewButton?.SetVisible(false);
				EditButton.SetVisible(false);

				FilterPage.Parent = null; // Filter-Tab entfernen
				ObjectFrame_.SingleMode = true;
				// Reading MediaDialog creates the media editor if it does not exist yet.
				MediaDialog.SingleMode = true;
				break;
		}

		// Stored after the docking, so LayoutType reflects the last value passed in.
		_layoutType = layoutType;
	}

	private void FormCreateModule()
	{
		// View names are read for indexes 0 to viewCount-1; with no views the box stays empty but
		// the default index is still set.
		var viewCount = Convert.ToInt32(GetInfo(ModuleInfo.miViewCount) ?? 0);
		if (viewCount > 0)
		{
			for (int i = 0; i < viewCount; i++)
				ViewBox.Items.Add(GetInfo(ModuleInfo.miViewName, i)?.ToString() ?? "");
		}
		ViewBox.ItemIndex = Convert.ToInt32(GetInfo(ModuleInfo.miViewDefaultIndex) ?? 0);

		FilterFrame_.OnFilterChange += (_, _) => FilterChange();
		MediaFrame_.OnEditClick += (_, _) => MediaEditClick();

		// Index 0 is the Filter page, the first one added to ExtraPage.
		ExtraPage.SelectedIndex = 0;
		GridPages.SelectedTab = DataGridPage;
	}

	protected void ClearGrid()
	{
		DataGrid.Clear();
	}

	protected void EditButtonClick()
	{
		// One button edits and saves: while Editing it saves, otherwise it starts editing, and
		// SetEditing swaps its caption to match.
		if (Editing)
			SaveRecord();
		else
			ModifyRecord();
	}

	protected virtual bool ModifyRecord()
	{
		// Virtual: child class
		return false;
	}

	protected virtual bool SaveRecord()
	{
		// Virtual: child class
		return false;
	}

	protected override void SetEditing(bool value)
	{
		base.SetEditing(value);
		if (Editing)
		{
			// The red splitter marks edit mode between the grid and the editor.
			DataSplitter.BackColor = Color.Red;
			EditButton.Text = Res.Command.Save;
		}
		else
		{
			DataSplitter.BackColor = Color.Gray;
			EditButton.Text = Res.Command.Edit2;
		}
	}

	public void SetSingleMode(bool singleMode)
	{
		// Switches to the dialog layout at a fixed 1280 x 720 and expands the editor panel with
		// the lowest Order.
		SingleMode = singleMode;
		SetLayout(GridViewLayout.gmlDialog);
		Width = 1280;
		Height = 720;
		
		var first = EditorPage.Controls.OfType<DCategoryPanel>().OrderBy(p => p.Order).FirstOrDefault();
		if (first != null)
			first.Expanded = true;
	}

	private void RefreshButtonClick(object sender, EventArgs e)
	{
		// Refresh is ignored while a record is being edited; otherwise it reopens the data and
		// raises the filter change.
		if (Editing)
			return;
		Open();
		RaiseFilterChange();
	}

	protected void FilterChange()
	{
		// Clearing ParamFilter makes GetFilter build its result from the view and the filter
		// frame.
		ParamFilter = "";
		Open();
		RaiseFilterChange();
	}

	public override string GetFilter(ModuleFilterMode mode)
	{
		// A non-empty parameter filter wins over the view and the filter frame.
		if (ParamFilter != "")
			return ParamFilter;

		string viewSql = "";
		// Example: view SQL "owner = :username" and filter "state=1" give "(owner = <quoted user
		// name>) AND (state=1)". Modes other than fmAll and fmView leave only the filter frame
		// part.
		if (Convert.ToInt32(GetInfo(ModuleInfo.miViewCount) ?? 0) > 0)
		{
			if (mode == ModuleFilterMode.fmAll || mode == ModuleFilterMode.fmView)
				viewSql = GetInfo(ModuleInfo.miViewSql, ViewIndex)?.ToString() ?? "";
		}

		if (viewSql != "")
		{
			viewSql = viewSql.Replace(":username", Connector.VarToSql(Connector?.UserName ?? ""), StringComparison.OrdinalIgnoreCase);
			if (viewSql != "")
				viewSql = "(" + viewSql + ")";

			if (FilterFrame_.Filter != "")
			{
				if (viewSql != "")
					viewSql += " AND ";
				viewSql += "(" + FilterFrame_.Filter + ")";
			}
		}
		else if (FilterFrame_.Filter != "")
		{
			viewSql = "(" + FilterFrame_.Filter + ")";
		}

		return viewSql;
	}

	protected override void SetConnector(Connector connector)
	{
		// Every frame gets the same connector; the report frame's owner type is set from the
		// module ID only when one is given.
		base.SetConnector(connector);

		FilterFrame_.Connector = connector;
		HistoryFrame_.Connector = connector;
		ObjectFrame_.Connector = connector;
		MediaFrame_.Connector = connector;
		if (_mediaDialog != null) _mediaDialog.Connector = connector;
		ReportFrame_.Connector = connector;

		if (connector != null)
			ReportFrame_.OwnerType = Convert.ToInt32(GetInfo(ModuleInfo.miModuleID) ?? 0);
	}

	protected override void SetSettingsFile(SettingsFile settingsFile)
	{
		base.SetSettingsFile(settingsFile);

		MediaFrame_.SettingsFile = settingsFile;
		ObjectFrame_.SettingsFile = settingsFile;
		if (_mediaDialog != null) _mediaDialog.SettingsFile = settingsFile;
	}

	public virtual void SetParameter(string paramName, object value) { }

	/// <summary>
	/// Returns the text unchanged.
	/// </summary>
	public string Translate(string text) => text;

	public virtual bool SetImageId(uint imageId) { return false; }
	#region Media-Editor

	protected MediaEditor MediaDialog
	{
		get 
		{
			if (_mediaDialog == null)
			{
				_mediaDialog = new MediaEditor
				{
					Connector = Connector,
					SettingsFile = SettingsFile
				};
			}
			return _mediaDialog;  
		}
	}

	protected virtual string GetImageParentId()
	{
		// Modules that report image support must override this, since MediaEditClick calls it.
		throw new InvalidOperationException("Schwerwiegender Fehler: Module " + GetInfo(ModuleInfo.miModuleName) +
			" hat folgende virtuelle Funktion nicht überschrieben: GetImageParentID");
	}

	private void MediaEditClick()
	{
		if (!Convert.ToBoolean(GetInfo(ModuleInfo.miSupportsImage) ?? false))
			return;

		// Returns early when the dialog reports failure, for example when it is cancelled.
		if (!MediaDialog.Execute(GetImageParentId(), Convert.ToInt32(GetInfo(ModuleInfo.miModuleID) ?? 0), GetImageId()))
			return;

		// If SetImageId throws, the error is swallowed and the media frame is not reloaded.
		try
		{
			SetImageId(MediaDialog.MediaId);
		}
		catch (Exception)
		{
			return;
		}

		MediaFrame_.Load((int)MediaDialog.MediaId);
	}
		#endregion

	#region Editor view mode persistence
	/// <summary>
	/// One file per Windows user, shared by every module.
	/// </summary>
	private static string EditorViewFile
		=> Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DalreTec", "editor-view.txt");

	private static CategoryViewMode LoadEditorView()
	{
		try
		{
			var text = File.ReadAllText(EditorViewFile).Trim();
			// Only the exact text "panels" selects panels; a missing or unreadable file gives
			// Tabs.
			return text == "panels" ? CategoryViewMode.Panels : CategoryViewMode.Tabs;
		}
		catch { return CategoryViewMode.Tabs; }
	}

	private static void SaveEditorView(CategoryViewMode mode)
	{
		try
		{
			Directory.CreateDirectory(Path.GetDirectoryName(EditorViewFile));
			// Write errors are ignored, so the chosen mode then lasts only for this session.
			File.WriteAllText(EditorViewFile, mode == CategoryViewMode.Panels ? "panels" : "tabs");
		}
		catch { }
	}

	private void SetupEditorView()
	{
		EditorPage.ViewMode = LoadEditorView();

		_editorViewButton = new AcButton
		{
			Name = "EditorViewButton",
			Dock = DockStyle.Fill
		};
		_editorViewButton.Click += (_, _) => ToggleEditorView();

		var editorButtonPanel = new DPanel
		{
			Name = "EditorViewButton_Margin",
			Dock = DockStyle.Right,
			Padding = new Padding(3, 3, 3, 3),
			Bordered = false,
			Width = 150,
			Height = 40
		};
		editorButtonPanel.Controls.Add(_editorViewButton);
		HeaderPanel.Controls.Add(editorButtonPanel);
		// Index 0 is docked last, so this button sits to the left of the right-docked buttons
		// already in the header.
		HeaderPanel.Controls.SetChildIndex(editorButtonPanel, 0);

		UpdateEditorViewButton();
	}

	private void ToggleEditorView()
	{
		EditorPage.ViewMode = EditorPage.ViewMode == CategoryViewMode.Tabs
			? CategoryViewMode.Panels
			: CategoryViewMode.Tabs;
		SaveEditorView(EditorPage.ViewMode);
		UpdateEditorViewButton();
	}

	private void UpdateEditorViewButton()
	{
		// The caption names the mode a click switches to.
		if (_editorViewButton != null)
			_editorViewButton.Text = EditorPage.ViewMode == CategoryViewMode.Tabs
				? Res.Term.PanelView
				: Res.Term.TabView;
	}
	#endregion

	#region Public interface

	public void ShowFilterDialog()
	{
		ExtraPage.SelectedIndex = FilterPage.TabIndex;
	}

	public void ShowObjectDialog()
	{
		ExtraPage.SelectedIndex = ObjectPage.TabIndex;
	}
	#endregion
	protected FilterField? AddFilter(string caption, string sql, string listSql = "", object? defaultValue = null, DX_DisplayFormat format = DX_DisplayFormat.dfText)
	{
		// The filter frame creates the field; when it returns null, no SQL is attached and the
		// caller gets null.
		var field = FilterFrame_.AddField(caption, format, defaultValue, false);
		if (field == null) return null;

		field.Sql = sql;
		field.ListSql = listSql;
		field.Default = defaultValue;

		// A list query fills the field's choices right away.
		if (listSql != "")
			FilterFrame_.UpdateList(field);

		return field;
	}

	private void OnEditButtonClick(object sender, EventArgs e)
	{
		EditButtonClick();
	}

	private void OnEditCommand(object sender, EventArgs e)
	{
		EditButtonClick();
	}

	private void OnDataGridNodeChanged(TreeGrid grid, TreeGridNode node)
	{
		// Once the handle exists, the reload is queued to run after the grid's change handling;
		// before that it runs directly, because BeginInvoke needs a handle.
		if (IsHandleCreated)
		{
			BeginInvoke(new Action(ExtraPageChange));
			return;
		}
		ExtraPageChange();
	}

	private void OnExtraPageChanged(object sender, EventArgs e)
	{
		ExtraPageChange();
	}

	private void OnModuleLoad(object sender, EventArgs e)
	{
		FormCreateModule();
	}

	private void OnModuleClosed(object sender, FormClosedEventArgs e)
	{
		// Closing the module empties the grid.
		ClearGrid();
	}
}
