/*
 * Drives the login, password and restore dialogs as a user would. Modal answers each modal window
 * in turn with the next step and records in Seen what appeared, and the tests compare that order
 * with the expected dialogs and messages. Each test creates its users with RightsTests.AddUser and
 * removes them, and the logins remembered in the settings, in finally.
 */
using DalreTec.Base;
using DalreTec.Main;
using Zentevik.Connector;
using Zentevik.Controls;

namespace DalreTec.Tests;

/// <summary>
/// Shares the WinForms collection, so these tests run one after another with the others that use
/// windows and the same registry.
/// </summary>
[Collection("WinForms")]
public class LoginTests
{
	/// <summary>Name und Passwort eintippen und „Anmelden“ klicken.</summary>
	private static Action<Form> LogIn(string user, string password) => form =>
	{
		Modal.Find<AcComboBox>(form, "UserNameBox").Text = user;
		Modal.Find<AcEdit>(form, "PasswordBox").Text = password;
		// YesButton is the dialog's login button.
		Modal.Click(form, "YesButton");
	};

	private static LoginDialog NewDialog(Connector c)
	{
		var dialog = new LoginDialog { SettingsFile = new SettingsFile(""), Connector = c };
		// ClearLogin empties what the dialog prefilled from earlier saved logins, so each step
		// starts from empty fields.
		dialog.ClearLogin();
		return dialog;
	}

	/// <summary>
	/// Reads one column of the user's row, null when the column is empty.
	/// </summary>
	private static object? Column(Connector c, string column, string user) => c.GetValue(column, "users", "user_name = " + Connector.VarToSql(user));

	[Fact]
	public void Login_needs_a_known_user_and_his_password_and_remembers_him()
	{
		using var c = TestDb.Open();
		string user = RightsTests.AddUser(c, ("password", PasswordCheck.Hash("geheim")));
		try
		{
			using LoginDialog dialog = NewDialog(c);
			// Five steps: an unknown name, Yes to its message, a wrong password, Yes to its
			// message, then the right password; Seen must show the dialog each time between the
			// messages.
			using var modal = new Modal(LogIn("niemand", "geheim"), Modal.Yes, LogIn(user, "falsch"), Modal.Yes, LogIn(user, "geheim"));
			Assert.Equal(DialogResult.Yes, dialog.Execute(""));
			Assert.Equal(new[] { nameof(LoginDialog), Res.Message.ThisUserNameDoesNot, nameof(LoginDialog), Res.Message.UserNameAndOrPassword, nameof(LoginDialog) },
				modal.Seen);
			Assert.Equal(user, dialog.UserName);

			var info = new UserInfo();
			var settings = new SettingsFile("");
			// A successful login remembers the user, but neither his password nor automatic login.
			Assert.True(settings.GetUserInfo(user, info) && info.RememberUser);
			Assert.False(info.StorePassword || info.AutoLogin || settings.AutoLogin);
			Assert.Contains(user, info.StoredUsers);
		}
		finally
		{
			RightsTests.DeleteUsers(c, user);
			new SettingsFile("").ClearUsers();
		}
	}

	[Fact]
	public void Choosing_a_remembered_user_after_one_with_a_saved_password_asks_for_his_password()
	{
		using var c = TestDb.Open();
		string user = RightsTests.AddUser(c, ("password", PasswordCheck.Hash("geheim")));
		try
		{
			// The first remembered user has a saved password, the test user does not.
			new SettingsFile("") { UserName = "rita", StoreUser = true, SavePassword = true }.Save(SettingsSaveMode.smLogin);
			new SettingsFile("") { UserName = user, StoreUser = true }.Save(SettingsSaveMode.smLogin);
			using LoginDialog dialog = NewDialog(c);
			using var modal = new Modal(form =>
			{
				Modal.Find<AcComboBox>(form, "UserNameBox").Text = "rita";
				// Picking the user with the saved password first must not leave that password in
				// place: the test user's wrong password is still refused.
				LogIn(user, "falsch")(form);
			}, Modal.Yes, LogIn(user, "geheim"));
			Assert.Equal(DialogResult.Yes, dialog.Execute(""));
			Assert.Equal(new[] { nameof(LoginDialog), Res.Message.UserNameAndOrPassword, nameof(LoginDialog) }, modal.Seen);
		}
		finally
		{
			RightsTests.DeleteUsers(c, user);
			new SettingsFile("").ClearUsers();
		}
	}

