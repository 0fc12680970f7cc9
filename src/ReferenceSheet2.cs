/*
 * Builds a paged rules reference screen. It makes one filter button per child of contentParent,
 * and each button switches which single child page is visible. It also shows one sample card and
 * two sample rival cards as illustrations. Start creates the buttons and samples and opens page 0;
 * LoadPage shows the chosen page, refreshes every button and logs a view metric; HandleBackButton
 * fires a tutorial trigger and toggles the sheet through the dialog manager.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ReferenceSheet2 : MonoBehaviour
{
    /// <summary>
    /// Assigned in the constructor, so it refers to whichever instance was constructed last.
    /// </summary>
    public static ReferenceSheet2 instance;

    public Transform cardParent;
    public Transform rivalCardParent1;
    public Transform rivalCardParent2;
    public List<IconInText> iconInTexts;

    public GameObject buyingReference;
    public GameObject combatReference;

    public GameObject rivalCardPrefab;
    public GameObject filterButtonPrefab;
    public Transform filterButtonsParent;
    public Transform contentParent;
    public Transform scienceSection;
    public Text abilitiesText;

    public ReferenceSheet2()
    {
        instance = this;
    }

    // Start is called before the first frame update
    void Start()
    {
        // Buttons are generated only when the parent is empty, so buttons already placed under it
        // are kept and none are added twice.
        if (filterButtonsParent.childCount == 0)
        {
            for (int i = 0; i < contentParent.childCount; i++)
            {
                FilterButton button = GameObject.Instantiate(filterButtonPrefab).GetComponent<FilterButton>();
                // The page index i is the value HandleFilterButtonClick later unboxes as an int to
                // pick the page.
                button.Init(i, contentParent.GetChild(i).name, null, null, HandleFilterButtonClick, false);
                if (i == 0)
                {
                    // Marks the first button as selected so the highlight matches the LoadPage(0)
                    // call below.
                    FilterButton.selected = button;
                }
                button.RefreshUI();
                button.transform.SetParent(filterButtonsParent, false);
            }
        }

        LoadPage(0);

        // The placeholder values below only show where each field appears on a card; the empty
        // resource list and zero gold give it no cost.
        Card card = ObjectPoolManager.instance.GetObject(PoolType.CARD).GetGameObject().GetComponent<Card>();
        card.noClick = true;
        card.cardName = "Name";
        card.type = card.preRuinedType = "Mounted";
        card.durability = 2;
        card.attack = 2;
        card.culture = 2;
        card.shortSpecial = "Special ability";
        card.cardID = "knight";
        card.cardsViewCostsGrid = null;
        card.resourceCosts = new List<string>();
        card.goldCost = 0;
        card.noClick = true;
        card.transform.SetParent(cardParent, false);
        card.RefreshUI(null);

        GameObject rivalCardObj1 = GameObject.Instantiate(rivalCardPrefab);
        RivalCard rivalCard = rivalCardObj1.GetComponent<RivalCard>();
        // Indexes 0 and 11 require GameData.instance.rivals to hold at least twelve entries, or
        // this throws.
        rivalCard.SetRivalID(GameData.instance.rivals[0].rivalID);
        rivalCard.RefreshUI();
        rivalCard.transform.SetParent(rivalCardParent1, false);

        GameObject rivalCardObj2 = GameObject.Instantiate(rivalCardPrefab);
        RivalCard rivalCard2 = rivalCardObj2.GetComponent<RivalCard>();
        rivalCard2.SetRivalID(GameData.instance.rivals[11].rivalID);
        rivalCard2.RefreshUI();
        rivalCard2.transform.SetParent(rivalCardParent2, false);

        scienceSection.gameObject.SetActive(false);

        abilitiesText.text = "- Most cards have special abilities that can help you win" +
            "\n- Abilities are often affected by the Type of cards you have" +
            "\n- Hover the mouse over an ability to learn more about it";
    }

    public void HandleFilterButtonClick(object selected)
    {
        // The cast throws if selected is not a boxed int.
        LoadPage((int)selected);
    }

    public void LoadPage(int index)
    {
        // With four pages and index 2, only child 2 is activated and children 0, 1 and 3 are
        // hidden.
        for (int i = 0; i < contentParent.childCount; i++)
        {
            contentParent.GetChild(i).gameObject.SetActive(i == index);
        }

        foreach (IconInText iconInText in iconInTexts)
        {
            iconInText.Init(GetComponentInParent<Canvas>());
        }

        RefreshButtons();

        // An index outside the child range gets through the loop above with every page hidden, but
        // throws here at GetChild.
        MetricsManager.instance.LogUserMetric("ViewRules", 1, contentParent.GetChild(index).name);
    }
    private void RefreshButtons()
    {
        foreach (Transform child in filterButtonsParent)
        {
            FilterButton button = child.GetComponent<FilterButton>();
            button.RefreshUI();
        }
    }

    public void HandleBackButton()
    {
        // The tutorial trigger fires before the sheet is toggled.
        TutorialManager.instance.TriggerTutorial(TutorialTrigger.RULES_CLOSED);
        DialogManager.instance.ToggleReferenceSheet();
    }
}
