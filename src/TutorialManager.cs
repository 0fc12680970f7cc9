/*
 * Defines the data a tutorial is made of and the singleton that plays it. A Tutorial's
 * tutorialData list holds TutorialStep and TutorialGroup entries, and TriggerTutorial only ever
 * matches against the first entry, so entries play in order while the steps inside a group fire by
 * whichever trigger arrives. A matching step is removed from the data and shown on a new
 * TutorialScreen. When that screen is dismissed it calls OnRemoveScreen, which chains to its
 * triggerWhenComplete step. StartCurrentTutorial needs SetCurrentTutorial first, and StopTutorial
 * sets stopping, which blocks further triggers and chaining until the next start.
 */
using System.Collections.Generic;
using UnityEngine;

public class TutorialStep : TutorialData
{
	public string title;
	[TextArea(4, 10)]
	public string content;
	public string originalContent;
	public TutorialTrigger trigger;
	public TutorialTrigger doneTrigger;
	public TutorialLocationEnum location;
	public List<TutorialFocusTarget> focusTargets;
	public List<string> draftCards;
	public bool suspendInput;
	public bool pauseAnimation;
	public GameObject showPrefab;
	public TutorialLocationEnum prefabLocation = TutorialLocationEnum.DISTRICT_2_RIGHT;
	public bool doNotRemove;
	public string aiCardChoice;
	public string aiCardSecondChoice;
	public string runtimeStepSetupKey;
	public string runtimeStepPostSetupKey;

	public List<TutorialFocusTarget> removeFocusTargets;
	public bool hideOtherFocusArrows;

	/// <summary>
	/// The -1 defaults mean "none": GetFocusCard ignores a districtPos of -1, and the clamped stat
	/// lookups turn a childPos of -1 into index 0.
	/// </summary>
	public void AddFocusTarget(TutorialFocusTargetEnum targetEnum, int playerLocation, Direction draftDirection = Direction.NONE, int districtPos=-1, int childPos=-1)
	{
		TutorialFocusTarget target = new TutorialFocusTarget
		{
			targetEnum = targetEnum,
			playerLocation = playerLocation,
			draftDirection = draftDirection,
			districtPos = districtPos,
			childPos = childPos
		};
		focusTargets.Add(target);
	}
	public void AddFocusArrow(TutorialFocusTargetEnum targetEnum, int playerLocation, Direction draftDirection = Direction.NONE, int districtPos = -1, int childPos = -1)
	{
		AddFocusTarget(targetEnum, playerLocation, draftDirection, districtPos, childPos);
		// Relies on AddFocusTarget having just appended, so the last target is the one created
		// here.
		GetLastFocusTarget().arrowNotRing = true;
	}

	public TutorialFocusTarget GetLastFocusTarget()
	{
		return focusTargets[focusTargets.Count - 1];
	}
}

public class TutorialGroup : TutorialData
{
	public List<TutorialStep> steps;
}

public class TutorialFocusTarget
{
	public TutorialFocusTargetEnum targetEnum;
	public int playerLocation;
	public Direction draftDirection = Direction.NONE;
	public int districtPos = -1;
	/// <summary>
	/// The default here is 0, while AddFocusTarget passes -1 unless given a value.
	/// </summary>
	public int childPos;
	public bool arrowNotRing;
	public bool noAutoDestroy;
}

public class TutorialManager : MonoBehaviour
{
	public static TutorialManager instance;

	public List<Tutorial> orderedTutorials = new List<Tutorial>();

	public GameObject tutorialScreenPrefab;

	public List<TutorialLocation> locations;

	private TutorialScreen _currentScreen;
	public bool stopping;

	public bool hasPendingReward;

	private Tutorial _currentTutorial;

	/// <summary>
	/// Registers the singleton and fixes the order in which tutorials appear in the dialog.
	/// </summary>
	private TutorialManager()
	{
		instance = this;

		orderedTutorials.Add(new TutorialBasicsMerged());
		orderedTutorials.Add(new TutorialWar());
		orderedTutorials.Add(new TutorialEconomy());
	}

	public void SetCurrentTutorial(Tutorial tutorial)
	{
		_currentTutorial = tutorial;
	}

	public void StartCurrentTutorial()
	{
		stopping = false;
		hasPendingReward = false; // if we had a weird state somehow, reset it here to prevent us from getting confused
		// Throws unless SetCurrentTutorial has been called first.
		_currentTutorial.Setup();
	}
	public void StopTutorial()
	{
		stopping = true;
		if (_currentScreen)
		{
			_currentScreen.RemoveScreen();
		}
	}
	public void ClearTutorial()
	{
		_currentTutorial = null;
	}

	public bool inTutorial
	{
		get { return GetCurrentTutorial() != null; }
	}

	public bool inTutorialForFirstTime
	{
		get { return GetCurrentTutorial() != null && !MainMenuManager.instance.user.CompletedTutorial(GetCurrentTutorial().id); }
	}

