/*
 * Maps ColorEnum values and card type names to fixed display colors. Any unmatched input returns
 * opaque white. Holds no state, and both methods are static.
 */
using UnityEngine;

public class ColorEnumHelper : MonoBehaviour
{
    /// <summary>
    /// Several entries share colors: Attack and Damage are the same light red, and Focus and
    /// SecondaryFocus the same cyan. Any enum value without a case returns white.
    /// </summary>
    static public Color ColorEnumToColor(ColorEnum colorEnum)
    {
        switch (colorEnum)
        {
            case ColorEnum.Attack:
                return new Color32(255, 163, 163, 255);
            case ColorEnum.Durability:
                return new Color32(206, 255, 217, 255);
            case ColorEnum.Culture:
                return new Color32(224, 152, 255, 255);
            case ColorEnum.Gold:
                return new Color32(255, 255, 0, 255);
            case ColorEnum.EnemyResource:
                return new Color32(255, 26, 26, 255);
            case ColorEnum.White:
                return Color.white;
            case ColorEnum.Black:
                return Color.black;
            case ColorEnum.LightGrey:
                return new Color32(210, 210, 210, 255);
            case ColorEnum.LightBlue:
                return new Color32(83, 255, 255, 255);
            case ColorEnum.Damage:
                return new Color32(255, 163, 163, 255);
            case ColorEnum.Focus:
                return new Color32(0, 255, 234, 255);
            case ColorEnum.SecondaryFocus:
                return new Color32(0, 255, 234, 255);
            case ColorEnum.Debuff:
                return new Color32(255, 200, 200, 255);
            case ColorEnum.Buff:
                return new Color32(150, 240, 240, 255);
            case ColorEnum.RivalCard:
                return new Color32(255, 248, 193, 255);
            default:
                return Color.white;
        }
    }

    /// <summary>
    /// Type names match exactly and are case-sensitive. Infantry uses the Attack color and
    /// Fortified the Durability color. Waste and Ruins return opaque white, the same as the
    /// default.
    /// </summary>
    static public Color TypeToColor(string type)
    {
        switch (type)
        {
            case "Infantry":
                return new Color32(255, 163, 163, 255);
            case "Mounted":
                return new Color32(255, 91, 91, 255);
            case "Ranged":
                return new Color32(255, 126, 126, 255);
            case "Fortified":
                return new Color32(206, 255, 217, 255);
            case "Arts":
                return new Color32(217, 129, 255, 255);
            case "Holy":
                return new Color32(235, 189, 255, 255);
            case "Civic":
                return new Color32(188, 238, 255, 255);
            case "Underworld":
                return new Color32(200, 200, 200, 255);
            case "Generator":
                return new Color32(255, 255, 90, 255);
            case "Waste":
                return new Color32(255, 255, 255, 255);
            case "Ruins":
                return new Color32(255, 255, 255, 255);
            default:
                return Color.white;
        }
    }
}
