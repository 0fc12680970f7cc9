/*
 * Drives the settings buttons: the toggle handlers flip flags on the shared AudioManager and then
 * call RefreshUI, which rewrites the button labels from those flags.
 */
using UnityEngine;
using UnityEngine.UI;

public class SettingsUI : MonoBehaviour {
	public Button musicButton, soundEffectsButton, quitGameButton;
	// Use this for initialization
	void Start () {
		RefreshUI();
	}

	public void RefreshUI() {
		musicButton.gameObject.GetComponentInChildren<Text>().text = AudioManager.instance.musicEnabled ? "Music: On" : "Music: Off";
		soundEffectsButton.gameObject.GetComponentInChildren<Text>().text = AudioManager.instance.effectsEnabled ? "Sound: On" : "Sound: Off";
		// hack for Unity UI actually showing updated text, in the in-game settings dialog
		if(quitGameButton != null) {
			quitGameButton.gameObject.SetActive(false);
			quitGameButton.gameObject.SetActive(true);
		}
	}

	public void ToggleMusic() {
		AudioManager.instance.musicEnabled = !AudioManager.instance.musicEnabled;
		// Music starts or stops at once, while ToggleSoundEffects only flips its flag.
		if(AudioManager.instance.musicEnabled) {
			AudioManager.instance.StartMusic();
		}
		else {
			AudioManager.instance.StopMusic();
		}
		RefreshUI();
	}

	public void ToggleSoundEffects() {
		AudioManager.instance.effectsEnabled = !AudioManager.instance.effectsEnabled;
		RefreshUI();
	}

	public void QuitGame() {
		Application.Quit();
	}
}
