/*
 * Borderless form whose layout puts one plain child control named RichFrame1_ at the top-left, 406
 * by 465 pixels inside a 414 by 473 client area, and takes its caption text from the Term
 * resources.
 */
namespace DalreTec.Module
{
    using System.Windows.Forms;
    using DalreTec.Base;
    using static DalreTec.Base.Res;

    public class MediaHintDialog : BaseForm
    {
        internal Control RichFrame1_;

        private void BuildControls()
        {
            AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            AutoScaleMode = AutoScaleMode.Dpi;
            SuspendLayout();
            ClientSize = new System.Drawing.Size(414, 473);
            Text = Term.MediaHintDialog;
            // With no border, no title bar is drawn, so the caption set above is not visible on
            // the form itself.
            FormBorderStyle = FormBorderStyle.None;
            RichFrame1_ = new Control { Name = nameof(RichFrame1_) };
            RichFrame1_.SetBounds(0, 0, 406, 465);
            RichFrame1_.TabIndex = 0;
            Controls.Add(RichFrame1_);
            ResumeLayout(false);
        }
    }
}
