namespace DalreTec.Ratings;

/// <summary>
/// Alle aus den Kundenreklamationen + der Lieferanzahl berechneten Werte einer Lieferantenbewertung.
/// </summary>
public sealed class EvaluationsData
{
    public string VendorNo = "";
    public string VendorName = "";
    public VendorType VendorType;

    public int Received;
    public int Rejected;
    public int CountSMMR;
    public int CountDMR;
    public int DelayedDocs;
    public int MissingDocs;
    public int DocsContent;
    public int HoursSorted;
    public int Performance;
    public int Performance3M;
    public int Detected;
    public int Reported;

    /// <summary>Rejected * 1000000 / Received – nur wenn Received &gt; 0.</summary>
    public int PPM => Received <= 0 ? 0 : Math.Max(0, (int)Math.Round(Rejected * 1_000_000.0 / Received, MidpointRounding.ToEven));

    /// <summary>Reported * 1000000 / Received – nur wenn Received &gt; 0.</summary>
    public int RPPM => Received <= 0 ? 0 : Math.Max(0, (int)Math.Round(Reported * 1_000_000.0 / Received, MidpointRounding.ToEven));
}

/// <summary>
/// Gewichtungs- und Leistungsrechnung der Lieferantenbewertung.
/// </summary>
public static class EvaluationMath
{
    /// <summary>
    /// Gewichtete Bewertung einer Kennzahl über den Bereich [minValue, maxValue].
    /// </summary>
    public static double Weighted(double weight, double minValue, double maxValue, double? value)
    {
        // && binds before ||, so zero weight always gives 0. A null value returns 0 here only on
        // an ascending scale.
        if (value is null && minValue < maxValue || weight == 0) return 0.0;

        if (maxValue >= minValue)
        {
            // On an ascending scale the deduction grows up to the full weight at maxValue. For
            // example, Weighted(15, 1, 5, 3) = 3 / 5 * 15 = 9.
            var div = maxValue - minValue + 1.0;
            var v = value ?? 0.0;
            if (v < minValue) return 0.0;
            if (v > maxValue) return weight;
            return (v - minValue + 1.0) / div * (weight / 100.0) * 100.0;
        }
        else
        {
            var div = minValue - maxValue + 1.0;
            var v = value ?? 0.0;
            if (value is null || v == 0.0 || v > minValue) return 0.0;
            if (v < maxValue) return weight;
            // On a descending scale smaller values deduct more, reaching the full weight at
            // maxValue. For example, Weighted(10, 75, 1, 50) = (2 − 124 / 75) * 10 ≈ 3.47.
            return (2.0 - (v + minValue - 1.0) / div) * (weight / 100.0) * 100.0;
        }
    }

    /// <summary>
    /// Leistung = 100 − Summe der gewichteten Abzüge.
    /// </summary>
    public static int Performance(EvaluationsData d)
    {
        // The weights add up to 100 and no term exceeds its weight, so the result stays between 0
        // and 100.
        var p = 0.0;
        p += Weighted(25.0, 81.0, 1000.0, d.PPM);
        p += Weighted(10.0, 6.0, 90.0, d.RPPM);
        p += Weighted(15.0, 1.0, 5.0, d.CountSMMR);
        p += Weighted(10.0, 1.0, 5.0, d.CountDMR);
        p += Weighted(15.0, 1.0, 3.0, d.MissingDocs);
        p += Weighted(5.0, 1.0, 3.0, d.DelayedDocs);
        p += Weighted(10.0, 75.0, 1.0, d.DocsContent);
        p += Weighted(10.0, 6.0, 25.0, d.HoursSorted);
        return (int)Math.Round(100.0 - p, MidpointRounding.ToEven);
    }
}
