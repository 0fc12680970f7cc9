// Stand-in for UnityEngine.Transform and RectTransform: an ordered hierarchy, positions without rotation.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine {
	public class Transform : Component, IEnumerable {
		internal Transform parentT;
		internal readonly List<Transform> children = new List<Transform>();
		Vector3 _localPosition;
		Vector3 _localScale = Vector3.one;

		internal Transform() { }

		public Transform parent { get { return parentT; } set { SetParent(value, true); } }
		public int childCount { get { return children.Count; } }
		public Transform GetChild(int index) { return children[index]; }
		/// <summary>
		/// Gives 0 for any object without a parent in this stub; in Unity a root object's index is
		/// its place among the scene's root objects.
		/// </summary>
		public int GetSiblingIndex() { return parentT == null ? 0 : parentT.children.IndexOf(this); }
		public void SetSiblingIndex(int index) {
			if (parentT == null) return;
			List<Transform> list = parentT.children;
			list.Remove(this);
			list.Insert(Math.Max(0, Math.Min(index, list.Count)), this);
		}
		public IEnumerator GetEnumerator() { return new List<Transform>(children).GetEnumerator(); }

		public void SetParent(Transform parent) { SetParent(parent, true); }
		public void SetParent(Transform parent, bool worldPositionStays) {
			if (parent != null && parent.destroyed) parent = null;
			for (Transform t = parent; t != null; t = t.parentT) if (t == this) return;
			Vector3 world = position;
			bool wasActive = go.activeInHierarchy;
			if (parentT != null) parentT.children.Remove(this);
			parentT = parent;
			if (parent != null) parent.children.Add(this);
			bool dying = parent != null && parent.go.dying;
			if (go.dying != dying) Engine.SetDying(go, dying);
			if (worldPositionStays) position = world;
			Engine.ActivityChanged(go, wasActive);
		}

		public Vector3 localPosition { get { return _localPosition; } set { _localPosition = value; } }
		public Vector3 localScale { get { return _localScale; } set { _localScale = value; } }
		public Vector3 lossyScale { get { return parentT == null ? _localScale : Vector3.Scale(parentT.lossyScale, _localScale); } }
		public Vector3 position {
			get { return parentT == null ? _localPosition : parentT.TransformPoint(_localPosition); }
			set { _localPosition = parentT == null ? value : parentT.InverseTransformPoint(value); }
		}
		public Vector3 TransformPoint(Vector3 p) { return position + Vector3.Scale(lossyScale, p); }
		public Vector3 InverseTransformPoint(Vector3 p) {
			Vector3 s = lossyScale, d = p - position;
			return new Vector3(s.x == 0 ? 0 : d.x / s.x, s.y == 0 ? 0 : d.y / s.y, s.z == 0 ? 0 : d.z / s.z);
		}

		// The object itself is always searched, as newer Unity does; inactive children are skipped.
		internal T FindInChildren<T>(bool includeInactive, bool self = true) {
			if (!self && !includeInactive && !go.activeInHierarchy) return default(T);
			foreach (Component c in go.components) if (!c.destroyed && c is T t) return t;
			foreach (Transform child in children) {
				T found = child.FindInChildren<T>(includeInactive, false);
				if (found != null) return found;
			}
			return default(T);
		}
		internal T[] FindAllInChildren<T>(bool includeInactive) {
			List<T> list = new List<T>();
			CollectInChildren(list, includeInactive);
			return list.ToArray();
		}
		void CollectInChildren<T>(List<T> list, bool includeInactive) {
			if (!includeInactive && !go.activeInHierarchy) return;
			foreach (Component c in go.components) if (!c.destroyed && c is T t) list.Add(t);
			foreach (Transform child in children) child.CollectInChildren(list, includeInactive);
		}
		internal T FindInParent<T>() {
			for (Transform t = this; t != null; t = t.parentT) {
				if (!t.go.activeInHierarchy) continue;
				foreach (Component c in t.go.components) if (!c.destroyed && c is T found) return found;
			}
			return default(T);
		}
	}

	public sealed class RectTransform : Transform {
		public Vector2 sizeDelta { get; set; }
	}
}
