/// <summary>
/// Screen locations of the players as GameEngine.GetPlayerByLocation takes them: 0 is the local
/// player at the bottom.
/// </summary>
public static class Location
{
	public const int TOP = 1;
}
