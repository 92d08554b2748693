/*
 * Encodes bytes to text and back with a base64 variant that uses the bcrypt alphabet and writes no
 * padding. Encode turns each group of three bytes into four characters. A trailing group of one or
 * two bytes becomes two or three characters. Decode reverses this and stops at the first character
 * outside Alphabet. Both methods share Alphabet, so the character at index n stands for the 6-bit
 * value n.
 */
namespace DalreTec.Base;

// Base64 mit dem Alphabet von bcrypt (./A-Za-z0-9), ohne Auffüllzeichen
public static class BsdBase64
{
    private const string Alphabet = "./ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";

    /// <summary>
    /// Returns -1 for a character outside Alphabet, which Decode treats as the end of the data.
    /// </summary>
    private static int CharIndex(char c)
    {
        return Alphabet.IndexOf(c);
    }

    // Kodiert die ersten count Bytes von data
    public static string Encode(byte[] data, int count)
    {
        // The capacity is count*4/3 rounded up: 16 bytes give (64+2)/3 = 22 characters.
        var result = new System.Text.StringBuilder((count * 4 + 2) / 3);
        int offset = 0;

        while (offset < count)
        {
            int c1 = data[offset++];
            result.Append(Alphabet[(c1 >> 2) & 0x3f]);
            c1 = (c1 & 0x03) << 4;

            // With one byte left, its low two bits, shifted up, form the last character, so that
            // byte yields two characters.
            if (offset >= count)
            {
                result.Append(Alphabet[c1 & 0x3f]);
                break;
            }

            int c2 = data[offset++];
            c1 |= (c2 >> 4) & 0x0f;
            result.Append(Alphabet[c1 & 0x3f]);
            c1 = (c2 & 0x0f) << 2;

            if (offset >= count)
            {
                result.Append(Alphabet[c1 & 0x3f]);
                break;
            }

            c2 = data[offset++];
            c1 |= (c2 >> 6) & 0x03;
            result.Append(Alphabet[c1 & 0x3f]);
            result.Append(Alphabet[c2 & 0x3f]);
        }

        return result.ToString();
    }

    // Dekodiert bis zum ersten Zeichen außerhalb des Alphabets
    public static byte[] Decode(string text)
    {
        var result = new List<byte>(text.Length * 3 / 4);
        int offset = 0;

        // A group needs at least two characters, so a single trailing character is ignored: 22
        // characters decode to 5 full groups (15 bytes) plus one byte from the last two
        // characters, 16 in all.
        while (offset < text.Length - 1)
        {
            int c1 = CharIndex(text[offset++]);
            int c2 = CharIndex(text[offset++]);

            if (c1 < 0 || c2 < 0)
                break;

            result.Add((byte)((c1 << 2) | ((c2 & 0x30) >> 4)));

            if (offset >= text.Length)
                break;

            int c3 = CharIndex(text[offset++]);

            if (c3 < 0)
                break;

            result.Add((byte)(((c2 & 0x0f) << 4) | ((c3 & 0x3c) >> 2)));

            if (offset >= text.Length)
                break;

            int c4 = CharIndex(text[offset++]);

            if (c4 < 0)
                break;

            result.Add((byte)(((c3 & 0x03) << 6) | c4));
        }

        return result.ToArray();
    }
}
