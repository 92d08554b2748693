/*
 * Lays out a report into prepared pages, one pass per report page, then replaces every <Pages>
 * marker with the final page count. Prepare connects the engine to the report and its script host
 * as callbacks for aggregates, expressions, totals and row lists, so values resolved during layout
 * read the engine's state. RunPage walks the page's band tree. Loops open their data sets, group
 * keys decide where group footers and headers go, and PlaceBand breaks the page when a band would
 * run into the page footers. Each printed row band appends its current DataRow to FRows, and Mark
 * snapshots the row counts per data set. Running totals, Min, Max and row lists use these
 * snapshots as the start of their scope.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Zentevik.Report
{
	/// <summary>
	/// Preparation: runs the band tree once and fills in every evaluated
	/// expression, so that printing and the pages after a <Pages> back
	/// reference both work from the same data.
	/// </summary>
	public class ReportEngine {
	                  /// <summary>
	                  /// Parsed VisibleIf conditions, keyed by their trimmed text, so each distinct
	                  /// condition is parsed once per run.
	                  /// </summary>
	                  private readonly Dictionary<string, ScriptNode> FConditions = new();
	/// <summary>
	/// Every row band printed so far, per data set, in print order. The lists only grow, so their
	/// counts mark a point in the run.
	/// </summary>
	private readonly Dictionary<ReportDataSet, List<DataRow>> FRows = new();
	/// <summary>
	/// Row counts at the start of the current report page. This is the scope of report footers and
	/// of bands outside any loop.
	/// </summary>
	private Dictionary<ReportDataSet, int> FSourceStart = new(); // passed so far
	/// <summary>
	/// Row counts at the start of the current output page. This is the scope of page footers, and
	/// NewPage resets it.
	/// </summary>
	private Dictionary<ReportDataSet, int> FPageStart = new();
	/// <summary>
	/// Loops currently running, outermost first, whose headers NewPage repeats.
	/// </summary>
	private readonly List<ReportLoop> FLoops = new();
	/// <summary>
	/// Cached running totals per band, data set and upper-cased field, advanced incrementally by
	/// Total.
	/// </summary>
	private readonly Dictionary<(ReportBand Band, ReportDataSet Source, string Field), RunningTotal> FTotals = new();

	/// <summary>
	/// End is the next row index in FRows not yet added. Values counts non-null values, or rows for
	/// a plain Count. Numbers counts the values that convert to a number, and Sum adds them.
	/// </summary>
	private class RunningTotal
	{
		public int Start, End;
		public int Values;
		public int Numbers;
		public decimal Sum;
	}

	/// <summary>
	/// Creates a fresh engine for one preparation run and returns its output pages.
	/// </summary>
	public static List<PreparedPage> Prepare(Report AReport)
	{
		List<PreparedPage> IResult = new();
		ReportEngine IEngine = new();

		IEngine.FReport = AReport;
		IEngine.FPages = IResult;
		// Until the finally block clears these hooks, aggregate and expression resolution inside
		// the report calls back into this engine.
		AReport.OnAggregate = IEngine.Aggregate;
		IEngine.FHost = new ReportScriptHost(AReport);
		IEngine.FHost.OnTotal = IEngine.Total;
		IEngine.FHost.OnRows = IEngine.RowsFor;
		IEngine.FScript = new ReportScript(IEngine.FHost);
		AReport.OnExpression = IEngine.Expression;

		// Keeps the previous Preparing flag so the finally block can restore it even if layout
		// throws.
		bool ILast = AReport.Preparing;
		AReport.Preparing = true;

		// Queries read anew on every preparation, with the current parameters.
		for (int I = 0; I < AReport.Data.Count; I++)
		{
			// Only queries are closed. RunLoop reopens an inactive source before reading its first
			// row.
			if (AReport.Data[I] is ReportQuery)
			{
				AReport.Data[I].Close();
			}
		}

		for (int I = 0; I < AReport.PageCount; I++)
		{
			// Each page gets a band tree for this run only, and the finally block drops it again.
			AReport[I].FTree = new ReportBandTree(AReport[I]);
		}

		try
		{
			// Script code is loaded only when it isn't Pascal; Event likewise skips all events for
			// Pascal code.
			if (!PascalConverter.IsPascal(AReport.Code))
			{
				IEngine.FScript.Load(AReport.Code);
			}
			for (int I = 0; I < AReport.PageCount; I++)
			{
				IEngine.RunPage(AReport[I]);
			}
		}
		finally
		{
			for (int I = 0; I < AReport.PageCount; I++)
			{
				AReport[I].FTree = null;
			}
			AReport.OutputPage = 0;
			AReport.OnAggregate = null;
			AReport.OnExpression = null;
			IEngine.FHost.Restore();
			AReport.Preparing = ILast;
		}

		// Second pass: <Pages> back references.
		String ICount = IResult.Count.ToString();
		// The count is known only after all pages exist, and the match ignores case. With 3 pages,
		// "Page 2 of <Pages>" becomes "Page 2 of 3".
		for (int I = 0; I < IResult.Count; I++)
		{
			for (int J = 0; J < IResult[I].Items.Count; J++)
			{
				PreparedItem IItem = IResult[I].Items[J];
				IItem.Text = IItem.Text.Replace("<Pages>", ICount, StringComparison.OrdinalIgnoreCase);
				IItem.Title = IItem.Title.Replace("<Pages>", ICount, StringComparison.OrdinalIgnoreCase);
			}
		}

		return IResult;
	}

	private List<PreparedPage> FPages = null!;
	private Report FReport = null!;
	private ReportPage FSource = null!;
	private PreparedPage FPage = null!;
	/// <summary>
	/// Current vertical position on the output page, in the same units as the margins and band
	/// heights.
	/// </summary>
	private double FY;
	/// <summary>
	/// FY just below the headers of the current page. A band placed while FY is still here never
	/// breaks the page, so an oversized band cannot cause endless breaks.
	/// </summary>
	private double FBodyTop;
	private ReportScriptHost FHost = null!;
	private ReportScript FScript = null!;

	//--- pages ----------------------------------------------------------------

	private void NewPage(bool AFirst)
	{
		// Records the row marks for page footers, then places page headers, plus the report header
		// on the first page only.
		FPage = new PreparedPage(FSource);
		FPages.Add(FPage);
		FPageStart = Mark();
		// OutputPage is one-based, so the first page gives 1.
		FReport.OutputPage = FPages.Count;
		FY = FSource.MarginTop;

		for (int I = 0; I < FSource.BandCount; I++)
		{
			if (FSource[I].Type == BandType.btPageHeader ||
					FSource[I].Type == BandType.btReportHeader && AFirst)
			{
				PlaceBand(FSource[I], false);
			}
		}
		// Headers of the loops and groups still open are repeated on a new page.
		if (!AFirst)
		{
			// Outer loops come first in FLoops, so their repeated headers stay above those of
			// inner loops.
			foreach (ReportLoop ILoop in FLoops)
			{
				if (ILoop.HeaderOn)
				{
					RepeatHeaders(ILoop.Headers);
				}
				// GroupsOn counts open group levels, so only headers of groups still open repeat.
				for (int IGroup = 0; IGroup < ILoop.GroupsOn; IGroup++)
				{
					RepeatHeaders(ILoop.Groups[IGroup].Headers);
				}
			}
		}

		FBodyTop = FY;
	}

	private void RepeatHeaders(List<ReportBand> ABands)
	{
		foreach (ReportBand IBand in ABands)
		{
			if (IBand.Repeat)
			{
				PlaceBand(IBand, false);
			}
		}
	}

	//--- bands ----------------------------------------------------------------

	private void RunPage(ReportPage ASource)
	{
		// Resets the loops and row marks, runs the tree, then places report footers. These can
		// break the page before the last page footers.
		FSource = ASource;
		FSourceStart = Mark();
		FLoops.Clear();
		FHost.Band = null;
		Event(ASource, ReportEvent.evBeforePrint);

		NewPage(true);
		RunNodes(ASource.Tree.Roots);
		for (int I = 0; I < ASource.BandCount; I++)
		{
			if (ASource[I].Type == BandType.btReportFooter)
			{
				PlaceBand(ASource[I], true);
			}
		}
		FinishPage();

		FHost.Band = null;
		Event(ASource, ReportEvent.evAfterPrint);

		// The last output page stretches to the content plus the bottom margin, but never below
		// the paper height. Paper 297, FY 400 and margin 10 give 410.
		if (ASource.EndlessHeight)
		{
			FPage.FHeight = Math.Max(ASource.PaperHeight,
					FY + ASource.MarginBottom);
		}
	}

	private void RunNodes(List<ReportNode> ANodes)
	{
		foreach (ReportNode INode in ANodes)
		{
			// Nodes run in tree order, so bands and loops on one level print in that order.
			if (INode.Loop != null)
			{
				RunLoop(INode.Loop);
			}
			else
			{
				PlaceBand(INode.Band!, true);
			}
		}
	}

	private void PlaceBands(List<ReportBand> ABands)
	{
		foreach (ReportBand IBand in ABands)
		{
			PlaceBand(IBand, true);
		}
	}

	private void RunRow(ReportLoop ALoop)
	{
		// RowStart marks the rows passed before this row; it is the scope of bands nested in the
		// row.
		ALoop.RowStart = Mark();
		PlaceBand(ALoop.Band, true);
		RunNodes(ALoop.Nodes);
	}

	private void RunLoop(ReportLoop ALoop)
	{
		// Start is the scope of the loop band and its footers. HeaderOn and GroupsOn are reset so
		// NewPage repeats nothing of this loop before its headers are placed.
		ALoop.Start = Mark();
		ALoop.RowStart = ALoop.Start;
		ALoop.HeaderOn = false;
		ALoop.GroupsOn = 0;

		ReportDataSet? ISource = ALoop.Source;
		if (ISource != null)
		{
			if (!ISource.Active)
			{
				ISource.Open();
			}
			ISource.First();
			if (ISource.Eof())
			{
				// An empty data set prints neither headers, row nor footers, and the loop never
				// enters FLoops.
				return;
			}
		}
		FLoops.Add(ALoop);

		PlaceBands(ALoop.Headers);
		ALoop.HeaderOn = true;

		if (ISource == null)
		{
			// Without a data source, the loop band and its children print once.
			RunRow(ALoop);
		}
		else
		{
			// Only the call that added the source to Running removes it. A nested loop over the
			// same set therefore leaves it in place for the outer loop.
			bool IRoot = FHost.Running.Add(ISource);
			RunRecords(ALoop, ISource);
			if (IRoot)
			{
				FHost.Running.Remove(ISource);
			}
		}
		// HeaderOn is cleared before the footers, so a page break inside them doesn't repeat the
		// loop headers.
		ALoop.HeaderOn = false;
		PlaceBands(ALoop.Footers);
		FLoops.Remove(ALoop);
	}

	private void RunRecords(ReportLoop ALoop, ReportDataSet ASource)
	{
		List<ReportGroup> IGroups = ALoop.Groups;

		// Places group footers from the innermost level down to ALevel. GroupsOn is lowered first,
		// so a page break inside a footer repeats only headers of groups still open.
		void Close_(int ALevel)
		{
			for (int I = IGroups.Count - 1; I >= ALevel; I--)
			{
				ALoop.GroupsOn = I; // no opening for this level any more
				PlaceBands(IGroups[I].Footers);
			}
		}

		bool IFirst = true;
		while (!ASource.Eof())
		{
			// IBreak ends as the outermost level whose key changed, or Groups.Count if none
			// changed; the first row opens every level. With groups Country and City, a row that
			// changes only City gives IBreak 1, so only the City footer and header run.
			int IBreak = IFirst ? 0 : IGroups.Count;
			for (int I = IGroups.Count - 1; I >= 0; I--)
			{
				// The key is stored even on the first row, so the next row compares against it.
				string IKey = FReport.ResolveBand(ALoop.Band, IGroups[I].Key);
				if (!IFirst && IKey != IGroups[I].Value)
				{
					IBreak = I;
				}
				IGroups[I].Value = IKey;
			}
			if (!IFirst && IBreak < IGroups.Count)
			{
				ASource.Prior(); // the footers see the last row of their groups
				Close_(IBreak);
				ASource.Next();
			}
			for (int I = IBreak; I < IGroups.Count; I++)
			{
				// The group's Start is the scope of totals on that group's bands.
				IGroups[I].Start = Mark();
				PlaceBands(IGroups[I].Headers);
				ALoop.GroupsOn = I + 1;
			}
			RunRow(ALoop);
			IFirst = false;
			ASource.Next();
		}
		// Next ran past the end, so Prior steps back for the final footers.
		ASource.Prior();
		Close_(0);
	}

	/// <summary>
	/// ABreak is false for page headers, page footers and repeated headers. These neither break the
	/// page nor count as rows.
	/// </summary>
	private void PlaceBand(ReportBand ABand, bool ABreak)
	{
		FHost.Band = ABand;
		Event(ABand, ReportEvent.evBeforePrint);
		if (!FHost.IsVisible(ABand) || !Allowed(ABand))
		{
			if (ABreak)
			{
				Count(ABand); // a hidden row still counts
			}
			FHost.Done(ABand);
			return;
		}

		// The 0.001 tolerance absorbs rounding. Paper 297, bottom margin 10 and footers 15 leave a
		// limit of 272, so a band 20 high at FY 260 moves to a new page.
		if (ABreak && !FSource.EndlessHeight &&
				FY + GrownHeight(ABand) > FSource.PaperHeight - FSource.MarginBottom -
				FooterHeight() + 0.001 &&
				FY > FBodyTop + 0.001)
		{
			FinishPage();
			NewPage(false);
		}
		FHost.Band = ABand; // newPage reset the host band

		if (ABreak)
		{
			// The row is counted after a possible break, so it falls in the new page's scope for
			// page footers.
			Count(ABand);
		}

		double IHeight = ABand.Height;
		// Index of this band's first prepared item, for the growing pass below.
		int IIndex = FPage.FItems.Count;
		for (int I = 0; I < ABand.ItemCount; I++)
		{
			ReportItem IItem = ABand.Items(I);
			Event(IItem, ReportEvent.evBeforePrint);
			// The item from the script host supplies visibility, position and text. Events and
			// VisibleIf use the designed item.
			ReportItem IResolved = FHost.ItemOf(IItem);
			if (IResolved.Visible && Allowed(IItem))
			{
				PreparedItem IPrepared = new()
				{
					Item = IResolved,
					Left = FSource.MarginLeft + IResolved.Left,
					Top = FY + IResolved.Top,
					Text = "",
					Title = "",
				};
				if (IResolved is ReportText IText)
				{
					IPrepared.Text = FReport.ResolveFor(IResolved, IText.Text);
					if (IText.CanGrow)
					{
						// A growing text keeps its designed height unless the laid-out text needs
						// more. The band then reaches at least to the bottom of the grown text.
						double IHt = ReportTextLayout.Height(IPrepared.Text, IText);
						if (IHt > IText.Height + 0.001)
						{
							IPrepared.Height = IHt;
							IHeight = Math.Max(IHeight, IText.Top + IHt +
									(ABand.Height - IText.Top - IText.Height > 0
									? 0 : 0));
						}
					}
				}
				else if (IResolved is ReportScancode ICode)
				{
					IPrepared.Text = FReport.ResolveFor(IResolved, ICode.Value);
				}
				else if (IResolved is ReportChart IChart)
				{
					IPrepared.Text = FReport.ResolveFor(IResolved, IChart.Values);
					IPrepared.Title = FReport.ResolveFor(IResolved, IChart.Title);
				}
				FPage.FItems.Add(IPrepared);
				Event(IItem, ReportEvent.evAfterPrint);
			}
		}

		// Texts and shapes that reach the bottom of the band grow with it.
		if (IHeight > ABand.Height + 0.001)
		{
			for (int I = IIndex; I < FPage.FItems.Count; I++)
			{
				PreparedItem IPrepared = FPage.FItems[I];
				ReportItem IResolved = IPrepared.Item;
				// An item counts as reaching the bottom if it ends within 0.05 of the band height.
				// Band 10 with a text at top 2, height 8, grown to 15 gives height 17. A shape at
				// top 0, height 10, then also gets 17.
				if ((IResolved is ReportText || IResolved is ReportShape) &&
						IPrepared.Item.Top + IPrepared.Item.Height >= ABand.Height - 0.05)
				{
					IPrepared.Height = IHeight - IPrepared.Item.Top;
				}
			}
		}

		// The frame spans the band from the left margin and gets the grown height.
		ReportText? IFrame = ABand.FrameItem();
		if (IFrame != null)
		{
			FPage.FItems.Add(new PreparedItem
			{
				Item = IFrame,
				Left = FSource.MarginLeft,
				Top = FY,
				Text = "",
				Title = "",
				Height = IHeight,
			});
		}
		FY += IHeight;
		Event(ABand, ReportEvent.evAfterPrint);
		FHost.Done(ABand);
	}

	/// <summary>
	/// The height of a band with its growing texts, so that it breaks the page before it runs into the footer.
	/// </summary>
	private double GrownHeight(ReportBand ABand)
	{
		double IResult = ABand.Height;
		for (int I = 0; I < ABand.ItemCount; I++)
		{
			// Uses the same resolved text and layout as PlaceBand, so the break test matches the
			// height actually placed.
			if (FHost.ItemOf(ABand.Items(I)) is ReportText { CanGrow: true, Visible: true } IText)
			{
				IResult = Math.Max(IResult, IText.Top + ReportTextLayout.Height(FReport.ResolveFor(IText, IText.Text), IText));
			}
		}
		return IResult;
	}

	private double FooterHeight()
	{
		// Adds the height of each page footer band, whether or not it ends up visible.
		double IResult = 0;
		for (int I = 0; I < FSource.BandCount; I++)
		{
			if (FSource[I].Type == BandType.btPageFooter)
			{
				IResult += FSource[I].Height;
			}
		}
		return IResult;
	}

	private void FinishPage()
	{
		// Page footers are pinned above the bottom margin; with endless height they follow the
		// content at FY.
		if (!FSource.EndlessHeight)
		{
			FY = FSource.PaperHeight - FSource.MarginBottom - FooterHeight();
		}
		for (int I = 0; I < FSource.BandCount; I++)
		{
			if (FSource[I].Type == BandType.btPageFooter)
			{
				PlaceBand(FSource[I], false);
			}
		}
	}

	//--- running totals -------------------------------------------------------

	/// <summary>
	/// How many rows of every source have passed so far, that is the "from"
	/// the scope of a running total is.
	/// </summary>
	private Dictionary<ReportDataSet, int> Mark() => FRows.ToDictionary(R => R.Key, R => R.Value.Count);

	private void Count(ReportBand ABand)
	{
		if (ABand.DataSet == null || !FSource.Tree.IsRow(ABand))
		{
			return; // a header or a footer is no row
		}
		// The row is taken at print time, so later Prior or Next calls don't change what was
		// counted.
		DataRow? IRow = ABand.DataSet.CurrentRow;
		if (IRow == null)
		{
			return;
		}
		if (!FRows.TryGetValue(ABand.DataSet, out List<DataRow>? IRows))
		{
			FRows[ABand.DataSet] = IRows = new List<DataRow>();
		}
		IRows.Add(IRow);
	}

	/// <summary>
	/// Where a running total starts: at the start of the band's closest loop,
	/// the detail block of a footer, or of the page or the report.
	/// </summary>
	private Dictionary<ReportDataSet, int>? ScopeOf(ReportBand ABand)
	{
		switch (ABand.Type)
		{
			case BandType.btHeader:
			case BandType.btReportHeader:
			case BandType.btPageHeader:
				return null; // nothing passed yet on these bands
			case BandType.btPageFooter:
				return FPageStart;
			case BandType.btReportFooter:
				return FSourceStart;
		}

		// A group band takes its group's Start, and a band nested in the row takes the row start.
		// The loop band and its footers take the loop start.
		ReportLoop? ILoop = FSource.Tree.LoopOf(ABand);
		if (ILoop == null)
		{
			return FSourceStart;
		}
		ReportGroup? IGroup = FSource.Tree.GroupOf(ABand);
		if (IGroup != null)
		{
			return IGroup.Start;
		}
		if (!ReferenceEquals(ABand, ILoop.Band) && !ILoop.Footers.Contains(ABand))
		{
			return ILoop.RowStart;
		}
		return ILoop.Start;
	}

	private (string Text, object? Value)? Aggregate(ReportBand ABand, string AFunction,
		string AArgument)
	{
		// A null result means the call is not treated as a total.
		Dictionary<ReportDataSet, int>? IStart = ScopeOf(ABand);
		if (IStart == null)
		{
			return null;
		}

		bool ICount = AFunction.SameText("Count");
		bool IStrings = AFunction.SameText("Min") || AFunction.SameText("Max");

		// A plain name is a field of the band's data set; otherwise a
		// qualified name, [Sum(Items.Total)], totals that data set.
		ReportDataSet ISource = FReport.BandDataSet(ABand);
		string IField = AArgument;
		int IDot = AArgument.IndexOf('.');
		if (ISource == null || !ISource.HasField(IField))
		{
			if (IDot > 0)
			{
				ISource = FReport.Data.Find(AArgument.Substring(0, IDot).Trim());
				IField = AArgument.Substring(IDot + 1).Trim();
			}
			else if (ICount && AArgument != "")
			{
				ISource = FReport.Data.Find(AArgument); // Count(Items)
				IField = "";
			}
		}

		if (ISource == null || IField == "" && !ICount)
		{
			return null; // not a total
		}

		// an open data set without that field
		if (IField != "" && ISource.Active && !ISource.HasField(IField))
		{
			return null;
		}

		// Count, Sum and Avg use the incremental running total. Any other function name besides
		// Min and Max gives the sum.
		if (!IStrings)
		{
			RunningTotal ITotal = Total(ABand, ISource, IField,
					IStart.GetValueOrDefault(ISource));
			if (ICount)
			{
				return (ITotal.Values.ToString(System.Globalization.CultureInfo.CurrentCulture),
						ITotal.Values);
			}
			if (AFunction.SameText("Avg"))
			{
				// Avg divides only by values that converted to numbers, and gives 0 if there are
				// none. Count counts every non-null value, numeric or not.
				decimal IAvg = ITotal.Numbers == 0 ? 0 : ITotal.Sum / ITotal.Numbers;
				return (IAvg.ToString("0.####", System.Globalization.CultureInfo.CurrentCulture),
						IAvg);
			}
			return (ITotal.Sum.ToString(System.Globalization.CultureInfo.CurrentCulture),
					ITotal.Sum);
		}

		IEnumerable<DataRow> IRows = Enumerable.Empty<DataRow>();
		if (FRows.TryGetValue(ISource, out List<DataRow>? IAll))
		{
			IRows = IAll.Skip(IStart.GetValueOrDefault(ISource))
					.Where(Row => IField == "" || Row.Table.Columns.Contains(IField));
		}

		// Nulls are dropped. With nothing left, the result is empty text and no value.
		List<object> IValues = IRows.Select(R => R[IField]).Where(V => V != DBNull.Value)
				.ToList();
		bool IMinimum = AFunction.SameText("Min");
		if (IValues.Count == 0)
		{
			return ("", null);
		}
		// When every value converts to a number, they sort numerically. Otherwise values of
		// different types compare as equal.
		if (IValues.All(V => ReportUtils.ToNumber(V, out _)))
		{
			IValues = IValues.OrderBy(V => { ReportUtils.ToNumber(V, out decimal IN); return IN; })
					.ToList();
		}
		else
		{
			IValues.Sort((A, B) => A is IComparable IA && A.GetType() == B.GetType()
					? IA.CompareTo(B) : 0);
		}
		object? IMin = IMinimum ? IValues[0] : IValues[^1];
		// Dates use the general pattern of the current culture.
		return ((IMin is DateTime IDate ? IDate.ToString("G") :
				Convert.ToString(IMin, System.Globalization.CultureInfo.CurrentCulture) ?? ""), IMin);
	}

	private RunningTotal Total(ReportBand ABand, ReportDataSet ASource, string AField,
		int AStart)
	{
		(ReportBand, ReportDataSet, string) IKey = (ABand, ASource, AField.ToUpperInvariant());
		// Field names are keyed upper-case, so Sum(total) and Sum(Total) share one total. A
		// changed start mark discards the cached total. A footer over rows 0 to 4 sums those, and
		// the next group, starting at 5, begins fresh.
		if (!FTotals.TryGetValue(IKey, out RunningTotal? ITotal) || ITotal.Start != AStart)
		{
			FTotals[IKey] = ITotal = new RunningTotal { Start = AStart, End = AStart };
		}

		if (!FRows.TryGetValue(ASource, out List<DataRow>? IRows))
		{
			return ITotal;
		}
		// Only rows printed since the last call are added. Rows whose table lacks the field, or
		// that hold null, still advance End.
		for (; ITotal.End < IRows.Count; ITotal.End++)
		{
			DataRow IRow = IRows[ITotal.End];
			if (AField == "") // Count(Items)
			{
				ITotal.Values++;
			}
			else if (IRow.Table.Columns.Contains(AField) && IRow[AField] != DBNull.Value)
			{
				ITotal.Values++;
				if (ReportUtils.ToNumber(IRow[AField], out decimal INumber))
				{
					ITotal.Sum += INumber;
					ITotal.Numbers++;
				}
			}
		}
		return ITotal;
	}

	private void Event(ReportElement AElement, ReportEvent AEvent)
	{
		// An event name that the code doesn't define is an error, reported with the element name.
		string IName = AElement.GetEvent(AEvent);
		if (IName == "" || PascalConverter.IsPascal(FReport.Code))
		{
			return; // no event, or Pascal code
		}
		if (!FScript.HasFunction(IName))
		{
			throw new EReportScript(AElement.Name + ": Die Funktion \"" + IName + "\" für " +
					ReportElementsConst.EVENT_NAME[(int)AEvent] + " fehlt im Code", 0, 0);
		}
		FScript.Call(IName, AElement);
	}

	private bool Allowed(ReportElement AElement)
	{
		// An empty condition allows the element. A script error in a condition is rethrown with
		// the element name.
		string IText = AElement.VisibleIf.Trim();
		if (IText == "")
		{
			return true;
		}
		try
		{
			if (!FConditions.TryGetValue(IText, out ScriptNode? INode))
			{
				FConditions[IText] = INode = ReportScript.Parse(IText);
			}
			return ReportScript.Truth(FScript.Evaluate(INode));
		}
		catch (EReportScript IException)
		{
			throw new EReportScript(AElement.Name + ", Sichtbar wenn: " +
					IException.Message, 0, 0);
		}
	}

	/// <summary>
	/// Evaluates a script expression in the scope of the given band; no
	/// result for constants, elements and faulty code.
	/// </summary>
	private (string Text, object? Value)? Expression(ReportBand ABand, string AText)
	{
		ScriptNode? INode = FScript.Expression(AText);
		if (INode == null || INode.IsConstant)
		{
			return null;
		}
		// The host band is switched for the evaluation and restored even when it throws, because
		// PlaceBand relies on its value.
		ReportBand IOld = FHost.Band;
		FHost.Band = ABand;
		try
		{
			object? IValue = FScript.Evaluate(INode);
			return IValue is ReportElement IElement
					? default((string, object?)?)
					: (ReportScript.ToText(IValue),
					IValue);
		}
		catch (EReportScript)
		{
			return null;
		}
		finally
		{
			FHost.Band = IOld;
		}
	}

	private (string Text, object? Value)? Total(ReportBand ABand, string AFunction,
		ScriptNode? AArgument)
	{
		// A member argument Items.Total becomes the text "Items.Total", a plain name stays as is,
		// and no argument gives an empty field.
		string IField = AArgument == null ? ""
				: AArgument.Kind == ScriptNodeKind.nkMember
				? AArgument.Items[0].Text + "." + AArgument.Text : AArgument.Text;
		return Aggregate(ABand, AFunction, IField);
	}

	/// <summary>
	/// Rows of a source passed in the current scope of the band.
	/// </summary>
	private IEnumerable<DataRow>? RowsFor(ReportBand ABand, ReportDataSet ASource)
	{
		// A source with no printed rows yet gives an empty sequence.
		Dictionary<ReportDataSet, int>? IStart = ScopeOf(ABand);
		if (IStart == null)
		{
			return null; // no scope on header bands
		}
		return FRows.TryGetValue(ASource, out List<DataRow>? IRows)
				? IRows.Skip(IStart.GetValueOrDefault(ASource))
				: Enumerable.Empty<DataRow>();
	}
}
}
