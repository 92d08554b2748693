using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

namespace Zentevik.Controls {
    /// <summary>
    /// Exposes a DataTable through a BindingSource, derives the edit state from the current row
    /// view and passes record and field changes on to the registered field links. When Writer,
    /// UpdateTable and UpdateKeys are all set, each committed row edit is written back through
    /// Writer.
    /// </summary>
    public class AcDataSource : Component {
        private DataTable? FTable;
        private readonly BindingSource FBinding = new BindingSource();
        private readonly List<AcFieldDataLink> FLinks = new List<AcFieldDataLink>();
        private AcDataState FState;
        private bool FAutoEdit = true;

        public event EventHandler? StateChange;
        public event EventHandler<AcField?>? DataChange;
        /// <summary>Vor dem Tausch der Tabelle; gebundene Raster beenden darin ihre Zellbearbeitung.</summary>
        public event EventHandler? TableChanging;

        /// <summary>SQL-Tabelle, in die Änderungen geschrieben werden.</summary>
        public string UpdateTable { get; set; } = "";
        /// <summary>Primärschlüssel-Spalten für die WHERE-Klausel.</summary>
        public string[] UpdateKeys { get; set; } = Array.Empty<string>();

        public AcDataSource() {
            // A move can land on a row in a different edit state, so the state is recomputed
            // before the links hear of the new record.
            FBinding.PositionChanged += (s, e) => { CheckState(); OnDataChange(null); };
            FBinding.ListChanged += BindingListChanged;
        }

        public IAcDataWriter? Writer { get; set; }

        private bool FWriting;

        public event EventHandler? Written;
        public event EventHandler<Exception>? WriteFailed;

        /// <summary>
        /// Only committed edits of existing rows are written; added rows never reach Writer here.
        /// FWriting keeps any RowChanged raised during the write from starting a second write.
        /// </summary>
        private void TableRowChanged(object? sender, DataRowChangeEventArgs e) {
            if (e.Action != DataRowAction.Change || FWriting || Writer == null || UpdateTable == "" || UpdateKeys.Length == 0)
                return;
            DataRow row = e.Row;
            if (row.RowState != DataRowState.Modified)
                return;

            var columns = new List<string>();
            var values = new List<object?>();
            foreach (DataColumn col in row.Table.Columns) {
                // Key and read-only columns are never sent as changed values, and key names match
                // case-insensitively.
                if (col.ReadOnly || UpdateKeys.Contains(col.ColumnName, StringComparer.OrdinalIgnoreCase))
                    continue;
                object cur = row[col];
                // Unchanged columns are skipped. Example: A goes from 1 to 2 and B is untouched,
                // so columns is [A] and values is [2].
                if (Equals(cur, row[col, DataRowVersion.Original]))
                    continue;
                columns.Add(col.ColumnName);
                // DBNull reaches the writer as null.
                values.Add(cur is DBNull ? null : cur);
            }

            FWriting = true;
            try {
                // When no column differs, nothing is written, but the row is still accepted so it
                // returns to Unchanged.
                if (columns.Count > 0) {
                    // Key values come from the Original version so the WHERE clause matches the
                    // stored row.
                    var keyValues = UpdateKeys.Select(k => row[k, DataRowVersion.Original]).ToList();
                    Writer.Update(UpdateTable, columns, values, UpdateKeys, keyValues);
                }
                // After AcceptChanges the written values become Original, and the next edit is
                // compared against them.
                row.AcceptChanges();
                Written?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception ex) {
                // A failed write restores the Original values and discards the edit. The exception
                // goes only to WriteFailed and is not rethrown.
                row.RejectChanges();
                WriteFailed?.Invoke(this, ex);
            }
            finally {
                FWriting = false;
            }
        }

        /// <summary>
        /// Gibt an, ob in den Bearbeitungsmodus gewechselt wird, wenn ein nicht bearbeitbarer Wert geändert wird.
        /// </summary>
        public bool AutoEdit {
            get => FAutoEdit;
            set => FAutoEdit = value;
        }

        /// <summary>
        /// Zugrunde liegende BindingSource. Das mit der DataSource gebundene Steuerelement muss Bindungsänderungen
        /// durch Hören auf die BindingSource beobachten.
        /// </summary>
        public BindingSource Binding => FBinding;

