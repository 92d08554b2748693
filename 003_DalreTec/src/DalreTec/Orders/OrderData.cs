using System;
using DalreTec.Base;

namespace DalreTec.Orders 
{
  /// <summary>
  /// Eine Bestellung für das Listenfeld: Kopf plus der Stand über ihre
  /// Positionen. Die Ampel wird, außer für einen gelöschten Kopf, aus den
  /// Positionen gerechnet.
  /// </summary>
  public sealed class OrderData 
  {
    public string     Id = "";
    public string     Customer = "";
    public DataStatus State;
    public DateTime?  Date;
    public bool       IsStanding;

    /// <summary>Zahl der Positionen insgesamt.</summary>
    public int Lines;

    /// <summary>Zahl der Positionen, die offen sind (storniert und geliefert nicht mitgezählt).</summary>
    public int OpenLines;

    /// <summary>Zahl der offenen Positionen mit überfälligem Zieldatum.</summary>
    public int LateLines;

    /// <summary>Zahl der offenen Positionen, deren Zieldatum bald fällig ist.</summary>
    public int DueLines;

    /// <summary>Das früheste Zieldatum über alle offenen Positionen.</summary>
    public DateTime? NextDate;


    /// <summary>
    /// Ampel der Bestellung: ein gelöschter Kopf gilt als storniert; sonst
    /// schlägt überfällig bald fällig schlägt in Zeit; gar keine offene
    /// Position bedeutet erledigt.
    /// </summary>
    public int Light 
    {
      get {
        // Any status from dsDeleted upward counts as cancelled, whatever the lines say. This
        // relies on the order of the DataStatus values.
        if (this.State >= DataStatus.dsDeleted) return OrderState.None;
        // One late line is enough to mark the whole order late.
        if (this.LateLines > 0) return OrderState.Late;
        if (this.DueLines > 0) return OrderState.Due;
        // An order without any lines is in time, not done.
        if (this.Lines > 0 && this.OpenLines == 0) return OrderState.Done;
        return OrderState.InTime;
      }
    }
  }
}
