/*
 * Field selectors for release records: identity, category, date, description, relation, company
 * numbers and name.
 */
namespace DalreTec.Releases
{
	public enum ReleaseField { rfId, rfCategory, rfDate, rfDescription, rfRelation, rfSupplierNo, rfCustomerNo, rfCompanyNo, rfCompanyName }
}
