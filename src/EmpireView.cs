/*
 * Loads the empire screen. The quests and stats views are instantiated from prefabs once and kept,
 * and every Load call reloads both and then the alliance manager.
 */
using UnityEngine;
using UnityEngine.UI;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;

public class EmpireView : MonoBehaviour {
    public GameObject questsViewPrefab;
    public Transform questsViewParent;
    public Stat coinStat;
    public GameObject statsViewPrefab;
    public Transform statsViewParent;

    private QuestsView questsView;
    public StatsView statsView;

    public void Load() {
        if (questsView == null) {
            questsView = Instantiate(questsViewPrefab).GetComponent<QuestsView>();
            questsView.transform.SetParent(questsViewParent, false);
        }
        questsView.Load();

        if (statsView == null) {
            statsView = Instantiate(statsViewPrefab).GetComponent<StatsView>();
            statsView.transform.SetParent(statsViewParent, false);
        }
        statsView.Load();

        AllianceManager.instance.Load();
    }
}
