/*
 * Binds a rich-text editor to one field of a data source through an AcFieldDataLink. When the
 * link's data changes, the field text is loaded into Content, and on update the control's RTF is
 * written back into the field. Typing first asks the link to enter edit mode, text changes mark
 * the link modified, Escape resets the link, and leaving the control posts the record.
 */
using System;
using System.Windows.Forms;

namespace Zentevik.Controls
{
    /// <summary>
    /// Data-aware <see cref="RichEdit"/> component. it can interface itself with an <see cref="AcDataSource"/> object
    /// and its <see cref="AcField"/>s and edit their content.
    /// </summary>
    public class AcDBRichEdit : AcRichEdit
    {
        /// <summary>
        /// Nesting counter that is above zero while DataChange loads field text, so OnTextChanged
        /// does not report that load to the link as a user edit.
        /// </summary>
        int FDataChanging;
        readonly AcFieldDataLink FDataLink;

        /// <summary>
        /// Constructs a new <see cref="AcDBRichEdit" /> object.
        /// </summary>
        public AcDBRichEdit()
        {
            this.FDataLink = new AcFieldDataLink { Control = this };
            this.FDataLink.OnDataChange += DataChange;
            this.FDataLink.OnUpdateData += UpdateData;
            this.FDataLink.OnEditingChange += EditingChange;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.FDataLink.DataSource = null;
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The <see cref="AcDataSource" /> component where records come from.
        /// </summary>
        public AcDataSource DataSource
        {
            get { return this.FDataLink.DataSource; }
            set { this.FDataLink.DataSource = value; }
        }

        /// <summary>
        /// The name of the field whose content is edited.
        /// </summary>
        public string DataField
        {
            get { return this.FDataLink.FieldName; }
            set { this.FDataLink.FieldName = value; }
        }

        public AcFieldDataLink DataLink
        {
            get { return this.FDataLink; }
        }

        public AcField Field
        {
            get { return this.FDataLink.Field; }
        }

        /// <summary>
        /// This is the link's read-only flag; the control's own read-only state is set separately
        /// through base.ReadOnly when focus or editing changes.
        /// </summary>
        public bool ReadOnly
        {
            get { return this.FDataLink.ReadOnly; }
            set { this.FDataLink.ReadOnly = value; }
        }

        void DataChange(object sender, EventArgs e)
        {
            this.FDataChanging++;
            try
            {
                // A missing field or a null AsString loads an empty string; Content accepts both
                // RTF and plain text.
                this.Content = this.FDataLink.Field?.AsString ?? "";
            }
            finally
            {
                this.FDataChanging--;
            }
        }

        void UpdateData(object sender, EventArgs e)
        {
            this.FDataLink.Field.AsString = base.Rtf ?? "";
        }

        protected override void OnTextChanged(EventArgs e)
        {
            // Only user edits on a bound field count: during DataChange FDataChanging is 1, so
            // loading a record leaves the link unmodified.
            if (this.FDataChanging == 0 && this.FDataLink.Field != null)
            {
                this.FDataLink.Modified();
            }
            base.OnTextChanged(e);
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            // Key 27 is Escape: the link is reset and the key is swallowed; any other key passes
            // only if there is no field or Edit() succeeds.
            if (e.KeyChar == 27)
            {
                this.FDataLink.Reset();
                e.Handled = true;
            }
            else if (this.FDataLink.Field == null || this.FDataLink.Edit())
            {
                base.OnKeyPress(e);
            }
            else
            {
                e.Handled = true;
            }
        }

        protected override void OnEnter(EventArgs e)
        {
            base.OnEnter(e);
            if (this.FDataLink.CanModify)
                base.ReadOnly = false;
        }

        protected override void OnLeave(EventArgs e)
        {
            try
            {
                // If posting the record throws, the control takes focus back and rethrows, so the
                // read-only update and base.OnLeave are skipped.
                this.FDataLink.UpdateRecord();
            }
            catch
            {
                this.Focus();
                throw;
            }
            base.ReadOnly = !this.FDataLink.Editing;
            base.OnLeave(e);
        }

        void EditingChange(object s, EventArgs e)
        {
            // Writable while the link is editing or the box has focus; not editing and unfocused
            // gives read-only.
            base.ReadOnly = !this.FDataLink.Editing && !this.Focused;
        }
    }
}
