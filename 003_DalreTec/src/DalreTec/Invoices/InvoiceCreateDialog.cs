/*
 * Collects the inputs for creating an invoice: a recipient company picked through a company
 * selection dialog, a price, a quantity, an admin cost, and the issues checked in a grid as
 * references. Picking a company looks up its address and reloads the grid with that company's
 * recent issues, optionally narrowed by the combo filter, each with a count of invoices that
 * already reference it. Edits to the quantity or price, and each company pick, re-run Validate,
 * which enables OK only when the company is set and both numbers are non-zero. Callers call
 * Execute and, if it returns true, read the results through the Get methods; the Shown handler
 * resets every field each time the dialog opens.
 */
using Zentevik.Connector;
using Zentevik.Controls;
using Base = DalreTec.Base;
using DalreTec.Module;
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using TreeGrid = Zentevik.Controls.TreeGrid;

namespace DalreTec.Invoices
{
    public class InvoiceCreateDialog : Base.BaseDialog
    {
        private SelectCompanyDialog _companyFilter;

        public InvoiceCreateDialog()
        {
            // BuildControls creates ListView, the edits and the footer buttons, so it must run
            // before any handler below is attached to them.
            BuildControls();
            ListView.Options = (TreeGridOptions)4279;
            ListView.AddColumn("Nr.", 140, DX_DisplayFormat.dfText);
            ListView.AddColumn(Base.Res.Term.Date, 100, DX_DisplayFormat.dfDate);
            ListView.AddColumn(Base.Res.Term.Title, 240, DX_DisplayFormat.dfText);
            // Columns are added in the same order as the column indexes that ListViewGetValue
            // switches on, so reordering one without the other puts the wrong values in the cells.
            ListView.AddColumn(Base.Res.Term.Invoices, 90, (DX_DisplayFormat)2);
            ListView.OnGetValue += ListViewGetValue;
            btVendorSelect.Click += (_, _) => VendorSelectClick();
            ProgramFilterBox.TextChanged += (_, _) => LoadReferences();
            bxQuantity.TextChanged += (_, _) => Validate();
            // The up-down control's own position change is cancelled and Delta is applied to the
            // parsed text instead, so the edit box holds the real value. For example, "3.00" with
            // a Delta of 1 becomes "4.00" in a culture that uses a decimal point. Unparsable text
            // counts as 0, so the result is just Delta.
            btQuantity.Changing += (_, e) => { e.Cancel = true; bxQuantity.Text = (ToFloat(bxQuantity.Text) + e.Delta).ToString("F2", CultureInfo.CurrentCulture); };
            bxPrice.TextChanged += (_, _) => Validate();

            // Only the OK button yields DialogResult.Yes, which is the one result Execute treats
            // as success.
            btOk.Click += (_, _) => DialogResult = DialogResult.Yes;
            btCancel.Click += (_, _) => DialogResult = DialogResult.Cancel;

            // Because the reset runs on every Shown, values from an earlier run are gone once the
            // dialog is reopened, so they must be read after Execute returns. The program filter
            // selection is not reset.
            Shown += (_, _) => Clear();
        }

        public bool Execute()
        {
            return ShowDialog() == DialogResult.Yes;
        }

        public void Clear()
        {
            bxVendorNo.Text = "";
            bxVendorAddress.Text = "";
            // Quantity is written with two decimals in the current culture, the same format the
            // up-down handler produces.
            bxQuantity.Text = 3.0.ToString("F2", CultureInfo.CurrentCulture);
            bxPrice.Text = "25";
            bxAdminCost.Text = "0";
            ListView.Clear();
            Validate();
        }

        /// <summary>
        /// Parses in the current culture and turns any unparsable or empty text into 0, so Validate
        /// treats such input like a zero and keeps OK disabled.
        /// </summary>
        private static double ToFloat(string text)
        {
            if (!double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out var result))
                return 0;
            return result;
        }

        public double GetAdminCost() => ToFloat(bxAdminCost.Text);
        public double GetPrice() => ToFloat(bxPrice.Text);
        public double GetQuantity() => ToFloat(bxQuantity.Text);
        public string GetVendorNo() => bxVendorNo.Text;

        public int GetReferenceCount() => ListView.CheckedCount;

