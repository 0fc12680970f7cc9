/*
 * Runs queued animation steps as trees of PendingAction2 nodes and supplies their shared
 * durations. Each frame Update calls TryComplete on every root, so roots advance side by side
 * while each node orders its own children, and then drops the roots that report done. AddTween,
 * AddPause and AddAction hang a node under a parent or, when the parent is null, start a new root.
 * They all go through the static instance, so an AnimationManager2 must exist first. Each duration
 * is a base number of seconds scaled by GLOBAL_MULTIPLIER.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using DG.Tweening;
using Opencoding.Console;
using Opencoding.CommandHandlers;
using System.Linq;

public class AnimationManager2 : MonoBehaviour {
    /// <summary>
    /// Both Update and every TryComplete check this flag, so setting it freezes the whole queue,
    /// even midway through a frame.
    /// </summary>
    public bool paused = false;

    public List<PendingAction2> rootPendingActions = new List<PendingAction2>();

    public static bool CATCHING_UP = false;
    public static bool FORFEITING = false;
	public static bool MULTI_ANIMATION = false;

	public static float speedMultiplier = 1.0f;

    private const float _GLOBAL_MULTIPLIER = 1.0f;

    /// <summary>
    /// Base values are in seconds before scaling: with speedMultiplier 2 and MULTI_ANIMATION set,
    /// MOVE_DURATION is 0.65 × 2 × 0.75 = 0.975.
    /// </summary>
    public static float FLOATING_TEXT_DURATION { get { return 2f * GLOBAL_MULTIPLIER; } }
    public static float FASTEST_MOVE_DURATION { get { return 0.2f * GLOBAL_MULTIPLIER; } }
    public static float FAST_MOVE_DURATION { get { return 0.4f * GLOBAL_MULTIPLIER;} }
    public static float LANDING_MOVE_DURATION { get { return 0.4f * GLOBAL_MULTIPLIER; } }
    public static float LANDING_PAUSE { get { return 0.01f * GLOBAL_MULTIPLIER; } }
    public static float LANDING_DURATION { get { return 0.1f * GLOBAL_MULTIPLIER; } }
    public static float LANDING_SHAKE { get { return 0.3f * GLOBAL_MULTIPLIER; } }
    public static float DAMAGE_SHAKE { get { return 0.85f * GLOBAL_MULTIPLIER; } }
    public static float MOVE_DURATION { get { return 0.65f * GLOBAL_MULTIPLIER; } }
    public static float OVERLAP_DELAY { get { return 0.2f * GLOBAL_MULTIPLIER; } }
    public static float FAST_OVERLAP_DELAY { get { return 0.1f * GLOBAL_MULTIPLIER; } }
    public static float ABILITY_FOCUS_PAUSE_DELAY { get { return 0.35f * GLOBAL_MULTIPLIER; } }
    public static float ABILITY_END_DELAY { get { return 0.3f * GLOBAL_MULTIPLIER; } }
    public static float PURCHASE_FOCUS_PAUSE_DELAY { get { return 0.25f * GLOBAL_MULTIPLIER; } }
    public static float FOCUS_ON_DURATION { get { return 0.3f * GLOBAL_MULTIPLIER; } }
    public static float FOCUS_OFF_DURATION { get { return 0.2f * GLOBAL_MULTIPLIER; } }

    public static float FADE_DURATION { get { return 0.2f * GLOBAL_MULTIPLIER; } }

    public static float PHASE_PAUSE_DELAY { get { return 0.75f * GLOBAL_MULTIPLIER; } }

    public static float STATUS_MESSAGE_DURATION { get { return 0.045f * GLOBAL_MULTIPLIER; } }
    public static float MIN_STATUS_MESSAGE_DURATION { get { return 0.8f * GLOBAL_MULTIPLIER; } }
    public static float MAX_STATUS_MESSAGE_DURATION { get { return 1.8f * GLOBAL_MULTIPLIER; } }
    public static float POP_DURATION { get { return 0.2f * GLOBAL_MULTIPLIER; } }

    public static float REFRESH_UI_PAUSE { get { return 0.01f * GLOBAL_MULTIPLIER; } }
    public static float ECONOMY_MANIPULATION_PAUSE { get { return 0.2f * GLOBAL_MULTIPLIER; } }

    public static float COMBAT_POS_DURATION { get { return 0.5f * GLOBAL_MULTIPLIER; } }

    public static float PHASE_TRANSITION_DURATION { get { return 1.5f * GLOBAL_MULTIPLIER; } }

    public static float REVEAL_RIVAL_CARD_PAUSE { get { return 1.5f * GLOBAL_MULTIPLIER; } }

    /// <summary>
    /// Catch-up and forfeit are tested first, so they override multi-animation, and their tiny
    /// factor makes waits nearly instant without being zero. Off the game canvas, all flags and
    /// speedMultiplier are ignored.
    /// </summary>
    public static float GLOBAL_MULTIPLIER {
        get {
            if (MainMenuManager.instance.gameCanvasVisible) {
                if (CATCHING_UP || (FORFEITING)) return 0.000001f;

                if ((MULTI_ANIMATION)) return 1.0f * speedMultiplier * 0.75f;

                return 1.0f * speedMultiplier;
            } else {
                return 1.0f;
            }
        }
    }

    public static AnimationManager2 instance; //Singleton

    private AnimationManager2() {
        instance = this;
    }

    /// <summary>
    /// Drops every tree at once, so callbacks that have not started never run.
    /// </summary>
    public void RemoveAllPendingActions() {
        rootPendingActions = new List<PendingAction2>();
    }

    void Update() {
        // Let command console pause time.
        if (paused) {
            return;
        }

        if(rootPendingActions.Count < 1) {
            return;
        }

        // Finished roots are removed after the loop, because removing inside the indexed loop
        // would shift the list and skip the next root.
        List<PendingAction2> removeActions = new List<PendingAction2>();
        for(int i=0; i<rootPendingActions.Count; i++) {
            PendingAction2 root = rootPendingActions[i];
            if (root.TryComplete()) {
                removeActions.Add(root);
            }
            // A callback run by TryComplete can set paused; the remaining roots then wait, while
            // roots already finished this frame are still removed.
            if (paused) {
                break;
            }
        }

        foreach (PendingAction2 removeAction in removeActions) {
            rootPendingActions.Remove(removeAction);
        }
    }

    /// <summary>
    /// Contains searches only below each root, so a root itself never matches, and a finished node
    /// is gone because its parent removed it from childActions.
    /// </summary>
    public static bool IsActionActive(PendingAction2 action) {
        for(int i=0; i<instance.rootPendingActions.Count; i++) {
            if (instance.rootPendingActions[i].Contains(action)) return true;
        }
        return false;
    }


    /// <summary>
    /// A node with no callback or tween completes once it has no children, so attach children
    /// before the next Update or it is dropped.
    /// </summary>
    public static PendingAction2 GetNewRootAction() {
        PendingAction2 action = new PendingAction2();
        instance.rootPendingActions.Add(action);
        return action;
    }

    /// <summary>
    /// The sequence holds only the interval; the node blocks its parent's later children until the
    /// sequence is killed, which DOTween does on completion by default.
    /// </summary>
    public static PendingAction2 AddPause(float time, PendingAction2 parent) {
        Sequence sequence = DOTween.Sequence();
        sequence.PrependInterval(time);

        return AddTween(sequence, parent);
    }

    public static PendingAction2 AddTween (Tween tween, PendingAction2 parent) {
        PendingAction2 child = new PendingAction2();
        child.tween = tween;

        if(parent == null) {
            instance.rootPendingActions.Add(child);
        } else {
            parent.AddChild(child);
        }

        //Allows a cleaner way to remove refs at the end of things
        tween.OnKill(delegate() {
            child.tween = null;
        });

        return child;
    }

    /// <summary>
    /// The callback runs once, on the node's first TryComplete, and receives the node so it can
    /// attach children that must finish first. parallelizeChildren runs those children in order,
    /// stopping at the first unfinished one, or tries them all each frame.
    /// </summary>
    public static PendingAction2 AddAction(Action<PendingAction2> action, PendingAction2 parent, bool parallelizeChildren = false) {
        PendingAction2 child = new PendingAction2();
        child.action = action;

        if (parent == null) {
            instance.rootPendingActions.Add(child);
        } else {
            parent.AddChild(child);
        }

        child.parallelize = parallelizeChildren;

        return child;
    }
}
