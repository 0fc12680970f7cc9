/*
 * Exposes the alliance panel's texts, member container and buttons as serialized inspector fields.
 * Each public method is a button handler that forwards the press to the matching AllianceManager
 * singleton method, with no state or checks of its own, so the panel's behaviour lives in the
 * manager.
 */
using UnityEngine;
using UnityEngine.UI;

public class AllianceView : MonoBehaviour {
    public Text allianceName;
    public Text allianceDescription;
    public GameObject allianceMembersHolder;
    public GameObject joinAllianceButton;
    public GameObject leaveAllianceButton;
    public GameObject inviteAllianceButton;
    public GameObject collectRewardAllianceButton;
    public GameObject allianceRequestButton;
    public GameObject allianceEditButton;
    public GameObject noAllianceText;
    public GameObject allianceHeaders;

    public void AllianceViewJoin() {
        AllianceManager.instance.AllianceJoin();
    }

     public void AllianceViewEdit() {
        AllianceManager.instance.AllianceCreateOrEdit(false);
    }

    public void AllianceViewInvite() {
        AllianceManager.instance.AllianceInvite();
    }

    public void AllianceViewLeave() {
        AllianceManager.instance.AllianceQuit();
    }

    public void AllianceViewCollectReward() {
        AllianceManager.instance.AllianceCollectReward();
    }

    public void AllianceViewRequests() {
        AllianceManager.instance.AllianceRequests();
    }
}
