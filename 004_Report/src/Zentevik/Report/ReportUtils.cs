using System;
using System.Collections.Generic;
using Zentevik.Core;
using Zentevik.Controls;

namespace Zentevik.Report
{
    public static class ReportUtils   // Funktionen und Klassen, die generell nützlich sind
    {
        /// <summary>
        /// Expects AMin &lt;= AMax. A NaN passes through unchanged, since both comparisons are
        /// false.
        /// </summary>
        public static double EnsureRange(double AValue, double AMin, double AMax)
        {
            if (AValue < AMin) return AMin;
            else if (AValue > AMax) return AMax;
            else                       return AValue;
        }
        public static int EnsureRange(int AValue, int AMin, int AMax)
        {
            if (AValue < AMin) return AMin;
            else if (AValue > AMax) return AMax;
            else                       return AValue;
        }

        /*
         * Auf eine ganze Zahl runden (bei .5 zur geraden Zahl).
         */
        public static int Round(double AValue)
        {
            // 2.5 gives 2 and 3.5 gives 4, unlike the script's round, which rounds halves away
            // from zero.
            return (int)Math.Round(AValue, MidpointRounding.ToEven);
        }
        /**
         * Text in Zeilen zerlegen. Als Zeilenumbruch gelten:
         *   - Windows/MS-DOS "chr(13)||chr(10)"
         *   - Macintosh "chr(13)"
         *   - Unix "chr(10)"
         * Ein abschließender Zeilenumbruch erzeugt keine leere Zeile.
         */
        public static List<string> Lines(string AText)
        {
            List<string> Result = new List<string>();
            // AText must not be null.
            if (AText == "") return Result;
            int Start = 0;
            for (int I = 0; I < AText.Length; I++)
                if (AText[I] == '\r' || AText[I] == '\n')
                {
                    Result.Add(AText.Substring(Start, I-Start));
                    // "\r\n" is one break and "\n\r" is two. "a\n\nb" gives "a", "", "b".
                    if (AText[I] == '\r' && I+1 < AText.Length && AText[I+1] == '\n') I++;  // Linefeed im Windows-Linebreak überspringen
                    Start = I+1;
                }
            if (Start < AText.Length) Result.Add(AText.Substring(Start));
            return Result;
        }
        public static bool SameText(this string A, string B)
        {
            // Two nulls count as equal.
            return string.Equals(A, B, StringComparison.CurrentCultureIgnoreCase);
        }
        /*
         * Ein Wert als Zahl: Zahlentypen direkt, Text mit Punkt oder im Format
         * der Ländereinstellung ("1,5"). Leer, null und anderes ergibt false.
         */
        public static bool ToNumber(object AValue, out decimal ANumber)
        {
            ANumber = 0;
            switch (AValue)
            {
                case decimal D:
                    ANumber = D;
                    return true;
                // bool is not listed, so it gives false.
                case sbyte or byte or short or ushort or int or uint or long or ulong or float or double:
                    try
                    {
                        ANumber = Convert.ToDecimal(AValue, System.Globalization.CultureInfo.InvariantCulture);
                        return true;
                    }
                    catch (OverflowException)   // auch NaN und Unendlich
                    {
                        return false;
                    }
                case string S:
                    S = S.Trim();
                    // Invariant culture is tried first, so in a German culture "1.500" reads as
                    // 1.5, not 1500. NumberStyles.Float allows exponents ("1e3") but not thousands
                    // separators.
                    return S != "" && (decimal.TryParse(S, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out ANumber)
                        || decimal.TryParse(S, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.CurrentCulture, out ANumber));
                default:
                    return false;
            }
        }
    }
}
