// Stand-in for UnityEngine assets, plain components and attributes: no sound, particles or rendering.
using System;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine {
	public class TextAsset : Object {
		readonly string _text;
		public TextAsset() : this("") { }
		public TextAsset(string text) { _text = text ?? ""; }
		public string text { get { return _text; } }
		public override string ToString() { return _text; }
	}

	public sealed class Sprite : Object { }

	public sealed class AudioClip : Object {
		public float length { get; set; }
	}

	public sealed class AudioSource : Behaviour {
		double playingUntil = -1;
		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public bool isPlaying { get { return Engine.time < playingUntil - 1e-6; } }
		public void Play() { playingUntil = clip == null ? -1 : Engine.time + clip.length; }
		public void Stop() { playingUntil = -1; }
		/// <summary>
		/// PlayOneShot plays nothing in this stub, unlike Unity, which plays the clip once at
		/// volumeScale.
		/// </summary>
		public void PlayOneShot(AudioClip clip, float volumeScale) { }
	}

	public sealed class ParticleSystem : Component {
		public struct EmissionModule {
			internal ParticleSystem system;
			public float rate { get { return system == null ? 0 : system.emissionRate; } set { if (system != null) system.emissionRate = value; } }
		}
		float emissionRate = 10f;
		double playingUntil = -1;
		/// <summary>
		/// Fixed at one second in this stub; in Unity the duration comes from the system's own
		/// settings.
		/// </summary>
		public float duration { get { return 1f; } }
		/// <summary>
		/// Always zero in this stub, unlike Unity, which gives the count of live particles.
		/// </summary>
		public int particleCount { get { return 0; } }
		public bool isPlaying { get { return Engine.time < playingUntil - 1e-6; } }
		public EmissionModule emission { get { return new EmissionModule { system = this }; } }
		public void Play() { playingUntil = Engine.time + duration; }
		public void Stop() { playingUntil = -1; }
	}

	public sealed class Camera : Behaviour { }

	public sealed class Canvas : Behaviour {
		public Rect pixelRect { get { return new Rect(0, 0, Screen.width, Screen.height); } }
		public float scaleFactor { get; set; } = 1f;
		public bool overrideSorting { get; set; }
		public string sortingLayerName { get; set; } = "Default";
	}

	public sealed class CanvasGroup : Behaviour {
		public float alpha { get; set; } = 1f;
		public bool interactable { get; set; } = true;
	}

	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

	public struct UIVertex {
		public Vector3 position;
	}

	public sealed class TextGenerator {
		/// <summary>
		/// Always empty in this stub, and lineCount is always zero; Unity's generator fills both.
		/// </summary>
		public IList<UIVertex> verts { get { return new List<UIVertex>(); } }
		public int lineCount { get { return 0; } }
	}

	[Serializable]
	public class RectOffset {
		public int left { get; set; }
		public int right { get; set; }
		public int top { get; set; }
		public int bottom { get; set; }
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class HideInInspector : Attribute { }

	[AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
	public sealed class ContextMenu : Attribute {
		public ContextMenu(string itemName) { }
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class TextAreaAttribute : Attribute {
		public TextAreaAttribute(int minLines, int maxLines) { }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute {
		public Type m_Type0;
		public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
	}
}
