using System.Windows.Forms;

namespace DalreTec.Base;

// Meldungsfenster des Programms (Delphi: DX_Show*, MessageDlg)
public static class Dialogs
{
    /// <summary>
    /// This fixed caption is used only by ShowDialog and ShowError; the others take their title
    /// from Res.
    /// </summary>
    private const string Caption = "DalreTec Automotive";

    // Fehler mit OK-Button
    public static void DX_ShowError(string text)
    {
        MessageBox.Show(ActiveOwner(), text, Res.Term.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
    }

    // Warnung mit Rückfrage; Standard Ja/Nein/Abbrechen (Aufrufer prüfen auf Yes, einer auf Cancel)
    public static DialogResult DX_ShowExclamation(string text, MessageBoxButtons buttons = MessageBoxButtons.YesNoCancel)
    {
        // The result is returned as is; callers decide which button counts.
        return MessageBox.Show(ActiveOwner(), text, Res.Message.Warning, buttons, MessageBoxIcon.Exclamation);
    }

    // Hinweis mit OK-Button
    public static void DX_ShowInfo(string text)
    {
        MessageBox.Show(ActiveOwner(), text, Res.Term.Info, MessageBoxButtons.OK, MessageBoxIcon.Information);
    }

    // Rückfrage Ja/Nein
    public static DialogResult DX_ShowConfirmation(string text)
    {
        return MessageBox.Show(ActiveOwner(), text, Res.Term.Note, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
    }

    // Meldung mit frei wählbaren Buttons
    public static DialogResult ShowDialog(string text, MessageBoxButtons buttons = MessageBoxButtons.OK)
    {
        // Only a plain OK gets the info icon; every other button set shows a question icon.
        var icon = buttons == MessageBoxButtons.OK ? MessageBoxIcon.Information : MessageBoxIcon.Question;
        return MessageBox.Show(ActiveOwner(), text, Caption, buttons, icon);
    }

    // Fehler ohne Delphi-Präfix (MediaEditor)
    public static void ShowError(string text)
    {
        MessageBox.Show(ActiveOwner(), text, Caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
    }

    // Das aktive Formular als Besitzer, damit die Meldung davor bleibt
    private static IWin32Window ActiveOwner()
    {
        var form = Form.ActiveForm;
        // Returns null when no visible active form exists, so the box opens without an owner.
        return form is { IsDisposed: false, Visible: true } ? form : null;
    }
}
