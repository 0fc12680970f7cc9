// Missing from the first commit: the player's monthly multiplayer stats and rank in the Empire view (EmpireView.cs, UserStatsManager.cs).
using UnityEngine;
using UnityEngine.UI;

public class StatsView : MonoBehaviour {
	public Text rankText;
	public Text rankDetailsText;
	public Text scoreText;
	public Text recordText;
	public Text previousRankText;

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
	}
}
