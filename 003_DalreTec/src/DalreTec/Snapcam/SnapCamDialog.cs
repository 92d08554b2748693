/*
 * Shows a live camera feed in one, two or three tiles and combines the captured tiles into one
 * bitmap, which is returned through SnapShot. A WinForms timer polls the video source every 40 ms.
 * Each tick paints either the newest frame or the frozen snapshot into the current tile's picture
 * box. Clicking a tile, pressing Enter or pressing OK copies the current frame into that tile's
 * entry in _snapBitmaps. OK then draws those snapshots into _resultBitmap according to the chosen
 * split layout and closes with DialogResult.OK. The chosen camera name is stored under a
 * current-user registry key and selected again when the form loads.
 */
using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Threading;
using DalreTec;
using static DalreTec.Base.Res;
using static DalreTec.Base.Res.Term;
using static DalreTec.Base.Res.Command;
using DalreTec.Base;
using Zentevik.Controls;
using System.Windows.Forms;
using static DalreTec.Base.ImageLists;

namespace DalreTec.Snapcam;

public class SnapCamDialog: BaseForm
{
	private bool _activated;
	/// <summary>
	/// Chosen once per dialog: an ffmpeg-backed source when the path returned by the locator exists
	/// on disk, otherwise a NoVideoSource, which CameraChanged will not restart.
	/// </summary>
	private IVideoSource _video = File.Exists(Main.FfmpegLocator.Find()) ? new FfmpegVideoSource() : new NoVideoSource();

	#region Properties

	/// <summary>
	/// 40 ms gives about 25 ticks per second.
	/// </summary>
	private readonly System.Windows.Forms.Timer _timer = new() { Interval = 40 };
	/// <summary>
	/// True while the current tile shows the live feed; false once its content has been frozen.
	/// </summary>
	private bool _activeStream = true;
	/// <summary>
	/// The constructor replaces this with three 1920x1080 bitmaps, one per tile; three is the
	/// largest tile count, used by the VR split.
	/// </summary>
	private Bitmap[] _snapBitmaps = [];
	private Bitmap  _resultBitmap = new(1, 1);
	/// <summary>
	/// Latest frame from the video source; it is disposed only when a newer frame replaces it, so
	/// FrameHit and OkClick can still read it.
	/// </summary>
	private Bitmap? _videoBitmap;
	private FrameSplit _frameSplit;
	/// <summary>
	/// Tile that receives live frames, from 0 to _liveBoxes.Length - 1; reset to 0 on every layout
	/// change.
	/// </summary>
	private int _frameIndex;

	/// <summary>
	/// Filled by OkClick; until then it is a blank 1920x1080 bitmap.
	/// </summary>
	public Bitmap SnapShot => _resultBitmap;

	private AcPictureBox[] _liveBoxes = [];

	#endregion

	internal Zentevik.Controls.DPanel Panel1 = null!;
	internal Zentevik.Controls.AcButton OkButton = null!;
	internal Zentevik.Controls.AcButton BitBtn1 = null!;
	internal Zentevik.Controls.AcButton FrameTotalButton = null!;
	internal Zentevik.Controls.AcButton FrameVSplitButton = null!;
	internal Zentevik.Controls.AcButton FrameHSplitButton = null!;
	internal Zentevik.Controls.AcButton FrameRVSplitButton = null!;
	internal Zentevik.Controls.DPanel Panel2 = null!;
	internal Zentevik.Controls.AcComboBox ComboBox1 = null!;
	internal Zentevik.Controls.AcCheckBox CheckBox_Mirror = null!;
	internal Zentevik.Controls.AcButton BitBtn_Properties = null!;
	internal Zentevik.Controls.AcTablePanel GridPanel = null!;

