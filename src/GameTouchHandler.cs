using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Touch input of the canvas it sits on: a swipe, tap or long tap becomes the local player's move,
/// sent through its network player as the AI's moves are.
/// </summary>
public class GameTouchHandler : MonoBehaviour {

    public TouchGesture.GestureSettings GestureSetting;
    private TouchGesture touch;

    private IEnumerator handleSwipeCoroutine;
    private float halfConeWidth = 45f;

    void OnEnable()
    {
        touch = new TouchGesture(GestureSetting, this);
        touch.onSwipe += HandleSwipe;
        touch.onTap += HandleTap;
        touch.onLongTap += HandleLongTap;
    }

    void OnDisable()
    {
        touch.Stop();
    }

    private void HandleTouchPhaseChanged(TouchPhase phase, float value)
    {
    }

    // angle: degrees anticlockwise from right. Within halfConeWidth of an axis the swipe is that
    // axis (a draft card, or district slots 0-3 in war); between the cones it is the diagonal
    // (district slots 4-7).
    private void HandleSwipe(float angle)
    {
        Direction[] axes = { Direction.RIGHT, Direction.UP, Direction.LEFT, Direction.DOWN };
        Direction[] diagonals = { Direction.UPPER_RIGHT, Direction.UPPER_LEFT, Direction.LOWER_LEFT, Direction.LOWER_RIGHT };
        int quadrant = Mathf.FloorToInt(angle / 90f) % 4;
        float fromAxis = angle - quadrant * 90f;
        if (fromAxis < halfConeWidth) SendMove(axes[quadrant]);
        else if (90f - fromAxis < halfConeWidth) SendMove(axes[(quadrant + 1) % 4]);
        else SendMove(diagonals[quadrant]);
    }

    private void HandleTap()
    {
        SendMove(Direction.TAP);
    }

    private void HandleLongTap()
    {
        SendMove(Direction.LONG_TAP);
    }

    // Also the keyboard's way in (PlayerKeyboardMapping). Before a game there is no network player.
    public static void SendMove(Direction direction)
    {
        Player local = GameEngine.instance.GetLocalPlayer();
        if (local && local.networkPlayer) local.networkPlayer.SendData(NetworkPlayer.CreateRemoteCallData(RemoteCallType.TYPE_SWIPE, direction, 0), false);
    }
}
