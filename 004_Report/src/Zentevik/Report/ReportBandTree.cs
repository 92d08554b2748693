/*
 * Turns a page's flat band list into a nesting tree in ordered passes. Data and child bands become
 * loops first, then headers and footers attach to loops or their groups, grouped footers are
 * matched bottom up, and finally each rank-1 band becomes a node. The owner and group maps filled
 * on the way answer later queries for a band's loop, group and parent. Each pass reads maps filled
 * by earlier ones, so the passes must keep their order.
 */
using System.Collections.Generic;
using System.Drawing.Printing;
using System.Linq;

namespace Zentevik.Report
{
  internal class ReportBandTree
  {
    public readonly List<ReportNode> Roots = [];
    /// <summary>
    /// Maps each placed band to its loop; a loop's own band maps to that loop, which is how IsRow
    /// recognises row bands.
    /// </summary>
    private readonly Dictionary<ReportBand, ReportLoop> FOwner = [];
    /// <summary>
    /// Filled only once all footers are placed, mapping every group header and footer to its group.
    /// </summary>
    private readonly Dictionary<ReportBand, ReportGroup> FGroups = [];
    private readonly List<ReportLoop> FLoops = [];

    public ReportBandTree(ReportPage APage)
    {
      // Each data band starts a new root loop, and child bands below it nest within that root
      // until the next data band.
      ReportLoop? lRoot = null;
      for (int i = 0; i < APage.BandCount; i++)
      {
        ReportBand lBand = APage[i];
        if (lBand.Type == BandType.btData)
          lRoot = AddLoop(lBand, null);
        else if (lBand.Type == BandType.btChild)
        {
          // A child band with a data set joins an existing loop over the same source in this root
          // tree; one without a data set joins the root loop.
          ReportLoop? lOwner = lBand.DataSet != null && lRoot != null ? Find(lRoot, lBand.DataSet) : lRoot;
          if (lOwner != null)
            FOwner[lBand] = lOwner;
          else if (lRoot is null)
            lRoot = AddLoop(lBand, null);
          else
            AddLoop(lBand, MasterOf(lRoot, lBand.DataSet));
        }
      }

      for (int i = 0; i < APage.BandCount; i++)
      {
        ReportBand lBand = APage[i];
        if (lBand.Type == BandType.btHeader)
          AddHeader(APage, lBand, i);
        else if (lBand.Type == BandType.btFooter)
          AddFooter(APage, lBand, i);
      }

      // Walked bottom up so the outermost group footer comes first; a footer-only group made from
      // it is inserted before groups made from footers above it, keeping the groups ordered from
      // outer to inner.
      for (int i = APage.BandCount - 1; i >= 0; i--)
        if (APage[i].Type == BandType.btFooter && APage[i].Group.Trim() != "" && FOwner.TryGetValue(APage[i], out var lLoop) && IsFooter(APage, i, lLoop))
          AddGroupFooter(lLoop, APage[i]);

      foreach (var lLoop in FLoops)
        foreach (var lGroup in lLoop.Groups)
        {
          // Footers were appended bottom up, so reversing them restores page order.
          lGroup.Footers.Reverse();
          foreach (var lBand in lGroup.Headers.Concat(lGroup.Footers))
            FGroups[lBand] = lGroup;
        }

      for (int i = 0; i < APage.BandCount; i++)
      {
        ReportBand lBand = APage[i];
        if (ReportPage.BandRank(lBand) == 1)
        {
          ReportLoop? lLoop = FLoops.Find(L => L.Band == lBand);
          ReportLoop? lParent = lLoop != null ? lLoop.Parent : FOwner.GetValueOrDefault(lBand);
          // Loop bands always get a node; other bands get one only when unowned or not attached as
          // a header, footer or group band of their loop.
          if (lLoop != null || lParent is null || !lParent.Headers.Contains(lBand) && !lParent.Footers.Contains(lBand) && !FGroups.ContainsKey(lBand))
            (lParent?.Nodes ?? Roots).Add(new() { Band = lBand, Loop = lLoop });
        }
      }
    }

    private ReportLoop AddLoop(ReportBand ABand, ReportLoop? AParent)
    {
      var lLoop = new ReportLoop() { Band = ABand, Parent = AParent, Source = ABand.DataSet! };
      FLoops.Add(lLoop);
      FOwner[ABand] = lLoop;
      return lLoop;
    }

    private static ReportLoop RootOf(ReportLoop ALoop)
    {
      while (ALoop.Parent != null)
        ALoop = ALoop.Parent;
      return ALoop;
    }

    /// <summary>
    /// Only loops whose topmost ancestor is ARoot match, so equal sources under different data
    /// bands stay apart.
    /// </summary>
    private ReportLoop? Find(ReportLoop ARoot, ReportDataSet ASource) =>
      FLoops.Find(L => L.Source == ASource && RootOf(L) == ARoot);

    private ReportLoop MasterOf(ReportLoop ARoot, ReportDataSet ASource)
    {
      // Walks up the master chain: a loop over the direct master is preferred, then one over that
      // master's master, and so on.
      for (ReportDataSet? lSource = ASource.MasterSource; lSource != null; lSource = lSource.MasterSource)
      {
        ReportLoop? lLoop = Find(ARoot, lSource);
        if (lLoop != null)
          return lLoop;
      }
      return ARoot;
    }

