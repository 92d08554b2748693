namespace Zentevik.Report
{
	/// <summary>
	/// Character classification for the code syntax lexer.
	/// </summary>
	public enum ReportCodeKind
	{
		/// <summary>
		/// ctText is zero, so a default run is plain text; the kinds after ctFunction start at
		/// ctElement, value 6.
		/// </summary>
		ctText,
		ctKeyword,
		ctNumber,
		ctString,
		ctComment,
		ctFunction,

		ctElement,
		ctBand,
		ctData,
		ctField,
		ctParameter,
		ctVariable,
		ctProperty,
		ctValue,
	}

	/// <summary>
	/// A run of characters of the same syntax kind.
	/// </summary>
	public struct ReportCodeRun
	{
		/// <summary>Start index of the run.</summary>
		public int Start;
		/// <summary>Number of characters in the run.</summary>
		public int Length;
		/// <summary>Syntax kind of the run.</summary>
		public ReportCodeKind Kind;
	}
}