	/// <summary>
	/// BuildControls must run first because the handlers below attach to controls it creates;
	/// CreateLiveBoxes runs last because it needs GridPanel and the default _frameSplit.
	/// </summary>
	public SnapCamDialog()
	{
		BuildControls();

		_snapBitmaps = new Bitmap[3];
		for(int i = 0; i < _snapBitmaps.Length; i++)
		{
			_snapBitmaps[i] = BlankBitmap(1920, 1080);
		}
		_resultBitmap = BlankBitmap(1920, 1080);

		FrameTotalButton.Click   += (_,_) => FrameButtonClick(FrameSplit.fsTotal);
		FrameVSplitButton.Click += (_,_) => FrameButtonClick(FrameSplit.fsVSplit);
		FrameHSplitButton.Click += (_,_) => FrameButtonClick(FrameSplit.fsHSplit);
		FrameRVSplitButton.Click   += (_,_) => FrameButtonClick(FrameSplit.fsVRSplit);

		BitBtn_Properties.Click += (_,_) => _video.ShowProperties();
		BitBtn1.Click           += (_,_) => { DialogResult = DialogResult.Cancel; Close(); };
		OkButton.Click          += (_,_) => OkClick();
		ComboBox1.TextChanged   += (_,_) => CameraChanged();
		_timer.Tick += (_,_) => TimerTick();

		KeyPreview = true;
		KeyDown += FormKeyDown;
		Load    += (_,_) => FormLoad();
		// The timer is stopped before the video so no tick reads from a stopped source.
		FormClosing += (_,_) => { _timer.Stop(); _video.Stop(); };
		VisibleChanged += (_,_) => { if(Visible) FormShowCam(); };
		Deactivate += (_,_) => _timer.Stop();
		// The timer runs only while the dialog is active and at least one device was found.
		Activated  += (_,_) => { if(_devicesLoaded && Visible) _timer.Start(); };

		CreateLiveBoxes();
	}

	private bool _devicesLoaded;

	/// <summary>
	/// The _loadingCameras flag keeps CameraChanged from restarting the stream or overwriting the
	/// saved camera while the list is filled and selected in code.
	/// </summary>
	private void FormLoad()
	{
		_loadingCameras = true;
		ComboBox1.Items.Clear();
		foreach(string d in _video.Devices)
			ComboBox1.Items.Add(d);
		_loadingCameras = false;

		if(ComboBox1.Items.Count < 1)
		{
			Dialogs.DX_ShowError(Res.Message.NoVideoSourceFoundRecording);
			// BeginInvoke delays the close until the Load handler has returned.
			BeginInvoke(new System.Action(() => { DialogResult = DialogResult.Cancel; Close(); }));
			return;
		}

		_devicesLoaded = true;
		string saved = GetCamera();
		_loadingCameras = true;
		// Example: with a saved "Cam B" at list index 1, index 1 is selected; an empty or unlisted
		// name selects 0.
		ComboBox1.ItemIndex = (saved != "" && ComboBox1.Items.IndexOf(saved) >= 0)
			? ComboBox1.Items.IndexOf(saved) : 0;
		_loadingCameras = false;

		// When the form is not yet visible, the VisibleChanged handler starts the camera instead.
		if(Visible)
			FormShowCam();
	}

	/// <summary>
	/// Returns early until devices are loaded and one is selected. DoEvents processes pending
	/// window messages before the source is started.
	/// </summary>
	private void FormShowCam()
	{
		if(!_devicesLoaded || ComboBox1.ItemIndex < 0) return;
		Application.DoEvents();
		_video.Start(ComboBox1.Items[ComboBox1.ItemIndex].ToString());
		_activeStream = true;
		_timer.Start();
	}

	private const string UserKey = @"Software\DALRETEC Automotive\Settings\User";

	/// <summary>
	/// Any registry error, missing key or missing value yields "", which FormLoad treats as "no
	/// saved camera".
	/// </summary>
	internal static string GetCamera()
	{
		try
		{
			using var k = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(UserKey);
			return k?.GetValue("SnapCam") as string ?? "";
		}
		catch(System.Exception)
		{
			return "";
		}
	}