        /// <summary>
        /// Eine Referenz auf die Datenreihe für den aktuellen Datensatz in der <see cref="Binding"/> DataView.
        /// </summary>
        public DataRowView? Current {
            get {
                if (FBinding.Position < 0 || FBinding.Position >= FBinding.Count)
                    return null;
                return FBinding.Current as DataRowView;
            }
        }

        /// <summary>
        /// Gibt an, welcher der Betriebsmodi von <see cref="AcDataSource"/> verwendet wird.
        /// </summary>
        public AcDataState State => FState;

        /// <summary>
        /// Datentabelle, die als Datenquelle dient.
        /// </summary>
        public DataTable? Table {
            get => FTable;
            set {
                // Raised before the old table is unhooked, so listeners can still finish edits
                // against it.
                TableChanging?.Invoke(this, EventArgs.Empty);
                if (FTable != null) {
                    FTable.ColumnChanged -= TableColumnChanged;
                    FTable.RowChanged -= TableRowChanged;
                }
                FTable = value;
                FBinding.DataSource = FTable;
                // Monos CurrencyManager beginnt beim Binden eine Bearbeitung des ersten Datensatzes: verwerfen.
                if (Current is { IsEdit: true, IsNew: false } cur)
                    cur.CancelEdit();
                if (FTable != null) {
                    FTable.ColumnChanged += TableColumnChanged;
                    FTable.RowChanged += TableRowChanged;
                }
                // A copy is iterated because link handlers may add or remove links while this loop
                // runs.
                foreach (AcFieldDataLink link in FLinks.ToArray())
                    link.RefreshField();
                CheckState();
                OnDataChange(null);
            }
        }

        /// <summary>
        /// Gibt eine Referenz auf das benannte Feld zurück oder <see langword="null"/>, wenn kein Feld vorhanden ist.
        /// </summary>
        public AcField? FieldByName(string name) {
            // Returns null for no table, an empty name or an unknown column. Every call creates a
            // new AcField; AcField compares by Column.
            if (FTable == null || name == "" || !FTable.Columns.Contains(name))
                return null;
            return new AcField(this, FTable.Columns[name]!);
        }

        internal void AddLink(AcFieldDataLink link) {
            if (!FLinks.Contains(link))
                FLinks.Add(link);
        }

        internal void RemoveLink(AcFieldDataLink link) {
            FLinks.Remove(link);
        }

        private void BindingListChanged(object? sender, ListChangedEventArgs e) {
            CheckState();
            // Changes to rows other than the current one update only the state.
            if (e.ListChangedType == ListChangedType.Reset || e.NewIndex == FBinding.Position)
                OnDataChange(null);
        }

        private void TableColumnChanged(object? sender, DataColumnChangeEventArgs e) {
            CheckState();
            // Only the changed column is passed on, so links bound to other fields keep their
            // pending input.
            if (Current != null && Current.Row == e.Row)
                OnDataChange(new AcField(this, e.Column));
        }

        /// <summary>
        /// The state is always derived from the current row view. An empty table gives dsBrowse,
        /// and listeners run only when the state actually changes.
        /// </summary>
        internal void CheckState() {
            AcDataState newState;
            DataRowView? cur = Current;
            if (FTable == null)
                newState = AcDataState.dsInactive;
            else if (cur == null)
                newState = AcDataState.dsBrowse;
            else if (cur.IsNew)
                newState = AcDataState.dsInsert;
            else if (cur.IsEdit)
                newState = AcDataState.dsEdit;
            else
                newState = AcDataState.dsBrowse;
            if (newState == FState)
                return;
            FState = newState;
            StateChange?.Invoke(this, EventArgs.Empty);
            foreach (AcFieldDataLink link in FLinks.ToArray())
                link.StateChanged();
        }

        protected virtual void OnDataChange(AcField? field) {
            foreach (AcFieldDataLink link in FLinks.ToArray())
                link.RecordChanged(field);
            DataChange?.Invoke(this, field);
        }

        /// <summary>Gibt an, ob die Datenquelle im Bearbeitungs- oder Einfügemodus ist.</summary>
        public bool Editing => FState == AcDataState.dsEdit || FState == AcDataState.dsInsert;

        /// <summary>Versetzt die Datenquelle in den dsEdit-Modus.</summary>
        public void Edit() {
            if (Editing)
                return;
            DataRowView? cur = Current;
            if (cur == null)
                return;
            cur.BeginEdit();
            CheckState();
        }

