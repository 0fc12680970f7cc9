/*
 * A plain class, not a MonoBehaviour, holding one TutorialStep reference.
 */
using UnityEngine;

public class TutorialData {
	public TutorialStep triggerWhenComplete;
} 
