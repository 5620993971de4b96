/*
 * Shakes the camera and damages each targetTeam unit within range whose data is BuildingData, once
 * on start, then destroys itself after 2.5 seconds.
 */
using UnityEngine;
using System.Collections.Generic;

public class Quake : MagicBullet
{
    protected override void Start()
	{
        base.Start();
		Bang();
        Destroy(gameObject, 2.5f);
	}
    protected override void Bang()
    {
        GameCamera.SetCameraShake(30, true);
        BattleUManager manager = Static.instance.uManager as BattleUManager;
        if (manager == null) return;

        List<DamageDealer> units = manager.getUnitsByTeam(targetTeam);
        foreach (var item in units)
        {
            if (Vector3.Distance(item.transform.position, transform.position) <= range && item.data as BuildingData != null)
            {
                item.TakeDamage(value);
            }
        }
    }
}
