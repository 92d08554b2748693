/*
 * A dialog for picking one user from a filterable list. Each Execute reloads the users through
 * Connector. DisplayContacts then fills the list with the rows whose name contains the filter
 * text, shown as "name  (user_name)", and refills it on every keystroke. Locked follows whether a
 * row is selected, and Champion reads the user name back out of the parentheses of the selected
 * entry.
 */
using System;
using System.Data;
using System.Windows.Forms;
using Zentevik.Controls;
using Zentevik.Connector;
using DalreTec.Base;
using static DalreTec.Base.Res;

namespace DalreTec.Module
{
    public class SelectChampionDialog : BaseDialog
    {
        private DataTable _contacts;
        internal AcEdit FilterBox;
        internal AcListBox ListBox;

        public SelectChampionDialog()
        {
            BuildControls();
            FilterBox.TextChanged += (_, _) => DisplayContacts();
            ListBox.SelectedIndexChanged += (_, _) => Locked = ListBox.SelectedIndex < 0;
        }

        /// <summary>The selected champion's user name, or empty string.</summary>
        public string Champion
        {
            get
            {
                if (ListBox.SelectedIndex < 0) return "";
                string raw = ListBox.Items[ListBox.SelectedIndex]?.ToString() ?? "";
                int open = raw.IndexOf('(');
                // Takes the text after the first '(' and drops the last character; for "A B  (ab)"
                // open is 5, the length is 9 - 5 - 2 = 2 and the result is "ab". Without a '(' the
                // result is empty.
                return open < 0 ? "" : raw.Substring(open + 1, Math.Max(0, raw.Length - open - 2));
            }
        }

        public bool Execute()
        {
            LoadContacts();
            DisplayContacts();
            FilterBox.Focus();
            return Execute(DialogButtons.dbSelect);
        }

        private void LoadContacts()
        {
            // Without a connector the previous table stays, which is null on first use, so the
            // list remains empty.
            if (Connector == null) return;
            _contacts = Connector.OpenQuery(
                "SELECT user_name, CONCAT_WS(\" \", forename, surname) AS name " +
                "FROM users WHERE ((issues > 1) OR (admin_level > 0))" +
                " AND (user_name != \"loginpin\") ORDER BY forename, surname;");
        }

        /// <summary>Lists the contacts whose name contains the text in <see cref="FilterBox"/>;
        /// a single match is selected.</summary>
        private void DisplayContacts()
        {
            ListBox.Items.Clear();
            if (_contacts == null) return;

            string term = FilterBox.Text;
            foreach (DataRow row in _contacts.Rows)
            {
                string name = Convert.ToString(row["name"]) ?? "";
                // An empty filter lists every row; otherwise the match ignores case.
                if (term == "" || name.Contains(term, StringComparison.OrdinalIgnoreCase))
                    ListBox.Items.Add(name + "  (" + Convert.ToString(row["user_name"]) + ")");
            }
            // Exactly one match is selected at once; with none or several nothing is selected, and
            // Locked is set here as well as in the SelectedIndexChanged handler.
            ListBox.SelectedIndex = ListBox.Items.Count == 1 ? 0 : -1;
            Locked = ListBox.SelectedIndex < 0;
        }

        private void BuildControls()
        {
			BuildFooter();
			SuspendLayout();

			ClientSize = new System.Drawing.Size(391, 484);
			Text = Term.SelectChampion;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;

			NoButton.Visible = false;

			FilterBox = new AcEdit { Name = "FilterBox" };
			FilterBox.SetBounds(8, 8, 375, 23);
			FilterBox.Dock = DockStyle.Fill;
			FilterBox.TabIndex = 1;

			ListBox = new AcListBox { Name = "ListBox" };
			ListBox.SetBounds(8, 39, 375, 393);
			ListBox.Dock = DockStyle.Fill;
			ListBox.TabIndex = 2;

			var listBoxMargin = new DPanel
			{
				Name = "ListBox_Margin",
				Dock = DockStyle.Fill,
				Padding = new Padding(8, 4, 8, 4),
				Bordered = false
			};
			listBoxMargin.Width = 391; listBoxMargin.Height = 401;
			ListBox.Dock = DockStyle.Fill;
			listBoxMargin.Controls.Add(ListBox);
			Controls.Add(listBoxMargin);
			// Sending the footer to the back makes it dock to the bottom edge first, before the
			// filled list panel takes the remaining space.
			FooterPanel.SendToBack();

			var filterBoxMargin = new DPanel
			{
				Name = "FilterBox_Margin",
				Dock = DockStyle.Top,
				Padding = new Padding(8, 8, 8, 4),
				Bordered = false
			};
			filterBoxMargin.Width = 391; filterBoxMargin.Height = 35;
			FilterBox.Dock = DockStyle.Fill;
			filterBoxMargin.Controls.Add(FilterBox);
			Controls.Add(filterBoxMargin);
			ResumeLayout(false);
		}
    }
}
