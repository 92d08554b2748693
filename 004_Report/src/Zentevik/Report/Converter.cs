/*
 * Translates Pascal-style report scripts, and single expressions, into Python-style script text.
 * Read tokenizes the source once, and Collect pre-scans the procedure and function headers so that
 * calls resolve before their definitions. A recursive-descent parser then walks declarations,
 * routines, statements and expressions, returning output strings as it goes. The parser shares one
 * cursor (FPos), the scope tables FGlobals, FLocals and FRoutines, the current function name and
 * the set of assigned names; nested routines save and restore these. Anything unsupported throws
 * ENotSupported, which is caught per statement, per routine or for the whole script: the cursor is
 * rewound, the source is skipped and re-emitted as '#' comment lines, and a message is added to
 * Messages.
 */
namespace Zentevik.Report;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;


/// <summary>
/// Convert resets the tokens, but not FGlobals, FRoutines or Messages, so these carry over if one
/// instance converts more than one script.
/// </summary>
public class PascalConverter {
  /// <summary>
  /// ADataSet maps a data-set name, as written in a field reference, to its output name and may be
  /// null. In ANames a null value marks a parameter rather than a report element. A null ANames
  /// turns off all object and parameter handling, as Expression does.
  /// </summary>
  public PascalConverter(Func<string, string> ADataSet, Dictionary<string, ReportElement> ANames) {
    FDataSet = ADataSet;
    FNames = ANames;
  }

  /// <summary>
  /// After any mix of whitespace, // line comments and {…} comments, the first word must be one of
  /// the listed keywords, matched case-insensitively; \b stops 'variable' from matching 'var'. A
  /// leading (*…*) comment is not skipped, so such code gives false.
  /// </summary>
  public static bool IsPascal(string ACode) =>
    Regex.IsMatch(ACode, @"\A(\s|//[^\n]*\n|\{[^}]*\})*(procedure|function|var|const|begin|uses|type)\b", RegexOptions.IgnoreCase);

  /// <summary>
  /// Returns null if parsing throws, if tokens remain after one expression (for example 'a b'), or
  /// if FHasData stayed false. FHasData is set only by fields, data-set fields, aggregates,
  /// formatting, page numbers and the mapped built-in functions, so a plain literal such as 5 gives
  /// null.
  /// </summary>
  public static string? Expression(string AText, Func<string, string> ADataSet) {
    PascalConverter C = new(ADataSet, null);
    try {
      C.Read(AText);
      string R = C.ParseExpression();
      return C.Current.Kind == TokenKind.tkEnd && C.FHasData ? R : null;
    } catch (ENotSupported) {
      return null;
    }
  }

  /// <summary>
  /// Runs Convert with an empty case-insensitive name table and no data-set mapping, so any
  /// reference to a report element or parameter throws, and the statement holding it comes out as a
  /// comment.
  /// </summary>
  public static string ConvertStubs(string ACode) {
    PascalConverter C = new(null, new(StringComparer.OrdinalIgnoreCase));
    return C.Convert(ACode);
  }

  /// <summary>
  /// tkField holds a &lt;…&gt; reference already reduced to 'Name' or 'Group.Field'; tkText holds
  /// the decoded string without quotes; tkEnd is a sentinel added once after the last token.
  /// </summary>
  private enum TokenKind { tkName, tkNumber, tkText, tkField, tkOperator, tkEnd }

  /// <summary>
  /// The single signal for anything that cannot be translated; its German message text goes into
  /// Messages.
  /// </summary>
  private class ENotSupported : Exception {
    public ENotSupported(string AMessage) : base(AMessage) {}
  }

  private class Token {
    public TokenKind Kind;
    public string Text = "";
    /// <summary>
    /// Start and End are character offsets into FText, End exclusive; recovery code uses them to
    /// cut the original source out for comments.
    /// </summary>
    public int Start;
    public int End;
  }

  private readonly Func<string, string> FDataSet;
  private readonly Dictionary<string, ReportElement> FNames;
  private string FText = "";
  private List<Token> FTokens = new();
  /// <summary>
  /// Index of Current in FTokens; every parse method advances it, and the recovery paths reset it.
  /// </summary>
  private int FPos;
  /// <summary>
  /// Recursion depth counted by Enter and capped at 80; recovery paths restore a saved value
  /// instead of unwinding it.
  /// </summary>
  private int FDepth;
  private bool FHasData;
  /// <summary>
  /// Both tables map a Pascal name (case-insensitive) to its output name after keyword escaping;
  /// FLocals also holds the current routine's parameters, and Variable looks in it first, so locals
  /// shadow globals.
  /// </summary>
  private Dictionary<string, string> FGlobals = new(StringComparer.OrdinalIgnoreCase);
  private Dictionary<string, string> FLocals = new(StringComparer.OrdinalIgnoreCase);
  /// <summary>
  /// Filled by Collect before any parsing: output name, parameter count and whether the routine is
  /// a function.
  /// </summary>
  private Dictionary<string, (string Target, int Params, bool Function)> FRoutines = new(StringComparer.OrdinalIgnoreCase);
  /// <summary>
  /// Output names written inside the current routine; Routine turns those that are globals into a
  /// 'global' line.
  /// </summary>
  private HashSet<string> FAssigned = new();
  /// <summary>
  /// Name of the function being converted, empty in procedures and the main body; assigning to it
  /// or to Result becomes 'result = …'.
  /// </summary>
  private string FFunction = "";
  private string FResultName = "";
  /// <summary>
  /// Converted nested routines, emitted at top level by Convert just before their enclosing
  /// routine.
  /// </summary>
  private readonly List<string> FHoisted = new();

  public List<string> Messages = new();
  /// <summary>
  /// Only read here: IsInput also requires a name to be a key of this table before input-control
  /// members are accepted.
  /// </summary>
  public Dictionary<string, ParameterKind> Inputs = new(StringComparer.OrdinalIgnoreCase);
  /// <summary>
  /// Routine names appended as calls after the main body; each gets None for every parameter, and
  /// names missing from FRoutines are skipped.
  /// </summary>
  public List<string> StartCalls = new();

  /// <summary>
  /// Array.Find returns the first match in array order, so the two-character operators come first
  /// and win over their one-character prefixes: ':=' before ':', '..' before '.', '&lt;=' before
  /// '&lt;'.
  /// </summary>
  private static readonly string[] OPERATORS = new string[] {":=", "<>", "<=", ">=", "..", "+", "-", "*", "/", "=", "<", ">", "(", ")", "[", "]", ",", ";", ":", ".", "@", "^"};

  /// <summary>
  /// Looked up case-insensitively in ParseName, but only after variables, routines, colours and
  /// objects have failed to match, so a script routine or variable with the same name takes
  /// precedence.
  /// </summary>
  private static readonly Dictionary<string, string> FUNCTIONS = new(StringComparer.OrdinalIgnoreCase) {
    ["IntToStr"] = "str", ["FloatToStr"] = "str", ["VarToStr"] = "str",
    ["DateToStr"] = "str", ["DateTimeToStr"] = "str",
    ["StrToInt"] = "int", ["StrToFloat"] = "float",
    ["UpperCase"] = "upper", ["LowerCase"] = "lower", ["AnsiUpperCase"] = "upper", ["AnsiLowerCase"] = "lower",
    ["Trim"] = "trim", ["Copy"] = "copy", ["Pos"] = "pos", ["Length"] = "len",
    ["Round"] = "round", ["Abs"] = "abs", ["Int"] = "int", ["Trunc"] = "int",
    ["IIF"] = "iif", ["YearOf"] = "year", ["MonthOf"] = "month", ["DayOf"] = "day",
    ["Date"] = "date", ["Time"] = "time", ["Now"] = "now", ["Chr"] = "chr",
    ["EncodeDate"] = "date", ["DaysInMonth"] = "daysinmonth"};

  /// <summary>
  /// clNone and clTransparent map to an empty string; the other entries give a colour name or a
  /// '#RRGGBB' string.
  /// </summary>
  private static readonly Dictionary<string, string> COLORS = new(StringComparer.OrdinalIgnoreCase) {
    ["clBlack"] = "black", ["clWhite"] = "white", ["clRed"] = "red", ["clGreen"] = "green",
    ["clBlue"] = "blue", ["clYellow"] = "yellow", ["clGray"] = "gray", ["clSilver"] = "silver",
    ["clMaroon"] = "maroon", ["clNavy"] = "navy", ["clLime"] = "lime", ["clAqua"] = "aqua",
    ["clFuchsia"] = "fuchsia", ["clOlive"] = "olive", ["clPurple"] = "purple",
    ["clTeal"] = "teal", ["clNone"] = "", ["clTransparent"] = "",
    ["clWindow"] = "white", ["clBtnFace"] = "#F0F0F0", ["clWindowText"] = "black", ["clCream"] = "#FFFBF0",
    ["clMoneyGreen"] = "#C0DCC0", ["clSkyBlue"] = "#A6CAF0"};

