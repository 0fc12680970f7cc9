using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds the queue for the focus pause on the cards an ability highlights.
/// </summary>
public class FocusManager : MonoBehaviour {
	public static FocusManager instance;

	private FocusManager() {
		instance = this;
	}

	public void FocusCards(PendingAction2 invoker, Card primary, List<Card> secondary, float pauseDelay, bool pauseBetween = false) {
		AnimationManager2.AddAction((PendingAction2 tempInvoker) => AnimationManager2.AddPause(pauseDelay, tempInvoker), invoker);
	}

	public void ClearCardFocus(PendingAction2 invoker) {
	}
}
