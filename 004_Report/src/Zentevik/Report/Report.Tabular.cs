/*
 * Declares the enumeration that identifies report object properties, with values assigned
 * implicitly from zero in declaration order.
 */
using System.Drawing.Drawing2D;

namespace Zentevik.Report
{
	/// <summary>
	/// Identifies a report object property.
	/// </summary>
	public enum ReportProp
	{
		/// <summary>
		/// Only rpName has an explicit value, and each later member is one more than the one before
		/// it, so rpLeft is 6; inserting or reordering members shifts every value after that point.
		/// </summary>
		rpName = 0, rpPaper, rpOrientation, rpEndless, rpBandHeight, rpBandType,
		rpLeft, rpTop, rpWidth, rpHeight, rpText, rpFont, rpFontName, rpFontSize,
		rpFontBold, rpFontItalic, rpFontUnderline, rpFontColor, rpCodeKind, rpCodeValue,
		rpFile, rpParameterKind, rpParameterValue, rpBeforePrint, rpAfterPrint,
		rpChartKind, rpChartTitle, rpChartLegend, rpChartValues, rpDataSql,
		rpDataFields, rpDataActive, rpDataRecords, rpBandData, rpDataMaster, rpDataParams,
		rpMarginLeft, rpMarginTop, rpMarginRight, rpMarginBottom, rpMargin, rpPaperWidth, rpPaperHeight,
		rpRepeat, rpGroup, rpAlign, rpVAlign, rpWordWrap, rpFrame, rpFrameLeft, rpFrameTop,
		rpFrameRight, rpFrameBottom, rpFrameWidth, rpFrameColor, rpFill, rpShapeKind,
		rpLineWidth, rpLineColor, rpFormatKind, rpFormat, rpVisible, rpVisibleIf,
		rpDataRows, rpMasterFields, rpParameterUse, rpCaption, rpItems, rpSource, rpField,
		rpKey, rpAction, rpChange, rpCanGrow, rpProportional, rpRequired,
	}
}
