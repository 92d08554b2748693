/*
 * Rewrites each band's old type and kind names as band types, treating a band plus the ChildBand
 * entries after it as one unit. Master units become data bands with child details. Headers and
 * footers become report, page or plain headers and footers. Group footers take their keys from the
 * group headers above the preceding master.
 */
using System;
using System.Collections.Generic;


namespace Zentevik.Report
{
  internal static class ReportOldBands
  {
    /// <summary>
    /// Konvertuje na novou verzi, pro rozpoznání starých pásů je nutné vrátit řízení, aby proběhlo VerifyBands.
    /// </summary>
    public static void Convert(ReportPage APage)
    {
      List<ReportBand> lBands = APage.FBands;
      //-- Údaje pro stará grupová footery
      var lMasterIndexList = new List<int>();

      // The index may run past the end; the type and the optional kind are compared with SameText.
      bool GroupIs(int AIndex, string AType, string AKind = "") =>
        AIndex < lBands.Count && lBands[AIndex].FOldType.SameText(AType) && (AKind == "" || lBands[AIndex].FOldKind.SameText(AKind));

      // Returns the last index of the unit that starts at AIndex.
      int GroupEnd(int AIndex)
      {
        while (GroupIs(AIndex + 1, "ChildBand"))
          AIndex++;
        return AIndex;
      }

      void GroupSet(int AFirst, BandType AType, ReportDataSet? ASource, string AGroup, bool ARepeat)
      {
        for (int j = AFirst; j <= GroupEnd(AFirst); j++)
        {
          lBands[j].FType = AType;
          lBands[j].FGroup = AGroup;
          lBands[j].FRepeat = ARepeat;
          if (ASource != null)
            lBands[j].FDataSet = ASource;
        }
      }

      // Scans from AIndex in the given direction (+1 down, -1 up) for the nearest MasterBand and
      // returns its data set, or null.
      ReportDataSet? FindSource(int AIndex, int AStep)
      {
        for (AIndex += AStep; AIndex >= 0 && AIndex < lBands.Count; AIndex += AStep)
          if (GroupIs(AIndex, "MasterBand"))
            return lBands[AIndex].FDataSet;
        return null;
      }

      //-- Master - Detail
      for (int i = 0; i < lBands.Count; i = GroupEnd(i) + 1)
      {
        string lOldKind = lBands[i].FOldKind.ToLowerInvariant();

        if (GroupIs(i, "MasterBand"))
        {
          //-- Master
          lBands[i].FType = BandType.btData;
          //-- Detail
          for (int j = i + 1; j <= GroupEnd(i); j++)
          {
            lBands[j].FType = BandType.btChild;
            var lBand = lBands[j];
            if (lBand.FDataSet == null)
              lBand.FDataSet = lBands[i].FDataSet;
          }
          //-- Záhlaví skupin
          lMasterIndexList.Clear();
          // Collects group header indices upward, nearest first, stopping at an empty group;
          // earlier GroupSet calls have already emptied the group of non-group headers.
          for (int j = i - 1; j >= 0; j--)
          {
            if (lBands[j].FGroup == "")
              break;
            if (GroupIs(j, "HeaderBand", "group"))
              lMasterIndexList.Add(j);
          }
        }
        else if (GroupIs(i, "HeaderBand"))
        {
          if (lOldKind == "report")
            GroupSet(i, BandType.btReportHeader, null, "", false);
          else if (lOldKind == "page")
            GroupSet(i, BandType.btPageHeader, null, "", false);
          else
          {
            int j = i;
            // Skips consecutive group header units; the header keeps its group only if they are
            // followed by a MasterBand with a data set.
            while (GroupIs(j, "HeaderBand", "group"))
              j = GroupEnd(j) + 1;
            bool isGroup = lOldKind == "group" && GroupIs(j, "MasterBand") && lBands[j].FDataSet != null;
            GroupSet(i, BandType.btHeader, FindSource(i, 1), isGroup ? lBands[i].FGroup : "", lOldKind == "data");
          }
        }
        else if (GroupIs(i, "FooterBand"))
        {
          if (lOldKind == "report")
            GroupSet(i, BandType.btReportFooter, null, "", false);
          else if (lOldKind == "page")
            GroupSet(i, BandType.btPageFooter, null, "", false);
          else
          {
            string lGroup = "";
            // With headers G1 above G2 above a master, the first group footer gets G2 and the next
            // G1; any other footer clears the list.
            if (lOldKind == "group" && lMasterIndexList.Count > 0)
            {
              lGroup = lBands[lMasterIndexList[0]].FGroup;
              lMasterIndexList.RemoveAt(0);
            }
            else
              lMasterIndexList.Clear();
            GroupSet(i, BandType.btFooter, FindSource(i, -1), lGroup, false);
          }
        }
      }
    }
  } // ReportOldBands
} // Zentevik.Report
