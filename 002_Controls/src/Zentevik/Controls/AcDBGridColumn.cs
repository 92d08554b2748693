/*
 * A grid text column that exposes DataPropertyName as FieldName and holds a list of pick strings.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace Zentevik.Controls
{
    public class AcDBGridColumn : DataGridViewTextBoxColumn
    {
        public string FieldName
        {
            get => DataPropertyName;
            set => DataPropertyName = value;
        }

        public List<string> PickList { get; } = new List<string>();
    }
}
