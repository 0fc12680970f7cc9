/*
 * Builds and fills the shop screen. Load picks a valid page, creates the filter buttons and six
 * ShopCard slots the first time it runs, and shows only the filters that have something to offer;
 * it then calls LoadPage. A click on a filter goes through HandleFilterButtonClick to LoadPage,
 * which logs a metric and fills the slots with that page's items.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ShopView : MonoBehaviour {
	public GameObject filterButtonPrefab;
	public Transform filterButtonsParent;
	public List<FilterButton> filterButtons = new List<FilterButton>();

	public const string CARD_PACKS_PAGE = "Card Packs";
	public const string CAMPAIGNS_PAGE = "Campaigns";
	public const string SPECIALS_PAGE = "Specials";
    public const string CUSTOM_PAGE = "Customize";
	/// <summary>
	/// Filter buttons are created in this order.
	/// </summary>
	public static string[] pages = { CARD_PACKS_PAGE, SPECIALS_PAGE, CAMPAIGNS_PAGE, CUSTOM_PAGE };

	public GameObject shopCardPrefab;
	public GridLayoutGroup allCardsGrid;
	public List<ShopCard> allCards;

	public Stat coinStat;

	public string currentPage;


	public void Load () {
		bool hasCampaigns = CampaignManager.instance.GetShopItemsForShop().Count > 0;
		bool hasSpecials = MetagameManager.instance.GetSpecialShopItems().Count > 0;
        bool isKongregate = Kongregate.showKongregateUI;
        // A saved page that no longer has items, or no page at all, falls back to Card Packs,
        // whose button is never hidden here.
        if (currentPage == CAMPAIGNS_PAGE && !hasCampaigns) {
            currentPage = CARD_PACKS_PAGE;
        }
        if (currentPage == SPECIALS_PAGE && !hasSpecials) {
            currentPage = CARD_PACKS_PAGE;
        }
        if (currentPage == null || currentPage == string.Empty) {
			currentPage = CARD_PACKS_PAGE;
		}
		// Buttons and slots are built only when the parent has no children, so later Loads reuse
		// them; FilterButton.selected marks the button for the current page.
		if(filterButtonsParent.childCount == 0) {
			foreach(string page in pages) {
				GameObject buttonObj = GameObject.Instantiate(filterButtonPrefab);
				FilterButton filterButton = buttonObj.GetComponent<FilterButton>();
                filterButton.Init(page, page, null, null, HandleFilterButtonClick);
				if(page == currentPage) {
                    FilterButton.selected = filterButton;
				}
				filterButtons.Add(filterButton);
                filterButton.RefreshUI();
                filterButton.transform.SetParent(filterButtonsParent,false);
			}
			
			// LoadPage indexes allCards 0 to 5, so this count and the loop there must stay equal.
			for(int i=0;i<6;i++) {
				ShopCard shopCard = GameObject.Instantiate(shopCardPrefab).GetComponent<ShopCard>();
				shopCard.transform.SetParent(allCardsGrid.transform,false);
				allCards.Add(shopCard);
            }
		}
		foreach (FilterButton filterButton in filterButtons)
		{
			if ((string)filterButton.customData == CAMPAIGNS_PAGE)
			{
				filterButton.gameObject.SetActive(hasCampaigns);
			}
			else if ((string)filterButton.customData == SPECIALS_PAGE)
			{
				filterButton.gameObject.SetActive(hasSpecials);
			}
            else if ((string)filterButton.customData == CUSTOM_PAGE)
            {
                filterButton.gameObject.SetActive(isKongregate);
            }
        }
		LoadPage(currentPage);
	}

	public void HandleFilterButtonClick(object selected) {
		LoadPage((string)selected);
		// Every button is refreshed so each can redraw against the new selection.
		foreach (Transform filterButton in filterButtonsParent)
		{
			filterButton.GetComponent<FilterButton>().RefreshUI();
		}
	}

	public void LoadPage(string page) {
		MetricsManager.instance.LogUserMetric("ViewShop", 1, page);
		currentPage = page;
		List<ShopItem> items = new List<ShopItem>();
		if (page == CARD_PACKS_PAGE)
		{
			items = MetagameManager.instance.GetCardPackShopItems();
		}
		else if (page == CAMPAIGNS_PAGE)
		{
			items = CampaignManager.instance.GetShopItemsForShop();
		}
		else if (page == SPECIALS_PAGE)
		{
			items = MetagameManager.instance.GetSpecialShopItems();
		}
		else if (page == CUSTOM_PAGE)
		{
            items = EmoticonManager.instance.GetShopItemsForShop();
        }

		// Items fill slots in order, and unused slots are hidden. With 8 items, items 6 and 7 are
		// not shown; an unknown page leaves the list empty and hides all six slots.
		for(int i=0;i<6;i++) {
			ShopCard shopCard = allCards[i];
			if(items.Count > i) {
				shopCard.gameObject.SetActive(true);
				shopCard.item = items[i];
				shopCard.RefreshUI();
			}
			else {
				shopCard.gameObject.SetActive(false);
			}
		}
	}
}
