/*
 * Runs one round of a quiz challenge using the shared ChallengeData object. It steps through its
 * Questions and records one ChallengeAnswer per question in the current player's answer list.
 * showNextQuestion resets per-question state, shuffles the options and shows a text, image or
 * audio prompt. Update resumes the time bar once readyToStart is set and waitingPause has run out.
 * OnOptionClicked scores the choice, colors the button and star, and sets readyForNextQuestion,
 * which Update turns into the next showNextQuestion call after a one-second pause. After the last
 * question the result scene is loaded.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class MenuChallenge : MonoBehaviour
{
    public GameObject ImageRoot;
    public WebImageDisplay ImageDisplay;
    public UILabel ImageQuestion;
    public GameObject TextRoot;
    public UILabel TextTitle;
    public UILabel TextQuestion;
    public AudioSource audioSource;
    public GameObject AudioRoot;
    public UILabel AudioQuestion;
    public GameObject AudioButtonVeil;
    private AudioClip audioClip;
    /// <summary>
    /// Lets Update check the audio veil only for audio questions.
    /// </summary>
    private Boolean isAudioQuestion = false;
    /// <summary>
    /// While set, audio does not auto-play and ImageDownloaded does not set readyToStart. onYes
    /// clears it when the tutorial popup is confirmed.
    /// </summary>
    private Boolean waitingForTutorialPopUp = false;


    /// <summary>
    /// One star per question, indexed by ChallengeData.currentQuestion.
    /// </summary>
    public UISprite[] stars;
    public GameObject optionsRoot;
    public UILabel[] optionLabels;
    public GameObject[] optionSplitPunches;

    public AudioClip okAudio;
    public AudioClip koAudio;

    public TimeBar timeBar;

    private ChallengeData challengeData;
    private ChallengeQuestion currentQuestion;
    /// <summary>
    /// Position of the correct option in the shuffled order shown on screen.
    /// </summary>
    private int correctAnswer = 0;
    private string[] randomizedOptions;
    private bool readyToStart = false;
    private bool readyForNextQuestion = false;

    private bool splitJokerUsed = false;
    private bool timeJokerUsed = false;

    private float preQuestionPause = 0.5f;
    /// <summary>
    /// Countdown, in seconds, that must reach zero before the timer starts. For audio questions it
    /// is replaced by the clip length.
    /// </summary>
    private float waitingPause = 0.5f;
    /// <summary>
    /// Score for an instant answer, lowered by 70 per second in getScore.
    /// </summary>
    private float maxPossibleScore = 1000f;

    private float nextQuestionPause = 1f;
    /// <summary>
    /// Countdown between answering and showing the next question, reset to nextQuestionPause after
    /// each use.
    /// </summary>
    private float nextQuestionCurrentPause = 1f;

    private Color correctColor = new Color(0.56f, 0.93f, 0.08f);
    private Color wrongColor = new Color(1f, 0.23f, 0.1f);

    /// <summary>
    /// Only the first answer per question is accepted; showNextQuestion sets this back to true.
    /// </summary>
    private bool inputAllowed = true;

    void Start()
    {
        GameObject cData = GameObject.Find("challengeData");
        if (cData != null)
        {
            challengeData = cData.GetComponent<ChallengeData>();
            // Only this player's answer list is cleared, so the other player's recorded answers
            // stay.
            if (IamPlayer1())
            {
                challengeData.Player1Answers.Clear();
            }
            else 
            {
                challengeData.Player2Answers.Clear();
            }
            // showNextQuestion increments currentQuestion before reading it, so a stored -1 shows
            // Questions[0].
            showNextQuestion();
        }
    }

    void showNextQuestion()
    {
        challengeData.currentQuestion = challengeData.currentQuestion + 1;
        
        if (challengeData.currentQuestion < challengeData.Questions.Count)
        {
            inputAllowed = true;
            audioClip = null;
            isAudioQuestion = false;
            waitingForTutorialPopUp = false;
            timeBar.Reset();
            NGUITools.SetActive(TextRoot, false);
            NGUITools.SetActive(ImageRoot, false);
            NGUITools.SetActive(AudioRoot, false);

            NGUITools.SetActive(optionsRoot, false);

            splitJokerUsed = false;
            timeJokerUsed = false;
            
            readyToStart = false;
            waitingPause = preQuestionPause;

            correctAnswer = 0;

            // Stars for the questions already answered are shown; their colors were set when each
            // was answered.
            for (int i = 0; i < challengeData.currentQuestion; i++)
            {
                NGUITools.SetActive(stars[i].gameObject, true);
            }

            currentQuestion = challengeData.Questions[challengeData.currentQuestion];
            
            NGUITools.SetActive(optionsRoot, true);
            foreach (GameObject spGameObject in optionSplitPunches)
            {
                NGUITools.SetActive(spGameObject, false);
            }
            Transform optionsBackgrounds = optionsRoot.transform.Find("OptionsBackgrounds");

            // Each background child must be named opt followed by its index, from opt0 to one less
            // than childCount. Colliders are re-enabled for the new question.
            for (int i = 0; i < optionsBackgrounds.childCount; i++ )
            {
                Color c = Utils.GetColorForIndex(i);
                // Hover and pressed are 20 steps of 255 lighter on each channel.
                Color cOver = new Color(c.r + 20f / 255f, c.g + 20f / 255f, c.b + 20f / 255f, 1.0f);
                GameObject background = optionsBackgrounds.Find("opt" + i).gameObject;
                background.GetComponent<UISprite>().color = c;
                background.GetComponent<UIButtonColor>().defaultColor = c;
                background.GetComponent<UIButtonColor>().hover = cOver;
                background.GetComponent<UIButtonColor>().pressed = cOver;
                background.collider.enabled = true;
            }


            // The loop stops at 1, so Options[0] is kept even if empty, since it is taken as the
            // correct answer below. Walking backwards keeps RemoveAt from shifting entries not yet
            // checked.
            for (int i = currentQuestion.Options.Count - 1; i > 0; i--)
            {
                if (currentQuestion.Options[i] == null || currentQuestion.Options[i]==string.Empty)
                {
                    currentQuestion.Options.RemoveAt(i);
                }
            }
            // After shuffling, the correct index is found by matching text against Options[0]. If
            // two options have the same text, the last match wins. Only as many options as there
            // are labels are shown.
            randomizedOptions = Utils.RandomizeStrings(currentQuestion.Options.ToArray());
            for (int i = 0; i < currentQuestion.Options.Count && i < optionLabels.Length; i++)
            {                
                if (randomizedOptions[i] == currentQuestion.Options[0])
                {
                    correctAnswer = i;
                }
                optionLabels[i].text = randomizedOptions[i];
            }

            // A null or text media type shows a text prompt that is ready at once. An image type
            // waits for ImageDownloaded. Any other type is treated as audio.
            if (currentQuestion.MediaType == null || currentQuestion.MediaType.ToLower().StartsWith("text"))
            {
                NGUITools.SetActive(TextRoot, true);
                TextTitle.text = string.Empty;
                TextQuestion.text = string.Empty;
                TextTitle.text = currentQuestion.Question;
                // An empty Question falls back to showing the Title.
                if (TextTitle.text == string.Empty)
                {
                    TextTitle.text = currentQuestion.Title;
                }
                readyToStart = true;
            }
            else if (currentQuestion.MediaType.ToLower().StartsWith("image"))
            {
                NGUITools.SetActive(ImageRoot, true);
                // For image and audio questions, Title holds the media URL.
                ImageDisplay.imageUrl = currentQuestion.Title;
                // ImageDownloaded is the public method that sets readyToStart for image questions.
                ImageDisplay.setListener(gameObject);
                ImageQuestion.text = currentQuestion.Question;
                ImageDisplay.Refresh();
            } 
            else 
            {
                isAudioQuestion = true;
                audioSource.Stop();
                NGUITools.SetActive(AudioRoot, true);
                AudioQuestion.text = currentQuestion.Question;
                // The veil covers the audio button until Update finds the clip ready to play.
                NGUITools.SetActive(AudioButtonVeil, true);
                StartCoroutine(LoadAudio(currentQuestion.Title));
                /* Audio Tutorial Popup */
                if (PlayerPrefs.GetInt("TutorialAudio", 0) < 1)
                {
                    waitingForTutorialPopUp = true;
                    Utils.showPopUp(gameObject, "Panel", "AudioTutorial", "icon_listening",
                        Localization.instance.Get("TutorialAudioTitle"),
                        Localization.instance.Get("TutorialAudioDescription"),
                        false);
                }
            }

        }
        else 
        {
            // currentQuestion is reset to 0 before the result scene loads, after LoadDelayed's
            // 0.1-second delay.
            challengeData.currentQuestion = 0;
            Utils.setLoading(true);
            StartCoroutine("LoadDelayed", "MenuChallengeResult");
        }
    }

    void OnOptionClicked(GameObject source)
    {
        if (!inputAllowed) return;
        inputAllowed = false;
        timeBar.pause();
        ChallengeAnswer answer = new ChallengeAnswer();
        answer.QuestionID = currentQuestion.Id;
        answer.ElapsedTime = timeBar.getCurrentTime();
        answer.SplitJokerUsed = splitJokerUsed;
        answer.TimeJokerUsed = timeJokerUsed;
        // The option index is the last character of the clicked object's name, so opt2 gives 2. It
        // must line up with optionLabels and randomizedOptions.
        int index = Convert.ToInt32(source.name.Substring(source.name.Length - 1));
        answer.givenAnswer = randomizedOptions[index];

        if (index == correctAnswer)
        {
            NGUITools.SetActive(stars[challengeData.currentQuestion].gameObject, true);
            stars[challengeData.currentQuestion].color = correctColor;
            source.GetComponent<UISprite>().color = correctColor;
            source.GetComponent<UIButtonColor>().defaultColor = correctColor;
            source.GetComponent<UIButtonColor>().hover = correctColor;
            source.GetComponent<UIButtonColor>().pressed = correctColor;
            answer.Score = getScore(answer.ElapsedTime);
            if (okAudio != null && Utils.GetSoundVolume() > 0)
            {
                AudioSource.PlayClipAtPoint(okAudio, Camera.main.transform.position);
            }
        }
        else
        {
            NGUITools.SetActive(stars[challengeData.currentQuestion].gameObject, true);
            stars[challengeData.currentQuestion].color = wrongColor;
            source.GetComponent<UISprite>().color = wrongColor;
            source.GetComponent<UIButtonColor>().defaultColor = wrongColor;
            source.GetComponent<UIButtonColor>().hover = wrongColor;
            source.GetComponent<UIButtonColor>().pressed = wrongColor;
            answer.Score = 0;
            if (koAudio != null && Utils.GetSoundVolume() > 0)
            {
                AudioSource.PlayClipAtPoint(koAudio, Camera.main.transform.position);
            }
        }

        if (IamPlayer1())
        {
            // Inserting at currentQuestion works because Start cleared the list and each question
            // adds exactly one answer, so the index equals the list's count.
            challengeData.Player1Answers.Insert(challengeData.currentQuestion, answer);
        }
        else
        {
            challengeData.Player2Answers.Insert(challengeData.currentQuestion, answer);
        }
        readyForNextQuestion = true;
        
    }

    void Update()
    {
        if (readyForNextQuestion)
        {
            nextQuestionCurrentPause -= Time.deltaTime;
            // The countdown is reset for the next use before showNextQuestion runs.
            if (nextQuestionCurrentPause < 0f)
            {
                nextQuestionCurrentPause = nextQuestionPause;
                readyForNextQuestion = false;
                showNextQuestion();
            }
        }
        else
        {
            /* turns veil off */
            if (isAudioQuestion && AudioButtonVeil.active && !waitingForTutorialPopUp)
            {
                if (audioClip != null)
                {
                    if (audioClip.isReadyToPlay)
                    {
                        // Once the clip is ready and no tutorial popup is pending, the veil is
                        // removed and the clip plays. waitingPause is set to the clip's length, so
                        // the timer starts only after playback.
                        NGUITools.SetActive(AudioButtonVeil, false);
                        PlayAudio();
                        waitingPause = audioClip.length;
                    }
                }
                
            }

            // The countdown keeps running every frame, but it only matters while readyToStart is
            // set.
            waitingPause -= Time.deltaTime;

            // game start
            if (readyToStart && waitingPause <= 0f)
            {
                timeBar.resume();
                readyToStart = false;
            }
        }


    }

    /// <summary>
    /// For image questions the tutorial flag is never set, since only audio questions set it.
    /// </summary>
    public void ImageDownloaded()
    {
        if (!waitingForTutorialPopUp)
        {
            readyToStart = true;
        }
    }

    /// <summary>
    /// Does nothing while audio is playing or the clip is not ready. Otherwise it plays the clip
    /// and sets readyToStart.
    /// </summary>
    public void PlayAudio()
    {
        if (!audioSource.isPlaying)
        {
            if (audioClip.isReadyToPlay)
            {
                audioSource.clip = audioClip;
                audioSource.Play();
                readyToStart = true;
            }
            
        }
    }

    private Boolean IamPlayer1()
    {
        // The local player is Player1 when its UserID equals the current user's ID; otherwise
        // answers go to Player2.
        return (challengeData.Player1.UserID == User.getID());
    }

    private int getScore(float elapsedTime)
    {
        // For example, an answer after 2 seconds scores 1000 − 2 × 70 = 860. After about 14.3
        // seconds the result falls below zero.
        return (int)(maxPossibleScore - elapsedTime * 70);
    }

    void OnEnable()
    {
    }

    void OnDisable()
    {
    }

    public void Back()
    {
        Utils.setLoading(true);
        // destroy challengedata
        GameObject cData = GameObject.Find("challengeData");
        if (cData != null)
        {
            // The shared object is destroyed immediately, before MenuHome starts loading.
            DestroyImmediate(cData);

        }

        StartCoroutine("LoadDelayed", "MenuHome");
    }


    public void onYes(string token)
    {
        // Popup tokens choose the action. loadAudioFailed returns to the home menu, and
        // AudioTutorial ends the wait and records that the tutorial was seen.
        if (token.Equals("loadAudioFailed"))
        {
            Back();
        }
        else if (token.Equals("AudioTutorial"))
        {
            waitingForTutorialPopUp = false;
            PlayerPrefs.SetInt("TutorialAudio", 1);
        }
    }


    /// <summary>
    /// On resume, the current question, if still unanswered, is recorded as a wrong answer with 0
    /// score. Setting the pause to 0 moves on to the next question on the next frame.
    /// </summary>
    private void OnApplicationPause(bool paused)
    {
        if (!paused && inputAllowed)
        {
            inputAllowed = false;
            timeBar.pause();
            ChallengeAnswer answer = new ChallengeAnswer();
            answer.QuestionID = currentQuestion.Id;
            answer.ElapsedTime = 0f;
            answer.SplitJokerUsed = splitJokerUsed;
            answer.TimeJokerUsed = timeJokerUsed;
            answer.Score = 0;
            answer.givenAnswer = string.Empty;

            // The star for this question is shown in the wrong color, as for a wrong click.
            NGUITools.SetActive(stars[challengeData.currentQuestion].gameObject, true);
            stars[challengeData.currentQuestion].color = wrongColor;

            if (IamPlayer1())
            {
                challengeData.Player1Answers.Insert(challengeData.currentQuestion, answer);
            }
            else
            {
                challengeData.Player2Answers.Insert(challengeData.currentQuestion, answer);
            }
            readyForNextQuestion = true;
            nextQuestionCurrentPause = 0f;
        }
    }

    /// <summary>
    /// Started by name with the scene name as its argument. The 0.1-second wait comes after the
    /// loading indicator is switched on.
    /// </summary>
    IEnumerator LoadDelayed(String NextLevel)
    {
        yield return new WaitForSeconds(0.1f);
        Application.LoadLevel(NextLevel);
    }

    IEnumerator LoadAudio(string audioURL)
    {
        WWW loader = new WWW(audioURL);
        yield return loader;
        // On a download error or missing clip, readyToStart is set so the timer still starts.
        // audioClip stays null, so the veil stays up.
        if (!String.IsNullOrEmpty(loader.error) || loader.audioClip == null)
        {
            readyToStart = true;
        }
        else
        {
            // The clip is loaded as non-3D and streaming, and Update waits on isReadyToPlay before
            // playing it.
            audioClip = loader.GetAudioClip(false, true);
        }
    }
}
