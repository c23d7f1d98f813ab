/*
 * Tests how rivals are chosen: the new-challenge menu and its tournament cap, searching users by
 * name, the paged friends list and the start-challenge pop-up. Every path that picks a rival
 * leaves it as element 0 of the userData object's UserDataList, which Rival reads. Utils'
 * tournament counters and Facebook.friends are static and not reset by Host, so each test sets
 * them as it needs.
 */
using System.Collections.Generic;
using System.Linq;
using Prime31;
using UnityEngine;
using Xunit;

public class RivalTests
{
	/// <summary>
	/// Grid/Class is the academic element, which MenuNewChallenge keeps only for some players.
	/// </summary>
	const string NewChallengeScene = @"
Panel
  MenuNewChallenge
    + MenuNewChallenge expandableGrid=@Grid academicElements=[@Grid/Class]
  Grid
    + UIGrid
    + ExpandGridToFit
    Class
";

	/// <summary>
	/// PER_PAGE is replaced before use, which sets how many contacts each page loads.
	/// </summary>
	const string FriendsScene = @"
Panel
  MenuFriendsList
    + MenuFriendsList buttonsGrid=@Scroll/Grid subtitle=@Subtitle friendsPerPage=PER_PAGE
  Subtitle
    + UILabel
  Scroll
    + UIDraggablePanel
    + SpringPanel
    Grid
      + UIGrid
      Invite
";

	[Fact]
	public void NewChallengeMenuCapsTournamentsAndStartsEachKindOfChallenge()
	{
		using (Host host = new Host())
		{
			// Active tournaments that reach the cap of 25 block a new challenge. At 0, the next
			// refusal is the missing Facebook account.
			Utils.maxActiveTournamentsForPremium = 25;
			host.LogIn("anna@example.com", "secret");
			host.Scene(NewChallengeScene);
			host.Run();
			Assert.False(host.Exists("Grid/Class"));

			Utils.activeTournaments = 25;
			host.Send("MenuNewChallenge", "Friends");
			Assert.Equal("PopUpMaxTournamentsPremiumText", host.PopUpText());
			host.Send("PopUpYesNo", "OnOk");
			Utils.activeTournaments = 0;
			host.Send("MenuNewChallenge", "Facebook");
			Assert.Equal("noFacebookAccount", host.PopUpText());
			host.Send("PopUpYesNo", "OnOk");
			// Best picks a rival and opens MenuChallengeReady.
			host.Send("MenuNewChallenge", "Best");
			Assert.Equal("MenuChallengeReady", Application.loadedLevelName);
			Assert.Equal("Maria", Rival().Name);

			host.LogIn("maria@example.com", "secret");
			host.Scene(NewChallengeScene);
			host.Run();
			Assert.True(host.Exists("Grid/Class"));
			// For a player who keeps the Class element, Single starts an academic challenge with
			// that player as Player1.
			host.Send("MenuNewChallenge", "Single");
			Assert.Equal("MenuChallengeCountdown", Application.loadedLevelName);
			ChallengeData challenge = GameObject.Find("challengeData").GetComponent<ChallengeData>();
			Assert.Equal("Maria", challenge.Player1.Name);
			Assert.True(challenge.isAcademic);
			Assert.Equal("", host.errors.ToString());
		}
	}

	[Fact]
	public void SearchUserFindsARivalOrSaysNotFound()
	{
		using (Host host = new Host())
		{
			Utils.maxActiveTournamentsForPremium = 25;
			Utils.activeTournaments = 0;
			host.LogIn("maria@example.com", "secret");
			host.Scene(NewChallengeScene);
			host.Run();
			host.Send("MenuNewChallenge", "Users");
			host.Type("PopUpSearchUser/Anchor/Name", "Nobody");
			host.Send("PopUpSearchUser", "OnSubmit");
			// The typed name is echoed in the pop-up text ahead of the refusal key.
			Assert.Equal("[f3230c]Nobody[-]\nSearchUserNotFound", host.PopUpText());
			host.Send("PopUpYesNo", "OnOk");

			host.Send("MenuNewChallenge", "Users");
			// The search trims the name and ignores case before matching player id 5.
			host.Type("PopUpSearchUser/Anchor/Name", " anna ");
			host.Send("PopUpSearchUser", "OnSubmit");
			Assert.Equal("MenuChallengeReady", Application.loadedLevelName);
			Assert.Equal("5", Rival().UserID);
			Assert.Equal("Anna", Rival().Name);
			Assert.Equal("", host.errors.ToString());
		}
	}

