/*
 * Shows process areas, and optionally top-level stations, in a two-column tree grid, and filters
 * and highlights rows by text. Setting a connector rebuilds the columns and calls Load, which
 * queries areas, nests them under their parent areas and, when ShowStations is set, hangs stations
 * under their area. Each row carries a WorkData that the value callback turns into cell text.
 * Changing Filter runs a counting pass that marks matches and sums them up through area ancestors,
 * then a pass that hides rows whose count is zero.
 */
using Zentevik.Connector;
using Zentevik.Controls;
using DalreTec.Base;
using static DalreTec.Base.Res;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

namespace DalreTec.Works;

public class WorkFrame : BaseFrame {

   // construct ---------------------------------------------------------------
   public WorkFrame() {
      // The grid must exist before its events are subscribed, so the controls are built first.
      BuildControls();
      ProcessGrid.OnGetValue += ProcessGridGetValue;
      ProcessGrid.OnDrawText += ProcessGridDrawText;
   } // ctor

   protected override void SetConnector(Zentevik.Connector.Connector connector) {
      base.SetConnector(connector);
      // The grid is emptied even when the connector is cleared, so no rows from an earlier
      // connection remain; columns and rows are rebuilt only for a non-null connector.
      ProcessGrid.Clear();
      ProcessGrid.Columns.Clear();
      if (connector == null) return;
      ProcessGrid.Options = TreeGridOptions.toGridLines
                          | TreeGridOptions.toHeader;
      // Column 0 receives the combined number and name text and column 1 the revision, as
      // ProcessGridGetValue expects.
      ProcessGrid.AddColumn(Term.Description2, 480);
      ProcessGrid.AddColumn(Term.Revision, 80);
      Load();
   } // SetConnector

   public bool ShowStations {
      get => _showStations;
      set {
         // Only a real change reloads from the database.
         if (value == _showStations) return;
         _showStations = value;
         Load();
      }
   }

   public string Filter {
      get => _filter;
      set {
         // A change in case alone does not refilter, because matching lowercases both sides;
         // filtering works on the rows already loaded and does not query again.
         if (value.ToLowerInvariant() == _filter.ToLowerInvariant()) return;
         _filter = value;
         FilterData();
      }
   }

   /// <summary>
   /// The finally makes EndUpdate run even if a query throws.
   /// </summary>
   public void Load() {
      ProcessGrid.BeginUpdate();
      try {
         LoadNodes();
      } finally {
         ProcessGrid.EndUpdate();
      }
   }

   private void LoadNodes() {
      ProcessGrid.Clear();
      if (Connector == null) return;

      // areaMap lets nesting and station placement find an area node by its id.
      var areaMap = new Dictionary<int, TreeGridNode>();
      var stationMap = new Dictionary<int, TreeGridNode>();

      ProcessGrid.BeginUpdate();
      try {
         DataTable res = Connector.OpenQuery(
            "SELECT process_nodes.id, process_nodes.parent_id, process_nodes.no, process_nodes.name " +
            "FROM process_nodes " +
            "ORDER BY name;"
         );
         // Every area is added at top level first and nested afterwards, so a child that sorts by
         // name before its parent still finds it.
         foreach (DataRow dr in res.Rows) {
            var id = Pv.Int(dr["id"]);
            areaMap[id] = InsertData(null, StationNodeType.ntArea, id, Pv.Int(dr["parent_id"]),
               DataStatus.dsOpened, Pv.Str(dr["no"]), "", Pv.Str(dr["name"]), false);
         }

         foreach (TreeGridNode area in areaMap.Values) {
            WorkData data = DataOf(area);
            // A parent id of 0, or one that is not among the loaded areas, leaves the area at top
            // level; for example, area 7 with parent_id 3 becomes the last child of area 3.
            if (data.ParentId == 0 || !areaMap.TryGetValue(data.ParentId, out TreeGridNode parent)) continue;
            ProcessGrid.MoveTo(area, parent, TreeGridAttachMode.amLastChild);
         }

         if (ShowStations) {
            // A failing station query is shown in a dialog instead of being propagated, and the
            // areas already loaded stay in place.
            try {
               DataTable rp = Connector.OpenQuery(
                  "SELECT id, node_id, parent_id, status, permission_date, no, revision, name " +
                  "FROM processes WHERE (parent_id = 0) " +
                  "ORDER BY no;"
               );
               foreach (DataRow dr in rp.Rows) {
                  // A station whose node_id matches no area is added at top level.
                  TreeGridNode parent = areaMap.TryGetValue(Pv.Int(dr["node_id"]), out TreeGridNode area2) ? area2 : null;
                  var id = Pv.Int(dr["id"]);
                  var pid = Pv.Int(dr["parent_id"]);
                  // The WHERE clause keeps only rows with parent_id = 0, so each row here becomes
                  // ntStation.
                  var nodeType = pid == 0 ? StationNodeType.ntStation : StationNodeType.ntRevision;
                  stationMap[id] = InsertData(parent, nodeType, id, pid,
                     (DataStatus)Pv.Int(dr["status"]), Pv.Str(dr["no"]), Pv.Str(dr["revision"]), Pv.Str(dr["name"]), false);
               }
            } catch (Exception ex) {
               Dialogs.DX_ShowError(string.Format(DalreTec.Base.Res.Message.ErrorWhileAssigningParentsTo, ex.Message));
            }
         }
      } finally {
         ProcessGrid.EndUpdate();
      }
   } // LoadNodes

