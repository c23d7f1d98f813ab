/*
 * Xunit tests that drive the game's menu screens through a Host fixture. The Host logs in against
 * an in-memory server, builds a scene from an indented text outline, runs it, sends messages to
 * components and reads back labels, sprites and server records. Helpers build the scene outlines
 * (Tabs, RankingScene, OpenChat, OpenProfile) and place the UserData a screen reads into a kept
 * "userData" object before the scene is built. A loopback HttpListener serves the image and audio
 * files. Every test ends by asserting that host.errors stayed empty, so any logged error fails it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using GameServer;
using UnityEngine;
using Xunit;

public class ScreenTests
{
	[Fact]
	public void ChatShowsBothSidesSendsWithoutPipesAndGoesBack()
	{
		// Host is disposable, and each test builds a fresh one inside a using block, so state from
		// one test does not reach the next.
		using (Host host = new Host())
		{
			host.LogIn("maria@example.com", "secret");
			// MenuChat reads this key to decide where Back leads; the last assertions check that
			// it returns to MenuUserProfile.
			PlayerPrefs.SetString("ChatBackScene", "MenuUserProfile");
			OpenChat(host);

			Assert.Equal("Peter", host.Label("Rival"));
			// Entries are named with a 1-based index and shown oldest first; the time is formatted
			// as "HH:mm:ss (dd/MM/yyyy)".
			Assert.Equal("10:00:00 (01/05/2024)", host.Label("Table/1_ChatEntry/Time"));
			Assert.Equal("Ready for a rematch?", host.Label("Table/1_ChatEntry/Message"));
			Assert.Equal("avatar_icon_layer_4_1", Sprite("Table/1_ChatEntry/Icon/5_mark"));
			Assert.Equal("10:02:30 (01/05/2024)", host.Label("Table/2_ChatEntry/Time"));
			Assert.Equal("avatar_icon_layer_4_3", Sprite("Table/2_ChatEntry/Icon/5_mark"));

			// A poll with nothing new leaves the player's scroll where it is; a new message resets it.
			Transform scroll = GameObject.Find("Scroll").transform;
			scroll.localPosition = new Vector3(0f, 300f, 0f);
			// Frames are advanced and the host is run so that a poll goes out and returns with
			// nothing new; the test then checks that scroll y stays at 300.
			Engine.RunFrames(61);
			host.Run();
			Engine.RunFrames(2);
			Assert.Equal(300f, scroll.localPosition.y);
			// Pipe characters are stripped before sending, so "See |you| soon" reaches the server
			// as "See you soon", from player 1 (Maria) to player 2 (the carried Peter).
			host.Type("Input", "See |you| soon");
			host.Send("MenuChat", "SendChatMessage");
			Message sent = host.server.Messages.Last();
			Assert.Equal((1, 2, "See you soon"), (sent.sender_id, sent.receiver_id, sent.body));
			Assert.Equal("See you soon", host.Label("Table/3_ChatEntry/Message"));
			// The new entry resets the scroll to 0, and the input label is cleared after the send.
			Assert.Equal(0f, scroll.localPosition.y);
			Assert.Equal("", host.Label("Input/Label"));

			host.Send("MenuChat", "Back");
			Assert.Equal("MenuUserProfile", Application.loadedLevelName);
			Assert.Equal("", host.errors.ToString());
		}
	}

	[Fact]
	public void ChatPadsTimesAndPostsPipeOnlyTextAsBlank()
	{
		using (Host host = new Host())
		{
			host.LogIn("maria@example.com", "secret");
			// The milliseconds are dropped and each field is zero-padded: 2 March 09:05:03.007 UTC
			// is shown as "09:05:03 (02/03/2024)", day before month.
			host.server.Messages.Add(new Message { id = 3, sender_id = 2, receiver_id = 1, body = "Early", created_at = new System.DateTime(2024, 3, 2, 9, 5, 3, 7, System.DateTimeKind.Utc) });
			OpenChat(host);
			Assert.Equal("09:05:03 (02/03/2024)", host.Label("Table/1_ChatEntry/Time"));

			// An empty input is ignored and opens no pop-up.
			host.Type("Input", "");
			host.Send("MenuChat", "SendChatMessage");
			Assert.Null(host.PopUpText());
			// "||" is empty once the pipes are stripped, so nothing is posted: the server count
			// stays at 3, a "blank" pop-up shows and the input is cleared.
			host.Type("Input", "||");
			host.Send("MenuChat", "SendChatMessage");
			Assert.Equal(3, host.server.Messages.Count);
			Assert.Equal("The message can't be blank", host.PopUpText());
			Assert.Equal("", GameObject.Find("Input").GetComponent<UIInput>().text);
			Assert.Equal("", host.errors.ToString());
		}
	}

	[Fact]
	public void RankingTabsListRowsAndHighlightThePlayer()
	{
		using (Host host = new Host())
		{
			host.LogIn("maria@example.com", "secret");
			host.Scene(RankingScene);
			host.Run();

			Assert.Equal("Lucia", host.Label("Grid/1_RankingEntry/Name"));
			Assert.Equal("7300", host.Label("Grid/1_RankingEntry/Score"));
			// Other players' rows get the paired list colour for their index, while the logged-in
			// player's row (row 3) gets a fixed highlight colour instead.
			Assert.Equal(Utils.GetColorForIndexPaired(0), (Color32)Background("Grid/1_RankingEntry"));
			Assert.Equal("Maria", host.Label("Grid/3_RankingEntry/Name"));
			Assert.Equal(new Color(0, 0.85546875f, 0.91796875f, 1), Background("Grid/3_RankingEntry"));

			// Switching to monthly swaps which of each sub-tab's on/off objects exists and reloads
			// the rows with monthly scores.
			host.Send("MenuRanking", "MonthlyClicked");
			Assert.True(host.Exists("Monthly") && !host.Exists("Weekly"));
			Assert.Equal("Maria", host.Label("Grid/2_RankingEntry/Name"));
			Assert.Equal("21000", host.Label("Grid/2_RankingEntry/Score"));

			// Tab 3 lists classrooms rather than players; the selected tab's bg collider is turned
			// off so it can't be clicked again, while the other tabs stay clickable.
			host.Send("MenuRanking", "Tab3Clicked");
			Assert.Equal("3B", host.Label("Grid/1_RankingEntry/Name"));
			Assert.Equal("48000", host.Label("Grid/1_RankingEntry/Score"));
			Assert.False(GameObject.Find("Tabs/T3/bg").collider.enabled);
			Assert.True(GameObject.Find("Tabs/T0/bg").collider.enabled);
			// For a player in an academy, the non-academic background stays inactive.
			Assert.False(host.Exists("TabsBG"));
			Assert.Equal("", host.errors.ToString());
		}
	}

	[Fact]
	public void RankingHasNoClassroomTabsOutsideAnAcademy()
	{
		using (Host host = new Host())
		{
			host.LogIn("anna@example.com", "secret");
			host.Scene(RankingScene);
			host.Run();

			// Anna has no academy, so the classroom tabs T2 and T3 are removed and TabsBG is shown
			// in their place.
			Assert.False(host.Exists("Tabs/T2") || host.Exists("Tabs/T3"));
			Assert.True(host.Exists("TabsBG"));
			Assert.Equal("Anna", host.Label("Grid/5_RankingEntry/Name"));
			Assert.Equal("", host.errors.ToString());
		}
	}

	[Fact]
	public void ShopShowsCountsAndListsAndRegistersAPaidPurchaseOnly()
	{
		using (Host host = new Host())
		{
			host.LogIn("maria@example.com", "secret");
			// Each indented name is a child object; a "+" line adds a component with its fields
			// set inline, and "@path" points a field at another object in the outline.
			host.Scene(@"
Panel
	+ MenuShop tabs=[@Tabs/T0, @Tabs/T1] entriesRoot=@Scroll/Grid scrollPanel=@Scroll premiumPanel=@Premium powerupsCount=@Powerups coinsCount=@Coins
" + Tabs(2) + @"
	Scroll
		+ UIDraggablePanel
		Grid
			+ UIGrid
	Premium
	Powerups
		+ UILabel
	Coins
		+ UILabel
	CoinsCounter
");
			host.Run();
			Assert.Equal(("250", "5"), (host.Label("Coins"), host.Label("Powerups")));
			Assert.Equal(("550", "50", "4.99"), (host.Label("Grid/coins1/Coins"), host.Label("Grid/coins1/Prizes"), host.Label("Grid/coins1/Price")));

			// An unpaid purchase changes nothing: credit stays at 250, no pop-up opens and no
			// loading spinner is left behind.
			host.Send("Grid/coins1", "OnBuy");
			Assert.Equal(250, Maria(host).credit);
			Assert.Null(host.PopUpText());
			Assert.False(host.Exists("LoadingSpinner"));

			// Only the next purchase is marked as paid; credit then goes from 250 to 800 (250 +
			// the pack's 550 coins), and the coins label updates.
			BillingManager.payNextPurchase();
			host.Send("Grid/coins1", "OnBuy");
			Assert.Equal(800, Maria(host).credit);
			Assert.Equal("PopUpPurchaseSuccess", host.PopUpText());
			Assert.Equal("800", host.Label("Coins"));

			// The premium tab replaces the coin packs in the grid and removes the coins counter.
			host.Send("Panel", "Tab1Clicked");
			Assert.False(host.Exists("Grid/coins1"));
			Assert.Equal(("60", "14.99"), (host.Label("Grid/premium3/Prizes"), host.Label("Grid/premium3/Price")));
			Assert.False(host.Exists("CoinsCounter"));
			Assert.Equal("", host.errors.ToString());
		}
	}

	[Fact]
	public void ProfileShowsOthersAndOwnAndTogglesFriendship()
	{
		using (Host host = new Host())
		{
			host.LogIn("maria@example.com", "secret");
			PlayerPrefs.SetString("BackToScene", "MenuRanking");
			// Only Peter's id is given; the screen fills in the rest from the server and writes it
			// back into this same object, as the School assertion checks.
			UserData peter = new UserData("2", "", "0");
			OpenProfile(host, peter);
			Assert.Equal("MenuUserProfileTitle", host.Label("Title"));
			Assert.Equal(("Peter", "8", "6", "14"), (host.Label("Name"), host.Label("Won"), host.Label("Lost"), host.Label("Total")));
			// The share sprite is filled by won over total games, 8 / 14.
			Assert.Equal(8f / 14f, GameObject.Find("Share").GetComponent<UISprite>().fillAmount);
			Assert.Equal("Greenfield Academy", peter.School);
			Assert.Equal(Utils.getAvatarColorSet(0).primaryColor, GameObject.Find("Avatar/4_base").GetComponent<UISprite>().color);
			Assert.Equal("avatar_layer_4_1", Sprite("Avatar/5_mark"));
			Assert.Equal("MenuUserProfileFriend", host.Label("AddFriend/Title"));

			// Peter starts as a friend, so the first toggle removes him and flips the title and
			// icon; the second toggle adds him back.
			host.Send("MenuUserProfile", "ToggleFriend");
			Assert.DoesNotContain(2, Maria(host).friends);
			Assert.Equal("MenuUserProfileNotFriend", host.Label("AddFriend/Title"));
			Assert.True(host.Exists("AddFriend/Icon/add") && !host.Exists("AddFriend/Icon/remove"));
			host.Send("MenuUserProfile", "ToggleFriend");
			Assert.Contains(2, Maria(host).friends);

			// Opening the chat stores this profile as the chat's back scene.
			host.Send("MenuUserProfile", "ShowChat");
			Assert.Equal(("MenuChat", "MenuUserProfile"), (Application.loadedLevelName, PlayerPrefs.GetString("ChatBackScene")));

			// On the player's own profile, the friend and chat buttons are removed and the title
			// changes.
			OpenProfile(host, User.getAsUserData());
			Assert.Equal("MenuUserProfileMineTitle", host.Label("Title"));
			Assert.False(host.Exists("AddFriend") || host.Exists("Chat"));
			host.Send("MenuUserProfile", "ShowAvatarConfig");
			Assert.Equal(("MenuAvatar", "MenuUserProfile"), (Application.loadedLevelName, PlayerPrefs.GetString("AvatarNextScene")));

			OpenProfile(host, peter);
			// Back loads the scene stored under BackToScene and deletes that key.
			host.Send("MenuUserProfile", "Back");
			Assert.Equal("MenuRanking", Application.loadedLevelName);
			Assert.False(PlayerPrefs.HasKey("BackToScene"));
			Assert.Equal("", host.errors.ToString());
		}
	}

	[Fact]
	public void TrophiesListNamedTrophiesAndSkipEmptyOnes()
	{
		using (Host host = new Host())
		{
			host.LogIn("maria@example.com", "secret");
			// The trophies screen shows the carried user, here the logged-in player.
			Carry(User.getAsUserData());
			host.Scene(@"
Panel
	MenuUserTrophies
		+ MenuUserTrophies innerPanel=@Inner trophiesPanel=@Inner/Trophies scrollPanel=@Inner
	Inner
		+ UIDraggablePanel
		Trophies
			+ UIGrid
");
			host.Run();
			Transform list = GameObject.Find("Trophies").transform;
			// Entries keep their trophy index in their names, so a trophy with no name (index 03)
			// is skipped and leaves a gap instead of being renumbered.
			Assert.Equal(new[] { "00_TrophyEntry", "01_TrophyEntry", "02_TrophyEntry", "04_TrophyEntry", "05_TrophyEntry" },
				Enumerable.Range(0, list.childCount).Select(i => list.GetChild(i).name));
			Assert.Equal(("Wannabe", "Win 10 challenges"), (host.Label("00_TrophyEntry/Name"), host.Label("00_TrophyEntry/Description")));
			Assert.Equal("Casual Gamer", host.Label("04_TrophyEntry/Name"));
			// Only earned trophies keep their Check child.
			Assert.True(host.Exists("00_TrophyEntry/Check") && !host.Exists("02_TrophyEntry/Check"));
			Assert.Equal("", host.errors.ToString());
		}
	}

	[Fact]
	public void SettingsSwitchSoundOpenLinksLinkFacebookAndLogOff()
	{
		using (Host host = new Host())
		{
			host.LogIn("maria@example.com", "secret");
			host.Scene(@"
Panel
	MenuConfig
		+ MenuConfig soundButton=@Sound FacebookButton=@Facebook InfoFlipper=@Info
	Sound
	Info
		+ FlipOnY
	Facebook
		Foreground
			+ BoxCollider
			Sprite
				+ UISprite
			Label
				+ UILabel
");
			host.Run();
			// After start-up the test expects the sound button's y rotation to be 180, checked to
			// three decimal places.
			Assert.Equal(180f, GameObject.Find("Sound").transform.localRotation.eulerAngles.y, 3);
			host.Send("MenuConfig", "SoundOn");
			Assert.Equal(1, Utils.GetSoundVolume());
			host.Send("MenuConfig", "SoundOff");
			Assert.Equal(0, Utils.GetSoundVolume());

			// Frames are run after each step so the flip and the link calls can finish; only Legal
			// and Help open URLs, and the Info flipper ends at 0.
			host.Send("Info", "OnClick");
			Engine.RunFrames(10);
			host.Send("MenuConfig", "Legal");
			Engine.RunFrames(10);
			host.Send("MenuConfig", "Help");
			Engine.RunFrames(10);
			Assert.Equal(new[] { "LegalURL", "HelpURL" }, Application.openedURLs);
			Assert.Equal(0f, GameObject.Find("Info").transform.localRotation.eulerAngles.y, 3);

			// Linking stores the provider and token on the server player, then disables the button
			// and dims its label to half alpha.
			host.Send("MenuConfig", "LinkWithFacebook");
			Assert.Equal(("facebook", User.getFbAccessToken()), (Maria(host).provider, Maria(host).fb_token));
			Assert.False(GameObject.Find("Facebook/Foreground").collider.enabled);
			Assert.Equal(0.5f, GameObject.Find("Facebook/Foreground/Label").GetComponent<UILabel>().alpha);

			// Log off first asks for confirmation; confirming clears the local user and the
			// Facebook token and returns to Splash.
			host.Send("MenuConfig", "LogOff");
			Assert.Equal("MenuConfigLogoffWarning", host.PopUpText());
			host.Send("PopUpYesNo", "OnOk");
			Assert.True(User.isNew());
			Assert.Equal("", Prime31.FacebookCombo.getAccessToken());
			Assert.Equal("Splash", Application.loadedLevelName);
			Assert.Equal("", host.errors.ToString());
		}
	}

	[Fact]
	public void TrophyPopUpPublishesToTwitterAndFacebookAndCloses()
	{
		using (Host host = new Host())
		{
			host.Scene("Panel");
			string tweet = null, dialog = null;
			// These handlers capture the tweet text and the dialog URL. The finally block
			// unsubscribes them so the static events keep no handler from this test.
			System.Action<object> tweeted = r => tweet = (string)((System.Collections.IDictionary)r)["text"];
			System.Action<string> published = url => dialog = url;
			Prime31.TwitterManager.requestDidFinishEvent += tweeted;
			Prime31.FacebookManager.dialogCompletedWithUrlEvent += published;
			try
			{
				Utils.showTrophyPopUp("Top 1 I");
				host.Run();
				Assert.Equal("PopUpTrophySubtitleGeek", host.Label("PopUpTrophy/Label"));
				host.Send("PopUpTrophy", "PublishTwitter");
				Assert.Equal("PopUpTrophyPublishTitle PopUpTrophyPublishDescription Geek", tweet);
				// Publishing closes the pop-up, so it is shown again before the Facebook case.
				Assert.False(host.Exists("PopUpTrophy"));

				Utils.showTrophyPopUp("Top 1 I");
				host.Send("PopUpTrophy", "PublishFacebook");
				Assert.StartsWith("fbconnect://success", dialog);
				Assert.False(host.Exists("PopUpTrophy"));
			}
			finally
			{
				Prime31.TwitterManager.requestDidFinishEvent -= tweeted;
				Prime31.FacebookManager.dialogCompletedWithUrlEvent -= published;
			}
			Assert.Equal("", host.errors.ToString());
		}
	}

	[Fact]
	public void ComponentsColourScaleAndCountTheirObjects()
	{
		using (Host host = new Host())
		{
			User.setPowerups(4);
			host.Scene(@"
Panel
	Avatar
		+ Avatar primaryColor=#FF0000 markIndex=3 hasShadow=false
		1_shadow_back
			+ UISprite
		2_shadow_floor
			+ UISprite
		4_base
			+ UISprite
		5_mark
			+ UISprite
	Buttons
		B0
		B1
		B2
			+ AutoColorizeButton sprites=[@Buttons/B2/Bg]
			+ UIButtonColor
			+ ButtonColorAutomator
			Bg
				+ UISprite
	Powerups
		+ UILabel
		+ PowerupsCount
	Parent
		Child
			+ ScalableSprite
	Fill
		+ ScaleToFillHeight
");
			Transform child = GameObject.Find("Child").transform;
			// The scales are set before Run so the components see them at start-up.
			child.localScale = new Vector3(2, 2, 2);
			GameObject.Find("Parent").transform.localScale = new Vector3(0.5f, 0.5f, 1);
			GameObject.Find("Fill").transform.localScale = new Vector3(2, 2, 1);
			host.Run();
			// ScalableSprite multiplies the child's own scale by the parent's on each axis:
			// (2,2,2) under (0.5,0.5,1) becomes (1,1,2).
			Assert.Equal(new Vector3(1, 1, 2), child.localScale);

			Assert.Equal(Color.red, GameObject.Find("Avatar/4_base").GetComponent<UISprite>().color);
			Assert.Equal("avatar_layer_4_3", Sprite("Avatar/5_mark"));
			// With hasShadow=false, both shadow objects are removed.
			Assert.False(host.Exists("Avatar/1_shadow_back") || host.Exists("Avatar/2_shadow_floor"));

			Color tint = Utils.GetColorForIndex(2);
			Assert.Equal(tint, GameObject.Find("B2/Bg").GetComponent<UISprite>().color);
			// The hover colour is the tint lightened, its green raised by 0.12.
			Assert.Equal(tint.g + 0.12f, GameObject.Find("B2").GetComponent<UIButtonColor>().hover.g, 4);

			Assert.Equal("4", host.Label("Powerups"));
			// PowerupsCount does not refresh every frame: the new value is not shown after 5
			// frames but is shown after 20 more.
			User.setPowerups(7);
			Engine.RunFrames(5);
			Assert.Equal("4", host.Label("Powerups"));
			Engine.RunFrames(20);
			Assert.Equal("7", host.Label("Powerups"));

			// A later parent change is applied again from the child's kept base scale: y becomes 2
			// × 0.25 = 0.5.
			GameObject.Find("Parent").transform.localScale = new Vector3(0.5f, 0.25f, 1);
			Engine.RunFrames(1);
			Assert.Equal(new Vector3(1, 0.5f, 2), child.localScale);

			// ScaleToFillHeight has reset Fill's (2,2,1) scale to 1 on each axis.
			Assert.Equal(new Vector3(1, 1, 1), GameObject.Find("Fill").transform.localScale);
			Assert.Equal("", host.errors.ToString());
		}
	}

	[Fact]
	public void WebImageFallsBackToTheSilhouetteAndAudioReplays()
	{
		using (Host host = new Host())
		using (HttpListener files = Serve(out string url))
		{
			host.Scene(@"
Panel
	Picture
		+ UITexture
		+ WebImageDisplay imageUrl=""""
	Listener
		+ HeardImage
	Audio
		+ AudioSource
		+ AudioTest audioSource=@Audio
");
			WebImageDisplay picture = GameObject.Find("Picture").GetComponent<WebImageDisplay>();
			picture.setListener(GameObject.Find("Listener"));
			GameObject.Find("Audio").GetComponent<AudioTest>().URL = url + "clip.wav";
			host.Run();
			// Each URL is loaded in turn and the texture width is recorded. face.png gives its
			// 136-pixel header width, while the non-image and the 404 both fall back to the
			// 128-wide silhouette.
			int[] widths = new[] { "face.png", "text", "missing.png" }.Select(file =>
			{
				picture.imageUrl = url + file;
				picture.Refresh();
				host.Run();
				return picture.uiTexture.material.mainTexture.width;
			}).ToArray();
			Assert.Equal(new[] { 136, 128, 128 }, widths);
			// The listener is told once per load, failures included.
			Assert.Equal(3, GameObject.Find("Listener").GetComponent<HeardImage>().count);

			AudioSource audio = GameObject.Find("Audio").GetComponent<AudioSource>();
			Engine.RunFrames(1);
			Assert.True(audio.isPlaying);
			Assert.Equal(2f, audio.clip.length);
			// The clip is still playing after 50 more frames.
			Engine.RunFrames(50);
			Assert.True(audio.isPlaying);
			Assert.Equal("", host.errors.ToString());
		}
	}

	/// <summary>Builds the kept "userData" object the previous scene hands on.</summary>
	static void Carry(UserData user)
	{
		// The screens under test read their UserData from this object's list.
		new GameObject("userData").AddComponent<UserDataList>().elements.Add(user);
	}

	static string Sprite(string path)
	{
		return GameObject.Find(path).GetComponent<UISprite>().spriteName;
	}
	static readonly string RankingScene = @"
Panel
	MenuRanking
		+ MenuRanking tabs=[@Tabs/T0, @Tabs/T1, @Tabs/T2, @Tabs/T3] WeeklySubTab=[@Weekly, @WeeklyOff] MonthlySubTab=[@Monthly, @MonthlyOff] entriesRoot=@Scroll/Grid scrollPanel=@Scroll tabsBGWhenNotAcademic=@TabsBG
" + Tabs(4) + @"
	Weekly
	WeeklyOff inactive
	Monthly inactive
	MonthlyOff
	TabsBG inactive
	Scroll
		+ UIDraggablePanel
		Grid
			+ UIGrid
";

	/// <summary>Tabs T0.. under "Tabs", each with the bg (two colour buttons), bgShadow and Label the screens look up.</summary>
	static string Tabs(int count)
	{
		// Each tab's bg carries two UIButtonColor components, one tinting the bg and one tinting
		// the Label.
		string text = "\tTabs\n";
		for (int i = 0; i < count; i++)
		{
			string t = "@Tabs/T" + i;
			text += "\t\tT" + i + "\n\t\t\tbg\n\t\t\t\t+ UISprite\n\t\t\t\t+ BoxCollider\n"
				+ "\t\t\t\t+ UIButtonColor tweenTarget=" + t + "/bg hover=#FF0000\n\t\t\t\t+ UIButtonColor tweenTarget=" + t + "/Label hover=#00FF00\n"
				+ "\t\t\tbgShadow\n\t\t\t\t+ UISprite\n\t\t\tLabel\n\t\t\t\t+ UILabel\n";
		}
		return text;
	}

	static void OpenChat(Host host)
	{
		Carry(new UserData("2", "Peter", "0", 1, 0, 1, 0, 0, 0, "email"));
		host.Scene(@"
Panel
	MenuChat
		+ MenuChat chatTable=@Scroll/Table chatInput=@Input rivalName=@Rival scrollPanel=@Scroll
	Scroll
		+ UIDraggablePanel
		Table
			+ UITable
	Input
		+ UIInput
		Label
			+ UILabel
	Rival
		+ UILabel
");
		host.Run();
	}

	static void OpenProfile(Host host, UserData user)
	{
		Carry(user);
		host.Scene(@"
Panel
	MenuUserProfile
		+ MenuUserProfile innerPanel=@Inner configAvatarButton=@Inner/Config addFriendButton=@Inner/AddFriend chatButton=@Inner/Chat infoPanel=@Inner gamesPanel=@Inner/Games avatarPanel=@Inner/Config scrollPanel=@Scroll title=@Title subtitle=@Subtitle NameLabel=@Inner/Name FacebookPicture=@Inner/Picture WonPercentage=@Inner/Games/Share Won=@Inner/Games/Won Lost=@Inner/Games/Lost Total=@Inner/Games/Total avatar=@Inner/Config/Avatar
	Title
		+ UILabel
	Subtitle
		+ UILabel
	Scroll
		+ UIDraggablePanel
	Inner
		Name
			+ UILabel
		Picture
			+ UITexture
			+ WebImageDisplay imageUrl=""""
		Games
			Share
				+ UISprite
			Won
				+ UILabel
			Lost
				+ UILabel
			Total
				+ UILabel
		AddFriend
			Title
				+ UILabel
			Icon
				add
				remove
		Chat
		Config
			+ BoxCollider
			Subtitle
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
");
		host.Run();
	}

	/// <summary>A tiny local file server: face.png (a 136x136 PNG header), clip.wav (2 s header), text, else 404.</summary>
	public static HttpListener Serve(out string url)
	{
		// Port 0 makes the OS pick a free loopback port; the probe is stopped at once so the
		// HttpListener can bind to it.
		TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
		probe.Stop();
		byte[] png = { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10, 0, 0, 0, 13, (byte)'I', (byte)'H', (byte)'D', (byte)'R', 0, 0, 0, 136, 0, 0, 0, 136, 8, 6 };
		byte[] wav = new byte[44];
		Encoding.ASCII.GetBytes("RIFF").CopyTo(wav, 0);
		Encoding.ASCII.GetBytes("WAVEfmt ").CopyTo(wav, 8);
		wav[16] = 16;
		// In the WAV header, offset 28 holds the byte rate and offset 40 holds the data size, so
		// 16000 bytes at 8000 bytes a second give the 2-second clip the audio test expects.
		System.BitConverter.GetBytes(8000).CopyTo(wav, 28);
		Encoding.ASCII.GetBytes("data").CopyTo(wav, 36);
		System.BitConverter.GetBytes(16000).CopyTo(wav, 40);
		Dictionary<string, byte[]> files = new Dictionary<string, byte[]> { { "/face.png", png }, { "/clip.wav", wav }, { "/text", Encoding.ASCII.GetBytes("not an image") } };
		HttpListener listener = new HttpListener();
		listener.Prefixes.Add(url);
		listener.Start();
		// Requests are served one at a time on a background thread, which doesn't keep the process
		// alive. Once the listener is closed, GetContext throws and the empty catch ends the loop.
		new Thread(() =>
		{
			try
			{
				while (true)
				{
					HttpListenerContext context = listener.GetContext();
					if (files.TryGetValue(context.Request.Url.AbsolutePath, out byte[] body))
					{
						context.Response.OutputStream.Write(body, 0, body.Length);
					}
					else
					{
						context.Response.StatusCode = 404;
					}
					// Closing the response sends it, whether it holds the file or the 404.
					context.Response.Close();
				}
			}
			catch (System.Exception)
			{
			}
		}) { IsBackground = true }.Start();
		return listener;
	}

	static Player Maria(Host host)
	{
		// Player id 1 is the logged-in account, as the sent chat message's sender_id shows.
		return host.server.Players.First(p => p.id == 1);
	}

	static Color Background(string entry)
	{
		return GameObject.Find(entry + "/Background").GetComponent<UISprite>().color;
	}

}

/// <summary>Counts the ImageDownloaded messages a WebImageDisplay sends its listener.</summary>
public class HeardImage : MonoBehaviour
{
	public int count;

	void ImageDownloaded()
	{
		count++;
	}
}
