using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlTypes;
using System.Drawing.Imaging;
using Zentevik.Connector;
using Zentevik.Core;

namespace Zentevik.Report
{
  /***** DIE DATENQUELLEN EINES REPORTS *****/

  public class ReportData : ReportElement
  {
    private DbConnection? FConnection;
    private List<ReportDataSet> FItems;
    private Connector.Connector? FConnector;

    public ReportData(ReportElement AParent) : base(AParent)
    {
      Name = BaseName();
      FItems = new List<ReportDataSet>();
    }

    public override bool HasEvents()
      => false;

    public override String BaseName()
      => "Data";

    public override String TypeName()
      => "Daten";

    // #DEIXDWNXZC.1 Anzahl der enthaltenen Datenquellen
    public int Count
      => FItems.Count;

    // #DEIXDWNXZC.1 Eine Datenquelle lesen
    public ReportDataSet this[int AIndex]
      => FItems[AIndex];

    // #DEIXDWNXZC.1 Die Datenbankverbindung für die Abfragen der Daten
    public DbConnection? Connection
    {
      get
        => FConnection;
      set
      {
        // Queries are closed before the connection changes, so none stays open on the old one;
        // memory tables keep their rows. Assigning the same connection does nothing.
        if (value == FConnection)
          return;
        for (int I = 0; I < FItems.Count; I++)
          if (FItems[I] is ReportQuery)
            FItems[I].Close();
        FConnection = value;
      }
    }

    // #DEIXDWNXZC.1 Der Konnektor, der die Datenbankverbindung liefert
    public Connector.Connector? Connector
    {
      get
        => FConnector;
      set
      {
        FConnector = value;
        // A null connector also clears the connection, which closes open queries.
        Connection = value?.Connection;
      }
    }

    // #DEIXDWNXZC.1 Eine Datenquelle erstellen
    public ReportDataSet Add(Type AClass)
    {
      // AClass must be a ReportDataSet type with a public constructor taking the parent. Names are
      // not checked for duplicates here.
      ReportDataSet S = (ReportDataSet) Activator.CreateInstance(AClass, this)!;
      FItems.Add(S);
      return S;
    }

    // #DEIXDWNXZC.1 Eine Datenquelle entfernen
    public void Delete(ReportDataSet AItem)
    {
      // Links to the removed item are cleared first, so no data set keeps it as master. A change
      // is reported only if the item was in the list.
      for (int I = 0; I < FItems.Count; I++)
        if (FItems[I] is ReportQuery Q && Q.Master == AItem)
          Q.Master = null;
        else
          if (FItems[I] is ReportMemory M && M.Master == AItem)
            M.Master = null;
      if (FItems.Remove(AItem))
        Change(ReportChange.rcStructure);
    }

    // #DEIXDWNXZC.1 Ordnungszahl einer Datenquelle
    public int IndexOf(ReportDataSet AItem)
      => FItems.IndexOf(AItem);

    // #DEIXDWNXZC.1 #URLEVAXCGL Eine Datenquelle nach ihrem Namen suchen
    public ReportDataSet? Find(String AName)
    {
      // With duplicate names the first match wins; null when none matches.
      for (int I = 0; I < FItems.Count; I++)
        if (ReportUtils.SameText(FItems[I].Name, AName))
          return FItems[I];
      return null;
    }

    // #DEIXDWNXZC.1 Die Liste der Datenquellen ersetzen
    public List<ReportDataSet> Replace(List<ReportDataSet> AItems)
    {
      // The given list is taken over as is, without closing items or reporting a change. The old
      // list is returned so the caller can restore it.
      List<ReportDataSet> R = FItems;
      FItems = AItems;
      return R;
    }

    // #DEIXDWNXZC.1 Ereignisbehandlung für Eingaben
    public System.Func<string, object?>? OnParam
    {
      get;
      set;
    }
  }
}
