/*
 * Runs a placement quiz: it requests the test questions, shows them one at a time with shuffled
 * options, counts correct answers per question level and saves a level derived from those counts
 * to the profile. The question list and position live on a ChallengeData component on a GameObject
 * named challengeData, which is created if absent and destroyed in OnDisable. A click colours the
 * button and sets a flag; Update waits a pause and then calls showNextQuestion, which shows the
 * next question or, after the last, sends the level and opens the result scene on success.
 */
using UnityEngine;
using System.Collections;
using MiniJSON;
using System.Collections.Generic;

public class MenuLevelTest : MonoBehaviour
{
	public UILabel TextQuestion;
	public UISprite[] circles;
	public GameObject optionsRoot;
	public UILabel[] optionLabels;
	
	private ChallengeData challengeData;
	private ChallengeQuestion currentQuestion;
	/// <summary>
	/// Label index of the right option after shuffling, compared with the digit that ends the
	/// clicked button's name.
	/// </summary>
	private int correctAnswer;
	
	private bool readyForNextQuestion = false;
	
	/// <summary>
	/// Seconds between an answer and the next question; the current value counts down in Update and
	/// is reset to this.
	/// </summary>
	private float nextQuestionPause = 1.0f;
	private float nextQuestionCurrentPause = 1.0f;
	
	private Color correctColor = new Color(0.56f, 0.93f, 0.08f);
	private Color wrongColor = new Color(1.0f, 0.23f, 0.10f);
	
	private bool inputAllowed = true;
	
	/// <summary>
	/// Correct answers per question level; question levels must be 0 to 2 to index this array.
	/// </summary>
	private int[] correctAnswersLevels = new int[3]{0,0,0};


	//--------------------------------------
	// INITIALIZE
	//--------------------------------------

	void Awake() 
	{
		Utils.setLoading(true);
	}

	private void Start() 
	{
		GameObject challengeDataObject = GameObject.Find("challengeData");
		
		if(challengeDataObject == null)
		{
			challengeDataObject = new GameObject("challengeData");
			challengeDataObject.AddComponent<ChallengeData>();
		}
		
		challengeData = challengeDataObject.GetComponent<ChallengeData>();
		
		// pedimos las preguntas
		Server.GetLevelTestQuestions();	
	}
	
