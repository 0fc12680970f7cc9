// Stand-in for Unity's player loop: frames over simulated time, lifecycle messages, coroutines, deferred Destroy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine.StandIn {
	public static class PlayerLoop {
		public const float FixedStep = 0.05f;
		public static int frameCount { get { return Engine.frameCount; } }
		public static void Step() { Engine.Step(); }
		// A coroutine waiting past the cap (the music's next track) does not hold the run.
		public static float RunUntilSettled(float maxSeconds = 60f) {
			double start = Engine.time;
			while (Engine.PendingBefore(start + maxSeconds) && Engine.time - start < maxSeconds - 1e-6) Engine.Step();
			return (float)(Engine.time - start);
		}
		public static void RunFor(float seconds) {
			int n = (int)Math.Ceiling(seconds / FixedStep - 1e-4);
			for (int i = 0; i < n; i++) Engine.Step();
		}
		public static void RegisterSystem(string name, Action tick, Func<bool> pending, Action reset) { Engine.RegisterSystem(name, tick, pending, reset); }
		public static void Reset() { Engine.Reset(); }
		public static void PressKey(KeyCode key) { Input.pressed.Add(key); }
		public static IEnumerable<GameObject> AllGameObjects { get { return Engine.gameObjects.ToArray(); } }
	}

	public static class Prefabs {
		static readonly Dictionary<string, GameObject> byName = new Dictionary<string, GameObject>();
		public static GameObject Create(string name, Func<GameObject> factory) {
			GameObject prefab = new GameObject(name, true);
			prefab.factory = factory;
			Register(name, prefab);
			return prefab;
		}
		public static void Register(string name, GameObject prefab) { byName[name] = prefab; }
		public static GameObject Find(string name) {
			GameObject p;
			return byName.TryGetValue(name, out p) ? p : null;
		}
		internal static void Clear() { byName.Clear(); }
	}

	internal static class Engine {
		enum Phase { Idle, Start, Update, Coroutines, Systems, EndOfFrame, Destroy }
		class SystemEntry { public string name; public Action tick; public Func<bool> pending; public Action reset; }
		class DestroyEntry { public Object obj; public double at; }
		class Messages { public MethodInfo awake, start, update, onEnable, onDisable, onDestroy; }

		internal static readonly List<GameObject> gameObjects = new List<GameObject>();
		static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<DestroyEntry> destroys = new List<DestroyEntry>();
		static readonly List<SystemEntry> systems = new List<SystemEntry>();
		static readonly Dictionary<Type, Messages> messageCache = new Dictionary<Type, Messages>();
		internal static int frameCount;
		internal static double time;
		static Phase phase = Phase.Idle;

		internal static void Step() {
			frameCount++;
			// Simulated time is tied to the frame count (frame 3 gives 0.15 seconds), unlike
			// Unity, where Time.time follows the real clock.
			time = frameCount * (double)PlayerLoop.FixedStep;
			Input.BeginFrame();
			phase = Phase.Start;
			foreach (MonoBehaviour mb in behaviours.ToArray()) {
				if (mb.started || mb.destroyed || !mb.awoken || !mb.enabledFlag || !mb.go.activeInHierarchy) continue;
				mb.started = true;
				Send(mb, GetMessages(mb.GetType()).start);
			}
			phase = Phase.Update;
			foreach (MonoBehaviour mb in behaviours.ToArray()) {
				MethodInfo m = GetMessages(mb.GetType()).update;
				if (m == null || !mb.started || mb.destroyed || !mb.enabledFlag || !mb.go.activeInHierarchy) continue;
				Send(mb, m);
			}
			phase = Phase.Coroutines;
			foreach (Coroutine co in coroutines.ToArray()) {
				if (co.done) continue;
				switch (co.wait) {
				case Coroutine.Wait.NextFrame: if (frameCount >= co.waitFrame) Resume(co); break;
				case Coroutine.Wait.Time: if (frameCount >= co.waitFrame && time >= co.waitUntil - 1e-6) Resume(co); break;
				case Coroutine.Wait.Routine: if (co.waitRoutine.done) Resume(co); break;
				case Coroutine.Wait.Async: co.waitAsync.Block(); if (co.waitAsync.Done) Resume(co); break;
				}
			}
			phase = Phase.Systems;
			foreach (SystemEntry s in systems.ToArray()) {
				try { s.tick(); } catch (Exception e) { Debug.LogException(e); }
			}
			phase = Phase.EndOfFrame;
			foreach (Coroutine co in coroutines.ToArray()) {
				if (!co.done && co.wait == Coroutine.Wait.EndOfFrame && frameCount >= co.waitFrame) Resume(co);
			}
			phase = Phase.Destroy;
			ProcessDestroys();
			coroutines.RemoveAll(c => c.done);
			Input.EndFrame();
			phase = Phase.Idle;
		}

		internal static bool PendingBefore(double end) {
			if (destroys.Count > 0) return true;
			foreach (Coroutine co in coroutines) if (!co.done && !OwnerDead(co) && !(co.wait == Coroutine.Wait.Time && co.waitUntil > end)) return true;
			foreach (MonoBehaviour mb in behaviours) if (!mb.started && !mb.destroyed && mb.awoken && mb.enabledFlag && mb.go.activeInHierarchy) return true;
			foreach (SystemEntry s in systems) {
				try { if (s.pending()) return true; } catch (Exception e) { Debug.LogException(e); }
			}
			return false;
		}

		internal static void RegisterSystem(string name, Action tick, Func<bool> pending, Action reset) {
			SystemEntry entry = systems.Find(s => s.name == name);
			if (entry == null) { entry = new SystemEntry { name = name }; systems.Add(entry); }
			entry.tick = tick ?? (() => { });
			entry.pending = pending ?? (() => false);
			entry.reset = reset ?? (() => { });
		}

		internal static void Reset() {
			foreach (GameObject go in gameObjects) {
				go.destroyed = true;
				foreach (Component c in go.components) c.destroyed = true;
			}
			gameObjects.Clear();
			behaviours.Clear();
			foreach (Coroutine co in coroutines) co.done = true;
			coroutines.Clear();
			destroys.Clear();
			Prefabs.Clear();
			frameCount = 0;
			time = 0;
			phase = Phase.Idle;
			Input.Clear();
			Application.RemoveGameHandlers();
			Random.InitState(0);
			Time.maximumDeltaTime = 1f / 3f;
			foreach (SystemEntry s in systems.ToArray()) {
				try { s.reset(); } catch (Exception e) { Debug.LogException(e); }
			}
		}

		static Messages GetMessages(Type t) {
			Messages messages;
			if (messageCache.TryGetValue(t, out messages)) return messages;
			messages = new Messages {
				awake = FindMessage(t, "Awake"), start = FindMessage(t, "Start"), update = FindMessage(t, "Update"),
				onEnable = FindMessage(t, "OnEnable"), onDisable = FindMessage(t, "OnDisable"), onDestroy = FindMessage(t, "OnDestroy")
			};
			messageCache[t] = messages;
			return messages;
		}
		static MethodInfo FindMessage(Type t, string name) {
			const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
			for (; t != null && t != typeof(MonoBehaviour); t = t.BaseType) {
				MethodInfo m = t.GetMethod(name, flags, null, Type.EmptyTypes, null);
				if (m != null && !m.IsGenericMethodDefinition) return m;
			}
			return null;
		}
		internal static MethodInfo FindMethod(Type t, string name) {
			const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
			for (; t != null; t = t.BaseType) {
				MethodInfo m = t.GetMethod(name, flags, null, Type.EmptyTypes, null);
				if (m != null) return m;
			}
			return null;
		}
		static void Send(MonoBehaviour mb, MethodInfo m) {
			if (m == null) return;
			try {
				object result = m.Invoke(mb, null);
				if (result is IEnumerator e && m.Name == "Start") StartCoroutine(mb, e);
			} catch (TargetInvocationException e) {
				Debug.LogException(e.InnerException ?? e);
			} catch (Exception e) {
				Debug.LogException(e);
			}
		}

		internal static void Register(GameObject go) { gameObjects.Add(go); }

		internal static Component AddComponent(GameObject go, Type type) {
			if (Object.IsNull(go)) throw new MissingReferenceException("AddComponent on a destroyed GameObject");
			if (type == typeof(Transform) || type == typeof(RectTransform)) return go.transform;
			foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true)) {
				if (go.GetComponent(rc.m_Type0) == null) AddComponent(go, rc.m_Type0);
			}
			Component c = Construct(go, type);
			if (c is MonoBehaviour mb && go.activeInHierarchy) Wake(mb);
			return c;
		}
		static Component Construct(GameObject go, Type type) {
			Component c;
			try {
				c = (Component)Activator.CreateInstance(type, true);
			} catch (TargetInvocationException e) when (e.InnerException != null) {
				ExceptionDispatchInfo.Capture(e.InnerException).Throw();
				throw;
			}
			c.go = go;
			go.components.Add(c);
			if (c is MonoBehaviour mb) behaviours.Add(mb);
			return c;
		}
		static void Wake(MonoBehaviour mb) {
			if (!mb.awoken) {
				mb.awoken = true;
				Send(mb, GetMessages(mb.GetType()).awake);
			}
			if (!mb.destroyed && !mb.onEnableCalled && mb.enabledFlag && mb.go.activeInHierarchy) {
				mb.onEnableCalled = true;
				Send(mb, GetMessages(mb.GetType()).onEnable);
			}
		}

		internal static void ActivityChanged(GameObject go, bool wasActive) {
			if (go == null || go.destroyed) return;
			bool now = go.activeInHierarchy;
			if (now == wasActive) return;
			if (now) Activate(go); else Deactivate(go);
		}
		static void Activate(GameObject go) {
			if (!go.activeInHierarchy) return;
			foreach (Component c in go.components.ToArray()) {
				if (!go.activeInHierarchy) return;
				if (c is MonoBehaviour mb && !mb.destroyed) Wake(mb);
			}
			foreach (Transform child in go.transform.children.ToArray()) Activate(child.go);
		}
		static void Deactivate(GameObject go) {
			DisableTree(go);
			KillDeadCoroutines();
		}
		static void DisableTree(GameObject go) {
			foreach (Component c in go.components.ToArray()) {
				if (c is MonoBehaviour mb && mb.onEnableCalled && !mb.destroyed) {
					mb.onEnableCalled = false;
					Send(mb, GetMessages(mb.GetType()).onDisable);
				}
			}
			foreach (Transform child in go.transform.children.ToArray()) DisableTree(child.go);
		}
		internal static void EnabledChanged(Behaviour b) {
			if (!(b is MonoBehaviour mb) || mb.destroyed || mb.go == null || !mb.awoken || !mb.go.activeInHierarchy) return;
			if (mb.enabledFlag && !mb.onEnableCalled) {
				mb.onEnableCalled = true;
				Send(mb, GetMessages(mb.GetType()).onEnable);
			} else if (!mb.enabledFlag && mb.onEnableCalled) {
				mb.onEnableCalled = false;
				Send(mb, GetMessages(mb.GetType()).onDisable);
			}
		}

		internal static void QueueDestroy(Object obj, float t) {
			if (Object.IsNull(obj)) return;
			if (obj is Transform) { Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead."); return; }
			if (obj is GameObject g && g.inert) { Debug.LogError("Destroying assets is not permitted to avoid data loss."); return; }
			destroys.Add(new DestroyEntry { obj = obj, at = time + Math.Max(0f, t) });
		}
		static void ProcessDestroys() {
			for (int pass = 0; pass < 100; pass++) {
				List<DestroyEntry> due = destroys.FindAll(d => Object.IsNull(d.obj) || d.at <= time + 1e-6);
				if (due.Count == 0) return;
				foreach (DestroyEntry d in due) destroys.Remove(d);
				foreach (DestroyEntry d in due) DestroyNow(d.obj);
			}
		}
		internal static void DestroyNow(Object obj) {
			if (Object.IsNull(obj)) return;
			if (obj is GameObject go) DestroyGameObject(go);
			else if (obj is Component c) DestroyComponent(c);
			else obj.destroyed = true;
		}
		static void DestroyGameObject(GameObject go) {
			if (go.dying) return;
			bool wasActive = go.activeInHierarchy;
			SetDying(go, true);
			if (wasActive) DisableTree(go);
			DestroyNode(go);
			Transform t = go.transform;
			if (t.parentT != null) t.parentT.children.Remove(t);
			t.parentT = null;
			KillDeadCoroutines();
		}
		internal static void SetDying(GameObject go, bool dying) {
			go.dying = dying;
			foreach (Transform child in go.transform.children) SetDying(child.go, dying);
		}
		static void DestroyNode(GameObject go) {
			foreach (Component c in go.components.ToArray()) {
				if (c is MonoBehaviour mb && mb.awoken && !mb.destroyed) Send(mb, GetMessages(mb.GetType()).onDestroy);
			}
			foreach (Transform child in go.transform.children.ToArray()) {
				if (child.parentT == go.transform && child.go.dying) DestroyNode(child.go);
			}
			foreach (Component c in go.components) {
				c.destroyed = true;
				if (c is MonoBehaviour mb) behaviours.Remove(mb);
			}
			go.destroyed = true;
			gameObjects.Remove(go);
		}
		static void DestroyComponent(Component c) {
			if (c is MonoBehaviour mb) {
				if (mb.onEnableCalled) {
					mb.onEnableCalled = false;
					Send(mb, GetMessages(mb.GetType()).onDisable);
				}
				if (mb.awoken) Send(mb, GetMessages(mb.GetType()).onDestroy);
				behaviours.Remove(mb);
			}
			c.destroyed = true;
			if (c.go != null) c.go.components.Remove(c);
			KillDeadCoroutines();
		}

		internal static Object Instantiate(Object original) {
			if (Object.IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			if (original is GameObject g) return InstantiateGameObject(g);
			if (original is Component c) {
				GameObject copy = InstantiateGameObject(c.go);
				return copy.GetComponent(c.GetType());
			}
			// Other objects get a shallow MemberwiseClone of every field, unlike Unity, which
			// copies only the serialized fields and gives non-serialized fields their default
			// values.
			MethodInfo clone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
			Object o = (Object)clone.Invoke(original, null);
			o.name = original.name + "(Clone)";
			return o;
		}
		static GameObject InstantiateGameObject(GameObject original) {
			// A prefab with a factory is rebuilt by calling that factory, unlike Unity, which
			// clones the original's object tree and serialized fields.
			if (original.factory != null) {
				GameObject made = original.factory();
				if (made == null) throw new InvalidOperationException("Prefab factory for '" + original.name + "' returned null");
				made.name = original.name + "(Clone)";
				return made;
			}
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
			GameObject root = CloneTree(original, null, map, pairs);
			foreach (KeyValuePair<Component, Component> p in pairs) Serialization.CopyFields(p.Key, p.Value, map);
			root.name = original.name + "(Clone)";
			if (original.activeSelfFlag) root.SetActive(true);
			return root;
		}
		static GameObject CloneTree(GameObject src, Transform parent, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> pairs) {
			GameObject copy = new GameObject(src.name);
			copy.activeSelfFlag = parent != null && src.activeSelfFlag;
			Transform srcTransform = src.transform, copyTransform = copy.transform;
			// Only localPosition, localScale and sizeDelta are copied to the clone, unlike Unity,
			// which also copies the local rotation and the other RectTransform settings.
			copyTransform.localPosition = srcTransform.localPosition;
			copyTransform.localScale = srcTransform.localScale;
			((RectTransform)copyTransform).sizeDelta = ((RectTransform)srcTransform).sizeDelta;
			if (parent != null) { copyTransform.parentT = parent; parent.children.Add(copyTransform); }
			map[src] = copy;
			map[srcTransform] = copyTransform;
			foreach (Component srcComponent in src.components) {
				if (srcComponent is Transform || srcComponent.destroyed) continue;
				Component copyComponent = Construct(copy, srcComponent.GetType());
				if (srcComponent is Behaviour srcBehaviour) ((Behaviour)copyComponent).enabledFlag = srcBehaviour.enabledFlag;
				map[srcComponent] = copyComponent;
				pairs.Add(new KeyValuePair<Component, Component>(srcComponent, copyComponent));
			}
			foreach (Transform child in srcTransform.children) CloneTree(child.go, copyTransform, map, pairs);
			return copy;
		}

		static bool OwnerDead(Coroutine co) {
			MonoBehaviour o = co.owner;
			if (o == null) return false;
			if (o.destroyed) return true;
			return o.go != null && !o.go.activeInHierarchy;
		}
		internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator routine) {
			if (routine == null) throw new NullReferenceException("routine is null");
			if (mb.destroyed || (mb.go != null && !mb.go.activeInHierarchy)) {
				Debug.LogError("Coroutine couldn't be started because the the game object '" + mb.name + "' is inactive!");
				return null;
			}
			Coroutine co = new Coroutine();
			co.owner = mb;
			co.routines.Push(routine);
			coroutines.Add(co);
			Advance(co);
			return co;
		}
		internal static void StopCoroutine(Coroutine co) {
			if (co == null) return;
			co.done = true;
		}
		static void KillDeadCoroutines() {
			foreach (Coroutine co in coroutines) if (!co.done && OwnerDead(co)) co.done = true;
		}
		static void Resume(Coroutine co) {
			co.wait = Coroutine.Wait.None;
			co.waitRoutine = null;
			co.waitAsync = null;
			Advance(co);
		}
		static void Advance(Coroutine co) {
			while (true) {
				if (co.done) return;
				if (OwnerDead(co)) { co.done = true; return; }
				IEnumerator top = co.routines.Peek();
				bool moved;
				try {
					moved = top.MoveNext();
				} catch (Exception e) {
					Debug.LogException(e);
					co.done = true;
					return;
				}
				if (co.done) return;
				if (!moved) {
					co.routines.Pop();
					if (co.routines.Count > 0) continue;
					co.done = true;
					foreach (Coroutine waiting in coroutines.ToArray()) {
						if (!waiting.done && waiting.wait == Coroutine.Wait.Routine && waiting.waitRoutine == co) Resume(waiting);
					}
					return;
				}
				object yielded = top.Current;
				if (yielded is IEnumerator inner) { co.routines.Push(inner); continue; }
				if (yielded is Coroutine other) {
					if (other.done) continue;
					co.wait = Coroutine.Wait.Routine;
					co.waitRoutine = other;
					return;
				}
				if (yielded is WaitForEndOfFrame) {
					co.wait = Coroutine.Wait.EndOfFrame;
					co.waitFrame = phase != Phase.Idle && phase < Phase.EndOfFrame ? frameCount : frameCount + 1;
					return;
				}
				if (yielded is WaitForSeconds ws && ws.seconds > 0) {
					co.wait = Coroutine.Wait.Time;
					co.waitFrame = frameCount + 1;
					co.waitUntil = time + ws.seconds;
					return;
				}
				if (yielded is IAsyncWait aw) {
					co.wait = Coroutine.Wait.Async;
					co.waitAsync = aw;
					return;
				}
				co.wait = Coroutine.Wait.NextFrame;
				co.waitFrame = frameCount + 1;
				return;
			}
		}
	}
}