        /// <summary>
        /// Indexes count only checked nodes, in grid order. Each call walks from the first checked
        /// node, so index 2 follows GetNextChecked twice. An index outside 0 to CheckedCount-1
        /// returns "", and so does a node without InvoiceDialogData.
        /// </summary>
        public string GetReference(int index)
        {
            if (index < 0 || index >= ListView.CheckedCount)
                return "";
            TreeGridNode node = ListView.GetFirstChecked();
            for (var i = 0; i < index; i++)
                node = ListView.GetNextChecked(node);
            return (node?.GetData() as InvoiceDialogData)?.IssueNo ?? "";
        }

        /// <summary>
        /// Cut-off for the issue query: issues dated 210 days before today or later are listed,
        /// because the query compares with &gt;=.
        /// </summary>
        private static DateTime GetDateLimit()
        {
            return DateTime.Today.AddDays(-210);
        }

        private void VendorSelectClick()
        {
            if (Connector == null)
                return;
            // The company dialog is created once and then reused, keeping the Connector it was
            // given at creation.
            _companyFilter ??= new SelectCompanyDialog { Connector = Connector };
            if (!_companyFilter.Execute() || _companyFilter.ItemCount == 0)
                return;
            // Only the first key value of the selection is used as the recipient number.
            bxVendorNo.Text = _companyFilter.KeyValue(0);
            var value = Connector.GetValue("address", "companies", "no = " + Connector.VarToSql(bxVendorNo.Text));
            // A missing row or a database NULL both leave the address empty.
            bxVendorAddress.Text = value == null || value is DBNull ? "" : (Convert.ToString(value) ?? "");
            // Reloading clears the grid, so any references checked for the previous company are
            // dropped.
            LoadReferences();
            Validate();
        }

        /// <summary>
        /// Supplies cell values on demand from each node's InvoiceDialogData. Nodes of any other
        /// type leave value untouched, and columns past 3 show "".
        /// </summary>
        private static void ListViewGetValue(TreeGrid sender, int column, object nodeData, ref object value)
        {
            if (nodeData is not InvoiceDialogData data)
                return;
            value = column switch
            {
                0 => data.IssueNo,
                1 => data.IssueDate,
                2 => data.IssueTitle,
                3 => data.InvoiceCount,
                _ => ""
            };
        }

        private void LoadReferences()
        {
            // The grid is cleared before the early returns, so without a connector or a company
            // the list stays empty rather than stale.
            ListView.Clear();
            if (Connector == null)
                return;
            if (GetVendorNo() == "")
                return;

            string programFilter;
            // Index 0 means no filter. Any higher combo index is put into the query as the
            // corporation_id that at least one of the issue's programs must have.
            if (ProgramFilterBox.ItemIndex > 0)
            {
                programFilter = "AND ((SELECT COUNT(*) FROM issue_programs INNER JOIN programs ON issue_programs.program_no = programs.no"
                                + " WHERE (issue_programs.issue_no = issues.no)"
                                + " AND (programs.corporation_id = " + ProgramFilterBox.ItemIndex + ")) > 0) ";
            }
            else
            {
                programFilter = "";
            }

            // Lists the chosen company's issues whose status does not exceed 2 and whose date is
            // within the cut-off, oldest first. The quantity column counts the distinct invoices
            // that have a detail line whose reference_no is the issue number.
            DataTable data = Connector.OpenQuery("SELECT issues.no, issues.date, issues.title, "
                                                 + "(SELECT COUNT(DISTINCT invoices.no) FROM invoices LEFT JOIN invoice_details "
                                                 + "ON invoices.no = invoice_details.invoice_no WHERE (invoice_details.reference_no = issues.no)) AS quantity "
                                                 + "FROM issues "
                                                 + "WHERE (issues.status <= " + Connector.VarToSql(2)
                                                 + ") AND (issues.company_no = " + Connector.VarToSql(GetVendorNo())
                                                 + ") AND (issues.date >= " + Connector.VarToSql(GetDateLimit())
                                                 + ") " + programFilter
                                                 + "ORDER BY issues.date");
            ListView.BeginUpdate();
            // EndUpdate sits in finally so the grid leaves update mode even if converting a row
            // throws.
            try
            {
                // NULL dates become DateTime.MinValue and NULL counts become 0, so the grid never
                // receives DBNull.
                foreach (DataRow row in data.Rows)
                    ListView.AddChild(null, new InvoiceDialogData()
                    {
                        IssueNo = Convert.ToString(row["no"]) ?? "",
                        IssueDate = row["date"] is DBNull ? DateTime.MinValue : Convert.ToDateTime(row["date"]),
                        IssueTitle = Convert.ToString(row["title"]) ?? "",
                        InvoiceCount = row["quantity"] is DBNull ? 0 : Convert.ToInt32(row["quantity"]),
                    });
            }
            finally
            {
                ListView.EndUpdate();
            }
        }

