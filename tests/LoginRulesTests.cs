/*
 * Tests the rules behind registering and logging in. They cover the order in which the register
 * pop-up checks its fields, which addresses Utils.IsValidEmail accepts, how User.update stores a
 * login answer and fails partway, and which PlayerPrefs flags a refused signed call sets.
 */
using System;
using UnityEngine;
using Xunit;

public class LoginRulesTests
{
	[Fact]
	public void RegisterChecksNameThenPasswordThenEmailAndMarksOnlyTheFirst()
	{
		using (Host host = new Host())
		{
			host.Scene(LoginTests.MenuLoginScene);
			host.Run();
			host.Send("MenuLogin", "CreateAccount");
			host.Type("PopUpRegister/Anchor/Email", "no-at-sign");
			// With the name and password empty and a bad email, only the first failing rule is
			// shown and marked.
			host.Send("PopUpRegister", "OnSubmit");
			Assert.Equal("MenuLoginCreateAccountNameRule", host.Label("PopUpRegister/Anchor/Cue"));
			Assert.True(Marked("Name"));
			Assert.False(Marked("Password"));
			Assert.False(Marked("Email"));

			// A three-letter name is still refused, and five letters pass.
			host.Type("PopUpRegister/Anchor/Name", "Ann");
			host.Send("PopUpRegister", "OnSubmit");
			Assert.Equal("MenuLoginCreateAccountNameRule", host.Label("PopUpRegister/Anchor/Cue"));
			Assert.False(Marked("Password"));

			host.Type("PopUpRegister/Anchor/Name", "Annie");
			host.Send("PopUpRegister", "OnSubmit");
			Assert.Equal("MenuLoginCreateAccountPasswordRule", host.Label("PopUpRegister/Anchor/Cue"));
			Assert.True(Marked("Password"));
			Assert.False(Marked("Email"));

			// A one-letter password passes, so the email rule comes next, and no account is
			// created.
			host.Type("PopUpRegister/Anchor/Password", "x");
			host.Send("PopUpRegister", "OnSubmit");
			Assert.Equal("MenuLoginCreateAccountEmailRule", host.Label("PopUpRegister/Anchor/Cue"));
			Assert.True(Marked("Email"));
			Assert.DoesNotContain(host.server.Players, p => p.name == "Annie");
			Assert.Equal("", host.errors.ToString());
		}
	}

	[Fact]
	public void IsValidEmailAcceptsWhatItsPatternAllows()
	{
		Assert.True(Utils.IsValidEmail("maria@example.com"));
		Assert.True(Utils.IsValidEmail("first.last-2_x@mail.school.info"));
		// An address in brackets passes even without the closing bracket, and so does a numeric
		// last part. A one-letter last part, a six-letter last part, a plus sign and a leading
		// space are refused, and null throws.
		Assert.True(Utils.IsValidEmail("a@[10.0.0.1]"));
		Assert.True(Utils.IsValidEmail("a@[10.0.0.1"));
		Assert.True(Utils.IsValidEmail("a@host.123"));

		Assert.False(Utils.IsValidEmail("maria.example.com"));
		Assert.False(Utils.IsValidEmail("maria@example"));
		Assert.False(Utils.IsValidEmail("maria@example.c"));
		Assert.False(Utils.IsValidEmail("maria@example.museum"));
		Assert.False(Utils.IsValidEmail("ma ria@example.com"));
		Assert.False(Utils.IsValidEmail("maria+tag@example.com"));
		Assert.False(Utils.IsValidEmail(" maria@example.com"));
		Assert.Throws<ArgumentNullException>(() => Utils.IsValidEmail(null));
	}

	[Fact]
	public void UserUpdateStoresTheLoginAnswerAndThrowsOnAMissingUser()
	{
		using (Host host = new Host())
		{
			// id and uid come back as strings from the getters, while the other numbers stay ints.
			User.update("{\"auth_token\": \"t1\", \"user\": {\"id\": 42, \"uid\": \"100042\", \"name\": \"Zoe\", \"email\": \"zoe@example.com\","
				+ " \"color\": 3, \"mark\": 4, \"level\": 1, \"credit\": 250, \"powerups\": 6, \"provider\": \"facebook\","
				+ " \"reading\": 10, \"writing\": 20, \"listening\": 30, \"status\": \"active\"}}");
			Assert.Equal("t1", User.getAuthenticationToken());
			Assert.Equal("42", User.getID());
			Assert.Equal("100042", User.getFbID());
			Assert.Equal("Zoe", User.getName());
			Assert.Equal("zoe@example.com", User.getEmail());
			Assert.Equal(3, User.getAvatarColorSet());
			Assert.Equal(4, User.getAvatarMark());
			Assert.Equal(1, User.getLevel());
			Assert.Equal(250, User.getCredit());
			Assert.Equal(6, User.getPowerups());
			Assert.Equal("facebook", User.getProvider());
			Assert.Equal(new[] { 10, 20, 30 }, new[] { User.getReading(), User.getWriting(), User.getListening() });

			// The token is stored before the user object is read: after the throw, t2 is kept and
			// the earlier name is untouched. A numeric uid fails with InvalidCastException.
			Assert.ThrowsAny<Exception>(() => User.update("{\"auth_token\": \"t2\"}"));
			Assert.Equal("t2", User.getAuthenticationToken());
			Assert.Equal("Zoe", User.getName());
			Assert.ThrowsAny<InvalidCastException>(() => User.update("{\"auth_token\": \"t3\", \"user\": {\"id\": 1, \"uid\": 7}}"));
		}
	}

	[Fact]
	public void A401ToASignedCallMarksTheSessionLostButAWrongPasswordDoesNot()
	{
		using (Host host = new Host())
		{
			User.setEmail("maria@example.com");
			User.setPassword("wrong");
			// A wrong password at login is refused without setting ForceLogin, which reads 0
			// because the key is absent.
			Server.Login();
			host.Run();
			Assert.Equal(0, PlayerPrefs.GetInt("ForceLogin"));

			host.LogIn("maria@example.com", "secret");
			// A signed call with an unknown token reports the sign-in message, sets ForceLogin and
			// leaves FacebookForceLogin clear. FacebookForceLogin is set only once a Facebook
			// access token is present.
			User.setAuthenticationToken("forgotten");
			string error = null;
			Action<string> failed = e => error = e;
			Server.getTrophiesFailed += failed;
			Server.GetTrophies();
			host.Run();
			Server.getTrophiesFailed -= failed;
			Assert.Equal("You need to sign in first", error);
			Assert.Equal(1, PlayerPrefs.GetInt("ForceLogin"));
			Assert.Equal(0, PlayerPrefs.GetInt("FacebookForceLogin"));

			User.setFbAccessToken("fb-token");
			Server.GetTrophies();
			host.Run();
			Assert.Equal(1, PlayerPrefs.GetInt("FacebookForceLogin"));
		}
	}

	/// <summary>
	/// A field counts as marked when its Background sprite is red.
	/// </summary>
	static bool Marked(string field)
	{
		return GameObject.Find("PopUpRegister/Anchor/" + field + "/Background").GetComponent<UISprite>().color == Color.red;
	}
}
