/*
 * Builds the rivals screen from user.rivalID: one filter button per rival, the rival's card, its
 * pinned cards, markers for slots not yet unlocked, and the cards that could replace a pin.
 * Choosing a rival sets user.rivalID and rebuilds the screen through Load. Clicking a pinned card
 * and then another card swaps the pin, saves the rival data and rebuilds the screen.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The rivals view of the main menu: the rivals to choose from, the chosen rival's card, its
/// guaranteed (pinned) cards, its locked slots, and the cards that can be pinned instead.
/// </summary>
public class RivalsView : MonoBehaviour {
	public GameObject filterButtonPrefab;
	public Transform filterButtonsParent;
	public Transform rivalCardParent;
	public Transform pinnedCardsParent;
	public Transform cardsParent;
	public GameObject lockedSlotPrefab;
	public Transform lockedSlotsParent;
	public GameObject lockedRivalCardHolder;
	public Stat scienceStat;

	GameObject _rivalCard;
	List<Card> _pinnedCards = new List<Card>();
	List<Card> _cards = new List<Card>();
	List<LockedRivalSlot> _lockedSlots = new List<LockedRivalSlot>();
	string _selectedCardID;

	public void Load() {
		// The buttons depend only on the rival list, so they are made on the first load only.
		if (filterButtonsParent.childCount == 0) {
			foreach (Rival rival in GameData.instance.rivals) {
				FilterButton filterButton = Instantiate(filterButtonPrefab).GetComponent<FilterButton>();
				filterButton.Init(rival, rival.rivalName, null, null, HandleRivalButtonClick);
				filterButton.transform.SetParent(filterButtonsParent, false);
			}
		}
		if (_rivalCard != null) {
			Destroy(_rivalCard);
		}
		_rivalCard = MetagameManager.instance.CreateRivalCard(MainMenuManager.instance.user.rivalID, rivalCardParent);
		// Any pinned card selected for the old rival is forgotten.
		_selectedCardID = null;
		UpdatePinnedCards();
	}

	public void HandleRivalButtonClick(object selected) {
		MainMenuManager.instance.user.rivalID = ((Rival)selected).rivalID;
		Load();
	}

	public void UpdatePinnedCards() {
		ReleaseCards();
		User user = MainMenuManager.instance.user;
		string rivalID = user.rivalID;
		List<string> pinnedCardIDs = user.GetPinnedCardsForRival(rivalID, true);
		foreach (string cardID in pinnedCardIDs) {
			_pinnedCards.Add(AddCard(cardID, pinnedCardsParent));
		}
		// Markers are made once, one for each entry in xpPerRivalLevel, and are kept afterwards;
		// later calls only show or hide them.
		while (_lockedSlots.Count < MetagameManager.xpPerRivalLevel.Count) {
			LockedRivalSlot slot = Instantiate(lockedSlotPrefab).GetComponent<LockedRivalSlot>();
			slot.transform.SetParent(lockedSlotsParent, false);
			_lockedSlots.Add(slot);
		}
		for (int i = 0; i < _lockedSlots.Count; i++) {
			// If there are three markers and one slot is unlocked, markers 1 and 2 are shown and
			// each is set up with its own slot index.
			bool locked = i >= user.GetSlotsUnlockedForRival(rivalID);
			_lockedSlots[i].gameObject.SetActive(locked);
			if (locked) {
				_lockedSlots[i].SetupLockedSlot(rivalID, i);
			}
		}
		// The owned cards that could take a guaranteed card's place.
		if (pinnedCardIDs.Count == 0) {
			return;
		}
		foreach (string cardID in GameData.instance.allDraftableCardIDs) {
			// Starter cards count as owned, and every draftable card qualifies when
			// allCardsUnlocked is set.
			if (!pinnedCardIDs.Contains(cardID) && (GameData.instance.GetCardRarity(cardID) == RarityEnum.RARITY_STARTER_CARD || user.unlockedCards.Contains(cardID) || MetagameManager.instance.allCardsUnlocked)) {
				_cards.Add(AddCard(cardID, cardsParent));
			}
		}
	}

	Card AddCard(string cardID, Transform parent) {
		Card card = GameData.instance.CreateCard(cardID);
		card.transform.SetParent(parent, false);
		card.RefreshUI(null);
		return card;
	}

	// A click on a guaranteed card picks its slot; a click on one of the other cards then pins that card in the slot.
	public void HandleCardClick(Card card) {
		if (_pinnedCards.Contains(card)) {
			_selectedCardID = card.cardID;
			foreach (Card pinned in _pinnedCards) {
				if (pinned == card) pinned.GetComponent<CardEffects>().StartSelectedGlow();
				else pinned.GetComponent<CardEffects>().StopSelectedGlow();
			}
			return;
		}
		User user = MainMenuManager.instance.user;
		string rivalID = user.rivalID;
		// The slot is the selected card's position in the user's pinned list. It is -1 when
		// nothing is selected or the selected card is not in that list.
		int index = _selectedCardID == null ? -1 : user.GetPinnedCardsForRival(rivalID, false).IndexOf(_selectedCardID);
		// A card that the slot's rule rejects is ignored, and the selection stays.
		if (index == -1 || !GameData.instance.GetRivalByID(rivalID).slots[index].IsCardEligible(card.cardID)) {
			return;
		}
		user.RemovePinnedCard(rivalID, _selectedCardID);
		user.PinRivalCard(rivalID, card.cardID, index);
		// After the user's pins change, the rival data is sent to GameSparks, and the view is then
		// rebuilt with no selection.
		GameSparksManager.instance.SetRivalData(rivalID, user.GetRivalData(rivalID), 0);
		_selectedCardID = null;
		UpdatePinnedCards();
	}

	/// <summary>
	/// The lists are replaced after release so that the next rebuild starts empty.
	/// </summary>
	public void ReleaseCards() {
		foreach (Card card in _pinnedCards) {
			card.Release();
		}
		foreach (Card card in _cards) {
			card.Release();
		}
		_pinnedCards = new List<Card>();
		_cards = new List<Card>();
	}
}
