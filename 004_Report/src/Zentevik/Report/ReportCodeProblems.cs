using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Zentevik.Controls;

namespace Zentevik.Report;

//-Die Leiste unten im Code, in der alles steht, was an der Pruefung nicht stimmt.
//-Ein Klick meldet das Problem, damit zu der Stelle im Code oder zum Element
//-gesprungen werden kann.
public class ReportCodeProblems : AcListBox
{
    //-Ein Klick auf ein Problem der Liste
    public event Action<ReportCodeProblem> OnGoto;

    public ReportCodeProblems()
    {
        Dock = DockStyle.Bottom;
        IntegralHeight = false;
        BorderStyle = BorderStyle.FixedSingle;
        Visible = false;
    }

    public void Show(List<ReportCodeProblem> AProblems)
    {
        BeginUpdate();
        Items.Clear();
        if (AProblems.Count == 0)
            Items.Add("Keine Fehler gefunden");
        else
            Items.AddRange(AProblems.ToArray());
        EndUpdate();
        //-Nur so hoch, wie es Eintraege gibt, damit der Code nicht zugedrueckt wird
        Height = (ItemHeight * Math.Min(6, Math.Max(2, Items.Count))) + ReportUi.S(this, 6);
        Visible = true;
    }

    protected override void OnMouseClick(MouseEventArgs AE)
    {
        base.OnMouseClick(AE);
        // A click below the last item gives -1.
        int LIndex = IndexFromPoint(AE.Location);
        if (LIndex >= 0 && Items[LIndex] is ReportCodeProblem LProblem)
            OnGoto?.Invoke(LProblem);
    }
}
