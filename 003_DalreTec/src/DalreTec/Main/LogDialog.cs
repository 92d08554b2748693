/*
 * Collects a logbook comment and an optional station. Execute refills the station list from the
 * database on every call, resets the form to the blank station entry and an empty comment, and
 * shows it modally. StationId then turns the selected entry's value into a station id, so callers
 * should read it only after Execute returned true.
 */
using System.Data;
using Zentevik.Controls;
using DalreTec.Base;

namespace DalreTec.Main;

/// <summary>
/// Neuer Logbucheintrag: Kommentar und, falls nötig, die betroffene Station (processes).
/// Das Logbuch schreibt den Eintrag nach <see cref="Execute"/> in die Tabelle logs.
/// </summary>
public class LogDialog : BaseDialog
{
    /// <summary>
    /// These controls are created in BuildControls, which the constructor calls first, so they
    /// exist before any other member runs.
    /// </summary>
    internal AcLabel StationLabel;
    internal AcComboBox StationBox;
    internal AcLabel CommentLabel;
    internal AcMemo MemoBox;

    public LogDialog()
    {
        BuildControls();
    }

    /// <summary>Die gewählte Station, null ohne Auswahl.</summary>
    public int? StationId => int.TryParse(StationBox.ComboText, out var id) && id > 0 ? id : null;

    /// <summary>Öffnet den Dialog leer; true, wenn gespeichert werden soll.</summary>
    public bool Execute()
    {
        LoadStations();
        // Index 0 is the placeholder " =0". Its value 0 fails the id > 0 test in StationId, so by
        // default no station is chosen.
        StationBox.ItemIndex = 0;
        MemoBox.Text = "";
        // Focus starts in the comment box.
        ActiveControl = MemoBox;
        var result = ShowDialog();
        // Yes and OK both confirm. A comment of only blanks returns false even then, so nothing is
        // logged.
        return (result == DialogResult.Yes || result == DialogResult.OK) && MemoBox.Text.Trim() != "";
    }

    // Stationen (keine Revisionen) als "Nr. Name=id", erster Eintrag: keine Station
    private void LoadStations()
    {
        StationBox.Items.Clear();
        StationBox.Items.Add(" =0");
        // Without a connection the list keeps only the placeholder.
        if (Connector == null)
            return;
        using var table = Connector.OpenQuery("SELECT id, no, name FROM processes WHERE (parent_id = 0) AND (active <> 0) ORDER BY no, name;");
        foreach (DataRow row in table.Rows)
        {
            // Items are name=value pairs, so an "=" inside the caption becomes "-" and cannot be
            // taken for the separator. For example, no 12, name A=B and id 7 give "12 A-B=7". Trim
            // drops the blank when no or name is empty.
            var caption = ((Convert.ToString(row["no"]) ?? "") + " " + (Convert.ToString(row["name"]) ?? "")).Trim().Replace("=", "-");
            StationBox.Items.Add(caption + "=" + Convert.ToString(row["id"]));
        }
    }

    private void BuildControls()
    {
        BuildFooter();
        SetButtons(Res.Command.Save);
        SuspendLayout();
        ClientSize = new Size(480, 320);
        Text = Res.Command.LogBook;
        FormBorderStyle = FormBorderStyle.FixedDialog;
        StartPosition = FormStartPosition.CenterParent;
        StationLabel = new AcLabel { Name = "StationLabel" };
        StationLabel.SetBounds(12, 14, 456, 15);
        StationLabel.AutoSize = true;
        StationLabel.Text = Res.Term.StationIfRequired;
        StationBox = new AcComboBox { Name = "StationBox" };
        StationBox.SetBounds(12, 34, 456, 23);
        // The name=value kind is what makes ComboText return the id that StationId parses.
        StationBox.ItemKind = ItemKind.ikNameValue;
        StationBox.TabIndex = 0;
        CommentLabel = new AcLabel { Name = "CommentLabel" };
        CommentLabel.SetBounds(12, 68, 456, 15);
        CommentLabel.AutoSize = true;
        CommentLabel.Text = Res.Term.Comment;
        MemoBox = new AcMemo { Name = "MemoBox" };
        MemoBox.SetBounds(12, 88, 456, 172);
        MemoBox.TabIndex = 1;
        Controls.Add(StationLabel);
        Controls.Add(StationBox);
        Controls.Add(CommentLabel);
        Controls.Add(MemoBox);
        FooterPanel.SendToBack();
        ResumeLayout(false);
    }
}