	/// <summary>
	/// CreateSubKey creates the key when it is absent; errors are swallowed, so in that case the
	/// choice is just not remembered.
	/// </summary>
	private static void SetCamera(string name)
	{
		try
		{
			using var k = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(UserKey)!;
			k.SetValue("SnapCam", name);
		}
		catch(System.Exception)
		{
		}
	}

	/// <summary>
	/// The timer is stopped and the video paused while the snapshots are blanked and the picture
	/// boxes rebuilt, so no tick draws into boxes that are being replaced.
	/// </summary>
	private void FrameButtonClick(FrameSplit split)
	{
		_timer.Stop();
		_video.Pause();

		_frameSplit = split;
		_frameIndex = 0;

		foreach(var b in _snapBitmaps)
			FillBackground(b);

		CreateLiveBoxes();
		_activeStream = true;
		_video.Resume();
		_timer.Start();
	}

	/// <summary>
	/// There are three cases. Choosing another tile repaints the old tile from its stored snapshot
	/// and makes the new tile live. Choosing the live tile copies the latest frame into its
	/// snapshot and freezes it. Choosing a frozen tile makes it live again.
	/// </summary>
	private void FrameHit(int index)
	{
		// Out-of-range indices are ignored.
		if(index < 0 || index >= _liveBoxes.Length)
			return;

		// vastleggen: live stream -> snapshot
		if(_frameIndex != index)
		{
			DrawStretched(_liveBoxes[_frameIndex], _snapBitmaps[_frameIndex], live: false, index: _frameIndex);
			_frameIndex = index;
			_activeStream = true;
		}
		else if(_activeStream)
		{
			Bitmap? src = _videoBitmap;
			if(src != null)
			{
				using Graphics g = Graphics.FromImage(_snapBitmaps[_frameIndex]);
				g.InterpolationMode = InterpolationMode.HighQualityBicubic;
				// The frame is scaled to the full 1920x1080 snapshot; cropping for the split
				// happens later through SourceRectFor.
				g.DrawImage(src, new Rectangle(0, 0, _snapBitmaps[_frameIndex].Width, _snapBitmaps[_frameIndex].Height));
			}
			_activeStream = false;
		}
		else
		{
			_activeStream = true;
		}

		CreateLiveBoxesHighlight();
	}

	/// <summary>
	/// Any exception shows one error and stops the timer, so no error dialog is raised on every
	/// later tick.
	/// </summary>
	private void TimerTick()
	{
		try
		{
			if(_frameIndex < 0 || _frameIndex >= _liveBoxes.Length)
				return;

			if(_activeStream)
			{
				Bitmap? frame = _video.GetFrame();
				if(frame != null)
				{
					_videoBitmap?.Dispose();
					_videoBitmap = frame;
					DrawStretched(_liveBoxes[_frameIndex], _videoBitmap, live: true);
				}
			}
			else
			{
				DrawStretched(_liveBoxes[_frameIndex], _snapBitmaps[_frameIndex], live: false);
			}
		}
		catch(System.Exception)
		{
			Dialogs.DX_ShowError(Res.Message.ErrorInTheSnapCamTimer);
			_timer.Stop();
		}
	}

	private void DrawStretched(AcPictureBox box, Bitmap? source, bool live)
		=> DrawStretched(box, source, live, _frameIndex);

