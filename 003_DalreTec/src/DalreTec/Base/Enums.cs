/*
 * Shared enumerations for the application's base layer; several set explicit values, so their
 * numbers matter wherever they are stored or compared as integers.
 */
namespace DalreTec.Base
{
	public enum CompanyRelation { crSupplier, crCustomer, crBoth }
	public enum CompanyRelation2 { ctUndefined, ctSupplier, ctCustomer }
	public enum DisciplineType { dtNone, dt4D, dt8D }
	public enum GenericMethod { gmSimple, gmPair, gmPointer, gmObject }
	/// <summary>
	/// Starts at 1, so isDone is 2 and the default value 0 names no member.
	/// </summary>
	public enum InspectionStatus { isActive = 1, isDone }
	public enum IssueSource { isDelivery, isWarranty, isLaunch }
	public enum IssueType { itSupplier, itLogistics, itCustomer, itInternal }
	public enum NodeType { ntFolder, ntItem }
	public enum PartType { ptArticle = 1, ptProduct, ptMisc }
	public enum RejectActions { raQuarantine, raCorrection, raContainment, raScrap, raReturn }
	public enum ReleaseStatus { rsOpen, rsInterim, rsAccepted, rsRejected, rsNotRequired }
	public enum ModuleFilterMode { fmAll, fmParameter, fmView }
	/// <summary>
	/// Values are explicit and not contiguous; numbers such as 4 or 7 have no member.
	/// </summary>
	public enum ModuleId { miParts = 2, miIssues = 3, miCompanies = 5, miContacts = 6, miReleases = 8, miProcesses = 9, miDispatches = 15, miInvoices = 17, miOrders = 18 }
	public enum ModuleInfo
	{
		miModuleID, miTableName, miModuleCaption, miModuleName, miNoQuestion,
		miSupportsFilter, miSupportsHistory, miSupportsObject, miSupportsImage,
		miSupportsMail, miSupportsGroup, miSupportsDrag, miSupportsRating,
		miViewCount, miViewDefaultIndex, miViewName, miViewSql,
	}
	public enum ModuleRights { mrNone, mrVisitor, mrSupporter, mrUser, mrLeader, mrManager, mrAdmin }
	/// <summary>
	/// Flags combine with bitwise OR; smAll is 0, so HasFlag(smAll) is true for any value.
	/// </summary>
	[System.Flags] public enum SettingsSaveMode { smAll = 0, smGeneral = 1, smDatabase = 2, smLogin = 4, smUpdate = 8 }
	public enum UpdateSource { ulNone, ulFile, ulInternet }
	public enum CompanyBinding { cbNone, cbDirect, cbDirected, cbBailment }
	public enum DataStatus
	{
		/// <summary>
		/// dsUpdated = 4 continues the implicit count; dsDeleted = 6 skips 5 and dsBooked = 8 skips
		/// 7, after which dsArchived is 9 up to dsModified at 12.
		/// </summary>
		dsCreated, dsOpened, dsClosed, dsCancelled,	dsUpdated = 4,
		dsDeleted = 6, dsBooked = 8, dsArchived, dsLoaded, dsForwarded,	dsModified,
	}
}