   /// <summary>
   /// Each row gets a new WorkData with Counter 0, attached as the node's data; every caller here
   /// passes focused as false.
   /// </summary>
   private TreeGridNode InsertData(TreeGridNode parent, StationNodeType nodeType, int id, int parentId,
                                  DataStatus status, string no, string rev, string name, bool focused) {
      var data = new WorkData {
         NodeType = nodeType, Id = id, ParentId = parentId, State = status,
         Nr = no, Revision = rev, Description = name
      };
      TreeGridNode node = ProcessGrid.AddChild(parent, data);
      if (focused) {
         ProcessGrid.FocusedNode = node;
         ProcessGrid.SetSelected(node, true);
      }
      return node;
   }

   /// <summary>
   /// Gives null for a null node and for a node whose data is not a WorkData.
   /// </summary>
   private WorkData DataOf(TreeGridNode node) => node == null ? null : ProcessGrid.GetNodeData(node) as WorkData;

   /// <summary>
   /// Does nothing for an id that is not found or not positive, and expands only the direct parent,
   /// not higher ancestors.
   /// </summary>
   public void FocusNodeById(int id) {
      TreeGridNode node = FindNodeById(id);
      if (node == null) return;
      ProcessGrid.FocusedNode = node;
      ProcessGrid.SetSelected(node, true);
      if (node.Parent != null) ProcessGrid.SetExpanded(node.Parent, true);
   }

   /// <summary>
   /// Walks the whole grid in GetNext order and returns the first node whose data has the id, which
   /// may be an area or a station.
   /// </summary>
   private TreeGridNode FindNodeById(int id) {
      if (id <= 0) return null;
      TreeGridNode node = ProcessGrid.GetFirst();
      while (node != null) {
         WorkData data = DataOf(node);
         if (data?.Id == id) return node;
         node = ProcessGrid.GetNext(node);
      }
      return null;
   }

   /// <summary>
   /// Counting must finish before toggling, because visibility reads the totals that counting
   /// builds.
   /// </summary>
   private void FilterData() {
      CountNodes(ProcessGrid.GetFirst(), _filter.ToLowerInvariant());
      ToggleNodes(ProcessGrid.GetFirst());
      ProcessGrid.Invalidate();
   }

   private void CountNodes(TreeGridNode node, string filter) {
      while (node != null) {
         WorkData data = DataOf(node);
         if (data != null) {
            // An empty filter matches every row, so each row gets Counter 1 and stays visible.
            bool match = filter == "" || data.Nr.ToLowerInvariant().Contains(filter) || data.Description.ToLowerInvariant().Contains(filter);
            data.Counter = match ? 1 : 0;
            // The match is added to each consecutive area ancestor; for example, with filter
            // "pump" and area A holding area B holding station "Pump 1", the station gets 1, B 0+1
            // and A 0+1.
            TreeGridNode p = node.Parent;
            while (p != null && p != ProcessGrid.RootNode && DataOf(p)?.NodeType == StationNodeType.ntArea) {
               DataOf(p).Counter += data.Counter;
               p = p.Parent;
            }
            if (data.NodeType == StationNodeType.ntArea) {
               ProcessGrid.SetExpanded(node, filter != "");
               // Recursion goes only into areas, and a parent is handled before its children, so
               // its Counter is reset before they add to it.
               CountNodes(ProcessGrid.GetFirstChild(node), filter);
            }
         }
         node = node.NextSibling;
      }
   }

