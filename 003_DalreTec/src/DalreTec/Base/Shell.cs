using System.Diagnostics;

namespace DalreTec.Base;

public static class Shell
{
    // öffnet eine Datei oder Adresse mit dem Programm des Systems. Unter Linux startet Monos UseShellExecute die Datei
    // selbst ("Access denied") und kommt nie zu seinem Rückfall xdg-open (mono/mono#17204): daher xdg-open direkt.
    public static void Open(string fileOrAddress, string verb = "")
    {
        if (Environment.OSVersion.Platform == PlatformID.Unix)
            Process.Start(new ProcessStartInfo("xdg-open", "'" + fileOrAddress.Replace("'", "'\\''") + "'") { UseShellExecute = false });
        else
            Process.Start(new ProcessStartInfo(fileOrAddress) { UseShellExecute = true, Verb = verb });
    }
}
