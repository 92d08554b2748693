/*
 * Collects the complaint and sampling fields for an inspection and exposes them as properties for
 * the caller to read once the dialog closes. Execute clears the controls, fills the complaint
 * combo box and a parallel title list with open issues, and then either prepares a new entry or
 * loads an existing inspection by its id. Validate runs again whenever a required field loses
 * focus and enables the Yes button only when all four required fields hold text. Company and
 * MediaId are not cached: each read queries the database again through Connector for the selected
 * complaint number.
 */
using System;
using Zentevik.Controls;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using DalreTec.Base;

namespace DalreTec.Inspections
{
    /// <summary>
    ///     Provides the dialog for creating or editing an inspection.
    /// </summary>
    public class CreateInspectionDialog : BaseDialog
    {
        // Instance Fields

        private readonly List<string> _titleList = new List<string>();
        /// <summary>
        /// Holds the id passed to Execute. Zero means a new inspection is being created; any other
        /// value makes IssueNoBoxChange ignore combo changes, because LoadInspection sets the title
        /// itself.
        /// </summary>
        private uint _id;
        internal AcLabel Label23;
        internal AcLabel Label24;
        internal AcLabel Label26;
        internal AcLabel Label27;
        internal AcLabel Label1;
        internal AcEdit SampleCountBox;
        internal AcEdit SampleSizeBox;
        internal AcMemo SampleDescBox;
        internal AcMemo SampleCommentBox;
        internal AcComboBox IssueNoBox;
        internal AcEdit IssueTitleBox;

        // Constructors

        /// <summary>
        ///     Creates a new instance of the <see cref="CreateInspectionDialog"/> class.
        /// </summary>
        public CreateInspectionDialog()
        {
            // The controls are created inside BuildControls, so the event subscriptions below must
            // come after it or they would dereference null fields.
            BuildControls();
            IssueNoBox.TextChanged += IssueNoBoxChange;
            // Each required field checks the form again when it loses focus; the comment box is
            // optional and has no handler.
            IssueNoBox.Leave += (_, _) => Validate();
            SampleDescBox.Leave += (_, _) => Validate();
            SampleCountBox.Leave += (_, _) => Validate();
            SampleSizeBox.Leave += (_, _) => Validate();
        }

        // Properties

        /// <summary>
        ///     Gets the comment authored by the user.
        /// </summary>
        public string Comment => SampleCommentBox.Text;

        /// <summary>
        ///     Gets the name of the supplier concerned by the complaint.
        /// </summary>
        public string Company
        {
            get
            {
                if (IssueNo == "")
                {
                    return "";
                }

                // Takes two lookups: first the issue's company_no, then that company's name. If no
                // name is found, the property returns an empty string.
                object value = Connector.GetValue("company_no", "issues", "no = " + Zentevik.Connector.Connector.VarToSql(IssueNo));
                object name = Connector.GetValue("name", "companies", "no = " + Zentevik.Connector.Connector.VarToSql(value));
                return name == null ? "" : Convert.ToString(name) ?? "";
            }
        }

        /// <summary>
        ///     Gets the description of the complaint that triggered the inspection.
        /// </summary>
        public string Description => SampleDescBox.Text;

        /// <summary>
        ///     Gets the complaint number that triggered the inspection.
        /// </summary>
        public string IssueNo
        {
            get
            {
                // Reads the entry at ItemIndex rather than the box text; with no selection (index
                // below 0) it yields an empty string.
                return IssueNoBox.ItemIndex >= 0 ? IssueNoBox.Items[IssueNoBox.ItemIndex]?.ToString() ?? "" : "";
            }
        }

        /// <summary>
        ///     Gets the title of the issue that is affecting the vendor.
        /// </summary>
        public string IssueTitle => IssueTitleBox.Text;

        /// <summary>
        ///     Gets the unique identifier of the media associated with the complaint.
        /// </summary>
        public uint MediaId
        {
            get
            {
                if (IssueNo == "")
                {
                    return 0;
                }

                object value = Connector.GetValue("media_id", "issues", "no = " + Zentevik.Connector.Connector.VarToSql(IssueNo));
                // A missing media_id value gives 0.
                return value == null ? 0 : Convert.ToUInt32(value);
            }
        }

