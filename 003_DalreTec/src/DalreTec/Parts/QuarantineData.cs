/*
 * Plain data holders for quarantine records: error and part pairs, per-error quantity summaries,
 * and detail rows whose numeric source code is shown as a resource term.
 */
using System;

namespace DalreTec.Parts;

public sealed class QuarantineErrorData
{
    public string ErrorNo = "";
    
    public string ErrorName = "";
}

public sealed class QuarantinePartData
{
    public string PartNo = "";
    
    public string PartName = "";
}

/// <summary>
/// String fields start as empty strings and counts as zero, so a freshly built instance holds no
/// nulls.
/// </summary>
public sealed class QuarantineSummaryData
{
    public int Quantity = 0;
    
    public string ErrorNo = "";
    
    public string ErrorText = "";
}

public sealed class QuarantineDetailData
{
    public DateTime DateCreated;

    public int Quantity = 0;
    
    public int Action = 0;

    public int Category = 0;
    
    public int Source = 0;
    
    /// <summary>
    /// Source 0, 1 and 2 map to the resource terms SRT, REP and OTH; any other value, such as 5 or
    /// -1, yields "---".
    /// </summary>
    public string SourceText
    {
        get
        {
            return Source switch
            {
                0 => Base.Res.Term.SRT,
                1 => Base.Res.Term.REP,
                2 => Base.Res.Term.OTH,
                _ => "---"
            };
        }
    }

    public string UserName = "";
    
    public string ErrorNo = "";
    
    public string ErrorText = "";
    
    public string Comment = "";
    
    public string ReferenceNo = "";
}
