/*
 * Plain data holder for one quarantine removal: part, error, quantities and stock flag.
 */
namespace DalreTec.Issues
{
    public sealed class QuarantineRemoveData
    {
        public int Quantity;
        public int QuantityToRemove;
		public bool InStock;
        public string PartNo = "";
        public string PartName = "";
        public string ErrorNo = "";
        public string ErrorName = "";
    }
}
