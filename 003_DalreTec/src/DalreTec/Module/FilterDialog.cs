/*
 * Base for search dialogs that pair a filter frame with a results grid. A subclass calls
 * BuildControls, sets Sql and StaticFilter, and then calls WireFilterDialog, which hooks events
 * and finally calls Initialize for the columns. Each filter change locks the dialog and reruns the
 * query from the frame's filter plus the static filter, filling the grid with FilterResult rows. A
 * single result is selected automatically, and Enter can confirm. Execute shows the dialog and
 * turns each selected row's first two values into the (Id, Name) pairs read by KeyValue and
 * ListValue.
 */
using System.Data;
using Zentevik.Controls;
using DalreTec.Base;
using static DalreTec.Base.Res;

namespace DalreTec.Module;

/// <summary>マスター検索結果行のデータ本体。各列の値を保持する</summary>
public sealed class FilterResult
{
    /// <summary>
    /// The row's column values in query order, with DBNull turned into null.
    /// </summary>
    public object?[] Values = new object?[0];
}

/// <summary>
/// マスター検索ダイアログの基底クラス
/// 検索条件フレーム(FilterFrame)と結果一覧グリッド(ResultsGrid)を組合せる
/// 派生クラスは列定義(<see cref="Initialize"/>)と値取得(<see cref="GetColumnValue"/>)を実装し、
/// <see cref="WireFilterDialog"/> を呼んで配線する
/// </summary>
public abstract class FilterDialog : BaseDialog
{
    internal AcSplitter Splitter1;
    internal TreeGrid ResultsGrid;
    internal DPanel ClientPanel;
    internal FilterFrame FilterFrame_;

    /// <summary>結果行の列値(列番号順)を返す/// </summary>
    protected abstract object? GetColumnValue(int column, FilterResult data);

    /// <summary>ResultsGrid の列定義を行う/// </summary>
    protected abstract void Initialize();

    protected void WireFilterDialog()
    {
		// Any change in the filter frame reruns the query through ShowResults.
		FilterFrame_.OnFilterChange += (_, _) => ShowResults();

        ResultsGrid.Options = TreeGridOptions.toSorting |
            TreeGridOptions.toMultiSelect | TreeGridOptions.toOddRows;
        ResultsGrid.OnGetValue += ResultsGridGetValue;
		// After each grid update, a single remaining row is selected automatically.
		ResultsGrid.OnUpdated += _ => ResultsGridStateChange();
        // ShowResults locks the dialog, and it unlocks once a row becomes current.
        ResultsGrid.OnChange += (_, node) => {
            if (node != null) {
                Locked = false;
            }
        };

        KeyPreview = true;
        // Enter confirms with Yes when the grid holds exactly one row, or when the grid has focus
        // and a focused node. Otherwise the key passes on.
        KeyPress += (_, e) =>
		{
            if (e.KeyChar != '\r') {
                return;
            }
            if ((ResultsGrid.TotalCount == 1) || (ResultsGrid.ContainsFocus && (ResultsGrid.FocusedNode != null)))
            {
                e.Handled = true;
                DialogResult = DialogResult.Yes;
            }
        };
        // Runs last, so the subclass adds its columns after options and handlers are in place.
        Initialize();
    }

	/// <summary>検索結果件数/// </summary>
	public int ItemCount => _list.Count;

	/// <summary>検索用のSELECT文/// </summary>
	public string Sql
	{
		get => _sql;
		set => _sql = value;
	}

	/// <summary>常時適用の絞り込み条件(WHERE句の述語)/// </summary>
	public string StaticFilter
	{
		get => _staticFilter;
		set => _staticFilter = value;
	}

	/// <summary>選択された N 行目のキー/// </summary>
    public string KeyValue(int index = 0) =>	
		(index < ItemCount) ? _list[index].Id : "";

	/// <summary>選択された N 行目の表示名/// </summary>
	public string ListValue(int index) =>	
		(index < ItemCount) ? _list[index].Name : "";

	/// <summary>
	/// Filled only by Execute, which clears it first.
	/// </summary>
	private readonly List<(string Id, string Name)> _list = [];
	private string _sql = "";
	private string _staticFilter = "";

    /// <summary>FilterFrame の入力フィルタ取得/// </summary>
	public string GetFilter() => FilterFrame_.Filter;

	/// <summary>フィルタ欄を追加する/// </summary>
	protected FilterField? AddFilter(string caption, string sql, string listSql = "", object? defaultValue = null,
        DX_DisplayFormat format = DX_DisplayFormat.dfText, bool readOnly = false)
    {
        // When AddField returns null, nothing is set and null is returned.
        var filterField = FilterFrame_.AddField(caption, format, defaultValue, readOnly);
        if (filterField == null) {
            return null;
        }
        filterField.Sql = sql;
        filterField.ListSql = listSql;
        // The choice list is loaded at once only when listSql is given.
        if (listSql != "") {
            FilterFrame_.UpdateList(filterField);
        }
        return filterField;
    }

	/// <summary>フィルタ欄に値を設定する(isStatic=真なら既定値としても記録する)/// </summary>
	public void SetValue(string fieldName, object? value, bool isStatic = false)
    {
        var field = FilterFrame_.GetField(fieldName);
        if (field == null) {
            return;
        }
        field.Value = value;
        if (isStatic) {
            // With isStatic the value also becomes the field's Default.
            field.Default = value;
        }
        FilterFrame_.Reset();
    }

