/*
 * Holds the values of one tree row: its kind, id, parent id, number, revision, name and status,
 * plus a Counter used by filtering. CopyFrom and Clone both copy field by field, and the strings
 * are shared.
 */
using DalreTec.Base;

namespace DalreTec.Works;

public sealed class WorkData {
   public StationNodeType NodeType;
   public ProcessType DocType;
   public int Id;
   public int ParentId;
   public string Nr = "";
   public string Revision = "";
   public string Description = "";
   public DataStatus State;
   public bool HasEditableChild;
   public bool Active;
   /// <summary>
   /// During filtering, Counter is 1 or 0 for a row's own match, and an area's Counter also adds
   /// the matches of every row beneath it.
   /// </summary>
   public int Counter;

   public void CopyFrom(WorkData source) {
      NodeType = source.NodeType;
      DocType = source.DocType;
      Id = source.Id;
      ParentId = source.ParentId;
      State = source.State;
      Nr = source.Nr;
      Revision = source.Revision;
      Description = source.Description;
      HasEditableChild = source.HasEditableChild;
      Active = source.Active;
      Counter = source.Counter;
   }

   public WorkData Clone() => (WorkData) MemberwiseClone();
} // class WorkData
