/*
 * Tests the login menu flows end to end: registering, logging in by email or name, a forgotten
 * password, Facebook login, lost-session warnings, leaving with Escape, the level choice menu and
 * the 100-coins pop-up. Each test opens pop-ups through MenuLogin, types into their Anchor fields,
 * submits, and then checks the server's players, the pop-up text and the loaded level.
 */
using UnityEngine;
using Xunit;

public class LoginTests
{
	/// <summary>
	/// Also used by LoginRulesTests.
	/// </summary>
	public const string MenuLoginScene = @"
Panel
  MenuLogin
    + MenuLogin AccountFlipper=@AccountFlipper
  AccountFlipper
    + FlipOnY
";

	[Fact]
	public void RegisterCreatesTheAccountAndItsOkLogsIn()
	{
		using (Host host = new Host())
		{
			host.Scene(MenuLoginScene);
			host.Run();
			host.Send("MenuLogin", "CreateAccount");
			host.Type("PopUpRegister/Anchor/Name", "newcomer");
			host.Type("PopUpRegister/Anchor/Password", "x");
			host.Type("PopUpRegister/Anchor/Email", "newcomer@example.com");
			// A successful register closes its pop-up and shows the OK pop-up. OK then leads to
			// MenuAvatar.
			host.Send("PopUpRegister", "OnSubmit");

			Assert.Contains(host.server.Players, p => p.name == "newcomer" && p.email == "newcomer@example.com");
			Assert.False(host.Exists("PopUpRegister"));
			Assert.Equal("PopUpRegistrationOK", host.PopUpText());
			host.Send("PopUpYesNo", "OnOk");
			Assert.Equal("MenuAvatar", Application.loadedLevelName);

			// The one-letter password that registering took also logs in.
			host.Scene(MenuLoginScene);
			host.Run();
			host.Send("MenuLogin", "LoginAccount");
			LogInThroughPopUp(host, "newcomer", "x");
			Assert.False(host.Exists("PopUpLogin"));
			Assert.Equal("", host.errors.ToString());
		}
	}

	[Fact]
	public void LoginAccountShowsTheServersErrorThenRoutesNewAndReturningPlayers()
	{
		using (Host host = new Host())
		{
			host.Scene(MenuLoginScene);
			host.Run();
			host.Send("MenuLogin", "LoginAccount");
			LogInThroughPopUp(host, "maria@example.com", "wrong");
			Assert.Equal("Invalid e-mail or password", host.PopUpText());
			// While the error pop-up is open, the login anchor is moved to x 30000. OK brings it
			// back to 0.
			Assert.Equal(30000f, GameObject.Find("PopUpLogin/Anchor").transform.localPosition.x);
			host.Send("PopUpYesNo", "OnOk");
			Assert.Equal(0f, GameObject.Find("PopUpLogin/Anchor").transform.localPosition.x);

			// A player who is still new goes to MenuAvatar, with MenuHome saved as the scene to
			// follow.
			LogInThroughPopUp(host, "newbie@example.com", "secret");
			Assert.False(host.Exists("PopUpLogin"));
			Assert.Equal("MenuAvatar", Application.loadedLevelName);
			Assert.Equal("MenuHome", PlayerPrefs.GetString("AvatarNextScene"));

			host.Scene(MenuLoginScene);
			host.Run();
			host.Send("MenuLogin", "LoginAccount");
			// A returning player can log in by name instead of email and goes straight to
			// MenuHome.
			LogInThroughPopUp(host, "Maria", "secret");
			Assert.Equal("MenuHome", Application.loadedLevelName);
			Assert.Equal("1", User.getID());
			Assert.Equal("", host.errors.ToString());
		}
	}

	[Fact]
	public void ForgotPasswordChecksTheNameThenSendsTheReset()
	{
		using (Host host = new Host())
		{
			host.Scene(MenuLoginScene);
			host.Run();
			host.Send("MenuLogin", "LoginAccount");
			host.Type("PopUpLogin/Anchor/Name", "Ana");
			host.Send("PopUpLogin", "OnForgotPassword");
			// A name that breaks the name rule is refused in a pop-up, and the login pop-up stays
			// open.
			Assert.Equal("MenuLoginCreateAccountNameRule", host.PopUpText());
			host.Send("PopUpYesNo", "OnOk");
			Assert.True(host.Exists("PopUpLogin"));

			// Surrounding spaces and capital letters do not stop the reset. After OK, the login
			// pop-up closes.
			host.Type("PopUpLogin/Anchor/Name", " Maria@Example.com ");
			host.Send("PopUpLogin", "OnForgotPassword");
			Assert.Equal("PopUpLoginForgotPassSuccess", host.PopUpText());
			host.Send("PopUpYesNo", "OnOk");
			Assert.False(host.Exists("PopUpLogin"));
			Assert.Equal("", host.errors.ToString());
		}
	}

