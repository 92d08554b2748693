/*
 * Plain mutable record for one dispatch, holding its state, id, title, creation time and vendor.
 */
using System;

namespace DalreTec.Dispatches;

/// <summary>
/// 出荷データ
/// </summary>
public sealed class DispatchData
{
    public Base.DataStatus State;
    public string          Id        = "";
    public string          Title     = "";
    public DateTime        CreatedAt = DateTime.MinValue;
    public string          Vendor    = "";
}
