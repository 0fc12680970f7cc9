/*
 * Contract for objects embedded in text that expose their GameObject.
 */
using UnityEngine;

public interface IEmbeddableInText
{
    GameObject GetGameObject();
}
