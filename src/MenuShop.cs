/*
 * Runs the in-app shop. It shows the user's coins and powerups, lists coin packs or premium
 * products, buys a product through BillingManager and registers the purchase with the server. A
 * tab click sets selectedTab, clears the list and requests the inventory. GetShopInventorySuccess
 * stores the counts in User and then requests the coin list or the premium list, depending on
 * selectedTab. A purchase goes from bought to onBuyProductSucceeded, which keeps the receipt,
 * signature and product id in fields for Server.registerPurchase. It then reaches
 * registerPurchaseSuccess, which reloads the inventory and finishes the transaction for the
 * platform.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;

public class MenuShop : MonoBehaviour
{
	// Prep scene ID constants
	private const int COINS0_ID = 9;
	private const int COINS1_ID = 10;
	private const int COINS2_ID = 11;
	
	private const int PREMIUM0_ID = 13;
	private const int PREMIUM1_ID = 14;
	private const int PREMIUM2_ID = 15;
	private const int PREMIUM3_ID = 16;
	
	public GameObject[] tabs;
	public UIGrid entriesRoot;
	public UIDraggablePanel scrollPanel;
	public GameObject premiumPanel;
	public UILabel powerupsCount;
	public UILabel coinsCount;
	
	private int selectedTab;
	private Color32 normalColor, hoverColor, textNormalColor, textHoverColor;
	/// <summary>
	/// The last parsed inventory reply; its coins and powerups values feed both the labels and
	/// User.
	/// </summary>
	private IDictionary shopInventory;
	private string lastPurchaseReceipt;
	private string lastPurchaseSignature;
	/// <summary>
	/// Set in onBuyProductSucceeded and read again in registerPurchaseSuccess, so it must still
	/// hold the registered product when the server answers.
	/// </summary>
	private int lastPurchaseProductID;
	private bool askedForFlurryCoins;
	private string previousScene = string.Empty;
	
	/// <summary>
	/// Indexed by each list entry's prep_id, which must therefore lie between 0 and 6. The name is
	/// used both as the Resources prefab to load and as the row object's name.
	/// </summary>
	private string[] productNames = { "coins0", "coins1", "coins2", "premium0", "premium1", "premium2", "premium3" };

	void Start()
	{
		GoogleAnalytics.instance.LogScreen("Shop");
		
		// Calculate tabs
		UISprite background = tabs[0].transform.Find("bg").GetComponent<UISprite>();
		normalColor = background.color;
		UILabel text = tabs[0].transform.Find("Label").GetComponent<UILabel>();
		textNormalColor = text.color;

		// Determine which is colorWhenHover or colorWhenEnter
		UIButtonColor[] arr = background.GetComponents<UIButtonColor>();
		
		// The UIButtonColor that tweens the background gives the background hover color, and the
		// other gives the label hover color; at least two such components must exist.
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
		if (Input.GetKeyDown(KeyCode.Escape))
		{ 
			Back();
		}
	}
	
	// Button events
	public void Tab0Clicked()
	{
		Utils.setLoading(true);
		// selectedTab must be set before GetInventory, because the inventory reply reads it to
		// choose which list to request.
		selectedTab = 0;
		RefreshTabs();
		
		// Old rows are removed before the request so the new list is not appended to them.
		ClearEntries();
		GetInventory();
	}
	
	public void Tab1Clicked()
	{
		Utils.setLoading(true);
		selectedTab = 1;
		RefreshTabs();
		
		ClearEntries();
		GetInventory();
	}
	
	private void RefreshTabs()
	{
		for (int i=0; i<tabs.Length; i++)
		{
			UISprite background = tabs[i].transform.Find("bg").GetComponent<UISprite>();
			UISprite bgShadow = tabs[i].transform.Find ("bgShadow").GetComponent<UISprite>();
			UILabel text = tabs[i].transform.Find("Label").GetComponent<UILabel>();
			UIButtonColor[] arr = background.GetComponents<UIButtonColor>();
			
			// The selected tab shows the hover colors and loses its shadow, and its button colors
			// and collider are disabled so it cannot be clicked again.
			if (i == selectedTab)
			{
				foreach(UIButtonColor b in arr) {
					b.enabled = false;
				}
				background.collider.enabled = false;
				
				background.color = hoverColor;
				text.color = textHoverColor;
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
				bgShadow.alpha = 1f;
			}
		}
	}

	
	//
	// Events subscription
	//
	
	void OnEnable()
	{
		// subscribe to all the events
		
		// get Shop inventory
		Server.getShopInventorySuccess += GetShopInventorySuccess;
		Server.getShopInventoryFailed += GetShopInventoryFailed;
		
		// get coins list
		Server.getCoinListSuccess += getCoinListSuccess;
		Server.getCoinListFailed += getCoinListFailed;
		
		// get premium accounts list
		Server.getPremiumListSuccess += getPremiumListSuccess;
		Server.getPremiumListFailed += getPremiumListFailed;

		// register purchase success
		Server.registerPurchaseSuccess += registerPurchaseSuccess;
		Server.registerPurchaseFailed += registerPurchaseFailed;	
		
		// this event is independant of all the billing providers, so always subscribe
		BillingManager.purchaseSucceededEvent += onBuyProductSucceeded;
		BillingManager.purchaseFailedEvent += onBuyProductFailed;
	}
	
	void OnDisable()
	{
		// unsubscribe
		
		// get shop inventory
		Server.getShopInventorySuccess -= GetShopInventorySuccess;
		Server.getShopInventoryFailed -= GetShopInventoryFailed;
		
		// get coins list
		Server.getCoinListSuccess -= getCoinListSuccess;
		Server.getCoinListFailed -= getCoinListFailed;
		
		// get premium accounts list
		Server.getPremiumListSuccess -= getPremiumListSuccess;
		Server.getPremiumListFailed -= getPremiumListFailed;
		
		// register purchase
		Server.registerPurchaseSuccess -= registerPurchaseSuccess;
		Server.registerPurchaseFailed -= registerPurchaseFailed;
		
		// Removes the same handlers OnEnable added, since these static events would otherwise keep
		// calling this component.
		BillingManager.purchaseSucceededEvent -= onBuyProductSucceeded;
		BillingManager.purchaseFailedEvent -= onBuyProductFailed;
	}

	
	//
	// Get Shop Inventory
	//
	
	private void GetInventory()
	{		
		
		// Get inventory
		Server.getShopInventory();
	}
	
	private void GetShopInventorySuccess(string result) 
	{
		// Deserialize
		shopInventory = (IDictionary) Json.Deserialize(result);
		
		// Refresh values
		powerupsCount.text = Convert.ToInt32(shopInventory["powerups"]).ToString();
		coinsCount.text = Convert.ToInt32(shopInventory["coins"]).ToString();
		
		// Store
		User.setCredit(Convert.ToInt32(shopInventory["coins"]));
		User.setPowerups(Convert.ToInt32(shopInventory["powerups"]));
		
		// Tab 0 lists coin packs and any other tab lists premium products; loading stays on until
		// that list arrives.
		if (selectedTab == 0) 
		{
			Server.getCoinList();
		}
		else
		{
			Server.getPremiumList();
		}
	}
	
	private void GetShopInventoryFailed(string errors) {
		// On failure the counters show # instead of the old numbers.
		ResetInventory();
		
		Utils.setLoading(false);
		
		Utils.showPopUp(gameObject, "Panel", "getInventoryFailed", "ico_warning",
			Localization.instance.Get("PopUpTitleWarning"),
			errors,
			false);
	}
	
	//
	// Coins
	//
	
	private void getCoinListSuccess(string result) 
	{
		Debug.Log(result);
		
		// Parse coins list
		IDictionary res = (IDictionary) Json.Deserialize(result);
		IList coins = (IList) res["list"];
		// A location of 1 selects each entry's google_id and price fields; any other value selects
		// iap_id and iap_price.
		int location = Convert.ToInt32(res["location"]);
		
		// Fill entries
		for (int i=0; i<coins.Count; i++)
		{
			IDictionary entry = (IDictionary) coins[i];
			// The prefab is chosen by prep_id; for example, prep_id 0 loads coins0 and prep_id 2
			// loads coins2.
			GameObject o = NGUITools.AddChild(entriesRoot.gameObject, (GameObject)Resources.Load(productNames[Convert.ToInt32(entry["prep_id"])]));
			o.name = productNames[Convert.ToInt32(entry["prep_id"])];
			ShopEntry s = o.GetComponent<ShopEntry>();
			
			// Depending on price location, use these fields
			int visibleId = location == 1 ? Convert.ToInt32(entry["google_id"]) : Convert.ToInt32(entry["iap_id"]);
			string price = location == 1 ? entry["price"].ToString() : entry["iap_price"].ToString();
			
			// Coin entries pass their coin amount; premium entries below pass 0 in that slot.
			s.Init(Convert.ToInt32(entry["prep_id"]), Convert.ToInt32(entry["coins"]), Convert.ToInt32(entry["prizes"]), visibleId, price);
		}
		

		entriesRoot.Reposition();
		
		// Restrict draggable panel
		UIDraggablePanel dp = scrollPanel.GetComponent<UIDraggablePanel>();
		if (dp != null) {
			dp.ResetPosition();
			// After the reset, the list is centered on child index 1.
			dp.ScrollToCenterOnChild(1);
		}
		
		
		// Loading is cleared here only when the stored credit is above 0; with 0 credit the
		// indicator stays on.
		if (User.getCredit() > 0) {
			Utils.setLoading(false);
		}
		
	}
	
	private void getCoinListFailed(string errors) {
		ResetInventory();
		
		Utils.setLoading(false);
		
		Utils.showPopUp(gameObject, "Panel", "getCoinListFailed", "ico_warning",
			Localization.instance.Get("PopUpTitleWarning"),
			errors,
			false);
	}
	
	//
	// Premium
	//
	
	private void getPremiumListSuccess(string result) 
	{
		// Parse premium list
		IDictionary res = (IDictionary) Json.Deserialize(result);
		IList premiums = (IList) res["list"];
		int location = Convert.ToInt32(res["location"]);
		
		// Fill entries
		for (int i=0; i<premiums.Count; i++)
		{
			IDictionary entry = (IDictionary) premiums[i];
			GameObject o = NGUITools.AddChild(entriesRoot.gameObject, (GameObject)Resources.Load(productNames[Convert.ToInt32(entry["prep_id"])]));
			o.name = productNames[Convert.ToInt32(entry["prep_id"])];
			ShopEntry s = o.GetComponent<ShopEntry>();
			
			// Depending on price location, use these fields
			int visibleId = location == 1 ? Convert.ToInt32(entry["google_id"]) : Convert.ToInt32(entry["iap_id"]);
			string price = location == 1 ? entry["price"].ToString() : entry["iap_price"].ToString();
			
			s.Init(Convert.ToInt32(entry["prep_id"]), 0, Convert.ToInt32(entry["prizes"]), visibleId, price);
		}
		
		entriesRoot.Reposition();
		
		// Restrict draggable panel
		UIDraggablePanel dp = scrollPanel.GetComponent<UIDraggablePanel>();
		if (dp != null) {
			dp.ResetPosition();
		}
		
		// Hide coins counter if premium enabled or 7 days equal or left
		if (User.isPremium() || Convert.ToInt32(res["isEventEnabled"]) == 0 || Convert.ToInt32(res["remainingDays"]) <= 7) 
		{
			GameObject c = GameObject.Find("CoinsCounter");
			if (c != null) {
				c.SetActive(false);
			}
		}
		
		Utils.setLoading(false);
	}
	
	private void getPremiumListFailed(string errors) {
		ResetInventory();
		
		Utils.setLoading(false);
		
		Utils.showPopUp(gameObject, "Panel", "getPremiumListFailed", "ico_warning",
			Localization.instance.Get("PopUpTitleWarning"),
			errors,
			false);
	}

	
	//
	// Buy item
	//	
	public void bought(int index)
	{
		Utils.setLoading(true);
		// The product is identified by the index as a string, and the outcome arrives through
		// BillingManager's purchase events handled below.
		BillingManager.purchaseProduct(new BillingProduct(index.ToString()));
	}
	
	// Callbacks
	void onBuyProductSucceeded( object result )
	{
		// Loading stays on while the purchase is registered on the server.
		Utils.setLoading(true);
		
		// Depending on provider, the user receipt and signature are extracted
		if (Application.platform == RuntimePlatform.IPhonePlayer) {
			// iTunes uses a formatted receipt and an empty signature
			lastPurchaseReceipt = (string) ((IDictionary) result)["receipt"];
			lastPurchaseSignature = string.Empty;
		}
		else {
			lastPurchaseReceipt = ((BillingResult) result).purchaseData.ToString();
			lastPurchaseSignature = ((BillingResult) result).purchaseSignature;
		}
		
		// Register purchase on server
		lastPurchaseProductID = Convert.ToInt32(((BillingResult) result).purchaseData.productId);
		// The receipt, signature and product id are kept in fields because registerPurchaseSuccess
		// needs the product id after the server answers.
		Server.registerPurchase(lastPurchaseReceipt, lastPurchaseSignature, lastPurchaseProductID);
		
		// Log to Google Analytics
		GoogleAnalytics.instance.LogEvent("ConsumeProduct", 1, 0, lastPurchaseReceipt);
	}
	
	void onBuyProductFailed( object result )
	{
		Utils.setLoading(false);
		
		BillingResult b = (BillingResult) result;
		switch(Application.platform)   
		{ 
			case RuntimePlatform.IPhonePlayer:			   
				// On iOS a user cancellation ends here with no message, since loading was already
				// cleared above; another pending purchase shows its message in a pop-up.
				if (b.message.Equals("user cancelled", StringComparison.OrdinalIgnoreCase)) {
					return;
				}
				else if (b.message.Equals("another purchase is currently in progress", StringComparison.OrdinalIgnoreCase)) 
				{
					Utils.showPopUp(gameObject, "Panel", "failedAnotherPending", "ico_warning", Localization.instance.Get("PopUpTitleWarning"), b.message, false);
				}
				
				break;
				
			case RuntimePlatform.Android:
				break;
			
			default: break;
		}
		
		// Other iOS messages and all Android failures are only logged.
		Debug.LogWarning("Error: " + b.message);
		Utils.setLoading(false);
	}

	
	private void registerPurchaseSuccess(string result)
	{
	
		// Update shop
		GetInventory();
		
		// Set scene to reload if needed
		SceneVariables.NeedChallengeMenuReload = true;
		
		// Free and consumable items don't need consumption.
		if (Application.platform == RuntimePlatform.Android)
		{
			// On Android, only product ids of 2 or more are consumed.
			if (lastPurchaseProductID >= 2) {
				BillingManager.consumeProduct(new BillingProduct(lastPurchaseProductID.ToString()));
			} 
		}
		else if (Application.platform == RuntimePlatform.IPhonePlayer)
		{
			// Tell JS to finish transaction! - Mandatory to tell iTunes we have processed transaction
			Application.ExternalCall("finishTransaction");
		}
		
		
		// Log event
		GoogleAnalytics.instance.LogEvent("ConsumeProduct", 2, 0, "Success");
		
		
		// Show dialog
		Utils.showPopUp(gameObject, "Panel", "registerPurchaseSuccess", "ico_lets_ok",
			Localization.instance.Get("PopUpTitleDone"),
			Localization.instance.Get("PopUpPurchaseSuccess"),
			false);
	}
	
	/// <summary>
	/// The server's error text goes only to the analytics event; the user sees the generic
	/// purchase-failed message.
	/// </summary>
	private void registerPurchaseFailed(string errors)
	{
		// Log event
		GoogleAnalytics.instance.LogEvent("ConsumeProduct", 2, 1, errors);
		
		// Show dialog
		Utils.showPopUp(gameObject, "Panel", "registerPurchaseFailed", "ico_warning",
			Localization.instance.Get("PopUpTitleWarning"),
			Localization.instance.Get("PopUpPurchaseFailed"),
			false);
	}
	
	private void ResetInventory()
	{
		// Reset
		coinsCount.text = "#";
		powerupsCount.text = "#";		
	}
	
	//
	// Clear entries
	//
	
	void ClearEntries()
	{
		// Remove any previous entries
		Transform t = entriesRoot.gameObject.transform;
		// Repeats the destroy pass until no children remain, because destroying children while
		// enumerating the transform can leave some behind.
		while (t.GetChildCount() > 0)
		foreach (Transform child in t) {
			DestroyImmediate(child.gameObject);
		}
	}
	
	//
	// Pop up message
	//

	public void onYes(string token)
	{
		// Confirming the getFlurryCoins pop-up refreshes the counters and shows a follow-up
		// message.
		if (token.Equals("getFlurryCoins"))
		{
			// Reload and popup
			GetInventory();
			Utils.showPopUp(gameObject, "Panel", "getMoreFlurryCoins", "ico_lets_ok",
				Localization.instance.Get("OfferRequestedTitle"),
				Localization.instance.Get("PopUpMoreProfileProgressText"),
				false);
		}
	}
	
	//
	// Back button
	//
	public void Back()
	{
		Utils.setLoading(true);
		
		// With credit above 0 the user returns to MenuHome; with no credit the app goes to
		// MenuSplash.
		if (User.getCredit() > 0) {
			StartCoroutine("LoadDelayed", "MenuHome");
		}
		else {
			StartCoroutine("LoadDelayed", "MenuSplash");
		}
		
		
	}
	
	private IEnumerator LoadDelayed(string scene) {
		yield return new WaitForSeconds(0.2f);
		Application.LoadLevel(scene);
	}

}