	[Fact]
	public void LoginFacebookStoresTheTokenAndLogsInAsANewPlayer()
	{
		using (Host host = new Host())
		{
			host.Scene(MenuLoginScene);
			host.Run();
			host.Send("MenuLogin", "LoginFacebook");

			// The token the Facebook login produced is stored in User and sent to the server,
			// which creates a Facebook player.
			string token = Prime31.FacebookCombo.getAccessToken();
			Assert.Equal(token, User.getFbAccessToken());
			Assert.Contains(host.server.Players, p => p.fb_token == token && p.provider == "facebook");
			Assert.False(string.IsNullOrEmpty(User.getAuthenticationToken()));
			Assert.Equal("MenuAvatar", Application.loadedLevelName);
			Assert.Equal("", host.errors.ToString());
		}
	}

	[Fact]
	public void MenuLoginWarnsOfALostSessionOnceAndEscapeAsksToExit()
	{
		using (Host host = new Host())
		{
			PlayerPrefs.SetInt("ForceLogin", 1);
			host.Scene(MenuLoginScene);
			host.Run();
			// The ForceLogin flag shows the warning once. After a reload no pop-up appears, and
			// with both flags set the Facebook variant appears instead.
			Assert.Equal("PopUpSessionFailed", host.PopUpText());
			host.Send("PopUpYesNo", "OnOk");

			Reload(host);
			Assert.Null(host.PopUpText());

			PlayerPrefs.SetInt("FacebookForceLogin", 1);
			PlayerPrefs.SetInt("ForceLogin", 1);
			Reload(host);
			Assert.Equal("PopUpFacebookSessionFailed", host.PopUpText());
			host.Send("PopUpYesNo", "OnOk");

			// Escape only asks. The quit request is made after OK.
			Engine.PressKey(KeyCode.Escape);
			host.Run();
			Assert.Equal("ConfirmExit", host.PopUpText());
			Assert.False(Application.quitRequested);
			host.Send("PopUpYesNo", "OnOk");
			Assert.True(Application.quitRequested);
			Assert.Equal("", host.errors.ToString());
		}
	}

	[Fact]
	public void LevelChoiceSavesTheLevelOrGoesBackToLogin()
	{
		const string scene = "Panel\n  MenuLevel\n    + MenuLevel\n";
		using (Host host = new Host())
		{
			host.LogIn("newbie@example.com", "secret");
			host.Scene(scene);
			host.Run();
			host.Send("MenuLevel", "Level2");
			Assert.Equal("MenuHome", Application.loadedLevelName);
			// Level2 stores UserData.LEVELS[2] on the server and in User.
			Assert.Equal(UserData.LEVELS[2], host.server.Players.Find(p => p.name == "Newbie").level);
			Assert.Equal(UserData.LEVELS[2], User.getLevel());

			host.Scene(scene);
			host.Run();
			host.Send("MenuLevel", "LevelTest");
			Assert.Equal("MenuLevelTest", Application.loadedLevelName);

			host.Scene(scene);
			host.Run();
			// With an expired token, choosing a level sends the player to MenuLogin, clears the
			// level to -1 and leaves the server's value as it was.
			User.setAuthenticationToken("expired");
			host.Send("MenuLevel", "Level3");
			Assert.Equal("MenuLogin", Application.loadedLevelName);
			Assert.Equal(-1, User.getLevel());
			Assert.Equal(UserData.LEVELS[2], host.server.Players.Find(p => p.name == "Newbie").level);
			Assert.Equal("", host.errors.ToString());
		}
	}

	[Fact]
	public void HundredCoinsOkTellsTheListenerAndMenuLoginGoesOn()
	{
		using (Host host = new Host())
		{
			host.LogIn("maria@example.com", "secret");
			host.Scene(MenuLoginScene);
			host.Run();
			// MenuLogin is passed as the pop-up's listener. The pop-up is created under Panel, and
			// its OK lets MenuLogin carry on to MenuHome for the logged-in player.
			Utils.showPopUp100Coins(GameObject.Find("MenuLogin"), "100pointsEarned");
			Assert.True(host.Exists("Panel/PopUp100coins"));
			host.Send("PopUp100coins", "OnOk");
			Assert.False(host.Exists("PopUp100coins"));
			Assert.Equal("MenuHome", Application.loadedLevelName);
			Assert.Equal("", host.errors.ToString());
		}
	}

	static void LogInThroughPopUp(Host host, string name, string password)
	{
		host.Type("PopUpLogin/Anchor/Name", name);
		host.Type("PopUpLogin/Anchor/Password", password);
		host.Send("PopUpLogin", "OnSubmit");
	}

	/// <summary>
	/// The scene is loaded and then rebuilt, so MenuLogin starts again and reads the session flags
	/// anew.
	/// </summary>
	static void Reload(Host host)
	{
		Application.LoadLevel("MenuLogin");
		host.Run();
		host.Scene(MenuLoginScene);
		host.Run();
	}
}
