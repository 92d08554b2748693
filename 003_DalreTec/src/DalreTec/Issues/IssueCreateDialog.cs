/*
 * Collects the inputs for a new issue: a category, a source, a company picked through a company
 * selection dialog, and a contact. Picking a company fills its address and rebuilds the contact
 * list from the connector. Edits to the category or the vendor number re-run Validate, which sets
 * Locked while either is missing. Callers read the results through the Get methods once Execute
 * returns.
 */
using Zentevik.Connector;
using DalreTec.Base;
using System;
using System.Data;
using System.Windows.Forms;
using static DalreTec.Base.Res;

namespace DalreTec.Issues
{
    public partial class IssueCreateDialog : BaseDialog
    {
        /// <summary>
        /// Created on the first pick and reused by every later pick.
        /// </summary>
        private Module.SelectCompanyDialog? _companyFilter;

        public IssueCreateDialog()
        {
            BuildControls();
            SelectSupplierButton.Click += (_, _) => SelectSupplierClick();
            bxCategory.TextChanged += (_, _) => Validate();
            bxVendorNo.TextChanged += (_, _) => Validate();
            Load += (_, _) => Clear();
        }


        public void Clear()
        {
            bxVendorNo.Text = "";
            bxVendorAddress.Text = "";
            ContactBox.Text = "";
            ContactBox.ItemIndex = -1;
            bxCategory.ItemIndex = -1;
            // Source keeps its earlier choice across Clear calls; only an unset source falls back
            // to the first entry.
            if (bxSource.ItemIndex < 0) bxSource.ItemIndex = 0;
            Validate();
        }


        public bool Execute() => Execute(Command.Create, "");


        private void SelectSupplierClick()
        {
            if (Connector is null)
                return;

            if (_companyFilter is null)
                _companyFilter = new Module.SelectCompanyDialog() { Connector = Connector };

            // A cancelled selection, or one that yields no rows, leaves the current company,
            // address and contacts as they were.
            if (!_companyFilter.Execute() || _companyFilter.ItemCount == 0)
                return;

            bxVendorNo.Text = _companyFilter.KeyValue(0);
            bxVendorAddress.Text = Convert.ToString(Connector.GetValue("address", "companies", "no = " + Zentevik.Connector.Connector.VarToSql(bxVendorNo.Text))) ?? "";
            // Lists contacts linked to the chosen company whose do_reporting matches, with
            // forename and surname joined by a space.
            DataTable lContacts = Connector.OpenQuery("SELECT CONCAT_WS(\" \", forename, surname) AS name FROM contacts INNER JOIN contact_companies ON contacts.id = contact_companies.contact_id WHERE (contact_companies.company_no = " + Zentevik.Connector.Connector.VarToSql(GetVendorNo()) + ") AND (contact_companies.do_reporting = " + Zentevik.Connector.Connector.VarToSql(255) + ");");
            ContactBox.Items.Clear();
            foreach (DataRow ROW in lContacts.Rows)
                ContactBox.Items.Add(Convert.ToString(ROW[0]) ?? "");

            // Adds names from up to ten of the company's most recent issues, skipping blank names
            // and names the contacts query already listed.
            foreach (DataRow ROW in Connector.OpenQuery("SELECT DISTINCT contact_name FROM (SELECT contact_name FROM issues WHERE (company_no = " + Zentevik.Connector.Connector.VarToSql(GetVendorNo()) + ") AND (contact_name <> '') ORDER BY date DESC LIMIT 10) AS last_issues;").Rows)
            {
                string? lName = Convert.ToString(ROW[0]);
                if (!string.IsNullOrEmpty(lName) && !ContactBox.Items.Contains(lName))
                    ContactBox.Items.Add(lName);
            }

            Validate();
        }


        /// <summary>
        /// Any category value not listed here maps to an empty string.
        /// </summary>
        public string GetCategoryCode() => GetCategoryIndex() switch
        {
            IssueType.itSupplier => "SMR",
            IssueType.itLogistics => "DMR",
            IssueType.itCustomer => "CMR",
            IssueType.itInternal => "IMR",
            _ => "",
        };


        /// <summary>
        /// With no category chosen (-1), the index is clamped to 0, so the cast never sees a
        /// negative value; Validate is what catches a missing choice.
        /// </summary>
        public IssueType GetCategoryIndex() => (IssueType)Math.Max(0, bxCategory.ItemIndex);


        public string GetContact() => ContactBox.Text;


        public int GetSource() => Math.Max(0, bxSource.ItemIndex);


        public string GetVendorNo() => bxVendorNo.Text;


        private void Validate()
        {
            Locked = GetVendorNo() is "" || bxCategory.ItemIndex < 0;
        }
    }
}
