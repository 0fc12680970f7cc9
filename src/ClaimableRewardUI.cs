/*
 * Displays one pending reward (coins, rival-card XP or a card) under rewardParent, then commits it
 * through a server call. Reset must run before any Show method: it creates the gold stat and both
 * rival card objects on first use, hides them, releases any shown card and clears the grant flags.
 * Each Show method sets its own flag plus the reward ID or amount and builds the display.
 * GrantCurrentReward then checks the flags in the order coins, rival cards, card and issues
 * exactly one server call. Its callback closes the saving dialog, plays celebration effects on
 * success and invokes onComplete.
 */
using UnityEngine;
using UnityEngine.UI;

public class ClaimableRewardUI : MonoBehaviour
{
    public Transform rewardParent;
    public GameObject rivalCardPrefab;
    public GameObject claimQuestEffectPrefab;

    /// <summary>
    /// These hidden fields are filled at runtime by Reset and ShowCardReward and are not wired up
    /// in the Inspector.
    /// </summary>
    [HideInInspector]
    public Stat gold;
    [HideInInspector]
    public GameObject rivalCard1;
    [HideInInspector]
    public GameObject rivalCard2;
    [HideInInspector]
    public Card card;

    /// <summary>
    /// Each flag is set by one Show method and cleared only by Reset. Show methods leave the other
    /// flags alone, so if several are set, GrantCurrentReward grants only the first in the order
    /// coins, rival cards, card.
    /// </summary>
    private bool _grantCoins;
    private bool _grantRivalCards;
    private bool _grantCard;

    /// <summary>
    /// Shared by the rival and card rewards. _amount is the coin count for coins and the XP to add
    /// for rival cards.
    /// </summary>
    private string _rewardID;
    private int _amount;

    public void ShowCoinReward(int amount)
    {
        _grantCoins = true;
        _amount = amount;

        // Pop is suppressed while the amount is set so it appears without animation. The pop plays
        // only after the grant succeeds, and noPop is restored right after.
        gold.noPop = true;
        gold.Set(null, amount);
        gold.noPop = false;

        gold.gameObject.SetActive(true);

        gold.tooltipOverride = "Reward: Coins";
    }