   private void ToggleNodes(TreeGridNode node) {
      while (node != null) {
         WorkData data = DataOf(node);
         if (data != null) {
            // A count of zero hides the row, and an area with no match in itself or below is
            // hidden with its subtree.
            ProcessGrid.SetIsVisible(node, data.Counter > 0);
            if (data.NodeType == StationNodeType.ntArea) {
               // With an empty filter every count is at least 1, so every area ends up expanded.
               if (data.Counter > 0) ProcessGrid.SetExpanded(node, true);
               ToggleNodes(ProcessGrid.GetFirstChild(node));
            }
         }
         node = node.NextSibling;
      }
   }

   private void ProcessGridGetValue(TreeGrid sender, int column, object nodeData, ref object value) {
      var data = nodeData as WorkData;
      if (data == null) {
         value = "";
         return;
      }
      switch (column) {
         case 0:
            // Areas show their name alone and other rows show "number - name", for example "P12 -
            // Press"; a row without WorkData shows blanks.
            value = data.NodeType == StationNodeType.ntArea ? data.Description : data.Nr + " - " + data.Description;
            break;
         case 1:
            value = data.Revision;
            break;
         default:
            value = "";
            break;
      }
   }

   private void ProcessGridDrawText(TreeGrid sender, Graphics canvas, TreeGridNode node, int column, string text, Rectangle cellRect, ref bool defaultDraw) {
      defaultDraw = true;
      // defaultDraw is set to true on every path, and a highlight is added only when the filter
      // occurs in the cell text.
      if (_filter == "") return;
      var textL = text.ToLowerInvariant();
      var filterL = _filter.ToLowerInvariant();
      // Only the first case-insensitive occurrence is marked, using an index into the lowercased
      // text.
      var idx = textL.IndexOf(filterL, StringComparison.Ordinal);
      if (idx < 0) return;

      // For the text "P12 - Pump" and the filter "pu", idx is 6, so the yellow box starts after
      // the measured width of "P12 - " and is as wide as "Pu" in the grid font.
      var leftWidth = TextRenderer.MeasureText(text.Substring(0, idx), sender.Font).Width;
      var matchWidth = TextRenderer.MeasureText(text.Substring(idx, _filter.Length), sender.Font).Width;
      canvas.FillRectangle(Brushes.Yellow, cellRect.Left + leftWidth, cellRect.Top + 1, matchWidth, cellRect.Height - 1);
   }

   // designer ----------------------------------------------------------------
   internal ImageList ProcessImages;
   internal TreeGrid  ProcessGrid;

   private void BuildControls() {
      // DPI scaling from a 96 base lets the 440x494 design size scale with the screen; layout is
      // suspended while the grid is added.
      AutoScaleDimensions = new SizeF(96, 96);
      AutoScaleMode = AutoScaleMode.Dpi;
      SuspendLayout();
      ClientSize = new Size(440, 494);
      ProcessImages = ImageLists.Load("dalretec.processes.dataframe.ProcessImages");
      ProcessGrid = new TreeGrid {
         Name = "ProcessGrid",
         Bounds = new Rectangle(0, 0, 440, 494),
         Dock = DockStyle.Fill,
         Images = ProcessImages,
         TabIndex = 0
      };
      Controls.Add(ProcessGrid);
      ResumeLayout(false);
   } // BuildControls

   // members -----------------------------------------------------------------
   private bool _showStations;
   /// <summary>
   /// Starts empty rather than null, because the setter and the highlight code lowercase it and
   /// compare it with "".
   /// </summary>
   private string _filter = "";
} // class WorkFrame