  /// <summary>
  /// In expressions every word here is rejected. StatementCore handles for, while, repeat, case,
  /// try, break, continue and exit before its reserved-word check, so at statement level only the
  /// remaining words reach that check.
  /// </summary>
  private static readonly HashSet<string> RESERVED = new(StringComparer.OrdinalIgnoreCase) {
    "for", "while", "repeat", "case", "try", "with",
    "break", "continue", "exit", "raise", "uses", "goto",
    "in", "is", "as", "xor", "shl", "shr"};

  /// <summary>
  /// Case-sensitive, unlike the Pascal tables: 'pass' gets an underscore from Safe and fails
  /// IsName, while 'Pass' is left unchanged.
  /// </summary>
  private static readonly HashSet<string> PYTHON = new() {
    "if", "elif", "else", "def", "return", "global", "pass",
    "and", "or", "not", "True", "False", "None",
    "for", "while", "class", "import", "from", "try", "except", "finally",
    "with", "lambda", "raise", "del", "yield", "break", "continue", "assert",
    "nonlocal", "async", "await", "in", "is"};

  #region tokenizer
  private void Read(string AText) {
    // Normalizing line endings lets the // comment and unclosed-string checks test only for '\n'.
    FText = AText.Replace("\r\n", "\n").Replace('\r', '\n');
    FTokens = new();
    FPos = 0;
    int P = 0;
    while (P < FText.Length) {
      char C = FText[P];
      int T = P;
      if (char.IsWhiteSpace(C)) ++P;
      else if (C == '/' && P + 1 < FText.Length && FText[P + 1] == '/') {
        while (P < FText.Length && FText[P] != '\n') ++P;
      }
      else if (C == '{' || (C == '(' && P + 1 < FText.Length && FText[P + 1] == '*')) {
        // Both block-comment forms are skipped up to their first closing marker; the forms do not
        // nest.
        string LEnd = C == '{' ? "}" : "*)";
        int LIndex = FText.IndexOf(LEnd, P + 1, StringComparison.Ordinal);
        if (LIndex < 0) throw new ENotSupported("Kommentar nicht abgeschlossen");
        P = LIndex + LEnd.Length;
      }
      else {
        Token LToken = new() {Start = T};
        // LFirst is true when an earlier token exists, so the first token of the text is never in
        // binary position.
        bool LFirst = FTokens.Count > 0;
        // '<' counts as a comparison operator after a value, a ')' or ']', or a name that is not a
        // keyword. In 'a < b' the '<' is an operator, while in 'if <Amount> > 0' the previous
        // token is 'if', so a field reference is tried.
        bool LBinary = LFirst && (FTokens[^1].Kind is TokenKind.tkNumber or TokenKind.tkText or TokenKind.tkField
          || (FTokens[^1].Kind == TokenKind.tkName && !Regex.IsMatch(FTokens[^1].Text, @"^(and|or|not|div|mod|if|then|else|begin|do|of|to|downto|case|while|until|repeat|in)$", RegexOptions.IgnoreCase))
          || FTokens[^1].Text == ")" || FTokens[^1].Text == "]");
        // Accepts <Name>, <Group."Field name"> and <Group.Field>, with an optional '#' before '>';
        // the group part may contain spaces, and Trim removes trailing ones.
        Match LFrx = C == '<' && !LBinary ? Regex.Match(FText[P..], @"\A<\s*([\p{L}_][\p{L}\p{Nd}_ ]*)(?:\.(?:""([^""<>\n]*)""|([\p{L}_][\p{L}\p{Nd}_]*)))?#?\s*>") : Match.Empty;
        if (LFrx.Success) {
          LToken.Kind = TokenKind.tkField;
          LToken.Text = LFrx.Groups[1].Value.Trim() + (LFrx.Groups[2].Success ? "." + LFrx.Groups[2].Value : LFrx.Groups[3].Success ? "." + LFrx.Groups[3].Value : "");
          P += LFrx.Length;
        }
        else if (char.IsLetter(C) || C == '_') {
          while (P < FText.Length && (char.IsLetterOrDigit(FText[P]) || FText[P] == '_')) ++P;
          LToken.Kind = TokenKind.tkName;
          LToken.Text = FText[T..P];
        }
        else if (char.IsAsciiDigit(C)) {
          while (P < FText.Length && char.IsAsciiDigit(FText[P])) ++P;
          // A fraction needs a digit right after the dot, so '1..5' tokenizes as 1, '..', 5 for
          // case ranges.
          if (P + 1 < FText.Length && FText[P] == '.' && char.IsAsciiDigit(FText[P + 1])) {
            ++P;
            while (P < FText.Length && char.IsAsciiDigit(FText[P])) ++P;
          }
          LToken.Kind = TokenKind.tkNumber;
          LToken.Text = FText[T..P];
        }
        else if (C == '$') {
          ++P;
          while (P < FText.Length && char.IsAsciiHexDigit(FText[P])) ++P;
          LToken.Kind = TokenKind.tkNumber;
          // A '$' with no hex digits gives an empty string, which TryParse rejects. A valid hex
          // literal is stored as decimal text, e.g. $FF becomes 255.
          if (!long.TryParse(FText[(T + 1)..P], System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out long LHex)) throw new ENotSupported("Hexzahl");
          LToken.Text = LHex.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }
        else if (C == '\'' || C == '#') {
          System.Text.StringBuilder LSB = new();
          while (P < FText.Length) {
            if (FText[P] == '\'') {
              ++P;
              while (true) {
                if (P >= FText.Length || FText[P] == '\n') throw new ENotSupported("Text nicht abgeschlossen");
                if (FText[P] != '\'') LSB.Append(FText[P++]);
                else {
                  ++P;
                  // A doubled quote inside a quoted part stands for one quote character; a single
                  // quote ends that part.
                  if (P >= FText.Length || FText[P] != '\'') break;
                  LSB.Append('\'');
                  ++P;
                }
              }
            }
            else if (FText[P] == '#' && P + 1 < FText.Length && char.IsAsciiDigit(FText[P + 1])) {
              P = ++P;
              int i = P;
              while (P < FText.Length && char.IsAsciiDigit(FText[P])) ++P;
              if (!ushort.TryParse(FText[i..P], out ushort LAscii)) throw new ENotSupported("Zeichen");
              LSB.Append((char) LAscii);
            }
            else break;
          }
          // Reached when '#' is not followed by a digit, since the loop then breaks without moving
          // P.
          if (P == T) throw new ENotSupported("Zeichen #");
          LToken.Kind = TokenKind.tkText;
          LToken.Text = LSB.ToString();
        }
        else {
          // An input character that starts no known operator stops the whole tokenization with
          // ENotSupported.
          string? LOp = Array.Find(OPERATORS, O => string.CompareOrdinal(FText, P, O, 0, O.Length) == 0);
          if (LOp == null) throw new ENotSupported($"Zeichen \"{C}\"");
          LToken.Kind = TokenKind.tkOperator;
          LToken.Text = LOp;
          P += LOp.Length;
        }
        LToken.End = P;
        FTokens.Add(LToken);
      }
    }
    // The sentinel lets Current and Next run past the last real token without a bounds check.
    FTokens.Add(new Token {Kind = TokenKind.tkEnd, Start = FText.Length, End = FText.Length});
  }

  private Token Current => FTokens[FPos];
  /// <summary>
  /// Clamps to the sentinel, so looking ahead at the end of input is allowed.
  /// </summary>
  private Token Next => FTokens[Math.Min(FPos + 1, FTokens.Count - 1)];

  /// <summary>
  /// Only names and operators can match, so a string literal such as 'begin' is never taken for a
  /// keyword.
  /// </summary>
  private static bool Same(Token AToken, string AText) =>
    (AToken.Kind == TokenKind.tkName || AToken.Kind == TokenKind.tkOperator) && AToken.Text.Equals(AText, StringComparison.OrdinalIgnoreCase);

  private bool Is(string AText) => Same(Current, AText);

  private bool Accept(string AText) {
    if (!Is(AText)) return false;
    ++FPos;
    return true;
  }

  private void Expect(string AText) {
    if (!Accept(AText)) throw new ENotSupported($"\"{AText}\" erwartet statt \"{Current.Text}\"");
  }

  private string Name() {
    if (Current.Kind != TokenKind.tkName) throw new ENotSupported("Name erwartet statt \"" + Current.Text + "\"");
    return FTokens[FPos++].Text;
  }
  #endregion
  #region declarations and routines
  private void Enter() {
    // Enter does not undo itself: callers decrement FDepth on success, and recovery paths restore
    // the value saved before the attempt.
    if (++FDepth > 80) throw new ENotSupported("zu tief verschachtelt");
  }

