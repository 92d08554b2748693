/*
 * Edits a container's name, dimensions, unit and empty weight in a modal form. Users with leader
 * rights can also keep named templates of these values in the dispatch_containers table. Execute
 * clears the inputs and reloads the template names into the editable name combo; its overload also
 * pre-fills values before showing the form. Typing or picking a name equal to a listed template
 * loads its dimensions and weight and enables deletion. _templateLoaded tracks that state, and the
 * name box handlers reset it. Callers read the results through the parsed properties, which fall
 * back to 0 on bad text.
 */
using Zentevik.Connector;
using DalreTec.Base;
using System;
using System.Data;
using System.Globalization;
using System.Windows.Forms;

namespace DalreTec.Dispatches;

public class DispatchContainerDialog : Base.BaseDialog
{
    /// <summary>
    /// True while the fields hold a template picked by name. It gates the delete button and is
    /// cleared by ClearInputs and by the next name edit.
    /// </summary>
    private bool _templateLoaded;

#pragma warning disable IDE1006 // Naming Styles
    internal Zentevik.Controls.AcLabel LengthCaption;
    internal Zentevik.Controls.AcLabel HeightCaption;
    internal Zentevik.Controls.AcLabel WidthCaption;
    internal Zentevik.Controls.AcLabel WeightCaption;
    internal Zentevik.Controls.AcLabel NameCaption;
    internal Zentevik.Controls.AcLabel UnitsCaption;
    internal Zentevik.Controls.AcEdit LengthBox;
    internal Zentevik.Controls.AcEdit HeightBox;
    internal Zentevik.Controls.AcEdit WidthBox;
    internal Zentevik.Controls.AcEdit WeightBox;
    internal Zentevik.Controls.AcComboBox UnitsBox;
    internal Zentevik.Controls.AcComboBox NameBox;
    internal Zentevik.Controls.AcButton SaveTemplateButton;
    internal Zentevik.Controls.AcButton DeleteTemplateButton;
#pragma warning restore IDE1006 // Naming Styles

    public DispatchContainerDialog()
    {
        BuildControls();

        // Both handlers run on every name change, in this order. The first drops the loaded state,
        // then the second loads again if the new text names a template, so the delete button ends
        // up enabled only for template names.
        NameBox.TextChanged += (_, _) => NameBoxChange();
        NameBox.TextChanged += (_, _) => NameBoxSelect();
        SaveTemplateButton.Click += (_, _) => SaveTemplateButtonClick();
        DeleteTemplateButton.Click += (_, _) => DeleteTemplateButtonClick();
        // The text present when focus enters is kept, so an unparsable weight can be reverted on
        // leaving.
        WeightBox.Enter += (_, _) => _oldWeight = WeightBox.Text;
        WeightBox.Leave += (_, _) => WeightBoxExit();
    }

    public string ContainerName => NameBox.Text;

    /// <summary>
    /// Text that is not a whole number, such as "12.5" or "abc", gives 0, which callers can't tell
    /// apart from a typed 0.
    /// </summary>
    public int ContainerLength => int.TryParse(LengthBox.Text, out int value) ? value : 0;
    public int ContainerHeight => int.TryParse(HeightBox.Text, out int value) ? value : 0;
    public int ContainerWidth => int.TryParse(WidthBox.Text, out int value) ? value : 0;
    /// <summary>
    /// The list index is returned as is: 0 unknown, 1 centimetres, 2 inches, 3 millimetres, or -1
    /// when nothing is chosen.
    /// </summary>
    public int Units => UnitsBox.ItemIndex;
    /// <summary>
    /// Parsed with the current culture, matching how WeightBoxExit and Execute format it. With a
    /// comma-decimal culture "3,5" gives 3.5, and unparsable text gives 0.
    /// </summary>
    public float Weight => float.TryParse(WeightBox.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out float value) ? value : 0;

