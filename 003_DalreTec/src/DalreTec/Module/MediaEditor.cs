/*
 * Shows a dialog that lists the image records stored in the media table for one parent (an id plus
 * a type) and displays the focused image at an adjustable zoom. Each image is kept on disk as
 * "<record id>.jpg" under SettingsFile.MediaPath, so the database row must exist before its file
 * can be named. Execute prepares the parent and calls OpenRecord, which fills SearchGrid. Each
 * focus change runs UpdateDisplay, which loads the file into _current and resizes bxPaint, whose
 * Paint handler then draws it. The context menus add images from a file or the clipboard, and
 * copy, save, edit or delete the focused one.
 */
using System.Data;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Runtime.CompilerServices;
using Zentevik.Connector;
using Zentevik.Controls;
using DalreTec.Base;
using static DalreTec.Base.Res;
using Message = DalreTec.Base.Res.Message;

namespace DalreTec.Module;

#pragma warning disable CS8618
#region INITIALIZE
public class MediaEditor : BaseDialog
{
    /// <summary>
    /// Picture box size in pixels when no image is loaded; BlankWidth also seeds the zoom at 100
    /// percent.
    /// </summary>
    private const int BlankWidth = 100;
    private const int BlankHeight = 75;
    /// <summary>
    /// In-memory copy of the focused image, owned by this dialog and disposed whenever
    /// UpdateDisplay replaces it or the dialog is disposed.
    /// </summary>
    private Image? _current;
    /// <summary>
    /// Zoom in percent; ZoomBoxChange keeps it between 25 and 400.
    /// </summary>
    private int _zoomFactor;
    /// <summary>
    /// Parent key used both in the grid filter and for every record UploadImage inserts.
    /// </summary>
    private string _parentId;
    private int _parentType;
    private bool _singleMode;

    // Dialoge und Menüs
    private readonly OpenFileDialog _amOpenDlg;
    private readonly SaveFileDialog _savePictureDlg;
    private readonly AcContextMenu _clientPop;
    private readonly AcContextMenu _listMenu;
    private readonly AcMenuItem _pastePhotoItem;
    private readonly AcMenuItem _loadPhotoMenuItem;
    private readonly AcMenuItem _plyCopyPhoto;
    private readonly AcMenuItem _plySavePhoto;
    private readonly AcMenuItem _editItem;
    private readonly AcMenuItem _deleteItem;

    // Controls
    internal DPanel pnMain;
    internal AcSplitter Splitter1;
    internal DPanel ScrollBox;
    internal AcPictureBox bxPaint;
    internal TreeGrid SearchGrid;
    internal DPanel pnHeader;
    internal AcComboBox ZoomBox;

    /// <summary>
    /// Menu items are created before BuildControls, but handlers are attached only afterwards,
    /// because ScrollBox, SearchGrid, bxPaint and ZoomBox exist only once BuildControls has run.
    /// </summary>
    public MediaEditor()
    {
        _zoomFactor = BlankWidth;
        _parentId = "";

        _amOpenDlg = new OpenFileDialog { Filter = @"Bilder|*.jpg;*.png;*.bmp" };
        _savePictureDlg = new SaveFileDialog { Filter = @"JPEG|*.jpg" };
        _clientPop = new AcContextMenu();
        _listMenu = new AcContextMenu();
        _pastePhotoItem = new AcMenuItem { Text = Command.Paste };
        _loadPhotoMenuItem = new AcMenuItem { Text = Command.Load };
        _plyCopyPhoto = new AcMenuItem { Text = Term.Copy };
        _plySavePhoto = new AcMenuItem { Text = Command.SaveAs };
        _editItem = new AcMenuItem { Text = Term.EditExternal };
        _deleteItem = new AcMenuItem { Text = Command.Delete };

        BuildControls();

        _zoomFactor = BlankWidth;
        // The TextChanged handler is attached further down, so this initial text does not trigger
        // UpdateDisplay.
        ZoomBox.Text = "100%";

        _clientPop.Items.AddRange([_pastePhotoItem, _loadPhotoMenuItem, _plyCopyPhoto, _plySavePhoto]);
        _listMenu.Items.AddRange([_editItem, _deleteItem, _plySavePhoto]);

        ScrollBox.ContextMenuStrip = _clientPop;
        SearchGrid.ContextMenuStrip = _listMenu;

        _pastePhotoItem.Click += (_, _) => PastePhotoItemClick();
        _loadPhotoMenuItem.Click += (_, _) => LoadPhotoMenuItemClick();
        _plyCopyPhoto.Click += (_, _) => PlyCopyPhotoClick();
        _plySavePhoto.Click += (_, _) => PlySavePhotoClick();
        _editItem.Click += (_, _) => EditItemClick();
        _deleteItem.Click += (_, _) => DeleteItemClick();
        _listMenu.Opening += (_, _) => ListMenuPopup();
        bxPaint.Paint += (_, e) => DrawPhoto(e.Graphics);
        ZoomBox.TextChanged += (_, _) => ZoomBoxChange();
        SearchGrid.OnChange += (_, _) => SearchGridChange();
        SearchGrid.OnAfterCellPaint += SearchGridAfterCellPaint;
        SearchGrid.OnDrawText += SearchGridDrawText;
    }
    #endregion