	/// <summary>
	/// Renders into a fresh canvas the size of the box, at least 1x1 so zero-sized boxes during
	/// layout still work. The source is cropped with SourceRectFor for the given tile index. When
	/// Mirror is checked, translating by the width and scaling x by -1 flips the image
	/// horizontally. The old image is disposed only after the box holds the new one.
	/// </summary>
	private void DrawStretched(AcPictureBox box, Bitmap? source, bool live, int index)
	{
		// For live frames, a 5 px red border marks the tile that is recording.
		Bitmap canvas = BlankBitmap(Math.Max(1, box.Width), Math.Max(1, box.Height));
		using(Graphics cg = Graphics.FromImage(canvas))
		{
			cg.InterpolationMode = InterpolationMode.Default;
			Rectangle srcRect = SourceRectFor(source, _frameSplit, index);
			Rectangle dstRect = new(0, 0, canvas.Width, canvas.Height);
			if(CheckBox_Mirror.Checked)
			{
				cg.TranslateTransform(canvas.Width, 0);
				cg.ScaleTransform(-1, 1);
			}
			cg.DrawImage(source, dstRect, srcRect, GraphicsUnit.Pixel);
		}
		if(live)
		{
			using(Graphics cg = Graphics.FromImage(canvas))
			using(Pen pen = new(Color.Red, 5))
				cg.DrawRectangle(pen, 0, 0, canvas.Width - 1, canvas.Height - 1);
		}
		Image? old = box.Image;
		box.Image = canvas;
		old?.Dispose();
	}

	/// <summary>
	/// Picks the part of a frame that matches a tile's shape. Examples for 1920x1080: VSplit gives
	/// (0,270,1920,540), the middle half of the height. HSplit and VR tile 0 give (480,0,960,1080),
	/// the middle half of the width. VR tiles 1 and 2 and Total use the whole frame.
	/// </summary>
	private static Rectangle SourceRectFor(Bitmap s, FrameSplit split, int index)
	{
		return split switch
		{
			FrameSplit.fsVSplit  => new Rectangle(0, s.Height / 4, s.Width, s.Height / 2),
			FrameSplit.fsHSplit  => new Rectangle(s.Width / 4, 0, s.Width / 2, s.Height),
			FrameSplit.fsVRSplit when index == 0 => new Rectangle(s.Width / 4, 0, s.Width / 2, s.Height),
			_ => new Rectangle(0, 0, s.Width, s.Height),
		};
	}

	/// <summary>
	/// If the current tile is still live, FrameHit captures it first. The result takes the size of
	/// the last frame, or 1920x1080 when none arrived. For w=1920, h=1080 in HSplit, each
	/// snapshot's 960x1080 middle crop fills one half. In VR, the left half takes the crop of
	/// snapshot 0, and snapshots 1 and 2 are scaled whole into the two 960x540 right quarters.
	/// </summary>
	private void OkClick()
	{
		if(_activeStream)
			FrameHit(_frameIndex);

		int w = _videoBitmap?.Width ?? 1920;
		int h = _videoBitmap?.Height ?? 1080;
		_resultBitmap.Dispose();
		_resultBitmap = BlankBitmap(w, h);

		using(Graphics g = Graphics.FromImage(_resultBitmap))
		{
			g.InterpolationMode = InterpolationMode.HighQualityBicubic;
			switch(_frameSplit)
			{
				case FrameSplit.fsTotal:
					g.DrawImage(_snapBitmaps[0], new Rectangle(0, 0, w, h));
					break;
				case FrameSplit.fsHSplit:
					g.DrawImage(_snapBitmaps[0],
						new Rectangle(0, 0, w / 2, h),
						SourceRectFor(_snapBitmaps[0], FrameSplit.fsHSplit, 0),
						GraphicsUnit.Pixel);
					g.DrawImage(_snapBitmaps[1],
						new Rectangle(w / 2, 0, w / 2, h),
						SourceRectFor(_snapBitmaps[1], FrameSplit.fsHSplit, 0),
						GraphicsUnit.Pixel);
					break;
				case FrameSplit.fsVSplit:
					g.DrawImage(_snapBitmaps[0],
						new Rectangle(0, 0, w, h / 2),
						SourceRectFor(_snapBitmaps[0], FrameSplit.fsVSplit, 0),
						GraphicsUnit.Pixel);
					g.DrawImage(_snapBitmaps[1],
						new Rectangle(0, h / 2, w, h / 2),
						SourceRectFor(_snapBitmaps[1], FrameSplit.fsVSplit, 0),
						GraphicsUnit.Pixel);
					break;
				case FrameSplit.fsVRSplit:
					g.DrawImage(_snapBitmaps[0],
						new Rectangle(0, 0, w / 2, h),
						SourceRectFor(_snapBitmaps[0], FrameSplit.fsVRSplit, 0),
						GraphicsUnit.Pixel);
					g.DrawImage(_snapBitmaps[1], new Rectangle(w / 2, 0, w / 2, h / 2));
					g.DrawImage(_snapBitmaps[2], new Rectangle(w / 2, h / 2, w / 2, h / 2));
					break;
			}
			DrawSplitLines(g, w, h);
		}

		// Blanks the snapshots so the next capture starts from empty tiles.
		foreach(var b in _snapBitmaps)
			FillBackground(b);

		DialogResult = DialogResult.OK;
		Close();
	}

