/*
 * Fills a dialog's two alliance lists, pending invites and available alliances, from lists of
 * alliance documents. SetupDialog clears and rebuilds both lists, making each row from the prefab
 * held by AllianceManager.instance. JoinAllianceDialogCreateAlliance passes true to that manager's
 * create-or-edit call. Close only hides the dialog, and ScrollToTop is a coroutine a caller must
 * start.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using GameSparks.Api.Requests;
using GameSparks.Api.Messages;


public class JoinAllianceDialog : MonoBehaviour
{
	public GameObject createAllianceButton;
	public GameObject allianceInviteHolder;
	public Text allianceInviteTitle;
	public GameObject allianceInviteHeaders;
	public Text noInvitesText;
	public GameObject availableAlliancesHolder;
	public Text availableAlliancesTitle;
	public GameObject availableAlliancesHeaders;
	public Text noAlliancesText;

	public void SetupDialog(List<AllianceDoc> availableAlliances, List<AllianceDoc> allianceInvites)
	{
		// Each list is cleared and rebuilt on its own, so an empty invite list does not affect the
		// available list.
		SetupAllianceDataListView(allianceInvites,allianceInviteHolder, allianceInviteTitle, allianceInviteHeaders, noInvitesText, "Pending Invites", "No pending invite requests.");
		SetupAllianceDataListView(availableAlliances, availableAlliancesHolder, availableAlliancesTitle, availableAlliancesHeaders,noAlliancesText, "Available Alliances", "All alliances are currently full, please create one.");
	}

	public void JoinAllianceDialogCreateAlliance()
	{
		AllianceManager.instance.AllianceCreateOrEdit(true);
	}

	protected void SetupAllianceDataListView(List<AllianceDoc> allianceDocList, GameObject allianceDataParent, 
		Text titleText, GameObject headers,Text emptyText, string titleString, string emptyAllianceString)
	{
		titleText.gameObject.SetActive (true);

		// Counting down keeps each GetChild index valid. Destroy takes effect at the end of the
		// frame, so old rows still exist while new ones are added.
		for (int i = allianceDataParent.transform.childCount - 1; i >=0 ; i--) 
		{
			GameObject.Destroy(allianceDataParent.transform.GetChild(i).gameObject);
		}

		// A null list is handled like an empty one. The method returns before the title text is
		// set, so any earlier title stays.
		if (allianceDocList == null) 
		{
			emptyText.gameObject.SetActive(true);
			emptyText.text = emptyAllianceString;
			headers.gameObject.SetActive (false);
			return;
		}

		if(allianceDocList.Count == 0)	
		{
			emptyText.gameObject.SetActive(true);
			emptyText.text = emptyAllianceString;
			headers.gameObject.SetActive (false);
			return;
		}
		else
		{
			emptyText.gameObject.SetActive(false);
		}

		
		for(int i = 0; i < allianceDocList.Count; i++)
		{

			GameObject allianceDataViewItem = GameObject.Instantiate(AllianceManager.instance.allianceDocViewPrefab);
			AllianceDocViewItem allianceDocViewItem = allianceDataViewItem.GetComponent<AllianceDocViewItem>();
			allianceDocViewItem.allianceName.text = allianceDocList[i].allianceName;
			allianceDocViewItem.allianceId = allianceDocList[i].allianceId;
			allianceDocViewItem.allianceDescription.text = allianceDocList[i].allianceDescription;
			allianceDocViewItem.allianceNumMembers.gameObject.SetActive(true);
			allianceDocViewItem.allianceNumMembers.text = allianceDocList[i].numMembers.ToString();

			// Only the invites call passes this title, so invite rows get "join" and rows in the
			// available list get "request".
			if(titleString == "Pending Invites")
			{
				allianceDocViewItem.SetItemFunction("join");
			}
			else
			{
				allianceDocViewItem.SetItemFunction("request");
			}

			// Passing false keeps the prefab's local layout under the holder instead of its world
			// position.
			allianceDataViewItem.transform.SetParent(allianceDataParent.transform, false);
		}

		titleText.text = titleString;
		headers.SetActive (true);
	}

	public void Close()
	{
		this.gameObject.SetActive (false);
	}

	public IEnumerator ScrollToTop(ScrollRect scroll)
	{
		// The position is set after the current frame ends. A verticalNormalizedPosition of 1 is
		// the top of the content.
		yield return new WaitForEndOfFrame ();

		scroll.verticalNormalizedPosition = 1f;
	}


}
