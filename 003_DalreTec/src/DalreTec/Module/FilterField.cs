/*
 * Holders for one search field in the filter frame: its SQL predicate, format, default, current
 * and previous value, plus choice items loaded when ListSql is set.
 */
using Zentevik.Connector;
using Zentevik.Controls;
using DalreTec.Base;
using static DalreTec.Base.Res;

namespace DalreTec.Module;

/// <summary>検索フィルタの入力欄。ListSql が指定されていれば選択リストを使う</summary>
public sealed class FilterField
{
	public string Name = "";
	public string Sql = "";
	public DX_DisplayFormat Format;
	public List<FilterListItem> List = [];
	public string ListSql = "";
	public object? Default;
	public object? Value;
	public object? OldValue;

    /// <summary>
    /// True whenever ListSql is not empty.
    /// </summary>
    public bool UseList => ListSql != "";
}

/// <summary>検索可能画面のフィルタ欄用リストデータ</summary>
public sealed class FilterListItem
{
	public string Id = "";
	public string Name = "";
}
