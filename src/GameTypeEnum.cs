/// <summary>
/// Game types as MetricsManager.GetGameType returns them.
/// </summary>
public static class GameTypeEnum
{
	public const int Tutorial = MetricsManager.GAME_TYPE_TUTORIAL;
	public const int Randos = MetricsManager.GAME_TYPE_MATCH_MP;
	public const int Allies = MetricsManager.GAME_TYPE_FRIEND_MP;
	public const int Campaign = MetricsManager.GAME_TYPE_CAMPAIGN;
}
