namespace DalreTec.Main;

/// <summary>
/// Liefert den Pfad zur ffmpeg.exe, bevorzugt neben der Anwendung.
/// </summary>
public static class FfmpegLocator
{
    public static string Find()
    {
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
}
