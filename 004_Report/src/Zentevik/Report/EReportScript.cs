/*
 * Exceptions for report scripts: a positive line number prefixes line and column to the message,
 * and EScriptSteps reports exceeding the step count.
 */
using System;

namespace Zentevik.Report
{
public class EReportScript:Exception
{
    public int Line;
    public int Column;

    public EReportScript(string AMessage, int ALine = 0, int AColumn = 0): base(ALine > 0 ? $"Zeile {ALine}, Spalte {AColumn}: {AMessage}" : AMessage)
    {
        Line = ALine;
        Column = AColumn;
    }
}

public class EScriptSteps:EReportScript
{
    public EScriptSteps(int ALine, int AColumn): base("Das Skript braucht zu viele Schritte", ALine, AColumn)
    {
    }
}
}
