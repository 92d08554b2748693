using System;

namespace DalreTec.Orders 
{
  /// <summary>
  /// Zustand einer Bestellung oder einer Position. Rein aus dem Zieldatum
  /// gegen heute gerechnet: eine überfällige offene Position wird von
  /// selbst rot, ohne dass jemand sie markiert.
  /// 
  /// Grenzen bewusst grob gehalten: überfällig, bald fällig, alles Übrige.
  /// Keine Feinabstufung nach Tagen.
  /// </summary>
  public static class OrderState 
  {
    public const int Late   = 0;
    public const int Due    = 1;
    public const int InTime = 2;
    public const int Done   = 3;
    public const int None    = 4;
    public const int Closed  = 5;


    public const int DueDays = 7;


    public static int OfLine(decimal quantity, decimal delivered, DateTime? target, DateTime today,
      bool cancelled = false, bool closed = false) 
    {
      // Order matters: cancelled beats everything, and a fully or over-delivered line is done even
      // when closed. A zero quantity with nothing delivered counts as done.
      if (cancelled) return None;
      if (delivered >= quantity) return Done;
      if (closed) return Closed;
      if (target == null) return InTime;
      if (target.Value.Date < today.Date) return Late;
      // The window is inclusive. If today is the 10th, a target of the 17th is due, the 18th is in
      // time and the 9th is late.
      if (target.Value.Date <= today.Date.AddDays(DueDays)) return Due;
      return InTime;
    }


    public static string Text(int state) 
    {
      switch (state) {
      case Late:   return "überfällig";
      case Due:    return "bald fällig";
      case InTime: return "in Zeit";
      case Done:   return "erledigt";
      case None:   return "storniert";
      case Closed: return "geschlossen";
      default:     return "";
      }
    }
  }
}
