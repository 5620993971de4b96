// Stand-in for the PoolManager library: named pools (PoolManager.Pools["Combat"]) that spawn prefab instances and reuse despawned ones.
using System.Collections.Generic;
using UnityEngine;

public static class PoolManager
{
	public static readonly SpawnPoolsDict Pools = new SpawnPoolsDict();
}

public class SpawnPoolsDict
{
	private readonly Dictionary<string, SpawnPool> pools = new Dictionary<string, SpawnPool>();

	public SpawnPool this[string key] { get { return pools[key]; } }

	internal void Add(SpawnPool pool) { pools[pool.poolName] = pool; }

	internal void Remove(SpawnPool pool)
	{
		SpawnPool p;
		if (pools.TryGetValue(pool.poolName, out p) && (object)p == pool) pools.Remove(pool.poolName);
	}
}

// A pool on a child of the pools prefab: spawns its prefabs by name, or any prefab given.
public class SpawnPool : MonoBehaviour
{
	// The name it registers under; the GameObject's name when empty.
	public string poolName;
	public List<GameObject> prefabs = new List<GameObject>();

	private readonly Dictionary<Transform, Transform> prefabOf = new Dictionary<Transform, Transform>();
	private readonly List<Transform> despawned = new List<Transform>();

	void Awake()
	{
		if (string.IsNullOrEmpty(poolName)) poolName = name;
		PoolManager.Pools.Add(this);
	}

	void OnDestroy() { PoolManager.Pools.Remove(this); }

	public Transform Spawn(Transform prefab) { return Spawn(prefab, Vector3.zero, Quaternion.identity); }

	public Transform Spawn(string prefabName, Vector3 pos, Quaternion rot)
	{
		return Spawn(prefabs.Find(p => p.name == prefabName).transform, pos, rot);
	}

	public Transform Spawn(Transform prefab, Vector3 pos, Quaternion rot)
	{
		despawned.RemoveAll(t => !t);
		Transform inst = despawned.Find(t => prefabOf[t] == prefab);
		if (inst != null) despawned.Remove(inst);
		else
		{
			inst = (Instantiate(prefab.gameObject, pos, rot) as GameObject).transform;
			prefabOf[inst] = prefab;
		}
		inst.parent = transform;
		inst.position = pos;
		inst.rotation = rot;
		inst.gameObject.SetActive(true);
		inst.gameObject.SendMessage("OnSpawned", this, SendMessageOptions.DontRequireReceiver);
		return inst;
	}

	public void Despawn(Transform instance)
	{
		instance.gameObject.SendMessage("OnDespawned", SendMessageOptions.DontRequireReceiver);
		instance.gameObject.SetActive(false);
		despawned.Add(instance);
	}
}
