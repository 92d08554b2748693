using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Data;
using Zentevik.Connector;

namespace Zentevik.Report;

/* The script host: what a script can reach in a report - fields, parameters,
 * data sets and elements - and what it may change there. */
internal class ReportScriptHost : IReportScriptHost
{
	/* The bands and items of the report by name; when two share a name, the
	 * first one wins. */
	private readonly Dictionary<string, ReportElement> FElements = new(StringComparer.OrdinalIgnoreCase);

	/* What a script changed on an item or a band. The changes are kept apart
	 * from the report definition, so the definition stays what the user built. */
	private readonly Dictionary<ReportItem, ReportItem> FItems = new();
	/// <summary>
	/// A band's visibility as set by a script, until Done forgets it.
	/// </summary>
	private readonly Dictionary<ReportBand, bool> FBands = new();

	/* The row each data set is read on while a total is evaluated. */
	private readonly Dictionary<ReportDataSet, DataRow> FRows = new();

	/* What a script changed in a live data set, for <c>Restore</c> to put back,
	 * and the data sets of the bands that are running. */
	private readonly Dictionary<ReportQuery, (string SQL, DataTable? Columns, int Index)> FQueries = new();
	private readonly Dictionary<ReportMemory, (string Name, string Fields, DataTable? Source, int Index, MemTable? Table, bool Active)> FMemories = new();
	public readonly HashSet<ReportDataSet> Running = new();

	public ReportScriptHost(Report AReport)
	{
		FReport = AReport;
		for(int p = 0; p < AReport.PageCount; p++)
			for(int b = 0; b < AReport[p].BandCount; b++)
			{
				// Band and item names share one dictionary. A band is added before its own items,
				// so it wins over any of them with the same name.
				FElements.TryAdd(AReport[p][b].Name, AReport[p][b]);
				for(int i = 0; i < AReport[p][b].ItemCount; i++)
					FElements.TryAdd(AReport[p][b].Items(i).Name, AReport[p][b].Items(i));
			}
	}
	private readonly Report FReport;
	/* The band that is being printed, set by the report client. */
	public ReportBand Band;

	/* The page that is being printed, a total the report client already knows
	 * for a band, and the rows a total runs over. */
	public int Page => FReport.OutputPage;
	public Func<ReportBand, string, ScriptNode, (string Name, object Value)?> OnTotal;
	public Func<ReportBand, ReportDataSet, IEnumerable<DataRow>> OnRows;

	/* The changed copy of an item, if there is one. */
	public ReportItem ItemOf(ReportItem AItem)
	{
		return FItems.TryGetValue(AItem, out var result) ? result : AItem;
	}

	/* Whether a band prints, counting what the script decided for it and not
	 * what the definition says. */
	public bool IsVisible(ReportBand ABand)
	{
		return FBands.TryGetValue(ABand, out bool result) ? result : ABand.Visible;
	}

	/* Forgets what a script changed on a band and its items once the band has
	 * been printed. */
	public void Done(ReportBand ABand)
	{
		// Only the items of this band are forgotten; copies of items in other bands stay until
		// their own band is done.
		FBands.Remove(ABand);
		for(int i = 0; i < ABand.ItemCount; i++)
			FItems.Remove(ABand.Items(i));
	}
	/* A value a script can do something with: nil for a field that has no value
	 * and for binary data. Text, booleans, dates and decimals stay as they are,
	 * a DateTimeOffset becomes its DateTime, other numbers become decimal (nil
	 * when too large for one), and anything else becomes text. */
	private static object ToValue(object AValue)
	{
		return AValue switch
		{
			null or DBNull => null,
			string or bool or DateTime or decimal => AValue,
			DateTimeOffset o => o.DateTime,
			sbyte or byte or short or ushort or int or uint or long or ulong or float or double =>
				ToDecimal(AValue),
			byte[] => null,
			_ => Convert.ToString(AValue, System.Globalization.CultureInfo.CurrentCulture),
		};

		static object ToDecimal(object ANumber)
		{
			try
			{
				// Overflow here also covers a float or double that is not a finite number.
				return Convert.ToDecimal(ANumber, System.Globalization.CultureInfo.InvariantCulture);
			}
			catch(OverflowException)
			{
				return null;
			}
		}
	}

