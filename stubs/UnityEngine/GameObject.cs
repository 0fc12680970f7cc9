// Stand-in for UnityEngine.GameObject: components, activity, Find.
using System;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine {
	public sealed class GameObject : Object {
		internal readonly List<Component> components = new List<Component>();
		internal bool activeSelfFlag = true;
		internal bool dying;
		internal bool inert;
		internal Func<GameObject> factory;
		readonly RectTransform _transform;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, false) { }
		public GameObject(string name, params Type[] components) : this(name, false) {
			foreach (Type t in components) AddComponent(t);
		}
		internal GameObject(string name, bool inert) {
			this.name = name;
			this.inert = inert;
			// Every object gets a RectTransform in this stub, where Unity gives a plain object a
			// Transform.
			_transform = new RectTransform();
			_transform.gameObject = this;
			components.Add(_transform);
			if (!inert) Engine.Register(this);
		}

		public Transform transform { get { return _transform; } }
		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return activeSelfFlag; } }
		public bool activeInHierarchy {
			get {
				if (destroyed || dying || !activeSelfFlag || inert) return false;
				Transform p = _transform.parentT;
				return p == null || p.gameObject.activeInHierarchy;
			}
		}
		internal bool IsInert {
			get {
				for (Transform t = _transform; t != null; t = t.parentT) if (t.gameObject.inert) return true;
				return false;
			}
		}

		public void SetActive(bool value) {
			// On a destroyed object this does nothing, where Unity throws a
			// MissingReferenceException.
			if (activeSelfFlag == value || destroyed) return;
			bool wasActive = activeInHierarchy;
			activeSelfFlag = value;
			Engine.ActivityChanged(this, wasActive);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type type) { return Engine.AddComponent(this, type); }

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
		public Component GetComponent(Type type) {
			foreach (Component c in components) if (!c.destroyed && type.IsInstanceOfType(c)) return c;
			return null;
		}
		public T[] GetComponents<T>() {
			List<T> list = new List<T>();
			foreach (Component c in components) if (!c.destroyed && c is T t) list.Add(t);
			return list.ToArray();
		}
		public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
		public T GetComponentInChildren<T>(bool includeInactive) { return _transform.GetComponentInChildren<T>(includeInactive); }
		public T[] GetComponentsInChildren<T>() { return _transform.GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return _transform.GetComponentsInChildren<T>(includeInactive); }
		public T GetComponentInParent<T>() { return _transform.GetComponentInParent<T>(); }

		/// <summary>
		/// Matches the whole name only; Unity's Find also takes a slash-separated path through the
		/// hierarchy.
		/// </summary>
		public static GameObject Find(string name) {
			foreach (GameObject go in PlayerLoop.AllGameObjects) if (go.name == name && go.activeInHierarchy) return go;
			return null;
		}
	}
}
