using UnityEngine;
using System.Linq;
using System.Collections.Generic;

/// <summary>
/// Per-opponent chance of sending a chat phrase for each event. Every probability list is indexed
/// in step with emotes, so its order must not change once lists exist.
/// </summary>
public class AIEmoteProfile
{
	public enum EMOTE_EVENT_TYPE
	{
		START_GAME,
		POSITIVE,
		NEGATIVE,
		END_GAME,
		RESPONSE
	};
	public const string EMOTE_GOODLUCK       = "Good Luck!";
	public const string EMOTE_WELLPLAYED     = "Well Played!";
	public const string EMOTE_THANKS         = "Thanks!";
	public const string EMOTE_SOB            = "*Sob*";
	public const string EMOTE_SORRY          = "Sorry!";
	public const string EMOTE_HAHA           = "Ha Ha!";
	public const string EMOTE_FASTANIMATIONS = "Let's play fast mode!";
	public const string EMOTE_GOODGAME       = "Good Game!";
	public const string EMOTE_NONE           = "";

	public string aiProfileName;
	public float aiProfileWeight; // The weight of the profile.  The higher the weight, the more likely an AI is to emote.

	//a list of all the possible emote strings
	public List<string> emotes = new List<string>{ EMOTE_GOODLUCK,
		EMOTE_WELLPLAYED,
		EMOTE_THANKS,
		EMOTE_SOB,
		EMOTE_SORRY,
		EMOTE_HAHA,
		EMOTE_FASTANIMATIONS,
		EMOTE_GOODGAME,
		EMOTE_NONE	
	};

	//Probabilities are kept track of for each possible emote
	public List<float> startGameProbabilities;
	public List<float> positiveProbabilities;
	public List<float> negativeProbabilities;
	public List<float> endProbabilities;
	public List<List<float>> responseProbabilities;

	//basic emote control
	public float minimumEmoteInterval;
	public float timeSinceLastEmote;

	public AIEmoteProfile() {
	}

	/// <summary>
	/// Appends one zero per emote, so the list must start empty to end with emotes.Count entries.
	/// </summary>
	protected void InitializeProbabilityList(List<float> probabilityList) {
		for(int i = 0; i < emotes.Count; i++) {
			probabilityList.Add(0);
		}
	}
	
	/*
	 * SetupNewProfile initializes all the starting probabilities and times for our AI profile
	 */
	public void SetupNewProfile() {
		aiProfileWeight = 1.0f;
		
		//first we set up our new AIEmoteProfiles to the default settings		
		startGameProbabilities = new List<float>();
		InitializeProbabilityList(startGameProbabilities);
		
		positiveProbabilities = new List<float>();
		InitializeProbabilityList(positiveProbabilities);
		
		negativeProbabilities = new List<float>();		
		InitializeProbabilityList(negativeProbabilities);

		endProbabilities = new List<float>();		
		InitializeProbabilityList(endProbabilities);
		
		responseProbabilities = new List<List<float>>();
		// One row per emote the player might send, each holding reply chances over the same emote
		// order.
		for(int i = 0; i < emotes.Count; i++) {
			List<float> responseTo = new List<float>();
			InitializeProbabilityList(responseTo);
			responseProbabilities.Add(responseTo);
		}


		//make the minimum emote time very big so that any emotes are not accidentally triggered
		minimumEmoteInterval = 15.0f;
		// Negative start lets the first emote fire as soon as the level loads, since 0 >= -15 +
		// 15.
		timeSinceLastEmote = -minimumEmoteInterval;
	}
	
	public void SetNormalProfile() {
		SetupNewProfile();
		
		// Chances in a list should total at most 1; whatever is left over yields no emote. Here
		// 0.3 gives a 70% chance of staying silent at game start.
		startGameProbabilities[emotes.IndexOf(EMOTE_GOODLUCK)] = 0.3f;
		startGameProbabilities[emotes.IndexOf(EMOTE_NONE)] = 0;
		
		positiveProbabilities[emotes.IndexOf(EMOTE_HAHA)] = 0.05f;
		positiveProbabilities[emotes.IndexOf(EMOTE_NONE)] = 0;

		negativeProbabilities[emotes.IndexOf(EMOTE_SOB)] = 0.05f;
		negativeProbabilities[emotes.IndexOf(EMOTE_NONE)] = 0;

		endProbabilities[emotes.IndexOf(EMOTE_GOODGAME)] = 0.3f;
		endProbabilities[emotes.IndexOf(EMOTE_WELLPLAYED)] = 0.1f;
		endProbabilities[emotes.IndexOf(EMOTE_NONE)] = 0;
		
		responseProbabilities[emotes.IndexOf(EMOTE_GOODLUCK)][emotes.IndexOf(EMOTE_GOODLUCK)] = 0.3f;

		responseProbabilities[emotes.IndexOf(EMOTE_GOODGAME)][emotes.IndexOf(EMOTE_GOODGAME)] = 0.5f;

		responseProbabilities[emotes.IndexOf(EMOTE_WELLPLAYED)][emotes.IndexOf(EMOTE_WELLPLAYED)] = 0.1f;
		responseProbabilities[emotes.IndexOf(EMOTE_WELLPLAYED)][emotes.IndexOf(EMOTE_THANKS)] = 0.1f;
	}
	