	/* A field in a data set, on the right row: the row a total is evaluated
	 * on, or the one the data set's cursor is on otherwise. */
	private bool GetField(ReportDataSet ASource, string AName, out object AValue)
	{
		AValue = null;
		// A column missing from the total's row gives false, so GetName goes on to parameters,
		// data sets and elements.
		if(FRows.TryGetValue(ASource, out DataRow ARow))
		{
			if(!ARow.Table.Columns.Contains(AName))
				return false;
			AValue = ToValue(ARow[AName]);
			return true;
		}
		if(!ASource.HasField(AName))
			return false;
		AValue = ToValue(ASource.Value(AName));
		return true;
	}

	/* A bare name: a field of the data set the band prints from, then
	 * parameters, data sets, elements. */
	public bool GetName(string AName, out object AValue)
	{
		AValue = null;
		// Without a band no field is looked at; GetInput relies on this.
		ReportDataSet source = Band == null ? null : FReport.BandDataSet(Band);
		if(source != null && GetField(source, AName, out AValue))
			return true;
		/* A bare parameter name is the input's value: a checkbox gives its
		 * state, a list its values joined with commas, an empty input nil, a
		 * number a decimal and a date a DateTime. */
		for(int p = 0; p < FReport.ParameterCount; p++)
		{
			ReportParameter input = FReport.Parameters(p);
			if(!ReportUtils.SameText(input.Name, AName))
				continue;
			// If a number or date fails to parse, the raw text is kept as the value.
			AValue = input.Value;
			if(input.Kind == ParameterKind.pkCheck)
				AValue = input.Checked;
			else if(input.Kind == ParameterKind.pkList)
				AValue = String.Join(", ", input.Values);
			else if(input.Value == "")
				AValue = null;
			else
			{
				// Invariant culture with NumberStyles.Float: "1.5" and "1e3" (1000) parse, but a
				// thousands separator does not.
				if(input.Kind == ParameterKind.pkNumber
					&& Decimal.TryParse(input.Value, System.Globalization.NumberStyles.Float,
						System.Globalization.CultureInfo.InvariantCulture, out decimal AAmount))
					AValue = AAmount;
				else if(input.Kind == ParameterKind.pkDate
					&& ReportParameter.ParseDate(input.Value, out DateTime AMoment))
					AValue = AMoment;
			}
			return true;
		}
		// A data set beats an element of the same name.
		ReportDataSet found = FReport.Data.Find(AName);
		if(found != null)
		{
			AValue = found;
			return true;
		}
		bool result = FElements.TryGetValue(AName, out ReportElement element);
		AValue = element;
		return result;
	}
	public static readonly string[] INPUT_MEMBERS = { "Value", "Caption", "Enabled", "Visible", "Checked", "ItemIndex", "Count" };
	public static readonly string[] INPUT_METHODS = { "Item", "Checked", "Check", "Add", "Clear", "All" };
	/* The names a user may write after a dot on an element. */
	public static string[] Members(ReportElement AElement)
	{
		// The query and memory arms must come before the data set arm, since the first matching
		// arm wins.
		return AElement switch
		{
			ReportQuery => new[] { "Name", "SQL", "Active", "RecordCount" },
			ReportMemory => new[] { "Name", "Fields", "Rows", "Active", "RecordCount" },
			ReportDataSet => new[] { "Name", "Active", "RecordCount" },
			ReportBand => new[] { "Name", "Visible", "Height" },
			ReportItem => new[] { "Name", "Visible", "Left", "Top", "Width", "Height" }
				.Concat(AElement switch
				{
					ReportText => new[] { "Text", "Color", "Fill", "FontName", "FontSize", "Bold",
						"Italic", "Underline", "Align", "VAlign", "WordWrap", "Format", "FrameColor", "FrameWidth" },
					ReportScancode => new[] { "Value" },
					ReportShape => new[] { "LineColor", "LineWidth", "Fill" },
					ReportChart => new[] { "Title", "Values" },
					_ => Array.Empty<string>(),
				}).ToArray(),
			_ => new[] { "Name" },
		};
	}
	/* The functions a user may call on an element. */
	public static string[] Methods(ReportElement AElement)
	{
		return AElement switch
		{
			ReportDataSet => new[] { "Open", "Close", "Refresh" },
			ReportImage => new[] { "LoadFromFile" },
			_ => Array.Empty<string>(),
		};
	}
	/* A colour member as text - the empty string for no colour. */
	private static string ColorText(Color AColor)
	{
		// The empty text returns no colour, which a setter accepts back only where no colour is
		// allowed.
		return AColor == Color.Empty ? "" : ReportJson.ColorToJson(AColor);
	}

