/// <summary>
/// Records a player's id, name, time won yesterday and today, and an int status; the Status enum's
/// values are cast from AllianceMemberStatus.
/// </summary>
public class AllianceMember {

    public string playerId;
    public string playerName;
    public int timeWonYesterday;
    public int timeWonToday;
    public int memberStatus;
    public enum Status { Invited = (int)AllianceMemberStatus.INVITED, InviteAccepted = (int)AllianceMemberStatus.INVITED, Admin = (int)AllianceMemberStatus.OWNER, Requesting = (int)AllianceMemberStatus.REQUESTED }

}
