using UnityEngine;

/// <summary>
/// Tutorial arrow pointing at a GameObject; it lives as a child of its target.
/// </summary>
public class FocusArrow : MonoBehaviour {
	public static FocusArrow ShowArrowAt(GameObject target, float delay, float offsetX, float offsetY) {
		FocusArrow arrow = new GameObject("FocusArrow").AddComponent<FocusArrow>();
		arrow.transform.SetParent(target.transform, false);
		arrow.transform.localPosition = new Vector3(offsetX, offsetY, 0f);
		return arrow;
	}

	public void Hide() {
		if (this) gameObject.SetActive(false);
	}

	public void Unhide() {
		if (this) gameObject.SetActive(true);
	}

	public void Remove() {
		if (this) Destroy(gameObject);
	}
}
