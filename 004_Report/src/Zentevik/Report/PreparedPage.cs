using System.Collections.Generic;
using Zentevik.Core;
using Zentevik.Controls;

namespace Zentevik.Report
{
	/// <summary>
	/// Element einer vorbereiteten Seite - s. PreparedPage.Items. Das entsprechende Element der Vorlage ist Item.
	/// </summary>
	public class PreparedItem
	{
		public ReportItem Item;
		public double Left, Top, Height;
		public string Text = "";
		public string Title = "";
	}

	/// <summary>
	/// Eine vorbereitete Seite aus einem Bericht mit fest zugewiesenem Text der Elemente.
	/// </summary>
	public class PreparedPage
	{
		readonly ReportPage FSource;
		internal double FWidth, FHeight;
		internal readonly List<PreparedItem> FItems;

		public PreparedPage(ReportPage ASource)
		{
			FSource = ASource;
			// Width and height are copied once here, so later changes to the template's paper size
			// do not reach this page.
			FWidth = ASource.PaperWidth; FHeight = ASource.PaperHeight;     // Papiermaße der Vorlage
			FItems = new List<PreparedItem>();
		}

		public ReportPage Source { get { return FSource; } }
		public double Width { get { return FWidth; } }
		public double Height { get { return FHeight; } }
		/// <summary>
		/// Returns the page's own list, so callers adding or removing items change this page
		/// directly.
		/// </summary>
		public List<PreparedItem> Items { get { return FItems; } }
	}
}