	void showNextQuestion()
	{
		// The index is advanced before use, so each call moves on to the next question.
		challengeData.currentQuestion++;
		
		// si no terminó
		if(challengeData.currentQuestion < challengeData.Questions.Count)
		{
			inputAllowed = true;
			
			NGUITools.SetActive(optionsRoot, false);
			
			foreach(UILabel label in optionLabels)
			{
				label.text = string.Empty;
			}
			
			correctAnswer = 0;
			
			// Lights the progress circles of all earlier questions.
			for(int cc=0; cc < challengeData.currentQuestion; cc++)
			{
				circles[cc].alpha = 1f;
			}
			
			currentQuestion = challengeData.Questions[challengeData.currentQuestion];
			
			NGUITools.SetActive(optionsRoot, true);
			
			// cambiamos colores aleatoriamente
			Transform optionsBackgrounds = optionsRoot.transform.Find("OptionsBackgrounds");
			// recorremos las opciones
			for(int cc = 0; cc < optionsBackgrounds.childCount; cc++)
			{
				// calculamos los colores
				Color color1 = new Color((52 - (cc*20)) / 256.0f, (164 - (cc*10)) / 256.0f, 1.0f);
				// The hover and pressed colour has 30 more green than the normal one; red and
				// green are over 256 and blue is 1. Example: option 0 gets (52, 164) normally and
				// (52, 194) on hover, and option 1 gets (32, 154) and (32, 184).
				Color color2 = new Color((52 - (cc*20)) / 256.0f, (164 - (cc*10) + 30) / 256.0f, 1.0f);
				
				// obtenemos el objeto.
				GameObject buttonObject = optionsBackgrounds.Find("opt"+cc).gameObject;
				
				// cambiamos el color a la opcion
				buttonObject.GetComponent<UISprite>().color = color1;
				buttonObject.GetComponent<UIButtonColor>().defaultColor = color1;
				buttonObject.GetComponent<UIButtonColor>().hover = color2;
				buttonObject.GetComponent<UIButtonColor>().pressed = color2;
				buttonObject.collider.enabled = true;
			}
			
			Debug.Log(currentQuestion.Options.Count);
			
			// si tenemos opciones vacias...las eliminamos
			for(int cc = currentQuestion.Options.Count-1; cc > 0; cc--)
			{	
				Debug.Log(currentQuestion.Options[cc]);
				
				// Empty options are removed from the end, but index 0 is never removed because it
				// holds the correct answer, which the match below relies on.
				if(currentQuestion.Options[cc] == null || currentQuestion.Options[cc] == string.Empty)
				{
					currentQuestion.Options.RemoveAt(cc);
				}
			}
			
			string[] randomOptions = Utils.RandomizeStrings(currentQuestion.Options.ToArray());
			// recorremos las opciones y se las aplicamos a los UITextInstructions
			for(int cc = 0; cc < currentQuestion.Options.Count && cc < optionLabels.Length; cc++)
			{
				// The label that receives the text of Options[0] becomes correctAnswer. Example:
				// options A (correct), B, C shuffled to C, A, B give correctAnswer 1.
				if(randomOptions[cc] == currentQuestion.Options[0])
				{
					correctAnswer = cc;	
				}
				
				optionLabels[cc].text = randomOptions[cc];
			}
			
			TextQuestion.text = string.Empty;
			TextQuestion.text = currentQuestion.Question;
		}
		else
		{
			challengeData.currentQuestion = 0;
			
			Utils.setLoading(true);
			
			Debug.Log(correctAnswersLevels[0] + "  " + correctAnswersLevels[1] + "  " + correctAnswersLevels[2]);
			
			// si tiene menos de la mitad de respuestas correctas para el nivel, lo mando a EGB
			if(correctAnswersLevels[0] < 6)
			{
				// Example: 7 correct at level 0 and 4 at level 1 give LEVELS[2]; 5 at level 0
				// gives LEVELS[1] whatever follows; 6 and 5 give LEVELS[3]. Level 2 answers are
				// counted but not used here.
				sendLevel(UserData.LEVELS[1]);
			}
			// si tiene menos de la mitad de respuestas correctas para 6 Grado a 4 Año, lo mando a Secundario
			else if(correctAnswersLevels[1] < 5)
			{
				sendLevel(UserData.LEVELS[2]);
			}
			// go pro
			else
			{
				sendLevel(UserData.LEVELS[3]);
			}
		}
	}
	
	void OnOptionClicked(GameObject source)
	{
		if(inputAllowed)
		{
			// Blocks further clicks until showNextQuestion allows input again.
			inputAllowed = false;
			
			// read option index from name
			int chosenOptionIndex = System.Convert.ToInt32(source.name.Substring(source.name.Length - 1));
			
			ChallengeAnswer challengeAnswer = new ChallengeAnswer();
			challengeAnswer.QuestionID = currentQuestion.Id;
			
			// response right
			if(chosenOptionIndex == correctAnswer)
			{
				source.GetComponent<UISprite>().color = correctColor;
				source.GetComponent<UIButtonColor>().defaultColor = correctColor;
				source.GetComponent<UIButtonColor>().hover = correctColor;
				source.GetComponent<UIButtonColor>().pressed = correctColor;
				
				// sumamos una respuesta correcta para el nivel
				correctAnswersLevels[currentQuestion.Level]++;
			}
			// response wrong
			else
			{
				source.GetComponent<UISprite>().color = wrongColor;
				source.GetComponent<UIButtonColor>().defaultColor = wrongColor;
				source.GetComponent<UIButtonColor>().hover = wrongColor;
				source.GetComponent<UIButtonColor>().pressed = wrongColor;
			}
			
			// Lights the current question's circle as soon as it is answered.
			circles[challengeData.currentQuestion].alpha = 1f;

			readyForNextQuestion = true;
		}
	}
	void Update() 
	{
		if(readyForNextQuestion)
		{
			nextQuestionCurrentPause -= Time.deltaTime;
			
			if(nextQuestionCurrentPause < 0.0f)
			{
				// Runs after about one second; the flag is cleared before showNextQuestion so the
				// next answer starts a fresh pause.
				nextQuestionCurrentPause = nextQuestionPause;
				readyForNextQuestion = false;
				showNextQuestion();
			}
		}
	}

