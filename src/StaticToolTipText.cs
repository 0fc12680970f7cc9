using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The text that shows the tip of the StaticTooltipShower under the pointer; base class of
/// ToolTipText.
/// </summary>
public class StaticToolTipText : MonoBehaviour {
	public static string shownTip;

	protected void Start() {
		shownTip = null;
		Text text = GetComponent<Text>();
		if (text) {
			text.text = string.Empty;
		}
	}

	protected void Update() {
		Text text = GetComponent<Text>();
		string tip = shownTip ?? string.Empty;
		if (text && text.text != tip) {
			text.text = tip;
		}
	}
}