  public string Convert(string AText) {
    System.Text.StringBuilder LResult = new();
    try {
      Read(AText);
      // Collect must run before parsing so that routine calls, and stubs for failed routines, can
      // resolve names defined later in the text.
      Collect();
      FPos = 0;
      FLocals.Clear();
      string LBody = "";
      while (Current.Kind != TokenKind.tkEnd) {
        // Global declarations are converted in source order and FGlobals grows as they are read,
        // so a routine can only use globals declared above it.
        if (Is("var") || Is("const")) Append(LResult, Declarations(FGlobals));
        else if (Is("procedure") || Is("function")) {
          string LText = Routine();
          // Nested routines converted inside Routine are emitted before the outer routine that
          // calls them.
          foreach (string LHoist in FHoisted) Append(LResult, LHoist);
          FHoisted.Clear();
          Append(LResult, LText);
        }
        else if (Is("begin")) {
          int LBegin = FPos;
          // A failed main body comes back as comments through Safe; FAssigned is reset but not
          // used for a module-level body.
          LBody = Safe("Hauptteil", "", () => {FAssigned = new();
            Expect("begin");
            string LResult = Statements("", "end");
            return LResult.Trim() == "pass" ? "" : LResult;
          }, LBegin);
          // Anything after the main block's closing 'end' and optional '.' is not read.
          Accept(".");
          break;
        }
        else throw new ENotSupported("\"" + Current.Text + "\" außerhalb einer Prozedur");
      }
      foreach (string LCall in StartCalls) {
        if (FRoutines.TryGetValue(LCall, out var LInfo))
          LBody += LInfo.Target + "(" + string.Join(", ", Enumerable.Repeat("None", LInfo.Params)) + ")\n";
      }
      Append(LResult, LBody);
      string LValue = LResult.ToString().TrimEnd().Replace("\n", Environment.NewLine);
      // An EReportScript from this check is handled like an unsupported construct, so the whole
      // input then comes back commented.
      ReportScript.Check(LValue);
      return LValue;
    }
    catch (Exception Ex) when (Ex is ENotSupported or EReportScript) {
      Messages.Add("Skript nicht umgesetzt: " + Ex.Message);
      // Whole-script fallback: every source line is returned as a comment, with platform line
      // endings.
      return Comment(AText).Replace("\n", Environment.NewLine);
    }
  }

  /// <summary>
  /// Skips blank text; the extra '\n' before each non-first block leaves one empty line between
  /// blocks.
  /// </summary>
  private static void Append(System.Text.StringBuilder AResult, string AText) {
    if (AText.Trim() == "") return;
    if (AResult.Length > 0) AResult.Append('\n');
    AResult.Append(AText.TrimEnd()).Append('\n');
  }

  /// <summary>
  /// Prefixes every line with '# ' and trims trailing spaces, so an empty source line becomes just
  /// '#'.
  /// </summary>
  private static string Comment(string AText) => string.Join("\n", AText.Replace("\r\n", "\n").Replace('\r', '\n').TrimEnd().Split('\n').Select(L => ("# " + L).TrimEnd())) + "\n";

  /// <summary>
  /// On failure, rewinds to AStart, skips the complete routine or block, and returns ABefore (a
  /// stub, or empty for the main body) followed by the skipped source as comments.
  /// </summary>
  private string Safe(string AName, string ABefore, Func<string> AConvert, int AStart) {
    int LDepth = FDepth;
    try {
      return AConvert();
    }
    catch (ENotSupported Ex) {
      FDepth = LDepth;
      FPos = AStart;
      SkipRoutine();
      // FPos is past the skipped routine here, so FPos - 1 is its last token, normally the ';'
      // after 'end'.
      string LComment = FText[FTokens[AStart].Start..FTokens[FPos - 1].End];
      Messages.Add("Skript, " + AName + ": nicht umgesetzt (" + Ex.Message + "), steht als Kommentar im Code");
      return ABefore + Comment(LComment);
    }
  }

  /// <summary>
  /// Counts routine headers seen at block depth zero, including nested ones, and returns once that
  /// many closing 'end's have been consumed. For 'procedure A; procedure B; begin end; begin end;'
  /// it returns after the second 'end;'. Starting at 'begin', the count is zero, so the first
  /// balanced 'end' ends the skip.
  /// </summary>
  private void SkipRoutine() {
    int LDepth = 0, LRoutines = 0;
    while (Current.Kind != TokenKind.tkEnd) {
      if (LDepth == 0 && (Is("procedure") || Is("function"))) ++LRoutines;
      // 'case' and 'try' are closed by 'end' as well, so they count as block openers; 'repeat'
      // ends with 'until' and needs no count.
      if (Is("begin") || Is("case") || Is("try")) ++LDepth;
      if (Is("end")) {
        if (--LDepth <= 0) {
          ++FPos; Accept(";");
          if (--LRoutines <= 0) return;
          LDepth = 0;
          continue;
        }
      }
      ++FPos;
    }
  }

  private void Collect() {
    // Example: 'procedure P(A, B: Integer; const C: string)' counts A and B at the first ':',
    // skips the type up to ';', then counts C, for 3 parameters. const and var are not counted.
    for (int LIndex = 0; LIndex + 1 < FTokens.Count; ++LIndex)
      if ((Same(FTokens[LIndex], "procedure") || Same(FTokens[LIndex], "function")) && FTokens[LIndex + 1].Kind == TokenKind.tkName) {
        string LName = FTokens[LIndex + 1].Text;
        int LParams = 0;
        // Safe to index: the token at LIndex + 1 is a name, so it is not the sentinel, and LIndex
        // + 2 is still a valid index.
        if (Same(FTokens[LIndex + 2], "(")) {
          int LScan = LIndex + 3, LInGroup = 0;
          while (LScan < FTokens.Count && !Same(FTokens[LScan], ")")) {
            if (Same(FTokens[LScan], ":")) {
              LParams += LInGroup;
              LInGroup = 0;
              while (LScan + 1 < FTokens.Count && !Same(FTokens[LScan + 1], ";") && !Same(FTokens[LScan + 1], ")")) ++LScan;
            }
            else if (FTokens[LScan].Kind == TokenKind.tkName && !Same(FTokens[LScan], "const") && !Same(FTokens[LScan], "var")) ++LInGroup;
            ++LScan;
          }
        }
        // Later declarations with the same name, compared case-insensitively, overwrite earlier
        // ones.
        FRoutines[LName] = (Safe(LName), LParams, Same(FTokens[LIndex], "function"));
      }
  }

  /// <summary>
  /// Appends '_' to Python keywords so the output stays valid, e.g. 'pass' becomes 'pass_'.
  /// </summary>
  private static string Safe(string AName) => PYTHON.Contains(AName) ? AName + "_" : AName;

  private string Declarations(Dictionary<string, string> ATarget, string AIndent = "") {
    System.Text.StringBuilder LResult = new();
    if (Accept("const")) {
      // A const section ends at the first token that is not a name followed by '='.
      while (Current.Kind == TokenKind.tkName && Same(Next, "=")) {
        string LName = Name();
        Expect("=");
        string LValue = ParseExpression();
        ATarget[LName] = Safe(LName);
        LResult.Append(AIndent + Safe(LName) + " = " + LValue + "\n");
        Expect(";");
      }
      return LResult.ToString();
    }
    Expect("var");
    while (Current.Kind == TokenKind.tkName && (Same(Next, ",") || Same(Next, ":"))) {
      List<string> LNames = new() {Name()};
      while (Accept(",")) LNames.Add(Name());
      Expect(":");
      string LType = Name().ToLowerInvariant();
      // Only a single-word type is accepted; array types or 'string[10]' throw here.
      if (!Is(";") && !Is("=")) throw new ENotSupported("Typ " + LType);
      // An explicit '= value' wins; otherwise the type picks the default, and unlisted types such
      // as TDateTime get None. All names in one group share the same value text.
      string LValue = Accept("=") ? ParseExpression()
        : LType switch
            {"integer" or "longint" or "word" or "byte" or "real" or "cardinal" or "extended" or "currency" or "int64" or "double" or "single" => "0",
             "char" or "string" or "ansistring" or "widestring" => "\"\"",
             "boolean" => "False",
             _ => "None"};
      foreach (string LName in LNames) {
        ATarget[LName] = Safe(LName);
        LResult.Append(AIndent + Safe(LName) + " = " + LValue + "\n");
      }
      Expect(";");
    }
    return LResult.ToString();
  }

