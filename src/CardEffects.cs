/*
 * Holds a card's presentation state: whether the card back is showing, the science-cost stat
 * attached under the card, and the craft button. Adding a science stat first releases any previous
 * one, so a card has one at most, and ResetEffects releases it and hides the card back.
 */
using UnityEngine;
using DG.Tweening;

/// <summary>
/// Presentation state of a card or rival card: glows, card back, floating, science cost and craft button.
/// </summary>
public class CardEffects : MonoBehaviour {
	public static Vector3 scienceCostLargerPos = new Vector3(0f, -160f, 0f);
	public static Vector3 scienceCostLargerPosNoButton = new Vector3(0f, -130f, 0f);

	public RarityEnum rarity;
	public Stat scienceCostStat;
	public GameObject cardBack;
	public GameObject craftButton;
	/// <summary>
	/// Kept separately from cardBack, so IsCardBackImageActive answers even when no cardBack object
	/// is assigned.
	/// </summary>
	bool cardBackActive;

	public void GlowBurst(bool big = false) {
	}

	public void StartGlow(bool pulse) {
	}

	public void StopGlow(bool immediate = false) {
	}

	public void StartSelectedGlow() {
	}

	public void StopSelectedGlow() {
	}

	public void Explode() {
	}

	public void SetCardBackImageActive(bool active, string spriteKey = null, string borderSpriteKey = null) {
		cardBackActive = active;
		if (cardBack) cardBack.SetActive(active);
	}

	public bool IsCardBackImageActive() {
		return cardBackActive;
	}

	/// <summary>
	/// Only the move tween is registered with the invoker, so the invoker waits on the move; the
	/// scale runs beside it for the same duration.
	/// </summary>
	public void MoveAndScaleTo(PendingAction2 invoker, Vector3 position, Vector3 scale) {
		transform.DOScale(scale, AnimationManager2.MOVE_DURATION);
		AnimationManager2.AddTween(transform.DOMove(position, AnimationManager2.MOVE_DURATION), invoker);
	}

	public void StartFloating(float y) {
	}

	public void StopFloating() {
	}

	public void AddScienceStat(int amount, bool showButton, bool larger, bool small, Vector3 localPosition) {
		// Releasing first keeps repeated calls from stacking stats on the card.
		RemoveScienceStat();
		scienceCostStat = Stat.AddStat(transform, amount, "SCIENCE", null, null, StatSize.SIZE_CARD_SCIENCE);
		scienceCostStat.transform.localPosition = localPosition;
		SetCraftButtonActive(showButton);
	}

	public Stat GetScienceStat() {
		return scienceCostStat;
	}

	public void RemoveScienceStat() {
		if (scienceCostStat) scienceCostStat.Release();
		// Nulled after release so a second call, or a later ResetEffects, does not release the
		// same stat again.
		scienceCostStat = null;
	}

	public void SetCraftButtonActive(bool active) {
		if (craftButton) craftButton.SetActive(active);
	}

	public void RemoveCraftButton() {
		SetCraftButtonActive(false);
	}

	public void SetScienceTextColor(Color color) {
		// Each link is checked, so this does nothing when no stat is attached.
		if (scienceCostStat && scienceCostStat.counter && scienceCostStat.counter.counterText) scienceCostStat.counter.counterText.color = color;
	}

	public void ResetEffects() {
		RemoveScienceStat();
		SetCardBackImageActive(false);
	}
}
