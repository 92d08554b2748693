/*
 * Owner-drawn list of media entries: each grid row shows a 90x56 thumbnail on the left and up to
 * five text fields supplied by the OnGetText callback. Thumbnails load lazily: painting a row
 * whose data has no bitmap starts a background task that reads "<ImageId>.jpg" from the media path
 * and scales it, then hands it back on the UI thread and repaints the grid. Freeing a node
 * disposes its bitmap. Mouse movement enables a 500 ms timer, and when the pointer rests over the
 * thumbnail column, OnShowMediaHint receives the hovered entry's image id and screen position.
 * Setting Filter hides rows whose text fields do not contain the filter, ignoring case.
 */
namespace DalreTec.Module
{
    using System;
    using System.Drawing;
    using System.IO;
    using System.Threading.Tasks;
    using System.Windows.Forms;
    using Zentevik.Controls;
    using DalreTec.Base;
    using static DalreTec.Base.Res;
    using Message = DalreTec.Base.Res.Message;

    /// <summary>
    /// Per-node payload; ImageLoading stops a second load of the same node from starting while a
    /// task for it is still running.
    /// </summary>
    public class NiceViewData
    {
        public uint ImageId;
        public Bitmap Image;
        public bool ImageLoading;
    }

    public class NiceViewFrame : BaseFrame
    {
        private readonly Timer _niceViewTimer = new Timer { Interval = 500 };
        private string _filter = "";
        private Point _mousePos = Point.Empty;
        private Point _lastMousePos = Point.Empty;
        /// <summary>
        /// Set once a hint has been shown for the current resting position and cleared by any mouse
        /// move, so a hint is not shown again on every tick.
        /// </summary>
        private bool _hintActive;

        public Action<uint, Point> OnShowMediaHint;

        internal TreeGrid NiceViewGrid;

        public NiceViewFrame()
        {
            BuildControls();

            NiceViewGrid.NodeDataSize = 0;
            NiceViewGrid.OnDrawRow += NiceViewGridBeforeItemPaint;
            NiceViewGrid.OnFreeNode += NiceViewGridFreeNode;
            NiceViewGrid.MouseMove += NiceViewGridMouseMove;
            _niceViewTimer.Tick += NiceViewTimerTimer;
            // The timer starts off and is first enabled by a mouse move over the grid.
            _niceViewTimer.Enabled = false;
        }

        public event NiceViewGetTextEvent OnGetText;

        /// <summary>Get or set the filter.</summary>
        public string Filter
        {
            get => _filter;
            set => SetFilter(value);
        }

        public string MediaPath => SettingsFile?.MediaPath ?? "";

