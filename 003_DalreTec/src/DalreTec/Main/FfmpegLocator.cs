/*
 * Resolves the ffmpeg executable path for starting a process, and never fails. When no file is
 * found, Windows gets the expected path next to the application and other systems get the bare
 * name "ffmpeg", leaving resolution and any error to process start.
 */
namespace DalreTec.Main;

/// <summary>
/// Liefert den Pfad zur ffmpeg.exe, bevorzugt neben der Anwendung.
/// Außerhalb von Windows: ffmpeg neben der Anwendung oder im PATH.
/// </summary>
public static class FfmpegLocator
{
    public static string Find()
    {
        if (Environment.OSVersion.Platform == PlatformID.Unix || Environment.OSVersion.Platform == PlatformID.MacOSX)
            return FindOnPath();

        var exeNextToApp = Path.Combine(AppContext.BaseDirectory, "ffmpeg.exe");

        if (File.Exists(exeNextToApp))
            return exeNextToApp;

        // Fallback: im Quellbaum evtl. mitkopierte Datei
        for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
        {
            var candidate = Path.Combine(dir.FullName, "delphi", "Programs", "DalreTec", "bin", "ffmpeg.exe");

            if (File.Exists(candidate))
                return candidate;
        }

        return exeNextToApp;
    }

    private static string FindOnPath()
    {
        var nextToApp = Path.Combine(AppContext.BaseDirectory, "ffmpeg");

        if (File.Exists(nextToApp))
            return nextToApp;

        foreach (var dir in (Environment.GetEnvironmentVariable("PATH") ?? "").Split(Path.PathSeparator))
        {
            // Empty PATH entries are skipped; otherwise combining them would produce a bare name
            // resolved against the current directory.
            if (dir == "")
                continue;

            var candidate = Path.Combine(dir, "ffmpeg");

            if (File.Exists(candidate))
                return candidate;
        }

        return "ffmpeg";
    }
}
