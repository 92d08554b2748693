/*
 * Converts loosely typed database cell values to int, string, date and bool, and maps null and
 * DBNull to defaults (0, empty string, today) instead of throwing.
 */
using System;
using System.Globalization;

namespace DalreTec.Works;

internal static class Pv {
   public static int Int(object v) {
      if (v == null || v is DBNull) return 0;
      // A string that does not parse, such as "abc", gives 0; types other than string and bool go
      // through Convert.
      if (v is string sVal) return int.TryParse(sVal, NumberStyles.Integer, CultureInfo.InvariantCulture, out int parsed) ? parsed : 0;
      if (v is bool b) return b ? 1 : 0;
      return Convert.ToInt32(v, CultureInfo.InvariantCulture);
   }
   public static string Str(object v) => v == null || v is DBNull ? "" : Convert.ToString(v, CultureInfo.InvariantCulture) ?? "";
   public static object Raw(object v) => v is DBNull ? null : v;
   public static DateTime Date(object v) => v == null || v is DBNull ? DateTime.Today : Convert.ToDateTime(v, CultureInfo.InvariantCulture);
   public static bool Flag(object v) => Int(v) != 0;
   /// <summary>
   /// Flag treats any nonzero value as true, so a stored 255 reads back as true.
   /// </summary>
   public static object SqlBool(bool value) => value ? 255 : 0;
} // class Pv