	[Fact]
	public void SearchUserRefusesShortRunningHiddenAndOwnNames()
	{
		using (Host host = new Host())
		{
			host.LogIn("maria@example.com", "secret");
			host.Scene("Panel");
			Utils.AddRunningTournamentUser("Peter");
			Utils.AddHiddenTournamentUser("Thomas");
			// A name of three letters after trimming is refused silently: the search pop-up stays
			// open and no message appears.
			Search(host, " Ann ");
			Assert.True(host.Exists("PopUpSearchUser"));
			Assert.Null(host.PopUpText());
			host.Send("PopUpSearchUser", "OnClose");

			// Each refused search closes the search pop-up and names the rival. A running rival is
			// matched regardless of case, and so is the player's own name. No level is loaded.
			foreach ((string name, string refusal) in new[] { ("peter", "UserAlreadyChallenged"), ("Thomas", "HiddenUserAlreadyChallenged"), ("MARIA", "ChallengedUserIsMe") })
			{
				Search(host, name);
				Assert.False(host.Exists("PopUpSearchUser"));
				Assert.Equal("[f3230c]" + name + "[-]\n" + refusal, host.PopUpText());
				host.Send("PopUpYesNo", "OnOk");
			}
			Assert.Equal("", Application.loadedLevelName ?? "");
			Assert.Equal("", host.errors.ToString());
		}
	}

	[Fact]
	public void FriendsListPagesRefusesChallengedRivalsAndChallengesAFacebookFriend()
	{
		using (Host host = new Host())
		{
			Facebook.friends.Clear();
			host.LogIn("maria@example.com", "secret");
			host.Scene(NewChallengeScene);
			host.Run();
			host.Send("MenuNewChallenge", "Class");
			Assert.Equal("MenuFriendsList", Application.loadedLevelName);
			Utils.AddRunningTournamentUser("John");
			// One contact per page, so the first page shows one contact and a drag appends the
			// next.
			host.Scene(FriendsScene.Replace("PER_PAGE", "1"));
			host.Run();
			Assert.Equal("MenuFriendsListSubtitleFriends", host.Label("Subtitle"));
			Assert.Equal(new[] { "Peter" }, Contacts().Select(c => c.nameLabel.text));

			DragPastTheEnd(host);
			List<ContactFlipButton> contacts = Contacts();
			Assert.Equal(new[] { "Peter", "John" }, contacts.Select(c => c.nameLabel.text));

			// A rival who is already challenged is refused, and the grid is hidden until OK.
			Click(host, contacts[1].gameObject, "OnContinue");
			Assert.Equal("[f3230c]John[-]\nUserAlreadyChallenged", host.PopUpText());
			Assert.False(host.Exists("Scroll/Grid"));
			host.Send("PopUpYesNo", "OnOk");
			Assert.True(host.Exists("Scroll/Grid"));
			host.Send("MenuFriendsList", "Back");
			Assert.Equal("MenuNewChallenge", Application.loadedLevelName);

			FacebookCombo.login();
			User.setFbAccessToken(FacebookCombo.getAccessToken());
			Facebook.friends.Add(("Anna", "100005"));
			Facebook.friends.Add(("Ben", "100009"));
			Utils.maxActiveTournamentsForPremium = 25;
			Utils.activeTournaments = 0;
			host.Scene(NewChallengeScene);
			host.Run();
			host.Send("MenuNewChallenge", "Facebook");
			Assert.Equal("MenuFriendsList", Application.loadedLevelName);
			// With two per page the first page still shows a single friend.
			host.Scene(FriendsScene.Replace("PER_PAGE", "2"));
			host.Run();
			Assert.Equal("MenuFriendsListSubtitleFacebook", host.Label("Subtitle"));
			Assert.Equal(new[] { "Anna" }, Contacts().Select(c => c.nameLabel.text));
			// The last friend alone still makes a page.
			DragPastTheEnd(host);
			contacts = Contacts();
			Assert.Equal(new[] { "Anna", "Ben" }, contacts.Select(c => c.nameLabel.text));

			string invited = null;
			System.Action<string> dialogDone = url => invited = url;
			// The handler is attached only around the invite, so it captures that dialog's result
			// URL.
			FacebookManager.dialogCompletedWithUrlEvent += dialogDone;
			host.Send("MenuFriendsList", "InviteFacebookFriends");
			FacebookManager.dialogCompletedWithUrlEvent -= dialogDone;
			Assert.StartsWith("fbconnect://success", invited);

			Click(host, contacts[0].gameObject, "OnContinue");
			Assert.Equal("MenuChallengeReady", Application.loadedLevelName);
			Assert.Equal("5", Rival().UserID);
			Facebook.friends.Clear();
			Assert.Equal("", host.errors.ToString());
		}
	}

