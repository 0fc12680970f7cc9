// Stand-in for the touch-gesture plug-in: only the types GameTouchHandler declares; touch input stays off in games.
using System;

public class TouchGesture {
	[Serializable]
	public class GestureSettings {
	}
}
