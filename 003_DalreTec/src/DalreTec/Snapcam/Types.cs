/*
 * Frame split modes and a disposable video source contract that lists devices, starts one by name
 * and returns frames as Bitmaps.
 */
using System;
using System.Drawing;
using System.Collections.Generic;

namespace DalreTec.Snapcam;
public enum FrameSplit { fsTotal, fsVSplit, fsHSplit, fsVRSplit, }

public interface IVideoSource : IDisposable
{
	IReadOnlyList<string> Devices { get; }
	void Start(string device);
	void Stop();
	void Pause();
	void Resume();
	Bitmap GetFrame();
	void ShowProperties();
}
