using System;
namespace Zentevik.Report
{
	/// <summary>
	/// The page orientation.
	/// </summary>
	public enum FrxOrientation
	{
		/// <summary>
		/// Same values as PaperOrientation: portrait 0, landscape 1.
		/// </summary>
		poPortrait = 0,
		poLandscape,
	}
	/// <summary>
	/// Identifies the element target type of a parsed FRX element.
	/// </summary>
	public enum FrxTarget
	{
		tgNone = 0,
		tgReport,
		tgPage,
		tgHeader,
		tgData,
		tgChild,
		tgText,
		tgImage,
		tgScancode,
		tgChart,
		tgQuery,
		tgParameter,
		tgCode,
		tgFooter,
		tgShape,
		tgMemory,
	}
	/// <summary>
	/// Identifies the semantic kind of a typed expression occurrence.
	/// </summary>
	public enum FrxExpressionKind
	{
		ekField = 0,
		ekSystem,
		ekAggregate,
		ekParameter,
		ekOther,
	}
	/// <summary>
	/// Identifies the semantic band container represented by an imported child band.
	/// </summary>
	public enum FrxBandKind
	{
		/// <summary>
		/// The six data kinds run consecutively from 6 to 11, so bkMasterData plus an offset stays
		/// a data kind only for offsets 0 to 5.
		/// </summary>
		bkReportTitle = 0,
		bkReportSummary,
		bkPageHeader,
		bkPageFooter,
		bkColumnHeader,
		bkColumnFooter,
		bkMasterData,
		bkDetailData,
		bkSubdetailData,
		bkDataBand4,
		bkDataBand5,
		bkDataBand6,
		bkGroupHeader,
		bkGroupFooter,
		bkHeader,
		bkFooter,
		bkOverlay,
		bkChild,
	}
	/// <summary>
	/// Identifies the page kind of a parsed FRX page element.
	/// </summary>
	public enum FrxPageKind
	{
		pkData = 0,
		pkReport,
		pkDialog,
	}
	/// <summary>
	/// The horizontal text alignment.
	/// </summary>
	public enum FrxHAlign
	{
		/// <summary>
		/// Order differs from ReportAlign: haRight is 1 where alRight is 2, so a plain cast gives
		/// the wrong alignment.
		/// </summary>
		haLeft = 0,
		haRight,
		haCenter,
		haBlock,
	}
	/// <summary>
	/// The frame sides bitmask.
	/// </summary>
	[System.Flags]
	public enum FrxFrameSides
	{
		ftNone = 0x00,
		/// <summary>
		/// Bit order differs from ReportSides: ftRight is 0x02, which is sdTop there.
		/// </summary>
		ftLeft = 0x01,
		ftRight = 0x02,
		ftTop = 0x04,
		ftBottom = 0x08,
	}
	/// <summary>
	/// The shape geometry kind.
	/// </summary>
	public enum FrxShapeKind
	{
		skRectangle = 0,
		skRoundRectangle,
		skEllipse,
		skTriangle,
		skDiamond,
	}
	/// <summary>
	/// The height-stretch rule of a band or object.
	/// </summary>
	public enum FrxStretch
	{
		smDontStretch = 0,
		smActualHeight,
		smMaxHeight,
	}
	/// <summary>
	/// The vertical text alignment.
	/// </summary>
	public enum FrxVAlign
	{
		vaTop = 0,
		vaCenter,
		vaBottom,
	}
	/// <summary>
	/// Describes how an imported FRX element is recognized by this engine.
	/// </summary>
	public enum FrxImportState
	{
		/// <summary>
		/// Zero is the default, so a state that is never assigned reads as mapped.
		/// </summary>
		isMapped = 0,
		isPartial,
		isMissing,
	}
}
