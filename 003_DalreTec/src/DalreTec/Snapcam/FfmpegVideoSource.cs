using System.Diagnostics;
using System.Text.RegularExpressions;
using DalreTec.Base;
using DalreTec.Main;

namespace DalreTec.Snapcam;

/// <summary>
/// Kamera über das ffmpeg-Programm: unter Windows DirectShow (dshow), sonst Video4Linux (v4l2).
/// ffmpeg schreibt die Bilder als MJPEG-Folge auf stdout; ein Lesethread trennt sie an den
/// JPEG-Markern (FFD8 … FFD9) und hält das jeweils neueste Bild bereit.
/// </summary>
public sealed class FfmpegVideoSource : IVideoSource
{
	/// <summary>
	/// Chooses both the ffmpeg input format (dshow or v4l2) and how devices are listed.
	/// </summary>
	private static readonly bool IsWindows = Environment.OSVersion.Platform is PlatformID.Win32NT or PlatformID.Win32Windows;

	private readonly object _lock = new();
	/// <summary>
	/// Filled only by ListDevices; a name missing here is turned into an input by InputArguments.
	/// </summary>
	private readonly Dictionary<string, string> _inputs = new();   // Anzeigename -> ffmpeg-Eingabe
	private List<string>? _devices;
	private Process? _process;
	private Thread? _reader;
	private string _device = "";
	private byte[]? _frame;
	private bool _newFrame;
	private volatile bool _paused;

	/// <summary>
	/// Scanned once on first access and cached; later reads do not rescan.
	/// </summary>
	public IReadOnlyList<string> Devices => _devices ??= ListDevices();

	public void Start(string device)
	{
		// Stopping first keeps at most one ffmpeg process and one reader thread alive.
		Stop();
		_device = device;
		_paused = false;

		Process process = new()
		{
			StartInfo = new ProcessStartInfo(FfmpegLocator.Find(),
				"-hide_banner -loglevel error -nostdin " + InputArguments(device) + " -an -f image2pipe -c:v mjpeg -q:v 3 -")
			{
				UseShellExecute = false,
				RedirectStandardOutput = true,
				CreateNoWindow = true,
			}
		};
		process.Start();
		_process = process;

		// The reader keeps its own stream reference because Stop clears _process.
		Stream output = process.StandardOutput.BaseStream;
		// Background thread, so a reader blocked in Read cannot keep the application alive.
		_reader = new Thread(() => ReadFrames(output)) { IsBackground = true, Name = "SnapCam ffmpeg" };
		_reader.Start();
	}

	public void Stop()
	{
		Process? process = _process;
		_process = null;
		if(process != null)
		{
			try
			{
				// If the process is already gone, the exceptions below are ignored and it is still
				// disposed.
				if(!process.HasExited)
					process.Kill();
				process.WaitForExit(2000);
			}
			catch(InvalidOperationException)
			{
				// bereits beendet
			}
			catch(System.ComponentModel.Win32Exception)
			{
				// bereits beendet
			}
			process.Dispose();
		}

		// Once ffmpeg is killed its stdout ends, so the reader leaves its loop; the join waits at
		// most 2 s.
		_reader?.Join(2000);
		_reader = null;

		// Cleared under the lock so that GetFrame after Stop never returns a frame from the
		// previous device.
		lock(_lock)
		{
			_frame = null;
			_newFrame = false;
		}
	}

	public void Pause() => _paused = true;

	public void Resume() => _paused = false;

	/// <summary>Das neueste Bild seit dem letzten Aufruf als eigene Bitmap, sonst null.</summary>
	public Bitmap GetFrame()
	{
		byte[]? data;
		lock(_lock)
		{
			// Each frame is handed out only once; until the reader stores a newer one, calls
			// return null.
			if(!_newFrame || _frame == null)
				return null;
			data = _frame;
			_newFrame = false;
		}

		try
		{
			using MemoryStream stream = new(data);
			using Image image = Image.FromStream(stream);
			// Image.FromStream needs its stream kept open, so the image is copied into a new
			// Bitmap before both are disposed.
			return new Bitmap(image);
		}
		catch(ArgumentException)
		{
			// unvollständiges Bild: das nächste abwarten
			return null;
		}
	}

	/// <summary>
	///     Windows: der Eigenschaftendialog des DirectShow-Treibers (ffmpeg -show_video_device_dialog);
	///     sonst die Bildformate, die das v4l2-Gerät anbietet.
	/// </summary>
	public void ShowProperties()
	{
		if(_device == "")
			return;

		if(IsWindows)
		{
			string device = _device;
			bool running = _process != null;
			// Capture is stopped while the properties ffmpeg runs and restarted only if it was
			// running before.
			Stop();
			RunFfmpeg("-hide_banner -loglevel error -f dshow -show_video_device_dialog true " + InputArguments(device, "-i ") + " -frames:v 1 -f null -");
			if(running)
				Start(device);
			return;
		}

		// Only lines starting with "[" are kept; their bracketed ffmpeg prefix is removed.
		IEnumerable<string> lines = RunFfmpeg("-hide_banner -f v4l2 -list_formats all " + InputArguments(_device, "-i "))
			.Where(line => line.StartsWith("["))
			.Select(line => Regex.Replace(line, @"^\[[^\]]*\]\s*", ""));
		Dialogs.DX_ShowInfo(_device + "\n\n" + string.Join("\n", lines));
	}

	public void Dispose() => Stop();

