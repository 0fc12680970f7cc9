/*
 * Makes a UI object follow the mouse during an EventSystem drag, raising PickedUp when the drag
 * starts and Dropped when it ends.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// Simple script used for making an object draggable
public class Draggable : MonoBehaviour, IEventSystemHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
{
	[HideInInspector]
	public bool dragging;

	/// <summary>
	/// PickedUp fires before dragging is set, so its handlers still see dragging as false.
	/// </summary>
	public event Action PickedUp;
	public event Action Dropped;

	public void OnBeginDrag(PointerEventData eventData)
	{
		if (PickedUp != null)
			PickedUp();

        dragging = true;
	}

	public void OnDrag(PointerEventData eventData)
	{
		if (dragging)
		{
			transform.position = Input.mousePosition;
		}
	}

	public void OnEndDrag(PointerEventData eventData)
	{
        dragging = false;

        if (Dropped != null)
			Dropped ();
	}
}
