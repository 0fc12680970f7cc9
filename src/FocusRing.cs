using UnityEngine;

/// <summary>
/// Tutorial ring around a GameObject; it lives as a child of its target.
/// </summary>
public class FocusRing : MonoBehaviour {
	public static FocusRing FocusOn(PendingAction2 invoker, GameObject target, bool dimBackground, bool pulse) {
		FocusRing ring = new GameObject("FocusRing").AddComponent<FocusRing>();
		ring.transform.SetParent(target.transform, false);
		return ring;
	}

	public void RemoveFocus(PendingAction2 invoker) {
		if (this) Destroy(gameObject);
	}
}
