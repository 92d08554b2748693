using System;
using System.Windows.Forms;
using Zentevik.Controls;

namespace DalreTec.Ratings
{
    /// <summary>
    ///     Shows the progress of  an evaluation.
    /// </summary>
    public sealed class EvaluationProgress : AcForm
    {
        // Instance fields

        private readonly AcProgressBar _bar = new() { Dock = DockStyle.Bottom, Height = 22 };
        private readonly AcLabel _text = new() { Dock = DockStyle.Fill, TextAlign = System.Drawing.ContentAlignment.MiddleLeft };

        // Constructors

        /// <summary>
        ///     Creates a new instance of the <see cref="EvaluationProgress"/> class.
        /// </summary>
        public EvaluationProgress()
        {
            Text = Base.Res.Term.DalreTec;
            Width = 420;
            Height = 110;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            ControlBox = false;

            // Fill is added before Bottom so the bar claims the bottom strip first.
            Controls.Add(_text);
            Controls.Add(_bar);
        }

        // Operations

        /// <summary>
        ///     Starts the progression.
        /// </summary>
        /// <param name="max">The <see cref="int"/> value specifying the maximum value in the observer progress bar.</param>
        /// <param name="caption">The <see cref="string"/> value identifying the operation.</param>
        public void Start(int max, string caption)
        {
            _bar.Minimum = 0;
            // A max of zero or less becomes 1, so the bar always has a valid range and simply
            // shows empty for a run with no steps.
            _bar.Maximum = Math.Max(1, max);
            _bar.Value = 0;
            _text.Text = caption;

            if (!Visible)
            {
                Show();
            }

            // Repaints at once instead of waiting for the message loop.
            Refresh();
        }

        /// <summary>
        ///     Progresses until the next position in the progression bar.
        /// </summary>
        public void Next()
        {
            if (_bar.Value < _bar.Maximum)
            {
                // Capped at Maximum so surplus Next calls leave the bar full.
                _bar.Value++;
            }

            Refresh();
        }
    }
}
