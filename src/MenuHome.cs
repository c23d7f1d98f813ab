/*
 * Drives the home menu scene: at start it reads the tutorial and interstitial flags from
 * PlayerPrefs, clears cached tournament data and asks the server for championships. Server replies
 * arrive through static events that are subscribed in OnEnable and removed in OnDisable, and they
 * chain. The championships reply, success or failure, requests academic challenges when the user
 * has an academy and tournaments otherwise. The academic success reply then requests tournaments
 * too. The tournaments reply sorts active challenges into four groups, adds one flip button per
 * challenge to the grid and hides the loading indicator. Button handlers leave for other scenes
 * after a short delay.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using MiniJSON;

using P31.RestKit;

public class MenuHome : MonoBehaviour
{
	/// <summary>
	/// Parent of both kinds of challenge button; RefreshTournamentsList empties it and the server
	/// replies refill it.
	/// </summary>
	public UIGrid buttonsGrid;
	
	public GameObject bannerPlaceHolder;
	
	public HomeTop homeTop;
	
	public TutorialScreen TutorialHomeNewGame;
	public TutorialScreen TutorialHomeChampionships;

	/// <summary>
	/// The flip button that is currently turned over; OnFlip flips it back when another one turns,
	/// so at most one stays open.
	/// </summary>
	FlipOnY activeTournamentButton;
	
	/// <summary>
	/// Set in Start from the ShowInterSitial preference; while true, getTournamentsSuccess does not
	/// show the next queued notification.
	/// </summary>
	bool showingIntersitial;
	/// <summary>
	/// Guard so a refresh that is already waiting on the server is not started again; the
	/// tournaments reply and the failure handlers that end the chain clear it.
	/// </summary>
	bool refreshingTournamentList;
	
	/// <summary>
	/// These two limits are only read in Start, where they are copied into Utils.
	/// </summary>
	int maxActiveTournamentsForNonPremium = 10;
	
	int maxActiveTournamentsForPremium = 25;

	void Awake() 
    {
		// Shows the loading indicator before the first frame; it stays on until a tournaments
		// reply or a failure handler turns it off.
		Utils.setLoading(true);
	}

	void Start() 
    {
		Utils.maxActiveTournamentForNonPremium = maxActiveTournamentsForNonPremium;
		Utils.maxActiveTournamentsForPremium = maxActiveTournamentsForPremium;

		// The key stays below 1 until the new-game tutorial is marked seen; TutorialSeen reacts to
		// this same key.
		if(PlayerPrefs.GetInt("TutorialHomeNewGame",0) < 1)
		{
			NGUITools.SetActive(TutorialHomeNewGame.gameObject, true);
			TutorialHomeNewGame.Init(gameObject, "TutorialHomeNewGame");
		}

        if(GoogleAnalytics.instance)
        {
            GoogleAnalytics.instance.LogScreen("Home");
        }

        GCMManager.Instance.RegisterGCM();

		// chequeamos si hay intersitial pendiente
		showingIntersitial = PlayerPrefs.GetInt("ShowInterSitial",0) > 0;
		
		// si la notificacion es de patrocinio, mostramos el popup de info con el boton radial
		bool isSponsored = User.IsPromoChampionship();
		
		// A pending interstitial for a sponsored championship shows the pro championship popup
		// instead of the championships tutorial; the tutorial check can still run later through
		// OwnInterstitialSeen.
		if(showingIntersitial && isSponsored)
		{
			Dictionary<string,string> proInfo = User.GetLastProChampionshipInfo();
			Utils.showProChampionshipInfoPopUp(proInfo["description"],proInfo["prize"],proInfo["bannerURL"],proInfo["webURL"],5,gameObject);
		}
		else
		{
			ShowChampionshipsTutorialIfNeeded();
		}

		// The flag is removed right after it is read, so the interstitial is handled on this visit
		// only.
		PlayerPrefs.DeleteKey("ShowInterSitial");
	
		// borramos los user del tournament que usabamos
		Utils.ClearTempPreferences();
		Utils.ClearCacheObjects();
		Utils.ClearTournamentUsersCache();

		// obtenemos los campeonatos
		Server.GetChampionships();
	}

	/// <summary>
	/// The championships tutorial only appears once the new-game tutorial is marked seen, and its
	/// key is set as soon as it is shown, so it appears once.
	/// </summary>
	void ShowChampionshipsTutorialIfNeeded()
	{
		if(PlayerPrefs.GetInt("TutorialHomeNewGame",0) > 0 && PlayerPrefs.GetInt("TutorialHomeChampionships",0) < 1)
		{
			NGUITools.SetActive(TutorialHomeChampionships.gameObject, true);
			PlayerPrefs.SetInt("TutorialHomeChampionships",1);
		}
	}

	/// <summary>
	/// When the new-game tutorial reports that it was seen, the player goes straight to the new
	/// challenge scene.
	/// </summary>
	public void TutorialSeen(string token)
	{
		if(token == "TutorialHomeNewGame")
		{
			NewChallenge();
		}
	}

	void Update()
	{
		// escape
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			// The "exit" token makes onYes quit the application if the player confirms.
			Utils.showPopUp(gameObject, "Panel", "exit", "ico_warning", Localization.instance.Get("PopUpTitleWarning"), Localization.instance.Get("ConfirmExit"), true);
		}
	}

	/// <summary>
	/// Pairs with OnDisable; without the removal, the static Server events would keep references to
	/// this component after the scene is left.
	/// </summary>
	void OnEnable()
	{
		Server.getChampionshipsSuccess += getChampionshipsSuccess;
		Server.getChampionshipsFailed += getChampionshipsFailed;
		Server.getTournamentsSuccessEvent += getTournamentsSuccess;
		Server.getTournamentsFailedEvent += getTournamentsFailed;
		Server.deleteTournamentSuccess += deleteTournamentSuccess;
		Server.getAcademicChallengesSuccessEvent += getAcademicChallengesSuccess;
		Server.getAcademicChallengesFailedEvent += getAcademicChallengesFailed;
	}
	
	void OnDisable()
	{
		Server.getChampionshipsSuccess -= getChampionshipsSuccess;
		Server.getChampionshipsFailed -= getChampionshipsFailed;
		Server.getTournamentsSuccessEvent -= getTournamentsSuccess;
		Server.getTournamentsFailedEvent -= getTournamentsFailed;
		Server.deleteTournamentSuccess -= deleteTournamentSuccess;
		Server.getAcademicChallengesSuccessEvent -= getAcademicChallengesSuccess;
		Server.getAcademicChallengesFailedEvent -= getAcademicChallengesFailed;

		// Stores the championship countdown under TournamentRemainingSeconds so the value outlives
		// the scene.
		PlayerPrefs.SetFloat("TournamentRemainingSeconds", homeTop.GetRemainingSeconds());
	}


	/// <summary>
	/// Keeps the count that getTournamentsSuccess rebuilt in step with a deletion, without fetching
	/// the list again.
	/// </summary>
	void deleteTournamentSuccess(string result)
	{
		Utils.activeTournaments--;
	}
	
	void getChampionshipsSuccess(string result)
	{
		// Expects a JSON array: element 0 holds the current championship, and an optional element
		// 1 holds the last championship's result.
		IList info = (IList)Json.Deserialize( result );
		if(info.Count > 0)
		{
			IDictionary parentData = (IDictionary)info[0];
			
			// remaining_time goes through Convert.ToInt64, so any numeric JSON value works as the
			// countdown start.
			homeTop.SetRemainingSeconds(System.Convert.ToInt64(parentData["remaining_time"]));
			
			// tenemos promocion
			IList promotions = (IList)parentData["promotions"];
			// promotions may be missing or empty; only its first entry is shown.
			if(promotions != null && promotions.Count > 0)
			{
				homeTop.SetPromotion((IDictionary)promotions[0]);
			}
			
			// tenemos score
			if(info.Count > 1)
			{
				// Example: if the second element is {"won":3,"lost":1,"tied":0}, the end popup
				// shows 3, 1 and 0.
				IDictionary stats = (IDictionary)info[1];
				int winCount = System.Convert.ToInt32(stats["won"]);
				int loseCount = System.Convert.ToInt32(stats["lost"]);
				int tieCount = System.Convert.ToInt32(stats["tied"]);
				
				// mostramos el popup de resultado
				Utils.showEndChampionshipPopUp(winCount,loseCount,tieCount);
			}
		}
		
		// obtenemos los torneos
		if (User.getAcademy() != string.Empty)
		{
			// Academic challenges are fetched first for users with an academy; their success
			// handler then requests tournaments, so the grid holds both kinds of button.
			Server.GetAcademicChallenges();
		}
		else
		{
			Server.GetTournaments();			
		}
	}
	
	void getChampionshipsFailed(string errors)
	{
		// A failure still continues the chain below, so the grid fills even without championship
		// data; onYes ignores this popup's token.
		Utils.setLoading(false);
		Utils.showPopUp(gameObject, "Panel", "getChampionshipsFailed", "ico_warning", Localization.instance.Get("PopUpTitleWarning"), errors, false);
		
		// obtenemos los torneos
		if (User.getAcademy() != string.Empty)
		{
			Server.GetAcademicChallenges();
		}
		else
		{
			Server.GetTournaments();
		}
	}
	
	/// <summary>
	/// Only refreshes when the grid already has at least one child and no refresh is pending.
	/// </summary>
	public void RefreshTournamentsList()
	{
		// borramos la lista para volver a pedirla
		if(buttonsGrid.transform.childCount >= 1)
		{
			if (!refreshingTournamentList)
			{
				refreshingTournamentList = true;

				Utils.setLoading(true);

				// Destroys children from the last one down to index 1, so the child at index 0
				// stays; DestroyImmediate removes them at once, before the new buttons are added.
				for (int i = (buttonsGrid.transform.GetChildCount() - 1); i > 0; i--) 
				{
					DestroyImmediate(buttonsGrid.transform.GetChild(i).gameObject);
				}
			
				if (User.getAcademy() != string.Empty)
				{
					Server.GetAcademicChallenges();
				}
				else
				{
					Server.GetTournaments();
				}
			}
		}
	}
	
	void getTournamentsSuccess(string result)
	{
		// The active count is rebuilt from scratch on every reply; between replies
		// deleteTournamentSuccess only decrements it.
		Utils.activeTournaments = 0;

		IList info = (IList)Json.Deserialize( result );
		// Four groups of active challenges, indexed by group number minus one; buttons are added
		// group by group, so this is their order in the grid.
		List<List<IDictionary>> churros = new List<List<IDictionary>>();
		churros.Add(new List<IDictionary>()); // my
		churros.Add(new List<IDictionary>()); // their
		churros.Add(new List<IDictionary>()); // finished
		churros.Add(new List<IDictionary>()); // revenge

		if(info.Count > 0)
		{
			for (int i = 0; i < info.Count; i++) 
			{
				IDictionary challenge = (IDictionary)info[i];

				string state = (string)challenge["status"];
				// Inactive challenges get no button; only the opponent's name is recorded as
				// hidden, using the joined player's name when the owner is the local user.
				if (state.Equals("inactive"))
				{
					// asignamos el nombre del usuario que no es el nuestro
					IDictionary owner = (IDictionary)challenge["owner"];
					string userName = (string)owner["name"];
					// si nos invitaron a jugar, el owner somos nosotros
					if(userName.ToLower().Equals(User.getName().ToLower()))
					{
						IDictionary joined = (IDictionary)challenge["joined"];
						userName = (string)joined["name"];
					}
                    Utils.AddHiddenTournamentUser(userName);
				}
				else if (state.Equals("active"))
				{
					Utils.activeTournaments++;

					// pokeable picks between groups 3 and 4 in two of the cases below.
					bool lastAnswerCorrect = (bool)challenge["pokeable"];

					// en base a los movimientos y si pokeable or not, determinamos en cual boton poner al desafio.
					int movements = System.Convert.ToInt32(challenge["movements_count"]);
					int myChurro = 0; // 1 = my, 2 = their, 3 = notlose

					IDictionary owner = (IDictionary)challenge["owner"];
					string ownerUserID = ""+System.Convert.ToInt32(owner["id"]);
					// IDs go to int and then to string so they compare with User.getID() as
					// decimal text.
					string tournamentOwner = ""+System.Convert.ToInt32(challenge["tournament_owner"]);

					if(tournamentOwner == User.getID())
					{
						Debug.Log("SOY EL OWNER - LA CANTIDAD DE MOVIMIENTOS ES: " + movements);
					}
					else
					{
						Debug.Log("SOY EL JOINED - LA CANTIDAD DE MOVIMIENTOS ES: " + movements);
					}


					// The group comes from the movement count modulo 4 and from whether the local
					// user owns the tournament. Example: 5 movements, the user owns it and
					// pokeable is true: 5 % 4 = 1, so group 3; with pokeable false it is group 4.
					// With 2 or 6 movements the owner gets group 4 and the other player group 2.
					switch(movements%4)
					{
					case 0:
						Debug.Log("ESTAMOS EN EL CASE 0");
						// si soy el owner => my = 2 => 
						// si no soy el owumer => their = 4
						if(tournamentOwner == User.getID()) 
						{
							myChurro = 2;
						} 
						else 
						{
							myChurro = 4;
						}
						break;
					case 1:
						Debug.Log("ESTAMOS EN EL CASE 1");

						if(tournamentOwner == User.getID()) 
						{
							if(lastAnswerCorrect)
							{
								myChurro = 3; // notlose
							}
							else
							{
								myChurro = 4; // revenge
							}
						} 
						else 
						{
							// once el challenge se inicio (3 movimientos)
							if(movements < 4)
							{
								// For the player who does not own the tournament, case 1 below 4
								// movements means exactly 1 movement, which goes to group 1; 5, 9
								// and so on go to group 2.
								myChurro = 1;
							}
							else
							{
								myChurro = 2;
							}
						}
						break;
					case 2:
						Debug.Log("ESTAMOS EN EL CASE 2");

						if(tournamentOwner == User.getID()) 
						{
							myChurro = 4;
						} 
						else 
						{
							myChurro = 2;
						}
						break;
					case 3:
						Debug.Log("ESTAMOS EN EL CASE 3");

						if(tournamentOwner == User.getID())
						{
							myChurro = 2;
						}
						else if(lastAnswerCorrect)
						{
							myChurro = 3; // notlose
						}
						else
						{
							myChurro = 4; // revenge
						}
						break;
					}
					
					// add challenge to churro array
					churros[myChurro-1].Add(challenge);
				}
			}
			
			// ahora recorremos los churros y limpiamos los
			for(int cc = 0; cc < churros.Count; cc++)
			{
				for(int ccc = 0; ccc < churros[cc].Count; ccc++)
				{
					// Second pass: builds one button per grouped challenge, working through the
					// groups in order.
					IDictionary challenge = churros[cc][ccc];
					
					// pedimos la info del usuario
					IDictionary challengeDataMy = (IDictionary)challenge["owner"];
					
					// Both players come from the owner and joined objects of the reply; which one
					// is the local user is settled below by ID.
					UserData dataMy = new UserData();
					dataMy.UserID = ""+System.Convert.ToInt32(challengeDataMy["id"]);
					dataMy.FacebookID = (string)challengeDataMy["uid"];
					dataMy.Name = (string)challengeDataMy["name"];
					dataMy.Level = System.Convert.ToInt32(challengeDataMy["level"]);
					dataMy.Mark = System.Convert.ToInt32(challengeDataMy["mark"]);
					dataMy.ColorSet = System.Convert.ToInt32(challengeDataMy["color"]);
					dataMy.Provider = (string)challengeDataMy["provider"];
					
					// pedimos la info del usuario
					IDictionary challengeDataTheir = (IDictionary)challenge["joined"];
					
					UserData dataTheir = new UserData();
					dataTheir.UserID = ""+System.Convert.ToInt32(challengeDataTheir["id"]);
					dataTheir.FacebookID = (string)challengeDataTheir["uid"];
					dataTheir.Name = (string)challengeDataTheir["name"];
					dataTheir.Level = System.Convert.ToInt32(challengeDataTheir["level"]);
					dataTheir.Mark = System.Convert.ToInt32(challengeDataTheir["mark"]);
					dataTheir.ColorSet = System.Convert.ToInt32(challengeDataTheir["color"]);
					dataTheir.Provider = (string)challengeDataTheir["provider"];

                    int wonMy = System.Convert.ToInt32(challengeDataMy["won_games"]);
					int wonTheir = System.Convert.ToInt32(challengeDataTheir["won_games"]);

					// si el owner no soy yo, invertimos la info
					if(dataMy.UserID != User.getID())
					{
                        // When someone else owns it, the owner is recorded as the running opponent
                        // and the won counts are swapped, so wonMy always belongs to the local
                        // user.
                        Utils.AddRunningTournamentUser(dataMy.Name);

						// invertimos la postura
						int auxWon = wonTheir;
						wonTheir = wonMy;
						wonMy = auxWon;
					}else{
                        // Otherwise the joined player is the opponent.
                        Utils.AddRunningTournamentUser(dataTheir.Name);
					}
					
					IList lastchallenges = (IList)challenge["last_challenges"];

					bool hasMessages = (bool)challenge["has_messages"];

					// instanciamos el boton de challenge
					GameObject btn = NGUITools.AddChild(buttonsGrid.gameObject, (GameObject)Resources.Load("TournamentFlipButton"));
					TournamentFlipButton tournamentFlipButton = btn.GetComponent<TournamentFlipButton>();
					// Init gets wonTheir before wonMy, plus the group number cc+1, which is the
					// same 1 to 4 value the switch chose.
					tournamentFlipButton.Init(dataMy, dataTheir, wonTheir, wonMy, cc+1, hasMessages, lastchallenges, gameObject);
				}
			}
			
			// ahora acomodamos los objetos UITable que heredamos del juego original
			buttonsGrid.Reposition();
		}

		// Reached even for an empty list, so on success the refresh guard and the loading
		// indicator are always released.
		refreshingTournamentList = false;

		Utils.setLoading(false);

		// Queued notifications wait while an interstitial was pending at start.
		if(!showingIntersitial)
		{
			GCMManager.Instance.ShowNextNotification();
		}
	}
	
	/// <summary>
	/// Ends the chain; onYes does nothing for this token, so the popup only informs.
	/// </summary>
	void getTournamentsFailed(string errors)
	{
		refreshingTournamentList = false;

		Utils.setLoading(false);
		Utils.showPopUp(gameObject, "Panel", "getTournamentsFailed", "ico_warning", Localization.instance.Get("PopUpTitleWarning"), errors, false);
	}

	void getAcademicChallengesSuccess(string result)
	{
		// A null or empty reply is tolerated here, and tournaments are still requested afterwards.
		IList info = (IList)Json.Deserialize( result );
		
		// si tenemos desafios academicos
		if (info != null && info.Count > 0)
		{
			for (int i = 0; i < info.Count; i++)
			{
				IDictionary challenge = (IDictionary)info[i];

				// One class flip button per academic challenge, each given its raw dictionary.
				GameObject btn = NGUITools.AddChild(buttonsGrid.gameObject, (GameObject)Resources.Load("TournamentClassFlipButton"));
				TournamentClassFlipButton tournamentClassFlipButton = btn.GetComponent<TournamentClassFlipButton>();
				tournamentClassFlipButton.Init(challenge, gameObject);
			}
		}
		
		// ahora acomodamos los objetos UITable que heredamos del juego original
		buttonsGrid.Reposition();
		
		// obtenemos los torneos de usuarios
		Server.GetTournaments();
	}
	
	/// <summary>
	/// A failure here ends the chain without requesting user tournaments.
	/// </summary>
	void getAcademicChallengesFailed(string errors)
	{
		refreshingTournamentList = false;

		Utils.setLoading(false);
		Utils.showPopUp(gameObject, "Panel", "getAcademicChallengesFailed", "ico_warning", Localization.instance.Get("PopUpTitleWarning"), errors, false);
	}

	/// <summary>
	/// Receives the button that flipped; flipping the same button again does not close it here.
	/// </summary>
	public void OnFlip(GameObject source)
	{
		// close the last opened
		if(activeTournamentButton != null && activeTournamentButton.gameObject != source)
		{
			activeTournamentButton.FlipNow(0.2f, 0);
		}
		
		// save the current opened tournament
		activeTournamentButton = source.GetComponent<FlipOnY>();
	}
	
	//Called from error popUp
	public void onYes(string token)
	{
		// get tournaments or exit the game
		if (token.Equals("getTournamentsFailed"))
		{
			
		}
		else if(token.Equals("getChampionshipsFailed"))
		{
			
		}
		else if(token.Equals("maxActiveTournaments"))
		{
			
		}
		else if(token.Equals("getAcademicChallengesFailed"))
		{
			
		}
		else if(token.Equals("exit"))
		{
			// Quit the game
			Application.Quit();
		}
	}
	
	public void NewChallenge()
	{
		// Loading stays on until the next scene replaces this one.
		Utils.setLoading(true);
		StartCoroutine("LoadDelayed","MenuNewChallenge");
	}

	public void ShowProfile(GameObject source)
	{
		PlayerPrefs.SetString("BackToScene","MenuHome");

		// The user to show is handed over in a GameObject named userData that carries a
		// UserDataList; DontDestroyOnLoad keeps it through the scene load, and BackToScene is set
		// to MenuHome first.
		UserDataList data = new GameObject("userData").AddComponent<UserDataList>();

		UserData user = new UserData();
		user.UserID = User.getID();
		data.elements.Add(user);
		DontDestroyOnLoad(data.gameObject);

		StartCoroutine("LoadDelayed","MenuUserProfile");
	}

	public void ShowRanking()
	{
		Utils.ClearCacheObjects();
		
		StartCoroutine("LoadDelayed","MenuRanking");
	}

	public void ShowShop()
	{
		PlayerPrefs.SetString("BackToScene","MenuHome");

		UserDataList data = new GameObject("userData").AddComponent<UserDataList>();

		UserData user = new UserData();
		user.UserID = User.getID();
		data.elements.Add(user);
		DontDestroyOnLoad(data.gameObject);

		// Same handover as ShowProfile, but it loads the trophies scene.
		StartCoroutine("LoadDelayed","MenuUserTrophies");
	}

	public void ShowSettings()
	{
		// mostramos escena de configuracion
		StartCoroutine("LoadDelayed","MenuConfig");
	}

	public void OwnInterstitialSeen()
	{
		// Runs the championships tutorial check that Start skipped when it showed the sponsored
		// popup.
		ShowChampionshipsTutorialIfNeeded();
	}
	
	IEnumerator LoadDelayed(string sceneName)
	{
		// Waits 0.1 s of scaled time before loading; StartCoroutine calls this method by name, so
		// renaming it breaks every caller.
		yield return new WaitForSeconds(.1F);
		Application.LoadLevel(sceneName);
	}
}
