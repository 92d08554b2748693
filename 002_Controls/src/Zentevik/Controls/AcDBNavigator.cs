using System;
using System.Windows.Forms;

namespace Zentevik.Controls;

/// <summary>
/// Shows a set of buttons to navigate and edit a AcDataSource table.
/// </summary>
public class AcDBNavigator : FlowLayoutPanel
{
    private AcDataSource? FDataSource;
    /// <summary>
    /// UpdateButtons refers to these buttons by fixed position 0–9, so that order has to match
    /// Glyphs and Hints.
    /// </summary>
    private readonly Button[] FButtons = new Button[10];
    private readonly ToolTip FToolTip = new();

    /// <summary>
    /// Kept in the same order as Hints and the button positions.
    /// </summary>
    private static readonly string[] Glyphs =
        { "|◀", "◀", "▶", "▶|", "+", "−", "▲", "✓", "✕", "↻" };

    private static readonly string[] Hints =
    {
        "Erster Datensatz",
        "Vorheriger Datensatz",
        "Nächster Datensatz",
        "Letzter Datensatz",
        "Datensatz einfügen",
        "Datensatz löschen",
        "Datensatz bearbeiten",
        "Bearbeitung speichern",
        "Bearbeitung abbrechen",
        "Daten aktualisieren",
    };

    public AcDBNavigator()
    {
        FlowDirection = FlowDirection.LeftToRight;
        WrapContents = false;
        Height = 27;
        Padding = Padding.Empty;

        for (int I = 0; I < FButtons.Length; I++)
        {
            AcNavigateBtn ABtn = (AcNavigateBtn)I;
            var AButton = new Button
            {
                Text = Glyphs[I],
                Width = 30,
                Height = 27,
                Margin = Padding.Empty,
                Tag = ABtn,
                FlatStyle = FlatStyle.System,
            };
            // The action is read back from the clicked button's Tag rather than from the loop
            // variable.
            AButton.Click += (s, e) => BtnClick((AcNavigateBtn)((Button)s!).Tag!);
            FToolTip.SetToolTip(AButton, Hints[I]);
            FButtons[I] = AButton;
            Controls.Add(AButton);
        }
        // With no source yet, every button starts disabled.
        UpdateButtons();
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            // Clearing the source detaches both event handlers.
            DataSource = null;
        }
        base.Dispose(disposing);
    }

    public AcDataSource? DataSource
    {
        get => FDataSource;
        set
        {
            // Handlers are moved from the old source to the new one, so only the current source
            // updates the buttons.
            if (FDataSource != null)
            {
                FDataSource.StateChange -= SourceChanged;
                FDataSource.DataChange -= SourceDataChanged;
            }
            FDataSource = value;
            if (FDataSource != null)
            {
                FDataSource.StateChange += SourceChanged;
                FDataSource.DataChange += SourceDataChanged;
            }
            UpdateButtons();
        }
    }

    public void SetVisibleButtons(params AcNavigateBtn[] buttons)
    {
        // Shows only the buttons listed; a call with no arguments hides all ten.
        for (int I = 0; I < FButtons.Length; I++)
            FButtons[I].Visible = System.Linq.Enumerable.Contains(buttons, (AcNavigateBtn)I);
    }

    /// <summary>
    /// Also callable from code; it does nothing without a source, and Delete runs only after the
    /// user confirms.
    /// </summary>
    public void BtnClick(AcNavigateBtn btn)
    {
        if (FDataSource == null)
            return;
        switch (btn)
        {
            case AcNavigateBtn.nbFirst: FDataSource.First(); break;
            case AcNavigateBtn.nbPrior: FDataSource.Prior(); break;
            case AcNavigateBtn.nbNext: FDataSource.Next(); break;
            case AcNavigateBtn.nbLast: FDataSource.Last(); break;
            case AcNavigateBtn.nbInsert: FDataSource.Append(); break;
            case AcNavigateBtn.nbDelete:
                if (MessageBox.Show("Datensatz löschen?", "Bestätigung", MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.OK)
                    FDataSource.Delete();
                break;
            case AcNavigateBtn.nbEdit: FDataSource.Edit(); break;
            case AcNavigateBtn.nbPost: FDataSource.Post(); break;
            case AcNavigateBtn.nbCancel: FDataSource.Cancel(); break;
            case AcNavigateBtn.nbRefresh: FDataSource.Refresh(); break;
        }
        UpdateButtons();
    }

    private void SourceChanged(object? sender, EventArgs e)
    {
        UpdateButtons();
    }

    private void SourceDataChanged(object? sender, AcField? field)
    {
        // Only notifications that carry no field refresh the buttons; field-level notifications
        // leave them as they are.
        if (field == null)
            UpdateButtons();
    }

    private void UpdateButtons()
    {
        // An inactive source is treated like having no source, so every button is disabled.
        bool HasSource = FDataSource != null && FDataSource.State != AcDataState.dsInactive;
        bool AEditing = HasSource && FDataSource!.Editing;
        bool AAtBof = !HasSource || FDataSource!.Bof;
        bool AAtEof = !HasSource || FDataSource!.Eof;
        bool AEmpty = !HasSource || FDataSource!.RecordCount == 0;

        // First and Prior turn off at the beginning and Next and Last at the end. Delete and Edit
        // need records, Edit also needs the source not to be editing, and Post and Cancel are
        // enabled only while it is editing.
        FButtons[0].Enabled = HasSource && !AAtBof;                 // First
        FButtons[1].Enabled = HasSource && !AAtBof;                 // Prior
        FButtons[2].Enabled = HasSource && !AAtEof;                 // Next
        FButtons[3].Enabled = HasSource && !AAtEof;                 // Last
        FButtons[4].Enabled = HasSource;                            // Insert
        FButtons[5].Enabled = HasSource && !AEmpty;                 // Delete
        FButtons[6].Enabled = HasSource && !AEditing && !AEmpty;    // Edit
        FButtons[7].Enabled = AEditing;                             // Post
        FButtons[8].Enabled = AEditing;                             // Cancel
        FButtons[9].Enabled = HasSource;                            // Refresh
    }
}
