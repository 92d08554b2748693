/*
 * Dialog that collects the inputs for a new product release: a category from the generics table, a
 * target date, a short description, a direction, and a supplier and a customer chosen through a
 * shared company selection dialog. Picking a supplier or customer fills its number box and looks
 * up that company's address. Every input change runs Validate, which enables the create button
 * only when all required inputs are present. Callers call Execute, which clears the direction
 * choice and shows the dialog modally, then read results through the ReleaseField indexer or the
 * typed value properties. The category list is loaded when a connector is set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Zentevik.Connector;
using Zentevik.Controls;
using DalreTec.Base;
using static DalreTec.Base.Res;
using DalreTec.Module;

namespace DalreTec.Releases
{
    [DesignerCategory("Code")]
    public class ReleaseCreateDialog : BaseDialog
	{
        /// <summary>
        /// Created on first use and reused for both supplier and customer picks; each pick sets its
        /// relation filter again before showing it.
        /// </summary>
        private SelectCompanyDialog _companyFilter;
        /// <summary>
        /// Database keys kept parallel to CategoryBox.Items: the item at index i has the key
        /// _categoryKeys[i].
        /// </summary>
        private readonly List<int> _categoryKeys = new List<int>();
        /// <summary>
        /// Direction choices; the checked button's index plus one is the relation value (Supplier
        /// 1, Customer 2, Both 3). Positions are relative to RelationBox, where the constructor
        /// adds them.
        /// </summary>
        private readonly RadioButton[] _relation = new RadioButton[]
        {
            new RadioButton { Text = Term.Supplier, Left = 12, Top = 20, AutoSize = true },
            new RadioButton { Text = Term.Customer, Left = 110, Top = 20, AutoSize = true },
            new RadioButton { Text = Term.Both, Left = 200, Top = 20, AutoSize = true }
        };

        public ReleaseCreateDialog()
        {
            // The controls must exist before the handlers below are attached, so BuildControls
            // runs first.
            BuildControls();
            foreach (var btn in _relation)
            {
                RelationBox.Controls.Add(btn);
                btn.CheckedChanged += (_, _) => Validate();
            }
            CategoryBox.TextChanged += (_, _) => Validate();
            DescriptionBox.TextChanged += (_, _) => Validate();
            SupplierNoBox.TextChanged += (_, _) => Validate();
            CustomerNoBox.TextChanged += (_, _) => Validate();
            VendorSelectButton.Click += (_, _) => VendorSelectClick();
            CustomerSelectButton.Click += (_, _) => CustomerSelectClick();
            VendorInternButton.Click += (_, _) => VendorInternButtonClick();
            Load += (_, _) => Clear();
        }

        protected override void SetConnector(Connector connector)
        {
            base.SetConnector(connector);
            // With no connector there is nothing to query, so the category list stays as it was.
            if (connector == null) return;
            FillCategoryBox();
        }

        private void FillCategoryBox()
        {
            // Both lists are cleared together so they stay aligned when a connector is set again.
            CategoryBox.Items.Clear();
            _categoryKeys.Clear();
            foreach (DataRow row in Connector.OpenQuery(
                "SELECT generics.no AS KeyField, generics.name AS ListField FROM generics WHERE (generics.table_name = " +
                Connector.VarToSql("releases") + ") AND (generics.field_name = " + Connector.VarToSql("category_id") + ") ORDER BY generics.no;").Rows)
            {
                // Item and key are added in the same step, so list position and key index match;
                // ordering by generics.no fixes the list order.
                CategoryBox.Items.Add(Convert.ToString(row["ListField"]) ?? "");
                _categoryKeys.Add(Convert.ToInt32(row["KeyField"]));
            }
        }

        private void Clear()
        {
            // Index -1 means no category, which keeps the create button disabled.
            CategoryBox.ItemIndex = -1;
            CategoryBox.Text = "";
            TargetDateBox.Date = DateTime.Today;
            SupplierNoBox.Text = "";
            VendorAddressBox.Text = "";
            Validate();
        }

        private void VendorInternButtonClick()
        {
            // A fixed company number is used instead of a pick from the company dialog; the
            // address is then read from companies by that number.
            SupplierNoBox.Text = "ZENVERIA";
            VendorAddressBox.Text = Convert.ToString(Connector.Lookup("address", "companies",
                                        "no = " + Connector.VarToSql(SupplierNoBox.Text))) ?? "";
            Validate();
        }

        private void VendorSelectClick()
        {
            _companyFilter ??= new SelectCompanyDialog { Connector = Connector };
            // Relation filter 1 for supplier picks; CustomerSelectClick sets 2 on the same dialog
            // instance, so the value must be set before every Execute.
            _companyFilter.SetValue("Beziehung", 1);
            // Cancelling, or confirming with nothing selected, leaves the current supplier number
            // and address unchanged.
            if (!_companyFilter.Execute() || _companyFilter.ItemCount == 0) return;
            SupplierNoBox.Text = _companyFilter.KeyValue(0);
            VendorAddressBox.Text = Convert.ToString(Connector.Lookup("address", "companies",
                                        "no = " + Connector.VarToSql(SupplierNoBox.Text))) ?? "";
            Validate();
        }

        private void CustomerSelectClick()
        {
            _companyFilter ??= new SelectCompanyDialog { Connector = Connector };
            _companyFilter.SetValue("Beziehung", 2);
            // Same flow as the supplier pick, writing to the customer boxes instead.
            if (!_companyFilter.Execute() || _companyFilter.ItemCount == 0) return;
            CustomerNoBox.Text = _companyFilter.KeyValue(0);
            CustomerAddressBox.Text = Convert.ToString(Connector.Lookup("address", "companies",
                                        "no = " + Connector.VarToSql(CustomerNoBox.Text))) ?? "";
            Validate();
        }

        public bool Execute()
        {
            // Unchecking every direction forces a fresh choice on each call; until one is made
            // RelationIndex is -1 and Validate keeps the create button off.
            foreach (var rb in _relation) rb.Checked = false;
            var dr = ShowDialog();
            // Either OK or Yes counts as confirmation.
            return dr == DialogResult.OK || dr == DialogResult.Yes;
        }

        private int RelationIndex
        {
            get
            {
                // Returns the position of the first checked button, or -1 when none is checked.
                for (var i = 0; i < _relation.Length; i++)
                    if (_relation[i].Checked) return i;
                return -1;
            }
        }

        public object this[ReleaseField field]
        {
            get
            {
                switch (field)
                {
                    // Returns the database key of the selected category, not its list position; -1
                    // when none is selected.
                    case ReleaseField.rfCategory: return CategoryBox.ItemIndex >= 0 ? _categoryKeys[CategoryBox.ItemIndex] : -1;
                    case ReleaseField.rfDate: return TargetDateBox.Date;
                    case ReleaseField.rfDescription: return DescriptionBox.Text;
                    // Relation as 1 to 3, or 0 when no direction is checked.
                    case ReleaseField.rfRelation: return RelationIndex + 1;
                    case ReleaseField.rfSupplierNo: return SupplierNoBox.Text;
                    case ReleaseField.rfCustomerNo: return CustomerNoBox.Text;
                    case ReleaseField.rfCompanyNo:
                        // Only the supplier and customer cases yield a number; any other relation,
                        // such as Both or no choice, falls through to null.
                        switch ((CompanyRelation2)(RelationIndex + 1))
                        {
                            case CompanyRelation2.ctSupplier: return SupplierNoBox.Text;
                            case CompanyRelation2.ctCustomer: return CustomerNoBox.Text;
                        }
                        return null;
                    case ReleaseField.rfCompanyName:
                        // Relation 2 (Customer) reads the customer number; every other value,
                        // including Both and 0, reads the supplier number. Example: Both checked
                        // gives RelationIndex 2, relation 3, so the supplier's name is looked up.
                        var keyValue = RelationIndex + 1 == 2
                            ? CustomerNoBox.Text : SupplierNoBox.Text;
                        // With no connector set, the null-conditional call yields null instead of
                        // querying.
                        return Connector?.Lookup("name", "companies",
                            "no LIKE " + Connector.VarToSql(keyValue));
                }
                return null;
            }
        }

        /// <summary>
        /// A null lookup result becomes an empty string.
        /// </summary>
        public string NameValue => Convert.ToString(this[ReleaseField.rfCompanyName]) ?? "";
        /// <summary>
        /// Gives -1 when no category is selected.
        /// </summary>
        public int CategoryValue => Convert.ToInt32(this[ReleaseField.rfCategory]);
        public int RelationValue => RelationIndex + 1;
        /// <summary>
        /// Empty when the direction is Both or unset, because the indexer returns null for those.
        /// </summary>
        public string CompanyNoValue => Convert.ToString(this[ReleaseField.rfCompanyNo]) ?? "";
        public string DescriptionValue => DescriptionBox.Text;
        public DateTime DateValue => TargetDateBox.Date;
        public string SupplierNoValue => SupplierNoBox.Text;
        public string CustomerNoValue => CustomerNoBox.Text;

        private void Validate()
        {
            // The description needs at least three characters: "abc" passes, "ab" does not. Both
            // company numbers, a category and a direction are also required, even when the
            // direction is only Supplier or only Customer.
            var enabled = DescriptionBox.Text.Length >= 3 && SupplierNoBox.Text != ""
                          && CustomerNoBox.Text != "" && CategoryBox.ItemIndex >= 0 && RelationIndex >= 0;
            // Assigns only when the state changes, since this runs on every keystroke and radio
            // change.
            if (YesButton.Enabled != enabled) YesButton.Enabled = enabled;
        }

        #region BuildControls

        private void BuildControls()
		{
			// The footer buttons are configured right after this call, so the footer is built
			// first.
			BuildFooter();

			YesButton.Text = Command.Create;
			// Layout is suspended while the controls are sized and added.
			SuspendLayout();
            ClientSize = new Size(562, 483);
            Text = Term.NewProductRelease;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
			// The dialog offers no separate No choice.
			NoButton.Visible = false;

			VendorNoLabel = new AcLabel { Name = "VendorNoLabel" };
			VendorNoLabel.SetBounds(19, 244, 49, 16);
			VendorNoLabel.AutoSize = true;
			VendorNoLabel.Text = Term.Supplier;

			KategoryLabel = new AcLabel { Name = "KategoryLabel" };
			KategoryLabel.SetBounds(18, 8, 55, 16);
			KategoryLabel.AutoSize = true;
			KategoryLabel.Text = Term.Category;

			DescriptionLabel = new AcLabel { Name = "DescriptionLabel" };
			DescriptionLabel.SetBounds(19, 124, 104, 16);
			DescriptionLabel.AutoSize = true;
			DescriptionLabel.Text = Term.ShortDescription;

			TargetDateLabel = new AcLabel { Name = "TargetDateLabel" };
			TargetDateLabel.SetBounds(18, 64, 56, 16);
			TargetDateLabel.AutoSize = true;
			TargetDateLabel.Text = Term.TargetDate;

			Label1 = new AcLabel { Name = "Label1" };
			Label1.SetBounds(282, 244, 37, 16);
			Label1.AutoSize = true;
			Label1.Text = Term.Customer;

			// Addresses are display-only: read-only and skipped by Tab, filled by the select and
			// internal handlers.
			VendorAddressBox = new AcMemo { Name = "VendorAddressBox" };
			VendorAddressBox.SetBounds(19, 314, 261, 114);
			VendorAddressBox.TabStop = false;
			VendorAddressBox.ReadOnly = true;
			VendorAddressBox.TabIndex = 0;

			VendorSelectButton = new AcButton { Name = "VendorSelectButton" };
			VendorSelectButton.SetBounds(187, 265, 27, 27);
			VendorSelectButton.Text = "...";
			VendorSelectButton.TabStop = false;
			VendorSelectButton.TabIndex = 1;

			SupplierNoBox = new AcEdit { Name = "SupplierNoBox" };
			SupplierNoBox.SetBounds(18, 266, 163, 23);
			// Read-only: the number is set only by the select and internal buttons, whose handlers
			// then run Validate.
			SupplierNoBox.ReadOnly = true;
			SupplierNoBox.TabIndex = 2;

			CategoryBox = new AcComboBox { Name = "CategoryBox" };
			CategoryBox.SetBounds(19, 30, 195, 23);
			CategoryBox.TabIndex = 3;

			DescriptionBox = new AcMemo { Name = "DescriptionBox" };
			DescriptionBox.SetBounds(18, 146, 526, 71);
			DescriptionBox.TabIndex = 4;

			TargetDateBox = new AcDatePicker { Name = "TargetDateBox" };
			TargetDateBox.SetBounds(18, 86, 196, 23);
			TargetDateBox.TabIndex = 5;

			VendorInternButton = new AcButton { Name = "VendorInternButton" };
			VendorInternButton.SetBounds(215, 266, 65, 27);
			VendorInternButton.Text = Command.Internal;
			VendorInternButton.TabStop = false;
			VendorInternButton.TabIndex = 6;

			CustomerAddressBox = new AcMemo { Name = "CustomerAddressBox" };
			CustomerAddressBox.SetBounds(286, 314, 259, 114);
			CustomerAddressBox.TabStop = false;
			CustomerAddressBox.ReadOnly = true;
			CustomerAddressBox.TabIndex = 7;

			CustomerSelectButton = new AcButton { Name = "CustomerSelectButton" };
			CustomerSelectButton.SetBounds(518, 265, 27, 27);
			CustomerSelectButton.Text = "...";
			CustomerSelectButton.TabStop = false;
			CustomerSelectButton.TabIndex = 8;

			CustomerNoBox = new AcEdit { Name = "CustomerNoBox" };
			CustomerNoBox.SetBounds(286, 266, 226, 23);
			CustomerNoBox.ReadOnly = true;
			// Read-only like the supplier number; only CustomerSelectClick fills it.
			CustomerNoBox.TabIndex = 9;

			RelationBox = new AcGroupBox { Name = "RelationBox" };
			RelationBox.SetBounds(282, 8, 262, 57);
			RelationBox.Text = Term.Direction;
			RelationBox.TabIndex = 11;

			Controls.Add(VendorNoLabel);
			Controls.Add(KategoryLabel);
			Controls.Add(DescriptionLabel);
			Controls.Add(TargetDateLabel);
			Controls.Add(Label1);
			Controls.Add(VendorAddressBox);
			Controls.Add(VendorSelectButton);
			Controls.Add(SupplierNoBox);
			Controls.Add(CategoryBox);
			Controls.Add(DescriptionBox);
			Controls.Add(TargetDateBox);
			Controls.Add(VendorInternButton);
			Controls.Add(CustomerAddressBox);
			Controls.Add(CustomerSelectButton);
			Controls.Add(CustomerNoBox);
			Controls.Add(RelationBox);
			// Places the footer panel behind the controls just added in the z-order.
			FooterPanel.SendToBack();
			// Passing false skips an immediate layout pass on resuming.
			ResumeLayout(false);
		}

		/// <summary>
		/// Created in BuildControls; the constructor attaches their event handlers only after that
		/// call.
		/// </summary>
		internal AcLabel VendorNoLabel;
		internal AcLabel KategoryLabel;
		internal AcLabel DescriptionLabel;
		internal AcLabel TargetDateLabel;
		internal AcLabel Label1;
		internal AcMemo VendorAddressBox;
		internal AcButton VendorSelectButton;
		internal AcEdit SupplierNoBox;
		internal AcComboBox CategoryBox;
		internal AcMemo DescriptionBox;
		internal AcDatePicker TargetDateBox;
		internal AcButton VendorInternButton;
		internal AcMemo CustomerAddressBox;
		internal AcButton CustomerSelectButton;
		internal AcEdit CustomerNoBox;
		internal AcGroupBox RelationBox;
		#endregion
	}
}
