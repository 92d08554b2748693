/*
 * Keys that select booking and shipping information fields of dispatches.
 */
namespace DalreTec.Dispatches
{
	public enum BookingInfoValue { bvDate, bvReferenceNo, bvBookingOperator }
	public enum ShippingInfoValue { svDate, svShipperNo, svReferenceNo }
}