	private string InputArguments(string device, string option = "")
	{
		// Unknown names become video="name" on Windows and a device path elsewhere.
		if(!_inputs.TryGetValue(device, out string? input))
			input = IsWindows ? "video=\"" + device + "\"" : device;
		// An input starting with "-" is already a full argument list and is returned unchanged,
		// even when option is given.
		if(input.StartsWith("-"))
			return input;
		// With an option the caller supplies -f itself, so only option plus input is returned.
		if(option != "")
			return option + input;
		return (IsWindows ? "-f dshow -i " : "-f v4l2 -i ") + input;
	}

	private void ReadFrames(Stream stream)
	{
		// Frames can span several 64 KiB reads, so inFrame and prev carry over between chunks.
		byte[] buffer = new byte[65536];
		MemoryStream frame = new();
		bool inFrame = false;
		int prev = -1;
		try
		{
			int count;
			while((count = stream.Read(buffer, 0, buffer.Length)) > 0)
			{
				for(int i = 0; i < count; i++)
				{
					int b = buffer[i];
					if(!inFrame)
					{
						// Bytes before an FFD8 start marker are skipped.
						if(prev == 0xFF && b == 0xD8)
						{
							inFrame = true;
							frame.SetLength(0);
							frame.WriteByte(0xFF);
							frame.WriteByte(0xD8);
							// Setting prev to -1 keeps this marker byte from pairing with the next
							// byte as a new marker.
							b = -1;
						}
					}
					else
					{
						frame.WriteByte((byte)b);
						if(prev == 0xFF && b == 0xD9)
						{
							inFrame = false;
							byte[] data = frame.ToArray();
							lock(_lock)
							{
								// While paused, finished frames are dropped, but reading goes on
								// so ffmpeg's output pipe keeps draining.
								if(!_paused)
								{
									_frame = data;
									_newFrame = true;
								}
							}
							b = -1;
						}
					}
					prev = b;
				}
			}
		}
		catch(IOException)
		{
			// ffmpeg wurde beendet
		}
		catch(ObjectDisposedException)
		{
			// ffmpeg wurde beendet
		}
	}

	private List<string> ListDevices()
	{
		_inputs.Clear();
		List<string> devices = [];

		// Ersatz ohne Kamera: nennt die Einstellung SnapCam ffmpeg-Eingabeargumente (z. B. "-re -f lavfi -i testsrc"), ist sie eine Quelle
		string saved = SnapCamDialog.GetCamera();
		if(saved.StartsWith("-"))
		{
			_inputs[saved] = saved;
			devices.Add(saved);
		}

		if(IsWindows)
		{
			// ffmpeg listet die Geräte auf stderr: neuere Versionen als "Name" (video),
			// ältere unter der Überschrift "DirectShow video devices"
			bool videoSection = false;
			foreach(string line in RunFfmpeg("-hide_banner -list_devices true -f dshow -i dummy"))
			{
				if(line.Contains("DirectShow video devices"))
				{
					videoSection = true;
					continue;
				}
				if(line.Contains("DirectShow audio devices"))
				{
					videoSection = false;
					continue;
				}
				if(line.Contains("Alternative name"))
					continue;

				// The device name is the first quoted string; the rest of the line may carry
				// "(video)" or "(audio)".
				Match m = Regex.Match(line, "\"([^\"]+)\"(.*)$");
				if(!m.Success)
					continue;
				string rest = m.Groups[2].Value;
				if(rest.Contains("(video)") || (videoSection && !rest.Contains("(audio)")))
				{
					string name = m.Groups[1].Value;
					// A name listed more than once is added only the first time.
					if(!_inputs.ContainsKey(name))
					{
						_inputs[name] = "video=\"" + name + "\"";
						devices.Add(name);
					}
				}
			}
			return devices;
		}

		if(!Directory.Exists("/dev"))
			return devices;

		// Sorting by length first puts /dev/video2 before /dev/video10.
		foreach(string path in Directory.GetFiles("/dev", "video*").OrderBy(p => p.Length).ThenBy(p => p, StringComparer.Ordinal))
		{
			string sys = Path.Combine("/sys/class/video4linux", Path.GetFileName(path));
			// je Kamera gibt es oft einen zweiten Knoten für Metadaten (index > 0)
			string index = ReadSysText(Path.Combine(sys, "index"));
			if(index != "" && index != "0")
				continue;
			string name = ReadSysText(Path.Combine(sys, "name"));
			// Example caption: a driver name plus " (/dev/video0)"; without a name, just the path.
			string caption = name == "" ? path : name + " (" + path + ")";
			_inputs[caption] = path;
			devices.Add(caption);
		}
		return devices;
	}

	private static string ReadSysText(string path)
	{
		try
		{
			return File.Exists(path) ? File.ReadAllText(path).Trim() : "";
		}
		catch(IOException)
		{
			return "";
		}
		catch(UnauthorizedAccessException)
		{
			return "";
		}
	}

	/// <summary>Führt ffmpeg aus und liefert seine Meldungen (stderr) zeilenweise.</summary>
	private static List<string> RunFfmpeg(string arguments)
	{
		List<string> lines = [];
		using Process process = new()
		{
			StartInfo = new ProcessStartInfo(FfmpegLocator.Find(), arguments)
			{
				UseShellExecute = false,
				RedirectStandardError = true,
				RedirectStandardInput = true,
				CreateNoWindow = true,
			}
		};
		process.Start();
		// Closing stdin keeps ffmpeg from waiting for input.
		process.StandardInput.Close();
		string? line;
		// stderr is read to its end before WaitForExit, so a full pipe cannot stall ffmpeg.
		while((line = process.StandardError.ReadLine()) != null)
			lines.Add(line);
		process.WaitForExit();
		return lines;
	}
}
