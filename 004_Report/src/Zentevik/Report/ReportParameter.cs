using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Zentevik.Core;

namespace Zentevik.Report
{
    /*
     * Parameter sind die "eigenen", vom Anwender vor dem Druck zu füllenden Dateninhalte einer Druckvorlage.\n
     * Ein Parameter besitzt einen Namen, einen Typ und einen Wert. Der Wert eines Parameters ist Text, seine
     * Interpretation (und damit seine Anzeige und sein Eingabeverhalten) richtet sich nach dem Typ.
     */
    public class ReportParameter : ReportElement
    {
        private ParameterKind FKind;
        /// <summary>
        /// When set, these values replace Items and Source as choices. Rebuild clears them.
        /// </summary>
        public List<string> RuntimeItems;
        private bool FRequired;
        private string FValue = "";
        private string FCaption = "";
        private string FItems = "";
        private string FSource = "";
        private string FField = "";
        private string FKey = "";

        /// <summary>
        /// Not written by SaveToJson; Sync copies it to the control.
        /// </summary>
        public bool Enabled = true;
        public ReportParameter(ReportElement AParent) : base(AParent) { }

        public override bool HasEvents()
        {
            return false;
        }
        public override ReportEvent[] Events()
        {
            return new ReportEvent[] { ReportEvent.evChange };
        }
        public override string BaseName()
        {
            return "Parameter";
        }
        public override string TypeName()
        {
            return "Parameter";
        }

        /**
         * Prüft einen Wert und legt ihn in ANormal in normalisierter Form ab. Es kommt Text für den gewählten Typ heraus
         * bzw. ein false, wenn der Text für den Typ nicht zulässig ist (z.B. eine Zahl im Datumsfeld).
         */
        private bool Normalize(string AText, out string ANormal)
        {
            bool Result = true;
            ANormal = AText.Trim();
            // For all kinds except text, whitespace-only input becomes empty and is valid. Text
            // keeps its untrimmed form.
            if (FKind != ParameterKind.pkText && ANormal == "") return Result;   // leer ist bei jedem Typ zulässig
            switch (FKind)
            {
                case ParameterKind.pkText:
                    ANormal = AText;
                    break;
                case ParameterKind.pkCheck:
                    // E.g. "Ja" or "x" gives "1", anything else "".
                    ANormal = IsTrue(ANormal) ? "1" : "";
                    break;
                case ParameterKind.pkList:
                    // Lines are trimmed, empty lines dropped and duplicates removed in first-seen
                    // order, e.g. "b\r\n a\n\nb" gives "b\na".
                    ANormal = string.Join("\n", AText.Replace("\r", "").Split('\n').Select(L => L.Trim()).Where(L => L != "").Distinct());
                    break;
                case ParameterKind.pkButton:
                    ANormal = "";
                    break;
                case ParameterKind.pkNumber:
                    // A comma is read as decimal point, e.g. "1,5" gives "1.5".
                    if (Result = double.TryParse(ANormal.Replace(',', '.'), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double Number))
                        ANormal = Number.ToString(System.Globalization.CultureInfo.InvariantCulture);
                    break;
                case ParameterKind.pkDate:
                    // The invariant form is tried first, then the current culture. A midnight time
                    // is stored without time part.
                    if (Result = ParseDate(ANormal, out DateTime OtherDate) || DateTime.TryParse(ANormal, System.Globalization.CultureInfo.CurrentCulture, System.Globalization.DateTimeStyles.None, out OtherDate))
                        ANormal = DateText(OtherDate);
                    break;
            }

            return Result;
        }
        /**
         * Der Wert als Anzeigetext, kulturgerecht (Zahl mit dem Dezimaltrenner der Kultur, Datum nach Kultur, Wahrheitswerte als Ja).
         */
        private string GetText()
        {
            string Result = FValue;
            if (FValue == "") return Result;
            switch (FKind)
            {
                case ParameterKind.pkCheck:
                    Result = "Ja";
                    break;
                case ParameterKind.pkList:
                    Result = FValue.Replace("\n", ", ");  // mehrere Werte in einer Zeile zeigen
                    break;
                case ParameterKind.pkNumber:
                    // E.g. "1.5" is shown as "1,5" in a culture with a comma separator.
                    int IDot = FValue.IndexOf('.');   // nur der Dezimaltrenner wird übersetzt
                    if (IDot >= 0)
                        Result = FValue.Substring(0, IDot) + System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator + FValue.Substring(IDot + 1);
                    break;
                case ParameterKind.pkDate:
                    // Short date when the time is midnight, otherwise date with time.
                    if (ParseDate(FValue, out DateTime Aber))
                        Result = Aber.ToString(Aber.TimeOfDay == TimeSpan.Zero ? "d" : "g", System.Globalization.CultureInfo.CurrentCulture);
                    break;
            }

            return Result;
        }

