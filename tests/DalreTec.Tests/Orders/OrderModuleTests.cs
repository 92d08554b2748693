/*
 * Edits an order in the order module and checks that the billing and shipping addresses put into
 * the two memo boxes are written to the orders row when editing ends. The order number is random,
 * so this order and its entries in updates can be deleted in finally.
 */
using DalreTec.Base;
using DalreTec.Orders;
using Zentevik.Connector;
using Zentevik.Controls;

namespace DalreTec.Tests;

[Collection("WinForms")]
public class OrderModuleTests
{
	[Fact]
	public void A_picked_billing_and_shipping_address_is_saved_with_the_order()
	{
		using var app = new LoggedIn();
		string no = "T" + Guid.NewGuid().ToString("N").Substring(0, 10), where = "no = " + Connector.VarToSql(no);
		app.C.DoInsert("orders", new[] { "no", "date", "company_no", "billing_address", "shipping_address", "status" },
			new object[] { no, DateTime.Today, "K1", "Zentrale", "Werk Nord", 0 });
		try
		{
			var module = app.Open<OrderModule>(ModuleId.miOrders);
			var tree = Modal.Find<TreeGrid>(module, "DataGrid");
			for (TreeGridNode? node = tree.GetFirst(); node != null; node = tree.GetNext(node))
				if (tree.GetNodeData(node) is OrderData { Id: var id } && id == no)
					tree.FocusedNode = node;
			Modal.Find<AcButton>(module, "EditButton").PerformClick();
			// wie die Menüpunkte von "Wählen ..." die gewählte Adresse in das Feld schreiben
			Modal.Find<AcDBMemo>(module, "BillingAddressBox").Text = "Buchhaltung";
			Modal.Find<AcDBMemo>(module, "ShippingAddressBox").Text = "Werk Süd";
			// The second click on EditButton ends editing and saves both fields.
			Modal.Find<AcButton>(module, "EditButton").PerformClick();

			Assert.Equal(("Buchhaltung", "Werk Süd"), (app.C.GetValue("billing_address", "orders", where), app.C.GetValue("shipping_address", "orders", where)));
		}
		finally
		{
			app.C.DoSql("DELETE FROM updates WHERE parent_id = " + Connector.VarToSql(no));
			app.C.DoSql("DELETE FROM orders WHERE " + where);
		}
	}
}
