/*
 * Tests the avatar editor, the placement test, its result screen and the change-level pop-up
 * against a fresh Host server. Most tests log in as a seeded player, build a scene from prefab
 * text, drive it with messages and frames, and then check both sides: the client's User values,
 * labels, sprites and loaded level, and the player record the server holds. Failure paths swap in
 * a stale auth token so that the server refuses the call and the sign-in pop-up appears. Place
 * answers the questions that the challengeData object holds after the placement scene has run.
 */
using System;
using System.Linq;
using System.Text.Json.Nodes;
using GameServer;
using UnityEngine;
using Xunit;

public class LevelTests
{
	/// <summary>
	/// The @ references wire MenuAvatar to the Avatar, Marks and Colors objects. page1X and page2X
	/// are the x positions that Marks is checked against after each toggle of the mark page. Mark5
	/// and Color3 are the choices the test makes.
	/// </summary>
	const string AvatarScene = @"
Panel
  MenuAvatar
    + MenuAvatar avatar=@Avatar marksGroup=@Marks colorsGroup=@Colors page1X=0 page2X=-600
  Avatar
    + Avatar
    1_shadow_back
      + UISprite
    2_shadow_floor
      + UISprite
    4_base
      + UISprite
    5_mark
      + UISprite
  Marks
    Mark5
      icon
        + UISprite spriteName=""avatar_icon_5""
  Colors
    Color3
      + MenuAvatarColorButton colorSetIndex=3
  MarkPage
    icon
    iconBG
";

	[Fact]
	public void AvatarEditorRandomisesThenSavesTheChosenAvatar()
	{
		using (Host host = new Host())
		{
			host.LogIn("newbie@example.com", "secret");
			PlayerPrefs.SetString("AvatarNextScene", "MenuHome");
			host.Scene(AvatarScene);
			host.Run();
			// Building the editor randomises the avatar, so the test only checks that mark and
			// colour set land in 0..7 inclusive.
			Assert.InRange(User.getAvatarMark(), 0, 7);
			Assert.InRange(User.getAvatarColorSet(), 0, 7);

			host.Send("MenuAvatar", "changeMark", GameObject.Find("Marks/Mark5"));
			host.Send("MenuAvatar", "changeColor", GameObject.Find("Colors/Color3"));
			// The sprite checks run only after one more frame.
			Engine.RunFrames(1);
			Assert.Equal("avatar_layer_4_5", ChallengeTests.Sprite("Avatar/5_mark").spriteName);
			Assert.Equal(Utils.getAvatarColorSet(3).primaryColor, ChallengeTests.Sprite("Avatar/4_base").color);

			host.Send("MenuAvatar", "toggleMarkPage", GameObject.Find("MarkPage"));
			// Eleven frames let the page slide finish: Marks ends at page2X (-600), and the page
			// icon is turned 180 degrees about y, to one decimal place.
			Engine.RunFrames(11);
			Assert.Equal(-600f, GameObject.Find("Marks").transform.localPosition.x);
			Assert.Equal(180f, GameObject.Find("MarkPage/icon").transform.localRotation.eulerAngles.y, 1);
			// A second toggle slides back to page1X (0).
			host.Send("MenuAvatar", "toggleMarkPage", GameObject.Find("MarkPage"));
			Engine.RunFrames(11);
			Assert.Equal(0f, GameObject.Find("Marks").transform.localPosition.x);

			// The real token is kept aside so that the save can first fail with "stale" and then
			// succeed. The failed save loads no scene, so loadedLevelName stays empty.
			string token = User.getAuthenticationToken();
			User.setAuthenticationToken("stale");
			host.Send("MenuAvatar", "onSubmit");
			Assert.Equal("You need to sign in first", host.PopUpText());
			Assert.Equal("", Application.loadedLevelName);
			host.Send("PopUpYesNo", "OnOk");

			User.setAuthenticationToken(token);
			host.Send("MenuAvatar", "onSubmit");
			Player newbie = host.server.Players.Single(p => p.name == "Newbie");
			// The mark and colour chosen above reach the server, while level and status keep their
			// seeded values.
			Assert.Equal((5, 3, 99, "active"), (newbie.mark, newbie.color, newbie.level, newbie.status));
			Assert.Equal("MenuHome", Application.loadedLevelName);
			// A successful save loads the scene named in AvatarNextScene and removes that key.
			Assert.False(PlayerPrefs.HasKey("AvatarNextScene"));
			Assert.Equal("", host.errors.ToString());
		}
	}