	/// <summary>
	/// Draws 5 px lines in the control color over the seams. Example for 1920x1080 VR: a vertical
	/// line at x=960 over the full height and a horizontal line at y=540 from x=960 to the right
	/// edge. Total draws nothing.
	/// </summary>
	private void DrawSplitLines(Graphics g, int w, int h)
	{
		using Pen p = new(SystemColors.Control, 5);
		switch(_frameSplit)
		{
			case FrameSplit.fsVSplit:
				g.DrawLine(p, 0, h / 2, w - 1, h / 2);
				break;
			case FrameSplit.fsHSplit:
				g.DrawLine(p, w / 2, 0, w / 2, h - 1);
				break;
			case FrameSplit.fsVRSplit:
				g.DrawLine(p, w / 2, 0, w / 2, h - 1);
				g.DrawLine(p, w / 2, h / 2, w - 1, h / 2);
				break;
		}
	}

	/// <summary>
	/// Ignored while the list is filled in code, when nothing is selected, or when there is no real
	/// video source; otherwise the stream is restarted on the new device and the choice is saved.
	/// </summary>
	private void CameraChanged()
	{
		if(_loadingCameras || ComboBox1.ItemIndex < 0 || _video is NoVideoSource)
			return;
		_timer.Stop();
		_video.Stop();
		SetCamera(ComboBox1.Items[ComboBox1.ItemIndex].ToString());
		_video.Start(ComboBox1.Items[ComboBox1.ItemIndex].ToString());
		_timer.Start();
	}

	private bool _loadingCameras;

	/// <summary>
	/// KeyPreview lets the form see keys before the focused control. Escape sets the current tile
	/// to frozen, so later ticks show its stored snapshot without capturing a new frame.
	/// </summary>
	private void FormKeyDown(object? sender, KeyEventArgs e)
	{
		switch(e.KeyCode)
		{
			case Keys.Escape:
				_activeStream = false;
				e.Handled = true;
				break;
			case Keys.Enter:
				e.Handled = true;
				// Enter captures the current tile (if it was already frozen, this call makes it
				// live again). It then finishes through OkClick on the layout's last tile, or
				// moves to the next tile. Example: HSplit on tile 0 gives FrameHit(0), then
				// FrameHit(1).
				FrameHit(_frameIndex);
				bool isLast = _frameSplit == FrameSplit.fsTotal ? true
					: (_frameSplit == FrameSplit.fsVSplit || _frameSplit == FrameSplit.fsHSplit) ? _frameIndex == 1
					: _frameIndex == 2;
				if(isLast)
					OkClick();
				else
					FrameHit(_frameIndex + 1);
				break;
		}
	}