	[Fact]
	public void StartChallengePopUpPostsTheTrimmedMessageAndStarts()
	{
		using (Host host = new Host())
		{
			host.LogIn("maria@example.com", "secret");
			// The rival is set by hand and kept across level loads by DontDestroyOnLoad.
			UserDataList rival = new GameObject("userData").AddComponent<UserDataList>();
			rival.elements.Add(new UserData { UserID = "2", Name = "Peter" });
			Object.DontDestroyOnLoad(rival.gameObject);
			host.Scene("Panel\n  MenuChallengeReady\n    + MenuChallengeReady");
			host.Run();
			host.Send("Panel/MenuChallengeReady", "Play");
			Assert.True(host.Exists("PopUpStartChallenge/Anchor/Tutorial"));
			host.Type("PopUpStartChallenge/Anchor/Message", "  Good luck!  ");
			host.Send("PopUpStartChallenge", "OnSubmit");

			// The message is posted trimmed, from the logged-in player id 1 to rival id 2.
			Assert.Contains(host.server.Messages, m => m.sender_id == 1 && m.receiver_id == 2 && m.body == "Good luck!");
			Assert.Equal("MenuChallengeCountdown", Application.loadedLevelName);
			Assert.Equal("Maria", GameObject.Find("challengeData").GetComponent<ChallengeData>().Player1.Name);
			Assert.Equal("", host.errors.ToString());
		}
	}

	static UserData Rival()
	{
		return GameObject.Find("userData").GetComponent<UserDataList>().elements[0];
	}

	static void Search(Host host, string name)
	{
		Utils.showSearchUserPopUp();
		host.Run();
		host.Type("PopUpSearchUser/Anchor/Name", name);
		host.Send("PopUpSearchUser", "OnSubmit");
	}

	/// <summary>
	/// Only children that carry a ContactFlipButton count, so the Invite object is skipped.
	/// </summary>
	static List<ContactFlipButton> Contacts()
	{
		Transform grid = GameObject.Find("Scroll/Grid").transform;
		return Enumerable.Range(0, grid.childCount).Select(i => grid.GetChild(i).GetComponent<ContactFlipButton>()).Where(c => c != null).ToList();
	}

	/// <summary>A drag past y 200 a second after the list opened, as MenuFriendsList pages on.</summary>
	static void DragPastTheEnd(Host host)
	{
		// Twenty-five frames pass first. The panel is then placed at y 300, above 200, with its
		// SpringPanel on, before the drag-finished call.
		Engine.RunFrames(25);
		UIDraggablePanel panel = GameObject.Find("Scroll").GetComponent<UIDraggablePanel>();
		panel.transform.localPosition = new Vector3(0f, 300f, 0f);
		panel.GetComponent<SpringPanel>().enabled = true;
		panel.onDragFinished();
		host.Run();
	}

	/// <summary>
	/// The message is sent straight to an object held by reference, for contacts that have no fixed
	/// path.
	/// </summary>
	static void Click(Host host, GameObject target, string method)
	{
		target.SendMessage(method, SendMessageOptions.RequireReceiver);
		host.Run();
	}
}
