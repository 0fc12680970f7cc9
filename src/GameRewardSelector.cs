/*
 * Gives every chest under this object a coin amount drawn by weight from the won or lost reward
 * table, then pays only the first chest opened, since GrantReward sets _chosen and later openings
 * return early. With no chests, Load pays a drawn amount at once. RefreshUI waits a frame, redraws
 * the chests and shows the dialog's first button once a reward is paid.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// The "Choose Reward!" chests after a game; the chest opened pays its coins.
/// </summary>
public class GameRewardSelector : MonoBehaviour {
	public ParticleSystem coinShower;

	GameResult _result;
	bool _chosen;

	public void Load(GameResult result) {
		_result = result;
		_chosen = false;
		int[] rewards = (result == GameResult.WON || result == GameResult.WON_BY_FORFEIT) ? MetagameManager.gameWonRewards : MetagameManager.gameLossRewards;
		Chest[] chests = GetComponentsInChildren<Chest>(true);
		foreach (Chest chest in chests) {
			chest.coins = rewards[PickRewardIndex()];
			chest.opened = false;
			chest.onOpened = HandleChestOpened;
		}
		if (chests.Length == 0) {
			GrantReward(rewards[PickRewardIndex()]);
		}
	}

	public IEnumerator RefreshUI() {
		yield return null;
		foreach (Chest chest in GetComponentsInChildren<Chest>(true)) {
			chest.RefreshUI();
		}
		Dialog dialog = GetComponentInParent<Dialog>();
		if (dialog) {
			dialog.button1.gameObject.SetActive(_chosen);
		}
	}

	/// <summary>
	/// With chances 50, 30 and 20 the total is 100, and a roll of 65 falls to 15, then to -15,
	/// giving index 1; if no step goes below zero, index 0 is returned.
	/// </summary>
	static int PickRewardIndex() {
		int total = 0;
		foreach (int chance in MetagameManager.gameRewardChances) {
			total += chance;
		}
		int roll = Random.Range(0, total);
		for (int i = 0; i < MetagameManager.gameRewardChances.Length; i++) {
			roll -= MetagameManager.gameRewardChances[i];
			if (roll < 0) {
				return i;
			}
		}
		return 0;
	}

	void HandleChestOpened(Chest opened) {
		if (_chosen) {
			return;
		}
		GrantReward(opened.coins);
		foreach (Chest chest in GetComponentsInChildren<Chest>(true)) {
			chest.openButton.gameObject.SetActive(false);
		}
		coinShower.Play();
		Dialog dialog = GetComponentInParent<Dialog>();
		if (dialog) {
			dialog.button1.gameObject.SetActive(true);
		}
	}

	void GrantReward(int coins) {
		_chosen = true;
		GameSparksManager.instance.AddCoins(coins, "GameReward", _result.ToString());
	}
}
