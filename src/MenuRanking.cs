/*
 * Shows a ranking list for one of four scopes (users, friends, classmates, classroom), picked by
 * tab, and a weekly or monthly period. Each tab click sets selectedTab, restyles the tabs, clears
 * the old rows and asks the server for that scope and the current period. The reply arrives in
 * GetRankingSuccess, which builds one row per entry, or in GetRankingFailed. Switching period
 * changes currentSubTab and repeats the current tab's request through ReloadCurrentTab. The colors
 * read once in Start are reused by every RefreshTabs call.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;

public class MenuRanking : MonoBehaviour
{
	public GameObject[] tabs;
	public GameObject[] WeeklySubTab;
	public GameObject[] MonthlySubTab;
	public UIGrid entriesRoot;
	public GameObject scrollPanel;
	public GameObject tabsBGWhenNotAcademic;
	
	private int selectedTab;
	/// <summary>
	/// Taken once in Start from tab 0 and applied to every tab by RefreshTabs.
	/// </summary>
	private Color32 normalColor, hoverColor, textNormalColor, textHoverColor;
	private string currentSubTab = "weekly"; //weekly|monthly

	void Start()
	{
		if (GoogleAnalytics.instance) {
			GoogleAnalytics.instance.LogScreen ("Ranking");
		}
		// Calculate tabs
		UISprite background = tabs[0].transform.Find ("bg").GetComponent<UISprite>();
		normalColor = background.color;
		UILabel text = tabs[0].transform.Find ("Label").GetComponent<UILabel>();
		textNormalColor = text.color;
		
		// Determine which is colorWhenHover or colorWhenEnter
		UIButtonColor[] arr = background.GetComponents<UIButtonColor>();
		
		// The tab background has two UIButtonColor components. The one that tweens the background
		// gives the background hover color, and the other gives the label hover color.
		if (arr[0].tweenTarget == background.gameObject) 
		{
			hoverColor = arr[0].hover;
			textHoverColor = arr[1].hover;
		}
		else 
		{
			hoverColor = arr[1].hover;
			textHoverColor = arr[0].hover;
		}
		
		Tab0Clicked();
	}
	
	void Update()
	{
		if (Input.GetKeyDown(KeyCode.Escape)) { 
			Back();
		}
	}
	
	
	// Button events
	public void Tab0Clicked()
	{
		Utils.setLoading(true);
		selectedTab = 0;
		RefreshTabs();
		ClearEntries();
		Server.getRanking("users", currentSubTab);
	}
	
	public void Tab1Clicked()
	{
		Utils.setLoading(true);
		selectedTab = 1;
		RefreshTabs();
		ClearEntries();
		Server.getRanking("friends", currentSubTab);
	}
	
	public void Tab2Clicked()
	{
		Utils.setLoading(true);
		selectedTab = 2;
		RefreshTabs();
		ClearEntries();
		Server.getRanking("classmates", currentSubTab);
	}
	
	
	public void Tab3Clicked()
	{
		Utils.setLoading(true);
		selectedTab = 3;
		RefreshTabs();
		ClearEntries();
		Server.getRanking("classroom", currentSubTab);
	}
	
	private void ReloadCurrentTab()
	{
		// Any other selectedTab value sends no request.
		switch(selectedTab) {
			case 0: Tab0Clicked(); break;
			case 1: Tab1Clicked(); break;
			case 2: Tab2Clicked(); break;
			case 3: Tab3Clicked(); break;
			default: break;
		}
	}
	
	
	public void WeeklyClicked()
	{
		// Clicking the period already shown does nothing, so no repeated request is sent.
		if (currentSubTab == "weekly") {
			return;
		}
		
		// Visibility
		NGUITools.SetActive(MonthlySubTab[0], false);
		// Each sub-tab array holds two states of one button. The chosen period shows its index 0
		// object, and the other period shows its index 1 object.
		NGUITools.SetActive(MonthlySubTab[1], true);
		NGUITools.SetActive(WeeklySubTab[0], true);
		NGUITools.SetActive(WeeklySubTab[1], false);
		
		currentSubTab = "weekly";
		
		// Reload data
		ReloadCurrentTab();
	}
	
	public void MonthlyClicked()
	{
		if (currentSubTab == "monthly") {
			return;
		}
		
		// Visibility
		NGUITools.SetActive(WeeklySubTab[0], false);
		NGUITools.SetActive(WeeklySubTab[1], true);
		NGUITools.SetActive(MonthlySubTab[0], true);
		NGUITools.SetActive(MonthlySubTab[1], false);
		
		currentSubTab = "monthly";
		
		// Reload data
		ReloadCurrentTab();
	}
	
	
	private void RefreshTabs()
	{
		// Check academy
		bool isAcademic = User.getAcademy() != string.Empty && !User.isTeacher();
		// Users without an academy, and teachers, lose the classmates and classroom tabs. The
		// tabs[3] check makes this run once, because a destroyed Unity object compares equal to
		// null on later calls.
		if (!isAcademic && tabs[3] != null)
		{
			DestroyImmediate(tabs[3]);
			DestroyImmediate(tabs[2]);
			NGUITools.SetActive(tabsBGWhenNotAcademic, true);
		}
		
		
		for (int i=0; i<tabs.Length; i++)
		{
			
			// Skips the tabs destroyed above.
			if (tabs[i] == null) {
				continue;
			}
			
			UISprite background = tabs[i].transform.Find("bg").GetComponent<UISprite>();
			UISprite bgShadow = tabs[i].transform.Find ("bgShadow").GetComponent<UISprite>();
			UILabel text = tabs[i].transform.Find ("Label").GetComponent<UILabel>();
			UILabel subtext = null;
			Transform st = tabs[i].transform.Find ("Label2");
			if (st != null) {
				subtext = st.GetComponent<UILabel>();
			}
			UIButtonColor[] arr = background.GetComponents<UIButtonColor>();
			
			// The selected tab gets the hover look, and its button colors and collider are
			// disabled so it cannot be clicked again. Every other tab is made clickable again.
			if (i == selectedTab)
			{
				foreach(UIButtonColor b in arr) {
					b.enabled = false;
				}
				background.collider.enabled = false;
				background.color = hoverColor;
				text.color = textHoverColor;
				
				if (subtext != null) {
				subtext.color = textHoverColor;
				subtext.alpha = 0.5f;
				}
				
				bgShadow.alpha = 0f;
			}
			else
			{
				foreach(UIButtonColor b in arr) {
					b.enabled = true;
				}
				background.collider.enabled = true;
				
				background.color = normalColor;
				text.color = textNormalColor;
				
				if (subtext != null) {
				subtext.color = textNormalColor;
				subtext.alpha = 0.5f;
				}
				
				bgShadow.alpha = 1f;
			}
			
		}
				
	}

	
	//
	// Events subscription
	//
	
	void OnEnable()
	{
		Server.getRankingSuccess += GetRankingSuccess;
		Server.getRankingFailed += GetRankingFailed;
	}
	
	void OnDisable()
	{
		Server.getRankingSuccess -= GetRankingSuccess;
		Server.getRankingFailed -= GetRankingFailed;
	}
	
	void GetRankingSuccess(string result)
	{
		// Parse result
		IList response = (IList) Json.Deserialize(result);
		
		// No ranking yet
		if (response.Count < 1)
		{
			// An empty list leaves the grid empty after ClearEntries and shows no message.
			entriesRoot.Reposition();
			Utils.setLoading(false);
			return;
		}	
		
		for (int i=0; i<response.Count; i++)
		{
			IDictionary entry = (IDictionary) response[i];
			GameObject o = NGUITools.AddChild(entriesRoot.gameObject, (GameObject)Resources.Load("RankingEntry"));
			RankingEntry r = o.GetComponent<RankingEntry>();
			int position = Convert.ToInt32(entry["position"]);
				// Rows are named from their position; for example, position 3 gives
				// 3_RankingEntry.
				o.name = string.Empty + position + "_RankingEntry";
			r.Init(
				string.Empty + Convert.ToInt32(entry["id"]),
				position,
				Convert.ToInt32(entry["color"]),
				Convert.ToInt32(entry["mark"]),
				(string)entry["name"],
				Convert.ToInt32(entry["score"]));
		}
		
		
		entriesRoot.Reposition();
		UIDraggablePanel draggablePanel = scrollPanel.GetComponent<UIDraggablePanel>();
        if (draggablePanel != null) {
			draggablePanel.repositionClipping = true;
            draggablePanel.ResetPosition();
        }
		
		// Removes any SpringPanel left on the scroll panel so it does not move the view away from
		// the position just reset.
		SpringPanel sp = scrollPanel.GetComponent<SpringPanel>();
		if (sp != null) {
			DestroyImmediate(sp);
		}
		
		Utils.setLoading(false);
	}
	
	void GetRankingFailed(string errors)
	{
		Utils.setLoading(false);
		
		Utils.showPopUp(gameObject, "Panel", "getRankingFailed", "ico_warning",
			Localization.instance.Get("PopUpTitleWarning"),
			errors,
			false);
	}	
	
	
	//
	// Callbacks
	//

	public void onYes(string token)
	{
		// Both failure tokens leave the screen through Back.
		if (token.Equals("getRankingFailed") || token.Equals("noRanking"))
		{
			Back();
		}
	}
	
	void ClearEntries()
	{
		// Remove any previous entries
		Transform t = entriesRoot.gameObject.transform;
		// Destroying children while enumerating the transform can leave some behind, so the outer
		// loop repeats the pass until the grid has no children.
		while (t.GetChildCount() > 0)
		foreach (Transform child in t) {
			DestroyImmediate(child.gameObject);
		}
	}
	
	//
	// Back button
	//
	public void Back()
	{
		// Rows and cached objects are cleared before the delayed load of MenuHome.
		ClearEntries();
		Utils.ClearCacheObjects();
		Utils.setLoading(true);
		StartCoroutine("LoadDelayed", "MenuHome");
	}
	
	private IEnumerator LoadDelayed(string scene) {
		yield return new WaitForSeconds(0.2f);
		Application.LoadLevel(scene);
	}
}
