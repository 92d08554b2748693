/*
 * Inserts three dispatches under one random prefix: one without a booking number, one with the
 * booking number "frei", and one with a booking number and date. Opens the dispatch module as an
 * administrator on view 2. Expects that view to be the open-booking view and to list only the
 * dispatch without a booking.
 */
using DalreTec.Base;
using DalreTec.Dispatches;
using Zentevik.Connector;
using Zentevik.Controls;

namespace DalreTec.Tests;

[Collection("WinForms")]
public class DispatchTests
{
	[Fact]
	public void The_open_booking_view_lists_dispatches_without_a_booking()
	{
		using var c = TestDb.Open();
		string admin = RightsTests.AddUser(c, ("admin_level", AdminLevel.Administrator));
		string key = "T" + Guid.NewGuid().ToString("N").Substring(0, 8);
		// keine Buchung (neu oder zurückgesetzt), frei, gebucht
		c.DoInsert("dispatches", new[] { "no", "status" }, new object[] { key + "-none", 1 });
		c.DoInsert("dispatches", new[] { "no", "status", "booking_no" }, new object[] { key + "-free", 1, "frei" });
		c.DoInsert("dispatches", new[] { "no", "status", "booking_no", "booking_date" }, new object[] { key + "-booked", 1, "B-1", DateTime.Today });
		try
		{
			using var module = ModuleUse.Open<DispatchModule>(c, admin);
			module.ViewIndex = 2;
			module.Open();
			var listed = new List<string>();
			for (TreeGridNode? node = module.NiceGrid.GetFirst(); node != null; node = node.NextSibling)
				if (((DispatchData)node.Data!).Id.StartsWith(key))
					listed.Add(((DispatchData)node.Data!).Id);
			Assert.Equal(Res.Term.OpenBooking, module.GetInfo(ModuleInfo.miViewName, 2));
			Assert.Equal(new[] { key + "-none" }, listed);
		}
		finally
		{
			// LIKE on the prefix removes all three rows.
			c.DoSql("DELETE FROM dispatches WHERE no LIKE " + Connector.VarToSql(key + "%"));
			RightsTests.DeleteUsers(c, admin);
		}
	}
}
