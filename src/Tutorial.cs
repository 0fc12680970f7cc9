/*
 * Builds a tutorial as an ordered list of steps, some of them nested inside groups, which
 * subclasses fill in from their Setup override. While a group is open, between StartBuildingGroup
 * and FinishBuildingGroup, new steps go into that group's step list instead of the top-level
 * tutorialData list. GetLastStep and GetLastData read from the same place, so the helper methods
 * decorate whichever step was just added. A step with the AFTER_PREVIOUS trigger is linked from
 * the previous entry's triggerWhenComplete, which chains steps together. Flags live in a
 * dictionary that subclasses write and FlagSet reads.
 */
using System.Collections.Generic;
using UnityEngine;

public partial class Tutorial
{
    public enum TutorialFlag 
    {
        AUDIO_BUTTONS,
        NO_START_ROUND,
        HIDE_ECONOMY,
        HIDE_WAR,
        HIDE_SKILLS,
        END_AFTER_SCORING,
        END_AFTER_CONQUESTS,
        END_AFTER_REFILL_DISTRICT,
        END_AFTER_RESTORATION,
        SIX_CARDS_PER_DISTRICT,
    }

    public string name = "Old Tutorial";

    public string id = string.Empty;
    public List<TutorialData> tutorialData;

    public int stepNumberOffsetForMetrics;

    /// <summary>
    /// The group that currently receives new steps; null means steps go straight into tutorialData.
    /// </summary>
    protected TutorialGroup _settingUpGroup;
    /// <summary>
    /// Copied into each step when it is created, so changing it affects every step added afterwards
    /// until it is changed again.
    /// </summary>
    protected TutorialLocationEnum _settingUpLocation = TutorialLocationEnum.DISTRICT_1_RIGHT;
    /// <summary>
    /// Flags that were never set read as false through FlagSet.
    /// </summary>
    protected Dictionary<TutorialFlag, bool> flags = new Dictionary<TutorialFlag, bool>();
    
    protected void AddTutorialStep(string title, string content, TutorialTrigger trigger, bool suspendInput, bool pauseAnimation)
    {
        TutorialStep data = new TutorialStep();
        data.title = title;
        data.content = content;
        // Keeps the unmodified text, because content can be rewritten later, as TutorialAdvanced
        // does when it replaces the "{ability}" placeholder.
        data.originalContent = content;
        data.trigger = trigger;
        // The default is TAP; callers override it through GetLastStep after adding the step.
        data.doneTrigger = TutorialTrigger.TAP;
        data.location = _settingUpLocation;
        data.focusTargets = new List<TutorialFocusTarget>();
        data.draftCards = new List<string>();
        data.suspendInput = suspendInput;
        data.pauseAnimation = pauseAnimation;
        data.removeFocusTargets = new List<TutorialFocusTarget>();

        // The link is made before the new step is appended, so GetLastData still returns the
        // previous entry. An AFTER_PREVIOUS step can't be the first entry of the list or of a
        // fresh group, because Count - 1 would be -1 and the indexer throws.
        if(data.trigger == TutorialTrigger.AFTER_PREVIOUS)
        {
            GetLastData().triggerWhenComplete = data;
        }

        if(_settingUpGroup != null)
        {
            _settingUpGroup.steps.Add(data);
        }
        else
        {
            tutorialData.Add(data);
        }
    }

    protected void AddDraftCardToLastStep(string cardID)
    {
        GetLastStep().draftCards.Add(cardID);
    }

    protected void StartBuildingGroup()
    {
        _settingUpGroup = new TutorialGroup();
        _settingUpGroup.steps = new List<TutorialStep>();

        // The group is placed in tutorialData as soon as it is created, so it sits in the sequence
        // where StartBuildingGroup was called, and later steps reach it through the shared
        // reference.
        tutorialData.Add(_settingUpGroup);
    }

    protected TutorialStep GetLastStep()
    {
        if(_settingUpGroup != null)
        {
            return _settingUpGroup.steps[_settingUpGroup.steps.Count - 1];
        }
        // The as cast yields null when the last top-level entry is not a TutorialStep.
        return tutorialData[tutorialData.Count - 1] as TutorialStep;
    }

