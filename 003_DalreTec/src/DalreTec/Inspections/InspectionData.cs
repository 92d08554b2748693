/*
 * Holds one inspection's id, status, issue number, title and company name.
 */
using DalreTec.Base;
using DalreTec.Module;

namespace DalreTec.Inspections;

public class InspectionData : NiceViewData
{
    public uint Id;
    public DataStatus Status;
    public string IssueNo = "";
    public string Title = "";
    public string Company = "";
}
