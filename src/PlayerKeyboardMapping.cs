using UnityEngine;

/// <summary>
/// The keys of the player it sits on (the scene assigns them). For the local player a key press is a
/// move: the four draft cards clockwise from topLeft (UP, RIGHT, DOWN, LEFT), reset a long tap,
/// trash TRASH.
/// </summary>
public class PlayerKeyboardMapping : MonoBehaviour
{
	public KeyCode topLeft;
	public KeyCode topRight;
	public KeyCode botLeft;
	public KeyCode botRight;
	public KeyCode reset;
	public KeyCode trash;
	
	void Update() {
		if (GetComponent<Player>() != GameEngine.instance.GetLocalPlayer()) return;
		KeyCode[] keys = { topLeft, topRight, botRight, botLeft, reset, trash };
		Direction[] moves = { Direction.UP, Direction.RIGHT, Direction.DOWN, Direction.LEFT, Direction.LONG_TAP, Direction.TRASH };
		for (int i = 0; i < keys.Length; i++)
			if (keys[i] != KeyCode.None && Input.GetKeyDown(keys[i])) GameTouchHandler.SendMove(moves[i]);
	}
}
