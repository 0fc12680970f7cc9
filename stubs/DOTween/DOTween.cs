// Stand-in for DOTween (DG.Tweening): tweens and sequences run over simulated time in the PlayerLoop's "DOTween" system; values interpolate linearly.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.StandIn;

namespace DG.Tweening {
	public delegate void TweenCallback();

	public enum Ease { Linear, InOutSine, InBack }
	public enum LoopType { Restart, Yoyo }
	public enum RotateMode { Fast, LocalAxisAdd }

	public abstract class Tween {
		internal const float Eps = 1e-4f;
		internal object target;
		internal float delay, duration, elapsed;
		internal int loops = 1, born;
		internal LoopType loopType;
		internal Ease ease;
		internal bool alive = true, playing = true, sequenced;
		internal TweenCallback onComplete, onKill;

		internal Tween() { DOTween.Add(this); }

		internal abstract void Goto(float position);
		internal abstract void Reset();
		internal float FullPosition { get { return duration * loops; } }

		internal void Advance(float dt) {
			elapsed += dt;
			bool done = loops >= 0 && elapsed >= delay + FullPosition - Eps;
			if (done || elapsed >= delay) Move(done ? FullPosition : elapsed - delay);
			if (alive && done) Finish();
		}

		internal void Move(float position) {
			try {
				Goto(position);
			} catch (Exception e) {
				Debug.LogError("DOTween: tween error, killing the tween: " + e);
				Die();
			}
		}

		internal void Finish() {
			Fire(onComplete);
			Die();
		}

		internal void Die() {
			if (!alive) return;
			alive = false;
			Fire(onKill);
			Sequence sequence = this as Sequence;
			if (sequence != null) {
				foreach (Sequence.Item item in sequence.items) {
					if (item.tween != null) item.tween.Die();
				}
			}
		}

		internal static void Fire(TweenCallback callback) {
			if (callback == null) return;
			try {
				callback();
			} catch (Exception e) {
				Debug.LogError("DOTween: error in a tween callback: " + e);
			}
		}
	}

	public class Tweener : Tween {
		Func<Action<float>> setup;
		Action<float> apply;

		internal Tweener(object target, float duration, Func<Action<float>> setup) {
			this.target = target;
			this.duration = duration;
			this.setup = setup;
		}

		internal override void Goto(float position) {
			if (apply == null) apply = setup();
			float fraction = 1f;
			if (duration > 0f) {
				int loop = (int)(position / duration);
				float intoLoop = position - loop * duration;
				if (loops >= 0 && loop >= loops) {
					loop = loops - 1;
					intoLoop = duration;
				}
				fraction = intoLoop / duration;
				if (loopType == LoopType.Yoyo && (loop & 1) == 1) fraction = 1f - fraction;
			}
			apply(fraction);
		}

		internal override void Reset() {
			if (apply != null) apply(0f);
		}
	}

	public sealed class Sequence : Tween {
		internal class Item {
			public float at;
			public Tween tween;
			public TweenCallback callback;
		}

		internal List<Item> items = new List<Item>();
		List<Item> running = new List<Item>();
		int next, loop;

		internal Sequence() { }

		internal void Add(float at, Tween tween, TweenCallback callback) {
			items.Add(new Item { at = at, tween = tween, callback = callback });
			if (tween != null) duration = Math.Max(duration, at + tween.FullPosition);
		}

		internal override void Goto(float position) {
			while (true) {
				bool last = (loops >= 0 && loop >= loops - 1) || duration <= 0f;
				if (last || position < (loop + 1) * duration - Eps) {
					Run(Math.Min(position - loop * duration, duration));
					return;
				}
				Run(duration);
				if (!alive) return;
				loop++;
				next = 0;
				running.Clear();
			}
		}

		void Run(float position) {
			while (next < items.Count && items[next].at <= position + Eps) {
				Item item = items[next++];
				MoveRunning(item.at);
				if (!alive) return;
				if (item.callback != null) {
					Fire(item.callback);
				} else {
					running.Add(item);
					item.tween.Goto(0f);
				}
				if (!alive) return;
			}
			MoveRunning(position);
		}

