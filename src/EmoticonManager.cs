/*
 * Drives emotes in a match. It builds the emote panel, opened from the top player's face image,
 * from the AI profile's emotes plus the user's custom ones. Clicks are sent over the network
 * player, and received emotes are shown as EmoteUI bubbles on the sender. In fake multiplayer
 * games, emotes from human players can trigger a delayed AI reply through the same network path.
 * Shop items for buying custom emotes are also built here.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using Opencoding.CommandHandlerSystem;
using System;

/*
 * Handles HUD emote buttons and sending emotes
 */
public class EmoticonManager : MonoBehaviour {
    public static EmoticonManager instance;

    public GameObject emotePrefab;
    public List<GameObject> activeEmotes;
    public GameObject emotePanel;
    public GameObject emoteButtonPrefab;
    public GameObject rivalCardPrefab;
    public bool emotesEnabled;

    protected AIEmoteProfile aiEmoteProfile;
    public float minResponseDelay = 2.0f;
    public float maxResponseDelay = 4.0f;

    /// <summary>
    /// The static instance is set when the object is constructed, so other code can reach this
    /// manager through it.
    /// </summary>
    private EmoticonManager() {
        instance = this;
        activeEmotes = new List<GameObject>();
    }

    private void Awake() {
        CommandHandlers.RegisterCommandHandlers(this);

        aiEmoteProfile = new AIEmoteProfile();
        aiEmoteProfile.SetNormalProfile();

        emotePanel.SetActive(false);
        emotesEnabled = false;
    }

    /// <summary>
    /// Gives the top-location player's face image a button that toggles the panel. A button is
    /// added when none exists and emotes are on. An existing button gets its listeners replaced
    /// when emotes are off, so the toggle then only closes the panel. An existing button with
    /// emotes on is left as it is.
    /// </summary>
    public void SetupPlayerImageListener() {
        GameObject rivalFaceImageObj = GameEngine.instance.GetPlayerByLocation(Location.TOP).rivalFaceImage.gameObject;
        Button rivalFaceImageButton = rivalFaceImageObj.GetComponentInChildren<Button>();

        if (rivalFaceImageButton == null && emotesEnabled) {
            // Add button, if necessary, to toggle the emote panel

            rivalFaceImageButton = rivalFaceImageObj.AddComponent<Button>();
            rivalFaceImageButton.onClick.AddListener(() => {
                ToggleEmotePanel();
            });
        } else if (rivalFaceImageButton != null && !emotesEnabled) {
            // Overwrite onClick listener since "trophies" are different than in MP games.
            rivalFaceImageButton.onClick.RemoveAllListeners();
            rivalFaceImageButton.onClick.AddListener(() => {
                ToggleEmotePanel();
            });
        }

        // Initialize the emote panel
        if (emotesEnabled) {
            // Remove the emote buttons
            for (int i = emotePanel.transform.childCount - 1; i >= 0; i--) {
                if (emotePanel.transform.GetChild(i).GetComponentInChildren<Text>() != null) {
                    Destroy(emotePanel.transform.GetChild(i).gameObject);
                }
            }

            // Add the emote buttons
            List<string> emotesToAdd = new List<string>(aiEmoteProfile.emotes);
            if (MainMenuManager.instance.user.customEmotes != null) {
                emotesToAdd.AddRange(MainMenuManager.instance.user.customEmotes);
            }
            foreach (string emote in emotesToAdd) {
                string emoteString = emote;
                // Empty strings in either list make no button.
                if (emoteString != string.Empty) {
                    GameObject emoteButton = Instantiate(emoteButtonPrefab, Vector3.zero, Quaternion.identity);
                    emoteButton.GetComponentInChildren<Text>().text = emoteString;
                    UnityEngine.Events.UnityAction listener = new UnityEngine.Events.UnityAction(() => {
                        HandleEmoteButton(emoteString);
                    });
                    emoteButton.GetComponent<Button>().onClick.AddListener(listener);
                    emoteButton.transform.SetParent(emotePanel.transform, false);
                }
            }
        }
    }

    /*
     * Call this at appropriate time to setup emotes (e.g., if this is campaign, do not setup emotes)
     */
    public void InitializeEmoticonManager() {
        // Emotes are off in PvE games. SetupPlayerImageListener must run after this, because it
        // reads emotesEnabled.
        instance.emotesEnabled = !MainMenuManager.instance.isPvEGame;
        aiEmoteProfile.SetNormalProfile();
        SetupPlayerImageListener();
    }

