/*
 * Holds gesture settings, a TouchGesture reference, a coroutine slot and a 45-degree half cone
 * width. Its enable, disable, touch-phase, swipe, tap and long-tap handlers have empty bodies and
 * take no action.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GameTouchHandler : MonoBehaviour {

    public TouchGesture.GestureSettings GestureSetting;
    private TouchGesture touch;

    private IEnumerator handleSwipeCoroutine;
    private float halfConeWidth = 45f;

    void OnEnable()
    {
    }

    void OnDisable()
    {
    }

    private void HandleTouchPhaseChanged(TouchPhase phase, float value)
    {
    }

    private void HandleSwipe(float angle)
    {
    }

    private void HandleTap()
    {
    }

    private void HandleLongTap()
    {
    }
}
