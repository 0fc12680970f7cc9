using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

/// <summary>
/// Fires on pointer down rather than on release, unlike a Button's onClick.
/// </summary>
public class PointerDownHandler : MonoBehaviour, IPointerDownHandler
{
	public ButtonPressEvent OnPress = new ButtonPressEvent();

    public void OnPointerDown(PointerEventData eventData)
    {
		OnPress.Invoke();
    }

	/// <summary>
	/// Serializable so the event's listeners can be wired in the Inspector.
	/// </summary>
	[System.Serializable]
	public class ButtonPressEvent : UnityEvent {}
}
