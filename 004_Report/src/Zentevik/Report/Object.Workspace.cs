using System.Drawing;
namespace Zentevik.Report
{
	/// <summary>Rectangular physical paper size, millimeters.</summary>
	public struct ReportPaper
	{
		/// <summary>Physical width in millimeters.</summary>
		public double Width;
		/// <summary>Physical height in millimeters.</summary>
		public double Height;
	}
	/// <summary>A numeric font specification.</summary>
	public struct ReportFont
	{
		/// <summary>Font family name.</summary>
		public string Name;
		/// <summary>Font size.</summary>
		public int Size;
		/// <summary>Bold/italic/underline styling.</summary>
		public FontStyle Style;
		/// <summary>Text color.</summary>
		public Color Color;
	}
	/// <summary>State of a pointer drag in the report workspace.</summary>
	public enum WorkspaceDrag
	{
		/// <summary>
		/// Every value is explicit, so members can be reordered without changing their numbers;
		/// wdNone is the default.
		/// </summary>
		wdNone = 0,
		wdPending = 1,
		wdMove = 2,
		wdSize = 3,
		wdItem = 4,
		wdWidth = 5,
		wdHeight = 6,
	}
}