    #region PROPERTY

    /// <summary>
    /// Id of the focused row, or 0 when nothing is focused or the node carries no MediaSearchData.
    /// </summary>
    public uint MediaId => SearchGrid.FocusedNode?.GetData() is MediaSearchData data ? data.MediaId : 0;

    /// <summary>
    /// Setting this stores the percentage without clamping or redrawing; the next UpdateDisplay
    /// applies it.
    /// </summary>
    public int ZoomFactor
    {
        get => _zoomFactor;
        set => _zoomFactor = value;
    }

    /// <summary>
    /// Single mode disables paste and load and makes SearchGridChange lock the dialog.
    /// </summary>
    public bool SingleMode
    {
        get => _singleMode;
        set => SetSingleMode(value);
    }
    #endregion

    #region PRIVATE

    private void SetSingleMode(bool singleMode)
    {
        _singleMode = singleMode;
        _pastePhotoItem.Enabled = !singleMode;
        _loadPhotoMenuItem.Enabled = !singleMode;
    }
    #endregion

    #region PUBLIC
    /// <summary>
    /// Returns false after an error message when Connector or SettingsFile is missing. When imageId
    /// is non-zero and the parent has no media rows yet, the image's row is cloned under the new
    /// parent and its file is copied. For example, imageId 17 for an empty parent gives a new row,
    /// say 42, and 17.jpg is copied to 42.jpg. The result is true only when the dialog closes with
    /// DialogResult.Yes.
    /// </summary>
    public bool Execute(string parentId, int parentType, uint imageId)
    {
        if (Connector == null || SettingsFile == null)
        {
            Dialogs.DX_ShowError(Message.TheMediaDialogIsNot);
            return false;
        }

        // Wenn die Bilddatei zum Übergeben nicht vom Passenden Parent ist, dann neu anlegen
        _parentId = parentId;
        _parentType = parentType;
        if (imageId != 0)
        {
            // A null count is treated as 0, which also takes the cloning branch.
            if (Convert.ToInt32(Connector.GetCount("*",
                "media",
                $"(parent_id = {Zentevik.Connector.Connector.VarToSql(parentId)}) AND (parent_type = {Zentevik.Connector.Connector.VarToSql(parentType)})") ?? 0) == 0)
            {
                Connector.DoSql($"INSERT INTO media (parent_id, parent_type, file_name, keywords, date, user_name) SELECT {Zentevik.Connector.Connector.VarToSql(parentId)} AS parent_id, {Zentevik.Connector.Connector.VarToSql(parentType)} AS parent_type, file_name, keywords, date, user_name FROM media WHERE (media.id = {Zentevik.Connector.Connector.VarToSql(imageId)});");
                // The new id must be read right after the INSERT, before any other statement runs
                // on the connection.
                var newMediaId = Connector.GetLastAutoIncValue();
                // The process_steps row whose id equals parentId is pointed at the cloned record;
                // ignoreNulls is false so the value is written as given.
                Connector.DoUpdate("process_steps", ["media_id"], [newMediaId], "id = " + Zentevik.Connector.Connector.VarToSql(parentId), ignoreNulls: false);
                
                string fileName = Path.Combine(SettingsFile.MediaPath, imageId + ".jpg");
                string newFileName = Path.Combine(SettingsFile.MediaPath, newMediaId + ".jpg");
                // Without a source file only the database row is cloned; an existing target file
                // is overwritten.
                if (File.Exists(fileName))
                    File.Copy(fileName, newFileName, overwrite: true);
            }
        }

        // Loads every media row of the parent; focusing the first node lets the dialog open with
        // an image shown.
        OpenRecord($"parent_id = {Zentevik.Connector.Connector.VarToSql(_parentId)} AND parent_type = {Zentevik.Connector.Connector.VarToSql(_parentType)}");
        if (SearchGrid.GetFirst() != null)
            SearchGrid.FocusedNode = SearchGrid.GetFirst();
        return ShowDialog() == DialogResult.Yes;
    }
    /// <summary>
    /// filterSql is inserted verbatim inside the parentheses of the WHERE clause. An empty filter
    /// leaves the grid empty. When exactly one row results, it is focused automatically, and
    /// UpdateDisplay always runs at the end.
    /// </summary>
    public void OpenRecord(string filterSql)
    {
        SearchGrid.FocusedNode = null;
        SearchGrid.Clear();

        if (filterSql != "")
        {
            var dt = Connector!.OpenQuery($"SELECT media.* FROM media WHERE ({filterSql})");
            foreach (DataRow dr in dt.Rows)
            {
                // A null parent makes each record a top-level node.
                AddNode(null!, Convert.ToUInt32(dr["id"]), Convert.ToDateTime(dr["date"]),
                    Convert.ToString(dr["file_name"]) ?? "", Convert.ToString(dr["user_name"]) ?? "");
            }
        }

        if (SearchGrid.VisibleCount == 1) SearchGrid.FocusedNode = SearchGrid.GetFirst();
        UpdateDisplay();
    }
    private TreeGridNode AddNode(TreeGridNode parent, uint imageId, DateTime created, string caption,
        string userName)
    {
        var data = new MediaSearchData
        {
            CreatedAt = created,
            UserId = userName,
            MediaId = imageId,
            MediaName = caption
        };
        return SearchGrid.AddChild(parent, data);
    }

