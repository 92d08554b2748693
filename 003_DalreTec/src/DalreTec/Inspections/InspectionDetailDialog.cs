/*
 * Shows a modal dialog for recording one inspection, with date, part, reference, shift, checked
 * and not-OK quantities and a comment. The constructor builds the controls, then wires change
 * events so each edit to part, checked quantity or shift re-runs Validate, which enables the Save
 * button only when the entry is complete. Execute stores the vendor number, fills the part list
 * from the database for that vendor, and shows the dialog. A part change also looks up and shows
 * the part's name. Callers read the entered values through the Get methods after Execute returns
 * true.
 */
using System;
using System.Data;
using System.Windows.Forms;
using Zentevik.Connector;
using Zentevik.Controls;
using DalreTec.Base;

namespace DalreTec.Inspections
{
    public class InspectionDetailDialog : BaseDialog
    {
        private int _sampleSize = 0;

        /// <summary>
        /// BuildControls must run first, because the handlers and up-downs below use the controls
        /// it creates.
        /// </summary>
        public InspectionDetailDialog()
        {
            BuildControls();

            PartNo.TextChanged += PartNoChange;
            QuantityChecked.TextChanged += (_, _) => Validate();
            ShiftNo.TextChanged += (_, _) => Validate();


            // The up-downs are added after BuildControls and take tab indexes 3 and 4.
            QuantityChecked_Button = CreateUpDown(311, 242, 3, QuantityChecked);
            QuantityNOK_Button = CreateUpDown(311, 272, 4, QuantityNOK);
        }

        /// <summary>
        /// Builds a horizontal up-down that writes its value as text into the target field. For the
        /// checked quantity, that text change then fires Validate through the TextChanged handler.
        /// </summary>
        private AcUpDown CreateUpDown(int left, int top, int tabIndex, AcEdit target)
        {
            var upDown = new AcUpDown
            {
                Orientation = AcUpDownOrientation.udHorizontal,
                Min = 0,
                Max = 9999999,
                Left = left,
                Top = top,
                Width = 34,
                Height = 24,
                TabIndex = tabIndex
            };
            // Position is set before the Changing handler is attached, so this handler does not
            // copy 1 into the target, whose text stays "0".
            upDown.Position = 1;

            upDown.Changing += (_, e) => target.Text = e.NewValue.ToString();
            Controls.Add(upDown);

            return upDown;
        }

        public DateTime GetDate()
        {
            return SortDate.Date;
        }

        public string GetPartNo()
        {
            return PartNo.Text;
        }

        public string GetShiftNo()
        {
            return ShiftNo.Text;
        }

        public string GetReferenceNo()
        {
            return ReferenceNo.Text;
        }

        public string GetComment()
        {
            return CommentBox.Text;
        }

        /// <summary>
        /// Text that does not parse gives 0. Parsing is as a double, so "2.5" returns 2.5, although
        /// Validate would reject that text.
        /// </summary>
        public double GetQuantityChecked()
        {
            return double.TryParse(QuantityChecked.Text, out var val) ? val : 0;
        }

        public double GetQuantityNOK()
        {
            return double.TryParse(QuantityNOK.Text, out var val) ? val : 0;
        }

        /// <summary>
        /// The sample size is stored, and the date resets to today on each call. The part list is
        /// reloaded for the given vendor, and Validate runs before showing so the Save button
        /// starts in the right state. Both Yes and OK count as a confirmed entry.
        /// </summary>
        public bool Execute(string vendorNo, int sampleSize)
        {
            _vendorNo = vendorNo;
            _sampleSize = sampleSize;
            SortDate.Date = DateTime.Today;

            LoadParts();
            Validate();

            var result = ShowDialog();
            return result == DialogResult.Yes || result == DialogResult.OK;
        }

        /// <summary>
        /// Resets part, shift and both quantities for a new entry but keeps date, reference and
        /// comment. Setting the checked text to "0" fires Validate, which leaves Save disabled.
        /// </summary>
        public void Clear()
        {
            PartNo.ItemIndex = -1;
            PartName.Text = "";
            ShiftNo.ItemIndex = -1;
            ShiftNo.Text = "";
            QuantityChecked_Button.Position = 0;
            QuantityNOK_Button.Position = 0;
            QuantityChecked.Text = "0";
            QuantityNOK.Text = "0";
        }

