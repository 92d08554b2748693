/*
 * Shows one JPEG from the media folder for a requested media id, scaled to fit a picture box. Load
 * only records which id is wanted. A 750 ms timer calls LoadImage, which reads "<id>.jpg" into the
 * back slot of a two-bitmap buffer, switches to that slot and then triggers a repaint. While the
 * requested id differs from the loaded one, painting shows an hourglass and a wait cursor. A
 * missing file or an id of zero or less clears both slots, and a failed read leaves the request
 * pending so that the next tick tries again.
 */
namespace DalreTec.Module
{
    using System;
    using System.Drawing;
    using System.IO;
    using System.Windows.Forms;
    using Zentevik.Controls;

    public class MediaFrame : DalreTec.Base.BaseFrame
    {
        private int _loadedMediaId;
        private int _mediaId;
        private int _imageIndex;
        /// <summary>
        /// LoadImage writes the new bitmap into the slot that is not shown and only then moves
        /// _imageIndex to it, so Image points at a finished bitmap while the slot is replaced.
        /// </summary>
        private readonly Bitmap[] _images = new Bitmap[2];
        /// <summary>
        /// All file reading happens from this tick rather than inside Load, so a request costs
        /// nothing until the timer fires.
        /// </summary>
        private readonly Timer _timer = new Timer { Interval = 750 };

        public MediaFrame()
        {
            BuildControls();

            PaintBox.Paint += PaintBoxPaint;
            PaintBox.DoubleClick += (_, _) => OnEditClick?.Invoke(this, EventArgs.Empty);

            _timer.Tick += (_, _) =>
            {
                LoadImage();
                PaintBox.Invalidate();
            };

            _timer.Start();
        }

        public event EventHandler OnEditClick;

        /// <summary>ID of the last loaded image.</summary>
        public int LoadedMediaId => _loadedMediaId;

        /// <summary>ID of the currently requested media.</summary>
        public int MediaId => _mediaId;

        /// <summary>Current buffered bitmap.</summary>
        public Bitmap Image => _images[_imageIndex];

        /// <summary>Request a media id.</summary>
        public void Load(int mediaId)
        {
            if (SettingsFile is null || SettingsFile.NetworkPath == "")
            {
                return;
            }

            if (mediaId == _mediaId)
            {
                return;
            }

            // Only the request is recorded here; the repaint shows the hourglass because Pending
            // is now true, and the next tick does the actual loading.
            _mediaId = mediaId;
            PaintBox.Invalidate();
        }

        /// <summary>
        /// An id of zero or less is never pending, even if it has not been "loaded", so no
        /// hourglass is shown for it.
        /// </summary>
        private bool Pending => _mediaId > 0 && _loadedMediaId != _mediaId;

        /// <summary>Load an image into the buffer.</summary>
        public void LoadImage()
        {
            if (_loadedMediaId == _mediaId || SettingsFile is null)
            {
                return;
            }

            string fileName = _mediaId > 0 ? Path.Combine(SettingsFile.MediaPath, _mediaId + ".jpg") : "";
            // For an id of zero or less, or a missing file, both slots are disposed and set to
            // null and the request counts as done, so UpdateDisplay paints only the gray
            // background.
            if (fileName == "" || !File.Exists(fileName))
            {
                for (int i = 0; i < _images.Length; i++)
                {
                    _images[i]?.Dispose();
                    _images[i] = null;
                }

                _loadedMediaId = _mediaId;
                return;
            }

            // The bitmap is copied so that no handle on the file stays open.
            try
            {
                // Picks the other slot: shown slot 0 gives 1, and shown slot 1 wraps to 0.
                int index = _imageIndex + 1;
                if (index > 1)
                {
                    index = 0;
                }

                using (Bitmap image = new Bitmap(fileName))
                {
                    Bitmap newImage = new Bitmap(image);
                    // The bitmap dropped here is the one shown before the current one, not the one
                    // on screen.
                    _images[index]?.Dispose();
                    _images[index] = newImage;
                    _imageIndex = index;
                }
            }
            catch (Exception)
            {
                // _loadedMediaId is left unchanged, so Pending stays true and the next timer tick
                // retries the same file.
                return;
            }

            _loadedMediaId = _mediaId;
        }

        /// <summary>Draw the current buffered image.</summary>
        public void UpdateDisplay(Graphics g)
        {
            if (SettingsFile is null || SettingsFile.NetworkPath == "")
            {
                return;
            }

            g.Clear(Color.Gray);

            PaintBox.Cursor = Pending ? Cursors.WaitCursor : Cursors.Default;

            if (Pending)
            {
                using Font font = new Font("Segoe UI Symbol", Math.Max(12f, PaintBox.Height / 5f), GraphicsUnit.Pixel);
                // The hourglass is centred in the top half of the box, with a font height of a
                // fifth of the box height and at least 12 px.
                Rectangle rect = new Rectangle(0, 0, PaintBox.Width, PaintBox.Height / 2);
                TextRenderer.DrawText(g, "⌛", font, rect, Color.White, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding);
                return;
            }

            Bitmap image = Image;
            if (_mediaId <= 0 || image is null)
            {
                return;
            }

            // The smaller of the two ratios keeps the aspect ratio and fits both sides; for a
            // 406x465 box and a 203x100 image the factor is 2, and the image is drawn at the
            // top-left as 405x199.
            float factor = Math.Min(PaintBox.Width / (float)image.Width, PaintBox.Height / (float)image.Height);
            Rectangle drawRect = new Rectangle(0, 0, (int)(image.Width * factor) - 1, (int)(image.Height * factor) - 1);
            g.DrawImage(image, drawRect);
        }

        private void PaintBoxPaint(object sender, PaintEventArgs e)
        {
            UpdateDisplay(e.Graphics);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The timer is disposed first so that no tick runs LoadImage while the bitmaps are
                // being released.
                _timer.Dispose();
                foreach (Bitmap image in _images)
                {
                    image?.Dispose();
                }
            }

            base.Dispose(disposing);
        }

        internal AcPictureBox PaintBox;

        private void BuildControls()
        {
            AutoScaleDimensions = new SizeF(96F, 96F);
            AutoScaleMode = AutoScaleMode.Dpi;
            SuspendLayout();
            ClientSize = new Size(406, 465);
            Font = new Font(Font.FontFamily, 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            // The picture box fills the frame, so the scaling in UpdateDisplay follows the frame's
            // size.
            PaintBox = new AcPictureBox { Name = "PaintBox" };
            PaintBox.SetBounds(0, 0, 406, 465);
            PaintBox.Dock = DockStyle.Fill;
            Controls.Add(PaintBox);
            ResumeLayout(false);
        }
    }
}
