/*
 * Edits one process step and the inspection characteristics linked to it in a modal dialog.
 * Execute stores the station and step ids, loads the step row and its linked controls, sets the
 * read-only state and then shows the dialog. The OK button writes changed grid rows to
 * process_controls before the dialog closes. Step fields are written only after ShowDialog returns
 * OK outside read-only mode, and only the fields that differ from the snapshot taken at load. The
 * add and delete buttons save pending grid edits first, change the database directly and then
 * reload the grid.
 */
namespace DalreTec.Works;

public partial class WorkStepEditor: Base.BaseDialog
{
	readonly Zentevik.Controls.AcDataSource CriteriaSource = new();
	readonly Zentevik.Controls.AcDataSource StepSource = new();

	private int _stationId, _stepId;
	private bool _readOnly;

	private System.Data.DataTable? _stepSet;
	private System.Data.DataTable? _criteriaSet;
	/// <summary>
	/// Snapshot of the step's column values taken in LoadStep, with DBNull turned into null;
	/// SaveStep compares the edited values against it to decide which columns go into the UPDATE.
	/// </summary>
	private Dictionary<string, object?> _stepOriginal = new();

	public WorkStepEditor()
	{
		BuildControls();
		Base.DbBinding.Attach(this, Base.DbBinding.FindSources(this));

		// Grid edits are saved here, at click time, because Execute saves only the step fields
		// after the dialog returns.
		btOk.Click += (_, _) =>
		{
			if (!_readOnly)
				SaveCriteria();
			DialogResult = DialogResult.OK;
		};

		CancelButton.Click += (_, _) => { DialogResult = DialogResult.Cancel; };

		AddCriteriaButton.Click += (_, _) => { AddCriteriaButtonClick(); };
		DeleteCriteriaButton.Click += (_, _) => { DeleteCriteriaButtonClick(); };

		// Swallows the Delete key press in the grid; removing a characteristic goes through
		// DeleteCriteriaButton, which asks for confirmation and deletes the database rows.
		CriteriaGrid.KeyDown += (_, e) =>
		{
			if (e.KeyCode == Keys.Delete)
				e.SuppressKeyPress = true;
		};

		KeyPreview = true;
		KeyDown += (_, e) =>
		{
			if (e.KeyCode == Keys.Escape)
				Close();
		};

		CriteriaGrid.AddColumn(Base.Res.Term.Class, "class", 77, "", HorizontalAlignment.Center, default);
		CriteriaGrid.AddColumn("Nr.", "device", 80, "", HorizontalAlignment.Center, default);
		CriteriaGrid.AddColumn(Base.Res.Term.Description2, "name", 375, "", HorizontalAlignment.Center, default);
		CriteriaGrid.AddColumn(Base.Res.Term.Value2, "value", 165, "", HorizontalAlignment.Center, default);
		CriteriaGrid.DataSource = CriteriaSource;
	}

	public bool Execute(int stationId, int stepId, bool readOnly)
	{
		_stationId = stationId;
		_stepId = stepId;
		_readOnly = readOnly;
		LoadStep();
		LoadCriterias();
		SetReadOnly(readOnly);

		// In read-only mode there's nothing to save: skip the UPDATE and merely
		// report whether the user clicked OK.
		var result = ShowDialog();
		// Escape calls Close, which makes ShowDialog return Cancel, so this returns false and
		// nothing is saved.
		if (result != DialogResult.OK || readOnly)
			return result == DialogResult.OK;

		SaveStep();
		return true;
	}

	void SetReadOnly(bool readOnly)
	{
		RichFrame_.RichBox.ReadOnly = readOnly;
		CoreDBEdit1.ReadOnly = readOnly;
		CoreDBEdit2.ReadOnly = readOnly;
		CoreDBEdit3.ReadOnly = readOnly;
		CoreDBEdit4.ReadOnly = readOnly;
		CoreDBCheckBox1.Enabled = !readOnly;
		AddCriteriaButton.Enabled = !readOnly;
		DeleteCriteriaButton.Enabled = !readOnly;
	}

	void LoadStep()
	{
		_stepSet = Connector.OpenQuery("SELECT * FROM process_steps WHERE (process_steps.id = " + Zentevik.Connector.Connector.VarToSql(_stepId) + ");");

		StepSource.Table = _stepSet;
		StepSource.Refresh();

		// The snapshot is reset before the empty check, so a missing row leaves it empty; SaveStep
		// returns on zero rows before it reads the snapshot.
		_stepOriginal = new();
		if (_stepSet.Rows.Count == 0)
			return;

		var row = _stepSet.Rows[0];

		foreach (var field in new[] { "name", "frequency", "method", "checks", "photo_comment", "show_photo" })
			_stepOriginal[field] = row[field] is DBNull ? null : row[field];

		RichFrame_.RichBox.Text = Pv.Str(row["name"]);
		CoreDBEdit1.Text = Pv.Str(row["frequency"]);
		CoreDBEdit2.Text = Pv.Str(row["method"]);
		CoreDBEdit3.Text = Pv.Str(row["checks"]);
		CoreDBEdit4.Text = Pv.Str(row["photo_comment"]);
		CoreDBCheckBox1.Checked = Pv.Flag(row["show_photo"]);
	}

