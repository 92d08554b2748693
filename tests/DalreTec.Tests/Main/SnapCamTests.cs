using System.Diagnostics;
using DalreTec.Snapcam;
using Microsoft.Win32;
using Zentevik.Controls;

namespace DalreTec.Tests;

[Collection("WinForms")]
public class SnapCamTests
{
	[Fact]
	public void SnapCam_takes_its_picture_through_ffmpeg_from_the_input_the_camera_setting_names()
	{
		// Der Ersatz ohne Kamera (README: Camera): ffmpegs Testbild in der Einstellung Settings\User SnapCam
		const string standIn = "-re -f lavfi -i testsrc=size=320x240:rate=25";
		// The setting is written before the dialog is created.
		using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\DALRETEC Automotive\Settings\User"))
			key.SetValue("SnapCam", standIn);
		using var dialog = new SnapCamDialog();
		var watch = Stopwatch.StartNew();
		// A second timer keeps polling while the step itself returns at once. It checks every 50
		// ms.
		using var wait = new System.Windows.Forms.Timer { Interval = 50 };
		using var modal = new Modal(form =>
		{
			// Sobald das erste Bild von ffmpeg im Livebild steht, aufnehmen (der Dialog startet ffmpeg erst nach dem Zeigen)
			var live = Modal.Find<AcTablePanel>(form, "GridPanel").Controls.OfType<AcPictureBox>().Single();
			wait.Tick += (_, _) =>
			{
				// After 15 s OK is clicked even without a picture, and the size assert below then
				// fails.
				if (live.Image == null && watch.Elapsed.TotalSeconds < 15)
					return;
				wait.Stop();
				Modal.Click(form, "OkButton");
			};
			wait.Start();
		});
		Assert.Equal(DialogResult.OK, dialog.ShowDialog());
		Assert.Equal(new[] { nameof(SnapCamDialog) }, modal.Seen);
		var cameras = Modal.Find<AcComboBox>(dialog, "ComboBox1");
		// The camera list shows the input taken from the setting.
		Assert.Equal(standIn, cameras.Items[cameras.ItemIndex]);
		// Die Aufnahme hat die Größe der gelesenen Bilder (ohne Bild 1920 x 1080)
		Assert.Equal(new Size(320, 240), dialog.SnapShot.Size);
	}
}
