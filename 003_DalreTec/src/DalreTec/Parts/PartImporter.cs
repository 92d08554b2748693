/*
 * Holds one part record for import: part fields, vendor fields, import status values and a status
 * text.
 */
namespace DalreTec.Parts;

public sealed class ImporterRow
{
    public string PartNo = "";
    public string PartName = "";
    public string Revision = "";
    public double PartWeight;
    public int PartGroup;
    public string PartGroupText = "";
    public string VendorNo = "";
    public string VendorPartNo = "";
    public double VendorPrice;
    public string Program = "";
    public string PurchaseNo = "";
    public ImporterStatus Status;
    public ImporterVendorStatus VendorStatus;
    public string StatusText = "";
}
