/// <summary>
/// Fields start as null strings and zero integers until the caller sets them.
/// </summary>
public class AllianceMember {

    public string playerId;
    public string playerName;
    public int timeWonYesterday;
    public int timeWonToday;
    public int memberStatus;

}
