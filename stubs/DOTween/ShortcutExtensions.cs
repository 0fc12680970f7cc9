// Stand-in for DOTween's shortcuts (DG.Tweening ShortcutExtensions and DOTweenModuleUI): tweens whose target is the receiver.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening {
	public static class ShortcutExtensions {
		internal static float Lerp(float a, float b, float f) { return a + (b - a) * f; }
		internal static Vector3 Lerp(Vector3 a, Vector3 b, float f) { return new Vector3(Lerp(a.x, b.x, f), Lerp(a.y, b.y, f), Lerp(a.z, b.z, f)); }
		internal static Color Lerp(Color a, Color b, float f) {
			Color c = a;
			c.r = Lerp(a.r, b.r, f);
			c.g = Lerp(a.g, b.g, f);
			c.b = Lerp(a.b, b.b, f);
			c.a = Lerp(a.a, b.a, f);
			return c;
		}

		/// <summary>
		/// snapping is ignored here and in the other move shortcuts; DOTween rounds the values to
		/// whole numbers when it is true.
		/// </summary>
		public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false) {
			return new Tweener(target, duration, () => { Vector3 start = target.position; return f => target.position = Lerp(start, endValue, f); });
		}

		public static Tweener DOMoveX(this Transform target, float endValue, float duration, bool snapping = false) {
			return new Tweener(target, duration, () => {
				float start = target.position.x;
				return f => { Vector3 p = target.position; p.x = Lerp(start, endValue, f); target.position = p; };
			});
		}

		public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false) {
			return new Tweener(target, duration, () => { Vector3 start = target.localPosition; return f => target.localPosition = Lerp(start, endValue, f); });
		}

		public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false) {
			return new Tweener(target, duration, () => {
				float start = target.localPosition.x;
				return f => { Vector3 p = target.localPosition; p.x = Lerp(start, endValue, f); target.localPosition = p; };
			});
		}

		public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false) {
			return new Tweener(target, duration, () => {
				float start = target.localPosition.y;
				return f => { Vector3 p = target.localPosition; p.y = Lerp(start, endValue, f); target.localPosition = p; };
			});
		}

		public static Tweener DOScale(this Transform target, Vector3 endValue, float duration) {
			return new Tweener(target, duration, () => { Vector3 start = target.localScale; return f => target.localScale = Lerp(start, endValue, f); });
		}

		/// <summary>
		/// vibrato and elasticity are ignored: the position goes out along punch and back once on a
		/// half sine, while DOTween vibrates about the start position.
		/// </summary>
		public static Tweener DOPunchPosition(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f, bool snapping = false) {
			return new Tweener(target, duration, () => {
				Vector3 start = target.localPosition;
				return f => target.localPosition = f >= 1f ? start : Lerp(start, new Vector3(start.x + punch.x, start.y + punch.y, start.z + punch.z), (float)Math.Sin(f * Math.PI));
			});
		}

		public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast) {
			// The rotation is never changed; the tween only runs for its duration and fires its
			// callbacks, unlike DOTween, which turns the transform.
			return new Tweener(target, duration, () => f => { });
		}

		public static int DOKill(this Component target, bool complete = false) {
			int n = 0;
			foreach (Tween t in DOTween.Live()) {
				if (ReferenceEquals(t.target, target)) {
					t.Kill(complete);
					n++;
				}
			}
			return n;
		}
	}

	public static class DOTweenModuleUI {
		public static Tweener DOFade(this CanvasGroup target, float endValue, float duration) {
			return new Tweener(target, duration, () => { float start = target.alpha; return f => target.alpha = ShortcutExtensions.Lerp(start, endValue, f); });
		}

		public static Tweener DOFade(this Image target, float endValue, float duration) {
			return new Tweener(target, duration, () => {
				float start = target.color.a;
				return f => { Color c = target.color; c.a = ShortcutExtensions.Lerp(start, endValue, f); target.color = c; };
			});
		}

		public static Tweener DOColor(this Image target, Color endValue, float duration) {
			return new Tweener(target, duration, () => { Color start = target.color; return f => target.color = ShortcutExtensions.Lerp(start, endValue, f); });
		}

		public static Tweener DOColor(this Text target, Color endValue, float duration) {
			return new Tweener(target, duration, () => { Color start = target.color; return f => target.color = ShortcutExtensions.Lerp(start, endValue, f); });
		}
	}
}
