using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The phase icon IconInText embeds for a ".pX." code.
/// </summary>
public class CardPhaseIndicator : MonoBehaviour, IEmbeddableInText {
	public PhaseEnum phase;
	public Text phaseText;

	public void RefreshUI() {
		if (!phaseText) phaseText = GetComponentInChildren<Text>(true);
		if (phaseText) phaseText.text = DeckManager.PhaseEnumToString(phase);
	}

	public GameObject GetGameObject() {
		return gameObject;
	}
}
