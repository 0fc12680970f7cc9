/*
 * Keeps one queue of released objects per pool type and builds a new object from that type's
 * prefab when none is ready. ReleaseObject parks an object inactive under the manager and records
 * its release frame. GetObject takes objects from the front of the queue, and the released set
 * keeps any object from being queued twice.
 */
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
		public IPooledObject pooledObject;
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
		IPooledObject pooledObject = null;
		// Entries are queued in release order, so if the head is not ready, nothing behind it is;
		// an object released on frame 10 can be taken from frame 12.
		while (pooledObject == null && pool.Count > 0 && pool.Peek().frame + 2 <= Time.frameCount) {
			pooledObject = pool.Dequeue().pooledObject;
			released.Remove(pooledObject);
			// A pooled object destroyed in the meantime is dropped, and the loop tries the next
			// entry.
			if (!pooledObject.GetGameObject()) pooledObject = null;
		}
		if (pooledObject == null) {
			// Any type other than CARD and STAT falls back to the floating-text prefab.
			GameObject prefab = type == PoolType.CARD ? cardPrefab : type == PoolType.STAT ? statPrefab : floatingTextPrefab;
			pooledObject = Instantiate(prefab).GetComponent<IPooledObject>();
		}
		pooledObject.GetGameObject().SetActive(true);
		pooledObject.OnGetFromPool();
		return pooledObject;
	}

	public void ReleaseObject(PoolType type, IPooledObject pooledObject) {
		// A repeated release, or one for a destroyed object, does nothing, so no object enters the
		// queue twice.
		if (pooledObject == null || released.Contains(pooledObject) || !pooledObject.GetGameObject()) return;
		pooledObject.OnReleaseToPool();
		pooledObject.GetGameObject().transform.SetParent(transform, false);
		pooledObject.GetGameObject().SetActive(false);
		released.Add(pooledObject);
		Pool(type).Enqueue(new Entry { pooledObject = pooledObject, frame = Time.frameCount });
	}
}
