/*
 * Builds challenge screens from an indented text layout and drives them frame by frame through
 * Host and Engine, checking labels, star colors and the answers recorded in ChallengeData.
 * Challenge leaves a ChallengeData object that survives scene loads, and Question gives each
 * question the options is, are, am and empty. Answer can therefore click the right option ("is")
 * or a wrong one ("are") by label text. Each test logs in, builds the scene and calls Run, then
 * advances frames. The frame counts passed to RunFrames set the elapsed times that the score
 * checks at the end depend on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class ChallengeTests
{
	/// <summary>The option labels L0-L3 and buttons opt0-opt3 of the question screens.</summary>
	public static readonly string Options = "\n  Options" + Lines(4, "L{0}", "+ UILabel") + "\n    OptionsBackgrounds"
		+ Lines(4, "  opt{0}", "  + UISprite", "  + UIButtonColor", "  + BoxCollider") + "\n";

	static readonly string ChallengeScene = @"
Panel
  Camera
    + Camera
    + AudioSource
  MenuChallenge
    + MenuChallenge ImageRoot=@Image ImageDisplay=@Image/Picture ImageQuestion=@Image/Question TextRoot=@Text TextTitle=@Text/Title TextQuestion=@Text/Question audioSource=@Camera AudioRoot=@Audio AudioQuestion=@Audio/Question AudioButtonVeil=@Audio/Veil stars=[@Stars/s0, @Stars/s1, @Stars/s2, @Stars/s3] optionsRoot=@Options optionLabels=[@Options/L0, @Options/L1, @Options/L2, @Options/L3] optionSplitPunches=[] timeBar=@TimeBar
  Text
    Title
      + UILabel
    Question
      + UILabel
  Image
    Question
      + UILabel
    Picture
      + UITexture
      + WebImageDisplay uiTexture=@Image/Picture imageUrl=""""
  Audio
    Question
      + UILabel
    Veil
  TimeBar
    + TimeBar
  Stars" + Lines(4, "s{0}", "+ UISprite") + Options;

	/// <summary>
	/// Star sprite colors are compared with these values through Equals, which is exact channel by
	/// channel, so they must match the game's star colors exactly.
	/// </summary>
	static readonly Color Right = new Color(0.56f, 0.93f, 0.08f), Wrong = new Color(1f, 0.23f, 0.1f);

	[Fact]
	public void ChallengeRoundScoresEachQuestionForThisPlayer()
	{
		// The audio questions load clip.wav from the local listener's url, while the image
		// question points at missing.png on the game server.
		using (Host host = new Host())
		using (System.Net.HttpListener files = ScreenTests.Serve(out string url))
		{
			host.LogIn("maria@example.com", "secret");
			// Player1 is the rival here, so this player's answers are expected in Player2Answers.
			// The rival's single answer added below must still be the same object at the end.
			ChallengeData data = Challenge(new UserData("2", "Peter", "0"),
				Question(1, "text", "", "She ___ a student."),
				Question(2, "image", Url("missing.png"), "What is in the picture?"),
				Question(3, "audio", url + "clip.wav", "What did you hear?"),
				Question(4, "audio", url + "clip.wav", "And now?"));
			ChallengeAnswer rivals = new ChallengeAnswer();
			data.Player1Answers.Add(rivals);
			host.Scene(ChallengeScene);
			host.Run();

			Assert.Equal("She ___ a student.", host.Label("Text/Title"));
			Assert.False(host.Exists("Image"));
			// These 40 frames produce mine[0].ElapsedTime, which the end checks expect between
			// 1.45 and 1.65 s. At 1.5 s the score is (int)(1000 - 1.5 * 70) = 895.
			Engine.RunFrames(10 + 30);
			Answer(host, true);
			Assert.Equal(Right, Sprite("Stars/s0").color);

			// 21 frames after an answer, the next question is on screen, and only the root for its
			// media type (here Image) exists.
			Engine.RunFrames(21);
			Assert.Equal("What is in the picture?", host.Label("Image/Question"));
			Assert.False(host.Exists("Text"));
			host.Run();
			Engine.RunFrames(10 + 20);
			Answer(host, false);
			Assert.Equal(Wrong, Sprite("Stars/s1").color);

			Engine.RunFrames(21);
			Assert.Equal("What did you hear?", host.Label("Audio/Question"));
			// The first audio question shows the audio tutorial pop-up. Its OnOk removes the Veil,
			// starts a clip on the camera's AudioSource and sets the TutorialAudio preference that
			// the end checks read.
			Assert.Equal("TutorialAudioDescription", host.PopUpText());
			host.Send("PopUpYesNo", "OnOk");
			Engine.RunFrames(1);
			Assert.False(host.Exists("Audio/Veil"));
			Assert.NotNull(GameObject.Find("Camera").GetComponent<AudioSource>().clip);
			Engine.RunFrames(10);
			Answer(host, true);
			// Answered while its 2 s clip still plays: the next clip plays, and the timer starts after it.
			Engine.RunFrames(21);
			host.Run();
			Engine.RunFrames(40 + 10);
			Answer(host, true);
			Engine.RunFrames(21);
			host.Run();

			Assert.Equal("MenuChallengeResult", Application.loadedLevelName);
			Assert.Same(rivals, data.Player1Answers.Single());
			List<ChallengeAnswer> mine = data.Player2Answers;
			Assert.Equal(new[] { 1, 2, 3, 4 }, mine.Select(a => a.QuestionID));
			Assert.InRange(mine[3].ElapsedTime, 0.3f, 0.7f);
			Assert.InRange(mine[0].ElapsedTime, 1.45f, 1.65f);
			Assert.Equal((int)(1000 - mine[0].ElapsedTime * 70), mine[0].Score);
			// A wrong answer scores 0 and records the clicked option's text.
			Assert.Equal((0, "are"), (mine[1].Score, mine[1].givenAnswer));
			Assert.True(mine[2].Score > 0);
			Assert.Equal(1, PlayerPrefs.GetInt("TutorialAudio"));
			Assert.Equal("", host.errors.ToString());
		}
	}

	// Score = (int)(1000 - 70 * seconds on the TimeBar): no floor, 1000 when answered before the timer
	// starts, 0 when wrong; a resumed pause records a wrong answer at once, unless the question was
	// answered.
	[Fact]
	public void ChallengeScoreAndResumedPause()
	{
		using (Host host = new Host())
		{
			host.LogIn("maria@example.com", "secret");
			// With this player as Player1, the answers are recorded in Player1Answers.
			ChallengeData data = Challenge(User.getAsUserData(), Question(1, "text", "", "A"), Question(2, "text", "", "B"), Question(3, "text", "", "C"), Question(4, "text", "", "D"));
			host.Scene(ChallengeScene);
			host.Run();
			Answer(host, true);
			// Pausing and resuming right after an answer must not add a second answer for that
			// question.
			Engine.Pause(true);
			Engine.Pause(false);
			Assert.Single(data.Player1Answers);
			Assert.Equal(Right, Sprite("Stars/s0").color);
			// The 300 extra frames push the elapsed time past 1000 / 70, about 14.3 s, so 1000 -
			// 70 * t turns negative. There is no floor, so that negative score is kept.
			Engine.RunFrames(21 + 10 + 300);
			Answer(host, true);
			Engine.RunFrames(21 + 10 + 20);
			Answer(host, false);
			Engine.RunFrames(21 + 10 + 20);
			// The pause falls mid-question with three answers recorded. Only the resume adds the
			// fourth, as a wrong one with zero time, zero score and an empty given answer.
			Engine.Pause(true);
			Engine.RunFrames(1);
			Assert.Equal(3, data.Player1Answers.Count);
			Engine.Pause(false);
			Assert.Equal(Wrong, Sprite("Stars/s3").color);
			host.Run();

			Assert.Equal("MenuChallengeResult", Application.loadedLevelName);
			List<ChallengeAnswer> mine = data.Player1Answers;
			Assert.Equal((0f, 1000), (mine[0].ElapsedTime, mine[0].Score));
			Assert.Equal((int)(1000 - mine[1].ElapsedTime * 70), mine[1].Score);
			Assert.True(mine[1].Score < 0);
			Assert.Equal(0, mine[2].Score);
			Assert.Equal((4, 0f, 0, ""), (mine[3].QuestionID, mine[3].ElapsedTime, mine[3].Score, mine[3].givenAnswer));
			Assert.Equal("", host.errors.ToString());
		}
	}

	[Fact]
	public void AnswerDetailPopUpShowsAndPlaysTheQuestion()
	{
		using (Host host = new Host())
		{
			host.LogIn("maria@example.com", "secret");
			host.Scene(@"
Panel
  Camera
    + Camera
    + AudioSource
");
			ChallengeQuestion question = Question(7, "audio", Url("trophies?auth_token=" + User.getAuthenticationToken()), "What did you hear?");
			// The given answer "are" with false gives the Wrong star and "ARE" beside the correct
			// "IS". The 5 appears as the time label 5", and the 2 as the number 3 in the title.
			Utils.showAnswerDetailPopUp(question, "are", false, 5, 2);
			host.Run();
			Engine.RunFrames(1);

			Assert.Equal("PopUpAnswerDetailTitle 3", host.Label("PopUpAnswerDetail/Title"));
			Assert.Equal("What did you hear?", host.Label("PopUpAnswerDetail/Audio/Question"));
			Assert.False(host.Exists("PopUpAnswerDetail/Text"));
			Assert.False(host.Exists("PopUpAnswerDetail/Audio/Veil"));
			Assert.NotNull(GameObject.Find("Camera").GetComponent<AudioSource>().clip);
			Assert.Equal(("ARE", "IS"), (host.Label("PopUpAnswerDetail/GivenAnswer"), host.Label("PopUpAnswerDetail/CorrectAnswer")));
			Assert.Equal("5\"", host.Label("PopUpAnswerDetail/Time"));
			// The time bar's x scale is compared to two decimal places.
			Assert.Equal(355f, GameObject.Find("PopUpAnswerDetail/TimeBar").transform.localScale.x, 2);
			Assert.Equal(Wrong, Sprite("PopUpAnswerDetail/Star").color);
			host.Send("PopUpAnswerDetail", "Close");
			Assert.False(host.Exists("PopUpAnswerDetail"));
			Assert.Equal("", host.errors.ToString());
		}
	}

	/// <summary>The challengeData object the countdown scene hands on, with this player as Player 1 or 2.</summary>
	static ChallengeData Challenge(UserData player1, params ChallengeQuestion[] questions)
	{
		// DontDestroyOnLoad keeps this object and its answer lists readable after the challenge
		// loads MenuChallengeResult.
		GameObject kept = new GameObject("challengeData");
		ChallengeData data = kept.AddComponent<ChallengeData>();
		data.Player1 = player1;
		data.Questions.AddRange(questions);
		UnityEngine.Object.DontDestroyOnLoad(kept);
		return data;
	}

	static ChallengeQuestion Question(int id, string mediaType, string title, string text)
	{
		ChallengeQuestion question = new ChallengeQuestion { Id = id, MediaType = mediaType, Title = title, Question = text };
		// The right option "is" comes first here. Answer still finds options by label text rather
		// than by index, so the order shown on screen does not matter.
		question.Options.AddRange(new[] { "is", "are", "am", "" });
		return question;
	}

	/// <summary>A URL on the game-server stand-in: any answer it gives with status 200 loads as an (empty) clip.</summary>
	static string Url(string path)
	{
		// If GAME_SERVER_URL is unset, the variable reads as null and concatenating it yields just
		// the path.
		return Environment.GetEnvironmentVariable("GAME_SERVER_URL") + path;
	}

	/// <summary>Clicks the right option ("is") or a wrong one ("are").</summary>
	static void Answer(Host host, bool right)
	{
		// First throws if no label L0-L3 holds the wanted text.
		int i = Enumerable.Range(0, 4).First(n => host.Label("Options/L" + n) == (right ? "is" : "are"));
		// The clicked button's GameObject is passed as the message argument, matched to its label
		// by the shared index.
		host.Send("MenuChallenge", "OnOptionClicked", GameObject.Find("Options/OptionsBackgrounds/opt" + i));
	}

	/// <summary>Count children at indent 4, named by format, each with the given component lines below it.</summary>
	public static string Lines(int count, string format, params string[] components)
	{
		// Lines(2, "s{0}", "+ UISprite") gives "\n    s0\n      + UISprite\n    s1\n      +
		// UISprite". Each child is indented four spaces and each component line six.
		return string.Concat(Enumerable.Range(0, count).Select(i => "\n    " + string.Format(format, i) + string.Concat(components.Select(c => "\n      " + c))));
	}

	public static UISprite Sprite(string path)
	{
		return GameObject.Find(path).GetComponent<UISprite>();
	}
}
