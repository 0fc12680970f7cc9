/*
 * Runs a short introduction made only of text. Setup queues four explanatory steps and a closing
 * empty step, and RuntimeStepSetup handles two keys. The 'setup' key runs after the first step and
 * hides the game background, both players and the turn text. The 'exitGame' key, on the final
 * step, leaves the game. The AUDIO_BUTTONS and NO_START_ROUND flags are set inside Setup rather
 * than in the constructor.
 */
using UnityEngine;
using UnityEngine.UI;

using System.Collections.Generic;
using System.Security.Cryptography;

using DG.Tweening;

using OC.MH;

public class TutorialOverview : Tutorial{
	

	public TutorialOverview(){
		name = "Overview";
		id = "overview";

		stepNumberOffsetForMetrics = 19000;

	}


	public override void Setup(){
		

		tutorialData = new List<TutorialData>();

		flags[TutorialFlag.AUDIO_BUTTONS] = true;
		flags[TutorialFlag.NO_START_ROUND] = true;

		_settingUpLocation = TutorialLocationEnum.MIDDLE_CENTER;

		AddTutorialStep("Overview","Age of Rivals is a competitive strategy game that takes about 15 minutes to play.",TutorialTrigger.PRE_FIRST_ROUND,true,true);
		GetLastStep().runtimeStepPostSetupKey = "setup";
		AddTutorialStep("Overview","Each player will build a city out of hundreds of possible options.",TutorialTrigger.AFTER_PREVIOUS,true,true);
		AddTutorialStep("Overview","They will compete for resources, cultural significance, and military dominance.",TutorialTrigger.AFTER_PREVIOUS,true,true);
		AddTutorialStep("Overview","Until one city emerges victorious.  Good luck!",TutorialTrigger.AFTER_PREVIOUS,true,true);

		// This step has no text and exists only to trigger 'exitGame'.
		AddTutorialStep(string.Empty,string.Empty,TutorialTrigger.AFTER_PREVIOUS,true,true);
		GetLastStep().runtimeStepPostSetupKey = "exitGame";

	}


	public override void RuntimeStepSetup(TutorialStep step, string key, TutorialScreen screen){

		switch(key){
		case "setup":
			GameEngine.instance.gameBG.gameObject.SetActive(false);
			GameEngine.instance.GetPlayerByLocation(0).gameObject.SetActive(false);
			GameEngine.instance.GetPlayerByLocation(1).gameObject.SetActive(false);
			GameEngine.instance.turnsText.gameObject.SetActive(false);
    	    break;
    	case "exitGame":
			GameEngine.instance.LeaveGame();
			break;
		}

	}



}
