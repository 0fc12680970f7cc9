using UnityEngine;

/// <summary>
/// The keys of the player it sits on (the scene assigns them). For the local player a key press is a
/// move: the four draft cards clockwise from topLeft (UP, RIGHT, DOWN, LEFT), reset a long tap. No
/// move takes trash.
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
		Player player = GetComponent<Player>();
		if (player != GameEngine.instance.GetLocalPlayer() || !player.networkPlayer) return;
		KeyCode[] keys = { topLeft, topRight, botRight, botLeft, reset };
		Direction[] moves = { Direction.UP, Direction.RIGHT, Direction.DOWN, Direction.LEFT, Direction.LONG_TAP };
		for (int i = 0; i < keys.Length; i++)
			if (keys[i] != KeyCode.None && Input.GetKeyDown(keys[i])) player.networkPlayer.SendData(NetworkPlayer.CreateRemoteCallData(RemoteCallType.TYPE_SWIPE, moves[i]));
	}
}
