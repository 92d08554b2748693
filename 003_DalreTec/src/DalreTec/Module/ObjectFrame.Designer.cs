using Zentevik.Controls;

namespace DalreTec.Module
{
    partial class ObjectFrame
    {
        internal System.Windows.Forms.ImageList ImageList;
        internal TreeGrid ObjectGrid;

        private void BuildControls()
        {
            AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            SuspendLayout();
            ClientSize = new System.Drawing.Size(451, 305);

            ImageList = DalreTec.Base.ImageLists.Load("dalretec.module.objectframe.ImageList");
            ObjectGrid = new TreeGrid();

            ObjectGrid.SetBounds(0, 0, 451, 305);
            ObjectGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            ObjectGrid.Name = "ObjectGrid";
            ObjectGrid.Images = ImageList;
            ObjectGrid.TabIndex = 0;
            Controls.Add(ObjectGrid);

            ResumeLayout(false);
        }
    }
}
