/*
 * Shows named filter fields in a two-column grid, lets the user edit their values, and turns the
 * values that are set into a SQL condition. Each grid node carries a FilterField. The grid
 * callbacks read and write its Value and keep the previous value in OldValue. When an edit changes
 * a value, or Reset runs, Apply rebuilds Filter by putting each value into the field's Sql at
 * ":p1" and joining the parts with AND, and then OnFilterChange is raised. UpdateList fills choice
 * lists either from a query or from name=id lines.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Zentevik;
using Zentevik.Connector;
using Zentevik.Controls;
using DalreTec.Base;

namespace DalreTec.Module {
 public class FilterFrame:BaseFrame {
  /// <summary>
  /// Holds the condition last built by Apply. It is empty until Apply runs, or when every field is
  /// empty.
  /// </summary>
  private string _filter = "";
  private int _moduleId;
  private readonly AcContextMenu FilterPopup = new AcContextMenu();
  private readonly AcMenuItem ResetItem = new AcMenuItem{Text = Base.Res.Term.Reset};
  internal TreeGrid FilterGrid;

  public FilterFrame() {
   BuildControls();
   FilterPopup.Items.Add(ResetItem);
   FilterGrid.ContextMenuStrip = FilterPopup;
   FilterGrid.Options = TreeGridOptions.toEdit;
   FilterGrid.AddColumn(Base.Res.Term.Filter2, 120, DX_DisplayFormat.dfText, 0 | AcControlOptions.coReadOnly);
   FilterGrid.AddColumn(Base.Res.Term.Value2, 120, DX_DisplayFormat.dfText, 0 | AcControlOptions.None);
   FilterGrid.OnEdited += Edited;
   FilterGrid.OnInspectNode += InspectNode;
   FilterGrid.OnGetComboItems += GetComboItems;
   FilterGrid.OnGetText += FilterGridGetText;
   FilterGrid.OnGetValue += FilterGridGetValue;
   FilterGrid.OnSetValue += FilterGridSetValue;
   ResetItem.Click += (_,_)=>Reset();
   Resize += (_,_)=>ResizeColumns();
  }

  public string Filter => _filter;
  public int ModuleId {get{return _moduleId;} set{_moduleId = value;}}
  public event EventHandler OnFilterChange;

  public FilterField AddField(string name, DX_DisplayFormat format, object defaultValue, bool readOnly = false) {
   // An empty name adds nothing and returns null. Any other name, including a duplicate, gets a
   // new top-level node, and GetField later returns the first match ignoring case.
   if(name == "") return null;
   // The try/finally keeps BeginUpdate and EndUpdate paired even if adding the node throws.
   FilterGrid.BeginUpdate();
   try {
    var field = new FilterField{
     Name = name,
     Format = format,
     Default = defaultValue,
     Value = defaultValue,
     OldValue = defaultValue
    };
    var node = FilterGrid.AddChild(null, field);
    // Read-only is kept only as the node's disabled state. The field itself has no such flag.
    if(readOnly) node.States |= TreeGridNodeStates.nsDisabled;
    return field;
   } finally {
    FilterGrid.EndUpdate();
   }
  }

  public FilterField GetField(string name) {
   foreach(var field in Fields()) {
    if(string.Equals(field.Name, name, StringComparison.OrdinalIgnoreCase)) return field;
   }
   return null;
  }

  public object GetValue(string name) {
   if(name == "") return null;
   return GetField(name)?.Value;
  }

  public void Reset() {
   foreach(var field in Fields()) {
    field.Value = field.Default;
    field.OldValue = field.Default;
   }
   FilterGrid.Invalidate();
   NotifyOwner();
  }

  public void UpdateList(FilterField field) {
   field.List.Clear();
   // A ListSql that starts with SELECT, ignoring leading spaces and case, is run as a query, with
   // column 0 as Id and column 1 as Name. Any other text is read line by line below.
   if(field.ListSql.TrimStart().StartsWith("SELECT", StringComparison.OrdinalIgnoreCase)) {
    foreach(DataRow row in Connector.OpenQuery(field.ListSql).Rows) {
     field.List.Add(new FilterListItem{
      Id = Convert.ToString(row[0]) ?? "",
      Name = Convert.ToString(row[1]) ?? ""
     });
    }
    return;
   }

   foreach(var item in field.ListSql.Split(new[]{"\r\n", "\n"}, StringSplitOptions.RemoveEmptyEntries)) {
    var index = item.IndexOf('=');
    // Text before the first '=' becomes the name and the rest becomes the id, so "Open=1" gives
    // Name "Open" and Id "1". Lines without '=' are skipped.
    if(index >= 0) field.List.Add(new FilterListItem{Name = item[..index], Id = item[(index + 1)..]});
   }
  }

  public void Apply() {
   _filter = "";
   foreach(var field in Fields()) {
    // Null, DBNull and empty-string values add no condition, and neither do dates equal to
    // DateTime.MinValue.
    if(field.Value is null or DBNull or "") continue;
    if(field.Format == DX_DisplayFormat.dfDate && IsNullDate(field.Value)) continue;
    var text = field.Sql.Replace(":p1", Zentevik.Connector.Connector.VarToSql(field.Value), StringComparison.OrdinalIgnoreCase);
    // With two set fields whose texts are a and b, Filter becomes "(a) AND (b)".
    if(_filter != "") _filter += " AND ";
    _filter += "(";
    _filter += text;
    _filter += ")";
   }
  }

  private static bool IsNullDate(object value) {
   return value is DateTime date && date == DateTime.MinValue;
  }

  private void NotifyOwner() {
   Apply();
   OnFilterChange?.Invoke(this, EventArgs.Empty);
  }

  private void Edited(TreeGrid sender, TreeGridNode node, int column) {
   if(node?.GetData() is not FilterField field) return;
   // FilterGridSetValue stores the prior value in OldValue before each write, so this skips
   // notifying when an edit left the value unchanged.
   if(Equals(field.OldValue, field.Value)) return;
   field.OldValue = field.Value;
   NotifyOwner();
  }

  private void InspectNode(TreeGrid sender, int column, ref DX_DisplayFormat format, ref bool useList) {
   // Format and list use come from the focused node, not from a passed node.
   if(sender.FocusedNode?.GetData() is not FilterField field) return;
   format = field.Format;
   useList = field.UseList;
  }

  private void GetComboItems(TreeGrid sender, object data, AcComboBox comboBox) {
   if(data is not FilterField field) return;
   comboBox.Items.Clear();
   for(var index = 0; index < field.List.Count; index++) {
    comboBox.Items.Add(field.List[index].Name + "=" + field.List[index].Id);
    // Items take the "Name=Id" form that UpdateList parses. The item whose Id equals the current
    // value, compared as strings, is preselected.
    if(field.List[index].Id == Convert.ToString(field.Value)) comboBox.ItemIndex = index;
   }
  }

  private void FilterGridGetText(TreeGrid sender, TreeGridNode node, int column, ref string cellText) {
   if(node.GetData() is not FilterField field) return;
   if(column == 0) {cellText = field.Name; return;}
   if(field.Value is null or DBNull) {cellText = ""; return;}
   if(field.Format == DX_DisplayFormat.dfDate) {
    cellText = IsNullDate(field.Value) ? "" : Convert.ToDateTime(field.Value).ToShortDateString();
    return;
   }
   // A list field shows the Name of the matching item. An id with no match shows empty text.
   if(field.UseList) {
    cellText = "";
    var id = Convert.ToString(field.Value) ?? "";
    var item = field.List.FirstOrDefault(i => i.Id == id);
    if(item != null) {cellText = item.Name; return;}
   } else {
    cellText = Convert.ToString(field.Value) ?? "";
   }
  }

  private void FilterGridGetValue(TreeGrid sender, int column, object nodeData, ref object value) {
   if(nodeData is not FilterField field) return;
   value = column switch {
    0 => field.Name,
    1 => field.Value,
    _ => null
   };
  }

  private void FilterGridSetValue(TreeGrid sender, int column, object nodeData, object value) {
   if(column != 1 || nodeData is not FilterField field) return;
   // Records the prior value so Edited can tell whether the edit changed anything.
   field.OldValue = field.Value;
   field.Value = value;
  }

  private void ResizeColumns() {
   if(FilterGrid.Columns.Count < 2) return;
   // Splits the client width minus 2 pixels. A width of 358 gives 178 to each column, and the
   // second column never goes below zero.
   var width = (ClientSize.Width - 2) / 2;
   FilterGrid.Columns[0].Width = width;
   FilterGrid.Columns[1].Width = Math.Max(ClientSize.Width - 2 - width, 0);
  }

  private IEnumerable<FilterField> Fields() {
   // Only top-level siblings are walked, which matches AddField adding every field with a null
   // parent.
   for(var node = FilterGrid.GetFirst(); node != null; node = node.NextSibling) {
    if(node.GetData() is FilterField field) yield return field;
   }
  }

  private void BuildControls() {
   AutoScaleDimensions = new SizeF(96F, 96F);
   AutoScaleMode = AutoScaleMode.Dpi;
   SuspendLayout();
   ClientSize = new Size(358, 383);
   FilterGrid = new TreeGrid{Name = "FilterGrid"};
   FilterGrid.SetBounds(0, 0, 358, 383);
   FilterGrid.Dock = DockStyle.Fill;
   FilterGrid.GridType = AcGridType.gtInspector;
   FilterGrid.TabIndex = 0;
   Controls.Add(FilterGrid);
   ResumeLayout(false);
  }
 }
}
