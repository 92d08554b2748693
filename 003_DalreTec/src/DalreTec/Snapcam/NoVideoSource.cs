using DalreTec.Base;

namespace DalreTec.Snapcam;

/// <summary>
/// Videoquelle, wenn kein ffmpeg gefunden wurde: keine Geräte, keine Bilder.
/// Der SnapCam-Dialog meldet dann, dass keine Videoquelle vorhanden ist.
/// </summary>
public sealed class NoVideoSource : IVideoSource
{
	public IReadOnlyList<string> Devices => [];

	// Ohne Quelle gibt es nichts zu starten, anzuhalten oder fortzusetzen.
	public void Start(string device) { }

	public void Stop() { }

	public void Pause() { }

	public void Resume() { }

	public Bitmap GetFrame() => null;

	/// <summary>
	/// Shows the same error the dialog shows for an empty device list.
	/// </summary>
	public void ShowProperties() => Dialogs.DX_ShowError(Res.Message.NoVideoSourceFoundRecording);

	public void Dispose() { }
}
