using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Pools cards, stats and floating texts. A released object is handed out again only two frames
/// later, so a caller may still read it (a flown stat's amount) in the action after its release.
/// </summary>
public class ObjectPoolManager : MonoBehaviour {
	public static ObjectPoolManager instance;

	public GameObject cardPrefab;
	public GameObject statPrefab;
	public GameObject floatingTextPrefab;

	class Entry {
		public IPooledObject obj;
		public int frame;
	}
	Dictionary<PoolType, Queue<Entry>> pools = new Dictionary<PoolType, Queue<Entry>>();
	HashSet<IPooledObject> released = new HashSet<IPooledObject>();

	private ObjectPoolManager() {
		instance = this;
	}

	Queue<Entry> Pool(PoolType type) {
		if (!pools.ContainsKey(type)) pools[type] = new Queue<Entry>();
		return pools[type];
	}

	public IPooledObject GetObject(PoolType type) {
		Queue<Entry> pool = Pool(type);
		IPooledObject obj = null;
		while (obj == null && pool.Count > 0 && pool.Peek().frame + 2 <= Time.frameCount) {
			obj = pool.Dequeue().obj;
			released.Remove(obj);
			if (!obj.GetGameObject()) obj = null;
		}
		if (obj == null) {
			GameObject prefab = type == PoolType.CARD ? cardPrefab : type == PoolType.STAT ? statPrefab : floatingTextPrefab;
			obj = Instantiate(prefab).GetComponent<IPooledObject>();
		}
		obj.GetGameObject().SetActive(true);
		obj.OnGetFromPool();
		return obj;
	}

	public void ReleaseObject(PoolType type, IPooledObject obj) {
		if (obj == null || released.Contains(obj) || !obj.GetGameObject()) return;
		obj.OnReleaseToPool();
		obj.GetGameObject().transform.SetParent(transform, false);
		obj.GetGameObject().SetActive(false);
		released.Add(obj);
		Pool(type).Enqueue(new Entry { obj = obj, frame = Time.frameCount });
	}
}
