// Missing from the first commit: the rivals view of the main menu, showing the chosen rival, its guaranteed cards and its locked slots (MainMenuManager.RivalsView, LockedRivalSlot.cs).
using System.Collections.Generic;
using UnityEngine;

public class RivalsView : MonoBehaviour {
	public Transform rivalCardParent;
	public Transform pinnedCardsParent;
	public GameObject lockedSlotPrefab;
	public Transform lockedSlotsParent;
	public GameObject lockedRivalCardHolder;
	public Stat scienceStat;

	GameObject _rivalCard;
	List<Card> _pinnedCards = new List<Card>();
	List<LockedRivalSlot> _lockedSlots = new List<LockedRivalSlot>();

	public void Load() {
		if (_rivalCard != null) {
			Destroy(_rivalCard);
		}
		_rivalCard = MetagameManager.instance.CreateRivalCard(MainMenuManager.instance.user.rivalID, rivalCardParent);
		UpdatePinnedCards();
	}

	public void UpdatePinnedCards() {
		ReleaseCards();
		string rivalID = MainMenuManager.instance.user.rivalID;
		foreach (string cardID in MainMenuManager.instance.user.GetPinnedCardsForRival(rivalID, true)) {
			Card card = GameData.instance.CreateCard(cardID);
			card.noClick = true;
			card.transform.SetParent(pinnedCardsParent, false);
			_pinnedCards.Add(card);
			card.RefreshUI(null);
		}
		while (_lockedSlots.Count < MetagameManager.xpPerRivalLevel.Count) {
			LockedRivalSlot slot = Instantiate(lockedSlotPrefab).GetComponent<LockedRivalSlot>();
			slot.transform.SetParent(lockedSlotsParent, false);
			_lockedSlots.Add(slot);
		}
		for (int i = 0; i < _lockedSlots.Count; i++) {
			bool locked = i >= MainMenuManager.instance.user.GetSlotsUnlockedForRival(rivalID);
			_lockedSlots[i].gameObject.SetActive(locked);
			if (locked) {
				_lockedSlots[i].SetupLockedSlot(rivalID, i);
			}
		}
	}

	public void ReleaseCards() {
		foreach (Card card in _pinnedCards) {
			card.Release();
		}
		_pinnedCards = new List<Card>();
	}
}
