// Stand-in for the touch-gesture plug-in GameTouchHandler uses: no touch screen; the host injects gestures.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class TouchGesture {
	[Serializable]
	public class GestureSettings {
	}

	static readonly List<TouchGesture> live = new List<TouchGesture>();

	public readonly GestureSettings settings;
	readonly MonoBehaviour owner;
	public event Action<float> onSwipe; // angle in degrees, counter-clockwise from right: 0 right, 90 up, 180 left, 270 down
	public event Action onTap;
	public event Action onLongTap;

	static TouchGesture() {
		UnityEngine.StandIn.PlayerLoop.RegisterSystem("TouchGesture", () => { }, () => false, live.Clear);
	}

	// Live until Stop() or until its owner is destroyed; gestures reach it while the owner is active and enabled.
	public TouchGesture(GestureSettings settings, MonoBehaviour owner) {
		this.settings = settings;
		this.owner = owner;
		live.Add(this);
	}

	public void Stop() {
		live.Remove(this);
	}

	public static void Swipe(Vector2 direction) {
		float angle = (float)(Math.Atan2(direction.y, direction.x) * 180 / Math.PI);
		Raise(g => g.onSwipe?.Invoke(angle < 0 ? angle + 360 : angle));
	}

	public static void Tap() => Raise(g => g.onTap?.Invoke());

	public static void LongTap() => Raise(g => g.onLongTap?.Invoke());

	static void Raise(Action<TouchGesture> raise) {
		live.RemoveAll(g => g.owner is object && g.owner == null);
		foreach (TouchGesture g in live.ToList())
			if (g.owner == null || g.owner.isActiveAndEnabled) raise(g);
	}
}
