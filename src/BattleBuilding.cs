/*
 * Battle building whose data size defines a box. That box is passed to Utils.ApplyNavArea with
 * false and this building one frame after Start, and again with true and no owner on death. Death
 * also shakes the camera and spawns smoke, an explosion and ruins.
 */
using UnityEngine;
using System.Collections;

public class BattleBuilding : DamageDealer
{
    public BuildingData data
    {
        get { return _data as BuildingData; }
    }

	/// <summary>
	/// A cube with side data.size, raised so its bottom sits at the building's position and widened
	/// by 0.1 on x and z. Example: size 3 at the origin gives center (0, 1.5, 0) and size (3.1, 3,
	/// 3.1).
	/// </summary>
	public virtual Bounds GetBounds()
	{
		Vector3 inner = new Vector3(data.size, data.size, data.size);
		Vector3 center = transform.position;
		center.y += inner.y * 0.5f;
		
		inner.x += 0.1f;
		inner.z += 0.1f;
		
        return new Bounds(center, inner);	
	}

    protected override void Awake()
    {
        base.Awake();
    }

    protected override void Start()
    {
        base.Start();

		StartCoroutine(ApplyOnStart());
    }

	protected virtual IEnumerator ApplyOnStart()
	{
		// The box is applied at the end of the first frame rather than during Start itself.
		yield return new WaitForEndOfFrame();
		
		Utils.ApplyNavArea(GetBounds(), false, 0, this);
	}

    public override void OnDeath()
    {
		base.OnDeath();
		
		Utils.ApplyNavArea(GetBounds(), true, 0, null);

        GameCamera.SetCameraShake(50f, true, 0.75f);

        PoolManager.Pools[Hash.particlesPool].Spawn(Hash.smokePrefab, transform.position, Quaternion.identity);
        // An islandSize above 1 picks the big explosion. The ruins index is islandSize - 1 clamped
        // into the array, so islandSize 0 or 1 gives index 0 and oversized values give the last
        // entry.
        PoolManager.Pools[Hash.combatPool].Spawn(data.islandSize > 1 ? Hash.bigBuidlingExplosionPrefab : Hash.smallBuidlingExplosionPrefab, transform.position, Hash.coneUpRotation);
        PoolManager.Pools[Hash.combatPool].Spawn(Hash.ruinsPrefabs[Mathf.Clamp((data.islandSize - 1), 0, Hash.ruinsPrefabs.Length - 1)], transform.position, Quaternion.identity);
    }
	
	public void OnDrawGizmosSelected()
	{
		Gizmos.color = Color.blue;

		var bounds = GetBounds();
		
		Gizmos.DrawWireCube(bounds.center, bounds.size);
	}
}
