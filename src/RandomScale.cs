/*
 * Sets the Canvas scale factor and the sprite scale factor from a scale mode, measured against a
 * 1280×720 reference. A 1920×1080 canvas gives 1.5 in both directions.
 */
using UnityEngine;
using UnityEngine.UI;

public class RandomScale : MonoBehaviour
{
    public static SCALE_TYPE canvasScaleType;
    public Text text;
    private void Start()
    {

    }


    public static SCALE_TYPE assetsScaleType = SCALE_TYPE.DESIGNED;
    public static int expectedDPI = 441;

    [ContextMenu("SetScale")]
    public void SetScale()
    {
        GetComponent<Canvas>().scaleFactor = GetScaleFactor(canvasScaleType);
        SpriteReferences.instance.scaleFactor = GetScaleFactor(assetsScaleType);
        Debug.Log(Screen.width + " " + Screen.height + " " + Screen.currentResolution + " " + Screen.dpi + " " + Screen.fullScreen + " " + GetComponent<Canvas>().pixelRect.height + " " + (GetComponent<Canvas>().scaleFactor) + " " + SpriteReferences.instance.scaleFactor);
    }
    float GetScaleFactor(SCALE_TYPE scaleType)
    {
        // Taking the smaller of the two ratios keeps the 1280×720 layout inside the canvas on
        // either axis.
        float hScale = GetComponent<Canvas>().pixelRect.height / 720f;
        float wScale = GetComponent<Canvas>().pixelRect.width / 1280f;

        switch (scaleType)
        {
            case SCALE_TYPE.EXACT:
                return Mathf.Min(hScale,wScale);
            case SCALE_TYPE.CLOSEST_10:
                // Rounds down to a tenth. For a 1000×700 canvas, the ratios are 0.972 and 0.781,
                // the minimum 0.781 times 10 floors to 7, and the result is 0.7.
                return Mathf.FloorToInt(Mathf.Min(hScale, wScale) * 10) / 10f;
            case SCALE_TYPE.DESIGNED:
                return 0.8f;
            default:
                break;
        }
        // Any other mode returns 0.
        return 0;
    }
    public void OnSliderChange()
    {
        // Takes the value of the first scale slider active in the hierarchy and ignores the rest.
        foreach (var item in MainMenuManager.instance.scaleSliders)
        {
            if (item.gameObject.activeInHierarchy)
            {
                GetComponent<Canvas>().scaleFactor = item.value;
                return;
            }
        }
    }
}
