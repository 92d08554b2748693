namespace DalreTec.Parts;

public enum ImporterStatus { NoPart, NoStocking, PartOk, UpdatePart, MakePart }
public enum ImporterVendorStatus { NoVendor, OtherVendor, SameVendor, DefaultVendor, Unknown }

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
