/*
 * Shows a fading panel of phase labels and highlights the label of the current phase. Init greys
 * every label and its parent Image, hides the panel and marks no phase as shown. ShowPhase greys
 * or fades out the previous label, then flashes and scales up the new one. It also registers a
 * fade-in, hold and fade-out sequence with AnimationManager2, whose final callback hides the panel
 * again.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using DG.Tweening;

public class PhaseDisplay : MonoBehaviour
{
    /// <summary>
    /// These values are used directly as indexes into texts.
    /// </summary>
    public static int CONQUER = 1;
    public static int WAR = 2;
    public static int SCORE = 3;
    public static int RESTORE = 4;
    public static int BUILD;

    public List<Text> texts;
    private Color32 offColor = new Color32(154,154,154,255);
    private Color32 onColor = new Color32(255, 221, 0, 255);

    private Color32 imageOffColor = new Color32(163, 163, 163, 255);
    private Color32 imageOnColor = new Color32(255, 255, 255, 255);

    public CanvasGroup group;
    /// <summary>
    /// Init sets this to -1 to mean that no phase is highlighted yet, so ShowPhase skips the step
    /// that un-highlights the previous label.
    /// </summary>
    public int currentPhase;
    public void Init()
    {
        // The object is activated for the loop and hidden again after it; only ShowPhase shows it.
        gameObject.SetActive(true);
        foreach (Text t in texts)
        {
            t.color = offColor;
            t.GetComponentInParent<Image>().color = imageOffColor;
        }
        gameObject.SetActive(false);
        currentPhase = -1;
    }

    public void ShowPhase(PendingAction2 invoker, int phase)
    {
        gameObject.SetActive(true);
        group.alpha = 0;
        float additionalOffset = 0f;
        if (currentPhase != -1)
        {
            // Moving back to an earlier phase, unless the current one is RESTORE, greys the old
            // label at once. Otherwise the old label fades out and the new label's animations are
            // delayed.
            if(phase < currentPhase && currentPhase != RESTORE)
            {
                texts[currentPhase].color = offColor;
                texts[currentPhase].GetComponentInParent<Image>().color = imageOffColor;
            }
            else
            {
                // fade pin
                Sequence pinChangeSequence = DOTween.Sequence().PrependInterval(AnimationManager2.PHASE_TRANSITION_DURATION * 0.12f).AppendInterval(AnimationManager2.PHASE_TRANSITION_DURATION * 0.12f).Append(texts[currentPhase].DOColor(offColor, AnimationManager2.PHASE_TRANSITION_DURATION * 0.25f));
                Sequence pinBackChangeSequence = DOTween.Sequence().PrependInterval(AnimationManager2.PHASE_TRANSITION_DURATION * 0.12f).AppendInterval(AnimationManager2.PHASE_TRANSITION_DURATION * 0.12f).Append(texts[currentPhase].GetComponentInParent<Image>().DOColor(imageOffColor, AnimationManager2.PHASE_TRANSITION_DURATION * 0.25f));
                
                // With duration D the old label fades from 0.24D to 0.49D, and the new label's
                // flash and scale move from 0.12D to 0.37D.
                additionalOffset += AnimationManager2.PHASE_TRANSITION_DURATION * 0.25f;
            }
        }
        currentPhase = phase;

        //flash pin
        Sequence pinFlashSequence = DOTween.Sequence().AppendInterval(AnimationManager2.PHASE_TRANSITION_DURATION * 0.12f).AppendInterval(additionalOffset).Append(texts[phase].GetComponentInParent<Image>().DOColor(imageOnColor, AnimationManager2.PHASE_TRANSITION_DURATION *0.5f));
        Sequence pinScaleSequence = DOTween.Sequence().AppendInterval(AnimationManager2.PHASE_TRANSITION_DURATION * 0.12f).AppendInterval(additionalOffset).Append(texts[phase].transform.DOScale(new Vector3(1.25f,1.25f,1.25f), AnimationManager2.PHASE_TRANSITION_DURATION * 0.25f).SetLoops(2, LoopType.Yoyo));

            //fade canvasGroup
        Sequence fadeSequence = DOTween.Sequence().
            Append(group.DOFade(1, AnimationManager2.PHASE_TRANSITION_DURATION * 0.12f))
            .AppendInterval(additionalOffset)
            .Append(texts[phase].DOColor(onColor, AnimationManager2.PHASE_TRANSITION_DURATION * 0.5f))
            .AppendInterval(AnimationManager2.PHASE_TRANSITION_DURATION * 0.25f)
            .Append(group.DOFade(0, AnimationManager2.PHASE_TRANSITION_DURATION * 0.12f))
            .AppendCallback(() => { texts[phase].transform.localScale = new Vector3(1, 1, 1); gameObject.SetActive(false); });

        // Only the fade sequence goes to the invoker, and the flash and scale sequences run
        // alongside it. Its length is 0.99D plus the offset. The final callback resets the label's
        // scale and hides the panel.
        AnimationManager2.AddTween(fadeSequence, invoker);
    }
}
