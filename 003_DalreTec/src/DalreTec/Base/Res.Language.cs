/*
 * Loads UI text from the assembly's embedded "DalreTec.Resources.Strings" resources and picks the
 * UI language from a fixed list of four codes. SetLanguage sets the culture for the current thread
 * and for threads started later. Find and Get then look keys up in that culture, and Get returns
 * the key itself when no text exists.
 */
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Resources;

namespace DalreTec.Base;

public static partial class Res
{
    private static readonly ResourceManager Manager = new("DalreTec.Resources.Strings", Assembly.GetExecutingAssembly());

    public static readonly (string code, string name)[] Languages =
    [
        ("de", "Deutsch"),
        ("en", "English"),
        ("fr", "Français"),
        ("ru", "Русский")
    ];

    public static void SetLanguage(string language)
    {
        var code = string.IsNullOrWhiteSpace(language)
            ? CultureInfo.InstalledUICulture.TwoLetterISOLanguageName
            : language;

        // An empty argument takes the installed UI language. The comparison is exact, so a code
        // such as "es" or "DE" becomes "en".
        if (!Languages.Any(l => l.code == code))
            code = "en";

        var culture = new CultureInfo(code);

        CultureInfo.DefaultThreadCurrentUICulture = culture;
        CultureInfo.CurrentUICulture = culture;
    }

    public static string? Find(string key)
    {
        try { return Manager.GetString(key); }
        catch (MissingManifestResourceException) { return null; }
    }

    public static string Get(string key)
    {
        return Find(key) ?? key;
    }
}