        private void NiceViewGridBeforeItemPaint(TreeGrid sender, Graphics canvas, TreeGridNode node, Rectangle itemRect, ref bool defaultDraw)
        {
            // Gives the colour for the focused row or the one for all other rows.
            Color Pick(Color on, Color off) => ReferenceEquals(sender.FocusedNode, node) ? on : off;

            // The handler paints the whole row itself, including background, thumbnail, text and
            // separator.
            defaultDraw = false;
            NiceViewData nodeData = node.GetData() as NiceViewData;

            bool selected = (node.States & TreeGridNodeStates.nsSelected) != 0;
            canvas.FillRectangle(selected ? SystemBrushes.Highlight : SystemBrushes.Window, itemRect);

            if (nodeData != null)
            {
                // After a failed load Image stays null and ImageLoading goes back to false, so
                // each later repaint of the row tries again.
                if (nodeData.Image is null)
                {
                    LoadImageAsync(nodeData);
                }
                else
                {
                    // The thumbnail sits 6 px in from the row corner, and the text column starts
                    // at x+104, to the right of the 90 px image.
                    canvas.DrawImage(nodeData.Image, itemRect.Left + 6, itemRect.Top + 6);
                }
            }

            if (OnGetText != null)
            {
                // y stacks title, caption, category and comment 16 px apart, skipping empty ones;
                // with only title and category present, the title is at 4 and the category at 20.
                int y = 4;
                string text = "";
                OnGetText(this, node, NiceViewType.nvTitle, ref text);

                if (text != "")
                {
                    using Font font = new Font(sender.Font, FontStyle.Bold);
                    TextRenderer.DrawText(canvas, text, font, new Point(itemRect.Left + 104, itemRect.Top + y), Pick(Color.FromArgb(240, 240, 240), Color.FromArgb(16, 16, 16)));
                    y += 16;
                }

                // text is reset before each call, so a handler that leaves it unchanged yields an
                // empty field that is skipped.
                text = "";
                OnGetText(this, node, NiceViewType.nvValue, ref text);

                if (text != "")
                {
                    // The value is right-aligned 8 px from the row edge on the first line and does
                    // not move y.
                    int width = TextRenderer.MeasureText(text, sender.Font).Width;
                    TextRenderer.DrawText(canvas, text, sender.Font, new Point(itemRect.Right - width - 8, itemRect.Top + 4), Pick(Color.FromArgb(240, 192, 192), Color.FromArgb(144, 96, 96)));
                }

                text = "";
                OnGetText(this, node, NiceViewType.nvCaption, ref text);

                if (text != "")
                {
                    TextRenderer.DrawText(canvas, text, sender.Font, new Point(itemRect.Left + 104, itemRect.Top + y), Pick(Color.FromArgb(240, 240, 240), Color.FromArgb(16, 16, 16)));
                    y += 16;
                }

                text = "";
                OnGetText(this, node, NiceViewType.nvCategory, ref text);

                if (text != "")
                {
                    TextRenderer.DrawText(canvas, text, sender.Font, new Point(itemRect.Left + 104, itemRect.Top + y), Pick(Color.FromArgb(192, 240, 192), Color.FromArgb(96, 144, 96)));
                    y += 16;
                }

                text = "";
                OnGetText(this, node, NiceViewType.nvComment, ref text);

                if (text != "")
                {
                    TextRenderer.DrawText(canvas, text, sender.Font, new Point(itemRect.Left + 104, itemRect.Top + y), Pick(Color.FromArgb(192, 192, 192), Color.FromArgb(96, 96, 96)));
                }
            }

            using Pen separatorPen = new Pen(SystemColors.Control);
            canvas.DrawLine(separatorPen, 0, itemRect.Bottom - 1, itemRect.Right, itemRect.Bottom - 1);
        }

        private void NiceViewGridFreeNode(TreeGrid sender, TreeGridNode node)
        {
            NiceViewData data = node.GetData() as NiceViewData;
            // Releases the thumbnail when the grid frees the node, so node bitmaps do not outlive
            // their rows.
            if (data is not null && data.Image is not null)
            {
                data.Image.Dispose();
                data.Image = null;
            }
        }

        private void NiceViewGridMouseMove(object sender, MouseEventArgs e)
        {
            _niceViewTimer.Enabled = true;
            // Keeps the previous position so the timer can tell whether the pointer moved since
            // the last tick.
            _lastMousePos = _mousePos;
            _mousePos = e.Location;
            _hintActive = false;
        }

        private void NiceViewTimerTimer(object sender, EventArgs e)
        {
            try
            {
                // If the pointer moved, the timer catches up and waits another tick, so a hint
                // needs the pointer to stay still for a full 500 ms interval.
                if (_lastMousePos != _mousePos)
                {
                    _lastMousePos = _mousePos;
                    return;
                }

                // Hints appear only over the thumbnail column (x up to 100) and only once per
                // rest.
                if (_mousePos.X > 100 || _hintActive)
                {
                    return;
                }

                _hintActive = true;
                ShowMediaHint(_mousePos);
            }
            catch (Exception)
            {
                Dialogs.DX_ShowError(Message.ErrorInTheNiceView);
                // After an error the timer stops until the next mouse move enables it again.
                _niceViewTimer.Enabled = false;
            }
        }

