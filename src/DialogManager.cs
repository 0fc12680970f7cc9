/*
 * Creates and places dialogs. Each Show variant instantiates a fresh prefab and parents it under
 * dialogsParent while the main menu's game canvas is hidden, or under gameDialogsParent otherwise.
 * It then forwards the arguments to the Dialog's matching Show and returns the dialog so callers
 * can adjust it further. The tutorial, loadout, quests and reference-sheet dialogs are instead
 * kept in private fields and reactivated on later calls, so this manager creates at most one of
 * each while it lives.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class DialogManager : MonoBehaviour 
{ 
    public static DialogManager instance;
    public GameObject dialogPrefab;
    public GameObject dialog3Prefab;
    public Transform dialogsParent;
    public Transform topmostDialogsParent;
    public Transform gameDialogsParent;

    public GameObject referenceSheetPrefab;
    private GameObject _referenceSheet;

    public GameObject tutorialDialogPrefab;
    private TutorialDialog _tutorialDialog;

    public GameObject gameStatsDialogPrefab;

    public GameObject loadoutDialogPrefab;
    private GameObject _loadoutDialog;

    public GameObject questsDialogPrefab;
    private GameObject _questsDialog;


    /// <summary>
    /// instance is set at construction rather than in Awake, so it refers to the most recently
    /// constructed manager.
    /// </summary>
    DialogManager()
    { 
        instance = this;
    }

    /// <summary>
    /// Uses dialogPrefab, the layout with input fields; the arguments pass through unchanged, so a
    /// null argument hides its element.
    /// </summary>
    public Dialog Show(string title, string content, string button1, string button2, string input1,
            string input2, GameObject extraGameObject, bool showCloseButton, Action<Dialog> onSubmit)
    {
        Dialog dialog = Instantiate(dialogPrefab).GetComponent<Dialog>();

        if (MainMenuManager.instance.gameCanvasVisible == false)
        {
            dialog.transform.SetParent(dialogsParent, false);
        }
        else
        {
            dialog.transform.SetParent(gameDialogsParent, false);
        }

        dialog.Show(title, content, button1, button2, input1, input2, extraGameObject,
                showCloseButton, onSubmit);

        return dialog;
    }

    /// <summary>
    /// Uses the same prefab and placement as the two-input Show; only input3 is added.
    /// </summary>
    public Dialog ShowThreeInputDialog(string title, string content, string button1,
            string button2, string input1, string input2, string input3, GameObject extraGameObject,
            bool showCloseButton, Action<Dialog> onSubmit)
    {
        Dialog dialog = Instantiate(dialogPrefab).GetComponent<Dialog>();

        if (MainMenuManager.instance.gameCanvasVisible == false)
        {
            dialog.transform.SetParent(dialogsParent, false);
        }
        else
        {
            dialog.transform.SetParent(gameDialogsParent, false);
        }

        dialog.ShowThreeInput(title, content, button1, button2, input1, input2, input3, 
                extraGameObject, showCloseButton, onSubmit);

        return dialog;
    }

    /// <summary>
    /// Uses dialog3Prefab. The defaults let callers pass only a title: Show("Title") gives a dialog
    /// with the title alone, no buttons and no close button.
    /// </summary>
    public Dialog Show(string title, string content = null, string button1Label = null, string button2Label = null,
            string button3Label = null, bool showCloseButton = false, Action<Dialog> onSubmit = null)
    {
        Dialog dialog = Instantiate(dialog3Prefab).GetComponent<Dialog>();

        if (MainMenuManager.instance.gameCanvasVisible == false)
        {
            dialog.transform.SetParent(dialogsParent, false);
        }
        else
        {
            dialog.transform.SetParent(gameDialogsParent, false);
        }

        dialog.Show(title, content, button1Label, button2Label, button3Label, showCloseButton,
                onSubmit);

        return dialog;
    }

    /// <summary>
    /// The dialog has no buttons and no close button, so the caller has to close it through the
    /// returned reference.
    /// </summary>
    public Dialog ShowSavingDialog()
    {
        Dialog dialog = instance.Show(null, "Saving...", null, null, null, null, null,
                false, null);

        dialog.HideMask();
        dialog.backgroundImage.sprite = SpriteReferences.instance.tooltipBGSprite;
        // sizeDelta is a struct, so it is copied, its width is set to 300 and it is assigned back;
        // the height keeps the prefab's value.
        Vector2 bgSize = dialog.backgroundImage.GetComponent<RectTransform>().sizeDelta;
        bgSize.x = 300f;
        dialog.backgroundImage.GetComponent<RectTransform>().sizeDelta = bgSize;
        RectOffset bgPadding = dialog.backgroundImage.GetComponent<VerticalLayoutGroup>().padding;
        bgPadding.top = 40;
        dialog.backgroundImage.GetComponent<VerticalLayoutGroup>().padding = bgPadding;

        return dialog;
    }

    /// <summary>
    /// Created on the first call and kept afterwards; each call reactivates the dialog and
    /// refreshes its content.
    /// </summary>
    public void ShowTutorialDialog()
    {
        if (_tutorialDialog == null)
        {
            _tutorialDialog = Instantiate(tutorialDialogPrefab).GetComponent<TutorialDialog>();
            _tutorialDialog.transform.SetParent(dialogsParent, false);
        }

        _tutorialDialog.gameObject.SetActive(true);
        _tutorialDialog.RefreshUI();
    }

    public bool IsTutorialDialogShowing()
    {
        // Unity's null check also makes this false once the dialog has been destroyed.
        return _tutorialDialog && _tutorialDialog.gameObject.activeInHierarchy;
    }

    /// <summary>
    /// Always placed under gameDialogsParent whether or not the game canvas is visible, and a new
    /// one is created on every call.
    /// </summary>
    public void ShowGameStatsDialog(string title, string content, string buttonLabel, int coinsWon,
            bool showRewardSelector, GameResult result)
    {
        GameStatsDialog gameStatsDialog = Instantiate(gameStatsDialogPrefab).GetComponent<GameStatsDialog>();
        gameStatsDialog.transform.SetParent(gameDialogsParent, false);
        gameStatsDialog.Init(title, content, buttonLabel, coinsWon, showRewardSelector, result);
    }

    /// <summary>
    /// Always placed under dialogsParent. onComplete is overwritten on every call, even with null,
    /// before Load runs.
    /// </summary>
    public void ShowLoadoutDialog(Action onComplete)
    {
        if (_loadoutDialog)
        {
            _loadoutDialog.SetActive(true);
        }
        else
        {

            _loadoutDialog = Instantiate(loadoutDialogPrefab);
        }

        _loadoutDialog.transform.SetParent(dialogsParent, false);

        _loadoutDialog.GetComponent<LoadoutDialog>().onComplete = onComplete;
        _loadoutDialog.GetComponent<LoadoutDialog>().Load();
    }

    public void ShowQuestsDialog(Action onComplete)
    {
        if (_questsDialog)
        {
            _questsDialog.SetActive(true);
        }
        else
        {
            _questsDialog = Instantiate(questsDialogPrefab);
        }

        if (MainMenuManager.instance.gameCanvasVisible == false)
        {
            _questsDialog.transform.SetParent(dialogsParent, false);
        }
        else
        {
            _questsDialog.transform.SetParent(gameDialogsParent, false);
        }

        // Unlike the loadout dialog, a null onComplete here keeps the previously stored callback.
        if (onComplete != null)
        {
            _questsDialog.GetComponent<QuestsDialog>().onComplete = onComplete;
        }

        _questsDialog.GetComponent<QuestsDialog>().Load();
    }

    /// <summary>
    /// Returns null before the quests dialog is first shown.
    /// </summary>
    public QuestsDialog GetQuestsDialog()
    {
        if(_questsDialog != null)
        {
            return _questsDialog.GetComponent<QuestsDialog>();
        }

        return null;
    }

    /// <summary>
    /// The first call only instantiates the sheet, which appears if the prefab is saved active;
    /// later calls flip its active state.
    /// </summary>
    public void ToggleReferenceSheet()
    {
        if (_referenceSheet)
        {
            _referenceSheet.SetActive(!_referenceSheet.activeSelf);
        }
        else
        {
            _referenceSheet = Instantiate(referenceSheetPrefab);
        }

        if(_referenceSheet.activeSelf)
        {
            if (MainMenuManager.instance.gameCanvasVisible == false)
            {
                _referenceSheet.transform.SetParent(dialogsParent, false);
            }
            else
            {
                _referenceSheet.transform.SetParent(gameDialogsParent, false);
            }

            // Don't show both Pause Dialog and Reference Sheet
            if(GameEngine.instance.pauseDialog.activeSelf)
            {
                GameEngine.instance.TogglePauseDialog();
            }

            // Quest progress is recorded on every opening, not just the first.
            QuestManager.instance.UpdateQuestProgress(Quest.QuestType.ViewRules);
        }
        else
        {
            // Only in the main menu does closing the sheet trigger the queued-dialog check.
            if (MainMenuManager.instance.gameCanvasVisible == false)
            {
                // Finished looking at rules; queue up a dialog if one needs to be shown
                MainMenuManager.instance.CheckAndShowAllDialogs(MainMenuManager.ShowDialogAfterAction.JustExitedRulesheet);
            }
        }
    }
}
