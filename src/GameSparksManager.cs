using UnityEngine;
using System.Collections.Generic; 
using GameSparks.Core;
using CCL.Types;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using Opencoding.CommandHandlerSystem;

	
	public class GameSparksManager : MonoBehaviour {
		
		/// <summary>
		/// This is compared with the server's MinimumAPIVersion and sent as clientVersion in
		/// VersionCheck. Raising it changes which server minimums block this client.
		/// </summary>
		public const int API_VERSION = 1;
	
		[System.Serializable]
		public class QuestDataList {
			public List<User.QuestData> quests;
		}

		/// <summary>
		/// This is set only by the first instance to wake. Later copies destroy themselves.
		/// </summary>
		public static GameSparksManager instance = null;
		
		//We track these variables if we are at the select player type.  We only want to track if the account returns and does not come from the main menu being exited.
		string _lastLoggedUserReturn = string.Empty; 
		bool _logUserRegistration = false;
		bool _logUserReturn = false;

		void Awake()
		{
			//We want to ensure this manager lives through scene loads and maintains a singleton.
			if(instance == null) {
			
				// Methods marked [CommandHandler] become available only after this registration.
				// It runs once, for the surviving instance.
				CommandHandlers.RegisterCommandHandlers(this);
			
				instance = this;
				DontDestroyOnLoad(gameObject);
                GS.GameSparksAuthenticated = (playerId) => {
                    if( playerId != null ) {
                        if (Kongregate.hostedOnKongregate) {
                            Debug.Log(playerId + " GameSparksAuthenticated with Kongregate being connected.");
                            MainMenuManager.instance.user.userID =  playerId;
                        } else {
                            Debug.Log(playerId + " authenticated on non-Kongregate platform");
                            MainMenuManager.instance.user.userID =  playerId;
                        }

                        // A return is only flagged when the authenticated id differs from the last
                        // one seen. Re-authenticating as the same player does not log another
                        // return or stop the metrics session. The flag is consumed in
                        // RefreshAccountDetails.
                        if( _lastLoggedUserReturn != playerId ) {

                            MetricsManager.instance.StopSession();
                            _lastLoggedUserReturn = playerId;
                            _logUserReturn = true;
                        }

                        Debug.Log("GameSparksManager.cs GS.GameSparksAuthenticated has returned. Calling RefreshAccountDetails");

                        // Every successful authentication with a non-null id refreshes account
                        // details, whichever login path triggered it. A null playerId is ignored
                        // entirely.
                        RefreshAccountDetails(null);
                    }
                };

                // The UI refreshes whenever availability changes, whether the connection comes up
                // or goes down.
                GS.GameSparksAvailable = ( available ) => {
					MainMenuManager.instance.RefreshUI();
				};
            }
            else
            {
                Destroy(gameObject);
            }
		}

		#region Player Management
		///Allows you to send email and communicate with the user
		public void SaveEmail(string email, System.Action<bool> onComplete = null) {
			new GameSparks.Api.Requests.LogEventRequest().SetEventKey("SaveEmail").SetEventAttribute("email", email)
				.Send((response) => {
					if (!response.HasErrors) {
                       Debug.Log("GameSparksManager.cs SaveEmail completed successfully");
                    } else {
						HandleGSError("Error saving email...", response.Errors, false);
					}
					
					if( onComplete != null ) {
						onComplete(!response.HasErrors);
					}
				});
		}

        ///This registers a player for the first time and sets the current user unique ID to the server returned user id
        public void RegisterPlayer(string userName, string password, string displayName, System.Action<bool> onComplete){

            // This is set before the request is sent so that the RefreshAccountDetails triggered
            // by the new login can log a registration. It is cleared on failure so that a later
            // refresh is not counted as a new account.
            _logUserRegistration = true; //Enables metrics logging that we are registering.

            new RegistrationRequest().SetDisplayName(displayName).SetPassword(password).SetUserName(userName)
				.Send((regResponse) => {

					if (!regResponse.HasErrors) {
                        MainMenuManager.instance.user.userID = regResponse.UserId;
                        Debug.Log("Player Registered");
					} else {
                        _logUserRegistration = false; //reset registration logging.

                        Debug.Log("Error Registering Player");
					}

					if( onComplete != null ) {
						onComplete(!regResponse.HasErrors);
					}
				});
		}

        /// <summary>
        /// This is the normal authentication call. It will only authenticate if the username and password already exist on the server.
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="password"></param>
        /// <param name="onComplete"></param>
        public void AuthenticatePlayer(string userName, string password, System.Action<bool> onComplete) {
			new AuthenticationRequest().SetUserName(userName).SetPassword(password)
				.Send((response) => {
					if (!response.HasErrors) {
                        MainMenuManager.instance.user.userID = response.UserId;
                        Debug.Log("Player Authenticated...");
					} else {
                        Debug.Log("Error Authenticating Player...");
					}
					if( onComplete != null ) {
						onComplete(!response.HasErrors);
					}
				});
		}

		/// <summary>
		/// This is the kongregate specific player authentication. Will only authenticate if the user is a kongregate user with a valid userID and authToken.
		/// </summary>
		/// <param name="userID"></param>
		/// <param name="authToken"></param>
		/// <param name="onComplete"></param>
		public void KongregateAuthenticatePlayer(string userID, string authToken, System.Action<bool> onComplete) {
			
			Debug.Log ("GameSparksManager.cs KongregateAuthenticatePlayer userID: " + userID);

			// The switch and no-link flags ask GameSparks to move to the player already tied to
			// this Kongregate account instead of attaching it to the one currently logged in.
			new KongregateConnectRequest().SetUserId(userID).SetGameAuthToken(authToken).SetSwitchIfPossible(true).SetDoNotLinkToCurrentPlayer(true)

			.Send((response) => {

				if( response.HasErrors )
					{
						HandleGSError("Error Authenticating Kongregate Player...", response.Errors, false);
					} else {

						var isNewPlayer = true;

						MainMenuManager.instance.user.userID = response.UserId;

						Debug.Log("Kongregate Player Authenticated...  response.UserId: " + response.UserId + " NewPlayer: " + response.NewPlayer.ToString());

						// NewPlayer is nullable. Only an explicit true marks a registration; null
						// or false leaves the flag unchanged.
						if  (response.NewPlayer != null)
						{
							
							if (response.NewPlayer == isNewPlayer) {

								_logUserRegistration = true;	
						}
					}
				}
				
				// onComplete runs on both outcomes and receives false when the response had
				// errors.
				if( onComplete != null ) {
					//We return on complete whether or not the player had errors.
					onComplete(!response.HasErrors);
				}
			});
		}				

		#endregion Player Management
		
		#region Command Handlers

		//handles the logout command
		[CommandHandler]
		public void Logout() {

			// This resets the GameSparks connection whether or not a player is logged in.
			GS.Reset(); //If you are logged in, then this will log you out still
		}
		
		//Checks the API version number we're running against and determines whether a newer client has been downloaded to the device.
		protected void CheckVersionNumber(GSData responseData) {
			if( responseData.ContainsKey("MinimumAPIVersion") ) {
				// The cast assumes the key holds a value. Example: with API_VERSION 1 and a server
				// minimum of 2, the update dialog is shown. With a minimum of 1 or lower, nothing
				// happens.
				int minimumAPIVersion = (int)responseData.GetInt("MinimumAPIVersion");
				if( API_VERSION < minimumAPIVersion ) {
					Dialog dialog = DialogManager.instance.Show("Game Update Required", "You'll need to update your game to the latest version because new features have been added to the game. Please download the latest version of Age of Rivals.", null, "Quit", null, false, 
						(Dialog dlg) => {
							// The dialog's only button is the second one ("Quit"), so
							// button2Pressed is the quit choice.
							if( dlg.button2Pressed ) {
								Application.Quit();
							}
						});
					
					// This keeps the blocking dialog above any dialog opened afterwards during
					// loading.
					dialog.MoveToTopmost();
					MetricsManager.instance.LogUserMetric("APIVersionTooLow",1);
				}
			}
		}
		
		///A GameSparks function to get details of the currently authenticated player. 
		///Use this to return the current player user name and the userId for the currently authenticated player
		public void RefreshAccountDetails(System.Action<bool> onComplete) {
			Debug.Log("GameSparksManager.cs RefreshAccountDetails send request");
			new AccountDetailsRequest()
				.Send((response) => {
					
					if (!response.HasErrors) {
						CheckVersionNumber(response.ScriptData);
						
						//If prohibited two things need to happen
						//1. Show a dialog to the user explaining why they can't play and give them the option to close the app.
						//2. Track a user metric to help identify why the player is banned.
						if( response.ScriptData.ContainsKey("prohibited") ) {
							System.Collections.Generic.List<string> prohibitedData = response.ScriptData.GetStringList("prohibited");

							// The prohibited list is read by position: entry 0 is the dialog
							// title, entry 1 the message, and an optional entry 2 is the reason
							// sent with the metric. At least two entries must be present.
							// Returning here skips all user loading, so user.loaded stays
							// unchanged and onComplete is never called.
							Dialog dialog = DialogManager.instance.Show(prohibitedData[0],prohibitedData[1],null, "Quit", null, false, 
								(Dialog dlg) => {
									if( dlg.button2Pressed ) {
										Application.Quit();
									}
								});
							
							dialog.MoveToTopmost();
							if( prohibitedData.Count > 2 ){
								MetricsManager.instance.LogUserMetric("Prohibited", 1, prohibitedData[2]);
							}
							return;
						}
						
						Debug.Log("GameSparksManager.cs RefreshAccountDetails received response with no errors");
						MainMenuManager.instance.user.displayName = response.DisplayName;
						// Each (int) cast on a nullable GetInt result throws if its key is
						// missing. Every integer key read here must therefore be present in the
						// account details ScriptData.
						MainMenuManager.instance.user.coins = (int)response.Currency1;
						MainMenuManager.instance.user.science = (int)response.ScriptData.GetInt("science");
						MainMenuManager.instance.user.cardPacks = (int)response.ScriptData.GetInt("cardPacks");
						MainMenuManager.instance.user.packsSinceEpic = (int)response.ScriptData.GetInt("packsSinceEpic");
						MainMenuManager.instance.user.unlockedCards = response.ScriptData.GetStringList("unlockedCards");
						MainMenuManager.instance.user.flags = response.ScriptData.GetStringList("flags");
						UpdateUserUnlockedRivals(response.ScriptData.GetGSDataList("unlockedRivals"));
						UpdateUserCurrentQuests(response.ScriptData.GetGSDataList("currentQuests"));
						MainMenuManager.instance.user.completedIntroQuests = response.ScriptData.GetStringList("completedIntroQuests");
						MainMenuManager.instance.user.tutorialsCompleted = response.ScriptData.GetStringList("tutorialsCompleted");
						MainMenuManager.instance.user.created = (int)response.ScriptData.GetInt("created");
						MainMenuManager.instance.user.lastQuestTime = (int)response.ScriptData.GetInt("lastQuestTime");
						MainMenuManager.instance.user.lastQuestDismissTime = (int)response.ScriptData.GetInt("lastQuestDismissTime");
						MainMenuManager.instance.user.lastMonthlyStatsRewardTime = (int)response.ScriptData.GetInt("lastMonthlyStatsRewardTime");
						UpdateUserOwnedCampaigns(response.ScriptData.GetGSDataList("ownedCampaigns"));
						MainMenuManager.instance.user.completedMPGames = (int)response.ScriptData.GetInt("completedMPGames");
						MainMenuManager.instance.user.completedSoloGames = (int)response.ScriptData.GetInt("completedSoloGames");
						MainMenuManager.instance.user.customEmotes = response.ScriptData.GetStringList("customEmotes");
                        // A missing admin flag is treated as false rather than cast.
                        if (response.ScriptData.GetBoolean("admin") != null) {
							MainMenuManager.instance.user.admin = (bool)response.ScriptData.GetBoolean("admin");
						} else {
							MainMenuManager.instance.user.admin = false;
						}
						// loaded is set only after every field above is filled, and before
						// RefreshUI, so the UI never shows a partly loaded user as loaded.
						MainMenuManager.instance.user.loaded = true;

						MainMenuManager.instance.RefreshUI();
						Debug.Log("NOW"+ response.ScriptData.GetInt("now")+" "+ GameEngine.instance.UnixTimestamp(true));
						// The server "now" is applied between two identical logs so the local
						// timestamp can be compared before and after the correction.
						GameEngine.instance.SetServerTime((int)response.ScriptData.GetInt("now"));
						Debug.Log("NOW"+ response.ScriptData.GetInt("now")+" "+ GameEngine.instance.UnixTimestamp(true));
                        PhotonNetworkManager.secondsBeforeFake = (int)response.ScriptData.GetInt("aiTime"); 
                        //Vendor Check
                        string platform = MainMenuManager.instance.GetVendor();
						Amplitude.setUserProperty("vendor", platform);
						System.Collections.Generic.List<string> vendors = response.ScriptData.GetStringList("vendors");
						// A null vendor list means no vendor is recorded yet. The current vendor
						// is added on any login where it is absent.
						if(vendors==null||!vendors.Contains(platform)){
							AddVendor(platform);
						}
						
						//Metrics logging
						if( _logUserRegistration ) {
							//This is a new account
							MetricsManager.instance.LogUserRegistration();
						} else if( _logUserReturn ) {
							//This is a user returning
							MetricsManager.instance.LogUserReturn(true);
                        }
						
						//Reset these paramaters after logging
						_logUserReturn = false;
						_logUserRegistration = false;

                        // Quest refill, dialogs and alliance/stats updates run after the user
                        // fields are loaded because they read them.
                        QuestManager.instance.CheckAndRefillQuests(null, null, null, false);

                        MainMenuManager.instance.CheckAndShowAllDialogs(MainMenuManager.ShowDialogAfterAction.JustLoadedAccount);

                        UpdateAllianceData(response.ScriptData);

                        // The account details ScriptData carries this month's stats, so it is
                        // applied as "current".
                        UpdateUserStatsOnClient(response.ScriptData, "current");
				} else {
						Debug.Log("GameSparksManager.cs RefreshAccountDetails received response WITH ERRORS");
						HandleGSError("Error getting account details", response.Errors, true);
					}

					if( onComplete != null ) {
						onComplete(!response.HasErrors);
					}
				});
		}



		//This command allows us to add or subtract coins. It should not be called unless the player is gaining/purchasing coins.
		[CommandHandler]
		public void AddCoins(int coins, string metricSC, string metricsSSC, System.Action<bool> onComplete = null) {
			new LogEventRequest().SetEventKey("AddCoins").SetEventAttribute("coins",coins)
				.Send((response) => {
					if (!response.HasErrors) {
						MetricsManager.instance.LogUserMetric("AddCoins",coins,metricSC,metricsSSC);
						// The local balance is replaced by the server's total rather than adjusted
						// by coins, so the client follows the server even if the amounts differ.
						MainMenuManager.instance.user.coins = (int)response.ScriptData.GetInt("coins");
						MainMenuManager.instance.RefreshUI();
					} else {
						HandleGSError("Error Updating Player Data AddCoins...", response.Errors, true);
					}
					if( onComplete != null ) {
						onComplete(!response.HasErrors);
					}
				});
		}



		[CommandHandler]
		public void AddVendor(string vendor, System.Action<bool> onComplete = null) {
			Debug.Log("adding vendor");
			new LogEventRequest().SetEventKey("AddVendor").SetEventAttribute("vendor",vendor)
				.Send((response) => {
					if (!response.HasErrors) {
						
						
					} else {
						HandleGSError("Error Updating Player Vendor...", response.Errors, false);
					}
					if( onComplete != null ) {
						onComplete(!response.HasErrors);
					}
				});
		}

		[CommandHandler]
		public void VersionCheck(System.Action<bool> onComplete = null) {
			new LogEventRequest().SetEventKey("VersionCheck").SetEventAttribute("clientVersion",API_VERSION.ToString())
				.Send((response) => {
					if (!response.HasErrors) {
						CheckVersionNumber(response.ScriptData);
						
						
					} else {
						HandleGSError("Error doing VersionCheck...", response.Errors, true);
					}
					if( onComplete != null ) {
						onComplete(!response.HasErrors);
					}
				});
		}
		
		
		[CommandHandler]
		public void AddScience(int science, string metricSC, string metricsSSC, System.Action<bool> onComplete = null) {
			new LogEventRequest().SetEventKey("AddScience").SetEventAttribute("science",science)
				.Send((response) => {
					if (!response.HasErrors) {
						MetricsManager.instance.LogUserMetric("AddScience",science,metricSC,metricsSSC);
						MainMenuManager.instance.user.science = (int)response.ScriptData.GetInt("science");
						MainMenuManager.instance.RefreshUI();
					} else {
						HandleGSError("Error Updating Player Data AddScience...", response.Errors, true);
					}
					if( onComplete != null ) {
						onComplete(!response.HasErrors);
					}
				});
		}

		[CommandHandler]
		public void ResetUserCheat() {
			new LogEventRequest().SetEventKey("ResetUser")
				.Send((response) => {
					if (!response.HasErrors) {
						
						Debug.Log("GamesparksManager.cs ResetUserCheat calling RefreshAccountDetails");
						RefreshAccountDetails(null);
						Debug.Log("Reset User complete...");
					} else {
						HandleGSError("Error Resetting user...", response.Errors, false);
					}
				});
		}

        /// <summary>
        /// This function sets a tutorial ID as completed on the server.
        /// </summary>
        /// /// <param name="tutorialID"></param>
        /// <param name="onComplete"></param>
        public void SetTutorialCompleted(string tutorialID, System.Action<bool> onComplete = null) {
            // If the tutorial is already recorded locally, no request is sent and onComplete
            // reports true at once.
            if (MainMenuManager.instance.user.CompletedTutorial(tutorialID)) {
                if (onComplete != null) {
                    onComplete(true);
                }
                return;
            }
            Debug.Log("setting tutorial completed " + tutorialID);
            new LogEventRequest().SetEventKey("SetTutorialCompleted").SetEventAttribute("tutorialID",tutorialID)
				.Send((response) => {
					if (!response.HasErrors) {
						Debug.Log("GamesparksManager.cs settutorial completed calling RefreshAccountDetails");
                        // On success, onComplete reports the result of the follow-up account
                        // refresh, not of this event.
                        RefreshAccountDetails((success) => { 
                            if( onComplete != null ) {
                                onComplete(success);
                            }
                        });
                        Debug.Log("Update success SetTutorialCompleted...");
					} else {
						HandleGSError("Error Updating Player Data SetTutorialCompleted...", response.Errors, true);

                        if (onComplete != null) {
                            onComplete(false);
                        }
                    }
				});
			
		}
		
		#endregion Command Handlers

		#region GameSparksData Serialization

		///A helper function to manage the creation of the GameSparksData object for the unlockedRivals. This object will contain rivals and the rival data.
		private void UpdateUserUnlockedRivals(List<GSData> rivalsGSData) {
			// The rival dictionary is rebuilt from scratch on every call, so rivals missing from
			// the server list disappear locally. The list must not be null.
			MainMenuManager.instance.user.unlockedRivals = new Dictionary<string, User.RivalData>();
			foreach (var rivalGSData in rivalsGSData) {
				// Entries without a rivalID are skipped. A duplicate rivalID makes Dictionary.Add
				// throw.
				if (rivalGSData.GetString("rivalID") == null) {
					continue;
				}
				User.RivalData rivalData = new User.RivalData(rivalGSData.GetString("rivalID"));
				rivalData.xp = (int)rivalGSData.GetInt("xp");
				rivalData.pinnedCards = rivalGSData.GetStringList("pinnedCards");
				MainMenuManager.instance.user.unlockedRivals.Add(rivalGSData.GetString("rivalID"), rivalData);
			}
		}

		///A helper function to manage the creation of the GameSparksData object for the currentQuests. This object will contain quests and the quest data.
		private void UpdateUserCurrentQuests(List<GSData> questsGSData) {
			MainMenuManager.instance.user.currentQuests = new List<User.QuestData>();
			foreach (var questGSData in questsGSData) {
				User.QuestData questData = new User.QuestData();
				questData.questID = questGSData.GetString("questID");
				questData.progress = (int)questGSData.GetInt("progress");
				questData.rivalID = questGSData.GetString("rivalID");
				questData.cardID = questGSData.GetString("cardID");
				questData.rewardRivalID = questGSData.GetString("rewardRivalID");
				MainMenuManager.instance.user.currentQuests.Add(questData);
			}

			//We need to check if the quests dialog constructed, was has been loaded before, and is currently displayed. If so we should reload the dialog with updated quest data.
			if( DialogManager.instance.GetQuestsDialog() != null && DialogManager.instance.GetQuestsDialog().gameObject.activeInHierarchy ) {
				DialogManager.instance.GetQuestsDialog().Load();
			}
		}

		///A helper function to manage the creation of the GameSparksData object for the ownedCampaigns. This object will contain campaigns and the campaign data.
		private void UpdateUserOwnedCampaigns(List<GSData> campaignsGSData) {
			// A null list leaves the existing owned campaigns untouched instead of clearing them.
			if( campaignsGSData == null ) {
				return;
			}
			
			MainMenuManager.instance.user.ownedCampaigns = new List<User.OwnedCampaignData>();
			foreach (var campaignGSData in campaignsGSData) {
				User.OwnedCampaignData campaignData = new User.OwnedCampaignData(campaignGSData.GetString("campaignID"));
				campaignData.numParts = (int)campaignGSData.GetInt("numParts");
                campaignData.levelCompleted = (int)campaignGSData.GetInt("levelCompleted");
                campaignData.levelClaimed = (int)campaignGSData.GetInt("levelClaimed");
                
				MainMenuManager.instance.user.ownedCampaigns.Add(campaignData);
			}
		}

		#endregion GameSparksData Serialization
		
		
		public void AddFlag(string flag, System.Action<bool> onComplete = null) {
			new LogEventRequest().SetEventKey("AddFlag").SetEventAttribute("flag", flag)
				.Send((response) => {
					if (!response.HasErrors) {
						if( response.ScriptData != null ) {
							MainMenuManager.instance.user.flags = response.ScriptData.GetStringList("flags");
						}
						MainMenuManager.instance.RefreshUI();
					} else {
						HandleGSError("Error adding flag..." + response.Errors, response.Errors, true);
					}
					if( onComplete != null ) {
						onComplete(!response.HasErrors);
					}
				});
		}

        //This command handles unlocking a card in exchange for science.
        public void CraftCard(int science, string cardID, System.Action<bool> onComplete = null) {
			new LogEventRequest().SetEventKey("CraftCard").SetEventAttribute("science", science).SetEventAttribute("cardID", cardID)
				.Send((response) => {
					if (!response.HasErrors) {
						// The server's returned science and card list replace the local values.
						// The science argument is only sent.
						MainMenuManager.instance.user.science = (int)response.ScriptData.GetInt("science");
						MainMenuManager.instance.user.unlockedCards = response.ScriptData.GetStringList("unlockedCards");
						MainMenuManager.instance.RefreshUI();
					} else {
						HandleGSError("Error unlocking card...", response.Errors, true);
					}
					
					if( onComplete != null ) {
						onComplete(!response.HasErrors);
					}
				});
		}

        //This command handles buying card packs
        public void BuyCardPack(int coins, int cardPacks, System.Action<bool> onComplete = null) {
			new LogEventRequest().SetEventKey("BuyCardPack").SetEventAttribute("coins", coins).SetEventAttribute("cardPacks", cardPacks)
				.Send((response) => {
					if (!response.HasErrors) {
						MetricsManager.instance.LogUserMetric("SpendCoins", coins, "BuyCardPack");
						MetricsManager.instance.LogUserMetric("BuyCardPack", cardPacks);
						MainMenuManager.instance.user.coins = (int)response.ScriptData.GetInt("coins");
						MainMenuManager.instance.user.cardPacks = (int)response.ScriptData.GetInt("cardPacks");
						MainMenuManager.instance.RefreshUI();
					} else {
						HandleGSError("Error buying card packs...", response.Errors, true);
					}
					
					if( onComplete != null ) {
						onComplete(!response.HasErrors);
					}
				});
		}

        //This command handles buying campaign data
        public void BuyCampaign(int coins, string campaignID, int numParts, System.Action<bool> onComplete = null) {
			new LogEventRequest().SetEventKey("BuyCampaign").SetEventAttribute("coins", coins).SetEventAttribute("campaignID", campaignID).SetEventAttribute("numParts", numParts)
				.Send((response) => {
					if (!response.HasErrors) {
						MetricsManager.instance.LogUserMetric("SpendCoins", coins, "BuyCampaign");
						MetricsManager.instance.LogUserMetric("BuyCampaign", 1,campaignID );
						MainMenuManager.instance.user.coins = (int)response.ScriptData.GetInt("coins");
						UpdateUserOwnedCampaigns(response.ScriptData.GetGSDataList("ownedCampaigns"));
						MainMenuManager.instance.RefreshUI();
					} else {
						HandleGSError("Error buying campaign...", response.Errors, true);
					}
					
					if( onComplete != null ) {
						onComplete(!response.HasErrors);
					}
				});
		}

		//This command handles adding a custom emote to the user. It also may handle buying it for coins if the player chooses "buy".
		public void AddCustomEmote(string emote, int coins, System.Action<bool> onComplete = null) {
			new LogEventRequest().SetEventKey("AddCustomEmote").SetEventAttribute("emote", emote).SetEventAttribute("coins", coins)
				.Send((response) => {
					if (!response.HasErrors) {
						MetricsManager.instance.LogUserMetric("SpendCoins", coins, "BuyCustomEmote");
						MetricsManager.instance.LogUserMetric("BuyCustomEmote", 1, emote);
						MainMenuManager.instance.user.customEmotes = response.ScriptData.GetStringList("customEmotes");
						// Coins are optional in the reply. When absent, the local balance is kept.
						if( response.ScriptData.GetInt("coins") != null ) {
							MainMenuManager.instance.user.coins = (int)response.ScriptData.GetInt("coins");
						}	
						MainMenuManager.instance.RefreshUI();
					} else {
						HandleGSError("Error adding custom emote...", response.Errors, true);
					}
					
					if( onComplete != null ) {
						onComplete(!response.HasErrors);
					}
				});
		}

		//This command handles setting the last completed campaign level for a given campaign.
		public void SetCompletedCampaignLevel(string campaignID, int levelCompleted, System.Action<bool> onComplete = null) {
			new LogEventRequest().SetEventKey("SetCompletedCampaignLevel").SetEventAttribute("campaignID", campaignID).SetEventAttribute("levelCompleted", levelCompleted)
				.Send((response) => {
					if (!response.HasErrors) {
						UpdateUserOwnedCampaigns(response.ScriptData.GetGSDataList("ownedCampaigns"));
						MainMenuManager.instance.RefreshUI();
					} else {
						HandleGSError("Error adding completed campaign level...", response.Errors, true);
					}
					
					if( onComplete != null ) {
						onComplete(!response.HasErrors);
					}
				});
		}

		//This command handles adding the last claimed reward id for a given campaign.
		public void ClaimCampaignReward(string campaignID, int levelClaimed, System.Action<bool> onComplete = null) {
			new LogEventRequest().SetEventKey("ClaimCampaignReward").SetEventAttribute("campaignID", campaignID).SetEventAttribute("levelClaimed", levelClaimed)
				.Send((response) => {
					if (!response.HasErrors) {
						UpdateUserOwnedCampaigns(response.ScriptData.GetGSDataList("ownedCampaigns"));
						MainMenuManager.instance.RefreshUI();
					} else {
						HandleGSError("Error adding completed campaign level...", response.Errors, true);
					}
					
					if( onComplete != null ) {
						onComplete(!response.HasErrors);
					}
				});
		}

        //This command handles setting and upgrading rival data. It takes all of the rival data and sets the whole thing. It validated and checks conditions on the server before setting.
        public void SetRivalData(string rivalID, User.RivalData rivalData, int scienceCost, System.Action<bool> onComplete = null, bool doNotUpdateClientRivalDataOnReturn = false) {
			var json = JsonUtility.ToJson(rivalData); //Serialize the rival data
			var data = new GSRequestData(json); //Create a GSRequestData object from the serialized data.
			new LogEventRequest().SetEventKey("SetRivalData").SetEventAttribute("rivalID", rivalID).SetEventAttribute("data", data).SetEventAttribute("scienceCost", scienceCost)
				.Send((response) => {
					if (!response.HasErrors) {
						MainMenuManager.instance.user.science = (int)response.ScriptData.GetInt("science");
						// When the flag is set, the client keeps its own rival data and only
						// science is taken from the server.
						if( !doNotUpdateClientRivalDataOnReturn ) {
							UpdateUserUnlockedRivals(response.ScriptData.GetGSDataList("unlockedRivals"));
						}
						MainMenuManager.instance.RefreshUI();
					} else {
						HandleGSError("Error setting rival data...", response.Errors, true);
					}
					
					if( onComplete != null ) {
						onComplete(!response.HasErrors);
					}
				});
		}

		///Claim a cardpack and all of the data that goes with it.
		public void OpenCardPack(User.CardPackData cardPackData, System.Action<bool> onComplete = null) {
			var json = JsonUtility.ToJson(cardPackData); //Serialize the card pack data
			var data = new GSRequestData(json); //Create a GSRequestData object from the serialized data.
			
			new LogEventRequest().SetEventKey("OpenCardPack").SetEventAttribute("data", data)
				.Send((response) => {
					if (!response.HasErrors) {
						MainMenuManager.instance.user.cardPacks = (int)response.ScriptData.GetInt("cardPacks");
						MainMenuManager.instance.user.packsSinceEpic = (int)response.ScriptData.GetInt("packsSinceEpic");
						MainMenuManager.instance.user.science = (int)response.ScriptData.GetInt("science");
						MainMenuManager.instance.user.unlockedCards = response.ScriptData.GetStringList("unlockedCards");
						UpdateUserUnlockedRivals(response.ScriptData.GetGSDataList("unlockedRivals"));
						MetricsManager.instance.LogUserMetric("OpenCardPack",1);
						// One GetCardFromPack metric is logged per card. Its value is the
						// unlocked-card count after this update.
						foreach( var cardID in cardPackData.cardIDs ) {
							MetricsManager.instance.LogUserMetric("GetCardFromPack", MainMenuManager.instance.user.unlockedCards.Count,cardID);
						}
						foreach( var cardID in cardPackData.recycledCardIDs ) {
							MetricsManager.instance.LogUserMetric("AddScience",MetagameManager.instance.scienceGainPerRarity[ GameData.instance.GetCardRarity(cardID) ],"Pack",cardID);
						}
						foreach( var rivalData in cardPackData.rivalDatas ) {
							// One metric is logged per XP point. Example: addedXP 3 and excessXP 2
							// log three GetRivalCardFromPack and two AddScience events.
							for( int i=0;i<rivalData.addedXP;i++ ) {
								MetricsManager.instance.LogUserMetric("GetRivalCardFromPack",1,rivalData.rivalID);
							}
							for( int i=0;i<rivalData.excessXP;i++ ) {
								MetricsManager.instance.LogUserMetric("AddScience",MetagameManager.instance.scienceGainPerRarity[ GameData.instance.GetRivalByID(rivalData.rivalID).rarity ],"Pack",rivalData.rivalID);
							}
						}
						
						MainMenuManager.instance.RefreshUI();
					} else {
						HandleGSError("Error opening card pack...", response.Errors, true);
					}
					
					if( onComplete != null ) {
						onComplete(!response.HasErrors);
					}
				});
		}

        /// <summary>
        /// This command will set the currentQuests on GameSparks and also is responsible for setting the "lastQuestDismissTime" property indicating when the player last dismissed a daily quest.
        /// </summary>
        /// <param name="questDatas"></param>
        /// <param name="completedIntroQuestID"></param>
        /// <param name="lastQuestTime"></param>
        /// <param name="lastQuestDismissTime"></param>
        /// <param name="onComplete"></param>
        public void SetCurrentQuests(List<User.QuestData> questDatas, string completedIntroQuestID, int? lastQuestTime, int? lastQuestDismissTime, System.Action<bool> onComplete = null) {
			var request = new LogEventRequest().SetEventKey("SetCurrentQuests");
			
			//We need to serialize all of the questData to pass it to GameSparks. Serializing top-level arrays of objects is not supported by JsonUtility, so we wrap the array in another object, serialize it to JSON, then set it as this event attribute.
			QuestDataList questDataList = new QuestDataList();
			questDataList.quests = questDatas;
			var questDataJson = JsonUtility.ToJson(questDataList);
					
			var questDataGSData = new GSRequestData(questDataJson);
			request.SetEventAttribute("currentQuests",questDataGSData);
			
			// Each optional attribute is sent only when given. Passing null omits the attribute
			// from the request rather than sending an empty value.
			if( completedIntroQuestID != null ) {
				request.SetEventAttribute("completedIntroQuestID",completedIntroQuestID);
			}
			if( lastQuestTime != null ) {
				request.SetEventAttribute("lastQuestTime",lastQuestTime.Value);
			}
			if( lastQuestDismissTime != null ) {
				request.SetEventAttribute("lastQuestDismissTime",lastQuestDismissTime.Value);
			}
			
			request.Send((response) => {
				if (!response.HasErrors) {
					//We should update the completed intro quests, because this may return from the server with a new one completed.
					if( response.ScriptData != null && response.ScriptData.ContainsKey("completedIntroQuests")) {
						MainMenuManager.instance.user.completedIntroQuests = response.ScriptData.GetStringList("completedIntroQuests");
					}
				} else {
					HandleGSError("Error setting questsData...", response.Errors, true);
				}
				
				if( onComplete != null ) {
					onComplete(!response.HasErrors);
				}
			});
			
		}

		//logs the game log data.
		public void SaveGameLog(string id, string data, System.Action<bool> onComplete = null) {
			var gsData = new GSRequestData(data);
			
			new LogEventRequest().SetEventKey("SaveGameLog").SetEventAttribute("id",id).SetEventAttribute("data",gsData)
				.Send((response) => {
					if (!response.HasErrors) {
						Debug.Log("SaveGameLog success...");
					} else {
						HandleGSError("Error saving game log...", response.Errors, false);
					}
					
					if( onComplete != null ) {
						onComplete(!response.HasErrors);
					}
				});
		}
		
		//logs the game metrics data.
		public void SaveGameMetrics(string data, System.Action<bool> onComplete = null) {
			// When not authenticated, nothing is sent and onComplete is not called.
			if( !GS.Authenticated ) {
				return;
			}
			
			var gsData = new GSRequestData(data);
			
			new LogEventRequest().SetEventKey("SaveMetrics").SetEventAttribute("data",gsData)
				.Send((response) => {
					if (!response.HasErrors) {
					
						//If we're playing a MP game and we Endgame, and Metrics come back w/o errors, we should call OnPlayersReconnected - to correct for premature opponent disconnect notification.
						if (MainMenuManager.instance.isFakeMP && MainMenuManager.instance.localPlayerDisconnected)
							MainMenuManager.instance.OnPlayersReconnected();

					} else {
						HandleGSError("Error saving game metrics...", response.Errors, false);

						//In FakeMP, this counts as the same result as if we'd call OnNetworkDisconnected.
						if (MainMenuManager.instance.isFakeMP)
							MainMenuManager.instance.OnNetworkPlayerDestroyed(null);
					}
					
					if( onComplete != null ) {
						onComplete(!response.HasErrors);
					}
				});
		}
		
		/// <summary>
		/// This is the function to log in, but will also register a player if they don't exist. This is typically called from "Select Player Type"
		/// </summary>
		/// <param name="userName"></param>
		/// <param name="password"></param>
		/// <param name="onComplete"></param>
		public void LoginOrRegister(string userName, string password, System.Action<bool> onComplete = null) {

			// Any authentication failure, not only an unknown user, leads to a registration
			// attempt. The user name doubles as the display name.
			AuthenticatePlayer(userName, password, (authSuccess) => {
				if( !authSuccess ) {

					RegisterPlayer(userName,password,userName, (regSuccess) => {
						if( regSuccess ) {
							Debug.Log("GamesparksManager.cs RegisterPlayerSuccess calling RefreshAccountDetails");

							// An account refresh is requested here only after a registration.
							RefreshAccountDetails(null);//Setting player user ids and usernames
						} else {
							Debug.Log ("Error registering player");
						}
						if( onComplete != null ) {
							onComplete(regSuccess);
						}
					});
				} else {
					if( onComplete != null ) {
						onComplete(authSuccess);
					}
				}
			});
		}

		//Handler for a backend GS error. We'll give the user the option to restart and log any game server error in our debugger.
		private void HandleGSError(string message, GSData errors, bool showUserFacingError) {
			if( showUserFacingError ) {
				DialogManager.instance.Show (
					"Communications Error"
					,"There was a problem communicating with the game server, please restart Age of Rivals and try again. If this continues, please contact support."
					,null
					,"Quit"
					,null
					,false
					,(Dialog dialog) =>{
						if( dialog.button2Pressed ) {
							Application.Quit();
						}
					});
				// The communications metric is only logged when the user-facing dialog is shown.
				MetricsManager.instance.LogUserMetric("CommunicationsError",1,message);
			}
			
			// errors must be non-null because its JSON is read. The server error is always logged,
			// whether or not a dialog is shown.
			LogError.Log("Server error: " + message + errors.JSON.ToString() + " Availability: " + GS.Available, false);
		}

        //This command gets the user stats for the given prefix, assuming the prefix exists. Remember that prefix is like 2017-04, so you can get the stats for that month.
        public void GetUserStats(string monthType, System.Action<bool> onComplete = null) {
			new LogEventRequest().SetEventKey("GetUserStats").SetEventAttribute("monthType", monthType)
				.Send((response) => {
					if (!response.HasErrors) {
						Debug.Log("GetUserStats success...");

						var result = response.ScriptData.GetString("result");
						// onComplete reflects only whether the request had errors. A result other
						// than "success" still reports true but leaves the stats unchanged.
						if( result == "success" ) {
							UpdateUserStatsOnClient(response.ScriptData, monthType);
						} else {
							Debug.Log("GetUserStats failed result is: " + result);
						}
					} else {
						HandleGSError("Error getting user stats...", response.Errors, false);
					}
					
					if( onComplete != null ) {
						onComplete(!response.HasErrors);
					}
				});
		}	

        //This command updates this month's user stats on the server.
        public void UpdateUserStats(int score, int wins, int losses, int abandons, int ties, System.Action<bool> onComplete = null) {
			new LogEventRequest().SetEventKey("UpdateUserStats").
			SetEventAttribute("score", score).
			SetEventAttribute("wins", wins).
			SetEventAttribute("losses", losses).
			SetEventAttribute("abandons", abandons).
			SetEventAttribute("ties", ties)
				.Send((response) => {
					if (!response.HasErrors) {
						
					} else {
						HandleGSError("Error updating user stats...", response.Errors, true);
					}
					
					if( onComplete != null ) {
						onComplete(!response.HasErrors);
					}
				});
		}

        //This command parses the gs user stats data from the server and updates the user stats created before. The first time this is called the user may not have any stats on the device and it needs to be converted from null to a UserStatsData object.
        public void UpdateUserStatsOnClient(GSData scriptData, string monthType) {
			int score = 0;
			int wins = 0;
			int losses = 0;
			int abandons = 0;
			int ties = 0;
			int position = 0;
			int leaderboardEntryCount = 0;

			if( scriptData != null ) {
				if( scriptData.ContainsKey("score") ) {
					score = (int)scriptData.GetInt("score");
				}
				if( scriptData.ContainsKey("wins") ) {
					wins = (int)scriptData.GetInt("wins");
				}
				if( scriptData.ContainsKey("losses") ) {
					losses = (int)scriptData.GetInt("losses");
				}
				if( scriptData.ContainsKey("abandons") ) {
					abandons = (int)scriptData.GetInt("abandons");
				}
				if( scriptData.ContainsKey("ties") ) {
					ties = (int)scriptData.GetInt("ties");
				}
				if( scriptData.ContainsKey("position") ) {
					position = (int)scriptData.GetInt("position");
				}
				if( scriptData.ContainsKey("leaderboardEntryCount") ) {
					leaderboardEntryCount = (int)scriptData.GetInt("leaderboardEntryCount");
				}

				Debug.Log("UpdateUserStatsOnClient score: " + score + " wins: " + wins + " losses: " + losses + " abandons: " + abandons + " ties: " + ties + " position: " + position + " entry count: " + leaderboardEntryCount);
				if( monthType == "current" ) {
					if( MainMenuManager.instance.user.thisMonthStats == null ) {
						// The constructor takes position second, unlike the order of the local
						// values above.
						MainMenuManager.instance.user.thisMonthStats = new User.UserStatsData(score, position, wins, losses, abandons, ties, leaderboardEntryCount);
					} else {
						MainMenuManager.instance.user.thisMonthStats.UpdateUserStatsData(score, position, wins, losses, abandons, ties, leaderboardEntryCount);
					}
				} else if( monthType == "previous" ) {
					if( MainMenuManager.instance.user.previousMonthStats == null ) {
						MainMenuManager.instance.user.previousMonthStats = new User.UserStatsData(score, position, wins, losses, abandons, ties, leaderboardEntryCount);
					} else {
						MainMenuManager.instance.user.previousMonthStats.UpdateUserStatsData(score, position, wins, losses, abandons, ties, leaderboardEntryCount);
					}
				}
			}
		}
		
		///Claim a reward for winning the most games last month and move to ranking number one this month.
        public void ClaimMonthlyStatsReward(int science, System.Action<bool> onComplete = null) {
			new LogEventRequest().SetEventKey("ClaimMonthlyStatsReward").SetEventAttribute("science", science)
				.Send((response) => {
					if (!response.HasErrors) {
						MainMenuManager.instance.user.lastMonthlyStatsRewardTime = (int)response.ScriptData.GetInt("lastMonthlyStatsRewardTime");
						MainMenuManager.instance.user.science = (int)response.ScriptData.GetInt("science");
					} else {
						HandleGSError("Error claiming monthly stats reward...", response.Errors, true);
					}
					
					if( onComplete != null ) {
						onComplete(!response.HasErrors);
					}
				});
		}


        /// <summary>
        /// This function wraps the GSReqests for the 4 alliance functions, AllianceCreate, AllianceSend, AllianceChange, AllianceGet, in order to log and check for errors from the returned ScriptData and also to check for errors from the returned GSResponse. Then make sure the User Settings are updated
        /// </summary>
        /// <param name="eventKey">The name of the AI script you would like to execute.</param>
        /// <param name="eventAttributes">Attribute associated with the AI script execution.</param>
        /// <param name="onComplete">
        /// AI script output return action. (optional).
        /// returns error message as string (if any) returned by AI script.
        /// Returns null if error key is not present in response data.
        /// </param>
        public void AllianceLogGameSparksEvent(string eventKey, Dictionary<string, string> eventAttributes, System.Action<string> onComplete = null)
        {

            LogEventRequest request = new LogEventRequest();
            request.SetEventKey(eventKey);
            if (eventAttributes != null) {
                foreach (KeyValuePair<string, string> eventAttribute in eventAttributes) {
                    request.SetEventAttribute(eventAttribute.Key, eventAttribute.Value);
                }
            }

            request.Send((response) => {
				
				// result is null when ScriptData is missing or has no "result" key, including
				// error responses. Callers get "success" only on success.
				var result = response.ScriptData != null ? response.ScriptData.GetString("result") : null;
				
                    if (!response.HasErrors) {
                        //If there are no errors in the request and the response is a success
                        //we need to update any values in the structure and then refresh UI

                        if (result == "success") {
                            Debug.Log("GameSparksManager.cs AllianceLogGameSparksEvent: " + eventKey + " success.");
                            
                            // Alliance data is only updated when the script reports "success".
                            UpdateAllianceData(response.ScriptData);

                        } else { //otherwise return the error messge thats sent.
                            Debug.Log("GameSparksManager.cs AllianceLogGameSparksEvent: " + eventKey + " failed. result is: " + result);
                        }

                    } else {

                        HandleGSError("Error calling GS alliance function: " + eventKey, response.Errors, true);
                    }

                    if( onComplete != null ) {
                        onComplete(result);
                    }
                });
        }

        /// <summary>
        /// This command allows the user to change another user's alliance membership status. It can be used to kick off a member, or promote/demote them.
        /// </summary>
        /// <param name="userId">The id of the object that you are going to exclude from the new list. Requires user to be a Head.</param>
        /// <param name="newMemberStatus">The numerical value of the new position to change the provided userIdToModify into.</param>
        /// <param name="onComplete">
        /// AI script output return action. (optional).
        /// returns error message as string (if any) returned by AI script.
        /// Returns null if error key is not present in response data.
        /// </param>
        public void AllianceChangeMember(string userId, int newMemberStatus, System.Action<string> onComplete = null)
        {
            new LogEventRequest().SetEventKey("AllianceChangeMember")
                .SetEventAttribute("userIdToModify", userId)
                .SetEventAttribute("memberStatus", newMemberStatus)
                .Send((response) => {

                    var result = response.ScriptData != null ? response.ScriptData.GetString("result") : null;

                    if (!response.HasErrors) {
                        //If there are no errors in the request and the response is a success
                        //we need to update any values in the structure and then refresh UI

                        if (result == "success") {
                            Debug.Log("AllianceChangeMember success... result is: " + result);
                            
                            UpdateAllianceData(response.ScriptData);

                        } else { //otherwise return the error messge thats sent.
                            Debug.Log("AllianceChangeMember not successful result is: " + result);
                        }

                    } else {

                        HandleGSError("Error in AllianceChangeMember...", response.Errors, true);
                    }

                    if( onComplete != null ) {
                        onComplete(result);
                    }
                });
        }

        /// <summary>
        /// This command allows the user to collect the payout amount for the prior week.
        /// </summary>
        /// <param name="onComplete">
        /// AI script output return action. (optional).
        /// returns error message as string (if any) returned by AI script.
        /// Returns null if error key is not present in response data.
        /// </param>
        public void AllianceCollectReward(System.Action<string> onComplete = null)
        {
            new LogEventRequest().SetEventKey("AllianceCollectReward")
                .Send((response) => {

                    var result = response.ScriptData != null ? response.ScriptData.GetString("result") : null;

                    if (!response.HasErrors) {
                        //If there are no errors in the request and the response is a success
                        //we need to update any values in the structure and then refresh UI

                        if (result == "success") {
                            Debug.Log("AllianceCollectReward success... result is: " + result);
                            
                            UpdateAllianceData(response.ScriptData);

                            // The coins cast requires the reward response to include "coins".
                            MainMenuManager.instance.user.coins = (int)response.ScriptData.GetInt("coins");
                            MainMenuManager.instance.RefreshUI();

                        } else { //otherwise return the error messge thats sent.
                            Debug.Log("AllianceCollectReward not successful result is: " + result);
                        }

                    } else {

                        HandleGSError("Error in AllianceCollectReward...", response.Errors, true);
                    }

                    if( onComplete != null ) {
                        onComplete(result);
                    }
                });
        }

        /// <summary>
        /// This command allows the user to collect the list of alliances that they can join. Normally this is called when they are on the screen
        /// that allows them to create or join an alliance.
        /// </summary>
        /// <param name="onComplete">
        /// AI script output return action. (optional).
        /// returns error message as string (if any) returned by AI script.
        /// Returns null if error key is not present in response data.
        /// </param>
        public void AllianceListAlliances(System.Action<string> onComplete = null)
        {
            new LogEventRequest().SetEventKey("AllianceListAlliances")
                .Send((response) => {

                    var result = response.ScriptData != null ? response.ScriptData.GetString("result") : null;

                    if (!response.HasErrors) {
                        //If there are no errors in the request and the response is a success
                        //we need to update any values in the structure and then refresh UI

                        if (result == "success") {
                            Debug.Log("AllianceListAlliances success... result is: " + result);
                            var allianceList = response.ScriptData.GetGSDataList("allianceList");

                            AllianceManager.instance.UpdateAvailableAlliances(allianceList);

                        } else { //otherwise return the error messge thats sent.
                            Debug.Log("AllianceListAlliances not successful result is: " + result);
                        }

                    } else {

                        HandleGSError("Error in AllianceListAlliances...", response.Errors, false);
                    }

                    if( onComplete != null ) {
                        onComplete(result);
                    }
                });
        }

        /// <summary>
        /// Gets the updated data from the response GSData return value. This is a common check that we need to make. It will process the data to update the client.
        /// </summary>
        public void UpdateAllianceData(GSData scriptData) {
            // A null scriptData is a no-op. Each section is passed on as read, even if its key is
            // absent.
            if (scriptData != null) {
                //Update the entire alliance data for the user's alliance.
                AllianceManager.instance.UpdateAllianceData(scriptData.GetGSData("allianceData"));

                //Read the users list of invites that they have in the response from the server.
                AllianceManager.instance.UpdateInvites(scriptData.GetGSDataList("allianceInvites"));

                //Update the alliance doc and member view with data.
                AllianceManager.instance.UpdateAllianceDocAndMemberView(scriptData.GetGSData("allianceDoc"));
            }
        }

		[CommandHandler]
		public void TestPopulateLeaderboard() {

            new LogEventRequest().SetEventKey("TestPopulateLeaderboard")
                .Send((response) => {
                    if (!response.HasErrors)
                    {
                        if (response.ScriptData != null && response.ScriptData.ContainsKey("result"))
                        {
                            Debug.Log(response.ScriptData.GetString("result"));
                        }
                        Debug.Log("GamesparksManager.cs TestPopulateLeaderboard done");
                    }
                    else
                    {
                        HandleGSError("Error Resetting user...", response.Errors, false);
                    }
                });
		}
    }