        private void SetFilter(string value)
        {
            _filter = value;

            TreeGridNode node = NiceViewGrid.GetFirst();
            while (node is not null)
            {
                // With an empty filter or no text callback, every row is shown.
                if (_filter != "" && OnGetText != null)
                {
                    string title = "";
                    string caption = "";
                    string category = "";
                    string comment = "";

                    OnGetText(this, node, NiceViewType.nvTitle, ref title);
                    OnGetText(this, node, NiceViewType.nvCaption, ref caption);
                    OnGetText(this, node, NiceViewType.nvCategory, ref category);
                    OnGetText(this, node, NiceViewType.nvComment, ref comment);

                    // Both sides are lowercased invariantly, so the filter "Dog" matches a caption
                    // "hotdog".
                    string filter = _filter.ToLowerInvariant();
                    bool visible = title.ToLowerInvariant().Contains(filter) ||
                                   caption.ToLowerInvariant().Contains(filter) ||
                                   category.ToLowerInvariant().Contains(filter) ||
                                   comment.ToLowerInvariant().Contains(filter);

                    NiceViewGrid.SetIsVisible(node, visible);
                }
                else
                {
                    NiceViewGrid.SetIsVisible(node, true);
                }

                // Walks the grid from GetFirst through GetNext until it returns null.
                node = NiceViewGrid.GetNext(node);
            }
        }

        private void ShowMediaHint(Point mousePos)
        {
            TreeGridNode node = NiceViewGrid.HotNode;
            // The position is checked again, since the hot node may lie outside the thumbnail
            // column.
            if (mousePos.X > 100 || node is null)
            {
                return;
            }

            if (node.GetData() is NiceViewData data && OnShowMediaHint != null)
            {
                // The grid-local point is converted to screen coordinates for whoever places the
                // hint.
                OnShowMediaHint(data.ImageId, NiceViewGrid.PointToScreen(mousePos));
            }
        }

        private void LoadImageAsync(NiceViewData data)
        {
            // An id of 0 means the entry has no image, and a running load must not be started
            // twice.
            if (data.ImageLoading || data.ImageId == 0)
            {
                return;
            }

            data.ImageLoading = true;
            // The path is built on the UI thread before the task starts, so the task does not read
            // settings.
            string fileName = Path.Combine(MediaPath, data.ImageId + ".jpg");
            _ = Task.Run(() =>
            {
                Bitmap copy = null;

                try
                {
                    if (string.Equals(Path.GetExtension(fileName), ".jpg", StringComparison.OrdinalIgnoreCase) && File.Exists(fileName))
                    {
                        using Image image = Image.FromFile(fileName);
                        // The thumbnail is always 90x56 whatever the source aspect ratio, and
                        // disposing the source image releases the file that Image.FromFile opened.
                        copy = new Bitmap(90, 56);
                        using Graphics graph = Graphics.FromImage(copy);
                        graph.DrawImage(image, new Rectangle(0, 0, 90, 56));
                    }
                }
                catch (Exception)
                {
                    copy?.Dispose();
                    copy = null;
                }

                // If the frame has already gone, the bitmap is disposed here because no UI-thread
                // callback can take ownership of it.
                if (IsDisposed)
                {
                    copy?.Dispose();
                    return;
                }

                // NiceViewData and the grid are only changed on the UI thread, through
                // BeginInvoke.
                BeginInvoke(new Action(() =>
                {
                    data.Image = copy;
                    data.ImageLoading = false;
                    NiceViewGrid.Invalidate();
                }));
            });
        }

        private void BuildControls()
        {
            AutoScaleDimensions = new SizeF(96F, 96F);
            AutoScaleMode = AutoScaleMode.Dpi;
            SuspendLayout();
            ClientSize = new System.Drawing.Size(404, 518);
            // The grid fills the frame, and rows are painted by NiceViewGridBeforeItemPaint.
            NiceViewGrid = new TreeGrid { Name = nameof(NiceViewGrid) };
            NiceViewGrid.SetBounds(0, 0, 404, 518);
            NiceViewGrid.Dock = DockStyle.Fill;
            NiceViewGrid.TabIndex = 0;
            Controls.Add(NiceViewGrid);
            ResumeLayout(false);
        }
    }
}
