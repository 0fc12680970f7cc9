/*
 * Configures a dialog from nullable arguments: each null title, text, label or input hint hides
 * its element, and a non-null one shows it with that text. The button handlers record which button
 * was pressed in public flags and, unless manualClose is set, call Close. Close invokes the stored
 * onSubmit callback with this dialog and only then destroys it, so the callback can still read the
 * pressed flags and input fields. Button 2 first checks that every visible input is filled. An
 * optional focus arrow is placed one frame late and is removed during cleanup.
 */
using DG.Tweening;
using GameSparks.Api.Responses;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Dialog : MonoBehaviour
{
    public InputField input1;
    public InputField input2;
    public InputField input3;
    public Text titleText;
    public Text contentText;
    public Button button1;
    public Button button2;
    public Button button3;
    public Button closeButton;
    public Transform cardParent;
    public Image mask;
    public Image backgroundImage;
    /// <summary>
    /// Each flag is set by its Handle method just before Close runs, so an onSubmit callback can
    /// tell which button closed the dialog; nothing in this class resets them.
    /// </summary>
    public bool button1Pressed = false;
    public bool button2Pressed = false;
    public bool button3Pressed = false;
    public bool manualClose = false;  // if true, the button handlers don't call Close()
    /// <summary>
    /// Not assigned in this class; if it is set, OnDestroy kills it so the tween does not keep
    /// running on a destroyed object.
    /// </summary>
    public DG.Tweening.Tween shakeTween;

    /// <summary>
    /// Only one arrow is tracked: a new arrow replaces the previous one, and CleanUp removes
    /// whichever is current.
    /// </summary>
    FocusArrow _focusArrow;

    /// <summary>
    /// Set by either Show overload, so a later Show replaces it; it is invoked by Close but not by
    /// CloseWithoutSubmit.
    /// </summary>
    Action<Dialog> onSubmit;

    /// <summary>
    /// The order matters because the two-input Show always deactivates input3; this method
    /// re-enables it afterwards only when input3Text is non-null.
    /// </summary>
    public void ShowThreeInput(string title, string content, string button1Label, string button2Label,
            string input1Text, string input2Text, string input3Text, GameObject extraGameObject,
            bool showCloseButton, Action<Dialog> onSubmit)
    {
        // Use two input method
        Show(title, content, button1Label, button2Label, input1Text, input2Text, extraGameObject, 
                showCloseButton, onSubmit);

        // Add additional method
        input3.gameObject.SetActive(input3Text != null);
        input3.placeholder.GetComponent<Text>().text = input3Text;
    }

    /// <summary>
    /// The button row, which is button1's parent, is hidden only when both labels are null.
    /// cardParent's LayoutElement takes the extra object's sizeDelta: for example, a 200 by 300
    /// card makes it prefer 200 wide and 300 high.
    /// </summary>
    public void Show(string title, string content, string button1Label, string button2Label, 
            string input1Text, string input2Text, GameObject extraGameObject, bool showCloseButton,
            Action<Dialog> onSubmit)
    {
        titleText.gameObject.SetActive(title != null);
        contentText.gameObject.SetActive(content != null);
        button1.gameObject.SetActive(button1Label != null);
        button2.gameObject.SetActive(button2Label != null);
        button1.transform.parent.gameObject.SetActive(button1Label != null || button2Label != null);
        closeButton.gameObject.SetActive(showCloseButton);
        input1.gameObject.SetActive(input1Text != null);
        input2.gameObject.SetActive(input2Text != null);
        input3.gameObject.SetActive(false);
        cardParent.gameObject.SetActive(extraGameObject != null);
        if (extraGameObject != null)
        {
            cardParent.GetComponent<LayoutElement>().preferredWidth = extraGameObject.GetComponent<RectTransform>().sizeDelta.x;
            cardParent.GetComponent<LayoutElement>().preferredHeight = extraGameObject.GetComponent<RectTransform>().sizeDelta.y;
        }

        titleText.text = title;
        contentText.text = content;
        button1.GetComponentInChildren<Text>().text = button1Label;
        button2.GetComponentInChildren<Text>().text = button2Label;
        input1.placeholder.GetComponent<Text>().text = input1Text;
        input2.placeholder.GetComponent<Text>().text = input2Text;

        // Only the first matching component is refreshed, checked in the order Card, then
        // GameRewardSelector, then Chest.
        if (extraGameObject)
        {
            // Passing false keeps the object's local layout values instead of preserving its world
            // position under the new parent.
            extraGameObject.transform.SetParent(cardParent, false);

            if(extraGameObject.GetComponent<Card>() != null)
            {
                extraGameObject.GetComponent<Card>().RefreshUI(null);
            }
            else if (extraGameObject.GetComponent<GameRewardSelector>() != null)
            {
                // The coroutine runs on the selector itself, so it stops if that object is
                // destroyed or deactivated.
                extraGameObject.GetComponent<GameRewardSelector>().StartCoroutine(extraGameObject.GetComponent<GameRewardSelector>().RefreshUI());
            }
            else if (extraGameObject.GetComponent<Chest>() != null)
            {
                extraGameObject.GetComponent<Chest>().RefreshUI();
            }
        }

        this.onSubmit = onSubmit;

        // Force recalculation of sizes
        contentText.GetComponent<IconInText>().Init(contentText.GetComponentInParent<Canvas>(), null, true);
    }

    /// <summary>
    /// Unlike the input overload, this does not touch the inputs, cardParent or the button row's
    /// parent, so they keep their state from the prefab.
    /// </summary>
    public void Show(string title, string content, string button1Label, string button2Label, string button3Label, bool showCloseButton,
            Action<Dialog> onSubmit)
    {
        titleText.gameObject.SetActive(title != null);
        contentText.gameObject.SetActive(content != null);
        button1.gameObject.SetActive(button1Label != null);
        button2.gameObject.SetActive(button2Label != null);
        button3.gameObject.SetActive(button3Label != null);
        closeButton.gameObject.SetActive(showCloseButton);

        titleText.text = title;
        contentText.text = content;
        button1.GetComponentInChildren<Text>().text = button1Label;
        button2.GetComponentInChildren<Text>().text = button2Label;
        button3.GetComponentInChildren<Text>().text = button3Label;

        this.onSubmit = onSubmit;

        // Force recalculation of sizes
        contentText.GetComponent<IconInText>().Init(contentText.GetComponentInParent<Canvas>(), null, true);
    }

    /// <summary>
    /// The callback runs while the dialog and its input fields still exist; destruction comes after
    /// it.
    /// </summary>
    public void Close()
    {
        if (onSubmit != null)
            onSubmit(this);

        CleanUp();
    }

    public void CloseWithoutSubmit()
    {
        CleanUp();
    }

    /// <summary>
    /// Cards under the dialog, such as one passed in as extraGameObject, are released explicitly
    /// before Destroy, which only takes effect at the end of the frame.
    /// </summary>
    void CleanUp()
    {
        RemoveArrow();

        if (this != null && this.gameObject != null)
        {
            // Explicitly release all cards
            foreach (var card in GetComponentsInChildren<Card>())
            {
                card.Release();
            }
        }

        Destroy(gameObject);
    }

    /// <summary>
    /// Kills tweens that target the component and its transform, plus the stored shakeTween, so
    /// none of them keeps animating a destroyed object.
    /// </summary>
    void OnDestroy()
    {
        this.DOKill();
        transform.DOKill();

        if (shakeTween != null)
            shakeTween.Kill();
    }

    /// <summary>
    /// Only the alpha is zeroed; the mask image stays enabled.
    /// </summary>
    public void HideMask()
    {
        Color color = mask.color;
        color.a = 0f;
        mask.color = color;
    }

    public void SetBackgroundActive(bool isActive)
    {
        backgroundImage.enabled = isActive;
    }
    
    public void SetTitleTextColor(Color newColor)
    {
        titleText.color = newColor;
    }

    public void SetContentTextColor(Color newColor)
    {
        contentText.color = newColor;
    }

    public void ShowArrowAt(GameObject target)
    {
        StartCoroutine(ShowArrowAfterOneFrame(target));
    }

    /// <summary>
    /// Waiting for the end of the frame places the arrow after this frame's layout. Any earlier
    /// arrow is removed just before the new one is created.
    /// </summary>
    IEnumerator ShowArrowAfterOneFrame(GameObject target)
    {
        yield return new WaitForEndOfFrame();

        RemoveArrow();
        _focusArrow = FocusArrow.ShowArrowAt(target, 0, 0, 0);
    }

    /// <summary>
    /// Clears the field after removing the arrow, so a second call does nothing.
    /// </summary>
    public void RemoveArrow()
    {
        if (_focusArrow != null)
        {
            _focusArrow.Remove();
            _focusArrow = null;
        }
    }

    //This makes this dialog render below all other dialogs, and effects from dragging a card
    public void MoveBelowEffects()
    {
        // The GraphicRaycaster is added together with the Canvas so that buttons under the new
        // nested canvas still receive clicks; neither is added twice.
        if (GetComponent<Canvas>() == null)
        {
            gameObject.AddComponent<Canvas>();
            gameObject.AddComponent<UnityEngine.UI.GraphicRaycaster>();
        }

        GetComponent<Canvas>().overrideSorting = true;
        GetComponent<Canvas>().sortingLayerName = ("Card");
    }

    public void MoveToTopmost()
    {
        // The dialog keeps its local layout under the topmost parent rather than its world
        // position.
        transform.SetParent(DialogManager.instance.topmostDialogsParent, false);
    }

    public void CenterContentText()
    {
        contentText.alignment = TextAnchor.MiddleCenter;
    }

    /// <summary>
    /// Only inputs active in the hierarchy are checked, so hidden fields never block submission.
    /// For example, with input1 filled and input2 visible but empty, the result is false.
    /// </summary>
    bool Validate()
    {
        if (input1 && input1.gameObject.activeInHierarchy && input1.text.Length == 0)
            return false;
        if (input2 && input2.gameObject.activeInHierarchy && input2.text.Length == 0)
            return false;
        if (input3 && input3.gameObject.activeInHierarchy && input3.text.Length == 0)
            return false;

        return true;
    }

    /// <summary>
    /// Button 1 skips Validate, so it can close the dialog while inputs are empty.
    /// </summary>
    public void HandleButton1()
    {
        button1Pressed = true;

        if (!manualClose)
            Close();
    }

    /// <summary>
    /// When validation fails, a separate dialog with only an OK button is raised to the topmost
    /// parent. This dialog stays open and button2Pressed stays false.
    /// </summary>
    public void HandleButton2()
    {
        if (!Validate())
        {
            Dialog warning = DialogManager.instance.Show("Missing Information",
                "Please fill in all fields to continue.", null, "OK", null, true, null);
            warning.MoveToTopmost();

            return;
        }

        button2Pressed = true;

        if (!manualClose)
            Close();
    }

    public void HandleButton3()
    {
        button3Pressed = true;

        if (!manualClose)
            Close();
    }

    /// <summary>
    /// Returns whenever button3 is assigned, so Enter is handled only by dialogs without a third
    /// button.
    /// </summary>
    public void HandleEnter()
    {
        if(button3 != null)
        {
            return;
        }

        // Enter performs the action of the only shown button, or of button 2 when both are shown.
        if (button1.gameObject.activeInHierarchy && !button2.gameObject.activeInHierarchy)
        {
            HandleButton1();
        }
        else if (button2.gameObject.activeInHierarchy && !button1.gameObject.activeInHierarchy)
        {
            HandleButton2();
        }
        else if (button2.gameObject.activeInHierarchy && button1.gameObject.activeInHierarchy)
        {
            // Routing through HandleButton2 keeps Enter subject to input validation; if neither
            // button is active, Enter does nothing.
            HandleButton2();
        }
    }

}
