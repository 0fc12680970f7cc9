/*
 * Drives an alliance dialog that lists members in one of two modes: pending join requests, or
 * reward collection for members who have joined. Each setup call first clears the rows from the
 * previous call. It then instantiates one row per matching member from the manager's prefab and
 * toggles that row's buttons and labels. In reward mode the collect button turns on only when the
 * manager reports membership, the last collection is earlier than UnixTimestampAtStartOfDay(0),
 * and at least one listed member won yesterday. CollectReward asks the server for the reward,
 * works out the amount from the change in coins, and closes the dialog.
 */
using UnityEngine;
using UnityEngine.UI;
using GameSparks.Core;
using GameSparks.Api.Requests;
using SimpleJSON;

public class AllianceMembersDialog : MonoBehaviour {

    public GameObject allianceMembersHolder;
    public Text allianceTitle;
    public GameObject allianceHeaders;
    public GameObject collectRewardButton;
    public Text rewardStatusText;
    public Text wonYesterdayText;
    public Text rewardHeaderText;


	/// <summary>
	/// Removes every row under the holder, walking from the last index down. Destroy is deferred to
	/// the end of the frame, so the old rows briefly sit beside the new rows a setup call adds.
	/// </summary>
	protected void DestroyPreviousChildren()
	{
		for( int i = allianceMembersHolder.transform.childCount-1; i >= 0; --i )
		{
			GameObject.Destroy( allianceMembersHolder.transform.GetChild(i).gameObject );
		}
	}


    /// <summary>
    /// Shows only members whose status equals Requesting. On a null document or null member list it
    /// shows a message and returns early, leaving collectRewardButton and rewardHeaderText as an
    /// earlier call left them. An empty list still takes the normal path and shows no rows.
    /// </summary>
    public void SetupDialogForRequests(AllianceDoc allianceDoc)
    {
		DestroyPreviousChildren();

        if (allianceDoc == null || allianceDoc.members == null)
        {
            allianceTitle.text = "Not currently invited to an alliance";
            allianceHeaders.gameObject.SetActive(false);
            rewardStatusText.gameObject.SetActive(true);
            rewardStatusText.text = "You need to be part of an alliance to view requests.";
            return;
        }

        // Both modes share one dialog, so reward-only controls must be hidden here.
        collectRewardButton.SetActive(false);
        rewardHeaderText.gameObject.SetActive(false);
        
        allianceTitle.text = "Alliance Requests";
        
        var members = allianceDoc.members;

        for(int i = 0; i < members.Count; i++)
        {
            var member = members[i];
            if(member.memberStatus == (int)AllianceMember.Status.Requesting)
            {
                var memberObject = GameObject.Instantiate(AllianceManager.instance.allianceMemberPrefab);
                memberObject.transform.SetParent(allianceMembersHolder.transform, false);
                var memberInfo = memberObject.GetComponent < AllianceMemberView >();
                if(memberInfo != null)
                {
                    memberInfo.memberNameText.text = member.playerName;
                    // Colours are set in each mode because the same prefab serves both, and a
                    // previous mode's colour would otherwise carry over.
                    memberInfo.memberNameText.color = Color.black;
                    memberInfo.memberNameText.SetAllDirty();
                    memberInfo.playerId = member.playerId;
                    memberInfo.removeFromAllianceButton.SetActive(true);
                    memberInfo.acceptRequestButton.SetActive(true);
                    memberInfo.collectedText.gameObject.SetActive(false);
                    memberInfo.coinRewardStat.gameObject.SetActive(false);
                    memberInfo.dismissRequestButton.SetActive(true);
                    memberInfo.removeFromAllianceButton.SetActive(false);
                }
            }
        }

        // Clears text that reward mode may have set; SetAllDirty makes the Text rebuild its
        // graphic.
        wonYesterdayText.text = string.Empty;
        wonYesterdayText.SetAllDirty();
        rewardStatusText.gameObject.SetActive(false);
    }

