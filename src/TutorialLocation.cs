using UnityEngine;

/// <summary>
/// Scene marker whose location stays public for code but is hidden from the Inspector.
/// </summary>
public class TutorialLocation : MonoBehaviour {

	//do not assign location in editor
	[HideInInspector]public TutorialLocationEnum location;
}
