namespace Zentevik.Report {

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Drawing;
using System.Drawing.Text;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

using static ReportUtils;

public class ReportCodeHints {

private const string NAME = @"[\p{L}_][\p{L}\p{Nd}_]*";

private static readonly string[] COLORS = { "black", "gray", "silver", "white", "red",
  "maroon", "orange", "gold", "yellow", "green", "lime", "teal", "blue", "navy",
  "lightblue", "purple", "fuchsia", "brown" };
/// <summary>Alle Schlüsselwörter, für Vervollständigung und Einfärben</summary>
public static readonly string[] KEYWORDS = { "if", "elif", "else", "def", "return",
  "global", "pass", "and", "or", "not", "True", "False", "None", "for", "in", "range",
  "while", "break", "continue", "try", "except" };

// die Aufrufsignatur der bekannten Funktionen
private static readonly Dictionary<string, string> SIGNATURES = new Dictionary<string, string> {
  ["abs"] = "(zahl)",  ["avg"] = "(ausdruck)", ["copy"] = "(text, ab, anzahl)",
  ["count"] = "(quelle)",  ["date"] = "()",  ["day"] = "(datum)",
  ["field"] = "(quelle, feld)",  ["float"] = "(text)",  ["format"] = "(wert, format)",
  ["iif"] = "(bedingung, ja, nein)",  ["int"] = "(wert)",  ["len"] = "(text)",
  ["lower"] = "(text)",  ["max"] = "(ausdruck)",  ["min"] = "(ausdruck)",
  ["month"] = "(datum)",  ["now"] = "()",  ["page"] = "()",  ["pos"] = "(suche, text)",
  ["round"] = "(zahl, stellen)",  ["str"] = "(wert)",  ["sum"] = "(ausdruck)",
  ["time"] = "()",  ["trim"] = "(text)",  ["upper"] = "(text)",  ["year"] = "(datum)" };

// Kommentare, Texte, Zahlen und Namen
private static readonly Regex TOKENS = new Regex(
  @"(?<c>#[^\n]*)|(?<s>""(?:\\.|[^""\\\n])*""?|'(?:\\.|[^'\\\n])*'?)" +  // "..." und '...'
  @"|(?<n>\d+(?:\.\d*)?)|(?<w>" + NAME + ")");

/// <summary>Die Wertvorschläge für "Feld = Wert" bzw. "Feld == Wert" und
/// "Feld != Wert" (Groß-/Kleinschreibung ist egal, etwa für Align)</summary>
private static IEnumerable<string> Values(string AProperty) {
  // Property names match ignoring case. "fontname" lists the installed families anew on each call.
  return AProperty.ToLowerInvariant() switch {
    "color" or "fill" or "framecolor" or "linecolor" => COLORS,
    "align" => ReportElementsConst.ALIGN_KEY,
    "valign" => ReportElementsConst.VALIGN_KEY,
    "fontname" => new InstalledFontCollection().Families.Select(F => F.Name),
    _ => Array.Empty<string>() };
}


private readonly Report FReport;

// die Spalten je Abfrage mit dem Abfragetext und der Verbindung, für die sie
// ermittelt sind
private readonly Dictionary<ReportQuery, (string Sql, DbConnection? Connection,
  (string Name, string Type)[] Items)> FColumns =
  new Dictionary<ReportQuery, (string Sql, DbConnection? Connection,
    (string Name, string Type)[] Items)>();

public ReportCodeHints(Report AReport) {
  FReport = AReport;
}

public Report Report => FReport;

/// <summary>Die Vorschlagsliste zu der Stelle des Textes; innerhalb eines Textes
/// nur die Werte der Eigenschaft vor dem letzten "=", "==" oder "!="</summary>
public List<ReportCodeHint> Find(string AText, int ACaret, bool AForce,
  out int AStart) {
  var LResult = new List<ReportCodeHint>();
  AStart = ACaret;
  // LastIndexOf gives -1 without a newline, so the line then starts at 0. For "a\nbc" with caret 4
  // the line starts at 2 and LHead is "bc".
  int LLineStart = ACaret > 0 ? AText.LastIndexOf('\n', ACaret - 1) + 1 : 0;
  string LHead = AText[LLineStart..ACaret];     // nur die laufende Zeile gilt, ein
                                                // offener Text einer anderen Zeile ist
                                                // kein Zeileninhalt mehr
  int LQuote = OpenQuote(LHead, out bool LComment);
  if (LComment)                                  // in einem Kommentar kein Vorschlag
    return LResult;
  if (LQuote >= 0) {                             // in einem offenen Text die Werte des
                                                 // Feldes vor dem letzten "=", "=="
                                                 // und "!="
    AStart = LLineStart + LQuote + 1;
    string LFragment = LHead[(LQuote + 1)..];
    // Only a member form like "X.Align = " qualifies; a bare "Align = " gets no values.
    var LMatch = Regex.Match(LHead[..LQuote],
      @"\.\s*(" + NAME + @")\s*(?:=|==|!=)\s*$");
    if (LMatch.Success)
      foreach (string LValue in Values(LMatch.Groups[1].Value))
        if (LValue.StartsWith(LFragment, StringComparison.CurrentCultureIgnoreCase))
          LResult.Add(new ReportCodeHint { Name = LValue, Kind = ReportCodeKind.ctValue,
            Detail = "Wert", Insert = LValue });
    return LResult;
  }
  string LPrefix = Regex.Match(LHead, NAME + "$").Value;  // vor dem Cursor
  AStart = ACaret - LPrefix.Length;
  string     LBefore = LHead[..^LPrefix.Length];              // bis zum Wort
  // For "12ab" NAME cannot start with a digit, so the prefix is "ab" and LBefore is "12". A word
  // glued to a number gets nothing.
  if (LBefore != "" && char.IsDigit(LBefore[^1]))             // eine Zahl, keine
    return LResult;                                           // Bezeichnung
  string[] LParameters;
  int LFunctionStart;
  string LFunction = FunctionAt(AText, LLineStart, out LParameters,
    out LFunctionStart);
  if (LBefore.EndsWith('.')) {               // Eigenschaft oder Methode
    // The lookbehind admits a single name before the dot, so "A.B." finds no owner and gives no
    // suggestions.
    var LOwner = Regex.Match(LBefore, @"(?<![.\p{L}\p{Nd}_])(" + NAME + @")\.$");
    if (LOwner.Success)
      foreach (var (LName, LKind, LDetail) in
          Members(LOwner.Groups[1].Value, LFunction, LParameters, AForce))
        Add(LName, LKind, LDetail,
          LKind == ReportCodeKind.ctFunction ? LName + "()" : "");
    LResult.Sort((A, B) => string.Compare(A.Name, B.Name,
      StringComparison.CurrentCultureIgnoreCase));
    return LResult;
  }
  // && binds before ||. There is no list for an empty prefix unless forced, and none while the
  // name or parameters of a "def" header are typed.
  if (LPrefix == "" && !AForce || Regex.IsMatch(LBefore,
      @"^\s*def\s+(" + NAME + @"\s*\([^)]*)?$"))
    return LResult;
  // die Zuweisungen des ganzen Textes, nicht nur die Zeilen vor dem Cursor
  foreach (Match LAssignment in Regex.Matches(AText,
      @"^(" + NAME + @")[ \t]*(?:[-+*/%]|//)?=(?!=)", RegexOptions.Multiline))
    Add(LAssignment.Groups[1].Value, ReportCodeKind.ctVariable, "Variable");
  // After "global " only the top-level variables just added are offered.
  if (Regex.IsMatch(LBefore, @"^\s*global\s"))
    return LResult;
  if (LFunction != "") {
    foreach (string LParameter in LParameters)
      Add(LParameter, ReportCodeKind.ctVariable, "Parameter der Funktion");
    // Locals come only from indented plain "=" assignments between the "def" line and the current
    // line, never from lines below.
    foreach (Match LAssignment in Regex.Matches(AText[LFunctionStart..LLineStart],
        @"^[ \t]+(" + NAME + @")[ \t]*=(?!=)", RegexOptions.Multiline))
      Add(LAssignment.Groups[1].Value, ReportCodeKind.ctVariable, "lokale Variable");
  }
  // die Felder der Datensätze der Bänder, an denen die Funktion hängt
  foreach (ReportDataSet LSource in Elements(LFunction)
      .Select(E => BandOf(E)).Where(B => B != null)
      .Select(B => FReport.BandDataSet(B!)).OfType<ReportDataSet>()
      .Distinct())
    foreach (var (LField, LType) in Fields(LSource, AForce, AFetch: true))
      Add(LField, ReportCodeKind.ctField, LType + ", " + LSource.Name);
  for (int LI = 0; LI < FReport.ParameterCount; LI++)
    Add(FReport.Parameters(LI).Name, ReportCodeKind.ctParameter,
      ReportElementsConst.PARAMETER_KIND_NAME[(int)FReport.Parameters(LI).Kind]
        + ", Parameter");
  for (int LI = 0; LI < FReport.Data.Count; LI++)
    Add(FReport.Data[LI].Name, ReportCodeKind.ctData, FReport.Data[LI].TypeName());
  foreach (ReportElement LElement in All())    // Seite, Bänder, Elemente
    if (LElement is not ReportPage)
      Add(LElement.Name, LElement is ReportBand ? ReportCodeKind.ctBand
        : ReportCodeKind.ctElement, LElement.TypeName());
  // die vom Text bestimmten Funktionen
  foreach (Match LFunctionDefinition in Regex.Matches(AText,
      @"^def[ \t]+(" + NAME + @")[ \t]*\(", RegexOptions.Multiline))
    Add(LFunctionDefinition.Groups[1].Value, ReportCodeKind.ctFunction,
      "eigene Funktion", LFunctionDefinition.Groups[1].Value + "(");
  foreach (string LName in ReportScript.FUNCTIONS)
    Add(LName, ReportCodeKind.ctFunction, SIGNATURES.GetValueOrDefault(LName, "(...)"),
      LName + "(");
  foreach (string LName in KEYWORDS)
    Add(LName, ReportCodeKind.ctKeyword, "");
  LResult.Sort((A, B) => string.Compare(A.Name, B.Name, StringComparison.CurrentCultureIgnoreCase));
  // nicht erzwungen und als einziger Vorschlag genau das getippte Wort: keine Liste
  if (!AForce && LResult.Any(H => H.Name == LPrefix) && LResult.Count == 1)
    LResult.Clear();
  return LResult;

  // The first Add of a name wins and later ones with the same name (per ReportUtils.SameText) are
  // skipped, so the order of the calls above sets the kind a name shows as: top-level variables,
  // then function parameters and locals, fields, report parameters, data sets, elements, own
  // functions, built-ins, keywords. Only names that match NAME in full and start with the typed
  // prefix (ignoring case) are listed.
  void Add(string AName, ReportCodeKind AKind, string ADetail, string AInsert = "") {
    if (Regex.IsMatch(AName, "^" + NAME + "$") && AName.StartsWith(LPrefix,
        StringComparison.CurrentCultureIgnoreCase)
        && !LResult.Any(H => ReportUtils.SameText(H.Name, AName)))
      LResult.Add(new ReportCodeHint { Name = AName, Kind = AKind, Detail = ADetail,
        Insert = AInsert != "" ? AInsert : AName });
  }
}

/// <summary>Der Anfang des offenen Textes in der Zeile, -1 ohne; AComment, wenn die
/// Zeile in einem Kommentar endet</summary>
private static int OpenQuote(string ALine, out bool AComment) {
  AComment = false;
  int LQuote = -1;                 // Anfang des offenen Textes
  // Returns the quote still open at line end, e.g. 10 for x.Align = "le.
  for (int LIndex = 0; LIndex < ALine.Length; LIndex++)
    if (LQuote >= 0) {
      // A trailing backslash pushes the index past the end, which just ends the loop.
      if (ALine[LIndex] == '\\')
        LIndex++;              // das Zeichen dahinter steht nicht für sich
      else if (ALine[LIndex] == ALine[LQuote])
        LQuote = -1;           // geschlossen
    }
    else if (ALine[LIndex] == '"' || ALine[LIndex] == '\'')
      LQuote = LIndex;
    else if (ALine[LIndex] == '#') {
      AComment = true;         // ein Kommentar, der Rest der Zeile
      return -1;               // gilt nicht
    } // for
  return LQuote;
}

/// <summary>Der Name der Funktion ("def"), in deren Rumpf die Zeile liegt, ""
/// außerhalb; dazu ihre Parameter und der Anfang ihrer Zeile</summary>
private static string FunctionAt(string AText, int ALine, out string[] AParameters,
    out int AStart) {
  AParameters = Array.Empty<string>();
  AStart = 0;
  int LLineEnd = AText.IndexOf('\n', ALine);
  string LLine = LLineEnd >= 0 ? AText[ALine..LLineEnd] : AText[ALine..];
  // A column-0 line other than "def" is top level. An empty line may still lie inside a body, and
  // a "def" line belongs to its own function, because the loop matches it first.
  if (LLine != "" && !char.IsWhiteSpace(LLine[0])
      && !LLine.StartsWith("def", StringComparison.Ordinal))
    return "";
  // Walks upward line by line. The first line starting with neither whitespace nor '#' ends the
  // walk, and only a "def" there makes the line part of a function body. Blank lines and column-0
  // comments are passed over. LPos - 2 is the last character of the previous line, so the search
  // finds the newline before that line. At LPos 1 the previous line is empty and starts at 0.
  for (int LPos = ALine;; ) { // aufwärts bis zur ersten Zeile ohne Einrückung
    LLineEnd = AText.IndexOf('\n', LPos);
    string LLine2 = (LLineEnd >= 0 ? AText[LPos..LLineEnd] : AText[LPos..])
      .TrimEnd('\r');
    if (LLine2 != "" && !char.IsWhiteSpace(LLine2[0]) && LLine2[0] != '#') {
      Match LMatch = Regex.Match(LLine2,
        @"^def\s+(" + NAME + @")\s*\(([^)]*)");
      if (!LMatch.Success)
        return "";
      // A default like "b=1" stays one entry, which Add then drops as no name.
      AParameters = LMatch.Groups[2].Value.Split(',')
        .Select(P => P.Trim()).Where(P => P != "").ToArray();
      AStart = LPos;
      return LMatch.Groups[1].Value;
    }
    if (LPos == 0)
      return "";
    LPos = LPos >= 2 ? AText.LastIndexOf('\n', LPos - 2) + 1 : 0;
  } // for
}

/// <summary>Alle Elemente des Berichts: jede Seite, jedes Band, jedes Element</summary>
private IEnumerable<ReportElement> All() {
  // Depth-first: page, its bands, each band's items. OwnerOf's first match follows this order.
  for (int LPage = 0; LPage < FReport.PageCount; LPage++) {
    yield return FReport[LPage];
    for (int LBand = 0; LBand < FReport[LPage].BandCount; LBand++) {
      yield return FReport[LPage][LBand];
      for (int LItem = 0; LItem < FReport[LPage][LBand].ItemCount; LItem++)
        yield return FReport[LPage][LBand].Items(LItem);
    } // for
  } // for
}

/// <summary>Die Elemente, an deren Ereignissen die Funktion hängt, leer ohne
/// Funktion</summary>
private List<ReportElement> Elements(string AFunction) {
  if (AFunction == "")
    return new List<ReportElement>();
  // The function name must equal an event handler exactly.
  return All().Where(E => Enum.GetValues<ReportEvent>()
    .Any(V => E.GetEvent(V) == AFunction)).ToList<ReportElement>();
}

/// <summary>Das Band eines Elements: es selbst oder sein Eigner</summary>
private static ReportBand? BandOf(ReportElement AElement) {
  return AElement as ReportBand ?? AElement.Parent as ReportBand;
}

/// <summary>Die Art einer Eigenschaft als Text</summary>
private static string TypeOf(ReportElement AOwner, string AProperty) {
  switch (AProperty) {
    case "Name":
      return "Text, nur lesen";
    case "Active":
      return "Ja/Nein, nur lesen";
    case "RecordCount":
      return "Zahl, nur lesen";
    case "Bold" or "Italic" or "Visible" or "Underline" or "WordWrap":
      return "Ja/Nein";
    // Cases are tested in order, so a band's Height stops here before the general case. Names
    // compare case-sensitively.
    case "Height" when AOwner is ReportBand:
      return "Zahl in mm, nur lesen";
    case "Left" or "Top" or "Width" or "Height" or "FrameWidth" or "LineWidth":
      return "Zahl in mm";
    case "FontSize":
      return "Zahl in pt";
    case "Fill" or "LineColor" or "Color" or "FrameColor":
      return "Farbe";
    case "Align":
      return "left, center, right";
    case "VAlign":
      return "top, middle, bottom";
  }
  return "Text";
}

/// <summary>Der Datensatz oder das Element zu dem Namen, null für einen
/// unbekannten</summary>
private ReportElement? OwnerOf(string AName) {
  // Data sets win over elements of the same name. Among elements the first in All order wins, and
  // pages are never owners.
  var LSource = FReport.Data.Find(AName);
  if (LSource != null)
    return LSource;
  foreach (ReportElement LElement in All())
    if (LElement is not ReportPage && ReportUtils.SameText(LElement.Name, AName))
      return LElement;
  return null;
}

/// <summary>Die Vorschläge hinter "Name.": beim ersten Parameter einer Funktion die
/// Eigenschaften, die alle Elemente haben, an denen sie hängt, sonst die Felder und
/// Eigenschaften des Datensatzes oder die Eigenschaften des Elements</summary>
private IEnumerable<(string Name, ReportCodeKind Kind, string Detail)> Members(string AOwner,
    string AFunction, string[] AParameters, bool ARetry) {
  // For the first parameter the list keeps what every attached element has: the first element's
  // properties and methods, filtered by name against each further element's
  // ReportScriptHost.Members. With no attached element it is empty.
  if (AParameters.Length != 0 && AParameters[0] == AOwner) { // der erste Parameter
    List<(string Name, ReportCodeKind Kind, string Detail)>? LResult = null;
    foreach (ReportElement LElement in Elements(AFunction)) {
      string[] LNames = ReportScriptHost.Members(LElement);
      LResult = LResult == null ? ToProperties(LElement).ToList()
        : LResult.Where(M => LNames.Contains(M.Name)).ToList();
    }
    return LResult ?? new List<(string, ReportCodeKind, string)>();
  }
  ReportElement? LOwner = OwnerOf(AOwner);
  if (LOwner == null)
    return Array.Empty<(string, ReportCodeKind, string)>();
  if (LOwner is ReportDataSet LSource)
    return Fields(LSource, ARetry, AFetch: true)
      .Select(F => (F.Name, ReportCodeKind.ctField, F.Type)).Concat(ToProperties(LSource));
  return ToProperties(LOwner);
}
private static IEnumerable<(string Name, ReportCodeKind Kind, string Detail)> ToProperties(
    ReportElement AElement) {
  return ReportScriptHost.Members(AElement).Select(M => (M, ReportCodeKind.ctProperty,
      TypeOf(AElement, M))).Concat(
    ReportScriptHost.Methods(AElement).Select(M => (M, ReportCodeKind.ctFunction, "()")));
}

/// <summary>Die Art eines Feldes als Text zu seinem .NET-Typ</summary>
private static string TypeName(Type AType) {
  if (AType == typeof(string))
    return "Text";
  if (AType == typeof(bool))
    return "Ja/Nein";
  if (AType == typeof(DateTime) || AType == typeof(DateTimeOffset))
    return "Datum";
  if (AType == typeof(TimeSpan))
    return "Zeit";
  if (AType == typeof(byte[]))
    return "Binär";
  // char is primitive and so also shows as "Zahl".
  return AType.IsPrimitive || AType == typeof(decimal) ? "Zahl" : "Text";
}

/// <summary>Die Spalten eines Datensatzes als Name und Art; die einer Abfrage von der
/// Datenbank, zwischengespeichert je Abfragetext und Verbindung, ohne AFetch nur bei
/// offener Verbindung</summary>
private (string Name, string Type)[] Fields(ReportDataSet ASource, bool ARetry,
    bool AFetch = true) {
  if (ASource.Active)
    return ASource.Table.Columns.Cast<DataColumn>()
      .Select(C => (C.ColumnName, TypeName(C.DataType))).ToArray();
  // Example: Fields "Nr:Zahl, Name" gives (Nr, Zahl) and (Name, Text). Entries with an empty name
  // are dropped.
  if (ASource is ReportMemory LMemory)         // kennt seine Spalten ohne Datenbank
    return LMemory.Fields.Split(',').Select(F => F.Split(':'))
      .Where(F => F[0].Trim() != "")
      .Select(F => (F[0].Trim(), F.Length > 1 ? F[1].Trim() : "Text")).ToArray();
  // Every data set that is neither active nor a ReportMemory is taken as a ReportQuery; any other
  // type throws InvalidCastException here.
  ReportQuery LQuery = (ReportQuery)ASource;
  DbConnection? LConnection = FReport.Data.Connection;
  // A cached entry holds only while the SQL text and the connection object (reference compare)
  // match those of the fetch. An empty cached result is fetched again only on a retry, so a
  // failing query costs one attempt per forced call.
  if (FColumns.TryGetValue(LQuery, out var LCached)
      && LCached.Sql == LQuery.SQL && LCached.Connection == LConnection) {
    if (LCached.Items.Length > 0 || !ARetry)
      return LCached.Items;
  }
  // Without AFetch, a missing or closed connection gives no columns and nothing is cached, so a
  // later fetch is not blocked.
  if (!AFetch && (LConnection == null || LConnection.State != ConnectionState.Open))
    return Array.Empty<(string Name, string Type)>();
  (string Name, string Type)[] LResult = Array.Empty<(string, string)>();
  // Only SQL for which ReportSql.SqlReadOnlyError returns "" is sent. On the listed exceptions the
  // empty result is cached like a real one.
  if (LConnection != null && ReportSql.SqlReadOnlyError(LQuery.SQL) == "")
    try {
      LResult = ReportSql.Columns(LConnection, LQuery.SQL).Select(C => (C.Item1, TypeName(C.Item2))).ToArray();
    } catch (Exception E) when (E is DbException or InvalidOperationException
        or NotSupportedException or TimeoutException or IOException) {}
  FColumns[LQuery] = (LQuery.SQL, LConnection, LResult);
  return LResult;
}

/// <summary>Die Abschnitte des Textes zwischen AFirst und AEnd mit ihrer Art, für
/// das Einfärben</summary>
public List<ReportCodeRun> Classify(string AText, int AFirst, int AEnd) {
  List<ReportCodeRun>    LResult = new List<ReportCodeRun>();
  Dictionary<string, ReportCodeKind> LKind = new Dictionary<string, ReportCodeKind>(
    StringComparer.OrdinalIgnoreCase);
  // Later assignments overwrite: data sets, then parameters, replace elements of the same name,
  // ignoring case. Fields use TryAdd and never replace one.
  foreach (ReportElement LElement in All())    // Seite, Bänder, Elemente
    if (LElement is not ReportPage)
      LKind[LElement.Name] = LElement is ReportBand ? ReportCodeKind.ctBand
        : ReportCodeKind.ctElement;
  var LFields = new Dictionary<ReportDataSet, HashSet<string>>();
  for (int LI = 0; LI < FReport.Data.Count; LI++) {
    // Colouring uses loaded tables, ReportMemory fields, cached columns or an open connection
    // only.
    LFields[FReport.Data[LI]] = new HashSet<string>(Fields(FReport.Data[LI], false, AFetch: false)
      .Select(F => F.Name), StringComparer.OrdinalIgnoreCase);
    LKind[FReport.Data[LI].Name] = ReportCodeKind.ctData;
  }
  for (int LI = 0; LI < FReport.ParameterCount; LI++)
    LKind[FReport.Parameters(LI).Name] = ReportCodeKind.ctParameter;
  foreach (HashSet<string> LItems in LFields.Values)
    foreach (string LField in LItems)
      LKind.TryAdd(LField, ReportCodeKind.ctField);
  HashSet<string> LFunctions = new HashSet<string>(Regex.Matches(AText,
    @"^def[ \t]+(" + NAME + @")[ \t]*\(", RegexOptions.Multiline)
      .Select(M => M.Groups[1].Value));
  // Unlike Find, indented assignments count too, and these sets compare case-sensitively.
  HashSet<string> LVariables = new HashSet<string>(Regex.Matches(AText,
    @"^[ \t]*(" + NAME + @")[ \t]*(?:[-+*/%]|//)?=(?!=)", RegexOptions.Multiline)
      .Select(M => M.Groups[1].Value));
  foreach (Match LAssignment in Regex.Matches(AText, @"^def[ \t]+" + NAME
      + @"[ \t]*\(([^)\n]*)", RegexOptions.Multiline))
    foreach (string LParameter in LAssignment.Groups[1].Value.Split(','))
      LVariables.Add(LParameter.Trim());
  string LOwner = "";
  int LOwnerEnd = -1;
  foreach (Match LToken in TOKENS.Matches(AText[AFirst..AEnd])) {
    ReportCodeKind LKind2 = ReportCodeKind.ctText;
    int LStart = AFirst + LToken.Index;
    int LEnd = LStart + LToken.Length;
    if (LToken.Groups["c"].Success)
      LKind2 = ReportCodeKind.ctComment;
    else if (LToken.Groups["s"].Success)
      LKind2 = ReportCodeKind.ctString;
    else if (LToken.Groups["n"].Success)
      LKind2 = ReportCodeKind.ctNumber;
    else {
      string LValue = LToken.Value;
      // Tested against the whole text, so a "(" just past AEnd still counts. A space before "("
      // makes it no call.
      bool LCall = LEnd < AText.Length && AText[LEnd] == '(';
      if (LStart > 0 && AText[LStart - 1] == '.') { // hinter einem Punkt
        // An owner counts only if the previous token was a name ending right at the dot, as in
        // "A.b". "A .b" and "f().b" find none.
        ReportElement? LElementOwner = LOwnerEnd == LStart - 1 ? OwnerOf(LOwner) : null;
        if (LElementOwner is ReportDataSet LSource)
          LKind2 = LCall ? ReportCodeKind.ctFunction
            : LFields[LSource].Contains(LValue) ? ReportCodeKind.ctField
            : ReportScriptHost.Members(LSource)
                .Contains(LValue, StringComparer.OrdinalIgnoreCase)
              ? ReportCodeKind.ctProperty : ReportCodeKind.ctText;
        else if (LElementOwner != null) {
          LKind2 = ReportScriptHost.Members(LElementOwner)
              .Contains(LValue, StringComparer.OrdinalIgnoreCase)
            ? ReportCodeKind.ctProperty : ReportCodeKind.ctText;
        } else if (LVariables.Contains(LOwner))
          LKind2 = ReportCodeKind.ctProperty;       // eine Variable oder ein Parameter
      }
      else if (KEYWORDS.Contains(LValue))
        LKind2 = ReportCodeKind.ctKeyword;
      else if (LFunctions.Contains(LValue) || LCall
          && ReportScript.FUNCTIONS.Contains(LValue.ToLowerInvariant()))
        LKind2 = ReportCodeKind.ctFunction;
      else if (LVariables.Contains(LValue))
        LKind2 = ReportCodeKind.ctVariable;
      else if (LKind.TryGetValue(LValue, out ReportCodeKind LNameKind))
        LKind2 = LNameKind;
    } // else
    LOwner = LToken.Groups["w"].Success ? LToken.Value : "";
    LOwnerEnd = LEnd;
    // Plain text gets no run. Start indexes the whole text, not the range.
    if (LKind2 != ReportCodeKind.ctText)
      LResult.Add(new ReportCodeRun { Start = LStart, Length = LToken.Length,
        Kind = LKind2 });
  } // foreach
  return LResult;
} // Classify

} // ReportCodeHints

} // Zentevik.Report
