/*
 * Runs the screen where the player opens card packs. Load sets the buttons according to whether
 * packs remain. OpenCardPack draws a pack of new cards and rival XP, saves it through
 * GameSparksManager, and in the callback hands it to LoadWithCardPackData. That method rebuilds
 * the face-down cards, shuffles them and queues fly-in and punch animations through
 * AnimationManager2, after which clicks are enabled. Each click flips a card and moves it from
 * openCardPackViewCards to doneCardPackViewCards, and the done button appears once none are left.
 * ReleaseCards must run before a new pack is shown, because it resets both lists and
 * notifiedRivalXP.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Opencoding.CommandHandlerSystem;

public class OpenCardPackView : MonoBehaviour
{
    /// <summary>
    /// The pack last passed to LoadWithCardPackData, stored before its cards are built.
    /// </summary>
    protected User.CardPackData currentCardPackData;
    /// <summary>
    /// Gates HandleCardClick and HandleRivalCardClick. LoadWithCardPackData sets it false, and the
    /// action queued after the fly-in step sets it back to true.
    /// </summary>
    protected bool handleClicksOnBacks = false;

    /// <summary>
    /// Slot i is the fly-in target for the i-th card of the shuffled list. If a pack has more cards
    /// than slots, an error is logged and the extra cards stay at the view's origin.
    /// </summary>
    public List<GameObject> targetLocationObjects;

    public GameObject rivalPrefab;

    public GameObject doneButton;
    public GameObject openCardPackButton;
    public GameObject storeButton;
    public GameObject backButton;
    public GameObject statusTextObject;
    public Text cardPackText;
    /// <summary>
    /// The endless bob on the open button. It is killed before it is replaced in Load and when the
    /// view closes.
    /// </summary>
    protected Tween cardPackTween;

    public GameObject cardPackBurstPrefab;

    public Stat totalScienceStat;
    /// <summary>
    /// Subtracted from the user's science when the total stat is seeded in LoadWithCardPackData.
    /// OpenCardPack resets it to 0, and AnimateScienceStat lowers it by each amount it flies.
    /// </summary>
    protected int pendingScienceToAdd = 0;

    /// <summary>
    /// Cards of the current pack that are still face down. DoneCard moves each flipped card to the
    /// done list. ReleaseCards replaces both lists rather than clearing them.
    /// </summary>
    protected List<GameObject> openCardPackViewCards = new List<GameObject>();
    protected List<GameObject> doneCardPackViewCards = new List<GameObject>();
    protected List<Tween> runningTweens = new List<Tween>();

    /// <summary>
    /// Per rival ID, the number of dealt XP cards that have not been flipped yet. An addedXP card
    /// counts 1 and an excessXP card counts 0. HandleRivalCardClick reads this count and then
    /// decrements it.
    /// </summary>
    protected Dictionary<string, int> notifiedRivalXP = new Dictionary<string, int>();

    /// <summary>
    /// With packs left, it shows the open button with the pack count and a bobbing tween. Otherwise
    /// it shows a store prompt. In both cases back is shown and done is hidden.
    /// </summary>
    public void Load()
    {
        if (MainMenuManager.instance.user.cardPacks > 0)
        {
            openCardPackButton.SetActive(true);
            storeButton.SetActive(false);
            backButton.SetActive(true);
            statusTextObject.SetActive(false);
            doneButton.SetActive(false);
            cardPackText.text = MainMenuManager.instance.user.cardPacks.ToString();
            // Kills the earlier bob first; otherwise repeated Load calls would leave several
            // looping tweens driving the same button.
            cardPackTween.Kill(false);
            // Moves to local Y 10 over 2 seconds and back again; -1 makes it loop forever.
            cardPackTween = openCardPackButton.transform.DOLocalMoveY(10, 2).SetLoops(-1,LoopType.Yoyo).SetEase(Ease.InOutSine);
            cardPackTween.Play();
        }
        else
        {
            openCardPackButton.SetActive(false);
            storeButton.SetActive(true);
            backButton.SetActive(true);
            statusTextObject.SetActive(true);
            doneButton.SetActive(false);
            statusTextObject.GetComponent<Text>().text = "You do not have any card packs to open,\n get one from the store?";
        }
        // Set on every Load. AnimateScienceStat calls Pop on this stat itself after adding
        // science.
        totalScienceStat.GetComponent<Stat>().noAutoPop = true;
    }

    public void Awake()
    {
        // Registers this instance's [CommandHandler] methods with the command handler system, so
        // the two cheat commands become available once the object wakes.
        CommandHandlers.RegisterCommandHandlers(this); 
    }

    /// <summary>
    /// Snaps the total science stat to the saved value, then runs the done path. That path releases
    /// the cards and either reloads or goes to the main menu. Afterwards it hides done and calls
    /// MainMenu again.
    /// </summary>
    public void HandleClose()
    {
        totalScienceStat.Set(null,MainMenuManager.instance.user.science);
        OnDoneButtonClicked();
        doneButton.SetActive(false);

        MainMenuManager.instance.MainMenu();
    }

    /// <summary>
    /// Stops any floating effect first. A Card is handed back through its own Release, while an
    /// object that has only a RivalCard is destroyed. An object with neither is left untouched.
    /// </summary>
    public void ReleaseOneCard(GameObject go)
    {
        CardEffects ce = go.GetComponent<CardEffects>();
        if (ce != null)
        {
            ce.StopFloating();
        }

        Card card = go.GetComponent<Card>();
        if (card != null)
        {
            card.Release();
        }
        else
        {
            RivalCard rivalCard = go.GetComponent<RivalCard>();
            if (rivalCard != null)
            {
                Destroy(rivalCard.gameObject);
            }
        }
    }

    protected void CloseCardPackView() {
        cardPackTween.Kill(false);
        MainMenuManager.instance.MainMenu();
    }

    /// <summary>
    /// Clears the shown cards. If packs remain, it reloads the view so the next pack can be opened;
    /// otherwise it returns to the main menu.
    /// </summary>
    public void OnDoneButtonClicked()
    {
        AudioManager.instance.PlayEffect(AudioManager.instance.clipPoints);
        ReleaseCards();
        if (MainMenuManager.instance.user.cardPacks > 0)
        {
            Load();
        }
        else
        {
            CloseCardPackView();
        }
    }

    public void OnBackButtonClicked()
    {
        ReleaseCards();
        CloseCardPackView();
    }

    /// <summary>
    /// Releases every object in both lists, then installs new empty lists and a new
    /// notifiedRivalXP. The null check only guards the loops; the containers are recreated either
    /// way.
    /// </summary>
    public void ReleaseCards()
    {
        if (openCardPackViewCards != null)
        {
            for (int i = 0; i < openCardPackViewCards.Count; i++)
            {
                ReleaseOneCard(openCardPackViewCards[i]);
            }

            for (int i = 0; i < doneCardPackViewCards.Count; i++)
            {
                ReleaseOneCard(doneCardPackViewCards[i]);
            }
        }
        openCardPackViewCards = new List<GameObject>();
        doneCardPackViewCards = new List<GameObject>();
        notifiedRivalXP = new Dictionary<string, int>();
    }

    /// <summary>
    /// Debug command that opens the view and builds a pack whose cards all give XP to one fixed
    /// rival ID. It then saves the pack and shows it the way a real pack is shown.
    /// </summary>
    [CommandHandler]
    public void CheatRivalPack()
    {
        MainMenuManager.instance.OpenCardPackView();
        openCardPackButton.SetActive(false);
        storeButton.SetActive(false);
        backButton.SetActive(true);
        statusTextObject.SetActive(false);
        doneButton.SetActive(false);

        //Play Card Pack burst effect  
        GameObject cardPackburst = Instantiate(cardPackBurstPrefab);
        cardPackburst.GetComponent<ParticleSystem>().Play();
        Destroy(cardPackburst.gameObject, cardPackburst.GetComponent<ParticleSystem>().duration * 2f);
        openCardPackButton.SetActive(false);
        storeButton.SetActive(false);

        // Seeded with the user's current science; each capped card adds its rarity's gain on top.
        User.CardPackData addedRivalPack = new User.CardPackData();
        addedRivalPack.science = MainMenuManager.instance.user.science;

        for (int i = 0; i < MetagameManager.cardsPerCardPack; i++)
        {
            string rivalID = "lorenzo";
            User.RivalData rivalData = addedRivalPack.GetOrAddRivalDataCopy(rivalID);
            // Once the pack's copy reaches maxRivalXP, every further card adds science and
            // excessXP instead of XP. For example, with max 10, a copy at xp 9 and three cards,
            // one card raises xp to 10 and two add science.
            if (rivalData.xp >= MetagameManager.instance.maxRivalXP)
            {
                int scienceGain = MetagameManager.instance.scienceGainPerRarity[GameData.instance.GetRivalByID(rivalID).rarity];
                addedRivalPack.science += scienceGain;
                rivalData.excessXP++;
            }
            else
            {
                rivalData.xp++;
                rivalData.addedXP++;
            }
        }

        // The view is filled in the callback whatever the value of success.
        GameSparksManager.instance.OpenCardPack(addedRivalPack, success =>
        {
            MainMenuManager.instance.openCardPackView.GetComponent<OpenCardPackView>().LoadWithCardPackData(addedRivalPack);
        });
    }

    /// <summary>
    /// Builds a pack from what the user still lacks. The pool holds one entry per locked unlockable
    /// card and one entry per missing XP point of each rival. Each draw removes its entry from the
    /// pool, so no entry is drawn twice.
    /// </summary>
    public void OpenCardPack()
    {
        openCardPackButton.SetActive(false);
        storeButton.SetActive(false);

        User.CardPackData addedCardPack = new User.CardPackData();
        addedCardPack.science = MainMenuManager.instance.user.science;

        pendingScienceToAdd = 0;
        bool forceEpicPrize = false;

        if (MainMenuManager.instance.user.packsSinceEpic >= MetagameManager.maxPacksWithoutEpic)
        {
            forceEpicPrize = true;
        }

        List<string> possibleCards = new List<string>();
        List<string> possibleRivalCardIDs = new List<string>();

        foreach (string cardID in GameData.instance.GetUnlockableCards())
        {
            if (!MainMenuManager.instance.user.unlockedCards.Contains(cardID) && !addedCardPack.cardIDs.Contains(cardID))
            {
                possibleCards.Add(cardID);
            }
        }
        foreach (Rival rival in GameData.instance.rivals)
        {
            // missingXP is how many points the rival can still gain. With max 10 and 7 owned, the
            // rival ID is added 3 times, so rivals are weighted by what they lack. Zero or
            // negative adds nothing.
            int missingXP = MetagameManager.instance.maxRivalXP-MainMenuManager.instance.user.GetRivalXP(rival.rivalID);

            for (int i = 0; i < missingXP; i++)
            {
                possibleRivalCardIDs.Add(rival.rivalID);
            }
        }

        // When nothing is left to unlock, it tells the player and returns before anything is sent
        // to the server.
        if (possibleCards.Count + possibleRivalCardIDs.Count < 1)
        {
            DialogManager.instance.Show("Congratulations!", "You have unlocked everything!", null, "Cool!", null, false, null);
            return;
        }

        for (int i = 0; i < MetagameManager.cardsPerCardPack; i++)
        {
           
            AudioManager.instance.PlayEffect(AudioManager.instance.clipDeal);

            // Recounted on every draw because the pools shrink. The loop stops early if they run
            // out, which gives a smaller pack.
            int possibleDrops = possibleCards.Count + possibleRivalCardIDs.Count;
            if (possibleDrops < 1)
            {
                break;
            }

            // Picks a new unlockable card with probability possibleCards.Count / possibleDrops and
            // rival XP otherwise. With 2 cards and 6 rival slots, a card comes up 2 times in 8.
            bool isCard = (UnityEngine.Random.Range(0, possibleDrops) < possibleCards.Count);
            if (isCard)
            {
                // Removed so that the same card cannot appear twice in one pack.
                string cardID = possibleCards[UnityEngine.Random.Range(0, possibleCards.Count)];
                addedCardPack.cardIDs.Add(cardID);
                possibleCards.Remove(cardID);
               
            }
            else
            {
                // Remove takes out only one occurrence, which is one XP point from that rival's
                // pool. A pack therefore never adds more XP than the rival is missing.
                string rivalID = possibleRivalCardIDs[UnityEngine.Random.Range(0, possibleRivalCardIDs.Count)];
                User.RivalData rivalData = addedCardPack.GetOrAddRivalDataCopy(rivalID);
                rivalData.xp++;
                rivalData.addedXP++;
                possibleRivalCardIDs.Remove(rivalID);
            }
            
        } 

        // The pack is shown only in the server callback, and only once the save succeeded, so the
        // view waits for the save round trip.
        Dialog savingDlg = DialogManager.instance.ShowSavingDialog();

        // On failure only the dialog closes, and the open and store buttons stay hidden as set at
        // the start.
        GameSparksManager.instance.OpenCardPack(addedCardPack, success =>
        {
            savingDlg.Close();
            if (!success) return;
            //Play Card Pack burst effect  
            GameObject cardPackburst = Instantiate(cardPackBurstPrefab);
            cardPackburst.GetComponent<ParticleSystem>().Play();
            Destroy(cardPackburst.gameObject, cardPackburst.GetComponent<ParticleSystem>().duration * 2f);
            AudioManager.instance.PlayEffect(AudioManager.instance.clipPoints);

            MainMenuManager.instance.openCardPackView.GetComponent<OpenCardPackView>().LoadWithCardPackData(addedCardPack);
        });
    }

    /// <summary>
    /// Debug command that simulates packsToSimulate packs using MetagameManager's rarity draws.
    /// Card unlocks and duplicate science are applied to the local user at once. Rival XP gains are
    /// summed and written only in AddScience's callback, with one SetRivalData call per rival.
    /// </summary>
    [CommandHandler]
    public void CheatGetAndOpenManyCardPacks(int packsToSimulate)
    {
        // Holds the XP gained so far, so the cap check sees saved XP plus those gains. Each rival
        // in GameData.instance.rivals starts at 0, so indexing by its ID finds an entry.
        Dictionary<string, int> rivalIDXpGain = new Dictionary<string, int>();
        int totalScience = 0;

        foreach (Rival rival in GameData.instance.rivals)
        {
            rivalIDXpGain.Add(rival.rivalID, 0);
        }

        for (int i = 0; i < MetagameManager.cardsPerCardPack * packsToSimulate; i++)
        {
            RarityEnum drop = MetagameManager.instance.GetRandomCardDrop();

            if (drop == RarityEnum.RARITY_RARE_RIVAL || drop == RarityEnum.RARITY_EPIC_RIVAL)
            {
                string rivalID = GameData.instance.GetRandomRivalIDOfRarity(drop);
                User.RivalData rivalData = MainMenuManager.instance.user.GetRivalData(rivalID);
                // With max 10, saved xp 9 and one gain already, a further draw of that rival adds
                // science instead of XP.
                if (rivalData.xp + rivalIDXpGain[rivalID] >= MetagameManager.instance.maxRivalXP)
                {
                    //You drew a rival when you were at max XP. Grant your maximum rival's science bonus
                    totalScience += MetagameManager.instance.scienceGainPerRarity[GameData.instance.GetRivalByID(rivalID).rarity];
                }
                else
                {
                    rivalIDXpGain[rivalID]++;
                }
            }
            else {
                string cardID = string.Empty;
                cardID = GameData.instance.GetRandomCardIDOfRarity(drop);
                
                // Unlocks are added to the list immediately, so a second draw of the same card in
                // one run counts as a duplicate.
                if (MainMenuManager.instance.user.unlockedCards.Contains(cardID))
                {
                    //You drew a card you already had. Grant your maximum regular card's science bonus
                    int science = MetagameManager.instance.scienceGainPerRarity[GameData.instance.GetCardRarity(cardID)];
                    totalScience += science;
                    MainMenuManager.instance.user.science += science;
                }
                else
                {
                    MainMenuManager.instance.user.unlockedCards.Add(cardID);
                }
            }
        }

        // Duplicate-card science has already been added locally one card at a time, but rival-cap
        // science reaches the user only through this call.
        GameSparksManager.instance.AddScience(totalScience, "cheat", "cheat", success =>
        {
            // Runs whatever the value of success, and every rival gets a SetRivalData call,
            // including rivals with 0 gain.
            foreach (KeyValuePair<string, int> rivalIDXpGainDataPair in rivalIDXpGain)
            {
                User.RivalData rivalDataSaved = MainMenuManager.instance.user.GetRivalData(rivalIDXpGainDataPair.Key);
                rivalDataSaved.xp += rivalIDXpGainDataPair.Value;
                GameSparksManager.instance.SetRivalData(rivalIDXpGainDataPair.Key, rivalDataSaved, 0, null, true);
            }
        });
    }

    /// <summary>
    /// Creates the card, records it as face down and parents it to this view at the local origin,
    /// where it stays until the fly-in tween moves it. SetParent with false keeps local values, so
    /// the position set afterwards is relative to this view.
    /// </summary>
    protected void AddCardToView(string cardID)
    {
        Card card = GameData.instance.CreateCard(cardID);
        
        openCardPackViewCards.Add(card.gameObject);
        card.transform.SetParent(transform, false);
        card.transform.localPosition = new Vector3(0, 0, 0);
        card.RefreshUI();
    }

    protected RivalCard AddRivalCardToView(string rivalID)
    {
        GameObject rivalCardGO = MetagameManager.instance.CreateRivalCard(rivalID, transform);

        RivalCard rivalCard = rivalCardGO.GetComponent<RivalCard>();
        openCardPackViewCards.Add(rivalCardGO);
        // The tooltip is set on every rival card dealt from a pack.
        rivalCard.tooltipOverride = "Collect rival cards to unlock rival slots";
        return rivalCard;
    }

    /// <summary>
    /// Shows a saved pack. It clears the old cards and builds one object for each new card, each
    /// recycled card and each rival XP point. It then turns all of them face down, shuffles them
    /// and queues the reveal.
    /// </summary>
    public void LoadWithCardPackData(User.CardPackData cardPackData)
    {
        currentCardPackData = cardPackData;
        // Must run before any cards are added, because it replaces openCardPackViewCards and
        // notifiedRivalXP.
        ReleaseCards();
        doneButton.SetActive(false);
        handleClicksOnBacks = false;

        foreach (string cardID in cardPackData.cardIDs)
        {
            AddCardToView(cardID);
        }

        foreach (string cardID in cardPackData.recycledCardIDs)
        {
            AddCardToView(cardID);
        }

        foreach (User.RivalData rivalData in cardPackData.rivalDatas)
        {
            // Each addedXP point gets its own card and counts 1. Each excessXP card counts 0,
            // since it adds no XP. For example, addedXP 2 and excessXP 1 make 3 cards and a count
            // of 2.
            for (int i = 0; i < rivalData.addedXP; i++)
            {
                AddRivalCardToView(rivalData.rivalID);
                AddOrUpdateDictionary(notifiedRivalXP, rivalData.rivalID, 1);
            }
            for (int i = 0; i < rivalData.excessXP; i++)
            {
                RivalCard rivalCard = AddRivalCardToView(rivalData.rivalID);
                AddOrUpdateDictionary(notifiedRivalXP, rivalData.rivalID, 0);
                rivalCard.AddScienceGainStatIfMaxLevel();
            }
        }

        foreach (GameObject cardGO in openCardPackViewCards)
        {
            CardEffects cardEffects = cardGO.GetComponent<CardEffects>();
            if (cardEffects != null)
            {
                // The back image name is the card-back prefix followed by the rarity string, so
                // each rarity can have its own back.
                cardEffects.SetCardBackImageActive(true, "cardBack" + MetagameManager.RarityToString(cardEffects.rarity));
            }
            else
            {
                Debug.LogError("OpenCardPackView.cs cardEffects missing");
            }
        }
        RefreshUI();

        
        // Shuffled after all the cards exist, so each card's slot, and with it its target
        // position, is random.
        GameEngine.Shuffle(openCardPackViewCards);
        PendingAction2 groupAction = AnimationManager2.GetNewRootAction();

        // Seeds the counter with the saved science minus pendingScienceToAdd.
        totalScienceStat.counter.Set(MainMenuManager.instance.user.science - pendingScienceToAdd);

        // Three actions share one root group: fly each card to its slot, enable clicks, then punch
        // each card up by 1 unit. The tweens are registered with each action's invoker.
        AnimationManager2.AddAction((tempInvoker) =>
        {

            for (int i = 0; i < openCardPackViewCards.Count; i++)
            {
                GameObject card = openCardPackViewCards[i];
                // Unity objects that have been destroyed compare equal to null, so such entries
                // are skipped.
                if (card != null)
                {
                    if (i < targetLocationObjects.Count)
                    {
                        // After a 0.25 s delay the card moves for 0.5 s with an InBack overshoot
                        // of 1.3.
                        Tween cardFlyTween = (card.transform.DOMove(targetLocationObjects[i].transform.position, 0.5f)).SetDelay(0.25f).SetEase(Ease.InBack, 1.3f);

                        AnimationManager2.AddTween(cardFlyTween, tempInvoker);
                    }
                    else
                    {
                        Debug.LogError("OpenCardPackView.cs got " + openCardPackViewCards.Count + " cards in pack, but only " + targetLocationObjects.Count + " targetLocations.");
                    }
                }
            }
        },groupAction);

        AnimationManager2.AddAction((tempInvoker) =>
        {
            handleClicksOnBacks = true;
        }, groupAction);
 
        AnimationManager2.AddAction((tempInvoker) =>
        {
            for (int i = 0; i < openCardPackViewCards.Count; i++)
            {
                GameObject card = openCardPackViewCards[i];
                if (card != null)
                {
                    Tween cardFlyTween = card.transform.DOPunchPosition(new Vector3(0, 1, 0), 0.5f);

                    AnimationManager2.AddTween(cardFlyTween, tempInvoker);
                }
            }
        },groupAction);

    }

    /// <summary>
    /// Only objects with a Card component are refreshed; rival cards are skipped.
    /// </summary>
    public void RefreshUI()
    {
        for (int i = 0; i < openCardPackViewCards.Count; i++)
        {
            GameObject go = openCardPackViewCards[i];
            Card card = go.GetComponent<Card>();
            if (card != null)
            {
                card.RefreshUI();
            }
        }
    }

    /// <summary>
    /// The Contains check stops a card from being moved twice. The done button appears whenever the
    /// face-down list is empty after the call.
    /// </summary>
    public void DoneCard(GameObject doneCard)
    {
        AudioManager.instance.PlayEffect(AudioManager.instance.clipThump2);
        if (openCardPackViewCards.Contains(doneCard))
        {
            openCardPackViewCards.Remove(doneCard);
            doneCardPackViewCards.Add(doneCard);
        }

        if (openCardPackViewCards.Count == 0)
        {
            doneButton.SetActive(true);
        }
    }

    /// <summary>
    /// Adds newValue to the stored count, or stores it as the count for a new key. Passing -1
    /// decrements and passing 0 only ensures that the key exists.
    /// </summary>
    protected void AddOrUpdateDictionary(Dictionary<string, int> dictionary, string key, int newValue)
    {
        int currentValue;
        if (dictionary.TryGetValue(key, out currentValue))
        {
            dictionary[key] = currentValue + newValue;
        }
        else
        {
            dictionary.Add(key, newValue);
        }
    }

	/// <summary>
	/// Acts only on a face-down card, and only once clicks are enabled. After the flip it updates
	/// the rival's level-up display and flies any science stat to the total.
	/// </summary>
	public void HandleRivalCardClick(RivalCard rivalCard)
	{
		if (!handleClicksOnBacks) return;
		CardEffects cardEffects = rivalCard.GetComponent<CardEffects>();
		// The back-image check keeps a second click on the same card from counting twice.
		if (cardEffects.IsCardBackImageActive())
		{
			cardEffects.SetCardBackImageActive(false);
            rivalCard.RefreshUI();
            cardEffects.Explode();
            cardEffects.GlowBurst(false);
            cardEffects.StartFloating(cardEffects.transform.localPosition.y + 10.0f);

			DoneCard(cardEffects.gameObject);

            // notifiedRivalXP holds how many XP points of this rival are still face down.
            // Subtracting it from the saved XP and adding 1 gives the XP once this card is added,
            // which ShowRivalLevelUpIfNecessary takes. With saved XP 5 and 2 still hidden it gives
            // 4, and the count then drops to 1.
            int xpAfterAdd = MainMenuManager.instance.user.GetRivalXP(rivalCard.GetRivalID()) - notifiedRivalXP[rivalCard.GetRivalID()] + 1;
            MetagameManager.instance.ShowRivalLevelUpIfNecessary(rivalCard.GetRivalID(), xpAfterAdd);
            AddOrUpdateDictionary(notifiedRivalXP, rivalCard.GetRivalID(), -1);

            if (cardEffects.GetScienceStat() != null)
            {
                AnimateScienceStat(cardEffects);
            }
        }
    }

    /// <summary>
    /// Runs the same flip sequence as a rival card, without the XP or science handling.
    /// </summary>
    public void HandleCardClick(Card clickedCard)
    {
        if (!handleClicksOnBacks) return;
        CardEffects cardEffects = clickedCard.GetComponent<CardEffects>();
        if (cardEffects.IsCardBackImageActive())
        {
            cardEffects.SetCardBackImageActive(false);
            clickedCard.RefreshUI();
            cardEffects.Explode();
            cardEffects.GlowBurst(false);
            cardEffects.StartFloating(cardEffects.transform.localPosition.y + 10.0f);

            DoneCard(cardEffects.gameObject);
        }
    }

    /// <summary>
    /// Queues two actions in one sequence: first the card's science icon flies to the total, then
    /// the amount is added and the total pops.
    /// </summary>
    private void AnimateScienceStat(CardEffects ce)
    {
        Stat scienceStat = ce.GetScienceStat();
        if (scienceStat == null)
        {
            return;
        }
        
        // Cleared after the stat is fetched; the local scienceStat keeps the reference for the
        // queued actions.
        ce.scienceCostStat = null;
        // Captured now, so the queued add uses this value even though it runs later.
        int scienceValue = scienceStat.amount;
        PendingAction2 scienceStatSequence = AnimationManager2.GetNewRootAction();
        AnimationManager2.AddAction((tempInvoker)=> {
            FlyingIconManager.instance.FlyIcon(tempInvoker, scienceStat, scienceStat.transform.position, totalScienceStat.transform.position);
        },scienceStatSequence);
        AnimationManager2.AddAction((tempInvoker) =>
        {
            totalScienceStat.Add(tempInvoker, scienceValue);
            totalScienceStat.Pop(tempInvoker);
        },scienceStatSequence);
        pendingScienceToAdd -= scienceValue;
    }
}
