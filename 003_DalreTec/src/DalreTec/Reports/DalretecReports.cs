using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;

using Zentevik.Connector;
using Zentevik.Report;
using DalreTec.Base;

namespace DalreTec.Reports
{
    /// <summary>
    /// Öffnen, Bearbeiten und Drucken der in der Datenbank gespeicherten DalreTec-Berichte.
    /// </summary>
    public static class DalretecReports
    {
        /// <summary>
        /// Lädt den Bericht aus der Datenbank und öffnet die Vorschau.
        ///
        /// Excel-Berichte (.xls/.xlsx) werden dabei nicht im DalreTec-Designer geladen, sondern direkt
        /// vom Betriebssystem in Excel geöffnet, siehe TryOpenExcel.
        /// recordId wird als erster Textparameter an den Bericht übergeben.
        /// </summary>
        public static void ShowReport(Connector connector, uint reportId, string recordId)
        {
            // A null connector or report id 0 does nothing.
            if (connector == null || reportId == 0) { return; }
            // Excel reports go to Excel instead of the designer preview. TryOpenExcel returns true
            // for them even when opening failed, so no preview is built.
            if (TryOpenExcel(connector, reportId)) { return; }
            var form = new DalretecReport(connector, reportId) { UserName = connector.UserName };
            form.SetTextParam(0, recordId);
            form.Show();
        }

        /// <summary>
        /// Öffnet einen Excel-Bericht in Excel, falls es einer ist (Dateiname .xls/.xlsx oder ein
        /// Excel-Dateikopf im Inhalt) und gibt true zurück. Der Inhalt wird aus der Datenbank in
        /// eine temporäre Datei geschrieben und diese vom Betriebssystem öffnen gelassen; DalreTec
        /// selbst schreibt nichts zurück in die Datenbank.
        /// </summary>
        public static bool TryOpenExcel(Connector connector, uint reportId)
        {
            var name= Convert.ToString(connector.GetValue("name", "reports", "id = " + Connector.VarToSql(reportId))) ?? "";
            var ext= Path.GetExtension(name).ToLowerInvariant();
            var excelByName= (ext == ".xls" || ext == ".xlsx" || ext == ".xlsm");
            var content= ReportBlob.Load(connector, reportId);
            var isXlsx= (content != null && content.Length > 3 && content[0] == (byte) 'P' && content[1] == (byte) 'K');
            var isXls= (content != null && content.Length > 4 && content[0] == 0xD0 && content[1] == 0xCF && content[2] == 0x11 && content[3] == 0xE0);
            // A report counts as Excel if its name ends in .xls, .xlsx or .xlsm, if its content
            // begins with the first byte signature, or if its content begins with "PK" and the
            // name does not end in .json. Everything else returns false and goes to the designer.
            if (!excelByName && !isXls && !(isXlsx && !name.EndsWith(".json", StringComparison.OrdinalIgnoreCase))) { return false; }
            // A report that is Excel by name but has no content shows an error. It still returns
            // true so the caller does not open it in the designer.
            if (content == null || content.Length == 0) {
                Dialogs.DX_ShowError(Res.Message.TheExcelReportContainsNo);
                return true;
            }
            try {
                // An extension taken from the name is kept. Only when the name gives none is the
                // extension taken from the content.
                if (!excelByName) { ext = isXls ? ".xls" : ".xlsx"; }
                // Aus dem Namen in der Datenbank wird der Dateiname zum Öffnen; ungültige Zeichen
                // werden durch Unterstriche ersetzt.
                var baseName= excelByName ? Path.GetFileNameWithoutExtension(name) : name;
                // When the name is not Excel, its full text including any extension becomes the
                // base. For example, "Umsatz.json" with the first header is written as
                // "Umsatz.json.xls". An empty result falls back to "Bericht".
                var safe= new string(baseName.Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c).ToArray()).Trim();
                // Je Bericht (und Öffnung) ein eigener Unterordner, damit der Dateiname in allen
                // Fällen der bekannte bleibt.
                var folder= Path.Combine(Path.GetTempPath(), "DalreTec", "excel_" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(folder);
                var tempPath= Path.Combine(folder, (safe == "" ? "Bericht" : safe) + ext);
                File.WriteAllBytes(tempPath, content);
                Shell.Open(tempPath);
            }
            catch (Exception e) {
                // The error shows the exception message, and true is still returned.
                Dialogs.DX_ShowError(String.Format(Res.Message.TheExcelReportCouldNot, e.Message));
            }
            return true;
        }

        /// <summary>
        /// Bericht im ReportDesigner bearbeiten und in der Datenbank speichern.
        /// </summary>
        public static void EditReport(Connector connector, uint reportId)
        {
            if (connector == null || reportId == 0) { return; }
            var name= Convert.ToString(connector.GetValue("name", "reports", "id = " + Connector.VarToSql(reportId))) ?? "";
            // An empty name means the row has no name or was not found, and nothing is opened.
            if (name == "") {
                Dialogs.DX_ShowError(Res.Message.TheReportCouldNotBe4);
                return;
            }
            var ext= Path.GetExtension(name).ToLowerInvariant();
            var excel= (ext == ".xls" || ext == ".xlsx" || ext == ".xlsm");
            // This is decided by the name alone, unlike TryOpenExcel, which also looks at the
            // content.
            if (excel) {
                // Excel-Berichte können im DalreTec-Designer nicht bearbeitet werden - sie werden direkt
                // in Excel geöffnet.
                TryOpenExcel(connector, reportId);
                return;
            }
            using (var form = new ReportEditorForm(connector, reportId, name)) {
                form.ShowDialog();
            }
        }

        /// <summary>
        /// Druckt einen DalreTec-Etikett-Bericht still, ohne Druckdialog und ohne Vorschau auf den
        /// Etikettendrucker aus den Einstellungen (DalreTec.Base.SettingsFile.LabelPrinter). Übergeben
        /// werden Datum, Anwender, Artikelnummer und Fehlernummer. True, wenn der Bericht
        /// ausgeführt und gedruckt wurde.
        /// </summary>
        public static bool PrintLabel(Connector connector, DalreTec.Base.SettingsFile settings, uint reportId, DateTime dateStamp, string userName, string partNo, string errorNo)
        {
            if (connector == null) { return false; }
            try {
                var report= new DalretecReport(connector, reportId);
                report.SetVariables(dateStamp, userName, partNo, errorNo);
                // Print runs only after Run succeeded. A null settings object passes an empty
                // printer name. Any exception counts as not printed.
                return report.Run() && report.Print(settings?.LabelPrinter ?? "");
            }
            catch (Exception) {
                return false;
            }
        }
    }

}
