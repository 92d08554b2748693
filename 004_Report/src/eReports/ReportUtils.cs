using System;
using System.Collections.Generic;
using Zentevik.Core;
using Zentevik.Controls;

namespace Zentevik.Report
{
    public static class ReportUtils   // Funktionen und Klassen, die generell nützlich sind
    {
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
            if (AText == "") return Result;
            int Start = 0;
            for (int I = 0; I < AText.Length; I++)
                if (AText[I] == '\r' || AText[I] == '\n')
                {
                    Result.Add(AText.Substring(Start, I-Start));
                    if (AText[I] == '\r' && I+1 < AText.Length && AText[I+1] == '\n') I++;  // Linefeed im Windows-Linebreak überspringen
                    Start = I+1;
                }
            if (Start < AText.Length) Result.Add(AText.Substring(Start));
            return Result;
        }
        public static bool SameText(string A, string B)
        {
            return string.Equals(A, B, StringComparison.CurrentCultureIgnoreCase);
        }
    }
}
