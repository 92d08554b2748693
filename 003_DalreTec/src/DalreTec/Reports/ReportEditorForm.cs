/*
 * A window for editing a stored report in the ReportDesigner and writing it back to the database.
 * On Load, the report bytes are written to a temporary file so the designer can read them, and
 * that file is deleted afterwards. Any change to the report sets _dirty. Saving writes the
 * designer's text back under the same report id. Closing with unsaved changes asks the user
 * whether to save first.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;

using Zentevik.Connector;
using Zentevik.Controls;
using Zentevik.Report;
using DalreTec.Base;

namespace DalreTec.Reports
{
    /// <summary>Bericht im ReportDesigner bearbeiten und in der Datenbank speichern.</summary>
    public sealed class ReportEditorForm : BaseForm
    {
        private readonly ReportDesigner _designer= new ReportDesigner { Dock= DockStyle.Fill };
        // Die Berichtszeile bleibt mit ihrer Kennung bestehen und wird beim Speichern neu
        // geschrieben.
        private readonly uint _reportId;
        /// <summary>
        /// Set by the report's OnChange and cleared after loading and after a successful save.
        /// FormClosing reads it to decide whether to ask the user.
        /// </summary>
        private bool _dirty;

        public ReportEditorForm(Connector connector, uint reportId, string title)
        {
            _reportId= reportId;
            Connector= connector;
            Text= "Bericht bearbeiten - " + title;
            WindowState= FormWindowState.Maximized;
            FormBorderStyle= FormBorderStyle.Sizable;
            StartPosition= FormStartPosition.CenterScreen;

            var menu= new AcMenuStrip();
            AcMenuItem fileMenu;
            menu.Items.Add(fileMenu= new AcMenuItem("&Datei"));
            AddItem(fileMenu, "In &Datenbank speichern", Keys.Control | Keys.S, () => { SaveReport(); });
            fileMenu.DropDownItems.Add(new AcMenuSeparator());
            AddItem(fileMenu, "Aus Datei &öffnen...", Keys.Control | Keys.O, () => { _designer.Open(); });
            AddItem(fileMenu, "In Datei &speichern unter...", 0, () => { _designer.SaveAs(); });
            AddItem(fileMenu, "FastReport &importieren...", Keys.Control | Keys.I, () => { _designer.Import(); });
            fileMenu.DropDownItems.Add(new AcMenuSeparator());
            AddItem(fileMenu, "&Schließen", 0, () => { Close(); });

            Controls.Add(_designer);
            Controls.Add(menu);
            MainMenuStrip= menu;
            _designer.BringToFront();

            _designer.Connection= connector.Connection;
            var report= _designer.Report;
            report.OnChange+= (_, _) => { _dirty= true; };

            Load+= (_, _) => { LoadReport(); };
            // Cancel keeps the window open. Yes saves first, and if the save fails the window also
            // stays open, so the edits are not lost. No closes without saving.
            FormClosing+= (_, e) => {
                if (!_dirty) { return; }
                var answer= MessageBox.Show(Res.Term.SaveRecord, "DalreTec", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
                if (answer == DialogResult.Cancel) { e.Cancel= true; }
                else if (answer == DialogResult.Yes && !SaveReport()) { e.Cancel= true; }
            };
        }

        /// <summary>Inhalt laden, über eine temporäre Datei an den Designer geben, wieder aufräumen.</summary>
        private void LoadReport()
        {
            var content= ReportBlob.Load(Connector, _reportId);
            if (content == null || content.Length == 0) {
                // Kein Inhalt: der Designer bleibt leer.
                _dirty= false;
                return;
            }
            // A BOM and leading whitespace are stripped before format detection. Text starting
            // with "{" is loaded directly as a JSON report. Anything else is imported as
            // FastReport, and the import messages are shown afterwards.
            var text= Encoding.UTF8.GetString(content).TrimStart('\uFEFF', ' ', '\t', '\r', '\n');
            var jsonFile= text.StartsWith("{");
            // The extension matches the detected format, so report 42 in JSON becomes
            // dalretec_edit_42.json.
            var path= Path.Combine(Path.GetTempPath(), "dalretec_edit_" + _reportId + (jsonFile ? ".json" : ".fr3"));
            File.WriteAllBytes(path, content);
            try {
                if (jsonFile) { _designer.LoadFromFile(path); }
                else { ReportDialogs.ShowText("Import - FastReport", _designer.ImportFromFile(path)); }
            }
            catch (Exception e) when (e is EFrxFile || e is EReportFile || e is IOException) {
                Dialogs.DX_ShowError(String.Format(Res.Message.TheReportCouldNotBe2, e.Message));
            }
            finally { try { File.Delete(path); } catch (IOException) { } }
            // Reset after loading, so the freshly loaded report counts as unmodified.
            _dirty= false;
        }

        private bool SaveReport()
        {
            var text= _designer.Report.SaveToText();
            // Written as UTF-8 without a BOM. LoadReport would strip a BOM anyway.
            var content= new UTF8Encoding(false).GetBytes(text);
            // On failure _dirty stays true, and returning false lets FormClosing cancel the close.
            if (ReportBlob.Save(Connector, _reportId, content)) {
                _dirty= false;
                Dialogs.DX_ShowInfo(Res.Term.Saved);
                return true;
            }
            Dialogs.DX_ShowError(Res.Message.TheReportCouldNotBe3);
            return false;
        }

        private static void AddItem(AcMenuItem parent, string caption, Keys shortcut, Action action)
        {
            var item= new AcMenuItem(caption);
            // Callers pass 0 (Keys.None) for an item that has no shortcut.
            if (shortcut != Keys.None) { item.ShortcutKeys= shortcut; }
            item.Click+= (_, _) => { action(); };
            parent.DropDownItems.Add(item);
        }
    }

}
