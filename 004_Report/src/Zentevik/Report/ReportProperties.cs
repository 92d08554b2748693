/*
 * Shows the settings of one report element as rows of a tree grid and writes edits back to that
 * element. Each node's data is a boxed ReportProp. Rebuild picks the rows from the element's type
 * and some of its current values. GridGetValue and GridGetText supply captions and value text for
 * display. Typed or chosen text comes back through GridSetValue into SetProp, which sets the
 * element itself or hands off to SetItemProp, SetFontProp or SetLookProp; edits that change which
 * rows apply queue a Rebuild through RebuildLater. Long values (memory rows, image data, SQL) are
 * edited in dialogs opened by a click, and event rows by double-click through OnEventCode.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using System.Data;
using Zentevik.Controls;

namespace Zentevik.Report;

/// <summary>The object inspector for the report designer.</summary>
public partial class ReportProperties: ReportInspector {
	/// <summary>The color constants.</summary>
	private struct ColorInfo {
		/// <summary>Creates a new entry.</summary>
		public ColorInfo(string AName, Color AColor) {
			Name = AName;
			Color = AColor;
		}
		public string Name;
		public Color Color;
	}
	public ReportProperties() {
		// Value, set-value, text and inspect callbacks are assigned, so each holds exactly this
		// handler; combo items and after-paint are subscribed with +=, so other subscribers stay
		// attached.
		OnGetValue = GridGetValue;
		OnSetValue = GridSetValue;
		OnGetText = GridGetText;
		OnInspectNode = GridInspect;
		OnGetComboItems += GridGetComboItems;
		OnAfterCellPaint += GridAfterCellPaint;
	}
	/// <summary>The element being edited, or null.</summary>
	public ReportElement? Element {
		get => FElement;
		set {
			// Assigning the element already shown does nothing; otherwise Rebuild would clear the
			// tree and reset every node's expanded state. Setting null leaves an empty grid.
			if (value == FElement) {
				return;
			}
			FElement = value;
			Rebuild();
		}
	}
	/// <summary>Yes = the event nodes are shown instead of the properties.</summary>
	public bool ShowEvents {
		get => FShowEvents;
		set {
			if (value == FShowEvents) {
				return;
			}
			// Closes any open editor before Rebuild clears the nodes it belongs to.
			EndEditNode();
			FShowEvents = value;
			Rebuild();
		}
	}
	/// <summary>Fires when an event node is opened for editing.</summary>
	public ReportEventCodeEvent? OnEventCode {
		get => FOnEventCode;
		set => FOnEventCode = value;
	}
	/// <summary>The separator between chart values in the value text.</summary>
	private const string VALUE_SEPARATOR = " | ";
	/// <summary>The event of a property, or -1 when the node is another property.</summary>
	private static ReportEvent EventOf(ReportProp AProp) => (ReportEvent)Array.IndexOf(PROP_EVENTS, AProp);
	/// <summary>The property of a node.</summary>
	private static ReportProp NodeProp(object NodeData) => (ReportProp)NodeData;
	/// <summary>Parses a number, tolerant of decimal and grouping separators.</summary>
	private static bool ParseFloat(string AText, out double AValue) => double.TryParse(AText.Trim().Replace(',', '.').Replace(".",
		CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator), NumberStyles.Float, CultureInfo.CurrentCulture, out AValue);
	/// <summary>Formats a number with enough care to be read back.</summary>
	private static string FloatToStr(double AValue) => AValue.ToString("G15", CultureInfo.CurrentCulture);
	/// <summary>The names of the standard colors.</summary>
	private static readonly ColorInfo[] FONT_COLORS = new ColorInfo[] {
		new("Schwarz", Color.Black), new("Grau", Color.Gray), new("Weiß", Color.White),
		new("Rot", Color.Red), new("Grün", Color.Green), new("Blau", Color.Blue),
		new("Gelb", Color.Yellow), new("Orange", Color.Orange),
	};
	/// <summary>The name of a color, either a standard color or its value.</summary>
	private static string ColorName(Color AColor) {
		// Compares ARGB values because Color equality also compares names, so Color.Red and
		// Color.FromArgb(255, 0, 0) would otherwise differ.
		foreach (var color in FONT_COLORS) {
			if (color.Color.ToArgb() == AColor.ToArgb()) {
				return color.Name;
			}
		}
		// Colors that are not in the list show as "$" plus six hex digits of the Win32 value,
		// whose layout is 0x00BBGGRR with alpha dropped; for example, red 0x12, green 0x34, blue
		// 0x56 shows as "$563412".
		return "$" + ColorTranslator.ToWin32(AColor).ToString("X6");
	}
	/// <summary>Switches a font style on or off.</summary>
	private static void SetStyle(ref ReportFont AFont, FontStyle AStyle, string AValue) {
		// The yes value "1" ORs the style flag in, and any other text clears it. The font is
		// passed by ref so the change lands in the caller's local, which SetFontProp writes back
		// to the element.
		if (AValue == YES_NO_VALUE[1]) {
			AFont.Style |= AStyle;
		} else {
			AFont.Style &= ~AStyle;
		}
	}
	/// <summary>Adds some enumeration names as a value list.</summary>
	private static void AddNames(AcComboBox AComboBox, string[] ANames) {
		// Each entry is "name=index", so the stored value is the name's position in the array;
		// SetProp parses it with StrToInt and casts it to the enum. For example, the third name
		// becomes "...=2".
		for (int i = 0; i < ANames.Length; i++) {
			AComboBox.Items.Add($"{ANames[i]}={i}");
		}
	}
	/// <summary>The options of a combobox node.</summary>
	private void GridGetComboItems(TreeGrid Sender, object Data, AcComboBox ComboBox) {
		// Closing the dropdown ends editing, so a chosen entry is applied without leaving the
		// cell. Entries use "caption=value" form, and SetProp receives the value part.
		var prop = NodeProp(Data);
		ComboBox.CloseUpEvent += ComboCloseUp;
		// Yes/no rows always offer "Ja" first with value "1" and "Nein" second with value "0", and
		// nothing else, so the early return skips the switch.
		if (Array.IndexOf(PROP_YESNO, prop) >= 0) {
			ComboBox.Items.Add(YES_NO[1] + "=" + YES_NO_VALUE[1]);
			ComboBox.Items.Add(YES_NO[0] + "=" + YES_NO_VALUE[0]);
			return;
		}
		switch (prop) {
			case ReportProp.rpPaper:
				// Shows each paper's name and size with up to six decimals; the value is the
				// paper's index in PAPER_INFO, which rpPaper casts to PaperSize.
				for (int i = 0; i < ReportConst.PAPER_INFO.Length; i++) {
					ComboBox.Items.Add(string.Format("{0} ({1} x {2} mm)={3}",
						ReportConst.PAPER_INFO[i].Name,
						ReportConst.PAPER_INFO[i].Width.ToString("0.######", CultureInfo.CurrentCulture),
						ReportConst.PAPER_INFO[i].Height.ToString("0.######", CultureInfo.CurrentCulture), i));
				}
				break;
			case ReportProp.rpOrientation:
				for (int i = 0; i < ReportConst.ORIENTATION_NAME.Length; i++) {
					ComboBox.Items.Add(string.Format("{0}={1}", ReportConst.ORIENTATION_NAME[i], i));
				}
				break;
			case ReportProp.rpBandType:
				AddNames(ComboBox, ReportConst.BAND_TYPE_NAME);
				break;
			case ReportProp.rpCodeKind:
				for (int i = 0; i < ReportElementsConst.CODE_KIND_NAME.Length; i++) {
					ComboBox.Items.Add(string.Format("{0}={1}", ReportElementsConst.CODE_KIND_NAME[i], i));
				}
				break;
			case ReportProp.rpParameterKind:
				for (int i = 0; i < ReportElementsConst.PARAMETER_KIND_NAME.Length; i++) {
					ComboBox.Items.Add(string.Format("{0}={1}", ReportElementsConst.PARAMETER_KIND_NAME[i], i));
				}
				break;
			case ReportProp.rpChartKind:
				for (int i = 0; i < ReportElementsConst.CHART_KIND_NAME.Length; i++) {
					ComboBox.Items.Add(string.Format("{0}={1}", ReportElementsConst.CHART_KIND_NAME[i], i));
				}
				break;
			case ReportProp.rpBandData:
				// The "(keine)" entry has an empty value, which passes SetProp's empty check
				// because rpBandData is in PROP_MAY_BE_EMPTY; the empty name is then passed to
				// Data.Find.
				ComboBox.Items.Add("(keine)=");
				for (int i = 0; i < OwnerReport().Data.Count; i++) {
					ComboBox.Items.Add(OwnerReport().Data[i].Name + "=" + OwnerReport().Data[i].Name);
				}
				break;
			case ReportProp.rpDataMaster:
				ComboBox.Items.Add("(kein)=");
				for (int i = 0; i < OwnerReport().Data.Count; i++) {
					// A memory dataset may use any other dataset as master, but a query lists only
					// queries, which matches the `as ReportQuery` in SetProp; the element itself
					// is never offered.
					if (FElement is ReportMemory || OwnerReport().Data[i] is ReportQuery) {
						if (OwnerReport().Data[i] != FElement) {
							ComboBox.Items.Add(OwnerReport().Data[i].Name + "=" + OwnerReport().Data[i].Name);
						}
					}
				}
				break;
			case ReportProp.rpAlign:
				AddNames(ComboBox, ReportElementsConst.ALIGN_NAME);
				break;
			case ReportProp.rpVAlign:
				AddNames(ComboBox, ReportElementsConst.VALIGN_NAME);
				break;
			// Fill adds an empty "(keine)" value and then falls through to the shared color list;
			// SetLookProp turns the empty value into Color.Empty.
			case ReportProp.rpFill:
				ComboBox.Items.Add("(keine)=");
				goto case ReportProp.rpFrameColor;
			case ReportProp.rpFrameColor:
			case ReportProp.rpLineColor:
			case ReportProp.rpFontColor:
				foreach (var color in FONT_COLORS) {
					// Each color's value is its Win32 integer written as plain decimal digits,
					// which StrToInt and ColorTranslator.FromWin32 turn back into the color.
					ComboBox.Items.Add(string.Format("{0}={1}", color.Name, ColorTranslator.ToWin32(color.Color)));
				}
				break;
			case ReportProp.rpFontName:
				// Lists every installed font family, with the family name as both caption and
				// value.
				foreach (var family in new System.Drawing.Text.InstalledFontCollection().Families) {
					ComboBox.Items.Add(family.Name + "=" + family.Name);
				}
				break;
			case ReportProp.rpFormatKind:
				AddNames(ComboBox, ReportElementsConst.FORMAT_NAME);
				break;
			case ReportProp.rpShapeKind:
				AddNames(ComboBox, ReportElementsConst.SHAPE_KIND_NAME);
				break;
			case ReportProp.rpParameterUse:
				AddNames(ComboBox, ReportElementsConst.PARAMETER_USE_NAME);
				break;
			case ReportProp.rpSource:
				// An empty source means a fixed list; Rebuild then shows the items row instead of
				// field and key, and the source change triggers RebuildLater.
				ComboBox.Items.Add("(feste Liste)=");
				for (int i = 0; i < OwnerReport().Data.Count; i++) {
					ComboBox.Items.Add(OwnerReport().Data[i].Name + "=" + OwnerReport().Data[i].Name);
				}
				break;
		}
	}
	/// <summary>Leaves the edit box when a list is chosen.</summary>
	private void ComboCloseUp(object Sender, EventArgs e) => EndEditNode();
	/// <summary>The report the element lives in.</summary>
	private Report OwnerReport() {
		// Walks Parent links up to the root and casts it to Report. FElement must not be null, and
		// the cast throws if the root is not a Report.
		ReportElement e = FElement!;
		while (e.Parent != null) {
			e = e.Parent;
		}
		return (Report)e;
	}
	/// <summary>A dots box beside the long properties.</summary>
	private void GridAfterCellPaint(TreeGrid Sender, Graphics Canvas, TreeGridNode Node, int Column, Rectangle CellRect) {
		// Only the value column (1) of file, SQL and rows nodes gets the button.
		if (Column != 1 || NodeProp(GetNodeData(Node)) is not (ReportProp.rpFile or ReportProp.rpDataSql or ReportProp.rpDataRows)) {
			return;
		}
		// A square as wide as the cell is high, at the right edge and inset by one pixel. For
		// example, a cell spanning x 0–100 and y 20–38 gives a box from 82,21 to 99,37.
		var boxRect = Rectangle.FromLTRB(CellRect.Right - (CellRect.Bottom - CellRect.Top), CellRect.Top + 1, CellRect.Right - 1,
			CellRect.Bottom - 1);
		using (SolidBrush controlBrush = new SolidBrush(AcStyle.StyleColor(SystemColors.Control))) {
			Canvas.FillRectangle(controlBrush, boxRect);
		}
		using (Pen controlDarkPen = new Pen(AcStyle.StyleColor(SystemColors.ControlDark))) {
			// Width and height minus one keep the border inside the filled box, since
			// DrawRectangle draws one pixel past its size.
			Canvas.DrawRectangle(controlDarkPen, boxRect.X, boxRect.Y, boxRect.Width - 1, boxRect.Height - 1);
		}
		TextRenderer.DrawText(Canvas, "...", Font, boxRect, AcStyle.StyleColor(SystemColors.ControlText),
			TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine);
	}
	/// <summary>Opens the editors of the long properties.</summary>
	protected override void OnMouseUp(MouseEventArgs e) {
		base.OnMouseUp(e);
		// Acts only on a left-button release over the focused node's value cell, so the whole cell
		// works as the dots button, not just the drawn box.
		if (e.Button != MouseButtons.Left || FocusedNode == null ||
			GetNodeAt(e.X, e.Y) != FocusedNode || GetColumnAt(e.X) != 1) {
			return;
		}
		if (NodeProp(GetNodeData(FocusedNode)) == ReportProp.rpDataRows) {
			var memory = (ReportMemory)FElement!;
			string text = memory.Rows;
			// The caption lists the field names with commas shown as semicolons. A false return
			// (cancel) leaves the rows unchanged.
			if (!ReportDialogs.EditMemo(memory.Name + " - je Zeile: " + memory.Fields.Replace(",", ";"), ref text)) {
				return;
			}
			memory.Rows = text;
			Invalidate();
			// Reopens the dataset so the new rows take effect; a data error is shown as a warning,
			// and the edited rows stay stored.
			try {
				memory.Open();
			} catch (EReportData exc) {
				MessageBox.Show(exc.Message, "Daten", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
			return;
		}
		if (NodeProp(GetNodeData(FocusedNode)) == ReportProp.rpFile) {
			var image = (ReportImage)FElement!;
			byte[] data = image.Data;
			// Image data is edited as a byte array and stored only when the dialog returns true.
			if (ReportDialogs.EditImage("Bild - " + image.Name, ref data)) {
				image.Data = data;
				Invalidate();
			}
			return;
		}
		if (NodeProp(GetNodeData(FocusedNode)) != ReportProp.rpDataSql) {
			return;
		}
		var Query = (ReportQuery)FElement!;
		string sql = Query.SQL;
		// Gives the editor a preview callback that runs the query's Preview on the SQL being
		// edited, capped at the given row count.
		if (ReportDialogs.EditMemo("SQL - " + FElement.Name, ref sql, (string ASQL, int AMaxRows) => Query.Preview(ASQL, AMaxRows))) {
			((ReportQuery)FElement!).SQL = sql;
			Invalidate();
		}
	}
	/// <summary>Fills the properties: names, or values.</summary>
	private void GridGetValue(TreeGrid Sender, int Column, object NodeData, ref object? Value) {
		if (Column == 0) {
			// PROP_CAPTION is indexed by the numeric ReportProp value, so its order must follow
			// the enum's.
			Value = PROP_CAPTION[(int)NodeProp(NodeData)];
		} else {
			Value = PropValue(NodeProp(NodeData));
		}
	}
	/// <summary>Puts a new value into the element.</summary>
	private void GridSetValue(TreeGrid Sender, int Column, object NodeData, object? Value) {
		// A null value becomes "", which SetProp ignores unless the property may be empty.
		SetProp(NodeProp(NodeData), Convert.ToString(Value, CultureInfo.CurrentCulture) ?? "");
	}
	/// <summary>The value of a property, as text.</summary>
	private void GridGetText(TreeGrid Sender, TreeGridNode Node, int Column, ref string Text) {
		Text = PropText(NodeProp(GetNodeData(Node)));
	}
	/// <summary>Chooses how the focused property is edited.</summary>
	private void GridInspect(TreeGrid Sender, int Column, ref DX_DisplayFormat Format, ref bool UseList) {
		var prop = NodeProp(GetNodeData(FocusedNode!));
		// A property opens a dropdown only if it is listed in PROP_LISTS; its entries come from
		// GridGetComboItems.
		UseList = Array.IndexOf(PROP_LISTS, prop) >= 0;
		// Every property, listed here or not, is edited as text.
		switch (prop) {
			case ReportProp.rpMargin:
			case ReportProp.rpFrame:
			case ReportProp.rpFont:
			case ReportProp.rpDataSql:
			case ReportProp.rpDataParams:
			case ReportProp.rpDataRecords:
			case ReportProp.rpDataRows:
			case ReportProp.rpFile:
			case ReportProp.rpBeforePrint:
			case ReportProp.rpAfterPrint:
			case ReportProp.rpChange:
				Format = DX_DisplayFormat.dfText;
				break;
			default:
				Format = DX_DisplayFormat.dfText;
				break;
		}
	}
	/// <summary>The edited element.</summary>
	private ReportElement? FElement;
	/// <summary>Whether the event nodes are shown.</summary>
	private bool FShowEvents;
	/// <summary>Fires when an event node is opened for editing.</summary>
	private ReportEventCodeEvent? FOnEventCode;
	/// <summary>Opens the event editor.</summary>
	protected override void OnDoubleClick(EventArgs e) {
		// Double-clicking an event row raises OnEventCode with the matching ReportEvent; nothing
		// happens without a subscriber.
		base.OnDoubleClick(e);
		if (FocusedNode == null) {
			return;
		}
		var prop = NodeProp(GetNodeData(FocusedNode));
		if (Array.IndexOf(PROP_EVENTS, prop) >= 0 && FOnEventCode != null) {
			FOnEventCode(EventOf(prop));
		}
	}
	/// <summary>Deletes script from an event node.</summary>
	protected override void OnKeyDown(KeyEventArgs e) {
		// Delete on an event row clears its script by setting an empty string and marks the key
		// handled, so the grid does not process it; other keys go to the base class.
		if (e.KeyCode == Keys.Delete && FocusedNode != null && Array.IndexOf(PROP_EVENTS, NodeProp(GetNodeData(FocusedNode))) >= 0) {
			FElement!.SetEvent(EventOf(NodeProp(GetNodeData(FocusedNode))), "");
			e.Handled = true;
			return;
		}
		base.OnKeyDown(e);
	}
	/// <summary>Fills the tree grid.</summary>
	private void AddProps(ReportProp[] AProps, TreeGridNode? AParent = null) {
		for (int i = 0; i < AProps.Length; i++) {
			// Each node's data is the ReportProp itself; a null parent adds top-level rows.
			AddChild(AParent, AProps[i]);
		}
	}
	/// <summary>Builds the nodes for the current element.</summary>
	private void Rebuild() {
		// EndUpdate sits in finally, so the early return in the events branch still ends the
		// update.
		BeginUpdate();
		try {
			Clear();
			if (FShowEvents) {
				if (FElement != null) {
					// Only the events the element reports are shown, each mapped to its event
					// property.
					AddProps(FElement.Events().Select(E => PROP_EVENTS[(int)E]).ToArray());
				}
				return;
			} else {
				// The root report has no name row, since names are changed through the report's
				// Rename.
				if (FElement != null && FElement is not Report) {
					AddProps(new[] { ReportProp.rpName });
				}
				if (FElement is ReportPage Page) {
					AddProps(new ReportProp[] { ReportProp.rpPaper, ReportProp.rpOrientation, ReportProp.rpEndless, ReportProp.rpMargin });
					// Margin sides become children of the margin row, which is found right after
					// it is added.
					AddProps(new[] { ReportProp.rpMarginLeft, ReportProp.rpMarginTop, ReportProp.rpMarginRight, ReportProp.rpMarginBottom }, FindProp(ReportProp.rpMargin));
					// Custom size rows appear only for a custom paper; choosing a paper triggers
					// RebuildLater, so they appear or vanish.
					if (Page.PaperSize == PaperSize.psCustom) {
						AddProps(new[] { ReportProp.rpPaperWidth, ReportProp.rpPaperHeight });
					}
				} else if (FElement is ReportBand Band) {
					AddProps(new[] { ReportProp.rpBandHeight, ReportProp.rpBandType, ReportProp.rpBandData });
					// The group row needs a grouped band, and the repeat row only applies to
					// headers; changing the band type rebuilds the rows.
					if (Band.HasGroup) {
						AddProps(new[] { ReportProp.rpGroup });
					}
					if (Band.Type == BandType.btHeader) {
						AddProps(new[] { ReportProp.rpRepeat });
					}
					AddProps(new[] { ReportProp.rpFrame });
					AddProps(new[] { ReportProp.rpFrameLeft, ReportProp.rpFrameTop, ReportProp.rpFrameRight, ReportProp.rpFrameBottom, ReportProp.rpFrameWidth, ReportProp.rpFrameColor }, FindProp(ReportProp.rpFrame));
				} else if (FElement is ReportItem) {
					AddProps(new[] { ReportProp.rpLeft, ReportProp.rpTop, ReportProp.rpWidth, ReportProp.rpHeight });
					if (FElement is ReportText) {
						AddProps(new[] { ReportProp.rpText, ReportProp.rpFont });
						AddProps(new[] { ReportProp.rpFontName, ReportProp.rpFontSize, ReportProp.rpFontBold, ReportProp.rpFontItalic, ReportProp.rpFontUnderline, ReportProp.rpFontColor }, FindProp(ReportProp.rpFont));
						AddProps(new[] { ReportProp.rpAlign, ReportProp.rpVAlign, ReportProp.rpWordWrap, ReportProp.rpCanGrow, ReportProp.rpFill, ReportProp.rpFormatKind });
						// The format string row is hidden for plain text; rpFormatKind triggers
						// RebuildLater, so it follows the kind.
						if (((ReportText)FElement).FormatKind != ReportFormat.fmText) {
							AddProps(new[] { ReportProp.rpFormat });
						}
						AddProps(new[] { ReportProp.rpFrame });
						AddProps(new[] { ReportProp.rpFrameLeft, ReportProp.rpFrameTop, ReportProp.rpFrameRight, ReportProp.rpFrameBottom, ReportProp.rpFrameWidth, ReportProp.rpFrameColor }, FindProp(ReportProp.rpFrame));
					} else if (FElement is ReportScancode) {
						AddProps(new[] { ReportProp.rpCodeKind, ReportProp.rpCodeValue });
					} else if (FElement is ReportShape) {
						AddProps(new[] { ReportProp.rpShapeKind, ReportProp.rpLineWidth, ReportProp.rpLineColor, ReportProp.rpFill });
					} else if (FElement is ReportImage) {
						AddProps(new[] { ReportProp.rpFile, ReportProp.rpProportional });
					} else if (FElement is ReportChart) {
						AddProps(new[] { ReportProp.rpChartKind, ReportProp.rpChartTitle, ReportProp.rpChartLegend, ReportProp.rpChartValues });
					}
				} else if (FElement is ReportParameter Parameter) {
					var props = new List<ReportProp> { ReportProp.rpParameterKind, ReportProp.rpCaption };
					// A button parameter has no value or required flag. List and choice kinds get
					// a source, and then either typed items when the source is empty or field and
					// key rows.
					if (Parameter.Kind != ParameterKind.pkButton) {
						props.Add(ReportProp.rpParameterValue);
						props.Add(ReportProp.rpRequired);
					}
					if (Parameter.Kind is ParameterKind.pkList or ParameterKind.pkChoice) {
						props.Add(ReportProp.rpSource);
						if (Parameter.Source == "") {
							props.Add(ReportProp.rpItems);
						} else {
							props.AddRange(new[] { ReportProp.rpField, ReportProp.rpKey });
						}
					}
					AddProps(props.ToArray());
				} else if (FElement is ReportQuery) {
					AddProps(new[] { ReportProp.rpDataSql, ReportProp.rpDataMaster, ReportProp.rpDataParams, ReportProp.rpDataActive, ReportProp.rpDataRecords });
				} else if (FElement is ReportMemory) {
					AddProps(new[] { ReportProp.rpDataFields, ReportProp.rpDataRows, ReportProp.rpDataMaster, ReportProp.rpMasterFields, ReportProp.rpDataActive, ReportProp.rpDataRecords });
				}
				// Visibility rows apply only to bands and items.
				if (FElement is ReportBand or ReportItem) {
					AddProps(new[] { ReportProp.rpVisible, ReportProp.rpVisibleIf });
				}
			}
			// Expands all nodes, then closes the margin and frame groups, so only the font group
			// starts open.
			FullExpand();
			if (FindProp(ReportProp.rpMargin) != null) {
				SetExpanded(FindProp(ReportProp.rpMargin), false);
			}
			if (FindProp(ReportProp.rpFrame) != null) {
				SetExpanded(FindProp(ReportProp.rpFrame), false);
			}
		} finally {
			EndUpdate();
		}
	}
	/// <summary>The property node, or none when it is not shown.</summary>
	public TreeGridNode? FindProp(ReportProp AProp) {
		// Walks nodes from the first via GetNext and returns the first whose property equals
		// AProp, or null when no such row is shown.
		var node = GetFirst();
		while (node != null && NodeProp(GetNodeData(node)) != AProp) {
			node = GetNext(node);
		}
		return node;
	}
	/// <summary>Sets a property from its value text.</summary>
	private void SetProp(ReportProp AProp, string AValue) {
		// Empty text is ignored for properties not in PROP_MAY_BE_EMPTY, so clearing a name or a
		// number keeps the old value.
		if (AValue == "" && Array.IndexOf(PROP_MAY_BE_EMPTY, AProp) < 0) {
			return;
		}
		switch (AProp) {
			case ReportProp.rpName:
				var root = FElement!;
				while (root.Parent != null) {
					root = root.Parent;
				}
				((Report)root).Rename(FElement!, AValue);
				break;
			case ReportProp.rpPaper:
				((ReportPage)FElement!).PaperSize = (PaperSize)StrToInt(AValue);
				RebuildLater();
				break;
			case ReportProp.rpOrientation:
				((ReportPage)FElement!).Orientation = (PaperOrientation)StrToInt(AValue);
				break;
			case ReportProp.rpEndless:
				((ReportPage)FElement!).EndlessHeight = AValue == YES_NO_VALUE[1];
				break;
			case ReportProp.rpMarginLeft:
			case ReportProp.rpMarginTop:
			case ReportProp.rpMarginRight:
			case ReportProp.rpMarginBottom:
				// Text that does not parse leaves the margin unchanged; the same holds for every
				// ParseFloat below.
				if (ParseFloat(AValue, out double margin)) {
					switch (AProp) {
						case ReportProp.rpMarginLeft:
							((ReportPage)FElement!).MarginLeft = margin;
							break;
						case ReportProp.rpMarginTop:
							((ReportPage)FElement!).MarginTop = margin;
							break;
						case ReportProp.rpMarginRight:
							((ReportPage)FElement!).MarginRight = margin;
							break;
						case ReportProp.rpMarginBottom:
							((ReportPage)FElement!).MarginBottom = margin;
							break;
					}
				}
				break;
			case ReportProp.rpBandHeight:
				if (ParseFloat(AValue, out double bandHeight)) {
					((ReportBand)FElement!).Height = bandHeight;
				}
				break;
			case ReportProp.rpBandType:
				((ReportBand)FElement!).Type = (BandType)StrToInt(AValue);
				RebuildLater();
				break;
			case ReportProp.rpParameterKind:
				((ReportParameter)FElement!).Kind = (ParameterKind)StrToInt(AValue);
				RebuildLater();
				break;
			case ReportProp.rpParameterValue:
				((ReportParameter)FElement!).Value = ((ReportParameter)FElement!).Kind == ParameterKind.pkList ? AValue.Replace("|", "\n") : AValue;
				break;
			case ReportProp.rpCaption:
				((ReportParameter)FElement!).Caption = AValue;
				break;
			case ReportProp.rpItems:
				((ReportParameter)FElement!).Items = string.Join("\n", AValue.Split('|').Select(S => S.Trim()).Where(L => L.Trim() != ""));
				break;
			case ReportProp.rpSource:
				((ReportParameter)FElement!).Source = AValue;
				RebuildLater();
				break;
			case ReportProp.rpField:
				((ReportParameter)FElement!).Field = AValue;
				break;
			case ReportProp.rpKey:
				((ReportParameter)FElement!).Key = AValue;
				break;
			case ReportProp.rpChartKind:
				((ReportChart)FElement!).Kind = (ReportChartKind)StrToInt(AValue);
				break;
			case ReportProp.rpDataSql:
				((ReportQuery)FElement!).SQL = AValue;
				break;
			case ReportProp.rpDataFields:
				((ReportMemory)FElement!).Fields = AValue;
				break;
			case ReportProp.rpDataActive:
				((ReportDataSet)FElement!).Active = AValue == YES_NO_VALUE[1];
				break;
			case ReportProp.rpBandData:
				((ReportBand)FElement!).DataSet = OwnerReport().Data.Find(AValue);
				break;
			case ReportProp.rpMasterFields:
				((ReportMemory)FElement!).MasterFields = AValue;
				break;
			case ReportProp.rpDataMaster:
				// A memory dataset accepts any dataset as master; for a query, `as` yields null
				// when the named dataset is not a query.
				if (FElement is ReportMemory Memory) {
					Memory.Master = OwnerReport().Data.Find(AValue);
				} else {
					((ReportQuery)FElement!).Master = OwnerReport().Data.Find(AValue) as ReportQuery;
				}
				break;
			case ReportProp.rpChartTitle:
				((ReportChart)FElement!).Title = AValue;
				break;
			case ReportProp.rpChartLegend:
				((ReportChart)FElement!).Legend = AValue == YES_NO_VALUE[1];
				break;
			case ReportProp.rpChartValues:
				((ReportChart)FElement!).Values = AValue.Replace(VALUE_SEPARATOR, Environment.NewLine).Replace("|", Environment.NewLine);
				break;
			case ReportProp.rpLeft:
			case ReportProp.rpTop:
			case ReportProp.rpWidth:
			case ReportProp.rpHeight:
			case ReportProp.rpText:
			case ReportProp.rpCodeKind:
			case ReportProp.rpCodeValue:
			case ReportProp.rpFile:
				// SetItemProp has no rpFile case, so text typed for the image changes nothing;
				// image data changes only through the dialog.
				SetItemProp(AProp, AValue);
				break;
			case ReportProp.rpFontName:
			case ReportProp.rpFontSize:
			case ReportProp.rpFontBold:
			case ReportProp.rpFontItalic:
			case ReportProp.rpFontUnderline:
			case ReportProp.rpFontColor:
				SetFontProp(AProp, AValue);
				break;
			default:
				// Any property without a case in SetLookProp leaves the element unchanged.
				SetLookProp(AProp, AValue);
				break;
		}
	}
	/// <summary>A whole number from text.</summary>
	private static int StrToInt(string AValue) => int.Parse(AValue, CultureInfo.InvariantCulture);
	/// <summary>Sets a property of a report item.</summary>
	private void SetItemProp(ReportProp AProp, string AValue) {
		switch (AProp) {
			case ReportProp.rpLeft:
			case ReportProp.rpTop:
			case ReportProp.rpWidth:
			case ReportProp.rpHeight:
				if (ParseFloat(AValue, out double dim)) {
					switch (AProp) {
						case ReportProp.rpLeft:
							((ReportItem)FElement!).Left = dim;
							break;
						case ReportProp.rpTop:
							((ReportItem)FElement!).Top = dim;
							break;
						case ReportProp.rpWidth:
							((ReportItem)FElement!).Width = dim;
							break;
						case ReportProp.rpHeight:
							((ReportItem)FElement!).Height = dim;
							break;
					}
				}
				break;
			case ReportProp.rpText:
				((ReportText)FElement!).Text = AValue;
				break;
			case ReportProp.rpCodeKind:
				((ReportScancode)FElement!).Kind = (CodeKind)StrToInt(AValue);
				break;
			case ReportProp.rpCodeValue:
				((ReportScancode)FElement!).Value = AValue;
				break;
		}
	}
	/// <summary>Sets a font property.</summary>
	private void SetFontProp(ReportProp AProp, string AValue) {
		// Works on a local copy of the font and writes it back after the switch; the early return
		// for a bad size skips that write.
		ReportFont font = ((ReportText)FElement!).Font;
		switch (AProp) {
			case ReportProp.rpFontName:
				font.Name = AValue;
				break;
			case ReportProp.rpFontSize:
				// Sizes outside 1 to 500 or text that does not parse are rejected, so "0,5" leaves
				// the font as it was.
				if (ParseFloat(AValue, out double SizeValue) && SizeValue >= 1 && SizeValue <= 500) {
					font.Size = ReportUtils.Round(SizeValue);
				} else {
					return;
				}
				break;
			case ReportProp.rpFontBold:
				SetStyle(ref font, FontStyle.Bold, AValue);
				break;
			case ReportProp.rpFontItalic:
				SetStyle(ref font, FontStyle.Italic, AValue);
				break;
			case ReportProp.rpFontUnderline:
				SetStyle(ref font, FontStyle.Underline, AValue);
				break;
			case ReportProp.rpFontColor:
				// The value is the Win32 integer offered by the color list.
				font.Color = ColorTranslator.FromWin32(StrToInt(AValue));
				break;
		}
		((ReportText)FElement!).Font = font;
	}
	/// <summary>The frame of the element.</summary>
	private ReportSides FrameSides {
		// Bands and text elements share the frame rows: anything that is not a band is cast to
		// ReportText. FrameThick and FrameTint below follow the same rule.
		get => FElement is ReportBand Band ? Band.Frame : ((ReportText)FElement!).Frame;
		set {
			if (FElement is ReportBand Band) {
				Band.Frame = value;
			} else {
				((ReportText)FElement!).Frame = value;
			}
		}
	}
	/// <summary>The thickness of the element frame.</summary>
	private double FrameThick {
		get => FElement is ReportBand Band ? Band.FrameWidth : ((ReportText)FElement!).FrameWidth;
		set {
			if (FElement is ReportBand Band) {
				Band.FrameWidth = value;
			} else {
				((ReportText)FElement!).FrameWidth = value;
			}
		}
	}
	/// <summary>The color of the element frame.</summary>
	private Color FrameTint {
		get => FElement is ReportBand Band ? Band.FrameColor : ((ReportText)FElement!).FrameColor;
		set {
			if (FElement is ReportBand Band) {
				Band.FrameColor = value;
			} else {
				((ReportText)FElement!).FrameColor = value;
			}
		}
	}
	/// <summary>The fill of the element.</summary>
	private Color FillOf() => FElement is ReportShape Shape ? Shape.Fill : ((ReportText)FElement!).Fill;
	/// <summary>Rebuilds the nodes once the current message is handled.</summary>
	private void RebuildLater() {
		// BeginInvoke runs Rebuild after the current edit returns, so the nodes are not cleared
		// while the grid is still inside its set-value callback. Without a window handle,
		// BeginInvoke cannot be used and no rebuild is queued.
		if (IsHandleCreated) {
			BeginInvoke(new Action(Rebuild));
		}
	}
	/// <summary>Sets a layout, band, or parameter property.</summary>
	private void SetLookProp(ReportProp AProp, string AValue) {
		switch (AProp) {
			case ReportProp.rpPaperWidth:
				if (ParseFloat(AValue, out double width)) {
					((ReportPage)FElement!).CustomWidth = width;
				}
				break;
			case ReportProp.rpPaperHeight:
				if (ParseFloat(AValue, out double height)) {
					((ReportPage)FElement!).CustomHeight = height;
				}
				break;
			case ReportProp.rpRepeat:
				((ReportBand)FElement!).Repeat = AValue == YES_NO_VALUE[1];
				break;
			case ReportProp.rpVisible:
				FElement!.Visible = AValue == YES_NO_VALUE[1];
				break;
			case ReportProp.rpVisibleIf:
				FElement!.VisibleIf = AValue;
				break;
			case ReportProp.rpFormatKind:
				((ReportText)FElement!).FormatKind = (ReportFormat)StrToInt(AValue);
				RebuildLater();
				break;
			case ReportProp.rpFormat:
				((ReportText)FElement!).Format = AValue;
				break;
			case ReportProp.rpGroup:
				((ReportBand)FElement!).Group = AValue;
				break;
			case ReportProp.rpAlign:
				((ReportText)FElement!).Align = (ReportAlign)StrToInt(AValue);
				break;
			case ReportProp.rpVAlign:
				((ReportText)FElement!).VAlign = (ReportVAlign)StrToInt(AValue);
				break;
			case ReportProp.rpWordWrap:
				((ReportText)FElement!).WordWrap = AValue == YES_NO_VALUE[1];
				break;
			case ReportProp.rpCanGrow:
				((ReportText)FElement!).CanGrow = AValue == YES_NO_VALUE[1];
				break;
			case ReportProp.rpProportional:
				((ReportImage)FElement!).Proportional = AValue == YES_NO_VALUE[1];
				break;
			case ReportProp.rpRequired:
				((ReportParameter)FElement!).Required = AValue == YES_NO_VALUE[1];
				break;
			case ReportProp.rpFrameLeft:
			case ReportProp.rpFrameTop:
			case ReportProp.rpFrameRight:
			case ReportProp.rpFrameBottom:
				// Needs rpFrameLeft to rpFrameBottom to be consecutive. Each side's offset picks
				// one bit: Left gives 1, Top 2, Right 4, Bottom 8; rpFrameRight has offset 2, so 1
				// << 2 = 4.
				ReportSides side = (ReportSides)(1 << ((int)AProp - (int)ReportProp.rpFrameLeft));
				// Clears that side's bit and sets it again only for the yes value, leaving the
				// other sides as they were.
				ReportSides sides = FrameSides & ~side;
				if (AValue == YES_NO_VALUE[1]) {
					sides |= side;
				}
				FrameSides = sides;
				break;
			case ReportProp.rpFrameWidth:
				if (ParseFloat(AValue, out double thickness)) {
					FrameThick = thickness;
				}
				break;
			case ReportProp.rpFrameColor:
				FrameTint = ColorTranslator.FromWin32(StrToInt(AValue));
				break;
			case ReportProp.rpFill:
				// An empty value (the "(keine)" entry) gives Color.Empty, meaning no fill.
				Color fill = AValue == "" ? Color.Empty : ColorTranslator.FromWin32(StrToInt(AValue));
				if (FElement is ReportShape Shape) {
					Shape.Fill = fill;
				} else {
					((ReportText)FElement!).Fill = fill;
				}
				break;
			case ReportProp.rpShapeKind:
				((ReportShape)FElement!).Kind = (ReportShapeKind)StrToInt(AValue);
				break;
			case ReportProp.rpLineWidth:
				if (ParseFloat(AValue, out double lineWidth)) {
					((ReportShape)FElement!).LineWidth = lineWidth;
				}
				break;
			case ReportProp.rpLineColor:
				((ReportShape)FElement!).LineColor = ColorTranslator.FromWin32(StrToInt(AValue));
				break;
		}
	}
	/// <summary>
	/// Indexed by the ReportProp value, so the same caption can appear under different groups.
	/// </summary>
	private static readonly string[] PROP_CAPTION = new string[] {
		"Name", "Format", "Ausrichtung", "Endlose Höhe", "Höhe", "Art", "Links", "Oben", "Breite", "Höhe", "Text", "Font", "Name",
		"Größe", "Fett", "Kursiv", "Unterstrichen", "Farbe", "Art", "Wert", "Bild", "Art", "Wert", "OnBeforePrint", "OnAfterPrint", "Art", "Titel", "Legende", "Werte", "SQL", "Felder", "Aktiv", "Datensätze", "Daten", "Master", "Parameter", "Left", "Top", "Right", "Bottom", "Margin", "Papierbreite", "Papierhöhe", "Wiederholen", "Gruppe", "Ausrichtung", "Vertikal", "Umbruch", "Rahmen", "Links", "Oben", "Rechts", "Unten", "Stärke", "Farbe", "Füllung", "Art", "Linienstärke", "Linienfarbe", "Anzeige", "Format", "Sichtbar", "Sichtbar wenn", "Daten", "Verknüpfung", "Verwendung", "Beschriftung", "Einträge (getrennt mit |)", "Einträge aus", "Feld", "Schlüssel", "Aktion", "OnChange", "Wächst mit Text", "Proportional", "Erforderlich"
	};
	/// <summary>
	/// Properties edited through a dropdown, whose entries GridGetComboItems fills.
	/// </summary>
	private static readonly ReportProp[] PROP_LISTS = new ReportProp[] { ReportProp.rpPaper, ReportProp.rpOrientation, ReportProp.rpEndless,
		ReportProp.rpBandType, ReportProp.rpFontName, ReportProp.rpFontBold, ReportProp.rpFontItalic, ReportProp.rpFontUnderline, ReportProp.rpFontColor, ReportProp.rpCodeKind,
		ReportProp.rpParameterKind, ReportProp.rpChartKind, ReportProp.rpChartLegend, ReportProp.rpDataActive, ReportProp.rpBandData, ReportProp.rpDataMaster, ReportProp.rpRepeat,
		ReportProp.rpAlign, ReportProp.rpVAlign, ReportProp.rpWordWrap, ReportProp.rpFrameLeft, ReportProp.rpFrameTop, ReportProp.rpFrameRight, ReportProp.rpFrameBottom, ReportProp.rpFrameColor,
		ReportProp.rpFill, ReportProp.rpShapeKind, ReportProp.rpLineColor, ReportProp.rpFormatKind, ReportProp.rpVisible, ReportProp.rpParameterUse, ReportProp.rpSource, ReportProp.rpCanGrow,
		ReportProp.rpProportional, ReportProp.rpRequired
	};
	/// <summary>
	/// Properties offered as Ja/Nein and stored by comparing with YES_NO_VALUE[1].
	/// </summary>
	private static readonly ReportProp[] PROP_YESNO = new ReportProp[] { ReportProp.rpEndless, ReportProp.rpFontBold, ReportProp.rpFontItalic, ReportProp.rpFontUnderline,
		ReportProp.rpChartLegend, ReportProp.rpDataActive, ReportProp.rpRepeat, ReportProp.rpWordWrap, ReportProp.rpFrameLeft, ReportProp.rpFrameTop, ReportProp.rpFrameRight,
		ReportProp.rpFrameBottom, ReportProp.rpVisible, ReportProp.rpCanGrow, ReportProp.rpProportional, ReportProp.rpRequired
	};
	/// <summary>
	/// Properties that accept an empty value; SetProp drops empty text for all others.
	/// </summary>
	private static readonly ReportProp[] PROP_MAY_BE_EMPTY = new ReportProp[] { ReportProp.rpText, ReportProp.rpCodeValue, ReportProp.rpFile, ReportProp.rpParameterValue,
		ReportProp.rpChartTitle, ReportProp.rpChartValues, ReportProp.rpDataSql, ReportProp.rpDataFields, ReportProp.rpBandData, ReportProp.rpDataMaster, ReportProp.rpGroup,
		ReportProp.rpFill, ReportProp.rpFormat, ReportProp.rpVisibleIf, ReportProp.rpMasterFields, ReportProp.rpCaption, ReportProp.rpItems, ReportProp.rpSource,
		ReportProp.rpField, ReportProp.rpKey, ReportProp.rpAction
	};
	/// <summary>
	/// Position in this array is the ReportEvent value, in both directions.
	/// </summary>
	private static readonly ReportProp[] PROP_EVENTS = new ReportProp[] { ReportProp.rpBeforePrint, ReportProp.rpAfterPrint, ReportProp.rpChange };
	/// <summary>
	/// Index 0 means no and 1 means yes; YES_NO holds the shown words and YES_NO_VALUE the stored
	/// text, and every boolean setter compares with YES_NO_VALUE[1].
	/// </summary>
	private static readonly string[] YES_NO = new string[] { "Nein", "Ja" };
	private static readonly string[] YES_NO_VALUE = new string[] { "0", "1" };
}