    /// <summary>
    /// Unlike GetLastStep, this returns the top-level entry whatever its kind, so an AFTER_PREVIOUS
    /// step added right after a finished group chains from the group itself.
    /// </summary>
    protected TutorialData GetLastData()
    {
        if(_settingUpGroup != null)
        {
            return _settingUpGroup.steps[_settingUpGroup.steps.Count - 1];
        }
        return tutorialData[tutorialData.Count - 1];
    }

    protected void FinishBuildingGroup()
    {
        // Only clears the pointer; the group stays in tutorialData.
        _settingUpGroup = null;
    }

    /// <summary>
    /// Adds two identical steps. The first is chained to the previous step, and the second waits
    /// for the given trigger. Both are flagged doNotRemove and finish when any draft card is
    /// tapped.
    /// </summary>
    protected void AddTapADifferentCardSteps(TutorialTrigger trigger)
    {
        AddTutorialStep("Cards", "Tap a different card now.", TutorialTrigger.AFTER_PREVIOUS, false, false);
        GetLastStep().doNotRemove = true;
        GetLastStep().doneTrigger = TutorialTrigger.ANY_DRAFT_CARD_TAPPED;
        AddTutorialStep("Cards", "Tap a different card now.", trigger, false, false);
        GetLastStep().doNotRemove = true;
        GetLastStep().doneTrigger = TutorialTrigger.ANY_DRAFT_CARD_TAPPED;
    }

    protected void ArrowAllDrawCards()
    {
        // Points at the same CARD target from all four sides, passing -1 as the fourth argument
        // where ArrowAllDistrictCards passes 0 through 7.
        GetLastStep().AddFocusArrow(TutorialFocusTargetEnum.CARD, 0, Direction.LEFT, -1, 0);
        GetLastStep().AddFocusArrow(TutorialFocusTargetEnum.CARD, 0, Direction.RIGHT, -1, 0);
        GetLastStep().AddFocusArrow(TutorialFocusTargetEnum.CARD, 0, Direction.UP, -1, 0);
        GetLastStep().AddFocusArrow(TutorialFocusTargetEnum.CARD, 0, Direction.DOWN, -1, 0);
    }

    protected void ArrowAllDistrictCards()
    {
        // Adds eight arrows with no direction, one for each index from 0 to 7.
        GetLastStep().AddFocusArrow(TutorialFocusTargetEnum.CARD, 0, Direction.NONE, 0, 0);
        GetLastStep().AddFocusArrow(TutorialFocusTargetEnum.CARD, 0, Direction.NONE, 1, 0);
        GetLastStep().AddFocusArrow(TutorialFocusTargetEnum.CARD, 0, Direction.NONE, 2, 0);
        GetLastStep().AddFocusArrow(TutorialFocusTargetEnum.CARD, 0, Direction.NONE, 3, 0);
        GetLastStep().AddFocusArrow(TutorialFocusTargetEnum.CARD, 0, Direction.NONE, 4, 0);
        GetLastStep().AddFocusArrow(TutorialFocusTargetEnum.CARD, 0, Direction.NONE, 5, 0);
        GetLastStep().AddFocusArrow(TutorialFocusTargetEnum.CARD, 0, Direction.NONE, 6, 0);
        GetLastStep().AddFocusArrow(TutorialFocusTargetEnum.CARD, 0, Direction.NONE, 7, 0);
    }

    public bool FlagSet(TutorialFlag flag)
    {
        // The ContainsKey check avoids a KeyNotFoundException for flags that were never set.
        return flags.ContainsKey(flag) && flags[flag];
    }

    public virtual void Setup()
    {
        
    }

    public virtual void RuntimeStepSetup(TutorialStep step, string key, TutorialScreen screen)
    {

    }

    /// <summary>
    /// For example, (true) gives "Click" and (false, true) gives "clicking"; capitalize only
    /// affects the first letter.
    /// </summary>
    public static string GetTapOrClickText(bool capitalize, bool ing = false)
    {
        string result = capitalize ? "Click" : "click";
        if(ing)
        {
            result += "ing";
        }
        return result;
    }
}
