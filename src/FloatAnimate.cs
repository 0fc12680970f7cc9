/*
 * Plays a rise-and-fade effect with DOTween. Animate drops the object by amount and tweens it back
 * up, while fading the CanvasGroup and/or Image from baseAlpha to alphaTo over duration. Stop
 * kills the tweens and returns alpha to baseAlpha, fading if fadeOut is set, and OnDestroy kills
 * whatever is still running.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

public class FloatAnimate : MonoBehaviour {
	public float amount;
	public float duration;
	public bool fadeOut;
	public float alphaTo;

	[HideInInspector]
	public float baseAlpha;

	private Tween _tween;

	public void Animate() {
		CanvasGroup canvasGroup = GetComponent<CanvasGroup>();
		Image image = GetComponent<Image>();

		if (amount != 0) {
			// A move still running is completed first, so the shift starts from the resting spot.
			transform.DOKill(true);
			Vector3 position = transform.localPosition;
			position.y -= amount;
			transform.localPosition = position;
			// The object ends back at its starting y, having risen by amount over duration.
			transform.DOLocalMoveY(transform.localPosition.y + amount, duration);
		}

		if (canvasGroup != null) {
			canvasGroup.alpha = baseAlpha;
			_tween = canvasGroup.DOFade(alphaTo, duration);
		}

		// When both a CanvasGroup and an Image exist, _tween keeps only the Image fade.
		if (image != null) {
			Color color = image.color;
			color.a = baseAlpha;
			image.color = color;
			_tween = image.DOFade(alphaTo, duration);
		}
	}

	private void OnDestroy() {
		if (_tween != null && _tween.IsPlaying()) {
			_tween.Kill();
		}
		_tween = null;
		transform.DOKill();
	}

	/// <summary>
	/// Does not restore the y position that Animate lowered. Killing the transform tweens leaves
	/// the object wherever the move had reached.
	/// </summary>
	public void Stop() {
		if (_tween != null) {
			_tween.Kill();
		}
		_tween = null;
		transform.DOKill();
		CanvasGroup canvasGroup = GetComponent<CanvasGroup>();
		Image image = GetComponent<Image>();

		if (canvasGroup != null) {
			canvasGroup.DOKill();
			if (fadeOut) {
				_tween = canvasGroup.DOFade(baseAlpha, duration);
			} else {
				canvasGroup.alpha = baseAlpha;
			}
		}

		if (image != null) {
			image.DOKill();
			if (fadeOut) {
				_tween = image.DOFade(baseAlpha, duration);
			} else {
				Color color = image.color;
				color.a = baseAlpha;
				image.color = color;
			}
		}
	}
}