        /// <summary>Fügt einen Datensatz ein und wechselt in den dsInsert-Modus.</summary>
        public void Append() {
            if (FTable == null)
                return;
            // A pending edit is posted before the new row is added.
            CheckBrowseMode();
            FBinding.AddNew();
            CheckState();
            OnDataChange(null);
        }

        /// <summary>Überträgt alle bearbeiteten Felder in den Datensatz.</summary>
        public void UpdateRecord() {
            foreach (AcFieldDataLink link in FLinks.ToArray())
                link.UpdateRecord();
        }

        /// <summary>
        /// Schreibt den bearbeiteten Datensatz und versetzt die Datenquelle zurück in den dsBrowse-Modus.
        /// </summary>
        public void Post() {
            if (!Editing)
                return;
            // Control contents must reach the row before EndEdit commits it; the commit raises
            // RowChanged, which starts the write.
            UpdateRecord();
            Current?.EndEdit();
            FBinding.EndEdit();
            CheckState();
        }

        /// <summary>
        /// Bricht den dsEdit- oder dsInsert-Modus ab und stellt den vorherigen Zustand wieder her.
        /// </summary>
        public void Cancel() {
            if (!Editing)
                return;
            // Cancelling the binding discards a row still pending from AddNew. The links then
            // reload so controls drop their input.
            FBinding.CancelEdit();
            Current?.CancelEdit();
            CheckState();
            OnDataChange(null);
        }

        /// <summary>Löscht den aktuellen Datensatz.</summary>
        public void Delete() {
            if (Current == null)
                return;
            // A row still being inserted is discarded rather than removed from the list.
            if (FState == AcDataState.dsInsert) {
                Cancel();
                return;
            }
            FBinding.RemoveCurrent();
            CheckState();
            OnDataChange(null);
        }

        /// <summary>Wechselt bei Bedarf in den dsBrowse-Modus (z. B. durch <see cref="Post"/>).</summary>
        public void CheckBrowseMode() {
            if (Editing)
                Post();
        }

        /// <summary>
        /// Every move posts a pending edit first.
        /// </summary>
        public void First() { CheckBrowseMode(); FBinding.MoveFirst(); }
        public void Prior() { CheckBrowseMode(); FBinding.MovePrevious(); }
        public void Next() { CheckBrowseMode(); FBinding.MoveNext(); }
        public void Last() { CheckBrowseMode(); FBinding.MoveLast(); }

        /// <summary>Aktualisiert die Datenquelle im <see cref="AcDataState.dsBrowse"/>-Modus.</summary>
        public void Refresh() {
            CheckBrowseMode();
            FBinding.ResetBindings(false);
        }

        /// <summary>
        /// With no rows Position is -1 and Count is 0, so both Bof and Eof are true.
        /// </summary>
        public bool Bof => FBinding.Position <= 0;
        public bool Eof => FBinding.Position >= FBinding.Count - 1;
        public int RecordCount => FBinding.Count;
    }

    /// <summary>
    /// Stands for one column, read and written through the data source's current row view.
    /// </summary>
    public class AcField {
        private readonly AcDataSource FSource;

        public AcField(AcDataSource source, DataColumn column) {
            FSource = source;
            Column = column;
        }

        /// <summary>Datenspalte des Feldes</summary>
        public DataColumn Column { get; }
        /// <summary>Name des Feldes</summary>
        public string FieldName => Column.ColumnName;

        /// <summary>
        /// Equality by column lets a fresh instance from FieldByName match a link's stored field.
        /// </summary>
        public override bool Equals(object? obj) => obj is AcField f && f.Column == Column;
        public override int GetHashCode() => Column.GetHashCode();

        /// <summary>Datentyp des Feldes</summary>
        public AcFieldType DataType {
            get {
                Type t = Column.DataType;
                if (t == typeof(string))
                    return AcFieldType.ftString;
                if (t == typeof(int) || t == typeof(long) || t == typeof(short))
                    return AcFieldType.ftInteger;
                if (t == typeof(double) || t == typeof(float) || t == typeof(decimal))
                    return AcFieldType.ftFloat;
                if (t == typeof(bool))
                    return AcFieldType.ftBoolean;
                if (t == typeof(DateTime)) {
                    object? dateOnly = Column.ExtendedProperties["DateOnly"];
                    // Only the boolean true makes a date-only field; any other value gives
                    // ftDateTime.
                    return dateOnly is true ? AcFieldType.ftDate : AcFieldType.ftDateTime;
                }
                return AcFieldType.ftUnknown;
            }
        }