    /// <summary>
    /// The row is inserted first because its auto-increment id names the stored file. A .jpg is
    /// copied as is (this throws if the target already exists); .png and .bmp are converted. Any
    /// other extension gets a row but no file, and ResizeImage then returns early because the file
    /// is missing. Returns the new id.
    /// </summary>
    public uint UploadImage(string fileName, DateTime created, string userName)
    {
        // Only the base file name is stored, not the source folder.
        Connector.DoInsert("media", ["parent_id", "parent_type", "file_name", "date", "user_name"], [_parentId, _parentType, Path.GetFileName(fileName), created, userName]);
        var imageId = (uint)Connector.GetLastAutoIncValue();
        var destFileName = Path.Combine(SettingsFile.MediaPath, imageId + ".jpg");
        var sourceExt = Path.GetExtension(fileName).ToLowerInvariant();
        if (sourceExt == ".jpg")
            File.Copy(fileName, destFileName, overwrite: false);
        else if (sourceExt == ".png" || sourceExt == ".bmp")
            ConvertPng2Jpg(fileName, destFileName);
        var data = AddNode(null, imageId, created, Path.GetFileName(fileName), userName).GetData() as MediaSearchData;
        if (data != null) data.MediaId = imageId;

        // Runs after conversion, so converted PNG and BMP files are also capped at 1024 pixels.
        ResizeImage(destFileName);
        return imageId;
    }

    /// <summary>
    /// Disposes the previous image, then loads the focused record's file if it exists.
    /// </summary>
    public void UpdateDisplay()
    {
        _current?.Dispose();
        _current = null;
        try
        {
            if (SearchGrid.FocusedNode?.GetData() is MediaSearchData data && SettingsFile != null)
            {
                var fileName = Path.Combine(SettingsFile.MediaPath, data.MediaId + ".jpg");
                if (File.Exists(fileName))
                    using (Bitmap bmp = new(fileName))
                        _current = new Bitmap(bmp);
            }
        }
        catch (Exception)
        {
            // Any load failure shows this message and leaves _current null, so the blank size is
            // used.
            Dialogs.DX_ShowError(Message.TheImageFileIsMissing);
        }

        // Size follows zoom, e.g. an 800x600 image at 150 percent gives 1200x900 and at 25 percent
        // 200x150.
        var w = _current == null ? BlankWidth : (int)Math.Round(_current.Width * _zoomFactor / 100d);
        var h = _current == null ? BlankHeight : (int)Math.Round(_current.Height * _zoomFactor / 100d);
        bxPaint.SetBounds(0, 0, w, h);
        bxPaint.Invalidate();
    }