	/* Reading a member of a parameter, a data set or an element. */
	public bool GetMember(object AObject, string AName, out object AValue)
	{
		AValue = null;
		if(AObject is ReportParameter input)
			return GetInput(input, AName, out AValue);
		if(AObject is ReportDataSet ds)
		{
			// A field of the data set shadows a member of the same name, such as a field called
			// "Name".
			if(GetField(ds, AName, out AValue))
				return true;
			switch(AName.ToLowerInvariant())
			{
				case "eof":
					AValue = ds.Eof();
					return true;
				case "name":
					AValue = ds.Name;
					return true;
				case "active":
					AValue = ds.Active;
					return true;
				case "recordcount":
					// Numbers reach a script as decimal, the only type Number() accepts.
					AValue = (decimal)ds.RecordCount();
					return true;
				/* The statement of a query, the fields and rows of a memory. */
				case "sql":
					if(ds is not ReportQuery query)
						return false;
					AValue = query.SQL;
					return true;
				case "rows":
				case "fields":
					if(ds is not ReportMemory memory)
						return false;
					AValue = AName.ToLowerInvariant() == "fields" ? memory.Fields : memory.Rows;
					return true;
				default:
					return false;
			}
		}
		/* An element answers only the members it lists. */
		if(AObject is not ReportElement element
			|| !Members(element).Contains(AName, StringComparer.OrdinalIgnoreCase))
			return false;
		string what = AName.ToLowerInvariant();
		if(what == "name")
		{
			AValue = element.Name;
			return true;
		}
		if(element is ReportBand band)
		{
			switch(what)
			{
				case "visible":
					AValue = IsVisible(band);
					return true;
				case "height":
					AValue = (decimal)band.Height;
					return true;
				default:
					return false;
			}
		}
		if(element is not ReportItem)
			return false;
		// Reads go to the changed copy, so a script sees what it set earlier in the same band.
		ReportItem item = ItemOf((ReportItem)element);
		switch(what)
		{
			case "visible":
				AValue = item.Visible;
				return true;
			case "left":
				AValue = (decimal)item.Left;
				return true;
			case "top":
				AValue = (decimal)item.Top;
				return true;
			case "width":
				AValue = (decimal)item.Width;
				return true;
			case "height":
				AValue = (decimal)item.Height;
				return true;
			case "value" when item is ReportScancode sc:
				AValue = sc.Value;
				return true;
			case "text" when item is ReportText t:
				AValue = t.Text;
				return true;
			case "color" when item is ReportText tc:
				AValue = ColorText(tc.Font.Color);
				return true;
			case "fill" when item is ReportText tf:
				AValue = ColorText(tf.Fill);
				return true;
			case "fontname" when item is ReportText tn:
				AValue = tn.Font.Name;
				return true;
			case "fontsize" when item is ReportText ts:
				AValue = (decimal)ts.Font.Size;
				return true;
			case "bold" when item is ReportText tb:
				AValue = (tb.Font.Style & FontStyle.Bold) != 0;
				return true;
			case "italic" when item is ReportText ti:
				AValue = (ti.Font.Style & FontStyle.Italic) != 0;
				return true;
			case "underline" when item is ReportText tu:
				AValue = (tu.Font.Style & FontStyle.Underline) != 0;
				return true;
			case "align" when item is ReportText ta:
				// The key arrays must list the keys in enum order, because Key() turns the
				// position of a key back into the enum value.
				AValue = ReportElementsConst.ALIGN_KEY[(int)ta.Align];
				return true;
			case "valign" when item is ReportText tv:
				AValue = ReportElementsConst.VALIGN_KEY[(int)tv.VAlign];
				return true;
			case "wordwrap" when item is ReportText tw:
				AValue = tw.WordWrap;
				return true;
			case "format" when item is ReportText tfo:
				AValue = tfo.Format;
				return true;
			case "framecolor" when item is ReportText tfc:
				AValue = ColorText(tfc.FrameColor);
				return true;
			case "framewidth" when item is ReportText tfw:
				AValue = (decimal)tfw.FrameWidth;
				return true;
			case "linecolor" when item is ReportShape ls:
				AValue = ColorText(ls.LineColor);
				return true;
			case "linewidth" when item is ReportShape lw:
				AValue = (decimal)lw.LineWidth;
				return true;
			case "fill" when item is ReportShape lf:
				AValue = ColorText(lf.Fill);
				return true;
			case "title" when item is ReportChart ct:
				AValue = ct.Title;
				return true;
			case "values" when item is ReportChart vv:
				AValue = vv.Values;
				return true;
			default:
				return false;
		}
	}

