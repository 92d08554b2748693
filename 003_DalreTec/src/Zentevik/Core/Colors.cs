namespace Zentevik.Core;

public static class Colors
{
    /// <summary>
    /// Thirty opaque colours: every alpha is 1.0 and every other channel lies between 0.1 and 0.7.
    /// readonly fixes only the array reference, so callers can still overwrite entries for every
    /// later reader. An index of 30 or more throws, so callers that cycle need a modulo: 31 % 30 =
    /// 1.
    /// </summary>
    public static readonly Float4[] DefaultColors =
    [
        // Lågmätta, matta toner
        new Float4(0.15f, 0.35f, 0.55f, 1.0f), // Mörkblå matt
        new Float4(0.4f, 0.6f, 0.2f, 1.0f), // Matt grön
        new Float4(0.2f, 0.5f, 0.7f, 1.0f), // Mjuk blå
        new Float4(0.55f, 0.5f, 0.2f, 1.0f), // Dämpad gul
        new Float4(0.1f, 0.4f, 0.4f, 1.0f), // Teal mörk
        new Float4(0.5f, 0.5f, 0.5f, 1.0f), // Mittengrå
        new Float4(0.25f, 0.55f, 0.45f, 1.0f), // Dämpad cyan
        new Float4(0.6f, 0.4f, 0.3f, 1.0f), // Mattbrun
        new Float4(0.3f, 0.35f, 0.65f, 1.0f), // Skifferblå
        new Float4(0.45f, 0.65f, 0.55f, 1.0f), // Grågrön matt
        new Float4(0.2f, 0.3f, 0.45f, 1.0f), // Kol blå
        new Float4(0.5f, 0.45f, 0.6f, 1.0f), // Murklila matt
        new Float4(0.35f, 0.6f, 0.3f, 1.0f), // Dämpad gräsgrön
        new Float4(0.55f, 0.3f, 0.4f, 1.0f), // Mörk rosa matt
        new Float4(0.15f, 0.45f, 0.6f, 1.0f), // Petrol mörk
        new Float4(0.65f, 0.45f, 0.55f, 1.0f), // Mörk mauve
        new Float4(0.3f, 0.55f, 0.5f, 1.0f), // Mossgrön/cyan matt
        new Float4(0.6f, 0.5f, 0.4f, 1.0f), // Beige matt
        new Float4(0.55f, 0.35f, 0.55f, 1.0f), // Dämpad magenta
        new Float4(0.35f, 0.4f, 0.35f, 1.0f), // Lågmättat grönbrun
        new Float4(0.7f, 0.5f, 0.6f, 1.0f), // Ljus rosa matt
        new Float4(0.25f, 0.25f, 0.25f, 1.0f), // Mörkgrå
        new Float4(0.5f, 0.6f, 0.35f, 1.0f), // Khaki matt
        new Float4(0.65f, 0.35f, 0.45f, 1.0f), // Dämpad crimson
        new Float4(0.4f, 0.45f, 0.5f, 1.0f), // Blågrå matt
        new Float4(0.6f, 0.55f, 0.5f, 1.0f), // Bleke beige
        new Float4(0.45f, 0.3f, 0.5f, 1.0f), // Mattplum
        new Float4(0.3f, 0.6f, 0.65f, 1.0f), // Teal ljus
        new Float4(0.65f, 0.55f, 0.6f, 1.0f), // Mjuk grå-rosa
        new Float4(0.35f, 0.5f, 0.4f, 1.0f) // Stenlagd grön
    ];
}