        /// <summary>
        ///     Gets the quantity of samples targeted.
        /// </summary>
        public int SampleSize
        {
            // Text that is not a plain integer, such as "" or "12a", gives 0 rather than an error.
            get { return int.TryParse(SampleSizeBox.Text, out int result) ? result : 0; }
        }

        /// <summary>
        ///     Gets the number of times the samples must be inspected.
        /// </summary>
        public int SampleFrequency
        {
            get { return int.TryParse(SampleCountBox.Text, out int result) ? result : 0; }
        }

        // Operations

        /// <summary>
        ///     Executes the dialog for creating or editing an external inspection.
        /// </summary>
        /// <param name="id">The <see cref="uint"/> value specifying the identifier of an existing inspection, or 0 to create a new one.</param>
        /// <returns>True if the dialog is confirmed.</returns>
        public bool Execute(uint id)
        {
            // Without a database connector the dialog is never shown and the call counts as not
            // confirmed.
            if (Connector == null)
            {
                return false;
            }

            // The dialog instance can be reused, so earlier values and the earlier issue list are
            // reset before each run.
            Clear();
            LoadIssueList();
            // _id must be set before LoadInspection, which builds its query from it.
            _id = id;

            // Only a new inspection can pick its complaint; in edit mode LoadInspection disables
            // the combo box.
            if (id == 0)
            {
                Text = Base.Res.Term.CreateNewInspection;
                IssueNoBox.Enabled = true;
            }
            else
            {
                Text = Base.Res.Term.EditInspection;
                LoadInspection();
            }

            // Run before showing so the Yes button matches the preset values; in edit mode with
            // all four fields loaded it starts enabled.
            Validate();
            DialogResult check = ShowDialog();
            // Both Yes and OK count as confirmation; any other result returns false.
            return check == DialogResult.Yes || check == DialogResult.OK;
        }

        // Helper Methods

        private void Clear()
        {
            IssueNoBox.ItemIndex = -1;
            IssueTitleBox.Text = "";
            SampleSizeBox.Text = "";
            SampleCountBox.Text = "";
            SampleDescBox.Text = "";
            SampleCommentBox.Text = "";
        }

        private void IssueNoBoxChange(object sender, EventArgs e)
        {
            // In edit mode the title was already looked up by LoadInspection, so combo changes
            // must not overwrite it.
            if (_id > 0)
            {
                return;
            }

            // _titleList is filled in the same loop as IssueNoBox.Items, so index i of the combo
            // maps to title i.
            IssueTitleBox.Text = IssueNoBox.ItemIndex >= 0 ? _titleList[IssueNoBox.ItemIndex] : "";
        }

        private void LoadInspection()
        {
            string sql = "SELECT * FROM inspections WHERE (inspections.id = " + Zentevik.Connector.Connector.VarToSql(_id) + ");";
            var table = Connector.OpenQuery(sql);

            // If no inspection has this id, the fields stay as Clear left them.
            if (table.Rows.Count == 0)
            {
                return;
            }

            var row = table.Rows[0];
            // Sets the text rather than an index; the title on the next line is therefore looked
            // up directly by that issue number instead of through _titleList.
            IssueNoBox.Text = Convert.ToString(row["issue_no"]) ?? "";
            IssueNoBox.Enabled = false;
            IssueTitleBox.Text = Convert.ToString(Connector.GetValue("title", "issues", "no = " + Zentevik.Connector.Connector.VarToSql(IssueNoBox.Text))) ?? "";
            SampleCountBox.Text = Convert.ToString(row["frequency"]) ?? "";
            SampleSizeBox.Text = Convert.ToString(row["size"]) ?? "";
            SampleDescBox.Text = Convert.ToString(row["description"]) ?? "";
            SampleCommentBox.Text = Convert.ToString(row["comment"]) ?? "";
        }

