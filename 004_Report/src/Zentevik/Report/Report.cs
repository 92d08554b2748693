/*
 * Holds a report's pages, parameters, data sources and Python code, and reads and writes the whole
 * report as JSON. Every structural or layout edit goes through Change. Unless the report is
 * loading or preparing, Change first creates report parameters for new SQL placeholders and then
 * notifies the OnChange listener. During output, ResolveBand fills bracketed placeholders in band
 * text from the band's data source, other data sources, parameters, the two aggregate and
 * expression callbacks, and the page, date and time values. The small classes at the end describe
 * the loop, group and node tree that output walks for master/detail data.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Zentevik.Core;

namespace Zentevik.Report
{
  // Ein Bericht: Name, Quellcode und Seiten. Das Json-Format ist das Dateiformat.
  public class Report : ReportElement
  {
    /// <summary>
    /// Never empty: the constructor adds a page, DeletePage keeps the last one, and LoadFromJson
    /// rejects files without pages.
    /// </summary>
    internal List<ReportPage> FPages;
    private List<ReportParameter> FParameters;
    private ReportChangeEvent FOnChange;
    /// <summary>
    /// True only while LoadFromJson builds the new content. It suppresses both the parameter sync
    /// and the OnChange notification in Change.
    /// </summary>
    private bool FLoading;
    private readonly ReportData FData;
    private int FOutputPage;           // Ausgabe: feste Seitenzahl fuer [Page]/[Pages] (0 = laufend/Gesamt)
    private bool FSyncing;             // Schutz gegen rekursiven Change beim Parameter-Sync
    /// <summary>
    /// Receives the band, the function name and its trimmed argument, and returns the display text
    /// and raw value, or null if it cannot compute them.
    /// </summary>
    internal Func<ReportBand, string, string, (string, object)?> OnAggregate;
    /// <summary>
    /// While set, Change neither syncs parameters nor notifies listeners.
    /// </summary>
    internal bool Preparing;
    /// <summary>
    /// Receives the band and the full bracket content, and returns text and raw value, or null.
    /// ResolveBand asks it only after all other lookups fail.
    /// </summary>
    internal Func<ReportBand, string, (string, object)?> OnExpression;
    private string FCode = "";
    private string FOnInput = "";

    /// <summary>
    /// The lists and FData must exist before AddPage, because AddPage calls UniqueName and Change,
    /// and both of these walk pages, parameters and data.
    /// </summary>
    public Report() : base(null)
    {
      Name = BaseName();
      FPages = new List<ReportPage>();
      FParameters = new List<ReportParameter>();
      FData = new ReportData(this);
      // Lets the data layer fetch query parameter values through ParamValue.
      FData.OnParam = ParamValue;
      AddPage();
    }

    public ReportChangeEvent OnChange { get => FOnChange; set => FOnChange = value; }
    public override bool HasEvents() => false;
    public override string BaseName() => "Report";
    public override string TypeName() => "Report";

    // Legt die Ereignisroutine eines Elements an und gibt ihren Namen zurück.
    public string AddEventCode(ReportElement AElement, ReportEvent AEvent)
    {
      // An event that already has a routine name keeps it, and only a missing stub is appended.
      string LName = AElement.GetEvent(AEvent);
      if (LName == "")
      {
        // The name is built from the element name, keeping ASCII letters, digits, underscore and
        // characters from code 192 up. A leading digit gets a "_" prefix, so "1st Band" becomes
        // "_1stBand".
        string LSource = AElement.Name;
        if (LSource != "" && char.IsDigit(LSource[0])) LName = "_";
        for (int I = 0; I < LSource.Length; I++)
        {
          char LChar = LSource[I];
          if ((LChar >= 'A' && LChar <= 'Z') || (LChar >= 'a' && LChar <= 'z') ||
            (LChar >= '0' && LChar <= '9') || LChar == '_' || LChar >= 192)
            LName += LChar;
        }
        // The event's constant name is appended with its first two characters dropped.
        LName += ReportElementsConst.EVENT_NAME[(int)AEvent].Substring(2);
        AElement.SetEvent(AEvent, LName);
      }
      // Pascal source is converted before the search, and assigning Code raises a layout change.
      if (PascalConverter.IsPascal(FCode)) Code = PascalConverter.ConvertStubs(FCode);
      // Matches "def Name(" only at the start of a line (Multiline), so only unindented
      // definitions count as existing.
      if (Regex.IsMatch(FCode, "^def\\s+" + Regex.Escape(LName) + "\\s*\\(", RegexOptions.Multiline))
        return LName;
      string LStub = "def " + LName + "(sender):" + Environment.NewLine + "    pass";
      // A new stub is separated from existing code by one blank line.
      Code = FCode == "" ? LStub : FCode + Environment.NewLine + Environment.NewLine + LStub;
      return LName;
    }

    #region Json

    /// <summary>
    /// Writes format version 2. Code is stored as an array of lines, and "oninput" only when it is
    /// non-empty. Parameters, pages and data sets follow in list order.
    /// </summary>
    public override void SaveToJson(Json AJson)
    {
      base.SaveToJson(AJson);
      AJson["version"].AsNumber = 2;
      JsonArray LCode = new JsonArray();
      AJson["code"].AsArray = LCode;
      foreach (string LLine in ReportUtils.Lines(FCode)) LCode.Add(new Json(LLine));
      if (FOnInput != "") AJson["oninput"].AsString = FOnInput;
      JsonArray LParams = new JsonArray();
      AJson["parameters"].AsArray = LParams;
      for (int I = 0; I < FParameters.Count; I++)
      {
        Json LParam = new Json(null);
        LParams.Add(LParam);
        FParameters[I].SaveToJson(LParam);
      }
      JsonArray LPages = new JsonArray();
      AJson["pages"].AsArray = LPages;
      for (int I = 0; I < FPages.Count; I++)
      {
        Json LPage = new Json(null);
        LPages.Add(LPage);
        FPages[I].SaveToJson(LPage);
      }
      JsonArray LData = new JsonArray();
      AJson["data"].AsArray = LData;
      for (int I = 0; I < FData.Count; I++)
      {
        Json LElement = new Json(null);
        LData.Add(LElement);
        FData[I].SaveToJson(LElement);
      }
    }

    /// <summary>
    /// The checks come first. The new pages, parameters and data sets are then built in local
    /// lists, and they replace the current ones only after everything loaded, so an exception
    /// leaves the current content assigned.
    /// </summary>
    public override void LoadFromJson(Json AJson)
    {
      if (!ReportUtils.SameText(ReportJson.JsonText(AJson, "type", ""), BaseName()))
        throw new EReportFile("Die Datei enthält keinen Bericht");
      // A missing version reads as 0 and is accepted. Only versions above 2 are rejected.
      if (ReportJson.JsonNumber(AJson, "version", 0) > 2)
        throw new EReportFile("Die Datei stammt aus einer neueren Version");
      Json LPages = ReportJson.JsonFind(AJson, "pages");
      if (LPages == null || LPages.AsArray.Count == 0)
        throw new EReportFile("Die Datei enthält keine Seiten");
      // Inverse of SaveToJson: the line array is joined with Environment.NewLine.
      Json LCode = ReportJson.JsonFind(AJson, "code");
      string LSource = "";
      if (LCode != null)
        for (int I = 0; I < LCode.AsArray.Count; I++)
        {
          if (I > 0) LSource += Environment.NewLine;
          LSource += LCode.AsArray[I].AsString;
        }
      List<ReportPage> LPageList = new List<ReportPage>();
      List<ReportParameter> LParamList = new List<ReportParameter>();
      List<ReportDataSet> LDataList = new List<ReportDataSet>();
      FLoading = true;
      try
      {
        for (int I = 0; I < LPages.AsArray.Count; I++)
        {
          ReportPage LPage = new ReportPage(this);
          LPageList.Add(LPage);
          LPage.LoadFromJson(LPages.AsArray[I]);
        }
        Json LParams = ReportJson.JsonFind(AJson, "parameters");
        if (LParams != null)
          for (int I = 0; I < LParams.AsArray.Count; I++)
          {
            Json LJson = LParams.AsArray[I];
            // Becomes a ReportInput when "type" matches "Input" or "use" is exactly "input", and a
            // plain ReportParameter otherwise.
            ReportParameter LParam = ReportUtils.SameText(ReportJson.JsonText(LJson, "type", ""), "Input")
              || ReportJson.JsonText(LJson, "use", "") == "input" ? (ReportParameter)new ReportInput(this) : new ReportParameter(this);
            LParamList.Add(LParam);
            LParam.LoadFromJson(LParams.AsArray[I]);
          }
        Json LData = ReportJson.JsonFind(AJson, "data");
        if (LData != null)
          for (int I = 0; I < LData.AsArray.Count; I++)
          {
            // The concrete data set class comes from the stored type text, and it is constructed
            // with FData as its argument.
            ReportDataSet LData_ = (ReportDataSet)Activator.CreateInstance(
              ReportSql.DataSetClassOf(ReportJson.JsonText(LData.AsArray[I], "type", "")), FData);
            LDataList.Add(LData_);
            LData_.LoadFromJson(LData.AsArray[I]);
          }
        // Masters are linked first, then band sources by name, then old bands are converted. All
        // of this runs with FLoading still true, so no notifications fire.
        ReportSql.ResolveMasters(LDataList);
        ResolveBandData(LPageList, LDataList);
        foreach (ReportPage LPage in LPageList) ReportOldBands.Convert(LPage);
      }
      finally { FLoading = false; }
      // The base fields load after the content succeeded.
      base.LoadFromJson(AJson);
      List<ReportPage> LOld = FPages;
      FPages = LPageList;
      FParameters = LParamList;
      FCode = LSource;
      FOnInput = ReportJson.JsonText(AJson, "oninput", "");
      FData.Replace(LDataList);
      // One structure change for the whole load. Because FLoading is false again, this is where
      // parameters for SQL placeholders get synced.
      Change(ReportChange.rcStructure);
      // Items of the replaced pages are disposed only after the new pages are in place.
      foreach (ReportPage LPage in LOld)
        foreach (ReportBand LBand in LPage.FBands)
          foreach (ReportItem LItem in LBand.FItems) (LItem as IDisposable)?.Dispose();
    }

    public string SaveToText()
    {
      Json LJson = new Json(null);
      SaveToJson(LJson);
      return LJson.GetText(true);
    }

    public void LoadFromText(string AText)
    {
      Json LJson = Json.Parse(AText);
      if (LJson == null) throw new EReportFile("Die Datei ist kein gültiges Json");
      LoadFromJson(LJson);
    }

    /// <summary>
    /// Writes UTF-8 without a byte order mark.
    /// </summary>
    public void SaveToFile(string AFileName) =>
      System.IO.File.WriteAllBytes(AFileName, new UTF8Encoding(false).GetBytes(SaveToText()));

    public void LoadFromFile(string AFileName) =>
      LoadFromText(System.IO.File.ReadAllText(AFileName, Encoding.UTF8));

    #endregion

    // Der benutzerdefinierte Python-Quellcode am Bericht und je Element.
    public string Code
    {
      get => FCode;
      set
      {
        // Assigning the same text raises no change event.
        if (value == FCode) return;
        FCode = value;
        Change(ReportChange.rcLayout);
      }
    }

    public string OnInput
    {
      get => FOnInput;
      set
      {
        if (value == FOnInput) return;
        FOnInput = value;
        Change(ReportChange.rcLayout);
      }
    }

    #region Baum

    public ReportPage this[int AIndex] => FPages[AIndex];
    public int PageCount => FPages.Count;
    public ReportParameter Parameters(int AIndex) => FParameters[AIndex];
    public int ParameterCount => FParameters.Count;
    public bool HasRequired => FParameters.Any(P => P.Required);
    public List<string> MissingRequired() => FParameters.Where(P => P.IsMissing).Select(P => P.Title).ToList();

    /// <summary>
    /// The name is chosen before the page joins the list, so the new page never collides with
    /// itself.
    /// </summary>
    public ReportPage AddPage()
    {
      ReportPage LPage = new ReportPage(this);
      LPage.Name = UniqueName(LPage);
      FPages.Add(LPage);
      Change(ReportChange.rcStructure);
      return LPage;
    }

    public void DeletePage(ReportPage APage)
    {
      // A report always keeps at least one page.
      if (FPages.Count <= 1) return;   // Die letzte Seite bleibt
      FPages.Remove(APage);
      Change(ReportChange.rcStructure);
    }

    public ReportParameter AddParameter()
    {
      ReportParameter LParam = new ReportParameter(this);
      LParam.Name = UniqueName(LParam);
      FParameters.Add(LParam);
      Change(ReportChange.rcStructure);
      return LParam;
    }

    public ReportInput AddInput()
    {
      ReportInput LParam = new ReportInput(this);
      LParam.Name = UniqueName(LParam);
      FParameters.Add(LParam);
      Change(ReportChange.rcStructure);
      return LParam;
    }

    // Fuer jeden [Parameter] einer Abfrage wird ein Berichtsparameter angelegt, falls es ihn noch nicht gibt.
    private bool SyncParameters()
    {
      // Reports whether any parameter was added, so that Change can escalate its change kind.
      bool LAdded = false;
      for (int I = 0; I < FData.Count; I++)
      {
        ReportQuery LData = FData[I] as ReportQuery;
        if (LData == null) continue;
        foreach (string LName in LData.Params())
        {
          // Ein Parameter, der in der SQL der Master-Quelle vorkommt, wird uebergangen
          if (LData.Master != null && Regex.IsMatch(LData.Master.SQL,
            "(?<![\\p{L}\\p{Nd}_])" + Regex.Escape(LName) + "(?![\\p{L}\\p{Nd}_])", RegexOptions.IgnoreCase)) continue;
          // Inputs do not satisfy a SQL placeholder; only a non-input parameter of that name does.
          if (FParameters.Any(P => !(P is ReportInput) && ReportUtils.SameText(P.Name, LName))) continue;
          // A name already taken by a page, band, item or data set gets no parameter; it is not
          // renamed either.
          if (IsNameUsed(LName)) continue;
          // Added directly, without Change. The caller, Change, reports the addition as
          // rcStructure.
          FParameters.Add(new ReportParameter(this) { Name = LName });
          LAdded = true;
        }
      }
      return LAdded;
    }

    /// <summary>
    /// An input is never an SQL parameter. Any parameter whose name appears in any query's
    /// placeholder list is one.
    /// </summary>
    public bool IsSqlParameter(ReportParameter AParameter)
    {
      if (AParameter is ReportInput) return false;
      for (int I = 0; I < FData.Count; I++)
      {
        ReportQuery LData = FData[I] as ReportQuery;
        if (LData != null && LData.Params().Any(N => ReportUtils.SameText(N, AParameter.Name))) return true;
      }
      return false;
    }

    public void DeleteParameter(ReportParameter AParameter)
    {
      if (IsSqlParameter(AParameter)) return;   // Von SQL gebraucht: sonst waere die Abfrage ungueltig
      // Only a parameter that was actually removed raises a change.
      if (FParameters.Remove(AParameter)) Change(ReportChange.rcStructure);
    }

    /// <summary>
    /// Each parameter in list order replaces its "[Name]" with its Text, ignoring case. The lambda
    /// keeps "$" in values literal. Example: a parameter Kunde with Text "10" turns "Nr [kunde]"
    /// into "Nr 10".
    /// </summary>
    public string ResolveText(string AText)
    {
      string LText = AText;
      for (int I = 0; I < FParameters.Count; I++)
      {
        string LValue = FParameters[I].Text;
        LText = Regex.Replace(LText, Regex.Escape("[" + FParameters[I].Name + "]"), m => LValue, RegexOptions.IgnoreCase);
      }
      return LText;
    }

    // Ein Name ist eindeutig unter Parametern, Datenquellen, Seiten, Baendern und Elementen.
    private bool IsNameUsed(string AName)
    {
      for (int I = 0; I < FParameters.Count; I++)
        if (ReportUtils.SameText(FParameters[I].Name, AName)) return true;
      for (int I = 0; I < FData.Count; I++)
        if (ReportUtils.SameText(FData[I].Name, AName)) return true;
      for (int P = 0; P < FPages.Count; P++)
      {
        if (ReportUtils.SameText(FPages[P].Name, AName)) return true;
        for (int B = 0; B < FPages[P].BandCount; B++)
        {
          if (ReportUtils.SameText(FPages[P][B].Name, AName)) return true;
          for (int I = 0; I < FPages[P][B].ItemCount; I++)
            if (ReportUtils.SameText(FPages[P][B].Items(I).Name, AName)) return true;
        }
      }
      return false;
    }

    public bool Rename(ReportElement AElement, string AName)
    {
      string LName = AName.Trim();
      // Empty or blank names fail. A name that SameText equates with the current one is allowed
      // even though it is in use.
      bool LOk = LName != "" && (ReportUtils.SameText(LName, AElement.Name) || !IsNameUsed(LName));
      // A pure case change still renames and raises a layout change.
      if (LOk && LName != AElement.Name)
      {
        AElement.Name = LName;
        Change(ReportChange.rcLayout);
      }
      return LOk;
    }

    // Naechster freier Name: Band1, Text1, Parameter2 ...
    internal string UniqueName(ReportElement AElement)
    {
      // Counts from 1 until a free name appears. With Band1 and Band2 taken, the result is Band3.
      int LNumber = 1;
      string LName;
      do
      {
        LName = AElement.BaseName() + LNumber.ToString(System.Globalization.CultureInfo.InvariantCulture);
        LNumber++;
      }
      while (IsNameUsed(LName));
      return LName;
    }

    #endregion

    #region Aenderungen

    /// <summary>
    /// Unless the report is loading or preparing, placeholders are synced first. FSyncing blocks a
    /// nested sync if Change is reached again during one.
    /// </summary>
    public override void Change(ReportChange AChange)
    {
      if (!FLoading && !Preparing && !FSyncing)
      {
        FSyncing = true;
        try { if (SyncParameters()) AChange = ReportChange.rcStructure; }
        finally { FSyncing = false; }
      }
      // Notification is skipped while loading or preparing, but not while syncing.
      if (FOnChange != null && !FLoading && !Preparing) FOnChange(this, AChange);
    }
    /// <summary>
    /// Compares by reference over the same tree that IsNameUsed walks, plus the report itself.
    /// </summary>
    public bool Contains(ReportElement AElement)
    {
      if (ReferenceEquals(AElement, this)) return true;
      for (int I = 0; I < FParameters.Count; I++)
        if (ReferenceEquals(AElement, FParameters[I])) return true;
      for (int I = 0; I < FData.Count; I++)
        if (ReferenceEquals(AElement, FData[I])) return true;
      for (int I = 0; I < FPages.Count; I++)
      {
        if (ReferenceEquals(AElement, FPages[I])) return true;
        for (int J = 0; J < FPages[I].BandCount; J++)
        {
          if (ReferenceEquals(AElement, FPages[I][J])) return true;
          for (int K = 0; K < FPages[I][J].ItemCount; K++)
            if (ReferenceEquals(AElement, FPages[I][J].Items(K))) return true;
        }
      }
      return false;
    }

    #endregion

    // Datenquellen
    public ReportData Data => FData;
    public ReportQuery AddQuery()
    {
      ReportQuery LData = (ReportQuery)FData.Add(typeof(ReportQuery));
      LData.Name = UniqueName(LData);
      Change(ReportChange.rcStructure);
      return LData;
    }

    public ReportMemory AddMemory()
    {
      ReportMemory LData = (ReportMemory)FData.Add(typeof(ReportMemory));
      LData.Name = UniqueName(LData);
      Change(ReportChange.rcStructure);
      return LData;
    }

    // Eine geloeschte Datenquelle loesen die Baender ihrer Seiten.
    public void DeleteDataSet(ReportDataSet AItem)
    {
      for (int P = 0; P < FPages.Count; P++)
        for (int B = 0; B < FPages[P].BandCount; B++)
          if (ReferenceEquals(FPages[P][B].FDataSet, AItem)) FPages[P][B].FDataSet = null;
      FData.Delete(AItem);
    }

    // Baender ohne Quelle erhalten ihre Quelle nachtraeglich (ueber den Namen).
    private static void ResolveBandData(List<ReportPage> APages, List<ReportDataSet> AData)
    {
      for (int P = 0; P < APages.Count; P++)
        for (int B = 0; B < APages[P].BandCount; B++)
        {
          ReportBand LBand = APages[P][B];
          if (LBand.FDataSetName == "") continue;
          for (int I = 0; I < AData.Count; I++)
            if (ReportUtils.SameText(AData[I].Name, LBand.FDataSetName)) LBand.FDataSet = AData[I];
          if (LBand.FDataSet == null)
            throw new EReportFile(string.Format("Datenquelle \"{0}\" von {1} fehlt", LBand.FDataSetName, LBand.Name));
          // Clearing the name marks the band as resolved.
          LBand.FDataSetName = "";
        }
    }

    // Der Wert eines Parameters fuer die SQL-Abfrage (DBNull wenn nicht belegt)
    private object ParamValue(string AName)
    {
      // Stays Unassigned when no query parameter of that name exists, or when a number or date
      // fails to parse.
      object LValue = ReportDataConst.Unassigned;
      for (int I = 0; I < FParameters.Count; I++)
        if (ReportUtils.SameText(FParameters[I].Name, AName) && FParameters[I].Use == ParameterUse.puQuery)
        {
          if (FParameters[I].Kind == ParameterKind.pkList) return FParameters[I].Values;
          if (FParameters[I].Kind == ParameterKind.pkCheck)
            return Convert.ToInt32(FParameters[I].Checked != false);
          if (FParameters[I].Value == "") return DBNull.Value;
          switch (FParameters[I].Kind)
          {
            case ParameterKind.pkNumber:
              // Invariant culture: "3.5" gives 3.5, while "3,5" fails and returns Unassigned.
              if (double.TryParse(FParameters[I].Value,
                System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var LNumber))
                LValue = LNumber;
              break;
            case ParameterKind.pkDate:
              if (ReportParameter.ParseDate(FParameters[I].Value, out var LDate)) LValue = LDate;
              break;
            default:
              LValue = FParameters[I].Value;
              break;
          }
          return LValue;
        }
      return LValue;
    }

    #region Bandtexte

    // Die Datenquelle, aus der ein Wert aufgelöst wird: die des Bands bzw. seiner Schleife
    public ReportDataSet ItemDataSet(ReportItem AItem) => BandDataSet((ReportBand)AItem.Parent);
    // Wert für eine Eigenschaft eines Elements: der Typ des Textes spricht mit.
    public string ResolveFor(ReportItem AItem, string AText) =>
      ResolveBand((ReportBand)AItem.Parent, AText, AItem as ReportText);

    // [Feldname] bzw. [Parametername] und <Page>, <Pages>, <Date>, <Time> werden ersetzt
    public string ResolveBand(ReportBand ABand, string AText, ReportText AFormat = null)
    {
      StringBuilder LText = new StringBuilder();
      ReportDataSet LData = BandDataSet(ABand);
      ReportPage LPage = ABand.Page;
      for (int I = 1; I <= AText.Length; )
      {
        char LChar = AText[I - 1];
        if (LChar == '[' || LChar == '<')
        {
          int LEnd = AText.IndexOf(LChar == '[' ? ']' : '>', I);
          int LLength = LEnd < 0 ? 0 : LEnd - I + 1;
          if (LLength > 0)
          {
            string LName = AText.Substring(I, LLength - 1);
            bool LOk = false;
            string LValue = "";
            object LRaw = null;
            if (LChar == '[')
            {
              // Feld der aktuellen Datenquelle, sonst Feld einer anderen ueber DataSet.Feld
              if (LData != null && LData.HasField(LName)) { LValue = LData.Text(LName); LRaw = LData.Value(LName); LOk = true; }
              // Plus one, so 0 means no dot. For "Orders.Total", LDot is 7, which splits the text
              // into the data set "Orders" and the field "Total".
              int LDot = LName.IndexOf('.') + 1;
              if (!LOk && LDot > 0)
              {
                ReportDataSet LOther = FData.Find(LName.Substring(0, LDot - 1));
                if (LOther != null && LOther.HasField(LName.Substring(LDot)))
                  { LValue = LOther.Text(LName.Substring(LDot)); LRaw = LOther.Value(LName.Substring(LDot)); LOk = true; }
              }
              // The loop does not stop at a match, so if several parameters share the name, the
              // last one supplies the value.
              if (!LOk)
                for (int P = 0; P < FParameters.Count; P++)
                  if (ReportUtils.SameText(FParameters[P].Name, LName)) { LValue = FParameters[P].Text; LRaw = LValue; LOk = true; }
              // Eine Berechnung ueber die Datenquelle: [Sum(Feld)], [Count(Feld)],
              // [Avg(Feld)], [Min(Feld)] und [Max(Feld)]
              if (!LOk && OnAggregate != null)
              {
                // Matches only one function over an argument without parentheses, for example
                // "Sum( Betrag )" with argument "Betrag".
                System.Text.RegularExpressions.Match LAggregate = System.Text.RegularExpressions.Regex.Match(LName,
                  @"^\s*(Sum|Avg|Min|Max|Count)\s*\(([^()]*)\)\s*$", System.Text.RegularExpressions.RegexOptions.IgnoreCase |
                  System.Text.RegularExpressions.RegexOptions.CultureInvariant);
                var LResult = LAggregate.Success ? OnAggregate(ABand, LAggregate.Groups[1].Value, LAggregate.Groups[2].Value.Trim()) : null;
                if (LResult.HasValue) { LValue = LResult.Value.Item1; LRaw = LResult.Value.Item2; LOk = true; }
              }
              // Eine Berechnung mit mehreren Feldern und dem Namen der Datenquelle in der Klammer,
              // zum Beispiel [Positionen.Nettowert*Positionen.Quantity]
              if (!LOk && OnExpression != null)
              {
                var LResult = OnExpression(ABand, LName);
                if (LResult.HasValue) { LValue = LResult.Value.Item1; LRaw = LResult.Value.Item2; LOk = true; }
              }
            }
            else
            {
              LOk = true;
              // A fixed OutputPage wins over the page's position.
              if (ReportUtils.SameText(LName, "Page") && FOutputPage > 0) LValue = FOutputPage.ToString(System.Globalization.CultureInfo.InvariantCulture);
              else if (ReportUtils.SameText(LName, "Page")) LValue = (LPage.Index + 1).ToString(System.Globalization.CultureInfo.InvariantCulture);
              else if (ReportUtils.SameText(LName, "Pages") && FOutputPage == 0) LValue = FPages.Count.ToString(System.Globalization.CultureInfo.InvariantCulture);
              else if (ReportUtils.SameText(LName, "Date"))
                { LValue = DateTime.Today.ToString("d", System.Globalization.CultureInfo.CurrentCulture); LRaw = DateTime.Today; }
              else if (ReportUtils.SameText(LName, "Time"))
                { LValue = DateTime.Now.ToString("HH:mm", System.Globalization.CultureInfo.CurrentCulture); LRaw = DateTime.Now; }
              else LOk = false;
            }
            if (LOk)
            {
              // With a text item, FormatValue receives the raw value and the text; otherwise the
              // text is inserted as is.
              LText.Append(AFormat != null ? AFormat.FormatValue(LRaw, LValue) : LValue);
              // Skips the name plus both delimiters.
              I = I + LLength + 1;
              continue;
            }
          }
        }
        // An unresolved or unclosed placeholder copies its opener literally and scanning resumes
        // inside it, so placeholders nested within it can still resolve.
        LText.Append(LChar);
        I = I + 1;
      }
      return LText.ToString();
    }

    #endregion

    #region Ausgabe

    public int OutputPage { get => FOutputPage; set => FOutputPage = value; }   // 0 = laufende/gesamte Seitenzahl

    // Die Datenquelle eines Bandes: eigene oder die seiner Schleife
    public ReportDataSet BandDataSet(ReportBand ABand)
    {
      if (ABand.DataSet != null) return ABand.DataSet;
      ReportLoop LLoop = ABand.Page.Tree.LoopOf(ABand);
      if (LLoop != null) return LLoop.Source;
      if (ABand.Type == BandType.btReportFooter)
        for (int I = ABand.Index - 1; I >= 0; I--)
          if (ABand.Page[I].Type == BandType.btData) return ABand.Page[I].DataSet;
      return null;
    }
    #endregion
  }

  #region Baumstruktur fuer die Ausgabe

  // Schleife einer Datenquelle; Master/Detail schachtelt die Schleifen ineinander.
  internal class ReportLoop
  {
    public ReportBand Band;
    public ReportLoop Parent;
    public ReportDataSet Source;
    public readonly List<ReportBand> Headers = new List<ReportBand>();
    public readonly List<ReportBand> Footers = new List<ReportBand>();
    public readonly List<ReportGroup> Groups = new List<ReportGroup>();
    public readonly List<ReportNode> Nodes = new List<ReportNode>();
    public bool HeaderOn;
    public int GroupsOn;
    public Dictionary<ReportDataSet, int> Start = new Dictionary<ReportDataSet, int>();
    public Dictionary<ReportDataSet, int> RowStart = new Dictionary<ReportDataSet, int>();

    // Die Quelle haengt ueber ihre Master an der Quelle der uebergeordneten Schleife
    public bool Linked
    {
      get
      {
        if (Source == null || Parent?.Source == null) return true;
        for (ReportDataSet LMaster = Source.MasterSource; LMaster != null; LMaster = LMaster.MasterSource)
          if (ReferenceEquals(LMaster, Parent.Source)) return true;
        return false;
      }
    }
  }

  // Gruppe einer Schleife.
  internal class ReportGroup
  {
    public string Key = "";
    public readonly List<ReportBand> Headers = new List<ReportBand>();
    public readonly List<ReportBand> Footers = new List<ReportBand>();
    public Dictionary<ReportDataSet, int> Start = new Dictionary<ReportDataSet, int>();
    public string Value = "";
  }

  internal class ReportNode
  {
    public ReportBand Band;
    public ReportLoop Loop;
  }

  #endregion
}
