using UnityEngine;
using System;
using DG.Tweening;
using System.Collections.Generic;


/// <summary>
/// Node in the animation tree; it completes once its callback has run, its tween has been killed
/// and every child has completed.
/// </summary>
public class PendingAction2 {

    //Tree structure, this kinda turned into a mess
    public PendingAction2 parentAction;
    public List<PendingAction2> childActions = new List<PendingAction2>();

    //Call back function to call
    public Action<PendingAction2> action;

    //Any tween to wait on before moving on
    public Tween tween;

    //Applicable to all of this actions childern, executes it at once instead of sequentially
    //does not apply to tweens
    public bool parallelize = false;

    //used to signal action has started.
    public bool started;

    public void AddChild(PendingAction2 element) {
        element.parentAction = this;
        childActions.Add(element);
    }

    public virtual bool TryComplete() {
        if (AnimationManager2.instance.paused) {
            return false;
        }
        if (action != null) {
            // A started node with an action still set means the callback has not returned, so it
            // is not run again.
            if (started)
                return false;

            started = true;
            action(this);
            // Action is cleared after the callback, so later frames skip straight to the tween and
            // child checks.
            action = null;
        }

        if (tween != null) {
            return false;
        }

        int childActionIndex = 0;
        // Completed children are removed without advancing the index; sequential mode stops at the
        // first unfinished child, parallel mode steps past it.
        while (childActions.Count > childActionIndex) {
            PendingAction2 childAction = childActions[childActionIndex];
            bool completed = childAction.TryComplete();
            if (completed) {
                childActions.Remove(childAction);
            } else {
                if (parallelize) childActionIndex++;
                if (!parallelize) break;
            }
            if (AnimationManager2.instance.paused) {
                break;
            }
        }

        // A node with no callback, no tween and no children completes on its first try.
        if (childActions.Count == 0) {
            return true;
        }

        return false;
    }

    public PendingAction2 FindRootAction() {
        if (parentAction != null) {
            return parentAction.FindRootAction();
        } else {
            return this;
        }
    }

    public bool Contains(PendingAction2 child) {
        foreach(PendingAction2 action in childActions) {
            if (action == child) return true;

            if (action.Contains(child)) return true;
        }
        return false;
    }
}
