/*
 * Drives the campaign screen. Load builds the filter buttons, part cards, slot labels, level cards
 * and price stats once, then loads the current campaign. Loading a campaign fills the part cards
 * from each part's second level and selects a part through HandleCardClick. Selecting a part fills
 * the level cards and sets which purchase and play controls are visible, based on how many parts
 * the user owns. The buy handlers build a shop payload for the current campaign, either through
 * the shop purchase flow or by granting it after a confirmation dialog.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using DG.Tweening;
using System.Collections.Generic;
using System;

public class CampaignsView : MonoBehaviour {
    public GameObject filterButtonPrefab;
    public Transform filterButtonsParent;

    public Stat coinStat;

    public GridLayoutGroup allCardsGrid;
    public List<CampaignLevelCard> allCards;

    public List<CampaignLevel> currentCampaignLevels = new List<CampaignLevel>();
    
    public string currentCampaignID;
    public int currentPartIndex;

    public Transform partCardsParent;
    public List<Card> partCards = new List<Card>();

    public GameObject slotDescriptionPrefab;
    public Transform slotDescriptionsParent;
    public List<Text> slotDescriptions = new List<Text>();

    public Text description;
    public Image slotGlow;

    public void Load()
    {
        // When no campaign has been chosen yet, the first campaign in the manager's list becomes
        // the current one.
        if(this.currentCampaignID == null || this.currentCampaignID == string.Empty && CampaignManager.instance.campaigns.Count > 0)
        {
            this.currentCampaignID = CampaignManager.instance.campaigns[0].campaignID;
        }

        // The UI is only built while the filter parent is still empty, so later calls to Load
        // reuse the existing objects instead of adding duplicates.
        if (filterButtonsParent.childCount == 0)
        {
            foreach (Campaign campaign in CampaignManager.instance.campaigns)
            {
                var filter = Instantiate(filterButtonPrefab).GetComponent<FilterButton>();
                filter.Init(campaign.campaignID, campaign.campaignName,null,null, HandleFilterButtonClick, false);
                // The selection is set before RefreshUI so that the matching button first appears
                // already highlighted.
                if (campaign.campaignID == this.currentCampaignID)
                {
                    FilterButton.selected = filter;
                }
                filter.RefreshUI();
                filter.transform.SetParent(filterButtonsParent, false);
            }

            for (int i=0;i<MetagameManager.partsPerCampaign;i++)
            {
                // These "waste" cards only act as shells; LoadCampaign overwrites their ID, name,
                // type, rarity and text with each part's reward.
                Card waste = GameData.instance.CreateCard("waste");
                waste.transform.SetParent(partCardsParent, false);
                waste.transform.localPosition = new Vector3(0, 0, 0);

                partCards.Add(waste);
            }

            for (int i=0;i<MetagameManager.partsPerCampaign;i++)
            {
                Text desc = Instantiate(slotDescriptionPrefab).GetComponent<Text>();
                desc.transform.SetParent(slotDescriptionsParent, false);

                slotDescriptions.Add(desc);
            }

            // One reusable card per level slot; LoadCampaignPart points them at the selected
            // part's levels and hides any slot without a level.
            for (int i=0;i<MetagameManager.levelsPerCampaignPart;i++)
            {
                var levelCard = Instantiate(campaignCardPrefab).GetComponent<CampaignLevelCard>();
                levelCard.transform.SetParent(allCardsGrid.transform, false);

                allCards.Add(levelCard);
            }

            // Starts at zero; LoadCampaignPart sets the bundle price, so this must exist before
            // any part is selected.
            _buyBundleStat = Stat.AddStat(buyBundleParent.GetChild(0), 0, "KREDS", null, null, StatSize.SIZE_LARGE);

            Stat.AddStat(buyPartKredsParent.GetChild(0), MetagameManager.kredsCostByNumPartsBeingPurchased[1], "KREDS", null, null, StatSize.SIZE_LARGE);
        }

        // Runs after the build step because it indexes into partCards and slotDescriptions.
        LoadCampaign(this.currentCampaignID);
        
        infoText.text = "These challenge levels are bonus content included in this version of the game for free. Try them when you're ready for a challenge!";

    }

    public void HandleFilterButtonClick(object selected)
    {
        // The object passed back is the campaign ID given to Init above. Every button is refreshed
        // afterwards so only the new selection looks selected.
        LoadCampaign((string) selected);
        foreach(Transform filterButton in filterButtonsParent)
        {
            filterButton.GetComponent<FilterButton>().RefreshUI();
        }
    }

    public void LoadCampaign(string campaignID)
    {
        // The part index resets only when switching to a different campaign, so reloading the same
        // campaign keeps the selected part.
        if (currentCampaignID != campaignID)
        {
            currentPartIndex = 0;
        }
        
    
        currentCampaignID = campaignID;

        LoadCampaign();
    }

    private void LoadCampaign()
    {
        var campaign = CampaignManager.instance.GetCampaignByID(currentCampaignID);

        User.OwnedCampaignData ocData = MainMenuManager.instance.user.GetOwnedCampaignDataByID(currentCampaignID);

        if (campaign != null)
        {
            description.text = campaign.campaignName;
        }
        

        for (int i=0;i<MetagameManager.partsPerCampaign;i++)
        {
            Card partCard = partCards[i];
            // Uses the second level of each part as the reward source. With two levels per part,
            // part 1 reads index 3, the hard Collapsible Bridge level.
            CampaignLevel campaignLevel = campaign.levels[i*MetagameManager.levelsPerCampaignPart+1];
            string cardID = campaignLevel.rewardID;
            partCard.cardID = cardID;
            partCard.cardName = GameData.instance.GetCardName(cardID);
            partCard.type = GameData.instance.GetCardType(cardID);
            partCard.rarity = GameData.instance.GetCardRarity(cardID);

            partCard.specialText.GetComponent<IconInText>().Reset();
            
            // Shows "Completed" only when the level is beaten and nothing is left to claim;
            // otherwise it tells the user which part earns the card.
            partCard.shortSpecial = campaignLevel.HasAlreadyBeaten(ocData) && !campaignLevel.IsClaimable(ocData) ? "Completed" : "Beat Part " + PartIndexToNumeral(i) + " of the campaign to earn this card";
            partCard.longSpecial = "Can only be obtained by beating the campaign";
            partCard.RefreshUI();

            slotDescriptions[i].text = PartIndexToNumeral(i) + ". " + campaignLevel.partName;
        }

        // Out-of-range indices fall back to the first part before the click handler indexes
        // partCards.
        if (currentPartIndex >= partCards.Count || currentPartIndex < 0)
            currentPartIndex = 0;

        HandleCardClick(partCards[currentPartIndex]);
    }

    /// <summary>
    /// Maps 0, 1 and 2 to I, II and III; every other index, including negatives, yields "I".
    /// </summary>
    private string PartIndexToNumeral(int index)
    {
        string ret = "I";

        if (index == 1) ret = "II";
        else if (index == 2) ret = "III";

        return ret;
    }

    public void HandleCardClick(Card clickedCard)
    {
        // Ignores cards that are not part cards, so clicks from other cards leave the selection
        // unchanged.
        if (partCards.Contains(clickedCard))
        {
            currentPartIndex = partCards.IndexOf(clickedCard);
            slotGlow.gameObject.SetActive(true);
            // The glow is moved a frame later, once layout has placed the card; only its x
            // position follows the card.
            StartCoroutine(RefreshSlotGlowPositionAfterDelay(clickedCard));
            LoadCampaignPart(currentPartIndex);
        }
    }

    public void LoadCampaignPart(int part)
    {
        Campaign campaign = CampaignManager.instance.GetCampaignByID(currentCampaignID);
        // The part's first level supplies the title, the flavour text and the ID logged in the
        // metric.
        CampaignLevel campaignLevel = campaign.levels[part * MetagameManager.levelsPerCampaignPart + 0];

        MetricsManager.instance.LogUserMetric("ViewCampaign", 1, campaignLevel.levelID);

        selectedPartTitle.text = "Part " + PartIndexToNumeral(part) +  ". " + campaignLevel.partName;
        selectedPartDescription.text = campaignLevel.flavorText;

        for (int i=0;i<MetagameManager.levelsPerCampaignPart;i++)
        {
            CampaignLevelCard levelCard = allCards[i];
        
            if (campaign != null && campaign.levels.Count > part*MetagameManager.levelsPerCampaignPart + i)
            {
                levelCard.gameObject.SetActive(true);
                levelCard.campaignLevel = campaign.levels[part*MetagameManager.levelsPerCampaignPart + i];
                levelCard.RefreshUI();
            }
            else
            {
                levelCard.gameObject.SetActive(false);
            }
        }

        User.OwnedCampaignData ocData = MainMenuManager.instance.user.GetOwnedCampaignDataByID(campaign.campaignID);
        // Parts are owned in order, so owning numParts parts covers indices below numParts. For
        // example, numParts 1 owns only part 0.
        bool partsAreOwned = ocData != null && ocData.numParts > part;

        var numParts = ocData != null ? ocData.numParts : 0;
        
        // The number of remaining parts out of three also indexes the price table. For example,
        // owning one part leaves 2, which prices a two-part bundle.
        var partsToPurchase = (3 - numParts);

        int kredsCost = MetagameManager.kredsCostByNumPartsBeingPurchased[partsToPurchase];

        // Single-part buttons appear only for the next unowned part. With one part owned, they
        // show for part 1 but not part 2.
        bool showPartPurchaseOptions = !partsAreOwned && numParts == part;
        bool shouldShowKreds = Kongregate.showKongregateUI;

        buyBundleParent.gameObject.SetActive(shouldShowKreds && 
                                             !partsAreOwned &&
                                             partsToPurchase > 1);

        buyPartKredsParent.gameObject.SetActive(shouldShowKreds && 
                                                showPartPurchaseOptions);

        buyPartCoinsParent.gameObject.SetActive(showPartPurchaseOptions);

        orText.gameObject.SetActive(shouldShowKreds && showPartPurchaseOptions);
        // Reads the bundle's active state, so it must come after the bundle's SetActive call
        // above.
        blueBox.SetActive(buyBundleParent.gameObject.activeSelf);

        buyPartKredsParent.GetComponentInChildren<Button>().GetComponentInChildren<Text>().text = "Unlock Part " + PartIndexToNumeral(part);
        buyPartCoinsParent.GetComponentInChildren<Button>().GetComponentInChildren<Text>().text = "Unlock Part " + PartIndexToNumeral(part);

        // This assignment follows the one two lines up, so the coin button ends up labelled "Play
        // Campaign".
        buyPartCoinsParent.GetComponentInChildren<Button>().GetComponentInChildren<Text>().text = "Play Campaign";

        _buyBundleStat.counter.Set(kredsCost);

        // Part 0 never shows this message; later owned parts show it until the level reports it is
        // playable, naming the previous part.
        if (partsAreOwned && !campaignLevel.IsPlayable(ocData) && part != 0)
        {
            cantPlayYetText.text = "Complete Part " + PartIndexToNumeral(part - 1) + " to play Part " + PartIndexToNumeral(part) + " of the Campaign.";
            cantPlayYetText.gameObject.SetActive(true);
        }
        else
        {
            cantPlayYetText.gameObject.SetActive(false);
        }
    }

    public void HandleBuyBundle()
    {
        // The remaining part count is recomputed from the owned data, so the price matches the
        // bundle label built in LoadCampaignPart.
        User.OwnedCampaignData ocData = MainMenuManager.instance.user.GetOwnedCampaignDataByID(currentCampaignID);
        var numParts = ocData != null ? ocData.numParts : 0;
        var partsToPurchase = (3 - numParts);

        var payload = new ShopCampaignPayload();
        payload.campaignID = currentCampaignID;
        payload.numParts = partsToPurchase;

        ShopItemCost cost = new ShopItemCost();
        cost.kreds = MetagameManager.kredsCostByNumPartsBeingPurchased[partsToPurchase];
        cost.coins = 0;

        ShopItem item = new ShopItem();
        item.cost = cost;
        item.payload = payload;

        MetagameManager.instance.StartShopItemPurchase(item);
    }

    public void HandleBuyPartWithCoins()
    {
        // No coins are charged here. After the user confirms with the first button, all three
        // parts are granted directly, without going through the shop purchase.
        DialogManager.instance.Show("Play Campaign", "Campaign levels are very challenging.  Are you sure you're ready?", "Yes!", null, null, true, (Dialog dlg) =>
        {
            if (dlg.button1Pressed)
            {
                var payload = new ShopCampaignPayload();
                payload.campaignID = currentCampaignID;
                payload.numParts = 3;

                payload.GrantItemToUser(0);
            }
        });
    }

    public void HandleBuyPartWithKreds()
    {
        var payload = new ShopCampaignPayload();
        payload.campaignID = currentCampaignID;
        payload.numParts = 1;

        ShopItemCost cost = new ShopItemCost();
        // One part is always priced from index 1 of the table, the same value shown on the Kreds
        // stat built in Load.
        cost.kreds = MetagameManager.kredsCostByNumPartsBeingPurchased[1];
        cost.coins = 0;

        ShopItem item = new ShopItem();
        item.cost = cost;
        item.payload = payload;
        MetagameManager.instance.StartShopItemPurchase(item);
    }

    private IEnumerator RefreshSlotGlowPositionAfterDelay(Card target)
    {
        yield return new WaitForEndOfFrame();
        Vector3 pos = slotGlow.transform.position;
        pos.x = target.transform.position.x;
        slotGlow.transform.position = pos;
    }

    public GameObject campaignCardPrefab;

    public Transform buyBundleParent;
    public Transform buyPartKredsParent;
    public Transform buyPartCoinsParent;
    public Text orText;

    public GameObject blueBox;

    public Text selectedPartTitle;
    public Text selectedPartDescription;

    private Stat _buyBundleStat;

    public Text cantPlayYetText;

    public Text infoText;
}
