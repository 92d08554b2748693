/*
 * Status, vendor link and action values for part imports and returns, plus a callback reporting a
 * quantity for a part number.
 */
namespace DalreTec.Parts
{
	public enum ImporterType { itUnknown, itInsert, itUpdate, itDeactivate }
	public enum ImporterStatus { isUnknown, isOk, isWarning, isError, isDone }
	public enum ImporterVendorStatus { ivsEmpty, ivsUnknown, ivsNotLinked, ivsLinked }
	public enum PartReturnAction { praCorrection, praContainment, praScrap, praReturn }

	public delegate void QuantityChangedHandler(object sender, string partNo, int quantity);
}
