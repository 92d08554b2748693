using DalreTec.Base;
using DalreTec.Main;
using Zentevik.Controls;

namespace DalreTec;

internal static class Program
{
    [STAThread]
    private static void Main()
    {
        ApplicationConfiguration.Initialize();
        // Wie .NET Framework ohne eigenen Handler: die Ausnahme eines Ereignisses zeigen, das Programm läuft weiter (Beenden beendet es)
        Application.ThreadException += (_, e) =>
        {
            using var dialog = new ThreadExceptionDialog(e.Exception);
            if (dialog.ShowDialog() == DialogResult.Abort)
                Application.Exit();
        };
        // Settings are read from the folder above the executable's folder. Language and style are
        // set before MainFrm is created, so the form is built with them.
        using (var settings = new SettingsFile(Path.GetDirectoryName(Path.GetDirectoryName(Application.ExecutablePath)) ?? ""))
        {
            Res.SetLanguage(settings.LanguageCode);
            AcStyleManager.Setup(settings.StyleName);
        }
        Application.Run(new MainFrm());
    }
}