	[Fact]
	public void PlacementTestShowsShuffledQuestionsAndSendsTheLevel()
	{
		using (Host host = new Host())
		{
			host.LogIn("newbie@example.com", "secret");
			host.Scene(LevelTestScene);
			host.Run();
			Assert.Equal("She ___ a student.", host.Label("Question"));
			// The options are shuffled, so the labels are sorted ordinally before they are
			// compared.
			Assert.Equal(new[] { "am", "are", "be", "is" }, Enumerable.Range(0, 4).Select(i => host.Label("Options/L" + i)).OrderBy(s => s, StringComparer.Ordinal));

			// Answering all six level-0 and all five level-1 questions right leaves the player at
			// level 2.
			Assert.Equal(2, Place(host, 6, 5, 1));
			Assert.Equal("MenuLevelTestResult", Application.loadedLevelName);
			Assert.Equal("", host.errors.ToString());
		}
	}

	[Fact]
	public void PlacementTestWithoutQuestionsLeadsBackToLogin()
	{
		using (Host host = new Host())
		{
			host.LogIn("newbie@example.com", "secret");
			// With a stale token no questions can be fetched, and OK on the sign-in pop-up leads
			// to MenuLogin.
			User.setAuthenticationToken("stale");
			host.Scene(LevelTestScene);
			host.Run();
			Assert.Equal("You need to sign in first", host.PopUpText());
			host.Send("PopUpYesNo", "OnOk");
			Assert.Equal("MenuLogin", Application.loadedLevelName);
			Assert.Equal("", host.errors.ToString());
		}
		// A new Host resets the engine and prefs and starts a new server, here from a seed with no
		// placement questions. The player's level stays 99.
		using (Host host = new Host(seed => seed["level_test_questions"] = new JsonArray()))
		{
			host.LogIn("newbie@example.com", "secret");
			host.Scene(LevelTestScene);
			host.Run();
			Assert.Equal("ChallengeQuestionsNotFound", host.PopUpText());
			Assert.Equal(99, host.server.Players.Find(p => p.name == "Newbie").level);
			host.Send("PopUpYesNo", "OnOk");
			Assert.Equal("MenuLogin", Application.loadedLevelName);
		}
	}

	// The seed has six level-0 and five level-1 questions: under 6 right at level 0 gives LEVELS[1],
	// else under 5 at level 1 gives LEVELS[2] (all right, LEVELS[3], is the test above).
	[Theory]
	[InlineData(5, 5, 0)]
	[InlineData(6, 4, 1)]
	public void PlacementLevelThresholds(int rightAtLevel0, int rightAtLevel1, int level)
	{
		// Example (5, 5, 0): one of the six level-0 answers is wrong, so level 0 results. Example
		// (6, 4, 1): level 0 is all right and one level-1 answer is wrong, so level 1 results. The
		// client's User level must match the server's.
		using (Host host = new Host())
		{
			host.LogIn("newbie@example.com", "secret");
			host.Scene(LevelTestScene);
			host.Run();
			Assert.Equal(level, Place(host, rightAtLevel0, rightAtLevel1, 1));
			Assert.Equal(level, User.getLevel());
		}
	}

