/*
 * Shows properties in a two-column grid with read-only names on the left and editable values on
 * the right, and opens a value for editing on a left click over it.
 */
using Zentevik.Controls;
using System;
using static Zentevik.Report.ReportUi;

namespace Zentevik.Report
{
    public class ReportInspector : TreeGrid
    {
        public ReportInspector()
        {
            GridType = AcGridType.gtInspector;
            NodeDataSize = IntPtr.Size;
            Options =   TreeGridOptions.toEdit;

            AddColumn("Eigenschaft", S(130), 0, AcControlOptions.coReadOnly);
            AddColumn("Wert", S(200), 0, AcControlOptions.None);

            AutoSizeColumn = 1;
        }

        protected override void OnMouseUp(System.Windows.Forms.MouseEventArgs e)
        {
            base.OnMouseUp(e);

            // Editing starts only if no editor is already open and the release falls on the
            // focused node's value column.
            if (e.Button == System.Windows.Forms.MouseButtons.Left
                && !IsEditing()
                && FocusedNode != null
                && GetNodeAt(e.X, e.Y) == FocusedNode
                && GetColumnAt(e.X) == 1)
            {
                EditNode(FocusedNode, 1);
            }
        }
    }
}