		void MoveRunning(float position) {
			foreach (Item item in running.ToArray()) {
				float full = item.tween.FullPosition;
				bool end = position - item.at >= full - Eps;
				item.tween.Goto(end ? full : position - item.at);
				if (end) {
					running.Remove(item);
					Fire(item.tween.onComplete);
				}
				if (!alive) return;
			}
		}

		internal override void Reset() {
			for (int i = next - 1; i >= 0; i--) {
				if (items[i].tween != null) items[i].tween.Reset();
			}
			next = loop = 0;
			running.Clear();
		}
	}

	public static class DOTween {
		static List<Tween> tweens = new List<Tween>();

		static DOTween() {
			PlayerLoop.RegisterSystem("DOTween", Tick, Pending, Clear);
		}

		internal static void Add(Tween t) {
			t.born = PlayerLoop.frameCount;
			tweens.Add(t);
		}

		internal static void Remove(Tween t) { tweens.Remove(t); }

		static void Clear() {
			foreach (Tween t in tweens) t.alive = false;
			tweens.Clear();
		}

		internal static List<Tween> Live() { return tweens.FindAll(t => t.alive); }

		static bool Pending() {
			return tweens.Exists(t => t.alive && t.playing && t.loops >= 0);
		}

		static void Tick() {
			float dt = Time.deltaTime;
			int frame = PlayerLoop.frameCount;
			foreach (Tween t in tweens.ToArray()) {
				if (!t.alive || !t.playing || t.born == frame) continue;
				if (t.target is UnityEngine.Object o && o == null) {
					t.Die();
				} else {
					t.Advance(dt);
				}
			}
			tweens.RemoveAll(t => !t.alive);
		}

		public static Sequence Sequence() { return new Sequence(); }
	}

	public static class TweenSettingsExtensions {
		public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
		public static T OnKill<T>(this T t, TweenCallback action) where T : Tween { t.onKill = action; return t; }
		public static T SetDelay<T>(this T t, float delay) where T : Tween { t.delay = delay; return t; }
		/// <summary>
		/// The ease is stored but never read, so every tween in this stub moves linearly; real
		/// DOTween shapes the motion with the chosen ease curve.
		/// </summary>
		public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
		/// <summary>
		/// The overshoot argument is dropped as well; in DOTween it sets how far InBack pulls back.
		/// </summary>
		public static T SetEase<T>(this T t, Ease ease, float overshoot) where T : Tween { t.ease = ease; return t; }

		public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween {
			t.loops = loops < 0 ? -1 : Math.Max(1, loops);
			t.loopType = loopType;
			return t;
		}

		public static Sequence Append(this Sequence s, Tween t) {
			if (!s.alive || t == null || !t.alive || t.sequenced) return s;
			DOTween.Remove(t);
			t.sequenced = true;
			if (t.loops < 0) t.loops = 1;
			float at = s.duration + t.delay;
			t.delay = 0f;
			s.Add(at, t, null);
			return s;
		}

		public static Sequence AppendInterval(this Sequence s, float interval) {
			s.duration += interval;
			return s;
		}

		public static Sequence AppendCallback(this Sequence s, TweenCallback callback) {
			s.Add(s.duration, null, callback);
			return s;
		}

		public static Sequence PrependInterval(this Sequence s, float interval) {
			foreach (Sequence.Item item in s.items) item.at += interval;
			s.duration += interval;
			return s;
		}
	}

	public static class TweenExtensions {
		public static void Kill(this Tween t, bool complete = false) {
			if (t == null || !t.alive || t.sequenced) return;
			if (complete && t.loops >= 0) {
				t.Move(t.FullPosition);
				if (t.alive) t.Finish();
			} else {
				t.Die();
			}
		}

		/// <summary>
		/// includeDelay is ignored: elapsed always goes back to zero, so the delay is always played
		/// again, while DOTween skips the delay when includeDelay is false.
		/// </summary>
		public static void Rewind(this Tween t, bool includeDelay = true) {
			if (t == null || !t.alive || t.sequenced) return;
			t.elapsed = 0f;
			t.playing = false;
			t.Reset();
		}

		public static bool IsPlaying(this Tween t) { return t != null && t.alive && t.playing; }

		public static T Play<T>(this T t) where T : Tween {
			if (t != null && t.alive) t.playing = true;
			return t;
		}
	}
}
