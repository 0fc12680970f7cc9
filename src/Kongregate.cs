/*
 * Bridges the game and the Kongregate JavaScript API in the hosting page: outgoing calls go
 * through Application.ExternalEval, and answers come back as Unity messages to this component's
 * public and private methods. The static getters send a JS query and return the cached static
 * field at once, so they yield whatever the last callback stored, not the answer to the current
 * query. A purchase shows a pending dialog and asks JS to buy. SetUserItems then stores the
 * comma-separated inventory, and UsePurchasedPacks parses it into purchasedItems and calls UseItem
 * for each entry. UsedItemSuccess removes the matching entry and grants the item after a short
 * delay. Nothing is sent to JS until isJsAPILoaded is set, and every static member dereferences
 * instance, which Start assigns.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Kongregate : MonoBehaviour 
{
	public const string KONGREGATE_STAT_Initialize = "initialized";
	public const string KONGREGATE_STAT_GamesWon = "gameswon";
	private static string _username = string.Empty;
	private static string _userId = "0";
	private static string _items = string.Empty;

	public static string authToken = string.Empty;

	public List<KongregateItemData> purchasedItems;
	private Dialog savingDlg;

	public Dialog purchasePendingDialog;

	public static bool isUserKnown;

	private static bool _isGuest;
	private static bool _signInBoxShowing;

	public static Kongregate instance;

	private bool isJsAPILoaded;
	private string jsReturnValue;	
	
	public static bool hostedOnKongregate 
	{
		get 
		{
			// Returns a constant false, which showKongregateUI passes straight through.
			return false;
		}
	}
	
	public static bool showKongregateUI 
	{
		get 
		{
			return hostedOnKongregate;
		}
	}

	public static bool isGuest 
	{
		get 
		{
			// The answer arrives later through SetIsGuest, so this returns the value cached by an
			// earlier callback; before the JS API loads, nothing is sent and the default false
			// stays.
			instance.CallJSFunction("isGuest()", "SetIsGuest");
			return _isGuest;
		}
	}

	// Use this property to get the username.
	public static string username 
	{
		get 
		{
			instance.CallJSFunction("getUsername()", "SetUsername");
			return _username;
		}
	}	

	// Use this property to get the userid.
	public static string userId 
	{
		get 
		{
			instance.CallJSFunction("getUserId()", "SetUserId");
			return _userId;
		}
	}

	public static string[] items 
	{
		get 
		{
			// No callback name is given, so this call never updates _items; only SetUserItems
			// does. For example, "a,b" becomes {"a","b"}, and an empty or null cache gives an
			// empty array.
			instance.CallJSFunction("getUserItems()");
			if (string.IsNullOrEmpty(_items)) 
			{
				return new string[]{};
			}
			return _items.Split(',');
		}
	}
	
	public static void ShowSignInBox() 
	{
		// The flag is cleared only in OnKongregateUserInfo, so a dismissed box with no user info
		// keeps blocking later calls.
		if (_signInBoxShowing) {
			Debug.Log("Kongregate sign in box already showing");
			return;
		}
		_signInBoxShowing = true;
		Debug.Log("Kongregate.cs ShowSignInBox");
		instance.CallJSFunction("showSignInBox()");
	}
	
	public static void SubmitStat(string statistic, int value)
	{
		Debug.Log("Kongregate.cs Submit stat called with statistic: " + statistic + " value: " + value);
		// Only the statistic is quoted and escaped; the int goes in raw, so SubmitStat("gameswon",
		// 3) sends submitStat('gameswon', 3).
		instance.CallJSFunction(string.Format("submitStat('{0}', {1})", EscapeJsString(statistic), value));
	}

	public static void PurchaseItem(ShopItemPayload itemPayload)
	{	
		string itemIdentifier = itemPayload.GetKongregateIdentifier();
		int itemCost = itemPayload.GetMetricValue();
		UnityEngine.Debug.Log("Attempting purchase of " + itemIdentifier);
		MetricsManager.instance.LogUserMetric("KongregateStartPurchase", itemCost, itemIdentifier, null);	
	
        // The metric is logged even when instance is null. An open pending dialog is reused, so
        // repeated purchases do not stack dialogs. It is closed by AfterPurchaseFailed,
        // SetUserItemsFailed or UsePurchasedPacks.
        if(instance != null)
        {
        	if(instance.purchasePendingDialog == null)
        	{
            	instance.purchasePendingDialog = DialogManager.instance.Show(null, "Waiting for Kongregate...");
        	}
        	instance.CallJSFunction(string.Format("purchaseItem('{0}')", EscapeJsString(itemIdentifier)));
        }	
	}
	
	public void AfterPurchase(string itemName)
	{
		// Only logs the success; the pending dialog stays open until UsePurchasedPacks runs on the
		// refreshed item list.
		MetricsManager.instance.LogUserMetric("KongregatePurchaseDialogSuccess", 1, itemName, null);		
	}
	
	public void AfterPurchaseFailed(string itemName)
	{
		MetricsManager.instance.LogUserMetric("KongregatePurchaseDialogFailure", 1, itemName, null);
		if(purchasePendingDialog != null)
		{
			purchasePendingDialog.Close();
			purchasePendingDialog = null;
		}
	}
	
	public void UsedItemSuccess(string id)
	{
		if (savingDlg != null)
		{
			savingDlg.Close();
			savingDlg = null;
		}
		// Only the first entry whose kongregateItemId equals id is granted and removed. An unknown
		// id grants nothing and leaves the list unchanged, although the saving dialog is still
		// closed.
		int itemIndex = -1;
		for(int i = 0; i < purchasedItems.Count; i++)
		{
			if(purchasedItems[i].kongregateItemId == id)
			{
				itemIndex = i;
				MetricsManager.instance.LogUserMetric("KongregateUseItemSuccess", 1, purchasedItems[i].itemIdentifier, purchasedItems[i].kongregateItemId);
				
				ShopItemPayload itemPayload = ShopItemPayload.ConstructFromKongregateIdentifier(purchasedItems[i].itemIdentifier);
				if(itemPayload != null)
				{
					StartCoroutine(processUsedItemAfterDelay(itemPayload));
				}
				else
				{
					LogError.Log("Kongregate.cs itemIdentifier not in the correct format");
				}
				break;
			}		
		}
		if(itemIndex >= 0)
		{
			purchasedItems.Remove(purchasedItems[itemIndex]);
		}
	}
	
	public IEnumerator processUsedItemAfterDelay(ShopItemPayload data)
	{
		yield return new WaitForSeconds(0.1f);
   		// Runs 0.1 seconds after UsedItemSuccess starts it, outside the loop that edits
   		// purchasedItems.
   		data.GrantItemToUser(0);
	}
	
	public void UsedItemFailure(string id)
	{
		if (savingDlg != null)
		{
			savingDlg.Close();
			savingDlg = null;
		}		
		// Here id must be an integer string, because Int32.Parse throws on anything else.
		MetricsManager.instance.LogUserMetric("KongregateUseItemFailure", Int32.Parse(id));
	}

	void Start() 
	{	
		// Keeps one persistent instance; a later copy destroys its own GameObject before
		// purchasedItems is created.
		if (instance == null)
        {
            instance = this;
        }
        else if(instance != this)
        {
            Destroy(gameObject);    
            return;
        }
        purchasedItems = new List<KongregateItemData>();
        DontDestroyOnLoad(gameObject);
		DontDestroyOnLoad(gameObject);
	}
	
	public void LogMessage(string message) 
	{
		Debug.Log(message);
	}

	private void OnLoaded(string error) 
	{
		// An empty or null error marks the JS API as ready, which lets CallJSFunction send calls;
		// any other value is only logged.
		if (string.IsNullOrEmpty(error)) 
		{
			isJsAPILoaded = true;
			Debug.Log("Connected");
		}
		else 
		{
			Debug.LogError(error);
		}
	}

	public void SetIsGuest (object returnValue) 
	{
		// TryParse ignores case, so "True" from OnKongregateUserInfo's bool parses. On failure,
		// the out parameter sets _isGuest to false. A guest also clears the cached username.
		if (bool.TryParse(returnValue.ToString(), out _isGuest)) 
		{
			if(_isGuest)
				_username = string.Empty;
		}	
	}

	public void SetUsername(object returnValue)
	{
		_username = returnValue.ToString();
	}
	
	private void SetUserId(object returnValue)
	{
		_userId = returnValue.ToString();
	}
	
	private void SetUserItems(object returnValue)
	{
		_items = returnValue.ToString();
		// Stores the raw list and processes it at once, so every inventory refresh triggers use of
		// all valid items.
		instance.UsePurchasedPacks();
	}
	
	private void SetUserItemsFailed(object notUsed)
	{
		// The error dialog appears only when a purchase was pending.
		if(purchasePendingDialog != null)
		{
			purchasePendingDialog.Close();
			purchasePendingDialog = null;	
			DialogManager.instance.Show("Error", 
			                            "There was an error retrieving your items. Please try reload the page to try again.",
			                            null, null, null, true);	
		}
	}
	
	private void SetAuthToken(object returnValue)
	{
		authToken = returnValue.ToString();
	}

	private static string EscapeJsString(string value)
	{
		if (string.IsNullOrEmpty(value))
		{
			return value;
		}
		// Backslashes are doubled first so the escapes added afterwards are not doubled again;
		// "it's" becomes "it\'s". Null or empty input is returned as is.
		return value.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\r", "\\r").Replace("\n", "\\n");
	}

	private void CallJSFunction(string functionCall) 
	{
		CallJSFunction(functionCall, null);
	}

	private void CallJSFunction(string functionCall, string callback) 
	{
		// Calls made before the API is marked loaded are dropped without any error.
		if (isJsAPILoaded) 
		{
			if (string.IsNullOrEmpty(callback)) 
			{
				Application.ExternalEval(functionCall);
			}
			else 
			{
				
				// Wraps the call so its result is turned into a string with String() and passed,
				// with the callback method name, to the page's SendUnityMessage function.
				Application.ExternalEval(string.Format(@"
					var value = {0};
					SendUnityMessage('{1}', String(value));
				", functionCall, callback));
			}
		}
	} 
	
	public string[] GetItems()
	{
		// Reads the same cache as the items property but sends no JS query.
		if(_items == null || _items == string.Empty)
		{
			return new string[]{};
		}
		return _items.Split(',');
	}
	
	public void UseItem(string id)
	{
		// One saving dialog is shared by all pending uses; the first UsedItemSuccess or
		// UsedItemFailure closes it, even while other uses are outstanding.
		if (savingDlg == null)
		{
			savingDlg = DialogManager.instance.ShowSavingDialog();
		}		
		CallJSFunction(string.Format("useItem('{0}')", EscapeJsString(id)));
	}

	public void OnKongregateAPILoaded(string userInfoString) 
	{
		isJsAPILoaded = true;
		OnKongregateUserInfo(userInfoString);
		// Registers a page login listener that sends "id|username|token" to OnKongregateUserInfo,
		// so a later sign-in runs the same handling again.
		Application.ExternalEval(
		@"
        kongregate.services.addEventListener('login', function(){
        var unityObject = kongregateUnitySupport.getUnityObject();
        var services = kongregate.services;
        var params=[services.getUserId(), services.getUsername(), 
                    services.getGameAuthToken()].join('|');

        unityObject.SendMessage('Kongregate', 'OnKongregateUserInfo', params);
        });");
	}

	public void OnKongregateUserInfo(string userInfoString)
	{
		isJsAPILoaded = true;
		isUserKnown = true;
		_signInBoxShowing = false;
		// Expects at least three parts and a numeric first part. "0|name|" takes the guest path,
		// and "123|name|tok" stores all three values. Fewer parts or a non-numeric id throws.
		string[] parts = userInfoString.Split('|');
		int id = Int32.Parse(parts[0]);
		string kongUsername = parts[1];
		string kongAuthToken = parts[2];
		if(id == 0)
		{
			// The guest path leaves _userId and authToken at their previous values.
			SetIsGuest(true);
			int timeInGame = Mathf.RoundToInt(Time.timeSinceLevelLoad);
			MetricsManager.instance.LogUserMetric("KongregateGuest", timeInGame, MainMenuManager.instance.GetVendor());
			// Both branches defer by 0.1 seconds through coroutines started by name before
			// touching MainMenuManager.
			StartCoroutine("RefreshUIAfterDelay");
		}
		else
		{
			SetUserId(parts[0]);
			SetUsername(kongUsername);
			SetAuthToken(kongAuthToken);
			SetIsGuest(false);
			StartCoroutine("HandleKongregateLoginAfterDelay");
		}		

		Debug.Log("KongregateAPI.cs OnKongregateUserInfo Kongregate User Info: guest:  " + _isGuest + " username: " + _username + ", userId: " + _userId + " authToken present: " + !string.IsNullOrEmpty(authToken));						
	}
	
	public IEnumerator RefreshUIAfterDelay()
	{
		yield return new WaitForSeconds(0.1f);
		if(MainMenuManager.instance != null)
		{
			MainMenuManager.instance.RefreshUI();
		}
	}

	public IEnumerator HandleKongregateLoginAfterDelay()
	{
		yield return new WaitForSeconds(0.1f);
		if(MainMenuManager.instance != null)
		{
			MainMenuManager.instance.HandleKongregateAuthentication(_userId, authToken);			
		}
		else
		{
			Debug.Log ("KongregateAPI.cs MainMenuManager.instance is null");
			// Falls back to a scene search by GameObject name when the static reference is not
			// set.
			GameObject mmmGO = GameObject.Find("MainMenuManager");
			if(mmmGO != null)
			{
				MainMenuManager mmm = mmmGO.GetComponent<MainMenuManager>();
				if(mmm != null)
				{					
					mmm.HandleKongregateAuthentication(_userId, authToken);	
				}
				else
				{
					LogError.Log("KongregateAPI.cs OnKongregateUserInfo MainMenuManagerGO is not null but the component is null");
				}					
			}
			else
			{
				LogError.Log("KongregateAPI.cs OnKongregateUserInfo MainMenuManagerGO is null");
			}
		}		
	}
	
	public void UsePurchasedPacks()
	{
		if (purchasePendingDialog != null)
		{
			purchasePendingDialog.Close();
			purchasePendingDialog = null;
		}
		string[] items = instance.GetItems();
		// Replacing the list drops every entry from earlier refreshes, including ones still
		// awaiting UsedItemSuccess.
		purchasedItems = new List<KongregateItemData>();
		if(items == null || items.Length == 0)
		{
			UnityEngine.Debug.Log("Kongregate.cs UsePurchasedPacks, no kongregate items");			
		}
		else
		{
			UnityEngine.Debug.Log("Kongregate.cs UsePurchasedPacks there are :" + items.Length + " items");
			for(int i = 0; i < items.Length; i++)
			{
				string currentItem = items[i];
				if(currentItem != null && currentItem != string.Empty)
				{
					UnityEngine.Debug.Log("Kongregate.cs UsePurchasedPacks item:" + i + ": " + currentItem);																
					// split the ID by a '.'
					string[] itemDetails = currentItem.Split('.');
					if(itemDetails == null || itemDetails.Length < 2)
					{						
						LogError.Log("Kongregate.cs UsePurchasedPacks itemDetails at " + i + " are null or not of length 2 or more");
					}
					else
					{
						string itemID = itemDetails[0];
						string itemIdentifier = itemDetails[1];			
						int remainingUses = 1;
						if(itemDetails.Length > 2)
						{
							string remainingUsesString = itemDetails[2];
							// A non-numeric third part throws here and stops processing of the
							// remaining entries.
							remainingUses = Int32.Parse(remainingUsesString);
							
							UnityEngine.Debug.Log("Kongregate.cs UsePurchasedPacks itemID: " + itemID + " itemIdentifier: " + itemIdentifier + 
											  " remaining_uses: " + remainingUses);						
						}						
						
						ShopItemPayload itemPayload = ShopItemPayload.ConstructFromKongregateIdentifier(itemIdentifier);
						// Entries with an identifier ShopItemPayload rejects, or with fewer than
						// one use, are logged and skipped.
						if(itemPayload == null)
						{
							LogError.Log("Kongregate.cs UsePurchasedPacks itemIdentifier " + itemIdentifier + " is invalid");
						}
						else if(remainingUses < 1)
						{
							LogError.Log("Kongregate.cs UsePurchasedPacks remainingUses for " + itemIdentifier + " is less than 1");
						}
						else
						{
							KongregateItemData itemData = new KongregateItemData();
							itemData.itemIdentifier = itemIdentifier;
							itemData.kongregateItemId = itemID;
							itemData.remainingUses = remainingUses;
							purchasedItems.Add(itemData);							
						}	
					}						
				}
				else
				{
					LogError.Log("Kongregate.cs UsePurchasedPacks currentItem is null or empty string");
				}
			}
			// Sends one useItem call per stored entry, whatever its remainingUses count.
			for(int i = 0; i < purchasedItems.Count; i++)
			{
				MetricsManager.instance.LogUserMetric("KongregateStartUseItem", 1, purchasedItems[i].itemIdentifier, purchasedItems[i].kongregateItemId);
				instance.UseItem(purchasedItems[i].kongregateItemId);
			}			
		}
	}
}