  private string Routine() {
    // LIndex is where Safe rewinds on failure; the stub from StubFor then stands in front of the
    // commented source, so calls to the routine still work.
    int LIndex = FPos;
    bool Function = Is("function");
    var (N, Target) = (FTokens[FPos + 1].Text, Safe(FTokens[FPos + 1].Text));
    return Safe(N, StubFor(N), () => {FPos += 2;
      List<string> LParams = new();
      FLocals = new(StringComparer.OrdinalIgnoreCase);
      FAssigned = new();
      if (Accept("(")) {
        while (!Is(")")) {
          if (Accept("var")) throw new ENotSupported("var-Parameter");
          Accept("const");
          do {
            string LParamName = Name();
            // A Sender parameter is renamed to lowercase 'sender', matching the name StubFor uses
            // for single-parameter stubs.
            string LParam = LParamName.Equals("Sender", StringComparison.OrdinalIgnoreCase) ? "sender" : Safe(LParamName);
            FLocals[LParamName] = LParam;
            LParams.Add(LParam);
          } while (Accept(","));
          Expect(":");
          Name();
          // The parameter list ends at the first group not followed by ';', and ')' must come
          // next.
          if (!Accept(";")) break;
        }
        Expect(")");
      }
      if (Function) {
        Expect(":");
        Name();
      }
      Expect(";");
      FFunction = Function ? N : "";
      FResultName = Function ? "result" : "";
      // Functions start with 'result = None' so that the trailing 'return result' and every
      // converted 'exit' have a value to return.
      string LScope = Function ? "    result = None\n" : "";
      while (Is("var") || Is("const") || Is("procedure") || Is("function"))
        if (Is("var") || Is("const")) LScope += Declarations(FLocals, "    ");
        else {
          var LLocalBefore = FLocals;
          var LAssignedBefore = FAssigned;
          string LInnerBefore = FFunction;
          string LText = Routine();
          // A nested routine that came back with comment lines fails the enclosing routine, which
          // is then replaced by its own stub and commented.
          if (LText.Contains("\n# ") || LText.StartsWith("#", StringComparison.Ordinal)) throw new ENotSupported("innere Prozedur");
          FHoisted.Add(LText);
          // Restores the outer routine's scope, which the nested Routine call replaced and then
          // cleared.
          FLocals = LLocalBefore;
          FAssigned = LAssignedBefore;
          FFunction = LInnerBefore;
          FResultName = Function ? "result" : "";
        }
      Expect("begin");
      string LBody = Statements("    ", "end");
      Accept(";");
      FFunction = "";
      // Lists, sorted, the assigned names that are globals and not shadowed by a local of the same
      // output name; these get a 'global' line so assignments reach the module variable.
      List<string> LGlobals = FAssigned.Where(A => FGlobals.ContainsValue(A) && !FLocals.ContainsValue(A)).OrderBy(A => A).ToList();
      if (LGlobals.Count > 0) LScope = "    global " + string.Join(", ", LGlobals) + "\n" + LScope;
      if (Function) LBody += "    return result\n";
      // When declaration lines already form the body of the def, a lone 'pass' is dropped.
      if (LScope != "" && LBody.Trim() == "pass") LBody = "";
      // Cleared so top-level code after this routine sees no locals.
      FLocals = new(StringComparer.OrdinalIgnoreCase);
      return "def " + Target + "(" + string.Join(", ", LParams) + "):\n" + LScope + LBody;
    }, LIndex);
  }

  private string StubFor(string AName) {
    var LInfo = FRoutines[AName];
    // Parameters are named from the count found by Collect: one parameter gives 'sender', three
    // give 'p1, p2, p3'.
    return "def " + LInfo.Target + "(" + string.Join(", ", Enumerable.Range(1, LInfo.Params).Select(i => LInfo.Params == 1 ? "sender" : "p" + i)) + "):\n    pass\n";
  }

  /// <summary>
  /// AEnd may list alternatives separated by '|', as 'except|finally' does.
  /// </summary>
  private bool IsEnd(string AEnd) => AEnd.Split('|').Any(Is);

  /// <summary>
  /// Consumes the end keyword itself, so a caller can look at FTokens[FPos - 1] to see which
  /// alternative ended the list. Empty statements (bare ';') are skipped, and a list with no
  /// statements returns one 'pass'.
  /// </summary>
  private string Statements(string AIndent, string AEnd) {
    System.Text.StringBuilder LResult = new();
    while (!IsEnd(AEnd)) {
      if (Current.Kind == TokenKind.tkEnd) throw new ENotSupported("\"" + AEnd + "\" fehlt");
      if (!Accept(";")) {
        LResult.Append(SafeStatement(AIndent, AEnd));
        // Pascal allows the last statement before the end keyword to have no ';'.
        if (!IsEnd(AEnd)) Expect(";");
      }
    }
    ++FPos;
    return LResult.Length != 0 ? LResult.ToString() : AIndent + "pass\n";
  }

  /// <summary>
  /// Per-statement recovery: a failing statement becomes indented comment lines plus 'pass', so the
  /// block around it still converts.
  /// </summary>
  private string SafeStatement(string AIndent, string AEnd) {
    int LStart = FPos, LDepth = FDepth;
    try {
      return Statement(AIndent);
    }
    catch (ENotSupported Ex) {
      FDepth = LDepth;
      FPos = LStart;
      SkipStatement(AEnd);
      // Math.Max covers the case where SkipStatement did not move, which would make FPos - 1 point
      // before LStart.
      string LComment = FText[FTokens[LStart].Start..FTokens[Math.Max(LStart, FPos - 1)].End];
      Messages.Add("Skript: Anweisung nicht umgesetzt (" + Ex.Message + "), steht als Kommentar: " + LComment.Split('\n')[0].Trim());
      return string.Concat(LComment.Replace("\r", "").Split('\n').Select(L => AIndent + ("# " + L.Trim()).TrimEnd() + "\n"))
        + AIndent + "pass\n";
    }
  }

  /// <summary>
  /// Stops at a ';', at the end keyword or at 'except'/'finally' of the enclosing list, all at
  /// depth zero, without consuming it. An 'end' or 'until' at depth zero belongs to the enclosing
  /// block and also stops it.
  /// </summary>
  private void SkipStatement(string AEnd) {
    int LDepth = 0;
    while (Current.Kind != TokenKind.tkEnd) {
      if (Is("begin") || Is("case") || Is("try") || Is("repeat")) ++LDepth;
      else if (Is("end") || Is("until")) {
        if (LDepth == 0) return;
        --LDepth;
        // After the 'until' of a nested repeat its condition is skipped token by token, so its
        // operators are not mistaken for a statement boundary.
        if (Same(Current, "until")) {++FPos; while (Current.Kind != TokenKind.tkEnd && !Is(";") && !Is("end") && !IsEnd(AEnd)) ++FPos; continue;}
      }
      else if (LDepth == 0 && (Is(";") || IsEnd(AEnd) || Is("except") || Is("finally"))) return;
      ++FPos;
    }
  }
  #endregion
  #region statements
  private string Statement(string AIndent) {
    Enter();
    string LResult = StatementCore(AIndent);
    --FDepth;
    return LResult;
  }

