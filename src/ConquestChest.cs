/*
 * Shows a chest labelled with a random conquest name at conquest start, then hides its label and
 * image, plays a particle burst and deactivates it at conquest end. Init must fill the shared name
 * pool before the first start.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class ConquestChest : MonoBehaviour
{
    public static List<string> names;

    public ParticleSystem particle;

    public static void Init ()
    { 
        names = new List<string> ("Pagos,Kanbu,Yares,Wahlia,Jeah,Kashire,Resa,Phodon,Talta,Uchisgend,Hok,Aqalo,Zhido,Merton,Crekrego,Yhing,Kurtos,Elodium".Split (','));
    }

    public void HandleStartConquest ()
    {
        string name = names [GameRandom.Range (0, names.Count, true)];
        // Removing the drawn name keeps it from being drawn again until Init refills the pool.
        names.Remove (name);
        // The chest may still be inactive from Hide or the end of the last conquest.
        GetComponentInChildren<Text> (true).text = name;
        GetComponentInChildren<Text> (true).enabled = true;
        GetComponent<Image> ().enabled = true;
        gameObject.SetActive (true);
    }

    public void Hide ()
    {
        gameObject.SetActive (false);
    }

    public void HandleEndConquest ()
    {
        GetComponentInChildren<Text> ().enabled = false;
        GetComponent<Image> ().enabled = false;

        particle.Play ();
        // Deactivation waits one particle duration so the burst can play on the still-active
        // object.
        DOTween.Sequence ().PrependInterval (particle.duration).AppendCallback (() => gameObject.SetActive (false));
    }
}