	public void SetDebugProfile() {
		//used for debugging the emote profiles
		SetupNewProfile();
		
		startGameProbabilities[emotes.IndexOf(EMOTE_GOODLUCK)] = 1.0f;
		startGameProbabilities[emotes.IndexOf(EMOTE_NONE)] = 0;
		
		positiveProbabilities[emotes.IndexOf(EMOTE_HAHA)] = 1.0f;
		positiveProbabilities[emotes.IndexOf(EMOTE_NONE)] = 0;

		negativeProbabilities[emotes.IndexOf(EMOTE_SOB)] = 1.0f;
		negativeProbabilities[emotes.IndexOf(EMOTE_NONE)] = 0;

		endProbabilities[emotes.IndexOf(EMOTE_WELLPLAYED)] = 0.5f;
		endProbabilities[emotes.IndexOf(EMOTE_THANKS)] = 0.5f;
		endProbabilities[emotes.IndexOf(EMOTE_NONE)] = 0;
		
		responseProbabilities[emotes.IndexOf(EMOTE_GOODLUCK)][emotes.IndexOf(EMOTE_GOODLUCK)] = 1.0f;
		
		responseProbabilities[emotes.IndexOf(EMOTE_WELLPLAYED)][emotes.IndexOf(EMOTE_WELLPLAYED)] = 0.5f;
		responseProbabilities[emotes.IndexOf(EMOTE_WELLPLAYED)][emotes.IndexOf(EMOTE_THANKS)] = 0.5f;
	}
	
	public string GenerateEmoteIfNecessary(EMOTE_EVENT_TYPE emoteType, string userEmote = "") {		
		//a check so that an AI can't be spamming emotes all the time
		if(Time.timeSinceLevelLoad < timeSinceLastEmote + minimumEmoteInterval) {
			return string.Empty;
		}
			
		//the probabilities list to use to find the string to return
		List<float> probabilityList = null;
		
		switch(emoteType) {
			case EMOTE_EVENT_TYPE.START_GAME:
				probabilityList = startGameProbabilities;
				break;
				
			case EMOTE_EVENT_TYPE.POSITIVE:
				probabilityList = positiveProbabilities;
				break;
				
			case EMOTE_EVENT_TYPE.NEGATIVE:
				probabilityList = negativeProbabilities;
				break;
			
			case EMOTE_EVENT_TYPE.END_GAME:
				probabilityList = endProbabilities;
				break;
			
			case EMOTE_EVENT_TYPE.RESPONSE:
				// Unknown or empty player text leaves the list null, which falls through to
				// returning empty.
				if(emotes.Contains(userEmote)) {
					probabilityList = responseProbabilities[(emotes.IndexOf(userEmote))];
				}
				break;
				
			default:
				break;
		}
		
		//if the list of probabilities isn't null and is the right size, use it to return the next emote
		//otherwise return nothing
		if(probabilityList != null && probabilityList.Count == emotes.Count) {
			float randomValue = UnityEngine.Random.Range(0, 1.0f);
			
			float currentProb = 0;
			int emoteIndex = 0;
			// Walks the running total until it reaches the roll. Example: chances [0.3, 0, ...]
			// and roll 0.2 pick index 0; roll 0.5 runs past every entry and returns empty.
			while(currentProb < randomValue && emoteIndex < emotes.Count) {
				if(currentProb + probabilityList[emoteIndex] < randomValue) {
					currentProb += probabilityList[emoteIndex];
					emoteIndex++;
				}
				else {
					break;
				}
			}
			
			if(emoteIndex >= emotes.Count) {
				return string.Empty;
			}
			
		
			string randomEmote = emotes[emoteIndex];
			// Picking the empty entry neither starts the cooldown nor changes any chance.
			if(randomEmote == string.Empty) {
				return randomEmote;
			}
			
			//remember when we last emoted
			timeSinceLastEmote = Time.timeSinceLevelLoad;
			
			//decrease the probability of repeating that emote, so we don't spam an emote a bunch of times
			probabilityList[emoteIndex] = 0.5f * probabilityList[emoteIndex];
			
			//Once an AI sends a starting emote or an ending emote, then it shouldn't send another
			if(randomEmote == EMOTE_GOODLUCK) {
				// Good Luck and Good Game are one-off: both the event chance and the matching
				// reply chance drop to zero, whichever path chose them.
				startGameProbabilities[emotes.IndexOf(EMOTE_GOODLUCK)] = 0;
				responseProbabilities[emotes.IndexOf(EMOTE_GOODLUCK)][emotes.IndexOf(EMOTE_GOODLUCK)] = 0;
			}
			
			if(randomEmote == EMOTE_GOODGAME) {
				endProbabilities[emotes.IndexOf(EMOTE_GOODGAME)] = 0;
				responseProbabilities[emotes.IndexOf(EMOTE_GOODGAME)][emotes.IndexOf(EMOTE_GOODGAME)] = 0;
			}
			
			return randomEmote;
		}
		else {
			return string.Empty;
		}
	}
}
