// Missing from the first commit: the scrollbar beside the rival list of the loadout dialog (LoadoutDialog.cs).
using UnityEngine;

public class GameScrollbar : MonoBehaviour {
}
