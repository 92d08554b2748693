/*
 * Carries the part history editor's values: one status index and a set of part strings that start
 * empty rather than null.
 */
using System.Windows.Forms;
using Zentevik.Connector;
using DalreTec.Base;
using DalreTec.Module;

namespace DalreTec.Releases
{
    public sealed class PartHistoryEditorData
    {
        public int StatusIndex;
        public string LoadedPartNo = "", IntPartNo = "", IntPartRev = "";
        public string PartName = "", ExtPartNo = "", ExtPartRev = "", Comment = "";
        public string OldPartNo = "", StatusComment = "";
    }
}