  /// <summary>
  /// Tries the forms in a fixed order: compound block, if, loops and other keywords, exit, reserved
  /// words, inc/dec, assignment to a variable, routine call, object statement, and finally
  /// assignment to an object property.
  /// </summary>
  private string StatementCore(string AIndent) {
    if (Accept("begin")) return Statements(AIndent, "end");
    if (Accept("if")) {
      string LCondition = ParseExpression();
      Expect("then");
      string LResult = AIndent + "if " + LCondition + ":\n" + Branch(AIndent + "    ");
      // Each 'else if' is flattened into an 'elif' at the same indent instead of nesting a new if
      // inside an else.
      while (Is("else")) {
        ++FPos;
        if (!Is("if")) return LResult + AIndent + "else:\n" + Branch(AIndent + "    ");
        ++FPos;
        LCondition = ParseExpression();
        Expect("then");
        LResult += AIndent + "elif " + LCondition + ":\n" + Branch(AIndent + "    ");
      }
      return LResult;
    }
    if (Current.Kind != TokenKind.tkName) throw new ENotSupported("\"" + Current.Text + "\"");
    string LWordL = Current.Text.ToLowerInvariant();
    string? LLoop = LoopStatement(AIndent, LWordL);
    if (LLoop != null) return LLoop;
    if (LWordL == "exit") {
      ++FPos;
      // exit is converted inside a function or inside a routine that has parameters or locals; in
      // the main body, and in a procedure with neither, FLocals is empty and exit throws.
      if (FFunction == "" && FLocals.Count == 0) throw new ENotSupported("exit");
      return AIndent + (FFunction != "" ? "return result\n" : "return\n");
    }
    if (RESERVED.Contains(LWordL)) throw new ENotSupported(LWordL);
    if (LWordL == "inc" || LWordL == "dec") {
      ++FPos; Expect("(");
      // inc(X) adds 1 and inc(X, N) adds N; X must be a declared variable.
      string LInt = Variable(Name());
      string LValue = Accept(",") ? ParseExpression() : "1";
      Expect(")");
      FAssigned.Add(LInt);
      return AIndent + LInt + (LWordL == "inc" ? " += " : " -= ") + LValue + "\n";
    }
    if (Same(Next, ":=")) {
      string LName = Name();
      ++FPos;
      // Inside a function, an assignment to the function's own name or to Result writes 'result'.
      if (FFunction != "" && (LName.Equals(FFunction, StringComparison.OrdinalIgnoreCase) || LName.Equals("Result", StringComparison.OrdinalIgnoreCase)))
        return AIndent + "result = " + ParseExpression() + "\n";
      string LTarget = Variable(LName);
      FAssigned.Add(LTarget);
      return AIndent + LTarget + " = " + ParseExpression() + "\n";
    }
    // A routine name followed by '.' is left to the object handling below.
    if (FRoutines.TryGetValue(Current.Text, out var LRoutine) && !Same(Next, ".")) {
      ++FPos;
      string LArgs = "";
      if (Accept("(")) LArgs = ArgumentList();
      return AIndent + LRoutine.Target + "(" + LArgs + ")\n";
    }
    string? LStatement = ObjectStatement(AIndent);
    if (LStatement != null) return LStatement;
    // Only property assignment remains: an owner, a dotted property path and ':='; a call such as
    // X.Show throws here.
    var (LOwner, LElement) = Object();
    string LPath = PropertyPath();
    if (!Accept(":=")) throw new ENotSupported("Aufruf " + LPath);
    return Assign(AIndent, LOwner, LElement, LPath);
  }

  private string? LoopStatement(string AIndent, string AWord) {
    string LIndent = AIndent + "    ";
    switch (AWord) {
      case "break" or "continue":
        ++FPos;
        return AIndent + AWord + "\n";
      case "for": {
        ++FPos;
        string LIndex = Variable(Name());
        FAssigned.Add(LIndex);
        Expect(":=");
        string LText = ParseExpression();
        bool LDown = Accept("downto");
        if (!LDown) Expect("to");
        string LLast = ParseExpression();
        Expect("do");
        // Pascal bounds are inclusive and Python's range stop is exclusive, so Plus moves the last
        // value one step: '0 to Count - 1' gives range(0, Count), and '10 downto 1' gives
        // range(10, 0, -1).
        string LRange = LDown ? $"range({LText}, {Plus(LLast, -1)}, -1)" : $"range({LText}, {Plus(LLast, 1)})";
        return AIndent + "for " + LIndex + " in " + LRange + ":\n" + Branch(LIndent);
      }
      case "while": {
        ++FPos;
        string LCondition = ParseExpression();
        Expect("do");
        return AIndent + "while " + LCondition + ":\n" + Branch(LIndent);
      }
      case "repeat": {
        ++FPos;
        string LBody = Statements(LIndent, "until");
        string LCondition = ParseExpression();
        // The body runs before the test, and the loop breaks once the until condition is true,
        // matching repeat semantics.
        return AIndent + "while True:\n" + (LBody.Trim() == "pass" ? "" : LBody) + LIndent + "if " + LCondition + ":\n" + LIndent + "    break\n";
      }
      case "case":
        return CaseStatement(AIndent);
      case "try": {
        ++FPos;
        string LBody = Statements(LIndent, "except|finally");
        // Statements consumed the end keyword, so the previous token shows whether 'finally' or
        // 'except' ended the try part.
        if (Same(FTokens[FPos - 1], "finally")) {
          string LFinally = Statements(AIndent, "end");
          Messages.Add("Skript: try/finally ist jetzt eine einfache Folge");
          // The try part is un-indented and followed by the finally part, so the cleanup no longer
          // runs when the try part raises.
          return (LBody.Trim() == "pass" ? "" : Unindent(LBody, AIndent)) + (LFinally.Trim() == "pass" ? "" : LFinally);
        }
        // Only a bare 'except' block is converted; typed 'on E: … do' handlers throw.
        if (Is("on")) throw new ENotSupported("except on");
        string LRescue = Statements(LIndent, "end");
        return AIndent + "try:\n" + LBody + AIndent + "except:\n" + LRescue;
      }
      // Dialog and Application calls are dropped whole; the skipped source text goes into Messages
      // and 'pass' takes its place.
      case "messagedlg" or "showmessage" or "application": {
        int LStart = FPos;
        SkipStatement("end");
        Messages.Add("Skript: Meldung entfällt (" + FText[FTokens[LStart].Start..FTokens[FPos - 1].End].Trim() + ")");
        return AIndent + "pass\n";
      }
      default:
        return null;
    }
  }

  /// <summary>
  /// Removes one level of four spaces from lines deeper than AIndent and drops empty lines.
  /// </summary>
  private static string Unindent(string ABody, string AIndent) =>
    string.Concat(ABody.Split('\n').Where(L => L != "").Select(L => (L.StartsWith(AIndent + "    ", StringComparison.Ordinal) ? AIndent + L[(AIndent.Length + 4)..] : L) + "\n"));

  /// <summary>
  /// Shifts a loop bound by AValue: a literal is computed ('10' with +1 gives '11'), 'X - 1' with
  /// +1 goes back to 'X', and anything else gets ' + 1' or ' - 1' appended.
  /// </summary>
  private static string Plus(string AExpression, int AValue) {
    if (long.TryParse(AExpression, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out long LConstant))
      return (LConstant + AValue).ToString(System.Globalization.CultureInfo.InvariantCulture);
    Match LRange = Regex.Match(AExpression, @"^(.*) - 1$");
    if (AValue == 1 && LRange.Success) return LRange.Groups[1].Value;
    return AExpression + (AValue > 0 ? " + " : " - ") + Math.Abs(AValue).ToString(System.Globalization.CultureInfo.InvariantCulture);
  }

  /// <summary>
  /// Each label list becomes one if/elif test; the selector text is repeated in every comparison,
  /// so it is evaluated once per test.
  /// </summary>
  private string CaseStatement(string AIndent) {
    ++FPos;
    string LSelector = ParseExpression();
    Expect("of");
    System.Text.StringBuilder LResult = new();
    bool LFirst = true;
    while (!Is("end") && !Is("else")) {
      if (Accept(";")) continue;
      List<string> LParts = new();
      do {
        // ParseSum rather than ParseExpression keeps the label from taking part in a comparison;
        // '1..5' becomes '(1 <= sel <= 5)' and commas join with 'or'.
        string LFrom = ParseSum();
        if (Accept(".."))
          LParts.Add("(" + LFrom + " <= " + LSelector + " <= " + ParseSum() + ")");
        else LParts.Add(LSelector + " == " + LFrom);
      } while (Accept(","));
      Expect(":");
      LResult.Append(AIndent + (LFirst ? "if " : "elif ") + string.Join(" or ", LParts) + ":\n");
      LResult.Append(Is(";") || Is("end") || Is("else") ? AIndent + "    pass\n" : Statement(AIndent + "    "));
      LFirst = false;
      if (!Is("end") && !Is("else")) Expect(";");
    }
    if (Accept("else")) {
      string LElse = Statements(AIndent + "    ", "end");
      // With an else part but no labels, the else statements are returned un-indented as plain
      // code.
      if (LFirst) return Unindent(LElse, AIndent);
      LResult.Append(AIndent + "else:\n" + LElse);
    }
    else Expect("end");
    return LFirst ? AIndent + "pass\n" : LResult.ToString();
  }
  #endregion
  #region reports, dialogs, values
  /// <summary>
  /// An input is a parameter (null element) that also has an entry in Inputs.
  /// </summary>
  private bool IsInput(string AName) => FNames != null && FNames.TryGetValue(AName, out var LElement) && LElement == null && Inputs.ContainsKey(AName);

  private bool IsParameter(string AName) => FNames != null && FNames.TryGetValue(AName, out var LElement) && LElement == null;

  private ReportDataSet? DataSetOf(string AName) =>
    FNames != null && FNames.TryGetValue(AName, out var LElement) ? LElement as ReportDataSet : null;

  private string? Index() {
    if (Accept("(")) {string LText = ParseExpression(); Expect(")"); return LText;}
    if (Accept("[")) {string LText = ParseExpression(); Expect("]"); return LText;}
    return null;
  }

  private void Parens() {if (Accept("(")) Expect(")");}

