/*
 * Holds one company's values as plain public fields, with every string starting empty instead of
 * null.
 */
using DalreTec.Base;

namespace DalreTec.Companies;

public sealed class CompanyData
{
    public DataStatus State;
    public CompanyRelation Relation;
    public int ActiveParts;
    public string Id = "";
    public string Name = "";
    public string Phone = "";
    public string CountryCode = "";
}