    #region Header

    private void AddHeader(ReportPage APage, ReportBand ABand, int AIndex)
    {
      ReportLoop? lOwner = null;
      // A header without a data set takes the first data or child band below it; a header with a
      // data set keeps scanning for a loop over the same source.
      for (int j = AIndex + 1; j < APage.BandCount && lOwner is null; j++)
        if (APage[j].Type is BandType.btData or BandType.btChild)
        {
          ReportLoop? lLoop = FLoops.Find(L => L.Band == APage[j]);
          if (ABand.DataSet is null)
          {
            lOwner = lLoop;
            if (lLoop is null)
              FOwner[ABand] = FOwner[APage[j]];
            break;
          }
          else if (lLoop != null && lLoop.Source == ABand.DataSet)
            lOwner = lLoop;
        }
      // With no loop below, a header with a data set may still be owned by a matching loop above,
      // but it joins no header list or group.
      if (lOwner is null)
      {
        if (ABand.DataSet != null)
        {
          ReportLoop? lFound = Above(APage, ABand, AIndex);
          if (lFound != null)
            FOwner[ABand] = lFound;
        }
        return;
      }
      else
        FOwner[ABand] = lOwner;

      string lKey = ABand.Group.Trim();
      if (lKey == "")
        lOwner.Headers.Add(ABand);
      else
      {
        // Headers whose trimmed keys match under ReportUtils.SameText share one group.
        ReportGroup? lGroup = lOwner.Groups.Find(G => ReportUtils.SameText(G.Key, lKey));
        if (lGroup is null)
          lOwner.Groups.Add(lGroup = new() { Key = lKey });
        lGroup.Headers.Add(ABand);
      }
    }

    #endregion

    #region Footer

    private void AddFooter(ReportPage APage, ReportBand ABand, int AIndex)
    {
      ReportLoop? lOwner = Above(APage, ABand, AIndex);
      if (lOwner is null)
        return;
      FOwner[ABand] = lOwner;
      // Grouped footers are placed later by the constructor's bottom-up pass.
      if (ABand.Group.Trim() == "")
        lOwner.Footers.Add(ABand);
    }

    private ReportLoop? Above(ReportPage APage, ReportBand ABand, int AIndex)
    {
      // Finds the nearest owned data or child band above, matching the band's data set when it has
      // one.
      for (int j = AIndex - 1; j >= 0; j--)
        if (APage[j].Type is BandType.btData or BandType.btChild)
        {
          ReportLoop? lLoop = FOwner.GetValueOrDefault(APage[j]);
          if (lLoop != null && (ABand.DataSet is null || lLoop.Source == ABand.DataSet))
            return lLoop;
        }
      return null;
    }

    private static bool IsFooter(ReportPage APage, int AIndex, ReportLoop ALoop) =>
      ALoop.Band.Index < AIndex;

    private static void AddGroupFooter(ReportLoop ALoop, ReportBand ABand)
    {
      string lKey = ABand.Group.Trim();
      ReportGroup? lGroup = ALoop.Groups.Find(G => ReportUtils.SameText(G.Key, lKey));
      if (lGroup is null)
      {
        // The new group goes after the last group that has footers: with A (header only) and B
        // (footered) it lands at index 2; with none footered, at 0.
        int lIndex = 0;
        for (int j = 0; j < ALoop.Groups.Count; j++)
          if (ALoop.Groups[j].Footers.Count > 0)
            lIndex = j + 1;
        ALoop.Groups.Insert(lIndex, lGroup = new() { Key = lKey });
      }
      lGroup.Footers.Add(ABand);
    }

    #endregion

    /// <summary>
    /// Returns the loop to which the specified band belongs.
    /// </summary>
    public ReportLoop? LoopOf(ReportBand ABand) =>
      FOwner.GetValueOrDefault(ABand);

    /// <summary>
    /// Returns the group to which the specified band belongs or <c>null</c> if the band belongs to the body.
    /// </summary>
    public ReportGroup? GroupOf(ReportBand ABand) =>
      FGroups.GetValueOrDefault(ABand);

    /// <summary>
    /// Is the specified band the column body?
    /// </summary>
    public bool IsRow(ReportBand ABand) =>
      FOwner.TryGetValue(ABand, out ReportLoop? lLoop) && lLoop.Band == ABand;

    /// <summary>
    /// Returns the band that contains the specified band or <c>null</c> if the specified band is at the root.
    /// </summary>
    public ReportBand? ParentOf(ReportBand ABand)
    {
      ReportLoop? lLoop = LoopOf(ABand);

      if (lLoop is null)
        return null;
      else if (lLoop.Band == ABand || lLoop.Headers.Contains(ABand) || lLoop.Footers.Contains(ABand) || FGroups.ContainsKey(ABand))
        return lLoop.Parent?.Band;
      else
        return lLoop.Band;
    }
  } // ReportBandTree
} // Zentevik.Report
