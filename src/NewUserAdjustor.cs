/*
 * Supplies the wait before a fake multiplayer match, rounded up to whole seconds for display, and
 * the difficulty of the fake opponent.
 */
using UnityEngine;

/// <summary>
/// Eases the matchmaking of players new to multiplayer.
/// </summary>
public class NewUserAdjustor {
	const int newUserMPGames = 5;
	const float newUserFakeMPDifficulty = 0.5f;
	const float fakeMPDifficulty = 1f;

	public float WaitTimeBeforeFake() {
		return PhotonNetworkManager.secondsBeforeFake;
	}

	public int DisplayedWaitTimeBeforeFake() {
		return Mathf.CeilToInt(WaitTimeBeforeFake());
	}

	public float GetFakeMPDifficulty() {
		// Four completed multiplayer games gives 0.5, while five or more gives 1.
		return MainMenuManager.instance.user.completedMPGames < newUserMPGames ? newUserFakeMPDifficulty : fakeMPDifficulty;
	}
}