    private void DrawPhoto(Graphics g)
    {
        // Clearing with the ScrollBox colour makes the blank box blend into the grey background.
        g.Clear(ScrollBox.BackColor);
        if (_current == null) return;

        // The image is stretched to the box, whose size UpdateDisplay has already scaled by the
        // zoom.
        g.DrawImage(_current, new Rectangle(0, 0, bxPaint.Width, bxPaint.Height));
    }
    private void SearchGridChange()
    {
        UpdateDisplay();
        // Locked is set when no row is focused or in single mode.
        Locked = SearchGrid.FocusedNode == null || SingleMode;
    }

    /// <summary>
    /// Draws each row as two lines: the file name in bold 4 pixels in, and the date below it,
    /// offset by one text height plus 8 pixels.
    /// </summary>
    private void SearchGridAfterCellPaint(TreeGrid sender, Graphics canvas, TreeGridNode node, int column,
        Rectangle cellRect)
    {
        if (node.GetData() is not MediaSearchData data) return;
        var rc = Rectangle.Inflate(cellRect, -1, -1);
        using (Font metrFont = new(Font, FontStyle.Bold))
        {
            // "Äg" is measured to get a line height that covers both accents and descenders.
            var metr = TextRenderer.MeasureText("Äg", Font);
            TextRenderer.DrawText(canvas, data.MediaName, metrFont,
                new Point(rc.Left + 4, rc.Top + 4), Color.Black);
            TextRenderer.DrawText(canvas, data.CreatedAt.ToShortDateString(), Font,
                new Point(rc.Left + 4, rc.Top + metr.Height + 8), Color.Gray);
        }
    }

    private void SearchGridDrawText(TreeGrid sender, Graphics canvas, TreeGridNode node, int column,
        string text, Rectangle cellRect, ref bool defaultDraw)
    {
        // Suppresses the grid's own text so only the after-cell painting is visible.
        defaultDraw = false;
    }

    /// <summary>
    /// Accepts "150%" or "150"; text that does not parse is ignored and leaves the zoom unchanged.
    /// Values are clamped, so "1000%" gives 400 and "10" gives 25.
    /// </summary>
    private void ZoomBoxChange()
    {
        var text = ZoomBox.Text.Trim();
        if (text.EndsWith('%')) text = text[..^1];
        if (int.TryParse(text, out var percent))
        {
            _zoomFactor = Math.Clamp(percent, 25, 400);
            UpdateDisplay();
        }
    }

    private void ListMenuPopup()
    {
        // Delete and save are enabled only while a row is focused.
        _deleteItem.Enabled = SearchGrid.FocusedNode != null;
        _plySavePhoto.Enabled = SearchGrid.FocusedNode != null;
    }

    private void PlyCopyPhotoClick()
    {
        try
        {
            if (_current != null) Clipboard.SetImage(_current);
        }
        catch (Exception)
        {
            Dialogs.DX_ShowError(Message.ThePhotoCouldNotBe);
        }
    }

    private void PlySavePhotoClick()
    {
        // Returns silently when nothing is loaded or the save dialog is cancelled.
        if (_current == null || _savePictureDlg.ShowDialog() != DialogResult.OK) return;

        try
        {
            // Saves the in-memory copy, not the stored file, always as JPEG.
            _current.Save(_savePictureDlg.FileName, ImageFormat.Jpeg);
        }
        catch (Exception)
        {
            Dialogs.ShowError("Foto konnte nicht gespeichert werden.");
        }
    }

    private void LoadPhotoMenuItemClick()
    {
        if (_amOpenDlg.ShowDialog() != DialogResult.OK || _amOpenDlg.FileName == "") return;

        // The new record is added to the grid but not focused, so UpdateDisplay redraws whatever
        // row is still focused.
        UploadImage(_amOpenDlg.FileName, DateTime.Now, Connector!.UserName);
        UpdateDisplay();
    }

    private void PastePhotoItemClick()
    {
        if (!Clipboard.ContainsImage()) return;

        // Only an explicit Yes proceeds; No and Cancel both abort.
        if (Dialogs.ShowDialog(Message.InsertTheImage, MessageBoxButtons.YesNoCancel) != DialogResult.Yes) return;

        try
        {
            var image = Clipboard.GetImage();
            if (image == null) return;

            // The clipboard image goes through a fixed temp file, overwritten on each paste, so
            // every pasted record gets this name as its file_name.
            var destFileName = Path.Combine(Path.GetTempPath(), "Neues Foto.jpg");
            image.Save(destFileName, ImageFormat.Jpeg);

            UploadImage(destFileName, DateTime.Now, Connector!.UserName);
            UpdateDisplay();
        }
        catch (Exception)
        {
            Dialogs.ShowDialog(Message.ImageCouldNotBeInserted);
        }
    }