        private void LoadIssueList()
        {
            // Both lists are cleared together so they stay aligned by index.
            _titleList.Clear();
            IssueNoBox.Items.Clear();
            // Lists only issues with a status below 2, newest date first.
            string sql = "SELECT no, title FROM issues WHERE (status < " + Zentevik.Connector.Connector.VarToSql(2) + ") ORDER BY date DESC;";

            foreach (DataRow row in Connector.OpenQuery(sql).Rows)
            {
                IssueNoBox.Items.Add(Convert.ToString(row["no"]) ?? "");
                _titleList.Add(Convert.ToString(row["title"]) ?? "");
            }
        }

        private void Validate()
        {
            // Only checks that the fields are non-empty; a value such as "abc" still enables Yes,
            // and SampleSize or SampleFrequency then yields 0.
            YesButton.Enabled = IssueNoBox.Text != "" && SampleCountBox.Text != "" && SampleSizeBox.Text != "" && SampleDescBox.Text != "";
        }

        private void BuildControls()
        {
            BuildFooter();
            YesButton.Text = Base.Res.Command.Create;
            SuspendLayout();
            ClientSize = new System.Drawing.Size(429, 502);
            Text = Base.Res.Term.Inspection;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            NoButton.Visible = false;

            Label23 = new AcLabel { Name = "Label23" };
            Label23.SetBounds(209, 78, 35, 15);
            Label23.AutoSize = true;
            Label23.Text = Base.Res.Term.Size;

            Label24 = new AcLabel { Name = "Label24" };
            Label24.SetBounds(8, 78, 36, 15);
            Label24.AutoSize = true;
            Label24.Text = Base.Res.Term.Quantity2;

            Label26 = new AcLabel { Name = "Label26" };
            Label26.SetBounds(8, 325, 65, 15);
            Label26.AutoSize = true;
            Label26.Text = Base.Res.Term.Comment;

            Label27 = new AcLabel { Name = "Label27" };
            Label27.SetBounds(8, 139, 54, 15);
            Label27.AutoSize = true;
            Label27.Text = Base.Res.Term.Characteristics;

            Label1 = new AcLabel { Name = "Label1" };
            Label1.SetBounds(8, 11, 70, 15);
            Label1.AutoSize = true;
            Label1.Text = Base.Res.Term.Complaint2;

            SampleCountBox = new AcEdit { Name = "SampleCountBox" };
            SampleCountBox.SetBounds(8, 99, 177, 23);
            SampleCountBox.TabIndex = 1;

            SampleSizeBox = new AcEdit { Name = "SampleSizeBox" };
            SampleSizeBox.SetBounds(213, 99, 208, 23);
            SampleSizeBox.TabIndex = 2;

            SampleDescBox = new AcMemo { Name = "SampleDescBox" };
            SampleDescBox.SetBounds(8, 160, 409, 159);
            SampleDescBox.TabIndex = 3;

            SampleCommentBox = new AcMemo { Name = "SampleCommentBox" };
            SampleCommentBox.SetBounds(8, 344, 409, 103);
            SampleCommentBox.TabIndex = 4;

            IssueNoBox = new AcComboBox { Name = "IssueNoBox" };
            IssueNoBox.SetBounds(8, 32, 177, 23);
            IssueNoBox.TabIndex = 5;

            IssueTitleBox = new AcEdit { Name = "IssueTitleBox" };
            IssueTitleBox.SetBounds(191, 32, 226, 23);
            // Read-only because its text always comes from the selected issue's title.
            IssueTitleBox.ReadOnly = true;
            IssueTitleBox.Text = "IssueTitleBox";
            IssueTitleBox.TabIndex = 6;

            Controls.Add(Label23);
            Controls.Add(Label24);
            Controls.Add(Label26);
            Controls.Add(Label27);
            Controls.Add(Label1);
            Controls.Add(SampleCountBox);
            Controls.Add(SampleSizeBox);
            Controls.Add(SampleDescBox);
            Controls.Add(SampleCommentBox);
            Controls.Add(IssueNoBox);
            Controls.Add(IssueTitleBox);
            FooterPanel.SendToBack();
            // Passing false resumes layout without forcing an immediate layout pass.
            ResumeLayout(false);
        }
    }
}
