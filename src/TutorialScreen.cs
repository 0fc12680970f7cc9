/*
 * Shows one TutorialStep. It sets the step's text, parents itself and an optional extra prefab to
 * the manager's location anchors, and highlights game objects with focus rings or arrows. Show
 * also applies the step's effects on the game: forced draft cards, selection resets, a scripted
 * swipe by the remote player, suspended input and paused animation, with runtime setup hooks
 * before and after. RemoveScreen undoes the input and animation changes, clears highlights,
 * destroys the screen and reports to TutorialManager.OnRemoveScreen. Focus arrows live in a static
 * dictionary shared by all screens, so arrows marked noAutoDestroy carry into later steps until a
 * step removes them or the tutorial stops.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TutorialScreen : MonoBehaviour
{
	public Text titleText;
	public Text contentText;
	public Button doneButton;
	[HideInInspector] public TutorialStep step;

	/// <summary>
	/// Lets RemoveScreen resume input only when this screen was the one that suspended it.
	/// </summary>
	private bool _suspendedInput;
	public GameObject extraPrefab;

	private List<FocusRing> _focusRings = new List<FocusRing>();
	/// <summary>
	/// Static, so arrows outlive the screen that created them. The keys are target instances, so
	/// removeFocusTargets can only remove an arrow when given the same TutorialFocusTarget object.
	/// </summary>
	private static Dictionary<TutorialFocusTarget, FocusArrow> _focusArrows = new Dictionary<TutorialFocusTarget, FocusArrow>();

	public void Show()
	{
		if (step.runtimeStepSetupKey != null && step.runtimeStepSetupKey != string.Empty)
		{
			// Runs before the title and content are read, so any changes it makes to those fields
			// on the step are displayed.
			TutorialManager.instance.GetCurrentTutorial().RuntimeStepSetup(step, step.runtimeStepSetupKey, this);
		}

		titleText.text = step.title;
		contentText.text = step.content;
		// Turns literal backslash-n sequences in the content into real line breaks.
		contentText.text = contentText.text.Replace("\\n", "\n");

		if (step.showPrefab != null)
		{
			extraPrefab = Instantiate(step.showPrefab);
		}

		// Anchor the tutorial screen to the appropriate point.
		foreach (var location in TutorialManager.instance.locations)
		{
			// The loop has no break and checks every location, so the screen and the extra prefab
			// can anchor to different locations in one pass. If no location matches, the screen
			// keeps its current parent.
			if (location.location == step.location)
			{
				transform.SetParent(location.transform, false);
				transform.localPosition = new Vector3(0, 0, 0);
			}
			if (extraPrefab != null && location.location == step.prefabLocation)
			{
				extraPrefab.transform.SetParent(location.transform, false);
				extraPrefab.transform.localPosition = new Vector3(0, 0, 0);
			}
		}
		contentText.GetComponent<IconInText>().Init(contentText.GetComponentInParent<Canvas>(), null, true);

		// Remove any focus targets
		foreach (var removeTarget in step.removeFocusTargets)
		{
			if (_focusArrows.ContainsKey(removeTarget))
			{
				_focusArrows[removeTarget].Remove();
				_focusArrows.Remove(removeTarget);
			}
		}

		// Hide other focus target arrows
		if (step.hideOtherFocusArrows)
		{
			foreach (KeyValuePair<TutorialFocusTarget, FocusArrow> itr in _focusArrows)
			{
				itr.Value.Hide();
			}
		}
		if (step.doneTrigger != TutorialTrigger.TAP)
		{
			doneButton.gameObject.SetActive(false);
			GetComponent<InputFieldKeyboardHandler>().enabled = false;
		}
		else
		{
			// A tap step gets an arrow on its done button, keyed by a fresh target whose
			// noAutoDestroy is false, so RemoveScreen always removes that arrow.
			_focusArrows[new TutorialFocusTarget()] = FocusArrow.ShowArrowAt(doneButton.gameObject, 2f, 0f, 0f);
		}
		
		// show any focus targets
		foreach (TutorialFocusTarget focusTarget in step.focusTargets)
		{
			GameObject go = null;
			// Looked up for every target. It returns null when neither draftDirection nor
			// districtPos is set, or when the district holds too few cards.
			Card card = GetFocusCard(focusTarget);
			switch (focusTarget.targetEnum)
			{
				case TutorialFocusTargetEnum.VP:
					go = GameEngine.instance.GetPlayerByLocation(focusTarget.playerLocation).vp.gameObject;
					break;
				case TutorialFocusTargetEnum.GOLD:
					go = GameEngine.instance.GetPlayerByLocation(focusTarget.playerLocation).gold.gameObject;
					break;
				case TutorialFocusTargetEnum.CARD:
					go = card ? card.gameObject : null;
					break;
				case TutorialFocusTargetEnum.RESOURCE:
					go = GameEngine.instance.GetPlayerByLocation(focusTarget.playerLocation).resourcePool.GetStatAtPos(focusTarget.childPos).gameObject;
					break;
				case TutorialFocusTargetEnum.INCOME:
					go = GameEngine.instance.GetPlayerByLocation(focusTarget.playerLocation).resourcePool.GetIncomeStat().gameObject;
					break;
				case TutorialFocusTargetEnum.CARD_DISCOUNTS:
					// No childPos (-1) is the first of the card's stats; another must be a valid index into them, or this throws.
					go = card ? card.currentCostStats[Mathf.Max(0, focusTarget.childPos)].gameObject : null;
					break;
				case TutorialFocusTargetEnum.CARD_GOLD_COST:
					go = card ? card.GetGoldCostStat().gameObject : null;
					break;
				case TutorialFocusTargetEnum.COMBAT_DAMAGE:
					go = GameEngine.instance.GetPlayerByLocation(focusTarget.playerLocation).damagePos.gameObject;
					break;
				case TutorialFocusTargetEnum.CONQUEST_ATTACKS:
					// Any playerLocation other than 0 selects player 1's attackers.
					go = focusTarget.playerLocation == 0 ? GameEngine.instance.conquestChests.player0Attackers.gameObject : GameEngine.instance.conquestChests.player1Attackers.gameObject;
					break;
				case TutorialFocusTargetEnum.DURABILITY:
					go = card ? card.durStat.gameObject : null;
					break;
				case TutorialFocusTargetEnum.ATTACK:
					go = card ? card.attStat.gameObject : null;
					break;
				case TutorialFocusTargetEnum.CULTURE:
					go = card ? card.culStat.gameObject : null;
					break;
				case TutorialFocusTargetEnum.TYPE:
					go = card ? card.typeStat.gameObject : null;
					break;
				case TutorialFocusTargetEnum.ABILITIES:
					go = card ? card.specialText.gameObject : null;
					break;
				case TutorialFocusTargetEnum.GENERATOR_STATS:
					go = card ? card.specialStats[Mathf.Max(0, focusTarget.childPos)].gameObject : null;
					break;
				case TutorialFocusTargetEnum.DRAWPOOL:
					go = GameEngine.instance.GetPlayerByLocation(focusTarget.playerLocation).currentDrawPool.gameObject;
					break;
				case TutorialFocusTargetEnum.REFERENCE_CHILD:
					// Requires the step to have a showPrefab, and childPos is used here without
					// clamping.
					go = extraPrefab.transform.GetChild(focusTarget.childPos).gameObject;
					break;
				case TutorialFocusTargetEnum.MENU_BUTTON:
					go = GameEngine.instance.menuButton;
					break;
				case TutorialFocusTargetEnum.CHEST:
					go = DialogManager.instance.dialogsParent.GetComponentInChildren<Chest>().openButton.gameObject;
					break;
			}
			// Targets that resolve to nothing, such as a missing card, are skipped without a
			// highlight.
			if (go)
			{
				if (focusTarget.arrowNotRing)
				{
					_focusArrows[focusTarget] = FocusArrow.ShowArrowAt(go, 0.5f, 0f, 0f);
				}
				else
				{
					_focusRings.Add(FocusRing.FocusOn(null, go, true, true));
				}
			}
		}

		foreach (var cardID in step.draftCards)
		{
			// Queues these card IDs on the deck manager's forced draw list.
			DeckManager.instance.forceDrawDeck.Add(cardID);
		}

		if (step.trigger == TutorialTrigger.LEFT_DRAFT_CARD_TAPPED
		    || step.trigger == TutorialTrigger.RIGHT_DRAFT_CARD_TAPPED
		    || step.trigger == TutorialTrigger.BOTTOM_DRAFT_CARD_TAPPED
		    || step.trigger == TutorialTrigger.TOP_DRAFT_CARD_TAPPED)
		{
			// Reset the player's current selection
			GameEngine.instance.GetLocalPlayer().ResetSelection();
		}

		if (step.aiCardChoice != null && step.aiCardChoice != string.Empty)
		{
			GameEngine.instance.GetRemotePlayer().ResetSelection();
			Card aiCard = GameEngine.instance.GetRemotePlayer().currentDrawPool.FindCardByCardID(step.aiCardChoice);

			// Runs only when the remote player has a network player. It sends a swipe in the draft
			// direction of the first-choice card, or of the second-choice card when the first is
			// not found and a second is given.
			if (GameEngine.instance.GetRemotePlayer().networkPlayer != null)
			{
				if (aiCard)
				{
					GameEngine.instance.GetRemotePlayer().networkPlayer.SendData(NetworkPlayer.CreateRemoteCallData(RemoteCallType.TYPE_SWIPE, GameEngine.instance.GetRemotePlayer().currentDrawPool.GetDirectionOfCard(aiCard), 0), true);
				}
				else if (step.aiCardSecondChoice != null && step.aiCardSecondChoice != string.Empty)
				{
					aiCard = GameEngine.instance.GetRemotePlayer().currentDrawPool.FindCardByCardID(step.aiCardSecondChoice);
					GameEngine.instance.GetRemotePlayer().networkPlayer.SendData(NetworkPlayer.CreateRemoteCallData(RemoteCallType.TYPE_SWIPE, GameEngine.instance.GetRemotePlayer().currentDrawPool.GetDirectionOfCard(aiCard), 0), true);
				}
			}
		}
		// Skipped when input is already being queued, which leaves _suspendedInput false so
		// RemoveScreen won't resume input this screen didn't suspend.
		if (step.suspendInput && !GameEngine.instance.inputShouldBeQueued)
		{
			GameEngine.instance.SuspendInput();
			_suspendedInput = true;
		}
		if (step.pauseAnimation)
		{
			AnimationManager2.instance.paused = true;
		}
		if (step.runtimeStepPostSetupKey != null && step.runtimeStepPostSetupKey != string.Empty)
		{
			TutorialManager.instance.GetCurrentTutorial().RuntimeStepSetup(step, step.runtimeStepPostSetupKey, this);
		}
	}

	private Card GetFocusCard(TutorialFocusTarget focusTarget)
	{
		if (focusTarget.draftDirection != Direction.NONE)
		{
			return GameEngine.instance.GetPlayerByLocation(focusTarget.playerLocation).currentDrawPool.GetCardByDirection(focusTarget.draftDirection);
		}
		if (focusTarget.districtPos != -1)
		{
			if (GameEngine.instance.GetPlayerByLocation(focusTarget.playerLocation).district.GetCards().Count > focusTarget.districtPos)
			{
				return GameEngine.instance.GetPlayerByLocation(focusTarget.playerLocation).district.GetCards()[focusTarget.districtPos];
			}
		}
		return null;
	}

	public void OnClick()
	{
		if (step.doneTrigger == TutorialTrigger.TAP)
		{
			RemoveScreen();
		}
	}

	public void RemoveScreen()
	{
		// Resumes input only if this screen suspended it and input is still being queued.
		if (_suspendedInput && GameEngine.instance.inputShouldBeQueued)
		{
			GameEngine.instance.AcceptInput();
		}
		if (step.pauseAnimation)
		{
			AnimationManager2.instance.paused = false;
		}
		foreach (var focusRing in _focusRings)
		{
			focusRing.RemoveFocus(null);
		}
		// Builds a new dictionary instead of removing entries while enumerating, since a
		// Dictionary can't be changed during enumeration. Arrows marked noAutoDestroy are kept
		// unless the tutorial is stopping.
		Dictionary<TutorialFocusTarget, FocusArrow> newFocusArrows = new Dictionary<TutorialFocusTarget, FocusArrow>(); 
		foreach (KeyValuePair<TutorialFocusTarget, FocusArrow> itr in _focusArrows)
		{
			if (!itr.Key.noAutoDestroy || TutorialManager.instance.stopping)
			{
				itr.Value.Remove();
			}
			else
			{
				newFocusArrows[itr.Key] = itr.Value;
			}
		}
		_focusArrows = newFocusArrows;
		// Shows again the arrows this step hid in Show.
		if (step.hideOtherFocusArrows)
		{
			foreach (KeyValuePair<TutorialFocusTarget, FocusArrow> itr in _focusArrows)
			{
				itr.Value.Unhide();
			}
		}
		if (extraPrefab != null)
		{
			Destroy(extraPrefab);
			extraPrefab = null;
		}
		Destroy(gameObject);
		// While stopping, no chained step is passed on, so the tutorial ends with this screen.
		TutorialManager.instance.OnRemoveScreen(TutorialManager.instance.stopping ? null : step.triggerWhenComplete);
	}
}
