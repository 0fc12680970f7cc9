/*
 * Shows or hides a glow particle effect on this object. StartGlow spawns the prefab as a child at
 * localPosition and does nothing while a glow exists. StopGlow stops and destroys it, so the next
 * StartGlow builds a fresh one.
 */
using UnityEngine;

public class GlowBadge : MonoBehaviour {
    public GameObject glowPrefab;

    private ParticleSystem _glow;

    public Vector3 localPosition;

    public void StartGlow()
    {
        if (!_glow)
        {
            _glow = Instantiate(glowPrefab).GetComponent<ParticleSystem>();
            _glow.transform.SetParent(transform, false);
            _glow.transform.localPosition = localPosition;
        }
    }

    public void StopGlow()
    {
        if (_glow)
        {
            _glow.Stop();
            Destroy(_glow.gameObject);
            _glow = null;
            
        }
    }
}
