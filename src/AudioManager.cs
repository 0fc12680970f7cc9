/*
 * Plays sound effects and background music through two AudioSources, reached through the static
 * instance. On Start the directly included music is shuffled into _musicClips. StartMusic records
 * that music is wanted, moves to the next clip, sets a per-track volume and starts a coroutine
 * that calls StartMusic again once the clip's length has passed, so tracks keep advancing while
 * _musicShouldBePlaying stays true. PlayEffect picks a volume for each known clip and stops three
 * clips from stacking by remembering each of them for 0.15 s after it plays.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AudioManager : MonoBehaviour 
{
	public static AudioManager instance;

	public AudioSource effectsSource;
	public AudioSource musicSource;

	public AudioClip clipDeal;
	public AudioClip clipClick;
	public AudioClip clipSwoosh;
	public AudioClip clipCoins;
	public AudioClip clipDamageNormal;
	public AudioClip clipDamageBigger;
	public AudioClip clipDamageDeath;
	public AudioClip clipPoints;
	public AudioClip clipBuild;
	public AudioClip clipButton;
	public AudioClip clipThump2;
	public AudioClip clipTrumpetFanfare;

	private List<AudioClip> _musicClips = new List<AudioClip>();
	/// <summary>
	/// Set by StartMusic even when no clips are loaded yet, so that loading clips later can start
	/// playback; cleared only by StopMusic.
	/// </summary>
	private bool _musicShouldBePlaying = false;

	public bool musicEnabled = true;
	public bool effectsEnabled = true;

	public List<AudioClip> directlyIncludedMusic = new List<AudioClip>();

	private List<AudioClip> _currentlyPlaying = new List<AudioClip>();
	/// <summary>
	/// Clips in this list are skipped by PlayEffect while they are still listed in
	/// _currentlyPlaying.
	/// </summary>
	private List<AudioClip> _oneAtATimeClips = new List<AudioClip>();

	private List<string> _musicAssetBundlesToLoad = new List<string>();

	private AudioManager()
	{
		instance = this;
	}

	void Start () 
	{ 
		_oneAtATimeClips.Add(clipSwoosh);
		_oneAtATimeClips.Add(clipBuild);
		_oneAtATimeClips.Add(clipCoins);

		LoadNextAssetBundle();
	}

	private void LoadNextAssetBundle()
	{
		// With an empty list nothing is added, so StartMusic never finds a clip and music stays
		// silent.
		if (directlyIncludedMusic.Count > 0)
		{
			GameEngine.Shuffle(directlyIncludedMusic, false);
			foreach (AudioClip directMusic in directlyIncludedMusic)
			{
				_musicClips.Add (directMusic);
			}
			// Starts playback that was requested before any clips existed.
			if (_musicShouldBePlaying)
			{
				StartMusic ();
			}
		}
	}

	private void OnLoadComplete(AudioClip clip)
	{
		Debug.Log(clip);
		_musicClips.Add (clip);
		if (_musicShouldBePlaying)
		{
			StartMusic ();
		}	
		LoadNextAssetBundle();
	}

	public void SwitchMusicClip()
	{
		int curIndex = _musicClips.IndexOf(musicSource.clip);
		// Wraps to the first clip when the current clip is not in the list or is the last one.
		// With 3 clips, index 1 gives 2 and index 2 gives 0. Callers need a non-empty list;
		// StartMusic checks Count > 0 first.
		if (curIndex == -1 || curIndex == _musicClips.Count-1)
		{
			curIndex = 0;
		}
		else
		{
			curIndex += 1;
		}
		Debug.Log(curIndex);
		if (curIndex > -1)
		{
			musicSource.clip = _musicClips[curIndex];
		}
		
	}

	public void StartMusic()
	{
		// Returns before setting the flag, so the timed restarts and clip loading do not start
		// music either.
		if (!musicEnabled) return;
		_musicShouldBePlaying = true;
		// If a clip is already playing nothing happens, and no second restart coroutine is
		// started.
		if (musicSource && !musicSource.isPlaying && _musicClips.Count > 0)
		{
			SwitchMusicClip();
			// Track names not listed here keep whatever volume the source already had.
			switch (musicSource.clip.name)
			{
				case "piratesmisadventure":
					musicSource.volume = 0.15f;
					break;
				case "piratesadventure":
					musicSource.volume = 0.15f;
					break;
				case "ladyofthelake":
					musicSource.volume = 0.25f;
					break;
				case "pirateship":
					musicSource.volume = 0.1f;
					break;
			}
			musicSource.Play();
			StartCoroutine(CheckAndPlayNextClip(musicSource.clip.length));
		}
	}

	public void StopMusic()
	{
		// With the flag cleared, any pending CheckAndPlayNextClip finds it false and does not
		// restart music.
		_musicShouldBePlaying = false;
		if (musicSource && musicSource.isPlaying)
		{
			musicSource.Stop ();	
		}	
	}

	private IEnumerator CheckAndPlayNextClip(float delay)
	{
		yield return new WaitForSeconds(delay);
		// If the clip ended and music is still wanted, StartMusic advances to the next track and
		// starts a new coroutine for it.
		if (_musicShouldBePlaying && !musicSource.isPlaying)
		{
			StartMusic();
			yield return null;
		}
		yield return new WaitForSeconds(5.0f); // Let's check again in five seconds just in case... shouldn't be needed but I'm being careful here
		if (_musicShouldBePlaying && !musicSource.isPlaying)
		{
			StartMusic();
			yield return null;
		}
	}

	public void PlayEffect( AudioClip clip )
	{
		if (!effectsEnabled) return;
		// Only swoosh, build and coins are throttled; other clips can overlap freely.
		if (_currentlyPlaying.Contains(clip) && _oneAtATimeClips.Contains(clip))
		{
			return;
		}
		// Deal, thump and any other clip play at full volume.
		float volume = 1.0f;
		if (clip == clipClick)
		{
			volume = 0.6f;
		} else if (clip == clipSwoosh) {
			volume = 0.15f;
		} else if (clip == clipBuild) {
			volume = 0.4f;
		} else if (clip == clipDamageNormal) {
			volume = 0.3f;
		} else if (clip == clipDamageBigger) {
			volume = 0.25f;
		} else if (clip == clipDamageDeath) {
			volume = 0.2f;
		} else if (clip == clipButton) {
			volume = 0.3f;
		} else if (clip == clipCoins) {
			volume = 0.5f;
		} else if (clip == clipPoints) {
			volume = 0.8f;
		} else if (clip == clipTrumpetFanfare) {
			volume = 0.8f;
		}
		// A null clip plays nothing and is not tracked.
		if (clip != null) {
			effectsSource.PlayOneShot(clip, volume);
			AddToCurrentlyPlaying(clip);
		}
	}
	
	private void AddToCurrentlyPlaying(AudioClip clip)
	{
		if (!_oneAtATimeClips.Contains(clip)) return;
		// Adding only when the clip is absent keeps one removal coroutine per clip at a time.
		if (!_currentlyPlaying.Contains(clip))
		{
			_currentlyPlaying.Add(clip);
			StartCoroutine(RemoveFromCurrentlyPlaying(clip));
		}
	}

	private IEnumerator RemoveFromCurrentlyPlaying(AudioClip clip)
	{
		// Once 0.15 s have passed the same throttled clip can play again.
		yield return new WaitForSeconds(0.15f);
		_currentlyPlaying.Remove(clip);
	}
}
