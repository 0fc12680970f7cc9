using System;
using UnityEngine;
using DG.Tweening;

/// <summary>
/// Flies a stat icon between two points. The invoker waits on a plain timed sequence (no target, so
/// killing the icon's tweens cannot cancel it), whose completion runs onComplete and releases the icon.
/// </summary>
public class FlyingIconManager : MonoBehaviour {
	public static FlyingIconManager instance;

	private FlyingIconManager() {
		instance = this;
	}

	public void FlyIcon(PendingAction2 invoker, Stat stat, Vector3 start, Vector3 end, float delay = 0f, float duration = -1f, Action onComplete = null) {
		if (duration < 0f) duration = AnimationManager2.MOVE_DURATION;
		if (stat) {
			stat.transform.position = start;
			stat.transform.DOMove(end, duration).SetDelay(delay);
		}
		Sequence arrival = DOTween.Sequence();
		arrival.AppendInterval(delay + duration);
		arrival.OnComplete(() => {
			try {
				if (onComplete != null) onComplete();
			} finally {
				if (stat) stat.Release();
			}
		});
		AnimationManager2.AddTween(arrival, invoker);
	}
}
