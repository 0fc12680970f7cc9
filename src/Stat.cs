/*
 * A pooled icon with an optional number. AddStat takes an icon from ObjectPoolManager, places it
 * at the parent's origin, and sets its sprite key, override text, amount and font size. Set and
 * Add change the number, refresh the text and pop the icon when the value changed. Release returns
 * the icon to the pool, where OnGetFromPool clears the flags from its previous use.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

/// <summary>
/// A pooled icon with a number. The number lives in the Counter, so counter.Set changes amount too.
/// </summary>
public class Stat : MonoBehaviour, IEmbeddableInText, IPooledObject {
	/// <summary>
	/// AddStat looks up the size in this table, so a StatSize missing from it throws
	/// KeyNotFoundException when the counter has a text.
	/// </summary>
	public static Dictionary<StatSize, StatSizeData> statSizes = new Dictionary<StatSize, StatSizeData> {
		{ StatSize.SIZE_CARD_STAT, new StatSizeData(30, 30, 20) }, { StatSize.SIZE_FLYING, new StatSizeData(40, 40, 26) },
		{ StatSize.SIZE_SCORING_VP, new StatSizeData(60, 60, 40) }, { StatSize.SIZE_SKILL_TEXT_ICON, new StatSizeData(20, 20, 14) },
		{ StatSize.SIZE_LARGE, new StatSizeData(40, 40, 26) }, { StatSize.SIZE_CARD_COST, new StatSizeData(20, 20, 14) },
		{ StatSize.SIZE_LEVEL, new StatSizeData(30, 30, 20) }, { StatSize.SIZE_LEVEL_MEDIUM, new StatSizeData(40, 40, 26) },
		{ StatSize.SIZE_CARD_SCIENCE, new StatSizeData(30, 30, 20) }, { StatSize.SIZE_EXTRALARGE, new StatSizeData(80, 80, 50) },
		{ StatSize.SIZE_LARGEPLUS, new StatSizeData(60, 60, 40) }
	};

	public Counter counter;
	public Image bgImage;
	public string spriteKey;
	public string overrideText;
	public string tooltipOverride;
	public bool noPop;
	public bool noAutoPop;
	public bool noMoveLayerWhenPop;
	public GameObject burstPrefab;
	public AudioClip burstAudioClip;
	public Card damageSource;
	public Card damageTarget;
	/// <summary>
	/// False for a stat made with a null amount; the first Set makes it true.
	/// </summary>
	bool hasAmount = true;

	public int amount { get { return counter ? counter.counter : 0; } }

	void Awake() {
		if (!counter) counter = GetComponentInChildren<Counter>(true);
		if (!bgImage) bgImage = GetComponent<Image>();
	}

	public static Stat AddStat(Transform parent, int? amount, string spriteKey, string overrideText = null, string frameSpriteKey = null, StatSize size = StatSize.SIZE_CARD_STAT) {
		Stat stat = (Stat)ObjectPoolManager.instance.GetObject(PoolType.STAT);
		stat.transform.SetParent(parent, false);
		stat.transform.localPosition = Vector3.zero;
		stat.spriteKey = spriteKey;
		stat.overrideText = overrideText;
		// A null amount stores 0 in the counter but marks the stat as having no amount, so
		// RefreshUI blanks the number.
		stat.hasAmount = amount.HasValue;
		if (stat.counter) {
			stat.counter.counter = amount ?? 0;
			if (stat.counter.counterText) stat.counter.counterText.fontSize = statSizes[size].fontSize;
		}
		stat.RefreshUI();
		return stat;
	}

	public void Set(PendingAction2 invoker, int value) {
		// A null-amount stat set to 0 still counts as changed, so it pops.
		bool changed = amount != value || !hasAmount;
		hasAmount = true;
		if (counter) counter.counter = value;
		RefreshUI();
		if (changed && !noAutoPop) Pop(invoker);
	}

	public void Add(PendingAction2 invoker, int delta) {
		Set(invoker, amount + delta);
	}

	public void Pop(PendingAction2 invoker = null) {
		// noPop blocks every pop, while noAutoPop only blocks the pop that Set makes on a change.
		if (noPop) return;
		SpriteReferences.Pop(invoker, transform, null);
	}

	public void RefreshUI() {
		if (!counter) return;
		// A stat without an amount shows only its icon; a blank override keeps Counter from printing 0.
		counter.overrideText = !string.IsNullOrEmpty(overrideText) ? overrideText : (hasAmount ? null : " ");
		if (counter.counterText) counter.RefreshUI();
	}

	public void LimitStatTextSize(int maxSize) {
		if (counter && counter.counterText) counter.counterText.fontSize = Mathf.Min(counter.counterText.fontSize, maxSize);
	}

	public void Release() {
		// Without a pool manager the object is destroyed instead.
		if (ObjectPoolManager.instance) ObjectPoolManager.instance.ReleaseObject(PoolType.STAT, this);
		else Destroy(gameObject);
	}

	/// <summary>
	/// spriteKey, overrideText and the amount are left for AddStat to set.
	/// </summary>
	public void OnGetFromPool() {
		if (counter) counter.title = null;
		noPop = noAutoPop = noMoveLayerWhenPop = false;
		burstPrefab = null;
		burstAudioClip = null;
		damageSource = damageTarget = null;
		tooltipOverride = null;
		transform.localScale = Vector3.one;
	}

	public void OnReleaseToPool() {
		// Kills the DOTween tweens on the transform so none keeps running on a pooled object.
		transform.DOKill();
	}

	public GameObject GetGameObject() {
		return gameObject;
	}
}
