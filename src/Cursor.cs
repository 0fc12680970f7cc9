/*
 * Visual cursor whose active property drives it. Setting it true starts an endless spin and plays
 * the particle system, and setting it false kills the spin and stops the particles.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class Cursor : MonoBehaviour
{
    private Tween _currentTween;

    public Color color;
    private bool _active;
    public float idleMinScale = 0.25f;
    public float idleMaxScale = 0.5f;
    public float maxScale = 1;

    public ParticleSystem particle;

    Tween _tween;

    void Start()
    {
    }

    /// <summary>
    /// The null check keeps repeated activations from stacking looping rotations. The spin turns
    /// -360 degrees every 1.5 seconds, linear and looping forever (-1).
    /// </summary>
    void StartSpinning()
    {
        if (_tween == null)
        {
            _tween = transform.DORotate(new Vector3(0, 0, -360), 1.5f, RotateMode.LocalAxisAdd).SetLoops(-1, LoopType.Restart).SetEase(Ease.Linear);
        }
    }

    void StopSpinning()
    {
        if (_tween != null)
        {
            _tween.Kill();
            _tween = null;
        }
    }

    /// <summary>
    /// Kills every tween on the transform and also clears the stored spin reference, so a stale
    /// tween is never killed later.
    /// </summary>
    void OnDestroy()
    {
        transform.DOKill();

        StopSpinning();
    }

    public void StartIdle()
    {
    }

    public bool active
    {
        get
        {
            return _active;
        }
        set
        {
            _active = value;
            if (_active)
            {
                StartSpinning();
                particle.Play();
            }
            else if (!_active)
            {
                StopSpinning();
                particle.Stop();
            }
        }
    }

    public void ScaleToMax(float normalizedDistance)
    {
    }

    public void Flash(bool valid)
    {
    }

    public void Reset()
    {
    }

    public void MoveTo(Transform transform)
    {
    }
}
