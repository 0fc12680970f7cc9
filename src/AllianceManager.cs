/*
 * Runs the alliance screen. It builds views and dialogs from prefabs, sends alliance actions to
 * the server through GameSparksManager, and reports each result in a DialogManager dialog. The
 * public Update methods take GSData, parse it with JsonUtility into allianceData, allianceDoc and
 * the invite and available lists, and then redraw the buttons and member rows. The ownership,
 * reward and request checks all read those two cached fields, so their answers are only as current
 * as the last update. The allianceView must exist before any method touches its children; Load and
 * UpdateAllianceData create it if it is missing.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using GameSparks.Core;

using Opencoding.CommandHandlerSystem;

public class AllianceManager : MonoBehaviour {

	/// <summary>
	/// Assigned in the constructor, so it points at the most recently constructed AllianceManager.
	/// </summary>
	public static AllianceManager instance;
	
	public GameObject allianceViewComingSoonPrefab;
	public GameObject allianceViewPrefab;
	public AllianceView allianceView;
	public AllianceView allianceViewComingSoon;
	public Transform allianceViewParent;

	public List<AllianceDoc> allianceInvites;
	public List<AllianceDoc> availableAlliances;
	public AllianceDoc allianceDoc;
	public AllianceData allianceData;

	Dialog loadingDialog;

	public GameObject allianceMemberPrefab;
	public GameObject allianceDocViewPrefab;

	public JoinAllianceDialog joinAllianceDialog;
	public AllianceMembersDialog allianceCollectRewardDialog;
	public AllianceMembersDialog allianceRequestsDialog;

	public GameObject allianceMembersDialogPrefab;
	public GameObject joinAllianceDialogPrefab;

	public GameObject dialogParent;

	/// <summary>
	/// When false, Load shows the coming-soon view and every Update method returns without touching
	/// cached data.
	/// </summary>
	public bool alliancesEnabled = false;

		/// <summary>
		/// Setting instance here, rather than in Awake, makes the singleton available as soon as
		/// Unity constructs the component.
		/// </summary>
		AllianceManager () {
			instance = this;
		}

		public void Awake()
		{
			// Registers the methods marked [CommandHandler] below (AllianceListAlliances,
			// AllianceUpdateWin, AllianceCheat) so they can be run as commands.
			CommandHandlers.RegisterCommandHandlers(this);
		}

	/// <summary>
	/// True only when allianceData exists and its allianceId is neither null nor empty; an empty id
	/// means the player belongs to no alliance.
	/// </summary>
	public bool IsMemberOfAlliance() {
		if (allianceData != null && allianceData.allianceId != null && allianceData.allianceId != string.Empty) {
			return true;
		} else {
			return false;
		}
	}

	/// <summary>
	/// Reads the flag through instance rather than this. The enabled path hides every action button
	/// and the headers, then asks the server for fresh data; the update callbacks and
	/// AddOwnerButtonsIfNecessary switch the right buttons back on.
	/// </summary>
	public void Load() {
		if (instance.alliancesEnabled) {
			InstantiateAllianceViewIfNecessary();
			if (allianceViewComingSoon != null) {
				allianceViewComingSoon.gameObject.SetActive(false);
			}
			allianceView.gameObject.SetActive(true);

			allianceView.joinAllianceButton.SetActive(false);
			allianceView.leaveAllianceButton.SetActive(false);
			allianceView.inviteAllianceButton.SetActive(false);
			allianceView.collectRewardAllianceButton.SetActive(false);
			allianceView.allianceRequestButton.SetActive(false);
			allianceView.allianceHeaders.SetActive(false);
			allianceView.allianceEditButton.SetActive(false);

			AllianceGetMyData();
		} else {
			// The coming-soon view is created lazily on the first disabled load and reused after
			// that.
			if (allianceViewComingSoon == null) {
				allianceViewComingSoon = Instantiate(allianceViewComingSoonPrefab).GetComponent<AllianceView>();
				allianceViewComingSoon.transform.SetParent(allianceViewParent, false);
			}
			if (allianceView != null) {
				allianceView.gameObject.SetActive(false);
				allianceView.allianceHeaders.SetActive(false);
			}
			allianceViewComingSoon.gameObject.SetActive(true);
		}
		// Any open join dialog is closed on every load, in both branches.
		if (joinAllianceDialog != null) {
			joinAllianceDialog.Close();
		}
	}

	/// <summary>
	/// Passing false to SetParent keeps the prefab's local layout instead of its world position.
	/// </summary>
	protected void InstantiateAllianceViewIfNecessary() {
		if (allianceView == null) {
			allianceView = Instantiate(allianceViewPrefab).GetComponent<AllianceView>();
			allianceView.transform.SetParent(allianceViewParent, false);
		}
	}

	public void ShowLoadingDialog() {
		// Any earlier dialog is closed first, so that overwriting the field cannot leave a dialog
		// open that nothing can close.
		HideLoadingDialog();
		loadingDialog = DialogManager.instance.Show("Contacting Server...");
		loadingDialog.manualClose = true;
	}

	public void HideLoadingDialog() {
		if (loadingDialog != null) {
			loadingDialog.Close();
			loadingDialog = null;
		}
	}

	/// <summary>
	/// Handles both creating an alliance and editing its description, and both send the same
	/// AllianceCreate event. In edit mode the name field has no placeholder, and the current
	/// allianceDoc name is sent unchanged.
	/// </summary>
	public void AllianceCreateOrEdit(bool create) {


		string title;
		string message;
		string dialogTextInput1PlaceholderText;

		if (create) {
			title = "Create Alliance";
			dialogTextInput1PlaceholderText = "Alliance Name";
			message = "Enter an alliance name and description to create an alliance.";
		} else {
			title = "Edit Alliance Description";
			dialogTextInput1PlaceholderText = null;
			message = "Enter a new description for your alliance.";
		}

		// The callback runs when a dialog button is pressed; button2Pressed is the OK button, and
		// any other button does nothing.
		Dialog dialog = DialogManager.instance.Show(title, message, null, "OK", dialogTextInput1PlaceholderText, "Alliance Description", null, true, delegate (Dialog dialog2 ) {
				if (dialog2.button2Pressed) {
					string allianceName;
					if (create) {
						// The name is run through WordFilter only when creating; the description
						// is filtered in both modes.
						allianceName = WordFilter.instance.FilterText(dialog2.input1.text);
					} else {
						// In edit mode allianceDoc must already be loaded, or this line throws.
						allianceName = allianceDoc.allianceName;
					}
					string allianceDescription = WordFilter.instance.FilterText(dialog2.input2.text);

					// An empty name ends the flow silently, with no request and no message.
					if (allianceName != string.Empty) {
						ShowLoadingDialog();

						Dictionary<string, string> eventAttributes = new Dictionary<string, string>();
						eventAttributes["allianceName"] = allianceName;
						eventAttributes["allianceDescription"] = allianceDescription;

						GameSparksManager.instance.AllianceLogGameSparksEvent("AllianceCreate", eventAttributes, delegate (string result) {
							HideLoadingDialog();

							if (result == "success") {
								if (create) {
									Debug.Log("AllianceManager.cs successfully created alliance: " + allianceName);
									DialogManager.instance.Show("Alliance Created", "You are now the owner of " + allianceName, null, "OK");

									MetricsManager.instance.LogUserMetric("AllianceCreate", 1);

									if (joinAllianceDialog != null) {
										joinAllianceDialog.Close();
									}


								} else {
									Debug.Log("AllianceManager.cs successfully edited alliance: " + allianceName);
									DialogManager.instance.Show("Alliance Description Edited", "Nice work!", null, "OK");

									MetricsManager.instance.LogUserMetric("AllianceEdit", 1);
								}
							} else {

								if (create) {
									Debug.Log("AllianceManager.cs error creating alliance: " + allianceName + " result: " + result);
									// Every non-success result on create is reported as a
									// duplicate name, whatever the server actually returned; the
									// raw result is only logged.
									DialogManager.instance.Show("Could Not Create Alliance", "That alliance name already exists.", null, "OK");

									if (joinAllianceDialog != null) {
										joinAllianceDialog.Close();
									}
								} else {
									Debug.Log("AllianceManager.cs error editing alliance: " + allianceName + " result: " + result);
									DialogManager.instance.Show("Could Not Edit Description", null, null, "OK");
								}

							}
						});
					}
				}
			});
		// The limits are set on the dialog returned by Show, so they apply to the inputs while the
		// player is typing.
		dialog.input1.characterLimit = 25;
		dialog.input2.characterLimit = 120;
		dialog.input2.contentType = InputField.ContentType.Standard;
	}

	public void AllianceInvite() {
		Dialog dialog = DialogManager.instance.Show("Invite to Alliance", "Enter the name of the player you would like to invite.", null, "OK", "Player Name", null, null, true, delegate (Dialog dialog2 ) {
				if (dialog2.button2Pressed) {
					string playerName = dialog2.input1.text;
					// Names recognised as random usernames never reach the server. A loading
					// dialog is shown, and after a delay the player sees an "already a member"
					// message.
					bool isRandomUsername = GameData.instance.isRandomUsername(playerName);
					if (isRandomUsername) {
						ShowLoadingDialog();
						StartCoroutine(NotifyFakeUserNameErrorAfterDelay(playerName));
					} else if (playerName != string.Empty) {
						ShowLoadingDialog();
						
						Dictionary<string, string> eventAttributes = new Dictionary<string, string>();
						eventAttributes["playerName"] = playerName;
						
						GameSparksManager.instance.AllianceLogGameSparksEvent("AllianceInvite", eventAttributes, delegate (string result) {
							HideLoadingDialog();
							
							if (result == "success") {
								Debug.Log("AllianceManager.cs successfully invited player: " + playerName + " to the alliance");
								
								// The dialog title is the result string itself, which here is
								// always "success".
								DialogManager.instance.Show(result, "Successfully invited player: " + playerName + " to the alliance.", null, "OK");

								MetricsManager.instance.LogUserMetric("AllianceInvite", 1);
							} else {
								DialogManager.instance.Show("Could not invite player ", result, null, "OK");
							}
						});
					}
				}
			});
		// Alphanumeric content type limits what can be typed as the player name.
		dialog.input1.contentType = InputField.ContentType.Alphanumeric;
	}

	IEnumerator NotifyFakeUserNameErrorAfterDelay(string playerName) {
		// WaitForSeconds uses scaled time, so a zero timeScale would hold the loading dialog open.
		yield return new WaitForSeconds(1);
		HideLoadingDialog();
		DialogManager.instance.Show("Could not invite player ", playerName + " is already a member of an alliance.", null, "OK");
	}

	/// <summary>
	/// The join dialog is closed before the request, whether or not it goes out.
	/// </summary>
	public void RequestAllianceMembership(string allianceId, string allianceName) {
		if (joinAllianceDialog != null) {
			joinAllianceDialog.Close();
		}
		// Only an empty id is rejected here; a null id passes this check and is sent as it is.
		if (allianceId != string.Empty) {
			ShowLoadingDialog();

			Dictionary<string, string> eventAttributes = new Dictionary<string, string>();
			eventAttributes["allianceId"] = allianceId;

			GameSparksManager.instance.AllianceLogGameSparksEvent("AllianceRequestMembership", eventAttributes, delegate (string result) {
				HideLoadingDialog();

				if (result == "success") {
					Debug.Log("AllianceManager.cs successfully requested membership to allianceId: " + allianceId);

					DialogManager.instance.Show("Membership Requested", "Successfully requested membership to alliance: " + allianceName + ". ", null, null, "OK");

					MetricsManager.instance.LogUserMetric("AllianceRequest", 1);
				} else {
					DialogManager.instance.Show("Membership Request Failed", "Could not request membership to alliance: " + allianceName + ": " + result, null, "OK");
				}
			});
		}
	}

	/// <summary>
	/// Accepts an invite: the same close, send, report flow as a membership request, but it sends
	/// an AllianceJoin event.
	/// </summary>
	public void JoinInvitedAlliance(string allianceId) {
		if (joinAllianceDialog != null) {
			joinAllianceDialog.Close();
		}
		if (allianceId != string.Empty) {
			ShowLoadingDialog();

			Dictionary<string, string> eventAttributes = new Dictionary<string, string>();
			eventAttributes["allianceId"] = allianceId;

			GameSparksManager.instance.AllianceLogGameSparksEvent("AllianceJoin", eventAttributes, delegate (string result) {
				HideLoadingDialog();

				if (result == "success") {
					Debug.Log("AllianceManager.cs successfully joined allianceId: " + allianceId);

					DialogManager.instance.Show("Successfully Joined Alliance", "Successfully joined alliance.", null, "OK");

					MetricsManager.instance.LogUserMetric("AllianceJoin", 1);
				} else {
					DialogManager.instance.Show("Could Not Join Alliance", "There was a problem joining the alliance. " + result, null, "OK");
				}
			});
		}
	}
		
	/// <summary>
	/// Creates the join dialog on first use under dialogParent, then refills it from whatever
	/// availableAlliances and allianceInvites hold at this moment.
	/// </summary>
	protected void SetupJoinAllianceDialog() {
		if (joinAllianceDialog == null) {
			joinAllianceDialog = Instantiate(joinAllianceDialogPrefab).GetComponent<JoinAllianceDialog>();
			joinAllianceDialog.transform.SetParent(dialogParent.transform, false);
		}
		
		joinAllianceDialog.SetupDialog(availableAlliances, allianceInvites);
		joinAllianceDialog.gameObject.SetActive(true);
	}

	public void AllianceJoin() {

		SetupJoinAllianceDialog();		
	}

	public void AllianceRemoveInvite(string allianceId) {
		ShowLoadingDialog();

		Dictionary<string, string> eventAttributes = new Dictionary<string, string>();
		eventAttributes["allianceId"] = allianceId;

		// Both outcomes reopen the join dialog through SetupJoinAllianceDialog, so the player
		// returns to the invite list either way.
		GameSparksManager.instance.AllianceLogGameSparksEvent("AllianceRemoveInvite", eventAttributes, delegate (string result) {
			HideLoadingDialog();

			if (result == "success") {
				Debug.Log("AllianceManager.cs successfully removed invite to allianceId: " + allianceId);

				DialogManager.instance.Show("Successfully Removed Invite.", result, null, "OK");
				SetupJoinAllianceDialog();

				MetricsManager.instance.LogUserMetric("AllianceRemoveInvite", 1);
			} else {
				DialogManager.instance.Show("Could Not Remove Invite", "Could not remove invite to allianceId: " + allianceId + ": " + result, null, "OK");
				SetupJoinAllianceDialog();
			}
		});
	}

	public void AllianceQuit() {

		string message = "Are you sure you want to leave the alliance?";

		// The owner gets an extra warning because, as the message says, the owner leaving deletes
		// the alliance.
		if (IsOwner()) {
			message += " When the owner leaves the alliance, the alliance is deleted and no members will be able to receive rewards";
		}

		// Here "Yes" is passed in the third button slot, so button3Pressed is the confirmation.
		DialogManager.instance.Show("Leave the alliance?", message, null, "No", "Yes", true, delegate (Dialog dialog2) {
				if (dialog2.button3Pressed) {

					ShowLoadingDialog();
					
					GameSparksManager.instance.AllianceLogGameSparksEvent("AllianceQuit", null, delegate (string result) {
						HideLoadingDialog();

						if (result == "success") {
							Debug.Log("AllianceManager.cs successfully quit current alliance");
							
							DialogManager.instance.Show("Success Quitting Alliance", "Successfully quit current alliance.", null, "OK");

							MetricsManager.instance.LogUserMetric("AllianceQuit", 1);

							// After a successful quit the list of joinable alliances is requested
							// again.
							AllianceListAlliances();
						} else {
							DialogManager.instance.Show("Could Not Quit Alliance", "Could not quit alliance: " + result, null, "OK");
						}
					});
				}
			});
	}

	/// <summary>
	/// Starts the data refresh. The membership check in the callback reads allianceData as it
	/// stands when the callback runs, and only non-members go on to request the alliance list.
	/// </summary>
	public void AllianceGetMyData() {
		GameSparksManager.instance.AllianceLogGameSparksEvent("AllianceGetMyData", null, delegate (string result) {
			if (result == "success") {
				Debug.Log("AllianceManager.cs successfully retrieved data");

				if (!IsMemberOfAlliance()) {
					AllianceListAlliances();
				}
			} else {
				DialogManager.instance.Show("Could Not Retrieve Data", "Could not retrieve alliance data, please contact support. " + result, null, "OK");
			}
		});
	}

	[CommandHandler]
	public void AllianceListAlliances() {
		// Only the result is logged here; this method stores no list data.
		GameSparksManager.instance.AllianceListAlliances(delegate (string result) {
			if (result == "success") {
				Debug.Log("AllianceListAlliances.cs successfully retrieved data");
			} else {
				Debug.Log("Could not list available alliances");
			}
		});
	}

	/// <summary>
	/// Reuses one AllianceMembersDialog instance for reward collection, separate from the requests
	/// dialog built from the same prefab. allianceData must be non-null, because its
	/// lastCollectionTime is passed in.
	/// </summary>
	public void AllianceCollectReward() {
		if (allianceCollectRewardDialog == null) {
			allianceCollectRewardDialog = Instantiate(allianceMembersDialogPrefab).GetComponent<AllianceMembersDialog>();
			allianceCollectRewardDialog.transform.SetParent(dialogParent.transform, false);
			}

		allianceCollectRewardDialog.gameObject.SetActive(true);
		allianceCollectRewardDialog.SetupDialogForRewardCollection(allianceDoc, allianceData.lastCollectionTime);
	}

	/// <summary>
	/// A reward is available when the player is in an alliance, has not collected since the start
	/// of today, and at least one member with a status from INVITED to OWNER won yesterday.
	/// Example: today starts at T, lastCollectionTime is T-100 and one member won at T-3600, so
	/// this returns true; with lastCollectionTime T+50 it returns false.
	/// </summary>
	public bool IsRewardAvailable() {
		bool enableCollectRewardButton = false;

		if (IsMemberOfAlliance() && allianceDoc != null && allianceDoc.members != null) {
			bool hasWonYesterday = false;
			// The loop does not stop at the first win, but the result is the same because the flag
			// is only ever set to true.
			for (int i = 0; i < allianceDoc.members.Count; i++) {
				AllianceMember member = allianceDoc.members[i];
				if (member.memberStatus >= (int)AllianceMemberStatus.INVITED && member.memberStatus <= (int)AllianceMemberStatus.OWNER) {
					if (HasWonYesterday(member)) {
						hasWonYesterday = true;
					}
				}
			}

			if (allianceData != null && allianceData.lastCollectionTime < GameEngine.instance.UnixTimestampAtStartOfDay(0) && hasWonYesterday) {
				enableCollectRewardButton = true;
			}
		}

		return enableCollectRewardButton;
	}

	/// <summary>
	/// Only the owner can see requests. The scan stops at the first member whose status is
	/// REQUESTED.
	/// </summary>
	public bool AreRequestsPresent() {
		bool areRequestsPresent = false;

		if (IsMemberOfAlliance() && allianceDoc != null && allianceDoc.members != null && IsOwner()) {
			for (int i = 0; i < allianceDoc.members.Count; i++) {
				AllianceMember member = allianceDoc.members[i];
				if (member.memberStatus == (int)AllianceMemberStatus.REQUESTED) {
					areRequestsPresent = true;
					break;
				}			
			}
		}
		return areRequestsPresent;
	}

	public void AllianceRequests() {
		if (allianceRequestsDialog == null) {
			allianceRequestsDialog = Instantiate(allianceMembersDialogPrefab).GetComponent<AllianceMembersDialog>();
			allianceRequestsDialog.transform.SetParent(dialogParent.transform, false);
		}
		
		allianceRequestsDialog.gameObject.SetActive(true);
		// The dialog is activated before setup, so its own setup code runs on an active object.
		allianceRequestsDialog.SetupDialogForRequests(allianceDoc);
	}

	public void AcceptAllianceMembershipRequest(string playerId, string playerName) {
		// Ignored unless the id is non-empty and the local player owns the alliance; on success
		// the member's status is set to MEMBER.
		if (playerId != null && playerId != string.Empty && IsOwner()) {
			ShowLoadingDialog();
			GameSparksManager.instance.AllianceChangeMember(playerId, (int)AllianceMemberStatus.MEMBER, delegate (string result) {
				HideLoadingDialog();

				if (result == "success") {
					DialogManager.instance.Show("Successfully Accepted Player", "Successfully accepted " + playerName + " into alliance.", null, null, "OK", true, null);

					MetricsManager.instance.LogUserMetric("AllianceAcceptRequest", 1);
				} else {
					DialogManager.instance.Show("Could Not Accept Request", result, null, "OK");
				}
				// Runs after both success and failure, so the requests button and any open
				// requests dialog follow the cached allianceDoc.
				SetRequestsButtonVisibility();

			});
		}
	}
		
	[CommandHandler]
	public void AllianceUpdateWin() {
		// Non-members send nothing; members send the AllianceUpdatePlay event.
		if (IsMemberOfAlliance()) {
			GameSparksManager.instance.AllianceLogGameSparksEvent("AllianceUpdatePlay", null, delegate (string result) {
				if (result == "success") {
					Debug.Log("AllianceManager.cs AllianceUpdatePlay successfully updated data");

					MetricsManager.instance.LogUserMetric("AllianceUpdateWin", 1);
				} else {
					DialogManager.instance.Show("Could Not Update Win", "Could not update win for the alliance, please contact support. " + result, null, "OK");
				}
			});
		}
	}

	/// <summary>
	/// Only the owner can remove members. The confirmation dialog is skipped when the caller asks
	/// for no confirmation.
	/// </summary>
	public void RemoveAllianceMember(string userId, GameObject memberViewObjectToRemove, bool showConfirmationDialog, string memberName) {
		if (IsOwner()) {


			if (showConfirmationDialog) {
				// Here "Yes" is in the second button slot, so button2Pressed is the confirmation;
				// the No button and the quit dialog use other slots.
				DialogManager.instance.Show("Remove Member?", "Are you sure you want to remove " + memberName + " from the alliance?", "No", "Yes", null, true, delegate (Dialog dialog2) {
					if (dialog2.button2Pressed) {
						RemoveMember(userId, memberViewObjectToRemove);
					}
				});
			} else {
				RemoveMember(userId, memberViewObjectToRemove);
			}
		}
	}

	protected void RemoveMember(string userId, GameObject memberViewObjectToRemove) {
		ShowLoadingDialog();
		// A status of -1 is sent for removal. On success the caller's row object is destroyed
		// directly, without waiting for the member list to be rebuilt.
		GameSparksManager.instance.AllianceChangeMember(userId, -1, delegate (string result) {
			HideLoadingDialog();

			if (result == "success") {
				Debug.Log("AllianceManager.cs successful RemoveAllianceMember ");

				MetricsManager.instance.LogUserMetric("AllianceRemoveMember", 1);
				if (memberViewObjectToRemove != null) {
					Destroy(memberViewObjectToRemove);
				}
			} else {
				DialogManager.instance.Show("Could Not Remove Member", "Could not remove Alliance member, please contact support. " + result, null, "OK");
			}
		});
	}

	[CommandHandler]
	public void AllianceCheat() {
		GameSparksManager.instance.AllianceLogGameSparksEvent("AllianceCheat", null, delegate (string result) {
			if (result == "success") {
				DialogManager.instance.Show("AllianceCheat success:", result, null, "OK");
			} else {
				DialogManager.instance.Show("AllianceCheat failed:", result, null, "OK");
			}
		});
	}

	public void UpdateInvites(List<GSData> inviteList) {

		if (!alliancesEnabled) {
			return;
		}
		
		// The invite list is replaced as a whole on each call, so a null input leaves an empty
		// list rather than stale invites.
		allianceInvites = new List<AllianceDoc>();

		if (inviteList != null) {
			foreach (GSData inviteAlliance in inviteList) {
				AllianceDoc inviteDoc = new AllianceDoc();
				// JsonUtility fills a new AllianceDoc from each entry's JSON.
				inviteDoc = JsonUtility.FromJson<AllianceDoc>(inviteAlliance.JSON);

				Debug.Log("AllianceManager.cs adding invite from alliance name: " + inviteDoc.allianceName);

				allianceInvites.Add(inviteDoc);
			}
		}
	}

	public void UpdateAvailableAlliances(List<GSData> newAvailableAlliances) {

		if (!alliancesEnabled) {
			return;
		}
		
		// Replaced as a whole like the invite list; entries that parse to null are skipped.
		availableAlliances = new List<AllianceDoc>();

		if (newAvailableAlliances != null) {
			for (int i = 0; i < newAvailableAlliances.Count; i++) {
				AllianceDoc newDoc = JsonUtility.FromJson<AllianceDoc>(newAvailableAlliances[i].JSON);

                if (newDoc != null) {
				    availableAlliances.Add(newDoc);

				    Debug.Log("AllianceManager.cs UpdateAvailableAlliances allianceName: " + newDoc.allianceName + " allianceId: " + newDoc.allianceId);
                }
			}
		}
	}

	/// <summary>
	/// Rebuilds allianceDoc and every member row from scratch. The allianceView must already exist,
	/// because this method does not create it. After this call allianceDoc is never null: it holds
	/// an empty doc when the input is null.
	/// </summary>
	public void UpdateAllianceDocAndMemberView(GSData newAllianceDoc) {

		if (!alliancesEnabled) {
			return;
		}
		
		allianceDoc = new AllianceDoc();

		// Clear out the members holder
		// Children are destroyed from the last to the first. Destroy is deferred until the end of
		// the frame, so the old views stay in the holder until then.
		for (int i = allianceView.allianceMembersHolder.transform.childCount - 1; i >= 0; i--) {
			Destroy(allianceView.allianceMembersHolder.transform.GetChild(i).gameObject);
		}

		if (newAllianceDoc != null) {
			allianceDoc = JsonUtility.FromJson<AllianceDoc>(newAllianceDoc.JSON);
			Debug.Log("AllianceManager.cs numMembers in alliance is: " + allianceDoc.numMembers);

			// Members are parsed one by one from the GSData list, so that each member's win times
			// can be read directly from the GSData values.
			List<GSData> members = newAllianceDoc.GetGSDataList("members");
			
			List <AllianceMember> allianceMembers = new List <AllianceMember>();

			if (members != null) {

				foreach (GSData member in members) {

					AllianceMember newAllianceMember = new AllianceMember(); 
					newAllianceMember = JsonUtility.FromJson<AllianceMember>(member.JSON);
					// Convert.ToInt32 narrows the value to int and throws OverflowException if the
					// number is out of range.
					newAllianceMember.timeWonToday = System.Convert.ToInt32(member.GetInt("timeWonToday"));
					newAllianceMember.timeWonYesterday = System.Convert.ToInt32(member.GetInt("timeWonYesterday"));
					allianceMembers.Add(newAllianceMember);
				}

				// Sort
				allianceMembers.Sort((x, y) => {
					// The owner sorts first; everyone else is ordered by timeWonToday, latest
					// first. Example: owner at 0, A at 500, B at 900 sorts as owner, B, A. If both
					// compared members are owners, they fall back to the time comparison.
					if (x.memberStatus == (int)AllianceMemberStatus.OWNER && y.memberStatus != (int)AllianceMemberStatus.OWNER) {
						return -1;
					} else if (y.memberStatus == (int)AllianceMemberStatus.OWNER && x.memberStatus != (int)AllianceMemberStatus.OWNER) {
						return 1;
					} else {
						return y.timeWonToday.CompareTo(x.timeWonToday);
					}});
			}

			foreach (AllianceMember allianceMember in allianceMembers) {
				// Show only those with statuses 0 through 3
				if (allianceMember.memberStatus >= (int)AllianceMemberStatus.INVITED && allianceMember.memberStatus <= (int)AllianceMemberStatus.OWNER) {

					GameObject memberView = Instantiate(allianceMemberPrefab);
					memberView.transform.SetParent (allianceView.allianceMembersHolder.transform, false);

					AllianceMemberView memberViewScript = memberView.GetComponent<AllianceMemberView>();

					// The tooltip is set only when the name text carries a StaticTooltipShower
					// component.
					if (memberViewScript.memberNameText.GetComponent<StaticTooltipShower>()) {
						memberViewScript.memberNameText.GetComponent<StaticTooltipShower>().tipsString = GetRecencyString(allianceMember);
					}


					// Invited members always show "invited"; this result is used only for the
					// other statuses in the shown range.
					bool hasWonToday = HasWonToday(allianceMember);

					if (memberViewScript != null) {
						memberViewScript.memberNameText.text = allianceMember.playerName;
						memberViewScript.memberNameText.color = new Color32(233,255,255,255);
						memberViewScript.memberNameText.SetAllDirty();
						memberViewScript.playerId = allianceMember.playerId;
						memberViewScript.coinRewardStat.gameObject.SetActive(false);

						memberViewScript.dismissRequestButton.SetActive(false);

						if (allianceMember.memberStatus == (int)AllianceMemberStatus.INVITED) {
							memberViewScript.collectedText.color = new Color32(233,255,255,255);
							memberViewScript.collectedText.text = "invited";
						} else if (allianceMember.memberStatus > (int)AllianceMemberStatus.INVITED && allianceMember.memberStatus <= (int)AllianceMemberStatus.OWNER) {
							if (hasWonToday) {
								memberViewScript.collectedText.text = "yes";
								memberViewScript.collectedText.color = new Color32(125, 212, 101, 255);	// 7DD465
							} else {
								memberViewScript.collectedText.color = new Color32(108, 20, 19, 255);		// 6C1413
								memberViewScript.collectedText.text = "no";
							}
						}

						// The owner gets a remove button on every row except their own.
						if (IsOwner() && memberViewScript.playerId != allianceDoc.owner) {
							memberViewScript.removeFromAllianceButton.SetActive(true);
						} else {
							memberViewScript.removeFromAllianceButton.SetActive(false);
						}

						memberViewScript.acceptRequestButton.SetActive(false);
							
					}
				}
			}

			// Now update the allianceDoc member list with the sorted one
			allianceDoc.members = allianceMembers;

			Debug.Log("AllianceManager.cs allianceDoc.allianceName: " + allianceDoc.allianceName);
			if (allianceDoc.members != null) {
				Debug.Log("AllianceManager.cs allianceDoc.members count is: " + allianceDoc.members.Count);
			} else {
				Debug.Log("AllianceManager.cs allianceDoc.members is null.");
			}


			// The name, description and headers are shown only when the parsed doc has a non-empty
			// name.
			if (allianceDoc.allianceName != string.Empty) {
				Debug.Log("AllianceManager.cs allianceDoc is available ");
				allianceView.allianceName.gameObject.SetActive(true);
				allianceView.allianceName.text = allianceDoc.allianceName;
				allianceView.allianceDescription.gameObject.SetActive(true);
				allianceView.allianceDescription.text = allianceDoc.allianceDescription;
				allianceView.allianceHeaders.SetActive(true);

			}
		} else {
			Debug.Log("AllianceManager.cs allianceDoc is null ");
			allianceView.allianceName.gameObject.SetActive(false);
			allianceView.allianceDescription.gameObject.SetActive(false);
			allianceView.allianceHeaders.SetActive(false);
		}

		// Both calls read the new allianceDoc; owner checks also need allianceData to hold a
		// non-empty allianceId.
		SetRequestsButtonVisibility();

		AddOwnerButtonsIfNecessary();
	}
		
	public void UpdateAllianceData(GSData newAllianceData) {

		if (!alliancesEnabled) {
			return;
		}

		// Unlike the doc update, this creates the view if needed, so server data can arrive before
		// Load.
		InstantiateAllianceViewIfNecessary();

		allianceData = new AllianceData();

		if (newAllianceData != null) {

			
			allianceData = JsonUtility.FromJson<AllianceData>(newAllianceData.JSON);

			Debug.Log("AllianceManager.cs allianceData.allianceId: " + allianceData.allianceId);
			
			// The collection time comes from the allianceCollectTime value in the GSData.
			allianceData.lastCollectionTime = System.Convert.ToInt32(newAllianceData.GetInt("allianceCollectTime"));
			
			Debug.Log("AllianceManager.cs allianceData.lastCollectionTime: " + allianceData.lastCollectionTime);


			// IsRewardAvailable also reads allianceDoc, which may come from an earlier doc update
			// than this data.
			if (IsRewardAvailable()) {
				allianceView.collectRewardAllianceButton.SetActive(true);
			} else {
				allianceView.collectRewardAllianceButton.SetActive(false);
			}
			
			if (allianceData.allianceId != string.Empty) {
				allianceView.leaveAllianceButton.SetActive(true);
				allianceView.allianceHeaders.SetActive(true);
				allianceView.joinAllianceButton.SetActive(false);
			} else {
				allianceView.leaveAllianceButton.SetActive(false);
				allianceView.allianceHeaders.SetActive(false);
				allianceView.joinAllianceButton.SetActive(true);
			}

			// The no-alliance text is shown exactly when the id is empty, matching the join
			// button.
			allianceView.noAllianceText.SetActive(allianceData.allianceId == string.Empty);
		} else {
			Debug.Log("AllianceManager.cs allianceData is null ");

			allianceView.joinAllianceButton.SetActive(true);
			allianceView.leaveAllianceButton.SetActive(false);
			allianceView.allianceHeaders.SetActive(false);

			allianceView.noAllianceText.SetActive(true);

		}

		AddOwnerButtonsIfNecessary();
	}

	protected void SetRequestsButtonVisibility() {
		// When no requests remain, an open requests dialog is also closed so it cannot show stale
		// entries.
		if (AreRequestsPresent() && allianceDoc != null) {
			allianceView.allianceRequestButton.SetActive(true);
		} else {
			allianceView.allianceRequestButton.SetActive(false);
			if (allianceRequestsDialog != null) {
				if (allianceRequestsDialog.isActiveAndEnabled) {
					allianceRequestsDialog.Close();
				}
			}
		}
	}

	public bool IsOwner() {
		bool isOwner = false;
		// The player owns the alliance when both caches are present, the ids are non-empty, and
		// the logged-in user's ID equals allianceDoc.owner.
		if (allianceData != null && allianceDoc != null && allianceData.allianceId != string.Empty && allianceDoc.owner != string.Empty && MainMenuManager.instance.user.userID == allianceDoc.owner) {
			isOwner = true;
		} else {
			isOwner = false;
		}
		return isOwner;
	}

	public void AddOwnerButtonsIfNecessary() {
		if (IsOwner()) {
			// The invite button appears only below 10 members: with 9 it shows, and with 10 it is
			// hidden. The edit button shows for any owner.
			if (allianceDoc != null && allianceDoc.numMembers < 10) {
				Debug.Log("AllianceManager.cs numMembers is: " + allianceDoc.numMembers);
				allianceView.inviteAllianceButton.SetActive(true);
			} else {
				allianceView.inviteAllianceButton.SetActive(false);
			}
			allianceView.allianceEditButton.SetActive(true);
		} else {
			allianceView.inviteAllianceButton.SetActive(false);
			allianceView.allianceEditButton.SetActive(false);
		}
	}

	public string GetRecencyString(AllianceMember am) {
		int currentTime = GameEngine.instance.UnixTimestamp(true);
		int wtd = currentTime - am.timeWonToday;
		// wtd / 86400 is integer division, so the value is already whole days. Example: a gap of
		// 200000 seconds gives 2, which reads "Active Recently". A negative gap, from a future
		// timestamp, truncates toward zero and reads "Active Today".
		wtd = Mathf.FloorToInt(wtd / 86400);
		// The bands are 0 days for today, 1–2 for recently, 3–6 for this week, and 7 or more for
		// inactive.
		if (wtd < 1) {
			return am.playerName + " Active Today";
		} else if (wtd < 3) {
			return am.playerName + " Active Recently";
		} else if (wtd < 7) {
			return am.playerName + " Active This Week";
		} else {
			return am.playerName + " Inactive";
		}
	}

	public bool HasWonToday(AllianceMember am) {
		Debug.Log("AllianceManager.cs HasWonToday timeWonToday: " + am.timeWonToday + " unixtimestampatstartofday: " + GameEngine.instance.UnixTimestampAtStartOfDay(0));
		// The comparison is strict, so a win stamped exactly at the start of today does not count
		// as today.
		if (am.timeWonToday > GameEngine.instance.UnixTimestampAtStartOfDay(0)) {
			return true;
		}
		return false;
	}

	public bool HasWonYesterday(AllianceMember am) {
		int yesterdayStart = GameEngine.instance.UnixTimestampAtStartOfDay(-1);
		int todayStart = GameEngine.instance.UnixTimestampAtStartOfDay(0);
		// Yesterday is the half-open window [start of yesterday, start of today). Either stored
		// time inside it counts. Example: with the window [D, D+86400), a timeWonYesterday of D+10
		// returns true.
		if ((am.timeWonToday >= yesterdayStart && am.timeWonToday < todayStart) || (am.timeWonYesterday >= yesterdayStart && am.timeWonYesterday < todayStart)) {
			return true;
		}
		return false;
	}

	/// <summary>
	/// Must be started with StartCoroutine. It waits for the end of the current frame before
	/// logging the message.
	/// </summary>
	public IEnumerator LogErrorAfterFrame(string message) {
		yield return new WaitForEndOfFrame();
		LogError.Log(message, false);
	}
}
