/*
 * Connects DB controls to the AcDataSource fields of their form, matching each control to the
 * source whose name is in its AccessibleDescription. FindSources gathers the sources by reflection
 * and builds the dictionary that Attach needs. Attach walks the control tree and sets DataSource
 * on unbound controls. Fill pushes a DataRow into the controls of one source: bound fields
 * re-read, unbound ones get the column value. IntOrNull and SingleColumn are small helpers for
 * combo boxes and grids.
 */
using System.Data;
using System.Globalization;
using System.Reflection;
using Zentevik.Controls;

namespace DalreTec.Base;

// Verbindet die DB-Steuerelemente eines Formulars mit seinen AcDataSource-Feldern.
// Ein Steuerelement gehört zu der Quelle, deren Name in seiner AccessibleDescription steht ("EditorSource", ...).
public static class DbBinding
{
    // Alle AcDataSource-Felder des Formulars (auch geerbte), Schlüssel ohne führenden Unterstrich
    // und mit großem Anfangsbuchstaben: _editorSource und EditorSource heißen beide "EditorSource"
    public static Dictionary<string, AcDataSource> FindSources(Control owner)
    {
        var sources = new Dictionary<string, AcDataSource>();

        // Walks from the form's own type up to, but not including, Control; DeclaredOnly reads
        // each level's fields once. Derived types come first, so on a name clash the field of the
        // most derived class wins.
        for (var type = owner.GetType(); type != null && type != typeof(Control); type = type.BaseType)
        {
            var fields = type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);

            foreach (var field in fields)
            {
                // Fields that are declared as a source but hold null are skipped.
                if (!typeof(AcDataSource).IsAssignableFrom(field.FieldType) || field.GetValue(owner) is not AcDataSource source)
                    continue;

                var name = SourceName(field.Name);

                // A field named only with underscores gives "" and is skipped.
                if (name != "" && !sources.ContainsKey(name))
                    sources.Add(name, source);
            }
        }

        return sources;
    }

    private static string SourceName(string fieldName)
    {
        var name = fieldName.TrimStart('_');
        // "_editorSource" becomes "editorSource" and then "EditorSource".
        return name == "" ? "" : char.ToUpperInvariant(name[0]) + name.Substring(1);
    }

    // Setzt die DataSource aller noch ungebundenen DB-Steuerelemente, deren AccessibleDescription eine Quelle nennt
    public static void Attach(Control owner, Dictionary<string, AcDataSource> sources)
    {
        foreach (Control control in owner.Controls)
        {
            // The dictionary uses the default comparer, so the description must match the source
            // name exactly, including case.
            if (control.AccessibleDescription is { Length: > 0 } name && sources.TryGetValue(name, out var source))
            {
                switch (control)
                {
                    // The "== null" guards keep existing bindings, so Attach can run again without
                    // rebinding.
                    case AcDBEdit edit when edit.DataSource == null:
                        edit.DataSource = source;
                        break;
                    case AcDBComboBox combo when combo.DataSource == null:
                        combo.DataSource = source;
                        break;
                    case AcDBCheckBox check when check.DataSource == null:
                        check.DataSource = source;
                        break;
                    case AcDBDatePicker picker when picker.DataSource == null:
                        picker.DataSource = source;
                        break;
                    case AcDBRichEdit rich when rich.DataSource == null:
                        rich.DataSource = source;
                        break;
                    case AcDBGrid grid when grid.DataSource == null:
                        grid.DataSource = source;
                        break;
                    case AcDBChart chart when chart.DataSource == null:
                        chart.DataSource = source;
                        break;
                    case AcDBNavigator navigator when navigator.DataSource == null:
                        navigator.DataSource = source;
                        break;
                }
            }

            // Recurses into every child, bound or not, so controls inside panels and group boxes
            // are reached too.
            Attach(control, sources);
        }
    }

    // Zeigt die Werte von row in den DB-Steuerelementen der Quelle sourceName an.
    // Gebundene Steuerelemente lesen ihr Feld neu, ungebundene bekommen den Wert der Spalte DataField.
    public static void Fill(Control owner, DataRow row, string sourceName)
    {
        foreach (Control control in owner.Controls)
        {
            if (control.AccessibleDescription == sourceName)
                FillControl(control, row);

            Fill(control, row, sourceName);
        }
    }

    private static void FillControl(Control control, DataRow row)
    {
        // Only the five field controls have a link; grids, charts, navigators and other controls
        // fall to the default and are left alone.
        var (link, fieldName) = control switch
        {
            AcDBEdit edit => (edit.DataLink, edit.DataField),
            AcDBComboBox combo => (combo.DataLink, combo.DataField),
            AcDBCheckBox check => (check.DataLink, check.DataField),
            AcDBDatePicker picker => (picker.DataLink, picker.DataField),
            AcDBRichEdit rich => (rich.DataLink, rich.DataField),
            _ => ((AcFieldDataLink)null, "")
        };

        if (link == null || fieldName == "")
            return;

        // A control whose link already has a field re-reads it through Reset, and the row is not
        // used.
        if (link.Field != null)
        {
            link.Reset();
            return;
        }

        // If the row has no column for the field, the control keeps its current content.
        if (!row.Table.Columns.Contains(fieldName))
            return;

        var value = row[fieldName];

        switch (control)
        {
            case AcDBEdit edit:
                edit.Text = DisplayText(value);
                break;
            case AcDBComboBox combo:
                combo.ComboText = DisplayText(value);
                break;
            case AcDBCheckBox check:
                check.Checked = Dbv.Int(value) != 0;
                break;
            case AcDBDatePicker picker:
                picker.Date = Dbv.Date(value) ?? AcConst.NullDate;
                break;
            case AcDBRichEdit rich:
                rich.Content = Dbv.Str(value);
                break;
        }
    }

    private static string DisplayText(object value)
    {
        // A date at midnight shows as a short date only; any time part shows the full date and
        // time.
        if (value is DateTime date)
            return date.TimeOfDay == TimeSpan.Zero ? date.ToShortDateString() : date.ToString(CultureInfo.CurrentCulture);

        return value is DBNull ? "" : Convert.ToString(value, CultureInfo.CurrentCulture) ?? "";
    }

    // Ganzzahliger Wert einer Name=Wert-Auswahl oder DBNull, wenn nichts (Gültiges) gewählt ist
    public static object IntOrNull(AcDBComboBox box)
    {
        // Empty or non-numeric text gives DBNull, so "no choice" is stored as NULL.
        return int.TryParse(box.ComboText, NumberStyles.Integer, CultureInfo.InvariantCulture, out int value) ? value : DBNull.Value;
    }

    // Grid mit einer einzigen, schreibgeschützten Spalte ohne Kopf über die ganze Breite
    public static void SingleColumn(AcDBGrid grid, string field, int width)
    {
        grid.ColumnHeadersVisible = false;
        grid.RowHeadersVisible = false;
        grid.CellBorderStyle = DataGridViewCellBorderStyle.None;
        // The Fill mode makes the one column stretch across the whole grid, whatever width is
        // passed.
        grid.AddColumn("", field, width, "", HorizontalAlignment.Left, AcControlOptions.coReadOnly).AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
    }
}
