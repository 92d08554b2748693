using System.Collections.Generic;
using System.Drawing;

namespace DalreTec.Base;

// Flaggen-Symbole der Sprachen (Sprachauswahl in den allgemeinen Einstellungen).
// Es liegen keine Bilddateien vor: jede Sprache bekommt ein leeres Symbol in Flaggengröße.
public static class Flags
{
    private const int Width = 16;
    private const int Height = 11;

    /// <summary>
    /// One Bitmap per language code, kept for the whole run. Callers share the instance and must
    /// not dispose it.
    /// </summary>
    private static readonly Dictionary<string, Image> _flags = new Dictionary<string, Image>();

    public static Image Get(string languageCode)
    {
        if (!_flags.TryGetValue(languageCode, out var image))
        {
            // All flags are 16 x 11.
            image = new Bitmap(Width, Height);
            _flags[languageCode] = image;
        }
        return image;
    }
}
