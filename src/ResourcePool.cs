using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A player's income (gold added each round) and resources. Each resource the player owns pays
/// one matching resource cost of a card; the top player's icons are laid out mirrored, so its
/// positions count from the other end.
/// </summary>
public class ResourcePool : MonoBehaviour {
	public static string[] ALL_RESOURCES = { "Wood", "Stone", "Gems", "Horses", "Iron", "Learning", "Training", "Crafts" };

	public Transform incomeParent;
	public Transform resourcesParent;
	public float statSpacing = 40f;

	public List<string> resources = new List<string>();
	List<Stat> resourceStats = new List<Stat>();
	Stat incomeStat;

	public static string GetStatDisplayName(string resource) {
		return resource;
	}

	bool mirrored {
		get {
			Player player = GetComponentInParent<Player>();
			return player && GameEngine.instance && GameEngine.instance.GetPlayerByLocation(1) == player;
		}
	}

	Transform ResourcesParent() {
		return resourcesParent ? resourcesParent : transform;
	}

	// Clears income and resources for a new game.
	public void Restart() {
		foreach (Stat stat in resourceStats) {
			if (stat) stat.Release();
		}
		resourceStats = new List<Stat>();
		resources = new List<string>();
		if (incomeStat) incomeStat.Release();
		incomeStat = null;
	}

	public Stat GetIncomeStat() {
		if (!incomeStat) {
			incomeStat = Stat.AddStat(incomeParent ? incomeParent : transform, 0, "INCOME", null, null, StatSize.SIZE_CARD_STAT);
		}
		return incomeStat;
	}

	public int GetIncome() {
		return GetIncomeStat().amount;
	}

	public void AddIncome(PendingAction2 invoker, int delta) {
		GetIncomeStat().Add(invoker, delta);
	}

	public void AddResource(string resource) {
		Stat stat = Stat.AddStat(ResourcesParent(), null, "r" + resource.Substring(0, 1), null, "resourceFrame", StatSize.SIZE_CARD_STAT);
		stat.tooltipOverride = GetStatDisplayName(resource);
		if (mirrored) stat.transform.SetSiblingIndex(0);
		resources.Add(resource);
		resourceStats.Add(stat);
	}

	public void RemoveResource(string resource) {
		int index = resources.IndexOf(resource);
		if (index < 0) return;
		if (resourceStats[index]) resourceStats[index].Release();
		resources.RemoveAt(index);
		resourceStats.RemoveAt(index);
	}

	public Stat GetResourceStat(string resource) {
		int index = resources.IndexOf(resource);
		return index < 0 ? null : resourceStats[index];
	}

	// The stat shown at a position (0 = first shown; negative counts from the last shown).
	public Stat GetStatAtPos(int pos) {
		if (resourceStats.Count == 0) return GetIncomeStat();
		if (pos < 0) pos += resourceStats.Count;
		pos = Mathf.Max(0, Mathf.Min(pos, resourceStats.Count - 1));
		return resourceStats[mirrored ? resourceStats.Count - 1 - pos : pos];
	}

	// Where the index-th resource added from now on will be shown.
	public Vector3 GetPosOfNextStat(int index) {
		int slot = resources.Count + index;
		Vector3 offset = new Vector3((mirrored ? -statSpacing : statSpacing) * slot, 0f, 0f);
		return ResourcesParent().TransformPoint(offset);
	}

	// Returns the costs still to pay; each owned resource pays one matching cost and is listed in
	// generated.
	public List<string> ModifyCardCost(List<string> costs, List<string> generated) {
		List<string> available = new List<string>(resources);
		List<string> needed = new List<string>();
		foreach (string cost in costs) {
			if (available.Contains(cost)) {
				available.Remove(cost);
				if (generated != null) generated.Add(cost);
			}
			else {
				needed.Add(cost);
			}
		}
		return needed;
	}
}
