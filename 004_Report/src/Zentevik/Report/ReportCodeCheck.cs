using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Zentevik.Report;

/////////////////////////////////////////////////////////////////////////////////
//-Pruefung des Berichts-Codes. Die Funktionen der Events des Berichts und der
//-Bereiche sind im Designer freie Funktionsnamen, deshalb ist es moeglich, dass
//-ein Event auf den Namen zeigt, eine Funktion fehlt oder eine Funktion keinem
//-Event zugeordnet ist.

public static class ReportCodeCheck
{
    //-Prueft den Code des Berichts. Was aufgeht, steht in den Problemen: Funktionen im
    //-Code doppelt, ein Event-Name zeigt nach nichts, oder eine Formel ist am Feld
    //-falsch geschrieben. Einen Syntaxfehler des Codes liefert er auch gleich mit.
    //-Ist der Code noch Pascal, steht nur das in den Problemen.
    public static List<ReportCodeProblem> Find(Report AReport, string ACode)
    {
        List<ReportCodeProblem> LProblems = new List<ReportCodeProblem>();
        // Pascal code is neither parsed nor checked against the events, so this single entry is
        // the whole result.
        if (PascalConverter.IsPascal(ACode))
        {
            LProblems.Add(new ReportCodeProblem { Text = "Der Code ist noch Pascal und bleibt ohne Wirkung" });
            return LProblems;
        }
        List<ScriptNode>? LTree = null;
        try
        {
            LTree = new ScriptParser(ACode).ParseModule();
        }
        catch (EReportScript LSyntax)
        {
            // The "Zeile n, Spalte m: " prefix is removed only when the exception has a line,
            // because Line and Column are stored separately; otherwise the message stays whole.
            string LText = LSyntax.Line > 0
                ? Regex.Replace(LSyntax.Message, @"^Zeile \d+, Spalte \d+: ", "")
                : LSyntax.Message;
            LProblems.Add(new ReportCodeProblem { Line = LSyntax.Line, Column = LSyntax.Column, Text = LText });
        }
        // If parsing failed, LNames stays empty and the event checks below are skipped, since
        // otherwise every event would be reported as missing.
        HashSet<string> LNames = new HashSet<string>();
        if (LTree != null)
        {
            foreach (ScriptNode LDef in LTree)
            {
                // Only definitions in the top-level list count; the first one of a name is kept
                // and each later one is reported.
                if (LDef.Kind == ScriptNodeKind.nkDef && !LNames.Add(LDef.Text))
                    LProblems.Add(new ReportCodeProblem
                    {
                        Line = LDef.Line,
                        Column = LDef.Column,
                        Text = "Die Funktion \"" + LDef.Text + "\" gibt es schon weiter oben"
                    });
            }
            //-Ein Funktionsaufruf im Code, der weder auf eine Funktion des Codes noch auf
            //-eine eingebaute Funktion zeigt
            foreach (ScriptNode LCall in from N in LTree from D in Deep(N) where D.Kind == ScriptNodeKind.nkCall && !LNames.Contains(D.Text) && !ReportScript.FUNCTIONS.Contains(D.Text.ToLowerInvariant()) select D)
                LProblems.Add(new ReportCodeProblem
                {
                    Line = LCall.Line,
                    Column = LCall.Column,
                    Text = "Die Funktion \"" + LCall.Text + "\" gibt es nicht"
                });
        }
        // The elements are walked even after a syntax error, so the VisibleIf formulas are still
        // checked.
        foreach (ReportElement LElement in Elements(AReport))
        {
            if (LTree != null)
                foreach (ReportEvent LEvent in Enum.GetValues<ReportEvent>())
                {
                    // An empty event name means no function is assigned and is not checked.
                    if (LElement.GetEvent(LEvent) != "" && !LNames.Contains(LElement.GetEvent(LEvent)))
                        LProblems.Add(new ReportCodeProblem
                        {
                            Element = LElement,
                            Text = string.Format("{0}: Die Funktion \"{1}\" für {2} fehlt im Code", LElement.Name,
                                LElement.GetEvent(LEvent), ReportElementsConst.EVENT_NAME[(int)LEvent])
                        });
                }
            if (LElement.VisibleIf.Trim() != "")
            {
                try
                {
                    // Only the syntax of the trimmed formula is checked; it is not evaluated.
                    ReportScript.Parse(LElement.VisibleIf.Trim());
                }
                catch (EReportScript LErr)
                {
                    LProblems.Add(new ReportCodeProblem
                        { Element = LElement, Text = LElement.Name + ", Sichtbar wenn: " + LErr.Message });
                }
            }
        }
        return LProblems;
    }

    //-Die ganze Abstammung eines Knotens, er selbst voran
    private static IEnumerable<ScriptNode> Deep(ScriptNode ANode)
    {
        // Pre-order: the node, then recursively its Items, Body and Else in that order.
        yield return ANode;
        foreach (ScriptNode LKid in ANode.Items.Concat(ANode.Body).Concat(ANode.Else).SelectMany(N => Deep(N)))
            yield return LKid;
    }

    //-Die Elemente, die Events haben: seine Seiten, die Bereiche und deren Elemente
    internal static IEnumerable<ReportElement> Elements(Report AReport)
    {
        // Order: each page, then each of its bands, directly followed by that band's items.
        for (int I = 0; I < AReport.PageCount; I++)
        {
            yield return AReport[I];
            for (int B = 0; B < AReport[I].BandCount; B++)
            {
                yield return AReport[I][B];
                for (int L = 0; L < AReport[I][B].ItemCount; L++)
                    yield return AReport[I][B].Items(L);
            }
        }
    }
}
