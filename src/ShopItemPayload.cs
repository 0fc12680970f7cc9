/*
 * Models what a shop item delivers and what it costs. ShopItemCost holds the price and optional
 * discount text. ShopItemPayload is the base for three payload kinds that convert to and from an
 * underscore-joined identifier string, give a metric value and card title, and grant the item.
 * Each GrantItemToUser shows a saving dialog and calls GameSparksManager; in its callback it
 * closes that dialog, reloads a view and shows a result dialog. The card-pack and emote kinds may
 * first set a server flag and continue only when it is saved.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class ShopItemCost
{
    /// <summary>
    /// Prices in two currencies; ShopCard shows coins when above zero and otherwise kreds.
    /// </summary>
    public int kreds;
    public int coins;
    public string discountText;

    public ShopItemCost()
    {

    }
}

public class ShopItemPayload
{
    public const string CARDPACKS = "newcardpacks";
    public const string CAMPAIGNS = "campaigns";
    public const string CUSTOM_EMOTE = "customemote";

    /// <summary>
    /// Splits the identifier on underscores and checks the part count for the prefix:
    /// newcardpacks_5 gives a card pack payload with numPacks 5, and campaigns_abc_2 gives
    /// campaignID abc with numParts 2. A wrong count, empty field or unknown prefix returns null; a
    /// null identifier throws on Split, and a non-numeric count throws from Convert.ToInt32.
    /// </summary>
    public static ShopItemPayload ConstructFromKongregateIdentifier(string itemIdentifer)
    {
        string[] parts = itemIdentifer.Split('_');
        if (parts != null)
        {
            switch (parts[0])
            {
                case CARDPACKS:
                    if (parts.Length == 2)
                    {
                        ShopCardPackPayload cardPack = new ShopCardPackPayload();
                        if (parts[1] != string.Empty && parts[1] != null)
                        {
                            cardPack.numPacks = Convert.ToInt32(parts[1]);
                            return cardPack;
                        }
                    }
                    break;
                case CAMPAIGNS:
                    // A campaign ID containing an underscore splits into more than three parts and
                    // so yields null.
                    if (parts.Length == 3)
                    {
                        ShopCampaignPayload campaign = new ShopCampaignPayload();
                        if (parts[1] != string.Empty && parts[1] != null
                            && parts[2] != string.Empty && parts[2] != null)
                        {
                            campaign.campaignID = parts[1];
                            campaign.numParts = Convert.ToInt32(parts[2]);
                            return campaign;
                        }
                    }
                    break;
                case CUSTOM_EMOTE:
                    if (parts.Length == 2)
                    {
                        ShopCustomEmotePayload emote = new ShopCustomEmotePayload();
                        if (parts[1] != string.Empty && parts[1] != null)
                        {
                            emote.numEmotes = Convert.ToInt32(parts[1]);
                            return emote;
                        }
                    }
                    break;
                default:
                    break;
            }
        }

        return null;
    }

    /// <summary>
    /// The base versions return null, -1 or do nothing, and each of the three subclasses overrides
    /// all four.
    /// </summary>
    public virtual string GetKongregateIdentifier()
    {
        return null;
    }

    public virtual int GetMetricValue()
    {
        return -1;
    }

    public virtual string GetCardTitle()
    {
        return null;
    }

    public virtual void GrantItemToUser(int coinsToSpend)
    {

    }
}

public class ShopCardPackPayload : ShopItemPayload {
    public int numPacks;

    public ShopCardPackPayload() {

    }

    /// <summary>
    /// Builds the same form that ConstructFromKongregateIdentifier parses, so numPacks 5
    /// round-trips through newcardpacks_5.
    /// </summary>
    public override string GetKongregateIdentifier()
    {
        return CARDPACKS + "_" + numPacks.ToString();
    }

    /// <summary>
    /// The metric value is the count parsed from the identifier for each kind: packs here, parts
    /// and emotes in the other two.
    /// </summary>
    public override int GetMetricValue()
    {
        return numPacks;
    }

    public override string GetCardTitle()
    {
        // Adds s only above one: 1 gives 1 Card Pack, and 3 gives 3 Card Packs.
        return numPacks + " Card Pack" + (numPacks > 1 ? "s" : string.Empty);
    }

    public override void GrantItemToUser(int coinsToSpend)
    {
        Dialog savingDlg = DialogManager.instance.ShowSavingDialog();
        // Buying exactly 25 packs first sets the BoughtStarterPack flag. The purchase runs only if
        // saving the flag succeeds; otherwise the saving dialog is closed.
        if(numPacks == 25) {
            GameSparksManager.instance.AddFlag("BoughtStarterPack", delegate(bool success) {
                if(success) {
                    DoBuyCardPack(savingDlg, coinsToSpend);
                } else {
                    savingDlg.Close();
                }
            });
        }
        else {
            DoBuyCardPack(savingDlg, coinsToSpend);
        }
    }

    void DoBuyCardPack(Dialog savingDialog, int coinsToSpend) {
        // The shop reloads either way; only a purchase the server took shows the success dialog.
        GameSparksManager.instance.BuyCardPack(coinsToSpend, numPacks, delegate(bool success) {
            savingDialog.Close();
            MainMenuManager.instance.shopView.GetComponent<ShopView>().Load();
            if(!success) return;
            // Pressing the Open button (button1) moves on to the card pack view.
            DialogManager.instance.Show("Success", "You bought " + numPacks + " card pack" + (numPacks > 1 ? "s." : "."), "Open", null, null, true, delegate(Dialog dlg) {
                if(dlg.button1Pressed) {
                    MainMenuManager.instance.OpenCardPackView();
                }
            });
        });
    }
}

public class ShopCampaignPayload : ShopItemPayload
{
    public string campaignID;
    public int numParts;

    public ShopCampaignPayload()
    {

    }

    public override string GetKongregateIdentifier()
    {
        return CAMPAIGNS + "_" + campaignID + "_" + numParts.ToString();
    }

    public override int GetMetricValue()
    {
        return numParts;
    }

    public override string GetCardTitle()
    {
        // The title comes from the campaign looked up by campaignID, not from the payload itself.
        return CampaignManager.instance.GetCampaignByID(campaignID).campaignName;
    }

    public override void GrantItemToUser(int coinsToSpend)
    {
        Dialog savingDlg = DialogManager.instance.ShowSavingDialog();
        // On failure only the saving dialog closes, and no view reloads.
        GameSparksManager.instance.BuyCampaign(coinsToSpend, campaignID, numParts, delegate(bool success) {
            savingDlg.Close();
            if(!success) return;
            // The result depends on the screen in view: if the campaigns view is showing, it is
            // reloaded with a plain Okay dialog; otherwise the shop reloads and the dialog's Play
            // button opens the campaigns view.
            bool viewingCampaigns = MainMenuManager.instance.campaignsView.activeInHierarchy;
            if(viewingCampaigns) {
                MainMenuManager.instance.campaignsView.GetComponent<CampaignsView>().Load();
                DialogManager.instance.Show("Success",
                                            "You unlocked campaign levels!",
                                            "Okay",
                                            null,
                                            null, false, null);
            }
            else {
                MainMenuManager.instance.shopView.GetComponent<ShopView>().Load();
                DialogManager.instance.Show("Success",
                                            "You unlocked campaign levels!",
                                            "Play",
                                            null,
                                            null,
                                            true,
                                            
                                            delegate(Dialog dlg) {
                                                if(dlg.button1Pressed) {
                                                    MainMenuManager.instance.CampaignsView();
                                                }
                                            });
            }

        });
    }
}

public class ShopCustomEmotePayload : ShopItemPayload
{
    public int numEmotes;

    public ShopCustomEmotePayload()
    {

    }

    public override string GetKongregateIdentifier()
    {
        return CUSTOM_EMOTE + "_" + numEmotes.ToString();
    }

    public override int GetMetricValue()
    {
        return numEmotes;
    }

    public override string GetCardTitle() {
        return numEmotes + " Custom Chat Message" + (numEmotes > 1 ? "s" : string.Empty);
    }

    public override void GrantItemToUser(int coinsToSpend) {
        Dialog savingDlg = DialogManager.instance.ShowSavingDialog();
        // Buying with coins first saves the BoughtEmoteWithCoins flag and buys only if that
        // succeeds; a zero-coin purchase buys directly.
        if(coinsToSpend != 0) {
            GameSparksManager.instance.AddFlag("BoughtEmoteWithCoins", delegate (bool success) {
            	if(success) {
					DoBuyCustomEmote(savingDlg, coinsToSpend);
				} else {
					savingDlg.Close();
				}
            });
        }
        else {
        	DoBuyCustomEmote(savingDlg, coinsToSpend);
        }
    }

    void DoBuyCustomEmote(Dialog savingDlg, int coins) {
        // An empty string and the coin amount go to the server. On return the shop reloads, and
        // CreateCustomEmote runs whether or not the call succeeded.
        GameSparksManager.instance.AddCustomEmote(string.Empty, coins, delegate (bool success) {
            savingDlg.Close();
            MainMenuManager.instance.shopView.GetComponent<ShopView>().Load();
            CreateCustomEmote();
        });
    }

    public static void CreateCustomEmote() {
        // Runs only when the user's customEmotes list exists and contains an empty string entry;
        // otherwise no prompt opens.
        if (MainMenuManager.instance.user.customEmotes != null && MainMenuManager.instance.user.customEmotes.IndexOf(string.Empty) != -1)
        {
            Dialog dialog = DialogManager.instance.Show("Customize Chat Message", "Create your permanent custom chat message. Warning: abusive or vulgar content may be removed.", null, "OK", "Custom message", null, null, false, delegate (Dialog dialog1) {
                // The typed text passes through WordFilter before it is shown for confirmation,
                // and the filtered text is what gets saved.
                string emote = WordFilter.instance.FilterText(dialog1.input1.text, false);
                DialogManager.instance.Show("Confirm Message", "Your custom message will be:\n\n" + emote + "\n\nDoes this look okay?", "Back", "Create", null, null, null, false, delegate (Dialog dialog2) {
                    // Create saves the message at zero coins and reports the outcome; Back calls
                    // CreateCustomEmote again, which reopens the input prompt.
                    if(dialog2.button2Pressed) {
                        Dialog savingDlg = DialogManager.instance.ShowSavingDialog();
                        GameSparksManager.instance.AddCustomEmote(emote, 0, delegate (bool success) {
                            savingDlg.Close();
                            DialogManager.instance.Show(success ? "Success" : "Error", success ? "Play a multiplayer game to try out your new message!" : "Please reload the page to try again", "Okay", null, null, null, null, false, null);
                        });
                    }
                    else {
                        CreateCustomEmote();
                    }
                });
            });
            // The limit and content type are set on the returned dialog after Show, so its input
            // allows at most 120 characters of standard text.
            dialog.input1.characterLimit = 120;
            dialog.input1.contentType = InputField.ContentType.Standard;
        }
    }
}