    private void ClearInputs()
    {
        // Setting the name raises the name handlers, which may load a template still listed from
        // the last run. The lines below then overwrite those values and clear the loaded state.
        NameBox.Text = Base.Res.Term.NewContainer;
        LengthBox.Text = "0";
        HeightBox.Text = "0";
        WidthBox.Text = "0";
        WeightBox.Text = "0";

        _templateLoaded = false;
        DeleteTemplateButton.Enabled = false;

        // The unit is kept from the previous run, and only an empty selection falls back to index
        // 1.
        if (UnitsBox.ItemIndex < 0)
            UnitsBox.ItemIndex = 1;
    }

    public bool Execute()
    {
        ClearInputs();

        // Templates are loaded after clearing, so the name list reflects the table at the moment
        // the form opens.
        LoadTemplates();

        DialogResult result = ShowDialog();
        return result is DialogResult.Yes or DialogResult.OK;
    }

    public bool Execute(object name, object length, object height, object width, object weight)
    {
        ClearInputs();

        LoadTemplates();

        // Null and DBNull arguments are skipped and keep the cleared defaults, so a database row
        // can be passed field by field. Setting the name can load a matching template, and the
        // dimension and weight arguments that follow then replace the template's values.
        if (name != null && name is not DBNull)
            NameBox.Text = Convert.ToString(name) ?? "";

        if (length != null && length is not DBNull)
            LengthBox.Text = Convert.ToString(length) ?? "";

        if (height != null && height is not DBNull)
            HeightBox.Text = Convert.ToString(height) ?? "";

        if (width != null && width is not DBNull)
            WidthBox.Text = Convert.ToString(width) ?? "";

        // Formatted to two decimals in the current culture, so 12.5 becomes "12,50" with a
        // comma-decimal culture. Convert.ToSingle throws if the value can't be converted.
        if (weight != null && weight is not DBNull)
            WeightBox.Text = Convert.ToSingle(weight).ToString("0.00", CultureInfo.CurrentCulture);

        DialogResult result = ShowDialog();
        return result is DialogResult.Yes or DialogResult.OK;
    }

    private void LoadTemplates()
    {
        // Cleared before the null check, so without a connector the name list is empty and no name
        // can load a template.
        NameBox.Items.Clear();

        if (Connector == null)
            return;

        // Any is_template value of 1 or more counts as a template.
        DataTable query = Connector.OpenQuery("SELECT name FROM dispatch_containers WHERE (dispatch_containers.is_template >= 1);");
        foreach (DataRow? row in query.Rows)
            NameBox.Items.Add(Convert.ToString(row[0]) ?? "");
    }

    private void NameBoxChange()
    {
        // Only the change out of the loaded state does any work; other edits leave the flag and
        // the button alone.
        if (!_templateLoaded)
            return;

        _templateLoaded = false;
        DeleteTemplateButton.Enabled = false;
    }

    private void NameBoxSelect()
    {
        // Runs only when the text equals a listed name, so typed text that matches no template
        // loads nothing.
        if (Connector == null || NameBox.Items.IndexOf(NameBox.Text) < 0)
            return;

        DataTable query = Connector.OpenQuery($"SELECT * FROM dispatch_containers WHERE (name LIKE {Connector.VarToSql(NameBox.Text)}) AND (is_template >= 1);");
        // Only the first matching row is used, and the unit selection is not touched. The flag and
        // the button are set even when no row came back.
        if (query.Rows.Count > 0)
        {
            DataRow row = query.Rows[0];
            LengthBox.Text = Convert.ToString(row["length"]) ?? "";
            HeightBox.Text = Convert.ToString(row["height"]) ?? "";
            WidthBox.Text = Convert.ToString(row["width"]) ?? "";
            WeightBox.Text = Convert.ToSingle(row["weight"]).ToString("0.00", CultureInfo.CurrentCulture);
        }

        _templateLoaded = true;
        DeleteTemplateButton.Enabled = true;
    }