	/* Writing a member - of a parameter input, of a data set, of a band or of
	 * an item. */
	public void SetMember(object AObject, string AName, object AValue)
	{
		string what = AName.ToLowerInvariant();
		if(AObject is ReportParameter input)
		{
			SetInput(input, what, AValue);
			return;
		}
		/* A data set's statement or rows are changed live, for Restore to put
		 * back. */
		if(AObject is ReportQuery eq && what == "sql")
		{
			// Text() runs before Keep, so a value of the wrong type throws before any state is
			// kept or changed.
			string AText = Text();
			Keep(eq);
			eq.SQL = AText;
			return;
		}
		if(AObject is ReportMemory em && (what == "fields" || what == "rows"))
		{
			string AText = Text();
			Keep(em);
			if(what == "fields")
				em.Fields = AText;
			else
				em.Rows = AText;
			return;
		}
		/* A band may be hidden. */
		if(AObject is ReportBand band && what == "visible")
		{
			// Kept until Done, in place of the band's own Visible.
			FBands[band] = Flag();
			return;
		}
		// GetMember doubles as the check that this item type has the member. Name can be read but
		// never set.
		if(AObject is not ReportItem item || !GetMember(item, AName, out _)
			|| what == "name")
			throw new EReportScript($"\"{AName}\" lässt sich hier nicht setzen", 0, 0);
		// One copy per item until Done, so several sets in one band all land on the same copy.
		if(!FItems.TryGetValue(item, out ReportItem changed))
		{
			/* The item is changed on a copy for the output, not in the definition. */
			changed = item.CloneForOutput();
			FItems[item] = changed;
		}
		switch(what)
		{
			case "visible":
				changed.Visible = Flag();
				return;
			case "left":
				changed.Left = Number();
				return;
			case "top":
				changed.Top = Number();
				return;
			case "width":
				changed.Width = Number();
				return;
			case "height":
				changed.Height = Number();
				return;
		}
		if(changed is ReportText t)
		{
			// The font changes are made on AFont and assigned back to t.Font at the end.
			ReportFont AFont = t.Font;
			switch(what)
			{
				case "text":
					t.Text = Text();
					return;
				case "fill":
					t.Fill = Fill(true);
					return;
				case "align":
					t.Align = (ReportAlign)Key(ReportElementsConst.ALIGN_KEY);
					return;
				case "valign":
					t.VAlign = (ReportVAlign)Key(ReportElementsConst.VALIGN_KEY);
					return;
				case "wordwrap":
					t.WordWrap = Flag();
					return;
				case "format":
					t.Format = Text();
					return;
				case "framecolor":
					t.FrameColor = Fill(false);
					return;
				case "framewidth":
					t.FrameWidth = Number();
					return;
			}
			switch(what)
			{
				case "color":
					AFont.Color = Fill(false);
					break;
				case "fontname":
					AFont.Name = Text();
					break;
				case "fontsize":
					// Rounds half to even before clamping: 12.5 gives 12, 0.4 gives 0 and then 1,
					// and 900 gives 500.
					AFont.Size = (int)Math.Clamp(Math.Round(Number()), 1, 500);
					break;
				case "bold":
					Style(FontStyle.Bold);
					break;
				case "italic":
					Style(FontStyle.Italic);
					break;
				case "underline":
					Style(FontStyle.Underline);
					break;
			}
			t.Font = AFont;
			return;
			void Style(FontStyle AStyle)
			{
				// True sets the style bit and false clears it; the other style bits are left as
				// they are.
				AFont.Style = Flag() ? AFont.Style | AStyle : AFont.Style & ~AStyle;
			}
		}
		else
			switch(what)
			{
				case "value" when changed is ReportScancode sc:
					sc.Value = Text();
					return;
				case "linecolor" when changed is ReportShape ls:
					ls.LineColor = Fill(false);
					return;
				case "linewidth" when changed is ReportShape lw:
					lw.LineWidth = Number();
					return;
				case "fill" when changed is ReportShape lf:
					lf.Fill = Fill(true);
					return;
				case "title" when changed is ReportChart ct:
					ct.Title = Text();
					return;
				case "values" when changed is ReportChart vv:
					vv.Values = Text();
					return;
			}

		Exception Type(string AWhat)
		{
			return new EReportScript($"\"{AName}\" erwartet {AWhat}", 0, 0);
		}
		/* nil reads as the empty text. */
		string Text()
		{
			// nil becomes the empty text for every member set as text.
			if(AValue == null)
				return "";
			return AValue as string ?? throw Type("einen Text (str(..) verwenden)");
		}
		double Number()
		{
			// Only a decimal is accepted; true or "5" are refused.
			if(AValue is not decimal ANumber)
				throw Type("eine Zahl");
			return (double)ANumber;
		}
		bool Flag()
		{
			if(AValue is not bool AFlag)
				throw Type("True oder False");
			return AFlag;
		}
		/* A colour by name or as "#RRGGBB"; empty is no colour where that is
		 * allowed. */
		Color Fill(bool AEmpty)
		{
			// Leading and trailing spaces are ignored.
			string value = Text().Trim();
			if(value == "")
			{
				if(!AEmpty)
					throw Type("eine Farbe");
				return Color.Empty;
			}
			try
			{
				// Text starting with '#' is only ever read as a hex colour and never as a name.
				if(value[0] == '#')
					return ReportJson.JsonToColor(value);
			}
			catch(EReportFile)
			{
				throw Type("eine Farbe wie \"red\" oder \"#FF0000\"");
			}
			// Unknown names and system colours are refused. Rebuilding from R, G and B gives a
			// plain colour with alpha 255.
			var known = Color.FromName(value);
			if(!known.IsKnownColor || known.IsSystemColor)
				throw Type("eine Farbe wie \"red\" oder \"#FF0000\"");
			return Color.FromArgb(known.R, known.G, known.B);
		}
		/* The position of the text among the given keys. */
		int Key(string[] AKeys)
		{
			// The text is lower-cased before the lookup, so only lower-case keys can ever match.
			int index = Array.IndexOf(AKeys, Text().ToLowerInvariant());
			if(index < 0)
				throw Type("\"" + String.Join("\", \"", AKeys) + "\"");
			return index;
		}
	}
	/* Calling a function on a parameter input, a data set or an image. A data
	 * set is kept for Restore before it is opened or closed; an image loads
	 * its file into the copy for the output, as SetMember does. */
	public object CallMethod(object AObject, string AName, object[] AArguments)
	{
		string what = AName.ToLowerInvariant();
		if(AObject is ReportParameter input)
			return CallInput(input, what, AArguments);
		// Refresh closes and then opens. Open only sets Active, and close only closes.
		if(AObject is ReportDataSet ds && (what == "open" || what == "close" || what == "refresh"))
		{
			if(AArguments.Length > 0)
				throw new EReportScript($"{AName}() hat keine Argumente", 0, 0);
			Keep(ds);
			if(what != "open")
				ds.Close();
			if(what != "close")
				ds.Active = true;
			return null;
		}
		if(AObject is ReportImage image && what == "loadfromfile")
		{
			if(AArguments.Length != 1 || AArguments[0] is not string AFile)
				throw new EReportScript("LoadFromFile erwartet einen Dateinamen", 0, 0);
			// Same copy rule as SetMember: one copy for the output per image until Done.
			if(!FItems.TryGetValue(image, out ReportItem changed))
			{
				changed = image.CloneForOutput();
				FItems[image] = changed;
			}
			try
			{
				((ReportImage)changed).LoadFromFile(AFile);
			}
			catch(Exception E) when(E is System.IO.IOException || E is UnauthorizedAccessException || E is ArgumentException || E is NotSupportedException)
			{
				throw new EReportScript($"Das Bild \"{AFile}\" lässt sich nicht laden: {E.Message}", 0, 0);
			}
			return null;
		}
		throw new EReportScript($"Die Funktion \"{AName}\" gibt es hier nicht", 0, 0);
	}
	/* What a script may read from a parameter input. */
	private bool GetInput(ReportParameter AInput, string AName, out object AValue)
	{
		AValue = null;
		switch(AName.ToLowerInvariant())
		{
			/* The value reads as the bare name of the input does, even where a field
			 * of the band's data set has the same name. */
			case "value":
			case "text":
			case "date":
			case "keyvalue":
			{
				// With Band cleared, GetName skips the band's fields, so a field with the input's
				// name cannot shadow it. The finally restores the band even when GetName throws.
				ReportBand ABand = Band;
				Band = null;
				try
				{
					return GetName(AInput.Name, out AValue);
				}
				finally
				{
					Band = ABand;
				}
			}
			case "name":
				AValue = AInput.Name;
				return true;
			case "caption":
				AValue = AInput.Title;
				return true;
			case "enabled":
				AValue = AInput.Enabled;
				return true;
			case "visible":
				AValue = AInput.Visible;
				return true;
			case "checked":
				AValue = AInput.Checked;
				return true;
			case "count":
				AValue = (decimal)AInput.Choices().Count;
				return true;
			case "itemindex":
				// -1 when the value is not among the choices.
				AValue = (decimal)AInput.Choices().FindIndex(C => C.Value == AInput.Value);
				return true;
			default:
				return false;
		}
	}
	private static void SetInput(ReportParameter AInput, string AKey, object AValue)
	{
		switch(AKey)
		{
			case "value":
			case "text":
			case "date":
			case "keyvalue":
			case "checked":
				/* The value is kept as text: a boolean as "1" or empty, a date in
				 * the parameter's date format, a number invariantly. */
				AInput.Value = AValue switch
				{
					null => "",
					bool => (bool)AValue ? "1" : "",
					DateTime => ReportParameter.DateText((DateTime)AValue),
					decimal => ((decimal)AValue).ToString(System.Globalization.CultureInfo.InvariantCulture),
					_ => Convert.ToString(AValue, System.Globalization.CultureInfo.CurrentCulture) ?? "",
				};
				return;
			case "caption":
				AInput.Caption = ReportScript.ToText(AValue);
				return;
			case "enabled":
				AInput.Enabled = ReportScript.Truth(AValue);
				return;
			case "visible":
				AInput.Visible = ReportScript.Truth(AValue);
				return;
			case "itemindex":
			{
				var choices = AInput.Choices();
				// A fraction is truncated, so 1.9 selects choice 1. A non-number or an index out
				// of range clears the value.
				int index = AValue is decimal ? (int)(decimal)AValue : -1;
				AInput.Value = index >= 0 && index < choices.Count ? choices[index].Value : "";
				return;
			}
			default:
				throw new EReportScript($"\"{AKey}\" lässt sich bei einer Eingabe nicht setzen", 0, 0);
		}
	}
	private static object CallInput(ReportParameter AInput, string AName, object[] A)
	{
		var Choices = AInput.Choices();
		var Values = AInput.Values.ToList();
		/* The choice an argument names by its index, which must exist. */
		int Index(int AArgument)
		{
			// An argument that is missing or not a number becomes -1 and is refused.
			int AIndex = A.Length > AArgument && A[AArgument] is decimal ADecimal ? (int)ADecimal : -1;
			if(AIndex < 0 || AIndex >= Choices.Count)
				throw new EReportScript($"Eintrag {AIndex} gibt es bei {AInput.Name} nicht", 0, 0);
			return AIndex;
		}
		void Mark(string AKey, bool AOn)
		{
			// An input that is not a list can only be set by Check; unchecking leaves its value
			// alone.
			if(AInput.Kind != ParameterKind.pkList)
			{
				if(AOn)
					AInput.Value = AKey;
				return;
			}
			// Removing first keeps a key from appearing twice.
			Values.Remove(AKey);
			if(AOn)
				Values.Add(AKey);
			/* in order of the list */
			AInput.Value = String.Join("\n", Choices.Select(C => C.Value).Where(Values.Contains));
		}
		switch(AName)
		{
			case "item":
				return Choices[Index(0)].Text;
			case "checked":
				return AInput.Kind == ParameterKind.pkList
					? Values.Contains(Choices[Index(0)].Value)
					: AInput.Value == Choices[Index(0)].Value;
			case "check":
				// Without a second argument the choice is unchecked.
				Mark(Choices[Index(0)].Value, A.Length > 1 && ReportScript.Truth(A[1]));
				return null;
			/* Selects all choices, or none. */
			case "all":
				AInput.Value = A.Length > 0 && ReportScript.Truth(A[0]) ? String.Join("\n", Choices.Select(C => C.Value)) : "";
				return null;
			/* Adds an entry to the choices at run time and returns its index. */
			case "add":
				// The first Add starts from the current choice texts, so with 3 choices it returns
				// index 3.
				if(AInput.RuntimeItems == null)
					AInput.RuntimeItems = Choices.Select(C => C.Text).ToList();
				AInput.RuntimeItems.Add(ReportScript.ToText(A.Length > 0 ? A[0] : null));
				return (decimal)AInput.RuntimeItems.Count - 1;
			case "clear":
				// Clear leaves an empty list rather than null, so the defined choices are not
				// restored by a later Add.
				AInput.RuntimeItems = new List<string>();
				AInput.Value = "";
				return null;
			default:
				throw new EReportScript($"Die Funktion \"{AName}\" gibt es bei einer Eingabe nicht", 0, 0);
		}
	}

