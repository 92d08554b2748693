using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Zentevik.Report;

//-Einer Namens-Stelle im Code zugeordnet: wohin ein Sprung gehen soll. Entweder
//-eine Stelle im Code (Target) oder eines oder mehrere Elemente, auf die der Name zeigt
public class ReportCodeLink
{
    public int Start; //-Anfang des Namens im Text
    public int Length;
    public int Target = -1; //--1 = ein oder mehrere Elemente, sonst der Anfang der Stelle im Code
    public List<ReportElement> Elements = new List<ReportElement>();
}

//-Die Sprungziele der Namen im Code-Editor
public static class ReportCodeLinks
{
    //-Was hinter dem Namen kommen muss: ein Zuweisungszeichen, auch zusammengesetzt wie +=
    private const string ASSIGN = @"[ \t]*(?:[-+*/%]|//)?=(?!=)";

    //-Was der Name an der Stelle AIndex bedeutet: eine Stelle im Code (Parameter,
    //-Zuweisung oder Funktionsdefinition), oder ein oder mehrere Elemente, auf deren
    //-Events der Name zeigt oder die so heissen.
    //-Der lokale Geltungsbereich gilt
    public static ReportCodeLink? Find(Report AReport, string AText, int AIndex)
    {
        // An index at or past the end gives no link.
        if (AIndex < 0 || AIndex >= AText.Length)
            return null;
        // Searching from AIndex - 1 keeps a '\n' at AIndex inside the current line.
        int LineStart = AIndex > 0 ? AText.LastIndexOf('\n', AIndex - 1) + 1 : 0;
        int LineEnd = AText.IndexOf('\n', LineStart);
        string LLine = AText.Substring(LineStart, (LineEnd < 0 ? AText.Length : LineEnd) - LineStart);
        // Only word tokens count, and the cursor is converted to a position inside the line.
        // Comments and strings are matched first, so names inside them are never hit.
        Match? LToken = TOKENS.Matches(LLine).FirstOrDefault(M =>
            M.Groups["w"].Success && M.Index <= AIndex - LineStart && AIndex - LineStart < M.Index + M.Length);
        if (LToken == null || ReportCodeHints.KEYWORDS.Contains(LToken.Value))
            return null;
        string LName = LToken.Value;
        ReportCodeLink LLink = new ReportCodeLink { Start = LineStart + LToken.Index, Length = LToken.Length };
        //-In einer Funktionsdefinition: die Elemente, deren Events auf den Namen zeigen
        string LBefore = LLine[..LToken.Index];
        // The name directly follows "def" at the start of the line.
        if (Regex.IsMatch(LBefore, @"^def[ \t]+$"))
        {
            LLink.Elements.AddRange(ReportCodeCheck.Elements(AReport).Where(E => Enum.GetValues<ReportEvent>().Any(V => E.GetEvent(V) == LName)));
            return LLink.Elements.Count > 0 ? LLink : null;
        }
        //-Nach einem Punkt das Element mit dem Namen davor, "Query.Fields"
        Match LRef = Regex.Match(LBefore, @"([\p{L}_][\p{L}\p{Nd}_]*)\s*\.\s*$");
        // A dot with no name in front of it yields no link.
        if (LBefore.TrimEnd().EndsWith('.'))
        {
            if (LRef.Success)
            {
                ReportElement? LElement = Element(AReport, LRef.Groups[1].Value);
                if (LElement != null) LLink.Elements.Add(LElement);
            }
            return LLink.Elements.Count > 0 ? LLink : null;
        }
        //-Eine Zuweisung im lokalen Geltungsbereich, eine Funktionsdefinition oder eine im Code
        int LTarget = Local(AText, LineStart, LName);
        if (LTarget < 0)
            LTarget = First(AText, @"^def[ \t]+(" + Regex.Escape(LName) + @")[ \t]*\(", 0, AText.Length);
        if (LTarget < 0)
            LTarget = First(AText, "^(" + Regex.Escape(LName) + ")" + ASSIGN, 0, AText.Length);
        if (LTarget >= 0)
        {
            LLink.Target = LTarget;
            // When the target is the name itself, as on its own definition, there is no link.
            return LTarget != LLink.Start ? LLink : null;
        }
        //-Sonst ein Element des Berichts mit dem Namen
        ReportElement? LFunc = Element(AReport, LName);
        if (LFunc != null) LLink.Elements.Add(LFunc);
        return LLink.Elements.Count > 0 ? LLink : null;
    }