	protected override void SetConnector(Zentevik.Connector.Connector? connector)
	{
		// The frame gets the same connector, so its list queries use it too.
		base.SetConnector(connector);
		FilterFrame_.Connector = connector;
	}

	/// <summary>追加の絞り込み条件(WHERE句の述語。空なら常時適用の条件のみ)/// </summary>
	protected void Open(string filterSql)
	{
        ResultsGrid.Clear();
        if (Connector == null) {
            return;
        }
        // Example: filter "a=1" with static "s=2" gives " WHERE (a=1) AND (s=2)". An empty filter
        // gives " WHERE (s=2)", and when both are empty _sql runs as it is. The clause is appended
        // straight after _sql, so _sql must end where a WHERE clause can follow.
        if (filterSql != "") {
            filterSql = " WHERE (" + filterSql + ")";
        }
        if (_staticFilter != "") {
            filterSql = (filterSql != "" ? filterSql + " AND " : " WHERE ") + "(" + _staticFilter + ")";
        }
        var table = Connector.OpenQuery(_sql + filterSql);
        ResultsGrid.BeginUpdate();
        try {
            foreach (DataRow row in table.Rows)
            {
                var result = new FilterResult();
                var data = new object?[row.ItemArray.Length];
                for (var i = 0; i < data.Length; i++) {
                    data[i] = row[i] is DBNull ? null : row[i];
	            }
                result.Values = data;
                // Rows are added only at the top level, and Execute depends on this when it walks
                // siblings.
                ResultsGrid.AddChild((TreeGridNode?)null, result);
            }
        }
        finally
        {
	        ResultsGrid.EndUpdate();
        }
	}

	private void ShowResults()
	{
		Locked = true;
		Open(FilterFrame_.Filter);
	}

	/// <summary>ResultsGrid の件数がちょうど 1 件なら自動選択する</summary>
	private void ResultsGridStateChange()
	{
		if (ResultsGrid.TotalCount != 1) {
			return;
		}
        var node = ResultsGrid.GetFirst();
        if (node == null) {
	        return;
	    }
		ResultsGrid.FocusedNode = node;
        // Marks the row selected so Execute collects it even when the user clicks nothing.
        node.States |= TreeGridNodeStates.nsSelected;
        Locked = false;
	}

	private void ResultsGridGetValue(TreeGrid sender, int column, object? nodeData, ref object? value)
	{
		if (nodeData is FilterResult data) {
			value = GetColumnValue(column, data);
		}
	}

	/// <summary>ダイアログ表示。選択された各行を _list に積み(Id/Name)、1 件以上あれば true を返す/// </summary>
	public bool Execute()
	{
		_list.Clear();
		// When the dialog is not confirmed, false is returned and _list stays empty.
		if (!Execute(DialogButtons.dbSelect)) {
			return false;
		}
		var node = ResultsGrid.GetFirst();
		while (node != null)
		{
			if ((node.States & TreeGridNodeStates.nsSelected) != 0)
			{
				if (node.GetData() is FilterResult data)
				{
					// Column 0 becomes Id and column 1 becomes Name. A missing column gives "".
					_list.Add((Convert.ToString(data.Values.Length > 0 ? data.Values[0] : null) ?? "",
						Convert.ToString(data.Values.Length > 1 ? data.Values[1] : null) ?? ""));
				}
			}
		    node = node.NextSibling;
		}
		return _list.Count > 0;
	}

	/// <summary>
	/// A subclass must call this before WireFilterDialog, because it creates ResultsGrid and
	/// FilterFrame_.
	/// </summary>
	protected void BuildControls()
    {
        BuildFooter();

        SuspendLayout();
        ClientSize = new Size(489, 511);
        Text = Term.Filter2;
        FormBorderStyle = FormBorderStyle.FixedDialog;
        StartPosition = FormStartPosition.CenterParent;
        KeyPreview = true;

        YesButton.Text = Command.Apply;
        NoButton.Visible = false;

        ClientPanel = new DPanel {
            Name = "ClientPanel"
        };
        ClientPanel.SetBounds(0, 0, 489, 463);
        ClientPanel.Dock = DockStyle.Fill;
        ClientPanel.Text = "ClientPanel";
        ClientPanel.TabIndex = 1;

        Splitter1 = new AcSplitter { Name = "Splitter1" };
        Splitter1.SetBounds(1, 292, 487, 8);
        Splitter1.Dock = DockStyle.Top;
        Splitter1.Height = 8;

        FilterFrame_ = new FilterFrame { Name = "FilterFrame" };
        FilterFrame_.SetBounds(1, 1, 487, 291);
        FilterFrame_.Dock = DockStyle.Fill;
        FilterFrame_.TabIndex = 0;

        ResultsGrid = new TreeGrid { Name = "ResultsGrid" };
        ResultsGrid.SetBounds(1, 300, 487, 162);
        ResultsGrid.Dock = DockStyle.Top;
        ResultsGrid.TabIndex = 1;
        
        ClientPanel.Controls.Add(FilterFrame_);
        ClientPanel.Controls.Add(Splitter1);
        ClientPanel.Controls.Add(ResultsGrid);

        Controls.Add(ClientPanel);
		FooterPanel.SendToBack();

		ResumeLayout(false);
    }
}