        /// <summary>Gibt an, ob das Feld modifiziert werden kann.</summary>
        public bool CanModify => !Column.ReadOnly;

        /// <summary>Wert des Feldes im aktuellen Datensatz des Datengruppe.</summary>
        public object? Value {
            get {
                DataRowView? cur = FSource.Current;
                if (cur == null)
                    return null;
                object value = cur[Column.ColumnName];
                return value == DBNull.Value ? null : value;
            }
            set {
                DataRowView? cur = FSource.Current;
                if (cur == null)
                    return;
                // null is stored as DBNull.
                cur[Column.ColumnName] = value ?? DBNull.Value;
            }
        }

        /// <summary>Gibt an, ob der Feldwert NULL ist.</summary>
        public bool IsNull => Value == null;

        /// <summary>Setzt das Feld auf NULL.</summary>
        public void Clear() => Value = null;

        /// <summary>Feldwert als Zeichenkette. Gibt <see cref="string.Empty"/> zurück, wenn der Wert leer ist.</summary>
        public string AsString {
            // Unlike Text, this never shortens a date-only value. Setting it goes through Text
            // parsing.
            get => Convert.ToString(Value, CultureInfo.CurrentCulture) ?? "";
            set => Text = value;
        }

        /// <summary>Feldwert im locale-bezogenen Text-Format (<see cref="string.Empty"/> bei NULL).</summary>
        public string Text {
            get {
                object? value = Value;
                if (value == null)
                    return "";
                if (value is DateTime dt && DataType == AcFieldType.ftDate)
                    return dt.ToShortDateString();
                return Convert.ToString(value, CultureInfo.CurrentCulture) ?? "";
            }
            set {
                // An empty string always stores NULL, even for string columns.
                if (value == "") {
                    Value = null;
                    return;
                }
                // Parsing uses the current culture. Unparsable input throws, and the exception is
                // not caught here.
                Value = Convert.ChangeType(value, Column.DataType, CultureInfo.CurrentCulture);
            }
        }

        /// <summary>Logischer Wert (<see langword="false"/>, wenn NULL).</summary>
        public bool AsBoolean {
            get => Value != null && Convert.ToBoolean(Value);
            // Columns that are not boolean receive 1 or 0 converted to the column type.
            set => Value = Column.DataType == typeof(bool) ? value : Convert.ChangeType(value ? 1 : 0, Column.DataType);
        }

        /// <summary>Ganze Zahl (0, wenn NULL).</summary>
        public int AsInteger {
            // Fractional values are rounded to the nearest integer, with .5 going to the even
            // neighbour: 2.5 gives 2. Values outside the int range throw.
            get => Value == null ? 0 : Convert.ToInt32(Value);
            set => Value = Convert.ChangeType(value, Column.DataType);
        }

        /// <summary>Datum/Zeit. Gibt <see cref="AcConst.NullDate"/> bei NULL oder nicht konvertierbaren Werten.</summary>
        public DateTime AsDateTime {
            get {
                // Strings are not parsed, so any value that is not a DateTime gives NullDate.
                if (Value is DateTime dt)
                    return dt;
                return AcConst.NullDate;
            }
            set => Value = value;
        }

        /// <summary>Gibt an, ob das angegebene Zeichen in diesem Feldtyp gültig ist.</summary>
        public bool IsValidChar(char c) {
            // Each character is checked on its own, never its position: "1-2" passes for an
            // integer field. The decimal separator is compared as a string.
            string sep = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
            switch (DataType) {
            case AcFieldType.ftInteger:
                return char.IsDigit(c) || c == '+' || c == '-';
            case AcFieldType.ftFloat:
                return char.IsDigit(c) || c == '+' || c == '-' || c == 'e' || c == 'E' ||
                    c.ToString() == sep;
            default:
                return true;
            }
        }
    }

    /// <summary>
    /// Links one control to one named field. FModified marks input not yet written to the row, and
    /// FEditing follows the source's edit state and CanModify.
    /// </summary>
    public class AcFieldDataLink {
        private AcDataSource? FDataSource;
        private AcField? FField;
        private string FFieldName = "";
        private bool FReadOnly;
        private bool FModified;
        private bool FEditing;

