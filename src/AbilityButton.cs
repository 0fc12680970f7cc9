using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A button whose label a ToolTipText under it sets.
/// </summary>
public class AbilityButton : MonoBehaviour {
	public string buttonText;
	public Text label;

	void Update() {
		if (label.text != buttonText) {
			label.text = buttonText;
		}
	}
}
