/*
 * Plots the rows of a bound AcDataSource as chart series. Each series takes its Y values from its
 * DataField column, and X comes from the XField column or, when there is none, from the running
 * row number. Changes on the source, to the series or to XField all go through ScheduleReload,
 * which merges them into one deferred Reload posted with BeginInvoke. If the window handle does
 * not exist yet, the request stays pending in FReloadPending and OnHandleCreated posts it later.
 * FLoading blocks scheduling while Reload walks the rows, so events raised during that walk cannot
 * queue another reload.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace Zentevik.Controls
{
    public class AcDBChart : AcCustomChart
    {
        /// <summary>
        /// Name of the X column. When it is empty, rows are numbered 1, 2, 3 in binding order.
        /// </summary>
        private string FXField = "";
        private AcDataSource FDataSource;
        /// <summary>
        /// True only while Reload enumerates rows. Both Reload and ScheduleReload return early
        /// while it is set.
        /// </summary>
        private bool FLoading;
        /// <summary>
        /// Set when a reload has been requested and has not run yet. It merges a burst of change
        /// events into a single reload.
        /// </summary>
        private bool FReloadPending;

        /// <summary>
        /// An empty AColor, which is the default, leaves whatever color the new series already has.
        /// </summary>
        public AcChartSeries AddSeries(String ADataField, String ACaption = "", Color AColor = default(Color))
        {
            AcChartSeries s = FSeries.Add();
            s.DataField = ADataField;
            s.Caption = ACaption;
            if (!AColor.IsEmpty) s.Color = AColor;
            return s;
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            // A reload requested before the handle existed could not be posted, so it is posted
            // now.
            if (FReloadPending) BeginInvoke(new Action(UMReload));
        }

        protected override void Dispose(bool disposing)
        {
            // Clearing DataSource unsubscribes the three handlers, so the source no longer holds
            // this control through them.
            if (disposing) DataSource = null;
            base.Dispose(disposing);
        }

        public AcDataSource DataSource
        {
            get { return FDataSource; }
            set
            {
                // Handlers are detached from the old source before they are attached to the new
                // one. Assigning the same source twice therefore still leaves one subscription of
                // each.
                if (FDataSource != null)
                {
                    FDataSource.DataChange -= SourceDataChange;
                    FDataSource.StateChange -= SourceStateChange;
                    FDataSource.Binding.ListChanged -= SourceListChanged;
                }
                FDataSource = value;
                if (FDataSource != null)
                {
                    FDataSource.DataChange += SourceDataChange;
                    FDataSource.StateChange += SourceStateChange;
                    FDataSource.Binding.ListChanged += SourceListChanged;
                }
                ScheduleReload();
            }
        }

        private void SourceDataChange(object sender, AcField field)
        {
            ScheduleReload();
        }

        private void SourceStateChange(object sender, EventArgs e)
        {
            ScheduleReload();
        }

        private void SourceListChanged(object sender, ListChangedEventArgs e)
        {
            ScheduleReload();
        }

        public void Reload()
        {
            // Cleared first, so a queued UMReload that arrives after a direct call does nothing.
            FReloadPending = false;
            if (FLoading) return;
            AcDataSource src = FDataSource;
            // In any source state other than inactive or browse, the reload is dropped and the old
            // points stay on screen. FReloadPending is already false, so only the next change
            // notification triggers another attempt.
            if (src != null && src.State != AcDataState.dsInactive && src.State != AcDataState.dsBrowse) return;
            for (int i = 0; i < FSeries.Count; i++)
            {
                FSeries[i].FPoints = Array.Empty<AcChartPoint>();
                FSeries[i].FCount = 0;
            }
            // With no source, an inactive source or no table, the series stay empty and only a
            // repaint is requested.
            if (src == null || src.State == AcDataState.dsInactive || src.Table == null)
            {
                Invalidate();
                return;
            }
            DataColumn xColumn = null;
            // Names not found in the table are ignored. An unknown XField falls back to row
            // numbers, and a series with an unknown DataField gets no points.
            if (FXField != "" && src.Table.Columns.Contains(FXField)) xColumn = src.Table.Columns[FXField];
            DataColumn[] columns = new DataColumn[FSeries.Count];
            for (int i = 0; i < columns.Length; i++)
            {
                if (FSeries[i].DataField != "" && src.Table.Columns.Contains(FSeries[i].DataField)) columns[i] = src.Table.Columns[FSeries[i].DataField];
                else columns[i] = null;
            }
            FLoading = true;
            try
            {
                int index = 0;
                foreach (object item in src.Binding)
                {
                    if (item is DataRowView row)
                    {
                        // index counts every DataRowView, including rows skipped below, so a
                        // row-number X matches the row's position in the binding.
                        index++;
                        double x = index;
                        String xText = "";
                        if (xColumn != null)
                        {
                            if (IsNumeric(xColumn.DataType))
                            {
                                // A null numeric X drops the whole row from all series.
                                if (row[xColumn.ColumnName] == DBNull.Value) continue;
                                x = Convert.ToDouble(row[xColumn.ColumnName]);
                            }
                            else
                            {
                                object value = row[xColumn.ColumnName];
                                // Non-numeric X keeps the row number as the position and passes
                                // the text on as the point's label. Dates are shown as short date
                                // strings.
                                xText = value is DateTime d ? d.ToShortDateString() : Convert.ToString(value, CultureInfo.CurrentCulture) ?? "";
                            }
                        }
                        for (int i = 0; i < columns.Length; i++)
                        {
                            DataColumn column = columns[i];
                            // A null cell skips only that series' point for this row.
                            if (column == null || row[column.ColumnName] == DBNull.Value) continue;
                            // Text values are parsed with the current culture; for example, "3,5"
                            // under a comma-decimal culture becomes 3.5. Text that does not parse
                            // adds no point.
                            if (IsNumeric(column.DataType))
                                FSeries[i].AddPoint(x, Convert.ToDouble(row[column.ColumnName]), xText, Color.Empty);
                            else if (double.TryParse(Convert.ToString(row[column.ColumnName]), System.Globalization.NumberStyles.Float, CultureInfo.CurrentCulture, out double parsed))
                                FSeries[i].AddPoint(x, parsed, xText, Color.Empty);
                        }
                    }
                }
            }
            finally
            {
                // Reset in finally, so an exception from a conversion does not leave the chart
                // refusing every later reload.
                FLoading = false;
            }
            Invalidate();
        }

        private static bool IsNumeric(Type t)
        {
            // Only these seven CLR types count as numeric. Other types, such as uint or bool, take
            // the text-parsing path in Reload.
            return t == typeof(int) || t == typeof(long) || t == typeof(short) || t == typeof(byte) || t == typeof(double) || t == typeof(float) || t == typeof(decimal);
        }

        private void ScheduleReload()
        {
            if (FLoading || FReloadPending || IsDisposed || Disposing) return;
            FReloadPending = true;
            // Without a handle, nothing is posted here. The pending flag is picked up later by
            // OnHandleCreated.
            if (IsHandleCreated) BeginInvoke(new Action(UMReload));
        }

        protected internal override void SeriesChanged()
        {
            base.SeriesChanged();
            ScheduleReload();
        }

        public string XField
        {
            get { return FXField; }
            set { FXField = value; ScheduleReload(); }
        }

        private void UMReload()
        {
            // Re-checks the flag because Reload may already have run after this call was queued.
            if (FReloadPending) Reload();
        }
    }
}
