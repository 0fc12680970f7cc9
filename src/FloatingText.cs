/*
 * Shows a pooled text label at a world position, raises it 50 units over the floating-text
 * duration, and hands it back to the pool when the move completes.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

/// <summary>
/// A pooled line of text that rises at a world position and releases itself.
/// </summary>
public class FloatingText : MonoBehaviour, IPooledObject {
	public Text text;

	public static void Show(Vector3 position, string message, ColorEnum color = ColorEnum.None) {
		FloatingText floatingText = (FloatingText)ObjectPoolManager.instance.GetObject(PoolType.FLOATING_TEXT);
		// Detaches the label from any earlier parent so the position set next is in world space.
		floatingText.transform.SetParent(null, false);
		floatingText.transform.position = position;
		if (!floatingText.text) floatingText.text = floatingText.GetComponentInChildren<Text>(true);
		if (floatingText.text) {
			floatingText.text.text = message;
			floatingText.text.color = color == ColorEnum.None ? Color.white : ColorEnumHelper.ColorEnumToColor(color);
		}
		floatingText.transform.DOMove(position + new Vector3(0f, 50f, 0f), AnimationManager2.FLOATING_TEXT_DURATION).OnComplete(floatingText.Release);
	}

	public void Release() {
		// Without a pool manager, the object is destroyed instead.
		if (ObjectPoolManager.instance) ObjectPoolManager.instance.ReleaseObject(PoolType.FLOATING_TEXT, this);
		else Destroy(gameObject);
	}

	public void OnGetFromPool() {
	}

	public void OnReleaseToPool() {
		// Kills a still-running rise so a reused label is not moved by its old tween.
		transform.DOKill();
	}

	public GameObject GetGameObject() {
		return gameObject;
	}
}
