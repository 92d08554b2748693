using System.Drawing;

namespace Zentevik.Report
{
	#region Public_Enumerations

	/// <summary>
	/// The kind of band.
	/// </summary>
	public enum BandType
	{
		/// <summary>
		/// btData is zero, so a default band is a data band.
		/// </summary>
		btData = 0,
		btChild,
		btHeader,
		btFooter,
		btReportHeader,
		btReportFooter,
		btPageHeader,
		btPageFooter,
	}

	/// <summary>
	/// Defines the horizontal alignment of a report object within its containing band.
	/// </summary>
	public enum ReportAlign
	{
		/// <summary>
		/// Order differs from FrxHAlign: alCenter is 1, where haRight is 1.
		/// </summary>
		alLeft = 0,
		alCenter,
		alRight,
	}

	/// <summary>
	/// Precise top-level object storage changes.
	/// </summary>
	public enum ReportChange
	{
		rcStructure = 0,
		rcLayout,
	}

	/// <summary>
	/// Defines the kind of graph that an object produces.
	/// </summary>
	public enum ReportChartKind
	{
		chLine = 0,
		chBar,
		chPie,
	}

	/// <summary>
	/// Defines the kind of data that a report field holds.
	/// </summary>
	public enum ReportFieldKind
	{
		fkText = 0,
		fkNumber,
		fkDate,
	}

	/// <summary>
	/// The format that a control displays its numeric, date, or boolean value with.
	/// </summary>
	public enum ReportFormat
	{
		fmText = 0,
		fmNumber,
		fmDate,
		fmBool,
	}

	/// <summary>
	/// Identifies an icon for a report element's tree entry and header in the Report Designer.
	/// </summary>
	public enum ReportIcon
	{
		riPage = 0,
		riBand,
		riText,
		riBarcode,
		riImage,
		riChart,
		riShape,
		riParameter,
		riQuery,
		riMemory,
		riPreview,
		riCode,
		riCheck,
	}

	/// <summary>
	/// Specifies the size of a page.
	/// </summary>
	public enum PaperSize
	{
		/// <summary>
		/// psCustom is last, at 12; adding a standard size before it changes its value.
		/// </summary>
		psA0 = 0,
		psA1,
		psA2,
		psA3,
		psA4,
		psA5,
		psA6,
		psB4,
		psB5,
		psC4,
		psC5,
		psC6,
		psCustom,
	}

	/// <summary>
	/// Specifies the print orientation.
	/// </summary>
	public enum PaperOrientation
	{
		orPortrait = 0,
		orLandscape,
	}

	/// <summary>
	/// Specifies the vertical alignment of an object's content within its bounds.
	/// </summary>
	public enum ReportVAlign
	{
		/// <summary>
		/// Same values as FrxVAlign: top 0, middle 1, bottom 2.
		/// </summary>
		alTop = 0,
		alMiddle,
		alBottom,
	}

	/// <summary>
	/// Identifies the runtime event of an attached script.
	/// </summary>
	public enum ReportEvent
	{
		evBeforePrint = 0,
		evAfterPrint,
		evChange,
	}

	/// <summary>
	/// Specifies the sides of the rectangle to draw. Combinations are allowed (bitmask); the default 0 means no lines.
	/// </summary>
	[System.Flags]
	public enum ReportSides
	{
		/// <summary>
		/// Flags combine by OR: sdLeft | sdBottom is 0x09, and all four sides give 0x0F.
		/// </summary>
		sdNone = 0x00,
		sdLeft = 0x01,
		sdTop = 0x02,
		sdRight = 0x04,
		sdBottom = 0x08,
	}

	/// <summary>
	/// The geometric kind of a shape object.
	/// </summary>
	public enum ReportShapeKind
	{
		/// <summary>
		/// Numbering differs from FrxShapeKind: shRect is 2 where skRectangle is 0, and shLine and
		/// shRise have no counterpart there.
		/// </summary>
		shLine = 0,
		shRise,
		shRect,
		shRound,
		shEllipse,
		shTriangle,
		shDiamond,
	}


	#endregion

	#region Public_Delegates

	/// <summary>
	/// Invoked by a report to notify observers that its content has changed.
	/// </summary>
	/// <param name="Sender">The report whose content has changed.</param>
	public delegate void ReportChangeEvent(Report Sender, ReportChange AChange);
	/// <summary>
	/// Draws one print-preview page at its exact mapped mm origin and pixel scales.
	/// </summary>
	public delegate void ReportDrawPage(int AIndex, Graphics ACanvas, Point AOrigin, double APxX, double APxY);
	/// <summary>
	/// Invoked when a qualified report or page event should execute its same-named script function.
	/// </summary>
	public delegate void ReportEventCodeEvent(ReportEvent AEvent);
	#endregion
}

namespace Zentevik.Report
{
	using System;

	/// <summary>
	/// Lexical token kind.
	/// </summary>
	internal enum ScriptTokenKind
	{
		tkName, tkNumber, tkText, tkOperator, tkNewLine, tkIndent, tkDedent, tkEnd,
	}
}
