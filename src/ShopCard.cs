/*
 * Shows one shop item on a card. ShopView assigns item and calls RefreshUI, which lays out the
 * label, count text and icon by payload type, then builds the cost display and the discount badge.
 * HandleButton passes the same item to MetagameManager to start the purchase.
 */
using UnityEngine;
using UnityEngine.UI;

public class ShopCard : MonoBehaviour
{
    public Image image;
    public Transform costStatParent;
    public Text label, cardPackCountText;
    public GameObject discountBadge;
    public Text discountText;

    private Stat _stat;

    [HideInInspector]
    public ShopItem item;

    public void RefreshUI()
    {
        label.text = item.payload.GetCardTitle();
        discountText.fontSize = 26;
        // The previous cost Stat is released before a new one is made, so repeated refreshes of a
        // reused card never stack cost displays.
        if (_stat != null)
        {
            _stat.Release();
            _stat = null;
        }

        // Each payload branch sets its own text position, font size and sprite; a payload of any
        // other type keeps what an earlier refresh set.
        if (item.payload is ShopCardPackPayload)
        {
            ShopCardPackPayload cardPackPayload = (ShopCardPackPayload)item.payload;
            cardPackCountText.text = cardPackPayload.numPacks.ToString();

            Vector3 pos = cardPackCountText.transform.localPosition;
            pos.y = 34;
            cardPackCountText.transform.localPosition = pos;
            cardPackCountText.fontSize = 36;

            pos = image.transform.localPosition;
            pos.y = 33.3f;
            image.transform.localPosition = pos;
            SpriteReferences.SetSprite("cardPack", image);
        }
        else if (item.payload is ShopCampaignPayload)
        {
            ShopCampaignPayload campaignPayload = (ShopCampaignPayload)item.payload;

            Vector3 pos = cardPackCountText.transform.localPosition;
            pos.y = 84f;
            cardPackCountText.transform.localPosition = pos;
            cardPackCountText.fontSize = 20;

            // A purchase of every part reads Full Campaign, 2 parts reads Parts II and III, and
            // any other count reads Part III.
            if (campaignPayload.numParts == MetagameManager.partsPerCampaign)
            {
                cardPackCountText.text = "Full Campaign";
            }
            else if (campaignPayload.numParts == 2)
            {
                cardPackCountText.text = "Parts II and III";
            }
            else
            {
                cardPackCountText.text = "Part III";
            }

            pos = image.transform.localPosition;
            pos.y = 33.3f;
            image.transform.localPosition = pos;
            SpriteReferences.SetSprite("trophy", image);
        }
        else if (item.payload is ShopCustomEmotePayload)
        {
            Vector3 pos = cardPackCountText.transform.localPosition;
            pos.y = 71f;
            cardPackCountText.transform.localPosition = pos;
            cardPackCountText.fontSize = 20;

            cardPackCountText.text = "Customizable in-game chat message.";

            pos = image.transform.localPosition;
            pos.y = 14.3f;
            image.transform.localPosition = pos;
            SpriteReferences.SetSprite("customEmote", image);
        }

        // Coins take priority over kreds: an item with both costs shows only coins, and an item
        // with neither shows no cost and makes no Stat.
        if (item.cost.coins > 0)
        {
            _stat = Stat.AddStat(costStatParent, item.cost.coins, "COINS", null, null, StatSize.SIZE_LARGEPLUS);
        }
        else if (item.cost.kreds > 0)
        {
            _stat = Stat.AddStat(costStatParent, item.cost.kreds, "KREDS", null, null, StatSize.SIZE_LARGEPLUS);
        }
        if (_stat != null)
        {
            _stat.LimitStatTextSize(24);
        }

        // The badge shows only for non-empty discount text; the text's font size was reset to 26
        // at the top of this refresh.
        if (item.cost.discountText != null && item.cost.discountText != string.Empty)
        {
            discountText.text = item.cost.discountText;
            discountBadge.SetActive(true);
        }
        else
        {
            discountBadge.SetActive(false);
        }
    }

    public void HandleButton()
    {
        MetagameManager.instance.StartShopItemPurchase(item);
    }
}
