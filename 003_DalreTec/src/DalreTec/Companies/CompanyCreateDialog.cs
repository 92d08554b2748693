/*
 * Collects the number, name and relation for a new company in a modal form and exposes them as
 * read-only properties once Execute returns true. Every text edit and every radio change reruns
 * Validate, which enables the Create button only while both text boxes are non-empty and one
 * relation is checked.
 */
using Zentevik.Controls;
using static DalreTec.Base.Res;

namespace DalreTec.Companies;

/// <summary>Asks for a new company's number, name and relation.</summary>
public sealed class CompanyCreateDialog : AcForm
{
    private readonly AcEdit _noBox = new() { Left = 120, Top = 16, Width = 200 };
    private readonly AcEdit _nameBox = new() { Left = 120, Top = 48, Width = 320 };
    /// <summary>
    /// The order of these three buttons defines RelationValue: supplier, customer, both.
    /// </summary>
    private readonly RadioButton[] _relation = [new RadioButton { Text = Term.Supplier, Left = 120, Top = 88, Width = 200, AutoSize = true }, new RadioButton { Text = Term.Customer, Left = 120, Top = 112, Width = 200, AutoSize = true }, new RadioButton { Text = Term.Both, Left = 120, Top = 136, Width = 200, AutoSize = true }];
    private readonly AcButton _okButton = new() { Text = Term.Create, Dock = DockStyle.Fill, Enabled = false, DialogResult = DialogResult.OK };
    private readonly AcButton _cancelButton = new() { Text = Command.Cancel, Dock = DockStyle.Fill, DialogResult = DialogResult.Cancel };

    public CompanyCreateDialog()
    {
        Text = Term.CreateCompany;
        ClientSize = new Size(470, 218);
        FormBorderStyle = FormBorderStyle.FixedDialog;
        StartPosition = FormStartPosition.CenterParent;
        MaximizeBox = false;
        MinimizeBox = false;
        Controls.Add(new AcLabel { Text = Term.Number, Left = 16, Top = 20, Width = 100 });
        Controls.Add(new AcLabel { Text = Term.Name2, Left = 16, Top = 52, Width = 100 });
        Controls.Add(new AcLabel { Text = Term.Relation, Left = 16, Top = 88, Width = 100 });
        Controls.Add(_noBox);
        Controls.Add(_nameBox);
        foreach (var rb in _relation)
        {
            Controls.Add(rb);
        }

        var footer = new DPanel { Name = "FooterPanel", Dock = DockStyle.Bottom, Height = 48, Bordered = false, ShowCaption = false };
        var cancelPanel = new DPanel { Dock = DockStyle.Right, Width = 130, Padding = new Padding(4), Bordered = false, ShowCaption = false };
        var okPanel = new DPanel { Dock = DockStyle.Right, Width = 130, Padding = new Padding(4), Bordered = false, ShowCaption = false };
        cancelPanel.Controls.Add(_cancelButton);
        okPanel.Controls.Add(_okButton);
        footer.Controls.Add(cancelPanel);
        footer.Controls.Add(okPanel);
        Controls.Add(footer);
        // Enter and Escape are routed to the Create and Cancel buttons, and their DialogResult
        // values close the form.
        AcceptButton = _okButton;
        CancelButton = _cancelButton;
        // Validate runs on each change, so the Create button's state follows the input as the user
        // types.
        _noBox.TextChanged += delegate { Validate(); };
        _nameBox.TextChanged += delegate { Validate(); };
        foreach (var rb in _relation)
        {
            rb.CheckedChanged += delegate { Validate(); };
        }
    }

    public string NoValue => _noBox.Text;

    public string NameValue => _nameBox.Text;

    /// <summary>1 supplier, 2 customer, 3 both.</summary>
    public int RelationValue
    {
        get
        {
            // Returns the one-based index of the first checked button. Example: Customer checked
            // gives 2, and nothing checked gives 0, which Validate rejects.
            for (var i = 0; i < _relation.Length; i++)
            {
                if (_relation[i].Checked)
                {
                    return i + 1;
                }
            }

            return 0;
        }
    }

    /// <summary>
    /// Clears both boxes and unchecks every relation before showing, so a reused instance never
    /// carries old input. Returns true only when the form is closed through Create.
    /// </summary>
    public bool Execute()
    {
        _noBox.Clear();
        _nameBox.Clear();
        foreach (var rb in _relation)
        {
            rb.Checked = false;
        }

        Validate();
        return ShowDialog() == DialogResult.OK;
    }

    private void Validate()
    {
        _okButton.Enabled = _noBox.Text != "" && _nameBox.Text != "" && RelationValue > 0;
    }
}
