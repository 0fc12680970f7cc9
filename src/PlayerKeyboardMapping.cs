using UnityEngine;

/// <summary>
/// Keys are assigned in the Inspector; this component only holds them.
/// </summary>
public class PlayerKeyboardMapping : MonoBehaviour
{
	public KeyCode topLeft;
	public KeyCode topRight;
	public KeyCode botLeft;
	public KeyCode botRight;
	public KeyCode reset;
	public KeyCode trash;
	
}
