// Stand-in for UnityEngine.EventSystems: selection state, event data and trigger lists; no pointer dispatch of its own.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.EventSystems {
	public abstract class UIBehaviour : MonoBehaviour {
	}

	public class EventSystem : UIBehaviour {
		static List<EventSystem> systems = new List<EventSystem>();
		GameObject selected;

		public static EventSystem current {
			get {
				systems.RemoveAll(s => s == null);
				return systems.Count > 0 ? systems[0] : null;
			}
		}

		public GameObject currentSelectedGameObject { get { return selected; } }

		/// <summary>
		/// Only stores the object in this stub, unlike Unity, which also sends deselect and select
		/// events to the old and new selection.
		/// </summary>
		public void SetSelectedGameObject(GameObject selected) { this.selected = selected; }

		void OnEnable() { systems.Add(this); }
		void OnDisable() { systems.Remove(this); }
	}

	public abstract class BaseRaycaster : UIBehaviour {
	}

	public class BaseEventData {
		public BaseEventData(EventSystem eventSystem) { }
	}

	public class PointerEventData : BaseEventData {
		public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
	}

	public interface IEventSystemHandler { }
	public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
	public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
	public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
	public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
	public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
	public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }

	public enum EventTriggerType {
		PointerEnter, PointerExit, PointerDown, PointerUp, PointerClick
	}

	/// <summary>
	/// Handles only pointer down in this stub; Unity's EventTrigger also runs the enter, exit, up
	/// and click entries.
	/// </summary>
	public class EventTrigger : MonoBehaviour, IPointerDownHandler {
		List<Entry> delegates;

		public List<Entry> triggers {
			get { return delegates ?? (delegates = new List<Entry>()); }
			set { delegates = value; }
		}

		public virtual void OnPointerDown(PointerEventData eventData) {
			foreach (Entry entry in triggers.ToArray()) {
				if (entry.eventID == EventTriggerType.PointerDown && entry.callback != null) {
					entry.callback.Invoke(eventData);
				}
			}
		}

		[System.Serializable]
		public class TriggerEvent : UnityEvent<BaseEventData> {
		}

		[System.Serializable]
		public class Entry {
			public EventTriggerType eventID = EventTriggerType.PointerClick;
			public TriggerEvent callback = new TriggerEvent();
		}
	}
}
