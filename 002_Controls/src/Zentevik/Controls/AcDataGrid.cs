/*
 * Owner-drawn grid that paints a header strip of columns and a vertically scrolled list of rows,
 * each row carrying one opaque data object. Cell values are pulled through the OnGetValue
 * callback, which serves both display and sorting, and the draw events can take over painting of
 * cells, data and headers. Column positions, the scroll bar range and the hovered and pressed cell
 * are kept in fields that the add, delete and resize paths recompute. BeginUpdate and EndUpdate
 * nest through a counter that suppresses painting until the outermost EndUpdate. Mouse movement
 * tracks the cell under the cursor, and a left click released on a header cycles that column
 * through ascending, descending and no sort.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Zentevik.Controls {
    public class AcDataGrid : Control {
        #region Events
        public delegate void DrawCellEvent(object Sender, Graphics Graphics, int Col, int Row, object Data, Rectangle Rect);
        public delegate void DrawDataEvent(object Sender, Graphics Graphics, int Col, int Row, object Data, Rectangle Rect);
        public delegate void DrawHeaderEvent(
            object Sender,
            Graphics Graphics,
            int Col,
            DataGridColumn DataGridColumn,
            Rectangle Rect
        );
        /// <summary>
        /// The handler receives a column index and a row's data object and writes the cell value
        /// into dataValue; Compare passes the sort column and DrawData passes the column being
        /// painted.
        /// </summary>
        public delegate void GetValueEvent(AcDataGrid Grid, int Index, object Data, ref Object dataValue);
        #endregion
        #region Fields
        /// <summary>
        /// Column and row of the header or cell pressed with the left button; Y is -1 for a header
        /// and (-1,-1) means nothing is pressed.
        /// </summary>
        private Point FClicked;
        private readonly List<DataGridColumn> FColumns;
        private int FDataSize;
        private int FDefaultColWidth;
        private int FDefaultRowHeight;
        /// <summary>
        /// Column and row under the mouse, filled by OnMouseMove; Y stays -1 while the pointer is
        /// over the header strip.
        /// </summary>
        private Point FFocused;
        private int FHeaderHeight;
        private int FIconSize;
        private readonly List<DataGridRow> FRows;
        private int FSortIndex;
        /// <summary>
        /// Nesting depth of BeginUpdate calls; painting is skipped while it is above zero.
        /// </summary>
        private int FUpdateCount;
        private readonly VScrollBar FVertScrollBar;
        #endregion
        #region GDI
        /// <summary>
        /// Holds the Graphics of the paint currently in progress, so the Draw helpers only work
        /// while called from OnPaint.
        /// </summary>
        private Graphics Canvas;
        #endregion
        #region Costructor
        public AcDataGrid() {
            SetStyle(
                ControlStyles.AllPaintingInWmPaint |
                ControlStyles.StandardDoubleClick |
                ControlStyles.Opaque |
                ControlStyles.UserPaint,
                true
            );
            FColumns = [];
            FDefaultColWidth = 100;
            FHeaderHeight = 36;
            FDefaultRowHeight = 36;
            FRows = [];
            FDataSize = 0;
            FIconSize = 6;
            FFocused = new Point(-1, -1);
            FClicked = new Point(-1, -1);
            FSortIndex = -1;
            DoubleBuffered = true;

            FVertScrollBar = new VScrollBar() {
                Dock = DockStyle.Right
            };
            FVertScrollBar.ValueChanged += VertScrollChange;
            Controls.Add(FVertScrollBar);
        }
        #endregion
        #region Events
        public event DrawCellEvent OnDrawCell;
        public event DrawDataEvent OnDrawData;
        public event DrawHeaderEvent OnDrawHeader;
        public event GetValueEvent OnGetValue;
        #endregion
        #region Methouds
        /// <summary>
        /// Each row is wrapped with its data; when DataSize is positive and no data is given, the
        /// row gets a zero-filled byte buffer of that size.
        /// </summary>
        public DataGridRow AddRow(object Data = null) {
            BeginUpdate();
            try {
                var
                    DataGridRow = new DataGridRow();

                if (FDataSize > 0) {
                    if (Data != null) {
                        DataGridRow.Data = Data;
                    } else {
                        // A new byte array is zero-filled, so the row starts with all bytes zero.
                        DataGridRow.Data = new Byte[FDataSize];
                    }
                } else {
                    DataGridRow.Data = Data;
                }

                FRows.Add(DataGridRow);

                Invalidate();
                UpdateScrollBars();
                return DataGridRow;
            } finally {
                // Invalidate above is only effective after this EndUpdate brings the counter back
                // to zero, which then repaints and resizes the scroll bar once.
                EndUpdate();
            }
        }

        /// <summary>
        /// A Width of zero or less falls back to DefaultColWidth at the time of the call.
        /// </summary>
        public DataGridColumn AddColumn(
            string Title,
            int Width = 0,
            HorizontalAlignment Alignment = HorizontalAlignment.Left
        ) {
            BeginUpdate();
            try {
                var DataGridColumn = new DataGridColumn {
                    Title = Title,
                    Alignment = Alignment
                };
                if (Width > 0) {
                    DataGridColumn.Width = Width;
                } else {
                    DataGridColumn.Width = FDefaultColWidth;
                }
                FColumns.Add(DataGridColumn);
                if (FColumns.Count > 1) {
                    DataGridColumn.Left = FColumns[^2].Left + FColumns[^2].Width;
                }
                // Recomputes every column's Left from the widths, which makes the single
                // assignment above redundant but harmless.
                UpdateColumnPositions();
                return DataGridColumn;
            } finally {
                EndUpdate();
            }
        }

        /// <summary>
        /// Orders rows by the value OnGetValue returns for the sort column; without a handler or a
        /// sort column every pair compares equal. Null values sort before non-null ones in
        /// ascending order, and the sign flip for descending moves them to the end.
        /// </summary>
        private int Compare(DataGridRow Left, DataGridRow Right) {
            int
                Result = 0;

            if (OnGetValue == null || FSortIndex < 0) {
                return 0;
            }
            object? leftValue = null;
            object? rightValue = null;
            OnGetValue.Invoke(this, FSortIndex, Left.Data, ref leftValue);
            OnGetValue.Invoke(this, FSortIndex, Right.Data, ref rightValue);

            if (leftValue == null && rightValue != null) {
                Result = -1;
            } else if (leftValue != null && rightValue == null) {
                Result = 1;
            } else if (leftValue == null && rightValue == null) {
                Result = 0;
            } else {
                // Math.Sign narrows the comparer result to -1, 0 or 1 so that the descending flip
                // below is a plain negation.
                Result = Math.Sign(Comparer<object>.Default.Compare(leftValue, rightValue));
            }
            if (FColumns[FSortIndex].SortDirection == SortDirection.sdDescending) {
                Result *= -1;
            }
            return Result;
        }

        /// <summary>
        /// Triangle outlines in unit coordinates scaled by DrawIcon; with screen Y growing
        /// downward, index 0 points up for ascending and index 1 points down for descending.
        /// </summary>
        private static readonly PointF[][] DataGridIcons = [
            [
                new PointF(-1, 1),
                new PointF(1, 1),
                new PointF(0, -1)
            ],
            [
                new PointF(-1, -1),
                new PointF(0, 1),
                new PointF(1, -1)
            ]
        ];

        /// <summary>
        /// Indexes outside the row list are ignored rather than raising an exception.
        /// </summary>
        public void DeleteRow(int Index) {
            if (Index >= 0 && Index < FRows.Count) {
                FRows.RemoveAt(Index);
                Invalidate();
                UpdateScrollBars();
            }
        }

        public void DeleteColumn(int Index) {
            if (Index >= 0 && Index < FColumns.Count) {
                FColumns.RemoveAt(Index);
                UpdateColumnPositions();
                Invalidate();
            }
        }

        public DataGridColumn Columns(int Index) {
            return FColumns[Index];
        }
        public DataGridRow? First => FRows.Count > 0 ? FRows[0] : null;
        /// <summary>
        /// Walks the rows by looking the given row up in the list, so each call costs a linear
        /// search.
        /// </summary>
        public DataGridRow? Next(DataGridRow DataGridRow) {
            int
                Index = FRows.IndexOf(DataGridRow);

            if (Index < FRows.Count - 1) {
                return FRows[Index + 1];
            }
            return null;
        }

        /// <summary>
        /// Every row has the same height; Index is not used.
        /// </summary>
        public int RowHeight(int Index) {
            return FDefaultRowHeight;
        }
        #endregion
        #region Properties
        /// <summary>
        /// Size of the whole grid as if every column had DefaultColWidth and every row were shown;
        /// only its height is used, for the scroll range.
        /// </summary>
        private Rectangle TotalGridRect => new Rectangle(0, 0, FColumns.Count * DefaultColWidth, DefaultRowHeight * FRows.Count);
        /// <summary>
        /// The client area below the header strip, where data rows are drawn.
        /// </summary>
        private Rectangle GridRect => Rectangle.FromLTRB(0, FHeaderHeight, ClientRectangle.Right, ClientRectangle.Bottom);
        /// <summary>
        /// The scroll bar value is in pixels, so integer division gives the row at the top; e.g. a
        /// value of 80 with 36-pixel rows starts at row 2, and rows are always drawn aligned to the
        /// header without a partial offset.
        /// </summary>
        private int FirstVisibleRow => FVertScrollBar.Value / FDefaultRowHeight;
        /// <summary>
        /// Adds the number of whole rows that fit in the client height and clamps to the last row,
        /// so with no rows it is -1 and the paint loop draws nothing.
        /// </summary>
        private int LastVisibleRow {
            get {
                int
                    Result = FirstVisibleRow + ClientSize.Height / FDefaultRowHeight;

                if (Result > FRows.Count - 1) {
                    Result = FRows.Count - 1;
                }
                return Result;
            }
        }
        public int DefaultRowHeight {
            get {
                return FDefaultRowHeight;
            }
            set {
                if (FDefaultRowHeight != value) {
                    FDefaultRowHeight = value;
                    Invalidate();
                    UpdateScrollBars();
                }
            }
        }

        public int DefaultColWidth{
            get { return FDefaultColWidth; }
            set { FDefaultColWidth = value; }
        }

        /// <summary>
        /// Changing the size resizes existing byte buffers, truncating or zero-padding them, and
        /// gives null rows a new buffer; rows holding any other object are left alone.
        /// </summary>
        public int DataSize {
            get { return FDataSize; }
            set {
                if (FDataSize != value) {
                    FDataSize = value;
                    foreach (var row in FRows) {
                        if (row.Data is Byte[] data) {
                            Array.Resize(ref data, FDataSize);
                            row.Data = data;
                        } else if (row.Data == null) {
                            row.Data = new Byte[FDataSize];
                        }
                    }
                }
            }
        }
        public int SortIndex {
            get { return FSortIndex; }
            set { FSortIndex = value; }
        }
        #endregion
        #region Private
        private void VertScrollChange(object? Sender, EventArgs e) {
            Invalidate();
        }

        private void UpdateColumnPositions() {
            int
                Left = 0;

            for (int Index = 0; Index < FColumns.Count; Index++) {
                FColumns[Index].Left = Left;
                Left += FColumns[Index].Width;
            }
        }

        /// <summary>
        /// Sets the scroll range so the scroll bar value is the pixel offset of the rows. For 20
        /// rows of 36 pixels (720) and a 264-pixel grid area, MaxOffset is 456; when all rows fit,
        /// the range collapses to zero.
        /// </summary>
        private void UpdateScrollBars() {
            int
                Minimum = 0,
                MaxOffset = Math.Max(Minimum, TotalGridRect.Height - GridRect.Height);

            if (MaxOffset <= 0) {
                FVertScrollBar.LargeChange = 1;
                FVertScrollBar.Minimum = 0;
                FVertScrollBar.Maximum = 0;
                FVertScrollBar.Value = 0;
                return;
            }
            int
                Position = 0,
                Value = Math.Min(FVertScrollBar.Value, MaxOffset),
                Thump = SystemInformation.VerticalScrollBarThumbHeight,
                LargeChange = Math.Max(Thump, (GridRect.Height - 2 * SystemInformation.VerticalScrollBarArrowHeight) / (MaxOffset + 1));

            FVertScrollBar.Minimum = Position;
            FVertScrollBar.LargeChange = LargeChange;
            // A WinForms scroll bar can only reach Maximum - LargeChange + 1, so adding
            // LargeChange - 1 makes the largest reachable value exactly MaxOffset.
            FVertScrollBar.Maximum = MaxOffset + LargeChange - 1;
            // Value was clamped to MaxOffset above, so a grid that shrank keeps a valid position.
            FVertScrollBar.Value = Value;
        }

        public void BeginUpdate() {
            FUpdateCount++;
        }

        /// <summary>
        /// Calls must pair with BeginUpdate; only the outermost EndUpdate repaints and refreshes
        /// the scroll bar.
        /// </summary>
        public void EndUpdate() {
            FUpdateCount--;
            if (FUpdateCount == 0) {
                Invalidate();
                UpdateScrollBars();
            }
        }
        #endregion
        #region Override
        /// <summary>
        /// The control is Opaque, so the whole client area is filled gray first; headers are then
        /// painted at fixed positions and only the visible rows below them.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e) {
            if (FUpdateCount > 0) {
                return;
            }
            Canvas = e.Graphics;
            var
                Rect = ClientRectangle;

            Canvas.FillRectangle(Brushes.Gray, Rect);

            // Header
            for (int ColIndex = 0; ColIndex < FColumns.Count; ColIndex++) {
                var
                    Column = FColumns[ColIndex];

                Rect = new Rectangle(FColumns[ColIndex].Left, 0, Column.Width, FHeaderHeight - 1);
                DrawHeader(ColIndex, Column, Rect);
            }
            //Data
            for (int RowIndex = FirstVisibleRow; RowIndex <= LastVisibleRow; RowIndex++) {
                var
                    Row = FRows[RowIndex];

                for (int ColIndex = 0; ColIndex < FColumns.Count; ColIndex++) {
                    // A cell's top is the header height plus its offset from the first visible
                    // row; the height is one pixel short so the cell's bottom border line shows
                    // between rows.
                    Rect = new Rectangle(
                        FColumns[ColIndex].Left,
                        FHeaderHeight + (RowIndex - FirstVisibleRow) * FDefaultRowHeight,
                        FColumns[ColIndex].Width,
                        FDefaultRowHeight - 1
                    );
                    DrawCell(ColIndex, RowIndex, Row.Data, Rect);
                    // The data area is inset 6 by 3 pixels from the cell; DrawText insets a
                    // further 4 by 2, so a 100 by 35 cell leaves 80 by 25 for text.
                    Rect.Inflate(-6, -3);
                    DrawData(ColIndex, RowIndex, Row.Data, Rect);
                }
            }
        }

        /// <summary>
        /// The OnDrawCell handler fully replaces the default fill, which highlights the hovered
        /// cell and draws left and bottom grid lines.
        /// </summary>
        protected void DrawCell(int Col, int Row, object Data, Rectangle Rect) {
            if (OnDrawCell != null) {
                OnDrawCell.Invoke(this, Canvas, Col, Row, Data, Rect);
            } else {
                Color
                    Color;

                if (Col == FFocused.X && Row == FFocused.Y) {
                    Color = AcStyle.StyleColor(SystemColors.HotTrack);
                } else {
                    Color = AcStyle.StyleColor(SystemColors.Window);
                }

                using (var brush = new SolidBrush(Color)) {
                    Canvas.FillRectangle(brush, Rect);
                }
                Canvas.DrawLine(Pens.Silver, Rect.Left, Rect.Top, Rect.Left, Rect.Bottom);
                Canvas.DrawLine(Pens.Silver, Rect.Left, Rect.Bottom, Rect.Right, Rect.Bottom);
            }
        }

        /// <summary>
        /// Built-in text drawing runs only when OnGetValue is set, and OnDrawData is raised
        /// afterwards in either case so it can paint over the text.
        /// </summary>
        protected void DrawData(int Col, int Row, object Data, Rectangle Rect) {
            if (OnGetValue != null) {
                object? Value = null;

                OnGetValue(this, Col, Data, ref Value);

                // Integer, floating, string and DateTime values are formatted; null and every
                // other type show as N/A.
                string Res =
                    Value is int ||
                    Value is ushort ||
                    Value is short ||
                    Value is byte ||
                    Value is string ||
                    Value is double
                        ? Convert.ToString(Value) ?? ""
                        : Value is DateTime currentTime
                            ? currentTime.ToString("dd.MM.yyyy HH:mm:ss")
                            : "N/A";

                // An empty string from the handler draws nothing.
                if (Res != "") {
                    Color
                        FontColor;

                    if (Col == FFocused.X && Row == FFocused.Y) {
                        FontColor = AcStyle.StyleColor(SystemColors.HighlightText);
                    } else {
                        FontColor = AcStyle.StyleColor(SystemColors.WindowText);
                    }

                    DrawText(Res, Rect, FColumns[Col].Alignment, FontColor);
                }
            }
            OnDrawData?.Invoke(this, Canvas, Col, Row, Data, Rect);
        }

        /// <summary>
        /// Text is measured without padding and shifted right inside the inset rectangle; e.g.
        /// 30-pixel text in an 80-pixel area moves 50 pixels when right-aligned and 25 when
        /// centered. Text wider than the area stays left-aligned.
        /// </summary>
        protected void DrawText(string Text, Rectangle Rect, HorizontalAlignment Alignment, Color? FontColor = null) {
            Rect.Inflate(-4, -2);

            int
                Shift = 0;

            int
                TextWidth = TextRenderer.MeasureText(Canvas, Text, Font, Size.Empty, TextFormatFlags.NoPadding).Width;

            if (Alignment != HorizontalAlignment.Left && TextWidth < Rect.Width) {
                switch (Alignment) {
                    case HorizontalAlignment.Right:
                        Shift += Rect.Width - TextWidth;
                        break;
                    case HorizontalAlignment.Center:
                        Shift += (Rect.Width - TextWidth) / 2;
                        break;
                }
            }
            TextRenderer.DrawText(
                Canvas,
                Text,
                Font,
                new Point(Rect.Left + Shift, Rect.Top),
                FontColor ?? ForeColor,
                TextFormatFlags.NoPadding
            );
        }

        /// <summary>
        /// Draws the header as a button, pressed while this column's header is held, with a focus
        /// rectangle when hovered and a sort arrow when this column is the sort column.
        /// </summary>
        protected void DrawHeader(int Col, DataGridColumn DataGridColumn, Rectangle Rect) {
            if (OnDrawHeader != null) {
                OnDrawHeader(this, Canvas, Col, DataGridColumn, Rect);
                return;
            }
            bool
                Pushed = FClicked.X == Col && FClicked.Y == -1;

            ControlPaint.DrawButton(
                Canvas,
                Rect, Pushed ? ButtonState.Pushed : ButtonState.Normal
            );
            if (FFocused.X == Col && FFocused.Y == -1) {
                ControlPaint.DrawFocusRectangle(Canvas, Rect);
            }
            Rect.Inflate(-6, -3);
            if (FSortIndex == Col) {
                switch (DataGridColumn.SortDirection) {
                    case SortDirection.sdAscending:
                        DrawIcon(Rect, 0);
                        break;
                    case SortDirection.sdDescending:
                        DrawIcon(Rect, 1);
                        break;
                }
            }
            if (FSortIndex == Col && DataGridColumn.SortDirection != SortDirection.sdNone) {
                // Reserves the icon width plus a 6-pixel gap at the right so right-aligned or
                // centered titles do not run into the arrow.
                Rect.Width -= FIconSize + 6;
            }
            DrawText(
                DataGridColumn.Title,
                Rect,
                DataGridColumn.Alignment,
                AcStyle.StyleColor(SystemColors.ControlText)
            );
        }

        /// <summary>
        /// The arrow sits 2 pixels inside the right edge; its vertical center comes from the font's
        /// line height rather than from Rect, so it lines up with the header's first text line.
        /// </summary>
        protected void DrawIcon(Rectangle Rect, int Index) {
            var center = new PointF(
                Rect.Right - FIconSize / 2 - 2,
                (float)(TextRenderer.MeasureText("aAjJ", Font).Height / 2 + 3)
            );

            float
                IconSize = FIconSize / 2.0f;

            var
                Points = new Point[DataGridIcons[Index].Length];

            for (int Item = 0; Item < Points.Length; Item++) {
                Points[Item] = new Point(
                    (int)Math.Round(center.X + DataGridIcons[Index][Item].X * IconSize),
                    (int)Math.Round(center.Y + DataGridIcons[Index][Item].Y * IconSize)
                );
            }

            using (var brush = new SolidBrush(AcStyle.StyleColor(SystemColors.ControlText))) {
                Canvas.FillPolygon(brush, Points);
            }
        }

        /// <summary>
        /// The sort column and direction are stored before sorting, and sdNone only clears the
        /// arrow, leaving rows in their current order. List.Sort is not stable, so rows with equal
        /// values can change places.
        /// </summary>
        public void Sort(int Col, SortDirection Direction) {
            FSortIndex = Col;
            FColumns[Col].SortDirection = Direction;
            BeginUpdate();
            try {
                if (Direction != SortDirection.sdNone) {
                    FRows.Sort(Compare);
                }
            } finally {
                EndUpdate();
            }
        }
        #endregion
        #region Mouse Events
        protected override void OnMouseDown(MouseEventArgs e) {
            base.OnMouseDown(e);
            if (e.Button != MouseButtons.Left) {
                return;
            }
            // The pressed position is whatever cell or header OnMouseMove last recorded as
            // hovered.
            FClicked = FFocused;
            Invalidate();
        }

        protected override void OnMouseUp(MouseEventArgs e) {
            base.OnMouseUp(e);

            if (e.Button != MouseButtons.Left) {
                return;
            }

            // Only a press that started on a header changes the sort; the states cycle none,
            // ascending, descending and back to none.
            if (FClicked.Y < 0 && FClicked.X >= 0 && FClicked.X < FColumns.Count) {
                switch (FColumns[FClicked.X].SortDirection) {
                    case SortDirection.sdNone:
                        Sort(FClicked.X, SortDirection.sdAscending);
                        break;
                    case SortDirection.sdAscending:
                        Sort(FClicked.X, SortDirection.sdDescending);
                        break;
                    case SortDirection.sdDescending:
                        Sort(FClicked.X, SortDirection.sdNone);
                        break;
                }
            }
            // The pressed state is cleared after every left release so the header is redrawn
            // unpressed.
            FClicked = new Point(-1, -1);
            Invalidate();
        }

        protected override void OnMouseLeave(EventArgs e) {
            base.OnMouseLeave(e);
            FFocused = new Point(-1, -1);
            FClicked = FFocused;
            Invalidate();
        }

        protected override void OnMouseMove(MouseEventArgs e) {
            base.OnMouseMove(e);
            // Starts from no focus on each move; X stays -1 to the right of the last column.
            FFocused = new Point(-1, -1);

            for (int Index = 0; Index < FColumns.Count; Index++) {
                if (e.X >= FColumns[Index].Left && e.X < FColumns[Index].Left + FColumns[Index].Width) {
                    FFocused.X = Index;
                    break;
                }
            }
            if (e.Y >= FHeaderHeight) {
                // E.g. Y = 100 with a 36-pixel header and rows and the first visible row 2 gives
                // row 2 + 64 / 36 = 3; the result can be past the last row, which only matters for
                // equality checks when drawing.
                FFocused.Y = FirstVisibleRow + (e.Y - FHeaderHeight) / FDefaultRowHeight;
            }
            Invalidate();
        }
        #endregion
        #region Size
        protected override void OnSizeChanged(EventArgs e) {
            base.OnSizeChanged(e);
            // The scroll bar field is assigned in the constructor, so size changes raised before
            // that assignment are ignored.
            if (FVertScrollBar == null) {
                return;
            }
            Invalidate();
            UpdateColumnPositions();
            UpdateScrollBars();
        }
        #endregion
    }
}
