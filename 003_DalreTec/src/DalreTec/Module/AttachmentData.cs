/*
 * Plain mutable record for one attachment, whose string fields start empty rather than null.
 */
namespace DalreTec.Module
{
    public sealed class AttachmentData
    {
        public uint Id;
        public string FileName = "";
        public string Hyperlink = "";
        public int GroupNo;
        public string UserName = "";
    }
}