    //-Die Stelle des Namens im lokalen Geltungsbereich: ein Parameter der Funktion, in
    //-der die Zeile steht, oder eine Zuweisung in deren Rumpf. Steht die Zeile in keiner
    //-Funktion oder ist der Name dort global erklaert, gibt es -1.
    private static int Local(string AText, int ALineStart, string AName)
    {
        Match? LFunction = null;
        foreach (Match LStart in Regex.Matches(AText, @"^(?:def[ \t]+[\p{L}_][\p{L}\p{Nd}_]*[ \t]*\((?<p>[^)]*)\)|[^\s#])", RegexOptions.Multiline))
        {
            // Scans the line starts up to the cursor's line. A def sets the current function, and
            // any other line starting in column 0 that is not a comment clears it.
            if (LStart.Index > ALineStart) break;
            LFunction = LStart.Groups["p"].Success ? LStart : null;
        }
        if (LFunction == null) return -1;
        Group LParams = LFunction.Groups["p"];
        // Whole-word match inside the parameter list; the result is an index into the whole text.
        Match LParam = Regex.Match(LParams.Value, @"(?<![\p{L}\p{Nd}_])" + Regex.Escape(AName) + @"(?![\p{L}\p{Nd}_])");
        if (LParam.Success) return LParams.Index + LParam.Index;
        // The body ends at the next line that starts with a character that is neither blank nor
        // '#'.
        Match LNext = new Regex(@"^[^\s#]", RegexOptions.Multiline).Match(AText, LFunction.Index + LFunction.Length);
        int LEnd = LNext.Success ? LNext.Index : AText.Length;
        // A global statement in the body makes the name global, so Find falls back to the top
        // level.
        if (First(AText, @"^[ \t]+global\b[^\n#]*?(?<![\p{L}\p{Nd}_])(" + Regex.Escape(AName) + @")(?![\p{L}\p{Nd}_])", LFunction.Index, LEnd) >= 0)
            return -1;
        // An assignment counts if it is indented in the body or follows the colon on the def line
        // itself.
        return First(AText, @"^(?:[ \t]+|def[^\n]*?:[ \t]*)(" + Regex.Escape(AName) + ")" + ASSIGN, LFunction.Index, LEnd);
    }

    //-Der Beginn der Gruppe 1 des ersten Treffers, der zwischen AFrom und AEnd anfaengt
    private static int First(string AText, string APattern, int AFrom, int AEnd)
    {
        // Matches across the whole text and filters by start. Group 1 is returned so the position
        // points at the name, not at the line start.
        foreach (Match LLocal in Regex.Matches(AText, APattern, RegexOptions.Multiline))
            if (LLocal.Index >= AFrom && LLocal.Index < AEnd)
                return LLocal.Groups[1].Index;
        return -1;
    }

    //-Das Element des Berichts mit dem Namen: eine Tabelle, ein Parameter, die Seite,
    //-ein Bereich oder ein Element darin
    private static ReportElement? Element(Report AReport, string AName)
    {
        // Order: data sets, then parameters, then pages, bands and their items; the first match
        // wins.
        for (int I = 0; I < AReport.Data.Count; I++)
            if (ReportUtils.SameText(AReport.Data[I].Name, AName)) return AReport.Data[I];
        for (int I = 0; I < AReport.ParameterCount; I++)
            if (ReportUtils.SameText(AReport.Parameters(I).Name, AName)) return AReport.Parameters(I);
        return ReportCodeCheck.Elements(AReport).FirstOrDefault(E => ReportUtils.SameText(E.Name, AName));
    }

    //-Kommentar, String, Name: Kommentare und Strings gehen vor, damit kein Name darin
    //-gefunden wird
    private static readonly Regex TOKENS = new Regex(@"(?<c>#[^\n]*)|(?<s>""(?:\\.|[^""\\\n])*""?|'(?:\\.|[^'\\\n])*'?)|(?<w>[\p{L}_][\p{L}\p{Nd}_]*)");
}
