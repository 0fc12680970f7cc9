/*
 * Shows the end-of-game dialog: player names, title, optional content text, and one row per
 * displayed stat, each built from the prefab in orderedLabels order. The coins, reward flag and
 * result passed to Init are kept until the back button is pressed. They are then handed to
 * MetagameManager after the dialog is destroyed.
 */
using UnityEngine;
using UnityEngine.UI;

public class GameStatsDialog : MonoBehaviour
{
    public Transform rowParent;
    public GameObject rowPrefab;

    public Text titleText;
    public Text contentText;
    public Text player0Text;
    public Text player1Text;
    public Text buttonText;

    protected int coinsReceived;
    protected bool showRewardSelector;
    protected GameResult result;

    public void Init(string title, string content, string buttonLabel, int coinsWon, bool showRewardSelector, GameResult result)
    {
        player0Text.text = GameEngine.instance.GetLocalPlayer().playerName;
        player1Text.text = GameEngine.instance.GetRemotePlayer().playerName;
        titleText.text = title;
        contentText.text = content;
        buttonText.text = buttonLabel;
        coinsReceived = coinsWon;
        this.showRewardSelector = showRewardSelector;
        this.result = result;

        foreach (string key in GameEngine.instance.stats.orderedLabels)
        {
            // skip the other points row when knockouts award less than one point
            if (key == GameStats.STAT_OTHER_VP && GameEngine.instance.vpPerKnockout < 1.0f)
            {
                continue;
            }

            GameObject row = Instantiate(rowPrefab);
            row.transform.SetParent(rowParent, false);
            row.GetComponent<GameStatRow>().Init(GameEngine.instance.stats.stats[key]);
        }
        
        // A null content hides the text. Otherwise IconInText turns its inline markup into icons,
        // using the enclosing canvas for scaling.
        if(content != null)
        {
            Canvas canvas = contentText.GetComponentInParent<Canvas>();
            contentText.GetComponent<IconInText>().Init(canvas, null, true);
            contentText.gameObject.SetActive(true);
        }
        else
        {
            contentText.gameObject.SetActive(false);
        }

    }

    public void HandleBackButton()
    {        
        // Destroy takes effect at the end of the frame, so the fields read on the next line are
        // still intact.
        GameObject.Destroy(gameObject);
        MetagameManager.instance.HandleGameOverDialogClose(coinsReceived, showRewardSelector, result);
    }
}
