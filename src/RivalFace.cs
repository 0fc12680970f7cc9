using UnityEngine;

/// <summary>
/// Marks an image as the face of a rival (the player's portrait, a rival filter button).
/// </summary>
public class RivalFace : MonoBehaviour {
	public string rivalID;
}
