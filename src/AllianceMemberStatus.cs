/// <summary>
/// Lists the standing a player can hold within an alliance.
/// </summary>
public enum AllianceMemberStatus
{
    INVITED = 0,
    MEMBER = 1,
    ADMIN = 2,
    OWNER = 3,
    REQUESTED=4
}
