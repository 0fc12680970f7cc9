/*
 * Button handlers for one alliance row, a member or a pending request, that forward its playerId
 * and shown name to AllianceManager. Remove and dismiss make the same call and differ only in the
 * boolean argument.
 */
using UnityEngine;
using UnityEngine.UI;

public class AllianceMemberView : MonoBehaviour {
    public GameObject removeFromAllianceButton;
    public GameObject acceptRequestButton;
    public Text memberNameText;
    public Text collectedText;
    public Stat coinRewardStat;
    public GameObject dismissRequestButton;
    public string playerId;

    public void RemoveMember() {
        AllianceManager.instance.RemoveAllianceMember(this.playerId, this.gameObject, true, memberNameText.text);
    }

    public void AcceptRequest() {
        AllianceManager.instance.AcceptAllianceMembershipRequest(playerId, memberNameText.text);
        // The row is destroyed here, while the remove and dismiss paths pass the row to the
        // manager instead.
        Destroy(this.gameObject);
    }

    public void DismissRequest() {
        AllianceManager.instance.RemoveAllianceMember(this.playerId, this.gameObject, false, memberNameText.text);
    }
}
