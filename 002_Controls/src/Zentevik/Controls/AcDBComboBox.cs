// ============================================================================
// Zentevik.Controls - AcDBComboBox.cs
// ----------------------------------------------------------------------------
// Data-aware combobox bound to a field through a field data link. Text set
// from the data link while it syncs does not start an edit.
// ============================================================================

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Zentevik.Controls
{
    public class AcDBComboBox : AcComboBox
    {
        /// <summary>
        /// Cut, paste and undo messages reach the base only when the field can be edited; see
        /// WndProc.
        /// </summary>
        private const int WM_CUT = 768;
        private const int WM_PASTE = 770;
        private const int WM_UNDO = 772;

        /// <summary>
        /// A nesting counter rather than a flag. While it is above zero, text comes from the link,
        /// so CanChangeValue allows it and OnTextChanged starts no edit.
        /// </summary>
        private int FDataChanging;
        private readonly AcFieldDataLink FDataLink;

        public AcDBComboBox()
        {
            FDataLink = new AcFieldDataLink { Control = this };
            FDataLink.OnDataChange += DataChange;
            FDataLink.OnUpdateData += UpdateData;
            FDataLink.OnEditingChange += EditingChange;
            // The edit part starts read-only; EditingChange and OnEnter unlock it.
            base.ReadOnly = true;
            BackColor = AcStyle.StyleColor(SystemColors.Window);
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
            // The order matters. A sync from the link always passes, design mode never changes the
            // value, and an unbound combo (no field) accepts changes without a dataset edit.
            if (FDataChanging > 0)
                return true;
            if (DesignMode)
                return false;
            return FDataLink.Field == null || FDataLink.Edit();
        }

        private void DataChange(object sender, EventArgs e)
        {
            FDataChanging++;
            try
            {
                if (FDataLink.Field != null)
                    SetComboText(FDataLink.Field.Text);
                else
                    SetComboText("");
            }
            finally
            {
                FDataChanging--;
            }
        }

        private void UpdateData(object sender, EventArgs e)
        {
            // ResolveText runs before ComboText is read, so the field receives the resolved text.
            ResolveText();
            FDataLink.Field.Text = ComboText;
        }

        protected override void OnTextChanged(EventArgs e)
        {
            // FDataLink is null until this constructor's body runs, so text changes raised earlier
            // go straight to the base.
            if (FDataChanging == 0 && FDataLink != null && FDataLink.Field != null)
            {
                // A refused edit also suppresses the base event, so listeners see no text change.
                if (!FDataLink.Edit())
                    return;
                FDataLink.Modified();
            }
            base.OnTextChanged(e);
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

        public bool ReadOnly
        {
            get => FDataLink.ReadOnly;
            set => FDataLink.ReadOnly = value;
        }

        protected override void ItemsUpdated()
        {
            // Skips the resync while the focused combo is being edited, so a list rebuild does not
            // overwrite what the user typed. Otherwise the text is refreshed from the field.
            if (FDataLink == null || FDataLink.Field == null ||
                (FDataLink.Editing && Focused))
                return;
            DataChange(this, EventArgs.Empty);
        }

        private void SetEditReadOnly()
        {
            SetEditReadOnly(!FDataLink.Editing);
        }

        public AcField Field => FDataLink.Field;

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
            // Only for ItemKind.ikDefault, printable characters the field rejects beep and are
            // dropped before any edit is started.
            if (e.KeyChar >= (char)32 && ItemKind == ItemKind.ikDefault &&
                FDataLink.Field != null && !FDataLink.Field.IsValidChar(e.KeyChar))
            {
                System.Media.SystemSounds.Beep.Play();
                e.Handled = true;
                return;
            }
            // Characters 8, 22 and 24 and every printable character need edit mode first.
            // Character 27 instead calls Reset on the link, selects all text and consumes the key.
            if (e.KeyChar == (char)8 || e.KeyChar == (char)22 ||
                e.KeyChar == (char)24 || e.KeyChar >= (char)32)
            {
                if (FDataLink.Field != null && !FDataLink.Edit())
                {
                    e.Handled = true;
                    return;
                }
            }
            else if (e.KeyChar == (char)27)
            {
                FDataLink.Reset();
                SelectAll();
                e.Handled = true;
                return;
            }
            base.OnKeyPress(e);
        }

        private void EditingChange(object sender, EventArgs e)
        {
            SetEditReadOnly();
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

        public override void SetItems(IEnumerable<string> items)
        {
            base.SetItems(items);
            // After new items, the text is always refreshed from the field, unlike ItemsUpdated,
            // which skips while editing.
            DataChange(this, EventArgs.Empty);
        }

        protected override void WndProc(ref Message m)
        {
            if (m.Msg is WM_CUT or WM_PASTE or WM_UNDO)
            {
                // The message goes on only if the combo is unbound or Edit succeeds; otherwise it
                // is dropped.
                if (FDataLink.Field == null || FDataLink.Edit())
                    base.WndProc(ref m);
                return;
            }
            base.WndProc(ref m);
        }
    }
}