	/* A column total: what the report client already knows for the band, or
	 * else the argument evaluated row by row over the rows of the data set it
	 * names (or of the band's data set), skipping nils. */
	public object Aggregate(ReportScript AScript, string AFunction, ScriptNode AArgument)
	{
		// Band is null outside output, so totals are refused there.
		if(Band == null || OnTotal == null || OnRows == null)
			throw new EReportScript("Summen gibt es nur während der Ausgabe", 0, 0);
		if(FRows.Count > 0)
			throw new EReportScript("Summen lassen sich nicht ineinander verwenden", 0, 0);
		// Only a bare name or a member of a bare name is offered to the report client; && binds
		// tighter than ||, so the member case needs both conditions. Anything else is always
		// evaluated row by row.
		if(AArgument == null || AArgument.Kind == ScriptNodeKind.nkName
			|| AArgument.Kind == ScriptNodeKind.nkMember && AArgument.Items[0].Kind == ScriptNodeKind.nkName)
		{
			var AResult = OnTotal(Band, AFunction, AArgument);
			if(AResult != null)
				return ToValue(AResult.Value.Value);
		}
		// A null argument can only be answered by the report client.
		if(AArgument == null)
			throw new EReportScript("Die Summe ist hier nicht möglich", 0, 0);
		/* The first name in the argument that is a data set decides the rows. */
		ReportDataSet ASource = null;
		// A name that is not a data set is skipped, so the source is the first data set in the
		// order All() yields the nodes.
		foreach(ScriptNode ANode in AArgument.All())
			if(ASource == null && ANode.Kind == ScriptNodeKind.nkName)
				ASource = FReport.Data.Find(ANode.Text);
		ASource ??= FReport.BandDataSet(Band);
		var ARows = ASource == null ? null : OnRows(Band, ASource);
		if(ARows == null)
			throw new EReportScript("Die Summe ist hier nicht möglich (keine Datenquelle oder ein Header)", 0, 0);
		decimal Total = 0;
		int Count = 0;
		object Selected = null;
		try
		{
			foreach(DataRow ARow in ARows)
			{
				// GetField reads this row in place of the cursor, so names in the argument see the
				// current row. FRows is non-empty exactly while a total runs, which both Keep and
				// a nested total check.
				FRows[ASource] = ARow;
				object AValue = AScript.EvaluateRow(AArgument);
				if(AValue is null)
					continue;
				// Every non-nil value is counted, whatever the function.
				Count++;
				if(AFunction == "sum" || AFunction == "avg")
				{
					// True counts as 1 and false as 0. A decimal overflow is caught below.
					Total += AValue switch
					{
						decimal ANumber => ANumber,
						bool ABool => ABool ? 1 : 0,
						_ => ReportUtils.ToNumber(AValue, out decimal ANumber) ? ANumber
							: throw new EReportScript("Die Summe braucht Zahlen", 0, 0),
					};
				}
				else if(AFunction == "min" || AFunction == "max")
				{
					/* Values of another type than the one selected so far have
					 * no order with it and are skipped. */
					if(Selected != null)
						if(Selected.GetType() != AValue.GetType()
							|| AValue is not IComparable AComparable
							|| (AFunction == "min" ? AComparable.CompareTo(Selected) >= 0 : AComparable.CompareTo(Selected) <= 0))
							continue;
					Selected = AValue;
				}
			}
		}
		catch(OverflowException)
		{
			throw new EReportScript("Die Summe ist zu groß", 0, 0);
		}
		finally
		{
			// Cleared even when evaluation throws, or every later total and every data set change
			// would be refused.
			FRows.Clear();
		}
		// avg of no values is 0; for 2, 3 and nil the count is 2 and avg is 2.5.
		return AFunction switch
		{
			"count" => (decimal)Count,
			"sum" => Total,
			"avg" => Count == 0 ? 0 : Total / Count,
			_ => Selected,
		};
	}

