/*
 * Checks the rights check of the connector and of a module against throwaway users. AddUser
 * inserts a users row with a random name and the given columns, and the tests switch the
 * connector's UserName and ask for rights. DeleteUsers removes the rows in a finally block, so a
 * failing assertion leaves no users behind. An administrator passes even in modules with no column
 * set for him; everyone else is judged by the one column of the module asked about.
 */
using DalreTec.Base;
using Zentevik.Connector;

namespace DalreTec.Tests;

public class RightsTests
{
	/// <summary>Ein Benutzer mit eigenem Namen und den gegebenen Spalten (admin_level oder Modulspalten).</summary>
	public static string AddUser(Connector c, params (string column, object value)[] columns)
	{
		// The prefix plus the first ten hex digits of a fresh GUID makes a clash with rows of
		// other tests or earlier runs unlikely.
		string user = "t_" + Guid.NewGuid().ToString("N").Substring(0, 10);
		// user_name is put in front of both lists so that names and values stay in the same order;
		// with no columns only the name is inserted, which the password tests use for a user
		// without a password.
		c.DoInsert("users", columns.Select(p => p.column).Prepend("user_name").ToList(), columns.Select(p => p.value).Prepend(user).ToList());
		return user;
	}

	/// <summary>
	/// Each name is quoted through VarToSql and all of them are removed in one statement.
	/// </summary>
	public static void DeleteUsers(Connector c, params string[] users) =>
		c.DoSql("DELETE FROM users WHERE user_name IN (" + string.Join(", ", users.Select(u => Connector.VarToSql(u))) + ")");

	[Fact]
	public void UserHasRights_passes_administrators_and_compares_the_module_column_of_everybody_else()
	{
		using var c = TestDb.Open();
		string admin = AddUser(c, ("admin_level", AdminLevel.Administrator));
		string member = AddUser(c, ("companies", (int)ModuleRights.mrUser));
		string visitor = AddUser(c, ("parts", (int)ModuleRights.mrVisitor));
		try
		{
			c.UserName = admin;
			Assert.True(c.UserHasRights(ModuleId.miOrders, ModuleRights.mrAdmin));
			c.UserName = member;
			Assert.True(c.UserHasRights(ModuleId.miCompanies, ModuleRights.mrUser));
			// A stored mrUser does not reach mrLeader, so a lower stored level than the one asked
			// for fails.
			Assert.False(c.UserHasRights(ModuleId.miCompanies, ModuleRights.mrLeader));
			// The member was given no parts value, so even mrVisitor fails there: a right in one
			// module does not carry over to another.
			Assert.False(c.UserHasRights(ModuleId.miParts, ModuleRights.mrVisitor));
			c.UserName = visitor;
			Assert.True(c.UserHasRights(ModuleId.miParts, ModuleRights.mrVisitor));
			Assert.False(c.UserHasRights(ModuleId.miParts, ModuleRights.mrSupporter, showError: false));
			// An unknown name fails, and an empty name fails even for mrNone.
			c.UserName = "unbekannt";
			Assert.False(c.UserHasRights(ModuleId.miParts, ModuleRights.mrVisitor));
			c.UserName = "";
			Assert.False(c.UserHasRights(ModuleId.miParts, ModuleRights.mrNone));

			c.SetAdminLevel(visitor, AdminLevel.Administrator);
			// SetAdminLevel changes only the named user; the member stays at AdminLevel.None.
			Assert.Equal((AdminLevel.Administrator, AdminLevel.None), (c.GetAdminLevel(visitor), c.GetAdminLevel(member)));
			c.UserName = visitor;
			Assert.Equal(AdminLevel.Administrator, c.GetAdminLevel());
			Assert.True(c.UserHasRights(ModuleId.miInvoices, ModuleRights.mrAdmin));
			c.SetUserLevel(member, ModuleId.miInvoices, (int)ModuleRights.mrManager);
			Assert.Equal(ModuleRights.mrManager, c.GetUserLevel(member, ModuleId.miInvoices));
			// Reading the raw column shows that SetUserLevel stores the integer value of the right
			// in the module's own column, here invoices.
			Assert.Equal((int)ModuleRights.mrManager, Convert.ToInt32(c.GetValue("invoices", "users", "user_name = " + Connector.VarToSql(member))));
			// An unknown user gets mrNone back instead of an error.
			Assert.Equal(ModuleRights.mrNone, c.GetUserLevel("unbekannt", ModuleId.miInvoices));
		}
		finally
		{
			DeleteUsers(c, admin, member, visitor);
		}
	}

	[Fact]
	public void A_module_asks_for_rights_in_its_own_module()
	{
		using var c = TestDb.Open();
		string admin = AddUser(c, ("admin_level", AdminLevel.Administrator));
		// TestModule reports miCompanies as its module id, so for the member only the companies
		// value counts, not the parts admin.
		string member = AddUser(c, ("companies", (int)ModuleRights.mrUser), ("parts", (int)ModuleRights.mrAdmin));
		string visitor = AddUser(c, ("parts", (int)ModuleRights.mrAdmin));
		try
		{
			using var module = new TestModule();
			// With no Connector assigned yet, the module answers false.
			Assert.False(module.UserHasRights(ModuleRights.mrVisitor));
			module.Connector = c;
			c.UserName = member;
			Assert.True(module.UserHasRights(ModuleRights.mrUser));
			Assert.False(module.UserHasRights(ModuleRights.mrLeader));
			Assert.False(module.UserHasRights(ModuleRights.mrNone));
			c.UserName = visitor;
			// The visitor is admin in parts but has nothing in companies, and the module asks only
			// for its own module.
			Assert.False(module.UserHasRights(ModuleRights.mrVisitor, showErrorMsg: false));
			c.UserName = admin;
			Assert.True(module.UserHasRights(ModuleRights.mrAdmin));
		}
		finally
		{
			DeleteUsers(c, admin, member, visitor);
		}
	}
}