    /// <summary>
    /// Unlike the requests mode, an empty member list is treated the same as having no alliance.
    /// </summary>
    public void SetupDialogForRewardCollection(AllianceDoc allianceDoc, int lastCollectionTime)
    {
        allianceTitle.gameObject.SetActive(true);
        var members = allianceDoc != null ? allianceDoc.members : null;

        DestroyPreviousChildren();

        if (allianceDoc == null || members == null || members.Count == 0)
        {
            allianceTitle.text = "Not currently invited to an alliance";
            allianceHeaders.gameObject.SetActive(false);
            collectRewardButton.SetActive(false);
            rewardStatusText.gameObject.SetActive(true);
            rewardStatusText.text = "You need to be part of an alliance to collect rewards.";
    
            return;
        }

        rewardHeaderText.gameObject.SetActive(true);
        bool canCollectReward = false;

        for (int i = 0; i < members.Count; i++)
        {
            var member = members[i];
            // Keeps statuses from InviteAccepted through Admin inclusive, which depends on the
            // numeric order of the Status enum.
            if (member.memberStatus >= (int)AllianceMember.Status.InviteAccepted &&
                member.memberStatus <= (int)AllianceMember.Status.Admin)
            {
                var memberObject = GameObject.Instantiate(AllianceManager.instance.allianceMemberPrefab);
                memberObject.transform.SetParent(allianceMembersHolder.transform, false);
                var memberInfo = memberObject.GetComponent<AllianceMemberView>();
                // Queried for every listed member, even when the row has no AllianceMemberView.
                bool won = AllianceManager.instance.HasWonYesterday(member);
                if(memberInfo != null)
                {
                    memberInfo.memberNameText.text = member.playerName;
                    memberInfo.memberNameText.color = new Color32(1,27,61,255);
                    memberInfo.memberNameText.SetAllDirty();
                    memberInfo.playerId = member.playerId;
                    memberInfo.dismissRequestButton.SetActive(false);
                    memberInfo.removeFromAllianceButton.SetActive(false);
                    // Invited rows show "invited". Statuses above Invited up to Admin show Yes or
                    // No depending on the win check.
                    if(member.memberStatus == (int)AllianceMember.Status.Invited)
                    {
                        memberInfo.collectedText.color = new Color32(1,27,61,255);
                        memberInfo.collectedText.text = "invited";
                    }
                    else if(member.memberStatus > (int)AllianceMember.Status.Invited &&
                    member.memberStatus <= (int)AllianceMember.Status.Admin)
                    {
                        if(won)
                        {
                            memberInfo.coinRewardStat.gameObject.SetActive(true);
                            memberInfo.coinRewardStat.Set(null,(int)AllianceRewardType.COINS);
                            memberInfo.collectedText.text = "Yes";
                            memberInfo.collectedText.color = new Color32(125,212,101,255);
                            // One winner among the listed members is enough to allow collection.
                            canCollectReward = true;
                        }
                        else
                        {
                            memberInfo.collectedText.color = new Color32(108,20,19,255);
                            memberInfo.collectedText.text = "No";
                            memberInfo.coinRewardStat.gameObject.SetActive(false);
                        }
                    }
                    memberInfo.removeFromAllianceButton.SetActive(false);
                    memberInfo.acceptRequestButton.SetActive(false);
                }
            }
        }

        // Membership comes from the manager's own state, not from the document passed in.
        if (AllianceManager.instance.IsMemberOfAlliance())
        {
            // For example, with a start-of-day value of 1000, a lastCollectionTime of 999 lets the
            // player collect, while 1000 or more shows the come-back-tomorrow message.
            if (lastCollectionTime < GameEngine.instance.UnixTimestampAtStartOfDay(0))
            {
                Debug.Log("AllianceCollectReward Dialog lastCollection time: "+ lastCollectionTime + 
                    " unixtsstartofday: "+ GameEngine.instance.UnixTimestampAtStartOfDay(0));
                if (canCollectReward)
                {
                    collectRewardButton.SetActive(true);
                    rewardStatusText.gameObject.SetActive(false);
                }
                else
                {
                    collectRewardButton.SetActive(false);
                    rewardStatusText.gameObject.SetActive(true);
                    rewardStatusText.text = "No one won yesterday, try again tomorrow.";
                }
            }
            else
            {
                rewardStatusText.gameObject.SetActive(true);
                collectRewardButton.SetActive(false);
                rewardStatusText.text = "Come back tomorrow to collect your reward.";
            }
        }
        else
        {
            collectRewardButton.SetActive(false);
            rewardStatusText.gameObject.SetActive(true);
            rewardStatusText.text = "You need to be part of an alliance to collect rewards.";
        }

        allianceTitle.text = "Collect Alliance Reward";
        allianceHeaders.SetActive(true);
    }

    /// <summary>
    /// Reads the coin total before the request and subtracts it from the total inside the callback.
    /// For example, 500 before and 750 after gives 250 coins.
    /// </summary>
    public void CollectReward()
    {
        AllianceManager.instance.ShowLoadingDialog();
        int previousCoins = MainMenuManager.instance.user.coins;
        GameSparksManager.instance.AllianceCollectReward((result) =>
        {
            int coinsAwarded = MainMenuManager.instance.user.coins - previousCoins;
            AllianceManager.instance.HideLoadingDialog();
            // Only the exact string "success" counts as success. Any other string is shown to the
            // player as the error text. If the coin total has not changed by the time the callback
            // runs, a success shows no message and logs no metric.
            if (result == "success")
            {
                if (coinsAwarded > 0)
                {
                    DialogManager.instance.Show("Reward Collected",
                        "You have received " + coinsAwarded + " coins. Come back tomorrow to collect your alliance reward again.", null, "OK", null, true, null);

                    MetricsManager.instance.LogUserMetric("AddCoins", coinsAwarded,
                            "Alliances", "RewardCollected");
                }
            }
            else
            {
                DialogManager.instance.Show("Could not collect reward.",
                    result, null, "OK", null, true, null);
            }
            // Closes the dialog on success and on failure alike, after any message dialog has been
            // shown.
            Close();
        });

    }

    /// <summary>
    /// Only deactivates the object, so the dialog and its rows remain until the next setup call
    /// clears them.
    /// </summary>
    public void Close()
    {
        gameObject.SetActive(false);
    }

    
}