    private void EditItemClick()
    {
        if (SearchGrid.FocusedNode?.GetData() is not MediaSearchData data) return;
        if (SettingsFile == null) return;

        // Hands the stored file path and the verb "edit" to Shell.Open.
        Shell.Open(Path.Combine(SettingsFile.MediaPath, data.MediaId + ".jpg"), "edit");
    }

    private void DeleteItemClick()
    {
        // Deletes the file first, then the row, then the grid node, and finally focuses the first
        // remaining row and refreshes the display.
        if (SearchGrid.FocusedNode?.GetData() is not MediaSearchData data) return;
        if (SettingsFile == null) return;

        if (Dialogs.DX_ShowExclamation(Term.DeleteEntry) != DialogResult.Yes) return;

        var fileName = Path.Combine(SettingsFile.MediaPath, data.MediaId + ".jpg");
        if (File.Exists(fileName)) File.Delete(fileName);

        Connector!.DoDeleteSql("media", ["id"], [data.MediaId]);

        SearchGrid.DeleteNode(SearchGrid.FocusedNode);
        if (SearchGrid.GetFirst() != null) SearchGrid.FocusedNode = SearchGrid.GetFirst();
        UpdateDisplay();
    }

    /// <summary>
    /// Shrinks a stored JPEG so its longer side becomes 1024 pixels, keeping the aspect ratio. For
    /// example, 3000x2000 gives a factor of 1024/3000 ≈ 0.3413 and 1024x682 after truncation. The
    /// scaled copy is saved only after the using block has disposed the source bitmap, because GDI+
    /// holds the file open while that bitmap lives.
    /// </summary>
    public static void ResizeImage(string filePath)
    {
        if (filePath == "" || !File.Exists(filePath)) return; //Abbruch, wenn Quelldatei nicht existiert
        if (Path.GetExtension(filePath).ToLowerInvariant() != ".jpg") return; //Abbruch, wenn nicht JPG
        Bitmap scaled;
        using (Bitmap current = new(filePath))
        {
            // Returning inside the using block still disposes the source bitmap.
            if (current.Width <= 1024 && current.Height <= 1024) return; //Abbruch, wenn Größe ok
            var faktor = (float)1024 / Math.Max(current.Width, current.Height);
            // Math.Max keeps a very thin image from collapsing to zero width or height.
            scaled = new Bitmap(Math.Max(1, (int)(current.Width * faktor)), Math.Max(1, (int)(current.Height * faktor)));
            using (var g = Graphics.FromImage(scaled))
            {
                g.DrawImage(current, new Rectangle(0, 0, scaled.Width, scaled.Height));
            }
        }

        using (scaled)
            scaled.Save(filePath, ImageFormat.Jpeg);
    }

