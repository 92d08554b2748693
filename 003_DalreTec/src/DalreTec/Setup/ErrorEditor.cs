/*
 * Provides a modal dialog for creating or editing an error entry made of a code and two
 * descriptions. Execute loads either empty fields or an ErrorData record, runs the duplicate-code
 * check and shows the dialog, returning true when it closes with Yes or OK. Each change to the
 * code queries the errors table through the Connector for another row with the same code, and
 * Validate reads the status label text that check sets to decide whether Save is enabled. Setup
 * must supply the Connector first; without it the check is skipped and the label keeps its current
 * text.
 */
namespace DalreTec.Setup
{
    using Zentevik.Connector;
    using Zentevik.Controls;
    using System;
    using System.Windows.Forms;
    using DalreTec.Base;
    using DalreTec.Module;

    public class ErrorEditor : DalreTec.Base.BaseDialog
    {
        /// <summary>
        /// Id of the record being edited, or 0 for a new entry; the duplicate query excludes it so
        /// a record never clashes with itself.
        /// </summary>
        private uint _id;
        private readonly ToolStripStatusLabel _statusLabel;

        public ErrorEditor()
        {
            _statusLabel = new ToolStripStatusLabel
            {
                Text = "OK"
            };

            // BuildControls creates StatusBar, the text boxes and the buttons, so it has to run
            // before the lines below use them.
            BuildControls();

            StatusBar.Items.Add(_statusLabel);


            SaveBtn.Click += (_, _) => DialogResult = DialogResult.Yes;
            CancelBtn.Click += (_, _) => DialogResult = DialogResult.Cancel;
            CodeBox.TextChanged += (_, _) => CodeBoxChange();
            DescBox.TextChanged += (_, _) => Validate();
            DescEngBox.TextChanged += (_, _) => Validate();
        }

        public string ErrorNo => CodeBox.Text;
        public string ErrorName => DescBox.Text;
        public string ErrorNameInt => DescEngBox.Text;

        public void Setup(SettingsFile settingsFile, Connector connector)
        {
            SettingsFile = settingsFile;
            Connector = connector;
        }

        private void CodeBoxChange()
        {
            if (Connector is null)
            {
                return;
            }

            // For example, editing id 7 with code E1 counts rows whose no is E1 and whose id is
            // not 7; any hit means another entry already uses that code.
            var count = Connector.GetCount("no", "errors", "(no = " + Connector.VarToSql(this.CodeBox.Text) + ") AND (id <> " + Connector.VarToSql(_id) + ")");
            // A null count is treated as zero. Validate compares the label against this exact "OK"
            // text, so the two must stay in step.
            _statusLabel.Text = Convert.ToInt64(count ?? 0) > 0 ? "Der Fehlercode existiert bereits!" : "OK";
            Validate();
        }

        public bool Execute()
        {
            // _id is set before the boxes so that the TextChanged check triggered by CodeBox
            // already uses the right id.
            _id = 0u;
            CodeBox.Text = "";
            DescBox.Text = "";
            DescEngBox.Text = "";
            // Called explicitly because assigning the text a box already holds may not raise
            // TextChanged, which would leave the status and Save state stale.
            CodeBoxChange();
            return Accepted(ShowDialog());
        }

        public bool Execute(ErrorData data)
        {
            _id = data.Id;
            CodeBox.Text = data.No;
            DescBox.Text = data.Name;
            DescEngBox.Text = data.NameInt;
            CodeBoxChange();
            return Accepted(ShowDialog());
        }

        private static bool Accepted(DialogResult result)
        {
            // Save sets DialogResult.Yes and OK is accepted as well; any other result, such as
            // Cancel or closing the window, counts as refused.
            return result == DialogResult.Yes || result == DialogResult.OK;
        }

        private void Validate()
        {
            // Save is enabled only when all three boxes are non-empty and the duplicate check
            // passed.
            SaveBtn.Enabled =
                CodeBox.Text != "" &&
                DescBox.Text != "" &&
                DescEngBox.Text != "" &&
                _statusLabel.Text == "OK";
        }

        internal AcButton SaveBtn => YesButton;
        internal AcButton CancelBtn => CancelButton;

        private void BuildControls()
        {
            BuildFooter();
            SetButtons(Base.Res.Command.Save, Base.Res.Command.Cancel, "");
            NoModalResult.Add(YesButton);
            var _with1 = this;
            _with1.SuspendLayout();
            ClientSize = new System.Drawing.Size(405, 199);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            Text = Res.Term.EditEntry;
            StartPosition = FormStartPosition.CenterParent;
            EditorPanel = new DPanel() { Name = "EditorPanel" };
            EditorPanel.SetBounds(0, 0, 405, 132);
            EditorPanel.Dock = DockStyle.Fill;
            EditorPanel.Bordered = false;
            EditorPanel.Text = "EditorPanel";
            EditorPanel.ShowCaption = false;
            EditorPanel.TabIndex = 0;
            CodeLabel = new AcLabel() { Name = "CodeLabel" };
            CodeLabel.SetBounds(16, 19, 30, 15);
            CodeLabel.AutoSize = true;
            CodeLabel.Text = Res.Term.Code;
            DescLabel = new AcLabel() { Name = "DescLabel" };
            DescLabel.SetBounds(16, 60, 77, 15);
            DescLabel.AutoSize = true;
            DescLabel.Text = Res.Term.Description2;
            DescEngLabel = new AcLabel() { Name = "DescEngLabel" };
            DescEngLabel.SetBounds(16, 106, 128, 15);
            DescEngLabel.AutoSize = true;
            DescEngLabel.Text = Res.Term.DescriptionEnglish;
            CodeBox = new AcEdit() { Name = "CodeBox" };
            CodeBox.SetBounds(158, 16, 121, 23);
            CodeBox.TabIndex = 0;
            DescBox = new AcEdit() { Name = "DescBox" };
            DescBox.SetBounds(158, 55, 233, 23);
            DescBox.TabIndex = 1;
            DescEngBox = new AcEdit() { Name = "DescEngBox" };
            DescEngBox.SetBounds(158, 103, 233, 23);
            DescEngBox.TabIndex = 2;
            EditorPanel.Controls.Add(CodeLabel);
            EditorPanel.Controls.Add(DescLabel);
            EditorPanel.Controls.Add(DescEngLabel);
            EditorPanel.Controls.Add(CodeBox);
            EditorPanel.Controls.Add(DescBox);
            EditorPanel.Controls.Add(DescEngBox);
            // Save starts disabled and only Validate enables it.
            YesButton.Enabled = false;
            StatusBar = new AcStatusStrip() { Name = "StatusBar" };
            StatusBar.SetBounds(0, 173, 405, 19);
            Controls.Add(StatusBar);
            Controls.Add(EditorPanel);
            // WinForms docks controls from the back of the z-order, so the footer claims its space
            // before the fill-docked EditorPanel takes what remains.
            FooterPanel.SendToBack();
            _with1.ResumeLayout(false);
        }

        internal DPanel EditorPanel;
        internal AcLabel CodeLabel;
        internal AcLabel DescLabel;
        internal AcLabel DescEngLabel;
        internal AcEdit CodeBox;
        internal AcEdit DescBox;
        internal AcEdit DescEngBox;
        internal AcStatusStrip StatusBar;
    }
}