        /// <summary>
        /// The name is cleared first so a stale name does not remain when the lookup finds no row
        /// or returns DBNull.
        /// </summary>
        private void PartNoChange(object? sender, EventArgs e)
        {
            PartName.Text = "";

            // Looks up the name column of the parts row whose no equals the typed or chosen part
            // number.
            var value = Connector.GetValue("name", "parts", "no = " + Zentevik.Connector.Connector.VarToSql(PartNo.Text));

            if (value is not null && value != DBNull.Value)
            {
                PartName.Text = Convert.ToString(value) ?? "";
            }

            Validate();
        }

        /// <summary>
        /// Clearing first keeps repeated Execute calls from adding the vendor's parts twice.
        /// </summary>
        private void LoadParts()
        {
            PartNo.Items.Clear();

            // Lists the vendor's active part links, joined to parts with status 1, sorted by part
            // number. Only part_no is read from each row.
            var dr = Connector.OpenQuery("SELECT part_companies.* FROM part_companies INNER JOIN parts ON part_companies.part_no = parts.no WHERE (part_companies.company_no = " + Zentevik.Connector.Connector.VarToSql(_vendorNo) + ") AND (parts.status = " + Zentevik.Connector.Connector.VarToSql(1) + ") AND (part_companies.active = " + Zentevik.Connector.Connector.VarToSql(true) + ") ORDER BY part_companies.part_no");

            foreach (DataRow r in dr.Rows)
            {
                PartNo.Items.Add(Convert.ToString(r["part_no"]) ?? "");
            }
        }

        /// <summary>
        /// The button is disabled first and enabled only if every check passes, so any early return
        /// leaves Save off. The not-OK quantity, reference and comment are not checked.
        /// </summary>
        private void Validate()
        {
            YesButton.Enabled = false;

            if (GetPartNo() == "")
            {
                return;
            }

            // The part text must equal an entry in the loaded list. A typed number outside the
            // vendor's parts keeps Save disabled even if a name was found.
            var index = PartNo.Items.IndexOf(PartNo.Text);
            if (index < 0)
            {
                return;
            }

            // The shift list offers A, B and C, but any non-empty text passes here.
            if (GetShiftNo() == "")
            {
                return;
            }

            // Needs a whole number above zero: "12" passes, while "0", "-3", "abc" and "2.5" fail.
            if (!int.TryParse(QuantityChecked.Text, out var quantityChecked) || quantityChecked <= 0)
            {
                return;
            }

            YesButton.Enabled = true;
        }

