/*
 * Shows one emote bubble, made of the emote text and a rival card built from the given rival ID,
 * and destroys the whole object after a delay. Show starts a timed Close coroutine. CloseNow
 * starts another with no wait, and the shared _showing flag lets only the first one to finish
 * destroy the object.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System.Collections;

/*
 * Represents a RivalCard object that shows the other player's card image with an emotion bubble speaking.
 */
public class EmoteUI : MonoBehaviour {
    public GameObject rivalCardPrefab;
    public Transform rivalCardParent;
    public Text text;

    private GameObject _rivalCardObject;
    private bool _showing;

    public void Show(string emote, string rivalID, float closeDelay) {
        text.text = emote;
        _rivalCardObject = Instantiate(rivalCardPrefab, Vector3.zero, Quaternion.identity);
        RivalCard rivalCard = _rivalCardObject.GetComponent<RivalCard>();
        rivalCard.SetRivalID(rivalID);
        rivalCard.RefreshUI(null);
        _rivalCardObject.transform.SetParent(rivalCardParent, false);
        _showing = true;
        StartCoroutine(Close(closeDelay));
    }

    public void CloseNow() {
        StartCoroutine(Close(0));
    }

    public IEnumerator Close(float delay = 0) {
        Debug.Log(delay);
        // The flag is checked both before and after the wait, so a close that finished during the
        // delay stops the later one from acting again.
        if (!_showing) { yield break; }
        if (delay > 0) {
            yield return new WaitForSeconds(delay);
        }
        Debug.Log(delay);
        if (!_showing) { yield break; }
        Debug.Log(delay);
        _showing = false;
        Destroy(gameObject);
    }
}