	void SaveStep()
	{
		if (Connector == null || _stepSet == null || _stepSet.Rows.Count == 0)
			return;

		var fields = new List<string>();
		var values = new List<object?>();

		void AddText(string field, string value)
		{
			// Both sides go through Pv.Str, so a field whose text is unchanged is left out of the
			// UPDATE.
			if (value == Pv.Str(_stepOriginal[field]))
				return;
			fields.Add(field);
			values.Add(value);
		}

		AddText("name", RichFrame_.RichBox.Text);
		AddText("frequency", CoreDBEdit1.Text);
		AddText("method", CoreDBEdit2.Text);
		AddText("checks", CoreDBEdit3.Text);
		AddText("photo_comment", CoreDBEdit4.Text);

		var showPhoto = CoreDBCheckBox1.Checked;
		if (showPhoto != Pv.Flag(_stepOriginal["show_photo"]))
		{
			fields.Add("show_photo");
			values.Add(Pv.SqlBool(showPhoto));
		}

		// Nothing was modified — avoid issuing an empty UPDATE.
		if (fields.Count == 0)
			return;

		var where = "id = " + Zentevik.Connector.Connector.VarToSql(_stepId);
		// Only changed columns are sent; for example, editing only the method gives fields
		// ["method"] with one value.
		Connector.DoUpdate("process_steps", fields, values, where, false);
	}

	void LoadCriterias()
	{
		// Selects this station's controls that have at least one link row to this step in
		// process_step_controls, ordered by device.
		var select = "SELECT process_controls.id, process_controls.class, process_controls.device, process_controls.name, process_controls.value FROM process_controls WHERE (process_controls.process_id = " + Zentevik.Connector.Connector.VarToSql(_stationId) + ") AND ((SELECT COUNT(*) FROM process_step_controls WHERE (process_step_controls.step_id = " + Zentevik.Connector.Connector.VarToSql(_stepId) + ") AND (process_step_controls.control_id = process_controls.id)) > 0) ORDER BY process_controls.device;";

		_criteriaSet = Connector.OpenQuery(select);

		CriteriaSource.Table = _criteriaSet;
		CriteriaSource.Refresh();
	}

	void SaveCriteria()
	{
		if (Connector == null || _criteriaSet == null)
			return;

		// Only rows in the Modified state are written, each with all four editable columns;
		// AcceptChanges then resets their state, so a later call does not send the same rows
		// again.
		CriteriaSource.Post();
		foreach (System.Data.DataRow row in _criteriaSet.Rows)
			if (row.RowState == System.Data.DataRowState.Modified)
			{
				var where = "id = " + Zentevik.Connector.Connector.VarToSql(Pv.Int(row["id"]));
				Connector.DoUpdate("process_controls", new[] { "class", "device", "name", "value" }, new object?[] { Pv.Raw(row["class"]), Pv.Raw(row["device"]), Pv.Raw(row["name"]), Pv.Raw(row["value"]) }, where, false);
			}

		_criteriaSet.AcceptChanges();
	}

	private void AddCriteriaButtonClick()
	{
		// Pending grid edits are saved first because LoadCriterias replaces the table and would
		// drop them.
		SaveCriteria();
		try
		{
			// GetLastAutoIncValue supplies the new control's id for the link row; if either insert
			// fails, an error is shown and the grid is still reloaded.
			Connector.DoInsert("process_controls", new[] { "process_id", "class", "device", "name" }, new object?[] { _stationId, "SC", null, "Neuer Eintrag" });

			// Link the new control to this step.
			Connector.DoInsert("process_step_controls", new[] { "control_id", "step_id" }, new object?[] { Connector.GetLastAutoIncValue(), _stepId });
		}
		catch (Exception)
		{
			Base.Dialogs.DX_ShowError(Base.Res.Message.TheEntryCouldNotBe2);
		}

		LoadCriterias();
	}

	private void DeleteCriteriaButtonClick()
	{
		if (Connector == null || _criteriaSet == null)
			return;

		// The grid's current row index is used directly as an index into _criteriaSet, so it is
		// checked against the table's row count.
		var index = CriteriaGrid.CurrentRow?.Index ?? -1;
		if (index < 0 || index >= _criteriaSet.Rows.Count)
			return;

		if (Base.Dialogs.DX_ShowExclamation(Base.Res.Message.DeleteTheCurrentlySelectedCharacteristic) != DialogResult.Yes)
			return;

		// The id is read before SaveCriteria runs; the code then deletes the control itself and
		// its link to this step.
		var id = Pv.Int(_criteriaSet.Rows[index]["id"]);
		SaveCriteria();

		try
		{
			Connector.DoDeleteSql("process_controls", new[] { "id" }, new object?[] { id });
			Connector.DoDeleteSql("process_step_controls", new[] { "control_id", "step_id" }, new object?[] { id, _stepId });
		}
		catch (Exception)
		{
			Base.Dialogs.DX_ShowError(Base.Res.Message.TheEntryCouldNotBe);
		}

		LoadCriterias();
	}
}
