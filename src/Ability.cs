/*
 * Card abilities are driven by game triggers, and each trigger either applies the effect to target
 * cards or undoes it. Execute is the central path. It first undoes effects on cards that are no
 * longer valid, or on every card when the ability is blocked, discarded or hit by UNDO_ALL. It
 * then runs TriggerMatches, ConditionExists, IsComplete and CheckSequence, and finally FindTargets
 * and InvokeDoAbility, which calls the subclass DoAbility. trackedCardTargets and
 * activeCardTargets carry state between triggers and feed the completion and undo checks.
 * Subclasses use the Animate helpers, which queue actions on AnimationManager2 so that stat
 * changes land in callbacks after their icon flights.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using DG.Tweening;

public class Ability : MonoBehaviour
{
    /// <summary>
    /// Numbers the effect applies. The copy flags can overwrite them while the condition is checked
    /// and again for each target just before animating.
    /// </summary>
    public AbilityValue value = new AbilityValue();
    /// <summary>
    /// Filter that picks the affected cards. Init sets it to include this card and to use shuffled
    /// order unless leastRecent is set.
    /// </summary>
    public AbilityTarget target = new AbilityTarget();
    public AbilityTrigger trigger = AbilityTrigger.NONE;
    /// <summary>
    /// Second filter, of the same type as target, whose matches gate the ability. If absence is
    /// set, it gates on there being no matches. Its first match can supply copied values.
    /// </summary>
    public AbilityTarget condition = new AbilityTarget();
    public AbilitySequence sequence = new AbilitySequence();
    /// <summary>
    /// When true, every Execute compares activeCardTargets with a fresh unlimited target search and
    /// undoes any card that dropped out.
    /// </summary>
    public bool undoable;
    /// <summary>
    /// Set by a failed random-chance roll in CheckSequence. It blocks the ability until
    /// ResetTracking clears it.
    /// </summary>
    public bool turnedOffThisRound;
    /// <summary>
    /// Makes the random-chance roll happen only once between resets, so repeated triggers cannot
    /// re-roll a failure.
    /// </summary>
    public bool checkedRandomChance;

    /// <summary>
    /// Rebuilt on each Execute. It is also read by excludeConditionCards, by animateFromCondition,
    /// by the gold-from-condition-count option and by secondary focus.
    /// </summary>
    public List<Card> currentConditionCards = new List<Card>();
    public List<Card> currentTargetCards = new List<Card>();
    /// <summary>
    /// Every card targeted since the last reset that cleared it. Later target searches exclude
    /// these cards, and IsComplete counts them against maxCount. The field has no initializer, so
    /// ResetTracking or the undo pass assigns it.
    /// </summary>
    public List<Card> trackedCardTargets;
    /// <summary>
    /// Cards whose effect is currently applied and can still be undone. It is the subset of tracked
    /// cards that has not since been reverted.
    /// </summary>
    public List<Card> activeCardTargets;
    /// <summary>
    /// Only read in this class, by GetSecondaryFocusCards, which adds these cards to the focus
    /// highlight.
    /// </summary>
    public HashSet<Card> extraConditionCards = new HashSet<Card>();

    /// <summary>
    /// True from the start of InvokeDoAbility until a queued action clears it. The after check in
    /// CheckSequence does not count a running ability as complete.
    /// </summary>
    public bool isRunning;

    public virtual void Init()
    {
        // Registration order on the card matters: CheckSequence's after rule counts only abilities
        // listed before this one.
        this.GetComponent<Card>().abilities.Add(this);
        this.target.excludeSelf = false;
        this.target.mostRecent = false;
        // Conditions by default ignore this card and scan newest first, so the value copy in
        // ConditionExists takes the most recent match.
        this.condition.excludeSelf = true;
        this.condition.mostRecent = true;
        // For abilities without oncePerBuy or onceEver, this call creates the two tracking lists
        // that IsComplete and Execute read.
        this.ResetTracking();
    }
    
    /// <summary>
    /// Runs after the sequence settings are set. When the condition is the target, the condition
    /// uses the target's self and ordering defaults, so both searches see the same candidates.
    /// </summary>
    public virtual void PostInit()
    {
        if(this.sequence.conditionIsTarget)
        {
            this.condition.excludeSelf = false;
            this.condition.mostRecent = false;
        }
    }

    public void ResetTracking(bool rightBeforeFinalRound = false)
    {
        // Plain abilities forget their targets on every reset. oncePerBuy forgets them only when
        // rightBeforeFinalRound is passed. onceEver keeps them, so IsComplete stays true once
        // reached.
        if(!this.sequence.oncePerBuy && !this.sequence.onceEver)
        {
            this.trackedCardTargets = new List<Card>();
            this.activeCardTargets = new List<Card>();
        }
        else if(this.sequence.oncePerBuy && rightBeforeFinalRound)
        {
            this.trackedCardTargets = new List<Card>();
            this.activeCardTargets = new List<Card>();
        }
        // The turn-off and random-roll flags clear on every reset regardless of the once settings,
        // so a chance-based ability rolls again afterwards.
        this.turnedOffThisRound = false;
        this.checkedRandomChance = false;
        // The Unity null comparison also catches a destroyed component, so resets that run during
        // teardown skip the UI refresh.
        if(this != null && this.GetComponent<Card>() != null)
            this.GetComponent<Card>().RefreshAbilityVisibility();
    }

    // This is used to ensure the logic of the method isn't duplicate with the undo method, because mirroring changes to
    // both spots is a potential source of error
    public virtual void Execute(PendingAction2 invoker, AbilityTrigger trigger, AbilityTriggerer triggerer)
    {
        // Cleared up front so that focus and animation helpers never see lists left over from an
        // earlier trigger, even when this call returns early.
        this.currentTargetCards = new List<Card>();
        this.currentConditionCards = new List<Card>();
        if(this == null || this.GetComponent<Card>().destroyed)
            return;

        bool toUndo = false;
        // Forced undo happens in three cases: UNDO_ALL raised by this card, blocked abilities
        // unless unblockable, or a card discarded before resolution unless evenWhenDiscarded. All
        // active targets are reverted and nothing new is applied.
        if(trigger == AbilityTrigger.UNDO_ALL && triggerer.triggeringCard == this.GetComponent<Card>())
        {
            toUndo = true;
        }
        else if((this.GetComponent<Card>().abilitiesBlockedForRound && !this.sequence.unblockable) || 
            (this.GetComponent<Card>().discardedPreResolution && !this.sequence.evenWhenDiscarded))
        {
            toUndo = true;
        }

        if(toUndo)
        {
            if(this.undoable && this.activeCardTargets.Count > 0)
            {
                // The copy is taken before ResetTracking replaces the lists, so UndoAbility still
                // receives the cards and the tracking is already empty when it runs.
                List<Card> toUndoList = new List<Card>(this.activeCardTargets);
                this.ResetTracking();
                this.InvokeUndoAbility(invoker, toUndoList, trigger);
            }
            return;
        }

        // This recheck runs for every trigger, including CHECK_UNDO_ONLY. TriggerMatches rejects
        // that trigger below, so such a call performs only this undo step. Example: active [A,B]
        // and a fresh search finding [B,C] undoes A and leaves active as [B].
        if(this.undoable && !this.sequence.skipTargetUndoCheck)
        {
            List<Card> stillValidTargets = new List<Card>();
            List<Card> toUndoList = new List<Card>();
            List<Card> newTargetCards = new List<Card>();
            // findAll skips the count limits and the exclusion list is empty, so an active card
            // stays valid even when maxCount is already reached.
            FindTargets(this, this.target, out newTargetCards, new List<Card>(), triggerer, true);

            foreach(Card tempCard in this.activeCardTargets)
            {
                // The card is no longer a target, so undo
                if(!newTargetCards.Contains(tempCard))
                {
                    toUndoList.Add(tempCard);
                }
                else
                {
                    stillValidTargets.Add(tempCard);
                }
            }
            this.activeCardTargets = new List<Card>(stillValidTargets);

            // We only want to clear invalid for those abilities that don't otherwise have tracing 
            // that doesn't get cleared, e.g. Solar focus only works once ever
            if(this.sequence.switchTargetAndSelf || this.sequence.clearInvalidTargets)
            {
                // For the two listed settings, the tracked history is trimmed to the surviving
                // cards, so dropped cards can be targeted again later. Otherwise the history keeps
                // them.
                this.trackedCardTargets = new List<Card>(stillValidTargets);
            }
            if(toUndoList.Count > 0)
            {
                this.InvokeUndoAbility(invoker, toUndoList, trigger);
                // Queued on the same invoker so the visibility refresh follows the undo animations
                // that UndoAbility queued.
                AnimationManager2.AddAction(delegate (PendingAction2 tempInvoker) {
                    if(this != null && this.GetComponent<Card>() != null)
                        this.GetComponent<Card>().RefreshAbilityVisibility();
                }, invoker);
            }
        }

        // Without a trigger match, no effect is applied. The undo pass above has still run.
        if(!this.TriggerMatches(trigger, triggerer))
            return;
        
        // Besides answering yes or no, this call fills currentConditionCards, may copy stats into
        // value and may overwrite target.maxCount.
        bool conditionExists = this.ConditionExists(triggerer);
        if(!conditionExists)
        {
            // A condition that stopped holding reverts everything applied so far, as in the
            // forced-undo case.
            if(this.undoable && this.activeCardTargets.Count > 0)
            {
                List<Card> toUndoList = new List<Card>(this.activeCardTargets);
                this.ResetTracking();
                this.InvokeUndoAbility(invoker, toUndoList, trigger);
            }
            return;
        }
        if(this.IsComplete())
            return;
        if(!this.CheckSequence())
            return;

        // Tracked cards are excluded so one card is not hit twice, and they count toward maxCount.
        // Example: maxCount 3 with 1 tracked card lets at most 2 new cards be found.
        FindTargets(this, this.target, out this.currentTargetCards, this.trackedCardTargets, triggerer, false);
        this.InvokeDoAbility(invoker, this.currentTargetCards, trigger);
        // With doNotTrackTargets, the effect is applied but not recorded. Those cards are never
        // undone by the recheck and never advance IsComplete.
        if(!this.sequence.doNotTrackTargets && this.currentTargetCards.Count > 0)
        {
            this.trackedCardTargets.AddRange(this.currentTargetCards);
            this.activeCardTargets.AddRange(this.currentTargetCards);
            AnimationManager2.AddAction(delegate (PendingAction2 tempInvoker) {
                if(this != null && this.GetComponent<Card>() != null)
                    this.GetComponent<Card>().RefreshAbilityVisibility();
            }, invoker);
        }
    }

    private void InvokeDoAbility(PendingAction2 invoker, List<Card> targetCards, AbilityTrigger trigger)
    {
        // An empty target list produces no metrics, no toggle change and no running flag.
        if(targetCards.Count < 1)
            return;
        this.isRunning = true;
        // Setting toggleValue makes CheckSequence reject an isToggle ability until
        // InvokeUndoAbility clears it.
        this.sequence.toggleValue = true;
        // In the tutorial, an ability owned by the AI player raises a tutorial step before it
        // resolves.
        if(TutorialManager.instance.inTutorial && GetComponent<Card>().GetCurrentPlayer().GetComponent<AIPlayer>())
        {
            TutorialManager.instance.TriggerTutorial(TutorialTrigger.PRE_AI_ABILITY);
        }

        MetricsManager.instance.LogGameMetric(this.GetComponent<Card>().GetCurrentPlayer().userID, "AbilityActivated", targetCards.Count, this.GetComponent<Card>(), this);
        GameEngine.instance.stats.AddAbilityActivatedStat(this.GetComponent<Card>().GetCurrentPlayer(), this.GetComponent<Card>());

        this.DoAbility(invoker, targetCards, trigger);

        // Queued after whatever DoAbility queued on the same invoker, so isRunning stays true
        // while those actions are pending.
        AnimationManager2.AddAction(delegate (PendingAction2 tempInvoker)
        {
            this.isRunning = false;
        }, invoker);
    }

    private void InvokeUndoAbility(PendingAction2 invoker, List<Card> targetCards, AbilityTrigger trigger)
    {
        if(targetCards.Count < 1)
            return;
        // Clearing the toggle lets an isToggle ability fire again after it has been reverted.
        this.sequence.toggleValue = false;
        this.UndoAbility(invoker, targetCards, trigger);
    }

    /// <summary>
    /// Subclass hooks. The base versions do nothing, so a plain Ability only tracks targets.
    /// </summary>
    protected virtual void DoAbility(PendingAction2 invoker, List<Card> targetCards, AbilityTrigger trigger) {}
    protected virtual void UndoAbility(PendingAction2 invoker, List<Card> targetCards, AbilityTrigger trigger) { }

    /// <summary>
    /// Hook for cost modification. The base version returns the list it was given.
    /// </summary>
    public virtual List<string> ModifyCardCost(List<string> resources, List<Card> generator, List<string> generatedResources) { return resources; }

    /// <summary>
    /// Reports whether the ability could still fire this round. The phase checks assume the
    /// PhaseDisplay constants increase in phase order. Example: a CONQUER ability once the current
    /// phase is past CONQUER returns false. CheckSequence may roll the random chance as a side
    /// effect.
    /// </summary>
    public bool CanStillTriggerThisRound()
    {
        if(this.IsComplete())
            return false;
        if(!this.CheckSequence())
            return false;
        // After the end phase, only the completion and sequence checks apply.
        if(GameEngine.instance.afterEndPhase)
            return true;
        if(this.trigger == AbilityTrigger.CONQUER && GameEngine.instance.phaseDisplay.currentPhase > PhaseDisplay.CONQUER)
            return false;
        if(this.trigger == AbilityTrigger.POST_COMBAT && GameEngine.instance.phaseDisplay.currentPhase > PhaseDisplay.WAR)
            return false;
        if(this.trigger == AbilityTrigger.PRE_COMBAT && GameEngine.instance.phaseDisplay.currentPhase >= PhaseDisplay.WAR && GameEngine.instance.afterPreCombat)
            return false;
        if(this.trigger == AbilityTrigger.PRE_SACRIFICE && GameEngine.instance.phaseDisplay.currentPhase > PhaseDisplay.WAR)
            return false;
        if(this.trigger == AbilityTrigger.PRE_SCORING && GameEngine.instance.phaseDisplay.currentPhase > PhaseDisplay.SCORE)
            return false;
        return true;
    }
    public bool IsComplete()
    {
        // oncePerRound counts as finished after the first target.
        if(this.sequence.oncePerRound && this.trackedCardTargets.Count > 0)
            return true;
        // A maxCount of -1 means no limit. maxCountEqualsConditionCount is excluded because
        // ConditionExists rewrites maxCount on each check.
        if(this.target.maxCount == -1 || this.target.maxCountEqualsConditionCount)
            return false;
        // Example: with maxCount 2 and 2 tracked cards, the ability is complete.
        return (this.trackedCardTargets.Count >= this.target.maxCount);
    }

    public bool CheckSequence()
    {
        // The roll happens once per reset. Example: randomChance 0.25 and a roll of 0.6 turn the
        // ability off until ResetTracking. A chance of 1 or more never rolls.
        if(this.sequence.randomChance < 1 && !this.checkedRandomChance)
        {
            this.checkedRandomChance = true;
            if(GameRandom.RangeDouble(0, 1) > this.sequence.randomChance)
            {
                this.turnedOffThisRound = true;
            }
        }
        // whenBought allows only the turn the card was bought. A card that still sits under a
        // DrawPool is exempt.
        if(this.sequence.whenBought && GameEngine.instance.turnsTaken != this.GetComponent<Card>().turnBought && this.GetComponentInParent<DrawPool>() == null)
            return false;
        if(this.sequence.oncePerRound && this.trackedCardTargets.Count > 0)
            return false;
        if(this.sequence.isToggle && this.sequence.toggleValue)
            return false;
        if(this.turnedOffThisRound)
            return false;
        if(this.sequence.onlyDraftingTurns && !GameEngine.instance.IsDraftingTurn())
            return false;
        if(this.sequence.onlyNonDraftingTurns && GameEngine.instance.IsDraftingTurn())
            return false;
        if(this.sequence.notWhenCityFull && GameEngine.instance.cityFull)
            return false;
        if(this.sequence.onlyWhenCityFull && !GameEngine.instance.cityFull)
            return false;
        // Abilities on the same card that share an exclusiveKey block each other: once any sibling
        // is complete, this one cannot fire.
        if(this.sequence.exclusive)
        {
            foreach(Ability ability in this.GetComponent<Card>().abilities)
            {
                if(ability != this && ability.sequence.exclusive && ability.sequence.exclusiveKey == this.sequence.exclusiveKey && ability.IsComplete())
                {
                    return false;
                }
            }
        }
        // Counts completed, non-running abilities that come earlier in the card's list, and stops
        // at this one. Example: after 2 with one complete and one running predecessor counts 1, so
        // this ability waits.
        if(this.sequence.after > 0)
        {
            int abilitiesComplete = 0;
            foreach(Ability ability in this.GetComponent<Card>().abilities)
            {
                if(ability == this)
                    break;
                if(ability.IsComplete() && !ability.isRunning)
                {
                    abilitiesComplete++;
                }
            }
            if(abilitiesComplete < this.sequence.after)
                return false;
        }
        // Requires a nonzero savedAbilityValue, which AnimateStatAndCallback writes from the last
        // animated amount.
        if(this.sequence.hasSavedValue)
        {
            return (this.GetComponent<Card>().savedAbilityValue != 0);
        }
        return true;
    }

    public bool TriggerMatches(AbilityTrigger trigger, AbilityTriggerer triggerer)
    {
        // These two triggers are for undo processing only and never apply an effect.
        if(trigger == AbilityTrigger.CHECK_UNDO_ONLY || trigger == AbilityTrigger.UNDO_ALL)
            return false;
        // ALWAYS matches every other trigger. The exception is UndiscardCard, which ignores the
        // discard-before-resolution trigger.
        if(this.trigger == AbilityTrigger.ALWAYS)
        {
            if(this is UndiscardCard && trigger == AbilityTrigger.DISCARD_PRE_RESOLUTION)
                return false;
            return true;
        }
        if(this.trigger == trigger)
        {
            // CONQUER fires only for the player who owns this card.
            if(trigger == AbilityTrigger.CONQUER)
            {
                return (triggerer.triggeringPlayer == this.GetComponent<Card>().GetCurrentPlayer());
            }
            else if(triggerer.triggeringCard == this.GetComponent<Card>() || triggerer.triggeringCard == null || target.fromTriggeringCard)
            {
                return true;
            }
        }
        return false;
    }

    public bool ConditionExists(AbilityTriggerer triggerer)
    {
        // NONE and SELF always hold. The next four types compare owner and opponent totals, and
        // none of them searches cards.
        if(this.condition.type == AbilityTargetType.NONE || this.condition.type == AbilityTargetType.SELF)
            return true;
        if(this.condition.type == AbilityTargetType.WINNING)
        {
            return (this.GetComponent<Card>().GetCurrentPlayer().vp.amount > GameEngine.instance.GetOtherPlayer(this.GetComponent<Card>().GetCurrentPlayer()).vp.amount);
        }
        if(this.condition.type == AbilityTargetType.LOSING)
        {
            return (this.GetComponent<Card>().GetCurrentPlayer().vp.amount < GameEngine.instance.GetOtherPlayer(this.GetComponent<Card>().GetCurrentPlayer()).vp.amount);
        }
        if(this.condition.type == AbilityTargetType.RICHER)
        {
            return (this.GetComponent<Card>().GetCurrentPlayer().gold.amount > GameEngine.instance.GetOtherPlayer(this.GetComponent<Card>().GetCurrentPlayer()).gold.amount);
        }
        // The GOLD condition reads enemyPlayer, minValue and maxValue from target, not from
        // condition. A maxValue of -1 means no upper bound.
        if(this.condition.type == AbilityTargetType.GOLD)
        {
            int goldAmount = this.target.enemyPlayer ? GameEngine.instance.GetOtherPlayer(this.GetComponent<Card>().GetCurrentPlayer()).gold.amount : this.GetComponent<Card>().GetCurrentPlayer().gold.amount;
            return (goldAmount >= this.target.minValue && (this.target.maxValue == -1 || goldAmount <= this.target.maxValue));
        }

        FindTargets(this, this.condition, out this.currentConditionCards, new List<Card>(), triggerer, false);
        bool exists = false;
        // With absence, the condition holds only when nothing matches. Otherwise it needs at least
        // one match and at least minCount matches. Example: minCount 3 with 2 matches fails.
        if(this.condition.absence)
            exists = (this.currentConditionCards.Count == 0);
        else
            exists = (this.currentConditionCards.Count > 0 && this.currentConditionCards.Count >= this.condition.minCount);

        if(exists && this.currentConditionCards.Count > 0)
        {
            // The first match follows the search order, so with the default mostRecent order it is
            // the newest card. leastRecent takes the last card instead.
            Card useForValueCopy = this.currentConditionCards[0];
            if(this.condition.leastRecent)
                useForValueCopy = this.currentConditionCards[this.currentConditionCards.Count-1];
            CheckAndCopyValueFromCard(useForValueCopy, this.value.copyAttackFromCondition, this.value.copyCultureFromCondition, this.value.copyDurabilityFromCondition, this.value.copyDamageFromConditionAttack, false);
        }
        
        // Set even when the condition fails, so IsComplete and FindTargets see the latest count.
        if(this.target.maxCountEqualsConditionCount)
        {
            this.target.maxCount = this.currentConditionCards.Count;
        }
        return exists;
    }

    /// <summary>
    /// Each enabled flag overwrites the matching value field and sets its use flag, so
    /// AnimateAndBuffFromValue animates it. copyAttackFromCulture runs after copyAttack and wins if
    /// both are set.
    /// </summary>
    private void CheckAndCopyValueFromCard(Card card, bool copyAttack, bool copyCulture, bool copyDurability, bool copyDamageFromAttack, bool copyAttackFromCulture)
    {
        if(copyAttack)
        {
            // Waste or ruined cards supply their stats from before ruin, not their current ones.
            if(card.IsWasteOrRuins())
                this.value.attack = card.attackBeforeRuined;
            else
                this.value.attack = card.GetCurrentAttack(false);
            this.value.useAttack = true;
            ApplyCopiedValueAdjustments(ref this.value.attack);
        }
        if(copyCulture)
        {
            if(card.IsWasteOrRuins())
                this.value.culture = card.cultureBeforeRuined;
            else
                this.value.culture = card.GetCurrentCulture();
            this.value.useCulture = true;
            ApplyCopiedValueAdjustments(ref this.value.culture);
        }
        if(copyDurability)
        {
            this.value.durability = card.GetCurrentDurability(false);
            this.value.useDurability = true;
            ApplyCopiedValueAdjustments(ref this.value.durability);
        }
        if(copyDamageFromAttack)
        {
            this.value.damage = card.GetCurrentAttack(false);
            this.value.useDamage = true;
            ApplyCopiedValueAdjustments(ref this.value.damage);
        }
        if(copyAttackFromCulture)
        {
            this.value.attack = card.GetCurrentCulture();
            this.value.useAttack = true;
            ApplyCopiedValueAdjustments(ref this.value.attack);
        }
    }

    /// <summary>
    /// Applied in the order divide, multiply, negate. Example: 7 divided by 2 truncates to 3, times
    /// 3 gives 9, and negating gives -9. Truncation goes toward zero, so -7 becomes -3. A divisor
    /// of 0 or less skips the division.
    /// </summary>
    protected void ApplyCopiedValueAdjustments(ref int statValue)
    {
        if(this.value.divideValueBy > 0)
            statValue = (int) (statValue / (float) this.value.divideValueBy);
        if(this.value.multiplyValueBy != 1)
            statValue *= this.value.multiplyValueBy;
        if(this.value.negateValue)
            statValue = -statValue;
    }

    protected int GetRandomlyAdjustedValue(int statValue)
    {
        // A randomAdd of 0 skips the roll. Otherwise the bonus is added when the roll is at or
        // below randomAddChance.
        if(this.value.randomAdd != 0 && GameRandom.RangeDouble(0, 1) <= this.value.randomAddChance)
            statValue += this.value.randomAdd;
        return statValue;
    }

    /// <summary>
    /// Collects the cards that pass target. Candidates come from the triggering card, the draw
    /// pools or the districts, chosen by side. They are ordered, then filtered, and the loop stops
    /// early at the count limits unless findAll is set.
    /// </summary>
    public static void FindTargets(Ability ability, AbilityTarget target, out List<Card> targetCards, List<Card> excludeTargetCards, AbilityTriggerer triggerer, bool findAll)
    {
        targetCards = new List<Card>();
        List<Card> cardsToCheck = null;

        if(target.fromTriggeringCard)
        {
            // The triggering card is a candidate only when its owner fits the side setting.
            cardsToCheck = new List<Card>();
            // A trigger without a triggering card, such as the undo recheck, has no candidate.
            if(triggerer.triggeringCard == null) {}
            else if(target.side == AbilityTargetSide.FRIENDLY && triggerer.triggeringCard.GetCurrentPlayer() == ability.GetComponent<Card>().GetCurrentPlayer())
            {
                cardsToCheck.Add(triggerer.triggeringCard);
            }
            else if(target.side == AbilityTargetSide.ENEMIES && triggerer.triggeringCard.GetCurrentPlayer() != ability.GetComponent<Card>().GetCurrentPlayer())
            {
                cardsToCheck.Add(triggerer.triggeringCard);
            }
            else if(target.side == AbilityTargetSide.BOTH)
            {
                cardsToCheck.Add(triggerer.triggeringCard);
            }
        }
        else if(target.fromDrafted)
        {
            if(target.side == AbilityTargetSide.FRIENDLY)
            {
                cardsToCheck = new List<Card>(ability.GetComponent<Card>().GetCurrentPlayer().currentDrawPool.GetCards());
            }
            else if(target.side == AbilityTargetSide.ENEMIES)
            {
                cardsToCheck = new List<Card>(GameEngine.instance.GetOtherPlayer(ability.GetComponent<Card>().GetCurrentPlayer()).currentDrawPool.GetCards());
            }
            else if(target.side == AbilityTargetSide.BOTH)
            {
                cardsToCheck = new List<Card>(ability.GetComponent<Card>().GetCurrentPlayer().currentDrawPool.GetCards());
                cardsToCheck.AddRange(new List<Card>(GameEngine.instance.GetOtherPlayer(ability.GetComponent<Card>().GetCurrentPlayer()).currentDrawPool.GetCards()));
            }
        }
        else
        {
            // Here, we use district instead of raw children because the latter won't accurately reflect the illusion
            // for reveal effects
            if(target.side == AbilityTargetSide.FRIENDLY)
            {
                cardsToCheck = ability.GetComponent<Card>().GetCurrentPlayer().district.GetCards();
            }
            else if(target.side == AbilityTargetSide.ENEMIES)
            {
                cardsToCheck = GameEngine.instance.GetOtherPlayer(ability.GetComponent<Card>().GetCurrentPlayer()).district.GetCards();
            }
            else if(target.side == AbilityTargetSide.BOTH)
            {
                cardsToCheck = ability.GetComponent<Card>().GetCurrentPlayer().district.GetCards();
                cardsToCheck.AddRange(GameEngine.instance.GetOtherPlayer(ability.GetComponent<Card>().GetCurrentPlayer()).district.GetCards());
            }
        }

        // mostRecent reverses the candidate order. leastRecent keeps the given order. Otherwise
        // candidates are shuffled, so capped picks and stat ties are random.
        if(target.mostRecent)
        {
            // This will combine with any given ordering, e.g. by position
            cardsToCheck.Reverse();
        }
        else if(target.leastRecent) {}
        else
        {
            GameEngine.Shuffle(cardsToCheck, true);
        }

        foreach(Card tempCard in cardsToCheck)
        {
            // Destroyed cards are skipped here only. The highest and lowest scans below do not
            // skip them.
            if(tempCard.destroyed)
                continue;
            if(!findAll)
            {
                // The limit counts excluded cards too, since they are tracked targets, and
                // maxEachTrigger caps a single call. Example: maxCount 3 with 1 excluded card
                // stops after 2 finds.
                if((targetCards.Count + excludeTargetCards.Count >= target.maxCount && target.maxCount != -1) || (targetCards.Count >= target.maxEachTrigger && target.maxEachTrigger != -1))
                {
                    // This allows for target count to be differnet for skipping cards during selection vs. using some values from the actual
                    // number of cards used for conditions
                    if(target == ability.condition && (ability.target.maxCountEqualsConditionCount || ability.value.copyGoldFromConditionCount))
                    {}
                    else
                        break;
                }
            }
            // A card that fails any filter is dropped before its type is tested.
            if(!CheckTargetChecks(ability, target, tempCard, excludeTargetCards))
                continue;
            
            bool targetValid = false;

            if(target.type == AbilityTargetType.SELF)
                targetValid = (tempCard == ability.GetComponent<Card>());
            else if(target.type == AbilityTargetType.ANY)
                targetValid = true;
            else if(target.type == AbilityTargetType.CARD_TYPE)
                targetValid = (tempCard.type == target.cardType);
            else if(target.type == AbilityTargetType.ORDER)
            {
                // ORDER compares sibling positions. With sameAsSelf, the card must sit at this
                // card's index plus offset: this card at index 2 with offset 1 selects index 3.
                // Otherwise the index must fall between minValue and maxValue inclusive.
                if(target.sameAsSelf)
                    targetValid = (tempCard.transform.GetSiblingIndex() == ability.transform.GetSiblingIndex() + target.offset);
                else
                    targetValid = (tempCard.transform.GetSiblingIndex() >= target.minValue && tempCard.transform.GetSiblingIndex() <= target.maxValue);
            }
            else if(target.type == AbilityTargetType.ATTACK || target.type == AbilityTargetType.CULTURE || target.type == AbilityTargetType.DURABILITY)
            {
                // highest rescans every candidate that passes the filters and keeps the first one
                // with the greatest stat. Culture counts any nonzero value, while other stats must
                // be positive. Only that one card is valid, so at most one card can match per
                // call.
                if(target.highest)
                {
                    int highestValue = -99;
                    Card highestCard = null;
                    foreach(Card addedCard in cardsToCheck)
                    {
                        if(!CheckTargetChecks(ability, target, addedCard, excludeTargetCards))
                            continue;
                        int currentStatValue = addedCard.GetCurrentStatByAbilityTargetType(target.type, target.type == AbilityTargetType.CULTURE);
                        if((target.type == AbilityTargetType.CULTURE && currentStatValue != 0) || (target.type != AbilityTargetType.CULTURE && currentStatValue > 0))
                        {
                            if(currentStatValue > highestValue)
                            {
                                highestValue = currentStatValue;
                                highestCard = addedCard;
                            }
                        }
                    }
                    targetValid = (tempCard == highestCard);
                }
                else if(target.lowest)
                {
                    // The mirror of highest: the first candidate with the smallest qualifying
                    // stat, starting from 99.
                    int lowestValue = 99;
                    Card lowestCard = null;
                    foreach(Card addedCard in cardsToCheck)
                    {
                        if(!CheckTargetChecks(ability, target, addedCard, excludeTargetCards))
                            continue;
                        int currentStatValue = addedCard.GetCurrentStatByAbilityTargetType(target.type, target.type == AbilityTargetType.CULTURE);
                        if((target.type == AbilityTargetType.CULTURE && currentStatValue != 0) || (target.type != AbilityTargetType.CULTURE && currentStatValue > 0))
                        {
                            if(currentStatValue < lowestValue)
                            {
                                lowestValue = currentStatValue;
                                lowestCard = addedCard;
                            }
                        }
                    }
                    targetValid = (tempCard == lowestCard);
                }
                else
                {
                    // Plain range test on the stat, with a maxValue of -1 meaning no upper bound.
                    targetValid = (tempCard.GetCurrentStatByAbilityTargetType(target.type, target.type == AbilityTargetType.CULTURE) >= target.minValue && 
                        (target.maxValue == -1 || tempCard.GetCurrentStatByAbilityTargetType(target.type, target.type == AbilityTargetType.CULTURE) <= target.maxValue));
                }
            }

            if(targetValid)
            {
                targetCards.Add(tempCard);
            }
        }
    }

    /// <summary>
    /// Returns false at the first filter the card fails. FindTargets calls it for each candidate
    /// and again inside the highest and lowest scans.
    /// </summary>
    protected static bool CheckTargetChecks(Ability ability, AbilityTarget target, Card card, List<Card> excludeTargetCards)
    {
        if(excludeTargetCards.Contains(card))
            return false;
        // By default, cards discarded before resolution are excluded. includeDiscarded admits them
        // and onlyDiscarded requires them.
        if(!target.includeDiscarded && !target.onlyDiscarded && card.discardedPreResolution)
            return false;
        else if(target.onlyDiscarded && !card.discardedPreResolution)
            return false;
        if(ability is UndiscardCard && card.discardPending)
            return false;
        if(target.excludeSelf && card == ability.GetComponent<Card>())
            return false;
        if(target.whenBought && card.turnBought != GameEngine.instance.turnsTaken)
            return false;
        if(target.excludeNoAbilities && card.abilities.Count < 1)
            return false;
        if(target.excludeBlocked && card.abilitiesBlockedForRound)
            return false;
        if(target.excludeNoMoreAbilitiesThisRound && card.AbilitiesAreDoneThisRound(true))
            return false;
        if(target.damaged && card.damage < 1)
            return false;
        if(target.cultured && card.GetCurrentCulture() < 1)
            return false;
        if(target.attacker && card.GetCurrentAttack(false) < 1)
            return false;
        if(target.unshielded && card.shieldedStat)
            return false;
        if(target.excludeConditionCards && ability.currentConditionCards.Contains(card))
            return false;
        if(target.excludeUndraftable && card.undraftable)
            return false;
        // Two ability types add their own filters: ReplaceCard skips cards that already carry the
        // replacement ID, and GiveBuff with damage skips cards with no durability left.
        if(ability is ReplaceCard && card.cardID == ability.value.custom)
            return false;
        if(ability is GiveBuff && ability.value.damage > 0 && card.GetCurrentDurability(false) < 1)
            return false;
        // Keeps only cards that have at least one ability with the requested trigger.
        if(target.abilityTrigger != AbilityTrigger.NONE)
        {
            bool hasTrigger = false;
            foreach(Ability tempAbility in card.abilities)
            {
                if(tempAbility.trigger == target.abilityTrigger)
                {
                    hasTrigger = true;
                    break;
                }
            }
            if(!hasTrigger)
                return false;
        }
        return true;
    }

    /// <summary>
    /// Picks the card an icon flies from or to: this card by default, the first condition card with
    /// animateFromCondition, or the given card with animateFromTarget, which wins when both are
    /// set. animateFromCondition needs at least one condition card.
    /// </summary>
    protected Vector3 GetAnimationSourcePosition(Card target, string sourceSpriteKey = "", int? sourceValue = null)
    {
        Card sourceCard = this.GetComponent<Card>();
        if(sequence.animateFromCondition)
        {
            sourceCard = this.currentConditionCards[0];
        }

        if(sequence.animateFromTarget)
        {
            sourceCard = target;
        }

        // The position is taken in this order: the configured stat, the type stat, a special stat
        // whose sprite key matches with or without the Sm suffix, an icon in the ability text
        // matching key and value, and finally the text itself.
        if(sequence.animateFromStat != StatType.NONE)
        {
            return sourceCard.StatTypeToStat(sequence.animateFromStat).transform.position;
        }
        else if(sequence.animateFromType)
        {
            return sourceCard.typeStat.transform.position;
        }
        else if(sourceSpriteKey != string.Empty)
        {
            if(sourceCard.specialStats.Count > 0)
            {
                foreach(Stat stat in sourceCard.specialStats)
                {
                    if(stat.spriteKey == sourceSpriteKey || stat.spriteKey == sourceSpriteKey + "Sm")
                    {
                        return stat.transform.position;
                    }
                }
            }

            Stat iconStat = sourceCard.specialText.GetComponent<IconInText>().FindStat(sourceSpriteKey, sourceValue);
            if(iconStat != null)
            {
                return iconStat.transform.position;
            }
        }

        return sourceCard.specialText.transform.position;
    }

    /// <summary>
    /// Queues one action per target. Each action computes its gold when it runs, so the saved value
    /// and the condition count are read then, not when DoAbility is called.
    /// </summary>
    protected void AnimateAndMoveGoldFromValue(PendingAction2 invoker, List<Card> targetCards)
    {
        // For each animation, we add a callback which starts the next animation of the same type
        for(int i = 0; i < targetCards.Count; i++)
        {
            int localI = i;
            AnimationManager2.AddAction(delegate (PendingAction2 tempInvoker) {
                int goldAmount = GetRandomlyAdjustedValue(this.value.gold);
                // The saved value or the condition count replaces the randomly adjusted base gold,
                // and the copied-value adjustments apply to whichever was chosen.
                if(value.copyGoldFromSavedValue)
                {
                    goldAmount = this.GetComponent<Card>().savedAbilityValue;
                }
                else if(value.copyGoldFromConditionCount)
                {
                    goldAmount = this.currentConditionCards.Count;
                }
                ApplyCopiedValueAdjustments(ref goldAmount);

                Player targetPlayer = (this.target.enemyPlayer ? GameEngine.instance.GetOtherPlayer(this.GetComponent<Card>().GetCurrentPlayer()) : this.GetComponent<Card>().GetCurrentPlayer());
                Stat goldStat = targetPlayer.gold;
                // A loss is capped at the player's current gold: -5 against 3 gold becomes -3. The
                // icon flies from the gold stat to the card, and the change is applied as the
                // flight ends.
                if(goldAmount < 0)
                {
                    goldAmount = -Mathf.Min(Mathf.Abs(goldAmount), goldStat.amount);
                    AnimateStatAndCallback(tempInvoker, this, goldAmount, "GOLD", goldStat.transform.position, targetCards[localI], delegate(PendingAction2 tempInvoker2, int delta) {
                        goldStat.Add(tempInvoker2, delta);
                        targetPlayer.currentDrawPool.RefreshUI();}, true, false, true, null, StatSize.SIZE_FLYING, targetCards.Count);
                }
                else if(goldAmount > 0 || this.value.animateZero)
                {
                    AnimateStatAndCallback(tempInvoker, this, goldAmount, "GOLD", targetCards[localI], goldStat.transform.position, delegate(PendingAction2 tempInvoker2, int delta) {
                        goldStat.Add(tempInvoker2, delta);
                        targetPlayer.currentDrawPool.RefreshUI();}, false, false, true, null, StatSize.SIZE_FLYING, targetCards.Count);
                }

                if(goldAmount != 0 || this.value.animateZero)
                {
                    MetricsManager.instance.LogGameMetric(this.GetComponent<Card>().GetCurrentPlayer().userID, target.enemyPlayer ? "EnemyGoldFromAbility" : "GoldFromAbility", goldAmount, this.GetComponent<Card>(), this);
                }
        }, invoker);
        }
    }

    /// <summary>
    /// Moves income and resources to the owner's resource pool, not the target's. With undo set,
    /// the icons fly back and the resources are removed.
    /// </summary>
    protected void AnimateAndMoveIncomeAndResourcesFromValue(PendingAction2 invoker, List<Card> targetCards, bool undo)
    {
        int totalAnimations = 0;
        if(this.value.income != 0)
            totalAnimations++;
        totalAnimations += this.value.resources.Count;
        // Example: income 2 plus 2 resources on 3 targets gives 9 animations, which switches
        // AnimateStatAndCallback into multi-animation mode.
        totalAnimations *= targetCards.Count; // For each possible target

        // For each animation, we add a callback which starts the next animation of the same type
        for(int i = 0; i < targetCards.Count; i++)
        {
            int localI = i;
            AnimationManager2.AddAction(delegate (PendingAction2 tempInvoker) {
                ResourcePool resPool = this.GetComponent<Card>().GetCurrentPlayer().resourcePool;
                        int incomeAmount = this.value.income;
                        if(incomeAmount != 0)
                        {
                            if(undo)
                            {
                                AnimateStatAndCallback(tempInvoker, this, -incomeAmount, "INCOME", resPool.GetIncomeStat().transform.position, targetCards[localI], delegate(PendingAction2 tempInvoker2, int delta) {
                                    resPool.AddIncome(tempInvoker2, delta);}, true, false, false, null, StatSize.SIZE_FLYING, totalAnimations);
                            }
                            else
                            {
                                AnimateStatAndCallback(tempInvoker, this, incomeAmount, "INCOME", targetCards[localI], resPool.GetIncomeStat().transform.position, delegate(PendingAction2 tempInvoker2, int delta) {
                                    resPool.AddIncome(tempInvoker2, delta);}, false, false, true, null, StatSize.SIZE_FLYING, totalAnimations);
                            }
                        }

                        int resourceIndex = 0;
                        foreach(string resource in this.value.resources)
                        {
                            // Copies are captured so each queued callback adds its own resource
                            // rather than the loop's final one.
                            string localResource = resource;
                            int localResourceIndex = resourceIndex;
                            if(undo)
                            {
                                    AnimateStatAndCallback(tempInvoker, this, null, "r" + localResource[0], resPool.GetResourceStat(resource).transform.position, targetCards[localI], delegate(PendingAction2 unused, int delta) {
                                        resPool.RemoveResource(localResource);}, true, false, false, "resourceFrame", StatSize.SIZE_FLYING, totalAnimations);
                            }
                            else
                            {
                                    // Each resource flies to the next free slot position by its
                                    // index, so several resources land side by side.
                                    AnimateStatAndCallback(tempInvoker, this, null, "r" + localResource[0], targetCards[localI], resPool.GetPosOfNextStat(localResourceIndex), delegate(PendingAction2 unused, int delta) {
                                        resPool.AddResource(localResource);}, false, false, true, "resourceFrame", StatSize.SIZE_FLYING, totalAnimations);
                            }
                            resourceIndex++;
                        }
            }, invoker);
        }
    }

    /// <summary>
    /// Applies or reverts the attack, culture, durability and damage in value on each target. The
    /// undo path changes stats immediately. The apply path queues nested actions so that each stat
    /// flight follows the previous one.
    /// </summary>
    protected void AnimateAndBuffFromValue(PendingAction2 invoker, List<Card> targetCards, bool floatAnimation, bool permanent, bool undo)
    {
        int totalAnimations = 0;
        if(this.value.useAttack)
            totalAnimations++;
        if(this.value.useCulture)
            totalAnimations++;
        if(this.value.useDurability)
            totalAnimations++;
        if(this.value.useDamage)
            totalAnimations++;
        totalAnimations *= targetCards.Count; // For each possible target
        // Example: attack and culture on 2 targets give 4 animations, and stealing doubles that to
        // 8.
        if(this.value.isSteal)
            totalAnimations *= 2; // Two for each process currently, since two buffers are being involved

        foreach(Card tempTarget in targetCards)
        {
            Card localTargetCard = tempTarget;
            if(undo)
            {
                // Undo re-copies values from the target first, so the reverted amount matches the
                // target's current stats.
                this.CheckAndCopyValueFromCard(localTargetCard, this.value.copyAttackFromTarget, this.value.copyCultureFromTarget, this.value.copyDurabilityFromTarget, false, this.value.copyAttackFromTargetCulture);
                if(this.sequence.switchTargetAndSelf)
                    localTargetCard = this.GetComponent<Card>();
                // The undo applies the negated amounts only for non-INIT change types, and damage
                // is not reverted here.
                if(this.value.changeType != StatChangeType.INIT) // Some stat changes as signs associated with them in their display, so we want to undo that
                {
                    if(this.value.useAttack)
                        localTargetCard.AddStatChange(invoker, StatType.ATTACK, this.value.changeType, -GetRandomlyAdjustedValue(this.value.attack), permanent, this);
                    if(this.value.useCulture)
                        localTargetCard.AddStatChange(invoker, StatType.CULTURE, this.value.changeType, -GetRandomlyAdjustedValue(this.value.culture), permanent, this);
                    if(this.value.useDurability)
                        localTargetCard.AddStatChange(invoker, StatType.DURABILITY, this.value.changeType, -GetRandomlyAdjustedValue(this.value.durability), permanent, this);
                }
            }
            else
            {
                AnimationManager2.AddAction(delegate (PendingAction2 tempInvoker) {
                    // The copy happens when the action runs, after earlier queued changes. With
                    // switchTargetAndSelf, icons still start at the original target but the change
                    // lands on this card.
                    CheckAndCopyValueFromCard(localTargetCard, this.value.copyAttackFromTarget, this.value.copyCultureFromTarget, this.value.copyDurabilityFromTarget, false, this.value.copyAttackFromTargetCulture);
                    Card originalTarget = localTargetCard;
                    if(this.sequence.switchTargetAndSelf)
                        localTargetCard = this.GetComponent<Card>();
                        if(this.value.useAttack)
                        {
                            AnimationManager2.AddAction(delegate (PendingAction2 tempInvoker2) {
                                int attAmount = GetRandomlyAdjustedValue(value.attack);
                                AnimateStatAndCallback(tempInvoker2, this, attAmount, "ATTACK", originalTarget, localTargetCard.attStat.transform.position, this.CreateAnimateAndBuffStatCallbackForStatChange(localTargetCard, StatType.ATTACK, permanent), false, floatAnimation, true, null, StatSize.SIZE_FLYING, totalAnimations);
                                MetricsManager.instance.LogGameMetric(this.GetComponent<Card>().GetCurrentPlayer().userID, localTargetCard.GetCurrentPlayer() != this.GetComponent<Card>().GetCurrentPlayer() ? "EnemyAttackFromAbility" : "AttackFromAbility", attAmount, this.GetComponent<Card>(), this);
                            }, tempInvoker);
                        }
                        if(this.value.useCulture)
                        {
                            AnimationManager2.AddAction(delegate (PendingAction2 tempInvoker2) {
                                int cultureAmount = GetRandomlyAdjustedValue(value.culture);
                                AnimateStatAndCallback(tempInvoker2, this, cultureAmount, "CULTURE", originalTarget, localTargetCard.culStat.transform.position, this.CreateAnimateAndBuffStatCallbackForStatChange(localTargetCard, StatType.CULTURE, permanent), false, floatAnimation, true, null, StatSize.SIZE_FLYING, totalAnimations);
                                MetricsManager.instance.LogGameMetric(this.GetComponent<Card>().GetCurrentPlayer().userID, localTargetCard.GetCurrentPlayer() != this.GetComponent<Card>().GetCurrentPlayer() ? "EnemyCultureFromAbility" : "CultureFromAbility", cultureAmount, this.GetComponent<Card>(), this);

                                // A steal adds a second flight from the target to this card with
                                // the opposite sign, so the two changes on the two cards cancel in
                                // total.
                                if(value.isSteal)
                                {
                                    AnimationManager2.AddAction(delegate (PendingAction2 tempInvoker3) {
                                        cultureAmount = -cultureAmount;
                                        AnimateStatAndCallback(tempInvoker3, this, cultureAmount, "CULTURE", localTargetCard.culStat.transform.position, this.GetComponent<Card>().culStat.transform.position, this.CreateAnimateAndBuffStatCallbackForStatChange(this.GetComponent<Card>(), StatType.CULTURE, permanent), false, floatAnimation, true, null, StatSize.SIZE_FLYING, totalAnimations);
                                        MetricsManager.instance.LogGameMetric(this.GetComponent<Card>().GetCurrentPlayer().userID, "CultureFromAbility", cultureAmount, this.GetComponent<Card>(), this);
                                    }, tempInvoker2);
                                }
                            }, tempInvoker);
                        }
                        if(this.value.useDurability)
                        {
                            AnimationManager2.AddAction(delegate (PendingAction2 tempInvoker2) {
                                int durAmount = GetRandomlyAdjustedValue(value.durability);
                                AnimateStatAndCallback(tempInvoker2, this, durAmount, "DURABILITY", originalTarget, localTargetCard.durStat.transform.position, this.CreateAnimateAndBuffStatCallbackForStatChange(localTargetCard, StatType.DURABILITY, permanent), false, floatAnimation, true, null, StatSize.SIZE_FLYING, totalAnimations);
                                MetricsManager.instance.LogGameMetric(this.GetComponent<Card>().GetCurrentPlayer().userID, localTargetCard.GetCurrentPlayer() != this.GetComponent<Card>().GetCurrentPlayer() ? "EnemyDurabilityFromAbility" : "DurabilityFromAbility", durAmount, this.GetComponent<Card>(), this);
                            }, tempInvoker);
                        }

                    if(this.value.useDamage)
                    {
                        AnimationManager2.AddAction(delegate (PendingAction2 tempInvoker2) {
                            string spriteKey = "ATTACK";
                            int appliedDamage = GetRandomlyAdjustedValue(value.damage);
                            int animationAmount = appliedDamage;
                            Card damageTarget = localTargetCard;
                            // INIT with zero damage resets the damage counter. The flight shows
                            // the card's current damage with the durability icon.
                            if(this.value.changeType == StatChangeType.INIT && appliedDamage == 0)
                            {
                                spriteKey = "DURABILITY";
                                animationAmount = damageTarget.damage;
                            }
                            else if(appliedDamage < 0)
                            {
                                spriteKey = "DURABILITY";
                                animationAmount = -this.value.damage;
                            }
                            // The second condition here is temporary and hardcoded, because it suits Birdfolk's needs.  If other effects need it, we should flesh this out some more
                            else if(appliedDamage > 0 && this is GiveBuff)
                            {
                                // If there is any damage meter protecting another card, damage that card instead
                                List<Card> otherCards = damageTarget.GetCurrentPlayer().district.GetCards();
                                GameEngine.Shuffle(otherCards, true);
                                foreach(Card otherCard in otherCards)
                                {
                                    if(otherCard.damageMagnetStat && otherCard.GetCurrentDurability(false) > 0)
                                    {
                                        damageTarget = otherCard;
                                        break;
                                    }
                                }

                                // If there is an ability bonus for added damage, add the bonus here
                                if(this.GetComponent<Card>().abilityBonusStat && this.GetComponent<Card>().abilityBonusStat.amount != 0)
                                {
                                    animationAmount += this.GetComponent<Card>().abilityBonusStat.amount;
                                    appliedDamage = animationAmount;
                                    this.GetComponent<Card>().RemoveBonusStat(tempInvoker2, BonusStatType.ABILITY_BONUS);
                                }
                            }
                            AnimateStatAndCallback(tempInvoker2, this, animationAmount, spriteKey, originalTarget, damageTarget.durStat.transform.position, delegate(PendingAction2 tempInvoker3, int delta) {
                                if(this.value.changeType == StatChangeType.INIT && appliedDamage == 0)
                                {
                                    damageTarget.InitStatByType(tempInvoker3, StatType.DAMAGE, appliedDamage);
                                    MetricsManager.instance.LogGameMetric(this.GetComponent<Card>().GetCurrentPlayer().userID, damageTarget.GetCurrentPlayer() != this.GetComponent<Card>().GetCurrentPlayer() ? "EnemyDamageFromAbility" : "DamageFromAbility", -damageTarget.damage, this.GetComponent<Card>(), this);
                                }
                                else
                                {
                                    damageTarget.Damage(tempInvoker3, appliedDamage, false, true);
                                    MetricsManager.instance.LogGameMetric(this.GetComponent<Card>().GetCurrentPlayer().userID, damageTarget.GetCurrentPlayer() != this.GetComponent<Card>().GetCurrentPlayer() ? "EnemyDamageFromAbility" : "DamageFromAbility", appliedDamage, this.GetComponent<Card>(), this);
                                }
                            }, false, floatAnimation, true, null, StatSize.SIZE_FLYING, totalAnimations);
                        }, tempInvoker);
                    }
                }, invoker);
            }
        }
    }

    /// <summary>
    /// The returned callback either sets the stat outright for INIT or records a change with this
    /// ability as its source.
    /// </summary>
    private Action<PendingAction2, int> CreateAnimateAndBuffStatCallbackForStatChange(Card card, StatType statType, bool permanent)
    {
        return delegate(PendingAction2 tempInvoker, int delta) {
                if(this.value.changeType == StatChangeType.INIT)
                {
                    card.InitStatByType(tempInvoker, statType, delta);
                }
                else
                {
                    card.AddStatChange(tempInvoker, statType, this.value.changeType, delta, permanent, this);
                }};
    }
    
    /// <summary>
    /// This overload and the next resolve a card into a position through
    /// GetAnimationSourcePosition, passing the sprite key and amount so that a matching icon can be
    /// found.
    /// </summary>
    public static void AnimateStatAndCallback(PendingAction2 invoker, Ability ability, int? amount, string spriteKey, Card startCard, Vector3 end, 
    Action<PendingAction2, int> gainFunction, bool callbackFirst, bool floatAnimation, bool doFocus, string spriteFrameKey, StatSize statSize, int totalAnimations)
    {
        Vector3 start = ability.GetAnimationSourcePosition(startCard, spriteKey, amount);
        AnimateStatAndCallback(invoker, ability, amount, spriteKey, start, end, gainFunction, callbackFirst, floatAnimation, doFocus, spriteFrameKey, statSize, totalAnimations);
    }

    public static void AnimateStatAndCallback(PendingAction2 invoker, Ability ability, int? amount, string spriteKey, Vector3 start, Card endCard, 
        Action<PendingAction2, int> gainFunction, bool callbackFirst, bool floatAnimation, bool doFocus, string spriteFrameKey, StatSize statSize, int totalAnimations)
    {
        Vector3 end = ability.GetAnimationSourcePosition(endCard, spriteKey, amount);
        AnimateStatAndCallback(invoker, ability, amount, spriteKey, start, end, gainFunction, callbackFirst, floatAnimation, doFocus, spriteFrameKey, statSize, totalAnimations);
    }

    public static void AnimateStatAndCallback(PendingAction2 invoker, Ability ability, int? amount, string spriteKey, Vector3 start, Vector3 end, 
        Action<PendingAction2, int> gainFunction, bool callbackFirst, bool floatAnimation, bool doFocus, string spriteFrameKey, StatSize statSize, int totalAnimations)
    {
        if(ability && amount != null)
        {
            // The last non-null amount is stored on the card, where hasSavedValue and
            // copyGoldFromSavedValue read it.
            ability.GetComponent<Card>().savedAbilityValue = amount.Value;
        }

        bool samePosition = (start == end);
        if(samePosition || floatAnimation)
        {
            LogError.Log("AnimateStatAndCallback with floatAnimation for " + ability.GetComponent<Card>().cardID);
        }

        if(ability && doFocus)
        {
            FocusManager.instance.FocusCards(invoker, ability.GetComponent<Card>(), GetSecondaryFocusCards(ability), AnimationManager2.ABILITY_FOCUS_PAUSE_DELAY);
        }

        // The multi-animation flag is set before this flight and cleared by a later queued action,
        // which brackets the flight.
        if(totalAnimations > 1)
        {
            AnimationManager2.AddAction(delegate (PendingAction2 tempInvoker) {
                AnimationManager2.MULTI_ANIMATION = true; }, invoker);
        }

        AnimationManager2.AddAction(delegate (PendingAction2 tempInvoker) {
            float moveDuration = AnimationManager2.MOVE_DURATION;

            string changeToken = null;
            // DIVIDE changes label the icon as a fraction of the amount.
            if(ability && ability.value.changeType == StatChangeType.DIVIDE)
                changeToken = "1/" + amount;
            Stat floatingStat = Stat.AddStat(null, amount, spriteKey, changeToken, spriteFrameKey, statSize);
            // When callbackFirst is false, the gain is queued as its own action after the flight.
            // When it is true, the gain is the flight's completion callback. A null amount, used
            // for resource icons, passes a delta of 0.
            if(!callbackFirst)
            {
                FlyingIconManager.instance.FlyIcon(tempInvoker, floatingStat, start, end, 0f, moveDuration);
                AnimationManager2.AddAction(delegate (PendingAction2 tempInvoker2) {
                    gainFunction.Invoke(tempInvoker2, amount != null ? amount.Value : 0); }, tempInvoker);
            }
            else
            {
                FlyingIconManager.instance.FlyIcon(tempInvoker, floatingStat, start, end, 0f, moveDuration, delegate() {
                    gainFunction.Invoke(tempInvoker, amount != null ? amount.Value : 0); });
            }
        }, invoker);

        if(totalAnimations > 1)
        {
            AnimationManager2.AddAction(delegate (PendingAction2 tempInvoker) {
                AnimationManager2.MULTI_ANIMATION = false; }, invoker);
        }
    }

    /// <summary>
    /// The list returned is currentConditionCards itself, so the target and extra cards added here
    /// stay in currentConditionCards until Execute rebuilds it.
    /// </summary>
    protected static List<Card> GetSecondaryFocusCards(Ability ability)
    {
        List<Card> secondaryFocusCards = ability.currentConditionCards;
        if(ability.sequence.switchTargetAndSelf || ability.sequence.animateFromTarget)
        {
            foreach(Card tempCard in ability.currentTargetCards)
            {
                if(!secondaryFocusCards.Contains(tempCard))
                {
                    secondaryFocusCards.Add(tempCard);
                }
            }
        }
        foreach(Card tempCard in ability.extraConditionCards)
        {
            if(!secondaryFocusCards.Contains(tempCard))
            {
                secondaryFocusCards.Add(tempCard);
            }
        }
        return secondaryFocusCards;
    }
}
