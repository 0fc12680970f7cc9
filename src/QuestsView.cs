/*
 * Refills the user's quests, then shows them in a fixed grid of maxQuests cards. The cards are
 * created on the first Load and reused after. Slot i shows the user's i-th current quest, and any
 * slot beyond the list gets null data, which makes the card show its no-quest text. The current
 * state key is stored in a static field on each load.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class QuestsView : MonoBehaviour
{
	public GameObject questCardPrefab;
	public GridLayoutGroup questsGrid;
	
	private List<QuestCard> questCards = new List<QuestCard>();
	
	public static string lastSeenQuestsStateKey = string.Empty;
	
	public void Load()
	{
		QuestManager.instance.CheckAndRefillQuests(null, null, null);
		lastSeenQuestsStateKey = QuestManager.instance.GetCurrentStateKey();
		
		if (questCards.Count == 0)
		{
			for (int index = 0; index < MetagameManager.maxQuests; ++index)
			{
				QuestCard questCard = Instantiate(questCardPrefab).GetComponent<QuestCard>();
				questCard.transform.SetParent(questsGrid.transform, false);
				questCards.Add(questCard);
			}
		}
		
		int questCardIndex = 0;
		for (; questCardIndex < MetagameManager.maxQuests; ++questCardIndex)
		{
			QuestCard questCard = questCards[questCardIndex];
			if (questCardIndex < MainMenuManager.instance.user.currentQuests.Count)
			{
				questCard.questData = MainMenuManager.instance.user.currentQuests[questCardIndex];
				questCard.RefreshUI();
			}
			else
			{
				questCard.questData = null;
				questCard.RefreshUI();
			}
		}
	}
}
