using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Remembers which cards an ability highlights and holds the queue for the focus pause.
/// </summary>
public class FocusManager : MonoBehaviour {
	public static FocusManager instance;

	public Card focusedCard;
	public List<Card> secondaryCards = new List<Card>();

	private FocusManager() {
		instance = this;
	}

	public void FocusCards(PendingAction2 invoker, Card primary, List<Card> secondary, float pauseDelay, bool pauseBetween = false) {
		AnimationManager2.AddAction((PendingAction2 tempInvoker) => {
			focusedCard = primary;
			secondaryCards = secondary != null ? new List<Card>(secondary) : new List<Card>();
			AnimationManager2.AddPause(pauseDelay, tempInvoker);
		}, invoker);
	}

	public void ClearCardFocus(PendingAction2 invoker) {
		focusedCard = null;
		secondaryCards = new List<Card>();
	}
}
