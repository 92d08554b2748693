/*
 * Turns the properties of the selected element FElement into text for the object inspector.
 * PropValue gives the raw value the editor edits: numbers via FloatToStr and IntToStr, enums as
 * invariant integer text, colours as Win32 colour numbers, yes/no via YES_NO_VALUE and events via
 * GetEvent. PropText starts from PropValue and builds the grid's display form, with names from the
 * constant tables, placeholders for empty values and multi-line texts on one line. PropFlag reads
 * the boolean properties. Each case casts FElement to the element type the property belongs to, so
 * these methods must only be asked for properties of the selected element, and FElement must be
 * set.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Linq;

namespace Zentevik.Report;

/// <summary>The object inspector for the report designer: the values of the properties.</summary>
public partial class ReportProperties {
	/// <summary>
	/// The value of a property as the editor gets it and SetProp reads it back. A list property gives
	/// the value part of its "Name=value" combo item.
	/// </summary>
	private object PropValue(ReportProp AProp) {
		// Yes/no and event properties are handled before the switch, so none of them reaches a
		// switch case.
		if (Array.IndexOf(PROP_YESNO, AProp) >= 0) {
			return YES_NO_VALUE[PropFlag(AProp) ? 1 : 0];
		}
		if (Array.IndexOf(PROP_EVENTS, AProp) >= 0) {
			return FElement!.GetEvent(EventOf(AProp));
		}
		switch (AProp) {
			case ReportProp.rpName:
				return FElement!.Name;
			case ReportProp.rpPaper:
				return IntToStr((int)((ReportPage)FElement!).PaperSize);
			case ReportProp.rpOrientation:
				return IntToStr((int)((ReportPage)FElement!).Orientation);
			case ReportProp.rpMargin:
				var page = (ReportPage)FElement!;
				// Order is left, top, right, bottom, joined with "; ".
				return string.Join("; ", new[] { page.MarginLeft, page.MarginTop, page.MarginRight, page.MarginBottom }.Select(FloatToStr));
			case ReportProp.rpMarginLeft:
				return FloatToStr(((ReportPage)FElement!).MarginLeft);
			case ReportProp.rpMarginTop:
				return FloatToStr(((ReportPage)FElement!).MarginTop);
			case ReportProp.rpMarginRight:
				return FloatToStr(((ReportPage)FElement!).MarginRight);
			case ReportProp.rpMarginBottom:
				return FloatToStr(((ReportPage)FElement!).MarginBottom);
			case ReportProp.rpPaperWidth:
				return FloatToStr(((ReportPage)FElement!).CustomWidth);
			case ReportProp.rpPaperHeight:
				return FloatToStr(((ReportPage)FElement!).CustomHeight);
			case ReportProp.rpBandHeight:
				return FloatToStr(((ReportBand)FElement!).Height);
			case ReportProp.rpBandType:
				return IntToStr((int)((ReportBand)FElement!).Type);
			case ReportProp.rpBandData:
				return ((ReportBand)FElement!).DataSet?.Name ?? "";
			case ReportProp.rpGroup:
				return ((ReportBand)FElement!).Group;
			case ReportProp.rpFrame:
				// Bit i of FrameSides selects the caption at rpFrameLeft + i. For example, bit
				// values 1 and 4 give the captions for offsets 0 and 2, joined with ", ". No bit
				// set gives "(keiner)".
				string sides = string.Join(", ", Enumerable.Range(0, 4).Where(i => (FrameSides & (ReportSides)(1 << i)) != 0)
					.Select(i => PROP_CAPTION[(int)ReportProp.rpFrameLeft + i]));
				return sides == "" ? "(keiner)" : sides;
			case ReportProp.rpFrameWidth:
				return FloatToStr(FrameThick);
			case ReportProp.rpFrameColor:
				return ColorValue(FrameTint);
			case ReportProp.rpLeft:
				return FloatToStr(((ReportItem)FElement!).Left);
			case ReportProp.rpTop:
				return FloatToStr(((ReportItem)FElement!).Top);
			case ReportProp.rpWidth:
				return FloatToStr(((ReportItem)FElement!).Width);
			case ReportProp.rpHeight:
				return FloatToStr(((ReportItem)FElement!).Height);
			case ReportProp.rpText:
				return ((ReportText)FElement!).Text;
			case ReportProp.rpFont:
				ReportFont font = ((ReportText)FElement!).Font;
				// The size uses the current culture, followed by the caption of each set style in
				// the order bold, italic, underline.
				string text = font.Name + ", " + font.Size.ToString(CultureInfo.CurrentCulture) + " pt";
				foreach (var (style, prop) in new[] { (FontStyle.Bold, ReportProp.rpFontBold), (FontStyle.Italic, ReportProp.rpFontItalic),
					(FontStyle.Underline, ReportProp.rpFontUnderline) }) {
					if ((font.Style & style) != 0) {
						text += ", " + PROP_CAPTION[(int)prop];
					}
				}
				return text;
			case ReportProp.rpFontName:
				return ((ReportText)FElement!).Font.Name;
			case ReportProp.rpFontSize:
				return ((ReportText)FElement!).Font.Size.ToString(CultureInfo.CurrentCulture);
			case ReportProp.rpFontColor:
				return ColorValue(((ReportText)FElement!).Font.Color);
			case ReportProp.rpAlign:
				return IntToStr((int)((ReportText)FElement!).Align);
			case ReportProp.rpVAlign:
				return IntToStr((int)((ReportText)FElement!).VAlign);
			case ReportProp.rpFill:
				Color fill = FillOf();
				// An empty fill yields "", which PropText shows as "(keine)".
				return fill == Color.Empty ? "" : ColorValue(fill);
			case ReportProp.rpFormatKind:
				return IntToStr((int)((ReportText)FElement!).FormatKind);
			case ReportProp.rpFormat:
				return ((ReportText)FElement!).Format;
			case ReportProp.rpCodeKind:
				return IntToStr((int)((ReportScancode)FElement!).Kind);
			case ReportProp.rpCodeValue:
				return ((ReportScancode)FElement!).Value;
			case ReportProp.rpFile:
				return ((ReportImage)FElement!).Info();
			case ReportProp.rpShapeKind:
				return IntToStr((int)((ReportShape)FElement!).Kind);
			case ReportProp.rpLineWidth:
				return FloatToStr(((ReportShape)FElement!).LineWidth);
			case ReportProp.rpLineColor:
				return ColorValue(((ReportShape)FElement!).LineColor);
			case ReportProp.rpChartKind:
				return IntToStr((int)((ReportChart)FElement!).Kind);
			case ReportProp.rpChartTitle:
				return ((ReportChart)FElement!).Title;
			case ReportProp.rpChartValues:
				// Chart values are joined with VALUE_SEPARATOR so the multi-line list fits into
				// one editor value. rpItems does the same with its newlines.
				return string.Join(VALUE_SEPARATOR, ReportUtils.Lines(((ReportChart)FElement!).Values));
			case ReportProp.rpParameterKind:
				return IntToStr((int)((ReportParameter)FElement!).Kind);
			case ReportProp.rpParameterUse:
				return IntToStr((int)((ReportParameter)FElement!).Use);
			case ReportProp.rpParameterValue:
				var parameter = (ReportParameter)FElement!;
				// List parameters give their values joined with "|". Other kinds give their text.
				return parameter.Kind == ParameterKind.pkList ? string.Join("|", parameter.Values) : parameter.Text;
			case ReportProp.rpCaption:
				return ((ReportParameter)FElement!).Caption;
			case ReportProp.rpItems:
				return ((ReportParameter)FElement!).Items.Replace("\n", VALUE_SEPARATOR);
			case ReportProp.rpSource:
				return ((ReportParameter)FElement!).Source;
			case ReportProp.rpField:
				return ((ReportParameter)FElement!).Field;
			case ReportProp.rpKey:
				return ((ReportParameter)FElement!).Key;
			case ReportProp.rpDataSql:
				return ((ReportQuery)FElement!).SQL;
			case ReportProp.rpDataParams:
				return string.Join(", ", ((ReportQuery)FElement!).Params());
			case ReportProp.rpDataRecords:
				var data = (ReportDataSet)FElement!;
				// The record count is given only for an active data set. Otherwise "", which
				// PropText shows as "(geschlossen)".
				return data.Active ? data.RecordCount().ToString(CultureInfo.CurrentCulture) : "";
			case ReportProp.rpDataMaster:
				// A ReportMemory gives its own master. Any other element is cast to ReportQuery,
				// and no master yields "".
				return (FElement is ReportMemory memory ? memory.Master : ((ReportQuery)FElement!).Master)?.Name ?? "";
			case ReportProp.rpDataFields:
				return ((ReportMemory)FElement!).Fields;
			case ReportProp.rpDataRows:
				return ((ReportMemory)FElement!).Rows;
			case ReportProp.rpMasterFields:
				return ((ReportMemory)FElement!).MasterFields;
			case ReportProp.rpVisibleIf:
				return FElement!.VisibleIf;
			// Properties without a case yield an empty value.
			default:
				return "";
		}
	}
	/// <summary>
	/// The value of a property as the grid shows it: a list property by the name of its combo item,
	/// long texts on one line.
	/// </summary>
	private string PropText(ReportProp AProp) {
		// Every display text starts from the edit value, formatted in the current culture.
		string value = Convert.ToString(PropValue(AProp), CultureInfo.CurrentCulture) ?? "";
		if (Array.IndexOf(PROP_YESNO, AProp) >= 0) {
			// Only the exact value YES_NO_VALUE[1] counts as yes; anything else shows as no.
			return YES_NO[value == YES_NO_VALUE[1] ? 1 : 0];
		}
		switch (AProp) {
			case ReportProp.rpPaper:
				PaperInfo paper = ReportConst.PAPER_INFO[(int)((ReportPage)FElement!).PaperSize];
				// Paper dimensions show up to six decimals without trailing zeros, for example
				// "(210 x 297 mm)".
				return string.Format("{0} ({1} x {2} mm)", paper.Name, paper.Width.ToString("0.######", CultureInfo.CurrentCulture),
					paper.Height.ToString("0.######", CultureInfo.CurrentCulture));
			case ReportProp.rpOrientation:
				return ReportConst.ORIENTATION_NAME[(int)((ReportPage)FElement!).Orientation];
			case ReportProp.rpBandHeight:
				return ((ReportBand)FElement!).SizeText();
			case ReportProp.rpBandType:
				return ReportConst.BAND_TYPE_NAME[(int)((ReportBand)FElement!).Type];
			case ReportProp.rpBandData:
				return value == "" ? "(keine)" : value;
			case ReportProp.rpFill:
				return value == "" ? "(keine)" : ColorName(FillOf());
			case ReportProp.rpDataMaster:
				return value == "" ? "(kein)" : value;
			case ReportProp.rpSource:
				return value == "" ? "(feste Liste)" : value;
			case ReportProp.rpFrameColor:
				return ColorName(FrameTint);
			case ReportProp.rpFontColor:
				return ColorName(((ReportText)FElement!).Font.Color);
			case ReportProp.rpLineColor:
				return ColorName(((ReportShape)FElement!).LineColor);
			case ReportProp.rpCodeKind:
				return ReportElementsConst.CODE_KIND_NAME[(int)((ReportScancode)FElement!).Kind];
			case ReportProp.rpParameterKind:
				return ReportElementsConst.PARAMETER_KIND_NAME[(int)((ReportParameter)FElement!).Kind];
			case ReportProp.rpParameterUse:
				return ReportElementsConst.PARAMETER_USE_NAME[(int)((ReportParameter)FElement!).Use];
			case ReportProp.rpParameterValue:
				// The grid shows the parameter's Text even for list parameters, unlike PropValue,
				// which joins their values.
				return ((ReportParameter)FElement!).Text;
			case ReportProp.rpChartKind:
				return ReportElementsConst.CHART_KIND_NAME[(int)((ReportChart)FElement!).Kind];
			case ReportProp.rpAlign:
				return ReportElementsConst.ALIGN_NAME[(int)((ReportText)FElement!).Align];
			case ReportProp.rpVAlign:
				return ReportElementsConst.VALIGN_NAME[(int)((ReportText)FElement!).VAlign];
			case ReportProp.rpShapeKind:
				return ReportElementsConst.SHAPE_KIND_NAME[(int)((ReportShape)FElement!).Kind];
			case ReportProp.rpFormatKind:
				return ReportElementsConst.FORMAT_NAME[(int)((ReportText)FElement!).FormatKind];
			case ReportProp.rpFormat:
				// an empty format prints with the default of the format kind
				return value != "" ? value : ReportElementsConst.FORMAT_DEFAULT[(int)((ReportText)FElement!).FormatKind];
			case ReportProp.rpDataRecords:
				return value == "" ? "(geschlossen)" : value;
			case ReportProp.rpText:
			case ReportProp.rpDataSql:
			case ReportProp.rpDataRows:
			case ReportProp.rpDataFields:
			case ReportProp.rpVisibleIf:
			case ReportProp.rpBeforePrint:
			case ReportProp.rpAfterPrint:
			case ReportProp.rpChange:
				// Each entry from ReportUtils.Lines is trimmed, empty ones are dropped, and the
				// rest are joined with single spaces, so the grid shows one line.
				return string.Join(" ", ReportUtils.Lines(value).Select(L => L.Trim()).Where(L => L != ""));
			default:
				return value;
		}
	}
	/// <summary>The state of a yes/no property.</summary>
	private bool PropFlag(ReportProp AProp) {
		switch (AProp) {
			case ReportProp.rpEndless:
				return ((ReportPage)FElement!).EndlessHeight;
			case ReportProp.rpFontBold:
				return (((ReportText)FElement!).Font.Style & FontStyle.Bold) != 0;
			case ReportProp.rpFontItalic:
				return (((ReportText)FElement!).Font.Style & FontStyle.Italic) != 0;
			case ReportProp.rpFontUnderline:
				return (((ReportText)FElement!).Font.Style & FontStyle.Underline) != 0;
			case ReportProp.rpChartLegend:
				return ((ReportChart)FElement!).Legend;
			case ReportProp.rpDataActive:
				return ((ReportDataSet)FElement!).Active;
			case ReportProp.rpRepeat:
				return ((ReportBand)FElement!).Repeat;
			case ReportProp.rpWordWrap:
				return ((ReportText)FElement!).WordWrap;
			case ReportProp.rpFrameLeft:
			case ReportProp.rpFrameTop:
			case ReportProp.rpFrameRight:
			case ReportProp.rpFrameBottom:
				// The offset of the property from rpFrameLeft selects the bit: offset 0 tests
				// value 1 and offset 3 tests value 8, the same mapping PropValue uses for
				// rpFrameSides captions.
				return (FrameSides & (ReportSides)(1 << ((int)AProp - (int)ReportProp.rpFrameLeft))) != 0;
			case ReportProp.rpVisible:
				return FElement!.Visible;
			case ReportProp.rpCanGrow:
				return ((ReportText)FElement!).CanGrow;
			case ReportProp.rpProportional:
				return ((ReportImage)FElement!).Proportional;
			case ReportProp.rpRequired:
				return ((ReportParameter)FElement!).Required;
			default:
				// Properties without a case read as not set.
				return false;
		}
	}
	/// <summary>A whole number as text, as StrToInt reads it.</summary>
	private static string IntToStr(int AValue) => AValue.ToString(CultureInfo.InvariantCulture);
	/// <summary>A color as the combo items hold it.</summary>
	private static string ColorValue(Color AColor) => IntToStr(ColorTranslator.ToWin32(AColor));
}
