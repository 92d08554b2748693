using Zentevik.Controls;

namespace DalreTec.Issues
{
    public partial class IssueCreateDialog
    {
        private void BuildControls()
        {
            BuildFooter();

            SuspendLayout();

            ClientSize = (new System.Drawing.Size(520, 354));
            Text = DalreTec.Base.Res.Term.CreateComplaint;
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;

            Label8 = new AcLabel()
            {
                Name = "Label8"
            };
            Label8.SetBounds(14, 91, 66, 18);
            Label8.AutoSize = true;
            Label8.Text = DalreTec.Base.Res.Term.CompanyNo;

            Label9 = new AcLabel()
            {
                Name = "Label9"
            };
            Label9.SetBounds(14, 131, 50, 18);
            Label9.AutoSize = true;
            Label9.Text = DalreTec.Base.Res.Term.Address;
            Label1 = new AcLabel()
            {
                Name = "Label1"
            };
            Label1.SetBounds(14, 14, 47, 18);
            Label1.AutoSize = true;
            Label1.Text = DalreTec.Base.Res.Term.Area;
            ContactLabel = new AcLabel()
            {
                Name = "ContactLabel"
            };
            ContactLabel.SetBounds(14, 259, 48, 18);
            ContactLabel.AutoSize = true;
            ContactLabel.Text = DalreTec.Base.Res.Term.Contact;
            Label2 = new AcLabel()
            {
                Name = "Label2"
            };
            Label2.SetBounds(14, 52, 54, 18);
            Label2.AutoSize = true;
            Label2.Text = DalreTec.Base.Res.Term.Origin;

            bxVendorAddress = new AcMemo()
            {
                Name = "bxVendorAddress"
            };
            bxVendorAddress.SetBounds(180, 129, 328, 105);
            bxVendorAddress.TabStop = false;
            bxVendorAddress.ReadOnly = true;
            bxVendorAddress.TabIndex = 1;
            SelectSupplierButton = new AcButton()
            {
                Name = "SelectSupplierButton"
            };
            SelectSupplierButton.SetBounds(378, 90, 25, 22);
            SelectSupplierButton.Text = "...";
            SelectSupplierButton.TabStop = false;
            SelectSupplierButton.TabIndex = 0;

            bxVendorNo = new AcEdit()
            {
                Name = "bxVendorNo"
            };
            bxVendorNo.SetBounds(180, 89, 192, 26);
            bxVendorNo.ReadOnly = true;
            bxVendorNo.TabIndex = 2;
            bxCategory = new AcComboBox()
            {
                Name = "bxCategory"
            };
            bxCategory.SetBounds(180, 8, 223, 26);
            bxCategory.Items.AddRange(["Lieferantenqualität (SMRR)", "Lieferdiskrepanz (DMR)", "Kundenreklamation (CMR)", "Interne Beanstandung (IMR)"]);
            bxCategory.TabIndex = 3;
            ContactBox = new AcComboBox()
            {
                Name = "ContactBox"
            };
            ContactBox.SetBounds(180, 256, 223, 26);
            ContactBox.InputEnabled = true;
            ContactBox.TabIndex = 4;
            bxSource = new AcComboBox()
            {
                Name = "bxSource"
            };
            bxSource.SetBounds(180, 48, 328, 26);
            bxSource.Items.AddRange(["Lieferung (In den meisten Fällen)", "Garantie (Bei Feldschäden)", "Vorserie (Prototypen etc.)"]);
            bxSource.TabIndex = 5;

            Controls.Add(Label8);
            Controls.Add(Label9);
            Controls.Add(Label1);
            Controls.Add(ContactLabel);
            Controls.Add(Label2);
            Controls.Add(bxVendorAddress);
            Controls.Add(SelectSupplierButton);
            Controls.Add(bxVendorNo);
            Controls.Add(bxCategory);
            Controls.Add(ContactBox);
            Controls.Add(bxSource);
            FooterPanel.SendToBack();

            ResumeLayout(false);
        }

        internal AcLabel Label8;

        internal AcLabel Label9;

        internal AcLabel Label1;

        internal AcLabel ContactLabel;

        internal AcLabel Label2;

        internal AcMemo bxVendorAddress;

        internal AcButton SelectSupplierButton;

        internal AcEdit bxVendorNo;

        internal AcComboBox bxCategory;

        internal AcComboBox ContactBox;

        internal AcComboBox bxSource;
    }
}
