/*
 * Manages the "vs" marker and the two attacker stat containers of a conquest display. Reset puts
 * the marker back at local x -90 and releases every Stat found directly under either attacker
 * parent. AnimateVsTo slides the marker horizontally with a tween registered under the invoking
 * action.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class ConquestChests : MonoBehaviour
{
    public Transform chestsParent;
    public Transform player0Attackers;
    public Transform player1Attackers;
    public GameObject vsObject;

    public void Reset()
    {
        var pos = vsObject.transform.localPosition;
        pos.x = -90;
        vsObject.transform.localPosition = pos;

        // Stats are collected from both parents first and released afterwards, so no Release call
        // runs while the child transforms are being enumerated.
        var attackerStats = new List<Stat>();
        foreach(Transform child in player0Attackers)
        { 
            var statComponent = child.GetComponent<Stat>();
            if (statComponent)
            {
                attackerStats.Add(statComponent);
            }
        }

        foreach(Transform child in player1Attackers)
        { 
            var statComponent = child.GetComponent<Stat>();
            if (statComponent)
            {
                attackerStats.Add(statComponent);
            }
        }

        foreach(var stat in attackerStats)
        {
            stat.Release();
        }
    }

    /// <summary>
    /// Compares and moves only the world x coordinate. A tween is created only when x differs, so
    /// no zero-distance tween is registered for the invoker.
    /// </summary>
    public void AnimateVsTo(PendingAction2 invoker, Vector3 pos)
    {
        if (vsObject.transform.position.x != pos.x)
        {
            Tween vsTween = vsObject.transform.DOMoveX(pos.x, AnimationManager2.FAST_MOVE_DURATION);
            AnimationManager2.AddTween(vsTween, invoker);
        }
    }
}