	public Tutorial GetCurrentTutorial()
	{
		return _currentTutorial;
	}

	public void TriggerTutorial(TutorialTrigger trigger)
	{
		Tutorial currentTutorial = GetCurrentTutorial();
		if (currentTutorial == null || stopping)
		{
			return;
		}

		// A screen whose doneTrigger matches this event is dismissed before the new step is looked
		// up. Its removal may chain to its triggerWhenComplete step through OnRemoveScreen.
		if (_currentScreen && _currentScreen.step.doneTrigger == trigger)
		{
			_currentScreen.RemoveScreen();
		}

		// For example, if entry 0 is a group with steps triggered by A and B, event B shows B's
		// step. A step later in tutorialData can't fire until the entries before it are consumed.
		if (currentTutorial.tutorialData.Count > 0)
		{
			var firstData = currentTutorial.tutorialData[0];
			List<TutorialStep> steps = new List<TutorialStep>();
			if (firstData is TutorialStep)
			{
				steps.Add((TutorialStep)firstData);
			}
			else if (firstData is TutorialGroup)
			{
				steps.AddRange(((TutorialGroup)firstData).steps);
			}
			foreach (var step in steps)
			{
				if (step.trigger == trigger)
				{
					TriggerTutorialStep(step);
					break;
				}
			}
		}
		// After any other event, the method re-enters once with IMMEDIATE, so a step waiting on
		// IMMEDIATE that has just become first fires at once. An IMMEDIATE call does not recurse
		// again.
		if (trigger != TutorialTrigger.IMMEDIATE)
		{
			TriggerTutorial(TutorialTrigger.IMMEDIATE);
		}
	}

	private void TriggerTutorialStep(TutorialStep step)
	{
		if (GetCurrentTutorial() == null)
		{
			return;
		}
		var tutorialData = GetCurrentTutorial().tutorialData;
		// A top-level step is removed outright; any other step is treated as part of the group at
		// index 0.
		if (tutorialData.Contains(step))
		{
			tutorialData.Remove(step);
		}
		else if (tutorialData[0] is TutorialGroup)
		{
			TutorialGroup group = (TutorialGroup)tutorialData[0];
			// A doNotRemove step stays in its group and can be shown again each time its trigger
			// fires.
			if (!step.doNotRemove)
			{
				group.steps.Remove(step);
			}
			bool allDoNotRemove = true;
			foreach (var s in group.steps)
			{
				if (!s.doNotRemove)
				{
					allDoNotRemove = false;
					break;
				}
			}
			// The group is consumed once only doNotRemove steps remain, or none at all. Its
			// triggerWhenComplete moves to the step just shown, so the chain continues after this
			// screen closes.
			if (allDoNotRemove)
			{
				tutorialData.Remove(group);
				if (group.triggerWhenComplete != null)
				{
					step.triggerWhenComplete = group.triggerWhenComplete;
				}
			}
		}
		if (_currentScreen != null)
		{
			if (_currentScreen.step.triggerWhenComplete != null)
			{
				LogError.Log("Cannot show new screen with currently active screen that has a next screen attached " + _currentScreen.step.originalContent, true);
			}
			// RemoveScreen calls OnRemoveScreen with the old step's triggerWhenComplete, which
			// would show that step too; that is why the error above is logged when one is
			// attached.
			_currentScreen.RemoveScreen();
		}
		// The last step is shown: a tutorial done for the first time is stored on the account, and its coins are paid at game over.
		if (tutorialData.Count == 0 && inTutorialForFirstTime)
		{
			hasPendingReward = true;
			GameSparksManager.instance.SetTutorialCompleted(GetCurrentTutorial().id);
		}
		_currentScreen = Instantiate(tutorialScreenPrefab).GetComponent<TutorialScreen>();
		_currentScreen.step = step;
		_currentScreen.Show();

		if (GetCurrentTutorial() != null)
		{
			// The logged step number is the count of entries left plus the tutorial's offset. For
			// example, 3 left with an offset of 10 logs 13, and the number counts down as entries
			// are consumed.
			MetricsManager.instance.LogUserMetric("Tutorial", tutorialData.Count + GetCurrentTutorial().stepNumberOffsetForMetrics, GetCurrentTutorial().id, step.title);
		}
	}

	public bool HandleInput()
	{
		// Reports that the current screen is waiting for a tap to dismiss it.
		if (_currentScreen && _currentScreen.step.doneTrigger == TutorialTrigger.TAP)
		{
			return true;
		}
		return false;
	}

	public void OnRemoveScreen(TutorialStep triggerNext)
	{
		// Cleared before chaining so that TriggerTutorialStep does not try to remove the screen
		// that is already being destroyed.
		_currentScreen = null;
		if (triggerNext != null)
		{
			TriggerTutorialStep(triggerNext);
		}
	}

	public bool FlagSet(Tutorial.TutorialFlag flag)
	{
		// Returns false when no tutorial is running.
		return GetCurrentTutorial() != null && GetCurrentTutorial().FlagSet(flag);
	}
}
