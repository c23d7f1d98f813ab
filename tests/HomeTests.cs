/*
 * Runs the home menu scene through Host after a login. It checks the championship countdown, the
 * tournament buttons laid out in the Grid, flipping, quitting, navigation to other levels, and how
 * an expired token is handled. Further tests send tournament JSON straight to
 * getTournamentsSuccess and check the sorting into four buckets. Others check the championship end
 * pop-up's counts and fill animation, and the pro championship pop-up shown on start. Grid gathers
 * one component type from the grid's direct children, and Tournament builds one JSON tournament in
 * which user id 8 is the logged-in player.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class HomeTests
{
	/// <summary>
	/// The two tutorial objects start inactive; the tests then check through Exists which of them
	/// the home menu shows.
	/// </summary>
	const string HomeScene = @"
Panel
  MenuHome
    + MenuHome buttonsGrid=@Grid homeTop=@Top TutorialHomeNewGame=@TutorialNewGame TutorialHomeChampionships=@TutorialChampionships
  Grid
    + UIGrid
    NewGame
  Top
    + HomeTop countdownLabel=@Top/Countdown promotionLabel=@Top/Promotion
    Countdown
      + UILabel
    Promotion
      + UILabel
  TutorialNewGame inactive
    + TutorialScreen
  TutorialChampionships inactive
    + TutorialScreen
";

	[Fact]
	public void HomeShowsChampionshipAcademicChallengesAndTournaments()
	{
		using (Host host = new Host())
		{
			host.LogIn("maria@example.com", "secret");
			host.Scene(HomeScene);
			host.Run();

			// The countdown may read exactly five days or up to ten minutes less, so a little time
			// passing before the check still matches.
			Assert.Matches(@"^(5d 00:00:00|4d 23:5\d:\d\d)$", host.Label("Top/Countdown"));
			Assert.Equal("Top of the week wins a prize", host.Label("Top/Promotion"));
			Assert.Equal("7", host.Label("PopUpChampionshipEnd/Won"));
			Assert.Equal("11", host.Label("PopUpChampionshipEnd/Total"));
			// Class buttons and tournament buttons share the Grid, and Grid<T> separates them by
			// component type.
			Assert.Equal(new[] { "Irregular verbs", "Phrasal verbs" }, Grid<TournamentClassFlipButton>().Select(b => b.title.text));
			List<TournamentFlipButton> buttons = Grid<TournamentFlipButton>();
			Assert.Equal(new[] { "Peter", "Lucia", "John", "Olga" }, buttons.Select(b => b.theirName.text));
			Assert.Equal("Maria", buttons[0].myName.text);
			// The third button shows both marks of its last challenges, while the first shows
			// none.
			Assert.Equal(new[] { "Won", "Lost" }, buttons[2].lastChallengeMarks.Select(m => m.text));
			Assert.True(buttons[2].lastChallengeMarks.All(m => m.gameObject.activeSelf));
			Assert.DoesNotContain(buttons[0].lastChallengeMarks, m => m.gameObject.activeSelf);
			Assert.True(host.Exists("TutorialNewGame"));

			// OnFlip keeps one button open
			Click(host, buttons[0].gameObject, "OnClick");
			Click(host, buttons[1].gameObject, "OnClick");
			Engine.RunFrames(10);
			// Euler angles are checked to one decimal place: the first button has flipped back and
			// only the second stays turned.
			Assert.Equal(0f, buttons[0].transform.localRotation.eulerAngles.y, 1);
			Assert.Equal(180f, buttons[1].transform.localRotation.eulerAngles.y, 1);

			host.Send("MenuHome", "RefreshTournamentsList");
			// A refresh rebuilds the list without duplicating it, so the counts stay at 4 and 2.
			Assert.Equal(4, Grid<TournamentFlipButton>().Count);
			Assert.Equal(2, Grid<TournamentClassFlipButton>().Count);

			Engine.PressKey(KeyCode.Escape);
			host.Run();
			Assert.Equal("ConfirmExit", host.PopUpText());
			host.Send("PopUpYesNo", "OnOk");
			// Application.quitRequested records the quit request so the test can check it.
			Assert.True(Application.quitRequested);

			host.Send("TutorialNewGame", "OnClose");
			Assert.Equal("MenuNewChallenge", Application.loadedLevelName);

			// Each method loads another level, so the home scene is rebuilt before each one.
			// ShowProfile also leaves a userData object whose first element is this player, with
			// UserID "1".
			foreach ((string method, string level) in new[] { ("ShowProfile", "MenuUserProfile"), ("ShowRanking", "MenuRanking"), ("ShowShop", "MenuUserTrophies"), ("ShowSettings", "MenuConfig") })
			{
				host.Scene(HomeScene);
				host.Run();
				host.Send("MenuHome", method);
				Assert.Equal(level, Application.loadedLevelName);
				if (method == "ShowProfile")
				{
					Assert.Equal("1", GameObject.Find("userData").GetComponent<UserDataList>().elements[0].UserID);
				}
			}
			Assert.Equal("", host.errors.ToString());

			User.setAuthenticationToken("expired");
			// An expired token makes the tournament request fail and shows the sign-in pop-up.
			host.Scene(HomeScene);
			host.Run();
			Assert.Equal("You need to sign in first", host.PopUpText());
			// With no buttons yet, a refresh still asks again.
			host.LogIn("maria@example.com", "secret");
			host.Send("MenuHome", "RefreshTournamentsList");
			Assert.Equal(4, Grid<TournamentFlipButton>().Count);
		}
	}

	[Fact]
	public void HomeSortsActiveTournamentsIntoFourBuckets()
	{
		using (Host host = new Host())
		{
			host.LogIn("newbie@example.com", "secret");
			host.Scene(HomeScene);
			host.Run();
			// The rival's name is the expected bucket: 1 my turn, 2 their turn, 3 not lose, 4 revenge.
			string json = "[" + string.Join(",",
				Tournament(0, false, true, "b2a"), Tournament(0, false, false, "b4a"),
				Tournament(1, true, true, "b3a"), Tournament(1, false, true, "b4b"), Tournament(1, false, false, "b1a"), Tournament(5, false, false, "b2b"),
				Tournament(2, false, true, "b4c"), Tournament(2, false, false, "b2c"),
				Tournament(3, false, true, "b2d"), Tournament(3, true, false, "b3b"), Tournament(3, false, false, "b4d"),
				Tournament(1, false, true, "hidden", "inactive"), Tournament(1, false, true, "over", "finished")) + "]";
			host.Send("MenuHome", "getTournamentsSuccess", json);

			List<TournamentFlipButton> buttons = Grid<TournamentFlipButton>();
			string[] names = buttons.Select(b => b.theirName.text).ToArray();
			// Buttons are ordered by bucket and, within a bucket, in JSON order, which here is
			// also name order.
			Assert.Equal(new[] { "b1a", "b2a", "b2b", "b2c", "b2d", "b3a", "b3b", "b4a", "b4b", "b4c", "b4d" }, names);
			foreach (TournamentFlipButton b in buttons)
			{
				// For "b3a" this gives 3, so states[2] must be the only active state.
				int bucket = b.theirName.text[1] - '0';
				Assert.True(b.states[bucket - 1].activeSelf && b.states.Count(s => s.activeSelf) == 1, b.theirName.text);
			}
			// Only the eleven active tournaments count, not the inactive or finished ones.
			Assert.Equal(11, Utils.activeTournaments);
			Assert.True(Utils.isInHiddenTournament("hidden"));
			Assert.True(Utils.isInTournament("b3b"));
			Assert.False(Utils.isInTournament("over"));
			Assert.Equal("", host.errors.ToString());
		}
	}

	[Fact]
	public void ChampionshipEndPopUpCountsAndFillsTheCircle()
	{
		using (Host host = new Host())
		{
			host.Scene("Panel");
			// Won 6 and lost 3 with 1 more give a total of 10. The circle starts empty, is partly
			// filled after 34 frames and ends at 6 / 10 = 0.6 after 54.
			Utils.showEndChampionshipPopUp(6, 3, 1);
			host.Run();
			Assert.Equal("6", host.Label("PopUpChampionshipEnd/Won"));
			Assert.Equal("3", host.Label("PopUpChampionshipEnd/Lost"));
			Assert.Equal("10", host.Label("PopUpChampionshipEnd/Total"));
			UISprite circle = GameObject.Find("PopUpChampionshipEnd/Circle").GetComponent<UISprite>();
			Assert.Equal(0f, circle.fillAmount);
			Engine.RunFrames(34);
			Assert.InRange(circle.fillAmount, 0.01f, 0.59f);
			Engine.RunFrames(20);
			Assert.Equal(0.6f, circle.fillAmount, 3);
			host.Send("PopUpChampionshipEnd", "Close");
			Assert.False(host.Exists("PopUpChampionshipEnd"));
			Assert.Equal("", host.errors.ToString());
		}
	}

	[Fact]
	public void ProChampionshipPopUpCountsDownOpensTheWebAndTellsHome()
	{
		using (Host host = new Host())
		{
			host.LogIn("newbie@example.com", "secret");
			// With the new-game tutorial already seen and the promo flag set, home opens the pro
			// championship pop-up first. The championships tutorial appears only once that pop-up
			// is closed.
			PlayerPrefs.SetInt("TutorialHomeNewGame", 1);
			PlayerPrefs.SetInt("ShowInterSitial", 1);
			User.SetIsPromoChampionship(true);
			string banner = Environment.GetEnvironmentVariable("GAME_SERVER_URL") + "banner.png";
			User.SetLastProChampionshipInfo(new Dictionary<string, string> { { "description", "Spring cup" }, { "prize", "A trip" }, { "bannerURL", banner }, { "webURL", "http://127.0.0.1/cup" } });
			host.Scene(HomeScene);
			host.Run();

			Assert.Equal("Spring cup", host.Label("PopUpProChampionshipInfo/Description"));
			Assert.Equal("A trip", host.Label("PopUpProChampionshipInfo/Prize"));
			Assert.Equal("5", host.Label("PopUpProChampionshipInfo/Countdown"));
			Assert.False(host.Exists("PopUpProChampionshipInfo/CloseCross"));
			WebImageDisplay image = GameObject.Find("PopUpProChampionshipInfo/Banner").GetComponent<WebImageDisplay>();
			Assert.Equal(banner, image.imageUrl);
			// Right after Run, the banner still shows the texture named silhouette.
			Assert.Equal("silhouette", image.uiTexture.material.mainTexture.name);
			Assert.False(host.Exists("TutorialChampionships"));

			Engine.RunFrames(100);
			// After 100 frames the countdown label is gone and the close cross takes its place.
			Assert.False(host.Exists("PopUpProChampionshipInfo/Countdown"));
			Assert.True(host.Exists("PopUpProChampionshipInfo/CloseCross"));
			host.Send("PopUpProChampionshipInfo", "ShowWeb");
			// Application.openedURLs records the URLs that were opened so the test can check them.
			Assert.Contains("http://127.0.0.1/cup", Application.openedURLs);
			host.Send("PopUpProChampionshipInfo", "Close");
			Assert.False(host.Exists("PopUpProChampionshipInfo"));
			Assert.True(host.Exists("TutorialChampionships"));
			Assert.Equal("", host.errors.ToString());
		}
	}

	/// <summary>
	/// Collects only the grid's direct children, in child order, skipping any without a T.
	/// </summary>
	static List<T> Grid<T>() where T : Component
	{
		Transform grid = GameObject.Find("Grid").transform;
		List<T> found = new List<T>();
		for (int i = 0; i < grid.childCount; i++)
		{
			T c = grid.GetChild(i).GetComponent<T>();
			if (c != null)
			{
				found.Add(c);
			}
		}
		return found;
	}

	static void Click(Host host, GameObject target, string method)
	{
		target.SendMessage(method, SendMessageOptions.RequireReceiver);
		host.Run();
	}

	static string Tournament(int movements, bool pokeable, bool mine, string rival, string status = "active")
	{
		string me = "{\"id\":8,\"uid\":\"\",\"name\":\"Newbie\",\"level\":0,\"mark\":0,\"color\":0,\"provider\":\"email\",\"won_games\":0}";
		// Replace("8", "99") changes only the id, because the id holds the only 8 in that string.
		// For mine, the player owns the tournament (tournament_owner 8) and the rival is joined;
		// otherwise the roles swap.
		string other = me.Replace("8", "99").Replace("Newbie", rival);
		return "{\"status\":\"" + status + "\",\"tournament_owner\":" + (mine ? 8 : 99) + ",\"movements_count\":" + movements + ",\"pokeable\":" + (pokeable ? "true" : "false")
			+ ",\"has_messages\":false,\"last_challenges\":[],\"owner\":" + (mine ? me : other) + ",\"joined\":" + (mine ? other : me) + "}";
	}
}