  /// <summary>
  /// The name must be a literal string naming a known parameter, and it must also be a valid output
  /// identifier.
  /// </summary>
  private string ParameterName(string AOpen, string AClose) {
    Expect(AOpen);
    if (Current.Kind != TokenKind.tkText) throw new ENotSupported("Name ist kein fester Text");
    string LName = FTokens[FPos++].Text;
    Expect(AClose);
    if (!IsParameter(LName) || !IsName(LName)) throw new ENotSupported("Parameter \"" + LName + "\" gibt es nicht");
    return LName;
  }

  /// <summary>
  /// Handles the object-member statements it knows and otherwise resets FPos to LStart and returns
  /// null, so StatementCore can try property assignment.
  /// </summary>
  private string? ObjectStatement(string AIndent) {
    if (FNames == null) return null;
    int LStart = FPos;
    string LOwner = Current.Text;
    // Report.Variables['X'] := v becomes 'X.Value = v'.
    if (LOwner.Equals("Report", StringComparison.OrdinalIgnoreCase) && Same(Next, ".")) {
      FPos += 2;
      if (!Accept("Variables")) throw new ENotSupported("Report." + Current.Text);
      string LVariable = ParameterName("[", "]");
      Expect(":=");
      return AIndent + LVariable + ".Value = " + ParseExpression() + "\n";
    }
    if (IsInput(LOwner) && Same(Next, ".")) {
      FPos += 2;
      string LMember = Name().ToLowerInvariant();
      if (LMember == "items") {
        Expect(".");
        string LAction = Name().ToLowerInvariant();
        if (LAction == "add") {Expect("("); string LText = ParseExpression(); Expect(")"); return AIndent + LOwner + ".Add(" + LText + ")\n";}
        if (LAction == "clear") {Parens(); return AIndent + LOwner + ".Clear()\n";}
        throw new ENotSupported("Items." + LAction);
      }
      if (LMember == "checked") {
        string? LIndex = Index();
        Expect(":=");
        string LValue = ParseExpression();
        // Without an index, Checked sets Value; with an index, it calls Check(index, value).
        return LIndex == null ? AIndent + LOwner + ".Value = " + LValue + "\n" : AIndent + LOwner + ".Check(" + LIndex + ", " + LValue + ")\n";
      }
      Expect(":=");
      if (LMember == "time") {
        if (!Accept("EncodeTime")) throw new ENotSupported("Uhrzeit ohne EncodeTime");
        Expect("("); string LH = ParseExpression(); Expect(","); string LM = ParseExpression(); Expect(","); string LS = ParseExpression();
        if (Accept(",")) ParseExpression();
        Expect(")");
        // Keeps the date part and adds the time as a fraction of a day: EncodeTime(12, 0, 0) adds
        // 43200 / 86400 = 0.5. A fourth argument is parsed and dropped.
        return AIndent + LOwner + ".Value = date(year(" + LOwner + ".Value), month(" + LOwner + ".Value), day(" + LOwner + ".Value)) + ((" + LH + ") * 3600 + (" + LM + ") * 60 + (" + LS + ")) / 86400\n";
      }
      return AIndent + LOwner + "." + InputMember(LMember) + " = " + ParseExpression() + "\n";
    }
    if (FNames.TryGetValue(LOwner, out var LElement) && LElement is ReportImage && Same(Next, ".")) {
      int LSave = FPos;
      FPos += 2;
      string LImage = Name();
      if (ReportUtils.SameText(LImage, "Picture") && Accept("."))
        LImage = Name();
      // Members other than LoadFromFile rewind to LSave; the image is not a data set, so the
      // method then rewinds to LStart and returns null.
      if (!ReportUtils.SameText(LImage, "LoadFromFile")) FPos = LSave;
      else {
      Expect("(");
      string LText = ParseExpression();
      Expect(")");
      return AIndent + LElement.Name + ".LoadFromFile(" + LText + ")\n";
    }}
    var LData = DataSetOf(LOwner);
    if (LData != null && Same(Next, ".")) {
      FPos += 2;
      string LMethod = Name().ToLowerInvariant();
      switch (LMethod) {
        case "open" or "first" or "next" or "close" or "refresh": {
          Parens();
          // The lowercased method name gets its first letter capitalized, e.g. 'next' becomes
          // 'Next()'.
          return AIndent + LData.Name + "." + char.ToUpperInvariant(LMethod[0]) + LMethod[1..] + "()\n";
        }
        case "sql": {
          Expect(".");
          string LSql = Name().ToLowerInvariant();
          // SQL members are only converted for ReportQuery data sets.
          if (LData is not ReportQuery) throw new ENotSupported("SQL einer Memory-Tabelle");
          switch (LSql) {
            case "text":
              Expect(":=");
              return AIndent + LData.Name + ".SQL = " + ParseExpression() + "\n";
            case "add":
              Expect("(");
              string LText = ParseExpression();
              Expect(")");
              // SQL.Add appends a newline and the new text to the existing SQL.
              return AIndent + LData.Name + ".SQL = " + LData.Name + ".SQL + \"\\n\" + " + LText + "\n";
            case "clear":
              Parens();
              return AIndent + LData.Name + ".SQL = \"\"\n";
            default:
              throw new ENotSupported("SQL." + LSql);
          }
        }
        case "parambyname": {
          // ParamByName('X').Value := v becomes 'X.Value = v'; the member name after the '.' is
          // not checked.
          string LName = ParameterName("(", ")");
          Expect(".");
          Name();
          Expect(":=");
          return AIndent + LName + ".Value = " + ParseExpression() + "\n";
        }
      }
      throw new ENotSupported(LOwner + "." + LMethod);
    }
    FPos = LStart;
    return null;
  }

  /// <summary>
  /// Text, Date, KeyValue, Checked and Value all map to the single Value member.
  /// </summary>
  private static string InputMember(string AMember) => AMember switch {
    "text" or "date" or "keyvalue" or "checked" or "value" => "Value",
    "itemindex" => "ItemIndex",
    "enabled" => "Enabled",
    "visible" => "Visible",
    "caption" => "Caption",
    _ => throw new ENotSupported("Eigenschaft " + AMember + " einer Eingabe")};

  /// <summary>
  /// Read counterpart of ObjectStatement. It returns null without moving FPos when the current name
  /// is no known object, so ParseName can go on.
  /// </summary>
  private string? ObjectExpression() {
    if (FNames == null) return null;
    string LOwner = Current.Text;
    if (LOwner.Equals("Report", StringComparison.OrdinalIgnoreCase) && Same(Next, ".")) {
      FPos += 2;
      if (!Accept("Variables")) throw new ENotSupported("Report." + Current.Text);
      return ParameterName("[", "]");
    }
    if (IsInput(LOwner) && Same(Next, ".")) {
      FPos += 2;
      string LMember = Name().ToLowerInvariant();
      if (LMember == "items") {
        // Items[i] reads one entry as Item(i); Items.Count and Items.Add are the other accepted
        // members.
        if (Is("[")) return LOwner + ".Item(" + Index() + ")";
        Expect(".");
        string LAction = Name().ToLowerInvariant();
        if (LAction == "count") return LOwner + ".Count";
        if (LAction == "add") {Expect("("); string LText = ParseExpression(); Expect(")"); return LOwner + ".Add(" + LText + ")";}
        throw new ENotSupported("Items." + LAction);
      }
      if (LMember == "checked") {
        string? LIndex = Index();
        return LIndex == null ? LOwner + ".Value" : LOwner + ".Checked(" + LIndex + ")";
      }
      return LOwner + "." + InputMember(LMember);
    }
    var LData = DataSetOf(LOwner);
    if (LData != null && Same(Next, ".")) {
      FPos += 2;
      string LMember = Name().ToLowerInvariant();
      switch (LMember) {
        case "eof":
          return LData.Name + ".Eof";
        case "recordcount":
          return LData.Name + ".RecordCount";
        case "active":
          return LData.Name + ".Active";
        case "sql":
          Expect(".");
          if (!Accept("Text")) throw new ENotSupported("SQL." + Current.Text);
          return LData.Name + ".SQL";
        case "fieldbyname":
          Expect("(");
          if (Current.Kind != TokenKind.tkText) throw new ENotSupported("Feldname ist kein fester Text");
          string LName = FTokens[FPos++].Text;
          Expect(")");
          // A trailing accessor such as .AsString is consumed and ignored.
          if (Accept(".")) Name();
          FHasData = true;
          // The field becomes 'Set.Field' when it is a valid identifier and otherwise the
          // 'field("Set", "Field")' form.
          return IsName(LName) ? LData.Name + "." + LName : "field(" + Quote(LData.Name) + ", " + Quote(LName) + ")";
        default:
          throw new ENotSupported(LOwner + "." + LMember);
      }
    }
    return null;
  }

