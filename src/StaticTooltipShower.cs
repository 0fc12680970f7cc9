using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Shows a fixed tip while the pointer is over its object.
/// </summary>
public class StaticTooltipShower : MonoBehaviour, ITooltipShower {
	public string tipsString;

	public void OnPointerEnter(PointerEventData eventData) {
		if (!string.IsNullOrEmpty(tipsString)) {
			StaticToolTipText.shownTip = tipsString;
		}
	}

	public void OnPointerExit(PointerEventData eventData) {
		if (StaticToolTipText.shownTip == tipsString) {
			StaticToolTipText.shownTip = null;
		}
	}

	void OnDisable() {
		OnPointerExit(null);
	}

	public GameObject GetGameObject() {
		return gameObject;
	}
}
