// Missing from the first commit: the collection view of the main menu, showing the cards the player owns (MainMenuManager.CardsView).
using System.Collections.Generic;
using UnityEngine;

public class CardsView : MonoBehaviour {
	public Transform cardsParent;
	public Stat scienceStat;

	List<Card> _cards = new List<Card>();

	public void Load() {
		ReleaseCards();
		List<string> cardIDs = new List<string>(GameData.instance.GetStarterCards());
		foreach (string cardID in GameData.instance.allDraftableCardIDs) {
			if (!cardIDs.Contains(cardID) && (MetagameManager.instance.allCardsUnlocked || MainMenuManager.instance.user.unlockedCards.Contains(cardID))) {
				cardIDs.Add(cardID);
			}
		}
		foreach (string cardID in cardIDs) {
			Card card = GameData.instance.CreateCard(cardID);
			card.noClick = true;
			card.transform.SetParent(cardsParent, false);
			_cards.Add(card);
			card.RefreshUI(null);
		}
	}

	public void ReleaseCards() {
		foreach (Card card in _cards) {
			card.Release();
		}
		_cards = new List<Card>();
	}
}
