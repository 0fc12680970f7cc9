/*
 * Requests the user's monthly leaderboard stats through GameSparksManager and redraws the empire
 * stats view when each reply arrives. Reporting a game result sends the score and outcome counts,
 * then refetches the current month. It also decides whether a monthly reward can be claimed by
 * comparing the months of two timestamps.
 */
using GameSparks.Core;
using UnityEngine;

public class UserStatsManager : MonoBehaviour
{
    public const string MONTH_TYPE_CURRENT = "current";
    public const string MONTH_TYPE_PREVIOUS = "previous";

    public static UserStatsManager instance;

    /// <summary>
    /// Unity creates the component and the constructor stores it as the shared instance, so the
    /// last one created wins.
    /// </summary>
    private UserStatsManager()
    {
        instance = this;
    }

    public void GetUserStats(string[] monthTypes) {
        foreach (string monthType in monthTypes) {
            // One request per month type; each callback refreshes the stats view whatever its
            // success value, and does nothing if the view or its statsView is missing.
            GameSparksManager.instance.GetUserStats(monthType, (success) =>
            {
                EmpireView empireView = MainMenuManager.instance.empireView.GetComponent<EmpireView>();
                if (empireView != null && empireView.statsView != null)
                    empireView.statsView.RefreshUI();
            });
        }
    }

    public void UpdateUserStats(int score, int win, int loss, int abandon, int tie)
    {
        // A negative score is zeroed only when this month's score is already at or below 0: -5
        // with a current 0 sends 0, while -5 with a current 10 sends -5.
        if (score < 0 && MainMenuManager.instance.user.thisMonthStats.score <= 0)
            score = 0;
            
        GameSparksManager.instance.UpdateUserStats(score, win, loss, abandon, tie, (success) =>
        {
            GetUserStats(new string[] { MONTH_TYPE_CURRENT });
        });
    }

    public bool CanClaimPreviousReward()
    {
        // Claimable whenever the last reward's month, as returned by GetMonthOfTimestamp, differs
        // from the current one.
        if (GameEngine.instance.GetMonthOfTimestamp(MainMenuManager.instance.user.lastMonthlyStatsRewardTime) != GameEngine.instance.GetMonthOfTimestamp(GameEngine.instance.UnixTimestamp(true)))
            return true;
        return false;
    }
}