        public ParameterKind Kind
        {
            get { return FKind; }
            set 
            {
                // The value is kept when either kind is text or both are choice kinds; otherwise
                // it is cleared.
                if (value == FKind) return;
                // Wechsel von/zu Text und innerhalb der Auswahlarten lassen den Wert stehen
                if (value != ParameterKind.pkText && FKind != ParameterKind.pkText && !(IsChoice(value) && IsChoice(FKind))) FValue = "";
                FKind = value;
                string Normal;
                // The kept value is normalized for the new kind; if invalid it becomes empty, e.g.
                // text "abc" switched to number gives "".
                if (!Normalize(FValue, out Normal)) Normal = "";
                FValue = Normal;    // "richtig" formatieren (Datum)
                Change(ReportChange.rcLayout);
            }
        }
        /**
         * Der Wert - immer als Text in normierter Form je nach Parameterart:
         * Text: beliebig * Zahl: invariant mit "." als Dezimaltrenner * Datum: yyyy-MM-dd (mit Zeit yyyy-MM-dd HH:mm:ss)
         * * Prüffeld: "1" für wahr, sonst leer * Liste: Werte durch Zeilenumbruch getrennt * Knopf: leer\n
         * Unzulässige Werte werden ohne Fehler verworfen.
         */
        public string Value
        {
            get { return FValue; }
            set
            {
                string Normal;
                // Invalid input keeps the old value and raises no change, as does input that
                // normalizes to the current value.
                if (Normalize(value, out Normal) && Normal != FValue)
                {
                    FValue = Normal;
                    Change(ReportChange.rcLayout);
                }
            }
        }
        /// <summary>
        /// Der Wert im Anzeigeformat der aktuellen Kultur.
        /// </summary>
        public string Text { get { return GetText(); } }

