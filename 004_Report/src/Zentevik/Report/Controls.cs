/*
 * Provides the report-editing UI: a grid of a report's parameters, and modal dialogs built in code
 * for editing multi-line text, showing read-only text and editing image bytes. The grid reads each
 * parameter's name and text through handlers and writes edited values back to the parameter.
 * EditMemo can attach a SqlPreview that grows the form, runs the supplied fetch delegate on the
 * memo text with a row limit, and shows the result table in the split container's second panel.
 * Each dialog returns its edited value through a ref parameter only when it is closed with OK, and
 * it releases preview data or image resources in finally blocks.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Drawing.Text;
using System.IO;
using System.Windows.Forms;
using System.Xml.Linq;
using Microsoft.Win32;
using Zentevik.Controls;

namespace Zentevik.Report
{
/// <summary>
/// Grid over a Report's parameters. Assigning Report alone does not refresh the rows; Rebuild must
/// be called afterwards.
/// </summary>
public class ReportParameters:ReportInspector
{
    private Report FReport;  

    public ReportParameters(): base()
    {
        // These handlers are how the base grid reads cell values and text, writes edits back and
        // picks the editor. Every node's data is treated as a ReportParameter.
        OnGetValue=GridGetValue;
        OnSetValue=GridSetValue;
        OnGetText=GridGetText;
        OnInspectNode=GridInspect;
    }

    public Report Report
    {
        get 
        { 
            return FReport;
        }
        set
        {
            FReport=value;
        }
    }

    /// <summary>
    /// Cancels any open edit before clearing, then adds one top-level node per parameter in index
    /// order inside Begin/EndUpdate. With no report, the grid stays empty.
    /// </summary>
    public void Rebuild()
    {
        CancelEditNode();
        BeginUpdate();
        try {
            Clear();
            if (FReport != null) {
                for (int I = 0; I < FReport.ParameterCount; I++) {
                        AddChild(null, FReport.Parameters(I));
                }
            }
        } finally {
            EndUpdate();
        }
    }

    /// <summary>
    /// Walks the nodes from GetFirst through GetNext, comparing node data by reference. Returns
    /// null when the parameter has no node, for example after a Rebuild that did not include it.
    /// </summary>
    public TreeGridNode? FindParameter(ReportParameter AParameter)
    {
        TreeGridNode? Result = GetFirst();
        while (Result != null && GetNodeData(Result) != AParameter) {
           Result = GetNext(Result);
        }
        return Result;
    }

    /// <summary>
    /// Column 0 shows the parameter name and every other column shows its Text.
    /// </summary>
    private void GridGetValue(TreeGrid Sender,int Column,object? NodeData,ref object? Value)
    {
        ReportParameter Parameter=(ReportParameter)NodeData!;
        if (Column == 0) {
            Value = Parameter.Name;
        } else {
            Value = Parameter.Text;
        }
    }
    
    /// <summary>
    /// Ignores Column and always returns Text, unlike GridGetValue, which gives the name in column
    /// 0.
    /// </summary>
    private void GridGetText(TreeGrid Sender,TreeGridNode Node,int Column,ref String? Text)
    {
        Text=((ReportParameter?)GetNodeData(Node))!.Text;
    }

    /// <summary>
    /// Forces a plain text editor without a pick list for every column.
    /// </summary>
    private void GridInspect(TreeGrid Sender,int Column,ref DX_DisplayFormat Format,ref bool UseList)
    {
        Format = DX_DisplayFormat.dfText;
        UseList=false;
    }    

    /// <summary>
    /// Stores the edited value as a string formatted with the current culture. A null result
    /// becomes an empty string, so this handler never sets the value to null.
    /// </summary>
    private void GridSetValue(TreeGrid Sender,int Column,object? NodeData,object? Value)
    {
        ((ReportParameter)NodeData!).Value = Convert.ToString(Value, System.Globalization.CultureInfo.CurrentCulture) ?? "";
    }
}

/// <summary>
/// Modal dialogs built entirely in code. Every layout size passes through one of the Scale helpers
/// at the end of the class.
/// </summary>
public static class ReportDialogs
{
    /// <summary>
    /// Returns true and copies the memo text into AText only on OK. When APreview is given, a
    /// preview button is added, and the delegate receives the current memo text and a row limit.
    /// </summary>
    public static bool EditMemo(string ACaption, ref string AText, Func<string, int, DataTable?>? APreview = null)
    {
        using AcForm Form = new AcForm();
        Form.Name = "MemoDialog";
        Form.Text = ACaption;
        Form.StartPosition = FormStartPosition.CenterScreen;
        Form.MaximizeBox = true;
        Form.MinimizeBox = false;
        Form.ShowIcon = false;
        Form.ShowInTaskbar = false;
        Form.ClientSize = new Size(ScaleMemo(620), ScaleMemo(380));
        // The second panel starts collapsed and only SqlPreview opens it. Without a preview, the
        // memo fills the whole area above the bar.
        AcSplitContainer Split = new AcSplitContainer { Dock = DockStyle.Fill, Orientation = Orientation.Horizontal, Panel2Collapsed = true };
        Form.Controls.Add(Split);
        AcPanel Bar = new AcPanel { Dock = DockStyle.Bottom, Height = ScaleMemo(42) };
        // The split is added before the bar, so the bottom bar is docked first and the filled
        // split ends above it rather than under it.
        Form.Controls.Add(Bar);
        AcButton OK = new AcButton { Parent = Bar, Text = "OK", Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
        // The buttons are anchored bottom-right, so they stay at the right edge when the dialog is
        // resized.
        OK.SetBounds(Bar.Width - ScaleMemo(170), ScaleMemo(8), ScaleMemo(75), ScaleMemo(25));
        Control Cancel = new AcButton { Parent = Bar, Text = "Abbrechen", Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
        Cancel.SetBounds(Bar.Width - ScaleMemo(88), ScaleMemo(8), ScaleMemo(75), ScaleMemo(25));
        // Setting DialogResult closes the modal form and becomes the value that ShowDialog
        // returns.
        OK.Click += (s, e) => Form.DialogResult = DialogResult.OK;
        Cancel.Click += (s, e) => Form.DialogResult = DialogResult.Cancel;
        AcMemo Memo = new AcMemo();
        Memo.Name = "Memo";
        Memo.Parent = Split.Panel1;
        Memo.Dock = DockStyle.Fill;
        Memo.Font = new Font("Consolas", 10);
        Memo.Multiline = true;
        Memo.ScrollBars = ScrollBars.Both;
        Memo.WordWrap = false;
        Memo.AcceptsTab = true;
        Memo.AcceptsReturn = true;
        Memo.Text = AText;
        SqlPreview? Preview = null;
        // The button toggles the preview. ButtonClick records the button so that Show and Release
        // can switch its caption.
        if (APreview != null) {
            Preview = new SqlPreview(Form, Split, Memo, APreview);
            AcButton Button = new AcButton { Name = "PreviewButton", Parent = Bar, Text = "Vorschau" };
            Button.SetBounds(ScaleMemo(8), ScaleMemo(8), ScaleMemo(130), ScaleMemo(25));
            Button.Click += (s, e) => Preview.ButtonClick(Button);
        }
        // The finally releases the preview grid and table even if ShowDialog throws. The using
        // declaration disposes the form itself.
        try {
            // Cancel, closing the window or any other result leaves AText as it was passed in.
            bool Result = Form.ShowDialog() == DialogResult.OK;
            if (Result) {
                AText = Memo.Text;
            }
            return Result;
        } finally { Preview?.Release(); }
    }

    /// <summary>
    /// Read-only text viewer with one OK button. It returns nothing, so the way the dialog is
    /// closed does not matter.
    /// </summary>
    public static void ShowText(string ACaption, string AText)
    {
        using AcForm Form = new AcForm { Text = ACaption , StartPosition = FormStartPosition.CenterScreen, MinimizeBox = false, ShowIcon = false, ShowInTaskbar = false,
                                       ClientSize = new Size(ScaleText(760), ScaleText(460)) };
        AcMemo Memo = new AcMemo();
        Memo.Name = "Memo";
        Memo.Parent = Form;
        Memo.Dock = DockStyle.Fill;
        Memo.Font = new Font("Consolas", 10);
        Memo.Multiline = true;
        Memo.ScrollBars = ScrollBars.Both;
        Memo.WordWrap = false;
        Memo.ReadOnly = true;
        Memo.Text = AText;
        // The memo was parented first, so the bar docks at the bottom before the memo fills the
        // rest.
        AcPanel Bar = new AcPanel { Parent = Form, Dock = DockStyle.Bottom, Height = ScaleText(42) };
        Control OK = new AcButton { Parent = Bar, Text = "OK", Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
        OK.SetBounds(Bar.Width - ScaleText(88), ScaleText(8), ScaleText(75), ScaleText(25));
        OK.Click += (s, e) => Form.DialogResult = DialogResult.OK;
        Form.ShowDialog();
    }

    /// <summary>
    /// State of one EditImage dialog, shared by its button and key handlers. Data is the edited
    /// byte buffer that EditImage hands back on OK, while Picture only shows a decoded copy of it.
    /// </summary>
    private sealed class ImageEditor
    {
            public AcPictureBox Picture=null!;
            public byte[] Data=Array.Empty<byte>();
            public AcLabel Info=null!;
            public AcForm Form=null!;
            public AcPanel Bar=null!;
            /// <summary>
            /// Left position for the next AddButton call; each call advances it.
            /// </summary>
            public int X;

            /// <summary>
            /// Disposes the previous bitmap before replacing it. The decoded image is copied into a
            /// new Bitmap, so the stream and the source image can be disposed right away. Bytes
            /// that cannot be decoded leave the picture empty, but Data is kept.
            /// </summary>
            internal void UpdateImage()
            {
                Picture.Image?.Dispose();
                Picture.Image = null;
                if (Data.Length != 0) {
                    try {
                        using (MemoryStream Stream=new MemoryStream(Data)) {
                            using (Image Source=Image.FromStream(Stream)) {
                                Picture.Image = new Bitmap(Source);
                            }
                        }
                    } catch (ArgumentException) {
                    } // kein Bild auswertbar - leer lassen
                }
                ReportImage Meta = new ReportImage(null);
                Meta.Data = Data;
                // The size is rounded up to whole KB: 1 byte gives (1+1023)/1024 = 1, 1024 bytes
                // give 1, and 1025 bytes give 2048/1024 = 2. With no data, only the metadata text
                // is shown.
                Info.Text = Meta.Info() + (Data.Length != 0 ? $", {(Data.Length + 1023) / 1024} KB" : "");
            }

            /// <summary>
            /// Cancelling the file dialog leaves Data untouched. Otherwise the file's raw bytes are
            /// stored as they are, whatever their format.
            /// </summary>
            internal void LoadFromFile()
            {
                using (OpenFileDialog Dialog=new OpenFileDialog()) {
                    Dialog.Filter = "Bilder|*.png;*.jpg;*.jpeg;*.bmp;*.gif;*.tif;*.tiff;*.ico|Alle Dateien|*.*";
                    if (Dialog.ShowDialog(Form) != DialogResult.OK) {
                        return;
                    }
                    Data = File.ReadAllBytes(Dialog.FileName);
                    UpdateImage();
                }
            }

            /// <summary>
            /// Prefers a bitmap on the clipboard and re-encodes it as PNG. Without one, the first
            /// entry of a file drop list is read as raw bytes. With neither, nothing changes.
            /// </summary>
            internal void PasteFromClipboard()
            {
                Image? Image = Clipboard.ContainsImage() ? Clipboard.GetImage() : null;
                if (Image == null && Clipboard.ContainsFileDropList() && Clipboard.GetFileDropList().Count > 0) {
                    Data = File.ReadAllBytes(Clipboard.GetFileDropList()[0]!);
                    UpdateImage();
                    return;
                }
                if (Image == null) {
                    return;
                }
                // Disposes the clipboard image once it has been encoded into Data.
                using (Image) {
                    using (MemoryStream Stream=new MemoryStream()) {
                        Image.Save(Stream, System.Drawing.Imaging.ImageFormat.Png);
                        Data = Stream.ToArray();
                    }
                }
                UpdateImage();
            }

            /// <summary>
            /// Copies the displayed bitmap, not Data, so nothing is copied when Data could not be
            /// decoded.
            /// </summary>
            internal void CopyToClipboard()
            {
                if (Picture.Image != null) {
                    Clipboard.SetImage(Picture.Image);
                }
            }

            /// <summary>
            /// Places buttons left to right in Bar starting at X: each is 80 wide, and the next one
            /// starts 84 further on, before ReportUi.S is applied.
            /// </summary>
            internal AcButton AddButton(string AText, Action AClick)
            {
                AcButton Result = new AcButton { Parent = Bar, Text = AText };
                Result.SetBounds(X, ReportDialogs.ScaleImage(4), ReportDialogs.ScaleImage(80), ReportDialogs.ScaleImage(22));
                X = X + ReportDialogs.ScaleImage(84);
                Result.Click += (s, e) => AClick();
                return Result;
            }

            internal void ClearImage()
            {
                Data = Array.Empty<byte>();
                UpdateImage();
            }

            internal void OkClick(object? s, EventArgs e)
            {
                Form.DialogResult = DialogResult.OK;
            }

            internal void CancelClick(object? s, EventArgs e)
            {
                Form.DialogResult = DialogResult.Cancel;
            }

            /// <summary>
            /// Keys arrive here through the form's KeyPreview. Ctrl+V and Ctrl+C are marked handled
            /// so the focused control does not act on them as well. Delete clears the image just as
            /// the clear button does.
            /// </summary>
            internal void FormKeyDown(object? s, KeyEventArgs e)
            {
                if (e.Control && e.KeyCode == Keys.V) {
                    PasteFromClipboard();
                    e.Handled = true;
                    return;
                }
                if (e.Control && e.KeyCode == Keys.C) {
                    CopyToClipboard();
                    e.Handled = true;
                    return;
                }
                if (e.KeyCode == Keys.Delete) {
                    Data = Array.Empty<byte>();
                    UpdateImage();
                    e.Handled = true;
                }
            }
    }

    /// <summary>
    /// Returns true and replaces AData with the edited bytes only on OK. Edits assign new arrays to
    /// Data, so the array passed in is never modified.
    /// </summary>
    public static bool EditImage(string ACaption, ref byte[] AData)
    {
        ImageEditor O=new ImageEditor();
        O.Data = AData;
        O.Form = new AcForm { Text = ACaption, StartPosition = FormStartPosition.CenterScreen, MinimizeBox = false, ShowIcon = false, ShowInTaskbar = false,
                            KeyPreview = true, ClientSize = new Size(ScaleImage(560), ScaleImage(420)) };
        // The outer finally disposes the form. The inner finally disposes the last displayed
        // bitmap, because UpdateImage only disposes the previous one on each change.
        try {
            O.Picture = new AcPictureBox { Parent = O.Form, Dock = DockStyle.Fill, SizeMode = PictureBoxSizeMode.Zoom, BackColor = Color.White };
            O.Bar = new AcPanel { Parent = O.Form, Dock = DockStyle.Bottom, Height = ScaleImage(42) };
            O.Info = new AcLabel { Parent = O.Bar, AutoSize = true };
            O.Info.SetBounds(ScaleImage(8), ScaleImage(28), ScaleImage(300), ScaleImage(14));
            O.X = ScaleImage(8);
            O.AddButton("Laden...", O.LoadFromFile);
            O.AddButton("Einfügen", O.PasteFromClipboard);
            O.AddButton("Kopieren", O.CopyToClipboard);
            O.AddButton("Löschen", O.ClearImage);
            Control OK = new AcButton { Parent = O.Bar, Text = "OK", Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
            OK.SetBounds(O.Bar.Width - ScaleImage(170), ScaleImage(8), ScaleImage(75), ScaleImage(25));
            Control Cancel = new AcButton { Parent = O.Bar, Text = "Abbrechen", Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
            Cancel.SetBounds(O.Bar.Width - ScaleImage(88), ScaleImage(8), ScaleImage(75), ScaleImage(25));
            OK.Click += O.OkClick;
            Cancel.Click += O.CancelClick;
            O.Form.KeyDown += O.FormKeyDown;
            // Decodes the passed bytes first, so the picture and info label are filled before the
            // form is shown.
            O.UpdateImage();
            try {
                bool Result = O.Form.ShowDialog() == DialogResult.OK;
                if (Result) {
                    AData = O.Data;
                }
                return Result;
            } finally { O.Picture.Image?.Dispose(); }
        } finally { O.Form?.Dispose(); }
    }

    /// <summary>
    /// ScaleMemo, ScaleText and ScaleImage each just return ReportUi.S of the value.
    /// </summary>
    internal static int ScaleMemo(int AValue)
    {
        return ReportUi.S(AValue);
    }

    internal static int ScaleText(int AValue)
    {
        return ReportUi.S(AValue);
    }

    internal static int ScaleImage(int AValue)
    {
        return ReportUi.S(AValue);
    }
}

/// <summary>
/// Toggles a result grid below the memo of an EditMemo dialog. Show grows the form, runs the fetch
/// delegate and fills the second panel. Release frees the grid and table, removes the status label,
/// shrinks the form back and restores the button caption. When the panel is already collapsed,
/// Release only frees data and resets the caption.
/// </summary>
internal class SqlPreview
{
    /// <summary>
    /// Row limit passed to the fetch delegate. A result with this many rows is reported as only the
    /// first rows.
    /// </summary>
    private const int PREVIEW_ROWS = 1000;

    private readonly AcForm FForm;
    private readonly AcSplitContainer FSplit;
    private readonly AcMemo FMemo;
    private readonly Func<string, int, DataTable?> FFetch;

    private Control? FButton;
    private AcLabel? FStatus;
    private AcGridView? FGrid;
    private DataTable? FDataSet;
    /// <summary>
    /// Height that Show added to the form and Release subtracts again. It stays 0 when the form was
    /// not in its normal window state.
    /// </summary>
    private int FGrow;

    public SqlPreview(AcForm AForm, AcSplitContainer ASplit, AcMemo AMemo, Func<string, int, DataTable?> AFetch)
    {
        FForm = AForm;
        FSplit = ASplit;
        FMemo = AMemo;
        FFetch = AFetch;
    }

    private static int S(int AValue)
    {
        return ReportUi.S(AValue);
    }

    /// <summary>
    /// The collapsed state of the second panel serves as the toggle flag.
    /// </summary>
    public void ButtonClick(Control ASender)
    {
        FButton = ASender;
        if (FSplit.Panel2Collapsed) {
            Show();
        } else {
            Release();
        }
    }

    private void FreeData()
    {
        FGrid?.Dispose();
        FGrid = null;
        FDataSet?.Dispose();
        FDataSet = null;
    }

    public void Release()
    {
        FreeData();
        if (!FSplit.Panel2Collapsed) {
            FStatus?.Dispose();
            FStatus = null;
            FSplit.Panel2Collapsed = true;
            if (FGrow > 0) {
                FForm.Height -= FGrow;
            }
            FGrow = 0;
        }
        if (FButton != null) {
            FButton.Text = "Vorschau";
        }
    }

    private void Show()
    {
        if (FForm.WindowState == FormWindowState.Normal) {
            Rectangle Area = Screen.FromControl(FForm).WorkingArea;
            // Growth is capped at S(244) and at the free working-area height. With S(244) at 244,
            // a working area 900 high and a form 780 high, the form grows by min(244, 120) = 120.
            FGrow = Math.Min(S(244), Math.Max(0, Area.Height - FForm.Height));
            FForm.Height = FForm.Height + FGrow;
            // Moves the form up so its bottom stays inside the working area, but never above the
            // area's top.
            if (FForm.Top + FForm.Height > Area.Bottom) {
                FForm.Top = Math.Max(Area.Top, Area.Bottom - FForm.Height);
            }
        }
        FSplit.Panel2Collapsed = false;
        // Leaves about S(240) for the preview panel while the memo keeps at least S(40).
        FSplit.SplitterDistance = Math.Max(S(40), FSplit.Height - S(240));
        FStatus = new AcLabel { Parent = FSplit.Panel2, Dock = DockStyle.Bottom, AutoSize = false, Height = S(34), Padding = new Padding(3) };
        FButton!.Text = "Vorschau schließen";
        // The wait cursor covers the fetch; the finally restores the default cursor.
        Cursor.Current = Cursors.WaitCursor;
        try {
            FDataSet = FFetch(FMemo.Text, PREVIEW_ROWS);
            FGrid = new AcGridView { Name = "PreviewGrid", Parent = FSplit.Panel2, Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, AllowUserToDeleteRows = false,
                                     AutoGenerateColumns = true, DataSource = FDataSet, BackgroundColor = SystemColors.Window };
            // BringToFront makes the grid dock last, so it fills only the space above the status
            // label.
            FGrid.BringToFront();
            for (int C = 0; C < FGrid.Columns.Count; C++) {
                Type DataType = FDataSet!.Columns[C].DataType;
                // Integer and floating-point columns are right-aligned; all other types are
                // left-aligned.
                bool Number = DataType == typeof(int) || DataType == typeof(long) || DataType == typeof(short)
                           || DataType == typeof(double) || DataType == typeof(decimal) || DataType == typeof(float);
                FGrid.Columns[C].DefaultCellStyle.Alignment = Number ? DataGridViewContentAlignment.MiddleRight : DataGridViewContentAlignment.MiddleLeft;
                FGrid.Columns[C].Width = Math.Max(S(50), Math.Min(S(240), FGrid.Columns[C].Width));
            }
            if (FDataSet!.Rows.Count >= PREVIEW_ROWS) {
                FStatus.Text = String.Format("Die ersten {0} Datensätze", PREVIEW_ROWS);
            } else {
                FStatus.Text = String.Format("{0} Datensätze", FDataSet.Rows.Count);
            }
        } catch (Exception E) {
            // A failure in the fetch or the grid setup frees the partial grid and table and shows
            // the message in red. The panel stays open, so the button can still close it.
            FreeData();
            FStatus.ForeColor = Color.Red;
            FStatus.Text = E.Message;
        } finally {
            Cursor.Current = Cursors.Default;
        }
    }
}
}
