/// <summary>
/// Daily alliance rewards; the value is the amount shown for each member who won.
/// </summary>
public enum AllianceRewardType
{
	COINS = 5
}
