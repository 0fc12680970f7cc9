/// <summary>
/// The game's one random stream (splitmix64). Both sides and a replay seed it with the same
/// TYPE_SEED value, so every draw in the game logic comes out the same everywhere.
/// </summary>
public static class GameRandom
{
	static ulong _state;

	public static int seed { get; private set; }
	// Set while an AI looks ahead: only its own side runs that, so it draws from UnityEngine.Random.
	public static bool local;

	public static void SetSeed(int newSeed) {
		seed = newSeed;
		_state = (ulong)(uint)newSeed;
	}

	static ulong Next() {
		ulong z = (_state += 0x9E3779B97F4A7C15UL);
		z = (z ^ (z >> 30)) * 0xBF58476D1CE4E5B9UL;
		z = (z ^ (z >> 27)) * 0x94D049BB133111EBUL;
		return z ^ (z >> 31);
	}

	// Max is exclusive; an empty range gives min. Every caller draws from the same stream, so the
	// flag changes nothing.
	public static int Range(int min, int max, bool synced = false) {
		if (max <= min) return min;
		if (local) return UnityEngine.Random.Range(min, max);
		return min + (int)(Next() % (ulong)(max - min));
	}

	public static double RangeDouble(double min, double max) {
		if (local) return UnityEngine.Random.Range((float)min, (float)max);
		return min + (Next() >> 11) * (1.0 / (1UL << 53)) * (max - min);
	}
}
