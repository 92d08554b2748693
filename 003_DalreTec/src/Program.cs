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
        using (var settings = new SettingsFile(Path.GetDirectoryName(Path.GetDirectoryName(Application.ExecutablePath)) ?? ""))
        {
            Res.SetLanguage(settings.LanguageCode);
            AcStyleManager.Setup(settings.StyleName);
        }
        Application.Run(new MainFrm());
    }
}
