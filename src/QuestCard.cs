/*
 * Shows one quest slot. RefreshUI looks up the Quest for its questData through QuestManager and
 * fills in the title, description, progress, game type and reward, or shows the "no quest" text
 * when there is no data. The claim and dismiss handlers remove the quest through
 * QuestManager.RemoveQuest, which refills and saves, and then reload the parent QuestsView.
 * QuestsView assigns questData before each RefreshUI call.
 */
using UnityEngine;
using UnityEngine.UI;

public class QuestCard : MonoBehaviour
{
	public Text titleText;
	public Text descriptionText;
	public Text progressText;
	public Text gameTypeText;
	public Button claimButton;
	public Button dismissButton;
	public Text noQuestAvailableText;
	public ClaimableRewardUI rewardUI;
	[HideInInspector]
	public User.QuestData questData;
	
	/// <summary>
	/// questData may be null or hold an unknown id; both paths lead to the empty-slot branch.
	/// </summary>
	public void RefreshUI()
	{
		Quest quest = null;
		if (questData != null)
		{
			quest = QuestManager.instance.GetQuestByID(questData.questID);
		}
		
		rewardUI.Reset();
		if (quest != null)
		{
			// The recent-progress flag is read and then cleared, so the "Progress!" highlight
			// appears only on the first refresh after UpdateQuestProgress sets it.
			bool recentProgress = questData.HasRecentProgress();
			questData.SetRecentProgress(false);
			
			int questDataProgress = quest.GetProgress(questData);
			bool isComplete = quest.IsComplete(questData);
			string description = quest.GetDescription(questData);
			string title = quest.GetTitle(questData);
			string gameType = quest.GetGameType();
			
			Quest.RewardType rewardType = quest.rewardType;
			
			noQuestAvailableText.gameObject.SetActive(false);

			titleText.text = title;
			descriptionText.text = description;
			if (recentProgress)
			{
				progressText.text = "Progress! " + questDataProgress + "/" + quest.count;
				progressText.color = new Color32(0, 255, 255, 255);
			}
			else
			{
				progressText.text = questDataProgress + "/" + quest.count;
				progressText.color = new Color32(0, 14, 43, 255);
			}
			gameTypeText.text = gameType;
			
			// A completed quest swaps its progress and game-type texts for the claim button.
			claimButton.gameObject.SetActive(isComplete);
			progressText.gameObject.SetActive(!isComplete);
			gameTypeText.gameObject.SetActive(!isComplete);
			// The dismiss button is hidden first and shown again only when the user is allowed to
			// dismiss this quest.
			dismissButton.gameObject.SetActive(false);
			
			if (MainMenuManager.instance.user.CanDismissQuest(quest))
			{
				dismissButton.gameObject.SetActive(true);
			}

			// All three rival-card reward types show the rival stored on the quest data, with
			// rewardValue as the amount.
			switch (rewardType)
			{
			case Quest.RewardType.Coins:
				rewardUI.ShowCoinReward(quest.rewardValue);
				break;
			case Quest.RewardType.RivalCardsSame:
			case Quest.RewardType.RivalCardsNew:
			case Quest.RewardType.RivalCardsRandom:
				rewardUI.ShowRivalCardReward(questData.rewardRivalID, quest.rewardValue);
				break;
			}
		}
		else
		{
			noQuestAvailableText.gameObject.SetActive(true);

			titleText.text = string.Empty;
			descriptionText.text = string.Empty;
			progressText.text = string.Empty;
			gameTypeText.text = string.Empty;
			claimButton.gameObject.SetActive(false);
			dismissButton.gameObject.SetActive(false);
		}
	}
	
	public void HandleClaimButton()
	{
		// Hidden at once so the claim cannot be pressed a second time while the removal and reward
		// are in progress.
		claimButton.gameObject.SetActive(false);
		Quest quest = null;
		if (questData != null)
		{
			quest = QuestManager.instance.GetQuestByID(questData.questID);
		}
		
		if (quest == null || !quest.IsComplete(questData))
		{
			Debug.Log("Cannot claim yet");
		}
		else
		{
			// The saving dialog is passed on to GrantCurrentReward. It is closed here only when
			// RemoveQuest finds nothing to remove.
			Dialog savingDialog = DialogManager.instance.ShowSavingDialog();

			// RemoveQuest returns false when this exact questData object is no longer among the
			// user's current quests. Otherwise it runs this callback after the refill has been
			// saved.
			bool didRemove = QuestManager.instance.RemoveQuest(questData, null, delegate {
				
				MetricsManager.instance.LogUserMetric("CompleteQuest", 1, quest.id);

				rewardUI.GrantCurrentReward(savingDialog, "Quest", quest.id, "GetRivalCardFromQuest", "QuestRivalCard", "GetCardFromQuest", "QuestCard", delegate {
					// After the reward is granted, the parent view reloads after a one-second
					// pause.
					PendingAction2 pendingAction = AnimationManager2.GetNewRootAction();
					AnimationManager2.AddPause(1.0f, pendingAction);
					AnimationManager2.AddAction(delegate(PendingAction2 pa) {
						GetComponentInParent<QuestsView>().Load();
					}, pendingAction);
				});
			});
			
			if (!didRemove)
				savingDialog.Close();
		}
	}
	
	public void HandleDismissButton()
	{
		if (MainMenuManager.instance.user.CanDismissQuest(QuestManager.instance.GetQuestByID(questData.questID)))
		{
			dismissButton.gameObject.SetActive(false);
			Dialog dlg = DialogManager.instance.ShowSavingDialog();
			// Set before removal so that GetNextQuest, during the refill, treats the dismissed
			// quest as still active and does not hand it straight back. The callback clears it.
			QuestManager.instance.questThatWasJustDismissed = questData;

			// The current timestamp is stored as the dismiss time. Being non-null, it also lets
			// CheckAndRefillQuests add one main quest without waiting for the refill interval.
			bool removed = QuestManager.instance.RemoveQuest(questData, GameEngine.instance.UnixTimestamp(true), delegate {
				
				QuestManager.instance.questThatWasJustDismissed = null;
				
				MetricsManager.instance.LogUserMetric("DismissQuest", 1, questData.questID);
				
				dlg.Close();
				GetComponentInParent<QuestsView>().Load();
			});
			
			if (!removed)
				dlg.Close();
		}
		else
		{
			Debug.Log("Cannot dismiss yet");
		}
	}
}
