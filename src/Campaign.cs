/*
 * Holds a campaign's ID and name with a list of levels, which starts empty.
 */
using System.Collections.Generic;

public class Campaign
{
	public string campaignID;
	public string campaignName;
	public List<CampaignLevel> levels = new List<CampaignLevel>();
	
	public Campaign(string campaignID, string campaignName)
	{
		this.campaignID = campaignID;
		this.campaignName = campaignName;
	}
}
