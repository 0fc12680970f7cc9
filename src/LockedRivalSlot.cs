/*
 * Shows a locked pinned-card slot for one rival with its XP progress, and lets the player buy the
 * missing XP with science. SetupLockedSlot must be called first: it stores the rival and slot
 * number and works out the science price. HandleCraftClick opens a purchase dialog with a preview
 * card. On Buy it updates the user's XP and science locally, saves through GameSparksManager, and
 * refreshes when the save succeeds. RefreshUI switches the craft button and cost colour according
 * to whether the player can afford the price.
 */
using UnityEngine;
using UnityEngine.UI;

public class LockedRivalSlot : MonoBehaviour
{
    public Text description;
    public Image lockIcon;
    protected string rivalID;
    protected int scienceCostUntilNextLevel;
    private int slotNum;
    protected bool waitingForServer;
    public string xpTooltip = string.Empty;

    public void SetupLockedSlot(string lockedRivalID, int lockedSlotNum)
    {
        rivalID = lockedRivalID;
        slotNum = lockedSlotNum;

        RarityEnum rarity = GameData.instance.GetRivalByID(rivalID).rarity;
        int scienceCostPerXP = MetagameManager.instance.scienceCostPerRarity[rarity];

        int xpNeededToLevel = MetagameManager.instance.GetXPNeededForNextLevel(rivalID);

        // Price is XP still needed times the per-XP cost for the rival's rarity, e.g. 3 XP at 10
        // each costs 30 science.
        scienceCostUntilNextLevel = xpNeededToLevel * scienceCostPerXP;

        bool needEarlierSlotsFilled = false;
        if (slotNum > 0)
        {
            // For a slot after the first, this checks whether the previous slot's progress is
            // still below that slot's threshold.
            needEarlierSlotsFilled = MainMenuManager.instance.user.GetXPProgressForSlot(rivalID, slotNum - 1) < MetagameManager.xpPerRivalLevel[slotNum - 1];
        }
        bool levelWasntHighEnough = MainMenuManager.instance.user.GetXPProgressForSlot(rivalID, slotNum) < MetagameManager.xpPerRivalLevel[slotNum];
        bool lockedSlot = levelWasntHighEnough && !needEarlierSlotsFilled;

        CardEffects ce = GetComponent<CardEffects>();
        if (ce != null)
        {
            ce.RemoveScienceStat();
            ce.RemoveCraftButton();
            lockIcon.gameObject.SetActive(true);
        }

        RefreshUI();
    }

    public void HandleCraftClick()
    {
        int currentScience = MainMenuManager.instance.user.science;
        if (!waitingForServer && currentScience >= scienceCostUntilNextLevel)
        {
            GameObject rivalCard = MetagameManager.instance.CreateRivalCard(rivalID, null);
            int xpUntilNextLevel = MetagameManager.instance.GetXPNeededForNextLevel(rivalID);

            CardEffects ce = rivalCard.GetComponent<CardEffects>();
            // Places the cost stat 160 units below the card.
            ce.AddScienceStat(scienceCostUntilNextLevel, true, true, false, new Vector3(0f, -160f, 0f));
            ce.GetScienceStat().tooltipOverride = "Science required to unlock early";

            GameObject lockedRivalCardHolder = Instantiate(MainMenuManager.instance.rivalsView.GetComponent<RivalsView>().lockedRivalCardHolder);
            // The holder prefab is expected to have the card container as child 0 and the count
            // text as child 1.
            rivalCard.transform.SetParent(lockedRivalCardHolder.transform.GetChild(0), false);

            GameObject lockedTextGO = lockedRivalCardHolder.transform.GetChild(1).gameObject;
            Text lockedText = lockedTextGO.GetComponent<Text>();
            if (lockedText != null)
            {
                lockedText.text = "x " + xpUntilNextLevel;
            }

            Dialog unlockDialog = DialogManager.instance.Show("Unlock New Card Slot", "You need " + xpUntilNextLevel + " cards to unlock the next slot", button3Label: "Buy", onSubmit: delegate (Dialog dialog)
            {
                if (dialog.button3Pressed)
                {
                    // Set before the save request, so further clicks do nothing while it is in
                    // flight.
                    waitingForServer = true;

                    User.RivalData rData = MainMenuManager.instance.user.GetRivalData(rivalID);
                    rData.xp += xpUntilNextLevel;
                    rData.addedXP += xpUntilNextLevel;

                    int localXP = rData.xp; // Lame - our transaction would normally handle this for us

                    // Science is deducted locally before the server answers.
                    MainMenuManager.instance.user.science -= scienceCostUntilNextLevel;

                    Dialog savingDlg = DialogManager.instance.ShowSavingDialog();

                    GameSparksManager.instance.SetRivalData(rivalID, rData, scienceCostUntilNextLevel, delegate (bool success)
                    {
                        // Both metrics are logged whether or not the save succeeded.
                        MetricsManager.instance.LogUserMetric("SpendScience", scienceCostUntilNextLevel, "CraftRivalCard", null);
                        MetricsManager.instance.LogUserMetric("CraftRivalCard", xpUntilNextLevel, rivalID, null);

                        savingDlg.Close();

                        if (success)
                        {
                            waitingForServer = false;
                            // Uses the XP captured before the request as the new total when
                            // deciding whether to show a level-up.
                            MetagameManager.instance.ShowRivalLevelUpIfNecessary(rivalID, localXP);

                            MainMenuManager.instance.rivalsView.GetComponent<RivalsView>().UpdatePinnedCards();

                            RefreshUI();
                        }
                    }, false);
                }
            });
            // The holder is moved into the dialog only after Show has returned the dialog.
            lockedRivalCardHolder.transform.SetParent(unlockDialog.cardParent, false);
        }
    }

    public void RefreshUI()
    {
        description.text = MainMenuManager.instance.user.GetXPProgressForSlot(rivalID, slotNum) + "/" + MetagameManager.xpPerRivalLevel[slotNum];

        CardEffects ce = GetComponent<CardEffects>();
        // Affordable when the price is at most the current science, e.g. a price of 30 with 30
        // science. The button is then shown and the text is white; otherwise the button is hidden,
        // the stat moves to the no-button position and the text turns red.
        if (scienceCostUntilNextLevel <= MainMenuManager.instance.user.science)
        {
            ce.SetCraftButtonActive(true);
            if (ce.scienceCostStat)
            ce.scienceCostStat.transform.localPosition = CardEffects.scienceCostLargerPos;
            ce.SetScienceTextColor(Color.white);
        }
        else
        {
            ce.SetCraftButtonActive(false);
            if (ce.scienceCostStat)
            ce.scienceCostStat.transform.localPosition = CardEffects.scienceCostLargerPosNoButton;
            ce.SetScienceTextColor(Color.red);
        }
    }
}