        private void Validate()
        {
            // The admin cost is not checked, so a zero fee still allows OK.
            btOk.Enabled = GetVendorNo() != "" && GetQuantity() != 0 && GetPrice() != 0;
        }

        internal AcTablePanel GridPanel;
        internal AcLabel Label8;
        internal AcEdit bxVendorNo;
        internal AcButton btVendorSelect;
        internal AcLabel Label9;
        internal AcMemo bxVendorAddress;
        internal AcLabel Label5;
        internal AcEdit bxPrice;
        internal AcLabel Label1;
        internal AcEdit bxQuantity;
        internal AcUpDown btQuantity;
        internal AcLabel Label2;
        internal AcEdit bxAdminCost;
        internal AcLabel ReferenceLabel;
        internal AcComboBox ProgramFilterBox;
        internal TreeGrid ListView;

        /// <summary>
        /// btOk and btCancel are aliases for the base dialog's footer buttons, which exist only
        /// after BuildFooter and SetButtons have run.
        /// </summary>
        internal AcButton btOk => YesButton;
        internal AcButton btCancel => CancelButton;

        private void BuildControls()
        {
            BuildFooter();
            SetButtons(Base.Res.Command.OK);
            NoModalResult.Add(YesButton);

            SuspendLayout();
            ClientSize = new Size(648, 496);
            FormBorderStyle = FormBorderStyle.Sizable;
            Text = "DalreTec Automotive";
            MinimumSize = new Size(360, 420);
            MaximumSize = new Size(720, 1024);
            StartPosition = FormStartPosition.CenterParent;

            // OK starts disabled until the first Validate finds a company, a quantity and a price.
            btOk.Enabled = false;

            GridPanel = new AcTablePanel
            {
                Name = "GridPanel",
                Dock = DockStyle.Fill,
                ColumnCount = 3,
                RowCount = 7,
                Padding = new Padding(8, 8, 8, 0)
            };
            // Three columns: a fixed column for labels, a stretching column for the inputs, and a
            // fixed narrow column for the selection button and the up-down control.
            GridPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 176));
            GridPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            GridPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 32));
            // Six fixed rows, the second taller for the multi-line address. The seventh,
            // percentage row takes the remaining height for the grid.
            foreach (var height in new float[] { 32, 96, 32, 32, 32, 32 })
                GridPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, height));
            GridPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
            GridPanel.TabIndex = 1;

            Label8 = new AcLabel
            {
                Name = "Label8",
                AutoSize = false,
                Dock = DockStyle.Fill,
                Margin = new Padding(4),
                Text = "Empfänger Nr."
            };
            bxVendorNo = new AcEdit
            {
                Name = "bxVendorNo",
                Dock = DockStyle.Fill,
                Margin = new Padding(4, 4, 0, 4),
                ReadOnly = true,
                TabIndex = 0
            };
            btVendorSelect = new AcButton
            {
                Name = "btVendorSelect",
                Dock = DockStyle.Fill,
                Margin = new Padding(0, 4, 4, 4),
                Text = "...",
                TabStop = false,
                TabIndex = 1
            };
            Label9 = new AcLabel
            {
                Name = "Label9",
                AutoSize = false,
                Dock = DockStyle.Fill,
                Margin = new Padding(4),
                Text = "Adresse"
            };
            bxVendorAddress = new AcMemo
            {
                Name = "bxVendorAddress",
                Dock = DockStyle.Fill,
                Margin = new Padding(4),
                ReadOnly = true,
                TabStop = false,
                TabIndex = 2
            };
            Label5 = new AcLabel
            {
                Name = "Label5",
                AutoSize = false,
                Dock = DockStyle.Fill,
                Margin = new Padding(4),
                Text = "Stundensatz"
            };
            bxPrice = new AcEdit
            {
                Name = "bxPrice",
                Dock = DockStyle.Fill,
                Margin = new Padding(4),
                TextAlign = HorizontalAlignment.Right,
                Text = "25",
                TabIndex = 3
            };
            Label1 = new AcLabel
            {
                Name = "Label1",
                AutoSize = false,
                Dock = DockStyle.Fill,
                Margin = new Padding(4),
                Text = "Stunden"
            };
            bxQuantity = new AcEdit
            {
                Name = "bxQuantity",
                Dock = DockStyle.Fill,
                Margin = new Padding(4, 4, 0, 4),
                TextAlign = HorizontalAlignment.Right,
                Text = "3",
                TabIndex = 4
            };
            btQuantity = new AcUpDown
            {
                Name = "btQuantity",
                Dock = DockStyle.Fill,
                Margin = new Padding(0, 4, 0, 4),
                Orientation = AcUpDownOrientation.udVertical,
                Min = 0,
                Max = 99999,
                Position = 500,
                TabIndex = 5
            };
            Label2 = new AcLabel
            {
                Name = "Label2",
                AutoSize = false,
                Dock = DockStyle.Fill,
                Margin = new Padding(4),
                Text = "Bearbeitungsgebühren"
            };
            bxAdminCost = new AcEdit
            {
                Name = "bxAdminCost",
                Dock = DockStyle.Fill,
                Margin = new Padding(4),
                TextAlign = HorizontalAlignment.Right,
                Text = "0",
                TabIndex = 6
            };
            ReferenceLabel = new AcLabel
            {
                Name = "ReferenceLabel",
                AutoSize = false,
                Dock = DockStyle.Fill,
                Margin = new Padding(4),
                Text = "Referenzen"
            };
            ProgramFilterBox = new AcComboBox
            {
                Name = "ProgramFilterBox",
                Anchor = AnchorStyles.Top | AnchorStyles.Right,
                Size = new Size(145, 23),
                Margin = new Padding(4),
                TabIndex = 7
            };
            ProgramFilterBox.Items.AddRange(new object[]
            {
                "Alle Kunden",
                "Nordwerk",
                "Suedmobil"
            });
            // Selecting index 0 sets the unfiltered state before any handler is attached, so no
            // reload is triggered here.
            ProgramFilterBox.ItemIndex = 0;
            ListView = new TreeGrid
            {
                Name = "ListView",
                Dock = DockStyle.Fill,
                Margin = new Padding(0),
                TabIndex = 8
            };

            GridPanel.Controls.Add(Label8, 0, 0);
            GridPanel.Controls.Add(bxVendorNo, 1, 0);
            GridPanel.Controls.Add(btVendorSelect, 2, 0);
            GridPanel.Controls.Add(Label9, 0, 1);
            GridPanel.Controls.Add(bxVendorAddress, 1, 1);
            // Inputs that have no side control span both the input column and the button column.
            GridPanel.SetColumnSpan(bxVendorAddress, 2);
            GridPanel.Controls.Add(Label5, 0, 2);
            GridPanel.Controls.Add(bxPrice, 1, 2);
            GridPanel.SetColumnSpan(bxPrice, 2);
            GridPanel.Controls.Add(Label1, 0, 3);
            GridPanel.Controls.Add(bxQuantity, 1, 3);
            GridPanel.Controls.Add(btQuantity, 2, 3);
            GridPanel.Controls.Add(Label2, 0, 4);
            GridPanel.Controls.Add(bxAdminCost, 1, 4);
            GridPanel.SetColumnSpan(bxAdminCost, 2);
            GridPanel.Controls.Add(ReferenceLabel, 0, 5);
            GridPanel.Controls.Add(ProgramFilterBox, 1, 5);
            GridPanel.SetColumnSpan(ProgramFilterBox, 2);
            GridPanel.Controls.Add(ListView, 0, 6);
            // The grid spans all three columns in the stretching last row.
            GridPanel.SetColumnSpan(ListView, 3);
            Controls.Add(GridPanel);
            // WinForms docks the back-most controls first, so with the footer sent behind it the
            // Fill-docked GridPanel takes only the space the footer leaves.
            FooterPanel.SendToBack();
            ResumeLayout(false);
        }
    }
}
