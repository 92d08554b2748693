/*
 * Edits one row of the reports table in a modal dialog. Execute stores the report id and shows the
 * form, the Shown event loads that row into the controls, and the Yes button writes them all back
 * in one update before setting the result. Module ids are kept in _modules in the same order as
 * the ModuleBox items, so a combo index maps to an id in both directions. Load and Save do nothing
 * when there is no Connector.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Zentevik.Connector;
using Zentevik.Controls;
using DalreTec.Base;

namespace DalreTec.Reports
{
    public partial class ReportSetupDialog : BaseDialog
    {
        /// <summary>
        /// Zero means no report; Execute rejects zero, so a dialog opened through it always loads
        /// and saves a real id.
        /// </summary>
        private uint _reportId = 0;

        /// <summary>
        /// Kept parallel to ModuleBox.Items, so entry n is the id of item n.
        /// </summary>
        private readonly List<ModuleId> _modules = new List<ModuleId>();

        public ReportSetupDialog()
        {
            BuildControls();

            var list = new List<KeyValuePair<string, ModuleId>>();
            ModuleDataList.GetModuleList(list);
            foreach (var kv in list)
            {
                ModuleBox.Items.Add(kv.Key);
                _modules.Add(kv.Value);
            }

            // Scrollable panel auto-height
            ScrollBox1.AutoScroll = true;
            // With the designer heights, 217 + 226 + 350 = 793 pixels of content in a 441-pixel
            // box, so a vertical scrollbar appears.
            ScrollBox1.AutoScrollMinSize = new Size(0, Panel1.Height + Panel2.Height + Panel3.Height);
            MouseWheel += (_, e) =>
            {
                // AutoScrollPosition reads back negative, so it is negated to get the current
                // offset. One wheel notch down (Delta -120) at offset 0 sets 120 and scrolls down.
                ScrollBox1.AutoScrollPosition = new Point(0, -ScrollBox1.AutoScrollPosition.Y - e.Delta);
            };

            SecretLevelBox.SelectedIndexChanged += (_, _) => SecretLevelBoxChange();
            Button1.Click += (_, _) => DialogResult = DialogResult.Cancel;
            Button2.Click += (_, _) =>
            {
                Save();
                DialogResult = DialogResult.Yes;
            };

            CancelButton = Button1;

            // Loading on Shown rather than in the constructor lets Execute set _reportId first.
            Shown += (_, _) => Load();
        }

        public bool Execute(uint reportId)
        {
            // Returns false without showing the form when there is no id or no connection.
            if (reportId == 0 || Connector == null) return false;
            _reportId = reportId;
            return ShowDialog() == DialogResult.Yes;
        }

        public string ReportName => FilenameBox.Text;

        private static string S(DataRow row, string field)
            => row[field] is DBNull ? "" : Convert.ToString(row[field]) ?? "";
        private static int I(DataRow row, string field)
            => row[field] is DBNull ? 0 : Convert.ToInt32(row[field]);

        private void Load()
        {
            if (Connector == null) return;
            var t = Connector.OpenQuery("SELECT reports.* FROM reports WHERE (reports.id = " + Zentevik.Connector.Connector.VarToSql(_reportId) + ");");
            if (t.Rows.Count == 0) return;
            var row = t.Rows[0];

            FilenameBox.Text      = S(row, "name");
            CommentBox.Text       = S(row, "comment");
            PasswordBox.Text      = S(row, "password");
            SubjectBox.Text       = S(row, "mail_subject");
            SendToCompaniesBox.Checked     = I(row, "send_to_company") > 0;
            SendToCompaniesAsBox.ItemIndex = I(row, "send_to_company_as");
            SendToOthersBox.Checked        = I(row, "send_to_others") > 0;
            SendToOthersAsBox.ItemIndex    = I(row, "send_to_others_as");
            SecretLevelBox.ItemIndex       = I(row, "security_level");
            MailBox.Text          = S(row, "mail_list");
            BodyBox.Text          = S(row, "mail_body");
            RequiresModuleBox.Checked = I(row, "module_required") > 0;
            var modId = (ModuleId)I(row, "module_id");
            int idx = _modules.IndexOf(modId);
            // A module id that is missing or not in the list falls back to the first module.
            ModuleBox.ItemIndex = idx >= 0 ? idx : 0;

            // Brings the description label in line with the loaded level.
            SecretLevelBoxChange();
        }

        private void Save()
        {
            if (Connector == null) return;
            // Turns the combo position back into a module id, and stores 0 when nothing is
            // selected.
            int modIdx = ModuleBox.ItemIndex >= 0 ? (int)_modules[ModuleBox.ItemIndex] : 0;

            Connector.DoUpdate(
                "reports",
                ["module_required", "module_id", "name", "comment", "password", "mail_subject",
                 "send_to_company", "send_to_company_as", "send_to_others", "send_to_others_as",
                 "security_level", "mail_list", "mail_body"],
                [RequiresModuleBox.Checked ? 1 : 0, modIdx, FilenameBox.Text, CommentBox.Text,
                 PasswordBox.Text, SubjectBox.Text,
                 SendToCompaniesBox.Checked ? 1 : 0, Math.Max(0, SendToCompaniesAsBox.ItemIndex),
                 SendToOthersBox.Checked ? 1 : 0, Math.Max(0, SendToOthersAsBox.ItemIndex),
                 Math.Max(0, SecretLevelBox.ItemIndex), MailBox.Text, BodyBox.Text],
                "id = " + Zentevik.Connector.Connector.VarToSql(_reportId),
                false);
        }

        private void SecretLevelBoxChange()
        {
            // Any index outside 0–3, including -1 for no selection, keeps the current label text.
            SecretLevelInfoTxt.Text = SecretLevelBox.ItemIndex switch
            {
                0 => Res.Term.NoRestriction,
                1 => Res.Term.ConfidentialCompanyInternalOnly,
                2 => Res.Term.ConfidentialPlantInternalOnly,
                3 => Res.Term.ConfidentialDepartmentInternalOnly,
                _ => SecretLevelInfoTxt.Text
            };
        }
    }
}
