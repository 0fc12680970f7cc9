/*
 * On first enable, waits until the end of the frame and then gives each listed Image its sprite by
 * key through SpriteReferences. _setupDone is set only after the loop, so an object disabled
 * before then retries on its next enable.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;

public class ImageSetup : MonoBehaviour {
    public List<ImageSpriteKeyData> imagesToSetup;
    private bool _setupDone;

    [System.Serializable]
    public struct ImageSpriteKeyData
    {
        public Image image;
        public string spriteKey;
    }

    private void OnEnable()
    {
        if (!_setupDone)
        {
            StartCoroutine(SetSprites());
        }
    }
    
    private IEnumerator SetSprites()
    {
        yield return new WaitForEndOfFrame();

        foreach(ImageSpriteKeyData image in imagesToSetup)
        {
            SpriteReferences.SetSprite(image.spriteKey, image.image);
        }

        _setupDone = true;
    }

}
