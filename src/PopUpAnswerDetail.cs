/*
 * Shows the review of one answered question. Init tints the star by correctness, fills in the
 * question, the given and correct answers and a time bar, and shows one of three question views
 * chosen by media type. For audio questions Init starts LoadAudio as a coroutine, which stores the
 * clip once the download ends. Update then polls each frame until the clip reports ready, hides
 * the veil over the audio button and plays the clip. Init must run before the first Update for the
 * audio path to start.
 */
using UnityEngine;
using System.Collections;

public class PopUpAnswerDetail : MonoBehaviour
{
	public UISprite starSprite;
	public UILabel titleLabel;


	public GameObject textQuestionRoot;
	public GameObject imageQuestionRoot;
	public GameObject audioQuestionRoot;

    public UILabel[] questionLabels;
	public UILabel givenAnswerLabel;
	public UILabel correctAnswerLabel;

	public UILabel timeLabel;
	public UISprite timeBar;

    public WebImageDisplay ImageDisplay;

	public GameObject AudioButtonVeil;
	private AudioSource audioSource;
	private AudioClip audioClip;
	private bool isAudioQuestion = false;

	private Color correctColor = new Color(0.56f, 0.93f, 0.08f);
	private Color wrongColor = new Color(1f, 0.23f, 0.1f);

    // Use this for initialization
    void Start () {
	
	}

    // Update is called once per frame
    void Update()
    {
		// The check needs the veil to still be active, so hiding it below makes this run only once
		// per load.
		if ( isAudioQuestion &&  AudioButtonVeil.active && audioClip!= null && audioClip.isReadyToPlay
			)
		{			
			NGUITools.SetActive(AudioButtonVeil, false);
			PlayAudio();
		}
	}

	public void Close()
	{
		DestroyImmediate (this.gameObject);
	}

	public void Init(ChallengeQuestion question, string givenAnswer, bool isCorrect, int time, int questionIndex)
	{
		if (isCorrect)
		{
			starSprite.color = correctColor;
		}else
		{
			starSprite.color = wrongColor;
		}

		// questionIndex is zero-based: index 0 gives a title ending in " 1".
		titleLabel.text = Localization.instance.Get("PopUpAnswerDetailTitle") + " " + (questionIndex + 1);

        foreach (UILabel label in questionLabels)
        {
		    label.text = question.Question;
        }

		NGUITools.SetActive(textQuestionRoot, false);
		NGUITools.SetActive(imageQuestionRoot, false);
		NGUITools.SetActive(audioQuestionRoot, false);

        // A null media type counts as text. Any type that is neither text nor image falls through
        // to the audio view, and both the image and audio views read their URL from
        // question.Title.
        if (question.MediaType == null || question.MediaType.ToLower().StartsWith("text"))
        {
		    NGUITools.SetActive(textQuestionRoot, true);
        }
        else if (question.MediaType.ToLower().StartsWith("image"))
        {
			NGUITools.SetActive(imageQuestionRoot, true);
			this.ImageDisplay.imageUrl = question.Title;
            this.ImageDisplay.Refresh();			
        }
        else
        {
			isAudioQuestion = true;
		    NGUITools.SetActive(audioQuestionRoot, true);
			// Playback uses the AudioSource on the main camera rather than one on this popup.
			this.audioSource = Camera.mainCamera.GetComponent<AudioSource>();
			
			NGUITools.SetActive(this.AudioButtonVeil,true);
			
			StartCoroutine(this.LoadAudio(question.Title));
        }
		
		givenAnswerLabel.text = givenAnswer.ToUpper();
		// The first option is always shown as the correct answer.
		correctAnswerLabel.text = question.Options[0].ToUpper();
		timeLabel.text = time + "\"";
	
		float timeBarWidth = 710f;
		float timeLimit = 10f;
		
		// timeLimit is a float, so this is not integer division: 5 seconds gives 710 × 0.5 = 355
		// units wide, 10 gives the full 710, and 0 hides the bar.
		float scaleX = timeBarWidth * (time/timeLimit);
		
		if (scaleX > 0.01f)
		{
			timeBar.transform.localScale = new Vector3(scaleX, timeBar.transform.localScale.y, timeBar.transform.localScale.z);
		}else
		{
			NGUITools.SetActive(timeBar.gameObject, false);
		}
		
	}
	
	public void PlayAudio()
	{
		// Does nothing while the camera source is already playing, so a repeated tap does not
		// restart the clip.
		if ( ! this.audioSource.isPlaying && audioClip.isReadyToPlay )
		{
			this.audioSource.clip = this.audioClip;
			this.audioSource.Play();
		}
	}
	
	private IEnumerator LoadAudio(string audioURL)
	{		
		WWW loader = new WWW(audioURL);
		yield return loader;
	
		if ( !string.IsNullOrEmpty(loader.error) || loader.audioClip == null )
		{
			Utils.showPopUp(this.gameObject, "Panel", "loadAudioFailed", "ico_warning", Localization.instance.Get("PopUpTitleWarning"), Localization.instance.Get("AssetError"), false);
		}else
		{
			// Loads the clip as 2D and streamed; Update waits for isReadyToPlay before playing it.
			this.audioClip = loader.GetAudioClip(false, true);
		}
	}
}