	[Fact]
	public void PlacementResultShowsTheLevelAndGoesHome()
	{
		using (Host host = new Host())
		{
			// No login is needed here: the result screen reads only User's level, which gives the
			// label text and the badge sprite name.
			User.setLevel(1);
			host.Scene(@"
Panel
  MenuLevelTestResult
    + MenuLevelTestResult levelLabel=@Level badgeSprite=@Badge
  Level
    + UILabel
  Badge
    + UISprite
");
			Assert.Equal("MenuLevel1", host.Label("Level"));
			Assert.Equal("level_badge_1_big", ChallengeTests.Sprite("Badge").spriteName);
			host.Send("MenuLevelTestResult", "GoHome");
			Assert.Equal("MenuHome", Application.loadedLevelName);
			Assert.Equal("", host.errors.ToString());
		}
	}

	[Fact]
	public void ChangeLevelPopUpSavesTheLevelOrRestoresIt()
	{
		using (Host host = new Host())
		{
			host.LogIn("maria@example.com", "secret");
			host.Scene("Panel");
			// The listener receives onLevelChanged and records the new level.
			LevelListener listener = new GameObject("Listener").AddComponent<LevelListener>();
			Utils.showChangeLevelPopUp(listener.gameObject);
			host.Run();
			// Before any choice, Level2's button is off and Level3's is on. setLevel3 then stores
			// 2 both on server player id 1 and in the listener.
			Assert.False(GameObject.Find("PopUpChangeLevel/Level2").collider.enabled);
			Assert.True(GameObject.Find("PopUpChangeLevel/Level3").collider.enabled);
			host.Send("PopUpChangeLevel", "setLevel3");
			Assert.Equal(2, host.server.Players.Single(p => p.id == 1).level);
			Assert.Equal(2, listener.level);
			Assert.False(host.Exists("PopUpChangeLevel"));

			Utils.showChangeLevelPopUp(listener.gameObject);
			// With a stale token the change fails. After OK, the level stays 2 on both sides, the
			// listener hears nothing new, and the pop-up is gone.
			User.setAuthenticationToken("stale");
			host.Send("PopUpChangeLevel", "setLevel1");
			Assert.Equal("You need to sign in first", host.PopUpText());
			host.Send("PopUpYesNo", "OnOk");
			Assert.Equal(2, User.getLevel());
			Assert.Equal(2, listener.level);
			Assert.False(host.Exists("PopUpChangeLevel"));
			Assert.Equal("", host.errors.ToString());
		}
	}

	/// <summary>
	/// Built when the type initialises. The string wires four option labels and twelve circles, c0
	/// to c11, into MenuLevelTest.
	/// </summary>
	static readonly string LevelTestScene = @"
Panel
  MenuLevelTest
    + MenuLevelTest TextQuestion=@Question optionsRoot=@Options optionLabels=[@Options/L0, @Options/L1, @Options/L2, @Options/L3] circles=["
		+ string.Join(", ", Enumerable.Range(0, 12).Select(i => "@Circles/c" + i)) + @"]
  Question
    + UILabel
  Circles" + ChallengeTests.Lines(12, "c{0}", "+ UISprite") + ChallengeTests.Options;

	/// <summary>Answers each question, right while that level still has right answers to give, and
	/// returns the level the server then holds.</summary>
	static int Place(Host host, params int[] rightPerLevel)
	{
		// The loop iterates a copy of the question list taken before any answer is sent.
		foreach (ChallengeQuestion q in GameObject.Find("challengeData").GetComponent<ChallengeData>().Questions.ToArray())
		{
			// The post-decrement uses one right answer from the question's level per question. For
			// example, {5, 5, 1} answers the first five level-0 questions right and the sixth
			// wrong. A level past the array's end throws.
			bool right = rightPerLevel[q.Level]-- > 0;
			// Options[0] is treated as the correct answer. The chosen slot is the first label that
			// matches it when answering right, or differs from it when answering wrong.
			int i = Enumerable.Range(0, 4).First(n => (host.Label("Options/L" + n) == q.Options[0]) == right);
			host.Send("MenuLevelTest", "OnOptionClicked", GameObject.Find("Options/OptionsBackgrounds/opt" + i));
			// Twenty-one frames pass after each click before the next question is answered.
			Engine.RunFrames(21);
		}
		// A final run lets the result reach the server before its level is read.
		host.Run();
		return host.server.Players.Single(p => p.name == "Newbie").level;
	}
}

/// <summary>
/// A value of -1 means onLevelChanged has not been received.
/// </summary>
public class LevelListener : MonoBehaviour
{
	public int level = -1;

	void onLevelChanged(int newLevel)
	{
		level = newLevel;
	}
}