	/// <summary>
	/// Grid shapes: Total is 1x1 with one box, VSplit is one column by two rows, HSplit is two
	/// columns by one row. VR is 2x2 with three boxes: box 0 sits in column 0 and spans both rows,
	/// and boxes 1 and 2 fill column 1 at rows 0 and 1.
	/// </summary>
	private void CreateLiveBoxes()
	{
		GridPanel.Controls.Clear();
		GridPanel.ColumnStyles.Clear();
		GridPanel.RowStyles.Clear();
		int cols = (_frameSplit == FrameSplit.fsHSplit || _frameSplit == FrameSplit.fsVRSplit) ? 2 : 1;
		int rows = (_frameSplit == FrameSplit.fsVSplit || _frameSplit == FrameSplit.fsVRSplit) ? 2 : 1;
		int num  = (_frameSplit == FrameSplit.fsTotal) ? 1 : (_frameSplit == FrameSplit.fsVRSplit) ? 3 : 2;

		GridPanel.ColumnCount = cols;
		GridPanel.RowCount = rows;
		for(int i = 0; i < cols; i++)
			GridPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f / cols));
		for(int i = 0; i < rows; i++)
			GridPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 100f / rows));

		_liveBoxes = new AcPictureBox[num];
		for(int i = 0; i < num; i++)
		{
			// Tag holds the tile index that the click handler passes to FrameHit.
			var box = new AcPictureBox { Dock = DockStyle.Fill, SizeMode = PictureBoxSizeMode.StretchImage, Tag = i };
			box.Click += (_,_) => FrameHit((int)box.Tag);
			_liveBoxes[i] = box;
			bool vr = _frameSplit == FrameSplit.fsVRSplit;
			GridPanel.Controls.Add(box, vr ? (i == 0 ? 0 : 1) : i % cols, vr ? (i == 0 ? 0 : i - 1) : i / cols);
			if(vr && i == 0)
				GridPanel.SetRowSpan(box, 2);
		}
	}

	/// <summary>
	/// A 3D border marks the current tile.
	/// </summary>
	private void CreateLiveBoxesHighlight()
	{
		for(int i = 0; i < _liveBoxes.Length; i++)
			_liveBoxes[i].BorderStyle = i == _frameIndex ? BorderStyle.Fixed3D : BorderStyle.None;
	}

	/// <summary>
	/// New bitmaps are filled with the form's Control color so empty tiles and seams match the
	/// dialog.
	/// </summary>
	private static Bitmap BlankBitmap(int w, int h)
	{
		Bitmap b = new(w, h);
		FillBackground(b);
		return b;
	}

	private static void FillBackground(Bitmap b)
	{
		using Graphics g = Graphics.FromImage(b);
		g.Clear(SystemColors.Control);
	}

	/// <summary>
	/// Panel2 at the top holds the camera list, the mirror checkbox and the properties button.
	/// Panel1 at the bottom holds the layout buttons on the left and OK/Cancel on the right, each
	/// inside a margin panel for padding. GridPanel fills the rest.
	/// </summary>
	private void BuildControls()
	{
		AutoScaleDimensions = new System.Drawing.SizeF(96, 96);
		AutoScaleMode = AutoScaleMode.Dpi;
		SuspendLayout();
		ClientSize = new System.Drawing.Size(738, 518);
		FormBorderStyle = FormBorderStyle.FixedToolWindow;
		Text = DalretecCameraSnap;
		KeyPreview = true;
		StartPosition = FormStartPosition.CenterParent;

		Panel1 = new Zentevik.Controls.DPanel { Name = "Panel1" };
		Panel1.SetBounds(0, 467, 738, 51);
		Panel1.Dock = DockStyle.Bottom;
		Panel1.TabIndex = 0;

		OkButton = new Zentevik.Controls.AcButton { Name = "OkButton" };
		OkButton.SetBounds(570, 5, 159, 41);
		OkButton.Dock = DockStyle.Fill;
		OkButton.Text = Command.OK;
		OkButton.Glyph = ImageLists.LoadGlyph("dalretec.snapcam.main.OkButton", 2);
		OkButton.GlyphFrames = 2;
		OkButton.TabIndex = 0;

		BitBtn1 = new Zentevik.Controls.AcButton { Name = "BitBtn1" };
		BitBtn1.SetBounds(434, 5, 128, 41);
		BitBtn1.Dock = DockStyle.Fill;
		BitBtn1.Text = Command.Cancel;
		BitBtn1.Glyph = ImageLists.LoadGlyph("dalretec.snapcam.main.BitBtn1", 2);
		BitBtn1.GlyphFrames = 2;
		BitBtn1.TabIndex = 1;

		FrameTotalButton = new Zentevik.Controls.AcButton { Name = "FrameTotalButton" };
		FrameTotalButton.SetBounds(5, 5, 48, 41);
		FrameTotalButton.Dock = DockStyle.Fill;
		FrameTotalButton.Glyph = ImageLists.LoadGlyph("dalretec.snapcam.main.FrameTotalButton", 1);
		FrameTotalButton.GlyphFrames = 1;
		FrameTotalButton.TabStop = false;
		FrameTotalButton.TabIndex = 2;

		FrameVSplitButton = new Zentevik.Controls.AcButton { Name = "FrameVSplitButton" };
		FrameVSplitButton.SetBounds(61, 5, 48, 41);
		FrameVSplitButton.Dock = DockStyle.Fill;
		FrameVSplitButton.Tag = FrameSplit.fsVSplit;
		FrameVSplitButton.Glyph = ImageLists.LoadGlyph("dalretec.snapcam.main.FrameVSplitButton", 1);
		FrameVSplitButton.GlyphFrames = 1;
		FrameVSplitButton.TabStop = false;
		FrameVSplitButton.TabIndex = 3;

		FrameHSplitButton = new Zentevik.Controls.AcButton { Name = "FrameHSplitButton" };
		FrameHSplitButton.SetBounds(117, 5, 48, 41);
		FrameHSplitButton.Dock = DockStyle.Fill;
		FrameHSplitButton.Tag = FrameSplit.fsHSplit;
		FrameHSplitButton.Glyph = ImageLists.LoadGlyph("dalretec.snapcam.main.FrameHSplitButton", 1);
		FrameHSplitButton.GlyphFrames = 1;
		FrameHSplitButton.TabStop = false;
		FrameHSplitButton.TabIndex = 4;

		FrameRVSplitButton = new Zentevik.Controls.AcButton { Name = "FrameRVSplitButton" };
		FrameRVSplitButton.SetBounds(173, 5, 48, 41);
		FrameRVSplitButton.Dock = DockStyle.Fill;
		FrameRVSplitButton.Tag = FrameSplit.fsVRSplit;
		FrameRVSplitButton.Glyph = ImageLists.LoadGlyph("dalretec.snapcam.main.FrameRVSplitButton", 1);
		FrameRVSplitButton.GlyphFrames = 1;
		FrameRVSplitButton.TabStop = false;
		FrameRVSplitButton.TabIndex = 5;

		Zentevik.Controls.DPanel mBitBtn1 = new(){ Name = "BitBtn1_Margin", Dock = DockStyle.Right, Padding = new Padding(4, 4, 4, 4), Bordered = false };
		mBitBtn1.Width = 136; mBitBtn1.Height = 49;
		BitBtn1.Dock = DockStyle.Fill;
		mBitBtn1.Controls.Add(BitBtn1);
		Panel1.Controls.Add(mBitBtn1);

		Zentevik.Controls.DPanel mOkButton = new(){ Name = "OkButton_Margin", Dock = DockStyle.Right, Padding = new Padding(4, 4, 8, 4), Bordered = false };
		mOkButton.Width = 171; mOkButton.Height = 49;
		OkButton.Dock = DockStyle.Fill;
		mOkButton.Controls.Add(OkButton);
		Panel1.Controls.Add(mOkButton);

		Zentevik.Controls.DPanel mFrameRVSplitButton = new(){ Name = "FrameRVSplitButton_Margin", Dock = DockStyle.Left, Padding = new Padding(4, 4, 4, 4), Bordered = false };
		mFrameRVSplitButton.Width = 56; mFrameRVSplitButton.Height = 49;
		FrameRVSplitButton.Dock = DockStyle.Fill;
		mFrameRVSplitButton.Controls.Add(FrameRVSplitButton);
		Panel1.Controls.Add(mFrameRVSplitButton);

		Zentevik.Controls.DPanel mFrameHSplitButton = new(){ Name = "FrameHSplitButton_Margin", Dock = DockStyle.Left, Padding = new Padding(4, 4, 4, 4), Bordered = false };
		mFrameHSplitButton.Width = 56; mFrameHSplitButton.Height = 49;
		FrameHSplitButton.Dock = DockStyle.Fill;
		mFrameHSplitButton.Controls.Add(FrameHSplitButton);
		Panel1.Controls.Add(mFrameHSplitButton);

		Zentevik.Controls.DPanel mFrameVSplitButton = new(){ Name = "FrameVSplitButton_Margin", Dock = DockStyle.Left, Padding = new Padding(4, 4, 4, 4), Bordered = false };
		mFrameVSplitButton.Width = 56; mFrameVSplitButton.Height = 49;
		FrameVSplitButton.Dock = DockStyle.Fill;
		mFrameVSplitButton.Controls.Add(FrameVSplitButton);
		Panel1.Controls.Add(mFrameVSplitButton);

		Zentevik.Controls.DPanel mFrameTotalButton = new(){ Name = "FrameTotalButton_Margin", Dock = DockStyle.Left, Padding = new Padding(4, 4, 4, 4), Bordered = false };
		mFrameTotalButton.Width = 56; mFrameTotalButton.Height = 49;
		FrameTotalButton.Dock = DockStyle.Fill;
		mFrameTotalButton.Controls.Add(FrameTotalButton);
		Panel1.Controls.Add(mFrameTotalButton);

		Panel2 = new Zentevik.Controls.DPanel { Name = "Panel2" };
		Panel2.SetBounds(0, 0, 738, 49);
		Panel2.Dock = DockStyle.Top;
		Panel2.TabIndex = 1;

		ComboBox1 = new Zentevik.Controls.AcComboBox { Name = "ComboBox1" };
		ComboBox1.SetBounds(5, 11, 217, 23);
		ComboBox1.TabIndex = 0;

		CheckBox_Mirror = new Zentevik.Controls.AcCheckBox { Name = "CheckBox_Mirror" };
		CheckBox_Mirror.SetBounds(251, 13, 102, 17);
		CheckBox_Mirror.Text = Mirror;
		CheckBox_Mirror.TabIndex = 1;

		BitBtn_Properties = new Zentevik.Controls.AcButton { Name = "BitBtn_Properties" };
		BitBtn_Properties.SetBounds(605, 5, 130, 39);
		BitBtn_Properties.Dock = DockStyle.Fill;
		BitBtn_Properties.Text = CameraOptions;
		BitBtn_Properties.Glyph = ImageLists.LoadGlyph("dalretec.snapcam.main.BitBtn_Properties", 3);
		BitBtn_Properties.GlyphFrames = 3;
		BitBtn_Properties.TabIndex = 2;

		Panel2.Controls.Add(ComboBox1);
		Panel2.Controls.Add(CheckBox_Mirror);

		Zentevik.Controls.DPanel mBitBtn_Properties = new(){ Name = "BitBtn_Properties_Margin", Dock = DockStyle.Right, Padding = new Padding(4, 4, 2, 4), Bordered = false };
		mBitBtn_Properties.Width = 136; mBitBtn_Properties.Height = 47;
		BitBtn_Properties.Dock = DockStyle.Fill;
		mBitBtn_Properties.Controls.Add(BitBtn_Properties);
		Panel2.Controls.Add(mBitBtn_Properties);

		GridPanel = new Zentevik.Controls.AcTablePanel { Name = "GridPanel" };
		GridPanel.SetBounds(0, 49, 738, 418);
		GridPanel.Dock = DockStyle.Fill;
		GridPanel.Text = "GridPanel";
		GridPanel.TabIndex = 2;

		// The fill control is added before the docked panels so that it takes only the space they
		// leave.
		Controls.Add(GridPanel);
		Controls.Add(Panel1);
		Controls.Add(Panel2);
		ResumeLayout(false);
	}
}
