/*
 * Builds a menu with one button per tutorial from TutorialManager's ordered list and marks each
 * button by the user's progress. Start creates the buttons through AddTutorial, which records each
 * one in tutorialForButton. RefreshUI then sets whether each button can be clicked and which icon
 * it shows: coins for the next tutorial to complete, a check for completed ones and a lock for the
 * rest. The tutorial, rulesheet, video and close handlers all hide the dialog through Close, and
 * the close handler also sets a user flag and asks the main menu to show follow-up dialogs.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TutorialDialog : MonoBehaviour
{
	public GameObject buttonPrefab;
	public Transform buttonContainer;
	public GameObject videoTutorialButton;
	public GameObject rulesheetTutorialButton;
	public GameObject closeButton;

	/// <summary>
	/// Lets RefreshUI find the tutorial behind each container child; children that AddTutorial did
	/// not create are skipped.
	/// </summary>
	private Dictionary<Button, Tutorial> tutorialForButton = new Dictionary<Button, Tutorial>();

	private FocusArrow _focusArrow;

	// Use this for initialization
	void Start ()
	{
		// Buttons are added in orderedTutorials order, so the container lists them in the same
		// order as TutorialManager.
		foreach (var tutorial in TutorialManager.instance.orderedTutorials)
		{
			AddTutorial(tutorial);
		}

		RefreshUI();
	}

	private void Awake()
	{
	}

	public void RefreshUI()
	{
		if (_focusArrow != null)
		{
			_focusArrow.Remove();
			_focusArrow = null;
		}
		// When this is null, every button that is still clickable gets a check.
		var nextTutorial = MainMenuManager.instance.user.GetNextTutorialToComplete();
		for (var i = 0; i < buttonContainer.childCount; i++)
		{
			var button = buttonContainer.GetChild(i).GetComponent<Button>();
			FilterButton filterButton = button.GetComponent<FilterButton>();
			Stat coinsStat = button.GetComponentInChildren<Stat>();
			if (button)
			{
				if (!tutorialForButton.ContainsKey(button)) continue;
				var tutorial = tutorialForButton[button];
				// A button can be clicked only if it is the next tutorial or is already completed.
				// For example, with three tutorials and only the first completed, the first shows
				// a check, the second shows coins and the third shows a lock.
				button.interactable = tutorial == nextTutorial || MainMenuManager.instance.user.CompletedTutorial(tutorial.id);
				if (button.interactable)
				{
					if (nextTutorial != null)
					{
						if (tutorial == nextTutorial)
						{
							SetCoins(filterButton, coinsStat);
						}
						else
						{
							SetCheck(filterButton, coinsStat);
						}
					}
					else
					{
						SetCheck(filterButton, coinsStat);
					}
				}
				else
				{
					SetLocked(filterButton, coinsStat);
				}
			}
		}
	}

	void SetCoins(FilterButton filterButton, Stat coinsStat)
	{
		filterButton.icon.enabled = false;
		// A coins stat is added only when the button has none yet, so repeated refreshes don't
		// stack stats.
		if (coinsStat == null)
		{
			Stat.AddStat(filterButton.icon.transform, MetagameManager.coinsPerTutorial, "COINS", null, null, StatSize.SIZE_CARD_STAT);
		}
	}

	void SetCheck(FilterButton filterButton, Stat coinsStat)
	{
		SpriteReferences.SetSprite("check", filterButton.icon);
		filterButton.icon.enabled = true;
		if (coinsStat != null)
		{
			// Removes the coin display from a tutorial that is no longer the next one to complete.
			Destroy(coinsStat.gameObject);
		}
	}
	void SetLocked(FilterButton filterButton, Stat coinsStat)
	{
		SpriteReferences.SetSprite("lockIcon", filterButton.icon);
		filterButton.icon.enabled = true;
		if (coinsStat != null)
		{
			Destroy(coinsStat.gameObject);
		}
	}

	private void AddTutorial(Tutorial tutorial)
	{
		var button = Instantiate(buttonPrefab).GetComponent<Button>();
		tutorialForButton[button] = tutorial;
		button.transform.SetParent(buttonContainer, false);
		button.GetComponentInChildren<Text>().text = tutorial.name;
		// The lambda captures this call's tutorial parameter, so each button starts its own
		// tutorial.
		button.GetComponent<Button>().onClick.AddListener(() =>
		{
			HandleButtonClick(tutorial);
		});
	}

	private void HandleButtonClick(Tutorial tutorial)
	{
		MainMenuManager.instance.StartTutorial(tutorial);
		Close();
	}

	public void HandleRulesheetButtonClick()
	{
		DialogManager.instance.ToggleReferenceSheet();
		Close();
	}
	public void HandleVideoButtonClick()
	{
		Close();
		MainMenuManager.instance.LaunchTutorialVideo();
	}
	public void HandleCloseButtonClick()
	{
		Close();
		
		// The flag is added only when it is missing, so closing the dialog again does not send it
		// again.
		if (!MainMenuManager.instance.user.HasFlag("NoShowNewUserScreen"))
		{
			GameSparksManager.instance.AddFlag("NoShowNewUserScreen", null);
		}
		MainMenuManager.instance.CheckAndShowAllDialogs(MainMenuManager.ShowDialogAfterAction.JustSkippedWelcomeScreen);
	}

	// Close the dialog
	private void Close()
	{
		gameObject.SetActive(false);
		if (_focusArrow != null)
		{
			_focusArrow.Remove();
			_focusArrow = null;
		}
	}
}
