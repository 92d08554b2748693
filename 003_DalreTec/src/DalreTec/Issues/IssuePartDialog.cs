/*
 * Collects one entry for a vendor: a part from that vendor's active list, an error number, two
 * quantities and a comment. Execute(vendorNo) resets the fields, fills both combo boxes from the
 * database and then shows the dialog with a Save button. While the user edits, text changes look
 * up the part or error name and rerun Validate. Validate leaves Locked false only when the input
 * is complete. Callers read the results through the Get methods after Execute returns.
 */
using System;
using System.Data;
using System.Globalization;
using System.Windows.Forms;
using Zentevik.Connector;
using Zentevik.Controls;
using DalreTec.Base;

using DalreTec.Module;

namespace DalreTec.Issues
{
	public partial class IssuePartDialog : BaseDialog
    {
        public IssuePartDialog()
        {
            BuildControls();
            bxPartNo.InputEnabled = true;
            bxErrorNo.InputEnabled = true;
            bxErrorNo.TextChanged += (_, _) => ErrorNoChange();
            bxPartNo.TextChanged += (_, _) => PartNoChange();
            bxRTV.TextChanged += (_, _) => Validate();
            bxNOK.TextChanged += (_, _) => Validate();
            SelectErrorButton.Click += (_, _) => SelectErrorButtonClick();
        }


        private string _vendorNo = "";
        private SelectErrorDialog? _errorDialog;

        private void SelectErrorButtonClick() 
		{
			// The error picker is created on first use and reused afterwards, sharing this
			// dialog's Connector and SettingsFile.
			_errorDialog ??= new SelectErrorDialog {Connector = Connector, SettingsFile = SettingsFile};
			if (!_errorDialog.Execute())
			{
				return;
			}
			// IndexOf gives -1 when the picked error is not in the list, which clears the
			// selection; the name lookup and validation are then refreshed.
			bxErrorNo.ItemIndex = bxErrorNo.Items.IndexOf(_errorDialog.ErrorNo);
			ErrorNoChange();
		}


		public bool Execute(string vendorNo)
		{
			_vendorNo = vendorNo;
			// An empty vendor number returns false without resetting or showing the dialog.
			if (_vendorNo == "")
			{
				return false;
			}
			// Fields are reset before the lists are reloaded, so nothing from an earlier run stays
			// selected.
			Clear();
			SetupItems();
			return Execute(DialogButtons.dbSave);
		}

		public void Clear()
		{
			bxPartNo.ItemIndex = -1;
            bxPartName.Text = "";
			bxErrorNo.ItemIndex = -1;
            bxErrorName.Text = "";
            bxComment.Text = "";
			bxRTV.Text = "1";
			bxNOK.Text = "1";
            Locked = true;
		}

		public string GetPartNo()
		{
			return bxPartNo.Text;
		}

		public string GetErrorNo()
		{
			return bxErrorNo.Text;
		}

		public double GetRTV()
		{
			// Invariant culture with NumberStyles.Float: "1.5" gives 1.5, but "1,5" fails and
			// counts as 0.
			if (!double.TryParse(bxRTV.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out var res))
			{
				return 0;
			}
			return res;
        }

        public double GetNOK()
        {
            if (!double.TryParse(bxNOK.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out var res))
            {
                return 0;
            }
            return res;
        }

        public string GetComment()
        {
            return bxComment.Text;
        }

		private void SetupItems()
        {
            // Without a connector both lists keep whatever items they already had.
            if (Connector == null)
            {
				return;
            }
			bxPartNo.Items.Clear();
			// Only parts linked to this vendor, with parts.status = 1 and an active link, are
			// offered, sorted by part number.
			foreach (DataRow vItem in Connector.OpenQuery("SELECT part_companies.* FROM part_companies INNER JOIN parts ON part_companies.part_no = parts.no WHERE (part_companies.company_no = " + Connector.VarToSql(_vendorNo) + ") AND (parts.status = 1) AND (part_companies.active > 0) ORDER BY part_companies.part_no;").Rows)
			{
				bxPartNo.Items.Add(Convert.ToString(vItem["part_no"]) ?? "");
			}
            bxErrorNo.Items.Clear();
            foreach (DataRow vItem in Connector.OpenQuery("SELECT errors.* FROM errors WHERE (errors.active > 0) ORDER BY errors.no;").Rows)
			{
                bxErrorNo.Items.Add(Convert.ToString(vItem["no"]) ?? "");
            }
        }

		private void ErrorNoChange()
        {
			bxErrorName.Text = "";
			// With a null Connector the lookup is skipped and the name stays empty.
			var vValue = Connector?.GetValue("name", "errors", "no = " + Connector.VarToSql(bxErrorNo.Text));
			if (vValue != null && vValue != DBNull.Value)
			{
				bxErrorName.Text = Convert.ToString(vValue) ?? "";
			}
			Validate();
        }


        private void PartNoChange()
        {
            bxPartName.Text = "";
            var vValue = Connector?.GetValue("name", "parts", "no = " + Connector.VarToSql(bxPartNo.Text));
            if (vValue != null && vValue != DBNull.Value)
			{
				bxPartName.Text = Convert.ToString(vValue) ?? "";
			}
			Validate();
        }

		private void Validate()
		{
			Locked = true;
			if (GetPartNo() == "")
			{
				return;
			}
			// Typed text must match a listed part exactly, so a part outside the vendor's list
			// keeps the dialog locked.
			if (bxPartNo.Items.IndexOf(bxPartNo.Text) < 0)
			{
				return;
			}
			if (GetErrorNo() == "")
			{
				return;
			}
			// At least one quantity must be nonzero; for example RTV "0" and NOK "abc" both read
			// as 0 and stay locked.
			if (GetRTV() == 0 && GetNOK() == 0)
			{
				return;
			}
			Locked = false;
		}
	}
}
