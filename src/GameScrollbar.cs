using UnityEngine;

/// <summary>
/// The scrollbar beside the rival list of the loadout dialog.
/// </summary>
public class GameScrollbar : MonoBehaviour {
}
