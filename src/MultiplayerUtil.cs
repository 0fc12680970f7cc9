using UnityEngine;

/// <summary>
/// NONE is -1, so a zeroed Direction, such as d in a default RemoteCallData, reads as UP.
/// </summary>
public enum Direction
{
    NONE=-1,
    UP=0,
    RIGHT=1,
    DOWN=2, 
    LEFT=3,
    LOWER_RIGHT=4,
    LOWER_LEFT=5,
    TAP=6,
    LONG_TAP=7,
    UPPER_RIGHT=8,
    UPPER_LEFT=9,
    TRASH=10
}

[System.Serializable]
public enum RemoteCallType
{
    TYPE_SWIPE=0,
    TYPE_SEED=1,
    TYPE_START_GAME=2,
    TYPE_LEFT_GAME=3
}

[System.Serializable]
public struct RemoteCallData
{
    public RemoteCallType t;
    public Direction d;
    public int iv;
}

/// <summary>
/// WON is 0, so an unset result reads as a win.
/// </summary>
public enum GameResult
{
	WON=0,       // player won
	LOST=1,      // opponent won
	TIED=2,
    WON_BY_FORFEIT=3,  // player won because opponent in deep 
    FORFEIT = 4,  // player lost because he was in deep
    WON_BY_FORFEIT_EARLY=5,
}
