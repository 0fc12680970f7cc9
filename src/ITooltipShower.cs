/*
 * Contract for tooltip sources handling pointer enter/exit and exposing their GameObject.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public interface ITooltipShower : IPointerEnterHandler, IPointerExitHandler
{
    GameObject GetGameObject();
}
