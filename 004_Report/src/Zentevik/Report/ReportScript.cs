/*
 * Interprets the syntax trees that ScriptParser builds from a report form's code. Load parses a
 * module, registers its def nodes by name and runs the top-level statements; after that, Call runs
 * a named function, and Evaluate or EvaluateRow compute single expressions. Run walks statements
 * and Eval walks expressions, and both charge every node against one step counter, which Load,
 * Call and Evaluate reset. Variables live in FGlobals or, while a function runs, in a scope for
 * that call. Invoke and RunTry save and restore this scope together with the call stack and the
 * return and break/continue flags. Names, objects, members, methods, aggregates and the page
 * number come from the IReportScriptHost.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Zentevik.Report {
  /// <summary>
  /// Führt den Programmcode eines Druckformulars aus.
  /// </summary>
  public class ReportScript {
    /// <summary>
    /// Built-in names that CallNode accepts after lowercasing the called name. A script def with
    /// the exact same name is checked first, so it takes precedence.
    /// </summary>
    public static readonly string[] FUNCTIONS = new string[] {
      "abs", "avg", "chr", "copy", "count", "date", "day", "daysinmonth",
      "field", "float", "format", "iif", "int", "len", "lower", "max",
      "min", "month", "now", "page", "pos", "round", "str", "sum", "time",
      "trim", "upper", "year"
    };
    /// <summary>
    /// With one argument, or count with none, these go to the host's Aggregate instead of being
    /// computed here. min and max with two or more arguments compare the arguments themselves.
    /// </summary>
    private static readonly string[] AGGREGATES = new string[] {
      "sum", "avg", "min", "max", "count"
    };
    /// <summary>
    /// Step budget counted by Step. Exceeding it throws EScriptSteps, which RunTry deliberately
    /// does not catch, so a script cannot swallow it.
    /// </summary>
    private const int MAX_STEPS = 1000000;
    /// <summary>
    /// Longest string that concatenation and format may produce.
    /// </summary>
    private const int MAX_TEXT = 1000000;

    private readonly IReportScriptHost FHost;
    /// <summary>
    /// def nodes keyed by their exact, case-sensitive name. Load fills this map.
    /// </summary>
    private readonly Dictionary<string, ScriptNode> FFunctions =
      new Dictionary<string, ScriptNode>(StringComparer.Ordinal);
    /// <summary>
    /// Module variables. Any name assigned outside a function, or not listed in the running
    /// function's Locals, lands here.
    /// </summary>
    private readonly Dictionary<string, object> FGlobals =
      new Dictionary<string, object>(StringComparer.Ordinal);
    /// <summary>
    /// Parse cache keyed by the untrimmed text. It also stores null for text that failed to parse,
    /// and Load does not clear it.
    /// </summary>
    private readonly Dictionary<string, ScriptNode> FExpressions =
      new Dictionary<string, ScriptNode>(StringComparer.Ordinal);
    /// <summary>
    /// Stack of the functions currently running. Invoke uses it to forbid recursion and to cap
    /// nesting at 50.
    /// </summary>
    private readonly List<ScriptNode> FCalls = new List<ScriptNode>();
    /// <summary>
    /// Null at module level; inside Invoke, the current call's scope. Only names contained in
    /// FFunction.Locals are read from or written to it.
    /// </summary>
    private Dictionary<string, object> FLocals;
    private ScriptNode FFunction;
    /// <summary>
    /// Set by return. It makes every enclosing Run stop until Invoke clears it.
    /// </summary>
    private bool FReturned;
    private object FResult;
    private int FSteps;
    // 0 = normal, 1 = break, 2 = continue
    private int FJump;

    public ReportScript(IReportScriptHost AHost) {
      FHost = AHost;
    }

    /// <summary>
    /// Der Code des Formulars.
    /// </summary>
    public void Load(string ACode) {
      Load(ACode, true);
    }

    /// <summary>
    /// Mit false laufen außer den Funktionen nur die Zuweisungen.
    /// </summary>
    public void Load(string ACode, bool ACalls) {
      // Clearing happens before parsing, so a parse error leaves no functions or globals behind.
      FFunctions.Clear();
      FGlobals.Clear();
      List<ScriptNode> Nodes = new ScriptParser(ACode).ParseModule();
      // All defs are registered before any statement runs, so top-level code can call a function
      // defined further down.
      foreach (ScriptNode Node in Nodes) {
        if (Node.Kind == ScriptNodeKind.nkDef) {
          FFunctions[Node.Text] = Node;
        }
      }
      FSteps = 0;
      // With ACalls false, only top-level assignments run; if, while, for, try and expression
      // statements are skipped.
      Run(Nodes.Where(N => N.Kind != ScriptNodeKind.nkDef
        && (ACalls || N.Kind == ScriptNodeKind.nkAssign)).ToList());
    }

    /// <summary>
    /// Prüft den Code, ohne ihn auszuführen.
    /// </summary>
    public static void Check(string ACode) {
      // The parse result is discarded; only a thrown parse error matters.
      new ScriptParser(ACode).ParseModule();
    }

    public bool HasFunction(string AName) {
      return FFunctions.ContainsKey(AName);
    }

    /// <summary>
    /// Ruft eine Funktion im Code auf.
    /// Hat sie einen Parameter, erhält sie den Absender.
    /// </summary>
    public void Call(string AName, object ASender = null) {
      ScriptNode Function;
      if (!FFunctions.TryGetValue(AName, out Function)) {
        // Line and column 0 mark an error with no position in the code.
        throw new EReportScript($"Die Funktion \"{AName}\" fehlt im Code", 0, 0);
      }
      FSteps = 0;
      // The sender is passed only if the function declares a parameter. A def with two or more
      // parameters fails Invoke's count check.
      Invoke(Function, Function.Names.Count == 0 ? System.Array.Empty<object>()
        : new object[] { ASender }, Function);
    }

    /// <summary>
    /// Der Ausdruck als Baum, Fehler als null. Jeder Text wird nur einmal
    /// zerlegt.
    /// </summary>
    public ScriptNode Expression(string AText) {
      ScriptNode Node;
      // Because failures are cached as null, a broken text is parsed only once. " a" and "a" are
      // separate entries even though both parse the same.
      if (!FExpressions.TryGetValue(AText, out Node)) {
        try {
          Node = new ScriptParser(AText.Trim()).ParseSingle();
        } catch (EReportScript) {
          Node = null;
        }
        FExpressions[AText] = Node;
      }
      return Node;
    }

    /// <summary>
    /// Der Ausdruck als Baum, im Fehlerfall eine EReportScript.
    /// </summary>
    public static ScriptNode Parse(string AText) {
      // No cache here, and parse errors propagate to the caller.
      return new ScriptParser(AText.Trim()).ParseSingle();
    }

    /// <summary>
    /// Wertet einen Ausdruck aus, die Schritte zählen neu.
    /// </summary>
    public object Evaluate(ScriptNode ANode) {
      FSteps = 0;
      return Eval(ANode);
    }

    /// <summary>
    /// Ein Ausdruck einer Zeile, jede Zeile erhält 200 Schritte mehr.
    /// </summary>
    public object EvaluateRow(ScriptNode ANode) {
      // The counter is not reset, only lowered. For example, if Evaluate used 900 steps, the next
      // EvaluateRow starts at 700, so a sequence of rows shares one budget that grows by 200 per
      // row.
      FSteps -= 200;
      return Eval(ANode);
    }

    private static EReportScript Error(ScriptNode ANode, string AMessage) {
      // Uses the node's position, so the message points at the offending code.
      return new EReportScript(AMessage, ANode.Line, ANode.Column);
    }

    /// <summary>
    /// Statements, loop iterations, expression nodes and host object lookups each cost one step.
    /// </summary>
    private void Step(ScriptNode ANode) {
      if (++FSteps > MAX_STEPS) {
        throw new EScriptSteps(ANode.Line, ANode.Column);
      }
    }

    /// <summary>
    /// Executes statements in order. It stops the list early once return, break or continue is
    /// flagged and leaves the flag for the enclosing loop or Invoke.
    /// </summary>
    private void Run(List<ScriptNode> AList) {
      foreach (ScriptNode Node in AList) {
        Step(Node);
        switch (Node.Kind) {
          case ScriptNodeKind.nkAssign:
            Assign(Node);
            break;
          case ScriptNodeKind.nkExpression:
            Eval(Node.Items[0]);
            break;
          case ScriptNodeKind.nkIf:
            Run(Truth(Eval(Node.Items[0])) ? Node.Body : Node.Else);
            break;
          case ScriptNodeKind.nkWhile:
            // FReturned is checked too, and each iteration costs a step, so even an empty body
            // cannot loop without limit.
            while (!FReturned && Truth(Eval(Node.Items[0]))) {
              Step(Node);
              Run(Node.Body);
              if (Loop()) {
                break;
              }
            }
            break;
          case ScriptNodeKind.nkFor:
            RunFor(Node);
            break;
          case ScriptNodeKind.nkTry:
            RunTry(Node);
            break;
          case ScriptNodeKind.nkReturn:
            FResult = Node.Items.Count > 0 ? Eval(Node.Items[0]) : null;
            FReturned = true;
            break;
          case ScriptNodeKind.nkBreak:
            FJump = 1;
            break;
          case ScriptNodeKind.nkContinue:
            FJump = 2;
            break;
        }
        if (FReturned || FJump != 0) {
          break;
        }
      }
    }

    // Wahr bei break oder return, ein continue wird verbraucht
    private bool Loop() {
      // break and return end the loop; continue (2) is cleared here and returns false, so the loop
      // goes on.
      bool Result = FJump == 1 || FReturned;
      FJump = 0;
      return Result;
    }

    private void RunFor(ScriptNode ANode) {
      // Each range argument must evaluate to a number or bool; None gets its own message. One
      // argument means 0 up to stop, two mean start and stop, and a third is the increment.
      decimal[] Numbers = ANode.Items.Select(I => Number(I,
        Eval(I) ?? throw Error(I, "range erwartet Zahlen, nicht None"))).ToArray();
      decimal Start = Numbers.Length > 1 ? Numbers[0] : 0;
      decimal Stop = Numbers.Length > 1 ? Numbers[1] : Numbers[0];
      decimal Increment = Numbers.Length > 2 ? Numbers[2] : 1;
      // An increment of 0 is rejected because the loop would never end.
      if (Increment == 0) {
        throw Error(ANode, "range mit Schritt 0");
      }
      // Stop is exclusive and the test follows the sign of the increment. range(1, 10, 3) gives 1,
      // 4, 7; range(5, 0, -2) gives 5, 3, 1.
      for (decimal Value = Start; Increment > 0 ? Value < Stop : Value > Stop; Value += Increment) {
        Step(ANode);
        // The loop variable is stored like an assignment: local if declared in the function,
        // otherwise global, always as a decimal.
        if (FLocals != null && FFunction.Locals.Contains(ANode.Text)) {
          FLocals[ANode.Text] = Value;
        } else {
          FGlobals[ANode.Text] = Value;
        }
        Run(ANode.Body);
        if (Loop()) {
          break;
        }
      }
    }

    private void RunTry(ScriptNode ANode) {
      // Call depth, scope and current function are remembered so that a failure inside nested
      // calls can be rolled back to the state the try started in.
      int Level = FCalls.Count;
      Dictionary<string, object> Locals = FLocals;
      ScriptNode Function = FFunction;
      try {
        Run(ANode.Body);
      } catch (EReportScript E) when (E is not EScriptSteps) {
        while (FCalls.Count > Level) {
          FCalls.RemoveAt(FCalls.Count - 1);
        }
        FLocals = Locals;
        FFunction = Function;
        // A pending break or continue is cleared so it does not leak into the except branch.
        FJump = 0;
        Run(ANode.Else);
      }
    }

    private void Assign(ScriptNode ANode) {
      ScriptNode Target = ANode.Items[0];
      // The value is evaluated before the target's owner object.
      object Value = Eval(ANode.Items[1]);
      if (Target.Kind == ScriptNodeKind.nkName) {
        if (FLocals != null && FFunction.Locals.Contains(Target.Text)) {
          FLocals[Target.Text] = Value;
        } else {
          FGlobals[Target.Text] = Value;
        }
        return;
      }
      // For a member target, Owner resolves the object before the name, and the host sets the
      // member.
      object Instance = Owner(Target.Items[0]);
      if (Instance == null) {
        throw Error(Target, "None hat keine Eigenschaften");
      }
      try {
        FHost.SetMember(Instance, Target.Text, Value);
      } catch (EReportScript E) when (E.Line == 0) {
        throw Error(Target, E.Message);
      }
    }

    private object Invoke(ScriptNode AFunction, object[] AArguments, ScriptNode ACall) {
      // Checks run in this order: recursion (direct or indirect, since any running function
      // counts), argument count, then the nesting limit of 50.
      if (FCalls.Contains(AFunction)) {
        throw Error(ACall, $"\"{AFunction.Text}\" darf sich nicht selbst aufrufen");
      }
      if (AArguments.Length != AFunction.Names.Count) {
        throw Error(ACall, $"\"{AFunction.Text}\" erwartet {AFunction.Names.Count} Werte");
      }
      if (FCalls.Count >= 50) {
        throw Error(ACall, "Zu viele Funktionen ineinander");
      }
      Dictionary<string, object> Locals = FLocals;
      ScriptNode Function = FFunction;
      // The new scope holds only the parameters. Other locals stay unset until assigned, and
      // Lookup reports reading one early.
      Dictionary<string, object> Scope = new Dictionary<string, object>(StringComparer.Ordinal);
      for (int I = 0; I < AArguments.Length; I++) {
        Scope[AFunction.Names[I]] = AArguments[I];
      }
      FCalls.Add(AFunction);
      try {
        FLocals = Scope;
        FFunction = AFunction;
        // Cleared so a stale return flag does not stop the body immediately.
        FReturned = false;
        FResult = null;
        Run(AFunction.Body);
        // Null when the body ends without return.
        return FResult;
      } finally {
        // Restores the caller's scope and clears the return state, including after an exception,
        // so the caller's Run continues normally.
        FCalls.RemoveAt(FCalls.Count - 1);
        FLocals = Locals;
        FFunction = Function;
        FReturned = false;
        FResult = null;
      }
    }

    private object Eval(ScriptNode ANode) {
      Step(ANode);
      switch (ANode.Kind) {
        case ScriptNodeKind.nkValue:
          return ANode.Value;
        case ScriptNodeKind.nkName:
          return Lookup(ANode);
        case ScriptNodeKind.nkMember: {
          object Instance = Owner(ANode.Items[0]);
          if (Instance == null) {
            throw Error(ANode, "None hat keine Eigenschaften");
          }
          // GetMember returning false means the object has no such member.
          if (!FHost.GetMember(Instance, ANode.Text, out object Value)) {
            throw Error(ANode, $"\"{ANode.Text}\" gibt es hier nicht");
          }
          return Value;
        }
        case ScriptNodeKind.nkCall:
          return CallNode(ANode);
        case ScriptNodeKind.nkMethod: {
          object Instance = Owner(ANode.Items[0]);
          if (Instance == null) {
            throw Error(ANode, "None hat keine Funktionen");
          }
          // Arguments are evaluated left to right, after the owner.
          object[] Arguments = ANode.Items.Skip(1).Select(Eval).ToArray();
          try {
            return FHost.CallMethod(Instance, ANode.Text, Arguments);
          } catch (EReportScript E) when (E.Line == 0) {
            throw Error(ANode, E.Message);
          }
        }
        case ScriptNodeKind.nkNot:
          return !Truth(Eval(ANode.Items[0]));
        // Returns the deciding operand, not a bool, and evaluates the right side only if needed. 0
        // and f() gives 0 without calling f.
        case ScriptNodeKind.nkAnd: {
          object Left = Eval(ANode.Items[0]);
          return Truth(Left) ? Eval(ANode.Items[1]) : Left;
        }
        case ScriptNodeKind.nkOr: {
          // 0 or "x" gives "x"; a truthy left side is returned without evaluating the right.
          object Left = Eval(ANode.Items[0]);
          return Truth(Left) ? Left : Eval(ANode.Items[1]);
        }
        case ScriptNodeKind.nkChoose:
          // Items[0] is the condition, and only the chosen branch is evaluated.
          return Eval(ANode.Items[Truth(Eval(ANode.Items[0])) ? 1 : 2]);
        case ScriptNodeKind.nkUnary: {
          object Value = Eval(ANode.Items[0]);
          // None stays None; True becomes 1 and -True becomes -1.
          if (Value == null) {
            return null;
          }
          decimal Amount = Number(ANode, Value);
          return ANode.Text == "-" ? -Amount : Amount;
        }
        case ScriptNodeKind.nkBinary:
          // Both operands are evaluated before Binary sees them, even when one is None.
          return Binary(ANode, Eval(ANode.Items[0]), Eval(ANode.Items[1]));
        case ScriptNodeKind.nkCompare: {
          object Left = Eval(ANode.Items[0]);
          // Chained comparison: a < b < c compares adjacent pairs, each middle operand is
          // evaluated once, and the first false result stops evaluation. 1 < 3 < 2 gives false at
          // 3 < 2.
          for (int I = 0; I < ANode.Names.Count; I++) {
            object Right = Eval(ANode.Items[I + 1]);
            if (!Compare(ANode, ANode.Names[I], Left, Right)) {
              return false;
            }
            Left = Right;
          }
          return true;
        }
        default:
          // Statement kinds are not expressions.
          throw Error(ANode, "Kein Ausdruck");
      }
    }

    // Ein Name, der keine Variable ist, kann vor `.` ein Objekt sein
    private object Owner(ScriptNode ANode) {
      // Only bare names that are neither a visible local nor a global are asked of GetObject, so a
      // script variable shadows a host object of the same name. If the host has no object, Eval
      // falls back to Lookup.
      if (ANode.Kind == ScriptNodeKind.nkName
        && (FLocals == null || !FFunction.Locals.Contains(ANode.Text))
        && !FGlobals.ContainsKey(ANode.Text)) {
        Step(ANode);
        if (FHost.GetObject(ANode.Text, out object Value)) {
          return Value;
        }
      }
      return Eval(ANode);
    }

    private object Lookup(ScriptNode ANode) {
      string Name = ANode.Text;
      // Lookup order is declared local, then global, then host name. A declared local without a
      // value fails, and the message points to the global declaration.
      if (FLocals != null && FFunction.Locals.Contains(Name)) {
        if (FLocals.TryGetValue(Name, out object Value)) {
          return Value;
        }
        throw Error(ANode, $"\"{Name}\" hat hier noch keinen Wert (für eine Variable von außerhalb: global {Name})");
      }
      if (FGlobals.TryGetValue(Name, out object Value2)) {
        return Value2;
      }
      if (FHost.GetName(Name, out object Value3)) {
        return Value3;
      }
      throw Error(ANode, $"\"{Name}\" ist nicht bekannt");
    }

    // True und False zählen wie 1 und 0
    private static bool IsNumber(object AValue) {
      return AValue is decimal or bool;
    }

    private static decimal Number(ScriptNode ANode, object AValue) {
      // Strings get a hint toward int()/float(); None, dates and other values are "not a number".
      switch (AValue) {
        case decimal Number:
          return Number;
        case bool Flag:
          return Flag ? 1 : 0;
        case string:
          throw Error(ANode, "Mit Text lässt sich nicht rechnen (int(..) oder float(..) verwenden)");
        default:
          throw Error(ANode, "Das ist keine Zahl");
      }
    }

    /// <summary>
    /// None, False, 0 und "" zählen als falsch, alles andere als wahr.
    /// </summary>
    public static bool Truth(object AValue) {
      // Dates and other objects always count as true.
      switch (AValue) {
        case null: return false;
        case bool Flag: return Flag;
        case decimal Number: return Number != 0;
        case string Text: return Text != "";
        default: return true;
      }
    }

    private static string Limit(ScriptNode ANode, string AText) {
      if (AText.Length > MAX_TEXT) {
        throw Error(ANode, "Der Text wird zu lang");
      }
      return AText;
    }

    private static object Binary(ScriptNode ANode, object ALeft, object ARight) {
      // None on either side yields None, so None + 1 is None.
      if (ALeft == null || ARight == null) {
        return null;
      }
      // + with any string requires both sides to be strings. Other operators with a string fail
      // inside Number.
      if (ANode.Text == "+" && (ALeft is string || ARight is string)) {
        if (ALeft is string LeftText && ARight is string RightText) {
          // The length is checked before concatenating, so an oversized string is never built.
          return Limit(ANode, LeftText.Length + RightText.Length > MAX_TEXT
            ? throw Error(ANode, "Der Text wird zu lang") : LeftText + RightText);
        }
        throw Error(ANode, "Text und Zahl lassen sich nicht verbinden (str(..) verwenden)");
      }
      try {
        // date - date gives fractional days rounded to 8 places. A date plus or minus a number
        // shifts by days, so + 1.5 moves 36 hours. A number on the left with a date on the right
        // fails in Number.
        if (ALeft is DateTime Date) {
          if (ANode.Text == "-" && ARight is DateTime Earlier) {
            // Tage mit Nachkommastellen
            TimeSpan Difference = Date - Earlier;
            return Math.Round((decimal)Difference.TotalDays, 8);
          }
          decimal Days = Number(ANode, ARight);
          return ANode.Text == "+" ? Date.AddDays((double)Days)
            : ANode.Text == "-" ? Date.AddDays(-(double)Days)
            : throw Error(ANode, "Das geht mit einem Datum nicht");
        }
        decimal Left = Number(ANode, ALeft);
        decimal Right = Number(ANode, ARight);
        switch (ANode.Text) {
          case "+": return Left + Right;
          case "-": return Left - Right;
          case "*": return Left * Right;
        }
        // Only division and remainder reach this point, because +, - and * have already returned.
        if (Right == 0) {
          throw Error(ANode, "Division durch null");
        }
        switch (ANode.Text) {
          case "/": return Left / Right;
          // Floors instead of truncating: -7 // 2 gives -4. Any other operator text falls to the
          // floored remainder, where -7 and 2 give -7 - 2 * -4 = 1, taking the divisor's sign.
          case "//": return Math.Floor(Left / Right);
          default: return Left - Right * Math.Floor(Left / Right);
        }
      } catch (Exception E) when (E is OverflowException or ArgumentOutOfRangeException) {
        throw Error(ANode, "Das Ergebnis ist zu groß");
      }
    }

    private static bool Compare(ScriptNode ANode, string AOperator, object ALeft, object ARight) {
      if (AOperator == "==" || AOperator == "!=") {
        // Numbers and bools compare by value, so True == 1. Anything else uses Equals, so 1 == "1"
        // is false and None == None is true.
        bool Equal = IsNumber(ALeft) && IsNumber(ARight)
          ? Number(ANode, ALeft) == Number(ANode, ARight)
          : Equals(ALeft, ARight);
        return Equal == (AOperator == "==");
      }
      // Any ordering involving None is false rather than an error.
      if (ALeft == null || ARight == null) {
        return false;
      }
      int Result;
      if (IsNumber(ALeft) && IsNumber(ARight)) {
        Result = Number(ANode, ALeft).CompareTo(Number(ANode, ARight));
      } else if (ALeft is string LeftText && ARight is string RightText) {
        Result = string.CompareOrdinal(LeftText, RightText);
      } else if (ALeft is DateTime LeftDate && ARight is DateTime RightDate) {
        Result = LeftDate.CompareTo(RightDate);
      } else {
        throw Error(ANode, "Diese Werte lassen sich nicht vergleichen");
      }
      // Every operator other than <, > and <= is treated as >=.
      return AOperator switch {
        "<" => Result < 0,
        ">" => Result > 0,
        "<=" => Result <= 0,
        _ => Result >= 0,
      };
    }

    // Zahlen und Daten in der Schreibweise der Plattform
    public static string ToText(object AValue) {
      switch (AValue) {
        case decimal Number:
          // More than 4 decimal places are rounded to at most 4, so 1.23456 gives "1.2346".
          // Smaller scales keep trailing zeros, as in "2.50".
          return Number.Scale > 4 ? Number.ToString("0.####", CultureInfo.CurrentCulture)
            : Number.ToString(CultureInfo.CurrentCulture);
        case DateTime Date:
          // Midnight prints as a short date; any other time adds the short time.
          return Date.TimeOfDay == TimeSpan.Zero ? Date.ToString("d", CultureInfo.CurrentCulture)
            : Date.ToString("g", CultureInfo.CurrentCulture);
        default:
          return Convert.ToString(AValue, CultureInfo.CurrentCulture) ?? "";
      }
    }

    private object CallNode(ScriptNode ANode) {
      // Script defs win over built-ins. Their arguments are all evaluated before Invoke.
      if (FFunctions.TryGetValue(ANode.Text, out ScriptNode Function)) {
        return Invoke(Function, ANode.Items.Select(Eval).ToArray(), ANode);
      }
      string Name = ANode.Text.ToLowerInvariant();
      int Count = ANode.Items.Count;
      object[] A = null;

      void Need(int AMin, int AMax) {
        if (Count < AMin || Count > AMax) {
          throw Error(ANode, $"\"{ANode.Text}\" erwartet " +
            (AMin == AMax ? AMin.ToString(CultureInfo.InvariantCulture)
              : $"{AMin} bis {AMax}") + " Werte");
        }
      }

      int Whole(int AIndex) {
        // Clamping to ±1000000 before the int cast prevents overflow. Truncation goes toward zero:
        // 2.9 gives 2 and -2.9 gives -2.
        return (int)Math.Truncate(Math.Clamp(Number(ANode, A[AIndex]), -1000000m, 1000000m));
      }

      DateTime Date(int AIndex) {
        return A[AIndex] is DateTime Value ? Value
          : throw Error(ANode, $"\"{ANode.Text}\" erwartet ein Datum");
      }

      string Str(int AIndex) {
        return A[AIndex] as string ?? throw Error(ANode, $"\"{ANode.Text}\" erwartet einen Text");
      }

      // Unknown names fail before any argument is evaluated.
      if (!FUNCTIONS.Contains(Name)) {
        throw Error(ANode, $"Die Funktion \"{ANode.Text}\" gibt es nicht");
      }
      if (AGGREGATES.Contains(Name) && (Count == 1 || Count == 0 && Name == "count")) {
        try {
          // The host receives this interpreter and the unevaluated argument node, not a value.
          return FHost.Aggregate(this, Name, Count == 0 ? null : ANode.Items[0]);
        } catch (EReportScript E) when (E.Line == 0) {
          throw Error(ANode, E.Message);
        }
      }
      if (Name == "iif") {
        Need(3, 3);
        // Handled before A is filled, so only the chosen branch is evaluated.
        return Eval(ANode.Items[Truth(Eval(ANode.Items[0])) ? 1 : 2]);
      }
      A = ANode.Items.Select(Eval).ToArray();
      switch (Name) {
        case "now":
          Need(0, 0);
          return DateTime.Now;
        case "time":
          Need(0, 0);
          // Returns text, not a date.
          return DateTime.Now.ToString("HH:mm", CultureInfo.CurrentCulture);
        case "page":
          Need(0, 0);
          return (decimal)FHost.Page;
        case "chr":
          Need(1, 1);
          return ((char)Math.Clamp(Whole(0), 0, 65535)).ToString();
        case "date":
          // date() is today; date(y, m, d) turns an impossible combination into a script error.
          if (Count == 0) {
            return DateTime.Today;
          }
          Need(3, 3);
          try {
            return new DateTime(Whole(0), Whole(1), Whole(2));
          } catch (ArgumentOutOfRangeException) {
            throw Error(ANode, "Dieses Datum gibt es nicht");
          }
        case "daysinmonth":
          Need(2, 2);
          // Year and month are clamped, so DaysInMonth cannot throw.
          return (decimal)DateTime.DaysInMonth(Math.Clamp(Whole(0), 1, 9999),
            Math.Clamp(Whole(1), 1, 12));
        case "str":
          Need(1, 1);
          return A[0] == null ? "" : ToText(A[0]);
        case "format":
          Need(2, 2);
          if (A[0] == null) {
            return "";
          }
          // Values that are not IFormattable, such as text or bools, ignore the format and print
          // via ToText.
          if (A[0] is not IFormattable Formattable) {
            return ToText(A[0]);
          }
          try {
            return Limit(ANode, Formattable.ToString(Str(1), CultureInfo.CurrentCulture));
          } catch (FormatException) {
            throw Error(ANode, $"Unbrauchbares Format \"{Str(1)}\"");
          }
        case "field": {
          Need(1, 2);
          // The field name is always the last argument. With one argument, "Kunde.Name" splits at
          // the first dot into table "Kunde" and field "Name"; a leading dot does not split.
          string Name2 = Str(Count - 1);
          string Rows = Count == 2 ? Str(0) : "";
          string Table = Rows;
          int Dot = Name2.IndexOf('.');
          if (Count == 1 && Dot > 0) {
            Table = Name2[..Dot];
            Name2 = Name2[(Dot + 1)..];
          }
          object Value = null;
          // Without a table, the field is a host name; otherwise the table is fetched from the
          // host, and the field is read as its member.
          if (Table == ""
            ? !FHost.GetName(Name2, out Value)
            : !FHost.GetName(Table, out object Rows2)
              || Rows2 == null || !FHost.GetMember(Rows2, Name2, out Value)) {
            throw Error(ANode, $"Das Feld \"{Name2}\" gibt es nicht");
          }
          return Value;
        }
        case "min":
        case "max": {
          Need(2, 100);
          object Best = A[0];
          // A None never wins a comparison, so None values are skipped unless every value is None.
          // max(3, None, 7) gives 7, and mixed types throw.
          foreach (object Value in A) {
            if (Best == null || Compare(ANode, Name == "min" ? "<" : ">", Value, Best)) {
              Best = Value;
            }
          }
          return Best;
        }
        case "round":
          Need(1, 2);
          if (A[0] == null) {
            return null;
          }
          decimal Amount = Number(ANode, A[0]);
          int Digits = Count == 2 ? Math.Clamp(Whole(1), 0, 20) : 0;
          // Halves round away from zero: round(2.5) gives 3 and round(-2.5) gives -3. Digits are
          // clamped to 0..20.
          return Math.Round(Amount, Digits, MidpointRounding.AwayFromZero);
      }
      if (new[] { "abs", "int", "float", "len", "upper", "lower", "trim", "year",
        "month", "day" }.Contains(Name)) {
        Need(1, 1);
        if (A[0] == null) {
          // len(None) is 0; the others return None.
          return Name == "len" ? 0m : (object)null;
        }
        switch (Name) {
          case "abs": return Math.Abs(Number(ANode, A[0]));
          case "int":
          case "float":
            // Ein Text wie "900" wird in eine Zahl umgewandelt
            if (A[0] is string Text && !ReportUtils.ToNumber(Text, out decimal _)) {
              throw Error(ANode, $"\"{Text}\" ist keine Zahl");
            }
            // Numeric text is converted by ReportUtils.ToNumber. int truncates toward zero, so
            // int("-3.7") gives -3.
            decimal Converted = A[0] is string FromText && ReportUtils.ToNumber(FromText, out decimal Value)
              ? Value : Number(ANode, A[0]);
            return Name == "int" ? Math.Truncate(Converted) : Converted;
          case "len":
            return (decimal)Str(0).Length;
          case "upper":
            return Str(0).ToUpper(CultureInfo.CurrentCulture);
          case "lower":
            return Str(0).ToLower(CultureInfo.CurrentCulture);
          case "trim":
            return Str(0).Trim();
          default:
            DateTime Day = Date(0);
            // The conditional unifies to decimal, so day and month are returned as decimals like
            // year.
            return Name == "day" ? Day.Day : Name == "month" ? Day.Month : (decimal)Day.Year;
        }
      }
      if (Name == "copy") {
        Need(3, 3);
        if (A[0] == null) {
          return null;
        }
        string Text = Str(0);
        // Start is 1-based and both values are clamped to the text. copy("Hallo", 2, 3) gives
        // "all"; a start past the end gives "".
        int From = Math.Clamp(Whole(1) - 1, 0, Text.Length);
        return Text.Substring(From, Math.Clamp(Whole(2), 0, Text.Length - From));
      }
      if (Name == "pos") {
        Need(2, 2);
        // 1-based position of the first text in the second, with 0 for no match or None. pos("l",
        // "Hallo") gives 3.
        return A[0] == null || A[1] == null ? 0m
          : Str(1).IndexOf(Str(0), StringComparison.Ordinal) + 1;
      }
      // Listed names whose argument count fits no branch, such as sum with two arguments, end
      // here.
      throw Error(ANode, $"Die Funktion \"{ANode.Text}\" gibt es nicht");
    }
  }
}