	/* Puts the data sets a script changed back to what they were, and forgets
	 * the running ones. */
	public void Restore()
	{
		foreach(KeyValuePair<ReportQuery, (string SQL, DataTable Columns, int Index)> entry in FQueries)
			entry.Key.State = entry.Value;
		FQueries.Clear();
		foreach(KeyValuePair<ReportMemory, (string Name, string Fields, DataTable Source, int Index, MemTable Table, bool Active)> entry in FMemories)
			entry.Key.State = entry.Value;
		FMemories.Clear();
		// Running is emptied here as well, so nothing counts as printing after a restore.
		Running.Clear();
	}

	/* Keeps the state of a data set for Restore to put back, before a script
	 * changes it - not while a total is evaluated, nor for a data set that is
	 * being printed. */
	private void Keep(ReportDataSet ASource)
	{
		if(FRows.Count > 0)
			throw new EReportScript("In einer Summe lässt sich keine Datenquelle ändern", 0, 0);
		if(Running.Contains(ASource))
			throw new EReportScript($"\"{ASource.Name}\" wird gerade ausgegeben und lässt sich hier nicht ändern", 0, 0);
		// TryAdd keeps only the state from before the first change, so Restore goes back to how
		// the data set was before the script touched it, however often it is changed afterwards.
		if(ASource is ReportQuery AQuery)
			FQueries.TryAdd(AQuery, AQuery.State);
		else if(ASource is ReportMemory AMemory)
			FMemories.TryAdd(AMemory, AMemory.State);
	}

	/* A parameter by name. */
	public bool GetObject(string AName, out object AObject)
	{
		AObject = null;
		for(int p = 0; p < FReport.ParameterCount; p++)
			if(ReportUtils.SameText(FReport.Parameters(p).Name, AName))
			{
				AObject = FReport.Parameters(p);
				return true;
			}
		return false;
	}
}