  /// <summary>
  /// An empty branch (the next token is 'else' or ';') becomes 'pass'.
  /// </summary>
  private string Branch(string AIndent) => Is("else") || Is(";") ? AIndent + "pass\n" : Statement(AIndent);

  private string Variable(string AName) {
    if (FLocals.TryGetValue(AName, out string? LIndex) || FGlobals.TryGetValue(AName, out LIndex)) return LIndex;
    throw new ENotSupported("unbekannte Variable \"" + AName + "\"");
  }

  private (string, ReportElement?) Object() {
    string LOwner = Name();
    // Type casts whose name starts with Tfrx are unwrapped, so TfrxMemoView(Memo1).Text resolves
    // to Memo1, recursively.
    if (LOwner.StartsWith("Tfrx", StringComparison.OrdinalIgnoreCase) && Accept("(")) {
      var LResult = Object();
      Expect(")");
      return LResult;
    }
    // A local variable used as an owner yields its output name with no element, so Property maps
    // its path without element-specific cases.
    if (FLocals.TryGetValue(LOwner, out string? LIndex)) return (LIndex, null);
    ReportElement? LElement = null;
    if (FNames != null && FNames.TryGetValue(LOwner, out LElement) && LElement != null)
      return (LElement.Name, LElement);
    throw new ENotSupported("unbekanntes Objekt \"" + LOwner + "\"");
  }

  private string PropertyPath() {
    string LPath = "";
    while (Accept(".")) LPath += (LPath == "" ? "" : ".") + Name().ToLowerInvariant();
    if (LPath == "") throw new ENotSupported("Objekt ohne Eigenschaft");
    return LPath;
  }

  private static string Property(string APath, ReportElement? AElement) {
    // Shapes use Line* names for frame colour and width; a Scancode element's text maps to Value
    // instead of Text.
    bool LLine = AElement is ReportShape;
    return APath switch {
      "visible" => "Visible",
      "left" => "Left",
      "top" => "Top",
      "width" => "Width",
      "height" => "Height",
      "text" or "memo.text" or "lines.text" => AElement is ReportScancode ? "Value" : "Text",
      "font.color" => "Color",
      "font.size" => "FontSize",
      "font.name" => "FontName",
      "color" or "fill.backcolor" => "Fill",
      "frame.color" => LLine ? "LineColor" : "FrameColor",
      "frame.width" => LLine ? "LineWidth" : "FrameWidth",
      "halign" => "Align",
      "valign" => "VAlign",
      "wordwrap" => "WordWrap",
      "name" => "Name",
      "font.style" => "Style",
      _ => throw new ENotSupported("Eigenschaft " + APath)};
  }

  /// <summary>
  /// Members whose values are scaled by the 25.4 / 96 factor when written and by its inverse when
  /// read.
  /// </summary>
  private static bool IsSize(string AProperty) => AProperty is "Left" or "Top" or "Width" or "Height" or "FrameWidth" or "LineWidth";

  private string Assign(string AIndent, string AOwner, ReportElement? AElement, string APath) {
    string LProperty = Property(APath, AElement);
    // Bands accept only Visible, and pages accept no property.
    if (AElement is ReportBand && LProperty != "Visible")
      throw new ENotSupported(APath + " eines Bandes");
    if (AElement is ReportPage)
      throw new ENotSupported(APath + " einer Seite");
    string LPrefix = AIndent + AOwner + "." + LProperty + " = ";
    if (LProperty == "Name")
      throw new ENotSupported("Name ändern");
    if (LProperty == "Style") {
      Expect("[");
      HashSet<string> LStyle = new(StringComparer.OrdinalIgnoreCase);
      while (!Is("]")) {
        LStyle.Add(Name());
        if (!Accept(",")) break;
      }
      Expect("]");
      if (LStyle.Contains("fsStrikeOut"))
        Messages.Add("Skript: fsStrikeOut bei " + AOwner + " gibt es nicht");
      // A style set expands into three boolean assignments, Bold, Italic and Underline;
      // fsStrikeOut has no target and only adds a message.
      return string.Concat(new (string, string)[] {("Bold", "fsBold"), ("Italic", "fsItalic"), ("Underline", "fsUnderline")}
        .Select(S => AIndent + AOwner + "." + S.Item1 + " = " + (LStyle.Contains(S.Item2) ? "True" : "False") + "\n"));
    }
    if (LProperty == "Align" || LProperty == "VAlign") {
      string LValue = Name().ToLowerInvariant() switch {
        "haleft" or "hablock" => "left",
        "hacenter" => "center",
        "haright" => "right",
        "vatop" => "top",
        "vacenter" => "middle",
        "vabottom" => "bottom",
        _ => throw new ENotSupported("Ausrichtung")};
      return LPrefix + "\"" + LValue + "\"\n";
    }
    if (LProperty == "Color" || LProperty == "Fill" || LProperty == "FrameColor" || LProperty == "LineColor")
      return LPrefix + ColorExpression() + "\n";
    string LSubject = ParseExpression();
    // Sizes are scaled: Width := 96 gives round((96) * 25.4 / 96, 2), which is 25.4.
    return IsSize(LProperty) ? LPrefix + "round((" + LSubject + ") * 25.4 / 96, 2)\n" : LPrefix + LSubject + "\n";
  }

  private string ColorExpression() {
    if (Current.Kind == TokenKind.tkNumber) {
      if (!long.TryParse(FTokens[FPos++].Text, out long LNumber) || LNumber > 0xFFFFFF) throw new ENotSupported("Farbe");
      // The integer is read with red in the low byte, so 255 ($0000FF) gives "#FF0000" and 65280
      // gives "#00FF00". Values above $FFFFFF throw.
      return $"\"#{LNumber & 0xFF:X2}{(LNumber >> 8) & 0xFF:X2}{(LNumber >> 16) & 0xFF:X2}\"";
    }
    if (Current.Kind == TokenKind.tkName && COLORS.TryGetValue(Current.Text, out string? LColor)) {
      ++FPos;
      return "\"" + LColor + "\"";
    }
    // A variable holding a colour is passed through unchanged.
    if (Current.Kind == TokenKind.tkName && (FLocals.ContainsKey(Current.Text) || FGlobals.ContainsKey(Current.Text)) && !Same(Next, "."))
      return Variable(FTokens[FPos++].Text);
    // IIF with colours recurses so that both branches can use colour constants.
    if (Is("IIF")) {
      ++FPos;
      Expect("(");
      string LCondition = ParseExpression();
      Expect(",");
      string LTrue = ColorExpression();
      Expect(",");
      string LFalse = ColorExpression();
      Expect(")");
      return $"iif({LCondition}, {LTrue}, {LFalse})";
    }
    throw new ENotSupported("Farbe \"" + Current.Text + "\"");
  }
  #endregion

  #region expressions
  /// <summary>
  /// At most one comparison per expression, since Python would read 'a &lt; b &lt; c' as a chain;
  /// in, is, as and xor are rejected.
  /// </summary>
  private string ParseExpression() {
    Enter();
    string L = ParseSum();
    if (Current.Kind == TokenKind.tkOperator && (Current.Text == "=" || Current.Text == "<>" || Current.Text == "<" || Current.Text == ">" || Current.Text == "<=" || Current.Text == ">=")) {
      string LOp = FTokens[FPos++].Text;
      L += " " + (LOp == "=" ? "==" : LOp == "<>" ? "!=" : LOp) + " " + ParseSum();
      if (Current.Kind == TokenKind.tkOperator && (Current.Text == "=" || Current.Text == "<>" || Current.Text == "<" || Current.Text == ">" || Current.Text == "<=" || Current.Text == ">=")) throw new ENotSupported("Vergleichskette");
    }
    if (Is("in") || Is("is") || Is("as") || Is("xor")) throw new ENotSupported(Current.Text);
    --FDepth;
    return L;
  }

  private string ParseSum() {
    string L = ParseProduct();
    while (Is("+") || Is("-") || Is("or")) {
      bool LOr = Is("or");
      string LOp = LOr ? "or" : Current.Text;
      ++FPos;
      string LHigh = ParseProduct();
      // 'or' is parenthesized because it binds like '+' in Pascal but more loosely than
      // comparisons in Python: 'a or b = c' becomes '(a or b) == c'.
      L = LOr ? "(" + L + " or " + LHigh + ")" : L + " " + LOp + " " + LHigh;
    }
    return L;
  }

  private string ParseProduct() {
    string L = ParseFactor();
    while (Is("*") || Is("/") || Is("div") || Is("mod") || Is("and")) {
      string LOp = Current.Text.ToLowerInvariant();
      ++FPos;
      string LHigh = ParseFactor();
      // 'div' becomes int(a / b), 'mod' becomes '%', and 'and' is parenthesized for the same
      // reason as 'or'.
      L = LOp switch {"and" => "(" + L + " and " + LHigh + ")", "div" => "int(" + L + " / " + LHigh + ")", "mod" => L + " % " + LHigh, _ => L + " " + LOp + " " + LHigh};
    }
    return L;
  }

