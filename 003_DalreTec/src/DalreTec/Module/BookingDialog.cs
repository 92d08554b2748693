/*
 * Lets the user move a quantity of stock from one location to another. Execute copies a
 * BookingOptions into the form and shows it modally. A change to either location combo goes
 * through LocationChanged, which keeps the fixed location on one side and suggests a new quantity,
 * while an edit to the quantity only revalidates. Limit works out the most that may be booked from
 * the source balance, an optional pair limit and the unlimited set, and Validate turns that into
 * messages and sets Locked. The _busy flag keeps the handlers quiet while the code sets combo
 * texts itself.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using Zentevik.Controls;
using DalreTec.Base;

namespace DalreTec.Module;

/// <summary>
/// Describes a book-transfer of stock: title, the locations that can be
/// booked, the defaults, the balances and an optional per-pair limit.
/// </summary>
public sealed class BookingOptions
{
    public string Title = "Umbuchen";
    public string Subject = "";
    public IReadOnlyList<string> Locations = Array.Empty<string>();
    public string DefaultFrom = "";
    public string DefaultTo = "";
    /// <summary>
    /// When set, one of the two locations must be this one: LocationChanged forces it onto the
    /// opposite side, and Validate rejects pairs without it.
    /// </summary>
    public string? FixedLocation;
    /// <summary>
    /// Stock per location; the default returns 0 for every location.
    /// </summary>
    public Func<string, decimal> Balance = _ => 0;
    /// <summary>
    /// Optional cap per from/to pair; a null delegate or a null result means no pair cap.
    /// </summary>
    public Func<string, string, decimal?>? Limit;
    /// <summary>
    /// Locations whose stock is no constraint. They are left out of the balance line and, as the
    /// source, are capped only by the pair limit.
    /// </summary>
    public IReadOnlyCollection<string> Unlimited = Array.Empty<string>();
    public string Legend = "";
    /// <summary>
    /// Extra text per pair, appended to the limit hint after a colon when it is non-empty.
    /// </summary>
    public Func<string, string, string>? Hint;
}

/// <summary>
/// Book transfer of stock between two places:
/// subject, locations with a balance legend, quantity with a limit.
/// </summary>
public class BookingDialog : BaseDialog
{
    public BookingDialog()
    {
        BuildControls();
        FromBox.TextChanged += (_, _) => LocationChanged(fromChanged: true);
        ToBox.TextChanged += (_, _) => LocationChanged(fromChanged: false);
        QuantityBox.TextChanged += (_, _) => Validate();
    }

    /// <summary>
    /// Set while Execute fills the combos and while LocationChanged writes the other combo, so the
    /// TextChanged handlers do not re-enter.
    /// </summary>
    private bool _busy;
    private BookingOptions _options = new();
    private string _hint = "";

    public string From => FromBox.Text;
    public string To => ToBox.Text;
    /// <summary>
    /// Text that does not parse yields 0, which Validate reports as a missing quantity.
    /// </summary>
    public decimal Quantity => decimal.TryParse(QuantityBox.Text, NumberStyles.Number,
        CultureInfo.CurrentCulture, out var value) ? value : 0;

    public bool Execute(BookingOptions options)
    {
        _options = options;
        _busy = true;
        Text = options.Title;
        SubjectBox.Text = options.Subject;
        FromBox.Items.Clear();
        ToBox.Items.Clear();
        foreach (var location in options.Locations)
        {
            FromBox.Items.Add(location);
            ToBox.Items.Add(location);
        }
        // Example: locations A, B and C with C unlimited and balances 5 and 2.5 give "A: 5      B:
        // 2.5", with the legend on a new line when one is set.
        BalanceLabel.Text = string.Join("      ", options.Locations
            .Where(l => !options.Unlimited.Contains(l))
            .Select(l => l + ": " + Fmt(options.Balance(l)))) + (options.Legend != "" ? Environment.NewLine + options.Legend : "");
        FromBox.Text = options.DefaultFrom;
        ToBox.Text = options.DefaultTo;
        _busy = false;
        // Runs once after _busy is cleared, because the default texts set above did not reach
        // LocationChanged.
        Recalculate(suggest: true);

        var result = ShowDialog();
        // OK counts as a confirmed booking as well as Yes.
        return result == DialogResult.OK || result == DialogResult.Yes;
    }

    /// <summary>
    /// Shows at most two decimals without trailing zeros: 2.456 becomes 2.46, and 3 stays 3.
    /// </summary>
    private static string Fmt(decimal value) => value.ToString("0.##", CultureInfo.CurrentCulture);

    private void LocationChanged(bool fromChanged)
    {
        if (_busy)
            return;
        var fixedLocation = _options.FixedLocation;
        // Example: the fixed location is L, To is X and the user picks Y as From; neither side is
        // L, so To becomes L.
        if (fixedLocation != null && FromBox.Text != fixedLocation && ToBox.Text != fixedLocation)
        {
            _busy = true;
            if (fromChanged)
                ToBox.Text = fixedLocation;
            else
                FromBox.Text = fixedLocation;
            _busy = false;
        }
        Recalculate(suggest: true);
    }

    /// <summary>
    /// Returns 0 for unknown or identical locations. Otherwise, for example, a balance of 10 and a
    /// pair limit of 4 give 4, no pair limit gives 10, and a negative balance gives 0.
    /// </summary>
    private decimal Limit()
    {
        if (!_options.Locations.Contains(From) || !_options.Locations.Contains(To) || From == To)
            return 0;
        var pairLimit = _options.Limit?.Invoke(From, To);
        // An unlimited source means no own constraint at all - the pair limit then is the cap.
        if (_options.Unlimited.Contains(From))
            return pairLimit ?? NoLimit;
        var value = _options.Balance(From);
        if (pairLimit != null)
            value = Math.Min(value, pairLimit.Value);
        return Math.Max(0, value);
    }

    private void Recalculate(bool suggest)
    {
        if (suggest)
            // Books the whole stock unless a different (e.g. pair-) limit applies.
            QuantityBox.Text = Limit() >= NoLimit ? "" : Fmt(Limit());
        // Example: a limit of 4 and a pair hint give the maximum phrase with 4, then ": " and the
        // hint text.
        _hint = From == To || From == "" || To == ""
            ? "Bitte zwei verschiedene Orte wählen."
            : (Limit() >= NoLimit ? "Keine Obergrenze" : "Höchstens " + Fmt(Limit()))
              + (_options.Hint?.Invoke(From, To) is { Length: > 0 } hint ? ": " + hint : "");
        Validate();
    }

    private void Validate()
    {
        // A valid pair needs two different listed locations and, if a fixed location is set, one
        // of them being it. An invalid pair shows no state message but still sets Locked.
        var valid = From != To && _options.Locations.Contains(From) && _options.Locations.Contains(To)
                    && (_options.FixedLocation == null || From == _options.FixedLocation || To == _options.FixedLocation);
        var state = !valid ? "" : Limit() <= 0 ? "Hier gibt es nichts zu buchen (Bestand der Quelle oder Obergrenze ist 0)."
            : Quantity <= 0 ? "Bitte eine Menge größer 0 eingeben."
            : Quantity > Limit() ? "Die Menge ist höher als die Obergrenze." : "";
        HintLabel.Text = _hint + (state != "" ? Environment.NewLine + state : "");
        Locked = !valid || state != "";
    }

    // ------------------------------------------------------------------ layout

    private const decimal NoLimit = 999999;

    internal AcLabel SubjectCaption = null!;
    internal AcEdit SubjectBox = null!;
    internal AcLabel BalanceCaption = null!;
    internal AcLabel BalanceLabel = null!;
    internal AcLabel FromCaption = null!;
    internal AcComboBox FromBox = null!;
    internal AcLabel ToCaption = null!;
    internal AcComboBox ToBox = null!;
    internal AcLabel QuantityCaption = null!;
    internal AcEdit QuantityBox = null!;
    internal AcLabel HintLabel = null!;

    /// <summary>
    /// NoButton and its parent container are hidden, leaving only the relabelled Yes button. The
    /// footer is brought to the front after all controls have been added.
    /// </summary>
    private void BuildControls()
    {
        BuildFooter();
        Text = "Umbuchen";
        FormBorderStyle = FormBorderStyle.FixedDialog;
        StartPosition = FormStartPosition.CenterParent;
        ClientSize = new System.Drawing.Size(448, 372);
        YesButton.Text = Base.Res.Command.Book;
        NoButton.Visible = false;
        NoButton.Parent!.Visible = false;

        SubjectCaption = new AcLabel { Text = "Teil / Bezug", Left = 14, Top = 8, AutoSize = true };
        SubjectBox = new AcEdit { Left = 14, Top = 28, Width = 420, Height = 23, ReadOnly = true };
        BalanceCaption = new AcLabel { Text = "Bestand", Left = 14, Top = 66, AutoSize = true };
        BalanceLabel = new AcLabel { Text = "", Left = 14, Top = 86, Width = 420, Height = 34, AutoSize = false };
        FromCaption = new AcLabel { Text = "Von", Left = 14, Top = 124, AutoSize = true };
        FromBox = new AcComboBox { Left = 14, Top = 144, Width = 200, Height = 23 };
        ToCaption = new AcLabel { Text = "Nach", Left = 234, Top = 124, AutoSize = true };
        ToBox = new AcComboBox { Left = 234, Top = 144, Width = 200, Height = 23 };
        QuantityCaption = new AcLabel { Text = "Menge", Left = 14, Top = 186, AutoSize = true };
        QuantityBox = new AcEdit { Left = 14, Top = 206, Width = 160, Height = 23 };
        HintLabel = new AcLabel { Text = "", Left = 14, Top = 248, Width = 420, Height = 60, AutoSize = false };

        Controls.Add(SubjectCaption);
        Controls.Add(SubjectBox);
        Controls.Add(BalanceCaption);
        Controls.Add(BalanceLabel);
        Controls.Add(FromCaption);
        Controls.Add(FromBox);
        Controls.Add(ToCaption);
        Controls.Add(ToBox);
        Controls.Add(QuantityCaption);
        Controls.Add(QuantityBox);
        Controls.Add(HintLabel);
        FooterPanel.BringToFront();
    }
}