    /// <summary>
    /// Fills the destination with white before drawing, so transparent pixels come out white, since
    /// JPEG stores no alpha.
    /// </summary>
    public static void ConvertPng2Jpg(string sourcePath, string destPath)
    {
        using var source = new Bitmap(sourcePath);
        using var destination = new Bitmap(source.Width, source.Height);
        using (var g = Graphics.FromImage(destination))
        {
            g.Clear(Color.White);
            g.DrawImage(source, 0, 0, source.Width, source.Height);
        }

        destination.Save(destPath, ImageFormat.Jpeg);
    }
    #endregion

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            _current?.Dispose();
            _amOpenDlg.Dispose();
            _savePictureDlg.Dispose();
        }

        base.Dispose(disposing);
    }

    #region BUILD CONTROLS

    /// <summary>
    /// The footer is sent to back and pnMain (Fill) is added before pnHeader (Top), so header and
    /// footer take their edges and pnMain fills the rest.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private void BuildControls()
    {
        BuildFooter();

        SuspendLayout();
        this.ClientSize = new Size(905, 491);
        Text = Term.MediaEditor;
        FormBorderStyle = FormBorderStyle.SizableToolWindow;
        StartPosition = FormStartPosition.CenterScreen;

        YesButton.Text = Command.Use;
        NoButton.Visible = false;

        // pnMain
        pnMain = new DPanel
        {
            Name = "pnMain"
        };
        // The bounds are only initial values; Dock overrides them during layout.
        pnMain.SetBounds(0, 29, 905, 414); // 0, 29, 905, 414
        pnMain.Dock = DockStyle.Fill;
        pnMain.Bordered = false;
        pnMain.Text = "pnMain";
        pnMain.ShowCaption = false;
        pnMain.TabIndex = 0;
        // Splitter1
        Splitter1 = new AcSplitter
        {
            Name = "Splitter1"
        };
        Splitter1.SetBounds(249, 0, 10, 414); // 249, 0, 10, 414
        // ScrollBox
        ScrollBox = new DPanel
        {
            Name = "ScrollBox"
        };
        ScrollBox.SetBounds(259, 4, 642, 406); // 259, 4, 642, 406
        ScrollBox.Dock = DockStyle.Fill;
        ScrollBox.BackColor = Color.FromArgb(128, 128, 128);
        ScrollBox.Bordered = false;
        ScrollBox.Bordered = false;
        ScrollBox.TabIndex = 0;
        // bxPaint
        bxPaint = new AcPictureBox
        {
            Name = "bxPaint"
        };
        bxPaint.SetBounds(1, 5, 557, 393); // 1, 5, 557, 393
        ScrollBox.Controls.Add(bxPaint);
        // SearchGrid
        SearchGrid = new TreeGrid
        {
            Name = "SearchGrid"
        };
        SearchGrid.SetBounds(0, 0, 249, 414); // 0, 0, 249, 414
        SearchGrid.Dock = DockStyle.Left;
        SearchGrid.TabIndex = 1;
        pnMain.Controls.Add(Splitter1);
        // The wrapper panel gives ScrollBox a 4 pixel margin on its top, right and bottom edges.
        DPanel pnMain_pnMain = new()
        {
            Name = "ScrollBox_Margin",
            Dock = DockStyle.Fill,
            Padding = new(0, 4, 4, 4),
            Bordered = false
        };
        pnMain_pnMain.Width = 646;
        pnMain_pnMain.Height = 414;
        ScrollBox.Dock = DockStyle.Fill;
        pnMain_pnMain.Controls.Add(ScrollBox);
        pnMain.Controls.Add(pnMain_pnMain);
        pnMain.Controls.Add(SearchGrid);

        // pnHeader
        pnHeader = new DPanel
        {
            Name = "pnHeader"
        };
        pnHeader.SetBounds(0, 0, 905, 29); // 0, 0, 905, 29
        pnHeader.Dock = DockStyle.Top;
        pnHeader.Bordered = false;
        pnHeader.Text = "pnHeader";
        pnHeader.ShowCaption = false;
        pnHeader.TabIndex = 1;
        // ZoomBox
        ZoomBox = new AcComboBox
        {
            Name = "ZoomBox"
        };
        ZoomBox.SetBounds(801, 3, 101, 23); // 801, 3, 101, 23
        ZoomBox.Dock = DockStyle.Fill;
        // Every preset lies within the 25 to 400 range that ZoomBoxChange allows.
        ZoomBox.Items.AddRange(["25%", "50%", "75%", "100%", "125%", "150%", "200%", "400%"]);
        ZoomBox.TabIndex = 0;
        DPanel pnHeader_ZoomBox = new()
        {
            Name = "ZoomBox_Margin",
            Dock = DockStyle.Right,
            Padding = new(3, 3, 3, 3),
            Bordered = false
        };
        pnHeader_ZoomBox.Width = 107;
        pnHeader_ZoomBox.Height = 30;
        ZoomBox.Dock = DockStyle.Fill;
        pnHeader_ZoomBox.Controls.Add(ZoomBox);
        pnHeader.Controls.Add(pnHeader_ZoomBox);

        Controls.Add(pnMain);
        FooterPanel.SendToBack();
        Controls.Add(pnHeader);
        ResumeLayout(false);
    }
    #endregion BUILD CONTROLS

}
#pragma warning restore CS8618

/// <summary>
/// Payload stored in each grid node; UserId holds the user name passed to AddNode.
/// </summary>
file class MediaSearchData
{
    public DateTime CreatedAt = DateTime.MinValue;
    public string UserId = "";
    public uint MediaId;
    public string MediaName = "";
}
