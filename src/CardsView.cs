/*
 * Builds the collection grid in three passes over card IDs: starter cards, then owned draftable
 * cards, then the remaining locked ones. Each locked card shows its rarity's science cost, and its
 * craft button appears only when the user has that much science. A click goes through a confirm
 * dialog to the server craft call, after which the whole view is rebuilt from scratch.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The collection view of the main menu: the cards the player owns, then the locked ones, which can
/// be crafted for science.
/// </summary>
public class CardsView : MonoBehaviour {
	public Transform cardsParent;
	public Stat scienceStat;

	/// <summary>
	/// Pooled cards this view created; ReleaseCards hands them back.
	/// </summary>
	List<Card> _cards = new List<Card>();

	public void Load() {
		// Reloading, for example after crafting, would otherwise leave the previous cards in the
		// grid.
		ReleaseCards();
		List<string> cardIDs = new List<string>(GameData.instance.GetStarterCards());
		foreach (string cardID in GameData.instance.allDraftableCardIDs) {
			// Starters are already listed, so this adds owned non-starters. With starters A and B
			// and draftable A, B, C, D where only D is unlocked, the order becomes A, B, D, C.
			if (!cardIDs.Contains(cardID) && IsOwned(cardID)) {
				cardIDs.Add(cardID);
			}
		}
		foreach (string cardID in GameData.instance.allDraftableCardIDs) {
			if (!cardIDs.Contains(cardID)) {
				cardIDs.Add(cardID);
			}
		}
		foreach (string cardID in cardIDs) {
			Card card = GameData.instance.CreateCard(cardID);
			card.transform.SetParent(cardsParent, false);
			_cards.Add(card);
			card.RefreshUI(null);
			// A locked card shows its crafting cost; a click on it offers to craft it.
			card.noClick = IsOwned(cardID);
			if (!card.noClick) {
				card.GetComponent<CardEffects>().AddScienceStat(CraftCost(card), MainMenuManager.instance.user.science >= CraftCost(card), false, true, CardEffects.scienceCostLargerPosNoButton);
			}
		}
	}

	bool IsOwned(string cardID) {
		// A card is owned if it is a starter, if all cards are unlocked, or if it is in the user's
		// unlocked list.
		return GameData.instance.GetCardRarity(cardID) == RarityEnum.RARITY_STARTER_CARD || MetagameManager.instance.allCardsUnlocked || MainMenuManager.instance.user.unlockedCards.Contains(cardID);
	}

	int CraftCost(Card card) {
		return MetagameManager.instance.scienceCostPerRarity[card.rarity];
	}

	public void HandleCardClick(Card card) {
		string cardID = card.cardID;
		int cost = CraftCost(card);
		// Checked before any confirm dialog, so a user who cannot pay only sees the cost.
		if (MainMenuManager.instance.user.science < cost) {
			DialogManager.instance.Show("Not enough science", "Crafting " + card.cardName + " costs " + cost + " science.", "Okay", null, null, false, null);
			return;
		}
		DialogManager.instance.Show("Craft Card", "Spend " + cost + " science to unlock " + card.cardName + "?", "Craft", null, null, true, (dialog) => {
			if (!dialog.button1Pressed) {
				return;
			}
			Dialog savingDialog = DialogManager.instance.ShowSavingDialog();
			GameSparksManager.instance.CraftCard(cost, cardID, (success) => {
				savingDialog.Close();
				// Runs whatever success reports, so the view is redrawn from the user's current
				// data either way.
				Load();
			});
		});
	}

	public void ReleaseCards() {
		foreach (Card card in _cards) {
			card.Release();
		}
		_cards = new List<Card>();
	}
}
