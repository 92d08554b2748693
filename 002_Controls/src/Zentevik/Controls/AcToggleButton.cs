/*
 * A button that flips its Checked state on each click before the base click runs, mirrors that
 * state into Down, and raises CheckedChanged only when the value actually changes.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Zentevik.Controls
{
    public class AcToggleButton : AcButton
    {
        bool FChecked;
        public event EventHandler CheckedChanged;

        public AcToggleButton() : base() {
        }

        [DefaultValue(false)]
        public bool Checked
        {
            get { return FChecked; }
            set {
                if (FChecked == value) return;
                FChecked = value;
                Down = value;
                CheckedChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        protected override void OnClick(EventArgs e)
        {
            Checked = !Checked;
            base.OnClick(e);
        }
    }
}