	[Fact]
	public void A_temporary_or_missing_password_must_be_replaced_before_the_login()
	{
		using var c = TestDb.Open();
		// One user has a regular and a temporary password, the other was inserted with no password
		// at all.
		string temporary = RightsTests.AddUser(c, ("password", PasswordCheck.Hash("alt")), ("temp_password", PasswordCheck.Hash("einmal")));
		string none = RightsTests.AddUser(c);
		try
		{
			// Each case gives the user, what is typed, and the question the dialog is expected to
			// ask.
			foreach (var (user, typed, question) in new[] { (temporary, "einmal", Res.Message.YouEnteredATemporaryPassword), (none, "?", Res.Message.YouHaveNotDefinedA) })
			{
				using LoginDialog dialog = NewDialog(c);
				// After the question is answered, the PasswordDialog gets a new password, its
				// success message is confirmed, and YesButton is clicked once more in the login
				// dialog that reappears.
				using var modal = new Modal(LogIn(user, typed), Modal.Yes,
					form =>
					{
						Modal.Find<AcEdit>(form, "NewPasswordBox").Text = "neu-" + user;
						Modal.Find<AcEdit>(form, "RepeatPasswordBox").Text = "neu-" + user;
						Modal.Click(form, "YesButton");
					},
					Modal.Yes, form => Modal.Click(form, "YesButton"));
				Assert.Equal(DialogResult.Yes, dialog.Execute(""));
				Assert.Equal(new[] { nameof(LoginDialog), question, nameof(PasswordDialog), Res.Term.PasswordChangedSuccessfully, nameof(LoginDialog) }, modal.Seen);
				// The new password is stored as a hash that PasswordCheck verifies, and the
				// temporary one is cleared.
				Assert.True(PasswordCheck.Verify("neu-" + user, (string)Column(c, "password", user)!));
				Assert.Null(Column(c, "temp_password", user));
			}
		}
		finally
		{
			RightsTests.DeleteUsers(c, temporary, none);
			new SettingsFile("").ClearUsers();
		}
	}

	[Fact]
	public void The_password_dialogs_refuse_what_they_cannot_use()
	{
		using var c = TestDb.Open();
		// Nullable, so that an assertion also fails if the step never ran.
		bool? mismatchAllowed = null;
		using (var dialog = new PasswordDialog { Connector = c })
		using (var modal = new Modal(form =>
		       {
			       Modal.Find<AcEdit>(form, "NewPasswordBox").Text = "eins";
			       Modal.Find<AcEdit>(form, "RepeatPasswordBox").Text = "zwei";
			       // With two different entries YesButton must be disabled.
			       mismatchAllowed = Modal.Find<AcButton>(form, "YesButton").Enabled;
			       Modal.Click(form, "CancelButton");
		       }))
		{
			Assert.Equal(DialogResult.Cancel, dialog.Execute("admin"));
			Assert.Equal(new[] { nameof(PasswordDialog) }, modal.Seen);
			Assert.False(mismatchAllowed);
		}

		using (var dialog = new RestoreDialog { Connector = c })
		using (var modal = new Modal(form =>
		       {
			       // An address that no user has brings its message, after which the dialog is
			       // cancelled.
			       Modal.Find<AcEdit>(form, "MailBox").Text = "niemand@example.org";
			       Modal.Click(form, "YesButton");
		       }, Modal.Yes, form => Modal.Click(form, "CancelButton")))
		{
			Assert.Equal(DialogResult.Cancel, dialog.ShowDialog());
			Assert.Equal(new[] { nameof(RestoreDialog), Res.Message.ThisMailAddressIsUnknown, nameof(RestoreDialog) }, modal.Seen);
		}
	}
}