    /// <summary>
    /// Shows a second copy of the rival card only when amount is exactly 2 and hides it for any
    /// other value. The same amount is the XP added on grant.
    /// </summary>
    public void ShowRivalCardReward(string rivalID, int amount)
    {
        _grantRivalCards = true;
        _rewardID = rivalID;
        _amount = amount;

        rivalCard1.GetComponent<RivalCard>().SetRivalID(rivalID);
        rivalCard1.gameObject.SetActive(true);
        rivalCard1.GetComponent<RivalCard>().RefreshUI();
        rivalCard1.GetComponent<RivalCard>().AddScienceGainStatIfMaxLevel(false);

        rivalCard1.GetComponent<RivalCard>().tooltipOverride = "Reward: " + GameData.instance.GetRivalByID(rivalID).rivalName;

        if (amount == 2)
        {
            rivalCard2.GetComponent<RivalCard>().SetRivalID(rivalID);
            rivalCard2.gameObject.SetActive(true);
            rivalCard2.GetComponent<RivalCard>().RefreshUI();
            rivalCard2.GetComponent<RivalCard>().AddScienceGainStatIfMaxLevel(false);
        }
        else
        {
            rivalCard2.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Releases any card from an earlier call before creating the new one, so repeated calls never
    /// leave two cards under rewardParent.
    /// </summary>
    public void ShowCardReward(string cardID)
    {
        _grantCard = true;
        _rewardID = cardID;

        if (card != null)
        {
            card.Release();
            card = null;
        }

        card = GameData.instance.CreateCard(_rewardID);
        card.transform.SetParent(rewardParent, false);
        card.transform.localPosition = new Vector3(0, 0, 0);
        card.gameObject.SetActive(true);
        card.RefreshUI();

        bool isNew = !MainMenuManager.instance.user.unlockedCards.Contains(_rewardID);
        card.GetComponent<CardEffects>().RemoveScienceStat();
    }

    /// <summary>
    /// The first call creates the gold stat at local (0,10), rivalCard2 at (-10,10) and rivalCard1
    /// at the origin of rewardParent, and later calls reuse them. _rewardID is not cleared here.
    /// </summary>
    public void Reset()
    {
        if (gold == null)
        {
            gold = Stat.AddStat(rewardParent, 0, "COINS", null, null, StatSize.SIZE_EXTRALARGE);
            gold.transform.localPosition = new Vector3(0, 10, 0);
            gold.noMoveLayerWhenPop = true;
        }

        if (rivalCard2 == null)
        {
            rivalCard2 = Instantiate(rivalCardPrefab);
            rivalCard2.transform.SetParent(rewardParent, false);
            rivalCard2.transform.localPosition = new Vector3(-10, 10, 0);
        }

        if (rivalCard1 == null)
        {
            rivalCard1 = Instantiate(rivalCardPrefab);
            rivalCard1.transform.SetParent(rewardParent, false);
            rivalCard1.transform.localPosition = new Vector3(0, 0, 0);
        }
        rivalCard1.gameObject.SetActive(false);
        rivalCard2.gameObject.SetActive(false);

        gold.gameObject.SetActive(false);

        if (card != null)
        {
            card.Release();
            card = null;
        }

        _grantCoins = false;
        _grantRivalCards = false;
        _grantCard = false;
        _amount = 0;
    }

    /// <summary>
    /// If no dialog is passed in, a saving dialog is opened. Every branch closes it, inside the
    /// server callback or directly when no flag is set. onComplete, if given, runs after success
    /// and after failure alike.
    /// </summary>
    public void GrantCurrentReward(Dialog currentSavingDialog, string coinMetricSC, string coinMetricSSC, string rivalCardMetricCat, string rivalCardScienceMetricSC, string cardMetricCat, string cardScienceMetricSC, System.Action onComplete)
    {
        if (currentSavingDialog == null)
        {
            currentSavingDialog = DialogManager.instance.ShowSavingDialog();
        }

        if (_grantCoins)
        {
            GameSparksManager.instance.AddCoins(_amount, coinMetricSC, coinMetricSSC, (success) =>
            {
                currentSavingDialog.Close();
                if (success)
                {
                    PlayCelebrationEffects();
                    gold.Pop();
                }
                if (onComplete != null)
                {
                    onComplete();
                }
            });
        }
        else if (_grantRivalCards)
        {
            var rivalData = MainMenuManager.instance.user.GetRivalData(_rewardID);
            // A rival already at max XP cannot gain more, so the reward becomes science. The
            // amount is looked up by the rival's rarity instead of using _amount.
            if (rivalData.xp >= MetagameManager.instance.maxRivalXP)
            {
                var sciencePerRarity = MetagameManager.instance.scienceGainPerRarity[GameData.instance.GetRivalByID(rivalData.rivalID).rarity];
                GameSparksManager.instance.AddScience(sciencePerRarity, rivalCardScienceMetricSC, rivalData.rivalID, (success) =>
                {
                    currentSavingDialog.Close();
                    if (success)
                    {
                        PlayCelebrationEffects();

                        // The rival card may have no science stat, so the pop is guarded. noPop is
                        // cleared so Pop actually animates.
                        if (rivalCard1.GetComponent<CardEffects>().GetScienceStat() != null)
                        {
                            rivalCard1.GetComponent<CardEffects>().GetScienceStat().noPop = false;
                            rivalCard1.GetComponent<CardEffects>().GetScienceStat().noMoveLayerWhenPop = true;
                            rivalCard1.GetComponent<CardEffects>().GetScienceStat().Pop();
                        }
                    }
                    if (onComplete != null)
                    {
                        onComplete();
                    }
                });
            }
            else
            {
                // XP is added to the local rival data before sending. localRivalXP keeps the new
                // total for the level-up check. For example, xp 8 plus _amount 2 sends 10 and
                // passes 10 to ShowRivalLevelUpIfNecessary.
                rivalData.xp += _amount;
                rivalData.addedXP += _amount;
                var localRivalXP = rivalData.xp;

                GameSparksManager.instance.SetRivalData(_rewardID, rivalData, 0, (success) =>
                {
                    currentSavingDialog.Close();
                    // The metric is logged whether or not the save succeeded.
                    MetricsManager.instance.LogUserMetric(rivalCardMetricCat, _amount, _rewardID);
                    if (success)
                    {
                        PlayCelebrationEffects();
                        MetagameManager.instance.ShowRivalLevelUpIfNecessary(_rewardID, localRivalXP);
                    }
                    if (onComplete != null)
                    {
                        onComplete();
                    }
                });
            }
        }
        else if (_grantCard)
        {
            // A card the user already owns is converted into science by the card's rarity.
            // Otherwise the card is unlocked through CraftCard.
            if (MainMenuManager.instance.user.unlockedCards.Contains(_rewardID))
            {
                var sciencePerRarity = MetagameManager.instance.scienceGainPerRarity[GameData.instance.GetCardRarity(_rewardID)];
                GameSparksManager.instance.AddScience(sciencePerRarity, cardScienceMetricSC, _rewardID, (success) =>
                {
                    currentSavingDialog.Close();
                    if (success)
                    {
                        PlayCelebrationEffects();

                        if (card.GetComponent<CardEffects>().GetScienceStat() != null)
                        {
                            card.GetComponent<CardEffects>().GetScienceStat().noPop = false;
                            card.GetComponent<CardEffects>().GetScienceStat().noMoveLayerWhenPop = true;
                            card.GetComponent<CardEffects>().GetScienceStat().Pop();
                        }
                    }
                    if (onComplete != null)
                    {
                        onComplete();
                    }
                });
            }
            else
            {
                GameSparksManager.instance.CraftCard(0, _rewardID, (success) =>
                {
                    currentSavingDialog.Close();
                    // Logs the unlocked-card count as read when the callback runs.
                    MetricsManager.instance.LogUserMetric(cardMetricCat, MainMenuManager.instance.user.unlockedCards.Count, _rewardID);
                    if (success)
                    {
                        PlayCelebrationEffects();
                    }
                    if (onComplete != null)
                    {
                        onComplete();
                    }
                });
            }
        }
        else
        {
            currentSavingDialog.Close();
            if (onComplete != null)
            {
                onComplete();
            }
        }
    }

    /// <summary>
    /// Spawns the effect at rewardParent's position, plays its particle system and destroys it
    /// after twice the particle duration so the effect can finish. Also plays the points sound.
    /// </summary>
    void PlayCelebrationEffects()
    {
        var claimQuestEffects = Instantiate(claimQuestEffectPrefab);
        claimQuestEffects.GetComponent<ParticleSystem>().Play();
        Destroy(claimQuestEffects.gameObject, claimQuestEffects.GetComponent<ParticleSystem>().duration * 2);
        claimQuestEffects.transform.position = rewardParent.transform.position;

        AudioManager.instance.PlayEffect(AudioManager.instance.clipPoints);
    }
}