        public override void SaveToJson(Json AJson)
        {
            base.SaveToJson(AJson);
            // The kind is stored by name, looked up by enum index, so the name array must follow
            // the enum order.
            AJson["kind"].AsString = ReportElementsConst.PARAMETER_KIND_KEY[(int)FKind];
            AJson["value"].AsString = FValue;
            SaveInput(AJson);
        }
		public override void LoadFromJson(Json AJson)
		{
            base.LoadFromJson(AJson);
            // The kind is read before the value, because Normalize depends on it.
            FKind = (ParameterKind)ReportJson.JsonIndex(AJson, "kind", ReportElementsConst.PARAMETER_KIND_KEY, (int)FKind);
            if (!Normalize(ReportJson.JsonText(AJson, "value", ""), out string Normal))
                throw new EReportFile($"Ungültiger Wert bei Parameter \"{Name}\"");   // gespeichert sollte eigentlich nur Normiertes sein
            FValue = Normal;
            LoadInput(AJson);
        }
        // Datums-Texte im Invariant-Format yyyy-MM-dd (mit Zeitteil yyyy-MM-dd HH:mm:ss)
        public static bool ParseDate(string AText, out DateTime ADate)
        {
            // Single-digit month, day and hour are accepted; seconds are optional.
            return DateTime.TryParseExact(AText, new string[] { "yyyy-M-d", "yyyy-M-d H:m:s", "yyyy-M-d H:m" }, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out ADate);
        }
        public static string DateText(DateTime ADate)
        {
            // A midnight time is written without time part.
            return ADate.ToString(ADate.TimeOfDay == TimeSpan.Zero ? "yyyy-MM-dd" : "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
        }
        private static bool IsChoice(ParameterKind AKind)
        {
            return AKind == ParameterKind.pkList || AKind == ParameterKind.pkChoice;
        }
        public static bool IsTrue(string AText)
        {
            string T = AText.Trim().ToLowerInvariant();
            // Trimmed and case-insensitive.
            return T == "1" || T == "true" || T == "ja" || T == "yes" || T == "x" || T == "wahr";
        }
        private void Set(ref string AField, string AValue)
        {
            if (AValue == AField) return;
            AField = AValue;
            Change(ReportChange.rcLayout);
        }

        /// <summary>
        /// Follows from the class: ReportInput instances are inputs, all other parameters are
        /// queries.
        /// </summary>
        public ParameterUse Use { get { return this is ReportInput ? ParameterUse.puInput : ParameterUse.puQuery; } }
        public string Caption { get { return FCaption; } set { Set(ref FCaption, value); } }
        public string Items
        {
            get { return FItems; }
            // Carriage returns are removed so Choices can split on "\n".
            set { Set(ref FItems, value.Replace("\r", "")); }
        }
        public string Source { get { return FSource; } set { Set(ref FSource, value); } }
        public string Field { get { return FField; } set { Set(ref FField, value); } }
        public string Key { get { return FKey; } set { Set(ref FKey, value); } }
        public bool Required
        {
            get { return FRequired; }
            set { if (value != FRequired) { FRequired = value; Change(ReportChange.rcLayout); } }
        }
        // leer trotz Pflicht
        public bool IsMissing { get { return FRequired && Kind != ParameterKind.pkButton && FValue == ""; } }
        /// <summary>
        /// An empty caption falls back to the name.
        /// </summary>
        public string Title { get { return FCaption != "" ? FCaption : Name; } }
        // Prüffeld: angekreuzt?
        public bool Checked { get { return FValue == "1"; } }
        // Werte einer gewählten Liste (einzeln)
        public string[] Values { get { return FValue == "" ? Array.Empty<string>() : FValue.Split('\n'); } }
        // Auswahlwerte als [Wert, Anzeige]: vom Programm gesetzt, aus den Zeilen von Items oder aus den Zeilen einer Datenquelle
        public List<(string Value, string Text)> Choices()
        {
            var Result = new List<(string Value, string Text)>();
            // Runtime items win over both Items and Source.
            if (RuntimeItems != null)   // vom Programm gesetzt - nicht im Bericht gespeichert
            {
                foreach (string Guid in RuntimeItems) Result.Add((Guid, Guid));
                return Result;
            }
            if (FSource == "")
            {
                foreach (string Line in FItems.Split('\n'))
                    if (Line.Trim() != "") Result.Add((Line.Trim(), Line.Trim()));
                return Result;
            }
            // No report above or an unknown source gives an empty list.
            ReportElement AnchorMoment = Parent;
            while (AnchorMoment != null && !(AnchorMoment is Report)) AnchorMoment = AnchorMoment.Parent;   // zum Bericht auflösen
            ReportDataSet Table = (AnchorMoment as Report)?.Data.Find(FSource);
            if (Table == null) return Result;
            try
            {
                // Only the listed open errors give an empty list; others propagate.
                if (!Table.Active) Table.Open();
            }
            catch (Exception E) when (E is EReportData || E is System.Data.Common.DbException || E is InvalidOperationException)
            {
                return Result;     // Datenquelle nicht zu öffnen - Liste bleibt leer
            }
            if (Table.Table == null || Table.Table.Columns.Count == 0) return Result;
            // A missing or unknown Field falls back to the first column, and Key falls back to
            // that column.
            string Valuespalte = FField != "" && Table.Table.Columns.Contains(FField) ? FField : Table.Table.Columns[0].ColumnName;
            string Labelspalte = FKey != "" && Table.Table.Columns.Contains(FKey) ? FKey : Valuespalte;
            // Wert ist die Schlüsselspalte (Key, bei FastReport KeyField), angezeigt wird die Feldspalte (Field, ListField)
            foreach (System.Data.DataRow Row in Table.Table.Rows)
                Result.Add((Convert.ToString(Row[Labelspalte], CultureInfo.CurrentCulture) ?? "", Convert.ToString(Row[Valuespalte], CultureInfo.CurrentCulture) ?? ""));
            return Result;
        }
        // Eingabe-Eigenschaften - nur gesetzte Werte werden gespeichert
        private void SaveInput(Json AJson)
        {
            // Empty strings are not written; LoadInput reads an absent key as "", so values load
            // back unchanged.
            void Put(string AKey, string AValue) { if (AValue != "") AJson[AKey].AsString = AValue; }
            Put("caption", FCaption); Put("items", FItems); Put("source", FSource);
            Put("field", FField); Put("key", FKey);
            // Only written when true.
            if (FRequired) AJson["required"].AsString = "1";
        }
        private void LoadInput(Json AJson)
        {
            FCaption = ReportJson.JsonText(AJson, "caption", ""); FItems = ReportJson.JsonText(AJson, "items", "");
            FSource = ReportJson.JsonText(AJson, "source", ""); FField = ReportJson.JsonText(AJson, "field", ""); FKey = ReportJson.JsonText(AJson, "key", "");
            FRequired = ReportJson.JsonText(AJson, "required", "") == "1";
            string LegacyEvent = ReportJson.JsonText(AJson, "action", ""); // alter Ablagestand: Aktion statt Ereignisliste
            // The old "action" entry is used only when no change event is set yet.
            if (LegacyEvent != "" && GetEvent(ReportEvent.evChange) == "") SetEvent(ReportEvent.evChange, LegacyEvent);
        }
}

    // Eingabe-Element - ein Parameter, der als Eingabe verwendet wird
    public class ReportInput : ReportParameter
    {
        public ReportInput(ReportElement AParent) : base(AParent) { }
        public override string BaseName() { return "Input"; }
        public override string TypeName() { return "Eingabe"; }
    }
}