        /// <summary>
        /// Lays out all input controls at fixed positions inside a single
        /// SuspendLayout/ResumeLayout pair.
        /// </summary>
        private void BuildControls()
        {
            // BuildFooter runs before layout is suspended and before YesButton and NoButton are
            // used below.
            BuildFooter();
            SuspendLayout();

            ClientSize = new(442, 401);
            Text = DalreTec.Base.Res.Term.Sorting;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;

            YesButton.Text = DalreTec.Base.Res.Command.Save;
            // Only one confirm button is shown, relabelled as Save.
            NoButton.Visible = false;

            PartNo_Label = new AcLabel { Name = "PartNo_Label" };
            PartNo_Label.SetBounds(12, 66, 63, 18);
            PartNo_Label.AutoSize = true;
            PartNo_Label.Text = DalreTec.Base.Res.Term.ItemNo;

            QuantityChecked_Label = new AcLabel { Name = "QuantityChecked_Label" };
            QuantityChecked_Label.SetBounds(12, 245, 47, 18);
            QuantityChecked_Label.AutoSize = true;
            QuantityChecked_Label.Text = DalreTec.Base.Res.Term.Checked;

            QuantityNOK_Label = new AcLabel { Name = "QuantityNOK_Label" };
            QuantityNOK_Label.SetBounds(12, 275, 28, 18);
            QuantityNOK_Label.AutoSize = true;
            QuantityNOK_Label.Text = DalreTec.Base.Res.Term.NOK;

            SortDate_Label = new AcLabel { Name = "SortDate_Label" };
            SortDate_Label.SetBounds(12, 18, 66, 18);
            SortDate_Label.AutoSize = true;
            SortDate_Label.Text = DalreTec.Base.Res.Term.InspectionDate;

            ReferenceNo_Label = new AcLabel { Name = "ReferenceNo_Label" };
            ReferenceNo_Label.SetBounds(12, 152, 43, 18);
            ReferenceNo_Label.AutoSize = true;
            ReferenceNo_Label.Text = DalreTec.Base.Res.Term.Batch;

            ShiftNo_Label = new AcLabel { Name = "ShiftNo_Label" };
            ShiftNo_Label.SetBounds(12, 200, 44, 18);
            ShiftNo_Label.AutoSize = true;
            ShiftNo_Label.Text = DalreTec.Base.Res.Term.Shift;

            CommentLabel = new AcLabel { Name = "CommentLabel" };
            CommentLabel.SetBounds(8, 320, 73, 18);
            CommentLabel.AutoSize = true;
            CommentLabel.Text = DalreTec.Base.Res.Term.Comment;

            PartNo = new AcComboBox { Name = "PartNo" };
            PartNo.SetBounds(186, 63, 250, 26);
            PartNo.TabIndex = 0;

            QuantityChecked = new AcEdit { Name = "QuantityChecked" };
            QuantityChecked.SetBounds(186, 240, 119, 26);
            QuantityChecked.Text = "0";
            QuantityChecked.TabIndex = 1;

            QuantityNOK = new AcEdit { Name = "QuantityNOK" };
            QuantityNOK.SetBounds(186, 272, 119, 26);
            QuantityNOK.Text = "0";
            QuantityNOK.TabIndex = 2;

            PartName = new AcMemo { Name = "PartName" };
            PartName.SetBounds(186, 95, 250, 44);
            // The part name is display only, filled by PartNoChange, and skipped by tab.
            PartName.TabStop = false;
            PartName.ReadOnly = true;
            PartName.TabIndex = 5;

            SortDate = new AcDatePicker { Name = "SortDate" };
            SortDate.SetBounds(184, 16, 137, 26);
            SortDate.TabIndex = 6;

            ReferenceNo = new AcEdit { Name = "ReferenceNo" };
            ReferenceNo.SetBounds(184, 149, 250, 26);
            ReferenceNo.TabIndex = 7;

            ShiftNo = new AcComboBox { Name = "ShiftNo" };
            ShiftNo.SetBounds(186, 197, 119, 26);
            ShiftNo.Items.AddRange(new object[] { "A", "B", "C" });
            ShiftNo.TabIndex = 8;

            CommentBox = new AcEdit { Name = "CommentBox" };
            CommentBox.SetBounds(184, 317, 250, 26);
            CommentBox.TabIndex = 10;

            Controls.Add(PartNo_Label);
            Controls.Add(QuantityChecked_Label);
            Controls.Add(QuantityNOK_Label);
            Controls.Add(SortDate_Label);
            Controls.Add(ReferenceNo_Label);
            Controls.Add(ShiftNo_Label);
            Controls.Add(CommentLabel);
            Controls.Add(PartNo);
            Controls.Add(QuantityChecked);
            Controls.Add(QuantityNOK);
            Controls.Add(PartName);
            Controls.Add(SortDate);
            Controls.Add(ReferenceNo);
            Controls.Add(ShiftNo);
            Controls.Add(CommentBox);

            // Moves the footer panel behind all controls added above in z-order.
            FooterPanel.SendToBack();
            ResumeLayout(false);
        }

        /// <summary>
        /// Readonly fields are assigned in the constructor after BuildControls, so Clear can reset
        /// them.
        /// </summary>
        private readonly AcUpDown QuantityChecked_Button;
        private readonly AcUpDown QuantityNOK_Button;
        internal AcLabel PartNo_Label;
        internal AcLabel QuantityChecked_Label;
        internal AcLabel QuantityNOK_Label;
        internal AcLabel SortDate_Label;
        internal AcLabel ReferenceNo_Label;
        internal AcLabel ShiftNo_Label;
        internal AcLabel CommentLabel;

        internal AcComboBox PartNo;
        internal AcEdit QuantityChecked;
        internal AcEdit QuantityNOK;
        internal AcMemo PartName;
        internal AcDatePicker SortDate;
        internal AcEdit ReferenceNo;
        internal AcComboBox ShiftNo;
        internal AcEdit CommentBox;

        /// <summary>
        /// Empty until Execute sets it. LoadParts uses it as the company filter.
        /// </summary>
        private string _vendorNo = "";
    }
}