    /// <summary>
    /// Does nothing when the profile returns an empty string. An override of 0 means the field
    /// default is used. For example, a response passes 2 and 5 and gets a random delay in that
    /// range, while a plain call uses 2 to 4.
    /// </summary>
    public void EmitAIEmoteIfNecessary(AIEmoteProfile.EMOTE_EVENT_TYPE eventType, string emoteToRespondTo = "", float minResponseDelayOverride = 0f, float maxResponseDelayOverride = 0f) {
        if (aiEmoteProfile == null) { return; }

        string emote = aiEmoteProfile.GenerateEmoteIfNecessary(eventType, emoteToRespondTo);

        if (emote != string.Empty) {

            float minResponse = minResponseDelay;
            if (minResponseDelayOverride != 0f) {
                minResponse = minResponseDelayOverride;
            }

            float maxResponse = maxResponseDelay;
            if (maxResponseDelayOverride != 0f) {
                maxResponse = maxResponseDelayOverride;
            }

            float delayResponseSeconds = UnityEngine.Random.Range(minResponse, maxResponse);
            StartCoroutine(EmitEmoteAfterDelay(emote, delayResponseSeconds));
        }
    }

    /*
     * Sends RPC to "deal" with emote
     */
    public void HandleEmoteButton(string stringEmote) {
        if (GameEngine.instance.GetLocalPlayer() && GameEngine.instance.GetLocalPlayer().networkPlayer) {
            GameEngine.instance.GetLocalPlayer().networkPlayer.EmitEmote(stringEmote);
        }
        emotePanel.SetActive(false);
    }

    /*
     * When emote is received, display it over the sending player graphic.
     */
    public void HandleEmoteRPC(string stringEmote, Player sendingPlayer) {
        EmitEmote(stringEmote, sendingPlayer);

        // React if necessary
        if (MainMenuManager.instance.isFakeMP && sendingPlayer.GetComponent<AIPlayer>() == null) {
            EmitAIEmoteIfNecessary(AIEmoteProfile.EMOTE_EVENT_TYPE.RESPONSE, stringEmote, 2f, 5f);
        }
    }

    public void ToggleEmotePanel() {
        if (!emotesEnabled) {
            emotePanel.SetActive(false);
            return;
        }

        if (emotePanel.activeSelf) {
            emotePanel.SetActive(false);
        } else {
            emotePanel.SetActive(true);
        }
    }

    /// <summary>
    /// After the delay, sends only if the game canvas is visible and a remote player with a network
    /// player exists. Otherwise the emote is dropped.
    /// </summary>
    protected IEnumerator EmitEmoteAfterDelay(string emote, float delay = 0) {
        yield return new WaitForSeconds(delay);

        // Make sure we are NOT showing the main menu (i.e., Off To The Cities in a singleplayer game), but are in the game
        if (MainMenuManager.instance.gameCanvasVisible && GameEngine.instance.GetRemotePlayer() && GameEngine.instance.GetRemotePlayer().networkPlayer) {
            // Send the emote to the REMOTE player
            GameEngine.instance.GetRemotePlayer().networkPlayer.EmitEmote(emote);
        }
    }

    /*
     * Displays the given emote over the sending player
     */
    public void EmitEmote(string emote, Player sendingPlayer) {
        // A campaign game is one with a campaign level set. In a campaign, metrics are skipped and
        // bubbles stay 5 seconds instead of 1.5.
        bool isCampaign = GameEngine.instance.campaignLevel != null;

        // Log the emote click as a metric event. Don't log the emote in campaign games because you can chain them
        if (!isCampaign) {
            if (sendingPlayer.GetComponent<AIPlayer>() == null) {
                MetricsManager.instance.LogGameMetric(sendingPlayer.userID, "PlayerEmote", 0, null, null, emote);
            } else {
                MetricsManager.instance.LogGameMetric(sendingPlayer.userID, "AIEmote", 0, null, null, emote);
            }
        }

        GameObject emoteObj = Instantiate(emotePrefab, Vector3.zero, Quaternion.identity);
        emoteObj.transform.SetParent(sendingPlayer.transform, false);
        // Places the bubble 366 units to the left of the sending player's origin.
        emoteObj.transform.localPosition = new Vector3(-366, 0);

        emoteObj.GetComponent<EmoteUI>().Show(emote, sendingPlayer.rivalID, isCampaign ? 5f : 1.5f);
    }

    // Custom Items

    public List<ShopItem> GetShopItemsForShop() {
        List<ShopItem> shopItems = new List<ShopItem>();
        if (Kongregate.showKongregateUI) {
            if (!MainMenuManager.instance.user.HasFlag("BoughtEmoteWithCoins")) {
                AddShopCustomEmoteItemToList(shopItems, 1, 500, 0, "One Time Deal");
            }
            AddShopCustomEmoteItemToList(shopItems, 1, 0, 20, null);
        }
        return shopItems;
    }

    private void AddShopCustomEmoteItemToList(List<ShopItem> list, int numEmotes, int coins, int kreds, string discountText) {
        ShopCustomEmotePayload payload = new ShopCustomEmotePayload();
        payload.numEmotes = numEmotes;
        ShopItemCost cost = new ShopItemCost();
        cost.coins = coins;
        cost.kreds = kreds;
        cost.discountText = discountText;
        ShopItem item = new ShopItem();
        item.cost = cost;
        item.payload = payload;
        list.Add(item);
    }
}
