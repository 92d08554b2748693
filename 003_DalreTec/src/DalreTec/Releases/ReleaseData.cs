/*
 * Plain data holder for one release entry: ids, state, target date, image id, title, company
 * number and name, category and company status, with the strings defaulting to empty.
 */
using DalreTec.Base;
using System;

namespace DalreTec.Releases;

public sealed class ReleaseData
{
  public uint Id;
  public uint ParentId;
  public DataStatus State;
  public CompanyRelation2 Relation;
  public DateTime TargetDate;
  public uint ImageId;
  public string Title = "";
  public string CompanyNo = "";
  public string CompanyName = "";
  public int CategoryId;
  public ReleaseStatus CompanyStatus;
}
