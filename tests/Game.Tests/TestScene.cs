using UnityEngine.StandIn;

// Loads the game's scene afresh, as the host does.
public static class TestScene
{
	public static void Load()
	{
		PlayerLoop.Reset();
		GameScene.Load();
		PlayerLoop.RunUntilSettled();
	}
}
