/*
 * Maps sprite keys to sprites sized for a given width. A SpriteReferences component stores itself
 * in the static instance from its constructor and indexes spriteReferences by key in Start, which
 * must run before SetSprite. SetSprite then picks the sprite whose width matches the image rect
 * scaled by scaleFactor. Helpers derive type keys and run a scale-pop tween, and StatSizeData
 * holds a size and a font size.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
public struct SpriteReferenceSize
{
    public int width;
    public Sprite sprite;

    public SpriteReferenceSize(int width, Sprite sprite)
    {
        this.width = width;
        this.sprite = sprite;
    }
}

public class SpriteReferences : MonoBehaviour {
	public static SpriteReferences instance;
	
	private SpriteReferences() {
		instance = this;
	}

	public float scaleFactor; // multiply a rectTransform's width by this value to get the sprite width it needs
	public List<SpriteReference> spriteReferences;
	public bool usingHiResOnly;

	public Dictionary<string, SpriteReference> spriteReferenceDictionary;
	public Sprite notFoundSprite;
	public Sprite tooltipBGSprite;

	void Start() {
        spriteReferenceDictionary = new Dictionary<string,SpriteReference>();
        foreach(SpriteReference spriteRef in spriteReferences) {
            // Dictionary.Add throws on a repeated key, so each key may appear only once in the
            // list.
            spriteReferenceDictionary.Add(spriteRef.key,spriteRef);
        }
	}

	public static void SetSprite(string key, Image image) {
        int rectWidth = Mathf.FloorToInt(image.GetComponent<RectTransform>().sizeDelta.x);
        // The width must be a multiple of 10 and the scaled width a whole number. With scaleFactor
        // 1.5, width 130 gives 195 and passes; with scaleFactor 1.25, width 10 gives 12.5, whose
        // tenths digit 5 fails.
        if (rectWidth % 10 != 0)
        {
            LogError.Log("sprite reference " + key + " at rect width " + rectWidth + " not multiple of 10");
            image.sprite = instance.notFoundSprite;
            return;
        }

        float spriteWidth = instance.scaleFactor * rectWidth;
        if (Mathf.FloorToInt(spriteWidth * 10) % 10 != 0)
        {
            LogError.Log("sprite reference " + key + " at width " + spriteWidth + " not round number");
            image.sprite = instance.notFoundSprite;
            return;
        }

        if (instance.spriteReferenceDictionary.ContainsKey(key))
        {
            SpriteReference spriteReference = instance.spriteReferenceDictionary[key];
            foreach (SpriteReferenceSize size in spriteReference.sizes)
            {
                // Only an exact width match is used, and the sprite is assigned only when it
                // differs from the current one.
                if (size.width == spriteWidth)
                {
                    if (image.sprite != size.sprite)
                    {
                        image.sprite = size.sprite;
                    }
                    return;
                }
            }
        }
        
        // A missing match for defaultStatFrame falls back without a log.
        if (key != "defaultStatFrame")
        {
            LogError.Log("sprite reference " + key + " at width " + spriteWidth + " not found");
        }
		image.sprite = instance.notFoundSprite;
    }

    public static string GetSpriteKeyForType(string type)
    {
        // Ruins maps to Q; any other type uses its first character, so an empty type throws from
        // Substring.
        if(type == "Ruins") {
            return "Q";
        }
        return type.Substring(0,1);
    }

    public static string GetSpriteKeyForTypeBG(string type)
    {
        return GetSpriteKeyForType(type) + "BG";
    }

    public static void Pop(PendingAction2 invoker,Transform transform,Action onComplete) {
        // Scales to 2 and back in two legs of POP_DURATION each, then resets the scale to 1 and
        // calls onComplete; AnimationManager2 tracks the tween under invoker.
        Tween tween = transform.DOScale(new Vector3(2f,2f,1f),AnimationManager2.POP_DURATION).SetLoops(2,LoopType.Yoyo).OnComplete(delegate() {
            transform.localScale = new Vector3(1f,1f,1f);
            if(onComplete != null) {
                onComplete();
            }
        });
        AnimationManager2.AddTween(tween,invoker);
    }
}


public class StatSizeData
{
    public Vector2 size;
    public int fontSize;

    public StatSizeData(int width,int height,int fontSize)
    {
        this.size = new Vector2(width,height);
        this.fontSize = fontSize;
    }
}
