/*
 * A filter button that shows a label, an icon and a background, and calls a callback with its
 * custom data when clicked. A single static selection is shared by every FilterButton. RefreshUI
 * draws the selected look as a tinted button for normal buttons, or as a highlight image for rival
 * buttons.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class FilterButton : MonoBehaviour {
    public string type;
    public string displayName;
    public string spriteKey;
    public string bgSpriteKey;
    public Text text;
    public Image icon;
    public Image bgImage;
    public Image buttonImage;
    public Image selectedHighlightImage;
    public static FilterButton selected; // note, this applies for both halves.
    public bool isRivalButton;
    public bool isBlueButton;
    public object customData;
    public Action<object> onClick;

    private Color darkYellowColor = new Color32(255, 243, 199, 255); // 0xFFF3C7
    private Color darkBlueColor = new Color32(204, 248, 255, 255); // 0xCCF8FF

    void Start() { }

    /// <summary>
    /// Stores the data and callback and redraws right away. isBlueButton is not set here and keeps
    /// its existing value.
    /// </summary>
    public void Init(object customData, string displayName, string iconSpriteKey, string bgSpriteKey, System.Action<object> onClick, bool isRivalButton = false) {
        this.customData = customData;
        this.displayName = displayName;
        spriteKey = iconSpriteKey;
        this.bgSpriteKey = bgSpriteKey;
        this.onClick = onClick;
        this.isRivalButton = isRivalButton;
        RefreshUI();
    }

    public void RefreshUI() {
        if (text != null) {
            text.text = displayName;
        }

        if (icon != null) {
            // A null sprite key hides the icon object instead of clearing the sprite.
            if (spriteKey != null) {
                SpriteReferences.SetSprite(spriteKey, icon);
            } else {
                icon.gameObject.SetActive(false);
            }
        }

        if (bgImage != null) {
            if (bgSpriteKey != null) {
                SpriteReferences.SetSprite(bgSpriteKey, bgImage);
            } else {
                bgImage.gameObject.SetActive(false);
            }
        }

        if (!isRivalButton) {
            if (!isBlueButton) {
                buttonImage.color = selected == this ? darkYellowColor : Color.white;
            } else {
                buttonImage.color = selected == this ? darkBlueColor : Color.white;
            }
        }
        else {
            selectedHighlightImage.gameObject.SetActive(selected == this ? true : false);
        }
    }

    /// <summary>
    /// Only moves the shared selection and calls back. No button is redrawn here, so highlights
    /// change only when RefreshUI runs.
    /// </summary>
    public void HandleClick() {
        selected = this;

        if (onClick != null) {
            onClick(customData);
        }
    }
}
