/*
 * Converts database values to string, int, decimal and nullable DateTime, mapping null and DBNull
 * to "", 0, 0 and null. All conversions use the invariant culture. Text that cannot be parsed
 * gives 0 or null, while other types go through Convert and can throw.
 */
using System.Globalization;

namespace DalreTec.Base;

// Feldwerte aus DataRow/GetValue lesen: NULL/DBNull ergeben "", 0 bzw. null
public static class Dbv
{
    public static string Str(object value)
    {
        return value == null || value is DBNull ? "" : Convert.ToString(value, CultureInfo.InvariantCulture) ?? "";
    }

    public static int Int(object value)
    {
        switch (value)
        {
            case null or DBNull:
                return 0;
            case string text:
                // "12" gives 12, while "1.5" or "abc" give 0 and throw nothing.
                return int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int parsed) ? parsed : 0;
            case bool flag:
                return flag ? 1 : 0;
            default:
                // Non-integer numbers are rounded by Convert: a decimal 2.6 gives 3 and 2.5 gives
                // 2.
                return Convert.ToInt32(value, CultureInfo.InvariantCulture);
        }
    }

    public static decimal Num(object value)
    {
        switch (value)
        {
            case null or DBNull:
                return 0;
            case string text:
                // NumberStyles.Number accepts thousands separators and a decimal point, so
                // "1,234.5" gives 1234.5.
                return decimal.TryParse(text, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal parsed) ? parsed : 0;
            case bool flag:
                return flag ? 1 : 0;
            default:
                return Convert.ToDecimal(value, CultureInfo.InvariantCulture);
        }
    }

    public static DateTime? Date(object value)
    {
        switch (value)
        {
            case null or DBNull:
                return null;
            case DateTime date:
                return date;
            case string text:
                return DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime parsed) ? parsed : null;
            default:
                return Convert.ToDateTime(value, CultureInfo.InvariantCulture);
        }
    }
}
