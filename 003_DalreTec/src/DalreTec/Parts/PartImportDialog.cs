/*
 * Loads part data pasted from the clipboard and bulk-inserts, updates or deactivates parts in the
 * database, depending on which action box is ticked. The work runs in three steps. PasteItemClick
 * splits the text into ImporterRow objects and checks them without the database. CheckButtonClick
 * queries the database for each row and settles its status. ExecuteButtonClick hands off to
 * InsertData, UpdateData or DeactivateData. The grid keeps the rows as node data and reads and
 * edits them through callbacks. Button states enforce the order: Check is enabled only after a
 * paste adds rows, and Execute only after a check counts no errors.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.Globalization;

using Zentevik.Controls;
using DalreTec.Base;

namespace DalreTec.Parts
{
    /// <summary>
    /// Rows live only in the grid as node data. The dialog keeps no other list, so Rows() walks the
    /// grid every time the rows are needed.
    /// </summary>
    public class PartImportDialog : DalreTec.Base.BaseForm
    {
        /// <summary>
        /// Number of pasted fields per row. The grid has one more column, the status text, which
        /// the checks fill in rather than the clipboard.
        /// </summary>
        private const int Columns = 10;

        private Zentevik.Controls.AcButton _lastActionButton;
        internal System.Windows.Forms.ImageList ImageList1;

        /// <summary>
        /// Part numbers already accepted in the current paste, used to flag repeats. Only numbers
        /// that pass the length check are added. It is cleared together with the grid, so each new
        /// list starts empty.
        /// </summary>
        private readonly System.Collections.Generic.HashSet<string> _partIndex = new System.Collections.Generic.HashSet<string>();
        /// <summary>
        /// Maps a part-group name to its group number. SetConnector fills it, and PasteItemClick
        /// uses it to turn the pasted group text into PartGroup.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<string, int> _groupIndex = new System.Collections.Generic.Dictionary<string, int>();
        /// <summary>
        /// Controls must exist before anything else here, because the grid columns and event wiring
        /// below use the fields that BuildControls assigns.
        /// </summary>
        public PartImportDialog() : base()
        {
            BuildControls();
            DataGrid.Options = Zentevik.Controls.TreeGridOptions.toHeader | Zentevik.Controls.TreeGridOptions.toSorting | Zentevik.Controls.TreeGridOptions.toRowSelect;
            // Column order must match the column indexes in DataGridGetValue and DataGridSetValue
            // (0 = part number … 10 = status). Column 0 also carries the status icon.
            DataGrid.AddColumn(DalreTec.Base.Res.Term.PartNo, 160);
            DataGrid.AddColumn(DalreTec.Base.Res.Term.PartName, 240);
            DataGrid.AddColumn(DalreTec.Base.Res.Term.Revision, 60);
            DataGrid.AddColumn(DalreTec.Base.Res.Term.Weight, 80, Zentevik.Controls.DX_DisplayFormat.dfFloat);
            DataGrid.AddColumn(DalreTec.Base.Res.Term.Category, 90);
            DataGrid.AddColumn(DalreTec.Base.Res.Term.SupplierNo, 120);
            DataGrid.AddColumn(DalreTec.Base.Res.Term.PartNoSupplier, 160);
            DataGrid.AddColumn(DalreTec.Base.Res.Term.Price, 80, Zentevik.Controls.DX_DisplayFormat.dfFloat2);
            DataGrid.AddColumn(DalreTec.Base.Res.Term.Program, 80);
            DataGrid.AddColumn(DalreTec.Base.Res.Term.PurchaseNo, 90);
            DataGrid.AddColumn(DalreTec.Base.Res.Term.Status, 360);
            var ctxMenu = new Zentevik.Controls.AcContextMenu();
            // The context menu's Paste entry is the only way rows enter the grid.
            ctxMenu.Items.Add(DalreTec.Base.Res.Command.Paste, null, (_, _) => PasteItemClick());
            ctxMenu.Items.Add(DalreTec.Base.Res.Term.Copy, null, (_, _) => DataGrid.CopyToClipboard());
            this.DataGrid.ContextMenuStrip = ctxMenu;
            // The grid keeps no cell text of its own: it asks for each value and hands back each
            // edit through these callbacks, using the ImporterRow attached to the node.
            DataGrid.OnGetValue += DataGridGetValue;
            DataGrid.OnSetValue += DataGridSetValue;
            DataGrid.OnGetImageIndex += DataGridGetImageIndex;
            ExecuteButton.Click += (_, _) => ExecuteButtonClick();
            CloseButton.Click += (_, _) => Close();
            CheckButton.Click += (_, _) => CheckButtonClick();
            // The three action boxes pass modes 1, 2 and 3, which ActionButtonClick uses both to
            // keep one box ticked and to label the Execute button.
            ActionInsertButton.Change += (_, _) => ActionButtonClick(1);
            ActionUpdateButton.Change += (_, _) => ActionButtonClick(2);
            ActionDeactivateButton.Change += (_, _) => ActionButtonClick(3);

            // Both stay off until a paste adds rows (Check) and a check finds no errors (Execute).
            ExecuteButton.Enabled = false;
            CheckButton.Enabled = false;
        }

        /// <summary>
        /// Derived from the ticked box, tested in the order insert, update, deactivate, so insert
        /// wins if several are ticked. With none ticked it yields itUnknown, and ExecuteButtonClick
        /// then does nothing.
        /// </summary>
        public ImporterType ActionType
        {
            get
            {
                if (ActionInsertButton.Checked)
                    return ImporterType.itInsert;
                if (ActionUpdateButton.Checked)
                    return ImporterType.itUpdate;
                return ActionDeactivateButton.Checked ? ImporterType.itDeactivate : ImporterType.itUnknown;
            }
        }

        /// <summary>
        /// Rebuilds the group lookup every time a connection is set. The map is cleared first, so
        /// with a null connector it stays empty, and every non-empty group cell pasted afterwards
        /// is marked as an error.
        /// </summary>
        protected override void SetConnector(Zentevik.Connector.Connector connector)
        {
            base.SetConnector(connector);

            _groupIndex.Clear();
            if (connector is not null)
            {
                // Reads the generic name/number pairs registered for the parts table's group_no
                // field. If two rows share a name, the later one overwrites the earlier.
                foreach (System.Data.DataRow row in connector.OpenQuery("SELECT name, no FROM generics WHERE (table_name = " + Zentevik.Connector.Connector.VarToSql("parts") + ") AND (field_name = " + Zentevik.Connector.Connector.VarToSql("group_no") + ");").Rows)
                    _groupIndex[Convert.ToString(row[0]) ?? ""] = Convert.ToInt32(row[1]);
            }
        }

        private static void ShowInfo(string text)
        {
            MessageBox.Show(text, "DalreTec Automotive", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Only column 0 shows an icon, chosen from the row's status as an index into the grid's
        /// image list: unknown 0, ok 1, warning 2, error 3, done 4. Any other status keeps the
        /// index passed in.
        /// </summary>
        private static void DataGridGetImageIndex(Zentevik.Controls.TreeGrid sender, Zentevik.Controls.TreeGridNode node, int column, ref int imageIndex)
        {
            if (column != 0)
            {
                imageIndex = -1;
                return;
            }

            if (node.GetData() is not ImporterRow row)
            {
                imageIndex = -1;
                return;
            }

            imageIndex = row.Status switch
            {
                ImporterStatus.isUnknown => 0,
                ImporterStatus.isOk => 1,
                ImporterStatus.isWarning => 2,
                ImporterStatus.isError => 3,
                ImporterStatus.isDone => 4,
                _ => imageIndex
            };
        }

        /// <summary>
        /// Column 4 shows the group text as pasted, not the resolved number. Column 10 shows the
        /// accumulated status text. For nodes without an ImporterRow the value is left untouched.
        /// </summary>
        private static void DataGridGetValue(Zentevik.Controls.TreeGrid sender, int column, object nodeData, ref object value)
        {
            if (nodeData is not ImporterRow row) return;

            value = column switch
            {
                0 => row.PartNo,
                1 => row.PartName,
                2 => row.Revision,
                3 => row.PartWeight,
                4 => row.PartGroupText,
                5 => row.VendorNo,
                6 => row.VendorPartNo,
                7 => row.VendorPrice,
                8 => row.Program,
                9 => row.PurchaseNo,
                10 => row.StatusText,
                _ => null
            };
        }

        /// <summary>
        /// Writes a cell edit back into the row. Column 4 goes into PartGroup through
        /// Convert.ToInt32, so that cell takes a group number, and PartGroupText is not changed.
        /// Column 10 (status) has no case and cannot be edited. An edit does not re-run any check
        /// or change Status.
        /// </summary>
        private static void DataGridSetValue(Zentevik.Controls.TreeGrid sender, int column, object nodeData, object value)
        {
            if (nodeData is not ImporterRow row) return;

            switch (column)
            {
                case 0:
                    row.PartNo = Convert.ToString(value) ?? "";
                    break;
                case 1:
                    row.PartName = Convert.ToString(value) ?? "";
                    break;
                case 2:
                    row.Revision = Convert.ToString(value) ?? "";
                    break;
                case 3:
                    row.PartWeight = Convert.ToDouble(value);
                    break;
                case 4:
                    row.PartGroup = Convert.ToInt32(value);
                    break;
                case 5:
                    row.VendorNo = Convert.ToString(value) ?? "";
                    break;
                case 6:
                    row.VendorPartNo = Convert.ToString(value) ?? "";
                    break;
                case 7:
                    row.VendorPrice = Convert.ToDouble(value);
                    break;
                case 8:
                    row.Program = Convert.ToString(value) ?? "";
                    break;
                case 9:
                    row.PurchaseNo = Convert.ToString(value) ?? "";
                    break;
            }
        }

        /// <summary>
        /// Lazily walks only the top-level nodes through NextSibling. That covers every row,
        /// because PasteItemClick adds each one with a null parent.
        /// </summary>
        private IEnumerable<ImporterRow> Rows()
        {
            var node = DataGrid.GetFirst();
            while (node is not null)
            {
                if (node.GetData() is ImporterRow r) yield return r;
                node = node.NextSibling;
            }
        }

        private void PasteItemClick()
        {
            // Pasting onto an existing list needs confirmation. If declined, the current rows stay
            // and nothing is pasted. If confirmed, the grid and duplicate index are cleared before
            // the clipboard is even read.
            if (DataGrid.TotalCount > 0)
            {
                var ret = MessageBox.Show(DalreTec.Base.Res.Message.PastingDataAgainDeletesThe, "DalreTec Automotive", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                if (ret != DialogResult.Yes)
                    return;

                DataGrid.Clear();
                _partIndex.Clear();
                CheckButton.Enabled = false;
                ExecuteButton.Enabled = false;
            }

            // After a confirmed clear, a clipboard without text leaves the dialog with an empty
            // grid and both buttons disabled.
            if (!System.Windows.Forms.Clipboard.ContainsText())
                return;

            // Line breaks become tabs, so the whole clipboard turns into one flat list of cells. A
            // final line break would leave a trailing tab and an extra empty cell, so it is cut
            // off. Example: "A\tB\r\nC\tD\r\n" becomes "A\tB\tC\tD\t", then "A\tB\tC\tD", which
            // gives 4 cells.
            var cellText = System.Windows.Forms.Clipboard.GetText().Replace("\r\n", "\t");
            if (cellText.EndsWith("\t"))
                cellText = cellText[..^1];

            string[] cellArr = cellText.Split('\t');
            // The cell count must be a whole multiple of Columns. For example, 20 cells make 2
            // rows, but 19 cells are rejected and nothing is added. An empty clipboard string
            // splits into one cell and is rejected too. A cell that itself contains a tab or line
            // break shifts the count.
            if (cellArr.Length % Columns > 0)
            {
                ShowInfo("Anzahl der Felder passt nicht. Bitte die Daten überprüfen. Es sollten in Excel " + Columns + " Spalten sein");
                return;
            }

            // Numbers are read with German conventions: comma as the decimal mark, dot as the
            // thousands separator. "1.234,5" parses to 1234.5, and "1.5" parses to 15 because the
            // dot is taken as grouping.
            var germanCulture = new System.Globalization.CultureInfo("de-DE");
            for (int rowIndex = 0; rowIndex < cellArr.Length / Columns; rowIndex++)
            {
                // First cell of this row in the flat array. Row 2 (zero-based) uses cells 20 to
                // 29, with weight at 23 and price at 27.
                int cellIndex = rowIndex * Columns;
                // Text fields are copied directly. The numeric cells 3 (weight) and 7 (price) are
                // parsed separately below.
                var row = new ImporterRow
                {
                    PartNo = cellArr[cellIndex],
                    PartName = cellArr[cellIndex + 1],
                    Revision = cellArr[cellIndex + 2],
                    PartGroupText = cellArr[cellIndex + 4],
                    VendorNo = cellArr[cellIndex + 5],
                    VendorPartNo = cellArr[cellIndex + 6],
                    Program = cellArr[cellIndex + 8],
                    PurchaseNo = cellArr[cellIndex + 9]
                };
                double weight = 0.0, price = 0.0;
                // The non-short-circuit & makes sure both TryParse calls run, so the price is
                // still read when the weight fails. An empty cell counts as valid and leaves the
                // number at 0.
                bool numbersOk = (cellArr[cellIndex + 3] == "" || double.TryParse(cellArr[cellIndex + 3], NumberStyles.Float | NumberStyles.AllowThousands, germanCulture, out weight))
                    & (cellArr[cellIndex + 7] == "" || double.TryParse(cellArr[cellIndex + 7], NumberStyles.Float | NumberStyles.AllowThousands, germanCulture, out price));
                // Empty cells are not assigned and keep the row's default. A failed parse assigns
                // TryParse's 0, but the row is marked as an error below.
                if (cellArr[cellIndex + 3] != "")
                    row.PartWeight = weight;
                if (cellArr[cellIndex + 7] != "")
                    row.VendorPrice = price;

                // The first two branches append an error. Only the last branch registers the part
                // number and resets the status text and state, so later checks start from unknown.
                // A short number is not registered, so a repeat of it reports only "too short".
                if (row.PartNo.Length < 6)
                {
                    row.StatusText += "Teile-Nr. zu kurz. ";
                    row.Status = ImporterStatus.isError;
                }
                else if (_partIndex.Contains(row.PartNo))
                {
                    row.StatusText += "Mehrfacher Eintrag. ";
                    row.Status = ImporterStatus.isError;
                }
                else
                {
                    _partIndex.Add(row.PartNo);
                    row.StatusText = "";
                    row.Status = ImporterStatus.isUnknown;
                }

                // A bad weight or price is added to whatever the part-number check already
                // reported.
                if (!numbersOk)
                {
                    row.StatusText += "Ungültiger Zahlenwert. ";
                    row.Status = ImporterStatus.isError;
                }

                // Names are ignored for deactivation. Otherwise a given name needs at least 6
                // characters. An empty name is an error only for insert; for update it means "keep
                // the current name", as UpdateData skips empty fields.
                if (row.PartName != "" && ActionType != ImporterType.itDeactivate)
                {
                    if (row.PartName.Length < 6)
                    {
                        row.StatusText += "Bezeichnung zu kurz (mind. 6 Zeichen). ";
                        row.Status = ImporterStatus.isError;
                    }
                }
                else if (ActionType == ImporterType.itInsert)
                {
                    row.StatusText += "Keine Bezeichnung angegeben. ";
                    row.Status = ImporterStatus.isError;
                }


                // Without a vendor number, a vendor part number or a non-zero price is an error.
                // Otherwise the row only gets a warning. ivsEmpty then makes InsertData and
                // UpdateData leave part_companies alone for this row.
                if (row.VendorNo == "" && ActionType != ImporterType.itDeactivate)
                {
                    if (row.VendorPartNo != "" || row.VendorPrice != 0.0)
                    {
                        row.Status = ImporterStatus.isError;
                        row.StatusText += "Vendordaten ohne Vendor-Nr. angegeben. ";
                    }
                    else
                    {
                        // A warning never replaces an earlier error.
                        if (row.Status != ImporterStatus.isError)
                            row.Status = ImporterStatus.isWarning;
                        row.StatusText += "Keine Vendor-Nr. angegeben. ";
                    }
                    row.VendorStatus = ImporterVendorStatus.ivsEmpty;
                }


                // Known group text resolves to its number, and unknown text is an error. An empty
                // group sets PartGroup to 0. For insert it adds a note without changing Status,
                // and CheckButtonClick later turns that into a warning.
                if (row.PartGroupText != "")
                {
                    if (_groupIndex.TryGetValue(row.PartGroupText, out int groupNo))
                        row.PartGroup = groupNo;
                    else
                    {
                        row.StatusText += "Teilegruppe nicht im System. ";
                        row.Status = ImporterStatus.isError;
                    }
                }
                else
                {
                    row.PartGroup = 0;
                    if (ActionType == ImporterType.itInsert)
                        row.StatusText += "Keine Gruppe angegeben. ";
                }
                // Rows with errors are added too, so the user sees each problem in the status
                // column.
                DataGrid.AddChild(null, row);
            }

            // Check becomes available whenever at least one row was added, even if some rows
            // already carry errors.
            CheckButton.Enabled = DataGrid.TotalCount > 0;
        }

        /// <summary>
        /// Adds database checks on top of the paste results, appending to each row's status text. A
        /// second run would append the same messages again, which is why the button is disabled at
        /// the end.
        /// </summary>
        private void CheckButtonClick()
        {
            if (Connector is null)
                return;

            // Disabled first, so the early returns below leave Execute off.
            ExecuteButton.Enabled = false;
            if (DataGrid.GetFirst() is null)
                return;
            int errorCount = 0;
            // The bar runs from 1 up to the row count. Math.Max keeps the maximum from falling
            // below the minimum.
            ProgressBar.Minimum = 1;
            ProgressBar.Maximum = Math.Max(DataGrid.TotalCount, 1);
            ProgressBar.Value = 1;

            foreach (var row in Rows())
            {
                // Existence is judged by action: insert needs the part number to be absent, while
                // update and deactivate need it present.
                if (Convert.ToInt64(Connector.GetCount("*", "parts", "no = " + Zentevik.Connector.Connector.VarToSql(row.PartNo))) > 0L)
                {
                    if (ActionType == ImporterType.itInsert)
                    {
                        row.StatusText += "Artikel bereits im System. ";
                        row.Status = ImporterStatus.isError;
                    }
                }
                else if (ActionType == ImporterType.itUpdate || ActionType == ImporterType.itDeactivate)
                {
                    row.StatusText += "Artikel nicht vorhanden. ";
                    row.Status = ImporterStatus.isError;
                }

                // An empty vendor keeps the ivsEmpty set during paste. A known vendor is classed
                // as linked or not yet linked to this part, and that decides whether Execute
                // inserts a part_companies row or updates the existing one.
                if (row.VendorNo != "")
                {
                    if (Convert.ToInt64(Connector.GetCount("*", "companies", "no = " + Zentevik.Connector.Connector.VarToSql(row.VendorNo))) == 0L)
                    {
                        row.StatusText += "Lieferant unbekannt. ";
                        row.VendorStatus = ImporterVendorStatus.ivsUnknown;
                        row.Status = ImporterStatus.isError;
                    }
                    else
                    {
                        long counter = Convert.ToInt64(Connector.GetCount("*", "part_companies", "part_no = " + Zentevik.Connector.Connector.VarToSql(row.PartNo) + " AND company_no = " + Zentevik.Connector.Connector.VarToSql(row.VendorNo)));
                        row.VendorStatus = counter == 0L ? ImporterVendorStatus.ivsNotLinked : ImporterVendorStatus.ivsLinked;
                    }
                }

                // A given program must exist. A missing program is an error only for insert.
                if (row.Program != "")
                {
                    if (Convert.ToInt64(Connector.GetCount("*", "programs", "no = " + Zentevik.Connector.Connector.VarToSql(row.Program))) == 0L)
                    {
                        row.StatusText += "Programm nicht gefunden.";
                        row.Status = ImporterStatus.isError;
                    }
                }
                else if (ActionType == ImporterType.itInsert)
                {
                    row.StatusText += "Programm nicht angegeben.";
                    row.Status = ImporterStatus.isError;
                }

                // Status 2 is the same value DeactivateData writes. A null result means the part
                // is absent, which the existence check above already reported.
                if (ActionType == ImporterType.itDeactivate)
                {
                    var state = Connector.GetValue("status", "parts", "no = " + Zentevik.Connector.Connector.VarToSql(row.PartNo));
                    if (state is not null && Convert.ToInt32(state) == 2)
                    {
                        row.StatusText += "Artikel bereits inaktiv.";
                        row.Status = ImporterStatus.isError;
                    }
                }

                // Insert rows with no group and no other finding become warnings. Their note was
                // added during paste.
                if (row.PartGroup == 0 && ActionType == ImporterType.itInsert && (row.Status == ImporterStatus.isUnknown))
                {
                    row.Status = ImporterStatus.isWarning;
                }

                // Rows that no check touched become OK, and their status text is replaced.
                if (row.Status == ImporterStatus.isUnknown)
                {
                    row.Status = ImporterStatus.isOk;
                    row.StatusText = "Ok";
                }

                // Errors are counted; warnings and OK rows are not.
                if (row.Status != ImporterStatus.isWarning && row.Status != ImporterStatus.isOk)
                    errorCount += 1;

                // Clamped so the last step cannot pass the maximum. Starting at 1, N rows would
                // otherwise end at N+1.
                ProgressBar.Value = Math.Min(ProgressBar.Value + 1, ProgressBar.Maximum);
            }

            ProgressBar.Value = ProgressBar.Minimum;
            CheckButton.Enabled = false;
            // Execute opens only when no row has an error. Warnings do not block it.
            ExecuteButton.Enabled = errorCount == 0;
            DataGrid.Invalidate();
        }

        /// <summary>
        /// Dispatches on the action ticked at click time. itUnknown does nothing.
        /// </summary>
        private void ExecuteButtonClick()
        {
            if (Connector is null) return;

            switch (ActionType)
            {
                case ImporterType.itInsert:
                    InsertData();
                    break;
                case ImporterType.itUpdate:
                    UpdateData();
                    break;
                case ImporterType.itDeactivate:
                    DeactivateData();
                    break;
            }
        }

        /// <summary>
        /// Every row is written: the part itself with fixed status and type 1, an audit entry, its
        /// program link, and a vendor link when the vendor was found but not yet linked. Every row
        /// is then marked done.
        /// </summary>
        private void InsertData()
        {
            foreach (var row in Rows())
            {
                Connector.DoInsert("parts", new[] { "no", "name", "revision", "status", "type", "group_no", "weight" }, new object?[] { row.PartNo, row.PartName, row.Revision, 1, 1, row.PartGroup, row.PartWeight });
                // Audit entry in the same shape the other write methods use. Only the action value
                // differs: created, closed or updated.
                Connector.DoInsert("updates", new[] { "date", "user_name", "action", "parent_type", "parent_id", "comment" }, new object?[] { DateTime.Now, Connector.UserName, (int)DataStatus.dsCreated, (int)ModuleId.miParts, row.PartNo, "Importer" });
                // The program is never empty here, since an empty program on insert is an error
                // and blocks Execute.
                Connector.DoInsert("part_programs", new[] { "part_no", "program_no" }, new object?[] { row.PartNo, row.Program });
                if (row.VendorStatus == ImporterVendorStatus.ivsNotLinked)
                    Connector.DoInsert("part_companies", new[] { "part_no", "company_no", "ext_part_no", "price", "purchase_no", "status", "active", "relation", "release_required" },
                               new object?[] { row.PartNo, row.VendorNo, row.VendorPartNo, row.VendorPrice, row.PurchaseNo, 0, 255, 0, 255 });

                row.StatusText = "Erfolgreich importiert.";
                row.Status = ImporterStatus.isDone;
            }

            DataGrid.Invalidate();
            ShowInfo("Import erfolgreich abgeschlossen. Insgesamt " + DataGrid.TotalCount + " Datensätze importiert.");
            // Disabled so the same rows cannot be written twice. Check is already off, so another
            // run needs a new paste.
            ExecuteButton.Enabled = false;
        }

        /// <summary>
        /// Sets each part's status to 2 and logs a closed-action audit entry. No other table is
        /// touched.
        /// </summary>
        private void DeactivateData()
        {
            foreach (var row in Rows())
            {
                Connector.DoUpdate("parts", new[] { "status" }, new object?[] { 2 }, "no = " + Zentevik.Connector.Connector.VarToSql(row.PartNo), false);
                Connector.DoInsert("updates", new[] { "date", "user_name", "action", "parent_type", "parent_id", "comment" }, new object[] { DateTime.Now, Connector.UserName, (int)DataStatus.dsClosed, (int)ModuleId.miParts, row.PartNo, "Importer" });

                row.StatusText = "Erfolgreich deaktiviert.";
                row.Status = ImporterStatus.isDone;
            }
            DataGrid.Invalidate();
            ShowInfo("Deaktivierung der Daten erfolgreich abgeschlossen. Insgesamt " + DataGrid.TotalCount + " Datensätze deaktiviert.");
            ExecuteButton.Enabled = false;
        }

        /// <summary>
        /// Only non-empty text fields and non-zero numbers are written, so a blank cell keeps the
        /// stored value. As a result, weight, price and group cannot be set to 0 through this
        /// import.
        /// </summary>
        private void UpdateData()
        {
            foreach (var row in Rows())
            {
                // Provisional failure text. It is replaced at the end of the loop body and stays
                // only if a call throws before then.
                row.StatusText = "Konnte nicht aktualisiert werden. ";
                var cols = new List<string>();
                var vals = new List<object?>();

                // --- PARTS
                if (row.PartName != "")
                {
                    cols.Add("name");
                    vals.Add(row.PartName);
                }

                if (row.Revision != "")
                {
                    cols.Add("revision");
                    vals.Add(row.Revision);
                }

                if (row.PartWeight != 0.0)
                {
                    cols.Add("weight");
                    vals.Add(row.PartWeight);
                }

                if (row.PartGroup != 0)
                {
                    cols.Add("group_no");
                    vals.Add(row.PartGroup);
                }

                // The parts update and its audit entry happen only if at least one part column
                // changed. Program or vendor changes alone add no audit entry.
                if (cols.Count > 0)
                {
                    Connector.DoUpdate("parts", cols, vals, "no = " + Zentevik.Connector.Connector.VarToSql(row.PartNo), false);
                    Connector.DoInsert("updates", new[] { "date", "user_name", "action", "parent_type", "parent_id", "comment" }, new object[] { DateTime.Now, Connector.UserName, (int)DataStatus.dsUpdated, (int)ModuleId.miParts, row.PartNo, "Importer" });
                }

                // With this box ticked, the imported program replaces all existing ones. Without
                // it, the program is added alongside them. A ticked box with an empty program cell
                // leaves the part with no programs.
                if (DeleteProgramsBox.Checked)
                {
                    Connector.DoSql("DELETE FROM part_programs WHERE part_no = " + Zentevik.Connector.Connector.VarToSql(row.PartNo));
                }
                if (row.Program != "")
                {
                    Connector.DoInsert("part_programs", new[] { "part_no", "program_no" }, new object?[] { row.PartNo, row.Program });
                }

                // --- SUPPLIER
                if (DeactiveVendorsBox.Checked)
                {
                    // Deactivates every relation-0 vendor link of the part, including the imported
                    // vendor's own link. The branches below then reactivate it or insert it as
                    // active.
                    Connector.DoSql("UPDATE part_companies SET active = " + Zentevik.Connector.Connector.VarToSql(false) + " WHERE part_no = " + Zentevik.Connector.Connector.VarToSql(row.PartNo) + " AND relation = " + Zentevik.Connector.Connector.VarToSql(0));
                }

                // Rows with ivsEmpty (no vendor number) skip vendor handling entirely.
                if (row.VendorStatus == ImporterVendorStatus.ivsNotLinked)
                {
                    Connector.DoInsert("part_companies", new[] { "part_no", "company_no", "ext_part_no", "price", "purchase_no", "status", "active", "relation", "release_required" },
                               new object?[] { row.PartNo, row.VendorNo, row.VendorPartNo, row.VendorPrice, row.PurchaseNo, 0, 255, 0, 255 });
                }
                else if (row.VendorStatus == ImporterVendorStatus.ivsLinked)
                {
                    // Same blank-means-keep rule as for the part columns.
                    var colsV = new List<string>();
                    var valsV = new List<object?>();

                    if (row.VendorPartNo != "")
                    {
                        colsV.Add("ext_part_no");
                        valsV.Add(row.VendorPartNo);
                    }
                    if (row.VendorPrice != 0.0)
                    {
                        colsV.Add("price");
                        valsV.Add(row.VendorPrice);
                    }
                    if (row.PurchaseNo != "")
                    {
                        colsV.Add("purchase_no");
                        valsV.Add(row.PurchaseNo);
                    }
                    // Der importierte Lieferant bleibt aktiv, wenn die übrigen deaktiviert wurden
                    if (DeactiveVendorsBox.Checked)
                    {
                        colsV.Add("active");
                        valsV.Add(255);
                    }

                    // The update runs only if there is something to set, which can happen just
                    // from the active flag.
                    if (colsV.Count > 0)
                    {
                        Connector.DoUpdate("part_companies", colsV, valsV, "part_no = " + Zentevik.Connector.Connector.VarToSql(row.PartNo) + " AND company_no = " + Zentevik.Connector.Connector.VarToSql(row.VendorNo), false);
                    }
                }

                // Reached only if every database call in this row returned.
                row.StatusText = "Erfolgreich aktualisiert.";
                row.Status = ImporterStatus.isDone;
            }
            DataGrid.Invalidate();
            ShowInfo("Aktualisierung erfolgreich abgeschlossen. Insgesamt " + DataGrid.TotalCount + " Datensätze aktualisiert.");
            ExecuteButton.Enabled = false;
        }

        /// <summary>
        /// Runs on every change of an action box and sets all three, so exactly one stays ticked.
        /// If the user declines to drop the list, the new mode stays in effect but the old rows
        /// remain, checked under the previous action, and Execute is turned off.
        /// </summary>
        private void ActionButtonClick(int mode)
        {
            // Die drei Aktionen schließen einander aus
            ActionInsertButton.Checked = mode == 1;
            ActionUpdateButton.Checked = mode == 2;
            ActionDeactivateButton.Checked = mode == 3;
            if (DataGrid.TotalCount > 0)
            {
                var ret = MessageBox.Show(DalreTec.Base.Res.Message.ThisRemovesTheCurrentList, "DalreTec Automotive", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                if (ret != DialogResult.Yes)
                {
                    ExecuteButton.Enabled = false;
                    return;
                }
            }

            ExecuteButton.Enabled = false;
            CheckButton.Enabled = false;
            DataGrid.Clear();
            _partIndex.Clear();
            // Execute's caption follows the mode. An unexpected mode keeps the current text.
            ExecuteButton.Text = mode switch
            {
                1 => DalreTec.Base.Res.Command.Paste,
                2 => DalreTec.Base.Res.Command.Refresh,
                3 => DalreTec.Base.Res.Command.Deactivate,
                _ => ExecuteButton.Text
            };
            // Both options are read only by UpdateData, so they can be changed only in update
            // mode.
            DeleteProgramsBox.Enabled = mode == 2;
            DeactiveVendorsBox.Enabled = mode == 2;
        }

        /// <summary>
        /// Builds the form in code. Dock layout handles controls in reverse order of adding, so
        /// Header and Footer (added last) take the top and bottom edges first, the progress strip
        /// sits above the footer, and the grid panel (added first) fills what is left.
        /// </summary>
        private void BuildControls()
        {
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.SuspendLayout();
            this.ClientSize = new System.Drawing.Size(997, 486);
            this.Text = DalreTec.Base.Res.Term.ImportData;
            this.StartPosition = FormStartPosition.CenterParent;

            // region "ImageList"
            this.ImageList1 = DalreTec.Base.ImageLists.Load("dalretec.parts.importer.ImageList1");
            // endregion

            // region "Footer"
            this.Footer = new Zentevik.Controls.DPanel() { Name = "Footer" };
            // The bounds are only a starting point. Docking resizes the panel.
            Footer.SetBounds(0, 439, 997, 47);
            Footer.Dock = DockStyle.Bottom;
            Footer.Bordered = false;
            Footer.Text = DalreTec.Base.Res.Term.Footer;
            Footer.ShowCaption = false;
            Footer.TabIndex = 0;

            // region "ExecuteButton"
            this.ExecuteButton = new Zentevik.Controls.AcButton() { Name = "ExecuteButton" };
            ExecuteButton.SetBounds(816, 2, 174, 42);
            ExecuteButton.Dock = DockStyle.Fill;
            // Matches the insert mode ticked by default below. ActionButtonClick changes it later.
            ExecuteButton.Text = DalreTec.Base.Res.Command.Paste;
            ExecuteButton.Enabled = false;
            ExecuteButton.TabIndex = 0;

            // region "CloseButton"
            this.CloseButton = new Zentevik.Controls.AcButton() { Name = "CloseButton" };
            CloseButton.SetBounds(633, 2, 174, 42);
            CloseButton.Dock = DockStyle.Fill;
            CloseButton.Text = DalreTec.Base.Res.Command.Close;
            CloseButton.TabIndex = 1;

            // region "CheckButton"
            this.CheckButton = new Zentevik.Controls.AcButton() { Name = "CheckButton" };
            CheckButton.SetBounds(7, 2, 167, 42);
            CheckButton.Dock = DockStyle.Fill;
            CheckButton.Text = DalreTec.Base.Res.Command.Inspect;
            CheckButton.Enabled = false;
            CheckButton.TabIndex = 2;

            // region "ActionInsertButton"
            this.ActionInsertButton = new Zentevik.Controls.AcCheckBox() { Name = "ActionInsertButton" };
            ActionInsertButton.SetBounds(183, 5, 134, 14);
            ActionInsertButton.Tag = 1;
            ActionInsertButton.Text = DalreTec.Base.Res.Command.Paste;
            // Insert is the starting action, so ActionType returns itInsert until another box is
            // ticked.
            ActionInsertButton.Checked = true;
            ActionInsertButton.TabStop = true;
            ActionInsertButton.TabIndex = 3;

            // region "ActionUpdateButton"
            this.ActionUpdateButton = new Zentevik.Controls.AcCheckBox() { Name = "ActionUpdateButton" };
            ActionUpdateButton.SetBounds(183, 24, 116, 15);
            ActionUpdateButton.Tag = 2;
            ActionUpdateButton.Text = DalreTec.Base.Res.Command.Refresh;
            ActionUpdateButton.TabIndex = 4;

            // region "DeleteProgramsBox"
            this.DeleteProgramsBox = new Zentevik.Controls.AcCheckBox() { Name = "DeleteProgramsBox" };
            DeleteProgramsBox.SetBounds(418, 3, 241, 15);
            DeleteProgramsBox.Text = DalreTec.Base.Res.Term.RemoveExistingPrograms;
            // Both options stay off until ActionButtonClick switches to update mode.
            DeleteProgramsBox.Enabled = false;
            DeleteProgramsBox.TabIndex = 5;

            // region "DeactiveVendorsBox"
            this.DeactiveVendorsBox = new Zentevik.Controls.AcCheckBox() { Name = "DeactiveVendorsBox" };
            DeactiveVendorsBox.SetBounds(418, 24, 241, 15);
            DeactiveVendorsBox.Text = DalreTec.Base.Res.Term.DeactivateExistingSupplier;
            DeactiveVendorsBox.Enabled = false;
            DeactiveVendorsBox.TabIndex = 6;

            // region "ActionDeactivateButton"
            this.ActionDeactivateButton = new Zentevik.Controls.AcCheckBox() { Name = "ActionDeactivateButton" };
            ActionDeactivateButton.SetBounds(299, 24, 113, 15);
            ActionDeactivateButton.Tag = 3;
            ActionDeactivateButton.Text = DalreTec.Base.Res.Command.Deactivate;
            ActionDeactivateButton.TabIndex = 7;
            Footer.Controls.Add(ActionInsertButton);

            Footer.Controls.Add(ActionUpdateButton);

            Footer.Controls.Add(DeleteProgramsBox);

            Footer.Controls.Add(DeactiveVendorsBox);

            Footer.Controls.Add(ActionDeactivateButton);

            // region "CloseButton_Margin"

            var _tmpCloseButton_Margin = new Zentevik.Controls.DPanel() { Name = "CloseButton_Margin", Dock = DockStyle.Right, Padding = new System.Windows.Forms.Padding(2, 2, 7, 3), Bordered = false };
            // Both right-docked panels are 183 wide. Execute's panel is added later, so it docks
            // first and sits at the far right, with Close to its left.
            _tmpCloseButton_Margin.Width = 183;
            _tmpCloseButton_Margin.Height = 47;
            CloseButton.Dock = DockStyle.Fill;
            _tmpCloseButton_Margin.Controls.Add(CloseButton);
            Footer.Controls.Add(_tmpCloseButton_Margin);
            // endregion

            // region "ExecuteButton_Margin"

            var _tmpExecuteButton_Margin = new Zentevik.Controls.DPanel() { Name = "ExecuteButton_Margin", Dock = DockStyle.Right, Padding = new System.Windows.Forms.Padding(2, 2, 7, 3), Bordered = false };
            _tmpExecuteButton_Margin.Width = 183;
            _tmpExecuteButton_Margin.Height = 47;
            ExecuteButton.Dock = DockStyle.Fill;
            _tmpExecuteButton_Margin.Controls.Add(ExecuteButton);
            Footer.Controls.Add(_tmpExecuteButton_Margin);
            // endregion

            // region "CheckButton_Margin"

            var _tmpCheckButton_Margin = new Zentevik.Controls.DPanel() { Name = "CheckButton_Margin", Dock = DockStyle.Left, Padding = new System.Windows.Forms.Padding(7, 2, 2, 3), Bordered = false };
            // Check sits at the left edge, so it lines up under the legend and away from Execute.
            _tmpCheckButton_Margin.Width = 176;
            _tmpCheckButton_Margin.Height = 47;
            CheckButton.Dock = DockStyle.Fill;
            _tmpCheckButton_Margin.Controls.Add(CheckButton);
            Footer.Controls.Add(_tmpCheckButton_Margin);
            // endregion
            // endregion

            // region "Header"
            this.Header = new Zentevik.Controls.DPanel() { Name = "Header" };
            Header.SetBounds(0, 0, 997, 41);
            Header.Dock = DockStyle.Top;
            Header.Bordered = false;
            // The caption is hidden because ShowCaption is false.
            Header.Text = "Panel1";
            Header.ShowCaption = false;
            Header.TabIndex = 1;

            // region "Image1"
            this.Image1 = new Zentevik.Controls.AcPictureBox() { Name = "Image1" };
            // The header holds a legend of status icons, each with a label next to it.
            Image1.SetBounds(6, 10, 20, 20);
            Image1.Image = DalreTec.Base.ImageLists.LoadPicture("dalretec.parts.importer.Image1");
            Image1.SizeMode = PictureBoxSizeMode.StretchImage;

            // region "Label2"
            this.Label2 = new Zentevik.Controls.AcLabel() { Name = "Label2" };
            Label2.SetBounds(32, 14, 63, 15);
            Label2.AutoSize = true;
            Label2.Text = DalreTec.Base.Res.Term.NoStatus;

            // region "Image2"
            this.Image2 = new Zentevik.Controls.AcPictureBox() { Name = "Image2" };
            Image2.SetBounds(166, 10, 20, 20);
            Image2.Image = DalreTec.Base.ImageLists.LoadPicture("dalretec.parts.importer.Image2");
            Image2.SizeMode = PictureBoxSizeMode.StretchImage;

            // region "Label3"
            this.Label3 = new Zentevik.Controls.AcLabel() { Name = "Label3" };
            Label3.SetBounds(192, 14, 125, 15);
            Label3.AutoSize = true;
            Label3.Text = DalreTec.Base.Res.Term.WarningsPresent;

            // region "Image3"
            this.Image3 = new Zentevik.Controls.AcPictureBox() { Name = "Image3" };
            Image3.SetBounds(349, 10, 20, 20);
            Image3.Image = DalreTec.Base.ImageLists.LoadPicture("dalretec.parts.importer.Image3");
            Image3.SizeMode = PictureBoxSizeMode.StretchImage;

            // region "Label4"
            this.Label4 = new Zentevik.Controls.AcLabel() { Name = "Label4" };
            Label4.SetBounds(374, 14, 61, 15);
            Label4.AutoSize = true;
            Label4.Text = DalreTec.Base.Res.Term.OK;

            // region "Image4"
            this.Image4 = new Zentevik.Controls.AcPictureBox() { Name = "Image4" };
            Image4.SetBounds(528, 10, 20, 20);
            Image4.Image = DalreTec.Base.ImageLists.LoadPicture("dalretec.parts.importer.Image4");
            Image4.SizeMode = PictureBoxSizeMode.StretchImage;

            // region "Label5"
            this.Label5 = new Zentevik.Controls.AcLabel() { Name = "Label5" };
            Label5.SetBounds(553, 14, 55, 15);
            Label5.AutoSize = true;
            Label5.Text = DalreTec.Base.Res.Term.Faulty;

            // region "Label6"
            this.Label6 = new Zentevik.Controls.AcLabel() { Name = "Label6" };
            Label6.SetBounds(729, 14, 52, 15);
            Label6.AutoSize = true;
            Label6.Text = DalreTec.Base.Res.Term.Imported;

            // region "Image5"
            this.Image5 = new Zentevik.Controls.AcPictureBox() { Name = "Image5" };
            Image5.SetBounds(704, 10, 20, 20);
            Image5.Image = DalreTec.Base.ImageLists.LoadPicture("dalretec.parts.importer.Image5");
            Image5.SizeMode = PictureBoxSizeMode.StretchImage;
            Header.Controls.Add(Image1);

            Header.Controls.Add(Label2);

            Header.Controls.Add(Image2);

            Header.Controls.Add(Label3);

            Header.Controls.Add(Image3);

            Header.Controls.Add(Label4);

            Header.Controls.Add(Image4);

            Header.Controls.Add(Label5);

            Header.Controls.Add(Label6);

            Header.Controls.Add(Image5);
            // endregion

            // region "ProgressBar"
            this.ProgressBar = new Zentevik.Controls.AcProgressBar() { Name = "ProgressBar" };
            ProgressBar.SetBounds(7, 418, 983, 18);
            ProgressBar.Dock = DockStyle.Fill;
            ProgressBar.TabIndex = 2;

            // region "DataGrid"
            this.DataGrid = new Zentevik.Controls.TreeGrid() { Name = "DataGrid" };
            DataGrid.SetBounds(3, 44, 991, 371);
            DataGrid.Dock = DockStyle.Fill;
            // DataGridGetImageIndex returns indexes into this list.
            DataGrid.Images = ImageList1;
            DataGrid.TabIndex = 3;

            // region "DataGrid_Margin"

            var _tmpDataGrid_Margin = new Zentevik.Controls.DPanel() { Name = "DataGrid_Margin", Dock = DockStyle.Fill, Padding = new System.Windows.Forms.Padding(3, 3, 3, 3), Bordered = false };
            _tmpDataGrid_Margin.Width = 997;
            _tmpDataGrid_Margin.Height = 377;
            DataGrid.Dock = DockStyle.Fill;
            _tmpDataGrid_Margin.Controls.Add(DataGrid);
            // The grid's fill panel is added first, so it gets the space the edge-docked panels
            // leave.
            this.Controls.Add(_tmpDataGrid_Margin);
            // endregion

            // region "ProgressBar_Margin"

            var _tmpProgressBar_Margin = new Zentevik.Controls.DPanel() { Name = "ProgressBar_Margin", Dock = DockStyle.Bottom, Padding = new System.Windows.Forms.Padding(7, 0, 7, 3), Bordered = false };
            _tmpProgressBar_Margin.Width = 997;
            _tmpProgressBar_Margin.Height = 21;
            ProgressBar.Dock = DockStyle.Fill;
            _tmpProgressBar_Margin.Controls.Add(ProgressBar);
            this.Controls.Add(_tmpProgressBar_Margin);
            // Footer is added after the progress strip and therefore docks first, ending up below
            // it.
            this.Controls.Add(Footer);

            this.Controls.Add(Header);
            // endregion
            this.ResumeLayout(false);
        }
        /// <summary>
        /// Assigned only in BuildControls. The constructor and handlers use these fields, so
        /// BuildControls must run before anything else.
        /// </summary>
        internal Zentevik.Controls.DPanel Footer;
        internal Zentevik.Controls.AcButton ExecuteButton;

        internal Zentevik.Controls.AcButton CloseButton;

        internal Zentevik.Controls.AcButton CheckButton;
        internal Zentevik.Controls.AcCheckBox ActionInsertButton;

        internal Zentevik.Controls.AcCheckBox ActionUpdateButton;

        internal Zentevik.Controls.AcCheckBox DeleteProgramsBox;

        internal Zentevik.Controls.AcCheckBox DeactiveVendorsBox;

        internal Zentevik.Controls.AcCheckBox ActionDeactivateButton;

        internal Zentevik.Controls.DPanel Header;

        internal Zentevik.Controls.AcPictureBox Image1;

        internal Zentevik.Controls.AcLabel Label2;

        internal Zentevik.Controls.AcPictureBox Image2;

        internal Zentevik.Controls.AcLabel Label3;

        internal Zentevik.Controls.AcPictureBox Image3;

        internal Zentevik.Controls.AcLabel Label4;

        internal Zentevik.Controls.AcPictureBox Image4;

        internal Zentevik.Controls.AcLabel Label5;

        internal Zentevik.Controls.AcLabel Label6;

        internal Zentevik.Controls.AcPictureBox Image5;

        internal Zentevik.Controls.AcProgressBar ProgressBar;

        /// <summary>
        /// Holds all imported rows as node data, and every processing step reads them back from
        /// here.
        /// </summary>
        internal Zentevik.Controls.TreeGrid DataGrid;
    }
}
