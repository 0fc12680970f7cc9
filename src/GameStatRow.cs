/*
 * Fills one row of the end-of-game stats table. It copies the label and the two values, local
 * first and other second, into the Text fields. The better value is then drawn in black while the
 * other stays grey.
 */
using UnityEngine.UI;
using UnityEngine;
using System.Collections.Generic;

public class GameStatRow : MonoBehaviour
{
    public Text labelText;
    public List<Text> valueTexts;

    private Color32 normalColor = new Color32(75, 75, 75, 255);
    private Color32 boldColor = new Color32(0, 0, 0, 255);

    public void Init(GameStat stat)
    {
        labelText.text = stat.label;
        valueTexts[0].text = "" + stat.values[0];
        valueTexts[1].text = "" + stat.values[1];
        valueTexts[0].color = normalColor;
        valueTexts[1].color = normalColor;

        // For a negative stat the lower value is better, so with 3 local and 5 other the local
        // text turns bold. Equal values leave both grey.
        if (stat.negative)
        {
            if (stat.values[0] > stat.values[1])
            {
                valueTexts[1].color = boldColor;
            }
            else if (stat.values[0] < stat.values[1])
            {
                valueTexts[0].color = boldColor;
            }
        }
        else
        {
            if (stat.values[0] > stat.values[1])
            {
                valueTexts[0].color = boldColor;
            }
            else if (stat.values[0] < stat.values[1])
            {
                valueTexts[1].color = boldColor;
            }
        }
        
        
    }
}
