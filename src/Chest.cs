using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A reward chest shown in a dialog, opened by its button.
/// </summary>
public class Chest : MonoBehaviour {
	public Button openButton;
	public Text coinsText;
	public int coins;
	public bool opened;
	public Action<Chest> onOpened;

	void Start() {
		openButton.onClick.AddListener(HandleOpenButton);
	}

	public void RefreshUI() {
		openButton.gameObject.SetActive(!opened);
		coinsText.text = opened && coins > 0 ? coins + " coins" : string.Empty;
	}

	public void HandleOpenButton() {
		if (opened) {
			return;
		}
		opened = true;
		RefreshUI();
		if (onOpened != null) {
			onOpened(this);
		}
	}
}
