/*
 * Extension helpers that treat list items as name=value strings split at the first '='. Items
 * without '=' give an empty name and value, null items count as empty strings, and IndexofValue
 * returns the first match or -1.
 */
using System.Collections;
using System.Windows.Forms;

namespace Zentevik.Controls
{

	public static class StringListHelper
	{
		public static string NameFromIndex(this IList items, int index)
		{
			string s = items[index]?.ToString() ?? "";
			int p = s.IndexOf('=');
			return p >= 0 ? s.Substring(0, p) : "";
		}

		public static string ValueFromIndex(this IList items, int index)
		{
			string s = items[index]?.ToString() ?? "";
			int p = s.IndexOf('=');
			return p >= 0 ? s.Substring(p + 1) : "";
		}

		public static int IndexofValue(this IList items, string valueStr)
		{
			int result = -1;
			for (int i = 0; i < items.Count; i++)
				if (items.ValueFromIndex(i) == valueStr)
					{ result = i; break; }
			return result;
		}
	}

}
