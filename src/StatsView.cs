/*
 * Fills the Empire view's rank, score and record labels from the user's current-month stats, names
 * last month's rank, and offers that rank's science reward behind a claim button. Load first draws
 * whatever stats the user already holds, then asks UserStatsManager for both the current and the
 * previous month. RefreshUI redraws from the user object each time it is called, and
 * HandleClaimButton sends the claim and redraws once the reply arrives.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The player's monthly multiplayer stats and rank in the Empire view, and the claim of last
/// month's rank reward.
/// </summary>
public class StatsView : MonoBehaviour {
	public Text rankText;
	public Text rankDetailsText;
	public Text scoreText;
	public Text recordText;
	public Text previousRankText;
	public Button claimButton;

	public void Load() {
		RefreshUI();
		UserStatsManager.instance.GetUserStats(new string[] { UserStatsManager.MONTH_TYPE_CURRENT, UserStatsManager.MONTH_TYPE_PREVIOUS });
	}

	public void RefreshUI() {
		User.UserStatsData stats = MainMenuManager.instance.user.thisMonthStats;
		User.UserStatsData previous = MainMenuManager.instance.user.previousMonthStats;
		rankText.text = stats.userRank.rankName;
		rankDetailsText.text = stats.userRank.rankDetails;
		scoreText.text = "Score: " + stats.score;
		recordText.text = stats.wins + " won, " + stats.losses + " lost, " + stats.ties + " tied";
		previousRankText.text = "Last month: " + previous.userRank.rankName;
		// Last month's rank earns its reward once a month.
		int reward = User.UserRank.RankLevelToReward(previous.userRank.rankLevel);
		claimButton.GetComponentInChildren<Text>().text = "Claim " + reward + " science";
		claimButton.gameObject.SetActive(reward > 0 && UserStatsManager.instance.CanClaimPreviousReward());
	}

	public void HandleClaimButton() {
		// Hidden before the request so it cannot be pressed again while the claim is pending; the
		// RefreshUI in the callback decides whether it comes back.
		claimButton.gameObject.SetActive(false);
		Dialog savingDialog = DialogManager.instance.ShowSavingDialog();
		GameSparksManager.instance.ClaimMonthlyStatsReward(User.UserRank.RankLevelToReward(MainMenuManager.instance.user.previousMonthStats.userRank.rankLevel), (success) => {
			savingDialog.Close();
			RefreshUI();
		});
	}
}
