using UnityEngine;

/// <summary>
/// Same GetGameObject signature as IEmbeddableInText and ITooltipShower, so one method satisfies
/// all three on a class that implements them.
/// </summary>
public interface IPooledObject
{
    /// <summary>
    /// Automatically called by pool when the gameobject is taken from the pool
    /// </summary>
    void OnGetFromPool();

    /// <summary>
    /// Automatically called by pool when the gameobject is returned to the pool
    /// </summary>
    void OnReleaseToPool();

    /// <summary>
    /// Actually releases the gameobject back to its pool
    /// </summary>
    void Release();

    /// <summary>
    /// Returns the gameobject reference for this pooled object
    /// </summary>
    GameObject GetGameObject();
}