	#region Server Rest AIR

	void OnEnable()
	{
		Server.getLevelTestQuestionsSuccessEvent += getQuestionsSuccess;
		Server.getLevelTestQuestionsFailedEvent += getQuestionsFailed;

		Server.putProfileSuccessEvent += onPutSuccess;
		Server.putProfileFailedEvent += onPutFailed;
	}
	
	void OnDisable()
	{
		Server.getLevelTestQuestionsSuccessEvent -= getQuestionsSuccess;
		Server.getLevelTestQuestionsFailedEvent -= getQuestionsFailed;

		Server.putProfileSuccessEvent -= onPutSuccess;
		Server.putProfileFailedEvent -= onPutFailed;
		
		GameObject challengeDataObject = GameObject.Find("challengeData");
		
		if(challengeDataObject != null)
		{
			// Destroys the shared challengeData object on leaving, so a later test starts with an
			// empty question list.
			DestroyImmediate(challengeDataObject);
		}
	}
	
	void getQuestionsSuccess(string result)
	{
		IList info = (IList)Json.Deserialize( result );
		
		if(info.Count < 1)
		{
			// An empty list shows a popup whose token makes onYes go back to login, and no
			// question is shown.
			Utils.showPopUp(gameObject, "Panel", "getQuestionsFailed", "ico_warning", Localization.instance.Get("PopUpTitleWarning"), Localization.instance.Get("ChallengeQuestionsNotFound"), false);
		}
		else
		{
			foreach (IDictionary questionObject in info)
			{
				ChallengeQuestion challengeQuestion = new ChallengeQuestion();
				
				challengeQuestion.Id = System.Convert.ToInt32(questionObject["id"]);
				challengeQuestion.Level = System.Convert.ToInt32(questionObject["level"]);
				challengeQuestion.MediaType = (string)questionObject["media_type"];
				challengeQuestion.Title = (string)questionObject["title"];
				challengeQuestion.Question = (string)questionObject["question"];
				challengeQuestion.Help = (string)questionObject["tip"];
				
				IList options = (IList)questionObject["options"];
				// Each option is cast to string; the first one is the correct answer, as
				// showNextQuestion uses it.
				foreach (string option in options)
				{
					challengeQuestion.Options.Add(option);
				}
				
				challengeData.Questions.Add(challengeQuestion);
			}
		}
		
		Utils.setLoading(false);
		
		if(info.Count > 0) showNextQuestion();
	}
	
	void getQuestionsFailed(string errors)
	{
		Utils.setLoading(false);

		Utils.showPopUp(gameObject, "Panel", "getQuestionsFailed", "ico_warning", Localization.instance.Get("PopUpTitleWarning"), errors, false);
	}

	void sendLevel(int lvl)
	{
		Utils.setLoading(true);
		User.setLevel(lvl);
		Server.PutProfile();
	}
	
	public void onPutSuccess(string result)
	{
		StartCoroutine("LoadDelayed","MenuLevelTestResult");
	}
	
	public void onPutFailed(string errors)
	{
		Utils.setLoading(false);
		Utils.showPopUp(gameObject, "Panel", "putFailed", "ico_warning", Localization.instance.Get("PopUpTitleWarning"), errors, false);
		// On failure the level is reset to -1 and the player goes back to login.
		User.setLevel(-1);
		Back();
	}
	
	#endregion
	
	// Called from error popUp
	public void onYes(string token)
	{
		if(token.Equals("getQuestionsFailed"))
		{
			Back();
		}
	}
	
	public void Back()
	{
		Utils.setLoading(true);
		StartCoroutine("LoadDelayed","MenuLogin");
	}
	
	IEnumerator LoadDelayed(string NextLevel)
	{
		yield return new WaitForSeconds(.1F);
		Application.LoadLevel (NextLevel);
	}
}
