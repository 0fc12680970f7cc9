/*
 * Keeps the game's campaigns in one static instance and answers lookups over them: by ID, the
 * campaign that holds a level, and a level's position. The constructor fills the list when the
 * component is created, so lookups only find campaigns after that point.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using GameSparks.Api.Requests;
using GameSparks.Core;
using GameSparks.Api.Messages;
using GameSparks.RT; //realtime


public class CampaignManager : MonoBehaviour {
	
	private CampaignManager() 
	{
        instance = this;

        // this will set up all the campaigns and their levels

        Campaign campaign1 = new Campaign("newtricks", "Old Rivals, New Tricks");
        // The levels go in pairs per part, normal then hard. Views find them as part times
        // levels-per-part plus an offset, so reordering these lines changes which level supplies a
        // part's title and reward card.
        campaigns.Add(campaign1);
        campaign1.levels.Add(new PrinceInHidingCampaignLevel(false));
        campaign1.levels.Add(new PrinceInHidingCampaignLevel(true)); //hard
        campaign1.levels.Add(new CollapsibleBridgeCampaignLevel(false));
        campaign1.levels.Add(new CollapsibleBridgeCampaignLevel(true)); //hard
        campaign1.levels.Add(new DanseMacabreCampaignLevel(false));
        campaign1.levels.Add(new DanseMacabreCampaignLevel(true)); //hard
    }

    public static bool ENABLED = true;

    public static CampaignManager instance;
    
    public List<Campaign> campaigns = new List<Campaign>();

    //-----

    public Campaign GetCampaignByID(string campaignID)
    {
        for (int i=0; i<campaigns.Count; i++)
        {
            if (campaigns[i].campaignID == campaignID) return campaigns[i];
        }

        return null;
    }
    
    /// <summary>
    /// Returns the level's index within its own campaign, not across all campaigns, or -1 when no
    /// campaign holds it.
    /// </summary>
    public int GetCampaignLevelIndex(CampaignLevel level)
    {
        for (int i=0; i<campaigns.Count; i++)
        {
            int levelIndex = campaigns[i].levels.IndexOf(level);
            if (levelIndex != -1) return levelIndex;
        }
        return -1;
    }

    public Campaign GetCampaignForLevel(CampaignLevel level)
    {
        for (int i = 0; i < campaigns.Count; i++)
        {
            if (campaigns[i].levels.Contains(level))
                return campaigns[i];
        }
        return null;
    }

    public List<ShopItem> GetShopItemsForShop()
    {
        return new List<ShopItem>();
    }
}