  private string ParseFactor() {
    // The finally block undoes this Enter on success and on exceptions, unlike Statement and
    // ParseExpression.
    Enter();
    try {
      Token LToken = Current;
      switch (LToken.Kind) {
        case TokenKind.tkNumber:
          ++FPos;
          return LToken.Text;
        case TokenKind.tkText:
          ++FPos;
          return Quote(LToken.Text);
        case TokenKind.tkField:
          ++FPos;
          return Field(LToken.Text);
        default:
          if (Accept("(")) {string LText = ParseExpression(); Expect(")"); return "(" + LText + ")";}
          if (Accept("-")) return "-" + ParseFactor();
          if (Accept("+")) return ParseFactor();
          // 'not' is parenthesized so it applies only to its factor, as in Pascal, and not to a
          // whole comparison.
          if (Accept("not")) return "(not " + ParseFactor() + ")";
          if (LToken.Kind != TokenKind.tkName) throw new ENotSupported("\"" + LToken.Text + "\"");
          return ParseName();
      }
    }
    finally {--FDepth;}
  }

  /// <summary>
  /// Escapes backslash and double quote first, then writes CR, LF and tab as escape sequences, so
  /// the literal stays on one line.
  /// </summary>
  private static string Quote(string AText) => "\"" + AText.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\r\n", "\\n").Replace("\r", "\\n").Replace("\n", "\\n").Replace("\t", "\\t") + "\"";

  private string Field(string AText) {
    FHasData = true;
    int LSplit = AText.IndexOf('.');
    if (LSplit >= 0) {
      string LGroup = AText[..LSplit].Trim();
      string LName = AText[(LSplit + 1)..];
      if (LName == "") throw new ENotSupported("Feld ohne Namen");
      // The group is first mapped through FDataSet when one is set, e.g. a band or data-set name
      // to its output name.
      if (FDataSet != null) LGroup = FDataSet(LGroup);
      // Identifier parts give 'Group.Name'; otherwise the 'field("Group", "Name")' form keeps
      // spaces and keywords usable.
      return IsName(LGroup) && IsName(LName) ? LGroup + "." + LName : "field(" + Quote(LGroup) + ", " + Quote(LName) + ")";
    }
    // Page, Date and Time become calls; a trailing '#' is ignored for this check.
    switch (AText.TrimEnd('#').ToLowerInvariant()) {
      case "page": return "page()";
      case "date": return "date()";
      case "time": return "time()";
    }
    if (Regex.IsMatch(AText, "^(TotalPages|Line|Row|CopyName)$", RegexOptions.IgnoreCase))
      throw new ENotSupported("<" + AText + ">");
    // A valid identifier is returned as a bare name; otherwise the 'field("…")' form is used.
    return IsName(AText) ? AText : "field(" + Quote(AText) + ")";
  }

  /// <summary>
  /// Letters or '_' first, then letters, digits or '_', and not a Python keyword.
  /// </summary>
  private static bool IsName(string AText) => Regex.IsMatch(AText, @"^[\p{L}_][\p{L}\p{Nd}_]*$") && !PYTHON.Contains(AText);

  private string ArgumentList() {
    List<string> LResult = new();
    while (!Is(")")) {
      LResult.Add(ParseExpression());
      if (!Accept(",")) break;
    }
    Expect(")");
    return string.Join(", ", LResult);
  }

  /// <summary>
  /// Resolves a name in a fixed order: literals, result, variables, routines, colour constants,
  /// object expressions, aggregates, format calls, built-ins, Engine.PageNo, then parameters and
  /// object properties.
  /// </summary>
  private string ParseName() {
    Token LToken = Current;
    string LName = LToken.Text.ToLowerInvariant();
    if (RESERVED.Contains(LName)) throw new ENotSupported(LName);
    switch (LName) {
      case "true": ++FPos; return "True";
      case "false": ++FPos; return "False";
      case "nil" or "null": ++FPos; return "None";
    }
    bool LCall = Same(Next, "(");
    // 'Result' only means the return value inside a function and when not followed by '('.
    if (FFunction != "" && !LCall && LName == "result") {
      ++FPos;
      return "result";
    }
    // A variable followed by '.' is an object owner and goes to the object handling further down.
    if ((FLocals.ContainsKey(LToken.Text) || FGlobals.ContainsKey(LToken.Text)) && !Same(Next, ".")) {
      ++FPos;
      return Variable(LToken.Text);
    }
    if (FRoutines.TryGetValue(LToken.Text, out var LRoutine)) {
      ++FPos;
      string LArgs = "";
      if (Accept("(")) LArgs = ArgumentList();
      return LRoutine.Target + "(" + LArgs + ")";
    }
    if (!LCall && COLORS.TryGetValue(LToken.Text, out string? LColor)) {
      ++FPos;
      return Quote(LColor);
    }
    if (ObjectExpression() is string LValue)
      return LValue;
    if (LCall && (LName == "sum" || LName == "avg" || LName == "min" || LName == "max" || LName == "count")) {
      FPos += 2;
      FHasData = true;
      // Count(Band) counts a band and maps the name through FDataSet, while Sum(<Amount>,
      // MasterData1) becomes 'sum(Amount)' with the band dropped.
      if (LName == "count" && Current.Kind == TokenKind.tkName && (Same(Next, ")") || Same(Next, ","))) {
        string LGroup = Name();
        SkipBand();
        return "count(" + (FDataSet != null ? FDataSet(LGroup) : LGroup) + ")";
      }
      string LText = ParseExpression();
      SkipBand();
      return LName + "(" + LText + ")";
    }
    if (LCall && (LName == "formatfloat" || LName == "formatdatetime")) {
      FPos += 2;
      FHasData = true;
      if (Current.Kind != TokenKind.tkText) throw new ENotSupported("Format ist kein fester Text");
      string LFormat = FTokens[FPos++].Text;
      Expect(",");
      string LText = ParseExpression();
      Expect(")");
      // A date/time format is converted only when FrxText.ConvertFormat succeeds; otherwise the
      // original format text is kept.
      if (LName == "formatdatetime" && FrxText.ConvertFormat("fkDateTime", LFormat, out var _, out var LConverted)) LFormat = LConverted;
      return "format(" + LText + ", " + Quote(LFormat) + ")";
    }
    // Date, Time and Now may appear without parentheses and still become calls, e.g. Date gives
    // 'date()'.
    if (FUNCTIONS.TryGetValue(LToken.Text, out string? LFunction) && (LCall || LName == "date" || LName == "time" || LName == "now")) {
      ++FPos;
      FHasData = true;
      return LFunction + "(" + (Accept("(") ? ArgumentList() : "") + ")";
    }
    if (LName == "engine" && Same(Next, ".")) {
      FPos += 2;
      if (Is("PageNo")) {
        ++FPos;
        FHasData = true;
        return "page()";
      }
      throw new ENotSupported("Engine." + Current.Text);
    }
    // Any other call is rejected, except names starting with 'tfrx', which are handled as casts by
    // Object.
    if (LCall && !LName.StartsWith("tfrx", StringComparison.Ordinal)) throw new ENotSupported("Funktion " + LToken.Text);
    // In expression-only mode a valid identifier passes through as it stands, while a dotted name
    // or a keyword throws.
    if (FNames == null) {
      ++FPos;
      if (Is(".") || !IsName(LToken.Text)) throw new ENotSupported(LToken.Text);
      return LToken.Text;
    }
    // A parameter not followed by '.' is read as its bare name.
    if (FNames.TryGetValue(LToken.Text, out var LElement) && LElement == null && !Same(Next, ".")) {
      ++FPos;
      return LToken.Text;
    }
    var (LOwner, LSubject) = Object();
    string LPath = Property(PropertyPath(), LSubject);
    if (LPath == "Style") throw new ENotSupported("Font.Style lesen");
    // Sizes read back from an element are scaled by 96 / 25.4, the inverse of the scaling in
    // Assign.
    return IsSize(LPath) ? "(" + LOwner + "." + LPath + " * 96 / 25.4)" : LOwner + "." + LPath;
  }

  /// <summary>
  /// Consumes the optional band argument and an optional third flag of 0 or 1 after an aggregate's
  /// expression; any other flag value throws.
  /// </summary>
  private void SkipBand() {
    if (Accept(",")) {
      Name();
      if (Accept(",")) {
        string LText = Current.Text;
        if (LText != "0" && LText != "1") throw new ENotSupported("laufende Summe");
        ++FPos;
      }
    }
    Expect(")");
  }
  #endregion
}