    private void DeleteTemplateButtonClick()
    {
        // Both template actions need a connector and leader rights on the dispatch module;
        // otherwise the click does nothing here.
        if (Connector == null || !Connector.UserHasRights(ModuleId.miDispatches, ModuleRights.mrLeader, true))
            return;

        if (Dialogs.DX_ShowExclamation(Base.Res.Message.DoYouWantToDelete) != DialogResult.Yes)
            return;

        // Rows are matched by the typed name and an is_template of exactly 1.
        Connector.DoDeleteSql("dispatch_containers", ["name", "is_template"], [ContainerName, 1]);

        int index = NameBox.Items.IndexOf(NameBox.Text);
        if (index >= 0)
            NameBox.Items.RemoveAt(index);

        // Clearing the text fires NameBoxChange, which resets _templateLoaded and disables the
        // delete button again.
        NameBox.Text = "";
        Dialogs.DX_ShowInfo(Base.Res.Term.TemplateWasDeleted);
    }

    private void SaveTemplateButtonClick()
    {
        if (Connector == null || !Connector.UserHasRights(ModuleId.miDispatches, ModuleRights.mrLeader, true))
            return;

        // Counts the templates with this name, treating a null count as 0, in which case the else
        // branch inserts.
        if (Convert.ToInt64(Connector.GetCount("*", "dispatch_containers", $"(name = {Connector.VarToSql(ContainerName)}) AND (is_template >= 1)") ?? 0) > 0)
        {
            if (Dialogs.DX_ShowExclamation(Base.Res.Message.ATemplateWithThisName) != DialogResult.Yes)
                return;

            // After the user confirms, every template row with this name is overwritten;
            // is_template itself is not written.
            Connector.DoUpdate("dispatch_containers", ["name", "length", "height", "width", "units", "weight"], [ContainerName, ContainerLength, ContainerHeight, ContainerWidth, Units, Weight], $"(name = {Connector.VarToSql(ContainerName)}) AND (is_template >= 1)", false);
        }
        else
        {
            // A new template is inserted with is_template 1 and its name is added to the list. The
            // fields are not marked as a loaded template, so delete stays disabled until the name
            // is entered again.
            Connector.DoInsert("dispatch_containers", ["name", "length", "height", "width", "units", "is_template", "weight"], [ContainerName, ContainerLength, ContainerHeight, ContainerWidth, Units, 1, Weight]);
            NameBox.Items.Add(NameBox.Text);
        }

        Dialogs.DX_ShowInfo(Base.Res.Term.Saved);
    }

    /// <summary>
    /// Restored when the weight text fails to parse, and starts as "0" until the box is first
    /// entered.
    /// </summary>
    private string _oldWeight = "0";

    private void WeightBoxExit()
    {
        // Valid input is normalised to two decimals, so "7" becomes "7,00" under a comma-decimal
        // culture. Invalid input shows an error and restores the text from focus entry.
        if (float.TryParse(WeightBox.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out float value))
        {
            WeightBox.Text = value.ToString("0.00", CultureInfo.CurrentCulture);
            return;
        }

        Dialogs.DX_ShowError(Base.Res.Message.TheEnteredWeightIsNot);
        WeightBox.Text = _oldWeight;
    }

