/*
 * Binds a check box to one field through a field data link. The link's data-change event sets
 * Checked from the field. Its update-data event writes Checked back: a boolean field gets Checked,
 * and any other field gets CheckedValue or 0. When the user toggles the box, the control first
 * asks the link to enter edit mode, and only then changes state, marks the link modified and posts
 * the record. Leaving the control posts again, and a failed post takes focus back before the error
 * goes on to the caller.
 */
using System;

namespace Zentevik.Controls
{
    public class AcDBCheckBox : AcCheckBox
    {
        private readonly AcFieldDataLink FDataLink;

        public AcDBCheckBox()
        {
            // Setting Control ties the link to this box, and the handlers below route its
            // notifications here.
            FDataLink = new AcFieldDataLink { Control = this };
            FDataLink.OnDataChange += DataChange;
            FDataLink.OnUpdateData += UpdateData;
        }

        protected override void Dispose(bool disposing)
        {
            // Clearing the data source detaches the link before the control is torn down.
            if (disposing)
                FDataLink.DataSource = null;
            base.Dispose(disposing);
        }

        /// <summary>
        /// Stored for the checked state in non-boolean fields; unchecked always stores 0. Reading
        /// treats any nonzero value as checked, so a stored 1 shows checked but is written back as
        /// 255.
        /// </summary>
        public int CheckedValue { get; set; } = 255;

        protected override void OnChange()
        {
            // When Edit returns false, the base change is skipped, so the box keeps its current
            // state.
            if (FDataLink.Edit())
            {
                base.OnChange();
                FDataLink.Modified();
                FDataLink.UpdateRecord();
            }
        }

        protected void DataChange(object sender, EventArgs e)
        {
            if (FDataLink.Field != null)
            {
                if (FDataLink.Field.DataType == AcFieldType.ftBoolean)
                    Checked = FDataLink.Field.AsBoolean;
                else
                    Checked = FDataLink.Field.AsInteger != 0;
            }
            else
                Checked = false;
        }

        protected override void OnLeave(EventArgs e)
        {
            try
            {
                // A post that throws returns focus here and rethrows, and base.OnLeave runs only
                // after a successful post.
                FDataLink.UpdateRecord();
            }
            catch
            {
                Focus();
                throw;
            }
            base.OnLeave(e);
        }

        public AcFieldDataLink DataLink => FDataLink;

        public string DataField
        {
            get => FDataLink.FieldName;
            set => FDataLink.FieldName = value;
        }

        public AcDataSource DataSource
        {
            get => FDataLink.DataSource;
            set => FDataLink.DataSource = value;
        }

        public bool ReadOnly
        {
            get => FDataLink.ReadOnly;
            set => FDataLink.ReadOnly = value;
        }

        protected void Reset()
        {
            FDataLink?.Reset();
        }

        protected void UpdateData(object sender, EventArgs e)
        {
            if (FDataLink.Field.DataType == AcFieldType.ftBoolean)
                FDataLink.Field.AsBoolean = Checked;
            else
                FDataLink.Field.AsInteger = Checked ? CheckedValue : 0;
        }
    }
}
