/*
 * UI row for one alliance in a list. SetItemFunction sets the action button's label, tooltip and
 * remove-invite button for either "join" or "request", and the button handlers pass allianceId to
 * AllianceManager.instance, choosing the call by the stored itemFunction.
 */
using UnityEngine;
using UnityEngine.UI;

public class AllianceDocViewItem : MonoBehaviour {

	public Text allianceName;
	public Text allianceDescription;
	public Text actionButtonText;
	public string allianceId;
	public GameObject removeInviteButton;
	public string itemFunction = ""; // "join" or "request"

	public Text allianceNumMembers;

	/// <summary>
	/// Any other value only stores itemFunction and shows the member count, leaving label, tooltip
	/// and remove button as they were; JoinOrRequestAlliance then does nothing.
	/// </summary>
	public void SetItemFunction(string newFunction){
		itemFunction = newFunction;
		if (itemFunction == "join")
		{
			actionButtonText.text = "Join";
			actionButtonText.GetComponentInParent<StaticTooltipShower>().tipsString = "Join this alliance";
			removeInviteButton.SetActive(true);
		}
		else if (itemFunction == "request")
		{
			actionButtonText.text = "Request";
			actionButtonText.GetComponentInParent<StaticTooltipShower>().tipsString = "Ask to join this alliance";
			removeInviteButton.SetActive(false);
		}
		allianceNumMembers.gameObject.SetActive(true);
		// Marks the Text for layout and redraw so the new label shows at once.
		actionButtonText.SetAllDirty();
	}
    
    public void JoinOrRequestAlliance()
    {
        if (itemFunction == "join")
        {
            AllianceManager.instance.JoinInvitedAlliance(allianceId);
        }
        else if (itemFunction == "request")
        {
            AllianceManager.instance.RequestAllianceMembership(allianceId, allianceName.text);
        }
    }
	
	public void RemoveInvite(){
		AllianceManager.instance.AllianceRemoveInvite (allianceId);
	}
}
