/*
 * Shows a vendor's quarantined stock as a grid with one row per part and error code, and lets the
 * user mark quantities to take over into an issue. Quantities can be marked by scanning "part
 * error" codes, by editing the accept column, or by taking over the whole stock from the context
 * menu. Execute stores the issue and vendor numbers, loads the rows, resets the scan counter and
 * shows the dialog modally; only an OK or Yes result leads to Save. Each row carries a
 * QuantityToRemove value: scanning, editing and take-all write it, and Save reads it. A small data
 * class at the end holds an issue's number, title, date and invoice count.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using Zentevik.Controls;
using Zentevik.Connector;
using DalreTec.Base;
using static DalreTec.Base.Res;
using Message = DalreTec.Base.Res.Message;

namespace DalreTec.Issues
{
    public class IssueQuarantineDialog : Base.BaseDialog
    {
        /// <summary>
        /// Counts successful scans since the last Execute, including scans that add a new row.
        /// </summary>
        private int _scanCount = 0;

        internal ImageList StatusImages;
        internal DPanel Panel1;
        internal AcLabel StatusBox;
        internal AcLabel Label2;
        internal AcLabel ScanCountBox;
        internal AcEdit ScanBox;
        internal TreeGrid DataGrid;

        /// <summary>
        /// May be null, so every database call either checks it first or uses the ?. operator.
        /// </summary>
        private Connector _connector => Connector;
        
        /// <summary>
        /// Set by Execute: IsPartFromVendor reads the vendor number and Save reads the issue
        /// number.
        /// </summary>
        private string _issueNo = "";
        private string _vendorNo = "";

        public IssueQuarantineDialog()
        {
            BuildControls();

            // Configure the grid columns
            DataGrid.Options = TreeGridOptions.toGridLines | TreeGridOptions.toHeader | 
                               TreeGridOptions.toRowSelect | TreeGridOptions.toEdit;

            DataGrid.AddColumn(Term.PartNo, 160, DX_DisplayFormat.dfText, AcControlOptions.coReadOnly);
            DataGrid.AddColumn(Term.PartDescription, 240, DX_DisplayFormat.dfText, AcControlOptions.coReadOnly | AcControlOptions.coColFilter);
            DataGrid.AddColumn(Term.ErrorNo, 80, DX_DisplayFormat.dfText, AcControlOptions.coReadOnly);
            DataGrid.AddColumn(Term.ErrorDescription, 224, DX_DisplayFormat.dfText, AcControlOptions.coReadOnly | AcControlOptions.coColFilter);
            DataGrid.AddColumn(Term.Available, 80, DX_DisplayFormat.dfInteger, AcControlOptions.coReadOnly);
            // Only this column is editable. Its index 5 matches the switch in DataGridGetValue and
            // the column check in DataGridSetValue, so reordering columns means changing both.
            DataGrid.AddColumn(Command.Accept, 80, DX_DisplayFormat.dfInteger, AcControlOptions.None);

            // Events
            DataGrid.OnGetValue += DataGridGetValue;
            DataGrid.OnSetValue += DataGridSetValue;
            DataGrid.OnGetImageIndex += DataGridGetImageIndex;

            // Barcode scanning
            ScanBox.KeyDown += (_, e) => {
                // Return submits the scanned text, and SuppressKeyPress keeps that key from being
                // handled again as a key press.
                if (e.KeyCode == Keys.Return) {
                    CheckScanCode();
                    e.SuppressKeyPress = true;
                }
            };
            ScanBox.Enter += (_, _) => ScanBox.BackColor = Color.Lime;
            ScanBox.Leave += (_, _) => ScanBox.BackColor = SystemColors.Window;

            // Yes is one of the two results Execute accepts as confirmation before saving.
            ExecuteButton.Click += (_, _) => {
                DialogResult = DialogResult.Yes;
            };

            // KeyPreview lets the form see Escape whatever control has focus. Closing a modal form
            // this way yields Cancel, so Execute returns false and nothing is saved.
            KeyPreview = true;
            KeyDown += (_, e) => {
                if (e.KeyCode == Keys.Escape) Close();
            };

            // Context Menu
            var menu = new AcContextMenu();
            menu.Items.Add(Term.TakeOverEntireStock, null, (_, _) => TakeAllStock());
            menu.Items.Add(Term.CopyTable, null, (_, _) => DataGrid.CopyToClipboard(false));
            DataGrid.ContextMenuStrip = menu;
        }

        /// <summary>
        /// Reflects the grid as it is now, so it includes rows added by scanning.
        /// </summary>
        public int ItemCount => DataGrid.TotalCount;

        internal AcButton ExecuteButton => YesButton;

        /// <summary>
        /// FillItems runs before ShowDialog, so each call starts from current database data. The
        /// method returns true only when the dialog ended with OK or Yes, and in that case Save has
        /// already written the marked quantities.
        /// </summary>
        public bool Execute(string issueNo, string vendorNo)
        {
            _issueNo = issueNo;
            _vendorNo = vendorNo;
            
            FillItems(vendorNo);
            
            _scanCount = 0;
            ScanCountBox.Text = "0";
            ScanBox.Text = "";
            StatusBox.Text = "";

            var dr = ShowDialog();
            if (dr != DialogResult.OK && dr != DialogResult.Yes) return false;
            
            Save();
            return true;
        }

        private void FillItems(string vendorNo)
        {
            DataGrid.Clear();
            // Without a connector the grid stays empty and the dialog still opens.
            if (_connector == null) return;

            // Quarantine records are summed per part and error code, counting only positive
            // quantities. For example, two records of part A with error 7 holding 3 and 2 become
            // one row with 5.
            var sql = "SELECT quarantines.part_no, parts.name AS part_name, quarantines.error_no, errors.name AS error_text, " +
                      "SUM(quarantines.quantity) AS quantity " +
                      "FROM quarantines RIGHT JOIN parts ON quarantines.part_no = parts.no " +
                      "RIGHT JOIN errors ON quarantines.error_no = errors.no " +
                      "WHERE (quarantines.supplier_no = " + Connector.VarToSql(vendorNo) + ") " +
                      "AND (quarantines.quantity > 0) " +
                      "GROUP BY quarantines.part_no, parts.name, quarantines.error_no, errors.name " +
                      "ORDER BY quarantines.part_no, quarantines.error_no;";

            // The using declaration disposes the table when the method ends.
            using var dt = _connector.OpenQuery(sql);
            
            // EndUpdate sits in finally so the grid leaves update mode even if converting a row
            // throws.
            DataGrid.BeginUpdate();
            try
            {
                foreach (DataRow row in dt.Rows)
                {
                    DataGrid.AddChild(null, new QuarantineRemoveData
                    {
                        PartNo = Convert.ToString(row["part_no"]) ?? "",
                        PartName = Convert.ToString(row["part_name"]) ?? "",
                        ErrorNo = Convert.ToString(row["error_no"]) ?? "",
                        ErrorName = Convert.ToString(row["error_text"]) ?? "",
                        Quantity = row["quantity"] is DBNull ? 0 : Convert.ToInt32(row["quantity"]),
                        QuantityToRemove = 0,
                        InStock = true
                    });
                }
            }
            finally
            {
                DataGrid.EndUpdate();
            }

            // Focuses the first row when there is at least one.
            if (DataGrid.GetFirst() != null) DataGrid.FocusedNode = DataGrid.GetFirst();
        }

        private void CheckScanCode()
        {
            StatusBox.Text = "";
            string scanCode = ScanBox.Text;
            // The search for a space starts at position 1, so a leading space cannot act as the
            // separator; text shorter than two characters gives -1. For example, "A12 7" gives
            // index 3.
            int index = scanCode.Length > 1 ? scanCode.IndexOf(' ', 1) : -1;

            // Rejects text with no separator and text ending in the separator. For example, "A12 "
            // has its space at index 3, which equals Length - 1, so it is rejected. Any later
            // spaces stay in the error code, so "A12 7 X" yields error "7 X".
            if (index <= 0 || index >= scanCode.Length - 1)
            {
                ShowStatus("FEHLER! Eingabe ung\u00FCltig", Color.Red);
                return;
            }

            string partNo = scanCode.Substring(0, index);
            string errorCode = scanCode[(index + 1)..];

            var node = FindNode(partNo, errorCode);
            
            // An unknown combination gets a new row only if the part is actively linked to this
            // vendor and the error code exists. Such a row is marked not in stock and given
            // Quantity 1.
            if (node == null)
            {
                if (IsPartFromVendor(partNo) && ErrorCodeExists(errorCode))
                {
                    node = DataGrid.AddChild(null, new QuarantineRemoveData
                    {
                        PartNo = partNo,
                        PartName = Convert.ToString(_connector?.Lookup("name", "parts", "no = " + Connector.VarToSql(partNo))) ?? "",
                        ErrorNo = errorCode,
                        ErrorName = Convert.ToString(_connector?.Lookup("name", "errors", "no = " + Connector.VarToSql(errorCode))) ?? "",
                        Quantity = 1,
                        QuantityToRemove = 0,
                        InStock = false
                    });
                }
                else
                {
                    ShowStatus("FEHLER!!! Artikel nicht von diesem Lieferanten oder Fehlercode ung\u00FCltig.", Color.Red);
                    return;
                }
            }

            // Each successful scan adds one without the Quantity cap that grid editing applies.
            // For example, three scans of a row with Quantity 2 give 3.
            if (node.GetData() is QuarantineRemoveData data)
            {
                data.QuantityToRemove++;
                _scanCount++;
                ScanCountBox.Text = _scanCount.ToString();
            }

            // Only the success path clears and refocuses the scan box; the error paths return
            // earlier and leave the text in place for correction.
            DataGrid.FocusedNode = node;
            ShowStatus(partNo + " " + errorCode, Color.Green);
            ScanBox.Text = "";
            ScanBox.Focus();
        }

        private void ShowStatus(string text, Color color)
        {
            StatusBox.Text = text;
            StatusBox.ForeColor = color;
        }

        /// <summary>
        /// Walks the top-level rows through NextSibling and returns the first row whose part and
        /// error strings both match exactly.
        /// </summary>
        private TreeGridNode? FindNode(string partNo, string errorCode)
        {
            for (var node = DataGrid.GetFirst(); node != null; node = node.NextSibling)
            {
                if (node.GetData() is QuarantineRemoveData data && 
                    data.PartNo == partNo && data.ErrorNo == errorCode)
                {
                    return node;
                }
            }
            return null;
        }

        /// <summary>
        /// True when at least one active part_companies row links the part to the current vendor.
        /// Without a connector the count falls back to 0, so the result is false.
        /// </summary>
        private bool IsPartFromVendor(string partNo)
        {
            return Convert.ToInt64(_connector?.GetCount("*", "part_companies", "(part_no = " + Connector.VarToSql(partNo) + 
                ") AND (company_no = " + Connector.VarToSql(_vendorNo) + ") AND (active > 0)") ?? 0) > 0;
        }

        private bool ErrorCodeExists(string code)
        {
            // Same pattern as IsPartFromVendor, so with no connector every code is treated as
            // unknown.
            return Convert.ToInt64(_connector?.GetCount("*", "errors", "(no = " + Connector.VarToSql(code) + ")") ?? 0) > 0;
        }

        private void TakeAllStock()
        {
            // Any answer other than Yes, including No, leaves the quantities unchanged.
            if (Dialogs.ShowDialog(Message.IfYouLetTheQuantities, MessageBoxButtons.YesNoCancel) != DialogResult.Yes) return;
            
            for (var node = DataGrid.GetFirst(); node != null; node = node.NextSibling)
            {
                // Replaces scanned or edited amounts with the full row quantity but leaves
                // _scanCount as it was.
                if (node.GetData() is QuarantineRemoveData d) d.QuantityToRemove = d.Quantity;
            }
            // The data changed outside the grid's own editing, so the grid is repainted
            // explicitly.
            DataGrid.Invalidate();
        }

        #region Grid Events

        private static void DataGridGetValue(TreeGrid sender, int column, object nodeData, ref object value)
        {
            // Nodes without row data, and column indexes outside 0 to 5, display as an empty
            // string.
            if (nodeData is not QuarantineRemoveData data) { value = ""; return; }
            value = column switch
            {
                0 => data.PartNo,
                1 => data.PartName,
                2 => data.ErrorNo,
                3 => data.ErrorName,
                4 => data.Quantity,
                5 => data.QuantityToRemove,
                _ => ""
            };
        }

        /// <summary>
        /// Only column 5 is written. Unparsable input sets 0; anything else is clamped to the range
        /// 0 to Quantity. With Quantity 5, an entry of 9 becomes 5 and -2 becomes 0.
        /// </summary>
        private static void DataGridSetValue(TreeGrid sender, int column, object nodeData, object value)
        {
            if (column == 5 && nodeData is QuarantineRemoveData data)
            {
                if (!int.TryParse(Convert.ToString(value), out int val))
                {
                    data.QuantityToRemove = 0;
                    return;
                }
                data.QuantityToRemove = Math.Clamp(val, 0, data.Quantity);
            }
        }

        private static void DataGridGetImageIndex(TreeGrid sender, TreeGridNode node, int column, ref int imageIndex)
        {
            // Image 0 = in stock, 1 = not in stock
            if (column == 0 && node.GetData() is QuarantineRemoveData data)
            {
                // Rows loaded by FillItems show image 0; rows created by scanning show image 1.
                imageIndex = data.InStock ? 0 : 1;
            }
            else
            {
                // Every cell outside column 0 gets -1.
                imageIndex = -1;
            }
        }

        /// <summary>
        /// Only rows with a positive QuantityToRemove are written, and quarantine quantities
        /// themselves are not changed here.
        /// </summary>
        private void Save()
        {
            if (_connector == null || DataGrid.TotalCount == 0) return;

            for (var node = DataGrid.GetFirst(); node != null; node = node.NextSibling)
            {
                if (node.GetData() is QuarantineRemoveData data && data.QuantityToRemove > 0)
                {
                    // One issue_parts row is addressed by the combination of issue, part and
                    // error.
                    string whereClause = "(issue_no = " + Connector.VarToSql(_issueNo) + ") " +
                                         "AND (part_no = " + Connector.VarToSql(data.PartNo) + ") " +
                                         "AND (error_no = " + Connector.VarToSql(data.ErrorNo) + ")";

                    var count = Convert.ToInt64(_connector.GetCount("issue_no", "issue_parts", whereClause) ?? 0);

                    // A missing row is inserted with detected and rejected both set to the amount.
                    // An existing row has the amount added to both, so confirming the dialog twice
                    // for the same issue accumulates the amounts.
                    if (count == 0)
                    {
                        _connector.DoInsert("issue_parts", 
                            new[] { "issue_no", "part_no", "error_no", "detected", "rejected" },
                            new object[] { _issueNo, data.PartNo, data.ErrorNo, data.QuantityToRemove, data.QuantityToRemove });
                    }
                    else
                    {
                        _connector.DoSql("UPDATE issue_parts SET detected = detected + " + Connector.VarToSql(data.QuantityToRemove) + 
                                         ", rejected = rejected + " + Connector.VarToSql(data.QuantityToRemove) +
                                         " WHERE " + whereClause + ";");
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Each labelled control sits in a padded DPanel docked Left inside Panel1. Docking lays
        /// out the most recently added control first, so the order from left to right is label,
        /// scan box, scan count, status.
        /// </summary>
        private void BuildControls()
        {
            BuildFooter();
            SetButtons(Command.Accept, Command.Cancel, "");
            NoModalResult.Add(YesButton);
            SuspendLayout();
            ClientSize = new Size(1010, 524);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            Text = Term.QuarantineOverview;
            // Raises only the minimum width and keeps the current minimum height.
            MinimumSize = new Size(1008, MinimumSize.Height);
            KeyPreview = true;
            StartPosition = FormStartPosition.CenterParent;

            StatusImages = ImageLists.Load("dalretec.issues.quarantinedialog.StatusImages");

            Panel1 = new DPanel { Name = "Panel1" };
            Panel1.SetBounds(4, 4, 1002, 29);
            Panel1.Dock = DockStyle.Fill;
            Panel1.Bordered = false;
            Panel1.Text = "FooterPanel";
            Panel1.ShowCaption = false;
            Panel1.TabIndex = 1;

            StatusBox = new AcLabel { Name = "StatusBox" };
            StatusBox.SetBounds(501, 3, 40, 23);
            StatusBox.AutoSize = false;
            StatusBox.Dock = DockStyle.Fill;
            // Spaces give the label a width until the first status text replaces them.
            StatusBox.Text = "        ";

            Label2 = new AcLabel { Name = "Label2" };
            Label2.SetBounds(8, 2, 175, 25);
            Label2.AutoSize = false;
            Label2.Dock = DockStyle.Fill;
            Label2.Text = Term.CheckQuarantine;
            Label2.TextAlign = ContentAlignment.MiddleLeft;

            ScanCountBox = new AcLabel { Name = "ScanCountBox" };
            ScanCountBox.SetBounds(478, 3, 11, 23);
            ScanCountBox.AutoSize = false;
            ScanCountBox.Dock = DockStyle.Fill;
            ScanCountBox.Text = "0";

            ScanBox = new AcEdit { Name = "ScanBox" };
            ScanBox.SetBounds(199, 2, 265, 23);
            ScanBox.Dock = DockStyle.Fill;
            ScanBox.TabIndex = 0;

            var statusMargin = new DPanel { Name = "StatusBox_Margin", Dock = DockStyle.Left, Padding = new Padding(6, 3, 3, 3), Bordered = false };
            statusMargin.Width = 49;
            statusMargin.Height = 29;
            statusMargin.AutoSize = true;
            statusMargin.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            // Replaces the earlier AutoSize and Fill settings: inside its margin panel the label
            // sizes itself at a fixed location. The same pattern follows for ScanCountBox and
            // Label2.
            StatusBox.AutoSize = true;
            StatusBox.Margin = Padding.Empty;
            StatusBox.Dock = DockStyle.None;
            StatusBox.Location = new Point(6, 3);
            statusMargin.Controls.Add(StatusBox);
            Panel1.Controls.Add(statusMargin);

            var scanCountMargin = new DPanel { Name = "ScanCountBox_Margin", Dock = DockStyle.Left, Padding = new Padding(6, 3, 6, 3), Bordered = false };
            scanCountMargin.Width = 23;
            scanCountMargin.Height = 29;
            scanCountMargin.AutoSize = true;
            scanCountMargin.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            ScanCountBox.AutoSize = true;
            ScanCountBox.Margin = Padding.Empty;
            ScanCountBox.Dock = DockStyle.None;
            ScanCountBox.Location = new Point(6, 3);
            scanCountMargin.Controls.Add(ScanCountBox);
            Panel1.Controls.Add(scanCountMargin);

            // Unlike the label panels, this one keeps a fixed width of 281, and the scan box fills
            // it.
            var scanMargin = new DPanel { Name = "ScanBox_Margin", Dock = DockStyle.Left, Padding = new Padding(8, 2, 8, 2), Bordered = false };
            scanMargin.Width = 281;
            scanMargin.Height = 29;
            ScanBox.Dock = DockStyle.Fill;
            scanMargin.Controls.Add(ScanBox);
            Panel1.Controls.Add(scanMargin);

            var labelMargin = new DPanel { Name = "Label2_Margin", Dock = DockStyle.Left, Padding = new Padding(8, 2, 8, 2), Bordered = false };
            labelMargin.Width = 191;
            labelMargin.Height = 29;
            labelMargin.AutoSize = true;
            labelMargin.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            Label2.AutoSize = true;
            Label2.Margin = Padding.Empty;
            Label2.Dock = DockStyle.None;
            Label2.Location = new Point(8, 2);
            labelMargin.Controls.Add(Label2);
            Panel1.Controls.Add(labelMargin);

            DataGrid = new TreeGrid { Name = "DataGrid" };
            DataGrid.SetBounds(3, 40, 1004, 433);
            DataGrid.Dock = DockStyle.Fill;
            DataGrid.Images = StatusImages;
            DataGrid.TabIndex = 2;

            var gridMargin = new DPanel { Name = "DataGrid_Margin", Dock = DockStyle.Fill, Padding = new Padding(3, 3, 3, 3), Bordered = false };
            gridMargin.Width = 1010;
            gridMargin.Height = 439;
            DataGrid.Dock = DockStyle.Fill;
            gridMargin.Controls.Add(DataGrid);
            // The Fill panel is added before the Top panel, so it is laid out last and takes
            // whatever space remains.
            Controls.Add(gridMargin);

            var panelMargin = new DPanel { Name = "Panel1_Margin", Dock = DockStyle.Top, Padding = new Padding(4, 4, 4, 4), Bordered = false };
            panelMargin.Width = 1010;
            panelMargin.Height = 37;
            Panel1.Dock = DockStyle.Fill;
            panelMargin.Controls.Add(Panel1);
            Controls.Add(panelMargin);

            // SendToBack makes the footer the first docked control laid out, so the grid and scan
            // panels fill the space it leaves.
            FooterPanel.SendToBack();
            ResumeLayout(false);
        }
    }
}

namespace DalreTec.Invoices
{
    /// <summary>
    /// Holds one issue's number, title, date and invoice count; the strings start empty and the
    /// count starts at 0.
    /// </summary>
    public sealed class InvoiceDialogData
    {
        public string IssueNo = "";
        public string IssueTitle = "";
        public DateTime IssueDate;
        public int InvoiceCount = 0;
    }
}
