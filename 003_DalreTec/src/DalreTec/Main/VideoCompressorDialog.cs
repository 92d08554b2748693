/*
 * Collects video files in a list and starts one ffmpeg process per existing file, encoding to
 * H.264 MP4 at the video and audio bitrates chosen in two combo boxes. The footer's Yes and Cancel
 * buttons serve as Compress and Close. Compress is kept from setting a dialog result and hides the
 * dialog itself once the processes are started. A user close hides the form rather than closing
 * it, so the instance and its file list survive for reuse.
 */
using Zentevik.Controls;
using DalreTec.Base;
using System.Diagnostics;
namespace DalreTec.Main;

public class VideoCompressorDialog : BaseDialog
{
    internal AcLabel Label1;
    internal AcLabel Label2;
    internal AcListBox FileList;
    internal AcButton AddImageButton;
    internal AcButton Button1;
    internal AcComboBox CompressionLevelBox;
    internal AcComboBox AudioQualityLevelBox;

    private readonly OpenFileDialog _openDialog = new() { Multiselect = true, Filter = "Videos|*.mp4;*.avi;*.mov;*.mkv;*.wmv;*.mpg;*.mpeg|Alle Dateien|*.*" };

    public VideoCompressorDialog()
    {
        BuildControls();

        AddImageButton.Click += AddImageButtonClick;
        Button1.Click += Button1Click;
        CompressButton.Click += CompressButtonClick;
        CloseButton.Click += (_, _) => { Close(); };

        // Defaults: index 3 selects 640 kbit/s video and index 1 selects 48 kbit/s audio.
        CompressionLevelBox.ItemIndex = 3;
        AudioQualityLevelBox.ItemIndex = 1;
    }

    /// <summary>
    /// Indexed by combo box position, so each array must keep the same order and count as its box's
    /// items. The values reach ffmpeg in kbit/s.
    /// </summary>
    public static readonly int[] VideoCompressionLevel = [ 5012, 2560, 1280, 640, 320 ];
    public static readonly int[] AudioQualityLevel = [ 24, 48, 96 ];

    protected override void OnFormClosing(FormClosingEventArgs e)
    {
        // Only user-initiated closes are turned into Hide; closes for other reasons, such as
        // application shutdown, go through.
        if (e.CloseReason == CloseReason.UserClosing)
        {
            e.Cancel = true;
            Hide();
        }

        base.OnFormClosing(e);
    }

    private void AddImageButtonClick(object sender, EventArgs e)
    {
        if (_openDialog.ShowDialog(this) != DialogResult.OK || _openDialog.FileNames.Length == 0)
            return;

        // Paths already in the list are not added again.
        foreach (var fileName in _openDialog.FileNames.Where(fileName => !FileList.Items.Contains(fileName)))
            FileList.Items.Add(fileName);
    }

    private void Button1Click(object sender, EventArgs e)
    {
        FileList.Items.Clear();
    }

    private void CompressButtonClick(object sender, EventArgs e)
    {
        // An empty list does nothing and leaves the dialog open.
        if (FileList.Items.Count == 0)
            return;

        foreach (var item in FileList.Items)
        {
            var sourceInputPath = Convert.ToString(item) ?? "";

            // Missing files are skipped without notice.
            if (File.Exists(sourceInputPath))
            {
                // Math.Max turns an unselected box (index -1) into the first entry.
                var videoQuality = VideoCompressionLevel[ Math.Max(0, CompressionLevelBox.ItemIndex) ].ToString();
                var audioQuality = AudioQualityLevel[ Math.Max(0, AudioQualityLevelBox.ItemIndex) ].ToString();
                // Example: C:\v\clip.avi becomes C:\v\clip_compressed.mp4 in the same folder, and
                // -y overwrites an existing output. With the default selections the arguments
                // carry -b:v 640K -b:a 48K.
                var destinationOutputPath = Path.Combine(Path.GetDirectoryName(sourceInputPath) ?? "", Path.GetFileNameWithoutExtension(sourceInputPath) + "_compressed.mp4");
                var startInfo = new ProcessStartInfo();
                startInfo.FileName = FfmpegLocator.Find();
                startInfo.Arguments = "-i \"" + sourceInputPath + "\" -pix_fmt yuv420p -b:v " + videoQuality + "K -b:a " + audioQuality + "K -c:v libx264 -y \"" + destinationOutputPath + "\"";
                startInfo.UseShellExecute = false;
                startInfo.WindowStyle = ProcessWindowStyle.Normal;
                // Processes are started without waiting, so all files encode at the same time and
                // the dialog hides while they run.
                Process.Start(startInfo);
            }
        }

        Hide();
    }

    internal AcButton CompressButton => YesButton;
    internal AcButton CloseButton => CancelButton;

    private void BuildControls()
    {
        // BuildFooter must come first because SetButtons and NoModalResult need the footer
        // buttons. The No button ends up hidden because no caption is passed for it.
        BuildFooter();
        SetButtons(Res.Term.Compress, Res.Command.Close);
        NoModalResult.Add(YesButton); // Compress soll nicht das Formular schließen
        SuspendLayout();
        ClientSize = new Size(764, 345);
        FormBorderStyle = FormBorderStyle.FixedDialog;
        Text = Res.Term.VideoCompressor;
        StartPosition = FormStartPosition.CenterParent;
        Label1 = new AcLabel { Name = "Label1" };
        Label1.SetBounds(572, 19, 109, 15);
        Label1.AutoSize = true;
        Label1.Text = Res.Term.VideoCompression;
        Label2 = new AcLabel { Name = "Label2" };
        Label2.SetBounds(572, 75, 65, 15);
        Label2.AutoSize = true;
        Label2.Text = Res.Term.SoundQuality;
        FileList = new AcListBox { Name = "FileList" };
        FileList.SetBounds(13, 13, 548, 276);
        FileList.TabIndex = 1;
        AddImageButton = new AcButton { Name = "AddImageButton" };
        AddImageButton.SetBounds(572, 217, 184, 33);
        AddImageButton.Text = Res.Command.Add;
        AddImageButton.TabIndex = 2;
        Button1 = new AcButton { Name = "Button1" };
        Button1.SetBounds(572, 256, 184, 33);
        Button1.Text = Res.Term.ClearList;
        Button1.TabIndex = 3;
        CompressionLevelBox = new AcComboBox { Name = "CompressionLevelBox" };
        CompressionLevelBox.SetBounds(572, 40, 184, 23);
        CompressionLevelBox.Items.AddRange(["Leicht", "Normal", "Stark", "Sehr stark", "Extrem"]);
        CompressionLevelBox.TabIndex = 4;
        AudioQualityLevelBox = new AcComboBox { Name = "AudioQualityLevelBox" };
        AudioQualityLevelBox.SetBounds(572, 96, 184, 23);
        AudioQualityLevelBox.Items.AddRange(["Normal", "Gut", "Sehr gut"]);
        AudioQualityLevelBox.TabIndex = 5;
        Controls.Add(Label1);
        Controls.Add(Label2);
        Controls.Add(FileList);
        Controls.Add(AddImageButton);
        Controls.Add(Button1);
        Controls.Add(CompressionLevelBox);
        Controls.Add(AudioQualityLevelBox);
        FooterPanel.SendToBack();
        ResumeLayout(false);
    }
}
