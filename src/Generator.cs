/*
 * Produces income and resources for its card. PostInit builds the card's income and resource
 * icons. DoAbility fixes any random resource the first time it fires, rebuilds the icons and then
 * moves income and resources. ModifyCardCost lets cost checks count this card's resources as paid.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using System;
using DG.Tweening;

public class Generator : Ability {
	public Generator () : base() {
	}

	public override void Init() {
		base.Init();
		undoable = true;
	}

	public override void PostInit () {
		base.PostInit ();

		Card card = GetComponent<Card> ();
		// This is replaced with a fresh list on every call, so a caller that rebuilds must first
		// release the previous stats, as DoAbility does.
		card.specialStats = new List<Stat> ();

		if (value.income > 0)
			card.specialStats.Add (Stat.AddStat (card.transform, value.income, "INCOMESm", null, null, StatSize.SIZE_LARGE));

		for (int i = 0; i < value.resources.Count; ++i) {
			string resource = value.resources [i];
			if (resource == "randomResource") {
				card.specialStats.Add (Stat.AddStat (card.transform, null, null, "?", "resourceFrameSm", StatSize.SIZE_LARGE));
			} else {
				// A named resource shows an icon keyed by "r" plus its first character, while a
				// random one shows a question mark until it is resolved.
				card.specialStats.Add (Stat.AddStat (card.transform, null, "r" + resource[0], null, "resourceFrameSm", StatSize.SIZE_LARGE));
			}
		}

		foreach (Stat stat in card.specialStats) {
			stat.transform.SetParent (card.generatorGrid.transform, false);

			// When special text is present, the icon grid and the text are repositioned and the
			// text is right-aligned.
			if ((card.special != null && card.special != string.Empty) || (card.specialTextOverride != null && card.specialTextOverride != string.Empty)) {
				Vector3 newGridPos = card.generatorGrid.transform.localPosition;
				newGridPos.x = -46.0f;
				card.generatorGrid.transform.localPosition = newGridPos;

				card.specialText.alignment = TextAnchor.MiddleRight;

				Vector3 newSpecialTextPos = card.specialText.transform.localPosition;
				newSpecialTextPos.x = -5.0f;
				card.specialText.transform.localPosition = newSpecialTextPos;
			}
		}
	}

	protected override void DoAbility (PendingAction2 invoker, List<Card> targetCards, AbilityTrigger trigger) {
		bool touched_random_resource = false;
		for (int i = 0; i < value.resources.Count; ++i) {
			string resource = value.resources [i];
			if (resource == "randomResource") {
				resource = ResourcePool.ALL_RESOURCES [GameRandom.Range (0, ResourcePool.ALL_RESOURCES.Length - 1)];
				// Writing the choice back makes it stick, so later calls, undo included, see the
				// concrete resource.
				value.resources[i] = resource;
				touched_random_resource = true;
			}
		}
		if (touched_random_resource) {
			foreach (Stat stat in GetComponent<Card>().specialStats) {
				stat.Release();
			}
			PostInit ();
		}

		AnimateAndMoveIncomeAndResourcesFromValue (invoker, targetCards, false);
	}

	protected override void UndoAbility (PendingAction2 invoker, List<Card> targetCards, AbilityTrigger trigger) {
		AnimateAndMoveIncomeAndResourcesFromValue (invoker, targetCards, true);
	}
	
	/* Return a -new- set of resources. Remove from "resources" whichever resources
	   were helped with this generator; add this generator. Set "generated" to the
	   resources generated. */
	public override List<string> ModifyCardCost (List<string> checkResources, List<Card> generator, List<string> generatedResources) {
		// For example, resources {A,B} and checkResources {A,A,C} return {A,C}. In that case
		// generatedResources gains A and generator gains this card once, because the copy's single
		// A is used up by the first match.
		List<string> our_resources = new List<string>(value.resources);
		List<string> newResources = new List<string>();
		foreach (string r in checkResources) {
			if (our_resources.Contains (r)) {
				our_resources.Remove(r);
				
				if (generatedResources != null) {
					generatedResources.Add(r);
				}
				
				if (generator != null) {
					generator.Add(GetComponent<Card>());
				}
			}
			else
			{
				newResources.Add(r);
			}
		}
		
		return newResources;
	}
}
