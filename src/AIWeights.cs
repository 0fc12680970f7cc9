/*
 * Holds one AI's tunable float weights, with a balanced preset and an attack preset that is
 * layered on top of it. The constructor starts every instance balanced, and Setup picks the preset
 * from an AI type id.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class AIWeights
{
	/// <summary>
	/// Setup overwrites this with any string it is given; an id other than the attack id keeps the
	/// balanced weights.
	/// </summary>
	public string userID = AI_BALANCED_USERID;
	public const string AI_BALANCED_USERID = "AI_BALANCED";
	public const string AI_ATTACK_USERID = "AI_ATTACK";
	public float districtCombosWeight;
	public float deckCombosWeight;
	public float draftCombosWeight;
	public float oppDistrictCountersWeight;
	public float oppDeckCountersWeight;
	public float oppDraftCountersWeight;
	public float discountsWeight;
	public float taxWeight;
	public float costRangeWeight;
	public float goldWeight;
	public float incomeWeight;
	public float resourcesWeight;
	public float cultureWeight;
	public float conquestsWeight;
	public float damageWeight;
	public float armorWeight;
	public float rivalCardWeight;
	public float specialGoodCardWeight;
	public float specialBadCardWeight;
	// Sacrifice variables
	public float sacBuffingCultureWeight;
	public float sacIsWasteOrRuins;
	public float sacCulture;
	public float sacArmor;
	public float sacValue;
	public float sacGenerator;
	public float sacPostCombatAbility;
	public float sacSpecialCardKeepAlive;
	public float sacSpecialCardLetItDie;
	public float sacDistrictCombosWeight;
	public float sacDeckCombosWeight;

	private static Dictionary<string, int> weightsLookup;

	public AIWeights()
	{
		ResetToBalanced();
	}

	public void Setup(string aiType) {
		// Resetting first makes each preset start from the same baseline, so a repeated Setup call
		// never carries over earlier changes.
		ResetToBalanced();
		userID = aiType;
		switch(aiType) {
		case AI_ATTACK_USERID:
			AttackHeavy();
			break;
		}
	}

	public void ResetToBalanced() {
		districtCombosWeight 		= 20;
		deckCombosWeight 			= 5;
		draftCombosWeight 			= 8;
		oppDistrictCountersWeight 	= -15;
		oppDeckCountersWeight 		= -5;
		oppDraftCountersWeight 		= -9;
		discountsWeight 			= 10;
		taxWeight 					= -10;
		costRangeWeight 			= 5;
		goldWeight 					= 7;
		incomeWeight 				= 7;
		resourcesWeight 			= 16;
		cultureWeight 				= 10;
		conquestsWeight 			= 5;
		damageWeight 				= 10;
		armorWeight 				= 10;
		specialGoodCardWeight 		= 20;
		specialBadCardWeight 		= -20;
		rivalCardWeight 			= 1;
		// Sacrifices
		sacBuffingCultureWeight 	= 15;
		sacCulture 					= 15;
		sacArmor 					= 3;
		// This copies the value sacArmor has at this moment (3); changing sacArmor later does not
		// change sacValue. The same holds for sacDeckCombosWeight below.
		sacValue 					= sacArmor;
		sacGenerator 				= 8;
		sacPostCombatAbility 		= 5;
		sacIsWasteOrRuins 			= -1;
		sacSpecialCardKeepAlive 	= 15;
		sacSpecialCardLetItDie 		= -15;
		sacDistrictCombosWeight 	= 1;
		sacDeckCombosWeight 		= sacDistrictCombosWeight;
	}

	/// <summary>
	/// Only three weights change, for example culture 10 to 12 and conquests 5 to 15; every other
	/// field keeps its current value.
	/// </summary>
	public void AttackHeavy() {
		cultureWeight 				= 12;
		conquestsWeight 			= 15;
		damageWeight 				= 15;
	}

}
