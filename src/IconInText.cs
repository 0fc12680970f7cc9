/*
 * Turns inline markup in a UI Text into embedded icons. A token is a period, a one-letter code, a
 * one- or two-character value and a closing period, as in .g5. or .a12. GenerateStats creates a
 * Stat or phase indicator child for each recognised token, then swaps every token for a wide
 * invisible placeholder. PlaceStats waits for Unity's text layout and moves each icon, in order,
 * onto the hidden character of a placeholder. Init runs both steps, Reset and OnDestroy remove the
 * children, and FindStat finds a generated icon.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;

public class IconInText : MonoBehaviour
{
    /// <summary>
    /// Filled in text order by GenerateStats, and PlaceStats pairs the nth entry with the nth
    /// placeholder.
    /// </summary>
    List<IEmbeddableInText> embeddedIcons;
    
    public StatSize size;
    public int yOffset;
    private bool _inited = false;

    [HideInInspector]
    public Canvas canvas;
    [HideInInspector]
    public Card card;

    public bool autoIncreaseLineSpacing;


    public void Init(Canvas canvas, Card card = null, bool forceInit = true)
    {        
        // Coroutines cannot start on an inactive object, so nothing happens while it is inactive
        // and the text keeps its raw tokens.
        if (!gameObject.activeInHierarchy)
        {
            return;
        }
        if (forceInit)
        {
            Reset();
        }
        // Without forceInit, a repeat call only re-places the existing icons and leaves the
        // already rewritten text alone.
        if (_inited)
        {
            StartCoroutine(PlaceStats());
            return;
        }
        _inited = true;
        this.canvas = canvas;
        this.card = card;
        GenerateStats();

        StartCoroutine(PlaceStats());
    }


    private void GenerateStats()
    {                 
        embeddedIcons = new List<IEmbeddableInText>();
        Text text = GetComponent<Text>();

        // The loop ends two characters early because it reads text[i + 2], and it reads text[i +
        // 3] only after checking that i < Length - 3.
        for (int i = 1; i < text.text.Length - 2; i++)
        {
            if (text.text[i - 1] == '.')
            {
                if (text.text[i + 2] == '.' || ((i < (text.text.Length - 3)) && text.text[i + 3] == '.'))
                {
                    if (text.text[i] != ' ' && text.text[i] != '\n')
                    {
                        bool twoDigits = false;
                        // The value is two characters when the closing period sits at i + 3, as in
                        // .a12. with i on the 'a'.
                        if (text.text[i + 2] != '.' && text.text[i + 3] == '.')
                        {
                            twoDigits = true;
                        }                        
                        Stat stat = null;
                        CardPhaseIndicator phaseIndicator = null;

                        int? value = null;
                        string stringValue = text.text.Substring(i + 1, twoDigits ? 2 : 1);
                        // A single space as the value, as in .s ., gives an icon with no number.
                        if (stringValue != " ")
                        {
                            value = GameEngine.Parse(stringValue);
                        }

                        if (text.text[i] == 'g')
                        {
                            stat = Stat.AddStat(transform, value, "GOLD", null, null, size);                            
                        }
                        else if (text.text[i] == 'k')
                        {
                            stat = Stat.AddStat(transform, value, "COINS", null, null, size);
                        }
                        else if (text.text[i] == 'K')
                        {
                            // K scales its value by 100, so a parsed value of 3 shows 300 coins.
                            stat = Stat.AddStat(transform, value * 100, "COINS", null, null, size);
                        }
                        else if (text.text[i] == 'i')
                        {
                            stat = Stat.AddStat(transform, value, "INCOME", null, null, size);
                        }
                        else if (text.text[i] == 's')
                        {
                            if (stringValue != " ")
                            {
                                // Here the value is a rarity: it is cast to RarityEnum and looked
                                // up in scienceCostPerRarity to get the cost shown.
                                stat = Stat.AddStat(transform, MetagameManager.instance.scienceCostPerRarity[(RarityEnum)value.Value], "SCIENCE", null, null, size);
                            }
                            else
                            {
                                stat = Stat.AddStat(transform, null, "SCIENCE", null, null, size);
                            }

                        }
                        else if (text.text[i] == 'v')
                        {
                            // A question mark shows a '?' label in place of a number.
                            if (text.text.Substring(i + 1 , 1) == "?")
                            {
                                stat = Stat.AddStat(transform, null, "VP", "?", null, size);
                            }
                            else
                            {
                                stat = Stat.AddStat(transform, value, "VP", null, null, size);
                            }
                        }
                        else if (text.text[i] == 'r')
                        {
                            if (text.text.Substring(i + 1, 1) == "?")
                            {
                                stat = Stat.AddStat(transform, null, null, "?", "resourceFrame", size);
                            }
                            else
                            {
                                // Resource codes carry no number. The character after r, E or H
                                // becomes part of the sprite key, and only the frame differs
                                // between the three.
                                stat = Stat.AddStat(transform, null, "r" + text.text.Substring(i + 1, 1), null, "resourceFrame", size);
                            }
                        }
                        else if (text.text[i] == 'E')
                        {
                            stat = Stat.AddStat(transform, null, "r" + text.text.Substring(i + 1, 1), null, "resourceEnemyFrame", size);
                        }
                        else if (text.text[i] == 'H')
                        {
                            stat = Stat.AddStat(transform, null, "r" + text.text.Substring(i + 1, 1), null, "resourceHaveFrame", size);
                        }
                        else if (text.text[i] == 'a')
                        {
                            stat = Stat.AddStat(transform, value, "ATTACK", null, null, size);
                        }
                        else if (text.text[i] == 'd')
                        {
                            stat = Stat.AddStat(transform, value, "DURABILITY", null, null, size);
                        }
                        else if (text.text[i] == 'c')
                        {
                            stat = Stat.AddStat(transform, value, "CULTURE", null, null, size);
                        }
                        else if (text.text[i] == 'w')
                        {
                            // For w, the value character itself is the sprite key.
                            stat = Stat.AddStat(transform, null, new string(text.text[i + 1], 1), null, null, size);
                        }
                        else if (text.text[i] == 'p')
                        {
                            // Phase indicators come from the engine's prefab rather than
                            // Stat.AddStat, and are added to the list directly.
                            phaseIndicator = Instantiate(GameEngine.instance.phaseIndicatorPrefab).GetComponent<CardPhaseIndicator>();
                            phaseIndicator.transform.SetParent(transform, false);
                            phaseIndicator.phase = DeckManager.StringCodeToPhaseEnum(new string(text.text[i+1], 1));
                            phaseIndicator.RefreshUI();
                            embeddedIcons.Add(phaseIndicator);
                        }

                        if (stat != null)
                        {
                            embeddedIcons.Add(stat);
                        }
                    }
                }
            }
        }

        // Second pass: each four- or five-character span opening and closing with a period is
        // replaced by _replaceToken. The search resumes after the inserted text, so a placeholder
        // is never rescanned.
        int searchStart = 0;
        while (true)
        {
            int index = text.text.IndexOf('.', searchStart);
            if(index == -1)
            {
                break;
            }
            if (text.text.Length > index + 3 && text.text[index + 3] == '.' && text.text[index + 1] != ' ' && text.text[index + 1] != '\n')
            {               
                text.text = text.text.Substring(0, index) + _replaceToken + text.text.Substring(index + 4);
                searchStart = index + _replaceToken.Length;
            }
            else if(text.text.Length > index + 4 && text.text[index + 4] == '.' && text.text[index + 1] != ' ' && text.text[index + 1] != '\n')
            {                
                text.text = text.text.Substring(0, index) + _replaceToken + text.text.Substring(index + 5);
                searchStart = index + _replaceToken.Length;
            }
            else
            {
                searchStart = index + 1;
            }
        }
        // Two-character backslash-n sequences in the text become real line breaks.
        text.text = text.text.Replace("\\n", "\n");
        if(card)
        {
            // The rewritten text is stored on the card, and Reset clears it again.
            card.specialTextOverride = text.text;
        }
    }

    /// <summary>
    /// Two spaces on each side of an 'o' coloured with zero alpha, so the 'o' takes layout space
    /// but stays invisible.
    /// </summary>
    private string _replaceToken = "  <color=#00000000>o</color>  ";
    /// <summary>
    /// Offset of that 'o' inside _replaceToken: two spaces plus the 17-character opening color tag.
    /// </summary>
    private int _oIndex = 19;

    /// <summary>
    /// Lets placement be rerun from the component's context menu in the Inspector.
    /// </summary>
    [ContextMenu("PlaceStats")]
    public void EditorPlaceStats()
    {
        StartCoroutine(PlaceStats());
    }

    public void Reset()
    {
        if(card)
        {
            card.specialTextOverride = string.Empty;
        }
        RemoveAllIcons();
        _inited = false;
    }

    void OnDestroy()
    {
        RemoveAllIcons();
    }

    private void RemoveAllIcons()
    {
        // Children are gathered from the hierarchy rather than from embeddedIcons, so icons left
        // over from an earlier pass are removed too.
        embeddedIcons = new List<IEmbeddableInText>(GetComponentsInChildren<IEmbeddableInText>());
        foreach(IEmbeddableInText embeddedIcon in embeddedIcons)
        {
            if(embeddedIcon is Stat)
            {
                ((Stat)embeddedIcon).Release();
            }
            else if(embeddedIcon is CardPhaseIndicator)
            {
                Destroy(((CardPhaseIndicator)embeddedIcon).gameObject);
            }
        }
        embeddedIcons = new List<IEmbeddableInText>();
    }

    public Stat FindStat(string spriteKey, int? value)
    {
        if(embeddedIcons == null)
        {
            return null;
        }
        if(spriteKey == "abilityBonus")
        {
            spriteKey = "ATTACK";
        }
        // With a value, the first icon matching both key and amount wins. Otherwise, or if none
        // matches, the first icon with the key is returned, or null if there is none.
        if(value.HasValue)
        {
            foreach(IEmbeddableInText icon in embeddedIcons)
            {
                if(icon is Stat)
                {
                    Stat stat = (Stat)icon;
                    if(stat.spriteKey == spriteKey && stat.amount == value.Value)
                    {
                        return stat;
                    }
                }
            }
        }
        foreach (IEmbeddableInText icon in embeddedIcons)
        {
            if (icon is Stat)
            {
                Stat stat = (Stat)icon;
                if (stat.spriteKey == spriteKey)
                {
                    return stat;
                }
            }
        }
        return null;
    }
        
    private IEnumerator PlaceStats()
    {
        Text text = GetComponent<Text>();
        TextGenerator textGen = text.cachedTextGenerator;        

        while (true)
        {
            // Waiting one frame lets Unity lay out the text, so cachedTextGenerator holds current
            // lines and vertices.
            yield return new WaitForSeconds(0f);

            bool changedSpacing = false;
            if (autoIncreaseLineSpacing)
            {
                // Two-line text gets 1.25 line spacing and anything else gets 1.0. After a change
                // the layout is stale, so one more frame is awaited.
                if (textGen.lineCount == 2 && text.lineSpacing != 1.25f)
                {
                    text.lineSpacing = 1.25f;
                    changedSpacing = true;
                }
                else if (textGen.lineCount != 2 && text.lineSpacing != 1.0f)
                {
                    text.lineSpacing = 1.0f;
                    changedSpacing = true;
                }
            }

                if (changedSpacing)
            {
                yield return new WaitForSeconds(0f);
            }

            // A copy is consumed so that embeddedIcons stays intact for FindStat. If the copy runs
            // out it is refilled from child components, and the scan stops if there are none.
            List <IEmbeddableInText> embeddedIconsCopy = new List<IEmbeddableInText>(embeddedIcons);

            for (int i = 0; i < text.text.Length - 3; i++)
            {
                if (textGen.verts.Count > i * 3 && text.text.Length > i + (_replaceToken.Length - 1) && text.text.Substring(i, _replaceToken.Length) == _replaceToken)
                {
                    if (embeddedIconsCopy.Count == 0)
                    {
                        embeddedIconsCopy = new List<IEmbeddableInText>(GetComponentsInChildren<IEmbeddableInText>());
                    }
                    if (embeddedIconsCopy.Count == 0)
                    {
                        break;
                    }
                    IEmbeddableInText embeddableIcon = embeddedIconsCopy[0];
                    embeddedIconsCopy.RemoveAt(0);
                    // Moving i onto the hidden 'o' selects that character's quad and also makes
                    // the scan continue after it.
                    i = i + _oIndex;

                    if (textGen.verts.Count > i * 4 + 2)
                    {
                        // Each character has four vertices: index 0 is the upper-left corner and
                        // index 2 the lower-right.
                        Vector2 firstCharUpperLeft = new Vector2(textGen.verts[i * 4].position.x, textGen.verts[i * 4].position.y);
                        Vector2 firstCharLowerRight = new Vector2(textGen.verts[i * 4 + 2].position.x, textGen.verts[i * 4 + 2].position.y);

                        // The icon goes to the glyph's horizontal centre and bottom edge, divided
                        // by the canvas scale factor. With scale 2 and corners at x 100 and 120,
                        // localX is 55.
                        float localX = 1.0f / canvas.scaleFactor * (firstCharUpperLeft.x + firstCharLowerRight.x) / 2;
                        float localY = 1.0f / canvas.scaleFactor * (firstCharLowerRight.y);
                        localY += yOffset -1;
                        Vector3 mid = new Vector3(localX, localY);

                        embeddableIcon.GetGameObject().transform.localPosition = mid;
                    }
                    else
                    {
                        // Too few vertices means the placeholder lies past the laid-out
                        // characters, so the icon keeps its previous position.
                        LogError.Log("Text overflowing this card " + (card ? card.cardName : string.Empty), false);
                    }
                }
            }
            // Placement runs once; the loop only frames the waits above.
            break;
        }
    }
    
    /// <summary>
    /// Returns 0 for a non-digit, since TryParse sets its out value to zero on failure.
    /// </summary>
    private int Parse(char data)
    {
        int result;
        int.TryParse(new string(data, 1), out result);
        return result;
    }
}
