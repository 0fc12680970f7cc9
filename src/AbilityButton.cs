// Missing from the first commit: a button whose label a ToolTipText under it sets (ToolTipText.cs).
using UnityEngine;
using UnityEngine.UI;

public class AbilityButton : MonoBehaviour {
	public string buttonText;
	public Text label;

	void Update() {
		if (label.text != buttonText) {
			label.text = buttonText;
		}
	}
}
