using Zentevik.Controls;
using System.Windows.Forms;

namespace DalreTec.Base;

// verdrahtet die Yes/No/Cancel-Buttons eines Formulars: sie setzen DialogResult und schließen das Formular, wenn es nicht modal ist
public static class ModalButtons
{
    public static void Wire(Form form, AcButton? yes, AcButton? no, AcButton? cancel)
    {
        Hook(form, yes, DialogResult.Yes);
        Hook(form, no, DialogResult.No);
        Hook(form, cancel, DialogResult.Cancel);
    }

    private static void Hook(Form form, AcButton? button, DialogResult result)
    {
        if (button == null) return;
        // WinForms already closes a modal form when DialogResult is set, so only a modeless form
        // needs the explicit Close.
        button.Click += (_, _) =>
        {
            form.DialogResult = result;
            if (!form.Modal) form.Close();
        };
    }

    /// <summary>
    /// OK also counts as accepted, though the wired buttons only ever set Yes.
    /// </summary>
    public static bool Accepted(DialogResult result) => result == DialogResult.Yes || result == DialogResult.OK;
}
