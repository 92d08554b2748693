/*
 * Binds a date picker to one field through a field data link. An empty field and a cleared picker
 * both map to AcConst.NullDate. Values from the link arrive in DataChange, which raises
 * FDataChanging while it sets the date, so CanChangeValue passes and OnTextChanged starts no edit.
 * User changes go the other way, through CanChangeValue, OnTextChanged and the key and clipboard
 * hooks, and each of these asks the link to Edit first. AfterPick and OnLeave call UpdateRecord on
 * the link, and UpdateData writes the date into the field, or clears it.
 */
using System;
using System.Windows.Forms;

namespace Zentevik.Controls
{
    public class AcDBDatePicker : AcDatePicker
    {
        private int FDataChanging;
        private readonly AcFieldDataLink FDataLink;

        public AcDBDatePicker()
        {
            FDataLink = new AcFieldDataLink { Control = this };
            FDataLink.OnDataChange += DataChange;
            FDataLink.OnUpdateData += UpdateData;
            FDataLink.OnEditingChange += EditingChange;
            // The edit part starts read-only; EditingChange and OnEnter unlock it.
            base.ReadOnly = true;
            BackColor = AcStyle.StyleColor(System.Drawing.SystemColors.Window);
            // The initial empty value is set with the counter raised, so CanChangeValue accepts it
            // and no edit is started.
            FDataChanging++;
            try
            {
                SetDate(AcConst.NullDate);
            }
            finally
            {
                FDataChanging--;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                FDataLink.DataSource = null;
            base.Dispose(disposing);
        }

        protected override void AfterPick()
        {
            FDataLink.UpdateRecord();
        }

        protected override bool CanChangeValue()
        {
            if (FDataChanging > 0)
                return true;
            // FDataLink is null until this constructor's body runs, so an earlier call refuses the
            // change.
            if (FDataLink == null || DesignMode)
                return false;
            return FDataLink.Field == null || FDataLink.Edit();
        }

        protected override void OnTextChanged(EventArgs e)
        {
            if (FDataChanging == 0 && FDataLink != null && FDataLink.Field != null)
            {
                if (!FDataLink.Edit())
                    return;
                FDataLink.Modified();
            }
            base.OnTextChanged(e);
        }

        private void DataChange(object sender, EventArgs e)
        {
            FDataChanging++;
            try
            {
                // A null or missing field becomes NullDate, which the base shows as empty text.
                if (Field != null && !Field.IsNull)
                    SetDate(Field.AsDateTime);
                else
                    SetDate(AcConst.NullDate);
            }
            finally
            {
                FDataChanging--;
            }
        }

        private void UpdateData(object sender, EventArgs e)
        {
            // Date parses the current text, so text typed but not yet resolved is still written;
            // NullDate clears the field.
            if (Date != AcConst.NullDate)
                FDataLink.Field.AsDateTime = Date;
            else
                FDataLink.Field.Clear();
        }

        private void EditingChange(object sender, EventArgs e)
        {
            SetEditReadOnly(!FDataLink.Editing);
        }

        public AcDataSource DataSource
        {
            get => FDataLink.DataSource;
            set => FDataLink.DataSource = value;
        }

        public string DataField
        {
            get => FDataLink.FieldName;
            set => FDataLink.FieldName = value;
        }

        public AcFieldDataLink DataLink => FDataLink;

        public AcField Field => FDataLink?.Field;

        public bool ReadOnly
        {
            get => FDataLink.ReadOnly;
            set => FDataLink.ReadOnly = value;
        }

        protected override void OnEnter(EventArgs e)
        {
            base.OnEnter(e);
            // Read-only is lifted on entry whenever the link can modify, even before editing has
            // begun.
            if (FDataLink.CanModify)
                SetEditReadOnly(false);
        }

        protected override void OnLeave(EventArgs e)
        {
            try
            {
                // A failed post selects the text, takes focus back and rethrows; base.OnLeave runs
                // only after success.
                ResolveText();
                FDataLink.UpdateRecord();
            }
            catch
            {
                SelectAll();
                Focus();
                throw;
            }
            base.OnLeave(e);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Delete and Shift+Insert change text without a printable key press, so edit mode is
            // requested here, and a refusal swallows the key.
            if (e.KeyCode == Keys.Delete ||
                (e.KeyCode == Keys.Insert && e.Shift))
            {
                if (FDataLink.Field != null && !FDataLink.Edit())
                {
                    e.Handled = true;
                    e.SuppressKeyPress = true;
                }
            }
            base.OnKeyDown(e);
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            // The base runs first, so its character filter can mark a key handled, and then no
            // edit is requested for it.
            base.OnKeyPress(e);
            if (e.Handled)
                return;
            // Characters 8, 22 and 24 and every printable character need edit mode, and a refusal
            // marks the key handled.
            if (e.KeyChar == (char)8 || e.KeyChar == (char)22 ||
                e.KeyChar == (char)24 || e.KeyChar >= (char)32)
            {
                if (FDataLink.Field != null && !FDataLink.Edit())
                    e.Handled = true;
            }
            else if (e.KeyChar == (char)27)
            {
                // Character 27 calls Reset on the link, selects all text and consumes the key.
                FDataLink.Reset();
                SelectAll();
                e.Handled = true;
            }
        }

        private const int WM_CUT = 768;
        private const int WM_PASTE = 770;
        private const int WM_UNDO = 772;

        protected override void WndProc(ref Message m)
        {
            if (m.Msg is WM_CUT or WM_PASTE or WM_UNDO)
            {
                // The message goes on only if the picker is unbound or Edit succeeds; otherwise it
                // is dropped.
                if (FDataLink.Field == null || FDataLink.Edit())
                    base.WndProc(ref m);
                return;
            }
            base.WndProc(ref m);
        }
    }
}
