/*
 * Sets up and drives the pre-game loadout screen, where the player picks a rival and sees that
 * rival's pinned cards, per-type card counts and locked card slots. Load must run first: it
 * settles the current rival and builds the filter buttons, stat icons, count labels and three
 * locked slots once, then fills them. Later calls to HandleFilterButtonClick, UpdatePinnedCards
 * and UpdateCardTypeCounts reuse those objects through the shared lists. The chosen rival is
 * written back to the user's rivalID each time it changes, and Play only proceeds when that rival
 * has pinned cards.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Lives on the dialog object, which the buttons hide with SetActive(false) rather than destroy, so
/// the built children persist between openings.
/// </summary>
public class LoadoutDialog : MonoBehaviour
{
    public Transform pinnedCardsParent;
    public Transform filterButtonsParent;
    public GameObject filterButtonPrefab;
    public Transform statsParent;
    public Transform labelsParent;

    public string currentRivalID;

    public System.Action onComplete;

    public GameObject textToDuplicateForLabels;

    public GameObject lockedSlotPrefab;

    public List<LockedRivalSlot> lockedSlots;

    public Transform lockedSlotsParent;

    /// <summary>
    /// One count label per entry of Card.ORDERED_TYPES, in the same order, so UpdateCardTypeCounts
    /// can index it by position.
    /// </summary>
    List<Text> labels = new List<Text>();
    List<Card> pinnedCards = new List<Card>();
    List<FilterButton> filterButtons = new List<FilterButton>();

    public Text descriptionText;
    public Text statsDescriptionText;

    public GameScrollbar scrollbar;

    /// <summary>
    /// On first run, meaning the user lacks the "FullLoadout" flag, the stats, labels, locked slots
    /// and scrollbar are hidden, and so is any rival button with no unlocked slots.
    /// </summary>
    public void Load()
    {
        bool onFirstRun = !MainMenuManager.instance.user.HasFlag("FullLoadout");

        currentRivalID = MainMenuManager.instance.user.rivalID;
        // Falls back to the first rival when none is stored or the stored one has no unlocked
        // slots, and saves that choice on the user.
        if (currentRivalID == null || currentRivalID == string.Empty || MainMenuManager.instance.user.GetSlotsUnlockedForRival(currentRivalID) < 1)
        {
            currentRivalID = GameData.instance.rivals[0].rivalID;
            MainMenuManager.instance.user.rivalID = currentRivalID;
        }

        // The childCount check builds the buttons only on the first Load, so reopening the dialog
        // does not duplicate them.
        if (filterButtonsParent.childCount == 0)
        {
            foreach (Rival rival in GameData.instance.rivals)
            {
                FilterButton fb = Instantiate(filterButtonPrefab).GetComponent<FilterButton>();
                filterButtons.Add(fb);
                fb.Init(rival, rival.rivalName, Rival.RivalIDToSpriteKey(rival.rivalID), "rivalCardFrame" + MetagameManager.RarityToString(rival.rarity), HandleFilterButtonClick, true);
                fb.GetComponent<RivalFace>().rivalID = rival.rivalID;
                fb.RefreshUI();

                fb.transform.SetParent(filterButtonsParent, false);
            }
        }

        // This must come before reading FilterButton.selected below, because RefreshButtons is
        // what points selected at the current rival's button.
        RefreshButtons();

        foreach (FilterButton fb in filterButtons)
        {
            if (onFirstRun && MainMenuManager.instance.user.GetSlotsUnlockedForRival(((Rival)fb.customData).rivalID) == 0)
            {
                fb.gameObject.SetActive(false);
            }
            else
            {
                fb.gameObject.SetActive(true);
            }
        }

        ScrollRect sr = filterButtonsParent.parent.GetComponent<ScrollRect>();
        RectTransform rect = FilterButton.selected.GetComponent<RectTransform>();

        // On first run the list scrolls to the first rival instead of the selected one.
        if (onFirstRun)
        {
            rect = filterButtons[0].GetComponent<RectTransform>();
        }

        if (rect != null)
        {
            // Passing 1 column makes each button its own row in CenterToItem.
            StartCoroutine(CenterToItem(sr, rect, 1));
        }

        if (statsParent.childCount == 0)
        {
            foreach (string type in Card.ORDERED_TYPES)
            {
                Stat.AddStat(statsParent, null, SpriteReferences.GetSpriteKeyForType(type), null, null, StatSize.SIZE_LARGE);
                Text label = Instantiate(textToDuplicateForLabels).GetComponent<Text>();
                label.text = "0";
                labels.Add(label);
                label.transform.SetParent(labelsParent, false);
            }
        }

        statsParent.gameObject.SetActive(!onFirstRun);
        labelsParent.gameObject.SetActive(!onFirstRun);
        statsDescriptionText.gameObject.SetActive(!onFirstRun);

        // Exactly three slots are made, matching the fixed loop of three in UpdatePinnedCards.
        if (lockedSlots.Count == 0)
        {
            for (int i = 0; i < 3; i++)
            {
                LockedRivalSlot lockedSlot = Instantiate(lockedSlotPrefab).GetComponent<LockedRivalSlot>();
                lockedSlot.transform.SetParent(lockedSlotsParent, false);
                lockedSlot.gameObject.SetActive(false);
                lockedSlots.Add(lockedSlot);
            }
        }
        lockedSlotsParent.gameObject.SetActive(!onFirstRun);

        UpdateCardTypeCounts();
        UpdatePinnedCards();

        scrollbar.gameObject.SetActive(!onFirstRun);
    }

    /// <summary>
    /// Receives the Rival object that was attached to the button in Init. It saves the choice, then
    /// rebuilds the cards before updating the highlight.
    /// </summary>
    public void HandleFilterButtonClick(object selected)
    {
        currentRivalID = ((Rival)selected).rivalID;
        MainMenuManager.instance.user.rivalID = currentRivalID;
        UpdatePinnedCards();
        RefreshButtons();
    }

    /// <summary>
    /// If no button matches currentRivalID, selected keeps its earlier value. Every button is
    /// refreshed so the old highlight clears as well.
    /// </summary>
    void RefreshButtons()
    {
        foreach (FilterButton fb in filterButtons)
        {
            if (((Rival)fb.customData).rivalID == currentRivalID)
            {
                FilterButton.selected = fb;
            }
            fb.RefreshUI();
        }
    }

    /// <summary>
    /// Counts the starter cards plus the user's unlocked cards by type. Every type in ORDERED_TYPES
    /// needs at least one card, as the dictionary indexer throws KeyNotFoundException for a missing
    /// key.
    /// </summary>
    void UpdateCardTypeCounts()
    {
        Dictionary<string, int> typeCounts = new Dictionary<string, int>();
        List<string> allCards = GameData.instance.GetStarterCards();
        allCards.AddRange(MainMenuManager.instance.user.unlockedCards);

        foreach (string cardID in allCards)
        {
            string type = GameData.instance.GetCardType(cardID);
            if (!typeCounts.ContainsKey(type))
            {
                typeCounts.Add(type, 1);
            }
            else
            {
                typeCounts[type]++;
            }
        }

        for (int i = 0; i < Card.ORDERED_TYPES.Count; i++)
        {
            labels[i].text = typeCounts[Card.ORDERED_TYPES[i]] + string.Empty;
        }
    }

    /// <summary>
    /// Needs the labels and locked slots built by Load.
    /// </summary>
    void UpdatePinnedCards()
    {
        // Release cards in the list first:
        ReleaseCards();

        List<string> IDs = new List<string>(MainMenuManager.instance.user.GetPinnedCardsForRival(currentRivalID, true));

        foreach (string id in IDs)
        {
            Card card = GameData.instance.CreateCard(id);
            card.noClick = true;
            card.transform.SetParent(pinnedCardsParent, false);
            card.transform.localPosition = new Vector3(0f, 0f, 0f);
            pinnedCards.Add(card);
            card.RefreshUI(null);
        }

        // Slot i shows only when fewer than i+1 cards are pinned. For example, with one pinned
        // card, slots 1 and 2 show their XP progress as "progress/threshold" against
        // xpPerRivalLevel[i].
        for (int i = 0; i < 3; i++)
        {
            lockedSlots[i].gameObject.SetActive(pinnedCards.Count <= i);
            if (pinnedCards.Count <= i)
            {
                lockedSlots[i].description.text = MainMenuManager.instance.user.GetXPProgressForSlot(currentRivalID, i) + "/" + MetagameManager.xpPerRivalLevel[i];
            }
        }

        descriptionText.text = GameData.instance.GetRivalByID(currentRivalID).description;
    }

    public void ReleaseCards()
    {
        foreach (Card card in pinnedCards)
        {
            card.Release();
        }
        // The list is replaced with a new one, not cleared.
        pinnedCards = new List<Card>();
    }

    public void HandlePlayButton()
    {
        // The check reads the user's pinnedCardsForSelectedRival, not the local pinnedCards list.
        if (MainMenuManager.instance.user.pinnedCardsForSelectedRival.Count < 1)
        {
            DialogManager.instance.Show("Rival Locked", "Please select an unlocked Rival", "Okay");
            return;
        }

        gameObject.SetActive(false);
        if (onComplete != null)
        {
            onComplete();
        }
    }

    public void HandleCancelButton()
    {
        gameObject.SetActive(false);
    }

    public void HandleEditButton()
    {
        // The button labelled via button3Label is reported as button3Pressed.
        DialogManager.instance.Show("Guaranteed Cards", "You can change which cards you bring into the game with you in the Rivals view.", button3Label: "Choose Cards", onSubmit: delegate(Dialog dlg)
        {
            // Hides this dialog first, then opens the rivals view where pins can be changed.
            if (dlg.button3Pressed)
            {
                HandleCancelButton();
                MainMenuManager.instance.RivalsView();
            }
        });
    }

    /// <summary>
    /// Waits a frame so the layout has placed the children. The row start is then divided by the
    /// child count. Example with 4 columns: index 5 of 10 gives (5-1)/10 = 0.4, so the view scrolls
    /// to 0.6. Index 8 of 10 is within the last two, so the view scrolls to 0, the bottom.
    /// </summary>
    public IEnumerator CenterToItem(ScrollRect scroll, RectTransform item, int numColumns = 4)
    {
        yield return new WaitForEndOfFrame();

        float normalizePosition = (float)(item.transform.GetSiblingIndex() - (item.transform.GetSiblingIndex() % numColumns)) / scroll.content.transform.childCount;
        if (scroll.content.transform.childCount - item.transform.GetSiblingIndex() <= 2)
        {
            normalizePosition = 1f;
        }

        scroll.verticalNormalizedPosition = 1f - normalizePosition;
    }
}