    private void BuildControls()
    {
        BuildFooter();

        // The confirm button is relabelled, and the No button is hidden below.
        YesButton.Text = Base.Res.Command.Accept;

        SuspendLayout();

        ClientSize = new System.Drawing.Size(425, 331);
        Text = Base.Res.Term.EditContainer;
        FormBorderStyle = FormBorderStyle.FixedDialog;
        StartPosition = FormStartPosition.CenterScreen;
        NoButton.Visible = false;

        LengthCaption = new Zentevik.Controls.AcLabel
        {
            Name = "LengthCaption",
        };
        LengthCaption.SetBounds(14, 89, 35, 15);
        LengthCaption.AutoSize = true;
        LengthCaption.Text = Base.Res.Term.Length2;

        HeightCaption = new Zentevik.Controls.AcLabel
        {
            Name = "HeightCaption",
        };
        HeightCaption.SetBounds(14, 118, 30, 15);
        HeightCaption.AutoSize = true;
        HeightCaption.Text = Base.Res.Term.Height;

        WidthCaption = new Zentevik.Controls.AcLabel
        {
            Name = "WidthCaption",
        };
        WidthCaption.SetBounds(14, 147, 32, 15);
        WidthCaption.AutoSize = true;
        WidthCaption.Text = Base.Res.Term.Width;

        WeightCaption = new Zentevik.Controls.AcLabel
        {
            Name = "WeightCaption",
        };
        WeightCaption.SetBounds(14, 243, 67, 15);
        WeightCaption.AutoSize = true;
        WeightCaption.Text = Base.Res.Term.EmptyWeight;

        NameCaption = new Zentevik.Controls.AcLabel
        {
            Name = "NameCaption",
        };
        NameCaption.SetBounds(15, 19, 71, 15);
        NameCaption.AutoSize = true;
        NameCaption.Text = Base.Res.Term.Name;

        UnitsCaption = new Zentevik.Controls.AcLabel
        {
            Name = "UnitsCaption",
        };
        UnitsCaption.SetBounds(14, 195, 52, 15);
        UnitsCaption.AutoSize = true;
        UnitsCaption.Text = Base.Res.Term.Units;

        LengthBox = new Zentevik.Controls.AcEdit
        {
            Name = "LengthBox",
        };
        LengthBox.SetBounds(166, 86, 237, 23);
        LengthBox.Text = "0";
        LengthBox.TabIndex = 1;

        HeightBox = new Zentevik.Controls.AcEdit
        {
            Name = "HeightBox",
        };
        HeightBox.SetBounds(166, 115, 237, 23);
        HeightBox.Text = "0";
        HeightBox.TabIndex = 2;

        WidthBox = new Zentevik.Controls.AcEdit
        {
            Name = "WidthBox",
        };
        WidthBox.SetBounds(166, 144, 237, 23);
        WidthBox.Text = "0";
        WidthBox.TabIndex = 3;

        WeightBox = new Zentevik.Controls.AcEdit
        {
            Name = "WeightBox",
        };
        WeightBox.SetBounds(166, 240, 237, 23);
        // Starts with a comma decimal, but ClearInputs sets "0" before the form is shown.
        WeightBox.Text = "0,00";
        WeightBox.TabIndex = 5;

        UnitsBox = new Zentevik.Controls.AcComboBox
        {
            Name = "UnitsBox",
        };
        UnitsBox.SetBounds(166, 192, 237, 23);
        // The order of these items defines the values that Units returns.
        UnitsBox.Items.AddRange(["Unbekannt", "Zentimeter", "Zoll", "Millimeter"]);
        UnitsBox.TabIndex = 4;

        NameBox = new Zentevik.Controls.AcComboBox
        {
            Name = "NameBox",
        };
        NameBox.SetBounds(119, 16, 284, 23);
        // DropDown lets a name be typed freely, which is how a new template name is entered.
        NameBox.DropDownStyle = ComboBoxStyle.DropDown;
        NameBox.TabIndex = 0;

        SaveTemplateButton = new Zentevik.Controls.AcButton
        {
            Name = "SaveTemplateButton",
        };
        SaveTemplateButton.SetBounds(245, 45, 158, 25);
        SaveTemplateButton.Text = Base.Res.Command.SaveAsTemplate;
        SaveTemplateButton.TabIndex = 7;

        DeleteTemplateButton = new Zentevik.Controls.AcButton
        {
            Name = "DeleteTemplateButton",
        };
        DeleteTemplateButton.SetBounds(119, 45, 126, 25);
        DeleteTemplateButton.Text = Base.Res.Command.DeleteTemplate;
        // Stays disabled until the name box holds a listed template name.
        DeleteTemplateButton.Enabled = false;
        DeleteTemplateButton.TabIndex = 8;

        Controls.Add(LengthCaption);
        Controls.Add(HeightCaption);
        Controls.Add(WidthCaption);
        Controls.Add(WeightCaption);
        Controls.Add(NameCaption);
        Controls.Add(UnitsCaption);
        Controls.Add(LengthBox);
        Controls.Add(HeightBox);
        Controls.Add(WidthBox);
        Controls.Add(WeightBox);
        Controls.Add(UnitsBox);
        Controls.Add(NameBox);
        Controls.Add(SaveTemplateButton);
        Controls.Add(DeleteTemplateButton);
        FooterPanel.SendToBack();

        ResumeLayout(false);
    }
}
