/*
 * A plain mutable record for one part, whose public fields default to empty strings, zeros and the
 * created status.
 */
using DalreTec.Base;
using System.Windows.Forms;

namespace DalreTec.Parts {
    public sealed class PartData {
        public string Id = "";
        public string Revision = "";
        public string CustomerNr = "";
        public string Name = "";
        public string Category = "";
        public string Vendor = "";
        public int ImageId = 0;
        /// <summary>
        /// Starts as created; nothing here changes it.
        /// </summary>
        public DataStatus State = DataStatus.dsCreated;
        public double Stock = 0,
            Quantity = 0,
            Other = 0;
    }
}