        /// <summary>Datensteuerelement, das dieses Feld für Anzeige oder Eingabe verwendet.</summary>
        public Control? Control { get; set; }

        public event EventHandler? OnDataChange;
        public event EventHandler? OnUpdateData;
        public event EventHandler? OnEditingChange;

        /// <summary>Datenquelle, die zu diesem Datensteuerelement gehört.</summary>
        public AcDataSource? DataSource {
            get => FDataSource;
            set {
                if (value == FDataSource)
                    return;
                FDataSource?.RemoveLink(this);
                FDataSource = value;
                FDataSource?.AddLink(this);
                UpdateField();
            }
        }

        /// <summary>Name des gebundenen Feldes.</summary>
        public string FieldName {
            get => FFieldName;
            set {
                if (value == FFieldName)
                    return;
                FFieldName = value;
                UpdateField();
            }
        }

        /// <summary>Aktuelles Feld in der Datenquelle oder <see langword="null"/>, wenn kein Feld vorhanden ist.</summary>
        public AcField? Field => FField;

        /// <summary>Gibt an, ob der Datensatz, der das Feld enthält, für das Bearbeiten oder Anzeigen aktiv ist.</summary>
        public bool Active => FDataSource != null && FDataSource.State != AcDataState.dsInactive;

        /// <summary>Gibt an, ob das Datensteuerelement schreibgeschützt ist.</summary>
        public bool ReadOnly {
            get => FReadOnly;
            set {
                if (value == FReadOnly)
                    return;
                FReadOnly = value;
                UpdateEditing();
            }
        }

        /// <summary>Gibt an, ob das Feld bearbeitet wird.</summary>
        public bool Editing => FEditing;

        /// <summary>Gibt an, ob das Datensteuerelement nicht schreibgeschützt ist.</summary>
        public bool CanModify => !FReadOnly && FField != null && FField.CanModify;

        /// <summary>Versetzt die Datenquelle in den Bearbeitungsmodus.</summary>
        public bool Edit() {
            // Returns the link's edit state after the attempt; the source's state change updates
            // FEditing during Edit().
            if (CanModify && FDataSource != null && !FDataSource.Editing && FDataSource.AutoEdit)
                FDataSource.Edit();
            return FEditing;
        }

        /// <summary>Markiert den aktuellen Datensatz als geändert.</summary>
        public void Modified() {
            FModified = true;
        }

        /// <summary>Datenaktualisierung des Steuerelements anfordern. Daten aus der aktuellen Datensatzgruppe werden angezeigt.</summary>
        public void Reset() => RecordChanged(null);

        /// <summary>Überträgt Änderungen.</summary>
        public void UpdateRecord() {
            // Input made while not editing is dropped without raising OnUpdateData.
            if (!FModified || !FEditing) {
                FModified = false;
                return;
            }
            if (FField != null)
                OnUpdateData?.Invoke(this, EventArgs.Empty);
            FModified = false;
        }

        internal void RecordChanged(AcField? field) {
            // null means the whole record changed. Reloading clears FModified and discards
            // unwritten input.
            if (field == null || field.Equals(FField)) {
                FModified = false;
                OnDataChange?.Invoke(this, EventArgs.Empty);
            }
        }

        internal void RefreshField() {
            UpdateField();
        }

        internal void StateChanged() {
            UpdateEditing();
        }

        private void UpdateEditing() {
            // A ReadOnly link, an unresolved field or a read-only column never edits.
            bool editing = FDataSource != null && FDataSource.Editing && CanModify;
            if (editing == FEditing)
                return;
            FEditing = editing;
            // Switching edit mode either way drops the pending-modification flag.
            FModified = false;
            OnEditingChange?.Invoke(this, EventArgs.Empty);
        }

        private void UpdateField() {
            // Stays null while the source has no table or lacks the column.
            FField = FDataSource?.FieldByName(FFieldName);
            UpdateEditing();
            RecordChanged(null);
        }
    }

    // ---------------------------------------------------------------
    // Datenzeile im Grid
    // ---------------------------------------------------------------
    public class DataGridRow {
        public object? Data;
        public int Tag;
    }

    // ---------------------------------------------------------------
    // Datenspalte im Grid
    // ---------------------------------------------------------------
    public class DataGridColumn {
        public string Title = "";
        public HorizontalAlignment Alignment = HorizontalAlignment.Left;
        public int Width;

        internal int Left = 0;

        public SortDirection SortDirection;
    }
}
