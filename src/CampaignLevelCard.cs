/*
 * Shows one campaign level in the menu and handles its buttons. campaignLevel is hidden from the
 * Inspector and must be assigned before RefreshUI. RefreshUI reads the user's stored progress for
 * the level's campaign to set the title, rule text, button states and reward preview.
 * HandlePlayButton starts the game, first showing the loadout dialog when pinning is allowed.
 * HandleClaimButton asks the server to claim the reward, grants it, and after a one-second pause
 * reloads the campaigns view.
 */
using UnityEngine;
using UnityEngine.UI;

public class CampaignLevelCard : MonoBehaviour
{
	[HideInInspector]
	public CampaignLevel campaignLevel;
	public Text titleText;
	public Button playButton;
	public Button claimButton;
	public Text specialRuleText;
	public ClaimableRewardUI rewardUI;

	public void RefreshUI()
	{
		Campaign campaign = campaignLevel.campaign;
		User.OwnedCampaignData ownedCampaignData = MainMenuManager.instance.user.GetOwnedCampaignDataByID(campaign.campaignID);
		bool isPlayable = campaignLevel.IsPlayable(ownedCampaignData);
		bool isClaimable = campaignLevel.IsClaimable(ownedCampaignData);
		bool isClaimed = campaignLevel.HasAlreadyClaimed(ownedCampaignData);
		
		titleText.text = campaignLevel.difficultyLabel + " Level";
		
		// Special rule text
		if (campaignLevel.ruleText != null && campaignLevel.ruleText != string.Empty)
		{
			specialRuleText.text = campaignLevel.ruleText;
			// Both branches run Init, so the icon markup is processed again even after the text is
			// cleared.
			specialRuleText.GetComponent<IconInText>().Init(GetComponentInParent<Canvas>());
		}
		else
		{
			specialRuleText.text = string.Empty;
			specialRuleText.GetComponent<IconInText>().Init(GetComponentInParent<Canvas>());
		}

		playButton.interactable = isPlayable;
		// The unlock hint is left off for playable levels and for level 0.
		playButton.GetComponent<StaticTooltipShower>().tipsString = (isPlayable || campaignLevel.levelIndex == 0) ? string.Empty : "Beat previous level to unlock";
		claimButton.gameObject.SetActive(isClaimable);

		rewardUI.Reset();
		// The reward preview shows only until the reward has been claimed.
		if (!isClaimed)
		{
			switch (campaignLevel.rewardType)
			{
				case CampaignLevel.RewardType.RivalCard:
					rewardUI.ShowRivalCardReward(campaignLevel.rewardID, campaignLevel.rewardValue);
					break;
				case CampaignLevel.RewardType.Card:
					rewardUI.ShowCardReward(campaignLevel.rewardID);
					break;
			}
		}
	}

	public void HandlePlayButton()
	{
		if (campaignLevel.humanCanPinCards)
		{
			// The game starts only from the dialog's callback.
			DialogManager.instance.ShowLoadoutDialog(delegate()
			{
				MainMenuManager.instance.CampaignGame(campaignLevel);
			});
		}
		else
		{
			MainMenuManager.instance.CampaignGame(campaignLevel);
		}
	}

	public void HandleClaimButton()
	{
		// Hiding the button at once stops it from being pressed again while the request is
		// pending. After a failure it stays hidden until the next RefreshUI.
		claimButton.gameObject.SetActive(false);

		Campaign campaign = campaignLevel.campaign;

		Dialog savingDialog = DialogManager.instance.ShowSavingDialog();

		GameSparksManager.instance.ClaimCampaignReward(campaign.campaignID, campaignLevel.levelIndex, delegate(bool success) {
			// A claim the server did not record grants nothing.
			if (!success) {
				savingDialog.Close();
				return;
			}

			rewardUI.GrantCurrentReward(savingDialog, "Campaign", campaignLevel.levelID, "GetRivalCardFromCampaign", "CampaignRivalCard", "GetCardFromCampaign", "CampaignCard", delegate() {
				PendingAction2 act = AnimationManager2.GetNewRootAction();
				// The campaigns view is reloaded only after this one-second pause.
				AnimationManager2.AddPause(1.0f, act);
				AnimationManager2.AddAction((tempInvoker) => {
					// Refresh UI
					MainMenuManager.instance.campaignsView.GetComponent<CampaignsView>().Load();
				}, act);
			});
		});
	}

}
